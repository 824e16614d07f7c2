/*
 * Builds and signs the device certificate for the device public key, only in the
 * provisioning-plus-programming job. Run first forms a 20-byte serial number, either from the
 * chip's unique ID or from the next record returned by the owner's chip-data call, and stores it
 * in the shared data object. It may build the certificate CN from a prefix plus the last serial
 * bytes in hex. Then it fills the certificate template through the HSM, signs it with ECDSA-SHA256
 * under the signing key handle, merges signature and certificate, and stores the result as hex in
 * the shared data. A failure code leads to the unusable-state call and a ViperException.
 */
using System;
using System.Collections.ObjectModel;
using AlgoPhy;
using DataIO.Viper.DriverInterface.Driver;
using DataIO.Logger;
using AlgoFoundation;
using ViperExceptions;

namespace EllaRo
{
    [Serializable]
    public class AlgoBriteroPsoc6GenCertForDeviceKey : IRun, IOperation
    {
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();
        private readonly IAlgoFpgaApi _api;
        private SwdBriteroPsoc6Parameters _params;
        private AlgoBriteroPsoc6Commands _BriteroPsoc6Commands;
        AlgoBriteroPsoc6Data _BriteroPsoc6Data;

        uint _MainFlashSize;
        uint _MainFlashRowSize;
        uint _WorkFlashSize;
        uint _WorkFlashRowSize;
        uint _MainFlashRowsPerSector;
        private bool _enabled = true;

        public AlgoBriteroPsoc6GenCertForDeviceKey(IAlgoFpgaApi api, SwdBriteroPsoc6Parameters parameter, AlgoBriteroPsoc6Data BriteroPsoc6Data,
                            uint MainFlashSize, uint MainFlashRowSize, uint MainFlashRowsPerSector,
                            uint WorkFlashSize, uint WorkFlashRowSize, AlgoBriteroPsoc6Commands BriteroPsoc6Commands)
        {
            _api = api;
            _params = parameter;
            _BriteroPsoc6Commands = BriteroPsoc6Commands;
            _BriteroPsoc6Data = BriteroPsoc6Data;
            _MainFlashSize = MainFlashSize;
            _MainFlashRowSize = MainFlashRowSize;
            _WorkFlashSize = WorkFlashSize;
            _WorkFlashRowSize = WorkFlashRowSize;
            _MainFlashRowsPerSector = MainFlashRowsPerSector;
        }

