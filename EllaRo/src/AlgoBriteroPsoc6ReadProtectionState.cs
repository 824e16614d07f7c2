using System;
using System.Collections.ObjectModel;
using System.Linq;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;

namespace EllaRo
{
    /// <summary>
    /// Class used to read the protection state of the device
    /// </summary>
    [Serializable]
    // ReSharper disable once InconsistentNaming
    public class AlgoBriteroPsoc6ReadProtectionState : IRun
    {
        #region IRun Members
        /// <summary>
        /// Used only to set up SWD and read one register before the protection state is read.
        /// </summary>
        private readonly AlgoPhy.IAlgoFpgaMB3 _api = null;
        private SwdBriteroPsoc6Parameters _params = default(SwdBriteroPsoc6Parameters);
        private AlgoBriteroPsoc6Commands _BriteroPsoc6Commands = default(AlgoBriteroPsoc6Commands);
        private AlgoBriteroPsoc6Data _BriteroPsoc6Data = default(AlgoBriteroPsoc6Data);

        /// <summary>
        /// This is the logger
        /// </summary>
        // ReSharper disable once MemberCanBePrivate.Global
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();


        /// <summary>
        /// Initializes a new instance of the <see cref="AlgoBriteroPsoc6ReadProtectionState"/> class.
        /// </summary>
        /// <param name="api">The API.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="BriteroPsoc6Data">The instance of Data Class.</param>
        /// <param name="BriteroPsoc6Commands">The instance of Commands Class.</param>
        public AlgoBriteroPsoc6ReadProtectionState([NotNull] AlgoPhy.IAlgoFpgaMB3 api, [NotNull] SwdBriteroPsoc6Parameters parameter, [NotNull] AlgoBriteroPsoc6Data BriteroPsoc6Data, [NotNull] AlgoBriteroPsoc6Commands BriteroPsoc6Commands)
        {
            _api = api;
            _params = parameter;
            _BriteroPsoc6Data = BriteroPsoc6Data;
            _BriteroPsoc6Commands = BriteroPsoc6Commands;
        }


        /// <summary>
        /// Runs the read protection state.
        /// </summary>
        public void Run()
        {
            // If ReadProtectionStage returns anything but ERROR_OK, that code is what gets split
            // apart and thrown below.
            BriteroPsoc6ErrorCode errorCode = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;

            // place-holder for protection state value when read from SFB1 : CYPHY_CY_SFB+0x6C : CYPHY_PC->SFB[1].RESPONSE = 1076627499
            uint BriteroPsoc6ProtectionStateValue = 0;

            // Read SWD IDCODE
            uint BriteroPsoc6SwdIdRegVal = 0x0;

            // SWD is set up and a first read is done before the protection state is read. The
            // value read is only logged and shown in the error message.
            _api.SWD_Setup(25000000, true, true);
            _api.SwdRead32(0xA5u, ref BriteroPsoc6SwdIdRegVal);

            // Read SWD Id
            Logger.Info(" SWD ID 0x{0:X8}", BriteroPsoc6SwdIdRegVal);

            // Read Protection State
            errorCode = _BriteroPsoc6Commands.ReadProtectionStage(_params, out BriteroPsoc6ProtectionStateValue);
            // The register address printed here is the one ReadProtectionStage reads.
            Console.WriteLine(" DUT:{0} - Protection State: Register 0x{1:X8} - Value 0x{2:X8}", _params.DutId, AlgoBriteroPsoc6Constants.CPUSS_PROTECTION, BriteroPsoc6ProtectionStateValue);

            if (errorCode == BriteroPsoc6ErrorCode.ERROR_OK)
            {
                // The state string is set only when the read succeeds. On a failed read,
                // BriteroPsoc6ChipProtectionState keeps whatever it held before.
                switch(BriteroPsoc6ProtectionStateValue)
                {
                    // Any value outside the known states is stored as OUTOFBOUND, and it then
                    // fails the SECURE check below.
                    case (uint)BriteroPsoc6ProtectionState.UNKNOWN:
                        _BriteroPsoc6Data.BriteroPsoc6ChipProtectionState = "UNKNOWN";
                        break;

                    case (uint)BriteroPsoc6ProtectionState.VIRGIN:
                        _BriteroPsoc6Data.BriteroPsoc6ChipProtectionState = "VIRGIN";
                        break;

                    case (uint)BriteroPsoc6ProtectionState.NORMAL:
                        _BriteroPsoc6Data.BriteroPsoc6ChipProtectionState = "NORMAL";
                        break;

                    case (uint)BriteroPsoc6ProtectionState.SECURE:
                        _BriteroPsoc6Data.BriteroPsoc6ChipProtectionState = "SECURE";
                        break;

                    case (uint)BriteroPsoc6ProtectionState.DEAD:
                        _BriteroPsoc6Data.BriteroPsoc6ChipProtectionState = "DEAD";
                        break;

                    default:
                        _BriteroPsoc6Data.BriteroPsoc6ChipProtectionState = "OUTOFBOUND";
                        break;
                }
                // The device must be in SECURE mode
                if (BriteroPsoc6ProtectionStateValue != (uint)BriteroPsoc6ProtectionState.SECURE)
                    errorCode = BriteroPsoc6ErrorCode.ERROR_CPU_NOT_IN_SECURE_STATE;
                else
                    errorCode = BriteroPsoc6ErrorCode.ERROR_OK;
            }

            // A failed read and a readable but non-SECURE state both end here, so Run always
            // throws unless the chip reports SECURE.
            if (errorCode != BriteroPsoc6ErrorCode.ERROR_OK)
            {
                // Parse the Error code
                uint sysCallErr = (uint)errorCode & AlgoBriteroPsoc6Data.MASK_TOP_LEVEL_RC; // Bit 26 to 30 for Sys Call error code
                // Example: a code of 0x0C100005 splits into SysCall 0x0C000000, level-1
                // 0x00100000, level-2 0x00000000 and level-3 0x00000005. Each part keeps its bit
                // position and is cast back to the error enum for printing.
                uint appError = (uint)errorCode & AlgoBriteroPsoc6Data.MASK_LEVEL_2_RC;   // Bit 20 to 25 for App error code
                uint appError02 = (uint)errorCode & AlgoBriteroPsoc6Data.MASK_LEVEL_3_RC;   // Bit 11 to 19 for App error code
                uint appError03 = (uint)errorCode & AlgoBriteroPsoc6Data.MASK_LEVEL_4_RC;   // Bit 0 to 10 for App error code

                // The exception stops the sequence, so later steps never run on a chip that is not
                // SECURE.
                throw new ViperExceptions.ViperException(AlgoFoundation.ErrorCodes.AlgorithmError,
                    string.Format(" DUT{0} - Read Protection State: {1}. SysCall error: 0x{2:X8}, Application level-1 error: {3}, Application level-2 error: {4}, Application level-3 error: {5}, Application level-4 error: {6}",
                                 _params.DutId, BriteroPsoc6ProtectionStateValue,BriteroPsoc6SwdIdRegVal,
                                 (BriteroPsoc6ErrorCode)sysCallErr,
                                 (BriteroPsoc6ErrorCode)appError,
                                 (BriteroPsoc6ErrorCode)appError02,
                                 (BriteroPsoc6ErrorCode)appError03));
            }

        }

