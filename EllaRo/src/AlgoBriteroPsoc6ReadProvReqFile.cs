/*
 * Checks the signature on a provisioning-request token held in the shared AlgoBriteroPsoc6Data
 * before later steps use it. Run splits the ASCII token at '.' into header, payload and signature,
 * and base64url-decodes the signature. It then asks the HSM on the shared data to verify that
 * signature over "header.payload" with ECDSA SHA-256 and the OEM public key handle already set on
 * the shared data. The encoded payload text is stored back on the shared data. A good signature
 * sets the initialized flag; a bad one throws a ViperException.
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
using System.Text;

namespace EllaRo
{
    [Serializable]
    public class AlgoBriteroPsoc6ReadProvReqFile : IRun, IOperation
    {
        private readonly IAlgoFpgaApi _api;
        private SwdBriteroPsoc6Parameters _params;
        private AlgoBriteroPsoc6Commands _BriteroPsoc6Commands;
        private AlgoBriteroPsoc6Data _BriteroPsoc6Data;
        private uint _ChipID;
        private uint _FamilyID;
        private AlgoBriteroPsoc6Helper _BriteroPsoc6Helper;

        private bool _enabled = true;

        public AlgoBriteroPsoc6ReadProvReqFile(IAlgoFpgaApi api, SwdBriteroPsoc6Parameters parameter, UInt32 ChipID, UInt32 FamilyID, AlgoBriteroPsoc6Data BriteroPsoc6Data, AlgoBriteroPsoc6Commands BriteroPsoc6Commands, AlgoBriteroPsoc6Helper BriteroPsoc6Helper)
        {
            _api = api;
            _params = parameter;
            _BriteroPsoc6Commands = BriteroPsoc6Commands;
            _BriteroPsoc6Data = BriteroPsoc6Data;
            _ChipID = ChipID;
            _FamilyID = FamilyID;
            _BriteroPsoc6Helper = BriteroPsoc6Helper;
        }

        //---------------------------------------------------------------------------------
        public void Run()
        {
            // Runs only for the secure-provisioning job process and only while the flag is still
            // false. After a failed check the flag stays false, so a later Run tries again; after
            // a success every later Run does nothing.
            if ((!_BriteroPsoc6Data.BriteroPsoc6ReadingProvReqInitialized) && _params.JobProcess == (int)EllaRo.JobProgVerifyProcessBriteroPsoc6.SecurityProvisioningAndDataProgrammingVerify)
            {
                // Never assigned in this method, so the SysCall field of the error message always
                // reads 0x00000000.
                UInt32 ErrorCode = 0;
                BriteroPsoc6ErrorCode BriteroPsoc6ErrorPart = BriteroPsoc6ErrorCode.ERROR_OK;

                SentriXScriptRpcFormatter formatter = new SentriXScriptRpcFormatter();
                object[] OutputIntArray = new object[4];

                // Encoding.ASCII turns any non-ASCII character into '?', so the token is expected
                // to be plain base64url text and dots.
                byte[] InputByteArray = System.Text.Encoding.ASCII.GetBytes(_BriteroPsoc6Data.BriteroPsoc6JwtProvReq);

                // 46 is the ASCII code of '.', the separator that is put back when the signed text
                // is rebuilt below.
                IEnumerable<byte[]> sepParts = _BriteroPsoc6Helper.SplitByteArray(46, InputByteArray);

                // ElementAt throws ArgumentOutOfRangeException if the split yields fewer than
                // three parts, and that exception leaves Run as it is; parts after the third are
                // ignored.
                byte[] headerBytes = sepParts.ElementAt(0);
                string header = System.Text.Encoding.ASCII.GetString(headerBytes);

                byte[] payloadBytes = sepParts.ElementAt(1);
                string payload = System.Text.Encoding.ASCII.GetString(payloadBytes);

                byte[] signatureBytes = sepParts.ElementAt(2);
                string signature = System.Text.Encoding.ASCII.GetString(signatureBytes);
                // Only the signature is decoded. Header and payload stay in their encoded text
                // form because the signature covers that text.
                byte[] decodedSignature = _BriteroPsoc6Helper.base64urldecode(signature);

                /*------------------------------------*/
                _BriteroPsoc6Data.BriteroPsoc6ProvReqPayload = payload;

                /*------------------------------------*/

                string TobeSignedStr = header + "." + payload;
                // The signed bytes are the encoded header, a dot and the encoded payload, exactly
                // as they appeared in the token.
                byte[] TobeSignedBytes = System.Text.Encoding.ASCII.GetBytes(TobeSignedStr);
                // BriteroPsoc6OemPublicKeyHandle must already hold a valid HSM key object when
                // this step runs.
                bool bVerifyStatus = _BriteroPsoc6Data.Ref.HsmCall.Verify(
                    "CKM_ECDSA_SHA256",
                    _BriteroPsoc6Data.BriteroPsoc6OemPublicKeyHandle,
                    TobeSignedBytes,
                    decodedSignature
                );
                if (bVerifyStatus == false)
                {
                    BriteroPsoc6ErrorPart = BriteroPsoc6ErrorCode.ERROR_READ_PROV_REQ_FILE_SIGNATURE_VALIDATION;
                }
                else
                {
                    _BriteroPsoc6Data.BriteroPsoc6ReadingProvReqInitialized = true;
                }
                if (BriteroPsoc6ErrorPart != BriteroPsoc6ErrorCode.ERROR_OK)
                {
                    // The four masks split the one error value into per-level parts. Each part is
                    // cast back to the enum, so the message shows a name where one matches and the
                    // number otherwise.
                    UInt32 ec1 = (UInt32)BriteroPsoc6ErrorPart & AlgoBriteroPsoc6Data.MASK_TOP_LEVEL_RC;
                    UInt32 ec2 = (UInt32)BriteroPsoc6ErrorPart & AlgoBriteroPsoc6Data.MASK_LEVEL_2_RC;
                    UInt32 ec3 = (UInt32)BriteroPsoc6ErrorPart & AlgoBriteroPsoc6Data.MASK_LEVEL_3_RC;
                    UInt32 ec4 = (UInt32)BriteroPsoc6ErrorPart & AlgoBriteroPsoc6Data.MASK_LEVEL_4_RC;

                    throw new ViperException(ErrorCodes.TestExecutionFailed,
                        string.Format(" DUT{0} -  Read PROV_REQ File. SysCall error: 0x{1:X8}, Application level-1 error: {2}, Application level-2 error: {3}, Application level-3 error: {4}, Application level-4 error: {5}",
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
        public string Name { get { return "Read PROV_REQ file"; } }
        public bool ModifiesDevice { get { return false; } }
        public bool RunSerial { get { return true; } }

        //---------------------------------------------------------------------------------
        public virtual bool Test(Collection<DriverValidationError> errors)
        {
            return false;
        }

        /// <summary>
        /// GetData, PutData, Get and Put take no action and return null for any input.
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

    }
}
