/*
 * Holds the fixed numbers used by the device programming code: flash and SRAM addresses, SROM API
 * request and status words, IPC register offsets and masks, flash geometry, an eFuse layout, size
 * limits and opcodes, and a read-only table from device ID values to description strings. Every
 * member except the table is a compile-time constant, so nothing here holds state or depends on
 * call order. Several values are derived from others. Changing a base value such as a row size or
 * a field length therefore shifts every value built on it.
 */
using System.Collections.ObjectModel;

namespace EllaRo
{
    /// <summary>
    /// The class is not static but has no instance members, so its values are read through the type
    /// name.
    /// </summary>
    class AlgoBriteroPsoc6Constants
    {
        public const uint MEM_BASE_FLASH = 0x10000000;

        public const uint SRAM_ENTRANCE_EXAM_SCRATCH_ADDR = 0x080EC000;
        /// <summary>
        /// Derived as end minus start: 0x080F0000 - 0x080EC000 = 0x4000, so the scratch area is
        /// 16384 bytes. Moving the start address changes this size unless the end literal moves
        /// with it.
        /// </summary>
        public const uint SRAM_ENTRANCE_EXAM_SCRATCH_ADDR_SIZE = 0x080F0000 - SRAM_ENTRANCE_EXAM_SCRATCH_ADDR;
        /// <summary>
        /// The SROM API request words below are whole fixed values; nothing here builds them from
        /// fields, so each must be edited as a complete word.
        /// </summary>
        public const uint MXS40_SROMAPI_PROGRAMROW_CODE = 0x06000100;
        public const uint MXS40_SROMAPI_WRITEROW_CODE = 0x05000100;
        public const uint MXS40_SROMAPI_SILID_CODE = 0x00000001;
        public const uint MXS40_SROMAPI_ERASEALL_CODE = 0x0A000001;
        public const uint MXS40_SROMAPI_ERASESECTOR_CODE = 0x14000100;
        public const uint MXS40_SROMAPI_ERASEROW_CODE = 0x1C000100;
        public const uint MXS40_SROMAPI_READ_FUSE_CODE = 0x03000001;
        public const uint MXS40_SROMAPI_BLOW_FUSE_CODE = 0x01000001;
        public const uint MXS40_SROMAPI_CHECK_FACTORY_HASH_CODE = 0x27000001;
        public const uint MXS40_SROMAPI_GENERATE_HASH_CODE = 0x1E000000;
        /// <summary>
        /// The mask keeps bits 31-28 of a status word. The success word 0xA0000000 has 0xA in those
        /// bits and zero elsewhere.
        /// </summary>
        public const uint MXS40_SROMAPI_STATUS_MSK = 0xF0000000;
        public const uint MXS40_SROMAPI_STAT_SUCCESS = 0xA0000000;
        /// <summary>
        /// The second IPC size is exactly twice the first, 0x40 against 0x20.
        /// </summary>
        public const uint IPC_STRUCT_SIZE = 0x20;                /* 32: 32-byte per-channel space - IPC_STRUCT */
        public const uint IPC_STRUCT2 = 0x40;                    /* 64: 64-byte per-channel space - IPC_STRUCT2 */
        public const uint IPC_STRUCT_ACQUIRE_OFFSET = 0x00;
        public const uint IPC_STRUCT_NOTIFY_OFFSET = 0x08;       /* Notify/Intr register */
        public const uint IPC_STRUCT_DATA_OFFSET = 0x0C;         /* Data to be transferred. */
        /// <summary>
        /// Both this mask and the lock-status mask below select only bit 31.
        /// </summary>
        public const uint IPC_STRUCT_ACQUIRE_SUCCESS_MSK = 0x80000000; /* Set if the acquire was successful. */
        public const uint IPC_STRUCT_LOCK_STATUS_ACQUIRED_MSK = 0x80000000; /* Set if the channel has been acquired. */
        public const uint MXS40_SROMAPI_DATA_LOCATION_MSK = 0x01;
        public const uint IPC_INTR_STRUCT0_INTR_MASK = 0x8;
        /// <summary>
        /// Same value as MXS40_SROMAPI_STAT_SUCCESS. The in-progress word below has 0xF in the top
        /// four bits instead of 0xA, so a check masked with MXS40_SROMAPI_STATUS_MSK can tell the
        /// two apart.
        /// </summary>
        public const uint SROM_API_SUCCESS = 0xA0000000;
        public const uint SROM_API_COMMAND_IN_PROGRESS = 0xF0000009;
        public const uint CPUSS_PROTECTION = 0x402C082Bu;
        /// <summary>
        /// Rows are 0x200 = 512 bytes.
        /// </summary>
        public const uint ROW_SIZE = 0x200;
        public const uint NUM_OF_ROWS_PER_SECTOR = 0x200;
        /// <summary>
        /// 512 rows of 512 bytes give 0x40000 = 262144 bytes per sector, and with NUM_OF_SECTORS =
        /// 4 the total is 0x100000 bytes.
        /// </summary>
        public const uint SECTOR_SIZE = ROW_SIZE * NUM_OF_ROWS_PER_SECTOR;
        public const uint NUM_OF_SECTORS = 4;
        public const uint METADATA_SIZE = 12;
        /// <summary>
        /// The secure hash field spans 0x14 to 0x23 (16 bytes). The next field named here, the
        /// hash-zeros byte, starts at 0x26, so 0x24 and 0x25 belong to no field in these constants.
        /// </summary>
        public const uint EFUSE_SECURE_HASH_ADDRESS = 0x14;
        public const uint EFUSE_HASH_ZEROS_ADDRESS = 0x26;
        /// <summary>
        /// C# lets a const use constants declared further down, so these addresses chain from the
        /// lengths below: 0x26 + 1 = 0x27 for DAR, 0x27 + 2 = 0x29 for SAR, and 0x29 + 2 = 0x2B for
        /// life cycle. Changing any length moves every later address.
        /// </summary>
        public const uint EFUSE_DAR_ADDRESS = EFUSE_HASH_ZEROS_ADDRESS + EFUSE_HASH_ZEROS_LENGTH;
        public const uint EFUSE_SAR_ADDRESS = EFUSE_DAR_ADDRESS + EFUSE_DAR_LENGTH;
        public const uint EFUSE_LIFE_CYCLE_ADDRESS = EFUSE_SAR_ADDRESS + EFUSE_SAR_LENGTH;
        /// <summary>
        /// Customer data runs from 0x40 to 0x7F (64 bytes), ending exactly at
        /// EFUSE_SECTION_SIZE_IN_BYTES = 128.
        /// </summary>
        public const uint EFUSE_CUSTOMER_DATA_ADDRESS = 0x40;

