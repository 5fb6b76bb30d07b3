/*
 * Drives a MicroBlaze helper program through a mailbox of fixed registers reached via
 * IAlgoFpgaApi, to initialise an Aurix device and to read, write, erase, verify and checksum its
 * memory. Each operation follows the same handshake: parameter registers are written first, the
 * command code is written last to MB_COMMAND_WORD, and the host then polls MB_STATUS_WORD until
 * the helper clears it to zero. On success, results are read back from data or parameter
 * registers, or from a 1 KB shared buffer at MB_DATA_BUFFER_START_ADDRESS. Large non-DMA transfers
 * are split into 1 KB chunks through that buffer, while DMA commands hand the data path to the
 * FPGA API. HandshakeWithMbCodeAtStartup must succeed after the byte code from GetByteCode is
 * running, before any other command is issued.
 */
namespace AlgoDapDesignInfAurix
{
    using System;
    using System.Threading;

    using DataIO.Logger;
    using ViperExceptions;

    using AlgoBase;
    using AlgoDapDesignInfAurix.Properties;
    using AlgoFoundation;
    using AlgoPhy;

    public class AlgoDapDesignAurix : IMicroBlaze
    {
        // MicroBlaze memory buffer
        public const UInt32 MB_DATA_BUFFER_START_ADDRESS = 0x00000020;
        /// <summary>
        /// Size of the shared data buffer in bytes (1024), so the buffer covers MicroBlaze
        /// addresses 0x20 to 0x41F, well below the mailbox registers that start at 0x1F90; all
        /// chunked transfers and device-info reads are capped at this size.
        /// </summary>
        public const UInt32 MB_DATA_BUFFER_MAX_SIZE_1KB = 0x00000400;

        // Timeouts
        public const UInt32 TIMEOUT_DMA_OPERATION = 10000;
        /// <summary>
        /// Timeouts are in milliseconds and are passed as timeoutMs to the polling methods, where
        /// each unit becomes one 1 ms poll iteration.
        /// </summary>
        public const UInt32 TIMEOUT_100_MSEC = 100;
        public const UInt32 TIMEOUT_1_SEC = 1000;
        public const UInt32 TIMEOUT_5_SEC = 5000;       
        public const UInt32 TIMEOUT_10_SEC = 10000;
        public const UInt32 TIMEOUT_15_SEC = 15000;

        /// <summary>
        /// One logger shared by all instances; it is used only to report MicroBlaze error registers
        /// and a DAP clock mismatch.
        /// </summary>
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        private readonly IAlgoFpgaApi _api;
        private readonly AurixGen _aurixGen;

        /// <summary>
        /// Stores the FPGA access object and the chip generation without validation; the generation
        /// only affects which byte code GetByteCode returns.
        /// </summary>
        public AlgoDapDesignAurix(IAlgoFpgaApi api, AurixGen aurixGen)
        {
            _api = api;
            _aurixGen = aurixGen;
        }

        /// <summary>
        /// Picks the embedded MicroBlaze program for the configured generation; any other enum
        /// value throws, and the message formats the generation as its number (for example Gen2 for
        /// Aurix2G).
        /// </summary>
        public byte[] GetByteCode()
        {
            switch (_aurixGen)
            {
                case AurixGen.Aurix2G:
                    return Resources.VDapAurix2;

                case AurixGen.Aurix3G:
                    return Resources.VDapAurix3;

                default:
                    throw new ViperException(ErrorCodes.ERR_GENERALERROR, $"MB - Sdk resource not defined for Aurix Gen{_aurixGen:d}. ");
            }
        }

