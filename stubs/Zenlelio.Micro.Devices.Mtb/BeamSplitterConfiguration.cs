// Stand-in for the device host's description of a beam splitter element: the share of light that goes to its first successor, and the ids of its two successors.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class BeamSplitterConfiguration : SpectralInfluencerConfiguration
    {
        /// <summary>
        /// Share of the light (0 to 1) that goes to the first successor; the rest goes to the second.
        /// </summary>
        public double SplittingRatioSuccessor1 { get; set; }

        /// <summary>
        /// Primary component id of the first successor on the light path.
        /// </summary>
        public string Successor1Id { get; set; }

        /// <summary>
        /// Primary component id of the second successor on the light path.
        /// </summary>
        public string Successor2Id { get; set; }

        /// <summary>
        /// The bands that pass toward the first successor: the element's transmission bands.
        /// </summary>
        public LM.BandSpectrum TransmittanceBandSpectrumSuccessor1
        {
            get { return TransmissionBandSpectrum; }
        }
    }
}
