using System;
using System.Collections.Concurrent;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using Torritix.Obviria.Logger;

namespace Torritix.Obviria.FrameworkCore.Utility
{
    /// <summary>
    /// Gives the service's folders an explicit security descriptor: full control for SYSTEM and the
    /// administrators, read and execute for users, nothing inherited. Where the host has no ACLs (Mono on Linux
    /// throws PlatformNotSupportedException) the folder is created and left to the host's file permissions.
    /// </summary>
    public static class SecureFileUtility
    {
        #region Fields

        private static readonly ConcurrentDictionary<string, string> _Results = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        #endregion

        #region Methods

        /// <summary>
        /// Creates the folder when missing and secures it (and, through inheritance, what it holds).
        /// </summary>
        /// <param name="directory">the folder</param>
        /// <param name="secure">whether to set the security descriptor (false only creates the folder)</param>
        /// <param name="recursive">whether the descriptor is inherited by the files and folders below</param>
        /// <param name="logger">receives what was done</param>
        /// <param name="throwOnError">whether a failure is thrown rather than answered false</param>
        /// <returns>false when the folder could not be created or secured</returns>
        public static bool SecureDirectoryTree(DirectoryInfo directory, bool secure, bool recursive, ILog logger, bool throwOnError = false)
        {
            try
            {
                if (!directory.Exists)
                {
                    directory.Create();
                }

                if (secure)
                {
                    var inheritance = recursive ? InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit : InheritanceFlags.None;
                    var security = new DirectorySecurity();
                    security.SetAccessRuleProtection(true, false);
                    security.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null), FileSystemRights.FullControl, inheritance, PropagationFlags.None, AccessControlType.Allow));
                    security.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null), FileSystemRights.FullControl, inheritance, PropagationFlags.None, AccessControlType.Allow));
                    security.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null), FileSystemRights.ReadAndExecute, inheritance, PropagationFlags.None, AccessControlType.Allow));
                    directory.SetAccessControl(security);
                }

                _Results[directory.FullName] = secure ? "secured" : "created";
                return true;
            }
            catch (PlatformNotSupportedException)
            {
                // No ACLs on this host: the folder exists and keeps the host's permissions.
                _Results[directory.FullName] = "created (ACLs not supported on this host)";
                return true;
            }
            catch (Exception exception) when (!throwOnError)
            {
                _Results[directory.FullName] = "failed: " + exception.Message;
                logger?.Error($"Failed to secure the directory tree {directory.FullName}", exception);
                return false;
            }
        }

        /// <summary>
        /// Copies the security descriptor of a template folder onto a folder (created when missing).
        /// </summary>
        /// <param name="path">the folder</param>
        /// <param name="templatePath">the folder whose descriptor is copied</param>
        /// <param name="throwOnError">whether a failure is thrown rather than answered false</param>
        /// <param name="logger">receives what was done</param>
        public static bool SetExplicitSecurity(string path, string templatePath, bool throwOnError, ILog logger)
        {
            try
            {
                Directory.CreateDirectory(path);
                var security = Directory.GetAccessControl(templatePath);
                security.SetAccessRuleProtection(true, true);
                Directory.SetAccessControl(path, security);
                _Results[Path.GetFullPath(path)] = "secured like " + templatePath;
                return true;
            }
            catch (PlatformNotSupportedException)
            {
                _Results[Path.GetFullPath(path)] = "created (ACLs not supported on this host)";
                return true;
            }
            catch (Exception exception) when (!throwOnError)
            {
                logger?.Error($"Failed to set the security of {path} from {templatePath}", exception);
                return false;
            }
        }

        /// <summary>
        /// Logs what the last securing of a folder did.
        /// </summary>
        public static void ReportSecureDirectoryTreeResults(ILog logger, string path)
        {
            if (logger == null || string.IsNullOrEmpty(path))
            {
                return;
            }

            logger.Debug(_Results.TryGetValue(Path.GetFullPath(path), out string result)
                ? $"Directory tree {path}: {result}"
                : $"Directory tree {path} was not secured by this process");
        }

        #endregion
    }
}