        /// <summary>
        /// Waiting for the result of the command.
        /// Read the status word register (RDSW) until its value is zero.
        /// </summary>
        /// <param name="timeoutMs"></param>
        public UInt32 MbGetStatusWord(long timeoutMs = TIMEOUT_100_MSEC, bool logOn = false)
        {
            // Starts nonzero so that a zero loop count, which cannot happen because of the +1,
            // would still report "not done" rather than success.
            UInt32 statusWord = 0x00000001;
            int sleepTime = 1;
            // One extra iteration guarantees at least one read; for example, the default 100 ms
            // gives 101 reads with a sleep after each nonzero one. Because Thread.Sleep waits at
            // least the requested time, the real wait can be longer than timeoutMs.
            long maxLoopCnt = (timeoutMs / sleepTime) + 1;

            for (int ct = 0; ct < maxLoopCnt; ct++)
            {
                statusWord = _api.MBReadMemory(MbRegister.MB_STATUS_WORD);
                if (statusWord == 0)
                {
                    break;
                }
                Thread.Sleep(sleepTime);
            }

            // A nonzero value here means the helper did not finish in time. The value returned is
            // whatever it last held, so callers treat any nonzero return as a failure code. With
            // logOn, the error and TG registers are dumped once for diagnosis.
            if (logOn && statusWord != 0)
            {
                var errCode = _api.MBReadMemory(MbRegister.MB_ERROR_CODE);
                var errDat = _api.MBReadMemory(MbRegister.MB_ERROR_DATA);
                var errAddr = _api.MBReadMemory(MbRegister.MB_ERROR_ADDR);
                var tgData = _api.MBReadMemory(MbRegister.TG_DATA_PART);
                var tgCmd = _api.MBReadMemory(MbRegister.TG_CMD_PART);

                Logger.Info($" ### retVal: 0x{statusWord:X8}, err_code: 0x{errCode:X8} ###");
                Logger.Info($" ### err_dat: 0x{errDat:X8}, err_addr: 0x{errAddr:X8}, err_tg_dat: 0x{tgData:X8}, err_tg_cmd: 0x{tgCmd:X8} ###");
            }

            return statusWord;
        }

        /// <summary>
        /// Waiting for the result of the command.
        /// Read the control-word register (RDCW) until its value is zero.
        /// </summary>
        /// <param name="timeoutMs"></param>
        public void MbGetControlWord(long timeoutMs = TIMEOUT_100_MSEC)
        {
            // Polls the command register instead of the status register: the helper clears
            // MB_COMMAND_WORD once it has accepted a command, so this waits only for acceptance,
            // not for completion.
            UInt32 controlWord = 0x00000001;
            int sleepTime = 1;
            long maxLoopCnt = (timeoutMs / sleepTime) + 1;

            for (int ct = 0; ct < maxLoopCnt; ct++)
            {
                controlWord = _api.MBReadMemory(MbRegister.MB_COMMAND_WORD);
                if (controlWord == 0)
                {
                    break;
                }
                Thread.Sleep(sleepTime);
            }

            // Unlike MbGetStatusWord, a timeout here throws instead of returning a code, because
            // DMA start methods have no return value to carry it.
            if (controlWord != 0)
            {
                throw new ViperException(ErrorCodes.ERR_GENERALERROR, "MB - DMA initialization failed. ");
            }
        }

