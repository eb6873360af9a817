/*
 * Reports a finished update under the UpdateCompleted tag with fourteen text fields, from
 * component identity and return codes to catalog, system and ring details. EventData sends all
 * fourteen as ordered key-value pairs, HasIncompleteData decides whether the event is complete,
 * and GetStateAsString renders the same fields as one text line.
 */
using Torritix.Obviria.UpdateTelemetry.Platinum;
using System.Collections.Generic;

namespace Torritix.Obviria.UpdateTelemetry.Telemetry
{
public class UpdateCompleted : ITelemetryEvent
{
public string EventTag
{
get { return "UpdateCompleted"; }
}
public bool HasIncompleteData
{
// Twelve fields must hold non-whitespace text; Attempt and Session are excluded, so they may be
// null and still be sent. For example, ExecutionReturnCode = "0" passes, but CustomReturnData = ""
// marks the event incomplete.
get { return (string.IsNullOrWhiteSpace(AppName) || string.IsNullOrWhiteSpace(AppVersion) || string.IsNullOrWhiteSpace(ComponentId) || string.IsNullOrWhiteSpace(ComponentType) || string.IsNullOrWhiteSpace(CustomReturnData) || string.IsNullOrWhiteSpace(ExecutionReturnCode) || string.IsNullOrWhiteSpace(InstalledVersion) || string.IsNullOrWhiteSpace(ReleaseId) || string.IsNullOrWhiteSpace(ArgList) || string.IsNullOrWhiteSpace(CustomCatalog) || string.IsNullOrWhiteSpace(SystemID) || string.IsNullOrWhiteSpace(RingEnabled)); }
}
public List<KeyValuePair<string, string>> EventData
{
get
{
// Pair order matches the property order, ending with Attempt and Session; ArgList is included here
// but not in UpdateFailed.
return new List<KeyValuePair<string, string>>()
{
new KeyValuePair<string, string>("AppName", AppName),
new KeyValuePair<string, string>("AppVersion", AppVersion),
new KeyValuePair<string, string>("ComponentId", ComponentId),
new KeyValuePair<string, string>("ComponentType", ComponentType),
new KeyValuePair<string, string>("CustomReturnData", CustomReturnData),
new KeyValuePair<string, string>("ExecutionReturnCode", ExecutionReturnCode),
new KeyValuePair<string, string>("InstalledVersion", InstalledVersion),
new KeyValuePair<string, string>("ReleaseId", ReleaseId),
new KeyValuePair<string, string>("ArgList", ArgList),
new KeyValuePair<string, string>("CustomCatalog", CustomCatalog),
new KeyValuePair<string, string>("SystemID", SystemID),
new KeyValuePair<string, string>("RingEnabled", RingEnabled),
new KeyValuePair<string, string>("Attempt", Attempt),
new KeyValuePair<string, string>("Session", Session),
};
}
}
public string AppName { get; set; }
public string AppVersion { get; set; }
public string ComponentId { get; set; }
public string ComponentType { get; set; }
public string CustomReturnData { get; set; }
public string ExecutionReturnCode { get; set; }
public string InstalledVersion { get; set; }
public string ReleaseId { get; set; }
public string ArgList { get; set; }
public string CustomCatalog { get; set; }
public string SystemID { get; set; }
public string RingEnabled { get; set; }
public string Attempt { get; set; }
public string Session { get; set; }
/// <summary>
/// Nulls appear as empty text after each "=", so the line always lists all fourteen names.
/// </summary>
public string GetStateAsString()
        {
            return "AppName = " + AppName + "; AppVersion = " + AppVersion + "; ComponentId = " + ComponentId + "; ComponentType = " + ComponentType + "; CustomReturnData = " + CustomReturnData + "; ExecutionReturnCode = " + ExecutionReturnCode + "; InstalledVersion = " + InstalledVersion + "; ReleaseId = " + ReleaseId + "; ArgList = " + ArgList + ";  CustomCatalog = " + CustomCatalog + "; SystemID = " + SystemID + "; RingEnabled = " + RingEnabled + "; Attempt = " + Attempt + "; Session = " + Session;
        }
}
}
