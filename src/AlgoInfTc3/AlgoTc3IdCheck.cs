/*
 * Validates a device's identity from the info buffer held in the shared AlgoTc3Data and unpacks
 * its ID fields into that same object. Run reads only InfoBuffer, so an earlier step, such as the
 * Initialize Device operation, must have filled the buffer for the same DUT. It does not call the
 * FPGA API it stores. It first rejects a device that lacks the test pass marker. It then copies
 * the UID and ID registers out, logs status and protection registers for diagnosis, and finally
 * compares MANID and CHIPID against Tc3Parms, throwing ViperException on a hard mismatch.
 */
using System;
using System.Collections.ObjectModel;
using AlgoFoundation;
using AlgoPhy;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;

namespace AlgoInfTc3
{
	[Serializable]
	public class AlgoTc3IdCheck : IRun, IOperation
	{
		/// <summary>
		/// Supplies the DUT id used in every message, and the expected MANID and CHIPID used when
		/// revision checking is off.
		/// </summary>
		private Tc3Parms _parms;

		private IAlgoFpgaApi _fpgaApi;

		/// <summary>
		/// Shared per-DUT data: InfoBuffer is the input, and Uid, JtagId, ManId, ChipId and DbgId
		/// are written by Run.
		/// </summary>
		private AlgoTc3Data _deviceData;

		private bool _enabled = true;

		protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

		public bool Enabled
		{
			get
			{
				return _enabled;
			}
			set
			{
				_enabled = value;
			}
		}

		public bool Optional => false;

		/// <summary>
		/// When true, ChipId below is compared against all 32 bits of the device CHIPID; when
		/// false, Tc3Parms.ChipId is used instead, with the low six bits masked off on both sides.
		/// </summary>
		[Configurable("Check device revision number", ConfigurationAccess.Advanced, "If enabled, the Revision Number of the device will be also checked.", ConfigurationPresentation.CheckBox)]
		public bool RevisionIdSelect { get; set; }

		[Configurable("Device CHIPID value", ConfigurationAccess.Advanced, "Enter the expected CHIPID[31:0] including the CHREV[5:0] field", ConfigurationPresentation.Hex)]
		[DependentConfigurable("Check device revision number", Condition.Equal, true)]
		public uint ChipId { get; set; }

		[Configurable("Check for Test Pass Marker", ConfigurationAccess.Advanced, "A production device should have the value 0x80658383 in UCB_TEST. Disable only for engineering samples.", ConfigurationPresentation.CheckBox)]
		public bool CheckForTestPassMarker { get; set; }

		public string Name => "ID Check";

		public bool ModifiesDevice => false;

		public bool RunSerial => false;

		/// <summary>
		/// The defaults select the masked CHIPID comparison and enable the test pass marker check;
		/// the configurable properties can override them after construction.
		/// </summary>
		public AlgoTc3IdCheck(IAlgoFpgaApi api, Tc3Parms parameter, AlgoTc3Data deviceData)
		{
			_fpgaApi = api;
			_parms = parameter;
			_deviceData = deviceData;
			RevisionIdSelect = false;
			ChipId = 0u;
			CheckForTestPassMarker = true;
		}

