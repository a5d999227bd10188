using System.Collections.Generic;
using System.Windows;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// What a region visual renders: the bitmap size, the viewport of the image that the bitmap
    /// shows, the rectangle the bitmap is drawn into, the shapes and the per-shape highlights.
    /// A value held in a field of the visual and changed in place; every change that alters the
    /// bitmap marks the data as changed until the next render clears it with SetAllUnmodified.
    /// </summary>
    internal struct RegionRenderData
    {
        private uint bitmapWidth;
        private uint bitmapHeight;
        private Rect viewPort;
        private IShapesData shapes;
        private Dictionary<ShapeIdentifier, HiliteInformation2> hilites;
        private bool modified;

        public uint BitmapWidth
        {
            get { return this.bitmapWidth; }
        }

        public uint BitmapHeight
        {
            get { return this.bitmapHeight; }
        }

        /// <summary>
        /// Gets or sets the rectangle the bitmap is drawn into; only its placement depends on it,
        /// so setting it does not mark the data as changed.
        /// </summary>
        public Rect VisualRect { get; set; }

        public Rect ViewPort
        {
            get { return this.viewPort; }
            set
            {
                if (this.viewPort != value)
                {
                    this.viewPort = value;
                    this.modified = true;
                }
            }
        }

        public IShapesData Shapes
        {
            get { return this.shapes; }
            set
            {
                // The same collection set again counts as a change: its content may have changed.
                this.shapes = value;
                this.modified = true;
            }
        }

        public void SetBitmapSize(uint width, uint height)
        {
            if (this.bitmapWidth != width || this.bitmapHeight != height)
            {
                this.bitmapWidth = width;
                this.bitmapHeight = height;
                this.modified = true;
            }
        }

        public void AddHiliteInformation(ShapeIdentifier shape, HiliteInformation2 information)
        {
            if (this.hilites == null)
            {
                this.hilites = new Dictionary<ShapeIdentifier, HiliteInformation2>();
            }

            this.hilites[shape] = information;
            this.modified = true;
        }

        public HiliteInformation2 GetSingleHiliteInformation(ShapeIdentifier shape)
        {
            HiliteInformation2 information = null;
            if (this.hilites != null)
            {
                this.hilites.TryGetValue(shape, out information);
            }

            return information;
        }

        public HiliteInformation2 GetSingleHiliteInformation(int shapesId, int shapeId)
        {
            return this.GetSingleHiliteInformation(new ShapeIdentifier { ShapesId = shapesId, ShapeId = shapeId });
        }

        public bool RemoveSingleHiliteInformation(ShapeIdentifier shape)
        {
            bool removed = this.hilites != null && this.hilites.Remove(shape);
            if (removed)
            {
                this.modified = true;
            }

            return removed;
        }

        public void ClearSimpleHilites()
        {
            if (this.hilites != null && this.hilites.Count != 0)
            {
                this.hilites.Clear();
                this.modified = true;
            }
        }

        /// <summary>
        /// True when a bitmap can be rendered: it has a size, and the viewport and the target
        /// rectangle have an area.
        /// </summary>
        public bool IsValid()
        {
            return this.bitmapWidth > 0 && this.bitmapHeight > 0
                && !this.viewPort.IsEmpty && this.viewPort.Width > 0 && this.viewPort.Height > 0
                && !this.VisualRect.IsEmpty;
        }

        public bool IsChanged()
        {
            return this.modified;
        }

        public void SetAllUnmodified()
        {
            this.modified = false;
        }
    }
}
