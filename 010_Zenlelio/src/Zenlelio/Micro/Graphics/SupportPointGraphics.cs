/*
 * Keeps a marker and a support point in step both ways. Assigning SupportPoint moves the marker to
 * the point, and while bound, each Geometry change of the marker copies its X and Y back to the
 * point.
 */
using System.ComponentModel;
using Zenlelio.Micro.Acquisition;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// A support point of a tile region (a focus point), drawn as a marker at its position; moving
    /// the marker moves the point.
    /// </summary>
    public class SupportPointGraphics : MarkerGraphics
    {
        private SupportPoint supportPoint;
        private bool isPlacing;
        private bool isBound;

        public SupportPointGraphics()
            : base("SupportPointGraphics")
        {
        }

        public SupportPoint SupportPoint
        {
            get
            {
                return this.supportPoint;
            }

            set
            {
                this.supportPoint = value;
                if (value != null)
                {
                    // Guards the two assignments. When a bound graphic takes a new point, X is
                    // already new but Y is still old in between, and a write-back at that moment
                    // would overwrite the new point's Y with the old one.
                    this.isPlacing = true;
                    this.X = value.X;
                    this.Y = value.Y;
                    this.isPlacing = false;
                }

                this.isBound = value != null;
                this.OnPropertyChanged("SupportPoint");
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
                this.supportPoint.X = this.X;
                this.supportPoint.Y = this.Y;
            }
        }
    }
}
