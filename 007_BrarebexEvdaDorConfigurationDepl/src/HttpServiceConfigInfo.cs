using System;
using System.Runtime.InteropServices;

namespace Brarebex.EvdaDor.Configuration.Deployment
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct HttpServiceConfigSslParam
    {
        /// <summary>
        /// Byte count of the certificate hash that pSslHash points to; the native side reads
        /// exactly this many bytes.
        /// </summary>
        public uint SslHashLength;
        public IntPtr pSslHash;
        public Guid AppId;
        /// <summary>
        /// Field order and types mirror the native SSL parameter record, since sequential layout is
        /// what the API reads.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)] public string pSslCertStoreName;
        public HttpServiceConfigSslClientCertCheck DefaultCertCheckMode;
        public uint DefaultRevocationFreshnessTime;
        public uint DefaultRevocationUrlRetrievalTimeout;
        [MarshalAs(UnmanagedType.LPWStr)] public string pDefaultSslCtlIdentifier;
        [MarshalAs(UnmanagedType.LPWStr)] public string pDefaultSslCtlStoreName;
        public HttpServiceConfigSslFlag DefaultFlags;
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    struct HttpServiceConfigUrlaclKey
    {
        /// <summary>
        /// Marshalled as a pointer to a UTF-16 string, so the struct holds only a pointer and the
        /// text must outlive the native call.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)] public string UrlPrefix;
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    struct HttpServiceConfigUrlaclParam
    {
        /// <summary>
        /// Security descriptor in SDDL text form that says who may listen on the prefix.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)] public string Sddl;
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    struct HttpServiceConfigUrlaclSet
    {
        /// <summary>
        /// Key must come before Param, because the native API reads them in this order.
        /// </summary>
        public HttpServiceConfigUrlaclKey Key;
        public HttpServiceConfigUrlaclParam Param;
    }
}
