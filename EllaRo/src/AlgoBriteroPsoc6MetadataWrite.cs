/*
 * Checks a metadata block against the chip id given to the constructor instead of writing it. For
 * the two programming job modes, BeginWrite copies the slice bytes and requires exactly 12 of
 * them. When bytes 2 and 3 are not both zero, it compares them with the top two bytes of the id.
 * Any failure becomes a ViperException with DUT_PROGRAM_FAILURE carrying the masked error levels.
 * Any other job mode returns at once with nothing checked.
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
    /// Metadata step that writes nothing to flash: it checks that the 12-byte metadata block
    /// matches the chip id and throws if it does not.
    /// </summary>
    [Serializable]
    public class AlgoBriteroPsoc6MetadataWrite : IConsumeDataV3
    {
        private readonly Stopwatch _timer;
        private SwdBriteroPsoc6Parameters _params;
        private AlgoBriteroPsoc6Commands _BriteroPsoc6Commands;
        private AlgoPhy.IAlgoFpgaApi _api;
        private uint _startOffset;
        /// <summary>
        /// Chip id from the constructor; only its top two bytes take part in the check.
        /// </summary>
        private uint _ChipId;


        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

       
        private bool _enabled = true;

        /// <summary>
        /// Set from writePageSize in the constructor.
        /// </summary>
        public Int64 SliceSize { get; set; }

        public AlgoBriteroPsoc6MetadataWrite(AlgoPhy.IAlgoFpgaApi api, SwdBriteroPsoc6Parameters parameters, Int64 writePageSize, uint ChipId, AlgoBriteroPsoc6Commands BriteroPsoc6Commands)
        {
            _params = parameters;
            _api = api;
            _timer = new Stopwatch();
            SliceSize = writePageSize;

            _BriteroPsoc6Commands = BriteroPsoc6Commands;
            _ChipId = ChipId;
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

        /// <summary>
        /// Reports the same name, Program, as the main flash write step.
        /// </summary>
        public string Name
        {
            get { return "Program"; }
        }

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
            // Outside these two programming job modes the metadata is not checked at all and no
            // error is raised.
            if (_params.JobProcess == (int)EllaRo.JobProgVerifyProcessBriteroPsoc6.SecurityProvisioningAndDataProgrammingVerify || _params.JobProcess == (int)EllaRo.JobProgVerifyProcessBriteroPsoc6.DataProgrammingVerify)
            {
                // Every path below overwrites this value before it is tested, so ERROR_UNKNOWN
                // never reaches the exception.
                BriteroPsoc6ErrorCode result = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;
                uint startAddress = _startOffset;
                uint length = (uint)slice.Length;
                // Sized from NumberOfSlices, which this step treats as a byte count, not a row
                // count.
                byte[] Metadata = new byte [slice.NumberOfSlices];
                // No device call is made in this step, so the message always shows 0 here.
                uint sysCallStatus = 0;

                // The block must be exactly 12 bytes; any other size fails with
                // ERROR_METADATA_SIZE.
                if(slice.NumberOfSlices != 12)
                {
                    result = BriteroPsoc6ErrorCode.ERROR_METADATA_SIZE;
                }
                else
                {
                      // Copies the 12 bytes one at a time, so slice.Data must hold at least 12
                      // bytes.
                      for (uint idx = 0; idx < slice.NumberOfSlices; idx++)
                      {
                        Metadata[idx] = slice.Data[idx];
                      }

                       result = BriteroPsoc6ErrorCode.ERROR_OK;

                       // Zero in both bytes 2 and 3 means no chip id, so the check is skipped; a
                       // nonzero value in either makes both bytes be checked.
                       if (Metadata[2] != 0x0 || Metadata[3] != 0x0)
                       {
                           // Bytes 2 and 3 must equal the top two bytes of the chip id; for
                           // example, id 0xE2072100 needs 0xE2 and 0x07.
                           byte Chip1 = (byte)((_ChipId & 0xFF000000) >> 24);
                           byte Chip2 = (byte)((_ChipId & 0x00FF0000) >> 16);

                           // With id 0xE2072100, bytes 0xE2 and 0x08 fail on the second byte and
                           // give ERROR_METADATA_MISMATCH.
                           if (Chip1 != Metadata[2] || Chip2 != Metadata[3])
                           {
                               result = BriteroPsoc6ErrorCode.ERROR_METADATA_MISMATCH;
                           }
                       }
                }      

                if (result != BriteroPsoc6ErrorCode.ERROR_OK)
                {
                    // Splits the error word with the four level masks; each part is cast back to
                    // BriteroPsoc6ErrorCode so the message shows a name where one matches.
                    var errorCode = (uint)result & AlgoBriteroPsoc6Data.MASK_TOP_LEVEL_RC;
                    var family = (uint)result & AlgoBriteroPsoc6Data.MASK_LEVEL_2_RC;
                    var operationCode = (uint)result & AlgoBriteroPsoc6Data.MASK_LEVEL_3_RC;
                    var errorCode1 = (uint)result & AlgoBriteroPsoc6Data.MASK_LEVEL_4_RC;

                    throw new ViperExceptions.ViperException(
                        ErrorCodes.DUT_PROGRAM_FAILURE,
                        string.Format(
                            " DUT{0} - Checking METADATA. SysCall error: 0x{1:X8}, Application level-1 error: {2}, Application level-2 error: {3}, Application level-3 error: {4}, Application level-4 error: {5}",
                            _params.DutId, sysCallStatus, (BriteroPsoc6ErrorCode)(errorCode), (BriteroPsoc6ErrorCode)(family), (BriteroPsoc6ErrorCode)(operationCode), (BriteroPsoc6ErrorCode)(errorCode1)));
                }
            }
        }

        public void EndWrite(IMultiSlice slice)
        {

        }

        /// <summary>
        /// Same relative offset as the main flash steps, with no flash base added.
        /// </summary>
        public void BeginRange(IMemoryRegion region, long startSliceIndex)
        {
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

        /// <summary>
        /// Stub that returns null for any command; Get does the same.
        /// </summary>
        public string Put(string cmd)
        {
            return null;
        }

    }
}
