/*
 * Validates the device's signed response token and copies identity data from it into the shared
 * AlgoBriteroPsoc6Data. Run splits the token at '.', base64url-decodes the payload and hands it to
 * DevRspProcessing. That method parses the payload as JSON, stores the device public key, compares
 * the OEM key and product ID with stored values, parses die_id and stores dev_id. Only when it
 * returns OK does Run load the stored device key into the HSM and verify the ECDSA SHA-256
 * signature over "header.payload". A non-OK result first puts the module into an unusable state
 * and then throws; exceptions raised inside DevRspProcessing skip that step.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;
using AlgoBase;
using ViperExceptions;
using AlgoFoundation;
using AlgoPhy;
using System.Security.Cryptography;

namespace EllaRo
{
    [Serializable]
    public class AlgoBriteroPsoc6ReceiveAndProcessDevRsp : IRun, IOperation
    {
        /*---------Swd Debug------------*/
        private readonly IAlgoFpgaApi _api;
        private SwdBriteroPsoc6Parameters _params;
        private AlgoBriteroPsoc6Commands _BriteroPsoc6Commands;
        private AlgoBriteroPsoc6Data _BriteroPsoc6Data;
        private UInt32 _ChipID;
        private UInt32 _FamilyID;
        private AlgoBriteroPsoc6Helper _BriteroPsoc6Helper;
        /// <summary>
        /// The flash geometry fields are used only to pass on to PutModuleInUnusableState when the
        /// step fails.
        /// </summary>
        private UInt32 _MainFlashSize;
        private UInt32 _MainFlashRowSize;
        private UInt32 _WorkFlashSize;
        private UInt32 _WorkFlashRowSize;
        private UInt32 _MainFlashRowsPerSector;

        private bool _enabled = true;

        public AlgoBriteroPsoc6ReceiveAndProcessDevRsp(IAlgoFpgaApi api, SwdBriteroPsoc6Parameters parameter, UInt32 ChipID, UInt32 FamilyID,
        AlgoBriteroPsoc6Data BriteroPsoc6Data,
        UInt32 MainFlashSize, UInt32 MainFlashRowSize, UInt32 MainFlashRowsPerSector,
        UInt32 WorkFlashSize, UInt32 WorkFlashRowSize,
        AlgoBriteroPsoc6Commands BriteroPsoc6Commands, AlgoBriteroPsoc6Helper BriteroPsoc6Helper)
        {
            _api = api;
            _params = parameter;
            _BriteroPsoc6Commands = BriteroPsoc6Commands;
            _BriteroPsoc6Data = BriteroPsoc6Data;
            _ChipID = ChipID;
            _FamilyID = FamilyID;
            _BriteroPsoc6Helper = BriteroPsoc6Helper;
            _MainFlashSize = MainFlashSize;
            _MainFlashRowSize = MainFlashRowSize;
            _WorkFlashSize = WorkFlashSize;
            _WorkFlashRowSize = WorkFlashRowSize;
            _MainFlashRowsPerSector = MainFlashRowsPerSector;
        }

        //---------------------------------------------------------------------------------
        public void Run()
        {
            // Runs only for the secure-provisioning job process. For any other value Run does
            // nothing and never throws.
            if (_params.JobProcess == (int)EllaRo.JobProgVerifyProcessBriteroPsoc6.SecurityProvisioningAndDataProgrammingVerify)
            {
                BriteroPsoc6ErrorCode BriteroPsoc6ErrorPart = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;

                SentriXScriptRpcFormatter formatter = new SentriXScriptRpcFormatter();
                object[] OutputIntArray = new object[4];
                UInt32 ErrorCode = 0;

                // A missing response counts as an error, so it also leads to the unusable-state
                // call below.
                if (_BriteroPsoc6Data.BriteroPsoc6JwtDevResp == null)
                {
                    BriteroPsoc6ErrorPart = BriteroPsoc6ErrorCode.ERROR_DEV_RSP_DEVICE_RESPONSE_NULL;
                }
                else
                {
                    byte[] InputByteArray = System.Text.Encoding.ASCII.GetBytes(_BriteroPsoc6Data.BriteroPsoc6JwtDevResp);

                    // 46 is ASCII '.'. If the split yields fewer than three parts, ElementAt
                    // throws before the error handling below, so the module is not put into the
                    // unusable state.
                    IEnumerable<byte[]> sepParts = _BriteroPsoc6Helper.SplitByteArray(46, InputByteArray);

                    byte[] headerBytes = sepParts.ElementAt(0);
                    string header = System.Text.Encoding.ASCII.GetString(headerBytes);

                    byte[] payloadBytes = sepParts.ElementAt(1);
                    string payload = System.Text.Encoding.ASCII.GetString(payloadBytes);

                    byte[] signatureBytes = sepParts.ElementAt(2);
                    string signature = System.Text.Encoding.ASCII.GetString(signatureBytes);
                    byte[] decodedSignature = _BriteroPsoc6Helper.base64urldecode(signature);

                    // Unlike the signature, the payload is decoded because its JSON content is
                    // read. The signed text below still uses the encoded form.
                    byte[] decodedPayloadBytes = _BriteroPsoc6Helper.base64urldecode(payload);

                    // Must run before the HSM key object is created, because it fills
                    // BriteroPsoc6DevicePublicKey from the payload's dev_pub_key.
                    BriteroPsoc6ErrorPart = DevRspProcessing(decodedPayloadBytes, formatter);

                    if (BriteroPsoc6ErrorPart == BriteroPsoc6ErrorCode.ERROR_OK)
                    {
                        string TobeSignedStr = header + "." + payload;
                        byte[] TobeSignedBytes = System.Text.Encoding.ASCII.GetBytes(TobeSignedStr);

                        // The 0x04-prefixed X and Y bytes written by DevRspProcessing become an
                        // HSM object under this template name. The handle is kept on the shared
                        // data.
                        _BriteroPsoc6Data.BriteroPsoc6DevicePublicKeyHandle =
                           _BriteroPsoc6Data.Ref.HsmCall.CreateObjectFromBinary("ECDSA_PUBLIC_KEY_TEMPLATE", _BriteroPsoc6Data.BriteroPsoc6DevicePublicKey);

                        // Verification uses the device key just loaded from this response's own
                        // payload, not the OEM key handle used by the provisioning-request step.
                        bool bVerifyStatus = _BriteroPsoc6Data.Ref.HsmCall.Verify(
                         "CKM_ECDSA_SHA256",
                         _BriteroPsoc6Data.BriteroPsoc6DevicePublicKeyHandle,
                          TobeSignedBytes,
                          decodedSignature
                          );
                        if (bVerifyStatus == false)
                        {
                            BriteroPsoc6ErrorPart = BriteroPsoc6ErrorCode.ERROR_DEV_RSP_SIGNATURE_VALIDATION;
                        }
                        else
                        {
                            BriteroPsoc6ErrorPart = BriteroPsoc6ErrorCode.ERROR_OK;
                        }
                    }
                }
                // Every non-OK path, including the null-response case, reaches this point.
                if (BriteroPsoc6ErrorPart != BriteroPsoc6ErrorCode.ERROR_OK)
                {
                    UInt32 ec1 = (UInt32)BriteroPsoc6ErrorPart & AlgoBriteroPsoc6Data.MASK_TOP_LEVEL_RC;
                    UInt32 ec2 = (UInt32)BriteroPsoc6ErrorPart & AlgoBriteroPsoc6Data.MASK_LEVEL_2_RC;
                    UInt32 ec3 = (UInt32)BriteroPsoc6ErrorPart & AlgoBriteroPsoc6Data.MASK_LEVEL_3_RC;
                    UInt32 ec4 = (UInt32)BriteroPsoc6ErrorPart & AlgoBriteroPsoc6Data.MASK_LEVEL_4_RC;

                    // Runs before the exception is built, using the flash sizes given to the
                    // constructor. If this call throws, its exception replaces the one below.
                    _BriteroPsoc6Commands.PutModuleInUnusableState(_params, _BriteroPsoc6Data, _MainFlashSize, _MainFlashRowSize, _MainFlashRowsPerSector, _WorkFlashSize, _WorkFlashRowSize);

                    throw new ViperException(ErrorCodes.TestExecutionFailed,
                        string.Format(" DUT{0} -  Processing dev_rsp.jwt. SysCall error: 0x{1:X8}, Application level-1 error: {2}, Application level-2 error: {3}, Application level-3 error: {4}, Application level-4 error: {5}",
                         _params.DutId, ErrorCode, (BriteroPsoc6ErrorCode)ec1, (BriteroPsoc6ErrorCode)ec2, (BriteroPsoc6ErrorCode)ec3, (BriteroPsoc6ErrorCode)ec4
                        )
                    );
                }
            }
        }

        //---------------------------------------------------------------------------------      
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        //---------------------------------------------------------------------------------
        public bool Validate(Collection<DriverValidationError> errors)
        {
            return false; // by asyn MB we want to run serial!!!
        }

        //---------------------------------------------------------------------------------
        public bool Optional { get { return false; } }
        public bool Enabled { get { return _enabled; } set { _enabled = value; } }
        public string Name { get { return "Receive and Process dev_rsp.jwt"; } }
        public bool ModifiesDevice { get { return false; } }
        public bool RunSerial { get { return true; } }

        //---------------------------------------------------------------------------------
        public virtual bool Test(Collection<DriverValidationError> errors)
        {
            return false;
        }

        /// <summary>
        /// These IOperation members do nothing and return null.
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
        /// <summary>
        /// Returns ERROR_OK only after every section passes. A key or product-ID mismatch returns
        /// an error code. A missing or malformed field throws a ViperException whose message names
        /// the section that failed.
        /// </summary>
        public BriteroPsoc6ErrorCode DevRspProcessing(byte[] data, SentriXScriptRpcFormatter formatter)
        {
            BriteroPsoc6ErrorCode ErrorCode = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;

            // This call and the parse below sit outside the try blocks. An exception from either,
            // such as a JsonReaderException for text that is not JSON, propagates without the
            // DUT-prefixed message.
            formatter.FormatScriptResponseWithoutAddingContext(data);
            Newtonsoft.Json.Linq.JObject NewJson = Newtonsoft.Json.Linq.JObject.Parse(System.Text.Encoding.ASCII.GetString(data));

            try
            {
                // If dev_pub_key is absent, indexing the null token throws, and the catch below
                // rewraps the error.
                string x = (string)NewJson["dev_pub_key"]["x"];
                string y = (string)NewJson["dev_pub_key"]["y"];
                string use = (string)NewJson["dev_pub_key"]["use"];
                string kty = (string)NewJson["dev_pub_key"]["kty"];
                string crv = (string)NewJson["dev_pub_key"]["crv"];

                byte[] xBytes = _BriteroPsoc6Helper.base64urldecode(x);
                byte[] yBytes = _BriteroPsoc6Helper.base64urldecode(y);

                // Builds an uncompressed EC point of 65 bytes: 0x04, then 32 bytes of X at offset
                // 1 and 32 bytes of Y at offset 33. Array.Copy throws if X or Y decodes to fewer
                // than 32 bytes; bytes after the 32nd are ignored.
                _BriteroPsoc6Data.BriteroPsoc6DevicePublicKey[0] = 0x04;
                Array.Copy(xBytes, 0, _BriteroPsoc6Data.BriteroPsoc6DevicePublicKey, 1, 32);
                Array.Copy(yBytes, 0, _BriteroPsoc6Data.BriteroPsoc6DevicePublicKey, 33, 32);
            }
            catch (Exception ex)
            {
                throw new ViperException(ErrorCodes.TestExecutionFailed, string.Format(" DUT{0} -  Deserializing  dev_pub_key from dev_rsp.jwt. Exception: {1} ", _params.DutId, ex.Message));
            }

            try
            {
                string x = (string)NewJson["oem_pub_key"]["x"];
                string y = (string)NewJson["oem_pub_key"]["y"];
                string use = (string)NewJson["oem_pub_key"]["use"];
                string kty = (string)NewJson["oem_pub_key"]["kty"];
                string crv = (string)NewJson["oem_pub_key"]["crv"];

                byte[] xBytes = _BriteroPsoc6Helper.base64urldecode(x);
                byte[] yBytes = _BriteroPsoc6Helper.base64urldecode(y);

                // The offsets 1 and 33 match the 0x04-prefixed layout above, so the stored OEM key
                // is expected in that same 65-byte form.
                bool bPubKX = _BriteroPsoc6Helper.CompareArrays(xBytes, _BriteroPsoc6Data.BriteroPsoc6OemPublicKey, 0, 1, 32);
                bool bPubKY = _BriteroPsoc6Helper.CompareArrays(yBytes, _BriteroPsoc6Data.BriteroPsoc6OemPublicKey, 0, 33, 32);

                // A mismatch returns an error code instead of throwing, so Run still puts the
                // module into the unusable state.
                if ((!bPubKX) || (!bPubKY))
                {
                    ErrorCode = BriteroPsoc6ErrorCode.ERROR_DEVICE_RESPONSE_OEMPUBKEY_MISMATCH;
                    return ErrorCode;
                }
            }
            catch (Exception ex)
            {
                throw new ViperException(ErrorCodes.TestExecutionFailed, string.Format(" DUT{0} -  Deserializing  oem_pub_key from dev_rsp.jwt. Exception: {1} ", _params.DutId, ex.Message));
            }

            try
            {
                string lot = (string)NewJson["die_id"]["lot"];
                string waf = (string)NewJson["die_id"]["wafer"];
                string xpos = (string)NewJson["die_id"]["xpos"];
                string ypos = (string)NewJson["die_id"]["ypos"];
                string day = (string)NewJson["die_id"]["day"];
                string month = (string)NewJson["die_id"]["month"];
                string year = (string)NewJson["die_id"]["year"];

                // Byte.Parse throws OverflowException for values above 255 and FormatException for
                // text that is not a number, and the catch rewraps both. NumberStyles.Integer
                // allows surrounding whitespace and a leading sign.
                UInt32 Lot = UInt32.Parse(lot, System.Globalization.NumberStyles.Integer);
                Byte Wafer = Byte.Parse(waf, System.Globalization.NumberStyles.Integer);
                Byte Xpos = Byte.Parse(xpos, System.Globalization.NumberStyles.Integer);
                Byte Ypos = Byte.Parse(ypos, System.Globalization.NumberStyles.Integer);
                Byte Day = Byte.Parse(day, System.Globalization.NumberStyles.Integer);
                Byte Month = Byte.Parse(month, System.Globalization.NumberStyles.Integer);
                Byte Year = Byte.Parse(year, System.Globalization.NumberStyles.Integer);

                // BitConverter.GetBytes returns four bytes in host byte order. On a little-endian
                // host, lot 74565 (0x00012345) gives 45 23 01 00, and the fourth byte is then
                // replaced by the wafer number.
                Byte[] array_Lot = BitConverter.GetBytes(Lot);
                Byte[] die_id_bytes = new byte[11];
                Array.Copy(array_Lot, die_id_bytes, array_Lot.Length);
                die_id_bytes[3] = Wafer;
                die_id_bytes[4] = Xpos;
                die_id_bytes[5] = Ypos;
                die_id_bytes[6] = 0;
                die_id_bytes[7] = 0;
                die_id_bytes[8] = Day;
                die_id_bytes[9] = Month;
                die_id_bytes[10] = Year;
            }
            catch (Exception ex)
            {
                throw new ViperException(ErrorCodes.TestExecutionFailed, string.Format(" DUT{0} -  Deserializing  die_id from dev_rsp.jwt. Exception: {1} ", _params.DutId, ex.Message));
            }

            try
            {
                string prod_id = (string)NewJson["prod_id"];
                // A null stored ID fails whatever the response holds. Otherwise the comparison
                // ignores case, so "ABC" matches "abc", and a missing prod_id in the response
                // compares as null and counts as a mismatch.
                if (_BriteroPsoc6Data.BriteroPsoc6ProdId == null)
                {
                    ErrorCode = BriteroPsoc6ErrorCode.ERROR_DEV_RSP_PROD_ID_NULL;
                    return ErrorCode;
                }
                else if (string.Compare(prod_id, _BriteroPsoc6Data.BriteroPsoc6ProdId, true) != 0)
                {
                    ErrorCode = BriteroPsoc6ErrorCode.ERROR_DEVICE_RESPONSE_PROD_ID_MISMATCH;
                    return ErrorCode;
                }
            }
            catch (Exception ex)
            {
                throw new ViperException(ErrorCodes.TestExecutionFailed, string.Format(" DUT{0} -  Deserializing  prod_id from dev_rsp.jwt. Exception: {1} ", _params.DutId, ex.Message));
            }

            try
            {
                string dev_id = (string)NewJson["dev_id"];

                // Stored on the shared data as read, with no check.
                _BriteroPsoc6Data.BriteroPsoc6DeviceID = dev_id;
            }
            catch (Exception ex)
            {
                throw new ViperException(ErrorCodes.TestExecutionFailed, string.Format(" DUT{0} -  Deserializing  dev_id from dev_rsp.jwt. Exception: {1} ", _params.DutId, ex.Message));
            }
            // Reached only when every section above has passed.
            ErrorCode = BriteroPsoc6ErrorCode.ERROR_OK;
            return ErrorCode;
        }
    }
}
