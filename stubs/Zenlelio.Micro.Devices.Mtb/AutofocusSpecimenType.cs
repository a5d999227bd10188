// Stand-in for the device host's specimen types of a hardware autofocus (how the specimen reflects its beam).
namespace Zenlelio.Micro.Devices.Mtb
{
    public enum AutofocusSpecimenType
    {
        Diffuse,
        SemiReflective,
        Reflective
    }
}
