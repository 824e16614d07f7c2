/*
 * Defines the enums that name product property indexes, protection states, key identifiers and the
 * bit fields of error codes.
 */
#region NameSpace

using System.Security.Cryptography;
using DataIO.Logger;
using DataIO.Viper.DriverInterface;

#endregion NameSpace

namespace EllaRo
{
    #region Enums

    public enum BriteroPsoc6ProductPropertiesIndex : ushort
    {
        HSM_SIGNING_KEY = 0x0000,
        /// <summary>
        /// The two key entries begin 0x40 apart, while the entries from 0x0080 on are numbered one
        /// after another.
        /// </summary>
        SIGNING_PUBLIC_KEY = 0x0040,
        JWT_FILES_THRU_OMS = 0x0080,
        USE_DIE_ID_AS_SN = 0x0081,
        OEM_CERT_ONE_AVAILABLE = 0x0082,
        OEM_COFT_KEY_AVAILABLE = 0x0083,
        OEM_CERT_TWO_AVAILABLE = 0x0084,
        HSM_CERT_AVAILABLE = 0x0085,
        UPDATE_DEV_CERT_CN = 0x0086
    }

    public enum BriteroPsoc6ProtectionState : byte
    {
        UNKNOWN = 0x00,
        VIRGIN = 0x01,
        NORMAL = 0x02,
        SECURE = 0x03,
        DEAD = 0x04
    }

    public enum PUB_KEY_ID : byte
    {
        DATA = 0x00,
    }

    public enum PRIV_KEY_ID : byte
    {
        HSM_PRIV_KEY = 0x01,
    }

    /// <summary>
    /// The four masks cover separate bit ranges (bits 26–30, 20–25, 11–19 and 0–10), and bit 31
    /// belongs to none. For example, 0x0410_0001 masked with L1 gives 0x0400_0000, which is level
    /// value 1 after shifting right by 26.
    /// </summary>
    public enum BriteroPsoc6ErrorCodeLevelMask : uint
    {
        L1 = 0x7C00_0000,
        L2 = 0x03F0_0000,
        L3 = 0x000F_F800,
        L4 = 0x0000_07FF,
    }
    #endregion Enums
}
