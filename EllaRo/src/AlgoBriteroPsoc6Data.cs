/*
 * Holds the shared state for the BriteroPsoc6 steps: chip values taken from eFuse and hex data,
 * certificate, key and JWT material, target addresses, and flags that record which groups were
 * loaded. Init must run first, because it stores the addresses and allocates the fixed-size
 * buffers that Reset later clears in place. Reset wipes values between runs, but a group whose
 * Initialized flag is true keeps its contents. Step classes such as the erase and
 * device-certificate steps receive one instance and read and write its properties directly. The
 * class also formats byte buffers as hex and writes buffers or long strings to the class logger.
 */
using System;
using System.Text;
using DataIO.Logger;

namespace EllaRo
{
    /// <summary>
    /// Because it derives from MarshalByRefObject, callers across an AppDomain boundary get a proxy
    /// to this one instance rather than a copy, so values written by one step are visible to the
    /// others.
    /// </summary>
    public class AlgoBriteroPsoc6Data: MarshalByRefObject
    {
        /// <summary>
        /// Shared by every instance; only the two log-writing helpers at the end of the class use
        /// it.
        /// </summary>
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        /// <summary>
        /// The owning EllaRo object; the certificate step reaches the chip-data call and the HSM
        /// calls through it.
        /// </summary>
        public EllaRo Ref;

        // The four level masks that split a BriteroPsoc6ErrorCode value, top level first.
        public const uint MASK_TOP_LEVEL_RC = (uint)BriteroPsoc6ErrorCodeLevelMask.L1;
        public const uint MASK_LEVEL_2_RC = (uint)BriteroPsoc6ErrorCodeLevelMask.L2;
        public const uint MASK_LEVEL_3_RC = (uint)BriteroPsoc6ErrorCodeLevelMask.L3;
        public const uint MASK_LEVEL_4_RC = (uint)BriteroPsoc6ErrorCodeLevelMask.L4;

        // The "type" value that each JWT file carries in its payload.
        public const string _FORMAT_TYPE_CY_AUTH = "CY_AUTH";
        public const string _FORMAT_TYPE_OEM_ROT_AUTH = "OEM_ROT_AUTH";
        public const string _FORMAT_TYPE_OEM_GRP_PRIV_KEY = "OEM_GRP_PRIV_KEY";

        /// <summary>
        /// The default Script deice context, which will be replaced with with dut specific
        /// device context once it's populated. This way we can insure dut specific get the 
        /// data assigned.
        /// </summary>
        public uint ScriptDeviceContext;

        /// <summary>
        /// Only Ref is set here; every array stays null until Init runs, so Reset or any step that
        /// indexes these buffers needs Init first.
        /// </summary>
        public AlgoBriteroPsoc6Data(EllaRo classRef)
        {
            Ref = classRef;
        }

        public byte[] eFuseSectionFromHexFileInBits { get; set; }           /** used in Multiple hex script */
        public byte[] eFuseSectionFromHexFileInBytes { get; set; }          /** used in Multiple hex script */
        public byte[] secureHash { get; set; }                              /** used in Multiple hex script */
        public byte   hashZeros { get; set; }    /* In hex file */          /** used in Multiple hex script */
        public byte[] isEfuseDataAvailable { get; set; }                    /** used in Multiple hex script */
        public byte[] chipFamilyID { get; set; }                            /** used in Multiple hex script */
        public byte[] chipRevisionMajor { get; set; }                       /** used in Multiple hex script */
        public byte[] chipRevisionMinor{ get; set; }                        /** used in Multiple hex script */
        public uint chipSiliconID { get; set; }                             /** used in Multiple hex script */
        public byte[] chipSiliconIDHiLo{ get; set; }                        /** used in Multiple hex script */
        public byte[] chipEfuseLifeCycle{ get; set; }                       /** used in Multiple hex script */
        public byte[] chipEfuseDAR{ get; set; }                             /** used in Multiple hex script */
        public byte[] chipEfuseSAR{ get; set; }                             /** used in Multiple hex script */
        public byte[] chipEfuseSecureHash{ get; set; }                      /** used in Multiple hex script */
        public byte[] chipEfuseHashZeros{ get; set; }                       /** used in Multiple hex script */
        public byte[] chipUniqueID { get; set; }                            /** used in Multiple hex script */
        public bool isTOC2Available { get; set; }                           /** used in Multiple hex script */
        public bool isRTOC2Available { get; set; }                          /** used in Multiple hex script */

