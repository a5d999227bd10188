using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Media;
using System.Text;
using System.Text.RegularExpressions;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// Implements a collection of colors used to draw bars</summary>
    /// <remarks>
    /// Chart draws it's elements in the order of colors stored in this collection.
    /// The defaul color scheme is defined in the source code.
    /// </remarks>
    public class ColorScheme : DocumentBase, IXPersistable
    {
        /// <summary>
        /// Extension that CanSaveAsCore requires; compared case-insensitively.
        /// </summary>
        public static readonly string Extension = ".czcols";

        private bool isCustom;
        private List<Color> colorList = new List<Color>();
        /// <summary>
        /// The default name for the built-in palette. LoadFromXml replaces it, and so does setting
        /// IsCustom to true.
        /// </summary>
        private string colorSchemeName = "7-Color Optimal Color Scheme";

        /// <summary>
        /// Initializes a new instance of the <see cref="ColorScheme"/> class.
        /// </summary>
        public ColorScheme() : base("ColorScheme")
        {
            // 70 six-digit RRGGBB values. The indexer wraps at the list length.
            string[] colors = new string[] {
                "0011EE", "BB0044", "11AA00", "7700FF", "FF7711", "00BBCC", "FFDD22",
                "0A1BFF", "BD0045", "11A800", "7D14FF", "FF770F", "00D2E6", "FFE23D",
                "2432FF", "D6004F", "13C200", "983DFF", "FF8629", "00EAFF", "FFE657",
                "3D4AFF", "F00058", "18F500", "A557FF", "FFA35C", "1AECFF", "FFEA70",
                "5762FF", "F0AA64", "27FF0F", "9233FF", "FFB175", "33EEFF", "FFED8A",
                "707AFF", "FF2474", "3EFF29", "A04DFF", "FFBF8F", "4DF0FF", "FFF1A3",
                "8A92FF", "FF3D84", "55FF42", "AD66FF", "FFCEA8", "66F2FF", "FFF5BD",
                "A3A9FF", "FF5794", "6CFF5C", "BB80FF", "FFDCC2", "80F4FF", "FFF9D6",
                "BDC1FF", "FF70A5", "83FF75", "C999FF", "FFEBDB", "99F7FF", "EFFFD6",
                "D6D9FF", "FF8AB5", "9AFF8F", "D6B3FF", "FFFCDB", "B3F9FF", "F2FFF0"
            };

            foreach (string color in colors)
            {
                // Prefixing "FF" gives eight digits with alpha 255, so every built-in colour is
                // fully opaque. For example, "FF0011EE" becomes A=255, R=0x00, G=0x11, B=0xEE.
                this.ColorList.Add(HexStringToColor("FF" + color));
            }
        }

        /// <summary>
        /// Gets the color list.
        /// </summary>
        /// <value>The color list.</value>
        public List<Color> ColorList
        {
            get { return this.colorList; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is custom.
        /// </summary>
        /// <value><c>true</c> if this instance is custom; otherwise, <c>false</c>.</value>
        public bool IsCustom
        {
            get { return this.isCustom; }
            set
            {
                this.isCustom = value;
                // Setting IsCustom to true also renames the scheme to the localized custom name.
                // Setting it to false leaves the name unchanged.
                if (this.isCustom)
                {
                    ColorSchemeName = Localizer.Instance.GetString("ColorScheme_Custom", "Custom.czcols");
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of the color scheme.
        /// </summary>
        /// <value>The name of the color scheme.</value>
        public string ColorSchemeName
        {
            get { return this.colorSchemeName; }
            set { this.colorSchemeName = value; }
        }

        /// <summary>
        /// Gets or sets the <see cref="System.Windows.Media.Color"/> at the specified index.
        /// </summary>
        /// <value></value>
        public Color this[int i]
        {
            // The index wraps modulo the list length so that any number of series reuses the
            // palette. For example, with 70 colours i = 75 gives colour 5. A negative i gives a
            // negative remainder and throws, and so does an empty list.
            get { return this.ColorList[i % this.ColorList.Count]; }
            set
            {
                // Out-of-range writes are ignored silently; the setter does not wrap the way the
                // getter does.
                if (i >= 0 && i < this.ColorList.Count)
                {
                    this.ColorList[i] = value;
                }
            }
        }

        #region IXPersistable Members
        /// <summary>
        /// Loads from XML.
        /// </summary>
        /// <param name="st">The storage.</param>
        void IXPersistable.LoadFromXml(IXStorage st)
        {
            // Replaces the whole palette with the colours from the file. If the Colors element is
            // absent, the list ends up empty.
            this.ColorList.Clear();
            IXStorage colorsStorage = st.GetElement("Colors");
            if (colorsStorage != null)
            {
                IXStorage[] colorsArrayStorage = colorsStorage.GetElements("Color");
                if (colorsArrayStorage != null)
                {
                    for (int i = 0; i < colorsArrayStorage.Length; i++)
                    {
                        // Each stored value is the Color written by SaveToXml, in WPF's
                        // "#AARRGGBB" string form. ExtractHexDigits strips the '#' before parsing.
                        ColorList.Add(HexStringToColor(colorsArrayStorage[i].Value));
                    }
                }
            }

            // Assigns the field directly so that the IsCustom setter does not run. The name is
            // then chosen explicitly: the localized custom name for a custom scheme, otherwise the
            // stored name (empty if absent).
            this.isCustom = st.GetElementValue("CustomColorScheme", false);
            if (this.isCustom)
            {
                ColorSchemeName = Localizer.Instance.GetString("ColorScheme_Custom", "Custom.czcols");
            }
            else
            {
                colorSchemeName = st.GetElementValue("ColorSchemeName", string.Empty);
            }
        }

        /// <summary>
        /// Saves to XML.
        /// </summary>
        /// <param name="st">The storage.</param>
        void IXPersistable.SaveToXml(IXStorage st)
        {
            st.SetElementValue("Version", "1.0");
            IXStorage colorsStorage = st.AddElement("Colors");
            foreach (Color color in this.ColorList)
            {
                colorsStorage.AddElementValue("Color", color);
            }

            st.AddElementValue("CustomColorScheme", this.isCustom);
            st.AddElementValue("ColorSchemeName", this.colorSchemeName);
        }

        /// <summary>
        /// Clones color scheme from the specifed color scheme
        /// </summary>
        /// <param name="original">The original color scheme</param>
        public void CloneFrom(ColorScheme original)
        {
            // Copies by going through XML, so this instance gets its own colour list instead of
            // sharing the original's.
            this.LoadFromXmlString(original.GetXmlString("ColorScheme"));
        }

        /// <summary>
        /// Determines whether this document can be saved as the specified file.
        /// </summary>
        /// <param name="fileName">The name of file.</param>
        /// <value><c>true</c> if this document can be saved; otherwise, <c>false</c>.</value>
        protected override bool CanSaveAsCore(string fileName)
        {
            if (string.Compare(Path.GetExtension(fileName), Extension, StringComparison.OrdinalIgnoreCase) != 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Opens the file.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <param name="readOnly">if set to <c>true</c> [read only].</param>
        /// <param name="loadOnDemand">if set to <c>true</c> [load on demand].</param>
        protected override void OpenCore(string fileName, bool readOnly, bool loadOnDemand)
        {
            if (!File.Exists(fileName))
            {
                // Unlike ChartSetting.OpenCore, a missing file is an error here.
                throw new FileNotFoundException(fileName);
            }

            DocumentOpenEventArgs e = new DocumentOpenEventArgs(fileName, readOnly);
            OnOpening(e);

            this.LoadFromXmlFile(fileName);
            base.SetFileInfo(new FileInfo(fileName));
        }

        /// <summary>
        /// Writes to the specified file.
        /// </summary>
        /// <param name="fileName">The name of file.</param>
        /// <param name="saveCopy">if set to <c>true</c> [save copy].</param>
        protected override void SaveCore(string fileName, bool saveCopy)
        {
            // There is no IsModified check: every save that is not cancelled writes the file.
            // OnSaved runs in finally, so it is raised even if writing throws.
            string sourceFileName = this.FileInfo == null ? null : this.FileInfo.FullName;
            DocumentSaveEventArgs e = new DocumentSaveEventArgs(sourceFileName, fileName);
            OnSaving(e);
            if (e.Cancel)
            {
                return;
            }
            try
            {
                this.SaveToXmlFile(GetType().Name, fileName);
            }
            finally
            {
                OnSaved(e);
            }
        }

        private static Color HexStringToColor(string hexColor)
        {
            string hc = ExtractHexDigits(hexColor);

            // The input needs exactly 8 hex digits after stripping, in AARRGGBB order. Six-digit
            // RRGGBB input is rejected.
            if (hc.Length != 8)
            {
                throw new ArgumentException("hexColor is not exactly 8 digits.");
            }

            string a = hc.Substring(0, 2);
            string r = hc.Substring(2, 2);
            string g = hc.Substring(4, 2);
            string b = hc.Substring(6, 2);

            Color color;

            try
            {
                byte aV = byte.Parse(a, System.Globalization.NumberStyles.HexNumber);
                byte rV = byte.Parse(r, System.Globalization.NumberStyles.HexNumber);
                byte gV = byte.Parse(g, System.Globalization.NumberStyles.HexNumber);
                byte bV = byte.Parse(b, System.Globalization.NumberStyles.HexNumber);

                color = Color.FromArgb(aV, rV, gV, bV);
            }
            catch
            {
                // Any parse failure becomes a single ArgumentException, so the original exception
                // is not passed on.
                throw new ArgumentException("Conversion failed.");
            }

            return color;
        }

        private static Regex isHexDigit
              = new Regex("[abcdefABCDEF\\d]+", RegexOptions.Compiled);

        private static string ExtractHexDigits(string input)
        {
            // remove any characters that are not digits (like #)
            string newnum = string.Empty;
            foreach (char c in input)
            {
                // Tests one character at a time, so anything other than 0-9 and a-f in either case
                // (such as '#') is dropped. For example, "#FF0011EE" becomes "FF0011EE".
                if (isHexDigit.IsMatch(c.ToString()))
                {
                    newnum += c.ToString();
                }
            }
            return newnum;
        }

        #endregion
    }
}
