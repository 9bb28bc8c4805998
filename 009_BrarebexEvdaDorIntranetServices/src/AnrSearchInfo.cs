namespace Brarebex.EvdaDor.IntranetServices
{
    using System;

    using JetBrains.Annotations;

    /// <summary>
    /// Defines the search parameters for an ANR search in the address selector.
    /// </summary>
    [Serializable]
    [UsedImplicitly]
    public sealed class AnrSearchInfo
    {
        /// <summary>
        /// Initializes an instance of the <see cref="AnrSearchInfo"/> class.
        /// </summary>
        /// <param name="groupName">The group id to search in.</param>
        /// <param name="connection">The connection string to use to connect to the directory.</param>
        /// <param name="pageIndex">The result page index.</param>
        /// <param name="pageSize">The result page size.</param>
        public AnrSearchInfo(string groupName, UserImportConfiguration connection, int pageIndex, int pageSize)
        {
            // Arguments are stored without checks, so null values and any page numbers pass
            // through as given. PageIndex is 1-based: page 3 with a size of 20 covers results 41
            // to 60.
            GroupName = groupName;
            Connection = connection;
            PageIndex = pageIndex;
            PageSize = pageSize;
        }

        /// <summary>
        /// Gets the name of tghe group to search in.
        /// </summary>
        public string GroupName { get; private set; }

        /// <summary>
        /// Gets the connection for the directory.
        /// If the <see cref="UserImportConfiguration.StoreId"/> is <see cref="DatabaseUserImportConfiguration.DatabaseStore"/>,
        /// it's possible to query the users address selector. Otherwise a directory has been configured and this one is beeing used.
        /// </summary>
        public UserImportConfiguration Connection { get; private set; }

        /// <summary>
        /// Gets the page index. Index starts at 1 for the first page.
        /// </summary>
        public int PageIndex { get; private set; }

        /// <summary>
        /// Gets the maximum number of search results per page.
        /// </summary>
        public int PageSize { get; private set; }
    }
}
