/*
 * Defines one error code space for PSoC 6 operations as a uint enum, with four value bands at
 * separate bit positions. The plain ERROR_ codes run from 0x1 to 0x165 and fit in bits 0 to 10.
 * The L3_ codes are multiples of 0x800 in bits 11 to 19. The L2_ codes are multiples of 0x100000
 * in bits 20 to 25, and the L1_ codes are multiples of 0x4000000 in bits 26 to 30. Because the
 * bands never overlap, one member from each band can share a single uint and each can be read back
 * by masking and shifting.
 */
namespace EllaRo
{
    /// <summary>
    /// The underlying type is uint, and every member is at most 0x40000000, so bit 31 is never set
    /// and a cast to int stays non-negative. There is no [Flags] attribute. Enum.ToString therefore
    /// prints a decimal number for any value with no exact member. For example, 0x800 + 0x1A =
    /// 0x81A prints as "2074", and Enum.GetName returns null for it. C# allows a cast from any uint
    /// to this type without a check, so code that receives a raw value cannot assume it names a
    /// member.
    /// </summary>
    public enum BriteroPsoc6ErrorCode : uint
    {
        /// <summary>
        /// Success is 0x1, not 0. A field or array slot of this type that was never assigned holds
        /// default 0, which no member uses. A test against zero therefore tells nothing about
        /// success. Only a comparison with ERROR_OK does. If bits from the L bands are set on the
        /// same value, that equality fails even when the low field is 0x1.
        /// </summary>
        ERROR_OK                                                             = 0x1, 
        /// <summary>
        /// This is the low-band unknown code (0x2). L1_ERROR_UNKNOWN is a separate value
        /// (0x4000000) in the top band, and the two can appear together in one combined value.
        /// </summary>
        ERROR_UNKNOWN                                                        = 0x2, 
        /// <summary>
        /// The low band is numbered one by one from 0x1 with no gaps up to 0x165. Its field is bits
        /// 0 to 10, so it is read back with value &amp; 0x7FF. For example, 0x81A &amp; 0x7FF gives
        /// 0x1A, ERROR_PROGRAM_FLASH_SROM_API.
        /// </summary>
        ERROR_TIME_ELAPSED                                                   = 0x3, 
        ERROR_HANDSHAKE                                                      = 0x4, 
        ERROR_IPC_ACQUIRE                                                    = 0x5, 
        ERROR_IPC_POLLLOCKSTATUS                                             = 0x6, 
        /// <summary>
        /// The silicon ID codes are split across the list. The general code and its TYPE0 and TYPE1
        /// variants sit at 0x7 to 0x9. Their _SYSCALL_FAILURE counterparts sit far later, at 0x12D
        /// and 0x12E, so a switch on the family has to list both places.
        /// </summary>
        ERROR_CHECK_SILICON_ID                                               = 0x7, 
        ERROR_CHECK_SILICON_ID_TYPE0                                         = 0x8, 
        ERROR_CHECK_SILICON_ID_TYPE1                                         = 0x9, 
        /// <summary>
        /// The basic flash codes run from 0x A to 0xE. The program-flash sub-codes are 0x1A to
        /// 0x1D. Each of those four names has an L3_ member with the same suffix, at 0x800, 0x1000,
        /// 0x1800 and 0x2000, so one step can be reported in both bands.
        /// </summary>
        ERROR_ERASE_FLASH_ALL                                                = 0xA, 
        ERROR_ERASE_FLASH_SECTOR                                             = 0xB, 
        ERROR_PROGRAM_FLASH                                                  = 0xC, 
        ERROR_VERIFY_FLASH                                                   = 0xD, 
        ERROR_READ_FLASH                                                     = 0xE, 
        ERROR_READ_EFUSE_BYTE                                                = 0xF, 
        /// <summary>
        /// These are the eFuse read codes, one per named section, from 0xF to 0x15. The same
        /// section names return later in the PROGRAM_EFUSE codes (0x2E to 0x33) and the
        /// VERIFY_EFUSE codes (0x3A to 0x3F), though not in the same order.
        /// </summary>
        ERROR_READ_EFUSE_SECUREHASH                                          = 0x10,
        ERROR_READ_EFUSE_HASHZEROS                                           = 0x11,
        ERROR_READ_EFUSE_DEADACCESSRESTRICT                                  = 0x12,
        ERROR_READ_EFUSE_SECUREACCESSRESTRICT                                = 0x13,
        ERROR_READ_EFUSE_LIFECYCLESTAGE                                      = 0x14,
        ERROR_READ_EFUSE_CUSTOMER_DATA_SECTION                               = 0x15,
        /// <summary>
        /// These are the three WRITEIO codes, 0x16 to 0x18. Only the last one, NOTIFY_IPC_STRUCT,
        /// has an L3_ counterpart, L3_ERROR_WRITEIO_NOTIFY_IPC_STRUCT = 0x2800, which is L3 index
        /// 5.
        /// </summary>
        ERROR_WRITEIO_IPC_STRUCT                                             = 0x16, 
        ERROR_WRITEIO_ENABLE_INT_NOTIFY_IPC_STRUCT                           = 0x17, 
        ERROR_WRITEIO_NOTIFY_IPC_STRUCT                                      = 0x18, 
        /// <summary>
        /// Status polling has its own code here (0x19). Its parity-bit variant was numbered much
        /// later, at 0x42, and the L1 band also has SWD_TIMEOUT and SWD_RETRIES members with the
        /// same IPC_POLL_SROM_API_STATUS stem.
        /// </summary>
        ERROR_IPC_POLL_SROM_API_STATUS                                       = 0x19,
        ERROR_PROGRAM_FLASH_SROM_API                                         = 0x1A,
        ERROR_PROGRAM_FLASH_DATA_AND_INTEGRITY_CHECK                         = 0x1B,
        ERROR_PROGRAM_FLASH_START_ADDRESS                                    = 0x1C,
        ERROR_PROGRAM_FLASH_DATABYTE_LOCATION                                = 0x1D,
        /// <summary>
        /// These three ISNOT_EMPTY codes (0x1E to 0x20) pair with the WHILE_CHECKING_IF_EMPTY codes
        /// at 0x26 to 0x28. The dead-access-restrict pair came later and sits apart, at 0x43 and
        /// 0x44.
        /// </summary>
        ERROR_EFUSE_SECURE_HASH_ISNOT_EMPTY                                  = 0x1E,
        ERROR_EFUSE_SECURE_HASH_ZEROS_ISNOT_EMPTY                            = 0x1F,
        ERROR_EFUSE_SECURE_ACCESS_RESTRICT_ISNOT_EMPTY                       = 0x20,
        /// <summary>
        /// The spelling MATHCED is part of the member name. Code that finds members by name with
        /// Enum.Parse must use the same spelling.
        /// </summary>
        ERROR_READ_EFUSE_DEADACCESSRESTRICT_NOT_MATHCED                      = 0x21,
        /// <summary>
        /// Hash generation for a flash region is spread over 0x22, 0x23, 0x2C and 0x2D. There is
        /// also a syscall variant at 0x134.
        /// </summary>
        ERROR_GENERATE_HASH_FLASHREGION_WRITEIO                              = 0x22,
        ERROR_GENERATE_HASH_FLASHREGION_CALLSROMAPI                          = 0x23,
        /// <summary>
        /// Blowing an eFuse byte is reported as 0x24 in the low band, as
        /// ERROR_BLOW_EFUSE_BYTE_SYSCALL_FAILURE (0x133), and as L3_ERROR_BLOW_EFUSE_BYTE (0x5000),
        /// which is the highest L3 index, 10.
        /// </summary>
        ERROR_BLOW_EFUSE_BYTE                                                = 0x24,
        ERROR_READ_EFUSE_BYTE_WHILE_CHECKING_FOR_EMPTY                       = 0x25,
        ERROR_EFUSE_SECURE_HASH_WHILE_CHECKING_IF_EMPTY                      = 0x26,
        ERROR_EFUSE_HASH_ZEROS_WHILE_CHECKING_IF_EMPTY                       = 0x27,
        ERROR_EFUSE_SECURE_ACCESS_RESTRICT_WHILE_CHECKING_IF_EMPTY           = 0x28,
        /// <summary>
        /// Two codes here share the BYTETOBITS_WHILE_COMPARISON stem and differ only by the
        /// trailing _2. They are separate values, 0x2A and 0x2B.
        /// </summary>
        ERROR_READ_EFUSE_DEADACCESSRESTRICT_READ_WHILE_COMPARISON            = 0x29,
        ERROR_READ_EFUSE_DEADACCESSRESTRICT_BYTETOBITS_WHILE_COMPARISON      = 0x2A,
        ERROR_READ_EFUSE_DEADACCESSRESTRICT_BYTETOBITS_WHILE_COMPARISON_2    = 0x2B,
        ERROR_GENERATE_HASH_FLASHREGION_READ_HASH                            = 0x2C,
        ERROR_GENERATE_HASH_FLASHREGION_READ_HASHZEROS                       = 0x2D,
        /// <summary>
        /// There is one PROGRAM_EFUSE code for each eFuse section, numbered one by one from 0x2E to
        /// 0x33.
        /// </summary>
        ERROR_PROGRAM_EFUSE_SECURE_ACCESS_RESTRICT                           = 0x2E,
        ERROR_PROGRAM_EFUSE_DEAD_ACCESS_RESTRICT                             = 0x2F,
        ERROR_PROGRAM_EFUSE_SECURE_HASH                                      = 0x30,
        ERROR_PROGRAM_EFUSE_HASH_ZEROS                                       = 0x31,
        ERROR_PROGRAM_EFUSE_LIFE_CYCLE_STAGE                                 = 0x32,
        ERROR_PROGRAM_EFUSE_CUSTOMER_DATA                                    = 0x33,
        ERROR_READ_EFUSE_SECTION                                             = 0x34,
        ERROR_READ_EFUSE_SECTION_CONVERT_TO_BITS                             = 0x35,

