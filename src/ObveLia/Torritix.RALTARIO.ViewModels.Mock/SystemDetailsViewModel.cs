/*
 * Gives the system-details view a fixed inventory without querying the machine. The constructor
 * builds the list and assigns it to the base DetailListing, so the data is present as soon as the
 * instance exists.
 */
namespace Torritix.RALTARIO.ViewModels.Mock
{
    using System;
    using System.Collections.Generic;

    using Torritix.RALTARIO.ViewModels.Interface;

    using Torritix.RALTARIO.ViewModels.Base;
    using Torritix.RALTARIO.ViewModels.Extensions;

    using Torritix.GUI.Core.Constants;
    using Torritix.GUI.Core.Extensions;

    /// <summary>
    /// SystemDetailsViewModel
    /// </summary>
    /// <seealso cref="Torritix.RALTARIO.ViewModels.Base.SystemDetailsViewModelBase" />
    public sealed class SystemDetailsViewModel : SystemDetailsViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SystemDetailsViewModel"/> class.
        /// </summary>
        public SystemDetailsViewModel()
        {
            // Holds seven entries: one operating system, one BIOS and five drivers. Only the
            // driver rows carry a Device value; the operating system and BIOS rows leave it empty.
            // Several drivers share version 10.0.15063.0, so version alone does not tell rows
            // apart.
            List<SystemDetailsEntryItem> mockDetails = new List<SystemDetailsEntryItem>
            {
                new SystemDetailsEntryItem()
                {
                    // ComponentType is the grouping text, with one of three values: "Operating
                    // System", "BIOS" or "Driver". Display is the name shown, and Version is a
                    // free-form string rather than a parsed version.
                    ComponentType = "Operating System",
                    Device = "",
                    Display = "Microsoft Windows 10 Enterprise (x64)",
                    Version = "10.0"
                },
                new SystemDetailsEntryItem()
                {
                    ComponentType = "BIOS",
                    Device = "",
                    Display = "BIOS",
                    Version = "A08"
                },
                new SystemDetailsEntryItem()
                {
                    ComponentType = "Driver",
                    Device = "8C02",
                    Display = "Standard SATA AHCI Controller Driver",
                    Version = "10.0.15063.0"
                },
                new SystemDetailsEntryItem()
                {
                    ComponentType = "Driver",
                    Device = "8168",
                    Display = "Realtek PCIe GBE Family Controller Driver",
                    Version = "9.1.406.2015"
                },
                new SystemDetailsEntryItem()
                {
                    ComponentType = "Driver",
                    Device = "0402",
                    Display = "Intel(R) HD Graphics Driver",
                    Version = "10.18.15.4248"
                },
                new SystemDetailsEntryItem()
                {
                    ComponentType = "Driver",
                    Device = "8C20",
                    Display = "High Definition Audio Controller Driver",
                    Version = "10.0.15063.0"
                },
                new SystemDetailsEntryItem()
                {
                    ComponentType = "Driver",
                    Device = "8C31",
                    Display = "Intel(R) USB 3.0 extensible Host Controller - 1.0 (Microsoft) Driver",
                    Version = "10.0.15063.0"
                },
            };

            // Assigned once in the constructor. Nothing else in this class changes the listing
            // later, so it shows the same seven rows for the lifetime of the instance.
            DetailListing = mockDetails;
        }
    }
}
