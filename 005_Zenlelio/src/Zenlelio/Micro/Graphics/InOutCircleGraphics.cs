/*
 * Circle overlay that differs from CircleGraphics only by registering its own name and icon and by
 * setting CreationMode to InOut when constructed.
 */
using System.Windows;
using Zenlelio.Micro.Reflection;


namespace Zenlelio.Micro.Graphics
{
    [GraphicElement(
        "InOutCircleGraphics",
        category: "Overlay",
        resource: "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayInOutCircle",
        features: new object[] { FeatureGroup.Region2d, FeatureGroup.Image }
    )]
    public class InOutCircleGraphics : CircleGraphics
    {
        public InOutCircleGraphics() :
            base("InOutCircleGraphics")
        {
            this.CreationMode = Zenlelio.Micro.Graphics.CircleGraphics.Creation.InOut;
        }
    }
}
