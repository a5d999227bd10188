/*
 * Holds one spectrum for display: whether it is an excitation or an emission curve, its data, and
 * the brush and pen to draw it with. Every setter raises PropertyChanged with the property's name
 * so that bound views redraw. The constructors assign fields directly and raise nothing.
 */
using System;
using System.Windows.Media;
using Zenlelio.Micro.LM;
using Purl.Net.Exeml;
using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.SmartSetup.ViewModels
{
    public class SpectrumViewModel : ViewModelBase
    {
        // sub types

        public enum Type
        {
            /// <summary>
            /// None is the value the parameterless constructor uses, before a type has been
            /// assigned.
            /// </summary>
            None, Excitation, Emission
        }

        // fields

        Type spectrumType;
        Brush brush;
        Pen pen;
        SpectrumDataCollection spectrum;

        // constructor

        public SpectrumViewModel()
        {
            // Leaves every value unset so that properties can be filled in afterwards, each
            // raising its own notification.
            spectrumType = Type.None;
            brush = null;
            pen = null;
            spectrum = null;
        }

        public SpectrumViewModel(Type spectrumType, SpectrumDataCollection spectrum, Brush brush, Pen pen)
        {
            this.spectrumType = spectrumType;
            this.brush = brush;
            this.pen = pen;
            this.spectrum = spectrum;
        }

        // properties

        public Type SpectrumType
        {
            get { return spectrumType; }
            set
            {
                this.spectrumType = value;
                OnPropertyChanged("SpectrumType");
            }
        }

        public Brush Brush
        {
            get { return brush; }
            set
            {
                this.brush = value;
                OnPropertyChanged("Brush");
            }
        }

        public Pen Pen
        {
            get { return pen; }
            set
            {
                this.pen = value;
                OnPropertyChanged("Pen");
            }
        }

        public SpectrumDataCollection Spectrum
        {
            get { return spectrum; }
            set
            {
                this.spectrum = value;
                OnPropertyChanged("Spectrum");
            }
        }
    }
}
