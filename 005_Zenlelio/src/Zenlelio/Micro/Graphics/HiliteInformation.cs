using System;
using System.Windows.Media;

namespace Zenlelio.Micro.Graphics
{
  /// <summary>
  /// Data available for highlighting bounding box.
  /// </summary>
  public class HiliteInfoBoundingBox
  {
    private int lineWidth;
    private Color color;

    /// <summary>
    /// Initializes a new instance of the <see cref="HiliteInfoBoundingBox"/> class.
    /// </summary>
    /// <param name="lineWidth">Line with.</param>
    /// <param name="color">Color of bounding box.</param>
    public HiliteInfoBoundingBox(int lineWidth, Color color)
    {
      // No range check is made, so zero or negative widths are stored as given.
      this.LineWidth = lineWidth;
      this.Color = color;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="HiliteInfoBoundingBox"/> class.
    /// </summary>
    public HiliteInfoBoundingBox()
      : this(1, Color.FromRgb(0xff, 0, 0))
    {
    }

    /// <summary>
    /// Gets or sets the line width.
    /// </summary>
    /// <value>The line width.</value>
    public int LineWidth
    {
      get { return this.lineWidth; }
      set { this.lineWidth = value; }
    }

    /// <summary>
    /// Gets or sets the color.
    /// </summary>
    public Color Color
    {
      get { return this.color; }
      set { this.color = value; }
    }
  }

  /// <summary>
  /// Holds information of how a ImageContainerModule should hilite its rendering.
  /// </summary>
  class HiliteInformation2
  {
    // ----- fields -----
    private HiLiteMode hiliteMode;
    private object arguments;

    // ----- c'tors -----
    /// <summary>
    /// Initializes a new instance of the <see cref="HiliteInformation2"/> class.
    /// </summary>
    /// <param name="hiliteMode">The hilite mode.</param>
    public HiliteInformation2(HiLiteMode hiliteMode)
      : this(hiliteMode, null)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="HiliteInformation2"/> class.
    /// </summary>
    /// <param name="hiliteMode">The hilite mode.</param>
    /// <param name="arguments">The arguments.</param>
    public HiliteInformation2(HiLiteMode hiliteMode, object arguments)
    {
      this.hiliteMode = hiliteMode;
      // Arguments are stored only in BoundingBox mode; in any other mode they are dropped
      // silently, so Arguments and HiliteInfoBoundingBox then return null.
      if (arguments != null && hiliteMode.Equals(HiLiteMode.BoundingBox))
      {

        if (arguments is HiliteInfoBoundingBox)
        {
          this.arguments = arguments;
        }
        else
        {
          // A non-null argument of the wrong type in BoundingBox mode fails at construction rather
          // than later when rendering reads it.
          throw new ArgumentException("unsupported argument supplied");
        }
      }
    }

    // ----- properties -----
    /// <summary>
    /// Gets or sets the hilite mode.
    /// </summary>
    /// <value>The hilite mode.</value>
    public HiLiteMode HiliteMode
    {
      get { return this.hiliteMode; }
      set { this.hiliteMode = value; }
    }

    /// <summary>
    /// Gets the arguments for the bounding box id the HiliteMode is BoundingBox.
    /// </summary>
    /// <value>The hilite info bounding box.</value>
    public HiliteInfoBoundingBox HiliteInfoBoundingBox
    {
      // Returns null when no bounding box argument was kept, so callers must check before reading
      // the line width or color.
      get { return this.arguments as HiliteInfoBoundingBox; }
    }

    /// <summary>
    /// Gets the user supplied arguments for hiliting.
    /// </summary>
    /// <value>The arguments.</value>
    public object Arguments
    {
      get { return this.arguments; }
    }
    
  }
}
