/*
 * Puts a target device into programming mode over its debug access port and then lifts password
 * protection on up to five configuration blocks, each one chosen by the user. Settings arrive
 * through the public configurable properties. The constructor sets every password flag to false
 * and every word to zero. Run first resets the shared device data, then enters programming mode,
 * with or without the debug password, and then issues one DisableProtection call per enabled block
 * in a fixed order. Any non-zero status ends the run by throwing ViperException. The driver-style
 * members at the end return fixed values and do no work.
 */
using System;
using System.Collections.ObjectModel;
using ViperExceptions;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;
using AlgoBase;
using AlgoFoundation;

namespace AlgoInfTc3;

/// <summary>
/// A runnable operation that unlocks the device. Its public properties are driven by the
/// configuration attributes. Each password group only matters when its "required" checkbox is set,
/// because Run reads the eight words of a group only inside that group's flag check.
/// </summary>
[Serializable]
public class AlgoTc3InitializeDeviceWithPwd : IRun, IOperation
{
    /// <summary>
    /// One logger shared by every instance of this class. It is used only to report the IOINFO
    /// value when entering programming mode fails.
    /// </summary>
    protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

    /// <summary>
    /// Supplied by the constructor and stored here. Run never reads it.
    /// </summary>
    private AlgoPhy.IAlgoFpgaApi _fpgaApi;
    /// <summary>
    /// Supplies the DAP interface object, the DAP frequency and the DUT id that Run uses in every
    /// device call and error message.
    /// </summary>
    private Tc3Parms _parms;
    /// <summary>
    /// Shared device data. Run resets it at the start and passes its InfoBuffer to the initialize
    /// call, which fills it.
    /// </summary>
    private AlgoTc3Data _deviceData;

    // Unlock settings
    [Configurable("Debug Password required", ConfigurationAccess.Public, "If enabled, enter the Debug Interface Password.", ConfigurationPresentation.Checkbox)]
    public bool DebugPwdRequired { get; set; }
    /// <summary>
    /// Word 0 of the eight-word debug password. Run passes the words in order 0 through 7 to
    /// InitializeDeviceWithPassword, and only when DebugPwdRequired is true.
    /// </summary>
    [Configurable("Debug PW0", ConfigurationAccess.Public, "Enter the least significant 32 bits of the debug password.", ConfigurationPresentation.Hex)]
    [DependentConfigurable("Debug Password required", Condition.Equals, true)]
    public uint DebugPw0 { get; set; }
    /// <summary>
    /// The dependent-configurable attribute ties each of these words to the checkbox, so the
    /// setting is only offered while the matching flag is true.
    /// </summary>
    [Configurable("Debug PW1", ConfigurationAccess.Public, "Enter debug PW1.", ConfigurationPresentation.Hex)]
    [DependentConfigurable("Debug Password required", Condition.Equals, true)]
    public uint DebugPw1 { get; set; }
    [Configurable("Debug PW2", ConfigurationAccess.Public, "Enter debug PW2.", ConfigurationPresentation.Hex)]
    [DependentConfigurable("Debug Password required", Condition.Equals, true)]
    public uint DebugPw2 { get; set; }
    [Configurable("Debug PW3", ConfigurationAccess.Public, "Enter debug PW3.", ConfigurationPresentation.Hex)]
    [DependentConfigurable("Debug Password required", Condition.Equals, true)]
    public uint DebugPw3 { get; set; }
    [Configurable("Debug PW4", ConfigurationAccess.Public, "Enter debug PW4.", ConfigurationPresentation.Hex)]
    [DependentConfigurable("Debug Password required", Condition.Equals, true)]
    public uint DebugPw4 { get; set; }
    [Configurable("Debug PW5", ConfigurationAccess.Public, "Enter debug PW5.", ConfigurationPresentation.Hex)]
    [DependentConfigurable("Debug Password required", Condition.Equals, true)]
    public uint DebugPw5 { get; set; }
    [Configurable("Debug PW6", ConfigurationAccess.Public, "Enter debug PW6.", ConfigurationPresentation.Hex)]
    [DependentConfigurable("Debug Password required", Condition.Equals, true)]
    public uint DebugPw6 { get; set; }
    [Configurable("Debug PW7", ConfigurationAccess.Public, "Enter the most significant 32 bits of the debug password.", ConfigurationPresentation.Hex)]
    [DependentConfigurable("Debug Password required", Condition.Equals, true)]
    public uint DebugPw7 { get; set; }

