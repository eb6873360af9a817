/*
 * Reports a download start under the DownloadStarted tag with five text fields sent as ordered
 * key-value pairs; unlike the completion event it carries no file hash.
 */
using Torritix.Obviria.UpdateTelemetry.Platinum;
using System.Collections.Generic;

namespace Torritix.Obviria.UpdateTelemetry.Telemetry
{
public class DownloadStarted : ITelemetryEvent
{
public string EventTag
{
get { return "DownloadStarted"; }
}
public bool HasIncompleteData
{
// Each of the five fields must hold a non-whitespace character, so Url = " " makes the event
// incomplete.
get { return (string.IsNullOrWhiteSpace(AppName) || string.IsNullOrWhiteSpace(AppVersion) || string.IsNullOrWhiteSpace(FileName) || string.IsNullOrWhiteSpace(ReleaseId) || string.IsNullOrWhiteSpace(Url)); }
}
public List<KeyValuePair<string, string>> EventData
{
get
{
// Url is keyed as "URL".
return new List<KeyValuePair<string, string>>()
{
new KeyValuePair<string, string>("AppName", AppName),
new KeyValuePair<string, string>("AppVersion", AppVersion),
new KeyValuePair<string, string>("FileName", FileName),
new KeyValuePair<string, string>("ReleaseId", ReleaseId),
new KeyValuePair<string, string>("URL", Url)
};
}
}
public string AppName { get; set; }
public string AppVersion { get; set; }
public string FileName { get; set; }
public string ReleaseId { get; set; }
public string Url { get; set; }
public string GetStateAsString()
        {
            return "AppName = " + AppName + "; AppVersion = " + AppVersion + "; FileName = " + FileName + "; ReleaseId = " + ReleaseId + "; Url = " + Url;
        }
}
}
