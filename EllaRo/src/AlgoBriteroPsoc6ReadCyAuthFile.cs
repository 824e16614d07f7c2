/*
 * Checks the vendor's cy_auth token once per job run of the security-provisioning process. Run
 * splits the token at its dots and hands the decoded payload to CyAuthProcessing. Only if that
 * returns ERROR_OK does Run import the vendor key into the HSM and check the token's signature
 * with it. CyAuthProcessing fills BriteroPsoc6CypressPublicKey and BriteroPsoc6HsmPublicKey in the
 * shared AlgoBriteroPsoc6Data, and Run stores the HSM key handle there too. The entrance exam
 * reader verifies with that handle, so this step has to succeed first. A failure is thrown as a
 * ViperException carrying the error code split into four levels.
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
    /// Reads the cy_auth JWT of the chip vendor: checks its type and expiry, takes the vendor's
    /// public key and the HSM public key from it, and verifies its signature with the vendor's key.
    /// The later JWT steps verify with, or compare against, the keys it leaves.
    /// </summary>
    [Serializable]
    public class AlgoBriteroPsoc6ReadCyAuthFile : IRun, IOperation
    {
        private readonly IAlgoFpgaApi _api;
        private SwdBriteroPsoc6Parameters _params;
        private AlgoBriteroPsoc6Commands _BriteroPsoc6Commands;
        private AlgoBriteroPsoc6Data _BriteroPsoc6Data;
        private uint _ChipID;
        private uint _FamilyID;
        private AlgoBriteroPsoc6Helper _BriteroPsoc6Helper;

        public AlgoBriteroPsoc6ReadCyAuthFile(IAlgoFpgaApi api, SwdBriteroPsoc6Parameters parameter, uint ChipID, uint FamilyID, AlgoBriteroPsoc6Data BriteroPsoc6Data, AlgoBriteroPsoc6Commands BriteroPsoc6Commands, AlgoBriteroPsoc6Helper BriteroPsoc6Helper)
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
            // Work happens only while the token has not yet been accepted and the job is security
            // provisioning with data programming and verify; in any other job, or on a call after
            // success, Run returns without touching the data, and a failed attempt leaves the flag
            // false so the next call tries again.
            if ((!_BriteroPsoc6Data.BriteroPsoc6ReadingCyAuthInitialized) && (_params.JobProcess == (int)EllaRo.JobProgVerifyProcessBriteroPsoc6.SecurityProvisioningAndDataProgrammingVerify))
            {
                BriteroPsoc6ErrorCode cyAuthErrorCode = BriteroPsoc6ErrorCode.ERROR_OK;
                SentriXScriptRpcFormatter formatter = new SentriXScriptRpcFormatter();
                uint rv = 0;
                // A compact JWT is header.payload.signature, each part base64url; splitting on '.'
                // gives the three parts in that order, and ElementAt throws
                // ArgumentOutOfRangeException when the token has fewer than three.
                IEnumerable<byte[]> listOfEncodedDataBytes = _BriteroPsoc6Helper.SplitByteArray((byte)'.', Encoding.ASCII.GetBytes(_BriteroPsoc6Data.BriteroPsoc6JwtCyAuth));
                string encodedHdr = Encoding.ASCII.GetString(listOfEncodedDataBytes.ElementAt(0));
                string encodedPayload = Encoding.ASCII.GetString(listOfEncodedDataBytes.ElementAt(1));
                byte[] decodeSignValue = _BriteroPsoc6Helper.base64urldecode(Encoding.ASCII.GetString(listOfEncodedDataBytes.ElementAt(2)));

                // The payload checks come first because they fill BriteroPsoc6CypressPublicKey,
                // which the key import below reads.
                cyAuthErrorCode = CyAuthProcessing(_BriteroPsoc6Helper.base64urldecode(encodedPayload), formatter);

                if (cyAuthErrorCode == BriteroPsoc6ErrorCode.ERROR_OK)
                {
                    // The vendor's key signs the cy_auth itself, the image_cert and the entrance exam.
                    byte[] dataBytes = Encoding.ASCII.GetBytes(encodedHdr + "." + encodedPayload);
                    // Imports the 65-byte point as an ECDSA public key object and keeps the handle
                    // in the shared data; the handle is stored even when the signature check below
                    // then fails.
                    _BriteroPsoc6Data.BriteroPsoc6CypressPublicKeyHandle = _BriteroPsoc6Data.Ref.HsmCall.CreateObjectFromBinary("ECDSA_PUBLIC_KEY_TEMPLATE", _BriteroPsoc6Data.BriteroPsoc6CypressPublicKey);
                    // CKM_ECDSA_SHA256 hashes dataBytes with SHA-256 and checks decodeSignValue
                    // against it, so the token must carry a valid signature from the very key it
                    // contains; the keys copied by CyAuthProcessing stay in the shared data even
                    // when this fails.
                    if (!_BriteroPsoc6Data.Ref.HsmCall.Verify("CKM_ECDSA_SHA256", _BriteroPsoc6Data.BriteroPsoc6CypressPublicKeyHandle, dataBytes, decodeSignValue))
                    {
                        cyAuthErrorCode = BriteroPsoc6ErrorCode.ERROR_READ_CY_AUTH_FILE_SIGNATURE_VALIDATION;
                    }
                    else
                    {
                        _BriteroPsoc6Data.BriteroPsoc6ReadingCyAuthInitialized = true;
                    }
                }

                if (cyAuthErrorCode != BriteroPsoc6ErrorCode.ERROR_OK)
                {
                    // Each mask keeps one level of the composite code, and casting the masked
                    // value back to BriteroPsoc6ErrorCode lets the message print that level's
                    // member name, or its number when no member matches.
                    uint appLevel1_errcode = ((uint)cyAuthErrorCode) & AlgoBriteroPsoc6Data.MASK_TOP_LEVEL_RC;
                    uint appLevel2_errcode = ((uint)cyAuthErrorCode) & AlgoBriteroPsoc6Data.MASK_LEVEL_2_RC;
                    uint appLevel3_errcode = ((uint)cyAuthErrorCode) & AlgoBriteroPsoc6Data.MASK_LEVEL_3_RC;
                    uint appLevel4_errcode = ((uint)cyAuthErrorCode) & AlgoBriteroPsoc6Data.MASK_LEVEL_4_RC;
                    // The caller gets only VERIFICATION_FAILED as the code; the DUT id and the
                    // four level names are in the message text alone.
                    throw new ViperException(ErrorCodes.VERIFICATION_FAILED, string.Format(" DUT{0} -  Read CY_AUTH File. SysCall error: 0x{1:X8}, Application level-1 error: {2}, Application level-2 error: {3}, Application level-3 error: {4}, Application level-4 error: {5}", _params.DutId, rv, (BriteroPsoc6ErrorCode)appLevel1_errcode, (BriteroPsoc6ErrorCode)appLevel2_errcode, (BriteroPsoc6ErrorCode)appLevel3_errcode, (BriteroPsoc6ErrorCode)appLevel4_errcode));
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
            get { return "Read CY_AUTH file"; }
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

        /// <summary>
        /// Checks the payload's type and expiry, then copies cy_pub_key as 0x04|X|Y into
        /// BriteroPsoc6CypressPublicKey and hsm_pub_key as X|Y into BriteroPsoc6HsmPublicKey.
        /// </summary>
        public BriteroPsoc6ErrorCode CyAuthProcessing(byte[] data, SentriXScriptRpcFormatter formatter)
        {
            // The formatter turns the decoded payload into a map of members by name; each required
            // member that is missing ends the method with its own error code, in the order checked
            // below.
            Dictionary<string, object> outputMessage = formatter.FormatScriptResponseWithoutAddingContext(data);

            object objectFormatType = null;
            if (!outputMessage.TryGetValue("type", out objectFormatType))
                return BriteroPsoc6ErrorCode.ERROR_CY_AUTH_PROCESSING_TYPE;
            // The type must equal _FORMAT_TYPE_CY_AUTH ignoring case; a type value that is not a
            // string makes the cast throw InvalidCastException instead of returning a code.
            if (!((string)objectFormatType).Equals(AlgoBriteroPsoc6Data._FORMAT_TYPE_CY_AUTH, StringComparison.OrdinalIgnoreCase))
                return BriteroPsoc6ErrorCode.ERROR_CY_AUTH_PROCESSING_TYPE_INVALID;

            // exp is in seconds since 1970, as JWT has it.
            long tDiff = (DateTime.UtcNow.Ticks - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks) / TimeSpan.TicksPerSecond;
            object objExpVal = null;
            if (!outputMessage.TryGetValue("exp", out objExpVal))
                return BriteroPsoc6ErrorCode.ERROR_CY_AUTH_PROCESSING_EXP_NAME;
            // Expired means exp strictly below now: with now at 1000 s, exp 999 returns EXPIRED
            // while exp 1000 passes; Convert.ToInt64 turns a null exp into 0, which counts as
            // expired.
            if (Convert.ToInt64(objExpVal) < tDiff)
                return BriteroPsoc6ErrorCode.ERROR_CY_AUTH_PROCESSING_EXPIRED;

            object objectCyPubKey = null;
            if (!outputMessage.TryGetValue("cy_pub_key", out objectCyPubKey))
                return BriteroPsoc6ErrorCode.ERROR_CY_AUTH_PROCESSING_CYPUBKEY_NAME;
            // crv, kty and use must each be present, each with its own error code; their values
            // land in the scratch value and are not checked further.
            Dictionary<string, string> cyPubKeyDict = _BriteroPsoc6Helper.ToDictionary<String>(objectCyPubKey);
            String value = null;
            if (!cyPubKeyDict.TryGetValue("crv", out value))
                return BriteroPsoc6ErrorCode.ERROR_CY_AUTH_PROCESSING_CYPUBKEY_CRV;
            if (!cyPubKeyDict.TryGetValue("kty", out value))
                return BriteroPsoc6ErrorCode.ERROR_CY_AUTH_PROCESSING_CYPUBKEY_KTY;
            if (!cyPubKeyDict.TryGetValue("use", out value))
                return BriteroPsoc6ErrorCode.ERROR_CY_AUTH_PROCESSING_CYPUBKEY_USE;
            String cyPubKey_x = null;
            if (!cyPubKeyDict.TryGetValue("x", out cyPubKey_x))
                return BriteroPsoc6ErrorCode.ERROR_CY_AUTH_PROCESSING_CYPUBKEY_X;
            String cyPubKey_y = null;
            if (!cyPubKeyDict.TryGetValue("y", out cyPubKey_y))
                return BriteroPsoc6ErrorCode.ERROR_CY_AUTH_PROCESSING_CYPUBKEY_Y;
            // The key is 0x04, then 32 bytes of X, then 32 of Y: the 65-byte uncompressed point
            // form. Each coordinate must decode to at least 32 bytes or Array.Copy throws
            // ArgumentException, and bytes past 32 are dropped. This key is written before
            // hsm_pub_key is looked up, so a payload without hsm_pub_key still overwrites it.
            _BriteroPsoc6Data.BriteroPsoc6CypressPublicKey[0] = (byte)0x04;
            Array.Copy(_BriteroPsoc6Helper.base64urldecode(cyPubKey_x), 0, _BriteroPsoc6Data.BriteroPsoc6CypressPublicKey, 1, 32);
            Array.Copy(_BriteroPsoc6Helper.base64urldecode(cyPubKey_y), 0, _BriteroPsoc6Data.BriteroPsoc6CypressPublicKey, 33, 32);

            object objectHsmPubKey = null;
            if (!outputMessage.TryGetValue("hsm_pub_key", out objectHsmPubKey))
                return BriteroPsoc6ErrorCode.ERROR_CY_AUTH_PROCESSING_HSMPUBKEY_NAME;
            Dictionary<string, string> hsmPubKeyDict = _BriteroPsoc6Helper.ToDictionary<String>(objectHsmPubKey);
            if (!hsmPubKeyDict.TryGetValue("crv", out value))
                return BriteroPsoc6ErrorCode.ERROR_CY_AUTH_PROCESSING_HSMPUBKEY_CRV;
            if (!hsmPubKeyDict.TryGetValue("kty", out value))
                return BriteroPsoc6ErrorCode.ERROR_CY_AUTH_PROCESSING_HSMPUBKEY_KTY;
            if (!hsmPubKeyDict.TryGetValue("use", out value))
                return BriteroPsoc6ErrorCode.ERROR_CY_AUTH_PROCESSING_HSMPUBKEY_USE;
            String hsmPubKey_x = null;
            if (!hsmPubKeyDict.TryGetValue("x", out hsmPubKey_x))
                return BriteroPsoc6ErrorCode.ERROR_CY_AUTH_PROCESSING_HSMPUBKEY_X;
            String hsmPubKey_y = null;
            if (!hsmPubKeyDict.TryGetValue("y", out hsmPubKey_y))
                return BriteroPsoc6ErrorCode.ERROR_CY_AUTH_PROCESSING_HSMPUBKEY_Y;
            // Unlike the vendor key there is no 0x04 prefix: X fills bytes 0 to 31 and Y bytes 32
            // to 63.
            Array.Copy(_BriteroPsoc6Helper.base64urldecode(hsmPubKey_x), 0, _BriteroPsoc6Data.BriteroPsoc6HsmPublicKey, 0, 32);
            Array.Copy(_BriteroPsoc6Helper.base64urldecode(hsmPubKey_y), 0, _BriteroPsoc6Data.BriteroPsoc6HsmPublicKey, 32, 32);
            return BriteroPsoc6ErrorCode.ERROR_OK;
        }

        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();
    }
}
