/*
 * Reads main flash from the device into slice buffers for the driver's data-producing step.
 * BeginRange turns a starting slice index into a flash address kept in _startOffset. Each Read
 * then pulls slice.Length bytes from that address over DMA into slice.Data and moves the address
 * forward, so successive Read calls within a range walk through flash in order. A failing read
 * code is split into four levels and raised as a ViperException.
 */
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using AlgoFoundation;
using AlgoPhy;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;

namespace EllaRo
{
    /// <summary>
    /// This is the class for reading the Main Flash.
    ///  </summary>
    [Serializable]
    public class FlashReadOperation : IProduceDataV3
    {
        private IAlgoFpgaApi _api;
        private SwdBriteroPsoc6Parameters _params;
        private AlgoBriteroPsoc6Commands _BriteroPsoc6Commands;
        private long _pageSize;
        /// <summary>
        /// Device address of the next read; set by BeginRange and advanced by Read, so BeginRange
        /// must run before the first Read of each range.
        /// </summary>
        private uint _startOffset;

        /// <summary> Gets or sets the size of the slice. </summary>
        /// <value> The size of the slice. </value>
        public long SliceSize
        {
            get { return _pageSize; }
            set { _pageSize = value; }
        }

        bool _enabled = true;


        /// <summary>
        /// Slice size starts as one main flash row, and the command object is taken from the
        /// parameters rather than from the image data argument.
        /// </summary>
        public FlashReadOperation(IAlgoFpgaApi api,
            SwdBriteroPsoc6Parameters parameters,
            AlgoBriteroPsoc6Data BriteroPsoc6Data,
            string name)
        {
            _api = api;
            _params = parameters;
            _pageSize = _params.MainFlashRowSize;
            _BriteroPsoc6Commands = _params.BriteroPsoc6Commands;
        }


        /// <summary>
        /// Read data from device.
        /// </summary>
        /// <param name="slice"></param>
        public void Read(IMultiSlice slice)
        {
            BriteroPsoc6ErrorCode rc = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;
            uint sliceOffset = _startOffset;
            uint mainSize = (uint)slice.Length;
            uint retries = 0;
            uint rowNo = 0;

            // Both console lines report the address before the read; the end address is start plus
            // slice length, for example start 0x1000 with length 0x200 gives 0x1200.
            Console.WriteLine(
                $" DUT{_params.DutId} - Entering {MethodBase.GetCurrentMethod().Name}, Read Main Flash: NumberOfSlices:0x{slice.NumberOfSlices:X}, Length:0x{slice.Length:X}, SliceOffset:0x{slice.SliceOffset:X}, Start address: 0x{sliceOffset:X8}, EndAddress 0x{sliceOffset + mainSize:X8} ");
            Console.WriteLine(
                $" DUT{_params.DutId} - Read Main Flash: Address: 0x{_startOffset:X}, Length:0x{slice.Length:X} ");

            // The DMA read fills slice.Data in place, and the byte count comes from slice.Length
            // rather than from SliceSize.
            rc = _BriteroPsoc6Commands.ReadFlashDma(_params, _startOffset, (uint)slice.Length, slice.Data);
            // The next slice of the range follows this one.
            _startOffset += mainSize;
            if (rc == BriteroPsoc6ErrorCode.ERROR_OK)
                rc = BriteroPsoc6ErrorCode.ERROR_OK;
            // By the time this throws, _startOffset has already moved past the failed slice; each
            // masked level is cast back to the error enum for the message.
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
                throw new ViperException(ErrorCodes.FlashAlgoReadError,
                    $" DUT{_params.DutId} - Read Main Flash Row #: {rowNo}. SysCall error: 0x{retries:X8}, Application level-1 error: {(BriteroPsoc6ErrorCode)rc_level_0}, Application level-2 error: {(BriteroPsoc6ErrorCode)rc_level_1}, Application level-3 error: {(BriteroPsoc6ErrorCode)rc_level_2}, Application level-4 error: {(BriteroPsoc6ErrorCode)rc_level_3}");

            }
        }

        public void BeginRange(IMemoryRegion region, long startSliceIndex)
        {
            // For example, start slice 3 with 512-byte slices gives FlashStartAddress plus 0x600;
            // the sum is cast to uint, so addresses above 4 GiB wrap.
            _startOffset =
                (uint)(_params.FlashStartAddress + startSliceIndex * region.SliceSizeBytes);

        }

        public void EndRange(int[] rangeCrcs)
        {
        }
        public void EndRange()
        {
        }

        public bool Validate(Collection<DriverValidationError> errors)
        {
            // Validation always passes for this read step.
            return true;
        }

        public bool Optional => true;

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public string Name => "Read";
        /// <summary>
        /// Reading only, so the device is reported as unchanged.
        /// </summary>
        public bool ModifiesDevice => false;
        public bool RunSerial => false;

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

        #region IProduceData Members

        public string Get(string msg)
        {
            return null;
        }

        public string Put(string cmd)
        {
            return null;
        }

        #endregion

        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();
    }

}
