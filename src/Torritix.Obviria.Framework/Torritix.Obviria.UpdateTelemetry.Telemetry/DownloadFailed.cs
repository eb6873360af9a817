/*
 * Reports a failed download under the DownloadFailed tag, with eight text fields sent as ordered
 * key-value pairs in the order AppName, AppVersion, FailureCode, FileHash, FileName, FileSize,
 * ReleaseId, URL.
 */
using Torritix.Obviria.UpdateTelemetry.Platinum;
using System.Collections.Generic;

namespace Torritix.Obviria.UpdateTelemetry.Telemetry
{
public class DownloadFailed : ITelemetryEvent
{
public string EventTag
{
get { return "DownloadFailed"; }
}
public bool HasIncompleteData
{
// All eight are required, tested with IsNullOrEmpty, so whitespace-only values pass: FileSize = ""
// fails, FileSize = " " passes.
get { return (string.IsNullOrEmpty(AppName) || string.IsNullOrEmpty(AppVersion) || string.IsNullOrEmpty(FailureCode) || string.IsNullOrEmpty(FileHash) || string.IsNullOrEmpty(FileName) || string.IsNullOrEmpty(FileSize) || string.IsNullOrEmpty(ReleaseId) || string.IsNullOrEmpty(Url)); }
}
public List<KeyValuePair<string, string>> EventData
{
get
{
// Key "URL" carries the Url property; FileSize and FailureCode go out as the given text, unparsed.
return new List<KeyValuePair<string, string>>()
{
new KeyValuePair<string, string>("AppName", AppName),
new KeyValuePair<string, string>("AppVersion", AppVersion),
new KeyValuePair<string, string>("FailureCode", FailureCode),
new KeyValuePair<string, string>("FileHash", FileHash),
new KeyValuePair<string, string>("FileName", FileName),
new KeyValuePair<string, string>("FileSize", FileSize),
new KeyValuePair<string, string>("ReleaseId", ReleaseId),
new KeyValuePair<string, string>("URL", Url)
};
}
}
public string AppName { get; set; }
public string AppVersion { get; set; }
public string FailureCode { get; set; }
public string FileHash { get; set; }
public string FileName { get; set; }
public string FileSize { get; set; }
public string ReleaseId { get; set; }
public string Url { get; set; }
public string GetStateAsString()
        {
            return "AppName = " + AppName + "; AppVersion = " + AppVersion + "; FailureCode = " + FailureCode + "; FileHash = " + FileHash + "; FileName = " + FileName + "; FileSize = " + FileSize + "; ReleaseId = " + ReleaseId + "; Url = " + Url;
        }
}
}