        /// <summary>
        /// Blank lines between groups only separate them on screen. Numbering continues from the
        /// previous member's explicit value, and every member here has an explicit value, so moving
        /// a line does not change any number.
        /// </summary>
        ERROR_READING_CPUSS_PROTECTION                                       = 0x36,
        ERROR_CPU_NOT_IN_NORMAL_STATE                                        = 0x37,

        /// <summary>
        /// The VERIFY_EFUSE codes (0x3A to 0x3F) name the same sections as PROGRAM_EFUSE, but in
        /// roughly the reverse order: CUSTOMER_DATA first, SECURE_HASH last.
        /// </summary>
        ERROR_HEX_FILE_NO_SECURE_LIFE_CYCLE_STAGE                            = 0x38,
        ERROR_CHECK_FACTORY_HASH                                             = 0x39,
        ERROR_VERIFY_EFUSE_CUSTOMER_DATA                                     = 0x3A,
        ERROR_VERIFY_EFUSE_LIFE_CYCLE_STAGE                                  = 0x3B,
        ERROR_VERIFY_EFUSE_SAR                                               = 0x3C,
        ERROR_VERIFY_EFUSE_DAR                                               = 0x3D,
        ERROR_VERIFY_EFUSE_HASH_ZERO                                         = 0x3E,
        ERROR_VERIFY_EFUSE_SECURE_HASH                                       = 0x3F,
        ERROR_METADATA_SIZE                                                  = 0x40,
        ERROR_METADATA_MISMATCH                                              = 0x41,

        /// <summary>
        /// This is the parity-bit variant of 0x19. In the top band, L1_ERROR_SWD_PARITY_BIT
        /// (0x8000000) is a different value with a similar name.
        /// </summary>
        ERROR_IPC_POLL_SROM_API_STATUS_PARITY_BIT                            = 0x42,

        ERROR_EFUSE_DEAD_ACCESS_RESTRICT_WHILE_CHECKING_IF_EMPTY             = 0x43,

        ERROR_EFUSE_DEAD_ACCESS_RESTRICT_ISNOT_EMPTY                         = 0x44,

        /// <summary>
        /// The erase codes follow a fixed pattern: an ERASE_ROW_OPCODE code, then an
        /// ERASE_ROW_ADDRESS code, then a general code. WFLASH uses 0x45 to 0x47. MFLASH and TOC3
        /// repeat the pattern at 0x13B to 0x140.
        /// </summary>
        ERROR_ERASE_WFLASH_ERASE_ROW_OPCODE                                  = 0x45,
        ERROR_ERASE_WFLASH_ERASE_ROW_ADDRESS                                 = 0x46,
        ERROR_ERASE_WFLASH                                                   = 0x47,

        ERROR_READ_UNIQUE_ID                                                 = 0x48,

        /// <summary>
        /// There are five SFLASH areas with general codes here, 0x49 to 0x4D. Each one's OPCODE and
        /// ADDRESS pair comes later, in the same area order, from 0x5D to 0x66. For example, NAR's
        /// general code is 0x4A and its pair is 0x5F and 0x60.
        /// </summary>
        ERROR_ERASE_SFLASH_USERAREA                                          = 0x49,
        ERROR_ERASE_SFLASH_NAR                                               = 0x4A,
        ERROR_ERASE_SFLASH_PUBLIC_KEY                                        = 0x4B,
        ERROR_ERASE_SFLASH_TOC2                                              = 0x4C,
        ERROR_ERASE_SFLASH_RTOC2                                             = 0x4D,

