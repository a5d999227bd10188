/*
 * Connects one camera model to the shared camera driver base class. The constructor names the
 * instance and then calls StartUp. The library count call loads the vendor library that matches
 * the process bitness, and every CydaVia_ override then forwards to either the 32-bit or the
 * 64-bit P/Invoke class, chosen by is64Bit. The class also supplies model facts the base class
 * asks for: voltage pairs for mono units, a model substring, resolution tables and pixel spacing
 * chosen by sensor revision, and fixed answers that continuous acquisition and analog gain are not
 * offered.
 */
using System.Runtime.InteropServices;
using System;
using Zenlelio.Micro.Cameras.CydaVia;

namespace Zenlelio.Micro.Cameras.CydaVia
{
  /// <summary>
  /// Camera driver whose only state of its own is the bitness flag. Everything else, such as
  /// CamInfo, CameraId and DisplayName, is inherited, and every native call is dispatched through
  /// the paired wrapper methods below.
  /// </summary>
  class CydaViaMRDriver : CydaViaDriver
  {
    /// <summary>
    /// Used only to test whether the native library can be loaded before any of its entry points
    /// are called. A return of 0 means the load failed, and CydaVia_GetNumberofCameras then reports
    /// no cameras.
    /// </summary>
    [DllImport("kernel32", EntryPoint = "LoadLibrary")]
    private static extern IntPtr LoadLibrary(string lpFileName);

    /// <summary>
    /// Reflects the bitness of the process, not of the operating system, so a 32-bit process on
    /// 64-bit Windows still uses mcammr.dll. Field initializers run before the base constructor, so
    /// the flag is already set whenever the base class calls back into the wrappers.
    /// </summary>
    private bool is64Bit = Environment.Is64BitProcess;

    #region Ctor

    /// <summary>
    /// id is zero-based and only affects the display name here; it is handed on to the base class
    /// together with the manager.
    /// </summary>
    public CydaViaMRDriver(int id, CameraManager api)
      : base(id, api)
    {
      DisplayName = "CydaVia MR";
      // Only cameras after the first get a suffix, shown one-based: id 0 gives "CydaVia MR", and
      // id 2 gives "CydaVia MR #3".
      if (id > 0)
        DisplayName += string.Format(" #{0}", id + 1);
      // Called last, so DisplayName is already complete and the base constructor has finished
      // before StartUp runs.
      StartUp();
    }

    #endregion

    #region CydaViaDriver overrides

    /// <summary>
    /// Only a mono camera fills in the pair, NIR 32 and visible 21, and returns true. For a color
    /// camera it returns false and leaves both ref values exactly as the caller passed them.
    /// </summary>
    protected override bool GetNirModeParameter( ref int nir_mode_voltage, ref int vis_mode_voltage )
    {
      if ( CamInfo.ColorMode == DllCydaVia.CamColorModes.MONO )
      {
        nir_mode_voltage = 32;
        vis_mode_voltage = 21;
        return true;
      }
      return false;
    }

    protected override string GetModelSubString()
    {
      // The choice rests only on CamInfo.ColorMode: MONO gives "MRm", and any other mode gives
      // "MRc".
      return ( CamInfo.ColorMode == DllCydaVia.CamColorModes.MONO ) ? "MRm" : "MRc";
    }

