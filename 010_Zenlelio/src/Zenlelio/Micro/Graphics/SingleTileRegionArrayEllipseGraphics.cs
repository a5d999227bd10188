/*
 * Binds an ellipse graphic to a single tile region array. Initialize attaches it through
 * TilesGraphicsBinding, and each later Geometry change is passed to TilesGraphicsBinding.Update
 * with the array, until Uninitialize.
 */
using System.ComponentModel;
using Zenlelio.Micro.Acquisition;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// An array of single tile regions laid out inside an ellipse.
    /// </summary>
    public class SingleTileRegionArrayEllipseGraphics : EllipseGraphics, ISingleTileRegionArrayGraphics
    {
        private SingleTileRegionArray array;
        private bool isBound;

        public SingleTileRegionArrayEllipseGraphics()
            : base("SingleTileRegionArrayEllipseGraphics")
        {
        }

        public SingleTileRegionArray Array
        {
            get { return this.array; }
        }

        public SingleTileRegionArrayCreationInfo CreationInfo { get; set; }

        public void Initialize(SingleTileRegionArray array)
        {
            this.array = array;
            TilesGraphicsBinding.Attach(this, array, this.CreationInfo);
            // Set only after Attach, so Geometry changes raised while attaching do not call
            // Update.
            this.isBound = true;
        }

        public override void Uninitialize()
        {
            // Cleared before the base teardown, so its geometry changes no longer reach Update;
            // the array stays readable.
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
