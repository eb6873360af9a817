/*
 * Byte-backed driver package status; SystemRestartRequired2 (192) holds both the 128 and 64 bits.
 */
namespace Torritix.Obviria.Update.Operations
{
    public enum FailedOrRestart: byte
    {
        DriverPkgSucceeded = 0,
        DriverPkgFailedToInstall = 128,
        SystemRestartRequired1 = 64,
        SystemRestartRequired2 = 192
    }
}
