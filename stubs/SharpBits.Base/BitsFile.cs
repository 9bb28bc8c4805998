// Stand-in for SharpBits.Base (BITS COM wrapper): a file of a job and its progress.
namespace SharpBits.Base
{
	/// <summary>
	/// A file of a job: where it comes from, where it goes, and how far it got.
	/// </summary>
	public class BitsFile
	{
		internal BitsFile(string remoteName, string localName)
		{
			RemoteName = remoteName;
			LocalName = localName;
			Progress = new FileProgress();
		}

		public string RemoteName { get; }

		public string LocalName { get; }

		public FileProgress Progress { get; }
	}

	/// <summary>
	/// Bytes transferred of a file; BytesTotal is ulong.MaxValue while the size is unknown, as BITS reports it.
	/// </summary>
	public class FileProgress
	{
		public ulong BytesTotal { get; internal set; } = ulong.MaxValue;

		public ulong BytesTransferred { get; internal set; }

		public bool Completed { get; internal set; }
	}
}
