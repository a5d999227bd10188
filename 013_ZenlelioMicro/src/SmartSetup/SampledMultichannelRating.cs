/*
 * Combines a list of SampledCrosstalkRating results into one sampled-spectrum multichannel rating.
 * Each rating is visited once. Its target, when present, feeds the target lists and sum, its
 * crosstalk always feeds the crosstalk lists and sum, and Efficiency is their difference.
 */
using System.Collections.Generic;
using Zenlelio.Micro.LM;

namespace Zenlelio.Micro.SmartSetup
{ 
    /// <summary>
    /// This class holds the crosstalk ratings of n-contrast objects with sampled spectra.
    /// </summary>
    public class SampledMultichannelRating : MultichannelRating
    {
      /// <summary>
      /// Target spectrum ratings line up with TargetContrasts, as both are appended only for
      /// ratings with a target.
      /// </summary>
      private List<SampledSpectrumRating> targetSpectrumRatings = new List<SampledSpectrumRating>();
      private List<SampledSpectrumRating> crosstalkSpectrumRatings = new List<SampledSpectrumRating>();

      /// <summary>
      /// Creates a multichannel rating of n-contrast objects.
      /// </summary>
      /// <param name="contrastObjects">A collection of n-contrast objects that have spectra.</param>
      /// <param name="crosstalkRatings">The crosstalk ratings.</param>
      public SampledMultichannelRating(List<ChannelContrastObject> contrastObjects,
        List<SampledCrosstalkRating> crosstalkRatings)
        : base(contrastObjects)
      {
        #region init target and crosstalk efficiency
        // Example: a rating with target 0.7 and crosstalk 0.4, plus one with no target and
        // crosstalk 0.3, give TargetEfficiency 0.7, CrosstalkEfficiency 0.7 and Efficiency 0.
        foreach (SampledCrosstalkRating ctr in crosstalkRatings)
        {
          //targets
          if (ctr.HasTargetContrast)
          {
            //add contrast
            TargetContrasts.Add(ctr.TargetContrast);

            //add efficency
            TargetEfficiency += ctr.TargetEfficiency;

            //add spectrum
            TargetSpectrumRatings.Add(ctr.TargetSpectrumRating);
          }

          //crosstalks
          CrosstalkContrasts.AddRange(ctr.CrosstalkContrasts);
          CrosstalkEfficiency += ctr.CrosstalkEfficiency;
          CrosstalkSpectrumRatings.AddRange(ctr.CrosstalkSpectrumRatings);
        }

        #region set efficiency
        // Set after the loop so both sums are complete; an empty rating list leaves all three
        // values at 0.
        Efficiency = TargetEfficiency - CrosstalkEfficiency;
        #endregion set efficiency

        #endregion init target and crosstalk efficiency
      }

      /// <summary>
      /// Gets the collection of target spectrum ratings.
      /// </summary>
      public List<SampledSpectrumRating> TargetSpectrumRatings
      {
        get { return targetSpectrumRatings; }
      }

      /// <summary>
      /// Gets the collection of crosstalk spectrum ratings.
      /// </summary>
      public List<SampledSpectrumRating> CrosstalkSpectrumRatings
      {
        get { return crosstalkSpectrumRatings; }
      }
    }
}
