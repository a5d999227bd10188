/*
 * Edits a scale bar whose two ends always snap onto a horizontal or vertical line, with a length
 * the bar computes from the dragged span. While drawing, mouse moves drag the end handle, Space
 * translates the whole bar, and Alt grows the bar evenly about the press point. Two mouse releases
 * finish drawing and switch to Edit mode. In Edit mode, the whole-bar handle translates both ends,
 * and either end handle re-snaps the bar. startPoint and endPoint track the raw, unsnapped ends
 * across moves and are reloaded from the element on every press, while the element holds the
 * snapped result.
 */
using System;
using System.Windows;
using System.Windows.Input;

using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Reflection;
using CyriTix.ViewModels;

namespace Zenlelio.Micro.ViewModels
{
  /// <summary>
  /// Manipulator for ScaleBarGraphics.
  /// </summary>
  [GraphicManipulator("ScaleBarGraphicsManipulator", "|ScaleBarGraphics|")]
  public class ScaleBarGraphicsManipulator : GraphicManipulator
  {
    /// <summary>
    /// Working copies of the bar's ends; they follow the mouse without snapping, so each snap is
    /// computed from where the user actually dragged.
    /// </summary>
    private Point startPoint;
    private Point endPoint;
    /// <summary>
    /// Point of the last press, used as the fixed center when Alt is held while drawing;
    /// Space-translation shifts it along with the bar.
    /// </summary>
    private Point initDragStartPoint;
    private ScaleBarGraphics scaleBarGraphics;
    /// <summary>
    /// Count the releases seen in Draw mode: the first release sets firstPointSet, and the second
    /// sets secondPointSet and ends drawing.
    /// </summary>
    private bool firstPointSet;
    private bool secondPointSet;
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ScaleBarGraphicsManipulator"/> class.
    /// </summary>
    public ScaleBarGraphicsManipulator( GraphicElement graphicElement )
      : base( graphicElement )
    {
      // Null when the element is not a ScaleBarGraphics; the handle, move and draw methods then
      // return early.
      scaleBarGraphics = graphicElement as ScaleBarGraphics;
      if( scaleBarGraphics != null )
      {
        InitStartEndPoints();
      }
    }

    #endregion // Constructors

    #region Overriding

    /// <summary>
    /// Retrieves the handle the user is likely to move next.
    /// </summary>
    /// <returns>A newly created handle.</returns>
    protected override Handle GetNextDrawingHandleCore()
    {
      if( scaleBarGraphics != null )
      {
        // Drawing always drags the end handle; the start stays where the element has it unless Alt
        // or Space is held.
        Handle handle = new Handle( scaleBarGraphics, EndHandle, null, Cursors.SizeNWSE );
        return handle;
      }
      return null;
    }

