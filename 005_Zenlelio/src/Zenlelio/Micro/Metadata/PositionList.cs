/*
 * Stores a list of offsets as a double array, where null means no values, and reads them by index
 * with NaN for any index outside the range. The offsets are persisted as the "Offsets" element,
 * which is removed when there are no values.
 */
namespace Zenlelio.Micro.Metadata
{
    using System.Collections.Generic;

    public class PositionList : IXPersistable
    {
        private double[] offsets;

        public int NumberOfValues
        {
            get
            {
                if (this.offsets == null)
                {
                    return 0;
                }

                return this.offsets.Length;
            }
        }

        public PositionList Clone()
        {
            PositionList clone = new PositionList();
            // Array.Clone copies the doubles, so the clone's values do not change with this list.
            clone.offsets = this.offsets != null ? (double[])this.offsets.Clone() : null;
            return clone;
        }

        /// <summary>
        /// Returns NaN for a negative index, for no offsets, or for an index at or past the end;
        /// with two offsets, index 2 gives NaN.
        /// </summary>
        public double GetValue(int index)
        {
            if (index < 0 || this.offsets == null || this.offsets.Length <= index)
            {
                return double.NaN;
            }

            return this.offsets[index];
        }

        public void SetValues(IList<double> list)
        {
            // A null or empty list clears the offsets, so NumberOfValues becomes 0 and the next
            // save removes the Offsets element.
            if (list == null || list.Count == 0)
            {
                this.offsets = null;
                return;
            }

            // The values are copied into a new array, so later changes to the caller's list do not
            // affect this object.
            this.offsets = new double[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                this.offsets[i] = list[i];
            }
        }

        public void LoadFromXml(IXStorage st)
        {
            // Replaces the array with whatever the conversion returns for the Offsets element.
            this.offsets = st.GetConvertedDoubleArrayElementValue("Offsets");
        }

        public void SaveToXml(IXStorage st)
        {
            if (this.offsets != null)
            {
                st.SetConvertedElementValue("Offsets", this.offsets);
            }
            else
            {
                st.RemoveElement("Offsets");
            }
        }
    }
}
