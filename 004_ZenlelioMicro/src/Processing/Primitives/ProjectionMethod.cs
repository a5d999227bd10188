/*
 * Chooses how the slices along the projection axis collapse into one value per pixel, turning a
 * volume of depth N into a single image.
 */
using Zenlelio.Micro.Reflection;
using System.ComponentModel;

namespace Zenlelio.Micro.Processing.Primitives
{
  /// <summary>
  /// Specifies the method which creates a projection in the depth of images.
  /// </summary>
  [LocalizedEnum(GroupKey="ProjectionMethod")]
  public enum ProjectionMethod
  {
     /// <summary>
     /// For a pixel holding 2, 4 and 9 across three slices, Maximum gives 9 and Minimum gives 2.
     /// </summary>
     [Description("The Maximum Intensity Projection(MIP) displays the maximum intensity value of a pixel along the applied projection axis as a gray value.")]
     Maximum,

     [Description("The Minimum Intensity Projection(MIP) displays the minimum intensity value of a pixel along the applied projection axis as a gray value.")]
     Minimum,

     /// <summary>
     /// The same pixel values 2, 4 and 9 average to (2+4+9)/3 = 5.
     /// </summary>
     [Description("The projected image will be created by corresponding gray scale average values of each pixel.")]
     Average,

     [Description("The transformed image will be created by their corresponding weighted DFT average values of each pixel.")]
     WeightedDftAverage,

     [Description("The projected image will be created by the standard deviation of the gray values of each pixel.")]
     StandardDeviation,

     // Names that callers of another version use
     StripFusion
   }
}
