/*
 * Defines a telemetry sink with one Send overload per event type plus a heartbeat. The methods
 * return void, so callers get no result or failure back. The interface extends IDisposable so the
 * owner can release the provider.
 */
using System;
using Torritix.Obviria.UpdateTelemetry.Telemetry;

namespace Torritix.Obviria.UpdateTelemetry
{
    public interface ITelemetryProvider : IDisposable
    {
        void Send(UpdateStarted updateStarted);
        void Send(UpdateFailed updateFailed);
        void Send(UpdateCompleted updateCompleted);
        void SendHeartbeat();
        void Send(DownloadStarted downloadStarted);
        void Send(DownloadCompleted downloadCompleted);
        void Send(DownloadFailed downloadFailed);
        void Send(BiosUpdated biosUpdated);
        void Send(RingIdAssigned ringIdAssigned);
        void Send(ApplicationHeartbeat applicationHeartbeat);
        void Send(BKCComplianceData bkcComplianceData);
        void Send(NCUpdateListData ncUpdateListData);
        void Send(ApplicationOneTimePing applicationOneTimePing);
    }
}