        /// <summary>
        /// The product-properties codes come in three batches: 0x4E to 0x59 here, the NOT_PROCESSED
        /// codes at 0x112 to 0x118, and the JWT, key-length and USE_DIE_ID codes at 0x127 to 0x12C.
        /// </summary>
        ERROR_READ_PRODUCT_PROPERTIES                                        = 0x4E,
        ERROR_READ_PRODUCT_PROPERTIES_KWARGS_DOESNOT_EXIST                   = 0x4F,
        ERROR_READ_PRODUCT_PROPERTIES_HSM_KEY_NULL                           = 0x50,
        ERROR_READ_PRODUCT_PROPERTIES_HSM_KEY_DOESNOT_EXIST                  = 0x51,
        ERROR_READ_PRODUCT_PROPERTIES_SIGNING_KEY_NULL                       = 0x52,
        ERROR_READ_PRODUCT_PROPERTIES_SIGNING_KEY_DOESNOT_EXIST              = 0x53,
        ERROR_READ_PRODUCT_PROPERTIES_OEM_CERT_AVAILABLE_DOESNOT_EXIST       = 0x54,
        ERROR_READ_PRODUCT_PROPERTIES_HSM_CERT_AVAILABLE_DOESNOT_EXIST       = 0x55,

        /// <summary>
        /// The NULL pair and the DOESNOT_EXIST pair for the two certificates are grouped by suffix
        /// rather than by certificate. The NULL codes are 0x56 and 0x57, and the DOESNOT_EXIST
        /// codes are 0x58 and 0x59.
        /// </summary>
        ERROR_READ_PRODUCT_PROPERTIES_OEM_CHAINOFTRUST_CERT_NULL             = 0x56,
        ERROR_READ_PRODUCT_PROPERTIES_HSM_SIGNING_CERT_NULL                  = 0x57,

        ERROR_READ_PRODUCT_PROPERTIES_OEM_CHAINOFTRUST_CERT_DOESNOT_EXIST    = 0x58,
        ERROR_READ_PRODUCT_PROPERTIES_HSM_SIGNING_CERT_DOESNOT_EXIST         = 0x59,

        /// <summary>
        /// The serial-number length and null codes are 0x5A to 0x5C. The LARGE and FROMFILE
        /// variants were numbered far later, at 0x15D to 0x15F.
        /// </summary>
        ERROR_GEN_CERT_SIGNING_SERIAL_NUM_LENGTH                             = 0x5A,
        ERROR_GEN_CERT_DEVICE_SERIAL_NUM_NULL                                = 0x5B,
        ERROR_GEN_CERT_DEVICE_SERIAL_NUM_LENGTH                              = 0x5C,

        ERROR_ERASE_SFLASH_USERAREA_ERASE_ROW_OPCODE                         = 0x5D,
        ERROR_ERASE_SFLASH_USERAREA_ERASE_ROW_ADDRESS                        = 0x5E,
        ERROR_ERASE_SFLASH_NAR_ERASE_ROW_OPCODE                              = 0x5F,
        ERROR_ERASE_SFLASH_NAR_ERASE_ROW_ADDRESS                             = 0x60,
        ERROR_ERASE_SFLASH_PUBLIC_KEY_ERASE_ROW_OPCODE                       = 0x61,
        ERROR_ERASE_SFLASH_PUBLIC_KEY_ERASE_ROW_ADDRESS                      = 0x62,
        ERROR_ERASE_SFLASH_TOC2_ERASE_ROW_OPCODE                             = 0x63,
        ERROR_ERASE_SFLASH_TOC2_ERASE_ROW_ADDRESS                            = 0x64,
        ERROR_ERASE_SFLASH_RTOC2_ERASE_ROW_OPCODE                            = 0x65,
        ERROR_ERASE_SFLASH_RTOC2_ERASE_ROW_ADDRESS                           = 0x66,
        /// <summary>
        /// Each READ_*_FILE family uses the same six suffixes in the same order: NULL,
        /// INVOKE_CHIP_DATA, NO_CONTEXT, KWARGS_DOESNOT_EXIST, SIGNATURE_VALIDATION and
        /// DOESNOT_EXIST. PROV_REQ uses 0x67 to 0x6C, CY_AUTH 0x75 to 0x7A, ROT_AUTH 0x7B to 0x80,
        /// and IMAGE_CERT 0x146 to 0x14B.
        /// </summary>
        ERROR_READ_PROV_REQ_FILE_NULL                                        = 0x67,
        ERROR_READ_PROV_REQ_FILE_INVOKE_CHIP_DATA                            = 0x68,
        ERROR_READ_PROV_REQ_FILE_NO_CONTEXT                                  = 0x69,
        ERROR_READ_PROV_REQ_FILE_KWARGS_DOESNOT_EXIST                        = 0x6A,
        ERROR_READ_PROV_REQ_FILE_SIGNATURE_VALIDATION                        = 0x6B,
        ERROR_READ_PROV_REQ_FILE_DOESNOT_EXIST                               = 0x6C,
        /// <summary>
        /// ENTRANCE_EXAM breaks the six-suffix pattern. It has no NO_CONTEXT or KWARGS code.
        /// Instead it has PARAMETER_REGION and TYPE codes, which gives eight values from 0x6D to
        /// 0x74.
        /// </summary>
        ERROR_READ_ENTRANCE_EXAM_FILE_NULL                                   = 0x6D,
        ERROR_READ_ENTRANCE_EXAM_FILE_INVOKE_CHIP_DATA                       = 0x6E,
        ERROR_READ_ENTRANCE_EXAM_FILE_PARAMETER_REGION_ABSENT                = 0x6F,
        ERROR_READ_ENTRANCE_EXAM_FILE_PARAMETER_REGION_SIZE_ABSENT           = 0x70,
        ERROR_READ_ENTRANCE_EXAM_FILE_SIGNATURE_VALIDATION                   = 0x71,
        ERROR_READ_ENTRANCE_EXAM_FILE_DOESNOT_EXIST                          = 0x72,
        ERROR_READ_ENTRANCE_EXAM_FILE_TYPE_INCORRECT                         = 0x73,
        ERROR_READ_ENTRANCE_EXAM_FILE_TYPE_ABSENT                            = 0x74,
        ERROR_READ_CY_AUTH_FILE_NULL                                         = 0x75,
        ERROR_READ_CY_AUTH_FILE_INVOKE_CHIP_DATA                             = 0x76,
        ERROR_READ_CY_AUTH_FILE_NO_CONTEXT                                   = 0x77,
        ERROR_READ_CY_AUTH_FILE_KWARGS_DOESNOT_EXIST                         = 0x78,
        ERROR_READ_CY_AUTH_FILE_SIGNATURE_VALIDATION                         = 0x79,
        ERROR_READ_CY_AUTH_FILE_DOESNOT_EXIST                                = 0x7A,
        ERROR_READ_ROT_AUTH_FILE_NULL                                        = 0x7B,
        ERROR_READ_ROT_AUTH_FILE_INVOKE_CHIP_DATA                            = 0x7C,
        ERROR_READ_ROT_AUTH_FILE_NO_CONTEXT                                  = 0x7D,
        ERROR_READ_ROT_AUTH_FILE_KWARGS_DOESNOT_EXIST                        = 0x7E,
        ERROR_READ_ROT_AUTH_FILE_SIGNATURE_VALIDATION                        = 0x7F,
        ERROR_READ_ROT_AUTH_FILE_DOESNOT_EXIST                               = 0x80,

