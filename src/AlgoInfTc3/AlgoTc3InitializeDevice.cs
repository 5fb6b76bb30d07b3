/*
 * Puts one DUT into programming mode through the Aurix DAP design and fills the shared device info
 * buffer that later operations read. Run resets the AlgoTc3Data, calls InitializeDevice with the
 * DAP frequency, and on a nonzero status throws BadDut, logging IOINFO first when the device
 * returned a nonzero value.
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
	public class AlgoTc3InitializeDevice : IRun, IOperation
	{
		private IAlgoFpgaApi _fpgaApi;

		private Tc3Parms _parms;

		private AlgoTc3Data _deviceData;

		private bool _enabled = true;

		protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

		public bool Optional => false;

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

		public string Name => "Initialize Device";

		public bool ModifiesDevice => false;

		public bool RunSerial => false;

		public AlgoTc3InitializeDevice(IAlgoFpgaApi fpgaApi, Tc3Parms parms, AlgoTc3Data deviceData)
		{
			_fpgaApi = fpgaApi;
			_parms = parms;
			_deviceData = deviceData;
		}

		public void Run()
		{
			string lockMessage = "";
			uint ioinfo = 0u;
			_deviceData.Reset();
			// InitializeDevice writes IOINFO through the ref argument and the device info into
			// InfoBuffer; a return of 0 means success, and Run then returns without further
			// checks.
			uint result = _parms.AlgoDapDesignAurix.InitializeDevice(_parms.DapFrequency, ref ioinfo, _deviceData.InfoBuffer);
			if (result != 0)
			{
				if (ioinfo != 0)
				{
					// The lock text is added both to the IOINFO log line and to the exception
					// message. A status code that is not defined in Tc3StatusCode gets a null name
					// from Enum.GetName, which prints as empty, but its hex value is still shown.
					if ((ioinfo & Tc3Const.DAP_IOINFO_IF_LCK_MASK) != 0)
					{
						lockMessage += " DAP Interface Locked!";
					}
					Logger.Info($"DUT {_parms.DutId}: IOINFO=0x{ioinfo:X4}.{lockMessage}");
				}
				throw new ViperException(ErrorCodes.BadDut, $"DUT {_parms.DutId}:{lockMessage} Error entering programming mode. Error code {Enum.GetName(typeof(Tc3StatusCode), result)} (0x{result:X}).");
			}
		}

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
