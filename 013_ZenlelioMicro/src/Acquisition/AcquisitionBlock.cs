/*
 * The block of an experiment that acquires images. Its dimension setups form a tree (e.g. time
 * series > tiles > z-stack > tracks), its helper setups add jobs such as focus or bleaching, and
 * an optional processing graph handles the images while they are acquired. The setups are stored
 * under "SubDimensionSetups" and "HelperSetups" and the graph under "ProcessingGraph".
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Zenlelio.Micro.Acquisition.Processing;

namespace Zenlelio.Micro.Acquisition
{
    public partial class AcquisitionBlock : ExperimentBlockBase
    {
        private readonly ObservableCollection<DimensionSetup> subDimensionSetups = new ObservableCollection<DimensionSetup>();
        private readonly ObservableCollection<HelperSetup> helperSetups = new ObservableCollection<HelperSetup>();

        public AcquisitionBlock()
        {
            this.subDimensionSetups.CollectionChanged += this.Setups_CollectionChanged;
            this.helperSetups.CollectionChanged += this.Setups_CollectionChanged;
        }

        /// <summary>
        /// The top level of the dimension setups; the engine follows the first activated one.
        /// </summary>
        public ObservableCollection<DimensionSetup> SubDimensionSetups
        {
            get { return this.subDimensionSetups; }
        }

        public ObservableCollection<HelperSetup> HelperSetups
        {
            get { return this.helperSetups; }
        }

        /// <summary>
        /// The graph that processes the acquired images, or null.
        /// </summary>
        public IProcessingGraph ProcessingGraph { get; set; }

        /// <summary>
        /// All dimension setups of the block, each before the setups nested in it.
        /// </summary>
        public IEnumerable<DimensionSetup> GetDimensionSetups()
        {
            return GetDimensionSetups(this.subDimensionSetups).ToList();
        }

        /// <summary>
        /// The first dimension setup of the given type in the block, or null.
        /// </summary>
        /// <summary>
        /// The first dimension setup (sub setups included) of the given type, or null.
        /// </summary>
        public DimensionSetup GetDimensionSetup(Type setupType)
        {
            return this.GetDimensionSetups().FirstOrDefault(setupType.IsInstanceOfType);
        }

        public T GetDimensionSetup<T>() where T : DimensionSetup
        {
            return this.GetDimensionSetups().OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// The first helper setup of the given type in the block, or null.
        /// </summary>
        public T GetHelperSetup<T>() where T : HelperSetup
        {
            return this.helperSetups.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// The first helper setup of the given type (or derived from it) in the block, or null.
        /// </summary>
        public HelperSetup GetHelperSetup(Type setupType)
        {
            return this.helperSetups.FirstOrDefault(setupType.IsInstanceOfType);
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

            this.subDimensionSetups.Clear();
            foreach (DimensionSetup setup in AcquisitionBlockHelper.LoadSetups<DimensionSetup>(st.GetElement("SubDimensionSetups")))
            {
                this.subDimensionSetups.Add(setup);
            }

            this.helperSetups.Clear();
            foreach (HelperSetup setup in AcquisitionBlockHelper.LoadSetups<HelperSetup>(st.GetElement("HelperSetups")))
            {
                this.helperSetups.Add(setup);
            }
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            AcquisitionBlockHelper.SaveSetups(st.AddElement("SubDimensionSetups"), this.subDimensionSetups);
            AcquisitionBlockHelper.SaveSetups(st.AddElement("HelperSetups"), this.helperSetups);
            if (this.ProcessingGraph != null)
            {
                st.SaveElementData("ProcessingGraph", this.ProcessingGraph);
            }
        }

        private static IEnumerable<DimensionSetup> GetDimensionSetups(IEnumerable<DimensionSetup> setups)
        {
            foreach (DimensionSetup setup in setups)
            {
                yield return setup;
                foreach (DimensionSetup subSetup in GetDimensionSetups(setup.SubDimensionSetups))
                {
                    yield return subSetup;
                }
            }
        }

        /// <summary>
        /// Stops following its setups: a view model disposes the block it lets go of.
        /// </summary>
        public void Dispose()
        {
            this.subDimensionSetups.CollectionChanged -= this.Setups_CollectionChanged;
            this.helperSetups.CollectionChanged -= this.Setups_CollectionChanged;
            foreach (SetupBase setup in this.subDimensionSetups)
            {
                this.StopListening(setup);
            }

            foreach (SetupBase setup in this.helperSetups)
            {
                this.StopListening(setup);
            }
        }

        private void Setups_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (SetupBase setup in e.OldItems)
                {
                    this.StopListening(setup);
                }
            }

            if (e.NewItems != null)
            {
                foreach (SetupBase setup in e.NewItems)
                {
                    this.StartListening(setup);
                }
            }

            this.SetModified();
            this.OnRoutedPropertyChanged(sender == this.helperSetups ? "HelperSetups" : "SubDimensionSetups", this);
        }

        /// <summary>
        /// Passes on the changes of the setups it follows under their own names, keeping the object
        /// where each started and its state: the block's view model tells by that
        /// source which setup was activated, and the experiment passes them on again.
        /// </summary>
        protected override void OnObservedObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A setup taken out by Clear (a reset names no old items) is still hooked: its changes
            // are no longer the block's.
            if (!this.subDimensionSetups.Contains(sender as DimensionSetup) && !this.helperSetups.Contains(sender as HelperSetup))
            {
                return;
            }

            RoutedPropertyChangedEventArgs routed = e as RoutedPropertyChangedEventArgs;
            this.OnRoutedPropertyChanged(e.PropertyName, routed != null ? routed.OriginalSource : sender, routed != null ? routed.UserState : null);
        }
    }
}
