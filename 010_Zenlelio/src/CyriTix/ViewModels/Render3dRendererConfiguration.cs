/*
 * Keeps the renderer options of the 3D view: texture modes, hardware use, texture opacity and
 * switching angle, and the share of video memory allowed for volume rendering. Its numeric setters
 * reject out-of-range input with ArgumentOutOfRangeException instead of clamping. VideoMemory and
 * IsAutoMemoryEnabled are coupled: switching auto on forces the memory to 100, and any memory
 * value other than 100 switches auto off. WriteXml omits the memory while auto is on, and ReadXml
 * switches auto on before it reads, so an element without the memory loads with auto on.
 */
using Zenlelio.Micro;
using System;
using System.Xml;
using System.Xml.Serialization;

namespace CyriTix.ViewModels
{
	/// <summary>
	/// Holds settings of the 3d renderer regarding the use of textures, blended maps,
	/// hardware acceleration and texture memory determination.
	/// </summary>
	[XmlRoot(ElementName = XmlElementName, Namespace = Render3dExtensions.XmlNamespace)]
    public class Render3dRendererConfiguration : LightweightViewModelBase, IXmlSerializableElement
	{
        internal const string XmlElementName = "RendererConfiguration";

		/// <summary>
		/// The field defaults are the same values ResetAll restores.
		/// </summary>
		private bool are3DTexturesEnabled = true;
        private bool areBorderTrianglesVisible = false;
        private bool areIntensityAlphaTexturesEnabled = false;
        private bool arePaletteTexturesEnabled = false;
        private bool isSeriesRenderingHardwareAccelerated = true;
        private bool areDisplayListsEnabled = false;

        private bool isOpenGlHardware = true;
        /// <summary>
        /// Auto starts on together with videoMemory at 100, the same pair of values the auto setter
        /// produces when switched on.
        /// </summary>
        private bool isAutoMemoryEnabled = true;

        /// <summary>
        /// Opacity and video memory are percentages in 0..100, and the switching angle lies in
        /// 0..90, as their setters enforce.
        /// </summary>
        private Double textureOpacity = 100;
        private Double textureSwitchingAngle = 45;
        private Double videoMemory = 100;

		/// <summary>
		/// Gets or sets the allowed percentage of available video memory for volumetric rendering.
		/// </summary>
		/// <value>The video memory.</value>
		public double VideoMemory
		{
			get
			{
				return this.videoMemory;
			}

			set
			{
				double oldValue = this.VideoMemory;
				double newValue = value;
				// An unchanged value returns before the range check, so it never throws and raises
				// nothing.
				if (oldValue == newValue)
				{
					return;
				}
				else if ((newValue < 0) || (newValue > 100))
				{
					throw new ArgumentOutOfRangeException("value");
				}

				// Example: with auto on and 100 stored, setting 80 first switches auto off, which
				// raises IsAutoMemoryEnabled, then stores 80 and raises VideoMemory. Setting 100
				// while auto is off stores 100 but leaves auto off. Switching auto off here does
				// not call back into this setter, because the auto setter writes the memory only
				// when switched on.
				if (newValue != 100)
				{
					// Disable auto mode only in case value is below 100 percent.
					// Otherwise just leave the mode as is.
					this.IsAutoMemoryEnabled = false;
				}

				this.videoMemory = newValue;
				this.OnPropertyChanged("VideoMemory");
			}
		}

