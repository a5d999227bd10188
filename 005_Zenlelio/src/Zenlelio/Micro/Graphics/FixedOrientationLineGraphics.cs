/*
 * Models an overlay line that is always horizontal or vertical, stored as a start point, a length
 * and an orientation, with the end point found by adding the length along the chosen axis. The
 * setters keep the length positive by moving the start point back when they are given a negative
 * length. Once a bounding box has been assigned, the setters pull the line back inside it through
 * UpdateLinePosition. Each setter then raises a Geometry change and a visual change for its own
 * property. The base-class hooks build points, handles, geometry and drawing from the same two
 * points and save the state as XML attributes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Graphics
{
    [GraphicElement("FixedOrientationLineGraphics", "Overlay")]
    [SimplyConnectedManifold(1)]
    public class FixedOrientationLineGraphics : GraphicElement
    {
        /// <summary>
        /// Start point of the line; the end point is always to its right (horizontal) or below it
        /// (vertical).
        /// </summary>
        private double x1, y1;
        private Orientation lineOrientation;
        private Rect boundingBox;
        /// <summary>
        /// Stays false until a bounding box is assigned or loaded; while false, UpdateLinePosition
        /// does nothing and the line may lie anywhere.
        /// </summary>
        private bool isBoundingBoxSet;

        /// <summary>
        /// Kept positive by the LineLength setter and Init, so EndPoint always lies at a larger
        /// coordinate than the start.
        /// </summary>
        private double lineLength = 1.0;

        public FixedOrientationLineGraphics()
          : base("FixedOrientationLineGraphics")
        { }

        #region Properties

        public double X1
        {
            get { return x1; }
            set
            {
                if (x1 == value) return;
                x1 = value;
                // UpdateLinePosition may move the start back inside the bounding box, so the value
                // read back can differ from the value assigned.
                UpdateLinePosition();
                OnPropertyChanged("Geometry");
                OnVisualPropertyChanged("X1");
            }
        }
        
        public double Y1
        {
            get { return y1; }
            set
            {
                if (y1 == value) return;
                y1 = value;
                UpdateLinePosition();
                OnPropertyChanged("Geometry");
                OnVisualPropertyChanged("Y1");
            }
        }

        /// <summary>
        /// Gets or sets the length in micrometer.
        /// </summary>
        /// <value>
        /// The length in micrometer.
        /// </value>
        public double LineLength
        {
            get { return lineLength; }
            set
            {
                if (lineLength == value)
                    return;

                // Zero is rejected because the start and end would coincide and the line would
                // have no extent.
                if (value == 0)
                    throw new ArgumentException("Length of this line must not be zero.", "value");

                if (value < 0)
                {
                    /// line length may not be negative.
                    /// negate value, set negated value and
                    /// adjust other values as well.
                    lineLength = Math.Abs(value);
                    // Moving the start back by the positive length keeps the same span. For
                    // example, x1 = 10 and value = -4 give length 4 and x1 = 6, so the line still
                    // ends at 10.
                    switch (lineOrientation)
                    {
                        case Orientation.Horizontal:
                            // This writes the field directly, so UpdateLinePosition is not called
                            // here; the check further down does that once, with both values
                            // updated.
                            x1 -= lineLength;
                            OnVisualPropertyChanged("X1");
                            break;
                        case Orientation.Vertical:
                            y1 -= lineLength;
                            OnVisualPropertyChanged("Y1");
                            break;
                    }
                }
                else
                {
                    lineLength = value;
                }

                // Without a bounding box, UpdateLinePosition would return at once, so the call is
                // skipped.
                if (isBoundingBoxSet)
                {
                    UpdateLinePosition();
                }
                OnPropertyChanged("Geometry");
                OnVisualPropertyChanged("LineLength");
            }
        }

        public Orientation LineOrientation
        {
            get { return lineOrientation; }
            set
            {
                if (lineOrientation == value) return;
                lineOrientation = value;
                UpdateLinePosition();
                OnPropertyChanged("Geometry");
                OnVisualPropertyChanged("LineOrientation");
            }
        }

        /// <summary>
        /// Gets or sets the bounding box.
        /// Bounding box is used to restrict movement and allowed sizes to move
        /// into a given rectangle (e.g. image bounds).
        /// </summary>
        /// <value>
        /// The bounding box.
        /// </value>
        public Rect BoundingBox
        {
            get { return boundingBox; }
            set
            {
                if (boundingBox == value) return;
                boundingBox = value;
                // Assigning a box for the first time turns clamping on, and it cannot be turned
                // off through this property.
                isBoundingBoxSet = true;
                UpdateLinePosition();
                OnPropertyChanged("Geometry");
                OnVisualPropertyChanged("BoundingBox");
            }
        }

        public bool IsBoundingBoxSet { get { return isBoundingBoxSet; } }

        /// <summary>
        /// Gets the Points to snap on measurement.
        /// </summary>
        /// <value>
        /// The points to snap on measurement.
        /// </value>
        public ObservablePointCollection Points
        {
            get
            {
                // A new collection is built on each read, so changes to it do not affect the line.
                ObservablePointCollection result = new ObservablePointCollection();
                result.Add(new Point(X1, Y1));
                result.Add(EndPoint);
                return result;
            }
        }
        
        private Point EndPoint
        {
            get
            {
                // Any orientation other than Horizontal is treated as vertical.
                if (lineOrientation == Orientation.Horizontal)
                {
                    return new Point(x1 + lineLength, y1);
                }
                else
                {
                    return new Point(x1, y1 + lineLength);
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sets up the line from a start point and a signed length. A negative length places the
        /// line so that it ends at the given point.
        /// </summary>
        public void Init(Point startPoint, double length, Orientation orientation)
        {
            if (length == 0)
                throw new ArgumentException("Length of this line must not be zero.", "length");

            // The orientation is set first so that the negative-length branch and the clamping
            // below use the new axis.
            LineOrientation = orientation;

            if (length < 0)
            {
                /// line length may not be negative.
                /// negate value, set negated value and
                /// adjust position value as well.
                lineLength = Math.Abs(length);
                switch (lineOrientation)
                {
                    case Orientation.Horizontal:
                        X1 = startPoint.X - lineLength;
                        Y1 = startPoint.Y;
                        break;
                    case Orientation.Vertical:
                        X1 = startPoint.X;
                        Y1 = startPoint.Y - lineLength;
                        break;
                }
            }
            else
            {
                lineLength = length;
                X1 = startPoint.X;
                Y1 = startPoint.Y;
            }
            UpdateLinePosition();
        }

        public override void ScaleImageTransform(double scale)
        {
            base.ScaleImageTransform(scale);
            X1 *= scale;
            Y1 *= scale;
            // The length is scaled through the field, so the LineLength setter's zero check,
            // notifications and bounding-box adjustment are not run. The bounding box itself is
            // left unscaled.
            lineLength *= scale;
        }

        protected override bool IntersectsRectCore(Rect rect)
        {
            // The test uses the stored bounding box, not the line segment. It returns true
            // whenever the query rectangle's fill and the box have any relation other than Empty.
            RectangleGeometry rg1 = new RectangleGeometry(boundingBox);
            if (rg1 != null)
            {
                RectangleGeometry rg2 = new RectangleGeometry(rect);
                IntersectionDetail d = rg2.FillContainsWithDetail(rg1);
                if (d != IntersectionDetail.Empty)
                {
                    return true;
                }
            }
            return false;
        }

        protected override void InitCore(Point startPoint)
        {
            X1 = startPoint.X;
            Y1 = startPoint.Y;
            LineOrientation = Orientation.Horizontal;
            // This goes through the setter, so clamping applies once a box is set; the start is
            // already placed by then.
            LineLength = 1;
            UpdateLinePosition();
        }

        protected override string GetIconNameCore()
        {
            return "OverlayLine";
        }

        protected override void CopyGeometryFromCore(GraphicElement sourceElement)
        {
            FixedOrientationLineGraphics gfx = sourceElement as FixedOrientationLineGraphics;
            if (gfx != null)
            {
                x1 = gfx.X1;
                y1 = gfx.Y1;
                lineLength = gfx.LineLength;
                lineOrientation = gfx.LineOrientation;
                boundingBox = gfx.boundingBox;
                isBoundingBoxSet = gfx.isBoundingBoxSet;
            }
        }

        protected override IList<Point> GetPointsCore()
        {
            List<Point> points = new List<Point>();
            points.Add(new Point(X1, Y1));
            points.Add(EndPoint);
            return points;
        }

        protected override void AdjustHandleSizeCore(double scale)
        {
            double boundsMaxDim = (Bounds.Width < Bounds.Height) ? Bounds.Height : Bounds.Width;
            double actSize = boundsMaxDim * scale;
            // The handle size is a quarter of the scaled larger bounds dimension, limited to the
            // range 1 to 5. For example, 40 * 0.25 = 10 gives 2.5, any value above 20 gives 5, and
            // 3 gives 1.
            HandleSize = (actSize > 20) ? 5 : (actSize / 4 < 1) ? 1 : actSize / 4;
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            // Each attribute defaults to the current value, so missing attributes leave the
            // property unchanged. These setters can clamp against the box that is still current,
            // because the box is loaded last.
            X1 = st.GetAttributeValue("X1", X1);
            Y1 = st.GetAttributeValue("Y1", Y1);
            LineLength = st.GetAttributeValue("LineLength", LineLength);
            LineOrientation = PropertyConverter.GetEnumFromString<Orientation>(
              st.GetAttributeValue("LineOrientation",
              PropertyConverter.GetInvariantStringFromEnum<Orientation>(LineOrientation)),
              LineOrientation);  
            // The BoundingBox setter below sets this flag to true whenever the loaded rectangle
            // differs from the current one, whatever the stored flag says.
            isBoundingBoxSet = st.GetAttributeValue("IsBoundingBoxSet", IsBoundingBoxSet);
            BoundingBox = PropertyConverter.GetRectFromString(st.GetAttributeValue("BoundingBox",
                PropertyConverter.GetInvariantStringFromRect(BoundingBox)), BoundingBox);
        }
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            st.SetAttributeValue("X1", X1);
            st.SetAttributeValue("Y1", Y1);
            st.SetAttributeValue("LineLength", LineLength);
            st.SetAttributeValue("LineOrientation",
              PropertyConverter.GetInvariantStringFromEnum<Orientation>(LineOrientation));
            // The attribute names must match those read in LoadFromXmlCore.
            st.SetAttributeValue("IsBoundingBoxSet", IsBoundingBoxSet);
            st.SetAttributeValue("BoundingBox", PropertyConverter.GetInvariantStringFromRect(BoundingBox));
        }

        protected override HandleCollection GetHandlesCore()
        {
            HandleCollection handles = new HandleCollection();

            Geometry lg = new LineGeometry(new Point(X1, Y1), EndPoint);
            // Widening the line with a pen 2 * HandleSize thick gives a grab area around the thin
            // line.
            lg = lg.GetWidenedPathGeometry(new Pen(Brushes.Red, HandleSize * 2));
            if (lineOrientation == Orientation.Horizontal)
            {
                // A horizontal line shows a vertical-resize cursor, the only direction it is meant
                // to be dragged across.
                handles.Add(new Handle(this, 0, lg, Cursors.SizeNS));
            }
            else
            {
                handles.Add(new Handle(this, 0, lg, Cursors.SizeWE));
            }

            // Handle index 1 covers the whole bounding box with a plain arrow cursor.
            handles.Add(new Handle(this, 1, new RectangleGeometry(boundingBox), Cursors.Arrow));

            return handles;
        }

        protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            drawingContext.DrawLine(GetLinePen(renderContext), new Point(X1, Y1), EndPoint);
        }

        protected override Pen GetBoundsPenCore(double scale)
        {
            // The width stays at 1 whatever the scale.
            return new Pen(Stroke, 1);
        }

        protected override Geometry GetGeometryCore()
        {
            return new LineGeometry() { StartPoint = new Point(X1, Y1), EndPoint = EndPoint };
        }

        protected override GraphicElementText EnableAndReturnCustomTextCore(bool enable)
        {
            /// text not supported
            return null;
        }

        #endregion

        #region Helper

        private void UpdateLinePosition()
        {
            // Lines without a bounding box are never adjusted.
            if (!isBoundingBoxSet)
                return;
            // Rect.Contains includes the edges, so a line that touches the box edges is left where
            // it is.
            if (boundingBox.Contains(new Point(X1, Y1)) && boundingBox.Contains(EndPoint))
                return;
            switch (lineOrientation)
            {
                // Any line that leaves the box is reset to the box's left edge at mid-height. Its
                // length is cut to the box width if longer, so a box (0, 0, 100, 50) with length
                // 120 gives (0, 25) to (100, 25).
                case Orientation.Horizontal:
                    // These setters call this method again. The inner call can return early or
                    // repeat the same reset on values that are only partly updated.
                    X1 = BoundingBox.Left;
                    Y1 = BoundingBox.Top + (BoundingBox.Bottom - BoundingBox.Top) / 2;
                    if (LineLength > boundingBox.Width)
                        LineLength = boundingBox.Width;
                    break;
                // Vertical lines start at the top edge at mid-width, with the length cut to the
                // box height.
                case Orientation.Vertical:
                    X1 = boundingBox.Left + (boundingBox.Right - boundingBox.Left) / 2;
                    Y1 = boundingBox.Top;
                    if (LineLength > boundingBox.Height)
                        LineLength = boundingBox.Height;
                    break;
            }
        }

        #endregion
    }
}