    /// <summary>
    /// When true, Run calls DisableProtection for the BMHD block right after programming mode is
    /// entered. This is the first block unlocked, before PFLASH, DFLASH, SWAP and ECPRIO.
    /// </summary>
    [Configurable("BMHD Password required", ConfigurationAccess.Public, "If enabled, enter the Password for UCB_BMHD_ORIG.", ConfigurationPresentation.Checkbox)]
    public bool BmhdPwdRequired { get; set; }
    /// <summary>
    /// Words 0 through 7 are passed in that order as the password arguments of the BMHD
    /// DisableProtection call.
    /// </summary>
    [Configurable("BMHD PW0", ConfigurationAccess.Public, "Enter the least significant 32 bits of the BMHD password.", ConfigurationPresentation.Hex)]
    [DependentConfigurable("BMHD Password required", Condition.Equals, true)]
    public uint BmhdPw0 { get; set; }
    [Configurable("BMHD PW1", ConfigurationAccess.Public, "Enter BMHD PW1.", ConfigurationPresentation.Hex)]
    [DependentConfigurable("BMHD Password required", Condition.Equals, true)]
    public uint BmhdPw1 { get; set; }
    [Configurable("BMHD PW2", ConfigurationAccess.Public, "Enter BMHD PW2.", ConfigurationPresentation.Hex)]
    [DependentConfigurable("BMHD Password required", Condition.Equals, true)]
    public uint BmhdPw2 { get; set; }
    [Configurable("BMHD PW3", ConfigurationAccess.Public, "Enter BMHD PW3.", ConfigurationPresentation.Hex)]
    [DependentConfigurable("BMHD Password required", Condition.Equals, true)]
    public uint BmhdPw3 { get; set; }
    [Configurable("BMHD PW4", ConfigurationAccess.Public, "Enter BMHD PW4.", ConfigurationPresentation.Hex)]
    [DependentConfigurable("BMHD Password required", Condition.Equals, true)]
    public uint BmhdPw4 { get; set; }
    [Configurable("BMHD PW5", ConfigurationAccess.Public, "Enter BMHD PW5.", ConfigurationPresentation.Hex)]
    [DependentConfigurable("BMHD Password required", Condition.Equals, true)]
    public uint BmhdPw5 { get; set; }
    [Configurable("BMHD PW6", ConfigurationAccess.Public, "Enter BMHD PW6.", ConfigurationPresentation.Hex)]
    [DependentConfigurable("BMHD Password required", Condition.Equals, true)]
    public uint BmhdPw6 { get; set; }
    [Configurable("BMHD PW7", ConfigurationAccess.Public, "Enter the most significant 32 bits of the BMHD password.", ConfigurationPresentation.Hex)]
    [DependentConfigurable("BMHD Password required", Condition.Equals, true)]
    public uint BmhdPw7 { get; set; }

