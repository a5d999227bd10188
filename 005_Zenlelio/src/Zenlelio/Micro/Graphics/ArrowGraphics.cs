using System.Windows;
using System.Windows.Media;

using Zenlelio.Micro.Base;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Graphics
{
  /// <summary>
  /// This class represent an Arrow
  /// </summary>
  [SimplyConnectedManifold(1)]
  [GraphicElement("ArrowGraphics", "Overlay", "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayArrow")]
  public class ArrowGraphics : LineGraphics
  {
    private const double DefaultBoundsMargin = 1.0d;
    
    /// <summary>
    /// Creates a graphics object
    /// </summary>
    public ArrowGraphics()
        : base("ArrowGraphics")
    {
      this.LineEndStyle = LineEndingsStyle.ClosedArrow;
      this.SetMetadata(new GraphicElementMetadata(GraphicElementMetadata.GraphicElementFeatures.HasLines | GraphicElementMetadata.GraphicElementFeatures.HasFill | GraphicElementMetadata.GraphicElementFeatures.HasText | GraphicElementMetadata.GraphicElementFeatures.HasAnnotation));

      // we don't want to rotate the ArrowGraphics
      this.IsRotationEnable = false;
    }

    protected override string GetIconNameCore()
    {
      return "OverlayArrow";
    }

    protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
    {
      this.ActualScale = renderContext.Scale;
      // The fill pen is three times this value, and the value is the greater of 1 and twice the
      // stroke thickness.
      double thickness = 1.0 < (this.StrokeThickness * 2) ? (this.StrokeThickness*2) : 1.0;
      // Workaround: Get direction of line, if the direction is right fill the geometry 
      Vector axisX = new Vector(1, 0);
      Vector vec = new Vector(X2 - X1, Y2 - Y1);

      double angle = Vector.AngleBetween(axisX, vec);
      // A zero-height rectangle along +X from the start point; the transform below turns it onto
      // the line.
      RectangleGeometry geomFill = new RectangleGeometry(new Rect(this.X1, this.Y1, vec.Length , 0));
      
      if (geomFill != null)
      {
          // rotate the drawing context to always fill the arrow horizontal over the axis
          if (angle != 0)
          {
              RotateTransform rt = new RotateTransform(angle, this.X1, this.Y1);
              drawingContext.PushTransform(rt);
          }

        Pen pen = new Pen(this.GetFillBrush(), 3 * thickness);
        drawingContext.DrawGeometry(this.GetFillBrush(), pen, geomFill);

          // rotate back
          if (angle != 0)
          {
              drawingContext.Pop();
          }
      }

      // The outlined line and its endings are drawn after the fill so they sit on top.
      Geometry geometry = GetGeometryWithLineEndings();
      if (geometry != null)
      {
          drawingContext.DrawGeometry(this.Stroke, this.GetLinePen(renderContext), geometry);
      }
    }
  }
}
