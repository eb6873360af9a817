namespace Torritix.RALTARIO.ViewModels.Extensions
{
    /// <summary>
    /// Class containing whatever the system detected was
    /// installed on the OS when the system inventory agent was run.
    /// It contains the name, ComponentID, Version, and PackageVersion, where applicable.
    /// </summary>
    public class ISVDataReport
    {
        /// <summary>
        /// This string holds the ComponentID of the application that was found as
        /// installed on the OS
        /// </summary>
        public string ComponentIDForReport = string.Empty;
        /// <summary>
        /// This string holds the package version of the application that was found as
        /// installed on the OS
        /// </summary>
        public string PackageVersionFromInventoryCollector = string.Empty;
        /// <summary>
        /// This string holds the version of the application that was found as
        /// installed on the OS
        /// </summary>
        public string VersionFromInventoryCollector = string.Empty;
        /// <summary>
        /// This string holds the name of the application that was found as
        /// installed on the OS
        /// </summary>
        public string NameFromInventoryCollector = string.Empty;

        /// <summary>
        /// Constructor that takes four strings to instantiate the class.
        /// </summary>
        /// <param name="componentIDForReport"></param>
        /// <param name="packageVersionFromInventoryCollector"></param>
        /// <param name="versionFromInventoryCollector"></param>
        /// <param name="nameFromInventoryCollector"></param>
        public ISVDataReport(string componentIDForReport,
                             string versionFromInventoryCollector,
                             string nameFromInventoryCollector,
                             string packageVersionFromInventoryCollector)
        {
            // The parameter order is component ID, version, name, then package version. This
            // differs from both the field order and the param tags, so callers must follow the
            // signature. Null arguments replace the empty defaults as given.
            ComponentIDForReport = componentIDForReport;
            PackageVersionFromInventoryCollector = packageVersionFromInventoryCollector;
            VersionFromInventoryCollector = versionFromInventoryCollector;
            NameFromInventoryCollector = nameFromInventoryCollector;
        }
    }
}
