using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Zenlelio.Micro;
using CyriTix;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Utilities;

namespace CyriTix.View
{
	/// <summary>A channel setting.</summary>
	[DebuggerDisplay("ChannelSetting Id={Id} {Low} {High} {Gamma} {ColorMode}; Name={Name}")]
	public class ChannelSetting : DataMapping
	{
		/// <summary>The default color mode</summary>
		private const ChannelColorModes DefaultColorMode = ChannelColorModes.Color;

		/// <summary>The default weight</summary>
		private const double DefaultWeight = 1.0;

		/// <summary>The default palette name</summary>
		private const string DefaultPaletteName = "dawn";

		/// <summary>The default <see cref="IlluminationType"/>.</summary>
		private const IlluminationType DefaultIlluminationType = IlluminationType.None;

		/// <summary>The default color.</summary>
		private static Color defaultColor = Colors.White;

		/// <summary>The color mode listitem collection.</summary>
		private static MetadataListItemCollection colorModeListItems;

		#region constructor

		/// <summary>Initializes a new instance of the <see cref="ChannelSetting"/> class.</summary>
		public ChannelSetting()
		{
		}

		#endregion constructor

		#region public properties

		/// <summary>Gets the default colors listitems.</summary>
		/// <value>The default colors.</value>
		public static MetadataListItemCollection DefaultColors
		{
			get
			{
				// Builds a new collection on every read, so callers may add items without changing
				// the shared list; ColorSelectionListItems relies on this.
				MetadataListItemCollection mlic = new MetadataListItemCollection(
					Colors.White, "@S_White|White",
					Colors.Aqua, "@S_Turquoise|Turquoise",
					Colors.Blue, "@S_Blue|Blue",
					Colors.Lime, "@S_Green|Green",
					Colors.Yellow, "@S_Yellow|Yellow",
					Color.FromRgb(255, 127, 0), "@S_Orange|Orange",
					Colors.Red, "@S_Red|Red",
					Colors.Fuchsia, "@S_Violet|Violet");

				return mlic;
			}
		}

		/// <summary>Gets the color mode listitems.</summary>
		/// <value>The color mode listitems.</value>
		public static MetadataListItemCollection ColorModeListItems
		{
			get
			{
				if (colorModeListItems == null)
				{
					// Created once and cached in a static field; Color is listed twice so both the
					// "Color" and "Custom" entries map to ChannelColorModes.Color.
					colorModeListItems = new MetadataListItemCollection(
						ChannelColorModes.None, "@S_None|None",
						ChannelColorModes.Color, "S_Color|Color",
						ChannelColorModes.Color, "S_Custom|Custom",
						ChannelColorModes.Dye, "@S_Dye|Dye",
						ChannelColorModes.Palette, "@S_Palette|Palette",
						ChannelColorModes.Depth, "@S_Depth|Depth",
						ChannelColorModes.Indeterminate, "-");
				}

				return colorModeListItems;
			}
		}

		/// <summary>Gets the color selection listitems.</summary>
		/// <value>The color selection listitems.</value>
		public MetadataListItemCollection ColorSelectionListItems
		{
			get
			{
				// DefaultColors returns a fresh collection each time, so appending the original
				// colour here never leaks into other channels.
				MetadataListItemCollection mlic = DefaultColors;
				mlic.Add(new MetadataListItem(OriginalColor, "@S_Original|Original"));

				return mlic;
			}
		}

		/// <summary>Gets or sets the Id.</summary>
		/// <value>The Id.</value>
		public string Id
		{
			get
			{
				return this.id;
			}

			set
			{
				if (this.id != value)
				{
					this.id = value;
					this.OnPropertyChanged("Id");
				}
			}
		}

		/// <summary>Gets or sets the <see cref="DimensionChannelMetadata"/>.</summary>
		/// <value>The <see cref="DimensionChannelMetadata"/>.</value>
		public DimensionChannelMetadata DimensionChannel
		{
			get
			{
				return this.dimensionChannel;
			}

			set
			{
				this.dimensionChannel = value;
				this.OnPropertyChanged("DimensionChannel");
			}
		}

		/// <summary>Gets or sets the name.</summary>
		/// <value>The name.</value>
		public string Name
		{
			get
			{
				return this.name;
			}

			set
			{
				if (this.name != value)
				{
					this.name = value;
					this.OnPropertyChanged("Name");
					this.OnPropertyChanged("ShortName");
					// Any name change clears the default-name flag; AssignDefaultNameForIndex sets
					// it back to true after calling this setter.
					HasDefaultName = false;
				}
			}
		}

