/*
 * Configures the polygon base as an open polyline. The constructor sets line, text and line
 * begin/end features without fill or measurement, then sets Closed and Closable to false. The icon
 * name is the open-polyline overlay icon.
 */
using System.Windows;

using Zenlelio.Micro.Base;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// This class represent an polyline
    /// </summary>  
    [SimplyConnectedManifold(1)]
    [GraphicElement("PolylineGraphics", "Overlay", "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayOpenPolyline", FeatureGroup.Line, FeatureGroup.Image)]
    public class PolylineGraphics : PolygonGraphics
    {
        public PolylineGraphics()
            : base("PolylineGraphics")				
        {
            this.SetMetadata(new GraphicElementMetadata(GraphicElementMetadata.GraphicElementFeatures.HasLines | GraphicElementMetadata.GraphicElementFeatures.HasText | GraphicElementMetadata.GraphicElementFeatures.HasLineBegin | GraphicElementMetadata.GraphicElementFeatures.HasLineEnd));
            this.Closed = false;
            this.Closable = false;
        }

        protected override string GetIconNameCore()
        {
            return "OverlayOpenPolyline";
        }
    }
}
