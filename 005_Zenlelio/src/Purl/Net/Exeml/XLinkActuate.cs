using System;
using System.Xml.Serialization;

namespace Purl.Net.Exeml
{
    /// <summary>
    /// XLinkActuate
    /// </summary>
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.w3.org/1999/xlink")]
    public enum XLinkActuate
    {
        /// <summary>
        /// Unset
        /// </summary>
        Unset,
        /// <summary>
        /// OnLoad
        /// </summary>
        [XmlEnum("onLoad")]
        OnLoad,
        /// <summary>
        /// OnRequest
        /// </summary>
        [XmlEnum("onRequest")]
        OnRequest,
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
