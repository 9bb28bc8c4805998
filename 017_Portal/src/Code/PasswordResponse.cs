/*
 * Carries a recipient, whether a password is available for it, and that password.
 */
namespace Portal.Code
{
    public sealed class PasswordResponse
    {
        public string Recipient
        {
            get; set;
        }

        public bool IsPasswordAvailable { get; set; }
        public string Password
        {
            get; set;
        }
    }
}
