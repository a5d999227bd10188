// Stand-in for the device host's sharpness scores that a software autofocus scan took at one focus position.
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Devices.Compounds
{
    public class FocusPositionScores : Collection<FocusScore>
    {
        public FocusPositionScores(double position)
        {
            Position = position;
        }

        /// <summary> Focus position (µm) the scores were taken at. </summary>
        public double Position { get; private set; }
    }
}
