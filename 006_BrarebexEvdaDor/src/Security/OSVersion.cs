using System;

namespace Brarebex.EvdaDor.Security
{
    /// <summary>
    /// Version numbers as reported by Environment.OSVersion, used for comparisons such as "at least
    /// Windows Server 2012".
    /// </summary>
    internal static class OSVersion
    {
        /// <summary>
        /// Microsoft Windows Server 2012
        /// </summary>
        public static readonly Version Windows2012 = new Version(6, 2);

        /// <summary>
        /// Microsoft Windows Server 2012 R2
        /// </summary>
        public static readonly Version Windows2012R2 = new Version(6, 3);

        /// <summary>
        /// Microsoft Windows Server 2016
        /// </summary>
        public static readonly Version Windows2016 = new Version(10, 0);
    }
}
