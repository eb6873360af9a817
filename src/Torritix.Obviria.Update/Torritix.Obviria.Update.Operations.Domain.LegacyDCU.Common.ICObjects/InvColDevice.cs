using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common.ICObjects
{
    /// <summary>
    /// One device entry of the inventory collector data, with its own display, its applications and
    /// its list of hardware IDs.
    /// </summary>
    public class InvColDevice
    {
        #region Member Variables

        private InvColDisplay _dmDisplay = new InvColDisplay();
        private List<InvColApplication> _deviceApplications = new List<InvColApplication>();
        /// <summary>
        /// The lists start empty so Equals can compare HardwareIDs without a null check. The string
        /// properties below have no initial value and start as null.
        /// </summary>
        private List<string> _deviceHardwareIds = new List<string>();

        #endregion

        #region Constructor/Destructor

        public InvColDevice()
        {
        }
        #endregion

        #region Public Properties

        public InvColDisplay DMDisplay
        {
            get { return _dmDisplay; }
            set { _dmDisplay = value; }
        }

        public List<InvColApplication> DeviceApplications
        {
            get { return _deviceApplications; }
            set { _deviceApplications = value; }
        }

        public List<string> HardwareIDs
        {
            get { return _deviceHardwareIds; }
            set { _deviceHardwareIds = value; }
        }
        /// <summary>
        /// Get/Set the Bus Id.
        /// </summary>
        public String Bus { 
            get; 
            set; 
        }

        /// <summary>
        /// Get/Set the Device Id.
        /// </summary>
        public String Device
        {
            get;
            set;
        }

        /// <summary>
        /// Get/Set the Function.
        /// </summary>
        public String Function
        {
            get;
            set;
        }

        /// <summary>
        /// Get/Set the Component ID.
        /// </summary>
        public String ComponentID
        {
            get;
            set;
        }

        /// <summary>
        /// Get/Set the Display.
        /// </summary>
        public String Display
        {
            get;
            set;
        }

        /// <summary>
        /// Get/Set the Vendor ID.
        /// </summary>
        public String VendorID
        {
            get;
            set;
        }

        /// <summary>
        /// Get/Set the Device ID.
        /// </summary>
        public String DeviceID
        {
            get;
            set;
        }

        /// <summary>
        /// Get/Set the Sub-Device ID.
        /// </summary>
        public String SubDeviceID
        {
            get;
            set;
        }

        /// <summary>
        /// Get/Set the Sub-Vendor ID.
        /// </summary>
        public String SubVendorID
        {
            get;
            set;
        }

        /// <summary>
        /// Get/Set the Service Tag.
        /// </summary>
        public String ServiceTag
        {
            get;
            set;
        }

        /// <summary>
        /// Get/Set the Plug and Play (PnP) Id.
        /// </summary>
        public String PnpID
        {
            get;
            set;
        }

        /// <summary>
        /// Get/Set the ACPI Id.
        /// </summary>
        public String AcpiID
        {
            get;
            set;
        }

        /// <summary>
        /// Get/Set the Plug and Play Product Id.
        /// </summary>
        public String PnpProductID
        {
            get;
            set;
        }

        /// <summary>
        /// Get/Set the Hardware Id.
        /// </summary>
        public String HardwareID
        {
            get;
            set;
        }

        /// <summary>
        /// Get/Set the Software Component Class Id.
        /// </summary>
        public String SoftwareComponentClassID
        {
            get;
            set;
        }

        /// <summary>
        /// Get/Set the Package Family Name
        /// </summary>
        public String PackageFamilyName
        {
            get;
            set;
        }

        /// <summary>
        /// Get/Set the Extension Id
        /// </summary>
        public String ExtensionID
        {
            get;
            set;
        }
        
        #endregion

        /// <summary>
        /// Compares every string property and then the HardwareIDs list, stopping at the first
        /// difference. DMDisplay and DeviceApplications take no part. This overload does not
        /// override Object.Equals or GetHashCode, so Distinct, hash sets and List.Contains still
        /// compare by reference. The argument must not be null, since its members are read
        /// directly.
        /// </summary>
        public bool Equals(InvColDevice device)
        {
            //Check whether the object reference equals
            if (ReferenceEquals(this, device))
            {
                return true;
            }

            //Check whether the member properties are equals
            if (Bus != device.Bus)
            {
                return false;
            }
            // As with Bus, string == is ordinal and case-sensitive, and null differs from empty,
            // so a property never assigned does not match one set to an empty string.
            if (Device != device.Device)
            {
                return false;
            }

            if (Function != device.Function)
            {
                return false;
            }

            if (ComponentID != device.ComponentID)
            {
                return false;
            }

            if (Display != device.Display)
            {
                return false;
            }

            if (VendorID != device.VendorID)
            {
                return false;
            }

            if (DeviceID != device.DeviceID)
            {
                return false;
            }

            if (SubDeviceID != device.SubDeviceID)
            {
                return false;
            }

            if (SubVendorID != device.SubVendorID)
            {
                return false;
            }

            if (ServiceTag != device.ServiceTag)
            {
                return false;
            }

            if (PnpID != device.PnpID)
            {
                return false;
            }

            if (AcpiID != device.AcpiID)
            {
                return false;
            }

            if (PnpProductID != device.PnpProductID)
            {
                return false;
            }

            if (HardwareID != device.HardwareID)
            {
                return false;
            }

            if (SoftwareComponentClassID != device.SoftwareComponentClassID)
            {
                return false;
            }

            if (PackageFamilyName != device.PackageFamilyName)
            {
                return false;
            }

            if (ExtensionID != device.ExtensionID)
            {
                return false;
            }

            // Order matters: the same IDs in a different order make the devices unequal. Both
            // lists must be non-null, because SequenceEqual throws on a null sequence.
            if (!this.HardwareIDs.SequenceEqual(device.HardwareIDs))
            {
                return false;
            }

            return true;
        }
    }
}
