/*
 * Holds completion and fatal-error callbacks passed in at construction, along with a worker thread
 * and a guard flag. TryCancel tries to abort that worker when the guard allows it.
 */
using Torritix.Obviria.Logger;
using Torritix.GUI.Core;
using Torritix.GUI.Core.Constants;
using System;
using System.Threading;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    public class InventoryComponentUpdate
    {
        public InventoryComponentUpdate(InternalUpdateCompletedCallback completedCallback,
            InternalUpdateFatalErrorCallback errorCallback)
        {
            _completedCallback = completedCallback;
            _fatalErrorCallback = errorCallback;
        }

        #region Private Member Functions

        protected readonly ILog _logger = LogManager.GetLogger(typeof(InventoryComponentUpdate));

        private InternalUpdateCompletedCallback _completedCallback = null;
        private InternalUpdateFatalErrorCallback _fatalErrorCallback = null;

        private Thread _worker = null;
        private bool _dontAbort = false;

        private string _icDestinationPath = string.Empty;

        #endregion Private Member Functions

        #region Public Member Functions
        /// <summary>
        /// Attempts to cancel the check for updates.
        /// </summary>
        /// <returns>
        /// True if an abort of the worker thread was attempted, false if cancel not possible.
        /// </returns>
        /// <remarks>Attempts to kill the worker thread.</remarks>
        public bool TryCancel()
        {
            bool was_canceled = false;

            // Aborting is tried only when the guard flag is clear and a worker exists; otherwise
            // nothing happens and false is returned.
            if (!_dontAbort && _worker != null)
            {
                try
                {
                    _worker.Abort();
                }
                catch (Exception ex)
                {
                    // Any exception from Abort is logged at info level and not rethrown to the
                    // caller.
                    _logger.Info("Exception Occurred", ex);
                }
                finally
                {
                    // Set in finally, so true comes back even when Abort threw; it means an abort
                    // was attempted, not that the thread has stopped.
                    was_canceled = true;
                }
            }

            return was_canceled;
        }
        #endregion
    }
}
