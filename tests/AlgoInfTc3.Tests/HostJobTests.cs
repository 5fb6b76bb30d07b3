/*
 * Runs whole jobs through ProgrammerHost, which gets AlgoTc3 instances from the factory, drives
 * them on the test's Tc3DeviceStandIn and takes settings as name and value strings. The device
 * lives for the whole test, so whatever one job writes, erases or unlocks is seen by the next, and
 * several tests rely on that. Results are checked through the host's Read, Verify and BlankCheck,
 * and also by reading device memory directly with Word.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlgoFoundation;
using Stubs;
using ViperExceptions;
using Xunit;

namespace AlgoInfTc3.Tests
{
    public class HostJobTests
    {
        /// <summary>
        /// Data is keyed by device address; UcbDflashOrig is the address that Read reports as the
        /// UCB_DFLASH_ORIG region.
        /// </summary>
        private const long Pflash0 = 0xA0000000, Pflash1 = 0xA0300000, Dflash0 = 0xAF000000, UcbDflashOrig = 0xAF402200;
        private readonly Tc3DeviceStandIn _device = new Tc3DeviceStandIn();

        private ProgrammerHost Host(params (string Name, string Value)[] settings)
        {
            return new ProgrammerHost(() => new AlgoTc3(), _device, settings.ToDictionary(s => s.Name, s => s.Value));
        }

        /// <summary>
        /// A Random with a fixed seed fills the same bytes on every run, so each seed stands for
        /// one repeatable pattern.
        /// </summary>
        private static byte[] Pattern(int length, int seed)
        {
            var bytes = new byte[length];
            new Random(seed).NextBytes(bytes);
            return bytes;
        }

        /// <summary>
        /// Reads four bytes straight from the device model, bypassing the algo, and joins them in
        /// BitConverter's byte order.
        /// </summary>
        private uint Word(uint address)
        {
            return BitConverter.ToUInt32(_device.ReadMemory(address, 4));
        }

        [Fact]
        public void Program_ErasesThenProgramsAndVerifies_AndReadGivesTheDataBack()
        {
            var ucb = Pattern(512, 3);
            // Zeroing the word at 0x1F0 leaves this UCB image without a confirmation code.
            BitConverter.GetBytes(0u).CopyTo(ucb, 0x1F0);
            var data = new Dictionary<long, byte[]>
            {
                { Pflash0 + 0x100, Pattern(1000, 1) },   // not slice aligned: padded with the blank state
                { Dflash0, Pattern(100, 2) },
                { UcbDflashOrig, ucb },
            };
            var host = Host();
            // A first job writes PFLASH1, so the second job's erase can be seen to clear it.
            host.Program(new Dictionary<long, byte[]> { { Pflash1, Pattern(64, 4) } });

            host.Program(data);

            Assert.Equal(0u, Word((uint)Pflash1));   // erased by the second job
            Assert.Equal(0x43211234u, Word(0xAF405E00 + 0x1F0));   // every UCB recovered with the unlocked code
            Assert.Equal(_device.ReadMemory(0xAF405E00, 512), Tc3Helper.CreateUcbWithUnlockedCode(new byte[0]));   // no UCB data: as recovered
            Assert.Equal(0x43211234u, Word((uint)UcbDflashOrig + 0x1F0));   // put in where the data has no confirmation code
            var read = host.Read(new[] { "PFLASH0", "PFLASH0 cached", "DFLASH0", "UCB_DFLASH_ORIG" });
            Assert.Equal(data[Pflash0 + 0x100], read["PFLASH0"].Skip(0x100).Take(1000));
            Assert.Equal(read["PFLASH0"], read["PFLASH0 cached"]);
            // The padding before the data reads as 0, so the blank state used for padding is 0.
            Assert.Equal(new byte[0x100], read["PFLASH0"].Take(0x100));
            Assert.Equal(data[Dflash0], read["DFLASH0"].Take(100));
            // Only the bytes up to 0x1F0 match the written UCB, because the confirmation word is
            // replaced.
            Assert.Equal(ucb.Take(0x1F0), read["UCB_DFLASH_ORIG"].Take(0x1F0));
            Assert.Contains("\"CHIPID\":\"0x87226480\"", host.DeviceInfo);

            // Verify passes on the programmed bytes and throws ALGO_VERIFY_FLASH_COMMAND_FAILED,
            // naming STATUS_VER_FAIL, on other bytes.
            host.Verify(new Dictionary<long, byte[]> { { Dflash0, data[Dflash0] } });
            var error = Assert.Throws<ViperException>(() => host.Verify(new Dictionary<long, byte[]> { { Dflash0, Pattern(100, 5) } }));
            Assert.Equal(ErrorCodes.ALGO_VERIFY_FLASH_COMMAND_FAILED, error.ErrorCode);
            Assert.Contains("STATUS_VER_FAIL", error.Message);
        }

        [Fact]
        public void Program_OnADebugLockedDevice_RecoversTheDebugUcbAndEnters()
        {
            // Locks the debug interface with first password word 0xA5 and the other seven words 0.
            _device.SetDebugPassword(0xA5, 0, 0, 0, 0, 0, 0, 0);

            // Settings are strings: the flag is given as "true" and the password word in hex with
            // 0x.
            Host(("DebugPwdRequired", "true"), ("DebugPw0", "0xA5")).Program(new Dictionary<long, byte[]> { { Pflash0, Pattern(32, 6) } });

            Host().BlankCheck(new[] { "PFLASH1" });   // the debug interface is open now
        }

        [Fact]
        public void Program_OnAProtectedUcbWithoutItsPassword_FailsTheErase()
        {
            // No job gives this UCB password, so the erase fails and the message carries
            // 0xAF402200, the UcbDflashOrig address.
            _device.SetUcbPasswordOfIdentNr(0x11, 1, 2, 3, 4, 5, 6, 7, 8);

            var error = Assert.Throws<ViperException>(() => Host().Program(new Dictionary<long, byte[]> { { Pflash0, Pattern(32, 7) } }));

            Assert.Equal(ErrorCodes.ALGO_FLASH_ERASE_COMMAND_FAILED, error.ErrorCode);
            Assert.Contains("0xAF402200", error.Message);
        }

        [Fact]
        public void Verify_WithMarginVerify_ChecksBothMarginLevels()
        {
            var data = new Dictionary<long, byte[]> { { Pflash1, Pattern(4096, 8) } };
            Host().Program(data);

            // The margin option is chosen by its name, Enable.
            Host(("MarginVerifySelection", "Enable")).Verify(data);

            Assert.Equal(0xAA02050Au, Word(0xF8821108));   // PFLASH1 left at margin level 1, after level 0
        }

        [Fact]
        public void BlankCheck_PassesOnBlankRegionsAndNamesTheFirstWrittenAddress()
        {
            var host = Host();
            // A null region list passes on the fresh device.
            host.BlankCheck(null);
            // Writes 0, 0, 0, 7 at DFLASH0 + 0x48; with blank state 0, the first non-blank byte is
            // at 0xAF000048 + 3 = 0xAF00004B.
            host.Program(new Dictionary<long, byte[]> { { Dflash0 + 0x48, new byte[] { 0, 0, 0, 7 } } });

            // PFLASH0 is still blank, so the failure comes from DFLASH0, and the message gives
            // both the region and the first written address.
            var error = Assert.Throws<ViperException>(() => host.BlankCheck(new[] { "PFLASH0", "DFLASH0" }));

            Assert.Equal(ErrorCodes.BlankCheckFail, error.ErrorCode);
            Assert.Contains("DFLASH0 at 0xAF00004B", error.Message);
        }
    }
}
