/*
 * Builds a TC3 flash memory region together with the three operations the driver framework calls
 * on it: Program, Read and Verify. Each operation keeps per-range state. BeginRange records the
 * region and a start offset computed from the slice index, and later calls use them, so BeginRange
 * must come first. Areas whose masked address equals the DFLASH0 UCB start are handled
 * synchronously without DMA. All other areas start a DMA transfer in BeginWrite and wait for it in
 * EndWrite. For PFLASH ranges, Verify can also check a range CRC at two margin levels, and Read
 * writes FLASHCON1 and FLASHCON2 before reading.
 */
using System;
using System.Collections.Generic;
using DataIO.Viper.DriverInterface;
using DataIO.Viper.DriverInterface.Driver;
using DataIO.Logger;
using DataIO.Viper.DriverBase;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using ViperExceptions;
using AlgoFoundation;
using AlgoPhy;
using System.Text.Json;

namespace AlgoInfTc3
{
    /// <summary>
    /// Region whose operation list holds one write, one read and one verify object, all sharing the
    /// same parameters and slice size.
    /// </summary>
    public class AlgoTc3Flash : MemoryRegionV4
    {
        public AlgoTc3Flash(string name, long memoryMapOffset, long numSlices, long sliceSizeBytes, byte blankState, IDictionary<string, string> regionFeature, IAlgoFpgaApi api, Tc3Parms parameters)
            : base(name, numSlices, sliceSizeBytes, 0, blankState, sliceSizeBytes, false, memoryMapOffset, regionFeature)
        {
            // Each operation stores sliceSizeBytes as SliceSize. Their byte arithmetic, however,
            // reads SliceSizeBytes from the region passed to BeginRange.
            this.Operations.Add(new AlgoTc3WriteFlash(api, parameters, sliceSizeBytes));
            this.Operations.Add(new AlgoTc3ReadFlash(api, parameters, sliceSizeBytes));
            this.Operations.Add(new AlgoTc3VerifyFlash(api, parameters, sliceSizeBytes));
        }

        #region AlgoTc3WriteFlash
        [Serializable]
        public class AlgoTc3WriteFlash : IConsumeDataV3
        {

            private Tc3Parms _parms;
            private IAlgoFpgaApi _fpgaApi;
            /// <summary>
            /// Byte offset of the current range, set by BeginRange. It also picks the UCB or DMA
            /// path in both BeginWrite and EndWrite, so the two always take the same path for a
            /// range.
            /// </summary>
            private uint _startOffset;
            /// <summary>
            /// Null until BeginRange runs. BeginWrite and EndWrite dereference it, so calling
            /// either one first throws NullReferenceException.
            /// </summary>
            private IMemoryRegion _currentRegion;
            public long SliceSize { get; set; }
            public AlgoTc3WriteFlash(IAlgoFpgaApi api, Tc3Parms parameters, long pageSize)
            {
                this._parms = parameters;
                this._fpgaApi = api;
                this.SliceSize = pageSize;
            }

