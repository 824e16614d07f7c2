/*
 * Supplies a data-producer step for a checksum read on a BriteroPsoc6 target, keeping the hardware
 * API, kit parameters, command object and page size passed to the constructor. None of the read or
 * range callbacks uses those stored references, so a run through this step reads nothing from the
 * device and leaves each slice as it was passed in. It reports itself as optional, enabled by
 * default, not modifying the device and not forced to run serially. Its validation returns true
 * and its self-test returns false.
 */
using AlgoPhy;
using DataIO.Viper.DriverInterface.Driver;
using DataIO.Logger;
using System;
using System.Collections.ObjectModel;
using DataIO.Viper.DriverBase;

namespace EllaRo
{
    [Serializable]
    public class AlgoBriteroPsoc6ChecksumRead : IProduceDataV3
    {
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        // Hardware interface
        private IAlgoFpgaApi _api;

        // Kit control parameters
        private SwdBriteroPsoc6Parameters _params;

        // BriteroPsoc6 control
        private AlgoBriteroPsoc6Commands _BriteroPsoc6Commands;

        /// <summary>
        /// _pageSize backs SliceSize. The constructor seeds it from pageSize, and a caller may
        /// replace it later through the setter.
        /// </summary>
        private long _pageSize;
        public long SliceSize { get { return _pageSize; } set { _pageSize = value; } }

        /// <summary>
        /// _enabled starts true, so the step stays on until a caller sets Enabled to false.
        /// </summary>
        private bool _enabled = true;

        // Pass constructor values to members
        public AlgoBriteroPsoc6ChecksumRead(
            IAlgoFpgaApi api,
            SwdBriteroPsoc6Parameters parameters,
            long pageSize,
            AlgoBriteroPsoc6Commands BriteroPsoc6Commands)
        {
            _api = api;
            _params = parameters;
            _pageSize = pageSize;
            _BriteroPsoc6Commands = BriteroPsoc6Commands;
        }

        /// <summary>
        /// Read returns without filling or changing dataSlice.
        /// </summary>
        public void Read(IMultiSlice dataSlice)
        {
        }

        public void BeginRange(IMemoryRegion region, long startSliceIndex)
        {
        }

        public void EndRange(int[] rangeCrcs)
        {
        }

        public void EndRange()
        {
        }

        /// <summary>
        /// Validate adds nothing to errors and reports success.
        /// </summary>
        public bool Validate(Collection<DriverValidationError> errors)
        {
            return true;
        }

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

        public string Name
        {
            get
            {
                return @"Checksum (Not Implemented)";
            }
        }


        public bool ModifiesDevice
        {
            get
            {
                return false;
            }
        }

        public bool RunSerial
        {
            get { return false; }
        }


        /// <summary>
        /// Test is virtual, so a subclass can override it. Here it adds no errors yet returns
        /// false.
        /// </summary>
        public virtual bool Test(Collection<DriverValidationError> errors)
        {
            return false;
        }

        /// <summary>
        /// GetData, PutData, Get and Put all ignore their argument and return null, so callers must
        /// cope with a null reply.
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
