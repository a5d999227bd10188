namespace Zenlelio.Micro.Graphics
{
    #region ActivePolylineGraphics
#if !PROTOTYPE
    [Reflection.GraphicElement(
        "ActivePolylineGraphics",
        "Overlay",
        "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayClosedPolyline",
        new FeatureGroup[]
        {
            FeatureGroup.Line,
            FeatureGroup.Image
        }
        )]
#endif
    [SimplyConnectedManifold(1)]
    public class ActivePolylineGraphics : PolygonGraphics
    {
        #region Construction

        public ActivePolylineGraphics()
            : base("ActivePolylineGraphics")
        {
            Closed = false;
            Closable = false;
        }

        #endregion

        protected override string GetIconNameCore()
        {
            return "OverlayOpenPolyline";
        }
    }
    #endregion
}
