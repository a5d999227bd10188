/*
 * Describes a region of interest for analysis by a position, a dimension and an RoiMethod of full
 * image, rectangle or circle. Its helpers compare the frame's left, top, width and height with
 * another frame or a WPF Rect, overwrite it from another frame, and test whether it fits inside an
 * image size.
 */
namespace Zenlelio.Micro.Analyzing.Regions
{
  using System;
  using System.Windows;

  using CyriTix.Primitives;

  /// <summary>
  /// Structure to describe a Region of Interest (ROI) to analyze.
  /// </summary>
  public partial struct MeasureFrame
  {
    /// <summary>
    /// the position of the left corner of the roi,
    /// or position of the center of a circle
    /// </summary>
    public Int32Point position;

    /// <summary>
    /// dimension, or radius of a circle,
    /// or side length of the ROI
    /// </summary>
    public Int32Rect dimension;

    /// <summary>
    /// the different ROI types
    /// </summary>
    public enum RoiMethod
    {
      /// <summary>
      /// whole image is used as ROI
      /// </summary>
      FullRoi,

      /// <summary>
      /// a rectangle is used as ROI
      /// </summary>
      RectangularRoi,

      /// <summary>
      /// a circle is used as ROI
      /// </summary>
      CircularRoi
    }

    /// <summary>
    /// <see cref="RoiMethod"/> value describing the ROI type.
    /// </summary>
    public RoiMethod roiMethod;

    /// <summary>
    /// Check for equality.
    /// </summary>
    /// <param name="frame"> the frame to compare the current one against.</param>
    /// <returns>if both frames are the same.</returns>
    public Boolean IsEqual(MeasureFrame frame)
    {
      // Only left, top, width and height are compared, so two frames that differ just in
      // roiMethod, position or dimension still compare equal when these four match.
      return left == frame.left &&
             top == frame.top &&
             width == frame.width &&
             height == frame.height;
    }

    /// <summary>
    /// Check for equality.
    /// </summary>
    /// <param name="rect">area measure frame will be compared to.</param>
    /// <returns>if frame and area are the same.</returns>
    public Boolean IsEqual(Rect rect)
    {
      // Rect coordinates are truncated toward zero before comparing: with left 10 and dimension.X
      // 5, a rect X of 15.7 becomes 15 and matches.
      return width == rect.Width
          && height == rect.Height
          && (Int32)rect.X == left + dimension.X
          && (Int32)rect.Y == top + dimension.Y;
    }

    /// <summary>
    /// Substitute this <see cref="MeasureFrame"/> with the other.
    /// </summary>
    /// <param name="frame"> the frame to substitute this frame with.</param>
    public void Set(MeasureFrame frame)
    {
      // Because MeasureFrame is a struct, this changes only the instance it is called on, not
      // copies of it held elsewhere.
      position = frame.position;
      roiMethod = frame.roiMethod;
      dimension = frame.dimension;
    }

    /// <summary>
    /// Determine wether the measure frame is within an area.
    /// </summary>
    /// <param name="size">max size</param>
    /// <returns>if the frame lies within the area.</returns>
    public Boolean IsWithin(Int32Size size)
    {
      // The extent tests subtract instead of adding, so left + width cannot overflow; with size
      // width 100 and left 90, a width of 10 fits and 11 does not, and a zero width passes once
      // left is in range.
      return
        left >= 0 &&
        left < size.Width &&
        width <= size.Width - left &&

        top >= 0 &&
        top < size.Height &&
        height <= size.Height - top;
    }
  }
}