        public void Run()
        {
            if (_params.JobProcess == (int)EllaRo.JobProgVerifyProcessBriteroPsoc6.SecurityProvisioningAndDataProgrammingVerify)
            {
                BriteroPsoc6ErrorCode errorCode = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;
                SentriXScriptRpcFormatter rpcFormatter = new SentriXScriptRpcFormatter();
                string deviceCertSerNum = null;
                byte[] signedCertForPublicKey = null;
                byte[] certToHsmForPublicKeySign = null;
                uint debg = 0;

                // The serial buffer starts as 20 zero bytes, so any part not copied into stays
                // zero.
                byte[] serialNumberOfDevcert = new byte[20];

                // In the die-ID path, the unique ID is right-aligned: a 12-byte ID goes to offset
                // 20 − 12 = 8 and fills bytes 8 to 19, while bytes 0 to 7 stay zero. An ID longer
                // than 20 bytes or a null ID gives an error code instead.
                if (_BriteroPsoc6Data.BriteroPsoc6ProductProperties[(int)BriteroPsoc6ProductPropertiesIndex.USE_DIE_ID_AS_SN] == 1)
                {
                    if (_BriteroPsoc6Data.chipUniqueID == null)
                    {

                        errorCode = BriteroPsoc6ErrorCode.ERROR_GEN_CERT_DEVICE_SERIAL_NUM_NULL;
                    }
                    else if (serialNumberOfDevcert.Length < _BriteroPsoc6Data.chipUniqueID.Length)
                    {
                        errorCode = BriteroPsoc6ErrorCode.ERROR_GEN_CERT_DEVICE_SERIAL_NUM_LARGE;
                    }
                    else
                    {
                        Array.Copy(_BriteroPsoc6Data.chipUniqueID, 0, serialNumberOfDevcert, serialNumberOfDevcert.Length - _BriteroPsoc6Data.chipUniqueID.Length, _BriteroPsoc6Data.chipUniqueID.Length);

                        // Byte 0 is set to 1 after the copy, overwriting what is there; with a
                        // 12-byte ID, that is one of the padding zeros.
                        serialNumberOfDevcert[0] = 1;
                        errorCode = BriteroPsoc6ErrorCode.ERROR_OK;
                    }
                }
                else
                {
                    // Otherwise the serial comes from the owner through a CryptokiCall
                    // GetNextSerialRecord request; only a result of exactly 20 bytes is accepted,
                    // and a null result is also reported on the console.
                    byte[] tempSerNum = _BriteroPsoc6Data.Ref.BriteroPsoc6InvokeProvideChipData(_params.DutId, "CryptokiCall", "GetNextSerialRecord", null);
                    if (tempSerNum == null)
                    {
                        errorCode = BriteroPsoc6ErrorCode.ERROR_GEN_CERT_DEVICE_SERIAL_NUM_FROMFILE_NULL;
                        Console.WriteLine(" Certificate Serial Number (from file) for DEVICE KEY is NULL ");
                    }
                    else if (tempSerNum.Length != 20)
                    {
                        errorCode = BriteroPsoc6ErrorCode.ERROR_GEN_CERT_DEVICE_SERIAL_NUM_FROMFILE_LARGE;
                    }
                    else
                    {
                        Array.Copy(tempSerNum, 0, serialNumberOfDevcert, 0, tempSerNum.Length);
                        errorCode = BriteroPsoc6ErrorCode.ERROR_OK;
                    }
                }

                if (errorCode == BriteroPsoc6ErrorCode.ERROR_OK)
                {
                    // Copies the serial into the shared 20-byte field, which Reset clears on every
                    // cycle.
                    Array.Copy(serialNumberOfDevcert, _BriteroPsoc6Data.BriteroPsoc6DeviceCertSerialNumber, serialNumberOfDevcert.Length);

                    // Without the UPDATE_DEV_CERT_CN property, the CN text passed to the HSM stays
                    // an empty string.
                    deviceCertSerNum = String.Empty;
                    if (_BriteroPsoc6Data.BriteroPsoc6ProductProperties[(int)BriteroPsoc6ProductPropertiesIndex.UPDATE_DEV_CERT_CN] == 1)
                    {
                        deviceCertSerNum = _BriteroPsoc6Data.BriteroPsoc6DeviceCertCnUpdatePrefix;
                        if (_BriteroPsoc6Data.BriteroPsoc6SerialNumberDigitsInCn != 0)
                        {
                            byte[] endOfSerNum = new byte[_BriteroPsoc6Data.BriteroPsoc6SerialNumberDigitsInCn];
                            // With SerialNumberDigitsInCn = 4, the offset is 16, bytes 16 to 19
                            // are taken, and eight lower-case hex characters such as "0a1b2c3d"
                            // follow the prefix; each counted digit is one byte and yields two
                            // characters.
                            uint offsetOfSerNumDigitsInCn = 20u - _BriteroPsoc6Data.BriteroPsoc6SerialNumberDigitsInCn;
                            Array.Copy(serialNumberOfDevcert, offsetOfSerNumDigitsInCn, endOfSerNum, 0, _BriteroPsoc6Data.BriteroPsoc6SerialNumberDigitsInCn);
                            deviceCertSerNum += _BriteroPsoc6Data.ConvertByteToString(endOfSerNum, false).ToLower();
                        }
                    }

                    // The template, the device public key, the CN text and the 20-byte serial go
                    // to the HSM, along with the ecdsa-with-SHA256 signature algorithm OID; the
                    // two nulls and three empty strings are passed as given.
                    certToHsmForPublicKeySign =
                        _BriteroPsoc6Data.Ref.HsmCall.UpdateCertificate(_BriteroPsoc6Data.BriteroPsoc6DeviceCertificateTemplate,
                                                                    null, null, _BriteroPsoc6Data.BriteroPsoc6DevicePublicKey, deviceCertSerNum,
                                                                    serialNumberOfDevcert, String.Empty, String.Empty, String.Empty,
                                                                    "1.2.840.10045.4.3.2");


                    // Signs the prepared certificate body with the PKCS#11 ECDSA-SHA256 mechanism
                    // under the signing private key handle.
                    signedCertForPublicKey = _BriteroPsoc6Data.Ref.HsmCall.Sign("CKM_ECDSA_SHA256", _BriteroPsoc6Data.BriteroPsoc6SigningPrivateKeyHandle, certToHsmForPublicKeySign);

                    byte[] mergedSignature = _BriteroPsoc6Data.Ref.HsmCall.MergeCertificateSignature(certToHsmForPublicKeySign, signedCertForPublicKey, "1.2.840.10045.4.3.2");

                    // A null or empty merged certificate throws at once, without the
                    // unusable-state call that the error-code path below makes.
                    if (mergedSignature == null || mergedSignature.Length == 0 )
                    {
                        throw new ViperException(ErrorCodes.AlgoIo, string.Format(
                                       "Dut {0}: Returned Certificate for E0E1 from Host is Empty ", _params.DutId));
                    }

                    // A certificate larger than CERTIFICATE_SIZE is not stored and becomes an
                    // error code; a certificate within the limit is kept as a hex string for later
                    // steps.
                    if (mergedSignature.Length > AlgoBriteroPsoc6Constants.CERTIFICATE_SIZE)
                    {
                        errorCode = BriteroPsoc6ErrorCode.ERROR_GEN_CERT_DEVICE_UNSUPPORTED_SIZE;
                    }
                    else
                    {
                        _BriteroPsoc6Data.BriteroPsoc6DeviceCertificateAsString = rpcFormatter.ConvertByteArrayToHexString(mergedSignature);
                        errorCode = BriteroPsoc6ErrorCode.ERROR_OK;
                    }
                }


                // debg is never assigned in this step, so the SysCall part of the message always
                // reads 0x00000000; the levels are split with the same masks as in the erase step.
                if (errorCode != BriteroPsoc6ErrorCode.ERROR_OK)
                {
                    uint level1 = (uint)errorCode & AlgoBriteroPsoc6Data.MASK_TOP_LEVEL_RC;
                    uint level2 = (uint)errorCode & AlgoBriteroPsoc6Data.MASK_LEVEL_2_RC;
                    uint level3 = (uint)errorCode & AlgoBriteroPsoc6Data.MASK_LEVEL_3_RC;
                    uint level4 = (uint)errorCode & AlgoBriteroPsoc6Data.MASK_LEVEL_4_RC;

                    _BriteroPsoc6Commands.PutModuleInUnusableState(_params, _BriteroPsoc6Data, _MainFlashSize, 
                                                                _MainFlashRowSize, _MainFlashRowsPerSector, 
                                                                _WorkFlashSize, _WorkFlashRowSize);

                    throw new ViperException(ErrorCodes.ApplicationError, string.Format(
                        " DUT{0} -  Generate DEVICE KEY certificate. SysCall error: 0x{1:X8}, Application level-1 error: {2}, Application level-2 error: {3}, Application level-3 error: {4}, Application level-4 error: {5}",
                        _params.DutId, debg, (BriteroPsoc6ErrorCode)level1, (BriteroPsoc6ErrorCode)level2, (BriteroPsoc6ErrorCode)level3, (BriteroPsoc6ErrorCode)level4));
                }
            }
        }

        public bool Validate(Collection<DriverValidationError> errors)
        {
            return false;
        }

        public bool Optional { get { return false; } }

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public string Name
        {
            get { return "Generate Certificate for DEV_PUB_KEY"; }
        }

        /// <summary>
        /// This step writes only to the shared data object and the HSM, not to the device, and
        /// reports false here; RunSerial below reports true.
        /// </summary>
        public bool ModifiesDevice
        {
            get { return false; }
        }

        public bool RunSerial
        {
            get { return true; }
        }

        public virtual bool Test(System.Collections.ObjectModel.Collection<DataIO.Viper.DriverInterface.Driver.DriverValidationError> errors)
        {
            return false;
        }


        // Methods to support contextual operations (don't make sense for Run operations).
        public byte[] GetData(byte[] dat) { return null; }
        public byte[] PutData(byte[] dat) { return null; }
        public string Get(string msg) { return null; }
        public string Put(string cmd) { return null; }

    }
}
