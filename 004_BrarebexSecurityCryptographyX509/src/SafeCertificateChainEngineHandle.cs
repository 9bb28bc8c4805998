/*
 * Owns a native certificate chain engine handle and frees it with CertFreeCertificateChainEngine
 * when the wrapper is disposed or finalized. Zero and -1 are treated as invalid, so nothing is
 * released for InvalidHandle.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;

namespace Brarebex.Security.Cryptography.X509Certificates
{
    [SecurityCritical]
    internal sealed class SafeCertificateChainEngineHandle
    : SafeHandleZeroOrMinusOneIsInvalid
    {
        [DllImport("crypt32.dll", SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        private static extern void CertFreeCertificateChainEngine(
        [In]
        IntPtr hChainEngine
        );

        private SafeCertificateChainEngineHandle()
        : base(true)
        {
        }

        private SafeCertificateChainEngineHandle(IntPtr handle)
        : base(true)
        {
            this.SetHandle(handle);
        }

        internal static SafeCertificateChainEngineHandle InvalidHandle
        {
            get { return new SafeCertificateChainEngineHandle(IntPtr.Zero); }
        }

        internal static SafeCertificateChainEngineHandle LocalMachine
        {
            // Wraps 1, which is neither 0 nor -1, so this instance counts as valid and, being
            // owned, is passed to the free call on release; each get builds a new object.
            get { return new SafeCertificateChainEngineHandle(new IntPtr(1)); }
        }

        [SecurityCritical]
        protected override bool ReleaseHandle()
        {
            CertFreeCertificateChainEngine(this.handle);
            return true;
        }
    }
}
