/*
 * Exposes one image document's metadata to scripts as read-only values, each looked up by a fixed
 * key through a single ImageAccessor and turned into text. Most getters follow the same pattern:
 * query the accessor on every call, return the value's ToString() when one is present, and return
 * an empty string when the lookup yields null, so scripts never receive null from them.
 * Per-channel lists go through ImageAccessor.GetFormatedString instead of ToString. The
 * per-channel methods either build an indexed slash path into the display settings or map a
 * display channel to its dimension channel by Id. GetAllMetadata collects every non-empty string
 * property by reflection, and the two path methods give scripts direct access to keys that no
 * property covers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;

using Zenlelio.Micro.Application;
using Zenlelio.Micro.Data;
using CyriTix;
using CyriTix.View;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Scripting.Enumerations;
using Zenlelio.Micro.Utilities;


namespace Zenlelio.Micro.Scripting
{
	/// <summary>
	/// This class holds a set of metadata.
	/// </summary>
	/// <remarks>
	/// Currently only information form the ImageAccessor instance is available.
	/// </remarks>
	public class ZenImageMetadata: StandardOleMarshalObject
	{
		/// <summary>
		/// The only state in the class, set once in the constructor and read by every member. No
		/// value is cached here; each property and method queries the accessor anew.
		/// </summary>
		private ImageAccessor accessor;

		/// <summary>
		/// Internal, so scripts get instances from other code and cannot create one. The image is
		/// not null-checked, and a null image throws NullReferenceException when CreateAccessor is
		/// called.
		/// </summary>
		internal ZenImageMetadata(ImageDocument image)
		{
			this.accessor = image.CreateAccessor();
		}

		/// <summary>
		/// The document dimensions.
		/// </summary>
		public string Dimensions
		{
			get
			{
				// Unlike the key-based properties, this has no null fallback. It formats the
				// accessor's Bounds directly, so the text is whatever that type's ToString
				// produces.
				return accessor.Bounds.ToString();
			}
		}
	
		/// <summary>
		/// The image description.
		/// </summary>
		public string Description
		{
			get
			{
				// A missing key gives string.Empty, so a script cannot tell an absent key from a
				// value whose text is empty.
				object tmpProp = accessor.GetData("File.Description");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}
	
		/// <summary>
		/// The comment as contained in the image properties.
		/// </summary>
		public string Comment
		{
			get
			{
				object tmpProp = accessor.GetData("File.Comment");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}
	
		/// <summary>
		/// The keywords as contained in the image properties.
		/// </summary>
		public string Keywords
		{
			get
			{
				object tmpProp = accessor.GetData("File.Keywords");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}
	
		/// <summary>
		/// The file modification time as contained in the image properties.
		/// </summary>
		public string LastWriteTime
		{
			get
			{
				// The stored value's plain ToString is returned with no format or culture
				// argument. If it is a DateTime, for example, the current culture's default
				// pattern applies.
				object tmpProp = accessor.GetData("File.LastWriteTime");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// The descriptions of all channels of the image.
		/// </summary>
		/// <remarks>
		/// Individual descriptions are __sep__ separated.
		/// </remarks>
		public string ChannelsDescription
		{
			get
			{
				// The raw lookup result goes straight to the shared formatter with no null check,
				// so GetFormatedString decides what a missing key yields. Both extra arguments are
				// empty here, unlike ChannelsColor.
				return ImageAccessor.GetFormatedString(accessor.GetData("Image.Channels.Description"), string.Empty, string.Empty);
			}
		}
	
		/// <summary>
		/// The colors of all channels of the image.
		/// </summary>
		/// <remarks>
		/// Colors are in hexadecimal representation.
		/// Individual colors are __sep__ separated.
		/// </remarks>
		public string ChannelsColor
		{
			get
			{
				// This matches the other channel lists except for the "Color" argument, which
				// GetChannelColor also passes for a single channel.
				return ImageAccessor.GetFormatedString(accessor.GetData("Image.Channels.Color"), "Color", string.Empty);
			}
		}
	
		/// <summary>
		/// The dye names of all channels of the image.
		/// </summary>
		/// <remarks>
		/// Individual dye names are __sep__ separated.
		/// </remarks>
		public string ChannelsDyeName
		{
			get
			{
				return ImageAccessor.GetFormatedString(accessor.GetData("Image.Channels.DyeName"), string.Empty, string.Empty);
			}
		}
	
		/// <summary>
		/// The channel index of all channels in the image.
		/// </summary>
		public string ChannelsIndex
		{
			get
			{
				// The indices come back as one formatted string, not as a collection, so scripts
				// must split the text themselves.
				return ImageAccessor.GetFormatedString(accessor.GetData("Image.Channels.Index"), string.Empty, string.Empty);
			}
		}
	
		/// <summary>
		/// The text of all channels of the image.
		/// </summary>
		/// <remarks>
		/// Individual texts are __sep__ separated.
		/// </remarks>
		public string ChannelsText
		{
			get
			{
				return ImageAccessor.GetFormatedString(accessor.GetData("Image.Channels.Text"), string.Empty, string.Empty);
			}
		}
	
		/// <summary>
		/// The exposure time of all channels of the image.
		/// </summary>
		/// <remarks>
		/// Individual exposure times are __sep__ separated.
		/// </remarks>
		public string ChannelsExposureTime
		{
			get
			{
				return ImageAccessor.GetFormatedString(accessor.GetData("Image.Channels.ExposureTime"), string.Empty, string.Empty);
			}
		}
	
		/// <summary>
		/// The count of channels of the image.
		/// </summary>
		public string ChannelCount
		{
			get
			{
				// The count is returned as text, so scripts must parse it before using it in
				// arithmetic or as a loop bound.
				object tmpProp = accessor.GetData("Image.ChannelCount");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}
	
        /// <summary>
        /// The number of the time series of the image.
        /// </summary>
        public string TimeSeriesCount
        {
            get
            {
                object tmpProp = accessor.GetData("Image.TimeSeriesCount");
                if (tmpProp != null)
                {
                    return tmpProp.ToString();
                }


                return string.Empty;
            }
        }

		/// <summary>
		/// The number of the ZStacks of the image.
		/// </summary>
		public string ZStackCount
		{
			get
			{
				object tmpProp = accessor.GetData("Image.ZStackCount");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}
	
		/// <summary>
		/// The image width in pixels.
		/// </summary>
		public string Width
		{
			get
			{
				// Width and Height come from the SizeX and SizeY keys, not from the Bounds that
				// Dimensions formats, so the two can differ if the metadata and the bounds
				// disagree.
				object tmpProp = accessor.GetData("Image.SizeX");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}
	
		/// <summary>
		/// The image height in pixels.
		/// </summary>
		public string Height
		{
			get
			{
				object tmpProp = accessor.GetData("Image.SizeY");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}
	
		/// <summary>
		/// The pixel type of the image.
		/// </summary>
		public ZenPixelType PixelType
		{
			get
			{
				object tmpProp = accessor.GetData("Image.PixelType");
				if (tmpProp != null)
				{
					// The stored text must match a member name or a numeric value of the pixel
					// type enumeration. This Enum.Parse overload is case-sensitive and throws
					// ArgumentException for any other text. GetAllMetadata invokes this getter
					// too, so the same exception can surface there.
					return (ZenPixelType)Enum.Parse(typeof(ZenPixelType), tmpProp.ToString());
				}
				// A missing key is reported as Gray8, so callers cannot tell an absent pixel type
				// from a real Gray8 image.
				return ZenPixelType.Gray8;
				
			}
		}
		
		/// <summary>
		/// The acquisition time as contained in the image properties.
		/// </summary>
		public string AcquisitionTime
		{
			get
			{
				// The acquisition time is read from the Detector group of keys, not the File group
				// used by the other file properties.
				object tmpProp = accessor.GetData("Detector.AcquisitionTime");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// The title of the image document.
		/// </summary>
		public string Title
		{
			get
			{
				// Title, DocumentName, Name and FileName each read a different key, and none is
				// derived from another.
				object tmpProp = accessor.GetData("DocumentTitle");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}
	
		/// <summary>
		/// The rating given to the image.
		/// </summary>
		public string Rating
		{
			get
			{
				object tmpProp = accessor.GetData("File.Rating");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}
	
		/// <summary>
		/// The name of the image as contained in the image properties.
		/// </summary>
		public string Name
		{
			get
			{
				object tmpProp = accessor.GetData("File.Name");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}
	
		/// <summary>
		/// The name of the document as contained in the image properties.
		/// </summary>
		public string DocumentName
		{
			get
			{
				object tmpProp = accessor.GetData("DocumentName");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}
	
		/// <summary>
		/// The file type as contained in the image properties.
		/// </summary>
		public string FileType
		{
			get
			{
				object tmpProp = accessor.GetData("File.Type");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}
	
		/// <summary>
		/// The file name of the image.
		/// </summary>
		public string FileName
		{
			get
			{
				object tmpProp = accessor.GetData("FileName");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}
	
		/// <summary>
		/// The file size as contained in the image properties.
		/// </summary>
		public string FileSize
		{
			get
			{
				// The size is the plain text of the stored value; no unit is chosen or appended
				// here.
				object tmpProp = accessor.GetData("FileSize");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}
	
		/// <summary>
		/// The file date as contained in the image properties.
		/// </summary>
		public string FileDate
		{
			get
			{
				object tmpProp = accessor.GetData("FileDate");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}
	
		/// <summary>
		/// The user name as contained in the image information.
		/// </summary>
		public string UserDisplayName
		{
			get
			{
				object tmpProp = accessor.GetData("User.DisplayName");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// Scaling information items list.
		/// </summary>
		public string ScalingInfo
		{
			get
			{
				// The "info" properties use ToString rather than the shared formatter. If the
				// stored value is a type that does not override ToString, the result is that
				// type's name.
				object tmpProp = accessor.GetData("Image.ScalingInfo");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}
	
		/// <summary>
		/// Scaling in X direction.
		/// </summary>
		public string ScalingX
		{
			get
			{
				// The scaling is returned as raw text, with no unit conversion or culture-specific
				// formatting, unlike FocusPosition.
				object tmpProp = accessor.GetData("Image.ScalingX");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// Scaling in Y direction.
		/// </summary>
		public string ScalingY
		{
			get
			{
				object tmpProp = accessor.GetData("Image.ScalingY");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// Channel information items list.
		/// </summary>
		public string ChannelInfo
		{
			get
			{
				object tmpProp = accessor.GetData("Image.ChannelInfo");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// Time series information items list.
		/// </summary>
		public string TimeSeriesInfo
		{
			get
			{
				object tmpProp = accessor.GetData("Image.TimeSeriesInfo");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}
	
		/// <summary>
		/// Z-stack information items list.
		/// </summary>
		public string ZStackInfo
		{
			get
			{
				object tmpProp = accessor.GetData("Image.ZStackInfo");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// Tiles information items list.
		/// </summary>
		public string TilesInfo
		{
			get
			{
				object tmpProp = accessor.GetData("Image.TilesInfo");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}
	
		/// <summary>
		/// The overall number of tiles.
		/// </summary>
		public string TilesCount
		{
			get
			{
				object tmpProp = accessor.GetData("Image.TilesCount");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// The image size in pixels.
		/// </summary>
		public string SizePixels
		{
			get
			{
				object tmpProp = accessor.GetData("Image.SizePixels");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}
	
		/// <summary>
		/// The scaled image size.
		/// </summary>
		public string SizeScaled
		{
			get
			{
				object tmpProp = accessor.GetData("Image.SizeScaled");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// The tag to retrieve information about the current bit depth of the image.
		/// </summary>
		public string Format
		{
			get
			{
				// Despite the property's name, the value comes from the bit-depth key.
				object tmpProp = accessor.GetData("Image.BitDepth");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// Stage position information.
		/// </summary>
		public string StagePositionInfo
		{
			get
			{
				object tmpProp = accessor.GetData("Image.StagePositionInfo");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}
		
		/// <summary>
		/// Focus position in micrometers.
		/// </summary>
		public string FocusPosition
		{
			get
			{
				// A usable value is an object array whose second element is the position in
				// micrometers. Any other non-null value falls through to an empty string.
				object propertyData = accessor.GetData("FocusPosition");

				if (propertyData != null && propertyData is Object[])
				{
					// The array must have at least two elements. The element must also be a boxed
					// double, because the unboxing casts below throw InvalidCastException for any
					// other type, including a boxed float or int.
					object posDataInUm = ((Object[])propertyData)[1];

					// A NaN position yields an empty string rather than formatted text.
					if (!Double.IsNaN((double)posDataInUm))
					{
						// The value is formatted in micrometers with CurrentUICulture, while the
						// other formatted values in this class use CurrentCulture. Only the Text
						// member of the formatted value is returned.
						return DistanceUnitItem.FromMicrometers((double)posDataInUm).GetFormattedValue("um", null, CultureInfo.CurrentUICulture).Text;
					}
				}

				return string.Empty;
			}
		}
	
		/// <summary>
		/// Scanning mode.
		/// </summary>
		public string LaserScanningMode
		{
			get
			{
				// The Laser.* properties follow the plain pattern: raw ToString, with an empty
				// string when the key is missing.
				object tmpProp = accessor.GetData("Laser.ScanningMode");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}
	
		/// <summary>
		/// The zoom factor of the current scanner.
		/// </summary>
		public string LaserScannerZoom
		{
			get
			{
				object tmpProp = accessor.GetData("Laser.ScannerZoom");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}
		
		/// <summary>
		/// The rotation angle of the current sample.
		/// </summary>
		public string LaserSampleRotation
		{
			get
			{
				object tmpProp = accessor.GetData("Laser.SampleRotation");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}
		
		/// <summary>
		/// The crop offset of the scanner.
		/// </summary>
		public string LaserCropOffset
		{
			get
			{
				object tmpProp = accessor.GetData("Laser.CropOffset");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}
	
		/// <summary>
		/// Scanner pixel time of the current scanner.
		/// </summary>
		public string LaserPixelTime
		{
			get
			{
				object tmpProp = accessor.GetData("Laser.PixelTime");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}
	
		/// <summary>
		/// Scanner line time of the current scanner.
		/// </summary>
		public string LaserLineTime
		{
			get
			{
				object tmpProp = accessor.GetData("Laser.LineTime");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}
		
		/// <summary>
		/// Scanner frame time.
		/// </summary>
		public string LaserFrameTime
		{
			get
			{
				object tmpProp = accessor.GetData("Laser.FrameTime");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}
	
		/// <summary>
		/// The averaging Factor of the current scanner.
		/// </summary>
		public string LaserAveraging
		{
			get
			{
				object tmpProp = accessor.GetData("Laser.Averaging");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}
	
		/// <summary>
		/// Excitation wavelength information.
		/// </summary>
		public string ExcitationWavelength
		{
			get
			{
				// The singular Image.Channel.* keys return one value as plain text. The plural
				// Image.Channels.* keys are passed through GetFormatedString instead.
				object tmpProp = accessor.GetData("Image.Channel.ExcitationWavelength");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// Emission wavelength information.
		/// </summary>
		public string EmissionWavelength
		{
			get
			{
				object tmpProp = accessor.GetData("Image.Channel.EmissionWavelength");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}
	
		/// <summary>
		/// Illumination wavelength information
		/// </summary>
		public string IlluminationWavelength
		{
			get
			{
				object tmpProp = accessor.GetData("Image.Channel.IlluminationWavelength");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}
	
		/// <summary>
		/// Detection wavelength information
		/// </summary>
		public string DetectionWavelength
		{
			get
			{
				object tmpProp = accessor.GetData("Image.Channel.DetectionWavelength");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}
	
		/// <summary>
		/// Current reflector name of the current channel.
		/// </summary>
		public string Reflector
		{
			get
			{
				object tmpProp = accessor.GetData("Image.Channel.Reflector");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}
		
		/// <summary>
		/// Name of the beam splitter.
		/// </summary>
		public string BeamSplitter
		{
			get
			{
				// The key is the plural "BeamSplitters", although the property name is singular.
				object tmpProp = accessor.GetData("Image.Channel.BeamSplitters");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}
	
		/// <summary>
		/// Filter emission wavelength.
		/// </summary>
		public string FilterEmissionWavelength
		{
			get
			{
				object tmpProp = accessor.GetData("Image.Channel.FilterEmissionWavelength");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}
	
		/// <summary>
		/// Filter excitation wavelength.
		/// </summary>
		public string FilterExcitationWavelength
		{
			get
			{
				object tmpProp = accessor.GetData("Image.Channel.FilterExcitationWavelength");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}
	
		/// <summary>
		/// Name of the current contrast method.
		/// </summary>
		public string ContrastMethod
		{
			get
			{
				object tmpProp = accessor.GetData("Image.Channel.ContrastMethod");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}
	
		/// <summary>
		/// Current light source intensity setting.
		/// </summary>
		public string LightSourceIntensity
		{
			get
			{
				object tmpProp = accessor.GetData("Image.Channel.LightSourceIntensity");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}
	
		/// <summary>
		/// Pinhole size of the current channel.
		/// </summary>
		public string PinholeSize
		{
			get
			{
				// The pinhole size is returned as stored, with no unit formatting, unlike the
				// per-channel distance methods below.
				object tmpProp = accessor.GetData("Image.Channel.PinholeSize");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}


		/// <summary>
		/// Laser intensity.
		/// </summary>
		public string LaserIntensity
		{
			get
			{
				object tmpProp = accessor.GetData("Laser.Intensity");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}
		
		/// <summary>
		/// Laser blanking.
		/// </summary>
		public string LaserBlanking
		{
			get
			{
				object tmpProp = accessor.GetData("Laser.Blanking");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}
	
		/// <summary>
		/// Laser bleach intensity.
		/// </summary>
		public string LaserBleachIntensity
		{
			get
			{
				object tmpProp = accessor.GetData("Laser.BleachIntensity");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}
	
		/// <summary>
		/// The detector.
		/// </summary>
		public string Detector
		{
			get
			{
				// This reads from the Instrument group, while the other Detector* properties read
				// Detector.* keys.
				object tmpProp = accessor.GetData("Instrument.Detector");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}
		
		/// <summary>
		/// The detector adapter.
		/// </summary>
		public string DetectorAdapter
		{
			get
			{
				object tmpProp = accessor.GetData("Detector.Adapter");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}
	
		/// <summary>
		/// The detector type.
		/// </summary>
		public string DetectorType
		{
			get
			{
				object tmpProp = accessor.GetData("Detector.Type");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}
	
		/// <summary>
		/// The detector EM gain.
		/// </summary>
		public string DetectorEMGain
		{
			get
			{
				object tmpProp = accessor.GetData("Detector.EMGain");
				// Only a boxed double is formatted; a gain stored as any other type, such as float
				// or string, returns an empty string. CurrentCulture applies, so 2.5 prints as
				// "2,5" under a culture with a decimal comma.
				if (tmpProp != null && tmpProp is double)
				{
					return ((double)tmpProp).ToString(CultureInfo.CurrentCulture);
				}
				return string.Empty;
			}
		}
		
		/// <summary>
		/// The detector exposure time.
		/// </summary>
		public string DetectorExposureTime
		{
			get
			{
				object tmpProp = accessor.GetData("Detector.ExposureTime");
				if (tmpProp != null)
				{
					// DetectorExposureTime reads one key as plain text, unlike
					// GetChannelExposureTime, which formats the value of a single dimension
					// channel.
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}
	
		/// <summary>
		/// The detector binning.
		/// </summary>
		public string DetectorBinning
		{
			get
			{
				object tmpProp = accessor.GetData("Detector.Binning");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}
	
		/// <summary>
		/// The detector analog gain.
		/// </summary>
		public string DetectorGain
		{
			get
			{
				object tmpProp = accessor.GetData("Detector.Gain");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}
	
		/// <summary>
		/// The detector digital gain.
		/// </summary>
		public string DetectorDigitalGain
		{
			get
			{
				object tmpProp = accessor.GetData("Detector.DigitalGain");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// The detector zero offset (i.e. black level).
		/// </summary>
		public string DetectorOffset
		{
			get
			{
				object tmpProp = accessor.GetData("Detector.Offset");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}
	
		/// <summary>
		/// Currently selected Microscope name.
		/// </summary>
		public string Microscope
		{
			get
			{
				// The instrument names are returned as stored, with an empty string when no name
				// is present.
				object tmpProp = accessor.GetData("Instrument.Microscope");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}
	
		/// <summary>
		/// Currently selected Objective name.
		/// </summary>
		public string Objective
		{
			get
			{
				object tmpProp = accessor.GetData("Instrument.Objective");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}
	
		/// <summary>
		/// Currently selected Optovar name.
		/// </summary>
		public string Optovar
		{
			get
			{
				object tmpProp = accessor.GetData("Instrument.Optovar");
				if (tmpProp != null)
				{
					return tmpProp.ToString();
				}
				return string.Empty;
			}
		}
	
		/// <summary>
		/// The list of detectors used per channel.
		/// Use __sep__ to separate the list items.
		/// </summary>
		public string ChannelsDetector
		{
			get
			{
				// This uses the same formatter call with two empty arguments as the other channel
				// lists.
				return ImageAccessor.GetFormatedString(accessor.GetData("Image.Channels.Detector"), string.Empty, string.Empty);
			}
		}
	
		/// <summary>
		/// The list of reflectors used per channel.
		/// Use __sep__ to separate the list items.
		/// </summary>
		public string ChannelsReflector
		{
			get
			{
				return ImageAccessor.GetFormatedString(accessor.GetData("Image.Channels.Reflector"), string.Empty, string.Empty);
			}
		}
	
		/// <summary>
		/// Reads from the display-setting channel list by position: index 2 builds the path
		/// "Metadata/DisplaySetting/Channels[2]/Name". The index is not range-checked here;
		/// negative or too-large values are passed to the accessor as written, and only a null
		/// result becomes an empty string.
		/// </summary>
		public string GetChannelName(int channelIndex)
		{
			object tmpProp = accessor.GetData("Metadata/DisplaySetting/Channels[" + channelIndex + "]/Name");
			if (tmpProp != null)
			{
				return tmpProp.ToString();
			}
			return string.Empty;
		}
	
		/// <summary>
		/// This uses the same indexed display-setting path as GetChannelName, ending in
		/// Description.
		/// </summary>
		public string GetChannelDescription(int channelIndex)
		{
			object tmpProp = accessor.GetData("Metadata/DisplaySetting/Channels[" + channelIndex + "]/Description");
			if (tmpProp != null)
			{
				return tmpProp.ToString();
			}
			return string.Empty;
		}
	
		/// <summary>
		/// This uses the same indexed path again, ending in DyeName.
		/// </summary>
		public string GetChannelDyeName(int channelIndex)
		{
			object tmpProp = accessor.GetData("Metadata/DisplaySetting/Channels[" + channelIndex + "]/DyeName");
			if (tmpProp != null)
			{
				return tmpProp.ToString();
			}
			return string.Empty;
		}
	
		/// <summary>
		/// Uses the shared formatter with "Color", as ChannelsColor does, but for one channel. A
		/// missing value is passed to the formatter as null.
		/// </summary>
		public string GetChannelColor(int channelIndex)
		{
			return ImageAccessor.GetFormatedString(accessor.GetData("Metadata/DisplaySetting/Channels[" + channelIndex + "]/Color"), "Color", string.Empty);
		}
	
		/// <summary>
		/// The channel depth of focus.
		/// </summary>
		public string GetChannelDepthOfFocus(int channelIndex)
		{
			// The display-channel index is first mapped to its dimension channel. Depth of focus
			// is then computed from that channel together with the image information.
			DimensionChannelMetadata dim = GetDimensionChannelForImageAccessor(channelIndex);

			if (dim != null)
			{
				double dOF = DepthOfFocusUtility.GetValue(dim, accessor.Metadata.Information);
				// NaN and zero both count as no value here. Section thickness rejects only NaN, so
				// a zero depth of focus returns an empty string while a zero section thickness
				// prints as a number.
				if (!Double.IsNaN(dOF) &&
					!DoubleUtility.IsZero(dOF))
				{
					DistanceUnitItem dOFMicron = DistanceUnitItem.FromMicrometers(dOF);
					// The unit comes from the suggestion helper, with micrometers as the smallest
					// allowed. "N2" then rounds to two decimals in that unit, so 1.236 prints as
					// 1.24 with CurrentCulture separators.
					string dOFUnit = DataSourceAccessor.GetSuggestedDistanceUnitWithMicronsAsMinimum(dOFMicron);
					FormattedValue dOFFormatted = dOFMicron.GetFormattedValue(dOFUnit, "N2", CultureInfo.CurrentCulture);
					// The whole FormattedValue is converted with ToString, whereas FocusPosition
					// returns only its Text member.
					return dOFFormatted.ToString();
				}
			}
			return string.Empty;
		}
	
		/// <summary>
		/// The channel section thickness.
		/// </summary>
		public string GetChannelSectionThickness(int channelIndex)
		{
			DimensionChannelMetadata dim = GetDimensionChannelForImageAccessor(channelIndex);

			if (dim != null)
			{
				// Section thickness is read directly from the dimension channel; nothing is
				// computed, unlike depth of focus.
				double sectionThickness = dim.SectionThickness;
				if (!Double.IsNaN(sectionThickness))
				{
					DistanceUnitItem sectionThicknessMicron = DistanceUnitItem.FromMicrometers(sectionThickness);
					string sectionThicknessUnit = DataSourceAccessor.GetSuggestedDistanceUnitWithMicronsAsMinimum(sectionThicknessMicron);
					FormattedValue sectionThicknessFormatted = sectionThicknessMicron.GetFormattedValue(sectionThicknessUnit, "N2", CultureInfo.CurrentCulture);
					return sectionThicknessFormatted.ToString();
				}
			}
			return string.Empty;
		}
	
		/// <summary>
		/// The channel exposure time as contained in the image.
		/// </summary>
		public string GetChannelExposureTime(int channelIndex)
		{
			DimensionChannelMetadata dim = GetDimensionChannelForImageAccessor(channelIndex);

			if (dim != null)
			{
				// The exposure-time string comes from the dimension channel, and formatting is
				// left to the helper. A missing channel still gives an empty string.
				return DataSourceAccessor.GetFormattedExposureTimeString(dim.ExposureTimeString);
			}
			return string.Empty;
		}

		/// <summary>
		/// The text counterpart of GetMetadataWithPath. It null-checks first, so a missing path
		/// gives an empty string, and it passes null for both formatter arguments rather than empty
		/// strings.
		/// </summary>
		public string GetMetadataStringWithPath(string path)
		{
			object tmpProp = accessor.GetData(path);
			if (tmpProp != null)
			{
				return ImageAccessor.GetFormatedString(tmpProp, null, null);
			}
			return string.Empty;
		}
	
		/// <summary>
		/// Returns the raw lookup result, including null, with no conversion. The path can use
		/// either key form seen in this class, dotted names or indexed slash paths.
		/// </summary>
		public object GetMetadataWithPath(string path)
		{
			return accessor.GetData(path);
		}
		
		/// <summary>
		/// Hidden from COM, because generic types such as Dictionary cannot be exposed to COM
		/// clients, so only .NET callers can use this method.
		/// </summary>
		[ComVisible(false)]
		public Dictionary<string, string> GetAllMetadata()
		{
			Dictionary<string, string> dict = new Dictionary<string, string>();

			// GetProperties returns the public properties of the runtime type, including
			// Dimensions and PixelType. Their order is not guaranteed.
			System.Reflection.PropertyInfo[] pi = this.GetType().GetProperties();

			foreach (System.Reflection.PropertyInfo itinfo in pi)
			{
				// Any property named "XML" is excluded by name before its getter runs.
				if (itinfo.Name == "XML")
					continue;

				// GetValue runs each getter even when its result is not a string. PixelType is
				// therefore dropped only after it is evaluated, and a getter that throws aborts
				// the whole call with a TargetInvocationException.
				string value = itinfo.GetValue(this, null) as string;

				// Empty values are left out, so the dictionary holds only properties that produced
				// text.
				if (!String.IsNullOrEmpty(value))
				{
					dict.Add(itinfo.Name, value);
				}
			}

			return dict;
		}

		/// <summary>
		/// Maps a display-setting channel position to its dimension channel. It returns null unless
		/// the image has dimensions with channels, the accessor has a container, and the index lies
		/// within the display channel list; every caller turns null into an empty string.
		/// </summary>
		private DimensionChannelMetadata GetDimensionChannelForImageAccessor(int channelIndex)
		{
			// The accessor's Metadata is dereferenced without its own null check; only the
			// accessor and the container are tested.
			if (accessor != null &&
				accessor.Metadata.Information.Image.HasDimensions &&
				accessor.Metadata.Information.Image.Dimensions.HasChannels &&
				accessor.Container != null)
			{
				// Note that the dimension channel index may not equal the accessor
				// channel index

				// Safety check:
				if (channelIndex >= 0 &&
					(channelIndex < accessor.Container.Metadata.DisplaySetting.Channels.Count))
				{
					// Get corresponding dimension channel for current channel
					ChannelSetting setting = accessor.Container.Metadata.DisplaySetting.Channels[channelIndex];
					// The match is made by the setting's Id, not by position. A display channel at
					// index 0 can therefore map to a dimension channel at any position.
					return accessor.Metadata.Information.Image.Dimensions.Channels.Find(setting.Id);
				}
			}

			return null;

		}
	}
}
