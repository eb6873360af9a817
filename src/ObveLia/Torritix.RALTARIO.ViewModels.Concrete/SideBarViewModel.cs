/*
 * Gathers hardware and OS facts for the side bar through several management-service queries, turns
 * them into model, service tag, BIOS, OS and system-type properties, then builds a feedback link
 * from the same values and reads the update-check dates. The constructor fixes the order:
 * GetSystemDetails must run before SetFeedbackLinkValues, which reads ModelName, ServiceTag, Bios
 * and OsInfo and rewrites Bios and OsInfo in URL-escaped form. Each query helper returns null on
 * failure, and every consumer checks for null, so a missing source only leaves its properties
 * unset.
 */
using System;
using System.Text.RegularExpressions;
using Torritix.App.Core;
using Torritix.App.Core.Configuration;
using Torritix.App.Core.ServiceAccessor;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.Obviria.UpdateClient;
using Torritix.Obviria.Update;
using Torritix.Obviria.WindowsManagement;
using Torritix.RALTARIO.ViewModels.Base;
using Torritix.GUI.Core.Extensions;
using Torritix.GUI.Core;
using Torritix.GUI.Core.ModelId;
using Constants = Torritix.GUI.Core.Constants;

namespace Torritix.RALTARIO.ViewModels.Concrete
{
    public sealed class SideBarViewModel : SideBarViewModelBase
    {
        /// <summary>
        /// Matches, ignoring case, any model name that contains "venue" followed anywhere later by
        /// "pro"; GetSystemType lets such a match decide TABLET ahead of any chassis check.
        /// </summary>
        private const string REGEX_TABLET = @"(venue.*pro.*)";

        /// <summary>
        /// The feedback link is built from properties that GetSystemDetails fills, so moving
        /// SetFeedbackLinkValues before it would encode those unset values as "NULL".
        /// </summary>
        public SideBarViewModel()
        {
            GetSystemDetails();
            RefreshLastCheckDate();
            RefreshLastUpdateDate();
            SetFeedbackLinkValues();
        }

        /// <summary>
        /// Rereads only the two update dates; model, BIOS, OS, system type and the feedback link
        /// keep the values set by the constructor.
        /// </summary>
        public override void Refresh()
        {
            RefreshLastCheckDate();
            RefreshLastUpdateDate();
        }

