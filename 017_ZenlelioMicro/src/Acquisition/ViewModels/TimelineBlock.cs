/*
 * Holds a timeline's phases; reading Phases always yields a collection, creating a bindable one
 * when none is stored.
 */
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    public class TimelineBlock
    {
        private ObservableCollection<TimeSeriesPhase> phases;
        public ObservableCollection<TimeSeriesPhase> Phases
        {
            get { return phases ?? (phases = new BindableObjectCollection<TimeSeriesPhase>()); }
            set { phases = value; }
        }
    }
}
