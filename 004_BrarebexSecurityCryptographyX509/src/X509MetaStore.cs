/*
 * Wraps a native collection store that presents several existing certificate stores as one; the
 * chain engine uses it to join own and system trusted roots. The constructor opens an empty
 * collection and adds each handle in order, and any native failure throws Win32Exception.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.ComponentModel;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Security.Cryptography.X509Certificates;

namespace Brarebex.Security.Cryptography.X509Certificates
{
    internal sealed class X509MetaStore : IDisposable
    {
        private const uint X509_ASN_ENCODING = 0x00000001;
        private const uint PKCS_7_ASN_ENCODING = 0x00010000;
        private const uint CERT_STORE_PROV_COLLECTION = 11;

        public X509MetaStore(params IntPtr[] storeHandles)
        {
            StoreHandle = SafeNativeMethods.CertOpenStore(new IntPtr(CERT_STORE_PROV_COLLECTION), 
                X509_ASN_ENCODING | PKCS_7_ASN_ENCODING, IntPtr.Zero, 0, null);

            if (StoreHandle == SafeCertStoreHandle.InvalidHandle)
                throw new Win32Exception();

            // Priority counts up from 1 in argument order, e.g. two handles get 1 and 2.
            var priority = 0;
            foreach (var storeHandle in storeHandles)
            {
                priority++;
                if (!SafeNativeMethods.CertAddStoreToCollection(StoreHandle, storeHandle, 0, (uint)priority))
                    throw new Win32Exception();
            }
        }

        public SafeCertStoreHandle StoreHandle { get; }

        /// <summary>
        /// Only the collection handle is closed; the member stores' handles stay with their owners.
        /// </summary>
        public void Dispose()
        {
            StoreHandle.Dispose();
        }
    }
}
