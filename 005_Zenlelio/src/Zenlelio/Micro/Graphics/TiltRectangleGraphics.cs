using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Drawing.Text;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Graphics
{
  /// <summary>
  /// Tilted rectangle graphic element.
  ///It contains four reference lines drawed in a rotated space that display a tilted rectangle.
  ///It is mainly used as annotation overlay on images / instead of rectangle.
  ///One special issue is, that a filled rectangle has to be used for overlay annotations.
  /// </summary>
  [GraphicElement("TiltRectangleGraphics", "Overlay", "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayTiltRectangle", FeatureGroup.Region2d, FeatureGroup.Image)]
  public class TiltRectangleGraphics : TiltBoundsGraphics
  {

    #region Constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="TiltRectangleGraphics"/> class.
    /// </summary>
    public TiltRectangleGraphics()
      : base("TiltRectangleGraphics")
    {
      // The Begin/End/Middle handle set from the base constructor is applied again for this type.
      foreach (LineGraphics line in ReferenceLines)
      {
        line.VisibleHandles.Clear();
        line.VisibleHandles.Add((int)ElementLinePlace.Begin);
        line.VisibleHandles.Add((int)ElementLinePlace.End);
        line.VisibleHandles.Add((int)ElementLinePlace.Middle); 
      }
    }

      #endregion Constructors
    #region Overrides
    #region protected Methods

    #region Render

    /// <summary>
    /// Get handle object list.
    /// </summary>
    /// <returns>
    /// Return handle object list.
    /// </returns>
    protected override HandleCollection GetHandlesCore()
    {
      // Handle order: text handles, then the rotation handle, then the edge-line handles, with the
      // whole-element handle last.
      HandleCollection hc = new HandleCollection();

      int index = 0;
      foreach (GraphicElementText text in TextCollection)
      {
        // The index identifies which text element each handle belongs to.
        text.AddTextHandles(hc, index);
        index++;
      }

      if (IsRotationEnable)
      {
        // The rotation handle is only offered when rotation is enabled.
        hc.Add(GetRotationHandle(ElementLinePlace.EndPoint));
      }

      foreach (LineGraphics line in ReferenceLines)
      {
        HandleCollection childhc = line.GetHandles();
        foreach (Handle handleChild in childhc)
        {
          if (Rotation != 0)
          {
            handleChild.Cursor = GetRotatedCursor(handleChild.Cursor);
          }
          handleChild.OwnerParent = this;
          hc.Add(handleChild);
        }
      }
      hc.Add(new Handle(this, ElementLinePlace.FullElement, GetGeometry(), Cursors.ScrollAll));
      return hc;
    }




    #endregion Render

    #region BaseProperties
    /// <summary>
    /// Get icon resource name.
    /// </summary>
    /// <returns></returns>
    protected override string GetIconNameCore()
    {
      return "OverlayTiltRectangle";
    }
    #endregion BaseProperties

    #region LoadSave
    protected override IList<Point> GetPointsCore()
    {
      // The first corner is repeated to close the outline. Four corners give five points, and no
      // corners give an empty list.
      List<Point> points = new List<Point>(Points);
      if (points.Count > 0)
        points.Add(points[0]);
      return points;      
    }
    #endregion LoadSave

    protected override void EnableAnnotationTextCore(bool enable)
    {
      base.EnableAnnotationTextCore(enable);

      // position top/left
      GraphicElementText text = TextCollection.GetTextElement("Annotation");
      if (text != null)
      {
        // The annotation text is pinned to the top-left of the element's bounds, not placed
        // freely.
        text.PositionType = GraphicElementText.TextPositionType.RelativePosition;
        text.RelativePosition = GraphicElementText.RelativeTextPosition.TopLeft;
      }
    }
    #endregion protected Methods
    #endregion Overrides
    
  }
}
