/*
 * Holds the totals for a whole channel proposal built from several crosstalk ratings. The derived
 * band and sampled classes walk the ratings, collect each target contrast into TargetContrasts and
 * every crosstalk contrast into CrosstalkContrasts, and sum their efficiencies through the
 * protected setters. The base constructor only keeps the list, so all sums stay 0 and both lists
 * stay empty until a derived constructor runs. The nested event arguments pair a band and a
 * sampled multichannel rating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.LM;

namespace Zenlelio.Micro.SmartSetup
{ 
    /// <summary>
    /// This class holds the crosstalk ratings of n-contrast objects with spectra.
    /// </summary>
    public class MultichannelRating
    {
      /// <summary>
      /// Creates a multichannel rating for the specified contrast objects.
      /// </summary>
      /// <param name="contrastObjects">A collection of n-contrast objects that have spectra.</param>
      public MultichannelRating(List<ChannelContrastObject> contrastObjects)
      {
        // The list is kept by reference, not copied; ContrastObjects and ToString reflect later
        // changes the caller makes to it.
        this.contrastObjects = contrastObjects;
      }

      
      private List<ChannelContrastObject> contrastObjects;
      /// <summary>
      /// Gets a collection of all contrast objects in it's channel proposal.
      /// </summary>
      public List<ChannelContrastObject> ContrastObjects
      {
        get { return contrastObjects; }
      }

      /// <summary>
      /// Sum of the target efficiencies of the crosstalk ratings that have a target; ratings
      /// without a target add nothing here.
      /// </summary>
      private double targetEfficiency;
      /// <summary>
      /// Gets the sum of all SpectrumRating.Efficiency getting registered to a target contrast.
      /// </summary>
      public double TargetEfficiency
      {
        get { return targetEfficiency; }
        protected set { targetEfficiency = value; }
      }

      private double crosstalkEfficiency;
      /// <summary>
      /// Gets the sum of SpectrumRating.Efficiency of the crosstalk spectra.
      /// </summary>
      public double CrosstalkEfficiency
      {
        get { return crosstalkEfficiency; }
        protected set { crosstalkEfficiency = value; }
      }

      /// <summary>
      /// Derived classes set this to TargetEfficiency minus CrosstalkEfficiency, so it can be
      /// negative when crosstalk outweighs the targets.
      /// </summary>
      private double efficiency;
      /// <summary>
      /// Gets the efficiency (TargetEfficiency - CrosstalkEfficiency).
      /// </summary>
      public double Efficiency
      {
        get { return efficiency; }
        protected set { efficiency = value; }
      }

      private List<ChannelContrastObject> targetContrasts = new List<ChannelContrastObject>();
      /// <summary>
      /// Gets the collection of target contrasts.
      /// </summary>
      public List<ChannelContrastObject> TargetContrasts
      {
        get { return targetContrasts; }
      }

      /// <summary>
      /// Gathers the crosstalk contrasts of every rating in order; an object appears more than once
      /// if it is crosstalk in several ratings.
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
    /// Returns the string representation of the contrast object.
    /// </summary>
    /// <returns>The string representation.</returns>
    public override string ToString()
    {
      List<string> tokens = new List<string>();
      foreach (ChannelContrastObject contrastObject in ContrastObjects)
      {
        // Names are joined with a comma and a space, for example "A, B, C".
        tokens.Add(contrastObject.Name);
      }
      return string.Join(", ", tokens.ToArray());
    }
      
    /// <summary>
    /// Describes a multichannel rating event.
    /// </summary>
    public class MultichannelRatingEventArgs : EventArgs
    {
      /// <summary>
      /// Creates the multichannel event.
      /// </summary>
      public MultichannelRatingEventArgs(BandMultichannelRating bandMultichannelRating, SampledMultichannelRating sampledMultichannelRating)
      {
        BandMultichannelRating = bandMultichannelRating;
        SampledMultichannelRating = sampledMultichannelRating;
      }
      
      /// <summary>
      /// The band multichannel rating.
      /// </summary>
      public BandMultichannelRating BandMultichannelRating
      {
        get; private set;
      }

      /// <summary>
      /// The sampled multichannel rating.
      /// </summary>
      public SampledMultichannelRating SampledMultichannelRating
      {
        get; private set;
      }
    }
    }
}
