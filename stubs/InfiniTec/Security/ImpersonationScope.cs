// Stand-in for the InfiniTec library's Windows logon and impersonation (InfiniTec.Security).
// Windows logon (LogonUser) is a host that cannot run here: every logon is refused with the
// error Windows gives for an unknown user name or a bad password.
using System;
using System.ComponentModel;
using System.Security;
using System.Security.Principal;

namespace InfiniTec.Security
{
    public enum LogonType
    {
        Interactive = 2,
        NetworkCredentials = 3,
        NewCredentials = 9
    }

    internal static class Logon
    {
        private const int ErrorLogonFailure = 1326;

        internal static Exception Refuse(string userName) =>
            new InvalidCredentialException(ErrorLogonFailure, $"The logon of '{userName}' failed: Windows logon is not available on this host.");
    }

    /// <summary>
    /// The logon was refused for the user name and password given.
    /// </summary>
    public class InvalidCredentialException : Win32Exception
    {
        public InvalidCredentialException(int error, string message) : base(error, message) { }
    }

    public sealed class ImpersonationScope : IDisposable
    {
        public ImpersonationScope(string userName, string password, LogonType logonType)
        {
            throw Logon.Refuse(userName);
        }

        public ImpersonationScope(string userName, SecureString password, LogonType logonType, bool loadUserProfile)
        {
            throw Logon.Refuse(userName);
        }

        public void Dispose() { }
    }

    public sealed class CredentialEntry : IDisposable
    {
        public CredentialEntry(string userName, SecureString password, LogonType logonType)
        {
            throw Logon.Refuse(userName);
        }

        public WindowsIdentity Identity => null;

        public void Dispose() { }
    }
}
