/*
 * Powers the target up as one runnable operation step. Run sets pin EX18 to false and asserts the
 * board reset. Only then does it apply the Vcc and Vio supplies, at the levels held in the two
 * settable properties, so a caller that wants other levels must set them before Run. The other
 * interface members return fixed values.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using AlgoBase;
using AlgoPhy;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;

namespace EllaRo
{
    [Serializable]
    public class AlgoBriteroPsoc6PowerUp : IRun, IOperation
    {
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        private readonly IAlgoFpgaApi _api;

        public float VccVoltage { get; set; }

        public float VioVoltage { get; set; }


        /// <summary>
        /// Both supply levels start at 2.5 and keep that value unless a caller overwrites the
        /// properties after construction.
        /// </summary>
        public AlgoBriteroPsoc6PowerUp(IAlgoFpgaApi api)
        {
            VccVoltage = 2.5f;
            VioVoltage = 2.5f;
            _api = api;

        }

        public void Run()
        {
            _api.SetPin("EX18", false);
            // Put the DUT into reset mode.
            Logger.Info("Dut MBReset");
            _api.MBControl(MBControlE.Reset, true);


            // The supplies come up only after reset is asserted, with Vcc first and then Vio.
            _api.VccPowerUp(VccVoltage); //Apply power
            _api.VioPowerUp(VioVoltage); //Apply power

        }

        /// <summary>
        /// Always reports success and never adds anything to errors.
        /// </summary>
        public bool Validate(Collection<DriverValidationError> errors)
        {
            return true;
        }

        public bool Optional => false;

        private bool _enabled = true;



        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public string Name
        {
            get { return "Power Up"; }
        }

        /// <summary>
        /// True because Run changes the device's reset and power state.
        /// </summary>
        public bool ModifiesDevice
        {
            get { return true; }
        }

        public bool RunSerial
        {
            get { return false; }
        }

        public virtual bool Test(Collection<DriverValidationError> errors)
        {
            return false;
        }

        // Not implemented
        public byte[] GetData(byte[] dat)
        {
            return null;
        }

        // Not implemented
        public byte[] PutData(byte[] dat)
        {
            return null;
        }

        // Not implemented
        public string Get(string msg)
        {
            return null;
        }

        // Not implemented
        public string Put(string cmd)
        {
            return null;
        }

    }
}
