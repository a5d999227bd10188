/*
 * Reads and writes one shape record as a fixed sequence of OLE stream tokens: an integer tag, a
 * key string, a binary attribute blob with fields at fixed byte offsets, a run of string and
 * integer tokens, a blob of packed double-precision points and a feature string. Shape types are
 * stored in the ZvplShapeType numbering and held in memory in the ZiplShapeType numbering, and
 * Zi2ZvShapeType and Zv2ZiShapeType translate between the two on write and read. ReadFromOleStream
 * fills the public fields and repairs the point lists of some older records according to the low
 * 16 bits of the tag. Only at its end does it convert ShapeSubType and derive ShapeType from it,
 * so during reading ShapeSubType holds the raw stored number. WriteToOleStream emits the tokens in
 * the same order the reader consumes them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

using Zenlelio.Micro.Win32.Storage;

namespace CyriTix.Codecs
{
	partial class ZiplShape: IOleSerializable
	{
		/// <summary>
		/// Numbering found at offset 4 of the stored attribute blob. Values 22 to 31 have no
		/// member, and the measurement members start at 32.
		/// </summary>
		internal enum ZvplShapeType
		{
			/// <summary>
			/// Point
			/// </summary>
			Point = 0,
			/// <summary>
			/// Points
			/// </summary>
			Points = 1,
			/// <summary>
			/// Line
			/// </summary>
			Line = 2,
			/// <summary>
			/// Caliper
			/// </summary>
			Caliper = 3,
			/// <summary>
			/// Caliper 2 from 4 Points
			/// </summary>
			Caliper2 = 4,
			/// <summary>
			/// Caliper 2 from 3 Points
			/// </summary>
			Caliper3 = 5,
			/// <summary>
			/// Caliper 4, 4 Points, still older version, not anymore saved
			/// </summary>
			Caliper4 = 6,
			/// <summary>
			/// Angle3
			/// </summary>
			Angle3 = 7,
			/// <summary>
			/// Angle4
			/// </summary>
			Angle4 = 8,
			/// <summary>
			/// Circle
			/// </summary>
			Circle = 9,
			/// <summary>
			/// Scalebar
			/// </summary>
			Scalebar = 10,
			/// <summary>
			/// Caliper5Text
			/// </summary>
			Caliper5Text = 11,
			/// <summary>
			/// Polyline
			/// </summary>
			Polyline = 12,
			/// <summary>
			/// Rectangle
			/// </summary>
			Rectangle = 13,
			/// <summary>
			/// Rectangle2
			/// </summary>
			Rectangle2 = 14,
			/// <summary>
			/// Ellipse
			/// </summary>
			Ellipse = 15,
			/// <summary>
			/// Polygon
			/// </summary>
			Polygon = 16,
			/// <summary>
			/// Text
			/// </summary>
			Text = 17,
			/// <summary>
			/// Caliper4 from 4 Points
			/// </summary>
			Caliper5 = 18,
			/// <summary>
			/// PolylineSpline
			/// </summary>
			PolylineSpline = 19,
			/// <summary>
			/// PolygonSpline
			/// </summary>
			PolygonSpline = 20,
			/// <summary>
			/// RectangleLUT
			/// </summary>
			RectangleLUT = 21,

			/// <summary>
			/// MeasPoint
			/// </summary>			
			MeasPoint = 32,
			/// <summary>
			/// MeasPoints
			/// </summary>
			MeasPoints = 33,
			/// <summary>
			/// MeasLine
			/// </summary>
			MeasLine = 34,
			/// <summary>
			/// MeasCaliper
			/// </summary>
			MeasCaliper = 35,
			/// <summary>
			/// MeasCaliper2
			/// </summary>
			MeasCaliper2 = 36,
			/// <summary>
			/// MeasCaliper3
			/// </summary>
			MeasCaliper3 = 37,
			/// <summary>
			/// MeasCaliper4, still older version, not anymore saved
			/// </summary>
			MeasCaliper4 = 38,
			/// <summary>
			/// MeasAngle3
			/// </summary>
			MeasAngle3 = 39,
			/// <summary>
			/// MeasAngle4
			/// </summary>
			MeasAngle4 = 40,
			/// <summary>
			/// MeasCircle
			/// </summary>
			MeasCircle = 41,
			/// <summary>
			/// MeasPolyline
			/// </summary>
			MeasPolyline = 42,
			/// <summary>
			/// MeasRectangle
			/// </summary>
			MeasRectangle = 43,
			/// <summary>
			/// MeasRectangle2
			/// </summary>
			MeasRectangle2 = 44,
			/// <summary>
			/// MeasEllipse
			/// </summary>
			MeasEllipse = 45,
			/// <summary>
			/// MeasPolygon
			/// </summary>
			MeasPolygon = 46,
			/// <summary>
			/// MeasCaliper5Text
			/// </summary>
			MeasCaliper5Text = 47,
			/// <summary>
			/// MeasCaliper4 from 4 Points
			/// </summary>
			MeasCaliper5 = 48,
			/// <summary>
			/// MeasPolylineSpline
			/// </summary>
			MeasPolylineSpline = 49,
			/// <summary>
			/// MeasPolygonSpline
			/// </summary>
			MeasPolygonSpline = 50
		}

		/// <summary>
		/// In-memory numbering. Every Meas member equals its base member plus 0x100, for example
		/// MeasPoint 257 = 0x100 | Point 1 and MeasCaliper4 310 = 0x100 | Caliper4 54. This is the
		/// same bit as _AddFeatures, so GetShapeSubType recovers the base type by masking with
		/// _SubTypeMask.
		/// </summary>
		public enum ZiplShapeType
		{
			/// <summary>
			/// This marks an additional feature type in Features.
			/// </summary>
			_AddFeatures = 0x0100,
			Point = 1,
			Points = 2,
			Line = 3,
			Caliper = 4,
			Caliper2 = 5,
			Caliper3 = 6,
			Calipers = 7,
			Calipers2 = 8,
			/// <summary>
			/// Caliper4 and Calipers4 use 54 and 55, outside the run 1 to 32. Both converters pass
			/// them through by number and map them back to themselves.
			/// </summary>
			Caliper4 = 54,
			Calipers4 = 55,
			Scalebar = 9,
			Angle3 = 10,
			Angle4 = 11,
			Circle = 12,
			Circle2 = 13,
			Circle3 = 14,
			Polyline = 15,
			PolylineSpline = 16,
			Rectangle = 17,
			Ellipse = 18,
			Rectangle2 = 19,
			Polygon = 20,
			PolygonSpline = 21,
			Text = 22,
			Polygon2 = 23,
			Text2 = 24,
			_Polygons = 25,
			_Texts = 26,
			_Points = 27,
			Line2 = 28,
			AcquisitionTime = 29,
			ExposureTime = 30,
			MultiChannelName = 31,
			RectangleLUT = 32,
			MeasPoint = 257,
			MeasPoints = 258,
			MeasLine = 259,
			MeasCaliper = 260,
			MeasCaliper2 = 261,
			MeasCalipers = 263,
			MeasCalipers2 = 264,
			MeasCaliper4 = 310,
			MeasCalipers4 = 311,
			MeasLine2 = 284,
			MeasAngle3 = 266,
			MeasAngle4 = 267,
			MeasCircle = 268,
			MeasCircle2 = 269,
			MeasCircle3 = 270,
			MeasPolyline = 271,
			MeasPolylineSpline = 272,
			MeasRectangle = 273,
			MeasRectangle2 = 275,
			MeasEllipse = 274,
			MeasPolygon = 276,
			MeasPolygonSpline = 277,
			MeasPolygon2 = 279,
			MeasCaliper3 = 262,

			/// <summary>
			/// The _3D, time and focus members have no named counterpart in ZvplShapeType.
			/// Zi2ZvShapeType stores their raw numbers, and Zv2ZiShapeType maps those numbers back
			/// to the same members.
			/// </summary>
			_3DTriangles = 56,
			_3DContour = 57,
			_3DBox = 58,
			_3DCenter = 59,
			_3DTexts = 60,
			RelativeTime = 51,
			AbsoluteFocusPosition = 52,
			RelativeFocusPosition = 53,

			/// <summary>
			/// _TypeMask covers bits 12 to 19 and _SubTypeMask covers the low byte. Region 0x1000
			/// and SimpleShape 12288 (0x3000) lie inside _TypeMask, so GetShapeSubType clears them.
			/// </summary>
			_TypeMask = 0xff000,
			_SubTypeMask = 0x00ff,
			Region = 0x1000,
			// Names that callers of another version use: they act as the default
			SimpleShape = 12288,
		}

		/// <summary>
		/// Structure size read from offset 0 of the attribute blob. It decides whether the optional
		/// fields at offsets 148 and 152 are read.
		/// </summary>
		private int m_cbStruct;

		/// <summary>
		/// Holds the raw ZvplShapeType number while ReadFromOleStream runs and the converted
		/// ZiplShapeType value afterwards. WriteToOleStream converts it back before storing it at
		/// blob offset 4.
		/// </summary>
		public ZiplShapeType/*uint*/ ShapeSubType;
		public int ShapeConstructionMode;
		/// <summary>
		/// ReadFromOleStream recomputes this as the low byte of ShapeSubType, overwriting the value
		/// read from blob offset 12. The writer stores zero in that slot.
		/// </summary>
		public ZiplShapeType/*uint*/ ShapeType;

		public int ScaleMode;
		public int BackStyle;
		/// <summary>
		/// Colors are read as unsigned 32-bit values and written through an int cast, which keeps
		/// the same four bytes.
		/// </summary>
		public uint BackColor;
		public uint ForeColor;
		public uint FillColor;
		public uint TextColor;
		public uint DrawColor;
		public int DrawWidth;

		/// <summary>
		/// Solid, Dash or Dot option.
		/// </summary>
		public int DrawStyle;
		/// <summary>
		/// Transparent, Solid option (suggested).
		/// </summary>
		public int FillStyle;
		public int SpecialEffect;
		public int FontStrikeout;
		public int FontWeight;
		public int FontSize;
		public int FontItalic;
		public int FontUnderline;

		/// <summary>
		/// Left, Centre or Right option.
		/// </summary>
		public int TextStyle;
		/// <summary>
		/// Left Top, Left Middle, etc.
		/// </summary>
		public int PictureAlignment;
		public int Flags;
		public int ParentID;
		public int DecimalPlaces;
		public int FormFeed;
		public int CanGrow;
		public int CanShrink;

		/// <summary>
		/// Measure count (number of columns?)
		/// </summary>
		public int Count;

		public int dyText;

		/// <summary>
		/// Shape handle type.
		/// </summary>
		public int MarkerType;
		public int MarkerSize;
		public int MarkerLocation;
		/// <summary>
		/// Two-byte field at blob offset 148. It is read only when both the declared size and the
		/// blob length reach 150.
		/// </summary>
		public ushort vbShowSourceTagName;
		/// <summary>
		/// Read from offset 152 only when the declared size and the blob length are both at least
		/// 156. Otherwise it keeps its previous value.
		/// </summary>
		public int FontCharset;

		public string DrawFeatures;

		/// <summary>
		/// General Text.
		/// </summary>
		public string Text;

		public string InputMethod;

		/// <summary>
		/// Source of this shape
		/// </summary>
		public int SourceTagId;

		/// <summary>
		/// Template/Source name of this shape
		/// </summary>
		public string SourceName;

		/// <summary>
		/// Preset values for comboboxes
		/// </summary>
		public string PredefinedStrings;

		public string FontName;

		public string Name;

		public int HandleSize2;

		/// <summary>
		/// Number of points actually decoded. SetPointsFromPointsArray clamps it to the blob size,
		/// and the legacy fix-ups in ReadFromOleStream set it to 5.
		/// </summary>
		public int PointCount;
		/// <summary>
		/// Each point is stored as two doubles, X then Y, taking 16 bytes per point.
		/// </summary>
		public Point[] Points;

		/// <summary>
		/// List of feature values. Uses '=' and '&' as delimiters.
		/// </summary>
		public string Features;

		#region IOleSerializable Members

		/// <summary>
		/// <see cref="IOleSerializable.ReadFromOleStream"/>
		/// </summary>
		/// <param name="stream"><see cref="IOleSerializable.ReadFromOleStream"/></param>
		/// <param name="parentStorage"><see cref="IOleSerializable.ReadFromOleStream"/></param>
		public void ReadFromOleStream(OleStream stream, OleStorage parentStorage)
		{
			// vtag
			int vtag = stream.ReadIntegerToken();

			// key
			string key = stream.ReadStringToken();

			// attribute blob
			byte[] bda = (byte[])stream.ReadObjectToken();

			// Must run before the point fix-up below, because that switch reads the stored type
			// from the ShapeSubType set here.
			SetAttributesFromAttributeBlob(bda);

			DrawFeatures = stream.ReadStringToken();
			Text = stream.ReadStringToken();
			InputMethod = stream.ReadStringToken();
			// An integer token sits among the string tokens here; the writer keeps the same
			// position for SourceTagId.
			SourceTagId = stream.ReadIntegerToken();
			SourceName = stream.ReadStringToken();
			PredefinedStrings = stream.ReadStringToken();
			FontName = stream.ReadStringToken();
			Name = stream.ReadStringToken();

			// handles deleted field
			stream.ReadObjectToken();
			HandleSize2 = stream.ReadIntegerToken();
			// PointCount must be read before the points blob, because SetPointsFromPointsArray
			// uses it as the upper bound on how many points to decode.
			PointCount = stream.ReadIntegerToken();
			byte[] pa = (byte[])stream.ReadObjectToken();
			SetPointsFromPointsArray(pa);
						
			// The low 16 bits of the tag select the legacy fix-ups. Below 8200, two-corner shapes
			// are expanded, and exactly 8200 closes four-corner shapes. Anything from 8201 up is
			// left as read, such as 0x300B = 12299 written by WriteToOleStream.
			ushort itag = (ushort)(vtag & 0xFFFF);

			// enlarge points array for ZvplShapeTypes with "start=end" but saved without the "double" point 
			if (itag < 8200)
			{
				// The raw stored number is converted here only for the comparison; ShapeSubType
				// itself is converted at the end of the method.
				switch (Zv2ZiShapeType((ZvplShapeType)ShapeSubType))
				{
					case ZiplShapeType.Rectangle:
					case ZiplShapeType.Ellipse:
					case ZiplShapeType.Text:
					case ZiplShapeType.AcquisitionTime:
					case ZiplShapeType.ExposureTime:
					case ZiplShapeType.MultiChannelName:
					case ZiplShapeType.RelativeTime:
					case ZiplShapeType.AbsoluteFocusPosition:
					case ZiplShapeType.RelativeFocusPosition:
						// With fewer than two corners there is nothing to expand, so the points
						// stay as read.
						if (Points == null || Points.Length < 2)
							break;
						// Grows the array by three so two corners become a closed five-point
						// outline. For p = (1,2) and q = (5,7) the result is (1,2), (5,2), (5,7),
						// (1,7), (1,2). Any array entries past index 4 lie beyond the new
						// PointCount.
						Point[] p1 = new Point[Points.Length + 3];
						Points.CopyTo(p1, 0);
						Points = p1;
						Point p = Points[0];
						Point q = Points[1];
						Points[0] = p;
						Points[1] = new Point(q.X, p.Y);
						Points[2] = q;
						Points[3] = new Point(p.X, q.Y);
						Points[4] = p;
						PointCount = 5;
						break;
				}
			}
			else if (itag < 8201)
			{
				switch (Zv2ZiShapeType((ZvplShapeType)ShapeSubType))
				{
					case ZiplShapeType.Rectangle:
					case ZiplShapeType.Ellipse:
					case ZiplShapeType.Text:
					case ZiplShapeType.AcquisitionTime:
					case ZiplShapeType.ExposureTime:
					case ZiplShapeType.MultiChannelName:
					case ZiplShapeType.RelativeTime:
					case ZiplShapeType.AbsoluteFocusPosition:
					case ZiplShapeType.RelativeFocusPosition:
						// Needs four corners. The array grows by one and index 4 repeats index 0,
						// closing the outline with a PointCount of 5.
						if (Points == null || Points.Length < 4)
							break;
                        Point[] p2 = new Point[Points.Length + 1];
						Points.CopyTo(p2, 0);
						Points = p2;
						Points[4] = Points[0];
						PointCount = 5;
						break;
				}
			}

			Features = stream.ReadStringToken();
			// The attribute blob holds the type in the other numbering scheme, so the converted
			// value must be set here after the point fix-up above, which converts the raw stored
			// value itself before comparing.
			ShapeSubType = Zv2ZiShapeType((ZvplShapeType)ShapeSubType);
			// Masks ShapeSubType down to its low byte. For example MeasRectangle 273 (0x111) gives
			// Rectangle 17, so ShapeType never carries the measurement bit.
			ShapeType = GetShapeSubType(ShapeSubType);
		}

		/// <summary>
		/// Uses the PointCount just read from the stream as the requested count.
		/// </summary>
		private void SetPointsFromPointsArray(byte[] pointsarray)
		{
			SetPointsFromPointsArray(PointCount, pointsarray);
		}
		/// <summary>
		/// A null blob leaves Points and PointCount unchanged. Otherwise the count is clamped
		/// between zero and the number of whole 16-byte records. A 40-byte blob with a requested
		/// count of 5 yields 2 points, and a negative count yields an empty array.
		/// </summary>
		public void SetPointsFromPointsArray(int pointCount, byte[] pointsarray)
		{
			if (pointsarray !=null)
			{
				PointCount = Math.Max(0, Math.Min(pointCount, pointsarray.GetLength(0) / 16));
				Points = new Point[PointCount];

				for(int i = 0; i<PointCount; i++)
				{
					// BitConverter reads in machine byte order. X sits at the start of each record
					// and Y 8 bytes later.
					Points[i].X = BitConverter.ToDouble(pointsarray, i*16);
					Points[i].Y = BitConverter.ToDouble(pointsarray, i*16 + 8);
				}
			}
		}

		/// <summary>
		/// Fields up to offset 144 are read without any length check, so the blob must hold at
		/// least 148 bytes or BitConverter throws; a null blob also throws. Offsets 16 to 31 are
		/// skipped. The type at offset 4 stays in the stored numbering until ReadFromOleStream
		/// converts it.
		/// </summary>
		public void SetAttributesFromAttributeBlob(byte[] blob)
		{

			m_cbStruct = BitConverter.ToInt32(blob,0);

			ShapeSubType = (ZiplShapeType)BitConverter.ToInt32(blob,4);
			ShapeConstructionMode = BitConverter.ToInt32(blob,8);
			ShapeType = (ZiplShapeType)BitConverter.ToInt32(blob,12);

			ScaleMode = BitConverter.ToInt32(blob,32);
			BackStyle = BitConverter.ToInt32(blob,36);
			BackColor = BitConverter.ToUInt32(blob,40);
			ForeColor = BitConverter.ToUInt32(blob,44);
			FillColor = BitConverter.ToUInt32(blob,48);
			TextColor = BitConverter.ToUInt32(blob,52);
			DrawColor = BitConverter.ToUInt32(blob,56);
			DrawWidth = BitConverter.ToInt32(blob,60);
			DrawStyle = BitConverter.ToInt32(blob,64);
			FillStyle = BitConverter.ToInt32(blob,68);
			SpecialEffect = BitConverter.ToInt32(blob,72);
			FontStrikeout = BitConverter.ToInt32(blob,76);
			FontWeight = BitConverter.ToInt32(blob,80);
			FontSize = BitConverter.ToInt32(blob,84);
			FontItalic = BitConverter.ToInt32(blob,88);
			FontUnderline = BitConverter.ToInt32(blob,92);
			TextStyle = BitConverter.ToInt32(blob,96);
			PictureAlignment = BitConverter.ToInt32(blob,100);
			Flags = BitConverter.ToInt32(blob,104);
			ParentID = BitConverter.ToInt32(blob,108);
			DecimalPlaces = BitConverter.ToInt32(blob,112);
			FormFeed = BitConverter.ToInt32(blob,116);
			CanGrow = BitConverter.ToInt32(blob,120);
			CanShrink = BitConverter.ToInt32(blob,124);
			Count = BitConverter.ToInt32(blob,128);
			dyText = BitConverter.ToInt32(blob,132);
			MarkerType = BitConverter.ToInt32(blob,136);
			MarkerSize = BitConverter.ToInt32(blob,140);
			MarkerLocation = BitConverter.ToInt32(blob,144);

			// Both the declared size and the actual length are checked, so a blob claiming more
			// than it holds is not read past its end.
			if(m_cbStruct >= 150 && blob.Length >= 150)
				vbShowSourceTagName = BitConverter.ToUInt16(blob,148);

			if(m_cbStruct >= 156 && blob.Length >= 156)
				FontCharset = BitConverter.ToInt32(blob,152);
		}
		/// <summary>
		/// <see cref="IOleSerializable.WriteToOleStream"/>
		/// </summary>
		/// <param name="stream"><see cref="IOleSerializable.WriteToOleStream"/></param>
		/// <param name="parentStorage"><see cref="IOleSerializable.WriteToOleStream"/></param>
		/// <returns><see cref="IOleSerializable.WriteToOleStream"/></returns>
		public int WriteToOleStream(OleStream stream, OleStorage parentStorage)
		{
			// The low 16 bits of this tag are 0x300B (12299). That is above 8200, so
			// ReadFromOleStream applies no point fix-up to records written here.
			int bytesWritten = stream.WriteIntegerToken(0x1000300B);
			
			// The reader reads this string and does not keep it.
			bytesWritten += stream.WriteStringToken("key");

			#region attribute blob
			int i = 0;
			// Converted to the stored numbering. i stays zero and is written as the type at offset
			// 12, which the reader recomputes anyway.
			int st = (int)Zi2ZvShapeType(ShapeSubType);
			
			// Each field is placed by seeking to its fixed offset. MemoryStream fills bytes
			// skipped past its end with zeros, so offsets 8 to 11 and 16 to 31 come out as zero.
			MemoryStream ms = new MemoryStream();
			BinaryWriter bw = new BinaryWriter(ms);

			// The declared size of 156 makes the reader take both optional trailing fields.
			bw.Seek(0, SeekOrigin.Begin); bw.Write(156);
			bw.Seek(4, SeekOrigin.Begin); bw.Write(st);
			bw.Seek(12, SeekOrigin.Begin); bw.Write(i);
			bw.Seek(32, SeekOrigin.Begin); bw.Write(ScaleMode);
			bw.Seek(36, SeekOrigin.Begin); bw.Write(BackStyle);
			bw.Seek(40, SeekOrigin.Begin); bw.Write((int)BackColor);
			bw.Seek(44, SeekOrigin.Begin); bw.Write((int)ForeColor);
			bw.Seek(48, SeekOrigin.Begin); bw.Write((int)FillColor);
			bw.Seek(52, SeekOrigin.Begin); bw.Write((int)TextColor);
			bw.Seek(56, SeekOrigin.Begin); bw.Write((int)DrawColor);
			bw.Seek(60, SeekOrigin.Begin); bw.Write(DrawWidth);
			bw.Seek(64, SeekOrigin.Begin); bw.Write(DrawStyle);
			bw.Seek(68, SeekOrigin.Begin); bw.Write(FillStyle);
			bw.Seek(72, SeekOrigin.Begin); bw.Write(SpecialEffect);
			bw.Seek(76, SeekOrigin.Begin); bw.Write(FontStrikeout);
			bw.Seek(80, SeekOrigin.Begin); bw.Write(FontWeight);
			bw.Seek(84, SeekOrigin.Begin); bw.Write(FontSize);
			bw.Seek(88, SeekOrigin.Begin); bw.Write(FontItalic);
			bw.Seek(92, SeekOrigin.Begin); bw.Write(FontUnderline);
			bw.Seek(96, SeekOrigin.Begin); bw.Write(TextStyle);
			bw.Seek(100, SeekOrigin.Begin); bw.Write(PictureAlignment);
			bw.Seek(104, SeekOrigin.Begin); bw.Write(Flags);
			bw.Seek(108, SeekOrigin.Begin); bw.Write(ParentID);
			bw.Seek(112, SeekOrigin.Begin); bw.Write(DecimalPlaces);
			bw.Seek(116, SeekOrigin.Begin); bw.Write(FormFeed);
			bw.Seek(120, SeekOrigin.Begin); bw.Write(CanGrow);
			bw.Seek(124, SeekOrigin.Begin); bw.Write(CanShrink);
			bw.Seek(128, SeekOrigin.Begin); bw.Write(Count);
			bw.Seek(132, SeekOrigin.Begin); bw.Write(dyText);
			bw.Seek(136, SeekOrigin.Begin); bw.Write(MarkerType);
			bw.Seek(140, SeekOrigin.Begin); bw.Write(MarkerSize);
			bw.Seek(144, SeekOrigin.Begin); bw.Write(MarkerLocation);
			// A ushort writes only two bytes, so offsets 150 and 151 stay zero.
			bw.Seek(148, SeekOrigin.Begin); bw.Write(vbShowSourceTagName);
			bw.Seek(152, SeekOrigin.Begin); bw.Write(FontCharset);
			// This extra int extends the buffer to 160 bytes, while the token below is given a
			// length of 156.
			bw.Seek(156, SeekOrigin.Begin); bw.Write(0);
			bw.Flush();

			byte[] attributeBlob = ms.ToArray();

			// Closing the BinaryWriter also closes its MemoryStream, so the array must be taken
			// first.
			bw.Close();
			
			bytesWritten += stream.WriteBinaryToken(attributeBlob, 156);
			#endregion
			
			bytesWritten += stream.WriteStringToken(DrawFeatures);

			//text
			bytesWritten += stream.WriteStringToken(Text);

			bytesWritten += stream.WriteStringToken(InputMethod);
			
			bytesWritten += stream.WriteIntegerToken(SourceTagId);
			
			//name of the shape
			bytesWritten += stream.WriteStringToken(SourceName);

			bytesWritten += stream.WriteStringToken(PredefinedStrings);
			bytesWritten += stream.WriteStringToken(FontName);
			bytesWritten += stream.WriteStringToken(Name);
			
			// handles deleted field
			bytesWritten += stream.WriteStringToken(null);

			bytesWritten += stream.WriteIntegerToken(HandleSize2);
			
			// Written ahead of the points blob, matching the order the reader expects.
			bytesWritten += stream.WriteIntegerToken(PointCount);
			// With no points an empty blob token is written, since the reader always reads an
			// object token here.
			if (PointCount > 0)
			{
				// A fresh stream is needed because closing the previous writer closed its
				// MemoryStream.
				ms = new MemoryStream();
				bw = new BinaryWriter(ms);
				// Writes at most Points.Length points even if PointCount is larger. Points must
				// not be null while PointCount is positive.
				for(i = 0; i<Math.Min(PointCount,Points.Length); i++)
				{
					// This is the same 16-byte layout that SetPointsFromPointsArray decodes.
					// BinaryWriter writes the doubles in little-endian order.
					bw.Write(Points[i].X);
					bw.Write(Points[i].Y);
				}
				bw.Flush();
				byte[] pointsBlob = ms.ToArray();
				bytesWritten += stream.WriteBinaryToken(pointsBlob, pointsBlob.Length);

				bw.Close();
			}
			else
				bytesWritten += stream.WriteBinaryToken(new byte[0], 0);

			// Features
			bytesWritten += stream.WriteStringToken(Features);
			
			// Sum of the values returned by each token write.
			return bytesWritten;
		}

		#endregion

		/// <summary>
		///  Convert from Zenlelio Micro ImageShapType to Zenlelio Vision ShapeType 
		/// </summary>
		/// <param name="ShapeType"></param>
		/// <returns>ZvShape Type</returns>
		public static ZvplShapeType Zi2ZvShapeType(ZiplShapeType ShapeType)
		{
			// Mappings are not one to one: several types here fold into one type of the other
			// scheme, for example Circle, Circle2 and Circle3 all become Circle, while Caliper4
			// and Calipers4 are passed through by number. A write then read therefore does not
			// always give back the original type.
			switch (ShapeType)
			{
				case ZiplShapeType.Point:
					return ZvplShapeType.Point;
				case ZiplShapeType.Points:
					return ZvplShapeType.Points;
				case ZiplShapeType.Line:
					return ZvplShapeType.Line;
				case ZiplShapeType.Caliper:
					return ZvplShapeType.Caliper;
				case ZiplShapeType.Caliper2:
					return ZvplShapeType.Caliper2;
				// Caliper3, Calipers and Calipers2 map to differently numbered Caliper members of
				// the other scheme; for example Caliper3 (6) is stored as Caliper5 (18).
				// Zv2ZiShapeType reverses all three.
				case ZiplShapeType.Caliper3:
					return ZvplShapeType.Caliper5;
				case ZiplShapeType.Calipers:
					return ZvplShapeType.Caliper3;
				case ZiplShapeType.Calipers2:
					return ZvplShapeType.Caliper4;
				case ZiplShapeType.Caliper4:
					return (ZvplShapeType)ShapeType;
				case ZiplShapeType.Calipers4:
					return (ZvplShapeType)ShapeType;
				case ZiplShapeType.Scalebar:
					return ZvplShapeType.Scalebar;
				case ZiplShapeType.Angle3:
					return ZvplShapeType.Angle3;
				case ZiplShapeType.Angle4:
					return ZvplShapeType.Angle4;
				case ZiplShapeType.Circle:
				case ZiplShapeType.Circle2:
				case ZiplShapeType.Circle3:
					return ZvplShapeType.Circle;
				case ZiplShapeType.Polyline:
					return ZvplShapeType.Polyline;
				case ZiplShapeType.PolylineSpline:
					return ZvplShapeType.PolylineSpline;
				case ZiplShapeType.Rectangle:
					return ZvplShapeType.Rectangle;
				case ZiplShapeType.Ellipse:
					return ZvplShapeType.Ellipse;
				case ZiplShapeType.Rectangle2:
					return ZvplShapeType.Rectangle2;
				// RectangleLUT is 32 here but 21 in the stored numbering.
				case ZiplShapeType.RectangleLUT:
					return ZvplShapeType.RectangleLUT;
				case ZiplShapeType.Polygon:
				// Polygon2 (23) is stored as Polygon and read back as Polygon (20).
				case ZiplShapeType.Polygon2:
					return ZvplShapeType.Polygon;
				case ZiplShapeType.PolygonSpline:
					return ZvplShapeType.PolygonSpline;
				case ZiplShapeType.Text:
					return ZvplShapeType.Text;
				// These have no named counterpart and keep their number. For example Text2 (24) is
				// stored as 24, which Zv2ZiShapeType turns back into Text2 through its own
				// default.
				case ZiplShapeType.Text2:
				case ZiplShapeType._Polygons:
				case ZiplShapeType._Texts:
				case ZiplShapeType._Points:
				case ZiplShapeType.Line2:
				case ZiplShapeType.RelativeTime:
				case ZiplShapeType.AcquisitionTime:
				case ZiplShapeType.ExposureTime:
				case ZiplShapeType.MultiChannelName:
				case ZiplShapeType.RelativeFocusPosition:
				case ZiplShapeType.AbsoluteFocusPosition:
				case ZiplShapeType.MeasLine2:
				case ZiplShapeType.MeasCaliper4:
				case ZiplShapeType.MeasCalipers4:
				case ZiplShapeType.MeasCircle2:
				case ZiplShapeType.MeasCircle3:
				// The default sits in the middle of the switch, but case order does not matter in
				// C#, so the measurement cases below are still reached.
				default:
					return (ZvplShapeType)ShapeType;

				#region measurement Shapes

				case ZiplShapeType.MeasPoint:
					return ZvplShapeType.MeasPoint;
				case ZiplShapeType.MeasPoints:
					return ZvplShapeType.MeasPoints;
				case ZiplShapeType.MeasLine:
					return ZvplShapeType.MeasLine;
				case ZiplShapeType.MeasCaliper:
					return ZvplShapeType.MeasCaliper;
				case ZiplShapeType.MeasCaliper2:
					return ZvplShapeType.MeasCaliper2;
				// Mirrors the Caliper, Calipers and Calipers2 mapping above for the measurement
				// variants.
				case ZiplShapeType.MeasCalipers:
					return ZvplShapeType.MeasCaliper3;
				case ZiplShapeType.MeasCalipers2:
					return ZvplShapeType.MeasCaliper4;
				case ZiplShapeType.MeasCaliper3:
					return ZvplShapeType.MeasCaliper5;
				case ZiplShapeType.MeasAngle3:
					return ZvplShapeType.MeasAngle3;
				case ZiplShapeType.MeasAngle4:
					return ZvplShapeType.MeasAngle4;
				case ZiplShapeType.MeasCircle:
					return ZvplShapeType.MeasCircle;
				case ZiplShapeType.MeasPolyline:
					return ZvplShapeType.MeasPolyline;
				case ZiplShapeType.MeasPolylineSpline:
					return ZvplShapeType.MeasPolylineSpline;
				case ZiplShapeType.MeasRectangle:
					return ZvplShapeType.MeasRectangle;
				case ZiplShapeType.MeasRectangle2:
					return ZvplShapeType.MeasRectangle2;
				case ZiplShapeType.MeasEllipse:
					return ZvplShapeType.MeasEllipse;
				case ZiplShapeType.MeasPolygon:
				case ZiplShapeType.MeasPolygon2:
					return ZvplShapeType.MeasPolygon;
				case ZiplShapeType.MeasPolygonSpline:
					return ZvplShapeType.MeasPolygonSpline;
				#endregion
			}
		}

		/// <summary>
		/// Convert from Zenlelio Vision ShapeType to Zenlelio Micro ImageShapType
		/// </summary>
		/// <param name="ShapeType">ZVShape Type</param>
		/// <returns>Zenlelio Micro ImageShape</returns>
		public static ZiplShapeType Zv2ZiShapeType(ZvplShapeType ShapeType)
		{
			// Inverse of Zi2ZvShapeType for the explicitly mapped values. Values in the cast cases
			// further down are ZiplShapeType numbers that Zi2ZvShapeType stored unchanged, and
			// each is returned as itself.
			switch (ShapeType)
			{
				case ZvplShapeType.Point:
					return ZiplShapeType.Point;
				case ZvplShapeType.Points:
					return ZiplShapeType.Points;
				case ZvplShapeType.Line:
					return ZiplShapeType.Line;
				case ZvplShapeType.Caliper:
					return ZiplShapeType.Caliper;
				case ZvplShapeType.Caliper2:
					return ZiplShapeType.Caliper2;
				case ZvplShapeType.Caliper3:
					return ZiplShapeType.Calipers;
				case ZvplShapeType.Caliper4:
					return ZiplShapeType.Calipers2;
				case ZvplShapeType.Angle3:
					return ZiplShapeType.Angle3;
				case ZvplShapeType.Angle4:
					return ZiplShapeType.Angle4;
				case ZvplShapeType.Circle:
					return ZiplShapeType.Circle;
				case ZvplShapeType.Scalebar:
					return ZiplShapeType.Scalebar;
				case ZvplShapeType.Caliper5:
					return ZiplShapeType.Caliper3;
				case ZvplShapeType.Polyline:
					return ZiplShapeType.Polyline;
				case ZvplShapeType.PolylineSpline:
					return ZiplShapeType.PolylineSpline;
				case ZvplShapeType.Rectangle:
					return ZiplShapeType.Rectangle;
				case ZvplShapeType.Rectangle2:
					return ZiplShapeType.Rectangle2;
				case ZvplShapeType.RectangleLUT:
					return ZiplShapeType.RectangleLUT;
				case ZvplShapeType.Ellipse:
					return ZiplShapeType.Ellipse;
				case ZvplShapeType.Polygon:
					return ZiplShapeType.Polygon;
				case ZvplShapeType.PolygonSpline:
					return ZiplShapeType.PolygonSpline;
				case ZvplShapeType.Text:
					return ZiplShapeType.Text;

				// Caliper5Text (11) and MeasCaliper5Text (47) are passed through by number, like
				// any value without a case.
				case ZvplShapeType.Caliper5Text:
				case ZvplShapeType.MeasCaliper5Text:
				default:
					return (ZiplShapeType)ShapeType;

				#region measurement Shapes
	
				case ZvplShapeType.MeasPoint:
					return ZiplShapeType.MeasPoint;
				case ZvplShapeType.MeasPoints:
					return ZiplShapeType.MeasPoints;
				case ZvplShapeType.MeasLine:
					return ZiplShapeType.MeasLine;
				case ZvplShapeType.MeasCaliper:
					return ZiplShapeType.MeasCaliper;
				case ZvplShapeType.MeasCaliper2:
					return ZiplShapeType.MeasCaliper2;
				case ZvplShapeType.MeasCaliper3:
					return ZiplShapeType.MeasCalipers;
				case ZvplShapeType.MeasCaliper4:
					return ZiplShapeType.MeasCalipers2;
				case ZvplShapeType.MeasCaliper5:
					return ZiplShapeType.MeasCaliper3;
				case ZvplShapeType.MeasAngle3:
					return ZiplShapeType.MeasAngle3;
				case ZvplShapeType.MeasAngle4:
					return ZiplShapeType.MeasAngle4;
				case ZvplShapeType.MeasCircle:
					return ZiplShapeType.MeasCircle;
				case ZvplShapeType.MeasPolyline:
					return ZiplShapeType.MeasPolyline;
				case ZvplShapeType.MeasPolylineSpline:
					return ZiplShapeType.MeasPolylineSpline;
				case ZvplShapeType.MeasRectangle:
					return ZiplShapeType.MeasRectangle;
				case ZvplShapeType.MeasRectangle2:
					return ZiplShapeType.MeasRectangle2;
				case ZvplShapeType.MeasEllipse:
					return ZiplShapeType.MeasEllipse;
				case ZvplShapeType.MeasPolygon:
					return ZiplShapeType.MeasPolygon;
				case ZvplShapeType.MeasPolygonSpline:
					return ZiplShapeType.MeasPolygonSpline;

				#endregion
				// C# rejects duplicate case labels, so each cast number here differs from every
				// ZvplShapeType label above.
				case (ZvplShapeType)ZiplShapeType._3DTriangles:
					return ZiplShapeType._3DTriangles;

				case (ZvplShapeType)ZiplShapeType._3DContour:
					return ZiplShapeType._3DContour;

				case (ZvplShapeType)ZiplShapeType._3DBox:
					return ZiplShapeType._3DBox;

				case (ZvplShapeType)ZiplShapeType._3DCenter:
					return ZiplShapeType._3DCenter;

				case (ZvplShapeType)ZiplShapeType._3DTexts:
					return ZiplShapeType._3DTexts;

				case (ZvplShapeType)ZiplShapeType._Polygons:
					return ZiplShapeType._Polygons;

				case (ZvplShapeType)ZiplShapeType._Texts:
					return ZiplShapeType._Texts;

				case (ZvplShapeType)ZiplShapeType._Points:
					return ZiplShapeType._Points;

				case (ZvplShapeType)ZiplShapeType.AcquisitionTime:
					return ZiplShapeType.AcquisitionTime;

				case (ZvplShapeType)ZiplShapeType.ExposureTime:
					return ZiplShapeType.ExposureTime;

				case (ZvplShapeType)ZiplShapeType.MultiChannelName:
					return ZiplShapeType.MultiChannelName;

				case (ZvplShapeType)ZiplShapeType.RelativeTime:
					return ZiplShapeType.RelativeTime;

				case (ZvplShapeType)ZiplShapeType.AbsoluteFocusPosition:
					return ZiplShapeType.AbsoluteFocusPosition;

				case (ZvplShapeType)ZiplShapeType.RelativeFocusPosition:
					return ZiplShapeType.RelativeFocusPosition;

				case (ZvplShapeType)ZiplShapeType.MeasCircle2:
					return ZiplShapeType.MeasCircle2;

				case (ZvplShapeType)ZiplShapeType.MeasCircle3:
					return ZiplShapeType.MeasCircle3;

				case (ZvplShapeType)ZiplShapeType.Caliper4:
					return ZiplShapeType.Caliper4;

				case (ZvplShapeType)ZiplShapeType.Calipers4:
					return ZiplShapeType.Calipers4;

				case (ZvplShapeType)ZiplShapeType.MeasCaliper4:
					return ZiplShapeType.MeasCaliper4;

				case (ZvplShapeType)ZiplShapeType.MeasCalipers4:
					return ZiplShapeType.MeasCalipers4;

				case (ZvplShapeType)ZiplShapeType.MeasLine2:
					return ZiplShapeType.MeasLine2;
			}
		}
		/// <summary>
		/// Keeps only the low byte, dropping the 0x100 measurement bit and the _TypeMask bits.
		/// MeasCaliper4 310 (0x136) gives Caliper4 54 (0x36), and Region 0x1000 gives 0.
		/// </summary>
		public static ZiplShapeType GetShapeSubType(ZiplShapeType ShapeType)
		{
			return ShapeType & ZiplShapeType._SubTypeMask;
		}
	}
}
