/*
 * Builds a signed provisioning command token and sends it to the device, but only when the job is
 * the security provisioning and data programming verify process. Run assembles a fixed header and
 * a payload from cy_auth, prov_req, image_cert, a chain of trust and fixed type and completion
 * fields. It then base64url-encodes both, has the HSM sign the text header.payload, stores the
 * three-part token on the shared data object and sends its ASCII bytes with the PROV_CMD selector.
 * Any failure puts the module into an unusable state and then throws. The IOperation members only
 * return null or false.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Web.Script.Serialization;
using AlgoFoundation;
using AlgoPhy;
using AlgoSwdDesignJwtPsoc6;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;


namespace EllaRo
{
    /// <summary>
    /// Stores the data, command and helper objects it is given and works through them. The flash
    /// geometry values are kept only to pass to PutModuleInUnusableState on failure.
    /// </summary>
    [Serializable]
    public class AlgoBriteroPsoc6CreateProvCmd : IRun, IOperation
    {
        #region CTOR and Dispose

        readonly IAlgoFpgaApi _api;
        SwdBriteroPsoc6Parameters _params;
        AlgoBriteroPsoc6Commands _BriteroPsoc6Commands;
        AlgoBriteroPsoc6Data _BriteroPsoc6Data;
        AlgoBriteroPsoc6Helper _BriteroPsoc6Helper;
        uint _MainFlashSize;
        uint _MainFlashRowSize;
        uint _WorkFlashSize;
        uint _WorkFlashRowSize;
        uint _MainFlashRowsPerSector;

        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();
        /// <summary>
        /// Stores the arguments without checking them; a null data, commands or helper object only
        /// shows up when Run reaches it.
        /// </summary>
        public AlgoBriteroPsoc6CreateProvCmd(AlgoPhy.IAlgoFpgaApi api, SwdBriteroPsoc6Parameters parameter, AlgoBriteroPsoc6Data BriteroPsoc6Data, uint MainFlashSize, uint MainFlashRowSize, uint MainFlashRowsPerSector, uint WorkFlashSize, uint WorkFlashRowSize, AlgoBriteroPsoc6Commands BriteroPsoc6Commands, AlgoBriteroPsoc6Helper BriteroPsoc6Helper)
        {
            _api = api;
            _params = parameter;
            _BriteroPsoc6Commands = BriteroPsoc6Commands;
            _BriteroPsoc6Data = BriteroPsoc6Data;
            _BriteroPsoc6Helper = BriteroPsoc6Helper;
            _MainFlashSize = MainFlashSize;
            _MainFlashRowSize = MainFlashRowSize;
            _WorkFlashSize = WorkFlashSize;
            _WorkFlashRowSize = WorkFlashRowSize;
            _MainFlashRowsPerSector = MainFlashRowsPerSector;
        }
        #endregion
        #region IRun Members

        /// <summary>
        /// Backs the Enabled property and starts as true.
        /// </summary>
        private bool _enabled = true;
        /// <summary>
        /// Does nothing for any other JobProcess value. Inputs are checked in this order: cy_auth,
        /// prov_req, image_cert, chain-of-trust entries, then product ID. The first missing one
        /// sets the error code and skips all later steps, and control falls through to the common
        /// failure block.
        /// </summary>
        public void Run()
        {
            if (_params.JobProcess == (int)EllaRo.JobProgVerifyProcessBriteroPsoc6.SecurityProvisioningAndDataProgrammingVerify)
            {
                // Starts as ERROR_UNKNOWN, so a path that never sets ERROR_OK is still treated as
                // a failure.
                BriteroPsoc6ErrorCode appLevelErrorCode = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;
                SentriXScriptRpcFormatter sentriXScriptRpcFormatter = new SentriXScriptRpcFormatter();
                // Only SendRotCmdOrProvCmd fills this. If the failure comes earlier it stays 0,
                // and the exception text shows 0x00000000.
                uint syscallError = 0;
                var Jsonserializer = new JavaScriptSerializer();                
                Dictionary<string, object> Header = new Dictionary<string, object>();
                Dictionary<string, object> Payload = new Dictionary<string, object>();
                // The header is serialized with JavaScriptSerializer after its values are turned
                // into strings, while the payload uses Newtonsoft.Json. The signature covers the
                // exact text each one produces, so switching either serializer changes the signed
                // input.
                Header.Add("alg", "ES256");
                Header.Add("type", "JWT");
                //serialize the header to get the result
                string JsonHeader = Jsonserializer.Serialize(Header.ToDictionary(item => item.Key.ToString(), item => item.Value.ToString()));

                // Payload processing
                if (_BriteroPsoc6Data.BriteroPsoc6JwtCyAuth == null)
                {
                    appLevelErrorCode = BriteroPsoc6ErrorCode.ERROR_PROV_CMD_CY_AUTH_NULL;
                }
                else
                {
                    // Entries go into Payload only as each check passes, so the serialized key
                    // order follows the nesting: cy_auth, prov_req, image_cert, chain_of_trust,
                    // type, complete.
                    Payload.Add("cy_auth", _BriteroPsoc6Data.BriteroPsoc6JwtCyAuth);
                    if (_BriteroPsoc6Data.BriteroPsoc6JwtProvReq == null)
                    {
                        appLevelErrorCode = BriteroPsoc6ErrorCode.ERROR_PROV_CMD_PROV_REQ_NULL;
                    }
                    else
                    {
                        Payload.Add("prov_req", _BriteroPsoc6Data.BriteroPsoc6JwtProvReq);
                        if (_BriteroPsoc6Data.BriteroPsoc6JwtImageCert == null)
                        {
                            appLevelErrorCode = BriteroPsoc6ErrorCode.ERROR_PROV_CMD_IMAGE_CERT_NULL;
                        }
                        else
                        {
                            Payload.Add("image_cert", _BriteroPsoc6Data.BriteroPsoc6JwtImageCert);
                            // create chain of trust
                            byte[] deviceCert = sentriXScriptRpcFormatter.ConvertHexStringToByteArray(_BriteroPsoc6Data.BriteroPsoc6DeviceCertificateAsString, false);
                            // The device certificate is decoded from its hex string and converted
                            // from DER to PEM. It is always the first chain entry, and the
                            // optional entries are appended after it.
                            List<String> ChainOfTrust = new List<string> { _BriteroPsoc6Helper.DerToPemCertificate(deviceCert) };
                            // Returns ERROR_OK or the first error found. On an error, the chain is
                            // not added to the payload and the failure block runs.
                            appLevelErrorCode = AddOptionalChainOfTrustEntries(ChainOfTrust, sentriXScriptRpcFormatter);
                            if (appLevelErrorCode == BriteroPsoc6ErrorCode.ERROR_OK)
                            {
                                Payload.Add("chain_of_trust", ChainOfTrust);
                                // The product ID is only checked for null here and is never added
                                // to the payload.
                                if (_BriteroPsoc6Data.BriteroPsoc6ProdId == null)
                                {
                                    appLevelErrorCode = BriteroPsoc6ErrorCode.ERROR_PROV_CMD_PRODUCT_ID_NULL;
                                }
                                else
                                {
                                    Payload.Add("type", "HSM_PROV_CMD");
                                    bool complete = true;
                                    // Always true, and serialized as a JSON boolean; the chain
                                    // list becomes a JSON array of PEM strings.
                                    Payload.Add("complete", complete);
                                    string JsonPayload = Newtonsoft.Json.JsonConvert.SerializeObject(Payload);                                
                                    // Both JSON texts are encoded as ASCII before base64url. Any
                                    // non-ASCII character in an input string therefore becomes '?'
                                    // in the signed token.
                                    string HeaderInBase64 = _BriteroPsoc6Helper.base64urlencode(System.Text.Encoding.ASCII.GetBytes(JsonHeader));
                                    string PayloadInBase64 = _BriteroPsoc6Helper.base64urlencode(System.Text.Encoding.ASCII.GetBytes((JsonPayload)));
                                    string combineHeaderAndPayloadForSign = HeaderInBase64 + "." + PayloadInBase64;
                                    // The signing input is the ASCII text header.payload, the same
                                    // form as a compact JWS token.
                                    byte[] dataToBeSigned = System.Text.Encoding.ASCII.GetBytes(combineHeaderAndPayloadForSign);                                
                                    // Signs through the HSM call on the shared data object, using
                                    // the ECDSA with SHA-256 mechanism and the stored private key
                                    // handle. The returned bytes become the third part of the
                                    // token.
                                    byte[] dsSignature = _BriteroPsoc6Data.Ref.HsmCall.Sign("CKM_ECDSA_SHA256", _BriteroPsoc6Data.BriteroPsoc6HsmPrivateKeyHandle, dataToBeSigned);                            
                                    // Formatting a byte array with {0} prints its type name, not
                                    // the signature bytes.
                                    Console.WriteLine(" return Value from Verify ProvCmd Signature : {0} ", dsSignature);                                
                                    // The token is stored before sending, so it stays on the data
                                    // object even if sending fails.
                                    _BriteroPsoc6Data.BriteroPsoc6JwtProvCmd = combineHeaderAndPayloadForSign + "." + _BriteroPsoc6Helper.base64urlencode(dsSignature);                                
                                    // Sends the token bytes with ROT_OR_PROV_OPCODE and PROV_CMD.
                                    // The returned code decides success, and syscallError receives
                                    // the low-level status used in the message.
                                    appLevelErrorCode = _BriteroPsoc6Commands.SendRotCmdOrProvCmd(_params, _BriteroPsoc6Data, System.Text.Encoding.ASCII.GetBytes(_BriteroPsoc6Data.BriteroPsoc6JwtProvCmd), AlgoBriteroPsoc6Constants.ROT_OR_PROV_OPCODE, AlgoBriteroPsoc6Constants.PROV_CMD, out syscallError);
                                    if (appLevelErrorCode == BriteroPsoc6ErrorCode.ERROR_OK)
                                    {
                                        appLevelErrorCode = BriteroPsoc6ErrorCode.ERROR_OK;
                                    }
                                }
                            }
                        }
                    }
                }
                // Unlike rot_cmd, this path does not check BriteroPsoc6PutModuleInUnusableState.
                // Every failure, including a missing input, makes the module unusable.
                if (appLevelErrorCode != BriteroPsoc6ErrorCode.ERROR_OK)
                {
                    // Each mask keeps one level of the packed error code, covering the bit range
                    // noted beside it. Each part is cast back to the enum only for the message
                    // text.
                    UInt32 errorLevel1Code = (UInt32)(appLevelErrorCode) & AlgoBriteroPsoc6Data.MASK_TOP_LEVEL_RC;           // Bits 30-26
                    UInt32 errorLevel2Code = (UInt32)(appLevelErrorCode) & AlgoBriteroPsoc6Data.MASK_LEVEL_2_RC;            // Bits 25-20
                    UInt32 errorLevel3Code = (UInt32)(appLevelErrorCode) & AlgoBriteroPsoc6Data.MASK_LEVEL_3_RC;              // Bits 19-11
                    UInt32 errorLevel4Code = (UInt32)(appLevelErrorCode) & AlgoBriteroPsoc6Data.MASK_LEVEL_4_RC;                // Bits 10-0
                    // Runs before the throw, so the module is made unusable even though the caller
                    // only sees the exception. The flash geometry stored by the constructor is
                    // passed through for this step.
                    _BriteroPsoc6Commands.PutModuleInUnusableState(_params, _BriteroPsoc6Data, _MainFlashSize, _MainFlashRowSize, _MainFlashRowsPerSector, _WorkFlashSize, _WorkFlashRowSize);
                    // The message carries the DUT ID, the syscall status as eight hex digits and
                    // the four error levels.
                    throw new ViperException(ErrorCodes.PSOC6ApplicationError, String.Format(" DUT{0} -  Create prov_cmd. SysCall error: 0x{1:X8}, Application level-1 error: {2}, Application level-2 error: {3}, Application level-3 error: {4}, Application level-4 error: {5}", _params.DutId, syscallError, (BriteroPsoc6ErrorCode)(errorLevel1Code), (BriteroPsoc6ErrorCode)(errorLevel2Code), (BriteroPsoc6ErrorCode)(errorLevel3Code), (BriteroPsoc6ErrorCode)(errorLevel4Code)));
                }
            }
        }
        /// <summary>
        /// Always returns false and adds nothing to errors.
        /// </summary>
        public bool Validate(Collection<DriverValidationError> errors)
        {
            return false;
        }

        public bool Optional
        {
            get
            {
                return false;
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
                return "Create prov_cmd";
            }
        }

        /// <summary>
        /// Always false for this operation, even though Run sends a command to the device.
        /// </summary>
        public bool ModifiesDevice
        {
            get
            {
                return false;
            }
        }

        public bool RunSerial
        {
            get
            {
                return true;
            }
        }

        #endregion

        #region IOperation Members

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

        #endregion

        #region Helpers

        /// <summary>
        /// Appends up to four entries in a fixed order: OEM certificate one, the OEM chain-of-trust
        /// key, OEM certificate two, then the HSM signing certificate. Each is added only when its
        /// product property equals 1, and any other value skips it. It returns at the first
        /// required input that is null, and entries already added stay in the list.
        /// </summary>
        private BriteroPsoc6ErrorCode AddOptionalChainOfTrustEntries(List<String> ChainOfTrust, SentriXScriptRpcFormatter sentriXScriptRpcFormatter)
        {
            if (_BriteroPsoc6Data.BriteroPsoc6ProductProperties[(int)BriteroPsoc6ProductPropertiesIndex.OEM_CERT_ONE_AVAILABLE] == 1)
            {
                if (_BriteroPsoc6Data.BriteroPsoc6OemChainOfTrustCertificateOneAsString == null)
                {
                    return BriteroPsoc6ErrorCode.ERROR_PROV_CMD_OEM_CHAIN_OF_TRUST_CERT_IS_NULL;
                }
                byte[] OemChainOfTrustCertificateOne = sentriXScriptRpcFormatter.ConvertHexStringToByteArray(_BriteroPsoc6Data.BriteroPsoc6OemChainOfTrustCertificateOneAsString, false);
                // Treats the bytes as PEM text when they begin with five '-' characters, and
                // otherwise as DER to convert to PEM. The && order stops at the first non-dash
                // byte, but an array shorter than five bytes that starts with dashes would throw
                // IndexOutOfRangeException.
                if (OemChainOfTrustCertificateOne[0] == '-' && OemChainOfTrustCertificateOne[1] == '-' && OemChainOfTrustCertificateOne[2] == '-' && OemChainOfTrustCertificateOne[3] == '-' && OemChainOfTrustCertificateOne[4] == '-')
                {
                    // GetEncoding(0) gives the system default code page, so the PEM text depends
                    // on machine settings. Only the PEM case is also saved on the data object; the
                    // DER case is not.
                    string PemBasedOemChainOfTrustCertificateOne = new string(System.Text.Encoding.GetEncoding(0).GetChars(OemChainOfTrustCertificateOne));
                    ChainOfTrust.Add(PemBasedOemChainOfTrustCertificateOne);
                    _BriteroPsoc6Data.BriteroPsoc6OemChainOfTrustCertificateOneInPemFormat = PemBasedOemChainOfTrustCertificateOne;
                }
                else
                {
                    ChainOfTrust.Add(_BriteroPsoc6Helper.DerToPemCertificate(OemChainOfTrustCertificateOne));
                }                                    
            }
            if (_BriteroPsoc6Data.BriteroPsoc6ProductProperties[(int)BriteroPsoc6ProductPropertiesIndex.OEM_COFT_KEY_AVAILABLE] == 1)
            {
                if (_BriteroPsoc6Data.BriteroPsoc6OemChainOfTrustKey == null)
                {
                    // A missing key reports the same error code as a missing OEM certificate.
                    return BriteroPsoc6ErrorCode.ERROR_PROV_CMD_OEM_CHAIN_OF_TRUST_CERT_IS_NULL;
                }
                // The key is already raw bytes rather than a hex string. It is always converted
                // from DER to a PEM private key, with no dash check.
                byte[] OemChainOfTrustKey = _BriteroPsoc6Data.BriteroPsoc6OemChainOfTrustKey;
                string PemBasedOemChainOfTrustKey = _BriteroPsoc6Helper.DerToPemPrivateKey(OemChainOfTrustKey);
                ChainOfTrust.Add(PemBasedOemChainOfTrustKey);                                    
            }
            if (_BriteroPsoc6Data.BriteroPsoc6ProductProperties[(int)BriteroPsoc6ProductPropertiesIndex.OEM_CERT_TWO_AVAILABLE] == 1)
            {
                if (_BriteroPsoc6Data.BriteroPsoc6OemChainOfTrustCertificateTwoAsString == null)
                {
                    return BriteroPsoc6ErrorCode.ERROR_PROV_CMD_OEM_CHAIN_OF_TRUST_CERT_IS_NULL;
                }
                byte[] OemChainOfTrustCertificateTwo = sentriXScriptRpcFormatter.ConvertHexStringToByteArray(_BriteroPsoc6Data.BriteroPsoc6OemChainOfTrustCertificateTwoAsString, false);
                // Same PEM or DER test as certificate one; only the PEM case is saved on the data
                // object.
                if (OemChainOfTrustCertificateTwo[0] == '-' && OemChainOfTrustCertificateTwo[1] == '-' && OemChainOfTrustCertificateTwo[2] == '-' && OemChainOfTrustCertificateTwo[3] == '-' && OemChainOfTrustCertificateTwo[4] == '-')
                {
                    string PemBasedOemChainOfTrustCertificateTwo = new string(System.Text.Encoding.GetEncoding(0).GetChars(OemChainOfTrustCertificateTwo));
                    ChainOfTrust.Add(PemBasedOemChainOfTrustCertificateTwo);
                    _BriteroPsoc6Data.BriteroPsoc6OemChainOfTrustCertificateTwoInPemFormat = PemBasedOemChainOfTrustCertificateTwo;
                }
                else
                {
                    ChainOfTrust.Add(_BriteroPsoc6Helper.DerToPemCertificate(OemChainOfTrustCertificateTwo));
                }                                    
            }
            if (_BriteroPsoc6Data.BriteroPsoc6ProductProperties[(int)BriteroPsoc6ProductPropertiesIndex.HSM_CERT_AVAILABLE] == 1)
            {
                if (_BriteroPsoc6Data.BriteroPsoc6HsmSigningCertificateAsString == null)
                {
                    return BriteroPsoc6ErrorCode.ERROR_PROV_CMD_HSM_SIGNING_CERT_IS_NULL;
                }
                byte[] HsmSigningCertificate = sentriXScriptRpcFormatter.ConvertHexStringToByteArray(_BriteroPsoc6Data.BriteroPsoc6HsmSigningCertificateAsString, false);
                // Same PEM or DER test; only the PEM text is saved as the HSM signing certificate.
                if (HsmSigningCertificate[0] == '-' && HsmSigningCertificate[1] == '-' && HsmSigningCertificate[2] == '-' && HsmSigningCertificate[3] == '-' && HsmSigningCertificate[4] == '-')
                {
                    string PemBasedHsmSigningCertificate = new string(System.Text.Encoding.GetEncoding(0).GetChars(HsmSigningCertificate));
                    ChainOfTrust.Add(PemBasedHsmSigningCertificate);
                    _BriteroPsoc6Data.BriteroPsoc6HsmSigningCertificateInPemFormat = PemBasedHsmSigningCertificate;
                }
                else
                {
                    ChainOfTrust.Add(_BriteroPsoc6Helper.DerToPemCertificate(HsmSigningCertificate));
                }
            }
            // Also reached when no property equals 1, in which case the chain holds only the
            // device certificate.
            return BriteroPsoc6ErrorCode.ERROR_OK;
        }

        #endregion
    }
}
