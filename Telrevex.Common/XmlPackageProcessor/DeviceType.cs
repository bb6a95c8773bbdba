/*
 * Device kinds SMAPI, SMBIOS and WWAN, numbered 0 to 2.
 */
namespace Telrevex.XmlPackageProcessor
{
    public enum DeviceType
    {
        SMAPI,
        SMBIOS,
        WWAN
    }
}
