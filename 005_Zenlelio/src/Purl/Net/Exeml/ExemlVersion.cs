/*
 * Holds the single eXEM-L format version, which XML serialization reads and writes as the text
 * "1.0".
 */
using System;
using System.Xml.Serialization;

namespace Purl.Net.Exeml
{
    /// <summary>
    /// ExemlVersion
    /// </summary>
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://purl.org/NET/exeml/1.0")]
    public enum ExemlVersion
    {
        [System.Xml.Serialization.XmlEnum("1.0")]
        Version_1_0,
    }
}
