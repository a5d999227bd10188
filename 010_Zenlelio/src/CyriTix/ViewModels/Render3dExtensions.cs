/*
 * Gathers the extension methods shared by the 3D view models: clipping-wedge and plane geometry,
 * per-mode feature tables, and XML writing and reading helpers. A render mode splits into a
 * family, found by clearing its low four bits, and a specific mode. GetDefaultColor,
 * GetDefaultSubmode and the feature tables branch on both levels, and the channel collection
 * consults GetSupportedFeatures to decide which channel lists to fill. The XmlReader helpers
 * accept a reader positioned on an element or on one of its attributes. ReadChildElements and
 * LeaveElement always finish past that element's end tag, so serializers can call them as their
 * last step.
 */
using Zenlelio.Micro;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using HelixToolkit.Wpf;
using Zenlelio.Micro.Reflection;
using CyriTix.View;


namespace CyriTix.ViewModels
{
	/// <summary>
	/// Contains extension methods for enumeration values of interest.
	/// </summary>
	public static class Render3dExtensions
	{
		/// <summary>
		/// The XML namespace of the 3D render settings and their parts (the one Render3dSettings
		/// reads its child elements in).
		/// </summary>
		public const string XmlNamespace = "http://www.zenlelio.example/micro/imaging/view/3D/2011";

		#region Utility

		/// <summary>
		/// Retrieves the planes that apply to the current wedge.
		/// </summary>
		/// <param name="wedge">The wedge to retrieve the planes for.</param>
		/// <returns>A read-only collection of different planes.</returns>
		/// <exception cref="NotSupportedException">The current value of <paramref name="wedge"/> is not supported.</exception>
		[NotNull]
		public static ReadOnlyCollection<ImagePlane> GetPlanes(this Render3dClippingWedge wedge)
		{
			// Returns one of three shared read-only instances, so every call for the same wedge
			// yields the same object and callers cannot change it.
			switch (wedge)
			{
				case Render3dClippingWedge.XyAndXz: return XyAndXz;
				case Render3dClippingWedge.XyAndYz: return XyAndYz;
				case Render3dClippingWedge.XzAndYz: return XzAndYz;
				default:
					// Any other value, including an undefined number cast to the enum, fails here.
					throw new NotSupportedException(wedge.ToString());
			}
		}

		/// <summary>
		/// Determines if the given plane is part of a wedge.
		/// </summary>
		/// <param name="wedge">The wedge in question.</param>
		/// <param name="plane">A plane.</param>
		/// <returns><c>true</c> if <paramref name="plane"/> is contained by <paramref name="wedge"/>; otherwise, <c>false</c>.</returns>
		[SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "Better readable syntax")]
		public static bool Contains(this Render3dClippingWedge wedge, ImagePlane plane)
		{
			// Throws the same NotSupportedException as GetPlanes for an unsupported wedge.
			// Example: XyAndYz gives [XY, YZ], so Contains(YZ) is true and Contains(XZ) is false.
			return wedge.GetPlanes().Contains(plane);
		}

		/// <summary>
		/// Determines the axis that is perpendicular to the given plane.
		/// </summary>
		/// <param name="plane">The plane in question.</param>
		/// <returns>The <see cref="ImageDimension"/> that is perpendicular to <paramref name="plane"/>.</returns>
		/// <exception cref="ArgumentException"><paramref name="plane"/> is not a valid plane.</exception>
		public static ImageDimension GetOrthogonalAxis(this ImagePlane plane)
		{
			// This is the inverse of GetOrthogonalPlane: XY maps to Z and Z maps back to XY, so
			// the two round-trip for the three valid values.
			switch (plane)
			{
				case ImagePlane.XY: return ImageDimension.Z;
				case ImagePlane.XZ: return ImageDimension.Y;
				case ImagePlane.YZ: return ImageDimension.X;
				default:
					throw new ArgumentException("ImagePlane must be one of XY, XZ, YZ.", "plane");
			}
		}

