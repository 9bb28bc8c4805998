/*
 * Translates mail-routing connectors in both directions between the web-service model, which holds
 * certificate entries, and the configuration-element model, which holds certificate thumbprints.
 * Each conversion tests its input against a fixed list of concrete types with as-casts, builds the
 * counterpart of the first type that matches, and throws when none does. The scoped overloads wrap
 * the unscoped ones and carry the associated gateway roles across through IScopedConnector. When
 * reading configuration, thumbprints are resolved into certificate entries through the supplied
 * ICertificateService; when writing configuration, only each certificate's thumbprint is stored.
 * SMTP, POP3 and dispatcher branches share small helper conversions for dispatchers and network
 * authentication.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using JetBrains.Annotations;
using Brarebex.Configuration;
using Brarebex.Net;
using Brarebex.EvdaDor.Configuration;
using Brarebex.EvdaDor.Cryptography;
using Brarebex.EvdaDor.Security;
using Brarebex.EvdaDor.ServiceConfiguration;
using Brarebex.EvdaDor.Utilities;
using Brarebex.EvdaDor.WebServices;
using Brarebex.EvdaDor.WebServices.Proxy;
using ConnectionSecurity = Brarebex.EvdaDor.WebServices.Proxy.ConnectionSecurity;
using WebServiceReceiveConnector = Brarebex.EvdaDor.WebServices.ReceiveConnector;
using WebServiceSendConnector = Brarebex.EvdaDor.WebServices.SendConnector;

namespace Brarebex.EvdaDor.MailRouting
{
	/// <summary>
	/// Class that converts between connector types used in webservices and the service.
	/// </summary>
	public static class ConnectorConverter
	{
		/// <summary>
		/// Converts a scoped receive connector to a scoped configuration element.
		/// </summary>
		/// <param name="connector">The connector that must be converted.</param>
		/// <returns>The connector configuration element.</returns>
		/// <exception cref="ArgumentNullException"></exception>
		/// <exception cref="ArgumentException">Wird geworfen, wenn der Connector nicht gültig ist.</exception>
		/// <exception cref="NotSupportedException"></exception>
		[NotNull]
		public static ScopedConnector<ReceiveConnectorConfigurationElement> ConvertScopedReceiveConnector([NotNull] WebServiceReceiveConnector connector)
		{
			if (connector == null)
			{
				throw new ArgumentNullException("connector");
			}

			// The unscoped conversion, with its name and port validation, runs before the cast
			// below. A blank name or a bad port therefore surfaces as ArgumentException before any
			// InvalidCastException from a connector that does not implement IScopedConnector.
			var convertReceiveConnector = ConvertReceiveConnector(connector);
			var scopedConnector = (IScopedConnector) connector;
			// The connector's AssociatedGatewayRoles is handed to the scoped wrapper as exposed.
			// The reverse scoped overload builds a fresh list with ToList.
			return new ScopedConnector<ReceiveConnectorConfigurationElement>(convertReceiveConnector, scopedConnector.AssociatedGatewayRoles);
		}

		/// <summary>
		/// Converts a receive connector to a connector configuration element.
		/// </summary>
		/// <param name="connector">The connector that must be converted.</param>
		/// <returns>The connector configuration element.</returns>
		/// <exception cref="ArgumentNullException"></exception>
		/// <exception cref="ArgumentException">The connector is not valid.</exception>
		/// <exception cref="NotSupportedException"></exception>
		[NotNull]
		public static ReceiveConnectorConfigurationElement ConvertReceiveConnector([NotNull] WebServiceReceiveConnector connector)
		{
			if (connector == null)
			{
				throw new ArgumentNullException("connector");
			}

			// All five casts are taken up front. The if-chain below tests them in the order SMTP,
			// AS2, Telekom, Mentana, POP3, so the first non-null cast decides the element type.
			SmtpReceiveConnector smtpReceiveConnector = connector as SmtpReceiveConnector;
			Pop3ReceiveConnector pop3ReceiveConnector = connector as Pop3ReceiveConnector;
			MentanaClaimsoftDeMailReceiveConnector mentanaClaimsoftDeMailReceiveConnector = connector as MentanaClaimsoftDeMailReceiveConnector;
			TelekomDeMailReceiveConnector telekomDeMailReceiveConnector = connector as TelekomDeMailReceiveConnector;
			As2ReceiveConnector as2ReceiveConnector = connector as As2ReceiveConnector;

			// The name check runs before type dispatch. An unsupported connector type with a blank
			// name therefore throws this ArgumentException rather than the NotSupportedException
			// at the end.
			if (connector.Name.IsNullOrWhiteSpace())
			{
				throw new ArgumentException("The Name property of the connector must be filled.", "connector");
			}

			if (smtpReceiveConnector != null)
			{
				// Both ends are inclusive: 0 and 65535 pass, while -1 or 65536 throw. No such
				// range check is made for the POP3 port.
				if (smtpReceiveConnector.Port < 0 || smtpReceiveConnector.Port > 65535)
				{
					throw new ArgumentException("The Port property must be between 0 and 65535.", "connector");
				}

				// Certificates are stored only as thumbprints, both the TLS certificate and the
				// client identity certificate. The connector's Id is not written; on the way back,
				// Id is taken from the element's Key.
				return new SmtpReceiveConnectorConfigurationElement
				{
					Name = smtpReceiveConnector.Name,
					Address = smtpReceiveConnector.Address,
					ConnectionSecurity = smtpReceiveConnector.ConnectionSecurity,
					IPBlockDuration = smtpReceiveConnector.IPBlockDuration,
					IsIPBlockingEnabled = smtpReceiveConnector.IsIPBlockingEnabled,
					Port = smtpReceiveConnector.Port,
					Tarpitting = smtpReceiveConnector.Tarpitting,
					TlsCertificatePin = smtpReceiveConnector.TlsCertificatePin,
					TlsCertificateThumbprint = smtpReceiveConnector.TlsCertificate.Thumbprint,
					ClientIdentitySecurityRequirement = smtpReceiveConnector.ClientIdentitySecurityRequirement,
					ClientIdentityCertificateThumbprint = smtpReceiveConnector.ClientIdentityCertificate.Thumbprint,
					HostNameOverride = smtpReceiveConnector.HostNameOverride,
					MaxInvalidRecipients = smtpReceiveConnector.MaxInvalidRecipients
				};
			}

			// AS2 carries no TLS settings. Its partner and signature certificates become
			// thumbprints, which the reverse conversion looks up in two different stores.
			if (as2ReceiveConnector != null)
			{
				return new As2ReceiveConnectorConfigurationElement
				{
					Name = as2ReceiveConnector.Name,
					Recipient = as2ReceiveConnector.Recipient,
					ExpectedPartnerCertificateThumbprint = as2ReceiveConnector.ExpectedPartnerCertificate.Thumbprint,
					SignatureCertificateThumbprint = as2ReceiveConnector.SignatureCertificate.Thumbprint,
					OwnId = as2ReceiveConnector.OwnId,
					PartnerId = as2ReceiveConnector.PartnerId
				};
			}

			// The web-service ProfileName is stored as the element's ProviderName, and read back
			// from it in the other direction.
			if (telekomDeMailReceiveConnector != null)
			{
				var telekomConfigurationElement = new TelekomDeMailReceiveConnectorConfigurationElement
				{
					Name = telekomDeMailReceiveConnector.Name,
					ProviderName = telekomDeMailReceiveConnector.ProfileName,
					ConnectionSecurity = telekomDeMailReceiveConnector.ConnectionSecurity,
					DownloadInterval = telekomDeMailReceiveConnector.DownloadInterval,
					TlsCertificatePin = telekomDeMailReceiveConnector.TlsCertificatePin,
					TlsCertificateThumbprint = telekomDeMailReceiveConnector.TlsCertificate.Thumbprint
				};
				// Each FallbackMailAddresses pair becomes one mapping element, with the key as
				// mailbox name and the value as fallback address. The reverse conversion rebuilds
				// the dictionary keyed by MailboxName.
				telekomConfigurationElement.FallbackAddressMapping.AddRange(
					telekomDeMailReceiveConnector.FallbackMailAddresses.Select(p => new FallbackAddressToMailboxMappingConfigurationElement
					{
						MailboxName = p.Key,
						FallbackAddress = p.Value
					})
				);
				return telekomConfigurationElement;
			}

			if (mentanaClaimsoftDeMailReceiveConnector != null)
			{
				// Same shape as the Telekom branch, without a profile or provider name.
				var mentanaConfigurationElement = new MentanaClaimsoftDeMailReceiveConnectorConfigurationElement
				{
					Name = mentanaClaimsoftDeMailReceiveConnector.Name,
					ConnectionSecurity = mentanaClaimsoftDeMailReceiveConnector.ConnectionSecurity,
					DownloadInterval = mentanaClaimsoftDeMailReceiveConnector.DownloadInterval,
					TlsCertificatePin = mentanaClaimsoftDeMailReceiveConnector.TlsCertificatePin,
					TlsCertificateThumbprint = mentanaClaimsoftDeMailReceiveConnector.TlsCertificate.Thumbprint
				};
				mentanaConfigurationElement.FallbackAddressMapping.AddRange(
					mentanaClaimsoftDeMailReceiveConnector.FallbackMailAddresses.Select(p => new FallbackAddressToMailboxMappingConfigurationElement
					{
						MailboxName = p.Key,
						FallbackAddress = p.Value
					})
				);
				return mentanaConfigurationElement;
			}

			if (pop3ReceiveConnector != null)
			{
				// Both enum checks happen before the element is built. A value that
				// Enum<T>.IsValid rejects aborts the conversion with ArgumentException.
				if (!Enum<Pop3RecipientAddressResolution>.IsValid(pop3ReceiveConnector.AddressResolution, false))
				{
					throw new ArgumentException("The recipient address resolution must be set.", "connector");
				}

				if (!Enum<ConnectionSecurity>.IsValid(pop3ReceiveConnector.ConnectionSecurity, true))
				{
					throw new ArgumentException("The connection security must be set.", "connector");
				}

				// FallbackAddress is stored as AssociatedInternalMailAddress. Authentication goes
				// through the one-argument overload, which copies IsEnabled unchanged.
				return new Pop3ReceiveConnectorConfigurationElement
				{
					Name = pop3ReceiveConnector.Name,
					AssociatedInternalMailAddress = pop3ReceiveConnector.FallbackAddress,
					Authentication = ConvertNetworkAuthentication(pop3ReceiveConnector.Authentication),
					ConnectionSecurity = pop3ReceiveConnector.ConnectionSecurity,
					DownloadInterval = pop3ReceiveConnector.DownloadInterval,
					HostName = pop3ReceiveConnector.HostName,
					Port = pop3ReceiveConnector.Port,
					TlsCertificatePin = pop3ReceiveConnector.TlsCertificatePin,
					TlsCertificateThumbprint = pop3ReceiveConnector.TlsCertificate.Thumbprint,
					RecipientAddressResolution = pop3ReceiveConnector.AddressResolution,
					DeleteMessagesFromServer = pop3ReceiveConnector.DeleteMessagesFromServer
				};
			}

			// Reached only when the connector is none of the five handled types.
			throw new NotSupportedException("The type " + connector.GetType().FullName + " is not supported.");
		}

		/// <summary>
		/// Converts a scoped configuration element to a scoped connector.
		/// </summary>
		/// <param name="connector">The connector to convert an entity.</param>
		/// <param name="certificateService">The certificate service.</param>
		/// <returns>A connector entity.</returns>
		/// <exception cref="ArgumentNullException"></exception>
		/// <exception cref="NotSupportedException"></exception>
		[NotNull]
		public static WebServiceReceiveConnector ConvertReceiveConnector(
			[NotNull] ScopedConnector<ReceiveConnectorConfigurationElement> connector,
			ICertificateService certificateService)
		{
			if (connector == null)
			{
				throw new ArgumentNullException("connector");
			}

			// Delegates to the unscoped overload, which is where certificateService gets its null
			// check; this overload checks only the connector.
			WebServiceReceiveConnector receiveConnector = ConvertReceiveConnector(connector.Connector, certificateService);
			((IScopedConnector)receiveConnector).AssociatedGatewayRoles = connector.AssociatedGatewayRoles.ToList();
			return receiveConnector;
		}

		/// <summary>
		/// Converts a connector configuration element to a connector.
		/// </summary>
		/// <param name="connector">The connector to convert an entity.</param>
		/// <param name="certificateService">The certificate service.</param>
		/// <returns>A connector entity.</returns>
		/// <exception cref="ArgumentNullException"></exception>
		/// <exception cref="NotSupportedException"></exception>
		[NotNull]
		public static WebServiceReceiveConnector ConvertReceiveConnector(
			[NotNull] ReceiveConnectorConfigurationElement connector,
			[NotNull] ICertificateService certificateService)
		{
			if (connector == null)
			{
				throw new ArgumentNullException("connector");
			}

			// certificateService is checked before type dispatch. It is therefore required even
			// for types, such as POP3, that resolve no thumbprints.
			if (certificateService == null)
			{
				throw new ArgumentNullException("certificateService");
			}

			var receiveConnectorConfigurationElementSmtp = connector as SmtpReceiveConnectorConfigurationElement;
			var receiveConnectorConfigurationElementPop3 = connector as Pop3ReceiveConnectorConfigurationElement;
			var receiveConnectorConfigurationElementMentana = connector as MentanaClaimsoftDeMailReceiveConnectorConfigurationElement;
			var receiveConnectorConfigurationElementTelekom = connector as TelekomDeMailReceiveConnectorConfigurationElement;
			var receiveConnectorConfigurationElementAs2 = connector as As2ReceiveConnectorConfigurationElement;

			WebServiceReceiveConnector receiveConnector;
			// Branch order is SMTP, AS2, Telekom, Mentana, POP3. The Name and TLS settings shared
			// by all types are applied after the chain.
			if (receiveConnectorConfigurationElementSmtp != null)
			{
				// The client identity certificate is looked up in LocalUsers with
				// CertificateStoreLocations.Local. Every other lookup in this file uses
				// CertificateStoreLocations.Known.
				receiveConnector = new SmtpReceiveConnector
				{
					Address = receiveConnectorConfigurationElementSmtp.Address,
					Id = receiveConnectorConfigurationElementSmtp.Key,
					IPBlockDuration = receiveConnectorConfigurationElementSmtp.IPBlockDuration,
					IsIPBlockingEnabled = receiveConnectorConfigurationElementSmtp.IsIPBlockingEnabled,
					Port = receiveConnectorConfigurationElementSmtp.Port,
					Tarpitting = receiveConnectorConfigurationElementSmtp.Tarpitting,
					ClientIdentityCertificate = receiveConnectorConfigurationElementSmtp.ClientIdentityCertificateThumbprint.ConvertToCertificateEntry(t =>
						certificateService.FindX509CertificateByThumbprint(
							t,
							CertificateStoreId.LocalUsers,
							null,
							CertificateStoreLocations.Local)),
					ClientIdentitySecurityRequirement = receiveConnectorConfigurationElementSmtp.ClientIdentitySecurityRequirement,
					ConnectionSecurity = receiveConnectorConfigurationElementSmtp.ConnectionSecurity,
					HostNameOverride = receiveConnectorConfigurationElementSmtp.HostNameOverride,
					MaxInvalidRecipients = receiveConnectorConfigurationElementSmtp.MaxInvalidRecipients,
				};
			}
			else if (receiveConnectorConfigurationElementAs2 != null)
			{
				// The signature certificate is resolved from the LocalUsers store and the expected
				// partner certificate from PartnerCompaniesPublicKeys, both in the Known location.
				receiveConnector = new As2ReceiveConnector
				{
					Id = receiveConnectorConfigurationElementAs2.Key,
					Recipient = receiveConnectorConfigurationElementAs2.Recipient,
					SignatureCertificate = receiveConnectorConfigurationElementAs2.SignatureCertificateThumbprint.ConvertToCertificateEntry(
						s => certificateService.FindX509CertificateByThumbprint(s,
							CertificateStoreId.LocalUsers,
							null,
							CertificateStoreLocations.Known)),
					ExpectedPartnerCertificate = receiveConnectorConfigurationElementAs2.ExpectedPartnerCertificateThumbprint.ConvertToCertificateEntry(
						s => certificateService.FindX509CertificateByThumbprint(s,
							CertificateStoreId.PartnerCompaniesPublicKeys,
							null,
							CertificateStoreLocations.Known)),
					OwnId = receiveConnectorConfigurationElementAs2.OwnId,
					PartnerId = receiveConnectorConfigurationElementAs2.PartnerId
				};
			}
			else if (receiveConnectorConfigurationElementTelekom != null)
			{
				// ToDictionary throws ArgumentException when two mapping elements share a
				// MailboxName. ConnectionSecurity is fixed to SecureWithStartTls rather than read
				// from the element.
				receiveConnector = new TelekomDeMailReceiveConnector
				{
					FallbackMailAddresses = receiveConnectorConfigurationElementTelekom.FallbackAddressMapping.ToDictionary(e => e.MailboxName, e => e.FallbackAddress),
					DownloadInterval = receiveConnectorConfigurationElementTelekom.DownloadInterval,
					Id = receiveConnectorConfigurationElementTelekom.Key,
					ProfileName = receiveConnectorConfigurationElementTelekom.ProviderName,
					ConnectionSecurity = ConnectionSecurity.SecureWithStartTls
				};
			}
			else if (receiveConnectorConfigurationElementMentana != null)
			{
				// As with Telekom, duplicate mailbox names throw and connection security is fixed
				// to SecureWithStartTls. There is no profile name to carry.
				receiveConnector = new MentanaClaimsoftDeMailReceiveConnector
				{
					FallbackMailAddresses = receiveConnectorConfigurationElementMentana.FallbackAddressMapping.ToDictionary(e => e.MailboxName, e => e.FallbackAddress),
					DownloadInterval = receiveConnectorConfigurationElementMentana.DownloadInterval,
					Id = receiveConnectorConfigurationElementMentana.Key,
					ConnectionSecurity = ConnectionSecurity.SecureWithStartTls
				};
			}
			else if (receiveConnectorConfigurationElementPop3 != null)
			{
				// Passing true for isMandatory forces authentication on. An element whose
				// IsEnabled is false still yields an enabled configuration, with its username and
				// password copied.
				receiveConnector = new Pop3ReceiveConnector
				{
					Name = receiveConnectorConfigurationElementPop3.Name,
					FallbackAddress = receiveConnectorConfigurationElementPop3.AssociatedInternalMailAddress,
					Authentication = ConvertNetworkAuthentication(receiveConnectorConfigurationElementPop3.Authentication, true),
					DownloadInterval = receiveConnectorConfigurationElementPop3.DownloadInterval,
					HostName = receiveConnectorConfigurationElementPop3.HostName,
					Id = receiveConnectorConfigurationElementPop3.Key,
					Port = receiveConnectorConfigurationElementPop3.Port,
					AddressResolution = receiveConnectorConfigurationElementPop3.RecipientAddressResolution,
					ConnectionSecurity = receiveConnectorConfigurationElementPop3.ConnectionSecurity,
					DeleteMessagesFromServer = receiveConnectorConfigurationElementPop3.DeleteMessagesFromServer
				};
			}
			else
			{
				// Formatted with the invariant culture so the message does not depend on the
				// server locale.
				throw new NotSupportedException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "The connector configuration type {0} is not supported.", connector.GetType().FullName));
			}

			// Applied after the chain so that every branch gets its Name. For POP3 this repeats
			// the value already set in the initializer.
			receiveConnector.Name = connector.Name;
			// The TLS certificate and pin are taken only when a thumbprint is present. With a null
			// or empty thumbprint both keep the new connector's defaults, and the element's pin is
			// not read.
			if (connector.TlsCertificateThumbprint.IsNotNullOrEmpty())
			{
				// Resolved from LocalUsers in the Known location, the same lookup the send-side
				// TLS certificates use.
				receiveConnector.TlsCertificate = connector.TlsCertificateThumbprint.ConvertToCertificateEntry(t => certificateService.FindX509CertificateByThumbprint(t, CertificateStoreId.LocalUsers, null, CertificateStoreLocations.Known));
				receiveConnector.TlsCertificatePin = connector.TlsCertificatePin;
			}

			return receiveConnector;
		}

		/// <summary>
		/// Converts send connector configuration element to send connector.
		/// </summary>
		/// <param name="element">The configuration element to be converted.</param>
		/// <param name="certificateService">The certificate service.</param>
		/// <returns>The converted send connector.</returns>
		/// <exception cref="ArgumentNullException"></exception>
		[NotNull]
		public static WebServiceSendConnector ConvertSendConnector([NotNull] ScopedConnector<SendConnectorConfigurationElement> element, ICertificateService certificateService)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}

			// The unscoped overload has no null check of its own for certificateService. It is
			// only dereferenced inside the certificate lookup lambdas and the dispatcher
			// conversion.
			WebServiceSendConnector sendConnector = ConvertSendConnector(element.Connector, certificateService);
			((IScopedConnector)sendConnector).AssociatedGatewayRoles = element.AssociatedGatewayRoles.ToList();
			return sendConnector;
		}

		/// <summary>
		/// Converts send connector configuration element to send connector.
		/// </summary>
		/// <param name="element">The configuration element to be converted.</param>
		/// <param name="certificateService">The certificate service.</param>
		/// <returns>The converted send connector.</returns>
		[NotNull]
		public static WebServiceSendConnector ConvertSendConnector(SendConnectorConfigurationElement element, ICertificateService certificateService)
		{
			// Types are tested in the order AS2, DOI, Telekom, Mentana, SMTP, Office 365, E-Post,
			// and the first matching cast returns.
			var as2SendConnector = element as AS2SendConnectorConfigurationElement;
			if (as2SendConnector != null)
			{
				// Cost is fixed at 1 for AS2 rather than read from the element. The encryption
				// certificate comes from PartnerCompaniesPublicKeys and the signature certificate
				// from LocalUsers. AdditionalEncryptionCertificateThumbprint stays a raw
				// thumbprint and is not resolved.
				return new AS2SendConnector
				{
					Name = as2SendConnector.Name,
					Id = as2SendConnector.Key,
					EncryptionCertificate = as2SendConnector.EncryptionCertificateThumbprint.ConvertToCertificateEntry(t => certificateService.FindX509CertificateByThumbprint(t, CertificateStoreId.PartnerCompaniesPublicKeys, null, CertificateStoreLocations.Known)),
					SignatureCertificate = as2SendConnector.SignatureCertificateThumbprint.ConvertToCertificateEntry(t => certificateService.FindX509CertificateByThumbprint(t, CertificateStoreId.LocalUsers, null, CertificateStoreLocations.Known)),
					Password = as2SendConnector.Password,
					Username = as2SendConnector.Username,
					RequestSignedReceipt = as2SendConnector.RequestSignedReceipt,
					RoutingDomain = as2SendConnector.RoutingDomain,
					SenderId = as2SendConnector.SenderId,
					ReceiverId = as2SendConnector.ReceiverId,
					DebuggingDirectory = as2SendConnector.DebuggingDirectory,
					AdditionalEncryptionCertificateThumbprint = as2SendConnector.AdditionalEncryptionCertificateThumbprint,
					HashAlgorithm = as2SendConnector.HashAlgorithm,
					EncryptionAlgorithm = as2SendConnector.EncryptionAlgorithm,
					SignaturePaddingAlgorithm = as2SendConnector.SignaturePaddingAlgorithm,
					EncryptionPaddingAlgorithm = as2SendConnector.EncryptionPaddingAlgorithm,
					Cost = 1,
					Url = as2SendConnector.Url,
				};
			}

			var doiSendConnector = element as DoiSendConnectorConfigurationElement;
			if (doiSendConnector != null)
			{
				// DeliveryMethod collapses to a flag: only DoiSmarthost makes
				// AlwaysUseDoiSmarthost true, and every other value gives false. The reverse
				// conversion writes false back as DirectDelivery. LastSuccessfulSynchronization is
				// copied here but not written back.
				return new DoiSendConnector
				{
					Name = doiSendConnector.Name,
					Id = doiSendConnector.Key,
					LastSuccessfulSynchronization = doiSendConnector.LastSuccessfulSynchronization,
					MailerTableSourceUrl = doiSendConnector.MailerTableSourceUrl,
					Username = doiSendConnector.UserName,
					Password = doiSendConnector.Password,
					DoiSmartHost = doiSendConnector.DoiSmartHost,
					AlwaysUseDoiSmarthost = doiSendConnector.DeliveryMethod == DoiConnectorResolverDeliveryMethod.DoiSmarthost,
					Cost = doiSendConnector.Cost,
					InvalidSenderBehaviour = doiSendConnector.InvalidSenderBehaviour
				};
			}

			var telekomSendConnector = element as TelekomDeMailSendConnectorConfigurationElement;
			if (telekomSendConnector != null)
			{
				// Telekom and Mentana send connectors always get Cost 0, and their owned domains
				// are flattened to a list of domain names.
				return new TelekomDeMailSendConnector
				{
					Name = telekomSendConnector.Name,
					Id = telekomSendConnector.Key,
					Cost = 0,
					ProfileName = telekomSendConnector.ProviderName,
					AssociatedOwnedDomains = telekomSendConnector.AssociatedOwnedDomains.Select(e => e.Name).ToList()
				};
			}

			var mentanaSendConnector = element as MentanaClaimsoftDeMailSendConnectorConfigurationElement;
			if (mentanaSendConnector != null)
			{
				// Same as the Telekom branch, without a profile name.
				return new MentanaClaimsoftDeMailSendConnector
				{
					Name = mentanaSendConnector.Name,
					Id = mentanaSendConnector.Key,
					Cost = 0,
					AssociatedOwnedDomains = mentanaSendConnector.AssociatedOwnedDomains.Select(e => e.Name).ToList()
				};
			}

			var smtpSendConnector = element as StandardSmtpSendConnectorConfigurationElement;
			if (smtpSendConnector != null)
			{
				// Each dispatcher element goes through the two-argument
				// ConvertDispatcherConfiguration. That conversion returns null for a null element
				// and throws InvalidOperationException for an unknown dispatcher type.
				var connector = new SmtpSendConnector
				{
					IsLocalDelivery = smtpSendConnector.IsLocalDelivery,
					Cost = smtpSendConnector.Cost,
					Id = smtpSendConnector.Key,
					Name = smtpSendConnector.Name,
					Dispatchers = smtpSendConnector.Dispatchers.Select(dispatcher => ConvertDispatcherConfiguration(dispatcher, certificateService)).ToList(),
					Namespaces = smtpSendConnector.Namespaces.Select(configurationElement => new ConnectorNamespace
					{
						DestinationDomainPattern = configurationElement.DestinationDomainPattern,
						SenderDomainPattern = configurationElement.SenderDomainPattern
					}).ToList(),
					HostNameOverride = smtpSendConnector.HostNameOverride,
					LocalIPAddressBinding = smtpSendConnector.LocalIPAddressBinding
				};

				// The comparison mode and matches are always copied here. An element with no
				// header matches yields an empty Matches list.
				connector.HeaderMatches.Comparison = smtpSendConnector.HeaderMatches.ComparisonMode;
				connector.HeaderMatches.Matches = smtpSendConnector.HeaderMatches.Select(
					e => new HeaderMatch
					{
						HeaderName = e.HeaderName,
						Value = e.Value
					}).ToList();

				return connector;
			}

			var office365InboundConnector = element as Office365InboundSendConnectorConfigurationElement;
			if (office365InboundConnector != null)
			{
				// Cost is taken from the element here, unlike the fixed costs used for AS2,
				// Telekom, Mentana and E-Post.
				return new Office365InboundSendConnector
				{
					Name = office365InboundConnector.Name,
					Id = office365InboundConnector.Key,
					Cost = office365InboundConnector.Cost,
					TlsCertificate = office365InboundConnector.TlsCertificateThumbprint.ConvertToCertificateEntry(t => certificateService.FindX509CertificateByThumbprint(t, CertificateStoreId.LocalUsers, null, CertificateStoreLocations.Known)),
					TlsCertificatePin = office365InboundConnector.TlsCertificatePin
				};
			}

			var epostConnector = element as EPostSendConnectorConfigurationElement;
			if (epostConnector != null)
			{
				// Cost is fixed at 0, and domain mappings are copied field by field into an array.
				return new EpostSendConnector
				{
					Name = epostConnector.Name,
					Cost = 0,
					Id = epostConnector.Key,
					DomainMappings = epostConnector.DomainMapping.Select(d => new EpostDomainMapping
					{
						Hostname = d.Hostname,
						InternalDomain = d.InternalDomain,
						Port = d.Port
					}).ToArray()
				};
			}

			// This direction throws InvalidOperationException for an unknown type, whereas the
			// receive-side conversions throw NotSupportedException.
			throw new InvalidOperationException("A connector of type " + element.GetType().FullName + " is not supported.");
		}

		/// <summary>
		/// Converts a send connector to a scoped send connector configuration element.
		/// </summary>
		/// <param name="connector">The connector that must be converted.</param>
		/// <returns>The connector configuration element.</returns>
		/// <exception cref="ArgumentNullException"></exception>
		[NotNull]
		public static ScopedConnector<SendConnectorConfigurationElement> ConvertScopedSendConnector([NotNull] WebServiceSendConnector connector)
		{
			if (connector == null)
			{
				throw new ArgumentNullException("connector");
			}

			// Conversion runs before the IScopedConnector cast. The element receives the
			// connector's AssociatedGatewayRoles directly, without the ToList copy made in the
			// other direction.
			var convertSendConnector = ConvertSendConnector(connector);
			var scopedConnector = (IScopedConnector) connector;
			return new ScopedConnector<SendConnectorConfigurationElement>(convertSendConnector, scopedConnector.AssociatedGatewayRoles);
		}

		/// <summary>
		/// Converts a send connector to a send connector configuration element.
		/// </summary>
		/// <param name="connector">The connector that must be converted.</param>
		/// <returns>The connector configuration element.</returns>
		public static SendConnectorConfigurationElement ConvertSendConnector(WebServiceSendConnector connector)
		{
			// Types are tested in the order Office 365, AS2, DOI, Telekom, Mentana, SMTP, E-Post.
			// Only the Telekom branch writes an Id. Cost is written only for Office 365, DOI and
			// SMTP, matching the types whose cost is read back from the element.
			var office365InboundSendConnector = connector as Office365InboundSendConnector;
			if (office365InboundSendConnector != null)
			{
				// The element name is always the literal "Office 365", whatever the connector's
				// Name was.
				return new Office365InboundSendConnectorConfigurationElement
				{
					Name = "Office 365",
					TlsCertificatePin = office365InboundSendConnector.TlsCertificatePin,
					TlsCertificateThumbprint = office365InboundSendConnector.TlsCertificate.Thumbprint,
					Cost = office365InboundSendConnector.Cost
				};
			}

			var as2SendConnector = connector as AS2SendConnector;
			if (as2SendConnector != null)
			{
				return new AS2SendConnectorConfigurationElement
				{
					Name = as2SendConnector.Name,
					EncryptionCertificateThumbprint = as2SendConnector.EncryptionCertificate.Thumbprint,
					SignatureCertificateThumbprint = as2SendConnector.SignatureCertificate.Thumbprint,
					Password = as2SendConnector.Password,
					Username = as2SendConnector.Username,
					RequestSignedReceipt = as2SendConnector.RequestSignedReceipt,
					SenderId = as2SendConnector.SenderId,
					ReceiverId = as2SendConnector.ReceiverId,
					RoutingDomain = as2SendConnector.RoutingDomain,
					DebuggingDirectory = as2SendConnector.DebuggingDirectory,
					AdditionalEncryptionCertificateThumbprint = as2SendConnector.AdditionalEncryptionCertificateThumbprint,
					HashAlgorithm = as2SendConnector.HashAlgorithm,
					EncryptionAlgorithm = as2SendConnector.EncryptionAlgorithm,
					EncryptionPaddingAlgorithm = as2SendConnector.EncryptionPaddingAlgorithm,
					SignaturePaddingAlgorithm = as2SendConnector.SignaturePaddingAlgorithm,
					Url = as2SendConnector.Url
				};
			}

			var doiSendConnector = connector as DoiSendConnector;
			if (doiSendConnector != null)
			{
				// AlwaysUseDoiSmarthost true is stored as DoiSmarthost and false as
				// DirectDelivery.
				return new DoiSendConnectorConfigurationElement
				{
					Name = doiSendConnector.Name,
					MailerTableSourceUrl = doiSendConnector.MailerTableSourceUrl,
					UserName = doiSendConnector.Username,
					Password = doiSendConnector.Password,
					DoiSmartHost = doiSendConnector.DoiSmartHost,
					DeliveryMethod = doiSendConnector.AlwaysUseDoiSmarthost ? DoiConnectorResolverDeliveryMethod.DoiSmarthost : DoiConnectorResolverDeliveryMethod.DirectDelivery,
					Cost = doiSendConnector.Cost,
					InvalidSenderBehaviour = doiSendConnector.InvalidSenderBehaviour
				};
			}

			var telekomSendConnector = connector as TelekomDeMailSendConnector;
			if (telekomSendConnector != null)
			{
				// A null or empty Id gets a new random Guid. Otherwise the string is parsed by the
				// Guid constructor, which throws FormatException when the text is not a Guid.
				return new TelekomDeMailSendConnectorConfigurationElement
				{
					Name = telekomSendConnector.Name,
					Id = string.IsNullOrEmpty(telekomSendConnector.Id) ? Guid.NewGuid() : new Guid(telekomSendConnector.Id),
					AssociatedOwnedDomains = new DomainReferenceConfigurationElementCollection(telekomSendConnector.AssociatedOwnedDomains.Select(e => new DomainReferenceConfigurationElement
					{
						Name = e
					})),
					ProviderName = telekomSendConnector.ProfileName
				};
			}

			var mentanaSendConnector = connector as MentanaClaimsoftDeMailSendConnector;
			if (mentanaSendConnector != null)
			{
				return new MentanaClaimsoftDeMailSendConnectorConfigurationElement
				{
					Name = mentanaSendConnector.Name,
					AssociatedOwnedDomains = new DomainReferenceConfigurationElementCollection(mentanaSendConnector.AssociatedOwnedDomains.Select(e => new DomainReferenceConfigurationElement
					{
						Name = e
					}))
				};
			}

			var smtpSendConnector = connector as SmtpSendConnector;
			if (smtpSendConnector != null)
			{
				// The method group resolves to the one-argument dispatcher overload. OfType keeps
				// only SecurableSmtpDispatcherConfigurationElement results, so nulls returned for
				// unrecognised dispatcher types are dropped.
				var connectorConfigurationElement = new StandardSmtpSendConnectorConfigurationElement
				{
					Name = smtpSendConnector.Name,
					IsLocalDelivery = smtpSendConnector.IsLocalDelivery,
					Cost = smtpSendConnector.Cost,
					Dispatchers = new DispatcherConfigurationElementCollection(smtpSendConnector.Dispatchers.Select(ConvertDispatcherConfiguration).OfType<SecurableSmtpDispatcherConfigurationElement>()),
					Namespaces = new ConnectorNamespaceConfigurationElementCollection(smtpSendConnector.Namespaces.Select(ns => new ConnectorNamespaceConfigurationElement
					{
						DestinationDomainPattern = ns.DestinationDomainPattern,
						SenderDomainPattern = ns.SenderDomainPattern
					})),
					HostNameOverride = smtpSendConnector.HostNameOverride,
					LocalIPAddressBinding = smtpSendConnector.LocalIPAddressBinding
				};

				// Header matches are written only when there is at least one. If HeaderMatches is
				// null, Matches is null, or the list is empty, the element's ComparisonMode and
				// match collection keep their defaults. For example, a Comparison value set with
				// an empty Matches list is not stored.
				if (smtpSendConnector.HeaderMatches?.Matches?.Any() == true)
				{
					connectorConfigurationElement.HeaderMatches.ComparisonMode = smtpSendConnector.HeaderMatches.Comparison;
					connectorConfigurationElement.HeaderMatches.AddRange(
						smtpSendConnector.HeaderMatches.Matches.Select(
							e => new HeaderMatchConfigurationElement
							{
								HeaderName = e.HeaderName,
								Value = e.Value
							}
						)
					);
				}

				return connectorConfigurationElement;
			}

			var epostConnector = connector as EpostSendConnector;
			if (epostConnector != null)
			{
				// Only the name and domain mappings are written. The fixed Cost 0 is reapplied
				// when the element is converted back.
				return new EPostSendConnectorConfigurationElement
				{
					Name = epostConnector.Name,
					DomainMapping = new EPostDomainMappingConfigurationElementCollection(epostConnector.DomainMappings.Select(m => new EPostDomainMappingConfigurationElement
					{
						Hostname = m.Hostname,
						Port = m.Port,
						InternalDomain = m.InternalDomain
					}))
				};
			}

			throw new InvalidOperationException("A connector of type " + connector.GetType().FullName + " is not supported.");
		}

		/// <summary>
		/// Converts the dispatcher configuration element into a dispatcher configuration.
		/// </summary>
		/// <param name="dispatcher">The dispatcher configuration element.</param>
		/// <returns>The converted dispatcher configuration.</returns>
		public static SmtpDispatcherConfiguration ConvertDispatcherConfiguration(SmtpDispatcherConfigurationElement dispatcher, ICertificateService certificateService)
		{
			// A null element yields null rather than an exception, unlike the reverse overload,
			// which throws ArgumentNullException.
			if (dispatcher == null)
			{
				return null;
			}

			// Tested in the order smarthost, DNS, queued; the first match builds the result.
			var smarthost = dispatcher as SmarthostDispatcherConfigurationElement;
			var dns = dispatcher as DnsSmtpDispatcherConfigurationElement;
			var queued = dispatcher as QueuedSmtpDispatcherConfigurationElement;

			SmtpDispatcherConfiguration result;
			if (smarthost != null)
			{
				// isMandatory false keeps the element's IsEnabled as is, so a smarthost with
				// authentication switched off stays off.
				result = new SmarthostDispatcherConfiguration
				{
					Port = smarthost.Port,
					Smarthost = smarthost.Host,
					Authentication = ConvertNetworkAuthentication(smarthost.Authentication, false)
				};
			}
			else if (dns != null)
			{
				result = new DnsDispatcherConfiguration();
			}
			else if (queued != null)
			{
				result = new QueuedSmtpDispatcherConfiguration();
			}
			else
			{
				// Unknown dispatcher element types throw here, whereas the reverse overload
				// returns null for an unknown configuration type.
				throw new InvalidOperationException("The type " + dispatcher.GetType().FullName + " is not supported.");
			}

			// TLS settings are applied after the type branch to any element deriving from
			// SecurableSmtpDispatcherConfigurationElement, whichever dispatcher kind it is. Other
			// elements leave the result's TLS fields at their defaults.
			var securableSmtpDispatcherConfigurationElement = dispatcher as SecurableSmtpDispatcherConfigurationElement;
			if (securableSmtpDispatcherConfigurationElement != null)
			{
				result.TlsCertificate = securableSmtpDispatcherConfigurationElement.TlsCertificateThumbprint.ConvertToCertificateEntry(
					t => certificateService.FindX509CertificateByThumbprint(
						t,
						CertificateStoreId.LocalUsers,
						null,
						CertificateStoreLocations.Known));
				result.TlsCertificatePin = securableSmtpDispatcherConfigurationElement.TlsCertificatePin;
				result.ConnectionSecurity = securableSmtpDispatcherConfigurationElement.ConnectionSecurity;
			}
			return result;
		}

		/// <summary>
		/// IsEnabled is the element's flag OR isMandatory: (false, true) gives true, (false, false)
		/// gives false, and (true, either) gives true. Username and password are copied unchanged.
		/// </summary>
		private static NetworkAuthenticationConfiguration ConvertNetworkAuthentication(NetworkAuthenticationConfigurationElement authentication, bool isMandatory)
		{
			return new NetworkAuthenticationConfiguration
			{
				IsEnabled = authentication.IsEnabled || isMandatory,
				Username = authentication.Username,
				Password = authentication.Password,
			};
		}

		/// <summary>
		/// Converts the dispatcher configuration into a dispatcher configuration element.
		/// </summary>
		/// <param name="smtpDispatcherConfiguration">An SMTP dispatcher configuration.</param>
		/// <returns>The converted dispatcher configuration element.</returns>
		public static SmtpDispatcherConfigurationElement ConvertDispatcherConfiguration(SmtpDispatcherConfiguration smtpDispatcherConfiguration)
		{
			if (smtpDispatcherConfiguration == null)
			{
				throw new ArgumentNullException("smtpDispatcherConfiguration");
			}

			var smarthost = smtpDispatcherConfiguration as SmarthostDispatcherConfiguration;
			var dns = smtpDispatcherConfiguration as DnsDispatcherConfiguration;
			var queued = smtpDispatcherConfiguration as QueuedSmtpDispatcherConfiguration;

			// Starts as null so that an unrecognised configuration type falls through the chain
			// and returns null at the check below.
			SmtpDispatcherConfigurationElement result = null;
			if (smarthost != null)
			{
				var sec = new SmarthostDispatcherConfigurationElement
				{
					Port = smarthost.Port,
					Host = smarthost.Smarthost
				};

				// Authentication is copied only when present; otherwise the element keeps its own
				// default.
				if (smarthost.Authentication != null)
				{
					sec.Authentication = ConvertNetworkAuthentication(smarthost.Authentication);
				}

				result = sec;
			}
			else if (dns != null)
			{
				result = new DnsSmtpDispatcherConfigurationElement();
			}
			else if (queued != null)
			{
				result = new QueuedSmtpDispatcherConfigurationElement();
			}

			if (result == null)
			{
				return null;
			}

			// Connection security, thumbprint and pin are written only when the built element is
			// securable, with the thumbprint read from TlsCertificate.
			var securableSmtpDispatcherConfigurationElement = result as SecurableSmtpDispatcherConfigurationElement;
			if (securableSmtpDispatcherConfigurationElement != null)
			{
				securableSmtpDispatcherConfigurationElement.ConnectionSecurity = smtpDispatcherConfiguration.ConnectionSecurity;
				securableSmtpDispatcherConfigurationElement.TlsCertificateThumbprint = smtpDispatcherConfiguration.TlsCertificate.Thumbprint;
				securableSmtpDispatcherConfigurationElement.TlsCertificatePin = smtpDispatcherConfiguration.TlsCertificatePin;
			}

			return result;
		}

		/// <summary>
		/// Copies IsEnabled unchanged, without the isMandatory forcing applied by the opposite
		/// overload.
		/// </summary>
		private static NetworkAuthenticationConfigurationElement ConvertNetworkAuthentication(NetworkAuthenticationConfiguration authentication)
		{
			return new NetworkAuthenticationConfigurationElement
			{
				IsEnabled = authentication.IsEnabled,
				Username = authentication.Username,
				Password = authentication.Password
			};
		}
	}
}
