using System.Collections.Generic;
using System.Linq;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Matches a Telekom de-Mail profile to an email pattern.
    /// </summary>
    public sealed class ProfileToMailPatternMatch
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProfileToMailPatternMatch" /> class.
        /// </summary>
        /// <param name="connectionName">The name of the connections.</param>
        /// <param name="profileName">The profile name.</param>
        /// <param name="matches">The patterns matched against the <paramref name="profileName" />.</param>
        public ProfileToMailPatternMatch(string connectionName, string profileName, IEnumerable<string> matches)
        {
            // Name and profile are stored as given, without checks.
            ConnectionName = connectionName;
            ProfileName = profileName;
            // Copied into an array snapshot; a null matches throws here. The parameterless
            // constructor leaves Matches null instead.
            Matches = matches.ToArray();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProfileToMailPatternMatch" /> class.
        /// </summary>
        public ProfileToMailPatternMatch()
        {
        }

        /// <summary>
        /// Gets a list of patterns that matches the <see cref="ProfileName" />.
        /// </summary>
        public IList<string> Matches { get; set; }

        /// <summary>
        /// Gets the name of the profile.
        /// </summary>
        public string ProfileName { get; set; }

        /// <summary>
        /// Gets the name of the connection.
        /// </summary>
        public string ConnectionName { get; set; }
    }
}
