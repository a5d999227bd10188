/*
 * Rates a band spectrum of one contrast object by comparing its integral with that of a reference
 * band spectrum, and computes the result once in the constructor.
 */
using Zenlelio.Micro.LM;

namespace Zenlelio.Micro.SmartSetup
{ /// <summary>
/// This class describes the quality of a single spectrum.
/// </summary>
    public class BandSpectrumRating : SpectrumRating
    {
    /// <summary>
    /// Both spectra are kept by reference for later inspection through Spectrum and
    /// ReferenceSpectrum.
    /// </summary>
    private BandSpectrum spectrum;
    /// <summary>
    /// Gets the spectrum.
    /// </summary>
    public BandSpectrum Spectrum
    {
      get { return spectrum; }
    }

    private BandSpectrum referenceSpectrum;
    /// <summary>
    /// Gets the reference spectrum.
    /// </summary>
    public BandSpectrum ReferenceSpectrum
    {
      get { return referenceSpectrum; }
    }

    /// <summary>
    /// Creates a SpectrumRating for a spectrum of a contrast object and a reference.
    /// </summary>
    /// <param name="contrastObject">The contrast object.</param>
    /// <param name="spectrum">Specified spectrum.</param>
    /// <param name="referenceSpectrum">Specified reference spectrum.</param>
    public BandSpectrumRating(ChannelContrastObject contrastObject, BandSpectrum spectrum, BandSpectrum referenceSpectrum)
      :base(contrastObject)
    {
      this.spectrum = spectrum;
      this.referenceSpectrum = referenceSpectrum;

      // Runs after both fields are set because CalculateEfficiency integrates them.
      CalculateEfficiency();
    }

    private void CalculateEfficiency()
    {
      this.Integral = spectrum.Integrate();
      this.ReferenceIntegral = referenceSpectrum.Integrate();

      // A zero reference integral leaves Efficiency at 0 and avoids dividing by zero. Example:
      // integral 30 over reference 60 gives 0.5.
      if (ReferenceIntegral != 0.0)
      {
        this.Efficiency = this.Integral / this.ReferenceIntegral;
      }
    }
    }
}
