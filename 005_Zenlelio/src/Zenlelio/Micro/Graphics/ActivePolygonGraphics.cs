/*
 * Declares an overlay graphic registered as ActivePolygonGraphics for the Region2d and Image
 * feature groups. It passes that name to the PolygonGraphics base constructor and adds no
 * behaviour of its own.
 */
namespace Zenlelio.Micro.Graphics
{
    #region ActivePolygonGraphics

    [Reflection.GraphicElement(
        "ActivePolygonGraphics",
        "Overlay",
        "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayClosedPolyline",
        FeatureGroup.Region2d,
        FeatureGroup.Image
        )]

    public class ActivePolygonGraphics : PolygonGraphics
    {
        #region Construction

        public ActivePolygonGraphics()
            : base("ActivePolygonGraphics")
        {
        }

        #endregion
    }
    #endregion
}
