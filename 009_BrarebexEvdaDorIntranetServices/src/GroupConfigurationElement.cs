/*
 * Binds one group's entry in the configuration file to typed properties: the group id, DeMail
 * permissions, inbound and outbound content filter sets, the DeMail address rewriting and auto
 * enrollment child elements, and the VIP flag. Reading is lenient in two ways.
 * OnDeserializeUnrecognizedAttribute accepts two further attribute names and routes them to
 * existing properties, and after loading, PostDeserialize fills a missing filter set with a
 * built-in reference.
 */
using System.ComponentModel;
using System.Configuration;

using JetBrains.Annotations;

using Brarebex.Net;
using Brarebex.EvdaDor.Legal;
using Brarebex.EvdaDor.WebServices;

namespace Brarebex.EvdaDor.IntranetServices
{
    /// <summary>
    ///     Represents the configuration of a group.
    /// </summary>
    public sealed class GroupConfigurationElement : ConfigurationElement
    {
        #region Properties
        /// <summary>
        ///		Gets or sets the guid of the group.
        /// </summary>
        /// <value>The group id.</value>
        [ConfigurationProperty("groupId")]
        public string GroupId
        {
            get => (string)this["groupId"];

            set => this["groupId"] = value;
        }

        [ConfigurationProperty("deMailPermissions")]
        public DeMailPermissions DeMailPermissions
        {
            get => (DeMailPermissions)base["deMailPermissions"];
            set => base["deMailPermissions"] = value;
        }

        [ConfigurationProperty("outboundContentFilterSet", DefaultValue = null)]
        [TypeConverter(typeof(ContentFilterSetReferenceConverter))]
        public ContentFilterSetReference OutboundContentFilterSet
        {
            // When nothing is stored, every read builds a new built-in reference and writes
            // nothing back to the element, so two reads give two different instances.
            get
            {
                ContentFilterSetReference result = (ContentFilterSetReference)base["outboundContentFilterSet"];
                if (result == null)
                {
                    result = new ContentFilterSetReference();
                    result.Type = ContentFilterSetType.BuildIn;
                }

                return result;
            }
            set => base["outboundContentFilterSet"] = value;
        }

        [ConfigurationProperty("inboundContentFilterSet", DefaultValue = null)]
        [TypeConverter(typeof(ContentFilterSetReferenceConverter))]
        public ContentFilterSetReference InboundContentFilterSet
        {
            // This getter has no fallback, so it returns null before PostDeserialize has run or
            // after null is assigned.
            get => (ContentFilterSetReference)base["inboundContentFilterSet"];

            set => base["inboundContentFilterSet"] = value;
        }

		/// <summary>
		/// Read-only, so callers change settings on the returned child element rather than
		/// replacing it.
		/// </summary>
		[ConfigurationProperty("deMailAddressRewriting")]
        public DeMailAddressRewritingConfigurationElement DeMailAddressRewriting => (DeMailAddressRewritingConfigurationElement)base["deMailAddressRewriting"];

        [ConfigurationProperty("autoEnrollment")]
        public GroupAutoEnrollmentConfigurationElement AutoEnrollment => (GroupAutoEnrollmentConfigurationElement)base["autoEnrollment"];

        [ConfigurationProperty("isVipUser")]
        public bool IsVipUser
        {
            get => (bool)this["isVipUser"];

            set => this["isVipUser"] = value;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Runs once the element's attributes are read, so the base step goes first and the
        /// defaults are then applied on top of what was loaded.
        /// </summary>
        protected override void PostDeserialize()
        {
            base.PostDeserialize();

            // An absent inboundContentFilterSet attribute ends up as a built-in reference, so
            // InboundContentFilterSet is not null after loading.
            if (InboundContentFilterSet == null)
            {
                InboundContentFilterSet = new ContentFilterSetReference {Type = ContentFilterSetType.BuildIn};
            }

            if (OutboundContentFilterSet == null)
            {
                OutboundContentFilterSet = new ContentFilterSetReference {Type = ContentFilterSetType.BuildIn};
            }
        }

        /// <summary>
        ///		Called when an unknown attribute is found while deserializing the configuration element.
        /// </summary>
        /// <remarks>
        ///     This method handles the <c>objectGuid</c> attribute.
        /// </remarks>
        /// <param name="name"> Name of the attribute.</param>
        /// <param name="value"> Value of the attribute.</param>
        /// <returns>
        ///     <c>true/True</c> if the attribute should be ignored; otherwise, <c>false/False</c>.
        /// </returns>
        protected override bool OnDeserializeUnrecognizedAttribute([NotNull]string name, string value)
        {
            // The objectGuid attribute is taken as the group id; returning true marks the
            // attribute as handled.
            if (name == "objectGuid")
            {
                GroupId = value;
                return true;
            }

            // A contentFilterSet attribute is converted through ContentFilterSetReference's
            // explicit string conversion and stored as the outbound set, not the inbound one.
            if (name == "contentFilterSet")
            {
                OutboundContentFilterSet = (ContentFilterSetReference)value;
                return true;
            }

            // Any other name goes to the base class, which reports it as unrecognized, and the
            // configuration system then rejects the element.
            return base.OnDeserializeUnrecognizedAttribute(name, value);
        }

        #endregion
    }
}