    /// <summary>
    /// Determines whether the specified handle is moving or being resized.
    /// </summary>
    /// <param name="handle">The handle.</param>
    /// <returns><c>True</c> if yes, <c>False</c> if no.</returns>
    protected override bool IsMovingHandleCore( Handle handle )
    {
      // Only handles owned by this manipulator's element count; OwnerContext carries the handle's
      // index.
      if( null != handle && handle.Owner == this.Element )
      {
        int handleIndex = (int)handle.OwnerContext;
        if( handleIndex == TotalPositionHandle || handleIndex == 2 )
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Moves the specified handle.
    /// </summary>
    /// <param name="handle">The handle to move.</param>
    /// <param name="dragStartPoint">The position of the mouse when dragging started.</param>
    /// <param name="dx">The displacement in x.</param>
    /// <param name="dy">The displacement in y.</param>
    protected override void MoveHandleCore( Handle handle, Point dragStartPoint, double dx, double dy )
    {
      if( scaleBarGraphics == null || ( 0 == dx && 0 == dy ) || handle == null )
      {
        return;
      }

      // Alt turns an end-handle move into an even resize about the bar's center; it is read on
      // every move, so pressing or releasing it mid-drag takes effect at once.
      bool altPressed = Keyboard.IsKeyDown( Key.LeftAlt ) | Keyboard.IsKeyDown( Key.RightAlt );
      int index = (int)handle.OwnerContext;
      switch( index )
      {
        case TotalPositionHandle:
          {
            // Translating both ends keeps the length and orientation, so no re-snap is needed and
            // only Bounds are reported.
            scaleBarGraphics.X1 += dx;
            scaleBarGraphics.Y1 += dy;
            scaleBarGraphics.X2 += dx;
            scaleBarGraphics.Y2 += dy;
            scaleBarGraphics.SetModified();
            NotifyElementPropertyChanged( scaleBarGraphics, GraphicEditFlags.Bounds );
          }
          break;
        case StartHandle:
          {
            if( altPressed )
            {
              // The move is projected onto the bar's axis: factor is the dot product over the
              // squared length, and the projection is added to this end and subtracted from the
              // other. Example: start (0,0), end (10,0), move (2,3) give originalVec (-10,0), dot
              // -20, factor -0.2 and projection (2,0), so start becomes (2,0) and end becomes
              // (8,0), still centered on (5,0).
              Vector originalVec = new Vector( startPoint.X - endPoint.X, startPoint.Y - endPoint.Y );
              Vector moveVec = new Vector( dx, dy );
              // A zero-length bar has no axis and would divide by zero, so the move is ignored.
              if( originalVec.Length > 0 )
              {
                // startPoint will move by verticalRotatedVec
                Point centerPoint = new Point( ( startPoint.X + endPoint.X ) / 2, ( startPoint.Y + endPoint.Y ) / 2 );
                double factor = Vector.Multiply( moveVec, originalVec ) / ( originalVec.Length * originalVec.Length );
                Vector verticalRotatedVec = new Vector( factor * originalVec.X, factor * originalVec.Y );

                startPoint.X += verticalRotatedVec.X;
                startPoint.Y += verticalRotatedVec.Y;
                endPoint.X -= verticalRotatedVec.X;
                endPoint.Y -= verticalRotatedVec.Y;
                // Snaps about the center taken before the move, so the bar shrinks or grows by the
                // same amount on both sides.
                AdjustStartEndPoints( centerPoint );
              }
            }
            else
            {
              startPoint.X += dx;
              startPoint.Y += dy;
              // Keeps the end fixed and re-snaps the start; startPoint itself keeps the raw cursor
              // position, so the snap is always computed from the full dragged offset.
              AdjustStartPoint();
            }
            NotifyElementPropertyChanged( scaleBarGraphics, GraphicEditFlags.Handles );
          }
          break;
        case EndHandle:
          {
            if( altPressed )
            {
              // Mirror of the start-handle case, with the axis pointing from start to end.
              Vector originalVec = new Vector( endPoint.X - startPoint.X, endPoint.Y - startPoint.Y );
              Vector moveVec = new Vector( dx, dy );
              if( originalVec.Length > 0 )
              {
                // endPoint will move by verticalRotatedVec
                Point centerPoint = new Point( ( startPoint.X + endPoint.X ) / 2, ( startPoint.Y + endPoint.Y ) / 2 );
                double factor = Vector.Multiply( moveVec, originalVec ) / ( originalVec.Length * originalVec.Length );
                Vector verticalRotatedVec = new Vector( factor * originalVec.X, factor * originalVec.Y );

                startPoint.X -= verticalRotatedVec.X;
                startPoint.Y -= verticalRotatedVec.Y;
                endPoint.X += verticalRotatedVec.X;
                endPoint.Y += verticalRotatedVec.Y;
                AdjustStartEndPoints( centerPoint );
              }
            }
            else
            {
              endPoint.X += dx;
              endPoint.Y += dy;
              // Keeps the start fixed and re-snaps the end.
              AdjustEndPoint();
            }
            NotifyElementPropertyChanged( scaleBarGraphics, GraphicEditFlags.Handles );
          }
          break;
      }
    }

    /// <summary>
    /// Called when mouse down has been performed.
    /// </summary>
    /// <param name="point">The mouse position.</param>
    /// <param name="e">The mouse event arguments.</param>
    protected override void OnMouseDownCore( Point point, MouseEventArgs e )
    {
      // Only left-button presses start a draw or an edit.
      if( this.Element == null || e.LeftButton != MouseButtonState.Pressed )
      {
        return;
      }

      switch( this.OperationMode )
      {
        case GraphicOperationMode.DrawGraphics:
          {
            this.CurrentDragHandle = this.GetNextDrawingHandle();
          }
          break;

        case GraphicOperationMode.EditGraphics:
          {
            // Cleared on every edit press, so it reflects only changes made during this drag.
            this.GeometryChanged = false;
          }
          break;
      }

      // Set current drag point if drag has started.
      if( null != this.CurrentDragHandle )
      {
        this.CurrentDragStartPoint = point;
        // Also kept as the center for Alt-drawing.
        initDragStartPoint = point;
      }

      // Reloads the working points from the element, which may have been snapped or moved since
      // the last gesture.
      InitStartEndPoints();
    }

    /// <summary>
    /// Called when the mouse cursor is moved. This method will draw the new position of the element.
    /// </summary>
    /// <param name="point">The mouse position.</param>
    /// <param name="e">The mouse event arguments.</param>
    protected override void OnMouseMoveCore( Point point, MouseEventArgs e )
    {
      // Displacement since the last processed position, not since the press.
      double dx = point.X - this.CurrentDragStartPoint.X;
      double dy = point.Y - this.CurrentDragStartPoint.Y;

      // Now update current element.
      switch( OperationMode )
      {
        case GraphicOperationMode.DrawGraphics:
          {
            DrawGraphicElement( point );
          }
          break;

        case GraphicOperationMode.EditGraphics:
          {
            // Only handles can be moved with left button down. 
            if( null != this.CurrentDragHandle )
            {
              if( (int)this.CurrentDragHandle.OwnerContext == TotalPositionHandle )
              {
                // Only whole-bar moves go through GetHandleMoveStep, which may change dx and dy.
                // CurrentDragStartPoint is then advanced by the changed step rather than set to
                // the cursor, so any part it withholds is added to the next move's displacement.
                GetHandleMoveStep( ref dx, ref dy );
              }

              this.MoveHandle( this.CurrentDragHandle, this.CurrentDragStartPoint, dx, dy );
            }
          }
          break;
      }

      // Update the current drag start point.
      this.CurrentDragStartPoint = new Point( this.CurrentDragStartPoint.X + dx, this.CurrentDragStartPoint.Y + dy );

      // Mark element dirty.
      if( dx != 0 || dy != 0 )
      {
        // Set only on real movement, and cleared again by the next edit press.
        this.GeometryChanged = true;
      }
    }

    /// <summary>
    /// Called when the drawing operation needs to be finished.
    /// </summary>
    /// <param name="point">The mouse position.</param>
    /// <param name="e">The mouse event arguments.</param>
    protected override void OnMouseUpCore( Point point, MouseButtonEventArgs e )
    {
      // A release in Edit mode ends nothing here.
      if( OperationMode != GraphicOperationMode.DrawGraphics )
      {
        return;
      }

      // Set first/second points of current drawing.
      if( firstPointSet )
      {
        // The first release only sets firstPointSet. The next one sets the second point, and
        // drawing then ends: the mode switches to Edit, the drag handle is dropped and drawing is
        // reported finished.
        secondPointSet = true;
      }
      firstPointSet = true;

      if( secondPointSet )
      {
        OperationMode = GraphicOperationMode.EditGraphics;
        this.CurrentDragHandle = null;
        this.SetDrawingFinished( true );
      }
    }

    #endregion // Overriding

    #region Private implementation

    private void InitStartEndPoints()
    {
      startPoint.X = scaleBarGraphics.X1;
      startPoint.Y = scaleBarGraphics.Y1;
      endPoint.X = scaleBarGraphics.X2;
      endPoint.Y = scaleBarGraphics.Y2;
    }

    /// <summary>
    /// Snaps the bar onto the axis where the working points span more, with ties going horizontal,
    /// and centers it on centerPoint. ComputeScaleBarLength gets the span on that axis, and the
    /// ends are placed Length/2 to either side. Example: start (0,0), end (10,4) is horizontal, so
    /// with center (5,2) the ends become (5 - Length/2, 2) and (5 + Length/2, 2).
    /// </summary>
    private void AdjustStartEndPoints( Point centerPoint )
    {
      Vector currentVec = new Vector( endPoint.X - startPoint.X, endPoint.Y - startPoint.Y );
      if( Math.Abs( currentVec.X ) >= Math.Abs( currentVec.Y ) )
      {
        this.scaleBarGraphics.Orientation = System.Windows.Controls.Orientation.Horizontal;
        this.scaleBarGraphics.ComputeScaleBarLength( Math.Abs( currentVec.X ) );
        scaleBarGraphics.X1 = centerPoint.X - scaleBarGraphics.Length / 2;
        scaleBarGraphics.Y1 = centerPoint.Y;
        scaleBarGraphics.X2 = centerPoint.X + scaleBarGraphics.Length / 2;
        scaleBarGraphics.Y2 = centerPoint.Y;
      }
      else
      {
        this.scaleBarGraphics.Orientation = System.Windows.Controls.Orientation.Vertical;
        this.scaleBarGraphics.ComputeScaleBarLength( Math.Abs( currentVec.Y ) );
        scaleBarGraphics.X1 = centerPoint.X;
        scaleBarGraphics.Y1 = centerPoint.Y - scaleBarGraphics.Length / 2;
        scaleBarGraphics.X2 = centerPoint.X;
        scaleBarGraphics.Y2 = centerPoint.Y + scaleBarGraphics.Length / 2;
      }
    }

    /// <summary>
    /// Re-snaps the start while the end stays put: the start takes the end's other coordinate and
    /// is placed Length away on the cursor's side. Example: end (100,50) and cursor start (20,60)
    /// span (80,-10), which is horizontal with the start on the left, so X1 = 100 - Length and Y1 =
    /// 50.
    /// </summary>
    private void AdjustStartPoint()
    {
      Vector currentVec = new Vector( endPoint.X - startPoint.X, endPoint.Y - startPoint.Y );
      if( Math.Abs( currentVec.X ) >= Math.Abs( currentVec.Y ) )
      {
        this.scaleBarGraphics.Orientation = System.Windows.Controls.Orientation.Horizontal;
        this.scaleBarGraphics.ComputeScaleBarLength( Math.Abs( currentVec.X ) );
        scaleBarGraphics.X1 = startPoint.X < endPoint.X ? endPoint.X - scaleBarGraphics.Length : endPoint.X + scaleBarGraphics.Length;
        scaleBarGraphics.Y1 = endPoint.Y;
      }
      else
      {
        this.scaleBarGraphics.Orientation = System.Windows.Controls.Orientation.Vertical;
        this.scaleBarGraphics.ComputeScaleBarLength( Math.Abs( currentVec.Y ) );
        scaleBarGraphics.X1 = endPoint.X;
        scaleBarGraphics.Y1 = startPoint.Y < endPoint.Y ? endPoint.Y - scaleBarGraphics.Length : endPoint.Y + scaleBarGraphics.Length;
      }
    }

    /// <summary>
    /// Counterpart of AdjustStartPoint: the start stays put, and the end is placed Length away on
    /// the cursor's side, sharing the start's other coordinate.
    /// </summary>
    private void AdjustEndPoint()
    {
      Vector currentVec = new Vector( endPoint.X - startPoint.X, endPoint.Y - startPoint.Y );
      if( Math.Abs( currentVec.X ) >= Math.Abs( currentVec.Y ) )
      {
        this.scaleBarGraphics.Orientation = System.Windows.Controls.Orientation.Horizontal;
        this.scaleBarGraphics.ComputeScaleBarLength( Math.Abs( currentVec.X ) );
        scaleBarGraphics.X2 = startPoint.X < endPoint.X ? startPoint.X + scaleBarGraphics.Length : startPoint.X - scaleBarGraphics.Length;
        scaleBarGraphics.Y2 = startPoint.Y;
      }
      else
      {
        this.scaleBarGraphics.Orientation = System.Windows.Controls.Orientation.Vertical;
        this.scaleBarGraphics.ComputeScaleBarLength( Math.Abs( currentVec.Y ) );
        scaleBarGraphics.X2 = startPoint.X;
        scaleBarGraphics.Y2 = startPoint.Y < endPoint.Y ? startPoint.Y + scaleBarGraphics.Length : startPoint.Y - scaleBarGraphics.Length;
      }
    }

    /// <summary>
    /// Updates the bar while drawing from the absolute cursor position.
    /// </summary>
    private void DrawGraphicElement( Point currentPoint )
    {
      if( scaleBarGraphics == null || OperationMode != GraphicOperationMode.DrawGraphics )
      {
        return;
      }

      bool altPressed = Keyboard.IsKeyDown( Key.LeftAlt ) | Keyboard.IsKeyDown( Key.RightAlt );
      bool spacePressed = Keyboard.IsKeyDown( Key.Space );
     
      // Space translates the whole bar by the step since the last processed position instead of
      // resizing it.
      if( spacePressed )
      {
        double offsetX = currentPoint.X - CurrentDragStartPoint.X;
        double offsetY = currentPoint.Y - CurrentDragStartPoint.Y;
        var trans = new System.Windows.Media.TranslateTransform( offsetX, offsetY );
        scaleBarGraphics.Transform( trans );

        // Moving the press point with the bar keeps the Alt center attached to it.
        initDragStartPoint.X += offsetX;
        initDragStartPoint.Y += offsetY;
        InitStartEndPoints();
      }
      else
      {
        endPoint = currentPoint;
        if( altPressed )
        {
          Vector horizontalVec = new Vector( 1, 0 );
          // Under Alt the start becomes the mirror of the cursor through the press point;
          // rebuilding currentVec from its angle and length gives start = end + 2 × (press − end).
          // Example: press (50,50) and cursor (60,53) give start (40,47), and the bar is then
          // snapped centered on the press point.
          Vector currentVec = new Vector( initDragStartPoint.X - endPoint.X, initDragStartPoint.Y - endPoint.Y );
          double angle = Vector.AngleBetween( currentVec, horizontalVec );
          startPoint.X = endPoint.X + currentVec.Length * 2 * System.Math.Cos( angle * System.Math.PI / 180.0 );
          startPoint.Y = endPoint.Y - currentVec.Length * 2 * System.Math.Sin( angle * System.Math.PI / 180.0 );
          AdjustStartEndPoints( initDragStartPoint );
          // Reloads the working points from the snapped bar, so the next move starts from it.
          InitStartEndPoints();
        }
        else
        {
          // Without Alt, the start stays fixed and only the end is re-snapped.
          AdjustEndPoint();
        }
      }
    }
    #endregion // Private implementation

  }
}
