/*
 * Turns region-of-interest XML into shape objects by recursive descent over an XmlReader that is
 * positioned on each element in turn. The union reader collects Shape children into an array. The
 * shape reader reads the styling attributes, then sends each child element to the matching
 * geometry reader (line, text, polyline, point, rectangle, path, ellipse or mask) and stores the
 * single result in Item. The mask reader collects BinData children the same way the union collects
 * shapes. Enumerated style attributes go through the string-to-enum readers, which throw on any
 * unmatched text. Every element reader follows the same order: the xsi:type and xsi:nil checks,
 * then the attributes, then the child content up to the end tag. Each one leaves the reader just
 * past its element.
 */
using System.Xml;
using System.Xml.Serialization;

namespace Zenlelio.Micro.Processing.OMESerialization
{
	/// <summary>
	/// Reads the OME schema types from XML.
	/// </summary>
	internal partial class XmlSerializationReaderOmeSchema : XmlSerializationReader
	{
		#region Shape items

		/// <summary>
		/// Reads a text shape item.
		/// </summary>
		private OMESchemaText Read101_OMESchemaText(bool isNullable, bool checkType)
		{
			// This preamble is shared by every element reader. GetXsiType runs while the reader is
			// still on the start tag, before ReadNull can skip a nil element. Any xsi:type other
			// than the id6_Item name in the id19_Item namespace throws, even on a nil element.
			XmlQualifiedName xsiType = checkType ? GetXsiType() : null;
			bool isNull = false;
			if (isNullable)
			{
				isNull = ReadNull();
			}
			// The shape reader always calls the geometry readers with isNullable false, so for
			// them ReadNull is never consulted and an xsi:nil geometry is read like an ordinary
			// element.
			if (checkType && xsiType != null)
			{
				if (xsiType.Name != id6_Item || xsiType.Namespace != id19_Item)
				{
					throw CreateUnknownTypeException(xsiType);
				}
			}
			// Null comes back only when the caller allowed nil and the element carried it.
			// ReadNull has already moved past the element, so nothing more is read.
			if (isNull)
			{
				return null;
			}

			OMESchemaText text = new OMESchemaText();
			// Slot 0 tracks the Value child element, and slots 1 and 2 track the X and Y
			// attributes. Once a slot is set, a repeat match falls through to UnknownNode instead
			// of overwriting the value.
			bool[] read = new bool[3];
			while (Reader.MoveToNextAttribute())
			{
				if (!read[1] && Reader.LocalName == id143_X && Reader.NamespaceURI == id6_Item)
				{
					// XmlConvert.ToSingle uses invariant XML number syntax. So "1.5" and "INF"
					// parse, but "1,5" throws a FormatException that aborts the whole read.
					text.X = XmlConvert.ToSingle(Reader.Value);
					read[1] = true;
				}
				else if (!read[2] && Reader.LocalName == id144_Y && Reader.NamespaceURI == id6_Item)
				{
					text.Y = XmlConvert.ToSingle(Reader.Value);
					read[2] = true;
				}
				else if (!IsXmlnsAttribute(Reader.Name))
				{
					// Namespace declarations also arrive as attributes and are passed over
					// silently. Any other unmatched attribute is reported together with the names
					// this element accepts.
					UnknownNode(text, ":X, :Y");
				}
			}
			// The attribute loop leaves the reader on the last attribute. The reader must move
			// back to the element before IsEmptyElement and ReadStartElement give answers about
			// the element itself.
			Reader.MoveToElement();
			// A self-closing element has no end tag, so it is skipped instead of calling
			// ReadEndElement. Value then stays unset and only X and Y may hold data.
			if (Reader.IsEmptyElement)
			{
				Reader.Skip();
				return text;
			}

			// This steps inside the element, and MoveToContent passes whitespace and comments so
			// that the loop sees the first real node.
			Reader.ReadStartElement();
			Reader.MoveToContent();
			int iterations = 0;
			int readerCount = ReaderCount;
			// The loop ends at the parent's end tag, or at None if the input runs out. Each pass
			// must consume one node, either by reading it or by letting UnknownNode skip it.
			while (Reader.NodeType != XmlNodeType.EndElement && Reader.NodeType != XmlNodeType.None)
			{
				if (Reader.NodeType == XmlNodeType.Element && !read[0] && Reader.LocalName == id145_Value && Reader.NamespaceURI == id19_Item)
				{
					// ReadElementString accepts text content only, so a Value element that holds
					// child elements throws. A second Value element is reported rather than
					// replacing the first.
					text.Value = Reader.ReadElementString();
					read[0] = true;
				}
				else
				{
					UnknownNode(text, "http://www.openmicroscopy.org/Schemas/ROI/2010-06:Value");
				}
				Reader.MoveToContent();
				// CheckReaderCount compares ReaderCount with the count recorded in readerCount so
				// that a pass which stops advancing the reader can be caught instead of looping
				// forever.
				CheckReaderCount(ref iterations, ref readerCount);
			}
			// This consumes the closing tag, so the caller resumes at the next sibling.
			ReadEndElement();
			return text;
		}