        public byte[] BriteroPsoc6ProductProperties { get; set;}
        public byte[] BriteroPsoc6DeviceCertSerialNumber { get; set; }
        public byte[] BriteroPsoc6DeviceCertificateTemplate { get; set; }
        public string BriteroPsoc6HsmSigningCertificateAsString { get; set; }
        public string BriteroPsoc6DeviceCertCnUpdatePrefix { get; set; }
        public uint   BriteroPsoc6SerialNumberDigitsInCn { get; set; }
        public int[]  BriteroPsoc6HsmSigningCertificateSize { get; set; }
        public string BriteroPsoc6HsmSigningCertificateInPemFormat { get; set; }
        public string BriteroPsoc6DeviceCertificateAsString { get; set; }
        public string BriteroPsoc6OemChainOfTrustCertificateOneAsString { get; set; }
        public int[]  BriteroPsoc6OemChainOfTrustCertificateOneSize { get; set; }
        public string BriteroPsoc6OemChainOfTrustCertificateTwoAsString { get; set; }
        public int[]  BriteroPsoc6OemChainOfTrustKeySize { get; set; }
        public byte[] BriteroPsoc6OemChainOfTrustKey { get; set; }
        public int[]  BriteroPsoc6OemChainOfTrustCertificateTwoSize { get; set; }
        public string BriteroPsoc6OemChainOfTrustCertificateOneInPemFormat { get; set; }
        public string BriteroPsoc6OemChainOfTrustCertificateTwoInPemFormat { get; set; }
        public byte[] BriteroPsoc6ImageCertPublicKey { get; set; }
        public string BriteroPsoc6ImageCertPublicKeyHandle { get; set; }
        public byte[] BriteroPsoc6CypressPublicKey { get; set; }
        public string BriteroPsoc6CypressPublicKeyHandle { get; set; }
        public string BriteroPsoc6HsmPrivateKeyHandle { get; set; }
        public byte[] BriteroPsoc6HsmPublicKey { get; set; }
        public string BriteroPsoc6SigningPrivateKeyHandle { get; set; }
        public byte[] BriteroPsoc6HsmSigningPublicKey { get; set; }
        public byte[] BriteroPsoc6DevicePublicKey { get; set; }
        public string BriteroPsoc6DevicePublicKeyHandle { get; set; }
        public byte[] BriteroPsoc6OemPublicKey { get; set; }
        public string BriteroPsoc6OemPublicKeyHandle { get; set; }
        public string BriteroPsoc6JwtCyAuth { get; set; }
        public string BriteroPsoc6JwtEntranceExam { get; set; }
        public string BriteroPsoc6JwtProvReq { get; set; }
        public string BriteroPsoc6JwtImageCert{ get; set; }
        public string BriteroPsoc6JwtRotAuth { get; set; }
        public string BriteroPsoc6JwtOemGrpKeys { get; set; }
        public string BriteroPsoc6JwtOemGrpKeyPayload { get; set; }
        public string BriteroPsoc6JwtRotCmd{ get; set; }
        public string BriteroPsoc6JwtProvCmd { get; set; }
        public string BriteroPsoc6ProdId { get; set; }
        public string BriteroPsoc6JwtDevResp { get; set; }
        public string BriteroPsoc6DeviceID { get; set; }
        public uint   BriteroPsoc6EntranceExamSramScratchAddress { get; set; }
        public uint   BriteroPsoc6EntranceExamSramScratchAddressSize { get; set; }
        public uint   BriteroPsoc6IpcStructureAddress { get; set; }
        public bool   BriteroPsoc6PutModuleInUnusableState { get; set; }
        public string BriteroPsoc6DeviceDescription { get; set; }
        public string BriteroPsoc6EntranceExamPayload { get; set; }
        public string BriteroPsoc6ProvReqPayload { get; set; }
        public string BriteroPsoc6ImageCertPayload { get; set; }