		/// <summary>
		/// Determines the plane that is perpendicular to the given axis.
		/// </summary>
		/// <param name="axis">The axis in question.</param>
		/// <returns>The <see cref="ImagePlane"/> that is perpendicular to <paramref name="axis"/>.</returns>
		/// <exception cref="ArgumentException"><paramref name="axis"/> is not a valid axis.</exception>
		public static ImagePlane GetOrthogonalPlane(this ImageDimension axis)
		{
			switch (axis)
			{
				case ImageDimension.X: return ImagePlane.YZ;
				case ImageDimension.Y: return ImagePlane.XZ;
				case ImageDimension.Z: return ImagePlane.XY;
				default:
					throw new ArgumentException("Axis must be one of X, Y, or Z.", "axis");
			}
		}

		/// <summary>
		/// Writes a valid document externally to a string using an appropriate writer.
		/// </summary>
		/// <param name="obj">The object to write as the root node.</param>
		/// <returns>An <see cref="string"/> that contains the serialized XML.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="obj"/> is <c>null</c>.</exception>
		[SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase", Justification = "XML standard is lowercase.")]
		public static string WriteDocument(this IXmlSerializableElement obj)
		{
			using (var writer = new StringWriter(CultureInfo.InvariantCulture))
			{
				// Output is indented, uses \n line breaks and has no XML declaration, so the
				// string starts directly with the root element.
				var settings = new XmlWriterSettings { NewLineChars = "\n", OmitXmlDeclaration = true, Indent = true };
				var xmlWriter = XmlWriter.Create(writer, settings);
				obj.WriteElement(xmlWriter);
				// The XmlWriter buffers output, so it must be flushed before the StringWriter is
				// read; without this the string can come back empty or cut short.
				xmlWriter.Flush();
				return writer.ToString();
			}
		}

		/// <summary>
		/// Creates a valid document that contains the given object as its root node.
		/// </summary>
		/// <param name="obj">The object to write as the root node.</param>
		/// <returns>An <see cref="XDocument"/> that contains the additional version and encoding identifiers.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="obj"/> is <c>null</c>.</exception>
		public static XDocument CreateDocument(this IXmlSerializableElement obj)
		{
			var document = new XDocument();
			// The element is written and flushed inside the using block, which completes it in the
			// document before the document is returned.
			using (var writer = document.CreateWriter())
			{
				obj.WriteElement(writer);
				writer.Flush();
			}
			return document;
		}

		/// <summary>
		/// Retrieves the family of the specified <see cref="Render3dMode"/>.
		/// </summary>
		/// <param name="mode">The render mode to retrieve the family of.</param>
		/// <returns>The family of the specified mode.</returns>
		public static Render3dMode GetFamily(this Render3dMode mode)
		{
			// Clears the low four bits. Example: a mode with value 0x23 yields family 0x20, and a
			// value with none of those bits set is its own family.
			return (mode & ~(Render3dMode)15);
		}

		#endregion


		#region Internal State

		/// <summary>
		/// Determines whether the specified render mode is a hardware-accelerated mode.
		/// </summary>
		/// <param name="mode">The render mode.</param>
		/// <returns><c>true</c> if the specified mode is GPU-accelerated; otherwise, <c>false</c>.</returns>
		internal static Boolean IsHardwareMode(this Render3dMode mode)
		{
			// Matches exact values only; any value not equal to one of these five returns false.
			switch (mode)
			{
				case Render3dMode.TransparencyTexture:
				case Render3dMode.MaximumIntensityGPU:
				case Render3dMode.SurfaceReduced:
				case Render3dMode.SurfacePrecise:
				case Render3dMode.MixedDefault:
					return true;
			}
			return false;
		}

		/// <summary>
		/// Retrieves the default color of the family of the specified <see cref="Render3dMode"/>.
		/// </summary>
		/// <param name="mode">The render mode to retrieve the default color of.</param>
		/// <returns>The default color of the specified mode's family.</returns>
		internal static Color GetDefaultColor(this Render3dMode mode)
		{
			// Starts at black, so a family not listed in the switch also gets black.
			var color = Colors.Black;
			switch (mode & ~(Render3dMode)15)
			{
				case Render3dMode.MaximumIntensity:
				case Render3dMode.Transparency:
					color = Colors.Black;
					break;

				case Render3dMode.Mixed:
				case Render3dMode.Shadow:
				case Render3dMode.Surface:
					// Mixed, Shadow and Surface share the LightGray field declared below.
					color = LightGray;
					break;
			}
			return color;
		}

		internal static Render3dMode GetDefaultSubmode(this Render3dMode mode)
		{
			// Only a bare family value, one with none of the low four bits set, is replaced by a
			// default mode; a value that already has low bits set is returned unchanged.
			var family = mode.GetFamily();
			if (family == mode)
			{
				switch (mode)
				{
					case Render3dMode.MaximumIntensity: return Render3dMode.MaximumIntensityGPU;
					case Render3dMode.Mixed: return Render3dMode.MixedDefault;
					case Render3dMode.Shadow: return Render3dMode.ShadowAnyView;
					case Render3dMode.Transparency: return Render3dMode.TransparencyTexture;
					case Render3dMode.Surface: return Render3dMode.SurfaceReduced;

					default:
						// A family outside the five listed falls back to TransparencyTexture.
						return Render3dMode.TransparencyTexture;
				}
			}
			return mode;
		}

		/// <summary>
		/// Retrieves the subset of supported features that can actively be checked at all times for the specified render mode. This does not include features with no <see cref="Render3dFeatures.Command"/>.
		/// </summary>
		/// <param name="mode">The render mode to retrieve the active features for.</param>
		/// <returns>A bitfield of active, fast checking features.</returns>
		internal static Render3dFeatures GetFastFeatures(this Render3dMode mode)
		{
			var family = mode & ~(Render3dMode)15;

			var features = Render3dFeatures.None;
			// Modes that are not hardware modes get no fast features, so the result stays None.
			if (mode.IsHardwareMode())
			{
				// GPU
				features |= Render3dFeatures.Rotation;
				features |= Render3dFeatures.Clipping;

				if (family == Render3dMode.Surface)
				{
					features |= Render3dFeatures.SurfaceLighting;
				}

				features |= Render3dFeatures.BackgroundColor;
				// MixedDefault gets the same light flags as the two precise surface modes, and
				// every other hardware mode gets LightSourceBrightness instead. Example:
				// TransparencyTexture yields Rotation, Clipping, BackgroundColor,
				// LightSourceBrightness, PerspectiveProjection, ScalingZ and Zoom.
				switch (mode)
				{
					case Render3dMode.SurfaceReduced:
					case Render3dMode.SurfacePrecise:
						features |= Render3dFeatures.LightSourceAngle;
						features |= Render3dFeatures.LightSourceDistance;
						break;
					case Render3dMode.MixedDefault:
						features |= Render3dFeatures.LightSourceAngle;
						features |= Render3dFeatures.LightSourceDistance;
						break;
					default:
						features |= Render3dFeatures.LightSourceBrightness;
						break;
				}
				features |= Render3dFeatures.PerspectiveProjection;
				features |= Render3dFeatures.ScalingZ;
				features |= Render3dFeatures.Zoom;
			}
			return features;
		}

		/// <summary>
		/// Retrieves the subset of supported features that can actively be checked at all times for the specified render mode for an image with the specified size. This does not include features with no <see cref="Render3dFeatures.Command"/>.
		/// </summary>
		/// <param name="mode">The render mode to retrieve the active features for.</param>
		/// <param name="imageBounds">The dimensions of the image with regards to which features can be actively checked.</param>
		/// <returns>A bitfield of active, fast checking features.</returns>
		internal static Render3dFeatures GetFastFeatures(this Render3dMode mode, SubsetBounds imageBounds)
		{
			// Starts from the mode-only table and removes Time when the image has at most one time
			// point: SizeT 1 clears the flag, while SizeT 5 keeps whatever the table set.
			var features = mode.GetFastFeatures();
			if (imageBounds.SizeT <= 1)
			{
				features &= ~Render3dFeatures.Time;
			}
			return features;
		}

		/// <summary>
		/// Retrieves the subset of supported features that can only be determined at command execution time for the specified render mode. This does not include features with no <see cref="Render3dFeatures.Command"/>.
		/// </summary>
		/// <param name="mode">The render mode to retrieve the supported features for.</param>
		/// <returns>A bitfield of supported features.</returns>
		internal static Render3dFeatures GetSupportedFeatures(this Render3dMode mode)
		{
			var family = mode & ~(Render3dMode)15;
			var isGpu = mode.IsHardwareMode();

			// These four flags are present for every mode. The steps below only add flags, except
			// the ShadowFront and ShadowBack case, which removes one.
			var features = Render3dFeatures.VariablePrecision | Render3dFeatures.BackgroundColor | Render3dFeatures.Zoom | Render3dFeatures.Time;
			if (isGpu)
			{
				// Hardware modes add the GPU-only capabilities; other modes keep the base set plus
				// the family and per-mode flags.
				features |= Render3dFeatures.Clipping | Render3dFeatures.PerspectiveProjection | Render3dFeatures.ScalingZ |
					Render3dFeatures.Measurement |
					Render3dFeatures.Stereo | Render3dFeatures.ChannelSplitting | Render3dFeatures.Flight | Render3dFeatures.RendererConfiguration;
			}

			// Transparency, MaximumIntensity and Mixed get DepthCoding and Transparency. Shadow
			// gets Transparency without DepthCoding. Transparency and Shadow also get
			// TransparencyRampAndMaximum.
			switch (family)
			{
				case Render3dMode.Transparency:
					features |= Render3dFeatures.DepthCoding | Render3dFeatures.Transparency | Render3dFeatures.TransparencyRampAndMaximum;
					break;
				case Render3dMode.MaximumIntensity:
				case Render3dMode.Mixed:
					features |= Render3dFeatures.DepthCoding | Render3dFeatures.Transparency;
					break;
				case Render3dMode.Shadow:
					features |= Render3dFeatures.Transparency | Render3dFeatures.TransparencyRampAndMaximum;
					break;
			}

			// Mixed receives these surface flags on top of its transparency flags, so mixed modes
			// report both kinds of capability.
			if (family == Render3dMode.Surface || family == Render3dMode.Mixed)
			{
				features |= Render3dFeatures.IsoSurfaces | Render3dFeatures.SurfaceLighting;
			}

			if (family == Render3dMode.Shadow)
			{
				features |= Render3dFeatures.SurfaceRoughness | Render3dFeatures.BackgroundDistance | Render3dFeatures.BackgroundSwitch | Render3dFeatures.Shadow;
			}

			// ShadowFront and ShadowBack lose PerspectiveProjection, which only the hardware step
			// could have added. They also miss the rotation, axes and series flags that every
			// other mode receives.
			switch (mode)
			{
				case Render3dMode.ShadowFront:
				case Render3dMode.ShadowBack:
					features &= ~Render3dFeatures.PerspectiveProjection;
					break;

				default:
					features |= Render3dFeatures.Rotation | Render3dFeatures.AnnotatedAxes | Render3dFeatures.Series | Render3dFeatures.Axes;
					break;
			}

			// Light-source flags are chosen by exact mode: SurfaceVoxel gets none and MixedDefault
			// gets all three. Worked result for MixedDefault: the base four, the GPU set,
			// DepthCoding and Transparency, IsoSurfaces and SurfaceLighting, Rotation,
			// AnnotatedAxes, Series and Axes, then the angle, distance and brightness flags.
			switch (mode)
			{
				// Do not include LightSourceDistance/LightSourceAngle for these modes
				case Render3dMode.ShadowAnyView:
					features |= Render3dFeatures.LightSourceAngle;
					features |= Render3dFeatures.LightSourceBrightness;
					break;

				// Do not include LightSourceBrightness for these modes
				case Render3dMode.SurfaceReduced:
				case Render3dMode.SurfacePrecise:
					features |= Render3dFeatures.LightSourceAngle;
					features |= Render3dFeatures.LightSourceDistance;
					break;
				case Render3dMode.MixedDefault:
					features |= Render3dFeatures.LightSourceAngle;
					features |= Render3dFeatures.LightSourceDistance;
					features |= Render3dFeatures.LightSourceBrightness;
					break;
				case Render3dMode.SurfaceVoxel:
					break;

				// Default behavior for remaining modes
				default:
					features |= Render3dFeatures.LightSourceBrightness;
					break;
			}

			return features;
		}

		/// <summary>
		/// Retrieves the subset of supported features that can only be determined at command execution time for the specified render mode and image size. This does not include features with no <see cref="Render3dFeatures.Command"/>.
		/// </summary>
		/// <param name="mode">The render mode to retrieve the supported features for.</param>
		/// <param name="imageBounds">The dimensions of the image with regards to which features can be checked.</param>
		/// <returns>A bitfield of supported features.</returns>
		internal static Render3dFeatures GetSupportedFeatures(this Render3dMode mode, SubsetBounds imageBounds)
		{
			var features = mode.GetSupportedFeatures();
			// A null bounds object leaves Time in place; only a known single time point removes
			// it.
			if (imageBounds != null && imageBounds.SizeT <= 1)
			{
				features &= ~Render3dFeatures.Time;
			}
			return features;
		}

		internal static Render3dFeatures ParseFeatures(String str)
		{
			if (str == null)
				throw new ArgumentNullException("str");

			// Use regular parsing
			if (str.IndexOf('|') < 0)
			{
				// Without a pipe the whole string goes to Enum.Parse, which also accepts names
				// separated by commas.
				return (Render3dFeatures)Enum.Parse(typeof(Render3dFeatures), str);
			}

			// Use extended parsing that supports partial bit fields
			var parts = str.Split('|');
			var result = Render3dFeatures.None;
			foreach (var part in parts)
			{
				// Example: "Rotation|Zoom" is parsed part by part into Rotation | Zoom. An unknown
				// or empty part, as from a trailing '|', makes Enum.Parse throw ArgumentException,
				// and no partial result is returned.
				result |= (Render3dFeatures)Enum.Parse(typeof(Render3dFeatures), part);
			}
			return result;
		}

		#endregion


		#region XML

		/// <summary>
		/// Reads the attributes of the given <see cref="XmlReader"/>.
		/// </summary>
		/// <param name="reader">The reader to use to read attributes.</param>
		/// <param name="readAttribute">The method to invoke to read an attribute.</param>
		internal static void ReadAttributes(this XmlReader reader, Action<String, String> readAttribute)
		{
			// Visits attributes in document order and passes each local name and value to the
			// callback.
			while (reader.MoveToNextAttribute())
			{
				// Skips namespace declarations, both the default one and prefixed ones.
				if (reader.LocalName == "xmlns" || reader.Prefix == "xmlns")
					continue;
				readAttribute(reader.LocalName, reader.Value);
			}
			// After the last attribute the reader stays on it, so it is moved back to the owning
			// element for the caller's next step. When there are no attributes, the reader never
			// left the element.
			if (reader.NodeType == XmlNodeType.Attribute)
			{
				reader.MoveToElement();
			}
		}

		/// <summary>
		/// Calls readChild once per content node of the current element and ends past its end tag.
		/// readChild must advance the reader each time, for example by reading or skipping a whole
		/// child, or the loop never ends.
		/// </summary>
		internal static void ReadChildElements(this XmlReader reader, Action<XmlReader> readChild)
		{
			if (reader.NodeType == XmlNodeType.Attribute)
			{
				reader.MoveToElement();
			}
			// An empty element has no end tag to consume, so one Read finishes it and readChild is
			// never called.
			if (reader.IsEmptyElement)
			{
				reader.Read();
				return;
			}

			String name = reader.Name;
			reader.Read();

			reader.MoveToContent();
			// Stops at the first node whose name equals the parent's, taken to be its end tag, or
			// at end of input.
			while (reader.Name != name && !reader.EOF)
			{
				readChild(reader);
				reader.MoveToContent();
			}

			reader.ReadEndElement();
		}

		/// <summary>
		/// Reads through the remainder of the current element and leaves the reader at its end.
		/// </summary>
		/// <param name="reader">The XML reader.</param>
		internal static void LeaveElement(this XmlReader reader)
		{
			if (reader.NodeType == XmlNodeType.Attribute)
			{
				reader.MoveToElement();
			}
			// The name is read only after returning from an attribute, because on an attribute
			// Name gives the attribute's name.
			reader.LeaveElement(reader.Name);
		}

		/// <summary>
		/// Reads through the remainder of the current element and leaves the reader at its end.
		/// </summary>
		/// <param name="reader">The XML reader.</param>
		/// <param name="name">The expected end element name.</param>
		internal static void LeaveElement(this XmlReader reader, String name)
		{
			if (reader.NodeType == XmlNodeType.Attribute)
			{
				reader.MoveToElement();
			}
			// A self-closing element with the expected name needs only the final Read; any other
			// position walks forward to the matching end tag.
			if (!reader.IsEmptyElement || reader.Name != name)
			{
				int depth = 0;
				// When the reader is on the start tag itself, it steps inside first so that tag
				// does not count toward depth.
				if (reader.IsStartElement() && reader.Name == name)
				{
					reader.Read();
					reader.MoveToContent();
				}

				// Depth counts open non-empty children, so a nested end tag with the same name
				// does not stop the walk. Trace for <A><B/><C>x</C></A> from <A>: <B/> is empty
				// and depth stays 0, <C> raises it to 1, the text changes nothing, </C> lowers it
				// to 0, and </A> at depth 0 ends the loop. A null or whitespace name skips the
				// loop.
				while (!reader.EOF &&
					(!String.IsNullOrWhiteSpace(name) && (depth > 0 || (reader.NodeType != XmlNodeType.EndElement || reader.Name != name))))
				{
					if (reader.IsStartElement() && !reader.IsEmptyElement)
					{
						depth++;
					}
					else if (reader.NodeType == XmlNodeType.EndElement)
					{
						depth--;
					}

					reader.Read();
					reader.MoveToContent();
				}
			}
			// Consumes the end tag or the empty element and leaves the reader on the node after
			// it.
			reader.Read();
		}

		/// <summary>
		/// Reads from the specified element.
		/// </summary>
		/// <param name="obj">The object to read information into.</param>
		/// <param name="element">The element with the sub-elements and attributes.</param>
		/// <remarks>If <paramref name="element"/> is <c>null</c>, no operation is taking place.</remarks>
		internal static void ReadFromElement(this IXmlSerializable obj, XElement element)
		{
			if (element != null)
			{
				using (var reader = element.CreateReader())
				{
					// CreateReader starts before the root, so MoveToContent places the reader on
					// the element's start tag, where ReadXml expects to begin.
					reader.MoveToContent();
					obj.ReadXml(reader);
				}
			}
		}

		/// <summary>
		/// Writes to the specified element.
		/// </summary>
		/// <param name="obj">The object to write information from.</param>
		/// <param name="element">The element to write sub-elements and attributes to.</param>
		/// <remarks>If <paramref name="element"/> is <c>null</c>, no operation is taking place.</remarks>
		internal static void WriteToElement(this IXmlSerializable obj, XElement element)
		{
			if (element != null)
			{
				// Create temporary element and its attributes/sub-elements
				var document = new XDocument();
				using (var writer = document.CreateWriter())
				{
					// Writing into a temporary element with the same name and namespace lets
					// WriteXml run against an ordinary XmlWriter.
					writer.WriteStartElement(element.Name.LocalName, element.Name.Namespace.NamespaceName);
					obj.WriteXml(writer);
					writer.WriteEndElement();
				}

				// Move the temporary element's definitions to the original element
				var tempElement = document.Elements().First();
				foreach (var attribute in tempElement.Attributes())
				{
					// SetAttributeValue overwrites an attribute with the same name and keeps the
					// target's other attributes.
					element.SetAttributeValue(attribute.Name, attribute.Value);
				}

				var tempElementContents = tempElement.Nodes().ToArray();
				// The nodes are detached from the temporary element first, so Add takes these
				// nodes themselves rather than copies; they are appended after any content the
				// target already has.
				tempElement.Nodes().Remove();
				foreach (var content in tempElementContents)
				{
					element.Add(content);
				}
			}
		}

		#endregion


		#region Implementation

		/// <summary>
		/// Shared by GetDefaultColor for the Mixed, Shadow and Surface families.
		/// </summary>
		private static readonly Color LightGray = Color.FromRgb(203, 206, 212);

		/// <summary>
		/// The plane pairs returned by GetPlanes are read-only wrappers over private arrays, so
		/// callers cannot alter them.
		/// </summary>
		private static readonly ReadOnlyCollection<ImagePlane> XyAndXz = new ReadOnlyCollection<ImagePlane>(new[] { ImagePlane.XY, ImagePlane.XZ });

		private static readonly ReadOnlyCollection<ImagePlane> XyAndYz = new ReadOnlyCollection<ImagePlane>(new[] { ImagePlane.XY, ImagePlane.YZ });

		private static readonly ReadOnlyCollection<ImagePlane> XzAndYz = new ReadOnlyCollection<ImagePlane>(new[] { ImagePlane.XZ, ImagePlane.YZ });

		#endregion
	}
}
