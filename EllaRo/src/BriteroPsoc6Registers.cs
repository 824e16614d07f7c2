namespace EllaRo
{
    /// <summary>
    /// BriteroPsoc6 register addresses.
    /// </summary>
    public class BriteroPsoc6Registers
    {
        /// <summary> Flash key register address </summary>
        public static uint FLASH_KEYR{ get { return 0x40022004;}}

        /// <summary> Flash option key register address </summary>
        public static uint FLASH_OPTKEYR{ get { return 0x40022008;}}

        /// <summary> Flash status register address </summary>
        public static uint FLASH_SR{ get { return 0x4002200C; }}

        /// <summary> Flash control register address </summary>
        public static uint FLASH_CR{ get { return 0x40022010; }}

        /// <summary> Flash option byte register address </summary>
        public static uint FLASH_OBR{ get { return 0x4002201C; }}

        /// <summary> Flash write protection register address </summary>
        public static uint FLASH_WRPR{ get { return 0x40022020 ; }}
    }
}
