/*
 * The two calibration steps (absent). Registration: the pattern frame is split into its mirrored
 * views (SplitAndMirror), RegionDisparityMap (fixed to the register dimension) registers them with the
 * function's method, quality and regions, and the map of the transmitted view against the
 * reflected one (its last entry) becomes the calibration plane. Shading: the fluorescent chart is
 * split the same way; each view's covered region is measured (the primitive's measuring run), and
 * their intersection is the cut rectangle, written into the calibration plane's metadata; the
 * views, scaled so that their brightest value inside it is 255, become the 8-bit shading planes
 * (transmitted first, then reflected, the order ElnerioProcessing reads them after the calibration
 * plane), each with its mean inside the cut rectangle, in metadata nodes at the place the planes
 * take in the result (one further along the dimension).
 */
using System;
using System.Windows;
using CyriTix;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing
{
  public partial class ElnerioCalibration
  {
    private void InternalRegister(ImageAccessor pattern, ImageAccessor calibration, ImageDimension dimension, double weight)
    {
      ImageAccessor[] views = SplitAndMirror(pattern, dimension, weight / 2);
      try
      {
        var container = (ImageDocument)OutputImages[0];
        using (var disparityMap = new RegionDisparityMap(dimension) { IsJobmanagerVisible = false })
        {
          var result = new ImageDocument();
          disparityMap.Input = ImageDocumentHelpers.CreateDocument(views[0], container);
          disparityMap.Output = result;
          disparityMap.RegistrationMethod = RegistrationMethod;
          disparityMap.Quality = Quality;
          disparityMap.RegionsX = Math.Max(1, HorizontalRegions);
          disparityMap.RegionsY = Math.Max(1, VericalRegions);
          disparityMap.Regions3rd = 1;
          disparityMap.TileOverlapPercentage = RegionOverlapPercentage;
          disparityMap.Dimension3rd = ThirdProcessingDimension.None;
          composer.ExecuteSubFunction(disparityMap, weight / 2);
          if (disparityMap.LastError != null)
          {
            ProcessingExceptionHelper.ThrowIfFaulted(this, disparityMap);
          }

          using (ImageAccessorCollection entries = result.CreateAccessor().Split3d(dimension))
          {
            IterativeHelpers.Map(entries[entries.Count - 1], calibration, v => v);
          }
        }
      }
      finally
      {
        views[0].Dispose();
      }
    }

    private void InternalShading(ImageAccessor chart, ImageAccessor calibration, ImageAccessor statistics, ImageDimension dimension, double weight)
    {
      ImageAccessor[] views = SplitAndMirror(chart, dimension, weight / 2);
      try
      {
        Int32Rect reflectedRegion = MeasureCoverage(views[1], weight / 4);
        Int32Rect transmittedRegion = MeasureCoverage(views[2], weight / 4);
        Int32Rect cut = transmittedRegion.Intersect(reflectedRegion);
        SetCutRectangle((ImageDocument)OutputImages[0], calibration.Bounds, cut);

        using (ImageAccessorCollection planes = statistics.Split3d(dimension))
        {
          // transmitted first, then reflected
          for (int i = 0; i < 2 && i < planes.Count; i++)
          {
            ImageAccessor view = views[i == 0 ? 2 : 1];
            int width = view.Bounds.SizeX;
            float[] values = new float[width * view.Bounds.SizeY];
            view.CopyPixelsToArray(values, PixelType.Gray32Float);

            double sum = 0, max = 0;
            long count = 0;
            for (int y = cut.Y; y < cut.Y + cut.Height; y++)
            {
              for (int x = cut.X; x < cut.X + cut.Width; x++)
              {
                float value = values[y * width + x];
                sum += value;
                max = Math.Max(max, value);
                count++;
              }
            }

            double scale = max > 0 ? 255.0 / max : 1.0;
            for (int k = 0; k < values.Length; k++)
            {
              values[k] = (float)Math.Min(255.0, Math.Round(values[k] * scale));
            }

            planes[i].CopyPixelsFromArray(values, PixelType.Gray32Float);

            SubsetBounds resultBounds = planes[i].Bounds.Clone();
            resultBounds.SetStart(dimension, planes[i].Bounds.GetStart(dimension) + 1);
            GetNode((ImageDocument)OutputImages[1], resultBounds).Information.Processing.SIM.ElnerioMeanValue = count > 0 ? sum / count : 0;
          }
        }
      }
      finally
      {
        views[0].Dispose();
      }
    }

    /// <summary>
    /// The covered region of one view: the primitive's measuring run (one input, no output) on it.
    /// </summary>
    private Int32Rect MeasureCoverage(ImageAccessor view, double weight)
    {
      var useTiling = this.UseTiling;
      this.UseTiling = false;
      this.ProcessingDimension = 0;
      try
      {
        composer.ExecuteDelegateFunction(base.ExecuteImageAccessor2dArray, new[] { view }, null, weight);
      }
      finally
      {
        this.ProcessingDimension = registerDimenion;
        this.UseTiling = useTiling;
      }

      return coverageRegion;
    }

    private static void SetCutRectangle(ImageDocument document, SubsetBounds bounds, Int32Rect cut)
    {
      GetNode(document, bounds).Information.Processing.SIM.ElnerioCutRectangle = cut;
    }

    private static ImageMetadataNode GetNode(ImageDocument document, SubsetBounds bounds)
    {
      ImageMetadataNodeCollection nodes = document.Metadata.MetadataNodes.GetExactSubset(bounds);
      if (nodes.Count > 0)
      {
        return nodes[0];
      }

      var node = new ImageMetadataNode(bounds.Clone());
      document.Metadata.MetadataNodes.Add(node);
      return node;
    }
  }
}
