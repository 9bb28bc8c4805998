using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using InfiniTec.Collection.Generic;
using JetBrains.Annotations;
using Brarebex.Collections.Generic;
using Brarebex.Threading;

namespace Brarebex.EvdaDor.Net.Smtp
{
    /// <summary>
    /// Provides access to the mail that is about to be received or sent.
    /// </summary>
    public sealed class MailContext : IMailFork
    {
        /// <summary>
        /// Source of MailHeaders when set. It stays null if the constructor got none, until SetMail
        /// sets it to the mail itself.
        /// </summary>
        private IMailHeaderProvider _MailHeaderProvider;

        /// <summary>
        /// Recipients that have received a reject result
        /// and are thus excluded from the rest of the processing.
        /// Adding recipients to this collection is rather useless.
        /// </summary>
        public ICollection<DroppedRecipient> DroppedRecipients { get; private set; }

        /// <summary>
        /// Details about the upstream server. This information
        /// needs to be added into a message header. This is usually
        /// added by helper functions.
        /// </summary>
        public OriginatingServer? OriginatingServer { get; private set; }

        /// <summary>
        /// Sets the important originating server information.
        /// </summary>
        /// <param name="type"></param>
        public void SetOriginatingServer(OriginatingServer? type)
        {
            OriginatingServer = type;
        }

        /// <summary>
        /// Access lock for <see cref="MailContext"/>.
        /// </summary>
        public AsyncLock SyncRoot { get; } = new AsyncLock();

        /// <summary>
        /// Starts with one fork holding copies of the envelope and mail. Clone replaces the whole
        /// list, so the field cannot be readonly.
        /// </summary>
        private List<MailFork> _Forks = new List<MailFork>();

        /// <summary>
        /// Functions waiting to be executed after a message was successfully submitted to all destinations.
        /// If an exception is thrown while executing one of these functions it should<br />
        /// (1) Not terminate the thread<br />
        /// (2) Not affect the transaction status<br />
        /// (3) Be inserted into the log files.<br />
        /// </summary>
        public ICollection<Func<Task>> CleanupTasksForSuccessfulSubmission { get; } = new List<Func<Task>>();

        /// <summary>
        /// Initializes a new instance of the <see cref="MailContext"/> class.
        /// </summary>
        /// <param name="envelope">The envelope for the mail context.</param>
        /// <param name="mail">The mail part for the mail context.</param>
        /// <param name="mailHeaderProvider">The external header provider for the context.</param>
        /// <exception cref="ArgumentNullException">envelope</exception>
        public MailContext([NotNull] Envelope envelope, [CanBeNull] Mail mail, IMailHeaderProvider mailHeaderProvider)
        {
            if (envelope == null)
            {
                throw new ArgumentNullException(nameof(envelope));
            }

            _MailHeaderProvider = mailHeaderProvider;

            // Mail and Envelope keep the caller's instances, while the first fork gets its own
            // clones. Edits to a fork therefore never touch the context's mail.
            Mail = mail;
            Envelope = envelope;

            // A null mail gives a fork whose Mail is null. The null-conditional keeps DeepClone
            // from being called on null.
            _Forks.Add(new MailFork(envelope.Clone(), (Mail)mail?.DeepClone()));
            DroppedRecipients = new List<DroppedRecipient>();
        }

        /// <summary>
        /// Gets all mail header of the context.
        /// </summary>
        public SmtpHeaderCollection MailHeaders => _MailHeaderProvider != null
            ? _MailHeaderProvider.GetSmtpHeaders()
            : Mail?.Headers;

        /// <summary>
        /// Resulting forks of the mail.
        /// </summary>
        public IList<MailFork> Forks => _Forks;

        /// <summary>
        /// Gets the mail part for the current context.
        /// </summary>
        public Mail Mail { get; private set; }

        /// <summary>
        /// Gets the envelope for the current context.
        /// </summary>
        public Envelope Envelope { get; }

        /// <summary>
        /// Sets the mail part for the context.
        /// </summary>
        /// <param name="mail">The mail part that should be inserted into the context.</param>
        /// <exception cref="ArgumentNullException">mail</exception>
        public void SetMail([NotNull] Mail mail)
        {
            if (mail == null)
            {
                throw new ArgumentNullException(nameof(mail));
            }

            Mail = mail;

            // Takes the fork envelopes before the forks are replaced. Each fork keeps its own
            // recipients but gets the new mail. With no forks, none are rebuilt.
            var recipients = Forks.Select(fork => fork.Envelope).Execute();

            // A provider given to the constructor is kept. Only a context that had none falls back
            // to reading headers from the new Mail.
            if (_MailHeaderProvider == null)
            {
                // Assume that all message headers are present in Mail only.
                _MailHeaderProvider = Mail;
            }

            // Each fork gets its own deep clone, so forks never share one Mail instance. The fork
            // crypto statuses reset to None.
            Forks.Replace(recipients.Select(e => new MailFork(e, (Mail)mail.DeepClone())));
        }

