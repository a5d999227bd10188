using System.ComponentModel;
using System.Windows;
using Zenlelio.Micro.Acquisition;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// A single tile region: one tile placed on the image as a rectangle.
    /// </summary>
    public class SingleTileRegionGraphics : RectangleGraphics
    {
        private SingleTileRegion singleTileRegion;
        private bool isPlacing;
        private bool isBound;

        public SingleTileRegionGraphics()
            : base("SingleTileRegionGraphics")
        {
        }

        /// <summary>
        /// Gets or sets the position drawn: the rectangle keeps its size and is centred on it, and
        /// moving the rectangle moves the position.
        /// </summary>
        public SingleTileRegion SingleTileRegion
        {
            get
            {
                return this.singleTileRegion;
            }

            set
            {
                this.singleTileRegion = value;
                if (value != null)
                {
                    Rect bounds = this.Bounds;
                    Size size = bounds.IsEmpty ? this.DefaultSize : bounds.Size;
                    this.isPlacing = true;
                    this.AdjustElementToNewBounds(value.X - (size.Width * 0.5), value.Y - (size.Height * 0.5), size.Width, size.Height);
                    this.isPlacing = false;
                }

                this.isBound = value != null;
                this.OnPropertyChanged("SingleTileRegion");
            }
        }

        public override void Uninitialize()
        {
            this.isBound = false;
            base.Uninitialize();
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (this.isBound && !this.isPlacing && e.PropertyName == "Geometry")
            {
                Rect bounds = this.Bounds;
                if (!bounds.IsEmpty)
                {
                    this.singleTileRegion.X = bounds.X + (bounds.Width * 0.5);
                    this.singleTileRegion.Y = bounds.Y + (bounds.Height * 0.5);
                }
            }
        }
    }
}
