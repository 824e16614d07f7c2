/*
 * Compares main flash with the image row by row. BeginRange fixes a start offset from the slice
 * index and slice size. BeginWrite then copies each 512-byte row of slice.Data into a scratch
 * buffer and passes it to VerifyFlash at that offset plus 512 times the row index. The first
 * failing row ends the loop, and its error word is split by the four level masks. A programming
 * job also has the part disabled through PutModuleInUnusableState before a ViperException is
 * thrown. BeginRange must run before BeginWrite, since _startOffset is 0 until then.
 */
using System;
using System.Collections.ObjectModel;
using AlgoFoundation;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;
using Newtonsoft.Json;
using ViperExceptions;


namespace EllaRo
{
    /// <summary>
    /// Checks main flash against the image one 512-byte row at a time, and puts the module in an
    /// unusable state on a mismatch when the job also programmed it.
    /// </summary>
    [Serializable]
    public class AlgoBriteroPsoc6MainFlashVerify : IConsumeDataV3
    {
        private SwdBriteroPsoc6Parameters _params;
        private AlgoBriteroPsoc6Commands _BriteroPsoc6Commands;
        private AlgoBriteroPsoc6Data _BriteroPsoc6Data; 
        private Int64 _pageSize;
        /// <summary>
        /// Set by BeginRange and read by BeginWrite as the address of row 0; stays 0 if BeginRange
        /// has not run.
        /// </summary>
        private uint _startOffset;
        private AlgoPhy.IAlgoFpgaApi _api;

        /// <summary>
        /// Main and work flash geometry, held only to be passed on to PutModuleInUnusableState when
        /// a programming job fails verification.
        /// </summary>
        private uint _MainFlashSize;
        private uint _MainFlashRowSize;
        private uint _WorkFlashSize;
        private uint _WorkFlashRowSize;
        private uint _MainFlashRowsPerSector;


        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        private bool _enabled = true;

        /// <summary>
        /// writePageSize becomes SliceSize, and the five size values are stored only for the
        /// failure path.
        /// </summary>
        public AlgoBriteroPsoc6MainFlashVerify(AlgoPhy.IAlgoFpgaApi api, SwdBriteroPsoc6Parameters parameters, AlgoBriteroPsoc6Data BriteroPsoc6Data, Int64 writePageSize, uint MainFlashSize, uint MainFlashRowSize, uint MainFlashRowsPerSector, uint WorkFlashSize, uint WorkFlashRowSize, AlgoBriteroPsoc6Commands BriteroPsoc6Commands)
        {
            _params = parameters;
            _BriteroPsoc6Data = BriteroPsoc6Data;
            _api = api;
            SliceSize = writePageSize;

            _BriteroPsoc6Commands = BriteroPsoc6Commands;

            _MainFlashSize = MainFlashSize;
            _MainFlashRowSize = MainFlashRowSize;
            _WorkFlashSize = WorkFlashSize;
            _WorkFlashRowSize = WorkFlashRowSize;
            _MainFlashRowsPerSector = MainFlashRowsPerSector;

        }

        public string Name
        {
            get { return "Verify"; }
        }

        public bool ModifiesDevice
        {
            get { return false; }
        }