        /// <summary>
        /// The ROT_CMD, GEN_CERT_DEVICE, PROV_CMD and DEV_RSP families each begin with
        /// INVOKE_CHIP_DATA and NO_CONTEXT codes, but the rest of their suffixes differ. Code that
        /// maps by suffix must handle each family on its own.
        /// </summary>
        ERROR_ROT_CMD_INVOKE_CHIP_DATA                                       = 0x81,
        ERROR_ROT_CMD_PKG_NO_CONTEXT                                         = 0x82,
        ERROR_ROT_CMD_PKG_KWARGS_DOESNOT_EXIST                               = 0x83,
        ERROR_ROT_CMD_PKG_NULL                                               = 0x84,
        ERROR_ROT_CMD_PKG_DOESNOT_EXIST                                      = 0x85,
        ERROR_GEN_CERT_DEVICE_INVOKE_CHIP_DATA                               = 0x86,
        ERROR_GEN_CERT_DEVICE_NO_CONTEXT                                     = 0x87,
        ERROR_GEN_CERT_DEVICE_KWARGS_DOESNOT_EXIST                           = 0x88,
        ERROR_GEN_CERT_DEVICE_UNSUPPORTED_SIZE                               = 0x89,
        ERROR_GEN_CERT_DEVICE_KEY_CERTIFICATE_NULL                           = 0x8A,
        ERROR_GEN_CERT_DEVICE_KEY_CERTIFICATE_DOES_NOT_EXIST                 = 0x8B,
        ERROR_PROV_CMD_INVOKE_CHIP_DATA                                      = 0x8C,
        ERROR_PROV_CMD_PKG_NO_CONTEXT                                        = 0x8D,
        ERROR_PROV_CMD_PKG_KWARGS_DOESNOT_EXIST                              = 0x8E,
        ERROR_PROV_CMD_PKG_NULL                                              = 0x8F,
        ERROR_PROV_CMD_PKG_DOESNOT_EXIST                                     = 0x90,
        /// <summary>
        /// There are two UNSUPPORTED_SIZE codes, one per certificate kind. Their values are right
        /// after the PROV_CMD block, 0x91 and 0x92.
        /// </summary>
        ERROR_OEM_CHAINOFTRUST_CERT_UNSUPPORTED_SIZE                         = 0x91,
        ERROR_HSM_SIGNING_CERT_UNSUPPORTED_SIZE                              = 0x92,
        ERROR_DEVICE_RESPONSE_OEMPUBKEY_MISMATCH                             = 0x93,
        ERROR_DEV_RSP_INVOKE_CHIP_DATA                                       = 0x94,
        ERROR_DEV_RSP_NO_CONTEXT                                             = 0x95,
        ERROR_DEV_RSP_KWARGS_DOESNOT_EXIST                                   = 0x96,
        ERROR_DEV_RSP_SIGNATURE_VALIDATION                                   = 0x97,
        ERROR_DEV_RSP_SIGNATURE_VALIDATION_RESULT_DOESNOT_EXIST              = 0x98,
        /// <summary>
        /// Each *_AUTH processing block starts with four codes: TYPE, TYPE_INVALID, EXP_NAME and
        /// EXPIRED. Then come six-code key blocks in the order NAME, CRV, KTY, USE, X, Y. For
        /// CY_AUTH, the blocks start at 0x99, then the CYPUBKEY block starts at 0x9D (0x99 + 4),
        /// and the HSMPUBKEY block starts at 0xA3 (0x9D + 6).
        /// </summary>
        ERROR_CY_AUTH_PROCESSING_TYPE                                        = 0x99,
        ERROR_CY_AUTH_PROCESSING_TYPE_INVALID                                = 0x9A,
        ERROR_CY_AUTH_PROCESSING_EXP_NAME                                    = 0x9B,
        ERROR_CY_AUTH_PROCESSING_EXPIRED                                     = 0x9C,
        ERROR_CY_AUTH_PROCESSING_CYPUBKEY_NAME                               = 0x9D,
        ERROR_CY_AUTH_PROCESSING_CYPUBKEY_CRV                                = 0x9E,
        ERROR_CY_AUTH_PROCESSING_CYPUBKEY_KTY                                = 0x9F,
        ERROR_CY_AUTH_PROCESSING_CYPUBKEY_USE                                = 0xA0,
        ERROR_CY_AUTH_PROCESSING_CYPUBKEY_X                                  = 0xA1,
        ERROR_CY_AUTH_PROCESSING_CYPUBKEY_Y                                  = 0xA2,
        ERROR_CY_AUTH_PROCESSING_HSMPUBKEY_NAME                              = 0xA3,
        ERROR_CY_AUTH_PROCESSING_HSMPUBKEY_CRV                               = 0xA4,
        ERROR_CY_AUTH_PROCESSING_HSMPUBKEY_KTY                               = 0xA5,
        ERROR_CY_AUTH_PROCESSING_HSMPUBKEY_USE                               = 0xA6,
        ERROR_CY_AUTH_PROCESSING_HSMPUBKEY_X                                 = 0xA7,
        ERROR_CY_AUTH_PROCESSING_HSMPUBKEY_Y                                 = 0xA8,
        /// <summary>
        /// ROT_AUTH repeats the CY_AUTH layout exactly 0x10 higher. For example, TYPE is 0x99 +
        /// 0x10 = 0xA9 and the last HSMPUBKEY code is 0xA8 + 0x10 = 0xB8. The only difference is
        /// that its first key is OEMPUBKEY instead of CYPUBKEY.
        /// </summary>
        ERROR_ROT_AUTH_PROCESSING_TYPE                                       = 0xA9,
        ERROR_ROT_AUTH_PROCESSING_TYPE_INVALID                               = 0xAA,
        ERROR_ROT_AUTH_PROCESSING_EXP_NAME                                   = 0xAB,
        ERROR_ROT_AUTH_PROCESSING_EXPIRED                                    = 0xAC,
        ERROR_ROT_AUTH_PROCESSING_OEMPUBKEY_NAME                             = 0xAD,
        ERROR_ROT_AUTH_PROCESSING_OEMPUBKEY_CRV                              = 0xAE,
        ERROR_ROT_AUTH_PROCESSING_OEMPUBKEY_KTY                              = 0xAF,
        ERROR_ROT_AUTH_PROCESSING_OEMPUBKEY_USE                              = 0xB0,
        ERROR_ROT_AUTH_PROCESSING_OEMPUBKEY_X                                = 0xB1,
        ERROR_ROT_AUTH_PROCESSING_OEMPUBKEY_Y                                = 0xB2,
        ERROR_ROT_AUTH_PROCESSING_HSMPUBKEY_NAME                             = 0xB3,
        ERROR_ROT_AUTH_PROCESSING_HSMPUBKEY_CRV                              = 0xB4,
        ERROR_ROT_AUTH_PROCESSING_HSMPUBKEY_KTY                              = 0xB5,
        ERROR_ROT_AUTH_PROCESSING_HSMPUBKEY_USE                              = 0xB6,
        ERROR_ROT_AUTH_PROCESSING_HSMPUBKEY_X                                = 0xB7,
        ERROR_ROT_AUTH_PROCESSING_HSMPUBKEY_Y                                = 0xB8,
        /// <summary>
        /// These two codes extend only the ROT_AUTH block. CY_AUTH has no matching pair.
        /// </summary>
        ERROR_ROT_AUTH_PROCESSING_HSM_KEY_IS_NULL_FOR_COMPARISON             = 0xB9,
        ERROR_ROT_AUTH_PROCESSING_HSM_KEY_MISMATCH                           = 0xBA,
        /// <summary>
        /// DEV_RSP processing has two six-code key blocks: DEVPUBKEY from 0xBB to 0xC0 and
        /// OEMPUBKEY from 0xC1 to 0xC6. They use the same NAME, CRV, KTY, USE, X, Y order as the
        /// AUTH blocks, but there is no leading TYPE/EXP group.
        /// </summary>
        ERROR_DEV_RSP_PROCESSING_DEVPUBKEY_NAME                              = 0xBB,
        ERROR_DEV_RSP_PROCESSING_DEVPUBKEY_CRV                               = 0xBC,
        ERROR_DEV_RSP_PROCESSING_DEVPUBKEY_KTY                               = 0xBD,
        ERROR_DEV_RSP_PROCESSING_DEVPUBKEY_USE                               = 0xBE,
        ERROR_DEV_RSP_PROCESSING_DEVPUBKEY_X                                 = 0xBF,
        ERROR_DEV_RSP_PROCESSING_DEVPUBKEY_Y                                 = 0xC0,
        ERROR_DEV_RSP_PROCESSING_OEMPUBKEY_NAME                              = 0xC1,
        ERROR_DEV_RSP_PROCESSING_OEMPUBKEY_CRV                               = 0xC2,
        ERROR_DEV_RSP_PROCESSING_OEMPUBKEY_KTY                               = 0xC3,
        ERROR_DEV_RSP_PROCESSING_OEMPUBKEY_USE                               = 0xC4,
        ERROR_DEV_RSP_PROCESSING_OEMPUBKEY_X                                 = 0xC5,
        ERROR_DEV_RSP_PROCESSING_OEMPUBKEY_Y                                 = 0xC6,
        /// <summary>
        /// These are eleven consecutive DIE_ID field codes, 0xC7 to 0xD1, starting with NAME. The
        /// mismatch code for the whole die ID comes right after, at 0xD2.
        /// </summary>
        ERROR_DEV_RSP_PROCESSING_DIE_ID_NAME                                 = 0xC7,
        ERROR_DEV_RSP_PROCESSING_DIE_ID_FAB                                  = 0xC8,
        ERROR_DEV_RSP_PROCESSING_DIE_ID_LOT                                  = 0xC9,
        ERROR_DEV_RSP_PROCESSING_DIE_ID_WAFER                                = 0xCA,
        ERROR_DEV_RSP_PROCESSING_DIE_ID_XPOS                                 = 0xCB,
        ERROR_DEV_RSP_PROCESSING_DIE_ID_YPOS                                 = 0xCC,
        ERROR_DEV_RSP_PROCESSING_DIE_ID_SORT                                 = 0xCD,
        ERROR_DEV_RSP_PROCESSING_DIE_ID_MINOR                                = 0xCE,
        ERROR_DEV_RSP_PROCESSING_DIE_ID_DAY                                  = 0xCF,
        ERROR_DEV_RSP_PROCESSING_DIE_ID_MONTH                                = 0xD0,
        ERROR_DEV_RSP_PROCESSING_DIE_ID_YEAR                                 = 0xD1,
        ERROR_DEV_RSP_DIE_ID_MISMATCH                                        = 0xD2,