    /// <summary>
    /// When true, Run unlocks the PFLASH block second. This runs only if the BMHD step, when
    /// enabled, returned status zero.
    /// </summary>
    [Configurable("PFLASH Password required", ConfigurationAccess.Public, "If enabled, enter the Password for UCB_PFLASH_ORIG.", ConfigurationPresentation.Checkbox)]
    public bool PflashPwdRequired { get; set; }
    [Configurable("PFLASH PW0", ConfigurationAccess.Public, "Enter the least significant 32 bits of the PFLASH password.", ConfigurationPresentation.Hex)]
    [DependentConfigurable("PFLASH Password required", Condition.Equals, true)]
    public uint PflashPw0 { get; set; }
    [Configurable("PFLASH PW1", ConfigurationAccess.Public, "Enter PFLASH PW1.", ConfigurationPresentation.Hex)]
    [DependentConfigurable("PFLASH Password required", Condition.Equals, true)]
    public uint PflashPw1 { get; set; }
    [Configurable("PFLASH PW2", ConfigurationAccess.Public, "Enter PFLASH PW2.", ConfigurationPresentation.Hex)]
    [DependentConfigurable("PFLASH Password required", Condition.Equals, true)]
    public uint PflashPw2 { get; set; }
    [Configurable("PFLASH PW3", ConfigurationAccess.Public, "Enter PFLASH PW3.", ConfigurationPresentation.Hex)]
    [DependentConfigurable("PFLASH Password required", Condition.Equals, true)]
    public uint PflashPw3 { get; set; }
    [Configurable("PFLASH PW4", ConfigurationAccess.Public, "Enter PFLASH PW4.", ConfigurationPresentation.Hex)]
    [DependentConfigurable("PFLASH Password required", Condition.Equals, true)]
    public uint PflashPw4 { get; set; }
    [Configurable("PFLASH PW5", ConfigurationAccess.Public, "Enter PFLASH PW5.", ConfigurationPresentation.Hex)]
    [DependentConfigurable("PFLASH Password required", Condition.Equals, true)]
    public uint PflashPw5 { get; set; }
    [Configurable("PFLASH PW6", ConfigurationAccess.Public, "Enter PFLASH PW6.", ConfigurationPresentation.Hex)]
    [DependentConfigurable("PFLASH Password required", Condition.Equals, true)]
    public uint PflashPw6 { get; set; }
    [Configurable("PFLASH PW7", ConfigurationAccess.Public, "Enter the most significant 32 bits of the PFLASH password.", ConfigurationPresentation.Hex)]
    [DependentConfigurable("PFLASH Password required", Condition.Equals, true)]
    public uint PflashPw7 { get; set; }

    /// <summary>
    /// When true, Run unlocks the DFLASH block third, after any enabled PFLASH unlock has
    /// succeeded.
    /// </summary>
    [Configurable("DFLASH Password required", ConfigurationAccess.Public, "If enabled, enter the Password for UCB_DFLASH_ORIG.", ConfigurationPresentation.Checkbox)]
    public bool DflashPwdRequired { get; set; }
    [Configurable("DFLASH PW0", ConfigurationAccess.Public, "Enter the least significant 32 bits of the DFLASH password.", ConfigurationPresentation.Hex)]
    [DependentConfigurable("DFLASH Password required", Condition.Equals, true)]
    public uint DflashPw0 { get; set; }
    [Configurable("DFLASH PW1", ConfigurationAccess.Public, "Enter DFLASH PW1.", ConfigurationPresentation.Hex)]
    [DependentConfigurable("DFLASH Password required", Condition.Equals, true)]
    public uint DflashPw1 { get; set; }
    [Configurable("DFLASH PW2", ConfigurationAccess.Public, "Enter DFLASH PW2.", ConfigurationPresentation.Hex)]
    [DependentConfigurable("DFLASH Password required", Condition.Equals, true)]
    public uint DflashPw2 { get; set; }
    [Configurable("DFLASH PW3", ConfigurationAccess.Public, "Enter DFLASH PW3.", ConfigurationPresentation.Hex)]
    [DependentConfigurable("DFLASH Password required", Condition.Equals, true)]
    public uint DflashPw3 { get; set; }
    [Configurable("DFLASH PW4", ConfigurationAccess.Public, "Enter DFLASH PW4.", ConfigurationPresentation.Hex)]
    [DependentConfigurable("DFLASH Password required", Condition.Equals, true)]
    public uint DflashPw4 { get; set; }
    [Configurable("DFLASH PW5", ConfigurationAccess.Public, "Enter DFLASH PW5.", ConfigurationPresentation.Hex)]
    [DependentConfigurable("DFLASH Password required", Condition.Equals, true)]
    public uint DflashPw5 { get; set; }
    [Configurable("DFLASH PW6", ConfigurationAccess.Public, "Enter DFLASH PW6.", ConfigurationPresentation.Hex)]
    [DependentConfigurable("DFLASH Password required", Condition.Equals, true)]
    public uint DflashPw6 { get; set; }
    [Configurable("DFLASH PW7", ConfigurationAccess.Public, "Enter the most significant 32 bits of the DFLASH password.", ConfigurationPresentation.Hex)]
    [DependentConfigurable("DFLASH Password required", Condition.Equals, true)]
    public uint DflashPw7 { get; set; }

