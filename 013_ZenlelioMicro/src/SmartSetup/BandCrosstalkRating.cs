/*
 * Rates one group of contrast objects using band spectra: the contrast with the highest
 * BandSpectrumRating efficiency becomes the target and all others count as crosstalk. The
 * constructor does all the work in two passes over the same list, first finding the maximum and
 * then splitting and summing. The results are read back through the base properties.
 */
using System.Collections.Generic;
using Zenlelio.Micro.LM;

namespace Zenlelio.Micro.SmartSetup
{ /// <summary>
/// This class holds the crosstalk rating of n-spectra.
/// </summary>
    public class BandCrosstalkRating : CrosstalkRating
    {
    private BandSpectrumRating targetSpectrumRating;
    private List<BandSpectrumRating> crosstalkSpectrumRatings = new List<BandSpectrumRating>();

    /// <summary>
    /// Creates a crosstalk rating for the specified contrast objects.
    /// </summary>
    /// <param name="contrastObjects">A collection of n-contrast objects that have spectra.</param>
    /// <param name="spectrumRatings">The spectrum ratings.</param>
    public BandCrosstalkRating(List<ChannelContrastObject> contrastObjects, Dictionary<ChannelContrastObject, BandSpectrumRating> spectrumRatings)
      : base(contrastObjects)
    {
      #region calculate target spectrum rating by searching the maximum efficiency
      //search maximum;
      //make maximum as target, the others as crosstalk
      ChannelContrastObject targetContrast = null;
      // Starting at zero means only a strictly positive efficiency can win; if every efficiency is
      // zero or less, no target is set and all objects become crosstalk. The strict comparison
      // keeps the first of tied maxima.
      double maxEfficiency = 0.0;
      foreach (ChannelContrastObject contrastObject in contrastObjects)
      {
        // Each contrast object must be a key in spectrumRatings, otherwise the dictionary lookup
        // throws KeyNotFoundException.
        BandSpectrumRating spectrumRating = spectrumRatings[contrastObject];
        if (spectrumRating.Efficiency > maxEfficiency)
        {
          targetContrast = contrastObject;
          maxEfficiency = spectrumRating.Efficiency;
        }
      }
      #endregion

      //calculate target and crosstalk efficiency
      foreach (ChannelContrastObject contrastObject in contrastObjects)
      {
        BandSpectrumRating spectrumRating = spectrumRatings[contrastObject];

        if (contrastObject == targetContrast)
        {
          TargetContrast = contrastObject;
          TargetEfficiency = spectrumRating.Efficiency;
          targetSpectrumRating = spectrumRating;
        }
        else
        {
          CrosstalkContrasts.Add(contrastObject);
          // Crosstalk efficiencies are summed. Example: ratings 0.8, 0.3 and 0.1 give target 0.8,
          // crosstalk 0.4 and Efficiency 0.4.
          CrosstalkEfficiency += spectrumRating.Efficiency;
          crosstalkSpectrumRatings.Add(spectrumRating);
        }
      }

      Efficiency = TargetEfficiency - CrosstalkEfficiency;
    }

      /// <summary>
    /// Gets the BandSpectrumRating of the contrast with the highest SpectrumRating.Efficiency.
    /// </summary>
    public BandSpectrumRating TargetSpectrumRating
    {
      get { return targetSpectrumRating; }
    }
    
    /// <summary>
    /// Gets a collection of BandSpectrumRating describing the crosstalks.
    /// </summary>
    public List<BandSpectrumRating> CrosstalkSpectrumRatings
    {
      get { return crosstalkSpectrumRatings; }
    }
    }
}
