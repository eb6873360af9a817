using System;

namespace Torritix.Obviria.Transfer
{
    /// <summary>
    /// Maps a URI to the transfer protocol that serves it.
    /// </summary>
    public static class ProtocolMapper
    {
        /// <summary>
        /// The protocol of a URI (Https is the name some callers use for HTTPS).
        /// </summary>
        public enum ProtocolType
        {
            UNKNOWN,
            HTTP,
            HTTPS,
            Https = HTTPS,
            FILE,
            FTP
        }

        public static ProtocolType GetProtocolType(Uri uri)
        {
            if (uri == null || !uri.IsAbsoluteUri)
            {
                return ProtocolType.UNKNOWN;
            }
            switch (uri.Scheme.ToLowerInvariant())
            {
                case "http": return ProtocolType.HTTP;
                case "https": return ProtocolType.HTTPS;
                case "file": return ProtocolType.FILE;
                case "ftp": return ProtocolType.FTP;
                default: return ProtocolType.UNKNOWN;
            }
        }
    }
}