        public const uint EFUSE_SECURE_HASH_LENGTH = 16;
        public const uint EFUSE_HASH_ZEROS_LENGTH = 1;
        public const uint EFUSE_DAR_LENGTH = 2;
        public const uint EFUSE_SAR_LENGTH = 2;
        public const uint EFUSE_LIFE_CYCLE_LENGTH = 1;
        public const uint EFUSE_CUSTOMER_DATA_LENGTH = 64;
        public const uint ECC_PUBLIC_KEY_SIZE = 64;
        /// <summary>
        /// 0x2000 is 8192 bytes, the same size as SYSCALL_MAX_SIZE_AREA below.
        /// </summary>
        public const uint CERTIFICATE_SIZE = 0x2000;
        public const uint GET_PROPERTIES_SIZE = 198;
        public const uint SYSCALL_MAX_SIZE_AREA = 8192;
        public const uint EFUSE_SECTION_SIZE_IN_BYTES = 128;
        public const uint CERT_SERIAL_NUMBER_SIZE = 20;
        public const uint REGION_HASH_OPCODE = 0x31000000;
        /// <summary>
        /// Sent together with ROT_CMD or PROV_CMD as the selector; the create prov_cmd operation
        /// passes PROV_CMD with it.
        /// </summary>
        public const uint ROT_OR_PROV_OPCODE = 0x33000000;
        public const uint ROT_CMD = 0x00;
        public const uint PROV_CMD = 0x01;
        /// <summary>
        /// Two selector values for the region hash opcode; no others are defined here.
        /// </summary>
        public const uint REGION_HASH_OPCODE_COMPARE = 0xFF;
        public const uint REGION_HASH_OPCODE_SHA256 = 0x2;

