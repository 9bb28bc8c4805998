/*
 * Keeps an in-memory copy of the content filter configuration and rebuilds it whenever replicated
 * configuration arrives. The constructor loads or creates the configuration section and subscribes
 * two handlers, one for filter sets and message prefixes and one for filter actions. Each handler
 * replaces its part of the configuration under Lock and then calls PostConfigurationUpdate, so
 * derived classes can react after the lock is released. Enumeration takes the same Lock and yields
 * exported filter sets, so readers never see a list that is halfway through being replaced.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using JetBrains.Annotations;

using Brarebex.Configuration;
using Brarebex.EvdaDor.Configuration;
using Brarebex.EvdaDor.MailValidation;
using Brarebex.EvdaDor.Replication;

using IConfigurationManager = Brarebex.Configuration.IConfigurationManager;

namespace Brarebex.EvdaDor
{
    [UsedImplicitly]
    public abstract class ContentFilterConfiguration : IEnumerable<ContentFilterSetConfigurationElement>
    {
        /// <summary>
        /// Open may return null when no section exists yet, in which case a new section is created.
        /// The two subscriptions pick the matching ProcessConfigurationUpdates overload from the
        /// artefact type argument.
        /// </summary>
        protected ContentFilterConfiguration([NotNull] IConfigurationManager manager,
            [NotNull]               IReplicationService replicationService)
        {
            Configuration = ContentFilterConfigurationSection.Open(manager)
                            ?? ContentFilterConfigurationSection.Create(manager);

            replicationService
                .SubscribeTo<ContentFilterConfigurationReplicationArtefact>(
                    ProcessConfigurationUpdates);
            replicationService
                .SubscribeTo<ContentFilterActionConfigurationReplicationArtefact>(
                    ProcessConfigurationUpdates);
        }

        protected         ContentFilterConfigurationSection Configuration { get; }

        /// <summary>
        ///     Locking object that is used to synchronize instance access to content filters. Can be locked from derived classes.
        /// </summary>
        [NotNull]
        protected object Lock { get; } = new object();

        protected abstract void PostConfigurationUpdate();

        private IEnumerable<Guid> ProcessConfigurationUpdates(
            ReplicationData<ContentFilterConfigurationReplicationArtefact> info)
        {
            // Only the newest artefact in the batch is applied, because each artefact carries the
            // full configuration. An empty batch makes Last throw InvalidOperationException.
            ContentFilterConfigurationReplicationArtefact artefact = info.Artefacts
                                                                        .Last()
                                                                        .Artifact;



            // If any entry in any filter set has no action for web portal, trusted and untrusted
            // mails alike, the whole update is skipped. The current configuration stays in place
            // and PostConfigurationUpdate is not called.
            if (!artefact.ContentFilters.Any(y => y.FilterEntries.Any(x =>
                StringExtension.IsNullOrEmpty(x.ActionOnWebPortalMails) &&
                StringExtension.IsNullOrEmpty(x.ActionOnTrustedMails) &&
                StringExtension.IsNullOrEmpty(x.ActionOnUntrustedMails))))
            {
                lock (Lock)
                {
                    // Clear and AddRange run under the same lock, so an enumerator holding Lock
                    // sees either the old list or the complete new one.
                    Configuration.ContentFilters.Clear();
                    // Update in-memory configuration 
                    Configuration.ContentFilters.AddRange(
                        artefact.ContentFilters.Select(e => e.Convert()));

                    Configuration.MessagePrefixes.InboundMails =
                        artefact.PrefixForInboundMails;
                    Configuration.MessagePrefixes.OutboundMails =
                        artefact.PrefixForOutboundMails;
                }

                // This runs outside the lock and only when the update was applied.
                PostConfigurationUpdate();
            }

            // The ids of every artefact in the batch are returned, including skipped ones and ones
            // superseded by the last.
            return info.Artefacts.Select(e => e.Id);
        }

        private IEnumerable<Guid> ProcessConfigurationUpdates(
            ReplicationData<ContentFilterActionConfigurationReplicationArtefact> info)
        {
            ContentFilterActionConfigurationReplicationArtefact artefact = info.Artefacts
                                                                        .Last()
                                                                        .Artifact;
            lock (Lock)
            {
                // Update in-memory configuration 
                Configuration.Actions.SmtpContentFilterActions.Clear();
                // OfType splits the action list by runtime type. Actions that are neither SMTP nor
                // web portal actions are dropped.
                Configuration.Actions.SmtpContentFilterActions.AddRange(
                    artefact.ContentFilterActions.OfType<Brarebex.EvdaDor.MailValidation.SmtpContentFilterAction>().Select(e => e.Convert()));

                Configuration.Actions.WebPortalContentFilterActions.Clear();
                Configuration.Actions.WebPortalContentFilterActions.AddRange(
                    artefact.ContentFilterActions.OfType<Brarebex.EvdaDor.MailValidation.WebPortalContentFilterAction>().Select(e => e.Convert()));
            }

            // Unlike the filter set handler, this one always applies the update and notifies.
            PostConfigurationUpdate();

            return info.Artefacts.Select(e => e.Id);
        }

        #region GetEnumerator

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Because this is an iterator, Lock is taken on the first MoveNext and held until
        /// enumeration finishes or the enumerator is disposed. Replication updates block for that
        /// whole time.
        /// </summary>
        public IEnumerator<ContentFilterSetConfigurationElement> GetEnumerator()
        {
            lock (Lock)
            {
                foreach (ContentFilterSetConfigurationElement element in Configuration
                    .ContentFilters)
                {
                    // Callers receive the result of Export, not the stored element.
                    yield return (ContentFilterSetConfigurationElement)element.Export();
                }
            }
        }

        #endregion
    }
}
