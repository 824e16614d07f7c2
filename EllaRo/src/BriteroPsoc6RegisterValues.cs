namespace EllaRo
{
    /// <summary>
    /// Register constants for the flash controller. Every member is a static getter that returns a
    /// fixed value, so the class holds no state.
    /// </summary>
    public class BriteroPsoc6RegisterValues
    {
        #region FLASH Control (FLASHC)

        #region > FLASH_SR <
        /// <summary>
        /// The mask is the complement of 0x15. ANDing a status word with it clears bits 0, 2 and 4
        /// and keeps every other bit.
        /// </summary>
        public static uint FLASH_SR_MSK
        {
            get
            {
                return ~0x15u;   // (1UL << FLASH_FLASH_SR_CMDINV_Pos) | (1UL << FLASH_FLASH_SR_CMDSEQ_Pos) | (1UL << FLASH_FLASH_SR_ECCINTERR_Pos)
            }
        }
        #endregion

        #region > FLASH_CR <

        /// <summary>
        /// The mask is the complement of 0x36F7, which has bits 0-2, 4-7, 9-10 and 12-13 set.
        /// ANDing with it clears exactly those bits and keeps the rest.
        /// </summary>
        public static uint FLASH_CR_UNLOCKED_MSK
        {
            get
            {
                return ~0x36F7u;
            }
        }

        /// <summary>
        /// The command bits below are int shifts converted to uint, so they can be ORed into one
        /// control word. For example, FLASH_CR_PG | FLASH_CR_OPTWRE is 0x201.
        /// </summary>
        public static uint FLASH_CR_PG
        {
            get
            {
                return (1 << 0);   // Program. Writing 1 to this bit (by itself) starts a Row-Program flash command at the address given by the PA field. The command can fail when the flash is write-protected. There is no bus-error. Writing 0 has no effect. Writing 1 to both this bit and the EXT_PROG bit triggers an External Program command at the address given by the PA field. This enables full erase of the flash through MXSMIF. Writing 1 to both EXT_PROG and append fields triggers an External Program Append command at the address given by the PA field. The flash must first be fully erased through MXSMIF by this or another means.
        }
        }

        public static uint FLASH_CR_PER
        {
            get
            {
                return (1 << 1);   // Public Erase. Writing 1 to this bit (by itself) starts an Erase-Sector flash command at the address given by the PA field. The command can fail when the flash is write-protected. There is no bus-error. Writing 0 has no effect.
        }
        }

        public static uint FLASH_CR_MER
        {
            get
            {
                return (1 << 2);   // Erase Mass. Writing 1 to this bit (by itself) starts an Erase-All flash command. The command can fail when the flash is write-protected. There is no bus-error. Writing 0 has no effect.
        }
        }

        public static uint FLASH_CR_OPTPG
        {
            get
            {
                return (1 << 4);   // Option Program. Writing 1 to this bit (by itself) starts a Row-Program OE command at the address given by the PA field. The command can fail when the flash is write-protected. There is no bus-error. Writing 0 has no effect. Writing 1 to both this bit and the EXT_PROG bit triggers an External Program command at the address given by the PA field (full erase is not possible). Writing 1 to both EXT_PROG and append fields triggers an External Program Append command at the address given by the PA field (append is not possible).
        }
        }

        public static uint FLASH_CR_OPTER
        {
            get
            {
                return (1 << 5);   // Option Erase. Writing 1 to this bit (by itself) starts an Erase-Sector OE command at the address given by the PA field. The command can fail when the flash is write-protected. There is no bus-error. Writing 0 has no effect.
        }
        }

        /// <summary>
        /// The value is 0x40. It shares a word with the single-command bits above, so the other
        /// fields must be set before this bit is written.
        /// </summary>
        public static uint FLASH_CR_START
        {
            get
            {
                return (1 << 6);   // Start. Writing 1 to this bit starts the flash command given by all other input fields of this register. The command can fail when the flash is write-protected. There is no bus-error. Writing 0 has no effect. All erase and program commands are aborted by writing PARAM_ID to this field. This is also the command used for applying ECC patches.
        }
        }

        /// <summary>
        /// The value is 0x80. Once set, the controller accepts no command, so sequences that write
        /// other bits after it will have no effect.
        /// </summary>
        public static uint FLASH_CR_LOCK
        {
            get
            {
                return (1 << 7);   // Lock. When this bit is 1, the FLASHC is locked and does not accept any command. Writing this bit to 0 has no effect. Writing PARAM_ID to this field or a reset releases the lock. This provides protection against accidental writing (e.g. when executing code at the wrong address).
        }
        }

        public static uint FLASH_CR_OPTWRE
        {
            get
            {
                return (1 << 9);   // (Non-)Volatile latch Write-Enable. This bits needs to be 1 for all command types that changes the contents of flash. If this bit is 0, a command start does not jump to the command engine (signal VERIFY_FAIL=1 appears erroneous to prevent WORKING=1).
        }
        }

        public static uint FLASH_CR_OBL_LAUNCH
        {
            get
            {
                return (1 << 13);   // Re-launches the User Option Region and the Calibration Row. Writing a 1 to this bit (by itself) starts an obl_launch OE command. The command can fail when the flash is write-protected. There is no bus-error. Writing 0 has no effect.
        }
        }
        #endregion
        #endregion

        /// <summary>
        /// This is a fixed constant paired with FLASH_KEY2. The two are separate members so they
        /// can be written one after the other.
        /// </summary>
        public static uint FLASH_KEY1
        {
            get
            {
                return 0x45670123;
            }
        }

        /// <summary>
        /// This is the second half of the pair that starts with FLASH_KEY1.
        /// </summary>
        public static uint FLASH_KEY2
        {
            get
            {
                return 0xcdef89ab;
            }
        }
    }
}