        /// <summary>
        /// Wrapped in ReadOnlyDictionary so callers cannot add or change entries. The indexer
        /// throws KeyNotFoundException for an ID that is not listed, so TryGetValue suits unknown
        /// parts. A duplicate key would make the collection initializer throw the first time the
        /// type is used. Values are comma-separated strings. Most have five fields, but the last
        /// three have only three, so code that splits them must not assume a fixed field count.
        /// </summary>
        public static readonly ReadOnlyDictionary<uint, string> IdToDeviceDescription =
            new ReadOnlyDictionary<uint, string>(new System.Collections.Generic.Dictionary<uint, string>
            {
            { 0xE2102100, "CY8C6036BZI-F04, PSoC 60, 124-BGA, 512, 128" },
            { 0xE2112100, "CY8C6016BZI-F04, PSoC 60, 124-BGA, 512, 128" },
            { 0xE2122100, "CY8C6116BZI-F54, PSoC 61, 124-BGA, 512, 128" },
            { 0xE2132100, "CY8C6136BZI-F14, PSoC 61, 124-BGA, 512, 128" },
            { 0xE2142100, "CY8C6136BZI-F34, PSoC 61, 124-BGA, 512, 128" },
            { 0xE2152100, "CY8C6137BZI-F14, PSoC 61, 124-BGA, 1024, 288" },
            { 0xE2162100, "CY8C6137BZI-F34, PSoC 61, 124-BGA, 1024, 288" },
            { 0xE2172100, "CY8C6137BZI-F54, PSoC 61, 124-BGA, 1024, 288" },
            { 0xE2182100, "CY8C6117BZI-F34, PSoC 61, 124-BGA, 1024, 288" },
            { 0xE2302100, "CY8C6137FDI-F02, PSoC 61, 80-WLCSP, 1024, 288" },
            { 0xE2312100, "CY8C6117FDI-F02, PSoC 61, 80-WLCSP, 1024, 288" },
            { 0xE2352100, "CY8C6136FDI-F42, PSoC 61, 80-WLCSP, 512, 128" },
            { 0xE2192100, "CY8C6246BZI-D04, PSoC 62, 124-BGA, 512, 128" },
            { 0xE21A2100, "CY8C6247BZI-D44, PSoC 62, 124-BGA, 1024, 288" },
            { 0xE21B2100, "CY8C6247BZI-D34, PSoC 62, 124-BGA, 1024, 288" },
            { 0xE2062100, "CY8C6247BZI-D54, PSoC 62, 124-BGA, 1024, 288" },
            { 0xE2322100, "CY8C6247FDI-D02, PSoC 62, 80-WLCSP, 1024, 288" },
            { 0xE2332100, "CY8C6247FDI-D32, PSoC 62, 80-WLCSP, 1024, 288" },
            { 0xE2342100, "CY8C6247FDI-D52, PSoC 62, 80-WLCSP, 1024, 288" },
            { 0xE2202100, "CY8C6336BZI-BLF03, PSoC 63, 116-BGA-BLE, 512, 128" },
            { 0xE2212100, "CY8C6316BZI-BLF03, PSoC 63, 116-BGA-BLE, 512, 128" },
            { 0xE2222100, "CY8C6316BZI-BLF53, PSoC 63, 116-BGA-BLE, 512, 128" },
            { 0xE2232100, "CY8C6336BZI-BLD13, PSoC 63, 116-BGA-BLE, 512, 128" },
            { 0xE2242100, "CY8C6347BZI-BLD43, PSoC 63, 116-BGA-BLE, 1024, 288" },
            { 0xE2252100, "CY8C6347BZI-BLD33, PSoC 63, 116-BGA-BLE, 1024, 288" },
            { 0xE2072100, "CY8C6347BZI-BLD53, PSoC 63, 116-BGA-BLE, 1024, 288" },
            { 0xE2262100, "CY8C6347FMI-BLD13, PSoC 63, 104-M-SCP-BLE, 1024, 288" },
            { 0xE2272100, "CY8C6347FMI-BLD43, PSoC 63, 104-M-SCP-BLE, 1024, 288" },
            { 0xE2282100, "CY8C6347FMI-BLD33, PSoC 63, 104-M-SCP-BLE, 1024, 288" },
            { 0xE2082100, "CY8C6347FMI-BLD53, PSoC 63, 104-M-SCP-BLE, 1024, 288" },
            { 0xE2402100, "CY8C6336BZI-BUD13, PSoC 63, 116-BGA-USB, 512, 128" },
            { 0xE2412100, "CY8C6347BZI-BUD43, PSoC 63, 116-BGA-USB, 1024, 288" },
            { 0xE2422100, "CY8C6347BZI-BUD33, PSoC 63, 116-BGA-USB, 1024, 288" },
            { 0xE2432100, "CY8C6347BZI-BUD53, PSoC 63, 116-BGA-USB, 1024, 288" },
            { 0xE2292100, "CY8C6337BZI-BLF13, PSoC 63, 116-BGA-BLE, 1024, 288" },
            { 0xE2622300, "CYB06447BZI-D54, PSoC 64, 124-BGA" },
            { 0xE4701200, "CYB0644ABZI-S2D44, PSoC 64, 124-BGA" },
            { 0xE4A01200, "CYS0644ABZI-S2D44, PSoC 64, 124-BGA" }
            });
        #region Chip Device IDs
        //CY8C6036BZI-F04 - PSoC 60, 124 - BGA, 512, 128
        //CY8C6016BZI-F04 - PSoC 60, 124 - BGA, 512, 128
        //CY8C6116BZI-F54 - PSoC 61, 124 - BGA, 512, 128
        //CY8C6136BZI-F14 - PSoC 61, 124 - BGA, 512, 128
        //CY8C6136BZI-F34 - PSoC 61, 124 - BGA, 512, 128
        //CY8C6137BZI-F14 - PSoC 61, 124 - BGA, 1024, 288
        //CY8C6137BZI-F34 - PSoC 61, 124 - BGA, 1024, 288
        //CY8C6137BZI-F54 - PSoC 61, 124 - BGA, 1024, 288
        //CY8C6117BZI-F34 - PSoC 61, 124 - BGA, 1024, 288
        //CY8C6137FDI-F02 - PSoC 61, 80 - WLCSP, 1024, 288
        //CY8C6117FDI-F02 - PSoC 61, 80 - WLCSP, 1024, 288
        //CY8C6136FDI-F42 - PSoC 61, 80 - WLCSP, 512, 128
        //CY8C6246BZI-D04 - PSoC 62, 124 - BGA, 512, 128
        //CY8C6247BZI-D44 - PSoC 62, 124 - BGA, 1024, 288
        //CY8C6247BZI-D34 - PSoC 62, 124 - BGA, 1024, 288
        //CY8C6247BZI-D54 - PSoC 62, 124 - BGA, 1024, 288
        //CY8C6247FDI-D02 - PSoC 62, 80 - WLCSP, 1024, 288
        //CY8C6247FDI-D32 - PSoC 62, 80 - WLCSP, 1024, 288
        //CY8C6247FDI-D52 - PSoC 62, 80 - WLCSP, 1024, 288
        //CY8C6336BZI-BLF03 - PSoC 63, 116 - BGA - BLE, 512, 128
        //CY8C6316BZI-BLF03 - PSoC 63, 116 - BGA - BLE, 512, 128
        //CY8C6316BZI-BLF53 - PSoC 63, 116 - BGA - BLE, 512, 128
        //CY8C6336BZI-BLD13 - PSoC 63, 116 - BGA - BLE, 512, 128
        //CY8C6347BZI-BLD43 - PSoC 63, 116 - BGA - BLE, 1024, 288
        //CY8C6347BZI-BLD33 - PSoC 63, 116 - BGA - BLE, 1024, 288
        //CY8C6347BZI-BLD53 - PSoC 63, 116 - BGA - BLE, 1024, 288
        //CY8C6347FMI-BLD13 - PSoC 63, 104 - M - SCP - BLE, 1024, 288
        //CY8C6347FMI-BLD43 - PSoC 63, 104 - M - SCP - BLE, 1024, 288
        //CY8C6347FMI-BLD33 - PSoC 63, 104 - M - SCP - BLE, 1024, 288
        //CY8C6347FMI-BLD53 - PSoC 63, 104 - M - SCP - BLE, 1024, 288
        //CY8C6336BZI-BUD13 - PSoC 63, 116 - BGA - USB, 512, 128
        //CY8C6347BZI-BUD43 - PSoC 63, 116 - BGA - USB, 1024, 288
        //CY8C6347BZI-BUD33 - PSoC 63, 116 - BGA - USB, 1024, 288
        //CY8C6347BZI-BUD53 - PSoC 63, 116 - BGA - USB, 1024, 288
        //CY8C6337BZI-BLF13 - PSoC 63, 116 - BGA - BLE, 1024, 288
        //CYB06447BZI-D54 - PSoC 64, 124 - BGA
        //CYB0644ABZI-S2D44 - PSoC 64, 124 - BGA
        //CYS0644ABZI-S2D44 - PSoC 64, 124 - BGA

        #endregion
    }
}
