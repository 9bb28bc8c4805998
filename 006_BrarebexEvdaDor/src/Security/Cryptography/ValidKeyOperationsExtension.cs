namespace Brarebex.EvdaDor.Security.Cryptography
{
	public static class ValidKeyOperationsExtension
	{
		/// <summary>
		/// Tells whether a key with these operations can serve the operation: for
		/// <see cref="KeyOperation.EncryptAndSign" /> one of the two suffices.
		/// </summary>
		public static bool IsValidFor(this ValidKeyOperations operations, KeyOperation keyOperation)
		{
			return (operations & (ValidKeyOperations)keyOperation) != ValidKeyOperations.None;
		}
	}
}