        /// <summary>
        /// Get System Details like model info, model id
        /// </summary>
        private void GetSystemDetails()
        {
            _logger.Info("Get System Details");
            // LAPTOP is the fallback when no enclosure data arrives or none of the reported
            // chassis codes is a defined SystemChassisType value.
            Constants.SystemChassisType systemChassisType = Constants.SystemChassisType.LAPTOP;

            ComputerSystemModel computerSystemModel = GetComputerSystemModelDetails();
            if (computerSystemModel != null)
            {
                _logger.Info("ComputerSystemModel is not null");
                _logger.Info("SMBIOS Product Name: " + computerSystemModel.Model);
                ModelId = ModelIdExtraction.GetModelId(computerSystemModel.Model);
                // When ModelId comes back blank, the raw SMBIOS model string becomes ModelName;
                // otherwise the name extracted from that string is used.
                ModelName = string.IsNullOrWhiteSpace(ModelId) ? computerSystemModel.Model : ModelIdExtraction.GetModelName(computerSystemModel.Model);
                _logger.Info("Model Name: " + ModelName);
                _logger.Info("Model Id: " + ModelId);
            }
            else
            {
                _logger.Info("ComputerSystemModel is null");
            }

            Win32_BIOSModel win32_BiosModel = GetWin32BIOSModelDetails();
            if (win32_BiosModel != null)
            {
                _logger.Info("Win32BIOSModel is not null");
                // ServiceTag is kept out of the log line below, which prints asterisks in its
                // place.
                ServiceTag = win32_BiosModel.SerialNumber;
                Bios = win32_BiosModel.SMBIOSBIOSVersion;
                _logger.Info("Serial Number: ******* BIOS Version: " + Bios);
            }
            else
            {
                _logger.Info("Win32BIOSModel is null");
            }

            Win32_OperatingSystemModel _win32OperatingSystemModel = GetWin32OperatingSystemModelDetails();
            if (_win32OperatingSystemModel != null)
            {
                _logger.Info("Win32OperatingSystemModel is not null");
                // OsInfo is caption, architecture and version joined by single spaces, e.g.
                // "Windows 10 Pro", "64-bit" and "10.0.19045" give "Windows 10 Pro 64-bit
                // 10.0.19045".
                OsInfo = string.Format("{0} {1} {2}", _win32OperatingSystemModel.Caption, _win32OperatingSystemModel.OSArchitecture, _win32OperatingSystemModel.Version);
                _logger.Info("Operating System Info: " + OsInfo);
            }
            else
            {
                _logger.Info("Win32OperatingSystemModel is null");
            }

            Win32_SystemEnclosureModel[] win32SystemEnclosureModel = GetWin32SystemEnclosureModelDetails();
            if (win32SystemEnclosureModel != null)
            {
                _logger.Info("Win32SystemEnclosureModel is not null");
                foreach (Win32_SystemEnclosureModel model in win32SystemEnclosureModel)
                {
                    // Every chassis code of every enclosure is tested and each defined one
                    // overwrites the previous, so the last defined code seen wins; defined codes A
                    // then B end as B.
                    foreach (Win32_SystemEnclosureModel.ChassisTypesValues val in model.ChassisTypes)
                    {
                        // Enum.IsDefined on the cast value checks that the numeric code exists in
                        // SystemChassisType, so codes this enum does not list are skipped.
                        if (Enum.IsDefined(typeof(Constants.SystemChassisType), (Constants.SystemChassisType)val))
                        {
                            systemChassisType = (Constants.SystemChassisType)val;
                        }
                    }
                }
                _logger.Info("System Chassis Type: " + systemChassisType.ToString());
            }
            else
            {
                _logger.Info("Win32SystemEnclosureModel is null");
            }

            try
            {
                // SystemType keeps its default when ModelName is empty, for instance when the
                // computer system query returned null.
                if (!string.IsNullOrEmpty(ModelName))
                {
                    _logger.Info("Model Name: " + ModelName + "System Chassis Type: " + systemChassisType.ToString());
                    SystemType = GetSystemType(ModelName, systemChassisType);
                    _logger.Info("System Type: " + SystemType.ToString());
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error Occurred while getting SystemType.", ex);
            }
        }

        /// <summary>
        /// The model name decides first: a tablet match returns TABLET whatever the chassis;
        /// otherwise the chassis maps to a system type, with tower, mini-tower and any unlisted
        /// chassis giving DESKTOP. A non-matching name with the fallback LAPTOP chassis gives
        /// LAPTOP.
        /// </summary>
        private Constants.SystemType GetSystemType(string modelName, Constants.SystemChassisType systemChassisType)
        {
            Constants.SystemType systemType = Constants.SystemType.DESKTOP;

            if (Regex.IsMatch(modelName, REGEX_TABLET, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant))
            {
                systemType = Constants.SystemType.TABLET;
            }
            else
            {
                switch (systemChassisType)
                {
                    case Constants.SystemChassisType.TOWER:
                    case Constants.SystemChassisType.MINI_TOWER:
                        systemType = Constants.SystemType.DESKTOP;
                        break;
                    case Constants.SystemChassisType.NOTEBOOK:
                    case Constants.SystemChassisType.HAND_HELD:
                    case Constants.SystemChassisType.SUB_NOTEBOOK:
                        systemType = Constants.SystemType.NOTEBOOK;
                        break;
                    case Constants.SystemChassisType.SERVER:
                        systemType = Constants.SystemType.SERVER;
                        break;
                    case Constants.SystemChassisType.LAPTOP:
                    case Constants.SystemChassisType.PORTABLE:
                        systemType = Constants.SystemType.LAPTOP;
                        break;
                    default:
                        systemType = Constants.SystemType.DESKTOP;
                        break;
                }
            }
            return systemType;
        }

        /// <summary>
        /// Opens a fresh UpdateClient for one read and disposes it; on any failure the date becomes
        /// DateTime.MaxValue, so the property always receives a value.
        /// </summary>
        private void RefreshLastCheckDate()
        {
            try
            {
                using (UpdateClient updateClient = new UpdateClient(App.ApplicationInfo))
                {
                    LastCheckForUpdates = updateClient.GetLastCheck();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                LastCheckForUpdates = DateTime.MaxValue;
            }
        }

        /// <summary>
        /// Same pattern as RefreshLastCheckDate, for the last install date, again falling back to
        /// DateTime.MaxValue.
        /// </summary>
        private void RefreshLastUpdateDate()
        {
            try
            {
                using (UpdateClient updateClient = new UpdateClient(App.ApplicationInfo))
                {
                    LastInstallUpdates = updateClient.GetLastUpdate();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                LastInstallUpdates = DateTime.MaxValue;
            }
        }

        /// <summary>
        /// Sets the values in the feedback link.
        /// </summary>
        private void SetFeedbackLinkValues()
        {
            try
            {
                string version = string.Empty;
                Version v = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                version = String.Format("{0}.{1}.{2}", v.Major.ToString(), v.Minor.ToString(), v.Build.ToString());
                AppLanguageId = ResourceLookUps.LoadResource<int>("localFeedbackLanguageId", App.Current);

                Version = EncodeLinkValue(version);
                ModelValue = EncodeLinkValue(ModelName);
                Svctag = EncodeLinkValue(ServiceTag);
                // Bios and OsInfo are overwritten with their escaped form, so after construction
                // they hold URL-encoded text, e.g. "Windows 10 Pro 64-bit" becomes
                // "Windows%2010%20Pro%2064-bit".
                Bios = EncodeLinkValue(Bios);
                OsInfo = EncodeLinkValue(OsInfo);
                OsLanguageSetting = EncodeLinkValue(System.Threading.Thread.CurrentThread.CurrentUICulture.Name);

                // FeedbackURL is a composite format string; arguments 0 to 6 are, in order,
                // language id, app version, model, service tag, BIOS, OS info and the UI culture
                // name.
                FeedbackLinkUrl = string.Format(DCUCfg.FeedbackURL, AppLanguageId, Version, ModelValue, Svctag, Bios, OsInfo, OsLanguageSetting);
            }
            catch (Exception ex)
            {
                // Whatever values were set before the failure are attached to the exception data
                // so the logged error carries them; FeedbackLinkUrl is then left unset.
                ex.Data.Add("LanguageId", AppLanguageId.ToString());
                ex.Data.Add("AppVersion", Version);
                ex.Data.Add("Model", ModelValue);
                ex.Data.Add("ServiceTag", Svctag);
                ex.Data.Add("BiosVersion", Bios);
                ex.Data.Add("OsInfo", OsInfo);
                ex.Data.Add("OsLanguage", OsLanguageSetting);
                _logger.Error("Error Occurred.", ex);
            }
        }

        /// <summary>
        /// Encodes the link value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        private string EncodeLinkValue(string value)
        {
            // Null, empty and whitespace-only input all give the literal text "NULL", so no link
            // segment is empty; other input is trimmed and percent-escaped, e.g. " A 1 " becomes
            // "A%201".
            if (String.IsNullOrEmpty(value) || String.IsNullOrEmpty(value.Trim()))
            { return "NULL"; }
            else
            { return Uri.EscapeDataString(value.Trim()); }
        }

        /// <summary>
        /// Fetches ComputerSystemModel from WMI service
        /// </summary>
        /// <returns>ComputerSystemModel</returns>
        private ComputerSystemModel GetComputerSystemModelDetails()
        {
            _logger.Info("Entering GetComputerSystemModelDetails method");
            ComputerSystemModel computerSystemModel = null;
            try
            {
                // The lambda stores the fetched model in the local above; if the handler throws,
                // the catch logs and returns null, which GetSystemDetails reads as no data.
                new ServiceHandler<IComputerSystem>(ServiceFactoryPool.Get("WindowsManagement.Principal"))
                    .ExecuteCommand(T => computerSystemModel = T.Get(), 3);

                return computerSystemModel;
            }
            catch (Exception ex)
            {
                _logger.Error("Error Occurred in GetComputerSystemModelDetails method.", ex);
                return null;
            }
        }

        /// <summary>
        /// Fetches Win32_BIOSModel from WMI service
        /// </summary>
        /// <returns>Win32_BIOSModel</returns>
        private Win32_BIOSModel GetWin32BIOSModelDetails()
        {
            _logger.Info("Entering GetWin32BIOSModelDetails method");
            Win32_BIOSModel win32BIOSModel = null;
            try
            {
                // Same fetch pattern for BIOS data, yielding null on any failure.
                new ServiceHandler<IWin32_BIOS>(ServiceFactoryPool.Get("WindowsManagement.Principal"))
                    .ExecuteCommand(T => win32BIOSModel = T.Get(), 3);

                return win32BIOSModel;
            }
            catch (Exception ex)
            {
                _logger.Error("Error Occurred in GetWin32BIOSModelDetails method.", ex);
                return null;
            }
        }

        /// <summary>
        /// Fetches Win32_OperatingSystemModel from WMI service
        /// </summary>
        /// <returns>Win32_OperatingSystemModel</returns>
        private Win32_OperatingSystemModel GetWin32OperatingSystemModelDetails()
        {
            _logger.Info("Entering GetWin32OperatingSystemModelDetails method");
            Win32_OperatingSystemModel win32OperatingSystemModel = null;
            try
            {
                // Same fetch pattern for operating system data, yielding null on any failure.
                new ServiceHandler<IWin32_OperatingSystem>(ServiceFactoryPool.Get("WindowsManagement.Principal"))
                    .ExecuteCommand(T => win32OperatingSystemModel = T.Get(), 3);

                return win32OperatingSystemModel;
            }
            catch (Exception ex)
            {
                _logger.Error("Error Occurred in GetWin32OperatingSystemModelDetails method.", ex);
                return null;
            }
        }

        /// <summary>
        /// Fetches Win32_SystemEnclosureModel from WMI service
        /// </summary>
        /// <returns>Win32_SystemEnclosureModel</returns>
        private Win32_SystemEnclosureModel[] GetWin32SystemEnclosureModelDetails()
        {
            _logger.Info("Entering GetWin32SystemEnclosureModelDetails method");
            Win32_SystemEnclosureModel[] win32SystemEnclosureModel = null;
            try
            {
                // Returns an array because several enclosures can be reported; GetSystemDetails
                // scans all of them.
                new ServiceHandler<IWin32_SystemEnclosure>(ServiceFactoryPool.Get("WindowsManagement.Principal"))
                    .ExecuteCommand(T => win32SystemEnclosureModel = T.Get(), 3);

                return win32SystemEnclosureModel;
            }
            catch (Exception ex)
            {
                _logger.Error("Error Occurred in GetWin32SystemEnclosureModelDetails method.", ex);
                return null;
            }
        }
    }
}
