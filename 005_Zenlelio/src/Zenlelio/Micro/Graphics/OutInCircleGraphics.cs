/*
 * A CircleGraphics whose constructor passes its own name to the base and selects the OutIn
 * creation mode.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Graphics
{
	[GraphicElement("OutInCircleGraphics", "Overlay", "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayOutInCircle", FeatureGroup.Region2d, FeatureGroup.Image)]
	public class OutInCircleGraphics : CircleGraphics
	{
		public OutInCircleGraphics()
			: base("OutInCircleGraphics")
		{
			CreationMode = CircleGraphics.Creation.OutIn;
		}
	}
}
