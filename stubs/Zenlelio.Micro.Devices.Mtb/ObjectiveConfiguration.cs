// Stand-in for the device host's description of an objective on the objective turret.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class ObjectiveConfiguration : ChangerElementConfiguration, IXPersistable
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

        /// <summary> The special features of the objective (e.g. TIRF). </summary>
        public ObjectiveFeatureTypes Features { get; set; }

        /// <summary> The immersion media the objective is made for. </summary>
        public Zenlelio.Micro.LM.ObjectiveImmersionTypes Immersions { get; set; }

        /// <summary>
        /// Reads what SaveToXml writes (the slide scanner calibration keeps the objective it was made with).
        /// </summary>
        public void LoadFromXml(IXStorage st)
        {
            Position = st.GetAttributeValue("Position", Position);
            UniqueName = st.GetAttributeValue("UniqueName", UniqueName);
            Name = st.GetAttributeValue("Name", Name);
            Magnification = st.GetAttributeValue("Magnification", Magnification);
            NumericalAperture = st.GetAttributeValue("NumericalAperture", NumericalAperture);
            WorkingDistance = st.GetAttributeValue("WorkingDistance", WorkingDistance);
        }

        public void SaveToXml(IXStorage st)
        {
            st.SetAttributeValue("Position", Position);
            st.SetAttributeValue("UniqueName", UniqueName ?? string.Empty);
            st.SetAttributeValue("Name", Name ?? string.Empty);
            st.SetAttributeValue("Magnification", Magnification);
            st.SetAttributeValue("NumericalAperture", NumericalAperture);
            st.SetAttributeValue("WorkingDistance", WorkingDistance);
        }
    }
}
