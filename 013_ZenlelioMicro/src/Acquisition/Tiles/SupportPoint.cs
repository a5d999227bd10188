/*
 * A stage position (micrometres) at which the focus is measured; a focus surface is interpolated
 * through the support points of a region or of the whole sample holder.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using System.Windows;

namespace Zenlelio.Micro.Acquisition
{
    public class SupportPoint : IPositionedRegion, INotifyPropertyChanged
    {
        private double x;
        private double y;
        private double z;
        private static long lastId;

        public event PropertyChangedEventHandler PropertyChanged;

        public SupportPoint()
        {
            Id = Interlocked.Increment(ref lastId);
            TemplateShapeId = string.Empty;
        }

        public SupportPoint(double x, double y, double z)
            : this()
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X
        {
            get { return x; }
            set { SetField(ref x, value, "X"); }
        }

        public double Y
        {
            get { return y; }
            set { SetField(ref y, value, "Y"); }
        }

        public double Z
        {
            get { return z; }
            set { SetField(ref z, value, "Z"); }
        }

        /// <summary>
        /// Identifies the point: unique among the points made in this session; a clone keeps the id of its original.
        /// </summary>
        public long Id { get; private set; }

        /// <summary>
        /// The id of the sample holder template shape the point belongs to (empty: none).
        /// </summary>
        public string TemplateShapeId { get; set; }

        public Point CenterPosition
        {
            get { return new Point(X, Y); }
        }

        /// <summary>
        /// The tile region whose support point this is; null for a point of the whole sample holder.
        /// </summary>
        public TileRegion ParentTileRegion { get; set; }

        public object Clone()
        {
            return Clone(false);
        }

        /// <summary>
        /// A copy; detached from its tile region when detachFromRegion is set.
        /// </summary>
        public SupportPoint Clone(bool detachFromRegion)
        {
            SupportPoint clone = (SupportPoint)MemberwiseClone();
            clone.PropertyChanged = null;
            if (detachFromRegion)
            {
                clone.ParentTileRegion = null;
            }

            return clone;
        }

        private void SetField(ref double field, double value, string propertyName)
        {
            if (field != value)
            {
                field = value;
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "SupportPoint ({0}; {1}; {2})", X, Y, Z);
        }
    }
}
