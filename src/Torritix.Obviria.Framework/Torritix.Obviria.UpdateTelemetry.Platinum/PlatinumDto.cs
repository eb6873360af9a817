/*
 * Sends this event's tag, info dictionary and telemetry type as a JSON notification through a
 * state monitor fetched once for the type, returning true once sent and logged, or false after
 * logging any exception.
 */
using Torritix.Obviria.Configuration;
using Torritix.Obviria.FrameworkCore.Serialization;
using Torritix.Obviria.Logger;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Torritix.Obviria.UpdateTelemetry.Platinum
{
public class DTPTelemetryEvents
{
public string EventTag { get; set; }
public Dictionary<string, string> EventInfo { get; set; }
public TelemetryType TelemetryType { get; set; }

private static readonly ILog _Logger = LogManager.GetLogger(typeof(DTPTelemetryEvents));
private static readonly ServiceStateMonitor _monitor = StateMonitorFactory.GetInstance();

public bool TriggerDTPTelemetryEvent()
{
bool result = false;

try
{                        
// Message is the notification type name, one semicolon, then this object's JSON; the calling
// thread then blocks 300 ms before logging.
string telemetryEvents = ServiceStateMonitor.SSMNotificationTypes.DTP_TELEMETRY_EVENT.ToString() + ";" + Json.SerializeJSON<DTPTelemetryEvents>(this);

_monitor.SendNotification(telemetryEvents);

Thread.Sleep(300);

_Logger.Info("DTP_TELEMETRY_EVENT has been send to Bradbury Subagent with Content = " + telemetryEvents);

result = true;
}
catch (Exception exp)
{
result = false;

_Logger.Error(exp.Message, exp);
}

return result;
}
}
}
