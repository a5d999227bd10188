// Stand-in for the device host's description of an objective on the objective turret.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class ObjectiveConfiguration : ChangerElementConfiguration
    {
        public double Magnification { get; set; }

        public double NumericalAperture { get; set; }

        /// <summary>
        /// The contrast methods the objective supports.
        /// </summary>
        public ContrastTypes ContrastMethods { get; set; }

        /// <summary>
        /// Free working distance in millimeters.
        /// </summary>
        public double WorkingDistance { get; set; }

        /// <summary> The correction factor of the TIRF slider tilt for this objective (1: none). </summary>
        public double TIRFAngleCorrection { get; set; } = 1.0;

        /// <summary> The immersion media the objective is made for. </summary>
        public Zenlelio.Micro.LM.ObjectiveImmersionTypes Immersions { get; set; }
    }
}
