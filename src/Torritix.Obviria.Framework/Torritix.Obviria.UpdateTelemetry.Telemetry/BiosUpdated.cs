/*
 * Describes a BIOS update result under the BiosUpdated tag: eight text fields go out as ordered
 * key-value pairs, while GetStateAsString renders the same fields as one "Name = value" line
 * joined by semicolons.
 */
using Torritix.Obviria.UpdateTelemetry.Platinum;
using System.Collections.Generic;

namespace Torritix.Obviria.UpdateTelemetry.Telemetry
{
public class BiosUpdated : ITelemetryEvent
{
public string EventTag
{
get { return "BiosUpdated"; }
}
public bool HasIncompleteData
{
// Only six fields are required; Attempt and Session are sent but not checked, so an event with
// both unset counts as complete and carries null values for them.
get { return (string.IsNullOrWhiteSpace(AppName) || string.IsNullOrWhiteSpace(AppVersion) || string.IsNullOrWhiteSpace(InstalledVersion) || string.IsNullOrWhiteSpace(ReleaseId) || string.IsNullOrWhiteSpace(ArgList) || string.IsNullOrWhiteSpace(SystemID)); }
}
public List<KeyValuePair<string, string>> EventData
{
get
{
return new List<KeyValuePair<string, string>>()
{
new KeyValuePair<string, string>("AppName", AppName),
new KeyValuePair<string, string>("AppVersion", AppVersion),
new KeyValuePair<string, string>("InstalledVersion", InstalledVersion),
new KeyValuePair<string, string>("ReleaseId", ReleaseId),
new KeyValuePair<string, string>("ArgList", ArgList),
new KeyValuePair<string, string>("SystemID", SystemID),
new KeyValuePair<string, string>("Attempt", Attempt),
new KeyValuePair<string, string>("Session", Session),
};
}
}
public string AppName { get; set; }
public string AppVersion { get; set; }
public string InstalledVersion { get; set; }
public string ReleaseId { get; set; }
public string ArgList { get; set; }
public string SystemID { get; set; }
public string Attempt { get; set; }
public string Session { get; set; }
public string GetStateAsString()
        {
            // Null fields concatenate as empty text, e.g. Attempt = null gives "...; Attempt = ;
            // Session = ...".
            return "AppName = " + AppName + "; AppVersion = " + AppVersion + "; InstalledVersion = " + InstalledVersion + "; ReleaseId = " + ReleaseId + "; ArgList = " + ArgList + "; SystemID = " + SystemID + "; Attempt = " + Attempt + "; Session = " + Session;
        }
}
}
