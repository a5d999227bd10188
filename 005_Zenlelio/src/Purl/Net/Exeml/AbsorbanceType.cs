using System;
using System.Xml.Serialization;

namespace Purl.Net.Exeml
{
    /// <summary>
    /// AbsorbanceType
    /// </summary>
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://purl.org/NET/exeml/1.0")]
    public enum AbsorbanceType
    {
        /// <summary>
        /// Normalized
        /// </summary>
        [XmlEnum("normalized")]
        Normalized,
        /// <summary>
        /// Raw
        /// </summary>
        [XmlEnum("raw")]
        Raw,
        /// <summary>
        /// Molar extinction coefficient
        /// </summary>
        [XmlEnum("molar extinction coefficient")]
        MolarExtinctionCoefficient,
        /// <summary>
        /// Cross-section
        /// </summary>
        [XmlEnum("cross section")]
        CrossSection,
    }
}