    /// <summary>
    /// When true, Run unlocks the SWAP block fourth.
    /// </summary>
    [Configurable("SWAP Password required", ConfigurationAccess.Public, "If enabled, enter the Password for UCB_SWAP_ORIG.", ConfigurationPresentation.Checkbox)]
    public bool SwapPwdRequired { get; set; }
    [Configurable("SWAP PW0", ConfigurationAccess.Public, "Enter the least significant 32 bits of the SWAP password.", ConfigurationPresentation.Hex)]
    [DependentConfigurable("SWAP Password required", Condition.Equals, true)]
    public uint SwapPw0 { get; set; }
    [Configurable("SWAP PW1", ConfigurationAccess.Public, "Enter SWAP PW1.", ConfigurationPresentation.Hex)]
    [DependentConfigurable("SWAP Password required", Condition.Equals, true)]
    public uint SwapPw1 { get; set; }
    [Configurable("SWAP PW2", ConfigurationAccess.Public, "Enter SWAP PW2.", ConfigurationPresentation.Hex)]
    [DependentConfigurable("SWAP Password required", Condition.Equals, true)]
    public uint SwapPw2 { get; set; }
    [Configurable("SWAP PW3", ConfigurationAccess.Public, "Enter SWAP PW3.", ConfigurationPresentation.Hex)]
    [DependentConfigurable("SWAP Password required", Condition.Equals, true)]
    public uint SwapPw3 { get; set; }
    [Configurable("SWAP PW4", ConfigurationAccess.Public, "Enter SWAP PW4.", ConfigurationPresentation.Hex)]
    [DependentConfigurable("SWAP Password required", Condition.Equals, true)]
    public uint SwapPw4 { get; set; }
    [Configurable("SWAP PW5", ConfigurationAccess.Public, "Enter SWAP PW5.", ConfigurationPresentation.Hex)]
    [DependentConfigurable("SWAP Password required", Condition.Equals, true)]
    public uint SwapPw5 { get; set; }
    [Configurable("SWAP PW6", ConfigurationAccess.Public, "Enter SWAP PW6.", ConfigurationPresentation.Hex)]
    [DependentConfigurable("SWAP Password required", Condition.Equals, true)]
    public uint SwapPw6 { get; set; }
    [Configurable("SWAP PW7", ConfigurationAccess.Public, "Enter the most significant 32 bits of the SWAP password.", ConfigurationPresentation.Hex)]
    [DependentConfigurable("SWAP Password required", Condition.Equals, true)]
    public uint SwapPw7 { get; set; }

    /// <summary>
    /// When true, Run unlocks the ECPRIO block last. A failure in any earlier enabled block throws
    /// before this call is reached.
    /// </summary>
    [Configurable("ECPRIO Password required", ConfigurationAccess.Public, "If enabled, enter the Password for UCB_ECPRIO_ORIG.", ConfigurationPresentation.Checkbox)]
    public bool EcPrioPwdRequired { get; set; }
    [Configurable("ECPRIO PW0", ConfigurationAccess.Public, "Enter the least significant 32 bits of the ECPRIO password.", ConfigurationPresentation.Hex)]
    [DependentConfigurable("ECPRIO Password required", Condition.Equals, true)]
    public uint EcPrioPw0 { get; set; }
    [Configurable("ECPRIO PW1", ConfigurationAccess.Public, "Enter ECPRIO PW1.", ConfigurationPresentation.Hex)]
    [DependentConfigurable("ECPRIO Password required", Condition.Equals, true)]
    public uint EcPrioPw1 { get; set; }
    [Configurable("ECPRIO PW2", ConfigurationAccess.Public, "Enter ECPRIO PW2.", ConfigurationPresentation.Hex)]
    [DependentConfigurable("ECPRIO Password required", Condition.Equals, true)]
    public uint EcPrioPw2 { get; set; }
    [Configurable("ECPRIO PW3", ConfigurationAccess.Public, "Enter ECPRIO PW3.", ConfigurationPresentation.Hex)]
    [DependentConfigurable("ECPRIO Password required", Condition.Equals, true)]
    public uint EcPrioPw3 { get; set; }
    [Configurable("ECPRIO PW4", ConfigurationAccess.Public, "Enter ECPRIO PW4.", ConfigurationPresentation.Hex)]
    [DependentConfigurable("ECPRIO Password required", Condition.Equals, true)]
    public uint EcPrioPw4 { get; set; }
    [Configurable("ECPRIO PW5", ConfigurationAccess.Public, "Enter ECPRIO PW5.", ConfigurationPresentation.Hex)]
    [DependentConfigurable("ECPRIO Password required", Condition.Equals, true)]
    public uint EcPrioPw5 { get; set; }
    [Configurable("ECPRIO PW6", ConfigurationAccess.Public, "Enter ECPRIO PW6.", ConfigurationPresentation.Hex)]
    [DependentConfigurable("ECPRIO Password required", Condition.Equals, true)]
    public uint EcPrioPw6 { get; set; }
    [Configurable("ECPRIO PW7", ConfigurationAccess.Public, "Enter the most significant 32 bits of the ECPRIO password.", ConfigurationPresentation.Hex)]
    [DependentConfigurable("ECPRIO Password required", Condition.Equals, true)]
    public uint EcPrioPw7 { get; set; }

