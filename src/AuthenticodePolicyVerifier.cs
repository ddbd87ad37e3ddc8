/*
 * Integer codes for trust-verification settings, grouped by the setting each fills: revocation
 * scope, verification state action, provider option bits, UI level, UI context and the kind of
 * object being checked. The explicit numbers are the meaning of each member, so each must stay
 * exactly as written; renaming a member is harmless, renumbering one is not.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Valrolio
{
#pragma warning disable IDE1006

    // https://msdn.microsoft.com/EN-US/library/windows/desktop/aa388208.aspx
    internal enum RevocationCheckFlags
    {
        None = 0x00000000,
        WholeChain = 0x00000001,
    }

    internal enum StateAction
    {
        Ignore = 0x00000000,
        Verify = 0x00000001,
        Close = 0x00000002,
        AutoCache = 0x00000003,
        AutoCacheFlush = 0x00000004,
    }

    // https://msdn.microsoft.com/EN-US/library/windows/desktop/aa388219.aspx
    internal enum TrustProviderFlags
    {
        /// <summary>
        /// Each value is a distinct single bit, so several can be combined with bitwise OR into one
        /// field.
        /// </summary>
        UseIE4Trust = 0x00000001,
        NoIE4Chain = 0x00000002,
        NoPolicyUsage = 0x00000004,
        RevocationCheckNone = 0x00000010,
        RevocationCheckEndCert = 0x00000020,
        RevocationCheckChain = 0x00000040,
        RecovationCheckChainExcludeRoot = 0x00000080,
        Safer = 0x00000100,
        HashOnly = 0x00000200,
        UseDefaultOSVerCheck = 0x00000400,
        LifetimeSigning = 0x00000800,
    }

    // https://msdn.microsoft.com/EN-US/library/windows/desktop/aa388246.aspx
    internal enum UiChoice
    {
        /// <summary>
        /// Values start at 1; 0 is not a member, so a default-initialized UiChoice holds none of
        /// these choices.
        /// </summary>
        All = 1,
        NoUI = 2,
        NoBad = 3,
        NoGood = 4,
    }

    // https://msdn.microsoft.com/EN-US/library/windows/desktop/aa388238.aspx
    internal enum UIContext
    {
        Execute = 0,
        Install = 1,
    }

    // https://msdn.microsoft.com/EN-US/library/windows/desktop/aa388227.aspx
    internal enum UnionChoice
    {
        /// <summary>
        /// Starts at 1 like UiChoice, so default(UnionChoice) is not a valid kind.
        /// </summary>
        File = 1,
        Catalog = 2,
        Blob = 3,
        Signer = 4,
        Cert = 5,
    }

#pragma warning restore IDE1006
}
