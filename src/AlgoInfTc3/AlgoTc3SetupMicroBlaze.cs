/*
 * Prepares MicroBlaze support as an IRun step. Run loads byte code through the FPGA API using the
 * design object held in Tc3Parms, then has that same object perform its startup handshake. The
 * step cannot be disabled or skipped, and its validation and data members do no work.
 */
using System;
using System.Collections.ObjectModel;
using AlgoBase;
using AlgoPhy;
using DataIO.Logger;
using DataIO.Viper.DriverBase;
using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;

namespace AlgoInfTc3
{
    [Serializable()]
    public class AlgoTc3SetupMicroBlaze : IRun
    {
        #region Definitions
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        /// <summary>
        /// Run reads AlgoDapDesignAurix from these parameters, which the Tc3Parms constructor
        /// leaves null, so it must be assigned before Run.
        /// </summary>
        private Tc3Parms _parms;
        private readonly IAlgoFpgaApi _fpgaApi;
        private bool _enabled = true;
        #endregion

        #region Constructors

        public AlgoTc3SetupMicroBlaze(IAlgoFpgaApi fpgaApi, Tc3Parms parms)
        {
            _fpgaApi = fpgaApi;
            _parms = parms;
        }

        #endregion

        #region IOperation Members

        public bool Optional { get { return false; } }
        /// <summary>
        /// The setter discards the value, so Enabled stays true whatever a caller assigns.
        /// </summary>
        public bool Enabled { get { return _enabled; } set { } } // this operation must be always enabled.
        public string Name { get { return "Setup MicroBlaze support"; } }
        public bool ModifiesDevice { get { return false; } }

        #endregion

        #region IRun Members
        public void Run()
        {
            MicroBlazeHandler.LoadByteCode(_parms.AlgoDapDesignAurix, _fpgaApi);
            // The handshake comes only after the byte code has been loaded through the same design
            // object.
            _parms.AlgoDapDesignAurix.HandshakeWithMbCodeAtStartup();
        }

        #endregion

        #region IOperation Member

        public bool Validate(Collection<DriverValidationError> errors)
        {
            return false;
        }

        public bool Test(Collection<DriverValidationError> errors)
        {
            return false;
        }
        #endregion

        #region IRun Member - unused
        public string Put(string cmd)
        {
            return null;
        }

        public string Get(string msg)
        {
            return null;
        }

        /// <summary>
        /// Unlike Put and Get, the data members return an empty array rather than null.
        /// </summary>
        public byte[] PutData(byte[] data)
        {
            return new byte[0];
        }

        public byte[] GetData(byte[] data)
        {
            return new byte[0];
        }

        public bool RunSerial { get { return false; } }
        #endregion
    }
}
