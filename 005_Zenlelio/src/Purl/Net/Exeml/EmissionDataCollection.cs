using System;
using System.Windows;
using System.Xml.Serialization;

using Purl.Net.Exeml.Color;

namespace Purl.Net.Exeml {
    /// <summary>
    /// Represents the data series for an emission spectrum with arbitrary but strictly increasing wavelengths values.
    /// </summary>
    [XmlRoot(ElementName = "data", Namespace=Xml.Namespace, IsNullable = false)]
    public class EmissionDataCollection : SpectrumDataCollection {

        #region Non-public

        protected EmissionDataCollection(EmissionDataCollection other) : base(other) {
            // The base copy constructor does not copy event handlers, so the clone subscribes its
            // own cache reset.
            Init();
        }

        #endregion Non-public

        #region Public

        /// <summary>
        /// Initializes a new instance of the <see cref="EmissionDataCollection"/> class.
        /// </summary>
        public EmissionDataCollection() {
            Init();
        }

        #endregion Public

        #region Operations

        private void Init() {
            // Any change to the points clears the cached colour and announces it, so Color is
            // recomputed on the next read.
            CollectionChanged += (source, args) => {
                this.color = null;
                OnPropertyChanged("Color");
            };
        }

        #endregion Operations

        #region Overrides

        /// <see cref="Freezable.CreateInstanceCore()"/>
        public override ExemlFreezable Clone() {
            return new EmissionDataCollection(this);
        }

        #endregion Overrides

        #region Properties

        /// <summary>
        /// Null until first read and again after each change to the points.
        /// </summary>
        private RgbColor? color = null;

        /// <summary>
        /// The represented color using the sRGB color scheme.
        /// </summary>
        /// <value>An RGB value with normalized components within the range 0.0 - 1.0.</value>
        public RgbColor Color {
            get {
                if (!this.color.HasValue) {
                    // The spectrum is sampled through GetValueAt, so wavelengths outside the data
                    // count as intensity 0.
                    var cie = new CieColor(new Spectrum(GetValueAt));
                    var rgb = cie.ToRgbColorInsideGamut(ColorSystem.Srgb);
                    // Normalize only the values between 0.0 and 1.0
                    // since we are only interested in the color association.
                    rgb = rgb.Normalize();
                    this.color = rgb;
                }
                return this.color.Value;
            }
        }

        #endregion Properties
    }
}
