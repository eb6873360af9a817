using System;

namespace Torritix.Obviria.FrameworkCore.IO
{
    /// <summary>
    /// Builds the address of a custom proxy from the server and port of the settings.
    /// </summary>
    public static class ProxyUriUtility
    {
        /// <summary>
        /// Results of <see cref="MakeProxyUri"/>.
        /// </summary>
        public enum ReturnCodes
        {
            /// <summary>The address was built.</summary>
            Success = 0,

            /// <summary>No server was given.</summary>
            EmptyServer,

            /// <summary>The server is not a valid host or URI.</summary>
            InvalidServer,

            /// <summary>The port is out of range; the address was built without it.</summary>
            InvalidPort,

            /// <summary>The server named a scheme other than http; the address was built with http.</summary>
            SchemeReplaced
        }

        /// <summary>Whether the port is a valid TCP port (1..65535).</summary>
        public static bool IsPortNumberInRange(int port)
        {
            return port >= 1 && port <= 65535;
        }

        /// <summary>
        /// Builds http://server:port/ from a server (host, host:port or URI) and an optional port.
        /// </summary>
        /// <param name="server">the proxy server</param>
        /// <param name="port">the port; null to keep the server's (or the scheme's default)</param>
        /// <param name="onError">receives an exception raised while parsing</param>
        /// <param name="proxyUri">the address; null when none could be built</param>
        public static ReturnCodes MakeProxyUri(string server, int? port, Action<Exception> onError, out Uri proxyUri)
        {
            proxyUri = null;
            if (string.IsNullOrWhiteSpace(server))
            {
                return ReturnCodes.EmptyServer;
            }

            var result = ReturnCodes.Success;
            try
            {
                var text = server.Trim();
                if (!text.Contains("://"))
                {
                    text = Uri.UriSchemeHttp + "://" + text;
                }

                var builder = new UriBuilder(text);
                if (builder.Scheme != Uri.UriSchemeHttp)
                {
                    builder.Scheme = Uri.UriSchemeHttp;
                    result = ReturnCodes.SchemeReplaced;
                }

                if (port.HasValue)
                {
                    if (IsPortNumberInRange(port.Value))
                    {
                        builder.Port = port.Value;
                    }
                    else
                    {
                        result = ReturnCodes.InvalidPort;
                    }
                }

                if (Uri.CheckHostName(builder.Host) == UriHostNameType.Unknown)
                {
                    return ReturnCodes.InvalidServer;
                }

                proxyUri = builder.Uri;
                return result;
            }
            catch (UriFormatException exception)
            {
                onError?.Invoke(exception);
                return ReturnCodes.InvalidServer;
            }
        }
    }
}
