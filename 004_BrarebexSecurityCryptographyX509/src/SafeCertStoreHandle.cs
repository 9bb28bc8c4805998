/*
 * Wraps a native certificate store handle so the runtime closes it once, through CertCloseStore,
 * when the wrapper is disposed or finalized. Zero and -1 count as invalid, and for those the
 * release step is skipped.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;

namespace Brarebex.Security.Cryptography.X509Certificates
{
    [SecurityCritical]
    internal sealed class SafeCertStoreHandle
    : SafeHandleZeroOrMinusOneIsInvalid
    {
        [DllImport("crypt32.dll", SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        private static extern bool CertCloseStore(IntPtr hCertStore, uint dwFlags);

        private SafeCertStoreHandle()
        : base(true)
        {
        }

        /// <summary>
        /// Takes ownership of the given pointer; InvalidHandle uses this constructor with zero.
        /// </summary>
        private SafeCertStoreHandle(IntPtr handle)
        : base(true)
        {
            this.SetHandle(handle);
        }

        internal static SafeCertStoreHandle InvalidHandle
        {
            get { return new SafeCertStoreHandle(IntPtr.Zero); }
        }

        [SecurityCritical]
        protected override bool ReleaseHandle()
        {
            return CertCloseStore(this.handle, 0);
        }
    }
}
