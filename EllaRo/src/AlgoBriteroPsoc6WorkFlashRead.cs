/*
 * Reads work-flash contents into the driver's slice buffer through the shared command object, one
 * 512-byte row per slice. The driver calls BeginRange first, which sets the device start address
 * from the work-flash base and the starting slice index. Read then walks every slice from that
 * address. A failing row stops the loop and is reported in a ViperException with the row index and
 * the error split into four levels.
 */
using System;
using System.Collections.ObjectModel;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;
using AlgoPhy;
using AlgoFoundation;

namespace EllaRo
{
    [Serializable]
    public class AlgoBriteroPsoc6WorkFlashRead : IProduceDataV3
    {
        /*---------Micro Blaze---------*/
        private AlgoPhy.IAlgoFpgaApi _api;

        private SwdBriteroPsoc6Parameters _params;
        private AlgoBriteroPsoc6Commands _BriteroPsoc6Commands;
        private Int64 _pageSize;
        /// <summary>
        /// Set by BeginRange; it stays 0 if Read is called first.
        /// </summary>
        private UInt32 _startOffset;

        /// <summary>
        /// Reports the page size given to the constructor. Read itself steps by a fixed 512 bytes.
        /// </summary>
        public long SliceSize { get { return _pageSize; } set { _pageSize = value; } }

        private bool _enabled = true;

        //---------------------------------------------------------------------------------
        public AlgoBriteroPsoc6WorkFlashRead(IAlgoFpgaApi api, SwdBriteroPsoc6Parameters parameters, Int64 pageSize, AlgoBriteroPsoc6Commands BriteroPsoc6Commands)
        {
            _api = api;

            _params = parameters;

            _pageSize = pageSize;

            _BriteroPsoc6Commands = BriteroPsoc6Commands;
        }

        //---------------------------------------------------------------------------------
        public void Read(IMultiSlice slice)
        {
            BriteroPsoc6ErrorCode BriteroPsoc6ErrorPart = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;
            // Device address and buffer offset both advance 512 bytes per slice. With _startOffset
            // 0x1000, slice 3 reads address 0x1600 into slice.Data at offset 0x600.
            UInt32 rowAddress = this._startOffset;
            UInt64 count = slice.Length;
            UInt32 ErrorCode = 0;
            UInt32 row = 0;
            // If NumberOfSlices is 0 the loop never runs and row stays 0, so the check below
            // treats that as success without reading anything.
            for (row = 0; row < slice.NumberOfSlices; row++)
            {
                BriteroPsoc6ErrorPart = _BriteroPsoc6Commands.ReadFlash(_params, (rowAddress + (512 * row)), ((512) * row), slice.Data);
                if (BriteroPsoc6ErrorPart != BriteroPsoc6ErrorCode.ERROR_OK)
                {
                    break;
                }
            }
            // Row equals NumberOfSlices only when no break happened, so a full pass is marked OK.
            // After a break, row holds the failing index and the error is kept.
            if (row >= slice.NumberOfSlices)
            {
                BriteroPsoc6ErrorPart = BriteroPsoc6ErrorCode.ERROR_OK;
            }

            if (BriteroPsoc6ErrorPart != BriteroPsoc6ErrorCode.ERROR_OK)
            {
                UInt32 ec1 = (UInt32)BriteroPsoc6ErrorPart & AlgoBriteroPsoc6Data.MASK_TOP_LEVEL_RC;
                UInt32 ec2 = (UInt32)BriteroPsoc6ErrorPart & AlgoBriteroPsoc6Data.MASK_LEVEL_2_RC;
                UInt32 ec3 = (UInt32)BriteroPsoc6ErrorPart & AlgoBriteroPsoc6Data.MASK_LEVEL_3_RC;
                UInt32 ec4 = (UInt32)BriteroPsoc6ErrorPart & AlgoBriteroPsoc6Data.MASK_LEVEL_4_RC;

                // Reports the row index that failed; the SysCall part is always 0.
                throw new ViperException(ErrorCodes.FlashAlgoReadError,
                    string.Format(" DUT{0} - Read WFlash at Row #: {1}. SysCall error: 0x{2:X8}, Application level-1 error: {3}, Application level-2 error: {4}, Application level-3 error: {5}, Application level-4 error: {6}",
                        _params.DutId, row, ErrorCode, (BriteroPsoc6ErrorCode)ec1, (BriteroPsoc6ErrorCode)ec2, (BriteroPsoc6ErrorCode)ec3, (BriteroPsoc6ErrorCode)ec4
                     )
                );
            }
        }

        //---------------------------------------------------------------------------------  
        public void BeginRange(IMemoryRegion region, long startSliceIndex)
        {
            // With SliceSizeBytes 512 and startSliceIndex 4, reading starts 2048 bytes past
            // WorkFlashStartAddress. The cast to UInt32 drops any bits above 32 if the sum is
            // larger.
            _startOffset = (UInt32)(_params.WorkFlashStartAddress + (startSliceIndex * region.SliceSizeBytes));
        }

        //---------------------------------------------------------------------------------  
        public void EndRange(Int32[] rangeCrcs)
        {
        }

        //---------------------------------------------------------------------------------  
        public void EndRange()
        {
            // Empty function called by the driver code, ignore.
        }

        //---------------------------------------------------------------------------------
        public bool Validate(Collection<DriverValidationError> errors)
        {
            return true;
        }

        //---------------------------------------------------------------------------------                  
        public bool Optional { get { return true; } }
        public bool Enabled { get { return _enabled; } set { _enabled = value; } }
        public string Name { get { return "Read"; } }
        public bool ModifiesDevice { get { return false; } }
        public bool RunSerial { get { return false; } }

        //---------------------------------------------------------------------------------
        public virtual bool Test(Collection<DriverValidationError> errors)
        {
            return false;
        }

        //---------------------------------------------------------------------------------
        public byte[] GetData(byte[] dat)
        {
            return null;
        }

        //---------------------------------------------------------------------------------
        public byte[] PutData(byte[] dat)
        {
            return null;
        }

        //---------------------------------------------------------------------------------
        public string Get(string msg)
        {
            return null;
        }

        //---------------------------------------------------------------------------------
        public string Put(string cmd)
        {
            return null;
        }

        //---------------------------------------------------------------------------------      
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();
    }
}