    /// <summary>
    /// Appends to the lists the caller passes in and never clears them, so calling it twice on the
    /// same lists duplicates the entries. In every entry the two int arrays hold the same values,
    /// and the last argument is always false.
    /// </summary>
    protected override void GetResolutions( ref System.Collections.Generic.List<ResolutionSetting> mono_resolutions, ref System.Collections.Generic.List<ResolutionSetting> color_resolutions )
    {
      // Sensor revision picks the frame size. Revision 19 gives 1300x1030 entries, and revision 20
      // or higher gives 1388x1040. GetCameraPixelDistances uses the same threshold, so the two
      // stay consistent.
      if ( ( CamInfo.Revision >= 20 ) )
      {// #20 has chip with size 1388x1040
        // A mono camera gets exactly one entry, with values 1 through 5, and nothing is added to
        // color_resolutions.
        if ( CamInfo.ColorMode == DllCydaVia.CamColorModes.MONO )
          mono_resolutions.Add( new ResolutionSetting( new int[] { 1, 2, 3, 4, 5 }, new int[] { 1, 2, 3, 4, 5 }, "1388x1040", 0, new System.Windows.Size( 1388, 1040 ), false ) );
        else
        {
          // On a color camera the mono entry allows only 1, 2 and 4. The color "High Speed" entry
          // allows 1, 3 and 5, while "High Quality" allows only 1. The two color entries differ in
          // their fourth argument, 0 versus 1.
          mono_resolutions.Add( new ResolutionSetting( new int[] { 1, 2, 4 }, new int[] { 1, 2, 4 }, "1388x1040", 0, new System.Windows.Size( 1388, 1040 ), false ) );
          color_resolutions.Add( new ResolutionSetting( new int[] { 1, 3, 5 }, new int[] { 1, 3, 5 }, "1388x1040 High Speed", 0, new System.Windows.Size( 1388, 1040 ), false ) );
          color_resolutions.Add( new ResolutionSetting( new int[] { 1 }, new int[] { 1 }, "1388x1040 High Quality", 1, new System.Windows.Size( 1388, 1040 ), false ) );
        }
      }
      else
      {
        // Same layout as the revision 20 branch, with only the frame size and label text changed
        // to 1300x1030.
        if ( CamInfo.ColorMode == DllCydaVia.CamColorModes.MONO )
          mono_resolutions.Add( new ResolutionSetting( new int[] { 1, 2, 3, 4, 5 }, new int[] { 1, 2, 3, 4, 5 }, "1300x1030", 0, new System.Windows.Size( 1300, 1030 ), false ) );
        else
        {
          mono_resolutions.Add( new ResolutionSetting( new int[] { 1, 2, 4 }, new int[] { 1, 2, 4 }, "1300x1030", 0, new System.Windows.Size( 1300, 1030 ), false ) );
          color_resolutions.Add( new ResolutionSetting( new int[] { 1, 3, 5 }, new int[] { 1, 3, 5 }, "1300x1030 High Speed", 0, new System.Windows.Size( 1300, 1030 ), false ) );
          color_resolutions.Add( new ResolutionSetting( new int[] { 1 }, new int[] { 1 }, "1300x1030 High Quality", 1, new System.Windows.Size( 1300, 1030 ), false ) );
        }
      }
    }// GetResolutions()

    /// <summary>
    /// Always false, whatever the camera revision or color mode.
    /// </summary>
    protected override bool CanPerformContinuousAcquisition()
    {
      return false;
    }

    /// <summary>
    /// Reads a fresh info struct from the library instead of using the inherited CamInfo. The
    /// status that CydaVia_Info returns is ignored, so if the call fails, mcam keeps its default
    /// Revision of 0 and the 6.7 x 6.7 spacing is returned.
    /// </summary>
    protected override System.Windows.Size GetCameraPixelDistances()
    {
      var mcam = new DllCydaVia.SMCAMINFO();
      CydaVia_Info( CameraId, ref mcam );
      // Same revision threshold as GetResolutions. Revision 20 or higher yields 6.45 in both axes;
      // anything lower yields 6.7.
      return ( mcam.Revision >= 20 ) ? new System.Windows.Size( 6.45, 6.45 ) : new System.Windows.Size( 6.7, 6.7 );
    }

    /// <summary>
    /// Always false for this model.
    /// </summary>
    protected override bool HasAnalogGain()
    {
      return false;
    }
    #endregion

    #region Dll wrapper implementation (needed to share implementation of different 32 bit .dll's )

    /// <summary>
    /// The only wrapper that loads the library, and it loads it by bare file name. If the load
    /// fails it returns 0 without calling into either P/Invoke class. Otherwise it returns whatever
    /// count the library reports.
    /// </summary>
    protected internal override System.Int32 CydaVia_GetNumberofCameras()
    {
      if ( LoadLibrary( is64Bit ? "mcammr64.dll" : "mcammr.dll" ) != IntPtr.Zero )
      {
        // Every wrapper below follows this pattern: a 32-bit process calls DllCydaViaMR, a 64-bit
        // process calls DllCydaViaMR_64, and the native status code comes back unchanged.
        if ( ! is64Bit )
          return DllCydaViaMR.McamGetNumberofCameras();
        else
          return DllCydaViaMR_64.McamGetNumberofCameras();
      }
      return 0;
    }

