/*
 * Holds a chart font as a typeface, a size and an optional brush, and persists it both as elements
 * inside a larger storage and as a standalone XML document. The property setters only store values
 * and raise no change notifications. OpenCore and SaveCore handle whole files by raising the base
 * class events around LoadFromXmlFile and SaveToXmlFile.
 */
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Data
{
    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Media;
    using Zenlelio.Micro.Document;

    /// <summary>
    /// Represents a TypefaceFont for Charts.
    /// </summary>
    public partial class TypefaceFont : DocumentBase, IXPersistable
    {
        /// <summary>
        /// Initializes a new instance of the TypefaceFont class.
        /// </summary>
        public TypefaceFont()
            : base("TypefaceFont")
        {
        }

        /// <summary>
        /// Initializes a new instance of the TypefaceFont class.
        /// </summary>
        /// <param name="typeface">Properties of a given typeface.</param>
        /// <param name="fontSize">Font size.</param>
        /// <param name="color">Generic font color.</param>
        public TypefaceFont(Typeface typeface, double fontSize, Brush color)
            : this()
        {
            this.typeface = typeface;
            this.fontSize = fontSize;
            this.color = color;
        }

        /// <summary>
        /// Copy-constructor.
        /// </summary>
        /// <param name="typefaceFont">TypefaceFont-Element to duplicate.</param>
        public TypefaceFont(TypefaceFont typefaceFont)
            : this()
        {
            // Copies the brush and typeface references, so both instances share the same Brush
            // object.
            this.typeface = typefaceFont.typeface;
            this.fontSize = typefaceFont.fontSize;
            this.color = typefaceFont.color;
        }

        /// <summary>
        /// Gets or sets the currently selected Typeface.
        /// </summary>
        public Typeface Typeface
        {
            get
            {
                return this.typeface;
            }

            set
            {
                if (this.typeface != value)
                {
                    this.typeface = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the currently selected font size.
        /// </summary>
        public double FontSize
        {
            get
            {
                return this.fontSize;
            }

            set
            {
                if (this.fontSize != value)
                {
                    this.fontSize = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the currently selected font size in points.
        /// </summary>
        public double FontSizePt
        {
            get
            {
                // Converts the stored size to points as fontSize / DeviceDpiX * 72, rounded to one
                // decimal; with DeviceDpiX at 96, a fontSize of 13.333 reads as 10.0.
                double x = Math.Round(fontSize / DpiHelper.DeviceDpiX * 72d, 1);

                return x;
            }

            set
            {
                // Compares the unrounded point value, so assigning back the rounded value read
                // from the getter can still rewrite fontSize slightly.
                if (this.fontSize / DpiHelper.DeviceDpiX * 72d != value)
                {
                    // Inverse conversion: 12 pt at 96 DPI stores 12 * 96 / 72 = 16.
                    this.fontSize = value * DpiHelper.DeviceDpiX / 72;
                }
            }
        }

        /// <summary>
        /// Gets or sets the currently selected font color.
        /// </summary>
        public Brush Color
        {
            get
            {
                // A null field means no explicit color: the getter falls back to the application's
                // Chart_ScaleText brush resource, or else to a fixed RGB brush, without storing
                // either, so the field stays null.
                if (this.color == null)
                {
                    Brush back = Application.Current.TryFindResource("Chart_ScaleText") as Brush;

                    if (back == null)
                    {
                        back = new SolidColorBrush(System.Windows.Media.Color.FromRgb(161, 166, 179));
                    }

                    return back;
                }
                else
                {
                    return this.color;
                }
            }

            set
            {
                if (this.color != value)
                {
                    this.color = value;
                }
            }
        }

        #region IXPersistable Members

        void IXPersistable.LoadFromXml(IXStorage st)
        {
            // Missing values fall back to 10, Tahoma, normal style and normal weight; the size
            // goes through FontSize, so it is read in FontSize units, not points.
            FontSize = st.GetElementValue("TypefaceFontSize", 10.0);
            string colorString = st.GetElementValue("TypefaceFontColor", null);
            // An absent or empty color leaves the current brush unchanged instead of resetting it
            // to null.
            if (!string.IsNullOrEmpty(colorString))
            {
                Color = PropertyConverter.GetBrushFromInvariantString(colorString, null);
            }

            string fontFamilyName = st.GetElementValue("TypefaceFontFamily", "Tahoma");

            FontStyle fontStyle = PropertyConverter.GetFontStyleFromInvariantString(st.GetElementValue("TypefaceFontStyle", null),
                                                                                    FontStyles.Normal);

            FontWeight fontWeigth = PropertyConverter.GetFontWeightFromInvariantString(st.GetElementValue("TypefaceFontWeight", null),
                                                                                       FontWeights.Normal);

            // The stretch is always Normal, since it is neither read from nor written to storage.
            Typeface = new Typeface(new FontFamily(fontFamilyName),
                                    fontStyle,
                                    fontWeigth,
                                    FontStretches.Normal);
        }

        void IXPersistable.SaveToXml(IXStorage st)
        {
            // Writes the raw color field, so a font using the fallback brush saves a null color
            // rather than the resource brush; the size is written with two decimals.
            st.AddElementValue("TypefaceFontFamily", this.typeface.FontFamily);
            st.AddElementValue("TypefaceFontSize", PropertyConverter.GetInvariantStringFromDouble(this.fontSize, 2));
            st.AddElementValue("TypefaceFontColor", this.color);
            st.AddElementValue("TypefaceFontStyle", this.typeface.Style);
            st.AddElementValue("TypefaceFontWeight", this.typeface.Weight);
        }

        #endregion IXPersistable Members

        #region DocumentBase Members

        /// <summary>
        /// Reads the font from the specified XML file.
        /// </summary>
        protected override void OpenCore(string fileName, bool readOnly, bool loadOnDemand)
        {
            // The existence check comes before the Opening event, so no event is raised for a
            // missing file.
            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException(fileName);
            }

            OnOpening(new DocumentOpenEventArgs(fileName, readOnly));
            this.LoadFromXmlFile(fileName);
            // File info is recorded only after loading returns, so a load that throws leaves it as
            // before.
            base.SetFileInfo(new FileInfo(fileName));
        }

        /// <summary>
        /// Writes the font to the specified XML file.
        /// </summary>
        protected override void SaveCore(string fileName, bool saveCopy)
        {
            string sourceFileName = this.FileInfo == null ? null : this.FileInfo.FullName;
            DocumentSaveEventArgs e = new DocumentSaveEventArgs(sourceFileName, fileName);
            OnSaving(e);
            // A handler that sets Cancel stops the save before anything is written and before
            // Saved is raised.
            if (e.Cancel)
            {
                return;
            }

            try
            {
                // The root element is named after the runtime type, so a subclass writes a
                // different root name.
                this.SaveToXmlFile(GetType().Name, fileName);
            }
            finally
            {
                // Saved is raised even when writing throws, so handlers cannot take it as proof of
                // success.
                OnSaved(e);
            }
        }

        #endregion DocumentBase Members

        #region Private fields

        private Brush color;
        /// <summary>
        /// The default typeface uses Chart.FontFamily with default style, weight and stretch.
        /// </summary>
        private Typeface typeface = new Typeface(Chart.FontFamily);
        private double fontSize = 10d;

        #endregion Private fields
    }
}
