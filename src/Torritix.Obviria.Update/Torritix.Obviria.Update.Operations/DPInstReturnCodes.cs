namespace Torritix.Obviria.Update.Operations
{
    public static class DPInstReturnCodes
    {
        //Driver Package Installation Return Codes
        public static readonly int DataSize = 4; //Driver Package Installation Return Codes Size
        public static readonly int DriverPkgInstalled = 0; //Driver Package Installation Successful
        public static readonly int DriverPkgsCopied = 1; //Driver Packages copied to DP Store
        public static readonly int DriverPkgFailed = 2; //Driver Package Installation Failed
        public static readonly int DriverPkgFailedInstallOrRestart = 3; //Driver Package Installation Failed or restart required
    }
}
