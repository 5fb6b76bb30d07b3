/*
 * Runs the destructive erase step for a TC3 device as an optional IRun operation. Run first
 * rewrites every memory region whose name contains "UCB" with an unlocked-code UCB image. It then
 * power-cycles the device through the owning algorithm and runs the first two entries of
 * PreRegionOperationsSet2. Finally it erases PFLASH banks 0 to 5 and both DFLASH areas, in that
 * order. Each erase after PFLASH0 runs only while the previous status is success, so the first
 * failure stops the chain and its range goes into the thrown exception.
 */
using System;
using System.Linq;
using DataIO.Viper.DriverInterface;
using DataIO.Viper.DriverInterface.Driver;
using DataIO.Logger;
using DataIO.Viper.DriverBase;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using ViperExceptions;
using AlgoFoundation;
using AlgoPhy;


namespace AlgoInfTc3
{
    [Serializable]
    public class AlgoTc3Erase : IRun
    {             
        private bool _enabled = true;
        public bool Enabled
        {
            get { return _enabled;}
            set { _enabled = value; }
        }
        
        public bool Optional {  get{return true; } }
        public string Name { get {return "Erase";} }
        public bool ModifiesDevice {get {return true;} }
        public bool RunSerial { get { return false; } }

        private Tc3Parms _parms;
        private IAlgoFpgaApi _fpgaApi;

        public AlgoTc3Erase(IAlgoFpgaApi api, Tc3Parms parameters)
        {
            this._fpgaApi = api;
            this._parms = parameters;
        }



