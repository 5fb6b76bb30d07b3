/*
 * Powers the target down as a non-optional IRun step. It drives EX1 low, waits 1 ms, sets the
 * MB_PRIVED control, then switches off the I/O supply before the core supply and waits 10 ms. Only
 * Run does work; the validation, test and data-exchange members return false or null.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using AlgoFoundation;
using AlgoPhy;
using AlgoUtilities;
using DataIO.Viper.DriverBase;
using DataIO.Viper.DriverInterface.ControlPanel;
using DataIO.Viper.DriverInterface.Driver;
using DataIO.Logger;
using ViperExceptions;

namespace AlgoInfTc3
{
	[Serializable()]
	public class AlgoTc3PowerDownOperation : IRun
	{

		#region Definitions

		private IAlgoFpgaApi _fpgaApi;
		private bool _enabled = true;

		#endregion
		#region constructor
		public AlgoTc3PowerDownOperation(IAlgoFpgaApi fpgaApi)
		{
			_fpgaApi = fpgaApi;
		}
		#endregion
		#region IOperation Members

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
			get { return "MCU Power Down"; }
		}

		public bool ModifiesDevice
		{
			get { return false; }
		}

		#endregion

		#region IRun Members

		public bool RunSerial
		{
			get
			{
				return false;
			}
		}

		public void Run()
		{

			// first using the TJA need to get the EX lines to the correct starting point
			// EX1 = percentage of VDD on VDD pwr pin
			_fpgaApi.SetPin(TargetConnections.EX1, false);
			Thread.Sleep(1);
			_fpgaApi.MBControl(MBControlE.MB_PRIVED, true);
			// Supplies go off in the reverse order of the power-up operation: I/O supply first,
			// core supply second.
			_fpgaApi.VioPowerDown();
			_fpgaApi.VccPowerDown();
			// Waits 10 ms after the core supply is cut before Run returns to the caller.
			Thread.Sleep(10);
		}

		/// <summary>
		/// Always reports false without adding any entries to errors.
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

		#region IRun Members unused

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
		#endregion
	}
}
