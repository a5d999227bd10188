/*
 * Writes an exchange-format collection as a web page: the collection's XML runs through the
 * library's XSLT transform (the one the clipboard's HTML format uses) into the given file.
 */
using System.IO;
using System.Xml;
using Purl.Net.Exeml;

namespace Zenlelio.Micro.ViewModels
{
	internal static class ExemlCollectionHtmlExtensions
	{
		/// <summary>
		/// Writes <paramref name="collection"/> as HTML to <paramref name="fileName"/>, replacing the file.
		/// </summary>
		public static void ConvertToHtml(this ExemlCollection collection, string fileName)
		{
			using (StringReader reader = new StringReader(collection.WriteDocument()))
			using (StreamWriter writer = new StreamWriter(fileName, false))
			{
				ExemlToHtmlConverter.Transformer.Transform(XmlReader.Create(reader), null, writer);
			}
		}
	}
}
