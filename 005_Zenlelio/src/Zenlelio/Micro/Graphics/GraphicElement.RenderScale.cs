namespace Zenlelio.Micro.Graphics
{
    public abstract partial class GraphicElement
    {
        private double lastRenderScale = double.NaN;

        /// <summary>
        /// Gets or sets the scale of the last <see cref="Render"/> (the view's zoom); NaN while the
        /// element has not been rendered. A clone keeps the scale of its source.
        /// </summary>
        public double LastRenderScale
        {
            get { return lastRenderScale; }
            set { lastRenderScale = value; }
        }
    }
}