    /// <summary>
    /// Backing field for Enabled. It starts as true, so a new instance counts as enabled until a
    /// caller sets it to false.
    /// </summary>
    bool _enabled = true;

    /// <summary>
    /// Stores the three collaborators without checking them for null. A null parms or deviceData
    /// only fails later, when Run dereferences it. The constructor then resets every unlock group
    /// so that nothing is sent to the device unless it is configured.
    /// </summary>
    public AlgoTc3InitializeDeviceWithPwd(AlgoPhy.IAlgoFpgaApi fpgaApi, Tc3Parms parms, AlgoTc3Data deviceData)
    {
        _fpgaApi = fpgaApi;
        _parms = parms;
        _deviceData = deviceData;

        // Debug unlock
        DebugPwdRequired = false;
        // Zero words are harmless defaults. They are never sent while DebugPwdRequired stays
        // false.
        DebugPw0 = 0;
        DebugPw1 = 0;
        DebugPw2 = 0;
        DebugPw3 = 0;
        DebugPw4 = 0;
        DebugPw5 = 0;
        DebugPw6 = 0;
        DebugPw7 = 0;

        // BMHD unlock
        BmhdPwdRequired = false;
        BmhdPw0 = 0;
        BmhdPw1 = 0;
        BmhdPw2 = 0;
        BmhdPw3 = 0;
        BmhdPw4 = 0;
        BmhdPw5 = 0;
        BmhdPw6 = 0;
        BmhdPw7 = 0;

        // PFLASH unlock
        PflashPwdRequired = false;
        PflashPw0 = 0;
        PflashPw1 = 0;
        PflashPw2 = 0;
        PflashPw3 = 0;
        PflashPw4 = 0;
        PflashPw5 = 0;
        PflashPw6 = 0;
        PflashPw7 = 0;

        // DFLASH unlock
        DflashPwdRequired = false;
        DflashPw0 = 0;
        DflashPw1 = 0;
        DflashPw2 = 0;
        DflashPw3 = 0;
        DflashPw4 = 0;
        DflashPw5 = 0;
        DflashPw6 = 0;
        DflashPw7 = 0;

        // SWAP unlock
        SwapPwdRequired = false;
        SwapPw0 = 0;
        SwapPw1 = 0;
        SwapPw2 = 0;
        SwapPw3 = 0;
        SwapPw4 = 0;
        SwapPw5 = 0;
        SwapPw6 = 0;
        SwapPw7 = 0;

        // ECPRIO unlock
        EcPrioPwdRequired = false;
        EcPrioPw0 = 0;
        EcPrioPw1 = 0;
        EcPrioPw2 = 0;
        EcPrioPw3 = 0;
        EcPrioPw4 = 0;
        EcPrioPw5 = 0;
        EcPrioPw6 = 0;
        EcPrioPw7 = 0;
    }

    #region IOperation

    /// <summary>
    /// Always false, so the operation is always reported as not optional.
    /// </summary>
    public bool Optional
    {
        get { return false; }
    }

    /// <summary>
    /// Plain read and write over _enabled. Run itself does not check this flag.
    /// </summary>
    public bool Enabled
    {
        get { return _enabled; }
        set { _enabled = value; }
    }

    public string Name
    {
        // Fixed display name. It does not change with which passwords are enabled.
        get { return "Unlock Device"; }
    }

