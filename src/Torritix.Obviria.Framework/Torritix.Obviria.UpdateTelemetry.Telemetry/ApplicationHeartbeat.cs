/*
 * Holds the app name and version for the ApplicationHeartbeat event, returns them as two ordered
 * key-value pairs, and counts the event incomplete when either is null, empty or whitespace only.
 */
using Torritix.Obviria.UpdateTelemetry.Platinum;
using System.Collections.Generic;

namespace Torritix.Obviria.UpdateTelemetry.Telemetry
{
public class ApplicationHeartbeat : ITelemetryEvent
{
public string EventTag
{
get { return "ApplicationHeartbeat"; }
}
public bool HasIncompleteData
{
get { return (string.IsNullOrWhiteSpace(AppName) || string.IsNullOrWhiteSpace(AppVersion)); }
}
public List<KeyValuePair<string, string>> EventData
{
get
{
// Built fresh on each read; editing it leaves the properties unchanged.
return new List<KeyValuePair<string, string>>()
{
new KeyValuePair<string, string>("AppName", AppName),
new KeyValuePair<string, string>("AppVersion", AppVersion)
};
}
}
public string AppName { get; set; }
public string AppVersion { get; set; }
public string GetStateAsString()
        {
            return "AppName = " + AppName + "; AppVersion = " + AppVersion;
        }
}
}
