using System.ComponentModel;
using Zenlelio.Micro.Acquisition;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// A tile region drawn as a closed polygon: the area of an image that an acquisition covers with tiles.
    /// </summary>
    public class TileRegionPolygonGraphics : PolygonGraphics, ITileRegionGraphics
    {
        private TileRegion tileRegion;
        private bool isBound;
        private bool isTileRegionInfoVisible;

        public TileRegionPolygonGraphics()
            : base("TileRegionPolygonGraphics")
        {
        }

        public TileRegion TileRegion
        {
            get { return this.tileRegion; }
        }

        public bool IsPredefinedDrawingMode { get; set; }

        public bool IsTileRegionInfoVisible
        {
            get
            {
                return this.isTileRegionInfoVisible;
            }

            set
            {
                if (this.isTileRegionInfoVisible != value)
                {
                    this.isTileRegionInfoVisible = value;
                    this.EnableAnnotationText(value);
                    this.OnPropertyChanged("IsTileRegionInfoVisible");
                }
            }
        }

        public void Initialize(TileRegion tileRegion)
        {
            this.tileRegion = tileRegion;
            TilesGraphicsBinding.Attach(this, tileRegion);
            this.isBound = true;
        }

        public override void Uninitialize()
        {
            this.isBound = false;
            base.Uninitialize();
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (this.isBound && e.PropertyName == "Geometry")
            {
                TilesGraphicsBinding.Update(this, this.tileRegion);
            }
        }
    }
}
