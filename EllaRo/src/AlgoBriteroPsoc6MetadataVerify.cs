/*
 * An IConsumeDataV3 step that only logs. BeginWrite, EndWrite, BeginRange and EndRange(int[]) each
 * write one Info line and touch neither the device nor the slice, and EndRange() is empty.
 * Validate always returns true and Optional is true, so the step never blocks a run. The
 * constructor keeps the API, parameters and command object and sets SliceSize from writePageSize,
 * but no other member uses them.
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
    public class AlgoBriteroPsoc6MetadataVerify : IConsumeDataV3
    {
        private SwdBriteroPsoc6Parameters _params;
        private AlgoBriteroPsoc6Commands _BriteroPsoc6Commands;

        private Int64 _pageSize;
        private AlgoPhy.IAlgoFpgaApi _api;


        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        private bool _enabled = true;


        /// <summary>
        /// ChipID is accepted but not stored.
        /// </summary>
        public AlgoBriteroPsoc6MetadataVerify(AlgoPhy.IAlgoFpgaApi api, SwdBriteroPsoc6Parameters parameters, Int64 writePageSize, uint ChipID, AlgoBriteroPsoc6Commands BriteroPsoc6Commands)
        {
            _params = parameters;
            _api = api;
            // Goes through the property setter, which has the same effect as assigning _pageSize
            // directly.
            SliceSize = writePageSize;

            _BriteroPsoc6Commands = BriteroPsoc6Commands;
        }

        public string Name
        {
            get { return "Verify"; }
        }

        public bool ModifiesDevice
        {
            get { return false; }
        }

        public Int64 SliceSize
        {
            get { return _pageSize; }
            set { _pageSize = value; }
        }
        public void BeginWrite(IMultiSlice slice)
        {
            Logger.Info(" BeginWrite Verify Metadata " );

        }

        /// <summary>
        /// Slice contents are not compared here, so no data mismatch can make this step fail.
        /// </summary>
        public void EndWrite(IMultiSlice slice)
        {
            Logger.Info(" EndWrite Verify Metadata " );
        }


        public void BeginRange(IMemoryRegion region, long startSliceIndex)
        {
            Logger.Info(" BeginRange Verify Metadata " );
        }

 

        /// <summary>
        /// rangeCrcs is ignored.
        /// </summary>
        public void EndRange(int[] rangeCrcs)
        {
            Logger.Info(" EndRange Verify Metadata " );
        }

        public void EndRange()
        {
        }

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
