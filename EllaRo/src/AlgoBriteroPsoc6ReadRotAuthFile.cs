/*
 * Reads the ROT_AUTH token held as text in the shared data object; it carries the OEM public key
 * that the group-key and image-certificate steps verify with. Run splits the token and lets
 * RotAuthProcessing check the payload and copy the OEM key into BriteroPsoc6OemPublicKey. It then
 * loads that key into the HSM as BriteroPsoc6OemPublicKeyHandle and verifies the token's own
 * signature with it. Only then is the encoded payload handed to ProcessRotAuth on the commands
 * object. Success sets BriteroPsoc6ReadingRotAuthInitialized so later Runs skip the step, and any
 * failure throws a ViperException.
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

    public class AlgoBriteroPsoc6ReadRotAuthFile : IRun, IOperation
    {

        private readonly IAlgoFpgaApi _api;
        private SwdBriteroPsoc6Parameters _params;
        private AlgoBriteroPsoc6Commands _BriteroPsoc6Commands;
        private AlgoBriteroPsoc6Data _BriteroPsoc6Data;
        private uint _ChipID;
        private uint _FamilyID;
        private AlgoBriteroPsoc6Helper _BriteroPsoc6Helper;

        public AlgoBriteroPsoc6ReadRotAuthFile(IAlgoFpgaApi api, SwdBriteroPsoc6Parameters parameter, uint ChipID, uint FamilyID, AlgoBriteroPsoc6Data BriteroPsoc6Data, AlgoBriteroPsoc6Commands BriteroPsoc6Commands, AlgoBriteroPsoc6Helper BriteroPsoc6Helper)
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
            // Runs once per data object, and only in the
            // SecurityProvisioningAndDataProgrammingVerify job process.
            if ((!_BriteroPsoc6Data.BriteroPsoc6ReadingRotAuthInitialized) && (_params.JobProcess == (int)EllaRo.JobProgVerifyProcessBriteroPsoc6.SecurityProvisioningAndDataProgrammingVerify))
            {
                BriteroPsoc6ErrorCode rotAuthErrorCode = BriteroPsoc6ErrorCode.ERROR_OK;
                SentriXScriptRpcFormatter formatter = new SentriXScriptRpcFormatter();
                uint rv = 0;
                byte[] encodedHeaderJWTDataBytes = Encoding.ASCII.GetBytes(_BriteroPsoc6Data.BriteroPsoc6JwtRotAuth);

                // Split into header, payload and signature on '.'; fewer than three parts makes
                // ElementAt throw.
                IEnumerable<byte[]> listOfEncodedDataBytes = _BriteroPsoc6Helper.SplitByteArray((byte)'.', encodedHeaderJWTDataBytes);
                byte[] encodedHdrBytes = listOfEncodedDataBytes.ElementAt(0);
                string encodedHdr = Encoding.ASCII.GetString(encodedHdrBytes);
                byte[] encodedPayloadBytes = listOfEncodedDataBytes.ElementAt(1);
                string encodedPayload = Encoding.ASCII.GetString(encodedPayloadBytes);
                byte[] encodedTotalSignBytes = listOfEncodedDataBytes.ElementAt(2);
                string encodedTotalSign = Encoding.ASCII.GetString(encodedTotalSignBytes);

                byte[] decodeSignValue = _BriteroPsoc6Helper.base64urldecode(encodedTotalSign);
                byte[] payloadDecodedBytes = _BriteroPsoc6Helper.base64urldecode(encodedPayload);

                // Must come before the HSM object is created below, because this call is what
                // fills BriteroPsoc6OemPublicKey. On a payload error, no HSM object is created.
                rotAuthErrorCode = RotAuthProcessing(payloadDecodedBytes, formatter);

                if (rotAuthErrorCode == BriteroPsoc6ErrorCode.ERROR_OK)
                {
                    string encodedData = encodedHdr + "." + encodedPayload;
                    byte[] dataBytes = Encoding.ASCII.GetBytes(encodedData);

                    // Replaces the handle in the shared data object that the group-key and
                    // image-certificate steps verify with, so the key from this token becomes the
                    // one those steps use. The handle is replaced before the signature check, so
                    // it holds this key even if the check below fails.
                    _BriteroPsoc6Data.BriteroPsoc6OemPublicKeyHandle = _BriteroPsoc6Data.Ref.HsmCall.CreateObjectFromBinary("ECDSA_PUBLIC_KEY_TEMPLATE", _BriteroPsoc6Data.BriteroPsoc6OemPublicKey);
                    // The token is checked with the key it carries itself; the signed input is the
                    // encoded header and payload joined by a dot.
                    bool retVal = _BriteroPsoc6Data.Ref.HsmCall.Verify("CKM_ECDSA_SHA256", _BriteroPsoc6Data.BriteroPsoc6OemPublicKeyHandle, dataBytes, decodeSignValue);
                    if (!retVal)
                    {
                        rotAuthErrorCode = BriteroPsoc6ErrorCode.ERROR_READ_ROT_AUTH_FILE_SIGNATURE_VALIDATION;
                    }
                    else
                    {
                        // Handed the still-encoded payload, not the decoded bytes; the flag is set
                        // only when this call returns ERROR_OK.
                        rotAuthErrorCode = _BriteroPsoc6Commands.ProcessRotAuth(_params, _BriteroPsoc6Data, _BriteroPsoc6Helper, encodedPayload);

                        if (rotAuthErrorCode == BriteroPsoc6ErrorCode.ERROR_OK)
                        {
                            rotAuthErrorCode = BriteroPsoc6ErrorCode.ERROR_OK;
                            _BriteroPsoc6Data.BriteroPsoc6ReadingRotAuthInitialized = true;
                        }
                    }
                }

                if (rotAuthErrorCode != BriteroPsoc6ErrorCode.ERROR_OK)
                {
                    // Each mask keeps one field of the composite code, and each field is printed
                    // through the enum cast, by name or as a number.
                    uint appLevel1_errcode = ((uint)rotAuthErrorCode) & AlgoBriteroPsoc6Data.MASK_TOP_LEVEL_RC;
                    uint appLevel2_errcode = ((uint)rotAuthErrorCode) & AlgoBriteroPsoc6Data.MASK_LEVEL_2_RC;
                    uint appLevel3_errcode = ((uint)rotAuthErrorCode) & AlgoBriteroPsoc6Data.MASK_LEVEL_3_RC;
                    uint appLevel4_errcode = ((uint)rotAuthErrorCode) & AlgoBriteroPsoc6Data.MASK_LEVEL_4_RC;
                    throw new ViperException(ErrorCodes.VERIFICATION_FAILED, string.Format(" DUT{0} -  Read ROT_AUTH File. SysCall error: 0x{1:X8}, Application level-1 error: {2}, Application level-2 error: {3}, Application level-3 error: {4}, Application level-4 error: {5}", _params.DutId, rv, (BriteroPsoc6ErrorCode)appLevel1_errcode, (BriteroPsoc6ErrorCode)appLevel2_errcode, (BriteroPsoc6ErrorCode)appLevel3_errcode, (BriteroPsoc6ErrorCode)appLevel4_errcode));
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
            get { return "Read ROT_AUTH file"; }
        }

        public bool ModifiesDevice
        {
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


        /// <summary>
        /// Checks the decoded payload and returns the first problem it finds, each with its own
        /// error code. The "type" entry must exist and match _FORMAT_TYPE_OEM_ROT_AUTH, ignoring
        /// case. Then oem_pub_key must hold crv, kty, use, x and y. Then hsm_pub_key must hold crv,
        /// kty, x and y, and its coordinates must equal the stored HSM public key. ERROR_OK is
        /// returned only when all of these pass.
        /// </summary>
        public BriteroPsoc6ErrorCode RotAuthProcessing(byte[] data, SentriXScriptRpcFormatter formatter)
        {

            BriteroPsoc6ErrorCode retVal = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;

            Dictionary<string, object> outputMessage = formatter.FormatScriptResponseWithoutAddingContext(data);

            object objectFormatType = null;
            if (!outputMessage.TryGetValue("type", out objectFormatType))
            {
                retVal = BriteroPsoc6ErrorCode.ERROR_ROT_AUTH_PROCESSING_TYPE;
            }
            else
            {
                String formatType = (string)objectFormatType;
                // Ignores case, so a type that differs from the constant only in letter case is
                // accepted.
                if (!formatType.Equals(AlgoBriteroPsoc6Data._FORMAT_TYPE_OEM_ROT_AUTH, StringComparison.OrdinalIgnoreCase))
                {
                    retVal = BriteroPsoc6ErrorCode.ERROR_ROT_AUTH_PROCESSING_TYPE_INVALID;
                }
                else
                {
                    object objectOemPubKey = null;
                    if (!outputMessage.TryGetValue("oem_pub_key", out objectOemPubKey))
                    {
                        retVal = BriteroPsoc6ErrorCode.ERROR_ROT_AUTH_PROCESSING_OEMPUBKEY_NAME;
                    }
                    else
                    {
                        Dictionary<string, string> oemPubKeyDict = _BriteroPsoc6Helper.ToDictionary<String>(objectOemPubKey);
                        String oemPubKey_Crv = null;
                        String oemPubKey_kty = null;
                        String oemPubKey_use = null;
                        String oemPubKey_x = null;
                        String oemPubKey_y = null;

                        // Only the presence of crv, kty and use is checked; their values are never
                        // read.
                        if (!oemPubKeyDict.TryGetValue("crv", out oemPubKey_Crv))
                        {
                            retVal = BriteroPsoc6ErrorCode.ERROR_ROT_AUTH_PROCESSING_OEMPUBKEY_CRV;
                        }
                        else if (!oemPubKeyDict.TryGetValue("kty", out oemPubKey_kty))
                        {
                            retVal = BriteroPsoc6ErrorCode.ERROR_ROT_AUTH_PROCESSING_OEMPUBKEY_KTY;
                        }
                        else if (!oemPubKeyDict.TryGetValue("use", out oemPubKey_use))
                        {
                            retVal = BriteroPsoc6ErrorCode.ERROR_ROT_AUTH_PROCESSING_OEMPUBKEY_USE;
                        }
                        else if (!oemPubKeyDict.TryGetValue("x", out oemPubKey_x))
                        {
                            retVal = BriteroPsoc6ErrorCode.ERROR_ROT_AUTH_PROCESSING_OEMPUBKEY_X;
                        }
                        else if (!oemPubKeyDict.TryGetValue("y", out oemPubKey_y))
                        {
                            retVal = BriteroPsoc6ErrorCode.ERROR_ROT_AUTH_PROCESSING_OEMPUBKEY_Y;
                        }
                        else
                        {
                            byte[] decodedXBytes = _BriteroPsoc6Helper.base64urldecode(oemPubKey_x);
                            byte[] decodedYBytes = _BriteroPsoc6Helper.base64urldecode(oemPubKey_y);
                            // Writes the OEM key as a 65-byte uncompressed point: 0x04, then 32
                            // bytes of X, then 32 of Y. This happens before hsm_pub_key is
                            // checked, so the shared array holds this key even when a later check
                            // fails. Coordinates shorter than 32 bytes make Array.Copy throw.
                            _BriteroPsoc6Data.BriteroPsoc6OemPublicKey[0] = (byte)0x04;
                            Array.Copy(decodedXBytes, 0, _BriteroPsoc6Data.BriteroPsoc6OemPublicKey, 1, 32);
                            Array.Copy(decodedYBytes, 0, _BriteroPsoc6Data.BriteroPsoc6OemPublicKey, 33, 32);


                            object objectHsmPubKey = null;
                            if (!outputMessage.TryGetValue("hsm_pub_key", out objectHsmPubKey))
                            {
                                retVal = BriteroPsoc6ErrorCode.ERROR_ROT_AUTH_PROCESSING_HSMPUBKEY_NAME;
                            }
                            else
                            {
                                Dictionary<string, string> hsmPubKeyDict = _BriteroPsoc6Helper.ToDictionary<String>(objectHsmPubKey);
                                String hsmPubKey_Crv = null;
                                String hsmPubKey_kty = null;
                                String hsmPubKey_use = null;
                                String hsmPubKey_x = null;
                                String hsmPubKey_y = null;

                                if (!hsmPubKeyDict.TryGetValue("crv", out hsmPubKey_Crv))
                                {
                                    retVal = BriteroPsoc6ErrorCode.ERROR_ROT_AUTH_PROCESSING_HSMPUBKEY_CRV;
                                }
                                else if (!hsmPubKeyDict.TryGetValue("kty", out hsmPubKey_kty))
                                {
                                    retVal = BriteroPsoc6ErrorCode.ERROR_ROT_AUTH_PROCESSING_HSMPUBKEY_KTY;
                                }
                                else
                                {
                                    // Unlike in oem_pub_key, use is optional in hsm_pub_key: its
                                    // absence is only logged, and checking goes on.
                                    if (!hsmPubKeyDict.TryGetValue("use", out hsmPubKey_use))
                                    {
                                        Console.WriteLine(" --> JWT: hsm_pub_key_use is missing ");
                                        // Not exiting.
                                    }

                                    if (!hsmPubKeyDict.TryGetValue("x", out hsmPubKey_x))
                                    {
                                        retVal = BriteroPsoc6ErrorCode.ERROR_ROT_AUTH_PROCESSING_HSMPUBKEY_X;
                                    }
                                    else if (!hsmPubKeyDict.TryGetValue("y", out hsmPubKey_y))
                                    {
                                        retVal = BriteroPsoc6ErrorCode.ERROR_ROT_AUTH_PROCESSING_HSMPUBKEY_Y;
                                    }
                                    else
                                    {
                                        // The OEM coordinates are already copied into the shared
                                        // array, so these two variables can now hold the HSM ones.
                                        decodedXBytes = _BriteroPsoc6Helper.base64urldecode(hsmPubKey_x);
                                        decodedYBytes = _BriteroPsoc6Helper.base64urldecode(hsmPubKey_y);

                                        // A null stored HSM key gives its own error code before
                                        // any comparison is attempted.
                                        if (_BriteroPsoc6Data.BriteroPsoc6HsmPublicKey == null)
                                        {
                                            retVal = BriteroPsoc6ErrorCode.ERROR_ROT_AUTH_PROCESSING_HSM_KEY_IS_NULL_FOR_COMPARISON;
                                        }
                                        else
                                        {
                                            // The offsets passed treat the stored HSM key as X at
                                            // bytes 0 to 31 and Y at bytes 32 to 63, without the
                                            // 0x04 prefix that the OEM array has.
                                            bool isEqualX = _BriteroPsoc6Helper.CompareArrays(decodedXBytes, _BriteroPsoc6Data.BriteroPsoc6HsmPublicKey, 0, 0, 32);
                                            bool isEqualY = _BriteroPsoc6Helper.CompareArrays(decodedYBytes, _BriteroPsoc6Data.BriteroPsoc6HsmPublicKey, 0, 32, 32);

                                            // If either coordinate differs, the whole key fails
                                            // with ERROR_ROT_AUTH_PROCESSING_HSM_KEY_MISMATCH.
                                            if (!isEqualX || !isEqualY)
                                            {
                                                retVal = BriteroPsoc6ErrorCode.ERROR_ROT_AUTH_PROCESSING_HSM_KEY_MISMATCH;
                                            }
                                            else
                                            {
                                                retVal = BriteroPsoc6ErrorCode.ERROR_OK;
                                            }

                                        }

                                    }
                                }
                            }
                        }
                    }

                }
            }
            return retVal;
        }

        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();
    }

}

// end of namespace 
