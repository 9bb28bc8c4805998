using System;
using System.ComponentModel;
using System.Configuration;

using JetBrains.Annotations;

namespace Portal.Code.Configuration
{
    /// <summary>
    /// Holds the invitation throttling settings.
    /// </summary>
    [UsedImplicitly]
    public sealed class InvitationConfigurationElement : ConfigurationElement
    {
        /// <summary>
        /// Gets or sets the duration between two invitations for one partner.
        /// If someone try to send a new invitation for a partner that has already
        /// received one in the given TimeSpan, the invitation will be rejected.
        /// </summary>
        [ConfigurationProperty("minimumDelayBetweenInvitations", DefaultValue = "06:00:00")]
        public TimeSpan MinimumDelayBetweenInvitations
        {
            // The default of "06:00:00" is six hours. Any value must be in a form that TimeSpan
            // can parse.
            get => (TimeSpan)this["minimumDelayBetweenInvitations"];
            set => this["minimumDelayBetweenInvitations"] = value;
        }
    }
}
