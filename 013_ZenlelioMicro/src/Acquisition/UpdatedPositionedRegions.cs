/*
 * The payload of the service's "UpdatedPositionedRegions" responses: the positioned regions whose
 * z positions the acquisition engine has determined, what the update means, the acquisition block
 * it belongs to, and the progress of the run (current region and region count).
 */
using System;
using System.Collections.Generic;

namespace Zenlelio.Micro.Acquisition
{
    public class UpdatedPositionedRegions : IXPersistable
    {
        public UpdatedPositionedRegions()
        {
            this.PositionedRegionInfos = new List<PositionedRegionInfo>();
            this.BlockReference = string.Empty;
        }

        public PositionedRegionsUpdateHint UpdateHint { get; set; }

        /// <summary>
        /// The reference of the acquisition block whose regions were measured.
        /// </summary>
        public string BlockReference { get; set; }

        public int ProgressCurrent { get; set; }

        public int ProgressCount { get; set; }

        public List<PositionedRegionInfo> PositionedRegionInfos { get; private set; }

        public void LoadFromXml(IXStorage st)
        {
            PositionedRegionsUpdateHint hint;
            this.UpdateHint = Enum.TryParse(st.GetAttributeValue("UpdateHint", string.Empty), out hint) ? hint : PositionedRegionsUpdateHint.NotSet;
            this.BlockReference = st.GetAttributeValue("BlockReference", string.Empty);
            this.ProgressCurrent = st.GetElementValue("ProgressCurrent", 0);
            this.ProgressCount = st.GetElementValue("ProgressCount", 0);
            this.PositionedRegionInfos.Clear();
            IXStorage infos = st.GetElement("PositionedRegionInfos");
            if (infos != null)
            {
                foreach (IXStorage element in infos.GetElements("PositionedRegionInfo"))
                {
                    PositionedRegionInfo info = new PositionedRegionInfo();
                    info.LoadFromXml(element);
                    this.PositionedRegionInfos.Add(info);
                }
            }
        }

        public void SaveToXml(IXStorage st)
        {
            st.SetAttributeValue("UpdateHint", this.UpdateHint.ToString());
            st.SetAttributeValue("BlockReference", this.BlockReference);
            st.SetElementValue("ProgressCurrent", this.ProgressCurrent);
            st.SetElementValue("ProgressCount", this.ProgressCount);
            IXStorage infos = st.AddElement("PositionedRegionInfos");
            foreach (PositionedRegionInfo info in this.PositionedRegionInfos)
            {
                infos.SaveAddElementData("PositionedRegionInfo", info);
            }
        }
    }
}
