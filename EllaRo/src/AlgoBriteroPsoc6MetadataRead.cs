/*
 * An IProduceDataV3 step whose data members do nothing: Read leaves the slice untouched, the range
 * hooks are empty, and Validate always returns true. The constructor stores the API, parameters,
 * page size and command object, but apart from SliceSize no member reads them. Name reports the
 * step as not implemented, and Optional is true.
 */
using System;
using System.Collections.ObjectModel;
using AlgoFoundation;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;
using Newtonsoft.Json;
using ViperExceptions;


namespace EllaRo
{
    [Serializable]
    public class AlgoBriteroPsoc6MetadataRead : IProduceDataV3
    {
        private AlgoPhy.IAlgoFpgaApi _api;
        private SwdBriteroPsoc6Parameters _params;
        private AlgoBriteroPsoc6Commands _BriteroPsoc6Commands;
        private Int64 _pageSize;

        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        /// <summary>
        /// Reads and writes the same _pageSize that the constructor set.
        /// </summary>
        public Int64 SliceSize
        {
            get { return _pageSize; }
            set { _pageSize = value; }
        }
        private bool _enabled = true;

        /// <summary>
        /// ChipID is accepted but not stored.
        /// </summary>
        public AlgoBriteroPsoc6MetadataRead(AlgoPhy.IAlgoFpgaApi api, SwdBriteroPsoc6Parameters parameters, Int64 pageSize, uint ChipID, AlgoBriteroPsoc6Commands BriteroPsoc6Commands)
        {
            _api = api;
            _params = parameters;
            _pageSize = pageSize;
            _BriteroPsoc6Commands = BriteroPsoc6Commands;
        }

        /// <summary>
        /// Nothing is written to dataSlice, so its buffer keeps whatever the caller put there.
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
        /// Always returns true and leaves errors empty.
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
            get { return "Metadata (Not Implemented)"; }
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
