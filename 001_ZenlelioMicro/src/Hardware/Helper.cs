/*
 * Two static XML string helpers. One turns an IXPersistable into XML text escaped for use as an
 * attribute value. The other parses an XML string and writes it back out as a string.
 */
using System.IO;
using System.Xml;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Hardware
{
    /// <summary>Small helper class to extend abilities to cast between c#-types and xml defined (for CaptureModul types).</summary>
    public class Helper
    {
        /// <summary>Get an Parameter value or Parameter, formated as Xml content. Provides some quotation marks to make it an valid xml string.</summary>
        /// <param name="data">Object to serialize.</param>
        /// <param name="nodeName">Name of the xml node.</param>
        /// <returns>The escaped xml string.</returns>
        public static string GetQuotedXml(IXPersistable data, string nodeName)
        {
            // The data's XML text becomes the value of a throwaway attribute named X, so
            // XAttribute takes care of escaping markup and quote characters.
            string stringValue = new System.Xml.Linq.XAttribute("X", data.GetXmlString(nodeName)).ToString();

            // Removes the three-character prefix (name, equals sign, opening quote) and the
            // closing quote. For a value <a/>, the attribute text is X="&lt;a/&gt;" and the result
            // is &lt;a/&gt;.
            int offset = "X='".Length;
            return stringValue.Substring(offset, stringValue.Length - (offset + 1));
        }

        /// <summary>The same, with the type name of the data as the name of the xml node.</summary>
        public static string GetQuotedXml(IXPersistable data)
        {
            return GetQuotedXml(data, data.GetType().Name);
        }

        /// <summary>Static helper method to generate a formatted xml string output.</summary>
        /// <param name="xml">XML string to indent.</param>
        /// <returns>A standard indented xml string.</returns>
        internal static string GetNiceXmlString(string xml)
        {
            XmlDocument doc = new XmlDocument();
            // LoadXml throws if the input is not well-formed XML.
            doc.LoadXml(xml);

            using (StringWriter sw = new StringWriter())
            {
                XmlTextWriter tx = new XmlTextWriter(sw);
                tx.Formatting = Formatting.Indented;
                tx.Indentation = 4;
                tx.IndentChar = '\t';

                doc.Save(tx);
                tx.Flush();
                return sw.ToString();
            }
        }
    }
}
