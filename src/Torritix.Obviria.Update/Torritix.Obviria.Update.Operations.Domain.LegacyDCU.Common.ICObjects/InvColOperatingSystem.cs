using System.Collections.Generic;

namespace Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common.ICObjects
{
    /// <summary>
    /// This class represents the inventory collector operating system xml node.
    /// Example:
    /// <OperatingSystem code="WS08R2" vendor="Microsoft(R) Corporation"
    /// majorVersion="6" minorVersion="1"
    /// spMajorVersion="0" spMinorVersion="0"
    /// buildNumber="7600" arch="64 bit">
    /// </summary>
    public class InvColOperatingSystem
    {
        #region Private Fields

        /// <summary>
        /// Starts as an empty list, but the setter accepts null and stores it as given.
        /// </summary>
        private List<InvColDisplay> _dmDisplay = new List<InvColDisplay>();
        private string _code = string.Empty;
        private string _vendor = string.Empty;
        private string _arch = string.Empty;
        /// <summary>
        /// Version parts are kept as the text read from the node, not as numbers. Nothing here
        /// parses them or checks their range, and the setters store null as given.
        /// </summary>
        private string _majorVersion = string.Empty;
        private string _minorVersion = string.Empty;
        private string _spMajorVersion = string.Empty;
        private string _spMinorVersion = string.Empty;
        private string _buildNumber = string.Empty;

        #endregion

        #region Constructor/Destructor

        public InvColOperatingSystem()
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// This node holds the displays of the Operating Systems
        /// </summary>
        public List<InvColDisplay> DMDisplays
        {
            get { return _dmDisplay; }
            set { _dmDisplay = value; }
        }

        /// <summary>
        /// This attribute holds the OperatingSystemType. This is most importantly used to identify which payload should be
        /// used to the an applicable system
        /// </summary>
        public string Code
        {
            get { return _code; }
            set { _code = value; }
        }

        /// <summary>
        /// This attribute holds the name of operating system manufacturer
        /// </summary>
        public string Vendor
        {
            get { return _vendor; }
            set { _vendor = value; }
        }

        /// <summary>
        /// This attribute specifies whether operating sytsem is 32 bit or 64 bit
        /// </summary>
        public string Arch
        {
            get { return _arch; }
            set { _arch = value; }
        }

        /// <summary>
        /// This attribute specifies the OS major version. e.g. for Vista 6.0, the major version is 6
        /// </summary>
        public string MajorVersion
        {
            get { return _majorVersion; }
            set { _majorVersion = value; }
        }

        /// <summary>
        /// This attribute specifies the OS minor version. e.g. for Vista 6.0, the minor version is 0
        /// </summary>
        public string MinorVersion
        {
            get { return _minorVersion; }
            set { _minorVersion = value; }
        }

        /// <summary>
        /// Returns the Operating System version as "major.minor".
        /// </summary>
        public string Version
        {
            get
            {
                // Built on every read from the two string fields, with no parsing. Major "6" and
                // minor "1" give "6.1", and two empty fields give ".".
                return string.Format("{0}.{1}", MajorVersion, MinorVersion);
            }
        }

        /// <summary>
        /// This attribute specifies the SP major version i.e. Service Pack version
        /// </summary>
        public string SPMajorVersion
        {
            get { return _spMajorVersion; }
            set { _spMajorVersion = value; }
        }

        /// <summary>
        /// This attribute specifies the SP minor version
        /// </summary>
        public string SPMinorVersion
        {
            get { return _spMinorVersion; }
            set { _spMinorVersion = value; }
        }

        /// <summary>
        /// This attribute specifies the build number
        /// </summary>
        public string BuildNumber
        {
            get { return _buildNumber; }
            set { _buildNumber = value; }
        }
        #endregion
    }
}
