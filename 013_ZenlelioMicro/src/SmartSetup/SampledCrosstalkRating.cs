/*
 * Rates one group of contrast objects using sampled spectra, in the same way as the band variant.
 * The highest positive SampledSpectrumRating efficiency becomes the target and the rest are summed
 * as crosstalk. The constructor makes one pass to find the maximum and a second pass to split and
 * sum.
 */
using System.Collections.Generic;
using Zenlelio.Micro.LM;

namespace Zenlelio.Micro.SmartSetup
{ /// <summary>
/// This class holds the crosstalk rating of n-spectra.
/// </summary>
    public class SampledCrosstalkRating : CrosstalkRating
    {
      private SampledSpectrumRating targetSpectrumRating;
      private List<SampledSpectrumRating> crosstalkSpectrumRatings = new List<SampledSpectrumRating>();
      /// <summary>
      /// Creates a crosstalk rating for the specified contrast objects.
      /// </summary>
      /// <param name="contrastObjects">A collection of n-contrast objects that have spectra.</param>
      /// <param name="spectrumRatings">The spectrum ratings.</param>
      public SampledCrosstalkRating(List<ChannelContrastObject> contrastObjects, Dictionary<ChannelContrastObject,SampledSpectrumRating> spectrumRatings)
        : base(contrastObjects)
      {
        #region calculate target spectrum rating by searching the maximum efficiency
        //search maximum;
        //make maximum as target, the others as crosstalk
        ChannelContrastObject targetContrast = null;
        // Only an efficiency above zero can win, so when all efficiencies are zero or below there
        // is no target; ties keep the earlier object.
        double maxEfficiency = 0.0;
        foreach (ChannelContrastObject contrastObject in contrastObjects)
        {
          // Throws KeyNotFoundException if a contrast object has no entry in spectrumRatings.
          SampledSpectrumRating spectrumRating = spectrumRatings[contrastObject];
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
          SampledSpectrumRating spectrumRating = spectrumRatings[contrastObject];

          if (contrastObject == targetContrast)
          {
            TargetContrast = contrastObject;
            // maxEfficiency equals this object's efficiency, because it was stored when this
            // object was chosen in the first pass.
            TargetEfficiency = maxEfficiency;
            targetSpectrumRating = spectrumRating;
          }
          else
          {
            CrosstalkContrasts.Add(contrastObject);
            // Example: efficiencies 0.7, 0.2 and 0.2 give target 0.7, crosstalk 0.4 and Efficiency
            // 0.3.
            CrosstalkEfficiency += spectrumRating.Efficiency;
            crosstalkSpectrumRatings.Add(spectrumRating);
          }
        }

        Efficiency = TargetEfficiency - CrosstalkEfficiency;
      }

      /// <summary>
      /// Gets the SampledSpectrumRating of the contrast with the highest SpectrumRating.Efficiency.
      /// </summary>
      public SampledSpectrumRating TargetSpectrumRating
    {
      get { return targetSpectrumRating; }
    }
      
    /// <summary>
    /// Gets a collection of SampleSpectrumRating describing the crosstalks.
    /// </summary>
    public List<SampledSpectrumRating> CrosstalkSpectrumRatings
    {
      get { return crosstalkSpectrumRatings; }
    }
    }
}
