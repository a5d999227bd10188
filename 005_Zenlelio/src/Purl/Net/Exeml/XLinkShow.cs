using System;
using System.Xml.Serialization;

namespace Purl.Net.Exeml
{
    /// <summary>
    /// XLinkShow
    /// </summary>
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.w3.org/1999/xlink")]
    public enum XLinkShow
    {
        /// <summary>
        /// Unset
        /// </summary>
        Unset,
        /// <summary>
        /// new
        /// </summary>
        [XmlEnum("new")]
        New,
        /// <summary>
        /// replace
        /// </summary>
        [XmlEnum("replace")]
        Replace,
        /// <summary>
        /// embed
        /// </summary>
        [XmlEnum("embed")]
        Embed,
        /// <summary>
        /// Other
        /// </summary>
        [XmlEnum("other")]
        Other,
        /// <summary>
        /// None
        /// </summary>
        [XmlEnum("none")]
        None,
    }
}
