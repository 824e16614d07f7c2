using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using AlgoFoundation;
using AlgoPhy;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;

namespace EllaRo
{
    /// <summary>
    /// This is the class for writing Work Flash.
    /// Work Flash is a certain amount of rows (SMIF_WORKFLASH_SIZE/SMIF_WORKFLASH_ROW_SIZE) for writing whatever data the user wants.
    /// The algo works perfectly fine if the user wishes not to write any data to the Work Flash.
    /// </summary>
    [Serializable]
    public class AlgoBriteroPsoc6WorkFlashWrite : IConsumeDataV3, ISliceOperationV3
    {
        /// <summary> The Logger Instance. </summary>
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();
        private readonly Stopwatch _timer;

        private SwdBriteroPsoc6Parameters _params;

        /// <summary> Gets or sets the size of the slice. </summary>
        /// <value> The size of the slice. </value>
        public long SliceSize { get; set; }
        private AlgoBriteroPsoc6Commands _BriteroPsoc6Commands;
        private AlgoBriteroPsoc6Data _BriteroPsoc6Data;
        private IAlgoFpgaApi _api;
        private uint _startOffset;
        private uint _MainFlashSize;
        private uint _MainFlashRowSize;
        private uint _WorkFlashSize;
        private uint _WorkFlashRowSize;
        private uint _MainFlashRowsPerSector;

        public AlgoBriteroPsoc6WorkFlashWrite(IAlgoFpgaApi api,
            SwdBriteroPsoc6Parameters parameters,
            AlgoBriteroPsoc6Data BriteroPsoc6Data,
            long writePageSize,
            uint MainFlashSize,
            uint MainFlashRowSize,
            uint MainFlashRowsPerSector,
            uint WorkFlashSize,
            uint WorkFlashRowSize,
            AlgoBriteroPsoc6Commands BriteroPsoc6Commands)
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

        /// <summary>
        /// Gets a value indicating whether this object is optional.
        /// </summary>
        /// <remarks>Optional Steps will get executed if they are Enabled, but if they generate any issues (even if started by the "Run Enabled" command) the end result will not cause a Fail.</remarks>
        /// <value><c>true</c> if optional; otherwise, <c>false</c>.</value>
        public bool Optional => true;

        /// <summary> Gets or sets a value indicating whether this object is enabled.</summary>
        /// <value> True if enabled, false if not. </value>
        bool _enabled = true;
        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        /// <summary>
        /// Gets the name of this instance.
        /// </summary>
        /// <value>The name.</value>
        public string Name => "Program";

        public bool ModifiesDevice => true;
        public bool RunSerial => false;

