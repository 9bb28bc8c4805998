namespace Brarebex.Net
{
	/// <summary>
	/// Extension methods for <see cref="EmailAddress"/>.
	/// </summary>
	public static class EmailAddressExtension
	{
		/// <summary>
		/// Determines whether <paramref name="address"/> is <c>null</c> or has no text, such as <see cref="EmailAddress.Empty"/>.
		/// </summary>
		public static bool IsNullOrEmpty(this EmailAddress address)
		{
			return address == null || address.Address.Length == 0;
		}

		/// <summary>
		/// Determines whether <paramref name="address"/> has text.
		/// </summary>
		public static bool IsNotNullOrEmpty(this EmailAddress address)
		{
			return !address.IsNullOrEmpty();
		}

		/// <summary>
		/// Determines whether <paramref name="address"/> is <c>null</c> or has no address, such as <see cref="EmailAddressWithDisplayName.Empty"/>.
		/// </summary>
		public static bool IsNullOrEmpty(this EmailAddressWithDisplayName address)
		{
			return address == null || address.MailAddress.IsNullOrEmpty();
		}

		/// <summary>
		/// Determines whether <paramref name="address"/> has an address.
		/// </summary>
		public static bool IsNotNullOrEmpty(this EmailAddressWithDisplayName address)
		{
			return !address.IsNullOrEmpty();
		}
	}
}