		public void Run()
		{
			// The marker is checked before any field is extracted, so a device without it fails
			// with BadDut and Run writes none of the Uid or ID fields.
			if (CheckForTestPassMarker)
			{
				uint testPassMarker = Tc3Helper.UintFromByteArray(_deviceData.InfoBuffer, Tc3Const.BUFFER_TPM_OFFSET);
				if (testPassMarker != Tc3Const.TEST_PASS_MARKER)
				{
					throw new ViperException(ErrorCodes.BadDut, $"DUT {_parms.DutId}: Wrong Test Pass Marker! Expected: 0x{Tc3Const.TEST_PASS_MARKER:X8}, Actual: 0x{testPassMarker:X8}. Device discarded.");
				}
			}
			// Copies UID_LENGTH bytes from the UID offset into Uid, then reverses the whole Uid
			// array, so the stored byte order is the opposite of the buffer's.
			Array.Copy(_deviceData.InfoBuffer, Tc3Const.BUFFER_UID_OFFSET, _deviceData.Uid, 0L, Tc3Const.UID_LENGTH);
			Array.Reverse(_deviceData.Uid);
			_deviceData.JtagId = Tc3Helper.UintFromByteArray(_deviceData.InfoBuffer, Tc3Const.BUFFER_JTAGID_OFFSET);
			_deviceData.ManId = Tc3Helper.UintFromByteArray(_deviceData.InfoBuffer, Tc3Const.BUFFER_MANID_OFFSET);
			_deviceData.ChipId = Tc3Helper.UintFromByteArray(_deviceData.InfoBuffer, Tc3Const.BUFFER_CHIPID_OFFSET);
			_deviceData.DbgId = Tc3Helper.UintFromByteArray(_deviceData.InfoBuffer, Tc3Const.BUFFER_DBGID_OFFSET);
			Tc3Helper.WriteDebugLine($"DUT{_parms.DutId} CHIPID: 0x{_deviceData.ChipId:X8}, JTAGID: 0x{_deviceData.JtagId:X8} DBGID: 0x{_deviceData.DbgId:X8}");
			uint regValue = Tc3Helper.UintFromByteArray(_deviceData.InfoBuffer, Tc3Const.BUFFER_EVRADCSTAT_OFFSET);
			// Each rail takes one byte of EVRADCSTAT and scales it linearly; the cast to byte
			// keeps only bits 7:0 after each shift. For example, a low byte of 0x14 (20) logs a
			// core value of 712 + 20 * 5 = 812 mV.
			Tc3Helper.WriteDebugLine($"DUT{_parms.DutId} EVRADCSTAT=0x{regValue:X8} (Core: {712 + (byte)regValue * 5}mV, VDDP3: {937 + (byte)(regValue >> 8) * 15}mV, VEXT: {1050 + (byte)(regValue >> 16) * 20}mV)");
			Tc3Helper.WriteDebugLine($"DUT{_parms.DutId} EVRRSTCON: 0x{Tc3Helper.UintFromByteArray(_deviceData.InfoBuffer, Tc3Const.BUFFER_EVRRSTCON_OFFSET):X8}");
			Tc3Helper.WriteDebugLine($"DUT{_parms.DutId} EVRSTAT: 0x{Tc3Helper.UintFromByteArray(_deviceData.InfoBuffer, Tc3Const.BUFFER_EVRSTAT_OFFSET):X8}");
			Tc3Helper.WriteDebugLine($"DUT{_parms.DutId} EVRRSTSTAT: 0x{Tc3Helper.UintFromByteArray(_deviceData.InfoBuffer, Tc3Const.BUFFER_EVRRSTSTAT_OFFSET):X8}");
			Tc3Helper.WriteDebugLine($"DUT{_parms.DutId} PMSWSTAT: 0x{Tc3Helper.UintFromByteArray(_deviceData.InfoBuffer, Tc3Const.BUFFER_PMSWSTAT_OFFSET):X8}");
			Tc3Helper.WriteDebugLine($"DUT{_parms.DutId} SCU_RSTSTAT: 0x{Tc3Helper.UintFromByteArray(_deviceData.InfoBuffer, Tc3Const.BUFFER_SCU_RSTSTAT_OFFSET):X8} (exp: 0x10010000)");
			Tc3Helper.WriteDebugLine($"DUT{_parms.DutId} SCU_RSTCON: 0x{Tc3Helper.UintFromByteArray(_deviceData.InfoBuffer, Tc3Const.BUFFER_SCU_RSTCON_OFFSET):X8} (exp: 0x00000282)");
			Tc3Helper.WriteDebugLine($"DUT{_parms.DutId} SCU_STSTAT: 0x{Tc3Helper.UintFromByteArray(_deviceData.InfoBuffer, Tc3Const.BUFFER_SCU_STSTAT_OFFSET):X8}");
			Tc3Helper.WriteDebugLine($"DUT{_parms.DutId} HF_STATUS: 0x{Tc3Helper.UintFromByteArray(_deviceData.InfoBuffer, Tc3Const.BUFFER_HF_STATUS_OFFSET):X8}");
			Tc3Helper.WriteDebugLine($"DUT{_parms.DutId} HF_CONTROL: 0x{Tc3Helper.UintFromByteArray(_deviceData.InfoBuffer, Tc3Const.BUFFER_HF_CONTROL_OFFSET):X8}");
			Tc3Helper.WriteDebugLine($"DUT{_parms.DutId} HF_PROTECT: 0x{Tc3Helper.UintFromByteArray(_deviceData.InfoBuffer, Tc3Const.BUFFER_HF_PROTECT_OFFSET):X8}");
			regValue = Tc3Helper.UintFromByteArray(_deviceData.InfoBuffer, Tc3Const.BUFFER_HF_ERRSR_OFFSET);
			Tc3Helper.WriteDebugLine($"DUT{_parms.DutId} HF_ERRSR: 0x{regValue:X8}");
			// A nonzero flash error status or protection register is only logged at Info level;
			// none of these registers fails the device.
			if (regValue != 0)
			{
				Logger.Info($"DUT {_parms.DutId}: Unexpected error in Flash Error Status register! HF_ERRS={regValue:X8}.");
			}
			regValue = Tc3Helper.UintFromByteArray(_deviceData.InfoBuffer, Tc3Const.BUFFER_HF_PROCONPF_OFFSET);
			Tc3Helper.WriteDebugLine($"DUT{_parms.DutId} HF_PROCONPF: 0x{regValue:X8}");
			if (regValue != 0)
			{
				Logger.Info($"DUT {_parms.DutId}: Protection settings found in HF_PROCONPF ({regValue:X8}).");
			}
			regValue = Tc3Helper.UintFromByteArray(_deviceData.InfoBuffer, Tc3Const.BUFFER_HF_PROCONDF_OFFSET);
			Tc3Helper.WriteDebugLine($"DUT{_parms.DutId} HF_PROCONDF: 0x{regValue:X8}");
			if (regValue != 0)
			{
				Logger.Info($"DUT {_parms.DutId}: Protection settings found in HF_PROCONDF ({regValue:X8}).");
			}
			regValue = Tc3Helper.UintFromByteArray(_deviceData.InfoBuffer, Tc3Const.BUFFER_HF_PROCONTP_OFFSET);
			Tc3Helper.WriteDebugLine($"DUT{_parms.DutId} HF_PROCONTP: 0x{regValue:X8}");
			if (regValue != 0)
			{
				Logger.Info($"DUT {_parms.DutId}: Protection settings found in HF_PROCONTP ({regValue:X8}).");
			}
			Tc3Helper.WriteDebugLine($"DUT{_parms.DutId} HF_PROCONRAM: 0x{Tc3Helper.UintFromByteArray(_deviceData.InfoBuffer, Tc3Const.BUFFER_HF_PROCONRAM_OFFSET):X8}");
			Tc3Helper.WriteDebugLine($"DUT{_parms.DutId} HF_PROCONDBG: 0x{Tc3Helper.UintFromByteArray(_deviceData.InfoBuffer, Tc3Const.BUFFER_HF_PROCONDBG_OFFSET):X8}");
			Tc3Helper.WriteDebugLine($"DUT{_parms.DutId} HF_MARGIN: 0x{Tc3Helper.UintFromByteArray(_deviceData.InfoBuffer, Tc3Const.BUFFER_HF_MARGIN_OFFSET):X8}");
			regValue = Tc3Helper.UintFromByteArray(_deviceData.InfoBuffer, Tc3Const.BUFFER_HP_PROCONP00_OFFSET);
			Tc3Helper.WriteDebugLine($"DUT{_parms.DutId} HP_PROCONP00: 0x{regValue:X8}");
			if (regValue != 0)
			{
				Logger.Info($"DUT {_parms.DutId}: Protection settings found in HP_PROCONP00 ({regValue:X8}).");
			}
			regValue = Tc3Helper.UintFromByteArray(_deviceData.InfoBuffer, Tc3Const.BUFFER_HP_PROCONOTP00_OFFSET);
			Tc3Helper.WriteDebugLine($"DUT{_parms.DutId} HP_PROCONOTP00: 0x{regValue:X8}");
			if (regValue != 0)
			{
				Logger.Info($"DUT {_parms.DutId}: Protection settings found in HP_PROCONOTP00 ({regValue:X8}).");
			}
			regValue = Tc3Helper.UintFromByteArray(_deviceData.InfoBuffer, Tc3Const.BUFFER_HP_PROCONWOP00_OFFSET);
			Tc3Helper.WriteDebugLine($"DUT{_parms.DutId} HP_PROCONWOP00: 0x{regValue:X8}");
			if (regValue != 0)
			{
				Logger.Info($"DUT {_parms.DutId}: Protection settings found in HP_PROCONWOP00 ({regValue:X8}).");
			}
			uint expectedChipId;
			uint receivedChipId;
			// On the default path, a parms CHIPID of 0x12345641 and a device CHIPID of 0x12345678
			// both mask to 0x12345640, so they match even though their low six bits differ.
			if (RevisionIdSelect)
			{
				expectedChipId = ChipId;
				receivedChipId = _deviceData.ChipId;
			}
			else
			{
				expectedChipId = _parms.ChipId & 0xFFFFFFC0u;
				receivedChipId = _deviceData.ChipId & 0xFFFFFFC0u;
			}
			// MANID is compared before CHIPID, so when both differ only the MANID error is
			// reported; both failures use ChipIdFail.
			if (_deviceData.ManId != _parms.ManId)
			{
				throw new ViperException(ErrorCodes.ChipIdFail, $"DUT {_parms.DutId}: MANID mismatch. Expected 0x{_parms.ManId:X8} Actual 0x{_deviceData.ManId:X8}.");
			}
			if (receivedChipId != expectedChipId)
			{
				// The message shows the expected value as it was compared (masked when revision
				// checking is off) but the full, unmasked CHIPID read from the device.
				throw new ViperException(ErrorCodes.ChipIdFail, $"DUT {_parms.DutId}: CHIPID mismatch. Expected 0x{expectedChipId:X8} Actual 0x{_deviceData.ChipId:X8}.");
			}
		}

		/// <summary>
		/// Adds nothing to errors and always returns false; Test does the same, and the data and
		/// string members below return null.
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
	}
}