        /// <summary> Begin write to this slice. </summary>
        /// <param name="slice"> The slice to write. </param>
        public void BeginWrite(IMultiSlice slice)
        {
            // Programming happens only for job processes 0 and 4; any other job leaves BeginWrite
            // doing nothing and the step still succeeds.
            if (_params.JobProcess == (int)EllaRo.JobProgVerifyProcessBriteroPsoc6.DataProgrammingVerify || _params.JobProcess == (int)EllaRo.JobProgVerifyProcessBriteroPsoc6.SecurityProvisioningAndDataProgrammingVerify)
            {
                BriteroPsoc6ErrorCode rc = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;
                uint sliceOffset = _startOffset;
                uint length = (uint)slice.Length;
                uint logAddr = 0;
                uint rowNo = 0;
                // Each pass programs one 512-byte row at start + 512 times the row index, passing
                // the whole slice buffer and the row index to ProgramFlash.
                for (rowNo = 0; rowNo < slice.NumberOfSlices; rowNo++)
                {
                    // logAddr is filled by ProgramFlash and is printed as the SysCall value if the
                    // row fails.
                    rc = _BriteroPsoc6Commands.ProgramFlash(_params, _BriteroPsoc6Data, sliceOffset + 512 * rowNo,
                        rowNo,
                        slice.Data, AlgoBriteroPsoc6Constants.MXS40_SROMAPI_WRITEROW_CODE, out logAddr);

                    // Stops at the first failing row so rowNo names that row in the error.
                    if (rc != BriteroPsoc6ErrorCode.ERROR_OK)
                        break;
                }

                // Zero rows or every row written turns ERROR_UNKNOWN into success, so an empty
                // Work Flash image passes.
                if (rowNo >= slice.NumberOfSlices)
                    rc = BriteroPsoc6ErrorCode.ERROR_OK;
                if (rc != BriteroPsoc6ErrorCode.ERROR_OK)
                {
                    // Same four-field split of the result code as the verify steps: bits 26-30,
                    // 20-25, 11-19 and 0-10.
                    uint rc_level_0 =
                        ((uint)rc & AlgoBriteroPsoc6Data.MASK_TOP_LEVEL_RC);
                    uint rc_level_1 =
                        ((uint)rc & AlgoBriteroPsoc6Data.MASK_LEVEL_2_RC);
                    uint rc_level_2 =
                        ((uint)rc & AlgoBriteroPsoc6Data.MASK_LEVEL_3_RC);
                    uint rc_level_3 =
                        ((uint)rc & AlgoBriteroPsoc6Data.MASK_LEVEL_4_RC);

                    // A failed write always marks the part unusable before throwing, since this
                    // branch is reached only inside the job 0/4 block.
                    _BriteroPsoc6Commands.PutModuleInUnusableState(_params, _BriteroPsoc6Data, _MainFlashSize, _MainFlashRowSize,
                        _MainFlashRowsPerSector, _WorkFlashSize, _WorkFlashRowSize);
                    throw new ViperException(ErrorCodes.FlashAlgoProgramError,
                        $" DUT{_params.DutId} - Program WFlash at Row #: {rowNo}. SysCall error: 0x{logAddr:X8}, Application level-1 error: {(BriteroPsoc6ErrorCode)rc_level_0}, Application level-2 error: {(BriteroPsoc6ErrorCode)rc_level_1}, Application level-3 error: {(BriteroPsoc6ErrorCode)rc_level_2}, Application level-4 error: {(BriteroPsoc6ErrorCode)rc_level_3}");

                }
            }

        }

        /// <summary> End write to this slice. </summary>
        /// <param name="slice"> The slice to write. </param>
        public void EndWrite(IMultiSlice slice)
        {

        }

        /// <summary> Begin processing a range of slices. This method is called before any read or write method.  </summary>
        /// <param name="region">          The region. </param>
        /// <param name="startSliceIndex"> Index of the start slice. </param>
        public void BeginRange(IMemoryRegion region, long startSliceIndex)
        {
            // Work flash address of the first slice in the range, for example index 2 with
            // 512-byte slices gives 0x14000400.
            _startOffset = (uint)(_params.WorkFlashStartAddress + startSliceIndex * region.SliceSizeBytes);
        }

        /// <summary> Perform actions after the completion of a range of slices. This method is called after any read or write method.  </summary>
        /// <param name="rangeCrcs"> crcs for the range. </param>
        public void EndRange(int[] rangeCrcs)
        {

        }

        /// <summary> Perform actions after the completion of a range of slices. This method is called after any read or write method.  </summary>
        public void EndRange()
        {
        }

        /// <summary> Validate this instance. </summary>
        /// <param name="errors"> The errors. </param>
        /// <returns> true if it succeeds, false if it fails. </returns>
        public bool Validate(Collection<DriverValidationError> errors)
        { return false; }

        /// <summary> Executes the test action. </summary>
        /// <param name="errors"> [out] The errors. </param>
        /// <returns> true if it succeeds, false if it fails. </returns>
        public virtual bool Test(Collection<DriverValidationError> errors)
        {
            return false;
        }

        #region IConsumeData Members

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