            /// <summary>
            /// Length is slice count times the region's slice size; for example, 4 slices of 0x200
            /// bytes give 0x800. The target address is whatever the last BeginRange stored.
            /// </summary>
            public void BeginWrite(IMultiSlice slice)
            {
                uint dataLen;

                dataLen = (uint)(slice.NumberOfSlices * _currentRegion.SliceSizeBytes);

                Tc3Helper.WriteDebugLine($"DUT{_parms.DutId}: Entering BeginWrite (Program): start addr {_startOffset:X}, length {dataLen:X}");
                // The mask is applied before the comparison, so any offset that masks to the
                // DFLASH0 UCB start takes the synchronous no-DMA path.
                if((_startOffset & Tc3Const.DFLASH_ADDRESS_MASK) == Tc3Const.DFLASH0_UCB_START_ADDRESS)
                {
                    byte[] ucb;
                    // If CheckUcbConfirmationState accepts the slice data, that data is programmed
                    // unchanged. Otherwise a UCB built from it by CreateUcbWithUnlockedCode is
                    // programmed.
                    ucb =  Tc3Helper.CheckUcbConfirmationState(slice.Data)
                            ? slice.Data
                            : Tc3Helper.CreateUcbWithUnlockedCode(slice.Data);

                    // Programming has finished when this call returns, so EndWrite has nothing to
                    // wait for on this path.
                    if (_parms.AlgoDapDesignAurix.ProgramUcbNoDma(_startOffset, dataLen, ucb)  != (uint)Tc3StatusCode.DAP_RQ_STAT_SUCCESS)
                    {
                        throw new ViperException(ErrorCodes.ALGO_WRITE_FLASH_COMMAND_FAILED,
                            $"DUT {_parms.DutId}: Write command failed  in address range: {_startOffset:X8}-{_startOffset+ dataLen -1u:X8}. ");
                    }
                }
                else
                { 
                    // This only starts the transfer. Its outcome is read when EndWrite calls
                    // MbWaitDma.
                    _parms.AlgoDapDesignAurix.StartWriteFlashDma(_startOffset,dataLen);

                }
                Tc3Helper.WriteDebugLine($"DUT{_parms.DutId}: Leaving BeginWrite (Program): start addr {_startOffset:X}, length {dataLen:X}");
            }

            public void EndWrite(IMultiSlice slice)
            {
                uint dataLen;
                // The length is recomputed from the slice only for the log lines and the error
                // range.
                dataLen = (uint)(slice.NumberOfSlices * _currentRegion.SliceSizeBytes);

                Tc3Helper.WriteDebugLine($"DUT{_parms.DutId}: Entering EndWrite (Program) addr {_startOffset:X}, length {dataLen:X}");
                /* Check if there is consistency check error */
                if ((_startOffset & Tc3Const.DFLASH_ADDRESS_MASK) != Tc3Const.DFLASH0_UCB_START_ADDRESS)
                {
                    // function waits until MB busy bit is set to zero
                    uint status = _parms.AlgoDapDesignAurix.MbWaitDma();
                    if (status != (uint)Tc3StatusCode.DAP_RQ_STAT_SUCCESS)
                    {
                        throw new ViperException(ErrorCodes.ALGO_WRITE_FLASH_COMMAND_FAILED, $"DUT {_parms.DutId}: Program Flash failed with error {Enum.GetName(typeof(Tc3StatusCode), status)} (0x{status:X}) in address range 0x{_startOffset:X}-0x{_startOffset + dataLen - 1:X}.");
                    }
                }
                Tc3Helper.WriteDebugLine($"DUT{_parms.DutId}: Leaving EndWrite (Program) addr {_startOffset:X}, length {dataLen:X}");
            }

            /// <summary>
            /// Stores the region and the range start offset. For example, slice index 8 with
            /// 0x4000-byte slices gives 0x20000.
            /// </summary>
            public void BeginRange(IMemoryRegion region, long startSliceIndex)
            {
                _currentRegion = region;
                _startOffset = (uint)(startSliceIndex * region.SliceSizeBytes);
            }

            /// <summary>
            /// Program makes no use of the range CRC.
            /// </summary>
            public void EndRange(int[] rangeCrc)
            {
                //Not implemented
            }

            public void EndRange()
            {
            }

            #region IConsumeDataV3
            /// <summary>
            /// Reports false and adds no errors.
            /// </summary>
            public bool Validate(Collection<DriverValidationError> errors)
            {
                return false;
            }

            private bool _enabled = true;
            /// <summary>
            /// Unlike the erase step, programming is not optional.
            /// </summary>
            public bool Optional
            {
                get { return false; }
            }
            public bool Enabled
            {
                get { return _enabled; }
                set { _enabled = value; }
            }
            public string Name
            {
                get { return "Program"; }
            }

            public bool ModifiesDevice
            {
                get { return true; }
            }

