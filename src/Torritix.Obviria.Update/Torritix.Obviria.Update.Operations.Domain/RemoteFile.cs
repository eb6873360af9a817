/*
 * Downloads a remote file to a local path and unpacks update packages. Download first resolves a
 * proxy and checks that the proxy, or else the remote host, answers on TCP. For file URIs it also
 * validates the path. It then tries a transfer-manager operation and falls back to an
 * HttpWebRequest-based manager. The static ProxyFallbackToDirectConnection flag is shared state:
 * Download resets it, TestProxy and ProxyFallbackCheck set it, and DownloadWithBITS reads it, so a
 * failed proxy probe can turn into a direct connection. The remaining helpers run expand.exe or a
 * package executable to extract files, resolve the base download location from configuration, and
 * copy a catalog into a fresh temp folder.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using Torritix.Obviria.Transfer;
using Torritix.Obviria.Execution;
using System.Threading;
using Torritix.Obviria.Logger;
using System.Threading.Tasks;
using Torritix.Obviria.FrameworkCore.Utility;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.Update.Verification;
using System.Net;
using System.IO;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.ServiceShell.Proxy;
using Torritix.Obviria.ServiceShell.Configuration;

namespace Torritix.Obviria.Update.Operations.Domain
{
   internal class RemoteFile
   {
      /// <summary>
      /// Passed to LogManager.CustomLog next to the caller's customLogger; the extraction helpers
      /// and IsValidUri log only here.
      /// </summary>
      private static readonly ILog _Logger = LogManager.GetLogger(typeof(RemoteFile));
      /// <summary>
      /// Given to each transfer operation as its MinimumRetryDelay in DownloadWithBITS.
      /// </summary>
      protected static UInt32 ForegroundDownloadRetryDelay = 10;
      protected static UInt32 BackgroundDownloadRetryDelay = 600;

      /// <summary>
      /// Pause between two file-count samples taken by the progress task in ExtractAllFilesFromCab.
      /// </summary>
      protected static readonly int FileExtractionProgressReportInterval = 5000; // ms
      public const string DEFAULT_BASE_DOWNLOAD_LOCATION = "downloads.example";
      /// <summary>
      /// Computed when the type is first used, from configuration via OnlineBaseLocation.
      /// CheckBaseDownloadLocation may later replace it, and CompareBaseDownloadLocation compares
      /// it with the constant.
      /// </summary>
      public static String baseDownloadLocation = OnlineBaseLocation(DEFAULT_BASE_DOWNLOAD_LOCATION);
      /// <summary>
      /// Static, so every caller in the process shares it. When true, DownloadWithBITS connects
      /// without the proxy.
      /// </summary>
      protected static bool ProxyFallbackToDirectConnection = false;
      /// <summary>
      /// Read by ProxyFallbackCheck only for app names that IsDCUorDCDMClient rejects; nothing in
      /// this class assigns it.
      /// </summary>
      public static bool _ProxyFallbackToDirectConnection = false;
      /// <summary>
      /// Rebuilt on each read from the system directory, so expand.exe is always taken from there
      /// and never from the working directory.
      /// </summary>
      private static String ExpandExePath
      {
         get { return Path.Combine(Environment.SystemDirectory, "expand.exe"); }
      }

      // Default ports
      private const int HTTP_PORT = 80;
      private const int HTTPS_PORT = 443;
      private const int SMB_PORT = 445;
      private const int FTP_PORT = 21;

      private const string HTTPS = "HTTPS";
      private const string FILE = "FILE";

      /// <summary>
      /// NoProgressTimeout used when useLongTimeOut is false.
      /// </summary>
      protected const UInt32 ShortJobTimeout = 30; // 30 seconds
      /// <summary>
      /// NoProgressTimeout used when useLongTimeOut is true.
      /// </summary>
      protected const UInt32 LongJobTimeout = 3600; // 3600 seconds

      /// <summary>
      /// Returns false rather than throwing when a reachability probe or the path validation fails,
      /// and in that case neither download method runs. Otherwise it tries DownloadWithBITS and, on
      /// a false result or an exception, DownloadWithHttpWebRequest.
      /// </summary>
      public static Boolean Download( String appName, Uri remote, String local, ProxyInfo proxyInfo = null, CancellationToken? cancellationToken = null, bool useLongTimeOut = false, Action<IFileTransferOperation> interruptFunction = null, bool isCatalog = false, ILog customLogger = null )
      {
         Updates.AbortIfCanceled(appName, cancellationToken ?? CancellationToken.None, null);
         // Cleared so that a fallback decided during an earlier call does not carry over;
         // TestProxy may set it again below.
         ProxyFallbackToDirectConnection = false;
         // The proxy returned here may differ from the argument, and it drives both probes and the
         // download itself.
         proxyInfo = ProxySelector.AutoSelectProxy(remote, proxyInfo, customLogger);
         // A proxy failure that ProxyFallbackCheck turns into a fallback returns normally from
         // TestProxy, so the download goes on without the proxy.
         if (proxyInfo?.Address != null && !ServiceCfg.DisableProxyCheck)
         {
            try
            {
               TestProxy(proxyInfo, appName, customLogger);
            }
            catch (Exception downloadEx)
            {
               Exception ex = downloadEx;
               LogManager.CustomLog(customLogger, _Logger,
                logger => logger.Info("Skipping Download of " + remote + " as Proxy Reachability Test failed with error: " + ex.Message));
               return false;
            }
         }
         if(proxyInfo?.Address == null && !String.IsNullOrEmpty(remote.Host) && !ServiceCfg.DisableHostCheck)
         {
            try
            {
               TestRemoteHost(remote, customLogger);
            }
            catch(Exception downloadEx)
            {
               Exception ex = downloadEx;
               LogManager.CustomLog(customLogger, _Logger,
                  logger => logger.Info("Skipping Download of " + remote + " as Remote Host Reachability Test failed with error: " + ex.Message));
               return false; 
            }
         }
         if (remote.IsFile && FilePathUtility.ValidateFilePath(remote.ToString(), out string filepath, false, null, true, true) != FilePathUtility.PathValidationResult.PathValid)
         {
            LogManager.CustomLog(customLogger, _Logger,
               logger => logger.Info($"Skipping the download of {remote} as it is invalid/restricted path."));
            return false;
         }

         // Records whether the HttpWebRequest attempt has started, so the catch blocks know which
         // error to report.
         bool isDownloaded = false;
         bool downLoadOverrideFallback = false;
         try
         {
            isDownloaded = DownloadWithBITS(appName, remote, local, proxyInfo, cancellationToken, useLongTimeOut, interruptFunction, customLogger);

            if (!isDownloaded)
            {
               // Catalog downloads pass a null interrupt function to the fallback; other downloads
               // forward the caller's. Both branches log the same text.
               if (isCatalog)
               {
                  LogManager.CustomLog(customLogger, _Logger,
                     logger => logger.Info($"BITSDownload Failed. Falling Back to HttpWebRequest Download."));
                  downLoadOverrideFallback = true;
                  isDownloaded = DownloadWithHttpWebRequest(appName, remote, local, proxyInfo, cancellationToken, null, customLogger);
               }
                  
               else
               {
                  LogManager.CustomLog(customLogger, _Logger,
                     logger => logger.Info($"BITSDownload Failed. Falling Back to HttpWebRequest Download."));
                  downLoadOverrideFallback = true;
                  isDownloaded = DownloadWithHttpWebRequest(appName, remote, local, proxyInfo, cancellationToken, interruptFunction, customLogger);
               }
            }
         }
         catch (Exception e)
         {
            // If the exception came from the fallback inside the try, the flag is already true, so
            // the else branch runs and the HttpWebRequest download is tried once more, this time
            // with interruptFunction even for catalogs.
            try
            {
               {
                  if (isCatalog && !downLoadOverrideFallback)
                  {
                     LogManager.CustomLog(customLogger, _Logger,
                        logger => logger.Info($"Error in BITS Download. Falling Back to HttpWebRequest Download."));
                     downLoadOverrideFallback = true;
                     isDownloaded = DownloadWithHttpWebRequest(appName, remote, local, proxyInfo, cancellationToken, null, customLogger);
                  }
                  else
                  {
                     LogManager.CustomLog(customLogger, _Logger,
                        logger => logger.Info($"BITSDownload Failed. Falling Back to HttpWebRequest Download."));
                     downLoadOverrideFallback = true;
                     isDownloaded = DownloadWithHttpWebRequest(appName, remote, local, proxyInfo, cancellationToken, interruptFunction, customLogger);
                  }
               }
            }
               
               
            catch (Exception ex)
            {
               // With the flag set, the HttpWebRequest error ex is logged; without it, the first
               // error e is logged. Either way the result is false.
               if (downLoadOverrideFallback)
               {
                  LogManager.CustomLog(customLogger, _Logger, logger => logger.Info($"HttpWebRequest Download failed with the error: " + ex.Message));
                  isDownloaded = false;
               }
               else
               {
                  LogManager.CustomLog(customLogger, _Logger, logger => logger.Info($"BITS Download failed with the error: " + e.Message));
                  isDownloaded = false;
               }
            }
            
         }
         // Any exception raised inside the try, including one from the repeated fallback, ends
         // here as false.
         return isDownloaded;
      }

      /// <summary>
      /// Creates an operation for appName and blocks until it is created, then polls its status
      /// once a second until it reaches a final state or the token is cancelled. Only Completed
      /// yields true.
      /// </summary>
      public static Boolean DownloadWithBITS( String appName, Uri remote, String local, ProxyInfo proxyInfo = null, CancellationToken? cancellationToken = null, bool useLongTimeOut = false, Action<IFileTransferOperation> interruptFunction = null, ILog customLogger = null )
      {
         Updates.AbortIfCanceled(appName, cancellationToken ?? CancellationToken.None, null);
         IFileTransferOperation downloadOperation = FileTransferManagerFactory.GetTransferManager(appName).CreateOperationAsync(remote, local).Result;

         // The proxy is skipped when TestProxy has chosen a direct connection; this reads the
         // shared static flag, not proxyInfo.
         if (proxyInfo?.Address != null && !ProxyFallbackToDirectConnection)
         {
            downloadOperation.Proxy = new WebProxy(proxyInfo.Address);
            ProxyCredential cred = proxyInfo.Credential;
            if (cred != null)
            {
               // The credential's EncryptedCredential is passed as the password argument of
               // NetworkCredential.
               downloadOperation.Proxy.Credentials = new NetworkCredential(cred.UserName, cred.EncryptedCredential, cred.Domain);
            }
         }

         downloadOperation.MinimumRetryDelay = ForegroundDownloadRetryDelay;
         // Either 30 or 3600 seconds without progress, chosen by useLongTimeOut.
         downloadOperation.NoProgressTimeout = useLongTimeOut ? LongJobTimeout : ShortJobTimeout;
         LogManager.CustomLog(customLogger, _Logger,
            logger => logger.Debug("Downloading [" + remote + "] to [" + local + "]. " +
                         "NoProgressTimeout [" + downloadOperation.NoProgressTimeout + "] " +
                         "MinimumRetryDelay [" + downloadOperation.MinimumRetryDelay + "]"));

         downloadOperation.Start();

         // The loop also ends right after Cancel() when the token is cancelled, without waiting
         // for the status to become Canceled.
         while ((downloadOperation.TransferStatus != TransferOperationStatus.Completed) &&
                (downloadOperation.TransferStatus != TransferOperationStatus.Failed) &&
                (downloadOperation.TransferStatus != TransferOperationStatus.Canceled))
         {
            if (cancellationToken.HasValue)
            {
               if (cancellationToken.Value.IsCancellationRequested)
               {
                  downloadOperation.Cancel();
                  break;
               }
            }

            if (interruptFunction != null)
            {
               // Receives the live operation on every poll, about once a second.
               interruptFunction(downloadOperation);
            }

            Thread.Sleep(1000);
         }
         // One last call after the loop, so the callback also sees the final state.
         if (interruptFunction != null)
         {
            interruptFunction(downloadOperation);
         }
         // Only logged; the result depends on TransferStatus alone.
         if (downloadOperation.Exception != null)
         {
            LogManager.CustomLog(customLogger, _Logger, logger => logger.Error(downloadOperation.Exception.Message ?? ""));
         }
         if (downloadOperation.TransferStatus == TransferOperationStatus.Completed)
         {
            LogManager.CustomLog(customLogger, _Logger, logger => logger.Info("Download complete."));
            return true;
         }
         else
         {
            LogManager.CustomLog(customLogger, _Logger, logger => logger.Info("Download incomplete."));
            return false;
         }
      }

      /// <summary>
      /// Uses a new manager for each call and does not forward customLogger to it. Only a status
      /// whose integer value is zero counts as success.
      /// </summary>
      public static Boolean DownloadWithHttpWebRequest( String appName, Uri remote, String local, ProxyInfo proxyInfo = null, CancellationToken? cancellationToken = null, Action<IFileTransferOperation> interruptFunction = null, ILog customLogger = null )
      {
         Updates.AbortIfCanceled(appName, cancellationToken ?? CancellationToken.None, null);
         IHttpWebRequestFileTransferManager httpTransferManager = new HttpWebRequestFileTransferManager();
         var status = httpTransferManager.DownLoad(appName, remote, local, proxyInfo, cancellationToken, false, interruptFunction, null);
         if ((int)status == 0)
         {
            LogManager.CustomLog(customLogger, _Logger, logger => logger.Info("Download complete."));
            return true;
         }
         else
         {
            LogManager.CustomLog(customLogger, _Logger, logger => logger.Info("Download incomplete."));
            return false;
         }
      }

      /// <summary>
      /// Opens a TCP connection to the proxy's host and port and closes it at once. Success clears
      /// the fallback flag. A failure either lets ProxyFallbackCheck set the fallback and returns
      /// normally, or throws RemoteDownloadException, which Download turns into false.
      /// </summary>
      private static void TestProxy(ProxyInfo proxyInfo, string appName, ILog customLogger = null)
      {
         // Read before the probe so both catch branches use the same setting.
         bool enableProxyFallbackToDirectConnection = (bool)Settings.General.CustomProxySettings.EnableProxyFallbackToDirectConnection;
         try
         {
            using (new TcpClient(proxyInfo.Address.Host, proxyInfo.Address.Port))
            {
               LogManager.CustomLog(customLogger, _Logger, logger => logger.Info("The proxy specified is valid"));
            }
            ProxyFallbackToDirectConnection = false;
         }
         catch (SocketException e)
         {
            // Socket errors and other errors differ here only in the exception message.
            ProxyFallbackCheck(appName, enableProxyFallbackToDirectConnection, customLogger);
            if (!ProxyFallbackToDirectConnection)
            {
               throw new RemoteDownloadException("Unable to reach the proxy specified", e);
            }
         }
         catch (Exception e)
         {
            ProxyFallbackCheck(appName, enableProxyFallbackToDirectConnection, customLogger);
            if (!ProxyFallbackToDirectConnection)
            {
               throw new RemoteDownloadException("The proxy specified is invalid", e);
            }
         }
         finally
         {
            // Runs on success, on fallback and while an exception propagates, so proxyInfo always
            // carries the decision of this probe.
            if (proxyInfo != null)
            {
               proxyInfo.ProxyFallbackToDirectConnection = ProxyFallbackToDirectConnection;
            }
         }
      }
      /// <summary>
      /// Only ever sets the shared flag to true and never clears it. For names that
      /// IsDCUorDCDMClient accepts, the argument decides. For other names the static
      /// _ProxyFallbackToDirectConnection decides and the argument is ignored.
      /// </summary>
      public static void ProxyFallbackCheck(string appName, bool proxyFallbackToDirectConnection, ILog customLogger = null)
      {
         if ((Constants.Client.IsDCUorDCDMClient(appName) ) && (proxyFallbackToDirectConnection))
         {
            LogManager.CustomLog(customLogger, _Logger, logger => logger.Info("The proxy specified is not valid forwarding to proxy fallback"));
            ProxyFallbackToDirectConnection = true;
         }
         else if ((_ProxyFallbackToDirectConnection) && (!Constants.Client.IsDCUorDCDMClient(appName)))
         {
            LogManager.CustomLog(customLogger, _Logger, logger => logger.Info("The proxy specified is not valid forwarding to proxy fallback"));
            ProxyFallbackToDirectConnection = true;
         }
      }
      /// <summary>
      /// Throws RemoteDownloadException when no TCP connection can be made. Download catches it and
      /// returns false.
      /// </summary>
      public static void TestRemoteHost(Uri remoteUri, ILog customLogger = null)
      {
         int port = remoteUri.Port;
         String host = remoteUri.Host;
         if (port <= 0 || remoteUri.IsFile)
         {
            switch (ProtocolMapper.GetProtocolType(remoteUri))
            {
               case ProtocolMapper.ProtocolType.HTTP:
                  port = HTTP_PORT;
                  break;

               case ProtocolMapper.ProtocolType.HTTPS:
                  port = HTTPS_PORT;
                  break;

               case ProtocolMapper.ProtocolType.FILE:
                  port = SMB_PORT;
                  break;

               case ProtocolMapper.ProtocolType.FTP:
                  port = FTP_PORT;
                  break;

               // Any other protocol skips the probe and is treated as reachable.
               default:
                  return;
            }
         }
         try
         {
            // The connection is closed immediately; it only shows that the host accepts
            // connections on that port.
            using (var tcpClient = new TcpClient(host, port))
            {
               LogManager.CustomLog(customLogger, _Logger, logger => logger.Debug("The remote URI [" + remoteUri.ToString() + "] specified is valid"));
            }
         }
         catch (SocketException e)
         {
            throw new RemoteDownloadException($"Communication with the remote host {host}:{port} failed, maybe there is no network", e);
         }
         catch (Exception e)
         {
            throw new RemoteDownloadException("The remote URI specified [" + remoteUri.ToString() + "] is invalid - " + e.Message, e);
         }
      }

      /// <summary>
      /// When a progress callback is given, it first lists the cabinet with expand -d to count its
      /// files. It then starts a background task that reports the share of files found on disk
      /// every 5 seconds. The extraction itself runs synchronously, and the result reflects only
      /// the execution status.
      /// </summary>
      public static Boolean ExtractAllFilesFromCab(String sourceCabFilePath, String targetDirectory, Action<float> progress = null, ILog customLogger = null)
      {
         LogManager.CustomLog(customLogger, _Logger, logger => logger.Debug($"Extracting [{sourceCabFilePath}] to [{targetDirectory}]"));

         // Extract all files under the target directory.
         if (!Directory.Exists(targetDirectory))
         {
            Directory.CreateDirectory(targetDirectory);
         }

         // Start progress reporting thread if progress is requested (via callback)
         bool isFileTransferComplete = false;

         if (progress != null)
         {
            try
            {
               // Get All Count begin from here
               int allcount = -1;
               // The -d switch makes expand list the cabinet's contents instead of extracting
               // them.
               string listOnlyParams = "-d \"" + sourceCabFilePath + "\"";
               IExecutionOperation listExec = ExecutionFactory.CreateExecution(ExpandExePath, listOnlyParams,
                  redirectOutput: true, captureOutput: true);
               if (listExec.StartAsync().Result == ExecutionStatus.Completed)
               {
                  // GetExpandedFileCount returns -1 only for empty output, which leaves progress
                  // unreported.
                  allcount = GetExpandedFileCount(listExec.StandardExecutionOutput, sourceCabFilePath);
                  LogManager.CustomLog(customLogger, _Logger, logger => {
                     logger.Debug($"All Count {allcount}");
                  });
               }
               // Get All Count end from here
               if (allcount != -1)
               {
                  // Not awaited. The count includes every file under targetDirectory, even ones
                  // present before extraction. For example, 30 files found against a total of 120
                  // reports 0.25.
                  Task.Run(async () =>
                  {
                     while (!isFileTransferComplete)
                     {
                        try
                        {
                           int numFilesExtracted = Directory.GetFiles(targetDirectory, "*", SearchOption.AllDirectories).Length;
                           progress?.Invoke(((float)numFilesExtracted / (float)allcount));
                        }
                        catch (Exception e)
                        {
                           LogManager.CustomLog(customLogger, _Logger, logger =>
                           {
                              logger.Warn("Unhandled exception while reporting progress", e);
                           });
                        }

                        await Task.Delay(FileExtractionProgressReportInterval).ConfigureAwait(false);
                     }
                  });
               }
            }
            catch(Exception e1)
            {
               // A failed listing is logged and extraction goes on without progress reporting.
               _Logger.Error(e1.ToString(), e1);
            }
         }

         try
         {
            // -r with -f:* extracts every file in the cabinet into targetDirectory; both paths are
            // quoted for spaces.
            var expandParams = "-r -f:* \"" + sourceCabFilePath + "\" \"" + targetDirectory + "\"";
            var exitStatus =
               ExecutionFactory.CreateExecution(ExpandExePath, expandParams, redirectOutput: true, captureOutput: true)
                  .StartAsync()
                  .Result;
            isFileTransferComplete = true;
            return (exitStatus == ExecutionStatus.Completed);
         }
         catch (Exception e)
         {
            LogManager.CustomLog(customLogger, _Logger, logger => logger.Error(e.ToString(), e));
            isFileTransferComplete = true;
            return false;
         }
      }

      /// <summary>
      /// Runs the package file itself as the executable, with /s and /e= naming the target
      /// directory. Success means the execution completed; the extracted files are not checked.
      /// </summary>
      public static Boolean ExtractAllFilesFromDup(String sourceDupFilePath, String targetDirectory, Action<float> progress = null)
      {
         _Logger.Debug($"Extracting [{sourceDupFilePath}] to [{targetDirectory}]");

         // Extract all files under the target directory.
         if (!Directory.Exists(targetDirectory))
         {
            Directory.CreateDirectory(targetDirectory);
         }

         try
         {
            var expandParams = "/s /e=\"" + targetDirectory + "\"";
            var exitStatus = ExecutionFactory.CreateExecution(sourceDupFilePath, expandParams, redirectOutput: true, captureOutput: true).StartAsync().Result;
            return (exitStatus == ExecutionStatus.Completed);
         }
         catch (Exception e)
         {
            _Logger.Error(e.ToString(), e);
            return false;
         }
      }

      /// <summary>
      /// Uses the target's file name as the -f filter and its folder as the destination. Success
      /// needs both a completed execution and the file existing afterwards.
      /// </summary>
      public static Boolean ExtractSingleFileFromCab(String sourceCabFilePath, String targetFilePath)
      {
         _Logger.Debug($"Extracting [{sourceCabFilePath}] to [{targetFilePath}]");

         string targetDirectory = Path.GetDirectoryName(targetFilePath);
         if (!Directory.Exists(targetDirectory))
         {
            Directory.CreateDirectory(targetDirectory);
         }

         try
         {
            string targetFileName = Path.GetFileName(targetFilePath);
            var expandParams = "-r -f:\"" + targetFileName + "\" \"" + sourceCabFilePath + "\" \"" + targetDirectory + "\"";
            // failExecutionOnTimeout is set only for this single-file extraction.
            var execution = ExecutionFactory.CreateExecution(ExpandExePath, expandParams, redirectOutput: true, captureOutput: true, failExecutionOnTimeout: true);

            DateTime extractionStarted = DateTime.Now;
            if (execution.Start() != ExecutionStatus.Completed || !File.Exists(targetFilePath))
            {
               _Logger.Debug("Extraction failed.");
               return false;
            }
            TimeSpan extractionDuration = DateTime.Now - extractionStarted;
            _Logger.Debug("Extraction duration: " + extractionDuration.ToString());

            // Stamps the file with the time extraction started, not the time stored in the
            // cabinet.
            File.SetLastWriteTime(targetFilePath, extractionStarted);
            return true;
         }
         catch (Exception e)
         {
            _Logger.Error(e.Message, e);
            return false;
         }
      }

      /// <summary>
      /// Null or empty input gives HTTPS. Any location that PathIsURL rejects, such as a UNC share
      /// path, gives FILE.
      /// </summary>
      public static string GetDefaultProtocol(string location = null, ILog customLogger = null)
      {
         string defaultProtocol = HTTPS;

         if (!string.IsNullOrEmpty(location) && !Interop.Shell.PathIsURL(location))
         {
            defaultProtocol = FILE;
         }
         LogManager.CustomLog(customLogger, _Logger, logger => { logger.Info($"Using default protocol: {defaultProtocol}"); });
         return defaultProtocol;
      }

      /// <summary>
      /// Prefers the leading number of the summary line; for example, "12 files total." gives 12.
      /// If that parse fails, it counts lines that begin with the cabinet path followed by ": ",
      /// ignoring case.
      /// </summary>
      static private int GetExpandedFileCount(String standardExecutionOutput, string cabFile)
      {
         int expandedFileCount = -1;
         if (String.IsNullOrEmpty(standardExecutionOutput))
         {
            return expandedFileCount;
         }
         String[] stringSeparators = {
                                              "\r\n"
                                      };
         // Only CRLF is treated as a line break.
         String[] outputLines = standardExecutionOutput.Split(stringSeparators, StringSplitOptions.RemoveEmptyEntries);
         // Last line is a summary
         if (standardExecutionOutput.Contains("files total."))
         {
            if (int.TryParse(outputLines.First(o => o.Contains("files total.")).Split(' ')[0], out expandedFileCount))
            {
               return expandedFileCount;
            }
         }
         String lineHeader = cabFile + ": ";
         int expandedFileLines = outputLines.Count(o => o.StartsWith(lineHeader, StringComparison.InvariantCultureIgnoreCase));
         if (expandedFileLines >= 0)
         {
            expandedFileCount = expandedFileLines;
         }
         return expandedFileCount;
      }

      /// <summary>
      /// Accepts only absolute ftp, http and https URIs. A drive path parses as a file URI and is
      /// rejected; a string that fails to parse leaves uri null and scheme null.
      /// </summary>
      public static Boolean IsValidUri(string path)
      {
         _Logger.Info("Checking URI validity.");
         Boolean isUri;
         Uri uri;
         isUri = Uri.TryCreate(path, UriKind.Absolute, out uri);
         string scheme = uri?.Scheme;
         bool isSchemeSupported = scheme == Uri.UriSchemeFtp || scheme == Uri.UriSchemeHttp || scheme == Uri.UriSchemeHttps;
         bool isValidUri = (isUri && isSchemeSupported);
         _Logger.Info($"{path} is URI: {isUri} and is schema " +
                     $"supported: {isSchemeSupported}.");
         return isValidUri;
      }

      /// <summary>
      /// Null leaves the location unchanged. A plain DNS host name replaces it. Anything else
      /// resets it to the configured default, including an empty string, an IP literal or text
      /// containing "://".
      /// </summary>
      public static void CheckBaseDownloadLocation(string baseDownloadLocationByAPI)
      {
         if (baseDownloadLocationByAPI!=null)
         {
            _Logger.Debug("Current downloadLocation value :" + baseDownloadLocation);
            _Logger.Debug("downloadLocation provided by API :" + baseDownloadLocationByAPI);
            if (Uri.CheckHostName(baseDownloadLocationByAPI).Equals(UriHostNameType.Dns))
            {
               if (!baseDownloadLocation.Equals(baseDownloadLocationByAPI))
               {
                  _Logger.Debug("downloadLocation set to :" + baseDownloadLocationByAPI);
                  baseDownloadLocation = baseDownloadLocationByAPI;
               }
               else
               {
                  _Logger.Debug("downloadLocation set to :" + baseDownloadLocation);
               }
            }
            else
            {
               _Logger.Debug("download location passed by API is not a FQDN. Setting back to default");
               baseDownloadLocation = OnlineBaseLocation(DEFAULT_BASE_DOWNLOAD_LOCATION);
            }
         }
         else
         {
            _Logger.Debug("download location passed by API is null. BASE_DOWNLOAD_LOCATION set to " + baseDownloadLocation);
         }
      }

      /// <summary>
      /// The vendor's online base location: the first entry of GlobalCfg.OnlineBaseLocations when that setting is
      /// set (a host, a URL or a folder; pointed at this machine for a try), else the code's own host. The setting's
      /// default (the vendor's domains, which the scans compare with) moves nothing. An HTTPS URL (the default
      /// protocol) gives its host, as the code writes it.
      /// </summary>
      public static string OnlineBaseLocation(string codeLocation)
      {
         string[] setLocations = Torritix.Obviria.Configuration.ConfigManager.GetHandler(typeof(Torritix.Obviria.ServiceShell.Core.Configuration.GlobalCfg))
            .Get<string[]>(null, nameof(Torritix.Obviria.ServiceShell.Core.Configuration.GlobalCfg.OnlineBaseLocations)).Value;
         // Uses the first non-blank entry, with any trailing slashes or backslashes removed.
         string location = setLocations?.FirstOrDefault(entry => !string.IsNullOrWhiteSpace(entry))?.TrimEnd('/', '\\');
         return location == null ? codeLocation : location.StartsWith(HTTPS + "://", StringComparison.OrdinalIgnoreCase) ? location.Substring(HTTPS.Length + 3) : location;
      }

      /// <summary>
      /// The URL of a base location without its final separator: a host gets the default protocol, a URL or a folder stays.
      /// </summary>
      public static string BaseLocationUrl(string location)
      {
         return location.Contains("://") || Path.IsPathRooted(location) ? location.TrimEnd('/', '\\') : GetDefaultProtocol() + "://" + location;
      }

      /// <summary>
      /// A URL the code names on the vendor's host, moved to the online base location (same path).
      /// </summary>
      public static string OnlineUrl(string codeUrl)
      {
         var uri = new Uri(codeUrl);
         // The base URL and AbsolutePath are joined directly, and any query or fragment of codeUrl
         // is dropped.
         return BaseLocationUrl(OnlineBaseLocation(uri.Host)) + uri.AbsolutePath;
      }

      public static bool CompareBaseDownloadLocation()
      {
         // Compares with the constant, not with OnlineBaseLocation's result, so a configured
         // OnlineBaseLocations entry makes this false at start.
         bool downloadLocationMatchesDefault = baseDownloadLocation.Equals(DEFAULT_BASE_DOWNLOAD_LOCATION);
         return downloadLocationMatchesDefault;
      }

      /// <summary>
      /// Copies the catalog into a new GUID-named folder under FilePathUtility.TempPath. It returns
      /// the copy's path, or an empty string on a signature failure, an extension other than .cab
      /// or .exe, or any exception. The out folder path is set whenever the folder was created,
      /// even when the copy is rejected and left in place.
      /// </summary>
      public static string CopyCatalogToSecureDirectory(string catalogPath, out string RandomDirectoryFullPath, bool verifySignature = false)
      {
         string localCopyPath = string.Empty;
         RandomDirectoryFullPath = string.Empty;

         try
         {
            //create a randomly named folder in the temp directory.
            var tempDir = FilePathUtility.TempPath;
            var randomString = Guid.NewGuid().ToString();
            RandomDirectoryFullPath = Path.Combine(tempDir, randomString);
            Directory.CreateDirectory(RandomDirectoryFullPath);
            _Logger.Info("Temporary random folder " + randomString + " created successfully under " + tempDir + " for securing local catalog");

            var fileToBeCopied = Path.GetFileName(catalogPath);
            localCopyPath = Path.Combine(RandomDirectoryFullPath, fileToBeCopied);
            File.Copy(catalogPath, Path.Combine(RandomDirectoryFullPath, fileToBeCopied));
            _Logger.Info("Catalog file copied from " + catalogPath + " to " + localCopyPath + " successfully.");
            if (verifySignature)
            {
               if (!VerificationWrapper.SafeIsTorritixSigned(localCopyPath))
               {
                  _Logger.Error("CAB/DUP file is not signed.");
                  return string.Empty;
               }
            }

            // The extension is lowered first, so ".CAB" and ".EXE" also pass.
            string[] messageableFiles = { ".cab", ".exe" };
            if (!Path.GetExtension(localCopyPath).ToLower().In(messageableFiles))
            {
               _Logger.Error("File format is not supported.");
               return string.Empty;
            }
         }
         catch (Exception e)
         {
            _Logger.Error("Failed to copy local catalog to secure directory.", e);
            localCopyPath = string.Empty;
         }
         return localCopyPath;
      }

   }
}
