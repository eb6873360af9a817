/*
 * Loads the system inventory from the update service and turns it into display rows: an
 * operating-system row first, then one row per device of a recognized kind. Rows are collected in
 * a local list and assigned to DetailListing only at the end, whether the list is full, partial or
 * empty. Exceptions from the work are caught, logged and mapped to a localized
 * InventoryScanWarningMessage. UpdateDeviceDetailsInfo fills the fields shared by all device kinds
 * from the device's first application entry, and the loop adds the one identifier specific to each
 * kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torritix.App.Core;
using Torritix.App.Core.ServiceAccessor;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.Obviria.Update;
using Torritix.Obviria.UpdateClient;
using Torritix.Obviria.WindowsManagement;
using Torritix.RALTARIO.ViewModels.Base;
using Torritix.GUI.Core.Extensions;

namespace Torritix.RALTARIO.ViewModels.Concrete
{
    public sealed class SystemDetailsViewModel : SystemDetailsViewModelBase
    {
        /// <summary>
        /// Being async void, callers cannot await this or observe its errors; the outcome shows
        /// only through IsLoading, DetailListing and InventoryScanWarningMessage.
        /// </summary>
        public override async void GetInventoryData()
        {
            List<SystemDetailsEntryItem> resultList = new List<SystemDetailsEntryItem>();         
            // The old rows are cleared before the service call, so the view is empty while
            // loading.
            DetailListing?.Clear();

            try
            {
                var result = default(OperationResult);
                var inventoryData = default(InventoryData);
                var extendedInventoryData = default(ExtendedApplicableUpdatesData);

                InstanceHandler iH = new InstanceHandler(App.ApplicationInfo);
                IsLoading = true;

                await iH.ExecuteClientTask(delegate (UpdateClient client)
                {
                    // The delegate blocks on GetInventoryDataAsync through .Result with no
                    // cancellation token, so a failure here can surface wrapped in an
                    // AggregateException, which a catch below handles.
                    result = client.GetInventoryDataAsync(CancellationToken.None, new Progress<OperationProgress>()).Result;

                    // The result is expected as plain InventoryData or
                    // ExtendedApplicableUpdatesData; when it is neither, both locals stay null and
                    // the else branch further down reports an unsupported system.
                    inventoryData = result as InventoryData;

                    if (inventoryData == null)
                    {
                        extendedInventoryData = result as ExtendedApplicableUpdatesData;

                        if (extendedInventoryData == null)
                        {
                            return;
                        }
                    }
                }, true);

                IsLoading = false;

                // An extended result flagged ATTEMPT_RECATALOG_REMOTELY is turned into a
                // RemoteDownloadException so it reaches the network-error message in its catch; no
                // rows are built.
                if ((extendedInventoryData != null) && extendedInventoryData.TestAnyAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.ATTEMPT_RECATALOG_REMOTELY))
                {
                    throw new RemoteDownloadException();
                }

                // Rows come only from plain InventoryData; an extended result without the flag
                // also lands in the else branch and gets the unsupported-catalog warning.
                if (inventoryData != null && inventoryData.Inventory != null)
                {
                    string osInfo = string.Empty;

                    if (inventoryData.Inventory.OperatingSystem != null)
                    {
                        SystemDetailsEntryItem OSDetailsEntry = new SystemDetailsEntryItem();
                        ServiceHandler<IWin32_OperatingSystem> serviceHandler = new ServiceHandler<IWin32_OperatingSystem>(ServiceFactoryPool.Get("WindowsManagement.Principal"));
                        // The OS caption comes from the management service rather than the
                        // inventory, which supplies version and architecture.
                        serviceHandler.ExecuteCommand(T =>
                        {
                            Win32_OperatingSystemModel oprtatingSystemModel = T.Get();
                            osInfo = oprtatingSystemModel.Caption;
                        }, 3);

                        OSDetailsEntry.ComponentType = App.LoadResource<string>("localSysDetailsOS");

                        // Version gets a service-pack suffix only when SpVersion has text: "6.1"
                        // with SpVersion "1" gives "6.1(SP 1)"; a null Version without a service
                        // pack becomes "".
                        if (string.IsNullOrWhiteSpace(inventoryData.Inventory.OperatingSystem.SpVersion))
                        {
                            OSDetailsEntry.Version = inventoryData.Inventory.OperatingSystem.Version ?? "";
                        }
                        else
                        {
                            OSDetailsEntry.Version = inventoryData.Inventory.OperatingSystem.Version + "(SP " + inventoryData.Inventory.OperatingSystem.SpVersion + ")";
                        }

                        if (string.IsNullOrWhiteSpace(osInfo))
                        {
                            osInfo = App.LoadResource<string>("localMicrosoftWindows");
                        }

                        // Display is the caption, or the localized fallback, followed by the
                        // architecture in parentheses, e.g. "Windows 10 Pro (64-bit)".
                        OSDetailsEntry.Display = string.Format("{0} ({1})", osInfo, inventoryData.Inventory.OperatingSystem.Architecture);

                        resultList.Add(OSDetailsEntry);
                    }
                    // Each device is tested against the kinds in this order and only the first
                    // matching branch runs; a device of any other kind adds no row. Each branch
                    // copies one kind-specific identifier onto the shared row: device id, hardware
                    // id, service tag, package family name, extension id or software component
                    // class id.
                    foreach (var inventoryDevice in inventoryData.Inventory.DeviceList)
                    {
                        if (inventoryDevice is InventoryPciDevice)
                        {
                            var pciDevice = inventoryDevice as InventoryPciDevice;

                            SystemDetailsEntryItem deviceDetails;

                            UpdateDeviceDetailsInfo(pciDevice, out deviceDetails);

                            deviceDetails.Device = pciDevice.DeviceId;
                            resultList.Add(deviceDetails);
                        }
                        else if (inventoryDevice is InventoryAcpiPnpDevice)
                        {
                            var acpiPnpDevice = inventoryDevice as InventoryAcpiPnpDevice;

                            SystemDetailsEntryItem deviceDetails;
                            UpdateDeviceDetailsInfo(acpiPnpDevice, out deviceDetails);

                            deviceDetails.HardwareID = acpiPnpDevice.HardwareId;
                            resultList.Add(deviceDetails);
                        }
                        else if (inventoryDevice is InventoryComponentDevice)
                        {
                            var componentDevice = inventoryDevice as InventoryComponentDevice;

                            SystemDetailsEntryItem deviceDetails;
                            UpdateDeviceDetailsInfo(componentDevice, out deviceDetails);

                            deviceDetails.ServiceTag = componentDevice.ServiceTag;
                            resultList.Add(deviceDetails);
                        }
                        else if (inventoryDevice is InventoryApplicationComponentDevice)
                        {
                            var appComponentDevice = inventoryDevice as InventoryApplicationComponentDevice;

                            SystemDetailsEntryItem deviceDetails;
                            UpdateDeviceDetailsInfo(appComponentDevice, out deviceDetails);

                            deviceDetails.PackageFamilyName = appComponentDevice.PackageFamilyName;
                            resultList.Add(deviceDetails);
                        }
                        else if (inventoryDevice is InventoryExtensionDevice)
                        {
                            var inventoryExtensionDevice = inventoryDevice as InventoryExtensionDevice;

                            SystemDetailsEntryItem deviceDetails;
                            UpdateDeviceDetailsInfo(inventoryExtensionDevice, out deviceDetails);

                            deviceDetails.ExtensionID = inventoryExtensionDevice.ExtensionID;
                            resultList.Add(deviceDetails);
                        }
                        else if (inventoryDevice is InventorySoftwareComponentDevice)
                        {
                            var inventorySoftwareComponentDevice = inventoryDevice as InventorySoftwareComponentDevice;

                            SystemDetailsEntryItem deviceDetails;
                            UpdateDeviceDetailsInfo(inventorySoftwareComponentDevice, out deviceDetails);

                            deviceDetails.SoftwareComponentClassID = inventorySoftwareComponentDevice.SoftwareComponentClassID;
                            resultList.Add(deviceDetails);
                        }
                    }
                }
                else
                {
                    _logger.Error("Unable to retrieve system inventory information");
                    // Reached both when no inventory came back and when the result was extended
                    // data, so both cases show the same warning.
                    InventoryScanWarningMessage = App.LoadResource<string>("localScanSystemNotSupportedByAvailableCatalogs");
                }
            }
            catch (ServiceBusyException sbe)
            {
                _logger.Error(sbe.Message, sbe);
                InventoryScanWarningMessage = App.LoadResource<string>("localInventoryCollectorServiceBusyWarning");
            }
            catch (RemoteDownloadException re)
            {
                _logger.Error(re.Message, re);
                InventoryScanWarningMessage = App.LoadResource<string>("localNetworkConnectionErrorMessage");
            }
            catch (OperationCanceledException oce)
            {
                _logger.Error(oce.Message, oce);
                InventoryScanWarningMessage = App.LoadResource<string>("localCancelling");
            }
            catch (ServiceBlockedException sprEx)
            {
                // A blocked service shows the same busy warning as a busy service.
                _logger.Error(sprEx.Message, sprEx);
                InventoryScanWarningMessage = App.LoadResource<string>("localInventoryCollectorServiceBusyWarning");
            }
            catch (AggregateException ag)
            {
                // A cancellation inside the blocked task arrives wrapped, so the inner exception
                // decides between the cancelled notice and the general progress warning.
                if (ag.InnerException is UpdateOperationCancellationException)
                {
                    InventoryScanWarningMessage = App.LoadResource<string>("localOperationCancelledInfo");
                    _logger.Info("Service operation has been canceled. Service is available now.");
                }
                else
                {
                    InventoryScanWarningMessage = App.LoadResource<string>("localProblemCheckingOperationProgressWarning");
                    _logger.Error("Error occurred while checking if the service operation has completed.", ag);
                    _logger.Warn("Exiting checking for service busy state.");
                }
            }
            catch (Exception ex)
            {
                // An exception wrapping another is classified by helper checks in this order:
                // busy, remote download, cancellation, blocked service, otherwise the no-inventory
                // warning; the logged text is the message those checks hand back. An exception
                // with no inner exception is only logged and sets no warning text.
                string message = string.Empty;
                if (ex.InnerException != null)
                {
                    if (ServiceBusyException.IsServiceBusyException(ex, ref message))
                    {
                        _logger.Error(message, ex);
                        InventoryScanWarningMessage = App.LoadResource<string>("localInventoryCollectorServiceBusyWarning");
                    }
                    else if (RemoteDownloadException.IsRemoteDownloadException(ex, out message))
                    {
                        _logger.Error(message, ex);
                        InventoryScanWarningMessage = App.LoadResource<string>("localNetworkConnectionErrorMessage");
                    }
                    else if (ExceptionUtility.CheckExceptionType<OperationCanceledException>(ex, out message))
                    {
                        _logger.Error(message, ex);
                        InventoryScanWarningMessage = App.LoadResource<string>("localCancelling");
                    }
                    else if (ServiceBlockedException.IsExceptionServiceInit(ex))
                    {
                        _logger.Error(ex.Message, ex);
                        InventoryScanWarningMessage = App.LoadResource<string>("localInventoryCollectorServiceBusyWarning");
                    }
                    else
                    {
                        _logger.Error(message, ex);
                        InventoryScanWarningMessage = App.LoadResource<string>("localSysDetailsNoInventory");
                    }
                }
                else
                {
                    _logger.Error(ex.Message, ex);
                }
            }
            // Runs on every handled path, clearing the loading flag even when an exception skipped
            // the earlier reset, and publishes whatever rows were collected, possibly none.
            IsLoading = false;
            DetailListing = resultList;
        }

        /// <summary>
        /// Fills the fields shared by all device kinds from the first entry of Application only;
        /// First() throws InvalidOperationException on an empty list, which stops the device loop
        /// and ends in the general catch.
        /// </summary>
        private static void UpdateDeviceDetailsInfo(InventoryDevice inventoryDevice, out SystemDetailsEntryItem deviceDetails)
        {
            deviceDetails = new SystemDetailsEntryItem();

            string componentType = inventoryDevice.Application.First().ComponentType.ToString();

            // The enum name of the component type selects a localized label under
            // "localSysDetails" plus that name, e.g. a type named Driver looks up
            // "localSysDetailsDriver"; TryFindResource returns null for a missing key, and the raw
            // enum name is kept.
            string updateTypeFromResource = (string)App.Current.TryFindResource("localSysDetails" + componentType);

            if (updateTypeFromResource != null)
            {
                componentType = updateTypeFromResource;
            }

            deviceDetails.ComponentType = componentType;
            // A package version of "0" makes the plain Version show instead: PackageVersion "0"
            // with Version "1.2.3" gives "1.2.3", while any other PackageVersion is shown as is.
            deviceDetails.Version = (inventoryDevice.Application.First().PackageVersion == "0") ? inventoryDevice.Application.First().Version : inventoryDevice.Application.First().PackageVersion;
            // Display is the device description; the caller sets the kind-specific identifier
            // after this returns.
            deviceDetails.Display = inventoryDevice.Description;
        }
    }
}
