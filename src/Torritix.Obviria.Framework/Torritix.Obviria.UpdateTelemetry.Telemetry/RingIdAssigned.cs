/*
 * Reports a ring id under the RingIdAssigned tag along with app name and version, sent as three
 * ordered key-value pairs, and treats the event as incomplete unless all three hold non-whitespace
 * text.
 */
using Torritix.Obviria.UpdateTelemetry.Platinum;
using System.Collections.Generic;

namespace Torritix.Obviria.UpdateTelemetry.Telemetry
{
public class RingIdAssigned : ITelemetryEvent
{
public string EventTag
{
get { return "RingIdAssigned"; }
}
public bool HasIncompleteData
{
get { return (string.IsNullOrWhiteSpace(AppName) || string.IsNullOrWhiteSpace(AppVersion) || string.IsNullOrWhiteSpace(RingId)); }
}
public List<KeyValuePair<string, string>> EventData
{
get
{
// Order of pairs is fixed: AppName, AppVersion, RingId.
return new List<KeyValuePair<string, string>>()
{
new KeyValuePair<string, string>("AppName", AppName),
new KeyValuePair<string, string>("AppVersion", AppVersion),
new KeyValuePair<string, string>("RingId", RingId)
};
}
}
public string AppName { get; set; }
public string AppVersion { get; set; }
public string RingId { get; set; }
public string GetStateAsString()
        {
            return "AppName = " + AppName + "; AppVersion = " + AppVersion + "; RingId = " + RingId;
        }
}
}
