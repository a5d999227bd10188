namespace Purl.Net.Exeml {
    using System;
    using System.Diagnostics;
    using System.Xml;

    /// <summary>
    /// The absorbance element of extinction data: the values as text and the absorbance type from
    /// its type attribute ("molar extinction coefficient").
    /// </summary>
    public class Absorbance {

        public string Value { get; set; }

        public AbsorbanceType AbsorbanceType { get; set; }

        /// <summary>Reads the element, the reader on its start tag, and leaves the reader after it.</summary>
        public void ReadXml(XmlReader reader) {
            if (reader == null) throw new ArgumentNullException("reader");
            reader.CheckExemlStartElement("absorbance");
            var type = reader.GetAttribute("type");
            AbsorbanceType parsed;
            if (type != null && Enum.TryParse(type.Replace(" ", string.Empty), true, out parsed) && Enum.IsDefined(typeof(AbsorbanceType), parsed))
                this.AbsorbanceType = parsed;
            else
                Trace.TraceWarning("Missing or unknown attribute absorbance/@type: " + type);
            this.Value = reader.ReadElementContentAsString();
        }
    }
}