    /// <summary>
    /// CameraIndex is not used, because McamInit takes no arguments.
    /// </summary>
    protected internal override System.Int32 CydaVia_InitCamera(System.Int32 CameraIndex)
    { 
      if ( ! is64Bit )
        return DllCydaViaMR.McamInit();
      else
        return DllCydaViaMR_64.McamInit();
    }

    /// <summary>
    /// The parameter named CamInfo hides the inherited CamInfo member inside this method. The
    /// native call therefore fills the caller's struct, not the base class field, unless the caller
    /// passes that field itself.
    /// </summary>
    protected internal override System.Int32 CydaVia_Info(System.Int32 CameraIndex, ref DllCydaVia.SMCAMINFO CamInfo)
    {
      if ( ! is64Bit )
        return DllCydaViaMR.McammInfo(CameraIndex, ref CamInfo);
      else
        return DllCydaViaMR_64.McammInfo(CameraIndex, ref CamInfo);
    }

    /// <summary>
    /// CameraIndex is not used; McamClose takes no arguments, like McamInit.
    /// </summary>
    protected internal override System.Int32 CydaVia_CloseCamera(System.Int32 CameraIndex)
    {
      if ( ! is64Bit )
        return DllCydaViaMR.McamClose();
      else
        return DllCydaViaMR_64.McamClose();
    }

    /// <summary>
    /// Takes no camera index; the flag goes to the library as passed.
    /// </summary>
    protected internal override System.Int32 CydaVia_SetErrorMessages(bool enable)
    {
      if ( ! is64Bit )
        return DllCydaViaMR.McamSetErrorMessages(enable);
      else
        return DllCydaViaMR_64.McamSetErrorMessages(enable);
    }

    /// <summary>
    /// Minimum, maximum and increment are written by the native call through the ref parameters, so
    /// the caller reads them only after a successful status.
    /// </summary>
    protected internal override System.Int32 CydaVia_GetExposureRange(System.Int32 CameraIndex, ref System.Int32 pMin, ref System.Int32 pMax, ref System.Int32 pInc)
    {
      if ( ! is64Bit )
        return DllCydaViaMR.McammGetExposureRange(CameraIndex, ref pMin, ref pMax, ref pInc);
      else
        return DllCydaViaMR_64.McammGetExposureRange(CameraIndex, ref pMin, ref pMax, ref pInc);
    }

    /// <summary>
    /// Microseconds goes to the library as given; this wrapper does not check it against the range
    /// from CydaVia_GetExposureRange.
    /// </summary>
    protected internal override System.Int32 CydaVia_SetExposure(System.Int32 CameraIndex, System.Int32 Microseconds)
    {
      if ( ! is64Bit )
        return DllCydaViaMR.McammSetExposure(CameraIndex, Microseconds);
      else
        return DllCydaViaMR_64.McammSetExposure(CameraIndex, Microseconds);
    }

    protected internal override System.Int32 CydaVia_GetCurrentExposure(System.Int32 CameraIndex, ref System.Int32 Microseconds)
    {
      if ( ! is64Bit )
        return DllCydaViaMR.McammGetCurrentExposure(CameraIndex, ref Microseconds);
      else
        return DllCydaViaMR_64.McammGetCurrentExposure(CameraIndex, ref Microseconds);
    }

    protected internal override System.Int32 CydaVia_GetNumberOfResolutions(System.Int32 CameraIndex)
    {
      if ( ! is64Bit )
        return DllCydaViaMR.McammGetNumberOfResolutions(CameraIndex);
      else
        return DllCydaViaMR_64.McammGetNumberOfResolutions(CameraIndex);
    }

