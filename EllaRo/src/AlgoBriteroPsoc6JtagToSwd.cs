/*
 * Runs a mailbox exchange with the device through the FPGA API: two fixed words are written, then
 * a status word is polled until it reads zero or 1000 passes have gone by. Run calls
 * SwitchJtagToSwdForBriteroPSoC6 first and does one extra mailbox read only when the status came
 * back EASE_NONE. Any other status becomes a ViperException carrying the DUT id, so failure
 * reaches the caller as an exception, not a return value. The other IRun members return fixed
 * values or null.
 */
using System;
using System.Threading;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using AlgoFoundation;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;

namespace EllaRo
{
    [Serializable]
    public class AlgoBriteroPsoc6JtagToSwd : IRun
    {
        /// <summary>
        /// Every mailbox read and write goes through this; it is set once in the constructor.
        /// </summary>
        private readonly AlgoPhy.IAlgoFpgaApi _api;
        private bool _enabled = true;
        /// <summary>
        /// Only DutId is read from it, for the exception message.
        /// </summary>
        private SwdBriteroPsoc6Parameters _params;

        /// <summary>
        /// Shared by all instances of the class.
        /// </summary>
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        public AlgoBriteroPsoc6JtagToSwd(AlgoPhy.IAlgoFpgaApi api, SwdBriteroPsoc6Parameters parameter)
        {
            _api = api;
            _params = parameter;
        }

        public void Run()
        {
            var error = AlgoSwdDesignJwtPsoc6.AlgoSwdDesignJwtPsoc6.BriteroPsoc6SwdErrorCode.EASE_NONE;
            // Printed as the SysCall error field of the exception message.
            var confirmationFailed = 0u;

            error = SwitchJtagToSwdForBriteroPSoC6();

            // The value of this read is discarded.
            if(error == AlgoSwdDesignJwtPsoc6.AlgoSwdDesignJwtPsoc6.BriteroPsoc6SwdErrorCode.EASE_NONE)
            {
                _api.MBReadMemory(0x2FEC, true);
            }

            if (error != AlgoSwdDesignJwtPsoc6.AlgoSwdDesignJwtPsoc6.BriteroPsoc6SwdErrorCode.EASE_NONE)
            {   
                // The level-1 to level-3 fields are the fixed text "0"; only the level-4 field
                // carries the status code returned by the poll.
                throw new ViperExceptions.ViperException(ErrorCodes.DUT_COMMUNICATION_FAILURE, String.Format(" DUT{0} -  SWD init error from device. SysCall error: 0x{1:X8}, Application level-1 error: {2}, Application level-2 error: {3}, Application level-3 error: {4}, Application level-4 error: {5}", _params.DutId, confirmationFailed, "0", "0", "0", error));
            }
        }

        /// <summary>
        /// Returns false without adding anything to errors.
        /// </summary>
        public bool Validate(Collection<DriverValidationError> errors)
        {
            return false;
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
            get { return "JTAG to SWD initialization"; }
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

        /// <summary>
        /// Returns the status read on the last pass of the poll. The four other words read on each
        /// pass are used only in the log line. With 1 ms sleeps, giving up takes at least about one
        /// second plus the read time.
        /// </summary>
        public AlgoSwdDesignJwtPsoc6.AlgoSwdDesignJwtPsoc6.BriteroPsoc6SwdErrorCode SwitchJtagToSwdForBriteroPSoC6()
        {
           
            var result = AlgoSwdDesignJwtPsoc6.AlgoSwdDesignJwtPsoc6.BriteroPsoc6SwdErrorCode.EASE_NONE;
            var SysCallStatus = 0u;
            var ParamCAddress = 0u;
            var ParamDAddress = 0u;
            var ParamEAddress = 0u;

            // Both writes come before any status read, so the loop only sees status from after
            // this request.
            _api.MBWriteMemory(0x6BA02477, 0x2FD4);
            _api.MBWriteMemory(0x00000011, 0x2FF8);

            // Example: if the status word reads zero on the third pass, the loop breaks after two
            // 1 ms sleeps; if it never reads zero, the value from pass 1000 is returned.
            for (long r = 0; r < 1000; r++)
            {
                result = (AlgoSwdDesignJwtPsoc6.AlgoSwdDesignJwtPsoc6.BriteroPsoc6SwdErrorCode)_api.MBReadMemory(0x2FFC, false);
                SysCallStatus = _api.MBReadMemory(0x2FCC, false);
                ParamCAddress = _api.MBReadMemory(0x2FC8, false);
                ParamDAddress = _api.MBReadMemory(0x2FC4, false);
                ParamEAddress = _api.MBReadMemory(0x2f94, false);

                // This compares the raw value with zero, while the check after the loop compares
                // with EASE_NONE.
                if (result == 0)
                    break;

                Thread.Sleep(1);
            }

            // Both branches log at Info level; only the message text differs.
            if (result != AlgoSwdDesignJwtPsoc6.AlgoSwdDesignJwtPsoc6.BriteroPsoc6SwdErrorCode.EASE_NONE)
            {
                Logger.Info(" #### SWD Error Status on WriteIO: Status:0x{0:X}, C:0x{1:X}, D:0x{2:X}, E:0x{3:X}, ID:0x{4:X}",
                                  result, SysCallStatus, ParamCAddress, ParamDAddress, ParamEAddress);
            }
            else
            {
                Logger.Info(" #### Init SWD pass: Status:0x{0:X}, ParmC:0x{1:X}, ParmD:0x{2:X}, ParmE:0x{3:X}, ID:0x{4:X}",
                                  result, SysCallStatus, ParamCAddress, ParamDAddress, ParamEAddress);
            }
            return result;
        }

    }
}
