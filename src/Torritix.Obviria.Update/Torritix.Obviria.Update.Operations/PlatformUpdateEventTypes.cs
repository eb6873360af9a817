namespace Torritix.Obviria.Update.Operations
{
    /// <summary>
    /// The EventType property of an UpdateEvents instance (root\Torritix\PlatformUpdateEvents), written by
    /// <see cref="PlatformUpdateEventsProvider.Update_UpdateEventsWmiClass"/> when an install starts, succeeds or fails.
    /// </summary>
    public enum EventType
    {
        /// <summary>The install started.</summary>
        Started = 0,
        /// <summary>The install succeeded.</summary>
        SUCCESS = 1,
        /// <summary>The install failed (name as the callers write it).</summary>
        FAULURE = 2
    }

    /// <summary>
    /// The ComponentType property of an UpdateEvents instance: parsed from the package's ComponentType name.
    /// </summary>
    public enum EventComponentType
    {
        /// <summary>BIOS.</summary>
        BIOS = 1,
        /// <summary>Driver.</summary>
        Driver = 2,
        /// <summary>Firmware.</summary>
        Firmware = 3,
        /// <summary>Application.</summary>
        Application = 4
    }
}
