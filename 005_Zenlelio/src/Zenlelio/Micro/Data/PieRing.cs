using System;
using System.Collections.Generic;
using System.Windows;
using Zenlelio.Micro.Utilities;
namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// A list of slices and other properties
    /// </summary>
    public class PieRing : ICloneable, IXPersistable
    {
        /// <summary>
        /// A list of slices in a circle. If the circle graph is a donut, 
        /// each slice forms an arc segment.
        /// </summary>
        private List<PieSlice> slices = new List<PieSlice>();
        /// <summary>
        /// This is a stored value. Nothing in this class works it out from Slices, so whoever
        /// changes the slices must update it as well.
        /// </summary>
        private double sumOfSlices;

        public PieRing()
        {

        }

        /// <summary>
        /// Gets or sets the list of slices
        /// </summary>
        public List<PieSlice> Slices
        {
            get
            {
                return this.slices;
            }
            set
            {
                this.slices = value;
            }
        }
        /// <summary>
        /// Gets or sets the sum of all the slices
        /// </summary>
        public double SumOfSlices
        {
            get { return sumOfSlices; }
            set { sumOfSlices = value; }
        }

        #region ICloneable Members

        /// <summary>
        /// Copies the list and clones each slice, so adding or removing slices on the copy leaves
        /// this ring unchanged. SumOfSlices is copied as it is.
        /// </summary>
        public object Clone()
        {
            PieRing pie = new PieRing();
            pie.Slices = new List<PieSlice>( );
            foreach (PieSlice slice in Slices)
            {
                PieSlice sliceClone = slice.Clone() as PieSlice;
                pie.Slices.Add(sliceClone);
            }
            pie.SumOfSlices = SumOfSlices;
            return pie;
        }

        #endregion

        #region IXPersistable Members

        /// <summary>
        /// Clearing first makes loading replace the slices rather than append to them. Without a
        /// Slices element the ring ends up empty.
        /// </summary>
        public void LoadFromXml(IXStorage st)
        {
            Slices.Clear();
            IXStorage slicesSt = st.GetElement("Slices");
            if (slicesSt != null)
            {
                IXStorage[] sliceSts = slicesSt.GetElements("Slice");
                
                foreach (IXStorage item in sliceSts)
                {
                    PieSlice slice = new PieSlice();
                    slice.LoadFromXml(item);
                    this.Slices.Add(slice);
                }
            }
            // The sum is read back as saved, not added up from the loaded slices. A missing
            // element gives 0.
            SumOfSlices = st.GetElementValue("SumOfSlices", 0d);
        }

        public void SaveToXml(IXStorage st)
        {
            IXStorage slicesSt = st.AddElement("Slices");

            foreach (PieSlice slice in Slices)
            {
                IXStorage sliceSt = slicesSt.AddElement("Slice");
                slice.SaveToXml(sliceSt);
            }
            st.SetElementValue("SumOfSlices", SumOfSlices);
        }

        #endregion
    }
}
