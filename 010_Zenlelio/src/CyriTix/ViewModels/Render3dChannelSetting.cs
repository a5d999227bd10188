/*
 * Keeps one colour channel's 3D render settings: a transparency ramp, a surface level, lighting
 * and per-plane surface clipping, with each number clamped to 0–100. Selection and the name live
 * on the wrapped channel object. This class forwards that object's change events under its own
 * property names and derives the two mixed-mode visibility flags from its selection. Threshold and
 * ramp are coupled so that their effective sum never exceeds 100, and the one set last takes
 * precedence. WriteXml nests Transparency and IsoSurface elements under the channel's attributes,
 * and ReadXml with its two helpers walks that same shape back.
 */
using Zenlelio.Micro;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using System.Xml.Serialization;
using CyriTix.View;
using CyriTix.ViewModels;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace CyriTix.ViewModels {
	/// <summary>
	/// The <see cref="Render3dChannelSetting"/> is used to customize the properties of a specified <see cref="ChannelSetting"/> object
	/// with respect to the <see cref="Fast3DView"/>.
	/// <para>
	/// The MDRP class analogue <see cref="Render3dCustomizations"/> contains a list of
	/// <see cref="Render3dChannelSetting"/> objects that correspond to every the <see cref="ChannelSetting"/> in a
	/// <see cref="MultiChannelImageDescriptor"/>.
	/// </para>
	/// </summary>
	[XmlRoot("ChannelSetting3D", Namespace = XmlNamespace)]
	public class Render3dChannelSetting : LightweightViewModelBase, IXmlSerializableElement, IXmlSerializable {
		internal const string XmlElementName = "ChannelSetting3D";
		internal const string XmlNamespace = "http://www.vendor.example/micro/imaging/view/3D/2011";

		private const string TransparencyXmlElementName = "Transparency";
		private const string OpacityTransferFunctionXmlElementName = "OpacityTransferFunction";
		private const string SurfaceXmlElementName = "IsoSurface";
		private const string IsClippingEnabledXmlElementName = "IsClippingEnabled";
		private const string LightingXmlElementName = "Lighting";

		private readonly ChannelSetting channel;
		private readonly WeakEventListener<PropertyChangedEventArgs> channelListener;
		private double transparencyThreshold;
		private double transparencyMaximum;
		private double transparencyRamp;
		/// <summary>
		/// True when the threshold was set after the ramp; it decides which of the two gives way
		/// when their raw values sum to more than 100.
		/// </summary>
		private bool isThresholdNewerThanRamp;
		private double surfaceLevel;
		/// <summary>
		/// Constructed with true; its change events are relayed from the constructor.
		/// </summary>
		private readonly PlaneIndexedObject<bool> isClippedInSurfaceMode = new PlaneIndexedObject<bool>(true);
		private double ambientLightIntensity;
		private double specularLightIntensity;
		private double shininess;
		/// <summary>
		/// Raw mixed-mode flags; the public getters also require the channel to be selected, so
		/// these keep the user's choice while the channel is deselected.
		/// </summary>
		private bool isTransparencyVisibleInMixedMode = true;
		private bool isSurfaceVisibleInMixedMode = true;

		/// <summary>
		/// Delegates with a new ChannelSetting, which ReadXml can then fill with name, dye, colour
		/// and selection.
		/// </summary>
		public Render3dChannelSetting() : this(new ChannelSetting()) {
		}

		/// <summary>
		/// Initializes a new <see cref="Render3dChannelSetting"/> for the <paramref name="channel"/> argument
		/// </summary>
		/// <param name="channel">
		/// <see cref="ChannelSetting"/> whose customization properties are being specified
		/// </param>
		/// <seealso cref="MultiChannelImageDescriptor.UpdateChannelCustomizations"/>
		public Render3dChannelSetting(ChannelSetting channel) {
			if(channel == null) {
				throw new ArgumentNullException("channel");
			}
			this.channel = channel;

			// Relays any change inside the per-plane clipping object as a change of the whole
			// IsClippedInSurfaceMode property.
			IsClippedInSurfaceMode.PropertyChanged += (_, __) => 
				OnPropertyChanged("IsClippedInSurfaceMode");
			
			channelListener = new WeakEventListener<PropertyChangedEventArgs>((_, args) => {
				// An empty name means any of the channel's properties may have changed, so every
				// dependent property is raised again.
				if(String.IsNullOrEmpty(args.PropertyName)) {
					OnPropertyChanged("IsSelected");
					OnPropertyChanged("IsTransparencyVisibleInMixedMode");
					OnPropertyChanged("IsSurfaceVisibleInMixedMode");
					OnPropertyChanged("Name");
				} else {
					switch(args.PropertyName) {
						// The mixed-mode getters include IsSelected, so they change along with it.
						case "IsSelected":
							OnPropertyChanged("IsSelected");
							OnPropertyChanged("IsTransparencyVisibleInMixedMode");
							OnPropertyChanged("IsSurfaceVisibleInMixedMode");
							break;
						case "Name":
							OnPropertyChanged("Name");
							break;
					}
				}
				// Raised for every channel change, whether a name was given or not.
				OnPropertyChanged("Channel");
			});
			// String.Empty registers the listener for all property names; it is kept in a field
			// because the WPF event manager holds listeners weakly.
			PropertyChangedEventManager.AddListener(this.channel, channelListener, String.Empty);
			// Runs last, after the subscriptions exist, and moves every value from zero to its
			// default with notifications.
			ResetAll();
		}

		/// <summary>
		/// The <see cref="ChannelSetting"/> whose render properties are being specified
		/// </summary>
		[NotNull]
		public ChannelSetting Channel {
			get { return channel; }
		}

		/// <summary>
		/// Whether the <see cref="Channel"/> is being painted
		/// </summary>
		public bool IsSelected {
			get { return Channel.IsSelected; }
			set { Channel.IsSelected = value; }
		}

		/// <summary>
		/// Whether the <see cref="Channel"/> can be painted
		/// </summary>
		public bool IsAvailable {
			get { return true; }
		}

		/// <summary>
		/// Always <see cref="ChannelSetting.Name"/>
		/// </summary>
		[NotNull]
		public string Name {
			get { return Channel.Name; }
		}

		#region Transparency Render Properties

		/// <summary>
		/// The value below which voxel intensities, represented with values between 0 and 100, are rendered with minimal opacity
		/// </summary>
		public double TransparencyThreshold {
			// Worked example: setting the ramp to 50 after a threshold of 80 leaves the raw
			// threshold at 80, but this returns min(100 - 50, 80) = 50.
			get {
				if(!isThresholdNewerThanRamp) {
					return Math.Min(100 - transparencyRamp, transparencyThreshold);
				}
				return transparencyThreshold;
			}
			set {
				// The ramp is captured before the flag flips, so a ramp trimmed by the new
				// threshold is announced too; with a newer ramp of 50, setting the threshold to 70
				// yields a ramp of min(50, 30) = 30 and raises both events.
				double wasThreshold = TransparencyThreshold;
				value = Math.Min(100.0, Math.Max(0.0, value));
				if(wasThreshold != value) {
					double wasRamp = TransparencyRamp;
					transparencyThreshold = value;
					isThresholdNewerThanRamp = true;
					OnPropertyChanged("TransparencyThreshold");
					if(TransparencyRamp != wasRamp) {
						OnPropertyChanged("TransparencyRamp");
					}
				}
			}
		}

		/// <summary>
		/// The distance (in percentage, from 0 to 100) over which voxel intensities are rendered with increasing opacity 
		/// above <see cref="TransparencyThreshold"/> until <see cref="TransparencyMaximum"/> is reached.
		/// </summary>
		public double TransparencyRamp {
			get {
				if(!isThresholdNewerThanRamp) {
					return transparencyRamp;
				}
				// Once the threshold is newer, the ramp is trimmed to the room left above it; the
				// raw ramp is kept and returns if the threshold drops again.
				return Math.Min(transparencyRamp, 100 - transparencyThreshold);
			}
			set {
				double wasRamp = TransparencyRamp;
				value = Math.Min(100.0, Math.Max(0.0, value));
				if(wasRamp != value) {
					// Mirrors the threshold setter: setting the ramp makes it the newer value, so
					// the effective threshold may now shrink and is announced if it does.
					double wasThreshold = TransparencyThreshold;
					transparencyRamp = value;
					isThresholdNewerThanRamp = false;
					OnPropertyChanged("TransparencyRamp");
					if(TransparencyThreshold != wasThreshold) {
						OnPropertyChanged("TransparencyThreshold");
					}
				}
			}
		}

		/// <summary>
		/// The opacity (in percentage, from 0 to 100) with which voxels whose intensities are above the level of 
		/// <see cref="TransparencyThreshold"/> + <see cref="TransparencyRamp"/> are rendered
		/// </summary>
		public double TransparencyMaximum {
			get { return transparencyMaximum; }
			set {
				double wasMaximum = TransparencyMaximum;
				// Independent of threshold and ramp; it is only clamped.
				value = Math.Min(100.0, Math.Max(0.0, value));
				if(wasMaximum != value) {
					transparencyMaximum = value;
					OnPropertyChanged("TransparencyMaximum");
				}
			}
		}

		/// <summary>
		/// Whether the <see cref="ChannelSetting"/> is rendered in transparent mode when <see cref="IsSelected"/> 
		/// is <value>false</value> and <see cref="IsSurfaceVisibleInMixedMode"/> is <value>true</value>, otherwise the value is ignored
		/// </summary>
		public bool IsTransparencyVisibleInMixedMode {
			get { return isTransparencyVisibleInMixedMode && IsSelected; }
			set {
				// While the channel is selected, at least one of the two modes stays visible;
				// turning off the last one deselects the channel instead and leaves its raw flag
				// true.
				bool wasVisible = IsTransparencyVisibleInMixedMode;
				if(wasVisible != value) {
					if(value) {
						// Freezes the surface flag at its effective value before selecting.
						// Example: a deselected channel with both raw flags true ends up showing
						// transparency only after this is set to true.
						isSurfaceVisibleInMixedMode = IsSurfaceVisibleInMixedMode;
						IsSelected = true;
						isTransparencyVisibleInMixedMode = true;
					} else if(isSurfaceVisibleInMixedMode) {
						isTransparencyVisibleInMixedMode = false;
					} else {
						IsSelected = false;
					}
					// Both properties are raised because every branch can change the other's
					// effective value through IsSelected.
					OnPropertyChanged("IsTransparencyVisibleInMixedMode");
					OnPropertyChanged("IsSurfaceVisibleInMixedMode");
				}
			}
		}

		#endregion

		#region Surface Render Properties

		/// <summary>
		/// The value below which voxel intensities are ignored, represented with values between 0 and 100,
		/// where their light absorption transitions to their light reflectivity.
		/// </summary>
		public double SurfaceLevel {
			get { return surfaceLevel; }
			set {
				double wasLevel = SurfaceLevel;
				// Clamped like every numeric setting: -5 becomes 0, 150 becomes 100, and a result
				// equal to the current value raises nothing.
				value = Math.Min(100.0, Math.Max(0.0, value));
				if(wasLevel != value) {
					surfaceLevel = value;
					OnPropertyChanged("SurfaceLevel");
				}
			}
		}

		/// <summary>
		/// Whether the <see cref="ChannelSetting"/> is rendered in surface mode when <see cref="IsSelected"/>
		/// is <value>false</value> and <see cref="IsTransparencyVisibleInMixedMode"/> is <value>true</value>, otherwise the value is ignored
		/// </summary>
		public bool IsSurfaceVisibleInMixedMode {
			get { return isSurfaceVisibleInMixedMode && IsSelected; }
			set {
				bool wasVisible = IsSurfaceVisibleInMixedMode;
				if(wasVisible != value) {
					if(value) {
						// Same rules as IsTransparencyVisibleInMixedMode, with the roles of the
						// two modes swapped.
						isTransparencyVisibleInMixedMode = IsTransparencyVisibleInMixedMode;
						IsSelected = true;
						isSurfaceVisibleInMixedMode = true;
					} else if(isTransparencyVisibleInMixedMode) {
						isSurfaceVisibleInMixedMode = false;
					} else {
						IsSelected = false;
					}
					OnPropertyChanged("IsTransparencyVisibleInMixedMode");
					OnPropertyChanged("IsSurfaceVisibleInMixedMode");
				}
			}
		}

		#endregion

		#region Lighting Render Properties

		/// <summary>
		/// The strength, from 0 to 100, of the shading and coloring applied to voxels independent of lighting 
		/// from the <see cref="Fast3DView"/> sources, <see cref="Fast3DView.IsHeadLampEnabled"/>, <see cref="Fast3DView.AreDirectionalLightsEnabled"/>, etc
		/// </summary>
		public double AmbientLightIntensity {
			get { return ambientLightIntensity; }
			set {
				double wasIntensity = AmbientLightIntensity;
				value = Math.Min(100.0, Math.Max(0.0, value));
				if(wasIntensity != value) {
					ambientLightIntensity = value;
					OnPropertyChanged("AmbientLightIntensity");
				}
			}
		}

		/// <summary>
		/// The strength, from 0 to 100, of the shading and coloring applied to voxels dependent of lighting 
		/// from the <see cref="Fast3DView"/> sources, <see cref="Fast3DView.IsHeadLampEnabled"/>, <see cref="Fast3DView.AreDirectionalLightsEnabled"/>, etc
		/// </summary>
		public double SpecularLightIntensity {
			get { return specularLightIntensity; }
			set {
				double wasIntensity = SpecularLightIntensity;
				value = Math.Min(100.0, Math.Max(0.0, value));
				if(wasIntensity != value) {
					specularLightIntensity = value;
					OnPropertyChanged("SpecularLightIntensity");
				}
			}
		}

		/// <summary>
		/// The sharpness, from 0 to 100, of the light highlights caused by surface render shading
		/// </summary>
		public double Shininess {
			get { return shininess; }
			set {
				double wasShininess = Shininess;
				value = Math.Min(100.0, Math.Max(0.0, value));
				if(wasShininess != value) {
					shininess = value;
					OnPropertyChanged("Shininess");
				}
			}
		}

		/// <summary>
		/// Whether <see cref="ChannelSetting"/> is clipped in surface mode by the <see cref="ImagePlane"/> image clipping plane
		/// </summary>
		[NotNull]
		public PlaneIndexedObject<bool> IsClippedInSurfaceMode {
			get { return isClippedInSurfaceMode; }
		}

		#endregion

		/// <summary>
		/// Resets render property values of <see cref="ChannelSetting"/> that correspond to the flags of the specified <paramref name="feature"/>
		/// to their default values.  If the enum value <see cref="Render3dFeatures.All"/> has been specified for <paramref name="feature"/>,
		/// all render properties will be reset to their respective defaults
		/// </summary>
		/// <param name="feature">
		/// Enum value or text representation of one or more <see cref="Render3dFeatures"/> render properties whose default values are being written over
		/// </param>
		public void Reset(object feature) {
			if(feature == null) {
				throw new ArgumentNullException("feature");
			}
			// Accepts the enum itself, or anything whose ToString text
			// Render3dExtensions.ParseFeatures turns into features.
			Render3dFeatures features = feature is Render3dFeatures ? (Render3dFeatures) feature : Render3dExtensions.ParseFeatures(feature.ToString());

			// A group is reset only when all of its flags are present in the request.
			if((features & Render3dFeatures.Transparency) == Render3dFeatures.Transparency) {
				// Threshold is set before ramp, so the ramp becomes the newer value; 12.5 + 50
				// fits within 100, so neither is trimmed.
				TransparencyThreshold = 12.5;
				TransparencyMaximum = 100;
				TransparencyRamp = 50;
			}
			if((features & Render3dFeatures.IsoSurfaces) == Render3dFeatures.IsoSurfaces) {
				SurfaceLevel = 20;
			}
			if((features & Render3dFeatures.SurfaceLighting) == Render3dFeatures.SurfaceLighting) {
				AmbientLightIntensity = 0;
				SpecularLightIntensity = 100;
				Shininess = 30;
			}
		}

		/// <summary>
		/// Resets all render properties of <see cref="ChannelSetting"/> to their default values
		/// </summary>
		public void ResetAll() { Reset(Render3dFeatures.All); }

		#region Internal IXmlSerialization methods

		public void WriteElement(XmlWriter writer) {
			if(writer == null) {
				throw new ArgumentNullException("writer");
			}
			writer.WriteStartElement(XmlElementName, XmlNamespace);
			WriteXml(writer);
			writer.WriteEndElement();
		}

		public System.Xml.Schema.XmlSchema GetSchema() { return null; }

		public void WriteXml(XmlWriter writer) {
			if(writer == null) {
				throw new ArgumentNullException("writer");
			}
			// Channel identity is written as attributes of the enclosing element; DyeName is left
			// out when null, so reading keeps the channel's existing dye name.
			writer.WriteAttributeString("Name", Channel.Name);
			writer.WriteAttributeString("IsSelected", XmlConvert.ToString(Channel.IsSelected));
			if(Channel.DyeName != null) {
				writer.WriteAttributeString("DyeName", Channel.DyeName);
			}
			// Uses ColorConverter's invariant string form, which ReadXml reads back with
			// ConvertFromInvariantString.
			writer.WriteAttributeString("Color", new ColorConverter().ConvertToInvariantString(Channel.Color));

			writer.WriteStartElement(TransparencyXmlElementName, XmlNamespace);
			// Effective value, so false whenever the channel is not selected.
			writer.WriteAttributeString("IsVisibleInMixedMode", XmlConvert.ToString(IsTransparencyVisibleInMixedMode));

			writer.WriteStartElement(OpacityTransferFunctionXmlElementName, XmlNamespace);
			// Ramp comes before Threshold, and ReadTransparency applies attributes in document
			// order, so the threshold becomes newer on reload. Because the written effective
			// values sum to at most 100, neither is trimmed.
			writer.WriteAttributeString("Ramp", XmlConvert.ToString(TransparencyRamp));
			writer.WriteAttributeString("Maximum", XmlConvert.ToString(TransparencyMaximum));
			writer.WriteAttributeString("Threshold", XmlConvert.ToString(TransparencyThreshold));
			writer.WriteEndElement();

			writer.WriteEndElement();

			writer.WriteStartElement(SurfaceXmlElementName, XmlNamespace);
			writer.WriteAttributeString("Level", XmlConvert.ToString(SurfaceLevel));
			writer.WriteAttributeString("IsVisibleInMixedMode", XmlConvert.ToString(IsSurfaceVisibleInMixedMode));

			writer.WriteStartElement(IsClippingEnabledXmlElementName, XmlNamespace);
			// One attribute per ImagePlane member, named by its enum text, which ReadSurface
			// parses back with Enum.TryParse.
			foreach(ImagePlane plane in Enum.GetValues(typeof(ImagePlane))) {
				writer.WriteAttributeString(plane.ToString(), XmlConvert.ToString(IsClippedInSurfaceMode[plane]));
			}
			writer.WriteEndElement();

			// Lighting is nested inside the IsoSurface element, which is why ReadSurface is the
			// method that reads it.
			writer.WriteStartElement(LightingXmlElementName, XmlNamespace);
			writer.WriteAttributeString("AmbientLightIntensity", XmlConvert.ToString(AmbientLightIntensity));
			writer.WriteAttributeString("SpecularLightIntensity", XmlConvert.ToString(SpecularLightIntensity));
			writer.WriteAttributeString("Shininess", XmlConvert.ToString(Shininess));
			writer.WriteEndElement();

			writer.WriteEndElement();
		}

		public void ReadXml(XmlReader reader) {
			if(reader == null) {
				throw new ArgumentNullException("reader");
			}
			// The element's own name marks where the child loop stops.
			string localName = reader.Name;
			while(reader.MoveToNextAttribute()) {
				switch(reader.LocalName) {
					case "DyeName":
						Channel.DyeName = reader.Value;
						break;
					case "Name":
						Channel.Name = reader.Value;
						break;
					case "Color":
						// The converter throws on text it cannot parse as a colour.
						Channel.Color = (System.Windows.Media.Color) new ColorConverter().ConvertFromInvariantString(reader.Value);
						break;
					case "IsSelected":
						// Selection is applied before the Transparency and IsoSurface children,
						// whose mixed-mode setters may then select or deselect the channel again.
						Channel.IsSelected = XmlConvert.ToBoolean(reader.Value);
						break;
				}
			}
			// Returns from the attributes to the element, so that IsEmptyElement and Read act on
			// the element itself.
			if(reader.NodeType == XmlNodeType.Attribute) {
				reader.MoveToElement();
			}
			// A self-closing element has no children; Read consumes it and leaves the reader on
			// the next node.
			if(reader.IsEmptyElement) {
				reader.Read();
				return;
			}
			reader.Read();
			reader.MoveToContent();
			// Walks the children until the reader reaches a node with the element's own name,
			// normally its end tag; unknown nodes are stepped over one Read at a time.
			while(reader.Name != localName && !reader.EOF) {
				if(reader.IsStartElement(TransparencyXmlElementName, XmlNamespace)) {
					ReadTransparency(reader);
				} else if(reader.IsStartElement(SurfaceXmlElementName, XmlNamespace)) {
					ReadSurface(reader);
				} else {
					reader.Read();
				}
				reader.MoveToContent();
			}
			// Consumes the end tag, leaving the reader after the whole element.
			reader.ReadEndElement();
		}

		private void ReadSurface(XmlReader reader) {
			string localName = reader.Name;
			while(reader.MoveToNextAttribute()) {
				switch(reader.LocalName) {
					case "IsVisibleInMixedMode":
						IsSurfaceVisibleInMixedMode = XmlConvert.ToBoolean(reader.Value);
						break;
					case "Level":
						SurfaceLevel = XmlConvert.ToDouble(reader.Value);
						break;
				}
			}
			if(reader.NodeType == XmlNodeType.Attribute) {
				reader.MoveToElement();
			}
			if(reader.IsEmptyElement) {
				reader.Read();
				return;
			}
			reader.Read();
			reader.MoveToContent();
			// Stops on the IsoSurface end tag without consuming it; the caller's loop then steps
			// over that tag as an unrecognised node.
			while(reader.Name != localName && !reader.EOF) {
				if(reader.IsStartElement(IsClippingEnabledXmlElementName, XmlNamespace)) {
					ImagePlane plane;
					while(reader.MoveToNextAttribute()) {
						// Attributes that are not ImagePlane names are ignored.
						if(Enum.TryParse(reader.LocalName, out plane)) {
							IsClippedInSurfaceMode[plane] = XmlConvert.ToBoolean(reader.Value);
						}
					}
				} else if(reader.IsStartElement(LightingXmlElementName, XmlNamespace)) {
					double value;
					while(reader.MoveToNextAttribute()) {
						value = XmlConvert.ToDouble(reader.Value);
						switch(reader.LocalName) {
							case "AmbientLightIntensity":
								AmbientLightIntensity = value;
								break;
							case "SpecularLightIntensity":
								SpecularLightIntensity = value;
								break;
							case "Shininess":
								Shininess = value;
								break;
						}
					}
				}
				// Both children are written without content, so one Read moves past the child just
				// handled.
				reader.Read();
				reader.MoveToContent();
			}
		}

		private void ReadTransparency(XmlReader reader) {
			string stringValue;

			// GetAttribute leaves the reader on the element, so no MoveToElement is needed before
			// the empty check.
			stringValue = reader.GetAttribute("IsVisibleInMixedMode");
			if(stringValue != null) {
				IsTransparencyVisibleInMixedMode = XmlConvert.ToBoolean(stringValue);
			}
			if(reader.IsEmptyElement) {
				reader.Read();
				return;
			}

			// Like ReadSurface, stops on this element's end tag and leaves it for the caller.
			string localName = reader.Name;
			reader.Read();
			reader.MoveToContent();
			while(reader.Name != localName && !reader.EOF) {
				if(reader.IsStartElement(OpacityTransferFunctionXmlElementName, XmlNamespace)) {
					double value;
					while(reader.MoveToNextAttribute()) {
						value = XmlConvert.ToDouble(reader.Value);
						switch(reader.LocalName) {
							case "Ramp":
								TransparencyRamp = value;
								break;
							case "Maximum":
								TransparencyMaximum = value;
								break;
							case "Threshold":
								TransparencyThreshold = value;
								break;
						}
					}
				}
				reader.Read();
				reader.MoveToContent();
			}
		}
		#endregion

	}
}
