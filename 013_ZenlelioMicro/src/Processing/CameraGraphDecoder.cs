/*
 * Decodes a raw camera frame by copying the input buffer row by row into the output image, then
 * configuring the named filters of the parameters' processing graph and running that graph on the
 * output. Each optional filter is switched off first and turned back on only when its parameter
 * flag and its data are present, such as an RGB pixel type for the color profile or reference
 * segments from the decoder context. The graph must contain an event sink: decoding starts the
 * graph, queues one processing item, waits on the sink's finished event, then stops the graph.
 * Without a graph, the base decoder's plain copy is used.
 */
using System;
using System.Threading;
using Zenlelio.Micro.Acquisition.Processing;
using Zenlelio.Micro.Cameras.Primitives;
using Zenlelio.Micro.Diagnostics;
using CyriTix;
using CyriTix.Codecs;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.RawImageDecoders;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Win32;

namespace Zenlelio.Micro.Processing
{
	/// <summary>Simple raw image decoder with processing filter graph.</summary>
	[RawImageDataDecoder(DecoderId)]
	public class BasicCameraGraphDecoder : BasicRawImageDecoder
	{
		/// <summary>Identifier used in image data header.</summary>
		public const ZisRawCompression DecoderId = ZisRawCompression.BasicCamerFilterGraphProcessing;

		private static ILog2 log = Log4NetWrapper.GetLogger(typeof(BasicCameraGraphDecoder));

		/// <summary>Create decoder parameters.</summary>
		public override IDecoderParameters CreateDecoderParameters()
		{
			return new BasicCameraGraphDecoderParameters();
		}

