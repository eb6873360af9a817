namespace Torritix.DCF.UA.Bradbury.API.Models
{
    /// <summary>
    /// Progress of the item being downloaded or installed.
    /// </summary>
    public class DriverInstallationInfo
    {
        public long BytesDownloaded { get; set; }

        public int CurrentItem { get; set; }

        public long TotalBytesToDownload { get; set; }

        public int TotalItems { get; set; }

        public string ProgressItemId { get; set; }

        public string ProgressItemName { get; set; }

        public long ProgressSequence { get; set; }
    }
}