		/// <summary>
		/// Reads a polyline shape item.
		/// </summary>
		private OMESchemaPolyline Read102_OMESchemaPolyline(bool isNullable, bool checkType)
		{
			XmlQualifiedName xsiType = checkType ? GetXsiType() : null;
			bool isNull = false;
			if (isNullable)
			{
				isNull = ReadNull();
			}
			if (checkType && xsiType != null)
			{
				if (xsiType.Name != id6_Item || xsiType.Namespace != id19_Item)
				{
					throw CreateUnknownTypeException(xsiType);
				}
			}
			if (isNull)
			{
				return null;
			}

			OMESchemaPolyline polyline = new OMESchemaPolyline();
			// There is one slot per attribute and none for child content, because this element
			// takes no children.
			bool[] read = new bool[2];
			while (Reader.MoveToNextAttribute())
			{
				if (!read[0] && Reader.LocalName == id148_Points && Reader.NamespaceURI == id6_Item)
				{
					// Points is kept as the raw attribute string. No coordinate parsing or
					// validation happens here.
					polyline.Points = Reader.Value;
					read[0] = true;
				}
				else if (!read[1] && Reader.LocalName == id149_Closed && Reader.NamespaceURI == id6_Item)
				{
					// XmlConvert.ToBoolean accepts true, false, 1 and 0. So Closed="1" gives true,
					// while Closed="yes" throws.
					polyline.Closed = XmlConvert.ToBoolean(Reader.Value);
					read[1] = true;
				}
				else if (!IsXmlnsAttribute(Reader.Name))
				{
					UnknownNode(polyline, ":Points, :Closed");
				}
			}
			Reader.MoveToElement();
			if (Reader.IsEmptyElement)
			{
				Reader.Skip();
				return polyline;
			}

			Reader.ReadStartElement();
			Reader.MoveToContent();
			int iterations = 0;
			int readerCount = ReaderCount;
			// No child content is expected. Every node met here, stray text included, goes to
			// UnknownNode, which reports it and skips past it.
			while (Reader.NodeType != XmlNodeType.EndElement && Reader.NodeType != XmlNodeType.None)
			{
				UnknownNode(polyline, "");
				Reader.MoveToContent();
				CheckReaderCount(ref iterations, ref readerCount);
			}
			ReadEndElement();
			return polyline;
		}

		/// <summary>
		/// Reads a point shape item.
		/// </summary>
		private OMESchemaPoint Read103_OMESchemaPoint(bool isNullable, bool checkType)
		{
			XmlQualifiedName xsiType = checkType ? GetXsiType() : null;
			bool isNull = false;
			if (isNullable)
			{
				isNull = ReadNull();
			}
			if (checkType && xsiType != null)
			{
				if (xsiType.Name != id6_Item || xsiType.Namespace != id19_Item)
				{
					throw CreateUnknownTypeException(xsiType);
				}
			}
			if (isNull)
			{
				return null;
			}

			OMESchemaPoint point = new OMESchemaPoint();
			// A point has no child element to track, so the X and Y flags use slots 0 and 1,
			// unlike the text reader.
			bool[] read = new bool[2];
			while (Reader.MoveToNextAttribute())
			{
				if (!read[0] && Reader.LocalName == id143_X && Reader.NamespaceURI == id6_Item)
				{
					point.X = XmlConvert.ToSingle(Reader.Value);
					read[0] = true;
				}
				else if (!read[1] && Reader.LocalName == id144_Y && Reader.NamespaceURI == id6_Item)
				{
					point.Y = XmlConvert.ToSingle(Reader.Value);
					read[1] = true;
				}
				else if (!IsXmlnsAttribute(Reader.Name))
				{
					UnknownNode(point, ":X, :Y");
				}
			}
			Reader.MoveToElement();
			if (Reader.IsEmptyElement)
			{
				Reader.Skip();
				return point;
			}

			Reader.ReadStartElement();
			Reader.MoveToContent();
			int iterations = 0;
			int readerCount = ReaderCount;
			while (Reader.NodeType != XmlNodeType.EndElement && Reader.NodeType != XmlNodeType.None)
			{
				UnknownNode(point, "");
				Reader.MoveToContent();
				CheckReaderCount(ref iterations, ref readerCount);
			}
			ReadEndElement();
			return point;
		}

