/*
 * Holds the shared result of rating one group of contrast objects against each other. The derived
 * band and sampled classes pick one target contrast, sum the rest as crosstalk, and store the
 * totals through the protected setters here. The base constructor only keeps the list, so every
 * efficiency stays 0 and the target stays null until a derived constructor fills them. The nested
 * event arguments carry a band and a sampled rating of the same group together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.LM;

namespace Zenlelio.Micro.SmartSetup
{ /// <summary>
/// This class holds the crosstalk rating of n-spectra.
/// </summary>
    public class CrosstalkRating
    {
    /// <summary>
    /// Creates a crosstalk rating for the specified contrast objects.
    /// </summary>
    /// <param name="contrastObjects">A collection of n-contrast objects that have spectra.</param>
    public CrosstalkRating(List<ChannelContrastObject> contrastObjects)
    {
      // The caller's list is kept by reference, not copied, so later changes to it show in
      // ContrastObjects and ToString.
      this.contrastObjects = contrastObjects;
    }

    private List<ChannelContrastObject> contrastObjects;
    /// <summary>
    /// Gets a collection of all contrast objects in it's crosstalk rating.
    /// </summary>
    public List<ChannelContrastObject> ContrastObjects
    {
      get { return contrastObjects; }
    }

    /// <summary>
    /// Target, crosstalk and total efficiency are written only by derived constructors; in the
    /// shown derived classes Efficiency is always TargetEfficiency minus CrosstalkEfficiency, for
    /// example 0.8 - 0.4 = 0.4.
    /// </summary>
    private double targetEfficiency;
    /// <summary>
    /// Gets the target efficiency.
    /// </summary>
    public double TargetEfficiency
    {
      get { return targetEfficiency; }
      protected set { targetEfficiency = value; }
    }

    private double crosstalkEfficiency;
    /// <summary>
    /// Get the crosstalk efficiency.
    /// </summary>
    public double CrosstalkEfficiency
    {
      get { return crosstalkEfficiency; }
      protected set { crosstalkEfficiency = value; }
    }

    private double efficiency;
    /// <summary>
    /// Gets the efficiency (TargetEfficiency - CrosstalkEfficiency).
    /// </summary>
    public double Efficiency
    {
      get { return efficiency; }
      protected set { efficiency = value; }
    }


    private ChannelContrastObject targetContrast;
    /// <summary>
    /// Gets the contrast object with the highest SpectrumRating.Efficiency. Can be <c>null</c> if and
    /// only if HasTargetContrast is <c>false</c>.
    /// </summary>
    public ChannelContrastObject TargetContrast
    {
      get { return targetContrast; }
      protected set { targetContrast = value; }
    }
    
    /// <summary>
    /// Filled by derived constructors with every contrast object that was not chosen as target.
    /// </summary>
    private List<ChannelContrastObject> crosstalkContrasts = new List<ChannelContrastObject>();
    /// <summary>
    /// Gets the collection of crosstalk contrasts.
    /// </summary>
    public List<ChannelContrastObject> CrosstalkContrasts
    {
      get { return crosstalkContrasts; }
    }

    /// <summary>
    /// Indicates if this crosstalk rating has an target contrast.
    /// </summary>
    public bool HasTargetContrast
    {
      // False for an empty list, and false when no contrast had an efficiency above zero, since
      // the derived classes then choose no target.
      get { return !(targetContrast == null); }
    }

    /// <summary>
    /// Returns the string representation of the crosstalk rating.
    /// </summary>
    /// <returns>The string representation.</returns>
    public override string ToString()
    {
      List<string> tokens = new List<string>();
      foreach (ChannelContrastObject contrastObject in ContrastObjects)
      {
        // Example: objects named A and B give "A, B"; an empty list gives an empty string.
        tokens.Add(contrastObject.Name);
      }
      return string.Join(", ", tokens.ToArray());
    }

    /// <summary>
    /// Describes a crosstalk rating event.
    /// </summary>
    public class CrosstalkRatingEventArgs : EventArgs
    {
      /// <summary>
      /// Creates the crosstalk rating event.
      /// </summary>
      public CrosstalkRatingEventArgs(BandCrosstalkRating bandCrosstalkRating, SampledCrosstalkRating sampledCrosstalkRating)
      {
        BandCrosstalkRating = bandCrosstalkRating;
        SampledCrosstalkRating = sampledCrosstalkRating;
      }
      
      /// <summary>
      /// The band crosstalk rating.
      /// </summary>
      public BandCrosstalkRating BandCrosstalkRating
      {
        get; private set;
      }

      /// <summary>
      /// The sampled crosstalk rating.
      /// </summary>
      public SampledCrosstalkRating SampledCrosstalkRating
      {
        get; private set;
      }
    }
    }
}
