/*
 * Decodes raw CydaVia images and can then run them through a configurable processing graph before
 * returning. The parameter class adds a serialized FilterGraph to the raw decoder parameters and
 * requires an EventSink filter when one is loaded. The base DecodeImage copies geometry from the
 * parameters to the output, calls the camera-specific ConvertRawImage on unmanaged buffers, sets
 * up each named filter from the parameters, starts the graph, feeds in the output image, blocks
 * until the sink signals completion and stops the graph. The camera classes only supply a decoder
 * id, a type string and a forwarding ConvertRawImage. Filter settings and the finished event live
 * on the graph held by the parameters, so each decode overwrites the settings of the one before.
 */
using System;
using System.Threading;
using Zenlelio.Micro.Acquisition.Processing;
using Zenlelio.Micro.Cameras.Primitives;
using Zenlelio.Micro.Diagnostics;
using CyriTix;
using CyriTix.Codecs;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.RawImageDecoders;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
	/// <summary>
	/// Extends the decoder parameter class with a processing graph parameter
	/// </summary>
	public class CydaViaGraphDecoderParameters : CydaViaRawImageDecoderParameters
	{
		/// <summary>
		/// The compression id and type string are passed to the base parameters unchanged.
		/// </summary>
		public CydaViaGraphDecoderParameters( ZisRawCompression id, string type )
			: base( id, type )
		{

		}

		/// <summary>
		/// The filter graph which is used to process the image
		/// </summary>
		public ProcessingGraph FilterGraph { get; set; }

		/// <summary>
		/// A graph is created only when a FilterGraph element is present; otherwise the property
		/// keeps its current value, and a null graph makes DecodeImage fall back to plain raw
		/// decoding.
		/// </summary>
		public override void LoadFromXml( Zenlelio.Micro.IXStorage storage )
		{
			base.LoadFromXml( storage );

			IXStorage graphStorage = storage.GetElement( "FilterGraph" );

			if( graphStorage != null )
			{
				FilterGraph = new ProcessingGraph();
				FilterGraph.LoadFromXml( graphStorage );

				// Loading fails when the graph has no EventSink filter under that name, because
				// DecodeImage waits on that filter's event.
				EventFilterSink eventSinkFilter = FilterGraph.TryGetFilter<EventFilterSink>( "EventSink" );
				if( eventSinkFilter == null )
				{
					throw new Exception( "event sink" );
				}
			}
		}

		public override void SaveToXml( Zenlelio.Micro.IXStorage storage )
		{
			base.SaveToXml( storage );

			// The FilterGraph element is written only when a graph is set, which matches the
			// optional read in LoadFromXml.
			if( FilterGraph != null )
			{
				IXStorage content = storage.AddElement( "FilterGraph" );
				FilterGraph.SaveToXml( content );
			}
		}

		/// <summary>
		/// Logger of this class.
		/// </summary>
		static ILog2 log = Zenlelio.Micro.Diagnostics.Log4NetWrapper.GetLogger( typeof( CydaViaGraphDecoderParameters ) );
	}

	/// <summary>
	/// Base class for CydaViaGraphDecoders
	/// </summary>
	public abstract class CydaViaGraphDecoderBase : CydaViaRawImageDecoderBase
	{
		/// <summary>
		/// Creates an CydaViaGraphDecoderParameters instance
		/// </summary>
		/// <returns>An initialized CydaViaGraphDecoderParameters instance</returns>
		public override IDecoderParameters CreateDecoderParameters()
		{
			// The parameters carry the id and type string from the camera-specific overrides, so
			// each subclass creates its own parameter identity.
			return new CydaViaGraphDecoderParameters( GetDecoderId(), GetDecoderType() );
		}

		/// <summary>
		/// Adds camera setting handling to the base class.
		/// </summary>
		/// <param name="output">The output image data</param>
		/// <param name="input">The input image data</param>
		public override void DecodeImage( CameraImageStream output, CameraImageStream input )
		{
			CydaViaGraphDecoderParameters decoderParams = input.DecoderParameters as CydaViaGraphDecoderParameters;
			// Parameters of any other type make the call return with the output untouched.
			if( ( decoderParams == null ) )
			{
				return;
			}

			if( decoderParams.FilterGraph == null )
			{
				// Without a graph, only the base raw decode runs.
				base.DecodeImage( output, input );
				return;
			}

			EventFilterSink eventSinkFilter = decoderParams.FilterGraph.TryGetFilter<EventFilterSink>( "EventSink" );
			if( eventSinkFilter == null )
			{
				// A missing sink filter is logged and the output is left undecoded instead of
				// waiting on an event that would never be set.
				log.Error( "DecodeImage - EventSinkFilter is not available" );
				return;
			}

			output.DataOrientation = decoderParams.ImageOrientation;
			output.Width = decoderParams.Width;
			output.Height = decoderParams.Height;
			output.DataOrientation = decoderParams.CameraOrientation;
			output.ValidBits = decoderParams.ValidBits;
			ImageDataSize = decoderParams.ImageDataSize;
			output.PixelType = decoderParams.PixelType;
			// The output size is Stride times Height, for example 4128 bytes × 2048 rows =
			// 8,454,144 bytes. ImageDataSize and OutputImageSize are read by the NG decoder's
			// ConvertRawImage.
			OutputImageSize = output.Stride * output.Height;

            // funky but save memory - just get function pointer, context, and handle
            // Microsoft binder wants to have the marshling at pinvoke level - not at interface level
			using( CameraImageData data = output.DataHandle )
			{
				using( var dataIn = input.DataHandle )
				{
					// The decoder context bytes are cached in UserState, so later decodes with the
					// same context skip GetBytes.
					byte[] context = input.DecoderContext.UserState as byte[];
					if( context == null )
					{
						context = input.DecoderContext.GetBytes();
						input.DecoderContext.UserState = context;
					}
					unsafe
					{
						// The fixed statement pins the array, so the native decoder gets a pointer
						// that stays valid for the whole call.
						fixed( byte* ctx = context )
						{
                            int retVal = ConvertRawImage( ( IntPtr )ctx, data.ImageData, dataIn.ImageData );
                            // A nonzero result throws before any filter or the graph is touched.
                            if( retVal != 0 )
                            {
                                throw new Exception( string.Format( "DecodeImage ERROR - ConvertRawImage returned {0}", retVal ) );
                            }
						}
					}
				}
			}

			// configure all filters for the new picture
			RawColorProcessingFilter colorFilter = decoderParams.FilterGraph.TryGetFilter<RawColorProcessingFilter>( "ColorFilter" );
			if( colorFilter != null )
			{
				// Each filter is switched off first and switched on only if its parameter flag is
				// set, so settings from the previous image do not carry over.
				colorFilter.IsActive = false;
				if( decoderParams.ColorProfileEnabled )
				{
					colorFilter.InputProfile = decoderParams.ColorProfile;
					colorFilter.IsActive = true;
				}
			}

			RawBlackReferenceFilter blackFilter = decoderParams.FilterGraph.TryGetFilter<RawBlackReferenceFilter>( "BlackFilter" );
			if( blackFilter != null )
			{
				// The black and shading reference filters are always switched off on this path.
				blackFilter.IsActive = false;
			}

			RawShadingReferenceFilter shadingFilter = decoderParams.FilterGraph.TryGetFilter<RawShadingReferenceFilter>( "ShadingFilter" );
			if( shadingFilter != null )
			{
				shadingFilter.IsActive = false;
			}

			RawNoiseFilter noiseFilter = decoderParams.FilterGraph.TryGetFilter<RawNoiseFilter>( "NoiseFilter" );
			if( noiseFilter != null )
			{
				noiseFilter.IsActive = false;
				if( decoderParams.NoiseFilterEnabled )
				{
					noiseFilter.Threshold = decoderParams.NoiseThreshold;
					noiseFilter.IsActive = true;
				}
			}

			RawLookupTableFilter lutFilter = decoderParams.FilterGraph.TryGetFilter<RawLookupTableFilter>( "VisualizationFilter" );
			if( lutFilter != null )
			{
				lutFilter.IsActive = false;
				if( decoderParams.LutEnabled )
				{
					// A new lookup table is built for each image and reset before the stored state
					// is applied.
					CameraLookUpTable lut = new CameraLookUpTable();
					lut.Reset();
					lut.State = decoderParams.LutState;
					lutFilter.RawLookupTable = lut;
					lutFilter.IsActive = true;
				}
			}

			RawUnsharpMaskFilter unsharpMaskFilter = decoderParams.FilterGraph.TryGetFilter<RawUnsharpMaskFilter>( "SharpenFilter" );
			if( unsharpMaskFilter != null )
			{
				unsharpMaskFilter.IsActive = false;
				if( decoderParams.UnsharpMaskEnabled )
				{
					// The state is applied to the filter's existing unsharp mask object rather
					// than to a new one.
					unsharpMaskFilter.UnsharpMask.State = decoderParams.UnsharpMaskState;
					unsharpMaskFilter.IsActive = true;
				}
			}

			RawOrientationFilter orientationFilter = decoderParams.FilterGraph.TryGetFilter<RawOrientationFilter>( "OrientationFilter" );
			if( orientationFilter != null )
			{
				// The orientation filter is always active when present; only its orientation
				// changes between images.
				orientationFilter.ImageOrientation = decoderParams.ImageOrientation;
				orientationFilter.IsActive = true;
			}

			// clear the image history for the new procedure
			output.ClearHistory();

			// brutal hack: we have to wait for the processing !
			ManualResetEvent waitEvent = eventSinkFilter.FinishedEvent;
			// The event is reset before the graph starts, so a signal left over from an earlier
			// run cannot end the wait below too early.
			waitEvent.Reset();

			decoderParams.FilterGraph.PrepareStart();
			decoderParams.FilterGraph.Start();

			// add image to graph
			CameraProcessingItem item = new CameraProcessingItem( output );
			// The decoded output image is wrapped and fed in as the only item for this run.
			decoderParams.FilterGraph.AddProcessingItem( item );

			StopwatchTracer tracer = new StopwatchTracer();

			// The wait has no timeout, so the call returns only after the sink sets the event.
			waitEvent.WaitOne();


			decoderParams.FilterGraph.PrepareStop();
			decoderParams.FilterGraph.Stop( false );

			// The logged time covers only the wait and the stop, because the stopwatch starts
			// after the item is added.
			log.InfoFormat( "DecodeImage - processing graph active for {0} ms", tracer.ElapsedMilliseconds );
		}


		/// <summary>
		/// initial color profile to be used
		/// </summary>
		private ColorManagement colorManagement = new ColorManagement();

		/// <summary>
		/// Constructor.
		/// </summary>
		public CydaViaGraphDecoderBase()
		{
			// obviously this object will be thread safe, so we can use a multi threaded icc processing
			colorManagement.UseParallelProcessing = true;
		}

		/// <summary>
		/// Logger of this class.
		/// </summary>
		static ILog2 log = Zenlelio.Micro.Diagnostics.Log4NetWrapper.GetLogger( typeof( CydaViaGraphDecoderBase ) );
	}

	/// <summary>
	/// CydaViaHRGraphDecoder class
	/// </summary>
	[RawImageDataDecoder( DecoderId )]
	public class CydaViaHRGraphDecoder : CydaViaGraphDecoderBase
	{
		#region Fields

		#region Constants

		/// <summary>
		/// Decoder ID
		/// </summary>
		public const ZisRawCompression DecoderId = ZisRawCompression.InplaceInterpolationResCam;

		#endregion Constants

		/// <inheritdoc/>
		private RawImageDecoders.CydaViaHRRawImageDecoder rawDecoder = new RawImageDecoders.CydaViaHRRawImageDecoder();

		#endregion Fields

		#region Methods

		/// <inheritdoc/>
		public override ZisRawCompression GetDecoderId()
		{
			return DecoderId;
		}

		/// <inheritdoc/>
		public override string GetDecoderType()
		{
			// This string and GetDecoderId are what CreateDecoderParameters stores in new
			// parameters.
			return "CydaViaHRGraph";
		}

		/// <inheritdoc/>
		public override int ConvertRawImage( IntPtr context, IntPtr outputData, IntPtr inputData )
		{
			// The raw conversion is forwarded unchanged to the HR-specific raw decoder.
			return rawDecoder.ConvertRawImage( context, outputData, inputData );
		}

		#endregion Methods
	}

	/// <summary>
	/// CydaViaHSGraphDecoder class
	/// </summary>
	[RawImageDataDecoder( DecoderId )]
	public class CydaViaHSGraphDecoder : CydaViaGraphDecoderBase
	{
		#region Fields

		#region Constants

		/// <summary>
		/// Decoder ID
		/// </summary>
		public const ZisRawCompression DecoderId = ZisRawCompression.InplaceInterpolationCydaViaHsm;

		#endregion Constants

		/// <inheritdoc/>
		private RawImageDecoders.CydaViaHSRawImageDecoder rawDecoder = new RawImageDecoders.CydaViaHSRawImageDecoder();

		#endregion Fields

		#region Methods

		/// <inheritdoc/>
		public override ZisRawCompression GetDecoderId()
		{
			return DecoderId;
		}

		/// <inheritdoc/>
		public override string GetDecoderType()
		{
			return "CydaViaHSGraph";
		}

		/// <inheritdoc/>
		public override int ConvertRawImage( IntPtr context, IntPtr outputData, IntPtr inputData )
		{
			// The raw conversion is forwarded unchanged to the HS-specific raw decoder.
			return rawDecoder.ConvertRawImage( context, outputData, inputData );
		}

		#endregion Methods
	}

	/// <summary>
	/// CydaViaMR3GraphDecoder class
	/// </summary>
	[RawImageDataDecoder( DecoderId )]
	public class CydaViaMR3GraphDecoder : CydaViaGraphDecoderBase
	{
		#region Fields

		#region Constants

		/// <summary>
		/// Decoder ID
		/// </summary>
		public const ZisRawCompression DecoderId = ZisRawCompression.InplaceInterpolationOperamaMr3;

		#endregion Constants

		/// <inheritdoc/>
		private RawImageDecoders.CydaViaMR3RawImageDecoder rawDecoder = new RawImageDecoders.CydaViaMR3RawImageDecoder();

		#endregion Fields

		#region Methods

		/// <inheritdoc/>
		public override ZisRawCompression GetDecoderId()
		{
			return DecoderId;
		}

		/// <inheritdoc/>
		public override string GetDecoderType()
		{
			return "CydaViaMR3Graph";
		}

		/// <inheritdoc/>
		public override int ConvertRawImage( IntPtr context, IntPtr outputData, IntPtr inputData )
		{
			// The raw conversion is forwarded unchanged to the MR3-specific raw decoder.
			return rawDecoder.ConvertRawImage( context, outputData, inputData );
		}

		#endregion Methods
	}

	/// <summary>
	/// CydaViaNGGraphDecoder class
	/// </summary>
	[RawImageDataDecoder( DecoderId )]
	public class CydaViaNGGraphDecoder : CydaViaGraphDecoderBase
	{
		#region Fields

		#region Constants

		/// <summary>
		/// Decoder ID
		/// </summary>
		public const ZisRawCompression DecoderId = ZisRawCompression.InplaceInterpolationCydaViaNg;

		#endregion Constants

		/// <inheritdoc/>
		private RawImageDecoders.CydaViaNGRawImageDecoder rawDecoder = new RawImageDecoders.CydaViaNGRawImageDecoder();

		#endregion Fields

		#region Methods

		/// <inheritdoc/>
		public override ZisRawCompression GetDecoderId()
		{
			return DecoderId;
		}

		/// <inheritdoc/>
		public override string GetDecoderType()
		{
			return "CydaViaNGGraph";
		}

		/// <inheritdoc/>
		public override int ConvertRawImage( IntPtr context, IntPtr outputData, IntPtr inputData )
		{
			// The NG decoder needs both sizes, which DecodeImage sets just before it calls
			// ConvertRawImage.
			rawDecoder.ImageDataSize = ImageDataSize;
			rawDecoder.OutputImageSize = OutputImageSize;
			return rawDecoder.ConvertRawImage( context, outputData, inputData );
		}

		#endregion Methods
	}

}
