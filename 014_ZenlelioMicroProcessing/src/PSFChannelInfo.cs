/*
 * Holds the resolution figures of one PSF channel as read-only values. The default constructor
 * marks every figure as NaN, while the extents stay NaN until SetExtend supplies them together
 * with their threshold.
 */
using System.Globalization;

namespace Zenlelio.Micro.Processing
{
  public class PSFChannelInfo
  {
    private double peakIntensity;
    private double focusShift;
    private double axialFWHM;
    /// <summary>
    /// Defaults to 0 and is set by neither constructor.
    /// </summary>
    private double extendThreshold;
    private double transverseFWHM;
    private double transverseRayleigh;
    private double axialSampling;
    private double transverseSampling;
    /// <summary>
    /// The extents start as NaN under both constructors, and only SetExtend changes them.
    /// </summary>
    private double transverseExtend = double.NaN;
    private double axialExtend = double.NaN;
    private double transverseAU;
    private double axialAU;
    /// <summary>
    /// Both constructors overwrite this default of 1; the default constructor sets NaN.
    /// </summary>
    private double normFactor = 1.0;

    public PSFChannelInfo()
    {
      // Every figure except the extents and the threshold becomes NaN, so ToString reports the
      // instance as indeterminate.
      this.peakIntensity = this.focusShift = this.axialFWHM = this.transverseFWHM = this.transverseRayleigh =
          this.axialSampling = this.transverseSampling = this.transverseAU = this.axialAU = this.normFactor = double.NaN;
    }

    public PSFChannelInfo(double peakIntensity, double focusShift, double axialFWHM, double transverseFWHM,
        double transverseRayleigh, double axialSampling, double transverseSampling,
        double transverseAU, double axialAU, double normFactor)
    {
      this.peakIntensity = peakIntensity;
      this.focusShift = focusShift;
      this.axialFWHM = axialFWHM;
      this.transverseFWHM = transverseFWHM;
      this.transverseRayleigh = transverseRayleigh;
      this.axialSampling = axialSampling;
      this.transverseSampling = transverseSampling;
      this.transverseAU = transverseAU;
      this.axialAU = axialAU;
      this.normFactor = normFactor;
    }

    public double PeakIntensity
    {
      get { return this.peakIntensity; }
    }

    public double FocusShift
    {
      get { return this.focusShift; }
    }

    public double AxialFWHM
    {
      get { return this.axialFWHM; }
    }

    public double TransverseFWHM
    {
      get { return this.transverseFWHM; }
    }

    public double TransverseRayleigh
    {
      get { return this.transverseRayleigh; }
    }

    public double AxialSampling
    {
      get { return this.axialSampling; }
    }

    public double TransverseSampling
    {
      get { return this.transverseSampling; }
    }

    public double TransverseAU
    {
      get { return this.transverseAU; }
    }

    public double AxialAU
    {
      get { return this.axialAU; }
    }

    public double TransverseExtend
    {
      get { return this.transverseExtend; }
    }

    public double AxialExtend
    {
      get { return this.axialExtend; }
    }

    public double NormFactor
    {
      get { return this.normFactor; }
    }

    public double ExtendThreshold
    {
      get { return this.extendThreshold; }
    }

    /// <summary>
    /// Sets both extents and their threshold at once.
    /// </summary>
    public void SetExtend(double transverse, double axial, double threshold)
    {
      this.transverseExtend = transverse;
      this.axialExtend = axial;
      this.extendThreshold = threshold;
    }

    public override string ToString()
    {
      // A NaN peak intensity marks the instance as indeterminate, whatever the other figures hold.
      if( double.IsNaN(this.peakIntensity) )
      {
        return "Indeterminate";
      }

      // Prints the transverse Rayleigh value as Lateral and the axial FWHM as Axial, each to two
      // significant digits in the current UI culture; for example, 0.2345 prints as 0.23.
      return string.Format(CultureInfo.CurrentUICulture, "Lateral:{0:g2} Axial:{1:g2} Focus shift:{2:g2}",
          this.transverseRayleigh, this.axialFWHM, this.focusShift);
    }
  }
}
