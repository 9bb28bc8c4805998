/*
 * Finds X509 certificates by asking a fixed sequence of lookups in turn. The first lookup that
 * yields any certificate wins. CertificateLookupChain holds the sequence. CertificateManagerLookup
 * turns a CertificateLookupQuery into an X509CertificateFilter for a single store id and passes it
 * to the certificate service. With root certificates included, the chain first searches the
 * certification-authority store and then the trusted store.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using InfiniTec.Collection.Generic;
using Brarebex.EvdaDor.AbstractSyntaxNotationOne.Extensions;
using Brarebex.EvdaDor.Security.X509Certificates;

namespace Brarebex.EvdaDor.Security
{
    public class CertificateLookupChain : ICertificateLookup
    {
        private readonly List<ICertificateLookup> _ChainElements;

        /// <summary>
        /// By default both the local machine and current user locations are searched. With
        /// includeRootCertificates false the chain starts empty, and Lookup returns nothing until
        /// steps are added through AddChainStep.
        /// </summary>
        public CertificateLookupChain(ICertificateService certificateService, CertificateStoreLocations storeLocations = CertificateStoreLocations.LocalMachine | CertificateStoreLocations.CurrentUser, bool includeRootCertificates = true)
        {
            _ChainElements = new List<ICertificateLookup>();
            if (includeRootCertificates)
            {
                AddChainStep(new CertificateManagerLookup(certificateService, CertificateStoreId.CertificationAuthorities, storeLocations));
                AddChainStep(new CertificateManagerLookup(certificateService, CertificateStoreId.Trusted, storeLocations));
            }
        }

        /// <summary>
        /// Steps are asked in the order they were added, so a later step is consulted only when
        /// every earlier one found nothing.
        /// </summary>
        protected void AddChainStep(ICertificateLookup chainElement)
        {
            _ChainElements.Add(chainElement);
        }

        public IEnumerable<X509Certificate2> Lookup(CertificateLookupQuery query)
        {
            // The queue is a copy of the step list, so the loop dequeues from the copy and leaves
            // the list itself unchanged.
            Queue<ICertificateLookup> lookupElements = new Queue<ICertificateLookup>(_ChainElements);

            while (lookupElements.Count > 0)
            {
                ICertificateLookup chainElement = lookupElements.Dequeue();
                // Execute turns each step's result into a read-only list. The Any check below then
                // inspects that list rather than running the step's query again.
                IReadOnlyList<X509Certificate2> result = chainElement.Lookup(query).Execute();

                if (result != null && result.Any())
                {
                    return result;
                }
            }
            // Reached when the chain is empty or every step returned null or no certificates;
            // callers get an empty sequence, never null.
            return Enumerable.Empty<X509Certificate2>();
        }
    }

    /// <summary>
    /// One chain step that searches a single certificate store id across the given locations,
    /// keeping only certificates flagged Valid.
    /// </summary>
    internal sealed class CertificateManagerLookup : ICertificateLookup
    {
        private readonly ICertificateService _CertificateService;
        private readonly CertificateStoreId _CertificateStoreId;
        private readonly CertificateStoreLocations _StoreLocations;

        public CertificateManagerLookup(ICertificateService certificateService, CertificateStoreId certificateStoreId, CertificateStoreLocations storeLocations)
        {
            _CertificateService = certificateService ?? throw new System.ArgumentNullException(nameof(certificateService));
            _CertificateStoreId = certificateStoreId;
            _StoreLocations = storeLocations;
        }

        public IEnumerable<X509Certificate2> Lookup(CertificateLookupQuery query)
        {
            if (query == null)
            {
                throw new System.ArgumentNullException(nameof(query));
            }

            // The store id is expanded with ToCertificateStoreIds, and the filter starts with only
            // the Valid flag set. The mode bits below then add criteria.
            X509CertificateFilter filter = new X509CertificateFilter(_CertificateStoreId.ToCertificateStoreIds(), _StoreLocations)
            {
                Flags = CertificateFlags.Valid,
            };

            // Mode is a flag set, so several blocks can apply to one query. For example,
            // ByIssuerAndSerial together with BySubjectKeyIndentifier sets issuer, serial and key
            // identifier on the same filter.
            if ((query.Mode & CertificateLookupMode.ByIssuerAndSerial) != 0)
            {
                filter.IssuerName = query.IssuerName.ToAsn1X500DistinguishedName();
                filter.SerialNumber = query.IssuerSerialNumber;
            }

            // ByIssuer matches certificates whose subject equals the query's issuer name, which
            // finds the issuing certificate rather than the certificates it issued.
            if ((query.Mode & CertificateLookupMode.ByIssuer) != 0)
            {
                filter.SubjectDistinguishedName = query.IssuerName.Name;
            }

            if ((query.Mode & CertificateLookupMode.BySubjectKeyIndentifier) != 0)
            {
                filter.SubjectKeyIdentifier = query.SubjectKeyIdentifier;
            }

            // Entries that are not X509CertificateData are dropped by OfType, and only the
            // X509Certificate2 of each remaining entry is returned.
            return _CertificateService
                .Find(filter)
                .OfType<X509CertificateData>()
                .Select(data => data.Certificate);
        }
    }
}
