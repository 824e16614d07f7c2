/*
 * An IRun step that powers the target down: Run calls VccPowerDown and then VioPowerDown on the
 * FPGA API. The two calls have no delay between them, and no result is read back. Enabled starts
 * true, Validate always returns true, and the remaining interface members return fixed values or
 * null.
 */
using System;
using System.Collections.ObjectModel;
using DataIO.Viper.DriverInterface.Driver;
using DataIO.Logger;
using Newtonsoft.Json;

namespace EllaRo
{
    [Serializable]
    public class AlgoBriteroPsoc6PowerDown : IRun
    {
        private readonly AlgoPhy.IAlgoFpgaApi _api;
        private bool _enabled;

        /// <summary>
        /// Callers can set this, but nothing in this class reads it.
        /// </summary>
        public bool DeviceProgrammingSuccessful { get; set; }

        public AlgoBriteroPsoc6PowerDown(AlgoPhy.IAlgoFpgaApi api)
        {
            _api = api;
            _enabled = true;
        }

        /// <summary>
        /// Vcc is switched off before Vio; if you change this order, you change the order in which
        /// the device loses the two supplies.
        /// </summary>
        public void Run()
        {
            _api.VccPowerDown();
            _api.VioPowerDown();
        }

        public bool Validate(Collection<DriverValidationError> errors)
        {
            return true;
        }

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
            get { return "Power Down"; }
        }

        public bool ModifiesDevice
        {
            get { return false; }
        }

        public bool RunSerial
        {
            get { return false; }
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
