// Stand-in, not the real thing: the programmer's FPGA running the MicroBlaze "DAP design" firmware with
// an AURIX TC3xx in the socket, behind AlgoPhy.IAlgoFpgaApi. The FPGA, the firmware and the chip can't be
// had: this one carries out the mailbox commands on a sparse model of the TC3 memory (erased = 0x00).
using System;
using System.Collections.Generic;
using System.IO.Hashing;
using System.Linq;
using AlgoFoundation;
using AlgoPhy;
using AlgoUtilities;
using DataIO.Viper.DriverInterface.ControlPanel;

namespace Stubs
{
    public class Tc3DeviceStandIn : IAlgoFpgaApi
    {
        // Mailbox registers in MicroBlaze memory, as the DAP design firmware places them
        private const uint StatusWord = 0x1FFC, CommandWord = 0x1FF8, DataLength = 0x1FF4, BufferAddress = 0x1FF0,
            MbData = 0x1FEC, ParamA = 0x1FE8, ParamB = 0x1FE4, ParamC = 0x1FE0, ErrorCode = 0x1FBC,
            ErrorData = 0x1FB8, ErrorAddr = 0x1FB4, AreaCrc32 = 0x1FB0, Pw0 = 0x1FAC;

        private const uint HsCode1 = 0x120055AA, HsCode2 = 0x6700AA55, Busy = 1;
        private const uint StatusHarError = 0xE102, StatusDapIscError = 0xE105, StatusUnknownCommand = 0xDEADBEEF;
        private const uint IoInfoLocked = 0x80, UcbDbgOrig = 0xAF402400, UcbUnlockedCode = 0x43211234;

        // UCB each DISABLE_PROTECTION ident nr opens: BMHD, PFLASH, DFLASH, ECPRIO, SWAP
        private static readonly Dictionary<uint, uint> UcbOfIdentNr = new Dictionary<uint, uint>
        {
            { 0x00, 0xAF400000 }, { 0x10, 0xAF402000 }, { 0x11, 0xAF402200 }, { 0x16, 0xAF402C00 }, { 0x17, 0xAF402E00 },
        };

        private readonly uint[] _mbMemory = new uint[0x800];                               // 8 KiB
        private readonly Dictionary<uint, byte> _memory = new Dictionary<uint, byte>();    // TC3 address space
        private readonly Dictionary<uint, uint[]> _passwords = new Dictionary<uint, uint[]>(); // by UCB address
        private readonly HashSet<uint> _unlockedUcbs = new HashSet<uint>();
        private bool _inProgrammingMode;
        private uint _dmaCommand, _dmaAddress;

        // --- Identity of the TC3 in the socket ---
        public uint JtagId { get; set; } = 0x10205083;
        public uint ManId { get; set; } = 0x1820;
        public uint ChipId { get; set; } = 0x87226480;
        public uint TestPassMarker { get; set; } = 0x80658383;
        public byte[] Uid { get; set; } = Enumerable.Range(1, 16).Select(i => (byte)(i * 0x11)).ToArray();
        public uint DbgId { get; set; } = 0x1B900000;

        // --- What the programmer hardware was told ---
        public byte[] ByteCode { get; private set; }
        public Dictionary<TargetConnections, bool> Pins { get; } = new Dictionary<TargetConnections, bool>();
        public bool MbPrived { get; private set; }
        public float Vcc { get; private set; }
        public float Vio { get; private set; }

        /// <summary>Locks the debug interface with this password (null: not locked).</summary>
        public void SetDebugPassword(params uint[] password)
        {
            SetUcbPassword(UcbDbgOrig, password);
        }

        /// <summary>Protects the UCB of this DISABLE_PROTECTION ident nr with a password (null: not protected).</summary>
        public void SetUcbPasswordOfIdentNr(uint identNr, params uint[] password)
        {
            SetUcbPassword(UcbOfIdentNr[identNr], password);
        }

        /// <summary>The TC3 memory as the chip holds it: 0x8xxxxxxx and 0xAxxxxxxx are the same PFLASH.</summary>
        public byte[] ReadMemory(uint address, uint length)
        {
            var data = new byte[length];
            for (uint i = 0; i < length; i++)
            {
                _memory.TryGetValue(Physical(address + i), out data[i]);
            }
            return data;
        }

        #region IAlgoFpgaApi

        public uint MBReadMemory(uint address)
        {
            return _mbMemory[(address & 0x1FFF) >> 2];
        }

