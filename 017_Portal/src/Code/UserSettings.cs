using System.Collections.Generic;

namespace Portal.Code
{
    /// <summary>
    /// What the Outlook add-in gets for a local address: the partner settings plus the owned
    /// domains and the portal's theme.
    /// </summary>
    public class UserSettings : PartnerSettings
    {
        public ISet<string> OwnedDomains { get; set; }

        public ThemeConfiguration Theme { get; set; }
    }
}
