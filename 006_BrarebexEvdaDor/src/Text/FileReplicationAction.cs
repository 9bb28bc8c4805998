namespace Brarebex.EvdaDor.Text
{
	/// <summary>
	/// What a replicated template file asks the receiving role to do with its copy.
	/// </summary>
	public enum FileReplicationAction
	{
		/// <summary>
		/// Write the content to the file, replacing it.
		/// </summary>
		Write,

		/// <summary>
		/// Delete the file.
		/// </summary>
		Remove
	}
}
