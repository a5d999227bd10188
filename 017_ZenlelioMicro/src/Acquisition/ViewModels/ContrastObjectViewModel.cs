/*
 * Wraps one ChannelContrastObject for display: name, illumination type, pseudo colour, and
 * excitation and emission spectra with brushes coloured from each spectrum's peak wavelength. Name
 * and IlluminationType read straight from the wrapped object, so SetData must be called first; it
 * fills every other property in one pass.
 */
namespace Zenlelio.Micro.Acquisition.ViewModels
{
    using System.Windows.Media;

    using Zenlelio.Micro.Algorithm;
    using Zenlelio.Micro.LM;

    using SpectrumDataCollection = Purl.Net.Exeml.SpectrumDataCollection;

    public class ContrastObjectViewModel : ViewModelBase
    {
        #region Fields

        private ChannelContrastObject contrastObject;        
        private bool isSelected;
        /// <summary>
        /// Stays white until SetData copies the object's colour.
        /// </summary>
        private Color pseudoColor = Colors.White;
        private Brush drawingBrush;

        #endregion

        #region Ctors and Dtor

        public ContrastObjectViewModel()
        {
            this.isSelected = false;
        }

        #endregion

        #region Public Properties

        public ChannelContrastObject ContrastObject
        {
            get
            {
                return this.contrastObject;
            }
        }

        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }
            set
            {
                this.isSelected = value;
                this.OnPropertyChanged("IsSelected");
            }
        }

        public IlluminationType IlluminationType
        {
            get
            {
                return this.contrastObject.IlluminationType;
            }
        }

        public string Name
        {
            get
            {
                return this.contrastObject.Name;
            }
        }

        /// <summary>
        /// Set only by SetData; these auto-properties raise no change notification.
        /// </summary>
        public SpectrumDataCollection ExcitationSpectrum
        {
            get;
            private set;
        }

        public SpectrumDataCollection EmissionSpectrum
        {
            get;
            private set;
        }

        public Color PseudoColor
        {
            get
            {
                return this.pseudoColor;
            }
            set
            {
                // Notification fires only on an actual change.
                if (this.pseudoColor != value)
                {
                    this.pseudoColor = value;
                    this.OnPropertyChanged("PseudoColor");
                }
            }
        }

        public Brush DrawingBrush
        {
            get
            {
                return this.drawingBrush;
            }
            set
            {
                this.drawingBrush = value;
                this.OnPropertyChanged("DrawingBrush");
            }
        }

        public Brush BarBrush
        {
            get;
            private set;
        }

        public Brush ExcitationBrush
        {
            get;
            private set;
        }

        public Brush EmissionBrush
        {
            get;
            private set;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Copies the object's colour into PseudoColor and a new solid drawing brush, then picks
        /// spectra and brushes by illumination type. Types other than Dia, Dic and Reflected leave
        /// the spectra and spectrum brushes as they were.
        /// </summary>
        public void SetData(ChannelContrastObject contrastObject)
        {            
            this.contrastObject = contrastObject;

            // set the drawing brush
            this.PseudoColor = contrastObject.Color;
            this.DrawingBrush = new SolidColorBrush(contrastObject.Color);

            // set the spectra brushes (and the bar brush)
            switch (contrastObject.IlluminationType)
            {
                case IlluminationType.Transmitted:
                case IlluminationType.TransmittedLightDifferentialInterferenceContrast:
                    // Transmitted types get a flat spectrum of ones and white brushes.
                    this.ExcitationSpectrum = TransmittanceDataCollection.One;
                    this.EmissionSpectrum = TransmittanceDataCollection.One;
                    this.ExcitationBrush = Brushes.White;
                    this.EmissionBrush = Brushes.White;
                    break;

                case IlluminationType.Reflected:
                    // The reflected branch expects a FluorescenceContrastObject and reads its
                    // sampled spectra.
                    FluorescenceContrastObject fco = contrastObject as FluorescenceContrastObject;

                    this.ExcitationSpectrum = fco.ExcitationSampledSpectrum;
                    this.EmissionSpectrum = fco.EmissionSampledSpectrum;
                   

                    Color excitationColor;
                    {
                        byte r, g, b;
                        // Maximum.X is the wavelength at the spectrum's peak, which
                        // WavelengthToRgb turns into the RGB bytes of the brush.
                        System.Windows.Point max = fco.ExcitationSampledSpectrum.Maximum;
                        bool calculated = WavelengthToRgb.Calculate(max.X, out r, out g, out b);
                        excitationColor = Color.FromRgb(r, g, b);
                    }
                    this.ExcitationBrush = new SolidColorBrush(excitationColor);


                    Color emissionColor;
                    {
                        byte r, g, b;
                        bool calculated = WavelengthToRgb.Calculate(fco.EmissionSampledSpectrum.Maximum.X, out r, out g, out b);
                        emissionColor = Color.FromRgb(r, g, b);
                    }
                    this.EmissionBrush = new SolidColorBrush(emissionColor);
                    break;
            }

            // The bar uses the drawing brush, or white when that brush is null, the shared
            // transparent brush, or its colour is fully transparent.
            if (this.drawingBrush == null || this.drawingBrush == Brushes.Transparent || contrastObject.Color.A == 0)
            {
                this.BarBrush = Brushes.White;
            }
            else
            {
                this.BarBrush = this.drawingBrush;
            }
        }

        #endregion
    }
}