		/// <summary>
		/// Reads a rectangle shape item.
		/// </summary>
		private OMESchemaRectangle Read104_OMESchemaRectangle(bool isNullable, bool checkType)
		{
			XmlQualifiedName xsiType = checkType ? GetXsiType() : null;
			bool isNull = false;
			if (isNullable)
			{
				isNull = ReadNull();
			}
			if (checkType && xsiType != null)
			{
				if (xsiType.Name != id6_Item || xsiType.Namespace != id19_Item)
				{
					throw CreateUnknownTypeException(xsiType);
				}
			}
			if (isNull)
			{
				return null;
			}

			OMESchemaRectangle rectangle = new OMESchemaRectangle();
			// There are four slots, one per attribute. Any subset may appear in any order, and
			// missing attributes leave whatever value the new object already holds.
			bool[] read = new bool[4];
			while (Reader.MoveToNextAttribute())
			{
				if (!read[0] && Reader.LocalName == id143_X && Reader.NamespaceURI == id6_Item)
				{
					rectangle.X = XmlConvert.ToSingle(Reader.Value);
					read[0] = true;
				}
				else if (!read[1] && Reader.LocalName == id144_Y && Reader.NamespaceURI == id6_Item)
				{
					rectangle.Y = XmlConvert.ToSingle(Reader.Value);
					read[1] = true;
				}
				else if (!read[2] && Reader.LocalName == id146_Width && Reader.NamespaceURI == id6_Item)
				{
					rectangle.Width = XmlConvert.ToSingle(Reader.Value);
					read[2] = true;
				}
				else if (!read[3] && Reader.LocalName == id147_Height && Reader.NamespaceURI == id6_Item)
				{
					rectangle.Height = XmlConvert.ToSingle(Reader.Value);
					read[3] = true;
				}
				else if (!IsXmlnsAttribute(Reader.Name))
				{
					// An unknown attribute is reported but does not stop the read, so the
					// remaining known attributes after it are still taken.
					UnknownNode(rectangle, ":X, :Y, :Width, :Height");
				}
			}
			Reader.MoveToElement();
			if (Reader.IsEmptyElement)
			{
				Reader.Skip();
				return rectangle;
			}

			Reader.ReadStartElement();
			Reader.MoveToContent();
			int iterations = 0;
			int readerCount = ReaderCount;
			while (Reader.NodeType != XmlNodeType.EndElement && Reader.NodeType != XmlNodeType.None)
			{
				UnknownNode(rectangle, "");
				Reader.MoveToContent();
				CheckReaderCount(ref iterations, ref readerCount);
			}
			ReadEndElement();
			return rectangle;
		}

		/// <summary>
		/// Reads a path shape item.
		/// </summary>
		private OMESchemaPath Read105_OMESchemaPath(bool isNullable, bool checkType)
		{
			XmlQualifiedName xsiType = checkType ? GetXsiType() : null;
			bool isNull = false;
			if (isNullable)
			{
				isNull = ReadNull();
			}
			if (checkType && xsiType != null)
			{
				if (xsiType.Name != id6_Item || xsiType.Namespace != id19_Item)
				{
					throw CreateUnknownTypeException(xsiType);
				}
			}
			if (isNull)
			{
				return null;
			}

			OMESchemaPath path = new OMESchemaPath();
			bool[] read = new bool[1];
			while (Reader.MoveToNextAttribute())
			{
				if (!read[0] && Reader.LocalName == id150_Definition && Reader.NamespaceURI == id6_Item)
				{
					// Definition is kept as raw text and is not parsed into segments here.
					path.Definition = Reader.Value;
					read[0] = true;
				}
				else if (!IsXmlnsAttribute(Reader.Name))
				{
					UnknownNode(path, ":Definition");
				}
			}
			Reader.MoveToElement();
			if (Reader.IsEmptyElement)
			{
				Reader.Skip();
				return path;
			}

			Reader.ReadStartElement();
			Reader.MoveToContent();
			int iterations = 0;
			int readerCount = ReaderCount;
			while (Reader.NodeType != XmlNodeType.EndElement && Reader.NodeType != XmlNodeType.None)
			{
				UnknownNode(path, "");
				Reader.MoveToContent();
				CheckReaderCount(ref iterations, ref readerCount);
			}
			ReadEndElement();
			return path;
		}

