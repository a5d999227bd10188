/*
 * Interface of a region tracer. Callers set the current ID, up to three low and high thresholds,
 * the minimum area, 8-connectivity, background tracing and the measure frame, and register an
 * OutRegionCallback that receives the tracer. One of the Trace overloads then runs on a mask
 * accessor, one image or three images and returns an int.
 */
namespace Zenlelio.Micro.Analyzing.Regions
{
  using CyriTix;
  using CyriTix.Primitives;

  /// <summary>
  /// Traces regions in images.
  /// </summary>
  internal interface ITracerBase
  {
    int CurrentID { get; set; }

    double ThresholdLow { get; set; }

    double ThresholdLow2 { get; set; }

    double ThresholdLow3 { get; set; }

    double ThresholdHigh { get; set; }

    double ThresholdHigh2 { get; set; }

    double ThresholdHigh3 { get; set; }

    long MinArea { get; set; }

    bool Connectivity8 { get; set; }

    bool TraceBackground { get; set; }

    MeasureFrame MeasureFrame { get; set; }

    int Trace(ImageAccessor maskImage);

    int Trace(Image2d image);

    int Trace(Image2d image, Image2d image2, Image2d image3);

    void SetOutRegionCallback(OutRegionCallback callback);
  }
}
