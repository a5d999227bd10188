/*
 * Each source frame lasts one-to-one, a fixed duration, or its acquisition time.
 */
namespace Zenlelio.Micro.Processing
{
  /// <summary>
  /// How long a source frame is shown in a movie.
  /// </summary>
  public enum SourceFrameDurationMode
  {
    OneToOne,
    FixedDuration,
    UseAcquisitionTime
  }
}
