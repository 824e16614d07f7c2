/*
 * Checks the signature of the vendor's entrance exam token once per job run of the
 * security-provisioning process and keeps its still-encoded payload in the shared
 * AlgoBriteroPsoc6Data. Run verifies with BriteroPsoc6CypressPublicKeyHandle, the HSM handle that
 * the cy_auth reader stores, so that step must have succeeded before this one. On success Run
 * stores the payload and sets BriteroPsoc6ReadingEntranceExamInitialized, so later calls skip the
 * work. On failure it throws a ViperException with the error code split into four levels.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using AlgoFoundation;
using AlgoPhy;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;

namespace EllaRo
{
    /// <summary>
    /// Reads the entrance exam JWT of the chip vendor and verifies its signature with the vendor's
    /// key from cy_auth. Its payload is left encoded; the entrance exam step decodes and runs it.
    /// </summary>
    [Serializable]
    public class AlgoBriteroPsoc6ReadEntranceExamFile : IRun, IOperation
    {
        private readonly IAlgoFpgaApi _api;
        private SwdBriteroPsoc6Parameters _params;
        private AlgoBriteroPsoc6Commands _BriteroPsoc6Commands;
        private AlgoBriteroPsoc6Data _BriteroPsoc6Data;
        private uint _ChipID;
        private uint _FamilyID;
        private AlgoBriteroPsoc6Helper _BriteroPsoc6Helper;

        public AlgoBriteroPsoc6ReadEntranceExamFile(IAlgoFpgaApi api, SwdBriteroPsoc6Parameters parameter, uint ChipID, uint FamilyID, AlgoBriteroPsoc6Data BriteroPsoc6Data, AlgoBriteroPsoc6Commands BriteroPsoc6Commands, AlgoBriteroPsoc6Helper BriteroPsoc6Helper)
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
            // Nothing runs once the exam has been accepted, or when the job is not security
            // provisioning with data programming and verify; a failed check leaves the flag false,
            // so the next call tries again.
            if ((!_BriteroPsoc6Data.BriteroPsoc6ReadingEntranceExamInitialized) && (_params.JobProcess == (int)EllaRo.JobProgVerifyProcessBriteroPsoc6.SecurityProvisioningAndDataProgrammingVerify))
            {
                BriteroPsoc6ErrorCode entranceExamErrorCode = BriteroPsoc6ErrorCode.ERROR_OK;
                uint rv = 0;
                // Splits the compact JWT into its three base64url parts at the dots; a token with
                // fewer than three parts makes ElementAt throw.
                IEnumerable<byte[]> listOfEncodedDataBytes = _BriteroPsoc6Helper.SplitByteArray((byte)'.', Encoding.ASCII.GetBytes(_BriteroPsoc6Data.BriteroPsoc6JwtEntranceExam));
                string encodedHdr = Encoding.ASCII.GetString(listOfEncodedDataBytes.ElementAt(0));
                string encodedPayload = Encoding.ASCII.GetString(listOfEncodedDataBytes.ElementAt(1));
                byte[] decodeSignValue = _BriteroPsoc6Helper.base64urldecode(Encoding.ASCII.GetString(listOfEncodedDataBytes.ElementAt(2)));

                // The signature covers the encoded header, a dot and the encoded payload as ASCII,
                // so they are rejoined as text, not decoded.
                byte[] dataBytes = Encoding.ASCII.GetBytes(encodedHdr + "." + encodedPayload);
                // Unlike the cy_auth step, no payload member is checked here; the signature alone
                // decides.
                if (!_BriteroPsoc6Data.Ref.HsmCall.Verify("CKM_ECDSA_SHA256", _BriteroPsoc6Data.BriteroPsoc6CypressPublicKeyHandle, dataBytes, decodeSignValue))
                {
                    entranceExamErrorCode = BriteroPsoc6ErrorCode.ERROR_READ_ENTRANCE_EXAM_FILE_SIGNATURE_VALIDATION;
                }
                else
                {
                    // The payload is stored base64url-encoded, exactly as it stands in the token.
                    _BriteroPsoc6Data.BriteroPsoc6EntranceExamPayload = encodedPayload;
                    _BriteroPsoc6Data.BriteroPsoc6ReadingEntranceExamInitialized = true;
                }

                if (entranceExamErrorCode != BriteroPsoc6ErrorCode.ERROR_OK)
                {
                    // Each mask keeps one level of the composite code; the cast back to
                    // BriteroPsoc6ErrorCode prints that level's member name, or the number if none
                    // matches.
                    uint appLevel1_errcode = ((uint)entranceExamErrorCode) & AlgoBriteroPsoc6Data.MASK_TOP_LEVEL_RC;
                    uint appLevel2_errcode = ((uint)entranceExamErrorCode) & AlgoBriteroPsoc6Data.MASK_LEVEL_2_RC;
                    uint appLevel3_errcode = ((uint)entranceExamErrorCode) & AlgoBriteroPsoc6Data.MASK_LEVEL_3_RC;
                    uint appLevel4_errcode = ((uint)entranceExamErrorCode) & AlgoBriteroPsoc6Data.MASK_LEVEL_4_RC;
                    throw new ViperException(ErrorCodes.VERIFICATION_FAILED, string.Format(" DUT{0} -  Read ENTRANCE_EXAM File. SysCall error: 0x{1:X8}, Application level-1 error: {2}, Application level-2 error: {3}, Application level-3 error: {4}, Application level-4 error: {5}", _params.DutId, rv, (BriteroPsoc6ErrorCode)appLevel1_errcode, (BriteroPsoc6ErrorCode)appLevel2_errcode, (BriteroPsoc6ErrorCode)appLevel3_errcode, (BriteroPsoc6ErrorCode)appLevel4_errcode));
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
            // Hosts that name steps by IOperation.Name, as the example host's Step does, print
            // this text.
            get { return "Read ENTRANCE_EXAM file"; }
        }

        public bool ModifiesDevice
        {
            // Run uses only the token text and the HSM and sends nothing to the chip.
            get { return false; }
        }

        public bool RunSerial
        {
            get { return true; }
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