		/// <summary>Decode raw image.</summary>
		public unsafe override void DecodeImage(CameraImageStream output, CameraImageStream input)
		{
			// Parameters of any other type count as missing, so the method logs and returns with
			// the output left untouched.
			BasicCameraGraphDecoderParameters dp = input.DecoderParameters as BasicCameraGraphDecoderParameters;
			if (dp == null)
			{
				log.Error("DecodeImage - input decoder parameters are not defined");
				return;
			}
			if (dp.FilterGraph == null)
			{
				// no filter graph - standard copy
				base.DecodeImage(output, input);
				return;
			}
			// filter graph
			EventFilterSink eventSink = dp.FilterGraph.TryGetFilter<EventFilterSink>("EventSink");
			// The sink is looked up before any work because its finished event is the only way
			// this method learns that processing is done.
			if (eventSink == null)
			{
				log.Error("DecodeImage - EventSinkFilter is not available");
				return;
			}
			SegmentedBinaryData segmentMap = null;
			// The decoder context carries the segmented side data: dark, gain, offset and shading
			// reference images. With no context, the segment map stays null and the reference
			// filters stay inactive.
			if (input.DecoderContext != null)
			{
				segmentMap = new SegmentedBinaryData(input.DecoderContext);
			}
			try
			{
				// format output image according to decoder parameters
				int width = dp.Width;
				int height = dp.Height;
				PixelType pixelType = dp.PixelType;
				// Initialize runs under the image orientation. Afterwards DataOrientation is
				// switched to the camera orientation, and the orientation filter is later given
				// the image orientation.
				output.DataOrientation = dp.Geometry.ImageOrientation;
				output.Initialize(width, height, pixelType);
				if (log.IsDebugEnabled) log.DebugFormat("DecodeImage - output image {0}x{1} {2}",
					output.Width, output.Height, output.PixelType.ToString());
				// provide orientation to second stage
				output.DataOrientation = dp.Geometry.CameraOrientation;
				if (log.IsDebugEnabled) log.DebugFormat("DecodeImage - input data {0}x{1}",
					output.Width, output.Height);
				output.PixelType = pixelType; // pixel type correction
				// copy image data to output (from data buffer to access-driven pixel layout)
				int bytesPerLine = output.Width * PixelHelper.GetBytesPerPixel(pixelType);
				output.ValidBits = dp.ValidBits;
				// Both images stay in access mode for the raw pointer copy, and the finally
				// releases them in reverse order even if the copy throws.
				input.Image2d.BeginAccess();
				output.Image2d.BeginAccess();
				try
				{
					byte* src = (byte*)input.Image2d.GetDataBuffer();
					byte** dst = (byte**)output.Image2d.GetDataLines();
					// Copies one row at a time because destination rows come from a per-row
					// pointer table, while the packed source pointer simply advances by
					// bytesPerLine.
					for (int i = 0; i < output.Height; i++)
					{
						NativeMethods.memcpy((IntPtr)dst[i], (IntPtr)src, bytesPerLine);
						src += bytesPerLine;
					}
				}
				finally
				{
					output.Image2d.EndAccess();
					input.Image2d.EndAccess();
				}
				if (log.IsDebugEnabled) log.Debug("DecodeImage - Image data copied");
				// color filter configuration
				RawColorProcessingFilter colorFilter = dp.FilterGraph.TryGetFilter<RawColorProcessingFilter>("ColorFilter");
				if (colorFilter != null)
				{
					// Each filter is deactivated first, so settings from an earlier frame on the
					// same graph do not carry over when this frame's flag or data is missing.
					colorFilter.IsActive = false;
					if (dp.ColorProfileEnabled)
					{
						// The color profile is applied only to RGB pixel types; for any other type
						// the filter stays off.
						if (dp.PixelType == PixelType.Bgr24
	|| dp.PixelType == PixelType.Bgr48)
						{
							colorFilter.InputProfile = dp.ColorProfile;
							colorFilter.IsActive = true;
						}
					}
				}
				// black reference filter configuration
				RawBlackReferenceFilter blackFilter = dp.FilterGraph.TryGetFilter<RawBlackReferenceFilter>("BlackFilter");
				if (blackFilter != null)
				{
					blackFilter.IsActive = false;
					// Black reference correction needs both the enabled flag and segment data from
					// the decoder context.
					if (dp.BlackReferenceEnabled && segmentMap != null)
					{
						CameraBlackReference blackRef = new CameraBlackReference();
						blackRef.State = dp.BlackReferenceState;
						// Test segment map to allow the black reference to be applied or not
						SegmentedBinaryData.SegmentEntry? darkCurrentSegmentMaybe = segmentMap.FindSegment((int)ZisDataSegmentType.BlackReferenceDarkImage);
						SegmentedBinaryData.SegmentEntry? gainSegmentMaybe = segmentMap.FindSegment((int)ZisDataSegmentType.BlackReferenceGainImage);
						SegmentedBinaryData.SegmentEntry? offsetSegmentMaybe = segmentMap.FindSegment((int)ZisDataSegmentType.BlackReferenceOffsetImage);
						// Dark and gain segments are both required, while the offset segment is
						// optional.
						if (darkCurrentSegmentMaybe != null && gainSegmentMaybe != null)
						{
							// Get segment pointers and check data for compatibility
							SegmentedBinaryData.SegmentEntry darkCurrentSegment = darkCurrentSegmentMaybe.Value;
							IntPtr darkCurrentData = darkCurrentSegment.SegmentPtr;
							SegmentedBinaryData.SegmentEntry gainSegment = gainSegmentMaybe.Value;
							IntPtr gainData = gainSegment.SegmentPtr;
							// 0 means the segments are usable and -1 means a size mismatch. Any
							// mismatch skips the copy and leaves the filter inactive.
							int blackReferenceValidState = 0;
							if (gainSegment.SegmentSize != darkCurrentSegment.SegmentSize)
							{
								log.ErrorFormat("DecodeImage - incompatible dark segment size {0}!={1}",
									gainSegment.SegmentSize, darkCurrentSegment.SegmentSize);
								blackReferenceValidState = -1;
							}
							IntPtr offsetData = IntPtr.Zero;
							if (offsetSegmentMaybe != null)
							{
								SegmentedBinaryData.SegmentEntry offsetSegment = offsetSegmentMaybe.Value;
								offsetData = offsetSegment.SegmentPtr;
								if (offsetSegment.SegmentSize != darkCurrentSegment.SegmentSize)
								{
									log.ErrorFormat("DecodeImage - incompatible gain segment size {0}!={1}",
										offsetSegment.SegmentSize, darkCurrentSegment.SegmentSize);
									blackReferenceValidState = -1;
								}
							}
							// UseLinearGainReference comes from the restored state. When it asks
							// for linear gain but no offset segment exists, linear gain is
							// switched off in the parameters, so UseLinearGain below receives
							// false.
							if (blackRef.UseLinearGainReference && offsetSegmentMaybe == null)
							{
								log.Error("DecodeImage - UseLinearGain true without gain data segment");
								dp.LinearGainEnabled = false;
							}
							if (!blackRef.UseLinearGainReference && offsetSegmentMaybe != null)
							{
								log.Error("DecodeImage - UseLinearGain false with gain data segment");
							}
							// The filter is activated only if CopyCorrectionData succeeds with the
							// dark segment size and the output pixel type.
							if (blackReferenceValidState == 0)
							{
								// Copy black reference data
								if (blackRef.CopyCorrectionData(darkCurrentData, gainData, offsetData,
									darkCurrentSegment.SegmentSize, output.PixelType))
								{
									blackFilter.ExposureTime = dp.ExposureTime;
									blackFilter.UseLinearGain(dp.LinearGain, dp.LinearGainEnabled);
									blackFilter.Geometry = dp.Geometry;
									blackFilter.BlackReference = blackRef;
									blackFilter.IsActive = true;
								}
							}
						}
					}
				}
				// shading filter configuration
				RawShadingReferenceFilter shadingFilter = dp.FilterGraph.TryGetFilter<RawShadingReferenceFilter>("ShadingFilter");
				if (shadingFilter != null)
				{
					shadingFilter.IsActive = false;
					// Shading needs the enabled flag, a ShadingReference object in the parameters and
					// a ShadingReferenceImage segment; without any of them the filter stays off.
					if (dp.ShadingReferenceEnabled && segmentMap != null)
					{
						CameraShadingReference shading = dp.ShadingReference;
						if (shading != null)
						{
							SegmentedBinaryData.SegmentEntry? shadingDataSegmentMaybe = segmentMap.FindSegment((int)ZisDataSegmentType.ShadingReferenceImage);
							if (shadingDataSegmentMaybe != null)
							{
								// Get segment entry
								SegmentedBinaryData.SegmentEntry shadingDataSegment = shadingDataSegmentMaybe.Value;
								// Copy shading data
								if (shading.CopyCorrectionData(shadingDataSegment.SegmentPtr, shadingDataSegment.SegmentSize,
									output.PixelType))
								{
									shadingFilter.Geometry = dp.Geometry;
									shadingFilter.ShadingReference = shading;
									shadingFilter.IsActive = true;
								}
							}
						}
					}
				}
			}
			finally
			{
				// Releases the segment map even when output formatting or the black or shading
				// reference setup throws, and only after the shading data has been copied.
				if (segmentMap != null)
				{
					segmentMap.Dispose();
				}
			}
			// noise filter configuration
			RawNoiseFilter noiseFilter = dp.FilterGraph.TryGetFilter<RawNoiseFilter>("NoiseFilter");
			if (noiseFilter != null)
			{
				noiseFilter.IsActive = false;
				if (dp.NoiseFilterEnabled)
				{
					noiseFilter.Threshold = dp.NoiseThreshold;
					noiseFilter.IsActive = true;
				}
			}
			// lut filter configuration
			RawLookupTableFilter lutFilter = dp.FilterGraph.TryGetFilter<RawLookupTableFilter>("VisualizationFilter");
			if (lutFilter != null)
			{
				lutFilter.IsActive = false;
				if (dp.LutEnabled)
				{
					// A new table is reset before the stored state is applied.
					CameraLookUpTable lut = new CameraLookUpTable();
					lut.Reset();
					lut.State = dp.LutState;
					lutFilter.RawLookupTable = lut;
					lutFilter.IsActive = true;
				}
			}
			// sharpen filter configuration
			RawUnsharpMaskFilter sharpFilter = dp.FilterGraph.TryGetFilter<RawUnsharpMaskFilter>("SharpenFilter");
			if (sharpFilter != null)
			{
				sharpFilter.IsActive = false;
				if (dp.UnsharpMaskEnabled)
				{
					sharpFilter.UnsharpMask.State = dp.UnsharpMaskState;
					sharpFilter.IsActive = true;
				}
			}
			// orientation filter configuration
			RawOrientationFilter orientationFilter = dp.FilterGraph.TryGetFilter<RawOrientationFilter>("OrientationFilter");
			if (orientationFilter != null)
			{
				orientationFilter.ImageOrientation = dp.Geometry.ImageOrientation;
				// Unlike the other filters, orientation is enabled whenever the filter exists,
				// with no parameter flag.
				orientationFilter.IsActive = true; // ensure orientation always active
			}
			// trigger raw decoding
			output.ClearHistory();
			ManualResetEvent waitEvent = eventSink.FinishedEvent;
			// The event is reset before the graph starts, so a Set left over from an earlier
			// decode cannot release the wait at once.
			waitEvent.Reset();
			dp.FilterGraph.PrepareStart();
			dp.FilterGraph.Start();
			// add processing item
			CameraProcessingItem opi = new CameraProcessingItem(output);
			// Exactly one item is queued; the sink sets the finished event when that item reaches
			// it.
			dp.FilterGraph.AddProcessingItem(opi);
			StopwatchTracer watch = new StopwatchTracer();
			// Blocks with no timeout until the sink sees the item; only then is the graph stopped.
			// The logged time runs from queuing to this point.
			waitEvent.WaitOne();
			dp.FilterGraph.PrepareStop();
			dp.FilterGraph.Stop(false);
			log.InfoFormat("DecodeImage - processing graph active for {0} ms",
				watch.ElapsedMilliseconds);
		}
	}

