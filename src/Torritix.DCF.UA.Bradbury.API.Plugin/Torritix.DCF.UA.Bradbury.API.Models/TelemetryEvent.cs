/*
 * Settable record of an event tag, a telemetry type and a string-to-string map of event details.
 */
using Torritix.DCF.UA.Bradbury.API.Interfaces.Enums;
using System.Collections.Generic;

namespace Torritix.DCF.UA.Bradbury.API.Models
{
    public class TelemetryEvent
    {
        public string EventTag { get; set; }

        public Dictionary<string, string> EventInfo { get; set; }

        public TelemetryType TelemetryType { get; set; }
    }
}
