namespace Torritix.DCF.UA.Bradbury.API.Interfaces.Enums
{
    /// <summary>
    /// Kind of a telemetry event relayed from the update service (mirror of Torritix.Obviria.UpdateTelemetry.Platinum.TelemetryType).
    /// </summary>
    public enum TelemetryType
    {
        Unknown = 0,
        Simple,
        Complex
    }
}
