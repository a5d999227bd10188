namespace Zenlelio.Micro.Graphics
{
    #region ActiveContourGraphics

#if !PROTOTYPE
    [Reflection.GraphicElement(
        "ActiveContourGraphics",
        "Overlay",
        "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayClosedPolyline"
        )]
#endif
    public class ActiveContourGraphics : PolygonGraphics
    {
        #region Construction

        public ActiveContourGraphics()
            : base("ActiveContourGraphics")
        {
            Closable = true;
            Closed = false;
        }

        #endregion
    }
    #endregion
}
