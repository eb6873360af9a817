namespace Torritix.DCF.UA.Bradbury.API.Models
{
    /// <summary>
    /// Why a request failed: the exception type, its message, and whether a retry with other input may succeed.
    /// </summary>
    public class ErrorInfo
    {
        public string Code { get; set; }

        public string Message { get; set; }

        public bool IsRecoverable { get; set; }
    }
}
