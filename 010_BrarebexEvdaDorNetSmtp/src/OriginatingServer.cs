namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// Specifies the type of server a mail originates from.
	/// </summary>
	public enum OriginatingServer
	{
		/// <summary>
		/// Invalid for queries.
		/// </summary>
		None,

		/// <summary>
		/// The mail is from a server that is allowed to relay.
		/// </summary>
		AllowedRelayServer,

		/// <summary>
		/// The mail is from an external server.
		/// </summary>
		External
	}
}
