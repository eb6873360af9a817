namespace Torritix.Obviria.Update
{
    /// <summary>
    /// Succeeded is 11 and zero is InvalidProtocol, so an unset code reads as a failure, not
    /// success.
    /// </summary>
    public enum ReturnCode
    {
        //A single update failure 
        InvalidProtocol = 0,
        InvalidPath = 1,
        ChecksumFailed = 2,
        SignatureFailed = 3,
        DownloadFailed = 4,
        CopyFailed = 5,
        ExtractionFailed = 6,
        BackupFailed = 7,
        RestoreFailed = 8,
        FileStatusUpdationFailed = 9,
        Failed = 10,
        Succeeded = 11,

        //A single update file failure
        InvalidFileExtension = 12,

        // Special non error returncode
        InventoryCollectorUptodate = 13,
        DemoModeEnabled = 14,
        InValidArguments = 15
    }
}
