/*
 * ExecuteEDFCore of ExtendedDepthOfFocus (absent; written from its sub-functions, their
 * descriptions and the progress weights). The stack is optionally corrected for decay and flicker
 * and aligned along Z. A merit stack (peak-to-valley contrast or local variance over
 * EDFLengthScale) gives, for every x-y position, the slice of largest merit (the height map) and
 * that merit. The merit relative to its local maximum is the quality of a height: pixels whose
 * quality is below EDFReconstructionFactor are bad. Bad pixels are interpolated from good
 * neighbours; with EDFSmoothing, the remaining ones are reconstructed from a smoothed height map
 * (quality-weighted mean over EDFSmoothing: multiply, lowpass, divide), and the height map is
 * blended with the smoothed one by quality. The texture of the stack at the final heights is the
 * output. Output2, when set, receives the final height map (slice indices).
 */
using System;
using System.Collections.Generic;
using CyriTix;
using Zenlelio.Micro.Processing.Primitives;

namespace Zenlelio.Micro.Processing {
  public partial class ExtendedDepthOfFocus {
    /// <summary>Passes of local interpolation before the smoothed map fills what is left.</summary>
    private const int InterpolationPasses = 8;

    protected void ExecuteEDFCore() {
      var temporaries = new List<ImageDocument>();
      Func<ImageDocument> newDocument = () => {
        var document = new ImageDocument();
        temporaries.Add(document);
        return document;
      };

      try {
        ImageDocument stack = Input;
        int sizeZ = stack.Bounds.SizeZ;

        if (EDFDecayFlickerCorrection) {
          var corrected = newDocument();
          imageCorrection.Input = stack;
          imageCorrection.Output = corrected;
          imageCorrection.CorrectionMode = ImageCorrectionModes.Decay | ImageCorrectionModes.Flicker;
          ExecuteSubroutine(imageCorrection);
          stack = corrected;
        }

        if (EDFZStackAlignment != AlignmentQuality.None) {
          var aligned = newDocument();
          alignment.Input = stack;
          alignment.Output = aligned;
          switch (EDFZStackAlignment) {
            case AlignmentQuality.Quick:
              alignment.RegistrationMethod = RegistrationMethod.Translation;
              alignment.Quality = RegistrationQuality.Low;
              break;
            case AlignmentQuality.Normal:
              alignment.RegistrationMethod = RegistrationMethod.Translation;
              alignment.Quality = RegistrationQuality.Medium;
              break;
            case AlignmentQuality.High:
              alignment.RegistrationMethod = RegistrationMethod.TranslationIsoScaling;
              alignment.Quality = RegistrationQuality.High;
              break;
            default:
              alignment.RegistrationMethod = RegistrationMethod.TranslationRotationIsoScaling;
              alignment.Quality = RegistrationQuality.Highest;
              break;
          }
          ExecuteSubroutine(alignment);
          stack = aligned;
        }

        // Merit stack (Gray32Float, or Bgr24 for a colour variance).
        var merit = newDocument();
        if (FusionMethod == MeritMethod.Contrast) {
          peakToValleyContrast.Input = stack;
          peakToValleyContrast.Output = merit;
          peakToValleyContrast.KernelSize = EDFLengthScale;
          peakToValleyContrast.StartZ = 0;
          peakToValleyContrast.SizeZ = sizeZ;
          ExecuteSubroutine(peakToValleyContrast);
        }
        else {
          ImageDocument varianceInput = stack;
          if (stack.PixelType != PixelType.Gray32Float && stack.PixelType != PixelType.Bgr24) {
            varianceInput = ToFloat(stack, newDocument());
          }
          localVariance.Input = varianceInput;
          localVariance.Output = merit;
          localVariance.KernelSize = Math.Max(3, EDFLengthScale | 1);
          ExecuteSubroutine(localVariance);
        }

        // Height map (slice index) and the merit at that slice.
        var heightIndex = newDocument();
        var contrast = newDocument();
        maxContrastHeightmap.Input = merit;
        maxContrastHeightmap.Output = heightIndex;
        maxContrastHeightmap.Output2 = contrast;
        maxContrastHeightmap.StartZ = 0;
        maxContrastHeightmap.SizeZ = sizeZ;
        ExecuteSubroutine(maxContrastHeightmap);

        // Quality: merit relative to its local maximum.
        var localMaximum = newDocument();
        localMinOrMax.Input = contrast;
        localMinOrMax.Output = localMaximum;
        localMinOrMax.MinimumOrMaximumMode = LocalMaxOrMin3d.LocalMinOrMaxMode.Maximum;
        localMinOrMax.KernelSize = Math.Max(1, EDFLengthScale / 2);
        localMinOrMax.StartZ = 0;
        localMinOrMax.SizeZ = 1;
        ExecuteSubroutine(localMinOrMax);

        var height = ToFloat(heightIndex, newDocument());
        var quality = newDocument();
        divide.Input = ToFloat(contrast, newDocument());
        divide.Input2 = ToFloat(localMaximum, newDocument());
        divide.Output = quality;
        ExecuteSubroutine(divide);

        // Bad pixels: local interpolation from good neighbours.
        heightmapInterpolation.BadContrastThreshold = EDFReconstructionFactor;
        ImageDocument interpolated = height;
        ImageDocument interpolatedQuality = quality;
        int passes = EDFSmoothing > 0 ? InterpolationPasses : int.MaxValue;
        for (int pass = 0; pass < passes; pass++) {
          var nextHeight = newDocument();
          var nextQuality = newDocument();
          heightmapInterpolation.Input = interpolated;
          heightmapInterpolation.Input2 = interpolatedQuality;
          heightmapInterpolation.Output = nextHeight;
          heightmapInterpolation.Output2 = nextQuality;
          ExecuteSubroutine(heightmapInterpolation);
          interpolated = nextHeight;
          interpolatedQuality = nextQuality;
          if (!heightmapInterpolation.MorePixelsForInterpolation || ExecuteSite.CancellationPending) {
            break;
          }
        }

        ImageDocument finalHeight = interpolated;
        if (EDFSmoothing > 0) {
          // Quality-weighted smoothing (normalized convolution).
          var weighted = newDocument();
          multiply.Input = interpolated;
          multiply.Input2 = interpolatedQuality;
          multiply.Output = weighted;
          ExecuteSubroutine(multiply);

          int kernel = Math.Max(3, EDFSmoothing | 1);
          var weightedSmooth = newDocument();
          filter.Input = weighted;
          filter.Output = weightedSmooth;
          filter.KernelSize = kernel;
          ExecuteSubroutine(filter);
          var qualitySmooth = newDocument();
          filter.Input = interpolatedQuality;
          filter.Output = qualitySmooth;
          ExecuteSubroutine(filter);

          var smooth = newDocument();
          divide.Input = weightedSmooth;
          divide.Input2 = qualitySmooth;
          divide.Output = smooth;
          ExecuteSubroutine(divide);

          var reconstructed = newDocument();
          heightmapReconstruction.Input = interpolated;
          heightmapReconstruction.Input2 = smooth;
          heightmapReconstruction.Output = reconstructed;
          ExecuteSubroutine(heightmapReconstruction);

          var merged = newDocument();
          heightContrastMerging.Input = reconstructed;
          heightContrastMerging.Input2 = smooth;
          heightContrastMerging.Input3 = interpolatedQuality;
          heightContrastMerging.MinimumValue = (float)EDFReconstructionFactor;
          heightContrastMerging.MaximumValue = 1f;
          heightContrastMerging.Output = merged;
          ExecuteSubroutine(heightContrastMerging);
          finalHeight = merged;
        }

        heightTextureMapping.Input = stack;
        heightTextureMapping.HeightMap = finalHeight;
        heightTextureMapping.Output = Output;
        ExecuteSubroutine(heightTextureMapping);

        if (Output2 != null) {
          Output2.InitializeFrom(finalHeight, ImageInitializeModes.All);
        }
      }
      finally {
        foreach (var document in temporaries) {
          document.Dispose();
        }
      }
    }

    /// <summary>A Gray32Float copy of a gray image (Bgr24 and float images are not converted).</summary>
    private ImageDocument ToFloat(ImageDocument image, ImageDocument target) {
      if (image.PixelType == PixelType.Gray32Float) {
        return image;
      }
      var change = new ChangePixelType { Input = image, Output = target, PixelType = PixelType.Gray32Float };
      try {
        ExecuteSubroutine(change);
      }
      finally {
        change.Dispose();
      }
      return target;
    }
  }
}
