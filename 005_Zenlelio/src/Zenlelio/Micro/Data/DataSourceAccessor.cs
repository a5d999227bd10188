/*
 * Resolves slash-separated data paths and data-source ids against a root object, and turns image
 * document metadata into display strings. GetData is the entry point. It handles URL downloads,
 * the "/" object namespace and the ApplicationInfo prefix first. For image documents or accessors
 * it then maps a data-source id either to a rewritten value path or to a private formatter.
 * Anything not answered there goes through IGetData, then GetDataRecursively, then an
 * IResolvePathService. GetDataRecursively walks the path token by token through IXStorage,
 * IResolvePath, bracket syntax, queries, reflection calls and properties, and SetData mirrors that
 * walk for writing. Ids and value paths are translated both ways through the
 * DataSourcePool.Default definitions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using Zenlelio.Micro.Document;
using CyriTix;
using CyriTix.View;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Data
{
	/// <summary>
	/// Provides access to certain parts of an associated document or anything else that can provide data
	/// </summary>
	public static class DataSourceAccessor
	{
		/// <summary>
		/// Gets row of data by specified path and root element.
		/// </summary>
		/// <param name="root">
		/// Specified root element for path.
		/// </param>
		/// <param name="path">
		/// The full path of data from root.
		/// </param>
		/// <returns>
		/// Data by path.
		/// </returns>
		public static object GetData(object root, string path)
		{
			// note: called from the UI thread, heavy duty tasks such as retrieving data over a network connection must always be handled in a separate thread and not here
			if (path.Contains(':') && (path.IndexOf(':') < path.IndexOf('/')))
			{
				// note: quick and inefficient but works, this allows a data source XML to use an external image by URL (http, ftp, etc.)
				byte[] buffer;
				using (WebClient client = new WebClient())
				{
					buffer = client.DownloadData(path);
				}
				// For image extensions the buffer is decoded and the stream closed here. For
				// anything else the open MemoryStream itself is the result.
				Stream stream = new MemoryStream(buffer);
				// The test is case-insensitive and looks only at the end of the whole path. A URL
				// with a query string after the file name therefore falls through to the
				// raw-stream branch.
				if (path.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) ||
					path.EndsWith(".png", StringComparison.OrdinalIgnoreCase) ||
					path.EndsWith(".gif", StringComparison.OrdinalIgnoreCase))
				{
					// OnLoad caching makes the decoder read the image data immediately, which lets
					// the stream be closed on the next line while the returned decoder stays
					// usable.
					BitmapDecoder wbb = BitmapDecoder.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
					stream.Close();
					return wbb;
				}
				else
				{
					return stream;
				}
			}

			string remainingPath = null;
			// A leading slash selects the object namespace. For "/Key/A/B", Key is looked up in
			// ObjectNamespaceDictionary and "A/B" is resolved against the object found. An unknown
			// key yields null without falling back to root.
			if (path.StartsWith("/", StringComparison.Ordinal))
			{
				// special namespace for singletons (local app objects, custom user objects)
				object target = ResolveObjectNamespace(path, out remainingPath);
				if (target == null)
				{
					return null;
				}

				return DataSourceAccessor.GetDataRecursively(target, remainingPath);
			}
			else if (path.StartsWith("ApplicationInfo"))
			{
				// The path is first mapped to its definition id, and the "ApplicationInfo." prefix
				// is then cut off unconditionally. The id must therefore start with that prefix
				// and be longer than it; an id of "ApplicationInfo.X" resolves "X" on
				// ApplicationInfo.Instance.
				path = GetIdFromPath(path);
				return GetDataRecursively(ApplicationInfo.Instance, path.Substring("ApplicationInfo.".Length));
			}

			//this is our only block where we handle non DDSM stuff
			ImageAccessor imageAccessor = root as ImageAccessor;
			// Only image documents and image accessors get id-based handling, and a document is
			// converted to a new accessor. Every other root skips straight to the IGetData and
			// recursive lookup below.
			if (root is ImageDocument)
			{
				imageAccessor = (root as ImageDocument).CreateAccessor();
			}
			// Set only by the default case. The IResolvePathService fallback at the end is
			// therefore consulted only for ids this switch does not know, and never for non-image
			// roots.
			bool resolveIndirect = false;

			if (imageAccessor != null)
			{
				//because our ZISRAW format stores more modern structured metadata than the LSM and ZVR
				//we can use some of our core metadata structures to make it easier to access the data
				ImageMetadataStore metadata = imageAccessor.Metadata;

				// The switch runs on the definition id, not on the raw path. If the pool has no
				// definition for the path, the path itself serves as the id.
				string id = GetIdFromPath(path);
				switch (id)
				{
				//we had to change these to OpenPath to be compatible with our new way of
				//doing things with the custom data layers, so its being done here rather
				//than having that ugly block of code in DataSourcePool
				case "File.Title":
				case "File.Description":
				case "File.Comment":
				case "File.Keywords":
				case "File.LastWriteTime":
				case "Image.Channels.Description":
				case "Image.Channels.Color":
				case "Image.Channels.DyeName":
				case "Image.Channels.Index":
				case "Image.Channels.Text":
				case "Image.Channels.ExposureTime":
				case "Image.Channel.ExposureTime":
				case "Image.ChannelCount":
				case "Image.TimeSeriesCount":
				case "Image.ZStackCount":
				case "Image.SizeX":
				case "Image.SizeY":
				case "Image.PixelType":
					{
						// These ids are not computed here. The path is replaced by the value path
						// registered for the id, and the break sends it on to IGetData and
						// GetDataRecursively below.
						path = GetPathFromId(id);
						break;
					}

				case "DocumentTitle":
					{
						// DocumentTitle uses a fixed metadata path instead of a pool lookup, then
						// follows the same IGetData and recursive route as the cases above.
						path = "Metadata/Information/Document/Title";
						break;
					}
				case "File.Rating":
					{
						// Rating is returned as an int and defaults to 0 when the accessor's
						// container is not an ImageDocument.
						int result = 0;
						ImageDocument doc = imageAccessor.Container as ImageDocument;
						if (doc != null)
						{
							result = doc.Rating;
						}
						return result;
					}
				case "File.Name":
				case "DocumentName":
					{
						ImageDocument doc = imageAccessor.Container as ImageDocument;
						// An attached file wins, giving its name without extension, so "cells.tif"
						// gives "cells". Without a file, the document name stored in metadata is
						// used.
						if (doc != null && doc.FileInfo != null)
						{
							// note: image document file open in ZEN now automatically assigns an empty document display name, so here only the file name is returned
							// note: GetFileNameWithoutExtension() is a bit heavy duty, but it does its job
							return Path.GetFileNameWithoutExtension(doc.FileInfo.Name);
						}
						else
						{
							return metadata.Information.Document.Name;
						}
					}
				case "File.Type":
					{
						ImageDocument doc = imageAccessor.Container as ImageDocument;
						if (doc != null && doc.FileInfo != null)
						{
							// The extension, including its dot, is mapped to a descriptive label
							// by GetFileType.
							return GetFileType(doc.FileInfo.Extension);
						}
						else
						{
							return string.Empty;
						}
					}
				case "File.FullName":
				case "FileName":
					{
						ImageDocument doc = imageAccessor.Container as ImageDocument;
						if (doc != null && doc.FileInfo != null)
						{
							return doc.FileInfo.FullName;
						}
						else
						{
							return string.Empty;
						}
					}
				case "File.Size":
				case "FileSize":
					{
						ImageDocument doc = imageAccessor.Container as ImageDocument;
						if (doc != null && doc.FileInfo != null)
						{
							return ObjectToConverters.ObjectToBytesString(doc.FileInfo.Length, true);
						}
						else
						{
							return string.Empty;
						}
					}
				case "File.CreationTime":
				case "FileDate":
					{
						ImageDocument doc = imageAccessor.Container as ImageDocument;
						if (doc != null && doc.FileInfo != null)
						{
							// FileInfo.CreationTime is already local time, so ToLocalTime leaves
							// it as is. The result is a culture-formatted string, not a DateTime.
							return doc.FileInfo.CreationTime.ToLocalTime().ToString(CultureInfo.CurrentCulture);
						}
						else
						{
							return string.Empty;
						}
					}
				case "File.CreationDate":
					{
						// This reads the creation date stored in document metadata, unlike
						// File.CreationTime, which reads the file system. When the date is absent,
						// an empty string is returned.
						if (imageAccessor.Metadata.Information.Document.HasValue("CreationDate"))
						{
							return imageAccessor.Metadata.Information.Document.CreationDate.ToLocalTime().ToString(CultureInfo.CurrentCulture);
						}
						else
						{
							return string.Empty;
						}
					}
				case "User.DisplayName":
					{
						string displayName = imageAccessor.Metadata.Information.User.DisplayName;
						if (string.IsNullOrEmpty(displayName))
						{
							// An empty display name falls back to one built from first and last
							// name.
							displayName = imageAccessor.Metadata.Information.User.CreateDisplayNameFromFirstAndLastName();
						}
						return displayName;
					}

				// From here on, most ids dispatch to private formatters that receive the container
				// as ImageDocument. A container of another type reaches them as null, and they
				// then return their empty or default value.
				case "Image.ScalingInfo":
					return GetScalingInfo(imageAccessor.Container as ImageDocument);

				case "Image.ScalingX":
					return GetScalingX(imageAccessor.Container as ImageDocument);

				case "Image.ScalingY":
					return GetScalingY(imageAccessor.Container as ImageDocument);

				case "Image.ChannelInfo":
					return GetChannelInfo(imageAccessor.Container as ImageDocument);

				case "Image.TimeSeriesInfo":
					return GetTimeSeriesInfo(imageAccessor.Container as ImageDocument);

				case "Image.ZStackInfo":
					return GetZStackInfo(imageAccessor.Container as ImageDocument);

				case "Image.TilesInfo":
					return GetTilesInfo(imageAccessor.Container as ImageDocument);

				case "Image.TilesCount":
					return GetTilesCount(imageAccessor.Container as ImageDocument);

				case "Image.SizePixels":
					return GetImageSizeInPixels(imageAccessor.Container as ImageDocument);

				case "Image.SizeScaled":
					return GetScaledImageSize(imageAccessor.Container as ImageDocument);

				case "Image.BitDepth":
					return GetImageBitDepth(imageAccessor.Container as ImageDocument);

				case "Image.StagePositionInfo":
					return GetStagePositionInfo(imageAccessor);

				case "Image.StageXPosition":
					{
						// Point starts as (0,0) and the boolean from GetStagePosition is not
						// consulted. When no stage position is available, the result is 0 rather
						// than empty.
						Point point;
						GetStagePosition(imageAccessor, out point);
						return point.X;
					}

				case "Image.StageYPosition":
					{
						Point point;
						GetStagePosition(imageAccessor, out point);
						return point.Y;
					}

				case "Image.RoiOffsetInfo":
					return GetRoiOffsetInfo(imageAccessor);

				case "Image.RoiOffsetX":
					{
						// As with the stage position, a missing ROI offset yields 0 from the
						// default Vector.
						Vector offset;
						GetRoiOffset(imageAccessor, out offset);
						return offset.X;
					}

				case "Image.RoiOffsetY":
					{
						Vector offset;
						GetRoiOffset(imageAccessor, out offset);
						return offset.Y;
					}

				case "Image.RoiRotation":
					{
						// The value is whatever GetRoiRotation leaves in its out parameter, or 0
						// when the accessor is null.
						double rotation;
						GetRoiRotation(imageAccessor, out rotation);
						return rotation;
					}
				case "Image.WorkingDistance":
					return GetWorkingDistance(imageAccessor);

                case "Image.AcquisitionTime":
					// The metadata flag is checked first, so a missing acquisition time gives an
					// empty string instead of a formatted default DateTime.
					if (imageAccessor.Metadata.Information.Image.HasAcquisitionDateAndTime)
					{
						return imageAccessor.Metadata.Information.Image.AcquisitionDateAndTime.ToLocalTime().ToString(CultureInfo.CurrentCulture);
					}
					else
					{
						return string.Empty;
					}

				case "Image.AcquisitionDuration":
					return GetAcquisitionDuration(imageAccessor.Container as ImageDocument);

				case "Laser.ScanningMode":
					return GetLaserScanningMode(imageAccessor.Container as ImageDocument);

				case "Laser.ScannerZoom":
					return GetLaserZoomInfo(imageAccessor.Container as ImageDocument);

				case "Laser.SampleRotation":
					return GetLaserSampleRotation(imageAccessor.Container as ImageDocument);

				case "Laser.CropOffset":
					return GetLaserCropOffset(imageAccessor.Container as ImageDocument);

				case "Laser.PixelTime":
					return GetLaserPixelTime(imageAccessor.Container as ImageDocument);

				case "Laser.LineTime":
					return GetLaserLineTime(imageAccessor.Container as ImageDocument);

				case "Laser.FrameTime":
					return GetLaserFrameTime(imageAccessor.Container as ImageDocument);

				case "Laser.Averaging":
					return GetLaserAveraging(imageAccessor.Container as ImageDocument);

				case "Image.Channel.ExcitationWavelength":
					return GetExcitationWavelength(imageAccessor);

				case "Image.Channel.EmissionWavelength":
					return GetEmissionWavelength(imageAccessor);

				case "Image.Channel.IlluminationWavelength":
					return GetIlluminationWavelength(imageAccessor);

				case "Image.Channel.DetectionWavelength":
					return GetDetectionWavelength(imageAccessor);

				case "Image.Channel.Reflector":
					return GetReflector(imageAccessor);

				case "Image.Channel.BeamSplitters":
					return GetBeamSplitters(imageAccessor);

				case "Image.Channel.FilterEmissionWavelength":
					return GetBeamSplitterEmissionWavelength(imageAccessor);

				case "Image.Channel.FilterExcitationWavelength":
					return GetBeamSplitterExcitationWavelength(imageAccessor);

				case "Image.Channel.ContrastMethod":
					return GetContrastMethod(imageAccessor);

				case "Image.Channel.LightSourceIntensity":
					return GetLightSourceIntensity(imageAccessor);

				case "Image.Channel.FlashDuration":
					return GetFlashDuration(imageAccessor);

				case "Image.Channel.PinholeSize":
					return GetPinholeSizeInfo(imageAccessor);

				case "Laser.Intensity":
					return GetLaserIntensity(imageAccessor);

				case "Laser.Blanking":
					return GetLaserBlanking(imageAccessor);

				case "Laser.Wavelength":
					return GetLaserWavelength(imageAccessor);

				case "Image.Channel.Name":
					return GetChannelName(imageAccessor);

				case "Image.Channel.Description":
					return GetChannelDescription(imageAccessor);

				case "Image.Channel.DyeName":
					return GetChannelDyeName(imageAccessor);

				case "Image.Channel.Color":
					return GetChannelColor(imageAccessor);

				case "Instrument.Detector":
					return GetDetectorName(imageAccessor);

				case "Detector.Adapter":
					return GetDetectorAdapter(imageAccessor);

				case "Detector.Type":
					return GetDetectorType(imageAccessor);

				case "Detector.EMGain":
					return GetDetectorEMGain(imageAccessor);

				case "Detector.ExposureTime":
					return GetDetectorExposureTime(imageAccessor);

				case "Detector.Binning":
					return GetDetectorBinningMode(imageAccessor);

				case "Detector.Gain":
					return GetDetectorGain(imageAccessor);

				case "Detector.DigitalGain":
					return GetDetectorDigitalGain(imageAccessor);
				
				case "Detector.Offset":
					return GetDetectorOffset(imageAccessor);

				case "Image.Channel.DepthOfFocus":
					return GetDepthOfFocus(imageAccessor);

				case "Image.Channel.SectionThickness":
					return GetSectionThickness(imageAccessor);

				case "Instrument.Microscope":
					return GetMicroscope(imageAccessor);

				case "Instrument.Objective":
					return GetObjective(metadata);

				case "Instrument.ObjectiveMagnification":
					return GetObjectiveMagnification(metadata);

				case "Instrument.Optovar":
					return GetOptovar(metadata);

				case "Instrument.Zoom":
					return GetMicroscopeZoom(metadata);

				case "Instrument.EyepieceTotalMagnification":
					return GetEyepieceTotalMagnification(metadata);

				case "Image.Channels.Detector":
					return GetDetectors(imageAccessor.Container as ImageDocument);

				case "Image.Channels.Reflector":
					return GetReflectors(imageAccessor.Container as ImageDocument);

				case "ShuttleAndFind.Calibration.Marker1":
					// Markers are addressed by zero-based index, so Marker1 is index 0. An index
					// past the stored marker count yields an empty string.
					return GetShuttleAndFindCalibrationMarker(0, imageAccessor.Container as ImageDocument);

				case "ShuttleAndFind.Calibration.Marker2":
					return GetShuttleAndFindCalibrationMarker(1, imageAccessor.Container as ImageDocument);

				case "ShuttleAndFind.Calibration.Marker3":
					return GetShuttleAndFindCalibrationMarker(2, imageAccessor.Container as ImageDocument);

				case "ShuttleAndFind.Calibration.Markers":
					return GetShuttleAndFindCalibrationMarkers(imageAccessor.Container as ImageDocument);

				case "Processing.AuditTrail":
					return GetProcessingAuditTrail(imageAccessor.Container as ImageDocument);

				default:
					// Unknown ids are not an error. They continue to the generic lookup with
					// resolveIndirect set, so a path service can still answer.
					resolveIndirect = true;
					break;
				}

				//is it an SEM ID? then get that value
				if (id.StartsWith("SEM."))
				{
					// SEM ids fall into the default case above. They are answered here from the
					// SEM appliance metadata, returning before any generic lookup.
					return ResolveSEMId(id, imageAccessor.Container as ImageDocument);
				}
				else if (id.StartsWith("Event."))
				{
					// Event ids are translated to their value path. Unlike other unknown ids, they
					// are kept away from the IResolvePathService fallback.
					path = GetPathFromId(id);
					resolveIndirect = false;
				}
			}
			
			//now check with the IGetData interface
			object value = null;
			// A root that implements IGetData is asked first. Otherwise the image accessor built
			// above stands in, so ImageDocument roots still get IGetData handling through their
			// accessor.
			IGetData getData = root as IGetData;
			if (getData == null)
			{
                // add support for IGetData since not all document types implement it directly
                getData = imageAccessor;
			}
			if (getData != null)
			{
				value = getData.GetData(path);
			}

			if (value == null)
			{
				// Only when IGetData yields nothing is the path mapped from id to value path and
				// walked with reflection. A path that equals no defined id passes through
				// GetPathFromId unchanged.
				path = GetPathFromId(path);
				value = GetDataRecursively(root, path);
			}

			if (resolveIndirect && value == null)
			{
				// Last resort for unknown ids: an IResolvePathService, if one is registered,
				// receives the original root and the translated path. If none is registered, the
				// null result stands.
				IResolvePathService resolver = ApplicationServiceProvider.Instance.TryGetService<IResolvePathService>();
				if (resolver != null)
					value = resolver.ResolvePath(root, path);
			}

			return value;
		}

		/// <summary>
		/// Recursive routine to resolve any internal path. Called from the outside with a object root and a relative path to data, iterates internally.
		/// </summary>
		/// <param name="root">
		/// Specified root element for path
		/// </param>
		/// <param name="path">
		/// The full path of data from root
		/// </param>
		/// <returns>
		/// Data by path
		/// </returns>
		public static object GetDataRecursively(object root, string path)
		{
			// A null root ends the walk. This is how a missing intermediate object on a longer
			// path turns into a null result.
			if (root == null)
			{
				return null;
			}

			object result = null;
			string itemName = null;
			string remainingPath = null;

			// Resolvers are tried in a fixed order, each only if the previous one gave null:
			// IXStorage.FindPath on the whole path, IResolvePath, bracket syntax, query strings,
			// then reflection on the next token.
			IXStorage queryRoot = root as IXStorage;
			if (queryRoot != null)
			{
				// FindPath receives the whole path. When it succeeds, remainingPath stays null, so
				// no further recursion happens.
				IXStorage queryResult = queryRoot.FindPath(path);
				if (queryResult != null)
				{
					result = queryResult.Value;
				}
			}

			if (result == null)
			{
				IResolvePath customElementRoot = root as IResolvePath;
				if (customElementRoot != null)
				{
					// A custom resolver may consume only part of the path and report the rest in
					// remainingPath. The rest is then resolved recursively against the object it
					// returned.
					result = customElementRoot.ResolvePath(path, out remainingPath);
				}
			}

			// ResolveCollectionPath returns an empty string rather than null when nothing matches.
			// A bracket path therefore always skips the query and reflection steps below.
			if (result == null && path.Contains('['))
			{
				result = ResolveCollectionPath(root, path);
			}

			if (result == null)
			{
				// A path starting with "?" is a query. An IResolveQuery root receives the text
				// after the "?", and any other root is returned itself. GetNextPathToken produces
				// such paths: "Items?x" becomes "Items" and then "?x".
				if (path.StartsWith("?"))
				{
					IResolveQuery queryRoot2 = root as IResolveQuery;
					if (queryRoot2 != null)
					{
						return queryRoot2.ResolveQueryPath(path.Substring(1));
					}
					else
					{
						return root;
					}
				}

				// Splits off the first token, so for "Image/Size/X" itemName is "Image" and
				// remainingPath is "Size/X".
				itemName = GetNextPathToken(path, out remainingPath);
				if (itemName.Contains('('))
				{
					// A token with parentheses is a method call. "Find(1, abc)" splits into
					// "Find", "1", " abc" and "", and the trimmed non-empty pieces become string
					// arguments. Reflection must be able to bind those strings to the method's
					// parameters.
					string[] methodArguments = itemName.Split(new char[] { '(', ')', ',' });
					MethodInfo method = root.GetType().GetMethod(methodArguments[0]);
					if (method != null)
					{
						List<string> parameters = new List<string>();
						for (int i = 1; i < methodArguments.Length; i++)
						{
							string argument = methodArguments[i].Trim();
							if (string.IsNullOrEmpty(argument) == false)
							{
								parameters.Add(argument);
							}
						}
						try
						{
							// Any exception from the invoked method is turned into its message.
							// The caller then sees error text as the value, and any remaining path
							// is walked on that string.
							result = method.Invoke(root, parameters.ToArray());
						}
						catch (Exception e)
						{
							result = e.Message;
						}
					}
				}
				else
				{
					// Plain tokens are read as public properties by exact name. A missing property
					// leaves result null.
					PropertyInfo property = root.GetType().GetProperty(itemName);
					if (property != null)
					{
						result = property.GetValue(root, null);
					}
				}
			}

			if (!string.IsNullOrEmpty(remainingPath))
			{
				// Whatever this step produced becomes the root for the rest of the path. A null
				// there returns null through the check at the top.
				result = GetDataRecursively(result, remainingPath);
			}

			return result;
		}

		#region setter

		/// <summary>
		/// Sets data by specified path to the value.
		/// </summary>
		/// <param name="root">
		/// Specified root element for path.
		/// </param>
		/// <param name="path">
		/// The full path of data from root.
		/// </param>
		/// <param name="value">
		/// The data value to set.
		/// </param>
		/// <returns>
		/// True, if it succeeded. Otherwise, false.
		/// </returns>
		public static bool SetData(object root, string path, object value)
		{
			// Writing to a null root fails with false. This also covers a null intermediate
			// property value during a nested set.
			if (root == null)
			{
				return false;
			}

			bool result = false;
			string itemName = null;
			string remainingPath = null;

			// Same "/Key/..." namespace as in GetData. The passed root is ignored, and the
			// remaining path is written on the object registered under the key.
			if (path.StartsWith("/", StringComparison.Ordinal))
			{
				// special namespace for singletons (local app objects, custom user objects)
				object target = DataSourceAccessor.ResolveObjectNamespace(path, out remainingPath);
				if (target == null)
				{
					return false;
				}

				return DataSourceAccessor.SetData(target, remainingPath, value);
			}

			IXStorage queryRoot = root as IXStorage;
			if (queryRoot != null)
			{
				// OpenPath is used here, whereas GetDataRecursively uses FindPath. Success is
				// reported once a node is obtained and SetValue has been called on it.
				IXStorage queryResult = queryRoot.OpenPath(path);
				if (queryResult != null)
				{
					queryResult.SetValue(value);
					result = true;
				}
			}

			// The custom resolver's target receives the value through the remaining path.
			if (result == false)
			{
				IResolvePath customElementRoot = root as IResolvePath;
				if (customElementRoot != null)
				{
					// The custom resolver is used only when it returns a target and leaves some
					// path unresolved. The write then lands further down that target.
					object resolvedTarget = customElementRoot.ResolvePath(path, out remainingPath);
					if (resolvedTarget != null && !string.IsNullOrEmpty(remainingPath))
					{
						result = SetData(resolvedTarget, remainingPath, value);
					}
				}
			}

			if (result == false)
			{
				// Falls back to reflection on the first token. With more path left, the property's
				// current value becomes the new root; otherwise the property itself is assigned.
				itemName = GetNextPathToken(path, out remainingPath);

				if (result == false)
				{
					PropertyInfo property = root.GetType().GetProperty(itemName);
					if (property != null)
					{
						if (!string.IsNullOrEmpty(remainingPath))
						{
							result = SetData(property.GetValue(root), remainingPath, value);
						}
						else
						{
							// The value is assigned as is; PropertyInfo.SetValue throws if it
							// cannot be assigned to the property's type.
							property.SetValue(root, value, null);
							result = true;
						}
					}
				}
			}

			return result;
		}

		#endregion setter

		#region FormattedValue stuff for DistanceUnitItem / TimeSpanUnitItem

		public static FormattedValue GetFormattedDistanceUnitItem(UnitItem unitItem)
		{
			// Unit and number format come from GetSuggestedDistanceUnitAndFormat. The item is then
			// formatted with the current culture.
			Pair<string, string> formatData = GetSuggestedDistanceUnitAndFormat(unitItem);
			string unitString = formatData.First;
			string formatString = formatData.Second;
			return unitItem.GetFormattedValue(unitString, formatString, CultureInfo.CurrentCulture);
		}

		public static Pair<string, string> GetSuggestedDistanceUnitAndFormat(UnitItem unitItem)
		{
			// N2 is the default format. It changes only in the two cases below.
			string formatString = "N2";
			if (string.IsNullOrEmpty(unitItem.DefaultUnitFormat) == false)
			{
				if (unitItem is DistanceUnitItem)
				{
					// With an explicit default unit, the number of decimals follows the ratio of
					// unit factors. A ratio of 1000 gives log10 = 3, and 3.5 truncates to 3, so
					// "N3". A ratio of 50 gives 1.70 + 0.5 = 2.2, so "N2". The default unit itself
					// is always returned.
					double defaultUnitFactor = DistanceUnitItem.GetUnitFactor(unitItem.DefaultUnitFormat);
					double suggestedUnitFactor = DistanceUnitItem.GetUnitFactor(unitItem.SuggestedUnitFormat);
					if (defaultUnitFactor > suggestedUnitFactor)
					{
						int precision = (int)(Math.Log10(defaultUnitFactor / suggestedUnitFactor) + 0.5);
						formatString = "N" + precision;
					}
				}
				return new Pair<string, string>(unitItem.DefaultUnitFormat, formatString);
			}
			else
			{
				string unitString = unitItem.SuggestedUnitFormat;
				// Without a default unit, nm and pm suggestions are re-decided from the size in
				// micrometres. Any other suggested unit is returned with N2.
				if ((unitString == "nm" || unitString == "pm") && unitItem is DistanceUnitItem)
				{
					DistanceUnitItem distanceUnitItem = unitItem as DistanceUnitItem;

					// note: nm or pm only if djittering... => very special case
					double microns = distanceUnitItem.TotalMicrometers;
					// The thresholds are in micrometres: 0.000005 gives nm with N3, 0.0005 gives
					// nm with N2, 0.005 gives µm with N3, and 0.05 gives µm with N2. This branch
					// therefore never returns pm.
					if (microns < 0.00001)
					{
						unitString = "nm";
						formatString = "N3";
					}
					else if (microns < 0.001)
					{
						unitString = "nm";
					}
					else if (microns < 0.01)
					{
						unitString = "\u00B5m";
						formatString = "N3";
					}
					else
					{
						unitString = "\u00B5m";
					}
				}

				return new Pair<string, string>(unitString, formatString);
			}
		}

		public static string GetSuggestedDistanceUnitWithMicronsAsMinimum(UnitItem unitItem)
		{
			// note: in order for ROI position/size/offset values to always be comparable, not supporting less than micrometers only for the UI
			// ### ANY CHANGES MADE HERE ALSO HAVE TO BE CHANGED IN RegionDataSourceAccessor ###
			string unitString = unitItem.SuggestedUnitFormat;
			// Any nm or pm suggestion is replaced by µm, so 250 nm is shown as 0.25 µm. Every
			// other unit passes through unchanged.
			if (unitString == "nm" || unitString == "pm")
			{
				unitString = "\u00B5m";
			}
			return unitString;
		}

		#endregion FormattedValue stuff for DistanceUnitItem / TimeSpanUnitItem

		#region formatted string getters for exposure time in Pairs for every channel

		/// <summary>
		/// Returns a formatted time string for the exposure time in 100 nanosecond units for a two channel image
		/// </summary>
		/// <param name="exposureTimeString">an exposureTimeString from a Zenlelio.Micro.Metadata.DimensionChannelMetadata class</param>
		public static string GetFormattedExposureTimeString(string exposureTimeString)
		{
			string result = string.Empty;
			if (string.IsNullOrEmpty(exposureTimeString) == false)
			{
				// The string holds '-' separated values in 100-nanosecond units, and at most the
				// first two are used. Entries that parse to 0, or fail to parse and take the 0
				// default, are skipped.
				string[] exposureTimes = exposureTimeString.Split('-');
				int numberOfChannels = Math.Min(exposureTimes.Length, 2);
				for (int i = 0; i < numberOfChannels; i++)
				{
					long exposureTimeIn100NanosecondsUnits = PropertyConverter.GetInt64FromString(exposureTimes[i], 0);
					if (exposureTimeIn100NanosecondsUnits != 0)
					{
						if (string.IsNullOrEmpty(result) == false)
						{
							result = result + " - ";
						}

						// Each value is scaled by 0.01 and rounded to whole ticks: 123456 becomes
						// 1234.56 + 0.5, truncated to 1235 ticks. Two valid values are joined as
						// "a - b".
						result = result + DataSourceAccessor.GetFormattedTime(TimeSpan.FromTicks((long)(exposureTimeIn100NanosecondsUnits * 0.01 + 0.5)));
					}
				}
			}

			return result;
		}

		#endregion formatted string getters for exposure time in Pairs for every channel

		#region private methods

		private static string GetNextPathToken(string path, out string remainingPath)
		{
			// A slash takes priority, so "a/b?c" splits into "a" and "b?c". Only a slash-free
			// token is checked for '?'.
			int nextIndex = path.IndexOf('/');
			remainingPath = string.Empty;
			if (nextIndex < 0)
			{
				// special case: get query string

				nextIndex = path.IndexOf('?');
				if (nextIndex >= 0)
				{
					// The query part keeps its leading '?'. "list?x=1" returns "list" with
					// remainingPath "?x=1", which GetDataRecursively then treats as a query on the
					// list.
					remainingPath = path.Substring(nextIndex);
					return path.Substring(0, nextIndex);
				}
				else
				{
					return path;
				}
			}

			string result = path.Substring(0, nextIndex);
			remainingPath = path.Substring(nextIndex + 1);
			return result;
		}

		private static object ResolveObjectNamespace(string path, out string remainingPath)
		{
			// The leading slash is dropped before splitting, so "/Key/A" yields the key "Key" and
			// the remaining path "A".
			string idPart = GetNextPathToken(path.Substring(1), out remainingPath);            
			object result = null;
			if (ObjectNamespaceDictionary.Instance.ContainsKey(idPart))
			{
				result = ObjectNamespaceDictionary.Instance[idPart];
			}

			if (result == null)
			{
				return null;
			}

			// A registered ObjectDataProvider is unwrapped to its Data, so the path continues on
			// the provided object rather than on the provider.
			ObjectDataProvider provider = result as ObjectDataProvider;
			if (provider != null)
			{
				result = provider.Data;
			}

			return result;
		}

		/// <summary>
		/// Solves data stored as a list.
		/// Special case used when data is stored in the data container of an element type that is not mapped into matrix index
		/// Directive [x] denotes that x is a list of elements in the list named sist
		///
		/// 1.General case: Eg.
		///     element/list[x]/data
		///
		/// 2.Returns a single rows data if x is a single valid index or a list of correct rows (one correct or empty value in the array). Eg.:
		///         element/list[1]/data - returns the data for the second element in the specified list
		///         element/list[0,2...5]/data - returns the data of the first element and the 2 to 5 valid elements in the list
		///
		/// 3.Otherwise returns a list of data based on row (same row and varying data). Eg:
		///         element/list[]/data - returns list of data for all elements in the specified list
		/// </summary>
		/// <param name="root">
		/// Specified root element for path
		/// </param>
		/// <param name="path">
		/// The full path of data from root
		/// </param>
		/// <returns>
		/// Data by path
		/// </returns>
		private static object ResolveCollectionPath(object root, string path)
		{
			// The default is an empty string, not null, so a bracket path that matches nothing
			// still counts as resolved in GetDataRecursively.
			object result = string.Empty;
			// "Channels[0,2]/Name" splits into "Channels", "0,2" and "/Name". With fewer than
			// three pieces there is no closing bracket, and the empty string is returned.
			string[] pathTokens = path.Split(new char[] { '[', ']' });
			if (pathTokens.Length > 2)
			{
				string[] indices = null;
				if (string.IsNullOrEmpty(pathTokens[1]) == false)
				{
					// Indices are compared as strings against the running item position, so "0,2"
					// selects items 0 and 2. Entries are not trimmed, so they must be written
					// without spaces.
					indices = pathTokens[1].Split(new char[] { ',' });
				}

				// itemPath is everything after the first ']' with one leading slash removed, so
				// "/Name" becomes "Name".
				string itemPath = path.Substring(path.IndexOf("]") + 1);
				itemPath = itemPath.StartsWith("/") ? itemPath.Remove(0, 1) : itemPath;

				// The collection is resolved with the normal recursive walk. Anything that is not
				// IEnumerable, or an empty sequence, leaves the empty-string result.
				object collection = GetDataRecursively(root, pathTokens[0]);
				if (collection != null)
				{
					IEnumerable collectionItems = collection as IEnumerable;
					if (collectionItems != null)
					{
						bool returnList = false;
						IEnumerator items = collectionItems.GetEnumerator();
						if (items.MoveNext())
						{
							List<object> values = new List<object>(); // lists the data
							string toolTipText = string.Empty; // description of data if different values
							int previousIndex = 0; // used to break out of loop if same item selected
							// The loop also stops at the first null element, treating it as the
							// end of the collection.
							while (items.Current != null)
							{
								if (indices == null || indices.Contains(previousIndex.ToString()))
								{
									object value = GetDataRecursively(items.Current, itemPath);
									// Null and empty-string values are skipped and do not count
									// toward values. Other values, including 0 and false, are
									// kept.
									if (value != null && ((value is string && string.IsNullOrEmpty(value as string) == false) || (value is string) == false))
									{
										values.Add(value);

										// Build tooltip trying to get name of element: 1=>x, 2=>y...
										string itemValue = values.Count.ToString();
										// Each tooltip entry is labelled with the item's Name, or
										// with the running count when itemPath is already Name.
										// Two items named "A" and "B" give "A: {1} , B: {2} ".
										if (itemPath != "Name")
										{
											object itemValue2 = GetDataRecursively(items.Current, "Name");
											if (string.IsNullOrEmpty((string)itemValue2) == false)
											{
												itemValue = (string)itemValue2;
											}
										}

										if (toolTipText.Length > 0)
										{
											toolTipText += ", ";
										}

										toolTipText = toolTipText + itemValue + ": {" + values.Count + "} ";
									}

									// Only neighbouring values are compared, but any difference in
									// the list shows up between some pair of neighbours.
									// returnList thus ends true exactly when not all collected
									// values are equal.
									if (returnList == false && values.Count > 1)
									{
										if (values[values.Count - 2].Equals(values[values.Count - 1]) == false)
										{
											returnList = true;
										}
									}
								}
								else if (indices.Length == 1 && indices[0] == previousIndex.ToString())
								{
									result = GetDataRecursively(items.Current, itemPath);
									break;
								}

								// With explicit indices the walk stops once as many values as
								// indices have been collected, so "[1]" stops right after item 1.
								// Skipped null or empty values do not count, and the walk then
								// runs on to the end.
								if (!items.MoveNext() || (indices != null && indices.Length == values.Count))
								{
									break;
								}

								previousIndex++;
							}

							if (values.Count > 0)
							{
								if (returnList == false)
								{
									// Values that are all equal collapse to the first one, so the
									// result reads like a single value.
									result = values[0];
								}
								else
								{
									// Differing values are returned as an array with the tooltip
									// text at index 0 and the values from index 1, e.g. [tooltip,
									// 10, 20].
									object[] valuesList = new object[values.Count + 1];
									values.CopyTo(valuesList, 1);
									valuesList[0] = toolTipText;
									result = valuesList;
								}
							}
						}
					}
				}
			}

			return result;
		}

		private static string GetIdFromPath(string path)
		{
			// Finds the definition matching the path and returns its id. With no definition, or an
			// empty id, the input is returned, so callers can always compare the result against
			// known ids.
			DataSourceDefinition definition = DataSourcePool.Default.GetItemFromPath(path);
			if (definition != null && string.IsNullOrEmpty(definition.Id) == false)
			{
				return definition.Id;
			}
			else
			{
				// easier to handle when returning the path itself instead of a null
				return path;
			}
		}

		private static string GetPathFromId(string id)
		{
			// Inverse of GetIdFromPath: a known id gives its ValuePath. Anything else is returned
			// unchanged, so value paths pass through unless one equals a defined id.
			if (DataSourcePool.Default.Definitions.Contains(id))
			{
				return DataSourcePool.Default.Definitions[id].ValuePath;
			}
			else
			{
				// easier to handle when returning the path itself instead of a null
				return id;
			}
		}

		private static string GetFileType(string extension)
		{
			// The match is case-sensitive and includes the dot. Any unlisted extension, including
			// an upper-case one such as ".TIF", is returned as given.
			switch (extension)
			{
				case ".czi":
					return "Carl Zenlelio Image (*.czi)";

				case ".zisraw":
					return "Carl Zenlelio Image (temp) (*.zisraw)";

				case ".zvi":
					return "Zenlelio Image Files (Version 4.x) (*.zvi)";

				case ".jpg":
				case ".jpeg":
					return "JPEG files (*.jpg)";

				case ".png":
					return "Portable Network Graphics (*.png)";

				case ".tif":
				case ".tiff":
					return "Tagged Image Files (*.tif)";

				case ".bmp":
					return "Windows Bitmap (*.bmp)";

				case ".gif":
					return "Graphics Interchange File format (*.gif)";

				case ".lsm":
					return "LSM Files (*.lsm)";

				case ".sdt":
					return "Becker&Hickl SPC Image (*.sdt)";

				default:
					return extension;
			}
		}

		private static string GetScalingInfo(ImageDocument document)
		{
			if (document == null)
			{
				return string.Empty;
			}

			// X and Y scaling are always shown. Z is added only for z-stacks, giving "a x b x c".
			Scaling scaling = document.Metadata.Scaling;
			UnitItem unitItemX = scaling["X"];
			UnitItem unitItemY = scaling["Y"];

			FormattedValue valueX = GetFormattedDistanceUnitItem(unitItemX);
			FormattedValue valueY = GetFormattedDistanceUnitItem(unitItemY);

			string result = valueX + " x " + valueY;
			if (document.Bounds.IsZStack)
			{
				UnitItem unitItemZ = scaling["Z"];
				FormattedValue valueZ = GetFormattedDistanceUnitItem(unitItemZ);
				result = result + " x " + valueZ;
			}

			return result;
		}

		private static object GetScalingX(ImageDocument document)
		{
			if (document == null)
			{
				// Without an ImageDocument, the localized text for one pixel is returned.
				return Localizer.Instance.GetString("DataSourceAccessor_1pixel", "1 pixel");
			}

			Scaling scaling = document.Metadata.Scaling;
			return scaling["X"].FormattedValue;
		}

		private static object GetScalingY(ImageDocument document)
		{
			if (document == null)
			{
				return Localizer.Instance.GetString("DataSourceAccessor_1pixel", "1 pixel");
			}

			Scaling scaling = document.Metadata.Scaling;
			return scaling["Y"].FormattedValue;
		}

		private static string GetChannelInfo(ImageDocument document)
		{
			if (document == null)
			{
				return string.Empty;
			}

			// Only the channel count of the document bounds, formatted with the current culture.
			return document.Bounds.SizeC.ToString(CultureInfo.CurrentCulture);
		}

		private static string GetTimeSeriesInfo(ImageDocument document)
		{
			if (document == null)
			{
				return string.Empty;
			}

			// build time info like this 5 Frames (45.67s)
			string result = string.Empty;
			// A single frame shows "1 Frame". Several frames show the count plus, when it can be
			// found, the span between the first and last frame, e.g. "5 Frames (45.67 s)".
			if (document.Bounds.SizeT > 1)
			{
				string frames = Localizer.Instance.GetString("DataSourceAccessor_Frames", "Frames");
				result = document.Bounds.SizeT.ToString(CultureInfo.CurrentCulture) + " " + frames;

				string timeString = string.Empty;
				if (document.Metadata.Information.Image.Dimensions.HasT
					&& document.Metadata.Information.Image.Dimensions.T.HasValidData)
				{
					// The first choice is timestamps from the T dimension metadata for frame 0 and
					// the last frame. They are not used when either is MinValue or when the last
					// one equals StartTime.
					DateTime acquisitionTime0 = document.Metadata.Information.Image.Dimensions.T.GetDateTime(0);
					DateTime acquisitionTime1 = document.Metadata.Information.Image.Dimensions.T.GetDateTime(document.Bounds.SizeT - 1);
					if (acquisitionTime0 != DateTime.MinValue && acquisitionTime1 != DateTime.MinValue &&
						acquisitionTime1 != document.Metadata.Information.Image.Dimensions.T.StartTime)
					{
						timeString = GetFormattedTime(acquisitionTime0, acquisitionTime1);
					}
				}

				if (string.IsNullOrEmpty(timeString))
				{
					// now calculate acquisition time via subbloc info if available
					SubsetBounds subsetBounds = document.Bounds.Clone();
					subsetBounds.SizeT = 1;
					subsetBounds.StartT = 0;
					DateTime acquisitionTime0 = GetAcquisitionTimeForSubset(document, subsetBounds);
					subsetBounds.StartT = document.Bounds.SizeT - 1;
					DateTime acquisitionTime1 = GetAcquisitionTimeForSubset(document, subsetBounds);

					if (acquisitionTime0 != DateTime.MinValue && acquisitionTime1 != DateTime.MinValue)
					{
						timeString = GetFormattedTime(acquisitionTime0, acquisitionTime1);
					}
				}

				if (string.IsNullOrEmpty(timeString) == false)
				{
					result = result + " (" + timeString + ")";
				}
			}
			else
			{
				string frame = Localizer.Instance.GetString("DataSourceAccessor_Frame", "Frame");
				result = "1 " + frame;
			}

			return result;
		}

		private static DateTime GetAcquisitionTimeForSubset(ImageDocument document, SubsetBounds bounds)
		{
			// Uses the first subblock of the subset, calling BeginImageMetadataAccess before
			// reading Metadata. An empty subset returns MinValue, which callers treat as missing.
			ImageSubBlockCollection subset = document.SubBlocks.GetSubset(bounds);
			if (subset.Count > 0)
			{
				// ugly but effective
				subset[0].BeginImageMetadataAccess();
				return subset[0].Metadata.AcquisitionTime;
			}

			return DateTime.MinValue;
		}

		private static string GetFormattedTime(DateTime dateTime0, DateTime dateTime1)
		{
			// The span is the last time minus the first, so reversed timestamps give a negative
			// span.
			TimeSpan timeSpan = dateTime1 - dateTime0;
			return GetFormattedTime(timeSpan);
		}

		private static string GetFormattedTime(TimeSpan timeSpan)
		{
			TimeSpanUnitItem unitItem = TimeSpanUnitItem.FromTimeSpan(timeSpan);
			// A zero span is always shown in seconds. Otherwise the item's suggested unit is used,
			// with at most two decimals ("0.##").
			string unitString = timeSpan.Ticks == 0 ? "s" : unitItem.SuggestedUnitFormat;
			FormattedValue value = unitItem.GetFormattedValue(unitString, "0.##", CultureInfo.CurrentCulture);
			return value.Text;
		}

		private static string GetZStackInfo(ImageDocument document)
		{
			if (document == null)
			{
				return string.Empty;
			}

			// build z info like this 5 Slices (45.6 um)
			string result = string.Empty;
			// Mirrors GetTimeSeriesInfo for Z. One slice shows "1 Slice", and several show the
			// count plus the distance between the first and last positions, e.g. "5 Slices (45.6
			// µm)".
			if (document.Bounds.SizeZ > 1)
			{
				string slices = Localizer.Instance.GetString("DataSourceAccessor_Slices", "Slices");
				result = document.Bounds.SizeZ.ToString(CultureInfo.CurrentCulture) + " " + slices;

				string zString = string.Empty;
				if (document.Metadata.Information.Image.Dimensions.HasZ
					&& document.Metadata.Information.Image.Dimensions.Z.HasValidData)
				{
					// Positions are read as micrometres. NaN at either end leaves zString empty,
					// so the subblock fallback is tried.
					double zPositionUm0 = document.Metadata.Information.Image.Dimensions.Z.Positions.GetValue(0);
					double zPositionUm1 = document.Metadata.Information.Image.Dimensions.Z.Positions.GetValue(document.Bounds.SizeZ - 1);
					if (double.IsNaN(zPositionUm0) == false && double.IsNaN(zPositionUm1) == false)
					{
						zString = DistanceUnitItem.FromMicrometers(zPositionUm1 - zPositionUm0).Text;
					}
				}

				if (string.IsNullOrEmpty(zString))
				{
					// now calculate z position via subbloc info if available
					SubsetBounds subsetBounds = document.Bounds.Clone();
					subsetBounds.SizeZ = 1;
					subsetBounds.StartZ = 0;
					// The fallback uses the focus position of the first subblock at Z = 0 and at Z
					// = SizeZ - 1. NaN from an empty subset leaves the count without a distance.
					double zPositionUm0 = GetFocusPositionForSubset(document, subsetBounds);
					subsetBounds.StartZ = document.Bounds.SizeZ - 1;
					double zPositionUm1 = GetFocusPositionForSubset(document, subsetBounds);

					if (double.IsNaN(zPositionUm0) == false && double.IsNaN(zPositionUm1) == false)
					{
						zString = DistanceUnitItem.FromMicrometers(zPositionUm1 - zPositionUm0).Text;
					}
				}

				if (string.IsNullOrEmpty(zString) == false)
				{
					result = result + " (" + zString + ")";
				}
			}
			else
			{
				string slice = Localizer.Instance.GetString("DataSourceAccessor_Slice", "Slice");
				result = "1 " + slice;
			}

			return result;
		}

		private static double GetFocusPositionForSubset(ImageDocument document, SubsetBounds bounds)
		{
			ImageSubBlockCollection subset = document.SubBlocks.GetSubset(bounds);
			if (subset.Count > 0)
			{
				// ugly but effective
				subset[0].BeginImageMetadataAccess();
				return subset[0].Metadata.FocusPosition;
			}

			return double.NaN;
		}

		private static int GetTilesCount(ImageDocument document)
		{
			if (document == null)
			{
				return 0;
			}

			int result = 0;

			// With one scene, the M size is the tile count. With several scenes, each scene's
			// subset is measured and summed, since scenes may differ; scenes with 4 and 6 tiles
			// give 10.
			if (document.Bounds.SizeS == 1)
			{
				result = document.Bounds.SizeM;
			}
			else
			{
				// there might be different mosaic sets with different sizes, so enumerate them:
				SubsetBounds subsetBounds = document.Bounds.Clone();
				subsetBounds.SizeS = 1;
				for (int i = 0; i < document.Bounds.SizeS; i++)
				{
					subsetBounds.StartS = document.Bounds.StartS + i;
					ImageSubBlockCollection subSet = document.SubBlocks.GetSubset(subsetBounds);
					SubsetBounds bounds = subSet.GetBounds();
					result += bounds.SizeM;
				}
			}

			return result;
		}

		private static string GetTilesInfo(ImageDocument document)
		{
			if (document == null)
			{
				return string.Empty;
			}

			// build mosaic info like this 5 Tiles (5 Scenes)
			string tiles = Localizer.Instance.GetString("DataSourceAccessor_Tiles", "Tiles");
			string scenes = Localizer.Instance.GetString("DataSourceAccessor_Scenes", "Scenes");

			int tilesCount = GetTilesCount(document);

			// One scene with one tile gives an empty string, and one scene with several tiles
			// gives "n Tiles". Several scenes always give "n Tiles (s Scenes)".
			if (document.Bounds.SizeS == 1)
			{
				if (document.Bounds.SizeM > 1)
				{
					return tilesCount + " " + tiles;
				}
			}
			else
			{
				int scenesCount = document.Bounds.SizeS;
				return tilesCount + " " + tiles + " (" + scenesCount + " " + scenes + ")";
			}

			return string.Empty;
		}

		private static string GetImageSizeInPixels(ImageDocument document)
		{
			if (document == null)
			{
				return string.Empty;
			}

			SubsetBounds documentBounds = document.Bounds;
			// Pixel dimensions only, e.g. "2048 x 1536".
			return documentBounds.SizeX.ToString(CultureInfo.CurrentCulture) + " x " + documentBounds.SizeY.ToString(CultureInfo.CurrentCulture);
		}

		private static string GetScaledImageSize(ImageDocument document)
		{
			if (document == null)
			{
				return string.Empty;
			}

			UnitItem unitItemX = document.Metadata.Scaling["X"];
			UnitItem unitItemY = document.Metadata.Scaling["Y"];

			// Per-pixel scaling is multiplied by the pixel count to get the full extent: 0.5 per
			// pixel times 2048 pixels gives 1024 in the same unit. Unit items of any other type
			// keep the per-pixel value.
			if (unitItemX is DistanceUnitItem)
			{
				unitItemX = new DistanceUnitItem(unitItemX.Value * document.Bounds.SizeX);
			}
			else if (unitItemX is PixelUnitItem)
			{
				unitItemX = new PixelUnitItem(unitItemX.Value * document.Bounds.SizeX);
			}

			if (unitItemY is DistanceUnitItem)
			{
				unitItemY = new DistanceUnitItem(unitItemY.Value * document.Bounds.SizeY);
			}
			else if (unitItemY is PixelUnitItem)
			{
				unitItemY = new PixelUnitItem(unitItemY.Value * document.Bounds.SizeY);
			}

			// Units below µm are lifted to µm for both axes, and both are shown with two decimals.
			string unitStringX = GetSuggestedDistanceUnitWithMicronsAsMinimum(unitItemX);
			string unitStringY = GetSuggestedDistanceUnitWithMicronsAsMinimum(unitItemY);
			FormattedValue valueX = unitItemX.GetFormattedValue(unitStringX, "N2", CultureInfo.CurrentCulture);
			FormattedValue valueY = unitItemY.GetFormattedValue(unitStringY, "N2", CultureInfo.CurrentCulture);
			return valueX + " x " + valueY;
		}

		private static string GetImageBitDepth(ImageDocument document)
		{
			if (document == null)
			{
				return string.Empty;
			}

			PixelType pixelType = document.Metadata.Information.Image.PixelType;
			int componentBitCount = document.Metadata.Information.Image.ComponentBitCount;

			// When channel dimensions exist, channel 0's pixel type and bit count override the
			// image-level values.
			if (document.Metadata.Information.Image.Dimensions.HasChannels == true)
			{
				DimensionChannelMetadata dimension = document.Metadata.Information.Image.Dimensions.Channels[0];
				pixelType = dimension.PixelType;
				componentBitCount = dimension.ComponentBitCount;
			}

			// Bit depth is bits per component times the component count: 8 bits with three
			// components gives "24 Bit", with the word localized.
			int bitDepth = componentBitCount * PixelHelper.GetComponentCount(pixelType);
			return bitDepth.ToString(CultureInfo.CurrentCulture) + " " + Localizer.Instance.GetString("DataSourceAccessor_Bit", "Bit");
		}

		private static string GetStagePositionInfo(ImageAccessor imageAccessor)
		{
			if (imageAccessor != null)
			{
				Point3D position = new Point3D();
				// The position is queried at the centre of the accessor bounds, so StartX 100 and
				// SizeX 200 give x = 200.
				double x = imageAccessor.Bounds.StartX + 0.5 * imageAccessor.Bounds.SizeX;
				double y = imageAccessor.Bounds.StartY + 0.5 * imageAccessor.Bounds.SizeY;
				if (imageAccessor.GetStagePosition(out position, x, y))
				{
					DistanceUnitItem distanceX = DistanceUnitItem.FromMicrometers(position.X);
					DistanceUnitItem distanceY = DistanceUnitItem.FromMicrometers(position.Y);

					string unitStringX = GetSuggestedDistanceUnitWithMicronsAsMinimum(distanceX);
					string unitStringY = GetSuggestedDistanceUnitWithMicronsAsMinimum(distanceY);
					FormattedValue formattedX = distanceX.GetFormattedValue(unitStringX, "N2", CultureInfo.CurrentCulture);
					FormattedValue formattedY = distanceY.GetFormattedValue(unitStringY, "N2", CultureInfo.CurrentCulture);
					return "X: " + formattedX + ", Y: " + formattedY;
				}
			}

			return string.Empty;
		}

		private static string GetRoiOffsetInfo(ImageAccessor imageAccessor)
		{
			double offsetX;
			double offsetY;
			if (imageAccessor != null && imageAccessor.GetRoiOffset(out offsetX, out offsetY))
			{
				DistanceUnitItem distanceX = DistanceUnitItem.FromMicrometers(offsetX);
				DistanceUnitItem distanceY = DistanceUnitItem.FromMicrometers(offsetY);

				string unitStringX = GetSuggestedDistanceUnitWithMicronsAsMinimum(distanceX);
				string unitStringY = GetSuggestedDistanceUnitWithMicronsAsMinimum(distanceY);
				FormattedValue formattedX = distanceX.GetFormattedValue(unitStringX, "N2", CultureInfo.CurrentCulture);
				FormattedValue formattedY = distanceY.GetFormattedValue(unitStringY, "N2", CultureInfo.CurrentCulture);
				return string.Format("X: {0}, Y: {1}", formattedX, formattedY);
			}

			return string.Empty;
		}

		private static bool GetStagePosition(ImageAccessor imageAccessor, out Point point)
		{
			// The point stays (0,0), and false is returned, when there is no accessor or no stage
			// position.
			point = new Point();
			if (imageAccessor != null)
			{
				Point3D position = new Point3D();
				double x = imageAccessor.Bounds.StartX + 0.5 * imageAccessor.Bounds.SizeX;
				double y = imageAccessor.Bounds.StartY + 0.5 * imageAccessor.Bounds.SizeY;
				if (imageAccessor.GetStagePosition(out position, x, y))
				{
					DistanceUnitItem distanceX = DistanceUnitItem.FromMicrometers(position.X);
					DistanceUnitItem distanceY = DistanceUnitItem.FromMicrometers(position.Y);

					// The position is passed through DistanceUnitItem and read back in
					// micrometres, so the point holds plain micrometre values.
					point.X = distanceX.TotalMicrometers;
					point.Y = distanceY.TotalMicrometers;

					return true;
				}
			}

			return false;
		}

		private static bool GetRoiOffset(ImageAccessor imageAccessor, out Vector offsetVector)
		{
			offsetVector = new Vector();
			double offsetX;
			double offsetY;
			if (imageAccessor != null && imageAccessor.GetRoiOffset(out offsetX, out offsetY))
			{
				offsetVector.X = offsetX;
				offsetVector.Y = offsetY;
				return true;
			}

			return false;
		}

		private static bool GetRoiRotation(ImageAccessor imageAccessor, out double rotation)
		{
			// The preset 0 is passed on as the out argument of GetRoiRotation, so once the
			// accessor is called, its output value is what remains.
			rotation = 0;
			if (imageAccessor != null && imageAccessor.GetRoiRotation(out rotation))
			{
				return true;
			}

			return false;
		}

		private static string GetWorkingDistance(ImageAccessor imageAccessor)
		{
			if (imageAccessor != null)
			{
				// WorkingDistance is treated as micrometres. NaN means not available and gives an
				// empty string.
				double value = imageAccessor.WorkingDistance;
				if (double.IsNaN(value) == false)
				{
					DistanceUnitItem distance = DistanceUnitItem.FromMicrometers(value);
					string unitString = GetSuggestedDistanceUnitWithMicronsAsMinimum(distance);
					return distance.GetFormattedValue(unitString, "N2", CultureInfo.CurrentCulture).ToString();
				}
			}

			return string.Empty;
		}

		private static string GetFormattedTime(double seconds)
		{
			// Picks the unit from a value in seconds. Zero gives "0 s". Below 1e-8, including
			// negatives, µs is printed without fixed decimals (5e-9 gives 0.005 µs). Below 1e-5
			// gives two-decimal µs (2e-6 gives 2.00 µs). Below 0.01 gives ms (0.005 gives 5.00
			// ms). Anything else is shown in seconds.
			if (seconds == 0.0)
			{
				return "0 s";
			}

			if (seconds < 0.00000001)
			{
				return string.Format(CultureInfo.CurrentCulture, "{0} µs", seconds * 1000000.0);
			}

			if (seconds < 0.00001)
			{
				return string.Format(CultureInfo.CurrentCulture, "{0:N2} µs", seconds * 1000000.0);
			}

			if (seconds < 0.01)
			{
				return string.Format(CultureInfo.CurrentCulture, "{0:N2} ms", seconds * 1000.0);
			}

			return string.Format(CultureInfo.CurrentCulture, "{0:N2} s", seconds);
		}

		private static ChannelLaserScanInfoMetadata GetLaserScanInfo(ImageDocument document)
		{
			if (document != null && document.Metadata.Information.Image.HasDimensions &&
				document.Metadata.Information.Image.Dimensions.HasChannels)
			{
				// The first channel that carries laser scan info supplies it for the whole image.
				// Later channels are not consulted.
				foreach (DimensionChannelMetadata dim in document.Metadata.Information.Image.Dimensions.Channels)
				{
					if (dim.HasLaserScanInfo == true)
					{
						return dim.LaserScanInfo;
					}
				}
			}

			return null;
		}

		private static string GetAcquisitionDuration(ImageDocument document)
		{
			if (document != null)
			{
				double duration = document.Metadata.Information.Image.AcquisitionDuration;
				if (double.IsNaN(duration) == false)
				{
					// The duration is stored in milliseconds. AdjustTimeSpanFormat picks a format
					// for this span, which is wrapped into "{0:...}" for string.Format.
					TimeSpan ts = TimeSpan.FromMilliseconds(duration);
					string format = "{0:" + ImageAccessor.AdjustTimeSpanFormat(ts, "{0}") + "}";
					return string.Format(CultureInfo.CurrentCulture, format, ts);
				}
			}

			return string.Empty;
		}

		private static string GetLaserScanningMode(ImageDocument document)
		{
			ChannelLaserScanInfoMetadata scanInfo = GetLaserScanInfo(document);
			if (scanInfo != null && scanInfo.HasScanningMode)
			{
				return scanInfo.ScanningMode;
			}

			return string.Empty;
		}

		private static string GetLaserZoomInfo(ImageDocument document)
		{
			ChannelLaserScanInfoMetadata scanInfo = GetLaserScanInfo(document);
			if (scanInfo != null)
			{
				return scanInfo.GetZoomString();
			}

			return string.Empty;
		}

		private static string GetLaserSampleRotation(ImageDocument document)
		{
			ChannelLaserScanInfoMetadata scanInfo = GetLaserScanInfo(document);
			if (scanInfo != null)
			{
				double value = scanInfo.SampleRotation;
				if (double.IsNaN(value) == false)
				{
					// Rounded to two decimals and suffixed with a degree sign, so 12.3456 gives
					// "12.35°". string.Format without a culture uses the current culture.
					value = Math.Round(value, 2);
					return string.Format("{0}°", value);
				}
			}

			return string.Empty;
		}

		private static string GetLaserCropOffset(ImageDocument document)
		{
			ChannelLaserScanInfoMetadata scanInfo = GetLaserScanInfo(document);
			if (scanInfo != null)
			{
				double value = scanInfo.CropOffset;
				if (double.IsNaN(value) == false)
				{
					value = Math.Round(value, 2);
					return value.ToString(CultureInfo.CurrentCulture);
				}
			}

			return string.Empty;
		}

		private static string GetLaserPixelTime(ImageDocument document)
		{
			ChannelLaserScanInfoMetadata scanInfo = GetLaserScanInfo(document);
			if (scanInfo != null)
			{
				double value = scanInfo.PixelTime;
				if (double.IsNaN(value) == false)
				{
					// Pixel, line and frame times are all formatted as seconds by
					// GetFormattedTime(double).
					return GetFormattedTime(value);
				}
			}

			return string.Empty;
		}

		private static string GetLaserLineTime(ImageDocument document)
		{
			ChannelLaserScanInfoMetadata scanInfo = GetLaserScanInfo(document);
			if (scanInfo != null)
			{
				double value = scanInfo.LineTime;
				if (double.IsNaN(value) == false)
				{
					return GetFormattedTime(value);
				}
			}

			return string.Empty;
		}

		private static string GetLaserFrameTime(ImageDocument document)
		{
			ChannelLaserScanInfoMetadata scanInfo = GetLaserScanInfo(document);
			if (scanInfo != null)
			{
				double value = scanInfo.FrameTime;
				if (double.IsNaN(value) == false)
				{
					return GetFormattedTime(value);
				}
			}

			return string.Empty;
		}

		private static string GetLaserAveraging(ImageDocument document)
		{
			ChannelLaserScanInfoMetadata scanInfo = GetLaserScanInfo(document);
			if (scanInfo != null && scanInfo.HasAveraging)
			{
				return scanInfo.Averaging.ToString(CultureInfo.CurrentCulture);
			}

			return string.Empty;
		}

		private static string GetExcitationWavelength(ImageAccessor imageAccessor)
		{
			DimensionChannelMetadata dimension = GetDimensionChannelForImageAccessor(imageAccessor);
			if (dimension != null)
			{
				double wavelength = dimension.ExcitationWavelength;
				// Rounds to the nearest whole number by adding 0.5 and truncating, so 488.6 gives
				// "489".
				if (double.IsNaN(wavelength) == false)
				{
					// we swallow the fraction like a cool kid does
					return ((int)(wavelength + 0.5)).ToString(CultureInfo.CurrentCulture);
				}
			}

			return string.Empty;
		}

		private static string GetEmissionWavelength(ImageAccessor imageAccessor)
		{
			DimensionChannelMetadata dimension = GetDimensionChannelForImageAccessor(imageAccessor);
			if (dimension != null)
			{
				double wavelength = dimension.EmissionWavelength;
				if (double.IsNaN(wavelength) == false)
				{
					// we swallow the fraction like a boss
					return ((int)(wavelength + 0.5)).ToString(CultureInfo.CurrentCulture);
				}
			}

			return string.Empty;
		}

		private static DimensionChannelMetadata GetDimensionChannelForImageAccessor(ImageAccessor imageAccessor)
		{
			if (imageAccessor != null && imageAccessor.Metadata.Information.Image.HasDimensions &&
				imageAccessor.Metadata.Information.Image.Dimensions.HasChannels && imageAccessor.Container != null)
			{
				// The accessor's first channel index selects a display channel setting, whose Id
				// finds the matching channel metadata. An index outside the display channels gives
				// null.
				int index = imageAccessor.Bounds.StartC;
				if (index >= 0 && index < imageAccessor.Container.Metadata.DisplaySetting.Channels.Count)
				{
					ChannelSetting setting = imageAccessor.Container.Metadata.DisplaySetting.Channels[index];
					return imageAccessor.Metadata.Information.Image.Dimensions.Channels.Find(setting.Id);
				}
			}

			return null;
		}

		private static string GetIlluminationWavelength(ImageAccessor imageAccessor)
		{
			DimensionChannelMetadata dimension = GetDimensionChannelForImageAccessor(imageAccessor);
			if (dimension != null)
			{
				// The channel's track, when there is one, takes precedence over the channel's own
				// value. The same track-first order repeats in the formatters below.
				DimensionTrackMetadata track = MetadataUtility.GetContainerTrack(imageAccessor.Metadata.Information.Image.Dimensions, dimension);
				if (track != null)
				{
					return track.GetIlluminationWavelength(imageAccessor.Metadata.Information.Image.Dimensions);
				}
				else
				{
					return dimension.IlluminationWavelength.ToString();
				}
			}

			return string.Empty;
		}

		private static string GetDetectionWavelength(ImageAccessor imageAccessor)
		{
			DimensionChannelMetadata dimension = GetDimensionChannelForImageAccessor(imageAccessor);
			if (dimension != null)
			{
				DimensionTrackMetadata track = MetadataUtility.GetContainerTrack(imageAccessor.Metadata.Information.Image.Dimensions, dimension);
				if (track != null)
				{
					return track.GetDetectionWavelength(imageAccessor.Metadata.Information.Image.Dimensions);
				}
				else
				{
					return dimension.DetectionWavelength.ToString();
				}
			}

			return string.Empty;
		}

		private static string GetReflector(ImageAccessor imageAccessor)
		{
			DimensionChannelMetadata dimension = GetDimensionChannelForImageAccessor(imageAccessor);
			if (dimension != null)
			{
				DimensionTrackMetadata track = MetadataUtility.GetContainerTrack(imageAccessor.Metadata.Information.Image.Dimensions, dimension);
				if (track != null)
				{
					return track.GetReflector(imageAccessor.Metadata.Information.Image.Dimensions);
				}
				else
				{
					return dimension.Reflector;
				}
			}

			return string.Empty;
		}

		private static string GetBeamSplitters(ImageAccessor imageAccessor)
		{
			DimensionChannelMetadata dimension = GetDimensionChannelForImageAccessor(imageAccessor);
			InformationMetadata information = imageAccessor.Metadata.Information;
			// Beam splitter data needs instrument metadata in addition to a channel. Without it,
			// an empty string is returned.
			if (dimension != null && information.HasInstrument == true)
			{
				DimensionTrackMetadata track = MetadataUtility.GetContainerTrack(information.Image.Dimensions, dimension);
				if (track != null)
				{
					return track.GetBeamSplitters(information.Image.Dimensions, information.Instrument);
				}
				else
				{
					return dimension.GetBeamSplitters(information.Instrument);
				}
			}

			return string.Empty;
		}

		private static string GetBeamSplitterEmissionWavelength(ImageAccessor imageAccessor)
		{
			DimensionChannelMetadata dimension = GetDimensionChannelForImageAccessor(imageAccessor);
			InformationMetadata information = imageAccessor.Metadata.Information;
			if (dimension != null && information.HasInstrument == true)
			{
				DimensionTrackMetadata track = MetadataUtility.GetContainerTrack(information.Image.Dimensions, dimension);
				if (track != null)
				{
					return track.GetBeamSplitterEmissionWavelength(information.Image.Dimensions, information.Instrument);
				}
				else
				{
					return dimension.GetBeamSplitterEmissionWavelength(information.Instrument);
				}
			}

			return string.Empty;
		}

		private static string GetBeamSplitterExcitationWavelength(ImageAccessor imageAccessor)
		{
			DimensionChannelMetadata dimension = GetDimensionChannelForImageAccessor(imageAccessor);
			InformationMetadata information = imageAccessor.Metadata.Information;
			if (dimension != null && information.HasInstrument == true)
			{
				DimensionTrackMetadata track = MetadataUtility.GetContainerTrack(information.Image.Dimensions, dimension);
				if (track != null)
				{
					return track.GetBeamSplitterExcitationWavelength(information.Image.Dimensions, information.Instrument);
				}
				else
				{
					return dimension.GetBeamSplitterExcitationWavelength(information.Instrument);
				}
			}

			return string.Empty;
		}

		private static string GetContrastMethod(ImageAccessor imageAccessor)
		{
			DimensionChannelMetadata dimension = GetDimensionChannelForImageAccessor(imageAccessor);
			if (dimension != null)
			{
				DimensionTrackMetadata track = MetadataUtility.GetContainerTrack(imageAccessor.Metadata.Information.Image.Dimensions, dimension);
				if (track != null)
				{
					return track.GetContrastMethod(imageAccessor.Metadata.Information.Image.Dimensions);
				}
				else if (dimension.HasContrastMethod == true)
				{
					return dimension.ContrastMethod;
				}
			}

			return string.Empty;
		}

		private static string GetLightSourceIntensity(ImageAccessor imageAccessor)
		{
			DimensionChannelMetadata dimension = GetDimensionChannelForImageAccessor(imageAccessor);
			if (dimension != null)
			{
				DimensionTrackMetadata track = MetadataUtility.GetContainerTrack(imageAccessor.Metadata.Information.Image.Dimensions, dimension);
				if (track != null)
				{
					return track.GetLightSourceIntensity(imageAccessor.Metadata.Information.Image.Dimensions);
				}
				else
				{
					return dimension.LightSourceIntensity;
				}
			}

			return string.Empty;
		}

		private static string GetFlashDuration(ImageAccessor imageAccessor)
		{
			DimensionChannelMetadata dimension = GetDimensionChannelForImageAccessor(imageAccessor);
			if (dimension != null)
			{
				double value = double.NaN;

				DimensionTrackMetadata track = MetadataUtility.GetContainerTrack(imageAccessor.Metadata.Information.Image.Dimensions, dimension);
				if (track != null)
				{
					value = track.GetFlashDuration(imageAccessor.Metadata.Information.Image.Dimensions);
				}

				// The track value is used first, and the channel value when the track gives NaN.
				if (double.IsNaN(value))
				{
					value = dimension.FlashDuration;
				}

				if (double.IsNaN(value) == false)
				{
					// The value is taken as milliseconds: it is multiplied by 10000 ticks per
					// millisecond and rounded, so 2.5 gives 25000 ticks.
					// GetFormattedTime(TimeSpan) then formats it.
					return GetFormattedTime(TimeSpan.FromTicks((long)(value * 10000.0 + 0.5)));
				}
			}

			return string.Empty;
		}

		private static string GetPinholeSizeInfo(ImageAccessor imageAccessor)
		{
			DimensionChannelMetadata dimension = GetDimensionChannelForImageAccessor(imageAccessor);
			if (dimension != null)
			{
				DimensionTrackMetadata track = MetadataUtility.GetContainerTrack(imageAccessor.Metadata.Information.Image.Dimensions, dimension);
				if (track != null)
				{
					return track.GetPinholeSizeString(imageAccessor.Metadata.Information.Image.Dimensions);
				}
				else
				{
					return dimension.PinholeSizeString;
				}
			}

			return string.Empty;
		}

		private static string GetLaserIntensity(ImageAccessor imageAccessor)
		{
			DimensionChannelMetadata dimension = GetDimensionChannelForImageAccessor(imageAccessor);
			InformationMetadata information = imageAccessor.Metadata.Information;
			if (dimension != null)
			{
				DimensionTrackMetadata track = MetadataUtility.GetContainerTrack(imageAccessor.Metadata.Information.Image.Dimensions, dimension);
				if (track != null)
				{
					return track.GetLaserIntensity(imageAccessor.Metadata.Information.Image.Dimensions, information);
				}
				else
				{
					return dimension.GetLaserIntensity(information);
				}
			}

			return string.Empty;
		}

		private static string GetLaserBlanking(ImageAccessor imageAccessor)
		{
			DimensionChannelMetadata dimension = GetDimensionChannelForImageAccessor(imageAccessor);
			if (dimension != null)
			{
				double value = double.NaN;
				DimensionTrackMetadata track = MetadataUtility.GetContainerTrack(imageAccessor.Metadata.Information.Image.Dimensions, dimension);
				if (track != null)
				{
					value = track.GetLaserBlanking(imageAccessor.Metadata.Information.Image.Dimensions);
				}

				// Laser scan info on the channel, when present, overrides the track value. The
				// result is formatted as seconds.
				if (dimension.HasLaserScanInfo == true)
				{
					value = dimension.LaserScanInfo.LaserBlanking;
				}

				if (double.IsNaN(value) == false)
				{
					return GetFormattedTime(value);
				}
			}

			return string.Empty;
		}

		private static string GetLaserWavelength(ImageAccessor imageAccessor)
		{
			DimensionChannelMetadata dimension = GetDimensionChannelForImageAccessor(imageAccessor);
			InformationMetadata information = imageAccessor.Metadata.Information;
			if (dimension != null)
			{
				DimensionTrackMetadata track = MetadataUtility.GetContainerTrack(imageAccessor.Metadata.Information.Image.Dimensions, dimension);
				if (track != null)
				{
					return track.GetLaserWavelengths(imageAccessor.Metadata.Information.Image.Dimensions, information);
				}
				else
				{
					return dimension.GetLaserWavelengths(information);
				}
			}

			return string.Empty;
		}

		private static ChannelSetting GetChannelSettingForImageAccessor(ImageAccessor imageAccessor)
		{
			// Same index rule as GetDimensionChannelForImageAccessor, but returns the display
			// setting itself without looking up the channel metadata.
			if (imageAccessor.Container != null)
			{
				int index = imageAccessor.Bounds.StartC;
				if (index >= 0 && index < imageAccessor.Container.Metadata.DisplaySetting.Channels.Count)
				{
					return imageAccessor.Container.Metadata.DisplaySetting.Channels[index];
				}
			}

			return null;
		}

		private static string GetChannelName(ImageAccessor imageAccessor)
		{
			ChannelSetting setting = GetChannelSettingForImageAccessor(imageAccessor);
			if (setting != null)
			{
				return setting.Name;
			}

			return string.Empty;
		}

		private static string GetChannelDescription(ImageAccessor imageAccessor)
		{
			ChannelSetting setting = GetChannelSettingForImageAccessor(imageAccessor);
			if (setting != null)
			{
				return setting.Description;
			}
			return string.Empty;
		}

		private static string GetChannelDyeName(ImageAccessor imageAccessor)
		{
			ChannelSetting setting = GetChannelSettingForImageAccessor(imageAccessor);
			if (setting != null)
			{
				return setting.DyeName;
			}
			return string.Empty;
		}

		private static string GetChannelColor(ImageAccessor imageAccessor)
		{
			ChannelSetting setting = GetChannelSettingForImageAccessor(imageAccessor);
			if (setting != null)
			{
				// The color is written with the invariant culture, so the text does not depend on
				// the user's locale.
				return setting.Color.ToString(CultureInfo.InvariantCulture);
			}
			return string.Empty;
		}

		private static string GetDetectorName(ImageAccessor imageAccessor)
		{
			DimensionChannelMetadata dimension = GetDimensionChannelForImageAccessor(imageAccessor);
			return MetadataUtility.GetDetectorName(dimension, imageAccessor.Metadata.Information);
		}

		private static string GetDetectorAdapter(ImageAccessor imageAccessor)
		{
			DimensionChannelMetadata dimension = GetDimensionChannelForImageAccessor(imageAccessor);
			InstrumentDetectorMetadata detector = MetadataUtility.GetDetector(dimension, imageAccessor.Metadata.Information);
			if (detector != null)
			{
				return detector.DetectorAdapter.Manufacturer.Model;
			}
			return string.Empty;
		}

		private static string GetDetectorType(ImageAccessor imageAccessor)
		{
			DimensionChannelMetadata dimension = GetDimensionChannelForImageAccessor(imageAccessor);
			InstrumentDetectorMetadata detector = MetadataUtility.GetDetector(dimension, imageAccessor.Metadata.Information);
			if (detector != null)
			{
				return detector.Type;
			}
			return string.Empty;
		}

		private static string GetDetectorEMGain(ImageAccessor imageAccessor)
		{
			DimensionChannelMetadata dimension = GetDimensionChannelForImageAccessor(imageAccessor);
			// EM gain is read only from detector settings. NaN gives an empty string.
			if (dimension != null && dimension.HasDetectorSettings == true)
			{
				double value = dimension.DetectorSettings.EMGain;
				if (double.IsNaN(value) == false)
				{
					return value.ToString(CultureInfo.CurrentCulture);
				}
			}

			return string.Empty;
		}

		private static string GetDetectorExposureTime(ImageAccessor imageAccessor)
		{
			DimensionChannelMetadata dimension = GetDimensionChannelForImageAccessor(imageAccessor);
			if (dimension != null)
			{
				// The exposure time arrives as a '-' separated string and is formatted by
				// GetFormattedExposureTimeString.
				return DataSourceAccessor.GetFormattedExposureTimeString(dimension.ExposureTimeString);
			}

			return string.Empty;
		}

		private static string GetDetectorBinningMode(ImageAccessor imageAccessor)
		{
			DimensionChannelMetadata dimension = GetDimensionChannelForImageAccessor(imageAccessor);
			if (dimension != null && dimension.HasDetectorSettings == true)
			{
				return dimension.DetectorSettings.BinningString;
			}

			return string.Empty;
		}

		private static string GetDetectorGain(ImageAccessor imageAccessor)
		{
			DimensionChannelMetadata dimension = GetDimensionChannelForImageAccessor(imageAccessor);
			if (dimension != null && dimension.HasDetectorSettings == true)
			{
				double value = dimension.DetectorSettings.Gain;
				// A NaN gain in the channel's detector settings falls back to the gain on the
				// instrument detector. The detector settings must still exist for either value to
				// be read.
				if (double.IsNaN(value))
				{
					InstrumentDetectorMetadata detector = MetadataUtility.GetDetector(dimension, imageAccessor.Metadata.Information);
					if (detector != null)
					{
						value = detector.Gain;
					}
				}

				if (double.IsNaN(value) == false)
				{
					return value.ToString(CultureInfo.CurrentCulture);
				}
			}

			return string.Empty;
		}

		private static string GetDetectorDigitalGain(ImageAccessor imageAccessor)
		{
			DimensionChannelMetadata dimension = GetDimensionChannelForImageAccessor(imageAccessor);
			if (dimension != null && dimension.HasDetectorSettings == true)
			{
				double value = dimension.DetectorSettings.DigitalGain;
				if (double.IsNaN(value) == false)
				{
					return value.ToString(CultureInfo.CurrentCulture);
				}
			}

			return string.Empty;
		}

		private static string GetDetectorOffset(ImageAccessor imageAccessor)
		{
			DimensionChannelMetadata dimension = GetDimensionChannelForImageAccessor(imageAccessor);
			if (dimension != null && dimension.HasDetectorSettings == true)
			{
				double value = dimension.DetectorSettings.Offset;
				if (double.IsNaN(value))
				{
					InstrumentDetectorMetadata detector = MetadataUtility.GetDetector(dimension, imageAccessor.Metadata.Information);
					if (detector != null)
					{
						value = detector.Offset;
					}
				}

				if (double.IsNaN(value) == false)
				{
					return value.ToString(CultureInfo.CurrentCulture);
				}
			}

			return string.Empty;
		}

		private static string GetDepthOfFocus(ImageAccessor imageAccessor)
		{
			DimensionChannelMetadata dimension = GetDimensionChannelForImageAccessor(imageAccessor);
			if (dimension != null)
			{
				double depthOfFocus = DepthOfFocusUtility.GetValue(dimension, imageAccessor.Metadata.Information);
				// A zero depth of focus is treated like a missing one and gives an empty string.
				if (double.IsNaN(depthOfFocus) == false && DoubleUtility.IsZero(depthOfFocus) == false)
				{
					DistanceUnitItem distance = DistanceUnitItem.FromMicrometers(depthOfFocus);
					string unitString = GetSuggestedDistanceUnitWithMicronsAsMinimum(distance);
					FormattedValue formattedValue = distance.GetFormattedValue(unitString, "N2", CultureInfo.CurrentCulture);
					return formattedValue.ToString();
				}
			}

			return string.Empty;
		}

		private static string GetSectionThickness(ImageAccessor imageAccessor)
		{
			DimensionChannelMetadata dimension = GetDimensionChannelForImageAccessor(imageAccessor);
			if (dimension != null)
			{
				double sectionThickness = dimension.SectionThickness;
				if (double.IsNaN(sectionThickness) == false)
				{
					DistanceUnitItem distance = DistanceUnitItem.FromMicrometers(sectionThickness);
					string unitString = GetSuggestedDistanceUnitWithMicronsAsMinimum(distance);
					FormattedValue formattedValue = distance.GetFormattedValue(unitString, "N2", CultureInfo.CurrentCulture);
					return formattedValue.ToString();
				}
			}

			return string.Empty;
		}

		private static string GetMicroscope(ImageAccessor imageAccessor)
		{
			if (imageAccessor != null)
			{
				InstrumentMicroscopeMetadata microscope = MetadataUtility.GetMicroscope(imageAccessor.Metadata.Information);
				if (microscope != null)
				{
					// The name is preferred, then the manufacturer model, then the system text.
					string name = string.IsNullOrEmpty(microscope.Name) ? microscope.Manufacturer.Model : microscope.Name;
					if (string.IsNullOrEmpty(name))
					{
						return microscope.System;
					}
					else
					{
						return name;
					}
				}
				else
				{
					// BEGIN OF BLATANT HACK! Search for SEM-Microscope-type
					AppliancesSEMMetadata semData = GetSEMData(imageAccessor.Container as ImageDocument);
					if (semData != null && semData.HasParameters && semData.Parameters.HasSystem)
					{
						return semData.Parameters.System.Name;
					}

					// END OF BLATANT HACK!
				}
			}

			return string.Empty;
		}

		private static string GetObjective(ImageMetadataStore metadata)
		{
			InstrumentObjectiveMetadata objective = MetadataUtility.GetObjective(metadata.Information);
			if (objective != null)
			{
				// The name is used first, and the manufacturer model when the name is empty.
				// GetOptovar below follows the same rule.
				if (string.IsNullOrEmpty(objective.Name))
				{
					return objective.Manufacturer.Model;
				}
				else
				{
					return objective.Name;
				}
			}

			return string.Empty;
		}

		private static string GetObjectiveMagnification(ImageMetadataStore metadata)
		{
			InstrumentObjectiveMetadata objective = MetadataUtility.GetObjective(metadata.Information);
			if (objective != null && objective.HasNominalMagnification == true)
			{
				return objective.NominalMagnification.ToString(CultureInfo.CurrentCulture);
			}

			return string.Empty;
		}

		private static string GetOptovar(ImageMetadataStore metadata)
		{
			InstrumentTubeLensMetadata tubeLens = MetadataUtility.GetOptovar(metadata.Information);
			if (tubeLens != null)
			{
				if (string.IsNullOrEmpty(tubeLens.Name))
				{
					return tubeLens.Manufacturer.Model;
				}
				else
				{
					return tubeLens.Name;
				}
			}

			return string.Empty;
		}

		private static string GetMicroscopeZoom(ImageMetadataStore metadata)
		{
			if (metadata.Information != null && metadata.Information.Image.HasMicroscopeSettings == true &&
				metadata.Information.Image.MicroscopeSettings.HasZoomSettings == true)
			{
				double magnification = metadata.Information.Image.MicroscopeSettings.ZoomSettings.Magnification;
				if (double.IsNaN(magnification) == false)
				{
					// Rounded to one decimal, so 2.46 gives "2.5".
					magnification = Math.Round(magnification, 1);
					return magnification.ToString(CultureInfo.CurrentCulture);
				}
			}

			return string.Empty;
		}

		private static string GetEyepieceTotalMagnification(ImageMetadataStore metadata)
		{
			if (metadata.Information != null && metadata.Information.Image.HasMicroscopeSettings == true &&
				metadata.Information.Image.MicroscopeSettings.HasEyepieceSettings == true)
			{
				double magnification = metadata.Information.Image.MicroscopeSettings.EyepieceSettings.TotalMagnification;
				if (double.IsNaN(magnification) == false)
				{
					magnification = Math.Round(magnification, 1);
					return magnification.ToString(CultureInfo.CurrentCulture);
				}
			}

			return string.Empty;
		}

		private static string GetDetectors(ImageDocument document)
		{
			if (document == null)
			{
				return string.Empty;
			}

			List<string> dataCollector = new List<string>();

			// get detectors from image dimensions metadata
			if (document.Metadata.Information.HasInstrument && document.Metadata.Information.Image.HasDimensions
				&& document.Metadata.Information.Image.Dimensions.HasChannels)
			{
				DimensionChannelMetadataCollection dimChannels = document.Metadata.Information.Image.Dimensions.Channels;
				foreach (DimensionChannelMetadata currentDimChannel in dimChannels)
				{
					// Channels without a detector name are left out, so list positions need not
					// match channel indices.
					string data = MetadataUtility.GetDetectorName(currentDimChannel, document.Metadata.Information);

					if (string.IsNullOrEmpty(data) == false)
					{
						dataCollector.Add(data);
					}
				}
			}
			return ConvertStringListFromUnequalDataForMultiChannelImage(dataCollector);
		}

		private static string GetReflectors(ImageDocument document)
		{
			if (document == null)
			{
				return string.Empty;
			}
			List<string> dataCollector = new List<string>();

			DimensionsMetadata dims = document.Metadata.Information.Image.Dimensions;

			// Track metadata is preferred over per-channel metadata. Each entry is added even when
			// empty, so positions line up with the tracks or channels.
			if (dims.HasTracks)
			{
				// we have the tracks thing of the ZEN2009 SP1 metadata revision, use that
				DimensionTrackMetadataCollection tracks = dims.Tracks;
				foreach (DimensionTrackMetadata track in tracks)
				{
					dataCollector.Add(track.GetReflector(dims));
				}
			}
			else if (dims.HasChannels)
			{
				// fall back to old style metadata
				DimensionChannelMetadataCollection channels = dims.Channels;
				foreach (DimensionChannelMetadata channel in channels)
				{
					dataCollector.Add(channel.Reflector);
				}
			}

			return ConvertStringListFromUnequalDataForMultiChannelImage(dataCollector);
		}

		private static AppliancesShuttleAndFindMetadata GetShuttleAndFindData(ImageDocument document)
		{
			if (document == null)
			{
				return null;
			}

			// Appliance data is looked up by the key "ShuttleAndFind:1" and used only when it
			// carries ShuttleAndFind data.
			Appliance saf = document.Metadata.Appliances.Find("ShuttleAndFind:1");
			if (saf != null && saf.HasData && saf.Data.HasShuttleAndFindData)
			{
				return saf.Data.ShuttleAndFindData;
			}

			return null;
		}

		private static string GetShuttleAndFindCalibrationMarker(int index, ImageDocument document)
		{
			AppliancesShuttleAndFindMetadata saf = GetShuttleAndFindData(document);
			if (saf != null && saf.HasCalibration && saf.Calibration.HasMarkers)
			{
				CalibrationMarkerMetadataCollection markers = saf.Calibration.Markers;
				if (index < markers.Count)
				{
					return markers[index].ToString();
				}
			}

			return string.Empty;
		}

		private static string GetShuttleAndFindCalibrationMarkers(ImageDocument document)
		{
			AppliancesShuttleAndFindMetadata saf = GetShuttleAndFindData(document);
			if (saf != null && saf.HasCalibration && saf.Calibration.HasMarkers)
			{
				return saf.Calibration.Markers.ToString();
			}

			return string.Empty;
		}

		private static object ResolveSEMId(string id, ImageDocument document)
		{
			AppliancesSEMMetadata data = GetSEMData(document);
			if (data != null)
			{
				string path = GetPathFromId(id);
				// The id's value path is expected to start with "SEM/". Those four characters are
				// cut off and the rest is walked on the SEM metadata, so "SEM/A/B" resolves "A/B".
				string remaining = path.Substring("SEM/".Length);
				return GetDataRecursively(data, remaining);
			}

			return string.Empty;
		}

		private static AppliancesSEMMetadata GetSEMData(ImageDocument document)
		{
			if (document == null)
			{
				return null;
			}

			Appliance sem = document.Metadata.Appliances.Find("SEM:1");
			if (sem != null && sem.HasData && sem.Data.HasSEMData)
			{
				return sem.Data.SEMData;
			}

			return null;
		}

		private static string GetProcessingAuditTrail(ImageDocument document)
		{
			if (document != null && document.Metadata.HasCustomAttributes && document.Metadata.CustomAttributes.Contains("AuditTrail"))
			{
				// The audit trail is whatever the custom attribute's ToString returns.
				object auditTrail = document.Metadata.CustomAttributes["AuditTrail"];
				if (auditTrail != null)
				{
					return auditTrail.ToString();
				}
			}

			return string.Empty;
		}

		private static string ConvertStringListFromUnequalDataForMultiChannelImage(List<string> stringList)
		{
			string data = string.Empty;
			// Collapses per-channel strings into one '|'-separated string. If all are equal, the
			// result is the single value: ["X","X"] gives "X". Otherwise the list is walked from
			// the end, dropping trailing empty entries and keeping earlier ones as empty slots.
			// ["A","B"] gives "A|B", ["A",""] gives "A" and ["","A"] gives "|A".
			if (stringList.Count > 0)
			{
				bool markAllEqual = true;
				for (int i = 1; i <= stringList.Count - 1; i++)
				{
					if (stringList[0].Equals(stringList[i]) == false)
					{
						markAllEqual = false;
						break;
					}
				}

				bool parseStarted = false;
				if (markAllEqual == false)
				{
					for (int i = stringList.Count - 1; i >= 0; i--)
					{
						if (string.IsNullOrEmpty(stringList[i]) == false)
						{
							// and put it into list for the image info panel at buttom right
							data = stringList[i] + "|" + data;
							parseStarted = true;
						}
						else
						{
							if (string.IsNullOrEmpty(stringList[i]))
							{
								if (parseStarted == true)
								{
									data = stringList[i] + "|" + data;
								}
							}
						}
					}
				}
				else
				{
					// Equal values also get a trailing separator, so the trim below handles both
					// branches the same way. An all-empty list ends as an empty string.
					data = stringList[0] + "|";
				}
				//remove last conditional separator "|", will be handled in UnitItem.cs for the multi binding images
				if (string.IsNullOrEmpty(data) == false && data.Length > 0)
				{
					// Removes the single trailing '|' that every appended entry leaves behind.
					data = data.Substring(0, data.Length - 1);
				}

				return data;
			}

			// An empty list gives an empty string.
			return data;
		}

		#endregion private methods
	}
}
