/*
 * Entity Framework entity for the "Certificate" table in the "CertificateStore" schema. Each row
 * holds one serialized certificate, its key type and whether it has a private key.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Brarebex.EvdaDor.Data;
using Brarebex.EvdaDor.Infrastructure.Database;

namespace Brarebex.EvdaDor.Security
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Sonar Analysis", "", Justification = "")]
    [Table("Certificate", Schema = "CertificateStore")]
    [JetBrains.Annotations.UsedImplicitly]
    public class Certificate
    {
        /// <summary>
        /// The primary key is composite: StoreId (order 0) and then Thumbprint. The same thumbprint
        /// can therefore appear once in each store.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        public virtual CertificateStoreId StoreId { get; set; }
        [Key]
        [Column(Order = 1)]
        public virtual string Thumbprint { get; set; }

        public virtual byte[] SerializedCertificate { get; set; }

        public virtual bool? HasPrivateKey { get; set; }
        public virtual KeyType KeyType { get; set; }
    }
}