        /// <summary>
        /// Validates the specified errors.
        /// </summary>
        /// <param name="errors">The errors.</param>
        /// <returns>Always returns true.</returns>
        public bool Validate(Collection<DriverValidationError> errors)
        {
            // This step has no settings to check, so it never adds an error.
            return true;
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="AlgoBriteroPsoc6ReadProtectionState"/> is optional.
        /// </summary>
        /// <value><c>true</c> if optional; otherwise, <c>false</c>.</value>
        public bool Optional { get { return false; } }

        private bool _enabled = true;

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="AlgoBriteroPsoc6ReadProtectionState"/> is enabled.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        public bool Enabled { get { return _enabled; } set { _enabled = value; } }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get { return "Read Protection State"; } }

        /// <summary>
        /// Gets a value indicating whether [modifies device].
        /// </summary>
        /// <value><c>true</c> if [modifies device]; otherwise, <c>false</c>.</value>
        public bool ModifiesDevice { get { return false; } }

        /// <summary>
        /// Gets a value indicating whether [run serial].
        /// </summary>
        /// <value><c>true</c> if [run serial]; otherwise, <c>false</c>.</value>
        public bool RunSerial { get { return false; } }

        /// <summary>
        /// Always false, the same as the product-properties step.
        /// </summary>
        public virtual bool Test(Collection<DriverValidationError> errors)
        { return false; }

        #endregion

        #region IOperation Members

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <param name="dat">The dat.</param>
        /// <returns>Array of bytes</returns>
        public byte[] GetData(byte[] dat)
        {
            return null;
        }

        /// <summary>
        /// Puts the data.
        /// </summary>
        /// <param name="dat">The dat.</param>
        /// <returns>Array of bytes</returns>
        public byte[] PutData(byte[] dat)
        {
            return null;
        }

        /// <summary>
        /// Get the specified MSG.
        /// </summary>
        /// <param name="msg">The MSG.</param>
        /// <returns>string</returns>
        public string Get(string msg)
        {
            return null;
        }

        /// <summary>
        /// Serial command
        /// </summary>
        /// <param name="cmd"> The cmd.</param>
        /// <returns>string</returns>
        public string Put(string cmd)
        {
            return null;
        }

        #endregion
    }
}
