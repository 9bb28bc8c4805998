namespace Brarebex.EvdaDor.Licensing
{
    /// <summary>
    /// The key the product presents to the online services of the vendor.
    /// </summary>
    public class ApiKey
    {
        /// <param name="key">The key.</param>
        /// <param name="isDerivedFromLicense"><c>true</c> if the key is the encoded licence text, since the licence carries no key.</param>
        public ApiKey(string key, bool isDerivedFromLicense)
        {
            Key = key;
            IsDerivedFromLicense = isDerivedFromLicense;
        }

        public string Key { get; }

        public bool IsDerivedFromLicense { get; }
    }
}
