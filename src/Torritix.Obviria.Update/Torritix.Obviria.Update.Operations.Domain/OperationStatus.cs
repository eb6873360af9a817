/*
 * Carries an operation's result as a return code, a message and a download size.
 */
namespace Torritix.Obviria.Update.Operations.Domain
{
    public class ICOperationInfo
    {
        public ReturnCode ReturnCode { get; set; }
        public string Message { get; set; }

        public long DownloadSize
        {
            get;
            set;
        }
    }
}
