/*
 * Sends an app name, version and a single NCUpdateList string under the NCUpdateList tag, flagging
 * the event incomplete if any of the three is null, empty or whitespace only.
 */
using Torritix.Obviria.UpdateTelemetry.Platinum;
using System.Collections.Generic;

namespace Torritix.Obviria.UpdateTelemetry.Telemetry
{
public class NCUpdateListData : ITelemetryEvent
{
public string EventTag
{
get { return "NCUpdateList"; }
}
public bool HasIncompleteData
{
get { return (string.IsNullOrWhiteSpace(AppName) || string.IsNullOrWhiteSpace(AppVersion) || string.IsNullOrWhiteSpace(NCUpdateList)); }
}
public List<KeyValuePair<string, string>> EventData
{
get
{
// The whole list travels as one value; any inner structure is whatever the caller put into the
// string.
return new List<KeyValuePair<string, string>>()
{
new KeyValuePair<string, string>("AppName", AppName),
new KeyValuePair<string, string>("AppVersion", AppVersion),
new KeyValuePair<string, string>("NCUpdateList", NCUpdateList)
};
}
}
public string AppName { get; set; }
public string AppVersion { get; set; }
public string NCUpdateList { get; set; }
public string GetStateAsString()
        {
            return "AppName = " + AppName + "; AppVersion = " + AppVersion + "; NCUpdateList=" + NCUpdateList;
        }
}
}
