namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// How far imported certificates and keys are trusted, which decides the store they go to.
	/// </summary>
	public enum KeyImportTrust
	{
		/// <summary>
		/// Imported by an administrator: goes to the trusted stores unchecked.
		/// </summary>
		Trusted = 0,

		/// <summary>
		/// Goes to the quarantine store until it is approved.
		/// </summary>
		Quarantined = 1,

		/// <summary>
		/// Found on the internet: goes to the trusted stores when no trusted store has it yet.
		/// </summary>
		Internet = 2
	}
}