    public bool ModifiesDevice
    {
        // Reported as false on every call, whatever the unlock settings are.
        get { return false; }
    }

    public bool RunSerial
    {
        // Always false.
        get { return false; }
    }

    #endregion

    #region IRun

    /// <summary>
    /// Performs the unlock sequence and returns normally only if every enabled step returned status
    /// zero. The first failing step throws. Steps after it are not attempted, but blocks already
    /// unlocked are left as they are.
    /// </summary>
    public void Run()
    {
        // Every device call writes to this variable, and each result is checked before the next
        // call is made.
        uint status;
        // Starts empty so that, without the lock bit, the messages carry no lock text.
        string lockMessage = "";
        // Filled by reference by the initialize call with the interface status word. It starts at
        // zero so that an untouched value is treated as "nothing to report".
        uint ioinfo = 0;
        // Receives the protection status from each DisableProtection call. The same variable is
        // reused, so after Run it holds only the value from the last call made.
        uint protStatus = 0;

        // Clears the shared data first. Otherwise InfoBuffer could keep content from an earlier
        // run if initialization fails partway.
        _deviceData.Reset();

        // Enter programming mode
        if (DebugPwdRequired)
        {
            // Request programming mode with password
            status = _parms.AlgoDapDesignAurix.InitializeDeviceWithPassword(_parms.DapFrequency, ref ioinfo, _deviceData.InfoBuffer, DebugPw0, DebugPw1, DebugPw2, DebugPw3, DebugPw4, DebugPw5, DebugPw6, DebugPw7);
        }
        else
        {
            // Request programming mode
            status = _parms.AlgoDapDesignAurix.InitializeDevice(_parms.DapFrequency, ref ioinfo, _deviceData.InfoBuffer);
        }
        // Zero means success. Any other value, from either initialize variant, is treated as a
        // failure to enter programming mode.
        if (status != 0)
        {
            // IOINFO is only logged when the device reported something. A zero value gives neither
            // a log line nor lock text.
            if (ioinfo != 0)
            {
                // Appends the lock note only when the interface-lock bit is set in IOINFO. Other
                // set bits are still logged below but get no message of their own.
                if ((ioinfo & Tc3Const.DAP_IOINFO_IF_LCK_MASK) != 0)
                    lockMessage += " DAP Interface Locked!";
                // Prints IOINFO as hex padded to at least four digits. For example, 0x12 is logged
                // as "IOINFO=0x0012", while a value above 0xFFFF prints with all of its digits.
                Logger.Info($"DUT {_parms.DutId}: IOINFO=0x{ioinfo:X4}.{lockMessage}");
            }
            // The error text shows the status both as a Tc3StatusCode name and as hex. When the
            // status matches no enum member, Enum.GetName returns null, which interpolates as
            // empty text, so only the hex value is meaningful.
            throw new ViperException(ErrorCodes.PhyUnknownFailure, $"DUT {_parms.DutId}:{lockMessage} Error entering programming mode. Error code {Enum.GetName(typeof(Tc3StatusCode), status)} (0x{status:X}).");
        }

        // Unlock UCB_BMHD_ORIG
        if (BmhdPwdRequired)
        {
            // Sends the BMHD block's identifier and its eight password words. This needs the
            // device to already be in programming mode, which is why it comes after the check
            // above.
            status = _parms.AlgoDapDesignAurix.DisableProtection(Tc3Const.UCB_BMHD_IDENT_NR, ref protStatus, BmhdPw0, BmhdPw1, BmhdPw2, BmhdPw3, BmhdPw4, BmhdPw5, BmhdPw6, BmhdPw7);
            // A non-zero status stops the whole run. The error message points to a wrong password
            // as one possible cause.
            if (status != 0)
            {
                throw new ViperException(ErrorCodes.PhyUnknownFailure, $"DUT {_parms.DutId}: DisableProtection command failed for UCB_BMHD. Wrong password may have been entered. Error code {Enum.GetName(typeof(Tc3StatusCode), status)} (0x{status:X}).");
            }
        }

        // Unlock UCB_PFLASH_ORIG
        if (PflashPwdRequired)
        {
            // Same call pattern as BMHD, using the PFLASH identifier and the PFLASH words.
            status = _parms.AlgoDapDesignAurix.DisableProtection(Tc3Const.UCB_PFLASH_IDENT_NR, ref protStatus, PflashPw0, PflashPw1, PflashPw2, PflashPw3, PflashPw4, PflashPw5, PflashPw6, PflashPw7);
            // On failure, the DFLASH, SWAP and ECPRIO unlocks are skipped because of the throw.
            if (status != 0)
            {
                throw new ViperException(ErrorCodes.PhyUnknownFailure, $"DUT {_parms.DutId}: DisableProtection command failed for UCB_PFLASH. Wrong password may have been entered. Error code {Enum.GetName(typeof(Tc3StatusCode), status)} (0x{status:X}).");
            }
        }

        // Unlock UCB_DFLASH_ORIG
        if (DflashPwdRequired)
        {
            // Unlocks DFLASH with its own identifier and password words.
            status = _parms.AlgoDapDesignAurix.DisableProtection(Tc3Const.UCB_DFLASH_IDENT_NR, ref protStatus, DflashPw0, DflashPw1, DflashPw2, DflashPw3, DflashPw4, DflashPw5, DflashPw6, DflashPw7);
            // A non-zero status throws, and SWAP and ECPRIO are then not attempted.
            if (status != 0)
            {
                throw new ViperException(ErrorCodes.PhyUnknownFailure, $"DUT {_parms.DutId}: DisableProtection command failed for UCB_DFLASH. Wrong password may have been entered. Error code {Enum.GetName(typeof(Tc3StatusCode), status)} (0x{status:X}).");
            }
        } 

        // Unlock UCB_SWAP_ORIG
        if (SwapPwdRequired)
        {
            // Unlocks SWAP with its own identifier and password words.
            status = _parms.AlgoDapDesignAurix.DisableProtection(Tc3Const.UCB_SWAP_IDENT_NR, ref protStatus, SwapPw0, SwapPw1, SwapPw2, SwapPw3, SwapPw4, SwapPw5, SwapPw6, SwapPw7);
            // A non-zero status throws, so ECPRIO is not attempted.
            if (status != 0)
            {
                throw new ViperException(ErrorCodes.PhyUnknownFailure, $"DUT {_parms.DutId}: DisableProtection command failed for UCB_SWAP. Wrong password may have been entered. Error code {Enum.GetName(typeof(Tc3StatusCode), status)} (0x{status:X}).");
            }
        }

        // Unlock UCB_ECPRIO_ORIG
        if (EcPrioPwdRequired)
        {
            // Last protection call. When every flag is false, Run only enters programming mode.
            status = _parms.AlgoDapDesignAurix.DisableProtection(Tc3Const.UCB_ECPRIO_IDENT_NR, ref protStatus, EcPrioPw0, EcPrioPw1, EcPrioPw2, EcPrioPw3, EcPrioPw4, EcPrioPw5, EcPrioPw6, EcPrioPw7);
            // A failure here throws after all the earlier enabled blocks have already been
            // unlocked.
            if (status != 0)
            {
                throw new ViperException(ErrorCodes.PhyUnknownFailure, $"DUT {_parms.DutId}: DisableProtection command failed for UCB_ECPRIO. Wrong password may have been entered. Error code {Enum.GetName(typeof(Tc3StatusCode), status)} (0x{status:X}).");
            }
        }
    }

    #endregion

    #region IDriver

    /// <summary>
    /// Returns false without adding anything to the errors collection or looking at any setting.
    /// </summary>
    public bool Validate(Collection<DriverValidationError> errors)
    {
        return false;
    }

    /// <summary>
    /// Virtual, so a subclass can supply a real test. This version returns false and leaves errors
    /// untouched.
    /// </summary>
    public virtual bool Test(Collection<DriverValidationError> errors)
    {
        return false;
    }

    /// <summary>
    /// Ignores its input and returns null.
    /// </summary>
    public byte[] GetData(byte[] dat)
    {
        return null;
    }

    /// <summary>
    /// Ignores its input and returns null.
    /// </summary>
    public byte[] PutData(byte[] dat)
    {
        return null;
    }

    /// <summary>
    /// Returns null for any message.
    /// </summary>
    public string Get(string msg)
    {
        return null;
    }

    /// <summary>
    /// Returns null for any command.
    /// </summary>
    public string Put(string cmd)
    {
        return null;
    }

    #endregion

}