        /// <summary>
        /// Used for all MB commands that execute DMA transfers synchronously
        /// </summary>
        /// <returns></returns>
        public UInt32 MbWaitDma()
        {
            // Combines two checks: a nonzero status (timeout or busy) is returned as is, and
            // otherwise the error-code register decides, so zero is returned only when the helper
            // finished and reported no error.
            var ret = MbGetStatusWord(TIMEOUT_10_SEC, true);

            if (ret == 0)
            {
                ret = _api.MBReadMemory(MbRegister.MB_ERROR_CODE);
                if (ret != 0)
                {
                    // The error code is read a second time alongside its data and address
                    // registers so that all three are logged together.
                    var errCode = _api.MBReadMemory(MbRegister.MB_ERROR_CODE);
                    var errDat = _api.MBReadMemory(MbRegister.MB_ERROR_DATA);
                    var errAddr = _api.MBReadMemory(MbRegister.MB_ERROR_ADDR);

                    Logger.Info($" ### err_code: 0x{errCode:X8}, err_dat: 0x{errDat:X8}, err_addr: 0x{errAddr:X8} ###");
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns zero on success, the status word from the helper on failure, or
        /// STATUS_BUFFER_SIZE_ERROR if deviceInfoBuffer is shorter than 1024 bytes; that check
        /// happens before any register is written.
        /// </summary>
        public UInt32 InitializeDevice(UInt32 dapFreq, ref UInt32 ioInfo, byte[] deviceInfoBuffer)
        {
            if (deviceInfoBuffer.Length < MB_DATA_BUFFER_MAX_SIZE_1KB)
            {
                return (uint)MbStatusCodes.STATUS_BUFFER_SIZE_ERROR;
            }

            // The helper is told where to place the device information (the shared buffer) and
            // which DAP frequency to use, and only then is the command written, since writing the
            // command word starts execution.
            _api.MBWriteMemory(MB_DATA_BUFFER_START_ADDRESS, MbRegister.MB_ADDRESS);
            _api.MBWriteMemory(dapFreq, MbRegister.MB_PARAM_A);
            _api.MBWriteMemory(MbCommands.INIT_DEVICE, MbRegister.MB_COMMAND_WORD);

            // The short fixed delay before polling gives the helper time to start the command
            // before the first status read.
            Thread.Sleep(10);
            var statusWord = MbGetStatusWord(TIMEOUT_1_SEC, true);
            if (statusWord == 0)
            {
                // Copies 256 words, each split into four bytes with the least significant byte
                // first; for example, a word of 0x44332211 read at buffer offset 8 fills bytes 8
                // to 11 with 0x11, 0x22, 0x33, 0x44.
                for (uint i = 0; i < MB_DATA_BUFFER_MAX_SIZE_1KB; i += 4)
                {
                    var regVal = _api.MBReadMemory(MB_DATA_BUFFER_START_ADDRESS + i);
                    deviceInfoBuffer[i + 0] = (byte)((regVal >> 0) & 0xFF);
                    deviceInfoBuffer[i + 1] = (byte)((regVal >> 8) & 0xFF);
                    deviceInfoBuffer[i + 2] = (byte)((regVal >> 16) & 0xFF);
                    deviceInfoBuffer[i + 3] = (byte)((regVal >> 24) & 0xFF);
                }
                // The helper reports in MB_PARAM_C the DAP clock it actually set, which can differ
                // from the requested frequency; a difference is only logged and does not fail the
                // call.
                var dapClockHz = _api.MBReadMemory(MbRegister.MB_PARAM_C);
                if (dapClockHz != dapFreq)
                {
                    Logger.Info($"--- Actual DAP clock: {dapClockHz} Hz ! ---");
                }
            }
            else if (statusWord == (uint)MbStatusCodes.STATUS_HAR_ERROR)
            {
                // Only for STATUS_HAR_ERROR is ioInfo overwritten, with the helper's error-data
                // register; in every other case the caller's value is left unchanged.
                ioInfo = _api.MBReadMemory(MbRegister.MB_ERROR_DATA);
            }

            return statusWord;
        }

        /// <summary>
        /// Same sequence and result rules as InitializeDevice, except that the eight password words
        /// are placed in MB_PW0 to MB_PW7 first and a different command code is issued.
        /// </summary>
        public UInt32 InitializeDeviceWithPassword(
            UInt32 dapFreq,
            ref UInt32 ioInfo,
            byte[] deviceInfoBuffer,
            UInt32 pw0, UInt32 pw1, UInt32 pw2, UInt32 pw3, UInt32 pw4, UInt32 pw5, UInt32 pw6, UInt32 pw7)
        {
            if (deviceInfoBuffer.Length < MB_DATA_BUFFER_MAX_SIZE_1KB)
            {
                return (uint)MbStatusCodes.STATUS_BUFFER_SIZE_ERROR;
            }

            // The passwords must all be in place before the command word is written, because that
            // write starts the command.
            _api.MBWriteMemory(pw0, MbRegister.MB_PW0);
            _api.MBWriteMemory(pw1, MbRegister.MB_PW1);
            _api.MBWriteMemory(pw2, MbRegister.MB_PW2);
            _api.MBWriteMemory(pw3, MbRegister.MB_PW3);
            _api.MBWriteMemory(pw4, MbRegister.MB_PW4);
            _api.MBWriteMemory(pw5, MbRegister.MB_PW5);
            _api.MBWriteMemory(pw6, MbRegister.MB_PW6);
            _api.MBWriteMemory(pw7, MbRegister.MB_PW7);

            _api.MBWriteMemory(MB_DATA_BUFFER_START_ADDRESS, MbRegister.MB_ADDRESS);
            _api.MBWriteMemory(dapFreq, MbRegister.MB_PARAM_A);
            _api.MBWriteMemory(MbCommands.INIT_DEVICE_WITH_PW, MbRegister.MB_COMMAND_WORD);

            Thread.Sleep(10);
            var statusWord = MbGetStatusWord(TIMEOUT_1_SEC, true);
            if (statusWord == 0)
            {
                for (uint i = 0; i < MB_DATA_BUFFER_MAX_SIZE_1KB; i += 4)
                {
                    var regVal = _api.MBReadMemory(MB_DATA_BUFFER_START_ADDRESS + i);
                    deviceInfoBuffer[i + 0] = (byte)((regVal >> 0) & 0xFF);
                    deviceInfoBuffer[i + 1] = (byte)((regVal >> 8) & 0xFF);
                    deviceInfoBuffer[i + 2] = (byte)((regVal >> 16) & 0xFF);
                    deviceInfoBuffer[i + 3] = (byte)((regVal >> 24) & 0xFF);
                }
                var dapClockHz = _api.MBReadMemory(MbRegister.MB_PARAM_C);
                if (dapClockHz != dapFreq)
                {
                    Logger.Info($"--- Actual DAP clock: {dapClockHz} Hz ! ---");
                }
            }
            else if (statusWord == (uint)MbStatusCodes.STATUS_HAR_ERROR)
            {
                ioInfo = _api.MBReadMemory(MbRegister.MB_ERROR_DATA);
            }

            return statusWord;
        }

        /// <summary>
        /// Confirms that the freshly loaded helper program is alive, in two stages, and throws if
        /// either stage fails. The first two reads discard their results; status is overwritten
        /// inside the loop.
        /// </summary>
        public void HandshakeWithMbCodeAtStartup()
        {
            var status = _api.MBReadMemory(MbRegister.MB_ADDRESS);
            _api.MBReadMemory(MbRegister.MB_PARAM_D);

            // Polls up to 20 times with no delay between reads for the first handshake code, so
            // the time allowed depends only on how fast the register reads are.
            for (int ct = 0; ct < 20; ct++)
            {
                status = _api.MBReadMemory(MbRegister.MB_STATUS_WORD);
                if (status == MbRegister.HS_CODE1)
                {
                    break;
                }
            }

            if (status != MbRegister.HS_CODE1)
            {
                throw new ViperException(ErrorCodes.ERR_GENERALERROR, "MB - ByteCode did not start up. Missed 1st HS. ");
            }

            // 2nd Handshake
            _api.MBWriteMemory(MbCommands.GET_DEBUG_LOG, MbRegister.MB_COMMAND_WORD);
            for (int ct = 0; ct < 10; ct++)
            {
                status = _api.MBReadMemory(MbRegister.MB_STATUS_WORD);
                if (status == MbRegister.HS_CODE2)
                {
                    break;
                }
            }

            if (status != MbRegister.HS_CODE2)
            {
                throw new ViperException(ErrorCodes.ERR_GENERALERROR, "MB - ByteCode did not react to 2nd HS. ");
            }

            // Clears the command register so that the helper is left idle and the next command
            // write is treated as a new command.
            _api.MBWriteMemory(0, MbRegister.MB_COMMAND_WORD);
        }

        /// <summary>
        /// Reads one 32-bit word at a device address; pReadData32 is written only when the status
        /// is zero, so on failure it keeps the caller's value.
        /// </summary>
        public UInt32 ReadMem32(ref UInt32 pReadData32, UInt32 address)
        {
            _api.MBWriteMemory(address, MbRegister.MB_PARAM_A);
            _api.MBWriteMemory(MbCommands.READ_MEM32, MbRegister.MB_COMMAND_WORD);

            var retVal = MbGetStatusWord(TIMEOUT_100_MSEC);

            if (retVal == 0)
                pReadData32 = _api.MBReadMemory(MbRegister.MB_DATA);

            return retVal;
        }

        /// <summary>
        /// Writes one 32-bit word using address in PARAM_A and data in PARAM_B; the result is the
        /// raw status after up to 100 ms of polling.
        /// </summary>
        public UInt32 WriteMem32(UInt32 address, UInt32 data)
        {
            _api.MBWriteMemory(address, MbRegister.MB_PARAM_A);
            _api.MBWriteMemory(data, MbRegister.MB_PARAM_B);
            _api.MBWriteMemory(MbCommands.WRITE_MEM32, MbRegister.MB_COMMAND_WORD);

            return MbGetStatusWord(TIMEOUT_100_MSEC);
        }

        /// <summary>
        /// Erases nrOfSectors sectors starting at areaStartAddress. The long 15 s timeout covers
        /// slow flash erase, and the result follows the MbWaitDma rule: the status if nonzero, else
        /// the error-code register.
        /// </summary>
        public UInt32 EraseSector(UInt32 areaStartAddress, UInt32 nrOfSectors)
        {
            _api.MBWriteMemory(areaStartAddress, MbRegister.MB_PARAM_A);
            _api.MBWriteMemory(nrOfSectors, MbRegister.MB_PARAM_B);
            _api.MBWriteMemory(MbCommands.ERASE_SECTOR, MbRegister.MB_COMMAND_WORD);

            var ret = MbGetStatusWord(TIMEOUT_15_SEC, true);
            if (ret == 0)
            {
                ret = _api.MBReadMemory(MbRegister.MB_ERROR_CODE);
                if (ret != 0)
                {
                    var errCode = _api.MBReadMemory(MbRegister.MB_ERROR_CODE);
                    var errDat = _api.MBReadMemory(MbRegister.MB_ERROR_DATA);
                    var errAddr = _api.MBReadMemory(MbRegister.MB_ERROR_ADDR);

                    Logger.Info($" ### err_code: 0x{errCode:X8}, err_dat: 0x{errDat:X8}, err_addr: 0x{errAddr:X8} ###");
                }
            }

            return ret;
        }

        /// <summary>
        /// Unlocks the UCB selected by ucbIdentNr using eight password words. The return value is
        /// the status if nonzero, otherwise the helper's error code.
        /// </summary>
        public UInt32 DisableProtection(
            UInt32 ucbIdentNr,
            ref UInt32 protStatus,
            UInt32 pw0, UInt32 pw1, UInt32 pw2, UInt32 pw3, UInt32 pw4, UInt32 pw5, UInt32 pw6, UInt32 pw7)
        {
            _api.MBWriteMemory(ucbIdentNr, MbRegister.MB_PARAM_A);
            _api.MBWriteMemory(pw0, MbRegister.MB_PW0);
            _api.MBWriteMemory(pw1, MbRegister.MB_PW1);
            _api.MBWriteMemory(pw2, MbRegister.MB_PW2);
            _api.MBWriteMemory(pw3, MbRegister.MB_PW3);
            _api.MBWriteMemory(pw4, MbRegister.MB_PW4);
            _api.MBWriteMemory(pw5, MbRegister.MB_PW5);
            _api.MBWriteMemory(pw6, MbRegister.MB_PW6);
            _api.MBWriteMemory(pw7, MbRegister.MB_PW7);
          
            _api.MBWriteMemory(MbCommands.DISABLE_PROTECTION, MbRegister.MB_COMMAND_WORD);

            Thread.Sleep(10);
            var statusWord = MbGetStatusWord(TIMEOUT_100_MSEC, true);
            if (statusWord == 0)
            {
                statusWord = _api.MBReadMemory(MbRegister.MB_ERROR_CODE);
                if (statusWord != 0)
                {
                    var errCode = _api.MBReadMemory(MbRegister.MB_ERROR_CODE);
                    var errDat = _api.MBReadMemory(MbRegister.MB_ERROR_DATA);
                    // For this command the helper reports the UCB identifier in the error-address
                    // register, which the log line prints as a two-digit hexadecimal value.
                    var ucbId = _api.MBReadMemory(MbRegister.MB_ERROR_ADDR);

                    Logger.Info($" Protection deactivation for UCB_ID_{ucbId:X2} failed. Err_code: 0x{errCode:X8}, Err_dat: 0x{errDat:X8}.");
                }

                // protStatus is read whenever the command finished, even when the error code is
                // nonzero, so callers get the protection state in both cases.
                protStatus = _api.MBReadMemory(MbRegister.MB_DATA);
            }

            return statusWord;
        }

        /// <summary>
        /// Only starts a DMA write: it returns once the helper has accepted the command (or throws
        /// after about 100 ms). It does not wait for the transfer to finish, so the caller must
        /// complete the transfer and wait for the result separately.
        /// </summary>
        public void StartWriteFlashDma(UInt32 areaStartAddress, UInt32 areaLength)
        {
            _api.MBWriteMemory(areaStartAddress, MbRegister.MB_PARAM_A);
            _api.MBWriteMemory(areaLength, MbRegister.MB_DATA_LENGTH);
            _api.MBWriteMemory(MbCommands.WRITE_FLASH_DMA, MbRegister.MB_COMMAND_WORD);

            MbGetControlWord();
        }

        /// <summary>
        /// Starts a DMA verify the same way as StartWriteFlashDma; acceptance is confirmed,
        /// completion is not.
        /// </summary>
        public void StartVerifyFlashDma(UInt32 areaStartAddress, UInt32 areaLength)
        {
            _api.MBWriteMemory(areaStartAddress, MbRegister.MB_PARAM_A);
            _api.MBWriteMemory(areaLength, MbRegister.MB_DATA_LENGTH);
            _api.MBWriteMemory(MbCommands.VERIFY_FLASH_DMA, MbRegister.MB_COMMAND_WORD);

            MbGetControlWord();
        }

        /// <summary>
        /// Rejects requests larger than the destination before touching the device. Otherwise it
        /// issues the read command, lets the FPGA API move areaLength bytes into data by DMA, then
        /// waits up to TIMEOUT_DMA_OPERATION for the helper's status.
        /// </summary>
        public UInt32 ReadFlashDma(UInt32 areaStartAddress, UInt32 areaLength, byte[] data)
        {
            if (areaLength > data.Length)
            {
                return (uint)MbStatusCodes.STATUS_BUFFER_SIZE_ERROR;
            }

            _api.MBWriteMemory(areaStartAddress, MbRegister.MB_PARAM_A);
            _api.MBWriteMemory(areaLength, MbRegister.MB_DATA_LENGTH);
            _api.MBWriteMemory(MbCommands.READ_FLASH_DMA, MbRegister.MB_COMMAND_WORD);

            // The DMA transfer is started only after the command word is written, so that the
            // helper is already producing data when the host starts receiving.
            _api.StartReadDmaTransfer(data, (int)areaLength);

            return MbGetStatusWord(TIMEOUT_DMA_OPERATION);
        }

        /// <summary>
        /// On success the helper's CRC32 of the area is copied from MB_AREA_CRC32 into areaCrc; on
        /// failure areaCrc is left unchanged and the status is returned.
        /// </summary>
        public UInt32 CalcAreaCrc(UInt32 areaStartAddress, UInt32 areaLength, ref UInt32 areaCrc)
        {
            _api.MBWriteMemory(areaStartAddress, MbRegister.MB_PARAM_A);
            _api.MBWriteMemory(areaLength, MbRegister.MB_DATA_LENGTH);
            _api.MBWriteMemory(MbCommands.CALC_AREA_CRC, MbRegister.MB_COMMAND_WORD);

            var retVal = MbGetStatusWord(TIMEOUT_1_SEC, true);

            if (retVal == 0)
            {
                areaCrc = _api.MBReadMemory(MbRegister.MB_AREA_CRC32);
            }

            return retVal;
        }

        /// <summary>
        /// Shared routine for the non-DMA write, verify and UCB-program commands. It sends data in
        /// chunks of at most 1 KB through the shared buffer and stops at the first chunk that
        /// fails, returning that chunk's status or error code. Chunks already sent stay applied.
        /// </summary>
        private UInt32 ExecFlashOpNoDma(UInt32 mbCommand, UInt32 areaStartAddress, UInt32 areaLength, byte[] data)
        {
            if (areaLength > data.Length)
            {
                return (uint)MbStatusCodes.STATUS_BUFFER_SIZE_ERROR;
            }

            UInt32 filledLen = 0;
            while (filledLen < areaLength)
            {
                // Chunk size is the full buffer except for the last remainder; for example,
                // areaLength 2500 gives chunks of 1024, 1024 and 452 bytes at device offsets 0,
                // 1024 and 2048.
                UInt32 len = MB_DATA_BUFFER_MAX_SIZE_1KB;
                if ((areaLength - filledLen) < len)
                {
                    len = areaLength - filledLen;
                }

                for (uint i = 0; i < len; i += 4)
                {
                    // Packs four bytes into one little-endian word. The shifted parts never
                    // overlap, so XOR gives the same result as OR; for example, bytes 11 22 33 44
                    // become 0x44332211.
                    UInt32 writeVal = ((UInt32)data[filledLen + i] ^ (((UInt32)data[filledLen + i + 1]) << 8) ^
                        (((UInt32)data[filledLen + i + 2]) << 16) ^ (((UInt32)data[filledLen + i + 3]) << 24));
                    _api.MBWriteMemory(writeVal, MB_DATA_BUFFER_START_ADDRESS + i);
                }

                // Each chunk targets the device address advanced by the bytes already sent, and
                // the command word is written last so that the helper sees a complete parameter
                // set.
                _api.MBWriteMemory(areaStartAddress + filledLen, MbRegister.MB_PARAM_A);
                _api.MBWriteMemory(len, MbRegister.MB_DATA_LENGTH);
                _api.MBWriteMemory(MB_DATA_BUFFER_START_ADDRESS, MbRegister.MB_ADDRESS);
                _api.MBWriteMemory(mbCommand, MbRegister.MB_COMMAND_WORD);

                // Advanced before the result is checked; this does not matter on failure because
                // the method returns immediately.
                filledLen += len;

                var retVal = MbGetStatusWord(TIMEOUT_1_SEC, true);

                if (retVal == 0)
                {
                    // A zero status means only that the helper finished, so the error-code
                    // register is checked too, and a nonzero value becomes the method's result.
                    retVal = _api.MBReadMemory(MbRegister.MB_ERROR_CODE);
                    if (retVal != 0)
                    {
                        var errCode = _api.MBReadMemory(MbRegister.MB_ERROR_CODE);
                        var errDat = _api.MBReadMemory(MbRegister.MB_ERROR_DATA);
                        var errAddr = _api.MBReadMemory(MbRegister.MB_ERROR_ADDR);

                        Logger.Info($" ### err_code: 0x{errCode:X8}, err_dat: 0x{errDat:X8}, err_addr: 0x{errAddr:X8} ###");
                    }
                }

                if (retVal != 0)
                {
                    return retVal;
                }
            }

            return 0;
        }

        /// <summary>
        /// Programs flash through the chunked buffer path using the WRITE_FLASH command.
        /// </summary>
        public UInt32 ProgramFlashNoDma(UInt32 areaStartAddress, UInt32 areaLength, byte[] data)
        {
            return ExecFlashOpNoDma(MbCommands.WRITE_FLASH, areaStartAddress, areaLength, data);
        }

        /// <summary>
        /// Sends the expected data in chunks with VERIFY_FLASH so that the helper compares it
        /// against flash; a mismatch is reported through the same status or error-code path.
        /// </summary>
        public UInt32 VerifyFlashNoDma(UInt32 areaStartAddress, UInt32 areaLength, byte[] data)
        {
            return ExecFlashOpNoDma(MbCommands.VERIFY_FLASH, areaStartAddress, areaLength, data);
        }

        /// <summary>
        /// Programs UCB content through the chunked buffer path using the WRITE_UCB command.
        /// </summary>
        public UInt32 ProgramUcbNoDma(UInt32 areaStartAddress, UInt32 areaLength, byte[] data)
        {
            return ExecFlashOpNoDma(MbCommands.WRITE_UCB, areaStartAddress, areaLength, data);
        }

        /// <summary>
        /// Reads device memory in 1 KB chunks without DMA. Unlike ExecFlashOpNoDma, the buffer is
        /// copied only after the chunk's status is zero, and the error-code register is not
        /// checked. A failing chunk returns its status and leaves the later part of data untouched.
        /// </summary>
        public UInt32 ReadMemoryNoDma(UInt32 areaStartAddress, UInt32 areaLength, byte[] data)
        {
            if (areaLength > data.Length)
            {
                return (uint)MbStatusCodes.STATUS_BUFFER_SIZE_ERROR;
            }

            UInt32 filledLen = 0;
            while (filledLen < areaLength)
            {
                UInt32 len = MB_DATA_BUFFER_MAX_SIZE_1KB;
                if ((areaLength - filledLen) < len)
                {
                    len = areaLength - filledLen;
                }

                _api.MBWriteMemory(areaStartAddress + filledLen, MbRegister.MB_PARAM_A);
                _api.MBWriteMemory(len, MbRegister.MB_DATA_LENGTH);
                _api.MBWriteMemory(MB_DATA_BUFFER_START_ADDRESS, MbRegister.MB_ADDRESS);

                _api.MBWriteMemory(MbCommands.READ_FLASH, MbRegister.MB_COMMAND_WORD);

                var retVal = MbGetStatusWord(TIMEOUT_1_SEC);

                if (retVal != 0)
                {
                    return retVal;
                }

                // Unpacks each buffer word least significant byte first, which reverses the
                // packing used by ExecFlashOpNoDma.
                for (uint i = 0; i < len; i += 4)
                {
                    var regVal = _api.MBReadMemory(MB_DATA_BUFFER_START_ADDRESS + i);
                    data[filledLen + i + 0] = (byte)(regVal & 0xFF);
                    data[filledLen + i + 1] = (byte)((regVal >> 8) & 0xFF);
                    data[filledLen + i + 2] = (byte)((regVal >> 16) & 0xFF);
                    data[filledLen + i + 3] = (byte)((regVal >> 24) & 0xFF);
                }

                filledLen += len;
            }

            return 0;
        }

        /// <summary>
        /// MicroBlaze addresses of the mailbox registers, placed at the top of its memory and
        /// descending in 4-byte steps, together with the handshake codes the helper reports in
        /// MB_STATUS_WORD at startup.
        /// </summary>
        public class MbRegister
        {
            public const UInt32 MB_STATUS_WORD = 0x00001FFC;
            public const UInt32 MB_COMMAND_WORD = 0x00001FF8;
            public const UInt32 MB_DATA_LENGTH = 0x00001FF4;
            public const UInt32 MB_ADDRESS = 0x00001FF0;
            public const UInt32 MB_DATA = 0x00001FEC;
            public const UInt32 MB_PARAM_A = 0x00001FE8;
            public const UInt32 MB_PARAM_B = 0x00001FE4;
            public const UInt32 MB_PARAM_C = 0x00001FE0;
            public const UInt32 MB_PARAM_D = 0x00001FDC;
            public const UInt32 TG_DATA_PART = 0x00001FD8;
            public const UInt32 TG_CMD_PART = 0x00001FD4;
            public const UInt32 MB_ERROR_CODE = 0x00001FBC;
            public const UInt32 MB_ERROR_DATA = 0x00001FB8;
            public const UInt32 MB_ERROR_ADDR = 0x00001FB4;
            public const UInt32 MB_AREA_CRC32 = 0x00001FB0;
            /// <summary>
            /// The eight password words sit in consecutive descending registers from 0x1FAC to
            /// 0x1F90, filled by both password-taking commands.
            /// </summary>
            public const UInt32 MB_PW0 = 0x00001FAC;
            public const UInt32 MB_PW1 = 0x00001FA8;
            public const UInt32 MB_PW2 = 0x00001FA4;
            public const UInt32 MB_PW3 = 0x00001FA0;
            public const UInt32 MB_PW4 = 0x00001F9C;
            public const UInt32 MB_PW5 = 0x00001F98;
            public const UInt32 MB_PW6 = 0x00001F94;
            public const UInt32 MB_PW7 = 0x00001F90;

            public const UInt32 HS_CODE1 = 0x120055AA;
            public const UInt32 HS_CODE2 = 0x6700AA55;
            public const UInt32 DEAD_CODE = 0xDEADC0DE;
        }

        /// <summary>
        /// Command codes written to MB_COMMAND_WORD; writing one of them starts the matching helper
        /// routine.
        /// </summary>
        private class MbCommands
        {
            public const UInt32 GET_DEBUG_LOG = 0x0F;
            public const UInt32 INIT_DEVICE = 0x11;
            public const UInt32 INIT_DEVICE_WITH_PW = 0x12;
            public const UInt32 READ_MEM32 = 0x1A;
            public const UInt32 WRITE_MEM32 = 0x1B;
            public const UInt32 ERASE_SECTOR = 0x21;
            public const UInt32 WRITE_FLASH_DMA = 0x22;
            public const UInt32 READ_FLASH_DMA = 0x23;
            public const UInt32 VERIFY_FLASH_DMA = 0x24;
            public const UInt32 WRITE_FLASH = 0x25;
            public const UInt32 READ_FLASH = 0x26;
            public const UInt32 VERIFY_FLASH = 0x27;
            public const UInt32 WRITE_UCB = 0x28;
            public const UInt32 CALC_AREA_CRC = 0x2A;
            public const UInt32 DISABLE_PROTECTION = 0x30;
        }

        /// <summary>
        /// The numeric values equal the generation number, which GetByteCode prints in its error
        /// message.
        /// </summary>
        public enum AurixGen : uint
        {
            Aurix2G = 0x02,
            Aurix3G = 0x03
        }

        /// <summary>
        /// Host-side result codes returned as uint through the same channel as helper status words.
        /// STATUS_BUFFER_SIZE_ERROR is produced here before any register access, while
        /// STATUS_HAR_ERROR is compared against the helper's status in the initialise methods.
        /// </summary>
        public enum MbStatusCodes : uint
        {
            STATUS_HAR_ERROR = 0x0000E102,
            STATUS_BUFFER_SIZE_ERROR = 0xE5000020,
        }
    }
}