            public virtual bool Test(Collection<DriverValidationError> errors)
            {
                return false;
            }
            #endregion

            public string Get(string msg)
            {
                return null;
            }

            public string Put(string cmd)
            {
                return null;
            }

            protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();
        }
        #endregion

        #region AlgoTc3VerifyFlash
        [Serializable]
        public class AlgoTc3VerifyFlash : IConsumeDataV3
        {
            private Tc3Parms _parms;
            private IAlgoFpgaApi _fpgaApi;
            private IMemoryRegion _currentRegion;
            private uint _startOffset;
            /// <summary>
            /// Length recorded by the most recent BeginWrite. EndWrite and MarginVerify reuse it,
            /// so the margin CRC covers _startOffset through _startOffset + this length - 1.
            /// </summary>
            private uint _inputDataLen; 
            public long SliceSize { get; set; }
            public AlgoTc3VerifyFlash(IAlgoFpgaApi api, Tc3Parms parameters, long pageSize)
            {
                this._parms = parameters;
                this._fpgaApi = api;
                this.SliceSize = pageSize;
            }

            /// <summary>
            /// Follows the program path: the UCB area is compared synchronously, and other areas
            /// start a DMA verify that EndWrite completes.
            /// </summary>
            public void BeginWrite(IMultiSlice slice)
            {
             
                _inputDataLen = (uint)(slice.NumberOfSlices * _currentRegion.SliceSizeBytes);
                Tc3Helper.WriteDebugLine($"DUT{_parms.DutId}: Entering BeginWrite (Verify): addr {_startOffset:X}, length {_inputDataLen:X}");

                if ((_startOffset & Tc3Const.DFLASH_ADDRESS_MASK) == Tc3Const.DFLASH0_UCB_START_ADDRESS)
                {
                    byte[] ucb;
                    // The expected UCB is built exactly as in Program's BeginWrite. Data that was
                    // unconfirmed at write time is therefore compared against the same generated
                    // image.
                    ucb =  Tc3Helper.CheckUcbConfirmationState(slice.Data)
                            ? slice.Data 
                            : Tc3Helper.CreateUcbWithUnlockedCode(slice.Data);

                    if (_parms.AlgoDapDesignAurix.VerifyFlashNoDma(_startOffset, _inputDataLen, ucb) != (uint)Tc3StatusCode.DAP_RQ_STAT_SUCCESS)
                    {
                        throw new ViperException(ErrorCodes.ALGO_VERIFY_FLASH_COMMAND_FAILED,
                            $"DUT {_parms.DutId}: Verify command failed  in address range: {_startOffset:X8}-{_startOffset+_inputDataLen-1u:X8}. ");
                    }
                }
                else
                {
                    // The result comes back only through MbWaitDma in EndWrite.
                    _parms.AlgoDapDesignAurix.StartVerifyFlashDma(_startOffset, _inputDataLen);
                }
                Tc3Helper.WriteDebugLine($"DUT {_parms.DutId}: Leaving BeginWrite (Verify): addr {_startOffset:X}, length {_inputDataLen:X}");
            }

            public void EndWrite(IMultiSlice slice)
            {
                Tc3Helper.WriteDebugLine($"DUT{_parms.DutId}: Entering EndWrite (Verify): addr {_startOffset:X}, length {_inputDataLen:X}");
                /* Check if there is consistency check error */
                if((_startOffset & Tc3Const.DFLASH_ADDRESS_MASK) != Tc3Const.DFLASH0_UCB_START_ADDRESS)
                {
                    uint status;
                    status = _parms.AlgoDapDesignAurix.MbWaitDma();
                    if (status != (uint)Tc3StatusCode.DAP_RQ_STAT_SUCCESS)
                    {
                        throw new ViperException(ErrorCodes.ALGO_VERIFY_FLASH_COMMAND_FAILED,
                            $"DUT {_parms.DutId}: Verify Flash failed with error {Enum.GetName(typeof(Tc3StatusCode), status)} (0x{status:X}) in address range 0x{_startOffset:X}-0x{_startOffset + _inputDataLen - 1:X}.");
                    }
                }
                Tc3Helper.WriteDebugLine($"DUT{_parms.DutId}: Leaving EndWrite (Verify): addr {_startOffset:X}, length {_inputDataLen:X}");
            }


