/*
 * Exposes a WebSite's name, SSL flag and id as properties whose values are copied once in the
 * constructor. Equality depends only on the name: the typed Equals, the object Equals, the hash
 * and both operators all reduce to comparing names.
 */
using System;

using Brarebex.EvdaDor.UI.ViewModels;

namespace Brarebex.EvdaDor.Setup.Portal.ViewModels
{
    public class IisWebSiteViewModel : MailGatewayViewModelBase, IEquatable<IisWebSiteViewModel>
    {
        private string _Name;
        private bool _IsSslEnabled;
        private long _Id;

        public IisWebSiteViewModel(WebSite site)
        {
            LoadFromModel(site);
        }

        public string Name { get { return _Name; } set { SetPropertyValue(() => Name, value, ref _Name); } }
        public long Id { get { return _Id; } set { SetPropertyValue(() => Id, value, ref _Id); } }
        public bool IsSslEnabled { get { return _IsSslEnabled; } set { SetPropertyValue(() => IsSslEnabled, value, ref _IsSslEnabled); } }

        /// <summary>
        /// Writes the backing fields directly, so SetPropertyValue is not invoked during
        /// construction.
        /// </summary>
        private void LoadFromModel(WebSite site)
        {
            _Name = site.Name;
            _IsSslEnabled = site.IsSslEnabled;
            _Id = site.Id;
        }

        public bool Equals(IisWebSiteViewModel other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Ordinal, case-sensitive comparison that ignores Id and IsSslEnabled; two null names
            // are equal.
            return string.Equals(_Name, other._Name);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires the exact runtime type, so a derived instance never equals a base one.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((IisWebSiteViewModel)obj);
        }

        public override int GetHashCode()
        {
            // A null name hashes to 0, consistent with two null names comparing equal.
            return _Name?.GetHashCode() ?? 0;
        }

        public static bool operator ==(IisWebSiteViewModel left, IisWebSiteViewModel right)
        {
            // object.Equals handles null on either side, then calls the overridden Equals(object).
            return Equals(left, right);
        }

        public static bool operator !=(IisWebSiteViewModel left, IisWebSiteViewModel right)
        {
            return !Equals(left, right);
        }
    }
}
