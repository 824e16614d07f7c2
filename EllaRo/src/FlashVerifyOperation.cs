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
    /// This is the class for verifying the Main Flash.
    /// </summary>
    [Serializable]
    public class FlashVerifyOperation : IConsumeDataV3, ISliceOperationV3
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
        /// <summary> Constructor. </summary>
        /// <param name="api">           The api. </param>
        /// <param name="parameters">    Options for controlling the operation. </param>
        /// <param name="BriteroPsoc6Data"> Information describing the image. </param>
        /// <param name="name">          The name. </param>
        public FlashVerifyOperation(IAlgoFpgaApi api,
            SwdBriteroPsoc6Parameters parameters,
            AlgoBriteroPsoc6Data BriteroPsoc6Data,  
            string name
        )

        {
            _params = parameters;
            _BriteroPsoc6Data = BriteroPsoc6Data;
            _api = api;
            // One slice is one main flash row, from the parameters.
            SliceSize = _params.MainFlashRowSize;
            _BriteroPsoc6Commands = _params.BriteroPsoc6Commands;
            _MainFlashSize = _params.MainFlashSize;
            _MainFlashRowSize = _params.MainFlashRowSize;
            _WorkFlashSize = _params.WorkFlashSize;
            _WorkFlashRowSize = _params.WorkFlashRowSize;
            _MainFlashRowsPerSector = _params.MainFlashRowsPerSector;

        }
        /// <summary> Gets the name of this instance. </summary>
        /// <value> The name. </value>
        public string Name => "Verify";
        /// <summary> Gets a value indicating whether this instance modifies device. </summary>
        /// <value> True if modifies device, false if not. </value>
        public bool ModifiesDevice => false;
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
            AlgoBriteroPsoc6Helper helper = new AlgoBriteroPsoc6Helper();
            uint sliceOffset = _startOffset;
            uint length = (uint)slice.Length;

#pragma warning disable 219
            uint logAddr = 0;
#pragma warning restore 219
            uint rowNo = 0;
            // Starts a DMA verify over the whole slice; its completion is awaited in EndWrite.
            rc = _BriteroPsoc6Commands.VerifyFlashDma(_params, sliceOffset, (uint)slice.Length);           
            // The next slice of the range follows this one.
            _startOffset += length;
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
                if(_params.JobProcess == (int)EllaRo.JobProgVerifyProcessBriteroPsoc6.DataProgrammingVerify || _params.JobProcess == (int)EllaRo.JobProgVerifyProcessBriteroPsoc6.SecurityProvisioningAndDataProgrammingVerify)
                    _BriteroPsoc6Commands.PutModuleInUnusableState(_params, _BriteroPsoc6Data, _MainFlashSize, _MainFlashRowSize,
                        _MainFlashRowsPerSector, _WorkFlashSize, _WorkFlashRowSize);

                throw new ViperException(ErrorCodes.FlashAlgoVerifyError,
                    $" DUT{_params.DutId} - Verify Main Flash at Row #: {rowNo}. SysCall error: 0x{logAddr:X8}, Application level-1 error: {(BriteroPsoc6ErrorCode)rc_level_0}, Application level-2 error: {(BriteroPsoc6ErrorCode)rc_level_1}, Application level-3 error: {(BriteroPsoc6ErrorCode)rc_level_2}, Application level-4 error: {(BriteroPsoc6ErrorCode)rc_level_3}");

            }

        }

        /// <summary> End write to this slice. </summary>
        /// <param name="slice"> The slice to write. </param>
        public void EndWrite(IMultiSlice slice)
        {
            // Waits for the DMA verify started in BeginWrite and turns a failed wait into a verify
            // error.
            MbApiResponse res = _params.AlgoSwdDesignJwtPsoc6.SWD_WaitBlockDma();
            if (res.Fail)
                throw new ViperException(ErrorCodes.FlashAlgoVerifyError, res.ResponseString);
        }

        /// <summary> Begin processing a range of slices. This method is called before any read or write method.  </summary>
        /// <param name="region">          The region. </param>
        /// <param name="startSliceIndex"> Index of the start slice. </param>
        public void BeginRange(IMemoryRegion region, long startSliceIndex)
        {
       // Byte offset of the range start, for example index 5 with 512-byte slices gives 2560.
       _startOffset = (uint)(startSliceIndex * region.SliceSizeBytes);
        }

        /// <summary> Perform actions after the completion of a range of slices. This method is called after any read or write method.  </summary>
        /// <param name="rangeCrcs"> crcs for the range. </param>
        public void EndRange(int[] rangeCrcs)
        {
            // The FPGA CRC of the data read back must equal the first range CRC; a null or empty
            // array throws.
            uint myCrc = _params.AlgoSwdDesignJwtPsoc6.GetCrc32ValueFromFpga();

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