		/// <summary>
		/// Reads an ellipse shape item.
		/// </summary>
		private OMESchemaEllipse Read106_OMESchemaEllipse(bool isNullable, bool checkType)
		{
			XmlQualifiedName xsiType = checkType ? GetXsiType() : null;
			bool isNull = false;
			if (isNullable)
			{
				isNull = ReadNull();
			}
			if (checkType && xsiType != null)
			{
				if (xsiType.Name != id6_Item || xsiType.Namespace != id19_Item)
				{
					throw CreateUnknownTypeException(xsiType);
				}
			}
			if (isNull)
			{
				return null;
			}

			OMESchemaEllipse ellipse = new OMESchemaEllipse();
			bool[] read = new bool[4];
			while (Reader.MoveToNextAttribute())
			{
				if (!read[0] && Reader.LocalName == id143_X && Reader.NamespaceURI == id6_Item)
				{
					ellipse.X = XmlConvert.ToSingle(Reader.Value);
					read[0] = true;
				}
				else if (!read[1] && Reader.LocalName == id144_Y && Reader.NamespaceURI == id6_Item)
				{
					ellipse.Y = XmlConvert.ToSingle(Reader.Value);
					read[1] = true;
				}
				else if (!read[2] && Reader.LocalName == id158_RadiusX && Reader.NamespaceURI == id6_Item)
				{
					// The radii are parsed like the coordinates. No sign or range check is made,
					// so a negative radius is passed through as read.
					ellipse.RadiusX = XmlConvert.ToSingle(Reader.Value);
					read[2] = true;
				}
				else if (!read[3] && Reader.LocalName == id159_RadiusY && Reader.NamespaceURI == id6_Item)
				{
					ellipse.RadiusY = XmlConvert.ToSingle(Reader.Value);
					read[3] = true;
				}
				else if (!IsXmlnsAttribute(Reader.Name))
				{
					UnknownNode(ellipse, ":X, :Y, :RadiusX, :RadiusY");
				}
			}
			Reader.MoveToElement();
			if (Reader.IsEmptyElement)
			{
				Reader.Skip();
				return ellipse;
			}

			Reader.ReadStartElement();
			Reader.MoveToContent();
			int iterations = 0;
			int readerCount = ReaderCount;
			while (Reader.NodeType != XmlNodeType.EndElement && Reader.NodeType != XmlNodeType.None)
			{
				UnknownNode(ellipse, "");
				Reader.MoveToContent();
				CheckReaderCount(ref iterations, ref readerCount);
			}
			ReadEndElement();
			return ellipse;
		}

		/// <summary>
		/// Reads a mask shape item with its binary data.
		/// </summary>
		private OMESchemaMask Read107_OMESchemaMask(bool isNullable, bool checkType)
		{
			XmlQualifiedName xsiType = checkType ? GetXsiType() : null;
			bool isNull = false;
			if (isNullable)
			{
				isNull = ReadNull();
			}
			if (checkType && xsiType != null)
			{
				if (xsiType.Name != id6_Item || xsiType.Namespace != id19_Item)
				{
					throw CreateUnknownTypeException(xsiType);
				}
			}
			if (isNull)
			{
				return null;
			}

			OMESchemaMask mask = new OMESchemaMask();
			// BinData children are gathered in a growable buffer. EnsureArrayIndex allocates 32
			// slots on first use and doubles the buffer when it is full, and binDataCount counts
			// the slots filled.
			OMESchemaBinData[] binData = null;
			int binDataCount = 0;
			// Slots 1 to 4 track the four attributes. BinData needs no flag, because repeated
			// BinData children are collected rather than refused.
			bool[] read = new bool[5];
			while (Reader.MoveToNextAttribute())
			{
				if (!read[1] && Reader.LocalName == id143_X && Reader.NamespaceURI == id6_Item)
				{
					mask.X = XmlConvert.ToSingle(Reader.Value);
					read[1] = true;
				}
				else if (!read[2] && Reader.LocalName == id144_Y && Reader.NamespaceURI == id6_Item)
				{
					mask.Y = XmlConvert.ToSingle(Reader.Value);
					read[2] = true;
				}
				else if (!read[3] && Reader.LocalName == id146_Width && Reader.NamespaceURI == id6_Item)
				{
					mask.Width = XmlConvert.ToSingle(Reader.Value);
					read[3] = true;
				}
				else if (!read[4] && Reader.LocalName == id147_Height && Reader.NamespaceURI == id6_Item)
				{
					mask.Height = XmlConvert.ToSingle(Reader.Value);
					read[4] = true;
				}
				else if (!IsXmlnsAttribute(Reader.Name))
				{
					UnknownNode(mask, ":X, :Y, :Width, :Height");
				}
			}
			Reader.MoveToElement();
			if (Reader.IsEmptyElement)
			{
				Reader.Skip();
				// With no children the buffer is still null, and ShrinkArray with isNullable true
				// returns null. So a self-closing mask gets a null BinData, not an empty array.
				mask.BinData = (OMESchemaBinData[])ShrinkArray(binData, binDataCount, typeof(OMESchemaBinData), true);
				return mask;
			}

			Reader.ReadStartElement();
			Reader.MoveToContent();
			int iterations = 0;
			int readerCount = ReaderCount;
			while (Reader.NodeType != XmlNodeType.EndElement && Reader.NodeType != XmlNodeType.None)
			{
				if (Reader.NodeType == XmlNodeType.Element && Reader.LocalName == id68_BinData && Reader.NamespaceURI == id67_Item)
				{
					// Each BinData child is handed to Read61_OMESchemaBinData, which consumes the
					// whole element. For example, three children leave a 32-slot buffer with
					// binDataCount 3.
					binData = (OMESchemaBinData[])EnsureArrayIndex(binData, binDataCount, typeof(OMESchemaBinData));
					binData[binDataCount++] = Read61_OMESchemaBinData(false, true);
				}
				else
				{
					UnknownNode(mask, "http://www.openmicroscopy.org/Schemas/BinaryFile/2010-06:BinData");
				}
				Reader.MoveToContent();
				CheckReaderCount(ref iterations, ref readerCount);
			}
			// This trims the buffer to binDataCount, copying 3 of the 32 slots in the example
			// above. A mask with content but no BinData also ends up null here.
			mask.BinData = (OMESchemaBinData[])ShrinkArray(binData, binDataCount, typeof(OMESchemaBinData), true);
			ReadEndElement();
			return mask;
		}

