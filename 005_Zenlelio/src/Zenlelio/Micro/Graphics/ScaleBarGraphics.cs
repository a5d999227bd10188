/*
 * Draws a scale bar: a two-point line whose length is snapped to 1, 2, 5 or 10 times a power of
 * ten in the calibrated unit of the current Scaling, and labelled with that value and unit.
 * ComputeScaleBarLength is the shared path: Scaling changes, scale transforms, resizes and
 * annotation toggles all call it. It rewrites the length field and the annotation text, and each
 * caller then repositions the endpoints to match. Orientation picks the axis used for the scaling
 * lookup, bounds, handles and text rotation. The fill geometry encloses the line plus its label,
 * and storage keeps the endpoints and orientation, rebuilding the length from them.
 */
namespace Zenlelio.Micro.Graphics
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.ComponentModel;

    using Zenlelio.Micro.Document;
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Utilities;

    using WpfHorizontalAlignment = System.Windows.HorizontalAlignment;
    using WpfVerticalAlignment = System.Windows.VerticalAlignment;

    /// <summary>
    /// A two-point line graphic used as a scale bar: only one axis carries the length, rotation is
    /// disabled, and an annotation text shows the snapped length and unit.
    /// </summary>
    [GraphicElementAttribute("ScaleBarGraphics", "Overlay")]
    public class ScaleBarGraphics : LineGraphics, IHasScaling
    {
        /// <summary>
        /// Defines a scale bar length
        /// </summary>
        private double length;

        /// <summary>
        /// Defines a current scaling
        /// </summary>
        private Scaling scaling;

        /// <summary>
        /// Defines orentation of Scalebar
        /// </summary>
        private Orientation orientation;

        //defines internal minimum width
        private double defaultBoundsWidthAddition = 1d;
        //defines internal minimum height
        private double defaultBoundsHeightAddition = 1d;

        /// <summary>
        /// Round values tried when snapping; 1 is the starting candidate in
        /// ComputeRoundedTickUnits, so the mantissa always becomes 1, 2, 5 or 10.
        /// </summary>
        private double[] tickSteps = new double[] { 2, 5, 10 };

        #region Constructors

        public ScaleBarGraphics()
            : base("ScaleBarGraphics")
        {
            // Declares the features the element offers: lines, fill, text and both line endings.
            SetMetadata(new GraphicElementMetadata(
                GraphicElementMetadata.GraphicElementFeatures.HasLines | GraphicElementMetadata.GraphicElementFeatures.HasFill |
                GraphicElementMetadata.GraphicElementFeatures.HasText |
                GraphicElementMetadata.GraphicElementFeatures.HasLineBegin | GraphicElementMetadata.GraphicElementFeatures.HasLineEnd));

            this.HorizontalAlignment = WpfHorizontalAlignment.Center;
            this.IsAnnotationVisible = true;
            this.IsRotationEnable = false;
            this.IsTextSaved = true;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether ScaleBar is vertical or horizontal.
        /// </summary>
        public Orientation Orientation
        {
            get
            {
                return this.orientation;
            }

            // A real change resets the annotation to AlignPosition so it follows the new axis,
            // then raises Geometry so the bounds are recomputed; the length and endpoints are not
            // changed here.
            set
            {
                if (this.orientation != value)
                {
                    this.orientation = value;
                    GraphicElementText graphText = TextCollection.GetTextElement("Annotation");
                    if (graphText != null)
                    {
                        graphText.PositionType = GraphicElementText.TextPositionType.AlignPosition;
                    }
                    
                    OnPropertyChanged("Geometry");
                    OnVisualPropertyChanged("Orientation");
                }
            }
        }

        /// <summary>
        /// Gets or sets a scaling properties
        /// </summary>
        public Scaling Scaling
        {
            get
            {
                return this.scaling;
            }

            // The length is re-snapped from the current pixel length under the new scaling, and
            // the end point is moved along the current axis only when that changes the length,
            // while X1 and Y1 stay fixed. E.g. 100 px at a unit value of 0.37 per pixel is 37
            // units, which snaps to 50 and gives about 135.1 px, so X2 becomes X1 + 135.1.
            set
            {
                if (this.scaling != value)
                {
                    this.scaling = value;
                    double oldLength = this.length;

                    this.ComputeScaleBarLength(this.length);

                    if (Math.Abs(this.length - oldLength) > double.Epsilon)
                    {
                        if (this.orientation == Orientation.Horizontal)
                        {
                            this.X2 = this.X1 + this.length;
                        }
                        else
                        {
                            this.Y2 = this.Y1 + this.length;
                        }
                    }

                    OnVisualPropertyChanged("Scaling");
                }
            }
        }

        /// <summary>
        /// Gets or sets the length of the ScaleBar
        /// If Axis are not calibrated this returns pixel else this returns calibrated value
        /// </summary>
        public double Length
        {
            get
            {
                return this.length;
            }

            // Negative values are ignored. The field is written without moving the endpoints, and
            // Geometry is raised so the bounds follow; ComputeScaleBarLength writes the field
            // directly and bypasses this setter.
            set
            {
                if (value < 0d)
                {
                    return;
                }

                if (this.length != value)
                {
                    this.length = value;
                    OnPropertyChanged("Geometry");
                    OnVisualPropertyChanged("Length");
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Snaps initLength, in pixels, to a round value in the scaling's unit and stores the pixel
        /// equivalent in the length field without notification; callers move the endpoints
        /// themselves. Values under double.Epsilon, including 0, are treated as 100. Without a
        /// Scaling, or when the unit value is not positive, the unit is 1 per pixel and "px", so
        /// 100 stays 100 and 37 becomes 50.
        /// </summary>
        public void ComputeScaleBarLength(double initLength)
        {
            if (initLength < double.Epsilon)
            {
                initLength = 100;
            }

            double tempLength = 0;
            String annotationText = null;

            var scale = this.Scaling;

            double unitValue = 1;
            string unitText = "px";
            if (scale != null)
            {
                // The scaling is indexed by axis name: "X" for horizontal and "Y" for vertical.
                string its = "X";
                if (this.orientation == Orientation.Vertical)
                {
                    its = "Y";
                }

                var unit = Data.DataSourceAccessor.GetFormattedDistanceUnitItem(scale[its]);
                if (unit.Value > double.Epsilon)
                {
                    unitText = unit.UnitText;
                    unitValue = unit.Value;
                }
            }
                        
            double totalUnits = (unitValue * initLength);
            double roundedTickUnits = ComputeRoundedTickUnits(totalUnits);

            // Converts back to pixels by dividing the rounded units by the units per pixel.
            tempLength = roundedTickUnits / unitValue;

            this.length = tempLength;

            // With the annotation hidden, only the length is updated and the text is left as it
            // was.
            if (IsAnnotationVisible)
            {
                //make sure there is a text element to write into
                this.EnableAnnotationText(true);
                var gText = TextCollection.GetTextElement("Annotation");
                if (gText != null)
                {
                    string ff = "{0:N0}";
                    // Values below 1 get as many decimals as their exponent. For 0.05 the part
                    // after 'e' is -2, its digits without the sign give 2, the format becomes
                    // {0:0.00}, and the label reads 0.05; at most 6 decimals are used.
                    if (roundedTickUnits < 1)
                    {
                        annotationText = string.Format("{0:0.e0}", roundedTickUnits);
                        string[] tempS = annotationText.Split(new char[] { 'e' });
                        if (tempS != null && tempS.Length == 2)
                        {
                            ff = "{0:0.";
                            int zeros = Convert.ToInt32(tempS[1].Substring(1));
                            zeros = Math.Min(zeros, 6);
                            for (int z = 0; z < zeros; z++)
                            {
                                ff += "0";
                            }
                            ff += "}";
                        }
                    }

                    // Values of 1 and above keep N0, a whole number with group separators in the
                    // current culture, followed by the unit, e.g. "100 px".
                    annotationText = string.Format(CultureInfo.CurrentCulture, ff + " {1}", roundedTickUnits, unitText);

                    gText.TextFormat = annotationText;
                }
            }
        }

        #endregion

        #region Storage

        /// <summary>
        /// The endpoints are read before Orientation so that the length can be rebuilt from them;
        /// the length field becomes the absolute distance along the orientation axis and is not
        /// re-snapped.
        /// </summary>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

            var geometry = st.GetElement("Geometry");
            if (geometry != null)
            {
                this.X1 = geometry.GetElementValue<double>("X1", this.X1);
                this.Y1 = geometry.GetElementValue<double>("Y1", this.Y1);
                this.X2 = geometry.GetElementValue<double>("X2", this.X2);
                this.Y2 = geometry.GetElementValue<double>("Y2", this.Y2);
                this.Orientation = PropertyConverter.GetEnumFromString<Orientation>(geometry.GetElementValue<string>("Orientation", string.Empty), this.Orientation);

                if (this.Orientation == Orientation.Horizontal)
                {
                    this.length = Math.Abs(this.X1 - this.X2);
                }
                else
                {
                    this.length = Math.Abs(this.Y1 - this.Y2);
                }
            }
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            // Geometry is saved as a child element holding both endpoints and the orientation in
            // invariant form, which LoadFromXmlCore reads back.
            var geometry = st.OpenElement("Geometry");
            geometry.SetElementValue("X1", this.X1);
            geometry.SetElementValue("Y1", this.Y1);
            geometry.SetElementValue("X2", this.X2);
            geometry.SetElementValue("Y2", this.Y2);
            geometry.SetElementValue("Orientation", PropertyConverter.GetInvariantStringFromEnum<Orientation>(this.Orientation));
        }

        #endregion

        #region Render

        /// <summary>
        /// For a ScaleTransform the centre is forced to the start point so that X1 and Y1 stay put.
        /// The length is then re-snapped from the transformed extent, and the orientation follows
        /// the dominant axis.
        /// </summary>
        protected override void TransformCore(Transform transform)
        {
            if (transform == null)
            {
                return;
            }

            // Setting the centre changes the caller's ScaleTransform object before it is applied.
            ScaleTransform scaleTransform = transform as ScaleTransform;
            if (scaleTransform != null)
            {
                scaleTransform.CenterX = this.X1;
                scaleTransform.CenterY = this.Y1;
            }
            
            // Both endpoints are transformed for every transform type; only a ScaleTransform goes
            // on to change the orientation and re-snap the length.
            Point pt = transform.Transform(new Point(this.X1, this.Y1));
            Point endPt = transform.Transform(new Point(this.X2, this.Y2));
            this.X1 = pt.X;
            this.Y1 = pt.Y;
            this.X2 = endPt.X;
            this.Y2 = endPt.Y;
            Vector direction = new Vector(this.X2 - this.X1, this.Y2 - this.Y1);

            if (scaleTransform != null)
            {
                // Ties go to horizontal. E.g. a transformed extent of (60, 20) is horizontal, and
                // 60 px with no scaling snaps to 50.
                if (Math.Abs(direction.X) >= Math.Abs(direction.Y))
                {
                    this.Orientation = Orientation.Horizontal;
                    ComputeScaleBarLength(Math.Abs(direction.X));
                    this.X2 = this.X1 + this.Length;
                }
                else
                {
                    this.Orientation = Orientation.Vertical;
                    ComputeScaleBarLength(Math.Abs(direction.Y));
                    this.Y2 = this.Y1 + this.Length;
                }
            } 
        }

        /// <summary>
        /// Alignment changes also raise a notification named after GraphicEditFlags.ResizeOnly, and
        /// toggling IsAnnotationVisible re-runs ComputeScaleBarLength so the label text is
        /// recreated; both happen before the base handler.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "HorizontalAlignment" || e.PropertyName == "VerticalAlignment")
            {
                OnPropertyChanged(GraphicEditFlags.ResizeOnly.ToString());
            }
            else if (e.PropertyName == "IsAnnotationVisible")
            {
                ComputeScaleBarLength(this.length);
            }

            base.OnPropertyChanged(e);
        }

        /// <summary>
        /// Draws in three steps: it fills the bounds geometry with no pen, places the annotation
        /// along the bar, then draws the line with its endings, using Stroke as the fill and the
        /// line pen.
        /// </summary>
        protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            this.ActualScale = renderContext.Scale;
            Geometry g = GetGeometry();
            if (g != null)
            {
                drawingContext.DrawGeometry(GetFillBrush(), null, g);
            }

            if (IsAnnotationVisible)
            {
                GraphicElementText text = TextCollection.GetTextElement("Annotation");
                if (text != null)
                {
                    if (this.orientation == Orientation.Horizontal)
                    {
                        text.TextRotation = 0;
                        // Horizontal text is aligned to a zero-height rectangle that spans the
                        // bounds width at the bar's Y1.
                        text.SetAlignBounds(new Rect(g.Bounds.Left, this.Y1, g.Bounds.Width, 0), 0d);
                        text.SetTextPropertiesForRender(renderContext);
                    }
                    else
                    {
                        // Vertical text is rotated 270 degrees and aligned to a rectangle that
                        // starts at the bounds bottom and whose width is the bounds height, so the
                        // text runs along the bar.
                        text.TextRotation = 270;
                        text.SetAlignBounds(new Rect(this.X1, g.Bounds.Bottom, g.Bounds.Height, 0), 270d);
                        text.SetTextPropertiesForRender(renderContext);
                    }
                }
            }

            Geometry pathGeo = GetGeometryWithLineEndings();

            if (pathGeo != null)
            {
                drawingContext.DrawGeometry(this.Stroke, GetLinePen(renderContext), pathGeo);
            }
        }

        protected override void RenderAdornerLayerCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            if (drawingContext == null)
            {
                return;
            }

            HandleCollection handles = GetHandles();
            if (handles != null)
            {
                Brush handleBrush = SharedResources.HandleBrush;
                Pen handlePen = GetHandlePen(renderContext);

                foreach (var handle in handles)
                {
                    // Handles whose OwnerContext is 0 are not drawn; all others are drawn with the
                    // shared handle brush and pen.
                    switch ((int)handle.OwnerContext)
                    {
                        case 0: // move geometry handle                        
                            break;
                        default:
                            drawingContext.DrawGeometry(handleBrush, handlePen, handle.Geometry);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// A new bar starts horizontal and 5 units long, to the right of the start point; the
        /// length field is not set here.
        /// </summary>
        protected override void InitCore(Point startPoint)
        {
            this.X1 = startPoint.X;
            this.Y1 = startPoint.Y;
            this.X2 = startPoint.X + 5;
            this.Y2 = startPoint.Y;
        }

        /// <summary>
        /// Gets the name of the icon to be used in the create graphic toolbar
        /// </summary>
        /// <returns>Name of the icon.</returns>
        protected override string GetIconNameCore()
        {
            return "OverlayScaleBar";
        }

        /// <summary>
        /// Builds the rectangle that RenderCore fills, enclosing the line and the annotation text
        /// as measured by FormattedText in the element's font. The padding on each axis is the
        /// larger of its base addition (1) and twice StrokeThickness. E.g. horizontal with
        /// StrokeThickness 2 and text 20 high gives a padding of 4 and a height of 20 + 16 = 36.
        /// </summary>
        protected override Geometry GetGeometryCore()
        {
            Geometry oldGeom = base.GetGeometryCore();

            string textString = string.Empty;

            if (IsAnnotationVisible)
            {
                GraphicElementText textElement = TextCollection.GetTextElement("Annotation");
                if (textElement != null)
                {
                    textString = textElement.TextFormat;
                }
            }
            
            FormattedText ft = new FormattedText(
                textString,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(FontFamily, FontStyle, FontWeight, FontStretch),
                FontSize, this.Foreground);

            double minTextAddition = defaultBoundsWidthAddition < (StrokeThickness * 2) ? (StrokeThickness * 2) : defaultBoundsWidthAddition;
            double minTextAdditionWidth = defaultBoundsHeightAddition < (StrokeThickness * 2) ? (StrokeThickness * 2) : defaultBoundsHeightAddition;

            RectangleGeometry rect = new RectangleGeometry();

            if (this.Orientation == Orientation.Horizontal)
            {
                double hImageOffset = ft.Height + (minTextAdditionWidth * 4);

                // When the text is wider than the line, the rectangle is widened to the text and
                // shifted left by HorizontalAlignment: half the overhang for Center and all of it
                // for Right. Note that hOffsetY is subtracted from X and hOffsetX from Y.
                bool widthExpand = false;
                double hWidth = oldGeom.Bounds.Width + (minTextAddition * 2);
                if (oldGeom.Bounds.Width < ft.Width)
                {
                    widthExpand = true;
                    hWidth = ft.Width + (minTextAddition * 2);
                }

                double hOffsetX = minTextAdditionWidth;
                double hOffsetY = minTextAddition;
                
                if (widthExpand)
                {
                    switch (HorizontalAlignment)
                    {
                        case WpfHorizontalAlignment.Left:
                            break;
                        case WpfHorizontalAlignment.Center:
                            hOffsetY += (ft.Width - oldGeom.Bounds.Width) / 2;
                            break;
                        case WpfHorizontalAlignment.Right:
                            hOffsetY += ft.Width - oldGeom.Bounds.Width;
                            break;
                    }
                }

                // VerticalAlignment sets how far the top sits above Y1: two paddings for Bottom,
                // the text height plus two paddings for Top, and half the text height plus one
                // padding for Center, where the height also shrinks by two paddings; other values
                // keep one padding.
                switch (VerticalAlignment)
                {

                    case WpfVerticalAlignment.Bottom:
                        hOffsetX += minTextAdditionWidth;
                        break;
                    case WpfVerticalAlignment.Center:
                        hOffsetX += ft.Height / 2;
                        hImageOffset -= (2 * minTextAdditionWidth);
                        break;
                    case WpfVerticalAlignment.Top:
                        hOffsetX += ft.Height + minTextAdditionWidth;
                        break;
                }

                // The rectangle starts at whichever end has the smaller X.
                if (this.X1 < this.X2)
                {
                    rect.Rect = new Rect(X1 - hOffsetY, Y1 - hOffsetX, hWidth, hImageOffset);
                }
                else
                {
                    rect.Rect = new Rect(X2 - hOffsetY, Y1 - hOffsetX, hWidth, hImageOffset);
                }
            }
            else
            {
                // The vertical case uses the same sizes with the axes swapped: the text width is
                // compared with the line's height, and the thickness runs along X.
                double wImageOffset = ft.Height + (minTextAdditionWidth * 4);

                bool widthExpand = false;
                double wWidth = oldGeom.Bounds.Height + (minTextAddition * 2);
                if (oldGeom.Bounds.Height < ft.Width)
                {
                    widthExpand = true;
                    wWidth = ft.Width + (minTextAddition * 2);
                }

                double wOffsetX = minTextAddition;
                double wOffsetY = minTextAdditionWidth;
                
                if (widthExpand)
                {
                    switch (HorizontalAlignment)
                    {
                        case WpfHorizontalAlignment.Left:
                            break;
                        case WpfHorizontalAlignment.Center:
                            wOffsetX += (ft.Width - oldGeom.Bounds.Height) / 2;
                            break;
                        case WpfHorizontalAlignment.Right:
                            wOffsetX += ft.Width - oldGeom.Bounds.Height;
                            break;
                    }
                }

                // Only Top and Center move the rectangle further left of X1; Bottom and any other
                // value keep one padding.
                switch (VerticalAlignment)
                {
                    case WpfVerticalAlignment.Top:
                        wOffsetY += ft.Height + minTextAdditionWidth;
                        break;
                    case WpfVerticalAlignment.Center:
                        wOffsetY += ft.Height / 2;
                        wImageOffset -= (2 * minTextAdditionWidth);
                        break;
                    case WpfVerticalAlignment.Bottom:
                        break;
                }

                // The rectangle starts at whichever end has the smaller Y.
                if (this.Y1 < this.Y2)
                {
                    rect.Rect = new Rect(X1 - wOffsetY, Y1 - wOffsetX, wImageOffset, wWidth);
                }
                else
                {
                    rect.Rect = new Rect(X1 - wOffsetY, Y2 - wOffsetX, wImageOffset, wWidth);
                }
            }
            
            rect.Freeze();
            return rect;
        }

        /// <summary>
        /// Both end handles use a resize cursor along the bar's axis. Text handles follow with
        /// their collection index, and a final handle covering the whole bounds moves the element.
        /// </summary>
        protected override HandleCollection GetHandlesCore()
        {
            HandleCollection handles = new HandleCollection();
            if (this.orientation == Orientation.Vertical)
            {
                handles.Add(new Handle(this, GeometryPoint.EndRight, this.CreateHandleGeometry(new Point(this.X2, this.Y2), GeometryOrientation.Point), Cursors.SizeNS));
                handles.Add(new Handle(this, GeometryPoint.StartLeft, this.CreateHandleGeometry(new Point(this.X1, this.Y1), GeometryOrientation.Point), Cursors.SizeNS));
            }
            else
            {
                handles.Add(new Handle(this, GeometryPoint.EndRight, this.CreateHandleGeometry(new Point(this.X2, this.Y2), GeometryOrientation.Point), Cursors.SizeWE));
                handles.Add(new Handle(this, GeometryPoint.StartLeft, this.CreateHandleGeometry(new Point(this.X1, this.Y1), GeometryOrientation.Point), Cursors.SizeWE));
            }

            int index = 0;
            foreach (var text in this.TextCollection)
            {
                text.AddTextHandles(handles, index);
                index++;
            }
            
            handles.Add(new Handle(this, GeometryPoint.Center, new RectangleGeometry(this.Bounds), Cursors.ScrollAll));
            return handles;
        }

        /// <summary>
        /// Orientation and length are copied straight into the fields, so no notifications fire and
        /// no re-snapping happens.
        /// </summary>
        protected override void CopyGeometryFromCore(GraphicElement sourceElement)
        {
            base.CopyGeometryFromCore(sourceElement);

            ScaleBarGraphics source = sourceElement as ScaleBarGraphics;
            if (source != null)
            {
                this.orientation = source.Orientation;
                this.length = source.Length;
            }
        }

        /// <summary>
        /// The centre is the midpoint of the two endpoints on each axis.
        /// </summary>
        protected override double GetBoundsCenterXCore()
        {
            return (this.X1 + this.X2) / 2;
        }

        protected override double GetBoundsCenterYCore()
        {
            return (this.Y1 + this.Y2) / 2;
        }

        /// <summary>
        /// The bounds have no thickness across the bar: a horizontal bar reports height 0 and a
        /// width equal to its length, and a vertical bar the reverse.
        /// </summary>
        protected override double GetBoundsHeightCore()
        {
            if (this.orientation == Orientation.Horizontal)
            {
                return 0;
            }

            return this.length;
        }

        protected override double GetBoundsWidthCore()
        {
            if (this.orientation == Orientation.Horizontal)
            {
                return this.length;
            }

            return 0;
        }

        /// <summary>
        /// Resizing picks the axis from whichever dimension is non-zero, re-snaps the length, then
        /// centres the bar on (cX, cY). A horizontal bar given any height turns vertical, and a
        /// vertical bar given any width turns horizontal. E.g. horizontal with w 0 and h 80 turns
        /// vertical, 80 snaps to 100 with no scaling, and the ends go to cY - 50 and cY + 50.
        /// </summary>
        protected override void AdjustElementSizeAndCenterCore(double cX, double cY, double w, double h)
        {
            if ((this.orientation == Orientation.Horizontal && h != 0) ||
                (this.orientation == Orientation.Vertical && w == 0 && h != 0))
            {
                this.Orientation = Orientation.Vertical;
                this.ComputeScaleBarLength(h);
                this.X1 = cX;
                this.Y1 = cY - this.Length / 2;
                this.X2 = cX;
                this.Y2 = cY + this.Length / 2;
            }
            else if ((this.orientation == Orientation.Vertical && w != 0) ||
                (this.orientation == Orientation.Horizontal && h == 0 && w != 0))
            {
                this.Orientation = Orientation.Horizontal;
                this.ComputeScaleBarLength(w);
                this.X1 = cX - this.Length / 2;
                this.Y1 = cY;
                this.X2 = cX + this.Length / 2;
                this.Y2 = cY;
            }
            else
            {
                // With both sizes zero, the endpoints collapse onto the centre and the length is
                // recomputed from 0, which ComputeScaleBarLength treats as 100.
                this.X1 = cX;
                this.Y1 = cY;
                this.X2 = cX;
                this.Y2 = cY;
                this.ComputeScaleBarLength(0);
            }
        }

        /// <summary>
        /// Scale bars have no measurement text, so this override does nothing.
        /// </summary>
        protected override void EnableMeasurementTextCore(bool enable)
        {
        }

        /// <summary>
        /// Finds the first text whose name contains "Annotation". Enabling adds a non-editable,
        /// movable, aligned annotation only when none exists; disabling keeps the text element and
        /// only empties its format.
        /// </summary>
        protected override void EnableAnnotationTextCore(bool enable)
        {
            bool found = false;
            int index = 0;
            foreach (var text in TextCollection)
            {
                if (text.Name.Contains("Annotation"))
                {
                    found = true;
                    break;
                }

                index++;
            }
            
            if (enable)
            {
                if (!found)
                {
                    GraphicElementText textComponent = new GraphicElementText("Annotation", this, string.Empty);
                    textComponent.PositionType = GraphicElementText.TextPositionType.AlignPosition;
                    textComponent.IsAlignEnable = true;
                    textComponent.IsMovable = true;
                    textComponent.IsEditable = false;

                    TextCollection.Add(textComponent);
                }
            }
            else
            {
                if (found)
                {
                    TextCollection[index].TextFormat = string.Empty;
                }
            }
        }

        /// <summary>
        /// No custom text is offered, so callers get null.
        /// </summary>
        protected override GraphicElementText EnableAndReturnCustomTextCore(bool enable)
        {
            return null;
        }

        #endregion RenderCore

        #region Helper

        /// <summary>
        /// Scales totalUnits by powers of ten into the range 1 to 10, picks the closest of 1, 2, 5
        /// and 10 with the earlier value winning ties, and scales back. E.g. 37 becomes 3.7 after
        /// one step up, 5 is closest, and the result is 50; 0.037 takes two steps down to 3.7,
        /// giving 0.05. Zero or negative input returns 0.
        /// </summary>
        private double ComputeRoundedTickUnits(double totalUnits)
        {
            if (totalUnits <= 0)
            {
                return 0;
            }

            int stepsDown = 0;
            int stepsUp = 0;

            //go down in scale if less than 1
            double roundedTickUnits = totalUnits;
            while (roundedTickUnits < 1)
            {
                roundedTickUnits *= 10;
                stepsDown++;
            }

            //go up in scale if greater than 10
            while (roundedTickUnits > 10)
            {
                roundedTickUnits = roundedTickUnits / 10;
                stepsUp++;
            }
            
            double closestDifference = Math.Abs(1 - roundedTickUnits);
            double newValue = 1;
            foreach (var Step in tickSteps)
            {
                double value = (double)Step;

                double difference = Math.Abs(value - roundedTickUnits);
                if (difference < closestDifference)
                {
                    closestDifference = difference;
                    newValue = value;
                }
            }

            return (newValue * Math.Pow(10, stepsUp)) / Math.Pow(10, stepsDown);
        }

        #endregion
    }
}