        public bool BriteroPsoc6ProductPropertiesInitialized { get; set; }
        public bool BriteroPsoc6ReadingJwtFilesInitialized { get; set; }
        public bool BriteroPsoc6ReadingCyAuthInitialized { get; set; }
        public bool BriteroPsoc6ReadingRotAuthInitialized { get; set; }
        public bool BriteroPsoc6ReadingProvReqInitialized { get; set; }
        public bool BriteroPsoc6ReadingEntranceExamInitialized { get; set; }
        public bool BriteroPsoc6ReadingImageCertInitialized { get; set; }
        public bool BriteroPsoc6ReadingGroupKeyInitialized { get; set; }

        public string BriteroPsoc6ChipProtectionState { get; set; }

/* Multiple hex file script variable */

        public uint AddressMemSizeRom { get; set; }
        public uint AddressMemBaseIpc { get; set; }
        public uint AddressVtBase { get; set; }
        public uint AddressMemBasePpu4 { get; set; }
        public uint AddressIpcIntrStruct { get; set; }
        public uint OffsetIpcStructLockStatus { get; set; }
        public uint AddressDefaultSramScratch { get; set; }

        public void Init(uint memSizeRom, uint memBaseIpc, uint addrVtBase, uint addrMemBasePpu4, 
                            uint addrIpcIntrStruct, uint offsetIpcStructLockStatus, uint defaultSramScratchAddr)
        {
            AddressMemSizeRom = memSizeRom;
            AddressMemBaseIpc = memBaseIpc;
            AddressVtBase = addrVtBase;
            AddressMemBasePpu4 = addrMemBasePpu4;
            AddressIpcIntrStruct = addrIpcIntrStruct;
            OffsetIpcStructLockStatus = offsetIpcStructLockStatus;
            AddressDefaultSramScratch = defaultSramScratchAddr;

            // Init sets the context to 0xFFFF, and Reset never changes it, so the value stays
            // until something else assigns it.
            ScriptDeviceContext = 0xFFFF;

            // 1024 is 128 × 8, so the bits array has one entry for each bit of the 128-byte array.
            eFuseSectionFromHexFileInBits = new byte[1024];
            eFuseSectionFromHexFileInBytes = new byte[128];

            // Each chip buffer gets its fixed length here, and Reset clears contents without
            // reallocating, so these lengths last until a property is reassigned; the 12-byte
            // unique ID fits right-aligned into the 20-byte device certificate serial.
            secureHash = new byte[16];
            hashZeros = 0;
            isEfuseDataAvailable = new byte[1];
            chipFamilyID = new byte[2];
            chipRevisionMajor = new byte[1];
            chipRevisionMinor = new byte[1];
            chipSiliconID = 0;
            chipSiliconIDHiLo = new byte[2];
            chipEfuseLifeCycle = new byte[1];
            isTOC2Available = false;
            isRTOC2Available = false;
            chipEfuseDAR = new byte[2];
            chipEfuseSAR = new byte[2];
            chipEfuseSecureHash = new byte[16];
            chipEfuseHashZeros = new byte[1];
            chipUniqueID = new byte[12];

            // The properties buffer is indexed by BriteroPsoc6ProductPropertiesIndex values in the
            // certificate step, and the 20-byte serial field matches the 20-byte buffer that step
            // copies into it.
            BriteroPsoc6ProductProperties = new byte[AlgoBriteroPsoc6Constants.GET_PROPERTIES_SIZE];
            BriteroPsoc6DeviceCertSerialNumber = new byte[20];
            BriteroPsoc6HsmSigningCertificateAsString = null;
            BriteroPsoc6DeviceCertCnUpdatePrefix = null;
            BriteroPsoc6SerialNumberDigitsInCn = 0;
            // The size fields are one-element arrays: element 0 carries the value, and Reset
            // zeroes it in place.
            BriteroPsoc6HsmSigningCertificateSize = new int[1];
            BriteroPsoc6HsmSigningCertificateInPemFormat = null;
            BriteroPsoc6DeviceCertificateAsString = null;
            BriteroPsoc6OemChainOfTrustCertificateOneAsString = null;
            BriteroPsoc6OemChainOfTrustCertificateOneSize = new int[1];
            BriteroPsoc6OemChainOfTrustKey = null;
            BriteroPsoc6OemChainOfTrustKeySize = new int[1];
            BriteroPsoc6OemChainOfTrustCertificateTwoAsString = null;
            BriteroPsoc6OemChainOfTrustCertificateTwoSize = new int[1];
            BriteroPsoc6OemChainOfTrustCertificateOneInPemFormat = null;
            BriteroPsoc6OemChainOfTrustCertificateTwoInPemFormat = null;
            BriteroPsoc6ImageCertPublicKey = new byte[65];
            BriteroPsoc6CypressPublicKey = new byte[65];
            BriteroPsoc6HsmPublicKey = new byte[64];
            BriteroPsoc6HsmSigningPublicKey = new byte[64];
            BriteroPsoc6DevicePublicKey = new byte[65];
            BriteroPsoc6OemPublicKey = new byte[65];
            BriteroPsoc6JwtCyAuth = null;
            BriteroPsoc6JwtEntranceExam = null;
            BriteroPsoc6JwtProvReq = null;
            BriteroPsoc6JwtImageCert = null;
            BriteroPsoc6JwtRotAuth = null;
            BriteroPsoc6JwtOemGrpKeys = null;
            BriteroPsoc6JwtOemGrpKeyPayload = null;
            BriteroPsoc6JwtRotCmd = null;
            BriteroPsoc6JwtProvCmd = null;
            BriteroPsoc6ProdId = null;
            BriteroPsoc6JwtDevResp = null;
            BriteroPsoc6DeviceID = null;

            /* PSOC6 platform related fields for Entrance Exam script */
            BriteroPsoc6EntranceExamSramScratchAddress = defaultSramScratchAddr;
            BriteroPsoc6EntranceExamSramScratchAddressSize = 16384;
            BriteroPsoc6IpcStructureAddress = AddressMemBaseIpc + 64;
            BriteroPsoc6PutModuleInUnusableState = false;
            BriteroPsoc6DeviceDescription = null;

            /* Initialized flags */
            BriteroPsoc6ProductPropertiesInitialized = false;
            BriteroPsoc6ReadingJwtFilesInitialized = false;
            BriteroPsoc6ReadingCyAuthInitialized = false;
            BriteroPsoc6ReadingRotAuthInitialized = false;
            BriteroPsoc6ReadingProvReqInitialized = false;
            BriteroPsoc6ReadingEntranceExamInitialized = false;
            BriteroPsoc6ReadingImageCertInitialized = false;
            BriteroPsoc6ReadingGroupKeyInitialized =false;

            /* Payloads - initial memory areas*/
            BriteroPsoc6EntranceExamPayload = null;
            BriteroPsoc6ProvReqPayload = null;
            BriteroPsoc6ImageCertPayload = null;

            BriteroPsoc6ChipProtectionState = null;
        }