		#endregion

		#region Enumerations

		/// <summary>
		/// Reads a fill rule value.
		/// </summary>
		private ShapeFillRule Read108_ShapeFillRule(string s)
		{
			// Matching is exact and case-sensitive. "EvenOdd" maps to a member, while "evenodd" or
			// a padded " EvenOdd" falls through to the exception.
			switch (s)
			{
				case "EvenOdd":
					return ShapeFillRule.EvenOdd;
				case "NonZero":
					return ShapeFillRule.NonZero;
			}
			// Unmatched text throws instead of falling back to a default, which aborts the
			// enclosing shape read.
			throw CreateUnknownConstantException(s, typeof(ShapeFillRule));
		}

		/// <summary>
		/// Reads a line cap value.
		/// </summary>
		private ShapeLineCap Read109_ShapeLineCap(string s)
		{
			switch (s)
			{
				case "Butt":
					return ShapeLineCap.Butt;
				// "Square" is also a marker name, but here it returns the ShapeLineCap member.
				// Each reader maps only into its own enum.
				case "Line":
					return ShapeLineCap.Line;
				case "Square":
					return ShapeLineCap.Square;
			}
			throw CreateUnknownConstantException(s, typeof(ShapeLineCap));
		}

		/// <summary>
		/// Reads a marker value.
		/// </summary>
		private Marker Read110_Marker(string s)
		{
			switch (s)
			{
				case "Arrow":
					return Marker.Arrow;
				case "Circle":
					return Marker.Circle;
				case "Square":
					return Marker.Square;
			}
			// This reader serves both MarkerStart and MarkerEnd, and each attribute is converted
			// independently.
			throw CreateUnknownConstantException(s, typeof(Marker));
		}

		/// <summary>
		/// Reads a font family value.
		/// </summary>
		private ShapeFontFamily Read111_ShapeFontFamily(string s)
		{
			switch (s)
			{
				case "Arial":
					return ShapeFontFamily.Arial;
				case "Courier":
					return ShapeFontFamily.Courier;
				case "Helvetica":
					return ShapeFontFamily.Helvetica;
				// The family must be written as one token with no spaces. A spaced "Times New
				// Roman" throws.
				case "TimesNewRoman":
					return ShapeFontFamily.TimesNewRoman;
			}
			throw CreateUnknownConstantException(s, typeof(ShapeFontFamily));
		}

		/// <summary>
		/// Reads a font style value.
		/// </summary>
		private ShapeFontStyle Read112_ShapeFontStyle(string s)
		{
			switch (s)
			{
				case "Bold":
					return ShapeFontStyle.Bold;
				// BoldItalic is a single token. Writing the two styles any other way, such as
				// "Bold Italic", throws.
				case "BoldItalic":
					return ShapeFontStyle.BoldItalic;
				case "Italic":
					return ShapeFontStyle.Italic;
				case "Regular":
					return ShapeFontStyle.Regular;
			}
			throw CreateUnknownConstantException(s, typeof(ShapeFontStyle));
		}

		#endregion

		#region ROI

