/*
 * Builds catalog file names from a base name chosen per platform: LocalSystem.IsServer selects
 * "Catalog" on servers and "ISVCatalogPC" otherwise. The choice is made again on every property
 * read, so on a PC XmlFile is "ISVCatalogPC.xml" and CabFile is "ISVCatalogPC.cab".
 */
using Torritix.Obviria.ServiceShell.Configuration;

namespace Torritix.Obviria.Update.Operations.Domain.Models
{
    internal class IsvCatalog
    {
        #region Constants

        private const string IsvFileNameForServer = "Catalog";
        private const string IsvFileNameForPc = "ISVCatalogPC";
        private const string CabFileExtension = ".cab";
        private const string XmlFileExtension = ".xml";

        public const string TempExctractionDirectory = "IsvCatalog";

        #endregion

        #region Properties

        private static string IsvFileName
        {
            get
            {
                if (LocalSystem.IsServer())
                {
                    return IsvFileNameForServer;
                }

                return IsvFileNameForPc;
            }
        }

        public static string XmlFile
        {
            get
            {
                return IsvFileName + XmlFileExtension;
            }
        }

        public static string CabFile
        {
            get
            {
                return IsvFileName + CabFileExtension;
            }
        }

        #endregion
    }
}
