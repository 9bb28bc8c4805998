namespace Brarebex.EvdaDor.Setup.Portal.ViewModels
{
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Disables the WOW64 file system redirection for the current thread while this scope is alive.
    /// The previous redirection state is restored when the scope is disposed.
    /// </summary>
    public class DisableFolderRedirectionScope : IDisposable
    {
        /// <summary>
        /// Filled by Wow64DisableWow64FsRedirection and handed back unchanged to the revert call;
        /// it is only meaningful on the thread that created the scope.
        /// </summary>
        private readonly IntPtr _OldState;

        public DisableFolderRedirectionScope()
        {
            // Redirection is per thread, so the scope must be disposed on the same thread; failure
            // surfaces the last Win32 error as an exception.
            if (!Wow64DisableWow64FsRedirection(ref _OldState))
            {
                throw new Win32Exception();
            }
        }

        public void Dispose()
        {
            if (!Wow64RevertWow64FsRedirection(_OldState))
            {
                throw new Win32Exception();
            }
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool Wow64DisableWow64FsRedirection(ref IntPtr ptr);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool Wow64RevertWow64FsRedirection(IntPtr ptr);
    }
}
