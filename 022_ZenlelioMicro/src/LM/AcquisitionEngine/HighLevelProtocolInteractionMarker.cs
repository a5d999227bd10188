/*
 * A command entry named "InteractionMarker" for one hardware component, tagged with a marker id.
 * It saves the id as an extra attribute; ToString shows only the component id.
 */
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    public class HighLevelProtocolInteractionMarker : HighLevelProtocolCommandBase
    {
        public const string Name = "InteractionMarker";

        public HighLevelProtocolInteractionMarker(ExperimentContext context, IHardwareComponent component, string markerId) 
            : base(context, component)
        {
            MarkerId = markerId;
        }

        public string MarkerId { get; private set; }

        public override string GetName()
        {
            return Name;
        }

        public override string ToString()
        {
            return ("HighLevelProtocolInteractionMarker [" + Component.ComponentId + "]");
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            // The base save runs first, so its content is kept and MarkerId is added to it.
            base.SaveToXmlCore(st);
            st.SetAttributeValue("MarkerId", this.MarkerId);
        }
    }
}
