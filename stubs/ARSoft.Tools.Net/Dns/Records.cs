// Replacement for the record classes of ARSoft.Tools.Net.Dns, made from DnsClient 1.8.0 records.
using System;

namespace ARSoft.Tools.Net.Dns
{
	/// <summary>
	/// Base of all DNS records; two records are equal when name, type, class and data are.
	/// </summary>
	public abstract class DnsRecordBase : IEquatable<DnsRecordBase>
	{
		protected DnsRecordBase(DomainName name, RecordType recordType, int timeToLive)
		{
			Name = name;
			RecordType = recordType;
			TimeToLive = timeToLive;
		}

		public DomainName Name { get; }

		public RecordType RecordType { get; }

		/// <summary>
		/// This stub fixes the class to INet, whereas in ARSoft.Tools.Net each record carries the
		/// class it was created or parsed with.
		/// </summary>
		public RecordClass RecordClass => RecordClass.INet;

		/// <summary>
		/// Seconds the record may be cached.
		/// </summary>
		public int TimeToLive { get; }

		/// <summary>
		/// The record data in presentation form.
		/// </summary>
		protected abstract string RecordDataToString();

		public bool Equals(DnsRecordBase other) => other != null && other.GetType() == GetType() && Name.Equals(other.Name) && RecordDataToString() == other.RecordDataToString();

		public override bool Equals(object obj) => Equals(obj as DnsRecordBase);

		public override int GetHashCode() => Name.GetHashCode() ^ RecordDataToString().GetHashCode();

		public override string ToString() => Name + " " + TimeToLive + " IN " + RecordType.ToString().ToUpperInvariant() + " " + RecordDataToString();
	}

	/// <summary>
	/// This stub has only five record classes; ARSoft.Tools.Net also has AaaaRecord, NsRecord and
	/// SoaRecord, among others.
	/// </summary>
	public class ARecord : DnsRecordBase
	{
		public ARecord(DomainName name, int timeToLive, System.Net.IPAddress address) : base(name, RecordType.A, timeToLive)
		{
			Address = address;
		}

		public System.Net.IPAddress Address { get; }

		protected override string RecordDataToString() => Address.ToString();
	}

	public class MxRecord : DnsRecordBase
	{
		public MxRecord(DomainName name, int timeToLive, ushort preference, DomainName exchangeDomainName) : base(name, RecordType.Mx, timeToLive)
		{
			Preference = preference;
			ExchangeDomainName = exchangeDomainName;
		}

		public ushort Preference { get; }

		public DomainName ExchangeDomainName { get; }

		protected override string RecordDataToString() => Preference + " " + ExchangeDomainName;
	}

	public class TxtRecord : DnsRecordBase
	{
		public TxtRecord(DomainName name, int timeToLive, string textData) : base(name, RecordType.Txt, timeToLive)
		{
			TextData = textData;
		}

		/// <summary>
		/// The character strings of the record joined together.
		/// </summary>
		public string TextData { get; }

		protected override string RecordDataToString() => "\"" + TextData + "\"";
	}

	public class CNameRecord : DnsRecordBase
	{
		public CNameRecord(DomainName name, int timeToLive, DomainName canonicalName) : base(name, RecordType.CName, timeToLive)
		{
			CanonicalName = canonicalName;
		}

		public DomainName CanonicalName { get; }

		protected override string RecordDataToString() => CanonicalName.ToString();
	}

	public class PtrRecord : DnsRecordBase
	{
		public PtrRecord(DomainName name, int timeToLive, DomainName pointerDomainName) : base(name, RecordType.Ptr, timeToLive)
		{
			PointerDomainName = pointerDomainName;
		}

		public DomainName PointerDomainName { get; }

		protected override string RecordDataToString() => PointerDomainName.ToString();
	}
}