		/// <summary>
		/// Reads a reference to a region of interest.
		/// </summary>
		private OMESchemaROIRef Read11_OMESchemaROIRef(bool isNullable, bool checkType)
		{
			XmlQualifiedName xsiType = checkType ? GetXsiType() : null;
			bool isNull = false;
			if (isNullable)
			{
				isNull = ReadNull();
			}
			if (checkType && xsiType != null)
			{
				if (xsiType.Name != id6_Item || xsiType.Namespace != id19_Item)
				{
					throw CreateUnknownTypeException(xsiType);
				}
			}
			if (isNull)
			{
				return null;
			}

			OMESchemaROIRef roiRef = new OMESchemaROIRef();
			bool[] read = new bool[1];
			while (Reader.MoveToNextAttribute())
			{
				if (!read[0] && Reader.LocalName == id129_ID && Reader.NamespaceURI == id6_Item)
				{
					// ID is stored as text. Nothing here checks that it refers to an existing
					// region.
					roiRef.ID = Reader.Value;
					read[0] = true;
				}
				else if (!IsXmlnsAttribute(Reader.Name))
				{
					UnknownNode(roiRef, ":ID");
				}
			}
			Reader.MoveToElement();
			if (Reader.IsEmptyElement)
			{
				Reader.Skip();
				return roiRef;
			}

			Reader.ReadStartElement();
			Reader.MoveToContent();
			int iterations = 0;
			int readerCount = ReaderCount;
			while (Reader.NodeType != XmlNodeType.EndElement && Reader.NodeType != XmlNodeType.None)
			{
				// A region reference takes no child content, so any node inside it is reported and
				// skipped.
				UnknownNode(roiRef, "");
				Reader.MoveToContent();
				CheckReaderCount(ref iterations, ref readerCount);
			}
			ReadEndElement();
			return roiRef;
		}

