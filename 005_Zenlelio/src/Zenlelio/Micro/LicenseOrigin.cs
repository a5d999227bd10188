/*
 * Where a license comes from: optional, optional hardware, product or unknown.
 */
namespace Zenlelio.Micro
{
    public enum LicenseOrigin
    {
        Optional,
        OptionalHardware,
        Product,
        Unknown,
    }
}