    /// <summary>
    /// Index selects one of the entries counted by CydaVia_GetNumberOfResolutions. The width,
    /// height and mode outputs come straight from the library.
    /// </summary>
    protected internal override System.Int32 CydaVia_GetResolutionValues(System.Int32 CameraIndex, System.Int32 Index, ref System.Int32 Width, ref System.Int32 Heigth, ref System.Int32 Mode)
    {
      if ( ! is64Bit )
        return DllCydaViaMR.McammGetResolutionValues(CameraIndex, Index, ref Width, ref Heigth, ref Mode);
      else
        return DllCydaViaMR_64.McammGetResolutionValues(CameraIndex, Index, ref Width, ref Heigth, ref Mode);
    }

    /// <summary>
    /// Resolution goes to the library as given, with no check against the count reported by
    /// CydaVia_GetNumberOfResolutions.
    /// </summary>
    protected internal override System.Int32 CydaVia_SetResolution(System.Int32 CameraIndex, System.Int32 Resolution)
    {
      if ( ! is64Bit )
        return DllCydaViaMR.McammSetResolution(CameraIndex, Resolution);
      else
        return DllCydaViaMR_64.McammSetResolution(CameraIndex, Resolution);
    }

    protected internal override System.Int32 CydaVia_GetCurrentResolution(System.Int32 CameraIndex)
    {
      if ( ! is64Bit )
        return DllCydaViaMR.McammGetCurrentResolution(CameraIndex);
      else
        return DllCydaViaMR_64.McammGetCurrentResolution(CameraIndex);
    }

    /// <summary>
    /// Asks the library whether WishedBinning is supported. The answer comes back in HasBinning,
    /// and the return value is only the call status.
    /// </summary>
    protected internal override System.Int32 CydaVia_HasBinning(System.Int32 CameraIndex, System.Int32 WishedBinning, ref System.Boolean HasBinning)
    {
      if ( ! is64Bit )
        return DllCydaViaMR.McammHasBinning(CameraIndex, WishedBinning, ref HasBinning);
      else
        return DllCydaViaMR_64.McammHasBinning(CameraIndex, WishedBinning, ref HasBinning);
    }

    protected internal override System.Int32 CydaVia_SetBinning(System.Int32 CameraIndex, System.Int32 Binning)
    {
      if ( ! is64Bit )
        return DllCydaViaMR.McammSetBinning(CameraIndex, Binning);
      else
        return DllCydaViaMR_64.McammSetBinning(CameraIndex, Binning);
    }

    protected internal override System.Int32 CydaVia_GetCurrentBinning(System.Int32 CameraIndex, ref System.Int32 Binning)
    {
      if ( ! is64Bit )
        return DllCydaViaMR.McammGetCurrentBinning(CameraIndex, ref Binning);
      else
        return DllCydaViaMR_64.McammGetCurrentBinning(CameraIndex, ref Binning);
    }

    /// <summary>
    /// Same query pattern as CydaVia_HasBinning, applied to bit depth.
    /// </summary>
    protected internal override System.Int32 CydaVia_HasBitsPerPixel(System.Int32 CameraIndex, System.Int32 WishedBpp, ref System.Boolean HasBits)
    {
      if ( ! is64Bit )
        return DllCydaViaMR.McammHasBitsPerPixel(CameraIndex, WishedBpp, ref HasBits);
      else
        return DllCydaViaMR_64.McammHasBitsPerPixel(CameraIndex, WishedBpp, ref HasBits);
    }

    protected internal override System.Int32 CydaVia_GetCurrentBitsPerPixel(System.Int32 CameraIndex)
    {
      if ( ! is64Bit )
        return DllCydaViaMR.McammGetCurrentBitsPerPixel(CameraIndex);
      else
        return DllCydaViaMR_64.McammGetCurrentBitsPerPixel(CameraIndex);
    }

    protected internal override System.Int32 CydaVia_SetBitsPerPixel(System.Int32 CameraIndex, System.Int32 Bpp)
    {
      if ( ! is64Bit )
        return DllCydaViaMR.McammSetBitsPerPixel(CameraIndex, Bpp);
      else
        return DllCydaViaMR_64.McammSetBitsPerPixel(CameraIndex, Bpp);
    }