        /// <summary>
        /// Array.Clear throws ArgumentNullException on a null array, so Init must have allocated
        /// these buffers before Reset is called. Each guarded block clears its group only when that
        /// group's flag is false, so a true flag keeps loaded values across resets. The addresses
        /// stored by Init and ScriptDeviceContext are left unchanged.
        /// </summary>
        public void Reset()
        {
            Array.Clear(eFuseSectionFromHexFileInBits, 0, eFuseSectionFromHexFileInBits.Length);
            Array.Clear(eFuseSectionFromHexFileInBytes, 0, eFuseSectionFromHexFileInBytes.Length);
            Array.Clear(secureHash, 0, secureHash.Length);
            hashZeros = 0;

            Array.Clear(isEfuseDataAvailable, 0, isEfuseDataAvailable.Length);
            Array.Clear(chipFamilyID, 0, chipFamilyID.Length);
            Array.Clear(chipRevisionMajor, 0, chipRevisionMajor.Length);
            Array.Clear(chipRevisionMinor, 0, chipRevisionMinor.Length);
            chipSiliconID = 0;
            Array.Clear(chipSiliconIDHiLo, 0, chipSiliconIDHiLo.Length);
            Array.Clear(chipEfuseLifeCycle, 0, chipEfuseLifeCycle.Length);
            Array.Clear(chipEfuseDAR, 0, chipEfuseDAR.Length);
            Array.Clear(chipEfuseSAR, 0, chipEfuseSAR.Length);
            Array.Clear(chipEfuseSecureHash, 0, chipEfuseSecureHash.Length);
            Array.Clear(chipEfuseHashZeros, 0, chipEfuseHashZeros.Length);
            Array.Clear(chipUniqueID, 0, chipUniqueID.Length);

            // The product-properties group covers the properties bytes, the product ID, the
            // certificate texts, their size cells and the HSM signing public key.
            if (BriteroPsoc6ProductPropertiesInitialized == false)
            {
                BriteroPsoc6ProdId = null;
                Array.Clear(BriteroPsoc6ProductProperties, 0, BriteroPsoc6ProductProperties.Length);
                BriteroPsoc6OemChainOfTrustCertificateOneAsString = null;
                BriteroPsoc6OemChainOfTrustCertificateTwoAsString = null;
                BriteroPsoc6HsmSigningCertificateAsString = null;
                BriteroPsoc6DeviceCertCnUpdatePrefix = null;
                BriteroPsoc6SerialNumberDigitsInCn = 0;
                BriteroPsoc6HsmSigningCertificateInPemFormat = null;
                BriteroPsoc6OemChainOfTrustCertificateOneInPemFormat = null;
                BriteroPsoc6OemChainOfTrustCertificateTwoInPemFormat = null;

                Array.Clear(BriteroPsoc6OemChainOfTrustCertificateOneSize, 0, BriteroPsoc6OemChainOfTrustCertificateOneSize.Length);
                Array.Clear(BriteroPsoc6OemChainOfTrustCertificateTwoSize, 0, BriteroPsoc6OemChainOfTrustCertificateTwoSize.Length);
                Array.Clear(BriteroPsoc6HsmSigningCertificateSize, 0, BriteroPsoc6HsmSigningCertificateSize.Length);

                Array.Clear(BriteroPsoc6HsmSigningPublicKey, 0, BriteroPsoc6HsmSigningPublicKey.Length);
            }

            // The device certificate serial and text are cleared on every Reset, whatever the
            // flags say.
            Array.Clear(BriteroPsoc6DeviceCertSerialNumber, 0, BriteroPsoc6DeviceCertSerialNumber.Length);
            BriteroPsoc6DeviceCertificateAsString = null;

            isTOC2Available = false;
            isRTOC2Available = false;

            // A JWT string listed here survives only if this flag and its own group flag are both
            // true; for example, JwtCyAuth is kept only when ReadingJwtFilesInitialized and
            // ReadingCyAuthInitialized are both true, because either false block sets it to null.
            if (BriteroPsoc6ReadingJwtFilesInitialized == false)
            {
                /* There is no memory allocated to these strings, hence no need to clear this string is not NULL */
                BriteroPsoc6JwtCyAuth = null;
                BriteroPsoc6JwtProvReq = null;
                BriteroPsoc6JwtEntranceExam = null;
                BriteroPsoc6JwtImageCert = null;
            }

            // The Cypress and HSM public keys are cleared in place, so they keep their 65- and
            // 64-byte lengths.
            if(BriteroPsoc6ReadingCyAuthInitialized == false)
            {
                BriteroPsoc6JwtCyAuth = null;
                Array.Clear(BriteroPsoc6CypressPublicKey, 0, BriteroPsoc6CypressPublicKey.Length);
                Array.Clear(BriteroPsoc6HsmPublicKey,0,BriteroPsoc6HsmPublicKey.Length);
            }

            if (BriteroPsoc6ReadingRotAuthInitialized == false)
            {
                BriteroPsoc6JwtRotAuth = null;
                Array.Clear(BriteroPsoc6OemPublicKey, 0, BriteroPsoc6OemPublicKey.Length);

            }

            if (BriteroPsoc6ReadingProvReqInitialized == false)
            {
                BriteroPsoc6JwtProvReq = null;
                BriteroPsoc6ProvReqPayload = null;
            }

            if (BriteroPsoc6ReadingImageCertInitialized == false)
            {
                BriteroPsoc6JwtImageCert = null;
                BriteroPsoc6ImageCertPayload = null;
                Array.Clear(BriteroPsoc6ImageCertPublicKey, 0, BriteroPsoc6ImageCertPublicKey.Length);
            }

            // Unlike Init, this block sets the scratch address and size to 0 rather than the
            // default address and 16384, so they stay 0 until something sets them again; only the
            // IPC address goes back to its Init value.
            if (BriteroPsoc6ReadingEntranceExamInitialized == false)
            {
                BriteroPsoc6EntranceExamPayload = null;
                BriteroPsoc6EntranceExamSramScratchAddress = 0;
                BriteroPsoc6EntranceExamSramScratchAddressSize = 0;

                /* This field should be updated in the actual Entrance Exam script */
                BriteroPsoc6IpcStructureAddress = AddressMemBaseIpc + 64;
            }

            if (BriteroPsoc6ReadingGroupKeyInitialized == false)
            {
                BriteroPsoc6JwtOemGrpKeys = null;
            }

            // The device public key, the command and response JWTs, the device ID, the
            // unusable-state flag, the description and the protection state are cleared on every
            // Reset.
            Array.Clear(BriteroPsoc6DevicePublicKey, 0, BriteroPsoc6DevicePublicKey.Length);

            BriteroPsoc6JwtRotCmd = null;
            BriteroPsoc6JwtProvCmd = null;
            BriteroPsoc6JwtDevResp = null;
            BriteroPsoc6DeviceID = null;
            BriteroPsoc6PutModuleInUnusableState = false;
            BriteroPsoc6DeviceDescription = null;
            BriteroPsoc6ChipProtectionState = null;

        }

