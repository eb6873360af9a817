/*
 * Describes one product by numeric id, name and version. An omitted version is stored as an empty
 * string, and the all-versions flag is set only by the constructor.
 */
using System;

namespace Torritix.DCF.UA.Bradbury.API.Models
{
    public class IsvProduct
    {
        public uint ProductID { get; protected set; }

        public string Name { get; protected set; }

        public bool AllVersions { get;private set; }

        public string Version { get; protected set; }

        public IsvProduct() { }

        public IsvProduct(uint productID, string name, bool allVersions, string version="")
        {
            ProductID = productID;
            Name = name;
            AllVersions = allVersions;
            Version = version;
        }
    }
}
