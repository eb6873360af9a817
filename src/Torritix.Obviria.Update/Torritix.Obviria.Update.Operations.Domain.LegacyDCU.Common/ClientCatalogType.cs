/*
 * Catalog kinds as bit flags, so Pdk | Isv gives 5.
 */
using System;

namespace Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common
{
    [Flags]
    public enum ClientCatalogType
    {
        Pdk = 1,
        CustomPdk = 2,
        Isv = 4
    }
}
