/*
 * XML and report models for independent software vendor data. One is a product element read from
 * attributes; the other is a plain holder for values the inventory collector reports.
 */
namespace Torritix.Obviria.Update.XmlModels
{
    using System.Xml.Serialization;
    /// <summary>
    /// Element to represent ISV Product.
    /// </summary>
    public class ISVProduct : DisplayString
    {
        [XmlAttribute("productID")]
        public string              ProductID = string.Empty;
        [XmlAttribute("allVersions")]
        public string              AllVersions = string.Empty;
        [XmlAttribute("version")]
        public string              Version = string.Empty;

        /// <summary>
        /// Shows only the display text, not the product ID or version.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}", Display.Value);
        }
    }

    public class ISVDataReport
    {
        public string ComponentIDForReport = string.Empty;
        public string PackageVersionFromInventoryCollector = string.Empty;
        public string VersionFromInventoryCollector = string.Empty;
        public string NameFromInventoryCollector = string.Empty;

        /// <summary>
        /// Parameter order differs from field order: version comes before name, and package version
        /// is last, so callers must pass them in that order.
        /// </summary>
        public ISVDataReport(string componentIDForReport, string versionFromInventoryCollector, string nameFromInventoryCollector, string packageVersionFromInventoryCollector)
        {
            this.ComponentIDForReport = componentIDForReport;
            this.PackageVersionFromInventoryCollector = packageVersionFromInventoryCollector;
            this.VersionFromInventoryCollector = versionFromInventoryCollector;
            this.NameFromInventoryCollector = nameFromInventoryCollector;
        }

    }
}
