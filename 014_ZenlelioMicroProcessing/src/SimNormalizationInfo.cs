/*
 * Tracks value ranges for sectioned and widefield images and derives linear mappings from them:
 * normalized = (value + offset) * factor. Initialize resets the ranges to sentinel extremes,
 * UpdateMinMax merges in other ranges, and UpdateFactorOffset computes the mappings. As a struct
 * it is copied on assignment and when passed, so these calls must be made on the stored instance.
 */
namespace Zenlelio.Micro.Processing
{
  public struct SimNormalizationInfo
  {
    public bool IsValid;                // true if at least MinSectioned, MaxSectioned, MinWidefield, MaxWidefield were calculated as valid
    public int SaturationThreshold;     // e.g. 255
    public int ClipValue;               // e.g. 255
    public NormalizeMode NormalizationMode; // Auto or Clip

    //Normalized = (value + NormOffset)* NormFactor, embedded and optimized
    public double NormFactorSectioned;
    public double NormOffsetSectioned;
    public double NormFactorWidefield;
    public double NormOffsetWidefield;

    public float MinSectioned;
    public float MinWidefield;
    public float MaxSectioned;
    public float MaxWidefield;

    /// <summary>
    /// Maps MaxSectioned through the sectioned mapping and rounds. Example: max 1100, offset -100
    /// and factor 0.255 give 255. A factor that is not positive, NaN included, counts as 1. A
    /// MaxSectioned of zero or below, such as the sentinel left by Initialize, returns ClipValue.
    /// </summary>
    public int SectionedReplacementGreyValue
    {
      get
      {
        //Take the factor "breaking" the highest value 
        //maximum value currently mapped to max grey value(e.g. 255)  
        //and the value which is above is clipped(mapped to 255)
        double factor = NormFactorSectioned;
        if (!(factor > 0))
          factor = 1.0;
        if (MaxSectioned > 0)
        {
          double maxvalue = MaxSectioned + NormOffsetSectioned;
          return (int)(0.5 + maxvalue * factor);
        }
        return ClipValue;
      }
    }

    /// <summary>
    /// This getter and the three below give the identity mapping until IsValid is set.
    /// </summary>
    public double WidefieldFactor
    {
      get
      {
        if (!IsValid)
          return 1.0;
        return NormFactorWidefield;
      }
    }
    public double WidefieldOffset
    {
      get
      {
        if (!IsValid)
          return 0.0;
        return NormOffsetWidefield;
      }
    }
    public double SectionedFactor
    {
      get
      {
        if (!IsValid)
          return 1.0;
        return NormFactorSectioned;
      }
    }
    public double SectionedOffset
    {
      get
      {
        if (!IsValid)
          return 0.0;
        return NormOffsetSectioned;
      }
    }

    /// <summary>
    /// The sentinels let the first UpdateMinMax replace the ranges outright. ClipValue,
    /// SaturationThreshold and NormalizationMode are left untouched.
    /// </summary>
    public void Initialize()
    {
      IsValid = false;

      MaxSectioned = float.MinValue;
      MinSectioned = float.MaxValue;
      MaxWidefield = float.MinValue;
      MinWidefield = float.MaxValue;

      NormFactorSectioned = 1.0;
      NormOffsetSectioned = 0.0;
      NormFactorWidefield = 1.0;
      NormOffsetWidefield = 0.0;
    }
    /// <summary>
    /// Starts from the identity mapping. In Auto mode, each range that has left its sentinels
    /// maps min to 0 and max to ClipValue; for example 100..1100 with a ClipValue of 255 gives
    /// factor 0.255 and offset -100. A zero-width range gives factor 0.5 and offset 1. IsValid is
    /// only ever set here, never cleared.
    /// </summary>
    public void UpdateFactorOffset()
    {
      NormFactorSectioned = NormFactorWidefield = 1.0;
      NormOffsetSectioned = NormOffsetWidefield = 0.0;

      if (NormalizationMode == NormalizeMode.Auto)//calibration mode uses unchanged input
      {
        float max, min, diff;

        max = MaxSectioned;
        min = MinSectioned;
        if (max > float.MinValue && min < float.MaxValue)
        {
          diff = max - min;
          NormFactorSectioned = (diff == 0.0) ? 0.5 : (ClipValue / diff);
          NormOffsetSectioned = (diff == 0.0) ? 1 : -min;
          IsValid = true;
        }

        max = MaxWidefield;
        min = MinWidefield;
        if (max > float.MinValue && min < float.MaxValue)
        {
          diff = max - min;
          NormFactorWidefield = (diff == 0.0) ? 0.5 : (ClipValue / diff);
          NormOffsetWidefield = (diff == 0.0) ? 1 : -min;
          IsValid = true;
        }

      }
    }
    /// <summary>
    /// Widens this range to include the other range.
    /// </summary>
    public void UpdateMinMax(SimNormalizationInfo other)
    {
      this.MinWidefield = System.Math.Min(MinWidefield, other.MinWidefield);
      this.MinSectioned = System.Math.Min(MinSectioned, other.MinSectioned);
      this.MaxWidefield = System.Math.Max(MaxWidefield, other.MaxWidefield);
      this.MaxSectioned = System.Math.Max(MaxSectioned, other.MaxSectioned);
    }
  }
}
