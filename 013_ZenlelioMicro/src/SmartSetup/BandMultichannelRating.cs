/*
 * Combines a list of BandCrosstalkRating results into one band-spectrum multichannel rating. The
 * constructor visits each rating once. It appends the rating's target contrast, efficiency and
 * spectrum rating to the target side, and its crosstalk contrasts, efficiency and spectrum ratings
 * to the crosstalk side, then sets Efficiency from the two sums.
 */
using System.Collections.Generic;
using Zenlelio.Micro.LM;

namespace Zenlelio.Micro.SmartSetup
{ 
    /// <summary>
    /// This class holds the crosstalk ratings of n-contrast objects with band spectra.
    /// </summary>
    public class BandMultichannelRating : MultichannelRating
    {
      /// <summary>
      /// Kept in the same order as TargetContrasts, since both are appended together and only for
      /// ratings that have a target.
      /// </summary>
      private List<BandSpectrumRating> targetSpectrumRatings = new List<BandSpectrumRating>();
      private List<BandSpectrumRating> crosstalkSpectrumRatings = new List<BandSpectrumRating>();

      /// <summary>
      /// Creates a multichannel rating of n-contrast objects.
      /// </summary>
      /// <param name="contrastObjects">A collection of n-contrast objects that have spectra.</param>
      /// <param name="crosstalkRatings">The crosstalk ratings.</param>
      public BandMultichannelRating(List<ChannelContrastObject> contrastObjects,
        List<BandCrosstalkRating> crosstalkRatings)
        : base(contrastObjects)
      {
        #region init target and crosstalk efficiency
        // Example: ratings with target 0.8 and crosstalk 0.4, and with target 0.6 and crosstalk
        // 0.1, give TargetEfficiency 1.4, CrosstalkEfficiency 0.5 and Efficiency 0.9.
        foreach (BandCrosstalkRating ctr in crosstalkRatings)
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
          // Crosstalk is added even for a rating without a target, where all its contrasts are
          // crosstalk.
          CrosstalkEfficiency += ctr.CrosstalkEfficiency;
          CrosstalkSpectrumRatings.AddRange(ctr.CrosstalkSpectrumRatings);
        }

        #region set efficiency
        Efficiency = TargetEfficiency - CrosstalkEfficiency;
        #endregion set efficiency

        #endregion init target and crosstalk efficiency
      }

      /// <summary>
      /// Gets the collection of target spectrum ratings.
      /// </summary>
      public List<BandSpectrumRating> TargetSpectrumRatings
      {
        get { return targetSpectrumRatings; }
      }

      /// <summary>
      /// Gets the collection of crosstalk spectrum ratings.
      /// </summary>
      public List<BandSpectrumRating> CrosstalkSpectrumRatings
      {
        get { return crosstalkSpectrumRatings; }
      }
    }
}
