/*
 * Holds the PSoC 6 pass/fail byte codes and a table of flash-area row counts, row sizes and start
 * addresses, as long values. EllaRoX5 reads only CHECKSUM_STARTING_ADDRESS and
 * METADATA_STARTING_ADDRESS from it; its other geometry is written as literals there.
 */
namespace EllaRo
{
    /// <summary>
    /// This enum lists Algo Cypress PSoC 6 pass/fail codes
    /// </summary>
    public enum CYPSOC6PASSFAIL : byte
    {
        /// <summary>
        /// A byte-backed enum, so each code fits in one status byte.
        /// </summary>
        PASS = 0x00,
        FAIL = 0x01
    };

    /// <summary>
    /// This enum lists Algo Cypress PSoC 6 Flash memory regions
    /// </summary>
    public enum CY_PSOC6_FLASHMEMORY : long
    {
        /// <summary>
        /// This is 2048 rows. EllaRoX5 sets its own 1024 and does not read this member.
        /// Many members share 0x200, so ToString or GetName cannot tell them apart.
        /// </summary>
        MAIN_FLASH_NUM_OF_ROWS          = 0x0800,
        MAIN_FLASH_ROW_SIZE             = 0x000200,
        /// <summary>
        /// Equal to the FlashStartAddress literal in EllaRoX5.Init, but that literal does not
        /// reference this member.
        /// </summary>
        MAIN_FLASH_STARTING_ADDRESS     = 0x10000000,

        /// <summary>
        /// 64 rows × 512 bytes = 32768 bytes, whereas EllaRoX5 sets its own work-flash row count to
        /// zero.
        /// </summary>
        WORK_FLASH_NUM_OF_ROWS          = 0x0040,
        WORK_FLASH_ROW_SIZE             = 0x000200,
        /// <summary>
        /// Matches the WorkFlashStartAddress literal in EllaRoX5.Init; changing it here does not
        /// change that literal.
        /// </summary>
        WORK_FLASH_STARTING_ADDRESS     = 0x14000000,

        SFLASH_UNIQUE_ID                = 0x16000600,
        /// <summary>
        /// A size count, not an address.
        /// </summary>
        SFLASH_UNIQUE_ID_SIZE           = 11,
        SFLASH_USER_AREA_NUM_OF_ROWS    = 0x0004,
        SFLASH_USER_AREA_ROW_SIZE       = 0x000200,
        SFLASH_USER_AREA_STARTING_ADDRESS = 0x16000800,
        SFLASH_NAR_NUM_OF_ROWS          = 0x0001,
        SFLASH_NAR_ROW_SIZE             = 0x000200,
        SFLASH_NAR_STARTING_ADDRESS     = 0x16001A00,
        SFLASH_PUBLIC_KEY_NUM_OF_ROWS   = 0x0006,
        SFLASH_PUBLIC_KEY_ROW_SIZE      = 0x000200,
        SFLASH_PUBLIC_KEY_STARTING_ADDRESS = 0x16005A00,
        SFLASH_TOC2_NUM_OF_ROWS         = 0x0001,
        SFLASH_TOC2_ROW_SIZE            = 0x000200,
        SFLASH_TOC2_STARTING_ADDRESS    = 0x16007C00,
        SFLASH_RTOC2_NUM_OF_ROWS        = 0x0001,
        SFLASH_RTOC2_ROW_SIZE           = 0x000200,
        SFLASH_RTOC2_STARTING_ADDRESS   = 0x16007E00,

        MFLASH_TOC3_NUM_OF_ROWS         = 0x0001,
        MFLASH_TOC3_ROW_SIZE            = 0x000200,
        MFLASH_TOC3_STARTING_ADDRESS    = 0x100DFE00,
        MFLASH_BOOTLOADER_NUM_OF_ROWS   = 0x0001,
        MFLASH_BOOTLOADER_ROW_SIZE      = 0x000200,
        MFLASH_BOOTLOADER_STARTING_ADDRESS = 0x100D0000,

        /// <summary>
        /// 1024 rows of 1 byte each gives 1024 bytes in total.
        /// </summary>
        EFUSES_NUM_OF_ROWS              = 0x0400,
        EFUSES_ROW_SIZE                 = 0x000001,
        EFUSES_ROW_STARTING_ADDRESS     = 0x90700000,

        /// <summary>
        /// EllaRoX5 passes the literal 2 for this count rather than reading the member.
        /// </summary>
        CHECKSUM_NUM_OF_ROWS            = 0x0002,
        CHECKSUM_ROW_SIZE               = 0x000001,
        /// <summary>
        /// EllaRoX5 casts this to long as the Checksum region's base address.
        /// </summary>
        CHECKSUM_STARTING_ADDRESS       = 0x90300000,
        METADATA_NUM_OF_ROWS            = 0x000C,
        METADATA_ROW_SIZE               = 0x000001,
        /// <summary>
        /// Read by EllaRoX5 as the Metadata region's base address.
        /// </summary>
        METADATA_STARTING_ADDRESS       = 0x90500000,

        SFLASH_SYSTEM_AREA_1_NUM_OF_ROWS = 0x0004,
        SFLASH_SYSTEM_AREA_1_ROW_SIZE    = 0x000200,
        SFLASH_SYSTEM_AREA_1_STARTING_ADDRESS = 0x16000000,
        SFLASH_SYSTEM_AREA_2_NUM_OF_ROWS = 0x0005,
        SFLASH_SYSTEM_AREA_2_ROW_SIZE    = 0x000200,
        SFLASH_SYSTEM_AREA_2_STARTING_ADDRESS = 0x16001000,
        SFLASH_SYSTEM_AREA_3_NUM_OF_ROWS = 0x001F,
        SFLASH_SYSTEM_AREA_3_ROW_SIZE    = 0x000200,
        SFLASH_SYSTEM_AREA_3_STARTING_ADDRESS = 0x16001C00,
        SFLASH_SYSTEM_AREA_4_NUM_OF_ROWS = 0x000B,
        SFLASH_SYSTEM_AREA_4_ROW_SIZE    = 0x000200,
        SFLASH_SYSTEM_AREA_4_STARTING_ADDRESS = 0x16006600,
    };

}
