/*
 * A protocol entry that carries an error text, named "Error". Strategies add it to a protocol when
 * a feature is not supported there; it saves only the text, as a Description attribute.
 */
using Zenlelio.Micro.AcquisitionEngine;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    public class HighLevelProtocolError : HighLevelProtocolBase
    {
        public HighLevelProtocolError(ExperimentContext context, string description) 
            : base(context)
        {
            this.Description = description;
        }

        public string Description { get; private set; }

        public override string GetName()
        {
            return "Error";
        }
		
        public override string ToString()
        {
            return ("HighLevelProtocolError [" + this.Description + "]");
        }
        
        protected override void SaveToXmlCore(IXStorage st)
        {
            // Clears existing child nodes so that only the description remains on the node.
            st.RemoveNodes();
            st.SetAttributeValue("Description", this.Description);
        }
    }
}
