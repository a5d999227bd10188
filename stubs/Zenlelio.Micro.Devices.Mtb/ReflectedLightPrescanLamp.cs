// Stand-in for the device host's reflected-light prescan lamp (the label lamp of the slide scanner's preview camera): a lamp at its own place (ComponentIds.RLPrescanLamp).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class ReflectedLightPrescanLamp : Lamp
    {
        public ReflectedLightPrescanLamp()
            : base(ComponentIds.RLPrescanLamp)
        {
        }
    }
}
