/*
 * Represents a step that carries only a marker kind, which names the begin or end of a group of
 * steps such as channels, tracks, Z stacks, regions, tiles or bleaching. Saving writes only that
 * kind.
 */
using Zenlelio.Micro.AcquisitionEngine;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    public class HighLevelProtocolMarker : HighLevelProtocolBase
    {
        private MarkerType marker;

        public HighLevelProtocolMarker(ExperimentContext context, MarkerType marker)
            : base(context)
        {
            this.marker = marker;
        }


        public MarkerType Marker
        {
            get { return marker; }
        }


        public override string GetName()
        {
            return "Marker";
        }


        public enum MarkerType
        {
            /// <summary>
            /// None is the zero value, so a MarkerType left at its default means no marker.
            /// </summary>
            None = 0,
            
            BeginMultiChannel,

            EndMultiChannel,

            BeginTrack,

            EndTrack,

            BeginMultiTrack,

            EndMultiTrack,

            BeginZStack,

            EndZStack,

            BeginRegions,

            EndRegions,

            BeginTiles,

            EndTiles,

            BeginBleaching,

            EndBleaching
        }

        public override string ToString()
        {
            return "HighLevelProtocolMarker [" + Marker.ToString() + "]";
        }


        /// <summary>
        /// save the object into an xml storage
        /// </summary>
        /// <param name="st"></param>
        protected override void SaveToXmlCore(Micro.IXStorage st)
        {
            // Child nodes are cleared and only the marker attribute is written; unlike the
            // variable step, this save does not call the base save.
            st.RemoveNodes();

            // The marker is stored by its enum name, for example BeginZStack, not by its number.
            st.SetAttributeValue("Marker", Marker.ToString());
        }
    }
}
