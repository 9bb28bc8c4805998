/*
 * Declares the P/Invoke surface of httpapi.dll used to add and remove HTTP.sys URL reservations
 * and SSL or SNI certificate bindings. HttpInitialize with HttpInitializeConfig opens the
 * configuration session. The Set and Delete overloads then write or remove one record, whose
 * struct must match the chosen HttpServiceConfigId. HttpTerminate, called with the same flags,
 * closes the session. Each call returns a Win32 error code, and zero means success.
 */
using System;
using System.Runtime.InteropServices;

namespace Brarebex.EvdaDor.Configuration.Deployment
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct SockaddrStorage
    {
        /// <summary>
        /// Sequential layout puts the port at offset 2 and aligns __ss_align to offset 8. The
        /// fields take 2, 2 and 2 bytes, then 2 bytes of padding, then 8 and 112, which makes a
        /// 128-byte block that sockaddr_in or sockaddr_in6 data can overlay.
        /// </summary>
        public short ss_family;
        public ushort ss_port;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] __ss_pad1;

        public Int64 __ss_align;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 112)]
        public byte[] __ss_pad2;
    }

    internal static class NativeMethods
    {
        #region httpcfg

        public const int HttpInitializeConfig = 0x00000002;

        /// <summary>
        /// Members take ordinals from 0 upward and must stay in this order, because the native call
        /// reads configId as that number; inserting a member would retarget every later one.
        /// </summary>
        public enum HttpServiceConfigId
        {
            HttpServiceConfigIPListenList,
            HttpServiceConfigSSLCertInfo,
            HttpServiceConfigUrlAclInfo,
            HttpServiceConfigTimeout,
            HttpServiceConfigCache,
            HttpServiceConfigSslSniCertInfo,
            HttpServiceConfigMax
        }
        /// <summary>
        /// These overloads share one entry point and differ only in the struct passed by reference.
        /// configInfoLength should be the marshalled size of that struct, for example
        /// Marshal.SizeOf of the Set type.
        /// </summary>
        [DllImport("httpapi.dll", EntryPoint = "HttpSetServiceConfiguration", ExactSpelling = true)]
        public static extern int HttpSetServiceConfiguration(
            IntPtr mustBeZero,
            HttpServiceConfigId configId,
            [In] ref HttpServiceConfigUrlaclSet configInfo,
            int configInfoLength,
            IntPtr mustBeZero2
        );

        [DllImport("httpapi.dll", EntryPoint = "HttpSetServiceConfiguration", ExactSpelling = true)]
        public static extern int HttpSetServiceConfiguration(
            IntPtr mustBeZero,
            HttpServiceConfigId configId,
            [In] ref HttpServiceConfigSslSet configInfo,
            int configInfoLength,
            IntPtr mustBeZero2
        );

        [DllImport("httpapi.dll", EntryPoint = "HttpSetServiceConfiguration", ExactSpelling = true)]
        public static extern int HttpSetServiceConfiguration(
            IntPtr mustBeZero,
            HttpServiceConfigId configId,
            [In] ref HttpServiceConfigSslSniSet configInfo,
            int configInfoLength,
            IntPtr mustBeZero2
        );

        [DllImport("httpapi.dll", EntryPoint = "HttpDeleteServiceConfiguration", ExactSpelling = true)]
        public static extern int HttpDeleteServiceConfiguration(
            IntPtr mustBeZero,
            HttpServiceConfigId configId,
            [In] ref HttpServiceConfigUrlaclSet configInfo,
            int configInfoLength,
            IntPtr mustBeZero2);

        [DllImport("httpapi.dll", EntryPoint = "HttpDeleteServiceConfiguration", ExactSpelling = true)]
        public static extern int HttpDeleteServiceConfiguration(
            IntPtr mustBeZero,
            HttpServiceConfigId configId,
            [In] ref HttpServiceConfigSslSniSet configInfo,
            int configInfoLength,
            IntPtr mustBeZero2);

        [DllImport("httpapi.dll", EntryPoint = "HttpDeleteServiceConfiguration", ExactSpelling = true)]
        public static extern int HttpDeleteServiceConfiguration(
            IntPtr mustBeZero,
            HttpServiceConfigId configId,
            [In] ref HttpServiceConfigSslSet configInfo,
            int configInfoLength,
            IntPtr mustBeZero2);

        #endregion httpcfg

        #region httpsys

        /// <summary>
        /// HttpapiVersion is passed by value, matching the native signature, which takes the
        /// version struct directly rather than through a pointer.
        /// </summary>
        [DllImport("httpapi.dll", EntryPoint = "HttpInitialize")]
        public static extern int HttpInitialize(HttpapiVersion version, int flags, IntPtr mustBeZero);

        [DllImport("httpapi.dll", EntryPoint = "HttpTerminate")]
        public static extern int HttpTerminate(
            int flags,
            IntPtr mustBeZero);

        #endregion httpsys
    }
}
