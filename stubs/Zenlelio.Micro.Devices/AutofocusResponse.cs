// Stand-in for the device host's answer to an autofocus run: what the software autofocus recorded while it searched.
using Zenlelio.Micro.Devices.Compounds;

namespace Zenlelio.Micro.Devices
{
    public class AutofocusResponse
    {
        public AutofocusResponse(SoftwareAutofocusAnalysisData softwareAutofocusAnalysisData)
        {
            SoftwareAutofocusAnalysisData = softwareAutofocusAnalysisData;
        }

        /// <summary> The scores of the scan; null when the run recorded none. </summary>
        public SoftwareAutofocusAnalysisData SoftwareAutofocusAnalysisData { get; private set; }

        /// <summary> Whether the run found the focus. </summary>
        public bool FocusFound { get; set; }

        /// <summary> The focus position the run ended at (micrometers). </summary>
        public double FocusPosition { get; set; }

        /// <summary> The sharpness score at the focus found. </summary>
        public double FocusQuality { get; set; }

        /// <summary> Why the run failed; empty when it found the focus. </summary>
        public string FocusResultMessage { get; set; }
    }
}
