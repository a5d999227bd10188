/*
 * Represents a step that wraps a serial list of steps together with TimeSeriesData that gives the
 * cycles, duration and interval. It is not a list step, so the list compression of its parent
 * never removes or unwraps it. Its own Compress simplifies only the wrapped list. Saving writes
 * the series settings as attributes and the wrapped list as a child element.
 */
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    public class HighLevelProtocolTimeSeries : HighLevelProtocolBase
    {
        public HighLevelProtocolTimeSeries(ExperimentContext context, HighLevelProtocolSerial content, TimeSeriesData data)
            : base(context)
        {
            Content = content;
            Data = data;
        }


        public HighLevelProtocolSerial Content { get; set; }


        public TimeSeriesData Data { get; set; }


        public override string GetName()
        {
            return "TimeSeries";
        }

        public override void Compress()
        {
            // Content is used here without a null check, unlike in saving, so it must be set
            // before Compress runs.
            Content.Compress();
        }

        public override string ToString()
        {
            return "HighLevelProtocolTimeSeries";
        }


        /// <summary>
        /// save the object into an xml storage
        /// </summary>
        /// <param name="st"></param>
        protected override void SaveToXmlCore(Micro.IXStorage st)
        {
            st.RemoveNodes();
            if (Data != null)
            {
                st.SetAttributeValue("Cycles", PropertyConverter.GetInvariantStringFromInt32(Data.Cycles));
                st.SetAttributeValue("DurationInSeconds", PropertyConverter.GetInvariantStringFromDouble(Data.DurationInSeconds));
                st.SetAttributeValue("IntervalInSeconds", PropertyConverter.GetInvariantStringFromDouble(Data.IntervalInSeconds));

                // Two saved names differ from the property names: IsLongAsPossible is written as
                // IsEndless and IsFastAsPossible as IsAsFastAsPossible.
                st.SetAttributeValue("IsEndless", PropertyConverter.GetInvariantStringFromBoolean(Data.IsLongAsPossible));
                st.SetAttributeValue("IsAsFastAsPossible", PropertyConverter.GetInvariantStringFromBoolean(Data.IsFastAsPossible));
            }

            if (Content != null)
            {
                st.SaveElementData(Content);
            }
        }
    }
}
