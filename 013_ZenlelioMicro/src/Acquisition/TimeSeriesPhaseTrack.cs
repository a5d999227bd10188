/*
 * Keeps an ordered list of timeline phases and forwards changes in the list, or in any phase, as
 * routed property changes on the track. The Phases getter creates the collection lazily and also
 * hooks the two change handlers. Clone and the XML methods go through it to copy, load or store
 * each phase under a Phases element.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Zenlelio.Micro.Acquisition
{
    public sealed class TimeSeriesPhaseTrack : BindableObject, IXPersistable, ICloneable
    {
        #region constructors

        public TimeSeriesPhaseTrack()
        { }

        #endregion constructors

        #region properties

        private BindableObjectCollection<TimeSeriesPhase> phases;

        public BindableObjectCollection<TimeSeriesPhase> Phases
        {
            get
            {
                // Creating and wiring in one place means the handlers are attached exactly once,
                // whichever member first touches Phases.
                if (phases == null)
                {
                    phases = new BindableObjectCollection<TimeSeriesPhase>();
                    phases.CollectionChanged += Phases_CollectionChanged;
                    phases.CollectionItemPropertyChanged += Phases_CollectionItemPropertyChanged;
                }

                return phases;
            }
        }

        #endregion properties

        #region methods

        public object Clone()
        {
            TimeSeriesPhaseTrack clone = new TimeSeriesPhaseTrack();

            // Reads the field, not the property, so cloning an untouched track does not create an
            // empty collection on the source; each phase is added to the clone through its own
            // Clone.
            if (phases != null)
            {
                if (phases.Count > 0)
                {
                    foreach (TimeSeriesPhase phase in phases)
                    {
                        clone.Phases.Add((TimeSeriesPhase)phase.Clone());
                    }
                }
            }

            return clone;
        }

        void IXPersistable.LoadFromXml(Zenlelio.Micro.IXStorage st)
        {
            Zenlelio.Micro.IXStorage xPhases = st.GetElement("Phases");

            if (xPhases != null)
            {
                // Loaded phases are appended to any already present, and each one is added before
                // LoadElementData fills it.
                if (xPhases.HasElements)
                {
                    Zenlelio.Micro.IXStorage[] xPhase = xPhases.GetElements(null);
                    for (int i = 0; i < xPhase.Length; i++)
                    {
                        TimeSeriesPhase phase = new TimeSeriesPhase();
                        Phases.Add(phase);
                        xPhase[i].LoadElementData(phase);
                    }
                }
            }
        }

        void IXPersistable.SaveToXml(Zenlelio.Micro.IXStorage st)
        {
            // An empty or never-created list writes no Phases element at all, which the loader
            // reads back as no phases.
            if (phases != null)
            {
                if (phases.Count > 0)
                {
                    Zenlelio.Micro.IXStorage xPhases = st.AddElement("Phases");

                    foreach (TimeSeriesPhase phase in phases)
                    {
                        xPhases.SaveAddElementData("Phase", phase);
                    }
                }
            }
        }

        private void Phases_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnRoutedPropertyChanged("Phases", this);
        }

        private void Phases_CollectionItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Prefixes the phase's property name, so a change to a property called Name is routed
            // as Phase_Name, with the event's sender passed on as the source.
            OnRoutedPropertyChanged("Phase_" + e.PropertyName, sender);
        }

        #endregion methods
    }
}
