/*
 * Rates a sampled spectrum of one contrast object against a sampled reference spectrum, using the
 * Integrate method of SpectrumDataCollection and computing the efficiency once in the constructor.
 */
using Zenlelio.Micro.LM;

namespace Zenlelio.Micro.SmartSetup
{ /// <summary>
/// This class describes the quality of a single spectrum.
/// </summary>
    public class SampledSpectrumRating : SpectrumRating
    {
    private Purl.Net.Exeml.SpectrumDataCollection spectrum;
    /// <summary>
    /// Gets the spectrum.
    /// </summary>
    public Purl.Net.Exeml.SpectrumDataCollection Spectrum
    {
      get { return spectrum; }
    }

    private Purl.Net.Exeml.SpectrumDataCollection referenceSpectrum;
    /// <summary>
    /// Gets the reference spectrum.
    /// </summary>
    public Purl.Net.Exeml.SpectrumDataCollection ReferenceSpectrum
    {
      get { return referenceSpectrum; }
    }

    /// <summary>
    /// Creates a SpectrumRating for a spectrum of a contrast object and a reference.
    /// </summary>
    /// <param name="contrastObject">The contrast object.</param>
    /// <param name="spectrum">Specified spectrum.</param>
    /// <param name="referenceSpectrum">Specified reference spectrum.</param>
    public SampledSpectrumRating(ChannelContrastObject contrastObject, Purl.Net.Exeml.SpectrumDataCollection spectrum, Purl.Net.Exeml.SpectrumDataCollection referenceSpectrum)
      : base(contrastObject)
    {
      // The collections are kept by reference and exposed through Spectrum and ReferenceSpectrum.
      this.spectrum = spectrum;
      this.referenceSpectrum = referenceSpectrum;

      // Must follow the field assignments, since CalculateEfficiency integrates both spectra.
      CalculateEfficiency();
    }

    private void CalculateEfficiency()
    {
      this.Integral = spectrum.Integrate();
      this.ReferenceIntegral = referenceSpectrum.Integrate();

      // With a zero reference integral Efficiency stays 0 instead of dividing by zero. Example:
      // integral 12 over reference 48 gives 0.25.
      if (ReferenceIntegral != 0.0)
      {
        this.Efficiency = this.Integral / this.ReferenceIntegral;
      }
    }
    }
}
