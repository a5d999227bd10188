/*
 * A serializable copy of one positioned region (support point or position) that the acquisition
 * engine sends to the client: the id that finds the region in the sample holder again, and its
 * stage position with the z value that was determined for it.
 */
using System.Globalization;

namespace Zenlelio.Micro.Acquisition
{
    public class PositionedRegionInfo : IXPersistable
    {
        public PositionedRegionInfo()
        {
            this.Id = string.Empty;
        }

        public string Id { get; set; }

        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }

        public void LoadFromXml(IXStorage st)
        {
            this.Id = st.GetAttributeValue("Id", string.Empty);
            this.X = st.GetElementValue("X", 0.0);
            this.Y = st.GetElementValue("Y", 0.0);
            this.Z = st.GetElementValue("Z", 0.0);
        }

        public void SaveToXml(IXStorage st)
        {
            st.SetAttributeValue("Id", this.Id);
            st.SetElementValue("X", this.X);
            st.SetElementValue("Y", this.Y);
            st.SetElementValue("Z", this.Z);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Id = {0}, X = {1}, Y = {2}, Z = {3}", this.Id, this.X, this.Y, this.Z);
        }
    }
}
