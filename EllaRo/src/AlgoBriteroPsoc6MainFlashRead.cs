/*
 * Reads main flash for one multi-slice request by calling ReadFlash once per slice, stepping by
 * 512 bytes from a start address that BeginRange derives from FlashStartAddress and the slice
 * index. BeginRange has to run before Read, because _startOffset is only set there. Read stops at
 * the first result that is not ERROR_OK and throws a ViperException whose message splits that
 * result into four fields using masks from AlgoBriteroPsoc6Data. The remaining interface members
 * return fixed values or null.
 */
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using AlgoFoundation;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;
using Newtonsoft.Json;
using ViperExceptions;


namespace EllaRo
{
    [Serializable]
    public class AlgoBriteroPsoc6MainFlashRead : IProduceDataV3
    {
        private AlgoPhy.IAlgoFpgaApi _api;
        private SwdBriteroPsoc6Parameters _params;
        private AlgoBriteroPsoc6Commands _BriteroPsoc6Commands;
        /// <summary>
        /// Exposed through SliceSize; Read does not use it and steps by a fixed 512 instead.
        /// </summary>
        private Int64 _pageSize;
        /// <summary>
        /// Device address of the first slice in the current range; it stays zero until BeginRange
        /// runs.
        /// </summary>
        private uint _startOffset;

        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        public Int64 SliceSize
        {
            get { return _pageSize; }
            set { _pageSize = value; }
        }

        private bool _enabled = true;

        public AlgoBriteroPsoc6MainFlashRead(AlgoPhy.IAlgoFpgaApi api, SwdBriteroPsoc6Parameters parameters, Int64 pageSize, AlgoBriteroPsoc6Commands BriteroPsoc6Commands)
        {
            _api = api;
            _params = parameters;
            _pageSize = pageSize;
            _BriteroPsoc6Commands = BriteroPsoc6Commands;
        }
        /// <summary>
        /// For slice i, the device address is startAddress + 512*i and the offset into slice.Data
        /// is 512*i. Example: three slices read at +0, +512 and +1024 into offsets 0, 512 and 1024.
        /// slice.SliceOffset is only printed, not used to place data.
        /// </summary>
        public void Read(IMultiSlice slice)
        {
            BriteroPsoc6ErrorCode result = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;
            BriteroPsoc6ErrorCode callResult = BriteroPsoc6ErrorCode.ERROR_OK;
            uint startAddress = _startOffset;
            // Used only to print the end address in the console line.
            uint length = (uint)slice.Length;
            uint sysCallStatus = 0;
            uint idx;

            // This goes to the console, not to Logger.
            System.Console.WriteLine(  " DUT{0} - Entering {1}, Read Main Flash: NumberOfSlices:0x{2:X}, Length:0x{3:X}, SliceOffset:0x{4:X}, Start address: 0x{5:X8}, EndAddress 0x{6:X8} ",
                                                        _params.DutId, MethodBase.GetCurrentMethod().Name, slice.NumberOfSlices, slice.Length, slice.SliceOffset, startAddress, startAddress + length);
            
            

            for (idx = 0; idx < slice.NumberOfSlices; idx++)
            {
                result = _BriteroPsoc6Commands.ReadFlash(_params, startAddress + (512 * idx), (512 * idx), slice.Data);
            
                if (result != BriteroPsoc6ErrorCode.ERROR_OK)
                {
                    callResult = result;
                    break;
                }
                // With zero slices the loop body never runs, callResult keeps ERROR_OK, and Read
                // returns without reading or throwing.
                callResult = BriteroPsoc6ErrorCode.ERROR_OK;
            }

            if (callResult != BriteroPsoc6ErrorCode.ERROR_OK)
            {

                // Each mask picks one field of the packed result, and each masked value is cast
                // back to BriteroPsoc6ErrorCode for printing; idx in the message is the index of
                // the failing slice.
                var errorCode = (uint)result & AlgoBriteroPsoc6Data.MASK_TOP_LEVEL_RC;
                var family = (uint)result & AlgoBriteroPsoc6Data.MASK_LEVEL_2_RC;
                var operationCode = (uint)result & AlgoBriteroPsoc6Data.MASK_LEVEL_3_RC;
                var errorCode1 = (uint)result & AlgoBriteroPsoc6Data.MASK_LEVEL_4_RC;
                throw new ViperExceptions.ViperException(
                    ErrorCodes
                        .UNEXPECTED_EXCEPTION,
                    string.Format(
                        " DUT{0} - Read Main Flash Row #: {1}. SysCall error: 0x{2:X8}, Application level-1 error: {3}, Application level-2 error: {4}, Application level-3 error: {5}, Application level-4 error: {6}",
                        _params.DutId, idx, sysCallStatus,
                        (BriteroPsoc6ErrorCode)(errorCode), (BriteroPsoc6ErrorCode)(family), (BriteroPsoc6ErrorCode)(operationCode),
                        (BriteroPsoc6ErrorCode)(errorCode1)));

            }

        }

        /// <summary>
        /// Example: FlashStartAddress 0x10000000, startSliceIndex 4 and SliceSizeBytes 512 give
        /// _startOffset 0x10000800. In an unchecked context the cast to uint drops any bits above
        /// 32.
        /// </summary>
        public void BeginRange(IMemoryRegion region, long startSliceIndex)
        {
            Logger.Info("   DUT{0}  ****   SWD Read ** FLASH ** - BeginRange ", _params.DutId);
            _startOffset = (uint)(_params.FlashStartAddress + (startSliceIndex * region.SliceSizeBytes));
        }

        /// <summary>
        /// Only logs; the CRCs are ignored.
        /// </summary>
        public void EndRange(int[] rangeCrcs)
        {
            Logger.Info("   DUT{0}  ****   SWD Read ** FLASH ** - EndRange ", _params.DutId);
        }

        public void EndRange()
        {
            
        }

        /// <summary>
        /// Accepts without any checks.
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

        public string Name
        {
            get { return "Read"; }
        }

        public bool ModifiesDevice
        {
            get { return false; }
        }

        public bool RunSerial
        {
            get { return false; }
        }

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
