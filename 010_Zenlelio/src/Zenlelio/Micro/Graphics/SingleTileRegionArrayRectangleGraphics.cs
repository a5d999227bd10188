/*
 * Binds a rectangle graphic to a single tile region array. Initialize attaches it through
 * TilesGraphicsBinding with CreationInfo, and each later Geometry change of the rectangle is
 * passed to TilesGraphicsBinding.Update until Uninitialize clears the binding flag.
 */
using System.ComponentModel;
using Zenlelio.Micro.Acquisition;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// An array of single tile regions laid out inside a rectangle.
    /// </summary>
    public class SingleTileRegionArrayRectangleGraphics : RectangleGraphics, ISingleTileRegionArrayGraphics
    {
        private SingleTileRegionArray array;
        private bool isBound;

        public SingleTileRegionArrayRectangleGraphics()
            : base("SingleTileRegionArrayRectangleGraphics")
        {
        }

        /// <summary>
        /// The brush of the outline of single tile region arrays in overview images.
        /// </summary>
        public static System.Windows.Media.Brush ContourStrokeBrush
        {
            // Brushes.Orange is a frozen brush shared across WPF, so every caller gets the same
            // instance and none can change it.
            get { return System.Windows.Media.Brushes.Orange; }
        }

        public SingleTileRegionArray Array
        {
            get { return this.array; }
        }

        /// <summary>
        /// Read by Initialize when it attaches the array, so set it before calling Initialize.
        /// </summary>
        public SingleTileRegionArrayCreationInfo CreationInfo { get; set; }

        public void Initialize(SingleTileRegionArray array)
        {
            this.array = array;
            TilesGraphicsBinding.Attach(this, array, this.CreationInfo);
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
                TilesGraphicsBinding.Update(this, this.array);
            }
        }
    }
}