        /// <summary>
        /// Creates a deep clone of this <see cref="MailContext"/> instance.
        /// </summary>
        public MailContext Clone()
        {
            // The constructor builds a fork that the initializer then throws away. The fork list,
            // dropped recipients and originating server are copied after it. Fork clones drop
            // RequestedCryptographicStatus, because MailFork.Clone does not pass it on.
            return new MailContext(Envelope.Clone(), (Mail)Mail?.DeepClone(), _MailHeaderProvider)
            {
                _Forks = Forks.Select(f => f.Clone()).ToList(),
                DroppedRecipients = DroppedRecipients.ToList(),
                OriginatingServer = OriginatingServer
            };
        }

        /// <summary>
        /// Replaces the forks with another set of forks. The client no longer has control over the envelope of
        /// the individual fork. Use only when you really need to replace all of them.
        /// </summary>
        /// <param name="forks">The new forks that should be replaced.</param>
        /// <exception cref="ArgumentException">Cannot add a Null fork.;forks</exception>
        /// <exception cref="ArgumentNullException">forks</exception>
        public void ReplaceForks([NotNull] IEnumerable<MailFork> forks)
        {
            if (forks == null)
            {
                throw new ArgumentNullException(nameof(forks));
            }

            // The input is enumerated twice, once for the null check and once for AddRange. It is
            // materialized so a lazy sequence is not run twice.
            forks = forks.MaterializeIfRequired();

            // The null check runs before Clear, so bad input leaves the existing forks untouched.
            if (forks.Any(e => e == null))
            {
                throw new ArgumentException("Cannot add a Null fork.", nameof(forks));
            }

            _Forks.Clear();
            _Forks.AddRange(forks);
        }

        /// <summary>
        /// Replaces an existing <see cref="MailFork"/> with another <see cref="MailFork"/>.
        /// </summary>
        /// <param name="original">The original <see cref="MailFork"/></param>
        /// <param name="replacement">The <see cref="MailFork"/> that should be inserted.</param>
        /// <exception cref="ArgumentNullException">original</exception>
        /// <exception cref="ArgumentNullException">replacement</exception>
        /// <exception cref="ArgumentException">The original fork was not found. original</exception>
        public void ReplaceFork([NotNull] MailFork original, [NotNull] MailFork replacement)
        {
            if (original == null)
            {
                throw new ArgumentNullException(nameof(original));
            }

            if (replacement == null)
            {
                throw new ArgumentNullException(nameof(replacement));
            }

            // IndexOf uses MailFork's default equality, which is reference equality since no
            // override is shown. The original must be the very instance in the list.
            var index = _Forks.IndexOf(original);

            if (index == -1)
            {
                throw new ArgumentException("The original fork was not found.", nameof(original));
            }

            // The replacement takes the same position, so fork order is kept.
            _Forks.RemoveAt(index);
            _Forks.Insert(index, replacement);
        }

        /// <summary>
        /// Replaces an existing <see cref="MailFork"/> with multiple <see cref="MailFork"/>s. May append the collection at the end if the original is not found.
        /// </summary>
        /// <param name="original">The original<see cref="MailFork"/>.</param>
        /// <param name="replacements">The <see cref="MailFork"/>s that will be inserted.</param>
        /// <exception cref="ArgumentException">Cannot add a Null fork.;replacements</exception>
        /// <exception cref="ArgumentNullException">original</exception>
        /// <exception cref="ArgumentNullException">replacements</exception>
        public void ReplaceOrAppendFork([NotNull] MailFork original, [NotNull] IEnumerable<MailFork> replacements)
        {
            if (original == null)
            {
                throw new ArgumentNullException(nameof(original));
            }

            if (replacements == null)
            {
                throw new ArgumentNullException(nameof(replacements));
            }

            replacements = replacements.MaterializeIfRequired();

            if (replacements.Any(e => e == null))
            {
                throw new ArgumentException("Cannot add a Null fork.", nameof(replacements));
            }

            var index = _Forks.IndexOf(original);

            // If the original is not found, the replacements are added at the end and no error is
            // raised. An empty replacements list just removes the original.
            if (index == -1)
            {
                _Forks.AddRange(replacements);
            }
            else
            {
                _Forks.RemoveAt(index);
                _Forks.InsertRange(index, replacements);
            }
        }

        /// <summary>
        /// Removes forks from the collection.
        /// </summary>
        /// <param name="forks">The forks to remove.</param>
        /// <exception cref="ArgumentNullException">forks</exception>
        public void RemoveForks([NotNull] IEnumerable<MailFork> forks)
        {
            if (forks == null)
            {
                throw new ArgumentNullException(nameof(forks));
            }

            // Forks not in the list are ignored. Only the first occurrence of each instance is
            // removed.
            foreach (var fork in forks)
            {
                _Forks.Remove(fork);
            }
        }
    }
}