            /// <summary>
            /// Same offset rule as Program: slice index times the region's slice size.
            /// </summary>
            public void BeginRange(IMemoryRegion region, long startSliceIndex)
            {
                _currentRegion = region;            
                _startOffset = (uint)(startSliceIndex * region.SliceSizeBytes);
            }

            /// <summary>
            /// Runs after the range's writes. Ranges at or above DFLASH0_START_ADDRESS are never
            /// margin-checked. With the feature enabled, PFLASH ranges are checked at level 0 and
            /// then level 1, and a level 0 failure throws before level 1 is tried.
            /// </summary>
            public void EndRange(int[] rangeCrc)
            {
               if (_startOffset >= Tc3Const.DFLASH0_START_ADDRESS)
               {
                  return;
               }

               if (_parms.MarginVerifySelection == Tc3AlgoFeatureSelection.Enable)
               {
                  // Bank number is the masked address shifted right by 20 and then integer-divided
                  // by 3; shifted values 6, 7 and 8 all give bank 2. It indexes CpuSfrBaseAddress,
                  // so a value past that array's end throws IndexOutOfRangeException.
                  uint programFlashBankNr = ((_startOffset & Tc3Const.PFLASH_BANK_MASK) >> 20) / 3U;
                  // rangeCrc must hold at least one element. The int is cast to uint, which keeps
                  // its bit pattern in an unchecked context, so -1 becomes 0xFFFFFFFF.
                  MarginVerify(programFlashBankNr, (uint)rangeCrc[0], 0);
                  MarginVerify(programFlashBankNr, (uint)rangeCrc[0], 1);
               }
            }

            public void EndRange()
            {
            }

            /// <summary>
            /// Needs a BeginWrite in the current range so that _inputDataLen is set.
            /// </summary>
            public void MarginVerify (uint programFlashBankNr, uint expectedCrc, uint marginLevel)
            {
               uint calculatedCrc = 0;
               // Level 0 selects MARGIN_0, and every other value selects MARGIN_1.
               uint marginSetting = (marginLevel == 0) ? Tc3Const.FLASHCON2_VAL_MARGIN_0 : Tc3Const.FLASHCON2_VAL_MARGIN_1;

               // FLASHCON2 of the selected bank is written below and left at the margin value on
               // return. A later Read BeginRange on a PFLASH range writes the same register.
               Logger.Info($"DUT {_parms.DutId}: Verify at MARGIN level {marginLevel}...");

               // set margin level 0/1: it will NOT be reset after a pflash read operation, and only can be reset by pflash erase operation.31.5.2
               uint status = _parms.AlgoDapDesignAurix.WriteMem32(Tc3Const.CpuSfrBaseAddress[programFlashBankNr] + Tc3Const.FLASHCON2_OFFSET,
                                                                   marginSetting);
               if (status != (uint)Tc3StatusCode.DAP_RQ_STAT_SUCCESS)
               {
                  throw new ViperException(ErrorCodes.ALGO_VERIFY_FLASH_COMMAND_FAILED,
                     $"DUT {_parms.DutId}: Error while selecting MARGIN level {marginLevel} for PFLASH{programFlashBankNr:d1}. Error code: 0x{status:X}.");
               }

               // calculate CRC value manually - reading back flash
               // area CRC check
               status = _parms.AlgoDapDesignAurix.CalcAreaCrc(_startOffset, _inputDataLen, ref calculatedCrc);
               if (status != (uint)Tc3StatusCode.DAP_RQ_STAT_SUCCESS)
               {
                  throw new ViperException(ErrorCodes.ALGO_VERIFY_FLASH_COMMAND_FAILED,
                     $"DUT {_parms.DutId}: Getting PFlash area CRC failed with error {Enum.GetName(typeof(Tc3StatusCode), status)} (0x{status:X}) in address range 0x{_startOffset:X}-0x{_startOffset + _inputDataLen - 1:X}.");
               }

               //verify crc
               Tc3Helper.WriteDebugLine($"DUT {_parms.DutId}: EndRange(0x{_startOffset:X}-0x{_startOffset + _inputDataLen -1:X}) area CRC expected: 0x{expectedCrc:X8}, actual: 0x{calculatedCrc:X8}");

               // Exact 32-bit comparison between the CRC passed for the range and the value read
               // back at the current margin setting. calculatedCrc starts at 0 and is filled by
               // CalcAreaCrc.
               if (expectedCrc != calculatedCrc)
               {
                  throw new ViperException(ErrorCodes.ALGO_VERIFY_FLASH_COMMAND_FAILED,
                     $"DUT {_parms.DutId}: Margin {marginLevel} Verify failed in address range 0x{_startOffset:X}-0x{_startOffset+_inputDataLen-1:X}.");
               }
            }

