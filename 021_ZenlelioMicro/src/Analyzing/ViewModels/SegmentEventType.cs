namespace Zenlelio.Micro.Analyzing.ViewModels
{
  #region Enumerations

  /// <summary>
  /// Event Type for segmentation interface
  /// </summary>
  public enum SegmentEventType
  {
    /// <summary>
    ///  Event for request segmentation
    /// </summary>
    Segment,

    /// <summary>
    /// Event for notifying the segmenter update
    /// </summary>
    UpdateSegmenter,

    /// <summary>
    /// Event for notifying the segmemnter went to reset state
    /// </summary>
    ResetSegmenter,
  }

  #endregion Enumerations
}
