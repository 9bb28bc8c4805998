/*
 * Describes an add-in module by configuration type name, id, a lazily supplied title and mail
 * directions. Equality and hashing rest only on the configuration type's assembly-qualified name,
 * so instances act as keys for that type.
 */
using System;
using Brarebex.EvdaDor.MessageTracking;

namespace Brarebex.EvdaDor.WebServices.Addins
{
    public sealed class AddinModuleDescription : IEquatable<AddinModuleDescription>
    {
        /// <summary>
        /// Sole identity key; two descriptions whose names are both null compare equal and hash to
        /// 0.
        /// </summary>
        public string ConfigurationTypeAssemblyQualifiedName { get; set; }
        public string Id { get; set; }
        public string Title
        {
            get
            {
                // Reading the delegate into a local once means a concurrent reset to null between
                // the check and the call cannot throw NullReferenceException.
                var titleProvider = TitleProvider;
                if (titleProvider == null)
                {
                    throw new InvalidOperationException("TitleProvider is null.");
                }

                return titleProvider();
            }
        }

        public Func<string> TitleProvider { get; set; }
        public MailDirections MailDirections { get; set; }

        public bool Equals(AddinModuleDescription obj)
        {
            if (ReferenceEquals(obj, null))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Id, title and MailDirections are ignored, so different ids with the same type name
            // are equal.
            return Equals(obj.ConfigurationTypeAssemblyQualifiedName, ConfigurationTypeAssemblyQualifiedName);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != typeof(AddinModuleDescription))
            {
                return false;
            }

            return Equals((AddinModuleDescription)obj);
        }

        public override int GetHashCode()
        {
            return ConfigurationTypeAssemblyQualifiedName?.GetHashCode() ?? 0;
        }

        public static bool operator ==(AddinModuleDescription left, AddinModuleDescription right)
        {
            // Static object.Equals handles null on either side first, so null == null is true.
            return Equals(left, right);
        }

        public static bool operator !=(AddinModuleDescription left, AddinModuleDescription right)
        {
            return !Equals(left, right);
        }
    }
}
