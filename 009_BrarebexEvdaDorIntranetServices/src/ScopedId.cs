namespace Brarebex.EvdaDor.IntranetServices
{
    /// <summary>
    /// Represents an identifier that was generated/used by a remote gateway role.
    /// </summary>
    /// <typeparam name="T">The actual type of the identifier.</typeparam>
    public class ScopedId<T>
    {
        /// <summary>
        /// The Id is meaningful only together with the gateway role that generated or used it, so
        /// two roles may share the same Id.
        /// </summary>
        public string GatewayRole { get; set; }

        public T Id { get; set; }
    }
}
