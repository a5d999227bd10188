using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    /// <summary>
    /// The sample holder template (its containers and support points) as an element of the template
    /// layer of the tiles overlay. The template view model draws it; this element hands the overlay's
    /// render passes and handle requests on to it, and covers the template's extent.
    /// </summary>
    public class SampleHolderTemplateGraphics : GraphicElement
    {
        private IVisualizeGraphicElement visualizer;
        private SampleHolderTemplate template;

        public SampleHolderTemplateGraphics()
            : base("SampleHolderTemplateGraphics")
        {
        }

        /// <summary>Gets the template shown, null while not initialized.</summary>
        public SampleHolderTemplate Template
        {
            get { return this.template; }
        }

        /// <summary>
        /// Attaches the view model that draws the template, and the template itself, and redraws.
        /// </summary>
        public void Initialize(IVisualizeGraphicElement templateVisualizer, SampleHolderTemplate sampleHolderTemplate)
        {
            this.visualizer = templateVisualizer;
            this.template = sampleHolderTemplate;
            this.SetModified();
        }

        /// <summary>
        /// Detaches view model and template; the element draws nothing until initialized again.
        /// </summary>
        public override void Uninitialize()
        {
            base.Uninitialize();
            this.visualizer = null;
            this.template = null;
            this.SetModified();
        }

        protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            if (this.visualizer != null)
            {
                this.visualizer.Render(drawingContext, renderContext);
            }
        }

        protected override void RenderAdornerLayerCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            if (this.visualizer != null)
            {
                this.visualizer.RenderAdornerLayer(drawingContext, renderContext);
            }
        }

        protected override HandleCollection GetHandlesCore()
        {
            return this.visualizer != null ? this.visualizer.GetHandles() : new HandleCollection();
        }

        protected override Rect GetBoundsCore()
        {
            if (this.template == null)
            {
                return Rect.Empty;
            }

            Rect bounds = Rect.Empty;
            foreach (SampleHolderShape shape in this.template.Shapes)
            {
                bounds.Union(new Rect(shape.CenterPosition.X - shape.Size.Width / 2, shape.CenterPosition.Y - shape.Size.Height / 2, shape.Size.Width, shape.Size.Height));
            }

            return bounds;
        }
    }
}
