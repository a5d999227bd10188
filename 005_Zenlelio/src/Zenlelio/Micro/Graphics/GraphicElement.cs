using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.Micro.Localization;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Base of every overlay shape (rectangle, line, polygon, text...). It holds what all shapes
    /// share - identity, class and group, line, fill and text format, rotation, texts and handles -
    /// and leaves the geometry to the derived shape through the protected *Core methods: each public
    /// operation (render, transform, persist, hit test...) calls its Core counterpart.
    /// </summary>
    public abstract partial class GraphicElement : INotifyPropertyChanged, IXPersistable, ICloneable
    {
        /// <summary>
        /// Where a handle sits on its shape; it decides the handle's look.
        /// </summary>
        public enum GeometryOrientation
        {
            TopLeft,
            Top,
            TopRight,
            Left,
            Center,
            Right,
            BottomLeft,
            Bottom,
            BottomRight,
            Point
        }

        /// <summary>
        /// The owner contexts of the handles of rectangles, of the end points of a line and of a
        /// reference point. 0 is the handle that moves the whole element, 1 and 2 the start and
        /// end point of a line, as <see cref="LineGraphics"/> numbers them.
        /// </summary>
        public enum HandleContext
        {
            Rectangle = 0,
            P1 = 1,
            P2 = 2,
            RectTopLeft = 3,
            RectTop,
            RectTopRight,
            RectLeft,
            RectMiddle,
            RectRight,
            RectBottomLeft,
            RectBottom,
            RectBottomRight,
            RectRotater,
            ReferenceCenter,
            // Names that callers of another version use
            HandleDrawing = 14,
            Move,
            Internal,
            Polyline,
        }

        /// <summary>
        /// The handles of a line as <see cref="LineGraphics"/> numbers them (the entries of its
        /// visible handles), and the handles of an element that is built of lines.
        /// </summary>
        public enum ElementLinePlace
        {
            /// <summary>The handle in the middle of a line, that moves it.</summary>
            Middle = 0,
            /// <summary>The start point of a line.</summary>
            Begin = 1,
            /// <summary>The end point of a line.</summary>
            End = 2,
            /// <summary>The handle of the whole element.</summary>
            FullElement = 3,
            /// <summary>The rotation handle of the element.</summary>
            EndPoint = 4
        }

        /// <summary>
        /// The handles of the lines of a caliper: LineStart is the middle handle that moves a
        /// line (and the lines of a caliper all together), LineEnd the start point of the line
        /// that sits on the base line.
        /// </summary>
        public enum MetadataHandleTypes
        {
            LineStart = 0,
            LineEnd = 1
        }

        /// <summary>
        /// The handles of a scale bar: its middle (moves it) and its two ends.
        /// </summary>
        public enum GeometryPoint
        {
            Center = 0,
            StartLeft = 1,
            EndRight = 2
        }

        /// <summary>
        /// The owner contexts of a polygon's handles that are not numbered: its outline (moves it;
        /// not drawn as a handle) and its rotation handle. The resize handles are 1 to 8 and the
        /// point handles count from 10.
        /// </summary>
        public enum HandleOwnerContext
        {
            GraphicsPoint = 0,
            RotateRectangle = 9
        }

        /// <summary>
        /// The default edge length of a handle in view pixels.
        /// </summary>
        public const double DefaultHandleSize = 8.0;

        /// <summary>
        /// The format properties that <see cref="ResyncProperty"/> hands on to the parts of an element.
        /// </summary>
        private static readonly string[] FormatPropertyNames =
        {
            nameof(Stroke), nameof(StrokeThickness), nameof(StrokeZoomWithImage), nameof(Fill), nameof(FillStyle),
            nameof(Opacity), nameof(LineDrawStyle), nameof(Foreground), nameof(FontSize), nameof(FontFamily),
            nameof(FontStyle), nameof(FontWeight), nameof(FontStretch), nameof(IsFontUnderline),
            nameof(IsFontStrikethrough), nameof(IsFontUppercase), nameof(HairlineThickness), nameof(HandleSize),
            nameof(Visibility), nameof(HandleVisibility)
        };

        private string category;
        private GraphicElementMetadata metadata = GraphicElementMetadata.Default;
        private GraphicElementTextCollection textCollection;
        private string name;
        private string uniqueName = Guid.NewGuid().ToString();
        private int id;
        private int displayId;
        private int classId;
        private int groupId = -1;
        private bool isProtected;
        private bool isSelected;
        private bool isMeasurementVisible;
        private bool isAnnotationVisible;
        private bool isDisplayIdVisible;
        private bool isDrawingFinished;
        private bool isRotationEnable = true;
        private bool isMovingEnabled = true;
        private bool canMeasureEnable = true;
        private bool strokeZoomWithImage;
        private bool doesModificationAffectDocumentSaving = true;
        private bool isEditPointsMode;
        private int modificationId;
        private double rotation;
        private double handleSize = DefaultHandleSize;
        private double strokeThickness = 1.0;
        private double opacity = 1.0;
        private double fontSize = 12.0;
        private Brush stroke = Brushes.Red;
        private Brush fill = Brushes.Transparent;
        private Brush foreground = Brushes.Red;
        private FillStyle fillStyle = FillStyle.None;
        private LineDrawStyle lineDrawStyle = LineDrawStyle.Solid;
        private LineEndingsStyle lineBeginStyle = LineEndingsStyle.Flat;
        private LineEndingsStyle lineEndStyle = LineEndingsStyle.Flat;
        private FontFamily fontFamily = new FontFamily("Segoe UI");
        private FontStyle fontStyle = FontStyles.Normal;
        private FontWeight fontWeight = FontWeights.Normal;
        private FontStretch fontStretch = FontStretches.Normal;
        private bool isFontUnderline;
        private bool isFontStrikethrough;
        private bool isFontUppercase;
        private HorizontalAlignment horizontalAlignment = HorizontalAlignment.Left;
        private VerticalAlignment verticalAlignment = VerticalAlignment.Top;
        private Visibility visibility = Visibility.Visible;
        private Visibility handleVisibility = Visibility.Visible;
        private string dataSource;
        private string dataSourceText;
        private string dataSourceFormat;
        private string measurementText = string.Empty;
        private bool use;
        private HandleCollection handles;
        private double hairlineThickness = 1.0;
        private double markerSize = 10.0;
        private MarkerStyle markerStyle = MarkerStyle.Cross;
        private ReadingDirection readingDirection;

        /// <summary>
        /// Initializes a new instance with its category (the type key of the shape).
        /// </summary>
        /// <param name="category">The category, e.g. "RectangleGraphics".</param>
        protected GraphicElement(string category)
        {
            this.category = category;
            this.name = category;
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #region Identity

        /// <summary>
        /// Gets the category (the type key of the shape).
        /// </summary>
        public string Category
        {
            get => category;
            protected set => category = value;
        }

        /// <summary>
        /// Gets the localized name of the category.
        /// </summary>
        public string LocalizedCategory => StringPool.GetString("GraphicElement_" + category, category);

        /// <summary>
        /// Gets the localized name of the shape.
        /// </summary>
        public virtual string LocalizedName => CreateLocalizedName();

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name
        {
            get => name;
            set => SetField(ref name, value, nameof(Name));
        }

        /// <summary>
        /// Gets or sets the unique name that identifies the element across sessions.
        /// </summary>
        public string UniqueName
        {
            get => uniqueName;
            set => SetField(ref uniqueName, value, nameof(UniqueName));
        }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        public int Id
        {
            get => id;
            set => SetField(ref id, value, nameof(Id));
        }

        /// <summary>
        /// Gets or sets the number shown for the element.
        /// </summary>
        public int DisplayId
        {
            get => displayId;
            set => SetField(ref displayId, value, nameof(DisplayId));
        }

        /// <summary>
        /// Gets or sets the region class the element belongs to.
        /// </summary>
        public int ClassId
        {
            get => classId;
            set => SetField(ref classId, value, nameof(ClassId));
        }

        /// <summary>
        /// Gets or sets the group the element belongs to (negative: none).
        /// </summary>
        public int GroupId
        {
            get => groupId;
            set => SetField(ref groupId, value, nameof(GroupId));
        }

        /// <summary>
        /// Gets or sets whether the element is in use (e.g. counted in measurements).
        /// </summary>
        public bool Use
        {
            get => use;
            set => SetField(ref use, value, nameof(Use));
        }

        /// <summary>
        /// Gets the feature metadata (which format properties the shape has).
        /// </summary>
        public GraphicElementMetadata Metadata => metadata;

        /// <summary>
        /// Gets the name of the icon of the shape.
        /// </summary>
        public string IconName => GetIconNameCore();

        #endregion

        #region State

        /// <summary>
        /// Gets or sets whether the element is protected against editing.
        /// </summary>
        public bool IsProtected
        {
            get => isProtected;
            set => SetField(ref isProtected, value, nameof(IsProtected));
        }

        /// <summary>
        /// Gets or sets whether the element is selected.
        /// </summary>
        public bool IsSelected
        {
            get => isSelected;
            set => SetField(ref isSelected, value, nameof(IsSelected));
        }

        /// <summary>
        /// Gets or sets whether drawing the element has been finished.
        /// </summary>
        public bool IsDrawingFinished
        {
            get => isDrawingFinished;
            set => SetField(ref isDrawingFinished, value, nameof(IsDrawingFinished));
        }

        /// <summary>
        /// Gets or sets whether the element can be rotated.
        /// </summary>
        public bool IsRotationEnable
        {
            get => isRotationEnable;
            set => SetField(ref isRotationEnable, value, nameof(IsRotationEnable));
        }

        /// <summary>
        /// Gets or sets whether the element can be moved.
        /// </summary>
        public bool IsMovingEnabled
        {
            get => isMovingEnabled;
            set => SetField(ref isMovingEnabled, value, nameof(IsMovingEnabled));
        }

        /// <summary>
        /// Gets or sets whether the element can be measured.
        /// </summary>
        public bool CanMeasureEnable
        {
            get => canMeasureEnable;
            set => SetField(ref canMeasureEnable, value, nameof(CanMeasureEnable));
        }

        /// <summary>
        /// Gets or sets whether a change of the element marks its document as modified.
        /// </summary>
        public bool DoesModificationAffectDocumentSaving
        {
            get => doesModificationAffectDocumentSaving;
            set => doesModificationAffectDocumentSaving = value;
        }

        /// <summary>
        /// Gets the number of changes made to the element (raised as "ModificationId").
        /// </summary>
        public int ModificationId => modificationId;

        /// <summary>
        /// Gets or sets the visibility.
        /// </summary>
        public Visibility Visibility
        {
            get => visibility;
            set => SetVisualField(ref visibility, value, nameof(Visibility));
        }

        /// <summary>
        /// Gets or sets the visibility of the handles.
        /// </summary>
        public Visibility HandleVisibility
        {
            get => handleVisibility;
            set => SetVisualField(ref handleVisibility, value, nameof(HandleVisibility));
        }

        /// <summary>
        /// Gets or sets the edge length of the handles in view pixels.
        /// </summary>
        public double HandleSize
        {
            get => handleSize;
            set
            {
                if (handleSize != value)
                {
                    handleSize = value;
                    AdjustHandleSizeCore(value / DefaultHandleSize);
                    OnVisualPropertyChanged(nameof(HandleSize));
                }
            }
        }

        /// <summary>
        /// Gets whether the element is edited by touch.
        /// </summary>
        public bool IsTouchGUI { get; set; }

        /// <summary>
        /// Gets or sets the context of the handle last hit.
        /// </summary>
        public object HitHandleContext { get; set; }

        /// <summary>
        /// Gets the rectangle the element must not be moved out of (empty: none).
        /// </summary>
        public Rect Barrier { get; set; } = Rect.Empty;

        /// <summary>
        /// Gets or sets the size, in image pixels, of an element that is placed by a click
        /// instead of drawn.
        /// </summary>
        public Size DefaultSize { get; set; } = new Size(100, 100);

        #endregion

        #region Format

        /// <summary>
        /// Gets or sets the width, in view pixels, of the lines that are drawn one pixel wide
        /// whatever the zoom (handles, frames, lines of zero thickness).
        /// </summary>
        public double HairlineThickness
        {
            get => hairlineThickness;
            set => SetVisualField(ref hairlineThickness, value, nameof(HairlineThickness));
        }

        /// <summary>
        /// Gets or sets the size of a point marker in view pixels.
        /// </summary>
        public double MarkerSize
        {
            get => markerSize;
            set => SetVisualField(ref markerSize, value, nameof(MarkerSize));
        }

        /// <summary>
        /// Gets or sets the shape of a point marker.
        /// </summary>
        public MarkerStyle MarkerStyle
        {
            get => markerStyle;
            set => SetVisualField(ref markerStyle, value, nameof(MarkerStyle));
        }

        /// <summary>
        /// Gets or sets how a text along a line is turned: along the line (One), along the line
        /// but never upside down (Two), or not at all (None).
        /// </summary>
        public ReadingDirection ReadingDirection
        {
            get => readingDirection;
            set => SetVisualField(ref readingDirection, value, nameof(ReadingDirection));
        }

        /// <summary>
        /// Gets or sets the line brush.
        /// </summary>
        public Brush Stroke
        {
            get => stroke;
            set => SetVisualField(ref stroke, value, nameof(Stroke));
        }

        /// <summary>
        /// Gets or sets the line thickness in image pixels.
        /// </summary>
        public double StrokeThickness
        {
            get => strokeThickness;
            set => SetVisualField(ref strokeThickness, value, nameof(StrokeThickness));
        }

        /// <summary>
        /// Gets or sets whether the line thickness follows the zoom of the image.
        /// </summary>
        public bool StrokeZoomWithImage
        {
            get => strokeZoomWithImage;
            set => SetVisualField(ref strokeZoomWithImage, value, nameof(StrokeZoomWithImage));
        }

        /// <summary>
        /// Gets or sets the fill brush.
        /// </summary>
        public Brush Fill
        {
            get => fill;
            set => SetVisualField(ref fill, value, nameof(Fill));
        }

        /// <summary>
        /// Gets or sets the fill pattern.
        /// </summary>
        public FillStyle FillStyle
        {
            get => fillStyle;
            set => SetVisualField(ref fillStyle, value, nameof(FillStyle));
        }

        /// <summary>
        /// Gets or sets the opacity.
        /// </summary>
        public double Opacity
        {
            get => opacity;
            set => SetVisualField(ref opacity, value, nameof(Opacity));
        }

        /// <summary>
        /// Gets or sets the dash pattern of the line.
        /// </summary>
        public LineDrawStyle LineDrawStyle
        {
            get => lineDrawStyle;
            set => SetVisualField(ref lineDrawStyle, value, nameof(LineDrawStyle));
        }

        /// <summary>
        /// Gets or sets the ending at the start of the line.
        /// </summary>
        public LineEndingsStyle LineBeginStyle
        {
            get => lineBeginStyle;
            set => SetVisualField(ref lineBeginStyle, value, nameof(LineBeginStyle));
        }

        /// <summary>
        /// Gets or sets the ending at the end of the line.
        /// </summary>
        public LineEndingsStyle LineEndStyle
        {
            get => lineEndStyle;
            set => SetVisualField(ref lineEndStyle, value, nameof(LineEndStyle));
        }

        /// <summary>
        /// Gets or sets the text brush.
        /// </summary>
        public Brush Foreground
        {
            get => foreground;
            set => SetVisualField(ref foreground, value, nameof(Foreground));
        }

        /// <summary>
        /// Gets or sets the font size.
        /// </summary>
        public double FontSize
        {
            get => fontSize;
            set => SetVisualField(ref fontSize, value, nameof(FontSize));
        }

        /// <summary>
        /// Gets or sets the font family.
        /// </summary>
        public FontFamily FontFamily
        {
            get => fontFamily;
            set => SetVisualField(ref fontFamily, value, nameof(FontFamily));
        }

        /// <summary>
        /// Gets or sets the font style.
        /// </summary>
        public FontStyle FontStyle
        {
            get => fontStyle;
            set => SetVisualField(ref fontStyle, value, nameof(FontStyle));
        }

        /// <summary>
        /// Gets or sets the font weight.
        /// </summary>
        public FontWeight FontWeight
        {
            get => fontWeight;
            set => SetVisualField(ref fontWeight, value, nameof(FontWeight));
        }

        /// <summary>
        /// Gets or sets the font stretch.
        /// </summary>
        public FontStretch FontStretch
        {
            get => fontStretch;
            set => SetVisualField(ref fontStretch, value, nameof(FontStretch));
        }

        /// <summary>
        /// Gets or sets whether texts are underlined.
        /// </summary>
        public bool IsFontUnderline
        {
            get => isFontUnderline;
            set => SetVisualField(ref isFontUnderline, value, nameof(IsFontUnderline));
        }

        /// <summary>
        /// Gets or sets whether texts are struck through.
        /// </summary>
        public bool IsFontStrikethrough
        {
            get => isFontStrikethrough;
            set => SetVisualField(ref isFontStrikethrough, value, nameof(IsFontStrikethrough));
        }

        /// <summary>
        /// Gets or sets whether texts are shown in upper case.
        /// </summary>
        public bool IsFontUppercase
        {
            get => isFontUppercase;
            set => SetVisualField(ref isFontUppercase, value, nameof(IsFontUppercase));
        }

        /// <summary>
        /// Gets or sets the horizontal alignment of texts.
        /// </summary>
        public HorizontalAlignment HorizontalAlignment
        {
            get => horizontalAlignment;
            set => SetVisualField(ref horizontalAlignment, value, nameof(HorizontalAlignment));
        }

        /// <summary>
        /// Gets or sets the vertical alignment of texts.
        /// </summary>
        public VerticalAlignment VerticalAlignment
        {
            get => verticalAlignment;
            set => SetVisualField(ref verticalAlignment, value, nameof(VerticalAlignment));
        }

        #endregion

        #region Texts

        /// <summary>
        /// Gets or sets whether the texts are saved with the element (else they are built anew).
        /// </summary>
        public bool IsTextSaved { get; set; } = true;

        /// <summary>
        /// Gets or sets the texts attached to the element.
        /// </summary>
        public GraphicElementTextCollection TextCollection
        {
            get => textCollection ??= new GraphicElementTextCollection(this);
            set
            {
                textCollection = value;
                OnVisualPropertyChanged(nameof(TextCollection));
            }
        }

        /// <summary>
        /// Gets or sets whether the measurement text is shown.
        /// </summary>
        public bool IsMeasurementVisible
        {
            get => isMeasurementVisible;
            set
            {
                if (isMeasurementVisible != value)
                {
                    isMeasurementVisible = value;
                    EnableMeasurementTextCore(value);
                    OnVisualPropertyChanged(nameof(IsMeasurementVisible));
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the annotation text is shown.
        /// </summary>
        public bool IsAnnotationVisible
        {
            get => isAnnotationVisible;
            set
            {
                if (isAnnotationVisible != value)
                {
                    isAnnotationVisible = value;
                    EnableAnnotationText(value);
                    OnVisualPropertyChanged(nameof(IsAnnotationVisible));
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the display id is shown.
        /// </summary>
        public bool IsDisplayIdVisible
        {
            get => isDisplayIdVisible;
            set
            {
                if (isDisplayIdVisible != value)
                {
                    isDisplayIdVisible = value;
                    EnableIdTextCore(value);
                    OnVisualPropertyChanged(nameof(IsDisplayIdVisible));
                }
            }
        }

        /// <summary>
        /// Gets or sets the measurement text.
        /// </summary>
        public string MeasurementText
        {
            get => measurementText;
            set
            {
                if (measurementText != value)
                {
                    measurementText = value;
                    SetMeasurementTextCore();
                    OnVisualPropertyChanged(nameof(MeasurementText));
                }
            }
        }

        /// <summary>
        /// Gets or sets the metadata path whose value the element shows.
        /// </summary>
        public string DataSource
        {
            get => dataSource;
            set => SetVisualField(ref dataSource, value, nameof(DataSource));
        }

        /// <summary>
        /// Gets or sets the text of the data source value.
        /// </summary>
        public string DataSourceText
        {
            get => dataSourceText;
            set => SetVisualField(ref dataSourceText, value, nameof(DataSourceText));
        }

        /// <summary>
        /// Gets or sets the format of the data source value.
        /// </summary>
        public string DataSourceFormat
        {
            get => dataSourceFormat;
            set => SetVisualField(ref dataSourceFormat, value, nameof(DataSourceFormat));
        }

        #endregion

        #region Geometry

        /// <summary>
        /// Gets or sets the rotation around the center in degrees.
        /// </summary>
        public double Rotation
        {
            get => rotation;
            set
            {
                if (rotation != value)
                {
                    rotation = value;
                    OnPropertyChanged("Geometry");
                    OnVisualPropertyChanged(nameof(Rotation));
                }
            }
        }

        /// <summary>
        /// Gets the unrotated bounds.
        /// </summary>
        public Rect Bounds => GetBoundsCore();

        /// <summary>
        /// Gets the horizontal center of the bounds.
        /// </summary>
        public double CenterX
        {
            get => GetBoundsCenterXCore();
            set => MoveElementToNewCenter(value, CenterY);
        }

        /// <summary>
        /// Gets the vertical center of the bounds.
        /// </summary>
        public double CenterY
        {
            get => GetBoundsCenterYCore();
            set => MoveElementToNewCenter(CenterX, value);
        }

        /// <summary>
        /// Gets the width of the bounds.
        /// </summary>
        public double Width => GetBoundsWidthCore();

        /// <summary>
        /// Gets the height of the bounds.
        /// </summary>
        public double Height => GetBoundsHeightCore();

        /// <summary>
        /// Gets the geometry of the shape (unrotated).
        /// </summary>
        public Geometry GetGeometry() => GetGeometryCore();

        /// <summary>
        /// Gets the points that describe the shape.
        /// </summary>
        public IList<Point> GetPoints() => GetPointsCore();

        /// <summary>
        /// Gets the rotation of the element around its center.
        /// </summary>
        public RotateTransform GetRotateTransform() => new RotateTransform(rotation, CenterX, CenterY);

        /// <summary>
        /// Initializes the shape at the point where drawing starts.
        /// </summary>
        public void Init(Point startPoint) => InitCore(startPoint);

        /// <summary>
        /// Applies a transformation to the shape.
        /// </summary>
        public void Transform(Transform transform)
        {
            TransformCore(transform);
            SetModified();
        }

        /// <summary>
        /// Sets the handles back to their default size (<paramref name="handleSizeReset"/>) or
        /// rebuilds them at their size.
        /// </summary>
        public void UpdateHandleSize(bool handleSizeReset) => UpdateHandleSizeCore(handleSizeReset);

        /// <summary>
        /// Scales the element to an image scaled by <paramref name="scale"/>.
        /// </summary>
        public virtual void ScaleImageTransform(double scale)
        {
            StrokeThickness *= scale;
            FontSize *= scale;
        }

        /// <summary>
        /// Moves the element by the given distances.
        /// </summary>
        public void MoveElement(double deltaX, double deltaY)
        {
            Transform(new TranslateTransform(deltaX, deltaY));
        }

        /// <summary>
        /// Moves the element so that its bounds are centered on the point.
        /// </summary>
        public void MoveElementToNewCenter(double centerX, double centerY)
        {
            Transform(new TranslateTransform(centerX - CenterX, centerY - CenterY));
        }

        /// <summary>
        /// Gives the element new center and size.
        /// </summary>
        public void AdjustElementSizeAndCenter(double centerX, double centerY, double width, double height)
        {
            AdjustElementSizeAndCenterCore(centerX, centerY, width, height);
            SetModified();
        }

        /// <summary>
        /// Fits the element into new bounds.
        /// </summary>
        public void AdjustElementToNewBounds(Rect bounds)
        {
            AdjustElementSizeAndCenter(bounds.Left + bounds.Width / 2, bounds.Top + bounds.Height / 2, bounds.Width, bounds.Height);
        }

        /// <summary>
        /// Fits the element into the bounds with the given left, top, width and height.
        /// </summary>
        public void AdjustElementToNewBounds(double left, double top, double width, double height)
        {
            AdjustElementSizeAndCenter(left + width / 2, top + height / 2, width, height);
        }

        /// <summary>
        /// Tells whether the shape intersects the rectangle.
        /// </summary>
        public bool IntersectsRect(Rect rect) => IntersectsRectCore(rect);

        /// <summary>
        /// Tells whether the shape supports editing its points.
        /// </summary>
        public bool SupportEditPointsMode() => SupportEditPointsModeCore();

        /// <summary>
        /// Switches the editing of points on or off.
        /// </summary>
        public void SetEditPointsMode(bool isEditPointsMode)
        {
            this.isEditPointsMode = isEditPointsMode;
            SetEditPointsModeCore(isEditPointsMode);
        }

        /// <summary>
        /// Gets whether the points are edited.
        /// </summary>
        public bool IsEditPointsMode => isEditPointsMode;

        #endregion

        #region Rendering and handles

        /// <summary>
        /// Renders the shape, rotated around its center, unless it is hidden.
        /// </summary>
        public void Render(DrawingContext drawingContext, RenderContext renderContext)
        {
            if (drawingContext == null || visibility != Visibility.Visible)
            {
                return;
            }

            bool rotated = rotation != 0;
            if (rotated)
            {
                drawingContext.PushTransform(GetRotateTransform());
            }

            if (opacity < 1.0)
            {
                drawingContext.PushOpacity(opacity);
            }

            RenderCore(drawingContext, renderContext);
            if (renderContext != null)
            {
                lastRenderScale = renderContext.Scale;
            }

            if (opacity < 1.0)
            {
                drawingContext.Pop();
            }

            if (rotated)
            {
                drawingContext.Pop();
            }

            if (textCollection != null)
            {
                foreach (GraphicElementText text in textCollection)
                {
                    text.Render(drawingContext, renderContext);
                }
            }
        }

        /// <summary>
        /// Renders the handles of the selected shape.
        /// </summary>
        public void RenderAdornerLayer(DrawingContext drawingContext, RenderContext renderContext)
        {
            if (drawingContext == null || visibility != Visibility.Visible || handleVisibility != Visibility.Visible)
            {
                return;
            }

            UpdateHandles(renderContext);
            RenderAdornerLayerCore(drawingContext, renderContext);
        }

        /// <summary>
        /// Updates the handles to the scale of the view.
        /// </summary>
        public void UpdateHandles(RenderContext renderContext)
        {
            if (renderContext != null && renderContext.Scale > 0)
            {
                handleSize = DefaultHandleSize / renderContext.Scale;
            }

            handles = null;
            UpdateHandlesCore(renderContext);
        }

        /// <summary>
        /// Gets the handles, rotated with the shape.
        /// </summary>
        public HandleCollection GetHandles()
        {
            if (handles == null)
            {
                handles = GetHandlesCore() ?? new HandleCollection();
                if (rotation != 0)
                {
                    RotateTransform rotate = GetRotateTransform();
                    foreach (Handle handle in handles)
                    {
                        handle.Transform = rotate;
                    }
                }
            }

            return handles;
        }

        /// <summary>
        /// Gets the handles built anew, not turned by the rotation of the element: an element
        /// that holds this one as a part adds them to its own handles and turns them itself.
        /// </summary>
        public HandleCollection GetFreeHandles() => GetHandlesCore() ?? new HandleCollection();

        /// <summary>
        /// Finds the first handle whose geometry contains the point.
        /// </summary>
        /// <returns>The handle, or null.</returns>
        public static Handle HitTest(HandleCollection handles, Point point)
        {
            if (handles == null)
            {
                return null;
            }

            foreach (Handle handle in handles)
            {
                Geometry geometry = handle.Geometry;
                if (geometry == null)
                {
                    continue;
                }

                Point p = point;
                if (handle.Transform != null && handle.Transform.Inverse != null)
                {
                    p = handle.Transform.Inverse.Transform(point);
                }

                if (geometry.FillContains(p))
                {
                    return handle;
                }
            }

            return null;
        }

        /// <summary>
        /// Tells whether the element must be rendered anew when the view scale changes.
        /// </summary>
        public bool QueryNewRenderOnScaleChange(double oldScale, double newScale, bool isControlSelected)
            => QueryNewRenderOnScaleChangeCore(oldScale, newScale, isControlSelected);

        /// <summary>
        /// Tells whether the element must be rendered anew when the viewport changes.
        /// </summary>
        public bool QueryNewRenderOnViewportChange(Rect oldViewport, Rect newViewport)
            => QueryNewRenderOnViewportChangeCore(oldViewport, newViewport);

        #endregion

        #region Copying

        /// <summary>
        /// Creates a new, empty element of the same type.
        /// </summary>
        public GraphicElement CreateInstance() => (GraphicElement)Activator.CreateInstance(GetType());

        /// <summary>
        /// Creates a copy of the element with a new unique name.
        /// </summary>
        public virtual GraphicElement Clone()
        {
            GraphicElement clone = CreateInstance();
            clone.CopyAllPropertiesFrom(this);
            clone.CloneCore(this);
            clone.lastRenderScale = lastRenderScale;
            clone.UniqueName = Guid.NewGuid().ToString();
            return clone;
        }

        object ICloneable.Clone() => Clone();

        /// <summary>
        /// Copies the geometry of another element of the same kind.
        /// </summary>
        public void CopyGeometryFrom(GraphicElement source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            CopyGeometryFromCore(source);
            OnPropertyChanged("Geometry");
        }

        /// <summary>
        /// Gives a part of this element (a line of a caliper...) the new value of a format
        /// property of this element; other properties are left alone.
        /// </summary>
        /// <param name="propertyName">The name of the property that changed.</param>
        /// <param name="target">The part.</param>
        public void ResyncProperty(string propertyName, GraphicElement target)
        {
            if (target == null || target == this || string.IsNullOrEmpty(propertyName) || Array.IndexOf(FormatPropertyNames, propertyName) < 0)
            {
                return;
            }

            System.Reflection.PropertyInfo property = typeof(GraphicElement).GetProperty(propertyName);
            property.SetValue(target, property.GetValue(this, null), null);
        }

        /// <summary>
        /// Copies geometry, format, identity and texts of another element.
        /// </summary>
        public void CopyAllPropertiesFrom(GraphicElement source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            CopyRenderPropertiesFrom(source);
            CopyGeometryFromCore(source);
            name = source.name;
            id = source.id;
            displayId = source.displayId;
            classId = source.classId;
            groupId = source.groupId;
            rotation = source.rotation;
            isProtected = source.isProtected;
            isDrawingFinished = source.isDrawingFinished;
            canMeasureEnable = source.canMeasureEnable;
            dataSource = source.dataSource;
            dataSourceText = source.dataSourceText;
            dataSourceFormat = source.dataSourceFormat;
            measurementText = source.measurementText;
            isMeasurementVisible = source.isMeasurementVisible;
            isAnnotationVisible = source.isAnnotationVisible;
            isDisplayIdVisible = source.isDisplayIdVisible;
            TextCollection.Clear();
            foreach (GraphicElementText text in source.TextCollection)
            {
                TextCollection.Add(text.Clone(this));
            }

            CopyAllPropertiesFromCore(source);
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Copies the format (line, fill, font) of another element.
        /// </summary>
        public void CopyRenderPropertiesFrom(GraphicElement reference)
        {
            if (reference == null)
            {
                throw new ArgumentNullException(nameof(reference));
            }

            stroke = reference.stroke;
            strokeThickness = reference.strokeThickness;
            strokeZoomWithImage = reference.strokeZoomWithImage;
            fill = reference.fill;
            fillStyle = reference.fillStyle;
            opacity = reference.opacity;
            lineDrawStyle = reference.lineDrawStyle;
            lineBeginStyle = reference.lineBeginStyle;
            lineEndStyle = reference.lineEndStyle;
            foreground = reference.foreground;
            fontSize = reference.fontSize;
            fontFamily = reference.fontFamily;
            fontStyle = reference.fontStyle;
            fontWeight = reference.fontWeight;
            fontStretch = reference.fontStretch;
            isFontUnderline = reference.isFontUnderline;
            isFontStrikethrough = reference.isFontStrikethrough;
            isFontUppercase = reference.isFontUppercase;
            horizontalAlignment = reference.horizontalAlignment;
            verticalAlignment = reference.verticalAlignment;
            CopyRenderPropertiesFromCore(reference);
            OnVisualPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Releases what the element holds; the base holds nothing.
        /// </summary>
        public virtual void Uninitialize()
        {
        }

        #endregion

        #region Texts

        /// <summary>
        /// Shows or hides the annotation text.
        /// </summary>
        public void EnableAnnotationText(bool enable) => EnableAnnotationTextCore(enable);

        /// <summary>
        /// Shows or hides the custom text and returns it.
        /// </summary>
        public GraphicElementText EnableAndReturnCustomText(bool enable) => EnableAndReturnCustomTextCore(enable);

        /// <summary>
        /// Shows or hides the measurement text.
        /// </summary>
        public void EnableMeasurementText(bool enable) => IsMeasurementVisible = enable;

        /// <summary>
        /// Passes the measurement text on to the texts.
        /// </summary>
        public void SetMeasurementText() => SetMeasurementTextCore();

        /// <summary>
        /// Sets the measurement text without raising a change.
        /// </summary>
        public void SetMeasurementTextWithoutNotification(string text)
        {
            measurementText = text;
            SetMeasurementTextWithoutNotificationCore(text);
        }

        #endregion

        #region Change notification

        /// <summary>
        /// Counts a change of the element and raises "ModificationId".
        /// </summary>
        public void SetModified()
        {
            handles = null;
            modificationId++;
            OnPropertyChanged(nameof(ModificationId));
        }

        /// <summary>
        /// Raises <see cref="PropertyChanged"/> for the given property.
        /// </summary>
        public void NotifyPropertyChanged(string propertyName) => OnPropertyChanged(propertyName);

        /// <summary>
        /// Raises <see cref="PropertyChanged"/> for the given property.
        /// </summary>
        public void RaisePropertyChanged(string propertyName) => OnPropertyChanged(propertyName);

        /// <summary>
        /// Raises <see cref="PropertyChanged"/> for the given property.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises <see cref="PropertyChanged"/>.
        /// </summary>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Raises <see cref="PropertyChanged"/> for a property of this element that changes its look.
        /// </summary>
        protected void OnThisPropertyChanged(string propertyName) => OnVisualPropertyChanged(propertyName);

        /// <summary>
        /// Raises <see cref="PropertyChanged"/> for a property that changes the look, and counts
        /// the change.
        /// </summary>
        protected void OnVisualPropertyChanged(string propertyName)
        {
            OnPropertyChanged(propertyName);
            SetModified();
        }

        /// <summary>
        /// Sets the feature metadata of the shape.
        /// </summary>
        protected void SetMetadata(GraphicElementMetadata metadata)
        {
            this.metadata = metadata ?? GraphicElementMetadata.Default;
        }

        /// <summary>
        /// Creates the localized name of the element: its localized category and display id.
        /// </summary>
        protected virtual string CreateLocalizedName()
        {
            return string.Format(CultureInfo.CurrentCulture, "{0} {1}", LocalizedCategory, displayId);
        }

        private void SetField<T>(ref T field, T value, string propertyName)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                OnPropertyChanged(propertyName);
            }
        }

        private void SetVisualField<T>(ref T field, T value, string propertyName)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                OnVisualPropertyChanged(propertyName);
            }
        }

        #endregion

        #region Pens, brushes and handle helpers

        /// <summary>
        /// Gets the pen of the line at the scale of the view.
        /// </summary>
        protected Pen GetLinePen(RenderContext renderContext)
        {
            double thickness = strokeThickness;
            if (!strokeZoomWithImage && renderContext != null && renderContext.Scale > 0)
            {
                thickness /= renderContext.Scale;
            }

            if (renderContext != null && renderContext.MinStrokeThickness > 0)
            {
                thickness = Math.Max(thickness, renderContext.MinStrokeThickness);
            }

            var pen = new Pen(stroke, thickness) { DashStyle = SharedResources.GetDashStyle(lineDrawStyle) };
            if (lineDrawStyle == LineDrawStyle.None)
            {
                pen.Brush = Brushes.Transparent;
            }

            pen.Freeze();
            return pen;
        }

        /// <summary>
        /// Gets the pen of the line with the given thickness in image pixels.
        /// </summary>
        protected Pen GetLinePen(double thickness)
        {
            var pen = new Pen(stroke, thickness) { DashStyle = SharedResources.GetDashStyle(lineDrawStyle) };
            if (lineDrawStyle == LineDrawStyle.None)
            {
                pen.Brush = Brushes.Transparent;
            }

            pen.Freeze();
            return pen;
        }

        /// <summary>
        /// Gets a dashed pen of the line whose dashes run along the outline (a marked region).
        /// </summary>
        protected Pen GetAnimatedPen(RenderContext renderContext)
        {
            double thickness = HairlineThickness;
            if (renderContext != null && renderContext.Scale > 0)
            {
                thickness /= renderContext.Scale;
            }

            var dashStyle = new DashStyle(new[] { 4.0, 4.0 }, 0);
            dashStyle.BeginAnimation(DashStyle.OffsetProperty,
                new System.Windows.Media.Animation.DoubleAnimation(0, 8, TimeSpan.FromSeconds(1)) { RepeatBehavior = System.Windows.Media.Animation.RepeatBehavior.Forever });
            return new Pen(stroke, thickness) { DashStyle = dashStyle };
        }

        /// <summary>
        /// Creates the geometry of a line ending (arrow, bar, dot) whose tip sits at a point.
        /// </summary>
        /// <param name="point">The end of the line.</param>
        /// <param name="angle">The direction, in radians, from the end into the line.</param>
        /// <param name="style">The line ending.</param>
        /// <param name="biasedPoint">Gets the point the line must now end at, so that it does not
        /// reach through a closed arrow.</param>
        /// <param name="scale">The scale of the view.</param>
        /// <returns>The geometry; null for a flat ending (then <paramref name="biasedPoint"/> stays).</returns>
        protected Geometry CreateLineEndingGeometry(Point point, double angle, LineEndingsStyle style, ref Point biasedPoint, double scale)
        {
            return CreateLineEndingGeometry(point, strokeThickness, angle, style, ref biasedPoint, strokeZoomWithImage ? 1.0 : scale);
        }

        /// <summary>
        /// Creates the geometry of a line ending for a line of the given thickness in view pixels.
        /// </summary>
        protected Geometry CreateLineEndingGeometry(Point point, double lineThickness, double angle, LineEndingsStyle style, ref Point biasedPoint, double scale)
        {
            if (style == LineEndingsStyle.Flat)
            {
                return null;
            }

            double length = Math.Max(8.0, 4.0 * lineThickness) / (scale > 0 ? scale : 1.0);
            double width = length / 2;
            var along = new Vector(Math.Cos(angle), Math.Sin(angle));
            var across = new Vector(-along.Y, along.X);
            Geometry geometry;
            biasedPoint = point;
            switch (style)
            {
                case LineEndingsStyle.OpenArrow:
                case LineEndingsStyle.Arrow:
                    geometry = CreatePolyline(false, point + length * along + width * across, point, point + length * along - width * across);
                    break;
                case LineEndingsStyle.ClosedArrow:
                    geometry = CreatePolyline(true, point + length * along + width * across, point, point + length * along - width * across);
                    biasedPoint = point + length * along;
                    break;
                case LineEndingsStyle.OpenReverseArrow:
                    geometry = CreatePolyline(false, point + width * across, point + length * along, point - width * across);
                    break;
                case LineEndingsStyle.SmallBar:
                    geometry = new LineGeometry(point - width * across, point + width * across);
                    break;
                case LineEndingsStyle.LargeBar:
                    geometry = new LineGeometry(point - length * across, point + length * across);
                    break;
                default:
                    geometry = new EllipseGeometry(point, width / 2, width / 2);
                    break;
            }

            geometry.Freeze();
            return geometry;
        }

        private static Geometry CreatePolyline(bool closed, Point start, params Point[] points)
        {
            var figure = new PathFigure(start, new PathSegment[] { new PolyLineSegment(points, true) }, closed) { IsFilled = closed };
            return new PathGeometry(new[] { figure });
        }

        /// <summary>
        /// Gets the fill brush for the fill pattern.
        /// </summary>
        protected Brush GetFillBrush()
        {
            switch (fillStyle)
            {
                case FillStyle.None:
                    return null;
                case FillStyle.Solid:
                    return fill;
                default:
                    return FillBrush.Create(fill, null, fillStyle);
            }
        }

        /// <summary>
        /// Gets the pen the handles are drawn with.
        /// </summary>
        protected Pen GetHandlePen(RenderContext renderContext)
        {
            double thickness = HairlineThickness;
            if (renderContext != null && renderContext.Scale > 0)
            {
                thickness /= renderContext.Scale;
            }

            var pen = new Pen(Brushes.Black, thickness);
            pen.Freeze();
            return pen;
        }

        /// <summary>
        /// Creates the geometry of a handle at a point.
        /// </summary>
        protected Geometry CreateHandleGeometry(Point point, GeometryOrientation orientation)
        {
            double size = handleSize;
            Geometry geometry = orientation == GeometryOrientation.Point
                ? new EllipseGeometry(point, size / 2, size / 2)
                : new RectangleGeometry(new Rect(point.X - size / 2, point.Y - size / 2, size, size));
            geometry.Freeze();
            return geometry;
        }

        /// <summary>
        /// Gets the handle that rotates the element, above its top center.
        /// </summary>
        protected Handle GetRotationHandle(object ownerContext)
        {
            Rect bounds = Bounds;
            var point = new Point(bounds.Left + bounds.Width / 2, bounds.Top - 3 * handleSize);
            return new Handle(this, ownerContext, CreateHandleGeometry(point, GeometryOrientation.Point), GetRotationHoverCursor());
        }

        /// <summary>
        /// Gets the cursor shown over the rotation handle.
        /// </summary>
        protected Cursor GetRotationHoverCursor() => Cursors.Hand;

        /// <summary>
        /// Gets the resize cursor that fits the rotation of the element: the cursor is turned by
        /// the rotation in steps of 45 degrees.
        /// </summary>
        protected Cursor GetRotatedCursor(Cursor cursor)
        {
            Cursor[] ring = { Cursors.SizeNS, Cursors.SizeNESW, Cursors.SizeWE, Cursors.SizeNWSE };
            int index = Array.IndexOf(ring, cursor);
            if (index < 0)
            {
                return cursor;
            }

            int steps = (int)Math.Round((((rotation % 180) + 180) % 180) / 45.0);
            return ring[(index + steps) % ring.Length];
        }

        #endregion

        #region Persistence

        /// <summary>
        /// Loads the element: its common properties, its texts and then its geometry.
        /// </summary>
        public void LoadFromXml(IXStorage st)
        {
            if (st == null)
            {
                throw new ArgumentNullException(nameof(st));
            }

            name = st.GetAttributeValue("Name", name);
            uniqueName = st.GetAttributeValue("UniqueName", uniqueName);
            id = st.GetAttributeValue("Id", id);
            displayId = st.GetAttributeValue("DisplayId", displayId);
            classId = st.GetAttributeValue("ClassId", classId);
            groupId = st.GetAttributeValue("GroupId", groupId);
            rotation = st.GetElementValue("Rotation", rotation);
            isProtected = st.GetElementValue("IsProtected", isProtected);
            isMeasurementVisible = st.GetElementValue("IsMeasurementVisible", isMeasurementVisible);
            isAnnotationVisible = st.GetElementValue("IsAnnotationVisible", isAnnotationVisible);
            isDisplayIdVisible = st.GetElementValue("IsDisplayIdVisible", isDisplayIdVisible);
            strokeThickness = st.GetElementValue("StrokeThickness", strokeThickness);
            strokeZoomWithImage = st.GetElementValue("StrokeZoomWithImage", strokeZoomWithImage);
            fontSize = st.GetElementValue("FontSize", fontSize);
            opacity = st.GetElementValue("Opacity", opacity);
            stroke = ParseBrush(st.GetElementValue("Stroke", null), stroke);
            fill = ParseBrush(st.GetElementValue("Fill", null), fill);
            foreground = ParseBrush(st.GetElementValue("Foreground", null), foreground);
            fillStyle = ParseEnum(st.GetElementValue("FillStyle", null), fillStyle);
            lineDrawStyle = ParseEnum(st.GetElementValue("LineDrawStyle", null), lineDrawStyle);
            lineBeginStyle = ParseEnum(st.GetElementValue("LineBeginStyle", null), lineBeginStyle);
            lineEndStyle = ParseEnum(st.GetElementValue("LineEndStyle", null), lineEndStyle);
            string family = st.GetElementValue("FontFamily", null);
            if (!string.IsNullOrEmpty(family))
            {
                fontFamily = new FontFamily(family);
            }

            dataSource = st.GetElementValue("DataSource", dataSource);
            dataSourceFormat = st.GetElementValue("DataSourceFormat", dataSourceFormat);

            IXStorage metadataStorage = st.GetElement("Metadata");
            if (metadataStorage != null)
            {
                metadata.LoadFromXml(metadataStorage);
            }

            IXStorage texts = st.GetElement("TextElements");
            if (texts != null)
            {
                TextCollection.LoadFromXml(texts);
            }

            LoadFromXmlCore(st);
            isDrawingFinished = true;
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Saves the element: its common properties, its texts and its geometry.
        /// </summary>
        public void SaveToXml(IXStorage st)
        {
            if (st == null)
            {
                throw new ArgumentNullException(nameof(st));
            }

            st.SetAttributeValue("Name", name ?? string.Empty);
            st.SetAttributeValue("UniqueName", uniqueName ?? string.Empty);
            st.SetAttributeValue("Id", id);
            st.SetAttributeValue("DisplayId", displayId);
            st.SetAttributeValue("ClassId", classId);
            st.SetAttributeValue("GroupId", groupId);
            st.AddElementValue("Rotation", rotation);
            st.AddElementValue("IsProtected", isProtected);
            st.AddElementValue("IsMeasurementVisible", isMeasurementVisible);
            st.AddElementValue("IsAnnotationVisible", isAnnotationVisible);
            st.AddElementValue("IsDisplayIdVisible", isDisplayIdVisible);
            st.AddElementValue("StrokeThickness", strokeThickness);
            st.AddElementValue("StrokeZoomWithImage", strokeZoomWithImage);
            st.AddElementValue("FontSize", fontSize);
            st.AddElementValue("Opacity", opacity);
            st.AddElementValue("Stroke", FormatBrush(stroke));
            st.AddElementValue("Fill", FormatBrush(fill));
            st.AddElementValue("Foreground", FormatBrush(foreground));
            st.AddElementValue("FillStyle", fillStyle.ToString());
            st.AddElementValue("LineDrawStyle", lineDrawStyle.ToString());
            st.AddElementValue("LineBeginStyle", lineBeginStyle.ToString());
            st.AddElementValue("LineEndStyle", lineEndStyle.ToString());
            st.AddElementValue("FontFamily", fontFamily?.Source);
            if (dataSource != null)
            {
                st.AddElementValue("DataSource", dataSource);
            }

            if (dataSourceFormat != null)
            {
                st.AddElementValue("DataSourceFormat", dataSourceFormat);
            }

            st.SaveAddElementData("Metadata", metadata);
            if (IsTextSaved && textCollection != null && textCollection.Count > 0)
            {
                st.SaveAddElementData("TextElements", textCollection);
            }

            SaveToXmlCore(st);
        }

        private static string FormatBrush(Brush brush)
        {
            return brush is SolidColorBrush solid ? solid.Color.ToString(CultureInfo.InvariantCulture) : null;
        }

        private static Brush ParseBrush(string text, Brush fallback)
        {
            if (string.IsNullOrEmpty(text))
            {
                return fallback;
            }

            try
            {
                var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(text));
                brush.Freeze();
                return brush;
            }
            catch (FormatException)
            {
                return fallback;
            }
        }

        private static T ParseEnum<T>(string text, T fallback) where T : struct
        {
            return !string.IsNullOrEmpty(text) && Enum.TryParse(text, out T value) ? value : fallback;
        }

        #endregion

        #region Core methods

        /// <summary>Renders the shape.</summary>
        protected abstract void RenderCore(DrawingContext drawingContext, RenderContext renderContext);

        /// <summary>Renders the handles of the shape.</summary>
        protected virtual void RenderAdornerLayerCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            if (drawingContext == null)
            {
                return;
            }

            Pen pen = GetHandlePen(renderContext);
            foreach (Handle handle in GetHandles())
            {
                if (handle.Geometry != null)
                {
                    drawingContext.DrawGeometry(SharedResources.HandleBrush, pen, handle.Geometry);
                }
            }
        }

        /// <summary>Updates the handles to the render context.</summary>
        protected virtual void UpdateHandlesCore(RenderContext renderContext)
        {
        }

        /// <summary>Changes the size of handles by the given factor.</summary>
        protected virtual void AdjustHandleSizeCore(double scale)
        {
        }

        /// <summary>Sets the handles back to their default size, or rebuilds them at their size.</summary>
        protected virtual void UpdateHandleSizeCore(bool handleSizeReset)
        {
            if (handleSizeReset)
            {
                HandleSize = DefaultHandleSize;
            }

            handles = null;
        }

        /// <summary>Gets the rotation of the dimension text in degrees.</summary>
        protected virtual double GetDimensionRotationCore() => rotation;

        /// <summary>Tells whether the name differs from the one the element was given.</summary>
        protected virtual bool IsNameModified() => !string.IsNullOrEmpty(name);

        /// <summary>Gets the points as they are drawn.</summary>
        protected virtual IList<Point> GetRenderPoints() => GetPointsCore();

        /// <summary>Gets the bounds of what is drawn in the render context.</summary>
        protected virtual Rect GetRenderBoundsCore(RenderContext renderContext) => Bounds;

        /// <summary>Gets the hairline pen that the bounds of the element are drawn with at the scale of the view.</summary>
        protected virtual Pen GetBoundsPenCore(double scale)
        {
            var pen = new Pen(Brushes.Black, scale > 0 ? HairlineThickness / scale : HairlineThickness);
            pen.Freeze();
            return pen;
        }

        /// <summary>Transforms the geometry relative to a reference line.</summary>
        protected virtual void TransformCore(Transform transform, LineGeometry referenceLine)
        {
            TransformCore(transform);
        }

        /// <summary>Gets the handles of the shape.</summary>
        protected virtual HandleCollection GetHandlesCore() => new HandleCollection();

        /// <summary>Gets the geometry of the shape.</summary>
        protected virtual Geometry GetGeometryCore() => null;

        /// <summary>Gets the points of the shape.</summary>
        protected virtual IList<Point> GetPointsCore()
        {
            Rect bounds = Bounds;
            return bounds.IsEmpty
                ? new List<Point>()
                : new List<Point> { bounds.TopLeft, bounds.TopRight, bounds.BottomRight, bounds.BottomLeft, bounds.TopLeft };
        }

        /// <summary>Gets the bounds of the shape.</summary>
        protected virtual Rect GetBoundsCore()
        {
            Geometry geometry = GetGeometryCore();
            return geometry == null ? Rect.Empty : geometry.Bounds;
        }

        /// <summary>Gets the horizontal center of the bounds.</summary>
        protected virtual double GetBoundsCenterXCore()
        {
            Rect bounds = GetBoundsCore();
            return bounds.IsEmpty ? 0 : bounds.Left + bounds.Width / 2;
        }

        /// <summary>Gets the vertical center of the bounds.</summary>
        protected virtual double GetBoundsCenterYCore()
        {
            Rect bounds = GetBoundsCore();
            return bounds.IsEmpty ? 0 : bounds.Top + bounds.Height / 2;
        }

        /// <summary>Gets the width of the bounds.</summary>
        protected virtual double GetBoundsWidthCore()
        {
            Rect bounds = GetBoundsCore();
            return bounds.IsEmpty ? 0 : bounds.Width;
        }

        /// <summary>Gets the height of the bounds.</summary>
        protected virtual double GetBoundsHeightCore()
        {
            Rect bounds = GetBoundsCore();
            return bounds.IsEmpty ? 0 : bounds.Height;
        }

        /// <summary>Tells whether the shape intersects the rectangle.</summary>
        protected virtual bool IntersectsRectCore(Rect rect)
        {
            Geometry geometry = GetGeometryCore();
            if (geometry == null)
            {
                return false;
            }

            if (rotation != 0)
            {
                geometry = geometry.Clone();
                geometry.Transform = GetRotateTransform();
            }

            return new RectangleGeometry(rect).FillContainsWithDetail(geometry) != IntersectionDetail.Empty;
        }

        /// <summary>Initializes the shape at the start point of drawing.</summary>
        protected virtual void InitCore(Point startPoint)
        {
        }

        /// <summary>Transforms the geometry.</summary>
        protected virtual void TransformCore(Transform transform)
        {
        }

        /// <summary>Gives the shape new center and size.</summary>
        protected virtual void AdjustElementSizeAndCenterCore(double cX, double cY, double w, double h)
        {
        }

        /// <summary>Copies the geometry of another element.</summary>
        protected virtual void CopyGeometryFromCore(GraphicElement sourceElement)
        {
        }

        /// <summary>Copies further properties of another element.</summary>
        protected virtual void CopyAllPropertiesFromCore(GraphicElement sourceElement)
        {
        }

        /// <summary>Copies further format properties of another element.</summary>
        protected virtual void CopyRenderPropertiesFromCore(GraphicElement referenceElement)
        {
        }

        /// <summary>Completes a clone made from <paramref name="sourceElement"/>.</summary>
        protected virtual void CloneCore(GraphicElement sourceElement)
        {
        }

        /// <summary>Loads the geometry.</summary>
        protected virtual void LoadFromXmlCore(IXStorage st)
        {
        }

        /// <summary>Saves the geometry.</summary>
        protected virtual void SaveToXmlCore(IXStorage st)
        {
        }

        /// <summary>Gets the name of the icon of the shape.</summary>
        protected virtual string GetIconNameCore() => category;

        /// <summary>Gets the brush of the icon lines.</summary>
        protected virtual Brush GetIconStokeCore() => stroke;

        /// <summary>Shows or hides the annotation text.</summary>
        protected virtual void EnableAnnotationTextCore(bool enable)
        {
        }

        /// <summary>Shows or hides the measurement text.</summary>
        protected virtual void EnableMeasurementTextCore(bool enable)
        {
        }

        /// <summary>Shows or hides the id text.</summary>
        protected virtual void EnableIdTextCore(bool enable)
        {
        }

        /// <summary>Shows or hides the custom text and returns it.</summary>
        protected virtual GraphicElementText EnableAndReturnCustomTextCore(bool enable) => null;

        /// <summary>Passes a new measurement text on to the texts.</summary>
        protected virtual void SetMeasurementTextCore()
        {
        }

        /// <summary>Passes a new measurement text on without notification.</summary>
        protected virtual void SetMeasurementTextWithoutNotificationCore(string text)
        {
        }

        /// <summary>Tells whether the shape supports editing its points.</summary>
        protected virtual bool SupportEditPointsModeCore() => false;

        /// <summary>Tells whether the element draws an image whose interpolation mode can be chosen.</summary>
        protected virtual bool SupportInterpolationModeCore() => false;

        /// <summary>Switches the editing of points.</summary>
        protected virtual void SetEditPointsModeCore(bool isEditPointsMode)
        {
        }

        /// <summary>Tells whether a change of the view scale needs a new rendering.</summary>
        protected virtual bool QueryNewRenderOnScaleChangeCore(double oldScale, double newScale, bool isControlSelected)
            => !strokeZoomWithImage && oldScale != newScale;

        /// <summary>Tells whether a change of the viewport needs a new rendering.</summary>
        protected virtual bool QueryNewRenderOnViewportChangeCore(Rect oldViewport, Rect newViewport) => false;

        #endregion
    }
}
