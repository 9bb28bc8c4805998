/*
 * Declares a public store type with only an empty constructor.
 */
namespace Brarebex.EvdaDor.Security.Cryptography
{
    public class IntermediateCertificateStore
    {
        public IntermediateCertificateStore()
        { 

        }
    }
}
