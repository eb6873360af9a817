/*
 * Holds one application entry of the inventory collector data as a plain property bag with no
 * logic. Every string starts empty and DMDisplay starts as a fresh InvColDisplay, so a new
 * instance can be read without null checks.
 */
namespace Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common.ICObjects
{
    #region InvColApplication
    public class InvColApplication
    {
        #region Member Variables

        /// <summary>
        /// Each instance owns its own display object until the setter replaces it.
        /// </summary>
        private InvColDisplay _dmDisplay = new InvColDisplay();
        private string _componentType = string.Empty;
        private string _version = string.Empty;
        private string _packageVersion = string.Empty;
        private string _subComponentID = string.Empty;
        /// <summary>
        /// Nothing here keeps this string and DMDisplay.Text in step; each is set and read on its
        /// own.
        /// </summary>
        private string _display = string.Empty;
        private string _inboxDriver = string.Empty;
        
        #endregion

        #region Constructor/Destructor
        public InvColApplication()
        {
        }
        #endregion

        #region Public Properties

        public InvColDisplay DMDisplay
        {
            get { return _dmDisplay; }
            set { _dmDisplay = value; }
        }

        public string ComponentType
        {
            get { return _componentType; }
            set { _componentType = value; }
        }

        /// <summary>
        /// Get/Set the version.
        /// </summary>
        public string Version
        {
            get { return _version; }
            // Setters store the value as given, so assigning null replaces the empty default,
            // unlike InvColDisplay.Text, which turns null into an empty string.
            set { _version = value; }
        }

        /// <summary>
        /// Get/Set the package version.
        /// </summary>
        public string PackageVersion
        {
            get { return _packageVersion; }
            set { _packageVersion = value; }
        }

        /// <summary>
        /// Get/Set the name.
        /// </summary>
        public string Display
        {
            get { return _display; }
            set { _display = value; }
        }

        /// <summary>
        /// Get/Set the Sub-component ID.
        /// </summary>
        public string SubComponentID
        {
            get { return _subComponentID; }
            set { _subComponentID = value; }
        }

        /// <summary>
        /// Get/Set the Inbox Driver.
        /// </summary>
        public string InboxDriver
        {
            get { return _inboxDriver; }
            set { _inboxDriver = value; }
        }
        #endregion
    }
    #endregion
}
