/*
 * Reports an update start under the UpdateStarted tag with nine text fields, sent as ordered
 * key-value pairs, and requires all nine before the event counts as complete.
 */
using Torritix.Obviria.UpdateTelemetry.Platinum;
using System.Collections.Generic;

namespace Torritix.Obviria.UpdateTelemetry.Telemetry
{
public class UpdateStarted : ITelemetryEvent
{
public string EventTag
{
get { return "UpdateStarted"; }
}
public bool HasIncompleteData
{
// The check is mixed: the first five fields use IsNullOrEmpty and the last four
// IsNullOrWhiteSpace, so ComponentId = " " passes while ReleaseId = " " makes the event
// incomplete.
get { return (string.IsNullOrEmpty(AppName) || string.IsNullOrEmpty(AppVersion) || string.IsNullOrEmpty(ComponentId) || string.IsNullOrEmpty(ComponentType) || string.IsNullOrEmpty(InstalledVersion) || string.IsNullOrWhiteSpace(ReleaseId) || string.IsNullOrWhiteSpace(CustomCatalog) || string.IsNullOrWhiteSpace(SystemID) || string.IsNullOrWhiteSpace(RingEnabled)); }
}
public List<KeyValuePair<string, string>> EventData
{
get
{
// Sent without CustomReturnData, ExecutionReturnCode, Attempt or Session, which the completion
// event adds.
return new List<KeyValuePair<string, string>>()
{
new KeyValuePair<string, string>("AppName", AppName),
new KeyValuePair<string, string>("AppVersion", AppVersion),
new KeyValuePair<string, string>("ComponentId", ComponentId),
new KeyValuePair<string, string>("ComponentType", ComponentType),
new KeyValuePair<string, string>("InstalledVersion", InstalledVersion),
new KeyValuePair<string, string>("ReleaseId", ReleaseId),
new KeyValuePair<string, string>("CustomCatalog", CustomCatalog),
new KeyValuePair<string, string>("SystemID", SystemID),
new KeyValuePair<string, string>("RingEnabled", RingEnabled),
};
}
}
public string AppName { get; set; }
public string AppVersion { get; set; }
public string ComponentId { get; set; }
public string ComponentType { get; set; }
public string InstalledVersion { get; set; }
public string ReleaseId { get; set; }
public string CustomCatalog { get; set; }
public string SystemID { get; set; }
public string RingEnabled { get; set; }
public string GetStateAsString()
        {
            // Null fields show as empty text, so all nine names always appear in the line.
            return "AppName = " + AppName + "; AppVersion = " + AppVersion + "; ComponentId = " + ComponentId + "; ComponentType = " + ComponentType + "; InstalledVersion = " + InstalledVersion + "; ReleaseId = " + ReleaseId + "; CustomCatalog = " + CustomCatalog + "; SystemID = " + SystemID + "; RingEnabled = " + RingEnabled;
        }
}
}