		/// <summary>Gets or sets the description.</summary>
		/// <value>The description.</value>
		public string Description
		{
			get
			{
				return this.description;
			}

			set
			{
				if (this.description != value)
				{
					this.description = value;
					this.OnPropertyChanged("Description");
				}
			}
		}

		/// <summary>Gets or sets the name of the dye.</summary>
		/// <value>The name of the dye.</value>
		public string DyeName
		{
			get
			{
				return this.dyeName;
			}

			set
			{
				if (this.dyeName != value)
				{
					this.dyeName = value;
					this.OnPropertyChanged("DyeName");
					this.OnPropertyChanged("ShortName");
				}
			}
		}

		/// <summary>Gets or sets the short name.</summary>
		/// <value>The short name.</value>
		public string ShortName
		{
			get
			{
				// An explicit short name wins; otherwise the name is cut to four characters, e.g.
				// "Cy5-Far" gives "Cy5-", and an empty name gives "??".
				if (!string.IsNullOrEmpty(this.shortName))
				{
					return this.shortName;
				}

				string text = this.name;

				if (string.IsNullOrEmpty(text))
				{
					text = "??";
				}

				if (text.Length > 4)
				{
					text = text.Substring(0, 4);
				}

				return text;
			}

			set
			{
				if (this.shortName != value)
				{
					this.shortName = value;
					this.OnPropertyChanged("ShortName");
				}
			}
		}

		/// <summary>Gets or sets the <see cref="IlluminationType"/>.</summary>
		/// <value>The illumionation type.</value>
		public IlluminationType IlluminationType
		{
			get
			{
				return this.illuminationType;
			}

			set
			{
				if (this.illuminationType != value)
				{
					this.illuminationType = value;
					this.OnPropertyChanged("IlluminationType");
				}
			}
		}

		/// <summary>Gets or sets the dye maximum emission.</summary>
		/// <value>The dye maximum emission.</value>
		public double DyeMaxEmission
		{
			get
			{
				return this.dyeMaxEmission;
			}

			set
			{
				if (this.dyeMaxEmission != value)
				{
					this.dyeMaxEmission = value;
					this.OnPropertyChanged("DyeMaxEmission");
				}
			}
		}

		/// <summary>Gets or sets the dye maximum excitation.</summary>
		/// <value>The dye maximum excitation.</value>
		public double DyeMaxExcitation
		{
			get
			{
				return this.dyeMaxExcitation;
			}

			set
			{
				if (this.dyeMaxExcitation != value)
				{
					this.dyeMaxExcitation = value;
					this.OnPropertyChanged("DyeMaxExcitation");
				}
			}
		}

		/// <summary>Gets or sets the dye Id from the dye database.</summary>
		/// <remarks>This Id is available if the dye selection comes from the dye database.</remarks>
		/// <value>The dye database Id.</value>
		public Guid DyeDatabaseId
		{
			get
			{
				return this.dyeDatabaseId;
			}

			set
			{
				if (this.dyeDatabaseId != value)
				{
					this.dyeDatabaseId = value;
					this.OnPropertyChanged("DyeDatabaseId");
				}
			}
		}

		/// <summary>Gets or sets the dye id.</summary>
		/// <value>The dye id.</value>
		public string DyeId
		{
			get
			{
				return this.dyeId;
			}

			set
			{
				if (this.dyeId != value)
				{
					this.dyeId = value;
					this.OnPropertyChanged("DyeId");
				}
			}
		}

		/// <summary>Gets or sets the color.</summary>
		/// <value>The color.</value>
		public Color Color
		{
			get
			{
				return this.color;
			}

			set
			{
				if (this.color != value)
				{
					this.color = value;
					// The cached strip, palette and brush are built from the colour, so they are
					// dropped here and rebuilt on next read.
					this.colorStrip = null;
					this.actualPalette = null;
					this.brush = null;
					this.OnPropertyChanged("Color");
					this.OnPropertyChanged("ColorStrip");
					this.OnPropertyChanged("ChannelColorBrush");
					this.OnPropertyChanged("ActualPalette");
					this.OnPropertyChanged("Brush");
				}
			}
		}

