/*
 * Holds the certificate stores and native chain engines that Build uses. Caller-supplied roots and
 * intermediates live in two memory stores exposed as TrustedRootCertificates and
 * AdditionalCertificates. The local-machine Root and CertificateAuthority stores are opened lazily
 * on first use, as is a collection store that joins the own roots with the system roots.
 * CreateChainEngineWithCustomCertificates turns a ChainStores value into a native engine
 * configuration. Dispose closes only the lazy stores that were actually opened, then the two
 * memory stores.
 */
#region Usings

using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

#endregion

#pragma warning disable 1591

namespace Brarebex.Security.Cryptography.X509Certificates
{
    public sealed partial class X509ChainEngine : IDisposable
    {
        private const int CertChainEnableCacheAutoUpdate = 0x00000010;
        /// <summary>
        /// Created once per process at type initialization with cache auto update and no exclusive
        /// or restricted stores; this class never disposes it.
        /// </summary>
        private static readonly SafeCertificateChainEngineHandle _Default = CreateDefaultChainEngine();

        private readonly Lazy<X509Store> _SystemTrustedRootStore;
        private readonly Lazy<X509Store> _SystemIntermediateStore;
        private readonly Lazy<X509MetaStore> _TrustedRootMetaStore;

        /// <summary>
        /// Both properties must hold X509WindowsMemoryStore instances, since later code casts them
        /// to reach the native store handle.
        /// </summary>
        public IX509Store TrustedRootCertificates { get; } = X509MemoryStore.Create();
        public IX509Store AdditionalCertificates { get; } = X509MemoryStore.Create();

        public X509ChainEngine()
        {
            _SystemTrustedRootStore = new Lazy<X509Store>(
                () => OpenStore(StoreName.Root, StoreLocation.LocalMachine));
            _SystemIntermediateStore = new Lazy<X509Store>(
                () => OpenStore(StoreName.CertificateAuthority, StoreLocation.LocalMachine));
            // Own roots are passed first so they get collection priority 1; creating this value
            // also opens the system root store.
            _TrustedRootMetaStore = new Lazy<X509MetaStore>(() =>
            {
                {
                    var trustedRoots = (X509WindowsMemoryStore)TrustedRootCertificates;
                    return new X509MetaStore(trustedRoots.StoreHandle.DangerousGetHandle(),
                        _SystemTrustedRootStore.Value.StoreHandle);
                }
            });
        }

        private static X509Store OpenStore(StoreName storeName, StoreLocation storeLocation)
        {
            var store = new X509Store(storeName, storeLocation);
            // Opened read-only; the returned store is closed by Dispose.
            store.Open(OpenFlags.ReadOnly);
            return store;
        }

        private static SafeCertificateChainEngineHandle CreateDefaultChainEngine()
        {
            var chainConfig = new SafeNativeMethods.CERT_CHAIN_ENGINE_CONFIG
            {
                cbSize = Marshal.SizeOf<SafeNativeMethods.CERT_CHAIN_ENGINE_CONFIG>(),
                dwFlags = CertChainEnableCacheAutoUpdate,
                hExclusiveRoot = SafeCertStoreHandle.InvalidHandle,
                hExclusiveTrustedPeople = SafeCertStoreHandle.InvalidHandle,
                hRestrictedOther = SafeCertStoreHandle.InvalidHandle,
                hRestrictedRoot = SafeCertStoreHandle.InvalidHandle,
                hRestrictedTrust = SafeCertStoreHandle.InvalidHandle
            };

            if (!SafeNativeMethods.CertCreateCertificateChainEngine(
                ref chainConfig, out var chainEngine))
                throw new Win32Exception();

            return chainEngine;
        }

        /// <summary>
        /// The caller owns the returned engine handle and must dispose it, as Build does with
        /// using.
        /// </summary>
        private SafeCertificateChainEngineHandle CreateChainEngineWithCustomCertificates(ChainStores stores)
        {
            var additionalCertificates = (X509WindowsMemoryStore)AdditionalCertificates;

            // With the Windows flag, the machine intermediate store is searched alongside the own
            // additional certificates; otherwise only the own store is searched.
            var additionalCertificatesArray = stores.HasFlag(ChainStores.Windows)
                ? new[]
                {
                    additionalCertificates.StoreHandle.DangerousGetHandle(),
                    _SystemIntermediateStore.Value.StoreHandle
                }
                : new[]
                {
                    additionalCertificates.StoreHandle.DangerousGetHandle()
                };

            // Pinning keeps the handle array at a fixed address while the native engine is created
            // from a raw pointer to it. The pin is released in finally even when creation throws.
            var handle = GCHandle.Alloc(additionalCertificatesArray, GCHandleType.Pinned);

            try
            {
                var ptr = Marshal.UnsafeAddrOfPinnedArrayElement(additionalCertificatesArray, 0);

                var chainConfig = new SafeNativeMethods.CERT_CHAIN_ENGINE_CONFIG
                {
                    cbSize = Marshal.SizeOf<SafeNativeMethods.CERT_CHAIN_ENGINE_CONFIG>(),
                    hExclusiveRoot = GetTrustedRootHandle(stores),
                    cAdditionalStore = additionalCertificatesArray.Length,
                    dwFlags = CertChainEnableCacheAutoUpdate,
                    rghAdditionalStore = ptr,
                    hExclusiveTrustedPeople = SafeCertStoreHandle.InvalidHandle,
                    hRestrictedOther = SafeCertStoreHandle.InvalidHandle,
                    hRestrictedRoot = SafeCertStoreHandle.InvalidHandle,
                    hRestrictedTrust = SafeCertStoreHandle.InvalidHandle
                };

                if (!SafeNativeMethods.CertCreateCertificateChainEngine(
                    ref chainConfig, out var customChainEngine))
                    throw new Win32Exception();

                return customChainEngine;
            }
            finally
            {
                handle.Free();
            }
        }

        private SafeCertStoreHandle GetTrustedRootHandle(ChainStores stores)
        {
            // Own uses only the caller's roots as exclusive roots, and All uses the collection of
            // own and system roots. Any other value passes the invalid handle, so the engine gets
            // no exclusive root.
            return (stores == ChainStores.Own) ? ((X509WindowsMemoryStore)TrustedRootCertificates).StoreHandle : ((stores == ChainStores.All) ? _TrustedRootMetaStore.Value.StoreHandle : SafeCertStoreHandle.InvalidHandle);
        }

        public void Dispose()
        {
            // IsValueCreated checks avoid opening a system store just to close it; the collection
            // store is closed before the stores it was built from.
            if (_TrustedRootMetaStore.IsValueCreated)
                _TrustedRootMetaStore.Value.Dispose();

            if (_SystemIntermediateStore.IsValueCreated)
                _SystemIntermediateStore.Value.Dispose();

            if (_SystemTrustedRootStore.IsValueCreated)
                _SystemTrustedRootStore.Value.Dispose();

            TrustedRootCertificates?.Dispose();
            AdditionalCertificates?.Dispose();
        }
    }
}

#pragma warning restore 1591
