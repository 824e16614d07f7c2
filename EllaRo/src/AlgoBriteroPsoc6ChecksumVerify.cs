/*
 * Acts as a data-consumer step for checksum verification on a BriteroPsoc6 target, keeping the
 * hardware API, kit parameters, command object and write page size from the constructor.
 * BeginWrite, EndWrite, BeginRange and EndRange(int[]) each only write an info line to the class
 * logger, and the parameterless EndRange does nothing. As a result, no data reaches the device or
 * is compared. Validation returns true and the self-test returns false whatever they are given,
 * and the data and string exchange methods return null.
 */
using DataIO.Viper.DriverInterface.Driver;
using DataIO.Logger;
using System;
using System.Collections.ObjectModel;
using AlgoPhy;

namespace EllaRo
{
    [Serializable]
    public class AlgoBriteroPsoc6ChecksumVerify : IConsumeDataV3
    {

        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        // Kit control parameters
        private SwdBriteroPsoc6Parameters _params;

        // BriteroPsoc6 control
        private AlgoBriteroPsoc6Commands _BriteroPsoc6Commands;

        private long _pageSize;

        // Hardware interface
        private IAlgoFpgaApi _api;

        // Pass constructor values to members
        public AlgoBriteroPsoc6ChecksumVerify(
            IAlgoFpgaApi api,
            SwdBriteroPsoc6Parameters parameters,
            long writePageSize,
            AlgoBriteroPsoc6Commands BriteroPsoc6Commands)
        {
            _params = parameters;
            _api = api;
            // The constructor goes through the SliceSize setter, which stores into _pageSize, so
            // the getter returns writePageSize until a caller changes it.
            SliceSize = writePageSize;
            _BriteroPsoc6Commands = BriteroPsoc6Commands;
        }
        public string Name
        {
            get { return @"Checksum (Not Implemented)"; }
        }

        public bool ModifiesDevice
        {
            get { return false; }
        }

        public long SliceSize { get { return _pageSize; } set { _pageSize = value; } }


        /// <summary>
        /// The slice argument is never read; the log line only marks the start of a write for
        /// tracing.
        /// </summary>
        public void BeginWrite(IMultiSlice slice)
        {
            Logger.Info(" BeginWrite Verify Checksum (Not Implemented) " );

        }

        public void EndWrite(IMultiSlice slice)
        {
            Logger.Info(" EndWrite Verify Checksum (Not Implemented) ");
        }

        public void BeginRange(IMemoryRegion region, long startSliceIndex)
        {
            Logger.Info(" BeginRange Verify Checksum (Not Implemented) ");
        }

        /// <summary>
        /// rangeCrcs is not inspected, so a null or empty array is handled the same way as a full
        /// one.
        /// </summary>
        public void EndRange(int[] rangeCrcs)
        {
            Logger.Info(" EndRange Verify Checksum (Not Implemented) " );
        }

        /// <summary>
        /// Unlike the overload that takes CRCs, this one writes no log entry.
        /// </summary>
        public void EndRange()
        {
        }

        public bool Validate(Collection<DriverValidationError> errors)
        {
            return true;
        }


        /// <summary>
        /// _enabled is declared beside the property it backs and starts true.
        /// </summary>
        private bool _enabled = true;

        /// <summary>
        /// Optional is fixed at true, and RunSerial below is fixed at false.
        /// </summary>
        public bool Optional
        {
            get
            {
                return true;
            }
        }

        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                _enabled = value;
            }
        }

        public bool RunSerial
        {
            get { return false; }
        }


        public virtual bool Test(Collection<DriverValidationError> errors)
        {
            return false;
        }


        /// <summary>
        /// GetData, PutData, Get and Put each return null whatever they are given.
        /// </summary>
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
