/*
 * Prepares one named spectrum for display, together with its integrated intensity and its
 * efficiency relative to a reference spectrum. The two constructors accept band spectra or sampled
 * data and do the same work. Each optionally adds the reference as a thin white outline, adds the
 * spectrum as a filled white drawing, integrates both and divides the results. All values are
 * computed once at construction and exposed through read-only properties.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using Purl.Net.Exeml;
using Zenlelio.Micro.LM;

namespace Zenlelio.Micro.SmartSetup.ViewModels
{
    public class SpectrumViewModel2 : ViewModelBase
    {
        string type;
        string name;
        SpectrumDrawingCollection spectra = new SpectrumDrawingCollection();
        double intensity;
        double referenceIntensity;
        double efficiency;

        public SpectrumViewModel2(string type, string name, BandSpectrum spectrum, BandSpectrum referenceSpectrum, bool isReferenceVisible = false)
        {
            this.type = type;
            this.name = name;
            // The reference outline is added before the filled spectrum and only on request. Its
            // intensity is integrated whether or not it is shown.
            if (isReferenceVisible)
            {
                spectra.Add(new SpectrumDrawing(null,
                                                new System.Windows.Media.Pen(Brushes.White, 0.33),
                                                                             referenceSpectrum));
            }

            spectra.Add(new SpectrumDrawing(Brushes.White,
                                            null,
                                            spectrum));
            intensity = spectrum.Integrate();
            referenceIntensity = referenceSpectrum.Integrate();
            // Efficiency is intensity divided by reference intensity; for example, 30 over 120
            // gives 0.25. When the reference integrates to zero, the field keeps its default of 0.
            if (referenceIntensity != 0)
            {
                efficiency = intensity / referenceIntensity;
            }
        }

        public SpectrumViewModel2(string type, string name, SpectrumDataCollection spectrum, SpectrumDataCollection referenceSpectrum, bool isReferenceVisible = false)
        {
            this.type = type;
            this.name = name;
            if (isReferenceVisible)
            {
                spectra.Add(new SpectrumDrawing(null,
                                                new System.Windows.Media.Pen(Brushes.White, 0.33),
                                                                             referenceSpectrum));
            }

            spectra.Add(new SpectrumDrawing(Brushes.White,
                                            null,
                                            spectrum));
            intensity = spectrum.Integrate();
            referenceIntensity = referenceSpectrum.Integrate();
            // Same zero guard as the band constructor: a reference that integrates to zero leaves
            // efficiency at 0.
            if (referenceIntensity != 0)
            {
                efficiency = intensity / referenceIntensity;
            }
        }

        public string Type
        {
            get { return type; }
        }

        public string Name
        {
            get { return name; }
        }

        public SpectrumDrawingCollection Spectra
        {
            get { return spectra; }
        }

        public double Intensity
        {
            get { return intensity; }
        }

        public double ReferenceIntensity
        {
            get { return referenceIntensity; }
        }

        public double Efficiency
        {
            get { return efficiency; }
        }
    }
}
