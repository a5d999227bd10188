namespace Purl.Net.Exeml
{
    using System;
    using System.IO;
    using System.Xml;
    using System.Xml.Xsl;

    /// <summary>Sigleton type class that contains the XSL transformation necessary to convert an eXeml collection into a web-browsable collection of pages.</summary>
    public sealed class ExemlToHtmlConverter
    {
        private readonly XslCompiledTransform transformer = new XslCompiledTransform();
        /// <summary>
        /// Lazy makes the first access build the instance once, even across threads.
        /// </summary>
        private static readonly Lazy<ExemlToHtmlConverter> instance = new Lazy<ExemlToHtmlConverter>(() => new ExemlToHtmlConverter());

        private ExemlToHtmlConverter()
        {
            // The stylesheet is compiled from an embedded resource once and reused for every
            // transformation.
            using (var stream = ExemlCollection.GetResourceStream("exeml-to-html.xsl"))
                this.transformer.Load(XmlReader.Create(stream), null, null);
        }

        /// <summary>Gets the transformation object.</summary>
        public static XslCompiledTransform Transformer { get { return instance.Value.transformer; } }
    }
}
