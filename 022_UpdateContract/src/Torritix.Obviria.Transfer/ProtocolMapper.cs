using System;

namespace Torritix.Obviria.Transfer
{
    /// <summary>
    /// Maps a URI to the transfer protocol that serves it.
    /// </summary>
    public static partial class ProtocolMapper
    {
        public enum ProtocolType
        {
            UNKNOWN,
            HTTP,
            HTTPS,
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
