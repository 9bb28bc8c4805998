using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Brarebex.EvdaDor.Security.Cryptography
{
	/// <summary>
	/// A public key of a partner address (or "*@domain").
	/// </summary>
	[Table("Key", Schema = "Partner")]
	public class PartnerCryptographicKey : ICryptographicKey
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
	}
}
