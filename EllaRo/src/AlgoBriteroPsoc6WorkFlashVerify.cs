using System;
using System.Collections.ObjectModel;
using AlgoFoundation;
using AlgoPhy;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;

namespace EllaRo
{
    /// <summary>
    /// This is the class for verifying Work Flash.
    /// Work Flash is a certain amount of rows (SMIF_WORKFLASH_SIZE/SMIF_WORKFLASH_ROW_SIZE) for writing whatever data the user wants.
    /// The algo works perfectly fine if the user wishes not to write any data to the Work Flash.
    /// </summary>
    [Serializable]
    public class AlgoBriteroPsoc6WorkFlashVerify : IConsumeDataV3, ISliceOperationV3
    {
        private readonly SwdBriteroPsoc6Parameters _params;
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();
        private AlgoBriteroPsoc6Commands _BriteroPsoc6Commands;
        private AlgoBriteroPsoc6Data _BriteroPsoc6Data;
        private long _pageSize;
        private uint _startOffset;
        private IAlgoFpgaApi _api;
        private uint
            _MainFlashSize;
        private uint _MainFlashRowSize;
        private uint _WorkFlashSize;
        private uint _WorkFlashRowSize;
        private uint _MainFlashRowsPerSector;

        /// <summary>
        /// Constructor
        /// </summary>
        public AlgoBriteroPsoc6WorkFlashVerify(
            IAlgoFpgaApi api,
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
            SliceSize = writePageSize;
            _BriteroPsoc6Commands = BriteroPsoc6Commands;
            _MainFlashSize = MainFlashSize;
            _MainFlashRowSize = MainFlashRowSize;
            _WorkFlashSize = WorkFlashSize;
            _WorkFlashRowSize = WorkFlashRowSize;
            _MainFlashRowsPerSector = MainFlashRowsPerSector;
        }

        /// <summary> Gets the name of this instance. </summary>
        public string Name => "Verify";

        /// <summary> Gets a value indicating whether this instance modifies device. </summary>
        /// <value> True if modifies device, false if not. </value>
        public bool ModifiesDevice
        {
            get { return false; }
        }
        /// <summary> Gets or sets the size of the slice. </summary>
        /// <value> The size of the slice. </value>
        public long SliceSize
        {
            get { return _pageSize; }
            set { _pageSize = value; }
        }

        /// <summary> Begin write to this slice. </summary>
        /// <param name="slice"> The slice to write. </param>
        public void BeginWrite(IMultiSlice slice)
        {
            BriteroPsoc6ErrorCode rc = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;

            // Rows are addressed from the range start offset set by BeginRange, so BeginRange must
            // run before BeginWrite or every row is checked from offset zero.
            uint sliceOffset = _startOffset;

            uint length = (uint)slice.Length;

            // The row buffer is fixed at 512 bytes, so slice.Data must hold at least 512 times
            // NumberOfSlices bytes or Array.Copy throws before any verify.
            byte[] Row_Data = new byte[512];

            uint rowNo = 0;
            // One row is compared per pass; a slice with three rows checks offsets start,
            // start+512 and start+1024.
            for (rowNo = 0; rowNo < slice.NumberOfSlices; rowNo++)
            {
                Array.Copy(slice.Data, rowNo * 512, Row_Data, 0, 512);
                rc = _BriteroPsoc6Commands.VerifyFlash(_params, sliceOffset + 512 * rowNo, Row_Data);

                // The first failing row stops the loop, so rowNo keeps the index of that row for
                // the error text.
                if (rc != BriteroPsoc6ErrorCode.ERROR_OK)
                    break;

                // The buffer is cleared between rows so a short copy cannot carry bytes from the
                // previous row.
                Array.Clear(Row_Data, 0, 512);
            }

            // With zero rows the loop never runs and rc would stay ERROR_UNKNOWN; this line turns
            // an empty or fully matched slice into success.
            if (rowNo >= slice.NumberOfSlices)
                rc = BriteroPsoc6ErrorCode.ERROR_OK;
            if (rc != BriteroPsoc6ErrorCode.ERROR_OK)
            {
                // The result code is split into four bit fields (bits 26-30, 20-25, 11-19 and
                // 0-10) and each field is cast back to the enum for the message.
                uint rc_level_0 =
                    ((uint)rc & AlgoBriteroPsoc6Data.MASK_TOP_LEVEL_RC);
                uint rc_level_1 =
                    ((uint)rc & AlgoBriteroPsoc6Data.MASK_LEVEL_2_RC);
                uint rc_level_2 =
                    ((uint)rc & AlgoBriteroPsoc6Data.MASK_LEVEL_3_RC);
                uint rc_level_3 =
                    ((uint)rc & AlgoBriteroPsoc6Data.MASK_LEVEL_4_RC);
                // Stays zero here; only the row and the split fields carry failure detail in this
                // step.
                uint syscall_rc = 0;
                
                // Only job processes 0 and 4 put the part into the unusable state; other jobs
                // report the failure without touching the device.
                if(_params.JobProcess == (int)EllaRo.JobProgVerifyProcessBriteroPsoc6.DataProgrammingVerify || _params.JobProcess == (int)EllaRo.JobProgVerifyProcessBriteroPsoc6.SecurityProvisioningAndDataProgrammingVerify)
                    _BriteroPsoc6Commands.PutModuleInUnusableState(_params, _BriteroPsoc6Data, _MainFlashSize, _MainFlashRowSize,
                        _MainFlashRowsPerSector, _WorkFlashSize, _WorkFlashRowSize);
                throw new ViperException(ErrorCodes.FlashAlgoVerifyError,
                    $" DUT{_params.DutId} - Verify WFlash at Row #: {rowNo}. SysCall error: 0x{syscall_rc:X8}, Application level-1 error: {(BriteroPsoc6ErrorCode)rc_level_0}, Application level-2 error: {(BriteroPsoc6ErrorCode)rc_level_1}, Application level-3 error: {(BriteroPsoc6ErrorCode)rc_level_2}, Application level-4 error: {(BriteroPsoc6ErrorCode)rc_level_3}");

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
            // Work flash address of the range start; for example slice index 4 with 512-byte
            // slices gives 0x14000800. The sum is cast to uint, so addresses above 4 GiB wrap.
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
        {
            return true; }
        /// <summary> Gets a value indicating whether this object is optional. </summary>
        /// <remarks>
        /// Optional Steps will get executed if they are Enabled, but if they generate any issues
        /// (even if started by the "Run Enabled" command) the end result will not cause a Fail.
        /// </remarks>
        /// <value> True if optional, false if not. </value>
        public bool Optional
        {
            get { return true; }
        }
        /// <summary> Gets or sets a value indicating whether this object is enabled.</summary>
        /// <value> True if enabled, false if not. </value>
        bool _enabled = true;
        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        /// <summary> Gets a value indicating whether the run serial. </summary>
        /// <value> True if run serial, false if not. </value>
        public bool RunSerial
        {
            get { return false; }
        }

        /// <summary> Executes the test action. </summary>
        /// <param name="errors"> [out] The errors. </param>
        /// <returns> true if it succeeds, false if it fails. </returns>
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
