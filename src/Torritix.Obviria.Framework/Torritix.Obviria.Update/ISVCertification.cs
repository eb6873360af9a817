using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// An ISV certification of an update (the ISV name and its certified products). Equal when name and products are.
    /// </summary>
    [DataContract(Name = "ISVCertification")]
    [Serializable]
    public class ISVCertification
    {
        [DataMember(Name = "Name")]
        public string Name { get; protected set; }

        [DataMember(Name = "Products")]
        public List<ISVProduct> Products { get; protected set; }

        public ISVCertification() { }

        public ISVCertification(string name, List<ISVProduct> products)
        {
            Name = name;
            Products = products;
        }

        public override bool Equals(object obj)
        {
            return obj is ISVCertification other && Name == other.Name
                && (Products ?? new List<ISVProduct>()).SequenceEqual(other.Products ?? new List<ISVProduct>());
        }

        public override int GetHashCode()
        {
            return TorritixUpdatePackageInfo.CombineHashCode(Name, TorritixUpdatePackageInfo.CombineHashCode((Products ?? new List<ISVProduct>()).Cast<object>().ToArray()));
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// A product certified by an ISV.
    /// </summary>
    [DataContract(Name = "ISVProduct")]
    [Serializable]
    public class ISVProduct
    {
        [DataMember(Name = "ProductID")]
        public uint ProductID { get; protected set; }

        [DataMember(Name = "Name")]
        public string Name { get; protected set; }

        [DataMember(Name = "AllVersions")]
        public bool AllVersions { get; protected set; }

        [DataMember(Name = "Version")]
        public string Version { get; protected set; }

        public ISVProduct() { }

        public ISVProduct(uint productID, string name, bool allVersions, string version = "")
        {
            ProductID = productID;
            Name = name;
            AllVersions = allVersions;
            Version = version;
        }

        public override bool Equals(object obj)
        {
            return obj is ISVProduct other && ProductID == other.ProductID && Name == other.Name
                && AllVersions == other.AllVersions && Version == other.Version;
        }

        public override int GetHashCode()
        {
            return TorritixUpdatePackageInfo.CombineHashCode(ProductID, Name, AllVersions, Version);
        }
    }
}
