namespace Torritix.Obviria.Update.Operations.Domain.Legacy_DCU.UpdatesAnalyzer
{
    /// <summary>
    /// Unknown is zero, so a default-initialized value means no match kind was assigned; the values
    /// are not flags.
    /// </summary>
    internal enum DchDeviceMatchType
    {
        Unknown         = 0,
        BasePCI         = 1, // 'Supported.Device' corresponding to the base device (PCI VenID & DevID) in DevIDMatchTable
        BaseGeneric     = 2, // 'Supported.Device' corresponding to the generic standard device
        Component       = 3, // 'Supported.Device' corresponding to the component (SubVenID & SubDevID) in DevIDMatchTable
        Extension       = 4, // 'Supported.Device' corresponding to the extension component
        Appx            = 5  // 'Supported.Device' corresponding to an application
    }
}
