using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Brarebex.Collections.Generic;

namespace Brarebex.EvdaDor.Net.Smtp
{
    /// <summary>
    /// A simple part consisting of several other mime parts.
    /// </summary>
    [Serializable]
    public sealed class MultipartMimePart : MultipartMimePartBase
    {
        /// <summary>
        /// With null children the part starts with an empty collection and no headers of its own;
        /// callers such as Create set the headers afterwards.
        /// </summary>
        internal MultipartMimePart(IEnumerable<MimePart> children = null) : base(children)
        {
        }

        internal MultipartMimePart(SmtpHeaderCollection headers, IEnumerable<MimePart> children = null) : base(headers, children)
        {
        }

        /// <summary>
        /// Gets the child at the specific <paramref name="index"/>.
        /// </summary>
        /// <param name="index">The index of the child.</param>
        /// <returns>The child at the given index.</returns>
        // ReSharper disable once ParameterHidesMember
        public MimePart this[int index] { get { return Children[index]; } }

        /// <summary>
        /// Adds the given <paramref name="item"/> to the collection of mime parts.
        /// </summary>
        /// <param name="item">The <see cref="MimePart"/> to add.</param>
        public void Add([NotNull] MimePart item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));

            // Mutating the children while SerializeAsync walks them would change the written
            // output halfway, so changes are refused during serialization.
            EnsureNotSerializing();

            Children.Add(item);
        }

        /// <summary>
        /// Adds an <see cref="Attachment"/> to this MultipartMimePart.
        /// </summary>
        /// <param name="item">The <see cref="Attachment"/> to add.</param>
        public async System.Threading.Tasks.Task AddAsync([NotNull] Attachment item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));

            EnsureNotSerializing();

            // The attachment is converted before it is added, so a failed conversion leaves the
            // collection unchanged.
            Children.Add(await item.ConvertToMimePart());
        }

        /// <summary>
        /// Removes the given <paramref name="item"/> from the list of mime parts.
        /// </summary>
        /// <param name="item">The <see cref="MimePart"/> to remove.</param>
        public void Remove([NotNull] MimePart item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));

            EnsureNotSerializing();

            Children.Remove(item);
        }

        /// <summary>
        /// Creates a new instance of <see cref="MultipartMimePart"/> containing the parts given in <paramref name="parts"/> and uses a randomly generated boundary.
        /// </summary>
        /// <param name="parts">The parts to include in the new <see cref="MultipartMimePart"/>.</param>
        /// <param name="mediaType">The media type to use. This must be a multipart type provided by the consumer of this method.</param>
        /// <returns>A new instance of <see cref="MultipartMimePart"/>.</returns>
        public static MultipartMimePart Create(IEnumerable<MimePart> parts, string mediaType)
        {
            // A fresh GUID makes it very unlikely that the boundary text also appears inside one
            // of the parts.
            return Create(parts, mediaType, $"EvdaDorBoundary_{Guid.NewGuid()}");
        }

        /// <summary>
        /// Creates a new instance of <see cref="MultipartMimePart"/> containing the parts given in <paramref name="parts"/>.
        /// </summary>
        /// <param name="parts">The parts to include in the new <see cref="MultipartMimePart"/>.</param>
        /// <param name="mediaType">The media type to use. This must be a multipart type provided by the consumer of this method.</param>
        /// <param name="boundary">The boundary string that should be used. Note that the message mustn't contain that string elsewhere, otherwise the resulting part will not be readable.</param>
        /// <returns>A new instance of <see cref="MultipartMimePart"/>.</returns>
        public static MultipartMimePart Create(IEnumerable<MimePart> parts, string mediaType, string boundary)
        {
            if (parts == null)
                throw new ArgumentNullException(nameof(parts));

            // An empty boundary is rejected along with null, because every part delimiter is built
            // from it.
            if (String.IsNullOrEmpty(boundary))
                throw new ArgumentNullException(nameof(boundary));

            if (String.IsNullOrEmpty(mediaType))
                throw new ArgumentNullException(nameof(mediaType));
            // The prefix check ignores case, so "Multipart/Mixed" is accepted as well.
            if (!mediaType.StartsWith("multipart/", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("The media type must be a multipart media type", nameof(mediaType));

            // The new part gets only the MIME-Version header and a Content-Type carrying the media
            // type and the boundary.
            return new MultipartMimePart(parts)
            {
                // ReSharper disable once ObjectCreationAsStatement
                Headers = new SmtpHeaderCollection(new SimpleSmtpHeader("MIME-Version", "1.0").AsEnumerable())
                {
                    ContentType = new ContentTypeSmtpHeader(mediaType, boundary: boundary)
                }
            };
        }

        /// <summary>
        /// Creates an instance of <see cref="MimePart"/> that is a decendant of this <see cref="MimePart"/> instance.
        /// </summary>
        /// <returns>A new instance of <see cref="MimePart"/>.</returns>
        protected override MimePart CreateInstanceForCloning()
        {
            // DeepClone fills in headers and children afterwards, so an empty instance is enough
            // here.
            return new MultipartMimePart(null);
        }
    }
}
