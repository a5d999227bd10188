using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Graphics;
using CyriTix;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Interfaces
{
    /// <summary>Defines a graphic element which can be visualized.</summary>
    public interface IVisualizeGraphicElement
    {
        /// <summary>Renders the default visualization of the element using the given rendering context.</summary>
        /// <param name="drawingContext">Drawing context to be used for rendering.</param>
        /// <param name="renderContext">Render context.</param>
        void Render(DrawingContext drawingContext, Zenlelio.Micro.Graphics.RenderContext renderContext);

        /// <summary>Renders the visualization of the adorner layer of the element using the given rendering context.</summary>
        /// <param name="drawingContext">Drawing context to be used for rendering.</param>
        /// <param name="renderContext">Render context.</param>
        void RenderAdornerLayer(DrawingContext drawingContext, Zenlelio.Micro.Graphics.RenderContext renderContext);
		
        /// <summary>Gets the handles of the element.</summary>
        /// <returns>Collection of handles.</returns>
        HandleCollection GetHandles();
    }
}
