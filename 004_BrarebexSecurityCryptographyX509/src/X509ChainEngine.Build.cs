/*
 * Builds a certificate chain through the native Windows chain API and turns the returned chain
 * context into managed chain elements. Build and GetChainCertificates both forward to BuildCore.
 * BuildCore converts the validation time to a FILETIME, maps the revocation settings to chain
 * flags, puts any extra certificates into a temporary memory store and picks an engine from the
 * ChainStores value. That engine is the local-machine engine, the shared default engine or a
 * custom engine from CreateChainEngineWithCustomCertificates. The native chain handle is released
 * once every element has been read into X509CertificateChainElement objects.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

#endregion

#pragma warning disable 1591

namespace Brarebex.Security.Cryptography.X509Certificates
{
    public sealed partial class X509ChainEngine
    {
        /// <summary>
        /// Validating form: element certificates are not kept, so each element carries only its
        /// subject, issuer, validity dates, friendly name, thumbprint and status.
        /// </summary>
        public X509CertificateChain Build(
            X509Certificate2 certificate,
            ChainStores stores,
            X509RevocationMode revocationMode,
            X509RevocationFlag revocationFlags,
            IEnumerable<X509Certificate2> additionalCertificates = null,
            DateTime? validationTime = null,
            TimeSpan? revocationCheckTimeout = null,
            CertificateDownloadSettings certificateDownloadSettings = CertificateDownloadSettings.AuthorityInformationAccess | CertificateDownloadSettings.WindowsUpdate)
        {
            return BuildCore(certificate, stores, revocationMode, revocationFlags,
                additionalCertificates, validationTime, revocationCheckTimeout, certificateDownloadSettings, false);
        }

        public IEnumerable<X509Certificate2> GetChainCertificates(
            X509Certificate2 certificate, ChainStores stores,
            IEnumerable<X509Certificate2> additionalCertificates = null,
            CertificateDownloadSettings certificateDownloadSettings = CertificateDownloadSettings.AuthorityInformationAccess | CertificateDownloadSettings.WindowsUpdate)
        {
            // Revocation is never checked here and the time defaults to now. The last argument
            // asks BuildCore to attach a certificate to each element, and these are projected out
            // in chain order across all simple chains.
            return BuildCore(certificate, stores, X509RevocationMode.NoCheck,
                X509RevocationFlag.EndCertificateOnly, additionalCertificates,
                null, null, certificateDownloadSettings, true)
                .ChainElements.Select(e => e.Certificate);
        }

        private X509CertificateChain BuildCore(
            X509Certificate2 certificate,
            ChainStores stores,
            X509RevocationMode revocationMode,
            X509RevocationFlag revocationFlags,
            IEnumerable<X509Certificate2> additionalCertificates,
            DateTime? validationTime,
            TimeSpan? revocationCheckTimeout,
            CertificateDownloadSettings certificateDownloadSettings,
            bool includeActualCertificate)
        {
            // A null validation time means the local current time; ToFileTime yields the UTC
            // 100-nanosecond count the native call expects.
            var fileTime = (validationTime ?? DateTime.Now).ToFileTime();

            // The 64-bit count is split into two 32-bit halves. For example, 0x01D0000080000001
            // gives high 0x01D00000 and low 0x80000001, which the int cast in an unchecked context
            // keeps bit for bit as a negative number.
            var fileTimeStruct = new System.Runtime.InteropServices.ComTypes.FILETIME
            {
                dwHighDateTime = (int)(fileTime >> 32),
                dwLowDateTime = (int)(fileTime & 0xFFFFFFFF)
            };

            // The URL retrieval timeout defaults to 10000 ms when none is given; fractional
            // milliseconds are truncated by the uint cast.
            var chainParameters = new SafeNativeMethods.CERT_CHAIN_PARA
            {
                cbSize = (uint)Marshal.SizeOf<SafeNativeMethods.CERT_CHAIN_PARA>(),
                dwUrlRetrievalTimeout = (uint)(revocationCheckTimeout?.TotalMilliseconds ?? 10000)
            };

            var chainFlags = SafeNativeMethods.MapRevocationFlags(revocationMode, revocationFlags);

            // Starts invalid so the native call can fill it; the using below disposes whichever
            // handle ends up here.
            var chain = SafeNativeMethods.SafeX509ChainHandle.InvalidHandle;

            // Each download source the caller leaves out adds its own flag bit on top of the
            // mapped revocation flags.
            if (!certificateDownloadSettings.HasFlag(CertificateDownloadSettings.WindowsUpdate))
                chainFlags |= 0x00000100;
            if (!certificateDownloadSettings.HasFlag(CertificateDownloadSettings.AuthorityInformationAccess))
                chainFlags |= 0x00002000;


            X509WindowsMemoryStore additionalCertificatesStore = null;

            // A null collection means no extra store and the invalid handle is passed instead; an
            // empty collection still creates an empty store.
            if (additionalCertificates != null)
            {
                additionalCertificatesStore = (X509WindowsMemoryStore)X509MemoryStore.Create();
                additionalCertificatesStore.AddRange(additionalCertificates);
            }


            // Exactly Windows uses the local-machine engine with no custom roots; any other
            // combination goes through a custom engine.
            if (stores == ChainStores.Windows)
            {
                if (!SafeNativeMethods.CertGetCertificateChain(SafeCertificateChainEngineHandle.LocalMachine,
                        certificate.Handle,
                        ref fileTimeStruct,
                        additionalCertificatesStore?.StoreHandle ?? SafeCertStoreHandle.InvalidHandle,
                        ref chainParameters,
                        chainFlags,
                        IntPtr.Zero,
                        ref chain))
                {
                    // Win32Exception without arguments reports the last Win32 error set by the
                    // failed call.
                    throw new Win32Exception();
                }
            }
            else
            {
                // When the Windows flag is set alongside others, a first chain is built on the
                // shared default engine with no flags and then discarded. This leaves chain
                // invalid again for the custom-engine build.
                if (stores.HasFlag(ChainStores.Windows))
                {
                    if (!SafeNativeMethods.CertGetCertificateChain(_Default,
                            certificate.Handle,
                            ref fileTimeStruct,
                            additionalCertificatesStore?.StoreHandle ?? SafeCertStoreHandle.InvalidHandle,
                            ref chainParameters,
                            0,
                            IntPtr.Zero,
                            ref chain))
                    {
                        throw new Win32Exception();
                    }

                    chain.Dispose();
                    chain = SafeNativeMethods.SafeX509ChainHandle.InvalidHandle;
                }

                // The custom engine is disposed right after the chain is built; the chain handle
                // itself stays in chain.
                using (var chainEngine = CreateChainEngineWithCustomCertificates(stores))
                {
                    if (!SafeNativeMethods.CertGetCertificateChain(chainEngine,
                            certificate.Handle,
                            ref fileTimeStruct,
                            additionalCertificatesStore?.StoreHandle ?? SafeCertStoreHandle.InvalidHandle,
                            ref chainParameters,
                            chainFlags,
                            IntPtr.Zero,
                            ref chain))
                    {
                        throw new Win32Exception();
                    }
                }
            }


            using (chain)
            {
                // Reads the native CERT_CHAIN_CONTEXT while the handle is still open; everything
                // needed is copied out before the using ends.
                var chainContext = Marshal.PtrToStructure<SafeNativeMethods.CERT_CHAIN_CONTEXT>(chain.DangerousGetHandle());

                var chainGenericStatus = (X509ChainStatusFlags)chainContext.dwErrorStatus;

                var chainElements = new List<X509CertificateChainElement>();

                // rgpChain is an array of cChain pointers, each read at pointer size times i, e.g.
                // offset 16 for i = 2 in a 64-bit process.
                for (var i = 0; i < chainContext.cChain; i++)
                {
                    var simpleChain = Marshal.PtrToStructure<SafeNativeMethods.CERT_SIMPLE_CHAIN>(
                        Marshal.ReadIntPtr(chainContext.rgpChain, Marshal.SizeOf<IntPtr>() * i));

                    // Elements of every simple chain go into one flat list, in native order.
                    for (var j = 0; j < simpleChain.cElement; j++)
                    {
                        var chainElement = Marshal.PtrToStructure<SafeNativeMethods.CERT_CHAIN_ELEMENT>(
                            Marshal.ReadIntPtr(simpleChain.rgpElement, Marshal.SizeOf<IntPtr>() * j));

                        var elementStatus = (X509ChainStatusFlags)chainElement.dwErrorStatus;

                        // The wrapper is disposed after its fields are read, so when certificates
                        // are wanted a separate X509Certificate2 is created from it for the
                        // element to own.
                        using (var cert = new X509Certificate2(chainElement.pCertContext))
                            chainElements.Add(new X509CertificateChainElement(
                                cert.Subject, cert.Issuer, cert.NotAfter, cert.NotBefore,
                                cert.FriendlyName, cert.Thumbprint, elementStatus,
                                includeActualCertificate ? new X509Certificate2(cert) : null)); 
                    }
                }

                return new X509CertificateChain(chainGenericStatus, chainElements);
            }
        }
    }
}

#pragma warning restore 1591