    /// <summary>
    /// Width and height come from the library. The caller presumably uses them to size the buffer
    /// passed to CydaVia_AcquisitionEx.
    /// </summary>
    protected internal override System.Int32 CydaVia_GetCurrentDataSize(System.Int32 CameraIndex, ref System.Int32 width, ref System.Int32 height)
    {
      if ( ! is64Bit )
        return DllCydaViaMR.McammGetCurrentDataSize(CameraIndex, ref width, ref height);
      else
        return DllCydaViaMR_64.McammGetCurrentDataSize(CameraIndex, ref width, ref height);
    }

    /// <summary>
    /// pImageData and allocatedSize go to the library as given, and the caller owns the buffer. The
    /// callback delegate must stay referenced by the caller for as long as native code may invoke
    /// it, because the marshaler does not keep it alive after this call returns.
    /// </summary>
    protected internal override System.Int32 CydaVia_AcquisitionEx(System.Int32 CameraIndex, System.IntPtr pImageData, System.Int32 allocatedSize, DllCydaVia.ImageProcEx callback, System.IntPtr userParam)
    {
      if ( ! is64Bit )
        return DllCydaViaMR.McammAcquisitionEx(CameraIndex, pImageData, allocatedSize, callback, userParam);
      else
        return DllCydaViaMR_64.McammAcquisitionEx(CameraIndex, pImageData, allocatedSize, callback, userParam);
    }

    /// <summary>
    /// Starts fast acquisition on the library side. CydaVia_IsFastAcquisitionReady and
    /// CydaVia_AbortFastAcquisition act on the acquisition this starts.
    /// </summary>
    protected internal override System.Int32 CydaVia_StartFastAcquisition(System.Int32 CameraIndex)
    {
      if ( ! is64Bit )
        return DllCydaViaMR.McammStartFastAcquisition(CameraIndex);
      else
        return DllCydaViaMR_64.McammStartFastAcquisition(CameraIndex);
    }

    protected internal override System.Int32 CydaVia_AbortFastAcquisition(System.Int32 CameraIndex)
    {
      if ( ! is64Bit )
        return DllCydaViaMR.McammAbortFastAcquisition(CameraIndex);
      else
        return DllCydaViaMR_64.McammAbortFastAcquisition(CameraIndex);
    }

    /// <summary>
    /// Polls the acquisition started by CydaVia_StartFastAcquisition, passing the caller's buffer
    /// and size. bStartNext goes to the library unchanged.
    /// </summary>
    protected internal override System.Int32 CydaVia_IsFastAcquisitionReady(System.Int32 CameraIndex, System.IntPtr pImageData, System.Int32 allocatedSize, System.Boolean bStartNext)
    {
      if ( ! is64Bit )
        return DllCydaViaMR.McammIsFastAcquisitionReady(CameraIndex, pImageData, allocatedSize, bStartNext);
      else
        return DllCydaViaMR_64.McammIsFastAcquisitionReady(CameraIndex, pImageData, allocatedSize, bStartNext);
    }

    /// <summary>
    /// The library writes the result into bhasframe; the return value is only the call status.
    /// </summary>
    protected internal override System.Int32 CydaVia_HasFrame(System.Int32 CameraIndex, ref System.Boolean bhasframe)
    {
      if ( ! is64Bit )
        return DllCydaViaMR.McammHasFrame(CameraIndex, ref bhasframe);
      else
        return DllCydaViaMR_64.McammHasFrame(CameraIndex, ref bhasframe);
    }

    /// <summary>
    /// The library writes the current frame rectangle into prcSize.
    /// </summary>
    protected internal override System.Int32 CydaVia_GetCurrentFrameSize(System.Int32 CameraIndex, ref Zenlelio.Micro.Win32.NativeMethods.RECT prcSize)
    {
      if ( ! is64Bit )
        return DllCydaViaMR.McammGetCurrentFrameSize(CameraIndex, ref prcSize);
      else
        return DllCydaViaMR_64.McammGetCurrentFrameSize(CameraIndex, ref prcSize);
    }