		/// <summary>
		/// Reads a shape with its style attributes and its geometry item.
		/// </summary>
		private OMESchemaShape Read113_OMESchemaShape(bool isNullable, bool checkType)
		{
			XmlQualifiedName xsiType = checkType ? GetXsiType() : null;
			bool isNull = false;
			if (isNullable)
			{
				isNull = ReadNull();
			}
			if (checkType && xsiType != null)
			{
				if (xsiType.Name != id6_Item || xsiType.Namespace != id19_Item)
				{
					throw CreateUnknownTypeException(xsiType);
				}
			}
			if (isNull)
			{
				return null;
			}

			OMESchemaShape shape = new OMESchemaShape();
			// There are twenty slots. Slot 0 is shared by all eight geometry children, slot 1 is
			// for Description, and slots 2 to 19 are for the attributes in the order they are
			// tested below.
			bool[] read = new bool[20];
			while (Reader.MoveToNextAttribute())
			{
				if (!read[2] && Reader.LocalName == id126_Name && Reader.NamespaceURI == id6_Item)
				{
					shape.Name = Reader.Value;
					read[2] = true;
				}
				else if (!read[3] && Reader.LocalName == id160_Fill && Reader.NamespaceURI == id6_Item)
				{
					// Value-typed attributes also set their Specified flag, so a Fill of 0 that
					// was present can be told from one that was absent. String attributes such as
					// Name need no flag.
					shape.Fill = XmlConvert.ToInt32(Reader.Value);
					shape.FillSpecified = true;
					read[3] = true;
				}
				else if (!read[4] && Reader.LocalName == id161_FillRule && Reader.NamespaceURI == id6_Item)
				{
					// An unknown FillRule text throws from Read108_ShapeFillRule, whereas an
					// unknown attribute name is only reported.
					shape.FillRule = Read108_ShapeFillRule(Reader.Value);
					shape.FillRuleSpecified = true;
					read[4] = true;
				}
				else if (!read[5] && Reader.LocalName == id162_Stroke && Reader.NamespaceURI == id6_Item)
				{
					shape.Stroke = XmlConvert.ToInt32(Reader.Value);
					shape.StrokeSpecified = true;
					read[5] = true;
				}
				else if (!read[6] && Reader.LocalName == id163_StrokeWidth && Reader.NamespaceURI == id6_Item)
				{
					shape.StrokeWidth = XmlConvert.ToSingle(Reader.Value);
					shape.StrokeWidthSpecified = true;
					read[6] = true;
				}
				else if (!read[7] && Reader.LocalName == id164_StrokeDashArray && Reader.NamespaceURI == id6_Item)
				{
					// The dash pattern is kept as the raw attribute string and is not split into
					// lengths here.
					shape.StrokeDashArray = Reader.Value;
					read[7] = true;
				}
				else if (!read[8] && Reader.LocalName == id165_LineCap && Reader.NamespaceURI == id6_Item)
				{
					shape.LineCap = Read109_ShapeLineCap(Reader.Value);
					shape.LineCapSpecified = true;
					read[8] = true;
				}
				else if (!read[9] && Reader.LocalName == id166_MarkerStart && Reader.NamespaceURI == id6_Item)
				{
					shape.MarkerStart = Read110_Marker(Reader.Value);
					shape.MarkerStartSpecified = true;
					read[9] = true;
				}
				else if (!read[10] && Reader.LocalName == id167_MarkerEnd && Reader.NamespaceURI == id6_Item)
				{
					shape.MarkerEnd = Read110_Marker(Reader.Value);
					shape.MarkerEndSpecified = true;
					read[10] = true;
				}
				else if (!read[11] && Reader.LocalName == id168_Label && Reader.NamespaceURI == id6_Item)
				{
					shape.Label = Reader.Value;
					read[11] = true;
				}
				else if (!read[12] && Reader.LocalName == id169_FontFamily && Reader.NamespaceURI == id6_Item)
				{
					shape.FontFamily = Read111_ShapeFontFamily(Reader.Value);
					shape.FontFamilySpecified = true;
					read[12] = true;
				}
				else if (!read[13] && Reader.LocalName == id170_FontSize && Reader.NamespaceURI == id6_Item)
				{
					// ToInt32 rejects decimals, so FontSize="10.5" throws a FormatException. A
					// value outside the Int32 range throws an OverflowException.
					shape.FontSize = XmlConvert.ToInt32(Reader.Value);
					shape.FontSizeSpecified = true;
					read[13] = true;
				}
				else if (!read[14] && Reader.LocalName == id171_FontStyle && Reader.NamespaceURI == id6_Item)
				{
					shape.FontStyle = Read112_ShapeFontStyle(Reader.Value);
					shape.FontStyleSpecified = true;
					read[14] = true;
				}
				else if (!read[15] && Reader.LocalName == id129_ID && Reader.NamespaceURI == id6_Item)
				{
					shape.ID = Reader.Value;
					read[15] = true;
				}
				else if (!read[16] && Reader.LocalName == id172_TheZ && Reader.NamespaceURI == id6_Item)
				{
					// TheZ, TheT and TheC are parsed as Int32 with no lower-bound check here. Each
					// has its own Specified flag, so an absent index differs from index 0.
					shape.TheZ = XmlConvert.ToInt32(Reader.Value);
					shape.TheZSpecified = true;
					read[16] = true;
				}
				else if (!read[17] && Reader.LocalName == id173_TheT && Reader.NamespaceURI == id6_Item)
				{
					shape.TheT = XmlConvert.ToInt32(Reader.Value);
					shape.TheTSpecified = true;
					read[17] = true;
				}
				else if (!read[18] && Reader.LocalName == id174_TheC && Reader.NamespaceURI == id6_Item)
				{
					shape.TheC = XmlConvert.ToInt32(Reader.Value);
					shape.TheCSpecified = true;
					read[18] = true;
				}
				else if (!read[19] && Reader.LocalName == id175_Transform && Reader.NamespaceURI == id6_Item)
				{
					// Transform is kept as the raw attribute text, unparsed.
					shape.Transform = Reader.Value;
					read[19] = true;
				}
				else if (!IsXmlnsAttribute(Reader.Name))
				{
					UnknownNode(shape, ":Name, :Fill, :FillRule, :Stroke, :StrokeWidth, :StrokeDashArray, :LineCap, :MarkerStart, :MarkerEnd, :Label, :FontFamily, :FontSize, :FontStyle, :ID, :TheZ, :TheT, :TheC, :Transform");
				}
			}
			Reader.MoveToElement();
			if (Reader.IsEmptyElement)
			{
				Reader.Skip();
				return shape;
			}

			// This one list is passed to UnknownNode for every stray node in the content loop,
			// whether it is an element or not.
			const string expectedElements = "http://www.openmicroscopy.org/Schemas/ROI/2010-06:Line, http://www.openmicroscopy.org/Schemas/ROI/2010-06:Text, http://www.openmicroscopy.org/Schemas/ROI/2010-06:Polyline, http://www.openmicroscopy.org/Schemas/ROI/2010-06:Point, http://www.openmicroscopy.org/Schemas/ROI/2010-06:Rectangle, http://www.openmicroscopy.org/Schemas/ROI/2010-06:Path, http://www.openmicroscopy.org/Schemas/ROI/2010-06:Ellipse, http://www.openmicroscopy.org/Schemas/ROI/2010-06:Mask, http://www.openmicroscopy.org/Schemas/ROI/2010-06:Description";

			Reader.ReadStartElement();
			Reader.MoveToContent();
			int iterations = 0;
			int readerCount = ReaderCount;
			while (Reader.NodeType != XmlNodeType.EndElement && Reader.NodeType != XmlNodeType.None)
			{
				// Nodes that are not elements, such as stray text, go straight to the outer else
				// branch and are skipped there.
				if (Reader.NodeType == XmlNodeType.Element)
				{
					// Every geometry branch tests read[0], so only the first geometry child is
					// kept. For example, a Rectangle followed by a Point sets Item to the
					// rectangle and reports the Point.
					if (!read[0] && Reader.LocalName == id107_Line && Reader.NamespaceURI == id19_Item)
					{
						shape.Item = Read100_OMESchemaLine(false, true);
						read[0] = true;
					}
					else if (!read[0] && Reader.LocalName == id113_Text && Reader.NamespaceURI == id19_Item)
					{
						shape.Item = Read101_OMESchemaText(false, true);
						read[0] = true;
					}
					else if (!read[0] && Reader.LocalName == id111_Polyline && Reader.NamespaceURI == id19_Item)
					{
						shape.Item = Read102_OMESchemaPolyline(false, true);
						read[0] = true;
					}
					else if (!read[0] && Reader.LocalName == id110_Point && Reader.NamespaceURI == id19_Item)
					{
						shape.Item = Read103_OMESchemaPoint(false, true);
						read[0] = true;
					}
					else if (!read[0] && Reader.LocalName == id112_Rectangle && Reader.NamespaceURI == id19_Item)
					{
						shape.Item = Read104_OMESchemaRectangle(false, true);
						read[0] = true;
					}
					else if (!read[0] && Reader.LocalName == id109_Path && Reader.NamespaceURI == id19_Item)
					{
						shape.Item = Read105_OMESchemaPath(false, true);
						read[0] = true;
					}
					else if (!read[0] && Reader.LocalName == id106_Ellipse && Reader.NamespaceURI == id19_Item)
					{
						shape.Item = Read106_OMESchemaEllipse(false, true);
						read[0] = true;
					}
					else if (!read[0] && Reader.LocalName == id108_Mask && Reader.NamespaceURI == id19_Item)
					{
						shape.Item = Read107_OMESchemaMask(false, true);
						read[0] = true;
					}
					else if (!read[1] && Reader.LocalName == id127_Description && Reader.NamespaceURI == id19_Item)
					{
						// Description may come before or after the geometry, because the order of
						// child elements is not enforced. A second Description is reported.
						shape.Description = Reader.ReadElementString();
						read[1] = true;
					}
					else
					{
						UnknownNode(shape, expectedElements);
					}
				}
				else
				{
					UnknownNode(shape, expectedElements);
				}
				Reader.MoveToContent();
				CheckReaderCount(ref iterations, ref readerCount);
			}
			// An empty shape returns early above with Item and Description still unset. Here,
			// after the content loop, Item holds the first geometry found, if any.
			ReadEndElement();
			return shape;
		}

