/*
 * Runs the TC3 algo's device-facing operations against a fresh Tc3DeviceStandIn, which serves as
 * the algo's FPGA interface and as the device model whose memory, IDs and passwords the tests set
 * and read. Every test starts from an algo set up for a programming-and-verify job and already
 * powered up. The three pre-region operations are reached by index and run either one at a time or
 * all in list order. Tests that drive unlock alone first run operation 0 to set up the MicroBlaze.
 * Tests change device state and operation properties between runs, then check which combinations
 * throw ViperException and with what code and message.
 */
using System.Linq;
using AlgoBase;
using AlgoDapDesignInfAurix;
using AlgoFoundation;
using AlgoUtilities;
using Newtonsoft.Json.Linq;
using Stubs;
using ViperExceptions;
using Xunit;

namespace AlgoInfTc3.Tests
{
    public class DeviceOperationTests
    {
        private readonly Tc3DeviceStandIn _device = new Tc3DeviceStandIn();
        private readonly AlgoTc3 _algo;

        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own device and algo;
        /// PowerUp runs here, so each test begins with the supplies on.
        /// </summary>
        public DeviceOperationTests()
        {
            _algo = new AlgoTc3 { DutId = 1, FpgaApi = _device, JobProcessEnum = JobProgVerifyProcess.DeviceProgrammingVerify };
            _algo.Init();
            _algo.PowerUp.Run();
        }

        /// <summary>
        /// Indexes 1 and 2 follow the order checked in DriverSetupTests: Setup MicroBlaze support,
        /// Unlock Device, ID Check; the casts fail if that order changes.
        /// </summary>
        private AlgoTc3InitializeDeviceWithPwd Unlock => (AlgoTc3InitializeDeviceWithPwd)_algo.PreRegionOperations[1];
        private AlgoTc3IdCheck IdCheck => (AlgoTc3IdCheck)_algo.PreRegionOperations[2];

        /// <summary>
        /// Runs the operations in list order, as a job does before any region; the first one that
        /// throws stops the rest, and its exception reaches the caller.
        /// </summary>
        private void RunPreRegionOperations()
        {
            _algo.PreRegionOperations.ForEach(operation => operation.Run());
        }

        [Fact]
        public void PowerUpAndDown_SetPinsAndVoltages()
        {
            Assert.Equal(1.25f, _device.Vcc);
            Assert.Equal(3.3f, _device.Vio);
            Assert.True(_device.MbPrived);
            Assert.True(_device.Pins[TargetConnections.EX10] && _device.Pins[TargetConnections.EX11]);
            Assert.False(_device.Pins[TargetConnections.EX1] || _device.Pins[TargetConnections.EX9] || _device.Pins[TargetConnections.EX17]);

            // Power-down must bring both supplies back to zero, whatever the pin states.
            _algo.PowerDown.Run();

            Assert.Equal(0f, _device.Vcc);
            Assert.Equal(0f, _device.Vio);
        }

        [Fact]
        public void SetupMicroBlaze_LoadsAurix2ByteCodeAndHandshakes()
        {
            _algo.PreRegionOperations[0].Run();

            // Comparing with byte code built fresh for Aurix2G keeps the test free of the actual
            // byte values, while still showing that this algo picks the second generation.
            Assert.Equal(new AlgoDapDesignAurix(null, AlgoDapDesignAurix.AurixGen.Aurix2G).GetByteCode(), _device.ByteCode);
            // Once operation 0 has loaded and started the byte code, MB_STATUS_WORD reads
            // HS_CODE2; the next test shows the handshake fails without that.
            Assert.Equal(AlgoDapDesignAurix.MbRegister.HS_CODE2, _device.MBReadMemory(AlgoDapDesignAurix.MbRegister.MB_STATUS_WORD));
        }

        [Fact]
        public void SetupMicroBlaze_WithoutRunningByteCode_MissesTheHandshake()
        {
            // No byte code has been loaded in this test, so the handshake, called directly, must
            // fail at its first stage.
            var error = Assert.Throws<ViperException>(() => _algo.Tc3Parms.AlgoDapDesignAurix.HandshakeWithMbCodeAtStartup());

            Assert.Contains("Missed 1st HS", error.Message);
        }

        [Fact]
        public void PreRegionOperations_EnterProgrammingModeAndFillTheDeviceData()
        {
            RunPreRegionOperations();

            // These are the IDs Tc3DeviceStandIn reports unless a test changes them.
            Assert.Equal(0x87226480u, _algo.AlgoTc3Data.ChipId);
            Assert.Equal(0x1820u, _algo.AlgoTc3Data.ManId);
            Assert.Equal(_device.JtagId, _algo.AlgoTc3Data.JtagId);
            Assert.Equal(_device.DbgId, _algo.AlgoTc3Data.DbgId);
            // The algo keeps the UID in the reverse byte order of the device's Uid.
            Assert.Equal(_device.Uid.Reverse(), _algo.AlgoTc3Data.Uid);

            var info = JObject.Parse(_algo.CollectDeviceInfo());
            // The JSON UID is 0x plus the reversed bytes as two upper-case hex digits each; for
            // example, device bytes 01 AB give 0xAB01.
            Assert.Equal("0x" + string.Concat(_device.Uid.Reverse().Select(b => b.ToString("X2"))), (string)info["DeviceInformation"]["UID"]);
            Assert.Equal("0x87226480", (string)info["DeviceInformation"]["CHIPID"]);
        }

