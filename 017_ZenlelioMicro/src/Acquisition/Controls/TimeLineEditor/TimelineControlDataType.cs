/*
 * Holds the timeline's phases, plus two drag offsets and two indicator flags, and can produce a
 * detached copy of all of it. The phase list is created on first read, so callers can add to it at
 * once. Clone gives the copy its own new collection, fills it with each phase's own Clone result,
 * and copies the four scalar values across.
 */
using System;
using System.Collections.ObjectModel;
using Zenlelio.Micro;

namespace Zenlelio.Micro.Acquisition.Controls.TimeLineEditor
{
    public class TimelineControlDataType : BindableObject, ICloneable
    {
        ObservableCollection<TimeLinePhaseDataType> timelinePhaseData;
        public ObservableCollection<TimeLinePhaseDataType> TimelinePhaseData
        {
            get
            {
                // The collection is created the first time it is read, so the getter never returns
                // null. Setting null resets the field, and the next read creates a new empty
                // collection.
                return timelinePhaseData ?? (timelinePhaseData = new ObservableCollection<TimeLinePhaseDataType>());
            }
            set
            {
                timelinePhaseData = value;
            }
        }

        public double PhaseMovingSideExperimentBlockOffset { get; set; }
        public double PhaseSideMovePotentialDestinationExperimentBlockOffset { get; set; }
        public bool ShowPhaseMovingSideIndicator { get; set; }
        public bool ShowPhaseSideMovePotentialDestinationIndicator { get; set; }

        #region ICloneable Members

        public object Clone()
        {
            TimelineControlDataType clonedTimelineControlDataType = new TimelineControlDataType();
            // The copy gets its own collection, so adding or removing phases on one object never
            // changes the other's list. The elements are whatever each phase's Clone returns.
            clonedTimelineControlDataType.TimelinePhaseData = new ObservableCollection<TimeLinePhaseDataType>();
            foreach (var phase in TimelinePhaseData)
            {
                clonedTimelineControlDataType.TimelinePhaseData.Add((TimeLinePhaseDataType)phase.Clone());
            }
            // The offsets and flags are value types, so plain assignment copies them.
            clonedTimelineControlDataType.PhaseMovingSideExperimentBlockOffset = PhaseMovingSideExperimentBlockOffset;
            clonedTimelineControlDataType.PhaseSideMovePotentialDestinationExperimentBlockOffset = PhaseSideMovePotentialDestinationExperimentBlockOffset;
            clonedTimelineControlDataType.ShowPhaseMovingSideIndicator = ShowPhaseMovingSideIndicator;
            clonedTimelineControlDataType.ShowPhaseSideMovePotentialDestinationIndicator = ShowPhaseSideMovePotentialDestinationIndicator;

            return clonedTimelineControlDataType;
        }

        #endregion
    }
}