            #region IConsumeDataV3
            /// <summary>
            /// Reports false and adds no errors.
            /// </summary>
            public bool Validate(Collection<DriverValidationError> errors)
            {
                return false;
            }

            private bool _enabled = true;
            public bool Optional
            {
                get { return false; }
            }
            public bool Enabled
            {
                get { return _enabled; }
                set { _enabled = value; }
            }
            public string Name
            {
                get { return "Verify"; }
            }

            /// <summary>
            /// Verify only reads the device, apart from the FLASHCON2 writes in MarginVerify.
            /// </summary>
            public bool ModifiesDevice
            {
                get { return false; }
            }

            public virtual bool Test(Collection<DriverValidationError> errors)
            {
                return false;
            }
            #endregion

            public string Get(string msg)
            {
                return null;
            }

            public string Put(string cmd)
            {
                return null;
            }

            protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();
        }
        #endregion

        #region AlgoTc3ReadFlash
        [Serializable]
        public class AlgoTc3ReadFlash : IProduceDataV3
        {

            private Tc3Parms _parms;
            private IAlgoFpgaApi _fpgaApi;
            private uint _startOffset;
            /// <summary>
            /// Always equal to _startOffset, and both are set only in BeginRange, so Read fetches
            /// from the range start.
            /// </summary>
            private uint _readStartAddress;
            private IMemoryRegion _currentRegion;
            public long SliceSize { get; set; }
            public void EndRange()
            {
            }

            public AlgoTc3ReadFlash(IAlgoFpgaApi api, Tc3Parms parameters, long pageSize)
            {
                this._parms = parameters;
                this._fpgaApi = api;
                this.SliceSize = pageSize;
            }
            /// <summary>
            /// Fills dataSlice.Data in place. Both paths return only after completing, so reading
            /// has no separate wait step. Length follows the same slice-count rule as Program.
            /// </summary>
            public void Read(IMultiSlice dataSlice)
            {
                uint dataLen;
                uint status;
                dataLen = (uint)(dataSlice.NumberOfSlices * _currentRegion.SliceSizeBytes);

                Tc3Helper.WriteDebugLine($"DUT{_parms.DutId}: Entering Read: addr {_readStartAddress:X}, length {dataLen:X}");
                // UCB-area reads go through ReadMemoryNoDma and all others through ReadFlashDma.
                // Both return a status that is checked below.
                if ((_readStartAddress & Tc3Const.DFLASH_ADDRESS_MASK) == Tc3Const.DFLASH0_UCB_START_ADDRESS)
                {
                    status = _parms.AlgoDapDesignAurix.ReadMemoryNoDma(_readStartAddress,dataLen, dataSlice.Data);
                }
                else
                {
                    status = _parms.AlgoDapDesignAurix.ReadFlashDma(_readStartAddress, dataLen, dataSlice.Data);
                }

                if (status != (uint)Tc3StatusCode.DAP_RQ_STAT_SUCCESS)
                {
                    throw new ViperException(ErrorCodes.ALGO_READ_FLASH_COMMAND_FAILED,
                      $"DUT {_parms.DutId}: Failed reading Flash with error {Enum.GetName(typeof(Tc3StatusCode), status)} " +
                                                                 $"(0x{status:X}) in address range 0x{_readStartAddress:X}-0x{_readStartAddress + dataLen - 1:X}.");
                }

                Tc3Helper.WriteDebugLine($"DUT{_parms.DutId}: Leaving Read: addr {_readStartAddress:X}, length {dataLen:X}");
            }