        /// <summary>
        /// SEND_ROT_CMD has seven codes in order: size, five scratch writes, then the SROM call,
        /// from 0xD3 to 0xD9. SEND_PROV_CMD repeats the same seven exactly 0xD higher, so 0xD3 +
        /// 0xD = 0xE0 and 0xD9 + 0xD = 0xE6.
        /// </summary>
        ERROR_SEND_ROT_CMD_EXCEEDED_MAX_SIZE                                 = 0xD3,
        ERROR_SEND_ROT_CMD_SRAM_SCRATCH_00                                   = 0xD4,
        ERROR_SEND_ROT_CMD_SRAM_SCRATCH_04                                   = 0xD5,
        ERROR_SEND_ROT_CMD_SRAM_SCRATCH_08                                   = 0xD6,
        ERROR_SEND_ROT_CMD_SRAM_SCRATCH2_00                                  = 0xD7,
        ERROR_SEND_ROT_CMD_SRAM_SCRATCH2_04                                  = 0xD8,
        ERROR_SEND_ROT_CMD_SROM_API                                          = 0xD9,
        ERROR_ROT_CMD_READ_NUMBER_OF_BYTES_FROM_RESPONSE                     = 0xDA,
        ERROR_ROT_CMD_READ_ADDRESS_FROM_RESPONSE                             = 0xDB,
        ERROR_READ_DEV_RESPONSE                                              = 0xDC,
        /// <summary>
        /// The product-ID and device-ID codes for the device response sit between the two SEND
        /// blocks, at 0xDD to 0xDF. Their NULL checks are numbered separately, at 0x108 to 0x10B.
        /// </summary>
        ERROR_DEV_RSP_PROCESSING_PROD_ID                                     = 0xDD,
        ERROR_DEVICE_RESPONSE_PROD_ID_MISMATCH                               = 0xDE,
        ERROR_DEV_RSP_PROCESSING_DEV_ID                                      = 0xDF,
        ERROR_SEND_PROV_CMD_EXCEEDED_MAX_SIZE                                = 0xE0,
        ERROR_SEND_PROV_CMD_SRAM_SCRATCH_00                                  = 0xE1,
        ERROR_SEND_PROV_CMD_SRAM_SCRATCH_04                                  = 0xE2,
        ERROR_SEND_PROV_CMD_SRAM_SCRATCH_08                                  = 0xE3,
        ERROR_SEND_PROV_CMD_SRAM_SCRATCH2_00                                 = 0xE4,
        ERROR_SEND_PROV_CMD_SRAM_SCRATCH2_04                                 = 0xE5,
        ERROR_SEND_PROV_CMD_SROM_API                                         = 0xE6,
        ERROR_PROV_CMD_READ_RESPONSE_STATUS                                  = 0xE7,
        /// <summary>
        /// The AHBREADS and AHBREADS8 codes alternate between reading and verifying, 0xE8 to 0xEB.
        /// Their NULL argument codes come later, at 0xF5 to 0xFA, with AHBREADS8 listed first.
        /// </summary>
        ERROR_READING_AHBREADS                                               = 0xE8,
        ERROR_VERIFYING_AHBREADS                                             = 0xE9,
        ERROR_READING_AHBREADS8                                              = 0xEA,
        ERROR_VERIFYING_AHBREADS8                                            = 0xEB,
        /// <summary>
        /// SEND_REGION_HASH has only three scratch codes and an SROM code here, 0xEC to 0xEF. Its
        /// SCRATCH2 codes were added later, at 0x15B and 0x15C.
        /// </summary>
        ERROR_SEND_REGION_HASH_SRAM_SCRATCH_00                               = 0xEC,
        ERROR_SEND_REGION_HASH_SRAM_SCRATCH_04                               = 0xED,
        ERROR_SEND_REGION_HASH_SRAM_SCRATCH_08                               = 0xEE,
        ERROR_SEND_REGION_HASH_SROM_API                                      = 0xEF,
        ERROR_REGION_HASH_READ_RESPONSE_STATUS                               = 0xF0,
        ERROR_REGION_HASH_READ_NUMBER_OF_BYTES_FROM_RESPONSE                 = 0xF1,
        ERROR_REGION_HASH_READ_ADDRESS_FROM_RESPONSE                         = 0xF2,
        ERROR_REGION_HASH_RESPONSE                                           = 0xF3,
        ERROR_REGION_HASH_MISMATCH                                           = 0xF4,
        /// <summary>
        /// The NULL argument codes follow a pattern per request kind: ADDRESS, MASK, VALUE for the
        /// two AHB reads, and ADDRESS, SIZE, HASHID, VALUE for region hash. Together they run from
        /// 0xF5 to 0xFE.
        /// </summary>
        ERROR_AHBREADS8_ADDRESS_NULL                                         = 0xF5,
        ERROR_AHBREADS8_MASK_NULL                                            = 0xF6,
        ERROR_AHBREADS8_VALUE_NULL                                           = 0xF7,
        ERROR_AHBREADS_ADDRESS_NULL                                          = 0xF8,
        ERROR_AHBREADS_MASK_NULL                                             = 0xF9,
        ERROR_AHBREADS_VALUE_NULL                                            = 0xFA,
        ERROR_REGIONHASH_ADDRESS_NULL                                        = 0xFB,
        ERROR_REGIONHASH_SIZE_NULL                                           = 0xFC,
        ERROR_REGIONHASH_HASHID_NULL                                         = 0xFD,
        ERROR_REGIONHASH_VALUE_NULL                                          = 0xFE,
        /// <summary>
        /// 0xFF is the largest code that fits in one byte. If a value from 0x100 up is narrowed to
        /// a byte in an unchecked context, only the low eight bits are kept. So 0x101 would become
        /// 0x01, which is the value of ERROR_OK.
        /// </summary>
        ERROR_PROV_CMD_CY_AUTH_NULL                                          = 0xFF,
        ERROR_PROV_CMD_ROT_AUTH_NULL                                         = 0x100,
        ERROR_PROV_CMD_PROV_REQ_NULL                                         = 0x101,
        ERROR_PROV_CMD_PRODUCT_ID_NULL                                       = 0x102,
        ERROR_ROT_CMD_CY_AUTH_NULL                                           = 0x103,
        ERROR_ROT_CMD_ROT_AUTH_NULL                                          = 0x104,
        ERROR_ROT_CMD_PRODUCT_ID_NULL                                        = 0x105,
        /// <summary>
        /// The NOT_PROCESSED and NULL codes from 0x106 to 0x118 each name the family they belong
        /// to. They are not grouped next to that family's earlier codes.
        /// </summary>
        ERROR_ROT_CMD_SIGNATURE_NOT_PROCESSED                                = 0x106,
        ERROR_PROV_CMD_SIGNATURE_NOT_PROCESSED                               = 0x107,
        ERROR_DEV_RSP_OBJ_PRODUCT_ID_NULL                                    = 0x108,
        ERROR_DEV_RSP_PROD_ID_NULL                                           = 0x109,
        ERROR_DEV_RSP_OBJ_DEVICE_ID_NULL                                     = 0x10A,
        ERROR_DEV_RSP_DEVICE_RESPONSE_NULL                                   = 0x10B,
        ERROR_GEN_CERT_DEVICE_KEY_CERTIFICATE_NOT_PROCESSED                  = 0x10C,
        ERROR_READ_CY_AUTH_VERIFICATION_NOT_PROCESSED                        = 0x10D,
        ERROR_READ_ROT_AUTH_VERIFICATION_NOT_PROCESSED                       = 0x10E,
        ERROR_READ_ENTRANCE_EXAM_VERIFICATION_NOT_PROCESSED                  = 0x10F,
        ERROR_READ_PROV_REQ_VERIFICATION_NOT_PROCESSED                       = 0x110,
        ERROR_DEV_RSP_VERIFICATION_NOT_PROCESSED                             = 0x111,
        ERROR_READ_PRODUCT_PROPERTIES_HSM_KEY_NOT_PROCESSED                  = 0x112,
        ERROR_READ_PRODUCT_PROPERTIES_OEM_KEY_NOT_PROCESSED                  = 0x113,
        ERROR_READ_PRODUCT_PROPERTIES_SIGNING_KEY_NOT_PROCESSED              = 0x114,
        ERROR_READ_PRODUCT_PROPERTIES_OEM_CERT_NOT_PROCESSED                 = 0x115,
        ERROR_READ_PRODUCT_PROPERTIES_HSM_CERT_NOT_PROCESSED                 = 0x116,
        ERROR_READ_PRODUCT_PROPERTIES_OEM_CHAIN_CERT_NOT_PROCESSED           = 0x117,
        ERROR_READ_PRODUCT_PROPERTIES_HSM_SIGNING_CERT_NOT_PROCESSED         = 0x118,