		/// <summary>
		/// Gets or sets the maximum allowed angle between the projection plane and the texture slice
		/// which gets used for drawing texture.
		/// Slice textures also get used on the surface of the 3d object, so it looks smooth.
		/// </summary>
		/// <value>The texture switching angle.</value>
		public Double TextureSwitchingAngle
		{
			get
			{
				return this.textureSwitchingAngle;
			}

			set
			{
				double oldValue = this.TextureSwitchingAngle;
				double newValue = value;
				if (oldValue == newValue)
				{
					return;
				}

				// The bounds are inclusive: 0 and 90 are accepted and 90.5 throws. A rejected
				// value leaves the stored angle unchanged and raises nothing.
				if ((newValue < 0) || (newValue > 90))
				{
					throw new ArgumentOutOfRangeException("value");
				}

				this.textureSwitchingAngle = newValue;
				this.OnPropertyChanged("TextureSwitchingAngle");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether video memory setting gets adjusted automatically.
		/// In this case the value is set to maximum, which will lead to a adjustment depending on the
		/// situation, so there is enough memory left for well working renderer.
		/// If on, automatic adjustment is done.
		/// </summary>
		/// <value>True, automatic memory adjustment enabled.</value>
		public bool IsAutoMemoryEnabled
		{
			get
			{
				return this.isAutoMemoryEnabled;
			}

			set
			{
				bool oldValue = this.IsAutoMemoryEnabled;
				bool newValue = value;
				if (oldValue == newValue)
				{
					return;
				}

				// The flag is stored before VideoMemory is set, and setting 100 does not touch the
				// flag, so the two setters do not recurse. Listeners therefore see the VideoMemory
				// notification before the IsAutoMemoryEnabled one.
				this.isAutoMemoryEnabled = newValue;
				if (newValue)
				{
					// Give renderer the chance to have it adjusted automatically.
					this.VideoMemory = 100;
				}

				this.OnPropertyChanged("IsAutoMemoryEnabled");
			}
		}

		/// <summary>
		/// Indicates, that we're rendering on GPU, otherwise set it to CPU mode.
		/// </summary>
		/// <value>True, if using hardware acceleration.</value>
		public bool UseOpenGlHardwareRenderer
		{
			get
			{
				return this.isOpenGlHardware;
			}

			set
			{
				bool oldValue = this.UseOpenGlHardwareRenderer;
				bool newValue = value;
				if (oldValue != newValue)
				{
					this.isOpenGlHardware = newValue;
					this.OnPropertyChanged("UseOpenGlHardwareRenderer");
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [are3 D textures enabled].
		/// </summary>
		/// <value>
		/// <c>true</c> if [are3 D textures enabled]; otherwise, <c>false</c>.
		/// </value>
		public bool Are3DTexturesEnabled
		{
			get
			{
				return this.are3DTexturesEnabled;
			}

			set
			{
				bool oldValue = this.Are3DTexturesEnabled;
				bool newValue = value;
				if (oldValue != newValue)
				{
					this.are3DTexturesEnabled = newValue;
					this.OnPropertyChanged("Are3DTexturesEnabled");
				}
			}
		}

		/// <summary>
		/// Indicates, that a border is to be drawn around every triangle of the rendered result.
		/// </summary>
		/// <value>True, if border will be added around triangles.</value>
		public bool AreBorderTrianglesVisible
		{
			get
			{
				return this.areBorderTrianglesVisible;
			}

			set
			{
				bool oldValue = this.AreBorderTrianglesVisible;
				bool newValue = value;
				if (oldValue != newValue)
				{
					this.areBorderTrianglesVisible = newValue;
					this.OnPropertyChanged("AreBorderTrianglesVisible");
				}
			}
		}

		/// <summary>
		/// If activated, textures will be drawn with a blended map between intensity and alpha.
		/// Red ch1 is accumulated with blue ch2. Sum gets checked against an alpha texture, so visible
		/// object is extracted from the overlaying background.
		/// </summary>
		/// <value>True, if blended map enabled.</value>
		public bool AreIntensityAlphaTexturesEnabled
		{
			get
			{
				return this.areIntensityAlphaTexturesEnabled;
			}

			set
			{
				bool oldValue = this.AreIntensityAlphaTexturesEnabled;
				bool newValue = value;
				if (oldValue != newValue)
				{
					this.areIntensityAlphaTexturesEnabled = newValue;
					this.OnPropertyChanged("AreIntensityAlphaTexturesEnabled");
				}
			}
		}

		/// <summary>
		/// If enabled renders textures using a LUT palette instead of blending red and blue.
		/// </summary>
		/// <value>True, if LUT is enabled.</value>
		public bool ArePaletteTexturesEnabled
		{
			get
			{
				return this.arePaletteTexturesEnabled;
			}

			set
			{
				bool oldValue = this.ArePaletteTexturesEnabled;
				bool newValue = value;
				if (oldValue != newValue)
				{
					this.arePaletteTexturesEnabled = newValue;
					this.OnPropertyChanged("ArePaletteTexturesEnabled");
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [is series rendering hardware accelerated].
		/// </summary>
		/// <value>
		/// <c>true</c> if [is series rendering hardware accelerated]; otherwise, <c>false</c>.
		/// </value>
		public bool IsSeriesRenderingHardwareAccelerated
		{
			get
			{
				return this.isSeriesRenderingHardwareAccelerated;
			}

			set
			{
				bool oldValue = this.IsSeriesRenderingHardwareAccelerated;
				bool newValue = value;
				if (oldValue != newValue)
				{
					this.isSeriesRenderingHardwareAccelerated = newValue;
					this.OnPropertyChanged("IsSeriesRenderingHardwareAccelerated");
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether display lists are enabled.
		/// </summary>
		/// <value>
		/// <c>true</c> if [are display lists enabled]; otherwise, <c>false</c>.
		/// </value>
		public bool AreDisplayListsEnabled
		{
			get
			{
				return this.areDisplayListsEnabled;
			}

			set
			{
				bool oldValue = this.AreDisplayListsEnabled;
				bool newValue = value;
				if (oldValue != newValue)
				{
					this.areDisplayListsEnabled = newValue;
					this.OnPropertyChanged("AreDisplayListsEnabled");
				}
			}
		}

		/// <summary>
		/// Gets or sets the opacity, the textures are drawn with.
		/// </summary>
		/// <value>The opacity in percent.</value>
		public Double TextureOpacity
		{
			get
			{
				return this.textureOpacity;
			}

			set
			{
				double oldValue = this.TextureOpacity;
				double newValue = value;
				if (oldValue == newValue)
				{
					return;
				}
				else if ((newValue < 0) || (newValue > 100))
				{
					throw new ArgumentOutOfRangeException("value");
				}

				this.textureOpacity = newValue;
				this.OnPropertyChanged("TextureOpacity");
			}
		}

		/// <summary>
		/// Resets all settings of the renderer configuration to their defaults.
		/// </summary>
		public void ResetAll()
		{
			// Writes the fields directly, which skips the range checks, the auto/memory coupling
			// and the per-property notifications. The single notification with an empty property
			// name below tells WPF bindings that every property may have changed.
			this.are3DTexturesEnabled = true;
			this.isSeriesRenderingHardwareAccelerated = true;
			this.areBorderTrianglesVisible = false;
			this.areIntensityAlphaTexturesEnabled = false;
			this.arePaletteTexturesEnabled = false;
			this.areDisplayListsEnabled = false;

			this.isOpenGlHardware = true;
			this.textureOpacity = 100;
			this.textureSwitchingAngle = 45;
			this.videoMemory = 100;
			this.isAutoMemoryEnabled = true;

			// Global update, all members may be changed
			this.OnPropertyChanged(string.Empty);
		}

        #region IXmlSerializableElement

        public void WriteElement(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            writer.WriteStartElement(XmlElementName, Render3dExtensions.XmlNamespace);
            this.WriteXml(writer);
            writer.WriteEndElement();
        }

        #endregion IXmlSerializableElement

        #region IXmlSerializable

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            if (null == reader)
            {
                throw new ArgumentNullException("reader");
            }

            // Auto is switched on before any attribute is read, and only a VideoMemory attribute
            // switches it off again. Example: from auto on with 100, an element carrying VideoMemory="60" loads as
            // auto off with 60. An element written while auto was on has no VideoMemory, so it
            // loads as auto on with the memory at 100.
            this.IsAutoMemoryEnabled = true;

            // Attributes are applied through the setters in document order; missing ones keep
            // their current values and unknown names are skipped.
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    // XmlConvert.ToBoolean accepts true, false, 1 and 0 and throws FormatException
                    // on any other text.
                    case "AreDisplayListsEnabled":
                        this.AreDisplayListsEnabled = XmlConvert.ToBoolean(reader.Value);
                        break;
                    case "Are3DTexturesEnabled":
                        this.Are3DTexturesEnabled = XmlConvert.ToBoolean(reader.Value);
                        break;
                    case "AreBorderTrianglesVisible":
                        this.AreBorderTrianglesVisible = XmlConvert.ToBoolean(reader.Value);
                        break;
                    case "AreIntensityAlphaTexturesEnabled":
                        this.AreIntensityAlphaTexturesEnabled = XmlConvert.ToBoolean(reader.Value);
                        break;
                    case "ArePaletteTexturesEnabled":
                        this.ArePaletteTexturesEnabled = XmlConvert.ToBoolean(reader.Value);
                        break;
                    case "IsSeriesRenderingHardwareAccelerated":
                        this.IsSeriesRenderingHardwareAccelerated = XmlConvert.ToBoolean(reader.Value);
                        break;
                    case "TextureOpacity":
                        // TextureOpacity, TextureSwitchingAngle and VideoMemory go through setters
                        // that throw, so a saved TextureOpacity="150" stops the read with
                        // ArgumentOutOfRangeException, and the attributes read before it stay
                        // applied.
                        this.TextureOpacity = XmlConvert.ToDouble(reader.Value);
                        break;
                    case "UseOpenGlHardwareRenderer":
                        this.UseOpenGlHardwareRenderer = XmlConvert.ToBoolean(reader.Value);
                        break;
                    case "VideoMemory":
                        this.IsAutoMemoryEnabled = false;
                        // With auto already off, any value in 0..100, including exactly 100, is
                        // stored as given.
                        this.VideoMemory = XmlConvert.ToDouble(reader.Value);
                        break;
                    case "TextureSwitchingAngle":
                        this.TextureSwitchingAngle = XmlConvert.ToDouble(reader.Value);
                        break;
                    default:
                        break;
                }
            }

            Render3dExtensions.LeaveElement(reader);
        }

        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // The attribute names are literals that must match the cases in ReadXml for a saved
            // element to load back.
            writer.WriteAttributeString("AreDisplayListsEnabled", XmlConvert.ToString(this.AreDisplayListsEnabled));
            writer.WriteAttributeString("Are3DTexturesEnabled", XmlConvert.ToString(this.Are3DTexturesEnabled));
            writer.WriteAttributeString("AreBorderTrianglesVisible", XmlConvert.ToString(this.AreBorderTrianglesVisible));
            writer.WriteAttributeString("AreIntensityAlphaTexturesEnabled", XmlConvert.ToString(this.AreIntensityAlphaTexturesEnabled));
            writer.WriteAttributeString("ArePaletteTexturesEnabled", XmlConvert.ToString(this.ArePaletteTexturesEnabled));
            writer.WriteAttributeString("IsSeriesRenderingHardwareAccelerated", XmlConvert.ToString(this.IsSeriesRenderingHardwareAccelerated));
            writer.WriteAttributeString("UseOpenGlHardwareRenderer", XmlConvert.ToString(this.UseOpenGlHardwareRenderer));
            writer.WriteAttributeString("TextureOpacity", XmlConvert.ToString(this.TextureOpacity));
            writer.WriteAttributeString("TextureSwitchingAngle", XmlConvert.ToString(this.TextureSwitchingAngle));

            // VideoMemory is written only while auto is off: with auto on, nine attributes are
            // written; with auto off, ten, the last holding the current percentage.
            if (!this.IsAutoMemoryEnabled)
            {
                writer.WriteAttributeString("VideoMemory", XmlConvert.ToString(this.VideoMemory));
            }
        }

        #endregion IXmlSerializable
    }
}