		/// <summary>Gets or sets the color of the original.</summary>
		/// <value>The color of the original.</value>
		public Color OriginalColor
		{
			get
			{
				return this.originalColor;
			}

			set
			{
				if (this.originalColor != value)
				{
					this.originalColor = value;
					this.OnPropertyChanged("OriginalColor");
					this.OnPropertyChanged("ColorSelectionListItems");
				}
			}
		}

		/// <summary>Gets the brush.</summary>
		/// <value>The brush.</value>
		public SolidColorBrush Brush
		{
			get
			{
				if (this.brush == null)
				{
					// Frozen so the cached brush cannot be changed by a consumer and can be
					// shared; it is rebuilt only after the colour changes.
					this.brush = new SolidColorBrush(this.Color).GetAsFrozen() as SolidColorBrush;
				}

				return this.brush;
			}
		}

		/// <summary>Gets or sets the color mode.</summary>
		/// <value>The color mode.</value>
		public ChannelColorModes ColorMode
		{
			get
			{
				return this.colorMode;
			}

			set
			{
				// Rejects combined flag values, e.g. 0b0110 counts two bits and throws; zero
				// counts no bits and is accepted.
				if (CountFlags((int)value) > 1)
				{
					throw new ArgumentException("Must be a single colormode.", "value");
				}

				if (this.colorMode != value)
				{
					this.colorMode = value;
					this.colorStrip = null;
					this.actualPalette = null;
					this.OnPropertyChanged("ColorMode");
					this.OnPropertyChanged("ColorStrip");
					this.OnPropertyChanged("ChannelColorBrush");
					this.OnPropertyChanged("ActualPalette");
					this.OnPropertyChanged("Brush");
				}
			}
		}

		/// <summary>Gets or sets a value indicating whether this object is selected.</summary>
		/// <value>True if selected, false if not.</value>
		public bool IsSelected
		{
			get
			{
				return this.isSelected;
			}

			set
			{
				if (this.isSelected != value)
				{
					this.isSelected = value;
					this.OnPropertyChanged("IsSelected");
				}
			}
		}

		/// <summary>Gets or sets a value indicating whether this object is available.</summary>
		/// <value>True if available, false if not.</value>
		public bool IsAvailable
		{
			get
			{
				return this.isAvailable;
			}

			set
			{
				if (this.isAvailable != value)
				{
					this.isAvailable = value;
					this.OnPropertyChanged("IsAvailable");
				}
			}
		}

		/// <summary>Gets or sets the name of the palette.</summary>
		/// <value>The name of the palette.</value>
		public string PaletteName
		{
			get
			{
				return this.paletteName;
			}

			set
			{
				// Null or blank names are ignored and keep the current palette, so loading a
				// missing PaletteName element never clears it.
				if (!string.IsNullOrWhiteSpace(value))
				{
					this.paletteName = value;
					this.colorStrip = null;
					this.actualPalette = null;
					this.OnPropertyChanged("PaletteName");
					this.OnPropertyChanged("ColorStrip");
					this.OnPropertyChanged("ChannelColorBrush");
					this.OnPropertyChanged("ActualPalette");
					this.OnPropertyChanged("Brush");

					// Only palettes that open by name go into the recently used list; an unknown
					// name is still stored.
					ImagePalette palette = ImagePaletteManager.Instance.TryOpen(this.paletteName);

					if (palette != null)
					{
						ImagePaletteManager.Instance.AddToRecentlyUsedItems(palette);
					}
				}
			}
		}

		/// <summary>Gets or sets the weight.</summary>
		/// <value>The weight.</value>
		public double Weight
		{
			get
			{
				return this.weight;
			}

			set
			{
				if (this.weight != value)
				{
					this.weight = value;
					this.OnPropertyChanged("Weight");
				}
			}
		}

