/*
 * Base type for the rating of one contrast object's spectrum against a reference spectrum. Derived
 * band and sampled classes integrate both spectra in their constructors and write Integral,
 * ReferenceIntegral and Efficiency through the protected setters. The crosstalk ratings then
 * compare Efficiency values across contrasts. The nested event arguments pair a band and a sampled
 * rating.
 */
using System;
using Zenlelio.Micro.LM;

namespace Zenlelio.Micro.SmartSetup
{ /// <summary>
/// This class describes the quality of a single spectrum.
/// </summary>
    public class SpectrumRating
    {
    /// <summary>
    /// Creates a SpectrumRating for the specified contrast object.
    /// </summary>
    /// <param name="contrastObject">The contrast object.</param>
    public SpectrumRating(ChannelContrastObject contrastObject)
    {
      this.contrastObject = contrastObject;
    }

    private ChannelContrastObject contrastObject;
    /// <summary>
    /// Gets the contrast object.
    /// </summary>
    public ChannelContrastObject ContrastObject
    {
      get { return contrastObject; }
    }

    private double integral;
    /// <summary>
    /// Gets the integral.
    /// </summary>
    public double Integral
    {
      get { return integral; }
      protected set { integral = value; }
    }

    private double referenceIntegral;
    /// <summary>
    /// Gets the reference integral.
    /// </summary>
    public double ReferenceIntegral
    {
      get { return referenceIntegral; }
      protected set { referenceIntegral = value; }
    }

    /// <summary>
    /// In the shown derived classes this is Integral divided by ReferenceIntegral. It stays 0 when
    /// the reference integral is 0, so such a contrast is never chosen as target by the shown
    /// crosstalk ratings.
    /// </summary>
    private double efficiency;
    /// <summary>
    /// Gets the efficiency.
    /// </summary>
    public double Efficiency
    {
      get { return efficiency; }
      protected set { efficiency = value; }
    }

    /// <summary>
    /// Returns a string representation of the spectrum rating.
    /// </summary>
    /// <returns>The string representation.</returns>
    public override string ToString()
    {
      // Shows the contrast name followed by its contrast methods in brackets; a null
      // ContrastObject makes this throw NullReferenceException.
      return string.Format("{0} [{1}]", ContrastObject.Name, ContrastObject.ContrastMethods);
    }
      
    /// <summary>
    /// Describes a spectrum rating event.
    /// </summary>
    public class SpectrumRatingEventArgs : EventArgs
    {
      /// <summary>
      /// Initializes the event arguments.
      /// </summary>
      /// <param name="bandSpectrumRating">The band spectrum rating.</param>
      /// <param name="sampledSpectrumRating">The sampled spectrum rating.</param>
      public SpectrumRatingEventArgs(BandSpectrumRating bandSpectrumRating, SampledSpectrumRating sampledSpectrumRating)
      {
        // The constructor stores both ratings as given, without any null checks.
        BandSpectrumRating = bandSpectrumRating;
        SampledSpectrumRating = sampledSpectrumRating;
      }

      /// <summary>
      /// Gets the band spectrum rating.
      /// </summary>
      public BandSpectrumRating BandSpectrumRating
      {
        get; 
        private set;
      }

      /// <summary>
      /// Gets the sampled spectrum rating.
      /// </summary>
      public SampledSpectrumRating SampledSpectrumRating
      {
        get;
        private set;
      }
    }
    }
}
