// Replacement for the enumerations of ARSoft.Tools.Net.Dns (values as on the wire).
namespace ARSoft.Tools.Net.Dns
{
	/// <summary>
	/// DNS record types.
	/// </summary>
	public enum RecordType : ushort
	{
		A = 1,
		Ns = 2,
		CName = 5,
		Soa = 6,
		Ptr = 12,
		Mx = 15,
		Txt = 16,
		Aaaa = 28,
	}

	/// <summary>
	/// DNS record classes.
	/// </summary>
	public enum RecordClass : ushort
	{
		INet = 1,
	}

	/// <summary>
	/// DNS response codes.
	/// </summary>
	public enum ReturnCode : ushort
	{
		NoError = 0,
		FormatError = 1,
		ServerFailure = 2,
		NxDomain = 3,
		NotImplemented = 4,
		Refused = 5,
	}

	/// <summary>
	/// Outcome of a DNSSEC validation.
	/// </summary>
	public enum DnsSecValidationResult
	{
		Indeterminate,
		Unsigned,
		Signed,
		Bogus,
	}
}
