/*
 * Holds image metadata mapped to XML by XmlSerializer attributes, plus a parameter table read from
 * an XML tag list. OmePixels, OmeChannel, OmeLightSourceSettings and OmeDetectorSettings are data
 * classes whose public properties become XML elements or attributes. Optional values are kept
 * either as nullable fields or as a value field paired with a bool Specified flag. OmePixelsEx
 * copies an OmePixels and adds per-channel RGB flags, from which it derives a channel count and a
 * PixelType for each channel. ParameterListXML must have Load called first: it fills four
 * dictionaries from Element and System nodes, and its Get*List methods then join the common
 * entries with those of one system type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Xml;
using System.Windows.Media;

namespace CyriTix.Codecs
{
	#region Internal classes

	/// <remarks/>
	[Serializable]
	[XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.openmicroscopy.org/Schemas/File/2007-09")]
	[XmlRootAttribute(Namespace = "http://www.openmicroscopy.org/Schemas/File/2007-09", IsNullable = false)]
	internal class OmePixels
	{
		/// <summary>
		/// Every field here is nullable, so an unset value stays null rather than becoming zero;
		/// the properties and the copy constructor read and write these fields directly.
		/// </summary>
		private string idField;
		private OmePixelsDimensionOrder? dimensionOrderField;
		private OmePixelType? typeField;
		private int? sizeXField;
		private int? sizeYField;
		private int? sizeZField;
		private int? sizeCField;
		private int? sizeTField;
		private float? physicalSizeXField;
		private float? physicalSizeYField;
		private float? physicalSizeZField;
		private float? timeIncrementField;

		/// <summary>
		/// XmlSerializer needs a public parameterless constructor to create the object before it
		/// fills the properties.
		/// </summary>
		public OmePixels() {}

		/// <summary>
		/// copy constructor
		/// </summary>
		/// <param name="other"></param>
		public OmePixels(OmePixels other)
		{
			// Copies all twelve fields one by one; each is a string or a nullable value, so the
			// copy shares no mutable state with other. A null other throws NullReferenceException
			// on this first access.
			this.idField = other.idField;
			this.dimensionOrderField = other.dimensionOrderField;
			this.typeField = other.typeField;
			this.sizeXField = other.sizeXField;
			this.sizeYField = other.sizeYField;
			this.sizeZField = other.sizeZField;
			this.sizeCField = other.sizeCField;
			this.sizeTField = other.sizeTField;
			this.physicalSizeXField = other.physicalSizeXField;
			this.physicalSizeYField = other.physicalSizeYField;
			this.physicalSizeZField = other.physicalSizeZField;
			this.timeIncrementField = other.timeIncrementField;
		}

		/// <remarks/>
		[XmlAttributeAttribute(DataType = "ID")]
		public string ID
		{
			// The ID attribute above makes this value an XML attribute of ID type instead of a
			// child element.
			get { return idField; }
			set { idField = value; }
		}
	
		/// <remarks/>
		public OmePixelsDimensionOrder? DimensionOrder
		{
			get { return dimensionOrderField; }
			set { dimensionOrderField = value; }
		}

		/// <remarks/>
		public OmePixelType? Type
		{
			get { return typeField; }
			set { typeField = value; }
		}

		/// <remarks/>
		public int? SizeX
		{
			get { return sizeXField; }
			set { sizeXField = value; }
		}

		/// <remarks/>
		public int? SizeY
		{
			get { return sizeYField; }
			set { sizeYField = value; }
		}

		/// <remarks/>
		public int? SizeZ
		{
			get { return sizeZField; }
			set { sizeZField = value; }
		}

		/// <remarks/>
		public int? SizeC
		{
			get { return sizeCField; }
			set { sizeCField = value; }
		}

		/// <remarks/>
		public int? SizeT
		{
			get { return sizeTField; }
			set { sizeTField = value; }
		}

		/// <remarks/>
		public float? PhysicalSizeX
		{
			get { return physicalSizeXField; }
			set { physicalSizeXField = value; }
		}

		/// <remarks/>
		public float? PhysicalSizeY
		{
			get { return physicalSizeYField; }
			set { physicalSizeYField = value; }
		}

		/// <remarks/>
		public float? PhysicalSizeZ
		{
			get { return physicalSizeZField; }
			set { physicalSizeZField = value; }
		}

		/// <remarks/>
		public float? TimeIncrement
		{
			get { return timeIncrementField; }
			set { timeIncrementField = value; }
		}
	}

	/// <summary>
	/// Adds RGB flags that are not serialized; having no parameterless constructor, it can only be
	/// built from an existing OmePixels.
	/// </summary>
	internal class OmePixelsEx : OmePixels
	{
		/// <summary>
		/// Set only by the two-argument constructor, to the number of flags given; stays null
		/// otherwise.
		/// </summary>
		private int? realChannelCount;
		/// <summary>
		/// One flag per channel index, true when that channel holds RGB samples; GetIsRgb and
		/// GetPixelType index into it by channel number.
		/// </summary>
		private List<bool> isRgb;

		/// <summary>
		/// initialize from pixel information
		/// </summary>
		/// <param name="other"></param>
		public OmePixelsEx(OmePixels other)
			: base(other) {}

		/// <summary>
		/// initialize
		/// </summary>
		/// <param name="other"></param>
		/// <param name="rgbChannels"></param>
		public OmePixelsEx(OmePixels other, IEnumerable<bool> rgbChannels)
			: base(other)
		{
			// ToList returns a new list, so later changes to the caller's sequence do not reach
			// this object, and realChannelCount becomes the flag count; for example, three flags
			// give RealSizeC 3. A null rgbChannels throws ArgumentNullException.
			this.isRgb = rgbChannels.ToList();
			if (isRgb != null)
			{
				realChannelCount = isRgb.Count;
			}
		}

		/// <summary>
		/// is true, if RGB channel information is valid
		/// </summary>
		public bool IsRgbInfoValid
		{
			// False for an object made with the one-argument constructor, because that constructor
			// sets neither field.
			get { return (isRgb != null && realChannelCount != null); }
		}

		/// <summary>
		/// real channel count = channels * x_samplesPerPixel
		/// </summary>
		public int? RealSizeC
		{
			// The number of RGB flags given at construction, which can differ from SizeC; null
			// when no flags were given.
			get { return realChannelCount; }
		}

		/// <summary>
		/// returns a value indicating whether the given channel contains rgb values
		/// </summary>
		/// <param name="channelNo"></param>
		/// <returns></returns>
		public bool? GetIsRgb(int channelNo)
		{
			// With flags present, channelNo must lie between 0 and RealSizeC - 1, or the list
			// indexer throws ArgumentOutOfRangeException; without flags, the result is null for
			// any index.
			return (isRgb != null) ? isRgb[channelNo] : null;
		}

		/// <summary>
		/// pixel type may depend on the channel
		/// </summary>
		/// <param name="channelNo"></param>
		/// <returns></returns>
		public PixelType? GetPixelType(int channelNo)
		{
			// Needs both the flags and the count. The result combines this channel's flag with the
			// shared Type, so channels of one image differ only as RGB versus gray.
			if ((realChannelCount.HasValue == true) && (isRgb != null))
			{
				return CalcPixelType(isRgb[channelNo], Type);
			}
			return null;
		}

		/// <summary>
		/// An unset Type yields null; otherwise the explicit cast unwraps the value and selects the
		/// non-nullable overload.
		/// </summary>
		private static PixelType? CalcPixelType(bool isRgb, OmePixelType? type)
		{
			return type.HasValue ? CalcPixelType(isRgb, (OmePixelType)type) : null;
		}

		private static PixelType? CalcPixelType(bool isRgb, OmePixelType type)
		{
			// Signed and unsigned types of the same width map to the same PixelType. For example,
			// int16 gives Bgr48 when isRgb is true and Gray16 when it is false.
			switch (type)
			{
				case OmePixelType.int8:
				case OmePixelType.uint8:
					return isRgb ? PixelType.Bgr24 : PixelType.Gray8;

				case OmePixelType.int16:
				case OmePixelType.uint16:
					return isRgb ? PixelType.Bgr48 : PixelType.Gray16;

				case OmePixelType.@float:
					// A float RGB channel maps to Bgr96Float, which is three 32-bit float samples
					// per pixel, matching Gray32Float for the single-sample case.
					return isRgb ? PixelType.Bgr96Float : PixelType.Gray32Float;
			};
			// Reached for any OmePixelType value without a case above, so callers must handle a
			// null PixelType.
			return null;
		}
	}

	/// <remarks/>
	[Serializable]
	[XmlType(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/File/2007-09")]
	[XmlRoot(Namespace="http://www.openmicroscopy.org/Schemas/File/2007-09", IsNullable=false)]
	internal class OmeChannel
	{
		/// <summary>
		/// Optional value-type members are kept as a value field plus a bool flag. XmlSerializer
		/// treats a public bool property named XSpecified as the flag for property X: it writes X
		/// only when the flag is true and sets the flag when it reads X.
		/// </summary>
		private string idField;
		private string nameField;
		private int samplesPerPixelField;
		private bool samplesPerPixelFieldSpecified;
		private OmeChannelIlluminationType illuminationTypeField;
		private bool illuminationTypeFieldSpecified;
		private float pinholeSizeField;
		private bool pinholeSizeFieldSpecified;
		private OmeChannelAcquisitionMode acquisitionModeField;
		private bool acquisitionModeFieldSpecified;
		private OmeChannelContrastMethod contrastMethodField;
		private bool contrastMethodFieldSpecified;
		private int excitationWavelengthField;
		private bool excitationWavelengthFieldSpecified;
		private int emissionWavelengthField;
		private bool emissionWavelengthFieldSpecified;
		private string fluorField;
		private float neutralDensityFilterField;
		private bool neutralDensityFilterFieldSpecified;
		private int pockelCellSettingField;
		private bool pockelCellSettingFieldSpecified;
		private int colorField;
		private bool colorFieldSpecified;
		private OmeDetectorSettings detectorSettings;
		private OmeLightSourceSettings lightSourceSettings;

		/// <summary>
		/// default constructor
		/// </summary>
		public OmeChannel()
		{
			// Color starts at Int32.MinValue, but ColorSpecified starts false, so GetChannelColor
			// returns null until that flag is set, as XmlSerializer does when it reads a Color
			// element.
			colorField = System.Int32.MinValue;
		}

		/// <remarks/>
		[XmlAttributeAttribute(DataType = "ID")]
		public string ID
		{
			get { return idField; }
			set { idField = value; }
		}

		/// <remarks/>
		public OmeDetectorSettings DetectorSettings
		{
			get { return detectorSettings; }
			set { detectorSettings = value; }
		}

		/// <remarks/>
		public OmeLightSourceSettings LightSourceSettings
		{
			get { return lightSourceSettings; }
			set { lightSourceSettings = value; }
		}

		/// <remarks/>
		public string Name
		{
			get { return nameField; }
			set { nameField = value; }
		}

		/// <remarks/>
		public int SamplesPerPixel
		{
			// Only written by XmlSerializer while SamplesPerPixelSpecified is true; 0 is also the
			// default when the flag is false.
			get { return samplesPerPixelField; }
			set { samplesPerPixelField = value; }
		}

		/// <remarks/>
		[XmlIgnoreAttribute()]
		public bool SamplesPerPixelSpecified
		{
			get { return samplesPerPixelFieldSpecified; }
			set { samplesPerPixelFieldSpecified = value; }
		}

		/// <remarks/>
		[XmlIgnore]
		public OmeChannelIlluminationType? IlluminationType
		{
			// Returns the stored value only while IlluminationTypeSpecified is true, and null
			// otherwise.
			get { return IlluminationTypeSpecified ? illuminationTypeField : null; }
			set
			{
				if (value.HasValue)
				{
					illuminationTypeField = value.Value;
					IlluminationTypeSpecified = true;
				}
				else
				{
					// Assigning null only clears the flag; the old field value remains, but the
					// getter no longer returns it.
					IlluminationTypeSpecified = false;
				}
			}
		}

		/// <remarks/>
		[XmlIgnoreAttribute()]
		public bool IlluminationTypeSpecified
		{
			get { return illuminationTypeFieldSpecified; }
			set { illuminationTypeFieldSpecified = value; }
		}

		/// <remarks/>
		[XmlIgnore]
		public float? PinholeSize
		{
			// A non-null assignment stores the size and sets PinholeSizeSpecified in one step, so
			// the value and the flag cannot drift apart through this property.
			get { return PinholeSizeSpecified ? pinholeSizeField : null; }
			set
			{
				if (value.HasValue)
				{
					pinholeSizeField = value.Value;
					PinholeSizeSpecified = true;
				}
				else
				{
					PinholeSizeSpecified = false;
				}
			}
		}

		/// <remarks/>
		[XmlIgnoreAttribute()]
		public bool PinholeSizeSpecified
		{
			get { return pinholeSizeFieldSpecified; }
			set { pinholeSizeFieldSpecified = value; }
		}

		/// <remarks/>
		[XmlIgnore]
		public OmeChannelAcquisitionMode? AcquisitionMode
		{
			// Setting AcquisitionModeSpecified directly to true makes this getter return whatever
			// acquisitionModeField holds, which is the enum's zero value if it was never assigned.
			get { return AcquisitionModeSpecified ? acquisitionModeField : null; }
			set
			{
				if (value.HasValue)
				{
					acquisitionModeField = value.Value;
					AcquisitionModeSpecified = true;
				}
				else
				{
					AcquisitionModeSpecified = false;
				}
			}
		}

		/// <remarks/>
		[XmlIgnoreAttribute()]
		public bool AcquisitionModeSpecified
		{
			get { return acquisitionModeFieldSpecified; }
			set { acquisitionModeFieldSpecified = value; }
		}

		/// <remarks/>
		[XmlIgnore]
		public OmeChannelContrastMethod? ContrastMethod
		{
			// The getter checks the public flag property, not the field, so any code that changes
			// ContrastMethodSpecified decides what this returns.
			get { return ContrastMethodSpecified ? contrastMethodField : null; }
			set
			{
				if (value.HasValue)
				{
					contrastMethodField = value.Value;
					ContrastMethodSpecified = true;
				}
				else
				{
					ContrastMethodSpecified = false;
				}
			}
		}

		/// <remarks/>
		[XmlIgnoreAttribute()]
		public bool ContrastMethodSpecified
		{
			get { return contrastMethodFieldSpecified; }
			set { contrastMethodFieldSpecified = value; }
		}

		/// <remarks/>
		[XmlIgnore]
		public int? ExcitationWavelength
		{
			// Setting ExcitationWavelengthSpecified to true without a value makes this return 0,
			// the field's default.
			get { return ExcitationWavelengthSpecified ? excitationWavelengthField : null; }
			set
			{
				if (value.HasValue)
				{
					excitationWavelengthField = value.Value;
					ExcitationWavelengthSpecified = true;
				}
				else
				{
					ExcitationWavelengthSpecified = false;
				}
			}
		}

		/// <remarks/>
		[XmlIgnoreAttribute()]
		public bool ExcitationWavelengthSpecified
		{
			get { return excitationWavelengthFieldSpecified; }
			set { excitationWavelengthFieldSpecified = value; }
		}

		/// <remarks/>
		[XmlIgnore]
		public int? EmissionWavelength
		{
			// An assignment of null leaves emissionWavelengthField untouched; only
			// EmissionWavelengthSpecified changes.
			get { return EmissionWavelengthSpecified ? emissionWavelengthField : null; }
			set
			{
				if (value.HasValue)
				{
					emissionWavelengthField = value.Value;
					EmissionWavelengthSpecified = true;
				}
				else
				{
					EmissionWavelengthSpecified = false;
				}
			}
		}

		/// <remarks/>
		[XmlIgnoreAttribute()]
		public bool EmissionWavelengthSpecified
		{
			get { return emissionWavelengthFieldSpecified; }
			set { emissionWavelengthFieldSpecified = value; }
		}

		/// <remarks/>
		public string Fluor
		{
			get { return fluorField; }
			set { fluorField = value; }
		}

		/// <remarks/>
		public float NDFilter
		{
			// Unlike the nullable properties above, NDFilter and PockelCellSetting expose the raw
			// field, so callers must check the matching Specified flag themselves, because 0 is
			// also the unset default.
			get { return neutralDensityFilterField; }
			set { neutralDensityFilterField = value; }
		}

		/// <remarks/>
		[XmlIgnoreAttribute()]
		public bool NDFilterSpecified
		{
			get { return neutralDensityFilterFieldSpecified; }
			set { neutralDensityFilterFieldSpecified = value; }
		}

		/// <remarks/>
		public int PockelCellSetting
		{
			get { return pockelCellSettingField; }
			set { pockelCellSettingField = value; }
		}

		/// <remarks/>
		[XmlIgnoreAttribute()]
		public bool PockelCellSettingSpecified
		{
			get { return pockelCellSettingFieldSpecified; }
			set { pockelCellSettingFieldSpecified = value; }
		}
		/// <remarks/>
		[XmlIgnoreAttribute()]
		public bool ColorSpecified
		{
			get { return colorFieldSpecified; }
			set { colorFieldSpecified = value; }
		}

		/// <remarks/>
		public int Color
		{
			// Holds the packed color that GetChannelColor unpacks; setting it does not set
			// ColorSpecified.
			get { return colorField; }
			set { colorField = value; }
		}

		public System.Windows.Media.Color? GetChannelColor()
		{
			// Color is read as packed 0xRRGGBB: bits 16 to 23 give red, 8 to 15 give green and 0
			// to 7 give blue. In an unchecked context each byte cast keeps only the low eight
			// bits; for example, 0x00FF8000 gives R 255, G 128, B 0. Bits above 23 are dropped,
			// and FromRgb sets alpha to 255.
			return ColorSpecified ? System.Windows.Media.Color.FromRgb((Byte)(Color >> 16), (Byte)(Color >> 8), (Byte)Color) : null;
		}
	}

	/// <remarks/>
	[Serializable]
	[XmlTypeAttribute(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/File/2007-09")]
	[XmlRootAttribute(Namespace="http://www.openmicroscopy.org/Schemas/File/2007-09", IsNullable=false)]
	internal class OmeLightSourceSettings
	{
		/// <summary>
		/// Attenuation and Wavelength each pair with a Specified flag, so their values mean
		/// something only when that flag is true.
		/// </summary>
		private string idField;
		private float attenuationField;
		private bool attenuationFieldSpecified;
		private int wavelengthField;
		private bool wavelengthFieldSpecified;

		/// <remarks/>
		[XmlAttributeAttribute(DataType = "ID")]
		public string ID
		{
			get { return idField; }
			set { idField = value; }
		}

		/// <remarks/>
		public float Attenuation
		{
			get { return attenuationField; }
			set { attenuationField = value; }
		}

		/// <remarks/>
		[XmlIgnoreAttribute()]
		public bool AttenuationSpecified
		{
			get { return attenuationFieldSpecified; }
			set { attenuationFieldSpecified = value; }
		}

		/// <remarks/>
		public int Wavelength
		{
			get { return wavelengthField; }
			set { wavelengthField = value; }
		}

		/// <remarks/>
		[XmlIgnoreAttribute()]
		public bool WavelengthSpecified
		{
			get { return wavelengthFieldSpecified; }
			set { wavelengthFieldSpecified = value; }
		}
	}

	/// <remarks/>
	[Serializable]
	[XmlTypeAttribute(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/File/2007-09")]
	[XmlRootAttribute(Namespace="http://www.openmicroscopy.org/Schemas/File/2007-09", IsNullable=false)]
	internal class OmeDetectorSettings
	{
		/// <summary>
		/// Offset, Gain, Voltage, ReadOutRate and Binning each pair with a Specified flag; when the
		/// flag is false, XmlSerializer leaves that element out on writing.
		/// </summary>
		private string idField;
		private float offsetField;
		private bool offsetFieldSpecified;
		private float gainField;
		private bool gainFieldSpecified;
		private float voltageField;
		private bool voltageFieldSpecified;
		private float readOutRateField;
		private bool readOutRateFieldSpecified;
		private OMEDetectorSettingsBinning binningField;
		private bool binningFieldSpecified;

		/// <remarks/>
		[XmlAttributeAttribute(DataType = "ID")]
		public string ID
		{
			get { return idField; }
			set { idField = value; }
		}

		/// <remarks/>
		public float Offset
		{
			get { return offsetField; }
			set { offsetField = value; }
		}

		/// <remarks/>
		[XmlIgnoreAttribute()]
		public bool OffsetSpecified
		{
			get { return offsetFieldSpecified; }
			set { offsetFieldSpecified = value; }
		}

		/// <remarks/>
		public float Gain
		{
			get { return gainField; }
			set { gainField = value; }
		}

		/// <remarks/>
		[XmlIgnoreAttribute()]
		public bool GainSpecified
		{
			get { return gainFieldSpecified; }
			set { gainFieldSpecified = value; }
		}

		/// <remarks/>
		public float Voltage
		{
			get { return voltageField; }
			set { voltageField = value; }
		}

		/// <remarks/>
		[XmlIgnoreAttribute()]
		public bool VoltageSpecified
		{
			get { return voltageFieldSpecified; }
			set { voltageFieldSpecified = value; }
		}

		/// <remarks/>
		public float ReadOutRate
		{
			get { return readOutRateField; }
			set { readOutRateField = value; }
		}

		/// <remarks/>
		[XmlIgnoreAttribute()]
		public bool ReadOutRateSpecified
		{
			get { return readOutRateFieldSpecified; }
			set { readOutRateFieldSpecified = value; }
		}

		/// <remarks/>
		public OMEDetectorSettingsBinning Binning
		{
			get { return binningField; }
			set { binningField = value; }
		}

		/// <remarks/>
		[XmlIgnoreAttribute()]
		public bool BinningSpecified
		{
			get { return binningFieldSpecified; }
			set { binningFieldSpecified = value; }
		}
	}

	/// <summary>
	/// Maps parameter tag ids and tag names to REMParametername values, once for common entries and
	/// once per system type. Each dictionary stays null until Load creates it, and the Get*List
	/// methods check for that.
	/// </summary>
	internal class ParameterListXML
	{
		/// <summary>
		/// Common entries keyed by the numeric TagId.
		/// </summary>
		private Dictionary<int, string> commonParameters;
		/// <summary>
		/// The same common entries keyed by TagName.
		/// </summary>
		private Dictionary<string, string> commonNamedParameters;
		/// <summary>
		/// Per-system entries: the outer key is the lowercased Typ attribute and the inner key is
		/// TagId.
		/// </summary>
		private Dictionary<string, Dictionary<int, string>> systemParameter;
		/// <summary>
		/// Like systemParameter, but the inner key is TagName.
		/// </summary>
		private Dictionary<string, Dictionary<string, string>> systemNamedParameter;

		public bool Load(System.IO.StreamReader streamReader, out string errormsg)
		{
			// Returns true only if the document parses and every TagId read is an integer. On
			// success errormsg stays empty; on failure it holds either the parser message or a
			// TagId message.
			errormsg = string.Empty;
			var doc = new XmlDocument();
			// A null resolver stops XmlDocument from fetching external DTDs or entities while it
			// loads.
			doc.XmlResolver = null;
			try
			{
				// Only parse errors are caught here; exceptions from the node handling below reach
				// the caller.
				doc.Load(streamReader);
			}
			catch (Exception exn)
			{
				errormsg = exn.Message;
				return false;
			}
			XmlNode node;
			var root = doc.DocumentElement;
			// Nodes are first looked up under Application and, if none are found there, directly
			// under the root; the Element and System lists fall back separately.
			var commonList = root.SelectNodes("/SEMBase.xml/Application/Tagliste/Element");
			var systemList = root.SelectNodes("/SEMBase.xml/Application/Tagliste/System");
			if (commonList.Count <= 0)
			{
				commonList = root.SelectNodes("/SEMBase.xml/Tagliste/Element");
			}
			if (systemList.Count <= 0)
			{
				systemList = root.SelectNodes("/SEMBase.xml/Tagliste/System");
			}
			commonParameters = new Dictionary<int, string>(commonList.Count);
			commonNamedParameters = new Dictionary<string, string>(commonList.Count);
			int Count = 0;

			var enumerator = commonList.GetEnumerator();
			string sTagId = string.Empty;
			int iTagId = 0;
			string tagName = string.Empty;
			// Starts false, so a file with no common Element nodes makes Load return false after
			// the first loop.
			bool isInt = false;
			while (enumerator.MoveNext())
			{
				node = (XmlNode)enumerator.Current;
				if (node.Attributes != null)
				{
					// If the TagId, TagName or REMParametername attribute is missing, GetNamedItem
					// returns null and the Value access throws NullReferenceException.
					sTagId = node.Attributes.GetNamedItem("TagId").Value;
					tagName = node.Attributes.GetNamedItem("TagName").Value;
					isInt = int.TryParse(sTagId, out iTagId);
					if (!isInt)
					{
						errormsg = "TagId for a Parameter is not a integer: " + sTagId + ", error in xml file";
						// Stops at the first non-integer TagId and keeps the entries added so far;
						// the check after the loop then returns false.
						break;
					}
					// Dictionary.Add throws ArgumentException on a repeated TagId or TagName, so
					// both must be unique among the common elements.
					commonParameters.Add(iTagId, node.Attributes.GetNamedItem("REMParametername").Value);
					commonNamedParameters.Add(tagName, node.Attributes.GetNamedItem("REMParametername").Value);
					Count += 1;
				}
			}
			if (isInt == false)
			{
				return false;
			}

			if (systemList == null)
			{
				return false;
			}

			enumerator = systemList.GetEnumerator();
			// Created only after every common TagId has parsed as an integer.
			systemParameter = new Dictionary<string, Dictionary<int, string>>(systemList.Count);
			systemNamedParameter = new Dictionary<string, Dictionary<string, string>>(systemList.Count);
			Dictionary<int, string> tmp;
			Dictionary<string, string> tmpNamed;
			while (enumerator.MoveNext())
			{
				node = (XmlNode)enumerator.Current;
				// A System node without children gets no entry, so the Get*List methods return
				// only common entries for its Typ.
				if (node.HasChildNodes)
				{
					Count = 0;
					tmp = new Dictionary<int, string>(node.ChildNodes.Count);
					tmpNamed = new Dictionary<string, string>(node.ChildNodes.Count);
					var list = node.ChildNodes.GetEnumerator();
					while (list.MoveNext())
					{
						var subnode = (XmlNode)list.Current;
						// Each child must carry the TagId, TagName and REMParametername
						// attributes, with ids and names unique within this System.
						sTagId = subnode.Attributes.GetNamedItem("TagId").Value;
						tagName = subnode.Attributes.GetNamedItem("TagName").Value;
						isInt = int.TryParse(sTagId, out iTagId);
						if (!isInt)
						{
							errormsg = "TagId for a Parameter is not a integer: " + sTagId + ", error in xml file";
							break;
						}
						tmp.Add(iTagId, subnode.Attributes.GetNamedItem("REMParametername").Value);
						tmpNamed.Add(tagName, subnode.Attributes.GetNamedItem("REMParametername").Value);
						Count += 1;
					}
					if (isInt == false)
					{
						// Leaves the outer loop as well, so later System nodes are not read and
						// Load returns false.
						break;
					}
					// The Typ attribute is stored lowercased, matching how the Get*List methods
					// look it up.
					systemParameter.Add(node.Attributes.GetNamedItem("Typ").Value.ToLower(), tmp);
					// Two System nodes whose Typ values differ only in letter case get the same
					// key, and Dictionary.Add throws ArgumentException.
					systemNamedParameter.Add(node.Attributes.GetNamedItem("Typ").Value.ToLower(), tmpNamed);
				}
			}
			if (isInt == false)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Return a List of all defined Keys for Parameters (common + specific depending on system type). The keys may contain spaces or signs.
		/// </summary>
		/// <param name="keys"></param>
		/// <param name="systemtype"></param>
		/// <returns></returns>
		public bool GetKeyList(out string[] keys, string systemtype)
		{
			keys = null;
			// Returns false, with keys left null, until Load has created both dictionaries.
			if (commonParameters == null || systemParameter == null)
			{
				return false;
			}
			// Only the first space-separated word of systemtype, lowercased, selects the system;
			// for example, "Abc Def" looks up "abc". A null systemtype throws
			// NullReferenceException.
			string[] temp = systemtype.ToLower().Split(' ');
			if (temp.Length <= 0)
			{
				temp = new string[1];
				temp[0] = systemtype.ToLower();
			}
			int count = 0;
			// An unknown system type leaves count at 0, so only the common keys are returned.
			if (systemNamedParameter.ContainsKey(temp[0]) == true)
			{
				count = systemNamedParameter[temp[0]].Count;
			}
			// Common keys fill the start of the array and system keys follow; for example, 5
			// common and 3 system entries give 8 keys, with the system ones at indices 5 to 7.
			keys = new string[commonNamedParameters.Count + count];
			commonNamedParameters.Keys.CopyTo(keys, 0);
			if (count > 0)
			{
				systemNamedParameter[temp[0]].Keys.CopyTo(keys, commonNamedParameters.Count);
			}
			return true;
		}

		/// <summary>
		/// Return a List of all defined IDs for Parameters (common + specific depending on system type).
		/// </summary>
		/// <param name="idList"></param>
		/// <param name="systemtype"></param>
		/// <returns></returns>
		public bool GetIDList(out int[] idList, string systemtype)
		{
			idList = null;
			if (commonParameters == null || systemParameter == null)
			{
				return false;
			}
			// The same word selection as in GetKeyList, applied here to the TagId-keyed
			// dictionaries.
			string[] temp = systemtype.ToLower().Split(' ');
			if (temp.Length <= 0)
			{
				temp = new string[1];
				temp[0] = systemtype.ToLower();
			}
			int count = 0;
			// The common and system dictionaries are separate, so a system entry that reuses a
			// common TagId makes that id appear twice in the result.
			if (systemParameter.ContainsKey(temp[0]) == true)
			{
				count = systemParameter[temp[0]].Count;
			}
			idList = new int[commonParameters.Count + count];
			// A Dictionary's Keys and Values enumerate in matching order, so idList[i] here pairs
			// with nameList[i] from GetNameList for the same systemtype.
			commonParameters.Keys.CopyTo(idList, 0);
			if (count > 0)
			{
				systemParameter[temp[0]].Keys.CopyTo(idList, commonParameters.Count);
			}
			return true;
		}

		/// <summary>
		/// Return a List of all defined names for Parameters (common + specific depending on system type).
		/// </summary>
		/// <param name="nameList"></param>
		/// <param name="systemtype"></param>
		/// <returns></returns>
		public bool GetNameList(out string[] nameList, string systemtype)
		{
			nameList = null;
			if (commonParameters == null || systemParameter == null)
			{
				return false;
			}
			// The names returned are the REMParametername values, not the TagName keys that
			// GetKeyList returns.
			string[] temp = systemtype.ToLower().Split(' ');
			if (temp.Length <= 0)
			{
				temp = new string[1];
				temp[0] = systemtype.ToLower();
			}
			int count = 0;
			if (systemParameter.ContainsKey(temp[0]) == true)
			{
				// Uses the TagId-keyed system dictionary, so the result has the same length and
				// order as GetIDList's.
				count = systemParameter[temp[0]].Count;
			}
			nameList = new string[commonParameters.Count + count];
			commonParameters.Values.CopyTo(nameList, 0);
			if (count > 0)
			{
				systemParameter[temp[0]].Values.CopyTo(nameList, commonParameters.Count);
			}
			return true;
		}

	}
	#endregion
}
