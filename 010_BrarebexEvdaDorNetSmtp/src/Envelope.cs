using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using InfiniTec.Collection.Generic;
using Brarebex.Collections.Generic;
using Brarebex.Net;
using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// Stellt einen SMTP Umschlag im Sinne des SMTP Protokolls dar.
	/// Der Umschlag enthält den Absender der E-Mail und die Empfänger.
	/// </summary>
	[KnownType(typeof(Recipient))]
	[KnownType(typeof(Recipient[]))]
	[KnownType(typeof(EmailAddress))]
	[KnownType(typeof(ReturnContentRequestType))]
	[Serializable]
	public sealed class Envelope : ISerializable
	{
		/// <summary>
		/// Ruft die Session id der SMTP Session ab (wird auch als Identität in Logs angezeigt)
		/// </summary>
		public string Id { get; private set; }

		/// <summary>
		/// Ruft eine Adresse ab, an die Daten für einen DSN gerichtet werden sollen.
		/// </summary>
		public EmailAddress Sender { get; }

		/// <summary>
		/// Ruft die Empfänger ab. Kann leer sein.
		/// </summary>
		public IList<Recipient> Recipients { get; }

		/// <summary>
		/// Ruft die Empfänger ab, an die aufgrund von Policies nicht zugestellt werden darf.
		/// </summary>
		public IList<Recipient> DisabledRecipients { get; }

		/// <summary>
		/// Legt fest wie der Inhalt einer verbotenen Mail zurückgeliefert werden soll.
		/// </summary>
		public ReturnContentRequestType ReturnContentRequestType { get; private set; }

		/// <summary>
		/// Erstellt eine neue Instanz der Klasse Envelope
		/// </summary>
		/// <param name="sender">Absender der E-Mail</param>
		/// <param name="recipients">Empfänger der E-Mail</param>
		/// <param name="id">Die SMTP Session ID.</param>
		/// <param name="returnContentRequestType">Gibt an wie im Fehlerfall der Inhalt der E-Mail zurück gegeben werden soll.</param>
		public Envelope([NotNull] EmailAddress sender, IEnumerable<Recipient> recipients, string id = null, ReturnContentRequestType returnContentRequestType = ReturnContentRequestType.HeadersOnly)
			: this(sender, id, returnContentRequestType)
		{
			if (recipients == null)
			{
				throw new ArgumentNullException(nameof(recipients));
			}

			// Keyed by address, so Contains and Remove work on the recipient's address.
			KeyedCollection<EmailAddress, Recipient> keyedCollection =
				new KeyedCollection<EmailAddress, Recipient>(
					r => r.Address);

			foreach (Recipient recipient in recipients)
			{
				// Addresses must be unique: a second recipient with an address already present
				// aborts construction instead of being merged.
				if (keyedCollection.Contains(recipient))
				{
					throw new InvalidOperationException(string.Format("A recipient with the address {0} has already been added.", recipient.Address));
				}
				keyedCollection.Add(recipient);
			}

			Recipients = keyedCollection;
		}

		/// <summary>
		/// Erstellt eine neue Instanz der Klasse Envelope
		/// </summary>
		/// <param name="sender">Absender der E-Mail</param>
		/// <param name="recipient">Empfänger der E-Mail</param>
		/// <param name="id">Die SMTP Session ID.</param>
		/// <param name="returnContentRequestType">Gibt an wie im Fehlerfall der Inhalt der E-Mail zurück gegeben werden soll.</param>
		public Envelope([NotNull] EmailAddress sender, Recipient recipient, string id = null, ReturnContentRequestType returnContentRequestType = ReturnContentRequestType.HeadersOnly)
			: this(sender, id, returnContentRequestType)
		{
			if (recipient == null)
			{
				throw new ArgumentNullException(nameof(recipient));
			}

			KeyedCollection<EmailAddress, Recipient> keyedCollection =
				new KeyedCollection<EmailAddress, Recipient>(
					r => r.Address);

			keyedCollection.Add(recipient);

			Recipients = keyedCollection;
		}

		private Envelope([NotNull] EmailAddress sender, string id, ReturnContentRequestType returnContentRequestType)
		{
			if (sender == null)
			{
				throw new ArgumentNullException(nameof(sender));
			}

			Id = id;
			ReturnContentRequestType = returnContentRequestType;
			Sender = sender;

			// Every construction path starts with no disabled recipients; they only appear through
			// DisableRecipient or deserialization.
			DisabledRecipients = new List<Recipient>();
		}

		/// <summary>
		/// Verschiebt den angegebenen Empfänger in die Liste der deaktivierten Empfänger.
		/// </summary>
		public void DisableRecipient([NotNull] Recipient recipient)
		{
			if (recipient == null)
			{
				throw new ArgumentNullException(nameof(recipient));
			}

			// Only a recipient that is currently active can be disabled; disabling one twice
			// throws, because the first call already removed it.
			if (!Recipients.Contains(recipient))
			{
				throw new ArgumentException(string.Format("The recipient {0} was not found in the recipient collection.", recipient.Address), nameof(recipient));
			}

			// Removing before adding keeps each recipient in exactly one of the two lists.
			Recipients.Remove(recipient);
			DisabledRecipients.Add(recipient);
		}

		#region Serialization

		private Envelope(SerializationInfo info, StreamingContext context)
		{
			try
			{
				// Envelopes that stored Sender as an EmailAddress read it back directly; if the
				// stored entry is a string instead, the cast fails and the string is parsed as an
				// address.
				Sender = info.GetValue<EmailAddress>(() => Sender);
			}
			catch (InvalidCastException)
			{
				Sender = EmailAddress.Parse(info.GetString("Sender"));
			}

			Recipient[] recipients = info.GetValue<Recipient[]>("Recipients");
			// The keyed collection is rebuilt from the stored array, keyed by address; the
			// duplicate check of the public constructor is not repeated here.
			Recipients = new KeyedCollection<EmailAddress, Recipient>(r => r.Address, recipients);
			Id = info.GetString("Id");
			ReturnContentRequestType = info.GetValue<ReturnContentRequestType>("ReturnContentRequestType");
			// Serialized data without a "DisabledRecipients" entry gives an empty list, so
			// envelopes written without blocked recipients still deserialize.
			DisabledRecipients = new List<Recipient>(info.GetValueOrDefault("DisabledRecipients", new Recipient[] { }) ?? new Recipient[] { });
		}

		/// <summary>
		/// Schreibt die Daten des Umschlags für die Serialisierung.
		/// </summary>
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			if (info == null)
			{
				throw new ArgumentNullException(nameof(info));
			}

			info.AddValue("Sender", Sender);
			// Both lists are written as arrays, which the deserialization constructor reads back
			// as Recipient[].
			info.AddValue("Recipients", Recipients.ToArray());
			info.AddValue("Id", Id);
			info.AddValue("ReturnContentRequestType", ReturnContentRequestType);
			info.AddValue("DisabledRecipients", DisabledRecipients.ToArray());
		}

		#endregion

		/// <summary>
		/// Erzeugt einen neuen Envelope mit einem neuen Absender und kopierten Empfängern.
		/// </summary>
		public Envelope ChangeSender(EmailAddress newSender)
		{
			// Disabled recipients are not carried over, so the new envelope starts with an empty
			// blocked list and only the active recipients, each cloned.
			return new Envelope(newSender, Recipients.Select(recipient => recipient.Clone()))
			{
				// Id and ReturnContentRequestType are set afterwards because the public
				// constructor uses its defaults (null id, HeadersOnly) when they are omitted.
				Id = Id,
				ReturnContentRequestType = ReturnContentRequestType
			};
		}

		/// <summary>
		/// Erzeugt eine Kopie des Envelopes.
		/// </summary>
		internal Envelope Clone()
		{
			// As in ChangeSender, only the active recipients are copied; DisabledRecipients of the
			// copy is always empty.
			return new Envelope(Sender, Recipients.Select(recipient => recipient.Clone()))
			{
				Id = Id,
				ReturnContentRequestType = ReturnContentRequestType
			};
		}
	}
}
