// Stand-in for the device host's beam splitter changer: a changer whose elements are beam splitters.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class BeamsplitterChanger : Changer
    {
        public BeamsplitterChanger()
        {
        }

        public BeamsplitterChanger(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
