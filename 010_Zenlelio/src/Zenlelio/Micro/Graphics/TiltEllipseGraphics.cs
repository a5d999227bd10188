namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// An ellipse that marks a tilted area (the tilt of a sample holder or of the focus plane).
    /// </summary>
    public class TiltEllipseGraphics : EllipseGraphics
    {
        public TiltEllipseGraphics()
            : base("TiltEllipseGraphics")
        {
        }
    }
}
