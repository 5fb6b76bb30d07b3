/*
 * Powers the target up as a non-optional IRun step. It sets MB_PRIVED and drives EX1, EX10, EX11,
 * EX17 and EX9 to fixed levels, then applies the core supply at VddVoltage and the I/O supply at
 * VioVoltage. The two voltages are public and default to 1.25 and 3.30, so a caller can change
 * them between construction and Run.
 */
using System;
using System.Collections.ObjectModel;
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
	public class AlgoTc3PowerUpOperation : IRun
	{

		#region Definitions
		protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

		/// <summary>
		/// This value is passed to VccPowerUp; set it before Run to get a different core level.
		/// </summary>
		public float VddVoltage { get; set; }
		public float VioVoltage { get; set; }
		private IAlgoFpgaApi _fpgaApi;
		private bool _enabled = true;
		#endregion
		#region constructor
		public AlgoTc3PowerUpOperation(IAlgoFpgaApi fpgaApi)
		{
			_fpgaApi = fpgaApi;
			VddVoltage = 1.25f;
			VioVoltage = 3.30f;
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
			get { return "MCU Power Up"; }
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
			_fpgaApi.MBControl(MBControlE.MB_PRIVED, true);
			_fpgaApi.SetPin(TargetConnections.EX1, false);	// By default pins are 0

			// All pin levels are set before either supply is switched on.
			_fpgaApi.SetPin(TargetConnections.EX10, true);
			_fpgaApi.SetPin(TargetConnections.EX11, true);
			_fpgaApi.SetPin(TargetConnections.EX17, false);
			_fpgaApi.SetPin(TargetConnections.EX9, false);

			// first using the TJA need to get the EX lines to the correct starting point
			_fpgaApi.VccPowerUp(VddVoltage);
			_fpgaApi.VioPowerUp(VioVoltage);
		}

		public bool Validate(Collection<DriverValidationError> errors)
		{
			return false;
		}

		/// <summary>
		/// Virtual, so a subclass can supply a real test; here it always returns false.
		/// </summary>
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
