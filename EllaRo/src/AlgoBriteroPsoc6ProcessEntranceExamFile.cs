/*
 * Runs the entrance-exam step of a provisioning job against one device, and does anything only
 * when the job process is SecurityProvisioningAndDataProgrammingVerify. It calls
 * GetPartialContentsOfEntranceExam and, only if that returns ERROR_OK, ProcessEntranceExam on the
 * shared commands object. Any non-OK code from either call ends in a ViperException carrying the
 * DUT id. Unlike the file-reading steps, no initialized flag guards it, so each Run repeats both
 * calls.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Web.Script.Serialization;
using System.Xml.Serialization;
using AlgoBase;
using AlgoBaseInterface;
using AlgoFoundation;
using AlgoPhy;
using AlgoSwd.Attributes;
using DataIO.Logger;
using DataIO.Viper;
using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;

namespace EllaRo
{
    [Serializable]

    public class AlgoBriteroPsoc6ProcessEntranceExamFile : IRun, IOperation
    {

        private readonly IAlgoFpgaApi _api;
        private SwdBriteroPsoc6Parameters _params;
        private AlgoBriteroPsoc6Commands _BriteroPsoc6Commands;
        private AlgoBriteroPsoc6Data _BriteroPsoc6Data;
        private uint _ChipID;
        private uint _FamilyID;
        private AlgoBriteroPsoc6Helper _BriteroPsoc6Helper;

        /// <summary>
        /// Keeps references to the caller's parameters, data, command and helper objects, so state
        /// written through the data object is shared with any other step built from the same
        /// objects.
        /// </summary>
        public AlgoBriteroPsoc6ProcessEntranceExamFile(IAlgoFpgaApi api, SwdBriteroPsoc6Parameters parameter, uint ChipID, uint FamilyID, AlgoBriteroPsoc6Data BriteroPsoc6Data, AlgoBriteroPsoc6Commands BriteroPsoc6Commands, AlgoBriteroPsoc6Helper BriteroPsoc6Helper)
        {
            _api = api;
            _params = parameter;
            _BriteroPsoc6Commands = BriteroPsoc6Commands;
            _BriteroPsoc6Data = BriteroPsoc6Data;
            _ChipID = ChipID;
            _FamilyID = FamilyID;
            _BriteroPsoc6Helper = BriteroPsoc6Helper;
        }



        public void Run()
        {
            if ((_params.JobProcess == (int)EllaRo.JobProgVerifyProcessBriteroPsoc6.SecurityProvisioningAndDataProgrammingVerify))
            {
            BriteroPsoc6ErrorCode entranceExamErrorCode = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;
            uint sysCallData = 0;

              // Both calls get BriteroPsoc6EntranceExamPayload as read from the shared data object
              // at call time, and the fetch has to succeed before processing is attempted.
              entranceExamErrorCode = _BriteroPsoc6Commands.GetPartialContentsOfEntranceExam(_params, _BriteroPsoc6Data, _BriteroPsoc6Helper, _BriteroPsoc6Data.BriteroPsoc6EntranceExamPayload);

              if (entranceExamErrorCode == BriteroPsoc6ErrorCode.ERROR_OK){
                // Runs only when the fetch returned ERROR_OK; a fetch error skips it and falls
                // through to the throw below with the fetch's own code.
                entranceExamErrorCode = _BriteroPsoc6Commands.ProcessEntranceExam(_params, _BriteroPsoc6Data, _BriteroPsoc6Helper, _BriteroPsoc6Data.BriteroPsoc6EntranceExamPayload, out sysCallData);
                if (entranceExamErrorCode == BriteroPsoc6ErrorCode.ERROR_OK){
                    entranceExamErrorCode = BriteroPsoc6ErrorCode.ERROR_OK;
                } 
              }

              
              if (entranceExamErrorCode != BriteroPsoc6ErrorCode.ERROR_OK)
            {
                // Only the level-4 field of the composite code survives the mask. The enum cast
                // prints its member name, or the bare number when no member has that value.
                uint appLevel1_errcode = ((uint)entranceExamErrorCode) & AlgoBriteroPsoc6Data.MASK_LEVEL_4_RC;
                throw new ViperException(ErrorCodes.VERIFICATION_FAILED, string.Format(" DUT{0} -  Processing Entrance Exam File. SysCall error: {1} - Device might be already provisioned.", _params.DutId, (BriteroPsoc6ErrorCode)appLevel1_errcode));
            }

            }

        }

        // Not implemented
        public bool Validate(Collection<DriverValidationError> errors)
        {
            return false;
        }

        public bool Optional => false;

        private bool _enabled = true;



        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public string Name
        {
            get { return "Processing Entrance Exam file"; }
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


        // Not implemented
        public byte[] GetData(byte[] dat)
        {
            return null;
        }

        // Not implemented
        public byte[] PutData(byte[] dat)
        {
            return null;
        }

        // Not implemented
        public string Get(string msg)
        {
            return null;
        }

        // Not implemented
        public string Put(string cmd)
        {
            return null;
        }

        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();
    }


}

// end of namespace 
