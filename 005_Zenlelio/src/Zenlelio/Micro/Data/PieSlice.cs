using System;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// A single unit stored of a pie area
    /// </summary>
    public partial class PieSlice : ICloneable, IXPersistable
    {
        /// <summary>
        /// The value of a slice
        /// </summary>
        private object value;
        private string key = string.Empty;
        private Geometry geometry;
        private Geometry handleGeometry;
        private double startAngle;
        private double endAngle;
        private double innerRadius;
        private double outerRadius;
        private Point centerPoint = new Point(0, 0);

        public PieSlice()
        {

        }

        public PieSlice(object value, Geometry geometry, Geometry handleGeometry, string key)
        {
            this.value = value;
            this.geometry = geometry;
            this.handleGeometry = handleGeometry;
            this.key = key;
        }

        /// <summary>
        /// Gets or sets the unique value of a slice
        /// </summary>
        public object SliceValue
        {
            get { return this.value; }
            set { this.value = value; }
        }
        /// <summary>
        /// Gets of sets the geometry associated with the slice
        /// </summary>
        public Geometry SliceGeometry
        {
            get
            {
                // Freezing makes the geometry read-only and lets it be shared across threads.
                // After the first read the same instance can no longer be changed, so assign a new
                // geometry instead.
                if (this.geometry != null)
                    this.geometry.Freeze();

                return this.geometry;
            }
            set
            {
                this.geometry = value;
            }
        }

        /// <summary>
        /// Gets of sets an path associated with the slice. The point at the end
        /// of the path will be the center location for the label or value display
        /// </summary>
        public Geometry SliceHandleGeometry
        {
            get
            {
                // As with SliceGeometry, the handle path is frozen the first time it is read.
                if (this.handleGeometry != null)
                    this.handleGeometry.Freeze();

                return this.handleGeometry;
            }
            set
            {
                this.handleGeometry = value;
            }
        }

        /// <summary>
        /// Gets or sets the identifying property of the slice 
        /// </summary>
        public string SliceKey
        {
            get { return this.key; }
            set { this.key = value; }
        }

        /// <summary>
        /// Gets or sets the starting angle
        /// </summary>
        public double StartAngle
        {
            get { return this.startAngle; }
            set { this.startAngle = value; }
        }

        /// <summary>
        /// gets or sets the end angle
        /// </summary>
        public double EndAngle
        {
            get { return this.endAngle; }
            set { this.endAngle = value; }
        }

        /// <summary>
        /// Gets or sets the inner radius of a circle. If inner radius is larger
        /// than 0, the shape will look like a ring/donut.
        /// </summary>
        public double InnerRadius
        {
            get { return this.innerRadius; }
            set { this.innerRadius = value; }
        }

        /// <summary>
        /// Gets or sets the outer radius
        /// </summary>
        public double OuterRadius
        {
            get { return this.outerRadius; }
            set { this.outerRadius = value; }
        }
        /// <summary>
        /// Gets or sets the center point
        /// </summary>
        public Point CenterPoint
        {
            get { return this.centerPoint; }
            set { this.centerPoint = value; }
        }
        #region ICloneable Members

        public object Clone()
        {
            // The geometries are read through their getters, so they are frozen and the clone
            // shares the same instances. Point is a struct, so the new CenterPoint is an
            // independent copy.
            return new PieSlice()
            {
                CenterPoint = new Point(CenterPoint.X, CenterPoint.Y),
                EndAngle = EndAngle,
                InnerRadius = InnerRadius,
                OuterRadius = outerRadius,
                SliceGeometry = SliceGeometry,
                SliceHandleGeometry = SliceHandleGeometry,
                SliceKey = SliceKey,
                SliceValue = SliceValue,
                StartAngle = StartAngle
            };

        }

        #endregion

        #region IXPersistable Members

        public void LoadFromXml(IXStorage st)
        {

            // The value is always restored as a boxed double, whatever type SliceValue held before
            // saving. A missing value becomes 1.
            SliceValue = st.GetElementValue<double>("SliceValue", 1);
            SliceKey = st.GetElementValue<string>("SliceKey", string.Empty);
            StartAngle = st.GetElementValue<double>("StartAngle", 0);
            EndAngle = st.GetElementValue<double>("EndAngle", 0);
            InnerRadius = st.GetElementValue<double>("InnerRadius", 0);
            OuterRadius = st.GetElementValue<double>("OuterRadius", 0);

            IXStorage pointSt = st.GetElement("CenterPoint");
            // Without a CenterPoint element the current point is kept.
            if (pointSt != null)
            {
                // Coordinates are parsed with the invariant culture, so a saved decimal separator
                // reads back the same on any locale. Missing or unparsable coordinates become 0.
                double x = PropertyConverter.GetDoubleFromInvariantString(pointSt.GetElementValue<string>("CenterPointX", "0"), 0);
                double y = PropertyConverter.GetDoubleFromInvariantString(pointSt.GetElementValue<string>("CenterPointY", "0"), 0);
                CenterPoint = new Point( x , y ) ;
            }

        }

        public void SaveToXml(IXStorage st)
        {
            // The sign is dropped on save, so a slice value of -4 is saved and reloaded as 4.
            st.SetElementValue("SliceValue", Math.Abs(SliceValue.ObjectToDouble()));
            st.SetElementValue("SliceKey", SliceKey);
            st.SetElementValue("StartAngle", StartAngle);
            st.SetElementValue("EndAngle", EndAngle);
            st.SetElementValue("InnerRadius", InnerRadius);
            st.SetElementValue("OuterRadius", OuterRadius);

            IXStorage pointSt = st.AddElement("CenterPoint");
            pointSt.SetElementValue("CenterPointX", CenterPoint.X );
            pointSt.SetElementValue("CenterPointY", CenterPoint.Y );
        }
        #endregion

    }
}
