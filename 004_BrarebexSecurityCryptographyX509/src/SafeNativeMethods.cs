/*
 * Declares the crypt32 entry points, native structures and handle types needed to build
 * certificate chains through the Windows chain engine, and maps .NET revocation settings onto
 * chain flags. The structures are laid out sequentially so that their fields line up with the
 * native ones. Callers fill CERT_CHAIN_ENGINE_CONFIG and CERT_CHAIN_PARA, create an engine, and
 * then ask CertGetCertificateChain for a chain context. That context comes back in a
 * SafeX509ChainHandle and is freed when the handle is released; certificate contexts held in
 * SafeCertContextHandle are freed the same way. MapRevocationFlags holds the only managed logic.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography.X509Certificates;

namespace Brarebex.Security.Cryptography.X509Certificates
{
    /// <summary>
    /// The crypt32 declarations of the chain engine and the memory and collection stores. They
    /// need the Windows CryptoAPI: elsewhere every call raises DllNotFoundException.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static class SafeNativeMethods
    {
        /// <summary>
        /// MapRevocationFlags picks exactly one of the three scope flags, and the cache-only flag
        /// can be added on top of it.
        /// </summary>
        private const uint CERT_CHAIN_REVOCATION_CHECK_END_CERT = 0x10000000;
        private const uint CERT_CHAIN_REVOCATION_CHECK_CHAIN = 0x20000000;
        private const uint CERT_CHAIN_REVOCATION_CHECK_CHAIN_EXCLUDE_ROOT = 0x40000000;
        private const uint CERT_CHAIN_REVOCATION_CHECK_CACHE_ONLY = 0x80000000;

        [StructLayout(LayoutKind.Sequential)]
        internal struct CERT_USAGE_MATCH
        {
            public uint dwType;
            /// <summary>
            /// cUsageIdentifier must match the number of string pointers in the array at
            /// rgpszUsageIdentifier.
            /// </summary>
            public uint cUsageIdentifier;
            public IntPtr rgpszUsageIdentifier;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct CERT_CHAIN_PARA
        {
            /// <summary>
            /// As with the other cbSize fields, the caller sets this to the marshalled size of the
            /// structure, and the native side uses it to tell which trailing fields are present.
            /// </summary>
            public uint cbSize;
            public CERT_USAGE_MATCH RequestedUsage;
            public CERT_USAGE_MATCH RequestedIssuancePolicy;
            public uint dwUrlRetrievalTimeout;
            public bool fCheckRevocationFreshnessTime;
            public uint dwRevocationFreshnessTime;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct CERT_CHAIN_ENGINE_CONFIG
        {
            public int cbSize;
            public SafeCertStoreHandle hRestrictedRoot;
            public SafeCertStoreHandle hRestrictedTrust;
            public SafeCertStoreHandle hRestrictedOther;
            /// <summary>
            /// cAdditionalStore must match the number of store handles in the array at
            /// rghAdditionalStore.
            /// </summary>
            public int cAdditionalStore;
            public IntPtr rghAdditionalStore;
            public int dwFlags;
            public uint dwUrlRetrievalTimeout;
            public uint MaximumCachedCertificates;
            public uint CycleDetectionModulus;
            public SafeCertStoreHandle hExclusiveRoot;
            public SafeCertStoreHandle hExclusiveTrustedPeople;
            public uint dwExclusiveFlags;
        }

        /// <summary>
        /// The leading fields of the native chain context, with its trust status inline.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct CERT_CHAIN_CONTEXT
        {
            public uint cbSize;
            /// <summary>
            /// dwErrorStatus and dwInfoStatus together form the trust status of the whole chain;
            /// rgpChain points to an array of cChain pointers, each to a CERT_SIMPLE_CHAIN.
            /// </summary>
            public uint dwErrorStatus;
            public uint dwInfoStatus;
            public uint cChain;
            public IntPtr rgpChain;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct CERT_SIMPLE_CHAIN
        {
            public uint cbSize;
            public uint dwErrorStatus;
            public uint dwInfoStatus;
            public uint cElement;
            /// <summary>
            /// rgpElement points to an array of cElement pointers to CERT_CHAIN_ELEMENT, and the
            /// first element is the certificate the chain was built for.
            /// </summary>
            public IntPtr rgpElement;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct CERT_CHAIN_ELEMENT
        {
            public uint cbSize;
            /// <summary>
            /// The context belongs to the chain context and stays valid only until that chain is
            /// freed.
            /// </summary>
            public IntPtr pCertContext;
            public uint dwErrorStatus;
            public uint dwInfoStatus;
        }

        [SecurityCritical]
        internal sealed class SafeX509ChainHandle : SafeHandleZeroOrMinusOneIsInvalid
        {
            [DllImport("crypt32.dll")]
            [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
            private static extern void CertFreeCertificateChain(IntPtr pChainContext);

            /// <summary>
            /// base(true) makes the handle own the chain context, so ReleaseHandle frees it once,
            /// when the handle is disposed or finalized; the constructor is private, so only
            /// interop marshalling and InvalidHandle create instances.
            /// </summary>
            private SafeX509ChainHandle() : base(true) { }

            /// <summary>
            /// Each read returns a new instance holding a zero pointer; IsInvalid reports that
            /// pointer, so it never reaches CertFreeCertificateChain.
            /// </summary>
            internal static SafeX509ChainHandle InvalidHandle => new SafeX509ChainHandle();

            [SecurityCritical]
            protected override bool ReleaseHandle()
            {
                // CertFreeCertificateChain returns nothing, so the release always reports success.
                CertFreeCertificateChain(handle);
                return true;
            }
        }

        [SecurityCritical]
        internal sealed class SafeCertContextHandle : SafeHandleZeroOrMinusOneIsInvalid
        {
            [DllImport("crypt32.dll", SetLastError = true)]
            [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
            private static extern bool CertFreeCertificateContext(IntPtr pCertContext);

            private SafeCertContextHandle() : base(true) { }

            internal static SafeCertContextHandle InvalidHandle => new SafeCertContextHandle();

            [SecurityCritical]
            protected override bool ReleaseHandle() => CertFreeCertificateContext(handle);
        }

        /// <summary>
        /// The chain flags for a revocation mode and scope: none without a check, the cache alone
        /// when offline.
        /// </summary>
        internal static uint MapRevocationFlags(X509RevocationMode revocationMode, X509RevocationFlag revocationFlag)
        {
            // Example: Online with ExcludeRoot yields
            // CERT_CHAIN_REVOCATION_CHECK_CHAIN_EXCLUDE_ROOT alone, while Offline with EntireChain
            // yields CHECK_CHAIN | CACHE_ONLY, which is 0xA0000000; NoCheck returns zero whatever
            // the scope.
            if (revocationMode == X509RevocationMode.NoCheck)
                return 0;

            // Any scope other than the two named ones falls to the exclude-root flag.
            var flags = revocationFlag == X509RevocationFlag.EndCertificateOnly ? CERT_CHAIN_REVOCATION_CHECK_END_CERT
                : revocationFlag == X509RevocationFlag.EntireChain ? CERT_CHAIN_REVOCATION_CHECK_CHAIN
                : CERT_CHAIN_REVOCATION_CHECK_CHAIN_EXCLUDE_ROOT;

            return revocationMode == X509RevocationMode.Offline ? flags | CERT_CHAIN_REVOCATION_CHECK_CACHE_ONLY : flags;
        }

        /// <summary>
        /// pConfig is only read by the native side; on success the caller owns the engine through
        /// the returned handle.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        internal static extern bool CertCreateCertificateChainEngine(
            [In] ref CERT_CHAIN_ENGINE_CONFIG pConfig,
            out SafeCertificateChainEngineHandle hChainEngineHandle);

        /// <summary>
        /// pTime is the time the chain is validated for; on success ppChainContext receives the
        /// chain, which the caller owns through that handle.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        internal static extern bool CertGetCertificateChain(
            SafeCertificateChainEngineHandle hChainEngine,
            IntPtr pCertContext,
            ref System.Runtime.InteropServices.ComTypes.FILETIME pTime,
            SafeCertStoreHandle hAdditionalStore,
            ref CERT_CHAIN_PARA pChainPara,
            uint dwFlags,
            IntPtr pvReserved,
            ref SafeX509ChainHandle ppChainContext);

        /// <summary>
        /// CharSet.Unicode marshals pvPara as a UTF-16 string; on failure the returned handle wraps
        /// a null pointer, and the error is read with Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("crypt32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern SafeCertStoreHandle CertOpenStore(
            IntPtr lpszStoreProvider,
            uint dwMsgAndCertEncodingType,
            IntPtr hCryptProv,
            uint dwFlags,
            string pvPara);

        /// <summary>
        /// dwPriority orders the sibling stores within the collection, and a higher value is
        /// searched first.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        internal static extern bool CertAddStoreToCollection(
            SafeCertStoreHandle hCollectionStore,
            IntPtr hSiblingStore,
            uint dwUpdateFlags,
            uint dwPriority);

        /// <summary>
        /// A link refers to the certificate instead of copying it into the store; dwAddDisposition
        /// decides what happens when the store already holds it.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        internal static extern bool CertAddCertificateLinkToStore(
            SafeCertStoreHandle hCertStore,
            IntPtr pCertContext,
            uint dwAddDisposition,
            SafeCertContextHandle ppStoreContext);
    }
}
