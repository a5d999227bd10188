/*
 * Represents a step that holds one wait value, fixed when the step is built, and saves it as an
 * attribute.
 */
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    public class HighLevelProtocolWait : HighLevelProtocolBase
    {
        public const string Name = "Wait";

        public HighLevelProtocolWait(ExperimentContext context, double wait)
            : base(context)
        {
            Wait =wait;
        }


        public double Wait
        {
            get; private set;
        }


        public override string GetName()
        {
            return Name;
        }

        public override string ToString()
        {
            return "HighLevelProtocolWait";
        }

        /// <summary>
        /// save the object into an xml storage
        /// </summary>
        /// <param name="st"></param>
        protected override void SaveToXmlCore(Micro.IXStorage st)
        {
            st.RemoveNodes();
            // The Name constant is reused as the attribute name, and the double is passed straight
            // to the storage, while ModifyVariable converts its double to an invariant string
            // first.
            st.SetAttributeValue(Name, Wait);
        }
    }
}
