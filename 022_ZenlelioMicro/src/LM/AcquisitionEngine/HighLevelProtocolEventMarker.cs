/*
 * A protocol entry for an event marker, holding a marker type, a duration and a stored payload.
 * The context-only constructor leaves these at their defaults for loading. The core load and save
 * methods read and write them as XML, with the payload kept as the single child of an EventStorage
 * element.
 */
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    public class HighLevelProtocolEventMarker : HighLevelProtocolBase
    {
        public const string Name = "EventMarker";

        public HighLevelProtocolEventMarker(ExperimentContext context)
            : base(context)
        {
        }

        public HighLevelProtocolEventMarker(ExperimentContext context, MarkerInformationData.MarkerType eventMarkerType, IXStorage eventStorage, double duration) 
            : base(context)
        {
            this.EventMarkerType = eventMarkerType;
            this.EventStorage = eventStorage;
            this.Duration =  duration;
        }

        public MarkerInformationData.MarkerType EventMarkerType { get; private set; }

        public IXStorage EventStorage { get; private set; }

        public double Duration { get; private set; }

        public override string GetName()
        {
            return Name;
        }

        public override string ToString()
        {
            return ("HighLevelProtocolEventMarker");
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            // A missing type defaults to Unknown and a missing duration to 0.
            this.EventMarkerType = st.GetConvertedAttributeValue("EventMarkerType", MarkerInformationData.MarkerType.Unknown);
            this.Duration = st.GetAttributeValue("Duration", 0d);
            var eventStorageSt = st.GetElement("EventStorage");
            // Only the first child is taken; if there is none, EventStorage keeps its previous
            // value.
            if (eventStorageSt != null && eventStorageSt.GetElements(null).Length > 0)
            {
                    this.EventStorage = eventStorageSt.GetElements(null)[0];
            }
        }

        protected override void SaveToXmlCore(IXStorage st)
		{
			st.RemoveNodes();
            st.SetConvertedAttributeValue("EventMarkerType", this.EventMarkerType);
            st.SetAttributeValue("Duration", this.Duration);
            // Wraps the payload in an EventStorage element, which the load method reads back as
            // the first child.
            st.AddElement("EventStorage").SetElement(this.EventStorage);
		}
    }
}
