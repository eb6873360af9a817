/*
 * Names the telemetry kinds, with Unknown as the zero default.
 */
using UpdateTelemetry.Principal;

namespace Torritix.Obviria.UpdateTelemetry.Platinum
{
    public enum TelemetryType
    {
        Unknown = 0,
        Simple,
        Complex
    }

}
