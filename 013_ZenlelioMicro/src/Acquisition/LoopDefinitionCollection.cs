/*
 * The loops of an experiment (HardwareExperiment.LoopDefinitions); a property change of any loop in
 * it is passed on as CollectionItemPropertyChanged, with the loop as sender.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Zenlelio.Micro.Acquisition
{
    public class LoopDefinitionCollection : ObservableCollection<LoopDefinition>
    {
        public event EventHandler<PropertyChangedEventArgs> CollectionItemPropertyChanged;

        /// <summary>
        /// Clear raises a Reset event whose OldItems is null, so the loops must be detached here,
        /// before the base removes them, or cleared loops would keep forwarding their changes.
        /// </summary>
        protected override void ClearItems()
        {
            foreach (LoopDefinition loop in this)
            {
                loop.PropertyChanged -= Item_PropertyChanged;
            }

            base.ClearItems();
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // A Replace brings both old and new items and a Move lists the same loop in both, so
            // detaching first leaves each loop subscribed exactly once.
            if (e.OldItems != null)
            {
                foreach (LoopDefinition loop in e.OldItems)
                {
                    loop.PropertyChanged -= Item_PropertyChanged;
                }
            }

            if (e.NewItems != null)
            {
                foreach (LoopDefinition loop in e.NewItems)
                {
                    loop.PropertyChanged += Item_PropertyChanged;
                }
            }

            // Subscriptions are updated before the base raises CollectionChanged, so listeners
            // reacting to it already receive changes of the added loops.
            base.OnCollectionChanged(e);
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            EventHandler<PropertyChangedEventArgs> handler = CollectionItemPropertyChanged;
            if (handler != null)
            {
                handler(sender, e);
            }
        }
    }
}
