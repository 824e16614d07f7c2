/*
 * When the job process matches the provisioning value, Run builds a JWT from values already on the
 * shared AlgoBriteroPsoc6Data object, so those fields must be filled before Run is called. The
 * group private key is pulled out of a base64url-encoded JSON payload. Then cy_auth, rot_auth and
 * prod_id are each checked only if the previous check passed. The joined base64url header and
 * payload are signed by the HSM, stored as a compact token on the data object and sent through
 * SendRotCmdOrProvCmd. A non-OK code ends in a ViperException, and the module is made unusable
 * only when the shared flag is set.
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
    /// Pipeline step that builds the root-of-trust JWT (rot_cmd), signs it in the HSM and sends it.
    /// The payload holds create_identity, grp_priv_key, cy_auth, rot_auth, prod_id and type.
    /// </summary>
    [Serializable]
    public class AlgoBriteroPsoc6CreateRotCmd : IRun, IOperation
    {
        #region CTOR and Dispose

        readonly IAlgoFpgaApi _api;
        SwdBriteroPsoc6Parameters _params;
        /// <summary>
        /// Used twice: once to send the signed token, and once, on failure, to make the module
        /// unusable.
        /// </summary>
        AlgoBriteroPsoc6Commands _BriteroPsoc6Commands;
        /// <summary>
        /// Shared state: Run reads every JWT input from this object and writes
        /// BriteroPsoc6JwtRotCmd and the unusable flag back to it.
        /// </summary>
        AlgoBriteroPsoc6Data _BriteroPsoc6Data;
        AlgoBriteroPsoc6Helper _BriteroPsoc6Helper;
        /// <summary>
        /// Main and work flash geometry, read only by the PutModuleInUnusableState call in Run's
        /// failure path.
        /// </summary>
        uint _MainFlashSize;
        uint _MainFlashRowSize;
        uint _WorkFlashSize;
        uint _WorkFlashRowSize;
        uint _MainFlashRowsPerSector;

        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();
        /// <summary>
        /// Only stores references. The geometry arguments arrive with MainFlashRowsPerSector before
        /// WorkFlashSize, which is the same order the failure path passes them on.
        /// </summary>
        public AlgoBriteroPsoc6CreateRotCmd(AlgoPhy.IAlgoFpgaApi api, SwdBriteroPsoc6Parameters parameter, AlgoBriteroPsoc6Data BriteroPsoc6Data, uint MainFlashSize, uint MainFlashRowSize, uint MainFlashRowsPerSector, uint WorkFlashSize, uint WorkFlashRowSize, AlgoBriteroPsoc6Commands BriteroPsoc6Commands, AlgoBriteroPsoc6Helper BriteroPsoc6Helper)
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
        /// Exposed through Enabled; Run itself does not read it.
        /// </summary>
        private bool _enabled = true;
        public void Run()
        {
            // Acts only when JobProcess is 4. For any other value Run returns without doing
            // anything.
            if (_params.JobProcess == (int)EllaRo.JobProgVerifyProcessBriteroPsoc6.SecurityProvisioningAndDataProgrammingVerify)
            {
                // Each missing input replaces ERROR_UNKNOWN with its own code, so only the first
                // missing input is reported.
                BriteroPsoc6ErrorCode appLevelErrorCode = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;
                // Used only to parse the decoded group-key bytes into a key/value map.
                SentriXScriptRpcFormatter sentriXScriptRpcFormatter = new SentriXScriptRpcFormatter();
                // Set only by the send call. A failure caused by a missing input therefore reports
                // "SysCall error: 0x00000000".
                uint syscallError = 0;
                // Serializes only the header. The payload goes through Newtonsoft.Json further
                // down.
                var Jsonserializer = new JavaScriptSerializer();                
                Dictionary<string, object> Header = new Dictionary<string, object>();
                Dictionary<string, object> Payload = new Dictionary<string, object>();
                Header.Add("alg", "ES256");
                Header.Add("typ", "JWT");
                //serialize the header to get the result
                string JsonHeader = Jsonserializer.Serialize(Header.ToDictionary(item => item.Key.ToString(), item => item.Value.ToString()));                
                // Always true. It is the first payload entry, before any input checks.
                bool create_identity = true;
                Payload.Add("create_identity", create_identity);
                // Only null stops the step here. Any non-null string goes on to base64url decoding
                // and parsing.
                if (_BriteroPsoc6Data.BriteroPsoc6JwtOemGrpKeyPayload == null)
                {
                    appLevelErrorCode = BriteroPsoc6ErrorCode.ERROR_GROUP_KEY_NULL;
                }
                else
                {
                    // The group-key payload is base64url-decoded and parsed. Only its
                    // "grp_priv_key" value is copied into this payload.
                    byte[] pyld = _BriteroPsoc6Helper.base64urldecode(_BriteroPsoc6Data.BriteroPsoc6JwtOemGrpKeyPayload);
                    // Receives the parsed value as an object of whatever type the parser produced.
                    // It is passed to Newtonsoft unchanged.
                    object decodedGroupKeyPayload;
                    if (!sentriXScriptRpcFormatter.FormatScriptResponseWithoutAddingContext(pyld).TryGetValue("grp_priv_key", out decodedGroupKeyPayload))
                    {
                        // The group-key payload decoded and parsed, but it had no "grp_priv_key"
                        // entry.
                        appLevelErrorCode = BriteroPsoc6ErrorCode.ERROR_GROUP_KEY_PROCESSING_GRPPRIVKEY_NAME;
                    }
                    else
                    {
                        Payload.Add("grp_priv_key", decodedGroupKeyPayload);
                        // Payload entries added before a failed check are simply dropped, because
                        // the step then throws.
                        if (_BriteroPsoc6Data.BriteroPsoc6JwtCyAuth == null)
                        {
                            appLevelErrorCode = BriteroPsoc6ErrorCode.ERROR_ROT_CMD_CY_AUTH_NULL;
                        }
                        else
                        {
                            Payload.Add("cy_auth", _BriteroPsoc6Data.BriteroPsoc6JwtCyAuth);
                            if (_BriteroPsoc6Data.BriteroPsoc6JwtRotAuth == null)
                            {
                                appLevelErrorCode = BriteroPsoc6ErrorCode.ERROR_ROT_CMD_ROT_AUTH_NULL;
                            }
                            else
                            {
                                Payload.Add("rot_auth", _BriteroPsoc6Data.BriteroPsoc6JwtRotAuth);
                                if (_BriteroPsoc6Data.BriteroPsoc6ProdId == null)
                                {
                                    appLevelErrorCode = BriteroPsoc6ErrorCode.ERROR_ROT_CMD_PRODUCT_ID_NULL;
                                }
                                else
                                {
                                    Payload.Add("prod_id", _BriteroPsoc6Data.BriteroPsoc6ProdId);
                                    // Unlike prov_cmd, this payload has no "complete" entry.
                                    Payload.Add("type", "HSM_PROV_CMD");
                                    // The signature covers the exact serializer output. Changing
                                    // payload contents or serialization changes the signed bytes.
                                    string JsonPayload = Newtonsoft.Json.JsonConvert.SerializeObject(Payload);
                                    // Encoding.ASCII turns any non-ASCII character in the JSON
                                    // into '?' before base64url encoding, so the HSM signs those
                                    // altered bytes.
                                    string HeaderInBase64 = _BriteroPsoc6Helper.base64urlencode(System.Text.Encoding.ASCII.GetBytes(JsonHeader));
                                    string PayloadInBase64 = _BriteroPsoc6Helper.base64urlencode(System.Text.Encoding.ASCII.GetBytes((JsonPayload)));
                                    string combineHeaderAndPayloadForSign = HeaderInBase64 + "." + PayloadInBase64;
                                    // The base64url text and the dot are pure ASCII, so this
                                    // conversion loses nothing.
                                    byte[] dataToBeSigned = System.Text.Encoding.ASCII.GetBytes(combineHeaderAndPayloadForSign);
                                    // An exception thrown here propagates straight out of Run. The
                                    // error-code block below is skipped, so
                                    // PutModuleInUnusableState is not called on that path.
                                    byte[] dsSignature = _BriteroPsoc6Data.Ref.HsmCall.Sign("CKM_ECDSA_SHA256", _BriteroPsoc6Data.BriteroPsoc6HsmPrivateKeyHandle, dataToBeSigned);
                                    // The token is stored before it is sent, so it stays on the
                                    // data object even when the send fails.
                                    _BriteroPsoc6Data.BriteroPsoc6JwtRotCmd = combineHeaderAndPayloadForSign + "." + _BriteroPsoc6Helper.base64urlencode(dsSignature);
                                    // ROT_CMD selects root-of-trust under the shared opcode.
                                    // syscallError is filled by the call.
                                    appLevelErrorCode = _BriteroPsoc6Commands.SendRotCmdOrProvCmd(_params, _BriteroPsoc6Data, System.Text.Encoding.ASCII.GetBytes(_BriteroPsoc6Data.BriteroPsoc6JwtRotCmd), AlgoBriteroPsoc6Constants.ROT_OR_PROV_OPCODE, AlgoBriteroPsoc6Constants.ROT_CMD, out syscallError);
                                    // Only a failed send sets the unusable flag here. A missing
                                    // input only throws and does not set it.
                                    if (appLevelErrorCode != BriteroPsoc6ErrorCode.ERROR_OK)
                                    {
                                        //Since creation of JWT rot_cmd Failed, put Module in Unusable State
                                        _BriteroPsoc6Data.BriteroPsoc6PutModuleInUnusableState = true;
                                    }
                                    else
                                    {
                                        appLevelErrorCode = BriteroPsoc6ErrorCode.ERROR_OK;
                                    }
                                }
                            }
                        }
                    }
                }
                // Reached by every missing-input code and by any non-OK code returned from the
                // send.
                if (appLevelErrorCode != BriteroPsoc6ErrorCode.ERROR_OK)
                {
                    // Same four-field split as prov_cmd: bits 30-26, 25-20, 19-11 and 10-0.
                    // Example: 0x04100801 gives 0x04000000, 0x00100000, 0x00000800 and 0x001.
                    UInt32 errorLevel1Code = (UInt32)(appLevelErrorCode) & AlgoBriteroPsoc6Data.MASK_TOP_LEVEL_RC;           // Bits 30-26
                    UInt32 errorLevel2Code = (UInt32)(appLevelErrorCode) & AlgoBriteroPsoc6Data.MASK_LEVEL_2_RC;            // Bits 25-20
                    UInt32 errorLevel3Code = (UInt32)(appLevelErrorCode) & AlgoBriteroPsoc6Data.MASK_LEVEL_3_RC;              // Bits 19-11
                    UInt32 errorLevel4Code = (UInt32)(appLevelErrorCode) & AlgoBriteroPsoc6Data.MASK_LEVEL_4_RC;                // Bits 10-0
                    // The flag lives on the shared data object, so a value left true by an earlier
                    // step also triggers this here.
                    if (_BriteroPsoc6Data.BriteroPsoc6PutModuleInUnusableState)
                    {
                        // The geometry is passed as main size, main row size, rows per sector,
                        // work size, work row size, matching the constructor's arguments.
                        _BriteroPsoc6Commands.PutModuleInUnusableState(_params, _BriteroPsoc6Data, _MainFlashSize, _MainFlashRowSize, _MainFlashRowsPerSector, _WorkFlashSize, _WorkFlashRowSize);
                    }
                        // Thrown on every failure, whether or not the module was made unusable.
                        throw new ViperException(ErrorCodes.PSOC6ApplicationError, String.Format(" DUT{0} -  Create rot_cmd. SysCall error: 0x{1:X8}, Application level-1 error: {2}, Application level-2 error: {3}, Application level-3 error: {4}, Application level-4 error: {5}", _params.DutId, syscallError, (BriteroPsoc6ErrorCode)(errorLevel1Code), (BriteroPsoc6ErrorCode)(errorLevel2Code), (BriteroPsoc6ErrorCode)(errorLevel3Code), (BriteroPsoc6ErrorCode)(errorLevel4Code)));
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

        /// <summary>
        /// Always false.
        /// </summary>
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

        /// <summary>
        /// The exception text in Run uses its own literal, not this property.
        /// </summary>
        public string Name
        {
            get
            {
                return "Create rot_cmd";
            }
        }

        public bool ModifiesDevice
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Always true.
        /// </summary>
        public bool RunSerial
        {
            get
            {
                return true;
            }
        }
        #endregion

        #region IOperation Members

        /// <summary>
        /// Virtual, so a subclass can replace it. Here it always returns false and leaves errors
        /// untouched.
        /// </summary>
        public virtual bool Test(Collection<DriverValidationError> errors)
        {
            return false;
        }

        /// <summary>
        /// Ignores dat and always returns null.
        /// </summary>
        public byte[] GetData(byte[] dat)
        {
            return null;
        }

        /// <summary>
        /// Ignores dat and always returns null.
        /// </summary>
        public byte[] PutData(byte[] dat)
        {
            return null;
        }

        /// <summary>
        /// Ignores msg and always returns null.
        /// </summary>
        public string Get(string msg)
        {
            return null;
        }

        /// <summary>
        /// Ignores cmd and always returns null.
        /// </summary>
        public string Put(string cmd)
        {
            return null;
        }

        #endregion
    }
}
