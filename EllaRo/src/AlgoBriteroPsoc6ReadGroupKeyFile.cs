/*
 * Reads the OEM group-key token held as text in the shared data object, verifies its signature on
 * the HSM with the OEM public key handle, and checks that its payload type matches
 * _FORMAT_TYPE_OEM_GRP_PRIV_KEY. The token is split on '.' into header, payload and signature, and
 * the header and payload, rejoined, are the bytes that get verified. Success sets
 * BriteroPsoc6ReadingGroupKeyInitialized, so later Runs on the same data object do nothing. Any
 * failure throws a ViperException and leaves the flag false, so the step can run again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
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

    public class AlgoBriteroPsoc6ReadGroupKeyFile : IRun, IOperation
    {

        private readonly IAlgoFpgaApi _api;
        private SwdBriteroPsoc6Parameters _params;
        private AlgoBriteroPsoc6Commands _BriteroPsoc6Commands;
        private AlgoBriteroPsoc6Data _BriteroPsoc6Data;
        private uint _ChipID;
        private uint _FamilyID;
        private AlgoBriteroPsoc6Helper _BriteroPsoc6Helper;

        public AlgoBriteroPsoc6ReadGroupKeyFile(IAlgoFpgaApi api, SwdBriteroPsoc6Parameters parameter, uint ChipID, uint FamilyID, AlgoBriteroPsoc6Data BriteroPsoc6Data, AlgoBriteroPsoc6Commands BriteroPsoc6Commands, AlgoBriteroPsoc6Helper BriteroPsoc6Helper)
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
            // Runs only once per data object and only in the
            // SecurityProvisioningAndDataProgrammingVerify job process; otherwise Run returns
            // without touching anything.
            if ((!_BriteroPsoc6Data.BriteroPsoc6ReadingGroupKeyInitialized) && (_params.JobProcess == (int)EllaRo.JobProgVerifyProcessBriteroPsoc6.SecurityProvisioningAndDataProgrammingVerify))
            {
                BriteroPsoc6ErrorCode groupKeyErrorCode = BriteroPsoc6ErrorCode.ERROR_OK;
                SentriXScriptRpcFormatter formatter = new SentriXScriptRpcFormatter();
                byte[] encodedHeaderJWTDataBytes = Encoding.ASCII.GetBytes(_BriteroPsoc6Data.BriteroPsoc6JwtOemGrpKeys);
                uint rv = 0;

                // The token must have at least three dot-separated parts, or ElementAt throws
                // ArgumentOutOfRangeException; parts after the third are ignored. For
                // "aaa.bbb.ccc" the parts are aaa, bbb and ccc.
                IEnumerable<byte[]> listOfEncodedDataBytes = _BriteroPsoc6Helper.SplitByteArray((byte)'.', encodedHeaderJWTDataBytes);
                byte[] encodedGrpHdrBytes = listOfEncodedDataBytes.ElementAt(0);
                string encodedGrpHdr = Encoding.ASCII.GetString(encodedGrpHdrBytes);
                byte[] encodedGrpPayloadBytes = listOfEncodedDataBytes.ElementAt(1);
                string encodedGrpPayload = Encoding.ASCII.GetString(encodedGrpPayloadBytes);
                byte[] encodedTotalSignBytes = listOfEncodedDataBytes.ElementAt(2);
                string encodedTotalSign = Encoding.ASCII.GetString(encodedTotalSignBytes);

                // The payload is decoded now but only parsed after the signature check passes.
                byte[] decodedGrpPayloadBytes = _BriteroPsoc6Helper.base64urldecode(encodedGrpPayload);
                byte[] decodedSignValue = _BriteroPsoc6Helper.base64urldecode(encodedTotalSign);
                // The still-encoded payload is stored in the shared data object before the
                // signature is checked, so it is replaced even when verification fails.
                _BriteroPsoc6Data.BriteroPsoc6JwtOemGrpKeyPayload = encodedGrpPayload;
                // The signed input is the header and payload exactly as they appear in the token,
                // rejoined with a dot, not the decoded bytes; for "aaa.bbb.ccc" it is the ASCII
                // bytes of "aaa.bbb".
                string encodedData = encodedGrpHdr + "." + encodedGrpPayload;

                byte[] dataBytes = Encoding.ASCII.GetBytes(encodedData);
                // ECDSA with SHA-256 over those bytes, using the HSM object behind
                // BriteroPsoc6OemPublicKeyHandle. The ROT_AUTH step's Run creates that handle from
                // the key it parses, so that step must come before this one on the same data
                // object.
                bool retVal = _BriteroPsoc6Data.Ref.HsmCall.Verify("CKM_ECDSA_SHA256", _BriteroPsoc6Data.BriteroPsoc6OemPublicKeyHandle, dataBytes, decodedSignValue);
                Console.WriteLine(" Group Key: Value from Verify Signature : {0} ", retVal);

                if (!retVal)
                {
                    groupKeyErrorCode = BriteroPsoc6ErrorCode.ERROR_GROUP_KEY_FILE_SIGNATURE_VALIDATION;
                }
                else
                {
                    // Payload checks run only after a valid signature, and the flag is set only
                    // when they also pass.
                    groupKeyErrorCode = GroupKeyProcessing(decodedGrpPayloadBytes, formatter);
                    if (groupKeyErrorCode == BriteroPsoc6ErrorCode.ERROR_OK)
                    {
                        groupKeyErrorCode = BriteroPsoc6ErrorCode.ERROR_OK;
                        _BriteroPsoc6Data.BriteroPsoc6ReadingGroupKeyInitialized = true;
                    }
                }

                if (groupKeyErrorCode != BriteroPsoc6ErrorCode.ERROR_OK)
                {                    
                    // Each mask keeps one field of the composite error code. The four results are
                    // printed through the enum cast, by name where a member matches and as a
                    // number otherwise.
                    uint appLevel1_errcode = ((uint)groupKeyErrorCode) & AlgoBriteroPsoc6Data.MASK_TOP_LEVEL_RC;
                    uint appLevel2_errcode = ((uint)groupKeyErrorCode) & AlgoBriteroPsoc6Data.MASK_LEVEL_2_RC;
                    uint appLevel3_errcode = ((uint)groupKeyErrorCode) & AlgoBriteroPsoc6Data.MASK_LEVEL_3_RC;
                    uint appLevel4_errcode = ((uint)groupKeyErrorCode) & AlgoBriteroPsoc6Data.MASK_LEVEL_4_RC;
                    throw new ViperException(ErrorCodes.VERIFICATION_FAILED, string.Format(" DUT{0} -  Read OEM Group Key File. SysCall error: 0x{1:X8}, Application level-1 error: {2}, Application level-2 error: {3}, Application level-3 error: {4}, Application level-4 error: {5}", _params.DutId, rv, (BriteroPsoc6ErrorCode)appLevel1_errcode, (BriteroPsoc6ErrorCode)appLevel2_errcode, (BriteroPsoc6ErrorCode)appLevel3_errcode, (BriteroPsoc6ErrorCode)appLevel4_errcode));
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
            get { return "Read OEM private Group Key file"; }
        }

        public bool ModifiesDevice
        {
            get { return false; }
        }

        public bool RunSerial
        {
            // True here, unlike the power-up and entrance-exam steps, which report false.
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


        /// <summary>
        /// Parses the decoded payload into a key/value map. It returns
        /// ERROR_GROUP_KEY_PROCESSING_TYPE when there is no "type" entry,
        /// ERROR_GROUP_KEY_PROCESSING_TYPE_INVALID when the entry differs from
        /// _FORMAT_TYPE_OEM_GRP_PRIV_KEY, and ERROR_OK on a match. It does not change the shared
        /// data object.
        /// </summary>
        public BriteroPsoc6ErrorCode GroupKeyProcessing(byte[] data, SentriXScriptRpcFormatter formatter)
        {

            BriteroPsoc6ErrorCode retVal = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;

            Dictionary<string, object> outputMessage = formatter.FormatScriptResponseWithoutAddingContext(data);

            object objectFormatType = null;
            if (!outputMessage.TryGetValue("type", out objectFormatType))
            {
                retVal = BriteroPsoc6ErrorCode.ERROR_GROUP_KEY_PROCESSING_TYPE;
            }
            else
            {
                String formatType = (string)objectFormatType;
                Console.WriteLine(" Group Key: Type : {0} ", formatType);
                // The comparison ignores case, so a type that differs from the constant only in
                // letter case still passes.
                if (!formatType.Equals(AlgoBriteroPsoc6Data._FORMAT_TYPE_OEM_GRP_PRIV_KEY, StringComparison.OrdinalIgnoreCase))
                {
                    retVal = BriteroPsoc6ErrorCode.ERROR_GROUP_KEY_PROCESSING_TYPE_INVALID;
                }
                else
                {
                    retVal = BriteroPsoc6ErrorCode.ERROR_OK;
                }
            }
            return retVal;
        }

        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();
    }
}
