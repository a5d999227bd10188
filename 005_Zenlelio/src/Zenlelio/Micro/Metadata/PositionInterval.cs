/*
 * Holds positions as a start and a fixed increment, read from and written to the Start and
 * Increment elements of a storage node.
 */
namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Positions given as a start and a constant increment: position i is Start + i * Increment.
    /// </summary>
    public class PositionInterval : IXPersistable
    {
        private double start;

        private double increment;

        public double Start
        {
            get { return this.start; }
            set { this.start = value; }
        }

        public double Increment
        {
            get { return this.increment; }
            set { this.increment = value; }
        }

        public PositionInterval Clone()
        {
            // Both values are doubles, so the copy shares nothing with this object.
            return new PositionInterval { start = this.start, increment = this.increment };
        }

        public void LoadFromXml(IXStorage st)
        {
            // 0.0 is the default passed for each value; with Start 2.0 and Increment 0.5, position
            // 3 is 2.0 + 3 × 0.5 = 3.5.
            this.start = st.GetElementValue("Start", 0.0);
            this.increment = st.GetElementValue("Increment", 0.0);
        }

        public void SaveToXml(IXStorage st)
        {
            st.SetElementValue("Start", this.start);
            st.SetElementValue("Increment", this.increment);
        }
    }
}
