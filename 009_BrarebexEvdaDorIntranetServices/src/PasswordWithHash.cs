/*
 * Holds a password string and a hash string; nothing here links or checks them.
 */
namespace Brarebex.EvdaDor.IntranetServices
{
    public class PasswordWithHash
    {
        public string Password { get; set; }

        public string Hash { get; set; }
    }
}
