namespace Brarebex.EvdaDor.IntranetServices
{
    using System;
    using System.Configuration;

    using JetBrains.Annotations;

    using Brarebex.Configuration;

    /// <summary>
    /// A list of user profile extension in active directory configuration elements of the intranet role configuration.
    /// </summary>
    [ConfigurationCollection(typeof(GroupConfigurationElement), AddItemName = "group")]
    [UsedImplicitly]
    public sealed class GroupConfigurationElementCollection : ConfigurationElementCollection<GroupConfigurationElement, Guid>
    {
        #region Overrides

        /// <inheritdoc />
        protected override object GetElementKey([NotNull] GroupConfigurationElement element)
        {
            // Rejecting null here keeps a bad element from failing later with a less clear
            // NullReferenceException.
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            // Elements are keyed by GroupId, so a group id can identify only one entry in this
            // collection.
            return element.GroupId;
        }

        #endregion
    }
}
