/*
 * Serializes a metadata segment as the base header, a 256-byte fixed block, the UTF-8 XML and then
 * the raw attachment bytes, and reads it back in that same order. The fixed block holds the XML
 * byte count as an Int32 at offset 0 and the attachment byte count at offset 4; the rest of the
 * block stays zero. XmlSize and AttachmentSize change only in WriteToStream and ReadFromStream, so
 * after Xml or Attachments is set they still show the last written or read sizes.
 */
using System;
using System.IO;
using Zenlelio.Micro.Utilities;

namespace CyriTix.Codecs
{
	public class MetadataSegment : ZisRawSegment
	{
		public const int FixedSize = 256;

		private const int IndexXmlSize = 0;
		private const int IndexAttachmentSize = 4;

		private int xmlSize;
		private int attachmentSize;
		private string xml;
		private byte[] attachments;

		public MetadataSegment()
			: base(SegmentType.Metadata)
		{
		}

		public int XmlSize
		{
			get { return xmlSize; }
		}

		public int AttachmentSize
		{
			get { return attachmentSize; }
		}

		public byte[] Attachments
		{
			get { return attachments; }
			set { attachments = value; }
		}

		public string Xml
		{
			get { return xml; }
			set { xml = value; }
		}

		public void WriteToStream(Stream stream)
		{
			byte[] utf8 = null;
			xmlSize = 0;
			// A null or empty string writes no XML bytes, so it reads back as null rather than "".
			if (!string.IsNullOrEmpty(xml))
			{
				utf8 = XmlDomHelper.XmlToUtf8ByteArray(xml);
				xmlSize = utf8.Length;
			}

			attachmentSize = (attachments == null) ? 0 : attachments.Length;
			// This is the total size passed to the storage check; for example, 1000 XML bytes and
			// 500 attachment bytes give 256 + 500 + 1000 = 1756.
			long size = FixedSize + AttachmentSize + XmlSize;

			EnsureStreamStorage(stream, size);
			WriteHeader(stream);

			var buffer = new byte[FixedSize];
			var bw = new BinaryWriter(new MemoryStream(buffer));
			bw.Seek(IndexXmlSize, SeekOrigin.Begin);
			bw.Write(xmlSize);
			bw.Seek(IndexAttachmentSize, SeekOrigin.Begin);
			bw.Write(attachmentSize);
			stream.Write(buffer, 0, FixedSize);

			if (XmlSize > 0 && utf8 != null)
			{
				stream.Write(utf8, 0, xmlSize);
			}
			if (AttachmentSize > 0)
			{
				stream.Write(attachments, 0, attachments.Length);
			}

			EnsureStreamAlignment(stream);
		}

		public void ReadFromStream(Stream stream)
		{
			ReadHeader(stream);
			var buffer = new byte[FixedSize];
			ReadFully(stream, buffer);

			xmlSize = BitConverter.ToInt32(buffer, IndexXmlSize);
			attachmentSize = BitConverter.ToInt32(buffer, IndexAttachmentSize);

			// A zero or negative count is read as no XML, which leaves Xml null.
			if (XmlSize > 0)
			{
				EnsureAvailable(stream, XmlSize);
				var utf8 = new byte[XmlSize];
				ReadFully(stream, utf8);
				xml = XmlDomHelper.XmlFromUtf8ByteArray(utf8);
			}
			else xml = null;

			if (AttachmentSize > 0)
			{
				EnsureAvailable(stream, AttachmentSize);
				var data = new byte[AttachmentSize];
				ReadFully(stream, data);
				attachments = data;
			}
			else attachments = null;
		}

		private static void EnsureAvailable(Stream stream, int size)
		{
			// Only a seekable stream is checked; on any other stream no check is made here.
			if (stream.CanSeek && size > stream.Length - stream.Position)
				throw new InvalidDataException("Metadata segment size exceeds the available stream data.");
		}
	}
}
