using Torritix.GUI.Core.Constants;
using System;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    public class DriverInformation : DriverUpdate
    {
        #region public Properties
        /// <summary>
        /// An ascending sort on this puts chipset drivers first; the category is compared
        /// case-insensitively. All other drivers share order 1.
        /// </summary>
        public int SortOrder
        {
            get
            {
                //sort it so the chipset driver goes first, since on deployments we need to install the chipset first before installing any other driver pack
                //if not the vPro driver pack and the new CS machines driver pack will sit until the chi
                if(DriverCategory.ToLower() == "chipset")
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
        }

        /// <summary>
        /// Category/type of driver
        /// </summary>
        public string DriverCategory
        {
            get; set;
        }

        /// <summary>
        /// This could be a or b or recommended or critical or OEm based tag
        /// </summary>
        public string ReleaseType
        {
            get; set;
        }

        /// <summary>
        /// Indicates if a catalogdriverpackage.1.xml exists for this driver version
        /// If value if greater than 0, then enable download button for driver version details
        /// </summary>
        public int PackageInformationCount
        {
            get; set;
        }

        #endregion

        public DriverInformation()
        {
            // This runs after the base constructor, so it overwrites the base defaults and adds
            // driver-specific ones such as Type driver.
            DriverCategory = string.Empty;
            State = DriverUpdateState.Unknown;
            Results = null;
            Name = string.Empty;
            FilePath = string.Empty;
            ReleaseType = string.Empty;
            Type = DriverUpdateType.driver;
            PackageInformationCount = 0;
        }

        /// <summary>
        /// Inspects the updated report stored in DriverUpdateResults to determine
        /// if the install was a success or not.
        /// </summary>
        public override bool IsResultSuccess
        {
            get
            {
                // Results must be assigned before this is read; otherwise it throws.
                if (Results == null)
                {
                    throw new Exception("Cannot calculate value, results never assigned.");
                }

                return GetDriverInstallResult(Results.ExitCode);
            }
        }

        /// <summary>
        /// This doesn't doesn't make sense for drivers.
        /// </summary>
        public override bool IsResultIsArgError
        {
            get
            {
                // Always false for drivers, whatever the exit code or log.
                return false;
            }
        }

        /// <summary>
        /// INSTALLUI_RUNTIME_ERROR,               0x80000001, "Failed to run installation." 
        /// INSTALLUI_INIT_ERROR,                  0x80000002, "Failed to initialize installation." 
        /// INSTALLUI_INSTALL_FILES_UNKNOWN_ERROR, 0x80000003, "Failed to install files due to unknown reasons." 
        /// INSTALLUI_REGISTER_SERVICE_ERROR,      0x80000004, "Failed to register services." 
        /// INSTALLUI_GETTING_DEVICE_ID_ERROR,     0x80000005, "Failed to get device IDs." 
        /// INSTALLUI_OS_NOT_SUPPORTED_ERROR,      0x80000006, "OS not supported." 
        /// INSTALLUI_NT4_NOT_SUPPORTED_ERROR,     0x80000007, "NT4 not supported." 
        /// INSTALLUI_INVALID_OS_ERROR,            0x80000008, "Unknown OS error." 
        /// INSTALLUI_OUT_OF_MEMORY_ERROR,         0x80000010, "Memory allocation error." 
        /// INSTALLUI_CREATE_SERVICE_ERROR,        0x80000009, "Failed to register services." 
        /// INSTALLUI_PNP_UI_INSTALL_ERROR,        0x8000000a, "UI install error." 
        /// INSTALLUI_ABOUT_INVALID_OS_ERROR,      0x8000000b, "Invalid OS." 
        /// INSTALLUI_CUSTOM_INSTALL_ERROR,        0x8000000c, "Custom installation error."
        /// </summary>
        private bool GetDriverInstallResult(int exitCode)
        {
            // Only the high byte decides. Codes whose top byte is 0x80, such as 0x80000006, fail;
            // 0, 2 and every other value count as success.
            bool result = true; //success
            byte[] b = new byte[4];

            for (int i = 0; i < 4; ++i)
            {
                // Byte i holds bits 8i to 8i+7, so b[3] is the most significant byte. The mask
                // keeps negative codes within byte range.
                b[i] = Convert.ToByte((exitCode >> (8 * i)) & 0xFF);
            }
           
            if (b[3] == 0x80) //first byte of a 32 bit number, an error was encountered based on the adjacent error above.
            {
                result = false;
            }

            return result;
        }
    }
}