            /// <summary>
            /// Besides storing the range state, this prepares the PFLASH bank registers before any
            /// Read call in the range.
            /// </summary>
            public void BeginRange(IMemoryRegion region, long startSliceIndex)
            {
                _currentRegion = region;
                _startOffset = (uint)(startSliceIndex * region.SliceSizeBytes);
                _readStartAddress = _startOffset;

                // turn off MARGIN 0: to detect ECC err
                // bring the chip to NORMAL mode after PF reset (in case we stopped before)
                if (_readStartAddress < Tc3Const.DFLASH0_START_ADDRESS)
                {
                    // set margin level 0: it will NOT be reset after a pflash read operation, and only can be reset by pflash erase operation.31.5.2
                    uint programFlashBankNr = ((_readStartAddress & Tc3Const.PFLASH_BANK_MASK) >> 20) / 3U;
                    // FLASHCON1 is written first, and FLASHCON2 only if that write succeeded. A
                    // failure of either throws with the bank number, computed as in the verify
                    // path.
                    uint status = _parms.AlgoDapDesignAurix.WriteMem32(Tc3Const.CpuSfrBaseAddress[programFlashBankNr] + Tc3Const.FLASHCON1_OFFSET,
                                                                                Tc3Const.FLASHCON1_VAL_MASKUECC);
                    if (status == (uint)Tc3StatusCode.DAP_RQ_STAT_SUCCESS)
                    {
                       // This write replaces any margin value that MarginVerify left in FLASHCON2
                       // for the same bank.
                       status = _parms.AlgoDapDesignAurix.WriteMem32(Tc3Const.CpuSfrBaseAddress[programFlashBankNr] + Tc3Const.FLASHCON2_OFFSET,
                                                                       Tc3Const.FLASHCON2_VAL_ECCCORDIS);
                    }

                    if (status != (uint)Tc3StatusCode.DAP_RQ_STAT_SUCCESS)
                    {
                       throw new ViperException(ErrorCodes.ALGO_READ_FLASH_COMMAND_FAILED,
                          $"DUT {_parms.DutId}: Error in turning off ECC trap in PFLASH{programFlashBankNr:d1}. Error code: 0x{status:X}.");
                    }
                }
            }

            /// <summary>
            /// Read ignores the range CRC.
            /// </summary>
            public void EndRange(int[] rangeCrc)
            {
            }

            #region IProduceDataV3


            private bool _enabled = true;
            public bool Optional
            {
                get { return false; }
            }
            public bool Enabled
            {
                get { return _enabled; }
                set { _enabled = value; }
            }
            public string Name
            {
                get { return "Read"; }
            }

            public bool ModifiesDevice
            {
                get { return false; }
            }

            /// <summary>
            /// Reports false and adds no errors.
            /// </summary>
            public bool Validate(Collection<DriverValidationError> errors)
            {
                return false;
            }

            public virtual bool Test(Collection<DriverValidationError> errors)
            {
                return false;
            }
            #endregion

            /// <summary>
            /// Get and Put carry no messages for this operation and return null.
            /// </summary>
            public string Get(string msg)
            {
                return null;
            }

            public string Put(string cmd)
            {
                return null;
            }

            protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();
        }
        #endregion
    }
}
