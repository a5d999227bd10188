// Stand-in for the device host's ParameterType: the value type of a camera or device parameter kept as text.
namespace Zenlelio.Micro.Devices
{
    public enum ParameterType
    {
        Any = 0,
        String,
        Boolean,
        Integer,
        Double,
        Choice,
        Size,
        Rect,
        Point,
    }
}
