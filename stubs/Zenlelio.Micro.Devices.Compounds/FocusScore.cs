// Stand-in for the device host's score of one sharpness measure at one focus position of a software autofocus scan.
namespace Zenlelio.Micro.Devices.Compounds
{
    public class FocusScore
    {
        public FocusScore(string name, double value)
        {
            Name = name;
            Value = value;
        }

        /// <summary> The measure's name; "OVERALL_SCORE" is the weighted combination of all measures. </summary>
        public string Name { get; private set; }

        public double Value { get; private set; }
    }
}
