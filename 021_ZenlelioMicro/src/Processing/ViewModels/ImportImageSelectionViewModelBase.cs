/*
 * Keeps a list of selectable dimension entries in step with the set of available image dimensions
 * and reports changes through events. Assigning AvailableImageDimensions triggers
 * UpdateDimensions, which removes entries whose dimension is gone and adds an entry for each new
 * one. Each entry's PropertyChanged is subscribed while it sits in Dimensions and unsubscribed on
 * removal. That subscription lets edits to a single entry surface as DimensionProperty_Changed. A
 * full resync ends with Dimensions_Changed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using CyriTix;
using Zenlelio.Micro.Processing.Import;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing.ViewModels
{
    public class ImportImageSelectionViewModelBase : ViewModelBase, IImageSelectionViewModel
    {
        ObservableCollection<AutomaticImageDimension> dimensions;
        ObservableCollection<ImageDimension> availableImageDimensions;
        IList<ImageDimension> possibleDimensions;

        public event EventHandler<EventArgs> CheckConsistency_Requested;
        public event EventHandler<EventArgs<IList<AutomaticImageDimension>>> Dimensions_Changed;
        public event EventHandler<EventArgs<AutomaticImageDimension>> DimensionProperty_Changed;

        /// <summary>
        /// The getter recreates an empty collection if the field was set to null, so readers never
        /// get null.
        /// </summary>
        public ObservableCollection<AutomaticImageDimension> Dimensions
        {
            get
            {
                return dimensions ?? (dimensions = new ObservableCollection<AutomaticImageDimension>());
            }
            set
            {
                if (value != dimensions)
                {
                    dimensions = value;
                    OnPropertyChanged(nameof(Dimensions));
                }
            }
        }


        public ObservableCollection<ImageDimension> AvailableImageDimensions
        {
            get { return availableImageDimensions; }
            set
            {
                // The new value is ignored only when it holds the same dimensions as the current
                // one, order aside, and the entries in Dimensions already match the current set.
                // For example, current {C,Z} and new {Z,C} with entries for C and Z is ignored.
                // With only a C entry, it is applied and resynced. Entries with a null Dimension
                // compare as the enum's default value.
                if (value != availableImageDimensions)
                {
                    // check if both collections, new AvailableImageDimensions and Dimensions, are the same
                    // if yes then ignore the change, otherwise set
                    if (!AvailableImageDimensions
                        .OrderBy(dimension => dimension)
                        .SequenceEqual(value.OrderBy(dimension => dimension))
                        || !AvailableImageDimensions
                        .OrderBy(dimension => dimension)
                        .SequenceEqual(Dimensions.Select(dimension => dimension.Dimension.GetValueOrDefault())
                                                 .OrderBy(dimension => dimension)))
                    {
                        availableImageDimensions = value;
                        OnPropertyChanged(nameof(AvailableImageDimensions));
                        // Runs after the property notification, so the entries are rebuilt after
                        // listeners see the new set.
                        UpdateDimensions();
                    }
                }
            }
        }

        /// <summary>
        /// Both collections start empty so the comparisons in the setter have something to order on
        /// the first assignment.
        /// </summary>
        public ImportImageSelectionViewModelBase()
        {
            dimensions = new ObservableCollection<AutomaticImageDimension>();
            availableImageDimensions = new ObservableCollection<ImageDimension>();
        }

        /// <summary>
        /// Reset all properties to their default values.
        /// </summary>
        public virtual void ResetToDefaults()
        {
        }

        protected void OnCheckConsistencyRequested()
        {
            if (CheckConsistency_Requested != null)
            {
                CheckConsistency_Requested(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Passes the live Dimensions collection, so handlers see later changes to it.
        /// </summary>
        protected void OnDimensionsChanged()
        {
            if (Dimensions_Changed != null)
            {
                Dimensions_Changed(this, new EventArgs<IList<AutomaticImageDimension>>(Dimensions));
            }
        }

        protected IList<ImageDimension> PossibleDimensions
        {
            get
            {
                // Built once on first access and reused afterwards.
                return possibleDimensions ?? (possibleDimensions = new List<ImageDimension> 
                { 
                    ImageDimension.C, 
                    ImageDimension.T, 
                    ImageDimension.Z, 
                    ImageDimension.M, 
                    ImageDimension.S 
                });
            }
        }
       
        /// <summary>
        /// Makes the dimensions consistent with the available dimensions. Calls OnDimensionsChanged().
        /// </summary>
        protected void UpdateDimensions()
        {

            // A null set leaves Dimensions untouched and raises no Dimensions_Changed.
            if (AvailableImageDimensions == null)
            {
                return;
            }

            // Remove all dimensions that are not available
            for (int i = 0; i < Dimensions.Count; i++)
            {
                if (!AvailableImageDimensions.Contains(Dimensions[i].Dimension.GetValueOrDefault()))
                {
                    // Unsubscribing before removal stops a removed entry from raising
                    // DimensionProperty_Changed later.
                    Dimensions[i].PropertyChanged -= OnDimensionPropertyChanged;
                    Dimensions.RemoveAt(i);
                    // Stepping back re-checks the entry that shifted into slot i. Without it, with
                    // entries C,T and both unavailable, T would be skipped.
                    i--;
                }
            }

            // Add new dimenions
            foreach (var availableImageDimension in AvailableImageDimensions)
            {
                // Lifted equality means an entry whose Dimension is null never matches, so an
                // available dimension still gets its own entry.
                if (!Dimensions.Any(d => d.Dimension == availableImageDimension))
                {
                    // New entries start enabled with start, end and step all at 1.
                    AutomaticImageDimension newDimension = new AutomaticImageDimension()
                    {
                        Dimension = availableImageDimension,
                        Enabled = true,
                        StartIndex = 1,
                        EndIndex = 1,
                        Step = 1
                    };
                    newDimension.PropertyChanged += OnDimensionPropertyChanged;
                    Dimensions.Add(newDimension);
                }
            }


            // Raised after every resync, even when no entry was added or removed.
            OnDimensionsChanged();
        }

        /// <summary>
        /// Will be called when a dimension of the <see cref="Dimensions"/> collection changes.
        /// </summary>
        protected virtual void OnDimensionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Senders that are not AutomaticImageDimension are ignored.
            AutomaticImageDimension dimension = sender as AutomaticImageDimension;
            if (dimension != null && DimensionProperty_Changed != null)
            {
                DimensionProperty_Changed(this, new EventArgs<AutomaticImageDimension>(dimension));
            }
        }
    }
}
