/*
 * Runs the flash erase as an operation that the driver framework can schedule. Run acts only for
 * the data-programming, provisioning-plus-programming and erase-only job processes, and returns
 * without doing anything for other jobs. It passes the flash geometry given at construction,
 * together with the shared data object, to the shared commands object. On any result other than
 * ERROR_OK, it puts the module in an unusable state through the same commands object, then throws
 * a ViperException whose text shows the system-call status and the error code split into its four
 * masked levels.
 */
using System;
using System.Collections.ObjectModel;
using AlgoPhy;
using DataIO.Viper.DriverInterface.Driver;
using DataIO.Logger;
using AlgoFoundation;
using ViperExceptions;

namespace EllaRo
{
    [Serializable]
    public class AlgoBriteroPsoc6EraseFlash : IRun, IOperation
    {
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();
        private readonly IAlgoFpgaApi _api;
        private SwdBriteroPsoc6Parameters _params;
        private AlgoBriteroPsoc6Commands _BriteroPsoc6Commands;
        private AlgoBriteroPsoc6Data _BriteroPsoc6Data;

        uint _MainFlashSize;
        uint _MainFlashRowSize;
        uint _WorkFlashSize;
        uint _WorkFlashRowSize;
        uint _MainFlashRowsPerSector;
        private bool _enabled = true;

        /// <summary>
        /// Only stores references and geometry; nothing reaches the device until Run.
        /// </summary>
        public AlgoBriteroPsoc6EraseFlash(IAlgoFpgaApi api, SwdBriteroPsoc6Parameters parameter, AlgoBriteroPsoc6Data BriteroPsoc6Data,
                                uint MainFlashSize, uint MainFlashRowSize, uint MainFlashRowsPerSector,
                                uint WorkFlashSize, uint WorkFlashRowSize, AlgoBriteroPsoc6Commands BriteroPsoc6Commands)
        {
            _api = api;
            _params = parameter;
            _BriteroPsoc6Data = BriteroPsoc6Data;
            _BriteroPsoc6Commands = BriteroPsoc6Commands;
            _MainFlashSize = MainFlashSize;
            _MainFlashRowSize = MainFlashRowSize;
            _WorkFlashSize = WorkFlashSize;
            _WorkFlashRowSize = WorkFlashRowSize;
            _MainFlashRowsPerSector = MainFlashRowsPerSector;
        }

        public void Run()
        {
            // Any other job process skips the erase entirely, with no error.
            if ( (_params.JobProcess == (int)EllaRo.JobProgVerifyProcessBriteroPsoc6.DataProgrammingVerify) ||
                 (_params.JobProcess == (int)EllaRo.JobProgVerifyProcessBriteroPsoc6.SecurityProvisioningAndDataProgrammingVerify) ||
                 (_params.JobProcess == (int)EllaRo.JobProgVerifyProcessBriteroPsoc6.EraseFlash))
            {
                BriteroPsoc6ErrorCode errorCode = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;
                uint debg = 0;

                // The argument 3 is passed on to EraseFlash as given. debg receives the
                // system-call status, which is shown in the error text. The drivers hand this
                // step the work flash row count, so the work flash size in bytes comes from the
                // parameters.
                errorCode = _BriteroPsoc6Commands.EraseFlash(_params, _BriteroPsoc6Data, 
                                                        3, 
                                                        _MainFlashSize, _MainFlashRowSize, _MainFlashRowsPerSector,
                                                        _params.WorkFlashSize, _WorkFlashRowSize,
                                                        out debg);

                if (errorCode != BriteroPsoc6ErrorCode.ERROR_OK)
                {
                    // Each level is the code ANDed with its mask and cast back to the enum for the
                    // message, so each printed level holds only that level's bits of the code.
                    uint level1 = (uint)errorCode & AlgoBriteroPsoc6Data.MASK_TOP_LEVEL_RC;
                    uint level2 = (uint)errorCode & AlgoBriteroPsoc6Data.MASK_LEVEL_2_RC;
                    uint level3 = (uint)errorCode & AlgoBriteroPsoc6Data.MASK_LEVEL_3_RC;
                    uint level4 = (uint)errorCode & AlgoBriteroPsoc6Data.MASK_LEVEL_4_RC;

                    // The unusable-state call runs before the throw, and its return value is not
                    // checked, so its own outcome does not change the exception raised here.
                    _BriteroPsoc6Commands.PutModuleInUnusableState(_params, _BriteroPsoc6Data, _MainFlashSize, 
                                                                _MainFlashRowSize, _MainFlashRowsPerSector, 
                                                                _WorkFlashSize, _WorkFlashRowSize);

                    throw new ViperException(ErrorCodes.DataIO, string.Format(
                        " DUT:{0} - Erase Flash. SysCall error: 0x{1:X8}, Application level-1 error: {2}, Application level-2 error: {3}, Application level-3 error: {4}, Application level-4 error: {5}",
                        _params.DutId, debg, (BriteroPsoc6ErrorCode)level1, (BriteroPsoc6ErrorCode)level2, (BriteroPsoc6ErrorCode)level3, (BriteroPsoc6ErrorCode)level4));
                }
            }
        }

        /// <summary>
        /// Validate and Test both return false and add nothing to the errors collection.
        /// </summary>
        public bool Validate(Collection<DriverValidationError> errors)
        {
            return false;
        }

        public bool Optional { get { return false; } }

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public string Name
        {
            get { return "Erase Flash"; }
        }

        /// <summary>
        /// Unlike the device-certificate step, this one reports that it modifies the device and
        /// does not ask to run serially.
        /// </summary>
        public bool ModifiesDevice
        {
            get { return true; }
        }

        public bool RunSerial
        {
            get { return false; }
        }

        public virtual bool Test(System.Collections.ObjectModel.Collection<DataIO.Viper.DriverInterface.Driver.DriverValidationError> errors)
        {
            return false;
        }

        // Methods to support contextual operations (don't make sense for Run operations).
        public byte[] GetData(byte[] dat) { return null; }
        public byte[] PutData(byte[] dat) { return null; }
        public string Get(string msg) { return null; }
        public string Put(string cmd) { return null; }

    }
}
