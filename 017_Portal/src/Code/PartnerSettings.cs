using System.Collections.Generic;

using Brarebex.EvdaDor.MailValidation;

namespace Portal.Code
{
    /// <summary>
    /// What the Outlook add-in gets for an address outside the owned domains: the content filter set
    /// that applies to it and the actions the set's entries name.
    /// </summary>
    public class PartnerSettings
    {
        public ContentFilterSet ContentFilterSet { get; set; }

        public IList<SmtpContentFilterAction> SmtpContentFilterActions { get; set; }

        public IList<WebPortalContentFilterAction> WebPortalContentFilterActions { get; set; }
    }
}
