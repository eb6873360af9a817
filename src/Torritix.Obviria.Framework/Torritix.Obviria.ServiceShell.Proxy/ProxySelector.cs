/*
 * Picks a proxy for an outbound request in a fixed order: proxy details passed in by the caller,
 * then the system proxy seen by the logged-on desktop user, then a server and port from user
 * settings, and otherwise none. AutoSelectProxy makes that choice, while CreateDefaultProxy and
 * CreateCustomProxy each build one candidate as a ProxyInfo. GetAutoSelectedWebProxy turns the
 * chosen ProxyInfo into a WebProxy with credentials and checks it with TestWebProxyAsync, which
 * sends a GET through it. If that check fails and the settings allow fallback, it returns null so
 * that a direct connection is used.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Update;
using Torritix.Obviria.FrameworkCore.IO;

namespace Torritix.Obviria.ServiceShell.Proxy
{
    public class ProxySelector
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ProxySelector));

        /// <summary>
        /// A non-null proxyInfo from the caller always wins and is returned even when its Address
        /// is null. User settings are read only when proxyInfo is null.
        /// </summary>
        public static ProxyInfo AutoSelectProxy(Uri uri, ProxyInfo proxyInfo, ILog customLogger = null)
        {
            if (proxyInfo != null)
            {
                // Drops a credential that has no user name and an empty secret, so later code
                // treats the proxy as unauthenticated. A null EncryptedCredential is not equal to
                // String.Empty, so such a credential is kept.
                if (proxyInfo.Credential != null && String.IsNullOrWhiteSpace(proxyInfo.Credential.UserName) && proxyInfo.Credential.EncryptedCredential == String.Empty)
                {
                    proxyInfo.Credential = null;
                }
                LogManager.CustomLog(customLogger, Logger, (ILog logger) => logger.Info($"Using proxy information from API"));

                return proxyInfo;
            }
            else if ((bool)UserSettings.Configuration.Settings.General.CustomProxySettings.UseDefaultProxy)
            {
                return CreateDefaultProxy(uri, customLogger);
            }
            else
            {
                // The custom server is used only when UseDefaultProxy is false. A blank or
                // whitespace server makes the method return null.
                var customProxyServer = (string)UserSettings.Configuration.Settings.General.CustomProxySettings.Server;

                if (!String.IsNullOrWhiteSpace(customProxyServer))
                {
                    return CreateCustomProxy(customProxyServer, customLogger);
                }
            }
            // No proxy
            return null;
        }

        private static ProxyInfo CreateDefaultProxy(Uri uri, ILog customLogger = null)
        {
            LogManager.CustomLog(customLogger, Logger, (ILog logger) => logger.Info("Getting default proxy..."));

            try
            {
                // The explorer process provides the identity of the interactive user, so the
                // system proxy is read under that user rather than the current process account. If
                // several sessions are running, the first process returned is used.
                var explorerProcess = System.Diagnostics.Process.GetProcessesByName("explorer").FirstOrDefault();

                if (explorerProcess == null)
                {
                    LogManager.CustomLog(customLogger, Logger, (ILog logger) => logger.Debug("Explorer.exe is not running or no user is logged on to system, bypassing proxy"));
                    return null;
                }
                
                // Disposing the context at the end of the using block undoes the impersonation
                // before any return value leaves the method.
                using (var context = ImpersonationContext.From(explorerProcess).Impersonate())
                {
                    var defaultProxy = WebRequest.GetSystemWebProxy().GetProxy(uri);

                    // GetProxy returns the destination itself when the request bypasses the proxy.
                    // Equality therefore means that no proxy applies to this uri.
                    if (!defaultProxy.Equals(uri))
                    {
                        LogManager.CustomLog(customLogger, Logger, (ILog logger) => logger.Info($"Default proxy [{defaultProxy}]"));

                        return new ProxyInfo()
                        {
                            Credential = null,
                            Address = defaultProxy
                        };

                    }
                    else
                    {
                        LogManager.CustomLog(customLogger, Logger, (ILog logger) => logger.Info("No default proxy available."));
                    }

                    return null;
                }
            }
            catch (Exception e)
            {
                // Any failure, such as denied process access or failed impersonation, is logged
                // only at debug level and treated as having no proxy.
                LogManager.CustomLog(customLogger, Logger, (ILog logger) => logger.Debug($"{e}"));

                return null;
            }
        }

        public static ProxyInfo CreateCustomProxy(string customProxyServer, ILog customLogger = null)
        {
            LogManager.CustomLog(customLogger, Logger, (ILog logger) => logger.Info("Attempting to use custom proxy"));

            // The port may be null and is passed to MakeProxyUri as a nullable value.
            var portNumber = (int?)UserSettings.Configuration.Settings.General.CustomProxySettings.Port;
            Uri proxyUriResult = null;
            // The server name is masked in the log, while the port is written as is.
            LogManager.CustomLog(customLogger, Logger, (ILog logger) => logger.Debug($"Proxy custom server = ***************, port = {portNumber}"));
            ProxyUriUtility.ReturnCodes result = ProxyUriUtility.MakeProxyUri(customProxyServer, portNumber, (Exception exc) => Logger.Debug(exc.Message, exc), out proxyUriResult);

            // Only a null Uri stops the method. A non-null Uri with a result other than Success is
            // still used, and the only effect is the warning below.
            if (proxyUriResult == null)
            {
                LogManager.CustomLog(customLogger, Logger, (ILog logger) => logger.Debug($"Attempting to create a Proxy URI failed with result = {result}"));
                return null;
            }

            if (result != ProxyUriUtility.ReturnCodes.Success)
            {
                LogManager.CustomLog(customLogger, Logger, (ILog logger) => logger.Warn($"Attempting to create a Proxy URI detected a possible problem. Result = {result}"));
            }

            ProxyCredential credential = null;
            // Domain is always empty here, so GetAutoSelectedWebProxy uses the configured user
            // name exactly as entered.
            if ((bool)UserSettings.Configuration.Settings.General.CustomProxySettings.UseAuthentication)
            {
                credential = new ProxyCredential()
                {
                    UserName = (string)UserSettings.Configuration.Settings.General.CustomProxySettings.ProxyAuthentication.UserName,
                    EncryptedCredential = (string)UserSettings.Configuration.Settings.General.CustomProxySettings.ProxyAuthentication.Credential,
                    Domain = String.Empty
                };
            }

            return new ProxyInfo()
            {
                Credential = credential,
                Address = proxyUriResult
            };
        }

        public static WebProxy GetAutoSelectedWebProxy(Uri uri, ProxyInfo proxyInfo)
        {


            WebProxy webProxy = null;
            // No custom logger is passed, so selection messages go only to the class logger.
            proxyInfo = AutoSelectProxy(uri, proxyInfo);
            if (proxyInfo?.Address != null)
            {
                webProxy = new WebProxy(proxyInfo.Address);

                if (proxyInfo.Credential != null)
                {
                    string userName = proxyInfo.Credential.UserName;
                    string domain = proxyInfo.Credential.Domain;
                    string username = String.Empty;

                    // For example, "CORP\alice" splits into two parts and is used as is. "alice"
                    // with Domain "CORP" becomes "CORP\alice". "a\b\c" splits into three parts and
                    // falls through, becoming "CORP\a\b\c" when a domain is set and "a\b\c"
                    // otherwise.
                    if (!String.IsNullOrWhiteSpace(userName) && userName.Split('\\').Count() == 2)
                    {
                        username = userName;
                    }
                    else if (!String.IsNullOrWhiteSpace(domain) && !String.IsNullOrWhiteSpace(userName))
                    {
                        username = domain + '\\' + userName;
                    }
                    else if (!String.IsNullOrWhiteSpace(userName))
                    {
                        username = userName;
                    }
                    
                    // When every branch leaves username empty, no credentials are set and the
                    // proxy is used without authentication.
                    if (!String.IsNullOrWhiteSpace(username))
                    {
                        webProxy.Credentials =
                            new NetworkCredential(username, proxyInfo.Credential.EncryptedCredential);
                    }
                }
            }

            // Test the proxy up front so that a non-working proxy can be dropped before it is used.
            var connectionResult = TestWebProxyAsync(webProxy, uri).Result;
            // The test also runs when webProxy is null, blocking on Result. If the test fails and
            // fallback is disabled, the untested proxy is still returned.
            if (!connectionResult && ((bool)UserSettings.Configuration.Settings.General.CustomProxySettings.EnableProxyFallbackToDirectConnection))
            {
                // Set the web proxy to null so that a direct connection is used.
                LogManager.CustomLog(null, Logger, (ILog logger) => logger.Warn("Not able to connect to telemetry with the proxy provided. Setting the proxy to null for telemetry."));
                webProxy = null;
            }

            return webProxy;
        }

        /// <summary>
        /// Returns true only for a 200 status. Any other status, and any exception from sending the
        /// request or reading the body, yields false.
        /// </summary>
        public static async Task<bool> TestWebProxyAsync(WebProxy webProxy, Uri connectionUrl)
        {
            string content = string.Empty;
            
            using (var handler = new HttpClientHandler { Proxy = webProxy })
            {
                var httpClient = new HttpClient(handler);  
                try
                {
                    HttpResponseMessage response = await httpClient.GetAsync(connectionUrl);
                    content = await response.Content.ReadAsStringAsync();

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                catch
                {
                    return false;
                }
            }
        }
    }
}