		/// <summary>
		/// Reads the union of shapes of a region of interest.
		/// </summary>
		private OMESchemaROIUnion Read114_OMESchemaROIUnion(bool isNullable, bool checkType)
		{
			XmlQualifiedName xsiType = checkType ? GetXsiType() : null;
			bool isNull = false;
			if (isNullable)
			{
				isNull = ReadNull();
			}
			if (checkType && xsiType != null)
			{
				if (xsiType.Name != id6_Item || xsiType.Namespace != id19_Item)
				{
					throw CreateUnknownTypeException(xsiType);
				}
			}
			if (isNull)
			{
				return null;
			}

			OMESchemaROIUnion union = new OMESchemaROIUnion();
			// Shapes are collected the same way as mask BinData: grown by EnsureArrayIndex,
			// counted by shapeCount, and trimmed by ShrinkArray.
			OMESchemaShape[] shapes = null;
			int shapeCount = 0;
			while (Reader.MoveToNextAttribute())
			{
				// A union takes no attributes, so every attribute except namespace declarations is
				// reported with no list of expected names.
				if (!IsXmlnsAttribute(Reader.Name))
				{
					UnknownNode(union);
				}
			}
			Reader.MoveToElement();
			if (Reader.IsEmptyElement)
			{
				Reader.Skip();
				// A self-closing union gets a null Shape array rather than an empty one.
				union.Shape = (OMESchemaShape[])ShrinkArray(shapes, shapeCount, typeof(OMESchemaShape), true);
				return union;
			}

			Reader.ReadStartElement();
			Reader.MoveToContent();
			int iterations = 0;
			int readerCount = ReaderCount;
			while (Reader.NodeType != XmlNodeType.EndElement && Reader.NodeType != XmlNodeType.None)
			{
				// Any number of Shape children are accepted and kept in document order. A nil
				// Shape still produces an object, because Read113_OMESchemaShape is called with
				// isNullable false.
				if (Reader.NodeType == XmlNodeType.Element && Reader.LocalName == id105_Shape && Reader.NamespaceURI == id19_Item)
				{
					shapes = (OMESchemaShape[])EnsureArrayIndex(shapes, shapeCount, typeof(OMESchemaShape));
					shapes[shapeCount++] = Read113_OMESchemaShape(false, true);
				}
				else
				{
					UnknownNode(union, "http://www.openmicroscopy.org/Schemas/ROI/2010-06:Shape");
				}
				Reader.MoveToContent();
				CheckReaderCount(ref iterations, ref readerCount);
			}
			// This trims the buffer to shapeCount. If no Shape child was seen, the result is null
			// here too.
			union.Shape = (OMESchemaShape[])ShrinkArray(shapes, shapeCount, typeof(OMESchemaShape), true);
			ReadEndElement();
			return union;
		}

		#endregion
	}
}
