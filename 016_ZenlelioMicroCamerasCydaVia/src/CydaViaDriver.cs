using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using Zenlelio.Micro.Cameras.Primitives;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Diagnostics;
using CyriTix;
using CyriTix.Codecs;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.LM;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.RawImageDecoders;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Win32;

namespace Zenlelio.Micro.Cameras.CydaVia
{
  internal abstract class CydaViaDriver :
    BasicCamera
  {

    /// <summary>
    /// Filled by CydaVia_Info in ResetCamera. Its serial becomes part of UniqueName, its revision
    /// is logged, and an RGB color mode marks the driver as a color camera.
    /// </summary>
    private DllCydaVia.SMCAMINFO camInfo = new DllCydaVia.SMCAMINFO();
    /// <summary>
    /// Last frame rectangle sent to the camera (left, top, right, bottom). SetFrame skips the
    /// native call when the new rectangle equals this one. SetBitsPerPixel reloads it from the
    /// camera, and ResetPrivateState zeroes it so that the next SetFrame always writes.
    /// </summary>
    private NativeMethods.RECT currrentFrame = new NativeMethods.RECT();
    /// <summary>
    /// Last binning mode the camera accepted. The value -1 means unknown, which makes the next
    /// SetBinning always call the camera. ClearCachedParameters and ResetPrivateState put it back
    /// to -1.
    /// </summary>
    private int currentBinningMode = -1;
    /// <summary>
    /// Last resolution mode sent through SetResolutionMode. The value -1 forces the next call to
    /// reach the camera, which SetToDefaultState relies on.
    /// </summary>
    private int currentMode = -1;
    /// <summary>
    /// Per-slot decoder context memory for standard continuous acquisition. Slot 0 is captured with
    /// shading correction off, and slots 1..n each with one stored shading reference. It is set to
    /// null again in the finally block of PerformContinuousAcquisitionStandardMode.
    /// </summary>
    private BinaryData[] continuousAcquisitionContextObject;
    /// <summary>
    /// Decoder parameters for each slot, parallel to continuousAcquisitionContextObject and indexed
    /// the same way.
    /// </summary>
    private CydaViaGraphDecoderParameters[] continuousAcquisitionDecoderParametersArray;
    /// <summary>
    /// Snapshot of MergedState taken for each slot during InitializeDecoderArray. It is attached to
    /// every delivered frame as its acquisition parameters.
    /// </summary>
    private CameraParameterCollection[] continuousAcquisitionParametersArray;
    /// <summary>
    /// Position inside continuousAcquisitionDecodersUsedIndex for the frame being handled.
    /// SwitchDecoder advances it after each frame and wraps it to 0.
    /// </summary>
    private int continuousAcquisitionShadingIndex;
    /// <summary>
    /// Maps each position of the frame cycle to a decoder slot. It is filled by
    /// SetDecodersSequence, so the same slot can appear several times or not at all.
    /// </summary>
    private int[] continuousAcquisitionDecodersUsedIndex;
    /// <summary>
    /// Read again from the "ContinuousAcquisitionSafeMode" parameter at the start of every
    /// continuous acquisition. It decides whether the camera-ready signal is raised before each
    /// frame is processed or only after the frame has been delivered.
    /// </summary>
    private bool continuousAcquisitionSafeMode = true;
    /// <summary>
    /// Callback passed to CydaVia_GetIPInfo. Holding the delegate in a field keeps it reachable for
    /// the garbage collector while native code can still call it. Line and sequence modes swap it
    /// for ContinuousLineCallback, and UninitContinuousLineScanAcquisiton swaps it back.
    /// </summary>
    private DllCydaVia.ContinuousCallbackProc continuousAcquisitionCallback;
    /// <summary>
    /// Set by the callbacks or by delivery when a frame cannot be handled. It ends the wait loop of
    /// PerformContinuousAcquisitionStandardMode, whose finally block then throws
    /// continuousAcquisitionAbortReason.
    /// </summary>
    private bool continuousAcquisitionAbort;
    private string continuousAcquisitionAbortReason;
    /// <summary>
    /// Bit depth read once when continuous acquisition starts. It is stamped on every raw stream,
    /// so the per-frame callback never queries the camera.
    /// </summary>
    private int continuousAcquisitionValidBits;
    /// <summary>
    /// Set by ContinuousLineCallback once all sequence lines are buffered. It ends the wait loop so
    /// that the buffered lines can be delivered.
    /// </summary>
    private bool sequenceAcquisitionEnded;
    private bool isSequenceMode;
    /// <summary>
    /// Maps a shading reference identifier to a private unmanaged copy of its white table. All
    /// access locks the dictionary itself, and entries are disposed when they are replaced or
    /// cleared.
    /// </summary>
    private Dictionary<string, GlobalUnmanagedMemory> shadingReferenceDictionary = new Dictionary<string, GlobalUnmanagedMemory>();
    /// <summary>
    /// True from a successful CydaVia_InitCamera until the camera is closed. It keeps ResetCamera
    /// and Disconnect from closing a camera that was never opened.
    /// </summary>
    private bool isInitialized;
    /// <summary>
    /// Per-image byte size reported by CydaVia_GetIPInfo. InitializeDecoderArray runs before the
    /// line buffers are created, so this value is in place when InitContinuousLineScanAcquisiton
    /// sizes each buffer with it.
    /// </summary>
    private int continuousAcquisitionImageSize;
    /// <summary>
    /// Buffer number of the previous callback frame, used to count lost frames. The value -1 means
    /// no frame has arrived yet in this run.
    /// </summary>
    private int lastBufferNumber = -1;
    /// <summary>
    /// Frames skipped by buffer number during the current continuous run. A nonzero value with
    /// optionAbortOnMissedFrames set ends the run and raises an exception.
    /// </summary>
    private int lostFrames;
    /// <summary>
    /// Size of resolution index 0 as reported by GetMaximumFrameSize. It is the reference for frame
    /// validation and for the resolution scale factor.
    /// </summary>
    private Size maxFrameSize;
    /// <summary>
    /// True only when GetNirModeParameter reported support. Only then is NIRMode offered and the
    /// blooming voltage switched.
    /// </summary>
    private bool nirModeEnabled;
    private int nirModeBloomingVoltage;
    private int visModeBloomingVoltage;
    /// <summary>
    /// Restarted on every snap.
    /// </summary>
    private Stopwatch triggerStopwatch = new Stopwatch();

    /// <summary>
    /// Derived from camInfo.ColorMode in ResetCamera. It decides whether color parameters are
    /// offered and whether a packing change discards bias images, which happens only on monochrome
    /// sensors.
    /// </summary>
    private bool isColorCamera;
    /// <summary>
    /// Set only after the camera accepted restored black reference data.
    /// EnableBlackReferenceCorrection refuses to enable correction while it is false.
    /// </summary>
    protected bool isBlackRefLoaded;
    protected bool isBlackRefCalibManager;
    /// <summary>
    /// Set once a white table was sent to the camera. Shading correction is enabled only while it
    /// is true.
    /// </summary>
    private bool isWhiteRefLoaded;
    /// <summary>
    /// Forces SetCameraValues to send the shading correction state again after UseShadingReference
    /// changed the table, even when no shading parameter changed.
    /// </summary>
    private bool hasWhiteRefChanged;

    /// <summary>
    /// Resolution settings for color mode, filled by GetResolutions in ResetCamera. The Resolution
    /// parameter is an index into this list or into monoResolutions.
    /// </summary>
    private List<ResolutionSetting> colorResolutions = new List<ResolutionSetting>();
    private List<ResolutionSetting> monoResolutions = new List<ResolutionSetting>();
    /// <summary>
    /// Per-LiveSpeed resolution modes and binning modes, indexed by LiveSpeed 0..2 and filled by
    /// GetLiveSpeedSettings. The bounds check everywhere uses the length of
    /// liveResolutionsMonoMode.
    /// </summary>
    private int[] liveResolutionsColorMode;
    private int[] liveBinningsColorMode;
    private int[] liveResolutionsMonoMode;
    private int[] liveBinningsMonoMode;

    /// <summary>
    /// Last hardware trigger state sent to the camera by the snap, live or shading paths.
    /// </summary>
    private bool triggerEnabled;
    /// <summary>
    /// Counts frames delivered by ContinuousCallback. It feeds the frames-per-second figure logged
    /// at the end of a standard continuous run.
    /// </summary>
    private int imageNumber;

    private bool useInternalReferenceSupport = false;
    private bool isFastAcquisitionActive = false;
    private bool restoreExposureAfterLive = false;

    /// <summary>
    /// Stays null when the camera has no analog gain; SetCameraValues checks for null before using
    /// it.
    /// </summary>
    private AnalogGainHandling gainHandling;
    /// <summary>
    /// Line and sequence mode buffers with one entry per expected line: timestamp, byte count and
    /// raw data copy. InitContinuousLineScanAcquisiton allocates them with SequenceCount entries.
    /// </summary>
    private DateTime[] aquTime;
    private int[] lineBytesize;
    private ISupportsUnsafeAccess[] lineBuffer;
    /// <summary>
    /// Number of lines buffered so far. DeliverImagesAfterContinuousAcquisition resets it to 0
    /// after delivering them.
    /// </summary>
    private int lineImageCounter = 0;
    private int lineImageCount = 0;
    private bool isMultiShotSupported = false;
    /// <summary>
    /// Whether ContinuousLineCallback reports sequence progress after each buffered line. It is
    /// taken from SequenceProgress when that parameter exists.
    /// </summary>
    private bool sendProgress;
    /// <summary>
    /// When true, CheckCameraConnection throws at the start of every public acquisition and
    /// parameter path.
    /// </summary>
    protected bool cameraDisconnected = false;
    protected double currentTemperature = 0;
    protected double currentBlackReferenceTemperature = 0;
    /// <summary>
    /// Set by SetCameraValues whenever exposure, frame, binning or pixel clock changed.
    /// </summary>
    protected bool updateReadoutMode = false;
    /// <summary>
    /// Parameter key for the pixel clock list. Its value is an index into the clocks reported by
    /// the camera, not a frequency.
    /// </summary>
    private const string PixelClockParameterKey = "PixelClock";

    /// <summary>
    /// Specifies the TTLOut2 mode key.
    /// </summary>

    private const string TTLOut2ModeKey = "TTLOut2Mode";

    /// <summary>
    /// Specifies the trigger signals for fast acquisition key
    /// </summary>
    private const string EnableSignalsForFastAcqKey = "EnableSignalsForFastAcq";

    /// <summary>
    /// Last value passed to CydaVia_EnablePacking: 1 for ReadoutSpeed 0, 0 for ReadoutSpeed 1.
    /// SetCameraValues compares the new value with it to decide whether bias images must be
    /// discarded.
    /// </summary>
    private int packingEnabled = 1;

    /// <summary>
    /// Saves if an interruption of live due to a changed live parameter is required in the live loop.
    /// </summary>
    protected bool originalLiveInterruption = true;

    /// <summary>
    /// Specifies if the live loop should be aborted if missed frames are indicated.
    /// </summary>
    protected bool optionAbortOnMissedFrames = true;


    /// <summary>
    /// Initializes a new instance of the <see cref="CydaViaDriver"/> class.
    /// </summary>
    /// <param name="id">The id.</param>
    /// <param name="manager">The manager.</param>
    public CydaViaDriver(int id,
                         CameraManager manager)
      : base(manager, id)
    {
      // get new callback objects
      this.continuousAcquisitionCallback = this.ContinuousCallback;

      // Opens the camera while the object is being constructed, so Model, UniqueName and the
      // resolution and live-speed tables exist right away. ResetCamera calls virtual hooks
      // (GetResolutions, GetLiveSpeedSettings, GetNirModeParameter, GetModelSubString), and these
      // run before any derived constructor body, so overrides must not rely on state set there. A
      // CheckResult failure propagates out of the constructor.
      this.ResetCamera();
    }

    /// <summary>
    /// Gets the restore exposure after live parameter value.
    /// </summary>
    protected bool RestoreExposureAfterLive
    {
      get { return this.restoreExposureAfterLive; }
      set { this.restoreExposureAfterLive = value; }
    }

    /// <summary>
    /// Sensor size of resolution index 0, refreshed by InitializeCore and SetToDefaultState.
    /// </summary>
    protected Size MaxFrameSize
    {
      get { return this.maxFrameSize; }
    }
 
    protected bool IsFastAcquisitionActive
    {
      get { return this.isFastAcquisitionActive; }
      set { this.isFastAcquisitionActive = value; }
    }

    protected bool UseInternalReferenceSupport
    {
      get { return this.useInternalReferenceSupport; }
      set
      {
        // Switches every reference operation (black, shading, upload and download) between the
        // camera-side implementation in this class and the base class, and tells the base class to
        // enable or disable its own shading.
        this.useInternalReferenceSupport = value;
        base.EnableBasicShadingImplementation(this.useInternalReferenceSupport);
      }
    }

    /// <summary>
    /// Gets the camera info.
    /// </summary>
    protected DllCydaVia.SMCAMINFO CamInfo
    {
      get { return this.camInfo; }
    }

    protected bool IsMultiShotSupported
    {
      get { return this.isMultiShotSupported; }
      set { this.isMultiShotSupported = value; }
    }

    /// <summary>
    /// Performs an asynchronous read of one image from an open camera.
    /// </summary>
    /// <param name="cameraImageStream">The image data</param>
    /// <param name="parameters">The camera parameters</param>
    public override void GetSnapImageCore(CameraImageStream cameraImageStream, CameraParameterCollection parameters)
    {
      // Fails fast on a disconnected camera before the image buffer is touched.
      this.CheckCameraConnection();
      StopwatchTracer tracer = new StopwatchTracer();

      this.triggerStopwatch = Stopwatch.StartNew();

      // The data handle is fetched once and disposed in the finally block, also when the
      // acquisition throws or is aborted.
      CameraImageData cardHandle = cameraImageStream.DataHandle;
      try
      {
        unsafe
        {
          byte* rawPtr = (byte*)cardHandle.ImageData;
          IntPtr ptr = new IntPtr(rawPtr);
          // ProgressImageProcEx reports each progress step and returns 1 once the task is no
          // longer active. The native call then ends with an abort code, which CheckResult turns
          // into CameraOperationAbortedException.
          DllCydaVia.ImageProcEx progress = new DllCydaVia.ImageProcEx(this.ProgressImageProcEx);
          // The buffer size passed in is stride times height; for example, a 1384-pixel Rgb24 row
          // has a stride of 4152, so 1040 rows give 4,318,080 bytes.
          this.CheckResult(this.CydaVia_AcquisitionEx(this.CameraId, ptr, cameraImageStream.Stride * cameraImageStream.Height, progress, IntPtr.Zero));
        }
        // Stamped after the native call returns, so the time marks the end of readout, not the
        // start of exposure.
        cameraImageStream.AcquisitionTime = DateTime.UtcNow;
      }
      finally
      {
        if (cardHandle != null)
        {
          cardHandle.Dispose();
        }
      }

      if (log.IsDebugEnabled)
      {
        log.Debug(tracer.StopMessage(1, this.UniqueName + ".GetSnapImageCore"));
      }
    }

    /// <summary>
    /// Performs an asynchronous read of one image from an open camera.
    /// </summary>
    /// <param name="cameraImageStream">The image data</param>
    /// <param name="parameters">The camera parameters</param>
    public override void GetLiveImageCore(CameraImageStream cameraImageStream, CameraParameterCollection parameters)
    {
      this.CheckCameraConnection();
      StopwatchTracer tracer = new StopwatchTracer();

      // The using block releases the buffer on every exit, including both abort exceptions thrown
      // in the loop.
      using (CameraImageData cardHandle = cameraImageStream.DataHandle)
      {
        int bufSize = cameraImageStream.Height * cameraImageStream.Stride;
        unsafe
        {
          byte* rawPtr = (byte*)cardHandle.ImageData;
          IntPtr ptr = new IntPtr(rawPtr);
          // Polls the fast acquisition. A positive result means a frame was copied into the
          // buffer, zero means it is not ready yet, and a negative value is an error code.
          while (true)
          {
            // Stops the running fast acquisition before throwing, so the camera is not left
            // streaming after cancellation.
            if (!this.IsTaskActive())
            {
              this.CydaVia_AbortFastAcquisition(this.CameraId);
              throw new CameraOperationAbortedException();
            }

            int res = this.CydaVia_IsFastAcquisitionReady(this.CameraId, ptr, bufSize, true);
            if (res > 0)
            {
              break;
            }
            else if (res < 0)
            {
              // Negative codes are compared by absolute value, so a result of -ABORTERR ends the
              // loop as an abort. Any other negative code is only logged and polling goes on until
              // a frame arrives or the task ends.
              if ((int)DllCydaVia.ErrorType.ABORTERR == Math.Abs(res))
              {
                throw new CameraOperationAbortedException();
              }

              if (log.IsDebugEnabled)
              {
                log.DebugFormat(this.UniqueName + ".GetLiveImageCore - CydaVia_IsFastAcquisitionReady returned {0}", -res);
              }
            }
            // Waits one millisecond between polls so the loop does not occupy a core while no
            // frame is ready.
            Thread.Sleep(1);
          }
        }
        cameraImageStream.AcquisitionTime = DateTime.UtcNow;
      }
    }

    /// <summary>
    /// Uses the black reference stored in the binary data block.
    /// </summary>
    /// <param name="binaryData">Binary data object containing the black reference</param>
    /// <returns>Returns true on success, otherwise false</returns>
    public override bool UseBlackReference(BinaryData binaryData)
    {
      // With internal reference support the base class owns black references, and the camera is
      // not touched.
      if (this.useInternalReferenceSupport)
      {
        return base.UseBlackReference(binaryData);
      }

      // Cleared first, so the flag is true only once the whole restore has succeeded.
      this.isBlackRefLoaded = false;
      // The data is read as segments: 1 is the header storage, 3 is optional metadata that holds a
      // temperature, and 2 holds the raw reference bytes given to the camera.
      using (SegmentedBinaryData segmentedBinaryData = new SegmentedBinaryData(binaryData))
      {
        SegmentedBinaryData.SegmentEntry? maybeHeaderSegment = segmentedBinaryData.FindSegment(1);
        
        if (maybeHeaderSegment != null)
        {
          IXStorage header = new XStorage("CydaVia_BlackReference");
          // Segment memory is unmanaged, so it is copied into a managed array before being parsed
          // as a storage stream.
          byte[] blackFileData = new byte[maybeHeaderSegment.Value.SegmentSize];
          System.Runtime.InteropServices.Marshal.Copy(maybeHeaderSegment.Value.SegmentPtr, blackFileData, 0, blackFileData.Length);
          MemoryStream memoryStream = new MemoryStream(blackFileData);
          header.Load(memoryStream);
          int version = header.GetElementValue("Version", 0);
          string camera = header.GetElementValue("Camera", string.Empty);
          int serialNumber = header.GetElementValue("SerialNumber", 0);

          // When the metadata segment is present, a temperature is read into
          // currentBlackReferenceTemperature. When it is absent, the earlier value stays.
          SegmentedBinaryData.SegmentEntry? maybeMetadataSegment = segmentedBinaryData.FindSegment(3);
          if (maybeMetadataSegment != null)
          {
            IXStorage metadata = new XStorage("CydaVia_UserParameters");
            byte[] blackFileMetadata = new byte[maybeMetadataSegment.Value.SegmentSize];
            System.Runtime.InteropServices.Marshal.Copy(maybeMetadataSegment.Value.SegmentPtr, blackFileMetadata, 0, blackFileMetadata.Length);
            MemoryStream metadataStream = new MemoryStream(blackFileMetadata);
            header.Load(metadataStream);
            this.currentBlackReferenceTemperature = header.GetElementValue("Temperature", 0.0);
          }

          SegmentedBinaryData.SegmentEntry? maybeDataSegment =
            segmentedBinaryData.FindSegment(2);
          byte[] data = new byte[maybeDataSegment.Value.SegmentSize];
          System.Runtime.InteropServices.Marshal.Copy(maybeDataSegment.Value.SegmentPtr, data, 0, (int)maybeDataSegment.Value.SegmentSize);
          // The camera receives the raw bytes together with their length. Any result other than
          // NOERR throws with the error name instead of returning false.
          int res = this.CydaVia_RestoreBlackRef(this.CameraId, data, (int)maybeDataSegment.Value.SegmentSize);
          if (res != (int)DllCydaVia.ErrorType.NOERR)
          {
            throw new Exception(string.Format("Error restoring black reference data: (Error: {0})", ((DllCydaVia.ErrorType)res).ToString()));
          }
          // Both flags are set only after the camera accepted the data. isBlackRefLoaded is what
          // EnableBlackReferenceCorrection checks later.
          this.isBlackRefLoaded = true;
          this.isBlackRefCalibManager = true;
        }
        else
        {
          // Data without a header segment is rejected by throwing, so the method never returns
          // false for malformed input.
          throw new NotImplementedException("Black reference seems to be nonexistent.");
        }
      }
      return this.isBlackRefLoaded;
    }

    /// <summary>
    /// Disables the black reference.
    /// </summary>
    public override void DisableBlackReference()
    {
      // Only clears the flag. The camera's correction switch changes when SetCameraValues next
      // sees a BlackReference change.
      this.isBlackRefCalibManager = false;
    }

    /// <summary>
    /// Selects an already uploaded shading reference.
    /// </summary>
    /// <param name="identifier">Identifier of the shading reference to use</param>
    /// <returns>Returns true on success, otherwise false</returns>
    public override bool UseShadingReference(string identifier)
    {
      if (this.useInternalReferenceSupport)
      {
        return base.UseShadingReference(identifier);
      }

      // Marks the table as changed before any lookup, so the next SetCameraValues sends the
      // correction state again even if this call loads nothing.
      this.isWhiteRefLoaded = false;
      this.hasWhiteRefChanged = true;

      lock (this.shadingReferenceDictionary)
      {
        // "None", an empty identifier or an unknown one loads nothing and returns false. Callers
        // use this to switch the reference off.
        if (identifier != "None" && identifier != string.Empty && this.shadingReferenceDictionary.ContainsKey(identifier))
        {
          GlobalUnmanagedMemory whiteRefData = this.shadingReferenceDictionary[identifier];

          // The stored table must match the camera's expected size exactly. With the default size
          // formula, a 1388x1040 sensor expects 1388*1040*2 = 2,887,040 bytes, and any other
          // length throws.
          int referenceSizeInBytes = 0;
          this.CydaVia_GetWhiteReferenceDataSize(this.CameraId, ref referenceSizeInBytes);
          if (referenceSizeInBytes != whiteRefData.CurrentSize)
          {
            throw new Exception(string.Format("Shading reference file data length error"));
          }

          // DataLock keeps the unmanaged block accessible while its pointer is handed to the
          // camera.
          using (new DataLock(new ISupportsUnsafeAccess[] { whiteRefData }))
          {
            int res = this.CydaVia_SetWhiteTable(this.CameraId, whiteRefData.GetPtr());
            if (res != (int)DllCydaVia.ErrorType.NOERR)
            {
              throw new Exception(string.Format("Error restoring shading reference data: (Error: {0})", ((DllCydaVia.ErrorType)res).ToString()));
            }
          }

          // Only now is the table known to be on the camera, so shading correction may be enabled.
          this.isWhiteRefLoaded = true;
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Adds a shading reference to the internal shading reference table
    /// </summary>
    /// <param name="binaryData">Binary data object containing the white table</param>
    /// <param name="identifier">Identifier of the shading reference</param>
    public override void AddShadingReference(BinaryData binaryData, string identifier)
    {
      // With internal reference support the base class stores the reference, and this dictionary
      // stays empty.
      if (this.useInternalReferenceSupport)
      {
        base.AddShadingReference(binaryData, identifier);
        return;
      }

      lock (this.shadingReferenceDictionary)
      {
        // Copies the caller's data into memory owned by the dictionary, so the caller may release
        // its BinaryData afterwards. The size is not checked here; UseShadingReference checks it.
        GlobalUnmanagedMemory whiteRefData = new GlobalUnmanagedMemory((int)binaryData.Length);
        using (new DataLock(new ISupportsUnsafeAccess[] { whiteRefData }))
        {
          binaryData.CopyDataTo(whiteRefData.GetPtr(), binaryData.Length);
        }

        // Adding an identifier that is already present replaces the table and disposes the old
        // unmanaged block.
        if (!this.shadingReferenceDictionary.ContainsKey(identifier))
        {
          this.shadingReferenceDictionary.Add(identifier, whiteRefData);
        }
        else
        {
          this.shadingReferenceDictionary[identifier].Dispose();
          this.shadingReferenceDictionary[identifier] = whiteRefData;
        }
      }
    }

    /// <summary>
    /// Cleans up the shading reference table
    /// </summary>
    public override void ClearShadingReferences()
    {
      if (this.useInternalReferenceSupport)
      {
        base.ClearShadingReferences();
        return;
      }

      lock (this.shadingReferenceDictionary)
      {
        // Every stored block is disposed before the dictionary is emptied, so no unmanaged memory
        // is left behind.
        foreach (var keyValuePair in this.shadingReferenceDictionary)
        {
          keyValuePair.Value.Dispose();
        }
        this.shadingReferenceDictionary.Clear();
      }
    }

    /// <summary>
    /// Returns if the camera command to perform a continuous acquisition by callback function is available for the passed parameters.
    /// </summary>
    /// <param name="parameters">The parameters to test</param>
    /// <returns>True if the continuous acquisition by callback function is available</returns>
    public override bool IsContinuousAcquisitionAvailable(ParameterCollection parameters)
    {
      if (!base.IsContinuousAcquisitionAvailable(parameters))
      {
        return false;
      }

      // The generic parameters are copied into a CameraParameterCollection so the typed Resolution
      // and ColorMode accessors can read them. A null collection yields the collection's defaults.
      CameraParameterCollection cameraParameters = new CameraParameterCollection();
      if (parameters != null)
      {
        foreach (Zenlelio.Micro.Parameter param in parameters)
        {
          cameraParameters.AddParameter(param.Name, param.Value);
        }
      }

      int resolutionIndex = cameraParameters.Resolution;
      bool hasColor = cameraParameters.HasColorMode && cameraParameters.ColorMode == CameraParameterCollection.RGBColorMode;
      List<ResolutionSetting> resolutions = hasColor ? this.colorResolutions : this.monoResolutions;
      // An out-of-range index falls back to 0, matching ValidateParameters, so the answer refers
      // to the resolution that would actually be used.
      if (resolutionIndex < 0 || resolutionIndex >= resolutions.Count)
      {
        resolutionIndex = 0;
      }

      ResolutionSetting resolution = resolutions[resolutionIndex];
      // Continuous acquisition is refused for scanned resolution modes.
      return !resolution.IsScannedMode;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <returns>The number of cameras attached to the system</returns>
    protected internal virtual int CydaVia_GetNumberofCameras()
    {
      // The default reports zero cameras.
      return 0;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_InitCamera(int cameraIndex)
    {
      // The default fails with INDEXERR. Through CheckResult this becomes the generic numbered
      // error, so only overridden wrappers succeed where results are checked; where a result is
      // ignored, the ref arguments keep their starting values.
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index</param>
    /// <param name="camInfo">The camera info pointer</param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_Info(int cameraIndex, ref DllCydaVia.SMCAMINFO camInfo)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_CloseCamera(int cameraIndex)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="enable">Enable or disable danger messages</param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_SetErrorMessages(bool enable)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <param name="min">Returns the minimum exposure time in microseconds.</param>
    /// <param name="max">Returns the maximum exposure time in microseconds.</param>
    /// <param name="inc">Returns the increment of the exposure time, if no increment available this parameter returns 0.
    /// And min is the minimum exposure time and any value between can be set</param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_GetExposureRange(int cameraIndex, ref int min, ref int max, ref int inc)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <param name="microseconds">Exposure time, between min and max and being k*inc if inc>0</param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_SetExposure(int cameraIndex, int microseconds)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <param name="microseconds">current exposure time</param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_GetCurrentExposure(int cameraIndex, ref int microseconds)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <returns>Number of resolutions supported by this camera</returns>
    protected internal virtual int CydaVia_GetNumberOfResolutions(int cameraIndex)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <param name="index">Index of the mode to evaluate, must be between 0 and No of resolutions -1</param>
    /// <param name="width">The width of the mode</param>
    /// <param name="height">The height of the mode</param>
    /// <param name="mode">The mode id of the resolution</param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_GetResolutionValues(int cameraIndex, int index, ref int width, ref int height, ref int mode)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <param name="resolution">The resolution mode to set</param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_SetResolution(int cameraIndex, int resolution)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <returns>The current resolution mode</returns>
    protected internal virtual int CydaVia_GetCurrentResolution(int cameraIndex)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <param name="binning">Binning index to evaluate, must be between 0 and No of binnings -1</param>
    /// <param name="hasBinning">Reference to store the result of the call</param>
    protected internal virtual int CydaVia_HasBinning(int cameraIndex, int wishedBinning, ref bool hasBinning)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <param name="binning">Binning index to evaluate, must be between 0 and No of binnings -1</param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_SetBinning(int cameraIndex, int binning)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <param name="binning">Binning</param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_GetCurrentBinning(int cameraIndex, ref int binning)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <param name="wishedBpp">Bit depth to evaluate, must be camera specific</param>
    /// <param name="hasBpp">Reference to store the result of the call</param>
    protected internal virtual int CydaVia_HasBitsPerPixel(int cameraIndex, int wishedBpp, ref bool hasBpp)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <param name="bpp">new bit depth, must be camera specific</param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_SetBitsPerPixel(int cameraIndex, int bpp)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <returns></returns>
    protected internal virtual int CydaVia_GetCurrentBitsPerPixel(int cameraIndex)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <param name="width">current image data width</param>
    /// <param name="height">current image data height</param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_GetCurrentDataSize(int cameraIndex, ref int width, ref int height)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <param name="packing">Set packing mode</param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_EnablePacking(int cameraIndex, int packing)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <param name="imageData">Points to an image data buffer of allocated size</param>
    /// <param name="allocatedSize">Allocated size of the image buffer in bytes</param>
    /// <param name="callback">The progress image and abort callback function, this function is called after each progress step</param>
    /// <param name="userParam">A user value, this user value is transfered to all callback functions of the continuous callback</param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_AcquisitionEx(int cameraIndex, IntPtr imageData, int allocatedSize, DllCydaVia.ImageProcEx callback, IntPtr userParam)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_StartFastAcquisition(int cameraIndex)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_AbortFastAcquisition(int cameraIndex)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <param name="imageData">Points to an image data buffer of allocated size</param>
    /// <param name="allocatedSize">Allocated size of the image buffer in bytes</param>
    /// <param name="startNext">Enable or disable direct start of next image, must be enabled to achieve fast readout</param>
    /// <returns></returns>
    protected internal virtual int CydaVia_IsFastAcquisitionReady(int cameraIndex, IntPtr imageData, int allocatedSize, bool startNext)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <param name="context">OUT: Returns a pointer to the IP's context memory</param>
    /// <param name="contextByteSize">OUT: Returns the allocated memory size for the IP's context memory</param>
    /// <param name="callback"></param>
    /// <param name="imageByteSize">Image byte size</param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_GetIPInfo(int cameraIndex, ref IntPtr context, ref int contextByteSize, DllCydaVia.ContinuousCallbackProc callback, ref int imageByteSize)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="context">The image decoder's context memory pointer</param>
    /// <param name="imageData"></param>
    /// <param name="imageDataToProcess"></param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_ExecuteIPFunction(IntPtr context, IntPtr imageData, IntPtr imageDataToProcess)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <param name="lengthOfSequence">Number of exposure times within sequence</param>
    /// <param name="microseconds">Exposure time in microseconds</param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_SetExposureSequence(int cameraIndex, int lengthOfSequence, IntPtr microseconds)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <param name="priority">A bit coded priority field</param>
    /// <param name="userParam">A user value, this user value is transfered to all callback functions of the continuous callback</param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_StartContinuousAcquisition(int cameraIndex, int priority, IntPtr userParam)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_StopContinuousAcquisition(int cameraIndex)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <param name="hasFrame">true if camera supports the MCamSetFrameSize call</param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_HasFrame(int cameraIndex, ref bool hasFrame)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <param name="size">Referece to the image output rectangle</param>
    protected internal virtual int CydaVia_GetCurrentFrameSize(int cameraIndex, ref NativeMethods.RECT size)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <param name="size">Reference to the image output rectangle</param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_SetFrameSize(int cameraIndex, ref NativeMethods.RECT size)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <param name="red">Red scaling factor, use a value between 0.1 and 10</param>
    /// <param name="green">Green scaling factor, use a value between 0.1 and 10</param>
    /// <param name="blue">Blue scaling factor, use a value between 0.1 and 10</param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_SetImageWhiteBalance(int cameraIndex, double red, double green, double blue)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <param name="red">Red scaling factor, use a value between 0.1 and 10</param>
    /// <param name="green">Green scaling factor, use a value between 0.1 and 10</param>
    /// <param name="blue">Blue scaling factor, use a value between 0.1 and 10</param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_SetWhiteBalance(int cameraIndex, double red, double green, double blue)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <param name="red">Red scaling factor, use a value between 0.1 and 10</param>
    /// <param name="green">Green scaling factor, use a value between 0.1 and 10</param>
    /// <param name="blue">Blue scaling factor, use a value between 0.1 and 10</param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_GetCurrentWhiteBalance(int cameraIndex, ref double red, ref double green, ref double blue)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <param name="volt">Voltage to set</param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_SetBloomingVoltage(int cameraIndex, int volt)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <param name="volt">Current voltage</param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_GetBloomingVoltage(int cameraIndex, ref int volt)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <param name="enable">Enable or disable color processing</param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_EnableColorProcessing(int cameraIndex, bool enable)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <param name="enable">Shows if color processing is enabled or disabled</param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_IsColorProcessingEnabled(int cameraIndex, ref bool enable)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <param name="red">Red saturation value, use a value between 0.1 and 10</param>
    /// <param name="green">Green saturation value, use a value between 0.1 and 10</param>
    /// <param name="blue">Blue saturation value, use a value between 0.1 and 10</param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_SetColorSaturation(int cameraIndex, double red, double green, double blue)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <param name="enable">Enable or disable hardware trigger</param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_EnableHardwareTrigger(int cameraIndex, bool enable)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <param name="invert">false sets the hardware trigger to active high level, true sets this input to active low level</param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_SetHardwareTriggerPolarity(int cameraIndex, bool invert)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <param name="enable">Shows if hardware trigger is enabled or disabled</param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_IsHardwareTriggerEnabled(int cameraIndex, ref bool enable)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <param name="openDelay">Time in microseconds before switching on the external shutter output before image acquisition</param>
    /// <param name="closeDelay">Time in microseconds before switching off the external shutter output after image acquisition</param>
    /// <param name="exposureTime">Only considered if openDelay or closeDelay are above 0, value is used to calculate the shutter
    /// toggle out signal to switch the shutter only if necessary</param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_SetShutterDelay(int cameraIndex, int openDelay, int closeDelay, int exposureTime)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <param name="openDelay">Time in microseconds before switching on the external shutter output before image acquisition</param>
    /// <param name="closeDelay">Time in microseconds before switching off the external shutter output after image acquisition</param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_GetCurrentShutterDelay(int cameraIndex, ref int openDelay, ref int closeDelay)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <param name="autouse">TRUE lets the camera firmware perform shutter control automatically, by setting the shutter
    /// toggle out signal automatically to correct value for measurement and shutter settling time.
    /// FALSE disables automatic shutter control, the user is responsible for setting this signal</param>
    /// <param name="invert">Setting this value to TRUE causes the shutter signal polarity to be negative</param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_ShutterControl(int cameraIndex, bool autouse, bool invert)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <param name="autouse">If TRUE, the camera firmware automatically sets the TTLOut2-toggle signal to the correct value
    /// for measurement and shutter settling time. If FALSE, automatic shutter control is disabled and the user 
    /// is responsible for manually selecting shutter signals as desired.</param>
    /// <param name="invert">Setting this value to TRUE causes the shutter signal polarity to be negative.</param>
    /// <param name="preSkip">If set is TRUE, the shutter is closed before the readout preSkip-time elapses</param>
    /// <param name="readout">If set is TRUE, the shutter is closed during the readout-phase of the readout</param>
    /// <param name="postSkip">If set is TRUE, the shutter is closed after the readout postSkip-time has elapsed </param>
    protected internal virtual int CydaVia_ShutterControlTTLOut2(int cameraIndex, bool autouse, bool invert, bool preSkip, bool readout, bool postSkip)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <param name="autouse">TRUE lets the camera firmware perform trigger ready control automatically, by setting the signal
    /// automatically to low after the cameras readout period is done.
    /// FALSE disables automatic trigger ready control, the user is responsible for manipulating 
    /// this signal</param>
    /// <param name="invert">Setting this value to TRUE causes the trigger ready signal polarity to be negative</param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_TriggerReadyControl(int cameraIndex, bool autouse, bool invert)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <param name="callback">The progress image and abort callback function, this function is called after each progress step</param>
    /// <param name="userParam">A user value, this user value is transfered to all callback functions of the continuous callback</param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_CalculateBlackRefEx(int cameraIndex, DllCydaVia.ImageProcEx callback, IntPtr userParam)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <param name="reference">The black reference data</param>
    /// <param name="byteSize">The black reference data scalar data type size</param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_SaveBlackRef(int cameraIndex, byte[] reference, int byteSize)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <param name="reference">The black reference data</param>
    /// <param name="byteSize">The black reference data scalar data type size</param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_RestoreBlackRef(int cameraIndex, byte[] reference, int byteSize)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <param name="enable">Enable or disable black reference corrections. The black reference must be valid before you enable
    /// the black reference corrections.</param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_SetBlackRef(int cameraIndex, bool enable)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <param name="getBlackReference">States whether black reference correction is currently enabled or not</param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_GetCurrentBlackRef(int cameraIndex, ref bool getBlackReference)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <param name="size">The return size in bytes</param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_GetBlackReferenceDataSize(int cameraIndex, ref int size)
    {
      // The size is taken from resolution index 0, whatever resolution is currently active.
      int width = 0;
      int height = 0;
      int mode = 0;
      int res = this.CydaVia_GetResolutionValues(this.CameraId, 0, ref width, ref height, ref mode);
      // Two bytes per pixel over two rows more than the image height: for 1388x1040 that is
      // 1388*1042*2 = 2,892,592 bytes. DownloadBlackRefData and UploadBlackRefData use the same
      // formula, and a saved file reloads only if the sizes agree.
      size = width * (height + 2) * 2;
      return res;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <param name="callback">The progress image and abort callback function, this function is called after each progress step</param>
    /// <param name="userParam">A user value, this user value is transfered to all callback functions of the continuous callback</param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_CalculateWhiteRefEx(int cameraIndex, DllCydaVia.ImageProcEx callback, IntPtr userParam)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <param name="enable">Enable or disable white reference correction. The white reference must be valid befre you enable white reference correction</param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_SetWhiteRef(int cameraIndex, bool enable)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <param name="getWhiteReference">States whether white reference correction is currently enabled or not</param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_GetCurrentWhiteRef(int cameraIndex, ref bool getWhiteReference)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <param name="hasWhiteReference">true if white reference exists</param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_HasWhiteTable(int cameraIndex, ref bool hasWhiteReference)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <param name="table">Pointer to the data</param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_SetWhiteTable(int cameraIndex, IntPtr table)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <param name="table">Pointer to the data</param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_GetWhiteTable(int cameraIndex, IntPtr table)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <param name="size">The return size in bytes</param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_GetWhiteReferenceDataSize(int cameraIndex, ref int size)
    {
      int width = 0;
      int height = 0;
      int mode = 0;
      int res = this.CydaVia_GetResolutionValues(cameraIndex, 0, ref width, ref height, ref mode);
      // Two bytes per pixel over the full sensor of resolution index 0, with no extra rows:
      // 1388x1040 gives 2,887,040 bytes. UseShadingReference compares stored tables against this
      // value, and DefineShadingReference uses it as the width of the delivered table image.
      size = width * height * 2;
      return res;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <param name="logGain">Returns the current analog gain. 0dB can be obtained by the value 256</param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_ReadAnalogGain(int cameraIndex, ref int logGain)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <param name="logGain">The current analog gain</param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_WriteAnalogGain(int cameraIndex, int logGain)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <param name="enable">Enable or disables 8 Bit line compression; default is false.</param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_Enable8bitCompression(int cameraIndex, bool enable)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <param name="callback">Callback function to be called after all BusReset operations are done.</param>
    /// <param name="userParam">A user value, this user value is transfered to all callback functions of the continuous callback</param>
    /// <returns>BadConfigurationError if BusReset functions are disabled. Else NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_SetBusresetCallback(int cameraIndex, DllCydaVia.BusresetProc callback, IntPtr userParam)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <param name="enable">Enables or disables the multi shot acquisition</param>
    /// <param name="imageCount">Sets the number of images to allocate memory for</param>
    /// <returns>UnsupportedFunctionError if camera not supports MCam_AcquisitionMulti/Ex calls. Else NoError</returns>
    protected internal virtual int CydaVia_EnableMultiShot(int cameraIndex, bool enable, int imageCount)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Interface function that must be overwritten and implements calling the corresponding native driver function.
    /// </summary>
    /// <param name="cameraIndex">Camera index, note that the index must before 0 and the number of cameras -1, but starting
    /// counting from the last connected camera whicht had index 0</param>
    /// <param name="number">Reference to the queried number of pixel clocks</param>
    /// <returns>ErrorType.NOERR if operation was successful</returns>
    protected internal virtual int CydaVia_GetNumberOfPixelClocks(int cameraIndex, ref int number)
    {
      // The default reports zero clocks with a success code, so InitializeCore does not create the
      // PixelClock parameter.
      number = 0;
      return 0;
    }
    
    /// <summary>
    /// Sets the pixel clock.
    /// </summary>
    /// <param name="cameraIndex">Camera index.</param>
    /// <param name="index">The index.</param>
    /// <returns>The result of the interop call.</returns>
    protected internal virtual int CydaVia_SetPixelClock(int cameraIndex, int index)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }


    /// <summary>
    /// Gets the current pixel clock.
    /// </summary>
    /// <param name="cameraIndex">Camera index.</param>
    /// <param name="index">The index.</param>
    /// <returns>The result of the interop call.</returns>
    protected internal virtual int CydaVia_GetCurrentPixelClock(int cameraIndex, ref int index)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Gets the current pixel clock.
    /// </summary>
    /// <param name="cameraIndex">Camera index.</param>
    /// <param name="index">The index.</param>
    /// <param name="value">Queried value</param>
    /// <returns>The result of the interop call.</returns>
    protected internal virtual int CydaVia_GetPixelClockValue(int cameraindex, int index, ref int value)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Gets the current size of the image that has been acquired by MCam_Acquisition() or automatically by fast acquisition.
    /// </summary>
    /// <param name="cameraindex">Camera index.</param>
    /// <param name="size">Queried size</param>
    /// <returns>The result of the interop call.</returns>
    protected internal virtual int CydaVia_GetCurrentImageDataSize(int cameraindex, ref int size)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Gets the current maximum size of the image data in bytes that can be returned using MCam_Acquisition call.
    /// </summary>
    /// <param name="cameraindex">Camera index.</param>
    /// <param name="size">Queried size</param>
    /// <returns>The result of the interop call.</returns>
    protected internal virtual int CydaVia_GetMaxImageDataSize(int cameraindex, ref int size)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Sets the selected parameter set
    /// </summary>
    /// <param name="cameraindex">Camera index.</param>
    /// <param name="selector">Selected parameter selector</param>
    /// <returns>The result of the interop call.</returns>
    protected internal virtual int CydaVia_SetSelectedParameterSet(int cameraindex, int selector)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Gets the selected parameter set
    /// </summary>
    /// <param name="cameraindex">Camera index.</param>
    /// <param name="selector">Queried parameter selector</param>
    /// <returns>The result of the interop call.</returns>
    protected internal virtual int CydaVia_GetSelectedParameterSet(int cameraindex, ref int selector)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Sets the active parameter set
    /// </summary>
    /// <param name="cameraindex">Camera index.</param>
    /// <param name="selector">Selected parameter selector</param>
    /// <returns>The result of the interop call.</returns>
    protected internal virtual int CydaVia_SetActiveParameterSet(int cameraindex, int selector)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Gets the active parameter set
    /// </summary>
    /// <param name="cameraindex">Camera index.</param>
    /// <param name="selector">Queried parameter selector</param>
    /// <returns>The result of the interop call.</returns>
    protected internal virtual int CydaVia_GetActiveParameterSet(int cameraindex, ref int selector)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Copies the source set to the destination set
    /// </summary>
    /// <param name="cameraindex">Camera index.</param>
    /// <param name="sourceSelector">Selected parameter selector</param>
    /// <param name="destinationSelector">Selected parameter selector</param>
    /// <returns>The result of the interop call.</returns>
    protected internal virtual int CydaVia_CopyParameterSet(int cameraindex, int sourceSelector, int destinationSelector)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Sets the number of available parameter sets
    /// </summary>
    /// <param name="cameraindex">Camera index.</param>
    /// <param name="count">Count.</param>
    /// <returns>The result of the interop call.</returns>

    protected internal virtual int CydaVia_SetParameterSetCount(int cameraindex, int count)
    {
      return (int)DllCydaVia.ErrorType.INDEXERR;
    }

    /// <summary>
    /// Disconnects the camera.
    /// </summary>
    protected override void Disconnect()
    {
      if (log.IsDebugEnabled)
      {
        log.Debug(this.UniqueName + " Disconnect()");
      }
      // The camera is closed only if InitCamera succeeded; the close result is not checked.
      if (this.isInitialized)
      {
        this.CydaVia_CloseCamera(this.CameraId);
      }
    }

    protected override void AddCommands(CameraCommands commands)
    {
      // Adds the commands for black reference, shading reference, and automatic and interactive
      // white balance to those of the base class.
      base.AddCommands(commands);

      commands.AddCommand(CameraCommands.DefineBlackReferenceCommandKey);
      commands.AddCommand(CameraCommands.DefineShadingReferenceCommandKey);
      commands.AddCommand(CameraCommands.SetWhiteBalanceAutomaticCommandKey);
      commands.AddCommand(CameraCommands.SetWhiteBalanceInteractiveCommandKey);
    }

    /// <summary>
    /// Gets the raw image decoder identifier.
    /// </summary>
    /// <returns>The raw image identifier.</returns>
    protected virtual ZisRawCompression GetRawImageDecoderId()
    {
      // The decoder ID chosen here must create CydaViaGraphDecoderParameters, or
      // InitializeDecoderArray throws when continuous acquisition starts.
      return ZisRawCompression.Uncompressed;
    }

    protected virtual Size GetCameraPixelDistances()
    {
      // Throws unless overridden. InitializeCore and ValidateParameters both call it, so every
      // concrete driver must supply pixel distances.
      throw new NotImplementedException("GetCameraPixelDistances");
    }

    /// <summary>
    /// Gets the nir mode parameter.
    /// </summary>
    /// <param name="nir_mode_voltage">The nir mode blooming voltage.</param>
    /// <param name="vis_mode_voltag">The vis mode blooming voltage.</param>
    /// <returns>True when a nir mode is supported otherwise false.</returns>
    protected virtual bool GetNirModeParameter(ref int nir_mode_voltage, ref int vis_mode_voltag)
    {
      // Returning false leaves both voltages untouched and keeps the NIR parameter hidden.
      return false;
    }

    /// <summary>
    /// Determines whether this instance has TTL out2.
    /// </summary>
    /// <returns>
    ///   <c>true</c> if this instance has TTL out2; otherwise, <c>false</c>.
    /// </returns>
    protected virtual bool HasTTLOut2()
    {
      // When this returns true, InitializeCore offers the TTLOut2Mode list and
      // SetOutputSignalState sends its bits through CydaVia_ShutterControlTTLOut2.
      return false;
    }

    protected virtual bool HasTriggerReady()
    {
      return false;
    }

    /// <summary>
    /// Determines whether [has custom signals for fast acquisition].
    /// </summary>
    /// <returns>
    ///   <c>true</c> if [has custom signals for fast acquisition]; otherwise, <c>false</c>.
    /// </returns>
    protected virtual bool HasCustomSignalsForFastAcquisition()
    {
      // When this returns true, the EnableSignalsForFastAcq switch appears. Setting it routes
      // output signal setup to SetCustomSignalsForFastAcquisition instead of the plain shutter
      // control.
      return false;
    }

    /// <summary>
    /// Determines whether this instance has analog gain.
    /// </summary>
    /// <returns>
    /// 	<c>true</c> if this instance has analog gain; otherwise, <c>false</c>.
    /// </returns>
    protected virtual bool HasAnalogGain()
    {
      // Delegates to AnalogGainHandling. Only when it returns true does InitializeCore create
      // gainHandling.
      return AnalogGainHandling.HasAnalogGain(this);
    }

    protected virtual bool CanSwitchADCResolution()
    {
      // When false, the ReadoutSpeed parameter is hidden and packing is never switched.
      return false;
    }

    protected virtual CameraItemCollection GetReadOutSpeedItems()
    {
      // Item 0 keeps packing on and item 1 turns it off; SetCameraValues maps ReadoutSpeed 1 to
      // CydaVia_EnablePacking(0).
      CameraItemCollection readoutSpeed = new CameraItemCollection();

      readoutSpeed.Add(new CameraItem(0, Localizer.Instance.GetString("CameraControl_ReadoutSpeedPacked", "High speed")));
      readoutSpeed.Add(new CameraItem(1, Localizer.Instance.GetString("CameraControl_ReadoutSpeedUnpacked", "High accuracy")));

      return readoutSpeed;
    }

    /// <summary>
    /// Gets the exposure range.
    /// </summary>
    /// <param name="min">The min.</param>
    /// <param name="max">The max.</param>
    protected virtual void GetExposureRange(ref int min, ref int max)
    {
    }

    /// <summary>
    /// Selects the callback-based standard continuous mode; returning false makes
    /// PerformContinuousAcquisition use the polling fallback.
    /// </summary>
    protected virtual bool CanPerformContinuousAcquisition()
    {
      return true;
    }

    /// <summary>
    /// Gets all for the camera supported resolutions.
    /// </summary>
    /// <param name="mono_resolutions">The mono resolutions.</param>
    /// <param name="color_resolutions">The color resolutions.</param>
    /// <remarks>
    /// You must provide corresponding binning modes and binning values (see class ResolutionSetting). Note that the binning mode is a camera mode and
    /// the binning value the corresponding binning factor. e.g. a camera may provide the binning mode 8 for a 2x2 binning. You must derive 2 from the corresponding binning value list.
    /// </remarks>
    protected virtual void GetResolutions(ref List<ResolutionSetting> mono_resolutions, ref List<ResolutionSetting> color_resolutions) 
    {
      // Throws unless overridden. ResetCamera calls it from the constructor, so a driver without
      // resolution tables cannot be created.
      throw new NotImplementedException("GetResolutions");
    }

    /// <summary>
    /// Gets the default resolution.
    /// </summary>
    /// <returns>The default resolution.</returns>
    protected virtual int GetDefaultResolution()
    {
      // Index into the mono or color resolution list. It is sent to the camera as a resolution
      // mode by InitializeCore and SetToDefaultState.
      return 0;
    }

    /// <summary>
    /// Gets the live speed settings.
    /// </summary>
    /// <param name="mono_resolutions">The mono_resolutions.</param>
    /// <param name="mono_binnings">The mono_binnings.</param>
    /// <param name="color_resolutions">The color_resolutions.</param>
    /// <param name="color_binnings">The color_binnings.</param>
    protected virtual void GetLiveSpeedSettings(ref int[] mono_resolutions, ref int[] mono_binnings, ref int[] color_resolutions, ref int[] color_binnings)
    {
      // The default live tables are indexed by LiveSpeed 0..2 (slow, medium, fast). All use
      // resolution mode 0, with binning modes 1, 2, 4 for mono and 1, 3, 5 for color. These are
      // camera binning modes and are turned into factors by GetBinningValueByMode.
      mono_resolutions = new int[3];
      mono_binnings = new int[] { 1, 2, 4 };

      color_resolutions = new int[3];
      color_binnings = new int[] { 1, 3, 5 };
    }

    /// <summary>
    /// Gets the binning value by mode.
    /// </summary>
    /// <param name="modeIndex">Resolution index.</param>
    /// <param name="binningMode">Binning mode.</param>
    /// <returns>Binning value.</returns>
    protected virtual int GetBinningValueByMode(int modeIndex, int binningMode)
    {
      // The default treats the binning mode as the binning factor, so mode 2 means 2x2.
      return binningMode;
    }

    /// <summary>
    /// Gets the relative intensity for the camera setting.
    /// </summary>
    /// <param name="resolutionModeIndex">Resolution index.</param>
    /// <param name="binningFactor">Binning value.</param>
    /// <param name="parameters">Camera parameters.</param>
    /// <returns>Relative intensity.</returns>
    protected virtual double GetRelativeIntensity(int resolutionModeIndex, int binningFactor, CameraParameterCollection parameters)
    {
      // The default relative intensity is the binning factor. GetLiveExposureScaling divides the
      // snap value by the live value: snap binning 1 and live binning 4 give 0.25.
      return this.GetBinningValueByMode(resolutionModeIndex, binningFactor);
    }

    /// <summary>
    /// Gets the trigger modes.
    /// </summary>
    /// <returns>The trigger modes.</returns>
    protected virtual CameraItemCollection GetTriggerModes()
    {
      // TriggerMode 1 (active low) is sent as the inverted polarity by ValidateParameters and
      // SetCameraValues.
      CameraItemCollection triggerModes = new CameraItemCollection();

      triggerModes.Add(new CameraItem(0, Localizer.Instance.GetString("CameraControl_ActiveHigh", "Active High")));
      triggerModes.Add(new CameraItem(1, Localizer.Instance.GetString("CameraControl_ActiveLow", "Active Low")));

      return triggerModes;
    }

    /// <summary>
    /// Initializes the camera.
    /// </summary>
    /// <param name="parameters">Parameters</param>
    /// <exception cref="Exception">The camera is already initialized</exception>
    protected override void InitializeCore(CameraParameterCollection parameters)
    {
      if (log.IsDebugEnabled)
      {
        log.Debug(this.UniqueName + " Initialize()");
      }

      // Each initialization starts with references held on the camera.
      this.UseInternalReferenceSupport = false;
      try
      {
        // Older SDKs may throw here; the exception is logged as a warning and initialization
        // continues. A failure result code is ignored.
        this.CydaVia_SetErrorMessages(false);
      }
      catch
      {
        log.Warn(this.ToString() + ".Initialize - the camera SDK does not support McamSetErrorMessages");
      }

			// Clears the parameter cache so that nothing from a previous session counts as already
			// applied.
			this.ClearCachedParameters();

      if (this.CanSwitchADCResolution())
      {
        //Readout Speed
        this.CydaVia_EnablePacking(this.CameraId, 1);

        // Packing starts enabled, matching ReadoutSpeed 0 (high speed), so SetCameraValues detects
        // the first real change.
        this.packingEnabled = 1;
        parameters.HasReadoutSpeed = true;
        parameters.ReadoutSpeedListItems = this.GetReadOutSpeedItems();
        parameters.ReadoutSpeed = 0;
        parameters.IsReadoutSpeedEnabled = true;
      }
      else
      {
        parameters.HasReadoutSpeed = false;
      }

      // Bits per channel: a color camera reporting 36 bits yields 12 here.
      int bits = this.GetCameraBitsPerPixel();
      parameters.ValidBits = bits;

      // The safe mode switch is shown but disabled, and its value starts from the field's default
      // of true.
      parameters.SetAvailable("ContinuousAcquisitionSafeMode", true);
      parameters.SetGuiHint("ContinuousAcquisitionSafeMode", GuiHintType.GuiVisibleDisabled);
      parameters.SetMode("ContinuousAcquisitionSafeMode", ParameterMode.CameraSettings);
      parameters.SetType("ContinuousAcquisitionSafeMode", ParameterType.Boolean);
      parameters.SetValue("ContinuousAcquisitionSafeMode", PropertyConverter.GetInvariantStringFromBoolean(this.continuousAcquisitionSafeMode));
      parameters.SetEnabled("ContinuousAcquisitionSafeMode", true);

      if (this.HasTTLOut2())
      {
        parameters.SetAvailable(TTLOut2ModeKey, true);
        parameters.SetGuiHint(TTLOut2ModeKey, GuiHintType.GuiKeyVisibleEnabled);
        parameters.SetMode(TTLOut2ModeKey, ParameterMode.CameraSettings);
        parameters.SetType(TTLOut2ModeKey, ParameterType.Integer);
        parameters.SetValue(TTLOut2ModeKey, PropertyConverter.GetInvariantStringFromInt32(0));

        // Each item index is a bit mask read by SetOutputSignalState: 1 for readout, 2 for
        // pre-skip and 4 for post-skip. Item 3 therefore means pre-skip plus readout, and item 7
        // sets all three.
        CameraItemCollection ttlOut2Items = new CameraItemCollection();
        ttlOut2Items.Add(new CameraItem(0, "Off"));
        ttlOut2Items.Add(new CameraItem(1, "Readout"));
        ttlOut2Items.Add(new CameraItem(2, "PreSkip"));
        ttlOut2Items.Add(new CameraItem(3, "PreSkip+Readout"));
        ttlOut2Items.Add(new CameraItem(4, "PostSkip"));
        ttlOut2Items.Add(new CameraItem(5, "Readout+PostSkip"));
        ttlOut2Items.Add(new CameraItem(6, "PreSkip+PostSkip"));
        ttlOut2Items.Add(new CameraItem(7, "Busy (PreSkip+Readout+PostSkip)"));
        parameters.SetListItems(TTLOut2ModeKey, ttlOut2Items);
        parameters.SetEnabled(TTLOut2ModeKey, true);
      }
      else
      {
        parameters.SetAvailable(TTLOut2ModeKey, false);
      }

      if (this.HasCustomSignalsForFastAcquisition())
      {
        parameters.SetAvailable(EnableSignalsForFastAcqKey, true);
        parameters.SetGuiHint(EnableSignalsForFastAcqKey, GuiHintType.GuiButtonVisibleEnabled);
        parameters.SetMode(EnableSignalsForFastAcqKey, ParameterMode.CameraSettings);
        parameters.SetType(EnableSignalsForFastAcqKey, ParameterType.Boolean);
        // Custom fast-acquisition signals start switched off, so plain shutter control is used
        // until the user enables them.
        parameters.SetValue(EnableSignalsForFastAcqKey, PropertyConverter.GetInvariantStringFromBoolean(false));
      }

      parameters.SetAvailable("CameraBias", true);
      // For 12 valid bits the bias is 32, the pixel accuracy 1/4096 and the pixel maximum 4095.
      parameters.CameraBias = this.GetCydaViaBias(bits);

      parameters.SetAvailable("CameraPixelAccuracy", true);
      parameters.CameraPixelAccuracy = 1.0 / (1 << bits);

      parameters.SetAvailable("CameraPixelMaximum", true);
      parameters.CameraPixelMaximum = (1 << bits) - 1;

      parameters.SetAvailable("CameraPixelMinimum", true);
      parameters.CameraPixelMinimum = 0;

      // NIR mode is offered only when GetNirModeParameter supplied the voltages; NIRMode starts
      // switched on.
      if (this.nirModeEnabled)
      {
        parameters.HasNIRMode = true;
        parameters.IsNIRModeEnabled = this.nirModeEnabled;
      }

      // No reference survives an initialization. Shading is offered but off until one is defined
      // or selected.
      this.isBlackRefLoaded = false;
      this.isWhiteRefLoaded = false;
      parameters.HasShadingReference = true;
      parameters.ShadingReference = false;
      parameters.IsShadingReferenceEnabled = false;

      // Camera and image pixel distances start equal; ValidateParameters later scales the image
      // value by binning and resolution scale.
      Size cameraPixelDistances = this.GetCameraPixelDistances();
      parameters.CameraPixelDistances = cameraPixelDistances;
      parameters.ImagePixelDistances = cameraPixelDistances;

      parameters.HasResolution = true;
      // The native result is not checked, and currentMode is not updated, so SetToDefaultState
      // sends the mode again.
      parameters.Resolution = this.GetDefaultResolution();
      this.CydaVia_SetResolution(this.CameraId, parameters.Resolution);

      parameters.HasBinningList = true;
      // -1 is out of range on purpose; ValidateParameters clamps it to the first binning entry.
      parameters.BinningListItem = -1;
      parameters.SetLabel("Resolution", Localizer.Instance.GetString("CameraControl_Resolution", "Resolution"));
      
      // Monochrome sensors hide the color mode, white balance, white balance offset and saturation
      // parameters.
      if (!this.isColorCamera)
      {
        log.Info(this.UniqueName + ".InitializeCamera - monochrome sensor");

        parameters.HasColorMode = false;
        parameters.HasWhiteBalance = false;
        parameters.HasWhiteBalanceOffset = false;
        parameters.HasColorSaturation = false;
      }
      else
      {
        log.Info(this.UniqueName + ".InitializeCamera - color sensor");

        parameters.HasColorMode = true;
        parameters.HasWhiteBalance = true;
        parameters.HasWhiteBalanceOffset = true;
        parameters.HasColorSaturation = true;

        parameters.ColorMode = CameraParameterCollection.RGBColorMode;
        parameters.IsColorModeEnabled = true;

        parameters.IsWhiteBalanceEnabled = true;
        parameters.IsWhiteBalanceOffsetEnabled = true;
        parameters.IsColorSaturationEnabled = true;

        // Color bit depth is written as three times the channel depth (12 becomes 36), and the
        // default resolution is sent again after the depth change.
        this.CydaVia_SetBitsPerPixel(this.CameraId, parameters.ValidBits * 3);
        this.CydaVia_SetResolution(this.CameraId, this.GetDefaultResolution());

        CameraWhiteBalanceCalibrations whiteBalanceCalibrations = new CameraWhiteBalanceCalibrations();
        this.GetWhiteBalanceCalibrations(whiteBalanceCalibrations);
        // Without stored calibrations, two entries are derived from the camera's current balance:
        // "3200K" as read, and "5500K" with red, green and blue scaled by 0.44, 0.55 and 0.74, so
        // 1.0/1.0/1.0 becomes 0.44/0.55/0.74. The read result is unchecked; on failure all values
        // stay 0 and SetCameraValues will not write them.
        if (whiteBalanceCalibrations.Values.Count == 0)
        {
          double red = 0.0;
          double green = 0;
          double blue = 0;
          this.CydaVia_GetCurrentWhiteBalance(this.CameraId, ref red, ref green, ref blue);

          whiteBalanceCalibrations.Add("3200K", new CameraWhiteBalanceValues(red, green, blue));

          red = red * 0.44;
          green = green * 0.55;
          blue = blue * 0.74;

          whiteBalanceCalibrations.Add("5500K", new CameraWhiteBalanceValues(red, green, blue));
        }
        parameters.WhiteBalanceCalibrations = whiteBalanceCalibrations;
        // The first calibration becomes the starting white balance, and SetToDefaultState uses it
        // again.
        parameters.WhiteBalance = whiteBalanceCalibrations.Values[0];

        // The offset range -3..3 is mapped in SetCameraValues to offset*1000+5000, so it spans
        // 2000..8000 before AdjustForTemperature.
        parameters.WhiteBalanceOffset = 0.0;
        parameters.MinWhiteBalanceOffset = -3.0;
        parameters.MaxWhiteBalanceOffset = 3.0;
				parameters.WhiteBalanceOffsetIncrement = 0.1;

        // Saturation is kept in 0..1 with a default of 0.5. SetCameraValues doubles it, so 0.5
        // reaches the camera as 1.0.
        parameters.ColorSaturation = 0.0;
        parameters.MinColorSaturation = 0.0;
        parameters.MaxColorSaturation = 1.0;
        parameters.ColorSaturationIncrement = 0.1;
        parameters.DefaultColorSaturation = 0.5;
      }

      int exposureTimeMin = 0, exposureTimeMax = 0, exposureTimeIncrement = 0;
      // The native range comes first, then the GetExposureRange hook may replace min and max; the
      // increment always comes from the camera. The result is unchecked, so zeros remain on
      // failure.
      this.CydaVia_GetExposureRange(this.CameraId, ref exposureTimeMin, ref exposureTimeMax, ref exposureTimeIncrement);

      this.GetExposureRange(ref exposureTimeMin, ref exposureTimeMax);

      int currentExposureTimeUS = 0;
      this.CydaVia_GetCurrentExposure(this.CameraId, ref currentExposureTimeUS);

      // The camera works in microseconds and the parameters in milliseconds: 20,000 µs becomes 20
      // ms.
      parameters.ExposureTime = currentExposureTimeUS / 1000.0;
      parameters.MinExposureTime = exposureTimeMin / 1000.0;
      
      // configured maximum defaults to 10 min
			double expoMaxInConfig = InitializationSettings.Instance.GetValue(this.Model, "MaximumExposureTime", 600000.0);
      // A device maximum of 3,600,000,000 µs gives 3,600,000 ms and is cut to 60,000 ms. With the
      // default configured 600,000 ms, the parameter maximum is then 60,000 ms.
      double expoMaxFromDevice = Math.Min(exposureTimeMax / 1000.0, 60000.0); // must not exceed 60sec for axioplan
			parameters.MaxExposureTime = Math.Min(expoMaxInConfig, expoMaxFromDevice); // take any value assuming that a user knows what he does in the driver.ini

      // An increment of 0 from the camera means exposure times are continuous.
      parameters.ExposureTimeIncrement = exposureTimeIncrement / 1000.0;

      parameters.IsExposureTimeEnabled = true;

      if (this.HasAnalogGain())
      {
        // Gain handling is created only when the camera has analog gain; otherwise gainHandling
        // stays null for the life of the driver.
        this.gainHandling = new AnalogGainHandling(this, this.GetGainSettings());
        this.gainHandling.Initialize(parameters);
      }

      // The maximum frame and the initial frame are the whole sensor at resolution index 0.
      this.maxFrameSize = this.GetMaximumFrameSize();
      parameters.MaxFrame = new Rect(this.maxFrameSize);
      parameters.Frame = parameters.MaxFrame;

      parameters.HasLiveSpeed = true;
      parameters.IsLiveSpeedEnabled = true;
      parameters.LiveSpeed = 0;
      // The three live speed items are the indices into the live resolution and binning tables.
      CameraItemCollection liveSpeed = new CameraItemCollection();
      liveSpeed.Add(new CameraItem(0, Localizer.Instance.GetString("CameraControl_Slow", "Slow")));
      liveSpeed.Add(new CameraItem(1, Localizer.Instance.GetString("CameraControl_Medium", "Medium")));
      liveSpeed.Add(new CameraItem(2, Localizer.Instance.GetString("CameraControl_Fast", "Fast")));
      parameters.LiveSpeedItems = liveSpeed;

      parameters.HasTrigger = true;
      parameters.IsTriggerEnabled = true;
      parameters.Trigger = false;

      parameters.HasTriggerMode = true;
      parameters.IsTriggerModeEnabled = true;
      parameters.TriggerModeItems = this.GetTriggerModes();
      parameters.TriggerMode = 0;
      // Hardware trigger starts off with active-high polarity on the camera, matching Trigger
      // false and TriggerMode 0.
      this.CydaVia_EnableHardwareTrigger(this.CameraId, false);
      this.CydaVia_SetHardwareTriggerPolarity(this.CameraId, false);

      parameters.HasSnapShutter = true;
      parameters.IsSnapShutterEnabled = true;
      parameters.SnapShutter = false;

      parameters.HasLiveShutter = true;
      parameters.IsLiveShutterEnabled = true;
      parameters.LiveShutter = false;

      parameters.HasShutterMode = true;
      parameters.IsShutterModeEnabled = true;
      CameraItemCollection shutterModes = new CameraItemCollection();
      shutterModes.Add(new CameraItem(0, Localizer.Instance.GetString("CameraControl_ActiveHigh", "Active High")));
      shutterModes.Add(new CameraItem(1, Localizer.Instance.GetString("CameraControl_ActiveLow", "Active Low")));
      parameters.ShutterModeItems = shutterModes;
      parameters.ShutterMode = 0;
      // Shutter outputs start under manual control, not inverted, with TTLOut2 mode 0.
      this.SetOutputSignalState(parameters, false, false, 0);

      int shutterOpenDelayUS = 0, shutterCloseDelayUS = 0;
      this.CydaVia_GetCurrentShutterDelay(this.CameraId, ref shutterOpenDelayUS, ref shutterCloseDelayUS);

      parameters.HasShutterOpenDelay = true;
      parameters.IsShutterOpenDelayEnabled = true;
      // The camera delay is in microseconds and the parameter in milliseconds: 5000 µs becomes 5.0
      // ms. The allowed range is 0..102 ms in 1 µs steps, and no close delay is offered.
      parameters.ShutterOpenDelay = shutterOpenDelayUS * 0.001;
      parameters.MinShutterOpenDelay = 0.00;
      parameters.MaxShutterOpenDelay = 102.0;
      parameters.ShutterOpenDelayIncrement = 0.001;
      parameters.HasShutterCloseDelay = false;

      int numberOfPixelClocks = 0;
      this.CydaVia_GetNumberOfPixelClocks(this.CameraId, ref numberOfPixelClocks);
      if (numberOfPixelClocks > 0)
      {
        CameraParameterCollection.CreateStandardParameter(parameters, PixelClockParameterKey, 0);
        parameters.SetType(PixelClockParameterKey, ParameterType.Integer);
        parameters.SetLabelInSection(PixelClockParameterKey, CameraParameterCollection.AcquireSectionKey(), Localizer.Instance.GetString("CameraControl_PixelClock(MHz)", "Readout Speed (MHz)"));
        CameraItemCollection pixelClockItems = new CameraItemCollection();
        int defaultPixelClockIndex = 0;
        // Clock values come in Hz and are labelled in whole MHz by integer division: 39,500,000
        // becomes "39". The default index is the last clock whose label is 39, or 0 when none
        // matches.
        for (int i = 0; i < numberOfPixelClocks; i++)
        {
          int pixelClock = 0;
          this.CydaVia_GetPixelClockValue(this.CameraId, i, ref pixelClock);
          pixelClockItems.Add(new CameraItem(i, PropertyConverter.GetInvariantStringFromDouble((pixelClock / 1000000))));
          if ((pixelClock / 1000000) == 39) // cannot reference devices that are selective at this level - set to arbitrary default
          {
            defaultPixelClockIndex = i;
          }
        }
        parameters.SetListItems(PixelClockParameterKey, pixelClockItems);
        parameters.SetGuiHint(PixelClockParameterKey, GuiHintType.GuiKeyVisibleEnabled);
        parameters.SetEnabled(PixelClockParameterKey, true);
        int currentPixelClock = 0;
        this.CydaVia_GetCurrentPixelClock(this.CameraId, ref currentPixelClock);
        // The current value is the camera's current clock index, and the default value is the 39
        // MHz index chosen above.
        parameters.SetValue(PixelClockParameterKey, PropertyConverter.GetInvariantStringFromInt32(currentPixelClock));
        parameters.SetDefaultValue(PixelClockParameterKey, PropertyConverter.GetInvariantStringFromInt32(defaultPixelClockIndex));
      }

      // The base class initializes after this driver has filled its parameters, so it sees the
      // final availability flags.
      base.InitializeCore(parameters);

      // With camera-side references, the ReferenceImageCount parameter is shown as a button.
      if (!this.useInternalReferenceSupport && parameters.HasReferenceImageCount)
      {
        parameters.SetGuiHint("ReferenceImageCount", GuiHintType.GuiButtonVisibleEnabled); 
      }

      this.SetCachedParameters(parameters);
      
      // SetToDefaultState ends with ClearCachedParameters. The cache written just above is
      // therefore discarded, and the next SetCameraValues sends every value to the camera.
      this.SetToDefaultState(parameters);

      if (log.IsDebugEnabled)
      {
        log.Debug(this.UniqueName + " Initialize() done.");
      }
    }

    /// <summary>
    /// Starts the live acquisition.
    /// </summary>
    /// <param name="parameters">Camera parameters</param>
    protected override void StartLiveCore(CameraParameterCollection parameters)
    {
      base.StartLiveCore(parameters);
      if (log.IsDebugEnabled)
      {
        log.Debug(this.UniqueName + " StartLiveCore() - starting camera acquisition");
      }

      // Starts the native fast acquisition; a failure throws, so the flag below is set only after
      // a successful start.
      this.StartLiveCoreInternal();
      this.isFastAcquisitionActive = true;

      if (log.IsDebugEnabled)
      {
        log.Debug(this.UniqueName + " StartLiveCore() - end");
      }
    }

    /// <summary>
    /// Receives the exposure time list whenever custom fast-acquisition signals are switched on.
    /// The default does nothing.
    /// </summary>
    protected virtual void SetCustomSignalsForFastAcquisition(double[] exposureTimes)
    {
    }

    /// <summary>
    /// Called just before the native continuous start, after the decoders and delivery are
    /// prepared.
    /// </summary>
    protected virtual void PrepareStartContinousAcquisition()
    {
    }

    /// <summary>
    /// Called after the native stop succeeded. It is not reached when the stop or an earlier step
    /// throws.
    /// </summary>
    protected virtual void EndContinousAcquisition()
    {
    }

    protected virtual void StartLiveCoreInternal()
    {
      this.CheckResult(this.CydaVia_StartFastAcquisition(this.CameraId));
    }

    /// <summary>
    /// Stops the live acquisition.
    /// </summary>
    /// <param name="parameters">Camera parameters</param>
    protected override void StopLiveCore(CameraParameterCollection parameters)
    {
      if (log.IsDebugEnabled)
      {
        log.Debug(this.UniqueName + " StopLiveCore() - begin");
      }

      base.StopLiveCore(parameters);

      // The abort result is ignored, so stopping live never fails on a native error.
      this.CydaVia_AbortFastAcquisition(this.CameraId);

      this.isFastAcquisitionActive = false;

      if (log.IsDebugEnabled)
      {
        log.Debug(this.UniqueName + " StopLiveCore() - end");
      }
    }

    /// <summary>
    /// Starts the specified command continuous.
    /// </summary>
    protected override void ResetCamera()
    {
      // An open camera is closed first, so ResetCamera can also reconnect a camera that is already
      // initialized.
      if (this.isInitialized)
      {
        this.CheckResult(this.CydaVia_CloseCamera(this.CameraId));
        this.isInitialized = false;
      }

      this.CheckResult(this.CydaVia_InitCamera(this.CameraId));
      this.isInitialized = true;
      // The info structure feeds the model, serial, revision and color mode below. A failure
      // throws before any of them is set.
      this.CheckResult(this.CydaVia_Info(this.CameraId, ref this.camInfo));

      // Model is the fixed prefix followed by the manager name with that prefix removed, so a
      // manager name that already begins with it is not doubled. UniqueName appends "_S" and the
      // serial, for example "_S12345".
      this.Model = this.GetModelFirstSubString() + this.GetModelSubString();
      this.UniqueName = this.Model + "_S" + camInfo.Serial.ToString();
      log.InfoFormat("Initializing camera {0} (Rev {1})", this.UniqueName, this.camInfo.Revision);

      this.isColorCamera = false;
      if (this.camInfo.ColorMode == DllCydaVia.ColorMode.RGB)
      {
        this.isColorCamera = true;
      }

      // Both lists are cleared before GetResolutions fills them, so a reset never keeps stale
      // entries.
      this.colorResolutions.Clear();
      this.monoResolutions.Clear();
      this.GetResolutions(ref this.monoResolutions, ref this.colorResolutions);

      this.GetLiveSpeedSettings(ref this.liveResolutionsMonoMode, ref this.liveBinningsMonoMode, ref this.liveResolutionsColorMode, ref this.liveBinningsColorMode);

      // Stores whether NIR is supported; the two voltages are filled only when the hook supplies
      // them.
      this.nirModeEnabled = this.GetNirModeParameter(ref this.nirModeBloomingVoltage, ref this.visModeBloomingVoltage);

			this.ClearCachedParameters();
		}

    /// <summary>
    /// Set all supplied acquisition parameters to the camera.
    /// </summary>
    /// <param name="parameters">The parameters</param>
    protected override void SetParameters(CameraParameterCollection parameters)
    {
      this.CheckCameraConnection();

      base.SetParameters(parameters);

      // While live runs and live is not interrupted on parameter changes, the new values go
      // straight into the running live acquisition with SetCameraValues in live mode.
      if (this.isFastAcquisitionActive && !this.InterruptLiveOnParameterChange)
      {
        this.CopyChangesInLiveParameters(parameters);
        this.SetCameraValues(parameters, true);
      }
    }

    protected override void ValidateParameters(CameraParameterCollection parameters)
    {
      base.ValidateParameters(parameters);

      // exposure time
      base.ValidateExposureTime(parameters);

      // A changed shutter mode is applied to the outputs right away and cached, so SetCameraValues
      // does not treat it as new again.
      if (IsParameterValueNew(parameters, "ShutterMode"))
      {
        bool invert = parameters.ShutterMode == 1;
        int ttlOut2Mode = PropertyConverter.GetInt32FromString(parameters.Value(TTLOut2ModeKey), 0);
        this.SetOutputSignalState(parameters, false, invert, ttlOut2Mode);
        this.CacheParameter("ShutterMode", parameters.ShutterMode);
      }

      // Trigger polarity is applied right away and cached, like the shutter mode.
      if (IsParameterValueNew(parameters, "TriggerMode"))
      {
        this.CydaVia_SetHardwareTriggerPolarity(this.CameraId, parameters.TriggerMode == 1);
        this.CacheParameter("TriggerMode", parameters.TriggerMode);
      }

      // black reference
      if (parameters.HasBlackReference && parameters.BlackReference)
      {
        // A requested but unusable black reference only produces warnings; validation does not
        // fail.
        if (!this.isBlackRefLoaded || !parameters.IsBlackReferenceEnabled)
        {
          if (!this.isBlackRefLoaded)
          {
            log.Warn("ValidateParameters - black reference active but not loaded or defined");
          }
          if (!parameters.IsBlackReferenceEnabled)
          {
            log.Warn("ValidateParameters - black reference active but not enabled");
          }
        }
      }

      Size size = this.GetCameraPixelDistances();
      parameters.CameraPixelDistances = size;

      int resol = parameters.Resolution;
      // Saturation, white balance and offset can be edited only while the RGB color mode is
      // selected.
      bool isRGB = parameters.HasColorMode && parameters.ColorMode == CameraParameterCollection.RGBColorMode;
      
      if (parameters.HasColorSaturation)
      {
        parameters.IsColorSaturationEnabled = isRGB;
      }
      if (parameters.HasWhiteBalance)
      {
        parameters.IsWhiteBalanceEnabled = isRGB;
      }
      if (parameters.HasWhiteBalanceOffset)
      {
        parameters.IsWhiteBalanceOffsetEnabled = isRGB;
      }
      
      // An out-of-range resolution index falls back to 0 in the list for the active color mode.
      List<ResolutionSetting> resolutions = isRGB ? this.colorResolutions : this.monoResolutions;

      if (resol < 0 || resol >= resolutions.Count)
      {
        resol = 0;
      }

      // Item labels come from the resolution descriptions in list order. The selector is enabled
      // only when there is more than one entry.
      CameraItemCollection richReso = new CameraItemCollection();
      foreach (ResolutionSetting resolutionSetting in resolutions)
      {
        richReso.Add(new CameraItem(richReso.Count, resolutionSetting.Description));
      }

      parameters.IsResolutionEnabled = richReso.Count > 1;
      parameters.ResolutionItems = richReso;

      parameters.Resolution = resol;

      // The list index is checked against BinningModes but used to read BinningValues, so the two
      // arrays must be parallel. binIndex is a factor: with values {1,2,4}, item 1 gives 2.
      int binmo = parameters.BinningListItem;
      ResolutionSetting resoSet = resolutions[resol];

      if (binmo < 0 || binmo >= resoSet.BinningModes.Length)
      {
        binmo = 0;
      }

      int binIndex = resoSet.BinningValues[binmo];

      // Each binning entry is labelled as a square, for example "2x2".
      CameraItemCollection binlist = new CameraItemCollection();
      foreach (int j in resolutions[resol].BinningValues)
      {
        binlist.Add(new CameraItem(binlist.Count, string.Format("{0}x{1}", j, j)));
      }
      parameters.IsBinningListEnabled = binlist.Count > 1;
      parameters.BinningListItems     = binlist;
      parameters.BinningListItem      = binmo;

      parameters.Binning = new Size(binIndex, binIndex);


      // frame
      Rect oldFrame = parameters.Frame;

      // The old maximum frame placed at the origin. If the old frame covered all of it, the new
      // frame covers the whole new maximum. Otherwise it is the intersection with the new maximum,
      // or the whole maximum when the two do not overlap.
      Rect redu = new Rect(0, 0, parameters.MaxFrame.Size.Width, parameters.MaxFrame.Size.Height);

      Size resSize = resoSet.MaxImageSize;
      // Ratio of this resolution's height to the sensor height: 520 over 1040 gives 0.5. It
      // converts sensor coordinates into image pixels.
      double scale = resSize.Height / this.maxFrameSize.Height;
      Size sizeCamera = new Size(this.maxFrameSize.Width, this.maxFrameSize.Height);
      // The maximum frame is rounded down to multiples of 4*binning before orientation is applied:
      // a 1388x1040 sensor at binning 2 gives 1384x1040.
      this.ValidateMaxFrameSize(binIndex, ref sizeCamera, isRGB);
      sizeCamera = this.FromCameraToImageOrientation(parameters, sizeCamera);
      Rect rectCamera = new Rect(sizeCamera);
      parameters.MaxFrame = rectCamera;

      Rect newFrame;
      if (oldFrame.Equals(redu))
      {
        newFrame = rectCamera;
      }
      else
      {
        newFrame = Rect.Intersect(oldFrame, rectCamera);
        if (newFrame.Equals(Rect.Empty))
        {
          newFrame = rectCamera;
        }
      }

      // Alignment is done in camera orientation, then the frame is turned back into image
      // orientation.
      newFrame = this.FromImageToCameraOrientation(parameters, newFrame, parameters.MaxFrame);

      this.ValidateFrame(binIndex, scale, ref newFrame, isRGB);

      newFrame = this.FromCameraToImageOrientation(parameters, newFrame, parameters.MaxFrame);

      parameters.HasFrame = true;
      parameters.IsFrameEnabled = true;
      parameters.Frame = newFrame;

      base.ValidateAutoExposureFrame(parameters);

      int pixelValidBits = this.GetCameraBitsPerPixel();

      // More than 8 valid bits gives 16 bits per channel (Rgb48 or Monochrome16); otherwise 8 bits
      // (Rgb24 or Monochrome8).
      PixelType pixeltype = PixelType.Gray8;
      if (pixelValidBits > 8)
      {
        pixeltype = isRGB ? PixelType.Bgr48 : PixelType.Gray16;
      }
      else
      {
        pixeltype = isRGB ? PixelType.Bgr24 : PixelType.Gray8;
      }

      Size pixel = parameters.CameraPixelDistances;
      // Image pixel distance is the camera distance times binning divided by scale: 6.45 with
      // binning 2 and scale 0.5 gives 25.8.
      Size imagePixel = new Size(size.Width * binIndex / scale, size.Height * binIndex / scale);
      parameters.ImagePixelDistances = this.FromCameraToImageOrientation(parameters, imagePixel);
      parameters.CameraPixelType = pixeltype;

      // Frame coordinates are scaled, then divided by the binning factor with integer division: a
      // 1384x1040 frame at scale 1 and binning 2 gives a 692x520 image.
      Rect imageRect = new Rect((int)(scale * newFrame.Left) / binIndex,
                           (int)(scale * newFrame.Top) / binIndex,
                           (int)(scale * newFrame.Width) / binIndex,
                           (int)(scale * newFrame.Height) / binIndex);
      parameters.ImageFrame = imageRect;
      parameters.MaxImageFrame = new Rect((int)(scale * rectCamera.Left) / binIndex,
                                             (int)(scale * rectCamera.Top) / binIndex,
                                             (int)(scale * rectCamera.Width) / binIndex,
                                             (int)(scale * rectCamera.Height) / binIndex);
      parameters.LiveValidBits = pixelValidBits;


      // SnapMode 3 widens the image to 32 bits per channel and adds HDRBits to the valid bits; all
      // other modes keep the camera's pixel type.
      if (parameters.HasSnapMode && parameters.SnapMode == 3) // HDR
      {
        parameters.ImagePixelType = isRGB ? PixelType.Bgr96Float : PixelType.Gray32Float;
        parameters.ValidBits = pixelValidBits + parameters.HDRBits;
      }
      else
      {
        parameters.ImagePixelType = parameters.CameraPixelType;
        parameters.ValidBits = pixelValidBits;
      }
      // Width times height times bytes per pixel: 692x520 in Rgb48 gives 692*520*6 = 2,159,040
      // bytes.
      parameters.ImageByteSize = ((int)imageRect.Width) * ((int)imageRect.Height) * PixelHelper.GetBytesPerPixel(parameters.ImagePixelType);
      parameters.ImagePixelAccuracy = 1.0 / (1 << parameters.ValidBits);

      // live mode
      int liveSpeed = parameters.LiveSpeed;
      // Live binning defaults to 1 when LiveSpeed is outside the table. Otherwise the table's
      // binning mode is converted to a factor for the resolution mode of that speed.
      int liveBinning = 1;
      if ((liveSpeed >= 0) && (liveSpeed < this.liveResolutionsMonoMode.Length))
      {
        int liveResolution;
        if (isRGB)
        {
          liveBinning = this.liveBinningsColorMode[liveSpeed];
          liveResolution = this.liveResolutionsColorMode[liveSpeed];
        }
        else
        {
          liveBinning = this.liveBinningsMonoMode[liveSpeed];
          liveResolution = this.liveResolutionsMonoMode[liveSpeed];
        }
        liveBinning = this.GetBinningValueByMode(liveResolution, liveBinning);
      }

      // The live frame is aligned with the live binning at scale 1, unlike the snap frame, which
      // uses the resolution scale.
      double liveScale = 1.0;

      Rect liveRect = this.FromImageToCameraOrientation(parameters, newFrame, parameters.MaxFrame);
      this.ValidateFrame(liveBinning, liveScale, ref liveRect, isRGB);
      liveRect = this.FromCameraToImageOrientation(parameters, liveRect, parameters.MaxFrame);

      parameters.LiveImagePixelDistances = this.FromCameraToImageOrientation(parameters, new Size(liveBinning * pixel.Width, liveBinning * pixel.Height));
      parameters.LiveImagePixelType = parameters.CameraPixelType;
      parameters.LiveFrame = liveRect;
      Rect imageLiveRect = new Rect((int)(liveScale * liveRect.Left) / liveBinning,
                               (int)(liveScale * liveRect.Top) / liveBinning,
                               (int)(liveScale * liveRect.Width) / liveBinning,
                               (int)(liveScale * liveRect.Height) / liveBinning);
      parameters.LiveImageFrame = imageLiveRect;

      // Live byte size uses the camera pixel type, so HDR never enlarges live images.
      parameters.LiveImageByteSize = ((int)imageLiveRect.Width) * ((int)imageLiveRect.Height) * PixelHelper.GetBytesPerPixel(parameters.LiveImagePixelType);
      parameters.MaxLiveImageFrame = new Rect((int)(liveScale * rectCamera.Left) / liveBinning,
                                               (int)(liveScale * rectCamera.Top) / liveBinning,
                                               (int)(liveScale * rectCamera.Width) / liveBinning,
                                               (int)(liveScale * rectCamera.Height) / liveBinning);
      base.ValidateListItemAndMinMax(parameters);
    }

    protected override void SetWhiteBalanceInteractive(CameraParameterCollection parameters)
    {
      this.CheckCameraConnection();
      if (log.IsDebugEnabled)
      {
        log.Debug(this.UniqueName + " SetWhiteBalanceInteractive()");
      }

      // A 10x10 area centred on the measurement point: a point at (100, 100) gives the rectangle
      // (95, 95, 10, 10).
      double size = 10.0;
      Point center = parameters.WhiteBalanceMeasurementPoint;
      Rect cuRect = Rect.Empty;

      cuRect = new Rect(center.X - (size / 2.0), center.Y - (size / 2.0), size, size);

      // Live is stopped for the measurement and restarted afterwards; if the measurement throws,
      // live stays stopped.
      bool wasActive = false;
      if (this.isFastAcquisitionActive)
      {
        this.StopLiveCore(parameters);
        wasActive = true;
      }

      this.ComputeWhiteBalanceInFrame(parameters, Rect.Empty, -1, cuRect);

      if (wasActive)
      {
        this.StartLiveCore(parameters);
      }
    }

    protected override void DefineShadingReference(CameraParameterCollection parameters)
    {
      this.CheckCameraConnection();
      // With internal reference support the base class computes and keeps the shading reference.
      if (this.useInternalReferenceSupport)
      {
        base.DefineShadingReference(parameters);
        return;
      }

      if (log.IsDebugEnabled)
      {
        log.Debug(this.UniqueName + " DefineShadingReference()");
      }

      // The old reference is marked as gone before calibration, so a failed calibration leaves
      // shading off.
      this.isWhiteRefLoaded = false;
      parameters.ShadingReference = false;

      // The snap parameters are sent first so the calibration uses the current resolution,
      // binning, frame and exposure.
      this.SetCameraValues(parameters, false);

      // When the framework controls the trigger, calibration runs untriggered; otherwise it
      // follows the Trigger parameter.
      if (parameters.AutomaticTriggerControl)
      {
        this.triggerEnabled = false;
      }
      else
      {
        this.triggerEnabled = parameters.HasTrigger && parameters.Trigger;
      }
      this.CydaVia_EnableHardwareTrigger(this.CameraId, this.triggerEnabled);

      DllCydaVia.ImageProcEx progress = new DllCydaVia.ImageProcEx(this.ProgressImageProcEx);
      unsafe
      {
        this.CheckResult(this.CydaVia_CalculateWhiteRefEx(this.CameraId, progress, IntPtr.Zero));
      }

      // The white table is read back and delivered as a single-row Monochrome8 image whose width
      // is the table size in bytes, marked with 16 valid bits. No image is delivered when no
      // stream is available, but the reference stays active on the camera.
      CameraImageStream imageStream = this.PrepareImage();
      if (imageStream != null)
      {
        imageStream.AcquisitionTime = DateTime.UtcNow;

        int data_size = 0;
        this.CydaVia_GetWhiteReferenceDataSize(this.CameraId, ref data_size);

        ExternalImage2d image = new ExternalImage2d(data_size, 1, PixelType.Gray8);
        image.BeginAccess();

        try
        {
          this.CheckResult(this.CydaVia_GetWhiteTable(this.CameraId, image.GetDataBuffer()));

          imageStream.InitializeFrom(image, PixelType.Gray8, 16, true);
        }
        finally
        {
          image.EndAccess();
        }

        this.DeliverImage(imageStream);
      }

      // Correction is enabled on the camera only after the table was computed and delivered, and
      // the parameters then show shading as on.
      this.CheckResult(this.CydaVia_SetWhiteRef(this.CameraId, true));
      this.isWhiteRefLoaded = true;

      parameters.IsShadingReferenceEnabled = true;
      parameters.ShadingReference = true;

      this.SetProgress(100.0, 100.0);
    }

    protected override void SetWhiteBalanceAutomatic(CameraParameterCollection parameters)
    {
      this.CheckCameraConnection();
      if (log.IsDebugEnabled)
      {
        log.Debug(this.UniqueName + " SetWhiteBalanceAutomatic()");
      }

      // An empty rectangle makes the measurement use the whole frame.
      this.ComputeWhiteBalanceInFrame(parameters, Rect.Empty);
    }

    protected override void PerformContinuousAcquisition(CameraParameterCollection parameters)
    {
      this.CheckCameraConnection();
      // Hook that lets a derived driver reset its timestamp source before frames arrive.
      this.InitTimeStamp();
      if (parameters.HasSequenceProgress)
      {
        this.sendProgress = parameters.SequenceProgress;
      }

      // When a trigger event name is set, the hardware trigger is switched off and the base class
      // runs the acquisition.
      if (parameters.HasContinuousAcquisitionTriggerEventName)
      {
        if (parameters.HasTrigger && parameters.Trigger)
        {
          parameters.Trigger = false;
        }

        base.PerformContinuousAcquisition(parameters);
        return;
      }

      if (this.CanPerformContinuousAcquisition())
      {
        this.PerformContinuousAcquisitionStandardMode(parameters);
      }
      else
      {
        this.PerformContinuousAcquisitionFallbackMode(parameters);
      }
    }

    protected override void PrepareForAcquisition(CameraParameterCollection parameters, bool forLive)
    {
      // Camera values are sent first, so the shutter and trigger setup below applies to the final
      // mode.
      this.SetCameraValues(parameters, forLive);

      double exposureTimes = parameters.ExposureTime;
      // Progress is seeded with the exposure time truncated to whole milliseconds: 20.7 becomes
      // 20.
      this.SetProgress((int)exposureTimes);

      int ttlOut2Mode = PropertyConverter.GetInt32FromString(parameters.Value(TTLOut2ModeKey), 0);
      if (forLive)
      {
        if (log.IsDebugEnabled)
        {
          log.Debug(this.UniqueName + " StartLiveCore() - begin");
        }

        bool autoUse = parameters.IsLiveShutterEnabled && parameters.LiveShutter;
        bool invert = parameters.ShutterMode == 1;

        this.SetOutputSignalState(parameters, autoUse, invert, ttlOut2Mode);

        // In live mode a framework-controlled trigger forces the hardware trigger off. Snap mode
        // below ignores AutomaticTriggerControl and follows Trigger directly.
        if (parameters.AutomaticTriggerControl)
        {
          this.triggerEnabled = false;
        }
        else
        {
          this.triggerEnabled = parameters.IsTriggerEnabled && parameters.Trigger;
        }
        this.CydaVia_EnableHardwareTrigger(this.CameraId, this.triggerEnabled);
      }
      else
      {
        bool autoUse = parameters.IsSnapShutterEnabled && parameters.SnapShutter;
        bool invert = parameters.ShutterMode == 1;

        this.SetOutputSignalState(parameters, autoUse, invert, ttlOut2Mode);

        this.triggerEnabled = parameters.IsTriggerEnabled && parameters.Trigger;
        this.CydaVia_EnableHardwareTrigger(this.CameraId, this.triggerEnabled);
      }
    }

    protected override void SetLiveExposureTime(double exposureTime)
    {
      // A running fast acquisition is stopped around the exposure change and started again
      // afterwards. Either native step can throw, which leaves live stopped.
      bool wasActive = this.isFastAcquisitionActive;
      if (wasActive)
      {
        this.CheckResult(this.CydaVia_AbortFastAcquisition(this.CameraId));
      }
      this.SetExposureTime(exposureTime);
      if (wasActive)
      {
        this.CheckResult(this.CydaVia_StartFastAcquisition(this.CameraId));
      }
    }

    protected override void StopLive(CameraParameterCollection parameters)
    {
      base.StopLive(parameters);
      // Restores the interruption setting that was in force before live, because live code paths
      // may have changed it.
      this.InterruptLiveOnParameterChange = this.originalLiveInterruption;
    }

    protected override double GetLiveExposureScaling(CameraParameterCollection parameters)
    {
      // Looks up a resolution mode and a binning mode by index and returns their relative
      // intensity, or 1.0 when either index is invalid or the array is null.
      Func<int[], int, int[], int, double> GetIntensity = delegate(int[] resolutionModes, int resolutionIndex, int[] binningModes, int binningIndex) 
      {
        if (resolutionIndex.IsValidIndexFor(resolutionModes) && binningIndex.IsValidIndexFor(binningModes))
        {
          int resolutionMode = resolutionModes[resolutionIndex];
          int binningMode = binningModes[binningIndex];

          return this.GetRelativeIntensity(resolutionMode, binningMode, parameters);
        }
        else
        {
          return 1.0;
        }
      };

      bool isRGB = parameters.HasColorMode && parameters.ColorMode == CameraParameterCollection.RGBColorMode;
      
      List<ResolutionSetting> resolutions = isRGB ? this.colorResolutions : this.monoResolutions;
      int[] resolutionModes = resolutions.Select<ResolutionSetting, int>(setting => setting.ResolutionMode).ToArray();
      int[] binningModes = parameters.Resolution.IsValidIndexFor(resolutions) ? resolutions[parameters.Resolution].BinningModes : null;
      // The snap value uses the selected resolution and the binning list index; an invalid
      // resolution passes a null binning array and yields 1.0.
      double snapQ = GetIntensity(resolutionModes, parameters.Resolution, binningModes, parameters.BinningListItem);

      int[] liveResolutions = isRGB ? this.liveResolutionsColorMode : this.liveResolutionsMonoMode;
      int[] liveBinnings = isRGB ? this.liveBinningsColorMode : this.liveBinningsMonoMode;
      // LiveSpeed indexes both live tables.
      double liveQ = GetIntensity(liveResolutions, parameters.LiveSpeed, liveBinnings, parameters.LiveSpeed);

      // A ratio below 1 means live collects more light per pixel than the snap: live binning 2
      // against snap binning 1 gives 0.5.
      return snapQ / liveQ;
    }

    protected int SingleImageProcEx(int done, int total, DllCydaVia.EMcamStatus status, IntPtr userData)
    {
      // Returns 1, which asks the native operation to abort, once the task has ended. Unlike
      // ProgressImageProcEx it reports no progress.
      if (!this.IsTaskActive())
      {
        return 1;
      }
      return 0;
    }

    protected void CheckResult(int result)
    {
      // Codes are compared by absolute value, so a negative code is handled like its positive
      // form. NOERR returns silently, ABORTERR becomes CameraOperationAbortedException, and any
      // unlisted code gives a generic message with the enum name.
      DllCydaVia.ErrorType error = (DllCydaVia.ErrorType)(Math.Abs(result));

      if (error == DllCydaVia.ErrorType.ABORTERR)
      {
        throw new CameraOperationAbortedException();
      }
      else if (error == DllCydaVia.ErrorType.BANDWIDTHERROR)
      {
        throw new Exception("CydaVia: error allocating the required bandwidth on the FireWire bus");
      }
      else if (error == DllCydaVia.ErrorType.BLACKREFTOOBRIGHT)
      {
        throw new Exception("Image is too bright to perform black reference calibration");
      }
      else if (error == DllCydaVia.ErrorType.CAMERABUSY)
      {
        throw new Exception("Internal error: camera busy - the previous operation was not terminated properly");
      }
      else if (error == DllCydaVia.ErrorType.CAMERANOTSTARTED)
      {
        throw new Exception("Internal error: camera not started");
      }
      else if (error == DllCydaVia.ErrorType.DOWNLOADERR)
      {
        throw new Exception("CydaVia has not yet been successfully initalized");
      }
      else if (error == DllCydaVia.ErrorType.FIRMWAREVERSIONCONFLICT)
      {
        throw new Exception("Incorrect firmware revision - please perform an CydaVia driver update to the current version");
      }
      else if (error == DllCydaVia.ErrorType.HARDWAREVERSIONCONFLICT)
      {
        throw new Exception("Incorrect hardware revision - please perform an CydaVia driver update to the current version");
      }
      else if (error == DllCydaVia.ErrorType.IMAGESIZEERR)
      {
        throw new Exception("Internal memory error (image size) happened during acquisition");
      }
      else if (error == DllCydaVia.ErrorType.INITERR)
      {
        throw new Exception("CydaVia has not yet been successfully initalized");
      }
      else if (error == DllCydaVia.ErrorType.NOCAMERA)
      {
        throw new Exception("CydaVia not found - Please check cabling and power supply");
      }
      else if (error == DllCydaVia.ErrorType.NODEVICEFOUND)
      {
        throw new Exception("CydaVia: device not found");
      }
      else if (error == DllCydaVia.ErrorType.NOMEMERR)
      {
        throw new Exception("Not enough memory available");
      }
      else if (error == DllCydaVia.ErrorType.NOTIMPLEMENTED)
      {
        throw new Exception("Internal error: feature not implemented in driver");
      }
      else if (error == DllCydaVia.ErrorType.PARAMERR)
      {
        throw new Exception("Invalid parameters");
      }
      else if (error == DllCydaVia.ErrorType.WHITEERR)
      {
        throw new Exception("White point too bright or too dark when trying to perform white balance");
      }
      else if (error == DllCydaVia.ErrorType.WHITEREFTOOBRIGHT)
      {
        throw new Exception("Image is too bright to perform shading calibration");
      }
      else if (error == DllCydaVia.ErrorType.WHITEREFTOODARK)
      {
        throw new Exception("Image is too dark to perform shading calibration");
      }
      else if (error != DllCydaVia.ErrorType.NOERR)
      {
        throw new Exception(string.Format("CydaVia error #{0}", error));
      }
    }

    /// <summary>
    /// Performs a continuous acquisition in safe mode.
    /// </summary>
    /// <param name="parameters">
    /// The camera parameters.
    /// </param>
    protected unsafe void PerformContinuousAcquisitionFallbackMode(CameraParameterCollection parameters)
    {
      int shadingIndex = 0;
      // Shading references are cycled only when more than one ID is configured; with one or none
      // the current reference stays for every frame.
      bool useMultiShadingReference = parameters.ShadingReferenceIds.Length > 1;

      this.continuousAcquisitionSafeMode = PropertyConverter.GetBooleanFromString(parameters.Value("ContinuousAcquisitionSafeMode"), false);
      if (log.IsDebugEnabled)
      {
        log.Debug(this.ToString() + ".PerformContinuousAcquisition - started in fallback mode");
      }

      this.SetCameraValues(parameters, false);

      bool autoUse = parameters.IsSnapShutterEnabled && parameters.SnapShutter;
      bool invert = parameters.ShutterMode == 1;
      int ttlOut2Mode = PropertyConverter.GetInt32FromString(parameters.Value(TTLOut2ModeKey), 0);

      this.SetOutputSignalState(parameters, autoUse, invert, ttlOut2Mode);
      this.CydaVia_EnableHardwareTrigger(this.CameraId, parameters.IsTriggerEnabled && parameters.Trigger);
      this.PrepareDelivery(null, parameters);
      
      // The fast acquisition runs for the whole loop and is stopped in the finally block,
      // whichever way the loop ends.
      this.CheckResult(this.CydaVia_StartFastAcquisition(this.CameraId));

      // Without safe mode, the camera-ready signal is raised once before the loop and again after
      // each frame is post-processed. In safe mode it is raised per frame, just before waiting for
      // that frame.
      if (!this.continuousAcquisitionSafeMode)
      {
        this.IndicateCameraReadyCondition();
      }
      CameraImageStream cameraImageStream = null;

      try
      {
        while (this.IsTaskActive())
        {
          cameraImageStream = this.PrepareImage();
          this.InitializeCameraStream(cameraImageStream, parameters, false);

          if (this.continuousAcquisitionSafeMode)
          {
            this.IndicateCameraReadyCondition();
          }
          int ready = 0;
          using (CameraImageData cameraImageData = cameraImageStream.DataHandle)
          {
            byte* rawPtr = (byte*)cameraImageData.ImageData;
            IntPtr ptr = new IntPtr(rawPtr);

            // Waits while the camera reports no frame ready yet, with one-millisecond sleeps, and
            // leaves early when the task ends.
            while (
              this.IsTaskActive() &&
              (0 ==
               (ready = this.CydaVia_IsFastAcquisitionReady(this.CameraId, ptr,
                                                   cameraImageStream.Stride * cameraImageStream.Height, true))))
            {
              Thread.Sleep(1);
            }
            cameraImageStream.AcquisitionTime = DateTime.UtcNow;
          }

          // No frame was copied: a negative code throws, and an ended task drops the stream.
          if (ready <= 0)
          {
            this.CheckResult(ready);
            this.DisposeImage(cameraImageStream);
            cameraImageStream = null;
            break;
          }

          // Post-processing runs on the driver side with a factor of 1.0 before metadata is
          // attached.
          this.PerformImagePostProcessing(cameraImageStream, parameters, 1.0, false);
          this.InitializeCameraImageMetadata(cameraImageStream, parameters, false);

          if (!this.continuousAcquisitionSafeMode)
          {
            this.IndicateCameraReadyCondition();
          }
          this.DeliverImage(cameraImageStream);
          // Set to null after handing the stream off, so the catch block disposes only a stream
          // that was never delivered.
          cameraImageStream = null;

          if (useMultiShadingReference)
          {
            // Moves to the next reference for the following frame: with three IDs the order is 0,
            // 1, 2, 0. A false flag at that index switches shading off for the frame.
            shadingIndex = (shadingIndex + 1)%parameters.ShadingReferenceIds.Length;
            if (parameters.ShadingReferences[shadingIndex])
            {
              this.UseShadingReference(parameters.ShadingReferenceIds[shadingIndex]);
              this.CheckResult(this.EnableShadingReferenceCorrection(this.isWhiteRefLoaded));
            }
            else
            {
              this.UseShadingReference(string.Empty);
              this.CheckResult(this.EnableShadingReferenceCorrection(false));
            }
          }
        }
      }
      catch
      {
        if (cameraImageStream != null)
        {
          this.DisposeImage(cameraImageStream);
        }
        throw;
      }
      finally
      {
        this.CydaVia_AbortFastAcquisition(this.CameraId);
      }
    }

    protected unsafe void PerformContinuousAcquisitionStandardMode(CameraParameterCollection parameters)
    {
      // ContinuousAcquisitionMode 2 is the black reference line mode and 1 is the sequence mode.
      // Both buffer lines through ContinuousLineCallback and deliver them later.
      this.isBlackRefCalibManager = parameters.ContinuousAcquisitionMode == 2;
      this.isSequenceMode = parameters.ContinuousAcquisitionMode == 1;

      this.continuousAcquisitionSafeMode = PropertyConverter.GetBooleanFromString(parameters.Value("ContinuousAcquisitionSafeMode"), false);
      // All per-run state is reset here, so counters and abort reasons from the previous run never
      // leak into this one.
      this.continuousAcquisitionAbort = false;
      this.continuousAcquisitionAbortReason = string.Empty;
      this.sequenceAcquisitionEnded = false;
      this.lastBufferNumber = -1;
      this.lostFrames = 0;
      this.imageNumber = 0;
      DateTime t1 = DateTime.UtcNow;
      if (log.IsDebugEnabled)
      {
        log.Debug(this.ToString() + ".PerformContinuousAcquisition - started");
      }

      try
      {
        // load all continuous acquisition parameters
        this.SetCameraValues(parameters, false);

        // Read after SetCameraValues, so it reflects the bit depth just set.
        this.continuousAcquisitionValidBits = this.GetCameraBitsPerPixel();

        bool autoUse = parameters.IsSnapShutterEnabled ? parameters.SnapShutter : false;
        bool invert = parameters.ShutterMode == 1;
        int ttlOut2Mode = PropertyConverter.GetInt32FromString(parameters.Value(TTLOut2ModeKey), 0);

        this.SetOutputSignalState(parameters, autoUse, invert, ttlOut2Mode);

        this.CheckResult(this.CydaVia_EnableHardwareTrigger(this.CameraId, parameters.IsTriggerEnabled ? parameters.Trigger : false));

        // The callback must be swapped before InitializeDecoderArray, because CydaVia_GetIPInfo
        // inside it registers whatever delegate is current.
        if (this.isBlackRefCalibManager || this.isSequenceMode)
        {
          this.continuousAcquisitionCallback = this.ContinuousLineCallback;
        }
        this.InitializeDecoderArray(parameters);

        if (this.isBlackRefCalibManager || this.isSequenceMode)
        {
          // init delivery
          this.InitContinuousLineScanAcquisiton(parameters);          
        }
        
        // Delivery is prepared with the per-slot context objects, after the line buffers exist.
        this.PrepareDelivery(this.continuousAcquisitionContextObject, parameters);
        // The clock restarts after setup, so the logged rate counts only the streaming time.
        t1 = DateTime.UtcNow;

        this.PrepareStartContinousAcquisition();
        // The priority value 15 and a null user parameter are passed unchanged; frames then arrive
        // on the registered callback.
        this.CheckResult(this.CydaVia_StartContinuousAcquisition(this.CameraId, 15, IntPtr.Zero));

        if (isSequenceMode)
        {
          string sequenceInitProgress = PropertyConverter.GetInvariantStringFromEnum(ImageAcquisitionData.AcquisitionMode.Sequence);
          this.SetProgress(sequenceInitProgress);
        }

        this.IndicateCameraReadyCondition();
        // wait until the callback function ends the acquisition or the task is aborted
        global::System.Threading.SpinWait.SpinUntil(() =>
                                                      {
                                                        // The wait also ends when frames were lost and
                                                        // optionAbortOnMissedFrames is set.
                                                        return
                                                          !this.IsTaskActive() ||
                                                          this.continuousAcquisitionAbort ||
                                                          this.sequenceAcquisitionEnded ||
                                                          (this.lostFrames != 0 && this.optionAbortOnMissedFrames);
                                                      });

        this.CheckResult(this.CydaVia_StopContinuousAcquisition(this.CameraId));
        this.EndContinousAcquisition();

        if (log.IsDebugEnabled)
        {
          log.Debug(this.ToString() + ".PerformContinuousAcquisition - ended");
        }
        TimeSpan timeDiff = DateTime.UtcNow - t1;
        double timeMilliseconds = timeDiff.TotalMilliseconds;
        // The rate is frames times 1000 divided by elapsed milliseconds: 500 frames in 10,000 ms
        // gives 50 frames/s.
        log.InfoFormat(this.ToString() + ".PerformContinuousAcquisition - total frames: {0}, lost frames: {1}, total time: {2}, frames/s: {3}", imageNumber, this.lostFrames, timeMilliseconds, ((imageNumber * 1000.0) / timeMilliseconds));
        // In sequence mode nothing has been delivered yet; all buffered lines are sent as sequence
        // images after the camera has stopped.
        if (isSequenceMode)
        {
          string sequenceData = PropertyConverter.GetInvariantStringFromEnum(ImageAcquisitionData.AcquisitionMode.SequenceReady);
          this.SetProgress(sequenceData);

          this.DeliverImagesAfterContinuousAcquisition(true);
        }
      }
      finally
      {
        // The per-slot arrays are released and line buffers freed even when the run failed.
        this.continuousAcquisitionContextObject = null;
        this.continuousAcquisitionDecoderParametersArray = null;
        this.continuousAcquisitionParametersArray = null;
        if (this.isBlackRefCalibManager || this.isSequenceMode)
        {
          this.UninitContinuousLineScanAcquisiton();
        }

        // Lost frames and callback aborts surface as exceptions here. Because they are thrown in
        // the finally block, they replace any exception already in flight.
        if (this.lostFrames > 0 && this.optionAbortOnMissedFrames)
        {
          throw new Exception("Lost frames:" + this.lostFrames);
        }

        if (this.continuousAcquisitionAbort)
        {
          throw new Exception(this.continuousAcquisitionAbortReason);
        }
      }
    }

    protected unsafe int ContinuousLineCallback(IntPtr img, int bytesize, int currbufnr, long frameTime, IntPtr userParam)
    {
      // Once the buffer table is full, further lines are ignored, and sequence mode marks the run
      // as ended so the wait loop can stop.
      if (this.lineImageCounter >= this.lineImageCount)
      {
        if (this.isSequenceMode)
        {
          this.sequenceAcquisitionEnded = true;
        }

        return 1;
      }

      DateTime timestamp = DateTime.UtcNow;
      // The hook may replace the buffer number and the timestamp with values taken from the image
      // itself.
      GetImageInfo(img, ref currbufnr, ref timestamp);

      this.aquTime[lineImageCounter] = timestamp;
      this.lineBytesize[lineImageCounter] = bytesize;
      bool finishEarly = false;

      log.DebugFormat("IntPtr img {0}, int bytesize {1}, int currbufnr {2}, long frameTime {3}", img, bytesize, currbufnr, frameTime);
      byte* to = null;

      // Each line buffer holds continuousAcquisitionImageSize bytes, so bytesize must not exceed
      // the size reported by CydaVia_GetIPInfo.
      this.lineBuffer[lineImageCounter].AcquirePointer(ref to);
      try
      {
        NativeMethods.memcpy(new IntPtr(to), img, bytesize);
      }
      finally
      {
        this.lineBuffer[lineImageCounter].ReleasePointer();
      }

      this.lineImageCounter++;
      if (this.isSequenceMode && this.sendProgress)
      {
        this.SetSequenceProgress(this.lineImageCounter, this.lineImageCount);
      }
      // The subscriber may ask for early delivery. The lines buffered so far are then delivered as
      // ordinary images and the counter restarts at 0.
      if (this.LineScanImageAcquiredDelegate != null)
      {
        this.LineScanImageAcquiredDelegate(this.lineImageCounter, ref finishEarly);
        if (finishEarly)
        {
          this.DeliverImagesAfterContinuousAcquisition(false);
          finishEarly = false;
        }
      }

      return 1;
    }

    protected unsafe int DeliverImagesAfterContinuousAcquisition(bool isSequence)
    {
      log.Debug("Start delivering.");
      // Delivers the lines in the order they were buffered; the count comes from lineImageCounter,
      // not lineImageCount.
      for (int i = 0; i < this.lineImageCounter; i++)
      {
        CameraImageStream cameraImageStream = null;
        if (isSequence)
        {
          cameraImageStream = this.PrepareSequenceImage();
        }
        else
        {
          cameraImageStream = this.PrepareImage();
        }

        // Without a stream the run is marked aborted and the remaining lines are not delivered;
        // the counter is not reset in that case.
        if (cameraImageStream == null)
        {
          this.continuousAcquisitionAbort = true;
          this.continuousAcquisitionAbortReason = "No image stream available";
          return 0;
        }

        CydaViaRawImageDecoderParameters camparameters = this.GetDecoderParameters();
        try
        {
          cameraImageStream.AcquisitionTime = this.aquTime[i];
          cameraImageStream.CameraImageMetadata.Name = this.CameraManager.Name;
          cameraImageStream.CameraImageMetadata.UniqueName = this.UniqueName;
          cameraImageStream.CameraImageMetadata.AcquisitionParameters = this.GetAcquisitionParameters();
          cameraImageStream.CameraImageMetadata.IsLive = false;

          cameraImageStream.DecoderId = this.GetRawImageDecoderId();
          cameraImageStream.DecoderParameters = camparameters;
          cameraImageStream.DecoderContext = this.GetDecoderBinaryData();
          cameraImageStream.DataOrientation = default(ImageOrientation);
          // Raw bytes are passed as a single Monochrome8 row whose width is the byte count:
          // 2,159,040 bytes give a width of 2159040. The decoder ID, parameters and context
          // describe the real pixel layout.
          cameraImageStream.PixelType = PixelType.Gray8;

          cameraImageStream.Width = this.lineBytesize[i];
          cameraImageStream.Height = 1; // one at a time

          cameraImageStream.ValidBits = this.continuousAcquisitionValidBits;

          if (log.IsDebugEnabled)
          {
          log.Debug(i + ": Continuous Callback - byteSize =" + this.lineBytesize[i]);
          }
          using (CameraImageData cardImageData = cameraImageStream.DataHandle)
          {
            byte* from = null;
            this.lineBuffer[i].AcquirePointer(ref from);
            try
            {
              NativeMethods.memcpy(cardImageData.ImageData, new IntPtr(from), this.lineBytesize[i]);
            }
            finally
            {
              this.lineBuffer[i].ReleasePointer();
            }
          }

          // Advances to the next decoder slot so the next line uses the next shading setting in
          // the cycle.
          this.SwitchDecoder();
        }
        catch (Exception exception)
        {
          log.ErrorFormat(this.UniqueName + ".ContinuousCallback - caught exception {0}", exception.Message);
          this.continuousAcquisitionAbort = true;
          this.continuousAcquisitionAbortReason = exception.Message;
        }

        this.DeliverImage(cameraImageStream);
      }

      log.Debug("Delivering finished.");
      // Resetting the counter makes the buffers reusable after an early delivery.
      this.lineImageCounter = 0;
      return 1;
    }

    protected virtual void GetImageInfo(IntPtr img, ref int currbufnr, ref DateTime time)
    {
    }

    protected virtual void InitTimeStamp()
    {
    }

    protected unsafe int ContinuousCallback(IntPtr img, int bytesize, int currbufnr, long frameTime, IntPtr userParam)
    {
      // The default timestamp is taken when the callback is entered, before any copying.
      DateTime timestamp = DateTime.UtcNow;
      // Without safe mode the ready signal is raised before this frame is processed, so the next
      // exposure can overlap the copy.
      if (!this.continuousAcquisitionSafeMode)
      {
        this.IndicateCameraReadyCondition();
      }

      // A null image aborts the run; returning 0 tells the native side to stop calling back.
      if (img == IntPtr.Zero)
      {
        this.continuousAcquisitionAbort = true;
        this.continuousAcquisitionAbortReason = "No camera image available";
        return 0;
      }

      GetImageInfo(img, ref currbufnr, ref timestamp);

      // A jump in buffer numbers counts the gap as lost: after buffer 7, receiving 10 adds 2.
      // Equal or lower numbers add nothing.
      if (this.lastBufferNumber >= 0)
      {
        if (currbufnr != this.lastBufferNumber + 1 && currbufnr > this.lastBufferNumber)
        {
          this.lostFrames += (currbufnr - (this.lastBufferNumber + 1));
          log.Error("Total frames lost=" + this.lostFrames);
        }
      }
      this.lastBufferNumber = currbufnr;

      CameraImageStream cameraImageStream = null;

      cameraImageStream = this.PrepareImage();

      if (cameraImageStream == null)
      {
        this.continuousAcquisitionAbort = true;
        this.continuousAcquisitionAbortReason = "No image stream available";
        return 0;
      }

      CydaViaRawImageDecoderParameters camparameters = this.GetDecoderParameters();
      try
      {
        // Each frame gets the decoder parameters, context and parameter snapshot of its current
        // slot, so frames from different shading references decode differently.
        cameraImageStream.AcquisitionTime = timestamp;
        cameraImageStream.CameraImageMetadata.Name = this.CameraManager.Name;
        cameraImageStream.CameraImageMetadata.UniqueName = this.UniqueName;
        cameraImageStream.CameraImageMetadata.AcquisitionParameters = this.GetAcquisitionParameters();
        cameraImageStream.CameraImageMetadata.IsLive = false;

        cameraImageStream.DecoderId = this.GetRawImageDecoderId();
        cameraImageStream.DecoderParameters = camparameters;
        cameraImageStream.DecoderContext = this.GetDecoderBinaryData();
        cameraImageStream.DataOrientation = default(ImageOrientation);

        cameraImageStream.PixelType = PixelType.Gray8;

        cameraImageStream.Width = bytesize;
        cameraImageStream.Height = 1; // one at a time

        cameraImageStream.ValidBits = this.continuousAcquisitionValidBits;

        if (log.IsDebugEnabled)
        {
          log.Debug("Continuous Callback - byteSize =" + bytesize);
        }
        using (CameraImageData cardHandle = cameraImageStream.DataHandle)
        {
          NativeMethods.memcpy(cardHandle.ImageData, img, bytesize);
        }

        this.SwitchDecoder();
      }
      catch (Exception ex)
      {
        log.ErrorFormat(this.UniqueName + ".ContinuousCallback - caught exception {0}", ex.Message);
        this.continuousAcquisitionAbort = true;
        this.continuousAcquisitionAbortReason = ex.Message;
      }

      // The stream is delivered even when filling it failed; the abort flag set above then stops
      // the run.
      this.DeliverImage(cameraImageStream);
      this.imageNumber++;
      if (this.continuousAcquisitionSafeMode)
      {
        this.IndicateCameraReadyCondition();
      }

      // Returns 0 to stop the native stream once an abort was recorded, otherwise 1.
      return this.continuousAcquisitionAbort ? 0 : 1;
    }

    protected int ProgressImageProcEx(int done, int total, DllCydaVia.EMcamStatus status, IntPtr userData)
    {
      // Progress is done over total in percent: 3 of 12 reports 25. A total of 0 yields infinity
      // or NaN rather than an exception, because the division is done in double.
      this.SetProgress(100.0*done/total, 100.0);

      if (!this.IsTaskActive())
      {
        return 1;
      }
      return 0;
    }

    protected override void SetToDefaultState(CameraParameterCollection parameters)
    {
      base.SetToDefaultState(parameters);

      // Defaults: a 20 ms exposure, the lowest gains, the first white balance calibration, no
      // offset, and every reference and trigger switched off.
      parameters.ExposureTime = 20;
      parameters.Adjust = 1;
      parameters.AutoExposure = false;

      if (parameters.HasEMGain)
      {
        parameters.EMGain = parameters.MinEMGain;
      }
      if (parameters.HasAnalogGain)
      {
        parameters.AnalogGain = parameters.MinAnalogGain;
      }
      if (parameters.HasAnalogGainModeList)
      {
        parameters.AnalogGainModeListItem = 0;
      }

      if (parameters.HasWhiteBalance)
      {
        parameters.WhiteBalance = parameters.WhiteBalanceCalibrations.Values[0];
      }
      if (parameters.HasWhiteBalanceOffset)
      {
        parameters.WhiteBalanceOffset = 0.0;
      }

      // currentMode is cleared first, so SetResolutionMode always sends the default resolution to
      // the camera.
      this.currentMode = -1;
			parameters.Resolution     = this.GetDefaultResolution();
			this.SetResolutionMode(parameters.Resolution);
      // The maximum frame is read again from the camera, and the frame returns to the whole
      // sensor.
      this.maxFrameSize = this.GetMaximumFrameSize();
      parameters.Frame = new Rect(this.maxFrameSize);
      parameters.BinningListItem = 0;

      // black reference
      if (parameters.HasBlackReference)
      {
        parameters.BlackReference = false;
      }

      if (parameters.HasShadingReference)
      {
        parameters.ShadingReference = false;
      }

      parameters.Trigger = false;

      // The cache is emptied, so the next SetCameraValues sends every default to the camera.
      this.ClearCachedParameters();
    }

    protected override void ClearCachedParameters()
    {
      base.ClearCachedParameters();

      // Also drops the binning and resolution caches, so the next SetBinning and SetResolutionMode
      // always reach the camera.
      this.currentBinningMode = -1;
      this.currentMode = -1;
    }

    /// <summary>
    /// Sets the parameters to the camera.
    /// </summary>
    /// <param name="parameters">The parameters</param>
    /// <param name="forLive">True for live mode parameters</param>
    protected override void SetCameraValues(CameraParameterCollection parameters, bool forLive)
    {
      this.CheckCameraConnection();
      bool needReinit = false;
      StopwatchTracer tracer = new StopwatchTracer();

      // Exposure is also sent for a snap after live marked it for restoring, even when the
      // parameter itself did not change.
      bool setExposureTimes = this.IsParameterValueNew(parameters, "ExposureTime") || (this.restoreExposureAfterLive && !forLive);
      bool setLiveSpeed = this.IsParameterValueNew(parameters, "LiveSpeed");
      bool setMode = this.IsParameterValueNew(parameters, "ColorMode");
      bool setCameraOrientation = this.IsParameterValueNew(parameters, "CameraOrientation") || this.IsParameterValueNew(parameters, "ImageOrientation");
      bool setFrame = this.IsParameterValueNew(parameters, "Frame");
      bool setWhiteBalance = this.IsParameterValueNew(parameters, "WhiteBalance") || this.IsParameterValueNew(parameters, "WhiteBalanceOffset");
      // Changes to either BlackReference or its enabled flag count, because correction depends on
      // both.
      bool setBlackRef = parameters.HasBlackReference && (this.IsParameterValueNew(parameters, "BlackReference") || this.IsParameterValueNew(parameters, "BlackReference.Enabled"));
      bool setShadingRef = parameters.HasShadingReference && this.IsParameterValueNew(parameters, "ShadingReference");
      bool setShadingRefEnabled = parameters.HasShadingReference && this.IsParameterValueNew(parameters, CameraParameterCollection.GetEnabledKey("ShadingReference"));
      bool setColorSaturation = this.IsParameterValueNew(parameters, "ColorSaturation");
      bool setNIRmode = this.IsParameterValueNew(parameters, "NIRMode");

      // data for reinit
      bool isRGB = parameters.HasColorMode && parameters.ColorMode == CameraParameterCollection.RGBColorMode;
      bool setShutterOpenDelay = this.IsParameterValueNew(parameters, "ShutterOpenDelay");
      bool setShutterMode = this.IsParameterValueNew(parameters, "ShutterMode");
      bool setTriggerMode = this.IsParameterValueNew(parameters, "TriggerMode");
      bool setADC = this.IsParameterValueNew(parameters, "AnalogGainModeList");
      bool setReadoutSpeed = parameters.IsAvailable(CydaViaDriver.PixelClockParameterKey) && this.IsParameterValueNew(parameters, CydaViaDriver.PixelClockParameterKey);
      bool setBinning = this.IsParameterValueNew(parameters, "Binning");
      // Live is stopped and restarted only for changes that cannot be applied to a running fast
      // acquisition. Exposure, frame, binning, white balance and saturation changes are sent
      // without a restart.
      bool restartControlLoop = !this.InterruptLiveOnParameterChange && this.isFastAcquisitionActive && 
                                (setLiveSpeed || setBlackRef || setShadingRef || setNIRmode || setMode || setShutterOpenDelay || setShutterMode || setTriggerMode || setCameraOrientation || 
                                 setReadoutSpeed);
      // Read by derived drivers to know that readout timing changed.
      this.updateReadoutMode = setExposureTimes || setFrame || setBinning || setReadoutSpeed;

      if (parameters.HasAbortOnMissedFrames)
      {
        this.optionAbortOnMissedFrames = parameters.AbortOnMissedFrames;
      }
      
      if (restartControlLoop)
      {
        this.StopLiveCore(parameters);
      }

      if (setReadoutSpeed)
      {
        // The value sent is the clock index stored in the parameter, not a frequency.
        this.CheckResult(this.CydaVia_SetPixelClock(this.CameraId, PropertyConverter.GetInt32FromString(parameters.Value(CydaViaDriver.PixelClockParameterKey), 0)));
      }

      if (this.CanSwitchADCResolution())
      {
        // ReadoutSpeed 1 disables packing and any other value enables it. needReinit is true only
        // when the value differs from the one sent last time.
        int readoutSpeedSet = 1;
        if (parameters.ReadoutSpeed == 1)
        {
          readoutSpeedSet = 0;
        }
        this.CheckResult(this.CydaVia_EnablePacking(this.CameraId, readoutSpeedSet));
        needReinit = readoutSpeedSet != this.packingEnabled;
        this.packingEnabled = readoutSpeedSet;
        // On monochrome sensors a packing change discards two images. DiscardBiasImage calls
        // PrepareForAcquisition and therefore this method again with a clone; packingEnabled is
        // already updated, so that nested call does not discard again. The clone's minimum
        // exposure stays on the camera, so exposure is marked for resending.
        if (needReinit && !this.isColorCamera)
        {
          this.DiscardBiasImage(parameters, forLive);
          this.DiscardBiasImage(parameters, forLive);
          setExposureTimes = true;
        }
      }

      if (setExposureTimes)
      {
        // While live runs without interruption the exposure is not written here, and
        // restoreExposureAfterLive stays set until a snap writes it.
        if (this.InterruptLiveOnParameterChange || !forLive)
        {
          this.SetExposureTimes(parameters.ExposureTimes);
          this.restoreExposureAfterLive = false;
        }
      }

      // Gain mode changes are sent only when gain handling exists and the mode list is enabled.
      if (this.gainHandling != null && parameters.IsAnalogGainModeListEnabled)
      {
        if (setADC)
        {
          this.gainHandling.SetCameraValues(parameters);
        }
      }

      Rect frame = parameters.Frame;

      ImageOrientation camOri = parameters.CameraOrientation;
      ImageOrientation imageOri = parameters.ImageOrientation;

      // Builds the transform from image orientation back to camera orientation. The frame is moved
      // by the transformed maximum frame's origin, so it is relative to the sensor.
      ImageOrientation transOld = ImageOrientationHelper.Inverse(ImageOrientationHelper.Combine(imageOri, ImageOrientationHelper.Inverse(camOri)));

      Rect camMaxFrame = parameters.MaxFrame;
      camMaxFrame = ImageOrientationHelper.Transform(transOld, camMaxFrame);
      frame = ImageOrientationHelper.Transform(transOld, frame, new Vector(-camMaxFrame.Left, -camMaxFrame.Top));

      int bits = this.GetCameraBitsPerPixel();
      if (forLive)
      {
        // Live mode picks resolution and binning from the LiveSpeed tables; when LiveSpeed is out
        // of range neither is sent and the frame is aligned with binning 1.
        int scaleBinning = 1, liveBinning = 1;
        int liveSpeed = parameters.LiveSpeed;
        if ((liveSpeed >= 0) && (liveSpeed < this.liveResolutionsMonoMode.Length))
        {
          int liveResolution;
          if (isRGB)
          {
            liveResolution = this.liveResolutionsColorMode[liveSpeed];
            liveBinning = this.liveBinningsColorMode[liveSpeed];
          }
          else
          {
            liveResolution = this.liveResolutionsMonoMode[liveSpeed];
            liveBinning = this.liveBinningsMonoMode[liveSpeed];
          }
          scaleBinning = this.GetBinningValueByMode(liveResolution, liveBinning);

          this.SetResolutionMode(liveResolution);

          // Bit depth is sent again only when the color mode changed, after the resolution mode.
          if (setMode)
          {
            this.SetBitsPerPixel(isRGB, bits);
          }

          this.SetBinning(liveBinning);
          if (!this.InterruptLiveOnParameterChange)
          {
            this.SetNewExposureScalingInLive(parameters);
          }
        }

        // The live frame is realigned with the live binning factor at scale 1 before it is sent.
        this.ValidateFrame(scaleBinning, 1.0, ref frame, isRGB);
      }
      else
      {
        List<ResolutionSetting> resolutions = isRGB ? this.colorResolutions : this.monoResolutions;
        int binIndex = parameters.BinningListItem;
        int resolutionIndex = parameters.Resolution;
        // Snap resolution and binning are sent only for valid indices; otherwise the camera keeps
        // whatever mode was set last.
        if (resolutionIndex >= 0 && resolutionIndex < resolutions.Count && binIndex >= 0 && binIndex < resolutions[resolutionIndex].BinningModes.Length)
        {
          this.SetResolutionMode(resolutions[resolutionIndex].ResolutionMode);

          if (setMode)
          {
            this.SetBitsPerPixel(isRGB, bits);
          }

          this.SetBinning(resolutions[resolutionIndex].BinningModes[binIndex]);
        }
      }

      // The native call is skipped when the rectangle equals the one sent last.
      this.SetFrame(frame);

      if (setWhiteBalance)
      {
        // The offset becomes a temperature around 5000: 0 gives 5000 and 1.5 gives 6500.
        double whiteBalanceOffset = parameters.WhiteBalanceOffset * 1000.0 + 5000.0;
        CameraWhiteBalanceValues whiteBalance = parameters.WhiteBalance.AdjustForTemperature(whiteBalanceOffset);
        // A balance with any zero component is never written, which keeps an unset calibration
        // away from the camera.
        if (whiteBalance.Red != 0 && whiteBalance.Green != 0 && whiteBalance.Blue != 0)
        {
          this.CydaVia_SetWhiteBalance(this.CameraId, whiteBalance.Red, whiteBalance.Green, whiteBalance.Blue);
          double red = 0;
          double green = 0;
          double blue = 0;
          this.CydaVia_GetCurrentWhiteBalance(this.CameraId, ref red, ref green, ref blue); // CydaVia SDK has normalized this combination for us
          // Divides by the mean so the three factors average 1: a read-back of 1.5, 1.2, 0.9 has a
          // mean of 1.2 and becomes 1.25, 1.0, 0.75. The division is skipped when the mean is near
          // zero.
          double df = (red + green + blue) / 3.0;
          if (Math.Abs(df) > 0.0001)
          {
            red /= df;
            green /= df;
            blue /= df;
          }
          this.CydaVia_SetWhiteBalance(this.CameraId, red, green, blue); // we normalize also and fix CydaVia SDK WB scaling error bug. Write it again.
        }
      }

      if (setColorSaturation)
      {
        // The 0..1 saturation is doubled before sending, and color processing is switched off when
        // the doubled value is effectively zero.
        double colorSaturation = parameters.ColorSaturation * 2.0;
        this.CydaVia_EnableColorProcessing(this.CameraId, Math.Abs(colorSaturation) > 0.000001);
        this.CheckResult(this.CydaVia_SetColorSaturation(this.CameraId, colorSaturation, colorSaturation, colorSaturation));
      }

      if (setNIRmode && this.nirModeEnabled)
      {
        bool isNIR = parameters.NIRMode;
        // NIR uses the NIR blooming voltage and visible mode uses the VIS one; nothing is sent
        // unless NIR is supported.
        int nirMode = isNIR ? this.nirModeBloomingVoltage : this.visModeBloomingVoltage;
        this.CheckResult(this.CydaVia_SetBloomingVoltage(this.CameraId, nirMode));
      }

      if (setBlackRef)
      {
        // Correction is on only when the reference is both requested and enabled.
        // EnableBlackReferenceCorrection throws if no reference is loaded.
        this.CheckResult(this.EnableBlackReferenceCorrection(parameters.BlackReference && parameters.IsBlackReferenceEnabled));
      }
      // hasWhiteRefChanged forces this block after UseShadingReference. Correction is enabled only
      // when shading is requested, enabled and loaded; a request without a loaded table only logs
      // an error.
      if (setShadingRef || this.hasWhiteRefChanged || setShadingRefEnabled)
      {
        this.hasWhiteRefChanged = false;
        if (parameters.IsShadingReferenceEnabled && parameters.ShadingReference && !this.isWhiteRefLoaded)
        {
          log.Error("ValidateParameters - shading reference active but not loaded or defined");
        }
        this.CheckResult(this.EnableShadingReferenceCorrection(parameters.ShadingReference && this.isWhiteRefLoaded && parameters.IsShadingReferenceEnabled));
      }

      if (setShutterOpenDelay || setExposureTimes)
      {
        if (parameters.IsShutterOpenDelayEnabled)
        {
          // The open delay is rounded to whole microseconds: 1.2345 ms becomes 1235 µs. The close
          // delay is always 0, and the exposure is passed truncated to whole microseconds.
          int shutterOpenDelayUS = (int)(parameters.ShutterOpenDelay * 1000.0 + 0.5);
          this.CheckResult(this.CydaVia_SetShutterDelay(this.CameraId, shutterOpenDelayUS, 0, (int)(parameters.ExposureTime*1000.0)));
        }
        else
        {
          log.InfoFormat(this.UniqueName + ".SetCameraValues - ShutterOpenDelay parameter disabled");
        }
      }

      if (setShutterMode)
      {
        bool invert = parameters.ShutterMode == 1;
        bool autoUse = (parameters.IsLiveShutterEnabled && parameters.LiveShutter);
        bool autoUseSnap = (parameters.IsSnapShutterEnabled && parameters.SnapShutter);
        // Live uses the live shutter setting and snap the snap shutter setting, with the same
        // inversion and TTLOut2 bits.
        bool autoUseValue = forLive ? autoUse : autoUseSnap;
        int ttlOut2Mode = PropertyConverter.GetInt32FromString(parameters.Value(TTLOut2ModeKey), 0);
        this.SetOutputSignalState(parameters, autoUseValue, invert, ttlOut2Mode);
      }

      if (setTriggerMode)
      {
        this.CheckResult(this.CydaVia_SetHardwareTriggerPolarity(this.CameraId, parameters.TriggerMode == 1));
      }

      // Caches what was applied, so later calls send only new changes.
      this.SetCachedParameters(parameters);

      if (restartControlLoop)
      {
        this.StartLiveCore(parameters);
      }

      // The readout time hook runs only for snap parameters.
      if (!forLive)
      {
				this.GetReadoutTime(parameters);
      }

      if (log.IsDebugEnabled)
      {
        log.Debug(tracer.StopMessage(1, this.UniqueName + ".SetCameraValues TIME"));
      }
    }

    protected virtual unsafe void SetExposureTimes(double[] exposureTimes)
    {
      if (log.IsDebugEnabled)
      {
        log.DebugFormat(this.UniqueName + ".SetExposureTimes - {0} element", exposureTimes.Length);
      }

      // Only 1 to 5 exposure times are accepted; anything else throws before the camera is
      // touched.
      if (exposureTimes.Length > 5 || exposureTimes.Length < 1)
      {
        throw new InvalidOperationException(String.Format(@"{0}: Cannot set exposure time sequence with more than 5 exposure times or less than one (eposure times are [{1}]).", this.UniqueName, String.Join(@";", exposureTimes)));
      }

      // Milliseconds are rounded to whole microseconds: 20.0004 ms becomes 20000 and 0.0015 ms
      // becomes 2.
      uint[] expUs = new uint[exposureTimes.Length];
      int i = 0;
      foreach (double etime in exposureTimes)
      {
        double exposureTime = etime;
        expUs[i] = (uint)(0.5 + (1000.0 * exposureTime));
        i++;
      }

      // The array is pinned so the camera can read it through a raw pointer during the call.
      fixed (uint* ptr = expUs)
      {
        int result = this.CydaVia_SetExposureSequence(this.CameraId, exposureTimes.Length, new IntPtr(ptr));
        // If the sequence call fails, a single exposure time falls back to the plain exposure
        // call, while several times throw because the camera cannot hold them.
        if (Math.Abs(result) != 0)
        {
          if (exposureTimes.Length != 1)
          {
            throw new Exception(String.Format(@"{0}: Multiple exposure times not supported (exposure times are [{1}], error code is [{2}])", this.UniqueName, String.Join(@";", exposureTimes), result));
          }
          else
          {
            this.CheckResult(this.CydaVia_SetExposure(this.CameraId, (int)expUs[0]));
          }
        }
      }
    }

    /// <summary>
    /// Gets the readout time for calculation.
    /// </summary>
    /// <param name="parameters">Parameters.</param>
    protected virtual void GetReadoutTime(CameraParameterCollection parameters)
    {
    }

    /// <summary>
    /// Sets the exposure time.
    /// </summary>
    /// <param name="exposureTime">The exposure time.(ms)</param>
    protected void SetExposureTime(double exposureTime)
    {
      // Sends one exposure time in milliseconds through the sequence path.
      double[] exposureTimes = new double[] { exposureTime };
      this.SetExposureTimes(exposureTimes);
    }
    
    /// <summary>
    /// Sets the frame.
    /// </summary>
    /// <param name="frame">The frame.</param>
    protected void SetFrame(Rect frame)
    {
      // Converts to left, top, right, bottom by truncation: Rect(8, 16, 1384, 1040) becomes
      // RECT(8, 16, 1392, 1056). The cache is updated only after the camera accepted the frame.
      NativeMethods.RECT size = new NativeMethods.RECT((int)frame.Left, (int)frame.Top, (int)(frame.Left + frame.Width), (int)(frame.Top + frame.Height));
      if (!size.Equals(this.currrentFrame))
      {
        this.CheckResult(CydaVia_SetFrameSize(this.CameraId, ref size));
        this.currrentFrame = size;
      }
    }

    /// <summary>
    /// Gets the frame.
    /// </summary>
    /// <param name="frame">The frame.</param>
    protected void GetFrame(ref Rect frame)
    {
      // The incoming frame only seeds the structure; it is overwritten with the camera's current
      // frame, and the native result is ignored.
      NativeMethods.RECT size = new NativeMethods.RECT((int)frame.Left, (int)frame.Top, (int)(frame.Left + frame.Width), (int)(frame.Top + frame.Height));
      CydaVia_GetCurrentFrameSize(this.CameraId, ref size);
      frame = new Rect(size.Left, size.Top, size.Width, size.Height);
    }

    /// <summary>
    /// Switches the black reference correction.
    /// </summary>
    /// <param name="enabled">false to disable correction, true to get corrected images</param>
    /// <returns>DllCydaVia.ErrorType.NOERR on success, a different value in case of an error</returns>
    protected virtual int EnableBlackReferenceCorrection(bool enabled)
    {
      // With internal reference support, 0 is returned without touching the camera.
      if (this.useInternalReferenceSupport)
      {
        return 0;
      }

      // Enabling without a loaded reference throws; disabling is always passed to the camera.
      if (enabled && !this.isBlackRefLoaded)
      {
        throw new Exception("EnableBlackReferenceCorrection ERROR - attempt to enable black reference when camera state incorrect");
      }

      return this.CydaVia_SetBlackRef(this.CameraId, enabled);
    }

    /// <summary>
    /// Switches the shading reference correction.
    /// </summary>
    /// <param name="enabled">false to disable correction, true to get corrected images</param>
    /// <returns>DllCydaVia.ErrorType.NOERR on success, a different value in case of an error</returns>
    protected virtual int EnableShadingReferenceCorrection(bool enabled)
    {
      if (this.useInternalReferenceSupport)
      {
        return 0;
      }

      // Enabling without a loaded white table throws; disabling is always passed to the camera.
      if (enabled && !this.isWhiteRefLoaded)
      {
        throw new Exception("EnableShadingReferenceCorrection ERROR - attempt to enable shading reference when camera state incorrect");
      }

      return this.CydaVia_SetWhiteRef(this.CameraId, enabled);
    }

    /// <summary>
    /// Saves the black reference data to a file.
    /// </summary>
    /// <param name="file_name">Filename to save black reference</param>
    protected virtual void DownloadBlackRefData(string file_name)
    {
      if (this.useInternalReferenceSupport)
      {
        return;
      }

      int width = 0;
      int height = 0;
      int mode = 0;

      this.CydaVia_GetResolutionValues(this.CameraId, 0, ref width, ref height, ref mode);
      // The same size formula as CydaVia_GetBlackReferenceDataSize, so the file matches what
      // UploadBlackRefData expects.
      int size = width * (height + 2) * 2;

      byte[] data = new byte[size];
      this.CheckResult(this.CydaVia_SaveBlackRef(this.CameraId, data, size));

      // The file holds a length-prefixed marker string, an int version 0, the manager name, the
      // serial, the data size as uint and then the raw bytes. UploadBlackRefData reads them back
      // in that order.
      FileStream file = File.Open(file_name, FileMode.Create);
      try
      {
        BinaryWriter binaryStream = new BinaryWriter(file);
        binaryStream.Write("CydaVia black reference data file");
        binaryStream.Write(0);
        binaryStream.Write(this.CameraManager.Name);
        binaryStream.Write(camInfo.Serial);
        binaryStream.Write((uint)size);
        binaryStream.Write(data);
      }
      finally
      {
        file.Close();
      }
    }

    /// <summary>
    /// Uploads the black refence data from a file.
    /// </summary>
    /// <param name="file_name">Filename to load black reference</param>
    /// <returns>Returns true on success, otherwise false</returns>
    protected virtual bool UploadBlackRefData(string file_name)
    {
      if (this.useInternalReferenceSupport)
      {
        // With internal reference support the base class loads the file, and success means its
        // loader returned NOERR.
        return this.BlackReference.Load(file_name) == BlackReferenceError.Success;
      }

      // An empty name or a missing file returns false without logging.
      if (String.IsNullOrEmpty(file_name))
      {
        return false;
      }

      if (!File.Exists(file_name))
      {
        return false;
      }

      bool state = true;
      int width = 0;
      int height = 0;
      int mode = 0;

      this.CydaVia_GetResolutionValues(this.CameraId, 0, ref width, ref height, ref mode);
      // The expected size comes from the connected camera's resolution index 0, so a file saved
      // with a different sensor size is rejected.
      int size = width * (height + 2) * 2;

      FileStream file = null;
      try
      {
        file = File.Open(file_name, FileMode.Open);
        BinaryReader binaryStream = new BinaryReader(file);
        // The marker string must match exactly, or loading fails.
        string buffer = binaryStream.ReadString();
        if (buffer != "CydaVia black reference data file")
        {
          throw new Exception(string.Format("Black reference format string error (File: {0})", file_name));
        }

        // Version, name and serial are read only to advance past them; they are not compared.
        binaryStream.ReadInt32(); // version
        binaryStream.ReadString(); // name
        binaryStream.ReadInt32(); // serial

        int blackReferenceSize = (int)binaryStream.ReadUInt32();
        // The header size must equal the expected size, and the bytes actually read must equal the
        // header size, which catches truncated files.
        if (blackReferenceSize != size)
        {
          throw new Exception(string.Format("Black reference header data length error (File: {0})", file_name));
        }

        byte[] data = binaryStream.ReadBytes(blackReferenceSize);
        if (blackReferenceSize != data.Length)
        {
          throw new Exception(string.Format("Black reference file data length error (File: {0})", file_name));
        }

        int res = this.CydaVia_RestoreBlackRef(this.CameraId, data, blackReferenceSize);
        if (res != (int)DllCydaVia.ErrorType.NOERR)
        {
          throw new Exception(string.Format("Error restoring black reference data: (Error: {0})", ((DllCydaVia.ErrorType)res).ToString()));
        }
      }
      catch (Exception exception)
      {
        log.ErrorFormat(this.UniqueName + ": Loading of black reference file failed: {0}", exception.Message);

        state = false;
      }
      finally
      {
        if (file != null)
        {
          file.Close();
        }
      }

      if (state)
      {
        log.InfoFormat(this.UniqueName+".UploadBlackRefData - restored black reference data from file {0}", file_name);
      }
      return state;
    }

    /// <summary>
    /// Gets the cydavia model.
    /// </summary>
    /// <returns>Returns the cydavia model</returns>
    protected virtual string GetModelSubString()
    {
      // The manager name with the fixed prefix removed; ResetCamera appends it to
      // GetModelFirstSubString.
      return this.CameraManager.Name.Replace("CydaVia", String.Empty);
    }

    protected virtual string GetModelFirstSubString()
    {
      return "CydaVia";
    }

    /// <summary>
    /// Gets the analog gain settings.
    /// </summary>
    /// <returns>Returns the analog gain settings</returns>
    protected virtual AnalogGainHandling.GainSetting[] GetGainSettings()
    {
      // Three gain steps with indices 0..2 labelled 1x, 2x and 3x; the remaining numbers are
      // passed to AnalogGainHandling as given.
      return new[]
               {
                 new AnalogGainHandling.GainSetting(0, @"1x", 0, 0, 0),
                 new AnalogGainHandling.GainSetting(1, @"2x", 169, 139, 199),
                 new AnalogGainHandling.GainSetting(2, @"3x", 255, 225, 255)
               };
    }

    /// <summary>
    /// Gets white balance calibrations
    /// </summary>
    /// <param name="whiteBalanceCalibrations">The data structure to fill</param>
    protected virtual void GetWhiteBalanceCalibrations(CameraWhiteBalanceCalibrations whiteBalanceCalibrations)
    {
    }

    /// <summary>
    /// Gets the maximum frame size in pixels
    /// </summary>
    /// <returns>The maximum frame size</returns>
    protected virtual Size GetMaximumFrameSize()
    {
      int mode = 0;
      int height = 0;
      int width = 0;
      // Uses resolution index 0, so the maximum frame is always the full sensor. A failure throws.
      CheckResult(this.CydaVia_GetResolutionValues(this.CameraId, 0, ref width, ref height, ref mode));
      return new Size(width, height);
    }

    /// <summary>
    /// Validates the max frame size.
    /// </summary>
    /// <param name="binning">Binning value.</param>
    /// <param name="size">Frame size</param>
    /// <param name="isRGB">If true, camera will be validated as RGB camera.</param>
    protected virtual void ValidateMaxFrameSize(int binning, ref Size size, bool isRGB)
    {
      // Rounds each side down to a multiple of 4*binning: 1388 at binning 3 gives mult 12 and
      // 1380.
      int mult = 4 * binning;
      size = new Size((int)(size.Width + 0.5) / mult * mult, (int)(size.Height + 0.5) / mult * mult);
    }

    /// <summary>
    /// Validates the frame area
    /// </summary>
    /// <param name="binning">Binning value.</param>
    /// <param name="scale">Scale value.</param>
    /// <param name="frame">Frame area</param>
    /// <param name="color">If true, camera will be validated as RGB camera.</param>
    protected virtual void ValidateFrame(int binning, double scale, ref Rect frame, bool color)
    {
      // The alignment step is 4 times the truncated product of binning and scale: binning 2 at
      // scale 1 gives 8.
      int mult = 4 * (int)(binning * scale);
      int width = (int)(frame.Width + 0.5);
      int height = (int)(frame.Height + 0.5);

      // Each side is at least 4 steps, so with a step of 8 the smallest frame is 32x32.
      width = Math.Max(width, 4 * mult);
      height = Math.Max(height, 4 * mult);

      // The maximum is aligned with the binning alone, not with the scale.
      Size maxFrame = this.maxFrameSize;
      this.ValidateMaxFrameSize(binning, ref maxFrame, color);

      // The origin is rounded down to the step and the size rounded up, then clamped to the
      // maximum and shifted to fit. Frame (13, 5, 50, 30) with step 8 on a 1384x1040 maximum
      // becomes (8, 0, 56, 32).
      int left = ((int)(frame.Left + 0.5) / mult) * mult;
      int top = ((int)(frame.Top + 0.5) / mult) * mult;

      width = (width + mult - 1) / mult * mult;
      height = (height + mult - 1) / mult * mult;
      width = Math.Min((int)maxFrame.Width, width);
      height = Math.Min((int)maxFrame.Height, height);

      left = Math.Min((int)maxFrame.Width - width, left);
      left = Math.Max(0, left);
      top = Math.Min((int)maxFrame.Height - height, top);
      top = Math.Max(0, top);

      frame = new Rect(left, top, width, height);
    }

    protected void DiscardBiasImage(CameraParameterCollection parameters, bool forLive)
    {
      // A clone with minimum exposure and no trigger is applied to the camera, so the discarded
      // image is as short as possible and never waits for an external trigger.
      CameraParameterCollection clone = parameters.Clone();
      clone.ExposureTime = clone.MinExposureTime;
      clone.Trigger = false;

      this.PrepareForAcquisition(clone, forLive);
      CameraImageStream cameraImageStream = new CameraImageStream();
      // The snap goes into a temporary stream that is disposed right away, so the image is read
      // from the camera and dropped.
      using (cameraImageStream)
      {
        this.InitializeCameraStream(cameraImageStream, clone, forLive);
        this.GetSnapImageCore(cameraImageStream, clone);
      }

      if (log.IsDebugEnabled)
      {
        log.Debug(this.UniqueName + ".DiscardBiasImage - bias image discarded");
      }
    }

    protected override bool GetOverviewImage(CameraImageStream image, CameraParameterCollection parameters)
    {
      // Hooks switch to an overview resolution for the auto-exposure image and switch back
      // afterwards.
      this.SetOverviewResolution(parameters);

      bool state = this.GetAutoExposureImage(image, parameters, false);

      this.RestoreResolution(parameters);
      return state;
    }

    protected int GetCameraBitsPerPixel()
    {
      // Color cameras report the total over three channels, which is divided by 3: 36 gives 12 and
      // 24 gives 8, while 16 or less is returned as is.
      int bits = this.CydaVia_GetCurrentBitsPerPixel(this.CameraId);
      if (bits > 16)
      {
        bits = bits / 3;
      }
      return bits;
    }

    protected void SetBitsPerPixel(bool isRGB, int validBits)
    {
      // Color depth is sent as three times the channel depth. The current frame is then read back,
      // so SetFrame compares against what the camera now holds.
      int bitsToSet = validBits;
      if (isRGB)
      {
        bitsToSet = bitsToSet * 3;
      }
      this.CheckResult(CydaVia_SetBitsPerPixel(this.CameraId, bitsToSet));
      this.CheckResult(CydaVia_GetCurrentFrameSize(this.CameraId, ref this.currrentFrame));
      log.InfoFormat(this.UniqueName + ".SetCameraValues - BitsPerPixel = {0}", bitsToSet);
    }

    protected virtual void SetOverviewResolution(CameraParameterCollection parameters)
    {
      // do noting, should be overwritten for automatic exposure / frame selection
    }

    protected virtual void RestoreResolution(CameraParameterCollection parameters)
    {
      // do noting, should be overwritten for automatic exposure / frame select
    }

    protected virtual int GetCydaViaBias(int cameraValidBits)
    {
      // The bias doubles per extra bit above 12: 12 bits give 32, 13 give 64 and 14 give 128.
      int bias = (32 << (cameraValidBits - 12));
      return bias;
    }

    /// <summary>
    /// Sets all private variables to initial state. 
    /// </summary>
    protected virtual void ResetPrivateState()
    {
      // Clears the mode caches, the reference flags, the temperatures and the frame cache.
      // hasWhiteRefChanged is set so shading is sent again on the next SetCameraValues.
      this.currentBinningMode = -1;
      this.currentMode = -1;

      this.isBlackRefLoaded = false;
      this.isBlackRefCalibManager = false;

      this.isWhiteRefLoaded = false;
      this.hasWhiteRefChanged = true;

      this.currentTemperature = 0.0;
      this.currentBlackReferenceTemperature = 0.0;
      this.currrentFrame = new NativeMethods.RECT();
    }

    protected void CheckCameraConnection()
    {
      if (this.cameraDisconnected)
      { 
        // Every public path that touches the camera calls this first, so a disconnect turns into
        // this exception rather than a native error.
        throw new Exception("Camera is currently disconnected. The camera will try to reinitialize. However it is recommended to start Zen again.");
      }
    }
    
    /// <summary>
    /// Adjust the resolution mode using the dll function call. Store the mode locally in this class for later reference.
    /// </summary>
    /// <param name="mode">new resolution mode</param>
    private void SetResolutionMode(int mode)
    {
      // The cache is updated only after the camera accepted the mode, so a failure leaves the next
      // call free to retry.
      if (mode != this.currentMode)
      {
        this.CheckResult(CydaVia_SetResolution(this.CameraId, mode));
        log.InfoFormat(this.UniqueName + ".SetResolutionMode - Resolution = {0}", mode);
        this.currentMode = mode;
      }
    }

    /// <summary>
    /// Adjust the camera binning using the dll function call. 
    /// </summary>
    /// <param name="binningMode">new binning mode</param>
    private void SetBinning(int binningMode)
    {
      if (binningMode != this.currentBinningMode)
      {
        bool hasBinning = false;

        // Support is checked first, and the check's own result is ignored. An unsupported mode is
        // only logged and not cached, so every later call checks it again.
        this.CydaVia_HasBinning(this.CameraId, binningMode, ref hasBinning);
        if (hasBinning)
        {
          this.CheckResult(this.CydaVia_SetBinning(this.CameraId, binningMode));
          this.currentBinningMode = binningMode;
        }
        else
        {
          log.InfoFormat(this.UniqueName + ".SetBinning - camera does not support Binning = {0}", binningMode);
        }
      }
    }

    private static ILog2 log = Log4NetWrapper.GetLogger(typeof(CydaViaDriver));

    /// <summary>
    /// Initializes the decoder array.
    /// </summary>
    /// <param name="parameters">The camera parameters</param>
    private unsafe void InitializeDecoderArray(CameraParameterCollection parameters)
    {
      this.continuousAcquisitionShadingIndex = 0;
      // Shading slots are created only when at least one ShadingReferences flag is set and the
      // parameter exists.
      bool isAnyConnected = false;
      bool[] shadingRef = parameters.ShadingReferences;
      foreach (bool reference in shadingRef)
      {
        isAnyConnected = isAnyConnected || reference;
      }
      // One slot without shading plus one per stored reference: two references give three slots.
      int size = 1;
      if (parameters.HasShadingReference && isAnyConnected)
      {
        size = this.shadingReferenceDictionary.Count + 1;
      }

      this.continuousAcquisitionDecoderParametersArray = new CydaViaGraphDecoderParameters[size];
      this.continuousAcquisitionContextObject = new BinaryData[size];
      this.continuousAcquisitionParametersArray = new CameraParameterCollection[size];

      string[] shadingArray = new string[this.shadingReferenceDictionary.Count];
            
      // Slots 1..n follow the dictionary enumerator's order, and shadingArray records it, so slot
      // i uses shadingArray[i-1].
      Dictionary<string, GlobalUnmanagedMemory>.Enumerator e = this.shadingReferenceDictionary.GetEnumerator();
      int uncompressedWidth = 0;
      int uncompressedHeight = 0;
      // The uncompressed size is read once; every slot shares it after orientation is applied.
      this.CheckResult(this.CydaVia_GetCurrentDataSize(this.CameraId, ref uncompressedWidth, ref uncompressedHeight));
      int bits = this.GetCameraBitsPerPixel();
      for (int i = 0; i < size; i++)
      {
        this.continuousAcquisitionDecoderParametersArray[i] = DecoderFactory.CreateDecoderParameters(this.GetRawImageDecoderId()) as CydaViaGraphDecoderParameters;
        CydaViaGraphDecoderParameters axioParams = this.continuousAcquisitionDecoderParametersArray[i];
        if (i > 0)
        {
          e.MoveNext();
          shadingArray[i - 1] = e.Current.Key;
        }

        // The factory result is cast to CydaViaGraphDecoderParameters, so a decoder of any other
        // type ends the start with an exception.
        if (axioParams == null)
        {
          throw new NotImplementedException("Raw image acquisition not implemented for this camera type (no decoder/encoder available)");
        }

        Size uncomRes = new Size(uncompressedWidth, uncompressedHeight);
        uncomRes = ImageOrientationHelper.Transform(ImageOrientationHelper.Combine(parameters.ImageOrientation, ImageOrientationHelper.Inverse(parameters.CameraOrientation)), uncomRes);

        axioParams.Width = (int)uncomRes.Width;
        axioParams.Height = (int)uncomRes.Height;
        axioParams.PixelType = parameters.CameraPixelType;
        axioParams.ValidBits = bits;
        axioParams.ImageOrientation = parameters.ImageOrientation;
        axioParams.CameraOrientation = parameters.CameraOrientation;

        // The raw processing graph is prepared for each slot and its compressed form attached to
        // the decoder parameters.
        this.PrepareRawProcessingGraph(parameters, 1.0, false, true);
        axioParams.FilterGraph = this.CompressedRawProcessingGraph;
        axioParams.ColorProfileEnabled = (parameters.HasCameraProfile) ? parameters.IsCameraProfileEnabled : false;
        axioParams.ColorProfile = parameters.CameraProfile;
        axioParams.NoiseFilterEnabled = (parameters.HasNoiseFilter && parameters.IsNoiseFilterEnabled) ? parameters.NoiseFilter : false;
        if (axioParams.NoiseFilterEnabled)
        {
          axioParams.NoiseThreshold = parameters.NoiseFilterThreshold;
        }

        // The maximum data size is queried for each slot, and any failure throws through
        // CheckResult.
        int maxDataSize = 0;
        int res = this.CydaVia_GetMaxImageDataSize(this.CameraId, ref maxDataSize);

        if (res != (int)DllCydaVia.ErrorType.NOERR)
        {
          this.CheckResult(res);
        }
        axioParams.ImageDataSize = maxDataSize;

        // The lookup table starts from reset and takes brightness, contrast and gamma only when
        // each is both present and enabled. Its state is attached only when the table is actually
        // needed.
        CameraLookUpTable lut = new CameraLookUpTable();
        lut.Reset();
        if (parameters.HasBrightness && parameters.IsBrightnessEnabled)
        {
          lut.Brightness = parameters.Brightness;
        }
        if (parameters.HasContrast && parameters.IsContrastEnabled)
        {
          lut.Contrast = parameters.Contrast;
        }
        if (parameters.HasGamma && parameters.IsGammaEnabled)
        {
          lut.Gamma = parameters.Gamma;
        }
        lut.PixelBitDepth = bits;
        lut.Offset = lut.PixelBias = this.GetBias(parameters);

        axioParams.LutEnabled = lut.UseTable();
        if (axioParams.LutEnabled)
        {
          axioParams.LutState = lut.State;
        }

        axioParams.UnsharpMaskEnabled = (parameters.HasUnsharpMask && parameters.IsUnsharpMaskEnabled) ? parameters.UnsharpMask : false;
        if (axioParams.UnsharpMaskEnabled)
        {
          axioParams.UnsharpMaskState = parameters.UnsharpMaskState;
        }

        IntPtr context = IntPtr.Zero;
        int byteSize = 0;
        int imageXByteSize = 0;

        // Each slot's reference is selected and its correction set on the camera before
        // CydaVia_GetIPInfo, so the context returned for slot i is taken with that reference
        // active. After the loop the last slot's reference stays selected.
        if (i > 0)
        {
          this.UseShadingReference(shadingArray[i - 1]);
          this.CheckResult(this.CydaVia_SetWhiteRef(this.CameraId, true));
        }
        else
        {
          this.UseShadingReference("None");
          this.CheckResult(this.CydaVia_SetWhiteRef(this.CameraId, false));
        }

        // The info call registers the current callback; the image size is overwritten for each
        // slot, so the last one wins.
        this.CheckResult(this.CydaVia_GetIPInfo(this.CameraId, ref context, ref byteSize, this.continuousAcquisitionCallback, ref imageXByteSize));
        this.continuousAcquisitionImageSize = imageXByteSize;
        this.continuousAcquisitionContextObject[i] = new BinaryData();
        // A zero context pointer leaves that slot with an empty BinaryData.
        if (context != IntPtr.Zero)
        {
          this.continuousAcquisitionContextObject[i].SetData(context, byteSize);
        }

        // Each slot keeps the merged parameter state of the moment its reference was selected.
        this.continuousAcquisitionParametersArray[i] = this.MergedState;
      }

      // The decoder order for the frame cycle is derived from the parameters and the recorded
      // reference order.
      this.SetDecodersSequence(parameters, shadingArray, ref this.continuousAcquisitionDecodersUsedIndex);
    }

    /// <summary>
    /// Switches the decoder.
    /// </summary>
    private void SwitchDecoder()
    {
      // Wraps at the length of the cycle: a cycle of length 3 visits positions 0, 1, 2, 0.
      this.continuousAcquisitionShadingIndex++;
      if (this.continuousAcquisitionShadingIndex >= this.continuousAcquisitionDecodersUsedIndex.Length)
      {
        this.continuousAcquisitionShadingIndex = 0;
      }
    }

    /// <summary>
    /// Gets the decoder parameters.
    /// </summary>
    /// <returns>
    /// The decoder parameters
    /// </returns>
    private CydaViaRawImageDecoderParameters GetDecoderParameters()
    {
      // Two-level lookup: the cycle position picks a slot, and the slot picks the decoder
      // parameters, context or parameter snapshot.
      return this.continuousAcquisitionDecoderParametersArray[this.continuousAcquisitionDecodersUsedIndex[this.continuousAcquisitionShadingIndex]];
    }

    /// <summary>
    /// Gets the decoder binary data.
    /// </summary>
    /// <returns>
    /// The decoder binary data
    /// </returns>
    private BinaryData GetDecoderBinaryData()
    {
      return this.continuousAcquisitionContextObject[this.continuousAcquisitionDecodersUsedIndex[this.continuousAcquisitionShadingIndex]];
    }

    /// <summary>
    /// Gets the acquisition parameters.
    /// </summary>
    /// <returns>
    /// The acquisition parameters
    /// </returns>
    private CameraParameterCollection GetAcquisitionParameters()
    {
      return this.continuousAcquisitionParametersArray[this.continuousAcquisitionDecodersUsedIndex[this.continuousAcquisitionShadingIndex]];
    }

    #region content for continuous line scan mode

    /// <summary>
    /// Intervall line scan initialisation. Is called on start of intervall line scan.
    /// </summary>
    /// <param name="parameters">The edf bundle to set the sequence.</param>
    /// <remarks>PrepareDelivery is called before the initialisation to deliver the data correctly.</remarks>
    private void InitContinuousLineScanAcquisiton(CameraParameterCollection parameters)
    {
      // Raises the calling thread's priority for the whole line run;
      // UninitContinuousLineScanAcquisiton sets it back to Normal, not to its earlier value.
      Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Highest;

      // One buffer per expected line, each of continuousAcquisitionImageSize bytes: 100 lines of
      // 2,159,040 bytes reserve 215,904,000 bytes up front.
      this.lineImageCount = parameters.SequenceCount;
      log.DebugFormat("P.ByteSize {0}, P.PixelType {1}, P.IWidth {2}, P.IHeight {3},", parameters.ImageByteSize, parameters.ImagePixelType, parameters.ImageFrame.Width, parameters.ImageFrame.Height);
      this.aquTime = new DateTime[this.lineImageCount];
      this.lineImageCounter = 0;
      this.lineBytesize = new int[this.lineImageCount];
      this.lineBuffer = new ISupportsUnsafeAccess[this.lineImageCount];
      log.InfoFormat(this.Name + ": PerformContinuousAcquisitionLineScanMode. Max line length: {0}", this.lineImageCount);

      for (int i = 0; i < this.lineImageCount; i++)
      {
        this.lineBuffer[i] = new ArrayAccessor(this.continuousAcquisitionImageSize);
      }
    }

    /// <summary>
    /// Uninitializes the continuous line scan acquisiton.
    /// </summary>
    private void UninitContinuousLineScanAcquisiton()
    {
      // Disposes and clears every line buffer, then restores thread priority and the normal frame
      // callback for the next run.
      for (int i = 0; i < this.lineImageCount; i++)
      {
        if (this.lineBuffer[i] != null)
        {
          IDisposable dispo = this.lineBuffer[i] as IDisposable;
          if (dispo != null)
          {
            dispo.Dispose();
          }
          this.lineBuffer[i] = null;
        }
      }

      Thread.CurrentThread.Priority = ThreadPriority.Normal;

      this.continuousAcquisitionCallback = this.ContinuousCallback;

      // Multi-shot is switched off on the camera when it is supported; a failure throws from the
      // finally path of the run.
      if (this.IsMultiShotSupported)
      {
        this.CheckResult(this.CydaVia_EnableMultiShot(this.CameraId, false, this.lineImageCount));
      }
    }

    /// <summary>Sets the output signal state.</summary>
    /// <param name="parameters">The parameters to set.</param>
    /// <param name="auto">The auto parameter.</param>
    /// <param name="invert">The invert parameter.</param>
    /// <param name="ttlOut2Mode">The ttl out2 mode.</param>
    private void SetOutputSignalState(CameraParameterCollection parameters, bool auto, bool invert, int ttlOut2Mode)
    {
      if (Log4NetWrapperBase.IsFullLoggingLevelEnabled)
      {
        log.InfoFormat("{0}: SetOutputSignalState - auto={1}, invert={2}", this.Name, auto, invert);
      }

      if (this.HasTTLOut2())
      {
        // The TTLOut2 mode bits map to the native flags: 2 sets pre-skip, 1 sets readout and 4
        // sets post-skip, so mode 5 sets readout and post-skip.
        this.CheckResult(this.CydaVia_ShutterControlTTLOut2(this.CameraId, auto, invert, (ttlOut2Mode & 2) != 0, (ttlOut2Mode & 1) != 0, (ttlOut2Mode & 4) != 0));
      }

      if (this.HasCustomSignalsForFastAcquisition())
      {
        // With custom signals switched on, the hook receives the exposure times and the plain
        // shutter control is not called.
        bool useCustomRelatedSignals = PropertyConverter.GetBooleanFromString(parameters.Value(CydaViaDriver.EnableSignalsForFastAcqKey), false);
        if (useCustomRelatedSignals)
        {
          this.SetCustomSignalsForFastAcquisition(parameters.ExposureTimes);
        }
        else
        {
          this.CheckResult(this.CydaVia_ShutterControl(this.CameraId, auto, invert));
        }
      }
      else
      {
        this.CheckResult(this.CydaVia_ShutterControl(this.CameraId, auto, invert));
      }
    }
    #endregion

    #region resolution
    /// <summary>
    /// Represents a wrapper class for a resolution handling.
    /// </summary>
    internal class ResolutionSetting {
      #region members
      /// <summary>
      /// Stores the binning modes.
      /// </summary>
      private int[] binningModes;
      /// <summary>
      /// Stores the binning values.
      /// </summary>
      private int[] binningValues;
      /// <summary>
      /// Stores the resolution mode.
      /// </summary>
      private int resolutionMode;
      /// <summary>
      /// Stores the max image size.
      /// </summary>
      private Size maxImageSize;
      /// <summary>
      /// Stores the is scanned mode.
      /// </summary>
      private bool isScannedMode;
      /// <summary>
      /// Stores the description.
      /// </summary>
      private string description = "No Description";
      #endregion

      #region constructors
      /// <summary>
      /// Initializes a new instance of the <see cref="ResolutionSetting" /> class.
      /// </summary>
      public ResolutionSetting() {
      }
      /// <summary>
      /// Initializes a new instance of the <see cref="ResolutionSetting" /> class.
      /// </summary>
      /// <param name="binningModes">Binning modes.</param>
      /// <param name="binningValues">Binning values.</param>
      /// <param name="description">Description of resolution.</param>
      /// <param name="resolutionMode">Resolution mode.</param>
      /// <param name="maxImageSize">Maximum image size</param>
      /// <param name="isScannedMode">If true, resolution is handled as scanned mode.</param>
      public ResolutionSetting(int[] binningModes, int[] binningValues, string description, int resolutionMode, Size maxImageSize, bool isScannedMode) {
        // The arrays are stored by reference, not copied. BinningModes and BinningValues must be
        // parallel, because ValidateParameters checks the list index against one array and reads
        // the other with it.
        this.binningModes = binningModes;
        this.binningValues = binningValues;
        this.description = description;
        this.resolutionMode = resolutionMode;
        this.maxImageSize = maxImageSize;
        this.isScannedMode = isScannedMode;
      }
      #endregion
      #region properties
      /// <summary>
      /// Gets the description of resolution.
      /// </summary>
      /// <value>
      /// The description.
      /// </value>
      public string Description {
        // Used as the label of each resolution list entry; the parameterless constructor leaves
        // "No Description".
        get { return this.description; }
      }
      /// <summary>
      /// Gets the binning mode array.
      /// </summary>
      /// <value>
      /// The binning modes.
      /// </value>
      public int[] BinningModes {
        // Camera binning modes sent to SetBinning in the snap path and used by
        // GetLiveExposureScaling.
        get { return this.binningModes; }
      }
      /// <summary>
      /// Gets the binning value array.
      /// </summary>
      /// <value>
      /// The binning values.
      /// </value>
      public int[] BinningValues {
        // Binning factors used for frame alignment, pixel distances and the "NxN" labels.
        get { return this.binningValues; }
      }
      /// <summary>
      /// Gets the resolution mode.
      /// </summary>
      /// <value>
      /// The resolution mode.
      /// </value>
      public int ResolutionMode {
        // Mode sent through SetResolutionMode when snapping and passed to GetRelativeIntensity.
        get { return this.resolutionMode; }
      }
      /// <summary>
      /// Gets the maximum image size.
      /// </summary>
      /// <value>
      /// The maximum image size.
      /// </value>
      public Size MaxImageSize {
        // Only its height is used; divided by the sensor height it gives the resolution scale in
        // ValidateParameters.
        get { return this.maxImageSize; }
      }
      /// <summary>
      /// Gets the property is scanned mode.
      /// </summary>
      /// <value>
      ///   <c>true</c> if this instance is scanned mode; otherwise, <c>false</c>.
      /// </value>
      public bool IsScannedMode {
        // Scanned modes make IsContinuousAcquisitionAvailable return false.
        get { return this.isScannedMode; }
      }
      #endregion
    }
    #endregion
  }
}
