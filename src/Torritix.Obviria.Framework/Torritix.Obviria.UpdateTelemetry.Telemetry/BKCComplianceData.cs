/*
 * Reports an app name, version and penetration rate under the BKCCompliance tag, sending the three
 * as ordered key-value pairs and flagging the event incomplete if any is null, empty or whitespace
 * only.
 */
using Torritix.Obviria.UpdateTelemetry.Platinum;
using System.Collections.Generic;

namespace Torritix.Obviria.UpdateTelemetry.Telemetry
{
public class BKCComplianceData : ITelemetryEvent
{
public string EventTag
{
get { return "BKCCompliance"; }
}
public bool HasIncompleteData
{
// The rate is plain text, so "0" or "0%" counts as present; only blank values fail.
get { return (string.IsNullOrWhiteSpace(AppName) || string.IsNullOrWhiteSpace(AppVersion) || string.IsNullOrWhiteSpace(PenetrationRate)); }
}
public List<KeyValuePair<string, string>> EventData
{
get
{
return new List<KeyValuePair<string, string>>()
{
new KeyValuePair<string, string>("AppName", AppName),
new KeyValuePair<string, string>("AppVersion", AppVersion),
new KeyValuePair<string, string>("PenetrationRate", PenetrationRate)
};
}
}
public string AppName { get; set; }
public string AppVersion { get; set; }
public string PenetrationRate { get; set; }
public string GetStateAsString()
        {
            return "AppName = " + AppName + "; AppVersion = " + AppVersion + "; PenetrationRate=" + PenetrationRate;
        }
}
}
