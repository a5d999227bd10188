using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Graphics
{
	[GraphicElement("PointsCircleGraphics", "Overlay", "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.Overlay3PointCircle", FeatureGroup.Region2d, FeatureGroup.Image)]
	public class PointsCircleGraphics : CircleGraphics
	{
		public PointsCircleGraphics()
			: base("PointsCircleGraphics")
		{
			CreationMode = CircleGraphics.Creation.Points;
		}

		/// <summary>
		/// Overload the function that sets the HandleSize (property). 
		/// This is because with 3-point circle, user may need to draw outside 
		/// image bounds to get the full circle. Therefore allow users to 
		/// "grab" anywhere along handle path (which includes the creation 
		/// segments)
		/// </summary>
		/// <param name="scale"></param>
		protected override void AdjustHandleSizeCore(double scale)
		{
			// The base size is applied first so the override below replaces it only once creation
			// points exist; with no points the base handle size stays in effect.
			base.AdjustHandleSizeCore(scale);
			if (this.CreationPoints != null && this.CreationPoints.Count > 0)
				this.HandleSize = 5;
		}
	}
}
