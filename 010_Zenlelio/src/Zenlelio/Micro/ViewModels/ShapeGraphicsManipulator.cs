/*
 * Lets the user select a shape's regions by clicking: every mouse press is passed to the shape's
 * region hit test.
 */
using System.Windows;
using System.Windows.Input;

using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.ViewModels
{
  /// <summary>
  /// Manipulator for ShapeGraphics.
  /// </summary>
  [GraphicManipulator( "ShapeGraphicsManipulator", "|ShapeGraphics|" )]
  public class ShapeGraphicsManipulator : GraphicManipulator
  {
    private ShapeGraphics shape;

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ShapeGraphicsManipulator"/> class.
    /// </summary>
    public ShapeGraphicsManipulator( GraphicElement graphicElement )
      : base( graphicElement )
    {
      // Null when the element is not a ShapeGraphics.
      shape = graphicElement as ShapeGraphics;
    }

    #endregion // Constructors

    #region Overriding

    /// <summary>
    /// Called when mouse down has been performed.
    /// </summary>
    /// <param name="point">The mouse position.</param>
    /// <param name="e">The mouse event arguments.</param>
    protected override void OnMouseDownCore( Point point, MouseEventArgs e )
    {
      // Runs for every press, whatever the button or operation mode, and does not call the base
      // implementation.
      shape.RegionHitTest( point );
    }

    #endregion // Overriding

  }
}