        public void Run()
        {
                       
            UInt32 address;
            // This string grows as each area is attempted and is logged only when every attempt
            // succeeded, since any failure throws first. For example, with only banks 1 and 2
            // non-empty it reads "... PFLASH0,1,2,DFLASH0,DFLASH1.".
            string erased = $"DUT {_parms.DutId}: Erased ... PFLASH0";


            // Re-enable UCB for all Target
            Logger.Info($"DUT {_parms.DutId}: Recover UCBs... ");
            // One image, built with a null argument, is reused for every matching region. Any
            // failing write throws before power cycling or erasing starts.
            byte[] ucb = Tc3Helper.CreateUcbWithUnlockedCode(null);
            UInt32 numOfSectors;
            UInt32 status;
            foreach(IMemoryRegion region in _parms.AlgoRef.MemoryRegions)
            {
                // Matching is a case-sensitive substring test on the region name.
                if(region.Name.Contains("UCB"))
                {
                    // Erase and Program
                    address = (uint)region.MemoryMapOffset;
                    // Writes the whole region length, starting at the region's MemoryMapOffset,
                    // without DMA.
                    status = _parms.AlgoDapDesignAurix.ProgramUcbNoDma(address,(uint)region.ByteLength,ucb);
                    if (status != (uint)Tc3StatusCode.DAP_RQ_STAT_SUCCESS)
                    {
                        throw new ViperException(ErrorCodes.ALGO_FLASH_ERASE_COMMAND_FAILED, $"DUT {_parms.DutId}: UCB Write command failed at 0x{address:X8}. ");
                    }

                }
            }

               


            // Disable Ecc
            _parms.AlgoRef.PowerDown.Run();
            _parms.AlgoRef.PowerUp.Run(); // Re-engage ADE
            // Both indexed entries must exist in PreRegionOperationsSet2, or indexing throws. They
            // run after power-up and before the first erase.
            _parms.AlgoRef.PreRegionOperationsSet2[0].Run();
            _parms.AlgoRef.PreRegionOperationsSet2[1].Run();

            //Start ERASE PFLASH0
            address = Tc3Const.PFLASH0_START_ADDRESS;
            numOfSectors = _parms.Pflash0NumOfSectors;
            status = _parms.AlgoDapDesignAurix.EraseSector(address,numOfSectors);

            // A bank with zero sectors is skipped without changing status, so the chain moves on
            // to the next bank. After a failed erase, every later block is skipped, which leaves
            // address and numOfSectors pointing at the failed range.
            if (status == (uint)Tc3StatusCode.DAP_RQ_STAT_SUCCESS && _parms.Pflash1NumOfSectors != 0)
            {
                erased = erased + ",1";

                address = Tc3Const.PFLASH1_START_ADDRESS;
                numOfSectors = _parms.Pflash1NumOfSectors;

                status = _parms.AlgoDapDesignAurix.EraseSector(address,numOfSectors);
            }
            if (status == (uint)Tc3StatusCode.DAP_RQ_STAT_SUCCESS && _parms.Pflash2NumOfSectors != 0)
            {
                erased = erased + ",2";

                address = Tc3Const.PFLASH2_START_ADDRESS;
                numOfSectors = _parms.Pflash2NumOfSectors;

                status = _parms.AlgoDapDesignAurix.EraseSector(address,numOfSectors);
            }

            if (status == (uint)Tc3StatusCode.DAP_RQ_STAT_SUCCESS && _parms.Pflash3NumOfSectors != 0)
            {
                erased = erased + ",3";

                address = Tc3Const.PFLASH3_START_ADDRESS;
                numOfSectors = _parms.Pflash3NumOfSectors;

                status = _parms.AlgoDapDesignAurix.EraseSector(address,numOfSectors);
            }

            if (status == (uint)Tc3StatusCode.DAP_RQ_STAT_SUCCESS && _parms.Pflash4NumOfSectors != 0)
            {
                erased = erased + ",4";

                address = Tc3Const.PFLASH4_START_ADDRESS;
                numOfSectors = _parms.Pflash4NumOfSectors;

                status = _parms.AlgoDapDesignAurix.EraseSector(address,numOfSectors);
            }

            if (status == (uint)Tc3StatusCode.DAP_RQ_STAT_SUCCESS && _parms.Pflash5NumOfSectors != 0)
            {
                erased = erased + ",5";

                address = Tc3Const.PFLASH5_START_ADDRESS;
                numOfSectors = _parms.Pflash5NumOfSectors;

                status = _parms.AlgoDapDesignAurix.EraseSector(address,numOfSectors);
            }


            //Start ERASE DFLASH0
            if (status == (uint)Tc3StatusCode.DAP_RQ_STAT_SUCCESS)
            {
                // Unlike the PFLASH banks, both DFLASH areas are erased whenever the earlier steps
                // succeeded, with no zero-count check.
                erased = erased+",DFLASH0";

                address = Tc3Const.DFLASH0_START_ADDRESS;
                numOfSectors = _parms.Dflash0NumOfSectors;

                status = _parms.AlgoDapDesignAurix.EraseSector(address,numOfSectors);

            }
               
            // Start Erase DFlash1
            if (status == (uint)Tc3StatusCode.DAP_RQ_STAT_SUCCESS)
            {
                erased = erased+",DFLASH1.";

                address = Tc3Const.DFLASH1_START_ADDRESS;
                numOfSectors = _parms.Dflash1NumOfSectors;

                status = _parms.AlgoDapDesignAurix.EraseSector(address,numOfSectors);

            }

            // The end address uses the PFLASH sector size for every area. For example, start
            // 0xA0000000 with 3 sectors of 0x4000 gives 0xA0000000 + 0xC000 - 1 = 0xA000BFFF.
            // Enum.GetName returns null for a code not defined in Tc3StatusCode, and then only the
            // hex value is shown.
            if (status != (uint)Tc3StatusCode.DAP_RQ_STAT_SUCCESS)
            {
                throw new ViperException(ErrorCodes.ALGO_FLASH_ERASE_COMMAND_FAILED,
                    $"DUT {_parms.DutId}: Erasing failed with error {Enum.GetName(typeof(Tc3StatusCode),status)} (0x{status:X}) in address range 0x{address:X} - 0x{address + (numOfSectors * Tc3Const.PFLASH_SECTOR_SIZE) - 1:X}.");
            }
            Logger.Info(erased);
        }

        

        /// <summary>
        /// Validate and Test report false without touching errors, and the data and string exchange
        /// members return null, so this step carries no data.
        /// </summary>
        public bool Validate(Collection<DriverValidationError> errors)
        {
            return false;
        }

        public virtual bool Test(Collection<DriverValidationError> errors)
        {
            return false;
        }


        public byte[] GetData(byte[] dat)
        {
            return null;
        }

        public byte[] PutData(byte[] dat)
        {
            return null;
        }

        public string Get(string msg)
        {
            return null;
        }

        public string Put(string cmd)
        {
            return null;
        }

        

        /// <summary>
        /// One logger shared by all instances of this class.
        /// </summary>
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();



        
    }
}