        [Fact]
        public void Unlock_WithDebugPassword_EntersALockedDevice()
        {
            // Eight debug password words lock the debug interface; only MicroBlaze setup runs, so
            // Unlock can be driven on its own.
            _device.SetDebugPassword(1, 2, 3, 4, 5, 6, 7, 8);
            _algo.PreRegionOperations[0].Run();

            // With DebugPwdRequired off, unlocking a locked device fails with PhyUnknownFailure
            // and a message carrying 0xE102.
            var error = Assert.Throws<ViperException>(() => Unlock.Run());
            Assert.Equal(ErrorCodes.PhyUnknownFailure, error.ErrorCode);
            Assert.Contains("DAP Interface Locked!", error.Message);
            Assert.Contains("(0xE102)", error.Message);

            // Only the last word is right at this point, so a partly correct password is still
            // rejected.
            Unlock.DebugPwdRequired = true;
            Unlock.DebugPw7 = 8;
            Assert.Throws<ViperException>(() => Unlock.Run());

            (Unlock.DebugPw0, Unlock.DebugPw1, Unlock.DebugPw2, Unlock.DebugPw3, Unlock.DebugPw4, Unlock.DebugPw5, Unlock.DebugPw6) = (1, 2, 3, 4, 5, 6, 7);
            // All eight words now match the device's 1 to 8, so the unlock goes through.
            Unlock.Run();
        }

        [Fact]
        public void Unlock_DisablesUcbProtectionOnlyWithTheRightPassword()
        {
            // The run below shows that the PFLASH password is checked against the UCB of ident
            // number 0x10 and the SWAP password against 0x17.
            _device.SetUcbPasswordOfIdentNr(0x10, 0xCAFE, 0, 0, 0, 0, 0, 0, 0);
            _device.SetUcbPasswordOfIdentNr(0x17, 0xBEEF, 0, 0, 0, 0, 0, 0, 0);
            _algo.PreRegionOperations[0].Run();
            Unlock.PflashPwdRequired = true;
            Unlock.PflashPw0 = 0xCAFE;
            Unlock.SwapPwdRequired = true;
            Unlock.SwapPw0 = 0xCAFE;

            // The PFLASH password matches but the SWAP one does not, so the error names UCB_SWAP;
            // with the SWAP word corrected, the same operation succeeds.
            var error = Assert.Throws<ViperException>(() => Unlock.Run());

            Assert.Contains("UCB_SWAP", error.Message);
            Unlock.SwapPw0 = 0xBEEF;
            Unlock.Run();
        }

        [Fact]
        public void IdCheck_RejectsWrongMarkerManIdAndChipId()
        {
            // A zero test pass marker fails the ID check with BadDut.
            _device.TestPassMarker = 0;
            var error = Assert.Throws<ViperException>(RunPreRegionOperations);
            Assert.Equal(ErrorCodes.BadDut, error.ErrorCode);

            // With the marker check off, a wrong manufacturer ID gives ChipIdFail, and the message
            // names MANID.
            IdCheck.CheckForTestPassMarker = false;
            _device.ManId = 0x1821;
            error = Assert.Throws<ViperException>(RunPreRegionOperations);
            Assert.Equal(ErrorCodes.ChipIdFail, error.ErrorCode);
            Assert.Contains("MANID", error.Message);

            _device.ManId = 0x1820;
            // 0x87226580 differs from the expected 0x87226480 above the lowest hex digit, so it is
            // a mismatch even with the revision check off.
            _device.ChipId = 0x87226580;
            error = Assert.Throws<ViperException>(RunPreRegionOperations);
            Assert.Contains("CHIPID mismatch", error.Message);
        }

        [Fact]
        public void IdCheck_ComparesTheRevisionOnlyWhenSelected()
        {
            // 0x87226482 differs from the expected 0x87226480 only in the lowest hex digit and
            // still passes, so that digit is ignored by default.
            _device.ChipId = 0x87226482;
            RunPreRegionOperations();

            // With RevisionIdSelect on, the ChipId property set here is the expected value and the
            // lowest digit counts: 0x87226481 fails against the device's 0x87226482, and
            // 0x87226482 passes.
            IdCheck.RevisionIdSelect = true;
            IdCheck.ChipId = 0x87226481;
            var error = Assert.Throws<ViperException>(RunPreRegionOperations);
            Assert.Equal(ErrorCodes.ChipIdFail, error.ErrorCode);

            IdCheck.ChipId = 0x87226482;
            RunPreRegionOperations();
        }

        [Fact]
        public void DapDesign_ReadsAndWritesWordsAndChecksTheInfoBufferSize()
        {
            // The pre-region operations run first, so the byte code is loaded and the device
            // entered before the direct calls below.
            RunPreRegionOperations();
            var dapDesign = _algo.Tc3Parms.AlgoDapDesignAurix;
            uint word = 0, ioInfo = 0;

            // The word written to 0xF8801104 reads back unchanged, and both calls return 0.
            Assert.Equal(0u, dapDesign.WriteMem32(0xF8801104, 0x02010000));
            Assert.Equal(0u, dapDesign.ReadMem32(ref word, 0xF8801104));
            Assert.Equal(0x02010000u, word);
            // A 0x3FF-byte (1023) info buffer is too small; InitializeDevice reports this as a
            // returned STATUS_BUFFER_SIZE_ERROR value rather than by throwing.
            Assert.Equal((uint)AlgoDapDesignAurix.MbStatusCodes.STATUS_BUFFER_SIZE_ERROR,
                dapDesign.InitializeDevice(50000000, ref ioInfo, new byte[0x3FF]));
        }
    }
}
