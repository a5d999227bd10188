/*
 * Makes a rectangle that hosts a single editable text element named Custom and can size itself to
 * that text. While the text is in RelativePosition mode, the geometry, and the bounds and handles
 * taken from it, fit the box to the rendered text plus a border padding, at least 10 in each
 * direction. A move or resize through AdjustElementSizeAndCenterCore switches the text to
 * AlignPosition, so the stored size takes over. Property-change handlers keep the text field and
 * the element's TextFormat in step, where an [a] suffix on the format marks that annotation text
 * is shown. Stroke and alignment changes push the padding into the text offsets or resize the box.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using Zenlelio.Micro;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Graphics
{
    #region TextBoxGraphics

    [GraphicElement ("TextBoxGraphics", "Overlay", @"Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayText")]
    public class TextBoxGraphics : RectangleGraphics
    {
        #region Constructors

        public TextBoxGraphics()
            : this("TextBoxGraphics")
        {
        }

        /// <summary>
        /// Holds the plain text without the annotation marker; it is copied from and into the
        /// Custom element's TextFormat.
        /// </summary>
        private string text = string.Empty;

        protected TextBoxGraphics(string category)
            : base(category)
        {
            // Metadata is set again here, after the base constructor has set the same flags.
            SetMetadata(new GraphicElementMetadata(GraphicElementMetadata.GraphicElementFeatures.HasLines
                | GraphicElementMetadata.GraphicElementFeatures.HasFill
                | GraphicElementMetadata.GraphicElementFeatures.HasText
                | GraphicElementMetadata.GraphicElementFeatures.HasAnnotation));

            // Text boxes start without an outline, so the text is padded by 1 instead of by the
            // stroke.
            LineDrawStyle = LineDrawStyle.None;
            InitTextElement();
        }

        #endregion

        #region Properties

        public string Text
        {
            get { return text; }
            set
            {
                // Setting Text re-applies the annotation state, which rewrites the text element's
                // TextFormat with or without the [a] marker.
                text = value;
                EnableAnnotationText(IsAnnotationVisible);
            }
        }
        #endregion

        #region Protected overrides


        protected void TextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "TextFormat")
            {
                GraphicElementText textElement = TextCollection.GetTextElement("Custom");
                if (textElement != null)
                {
                    string format = textElement.TextFormat;
                    // When annotation is shown, the marker is stripped before the format is copied
                    // back, so "Hello[a]" becomes "Hello" and Text holds the plain wording.
                    if (IsAnnotationVisible && format != null && format.EndsWith("[a]", StringComparison.Ordinal))
                    {
                        format = format.Substring(0, format.Length - 3);
                    }
                    Text = format;
                    return;
                }
            }
            else if (e.PropertyName == "RenderedSize")
            {
                GraphicElementText textElement = TextCollection.GetTextElement("Custom");
                if (textElement != null && textElement.PositionType == GraphicElementText.TextPositionType.RelativePosition)
                {
                    // In relative mode, a change of rendered size is passed on as a ResizeOnly
                    // notification, because the box size follows the text.
                    NotifyPropertyChanged(GraphicEditFlags.ResizeOnly.ToString());
                }
            }
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.PropertyName == "StrokeThickness" || e.PropertyName == "LineDrawStyle")
            {
                double offset = 1;
                if (LineDrawStyle != LineDrawStyle.None)
                {
                    // Padding is 1 with no line, else twice the stroke with a floor of 2; it
                    // becomes the text element's offset on both axes.
                    offset = (2 > StrokeThickness * 2) ? 2 : StrokeThickness * 2;
                }

                GraphicElementText textElement = TextCollection.GetTextElement("Custom");
                if (textElement != null)
                {
                    textElement.OffsetX = offset;
                    textElement.OffsetY = offset;
                    return;
                }
            }
            else if (e.PropertyName == "HorizontalAlignment" || e.PropertyName == "VerticalAlignment")
            {
                double offset = 1;
                if (LineDrawStyle != LineDrawStyle.None)
                {
                    offset = (2 > StrokeThickness * 2) ? 2 : StrokeThickness * 2;
                }

                GraphicElementText textElement = TextCollection.GetTextElement("Custom");
                if (textElement != null
                    && textElement.PositionType == GraphicElementText.TextPositionType.RelativePosition)
                {
                    // In relative mode the stored size is reset to the text plus padding; unlike
                    // GetGeometryCore, no minimum of 10 is applied here.
                    Width = textElement.RenderedSize.Width + (2 * offset);
                    Height = textElement.RenderedSize.Height + (2 * offset);
                    return;
                }
            }
            else if (e.PropertyName == "Foreground")
            {
                OnPropertyChanged("IconStroke");
            }
        }

        protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            // if the IsDrawingFinished is false, Draw selected TextBox only
            LineDrawStyle lineDrawStyle = this.LineDrawStyle;
            if (!IsDrawingFinished)
            {
                this.LineDrawStyle = LineDrawStyle.Solid;
            }

            Geometry geometry = GetGeometry();
            if (geometry != null)
            {
                drawingContext.DrawGeometry(GetFillBrush(), GetLinePen(renderContext), geometry);
            }

            if (!IsDrawingFinished)
            {
                // The caller's line style is restored, so the forced solid outline lasts only for
                // this draw.
                this.LineDrawStyle = lineDrawStyle;
            }
        }

        protected override string GetIconNameCore()
        {
            return "OverlayText";
        }

        protected override Brush GetIconStokeCore()
        {
            return this.Foreground;
        }

        protected override void EnableAnnotationTextCore(bool enable)
        {
            GraphicElementText textElement = TextCollection.GetTextElement("Custom");
            if (textElement != null)
            {
                if (enable)
                {
                    // The marker is appended only once; a null text gives just "[a]", because
                    // concatenation treats null as empty.
                    if (text == null || !text.Contains("[a]"))
                    {
                        textElement.TextFormat = text + "[a]";
                    }
                }
                else
                {
                    // Need to enable this when the annotation on the text box is toggled to false, so that the current text is updated.
                    textElement.TextFormat = text;
                }
            }
        }

        protected override void EnableMeasurementTextCore(bool enable)
        {
            // TextBoxGraphics does not support Measured Length.
        }

        protected override HandleCollection GetHandlesCore()
        {
            HandleCollection handles = new HandleCollection();

            int i = 0;
            foreach (GraphicElementText t in TextCollection)
            {
                t.AddTextHandles(handles, i);
                i++;
            }

            if (IsRotationEnable)
            {
                handles.Add(GetRotationHandle(10));
            }

            // Handle Numbering :  [1] [2] [3]    
            //                     [4] [5] [6]
            //                     [7] [8] [9]

            // Handles for apex 
            handles.Add(new Handle(this, 1, CreateHandleGeometry(Bounds.TopLeft, GeometryOrientation.TopLeft), GetRotatedCursor(Cursors.SizeNWSE)));
            // The handles use Bounds, the fitted geometry, rather than the stored Width and
            // Height, so they sit on the box as it is drawn.
            handles.Add(new Handle(this, 2, CreateHandleGeometry(new Point(Bounds.Left + (Bounds.Width / 2), Bounds.Top), GeometryOrientation.Top), GetRotatedCursor(Cursors.SizeNS)));
            handles.Add(new Handle(this, 3, CreateHandleGeometry(Bounds.TopRight, GeometryOrientation.TopRight), GetRotatedCursor(Cursors.SizeNESW)));
            handles.Add(new Handle(this, 4, CreateHandleGeometry(new Point(Bounds.Left, Bounds.Top + (Bounds.Height / 2)), GeometryOrientation.Left), GetRotatedCursor(Cursors.SizeWE)));
            handles.Add(new Handle(this, 5, CreateHandleGeometry(new Point(Bounds.Left + (Bounds.Width / 2), Bounds.Top + (Bounds.Height / 2)), GeometryOrientation.Center), Cursors.ScrollAll));
            handles.Add(new Handle(this, 6, CreateHandleGeometry(new Point(Bounds.Left + Bounds.Width, Bounds.Top + (Bounds.Height / 2)), GeometryOrientation.Right), GetRotatedCursor(Cursors.SizeWE)));
            handles.Add(new Handle(this, 8, CreateHandleGeometry(new Point(Bounds.Left + (Bounds.Width / 2), Bounds.Top + Bounds.Height), GeometryOrientation.Bottom), GetRotatedCursor(Cursors.SizeNS)));
            handles.Add(new Handle(this, 9, CreateHandleGeometry(Bounds.BottomRight, GeometryOrientation.BottomRight), GetRotatedCursor(Cursors.SizeNWSE)));
            handles.Add(new Handle(this, 7, CreateHandleGeometry(Bounds.BottomLeft, GeometryOrientation.BottomLeft), GetRotatedCursor(Cursors.SizeNESW)));
            handles.Add(new Handle(this, 0, new RectangleGeometry(Bounds), Cursors.ScrollAll));

            return handles;
        }

        protected override Geometry GetGeometryCore()
        {
            double left = Left;
            double top = Top;
            double width = Width;
            double height = Height;
            double minWidth = 10;
            double offset = 1;

            if (LineDrawStyle != LineDrawStyle.None)
            {
                offset = (2 > StrokeThickness * 2) ? 2 : StrokeThickness * 2;
            }

            GraphicElementText textElement = TextCollection.GetTextElement("Custom");
            if (textElement != null
                && textElement.PositionType == GraphicElementText.TextPositionType.RelativePosition)
            {
                // Relative text fits the box to the rendered text plus padding on both sides, at
                // least 10 each way: text 30 by 12 with padding 1 gives 32 by 14, and text 4 by 4
                // gives 10 by 10.
                width = Math.Max(textElement.RenderedSize.Width + 2 * offset, minWidth);
                height = Math.Max(textElement.RenderedSize.Height + 2 * offset, minWidth);
            }

            return new RectangleGeometry(new Rect(left, top, width, height));
        }

        protected override Rect GetBoundsCore()
        {
            // The bounds come from the fitted geometry, so they can differ from the stored Width
            // and Height.
            RectangleGeometry geometry = GetGeometry() as RectangleGeometry;
            return geometry.Rect;
        }

        protected override double GetBoundsWidthCore()
        {
            Rect bounds = Bounds;
            // An empty Rect reports negative infinity for its width, so 0 is returned instead; the
            // height getter below does the same.
            if (bounds == Rect.Empty)
            {
                return 0;
            }
            return Bounds.Width;
        }

        protected override double GetBoundsHeightCore()
        {
            Rect bounds = Bounds;
            if (bounds == Rect.Empty)
            {
                return 0;
            }
            return Bounds.Height;
        }

        protected override double GetBoundsCenterXCore()
        {
            Rect bounds = Bounds;
            // The center uses the fitted bounds: X 10 with width 32 gives 26.
            return bounds.X + (Bounds.Width / 2);
        }

        protected override double GetBoundsCenterYCore()
        {
            Rect bounds = Bounds;
            return bounds.Top + (Bounds.Height / 2);
        }

        protected override void AdjustElementSizeAndCenterCore(double cX, double cY, double w, double h)
        {
            base.AdjustElementSizeAndCenterCore(cX, cY, w, h);

            // Adjust elements after re-sizing, to handle situations when other callers call AdjustElementSizeAndCenterCore
            GraphicElementText textElement = TextCollection.GetTextElement("Custom");
            // Without this switch, GetGeometryCore would keep sizing the box to the text and
            // discard the new w and h.
            if (textElement != null
                && textElement.PositionType == GraphicElementText.TextPositionType.RelativePosition)
            {
                // Set Textbox as AlignPosition on re-sizing or moving it
                textElement.PositionType = GraphicElementText.TextPositionType.AlignPosition;                
            }
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            IXStorage geomerySt = st.GetElement("Geometry");

            if (geomerySt != null)
            {
                // The stored Left, Top, Width and Height are loaded and saved here, not the fitted
                // Bounds; the setters reject a negative stored size.
                Left = geomerySt.GetElementValue("Left", Left);
                Top = geomerySt.GetElementValue("Top", Top);
                Width = geomerySt.GetElementValue("Width", Width);
                Height = geomerySt.GetElementValue("Height", Height);
            }
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            IXStorage geomerySt = st.OpenElement("Geometry");

            if (geomerySt != null)
            {
                geomerySt.AddElementValue("Left", Left);
                geomerySt.AddElementValue("Top", Top);
                geomerySt.AddElementValue("Width", Width);
                geomerySt.AddElementValue("Height", Height);
            }
        }
        #endregion

        private void InitTextElement()
        {
            // Other code finds this element by the name Custom. It starts in relative mode so the
            // box follows the text; it is editable and wraps but cannot be moved on its own, and
            // it turns with the box.
            GraphicElementText textElement = new GraphicElementText("Custom", this);
            textElement.PositionType = GraphicElementText.TextPositionType.RelativePosition;
            textElement.IsAlignEnable = true;
            textElement.IsMovable = false;
            textElement.IsEditable = true;
            textElement.IsWrapping = true;
            textElement.IsRotateWithParent = true;
            textElement.TextPositionHandle = new Point(CenterX, CenterY);
            TextCollection.Add(textElement);
            // This element is subscribed by hand because the collection handler is attached only
            // after the Add, so it is not subscribed twice.
            textElement.PropertyChanged += TextPropertyChanged;
            this.TextCollection.CollectionChanged += new NotifyCollectionChangedEventHandler(OnTextCollectionCollectionChanged);
        }

        private void OnTextCollectionCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (object obj in e.NewItems)
                    {
                        GraphicElementText textElement = obj as GraphicElementText;
                        if (textElement != null)
                        {
                            // Each added text element's TextFormat replaces the stored text, so
                            // when several are added at once the last one wins; each is then
                            // subscribed like the first.
                            text = textElement.TextFormat;
                            textElement.PropertyChanged += new PropertyChangedEventHandler(TextPropertyChanged);
                        }
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (object obj in e.OldItems)
                    {
                        GraphicElementText textElement = obj as GraphicElementText;
                        if (textElement != null)
                        {
                            // Removing through a new delegate works because delegates compare
                            // equal on target and method.
                            textElement.PropertyChanged -= new PropertyChangedEventHandler(TextPropertyChanged);
                        }
                    }
                    break;
                // Other actions, such as Replace or Reset, change no subscriptions.
                default:
                    break;
            }
        }
    }

    #endregion
}