        public Int64 SliceSize
        {
            get { return _pageSize; }
            set { _pageSize = value; }
        }
        public void BeginWrite(IMultiSlice slice)
        {
            // Starting at ERROR_OK means a slice with NumberOfSlices of 0 passes without any
            // VerifyFlash call and without an exception.
            BriteroPsoc6ErrorCode result = BriteroPsoc6ErrorCode.ERROR_OK;
            uint startAddress = _startOffset;
            uint length = (uint)slice.Length;
            AlgoBriteroPsoc6Helper briteroHelper = new AlgoBriteroPsoc6Helper();
            uint idx;
            // One row of data, reused for every row of the slice.
            byte[] verificationSlice = new byte[512];
            var sysCallStatus = 0u;

            for (idx = 0; idx < slice.NumberOfSlices; idx++)
            {
                // Assumes slice.Data holds at least NumberOfSlices times 512 bytes; a shorter
                // buffer makes Array.Copy throw.
                Array.Copy(slice.Data, (idx*512), verificationSlice, 0, 512);
                
                // Row idx is checked at startAddress plus 512 times idx; for example, with
                // _startOffset 0x1000, row 2 is checked at 0x1400.
                result = _BriteroPsoc6Commands.VerifyFlash(_params, startAddress + (512 * idx), verificationSlice);

                if (result != BriteroPsoc6ErrorCode.ERROR_OK)
                {
                    // idx is left at the failing row, so the exception message names that row.
                    break;
                }
                 
                // Clears the scratch row so no bytes from the previous row linger.
                Array.Clear(verificationSlice, 0, 512);
                
            }

            if (result != BriteroPsoc6ErrorCode.ERROR_OK)
            {

                // Each masked level is cast back to BriteroPsoc6ErrorCode, so the message shows an
                // enum name where one matches the value and the plain number otherwise.
                var errorCode = (uint)result & AlgoBriteroPsoc6Data.MASK_TOP_LEVEL_RC;
                var family = (uint)result & AlgoBriteroPsoc6Data.MASK_LEVEL_2_RC;
                var operationCode = (uint)result & AlgoBriteroPsoc6Data.MASK_LEVEL_3_RC;
                var errorCode1 = (uint)result & AlgoBriteroPsoc6Data.MASK_LEVEL_4_RC;

                // Only jobs that programmed the device get it disabled; verify-only jobs leave the
                // part as it was.
                if (_params.JobProcess == (int)EllaRo.JobProgVerifyProcessBriteroPsoc6.SecurityProvisioningAndDataProgrammingVerify || _params.JobProcess == (int)EllaRo.JobProgVerifyProcessBriteroPsoc6.DataProgrammingVerify)
                {
                    // Runs before the throw, so a programming job marks the part unusable even
                    // though the step then fails.
                    _BriteroPsoc6Commands.PutModuleInUnusableState(_params, _BriteroPsoc6Data, _MainFlashSize, _MainFlashRowSize, _MainFlashRowsPerSector, _WorkFlashSize, _WorkFlashRowSize);
                }

                // SysCall is always 0 here, since sysCallStatus is never set in this method.
                throw new ViperExceptions.ViperException(
                    ErrorCodes
                        .DUT_PROGRAM_VERIFICATION_FAILURE,
                    string.Format(
                        " DUT{0} - Verify Main Flash at Row #: {1}. SysCall error: 0x{2:X8}, Application level-1 error: {3}, Application level-2 error: {4}, Application level-3 error: {5}, Application level-4 error: {6}",
                        _params.DutId, idx, sysCallStatus,
                        (BriteroPsoc6ErrorCode)(errorCode), (BriteroPsoc6ErrorCode)(family), (BriteroPsoc6ErrorCode)(operationCode),
                        (BriteroPsoc6ErrorCode)(errorCode1)));
            }

        }

        /// <summary>
        /// Nothing is finished per slice; all the work happens in BeginWrite.
        /// </summary>
        public void EndWrite(IMultiSlice slice)
        {

        }


        public void BeginRange(IMemoryRegion region, long startSliceIndex)
        {
            // A relative offset with no flash base; VerifyFlash is given this value directly.
            _startOffset = (uint)(startSliceIndex * region.SliceSizeBytes);
        }

        public void EndRange(int[] rangeCrcs)
        {
        }

        public void EndRange()
        {
        }

        /// <summary>
        /// Always reports the step as valid and adds nothing to errors.
        /// </summary>
        public bool Validate(Collection<DriverValidationError> errors)
        {
            return true;
        }

        public bool Optional
        {
            get { return true; }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public bool RunSerial
        {
            get { return false; }
        }

        /// <summary>
        /// Always returns false and adds nothing to errors.
        /// </summary>
        public virtual bool Test(Collection<DriverValidationError> errors)
        {
            return false;
        }

        /// <summary>
        /// Stub that returns null whatever it is given; GetData, PutData, Get and Put all behave
        /// this way.
        /// </summary>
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
