/*
 * Exposes the emission, excitation and extinction spectra of a Spectra object through three
 * spectrum child view models created on first access. The Spectra object is observed with a weak
 * event listener. Any property change on it, whatever its name, refreshes all three children, and
 * so does replacing Data. Children not yet read are skipped, and each one is filled from the
 * current Data when it is created.
 */
using System.ComponentModel;
using System.Windows;
using Purl.Net.Exeml;
using CyriTix.ViewModels;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.ViewModels
{
    /// <summary>
    /// Represents the <see cref="Spectra"/> view model.
    /// </summary>
    public class ExemlSpectraViewModel : LightweightViewModelBase
    {
        /// <summary>
        /// One listener instance for the lifetime of this view model, so it can be detached from
        /// the old Spectra and attached to the new one when Data changes.
        /// </summary>
        private readonly IWeakEventListener listener;

        private Spectra spectra;

        private ExemlSpectrumViewModel emission;

        private ExemlSpectrumViewModel excitation;

        private ExemlSpectrumViewModel extinction;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExemlSpectraViewModel"/> class.
        /// </summary>
        public ExemlSpectraViewModel()
        {
            this.listener = new WeakEventListener<PropertyChangedEventArgs>(this.OnObservedPropertyChanged);
        }

        /// <summary>
        /// Gets or sets the observed dataset.
        /// </summary>
        public Spectra Data
        {
            get
            {
                return this.spectra;
            }

            set
            {
                Spectra currentValue = this.spectra;
                // The comparison is by reference, so reassigning the same object neither
                // resubscribes nor refreshes.
                if (currentValue != value)
                {
                    if (currentValue != null)
                    {
                        // The previous object is detached first, so its changes no longer reach
                        // these children.
                        PropertyChangedEventManager.RemoveListener(currentValue, this.listener, string.Empty);
                    }

                    if (value != null)
                    {
                        // An empty property name registers for changes to all properties of the
                        // object.
                        PropertyChangedEventManager.AddListener(value, this.listener, string.Empty);
                    }

                    this.spectra = value;
                    this.UpdateEmission();
                    this.UpdateExcitation();
                    this.UpdateExtinction();
                    this.OnPropertyChanged("Data");
                }
            }
        }

        /// <summary>
        /// Gets the VM representing the emission.
        /// </summary>
        public ExemlSpectrumViewModel Emission
        {
            get
            {
                if (this.emission == null)
                {
                    this.emission = new ExemlSpectrumViewModel();
                    // Filled at once, because earlier updates skipped this child while it did not
                    // exist.
                    this.UpdateEmission();
                }

                return this.emission;
            }
        }

        /// <summary>
        /// Gets the VM representing the excitation.
        /// </summary>
        public ExemlSpectrumViewModel Excitation
        {
            get
            {
                if (this.excitation == null)
                {
                    this.excitation = new ExemlSpectrumViewModel();
                    this.UpdateExcitation();
                }

                return this.excitation;
            }
        }

        /// <summary>
        /// Gets the VM representing the extinction coefficient.
        /// </summary>
        public ExemlSpectrumViewModel Extinction
        {
            get
            {
                if (this.extinction == null)
                {
                    this.extinction = new ExemlSpectrumViewModel();
                    this.UpdateExtinction();
                }

                return this.extinction;
            }
        }

        private void OnObservedPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The property name is not inspected; every notification re-pushes all three spectra
            // to the children that exist.
            this.UpdateEmission();
            this.UpdateExcitation();
            this.UpdateExtinction();
        }

        private void UpdateExtinction()
        {
            if (this.extinction != null)
            {
                // Null Data clears the child's spectrum, so an old spectrum is not left showing.
                this.extinction.Spectrum = this.Data == null ? null : this.Data.Extinction;
            }
        }

        private void UpdateExcitation()
        {
            if (this.excitation != null)
            {
                this.excitation.Spectrum = this.Data == null ? null : this.Data.Excitation;
            }
        }

        private void UpdateEmission()
        {
            if (this.emission != null)
            {
                this.emission.Spectrum = this.Data == null ? null : this.Data.Emission;
            }
        }
    }
}
