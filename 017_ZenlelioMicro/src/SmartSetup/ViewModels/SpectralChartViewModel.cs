/*
 * Holds what a spectral chart binds to: a name, a collection of spectrum view models, and flags
 * for showing excitation and emission curves. IsEmpty follows the collection. Both
 * constructors subscribe to CollectionChanged, so any add, remove or reset recomputes it from the
 * count. Each setter raises PropertyChanged so that bound views react.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Zenlelio.Micro.LM;

namespace Zenlelio.Micro.SmartSetup.ViewModels
{
    public class SpectralChartViewModel : ViewModelBase
    {
        string name;
        bool isEmpty;

        bool isExcitationVisible;
        bool isEmissionVisible;
        ObservableCollection<SpectrumViewModel> spectra;

        // constructors

        public SpectralChartViewModel(string name)
        {
            this.name = name;
            isEmpty = true;
            isExcitationVisible = true;
            isEmissionVisible = true;
            spectra = new ObservableCollection<SpectrumViewModel>();
            // Subscribing keeps IsEmpty in step: adding the first spectrum fires the handler,
            // Count becomes 1, and IsEmpty turns false.
            spectra.CollectionChanged += Spectra_CollectionChanged;
        }

        public SpectralChartViewModel(ObservableCollection<SpectrumViewModel> spectra)
        {
            // IsEmpty starts from the supplied collection's current count, and that collection is
            // shared with the caller rather than copied.
            isEmpty = spectra.Count == 0;
            this.spectra = spectra;
            this.spectra.CollectionChanged += Spectra_CollectionChanged;
        }

        // properties

        public string Name
        {
            get { return name; }
            set
            {
                this.name = value;
                OnPropertyChanged("Name");
            }
        }
        public bool IsEmpty
        {
            get { return isEmpty; }
            // The setter is private, so only the class sets this value, always from the
            // collection's count.
            private set
            {
                this.isEmpty = value;
                OnPropertyChanged("IsEmpty");
            }
        }
        public bool IsExcitationVisible
        {
            get { return isExcitationVisible; }
            set
            {
                this.isExcitationVisible = value;
                OnPropertyChanged("IsExcitationVisible");
            }
        }
        public bool IsEmissionVisible
        {
            get { return isEmissionVisible; }
            set
            {
                this.isEmissionVisible = value;
                OnPropertyChanged("IsEmissionVisible");
            }
        }

        /// <summary>
        /// There is no setter, so bindings always see the instance that was assigned in the
        /// constructor.
        /// </summary>
        public ObservableCollection<SpectrumViewModel> Spectra
        {
            get { return spectra; }
        }

        /// <summary>
        /// This handler runs for every kind of change, including Reset. That is why it recomputes
        /// from Count rather than reading the event's item lists.
        /// </summary>
        void Spectra_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.IsEmpty = spectra.Count == 0;
        }
    }
}
