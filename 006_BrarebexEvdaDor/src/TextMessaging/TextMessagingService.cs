/*
 * Keeps the text-message provider configuration and sends notifications through the provider that
 * matches a named profile. The constructor registers one provider per configuration element type
 * in the container, keyed by that element type's full name. Sending and length lookups resolve the
 * provider with the same key, taken from the profile's runtime type. Initialize must run before
 * any other member: it loads or creates the configuration section and subscribes to replication,
 * where provider updates replace the local list and provider requests are answered with the
 * current list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;

using Unity;

using Brarebex.Configuration;
using Brarebex.EvdaDor.Configuration;
using Brarebex.EvdaDor.MailRouting;
using Brarebex.EvdaDor.Replication;
using JetBrains.Annotations;
using Microsoft.Extensions.Logging;

namespace Brarebex.EvdaDor.TextMessaging
{
	/// <summary>
	///     Service to watch and replicate text message provider configuration.
	/// </summary>
	[UsedImplicitly]
	public sealed class TextMessagingService : ITextMessagingService
	{
		private readonly Lazy<IConfigurationManager>            _ConfigurationManager;
		private readonly IUnityContainer                        _UnityContainer;
		private readonly Lazy<IReplicationService>              _ReplicationService;
		/// <summary>
		/// Null until Initialize runs; every other member dereferences it.
		/// </summary>
		private          TextMessageServiceConfigurationSection _Configuration;

		/// <summary>
		/// Creates a new instance of the <see cref="TextMessagingService"/> class.
		/// </summary>
		public TextMessagingService(Lazy<IConfigurationManager> configurationManager,
			IUnityContainer unityContainer, 
			[NotNull] Lazy<IReplicationService> replicationService)
		{
			_ConfigurationManager = configurationManager ?? throw new ArgumentNullException(nameof(configurationManager));
			_UnityContainer = unityContainer ?? throw new ArgumentNullException(nameof(unityContainer));
			_ReplicationService = replicationService ?? throw new ArgumentNullException(nameof(replicationService));

			// For example, a profile of type TynTecHttpTextMessageProviderConfigurationElement
			// resolves TynTecHttpTextMessageProvider, because registration and lookup both use the
			// element type's FullName.
			_UnityContainer.RegisterType<ITextMessageProvider, WhateverMobileTextMessageProvider>(typeof(WhateverMobileTextMessageProviderConfigurationElement).FullName);

			_UnityContainer.RegisterType<ITextMessageProvider, TynTecHttpTextMessageProvider>(typeof(TynTecHttpTextMessageProviderConfigurationElement).FullName);

			_UnityContainer.RegisterType<ITextMessageProvider, AnySmsHttpTextMessageProvider>(typeof(AnySmsHttpTextMessageProviderConfigurationElement).FullName);

			_UnityContainer.RegisterType<ITextMessageProvider, CmTelecomHttpTextMessageProvider>(typeof(CmTelecomHttpTextMessageProviderConfigurationElement).FullName);
		}

		/// <summary>
		///     Initializes the notification service.
		/// </summary>
		public void Initialize()
		{
			_Configuration = TextMessageServiceConfigurationSection.Open(_ConfigurationManager.Value) ?? TextMessageServiceConfigurationSection.Create(_ConfigurationManager.Value);

			// The subscriptions are chained, so the second SubscribeTo is called on whatever the
			// first one returns.
			_ReplicationService.Value.SubscribeTo<TextMessageProvidersReplicationArtifact>(ProcessTextMessageProviderUpdate)
							   .SubscribeTo<RequestTextMessageProviderReplicationArtifact>(ReplicateTextMessageProviders);
		}

		private IEnumerable<Guid> ReplicateTextMessageProviders(ReplicationData<RequestTextMessageProviderReplicationArtifact> artefacts)
		{
			// One reply carries every current provider, however many requests arrived in the
			// batch.
			TextMessageProvidersReplicationArtifact artefact = new TextMessageProvidersReplicationArtifact(_Configuration.Providers.Select(e => e.ConvertToConfiguration()));

			artefacts.Replicate(artefact);

			// Every request id in the batch is returned, so all of them count as answered by the
			// single reply.
			return artefacts.Artefacts.Select(a => a.Id);
		}

		private IEnumerable<Guid> ProcessTextMessageProviderUpdate(ReplicationData<TextMessageProvidersReplicationArtifact> artefacts)
		{
			// Only the last artefact of the batch is applied, since each one carries a full
			// provider list that supersedes earlier ones; an empty batch makes Last throw.
			ArtifactInfo<TextMessageProvidersReplicationArtifact> artefactInfo = artefacts.Artefacts.Last();

			// Clear followed by AddRange replaces the list wholesale, so providers missing from
			// the update are removed.
			_Configuration.Providers.Clear();
			_Configuration.Providers.AddRange(artefactInfo.Artifact.Providers.Select(p => p.ConvertToConfigurationElement()));

			return artefacts.Artefacts.Select(a => a.Id);
		}

		/// <inheritdoc />
		public int? GetMaximumNotificationLength(string profileName)
		{
			TextMessageProviderConfigurationElement profile = _Configuration.Providers.FirstOrDefault(element => element.Name == profileName);
			if (profile == null)
			{
				throw new NotificationProfileNotFoundException(profileName);
			}

			// Resolves a new provider from the container only to read its maximum length; an
			// unknown profile name throws before this line.
			ITextMessageProvider provider = _UnityContainer.Resolve<ITextMessageProvider>(profile.GetType().FullName);

			return provider.MaximumNotificationLength;
		}

		/// <summary>
		///     Sends a notification to all specified recipients.
		/// </summary>
		/// <param name="text">The text to send.</param>
		/// <param name="recipientId">The recipient id.</param>
		/// <param name="profileName">The profile to use.</param>
		/// <returns>A collection of results.</returns>
		public IEnumerable<NotificationResult> SendNotification(string text,
			IEnumerable<string> recipientId,
			string profileName)
		{
			// SendNotification is an iterator, so this lookup, and any
			// NotificationProfileNotFoundException, happens only when the caller starts
			// enumerating, not when the method is called.
			TextMessageProviderConfigurationElement profile = _Configuration.Providers.FirstOrDefault(element => element.Name == profileName);
			if (profile == null)
			{
				throw new NotificationProfileNotFoundException(profileName);
			}

			ITextMessageProvider provider = _UnityContainer.Resolve<ITextMessageProvider>(profile.GetType().FullName);

			// Recipients are sent one at a time as the results are enumerated; if enumeration
			// stops early, the remaining recipients are not sent.
			foreach (string recipient in recipientId)
			{
				NotificationResult result;

				try
				{
					string notificationId = provider.SendNotification(text, recipient, profile);

					result = new NotificationResult(recipient, notificationId);
				}
				catch (NotificationDeliveryFailedException ex)
				{
					// The result uses the address carried by the exception, not the loop variable.
					result = new NotificationResult(ex.RecipientAddress, ex.ErrorCode, ex.ErrorMessage);
				}
				catch (Exception ex)
				{
					// Any other exception becomes a result with code -1 and the full exception
					// text, so one failing recipient does not stop the others.
					result = new NotificationResult(recipient, -1, ex.ToString());
				}

				yield return result;
			}
		}
	}
}
