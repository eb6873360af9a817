/*
 * Component update categories numbered 0 to 5, with Unknown as 6.
 */
namespace Torritix.Obviria.Update.Operations.Domain.LegacyDCU.UpdatesAnalyzer.UpdateObjects
{
    public enum ComponentUpdateType
    {
        Application = 0,
        BIOS = 1,
        Driver = 2,
        Firmware = 3,
        Patch = 4,
        Utility = 5,
        Unknown = 6
    }

}