        /// <summary>
        /// The OMS file-read codes cover four file kinds, each with NULL, DOESNOT_EXIST and
        /// NOT_PROCESSED. They run from 0x119 to 0x126, and the image-certificate trio was added
        /// later, at 0x143 to 0x145.
        /// </summary>
        ERROR_READ_FILES_FROM_OMS                                            = 0x119,
        ERROR_READ_FILES_FROM_OMS_KWARGS_DOESNOT_EXIST                       = 0x11A,
        ERROR_READ_FILES_FROM_OMS_CY_AUTH_NULL                               = 0x11B,
        ERROR_READ_FILES_FROM_OMS_ROT_AUTH_NULL                              = 0x11C,
        ERROR_READ_FILES_FROM_OMS_CY_AUTH_DOESNOT_EXIST                      = 0x11D,
        ERROR_READ_FILES_FROM_OMS_ROT_AUTH_DOESNOT_EXIST                     = 0x11E,
        ERROR_READ_FILES_FROM_OMS_ENTRANCE_EXAM_NULL                         = 0x11F,
        ERROR_READ_FILES_FROM_OMS_ENTRANCE_EXAM_DOESNOT_EXIST                = 0x120,
        ERROR_READ_FILES_FROM_OMS_PROV_REQ_NULL                              = 0x121,
        ERROR_READ_FILES_FROM_OMS_PROV_REQ_DOESNOT_EXIST                     = 0x122,
        ERROR_READ_FILES_FROM_OMS_CY_AUTH_NOT_PROCESSED                      = 0x123,
        ERROR_READ_FILES_FROM_OMS_ROT_AUTH_NOT_PROCESSED                     = 0x124,
        ERROR_READ_FILES_FROM_OMS_ENTRANCE_EXAM_NOT_PROCESSED                = 0x125,
        ERROR_READ_FILES_FROM_OMS_PROV_REQ_NOT_PROCESSED                     = 0x126,

