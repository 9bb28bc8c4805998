namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    using Microsoft.Rest;
    using Newtonsoft.Json;

    /// <summary>
    /// Represents an image.
    /// </summary>
    public class DisclaimerImage
    {
        /// <summary>
        /// Initializes a new instance of the DisclaimerImage class.
        /// </summary>
        public DisclaimerImage()
        {
        }

        /// <summary>
        /// Initializes a new instance of the DisclaimerImage class.
        /// </summary>
        /// <param name="link">This links to the actual image in the
        /// data store.</param>
        /// <param name="id">This is a unique ID an order for this
        /// image.</param>
        /// <param name="name">This is the name or display name of the
        /// image.</param>
        /// <param name="width">The width of the image in
        /// pixels.</param>
        /// <param name="height">The height of the image in
        /// pixels.</param>
        /// <param name="format">Defines the image format.</param>
        /// <param name="created">When this image was created.</param>
        public DisclaimerImage(string link = null, int? id = default(int?), string name = null, int? width = default(int?), int? height = default(int?), DisclaimerImageFormat? format = default(DisclaimerImageFormat?), System.DateTime? created = default(System.DateTime?))
        {
            // All fields are optional so that a partial image record from the service can still be
            // built.
            Link = link;
            // Id and Created are nullable because a new image has neither until the service
            // assigns them.
            Id = id;
            Name = name;
            // Width and height are in pixels. They are null when the service did not report them.
            Width = width;
            Height = height;
            // Null means no format was given, as opposed to the explicit Unknown value.
            Format = format;
            Created = created;
        }

        /// <summary>
        /// Gets or sets this links to the actual image in the data store.
        /// </summary>
        [JsonProperty(PropertyName = "link")]
        public string Link { get; set; }

        /// <summary>
        /// Gets or sets this is a unique ID an order for this image.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public int? Id { get; set; }

        /// <summary>
        /// Gets or sets this is the name or display name of the image.
        /// </summary>
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the width of the image in pixels.
        /// </summary>
        [JsonProperty(PropertyName = "width")]
        public int? Width { get; set; }

        /// <summary>
        /// Gets or sets the height of the image in pixels.
        /// </summary>
        [JsonProperty(PropertyName = "height")]
        public int? Height { get; set; }

        /// <summary>
        /// Gets or sets defines the image format. Possible values
        /// include: 'Unknown', 'BMP', 'GIFF', 'PNG', 'JPEG'
        /// </summary>
        [JsonProperty(PropertyName = "format")]
        public DisclaimerImageFormat? Format { get; set; }

        /// <summary>
        /// Gets or sets when this image was created.
        /// </summary>
        [JsonProperty(PropertyName = "created")]
        public System.DateTime? Created { get; set; }

    }
}
