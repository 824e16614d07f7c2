/*
 * Programs main flash row by row, but only when JobProcess is
 * SecurityProvisioningAndDataProgrammingVerify or DataProgrammingVerify. BeginRange sets a
 * relative start offset. BeginWrite then calls ProgramFlash for each row at that offset plus 512
 * times the row index, using the SROM program-row code. The first failure ends the loop, the part
 * is put in an unusable state with the stored flash geometry, and a ViperException with
 * DUT_PROGRAM_FAILURE is thrown. That exception carries the SROM status and the four masked error
 * levels. For any other job mode BeginWrite returns without touching the device.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using AlgoFoundation;
using AlgoPhy;
using AlgoSwdDesignJwtPsoc6;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;
using Newtonsoft.Json;
using ViperExceptions;

namespace EllaRo
{  
    /// <summary>
    /// Programs main flash one 512-byte row at a time, but only for full or program-only jobs; in
    /// any other mode it does nothing.
    /// </summary>
    [Serializable]
    public class AlgoBriteroPsoc6MainFlashWrite : IConsumeDataV3
    {
        private readonly Stopwatch _timer;
        private SwdBriteroPsoc6Parameters _params;
        private AlgoBriteroPsoc6Commands _BriteroPsoc6Commands;
        private AlgoBriteroPsoc6Data _BriteroPsoc6Data;
        private AlgoPhy.IAlgoFpgaApi _api;
        /// <summary>
        /// Set by BeginRange and used by BeginWrite as the address of row 0; it is 0 until
        /// BeginRange runs.
        /// </summary>
        private uint _startOffset;

        /// <summary>
        /// Flash geometry used only when a row fails, to put the part in an unusable state.
        /// </summary>
        private uint _MainFlashSize;
        private uint _MainFlashRowSize;
        private uint _WorkFlashSize;
        private uint _WorkFlashRowSize;
        private uint _MainFlashRowsPerSector;

        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

       
        private bool _enabled = true;

        /// <summary>
        /// Set from writePageSize in the constructor.
        /// </summary>
        public Int64 SliceSize { get; set; }

        public AlgoBriteroPsoc6MainFlashWrite(AlgoPhy.IAlgoFpgaApi api, SwdBriteroPsoc6Parameters parameters, AlgoBriteroPsoc6Data BriteroPsoc6Data, Int64 writePageSize, uint MainFlashSize, uint MainFlashRowSize, uint MainFlashRowsPerSector, uint WorkFlashSize, uint WorkFlashRowSize, AlgoBriteroPsoc6Commands BriteroPsoc6Commands)
        {
            _params = parameters;
            _BriteroPsoc6Data = BriteroPsoc6Data;
            _api = api;
            _timer = new Stopwatch();
            SliceSize = writePageSize;

            _BriteroPsoc6Commands = BriteroPsoc6Commands;

            _MainFlashSize = MainFlashSize;
            _MainFlashRowSize = MainFlashRowSize;
            _WorkFlashSize = WorkFlashSize;
            _WorkFlashRowSize = WorkFlashRowSize;
            _MainFlashRowsPerSector = MainFlashRowsPerSector;
        }

        public bool Optional
        {
            get { return true; }
        }

        public Boolean Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public string Name
        {
            get { return "Program"; }
        }

        /// <summary>
        /// True, unlike the verify step, because this step writes flash.
        /// </summary>
        public bool ModifiesDevice
        {
            get { return true; }
        }

        public bool RunSerial
        {
            get { return false; }
        }

        public void BeginWrite(IMultiSlice slice)
        {
            // Only these two job modes program the part; any other mode skips the whole body and
            // raises no error.
            if (_params.JobProcess == (int)EllaRo.JobProgVerifyProcessBriteroPsoc6.SecurityProvisioningAndDataProgrammingVerify || _params.JobProcess == (int)EllaRo.JobProgVerifyProcessBriteroPsoc6.DataProgrammingVerify)
            {
                // Starting at ERROR_OK lets a slice with NumberOfSlices of 0 succeed with no
                // ProgramFlash call.
                BriteroPsoc6ErrorCode result = BriteroPsoc6ErrorCode.ERROR_OK;
                uint startAddress = _startOffset;
                uint length = (uint)slice.Length;
                uint sysCallStatus = 0;

                // With _startOffset 0 and three rows, the rows are programmed at 0, 512 and 1024.
                for (uint r = 0; r < slice.NumberOfSlices; r++)
                {
                    // Passes the row index r so ProgramFlash can find the row's data in
                    // slice.Data, with the SROM program-row code.
                    result = _BriteroPsoc6Commands.ProgramFlash(_params, _BriteroPsoc6Data, startAddress + (512 * r), r, slice.Data,
                        AlgoBriteroPsoc6Constants.MXS40_SROMAPI_PROGRAMROW_CODE, out sysCallStatus);
                 
                    if (result != BriteroPsoc6ErrorCode.ERROR_OK)
                    {
                        // Stops at the first failed row and keeps that row's sysCallStatus for the
                        // report.
                        break;
                    }
                }

                if (result != BriteroPsoc6ErrorCode.ERROR_OK)
                {
                    // Splits the error word with the four level masks and casts each part back to
                    // BriteroPsoc6ErrorCode for the message.
                    var errorCode = (uint)result & AlgoBriteroPsoc6Data.MASK_TOP_LEVEL_RC;
                    var family = (uint)result & AlgoBriteroPsoc6Data.MASK_LEVEL_2_RC;
                    var operationCode = (uint)result & AlgoBriteroPsoc6Data.MASK_LEVEL_3_RC;
                    var errorCode1 = (uint)result & AlgoBriteroPsoc6Data.MASK_LEVEL_4_RC;

   

                    // Called before the throw so a part left half-programmed is marked unusable
                    // even though the job fails.
                    _BriteroPsoc6Commands.PutModuleInUnusableState(_params, _BriteroPsoc6Data, _MainFlashSize, _MainFlashRowSize, _MainFlashRowsPerSector, _WorkFlashSize, _WorkFlashRowSize);

                    // Unlike the verify message, this one leaves out the row index but reports
                    // sysCallStatus from the failing ProgramFlash call.
                    throw new ViperExceptions.ViperException(
                        ErrorCodes.DUT_PROGRAM_FAILURE,
                        string.Format(
                            " DUT{0} - Program Main Flash. SysCall error: 0x{1:X8}, Application level-1 error: {2}, Application level-2 error: {3}, Application level-3 error: {4}, Application level-4 error: {5}",
                            _params.DutId, sysCallStatus, (BriteroPsoc6ErrorCode)(errorCode), (BriteroPsoc6ErrorCode)(family), (BriteroPsoc6ErrorCode)(operationCode), (BriteroPsoc6ErrorCode)(errorCode1)));
                }
            }
        }

        /// <summary>
        /// Nothing to finish per slice; all programming happens in BeginWrite.
        /// </summary>
        public void EndWrite(IMultiSlice slice)
        {

        }

        public void BeginRange(IMemoryRegion region, long startSliceIndex)
        {
            // A relative offset with no flash base, matching the verify step.
            _startOffset = (uint)(startSliceIndex * region.SliceSizeBytes);
        }

        public void EndRange(int[] rangeCrcs)
        {
        }

        public void EndRange()
        {
        }

        /// <summary>
        /// Returns false without adding any entry to errors.
        /// </summary>
        public bool Validate(Collection<DriverValidationError> errors)
        {
            return false;
        }

        /// <summary>
        /// Always returns false and adds nothing to errors.
        /// </summary>
        public virtual bool Test(Collection<DriverValidationError> errors)
        {
            return false;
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
