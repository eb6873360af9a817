/*
 * Device support style: Legacy, which is 0 and the default, or DCH (1).
 */
namespace Torritix.Obviria.Update.XmlModels
{
    public enum SupportedDeviceType
    {
        Legacy, DCH
    }
}