        ERROR_READ_PRODUCT_PROPERTIES_JWT_FILES_THRU_OMS_DOESNOT_EXIST       = 0x127,
        ERROR_READ_PRODUCT_PROPERTIES_JWT_FILE_THRU_OMS_NOT_PROCESSED        = 0x128,

        ERROR_READ_PRODUCT_PROPERTIES_HSM_KEY_LENGTH                         = 0x129,
        ERROR_READ_PRODUCT_PROPERTIES_SIGNING_KEY_LENGTH                     = 0x12A,
        ERROR_READ_PRODUCT_PROPERTIES_USE_DIE_ID_DOESNOT_EXIST               = 0x12B,
        ERROR_READ_PRODUCT_PROPERTIES_USE_DIE_ID_NOT_PROCESSED               = 0x12C,

        /// <summary>
        /// The SYSCALL_FAILURE codes run from 0x12D to 0x137, and one more sits at 0x157. Each one
        /// shares its stem with an earlier low-band code. Mixed tabs in the whitespace do not
        /// affect the values.
        /// </summary>
        ERROR_CHECK_SILICON_ID_TYPE0_SYSCALL_FAILURE                         = 0x12D,
        ERROR_CHECK_SILICON_ID_TYPE1_SYSCALL_FAILURE                         = 0x12E,
        ERROR_CHECK_FACTORY_HASH_SYSCALL_FAILURE                             = 0x12F,
        ERROR_ERASE_FLASH_ALL_SYSCALL_FAILURE                                = 0x130,
        ERROR_PROGRAM_FLASH_SYSCALL_FAILURE				                     = 0x131,
        ERROR_READ_EFUSE_BYTE_SYSCALL_FAILURE				                 = 0x132,					
        ERROR_BLOW_EFUSE_BYTE_SYSCALL_FAILURE				                 = 0x133,
        ERROR_GENERATE_HASH_FLASHREGION_CALLSROMAPI_SYSCALL_FAILURE		     = 0x134,

        ERROR_ROT_CMD_SYSCALL_FAILURE                                        = 0x135,
        ERROR_PROV_CMD_SYSCALL_FAILURE                                       = 0x136,
        ERROR_REGION_HASH_SYSCALL_FAILURE                                    = 0x137,

        /// <summary>
        /// These are the product-ID checks for the request and authorization files. The MISMATCH
        /// code, 0x139, drops the _FILE part of the stem used by its neighbors.
        /// </summary>
        ERROR_READ_PROV_REQ_FILE_PROD_ID_ABSENT                              = 0x138,
        ERROR_READ_PROV_REQ_PROD_ID_MISMATCH				                 = 0x139,
        ERROR_READ_ROT_AUTH_FILE_PROD_ID_ABSENT				                 = 0x13A,

        /// <summary>
        /// MFLASH and TOC3 each use the erase pattern of OPCODE, ADDRESS, then a general ROW code,
        /// at 0x13B to 0x13D and 0x13E to 0x140.
        /// </summary>
        ERROR_ERASE_MFLASH_ERASE_ROW_OPCODE                                  = 0x13B,
        ERROR_ERASE_MFLASH_ERASE_ROW_ADDRESS                                 = 0x13C,
        ERROR_ERASE_MFLASH_ROW                                              = 0x13D,
        ERROR_ERASE_TOC3_ERASE_ROW_OPCODE                                    = 0x13E,
        ERROR_ERASE_TOC3_ERASE_ROW_ADDRESS                                   = 0x13F,
        ERROR_ERASE_TOC3_ROW                                                 = 0x140,

        ERROR_PROV_CMD_HSM_SIGNING_CERT_IS_NULL                              = 0x141,
        ERROR_PROV_CMD_OEM_CHAIN_OF_TRUST_CERT_IS_NULL                       = 0x142,
        ERROR_READ_FILES_FROM_OMS_IMAGE_CERT_NULL                            = 0x143,
        ERROR_READ_FILES_FROM_OMS_IMAGE_CERT_DOESNOT_EXIST                   = 0x144,
        ERROR_READ_FILES_FROM_OMS_IMAGE_CERT_NOT_PROCESSED                   = 0x145,
        ERROR_READ_IMAGE_CERT_FILE_NULL                                      = 0x146,
        ERROR_READ_IMAGE_CERT_FILE_INVOKE_CHIP_DATA                          = 0x147,
        ERROR_READ_IMAGE_CERT_FILE_NO_CONTEXT                                = 0x148,
        ERROR_READ_IMAGE_CERT_FILE_KWARGS_DOESNOT_EXIST                      = 0x149,
        ERROR_READ_IMAGE_CERT_FILE_SIGNATURE_VALIDATION                      = 0x14A,
        ERROR_READ_IMAGE_CERT_FILE_DOESNOT_EXIST                             = 0x14B,
        ERROR_READ_IMAGE_CERT_VERIFICATION_NOT_PROCESSED                     = 0x14C,
        /// <summary>
        /// The image-certificate processing block reuses the AUTH layout: four TYPE/EXP codes from
        /// 0x14D, then one six-code key block from 0x151 to 0x156. Its first key code is named
        /// CYPUBKEY_NAME, while the rest say only PUBKEY.
        /// </summary>
        ERROR_IMAGE_CERT_PROCESSING_TYPE                                     = 0x14D,
        ERROR_IMAGE_CERT_PROCESSING_TYPE_INVALID                             = 0x14E,
        ERROR_IMAGE_CERT_PROCESSING_EXP_NAME                                 = 0x14F,
        ERROR_IMAGE_CERT_PROCESSING_EXPIRED                                  = 0x150,
        ERROR_IMAGE_CERT_PROCESSING_CYPUBKEY_NAME                            = 0x151,
        ERROR_IMAGE_CERT_PROCESSING_PUBKEY_CRV                               = 0x152,
        ERROR_IMAGE_CERT_PROCESSING_PUBKEY_KTY                               = 0x153,
        ERROR_IMAGE_CERT_PROCESSING_PUBKEY_USE                               = 0x154,
        ERROR_IMAGE_CERT_PROCESSING_PUBKEY_X                                 = 0x155,
        ERROR_IMAGE_CERT_PROCESSING_PUBKEY_Y                                 = 0x156,
        /// <summary>
        /// This is the only SYSCALL_FAILURE code outside the main block. It is numbered among the
        /// image-certificate additions.
        /// </summary>
        ERROR_SECTOR_ERASE_FLASH_SYSCALL_FAILURE                             = 0x157,
        ERROR_PROV_CMD_IMAGE_CERT_NULL                                       = 0x158,
        ERROR_REGION_HASH_READ_SCRATCH2_ADDRESS_FROM_RESPONSE                = 0x159,
        ERROR_ROT_CMD_READ_SCRATCH2_ADDRESS_FROM_RESPONSE                    = 0x15A,
        ERROR_SEND_REGION_HASH_SRAM_SCRATCH2                                 = 0x15B,
        ERROR_SEND_REGION_HASH_SRAM_SCRATCH2_04                              = 0x15C,        
        ERROR_GEN_CERT_DEVICE_SERIAL_NUM_LARGE				                 = 0x15D,
        ERROR_GEN_CERT_DEVICE_SERIAL_NUM_FROMFILE_NULL				         = 0x15E,
        ERROR_GEN_CERT_DEVICE_SERIAL_NUM_FROMFILE_LARGE				         = 0x15F,

