using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace Brarebex.EvdaDor.UrlSafeguard
{
	/// <summary>
	/// Represents a whitelist entry
	/// </summary>
	[Table("Whitelist", Schema = "UrlSafeguard")]
	public class WhitelistEntity
	{
		/// <summary>
		/// Gets or sets the tenant ID
		/// </summary>
		[Key]
		[Column(Order = 1)]
		[IgnoreDataMember]
		public virtual int TenantId { get; set; }

		/// <summary>
		/// Gets or sets the domain of this whitelist entry
		/// </summary>
		[Key]
		[Column(Order = 2, TypeName = "varchar")]
		[Required]
		[MaxLength(255)]
		public virtual string Domain { get; set; }
	}
}
