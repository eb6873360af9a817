/*
 * Release categories numbered from 0 to 3, so Security is the default.
 */
namespace Torritix.Obviria.Update.XmlModels
{
    public enum ReleaseType
    {
        Security,
        Functional,
        Metadata,
        RootIC
    }
}
