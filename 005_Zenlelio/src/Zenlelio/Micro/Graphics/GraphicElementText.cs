using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// A text attached to a graphic element (annotation, measurement, id, custom text). Its text is
    /// made from <see cref="TextFormat"/>, where "[m]" stands for the measurement text of the
    /// element, "[n]" for its name and "[id]" for its display id. The font and colour are those of
    /// the element; the position follows <see cref="PositionType"/>.
    /// </summary>
    public class GraphicElementText : INotifyPropertyChanged, IXPersistable
    {
        /// <summary>
        /// How the position of the text is found.
        /// </summary>
        public enum TextPositionType
        {
            /// <summary>Below the bounds of the element, moved by the offset.</summary>
            Free,
            /// <summary>At a corner of the bounds of the element (<see cref="RelativePosition"/>).</summary>
            Relative,
            /// <summary>At a corner of the bounds of the element (<see cref="RelativePosition"/>).</summary>
            RelativePosition,
            /// <summary>Moved by the offset from the place it had.</summary>
            RelativeToText,
            /// <summary>At the center of the align bounds.</summary>
            Align,
            /// <summary>At the center of the align bounds, turned by the align angle.</summary>
            AlignPosition,
            /// <summary>At the top left of the bounds of the element.</summary>
            Bounds,
            /// <summary>At the position set by <see cref="SetAbsoluteTextPosition"/>.</summary>
            Custom,
            /// <summary>At the position set by <see cref="SetAbsoluteTextPosition"/>.</summary>
            FixedPosition,
            /// <summary>At the image position set by <see cref="SetAbsoluteTextPosition"/>.</summary>
            AbsoluteImagePosition,
            /// <summary>At the view position set by <see cref="SetAbsoluteTextPosition"/>.</summary>
            AbsoluteViewPosition,
            /// <summary>At the top left of the bounds of the element, moved by the offset.</summary>
            OffsetTopLeft
        }

        /// <summary>
        /// The corner or side of the element bounds a text is placed at.
        /// </summary>
        public enum RelativeTextPosition
        {
            TopLeft,
            Top,
            TopRight,
            Left,
            Center,
            Right,
            BottomLeft,
            Bottom,
            BottomRight
        }

        private readonly string defaultFormat;
        private string name;
        private GraphicElement parent;
        private string textFormat;
        private TextPositionType positionType = TextPositionType.Free;
        private RelativeTextPosition relativePosition = RelativeTextPosition.BottomLeft;
        private double offsetX;
        private double offsetY;
        private double textRotation;
        private Point absolutePosition;
        private Rect alignBounds = Rect.Empty;
        private Size renderedSize;
        private int numberOfLine = 1;
        private bool isEditable = true;
        private bool isMovable = true;
        private bool isAlignEnable;
        private bool isWrapping;
        private bool isRotateWithParent;
        private FormattedText formattedText;

        /// <summary>
        /// Creates a text of an element.
        /// </summary>
        /// <param name="name">The name ("Annotation", "Custom", "Measurement"...).</param>
        /// <param name="parent">The element.</param>
        public GraphicElementText(string name, GraphicElement parent)
            : this(name, parent, null)
        {
        }

        /// <summary>
        /// Creates a text of an element with its format.
        /// </summary>
        /// <param name="name">The name ("Annotation", "Custom", "Measurement"...).</param>
        /// <param name="parent">The element.</param>
        /// <param name="textFormat">The text, with "[m]", "[n]" or "[id]" where the measurement,
        /// name or display id of the element go; null for the default of the name.</param>
        public GraphicElementText(string name, GraphicElement parent, string textFormat)
        {
            this.name = name;
            this.parent = parent;
            defaultFormat = name == "Measurement" ? "[m]" : name == "Id" ? "[id]" : name == "Annotation" ? "[n]" : string.Empty;
            this.textFormat = textFormat ?? defaultFormat;
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Gets or sets the name.</summary>
        public string Name
        {
            get => name;
            set => Set(ref name, value, nameof(Name));
        }

        /// <summary>Gets or sets the element the text belongs to (its place and format follow that element).</summary>
        public GraphicElement ParentGraphicElement
        {
            get => parent;
            set => parent = value;
        }

        /// <summary>Gets or sets the format of the text.</summary>
        public string TextFormat
        {
            get => textFormat;
            set => Set(ref textFormat, value ?? string.Empty, nameof(TextFormat));
        }

        /// <summary>Gets the text as shown.</summary>
        public string Text
        {
            get
            {
                string text = textFormat ?? string.Empty;
                if (parent != null)
                {
                    text = text.Replace("[m]", parent.MeasurementText ?? string.Empty)
                               .Replace("[n]", parent.Name ?? string.Empty)
                               .Replace("[id]", parent.DisplayId.ToString(CultureInfo.CurrentCulture));
                    if (parent.IsFontUppercase)
                    {
                        text = text.ToUpper(CultureInfo.CurrentCulture);
                    }
                }

                return text;
            }
        }

        /// <summary>Gets or sets how the position is found.</summary>
        public TextPositionType PositionType
        {
            get => positionType;
            set => Set(ref positionType, value, nameof(PositionType));
        }

        /// <summary>Gets or sets the corner of the element bounds for relative positions.</summary>
        public RelativeTextPosition RelativePosition
        {
            get => relativePosition;
            set => Set(ref relativePosition, value, nameof(RelativePosition));
        }

        /// <summary>Gets or sets the horizontal offset from the anchor.</summary>
        public double OffsetX
        {
            get => offsetX;
            set => Set(ref offsetX, value, nameof(OffsetX));
        }

        /// <summary>Gets or sets the vertical offset from the anchor.</summary>
        public double OffsetY
        {
            get => offsetY;
            set => Set(ref offsetY, value, nameof(OffsetY));
        }

        /// <summary>Gets or sets the rotation of the text in degrees.</summary>
        public double TextRotation
        {
            get => textRotation;
            set => Set(ref textRotation, value, nameof(TextRotation));
        }

        /// <summary>Gets the bounds the text is aligned to.</summary>
        public Rect AlignBounds => alignBounds;

        /// <summary>Gets the size of the text when last rendered.</summary>
        public Size RenderedSize => renderedSize;

        /// <summary>Gets the number of lines of the text.</summary>
        public int NumberOfLine { get => numberOfLine; set => numberOfLine = value; }

        /// <summary>Gets or sets whether the text can be edited.</summary>
        public bool IsEditable
        {
            get => isEditable;
            set => Set(ref isEditable, value, nameof(IsEditable));
        }

        /// <summary>Gets or sets whether the text can be moved.</summary>
        public bool IsMovable
        {
            get => isMovable;
            set => Set(ref isMovable, value, nameof(IsMovable));
        }

        /// <summary>Gets or sets whether the text is aligned to the align bounds.</summary>
        public bool IsAlignEnable
        {
            get => isAlignEnable;
            set => Set(ref isAlignEnable, value, nameof(IsAlignEnable));
        }

        /// <summary>Gets or sets whether long texts wrap at the width of the element.</summary>
        public bool IsWrapping
        {
            get => isWrapping;
            set => Set(ref isWrapping, value, nameof(IsWrapping));
        }

        /// <summary>Gets or sets whether the text turns with the element.</summary>
        public bool IsRotateWithParent
        {
            get => isRotateWithParent;
            set => Set(ref isRotateWithParent, value, nameof(IsRotateWithParent));
        }

        /// <summary>Gets the font size of the element.</summary>
        public double FontSize => parent?.FontSize ?? 12.0;

        /// <summary>Gets the font family of the element.</summary>
        public FontFamily FontFamily => parent?.FontFamily ?? new FontFamily("Segoe UI");

        /// <summary>Gets the font style of the element.</summary>
        public FontStyle FontStyle => parent?.FontStyle ?? FontStyles.Normal;

        /// <summary>Gets the font weight of the element.</summary>
        public FontWeight FontWeight => parent?.FontWeight ?? FontWeights.Normal;

        /// <summary>Gets the font stretch of the element.</summary>
        public FontStretch FontStretch => parent?.FontStretch ?? FontStretches.Normal;

        /// <summary>Gets the text brush of the element.</summary>
        public Brush Foreground => parent?.Foreground ?? Brushes.Black;

        /// <summary>
        /// Gets the top left point of the text.
        /// </summary>
        public Point TextPositionHandle
        {
            get
            {
                Point anchor = GetAnchor();
                return new Point(anchor.X + offsetX, anchor.Y + offsetY);
            }

            set
            {
                Point anchor = GetAnchor();
                offsetX = value.X - anchor.X;
                offsetY = value.Y - anchor.Y;
                OnPropertyChanged("TextPosition");
            }
        }

        /// <summary>Places the text at a corner of the element bounds.</summary>
        public void SetRelativePosition(RelativeTextPosition position)
        {
            PositionType = TextPositionType.RelativePosition;
            RelativePosition = position;
        }

        /// <summary>Places the text at an absolute position, turned by <paramref name="rotation"/>.</summary>
        public void SetAbsoluteTextPosition(double x, double y, double rotation)
        {
            absolutePosition = new Point(x, y);
            textRotation = rotation;
            OnPropertyChanged("TextPosition");
        }

        /// <summary>Aligns the text to bounds, turned by <paramref name="angle"/>.</summary>
        public void SetAlignBounds(Rect bounds, double angle)
        {
            alignBounds = bounds;
            textRotation = angle;
            OnPropertyChanged(nameof(AlignBounds));
        }

        /// <summary>Moves the text by the given distance.</summary>
        public void MoveTextPosition(double dx, double dy)
        {
            offsetX += dx;
            offsetY += dy;
            OnPropertyChanged("TextPosition");
        }

        /// <summary>Prepares the text for rendering at the scale of the view and measures it.</summary>
        public void SetTextPropertiesForRender(RenderContext renderContext)
        {
            double scale = renderContext != null && renderContext.Scale > 0 ? renderContext.Scale : 1.0;
            string text = Text;
            formattedText = new FormattedText(
                text,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(FontFamily, FontStyle, FontWeight, FontStretch),
                Math.Max(FontSize / scale, 0.01),
                Foreground);
            if (isWrapping && parent != null && parent.Width > 0)
            {
                formattedText.MaxTextWidth = parent.Width;
            }

            if (parent != null && (parent.IsFontUnderline || parent.IsFontStrikethrough))
            {
                var decorations = new TextDecorationCollection();
                if (parent.IsFontUnderline)
                {
                    decorations.Add(TextDecorations.Underline);
                }

                if (parent.IsFontStrikethrough)
                {
                    decorations.Add(TextDecorations.Strikethrough);
                }

                formattedText.SetTextDecorations(decorations);
            }

            var size = new Size(formattedText.WidthIncludingTrailingWhitespace, formattedText.Height);
            int lines = text.Length == 0 ? 0 : text.Split('\n').Length;
            if (size != renderedSize)
            {
                renderedSize = size;
                OnPropertyChanged(nameof(RenderedSize));
            }

            numberOfLine = lines;
        }

        /// <summary>Renders the text.</summary>
        public void Render(DrawingContext drawingContext, RenderContext renderContext)
        {
            if (drawingContext == null || string.IsNullOrEmpty(Text))
            {
                return;
            }

            SetTextPropertiesForRender(renderContext);
            Point position = TextPositionHandle;
            double angle = textRotation + (isRotateWithParent && parent != null ? parent.Rotation : 0);
            if (angle != 0)
            {
                drawingContext.PushTransform(new RotateTransform(angle, position.X, position.Y));
            }

            drawingContext.DrawText(formattedText, position);
            if (angle != 0)
            {
                drawingContext.Pop();
            }
        }

        /// <summary>
        /// Adds the handle by which the text is moved; its context is the index of the text.
        /// </summary>
        public void AddTextHandles(HandleCollection handles, int index)
        {
            if (handles == null || !isMovable || parent == null || string.IsNullOrEmpty(Text))
            {
                return;
            }

            Point position = TextPositionHandle;
            Geometry geometry = new RectangleGeometry(new Rect(position, renderedSize));
            if (textRotation != 0)
            {
                geometry.Transform = new RotateTransform(textRotation, position.X, position.Y);
            }

            geometry.Freeze();
            handles.Add(new Handle(parent, index, geometry, Cursors.SizeAll));
        }

        /// <summary>Tells whether another text has the same name, format and position.</summary>
        public bool ContainsSameText(GraphicElementText other)
        {
            return other != null
                && name == other.name
                && textFormat == other.textFormat
                && positionType == other.positionType
                && relativePosition == other.relativePosition
                && offsetX.Equals(other.offsetX)
                && offsetY.Equals(other.offsetY)
                && textRotation.Equals(other.textRotation);
        }

        /// <summary>Raises <see cref="PropertyChanged"/>.</summary>
        public void RaisePropertyChanged(string propertyName) => OnPropertyChanged(propertyName);

        /// <summary>Creates a copy of the text for another element.</summary>
        public GraphicElementText Clone(GraphicElement newParent)
        {
            var clone = (GraphicElementText)MemberwiseClone();
            clone.parent = newParent;
            clone.PropertyChanged = null;
            clone.formattedText = null;
            return clone;
        }

        /// <inheritdoc />
        public void LoadFromXml(IXStorage st)
        {
            if (st == null)
            {
                return;
            }

            name = st.GetAttributeValue("Name", name);
            textFormat = st.GetElementValue("TextFormat", textFormat ?? string.Empty);
            positionType = Enum.TryParse(st.GetElementValue("PositionType", positionType.ToString()), out TextPositionType type) ? type : positionType;
            relativePosition = Enum.TryParse(st.GetElementValue("RelativePosition", relativePosition.ToString()), out RelativeTextPosition relative) ? relative : relativePosition;
            offsetX = st.GetElementValue("OffsetX", offsetX);
            offsetY = st.GetElementValue("OffsetY", offsetY);
            textRotation = st.GetElementValue("TextRotation", textRotation);
            absolutePosition = new Point(st.GetElementValue("PositionX", absolutePosition.X), st.GetElementValue("PositionY", absolutePosition.Y));
            OnPropertyChanged(string.Empty);
        }

        /// <inheritdoc />
        public void SaveToXml(IXStorage st)
        {
            if (st == null)
            {
                return;
            }

            st.SetAttributeValue("Name", name ?? string.Empty);
            st.AddElementValue("TextFormat", textFormat ?? string.Empty);
            st.AddElementValue("PositionType", positionType.ToString());
            st.AddElementValue("RelativePosition", relativePosition.ToString());
            st.AddElementValue("OffsetX", offsetX);
            st.AddElementValue("OffsetY", offsetY);
            st.AddElementValue("TextRotation", textRotation);
            st.AddElementValue("PositionX", absolutePosition.X);
            st.AddElementValue("PositionY", absolutePosition.Y);
        }

        /// <summary>Raises <see cref="PropertyChanged"/>.</summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private Point GetAnchor()
        {
            Rect bounds = parent?.Bounds ?? Rect.Empty;
            if (bounds.IsEmpty)
            {
                bounds = new Rect(0, 0, 0, 0);
            }

            switch (positionType)
            {
                case TextPositionType.Custom:
                case TextPositionType.FixedPosition:
                case TextPositionType.AbsoluteImagePosition:
                case TextPositionType.AbsoluteViewPosition:
                    return absolutePosition;
                case TextPositionType.Align:
                case TextPositionType.AlignPosition:
                    Rect align = alignBounds.IsEmpty ? bounds : alignBounds;
                    return new Point(align.Left + (align.Width - renderedSize.Width) / 2, align.Top - renderedSize.Height);
                case TextPositionType.Bounds:
                case TextPositionType.OffsetTopLeft:
                    return bounds.TopLeft;
                case TextPositionType.Relative:
                case TextPositionType.RelativePosition:
                    return GetRelativeAnchor(bounds);
                default:
                    return bounds.BottomLeft;
            }
        }

        private Point GetRelativeAnchor(Rect bounds)
        {
            double x;
            double y;
            switch (relativePosition)
            {
                case RelativeTextPosition.TopLeft:
                case RelativeTextPosition.Left:
                case RelativeTextPosition.BottomLeft:
                    x = bounds.Left;
                    break;
                case RelativeTextPosition.TopRight:
                case RelativeTextPosition.Right:
                case RelativeTextPosition.BottomRight:
                    x = bounds.Right;
                    break;
                default:
                    x = bounds.Left + bounds.Width / 2 - renderedSize.Width / 2;
                    break;
            }

            switch (relativePosition)
            {
                case RelativeTextPosition.TopLeft:
                case RelativeTextPosition.Top:
                case RelativeTextPosition.TopRight:
                    y = bounds.Top - renderedSize.Height;
                    break;
                case RelativeTextPosition.BottomLeft:
                case RelativeTextPosition.Bottom:
                case RelativeTextPosition.BottomRight:
                    y = bounds.Bottom;
                    break;
                default:
                    y = bounds.Top + bounds.Height / 2 - renderedSize.Height / 2;
                    break;
            }

            return new Point(x, y);
        }

        private void Set<T>(ref T field, T value, string propertyName)
        {
            if (!Equals(field, value))
            {
                field = value;
                OnPropertyChanged(propertyName);
            }
        }
    }
}
