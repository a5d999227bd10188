// Stand-in for the device host's description of an optovar (magnification changer element).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class OptovarConfiguration : ChangerElementConfiguration
    {
        public double Magnification { get; set; }
    }
}
