using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace Brarebex.EvdaDor.UrlSafeguard
{
    // known issue: this could become an issue if we need to add foreign keys to this table. this is why it's now separated from the WhitelistEntity
    [Table("Setting", Schema = "UrlSafeguard")]
    public class UrlSafeguardSettings
    {
        /// <summary>
        /// Poor man's singleton; see https://entityframework-plus.net/singleton
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [IgnoreDataMember]
        public virtual int TenantId { get; set; }

        /// <summary>
        /// This flag is kept in its own table, separate from the whitelist entries.
        /// </summary>
        public virtual bool UseCuratedWhitelist { get; set; }
    }
}
