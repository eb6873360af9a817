using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>How the application runs.</summary>
    public static class ApplicationRuntime
    {
        private const int APPMODEL_ERROR_NO_PACKAGE = 15700;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetCurrentPackageFullName(ref int packageFullNameLength, StringBuilder packageFullName);

        /// <summary>
        /// Whether the application runs packaged (in an app container, the "Universal" client). Where the call is
        /// not there (older Windows, or no Windows), it is not.
        /// </summary>
        public static bool IsContainerized
        {
            get
            {
                try
                {
                    int length = 0;
                    return GetCurrentPackageFullName(ref length, null) != APPMODEL_ERROR_NO_PACKAGE;
                }
                catch (DllNotFoundException)
                {
                    return false;
                }
                catch (EntryPointNotFoundException)
                {
                    return false;
                }
            }
        }
    }
}