        public void MBWriteMemory(uint value, uint address)
        {
            Put(address, value);
            if (address == CommandWord && value != 0 && ByteCode != null)
            {
                Execute(value);
            }
        }

        public void MBLoadByteCode(byte[] byteCode)
        {
            ByteCode = byteCode != null && byteCode.Length > 0 ? byteCode : null;
            Array.Clear(_mbMemory, 0, _mbMemory.Length);
            if (ByteCode != null)
            {
                Put(StatusWord, HsCode1);
            }
        }

        public void StartWriteDmaTransfer(byte[] data, int length)
        {
            if (_dmaCommand == 0x22 || _dmaCommand == 0x24)
            {
                var bytes = data.Take(length).ToArray();
                if (_dmaCommand == 0x22)
                    Program(_dmaAddress, bytes);
                else
                    Verify(_dmaAddress, bytes);
                EndDma();
            }
        }

        public void StartReadDmaTransfer(byte[] data, int length)
        {
            if (_dmaCommand == 0x23)
            {
                Array.Copy(ReadMemory(_dmaAddress, (uint)length), data, length);
                EndDma();
            }
        }

        public void MBControl(MBControlE control, bool enable)
        {
            MbPrived = enable;
        }

        public void SetPin(TargetConnections pin, bool level)
        {
            Pins[pin] = level;
        }

        public void VccPowerUp(float voltage)
        {
            Vcc = voltage;
        }

        public void VioPowerUp(float voltage)
        {
            Vio = voltage;
        }

        public void VioPowerDown()
        {
            Vio = 0;
            Reset();
        }

        public void VccPowerDown()
        {
            Vcc = 0;
            Reset();
        }

        #endregion

        #region DAP design firmware

        private void Execute(uint command)
        {
            Put(CommandWord, 0);
            Put(ErrorCode, 0);
            uint address = Get(ParamA), length = Get(DataLength), status = 0;

            if (command > 0x12 && !_inProgrammingMode)
            {
                Put(StatusWord, StatusDapIscError);
                return;
            }

            switch (command)
            {
                case 0x0F: status = HsCode2; break;                                       // GET_DEBUG_LOG
                case 0x11: status = EnterProgrammingMode(null); break;                    // INIT_DEVICE
                case 0x12: status = EnterProgrammingMode(Passwords()); break;             // INIT_DEVICE_WITH_PW
                case 0x1A: Put(MbData, BitConverter.ToUInt32(ReadMemory(address, 4))); break; // READ_MEM32
                case 0x1B: Write(address, BitConverter.GetBytes(Get(ParamB))); break;     // WRITE_MEM32
                case 0x21: EraseSectors(address, Get(ParamB)); break;                      // ERASE_SECTOR
                case 0x22: case 0x23: case 0x24:                                           // WRITE/READ/VERIFY_FLASH_DMA
                    _dmaCommand = command;
                    _dmaAddress = address;
                    status = Busy;
                    break;
                case 0x25: Program(address, FromBuffer(length)); break;                   // WRITE_FLASH
                case 0x26: ToBuffer(ReadMemory(address, length)); break;                  // READ_FLASH
                case 0x27: Verify(address, FromBuffer(length)); break;                    // VERIFY_FLASH
                case 0x28: WriteUcb(address, FromBuffer(length)); break;                  // WRITE_UCB
                case 0x2A: Put(AreaCrc32, Crc32.HashToUInt32(ReadMemory(address, length))); break; // CALC_AREA_CRC
                case 0x30: DisableProtection(address); break;                             // DISABLE_PROTECTION
                default: status = StatusUnknownCommand; break;
            }
            Put(StatusWord, status);
        }

        private uint EnterProgrammingMode(uint[] password)
        {
            if (Vcc == 0 || Vio == 0)
            {
                return StatusDapIscError;
            }
            if (_passwords.TryGetValue(UcbDbgOrig, out var debugPassword) && !debugPassword.SequenceEqual(password ?? new uint[0]))
            {
                Put(ErrorData, IoInfoLocked | 0x01);
                return StatusHarError;
            }
            _unlockedUcbs.Add(UcbDbgOrig);
            _inProgrammingMode = true;

            var info = new byte[0x400];
            BitConverter.GetBytes(JtagId).CopyTo(info, 0);
            BitConverter.GetBytes(ManId).CopyTo(info, 4);
            BitConverter.GetBytes(ChipId).CopyTo(info, 8);
            BitConverter.GetBytes(TestPassMarker).CopyTo(info, 12);
            Uid.CopyTo(info, 16);
            BitConverter.GetBytes(DbgId).CopyTo(info, 104);
            ToBuffer(info);
            Put(ParamC, Get(ParamA));
            return 0;
        }

