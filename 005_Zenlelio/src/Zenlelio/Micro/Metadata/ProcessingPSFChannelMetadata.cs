using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CyriTix;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata
{
	/// <summary>
	/// Metadata class to store space variant PSF data stored in the Multiview-PSF image document as channel metadata
	/// </summary>
	public class ProcessingPSFChannelMetadata : MetadataStore
	{
		/// <summary>
		/// These defaults are only used when an element exists but cannot be converted; when an
		/// element is missing, the nullable getters return null instead.
		/// </summary>
		private const PsfSource DefaultSource = Micro.Processing.PsfSource.Other;
		private const Instrument DefaultInstrument = Micro.Processing.Instrument.Other;
		private const ImageFormation DefaultImageFormation = Micro.Processing.ImageFormation.Other;
		private const Illumination DefaultIllumination = Micro.Processing.Illumination.Other;
		/// <summary>
		/// NaN stands for "unknown" in the numeric defaults, which keeps them apart from real
		/// values such as 0.
		/// </summary>
		private const double DefaultNACondenser = Double.NaN;
		private const double DefaultPinholeSize = Double.NaN;
		private const double DefaultIlluminationWavelength = Double.NaN;
		private const double DefaultDetectionWavelength = Double.NaN;
		private const double DefaultTransverseResolution = Double.NaN;
		private const double DefaultAxialResolution = Double.NaN;
		private const string DefaultAttachedPsfName = "None";
		/// <summary>
		/// One static array is shared by every instance, so callers of GetSchemaPath must not
		/// change it.
		/// </summary>
		private static string[] schemaPath = new[] { "PSFProcessingChannel" };

		private string id;
		/// <summary>
		/// The space variant PSF is kept in a field rather than in Storage, so Merge does not copy
		/// it and only AddClonedItems and SaveToXmlCore handle it.
		/// </summary>
		private ProcessingSvPSFMetadata svPsf;

		/// <summary>
		/// Gets or sets the id of the element, has to be set according to the desired order of the
		/// corresponding channels
		/// </summary>
		public string Id
		{
			get { return id; }
			set { id = value; }
		}

		/// <summary>
		/// Gets a value indicating whether this instance has space variant PSF metadata.
		/// </summary>
		public bool HasSpaceVariantPSF
		{
			get { return svPsf != null; }
		}

		/// <summary>
		/// Gets or sets the space variant PSF metadata.
		/// </summary>
		/// <value>
		/// The space variant PSF metadata.
		/// </value>
		public ProcessingSvPSFMetadata SpaceVariantPSF
		{
			get
			{
				if (svPsf == null)
				{
					svPsf = new ProcessingSvPSFMetadata();
				}
				return svPsf;
			}
			set { svPsf = value; }
		}

		/// <summary>
		/// Gets a value indicating whether this instance has the source of PSF information.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance has source; otherwise, <c>false</c>.
		/// </value>
		public bool HasSource
		{
			// Presence of the storage element is what defines "has"; the nullable property getters
			// all check this before converting.
			get { return this.Storage.HasElement("Source"); }
		}

		/// <summary>
		/// Gets or sets the source of PSF information.
		/// </summary>
		/// <value>
		/// The PSF source.
		/// </value>
		public PsfSource? Source
		{
			get
			{
				// A missing element gives null rather than DefaultSource, so callers can tell "not
				// set" apart from PsfSource.Other.
				if (HasSource == false)
				{
					return null;
				}
				return Storage.GetConvertedElementValue<PsfSource>("Source", DefaultSource);
			}
			set
			{
				// Assigning null removes the element, so the matching Has* property turns false;
				// every nullable property here follows this pattern.
				if (value.HasValue == false)
				{
					Storage.RemoveElement("Source");
				}
				else
				{
					SetValue("Source", value);
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance has the instrument.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance has instrument; otherwise, <c>false</c>.
		/// </value>
		public bool HasInstrument
		{
			get { return this.Storage.HasElement("Instrument"); }
		}

		/// <summary>
		/// Gets or sets the instrument.
		/// </summary>
		/// <value>
		/// The instrument.
		/// </value>
		public Instrument? Instrument
		{
			get
			{
				if (HasInstrument == false)
				{
					return null;
				}
				return Storage.GetConvertedElementValue("Instrument", DefaultInstrument);
			}
			set
			{
				if (!value.HasValue)
				{
					Storage.RemoveElement("Instrument");
				}
				else
				{
					SetValue("Instrument", value);
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance has image formation mode.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance has image formation; otherwise, <c>false</c>.
		/// </value>
		public bool HasImageFormation
		{
			get { return this.Storage.HasElement("ImageFormation"); }
		}

		/// <summary>
		/// Gets or sets the image formation mode.
		/// </summary>
		/// <value>
		/// The image formation mode.
		/// </value>
		public ImageFormation? ImageFormation
		{
			get
			{
				if (HasImageFormation == false)
				{
					return null;
				}
				return Storage.GetConvertedElementValue<ImageFormation>("ImageFormation", DefaultImageFormation);
			}
			set
			{
				if (value.HasValue == false)
				{
					Storage.RemoveElement("ImageFormation");
				}
				else
				{
					SetValue("ImageFormation", value);
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance has illumination.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance has illumination; otherwise, <c>false</c>.
		/// </value>
		public bool HasIllumination
		{
			get { return this.Storage.HasElement("Illumination"); }
		}

		/// <summary>
		/// Gets or sets the illumination.
		/// </summary>
		/// <value>
		/// The illumination.
		/// </value>
		public Illumination? Illumination
		{
			get
			{
				if (HasIllumination == false)
				{
					return null;
				}
				return Storage.GetConvertedElementValue<Micro.Processing.Illumination>("Illumination",
					DefaultIllumination);
			}
			set
			{
				if (value.HasValue == false)
				{
					Storage.RemoveElement("Illumination");
				}
				else
				{
					SetValue("Illumination", value);
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance has condenser NA
		/// </summary>
		/// <value><c>true</c> if this instance has condenser NA; otherwise, <c>false</c>.</value>
		public bool HasNACondenser
		{
			get { return this.Storage.HasElement("NACondenser"); }
		}

		/// <summary>
		/// Gets or sets the NA of the condenser.
		/// </summary>
		/// <value>The numerical aperture of the condenser.</value>
		public Double? NACondenser
		{
			get
			{
				if (HasNACondenser == false)
				{
					return null;
				}
				return GetValue("NACondenser", DefaultNACondenser);
			}
			set
			{
				if (value.HasValue == false)
				{
					Storage.RemoveElement("NACondenser");
				}
				else
				{
					SetValue("NACondenser", value);
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance has light sheet NA.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance has light sheet NA; otherwise, <c>false</c>.
		/// </value>
		public bool HasNALightSheet
		{
			get { return this.Storage.HasElement("NALightSheet"); }
		}

		/// <summary>
		/// Gets or sets the NA of the lightsheet.
		/// </summary>
		/// <value>The NA of the lightsheet.</value>
		public Double? NALightSheet
		{
			get
			{
				if (HasNALightSheet == false)
				{
					return null;
				}
				// The NaN fallback uses the condenser default constant, which has the same value
				// as any other NaN default.
				return GetValue("NALightSheet", DefaultNACondenser);
			}
			set
			{
				if (value.HasValue == false)
				{
					Storage.RemoveElement("NALightSheet");
				}
				else
				{
					SetValue("NALightSheet", value);
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance has pinhole diameter.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance has pinhole diameter; otherwise, <c>false</c>.
		/// </value>
		public bool HasPinholeSize
		{
			get { return this.Storage.HasElement("PinholeSize"); }
		}

		/// <summary>
		/// Gets or sets the pinhole diameter.
		/// </summary>
		/// <value>The pinhole diameter.</value>
		public double? PinholeSize
		{
			get
			{
				if (HasPinholeSize == false)
				{
					return null;
				}
				return GetValue("PinholeSize", DefaultPinholeSize);
			}
			set
			{
				if (value.HasValue == false)
				{
					Storage.RemoveElement("PinholeSize");
				}
				else
				{
					SetValue("PinholeSize", value);
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance has illumination wavelength.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance has wavelength of illumination; otherwise, <c>false</c>.
		/// </value>
		public bool HasIlluminationWavelength
		{
			get { return this.Storage.HasElement("IlluminationWavelength"); }
		}

		/// <summary>
		/// Gets or sets the illumination wavelength in nm.
		/// </summary>
		/// <value>
		/// The wavelength of illumination in nm.
		/// </value>
		public Double? IlluminationWavelength
		{
			get
			{
				if (HasIlluminationWavelength == false)
				{
					return null;
				}
				return GetValue("IlluminationWavelength", DefaultIlluminationWavelength);
			}
			set
			{
				if (value.HasValue == false)
				{
					Storage.RemoveElement("IlluminationWavelength");
				}
				else
				{
					SetValue("IlluminationWavelength", value);
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance has wavelength of detection.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance has wavelength of detection; otherwise, <c>false</c>.
		/// </value>
		public bool HasDetectionWavelength
		{
			get { return this.Storage.HasElement("DetectionWavelength"); }
		}

		/// <summary>
		/// Gets or sets the detection wavelength in nm.
		/// </summary>
		/// <value>
		/// The wavelength of detection in nm.
		/// </value>
		public Double? DetectionWavelength
		{
			get
			{
				if (HasDetectionWavelength == false)
				{
					return null;
				}
				return GetValue("DetectionWavelength", DefaultDetectionWavelength);
			}
			set
			{
				if (value.HasValue == false)
				{
					Storage.RemoveElement("DetectionWavelength");
				}
				else
				{
					SetValue("DetectionWavelength", value);
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance has transverse resolution.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance has transverse resolution; otherwise, <c>false</c>.
		/// </value>
		public bool HasTransverseResolution
		{
			get { return this.Storage.HasElement("TransverseResolution"); }
		}

		/// <summary>
		/// Gets or sets the transverse pixel resolution.
		/// </summary>
		/// <value>
		/// The transverse pixel resolution in micrometer.
		/// </value>
		public Double? TransverseResolution
		{
			get
			{
				if (HasTransverseResolution == false)
				{
					return null;
				}
				return GetValue("TransverseResolution", DefaultTransverseResolution);
			}
			set
			{
				if (value.HasValue == false)
				{
					Storage.RemoveElement("TransverseResolution");
				}
				else
				{
					SetValue("TransverseResolution", value);
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance has axial transverse.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance has axial resolution; otherwise, <c>false</c>.
		/// </value>
		public bool HasAxialResolution
		{
			get { return this.Storage.HasElement("AxialResolution"); }
		}

		/// <summary>
		/// Gets or sets the axial pixel resolution.
		/// </summary>
		/// <value>
		/// The axial pixel resolution in micrometer.
		/// </value>
		public Double? AxialResolution
		{
			get
			{
				if (HasAxialResolution == false)
				{
					return null;
				}
				return GetValue("AxialResolution", DefaultAxialResolution);
			}
			set
			{
				if (value.HasValue == false)
				{
					Storage.RemoveElement("AxialResolution");
				}
				else
				{
					SetValue("AxialResolution", value);
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance has a multiview parameter element
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance has multiview parameter element; otherwise, <c>false</c>.
		/// </value>
		public bool HasMultiviewParameter
		{
			get { return this.Storage.HasElement("MultiviewParameter"); }
		}

		/// <summary>
		/// Gets a persistable containing the multiview parameter data for this channel.
		/// May be null if the element doesn't exist.
		/// </summary>
		/// <value>
		/// The multiview parameter, may be <c>null</c>.
		/// </value>
		public IXPersistable MultiviewParameter
		{
			get
			{
				if (HasMultiviewParameter == false)
				{
					return null;
				}
				// The value is stored as a nested element and wrapped in MultiviewParameter when
				// it is read or written.
				var mvp = this.GetObject<MultiviewParameter>("MultiviewParameter");
				return mvp.Parameter;
			}
			private set
			{
				if (value == null)
				{
					Storage.RemoveElement("MultiviewParameter");
				}
				else
				{
					// An existing element is reused so that repeated assignments overwrite it
					// rather than adding duplicate elements.
					var paramStorage = Storage.GetElement("MultiviewParameter");
					if (paramStorage == null)
					{
						paramStorage = Storage.AddElement("MultiviewParameter");
					}

					var mvp = new MultiviewParameter(value);
					mvp.SaveToXml(paramStorage);
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance has an attached psf name.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance has an attached psf name; otherwise, <c>false</c>.
		/// </value>
		public bool HasAttachedPsfName
		{
			get { return this.Storage.HasElement("AttachedPsfName"); }
		}

		/// <summary>
		/// Gets the name of the PSF array as attached to the multiview psf image.
		/// </summary>
		/// <value>
		/// The name of the attached PSF, may be <c>null</c>.
		/// </value>
		public string AttachedPsfName
		{
			get
			{
				if (HasAttachedPsfName == false)
				{
					return null;
				}
				return GetValue("AttachedPsfName", DefaultAttachedPsfName);
			}
			set
			{
				if (value == null)
				{
					Storage.RemoveElement("AttachedPsfName");
				}
				else
				{
					SetValue("AttachedPsfName", value);
				}
			}
		}

		/// <summary>
		/// Copies the multiview parameter data in to the metadata of this instance.
		/// </summary>
		/// <param name="multiviewParameter">The multi view parameters.</param>
		public void SetMultiviewParameter(IXPersistable multiviewParameter)
		{
			this.MultiviewParameter = multiviewParameter;
		}

		/// <summary>
		/// Initializes this instance from acquisition meta data.
		/// </summary>
		/// <param name="imageDocument">The multiview PSF image document.</param>
		///<param name="skipMVPInit"> Indicates if the MV parameters initialization should be skipped. </param>
		public void InitializeFromAcquisitionData(ImageDocument imageDocument, bool skipMVPInit = false)
		{
			// channel ID is actually a channel index, see comment at ProcessingPSFChannelMetadata.Id property
			// accessor.
			string channelIndexString = id.TrimStart("Channel:".ToCharArray());
			// The id has the form "Channel:N", where N is the channel index; "Channel:2" gives 2.
			// TrimStart takes off any of those characters, not the exact prefix. An empty or
			// non-numeric id gives -1, and the method then returns without changing anything.
			int channelIndex = PropertyConverter.GetInt32FromString(channelIndexString, -1);
			if (channelIndex < 0)
			{
				return;
			}

			// Multiview parameters that already exist are kept, and skipMVPInit also stops new
			// ones being built from the document.
			if (this.HasMultiviewParameter == false && !skipMVPInit)
			{
				var mvpData = new MultiviewParameter(imageDocument, channelIndex);
				this.MultiviewParameter = mvpData.Parameter;
			}

			var imageMeta = new PSFAcquisitionMetadataAccessor(imageDocument.Metadata);
			// A channel index past the end of the acquisition channel list means no channel values
			// are copied, but the lightsheet and attachment steps below still run.
			var channel = channelIndex >= imageMeta.Channels.Count
				? null
				: imageMeta.Channels[channelIndex];

			if (channel != null)
			{
				// The best-guess wavelength can be NaN, so NaN results are skipped and an existing
				// value is not overwritten with "unknown".
				double wavelength = channel.GetDetectionWavelengthAllowBestGuess();
				if (double.IsNaN(wavelength) == false)
				{
					this.DetectionWavelength = wavelength;
				}
				wavelength = channel.GetIlluminationWavelengthAllowBestGuess();
				if (double.IsNaN(wavelength) == false)
				{
					this.IlluminationWavelength = wavelength;
				}
				if (channel.HasNACondenser)
				{
					this.NACondenser = channel.NACondenser;
				}
				if (channel.HasEffectiveLightsheetNA)
				{
					this.NALightSheet = channel.GetEffectiveLightsheetNA();
				}
				if (channel.HasPinholeSizeAiry)
				{
					this.PinholeSize = channel.PinholeSizeAiry;
				}
				if (channel.HasIllumination)
				{
					this.Illumination = channel.Illumination;
					// If the Illumination mode is "transmitted" or "reflected",
					// set wavelengths to ordinary green if no wavelengths are known.
					if (Illumination == Micro.Processing.Illumination.Transmitted ||
						Illumination == Micro.Processing.Illumination.Reflected)
					{
						// If either wavelength is missing, both are set to 555 nm, which also
						// replaces a known one so the pair stays the same.
						if (!IlluminationWavelength.HasValue || !DetectionWavelength.HasValue)
						{
							IlluminationWavelength = DetectionWavelength = 555.0;
						}
						// Set condenser NA for transmitted illumination mode if not already set.
						if (!NACondenser.HasValue && Illumination == Micro.Processing.Illumination.Transmitted)
						{
							NACondenser = 0.01;
						}
					}
				}
				var instrument = channel.GetInstrumentAllowBestGuess();
				if (instrument.HasValue)
				{
					this.Instrument = instrument;
				}
			}

			// Get Lightsheet NA from the lightsheet condensers if the instrument is not yet a SPIM microscope
			if (Instrument != Micro.Processing.Instrument.SPIMMicroscope)
			{
				InstrumentMetadata instrumentMeta = imageDocument.Metadata.Information.Instrument;
				if (instrumentMeta.HasLightsheetCondensers)
				{
					if (instrumentMeta.LightsheetCondensers.Count > channelIndex)
					{
						NALightSheet = instrumentMeta.LightsheetCondensers[channelIndex].LightsheetNA;
						Instrument = Micro.Processing.Instrument.SPIMMicroscope;
					}
				}
			}

			// find the attached psf (it's already created by now)
			this.AttachedPsfName = GetPsfAttachmentName(imageDocument, channelIndex);
		}

		/// <summary>
		/// Assign id for md index.
		/// </summary>
		/// <param name="index">indexID.</param>
		public void AssignIdForIndex(int index)
		{
			// This writes the "Channel:N" form that InitializeFromAcquisitionData parses; for
			// example, index 3 gives "Channel:3".
			this.id = string.Format(CultureInfo.InvariantCulture, "Channel:{0}", index);
		}

		/// <summary>
		/// Merges the fields of the other channel into this one.
		/// </summary>
		/// <param name="other">The other PSF channel.</param>
		public void Merge(ProcessingPSFChannelMetadata other)
		{
			// Only elements present in the other channel are copied, so values it lacks are kept
			// here rather than cleared.
			if (other.HasSource)
			{
				this.Source = other.Source;
			}
			if (other.HasInstrument)
			{
				this.Instrument = other.Instrument;
			}
			if (other.HasImageFormation)
			{
				this.ImageFormation = other.ImageFormation;
			}
			if (other.HasIllumination)
			{
				this.Illumination = other.Illumination;
			}
			if (other.HasNACondenser)
			{
				this.NACondenser = other.NACondenser;
			}
			if (other.HasNALightSheet)
			{
				this.NALightSheet = other.NALightSheet;
			}
			if (other.HasPinholeSize)
			{
				this.PinholeSize = other.PinholeSize;
			}
			if (other.HasIlluminationWavelength)
			{
				this.IlluminationWavelength = other.IlluminationWavelength;
			}
			if (other.HasDetectionWavelength)
			{
				this.DetectionWavelength = other.DetectionWavelength;
			}
			if (other.HasTransverseResolution)
			{
				this.TransverseResolution = other.TransverseResolution;
			}
			if (other.HasAxialResolution)
			{
				this.AxialResolution = other.AxialResolution;
			}
			if (other.HasMultiviewParameter)
			{
				this.MultiviewParameter = other.MultiviewParameter;
			}
			if (other.HasAttachedPsfName)
			{
				this.AttachedPsfName = other.AttachedPsfName;
			}
		}

		/// <summary>
		/// Creates a new ProcessingPSFChannelMetadata instance with all contained elements cloned
		/// </summary>
		public ProcessingPSFChannelMetadata Clone()
		{
			var clone = new ProcessingPSFChannelMetadata();
			AddClonedItems(clone);
			return clone;
		}

		/// <summary>
		/// Adds cloned items to the given MetadataStore.
		/// </summary>
		protected override void AddClonedItems(MetadataStore store)
		{
			base.AddClonedItems(store);

			ProcessingPSFChannelMetadata psfStore = store as ProcessingPSFChannelMetadata;
			if (null != psfStore)
			{
				// Merging into an empty clone copies every element that is present. The space
				// variant PSF is not handled by Merge, so it is cloned separately.
				psfStore.Merge(this);
				if (svPsf != null)
				{
					psfStore.svPsf = this.svPsf.Clone();
				}
			}
		}

		/// <summary>
		/// Loads known metadata elements from the given storage
		/// </summary>
		/// <remarks>
		/// No recursion, only depth 1
		/// </remarks>
		protected override bool LoadSingleElement(IXStorage st1)
		{
			if (base.LoadSingleElement(st1))
			{
				return true;
			}
			var matched = true;
			switch (st1.Name)
			{
				case "SpaceVariantPSF":
					st1.LoadElementData(this.SpaceVariantPSF);
					break;
				default:
					matched = false;
					break;
			}
			return matched;
		}

		/// <summary>
		/// Saves the given Metadata into the given storage
		/// </summary>
		/// <remarks>
		/// Implemented by derived classes
		/// </remarks>
		protected override void SaveToXmlCore(IXStorage st)
		{
			base.SaveToXmlCore(st);
			// The id is written as an attribute rather than an element; LoadFromXmlCore reads it
			// back and uses an empty string if it is missing.
			st.SetAttributeValue("Id", this.Id);

			st.SaveElementDataOrRemoveElement("SpaceVariantPSF", svPsf);
		}

		protected override void LoadFromXmlCore(IXStorage st)
		{
			base.LoadFromXmlCore(st);
			this.id = st.GetAttributeValue("Id", string.Empty);
		}

		/// <summary>
		/// Gets the xml root element path
		/// </summary>
		protected override string[] GetSchemaPath()
		{
			return schemaPath;
		}

		/// <summary>
		/// Iterates over the attachments for the first PSF attachment of the given channel
		/// and returns its name without the prefix.
		/// </summary>
		private static string GetPsfAttachmentName(ImageDocument thisImage, int channelIndex)
		{
			// Only indices 0 to 8 are checked, because the channel number is read from a single
			// character of the attachment name.
			if (channelIndex >= 0 && channelIndex < 9)
			{
				foreach (var attachment in thisImage.Attachments)
				{
					if (attachment.Name.StartsWith("PSF"))
					{
						int attachmentChannel = -1;
						// The character at position 4 is taken as the channel number counted from
						// 1, so channel index 0 matches a digit of 1. A name shorter than 5
						// characters makes this indexer throw.
						int.TryParse(attachment.Name[4].ToString(), out attachmentChannel);
						if (attachmentChannel == channelIndex + 1)
						{
							// The first 6 characters are removed from the name before it is
							// returned, and the first matching attachment wins.
							return attachment.Name.Remove(0, 6);
						}
					}
				}
			}
			return null;
		}
	}
}
