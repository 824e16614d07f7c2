/*
 * Reads the IMAGE_CERT token held as text in the shared data object, checks its payload, and then
 * verifies its signature against one of two public keys on the HSM. Payload checks come first
 * here: the exp claim must not be in the past, and if the payload carries a cy_pub_key, its
 * coordinates are written into BriteroPsoc6ImageCertPublicKey. The signature is tried with
 * BriteroPsoc6CypressPublicKeyHandle and, if that fails, with the OEM key handle. Success sets
 * BriteroPsoc6ReadingImageCertInitialized so later Runs on the same data object skip the step; any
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

    public class AlgoBriteroPsoc6ReadImageCertFile : IRun, IOperation
    {

        private readonly IAlgoFpgaApi _api;
        private SwdBriteroPsoc6Parameters _params;
        private AlgoBriteroPsoc6Commands _BriteroPsoc6Commands;
        private AlgoBriteroPsoc6Data _BriteroPsoc6Data;
        private uint _ChipID;
        private uint _FamilyID;
        private AlgoBriteroPsoc6Helper _BriteroPsoc6Helper;

        public AlgoBriteroPsoc6ReadImageCertFile(IAlgoFpgaApi api, SwdBriteroPsoc6Parameters parameter, uint ChipID, uint FamilyID, AlgoBriteroPsoc6Data BriteroPsoc6Data, AlgoBriteroPsoc6Commands BriteroPsoc6Commands, AlgoBriteroPsoc6Helper BriteroPsoc6Helper)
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
            // Skipped once the flag is set, or when the job process is not
            // SecurityProvisioningAndDataProgrammingVerify.
            if ((!_BriteroPsoc6Data.BriteroPsoc6ReadingImageCertInitialized) && (_params.JobProcess == (int)EllaRo.JobProgVerifyProcessBriteroPsoc6.SecurityProvisioningAndDataProgrammingVerify))
            {
                BriteroPsoc6ErrorCode imageCertErrorCode = BriteroPsoc6ErrorCode.ERROR_OK;
                SentriXScriptRpcFormatter formatter = new SentriXScriptRpcFormatter();
                uint rv = 0;
                byte[] encodedHeaderJWTDataBytes = Encoding.ASCII.GetBytes(_BriteroPsoc6Data.BriteroPsoc6JwtImageCert);

                // Same three-part split as the other token readers: fewer than three dot-separated
                // parts makes ElementAt throw, and extra parts are ignored.
                IEnumerable<byte[]> listOfEncodedDataBytes = _BriteroPsoc6Helper.SplitByteArray((byte)'.', encodedHeaderJWTDataBytes);
                byte[] encodedHdrBytes = listOfEncodedDataBytes.ElementAt(0);
                string encodedHdr = Encoding.ASCII.GetString(encodedHdrBytes);
                byte[] encodedPayloadBytes = listOfEncodedDataBytes.ElementAt(1);
                string encodedPayload = Encoding.ASCII.GetString(encodedPayloadBytes);
                byte[] encodedTotalSignBytes = listOfEncodedDataBytes.ElementAt(2);
                string encodedTotalSign = Encoding.ASCII.GetString(encodedTotalSignBytes);

                byte[] decodeSignValue = _BriteroPsoc6Helper.base64urldecode(encodedTotalSign);
                // The encoded payload is stored before any check, so it is replaced even if the
                // certificate is later rejected.
                _BriteroPsoc6Data.BriteroPsoc6ImageCertPayload = encodedPayload;
                byte[] payloadDecodedBytes = _BriteroPsoc6Helper.base64urldecode(encodedPayload);
                // A payload error skips signature verification entirely and goes straight to the
                // throw with that code.
                imageCertErrorCode = ImageCertProcessing(payloadDecodedBytes, formatter);

                if (imageCertErrorCode == BriteroPsoc6ErrorCode.ERROR_OK)
                {
                    // The signed input is the encoded header and payload joined by a dot, exactly
                    // as taken from the token.
                    string encodedData = encodedHdr + "." + encodedPayload;
                    byte[] dataBytes = Encoding.ASCII.GetBytes(encodedData);

                    // ECDSA with SHA-256. The first handle is tried alone, and the OEM handle,
                    // which the ROT_AUTH step creates, is tried only if the first one rejects. A
                    // match with either key is enough.
                    bool retVal = _BriteroPsoc6Data.Ref.HsmCall.Verify("CKM_ECDSA_SHA256",_BriteroPsoc6Data.BriteroPsoc6CypressPublicKeyHandle, dataBytes, decodeSignValue);
                    if (!retVal)
                    {
                        retVal = _BriteroPsoc6Data.Ref.HsmCall.Verify("CKM_ECDSA_SHA256", _BriteroPsoc6Data.BriteroPsoc6OemPublicKeyHandle, dataBytes, decodeSignValue);
                        
                    }

                    if (!retVal)
                    {
                        imageCertErrorCode = BriteroPsoc6ErrorCode.ERROR_READ_IMAGE_CERT_FILE_SIGNATURE_VALIDATION;
                    }
                    else
                    {
                        imageCertErrorCode = BriteroPsoc6ErrorCode.ERROR_OK;
                        _BriteroPsoc6Data.BriteroPsoc6ReadingImageCertInitialized = true;
                    }
                }

                if (imageCertErrorCode != BriteroPsoc6ErrorCode.ERROR_OK)
                {                    
                    // As in the other readers, the masks split the composite code into four
                    // fields, each printed through the enum cast.
                    uint appLevel1_errcode = ((uint)imageCertErrorCode) & AlgoBriteroPsoc6Data.MASK_TOP_LEVEL_RC;
                    uint appLevel2_errcode = ((uint)imageCertErrorCode) & AlgoBriteroPsoc6Data.MASK_LEVEL_2_RC;
                    uint appLevel3_errcode = ((uint)imageCertErrorCode) & AlgoBriteroPsoc6Data.MASK_LEVEL_3_RC;
                    uint appLevel4_errcode = ((uint)imageCertErrorCode) & AlgoBriteroPsoc6Data.MASK_LEVEL_4_RC;
                    throw new ViperException(ErrorCodes.VERIFICATION_FAILED, string.Format(" DUT{0} -  Read IMAGE_CERT File. SysCall error: 0x{1:X8}, Application level-1 error: {2}, Application level-2 error: {3}, Application level-3 error: {4}, Application level-4 error: {5}", _params.DutId, rv, (BriteroPsoc6ErrorCode)appLevel1_errcode, (BriteroPsoc6ErrorCode)appLevel2_errcode, (BriteroPsoc6ErrorCode)appLevel3_errcode, (BriteroPsoc6ErrorCode)appLevel4_errcode));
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
            get { return "Read IMAGE_CERT file"; }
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
        /// Checks the decoded payload and returns the first problem found. A missing "exp" gives
        /// ERROR_IMAGE_CERT_PROCESSING_EXP_NAME, and an expiry earlier than now returns
        /// ERROR_IMAGE_CERT_PROCESSING_EXPIRED at once. A missing cy_pub_key is accepted. A present
        /// cy_pub_key must hold crv, kty, use, x and y, checked in that order, and only then is the
        /// key copied into the shared data object.
        /// </summary>
        public BriteroPsoc6ErrorCode ImageCertProcessing(byte[] data, SentriXScriptRpcFormatter formatter)
        {

            BriteroPsoc6ErrorCode retVal = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;

            Dictionary<string, object> outputMessage = formatter.FormatScriptResponseWithoutAddingContext(data);

            DateTime localtime;
            DateTime dateInUtc;
            // DateTime.UtcNow already has Utc kind, so ToUniversalTime returns it unchanged. tDiff
            // is whole seconds since the Unix epoch, truncated by integer division.
            localtime = DateTime.UtcNow;
            dateInUtc = localtime.ToUniversalTime();
            // For example, a current time 90.5 seconds after the epoch gives tDiff 90; an exp of
            // 89 is then expired, while 90 or more passes.
            long tDiff = ((dateInUtc.Ticks - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks)) / TimeSpan.TicksPerSecond;

            object objExpVal = 0;
            if (!outputMessage.TryGetValue("exp", out objExpVal))
            {
                retVal = BriteroPsoc6ErrorCode.ERROR_IMAGE_CERT_PROCESSING_EXP_NAME;
            }
            else
            {
                // Only Int64 and Int32 values are compared; an exp of any other type skips the
                // expiry check, and processing continues.
                if (objExpVal.GetType() == typeof(System.Int64))
                {
                    if ((long)objExpVal < tDiff)
                    {
                        return BriteroPsoc6ErrorCode.ERROR_IMAGE_CERT_PROCESSING_EXPIRED;
                    }
                }
                else if (objExpVal.GetType() == typeof(Int32))
                {
                    if ((int)objExpVal < tDiff)
                    {
                        return BriteroPsoc6ErrorCode.ERROR_IMAGE_CERT_PROCESSING_EXPIRED;
                    }
                }

                // Expiry check completed.

                object objectOemPubKey = null;
                // Without cy_pub_key the payload is accepted and BriteroPsoc6ImageCertPublicKey is
                // left as it was.
                if (!outputMessage.TryGetValue("cy_pub_key", out objectOemPubKey))
                {
                    Console.WriteLine(" -------> JWT does not contain 'cy_pub_key' !!! <--------- ");
                    retVal = BriteroPsoc6ErrorCode.ERROR_OK;
                }
                else
                {
                    Dictionary<string, string> oemPubKeyDict = _BriteroPsoc6Helper.ToDictionary<String>(objectOemPubKey);
                    String oemPubKey_Crv = null;
                    String oemPubKey_kty = null;
                    String oemPubKey_use = null;
                    String oemPubKey_x = null;
                    String oemPubKey_y = null;

                    // crv, kty and use must be present, but their values are never read; only x
                    // and y are used.
                    if (!oemPubKeyDict.TryGetValue("crv", out oemPubKey_Crv))
                    {
                        retVal = BriteroPsoc6ErrorCode.ERROR_IMAGE_CERT_PROCESSING_PUBKEY_CRV;
                    }
                    else if (!oemPubKeyDict.TryGetValue("kty", out oemPubKey_kty))
                    {
                        retVal = BriteroPsoc6ErrorCode.ERROR_IMAGE_CERT_PROCESSING_PUBKEY_KTY;
                    }
                    else if (!oemPubKeyDict.TryGetValue("use", out oemPubKey_use))
                    {
                        retVal = BriteroPsoc6ErrorCode.ERROR_IMAGE_CERT_PROCESSING_PUBKEY_USE;
                    }                    
                    else if (!oemPubKeyDict.TryGetValue("x", out oemPubKey_x))
                    {
                        retVal = BriteroPsoc6ErrorCode.ERROR_IMAGE_CERT_PROCESSING_PUBKEY_X;
                    }
                    else if (!oemPubKeyDict.TryGetValue("y", out oemPubKey_y))
                    {
                        retVal = BriteroPsoc6ErrorCode.ERROR_IMAGE_CERT_PROCESSING_PUBKEY_Y;
                    }
                    else
                    {
                        byte[] decodedXBytes = _BriteroPsoc6Helper.base64urldecode(oemPubKey_x);
                        byte[] decodedYBytes = _BriteroPsoc6Helper.base64urldecode(oemPubKey_y);
                        // Builds a 65-byte uncompressed elliptic-curve point: byte 0 is 0x04, X
                        // fills bytes 1 to 32 and Y fills bytes 33 to 64. The target array must
                        // already hold at least 65 bytes. A decoded coordinate shorter than 32
                        // bytes makes Array.Copy throw, and longer ones are cut to their first 32
                        // bytes.
                        _BriteroPsoc6Data.BriteroPsoc6ImageCertPublicKey[0] = (byte)0x04;
                        Array.Copy(decodedXBytes, 0, _BriteroPsoc6Data.BriteroPsoc6ImageCertPublicKey, 1, 32);
                        Array.Copy(decodedYBytes, 0, _BriteroPsoc6Data.BriteroPsoc6ImageCertPublicKey, 33, 32);

                        retVal = BriteroPsoc6ErrorCode.ERROR_OK;
                    }
                }
                
            }

            return retVal;


        }

        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();
    }

}

// end of namespace 
