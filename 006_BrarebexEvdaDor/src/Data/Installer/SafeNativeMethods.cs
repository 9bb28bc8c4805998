using System.Runtime.InteropServices;
using System.Text;

namespace Brarebex.EvdaDor.Data.Installer
{
    /// <summary>
    /// Windows functions of secur32.dll. Windows only: under Mono on Linux a call throws
    /// <see cref="System.DllNotFoundException"/>.
    /// </summary>
    internal static class SafeNativeMethods
    {
        /// <summary>
        /// Gets the name of the local computer in the domain in the given format. On a too small
        /// buffer it returns <see langword="false"/>, sets ERROR_MORE_DATA and puts the needed
        /// length into <paramref name="size"/>.
        /// </summary>
        [DllImport("secur32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetComputerObjectName(ExtendedNameFormat nameFormat, StringBuilder name, ref uint size);
    }
}
