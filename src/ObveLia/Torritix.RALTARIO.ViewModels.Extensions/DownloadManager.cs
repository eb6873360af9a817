using System.Threading;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    public class DownloadManager
    {
        protected CancellationTokenSource _ctsDownload;

        /// <summary>
        /// Requests cancellation of the running download, if any
        /// </summary>
        public void CancelDownload()
        {
            // Does nothing before a token source exists. Cancel only signals the token.
            if (_ctsDownload != null)
            {
                _ctsDownload.Cancel();
            }
        }
    }
}