        /// <summary>
        /// Converts a byte buffer to a hex string
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="withSpaces"></param>
        public string ConvertByteToString(byte[] buffer, bool withSpaces = true)
        {
            if (buffer == null)
            {
                return null;
            }

            // When withSpaces is true, every byte gets a leading space, including the first:
            // {0x0A, 0xFF} gives " 0A FF", and with false it gives "0AFF". Digits are upper case,
            // and an empty buffer gives an empty string.
            StringBuilder hexString = new StringBuilder();
            foreach (byte b in buffer)
            {
                //if there should be a space between the Hex chars, use appropriate format.
                hexString.Append(withSpaces
                                     ? string.Format(" {0:X2}", b)
                                     : string.Format("{0:X2}", b));
            }
            return hexString.ToString();

        }

        /// <summary>
        /// Writes one log line: startText, then each byte as two upper-case hex digits followed by
        /// a space. For example, "Key: " with {0x01, 0xAB} logs "Key: 01 AB ", and a null buffer
        /// logs startText alone.
        /// </summary>
        public void WriteBufferToLogFile(string startText, byte[] buffer)
        {
            StringBuilder data = new StringBuilder();

            data.Append(startText);

            if (buffer != null)
            {
                foreach (byte ch in buffer)
                {
                    data.Append(String.Format("{0:X2} ", ch));
                }
            }

            Logger.Info(data.ToString());
        }

        /// <summary>
        /// Logs startText on its own line, then the data in lines of at most 128 characters; a
        /// 300-character string gives lines of 128, 128 and 44.
        /// </summary>
        public void WriteStringToLogFile(string startText, string data)
        {
            StringBuilder buff = new StringBuilder();
            int length = 0;

            buff.Append(startText);
            Logger.Info(buff.ToString());
            buff.Clear();

            if (data != null)
            {
                foreach (char ch in data)
                {
                    buff.Append(ch);
                    length++;
                    // The counter is reset after each flush, so a string of exactly 256 characters
                    // gives two full lines and no empty third line.
                    if (length == 128)
                    {
                        Logger.Info(buff.ToString());
                        buff.Clear();
                        length = 0;
                    }
                }
            }

            // This writes the remaining partial chunk; for null or empty data, only the startText
            // line is logged.
            if (length != 0)
            {
                Logger.Info(buff.ToString());
            }

        }
    }
}
