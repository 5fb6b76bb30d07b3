using AlgoFoundation;
using System;
using System.ComponentModel;

namespace AlgoInfTc3
{

    #region DAP frequency

    /// <summary>
    /// Each value is the clock rate in Hz, for example DapClk10MHz = 10000000. Description holds
    /// the display text, including its trailing space.
    /// </summary>
    public enum DapClockFrequencies
    {
        [Description("2 MHz ")]
        DapClk2MHz = 2000000,
        [Description("5 MHz ")]
        DapClk5MHz = 5000000,
        [Description("10 MHz ")]
        DapClk10MHz = 10000000,
        [Description("25 MHz ")]
        DapClk25MHz = 25000000,
        [Description("50 MHz ")]
        DapClk50MHz = 50000000
    }

    #endregion

    // Define Tc3StatusCodes
    public enum Tc3StatusCode : UInt32
    {
        // Status of a DAP request the MicroBlaze finished successfully.
        DAP_RQ_STAT_SUCCESS = 0,

        // Algo status code are the ErrorCode enums defined in ViperExceptions class.
        STATUS_OK = (UInt32)ErrorCodes.ProgOk,
        /// <summary>
        /// These equal the ErrorCodes values, so such a status casts directly back to ErrorCodes.
        /// </summary>
        STATUS_ERASE_FAIL = (UInt32)ErrorCodes.EraseFail,
        STATUS_BC_FAIL = (UInt32)ErrorCodes.BlankCheckFail,
        STATUS_PROG_FAIL = (UInt32)ErrorCodes.ProgFail,
        STATUS_CRC_ERROR = (UInt32)ErrorCodes.BadCrc,
        STATUS_VER_FAIL = (UInt32)ErrorCodes.VerifyFail,

        // MCU status code defined in Algo\..\Common\AlgoPublic.h
        STATUS_DAP_ERROR = 0xE000,
        /// <summary>
        /// MCU codes are offsets from 0xE000. For example, SEQ_DAPISC is 0xE001, RD_BLK_ERROR is
        /// 0xE030 and FD_TIMEOUT0 is 0xE300. They must stay equal to the values the MCU reports.
        /// </summary>
        STATUS_DAP_ERROR_SEQ_DAPISC = (STATUS_DAP_ERROR + 0x01),
        STATUS_DAP_ERROR_SEQ_CLIENT_SET_CBS = (STATUS_DAP_ERROR + 0x06),
        STATUS_DAP_ERROR_SEQ_CLIENT_READ_IO_SUPERVISOR = (STATUS_DAP_ERROR + 0x07),
        STATUS_DAP_ERROR_SEQ_CLIENT_WRITE_IO_SET_OJCONF = (STATUS_DAP_ERROR + 0x08),
        STATUS_DAP_ERROR_SEQ_READ16_W_CRC6 = (STATUS_DAP_ERROR + 0x0A),
        STATUS_DAP_ERROR_SEQ_READ32_W_CRC6 = (STATUS_DAP_ERROR + 0x0C),
        STATUS_DAP_ERROR_SEQ_CLIENT_READ_IO_READ_WORD = (STATUS_DAP_ERROR + 0x0E),
        STATUS_DAP_ERROR_SEQ_CLIENT_WRITE32 = (STATUS_DAP_ERROR + 0x0F),
        STATUS_DAP_ERROR_SEQ_CLIENT_WRITE12 = (STATUS_DAP_ERROR + 0x12),
        STATUS_DAP_ERROR_SEQ_CLIENT_BLOCKWRITE = (STATUS_DAP_ERROR + 0x15),
        STATUS_DAP_ERROR_SEQ_WRITE_PARCEL = (STATUS_DAP_ERROR + 0x18),
        STATUS_DAP_ERROR_SEQ_READ32 = (STATUS_DAP_ERROR + 0x1B),
        STATUS_DAP_ERROR_SEQ_CLIENT_BLOCKREAD = (STATUS_DAP_ERROR + 0x1C),
        STATUS_DAP_RD_BLK_ERROR = (STATUS_DAP_ERROR + 0x30),
        STATUS_FD_TIMEOUT0_ERROR = (STATUS_DAP_ERROR + 0x300),
        STATUS_FD_TIMEOUT1_ERROR = (STATUS_DAP_ERROR + 0x301),
        STATUS_HAR_ERROR = (STATUS_DAP_ERROR + 0x302),
        STATUS_RST_ERROR = (STATUS_DAP_ERROR + 0x303),
        STATUS_DAPISC_ERROR = (STATUS_DAP_ERROR + 0x305),

        // Algo Dll status code
        // Should not override the algo status code
        STATUS_DEVICE_ERROR = (unchecked((UInt32)ErrorCodes.Tc3xx_DeviceErrorCode)),
        // Mcu status returned but the flag to check MCU is not maintained.
        STATUS_TIMEOUT = (unchecked((UInt32)ErrorCodes.Tc3xx_StatusTimeout)),
        /// <summary>
        /// unchecked allows an ErrorCodes value outside the UInt32 range, such as a negative one,
        /// to wrap. Without it, that constant conversion is a compile error.
        /// </summary>
        STATUS_BUFFER_SIZE_ERROR = (unchecked((UInt32)ErrorCodes.Tc3xx_StatusBufferSizeError)),
        STATUS_PROTECTION_ERROR = (unchecked((UInt32)ErrorCodes.Tc3xx_StatusProtectionError)),
        STATUS_DBG_PWD_TRANSMISSION_ERROR = (unchecked((UInt32)ErrorCodes.Tc3xx_StatusPasswordTransmissionError)),

        // For the Algorithm itself use Error Code defined in ViperException.
        STATUS_INVALID = unchecked((UInt32)ErrorCodes.Tc3xx_InvalidErrorCode),
        // Command Code is block into AlgoDll not passing to mcu.
        STATUS_UNKNOWN_CMD_ERROR = (0xDEADBEEF),
        // Fatal Error under DLL is the mcu status returned is not mapping to any status.
        STATUS_FATAL_ERROR = (0xDEADC0DE),
    }
}