        private void DisableProtection(uint identNr)
        {
            if (!UcbOfIdentNr.TryGetValue(identNr, out var ucb)
                || (_passwords.TryGetValue(ucb, out var password) && !password.SequenceEqual(Passwords())))
            {
                Fail(ErrorCodes.Tc3xx_StatusProtectionError, 0, identNr);
                return;
            }
            _unlockedUcbs.Add(ucb);
            Put(MbData, 0);
        }

        private void EraseSectors(uint address, uint sectors)
        {
            uint start = Physical(address);
            Erase(start, sectors * (start >= 0xAF000000 ? 0x1000u : 0x4000u));
        }

        private void Program(uint address, byte[] data)
        {
            for (uint i = 0; i < data.Length; i++)
            {
                if (_memory.TryGetValue(Physical(address + i), out var old) && old != 0)
                {
                    Fail(ErrorCodes.ProgFail, old, address + i);   // the page is not erased
                    return;
                }
            }
            Write(address, data);
        }

        private void Verify(uint address, byte[] data)
        {
            var held = ReadMemory(address, (uint)data.Length);
            for (uint i = 0; i < data.Length; i++)
            {
                if (held[i] != data[i])
                {
                    Fail(ErrorCodes.VerifyFail, held[i], address + i);
                    return;
                }
            }
        }

        private void WriteUcb(uint address, byte[] data)
        {
            if (_passwords.ContainsKey(address) && !_unlockedUcbs.Contains(address))
            {
                Fail(ErrorCodes.Tc3xx_StatusProtectionError, 0, address);
                return;
            }
            Erase(address, 0x200);   // a UCB is erased as a whole by its write
            Write(address, data);
            if (data.Length >= 0x1F4 && BitConverter.ToUInt32(data, 0x1F0) == UcbUnlockedCode)
            {
                _passwords.Remove(address);   // an unlocked UCB installs no protection
            }
        }

        #endregion

        #region Helpers

        private void SetUcbPassword(uint ucb, uint[] password)
        {
            if (password == null)
                _passwords.Remove(ucb);
            else
                _passwords[ucb] = password;
        }

        private void Reset()
        {
            _inProgrammingMode = false;
            _unlockedUcbs.Clear();
        }

        private void Erase(uint start, uint length)
        {
            foreach (var key in _memory.Keys.Where(k => k >= start && k - start < length).ToList())
            {
                _memory.Remove(key);
            }
        }

        private void EndDma()
        {
            _dmaCommand = 0;
            Put(StatusWord, 0);
        }

        private void Fail(ErrorCodes errorCode, uint errorData, uint errorAddress)
        {
            Put(ErrorCode, (uint)errorCode);
            Put(ErrorData, errorData);
            Put(ErrorAddr, errorAddress);
        }

        private uint[] Passwords()
        {
            return Enumerable.Range(0, 8).Select(i => Get(Pw0 - (uint)i * 4)).ToArray();
        }

        private void Write(uint address, byte[] data)
        {
            for (uint i = 0; i < data.Length; i++)
            {
                _memory[Physical(address + i)] = data[i];
            }
        }

        private byte[] FromBuffer(uint length)
        {
            uint start = Get(BufferAddress);
            return Enumerable.Range(0, (int)length).Select(i => (byte)(Get(start + (uint)(i & ~3)) >> (8 * (i & 3)))).ToArray();
        }

        private void ToBuffer(byte[] data)
        {
            uint start = Get(BufferAddress);
            for (int i = 0; i < data.Length; i += 4)
            {
                Put(start + (uint)i, BitConverter.ToUInt32(data, i));
            }
        }

        private static uint Physical(uint address)
        {
            return (address >> 28) == 0x8 ? address | 0x20000000 : address;   // cached PFLASH is the same flash
        }

        private uint Get(uint address)
        {
            return MBReadMemory(address);
        }

        private void Put(uint address, uint value)
        {
            _mbMemory[(address & 0x1FFF) >> 2] = value;
        }

        #endregion
    }
}
