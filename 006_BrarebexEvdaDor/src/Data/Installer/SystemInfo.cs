/*
 * Returns this computer's directory object name in the requested format through the native
 * GetComputerObjectName call. If the first call reports that the buffer is too small, it retries
 * once with a buffer of the size that call returned.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace Brarebex.EvdaDor.Data.Installer
{
    /// <summary>
    /// Provides system information.
    /// </summary>
    internal static class SystemInfo
    {
        private const int MaxLenUserName = 256;

        private const int ERROR_MORE_DATA = 234;

        public static string GetComputerObjectName(ExtendedNameFormat format)
        {
            StringBuilder builder = new StringBuilder(MaxLenUserName);
            // Passed by reference: on input the buffer size, on failure with ERROR_MORE_DATA the
            // size the name needs.
            uint capacity = (uint)builder.Capacity;

            if (!SafeNativeMethods.GetComputerObjectName(format, builder, ref capacity))
            {
                int win32ErrorCode = Marshal.GetLastWin32Error();

                if (win32ErrorCode != ERROR_MORE_DATA)
                {
                    throw new Win32Exception(win32ErrorCode);
                }

                // Sized from the capacity the failed call reported, plus one character of room for
                // the terminator. Any error on this second call is thrown.
                builder = new StringBuilder((int)capacity + 1);
                if (!SafeNativeMethods.GetComputerObjectName(format, builder, ref capacity))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
            }

            return builder.ToString();
        }
    }
}
