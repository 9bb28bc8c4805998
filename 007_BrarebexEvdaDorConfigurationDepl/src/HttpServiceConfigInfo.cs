/*
 * Declares managed mirrors of the HTTP Server API configuration records for SSL certificate
 * bindings, SNI bindings and URL reservations. Sequential layout lets the marshaller copy each one
 * field for field into the native structure that the NativeMethods calls receive. Each Set struct
 * pairs a key, which names what is bound, with a param, which holds what it is bound to, and the
 * whole Set is passed by reference together with its size. Field order and widths are the
 * contract, so reordering or resizing any field shifts every later offset.
 */
using System;
using System.Runtime.InteropServices;

namespace Brarebex.EvdaDor.Configuration.Deployment
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct HttpServiceConfigSslParam
    {
        /// <summary>
        /// Byte count of the buffer at pSslHash. The two must describe the same memory, which the
        /// caller allocates and keeps alive for the whole native call.
        /// </summary>
        public uint SslHashLength;
        public IntPtr pSslHash;
        public Guid AppId;
        [MarshalAs(UnmanagedType.LPWStr)] public string pSslCertStoreName;
        public HttpServiceConfigSslClientCertCheck DefaultCertCheckMode;
        public uint DefaultRevocationFreshnessTime;
        public uint DefaultRevocationUrlRetrievalTimeout;
        [MarshalAs(UnmanagedType.LPWStr)] public string pDefaultSslCtlIdentifier;
        [MarshalAs(UnmanagedType.LPWStr)] public string pDefaultSslCtlStoreName;
        public HttpServiceConfigSslFlag DefaultFlags;
    }
    /// <summary>
    /// This struct is internal, like the other URL reservation structs, so URL reservation records
    /// can only be built inside this assembly.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    struct HttpServiceConfigUrlaclKey
    {
        [MarshalAs(UnmanagedType.LPWStr)] public string UrlPrefix;
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    struct HttpServiceConfigUrlaclParam
    {
        /// <summary>
        /// Security descriptor in SDDL text form that controls which accounts may register the
        /// UrlPrefix in the key.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)] public string Sddl;
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    struct HttpServiceConfigUrlaclSet
    {
        public HttpServiceConfigUrlaclKey Key;
        public HttpServiceConfigUrlaclParam Param;
    }
    [StructLayout(LayoutKind.Sequential)]
    public struct HttpapiVersion
    {
        public ushort HttpApiMajorVersion;
        public ushort HttpApiMinorVersion;

        public HttpapiVersion(ushort majorVersion, ushort minorVersion)
        {
            HttpApiMajorVersion = majorVersion;
            HttpApiMinorVersion = minorVersion;
        }
    }
    /// <summary>
    /// How the client certificate is checked; values are the native DefaultCertCheckMode bits.
    /// </summary>
    [Flags]
    public enum HttpServiceConfigSslClientCertCheck : uint
    {
        Default = 0,
        NoVerifyRevocation = 1,
        CachedRevocationOnly = 2,
        UseRevocationFreshnessTime = 4,
        NoUsageCheck = 0x10000
    }
    [Flags]
    public enum HttpServiceConfigSslFlag : uint
    {
        None = 0,
        UseDsMapper = 1,
        NegotiateClientCert = 2,
        NoRawFilter = 4,
        Reject = 8
    }
    [StructLayout(LayoutKind.Sequential)]
    public struct HttpServiceConfigSslKey
    {
        /// <summary>
        /// Points to the SOCKADDR of the IP address and port the certificate is bound to.
        /// </summary>
        public IntPtr pIpPort;
    }
    [StructLayout(LayoutKind.Sequential)]
    public struct HttpServiceConfigSslSet
    {
        public HttpServiceConfigSslKey KeyDesc;
        public HttpServiceConfigSslParam ParamDesc;
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct HttpServiceConfigSslSniKey
    {
        /// <summary>
        /// The address is held inline here, unlike the pointer in HttpServiceConfigSslKey, so an
        /// SNI key needs no separate unmanaged allocation for it.
        /// </summary>
        public SockaddrStorage IpPort;
        [MarshalAs(UnmanagedType.LPWStr)] public string Host;
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct HttpServiceConfigSslSniSet
    {
        public HttpServiceConfigSslSniKey KeyDesc;
        public HttpServiceConfigSslParam ParamDesc;
    }
}
