/*
 * Wraps an exchange-format XML document in a read-only clipboard data object. The constructor
 * serializes the element once into a UnicodeText entry of an inner DataObject. The exchange format
 * and HTML are answered on request: the first from that stored text, the second by running the
 * text through an XSLT transform and framing the result in the clipboard HTML header. All other
 * formats and Type-based queries go straight to the inner object, and every SetData overload
 * throws, so the contents never change after construction.
 */
using Purl.Net.Exeml;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Xml;
using System.Xml.Xsl;

namespace Zenlelio.Micro.ViewModels {
   internal class ExemlDataObject : IDataObject {
      private readonly DataObject dataObject;

      public ExemlDataObject(Purl.Net.Exeml.IXmlSerializableElement element) {
         // The document is written here, so later changes to the element do not reach the
         // clipboard contents.
         this.dataObject = new DataObject(DataFormats.UnicodeText, element.WriteDocument());
      }

      public object GetData(string format, bool autoConvert) {
         object result;
         if (format == "http://purl.org/NET/exeml/1.0") {
            result = this.dataObject.GetData(DataFormats.UnicodeText);
         } else if (format == DataFormats.Html) {
            // HTML is produced only when conversion is allowed, which matches GetDataPresent
            // reporting it present exactly when autoConvert is true.
            result = autoConvert ? ConvertToHtml() : null;
         } else {
            result = this.dataObject.GetData(format, autoConvert);
         }
         return result;
      }

      public object GetData(Type format) {
         return this.dataObject.GetData(format);
      }

      public object GetData(string format) {
         return GetData(format, true);
      }

      public bool GetDataPresent(string format, bool autoConvert) {
         bool result;
         if (format == "http://purl.org/NET/exeml/1.0") {
            result = true;
         } else if (format == DataFormats.Html) {
            result = autoConvert;
         } else {
            result = this.dataObject.GetDataPresent(format, autoConvert);
         }
         return result;
      }

      public bool GetDataPresent(Type format) {
         return this.dataObject.GetDataPresent(format);
      }

      public bool GetDataPresent(string format) {
         return GetDataPresent(format, true);
      }

      public string[] GetFormats(bool autoConvert) {
         List<string> result = new List<string>();
         // The exchange format comes first and HTML second, both ahead of the inner object's own
         // formats.
         result.Add("http://purl.org/NET/exeml/1.0");
         if (autoConvert) {
            result.Add(DataFormats.Html);
         }
         result.AddRange(this.dataObject.GetFormats(autoConvert));
         return result.ToArray();
      }

      public string[] GetFormats() {
         return GetFormats(true);
      }

      public void SetData(string format, object data, bool autoConvert) {
         throw new NotSupportedException();
      }

      public void SetData(Type format, object data) {
         throw new NotSupportedException();
      }

      public void SetData(string format, object data) {
         throw new NotSupportedException();
      }

      public void SetData(object data) {
         throw new NotSupportedException();
      }

      private object ConvertToHtml() {
         // This falls through to the final branch of GetData, so it reads the stored text directly
         // from the inner object.
         string xml = (string)GetData(DataFormats.UnicodeText);

         // Convert xml to html
         StringBuilder sb = new StringBuilder();
         using (StringReader reader = new StringReader(xml)) {
            using (StringWriter writer = new StringWriter(sb)) {
               // Ensure newlines are '\n' only
               writer.NewLine = "\n";
               ExemlToHtmlConverter.Transformer.Transform(XmlReader.Create(reader), null, writer);
            }
         }
         string html = sb.ToString();

         // Everything up to and including the start marker is exactly 96 characters, which is why
         // StartFragment is 96. The ten-digit padding keeps that length fixed whatever the end
         // offset is: a fragment of 150 UTF-8 bytes gives EndFragment:0000000246.
         sb = new StringBuilder("Version:1.0\nStartHTML:-1\nEndHTML:-1\nStartFragment:96\nEndFragment:");
         sb.AppendFormat("{0:D10}", 96 + Encoding.UTF8.GetByteCount(html));
         sb.Append("\n<!--StartFragment-->");
         sb.Append(html);
         sb.AppendLine("<!--EndFragment-->");

         return sb.ToString();
      }
   }
}
