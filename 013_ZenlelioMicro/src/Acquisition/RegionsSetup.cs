/*
 * The regions dimension of an acquisition block: the sample holder whose tile regions and single
 * tile regions are acquired, stored in the experiment as its SampleHolder element.
 */
using System;
using CyriTix;

namespace Zenlelio.Micro.Acquisition
{
    [Serializable]
    public class RegionsSetup : DimensionSetup
    {
        public RegionsSetup()
        {
            SampleHolder = new SampleHolder();
        }

        public SampleHolder SampleHolder { get; private set; }

        /// <summary>
        /// The number of tiles the sample holder's regions give (see <see cref="Acquisition.SampleHolder.TilesCount"/>).
        /// </summary>
        public int TilesCount
        {
            get { return SampleHolder.TilesCount; }
        }

        /// <summary>
        /// Takes the given sample holder over as this setup's (a null one leaves an empty holder).
        /// </summary>
        public void LoadSampleHolder(SampleHolder sampleHolder)
        {
            SampleHolder = sampleHolder ?? new SampleHolder();
        }

        /// <summary>
        /// Replaces the sample holder with an empty one.
        /// </summary>
        public void ResetSampleHolder()
        {
            SampleHolder = new SampleHolder();
        }

        public override ImageDimensionRange GetExpectedRange()
        {
            return null;
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            var sampleHolder = new SampleHolder();
            IXStorage element = st.GetElement("SampleHolder");
            if (element != null)
            {
                sampleHolder.LoadFromXml(element);
            }

            SampleHolder = sampleHolder;
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            st.SaveAddElementData("SampleHolder", SampleHolder);
            base.SaveToXmlCore(st);
        }
    }
}
