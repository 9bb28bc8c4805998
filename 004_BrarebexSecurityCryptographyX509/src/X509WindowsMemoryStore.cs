/*
 * Backs IX509Store with a native in-memory certificate store whose handle chain engines can use
 * directly. The native handle is opened first, and an X509Store is then built on that same handle.
 * Additions go through the native API, while lookups, removals and clearing go through X509Store,
 * and all of them act on one set of certificates.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

#endregion

#pragma warning disable 1591

namespace Brarebex.Security.Cryptography.X509Certificates
{
    internal sealed class X509WindowsMemoryStore : IX509Store
    {
        private const uint CERT_STORE_ADD_ALWAYS = 4;
        private const uint X509_ASN_ENCODING = 0x00000001;
        private const uint PKCS_7_ASN_ENCODING = 0x00010000;
        private const uint CERT_STORE_ENUM_ARCHIVED_FLAG = 0x00000200;
        private const uint CERT_STORE_CREATE_NEW_FLAG = 0x00002000;
        private const uint CERT_STORE_PROV_MEMORY = 2;

        private readonly X509Store _Store;

        internal SafeCertStoreHandle StoreHandle { get; }

        public X509WindowsMemoryStore()
        {
            StoreHandle = SafeNativeMethods.CertOpenStore(new IntPtr(CERT_STORE_PROV_MEMORY),
                X509_ASN_ENCODING | PKCS_7_ASN_ENCODING, IntPtr.Zero,
                CERT_STORE_ENUM_ARCHIVED_FLAG | CERT_STORE_CREATE_NEW_FLAG, null);

            // Both a null and an invalid handle count as failure, reported with the last Win32
            // error code.
            if (StoreHandle == null || StoreHandle.IsInvalid)
                throw new CryptographicException(Marshal.GetLastWin32Error());

            _Store = new X509Store(StoreHandle.DangerousGetHandle());
        }

        public void AddRange(IEnumerable<X509Certificate2> certificates)
        {
            if (certificates == null)
                throw new ArgumentNullException(nameof(certificates));

            foreach (var certificate in certificates)
                Add(certificate);
        }

        public void Add(X509Certificate2 certificate)
        {
            if (certificate == null)
                throw new ArgumentNullException(nameof(certificate));

            // Adds a link to the caller's certificate context rather than a separate encoded copy,
            // and ADD_ALWAYS adds it even if the same certificate is already present.
            if (!SafeNativeMethods.CertAddCertificateLinkToStore(
                StoreHandle,
                certificate.Handle,
                CERT_STORE_ADD_ALWAYS,
                SafeNativeMethods.SafeCertContextHandle.InvalidHandle))
                throw new CryptographicException(Marshal.GetLastWin32Error());
        }

        public void RemoveRange(IEnumerable<string> thumbprints)
        {
            foreach (var thumbprint in thumbprints)
                Remove(thumbprint);
        }

        /// <summary>
        /// Matches by thumbprint without validity checks and removes only the first match; an
        /// unknown thumbprint is ignored.
        /// </summary>
        public void Remove(string thumbprint)
        {
            var findResult = _Store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);
            if (findResult.Count > 0)
                _Store.Remove(findResult[0]);
        }

        public void Dispose()
        {
            // The managed wrapper is closed before the handle it was built on.
            _Store?.Dispose();
            StoreHandle?.Dispose();
        }

        public void Clear()
        {
            _Store.RemoveRange(_Store.Certificates);
        }
    }
}

#pragma warning restore 1591
