using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.ServiceModel;
using Torritix.Obviria.Logger;

namespace Torritix.Obviria.ServiceShell.Core.Channels.ValidatedNamedPipe
{
    /// <summary>
    /// Security checks of the caller of a service operation: the caller's rights (the Windows identity the
    /// channel carries) and the calling process that announced itself on its session (main module, initial sequence).
    /// </summary>
    public static class ValidatedNamedPipeInit
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ValidatedNamedPipeInit));

        private static readonly Dictionary<string, KeyValuePair<string, long>> _CallingProcesses =
            new Dictionary<string, KeyValuePair<string, long>>(StringComparer.Ordinal);

        /// <summary>
        /// True when the caller of the current operation is an administrator. False when the channel carries no
        /// Windows identity (anonymous callers, TCP without transport security).
        /// </summary>
        public static bool IsClientHavingAdminRights()
        {
            try
            {
                var identity = ServiceSecurityContext.Current?.WindowsIdentity;
                if (identity == null || identity.IsAnonymous || !identity.IsAuthenticated)
                {
                    return false;
                }

                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch (Exception ex)
            {
                _Logger.Warn("Unable to check the rights of the client", ex);
                return false;
            }
        }

        /// <summary>
        /// Records the calling process of the current session: its main module and the first sequence number
        /// of its messages.
        /// </summary>
        public static void InitializeCallingProcess(string mainModuleName, long initialSequence)
        {
            if (string.IsNullOrWhiteSpace(mainModuleName))
            {
                throw new ArgumentException("The main module name is required", nameof(mainModuleName));
            }

            if (initialSequence < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(initialSequence), initialSequence, "The initial sequence cannot be negative");
            }

            var session = OperationContext.Current?.SessionId ?? string.Empty;
            lock (_CallingProcesses)
            {
                _CallingProcesses[session] = new KeyValuePair<string, long>(mainModuleName, initialSequence);
            }

            _Logger.Info($"Calling process '{mainModuleName}' initialized its session");
        }
    }
}
