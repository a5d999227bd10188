/*
 * Wraps a dataset and exposes its Spectra and Emitter parts through child view models that are
 * created on first access. Property changes on the dataset are observed through a weak event
 * listener. Each change, or a replacement of the dataset itself, pushes the current parts into
 * whichever children exist. Until a child has been read, nothing is pushed to it.
 */
using System.ComponentModel;
using System.Windows;
using Purl.Net.Exeml;
using CyriTix.ViewModels;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.ViewModels
{
    /// <summary>
    /// Provides a view model for a dataset.
    /// </summary>
    public class ExemlDataSetViewModel : LightweightViewModelBase
    {
        /// <summary>
        /// Created once and reused, so the same listener instance can be removed from an old
        /// dataset and added to a new one; the weak event manager keeps the dataset from holding
        /// this view model alive.
        /// </summary>
        private readonly IWeakEventListener listener;

        private ExemlDataSet dataset;

        private ExemlSpectraViewModel spectra;

        private ExemlEmitterViewModel emitter;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExemlDataSetViewModel"/> class.
        /// </summary>
        /// <param name="dataset">The observed dataset.</param>
        public ExemlDataSetViewModel(ExemlDataSet dataset)
        {
            this.dataset = dataset;
            this.listener = new WeakEventListener<PropertyChangedEventArgs>(this.OnObservedPropertyChanged);
            if (dataset != null)
            {
                // An empty property name subscribes to change notifications for every property of
                // the dataset.
                PropertyChangedEventManager.AddListener(dataset, this.listener, string.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the observed dataset.
        /// </summary>
        public ExemlDataSet DataSet
        {
            get
            {
                return this.dataset;
            }

            set
            {
                ExemlDataSet currentValue = this.dataset;
                if (currentValue != value)
                {
                    // The old dataset is unsubscribed before the new one is subscribed, so only
                    // the current dataset can trigger updates.
                    if (currentValue != null)
                    {
                        PropertyChangedEventManager.RemoveListener(currentValue, this.listener, string.Empty);
                    }

                    if (value != null)
                    {
                        PropertyChangedEventManager.AddListener(value, this.listener, string.Empty);
                    }

                    this.dataset = value;
                    this.UpdateSpectra();
                    this.UpdateEmitter();
                    this.OnPropertyChanged("DataSet");
                }
            }
        }

        /// <summary>
        /// Gets the view model providing a representation of the <see cref="Spectra"/> object.
        /// </summary>
        public ExemlSpectraViewModel Spectra
        {
            get
            {
                if (this.spectra == null)
                {
                    this.spectra = new ExemlSpectraViewModel();
                    // The new child is filled at once from the current dataset, because earlier
                    // updates skipped it while it was null.
                    this.UpdateSpectra();
                }

                return this.spectra;
            }
        }

        /// <summary>
        /// Gets the view model providing a representation of the <see cref="Emitter"/> object.
        /// </summary>
        public ExemlEmitterViewModel Emitter
        {
            get
            {
                if (this.emitter == null)
                {
                    this.emitter = new ExemlEmitterViewModel();
                    // Same pattern as Spectra: the emitter child gets the current dataset's
                    // emitter, or null, as soon as it exists.
                    this.UpdateEmitter();
                }

                return this.emitter;
            }
        }

        private void UpdateSpectra()
        {
            if (this.spectra != null)
            {
                this.spectra.Data = this.DataSet == null ? null : this.DataSet.Spectra;
            }
        }

        private void UpdateEmitter()
        {
            if (this.emitter != null)
            {
                this.emitter.Data = this.DataSet == null ? null : this.DataSet.Emitter;
            }
        }

        private void OnObservedPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            string propertyName = e.PropertyName;
            // A null or empty property name means all properties changed, so both parts are
            // refreshed; any other name besides Spectra and Emitter is ignored.
            bool updateAll = string.IsNullOrEmpty(propertyName);
            if (updateAll || propertyName == "Spectra")
            {
                this.UpdateSpectra();
            }

            if (updateAll || propertyName == "Emitter")
            {
                this.UpdateEmitter();
            }
        }
    }
}