    /// <summary>
    /// prcSize is passed by reference, so the library receives the caller's rectangle directly.
    /// </summary>
    protected internal override System.Int32 CydaVia_SetFrameSize(System.Int32 CameraIndex, ref Zenlelio.Micro.Win32.NativeMethods.RECT prcSize)
    {
      if ( ! is64Bit )
        return DllCydaViaMR.McammSetFrameSize(CameraIndex, ref prcSize);
      else
        return DllCydaViaMR_64.McammSetFrameSize(CameraIndex, ref prcSize);
    }

    /// <summary>
    /// Forwards to McammSetImageWhiteBalance, a separate entry point from the one that
    /// CydaVia_SetWhiteBalance below calls, with the same three channel arguments.
    /// </summary>
    protected internal override System.Int32 CydaVia_SetImageWhiteBalance(int cameraIndex, double red, double green, double blue)
    {
      if ( ! is64Bit )
        return DllCydaViaMR.McammSetImageWhiteBalance(cameraIndex, red, green, blue);
      else
        return DllCydaViaMR_64.McammSetImageWhiteBalance(cameraIndex, red, green, blue);
    }

    /// <summary>
    /// The red, green and blue values reach McammSetWhiteBalance without any range check here.
    /// </summary>
    protected internal override System.Int32 CydaVia_SetWhiteBalance(int cameraIndex, double red, double green, double blue)
    {
      if ( ! is64Bit )
        return DllCydaViaMR.McammSetWhiteBalance(cameraIndex, red, green, blue);
      else
        return DllCydaViaMR_64.McammSetWhiteBalance(cameraIndex, red, green, blue);
    }

    protected internal override System.Int32 CydaVia_GetCurrentWhiteBalance(System.Int32 cameraIndex, ref double red, ref double green, ref double blue)
    {
      if ( ! is64Bit )
        return DllCydaViaMR.McammGetCurrentWhiteBalance(cameraIndex, ref red, ref green, ref blue);
      else
        return DllCydaViaMR_64.McammGetCurrentWhiteBalance(cameraIndex, ref red, ref green, ref blue);
    }

    /// <summary>
    /// volt goes to the library unchanged. The inherited code may supply the NIR or visible value
    /// from GetNirModeParameter, but that is not shown here.
    /// </summary>
    protected internal override System.Int32 CydaVia_SetBloomingVoltage(int cameraIndex, int volt)
    {
      if ( ! is64Bit )
        return DllCydaViaMR.McammSetBloomingVoltage(cameraIndex, volt);
      else
        return DllCydaViaMR_64.McammSetBloomingVoltage(cameraIndex, volt);
    }

    protected internal override System.Int32 CydaVia_GetBloomingVoltage(int cameraIndex, ref int volt)
    {
      if ( ! is64Bit )
        return DllCydaViaMR.McammGetBloomingVoltage(cameraIndex, ref volt);
      else
        return DllCydaViaMR_64.McammGetBloomingVoltage(cameraIndex, ref volt);
    }

    protected internal override System.Int32 CydaVia_EnableColorProcessing(int cameraIndex, bool enable)
    {
      if ( ! is64Bit )
        return DllCydaViaMR.McammEnableColorProcessing(cameraIndex, enable);
      else
        return DllCydaViaMR_64.McammEnableColorProcessing(cameraIndex, enable);
    }

    protected internal override System.Int32 CydaVia_IsColorProcessingEnabled(int cameraIndex, ref bool enable)
    {
      if ( ! is64Bit )
        return DllCydaViaMR.McammIsColorProcessingEnabled(cameraIndex, ref enable);
      else
        return DllCydaViaMR_64.McammIsColorProcessingEnabled(cameraIndex, ref enable);
    }

    /// <summary>
    /// The three channel factors go to the library without any check in this wrapper.
    /// </summary>
    protected internal override System.Int32 CydaVia_SetColorSaturation(int cameraIndex, double red, double green, double blue)
    {
      if ( ! is64Bit )
        return DllCydaViaMR.McammSetColorSaturation(cameraIndex, red, green, blue);
      else
        return DllCydaViaMR_64.McammSetColorSaturation(cameraIndex, red, green, blue);
    }

