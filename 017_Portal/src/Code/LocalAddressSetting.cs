using JetBrains.Annotations;

namespace Portal.Code
{
    /// <summary>
    /// The content filter sets of one local mail address, as replicated from the gateway with the
    /// user it belongs to.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Schema.Table("LocalAddress", Schema = "Partner")]
    [UsedImplicitly]
    // ReSharper disable once ClassWithVirtualMembersNeverInherited.Global
    public class LocalAddressSetting
    {
        [System.ComponentModel.DataAnnotations.Key]
        public virtual string MailAddress { get; set; }

        public virtual string Username { get; set; }

        public virtual string InboundContentFilterSet { get; set; }

        public virtual string OutboundContentFilterSet { get; set; }
    }
}
