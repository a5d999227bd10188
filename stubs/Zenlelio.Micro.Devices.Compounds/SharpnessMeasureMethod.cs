// Stand-in for the device host's choice of sharpness measure method of the software autofocus; the screens only keep and show the value, they name none.
namespace Zenlelio.Micro.Devices.Compounds
{
    public enum SharpnessMeasureMethod
    {
    }
}
