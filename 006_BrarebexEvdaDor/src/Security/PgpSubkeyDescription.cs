namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// Describes one key of an OpenPGP key ring. (Smallest version the key stores need.)
	/// </summary>
	public sealed class PgpSubkeyDescription
	{
		public PgpSubkeyDescription(bool canSign, bool canEncrypt)
		{
			CanSign = canSign;
			CanEncrypt = canEncrypt;
		}

		public bool CanSign { get; }

		public bool CanEncrypt { get; }
	}
}
