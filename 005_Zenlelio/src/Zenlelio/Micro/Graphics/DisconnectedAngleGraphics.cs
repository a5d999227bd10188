/*
 * Models an angle overlay whose two lines need not meet, with a separate marker at the point where
 * the lines, extended, would cross. The marker is held in Vertex, and its setter subscribes
 * OnElementPropertyChanged to the marker's PropertyChanged. When OnElementPropertyChanged receives
 * an X1, Y1, X2 or Y2 change, it moves the marker to the computed intersection, and GetVertex
 * reports that point to the base angle logic. Persistence, transforms, copying, handles and
 * rendering each handle the marker alongside the base class's two lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Reflection;


namespace Zenlelio.Micro.Graphics
{
    [GraphicElement(
        "DisconnectedAngleGraphics",
        category: "Overlay",
        resource: "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayDisconnectedAngle",
        features: new object[] { FeatureGroup.Angle, FeatureGroup.Image }
    )]
    public class DisconnectedAngleGraphics : AngleGraphics
    {
        // Marker at the vertex. Replacing it goes through the Vertex setter so the event
        // subscription moves with it, while loading writes into the existing marker in place.
        private MarkerGraphics vertex;

        public DisconnectedAngleGraphics()
            : base("DisconnectedAngleGraphics")
        {
            this.AngleType = ConnectionType.Disconnected;
            // The marker starts halfway between the first endpoints of the two lines; for example,
            // X1 values 0 and 10 give X = 5. The assignment goes through the setter, so the
            // marker's text is cleared and its events are wired.
            this.Vertex = new MarkerGraphics()
            {
                X = (FirstLine.X1 + SecondLine.X1) / 2f,
                Y = (FirstLine.Y1 + SecondLine.Y1) / 2f
            };
        }

        public MarkerGraphics Vertex
        {
            get
            {
                return this.vertex;
            }
            set
            {
                // Runs only when a different instance is assigned: the old marker is unsubscribed,
                // the new one is subscribed, and Geometry and Vertex notifications are raised.
                // Because the two values differ, value is non-null whenever the old field is null,
                // which the text clearing relies on.
                if (this.vertex != value)
                {
                    if (this.vertex != null)
                        this.vertex.PropertyChanged -= OnElementPropertyChanged;
                    else
                        value.TextCollection.Clear();        // DIsconnected angle geometries don't have a text.
                    this.vertex = value;
                    if (this.vertex != null)
                        this.vertex.PropertyChanged += OnElementPropertyChanged;

                    OnPropertyChanged("Geometry");
                    OnVisualPropertyChanged("Vertex");
                }
            }
        }

        protected override Point GetVertex()
        {
            // Without a marker the vertex is (NaN, NaN), the same value GetIntersectionPoint gives
            // for parallel lines.
            if (Vertex == null)
                return new Point(double.NaN, double.NaN);
            return new Point(Vertex.X, Vertex.Y);
        }

        public override void ScaleImageTransform(double scale)
        {
            base.ScaleImageTransform(scale);
            // Vertex must be set here; it is scaled by the same factor as the lines.
            Vertex.ScaleImageTransform(scale);
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            // A missing Geometry element leaves the current lines and marker as they are. Data is
            // read into the existing objects, so the marker keeps its event subscription and no
            // Vertex notification is raised.
            IXStorage geoStorage = st.GetElement("Geometry");
            if (geoStorage != null)
            {
                geoStorage.LoadElementData("FirstLine", FirstLine);
                geoStorage.LoadElementData("SecondLine", SecondLine);
                geoStorage.LoadElementData("Vertex", vertex);
            }
            // this is needed for files which were recorded with a former AngleType
            AngleType = ConnectionType.Disconnected;
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            // Element names match those read back in LoadFromXmlCore.
            IXStorage geoStorage = st.OpenElement("Geometry");
            geoStorage.SaveElementData("FirstLine", FirstLine);
            geoStorage.SaveElementData("SecondLine", SecondLine);
            geoStorage.SaveElementData("Vertex", Vertex);
        }

        protected override void TransformCore(Transform transform)
        {
            // A null transform leaves the lines and the marker untouched and does not mark the
            // element modified.
            if (transform == null)
                return;
            base.TransformCore(transform);
            // The marker goes through the same transform as the lines; for example, a translation
            // by (10, 0) moves a vertex at (5, 5) to (15, 5). Vertex must be non-null here.
            Point newPoint = transform.Transform(new Point(Vertex.X, Vertex.Y));
            Vertex.X = newPoint.X;
            Vertex.Y = newPoint.Y;
            SetModified();
        }

        protected override HandleCollection ExtendGetHandlesCore(HandleCollection handles)
        {
            // Text handles are numbered by their position in TextCollection, starting at 0.
            int index = 0;
            foreach (GraphicElementText text in TextCollection)
            {
                text.AddTextHandles(handles, index);
                ++index;
            }

            if (vertex != null)
            {
                HandleCollection angleHandles = vertex.GetHandles();
                foreach (var handle in angleHandles)
                {
                    // Only marker handles whose OwnerContext is 1 or 2 are taken and re-parented
                    // to this element. The unboxing cast expects every handle's context to be an
                    // int.
                    int pointIndex = (int)handle.OwnerContext;
                    if (pointIndex == 1 || pointIndex == 2)
                    {
                        handle.OwnerParent = this;
                        handles.Add(handle);
                    }
                }
            }
            return handles;
        }

        protected override void UpdateHandlesCore(RenderContext renderContext)
        {
            // The marker's handles are updated before the base class updates its own.
            if (vertex != null)
                vertex.UpdateHandles(renderContext);

            base.UpdateHandlesCore(renderContext);
        }

        protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            // The marker is drawn only when both lines and the marker exist, after taking this
            // element's render properties. It is drawn before the base drawing, so the lines go on
            // top of it.
            if (FirstLine != null && SecondLine != null && this.Vertex != null)
            {
                this.Vertex.CopyRenderPropertiesFrom(this);
                this.Vertex.Render(drawingContext, renderContext);
            }
            base.RenderCore(drawingContext, renderContext);
        }

        protected override void InitCore(Point startPoint)
        {
            Vertex.X = startPoint.X;
            Vertex.Y = startPoint.Y;
            base.InitCore(startPoint);
        }

        protected override string GetIconNameCore()
        {
            return "OverlayDisconnectedAngle";
        }

        protected override Geometry ExtendGetGeometryCore()
        {
            if (Vertex != null)
            {
                // The marker shape uses this element's MarkerStyle and MarkerSize at the vertex
                // position.
                return GeometryHelper.CreateMarkerGeometry(MarkerStyle, new Point(Vertex.X, Vertex.Y), MarkerSize);
            }
            return null;
        }

        protected override void CopyGeometryFromCore(GraphicElement sourceElement)
        {
            DisconnectedAngleGraphics otherGraphics = sourceElement as DisconnectedAngleGraphics;
            // The vertex is copied only from another disconnected angle that has one. A missing
            // local marker is created through the setter so it gets subscribed, and the base then
            // copies the lines.
            if (otherGraphics != null && otherGraphics.Vertex != null)
            {
                if (Vertex == null)
                    Vertex = new MarkerGraphics();
                Vertex.CopyGeometryFrom(otherGraphics.Vertex);
            }
            base.CopyGeometryFromCore(sourceElement);
        }

        protected override IList<Point> GetPointsCore()
        {
            var points = base.GetPointsCore();

            // The vertex point is used only when the base returns null; a non-null base list is
            // returned without it.
            if (Vertex != null && points == null)
            {
                points = new List<Point>
                {
                    new Point(Vertex.X, Vertex.Y)
                };
            }
            return points;
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only endpoint changes move the vertex; other property names pass straight to the
            // base handler.
            if (e.PropertyName == "X1" || e.PropertyName == "Y1" ||
                e.PropertyName == "X2" || e.PropertyName == "Y2")
            {
                if (FirstLine == null || SecondLine == null)
                {
                    return;
                }
                // The vertex goes to the crossing of the two infinite lines, so it can lie outside
                // both segments; a missing marker is created first.
                Point intersectionPoint = GetIntersectionPoint(new Point(FirstLine.X1, FirstLine.Y1), new Point(FirstLine.X2, FirstLine.Y2), new Point(SecondLine.X1, SecondLine.Y1), new Point(SecondLine.X2, SecondLine.Y2));
                if( Vertex == null)
                {
                    Vertex = new MarkerGraphics();
                }
                Vertex.X = intersectionPoint.X;
                Vertex.Y = intersectionPoint.Y;
            }
            base.OnElementPropertyChanged(sender, e);
        }

        protected override double GetMinAllowedRadius(Point vertex)
        {
            // For each line this takes the distance from the vertex to its nearer endpoint and
            // returns the larger of the two, so the radius reaches the near end of both lines. For
            // example, nearer distances 3 and 4 give 4. A NaN vertex yields NaN.
            double firstMin = Math.Min((Point.Subtract(new Point(FirstLine.X1, FirstLine.Y1), vertex)).Length, (Point.Subtract(new Point(FirstLine.X2, FirstLine.Y2), vertex)).Length);
            double secondMin = Math.Min((Point.Subtract(new Point(SecondLine.X1, SecondLine.Y1), vertex)).Length, (Point.Subtract(new Point(SecondLine.X2, SecondLine.Y2), vertex)).Length);
            return Math.Max(firstMin, secondMin);
        }
        private Point GetIntersectionPoint(Point line1Point1, Point line1Point2, Point line2Point1, Point line2Point2)
        {
            if (FirstLine == null || SecondLine == null)
            {
                return new Point(double.NaN, double.NaN);
            }
            // Each line is written as A x + B y = C and the pair is solved by Cramer's rule. For
            // example, (0,0)-(2,2) and (0,2)-(2,0) give A1=2, B1=-2, C1=0, A2=-2, B2=-2, C2=-4 and
            // det=-8, so x = (0-8)/-8 = 1 and y = (-8-0)/-8 = 1.
            double A1 = line1Point2.Y - line1Point1.Y;
            double B1 = line1Point1.X - line1Point2.X;
            double C1 = A1 * line1Point1.X + B1 * line1Point1.Y;
            double A2 = line2Point2.Y - line2Point1.Y;
            double B2 = line2Point1.X - line2Point2.X;
            double C2 = A2 * line2Point1.X + B2 * line2Point1.Y;
            double det = A1 * B2 - A2 * B1;

            // A zero determinant covers parallel and coincident lines, and also a line whose two
            // endpoints coincide, since its A and B are both 0. The test is exact, so nearly
            // parallel lines give very distant points.
            if (det == 0) // parallel lines
            {
                return new Point(double.NaN, double.NaN);
            }
            else
            {
                double x = (B2 * C1 - B1 * C2) / det;
                double y = (A1 * C2 - A2 * C1) / det;
                return new Point(x, y);
            }
        }

    }
}
