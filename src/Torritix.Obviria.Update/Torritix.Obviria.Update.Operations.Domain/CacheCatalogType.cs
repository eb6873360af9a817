/*
 * Cached catalog kinds numbered from 1, so the default 0 names no member.
 */
namespace Torritix.Obviria.Update.Operations.Domain
{
    public enum CacheCatalogType
    {
        Pdk = 1,
        Isv = 2
    }
}
