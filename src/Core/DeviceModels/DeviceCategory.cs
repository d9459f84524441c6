/*
 * Grouping for detected devices; DirectInputScanner and EcosystemScanner set only SimRacing.
 */
namespace DalsaNex.Core.DeviceModels
{
    public enum DeviceCategory
    {
        SimRacing,
        Desktop,
        System,
        Unknown
    }
}
