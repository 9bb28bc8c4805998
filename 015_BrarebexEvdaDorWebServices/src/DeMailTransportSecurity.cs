namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Enforces transport security for De-Mail transport.
    /// </summary>
    public class DeMailTransportSecurity : TransportSecurity
    {
    }
}
