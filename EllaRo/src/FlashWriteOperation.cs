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
    /// This is the class for writing Main Flash.
    /// </summary>
    [Serializable]
    public class FlashWriteOperation : IConsumeDataV3, ISliceOperationV3
    {
        /// <summary> The logger instance. </summary>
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

        /// <summary>
        /// Constructor for the Flash Write Operation.
        /// </summary>
        /// <param name="api">                     The api. </param>
        /// <param name="parameters">              Options for controlling the operation. </param>
        /// <param name="BriteroPsoc6Data">           Information describing the image. </param>
        /// <param name="name">                    The name. </param>
        public FlashWriteOperation(IAlgoFpgaApi api,
            SwdBriteroPsoc6Parameters parameters,
            AlgoBriteroPsoc6Data BriteroPsoc6Data,
            string name)

        {
            _params = parameters;
            _BriteroPsoc6Data = BriteroPsoc6Data;
            _api = api;
            _timer = new Stopwatch();
            // One slice is one main flash row, taken from the parameters rather than passed in.
            SliceSize = _params.MainFlashRowSize;
            _BriteroPsoc6Commands = _params.BriteroPsoc6Commands;
            _MainFlashSize = _params.MainFlashSize;
            _MainFlashRowSize = _params.MainFlashRowSize;
            _WorkFlashSize = _params.WorkFlashSize;
            _WorkFlashRowSize = _params.WorkFlashRowSize;
            _MainFlashRowsPerSector = _params.MainFlashRowsPerSector;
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
            // Only job processes 0 and 4 start a write; otherwise no DMA transfer is started and
            // EndWrite still waits on the DMA block.
            if (_params.JobProcess == (int)EllaRo.JobProgVerifyProcessBriteroPsoc6.DataProgrammingVerify || _params.JobProcess == (int)EllaRo.JobProgVerifyProcessBriteroPsoc6.SecurityProvisioningAndDataProgrammingVerify)
            {
                BriteroPsoc6ErrorCode rc = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;
                uint sliceOffset = _startOffset;
                uint length = (uint)slice.Length;
                uint retries = 0;
                // program

                MbApiResponse mbResponse = _params.AlgoSwdDesignJwtPsoc6.SWD_WriteBlockBriteroPsoc6Dma(
                    sliceOffset,   // main flash address as start address of data
                    length,            // length
                    AlgoBriteroPsoc6Constants.MXS40_SROMAPI_PROGRAMROW_CODE,  // erase and program command
                    _BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress,  // SRAM scratch address to write data to
                    _BriteroPsoc6Data.AddressMemBaseIpc,                              // IPC elements start address
                    _BriteroPsoc6Data.AddressIpcIntrStruct,                            // IPC interrupt structure address
                    _BriteroPsoc6Data.OffsetIpcStructLockStatus                            // IPC structure lock status register offset
                ); 
                // The next slice of the range follows this one.
                _startOffset += length;


                // A failed start throws straight away without putting the part into the unusable
                // state.
                if (mbResponse.Fail)
                    throw new ViperException(ErrorCodes.FlashAlgoProgramError, mbResponse.ResponseString);               
                // rc is forced to success, so the decoded-error branch below cannot run for this
                // step.
                rc = BriteroPsoc6ErrorCode.ERROR_OK;
                if (rc != BriteroPsoc6ErrorCode.ERROR_OK)
                {
                    uint rc_level_0 =
                        ((uint)rc & AlgoBriteroPsoc6Data.MASK_TOP_LEVEL_RC);
                    uint rc_level_1 =
                        ((uint)rc & AlgoBriteroPsoc6Data.MASK_LEVEL_2_RC);
                    uint rc_level_2 =
                        ((uint)rc & AlgoBriteroPsoc6Data.MASK_LEVEL_3_RC);
                    uint rc_level_3 =
                        ((uint)rc & AlgoBriteroPsoc6Data.MASK_LEVEL_4_RC);

                    _BriteroPsoc6Commands.PutModuleInUnusableState(_params, _BriteroPsoc6Data, _MainFlashSize, _MainFlashRowSize,
                        _MainFlashRowsPerSector, _WorkFlashSize, _WorkFlashRowSize);
                    throw new ViperException(ErrorCodes.FlashAlgoProgramError,
                        $" DUT{_params.DutId} - Program Main Flash. SysCall error: 0x{retries:X8}, Application level-1 error: {(BriteroPsoc6ErrorCode)rc_level_0}, Application level-2 error: {(BriteroPsoc6ErrorCode)rc_level_1}, Application level-3 error: {(BriteroPsoc6ErrorCode)rc_level_2}, Application level-4 error: {(BriteroPsoc6ErrorCode)rc_level_3}");

                }
            }

        }

        /// <summary> End write to this slice. </summary>
        /// <param name="slice"> The slice to write. </param>
        public void EndWrite(IMultiSlice slice)
        {          
            // Waits for the DMA transfer started in BeginWrite; it runs even when BeginWrite
            // skipped the transfer for other job processes.
            MbApiResponse res = _params.AlgoSwdDesignJwtPsoc6.SWD_WaitBlockDma();
            if (res.Fail)
                throw new ViperException(ErrorCodes.FlashAlgoProgramError, res.ResponseString);
        }

        /// <summary> Begin processing a range of slices. This method is called before any read or write method.  </summary>
        /// <param name="region">          The region. </param>
        /// <param name="startSliceIndex"> Index of the start slice. </param>
        public void BeginRange(IMemoryRegion region, long startSliceIndex)
        {
            // Byte offset of the range start; index 3 with 512-byte slices gives 1536.
            _startOffset = (uint)(startSliceIndex * region.SliceSizeBytes);
        }

        /// <summary> Perform actions after the completion of a range of slices. This method is called after any read or write method.  </summary>
        /// <param name="rangeCrcs"> crcs for the range. </param>
        public void EndRange(int[] rangeCrcs)
        {
            // The FPGA CRC of the data written is compared with the first entry of the range CRCs;
            // only rangeCrcs[0] is checked, so a null or empty array throws.
            uint myCrc = _params.AlgoSwdDesignJwtPsoc6.GetCrc32ValueFromFpga();

            // The CRC is read as uint and compared as int, so the same 32 bits match whatever the
            // sign.
            if (rangeCrcs[0] != (int)myCrc)
                throw new ViperException(ErrorCodes.FlashAlgoProgramError,
                    $" CRC Error - Expected 0x{myCrc:X8} - Actual 0x{rangeCrcs[0]:X8}  ");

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
            return false;
        }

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