		/// <summary>Gets the color strip.</summary>
		/// <value>The color strip.</value>
		public BitmapSource ColorStrip
		{
			get
			{
				if (this.colorStrip == null)
				{
					// None mode leaves the cache null, so the strip is retried on every read and
					// the getter returns null.
					if (this.ColorMode == ChannelColorModes.None)
					{
						this.colorStrip = null;
					}
					else if (this.ColorMode == ChannelColorModes.Palette)
					{
						ImagePalette palette = this.ActualPalette;

						this.colorStrip = palette != null ? palette.ColorStrip : null;
					}
					else
					{
						Color color = this.Color;
						// 4 * 3 * 64 is 768 bytes: 256 pixels of 3 bytes each, which matches the
						// stride of 768 passed to BitmapSource.Create.
						byte[] bytes = new byte[4 * 3 * 64];

						for (int i = 0; i < 256; ++i)
						{
							int offset = 3 * i;
							// Bgr24 stores blue first, then green, then red, so the bytes are
							// written in that order.
							bytes[offset] = color.B;
							bytes[offset + 1] = color.G;
							bytes[offset + 2] = color.R;
						}

						this.colorStrip = BitmapSource.Create(256, 1, 96, 96, PixelFormats.Bgr24, null, bytes, 768);
					}
				}

				return this.colorStrip;
			}
		}

		/// <summary>Gets the color of the channel.</summary>
		/// <value>The color of the channel.</value>
		public Brush ChannelColorBrush
		{
			get
			{
				// Solid modes share the cached frozen brush; palette and depth modes get a new
				// VisualBrush over the strip on each read.
				if (this.ColorMode == ChannelColorModes.Color || this.ColorMode == ChannelColorModes.Tints || this.ColorMode == ChannelColorModes.Custom || this.ColorMode == ChannelColorModes.Dye)
				{
					return this.Brush;
				}

				if (this.ColorMode == ChannelColorModes.None)
				{
					return this.GetNoneBrush();
				}

				return new VisualBrush(new System.Windows.Controls.Image { Source = this.ColorStrip, Stretch = Stretch.Fill });
			}
		}

		/// <summary>Gets the actual palette.</summary>
		/// <value>The actual palette.</value>
		public ImagePalette ActualPalette
		{
			get
			{
				if (this.actualPalette == null)
				{
					ImagePalette palette = null;

					// Dye mode draws from Color, like the brush; when nothing else applies, a
					// plain linear palette is used so this never returns null.
					if (this.ColorMode == ChannelColorModes.Palette && this.PaletteName != null)
					{
						palette = ImagePaletteManager.Instance.TryOpen(this.PaletteName);
					}
					else if (this.ColorMode == ChannelColorModes.Color || this.ColorMode == ChannelColorModes.Tints || this.ColorMode == ChannelColorModes.Custom)
					{
						palette = new ImagePalette();
						palette.PresetLinear(this.Color);
					}
					else if (this.ColorMode == ChannelColorModes.Dye)
					{
						palette = new ImagePalette();
						palette.PresetLinear(this.Color);
					}

					if (palette == null)
					{
						palette = new ImagePalette();
						palette.InitLinear();
					}

					this.actualPalette = palette;
				}

				return this.actualPalette;
			}
		}

		/// <summary>Gets or sets the gamma default value as provided through detector settings.</summary>
		public double DetectorGammaDefault
		{
			get
			{
				return this.detectorGammaDefault;
			}

			set
			{
				if (this.detectorGammaDefault != value)
				{
					this.detectorGammaDefault = value;
					this.OnPropertyChanged("DetectorGammaDefault");
				}
			}
		}

		/// <summary>Gets the channel unit.</summary>
		/// <value>The channel unit.</value>
		public string ChannelUnit
		{
			get
			{
				if (this.channelUnit == null)
				{
					return string.Empty;
				}

				// An absent unit element reads as an empty string; the setter creates the storage
				// node on first write.
				return this.channelUnit.GetElementValue("UnitI", string.Empty);
			}

			set
			{
				if (this.channelUnit == null)
				{
					this.channelUnit = new XStorage("ChannelUnit");
				}

				this.channelUnit.SetElementValue("UnitI", value);
			}
		}

		/// <summary>Query if this channel setting has default name value.</summary>
		/// <value>True if this object has default name, false if not.</value>
		public bool HasDefaultName { get; private set; }

		/// <summary>Query if this channel setting has default color value.</summary>
		/// <value>True if this object has default color, false if not.</value>
		public bool HasDefaultColor
		{
			get
			{
				// True for a white colour even if it was set on purpose, since white is the
				// default.
				return this.color == defaultColor;
			}
		}

		#endregion public properties

		#region public methods

