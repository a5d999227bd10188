/*
 * Renders a graphic element's visual effects into a drawing context, with flags for highlighting
 * and a visible bounding box.
 */
using System.Windows.Media;
using System.Windows;
using CyriTix;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Interfaces
{
	public interface IVisualizeGraphicElementEffects
	{
		void RenderVisualEffects(DrawingContext drawingContext, RenderContext renderContext, bool isHighlighted, bool isBoundingBoxVisible);
	}
}
