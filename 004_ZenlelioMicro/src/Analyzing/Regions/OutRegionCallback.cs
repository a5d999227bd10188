namespace Zenlelio.Micro.Analyzing.Regions
{
  /// <summary>
  /// Called by a tracer for each traced region.
  /// </summary>
  /// <param name="tracer">the tracer</param>
  /// <returns>result code</returns>
  internal delegate int OutRegionCallback(TracerBase tracer);
}
