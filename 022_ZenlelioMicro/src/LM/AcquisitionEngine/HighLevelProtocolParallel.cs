/*
 * Represents a list step named Parallel. Compress in the base class folds nested Parallel lists
 * into it, and saving writes each child as an element named after that child's GetName.
 */
using Zenlelio.Micro.AcquisitionEngine;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    public class HighLevelProtocolParallel : HighLevelProtocolList
    {
        public HighLevelProtocolParallel(ExperimentContext context) : base(context) { }

        public override string GetName()
        {
            return "Parallel";
        }

        public override string ToString()
        {
            return "HighLevelProtocolParallel[ " + Entries.Count + " children ]";
        }


        /// <summary>
        /// save the object into an xml storage
        /// </summary>
        /// <param name="st"></param>
        protected override void SaveToXmlCore(Micro.IXStorage st)
        {
            st.RemoveNodes();

            // Null entries are skipped, because Compress may not have run before saving.
            foreach (var entry in Entries)
            {
                if (entry != null)
                {
                    st.SaveAddElementData(entry.GetName(), entry);
                }
            }
        }

    }
}
