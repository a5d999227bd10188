// Stand-in for the device host's record of a software autofocus scan: the sharpness scores at each focus position it visited.
using System.Collections.Generic;

namespace Zenlelio.Micro.Devices.Compounds
{
    public class SoftwareAutofocusAnalysisData
    {
        private readonly List<FocusPositionScores> focusScores = new List<FocusPositionScores>();

        /// <summary> One entry per visited position, in the order of the scan. </summary>
        public IList<FocusPositionScores> FocusScores
        {
            get { return focusScores; }
        }
    }
}
