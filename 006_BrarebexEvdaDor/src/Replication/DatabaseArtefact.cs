using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Brarebex.EvdaDor.Replication
{
    /// <summary>
    /// A replication artefact in it's database form, used to store and retrieve incoming artefacts, or distribute them to clients.
    /// </summary>
    [Table("Artefact", Schema = "DataReplication")]
    public class DatabaseArtefact
    {
        /// <summary>
        /// The priority of the artifact
        /// </summary>
        [Key]
        [Column(Order = 1)]
        public virtual ReplicationPriority Priority { get; set; }

        /// <summary>
        /// The database timestamp identifiying the artifact.
        /// </summary>
        [Key]
        [Column(Order = 2)]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public virtual byte[] RowVersion { get; set; }

        /// <summary>
        /// The creation date of the artifact.
        /// </summary>
        public virtual DateTime Created { get; set; }

        /// <summary>
        /// The data of this artifact, in serialized form.
        /// </summary>
        public virtual byte[] Data { get; set; }
    }
}
