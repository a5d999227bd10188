/*
 * Draws a text box the way a rectangle is drawn and then starts typing into it. The rectangle base
 * does the dragging. On the release that ends drawing, the box's "Custom" text element is
 * positioned, the mode switches to Edit, and a text input manipulator opens at the view's zoom.
 * Resizing an existing box takes its size from its current bounds and keeps the text in Custom
 * placement.
 */
using System.Windows;
using System.Windows.Input;

using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Reflection;
using CyriTix.ViewModels;

namespace Zenlelio.Micro.ViewModels
{
  /// <summary>
  /// Manipulator for text graphics.
  /// </summary>
  [GraphicManipulator( "TextGraphicsManipulator", "|TextBoxGraphics|TextGraphics|FrequentAnnotationsGraphics|" )]
  public class TextGraphicsManipulator : RectangleGraphicsManipulator
  {
    #region Fields

    private TextBoxGraphics textGraphics;

    #endregion // Fields

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="TextGraphicsManipulator"/> class.
    /// </summary>
    /// <param name="graphicElement">The text graphics to manipulate.</param>
    public TextGraphicsManipulator( GraphicElement graphicElement )
      : base( graphicElement )
    {
      // Null for elements that are not a TextBoxGraphics.
      this.textGraphics = graphicElement as TextBoxGraphics;
    }
    #endregion // Constructors


    /// <summary>
    /// Called when mouse down has been performed.
    /// </summary>
    /// <param name="point">The mouse position.</param>
    /// <param name="e">The mouse event arguments.</param>
    protected override void OnMouseDownCore( Point point, MouseEventArgs e )
    {
      base.OnMouseDownCore( point, e );
      // Starting a draw puts the text in Custom placement, which is where it stays for any box
      // dragged out to size.
      if( this.OperationMode == GraphicOperationMode.DrawGraphics )
      {
        GraphicElementText graphicElementText = this.textGraphics.TextCollection.GetTextElement( "Custom" );
        if( graphicElementText != null )
        {
          graphicElementText.PositionType = GraphicElementText.TextPositionType.Custom;
        }
      }
    }

    /// <summary>
    /// Called when the drawing operation needs to be finished.
    /// </summary>
    /// <param name="point">The mouse position.</param>
    /// <param name="e">The mouse event arguments.</param>
    protected override void OnMouseUpCore( Point point, MouseButtonEventArgs e )
    {
      // Only a release while drawing continues; Edit and every other mode return at once.
      switch( this.OperationMode )
      {
        case GraphicOperationMode.DrawGraphics:
          {
          }
          break;
        case GraphicOperationMode.EditGraphics:
          {
            return;
          }
        default:
          return;
      }
      GraphicElementText graphicElementText = this.textGraphics.TextCollection.GetTextElement( "Custom" );
      if( graphicElementText != null && this.textGraphics != null )
      {
        // A box under 3 units both wide and high counts as a click rather than a drag, so the text
        // goes at the top-left with a 1-unit offset. For example, 1 × 0 goes there, while 40 × 2
        // keeps Custom placement because its width is 3 or more.
        if( this.textGraphics.Width < 3 && this.textGraphics.Height < 3 )
        {
          graphicElementText.PositionType = GraphicElementText.TextPositionType.OffsetTopLeft;
          graphicElementText.OffsetX = 1;
          graphicElementText.OffsetY = 1;
        }
        else
        {
          graphicElementText.PositionType = GraphicElementText.TextPositionType.Custom;
        }

        // Edit mode, the cleared drag handle and the finished flag end drawing, and the Bounds and
        // Text flags report both the new size and the new placement.
        this.OperationMode = GraphicOperationMode.EditGraphics;
        this.CurrentDragHandle = null;
        this.NotifyElementPropertyChanged( this.textGraphics, GraphicEditFlags.Bounds | GraphicEditFlags.Text );
        this.SetDrawingFinished( true );

        // The zoom comes from the container's Image2dViewModel, falling back to 1.0 when the data
        // context is another type.
        Image2dViewModel viewModel = this.Container.DataContext as Image2dViewModel;
        this.CurrentTextManipulator = new GraphicElementTextManipulator( graphicElementText, this );
        this.CurrentTextManipulator.StartTextInput( viewModel != null ? viewModel.Zoom : 1.0 );
      }
    }

    protected override void MoveHandleCore( Handle handle, Point dragStartPoint, double dx, double dy )
    {
      if( this.textGraphics == null || handle == null || ( dx == 0 && dy == 0 ) )
      {
        return;
      }

      GraphicElementText graphicElementText = this.textGraphics.TextCollection.GetTextElement( "Custom" );
      int index = (int)handle.OwnerContext;
      // Every handle except the whole-box handle first copies the current Bounds into the
      // RectangleGraphics Width and Height and keeps the text in Custom placement, so a resize
      // starts from the box as shown; whole-box moves go straight to the base.
      if( index != TotalPositionHandle && graphicElementText != null )
      {
        this.textGraphics.Width = this.textGraphics.Bounds.Width;
        this.textGraphics.Height = this.textGraphics.Bounds.Height;
        graphicElementText.PositionType = GraphicElementText.TextPositionType.Custom;
      }
      base.MoveHandleCore( handle, dragStartPoint, dx, dy );
    }

  }
}
