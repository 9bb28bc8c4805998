namespace Brarebex.EvdaDor.StorageManagement
{
	/// <summary>
	/// A file kept in the blob storage, for example a file associated to a mail on hold.
	/// </summary>
	public interface IBlobItem
	{
	}
}
