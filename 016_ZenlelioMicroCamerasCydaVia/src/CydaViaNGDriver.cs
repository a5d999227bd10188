/*
 * Drives one camera through a native library, loading the 32-bit or 64-bit build to match the
 * process, and maps the base class's generic camera parameters onto it. Almost every low-level
 * wrapper picks the binding by process bitness and returns the native status code, which callers
 * pass to CheckResult. Live frames arrive through a native callback that copies each frame into
 * one of two locked buffers; GetLiveImageCore takes the newer buffer, processes it if needed and
 * copies the pixels into the caller's stream. Frame rectangles are shifted between zero-based
 * caller coordinates and native coordinates whose origin is the per-binning maximum frame, which
 * InitBinningsFrameSize must collect first. GPO and readout mode calls are cached so unchanged
 * values are not resent, and ResetPrivateStatusVariables clears those caches after a reconnect.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;

using Zenlelio.Micro.Cameras.CydaVia;
using Zenlelio.Micro.Cameras.Primitives;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Win32;

using CyriTix.Codecs;

namespace Zenlelio.Micro.Cameras.CydaVia
{
	//Handles the hw part of the CydaVia

	internal class CydaViaNGDriver : CydaViaDriver
	{
		/// <summary>
		/// Indices of the two general purpose outputs this class drives. Index 1 serves
		/// trigger-ready control and the fast-acquisition frame signal, and index 0 serves shutter
		/// control. Both must stay below 4, the length of the GPO cache arrays.
		/// </summary>
		private const int TriggerReadyIndex = 1;
		private const int ShutterIndex = 0;

		/// <summary>
		/// Last shutter request, kept between calls. ShutterControl stores Active and Invert, and
		/// the shutter delay wrapper stores OpenDelay and ExposureTime. Each of the two methods
		/// reads the values the other one stored.
		/// </summary>
		private struct ShutterConfig
		{
			public bool Active;
			public bool Invert;
			public int OpenDelay;
			public int ExposureTime;

			public ShutterConfig(bool isActive, bool isInverted, int openDel, int exp)
			{
				Active = isActive;
				Invert = isInverted;
				OpenDelay = openDel;
				ExposureTime = exp;
			}
		}

		/// <summary>
		/// GPOshutterOpenDelay and GPOshutterPulseWidth hold the output delay and pulse width
		/// computed for a negative open delay, and are zeroed for a non-negative one.
		/// ShutterControl reads the pulse width to choose the output source. GPOShutterDelay only
		/// records the last requested open delay.
		/// </summary>
		int GPOShutterDelay;
		int GPOshutterPulseWidth;
		int GPOshutterOpenDelay;
		/// <summary>
		/// Copy of the last value passed to the hardware trigger enable wrapper. When it is true,
		/// the single acquisition starts a watcher thread for the duration of the blocking native
		/// call.
		/// </summary>
		bool HWTriggerEnabled;

		/// <summary>
		/// Keys of the parameters this driver adds to the collection. Values are looked up by these
		/// strings, so Initialize, SetCameraValues and SetLEDIntensity must use the same keys.
		/// </summary>
		private const string LiveInterruptionParameterKey = "LiveInterruption";
		private const string FrameTimeParameterKey = "FrameTime";
		private const string ReadoutTimeParameterKey = "ReadoutTime";
		private const string ReadoutModeParameterKey = "ReadoutMode";
		private const string AntiGlowParameterKey = "AntiGlow";
		private const string CurrentPowerStateParameterKey = "PowerStateCurrent";
		private const string TileAdjustmentParameterKey = "TileAdjustment";
		private const string CompressionParameterKey = "Compression";
		private const string LEDIntensityParameterKey = "LEDIntensity";
		private const string TriggerLEDIntensityParameterKey = "LEDIntensityTrigger";

		/// <summary>
		/// Set by the bits-per-pixel wrapper to true for any depth above 16 bits. Together with
		/// currentBinning it selects the color or mono maximum frame for coordinate offsets.
		/// </summary>
		protected bool isRGB;
		/// <summary>
		/// Last binning passed to the binning wrapper, recorded before the native call whatever its
		/// result. The frame size wrappers and the multi-camera frame rate limit read it.
		/// </summary>
		private int currentBinning = 1;
		/// <summary>
		/// Per-output caches for four GPOs. A Set flag says whether its output has been sent since
		/// the last reset, and the two setters skip the native call while the flag is set and the
		/// stored values match the request.
		/// </summary>
		private bool[] gpoSettingsSet = new bool[4];
		private bool[] gpoSourceSet = new bool[4];
		private int[] gpoSources = new int[4];

		private int[] gpoSettingsDelay = new int[4];
		private bool[] gpoSettingsInvert = new bool[4];
		private int[] gpoSettingsPulseWidth = new int[4];
		/// <summary>
		/// Last readout mode passed to the readout mode wrapper. The value -1 matches no mode, so
		/// the first call after construction or reset always reaches the native library.
		/// </summary>
		private int cydaViaReadoutMode = -1;
		/// <summary>
		/// Starts inactive with zero delay and exposure. A shutter delay requested before
		/// activation is therefore only recorded.
		/// </summary>
		private ShutterConfig shutterConfig = new ShutterConfig(false, false, 0, 0);

		/// <summary>
		/// Zero-based position of this camera among cameras of the same model. Initialize appends "
		/// #" plus index + 1 to the display name when the index is above 0, so index 1 shows "#2".
		/// </summary>
		private int cameraModelIndex;
		private bool isModel506;
		private bool is64Bit = Environment.Is64BitProcess;

		/// <summary>
		/// Delegate handed to the native bus-reset registration. Holding it in a field keeps it
		/// from being garbage-collected while the native library may still call it.
		/// </summary>
		private readonly DllCydaVia.BusresetProc busresetCallback;
		public int CameraModelIndex
		{
			get { return cameraModelIndex; }
			set { cameraModelIndex = value; }
		}
		/// <summary>
		/// Points into whichever buffer GetLiveImageCore last read a header from, just past that
		/// header. It is only meaningful until that buffer is written again.
		/// </summary>
		private IntPtr liveImagePtr;

		/// <summary>
		/// Unmanaged buffers of the camera's maximum image data size, allocated in the constructor.
		/// imageAllocated receives single and fast acquisitions with their header, and
		/// imageAllocated2 receives processed live images.
		/// </summary>
		private IntPtr imageAllocated;
		private IntPtr imageAllocated2;
		/// <summary>
		/// Two live buffers that the native callback fills alternately under locksLiveImage, each
		/// paired with the byte count of the frame last copied into it.
		/// </summary>
		private IntPtr[] imageAllocatedLive;
		private int[] imageAllocatedLiveByteSize;
		/// <summary>
		/// Live frame callback, kept in a field for the same reason as busresetCallback: it must
		/// stay reachable while registered with the native library.
		/// </summary>
		private DllCydaVia.ContinuousCallbackProc liveAcquisitionCallback;

		/// <summary>
		/// Image number from the header of the frame last copied into each live buffer.
		/// GetLiveImageCore waits until one of them exceeds getLiveImageindex, the number of the
		/// frame it last delivered.
		/// </summary>
		private int[] liveImageindex = new int[2];
		//lock for the imageallocatedlive
		private object[] locksLiveImage;
		private int getLiveImageindex;
		private DllCydaVia.IMAGE_HEADER currentLiveImageHeader = new DllCydaVia.IMAGE_HEADER();

		/// <summary>
		/// Ring of three recent ValidateFrame results sharing slot numbers. lastValidatedFrames
		/// holds the requested frame, lastValidFrames the frame the camera returned, and
		/// lastValidBinnings the binning. validIndex names the slot to overwrite next and wraps
		/// from 2 back to 0.
		/// </summary>
		private Rect[] lastValidFrames = new Rect[3];
		private int[] lastValidBinnings = new int[3];
		private Rect[] lastValidatedFrames = new Rect[3];
		private int validIndex;

		//Dictionaries to put the maximum frames (API max frames)
		//Key are the binnings
		private Dictionary<int, NativeMethods.RECT> maxFramesBW = new Dictionary<int, NativeMethods.RECT>();
		/// <summary>
		/// Filled once by InitBinningsFrameSize. For a binning absent from a table, GetAPIMaxFrame
		/// returns an all-zero rectangle, which makes the coordinate offset zero.
		/// </summary>
		private Dictionary<int, NativeMethods.RECT> maxFramesColor = new Dictionary<int, NativeMethods.RECT>();

		/// <summary>
		/// Readout mode the driver believes is active. It is read from the camera in Initialize,
		/// set to 0 on reconnect, and compared with the single, dual and quad port modes during
		/// automatic port selection.
		/// </summary>
		private int currentReadoutMode;
		/// <summary>
		/// Whether the camera supports dual or quad port readout, queried in Initialize. When both
		/// are false, no readout port parameter is created and automatic switching never changes
		/// the mode.
		/// </summary>
		private bool hasDualPort;
		private bool hasQuadPort;

		/// <summary>
		/// Stays false until InitBinningsFrameSize has run. Until then the frame size wrappers
		/// apply no origin offset.
		/// </summary>
		private bool maxFramesInitialised;

		/// <summary>
		/// Maximum image data size reported by the camera. All four unmanaged image buffers are
		/// allocated with this size.
		/// </summary>
		private int maxImageDataSize;

		/// <summary>
		/// Image processing context returned by the IP info call when live starts. It is passed to
		/// every IP function call in GetLiveImageCore.
		/// </summary>
		private IntPtr liveContextData = IntPtr.Zero;

		/// <summary>
		/// Wall-clock start time and first hardware timestamp of a sequence. GetImageInfo measures
		/// later timestamps from the first one and adds the difference to startDateTime.
		/// </summary>
		private DateTime startDateTime;
		private UInt32 firstTimeStampValue;
		private bool firstTimeStamp = true;
		/// <summary>
		/// Live exposure last sent to the camera, in microseconds after rounding. GetLiveImageCore
		/// compares it with the exposure in each image header.
		/// </summary>
		private double liveExposureTime;

		/// <summary>
		/// Integer value of the color matrix optimization mode currently set on the camera.
		/// GetLiveImageCore uses it to choose between reading the live buffer directly and running
		/// image processing.
		/// </summary>
		private int liveOptimization = 2;
		/// <summary>
		/// Base live frame rate for multi-camera setups. GetMaxLiveDualCamFrameRate scales it and
		/// caps the result at 20.
		/// </summary>
		private int maxLiveDualCamFrameRate = 8;

		private static ILog2 log = Log4NetWrapper.GetLogger(typeof(CydaViaNGDriver));
		/// <summary>
		/// Live frame interval in whole milliseconds last sent through SetFrameTime.
		/// SetCameraValues compares new requests with it to skip small changes.
		/// </summary>
		private int currentFrameInterval;
		/// <summary>
		/// Set by the single acquisition once the native call returns, and polled by the
		/// StopAcquisition watcher thread.
		/// </summary>
		private bool acquisitionEnded;

		#region Imports Kernel32

		/// <summary>
		/// Returns a module handle that is nonzero on success. The handle is only tested for zero
		/// here and never stored.
		/// </summary>
		[DllImport("kernel32")]
		static extern IntPtr LoadLibrary(string fileName);

		#endregion

		/// <summary>
		/// All setup here (bus-reset registration, buffer allocation, parameter set setup) happens
		/// only when the library for the process bitness loads. StartUp runs either way. If loading
		/// fails, the buffer pointers stay zero and the callbacks other than bus reset are left
		/// unset.
		/// </summary>
		public CydaViaNGDriver(int id, CameraManager api)
			: base(id, api)
		{
			busresetCallback = new DllCydaVia.BusresetProc(OnBusreset);
			string libraryName = is64Bit ? "axcam64.dll" : "axcam32.dll";
			if (LoadLibrary(libraryName) != IntPtr.Zero)
			{
				if (is64Bit)
				{
					DllCydaViaNG_64.McamSetBusresetCallback(busresetCallback, IntPtr.Zero);
				}
				else
				{
					DllCydaViaNG_32.McamSetBusresetCallback(busresetCallback, IntPtr.Zero);
				}

				// A color camera is switched to its RGB pixel format before the maximum image data
				// size is read, which sizes all four buffers.
				int bitsPerPixel = GetCameraBitsPerPixel();
				if (CamInfo.ColorMode == DllCydaVia.ColorMode.RGB)
				{
					SetBitsPerPixel(true, bitsPerPixel);
				}

				CydaVia_GetMaxImageDataSize(CameraId, ref maxImageDataSize);
				// Four buffers of equal size: one for single and fast acquisitions, one for
				// processed live images, and two for alternating live frames.
				imageAllocated = Marshal.AllocHGlobal(maxImageDataSize);
				imageAllocated2 = Marshal.AllocHGlobal(maxImageDataSize);
				imageAllocatedLive = new IntPtr[2];
				imageAllocatedLive[0] = Marshal.AllocHGlobal(maxImageDataSize);
				imageAllocatedLive[1] = Marshal.AllocHGlobal(maxImageDataSize);
				imageAllocatedLiveByteSize = new int[2];
				liveAcquisitionCallback = new DllCydaVia.ContinuousCallbackProc(LiveContinuousCallback);

				// Starts with parameter set 0 active and selected and a count of 1, which the
				// count wrapper sends as 0. SetExposureTimes raises the count later for exposure
				// sequences.
				CydaVia_SetActiveParameterSet(CameraId, 0);
				CydaVia_SetParameterSetCount(CameraId, 1);
				CydaVia_SetSelectedParameterSet(CameraId, 0);
			}
			StartUp();
		}

		/// <summary>
		/// Forgets the GPO caches, the readout mode cache, the frame interval and the trigger flag
		/// after a reconnect, so that the next calls resend every value. Only the Set flags are
		/// cleared; the cached values stay in place but cannot match until each output is sent
		/// again.
		/// </summary>
		private void ResetPrivateStatusVariables()
		{
			for (int i = 0; i < gpoSettingsSet.Length;i++ )
			{
				gpoSettingsSet[i] = false;
				gpoSourceSet[i] = false;
			}
			currentReadoutMode = 0;
			currentFrameInterval = 0;
			HWTriggerEnabled = false;
			cydaViaReadoutMode = -1;
		}

		#region low level driver functions


		/// <summary>
		/// Reports 0 cameras when the library for this bitness cannot be loaded, instead of calling
		/// into it. Like every wrapper in this region, it returns the native result without
		/// checking it and leaves error handling to the caller.
		/// </summary>
		protected internal override int CydaVia_GetNumberofCameras()
		{
			if (LoadLibrary((is64Bit ? "axcam64.dll" : "axcam32.dll")) != IntPtr.Zero)
			{
				if (!is64Bit)
				{
					return DllCydaViaNG_32.McamGetNumberofCameras();
				}
				else
				{
					return DllCydaViaNG_64.McamGetNumberofCameras();
				}
			}
			else
				return 0;
		}

		/// <summary>
		/// Also used on reconnect to reopen the camera by its index, before the fixed modes are
		/// applied again.
		/// </summary>
		protected internal override int CydaVia_InitCamera(int cameraIndex)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammInit(cameraIndex);
			}
			else
			{
				return DllCydaViaNG_64.McammInit(cameraIndex);
			}
		}

		protected internal override int CydaVia_Info(int cameraIndex, ref DllCydaVia.SMCAMINFO camInfo)
		{
			int result = is64Bit ? DllCydaViaNG_64.McammInfo(cameraIndex, ref camInfo) : DllCydaViaNG_32.McammInfo(cameraIndex, ref camInfo);

			return result;
		}

		protected internal override int CydaVia_CloseCamera(int cameraIndex)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammClose(cameraIndex);
			}
			else
			{
				return DllCydaViaNG_64.McammClose(cameraIndex);
			}
		}

		protected internal override int CydaVia_SetErrorMessages(bool enable)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McamSetErrorMessages(enable);
			}
			else
			{
				return DllCydaViaNG_64.McamSetErrorMessages(enable);
			}
		}

		protected internal override int CydaVia_GetExposureRange(int cameraIndex, ref int min, ref int max, ref int inc)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammGetExposureRange(cameraIndex, ref min, ref max, ref inc);
			}
			else
			{
				return DllCydaViaNG_64.McammGetExposureRange(cameraIndex, ref min, ref max, ref inc);
			}
		}

		protected internal override int CydaVia_SetExposure(int cameraIndex, int microseconds)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammSetExposure(cameraIndex, microseconds);
			}
			else
			{
				return DllCydaViaNG_64.McammSetExposure(cameraIndex, microseconds);
			}
		}

		protected internal override int CydaVia_GetCurrentExposure(int cameraIndex, ref int microseconds)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammGetCurrentExposure(cameraIndex, ref microseconds);
			}
			else
			{
				return DllCydaViaNG_64.McammGetCurrentExposure(cameraIndex, ref microseconds);
			}
		}

		protected internal override int CydaVia_GetNumberOfResolutions(int cameraIndex)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammGetNumberOfResolutions(cameraIndex);
			}
			else
			{
				return DllCydaViaNG_64.McammGetNumberOfResolutions(cameraIndex);
			}
		}

		protected internal override int CydaVia_GetResolutionValues(int cameraIndex, int index, ref int width, ref int height, ref int mode)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammGetResolutionValues(cameraIndex, index, ref width, ref height, ref mode);
			}
			else
			{
				return DllCydaViaNG_64.McammGetResolutionValues(cameraIndex, index, ref width, ref height, ref mode);
			}
		}

		protected internal override int CydaVia_SetResolution(int cameraIndex, int resolution)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammSetResolution(cameraIndex, resolution);
			}
			else
			{
				return DllCydaViaNG_64.McammSetResolution(cameraIndex, resolution);
			}
		}

		protected internal override int CydaVia_GetCurrentResolution(int cameraIndex)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammGetCurrentResolution(cameraIndex);
			}
			else
			{
				return DllCydaViaNG_64.McammGetCurrentResolution(cameraIndex);
			}
		}

		/// <summary>
		/// Fills is506 from the camera. Both the model suffix and the display name are built from
		/// this flag.
		/// </summary>
		protected internal int CydaVia_IsCydaVia506(int cameraIndex, ref bool is506)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.MCammIsCydaVia506(cameraIndex, ref is506);
			}
			else
			{
				return DllCydaViaNG_64.MCammIsCydaVia506(cameraIndex, ref is506);
			}
		}

		protected internal override int CydaVia_HasBinning(int cameraIndex, int wishedBinning, ref bool hasBinning)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammHasBinning(cameraIndex, wishedBinning, ref hasBinning);
			}
			else
			{
				return DllCydaViaNG_64.McammHasBinning(cameraIndex, wishedBinning, ref hasBinning);
			}
		}

		/// <summary>
		/// Records the binning before the native call, so currentBinning changes even if the camera
		/// rejects the value.
		/// </summary>
		protected internal override int CydaVia_SetBinning(int cameraIndex, int binning)
		{
			currentBinning = binning;
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammSetBinning(cameraIndex, binning);
			}
			else
			{
				return DllCydaViaNG_64.McammSetBinning(cameraIndex, binning);
			}
		}

		protected internal override int CydaVia_GetCurrentBinning(int cameraIndex, ref int binning)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammGetCurrentBinning(cameraIndex, ref binning);
			}
			else
			{
				return DllCydaViaNG_64.McammGetCurrentBinning(cameraIndex, ref binning);
			}
		}

		protected internal override int CydaVia_HasBitsPerPixel(int cameraIndex, int wishedBpp, ref bool hasBits)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammHasBitsPerPixel(cameraIndex, wishedBpp, ref hasBits);
			}
			else
			{
				return DllCydaViaNG_64.McammHasBitsPerPixel(cameraIndex, wishedBpp, ref hasBits);
			}
		}

		protected internal override int CydaVia_GetCurrentBitsPerPixel(int cameraIndex)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammGetCurrentBitsPerPixel(cameraIndex);
			}
			else
			{
				return DllCydaViaNG_64.McammGetCurrentBitsPerPixel(cameraIndex);
			}
		}

		/// <summary>
		/// isRGB is set before the native call and regardless of its result. Any depth above 16
		/// bits counts as RGB.
		/// </summary>
		protected internal override int CydaVia_SetBitsPerPixel(int cameraIndex, int bitsPerPixel)
		{
			isRGB = (bitsPerPixel > 16);
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammSetBitsPerPixel(cameraIndex, bitsPerPixel);
			}
			else
			{
				return DllCydaViaNG_64.McammSetBitsPerPixel(cameraIndex, bitsPerPixel);
			}
		}

		protected internal override int CydaVia_GetCurrentDataSize(int cameraIndex, ref int width, ref int height)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammGetCurrentDataSize(cameraIndex, ref width, ref height);
			}
			else
			{
				return DllCydaViaNG_64.McammGetCurrentDataSize(cameraIndex, ref width, ref height);
			}
		}

		protected internal int CydaVia_GetCurrentRawImageDataSize(int cameraIndex, ref int size)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammGetCurrentRawImageDataSize(cameraIndex, ref size);
			}
			else
			{
				return DllCydaViaNG_64.McammGetCurrentRawImageDataSize(cameraIndex, ref size);
			}
		}
		protected internal int GetCurrentImageDataSize(int cameraIndex, ref int size)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammGetCurrentImageDataSize(cameraIndex, ref size);
			}
			else
			{
				return DllCydaViaNG_64.McammGetCurrentImageDataSize(cameraIndex, ref size);
			}
		}
		protected internal override int CydaVia_StartFastAcquisition(int cameraIndex)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammStartFastAcquisition(cameraIndex);
			}
			else
			{
				return DllCydaViaNG_64.McammStartFastAcquisition(cameraIndex);
			}
		}

		protected internal override int CydaVia_AbortFastAcquisition(int cameraIndex)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammAbortFastAcquisition(cameraIndex);
			}
			else
			{
				return DllCydaViaNG_64.McammAbortFastAcquisition(cameraIndex);
			}
		}

		/// <summary>
		/// Returns the image processing context and its size through the ref arguments and takes
		/// the frame callback. StartLiveCoreInternal passes the live callback here and keeps the
		/// context for GetLiveImageCore.
		/// </summary>
		protected internal override int CydaVia_GetIPInfo(int cameraIndex, ref IntPtr context, ref int contextByteSize, DllCydaVia.ContinuousCallbackProc callback, ref int imageByteSize)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammGetIPInfo(cameraIndex, ref context, ref contextByteSize, callback, ref imageByteSize);
			}
			else
			{
				return DllCydaViaNG_64.McammGetIPInfo(cameraIndex, ref context, ref contextByteSize, callback, ref imageByteSize);
			}
		}


		/// <summary>
		/// GetLiveImageCore passes the live context, then either imageAllocated2 or IntPtr.Zero as
		/// the first image pointer, and the live buffer as the second.
		/// </summary>
		protected internal override int CydaVia_ExecuteIPFunction(IntPtr context, IntPtr imageData, IntPtr imageDataToProcess)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammExecuteIPFunction(context, imageData, imageDataToProcess);
			}
			else
			{
				return DllCydaViaNG_64.McammExecuteIPFunction(context, imageData, imageDataToProcess);
			}
		}

		protected internal override int CydaVia_SetExposureSequence(int cameraIndex, int lengthOfSequence, IntPtr microseconds)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammSetExposureSequence(cameraIndex, lengthOfSequence, microseconds);
			}
			else
			{
				return DllCydaViaNG_64.McammSetExposureSequence(cameraIndex, lengthOfSequence, microseconds);
			}
		}


		/// <summary>
		/// Called by StartLiveCoreInternal only after the callback has been handed over through the
		/// IP info call.
		/// </summary>
		protected internal override int CydaVia_StartContinuousAcquisition(int cameraIndex, int priority, IntPtr userParam)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammStartContinuousAcquisition(cameraIndex, priority, userParam);
			}
			else
			{
				return DllCydaViaNG_64.McammStartContinuousAcquisition(cameraIndex, priority, userParam);
			}
		}

		protected internal override int CydaVia_StopContinuousAcquisition(int cameraIndex)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammStopContinuousAcquisition(cameraIndex);
			}
			else
			{
				return DllCydaViaNG_64.McammStopContinuousAcquisition(cameraIndex);
			}
		}

		protected internal override int CydaVia_HasFrame(int cameraIndex, ref bool bhasframe)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammHasFrame(cameraIndex, ref bhasframe);
			}
			else
			{
				return DllCydaViaNG_64.McammHasFrame(cameraIndex, ref bhasframe);
			}
		}

		/// <summary>
		/// Returns the current frame relative to the maximum frame for the current binning and
		/// color mode. Example: with a maximum frame starting at (8, 4) and a native frame of (108,
		/// 54, 308, 254), the caller gets (100, 50, 300, 250). Before InitBinningsFrameSize has
		/// run, the offset is zero.
		/// </summary>
		protected internal override int CydaVia_GetCurrentFrameSize(int cameraIndex, ref NativeMethods.RECT prcSize)
		{
			// getting the api max frame which is not 0,0 in the top left corner
			NativeMethods.RECT apiMax = new NativeMethods.RECT();
			if (maxFramesInitialised == true)
			{
				apiMax = this.GetAPIMaxFrame(currentBinning, isRGB);
			}

			NativeMethods.RECT rect = new NativeMethods.RECT();
			int ret = is64Bit ? DllCydaViaNG_64.McammGetCurrentFrameSize(cameraIndex, ref rect) : DllCydaViaNG_32.McammGetCurrentFrameSize(cameraIndex, ref rect);
			prcSize.Left = rect.Left - apiMax.Left;
			prcSize.Top = rect.Top - apiMax.Top;
			prcSize.Right = rect.Right - apiMax.Left;
			prcSize.Bottom = rect.Bottom - apiMax.Top;
			return ret;
		}

		/// <summary>
		/// Adds the maximum frame origin to the caller's zero-based frame and sets the result. It
		/// then subtracts the origin from the possibly adjusted native rectangle and writes that
		/// back into prcSize. Example: origin (8, 4) and a request of (0, 0, 640, 480) send (8, 4,
		/// 648, 484) to the camera.
		/// </summary>
		protected internal override int CydaVia_SetFrameSize(int cameraIndex, ref NativeMethods.RECT prcSize)
		{
			// getting the api max frame which is not 0,0 in the top left corner
			NativeMethods.RECT apiMax = new NativeMethods.RECT();
			if (maxFramesInitialised == true)
			{
				apiMax = this.GetAPIMaxFrame(currentBinning, isRGB);
			}

			NativeMethods.RECT rect = new NativeMethods.RECT(prcSize.Left + apiMax.Left, prcSize.Top + apiMax.Top, prcSize.Right + apiMax.Left, prcSize.Bottom + apiMax.Top);
			int ret = is64Bit ? DllCydaViaNG_64.McammSetFrameSize(cameraIndex, ref rect) : DllCydaViaNG_32.McammSetFrameSize(cameraIndex, ref rect);

			prcSize.Left = rect.Left - apiMax.Left;
			prcSize.Top = rect.Top - apiMax.Top;
			prcSize.Right = rect.Right - apiMax.Left;
			prcSize.Bottom = rect.Bottom - apiMax.Top;

			return ret;
		}

		/// <summary>
		/// Takes absolute native coordinates and a binning, and may rewrite prcSize in place to a
		/// frame the camera accepts. ValidateFrame and InitBinningsFrameSize both read the adjusted
		/// rectangle back.
		/// </summary>
		protected internal int CydaVia_ValidateFrameSize(int cameraIndex, ref NativeMethods.RECT prcSize, int binning)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammValidateFrameSize(cameraIndex, ref prcSize, binning);
			}
			else
			{
				return DllCydaViaNG_64.McammValidateFrameSize(cameraIndex, ref prcSize, binning);
			}
		}

		protected internal override int CydaVia_SetImageWhiteBalance(int cameraIndex, double red, double green, double blue)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammSetImageWhiteBalance(cameraIndex, red, green, blue);
			}
			else
			{
				return DllCydaViaNG_64.McammSetImageWhiteBalance(cameraIndex, red, green, blue);
			}
		}

		protected internal override int CydaVia_SetWhiteBalance(int cameraIndex, double red, double green, double blue)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammSetWhiteBalance(cameraIndex, red, green, blue);
			}
			else
			{
				return DllCydaViaNG_64.McammSetWhiteBalance(cameraIndex, red, green, blue);
			}
		}

		protected internal override int CydaVia_GetCurrentWhiteBalance(int cameraIndex, ref double red, ref double green, ref double blue)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammGetCurrentWhiteBalance(cameraIndex, ref red, ref green, ref blue);
			}
			else
			{
				return DllCydaViaNG_64.McammGetCurrentWhiteBalance(cameraIndex, ref red, ref green, ref blue);
			}
		}
		protected internal int CydaVia_GetPredefinedWhiteBalanceValues(int cameraIndex, int colorTemperature, ref double red, ref double green, ref double blue)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammGetPredefinedWhiteBalanceValues(cameraIndex, colorTemperature, ref red, ref green, ref blue);
			}
			else
			{
				return DllCydaViaNG_64.McammGetPredefinedWhiteBalanceValues(cameraIndex, colorTemperature, ref red, ref green, ref blue);
			}
		}
		protected internal override int CydaVia_SetBloomingVoltage(int cameraIndex, int volt)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammSetBloomingVoltage(cameraIndex, volt);
			}
			else
			{
				return DllCydaViaNG_64.McammSetBloomingVoltage(cameraIndex, volt);
			}
		}

		protected internal override int CydaVia_GetBloomingVoltage(int cameraIndex, ref int volt)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammGetBloomingVoltage(cameraIndex, ref volt);
			}
			else
			{
				return DllCydaViaNG_64.McammGetBloomingVoltage(cameraIndex, ref volt);
			}
		}

		protected internal override int CydaVia_EnableColorProcessing(int cameraIndex, bool enable)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammEnableColorProcessing(cameraIndex, enable);
			}
			else
			{
				return DllCydaViaNG_64.McammEnableColorProcessing(cameraIndex, enable);
			}
		}

		protected internal override int CydaVia_IsColorProcessingEnabled(int cameraIndex, ref bool enable)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammIsColorProcessingEnabled(cameraIndex, ref enable);
			}
			else
			{
				return DllCydaViaNG_64.McammIsColorProcessingEnabled(cameraIndex, ref enable);
			}
		}

		protected internal override int CydaVia_SetColorSaturation(int cameraIndex, double red, double green, double blue)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammSetColorSaturation(cameraIndex, red, green, blue);
			}
			else
			{
				return DllCydaViaNG_64.McammSetColorSaturation(cameraIndex, red, green, blue);
			}
		}

		/// <summary>
		/// Stores the requested state before the native call. The single acquisition reads this
		/// copy rather than asking the camera.
		/// </summary>
		protected internal override int CydaVia_EnableHardwareTrigger(int cameraIndex, bool enable)
		{
			HWTriggerEnabled = enable;
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammEnableHardwareTrigger(cameraIndex, enable);
			}
			else
			{
				return DllCydaViaNG_64.McammEnableHardwareTrigger(cameraIndex, enable);
			}
		}

		protected internal override int CydaVia_SetHardwareTriggerPolarity(int cameraIndex, bool invert)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammSetHardwareTriggerPolarity(cameraIndex, invert);
			}
			else
			{
				return DllCydaViaNG_64.McammSetHardwareTriggerPolarity(cameraIndex, invert);
			}
		}

		protected internal override int CydaVia_IsHardwareTriggerEnabled(int cameraIndex, ref bool enable)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammIsHardwareTriggerEnabled(cameraIndex, ref enable);
			}
			else
			{
				return DllCydaViaNG_64.McammIsHardwareTriggerEnabled(cameraIndex, ref enable);
			}
		}

		protected internal int CydaVia_SetHardwareTriggerMode(int cameraIndex, bool edge, bool debounce)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammSetHardwareTriggerMode(cameraIndex, edge, debounce);
			}
			else
			{
				return DllCydaViaNG_64.McammSetHardwareTriggerMode(cameraIndex, edge, debounce);
			}
		}

		/// <summary>
		/// Applies the shutter opening delay either through the trigger delay or through GPO 0,
		/// depending on its sign. Values are stored first, and nothing reaches the camera while the
		/// shutter is inactive; ShutterControl resends them on activation. A non-negative delay
		/// becomes the trigger delay, with GPO 0 at zero delay and width. A negative delay keeps
		/// the trigger immediate and delays GPO 0 instead: openDelay -300 with exposureTime 1000
		/// gives an output delay of 300 and a width of 700.
		/// </summary>
		protected internal override int CydaVia_SetShutterDelay(int cameraIndex, int openDelay, int closeDelay, int exposureTime)
		{
			int ret = 0;

			GPOShutterDelay = openDelay;
			shutterConfig.OpenDelay = openDelay;
			shutterConfig.ExposureTime = exposureTime;
			if (!shutterConfig.Active)
				return 0;
			if (openDelay >= 0)
			{
				GPOshutterOpenDelay = 0;
				GPOshutterPulseWidth = 0;
				// must be called before SetHardwareTriggerDelay to avoid GPO set issue
				CheckResult(CydaVia_SetGPOSettings(CameraId, 0, GPOshutterOpenDelay, GPOshutterPulseWidth, !shutterConfig.Invert));

				// Only the trigger delay status is returned. The GPO call before it throws through
				// CheckResult if it fails.
				ret = CydaVia_SetHardwareTriggerDelay(cameraIndex, openDelay);
			}
			else
			{
				// Shortens the pulse by the delay so that it still ends with the exposure.
				// Math.Max turns a delay longer than the exposure into a width of 0.
				GPOshutterPulseWidth = Math.Max(0, exposureTime + openDelay);
				GPOshutterOpenDelay = -openDelay;
				CheckResult(CydaVia_SetHardwareTriggerDelay(cameraIndex, 0));
				// ret is overwritten by the settings call, so only that call's status is returned.
				ret = CydaVia_SetGPOSource(CameraId, 0, 2);
				ret = CydaVia_SetGPOSettings(CameraId, 0, GPOshutterOpenDelay, GPOshutterPulseWidth, shutterConfig.Invert);
			}

			return ret;
		}

		protected internal override int CydaVia_GetCurrentShutterDelay(int cameraIndex, ref int openDelay, ref int closeDelay)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammGetCurrentShutterDelay(cameraIndex, ref openDelay, ref closeDelay);
			}
			else
			{
				return DllCydaViaNG_64.McammGetCurrentShutterDelay(cameraIndex, ref openDelay, ref closeDelay);
			}
		}

		/// <summary>
		/// Turns automatic shutter output on GPO 0 on or off. Active is stored before the delay
		/// wrapper is called, because that wrapper does nothing while Active is false. Source 2 is
		/// chosen when a positive pulse width is already stored from a negative delay, 4 otherwise,
		/// and 0 when disabled. After a successful source change, enabling resends the stored delay
		/// and exposure, and disabling clears the output's delay and width with the requested
		/// polarity.
		/// </summary>
		protected internal override int CydaVia_ShutterControl(int cameraIndex, bool autouse, bool invert)
		{
			int mode = 0;

			shutterConfig.Active = autouse;
			shutterConfig.Invert = invert;

			if (autouse)
			{
				if (GPOshutterPulseWidth > 0)
					mode = 2;
				else
					mode = 4;
			}
			else
				mode = 0;

			int ret = CydaVia_SetGPOSource(CameraId, 0, mode);
			if (ret == 0)
			{
				if (autouse)
					ret = CydaVia_SetShutterDelay(CameraId, shutterConfig.OpenDelay, 0, shutterConfig.ExposureTime);
				else
					ret = CydaVia_SetGPOSettings(CameraId, 0, 0, 0, invert);
			}

			return ret;
		}

		/// <summary>
		/// Configures both GPOs for a fast multi-exposure acquisition from the current readout time
		/// and the spread of exposure times. If the shortest exposure in milliseconds is below the
		/// readout time in milliseconds plus 2, GPO 1 gets source 2 with an inverted pulse of
		/// readout plus 2000 plus the spread in microseconds. Otherwise it gets source 4 with zero
		/// width. Example: readout 30000 with exposures 10 and 50 gives 10 &lt; 32 and a width of
		/// 72000. exposureTimes must not be empty.
		/// </summary>
		protected override void SetCustomSignalsForFastAcquisition(double[] exposureTimes)
		{
			// to check if the acquisition is supported with the external trigger
			int readoutTime = 0;
			CheckResult(CydaVia_GetCurrentReadoutTime(CameraId, ref readoutTime));

			int hwTriggerFrameTime = 4;
			double minExposureTime = exposureTimes[0];
			double maxExposureTime = exposureTimes[0];
			int triggerExposureWindow = 0;
			bool triggerInvert = false;
			// One pass finds both extremes. The else-if is enough because a value below the
			// current minimum cannot also exceed the current maximum.
			foreach (double time in exposureTimes)
			{
				double t = (double)time;
				if (t < minExposureTime)
					minExposureTime = t;
				else if (t > maxExposureTime)
					maxExposureTime = t;
			}
			if (minExposureTime < (readoutTime / (double)1000 + 2)) // minimum frame time is 1ms + 1ms overlap + readout time
			{
				triggerExposureWindow = (int)(readoutTime + 2000 + (maxExposureTime - minExposureTime) * 1000);
				hwTriggerFrameTime = 2;
				triggerInvert = true;
			}
			// for ready trigger (GPO1)
			CheckResult(CydaVia_SetGPOSource(CameraId, ShutterIndex, 2));
			CheckResult(CydaVia_SetGPOSettings(CameraId, ShutterIndex, 0, 0, false));
			// for shutter (GPO2)
			CheckResult(CydaVia_SetGPOSource(CameraId, TriggerReadyIndex, hwTriggerFrameTime));
			CheckResult(CydaVia_SetGPOSettings(CameraId, TriggerReadyIndex, 0, triggerExposureWindow, triggerInvert));
		}

		protected internal override int CydaVia_CalculateBlackRefEx(int cameraIndex, DllCydaVia.ImageProcEx callback, IntPtr userParam)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammCalculateBlackRefEx(cameraIndex, callback, userParam);
			}
			else
			{
				return DllCydaViaNG_64.McammCalculateBlackRefEx(cameraIndex, callback, userParam);
			}
		}

		protected internal override int CydaVia_SaveBlackRef(int cameraIndex, byte[] reference, int byteSize)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammSaveBlackRef(cameraIndex, reference, byteSize);
			}
			else
			{
				return DllCydaViaNG_64.McammSaveBlackRef(cameraIndex, reference, byteSize);
			}
		}

		protected internal override int CydaVia_RestoreBlackRef(int cameraIndex, byte[] reference, int byteSize)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammRestoreBlackRef(cameraIndex, reference, byteSize);
			}
			else
			{
				return DllCydaViaNG_64.McammRestoreBlackRef(cameraIndex, reference, byteSize);
			}
		}

		protected internal override int CydaVia_SetBlackRef(int cameraIndex, bool enable)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammSetBlackRef(cameraIndex, enable);
			}
			else
			{
				return DllCydaViaNG_64.McammSetBlackRef(cameraIndex, enable);
			}
		}

		protected internal override int CydaVia_GetCurrentBlackRef(int cameraIndex, ref bool getBlackReference)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammGetCurrentBlackRef(cameraIndex, ref getBlackReference);
			}
			else
			{
				return DllCydaViaNG_64.McammGetCurrentBlackRef(cameraIndex, ref getBlackReference);
			}
		}

		protected internal override int CydaVia_GetBlackReferenceDataSize(int cameraIndex, ref int size)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammGetBlackReferenceDataSize(cameraIndex, ref size);
			}
			else
			{
				return DllCydaViaNG_64.McammGetBlackReferenceDataSize(cameraIndex, ref size);
			}
		}

		protected internal override int CydaVia_CalculateWhiteRefEx(int cameraIndex, DllCydaVia.ImageProcEx callback, IntPtr userParam)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammCalculateWhiteRefEx(cameraIndex, callback, userParam);
			}
			else
			{
				return DllCydaViaNG_64.McammCalculateWhiteRefEx(cameraIndex, callback, userParam);
			}
		}

		protected internal override int CydaVia_SetWhiteRef(int cameraIndex, bool enable)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammSetWhiteRef(cameraIndex, enable);
			}
			else
			{
				return DllCydaViaNG_64.McammSetWhiteRef(cameraIndex, enable);
			}
		}

		protected internal override int CydaVia_GetCurrentWhiteRef(int cameraIndex, ref bool getWhiteReference)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammGetCurrentWhiteRef(cameraIndex, ref getWhiteReference);
			}
			else
			{
				return DllCydaViaNG_64.McammGetCurrentWhiteRef(cameraIndex, ref getWhiteReference);
			}
		}

		protected internal override int CydaVia_HasWhiteTable(int cameraIndex, ref bool hasWhiteReference)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammHasWhiteRef(cameraIndex, ref hasWhiteReference);
			}
			else
			{
				return DllCydaViaNG_64.McammHasWhiteRef(cameraIndex, ref hasWhiteReference);
			}
		}

		protected internal override int CydaVia_SetWhiteTable(int cameraIndex, IntPtr table)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammSetWhiteTable(cameraIndex, table);
			}
			else
			{
				return DllCydaViaNG_64.McammSetWhiteTable(cameraIndex, table);
			}
		}

		protected internal override int CydaVia_GetWhiteTable(int cameraIndex, IntPtr table)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammGetWhiteTable(cameraIndex, table);
			}
			else
			{
				return DllCydaViaNG_64.McammGetWhiteTable(cameraIndex, table);
			}
		}

		protected internal override int CydaVia_GetWhiteReferenceDataSize(int cameraIndex, ref int size)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammGetWhiteReferenceDataSize(cameraIndex, ref size);
			}
			else
			{
				return DllCydaViaNG_64.McammGetWhiteReferenceDataSize(cameraIndex, ref size);
			}
		}

		protected internal override int CydaVia_GetNumberOfPixelClocks(int cameraIndex, ref int number)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammGetNumberOfPixelClocks(cameraIndex, ref number);
			}
			else
			{
				return DllCydaViaNG_64.McammGetNumberOfPixelClocks(cameraIndex, ref number);
			}
		}

		protected internal override int CydaVia_SetPixelClock(int cameraIndex, int index)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammSetPixelClock(cameraIndex, index);
			}
			else
			{
				return DllCydaViaNG_64.McammSetPixelClock(cameraIndex, index);
			}
		}

		protected internal override int CydaVia_GetCurrentPixelClock(int cameraIndex, ref int index)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammGetCurrentPixelClock(cameraIndex, ref index);
			}
			else
			{
				return DllCydaViaNG_64.McammGetCurrentPixelClock(cameraIndex, ref index);
			}
		}

		protected internal override int CydaVia_GetPixelClockValue(int cameraindex, int index, ref int value)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammGetPixelClockValue(cameraindex, index, ref value);
			}
			else
			{
				return DllCydaViaNG_64.McammGetPixelClockValue(cameraindex, index, ref value);
			}
		}

		protected internal override int CydaVia_GetCurrentImageDataSize(int cameraindex, ref int size)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammGetCurrentImageDataSize(cameraindex, ref size);
			}
			else
			{
				return DllCydaViaNG_64.McammGetCurrentImageDataSize(cameraindex, ref size);
			}
		}

		protected internal override int CydaVia_GetMaxImageDataSize(int cameraindex, ref int size)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammGetMaxImageDataSize(cameraindex, ref size);
			}
			else
			{
				return DllCydaViaNG_64.McammGetMaxImageDataSize(cameraindex, ref size);
			}
		}

		protected internal int CydaVia_GetNumberOfParameterSet(int cameraindex, ref int number)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammGetNumberOfParameterSets(cameraindex, ref number);
			}
			else
			{
				return DllCydaViaNG_64.McammGetNumberOfParameterSets(cameraindex, ref number);
			}
		}

		protected internal override int CydaVia_SetSelectedParameterSet(int cameraindex, int selector)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammSetSelectedParameterSet(cameraindex, selector);
			}
			else
			{
				return DllCydaViaNG_64.McammSetSelectedParameterSet(cameraindex, selector);
			}
		}

		protected internal override int CydaVia_GetSelectedParameterSet(int cameraindex, ref int selector)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammGetSelectedParameterSet(cameraindex, ref selector);
			}
			else
			{
				return DllCydaViaNG_64.McammGetSelectedParameterSet(cameraindex, ref selector);
			}
		}

		protected internal override int CydaVia_SetActiveParameterSet(int cameraindex, int selector)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammSetActiveParameterSet(cameraindex, selector);
			}
			else
			{
				return DllCydaViaNG_64.McammSetActiveParameterSet(cameraindex, selector);
			}
		}

		protected internal override int CydaVia_GetActiveParameterSet(int cameraindex, ref int selector)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammGetActiveParameterSet(cameraindex, ref selector);
			}
			else
			{
				return DllCydaViaNG_64.McammGetActiveParameterSet(cameraindex, ref selector);
			}
		}

		protected internal override int CydaVia_CopyParameterSet(int cameraindex, int sourceSelector, int destinationSelector)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammCopyParameterSet(cameraindex, sourceSelector, destinationSelector);
			}
			else
			{
				return DllCydaViaNG_64.McammCopyParameterSet(cameraindex, sourceSelector, destinationSelector);
			}
		}

		/// <summary>
		/// A count of 1 is sent to the library as 0, and all other counts pass unchanged. A single
		/// exposure time and the constructor's setup therefore both send 0.
		/// </summary>
		protected internal override int CydaVia_SetParameterSetCount(int cameraindex, int count)
		{
			if (count == 1)
				count = 0;

			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammSetParameterSetCount(cameraindex, count);
			}
			else
			{
				return DllCydaViaNG_64.McammSetParameterSetCount(cameraindex, count);
			}
		}

		protected internal override int CydaVia_ReadAnalogGain(int cameraIndex, ref int logGain)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammReadAnalogGain(cameraIndex, ref logGain);
			}
			else
			{
				return DllCydaViaNG_64.McammReadAnalogGain(cameraIndex, ref logGain);
			}
		}

		protected internal override int CydaVia_WriteAnalogGain(int cameraIndex, int logGain)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammWriteAnalogGain(cameraIndex, logGain);
			}
			else
			{
				return DllCydaViaNG_64.McammWriteAnalogGain(cameraIndex, logGain);
			}
		}

		protected internal int CydaVia_CreateImageDataBuffer(ref IntPtr buffer, int length)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammCreateImageDataBuffer(ref buffer, length);
			}
			else
			{
				return DllCydaViaNG_64.McammCreateImageDataBuffer(ref buffer, length);
			}
		}

		protected internal int CydaVia_DeleteImageDataBuffer(ref IntPtr buffer)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammDeleteImageDataBuffer(ref buffer);
			}
			else
			{
				return DllCydaViaNG_64.McammDeleteImageDataBuffer(ref buffer);
			}
		}

		protected internal int CydaVia_GetNumberOfGPOs(int cameraIndex, ref int number)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammGetNumberOfGPOs(cameraIndex, ref number);
			}
			else
			{
				return DllCydaViaNG_64.McammGetNumberOfGPOs(cameraIndex, ref number);
			}
		}

		/// <summary>
		/// Sends the source only when this output has not been set since the last reset or the
		/// requested source differs; otherwise it returns 0 without a native call. gpoIndex must be
		/// between 0 and 3, or the cache arrays throw.
		/// </summary>
		protected internal int CydaVia_SetGPOSource(int cameraIndex, int gpoIndex, int source)
		{
			if (gpoSourceSet[gpoIndex] == false || gpoSources[gpoIndex] != source)
			{
				gpoSourceSet[gpoIndex] = true;
				gpoSources[gpoIndex] = source;
				log.Debug("Set GPO Source, index=" + gpoIndex + " , source=" + source);
				if (!is64Bit)
				{
					return DllCydaViaNG_32.McammSetGPOSource(cameraIndex, gpoIndex, source);
				}
				else
				{
					return DllCydaViaNG_64.McammSetGPOSource(cameraIndex, gpoIndex, source);
				}
			}
			return 0;
		}

		protected internal int CydaVia_GetGPOSource(int cameraIndex, int gpoIndex, ref int source)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammGetGPOSource(cameraIndex, gpoIndex, ref source);
			}
			else
			{
				return DllCydaViaNG_64.McammGetGPOSource(cameraIndex, gpoIndex, ref source);
			}
		}

		protected internal int CydaVia_GetGPOSettingRanges(int cameraIndex, ref int minDelay, ref int maxDelay, ref int minPulseWidth, ref int maxPulseWidth)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammGetGPOSettingRanges(cameraIndex, ref minDelay, ref maxDelay, ref minPulseWidth, ref maxPulseWidth);
			}
			else
			{
				return DllCydaViaNG_64.McammGetGPOSettingRanges(cameraIndex, ref minDelay, ref maxDelay, ref minPulseWidth, ref maxPulseWidth);
			}
		}

		/// <summary>
		/// Uses the same caching as the source setter, keyed on delay, pulse width and polarity
		/// together. A change in any one of them resends all three.
		/// </summary>
		protected internal int CydaVia_SetGPOSettings(int cameraIndex, int gpoIndex, int delay, int pulseWidth, bool invert)
		{
			if (gpoSettingsSet[gpoIndex] == false || gpoSettingsDelay[gpoIndex] != delay
					|| gpoSettingsInvert[gpoIndex] != invert || gpoSettingsPulseWidth[gpoIndex] != pulseWidth)
			{
				gpoSettingsSet[gpoIndex] = true;
				gpoSettingsDelay[gpoIndex] = delay;
				gpoSettingsInvert[gpoIndex] = invert;
				gpoSettingsPulseWidth[gpoIndex] = pulseWidth;
				log.Debug("Set GPO Setting, index=" + gpoIndex + " , delay=" + delay + " , pulseWidth=" + pulseWidth + " , invert=" + invert);
				if (!is64Bit)
				{
					return DllCydaViaNG_32.McammSetGPOSettings(cameraIndex, gpoIndex, delay, pulseWidth, invert);
				}
				else
				{
					return DllCydaViaNG_64.McammSetGPOSettings(cameraIndex, gpoIndex, delay, pulseWidth, invert);
				}
			}
			return 0;
		}

		protected internal int CydaVia_GetGPOSettings(int cameraIndex, int gpoIndex, ref int delay, ref int pulseWidth, ref bool inverted)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammGetGPOSettings(cameraIndex, gpoIndex, ref delay, ref pulseWidth, ref inverted);
			}
			else
			{
				return DllCydaViaNG_64.McammGetGPOSettings(cameraIndex, gpoIndex, ref delay, ref pulseWidth, ref inverted);
			}
		}

		protected internal int CydaVia_SetHardwareTriggerDelay(int cameraindex, int delayMicroS)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammSetHardwareTriggerDelay(cameraindex, delayMicroS);
			}
			else
			{
				return DllCydaViaNG_64.McammSetHardwareTriggerDelay(cameraindex, delayMicroS);
			}
		}

		protected internal int CydaVia_GetHardwareTriggerDelay(int cameraindex, ref int delayMicroS)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammGetHardwareTriggerDelay(cameraindex, ref delayMicroS);
			}
			else
			{
				return DllCydaViaNG_64.McammGetHardwareTriggerDelay(cameraindex, ref delayMicroS);
			}
		}

		protected internal int CydaVia_SetLEDIntensity(int cameraIndex, int mainLED, int triggerLED)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammSetLEDIntensity(cameraIndex, mainLED, triggerLED);
			}
			else
			{
				return DllCydaViaNG_64.McammSetLEDIntensity(cameraIndex, mainLED, triggerLED);
			}
		}

		protected internal int CydaVia_GetLEDIntensity(int cameraIndex, ref int mainLED, ref int triggerLED)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammGetLEDIntensity(cameraIndex, ref mainLED, ref triggerLED);
			}
			else
			{
				return DllCydaViaNG_64.McammGetLEDIntensity(cameraIndex, ref mainLED, ref triggerLED);
			}
		}

		protected internal int CydaVia_GetMaxLEDIntensity(int cameraIndex, ref int mainLED, ref int triggerLED)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammGetMaxLEDIntensity(cameraIndex, ref mainLED, ref triggerLED);
			}
			else
			{
				return DllCydaViaNG_64.McammGetMaxLEDIntensity(cameraIndex, ref mainLED, ref triggerLED);
			}
		}

		protected internal int CydaVia_HasSensorTaps(int cameraindex, ref bool right, ref bool bottom)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammHasSensorTaps(cameraindex, ref right, ref bottom);
			}
			else
			{
				return DllCydaViaNG_64.McammHasSensorTaps(cameraindex, ref right, ref bottom);
			}
		}

		protected internal int CydaVia_CurrentUsedSensorTaps(int cameraindex, ref bool right, ref bool bottom)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammCurrentUsedSensorTaps(cameraindex, ref right, ref bottom);
			}
			else
			{
				return DllCydaViaNG_64.McammCurrentUsedSensorTaps(cameraindex, ref right, ref bottom);
			}
		}

		protected internal int CydaVia_UseSensorTaps(int cameraindex, bool right, bool bottom)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammUseSensorTaps(cameraindex, right, bottom);
			}
			else
			{
				return DllCydaViaNG_64.McammUseSensorTaps(cameraindex, right, bottom);
			}
		}

		/// <summary>
		/// Initialize queries this once for the dual port mode and once for the quad port mode.
		/// </summary>
		protected internal int CydaVia_HasReadoutMode(int cameraindex, int mode, ref bool isAvailable)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammHasReadoutMode(cameraindex, mode, ref isAvailable);
			}
			else
			{
				return DllCydaViaNG_64.McammHasReadoutMode(cameraindex, mode, ref isAvailable);
			}
		}

		protected internal int CydaVia_GetCurrentReadoutMode(int cameraindex, ref int mode)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammGetCurrentReadoutMode(cameraindex, ref mode);
			}
			else
			{
				return DllCydaViaNG_64.McammGetCurrentReadoutMode(cameraindex, ref mode);
			}
		}

		/// <summary>
		/// Calls the library only when the mode differs from the cached one, and returns 0
		/// otherwise. This lets SetCameraValues set the mode on every pass without repeating native
		/// calls.
		/// </summary>
		protected internal int CydaVia_SetReadoutMode(int cameraindex, int mode)
		{
			int ret = 0;

			if (cydaViaReadoutMode != mode)
			{
				if (is64Bit)
				{
					ret = DllCydaViaNG_64.McammSetReadoutMode(cameraindex, mode);
				}
				else
				{
					ret = DllCydaViaNG_32.McammSetReadoutMode(cameraindex, mode);
				}
			}
			cydaViaReadoutMode = mode;

			return ret;
		}

		protected internal int CydaVia_SetColorMatrixOptimizationMode(int cameraIndex, int colorMatrixMode)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammSetColorMatrixOptimizationMode(cameraIndex, colorMatrixMode);
			}
			else
			{
				return DllCydaViaNG_64.McammSetColorMatrixOptimizationMode(cameraIndex, colorMatrixMode);
			}
		}

		protected internal int CydaVia_GetColorMatrixOptimizationMode(int cameraIndex, ref int colorMatrixMode)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammGetColorMatrixOptimizationMode(cameraIndex, ref colorMatrixMode);
			}
			else
			{
				return DllCydaViaNG_64.McammGetColorMatrixOptimizationMode(cameraIndex, ref colorMatrixMode);
			}
		}


		protected internal int CydaVia_SetCameraBuffering(int cameraIndex, bool enabled)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammSetCameraBuffering(cameraIndex, enabled);
			}
			else
			{
				return DllCydaViaNG_64.McammSetCameraBuffering(cameraIndex, enabled);
			}
		}

		protected internal int CydaVia_GetCameraBuffering(int cameraIndex, ref bool enabled)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammGetCurrentCameraBuffering(cameraIndex, ref enabled);
			}
			else
			{
				return DllCydaViaNG_64.McammGetCurrentCameraBuffering(cameraIndex, ref enabled);
			}
		}

		protected internal int CydaVia_StopCurrentAcquisition(int cameraIndex)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammStopCurrentAcquisition(cameraIndex);
			}
			else
			{
				return DllCydaViaNG_64.McammStopCurrentAcquisition(cameraIndex);
			}
		}

		/// <summary>
		/// Takes milliseconds and sends truncated whole microseconds: 12.5 becomes 12500, and
		/// anything below 0.001 becomes 0.
		/// </summary>
		protected internal int CydaVia_SetFrameDelay(int cameraindex, double delay)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammSetFrameDelay(cameraindex, (int)(delay * 1000));
			}
			else
			{
				return DllCydaViaNG_64.McammSetFrameDelay(cameraindex, (int)(delay * 1000));
			}
		}

		/// <summary>
		/// Uses the same conversion as SetFrameDelay. An interval of 80 from SetCameraValues is
		/// sent as 80000.
		/// </summary>
		protected internal int CydaVia_SetFrameTime(int cameraindex, double time)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammSetFrameTime(cameraindex, (int)(time * 1000));
			}
			else
			{
				return DllCydaViaNG_64.McammSetFrameTime(cameraindex, (int)(time * 1000));
			}
		}

		/// <summary>
		/// Reports the readout time in microseconds. GetReadoutTime converts it to milliseconds,
		/// and the automatic port selection compares it with exposures converted to microseconds.
		/// </summary>
		protected internal int CydaVia_GetCurrentReadoutTime(int cameraindex, ref int readoutTimeMicroS)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammGetCurrentReadouttime(cameraindex, ref readoutTimeMicroS);
			}
			else
			{
				return DllCydaViaNG_64.McammGetCurrentReadouttime(cameraindex, ref readoutTimeMicroS);
			}
		}

		protected internal int CydaVia_GetCurrentAntiGlowMode(int cameraIndex, ref int enableOnEdgeTriggermode, ref int enableOnLevelTrigger)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammGetCurrentAntiGlowMode(cameraIndex, ref enableOnEdgeTriggermode, ref enableOnLevelTrigger);
			}
			else
			{
				return DllCydaViaNG_64.McammGetCurrentAntiGlowMode(cameraIndex, ref enableOnEdgeTriggermode, ref enableOnLevelTrigger);
			}
		}

		protected internal int CydaVia_SetAntiGlowMode(int cameraIndex, int enableOnEdgeTrigger, int enableOnLevelTrigger)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammSetAntiGlowMode(cameraIndex, enableOnEdgeTrigger, enableOnLevelTrigger);
			}
			else
			{
				return DllCydaViaNG_64.McammSetAntiGlowMode(cameraIndex, enableOnEdgeTrigger, enableOnLevelTrigger);
			}
		}

		protected internal int CydaVia_SetPowerState(int cameraIndex, bool powerOn, bool autoPower, bool forceCooling)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammSetPowerState(cameraIndex, powerOn, autoPower, forceCooling);
			}
			else
			{
				return DllCydaViaNG_64.McammSetPowerState(cameraIndex, powerOn, autoPower, forceCooling);
			}
		}

		protected internal int CydaVia_GetPowerState(int cameraIndex, ref bool powerOn, ref bool autoPower, ref bool forceCooling)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammGetPowerState(cameraIndex, ref powerOn, ref autoPower, ref forceCooling);
			}
			else
			{
				return DllCydaViaNG_64.McammGetPowerState(cameraIndex, ref powerOn, ref autoPower, ref forceCooling);
			}
		}

		protected internal int CydaVia_GetCurrentPowerState(int cameraIndex, ref bool powerOn, ref bool autoPower, ref bool forceCooling)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammGetCurrentPowerState(cameraIndex, ref powerOn, ref autoPower, ref forceCooling);
			}
			else
			{
				return DllCydaViaNG_64.McammGetCurrentPowerState(cameraIndex, ref powerOn, ref autoPower, ref forceCooling);
			}
		}

		protected internal int CydaVia_GetCurrentTemperature(int cameraIndex, ref double temperature)
		{
			int ret = 0;
			float t = 0;
			if (is64Bit)
				ret = DllCydaViaNG_64.McammGetCurrentSensorTemperature(cameraIndex, ref t);
			else
				ret = DllCydaViaNG_32.McammGetCurrentSensorTemperature(cameraIndex, ref t);

			// Rounds to one decimal by adding 0.5 to ten times the value and truncating: 23.46
			// gives 235.1, then 235, then 23.5. The cast truncates toward zero, so -5.46 gives
			// -54.1, then -54, then -5.4.
			temperature = ((int)((t * 10) + 0.5)) / 10.0;
			return ret;
		}

		protected internal int CydaVia_GetTargetTemperature(int cameraIndex, ref int temperature)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammGetSensorTemperature(cameraIndex, ref temperature);
			}
			else
			{
				return DllCydaViaNG_64.McammGetSensorTemperature(cameraIndex, ref temperature);
			}
		}

		protected internal int CydaVia_SetTargetTemperature(int cameraIndex, int temperature)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammSetSensorTemperature(cameraIndex, temperature);
			}
			else
			{
				return DllCydaViaNG_64.McammSetSensorTemperature(cameraIndex, temperature);
			}
		}

		protected internal int CydaVia_ResetTargetTemperature(int cameraIndex)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammResetSensorTemperature(cameraIndex);
			}
			else
			{
				return DllCydaViaNG_64.McammResetSensorTemperature(cameraIndex);
			}
		}

		protected internal int CydaVia_GetSensorTemperatureRange(int cameraIndex, ref int minDegrees, ref int maxDegrees)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammGetSensorTemperatureRange(cameraIndex, ref minDegrees, ref maxDegrees);
			}
			else
			{
				return DllCydaViaNG_64.McammGetSensorTemperatureRange(cameraIndex, ref minDegrees, ref maxDegrees);
			}
		}

		protected internal int CydaVia_SetTileAdjustmentMode(int cameraIndex, int mode)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammSetTileAdjustmentMode(cameraIndex, mode);
			}
			else
			{
				return DllCydaViaNG_64.McammSetTileAdjustmentMode(cameraIndex, mode);
			}
		}

		protected internal int CydaVia_GetTileAdjustmentMode(int cameraIndex, ref int mode)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammGetTileAdjustmentMode(cameraIndex, ref mode);
			}
			else
			{
				return DllCydaViaNG_64.McammGetTileAdjustmentMode(cameraIndex, ref mode);
			}
		}

		/// <summary>
		/// Driven by the Compression parameter in SetCameraValues, and only when that parameter
		/// changes.
		/// </summary>
		protected internal override int CydaVia_Enable8bitCompression(int cameraIndex, bool enable)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammEnable8bitCompression(cameraIndex, enable);
			}
			else
			{
				return DllCydaViaNG_64.McammEnable8bitCompression(cameraIndex, enable);
			}
		}

		protected internal override int CydaVia_EnableMultiShot(int cameraIndex, bool enable, int imageCount)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammEnableMultiShot(cameraIndex, enable, imageCount);
			}
			else
			{
				return DllCydaViaNG_64.McammEnableMultiShot(cameraIndex, enable, imageCount);
			}
		}

		protected internal int CydaVia_IsMultiShotEnabled(int cameraIndex, ref bool enable, ref int imageCount)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammIsMultiShotEnabled(cameraIndex, ref enable, ref imageCount);
			}
			else
			{
				return DllCydaViaNG_64.McammIsMultiShotEnabled(cameraIndex, ref enable, ref imageCount);
			}
		}

		protected internal int CydaVia_AddCameraListener(DllCydaVia.McammCameraListenerProc listener)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammAddCameraListener(listener);
			}
			else
			{
				return DllCydaViaNG_64.McammAddCameraListener(listener);
			}
		}

		protected internal int CydaVia_RemoveCameraListener(DllCydaVia.McammCameraListenerProc listener)
		{
			if (!is64Bit)
			{
				return DllCydaViaNG_32.McammRemoveCameraListener(listener);
			}
			else
			{
				return DllCydaViaNG_64.McammRemoveCameraListener(listener);
			}
		}
		#endregion

		#region Set Parameters functions functions

		#region GetLiveImageCore

		/// <summary>
		/// Return the live image on the CydaViaMR
		/// </summary>
		public override void GetLiveImageCore(Zenlelio.Micro.Cameras.Primitives.CameraImageStream cameraImageStream, CameraParameterCollection parameters)
		{
			// Delivers the newest live frame in four steps. It waits for a frame newer than the
			// last one returned, then locks that frame's buffer so the callback writes the other
			// buffer. It processes the frame according to liveOptimization, and finally describes
			// the frame and copies it into the stream.
			CheckCameraConnection();
			log.Debug("GetLive image Core");
			StopwatchTracer t1 = new StopwatchTracer();


			// Polls every millisecond until either buffer holds an image number above the last
			// delivered one. It throws an abort exception when the live task stops, and a plain
			// exception when the camera is marked disconnected. Example: with buffers at 41 and 42
			// and getLiveImageindex at 42, it keeps waiting.
			while (liveImageindex[0] <= getLiveImageindex && liveImageindex[1] <= getLiveImageindex)
			{
				if (!IsTaskActive())
				{
					// live loop already stopped: break out, throw abort exception
					throw new CameraOperationAbortedException();
				}

				Thread.Sleep(1);
				if (cameraDisconnected)
				{
					log.Error("Camera is currently not available.");
					throw new Exception("Camera is currently not available.");
				}
			}
			int index = 0;
			// Takes the buffer with the higher image number; on a tie, buffer 0 is used.
			if (liveImageindex[1] > liveImageindex[0])
			{
				index = 1;
			}

			// Defaults to the processed-image buffer. Only the enhance-normal branch reads the
			// live buffer directly.
			IntPtr acqData = imageAllocated2;
			// While this lock is held, the callback cannot overwrite the chosen buffer, because it
			// skips any buffer whose lock it cannot take.
			lock (locksLiveImage[index])
			{

				// Recorded inside the lock, so the next call waits for a frame newer than this
				// one.
				getLiveImageindex = liveImageindex[index];
				if (liveOptimization == (int)DllCydaVia.ColorMatrixOptimization.CMO_ENHANCENORMAL)
				{
					acqData = imageAllocatedLive[index];
				}
				else if (liveOptimization == (int)DllCydaVia.ColorMatrixOptimization.CMO_DISABLED)
				{
					log.Debug("Start Execute IP function on " + index);
					// Runs processing with IntPtr.Zero as the output pointer, then copies the
					// whole live frame, header included, into imageAllocated2. The header is then
					// read from imageAllocated2.
					this.CydaVia_ExecuteIPFunction(liveContextData, IntPtr.Zero, imageAllocatedLive[index]);
					log.Debug("IP function executed");
					NativeMethods.memcpy(imageAllocated2, imageAllocatedLive[index], imageAllocatedLiveByteSize[index]);
				}
				else
				{
					log.Debug("Start Execute IP function on " + index);
					// Writes the processed image into imageAllocated2, which acqData already
					// points to.
					this.CydaVia_ExecuteIPFunction(liveContextData, imageAllocated2, imageAllocatedLive[index]);
					log.Debug("IP function executed");
				}


				// Reads the header from whichever buffer holds the result, and sets liveImagePtr
				// to the pixel data just past it.
				currentLiveImageHeader = this.ReadImageHeader(acqData, ref liveImagePtr);
				log.Debug("Image index =" + getLiveImageindex + " header index=" + currentLiveImageHeader.imageNumber);

				#region Set Parameters

				// The stream is described and filled only while live interruption on parameter
				// changes is off. A fresh parameter set is built from the header's exposure and
				// frame size plus the caller's pixel and orientation settings.
				if (!this.InterruptLiveOnParameterChange)
				{
					CameraParameterCollection newParameters = new CameraParameterCollection();
					// The header ROI sizes divided by the binning factors give the image width and
					// height. Example: a width of 2752 with binX 2 gives 1376 in newbinning.
					int newbinning = (int)(currentLiveImageHeader.roiWidth / currentLiveImageHeader.binX);
					int newHeight = (int)(currentLiveImageHeader.roiHeight / currentLiveImageHeader.binY);

					newParameters.HasExposureTime = true;
					// The header exposure is in microseconds; dividing by 1000 gives the
					// milliseconds the parameters use.
					newParameters.ExposureTime = currentLiveImageHeader.exposureTime / 1000.0;
					// When the header exposure differs from the last live exposure by more than
					// one increment, one frame is dropped for auto live. Example: a live setting
					// of 20000 and a header value of 25000 compare as 20 and 25 ms, a difference
					// of 5.
					if (Math.Abs((liveExposureTime / 1000) - newParameters.ExposureTime) > parameters.ExposureTimeIncrement)
						this.DropFramesForAutoLive(1);
					newParameters.SetAvailable("LiveImageFrame", true);

					Rect cameraRect = new Rect(0, 0, newbinning, newHeight);
					// Converts the camera-oriented size to image orientation, using a bound large
					// enough not to clip it.
					Rect imageRect = this.FromCameraToImageOrientation(parameters, cameraRect, new Rect(0, 0, 1000000, 1000000));

					newParameters.LiveImageFrame = imageRect;
					newParameters.SetAvailable("LiveImagePixelType", true);
					newParameters.LiveImagePixelType = parameters.LiveImagePixelType;
					newParameters.HasImageOrientation = true;
					newParameters.ImageOrientation = parameters.ImageOrientation;
					newParameters.HasCameraOrientation = true;
					newParameters.CameraOrientation = parameters.CameraOrientation;

					newParameters.SetAvailable("ImagePixelType", true);
					newParameters.ImagePixelType = parameters.LiveImagePixelType;
					newParameters.SetAvailable("ValidBits", true);
					newParameters.ValidBits = parameters.LiveValidBits;
					newParameters.SetAvailable("LiveValidBits", true);
					newParameters.LiveValidBits = parameters.LiveValidBits;
					newParameters.SetAvailable("CameraPixelAccuracy", true);
					newParameters.CameraPixelAccuracy = parameters.CameraPixelAccuracy;
					newParameters.SetAvailable("CameraPixelMaximum", true);
					newParameters.CameraPixelMaximum = parameters.CameraPixelMaximum;
					newParameters.SetAvailable("CameraPixelMinimum", true);
					newParameters.CameraPixelMinimum = parameters.CameraPixelMinimum;
					newParameters.SetAvailable("ValidPixelMaximum", true);
					// Derived from the live valid bits: 12 bits give (1 << 12) - 1 = 4095.
					newParameters.ValidPixelMaximum = (1 << parameters.LiveValidBits) - 1;

					// The stream is initialized with the new parameters. The metadata uses the
					// caller's parameters overlaid with the new ones, so values taken from the
					// header replace older settings.
					this.InitializeCameraStream(cameraImageStream, newParameters, true);
					CameraParameterCollection imageMetadataParameters = parameters.Clone();
					imageMetadataParameters.MergeParameters(newParameters);
					this.InitializeCameraImageMetadata(cameraImageStream, imageMetadataParameters, false);

					CameraImageData cameraDataPtr = cameraImageStream.DataHandle;
					try
					{
						// Copies Height times Stride bytes from the pixel data just past the
						// header into the stream's buffer, and stamps the stream with the current
						// UTC time.
						int cameraImageSize = cameraImageStream.Height * cameraImageStream.Stride;
						NativeMethods.memcpy(cameraDataPtr.ImageData, liveImagePtr, cameraImageSize);
						cameraImageStream.AcquisitionTime = DateTime.UtcNow;
					}
					finally
					{
						// The data handle is disposed even if the copy throws.
						if (cameraDataPtr != null)
							cameraDataPtr.Dispose();
					}
				}
				#endregion
			}
		}

		#region Acquistion

		/// <summary>
		/// Acquires one image into imageAllocated, giving the native call the current image data
		/// size rather than allocatedSize. It then copies allocatedSize bytes of pixel data,
		/// starting past the header, into the caller's buffer. With a hardware trigger, a watcher
		/// thread runs during the blocking call and stops the acquisition if the task ends first.
		/// The flag is raised and the thread joined before any exception can be thrown, so the
		/// watcher never outlives the call.
		/// </summary>
		protected internal override int CydaVia_AcquisitionEx(int cameraIndex, IntPtr imageDataPtr, int allocatedSize, DllCydaVia.ImageProcEx callback, IntPtr userParam)
		{
			int result = 0;
			int imgSize = 0;

			Thread acquisitionStopChecker = null;

			CheckResult(this.GetCurrentImageDataSize(cameraIndex, ref imgSize));

			if (HWTriggerEnabled == true)
			{
				acquisitionEnded = false;
				// start wait thread
				acquisitionStopChecker = new Thread(this.StopAcquisition);
				acquisitionStopChecker.Start();
			}

			if (is64Bit)
				result = DllCydaViaNG_64.McammAcquisitionEx(cameraIndex, imageAllocated, imgSize, callback, userParam);
			else
				result = DllCydaViaNG_32.McammAcquisitionEx(cameraIndex, imageAllocated, imgSize, callback, userParam);

			if (HWTriggerEnabled == true)
			{
				acquisitionEnded = true;
				acquisitionStopChecker.Join();
			}
			// An ended task takes precedence over the native result: the abort exception is thrown
			// whether the call succeeded or not.
			if (!IsTaskActive())
			{
				// acquisition already finished: break out, throw abort exception
				throw new CameraOperationAbortedException();
			}
			CheckResult(result);

			// reading the image header
			IntPtr img = IntPtr.Zero;
			// Only the returned pointer is used here; the header values themselves are discarded.
			ReadImageHeader(imageAllocated, ref img);

			NativeMethods.memcpy(imageDataPtr, img, allocatedSize);

			return result;
		}

		/// <summary>
		/// Like the single acquisition, it reads into imageAllocated and copies the pixels past the
		/// header to the caller. The header read and the copy happen whatever result the native
		/// call returned.
		/// </summary>
		protected internal override int CydaVia_IsFastAcquisitionReady(int cameraIndex, IntPtr imageDataPtr, int allocatedSize, bool startNext)
		{
			int result = 0;
			if (!is64Bit)
			{
				result = DllCydaViaNG_32.McammIsFastAcquisitionReady(cameraIndex, imageAllocated, 1000 * 18000, startNext);
			}
			else
			{
				result = DllCydaViaNG_64.McammIsFastAcquisitionReady(cameraIndex, imageAllocated, 1000 * 18000, startNext);
			}

			// reading the image header
			IntPtr img = IntPtr.Zero;
			ReadImageHeader(imageAllocated, ref img);

			NativeMethods.memcpy(imageDataPtr, img, allocatedSize);


			return result;
		}

		/// <summary>
		/// Each image buffer starts with an IMAGE_HEADER whose headerSize field gives the offset of
		/// the pixel data. imageData is set to the buffer start plus that offset; a header size of
		/// 512, for example, puts the pixels 512 bytes in.
		/// </summary>
		protected internal DllCydaVia.IMAGE_HEADER ReadImageHeader(IntPtr imageWithHeaderData, ref IntPtr imageData)
		{
			// reading the image header
			DllCydaVia.IMAGE_HEADER imgHeader = (DllCydaVia.IMAGE_HEADER)Marshal.PtrToStructure(imageWithHeaderData, typeof(DllCydaVia.IMAGE_HEADER));

			imageData = IntPtr.Add(imageWithHeaderData, (int)imgHeader.headerSize);

			return imgHeader;
		}
		#endregion

		#endregion

		/// <summary>
		/// Switches GPO 1 between source 4 and source 0. If that succeeds, it clears the output's
		/// delay and width with the requested polarity. It shares the GPO caches with the
		/// fast-acquisition signal setup, so whichever of the two ran last defines the output.
		/// </summary>
		protected internal override int CydaVia_TriggerReadyControl(int cameraIndex, bool autouse, bool invert)
		{
			int gpoSource = autouse ? 4 : 0;
			int ret = CydaVia_SetGPOSource(CameraId, TriggerReadyIndex, gpoSource);
			if (ret == 0)
			{
				ret = CydaVia_SetGPOSettings(CameraId, TriggerReadyIndex, 0, 0, invert);
			}

			return ret;
		}
		protected override bool HasTriggerReady()
		{
			return true;   // The CydaViaMR we have at hand supports the feature; for all other possible CydaViaMRs this must be checked
		}

		protected override bool HasCustomSignalsForFastAcquisition()
		{
			return true;
		}

		/// <summary>
		/// Called before a sequence so that the next image's timestamp becomes the new zero point.
		/// </summary>
		protected override void InitTimeStamp()
		{
			startDateTime = DateTime.UtcNow;
			firstTimeStamp = true;
		}

		/// <summary>
		/// Takes the buffer number from the image header and converts the hardware timestamp into a
		/// wall-clock time. The first header after InitTimeStamp sets the zero point. Each later
		/// unit of difference adds ten ticks, one microsecond, to startDateTime. Example: a
		/// difference of 1500000 adds 15000000 ticks, 1.5 seconds.
		/// </summary>
		protected override void GetImageInfo(IntPtr img, ref int currbufnr, ref DateTime time)
		{
			IntPtr imageIntPtr = IntPtr.Zero;
			DllCydaVia.IMAGE_HEADER imgHeader = ReadImageHeader(img, ref imageIntPtr);
			currbufnr = (int)imgHeader.imageNumber;
			if (firstTimeStamp == true)
			{
				firstTimeStampValue = imgHeader.timestamp;
				firstTimeStamp = false;
			}
			// ts only feeds the debug message, showing the elapsed time as minutes, seconds and
			// milliseconds.
			DateTime ts = new DateTime();
			ts = ts.AddTicks((long)(imgHeader.timestamp - firstTimeStampValue) * 10);
			time = startDateTime.AddTicks((long)(imgHeader.timestamp - firstTimeStampValue) * 10);

			if (log.IsDebugEnabled)
			{
				log.Debug("Current buffer=" + currbufnr + " " + ts.Minute + " min " + ts.Second + " s " + ts.Millisecond + " ms");
			}
		}

		/// <summary>
		/// Applies the base parameters first. It then sends the target temperature only when that
		/// value is available and differs from the cached one, and finally applies the LED
		/// intensities.
		/// </summary>
		protected override void SetParameters(CameraParameterCollection parameters)
		{
			base.SetParameters(parameters);
			bool ttempHasChanged = parameters.IsAvailable("TargetTemperature") &&
											 this.IsParameterValueNew(parameters, "TargetTemperature");
			if (ttempHasChanged)
			{
				CheckResult(this.CydaVia_SetTargetTemperature(CameraId, (int)parameters.TargetTemperature));
			}
			SetLEDIntensity(parameters);
		}

		/// <summary>
		/// The requested rate is not used here; only ExposureDelay is reset.
		/// </summary>
		protected override void AdjustLiveFrameRate(double frameRate, CameraParameterCollection parameters)
		{
			//Ensure absolute synchronous from GUI and controller requests, but neither the internal setup nor a HW trigger configuration is available
			ExposureDelay = 0.0;
		}

		/// <summary>
		/// Applies the driver-specific values, then calls base.SetCameraValues, and handles the
		/// readout port only after that call. LED intensities, frame timing, live interruption,
		/// tile adjustment and compression are each sent only when their values changed.
		/// </summary>
		protected override void SetCameraValues(CameraParameterCollection parameters, bool forLive)
		{
			bool liveInterruptionHasChanged = this.IsParameterValueNew(parameters, LiveInterruptionParameterKey);
			bool frameTimeHasChanged = this.IsParameterValueNew(parameters, FrameTimeParameterKey);
			double frameTime = PropertyConverter.GetDoubleFromInvariantString(parameters.Value(FrameTimeParameterKey), 0);

			bool tileAdjustHasChanged = this.IsParameterValueNew(parameters, TileAdjustmentParameterKey);
			bool compressionHasChanged = this.IsParameterValueNew(parameters, CompressionParameterKey);
			bool readoutPortHasChanged = this.IsParameterValueNew(parameters, "ReadoutPort");

			SetLEDIntensity(parameters);
			// With a target rate present, live mode with adjustment on, or any multi-camera setup,
			// turns the target into a whole-millisecond interval: 12.5 fps gives 80 ms. The
			// interval is sent only when it moves by more than 10 ms, so 80 following 85 is
			// skipped. In all other cases, the FrameTime parameter is sent once it differs from
			// the current interval by at least 1 ms.
			if (parameters.HasFrameRateTarget && parameters.HasAdjustFrameRate)
			{
				if ((forLive && parameters.AdjustFrameRate) || (forLive && parameters.MultiCameraSetupSize != 1))
				{
					double targetRate = parameters.FrameRateTarget;
					if (parameters.MultiCameraSetupSize != 1)
					{
						// Multi-camera setups cap the target at a rate that grows with binning and
						// with a smaller frame.
						double by2DiagFrameRate = GetMaxLiveDualCamFrameRate(parameters);
						targetRate = Math.Min(by2DiagFrameRate, targetRate);
					}
					int frameInterval = (int)(1000.0 / targetRate);
					if (Math.Abs(currentFrameInterval - frameInterval) > 10)
					{
						currentFrameInterval = frameInterval;
						CheckResult(CydaVia_SetFrameTime(CameraId, currentFrameInterval));
					}
				}
				else
				{
					if (Math.Abs(currentFrameInterval - frameTime) >= 1)
					{
						currentFrameInterval = (int)frameTime;
						CheckResult(CydaVia_SetFrameTime(CameraId, frameTime));
					}
				}
			}
			else if (frameTimeHasChanged)
			{
				// Without frame rate targets, FrameTime is sent whenever it changed. Its fraction
				// is passed to the camera but dropped from currentFrameInterval.
				currentFrameInterval = (int)frameTime;
				CheckResult(CydaVia_SetFrameTime(CameraId, frameTime));
			}



			// A value that cannot be parsed counts as true, so live is then interrupted on
			// parameter changes.
			if (liveInterruptionHasChanged)
			{
				//Take the live interruption
				this.InterruptLiveOnParameterChange = PropertyConverter.GetBooleanFromString(parameters.Value(LiveInterruptionParameterKey), true);
			}

			if (tileAdjustHasChanged)
			{
				// A value that cannot be parsed is sent as 0. The choices created in Initialize
				// are 0, 1 and 2.
				CheckResult(CydaVia_SetTileAdjustmentMode(CameraId, PropertyConverter.GetInt32FromString(parameters.Value(TileAdjustmentParameterKey), 0)));
			}

			if (compressionHasChanged)
			{
				bool enableCompression = PropertyConverter.GetBooleanFromString(parameters.Value(CompressionParameterKey), false);
				CheckResult(this.CydaVia_Enable8bitCompression(CameraId, enableCompression));
			}

			base.SetCameraValues(parameters, forLive);

			//Both readout mode based parameter and dual/quad port parameter may be changed simultaneously by the acquisition setup dialog
			if (parameters.HasReadoutPort)
			{
				// An explicit port maps to a mode: 4 to mode 2, 2 to mode 1, and anything else to
				// mode 0. The mode is set only when the port changed, and the readout mode label
				// and readout time are refreshed at the same time.
				int readoutPort = parameters.ReadoutPort;
				int mode = 0;
				if (readoutPortHasChanged)
				{
					if (readoutPort == 4)
						mode = 2;
					else if (readoutPort == 2)
						mode = 1;
					CheckResult(CydaVia_SetReadoutMode(CameraId, mode));
					currentReadoutMode = mode;
					parameters.SetValue(ReadoutModeParameterKey, GetReadoutModeString(mode));
					//Update the readout time
					this.GetReadoutTime(parameters);
				}
				// the auto mode calculating the application requested will be performed in multiple and single shoot
				// not in the live, because the readout port is read with the first frame of the life view (4000/cycletime)
				//But to be more user friendly, in case of changing the parameters, the modus is changed in all modi
				// the 200% NightVision mode is an exception, because of the long readoutime and the light conditions at this mode
				//(Cycletime 100µs Readouttime 60000µs)
				if (readoutPort == 0)
				{
					// In live mode, the Auto port only ever raises the port count. A dual-port
					// camera in single mode moves to mode 1, and a quad-port camera not in quad
					// mode moves to mode 2.
					if (forLive)
					{
						if (hasDualPort && currentReadoutMode == (int)DllCydaVia.ReadoutMode.SinglePortReadout ||
							hasQuadPort && currentReadoutMode != (int)DllCydaVia.ReadoutMode.QuadPortReadout)
						{
							if (hasQuadPort)
								mode = 2;
							else
								mode = 1;
							CheckResult(CydaVia_SetReadoutMode(CameraId, mode));
							currentReadoutMode = mode;
							parameters.SetValue(ReadoutModeParameterKey, GetReadoutModeString(mode));
						}
					}
					else
					{
						// Outside live mode, the port is chosen from the shortest exposure, but
						// only while updateReadoutMode is set.
						if (updateReadoutMode)
						{
							int readoutTime = 0;
							int smallestCycleTime = 0;
							// Finds the shortest exposure in milliseconds and converts it to whole
							// microseconds for comparison with the readout time.
							double minCycleTime = parameters.ExposureTimes[0];
							foreach (double et in parameters.ExposureTimes)
							{
								double t = (double)et;
								if (minCycleTime > t)
									minCycleTime = t;
							}
							// convert to microsecs
							smallestCycleTime = (int)(minCycleTime * 1000);

							CheckResult(CydaVia_GetCurrentReadoutTime(CameraId, ref readoutTime));
							mode = currentReadoutMode;

							// if currently in single port mode and we think readout time is larger than available cycle time, apply dual port after setting it to single port again
							if (readoutTime > smallestCycleTime)
							{
								// Stepping up: from single port it moves to dual when available,
								// sets that mode and reads the new readout time. If the readout
								// still exceeds the shortest exposure, or the camera was already
								// in dual mode, quad is chosen when available. Example: readout
								// 30000 against 20000 in single mode gives dual; a new readout of
								// 15000 keeps dual.
								if (currentReadoutMode == (int)DllCydaVia.ReadoutMode.SinglePortReadout || currentReadoutMode == (int)DllCydaVia.ReadoutMode.DualPortReadout)
								{
									if (currentReadoutMode == (int)DllCydaVia.ReadoutMode.SinglePortReadout)
									{
										if (hasDualPort)
											mode = (int)DllCydaVia.ReadoutMode.DualPortReadout;
										CheckResult(CydaVia_SetReadoutMode(CameraId, mode));
										CheckResult(CydaVia_GetCurrentReadoutTime(CameraId, ref readoutTime));
									}
									if (readoutTime > smallestCycleTime && hasQuadPort)
										mode = (int)DllCydaVia.ReadoutMode.QuadPortReadout;
								}
							}
							// Stepping down happens when the readout time is under half the
							// shortest exposure and the mode is not single. Quad drops to single
							// if four times the readout still fits, and to dual otherwise; dual
							// drops to single. currentReadoutMode still holds the old mode here.
							// Example: quad with readout 4000 and exposure 20000 gives 16000 <
							// 20000, so single port.
							if (readoutTime * 2 < smallestCycleTime && currentReadoutMode != (int)DllCydaVia.ReadoutMode.SinglePortReadout)
							{
								if (currentReadoutMode == (int)DllCydaVia.ReadoutMode.QuadPortReadout)
								{
									if (readoutTime * 4 < smallestCycleTime)
										mode = (int)DllCydaVia.ReadoutMode.SinglePortReadout;
									else
										mode = (int)DllCydaVia.ReadoutMode.DualPortReadout;

								}
								else
									mode = (int)DllCydaVia.ReadoutMode.SinglePortReadout;
							}

							// Goes through the caching wrapper, so an unchanged mode costs no
							// native call. The label and readout time are refreshed either way.
							CheckResult(CydaVia_SetReadoutMode(CameraId, mode));
							currentReadoutMode = mode;
							parameters.SetValue(ReadoutModeParameterKey, GetReadoutModeString(mode));
							//Update the readout time
							this.GetReadoutTime(parameters);
						}
					}
				}
			}
		}

		#endregion

		#region Callback function
		/// <summary>
		/// Registered with the native library in the constructor. A bus reset only marks the camera
		/// as not connected.
		/// </summary>
		protected void OnBusreset(IntPtr userparam)
		{
			IsConnected = false;
		}

		/// <summary>
		/// Starts live streaming: turns camera buffering off, registers the processing context and
		/// frame callback, starts continuous acquisition, and resets all three live frame counters
		/// to 0.
		/// </summary>
		protected override void StartLiveCoreInternal()
		{

			int frameBufferSize = 0;
			int frameBytesize = 0;

			CheckResult(CydaVia_SetCameraBuffering(CameraId, false));
			CheckResult(CydaVia_GetIPInfo(CameraId, ref liveContextData, ref frameBufferSize, liveAcquisitionCallback, ref frameBytesize));

			CheckResult(CydaVia_StartContinuousAcquisition(CameraId, 0, IntPtr.Zero));
			liveImageindex[0] = getLiveImageindex = liveImageindex[1] = 0;


		}

		/// <summary>
		/// Continuous acquisition runs with the normal color matrix and camera buffering on.
		/// liveOptimization is updated with every change so that GetLiveImageCore takes the
		/// matching processing path.
		/// </summary>
		protected override void PrepareStartContinousAcquisition()
		{
			CheckResult(CydaVia_SetCameraBuffering(CameraId, true));
			CydaVia_SetColorMatrixOptimizationMode(CameraId, (int)DllCydaVia.ColorMatrixOptimization.CMO_NORMAL);
			liveOptimization = (int)DllCydaVia.ColorMatrixOptimization.CMO_NORMAL;
		}

		/// <summary>
		/// Restores the enhance-normal color matrix that InitializeSpecificModes sets, together
		/// with its copy in liveOptimization.
		/// </summary>
		protected override void EndContinousAcquisition()
		{
			CydaVia_SetColorMatrixOptimizationMode(CameraId, (int)DllCydaVia.ColorMatrixOptimization.CMO_ENHANCENORMAL);
			liveOptimization = (int)DllCydaVia.ColorMatrixOptimization.CMO_ENHANCENORMAL;
		}

		/// <summary>
		/// Stops the live mode on the CydaViaMR
		/// </summary>
		protected override void StopLiveCore(CameraParameterCollection parameters)
		{
			// Stops streaming, then turns camera buffering back on after StartLiveCoreInternal
			// turned it off.
			log.Debug(Name + " StopLiveCore() - begin");

			CydaVia_StopContinuousAcquisition(CameraId);
			CheckResult(CydaVia_SetCameraBuffering(CameraId, true));

			IsFastAcquisitionActive = false;

			log.Debug(Name + " StopLiveCore() - end");
		}

		/// <summary>
		/// Reports the maximum frame size for a binning from the cached tables. A binning absent
		/// from the table gives 0 by 0.
		/// </summary>
		protected override void ValidateMaxFrameSize(int binning, ref Size size, bool isRGB)
		{
			NativeMethods.RECT maxSize = this.GetAPIMaxFrame(binning, isRGB);
			size.Width = maxSize.Width;
			size.Height = maxSize.Height;
		}

		/// <summary>
		/// Validates a frame with the camera, converting it to absolute coordinates and back.
		/// Example: origin (8, 4) with a frame at (10, 20), 100 wide and 50 high, is sent as (18,
		/// 24, 118, 74). Repeated requests are answered from a three-slot cache.
		/// </summary>
		protected override void ValidateFrame(int binning, double scale, ref Rect frame, bool color)
		{
			StopwatchTracer sw = new StopwatchTracer();
			sw.Start();

			//Just use the same frame again if it is the same as the last time the function was called
			//Can happens with live changes that only affect the live image size. Then we don't want the
			//single frame to jump around its values.
			int arrayIndex = 0;
			// Searches the three cached results for this binning. A frame equal to an earlier
			// result is returned unchanged, and a frame equal to an earlier request is replaced by
			// the result that request produced. Unused slots hold binning 0, so they can only
			// match a binning of 0.
			foreach (int arrayBinning in lastValidBinnings)
			{
				if (arrayBinning == binning)
				{
					if (lastValidFrames[arrayIndex] == frame)
					{
						return;
					}

					if (lastValidatedFrames[arrayIndex] == frame)
					{
						frame = new Rect(lastValidFrames[arrayIndex].Left, lastValidFrames[arrayIndex].Top, lastValidFrames[arrayIndex].Width, lastValidFrames[arrayIndex].Height);
						return;
					}
				}
				arrayIndex++;
			}


			Rect absoluteFrame = new Rect(frame.Left, frame.Top, frame.Width, frame.Height);
			// The request is stored in the slot before validation and the result after it, both at
			// the same validIndex.
			lastValidatedFrames[validIndex] = frame;

			// getting the api max frame which is not 0,0 in the top left corner
			NativeMethods.RECT nativeMaxFrame = this.GetAPIMaxFrame(binning, color);

			//Calculate everything as a absolute camera position
			NativeMethods.RECT r = new NativeMethods.RECT(nativeMaxFrame.Left + (int)frame.Left, nativeMaxFrame.Top + (int)frame.Top, nativeMaxFrame.Left + (int)frame.Left + (int)frame.Width, nativeMaxFrame.Top + (int)frame.Top + (int)frame.Height);
			// The native validation adjusts r in place; the adjusted r is then converted back to
			// coordinates relative to the maximum frame.
			this.CydaVia_ValidateFrameSize(CameraId, ref r, binning);

			// calculating the validate maximum frame
			frame = new Rect(r.Left - nativeMaxFrame.Left, r.Top - nativeMaxFrame.Top, r.Width, r.Height);

			lastValidFrames[validIndex] = frame;
			lastValidBinnings[validIndex] = binning;

			// Advances the slot and wraps after 2, so the three most recent validations stay
			// cached.
			validIndex++;
			if (validIndex == 3)
				validIndex = 0;

			sw.Stop();
			log.Debug("Validate ROI: " + sw.ElapsedMilliseconds);
		}

		/// <summary>
		/// Reads the readout time in microseconds and stores it as truncated whole milliseconds:
		/// 30500 gives 30.
		/// </summary>
		protected override void GetReadoutTime(CameraParameterCollection parameters)
		{
			int readoutTime = 0;
			this.CheckResult(this.CydaVia_GetCurrentReadoutTime(CameraId, ref readoutTime));
			parameters.SetValue(ReadoutTimeParameterKey, PropertyConverter.GetInvariantStringFromInt32(readoutTime / 1000));
		}

		/// <summary>
		/// Returns 2^6 = 64 for every value of cameraValidBits.
		/// </summary>
		protected override int GetCydaViaBias(int cameraValidBits)
		{
			//// Notes (currently unused for 12bit cameras, which require 255 as DL due to a different logic)
			////bit 12 if 800 gain; 128 if 1600 gain, 64 if 3200 gain,
			////bit 14 if 800 gain; 512 if 1600 gain, 256  if 3200 gain,

			return (int)Math.Pow(2, 6);
		}

		/// <summary>
		/// Accepts one to eight exposure times in milliseconds and rounds each to microseconds:
		/// 12.3456 gives 12346. During a fast acquisition, only the first time is set. Otherwise
		/// time i goes into parameter set i, set 0 is selected again, and the count is set to the
		/// number of times. Example: three times fill sets 0 to 2 and the count becomes 3.
		/// </summary>
		protected override void SetExposureTimes(double[] exposureTimes)
		{
			log.DebugFormat("{0}.SetExposureTimes - {1} element", Name, exposureTimes.Length);
			if (exposureTimes.Length > 8 || exposureTimes.Length < 1)
			{
				throw new InvalidOperationException(string.Format("{0}: Cannot set exposure time sequence with more than 8 exposure times or less than one (eposure times are [{1}]).", Name, string.Join(";", exposureTimes)));
			}
			// the api seems to have problems after initializing the fast acquisition with an exposure time sequence (even with only one exposure time)
			// has to be changed
			if (IsFastAcquisitionActive == true)
			{
				CheckResult(CydaVia_SetExposure(CameraId, (int)(0.5 + exposureTimes[0] * 1000)));
			}
			else
			{
				for (int i = 0; i < exposureTimes.Length; i++)
				{
					CheckResult(CydaVia_SetSelectedParameterSet(CameraId, i));
					CheckResult(CydaVia_SetExposure(CameraId, (int)(0.5 + exposureTimes[i] * 1000)));
				}
				CheckResult(CydaVia_SetSelectedParameterSet(CameraId, 0));
				CheckResult(CydaVia_SetParameterSetCount(CameraId, exposureTimes.Length));
			}
		}

		/// <summary>
		/// Sends the exposure in microseconds, rounded as in SetExposureTimes. The same microsecond
		/// value is kept for the header comparison in GetLiveImageCore.
		/// </summary>
		protected override void SetLiveExposureTime(double liveExposureTime)
		{
			int exposureTime = (int)(0.5 + liveExposureTime * 1000);

			CheckResult(CydaVia_SetExposure(CameraId, exposureTime));

			this.liveExposureTime = exposureTime;
		}

		/// <summary>
		/// Auto live mode forces interruption on parameter changes. Exposure is restored after live
		/// only when interruption is off.
		/// </summary>
		protected override void StartLive(CameraParameterCollection parameters)
		{
			if (parameters.LiveMode == (int)DllCydaVia.LiveMode.auto)
			{
				this.InterruptLiveOnParameterChange = true;
			}

			RestoreExposureAfterLive = !this.InterruptLiveOnParameterChange;

			base.StartLive(parameters);
		}

		/// <summary>
		/// Three fixed gain steps labeled 1x, 2x and 3x with indices 0 to 2. The last two numbers
		/// of each entry form adjoining ranges: 0 to 80, 81 to 200 and 201 to 270.
		/// </summary>
		protected override AnalogGainHandling.GainSetting[] GetGainSettings()
		{
			// This is different from the old CydaVia im percentage
			AnalogGainHandling.GainSetting[] ags = new AnalogGainHandling.GainSetting[]{
				new AnalogGainHandling.GainSetting(0,"1x",0,0,80),
				new AnalogGainHandling.GainSetting(1,"2x",167,81,200),
				new AnalogGainHandling.GainSetting(2,"3x",266,201,270)
			};

			return ags;
		}

		/// <summary>
		/// Returns false and leaves both voltages unchanged.
		/// </summary>
		protected override bool GetNirModeParameter(ref int nir_mode_voltage, ref int vis_mode_voltage)
		{
			return false;
		}

		/// <summary>
		/// Builds the model suffix from the model query and the color mode: the model number string
		/// followed by m for mono and c otherwise. The query also refreshes isModel506.
		/// </summary>
		protected override string GetModelSubString()
		{
			string model = "c";

			if (CamInfo.ColorMode == DllCydaVia.ColorMode.BW)
				model = "m";
			string con = " ";
			this.CydaVia_IsCydaVia506(CameraId, ref isModel506);
			if (isModel506)
				con = "506" + model;
			else
				con = "503" + model;
			return con;
		}

		protected override string GetModelFirstSubString()
		{
			return "Cydavia";
		}

		protected override bool CanPerformContinuousAcquisition()
		{
			return true;
		}

		/// <summary>
		/// Returns the same pixel distance for both axes, whatever the binning or model.
		/// </summary>
		protected override Size GetCameraPixelDistances()
		{
			// for cydavia503: dimensions: 2752 x 2208 @4.54µm pixel size; 1280x1024 @ 7.16µm pixel size 
			// The pixel distance is given by a formular: 12525 µm / (diagonal size)
			return new Size(4.54, 4.54);
		}

		protected override ZisRawCompression GetRawImageDecoderId()
		{
			return ZisRawCompression.CydaViaNGRawImage;
		}

		#endregion

		#region Resolutions

		/// <summary>
		/// Builds the resolution lists from the binning tables, so InitBinningsFrameSize runs first
		/// (it does nothing if already done). Mono cameras get one entry named after the maximum
		/// size, such as 2752x2208. Color cameras get Fast and High entries in both lists, with
		/// mono binnings in the mono list and color binnings in the color list.
		/// </summary>
		protected override void GetResolutions(ref List<ResolutionSetting> mono_resolutions, ref List<ResolutionSetting> color_resolutions)
		{

			InitBinningsFrameSize();

			Size max = this.GetMaximumFrameSize();

			//For it is no API function to get all possible binnings
			int[] b_arr = new int[maxFramesBW.Count];
			maxFramesBW.Keys.CopyTo(b_arr, 0);
			if (CamInfo.ColorMode == DllCydaVia.ColorMode.BW)
			{
				mono_resolutions.Add(new ResolutionSetting(b_arr, b_arr, max.Width.ToString() + "x" + max.Height.ToString(), (int)DllCydaVia.ResolutionModes.Full, max, false));
			}
			if (CamInfo.ColorMode == DllCydaVia.ColorMode.RGB)
			{
				mono_resolutions.Add(new ResolutionSetting(b_arr, b_arr, "Fast", (int)DllCydaVia.ResolutionModes.Fast, max, false));
				mono_resolutions.Add(new ResolutionSetting(b_arr, b_arr, "High", (int)DllCydaVia.ResolutionModes.High, max, false));
				//For it is no API function to get all possible binnings
				int[] b_arr2 = new int[maxFramesColor.Count];
				maxFramesColor.Keys.CopyTo(b_arr2, 0);
				color_resolutions.Add(new ResolutionSetting(b_arr2, b_arr2, "Fast", (int)DllCydaVia.ResolutionModes.Fast, max, false));
				color_resolutions.Add(new ResolutionSetting(b_arr2, b_arr2, "High", (int)DllCydaVia.ResolutionModes.High, max, false));
			}
		}
		#endregion
		#region Other Functions
		/// <summary>
		/// Fixed live speed tables: mono binnings 1, 2 and 4, color binnings 1, 3 and 5, and
		/// resolution arrays of three zeros.
		/// </summary>
		protected override void GetLiveSpeedSettings(ref int[] mono_resolutions, ref int[] mono_binnings, ref int[] color_resolutions, ref int[] color_binnings)
		{
			mono_resolutions = new int[3];
			mono_binnings = new int[3] { 1, 2, 4 };
			color_resolutions = new int[3];
			color_binnings = new int[3] { 1, 3, 5 };
		}

		/// <summary>
		/// Squares the binning value for mono images and uses it unchanged for color. Mono is
		/// assumed when no color mode is given. Example: a value of 2 gives 4 for mono and 2 for
		/// color.
		/// </summary>
		protected override double GetRelativeIntensity(int resolutionModeindex, int binningFactor, CameraParameterCollection parameters)
		{
			double resolutionModeBinningFactor = GetBinningValueByMode(resolutionModeindex, binningFactor);
			bool isMono = !parameters.HasColorMode || parameters.ColorMode != CameraParameterCollection.RGBColorMode;
			if (isMono)
			{
				return resolutionModeBinningFactor * resolutionModeBinningFactor;
			}
			return resolutionModeBinningFactor;
		}

		#region Initialize/Live

		/// <summary>
		/// Runs base initialization, applies the fixed trigger, color matrix and anti-glow modes,
		/// and then builds the driver-specific parameters. locksLiveImage is created here, so the
		/// live callback and GetLiveImageCore must not run before Initialize.
		/// </summary>
		protected override void Initialize(CameraParameterCollection parameters)
		{
			// Missed frames abort an acquisition by default, and the parameters expose that
			// setting as available, enabled and on.
			optionAbortOnMissedFrames = true;
			base.Initialize(parameters);

			InitializeSpecificModes();

			this.CydaVia_IsCydaVia506(CameraId, ref isModel506);
			if (isModel506)
				DisplayName = "Cydavia 506";
			else
				DisplayName = "Cydavia 503";
			// Example: a model index of 1 gives the display name followed by " #2".
			if (CameraModelIndex > 0)
			{
				DisplayName = DisplayName + " #" + (CameraModelIndex + 1);
			}
			// One lock object per live buffer, shared by the callback, which only tries each lock,
			// and GetLiveImageCore, which waits for it.
			locksLiveImage = new object[2];
			locksLiveImage[0] = new object();
			locksLiveImage[1] = new object();


			parameters.HasAbortOnMissedFrames = true;
			parameters.IsAbortOnMissedFramesEnabled = true;
			parameters.AbortOnMissedFrames = true;

			// Limits the shutter open delay to -1024 through 1024. Negative values take the GPO
			// path in the shutter delay wrapper.
			parameters.MinShutterOpenDelay = -1024;
			parameters.MaxShutterOpenDelay = 1024;

			InterruptLiveOnParameterChange = false;
			originalLiveInterruption = false;

			// Frame time is a addition   parameter we need for expose shutter in live mode
			CameraParameterCollection.CreateStandardParameter(parameters, FrameTimeParameterKey, (double)0);
			// Frame time is a double in milliseconds from 0 to 5000, with default 0.
			// SetCameraValues sends it when it changes, or when no frame rate target applies and
			// it differs from the current interval.
			parameters.SetType(FrameTimeParameterKey, ParameterType.Double);
			parameters.SetLabelInSection(FrameTimeParameterKey, CameraParameterCollection.AcquireSectionKey(), "Frame time (ms)");
			parameters.SetGuiHint(FrameTimeParameterKey, GuiHintType.Text);
			parameters.SetEnabled(FrameTimeParameterKey, true);
			parameters.SetValue(FrameTimeParameterKey, PropertyConverter.GetInvariantStringFromDouble(0));
			parameters.SetDefaultValue(FrameTimeParameterKey, PropertyConverter.GetInvariantStringFromDouble(0));
			parameters.SetMinimum(FrameTimeParameterKey, PropertyConverter.GetInvariantStringFromDouble(0));
			parameters.SetMaximum(FrameTimeParameterKey, PropertyConverter.GetInvariantStringFromDouble(5000));
			parameters.SetMode(FrameTimeParameterKey, ParameterMode.Normal);

			//This Parameter returns the readout
			CameraParameterCollection.CreateStandardParameter(parameters, ReadoutTimeParameterKey, (double)0);
			// Readout time is display-only. GetReadoutTime writes the camera's value in whole
			// milliseconds whenever the readout mode changes.
			parameters.SetType(ReadoutTimeParameterKey, ParameterType.Double);
			parameters.SetLabelInSection(ReadoutTimeParameterKey, CameraParameterCollection.AcquireSectionKey(), "Readout time(ms)");
			parameters.SetGuiHint(ReadoutTimeParameterKey, GuiHintType.Label);
			parameters.SetEnabled(ReadoutTimeParameterKey, false);
			parameters.SetValue(ReadoutTimeParameterKey, PropertyConverter.GetInvariantStringFromDouble(0));
			parameters.SetDefaultValue(ReadoutTimeParameterKey, PropertyConverter.GetInvariantStringFromDouble(0));
			parameters.SetMinimum(ReadoutTimeParameterKey, PropertyConverter.GetInvariantStringFromDouble(0));
			parameters.SetMaximum(ReadoutTimeParameterKey, PropertyConverter.GetInvariantStringFromDouble(1000));
			parameters.SetReadonly(ReadoutTimeParameterKey, true);

			// These port capabilities decide whether the readout mode and readout port parameters
			// exist at all.
			CheckResult(CydaVia_HasReadoutMode(CameraId, (int)DllCydaVia.ReadoutMode.DualPortReadout, ref hasDualPort));
			CheckResult(CydaVia_HasReadoutMode(CameraId, (int)DllCydaVia.ReadoutMode.QuadPortReadout, ref hasQuadPort));

			if (hasDualPort || hasQuadPort)
			{
				CameraParameterCollection.CreateStandardParameter(parameters, ReadoutModeParameterKey);
				parameters.SetType(ReadoutModeParameterKey, ParameterType.Choice);
				parameters.SetLabelInSection(ReadoutModeParameterKey, CameraParameterCollection.AcquireSectionKey(), "Readout mode");
				parameters.SetGuiHint(ReadoutModeParameterKey, GuiHintType.Label);
				parameters.SetEnabled(ReadoutModeParameterKey, false);
				parameters.SetReadonly(ReadoutModeParameterKey, true);
				parameters.SetMode(ReadoutModeParameterKey, ParameterMode.Normal);
			}

			if (hasDualPort || hasQuadPort)
			{
				parameters.HasReadoutPort = true;
				CheckResult(CydaVia_GetCurrentReadoutMode(CameraId, ref currentReadoutMode));
				string labelText = Localizer.Instance.GetString("CameraControl_ReadoutPort", "Readout Port");
				parameters.SetLabelInSection("ReadoutPort", CameraParameterCollection.AcquireSectionKey(), labelText);

				CameraItemCollection ports = new CameraItemCollection();
				// Quad port, if present, is listed first and becomes the default. Dual becomes the
				// default only when quad is absent. Auto is always added last and ends up as both
				// the default and the current value, so the port is chosen automatically until the
				// user picks one.
				if (hasQuadPort)
				{
					ports.Add(new CameraItem(4, "4 Port"));
					parameters.SetDefaultValue("ReadoutPort", PropertyConverter.GetInvariantStringFromInt32(4));
					parameters.ReadoutPort = 4;
				}
				if (hasDualPort)
				{
					ports.Add(new CameraItem(2, "2 Port"));
					if (ports.Count == 1)
					{
						parameters.SetDefaultValue("ReadoutPort", PropertyConverter.GetInvariantStringFromInt32(2));
						parameters.ReadoutPort = 2;
					}
				}
				ports.Add(new CameraItem(1, "1 Port"));
				if (ports.Count == 1)
				{
					parameters.SetDefaultValue("ReadoutPort", PropertyConverter.GetInvariantStringFromInt32(1));
					parameters.ReadoutPort = 1;
				}

				if (hasDualPort || hasQuadPort)
				{
					ports.Add(new CameraItem(0, "Auto"));
					parameters.SetDefaultValue("ReadoutPort", PropertyConverter.GetInvariantStringFromInt32(0));
					parameters.SetValue("ReadoutPort", PropertyConverter.GetInvariantStringFromInt32(0));
				}
				parameters.ReadoutPortListItems = ports;
				parameters.SetEnabled("ReadoutPort", true);
			}

			CameraParameterCollection.CreateStandardParameter(parameters, CurrentPowerStateParameterKey, String.Empty);
			parameters.SetLabelInSection(CurrentPowerStateParameterKey, CameraParameterCollection.AcquireSectionKey(), Localizer.Instance.GetString("CameraControl_Cooling", "Cooling"));
			parameters.SetGuiHint(CurrentPowerStateParameterKey, GuiHintType.Label);
			parameters.SetEnabled(CurrentPowerStateParameterKey, false);
			parameters.SetReadonly(CurrentPowerStateParameterKey, true);
			// The Cooling label shows Active only when forceCooling is set, regardless of powerOn.
			bool powerOn = false;
			bool autoPower = false;
			bool forceCooling = false;
			this.CydaVia_GetCurrentPowerState(CameraId, ref powerOn, ref autoPower, ref forceCooling);
			log.Info("PowerOn=" + powerOn);
			string powerStateString = (forceCooling == true) ? Localizer.Instance.GetString("CameraControl_Active", "Active") : Localizer.Instance.GetString("CameraControl_Inactive", "Inactive");
			parameters.SetValue(CurrentPowerStateParameterKey, powerStateString);

			// Builds the binning tables here so that frame validation and the resolution lists can
			// use them.
			InitBinningsFrameSize();

			CameraItemCollection adjustList = new CameraItemCollection();
			adjustList.Add(new CameraItem(0, "Off"));
			adjustList.Add(new CameraItem(1, "Linear"));
			adjustList.Add(new CameraItem(2, "Bilinear"));

			// Offers Off, Linear and Bilinear. The parameter is created with 0, but both it and
			// the camera are then set to 1, which is also the default.
			CameraParameterCollection.CreateStandardParameter(parameters, TileAdjustmentParameterKey, 0, adjustList);
			parameters.SetGuiHint(TileAdjustmentParameterKey, GuiHintType.ComboBox);
			parameters.SetEnabled(TileAdjustmentParameterKey, true);
			parameters.SetValue(TileAdjustmentParameterKey, PropertyConverter.GetInvariantStringFromInt32(1));
			CheckResult(CydaVia_SetTileAdjustmentMode(CameraId, 1));
			parameters.SetDefaultValue(TileAdjustmentParameterKey, PropertyConverter.GetInvariantStringFromInt32(1));
			parameters.SetMode(TileAdjustmentParameterKey, ParameterMode.Normal);

			parameters.HasTemperature = true;
			parameters.IsTemperatureEnabled = false;
			parameters.SetReadonly("Temperature", true);
			double temp = 0.0;
			// The current temperature also seeds the black reference temperature, so a black
			// reference taken right away is judged against this value.
			this.CheckResult(CydaVia_GetCurrentTemperature(CameraId, ref temp));
			parameters.Temperature = temp;
			currentTemperature = temp;
			currentBlackReferenceTemperature = temp; // set default black reference temperature to current sensor temperature

			StartTemperatureUpdateTask();


			int ttemp = 0;
			int minTemp = 0;
			int maxTemp = 0;
			parameters.HasTargetTemperature = true;
			parameters.SetMode("TargetTemperature", ParameterMode.ReadWrite);
			parameters.IsTargetTemperatureEnabled = false;
			// The target temperature is reset on the camera and read back, so the parameter and
			// its default show the camera's reset value, within the reported range.
			this.CheckResult(CydaVia_GetSensorTemperatureRange(CameraId,
							 ref minTemp, ref maxTemp));
			CheckResult(this.CydaVia_ResetTargetTemperature(CameraId));
			this.CheckResult(CydaVia_GetTargetTemperature(CameraId, ref ttemp));
			parameters.TargetTemperature = ttemp;
			parameters.SetReadonly("TargetTemperature", false);
			parameters.SetGuiHint("TargetTemperature", GuiHintType.Text);
			parameters.SetMinimum("TargetTemperature", PropertyConverter.GetInvariantStringFromDouble(minTemp));
			parameters.SetMaximum("TargetTemperature", PropertyConverter.GetInvariantStringFromDouble(maxTemp));
			parameters.SetIncrement("TargetTemperature", PropertyConverter.GetInvariantStringFromDouble(1));
			parameters.SetDefaultValue("TargetTemperature",
									 PropertyConverter.GetInvariantStringFromDouble(ttemp));
			parameters.SetEnabled("TargetTemperature", true);

			CameraParameterCollection.CreateStandardParameter(parameters, CompressionParameterKey, false);
			parameters.SetType(CompressionParameterKey, ParameterType.Boolean);
			parameters.SetLabelInSection(CompressionParameterKey, CameraParameterCollection.AcquireSectionKey(), "8 bits compression");
			parameters.SetGuiHint(CompressionParameterKey, GuiHintType.CheckBox);
			parameters.SetEnabled(CompressionParameterKey, true);
			parameters.SetValue(CompressionParameterKey, PropertyConverter.GetInvariantStringFromBoolean(false));
			parameters.SetDefaultValue(CompressionParameterKey, PropertyConverter.GetInvariantStringFromBoolean(false));
			parameters.SetMode(CompressionParameterKey, ParameterMode.Normal);

			InitControlsForContinuousAcquisitionMode(parameters, true, false, false);

			// The current LED values become the parameter values, while the maxima become both the
			// upper bounds and the defaults.
			int mainLED = 0;
			int triggerLED = 0;
			CheckResult(CydaVia_GetLEDIntensity(CameraId, ref mainLED, ref triggerLED));
			int maxMainLED = 0;
			int maxTriggerLED = 0;
			CheckResult(CydaVia_GetMaxLEDIntensity(CameraId, ref maxMainLED, ref maxTriggerLED));

			CameraParameterCollection.CreateStandardParameter(parameters, LEDIntensityParameterKey, false);
			parameters.SetType(LEDIntensityParameterKey, ParameterType.Integer);
			parameters.SetGuiHint(LEDIntensityParameterKey, GuiHintType.Text);
			parameters.SetEnabled(LEDIntensityParameterKey, true);
			parameters.SetValue(LEDIntensityParameterKey, PropertyConverter.GetInvariantStringFromInt32(mainLED));
			//default value == uninitialized value (light will deactive when connecting camera to LM)
			parameters.SetDefaultValue(LEDIntensityParameterKey, PropertyConverter.GetInvariantStringFromInt32(maxMainLED));
			parameters.SetLabel(LEDIntensityParameterKey, "Main LED");
			parameters.SetMinimum(LEDIntensityParameterKey, PropertyConverter.GetInvariantStringFromInt32(0));
			parameters.SetMaximum(LEDIntensityParameterKey, PropertyConverter.GetInvariantStringFromInt32(maxMainLED));
			parameters.SetMode(LEDIntensityParameterKey, ParameterMode.Normal);
			parameters.SetReadonly(LEDIntensityParameterKey, false);

			CameraParameterCollection.CreateStandardParameter(parameters, TriggerLEDIntensityParameterKey, false);
			parameters.SetType(TriggerLEDIntensityParameterKey, ParameterType.Integer);
			parameters.SetGuiHint(TriggerLEDIntensityParameterKey, GuiHintType.Text);
			parameters.SetEnabled(TriggerLEDIntensityParameterKey, true);
			parameters.SetValue(TriggerLEDIntensityParameterKey, PropertyConverter.GetInvariantStringFromInt32(triggerLED));
			//default value == uninitialized value (light will deactive when connecting camera to LM)
			parameters.SetDefaultValue(TriggerLEDIntensityParameterKey, PropertyConverter.GetInvariantStringFromInt32(maxTriggerLED));
			parameters.SetLabel(TriggerLEDIntensityParameterKey, "Trigger LED");
			parameters.SetMinimum(TriggerLEDIntensityParameterKey, PropertyConverter.GetInvariantStringFromInt32(0));
			parameters.SetMaximum(TriggerLEDIntensityParameterKey, PropertyConverter.GetInvariantStringFromInt32(maxTriggerLED));
			parameters.SetMode(TriggerLEDIntensityParameterKey, ParameterMode.Normal);
			parameters.SetReadonly(TriggerLEDIntensityParameterKey, false);

			// For color cameras, the Resolution parameter is relabeled and defaults to High.
			if (CamInfo.ColorMode == DllCydaVia.ColorMode.RGB)
			{
				parameters.SetLabel("Resolution", Localizer.Instance.GetString("CameraControl_IPQuality", "IP Quality"));
				//Set the Resolution to the needed quality
				parameters.SetDefaultValue("Resolution", PropertyConverter.GetInvariantStringFromInt32((int)DllCydaVia.ResolutionModes.High));
			}

			// Multi-shot is marked as supported for every camera this class handles.
			IsMultiShotSupported = true;

			double tll = 0;
			double tlr = 0;
			double tlg = 0;
			double thl = 0;
			double thr = 0;
			double thg = 0;
			this.CydaVia_GetPredefinedWhiteBalanceValues(CameraId, (int)DllCydaVia.MCammWhiteBalanceColorTemperature.MCAMM_WB_TEMP_LOW, ref tll, ref tlg, ref tlr);
			this.CydaVia_GetPredefinedWhiteBalanceValues(CameraId, (int)DllCydaVia.MCammWhiteBalanceColorTemperature.MCAMM_WB_TEMP_HIGH, ref thl, ref thg, ref thr);


			// Revision bits 16 to 19 give rev and bits 20 to 23 give model. Example: a revision of
			// 0x350000 gives rev 5 and model 3, so the specific section is Model + ".3.5".
			int rev = (CamInfo.Revision & 0xF0000) >> 16;
			int model = (CamInfo.Revision & 0xF00000) >> 20;
			if (CamInfo.ColorMode == DllCydaVia.ColorMode.RGB)
			{
				// The file path is relative, so it resolves against the process's current
				// directory. A missing file is created from the parameters' current calibrations,
				// written both to the model's default section and to the section for this model
				// and revision, with each value keyed "T-" plus its description.
				string wbpath = @"CydaViaWhiteBalance.xml";
				if (!File.Exists(wbpath))
				{

					try
					{
						XStorage xs = new XStorage("WhiteBalance");
						XStorage defaults = new XStorage(Model + ".Default");
						XStorage wbSfKey = new XStorage(Model + "." + model + "." + rev);
						CameraWhiteBalanceCalibrations wb = parameters.WhiteBalanceCalibrations;
						int i = 0;
						foreach (string s in wb.Descriptions)
						{
							defaults.AddElementValue("T-" + s, wb.Values[i].ToString());
							wbSfKey.AddElementValue("T-" + s, wb.Values[i].ToString());
							i++;
						}

						xs.AddElement(defaults);
						xs.AddElement(wbSfKey);
						string content = xs.ToString();
						using (FileStream fs = File.Create(wbpath))
						using (StreamWriter sw = new StreamWriter(fs))
						{
							sw.Write(content);
						}
					}
					catch (Exception ex)
					{
						log.ErrorFormat("Error while creating white balance. {0} {1} {2}", this.UniqueName, ex.Message, wbpath);
					}
				}
				else
				{
					// An existing file supplies the 3200K and 5500K values, each taken from the
					// section for this model and revision when present, and from the default
					// section otherwise. Calibrations and the current white balance are replaced
					// only when both values were found, and the 3200K value becomes current. Any
					// read or parse error is logged and leaves the parameters as they were.
					try
					{
						XStorage xs = new XStorage("WhiteBalance");
						xs.Load(wbpath);
						IXStorage[] wbDarr = xs.GetElements(Model + ".Default");
						IXStorage[] wbSfKey = xs.GetElements(Model + "." + model + "." + rev);
						IXStorage wbD = null;
						IXStorage wbSf = null;
						CameraWhiteBalanceCalibrations cal = new CameraWhiteBalanceCalibrations();
						string defaultL = string.Empty;
						string defaultD = string.Empty;
						string sfKeyL = string.Empty;
						string sfKeyD = string.Empty;
						//Get the Data
						if (wbDarr.Length > 0)
						{
							wbD = wbDarr[0];
							defaultL = wbD.GetElementValue("T-3200K", string.Empty);
							defaultD = wbD.GetElementValue("T-5500K", string.Empty);
						}
						if (wbSfKey.Length > 0)
						{
							wbSf = wbSfKey[0];
							sfKeyL = wbSf.GetElementValue("T-3200K", string.Empty);
							sfKeyD = wbSf.GetElementValue("T-5500K", string.Empty);
						}
						//Build the list
						if (sfKeyL != string.Empty)
						{
							LM.CameraWhiteBalanceValues val = LM.CameraWhiteBalanceValues.Parse(sfKeyL);
							cal.Add("3200K", val);
						}
						else if (defaultL != string.Empty)
						{
							LM.CameraWhiteBalanceValues valdef = LM.CameraWhiteBalanceValues.Parse(defaultL);
							cal.Add("3200K", valdef);
						}
						if (sfKeyD != string.Empty)
						{
							LM.CameraWhiteBalanceValues val = LM.CameraWhiteBalanceValues.Parse(sfKeyD);
							cal.Add("5500K", val);
						}
						else if (defaultD != string.Empty)
						{
							LM.CameraWhiteBalanceValues valdef = LM.CameraWhiteBalanceValues.Parse(defaultD);
							cal.Add("5500K", valdef);
						}
						if (cal.Items.Count == 2)
						{
							parameters.WhiteBalanceCalibrations = cal;
							parameters.WhiteBalance = cal.Values[0];
						}
					}
					catch (Exception ex)
					{
						log.ErrorFormat("Error while reading white balance.{0} {1} {2}", this.UniqueName, ex.Message, wbpath);
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// Fixed modes applied on initialization and again on reconnect: edge-triggered hardware
		/// trigger with debounce, the enhance-normal color matrix, and anti-glow for both trigger
		/// types.
		/// </summary>
		private void InitializeSpecificModes()
		{
			CheckResult(CydaVia_SetHardwareTriggerMode(CameraId, true, true));

			// to provide a higher quality when no sequency is running on the device, CMO optimization is applied only for continous acquisition start
			liveOptimization = (int)DllCydaVia.ColorMatrixOptimization.CMO_ENHANCENORMAL;
			CheckResult(CydaVia_SetColorMatrixOptimizationMode(CameraId, liveOptimization));
			CheckResult(CydaVia_SetAntiGlowMode(CameraId, 1, 1));
		}

		/// <summary>
		/// Builds the maximum frame for each binning once, by asking the camera to validate a
		/// full-size frame at every available binning. Color cameras are switched to RGB to probe
		/// binnings, then to mono for 1 to 8, and are then returned to the mode they were in. The
		/// flag guards the Dictionary.Add calls, which would throw on duplicate keys in a second
		/// pass.
		/// </summary>
		protected void InitBinningsFrameSize()
		{
			if (maxFramesInitialised == false)
			{
				bool oldRgbMode = false;
				int oldBits = GetCameraBitsPerPixel();
				bool hasBin = false;


				Size size = this.GetMaximumFrameSize();

				// wish to get the maximum frame for each possible binning with current camera data settings
				//Gets the rgb colors
				if (CamInfo.ColorMode == DllCydaVia.ColorMode.RGB)
				{
					oldRgbMode = isRGB;
					SetBitsPerPixel(true, oldBits);
					// Steps by two, so only binnings 1, 3, 5 and 7 are probed for color.
					for (int i = 1; i < 8; i += 2)
					{
						this.CydaVia_HasBinning(CameraId, i, ref hasBin);
						if (hasBin == true)
						{
							NativeMethods.RECT frame = new NativeMethods.RECT(0, 0, (int)size.Width, (int)size.Height);
							CheckResult(this.CydaVia_ValidateFrameSize(CameraId, ref frame, i));
							maxFramesColor.Add(i, frame);
						}
					}
					SetBitsPerPixel(false, oldBits);
				}
				for (int i = 1; i <= 8; i++)
				{
					CheckResult(this.CydaVia_HasBinning(CameraId, i, ref hasBin));
					if (hasBin == true)
					{
						NativeMethods.RECT frame = new NativeMethods.RECT(0, 0, (int)size.Width, (int)size.Height);
						CheckResult(this.CydaVia_ValidateFrameSize(CameraId, ref frame, i));
						maxFramesBW.Add(i, frame);
					}
				}
				if (CamInfo.ColorMode == DllCydaVia.ColorMode.RGB)
				{
					if (oldRgbMode == true)
						SetBitsPerPixel(true, oldBits);
					else
						SetBitsPerPixel(false, oldBits);
				}
			}
			maxFramesInitialised = true;
		}

		/// <summary>
		/// Any value other than the single or dual port mode reads as Quad port.
		/// </summary>
		private string GetReadoutModeString(int value)
		{
			if (value == (int)DllCydaVia.ReadoutMode.SinglePortReadout)
			{
				return "Single port";
			}
			else if (value == (int)DllCydaVia.ReadoutMode.DualPortReadout)
			{
				return "Dual port";
			}
			else
				return "Quad port";
		}

		/// <summary>
		/// Runs on the native acquisition thread for each live frame. It copies the frame with its
		/// header into buffer 0 if that buffer's lock is free, otherwise into buffer 1, and records
		/// the image number from the header. If both locks are taken, the frame is not copied. It
		/// always returns 1.
		/// </summary>
		protected int LiveContinuousCallback(IntPtr img, int bytesize, int currbufnr, Int64 frameTime, IntPtr userParam)
		{
			IntPtr imgData = IntPtr.Zero;
			DllCydaVia.IMAGE_HEADER imgHeader = ReadImageHeader(img, ref imgData);
			log.Debug("Live Callback byte size =" + bytesize + " image count=" + imgHeader.imageNumber);
			if (Monitor.TryEnter(locksLiveImage[0]))
			{
				NativeMethods.memcpy(imageAllocatedLive[0], img, bytesize);
				imageAllocatedLiveByteSize[0] = bytesize;
				liveImageindex[0] = (int)imgHeader.imageNumber;
				Monitor.Exit(locksLiveImage[0]);
			}
			else if (Monitor.TryEnter(locksLiveImage[1]))
			{
				NativeMethods.memcpy(imageAllocatedLive[1], img, bytesize);
				imageAllocatedLiveByteSize[1] = bytesize;
				liveImageindex[1] = (int)imgHeader.imageNumber;
				Monitor.Exit(locksLiveImage[1]);
			}

			return 1;
		}

		/// <summary>
		/// Marks the camera unavailable, which makes GetLiveImageCore throw and
		/// GetSensorTemperature return early.
		/// </summary>
		protected internal void CydaVia_Disconnect()
		{
			cameraDisconnected = true;
			IsFastAcquisitionActive = false;
		}
		/// <summary>
		/// Restores a reconnected camera in this order: reopen it, reapply the fixed modes, drop
		/// cached parameters, clear the GPO and readout caches, reset shared state, clear the
		/// disconnected flag, and raise a ValidBits change event.
		/// </summary>
		protected internal void CydaVia_Reconnect()
		{
			this.CheckResult(CydaVia_InitCamera(CameraId));
			InitializeSpecificModes();
			ClearCachedParameters();
			ResetPrivateStatusVariables();
			ResetPrivateState();

			cameraDisconnected = false;
			CameraParameterCollection par = this.GetParameters();
			base.RaiseParameterChangedEvent(par, new Zenlelio.Micro.ValueChangedEventArgs("ValidBits", PropertyConverter.GetInvariantStringFromInt32(par.ValidBits)));
		}

		/// <summary>
		/// Updates the temperature unless the camera is disconnected, and switches black reference
		/// use according to temperature drift. A difference of more than 2 degrees disables an
		/// enabled reference; for example, 20.0 against 22.5 differs by 2.5. A disabled reference
		/// is re-enabled only when the temperature is back within range and both the calibration
		/// manager flag and the loaded flag are set. A reference temperature of 0 or below skips
		/// the check.
		/// </summary>
		protected override void GetSensorTemperature(CameraParameterCollection parameters)
		{
			if (cameraDisconnected)
			{
				return;
			}

			double temp = 0.0;
			this.CheckResult(CydaVia_GetCurrentTemperature(CameraId, ref temp));
			parameters.HasTemperature = true;
			parameters.SetReadonly("Temperature", true);
			parameters.Temperature = temp;
			currentTemperature = temp;

			// maybe use black reference temperature
			if (MergedState.HasBlackReference && currentBlackReferenceTemperature > 0)
			{
				// allow variation before "ignoring" black reference
				bool sameTemp = Math.Abs(currentTemperature - currentBlackReferenceTemperature) <= 2.0;
				if (MergedState.IsBlackReferenceEnabled && !sameTemp)
				{
					log.Info("Ignoring black reference: Black reference temperature was " + currentBlackReferenceTemperature + ". Current temperature is " + currentTemperature);
					parameters.HasBlackReference = true;
					parameters.IsBlackReferenceEnabled = false;
					parameters.BlackReference = false;
				}
				else if (!MergedState.IsBlackReferenceEnabled)
				{
					if (sameTemp && isBlackRefCalibManager && isBlackRefLoaded)
					{
						parameters.HasBlackReference = true;
						parameters.IsBlackReferenceEnabled = true;
					}
				}
			}
		}

		/// <summary>
		/// Mono cameras default to Full resolution and color cameras to High, matching the entries
		/// GetResolutions offers each.
		/// </summary>
		protected override int GetDefaultResolution()
		{
			if (CamInfo.ColorMode == DllCydaVia.ColorMode.BW)
				return (int)DllCydaVia.ResolutionModes.Full;
			else
				return (int)DllCydaVia.ResolutionModes.High;
		}

		/// <summary>
		/// Adds the sensor temperature command to the commands from the base class.
		/// </summary>
		protected override void AddCommands(CameraCommands commands)
		{
			base.AddCommands(commands);
			commands.AddCommand(CameraCommands.GetSensorTemperatureCommandKey);
		}

		/// <summary>
		/// Looks up the maximum frame for a binning in the color or mono table. TryGetValue leaves
		/// apiMax at its all-zero default when the binning is absent, so callers then apply no
		/// offset.
		/// </summary>
		private NativeMethods.RECT GetAPIMaxFrame(int binning, bool color)
		{
			NativeMethods.RECT apiMax;

			if (color)
				maxFramesColor.TryGetValue(binning, out apiMax);
			else
				maxFramesBW.TryGetValue(binning, out apiMax);

			return apiMax;
		}



		/// <summary>
		/// Task which wait for stop of acquisition
		/// is only used for acquisition with HW trigger
		/// </summary>
		private void StopAcquisition()
		{
			// Polls every 10 ms until the acquisition returns or the task stops. Only in the
			// second case is the current acquisition stopped, which ends the blocked native call.
			while (this.IsTaskActive() && !acquisitionEnded)
			{
				// wait for acquisition end
				Thread.Sleep(10);
			}

			if (acquisitionEnded == false)
			{
				// acquisition wasn't regurlarly ended, so trigger was not arrived
				// stop acquisition with API method.
				CheckResult(CydaVia_StopCurrentAcquisition(CameraId));
			}
		}

		/// <summary>
		/// Sends both intensities together whenever either one changed, because the native call
		/// sets both. A value that cannot be parsed is sent as 0.
		/// </summary>
		private void SetLEDIntensity(CameraParameterCollection parameters)
		{
			bool mainLedHasChanged = this.IsParameterValueNew(parameters, LEDIntensityParameterKey);
			bool triggerLedHasChanged = this.IsParameterValueNew(parameters, TriggerLEDIntensityParameterKey);

			if (mainLedHasChanged || triggerLedHasChanged)
			{
				CheckResult(CydaVia_SetLEDIntensity(CameraId, PropertyConverter.GetInt32FromString(parameters.Value(LEDIntensityParameterKey), 0), PropertyConverter.GetInt32FromString(parameters.Value(TriggerLEDIntensityParameterKey), 0)));
			}
		}

		/// <summary>
		/// Scales the base rate of 8 by how much smaller the image is than a full unbinned frame,
		/// capped at 20. The multiplier is binning squared times the width and height ratios, minus
		/// 1, divided by 4, plus 1. Binning 1 at full frame gives 1 and 8 fps; binning 2 gives 3 /
		/// 4 + 1 = 1.75 and 14 fps; binning 4 gives 4.75, capped at 20.
		/// </summary>
		private double GetMaxLiveDualCamFrameRate(CameraParameterCollection parameters)
		{
			double framerate = maxLiveDualCamFrameRate;
			double by2DiagFactor = ((double)currentBinning * currentBinning * (parameters.MaxFrame.Width / parameters.Frame.Width) * (parameters.MaxFrame.Height / parameters.Frame.Height)) - 1;
			double numViewsCurrent = by2DiagFactor / 4 + 1;
			framerate = Math.Min(numViewsCurrent * framerate, 20);
			return framerate;
		}
		#endregion
	}

}
