/*
 * Holds the settings one TC3 job runs with: device and DAP values, 5 V mode, sector counts for six
 * PFLASH and two DFLASH banks, a margin-verify switch, and references to the Aurix DAP design
 * object and the algorithm. The two enums give the job choices along with display descriptions.
 */
using System;
using System.ComponentModel;
using AlgoDapDesignInfAurix;

namespace AlgoInfTc3
{
    [Serializable()]
    public class Tc3Parms
    {
        /// <summary>
        /// The constructor does not set this, so it starts as Disable, the enum's zero value.
        /// </summary>
        public Tc3AlgoFeatureSelection MarginVerifySelection;

        public int DutId { get; set; }
        public int JobProcess { get; set; }
        public bool IsDebug { get; set; }
        public uint DapFrequency { get; set; }
        public uint ManId { get; set; }
        public uint ChipId { get; set; }
        public bool Pr5vMode { get; set; }

        /// <summary>
        /// The constructor does not set the sector counts, so they start at 0.
        /// </summary>
        public uint Pflash0NumOfSectors { get; set; }
        public uint Pflash1NumOfSectors { get; set; }
        public uint Pflash2NumOfSectors { get; set; }
        public uint Pflash3NumOfSectors { get; set; }
        public uint Pflash4NumOfSectors { get; set; }
        public uint Pflash5NumOfSectors { get; set; }
        public uint Dflash0NumOfSectors { get; set; }
        public uint Dflash1NumOfSectors { get; set; }
        public AlgoDapDesignAurix AlgoDapDesignAurix;

        public AlgoTc3 AlgoRef { get; set; }
        /// <summary>
        /// Assigns the default values explicitly. AlgoDapDesignAurix stays null until a caller sets
        /// it, and AlgoTc3SetupMicroBlaze.Run needs it.
        /// </summary>
        public Tc3Parms()
        {
            DutId = 0;
            JobProcess = 0;
            IsDebug = false;
            DapFrequency = 0;
            ManId = 0;
            ChipId = 0;
            Pr5vMode = false;
            AlgoDapDesignAurix = null;
            AlgoRef = null;
        }
    }

    public enum JobProgVerifyProcessTc3
    {
        /// <summary>
        /// Erase, Program and Verify
        /// </summary>
        [Description("Erase, Program and Verify")]
        ProgrammingVerify = 0,
        /// <summary>
        /// Verify Only
        /// </summary>
        [Description("Verify Only")]
        VerifyOnly = 1,
    }

    /// <summary>
    /// Enum to enable or disable specific Algo implementations
    /// </summary>
    public enum Tc3AlgoFeatureSelection
    {
        /// <summary>
        /// Feature disable.
        /// </summary>
        [Description("Disable")]
        Disable = 0,
        /// <summary>
        /// Feature Enable.
        /// </summary>
        [Description("Enable")]
        Enable = 1,
    }
}