		/// <summary>Makes a deep copy of the ChannelSetting.</summary>
		/// <returns>A copy of this object.</returns>
		public ChannelSetting Clone()
		{
			ChannelSetting result = new ChannelSetting();
			// Only the private fields are copied, so the clone raises no property-changed events
			// and keeps HasDefaultName at its default; channelUnit and detectorGammaDefault are
			// not copied.
			this.CopyDataMappingFieldsTo(result);
			result.shortName = this.shortName;
			result.color = this.Color;
			result.originalColor = this.OriginalColor;
			result.colorMode = this.ColorMode;

			result.dyeName = this.DyeName;
			result.illuminationType = this.IlluminationType;
			result.dyeMaxEmission = this.DyeMaxEmission;
			result.dyeMaxExcitation = this.DyeMaxExcitation;
			result.dyeDatabaseId = this.DyeDatabaseId;
			result.dyeId = this.DyeId;
			result.name = this.Name;
			result.paletteName = this.PaletteName;
			result.weight = this.Weight;
			result.id = this.Id;
			result.isSelected = this.isSelected;
			result.description = this.description;

			if (this.dimensionChannel != null)
			{
				// Deep-copies the metadata so edits on the clone do not reach the source.
				result.dimensionChannel = this.dimensionChannel.Clone();
			}

			return result;
		}

		/// <summary>Assign identifier for index.</summary>
		/// <param name="index">Zero-based index of the.</param>
		public void AssignIdForIndex(int index)
		{
			this.id = string.Format(CultureInfo.InvariantCulture, "Channel:{0}", index);
		}

		/// <summary>Assign default name for index.</summary>
		/// <param name="index">Zero-based index of the.</param>
		public void AssignDefaultNameForIndex(int index)
		{
			// Names are one-based, so index 0 becomes "C1"; the flag is set after the Name setter
			// because that setter clears it.
			this.Name = string.Format(CultureInfo.InvariantCulture, "C{0}", index + 1);
			this.HasDefaultName = true;
		}

		/// <summary>Merges the other channel settings into this instance.</summary>
		/// <param name="other">The other.</param>
		/// <param name="mergeColorSetting">True to merge color setting.</param>
		/// <param name="mergeSelectionState">True to merge the selection state.</param>
		public void Merge(ChannelSetting other, bool mergeColorSetting, bool mergeSelectionState)
		{
			// Display mapping and weight are always taken from the other setting; colour and
			// selection only when the flags ask for them.
			this.Low = other.Low;
			this.High = other.High;
			this.Gamma = other.Gamma;
			this.SetLowerBestFitThreshold(other.LowerBestFitThreshold);
			this.SetUpperBestFitThreshold(other.UpperBestFitThreshold);
			this.SetAutoApplyMode(other.AutoApplyMode);
			this.IsAutoApplyEnabled = other.IsAutoApplyEnabled;
			this.Weight = other.Weight;

			if (other.SplinePoints != null)
			{
				// The spline points are cloned so the two settings never share one point list.
				this.SplinePoints = other.SplinePoints.Clone();
			}
			else
			{
				this.SplinePoints = null;
			}

			this.IsSplineMode = other.IsSplineMode;

			if (mergeColorSetting)
			{
				// ColorMode is set before Color so the caches are reset and rebuilt for the new
				// mode.
				this.ColorMode = other.ColorMode;
				this.Color = other.Color;
			}

			if (mergeSelectionState)
			{
				this.IsSelected = other.IsSelected;
			}
		}

		/// <summary>Sets the default weight.</summary>
		public void SetDefaultWeight()
		{
			this.Weight = DefaultWeight;
		}

		/// <summary>Resets the core.</summary>
		protected override void ResetCore()
		{
			this.SetDefaultWeight();
			// NaN means the detector supplied no gamma, so the gamma left by the base reset stays.
			if (!double.IsNaN(this.detectorGammaDefault))
			{
				this.Gamma = this.detectorGammaDefault;
			}
		}

