/*
 * Defines a flash-programming driver for one microcontroller family. The constructor fills catalog
 * data and default parameter values. Init copies those parameters into one shared Tc3Parms object,
 * then builds the power, setup and erase operations and the ordered list of memory regions from
 * it. ConstructOperationQueue reads PreRegionOperations and EraseOperation, which Init fills, so
 * Init must run first; it then orders the setup, erase, region-selection, verify or blank-check
 * steps for a run. CollectDeviceInfo reports the UID and chip ID held in AlgoTc3Data as JSON, then
 * resets that data.
 */
namespace AlgoInfTc3
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using AlgoBase;
    using AlgoDapDesignInfAurix;
    using AlgoFoundation;
    using AlgoPhy;
    using DataIO.Viper.DriverBase.Driver;
    using DataIO.Viper.DriverInterface.Driver;
    using DataIO.Viper.DriverInterface.MemoryLayout;
    using ViperExceptions;
    using IParameterGroup = DataIO.Viper.DriverInterface.Driver.IParameterGroup;


    [Serializable]
    public class AlgoTc3 : BaseAlgo, IDriverOperationQueue
    {

        public Enum JobBceProcessEnum { get; set; }

        /// <summary>
        /// Catalog of key parameters for DAP micro sequencer initialization 
        /// </summary>
        [Configurable("DAP frequency in Hz", ConfigurationAccess.ReadWrite, "DAP clock frequency in Hz")]
        public DapClockFrequencies DapFrequency { get; set; }

        #region ===== Parameters =====

        /// <summary>
        /// Not marked Configurable, unlike ChipId, so it keeps the constructor default unless set
        /// in code. Init copies it into Tc3Parms.
        /// </summary>
        public uint ManId { get; set; }

        /// <summary>
        /// Shown read-only in hexadecimal. Init copies the value into Tc3Parms, which the ID-check
        /// operation receives. CollectDeviceInfo reports AlgoTc3Data.ChipId, not this property.
        /// </summary>
        [Configurable("CHIPID", ConfigurationAccess.ReadOnly, "Chip Identification Register", ConfigurationPresentation.Hexadecimal)]
        public uint ChipId { get; set; }

        /// <summary>
        /// Copied into Tc3Parms by Init. Changing it after Init does not reach the operations,
        /// because a bool is copied by value.
        /// </summary>
        public bool Pr5vMode { get; set; }

        /// <summary>
        /// Init multiplies this count by the PFLASH sector size and divides by the PFLASH page size
        /// to get the region's page count. PFLASH0 regions are created whatever this value is.
        /// </summary>
        [Configurable("PFLASH0 Number of logical sectors", ConfigurationAccess.ReadOnly)]
        public uint Pflash0NumOfSectors { get; set; }

        /// <summary>
        /// A value of zero makes Init skip both the cached and the non-cached PFLASH1 region, so
        /// both properties stay unassigned.
        /// </summary>
        [Configurable("PFLASH1 Number of logical sectors", ConfigurationAccess.ReadOnly)]
        public uint Pflash1NumOfSectors { get; set; }

        /// <summary>
        /// Zero, the constructor default, means Init creates neither PFLASH2 region.
        /// </summary>
        [Configurable("PFLASH2 Number of logical sectors", ConfigurationAccess.ReadOnly)]
        public uint Pflash2NumOfSectors { get; set; }

        /// <summary>
        /// Zero, the constructor default, means Init creates neither PFLASH3 region.
        /// </summary>
        [Configurable("PFLASH3 Number of logical sectors", ConfigurationAccess.ReadOnly)]
        public uint Pflash3NumOfSectors { get; set; }

        /// <summary>
        /// Zero, the constructor default, means Init creates neither PFLASH4 region.
        /// </summary>
        [Configurable("PFLASH4 Number of logical sectors", ConfigurationAccess.ReadOnly)]
        public uint Pflash4NumOfSectors { get; set; }

        /// <summary>
        /// Zero, the constructor default, means Init creates neither PFLASH5 region.
        /// </summary>
        [Configurable("PFLASH5 Number of logical sectors", ConfigurationAccess.ReadOnly)]
        public uint Pflash5NumOfSectors { get; set; }

        /// <summary>
        /// Unlike the PFLASH1–5 counts, a zero here does not suppress the region. Init always
        /// creates DFLASH0, with count × DFLASH sector size / DFLASH page size pages.
        /// </summary>
        [Configurable("DFLASH0 Number of logical sectors", ConfigurationAccess.ReadOnly)]
        public uint Dflash0NumOfSectors { get; set; }

        /// <summary>
        /// Also always turned into a region by Init, even when zero.
        /// </summary>
        [Configurable("DFLASH1 Number of logical sectors", ConfigurationAccess.ReadOnly)]
        public uint Dflash1NumOfSectors { get; set; }

        #endregion

        #region ===== Memory regions =====

        /// <summary>
        /// Each region property is assigned in Init and added to MemoryRegions. The cached and
        /// non-cached views of one PFLASH bank are separate region objects over the same physical
        /// flash.
        /// </summary>
        [MemoryRegion("TC3XX")]
        public MemoryRegionV4 Pflash0 { get; set; }
        [MemoryRegion("TC3XX")]
        public MemoryRegionV4 Pflash1 { get; set; }
        [MemoryRegion("TC3XX")]
        public MemoryRegionV4 Pflash2 { get; set; }
        [MemoryRegion("TC3XX")]
        public MemoryRegionV4 Pflash3 { get; set; }
        [MemoryRegion("TC3XX")]
        public MemoryRegionV4 Pflash4 { get; set; }
        [MemoryRegion("TC3XX")]
        public MemoryRegionV4 Pflash5 { get; set; }

        /// <summary>
        /// Cached views use literal addresses in the 0x8 segment; the non-cached views take their
        /// start addresses from Tc3Const.
        /// </summary>
        [MemoryRegion("TC3XX")]
        public MemoryRegionV4 Pflash0_cached { get; set; }
        [MemoryRegion("TC3XX")]
        public MemoryRegionV4 Pflash1_cached { get; set; }
        [MemoryRegion("TC3XX")]
        public MemoryRegionV4 Pflash2_cached { get; set; }
        [MemoryRegion("TC3XX")]
        public MemoryRegionV4 Pflash3_cached { get; set; }
        [MemoryRegion("TC3XX")]
        public MemoryRegionV4 Pflash4_cached { get; set; }
        [MemoryRegion("TC3XX")]
        public MemoryRegionV4 Pflash5_cached { get; set; }
        [MemoryRegion("TC3XX")]
        public MemoryRegionV4 Dflash0 { get; set; }
        [MemoryRegion("TC3XX")]
        public MemoryRegionV4 Dflash1 { get; set; }

        /// <summary>
        /// Each UCB region is one block of Tc3Const.UCB_SECTOR_SIZE and shares the
        /// ucbRegionFeatures dictionary built in Init.
        /// </summary>
        [MemoryRegion("TC3XX")]
        public MemoryRegionV4 UcbBmhd0Orig { get; set; }
        [MemoryRegion("TC3XX")]
        public MemoryRegionV4 UcbBmhd1Orig { get; set; }
        [MemoryRegion("TC3XX")]
        public MemoryRegionV4 UcbBmhd2Orig { get; set; }
        [MemoryRegion("TC3XX")]
        public MemoryRegionV4 UcbBmhd3Orig { get; set; }
        [MemoryRegion("TC3XX")]
        public MemoryRegionV4 UcbBmhd0Copy { get; set; }
        [MemoryRegion("TC3XX")]
        public MemoryRegionV4 UcbBmhd1Copy { get; set; }
        [MemoryRegion("TC3XX")]
        public MemoryRegionV4 UcbBmhd2Copy { get; set; }
        [MemoryRegion("TC3XX")]
        public MemoryRegionV4 UcbBmhd3Copy { get; set; }
        [MemoryRegion("TC3XX")]
        public MemoryRegionV4 UcbPflashOrig { get; set; }
        [MemoryRegion("TC3XX")]
        public MemoryRegionV4 UcbDflashOrig { get; set; }
        [MemoryRegion("TC3XX")]
        public MemoryRegionV4 UcbDbgOrig { get; set; }
        [MemoryRegion("TC3XX")]
        public MemoryRegionV4 UcbHsmOrig { get; set; }
        [MemoryRegion("TC3XX")]
        public MemoryRegionV4 UcbHsmCotp0Orig { get; set; }
        [MemoryRegion("TC3XX")]
        public MemoryRegionV4 UcbHsmCotp1Orig { get; set; }
        [MemoryRegion("TC3XX")]
        public MemoryRegionV4 UcbEcPrioOrig { get; set; }
        [MemoryRegion("TC3XX")]
        public MemoryRegionV4 UcbSwapOrig { get; set; }
        [MemoryRegion("TC3XX")]
        public MemoryRegionV4 UcbPflashCopy { get; set; }
        [MemoryRegion("TC3XX")]
        public MemoryRegionV4 UcbDflashCopy { get; set; }
        [MemoryRegion("TC3XX")]
        public MemoryRegionV4 UcbDbgCopy { get; set; }
        [MemoryRegion("TC3XX")]
        public MemoryRegionV4 UcbHsmCopy { get; set; }
        [MemoryRegion("TC3XX")]
        public MemoryRegionV4 UcbHsmCotp0Copy { get; set; }
        [MemoryRegion("TC3XX")]
        public MemoryRegionV4 UcbHsmCotp1Copy { get; set; }
        [MemoryRegion("TC3XX")]
        public MemoryRegionV4 UcbEcPrioCopy { get; set; }
        [MemoryRegion("TC3XX")]
        public MemoryRegionV4 UcbSwapCopy { get; set; }

        /// <summary>
        /// The eight OTP blocks come in ORIG and COPY variants, created and added in index order 0
        /// to 7.
        /// </summary>
        [MemoryRegion("TC3XX")]
        public MemoryRegionV4 UcbOtp0Orig { get; set; }
        [MemoryRegion("TC3XX")]
        public MemoryRegionV4 UcbOtp1Orig { get; set; }
        [MemoryRegion("TC3XX")]
        public MemoryRegionV4 UcbOtp2Orig { get; set; }
        [MemoryRegion("TC3XX")]
        public MemoryRegionV4 UcbOtp3Orig { get; set; }
        [MemoryRegion("TC3XX")]
        public MemoryRegionV4 UcbOtp4Orig { get; set; }
        [MemoryRegion("TC3XX")]
        public MemoryRegionV4 UcbOtp5Orig { get; set; }
        [MemoryRegion("TC3XX")]
        public MemoryRegionV4 UcbOtp6Orig { get; set; }
        [MemoryRegion("TC3XX")]
        public MemoryRegionV4 UcbOtp7Orig { get; set; }

        [MemoryRegion("TC3XX")]
        public MemoryRegionV4 UcbOtp0Copy { get; set; }
        [MemoryRegion("TC3XX")]
        public MemoryRegionV4 UcbOtp1Copy { get; set; }
        [MemoryRegion("TC3XX")]
        public MemoryRegionV4 UcbOtp2Copy { get; set; }
        [MemoryRegion("TC3XX")]
        public MemoryRegionV4 UcbOtp3Copy { get; set; }
        [MemoryRegion("TC3XX")]
        public MemoryRegionV4 UcbOtp4Copy { get; set; }
        [MemoryRegion("TC3XX")]
        public MemoryRegionV4 UcbOtp5Copy { get; set; }
        [MemoryRegion("TC3XX")]
        public MemoryRegionV4 UcbOtp6Copy { get; set; }
        [MemoryRegion("TC3XX")]
        public MemoryRegionV4 UcbOtp7Copy { get; set; }

        #endregion


        /// <summary>
        /// Defaults to Disable in the constructor. Init copies the selected value into Tc3Parms,
        /// where the flash operations can read it.
        /// </summary>
        [ProcessAttributes("Margin Verify:"
            ,"Select this option to verify the PFlash content at tight margin levels."
            , typeof (Tc3AlgoFeatureSelection))]
        public Tc3AlgoFeatureSelection MarginVerifySelection { get; set; }


        /// <summary>
        /// Sets catalog data and default parameters only. No hardware objects are created here;
        /// Init builds those later from the values left by this constructor.
        /// </summary>
        public AlgoTc3()
        {
            // --- Descriptive data ---
            FamilyFlag = DriverFamilyFlag.TC3;
            // Catalog fields are plain descriptive values; the device-specific numbers below feed
            // DriverId.
            ReleaseStatus = DriverReleaseStatus.Production;

            Manufacturer = ManufacturerList.Infineon;
            Name = "IFX AURIX TC3 support";
            DriverFeature = "Code flash,data flash,UCBs";
            Keywords = "AURIX TC3";
            
            // AlgoTypeVersion, Version, AlgoFlavor and DeviceId are all inputs to
            // CalculateDriverId below. They must be set before that call, and changing any of them
            // changes DriverId.
            AlgoTypeVersion = 1;
            Version = 3;
            AlgoFlavor = 1;                         /* 1st generation algorithm */
            DeviceId = 66545;
            // MemorySize is a descriptive string only; Init computes the real region sizes from
            // the sector counts.
            MemorySize = "4MByte";
            DevicePackage = "LQFP144";
            // Init parses this string into AdapterIds. A list of several adapters would go in this
            // one string.
            AdapterListString = "240146";
            DeviceMenuName = "SAK-TC364DP-64F";
            // Init parses this string into PartNames.
            PartNamesString = "SAK-TC364DP-64F";

            // --- Parameters ----
            DapFrequency = DapClockFrequencies.DapClk50MHz;
            // Parameter defaults; Init copies each into Tc3Parms.
            ManId = 0x1820;                        /* INFINEON */
            Pr5vMode = false;

            ChipId = 0x87226480;

            // Only PFLASH0 and PFLASH1 are populated by default, so Init creates four PFLASH
            // regions: PFLASH0 and PFLASH1, each as a cached and a non-cached view.
            Pflash0NumOfSectors = 128;
            Pflash1NumOfSectors = 128;
            Pflash2NumOfSectors = 0;
            Pflash3NumOfSectors = 0;
            Pflash4NumOfSectors = 0;
            Pflash5NumOfSectors = 0; 

            // Both DFLASH banks default to 32 sectors.
            Dflash0NumOfSectors = 32;
            Dflash1NumOfSectors = 32;

            IoVoltageLevels = VoltageLevels.IO_3_3V;
            // Must stay after the assignments of DeviceId, Version, AlgoTypeVersion and AlgoFlavor
            // above, or it would use their earlier values.
            DriverId = CalculateDriverId(DeviceId, Version, AlgoTypeVersion, AlgoFlavor);

            // Setup for TC3 Pin Mapping: All pins except EX4
            PinResourceFilter = new[]
            {
                "EX1&SKIP", "EX2", "EX3", "EX5", "EX6", "EX7", "EX8", "EX9", "EX10", "EX11", "EX17"
            };

            // --- Process dependant ---
            JobProcessEnum = JobProgVerifyProcessTc3.ProgrammingVerify;
            // Init converts JobProcessEnum to its integer value for Tc3Parms.JobProcess.
            // ConstructOperationQueue compares that same integer to decide which steps to queue.
            MarginVerifySelection = Tc3AlgoFeatureSelection.Disable;

            // --- Supporting data ---

            AlgoVersioning = new AlgoVersioning("MB_3_V03");

            // Filled with a default AlgoPerformance instance, and AlgoVersioning is built from its
            // version string.
            AlgoPerformance = new AlgoPerformance();

            // User-facing notes shown with the driver. The text is a verbatim string, so doubled
            // quotes inside it produce single quotes.
            FootNotes = "Support for Infineon AURIX(TM) TC3XX microcontroller.\r\n" +
@"
Protection and security features supported by programming of the
User Configuration Blocks (UCBs).
The content of the UCBs must be setup exactly as described in the
User's Manual of the device, in the section ""Configuring Protection in the UCB"".
    
CAUTION!
Programming inappropriate data to the UCBs can lock the devices permanently!
If HSM Debug is disabled, access to the device is not supported.

The algorithm only programs and verifies available data records 
from the data file (min. page size: 32 bytes).
Gaps are left in the erased state. Fill up the HEX file accordingly.

The memory segment 8 (0x80--_----) allows cached access to PFlash, while
the memory segment 10 (0xA0--_----) allows non-cached access to PFlash.
Please note that both segments share the same physical flash memory.
Make sure that the code does not overlap!
    
During Read from Master operation the ECC check is switched off, 
to avoid ECC errors in erased PFLASHx.
Read from Master will fill the areas with invalid (erased) data with zeros.

Meaning of some error messages:
  - STATUS_DAPISC_ERROR (0xE105) = device non responsive.
    Possible causes: 
     - poor connection to the device 
     - device damaged
    Suggested actions:
     --> ensure that the sockets are clean and the devices are not damaged or ""bricked"".
  - STATUS_HAR_ERROR (0xE102) = Halt After Reset failed.
    Possible causes: 
     - debug interface is password protected
     - debug interface is disabled
     - debug interface is under HSM control
    Suggested actions:
     --> if the debug interface is password protected, enter the correct password.

";
        }



        /// <summary>
        /// Built once in Init and passed by reference to every setup operation, flash region and
        /// the erase operation, so all of them share one parameter object.
        /// </summary>
        public Tc3Parms Tc3Parms { get; set; }

        /// <summary>
        /// Created in Init and handed to the initialize and ID-check operations. CollectDeviceInfo
        /// reads its Uid and ChipId and then calls Reset on it.
        /// </summary>
        public AlgoTc3Data AlgoTc3Data { get; set; }



        /// <summary>
        /// Steps run in dependency order: the shared Tc3Parms comes first because every later
        /// object receives it, AlgoTc3Data is initialized before the operations that take it, and
        /// regions are added to MemoryRegions in a fixed order.
        /// </summary>
        public override void Init()   /* called once */
        {
            // Copies the current property values. Later changes to value-type properties such as
            // the sector counts do not reach this object, so they need Init to run again. The DAP
            // design object is created for the FPGA with the generation flag given here.
            Tc3Parms = new Tc3Parms
            {
                // Inherited from Base Class
                DutId = this.DutId,
                JobProcess = Convert.ToInt32(this.JobProcessEnum),
                IsDebug = false,  // True = debug mode, no communication with HW!

                // Main paramter values
                DapFrequency = (uint)this.DapFrequency,
                ManId = ManId,
                ChipId = ChipId,
                Pr5vMode = Pr5vMode,
                MarginVerifySelection = MarginVerifySelection,

                Pflash0NumOfSectors = Pflash0NumOfSectors,
                Pflash1NumOfSectors = Pflash1NumOfSectors,
                Pflash2NumOfSectors = Pflash2NumOfSectors,
                Pflash3NumOfSectors = Pflash3NumOfSectors,
                Pflash4NumOfSectors = Pflash4NumOfSectors,
                Pflash5NumOfSectors = Pflash5NumOfSectors,
                Dflash0NumOfSectors = Dflash0NumOfSectors,
                Dflash1NumOfSectors = Dflash1NumOfSectors,
                AlgoDapDesignAurix = new AlgoDapDesignAurix(this.FpgaApi, AlgoDapDesignAurix.AurixGen.Aurix2G),
                AlgoRef = this
            };


            // Turns the catalog strings set in the constructor into the lists the framework uses.
            AdapterIds = CreateAdapterListFromAdapterString(AdapterListString);
            PartNames = CreatePartNamesListFromPartNamesString(PartNamesString);

            // AlgoTc3Data.Init receives this driver before any operation gets the data object.
            AlgoTc3Data = new AlgoTc3Data();
            AlgoTc3Data.Init(this);

            // Power-up and power-down operations use only the FPGA API, not Tc3Parms.
            PowerUp = new AlgoTc3PowerUpOperation(FpgaApi);
            PowerDown = new AlgoTc3PowerDownOperation(FpgaApi);



            // ConstructOperationQueue enqueues this list in Add order. Setup runs first, then
            // device initialization with password, then the ID check, so reordering these calls
            // reorders the steps on the hardware.
            PreRegionOperations.Add(new AlgoTc3SetupMicroBlaze(FpgaApi, Tc3Parms));
            PreRegionOperations.Add(new AlgoTc3InitializeDeviceWithPwd(FpgaApi, Tc3Parms, AlgoTc3Data));
            PreRegionOperations.Add(new AlgoTc3IdCheck(FpgaApi, Tc3Parms, AlgoTc3Data));

            // Second pre-region set: setup plus initialization without password and without the ID
            // check. Validate includes it, but ConstructOperationQueue only reads the first set.
            PreRegionOperationsSet2.Add(new AlgoTc3SetupMicroBlaze(FpgaApi, Tc3Parms));
            PreRegionOperationsSet2.Add(new AlgoTc3InitializeDevice(FpgaApi, Tc3Parms, AlgoTc3Data));

            // --- Memory Regions ---
            IDictionary<string, string> pflashRegionFeatures = new Dictionary<string, string>
            {
                {"BlankSpaceOptimizationDisabled", "true"}
            };


            // The third argument is the page count. For example, 128 sectors give 128 ×
            // PFLASH_SECTOR_SIZE / PFLASH_PAGE_SIZE pages; integer division drops any remainder.
            // The pflashRegionFeatures instance is shared by every PFLASH region.
            Pflash0_cached = new AlgoTc3Flash(
                "PFLASH0 cached",
                0x80000000,
                Pflash0NumOfSectors * Tc3Const.PFLASH_SECTOR_SIZE / Tc3Const.PFLASH_PAGE_SIZE,
                Tc3Const.PFLASH_PAGE_SIZE,
                0,
                pflashRegionFeatures,
                FpgaApi,
                Tc3Parms);
            // Add order fixes each region's position in MemoryRegions. Because a bank with zero
            // sectors is skipped, every region after it moves up one position.
            MemoryRegions.Add(Pflash0_cached);

            if (Pflash1NumOfSectors != 0)    // Add second PFLASH only if available
            {
                // Cached bases step by 0x300000 (3 MiB) per bank: 0x80000000, 0x80300000,
                // 0x80600000, 0x80900000, 0x80C00000, and 0x80F00000, which is 5 × 0x300000 above
                // the first.
                Pflash1_cached = new AlgoTc3Flash(
                    "PFLASH1 cached",
                    0x80300000,        // +3MB
                    Pflash1NumOfSectors * Tc3Const.PFLASH_SECTOR_SIZE / Tc3Const.PFLASH_PAGE_SIZE,
                    Tc3Const.PFLASH_PAGE_SIZE,
                    0,
                    pflashRegionFeatures,
                    FpgaApi,
                    Tc3Parms);
                MemoryRegions.Add(Pflash1_cached);
            }

            if (Pflash2NumOfSectors != 0)    // Add third PFLASH only if available
            {
                Pflash2_cached = new AlgoTc3Flash(
                    "PFLASH2 cached",
                    0x80600000,        // +3MB
                    Pflash2NumOfSectors * Tc3Const.PFLASH_SECTOR_SIZE / Tc3Const.PFLASH_PAGE_SIZE,
                    Tc3Const.PFLASH_PAGE_SIZE,
                    0,
                    pflashRegionFeatures,
                    FpgaApi,
                    Tc3Parms);
                MemoryRegions.Add(Pflash2_cached);
            }

            if (Pflash3NumOfSectors != 0)    // Add fourth PFLASH only if available
            {
                Pflash3_cached = new AlgoTc3Flash(
                    "PFLASH3 cached",
                    0x80900000,        // +3MB
                    Pflash3NumOfSectors * Tc3Const.PFLASH_SECTOR_SIZE / Tc3Const.PFLASH_PAGE_SIZE,
                    Tc3Const.PFLASH_PAGE_SIZE,
                    0,
                    pflashRegionFeatures,
                    FpgaApi,
                    Tc3Parms);
                MemoryRegions.Add(Pflash3_cached);
            }

            if (Pflash4NumOfSectors != 0)    // Add fifth PFLASH only if available
            {
                Pflash4_cached = new AlgoTc3Flash(
                    "PFLASH4 cached",
                    0x80C00000,        // +3MB
                    Pflash4NumOfSectors * Tc3Const.PFLASH_SECTOR_SIZE / Tc3Const.PFLASH_PAGE_SIZE,
                    Tc3Const.PFLASH_PAGE_SIZE,
                    0,
                    pflashRegionFeatures,
                    FpgaApi,
                    Tc3Parms);
                MemoryRegions.Add(Pflash4_cached);
            }
            if (Pflash5NumOfSectors != 0)    // Add sixth PFLASH only if available
            {
                Pflash5_cached = new AlgoTc3Flash(
                    "PFLASH5 cached",
                    0x80F00000,        // +3MB
                    Pflash5NumOfSectors * Tc3Const.PFLASH_SECTOR_SIZE / Tc3Const.PFLASH_PAGE_SIZE,
                    Tc3Const.PFLASH_PAGE_SIZE,
                    0,
                    pflashRegionFeatures,
                    FpgaApi,
                    Tc3Parms);
                MemoryRegions.Add(Pflash5_cached);
            }


            // --- PFLASH ---
            Pflash0 = new AlgoTc3Flash(
                "PFLASH0",
                Tc3Const.PFLASH0_START_ADDRESS,
                Pflash0NumOfSectors * Tc3Const.PFLASH_SECTOR_SIZE / Tc3Const.PFLASH_PAGE_SIZE,
                Tc3Const.PFLASH_PAGE_SIZE,
                0, 
                pflashRegionFeatures,
                FpgaApi,
                Tc3Parms);
            MemoryRegions.Add(Pflash0);

            if (Pflash1NumOfSectors != 0)    // Add second PFLASH only if available
            {
                Pflash1 = new AlgoTc3Flash(
                    "PFLASH1",
                    Tc3Const.PFLASH1_START_ADDRESS,        // +3MB
                    Pflash1NumOfSectors * Tc3Const.PFLASH_SECTOR_SIZE / Tc3Const.PFLASH_PAGE_SIZE,
                    Tc3Const.PFLASH_PAGE_SIZE,
                    0,
                    pflashRegionFeatures,
                    FpgaApi,
                    Tc3Parms);
                MemoryRegions.Add(Pflash1);
            }

            if (Pflash2NumOfSectors != 0)    // Add third PFLASH only if available
            {
                Pflash2 = new AlgoTc3Flash(
                    "PFLASH2",
                    Tc3Const.PFLASH2_START_ADDRESS,        // +3MB
                    Pflash2NumOfSectors * Tc3Const.PFLASH_SECTOR_SIZE / Tc3Const.PFLASH_PAGE_SIZE,
                    Tc3Const.PFLASH_PAGE_SIZE,
                    0,
                    pflashRegionFeatures,
                    FpgaApi,
                    Tc3Parms);
                MemoryRegions.Add(Pflash2);
            }

            if (Pflash3NumOfSectors != 0)    // Add fourth PFLASH only if available
            {
                Pflash3 = new AlgoTc3Flash(
                    "PFLASH3",
                    Tc3Const.PFLASH3_START_ADDRESS,        // +3MB
                    Pflash3NumOfSectors * Tc3Const.PFLASH_SECTOR_SIZE / Tc3Const.PFLASH_PAGE_SIZE,
                    Tc3Const.PFLASH_PAGE_SIZE,
                    0,
                    pflashRegionFeatures,
                    FpgaApi, 
                    Tc3Parms);
                MemoryRegions.Add(Pflash3);
            }

            if (Pflash4NumOfSectors != 0)    // Add fifth PFLASH only if available
            {
                Pflash4 = new AlgoTc3Flash(
                    "PFLASH4",
                    Tc3Const.PFLASH4_START_ADDRESS,        // +3MB
                    Pflash4NumOfSectors * Tc3Const.PFLASH_SECTOR_SIZE / Tc3Const.PFLASH_PAGE_SIZE,
                    Tc3Const.PFLASH_PAGE_SIZE,
                    0,
                    pflashRegionFeatures,
                    FpgaApi,
                    Tc3Parms);
                MemoryRegions.Add(Pflash4);
            }
            if (Pflash5NumOfSectors != 0)    // Add sixth PFLASH only if available
            {
                Pflash5 = new AlgoTc3Flash(
                    "PFLASH5",
                    Tc3Const.PFLASH5_START_ADDRESS,        // +3MB
                    Pflash5NumOfSectors * Tc3Const.PFLASH_SECTOR_SIZE / Tc3Const.PFLASH_PAGE_SIZE,
                    Tc3Const.PFLASH_PAGE_SIZE,
                    0,
                    pflashRegionFeatures,
                    FpgaApi,
                    Tc3Parms);
                MemoryRegions.Add(Pflash5);
            }

            // --- DFLASH ---
            IDictionary<string, string> dflashRegionFeatures = new Dictionary<string, string>();

            // Created unconditionally. A zero sector count yields a region with zero pages rather
            // than no region.
            Dflash0 = new AlgoTc3Flash(
                "DFLASH0",
                Tc3Const.DFLASH0_START_ADDRESS,
                Dflash0NumOfSectors * Tc3Const.DFLASH_SECTOR_SIZE / Tc3Const.DFLASH_PAGE_SIZE,
                Tc3Const.DFLASH_PAGE_SIZE,
                0,
                dflashRegionFeatures, 
                FpgaApi,
                Tc3Parms);
            MemoryRegions.Add(Dflash0);

            Dflash1 = new AlgoTc3Flash(
                "DFLASH1",
                Tc3Const.DFLASH1_START_ADDRESS,
                Dflash1NumOfSectors * Tc3Const.DFLASH_SECTOR_SIZE / Tc3Const.DFLASH_PAGE_SIZE,
                Tc3Const.DFLASH_PAGE_SIZE,
                0,
                dflashRegionFeatures,
                FpgaApi, 
                Tc3Parms);
            MemoryRegions.Add(Dflash1);

            // --- UCB ---
            IDictionary<string, string> ucbRegionFeatures = new Dictionary<string, string>
            {
                {"IsDataAlgoBound", "true"}
            };

            // Each UCB region is declared as a single block whose size is UCB_SECTOR_SIZE, at the
            // address from Tc3Const.
            UcbBmhd0Orig = new AlgoTc3Flash("UCB_BMHD0_ORIG", Tc3Const.UCB_BMHD0_ORIG_START_ADDRESS, 1, Tc3Const.UCB_SECTOR_SIZE, 0, ucbRegionFeatures, FpgaApi, Tc3Parms);
            UcbBmhd1Orig = new AlgoTc3Flash("UCB_BMHD1_ORIG", Tc3Const.UCB_BMHD1_ORIG_START_ADDRESS, 1, Tc3Const.UCB_SECTOR_SIZE, 0, ucbRegionFeatures, FpgaApi, Tc3Parms);
            UcbBmhd2Orig = new AlgoTc3Flash("UCB_BMHD2_ORIG", Tc3Const.UCB_BMHD2_ORIG_START_ADDRESS, 1, Tc3Const.UCB_SECTOR_SIZE, 0, ucbRegionFeatures, FpgaApi, Tc3Parms);
            UcbBmhd3Orig = new AlgoTc3Flash("UCB_BMHD3_ORIG", Tc3Const.UCB_BMHD3_ORIG_START_ADDRESS, 1, Tc3Const.UCB_SECTOR_SIZE, 0, ucbRegionFeatures, FpgaApi, Tc3Parms);
            UcbBmhd0Copy = new AlgoTc3Flash("UCB_BMHD0_COPY", Tc3Const.UCB_BMHD0_COPY_START_ADDRESS, 1, Tc3Const.UCB_SECTOR_SIZE, 0, ucbRegionFeatures, FpgaApi, Tc3Parms);
            UcbBmhd1Copy = new AlgoTc3Flash("UCB_BMHD1_COPY", Tc3Const.UCB_BMHD1_COPY_START_ADDRESS, 1, Tc3Const.UCB_SECTOR_SIZE, 0, ucbRegionFeatures, FpgaApi, Tc3Parms);
            UcbBmhd2Copy = new AlgoTc3Flash("UCB_BMHD2_COPY", Tc3Const.UCB_BMHD2_COPY_START_ADDRESS, 1, Tc3Const.UCB_SECTOR_SIZE, 0, ucbRegionFeatures, FpgaApi, Tc3Parms);
            UcbBmhd3Copy = new AlgoTc3Flash("UCB_BMHD3_COPY", Tc3Const.UCB_BMHD3_COPY_START_ADDRESS, 1, Tc3Const.UCB_SECTOR_SIZE, 0, ucbRegionFeatures, FpgaApi, Tc3Parms);
            UcbPflashOrig = new AlgoTc3Flash("UCB_PFLASH_ORIG", Tc3Const.UCB_PFLASH_ORIG_START_ADDRESS, 1, Tc3Const.UCB_SECTOR_SIZE, 0, ucbRegionFeatures, FpgaApi, Tc3Parms);
            UcbDflashOrig = new AlgoTc3Flash("UCB_DFLASH_ORIG", Tc3Const.UCB_DFLASH_ORIG_START_ADDRESS, 1, Tc3Const.UCB_SECTOR_SIZE, 0, ucbRegionFeatures, FpgaApi, Tc3Parms);
            UcbDbgOrig = new AlgoTc3Flash("UCB_DBG_ORIG", Tc3Const.UCB_DBG_ORIG_START_ADDRESS, 1, Tc3Const.UCB_SECTOR_SIZE, 0, ucbRegionFeatures, FpgaApi, Tc3Parms);
            UcbHsmOrig = new AlgoTc3Flash("UCB_HSM_ORIG", Tc3Const.UCB_HSM_ORIG_START_ADDRESS, 1, Tc3Const.UCB_SECTOR_SIZE, 0, ucbRegionFeatures, FpgaApi, Tc3Parms);
            UcbHsmCotp0Orig = new AlgoTc3Flash("UCB_HSMCOTP0_ORIG", Tc3Const.UCB_HSMCOTP0_ORIG_START_ADDRESS, 1, Tc3Const.UCB_SECTOR_SIZE, 0, ucbRegionFeatures, FpgaApi, Tc3Parms);
            UcbHsmCotp1Orig = new AlgoTc3Flash("UCB_HSMCOTP1_ORIG", Tc3Const.UCB_HSMCOTP1_ORIG_START_ADDRESS, 1, Tc3Const.UCB_SECTOR_SIZE, 0, ucbRegionFeatures, FpgaApi, Tc3Parms);
            UcbEcPrioOrig = new AlgoTc3Flash("UCB_ECPRIO_ORIG", Tc3Const.UCB_ECPRIO_ORIG_START_ADDRESS, 1, Tc3Const.UCB_SECTOR_SIZE, 0, ucbRegionFeatures, FpgaApi, Tc3Parms);
            UcbSwapOrig = new AlgoTc3Flash("UCB_SWAP_ORIG", Tc3Const.UCB_SWAP_ORIG_START_ADDRESS, 1, Tc3Const.UCB_SECTOR_SIZE, 0, ucbRegionFeatures, FpgaApi, Tc3Parms);

            UcbPflashCopy = new AlgoTc3Flash("UCB_PFLASH_COPY", Tc3Const.UCB_PFLASH_COPY_START_ADDRESS, 1, Tc3Const.UCB_SECTOR_SIZE, 0, ucbRegionFeatures, FpgaApi, Tc3Parms);
            UcbDflashCopy = new AlgoTc3Flash("UCB_DFLASH_COPY", Tc3Const.UCB_DFLASH_COPY_START_ADDRESS, 1, Tc3Const.UCB_SECTOR_SIZE, 0, ucbRegionFeatures, FpgaApi, Tc3Parms);
            UcbDbgCopy = new AlgoTc3Flash("UCB_DBG_COPY", Tc3Const.UCB_DBG_COPY_START_ADDRESS, 1, Tc3Const.UCB_SECTOR_SIZE, 0, ucbRegionFeatures, FpgaApi, Tc3Parms);
            UcbHsmCopy = new AlgoTc3Flash("UCB_HSM_COPY", Tc3Const.UCB_HSM_COPY_START_ADDRESS, 1, Tc3Const.UCB_SECTOR_SIZE, 0, ucbRegionFeatures, FpgaApi, Tc3Parms);
            UcbHsmCotp0Copy = new AlgoTc3Flash("UCB_HSMCOTP0_COPY", Tc3Const.UCB_HSMCOTP0_COPY_START_ADDRESS, 1, Tc3Const.UCB_SECTOR_SIZE, 0, ucbRegionFeatures, FpgaApi, Tc3Parms);
            UcbHsmCotp1Copy = new AlgoTc3Flash("UCB_HSMCOTP1_COPY", Tc3Const.UCB_HSMCOTP1_COPY_START_ADDRESS, 1, Tc3Const.UCB_SECTOR_SIZE, 0, ucbRegionFeatures, FpgaApi, Tc3Parms);
            UcbEcPrioCopy = new AlgoTc3Flash("UCB_ECPRIO_COPY", Tc3Const.UCB_ECPRIO_COPY_START_ADDRESS, 1, Tc3Const.UCB_SECTOR_SIZE, 0, ucbRegionFeatures, FpgaApi, Tc3Parms);
            UcbSwapCopy = new AlgoTc3Flash("UCB_SWAP_COPY", Tc3Const.UCB_SWAP_COPY_START_ADDRESS, 1, Tc3Const.UCB_SECTOR_SIZE, 0, ucbRegionFeatures, FpgaApi, Tc3Parms);

            UcbOtp0Orig = new AlgoTc3Flash("UCB_OTP0_ORIG", Tc3Const.UCB_OTP0_ORIG_START_ADDRESS, 1, Tc3Const.UCB_SECTOR_SIZE, 0, ucbRegionFeatures, FpgaApi, Tc3Parms);
            UcbOtp1Orig = new AlgoTc3Flash("UCB_OTP1_ORIG", Tc3Const.UCB_OTP1_ORIG_START_ADDRESS, 1, Tc3Const.UCB_SECTOR_SIZE, 0, ucbRegionFeatures, FpgaApi, Tc3Parms);
            UcbOtp2Orig = new AlgoTc3Flash("UCB_OTP2_ORIG", Tc3Const.UCB_OTP2_ORIG_START_ADDRESS, 1, Tc3Const.UCB_SECTOR_SIZE, 0, ucbRegionFeatures, FpgaApi, Tc3Parms);
            UcbOtp3Orig = new AlgoTc3Flash("UCB_OTP3_ORIG", Tc3Const.UCB_OTP3_ORIG_START_ADDRESS, 1, Tc3Const.UCB_SECTOR_SIZE, 0, ucbRegionFeatures, FpgaApi, Tc3Parms);
            UcbOtp4Orig = new AlgoTc3Flash("UCB_OTP4_ORIG", Tc3Const.UCB_OTP4_ORIG_START_ADDRESS, 1, Tc3Const.UCB_SECTOR_SIZE, 0, ucbRegionFeatures, FpgaApi, Tc3Parms);
            UcbOtp5Orig = new AlgoTc3Flash("UCB_OTP5_ORIG", Tc3Const.UCB_OTP5_ORIG_START_ADDRESS, 1, Tc3Const.UCB_SECTOR_SIZE, 0, ucbRegionFeatures, FpgaApi, Tc3Parms);
            UcbOtp6Orig = new AlgoTc3Flash("UCB_OTP6_ORIG", Tc3Const.UCB_OTP6_ORIG_START_ADDRESS, 1, Tc3Const.UCB_SECTOR_SIZE, 0, ucbRegionFeatures, FpgaApi, Tc3Parms);
            UcbOtp7Orig = new AlgoTc3Flash("UCB_OTP7_ORIG", Tc3Const.UCB_OTP7_ORIG_START_ADDRESS, 1, Tc3Const.UCB_SECTOR_SIZE, 0, ucbRegionFeatures, FpgaApi, Tc3Parms);

            UcbOtp0Copy = new AlgoTc3Flash("UCB_OTP0_COPY", Tc3Const.UCB_OTP0_COPY_START_ADDRESS, 1, Tc3Const.UCB_SECTOR_SIZE, 0, ucbRegionFeatures, FpgaApi, Tc3Parms);
            UcbOtp1Copy = new AlgoTc3Flash("UCB_OTP1_COPY", Tc3Const.UCB_OTP1_COPY_START_ADDRESS, 1, Tc3Const.UCB_SECTOR_SIZE, 0, ucbRegionFeatures, FpgaApi, Tc3Parms);
            UcbOtp2Copy = new AlgoTc3Flash("UCB_OTP2_COPY", Tc3Const.UCB_OTP2_COPY_START_ADDRESS, 1, Tc3Const.UCB_SECTOR_SIZE, 0, ucbRegionFeatures, FpgaApi, Tc3Parms);
            UcbOtp3Copy = new AlgoTc3Flash("UCB_OTP3_COPY", Tc3Const.UCB_OTP3_COPY_START_ADDRESS, 1, Tc3Const.UCB_SECTOR_SIZE, 0, ucbRegionFeatures, FpgaApi, Tc3Parms);
            UcbOtp4Copy = new AlgoTc3Flash("UCB_OTP4_COPY", Tc3Const.UCB_OTP4_COPY_START_ADDRESS, 1, Tc3Const.UCB_SECTOR_SIZE, 0, ucbRegionFeatures, FpgaApi, Tc3Parms);
            UcbOtp5Copy = new AlgoTc3Flash("UCB_OTP5_COPY", Tc3Const.UCB_OTP5_COPY_START_ADDRESS, 1, Tc3Const.UCB_SECTOR_SIZE, 0, ucbRegionFeatures, FpgaApi, Tc3Parms);
            UcbOtp6Copy = new AlgoTc3Flash("UCB_OTP6_COPY", Tc3Const.UCB_OTP6_COPY_START_ADDRESS, 1, Tc3Const.UCB_SECTOR_SIZE, 0, ucbRegionFeatures, FpgaApi, Tc3Parms);
            UcbOtp7Copy = new AlgoTc3Flash("UCB_OTP7_COPY", Tc3Const.UCB_OTP7_COPY_START_ADDRESS, 1, Tc3Const.UCB_SECTOR_SIZE, 0, ucbRegionFeatures, FpgaApi, Tc3Parms);


            // UCB regions are added after both DFLASH banks, in this order: BMHD originals, BMHD
            // copies, then the other originals.
            MemoryRegions.Add(UcbBmhd0Orig);
            MemoryRegions.Add(UcbBmhd1Orig);
            MemoryRegions.Add(UcbBmhd2Orig);
            MemoryRegions.Add(UcbBmhd3Orig);
            MemoryRegions.Add(UcbBmhd0Copy);
            MemoryRegions.Add(UcbBmhd1Copy);
            MemoryRegions.Add(UcbBmhd2Copy);
            MemoryRegions.Add(UcbBmhd3Copy);
            MemoryRegions.Add(UcbPflashOrig);
            MemoryRegions.Add(UcbDflashOrig);
            MemoryRegions.Add(UcbDbgOrig);
            MemoryRegions.Add(UcbHsmOrig);
            MemoryRegions.Add(UcbHsmCotp0Orig);
            MemoryRegions.Add(UcbHsmCotp1Orig);
            MemoryRegions.Add(UcbEcPrioOrig);
            MemoryRegions.Add(UcbSwapOrig);

            // Copies of the PFLASH, DFLASH, debug, HSM, HSM COTP, ECPRIO and SWAP blocks follow
            // their originals.
            MemoryRegions.Add(UcbPflashCopy);
            MemoryRegions.Add(UcbDflashCopy);
            MemoryRegions.Add(UcbDbgCopy);
            MemoryRegions.Add(UcbHsmCopy);
            MemoryRegions.Add(UcbHsmCotp0Copy);
            MemoryRegions.Add(UcbHsmCotp1Copy);
            MemoryRegions.Add(UcbEcPrioCopy);
            MemoryRegions.Add(UcbSwapCopy);

            // OTP originals 0–7, then OTP copies 0–7, close the region list, so they always take
            // the last 16 positions.
            MemoryRegions.Add(UcbOtp0Orig);
            MemoryRegions.Add(UcbOtp1Orig);
            MemoryRegions.Add(UcbOtp2Orig);
            MemoryRegions.Add(UcbOtp3Orig);
            MemoryRegions.Add(UcbOtp4Orig);
            MemoryRegions.Add(UcbOtp5Orig);
            MemoryRegions.Add(UcbOtp6Orig);
            MemoryRegions.Add(UcbOtp7Orig);

            MemoryRegions.Add(UcbOtp0Copy);
            MemoryRegions.Add(UcbOtp1Copy);
            MemoryRegions.Add(UcbOtp2Copy);
            MemoryRegions.Add(UcbOtp3Copy);
            MemoryRegions.Add(UcbOtp4Copy);
            MemoryRegions.Add(UcbOtp5Copy);
            MemoryRegions.Add(UcbOtp6Copy);
            MemoryRegions.Add(UcbOtp7Copy);

            // --- Operations ---
            EraseOperation = new AlgoTc3Erase(FpgaApi, Tc3Parms);


        }

        /// <summary>
        /// Constructs a queue of operations for the given execution flow.
        /// </summary>
        /// <param name="type">The execution flow to build the queue for.</param>
        /// <param name="enabledRegions">The indices of the enabled memory regions.</param>
        /// <returns>A queue of operations.</returns>
        public virtual Queue<DriverOperation> ConstructOperationQueue(ExecutionFlowType type, int[] enabledRegions)
        {
            // Result order is the execution order. Enabled pre-region operations always come
            // first, then the steps for the flow type. A flow type other than DriverExecuteFlow or
            // EraseFlow returns only the pre-region steps.
            var resultQueue = new Queue<DriverOperation>();

            // Integer value of the job process, compared below against the shared
            // JobProgVerifyProcess values.
            var process = Convert.ToInt32(this.JobProcessEnum);

            // MB and DAP setup-related operations always execute:
            foreach (var operation in this.PreRegionOperations)
            {
                // Disabled operations are dropped here, so they never reach the queue for any flow
                // type.
                if (operation.Enabled)
                {
                    resultQueue.Enqueue(new DriverOperation(DriverOperationType.PreRegion, operation));
                }
            }

            // DriverExecuteFlow--> execute every job
            if (type == ExecutionFlowType.DriverExecuteFlow)
            {
                // Example: process DeviceProgrammingVerify with regions {0, 2} yields the
                // pre-region steps, then Erase, RegionSelection {0, 2} and Verify {0, 2}. With
                // null or empty regions the queue ends after Erase.
                if (process == (int)JobProgVerifyProcess.DeviceProgrammingVerify)
                {
                    // Erase is queued before the region check, so it is included even when no
                    // region is enabled.
                    resultQueue.Enqueue(new DriverOperation(DriverOperationType.Erase, this.EraseOperation));

                    if (enabledRegions != null && enabledRegions.Length > 0)
                    {
                        // The same enabledRegions array instance is handed to both steps; neither
                        // gets its own copy.
                        resultQueue.Enqueue(new DriverOperation(DriverOperationType.RegionSelection, null,
                            enabledRegions));
                        resultQueue.Enqueue(new DriverOperation(DriverOperationType.Verify, null, enabledRegions));
                    }
                }

                // This runs separately from the branch above. If process matches neither value,
                // only the pre-region steps are queued.
                if (process == (int)JobProgVerifyProcess.DeviceVerify &&
                    enabledRegions != null && enabledRegions.Length > 0)
                {
                    resultQueue.Enqueue(new DriverOperation(DriverOperationType.Verify, null, enabledRegions));
                }
            }
            else if (type == ExecutionFlowType.EraseFlow)
            {
                // Blank check is the only region step in the erase flow and needs at least one
                // region.
                if (null != enabledRegions && enabledRegions.Length > 0)
                {
                    resultQueue.Enqueue(new DriverOperation(DriverOperationType.BlankCheck, null, enabledRegions));
                }
                else
                {
                    // The exception discards the pre-region steps already enqueued, because the
                    // local queue is never returned.
                    throw new ViperException(ErrorCodes.GenericError, "ConstructOperationQueue has been called without a region enabled.");
                }
            }

            return resultQueue;
        }


        /// <summary>
        /// This call is responsible for validating paramter values. No target device(s) is yet set and no memory
        /// regions or operations exist.
        /// </summary>
        /// <returns>True if all parameters are valid, false otherwise.</returns>
        public override bool Validate(ref System.Collections.ObjectModel.Collection<DriverValidationError> errors)
        {
            // Delegates validation of all four operation lists to the base helper and returns its
            // result. Errors are added through the ref collection.
            return ValidateOperations(
                ref errors,
                PreRegionOperations, PreRegionOperationsSet2,
                PostRegionOperations, PostRegionOperationsSet2);
        }



        /// <summary>
        /// Accepts two command strings and rejects all others. Each call is logged with the DUT id
        /// before the result is chosen.
        /// </summary>
        public override string Put(string cmd)
        {
            FpgaDesign.Logger.Info(
                "DUT{0}: AlgoTc3 --> Put(string cmd) is called with: '{1}'",
                DutId,
                cmd);

            // Default reply for any command not matched below.
            string resultString = "unknown command";

            // String == compares ordinally and is case-sensitive, so "ALGO_READ" gets "unknown
            // command".
            if (cmd == "algo_read" || cmd == "algo_lfm")
            {
                resultString = "ok";
            }

            return resultString;
        }

        /// <summary>
        /// Must be called after the device operations have filled AlgoTc3Data. It resets that data
        /// before returning, so a second call reports the fallback values.
        /// </summary>
        public override string CollectDeviceInfo()
        {
            // Dictionary.Add throws on a duplicate key. Any further key added here must differ
            // from "UID" and "CHIPID".
            Dictionary<string, string> deviceInfoKeyValues = new Dictionary<string, string>();

            // Refinements of algos such as UID should just be added as additional keys in deviceInfoKeyValues
            var uidByteArrayString = Tc3Helper.ConvertByteArrayToString(
                                         AlgoTc3Data.Uid ?? new byte[1], // we expect the UID to be structured as a byte aray. Fallback returns 0x0 as the result.
                                         "")    // This argument represents the divider placed between the bytes.
                                         .Trim();   // Removes leading or trailing whitespaces.


            // The helper's output is prefixed with "0x" here, so the helper itself adds no prefix.
            deviceInfoKeyValues.Add("UID", "0x" + uidByteArrayString);
            // The "X" format gives uppercase hex digits without zero padding; for example, a value
            // of 0x1F is reported as "0x1F".
            deviceInfoKeyValues.Add("CHIPID", "0x" + AlgoTc3Data.ChipId.ToString("X"));


            // With default settings the JSON shape is
            // {"Version":2,"DeviceInformation":{"UID":"0x…","CHIPID":"0x…"},"MemoryOperations":null};
            // the null member is written as an explicit null.
            string deviceInfoJson = Newtonsoft.Json.JsonConvert.SerializeObject(
                new {Version = 2, DeviceInformation = deviceInfoKeyValues, MemoryOperations = (Dictionary<string, string>)null});


            // Reset runs only after serialization, so the values reported above come from before
            // the reset.
            AlgoTc3Data.Reset();

            return deviceInfoJson;
        }
    }
}
