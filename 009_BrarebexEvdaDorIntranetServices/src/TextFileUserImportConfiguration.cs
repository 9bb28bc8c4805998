/*
 * User import settings for a text file source, adding the file name and the inbound and outbound
 * content filter sets.
 */
using System;

using JetBrains.Annotations;

using Brarebex.EvdaDor.WebServices;

namespace Brarebex.EvdaDor.IntranetServices
{
    [Serializable]
    public class TextFileUserImportConfiguration : UserImportConfiguration
    {
        public string FileName { get; set; }

        public ContentFilterSetReference OutboundContentFilterSet { get; set; }

        public ContentFilterSetReference InboundContentFilterSet { get; set; }
    }
}