        /// <summary>
        /// This code is the secure-state counterpart of ERROR_CPU_NOT_IN_NORMAL_STATE (0x37). It is
        /// placed at 0x160.
        /// </summary>
        ERROR_CPU_NOT_IN_SECURE_STATE                                        = 0x160,

        /// <summary>
        /// The group-key codes end the low band at 0x165. The next free low value is 0x166, and new
        /// low codes must stay at or below 0x7FF, or they would set bit 11 and be read as part of
        /// the L3 field.
        /// </summary>
        ERROR_GROUP_KEY_NULL                                                 = 0x161,
        ERROR_GROUP_KEY_FILE_SIGNATURE_VALIDATION                            = 0x162,
        ERROR_GROUP_KEY_PROCESSING_TYPE                                      = 0x163,
        ERROR_GROUP_KEY_PROCESSING_TYPE_INVALID                              = 0x164,
        ERROR_GROUP_KEY_PROCESSING_GRPPRIVKEY_NAME                           = 0x165,


        /// <summary>
        /// The L3 field is read as (value &gt;&gt; 11) &amp; 0x1FF. For example, 0x800 is index 1
        /// and 0x5000 is index 10. The members are numbered in steps of 0x800, so they are indices,
        /// not single-bit flags. ORing two of them gives a third, for example 0x800 | 0x1000 =
        /// 0x1800. New L3 values must be multiples of 0x800 below 0x100000.
        /// </summary>
        L3_ERROR_PROGRAM_FLASH_SROM_API                                      = 0x800,
        L3_ERROR_PROGRAM_FLASH_DATA_AND_INTEGRITY_CHECK                      = 0x1000,
        L3_ERROR_PROGRAM_FLASH_START_ADDRESS                                 = 0x1800,
        L3_ERROR_PROGRAM_FLASH_DATABYTE_LOCATION                             = 0x2000,
        L3_ERROR_WRITEIO_NOTIFY_IPC_STRUCT                                   = 0x2800,
        L3_ERROR_PROGRAM_FLASH                                               = 0x3000,
        /// <summary>
        /// These two codes are index 7 (0x3800) and index 8 (0x4000). They are the only L3 members
        /// with ERASE_SECTOR in the name.
        /// </summary>
        L3_ERROR_ERASE_SECTOR_FLASH_SROM_API                                 = 0x3800,
        L3_ERROR_ERASE_SECTOR_ADDRESSED_TOBE_ERASED                          = 0x4000,
        L3_ERROR_READ_EFUSE_BYTE                                             = 0x4800,
        L3_ERROR_BLOW_EFUSE_BYTE                                             = 0x5000,

        /// <summary>
        /// The L2 field is read as (value &gt;&gt; 20) &amp; 0x3F. Only indices 1 (0x100000) and 2
        /// (0x200000) are named. New L2 values must be multiples of 0x100000 below 0x4000000 so
        /// they do not reach the L1 bits.
        /// </summary>
        L2_ERROR_A                                                           = 0x100000,
        L2_ERROR_B                                                           = 0x200000,

        /// <summary>
        /// The L1 field is read as value &gt;&gt; 26. For example, 0x4000000 is index 1 and
        /// 0x8000000 is index 2. Like L3, these are indices, not flags: 0x4000000 | 0x8000000 =
        /// 0xC000000, which is the value of L1_ERROR_SWD_ACK_WAIT.
        /// </summary>
        L1_ERROR_UNKNOWN                                                     = 0x4000000,
        L1_ERROR_SWD_PARITY_BIT                                              = 0x8000000,
        L1_ERROR_SWD_ACK_WAIT                                                = 0xC000000,
        L1_ERROR_SWD_ACK_FAULT                                               = 0x10000000,
        L1_ERROR_SWD_ACK_NONE                                                = 0x14000000,
        L1_ERROR_SWD_ACK_OTHER                                               = 0x18000000,
        L1_ERROR_FPGA_INTERNAL_SWD_TIMEOUT                                   = 0x1C000000,
        /// <summary>
        /// From index 8 (0x20000000) to index 10 there are three IPC timeout codes. Indices 13 and
        /// 14 (0x34000000, 0x38000000) repeat two of those stems with a RETRIES suffix.
        /// </summary>
        L1_ERROR_IPC_ACQUIRE_SWD_TIMEOUT                                     = 0x20000000,
        L1_ERROR_IPC_POLL_LOCK_STATUS_SWD_TIMEOUT                            = 0x24000000,
        L1_ERROR_IPC_POLL_SROM_API_STATUS_SWD_TIMEOUT                        = 0x28000000,
        L1_ERROR_JTAGTOSWD_SWD_FAILURE                                       = 0x2C000000,
        L1_ERROR_READ_COMPARE_FLASH_BLOCK_SWD_CMP_BLK                        = 0x30000000,
        L1_ERROR_IPC_POLL_LOCK_STATUS_SWD_RETRIES                            = 0x34000000,
        L1_ERROR_IPC_POLL_SROM_API_STATUS_SWD_RETRIES                        = 0x38000000,
        L1_ERROR_SWD_UNEXPECTED_ID                                           = 0x3C000000,

        /// <summary>
        /// This is the highest member, index 16 (0x40000000), which uses bit 30. Bit 31 stays
        /// clear, so L1 indices up to 31 (0x7C000000) are still available before any value would go
        /// negative as an int.
        /// </summary>
        L1_ERROR_SWD_UNPROCESSED                                                    = 0x40000000,
    };
}
