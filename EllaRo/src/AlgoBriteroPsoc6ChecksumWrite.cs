/*
 * Acts as a data-consumer step named Checksum that reports it modifies the device, unlike the read
 * and verify steps. BeginRange records where a range starts, in bytes. BeginWrite compares the job
 * process in the kit parameters against two programming-and-verify modes. The constructor creates
 * a stopwatch and stores the hardware API and command object, but no callback here sends anything
 * to them. Validation and self-test both return false.
 */
using DataIO.Viper.DriverInterface.Driver;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using AlgoPhy;
using AlgoBase;
using DataIO.Logger;
using DataIO.Viper.DriverBase;

namespace EllaRo
{
    [Serializable]
    public class AlgoBriteroPsoc6ChecksumWrite : IConsumeDataV3
    {

        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        /// <summary>
        /// _timer is readonly, so the same Stopwatch instance stays with the object for its whole
        /// life; a newly created Stopwatch starts out stopped.
        /// </summary>
        private readonly Stopwatch _timer;

        private SwdBriteroPsoc6Parameters _params; // Kit control

        private AlgoBriteroPsoc6Commands _BriteroPsoc6Commands; // BriteroPsoc6 control
        private AlgoPhy.IAlgoFpgaApi _api; // Hardware interface

        /// <summary>
        /// _startOffset holds the byte offset of the first slice of the current range and is set by
        /// BeginRange.
        /// </summary>
        private uint _startOffset;

        // Pass constructor values to members
        public AlgoBriteroPsoc6ChecksumWrite(
            IAlgoFpgaApi api,
            SwdBriteroPsoc6Parameters parameters,
            long writePageSize,
            AlgoBriteroPsoc6Commands BriteroPsoc6Commands)
        {
            _params = parameters;
            _api = api;
            _timer = new Stopwatch();
            // SliceSize is an auto-property here, so writePageSize goes into its
            // compiler-generated backing field rather than a named one.
            SliceSize = writePageSize;
            _BriteroPsoc6Commands = BriteroPsoc6Commands;
        }

        private bool _enabled = true;

        public bool Optional
        {
            get { return true; }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public string Name { get { return "Checksum"; } }
        public bool ModifiesDevice { get { return true; } }
        public long SliceSize { get; set; }
        public bool RunSerial { get { return false; } }


        public void BeginWrite(IMultiSlice slice)
        {
            // JobProcess is an int, so each enum member is cast before the comparison; only
            // DataProgrammingVerify and SecurityProvisioningAndDataProgrammingVerify enter the
            // block.
            if (_params.JobProcess == (int)EllaRo.JobProgVerifyProcessBriteroPsoc6.DataProgrammingVerify || _params.JobProcess == (int)EllaRo.JobProgVerifyProcessBriteroPsoc6.SecurityProvisioningAndDataProgrammingVerify)
            {
                long dataSizeBytes = slice.Length;
            }

        }

        public void EndWrite(IMultiSlice slice)
        {
        }

        public void BeginRange(IMemoryRegion region, long startSliceIndex)
        {
            // The offset is the slice index times the slice size; for example, index 4 with
            // 512-byte slices gives 2048. The long product is then cast to uint, which keeps only
            // its low 32 bits.
            _startOffset = (uint)(startSliceIndex * region.SliceSizeBytes);
        }

        public void EndRange(int[] rangeCrcs)
        {
        }

        public void EndRange()
        {
        }

        /// <summary>
        /// Validate returns false without adding any entry to errors.
        /// </summary>
        public bool Validate(Collection<DriverValidationError> errors)
        {
            return false;
        }

        public virtual bool Test(Collection<DriverValidationError> errors)
        {
            return false;
        }


        /// <summary>
        /// Get and Put return null for every input.
        /// </summary>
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
