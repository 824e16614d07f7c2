/*
 * Loads the MicroBlaze program and confirms it is running before other steps use it. Run loads the
 * byte code named in the parameters, then performs a two-stage handshake through MB memory. The
 * handshake polls a status word for a first pattern, writes a command word, and polls again for a
 * second pattern, throwing if either pattern never appears. Afterwards Run clears the command word
 * and reads the status word once more.
 */
using System;
using System.Collections.ObjectModel;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;
using AlgoBase;
using ViperExceptions;
using AlgoFoundation;
using AlgoPhy;

namespace EllaRo 
{
    [Serializable]
    public class AlgoBriteroPsoc6SetupMb : IRun, IOperation
    {
        private readonly IAlgoFpgaApi _api;
        private SwdBriteroPsoc6Parameters _params;

        private bool _enabled = true;

        public AlgoBriteroPsoc6SetupMb(IAlgoFpgaApi api, SwdBriteroPsoc6Parameters parameter) 
        {
            _api = api;

            _params = parameter;
        }

        //---------------------------------------------------------------------------------
        public void Run() 
        {
            // Must come before the handshake, which checks for values that only the running byte
            // code returns.
            MicroBlazeHandler.LoadByteCode(_params.AlgoSwdDesignJwtPsoc6, _api);

            HandshakeWithMbCodeAtStartup();

            _api.MBWriteMemory(0x0, 0x2FF8); //reset all error-codes in MB-Code

            //check small HW response from MB
            _api.MBReadMemory(0x2FFC, false);
        }
          
        //---------------------------------------------------------------------------------      
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        //---------------------------------------------------------------------------------
        public bool Validate(Collection<DriverValidationError> errors)
        {
            return false; // by asyn MB we want to run serial!!!
        }

        //---------------------------------------------------------------------------------
        public bool Optional { get { return false; } }
        public bool Enabled { get { return _enabled; } set { _enabled = value; } }
        public string Name { get { return "Micro Blaze Setup"; } }
        public bool ModifiesDevice { get { return false; } }
        public bool RunSerial { get { return false; } }

        //---------------------------------------------------------------------------------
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
        /// The version word at 0x2FEC is read only for logging; its value is never checked.
        /// </summary>
        private void HandshakeWithMbCodeAtStartup()
        {

            Logger.Info(" SWD --- Init ByteCode Done.");

            UInt32 uiData = _api.MBReadMemory(0x2FEC, false);
            Logger.Info(" SWD --- Version from SWD c-code: {0:X8}", uiData);

            // Up to ten reads with no wait between them. The loop exits early on the expected
            // pattern, and the check after it catches the case where all ten reads missed.
            for (int i = 0; i < 10; i++) 
            {
                uiData = _api.MBReadMemory(0x2FFC, false);
                Logger.Info(" SWD --- Check if ByteCode is running 1st HS: {0:X8}", uiData);
                if (uiData == 0x120055AA) {
                    break;
                }
            }
            
            if (uiData != 0x120055AA) 
            {
                throw new ViperException(ErrorCodes.TestExecutionFailed, " MB - ByteCode did not start up. ");
            }

            // The second pattern is expected only after 0xF is written to 0x2FF8. Run later writes
            // 0 to the same address.
            _api.MBWriteMemory(0xF, 0x2FF8);
            for (int i = 0; i <10; i++) 
            {
                uiData = _api.MBReadMemory(0x2FFC, false);
                Logger.Info(" SWD --- Check if ByteCode is running 2nd HS: {0:X8}", uiData);
                if (uiData == 0x6700AA55) {
                    break;
                }
            }
            if (uiData != 0x6700AA55) 
            {
                throw new ViperException(ErrorCodes.TestExecutionFailed, " MB - ByteCode did not react to first initial handshake. ");
            }
        }

    }
}
