/*
 * Draws a profile overlay: a baseline, a band of ProfileHeight on one side of it, and one polyline
 * per selected channel, scaled so the largest sample value reaches the band's far edge.
 * UpdateProfileWithChannelsChange filters the raw per-channel data in Profiles into
 * SelectedProfiles and ProfileBrushes. These two lists are kept index-aligned, and DrawProfiles
 * reads them together. SamplePoints must hold at least three points before any curve draws.
 * RenderCore stores the view scale in currentScale, which later sizes the indicator arrow, the
 * marker dots and the arrow handle. GetDragPoint fixes the band's side and is shared by the
 * geometry, the bounds drawing and the drag handle.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Zenlelio.Micro.Reflection;
using CyriTix;
using CyriTix.View;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Represents a profile graphics element.
    /// </summary>
    [GraphicElement("ProfileGraphics", "Overlay", "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayLine")]
    [SimplyConnectedManifold(1)]
    public class ProfileGraphics : GraphicElement, IHasChannels
    {
        #region Private fields
        /// <summary>
        /// Created on first read of Baseline, so every member that goes through the property sees a
        /// non-null line.
        /// </summary>
        private LineGraphics baseline;
        /// <summary>
        /// Smallest band height in screen pixels; RenderCore divides it by the view scale so the
        /// band never shrinks below it on screen.
        /// </summary>
        private double minHeight = 20;
        /// <summary>
        /// profileHeight is the band height in document units that drawing uses; maxHeight is the
        /// height the user set, which RenderCore raises to the minimum when needed. Both start at
        /// three times minHeight in the constructor.
        /// </summary>
        private double profileHeight = 20;
        private double maxHeight = 20;
        /// <summary>
        /// One copied row per selected channel, index-aligned with profileBrushes.
        /// </summary>
        private double[][] selectedProfiles;
        private bool showProfile = true;
        /// <summary>
        /// Raw profile values, one array per channel index, as assigned through Profiles.
        /// </summary>
        double[][] profiles;
        /// <summary>
        /// View scale from the most recent RenderCore; it stays 1 until the element has been
        /// rendered once.
        /// </summary>
        double currentScale = 1;
        int pixelDistance = 1;
        /// <summary>
        /// DrawProfiles maps the inner points through the inverse of the rotate transform and
        /// replaces the first and last by the baseline endpoints.
        /// </summary>
        Point[] samplePoints;
        bool showIndicator = true;
        double profileStrokeThickness = 1.0;
        private List<Brush> profileBrushes;
        /// <summary>
        /// Fraction along the baseline where the indicator sits: 0 is the start point and 1 the end
        /// point.
        /// </summary>
        private double currentProfileMeasurePosition;

        #endregion Private fields

        #region Constructor/Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ProfileGraphics"/> class.
        /// </summary>
        public ProfileGraphics()
            : base("ProfileGraphics")
        {
            this.SetMetadata(new GraphicElementMetadata(GraphicElementMetadata.GraphicElementFeatures.HasLines |
                GraphicElementMetadata.GraphicElementFeatures.HasLineBegin |
                GraphicElementMetadata.GraphicElementFeatures.HasLineEnd |
                GraphicElementMetadata.GraphicElementFeatures.HasMeasure));
            // With the default minHeight of 20, both heights start at 60.
            this.profileHeight = this.minHeight * 3;
            this.maxHeight = this.minHeight * 3;
            IsMeasurementVisible = true;
            // Every property change of this element is also forwarded to the baseline; see
            // OnProfileGraphicsPropertyChanged.
            PropertyChanged += new PropertyChangedEventHandler(OnProfileGraphicsPropertyChanged);
        }

        #endregion Constructor/Destructor

        #region Public properties

        /// <summary>
        /// Gets or sets the base line.
        /// </summary>
        public LineGraphics Baseline
        {
            get
            {
                // Built lazily with handles 3 and 4 visible and an open arrow at the end;
                // RenderAdornerLayerCore paints baseline handles only for the contexts listed in
                // VisibleHandles.
                if (baseline == null)
                {
                    baseline = new LineGraphics();
                    baseline.VisibleHandles.Add(3);
                    baseline.VisibleHandles.Add(4);
                    baseline.LineEndStyle = LineEndingsStyle.OpenArrow;
                }
                return baseline;
            }
            set
            {
                // A visual change is raised only when the reference differs; edits made inside the
                // same line object raise nothing here.
                if (baseline != value)
                {
                    baseline = value;
                    OnVisualPropertyChanged("BaseLine");
                }
            }
        }

        /// <summary>
        /// Gets or sets the minimum height of the profile.
        /// </summary>
        /// <value>The minimum height of the profile.</value>
        public double MinHeight
        {
            get
            {
                return minHeight;
            }
            set
            {
                // Stored without notification or redraw; the value takes effect at the next
                // RenderCore, where it sets the lower limit of ProfileHeight.
                minHeight = value;
            }
        }

        /// <summary>
        /// Gets or sets the maximum height of the profile.
        /// </summary>
        /// <value>The maximum height of the profile.</value>
        public double MaxHeight
        {
            get
            {
                return maxHeight;
            }
            set
            {
                if (maxHeight != value)
                {
                    // Setting MaxHeight also pushes the same value into ProfileHeight, so loading,
                    // scaling, transforming and copying all resize the band through this one
                    // setter.
                    maxHeight = value;
                    this.ProfileHeight = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the height of the profile.
        /// </summary>
        /// <value>The height of the profile.</value>
        public double ProfileHeight
        {
            get
            {
                return profileHeight;
            }
            set
            {
                // ProfileHeight is also assigned on every render, so the notifications below fire
                // whenever the minimum-height rule changes the value, for example on zoom.
                if (profileHeight != value)
                {
                    profileHeight = value;
                    // Raises a property change named after the ResizeOnly edit flag, in addition
                    // to the visual change.
                    this.NotifyPropertyChanged(GraphicEditFlags.ResizeOnly.ToString());
                    OnVisualPropertyChanged("ProfileHeight");
                }
            }
        }

        /// <summary>
        /// Gets or sets the profile stroke thickness.
        /// </summary>
        public double ProfileStrokeThickness
        {
            get
            {
                return profileStrokeThickness;
            }
            set
            {
                if (profileStrokeThickness != value)
                {
                    profileStrokeThickness = value;
                    OnVisualPropertyChanged("ProfileStrokeThickness");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show profile].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [show profile]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowProfile
        {
            get
            {
                return showProfile;
            }
            set
            {
                if (showProfile != value)
                {
                    showProfile = value;
                    OnVisualPropertyChanged("ShowProfile");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show profile].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [show profile]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowIndicator
        {
            get
            {
                return showIndicator;
            }
            set
            {
                if (showIndicator != value)
                {
                    showIndicator = value;
                    OnVisualPropertyChanged("ShowIndicator");
                }
            }
        }

        /// <summary>
        /// Gets or sets the current profile measure position.
        /// </summary>
        public double CurrentProfileMeasurePosition
        {
            get { return currentProfileMeasurePosition; }
            set
            {
                if (currentProfileMeasurePosition != value)
                {
                    // The arrow position is recomputed before the visual change is raised, so
                    // listeners see the new point.
                    currentProfileMeasurePosition = value;
                    SetIndicationArrowPosition();
                    OnVisualPropertyChanged("CurrentProfileMeasurePosition");
                }
            }
        }

        /// <summary>
        /// Written directly by SetIndicationArrowPosition and InitCore. GetIndicationArrowGeometry
        /// recomputes it from the measure position, so a value set through the property lasts only
        /// until the next arrow is built.
        /// </summary>
        private Point indicationArrowPosition;
        /// <summary>
        /// Gets or sets the indication arrow position.
        /// </summary>
        public Point IndicationArrowPosition
        {
            get { return indicationArrowPosition; }
            set
            {
                if (indicationArrowPosition != value)
                {
                    indicationArrowPosition = value;
                    OnVisualPropertyChanged("IndicationArrowPosition");
                }
            }
        }

        /// <summary>
        /// Gets or sets the profiles.
        /// </summary>
        /// <value>The profiles.</value>
        public Double[][] Profiles
        {
            get
            {
                return profiles;
            }
            set
            {
                // No copy and no notification; SelectedProfiles is not rebuilt until
                // UpdateProfileWithChannelsChange runs.
                profiles = value;
            }
        }

        /// <summary>
        /// Gets or sets the distance between two sample points.
        /// </summary>
        ///<value>Pixel value of distance.</value>
        public int PixelDistance
        {
            get { return pixelDistance; }
            set
            {
                if (pixelDistance != value)
                {
                    pixelDistance = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the is profile valid.
        /// </summary>
        public bool IsProfileValid { get; set; }

        /// <summary>
        /// Gets or sets the sample points.
        /// </summary>
        public Point[] SamplePoints
        {
            get { return samplePoints; }
            // The caller's array reference is kept as is.
            set { samplePoints = value; }
        }

        /// <summary>
        /// Gets or sets the selected profiles.
        /// </summary>
        public double[][] SelectedProfiles
        {
            get { return selectedProfiles; }
            set { selectedProfiles = value; }
        }

        /// <summary>
        /// Gets or sets the profile brushes.
        /// </summary>
        public List<Brush> ProfileBrushes
        {
            get { return profileBrushes; }
            set { profileBrushes = value; }
        }

        /// <summary>
        /// Updates the selected channels profile.
        /// </summary>
        /// <param name="channels">The channels.</param>
        public void UpdateProfileWithChannelsChange(ChannelSettingCollection channels)
        {
            // Does nothing unless both profiles and channels are set.
            if (profiles != null && channels != null)
            {
                List<int> channelsToRender = new List<int>();
                // Collects the indices of selected channels that also have a profile row; channels
                // at or beyond profiles.Length are skipped. For example, with three channels and
                // the first and third selected, the list is 0 and 2.
                for (int i = 0; i < channels.Count; i++)
                {
                    ChannelSetting channel = channels[i];
                    if (channel.IsSelected && i < profiles.Length)
                    {
                        channelsToRender.Add(i);
                    }
                }
                // When no channel qualifies, the previous selection and brushes are left
                // unchanged.
                if (channelsToRender.Count > 0)
                {
                    profileBrushes = new List<Brush>();
                    selectedProfiles = new double[channelsToRender.Count][];
                    for (int j = 0; j < channelsToRender.Count; j++)
                    {
                        int channel = channelsToRender[j];
                        int pointsLength = profiles[channel].Length;
                        profileBrushes.Add(channels[channel].Brush);
                        // Each row is copied value by value, so later changes to the arrays in
                        // Profiles don't reach the drawn curves. Continuing the example, row 0
                        // copies profiles[0] and row 1 copies profiles[2], with brushes from
                        // channels 0 and 2.
                        selectedProfiles[j] = new double[pointsLength];
                        for (int i = 0; i < pointsLength; i++)
                        {
                            selectedProfiles[j][i] = profiles[channel][i];
                        }
                    }
                    // With a single channel in the collection, the curve takes the element's own
                    // Stroke instead of the channel brush.
                    if (channels.Count == 1)
                    {
                        profileBrushes[0] = this.Stroke;
                    }
                }
            }
        }

        /// <summary>
        // Gets the indication arrow geometry.
        /// </summary>
        public Geometry GetIndicationArrowGeometry()
        {
            // Refreshes the arrow point from the current measure position and baseline first,
            // since either may have moved since it was last set.
            SetIndicationArrowPosition();
            var p1 = indicationArrowPosition;
            // The angle points from the end point back to the start. For example, a baseline from
            // (0,0) to (100,0) gives atan2(0,-100), which is pi.
            double rotationAngle = Math.Atan2(Baseline.Y1 - Baseline.Y2, Baseline.X1 - Baseline.X2);
            // Like the baseline, the arrow uses a thickness of at least 2, so a stroke of 1
            // becomes 2. currentScale comes from the last render.
            double strokeThickness = StrokeThickness > 1.0 ? StrokeThickness : 2.0;
            Geometry arrowGeometry =
                CreateLineEndingGeometry(indicationArrowPosition, strokeThickness, rotationAngle, LineEndingsStyle.OpenArrow, ref p1, currentScale);
            return arrowGeometry;
        }

        #endregion Public properties

        #region IHasChannels implementation
        void IHasChannels.OnChannelsPropertyChanged(ChannelSettingCollection channels)
        {
            // The selection is rebuilt only when there is one profile row per channel; otherwise
            // the change is ignored and the element is not marked modified.
            if (profiles != null && profiles.Length == channels.Count)
            {
                UpdateProfileWithChannelsChange(channels);
                SetModified();
            }
        }
        #endregion IHasChannels implementation

        #region GraphicElement Override Methods

        /// <summary>
        /// Loads the graphic element from a xml storage element.
        /// </summary>
        /// <param name="st">Xml storage.</param>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

            // Without a Geometry element, the baseline and heights keep their current values.
            IXStorage g = st.GetElement("Geometry");
            if (g != null)
            {
                g.LoadElementData("BaseLine", Baseline);
                // The stored ProfileHeight goes through MaxHeight, so both fields take it; the
                // current height is the default when the value is absent.
                this.MaxHeight = g.GetElementValue("ProfileHeight", ProfileHeight);
            }
        }

        /// <summary>
        /// Saves the graphic element to a xml storage element.
        /// </summary>
        /// <param name="st">Xml storage.</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            IXStorage g = st.OpenElement("Geometry");
            g.SaveElementData("BaseLine", Baseline);
            // The saved value is ProfileHeight, which rendering may have raised to the minimum
            // height, and LoadFromXmlCore reads it back as MaxHeight.
            g.SetElementValue("ProfileHeight", ProfileHeight);
        }

        /// <summary>
        /// Scales the image transform.
        /// </summary>
        /// <param name="scale">The scale.</param>
        public override void ScaleImageTransform(double scale)
        {
            base.ScaleImageTransform(scale);
            // The baseline is a separate element and is scaled on its own; MaxHeight, and through
            // it ProfileHeight, is multiplied by the same factor.
            Baseline.ScaleImageTransform(scale);
            this.MaxHeight = this.MaxHeight * scale;
        }

        /// <summary>
        /// Transform the element geomerty at the specified index.
        /// </summary>
        protected override void TransformCore(Transform transform)
        {
            // A null transform leaves the element unchanged and not marked modified.
            if (transform == null)
            {
                return;
            }

            // Only the baseline endpoints are transformed; the band, drag point and arrow are all
            // derived from them.
            Point pt1 = transform.Transform(new Point(Baseline.X1, Baseline.Y1));
            Point pt2 = transform.Transform(new Point(Baseline.X2, Baseline.Y2));

            Baseline.X1 = pt1.X;
            Baseline.Y1 = pt1.Y;
            Baseline.X2 = pt2.X;
            Baseline.Y2 = pt2.Y;

            // Only a ScaleTransform changes the height, and only by its Y factor: ScaleY 2 turns a
            // MaxHeight of 60 into 120. Other transforms keep the height.
            if (transform is ScaleTransform)
            {
                this.MaxHeight = this.MaxHeight * (transform as ScaleTransform).ScaleY;
            }

            SetModified();
        }

        /// <summary>
        /// Renders the specified drawing context.
        /// </summary>
        /// <param name="drawingContext">The drawing context to render to.</param>
        /// <param name="renderContext">The render context.</param>
        protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            // Stored first because GetIndicationArrowGeometry and DrawProfiles size their marks by
            // it.
            currentScale = renderContext.Scale;
            // The baseline is drawn at least 2 thick, so a stroke of 1 becomes 2.
            Baseline.StrokeThickness = this.StrokeThickness > 1.0 ? this.StrokeThickness : 2;
            Baseline.Render(drawingContext, renderContext);

            // Curves, bounds and indicator are drawn only when ShowProfile is on, a selection
            // exists and HandleVisibility is zero.
            if (this.showProfile && this.selectedProfiles != null && this.HandleVisibility == 0)
            {
                // Fewer than three sample points draws the baseline only, with no band, curves or
                // indicator.
                if (this.samplePoints == null || this.samplePoints.Length < 3)
                {
                    return;
                }

                // The local minHeight turns the pixel minimum into document units: 20 at scale 2
                // gives 10, and at scale 0.5 gives 40. The band height is then the larger of that
                // value and maxHeight.
                double minHeight = this.minHeight / currentScale;
                this.ProfileHeight = maxHeight > minHeight ? maxHeight : minHeight;
                // Dividing by the scale keeps the on-screen line width the same at every zoom
                // level.
                var profileRenderStrokeThickness = profileStrokeThickness / currentScale;
                // Bounds are drawn before the curves, so the curves lie on top.
                DrawProfilesBounds(drawingContext, profileRenderStrokeThickness);
                DrawProfiles(drawingContext, profileRenderStrokeThickness);
                if (ShowIndicator)
                {
                    drawingContext.DrawGeometry(Stroke, GetLinePen(renderContext), GetIndicationArrowGeometry());
                }
            }
        }

        /// <summary>
        /// Renders the adorner layer.
        /// </summary>
        protected override void RenderAdornerLayerCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            // Only some handles are painted here: the baseline's own visible handles, this
            // element's handles with context 1 or 3, and any handle with a negative context. The
            // body outline (context 0) and the indicator arrow (context 2) are not painted here.
            HandleCollection handles = this.GetHandles();
            if (handles != null)
            {
                var handleBrush = SharedResources.HandleBrush;
                Pen handlePen = GetHandlePen(renderContext);

                foreach (Handle handle in handles)
                {
                    int ownerContext = (int)handle.OwnerContext;
                    // && binds tighter than ||, so the first test is the owner-and-visible pair
                    // for baseline handles.
                    if (handle.Owner == this.Baseline && this.Baseline.VisibleHandles.Contains((int)handle.OwnerContext) ||
                        (handle.Owner == this && ownerContext == 1) ||
                        ((handle.Owner == this && ownerContext == 3)) ||
                        ownerContext < 0)
                    {
                        drawingContext.DrawGeometry(handleBrush, handlePen, handle.Geometry);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the geometry of all visible and active handles.
        /// </summary>
        /// <returns>Geometry list</returns>
        protected override HandleCollection GetHandlesCore()
        {
            var handleCollection = new HandleCollection();

            int index = 0;
            // Text handles are added first, each with its position in TextCollection as the index.
            foreach (GraphicElementText text in this.TextCollection)
            {
                text.AddTextHandles(handleCollection, index);
                index++;
            }

            // Context 2 is the indicator arrow, built with the scale of the last render.
            Geometry indicationGeometry = GetIndicationArrowGeometry();
            handleCollection.Add(new Handle(this, 2, indicationGeometry, Cursors.Cross));

            HandleCollection baselineHandles = Baseline.GetHandles();
            foreach (Handle handle in baselineHandles)
            {
                // Baseline handles keep the baseline as Owner, which RenderAdornerLayerCore checks
                // when painting them; OwnerParent ties them to this element.
                handle.OwnerParent = this;
                handleCollection.Add(handle);
            }

            // Context 1 is a circle of radius HandleSize at the drag point, the middle of the
            // band's far edge.
            handleCollection.Add(new Handle(this, 1, new EllipseGeometry(GetDragPoint(), HandleSize, HandleSize), Cursors.SizeAll));
            Geometry drawGeometry = this.GetGeometry();
            if (drawGeometry != null)
            {
                // Context 0 covers the whole band polygon and uses the ScrollAll cursor.
                handleCollection.Add(new Handle(this, 0, drawGeometry, Cursors.ScrollAll));
            }

            if (IsRotationEnable)
            {
                // GetRotationHandle is given 3, which matches the context-3 test in
                // RenderAdornerLayerCore.
                handleCollection.Add(GetRotationHandle(3));
            }

            return handleCollection;
        }

        /// <summary>
        /// Updates the handles of the element.
        /// </summary>
        /// <param name="renderContext">The render context.</param>
        protected override void UpdateHandlesCore(RenderContext renderContext)
        {
            // The baseline's handles are refreshed first, then the base class updates its own.
            if (Baseline != null)
            {
                Baseline.UpdateHandles(renderContext);
            }

            base.UpdateHandlesCore(renderContext);
        }

        /// <summary>
        /// Initializes the start point. Initializes the Graphic element with start point.
        /// </summary>
        /// <param name="startPoint">START POINT.</param>
        protected override void InitCore(Point startPoint)
        {
            // At creation, the baseline collapses to the start point. GetDragPoint then places the
            // drag point straight above it by ProfileHeight until the line is stretched.
            Baseline.X1 = startPoint.X;
            Baseline.Y1 = startPoint.Y;
            Baseline.X2 = startPoint.X;
            Baseline.Y2 = startPoint.Y;
            // The field is set directly, so no visual change is raised.
            indicationArrowPosition = startPoint;
        }

        /// <summary>
        /// Gets the name of the icon.
        /// </summary>
        protected override string GetIconNameCore()
        {
            return "OverlayProfile";
        }

        /// <summary>
        /// Determines whether the geometry intersects the given rectangle.
        /// </summary>
        /// <param name="rect">The rectangle.</param>		
        protected override bool IntersectsRectCore(Rect rect)
        {
            // The band polygon is the hit area; it is rotated first when the element has a
            // rotation.
            Geometry geometry = this.GetGeometry();
            if (geometry != null)
            {
                var rectangleGeometry = new RectangleGeometry(rect);
                IntersectionDetail id = IntersectionDetail.Empty;

                if (Rotation != 0)
                {
                    geometry = GeometryHelper.GetTransformedGeometry(geometry, GetRotateTransform());
                }

                var topLeft = rect.Location;
                var topRight = new Point(rect.Right, rect.Top);
                var bottomLeft = new Point(rect.Left, rect.Bottom);
                var bottomRight = new Point(rect.Right, rect.Bottom);

                // Any rectangle corner inside the band counts as a hit, which covers a rectangle
                // lying wholly inside the band.
                if (geometry.FillContains(topLeft) ||
                    geometry.FillContains(topRight) ||
                    geometry.FillContains(bottomLeft) ||
                    geometry.FillContains(bottomRight))
                {
                    return true;
                }

                // Otherwise, any detail other than Empty means the band crosses the rectangle or
                // lies inside it.
                id = rectangleGeometry.FillContainsWithDetail(geometry);
                if (id != IntersectionDetail.Empty)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the geometry.
        /// </summary>
        /// <returns>Geometry.</returns>
        protected override Geometry GetGeometryCore()
        {
            var geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open())
            {
                // The band is the baseline plus the parallel line at ProfileHeight on the drag
                // point's side.
                var startPoint = new Point(Baseline.X1, Baseline.Y1);
                var endPoint = new Point(Baseline.X2, Baseline.Y2);
                Point line1StartPoint = startPoint;
                Point line1EndPoint = endPoint;

                // The initial values above are replaced by the out parameters.
                GetParallelLine(out line1StartPoint, out line1EndPoint);

                context.BeginFigure(startPoint, true, true);
                var pointList = new List<Point>
                {
                    startPoint,
                    endPoint,
                    line1EndPoint,
                    line1StartPoint
                };
                // The figure runs start, end, parallel end, parallel start, so its outline goes
                // round the band without crossing itself.
                context.PolyLineTo(pointList, true, true);
            }
            // Freezing makes the returned geometry read-only.
            geometry.Freeze();
            return geometry;
        }

        /// <summary>
        /// Copies the geometry from another element.
        /// </summary>
        /// <param name="sourceElement">The source element.</param>
        protected override void CopyGeometryFromCore(GraphicElement sourceElement)
        {
            var geometrySource = sourceElement as ProfileGraphics;
            if (geometrySource != null)
            {
                Baseline.CopyGeometryFrom(geometrySource.Baseline);
                // Heights are copied in this order, and the MaxHeight setter then overwrites
                // ProfileHeight whenever the source MaxHeight differs from this element's. Copying
                // heights 80 and 60 onto an element whose maxHeight is 40 leaves ProfileHeight at
                // 60; onto one already at 60, it stays 80.
                ProfileHeight = geometrySource.ProfileHeight;
                MinHeight = geometrySource.MinHeight;
                MaxHeight = geometrySource.MaxHeight;
                // Written to the field, so no arrow recompute or notification happens here;
                // GetIndicationArrowGeometry picks the value up later.
                currentProfileMeasurePosition = geometrySource.CurrentProfileMeasurePosition;

                // A null or empty source array leaves this element's array as it was; the same
                // holds for the profile arrays below.
                if (geometrySource.samplePoints != null && geometrySource.samplePoints.Length > 0)
                {
                    SamplePoints = (Point[])geometrySource.samplePoints.Clone();
                }

                if (geometrySource.selectedProfiles != null && geometrySource.selectedProfiles.Length > 0)
                {
                    // Clone copies only the outer array, so each row stays shared with the source
                    // element.
                    SelectedProfiles = (double[][])geometrySource.selectedProfiles.Clone();
                }
                if (geometrySource.profiles != null && geometrySource.profiles.Length > 0)
                {
                    Profiles = (double[][])geometrySource.profiles.Clone();
                }
                if (geometrySource.ProfileBrushes != null)
                {
                    // The list is new, but the Brush objects in it are the source's.
                    ProfileBrushes = new List<Brush>(geometrySource.ProfileBrushes);
                }
            }
        }

        /// <summary>
        /// Gets the points for rendering. This is necessary for the GetBounds in the view as the selection and hit testing
        /// is done on bounds. The collection of points needs to be covered completely and needs to reflect the upper left most
        /// and lower right most point of the element.
        /// </summary>
        /// <returns>It returns the physical coordinates of the annotation element.</returns>
        protected override IList<Point> GetRenderPoints()
        {
            // Each endpoint is snapped to a pixel centre: 10.7 becomes 10.5, and 11.0 becomes
            // 11.5.
            Point p1 = new Point(Math.Floor(Baseline.X1) + 0.5, Math.Floor(Baseline.Y1) + 0.5);
            Point p2 = new Point(Math.Floor(Baseline.X2) + 0.5, Math.Floor(Baseline.Y2) + 0.5);

            if (this.Rotation != 0)
            {
                // With a rotation, the raw endpoints are rotated first and snapped afterwards.
                RotateTransform transform = GetRotateTransform();
                p1 = transform.Transform(new Point(Baseline.X1, Baseline.Y1));
                p2 = transform.Transform(new Point(Baseline.X2, Baseline.Y2));
                p1.X = Math.Floor(p1.X) + 0.5;
                p1.Y = Math.Floor(p1.Y) + 0.5;
                p2.X = Math.Floor(p2.X) + 0.5;
                p2.Y = Math.Floor(p2.Y) + 0.5;
            }

            // Only the two baseline endpoints are returned.
            return new List<Point>() { p1, p2 };
        }
        #endregion GraphicElement Override Methods

        #region GraphicElement Private Methods

        /// <summary>
        /// Gets the drag point.
        /// </summary>
        /// <returns></returns>
        private Point GetDragPoint()
        {
            // A zero-length baseline gives a point ProfileHeight above its start, since Y grows
            // downwards.
            if (Baseline.X1 == Baseline.X2 && Baseline.Y1 == Baseline.Y2)
            {
                return new Point(Baseline.X1, Baseline.Y1 - ProfileHeight);
            }

            var vect = new Vector(Baseline.X2 - Baseline.X1, Baseline.Y2 - Baseline.Y1);
            var horiz = new Vector(1, 0);

            // The offset direction is the baseline direction turned back by 90 degrees. Baseline
            // (0,0) to (100,0) gives 0 - 90 = -90 degrees, so with ProfileHeight 60 the point is
            // (50,-60), above the line. The reversed baseline gives 180 - 90 = 90 degrees and
            // (50,60), below it, so the line direction decides the band's side.
            double angle = (Vector.AngleBetween(horiz, vect) - 90) * Math.PI / 180.0;

            var midPoint = new Point((Baseline.X1 + Baseline.X2) / 2, (Baseline.Y1 + Baseline.Y2) / 2);

            var outerPoint = new Point(midPoint.X + ProfileHeight * Math.Cos(angle),
                midPoint.Y + ProfileHeight * Math.Sin(angle));

            return outerPoint;
        }

        /// <summary>
        /// Gets the parallel line.
        /// </summary>
        /// <param name="startPoint">The start point.</param>
        /// <param name="endPoint">The end point.</param>
        private void GetParallelLine(out Point startPoint, out Point endPoint)
        {
            var p3 = GetDragPoint();

            var p1 = new Point(Baseline.X1, Baseline.Y1);
            var p2 = new Point(Baseline.X2, Baseline.Y2);

            startPoint = new Point();
            endPoint = new Point();

            // DrawProfilesBounds makes the same call with the same arguments, so the drawn bounds
            // match the band from GetGeometryCore.
            GeometryHelper.ParallelLineDistance(p1, p2, p3, ProfileHeight, out startPoint, out endPoint);
        }

        /// <summary>
        /// Gets the max of profile value.
        /// </summary>
        /// <returns></returns>
        private double GetMaxProfileValue()
        {
            // Because the search starts from 0, negative values never become the maximum. For rows
            // [10, 40] and [25], the result is 40.
            double max = 0;
            for (int i = 0; i < selectedProfiles.Length; i++)
            {
                for (int j = 0; j < selectedProfiles[i].Length; j++)
                {
                    max = max > selectedProfiles[i][j] ? max : selectedProfiles[i][j];
                }
            }

            // If all values are at or below zero, or all rows are empty, the result falls back to
            // 255, so the division in DrawProfiles gets a positive divisor.
            if (max == 0)
            {
                max = 255.0;
            }

            return max;
        }

        /// <summary>
        /// Sets the indication arrow position.
        /// </summary>
        private void SetIndicationArrowPosition()
        {
            // Linear interpolation along the baseline: measure position 0.25 on (0,0) to (100,40)
            // gives (25,10).
            var v1 = new Vector(Baseline.X2 - Baseline.X1, Baseline.Y2 - Baseline.Y1);
            indicationArrowPosition = Point.Add(new Point(Baseline.X1, Baseline.Y1),
                                                    Vector.Multiply(currentProfileMeasurePosition, v1));
        }

        /// <summary>
        /// Draws profiles bounds.
        /// </summary>
        /// <param name="drawingContext">The drawing context.</param>
        /// <param name="profileRenderStrokeThickness">The profile render stroke thickness.</param>
        private void DrawProfilesBounds(DrawingContext drawingContext, double profileRenderStrokeThickness)
        {
            var p3 = GetDragPoint();
            var p1 = new Point(Baseline.X1, Baseline.Y1);
            var p2 = new Point(Baseline.X2, Baseline.Y2);

            Point startPoint, endPoint;
            startPoint = new Point();
            endPoint = new Point();

            GeometryHelper.ParallelLineDistance(p1, p2, p3, ProfileHeight, out startPoint, out endPoint);

            // The frozen pen uses the element Stroke at the scaled profile width.
            var profileBoundsPen = new Pen(Stroke, profileRenderStrokeThickness);
            profileBoundsPen.Freeze();

            // Three sides are drawn: from the start out to the far edge, along it, and back to the
            // end. The fourth side is the baseline itself, drawn by Baseline.Render.
            drawingContext.DrawLine(profileBoundsPen, p1, startPoint);
            drawingContext.DrawLine(profileBoundsPen, startPoint, endPoint);
            drawingContext.DrawLine(profileBoundsPen, endPoint, p2);
        }

        private void DrawProfiles(DrawingContext drawingContext, double profileRenderStrokeThickness)
        {
            // The ends are pinned to the baseline endpoints, so each curve starts and ends on the
            // line.
            GeneralTransform inv = GetRotateTransform().Inverse;

            var sp = new Point[samplePoints.Length];
            sp[0] = new Point(Baseline.X1, Baseline.Y1);
            for (int i = 1; i < samplePoints.Length - 1; i++)
            {
                sp[i] = inv.Transform(samplePoints[i]);
            }
            sp[samplePoints.Length - 1] = new Point(Baseline.X2, Baseline.Y2);

            if (selectedProfiles != null)
            {
                double max = this.GetMaxProfileValue();

                for (int j = 0; j < selectedProfiles.Length; j++)
                {
                    if (selectedProfiles[j].Length > 1)
                    {
                        // Relies on profileBrushes having an entry for each selected row, as
                        // UpdateProfileWithChannelsChange builds them.
                        var profilePen = new Pen(profileBrushes[j], profileRenderStrokeThickness);
                        profilePen.Freeze();

                        var points = new List<Point>();
                        // Curves longer than the sample point list are cut to its length, and
                        // shorter ones end early.
                        int length = Math.Min(samplePoints.Length, selectedProfiles[j].Length);
                        // Each value becomes a height above Y1, not above the sloped line. With Y1
                        // 100, ProfileHeight 60 and max 40, a value of 40 maps to y 40 and 0 maps
                        // to y 100; X comes from the matching sample point.
                        for (int i = 0; i < length; i++)
                        {
                            // max may never become zero
                            double yValue = (Baseline.Y1 - (selectedProfiles[j][i] * ProfileHeight) / max);
                            points.Add(new Point(sp[i].X, yValue));
                        }

                        // Consecutive points are joined by separate line segments.
                        Point prevPoint = points[0];
                        for (int i = 1; i < points.Count; i++)
                        {
                            drawingContext.DrawLine(profilePen, prevPoint, points[i]);
                            prevPoint = points[i];
                        }

                        if (ShowIndicator)
                        {
                            // The marker index is the measure position times the row length,
                            // rounded. For example, 0.5 over 101 values gives index 51, and 1.0
                            // over 100 values gives 100, which is clamped to the last point, 99.
                            int arrowStep = (int)(currentProfileMeasurePosition * selectedProfiles[j].Length + 0.5);
                            arrowStep = arrowStep >= points.Count ? points.Count - 1 : arrowStep;
                            double xCoordinateIndArrow = points[arrowStep].X;
                            double yCoordinateIndArrow = points[arrowStep].Y;
                            // A radius of 4 divided by the scale keeps the marker 4 pixels on
                            // screen at every zoom.
                            double arrowWidth = 4;
                            drawingContext.DrawEllipse(profileBrushes[j], profilePen,
                                new Point(xCoordinateIndArrow, yCoordinateIndArrow), arrowWidth /currentScale, arrowWidth / currentScale);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called when [profile graphics property changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnProfileGraphicsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Passes every changed property name of this element, together with the baseline, to
            // ResyncProperty.
            ResyncProperty(e.PropertyName, this.Baseline);
        }
        #endregion GraphicElement Private Methods
    }
}
