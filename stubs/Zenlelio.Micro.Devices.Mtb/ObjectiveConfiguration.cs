// Stand-in for the device host's description of an objective on the objective turret.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class ObjectiveConfiguration : ChangerElementConfiguration
    {
        public double Magnification { get; set; }

        public double NumericalAperture { get; set; }

        /// <summary> The immersion media the objective is made for. </summary>
        public Zenlelio.Micro.LM.ObjectiveImmersionTypes Immersions { get; set; }
    }
}
