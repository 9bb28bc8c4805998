using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Brarebex.EvdaDor.Security.Cryptography
{
	/// <summary>
	/// A key of an internal user (or "*@domain") with its active signing and encryption flags.
	/// </summary>
	[Table("UserKey", Schema = "KeyStore")]
	public class UserCryptographicKey : ICryptographicKey
	{
		[Key]
		[Column(Order = 0)]
		[StringLength(320)]
		public virtual string Address { get; set; }

		[Key]
		[Column(Order = 1)]
		[StringLength(128)]
		public virtual string Thumbprint { get; set; }

		public virtual KeyType KeyType { get; set; }

		public virtual bool IsActiveSigningKey { get; set; }

		public virtual bool IsActiveEncryptionKey { get; set; }
	}
}
