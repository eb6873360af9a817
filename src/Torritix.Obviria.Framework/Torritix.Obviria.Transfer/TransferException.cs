using System;

namespace Torritix.Obviria.Transfer
{
    /// <summary>
    /// A transfer refused by the server (HTTP/FTP status code and description).
    /// </summary>
    [Serializable]
    public class TransferException : Exception
    {
        public TransferException(string message, int statusCode) : base(message)
        {
            StatusCode = statusCode;
        }

        public int StatusCode { get; }
    }
}
