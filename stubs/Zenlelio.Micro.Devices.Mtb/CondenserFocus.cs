// Stand-in for the device host's condenser focus drive: an axis.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class CondenserFocus : Axis
    {
        public CondenserFocus()
        {
        }

        public CondenserFocus(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
