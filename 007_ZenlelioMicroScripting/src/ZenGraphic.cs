/*
 * Wraps one drawing element for scripts: a ZenGraphic either asks GraphicElementManager to build a
 * new element from a category name, or adopts an existing element and works its category back out
 * of that element's category string. Style and text properties read and write straight through to
 * the element, with fixed fallbacks when it is null. The static CreateInstance picks the scripting
 * subclass for each category. Each wrapper carries a layer usage that is ImageMasking for RectRoi
 * and UserGraphic otherwise, unless a usage name is passed in.
 */
using System;
using System.Windows.Media;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Scripting.Enumerations;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace Zenlelio.Micro.Scripting
{
    public class ZenGraphic : StandardOleMarshalObject
    {
        /// <summary>
        /// The wrapped element that every property and method reads or writes through; the null
        /// checks below return defaults such as an empty Rect, an empty string, thickness 1 or font
        /// size 12 when it is null.
        /// </summary>
        private GraphicElement element;
        private ZenGraphicCategory category;
        private string stringCategory;
        /// <summary>
        /// Layer usage carried with the wrapper; it stays UserGraphic unless a constructor sets
        /// ImageMasking for RectRoi or parses a given usage name.
        /// </summary>
        private GraphicLayerUsage usage = GraphicLayerUsage.UserGraphic;

        public ZenGraphic(ZenGraphicCategory category)
        {
            this.category = category;
            // The element type name is the enum name plus the Graphics suffix, so Polygon becomes
            // PolygonGraphics; GetGraphicCategory reverses this.
            this.stringCategory = this.category.ToString() + "Graphics";

            this.element = GraphicElementManager.CreateInstance(this.stringCategory);

            if (this.category == ZenGraphicCategory.RectRoi)
            {
                // Rectangle regions of interest are kept as image masks rather than as user
                // graphics.
                Usage = GraphicLayerUsage.ImageMasking;
            }
        }

        internal ZenGraphic(GraphicElement element)
        {
            // The category is derived from the element's own category string, so an element whose
            // type name has no matching enum member wraps as NotDefined.
            this.category = this.GetGraphicCategory(element.Category);
            this.stringCategory = element.Category;
            this.element = element;

            if (this.category == ZenGraphicCategory.RectRoi)
            {
                Usage = GraphicLayerUsage.ImageMasking;
            }
        }

        internal ZenGraphic(GraphicElement element, string usage)
        {
            this.category = this.GetGraphicCategory(element.Category);
            this.stringCategory = element.Category;
            this.element = element;

            // usage must be the exact name of a GraphicLayerUsage member, or Enum.Parse throws
            // ArgumentException; unlike the other constructors, this one overrides the RectRoi
            // masking default.
            this.Usage = (GraphicLayerUsage)Enum.Parse(typeof(GraphicLayerUsage), usage);
        }

        /// <summary>
        /// Get the underlying element.
        /// </summary>
        [ComVisible(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public GraphicElement Core
        {
            get { return this.element; }
        }

        /// <summary>
        /// Get or set the graphic element bounds.
        /// </summary>
        [ComVisible(false)]
        public System.Windows.Rect Bounds
        {
            get { return (null != this.element) ? this.element.Bounds : new System.Windows.Rect(); }
            set
            {
                if (null != this.element)
                {
                    // Resizing goes through AdjustElementToNewBounds with left, top, width and
                    // height, so the element decides how its own geometry follows the new box.
                    this.element.AdjustElementToNewBounds(value.Left, value.Top, value.Width, value.Height);
                }
            }
        }

        /// <summary>
        /// Get or set the name.
        /// </summary>
        public String Name
        {
            get { return (null != this.element) ? this.element.Name : String.Empty; }
            set { if (null != this.element) this.element.Name = value; }
        }

        /// <summary>
        /// Get the Id.
        /// </summary>
        public String Id
        {
            // DisplayId is exposed as its decimal string; ZenGraphics.GetById converts it back
            // with Convert.ToInt32 to match.
            get { return (null != this.element) ? this.element.DisplayId.ToString() : String.Empty; }
        }


        /// <summary>
        /// Get or set the thickness.
        /// </summary>
        public double Thickness
        {
            get { return (null != this.element) ? this.element.StrokeThickness : 1; }
            set { if (null != this.element) this.element.StrokeThickness = value; }
        }

        /// <summary>
        /// Get or set the StrokeColor.
        /// </summary>
        public ZenColor StrokeColor
        {
            // Colours cross between ZenColor and WPF brushes through ZenColor's converters; a null
            // element reads as transparent.
            get { return (null != this.element) ? ZenColor.FromBrushToZenColor(this.element.Stroke) : ZenColors.Transparent; }
            set
            {
                if (null != this.element)
                {
                    Brush brush = ZenColor.FromZenColorToBrush(value);
                    // A colour that yields no brush leaves the current stroke unchanged; the fill
                    // and text setters follow the same rule.
                    if (null != brush)
                    {
                        this.element.Stroke = brush;
                    }
                }

            }
        }
        /// <summary>
        /// Get or set the FillColor.
        /// </summary>
        public ZenColor FillColor
        {
            get { return (null != this.element) ? ZenColor.FromBrushToZenColor(this.element.Fill) : ZenColors.Transparent; }
            set
            {
                if (null != this.element)
                {
                    Brush brush = ZenColor.FromZenColorToBrush(value);
                    if (null != brush)
                    {
                        this.element.Fill = brush;
                        // Setting the fill brush alone does not make it draw, so the fill style is
                        // forced to Solid each time a colour is set.
                        this.element.FillStyle = FillStyle.Solid;
                    }
                }

            }
        }

        /// <summary>
        /// Get or set the DataSource.
        /// </summary>
        public string DataSource
        {
            get { return (null != this.element) ? this.element.DataSource : String.Empty; }
            set { if (null != this.element) this.element.DataSource = value; }
        }

        /// <summary>
        /// Get or set the TextColor.
        /// </summary>
        public ZenColor TextColor
        {
            get { return (null != this.element) ? ZenColor.FromBrushToZenColor(this.element.Foreground) : ZenColors.Transparent; }
            set
            {
                if (null != this.element)
                {
                    Brush brush = ZenColor.FromZenColorToBrush(value);
                    if (null != brush)
                    {
                        this.element.Foreground = brush;
                    }
                }

            }
        }

        /// <summary>
        /// Get or set the FontSize
        /// </summary>
        public double FontSize
        {
            get { return (null != this.element) ? this.element.FontSize : 12.0; }
            set { if (null != this.element) this.element.FontSize = value; }

        }

        /// <summary>
        /// Get or set whether measurements are visible.
        /// </summary>
        public bool IsMeasurementVisible
        {
            get { return (null != this.element) ? this.element.IsMeasurementVisible : false; }
            set
            {
                if (null != this.element)
                {
                    // Assigning the opposite value first makes the final assignment a change from
                    // the current state, even when the element already holds value.
                    this.element.IsMeasurementVisible = !value;
                    this.element.IsMeasurementVisible = value;
                }
            }
        }

        /// <summary>
        /// Get the measurement text.
        /// </summary>
        public string MeasurementText
        {
            get { return this.element.MeasurementText; }
        }

        internal GraphicLayerUsage Usage
        {
            get { return this.usage; }
            set { this.usage = value; }
        }

        protected ZenGraphicCategory Category
        {
            get { return this.category; }
        }

        protected string StringCategory
        {
            get { return this.stringCategory; }
        }

        public ZenGraphic Clone()
        {
            // The copy wraps a cloned element through the element constructor, so its category is
            // re-derived from the element and its usage resets to UserGraphic, or to ImageMasking
            // for RectRoi. The result is always a base ZenGraphic, never a subclass.
            return new ZenGraphic(this.element.Clone());
        }

        /// <summary>
        /// Out-parameter form of Bounds for script callers; a null element yields all zeros.
        /// </summary>
        public void GetBounds(out double left, out double top, out double width, out double height)
        {
            if (null != this.element)
            {
                left = this.element.Bounds.Left;
                top = this.element.Bounds.Top;
                width = this.element.Bounds.Width;
                height = this.element.Bounds.Height;
            }
            else
            {
                left = 0;
                top = 0;
                width = 0;
                height = 0;
            }
        }

        public void SetBounds(double left, double top, double width, double height)
        {
            this.element.AdjustElementToNewBounds(left, top, width, height);
        }

        internal static ZenGraphic CreateInstance(ZenGraphicCategory category)
        {
            // Polygon-like and line-like categories get subclasses with point or endpoint access,
            // and a few categories get their own types; every other category becomes a plain
            // ZenGraphic.
            switch (category)
            {
                case ZenGraphicCategory.Bezier:
                case ZenGraphicCategory.Polygon:
                case ZenGraphicCategory.OpenBezier:
                case ZenGraphicCategory.Polyline:
                    return new ZenPolygonGraphic(category);
                case ZenGraphicCategory.Arrow:
                case ZenGraphicCategory.Line:
                    return new ZenLineGraphic(category);
                case ZenGraphicCategory.ScaleBar:
                    return new ZenScaleBarGraphic();
                case ZenGraphicCategory.TextBox:
                    return new ZenTextBoxGraphic();
                case ZenGraphicCategory.FrequentAnnotations:
                    return new ZenFrequentAnnotationGraphic();
                default:
                    return new ZenGraphic(category);
            }
        }

        private ZenGraphicCategory GetGraphicCategory(string category)
        {
            // Strips the trailing Graphics, so PolygonGraphics gives Polygon. That name must then
            // match a ZenGraphicCategory member exactly, because Enum.IsDefined is case-sensitive,
            // or NotDefined is returned.
            string graphicName = category.Substring(0, category.Length - "Graphics".Length);

            if (!Enum.IsDefined(typeof(ZenGraphicCategory), graphicName))
                return ZenGraphicCategory.NotDefined;

            return (ZenGraphicCategory)Enum.Parse(typeof(ZenGraphicCategory), category.Substring(0, category.Length - "Graphics".Length));
        }
    }
}
