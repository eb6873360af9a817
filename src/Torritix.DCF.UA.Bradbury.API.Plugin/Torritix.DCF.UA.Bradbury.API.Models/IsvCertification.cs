/*
 * Groups a certification name with its product list. Setters are protected, so outside code can
 * fill both only through the two-argument constructor.
 */
using System.Collections.Generic;

namespace Torritix.DCF.UA.Bradbury.API.Models
{

    public class IsvCertification
    {
        public string Name { get; protected set; }

        public List<IsvProduct> Products { get; protected set; }

        public IsvCertification() { }

        public IsvCertification(string name, List<IsvProduct> products)
        {
            Name = name;
            Products = products;
        }
    }
}