    /// <summary>
    /// Only the on/off flag is sent here. Polarity is set separately through
    /// CydaVia_SetHardwareTriggerPolarity.
    /// </summary>
    protected internal override System.Int32 CydaVia_EnableHardwareTrigger(int cameraIndex, bool enable)
    {
      if ( ! is64Bit )
        return DllCydaViaMR.McammEnableHardwareTrigger(cameraIndex, enable);
      else
        return DllCydaViaMR_64.McammEnableHardwareTrigger(cameraIndex, enable);
    }

    protected internal override System.Int32 CydaVia_SetHardwareTriggerPolarity(int cameraIndex, bool invert)
    {
      if ( ! is64Bit )
        return DllCydaViaMR.McammSetHardwareTriggerPolarity(cameraIndex, invert);
      else
        return DllCydaViaMR_64.McammSetHardwareTriggerPolarity(cameraIndex, invert);
    }

    protected internal override System.Int32 CydaVia_IsHardwareTriggerEnabled(int cameraIndex, ref bool enable)
    {
      if ( ! is64Bit )
        return DllCydaViaMR.McammIsHardwareTriggerEnabled(cameraIndex, ref enable);
      else
        return DllCydaViaMR_64.McammIsHardwareTriggerEnabled(cameraIndex, ref enable);
    }

    /// <summary>
    /// exposureTime is accepted to match the base signature but is not passed on; only the open and
    /// close delays reach the library.
    /// </summary>
    protected internal override System.Int32 CydaVia_SetShutterDelay(int cameraIndex, int openDelay, int closeDelay, int exposureTime)
    {
      if ( ! is64Bit )
        return DllCydaViaMR.McammSetShutterDelay(cameraIndex, openDelay, closeDelay);
      else
        return DllCydaViaMR_64.McammSetShutterDelay(cameraIndex, openDelay, closeDelay);
    }

    protected internal override System.Int32 CydaVia_GetCurrentShutterDelay(int cameraIndex, ref int openDelay, ref int closeDelay)
    {
      if ( ! is64Bit )
        return DllCydaViaMR.McammGetCurrentShutterDelay(cameraIndex, ref openDelay, ref closeDelay);
      else
        return DllCydaViaMR_64.McammGetCurrentShutterDelay(cameraIndex, ref openDelay, ref closeDelay);
    }

    /// <summary>
    /// Both flags go to the library unchanged in one call.
    /// </summary>
    protected internal override System.Int32 CydaVia_ShutterControl(int cameraIndex, bool autouse, bool invert)
    {
      if ( ! is64Bit )
        return DllCydaViaMR.McammShutterControl(cameraIndex, autouse, invert);
      else
        return DllCydaViaMR_64.McammShutterControl(cameraIndex, autouse, invert);
    }

    /// <summary>
    /// The same delegate lifetime rule as CydaVia_AcquisitionEx applies to callback here.
    /// </summary>
    protected internal override System.Int32 CydaVia_CalculateBlackRefEx(int cameraIndex, DllCydaVia.ImageProcEx callback, IntPtr userParam)
    {
      if ( ! is64Bit )
        return DllCydaViaMR.McammCalculateBlackRefEx(cameraIndex, callback, userParam);
      else
        return DllCydaViaMR_64.McammCalculateBlackRefEx(cameraIndex, callback, userParam);
    }

    /// <summary>
    /// reference and byteSize are supplied together by the caller, and the array is marshalled to
    /// the native call as given.
    /// </summary>
    protected internal override System.Int32 CydaVia_SaveBlackRef(int cameraIndex, byte[] reference, int byteSize)
    {
      if ( ! is64Bit )
        return DllCydaViaMR.McammSaveBlackRef(cameraIndex, reference, byteSize);
      else
        return DllCydaViaMR_64.McammSaveBlackRef(cameraIndex, reference, byteSize);
    }

    /// <summary>
    /// Uses the same array-and-size pairing as CydaVia_SaveBlackRef.
    /// </summary>
    protected internal override System.Int32 CydaVia_RestoreBlackRef(int cameraIndex, byte[] reference, int byteSize)
    {
      if ( ! is64Bit )
        return DllCydaViaMR.McammRestoreBlackRef(cameraIndex, reference, byteSize);
      else
        return DllCydaViaMR_64.McammRestoreBlackRef(cameraIndex, reference, byteSize);
    }

