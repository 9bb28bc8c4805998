using System.Collections.Generic;

using Brarebex.EvdaDor.MailRouting;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Class that contains settings for header matching.
    /// </summary>
    public class HeaderMatches
    {
        /// <summary>
        /// <para type="description">How the header matches should be compared.</para>
        /// </summary>
        public HeaderMatchComparisonMode Comparison { get; set; }

        /// <summary>
        /// <para type="description">List of header matches.</para>
        /// </summary>
        public IList<HeaderMatch> Matches { get; set; }
    }
}
