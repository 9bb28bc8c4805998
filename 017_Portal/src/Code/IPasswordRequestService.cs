/*
 * Contract for password handling keyed by email address: parsing registration info from a string,
 * registering users, changing and resetting passwords, starting and checking pending resets, each
 * reporting success as a bool, plus trace-based initialization.
 */
using InfiniTec.Diagnostics;

using Brarebex.Net;
using Brarebex.EvdaDor.WebPortal;

namespace Portal.Code
{
    public interface IPasswordRequestService
    {
        bool TryExtractRegistrationInfo(string value, out RegistrationInfo registrationInfo);
        bool TryRegisterUser(EmailAddress address, string password);
        void Initialize(Trace trace);
        bool TryChangePassword(EmailAddress address, string oldPassword, string newPassword);
        bool TryResetPassword(EmailAddress address, string newPassword);
        bool TryInitiatePasswordReset(EmailAddress address);
        bool IsPasswordResetPending(EmailAddress address);
    }
}