    /// <summary>
    /// Only switches black-reference use on or off. The reference itself comes from
    /// CydaVia_CalculateBlackRefEx or CydaVia_RestoreBlackRef.
    /// </summary>
    protected internal override System.Int32 CydaVia_SetBlackRef(int cameraIndex, bool enable)
    {
      if ( ! is64Bit )
        return DllCydaViaMR.McammSetBlackRef(cameraIndex, enable);
      else
        return DllCydaViaMR_64.McammSetBlackRef(cameraIndex, enable);
    }

    protected internal override System.Int32 CydaVia_GetCurrentBlackRef(int cameraIndex, ref bool getBlackReference)
    {
      if ( ! is64Bit )
        return DllCydaViaMR.McammGetCurrentBlackRef(cameraIndex, ref getBlackReference);
      else
        return DllCydaViaMR_64.McammGetCurrentBlackRef(cameraIndex, ref getBlackReference);
    }

    /// <summary>
    /// The delegate lifetime rule from CydaVia_AcquisitionEx applies to this callback as well.
    /// </summary>
    protected internal override System.Int32 CydaVia_CalculateWhiteRefEx(int cameraIndex, DllCydaVia.ImageProcEx callback, IntPtr userParam)
    {
      if ( ! is64Bit )
        return DllCydaViaMR.McammCalculateWhiteRefEx(cameraIndex, callback, userParam);
      else
        return DllCydaViaMR_64.McammCalculateWhiteRefEx(cameraIndex, callback, userParam);
    }

    /// <summary>
    /// Only switches white-reference use on or off. The reference comes from
    /// CydaVia_CalculateWhiteRefEx or from a table set with CydaVia_SetWhiteTable.
    /// </summary>
    protected internal override System.Int32 CydaVia_SetWhiteRef(int cameraIndex, bool enable)
    {
      if ( ! is64Bit )
        return DllCydaViaMR.McammSetWhiteRef(cameraIndex, enable);
      else
        return DllCydaViaMR_64.McammSetWhiteRef(cameraIndex, enable);
    }

    protected internal override System.Int32 CydaVia_GetCurrentWhiteRef(int cameraIndex, ref bool getWhiteReference)
    {
      if ( ! is64Bit )
        return DllCydaViaMR.McammGetCurrentWhiteRef(cameraIndex, ref getWhiteReference);
      else
        return DllCydaViaMR_64.McammGetCurrentWhiteRef(cameraIndex, ref getWhiteReference);
    }

    /// <summary>
    /// Despite the table name, this forwards to the library's McammHasWhiteRef query, and the
    /// answer comes back in hasWhiteReference.
    /// </summary>
    protected internal override System.Int32 CydaVia_HasWhiteTable(int cameraIndex, ref bool hasWhiteReference)
    {
      if ( ! is64Bit )
        return DllCydaViaMR.McammHasWhiteRef(cameraIndex, ref hasWhiteReference);
      else
        return DllCydaViaMR_64.McammHasWhiteRef(cameraIndex, ref hasWhiteReference);
    }

    /// <summary>
    /// table is a raw pointer that goes to the library unchanged. The caller owns that memory and
    /// must keep it valid for the call.
    /// </summary>
    protected internal override System.Int32 CydaVia_SetWhiteTable(int cameraIndex, IntPtr table)
    {
      if ( ! is64Bit )
        return DllCydaViaMR.McammSetWhiteTable(cameraIndex, table);
      else
        return DllCydaViaMR_64.McammSetWhiteTable(cameraIndex, table);
    }

    /// <summary>
    /// The library writes through the caller's table pointer, so the caller must supply memory
    /// large enough for the library's table.
    /// </summary>
    protected internal override System.Int32 CydaVia_GetWhiteTable(int cameraIndex, IntPtr table)
    {
      if ( ! is64Bit )
        return DllCydaViaMR.McammGetWhiteTable(cameraIndex, table);
      else
        return DllCydaViaMR_64.McammGetWhiteTable(cameraIndex, table);
    }
    #endregion
  }// CLASS CydaViaMRDriver
}