		/// <summary>Saves to XML core.</summary>
		/// <param name="st">The storage.</param>
		protected override void SaveToXmlCore(IXStorage st)
		{
			base.SaveToXmlCore(st);

			// A missing Id falls back to the name before saving, and this changes the live object,
			// not only the XML.
			if (string.IsNullOrEmpty(this.id))
			{
				this.Id = this.name;
			}

			st.SetAttributeValue("Id", this.id);

			if (!string.IsNullOrEmpty(this.name))
			{
				st.SetAttributeValue("Name", this.name);
			}

			if (!string.IsNullOrEmpty(this.description))
			{
				st.SetElementValue("Description", this.description);
			}

			if (!string.IsNullOrEmpty(this.dyeName))
			{
				st.SetElementValue("DyeName", this.dyeName);
			}

			if (!string.IsNullOrEmpty(this.shortName))
			{
				st.SetElementValue("ShortName", this.shortName);
			}

			// Values equal to their defaults are left out; loading sets the same defaults back, so
			// a round trip keeps them.
			if (this.illuminationType != IlluminationType.None)
			{
				st.SetConvertedElementValue<IlluminationType>("IlluminationType", this.illuminationType);
			}

			if (this.dyeMaxEmission != 0)
			{
				st.SetElementValue("DyeMaxEmission", this.dyeMaxEmission);
			}

			if (this.dyeMaxExcitation != 0)
			{
				st.SetElementValue("DyeMaxExcitation", this.dyeMaxExcitation);
			}

			// DyeId is always written, even when null, unlike the other optional fields.
			st.SetElementValue("DyeId", this.dyeId);
			if (this.dyeDatabaseId != Guid.Empty)
			{
				st.SetElementValue("DyeDatabaseId", this.dyeDatabaseId);
			}

			if (this.color != defaultColor)
			{
				st.SetElementValue("Color", PropertyConverter.GetInvariantStringFromColor(this.color));
			}

			if (this.colorMode != DefaultColorMode)
			{
				st.SetElementValue("ColorMode", this.colorMode.ToString());
			}

			if (this.originalColor != defaultColor)
			{
				st.SetElementValue("OriginalColor", PropertyConverter.GetInvariantStringFromColor(this.originalColor));
			}

			// Only false is stored, because true is the default on load.
			if (this.isSelected != true)
			{
				st.SetElementValue("IsSelected", this.isSelected);
			}

			if (this.paletteName != DefaultPaletteName)
			{
				st.SetElementValue("PaletteName", this.paletteName);
			}

			if (this.weight != DefaultWeight)
			{
				st.SetElementValue("Weight", this.weight);
			}

			if (this.channelUnit != null)
			{
				st.SetElement(this.channelUnit);
			}
		}

		/// <summary>Loads from XML core.</summary>
		/// <param name="st">The storage.</param>
		protected override void LoadFromXmlCore(IXStorage st)
		{
			base.LoadFromXmlCore(st);

			// Id goes straight into the field with no change event, while Name goes through its
			// setter and so clears HasDefaultName.
			this.id = st.GetAttributeValue("Id", this.id);
			this.Name = st.GetAttributeValue("Name", this.name);

			// A Color attribute marks the older format, where values are kept as attributes; in
			// that format only dye name, colour, mode and weight are read.
			if (st.HasAttribute("Color"))
			{
				// old style file
				this.DyeName = st.GetAttributeValue("DyeName", this.dyeName);
				this.Color = PropertyConverter.GetColorFromInvariantString(st.GetAttributeValue("Color", "White"), defaultColor);
				this.ColorMode = PropertyConverter.GetEnumFromString<ChannelColorModes>(st.GetAttributeValue("ColorMode", ChannelColorModes.Color.ToString()), ChannelColorModes.Color);
				this.Weight = st.GetAttributeValue("Weight", DefaultWeight);
			}
			else
			{
				if (st.HasElement("Name"))
				{
					// Object element nodes
					this.Name = st.GetElementValue("Name", this.name);
				}

				this.Description = st.GetElementValue("Description", this.description);
				this.DyeName = st.GetElementValue("DyeName", this.dyeName);
				this.ShortName = st.GetElementValue("ShortName", this.shortName);
				this.IlluminationType = st.GetConvertedElementValue<IlluminationType>("IlluminationType", IlluminationType.None);
				this.DyeMaxEmission = st.GetElementValue("DyeMaxEmission", 0.0);
				this.DyeMaxExcitation = st.GetElementValue("DyeMaxExcitation", 0.0);
				this.DyeId = st.GetElementValue("DyeId", this.dyeId);
				Guid dyeDatabaseId;
				// A missing or unparsable id turns into Guid.Empty instead of throwing.
				if (!Guid.TryParse(st.GetElementValue("DyeDatabaseId", string.Empty), out dyeDatabaseId))
				{
					dyeDatabaseId = Guid.Empty;
				}

				this.DyeDatabaseId = dyeDatabaseId;
				this.Color = PropertyConverter.GetColorFromInvariantString(st.GetElementValue("Color", "White"), defaultColor);
				// Mode is set after Color so the caches end up in line with the loaded mode.
				this.ColorMode = PropertyConverter.GetEnumFromString<ChannelColorModes>(st.GetElementValue("ColorMode", DefaultColorMode.ToString()), DefaultColorMode);
				this.OriginalColor = PropertyConverter.GetColorFromInvariantString(st.GetElementValue("OriginalColor", "White"), defaultColor);
				this.IsSelected = st.GetElementValue("IsSelected", this.isSelected);
				// A blank stored palette name is ignored by the setter, so the current palette
				// stays.
				this.PaletteName = st.GetElementValue("PaletteName", DefaultPaletteName);
				this.Weight = st.GetElementValue("Weight", DefaultWeight);

				this.channelUnit = st.GetElement("ChannelUnit");
			}
		}

