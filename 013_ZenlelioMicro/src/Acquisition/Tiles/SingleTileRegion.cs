/*
 * A position of the sample holder acquired as one tile (micrometres).
 */
using System.Globalization;
using System.Threading;
using System.Windows;

namespace Zenlelio.Micro.Acquisition
{
    public class SingleTileRegion : IPositionedRegion, IXPersistable
    {
        private static long lastId;

        public SingleTileRegion()
        {
            Id = Interlocked.Increment(ref lastId);
            Name = string.Empty;
            IsUsedForAcquisition = true;
        }

        public long Id { get; private set; }

        public string Name { get; set; }

        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }

        public bool IsUsedForAcquisition { get; set; }

        public Point CenterPosition
        {
            get { return new Point(X, Y); }
        }

        public void LoadFromXml(IXStorage st)
        {
            Name = st.GetElementValue("Name", string.Empty);
            X = st.GetElementValue("X", 0.0);
            Y = st.GetElementValue("Y", 0.0);
            Z = st.GetElementValue("Z", 0.0);
            IsUsedForAcquisition = st.GetElementValue("IsUsedForAcquisition", true);
        }

        public void SaveToXml(IXStorage st)
        {
            st.SetElementValue("Name", Name);
            st.SetElementValue("X", X);
            st.SetElementValue("Y", Y);
            st.SetElementValue("Z", Z);
            st.SetElementValue("IsUsedForAcquisition", IsUsedForAcquisition);
        }

        /// <summary>
        /// A copy at the same position (with a new id).
        /// </summary>
        public object Clone()
        {
            return new SingleTileRegion { Name = Name, X = X, Y = Y, Z = Z, IsUsedForAcquisition = IsUsedForAcquisition };
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "SingleTileRegion '{0}' ({1}; {2}; {3})", Name, X, Y, Z);
        }
    }
}