	/// <summary>Camera image decoder parameters.</summary>
	/// <remarks>Stores base members for emitted camera images.</remarks>
	public class BasicCameraGraphDecoderParameters : BasicRawImageDecoderParameters
	{
		private static ILog2 log = Log4NetWrapper.GetLogger(typeof(BasicCameraGraphDecoderParameters));

		/// <summary>Create decoder parameters.</summary>
		public BasicCameraGraphDecoderParameters()
			: base(BasicCameraGraphDecoder.DecoderId, "BasicCameraGraphDecoder")
		{
		}

		/// <summary>Image capture data processing filter graph.</summary>
		public ProcessingGraph FilterGraph { get; set; }

		/// <summary>Load image capture properties from xml storage.</summary>
		public override void LoadFromXml(IXStorage storage)
		{
			// A graph is built only when a FilterGraph element exists; otherwise FilterGraph keeps
			// its current value, and DecodeImage falls back to a plain copy when that value is
			// null.
			base.LoadFromXml(storage);
			IXStorage graphData = storage.GetElement("FilterGraph");
			if (graphData != null)
			{
				FilterGraph = new ProcessingGraph();
				FilterGraph.LoadFromXml(graphData);
				// Rejects a loaded graph without an EventSink filter, since DecodeImage cannot
				// wait for completion without it.
				EventFilterSink sink = FilterGraph.TryGetFilter<EventFilterSink>("EventSink");
				if (sink == null)
				{
					throw new Exception("event sink");
				}
			}
		}

		/// <summary>Save image capture properties to xml storage.</summary>
		public override void SaveToXml(IXStorage storage)
		{
			base.SaveToXml(storage);
			// A graph is written only when set, so a null graph is saved as a missing element.
			if (FilterGraph != null)
			{
				IXStorage graphData = storage.AddElement("FilterGraph");
				FilterGraph.SaveToXml(graphData);
			}
		}
	}
}
