/*
 * A position of the sample holder acquired as one tile (micrometres).
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using System.Windows;

namespace Zenlelio.Micro.Acquisition
{
    public class SingleTileRegion : IPositionedRegion, IXPersistable, INotifyPropertyChanged
    {
        private static long lastId;
        private string name;
        private double x;
        private double y;
        private double z;
        private bool isUsedForAcquisition;
        private TileRegionCategory category;

        public event PropertyChangedEventHandler PropertyChanged;

        public SingleTileRegion()
        {
            Id = Interlocked.Increment(ref lastId);
            Name = string.Empty;
            IsUsedForAcquisition = true;
        }

        public long Id { get; private set; }

        public string Name
        {
            get { return name; }
            set { SetField(ref name, value, "Name"); }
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

        public bool IsUsedForAcquisition
        {
            get { return isUsedForAcquisition; }
            set { SetField(ref isUsedForAcquisition, value, "IsUsedForAcquisition"); }
        }

        /// <summary>
        /// The category the position is sorted into (null: none).
        /// </summary>
        public TileRegionCategory Category
        {
            get { return category; }
            set { SetField(ref category, value, "Category"); }
        }

        /// <summary>
        /// The array the position belongs to; null for a position of its own.
        /// </summary>
        public SingleTileRegionArray ParentArray { get; set; }

        public Point CenterPosition
        {
            get { return new Point(X, Y); }
        }

        public void LoadFromXml(IXStorage st)
        {
            Name = st.GetElementValue("Name", string.Empty);
            X = st.GetElementValue("X", 0.0);
            Y = st.GetElementValue("Y", 0.0);
            Z = st.GetElementValue("Z", 0.0);
            IsUsedForAcquisition = st.GetElementValue("IsUsedForAcquisition", true);
        }

        public void SaveToXml(IXStorage st)
        {
            st.SetElementValue("Name", Name);
            st.SetElementValue("X", X);
            st.SetElementValue("Y", Y);
            st.SetElementValue("Z", Z);
            st.SetElementValue("IsUsedForAcquisition", IsUsedForAcquisition);
        }

        /// <summary>
        /// A copy at the same position (with a new id).
        /// </summary>
        public object Clone()
        {
            return Clone(true);
        }

        /// <summary>
        /// A copy at the same position (with a new id); a single tile region belongs to no template
        /// shape, so <paramref name="withTemplateShape"/> changes nothing.
        /// </summary>
        public SingleTileRegion Clone(bool withTemplateShape)
        {
            return new SingleTileRegion { Name = Name, X = X, Y = Y, Z = Z, IsUsedForAcquisition = IsUsedForAcquisition, Category = Category };
        }

        private void SetField<T>(ref T field, T value, string propertyName)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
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
            return string.Format(CultureInfo.InvariantCulture, "SingleTileRegion '{0}' ({1}; {2}; {3})", Name, X, Y, Z);
        }
    }
}