		#endregion public methods

		#region private methods

		/// <summary>Count flags.</summary>
		/// <param name="value">The value.</param>
		/// <returns>An int.</returns>
		private static int CountFlags(int value)
		{
			int count = 0;
			// Counts the set bits by shifting right; a negative value stops the loop at once and
			// gives zero.
			for (int i = value; i > 0; i >>= 1)
			{
				count += (1 & i);
			}

			return count;
		}

		/// <summary>Gets the none brush.</summary>
		private Brush GetNoneBrush()
		{
			if (this.noneBrush == null)
			{
				// A white 15x10 tile with a black diagonal, drawn once and cached; Measure and
				// Arrange give the grid a size before the VisualBrush draws it.
				Grid grid = new Grid();
				Rectangle rect = new Rectangle();
				rect.Fill = Brushes.White;
				Line l = new Line();
				l.X1 = 0;
				l.Y1 = 9;
				l.X2 = 15;
				l.Y2 = 0;
				l.Stroke = Brushes.Black;
				l.StrokeThickness = 2;
				l.StrokeEndLineCap = PenLineCap.Triangle;
				l.StrokeStartLineCap = PenLineCap.Triangle;
				grid.Children.Add(rect);
				grid.Children.Add(l);
				grid.Measure(new System.Windows.Size(15, 10));
				grid.Arrange(new System.Windows.Rect(0, 0, 15, 10));
				this.noneBrush = new VisualBrush(grid);
			}

			return this.noneBrush;
		}

		#endregion private methods

		/// <summary>The brush.</summary>
		private SolidColorBrush brush;

		/// <summary>The color strip.</summary>
		private BitmapSource colorStrip;

		/// <summary>The noneBrush strip.</summary>
		private Brush noneBrush;

		/// <summary>The color mode.</summary>
		private ChannelColorModes colorMode = DefaultColorMode;

		/// <summary>True to is selected.</summary>
		private bool isSelected = true;

		/// <summary>True to is available.</summary>
		private bool isAvailable = true;

		/// <summary>The actual palette.</summary>
		private ImagePalette actualPalette;

		/// <summary>The identifier.</summary>
		private string id;

		/// <summary>The name.</summary>
		private string name;

		/// <summary>The description.</summary>
		private string description;

		/// <summary>The dye name.</summary>
		private string dyeName;

		/// <summary>The short name.</summary>
		private string shortName;

		/// <summary>The illuminationtype.</summary>
		private IlluminationType illuminationType;

		/// <summary>The dye maximum emission.</summary>
		private double dyeMaxEmission;

		/// <summary>The dye maximum excitation.</summary>
		private double dyeMaxExcitation;

		/// <summary>Identifier for the dye database.</summary>
		private Guid dyeDatabaseId = Guid.Empty;

		/// <summary>The dye id.</summary>
		private string dyeId;

		/// <summary>The weight.</summary>
		private double weight = DefaultWeight;

		/// <summary>The color wished by the UI.</summary>
		private Color color = ChannelSetting.defaultColor;

		/// <summary>The original color.</summary>
		private Color originalColor = ChannelSetting.defaultColor;

		/// <summary>The palette name.</summary>
		private string paletteName = DefaultPaletteName;

		/// <summary>The channel unit.</summary>
		private IXStorage channelUnit;

		/// <summary>Gamma default value as provided through detector settings.</summary>
		private double detectorGammaDefault = double.NaN;

		/// <summary>The dimension channel metadata</summary>
		private DimensionChannelMetadata dimensionChannel;
	}
}
