// Stand-in for the device host's transmitted-light prescan lamp (the slide scanner's preview light): a lamp at its own place (ComponentIds.TLPrescanLamp).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class TransmittedLightPrescanLamp : Lamp
    {
        public TransmittedLightPrescanLamp()
            : base(ComponentIds.TLPrescanLamp)
        {
        }
    }
}
