/*
 * A setup that spans a dimension of the acquired image (time, z, tiles, scenes, tracks, phases...).
 * Dimension setups nest: each holds the setups of the dimensions acquired inside it, and the
 * acquisition engine turns the chain of activated setups into its nested loops. They are stored
 * under "SubDimensionSetups", each under its setup name.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using CyriTix;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Acquisition
{
    public abstract class DimensionSetup : SetupBase
    {
        private readonly ObservableCollection<DimensionSetup> subDimensionSetups = new ObservableCollection<DimensionSetup>();

        protected DimensionSetup()
        {
            this.subDimensionSetups.CollectionChanged += this.SubDimensionSetups_CollectionChanged;
        }

        /// <summary>
        /// The setups acquired inside this one; the engine follows the first activated one.
        /// </summary>
        public ObservableCollection<DimensionSetup> SubDimensionSetups
        {
            get { return this.subDimensionSetups; }
        }

        /// <summary>
        /// The first setup of the given type nested in this one (at any depth), or null.
        /// </summary>
        public DimensionSetup GetDimensionSetup(System.Type setupType)
        {
            foreach (DimensionSetup setup in this.subDimensionSetups)
            {
                DimensionSetup found = setupType.IsInstanceOfType(setup) ? setup : setup.GetDimensionSetup(setupType);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        /// <summary>
        /// The range of this dimension in the acquired image, or null when the setup does not
        /// know it before the acquisition.
        /// </summary>
        public virtual ImageDimensionRange GetExpectedRange()
        {
            return null;
        }

        /// <summary>
        /// Validates every sub setup and merges its outcome into the given result.
        /// </summary>
        protected void ValidateSubSetups(ValidationResult result, HardwareExperiment parentExperiment, AcquisitionBlock acquisitionBlock)
        {
            foreach (DimensionSetup setup in this.subDimensionSetups.ToList())
            {
                result.Merge(setup.Validate(parentExperiment, acquisitionBlock));
            }
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            this.subDimensionSetups.Clear();
            foreach (DimensionSetup setup in AcquisitionBlockHelper.LoadSetups<DimensionSetup>(st.GetElement("SubDimensionSetups")))
            {
                this.subDimensionSetups.Add(setup);
            }
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            if (this.subDimensionSetups.Count > 0)
            {
                AcquisitionBlockHelper.SaveSetups(st.AddElement("SubDimensionSetups"), this.subDimensionSetups);
            }
        }

        protected override void CopyBaseDataTo(SetupBase clone)
        {
            DimensionSetup dimensionClone = clone as DimensionSetup;
            if (dimensionClone == null)
            {
                return;
            }

            dimensionClone.SubDimensionSetups.Clear();
            foreach (DimensionSetup setup in this.subDimensionSetups)
            {
                dimensionClone.SubDimensionSetups.Add((DimensionSetup)setup.Clone());
            }
        }

        /// <summary>
        /// Stops following its sub setups: a view model disposes the setup it lets go of.
        /// </summary>
        public void Dispose()
        {
            this.subDimensionSetups.CollectionChanged -= this.SubDimensionSetups_CollectionChanged;
            foreach (DimensionSetup setup in this.subDimensionSetups)
            {
                this.StopListening(setup);
            }
        }

        private void SubDimensionSetups_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (DimensionSetup setup in e.OldItems)
                {
                    this.StopListening(setup);
                }
            }

            if (e.NewItems != null)
            {
                foreach (DimensionSetup setup in e.NewItems)
                {
                    this.StartListening(setup);
                }
            }

            this.SetModified();
            this.OnRoutedPropertyChanged("SubDimensionSetups", this);
        }

        /// <summary>
        /// Passes on the changes of the sub setups it follows under their own names, keeping the object
        /// where each started and its state: a setup nested under another (z-stack
        /// under time series) reaches its block this way.
        /// </summary>
        protected override void OnObservedObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A setup taken out by Clear (a reset names no old items) is still hooked: its changes
            // are no longer this setup's.
            if (!this.subDimensionSetups.Contains(sender as DimensionSetup))
            {
                return;
            }

            RoutedPropertyChangedEventArgs routed = e as RoutedPropertyChangedEventArgs;
            this.OnRoutedPropertyChanged(e.PropertyName, routed != null ? routed.OriginalSource : sender, routed != null ? routed.UserState : null);
        }
    }
}
