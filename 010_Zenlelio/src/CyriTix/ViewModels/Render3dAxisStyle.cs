/*
 * Holds three on/off switches for the 3D view: the bounding box, the coloured axes and the
 * annotated axes, stored as bits of one small field. A change notification is raised only when a
 * bit actually flips. Annotated axes show only while the supported features include them. Changing
 * the supported features re-raises that property whenever its effective value changes. The style
 * saves as three boolean attributes and reads them back from the same attributes.
 */
using Zenlelio.Micro;
using System;
using System.Xml;
using System.Xml.Serialization;
using CyriTix.View;
using CyriTix.ViewModels;

namespace CyriTix.ViewModels {
	/// <summary>
	/// A model used to style axes in <see cref="T:Fast3DView"/>, the <see cref="Annotation3DAxisControl"/>, and the <see cref="Fast3DView"/> MDRPs.
	/// </summary>
	[XmlRoot("AxisStyle", Namespace = Render3dExtensions.XmlNamespace)]
	public class Render3dAxisStyle : LightweightViewModelBase, IXmlSerializableElement, IXmlSerializable {
		internal const string XmlElementName = "AxisStyle";

		/// <summary>
		/// Bit masks into state; all three start set, so a new style shows the box, coloured axes
		/// and annotated axes.
		/// </summary>
		private const sbyte Box = 1 << 0;
		private const sbyte Color = 1 << 1;
		private const sbyte Annotations = 1 << 2;
		private sbyte state = Box | Color | Annotations;
		private Render3dFeatures supportedFeatures = Render3dFeatures.AnnotatedAxes;
		
		public Render3dAxisStyle() {
		}

		/// <summary>
		/// Whether a box is drawn around the 3d view
		/// </summary>
		public bool IsBoxVisible {
			get { return GetValue(Box); }
			set { SetValue(Box, "IsBoxVisible", value); }
		}

		/// <summary>
		/// Whether the X-, Y-, and Z-axes are drawn as colored lines
		/// </summary>
		public bool AreColoredAxesVisible {
			get { return GetValue(Color); }
			set { SetValue(Color, "AreColoredAxesVisible", value); }
		}

		/// <summary>
		/// Whether the X-, Y-, and Z-axes are annotated
		/// </summary>
		public bool AreAnnotatedAxesVisible {
			// The setter stores the flag even while annotated axes are unsupported, so the stored
			// choice comes back when support returns.
			get { return (supportedFeatures & Render3dFeatures.AnnotatedAxes) != 0 && GetValue(Annotations); }
			set { SetValue(Annotations, "AreAnnotatedAxesVisible", value); }
		}

		internal Render3dFeatures SupportedFeatures {
			get { return supportedFeatures; }
			set {
				// Compares effective visibility before and after, because only the getter combines
				// the flag with the supported features.
				bool wasAnnotatedAxesVisible = AreAnnotatedAxesVisible;
				supportedFeatures = value;
				if(AreAnnotatedAxesVisible != wasAnnotatedAxesVisible) {
					OnPropertyChanged("AreAnnotatedAxesVisible");
				}
			}
		}

		public void WriteElement(XmlWriter writer) {
			if(writer == null) {
				throw new ArgumentNullException("writer");
			}
			writer.WriteStartElement(XmlElementName, Render3dExtensions.XmlNamespace);
			WriteXml(writer);
			writer.WriteEndElement();
		}

		public System.Xml.Schema.XmlSchema GetSchema() { return null; }

		public void ReadXml(XmlReader reader) {
			if(reader == null) {
				throw new ArgumentNullException("reader");
			}
			while(reader.MoveToNextAttribute()) {
				// Only known attributes are converted, so other attributes such as namespace
				// declarations are passed over.
				switch(reader.LocalName) {
					case "IsBoxVisible":
						IsBoxVisible = XmlConvert.ToBoolean(reader.Value);
						break;
					case "AreColoredAxesVisible":
						AreColoredAxesVisible = XmlConvert.ToBoolean(reader.Value);
						break;
					case "AreAnnotatedAxesVisible":
						AreAnnotatedAxesVisible = XmlConvert.ToBoolean(reader.Value);
						break;
				}
			}
			Render3dExtensions.LeaveElement(reader);
		}

		public void WriteXml(XmlWriter writer) {
			if(writer == null) {
				throw new ArgumentNullException("writer");
			}
			writer.WriteAttributeString("IsBoxVisible", XmlConvert.ToString(IsBoxVisible));
			writer.WriteAttributeString("AreColoredAxesVisible", XmlConvert.ToString(AreColoredAxesVisible));
			// Writes the effective value, so false is saved while annotated axes are unsupported.
			writer.WriteAttributeString("AreAnnotatedAxesVisible", XmlConvert.ToString(AreAnnotatedAxesVisible));
		}

		private bool GetValue(sbyte flag) {
			return (state & flag) == flag;
		}

		private void SetValue(sbyte flag, string property, bool value) {
			bool wasValue = GetValue(flag);
			if(value != wasValue) {
				if(value) {
					state |= flag;
				} else {
					// The ~ operator widens to int, so the result is cast back to sbyte; for flag
					// 2, ~2 is -3, bits 11111101, and the AND clears only that bit.
					state &= unchecked((sbyte)~flag);
				}
				OnPropertyChanged(property);
			}
		}
	}
}
