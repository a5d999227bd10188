/*
 * Describes one camera model to a shared driver base: its pixel pitch, resolution and binning
 * tables, readout speeds, exposure floor, near-infrared voltages and frame-size limits. Most of
 * these values depend on whether CamInfo reports the mono variant. The base class calls these
 * overrides to build its parameter lists. It then drives the hardware through the wrapper methods
 * at the end, each of which picks the 64- or 32-bit native binding from the process bitness and
 * returns the native status code unchanged. Counting cameras first loads the native framework
 * library and reports zero cameras if that load fails. The overview and restore resolution
 * overrides share one saved resolution and are meant to be called as a pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Interop;

using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Win32;

namespace Zenlelio.Micro.Cameras.CydaVia
{
    /// <summary>
    /// Every override that branches on colour mode tests only for the mono value, so any other mode
    /// reported by CamInfo gets the colour tables and behaviour.
    /// </summary>
    internal class CydaViaHR3Driver : CydaViaDriver
    {
        /// <summary>
        /// Win32 LoadLibrary returns a module handle, or zero when the library or one of its
        /// dependencies cannot be loaded; here it is used only to check that the framework DLL can
        /// be loaded before cameras are counted.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32", EntryPoint = "LoadLibrary")]
        private static extern IntPtr LoadLibrary(string lpFileName);

        /// <summary>
        /// Process bitness cannot change while the process runs, so it is read once; every wrapper
        /// below uses it to choose between the 64-bit and 32-bit binding classes.
        /// </summary>
        private bool is64Bit = System.Environment.Is64BitProcess;
        /// <summary>
        /// Holds the resolution taken away by SetOverviewResolution until RestoreResolution puts it
        /// back; it starts at 0, so a restore with no earlier overview call sets resolution 0.
        /// </summary>
        private int savedResolution;

        public CydaViaHR3Driver(int id, CameraManager api)                   
                   : base(id, api)
        {
            // The first camera (id 0) keeps the bare name; id 1 gets the suffix " #2", so users
            // see numbering that starts at 1.
            DisplayName = "CydaVia HR R3";
            if (id > 0)
            {
                DisplayName += string.Format(" #{0}", id + 1);
            }

            // Runs after DisplayName is final, so anything StartUp does already sees the numbered
            // name.
            StartUp();
        }

        /// <summary>
        /// Square pixels of 6.45 µm on both axes; the 1388×1040 frame therefore spans 1388 × 6.45 =
        /// 8952.6 µm by 1040 × 6.45 = 6708 µm.
        /// </summary>
        protected override System.Windows.Size GetCameraPixelDistances()
        {
            return new System.Windows.Size(6.45, 6.45); // um
        }

        /// <summary>
        /// Tells the base which raw decoder matches this model's raw frame format.
        /// </summary>
        protected override Imaging.Codecs.ZisRawCompression GetRawImageDecoderId()
        {
            return Imaging.Codecs.ZisRawCompression.CydaViaHr3;
        }

        /// <summary>
        /// Only the mono colour mode yields the mono code; every other mode yields the colour code.
        /// </summary>
        protected override string GetModelSubString()
        {
            if (CamInfo.ColorMode == DllCydaVia.SMCAMINFO.ZCM_CYDAVIA_HR_MONO)
            {
                return "HRm3";
            }
            else
            {
                return "HRc3";
            }
        }

        /// <summary>
        /// The binning value is squared for mono and used as it is for colour; for example, a
        /// binning value of 3 gives a relative intensity of 9 on mono and 3 on colour.
        /// </summary>
        protected override double GetRelativeIntensity(int resolutionModeIndex, int binningFactor, CameraParameterCollection parameters)
        {
            double binValue = GetBinningValueByMode(resolutionModeIndex, binningFactor);
            // monochrom is quadratic, color only linear
            return ((CamInfo.ColorMode == DllCydaVia.SMCAMINFO.ZCM_CYDAVIA_HR_MONO) ? binValue * binValue : binValue);
        }

        /// <summary>
        /// Reports that this model allows the ADC resolution to be switched, so the base may offer
        /// that choice.
        /// </summary>
        protected override bool CanSwitchADCResolution()
        {
            return true;
        }

        /// <summary>
        /// Item ids 0 and 1 are the values passed onward when a speed is chosen; the second
        /// argument to GetString is the text used when the localizer has no entry for the key.
        /// </summary>
        protected override CameraItemCollection GetReadOutSpeedItems()
        {
            CameraItemCollection items = new CameraItemCollection();
            items.Add(new CameraItem(0, Localizer.Instance.GetString("CameraControl_ReadoutSpeedPackedHR3", "High speed (25 MHz)")));
            items.Add(new CameraItem(1, Localizer.Instance.GetString("CameraControl_ReadoutSpeedUnpackedHR3", "High accuracy (12.5 MHz)")));
            return items;
        }

        /// <summary>
        /// Only min is written, with 800 µs; max keeps whatever value the caller passed in.
        /// </summary>
        protected override void GetExposureRange(ref int min, ref int max)
        {
            min = 800; // [us] no experimental verification
        }

        /// <summary>
        /// Declares that a second TTL output exists, which goes with the ShutterControlTTLOut2
        /// wrapper below.
        /// </summary>
        protected override bool HasTTLOut2()
        {
            return true;
        }

        /// <summary>
        /// Mono returns true with NIR voltage 32 and visible voltage 0; colour returns false and
        /// leaves both ref values exactly as passed, so callers must check the result before using
        /// them.
        /// </summary>
        protected override bool GetNirModeParameter(ref int nir_mode_voltage, ref int vis_mode_voltage)
        {
            if (CamInfo.ColorMode == DllCydaVia.SMCAMINFO.ZCM_CYDAVIA_HR_MONO)
            {
                nir_mode_voltage = 32;
                vis_mode_voltage = 0;
                return true;
            }
            else // color camera, nir mode not supported
            {
                return false;
            }
        }

        /// <summary>
        /// Entries are only appended, never cleared, so the lists passed in must start empty or
        /// entries will be duplicated. Each entry takes two binning arrays, a label, a mode number,
        /// the full size and a flag that is true exactly on the scanned entries. The mode numbers
        /// are not consecutive (mono 0, 4, 5; colour 0, 1, 3, 4, 5, 6), so they are not list
        /// positions.
        /// </summary>
        protected override void GetResolutions(ref List<ResolutionSetting> mono_resolutions, ref List<ResolutionSetting> color_resolutions)
        {
          if (CamInfo.ColorMode == DllCydaVia.SMCAMINFO.ZCM_CYDAVIA_HR_MONO)
          {
            // The base mono resolution allows binning 1 to 5; the scanned sizes are exact
            // multiples of it, 2776×2080 being 2× and 4164×3120 being 3× on each side.
            mono_resolutions.Add(new ResolutionSetting(new System.Int32[] { 1, 2, 3, 4, 5 }, new System.Int32[] { 1, 2, 3, 4, 5 }, "1388x1040", 0, new Size(1388, 1040), false));
            mono_resolutions.Add(new ResolutionSetting(new System.Int32[] { 1 },           new System.Int32[] { 1 },              "2776x2080 Scanned", 4, new Size(2776, 2080), true));
            mono_resolutions.Add(new ResolutionSetting(new System.Int32[] { 1 },           new System.Int32[] { 1 },              "4164x3120 Scanned", 5, new Size(4164, 3120), true));
          }
          else
          {
            // The colour variant still gets one mono entry, with binning 1, 2, 4, while all its
            // colour entries that allow binning offer 1, 3, 5.
            mono_resolutions.Add(new ResolutionSetting(new System.Int32[] { 1, 2, 4 },     new System.Int32[] { 1, 2, 4 },     "1388x1040", 0, new Size(1388, 1040), false));
            color_resolutions.Add(new ResolutionSetting(new System.Int32[] { 1, 3, 5 },    new System.Int32[] { 1, 3, 5 },     "1388x1040 High Speed", 0, new Size(1388, 1040), false));
            color_resolutions.Add(new ResolutionSetting(new System.Int32[] { 1, 3, 5 },    new System.Int32[] { 1, 3, 5 },     "1388x1040 High Quality", 1, new Size(1388, 1040), false));
            // Scanned colour entries allow only binning 1, whatever their size.
            color_resolutions.Add(new ResolutionSetting(new System.Int32[] { 1 },          new System.Int32[] { 1 },           "1388x1040 Scanned", 3, new Size(1388, 1040), true));
            color_resolutions.Add(new ResolutionSetting(new System.Int32[] { 1 },          new System.Int32[] { 1 },           "2776x2080 Scanned", 4, new Size(2776, 2080), true));
            color_resolutions.Add(new ResolutionSetting(new System.Int32[] { 1 },          new System.Int32[] { 1 },           "4164x3120 Scanned", 5, new Size(4164, 3120), true));
            // Same size as the mode-5 entry, but with its own mode number 6, so the two stay
            // distinct.
            color_resolutions.Add(new ResolutionSetting(new System.Int32[] { 1 },          new System.Int32[] { 1 },           "4164x3120 Fast Scanned", 6, new Size(4164, 3120), true));
          }
        }

        /// <summary>
        /// For colour, both list index 1 and mode 1 point to "1388x1040 High Quality"; for mono,
        /// both 0s point to "1388x1040", so either reading picks the same entry.
        /// </summary>
        protected override int GetDefaultResolution()
        {
          return (CamInfo.ColorMode == DllCydaVia.SMCAMINFO.ZCM_CYDAVIA_HR_MONO) ? 0 : 1;
        }

        /// <summary>
        /// Forces resolution 0 and revalidates so the other parameters match it; a second call
        /// before RestoreResolution would save 0 and lose the original value.
        /// </summary>
        protected override void SetOverviewResolution(CameraParameterCollection parameters)
        {
            savedResolution = parameters.Resolution;
            parameters.Resolution = 0; // Full Rom
            ValidateParameters(parameters);
        }

        /// <summary>
        /// Revalidates after restoring so that parameters adjusted for resolution 0 are brought
        /// back in line with the saved resolution.
        /// </summary>
        protected override void RestoreResolution(CameraParameterCollection parameters)
        {
            parameters.Resolution = savedResolution;
            ValidateParameters(parameters);
        }

        /// <summary>
        /// The base setup runs first, so the shutter-delay limit set below is not overwritten by
        /// it.
        /// </summary>
        protected override void Initialize(CameraParameterCollection parameters)
        {
            base.Initialize(parameters);

            int gain = 0;
            DllCydaVia.ErrorType result = (DllCydaVia.ErrorType)CydaVia_ReadAnalogGain(CameraId, ref gain);

            // The maximum shutter open delay is fixed at 150.0 for this model.
            parameters.MaxShutterOpenDelay = 150.0;
        }

        /// <summary>
        /// Only mono at binning 5 is limited: a width of 1388 becomes 1360, and 1300 stays 1300.
        /// The cap is applied before the base check, so the base validates the already capped
        /// width.
        /// </summary>
        protected override void ValidateMaxFrameSize(int binning, ref Size size, bool isRGB)
        {
            if ((CamInfo.ColorMode == DllCydaVia.SMCAMINFO.ZCM_CYDAVIA_HR_MONO) && (binning == 5))
            {
                size.Width = System.Math.Min(1360.0, size.Width); // to avoid the weird white stripe
            }
            base.ValidateMaxFrameSize(binning, ref size, isRGB);
        }

#region DllCydaViaInterfaceFunctions
        /// <summary>
        /// Each wrapper below forwards its arguments unchanged to the binding that matches the
        /// process bitness and returns the native status int as it is; none of them checks or
        /// translates errors.
        /// </summary>
        protected internal override int CydaVia_GetNumberofCameras()
        {
            // Loads the framework DLL that matches the process bitness; a zero handle means it
            // could not be loaded.
            if (IntPtr.Zero == LoadLibrary(is64Bit ? "hrfw64.dll" : "hrfw.dll"))
            {
                //some dlls were not found
                return 0;
            }

            // Runs only after the load succeeded, so the counting call always comes after the
            // library is loaded.
            return is64Bit ? DllCydaViaHR3_64.McamGetNumberofCameras() : DllCydaViaHR3.McamGetNumberofCameras();
        }

        protected internal override int CydaVia_InitCamera(int CameraIndex)
        {
            // CameraIndex is passed straight through; this layer does no range check.
            return is64Bit ? DllCydaViaHR3_64.McammInit(CameraIndex) : DllCydaViaHR3.McammInit(CameraIndex);
        }

        protected internal override int CydaVia_Info(int CameraIndex, ref DllCydaVia.SMCAMINFO CamInfo)
        {
            // The native call fills the caller's SMCAMINFO by reference; the ColorMode branches
            // above read CamInfo.
            return is64Bit ? DllCydaViaHR3_64.McammInfo(CameraIndex, ref CamInfo) : DllCydaViaHR3.McammInfo(CameraIndex, ref CamInfo);
        }

        protected internal override int CydaVia_CloseCamera(int CameraIndex)
        {
            return is64Bit ? DllCydaViaHR3_64.McammClose(CameraIndex) : DllCydaViaHR3.McammClose(CameraIndex);
        }

        protected internal override int CydaVia_SetErrorMessages(bool enable)
        {
            return is64Bit ? DllCydaViaHR3_64.McamSetErrorMessages(enable) : DllCydaViaHR3.McamSetErrorMessages(enable);
        }

        /// <summary>
        /// Min, max and increment come back together by reference from one native call.
        /// </summary>
        protected internal override int CydaVia_GetExposureRange(int CameraIndex, ref int pMin, ref int pMax, ref int pInc)
        {
            return is64Bit ? DllCydaViaHR3_64.McammGetExposureRange(CameraIndex, ref pMin, ref pMax, ref pInc) : DllCydaViaHR3.McammGetExposureRange(CameraIndex, ref pMin, ref pMax, ref pInc);
        }

        protected internal override int CydaVia_SetExposure(int CameraIndex, int Microseconds)
        {
            // Microseconds goes to the native call as given; no rounding to the increment reported
            // by the range call happens here.
            return is64Bit ? DllCydaViaHR3_64.McammSetExposure(CameraIndex, Microseconds) : DllCydaViaHR3.McammSetExposure(CameraIndex, Microseconds);
        }

        protected internal override int CydaVia_GetCurrentExposure(int CameraIndex, ref int Microseconds)
        {
            return is64Bit ? DllCydaViaHR3_64.McammGetCurrentExposure(CameraIndex, ref Microseconds) : DllCydaViaHR3.McammGetCurrentExposure(CameraIndex, ref Microseconds);
        }

        protected internal override int CydaVia_GetNumberOfResolutions(int CameraIndex)
        {
            return is64Bit ? DllCydaViaHR3_64.McammGetNumberOfResolutions(CameraIndex) : DllCydaViaHR3.McammGetNumberOfResolutions(CameraIndex);
        }

        protected internal override int CydaVia_GetResolutionValues(int CameraIndex, int Index, ref int Width, ref int Heigth, ref int Mode)
        {
            // Width, height and mode for resolution Index are filled by reference; the parameter
            // keeps its spelling Heigth.
            return is64Bit ? DllCydaViaHR3_64.McammGetResolutionValues(CameraIndex, Index, ref Width, ref Heigth, ref Mode) : DllCydaViaHR3.McammGetResolutionValues(CameraIndex, Index, ref Width, ref Heigth, ref Mode);
        }
               
        protected internal override int CydaVia_SetResolution(int CameraIndex, int Resolution)
        {
            return is64Bit ? DllCydaViaHR3_64.McammSetResolution(CameraIndex, Resolution) : DllCydaViaHR3.McammSetResolution(CameraIndex, Resolution);
        }

        protected internal override int CydaVia_GetCurrentResolution(int CameraIndex)
        {
            return is64Bit ? DllCydaViaHR3_64.McammGetCurrentResolution(CameraIndex) : DllCydaViaHR3.McammGetCurrentResolution(CameraIndex);
        }

        /// <summary>
        /// Always 0, whatever the parameters, so auto exposure uses the same resolution for
        /// standard and scanned modes.
        /// </summary>
        protected override int GetAutoExposureResolution(CameraParameterCollection parameters)
        {
            return 0; // No difference between Standard and FastScan
        }

        protected internal override int CydaVia_HasBinning(int CameraIndex, int WishedBinning, ref bool HasBinning)
        {
            // HasBinning is set by reference; the returned int is the call's status, not the
            // answer.
            return is64Bit ? DllCydaViaHR3_64.McammHasBinning(CameraIndex, WishedBinning, ref HasBinning) : DllCydaViaHR3.McammHasBinning(CameraIndex, WishedBinning, ref HasBinning);
        }

        protected internal override int CydaVia_SetBinning(int CameraIndex, int Binning)
        {
            return is64Bit ? DllCydaViaHR3_64.McammSetBinning(CameraIndex, Binning) : DllCydaViaHR3.McammSetBinning(CameraIndex, Binning);
        }

        protected internal override int CydaVia_GetCurrentBinning(int CameraIndex, ref int Binning)
        {
            return is64Bit ? DllCydaViaHR3_64.McammGetCurrentBinning(CameraIndex, ref Binning) : DllCydaViaHR3.McammGetCurrentBinning(CameraIndex, ref Binning);
        }

        protected internal override int CydaVia_HasBitsPerPixel(int CameraIndex, int WishedBpp, ref bool HasBits)
        {
            return is64Bit ? DllCydaViaHR3_64.McammHasBitsPerPixel(CameraIndex, WishedBpp, ref HasBits) : DllCydaViaHR3.McammHasBitsPerPixel(CameraIndex, WishedBpp, ref HasBits);
        }

        protected internal override int CydaVia_GetCurrentBitsPerPixel(int CameraIndex)
        {
            return is64Bit ? DllCydaViaHR3_64.McammGetCurrentBitsPerPixel(CameraIndex) : DllCydaViaHR3.McammGetCurrentBitsPerPixel(CameraIndex);
        }

        protected internal override int CydaVia_SetBitsPerPixel(int CameraIndex, int Bpp)
        {
            return is64Bit ? DllCydaViaHR3_64.McammSetBitsPerPixel(CameraIndex, Bpp) : DllCydaViaHR3.McammSetBitsPerPixel(CameraIndex, Bpp);
        }

        /// <summary>
        /// Packing is passed on as an int, not a bool, exactly as given.
        /// </summary>
        protected internal override int CydaVia_EnablePacking(int cameraIndex, int packing)
        {
            return is64Bit ? DllCydaViaHR3_64.McammEnablePacking(cameraIndex, packing) : DllCydaViaHR3.McammEnablePacking(cameraIndex, packing);
        }

        protected internal override int CydaVia_GetCurrentDataSize(int CameraIndex, ref int width, ref int height)
        {
            return is64Bit ? DllCydaViaHR3_64.McammGetCurrentDataSize(CameraIndex, ref width, ref height) : DllCydaViaHR3.McammGetCurrentDataSize(CameraIndex, ref width, ref height);
        }

        protected internal override int CydaVia_AcquisitionEx(int CameraIndex, IntPtr pImageData, int allocatedSize, DllCydaVia.ImageProcEx callback, IntPtr userParam)
        {
            // Passes the caller's buffer pointer and its allocated size; this method neither
            // allocates nor frees the buffer, and the callback delegate is not stored here, so the
            // caller must keep it referenced for as long as native code may call it.
            return is64Bit ? DllCydaViaHR3_64.McammAcquisitionEx(CameraIndex, pImageData, allocatedSize, callback, userParam) : DllCydaViaHR3.McammAcquisitionEx(CameraIndex, pImageData, allocatedSize, callback, userParam);
        }

        protected internal override int CydaVia_StartFastAcquisition(int CameraIndex)
        {
            return is64Bit ? DllCydaViaHR3_64.McammStartFastAcquisition(CameraIndex) : DllCydaViaHR3.McammStartFastAcquisition(CameraIndex);
        }

        protected internal override int CydaVia_AbortFastAcquisition(int CameraIndex)
        {
            return is64Bit ? DllCydaViaHR3_64.McammAbortFastAcquisition(CameraIndex) : DllCydaViaHR3.McammAbortFastAcquisition(CameraIndex);
        }

        protected internal override int CydaVia_IsFastAcquisitionReady(int CameraIndex, IntPtr pImageData, int allocatedSize, bool bStartNext)
        {
            // The same buffer and size are passed on each poll; bStartNext goes straight to the
            // native call.
            return is64Bit ? DllCydaViaHR3_64.McammIsFastAcquisitionReady(CameraIndex, pImageData, allocatedSize, bStartNext) : DllCydaViaHR3.McammIsFastAcquisitionReady(CameraIndex, pImageData, allocatedSize, bStartNext);
        }

        protected internal override int CydaVia_GetIPInfo(int cameraIndex, ref IntPtr context, ref int contextByteSize, DllCydaVia.ContinuousCallbackProc callback,
                                      ref int imageByteSize)
        {
            // Context, context size and image byte size are ref arguments, so the native call can
            // fill all three; the callback delegate must outlive its use by native code, because
            // this wrapper keeps no reference to it.
            return is64Bit ? DllCydaViaHR3_64.McammGetIPInfo(cameraIndex, ref context, ref contextByteSize, callback, ref imageByteSize)
                           : DllCydaViaHR3.McammGetIPInfo(cameraIndex, ref context, ref contextByteSize, callback, ref imageByteSize);
        }

        protected internal override int CydaVia_ExecuteIPFunction(IntPtr context, IntPtr imageData, IntPtr imageDataToProcess)
        {
            // Takes the context pointer instead of a camera index, so it works on whatever context
            // an earlier GetIPInfo call supplied.
            return is64Bit ? DllCydaViaHR3_64.McammExecuteIPFunction(context, imageData, imageDataToProcess)
                           : DllCydaViaHR3.McammExecuteIPFunction(context, imageData, imageDataToProcess);
        }

        protected internal override int CydaVia_SetExposureSequence(int cameraIndex, int lengthOfSequence, IntPtr microseconds)
        {
            // The pointer must reference at least lengthOfSequence exposure values; only the
            // pointer and count are passed.
            return is64Bit ? DllCydaViaHR3_64.McammSetExposureSequence(cameraIndex, lengthOfSequence, microseconds)
                           : DllCydaViaHR3.McammSetExposureSequence(cameraIndex, lengthOfSequence, microseconds);
        }

        protected internal override int CydaVia_StartContinuousAcquisition(int cameraIndex, int priority, IntPtr userParam)
        {
            // Priority and userParam are forwarded unchanged; StopContinuousAcquisition below is
            // the matching call.
            return is64Bit ? DllCydaViaHR3_64.McammStartContinuousAcquisition(cameraIndex, priority, userParam)
                           : DllCydaViaHR3.McammStartContinuousAcquisition(cameraIndex, priority, userParam);
        }

        protected internal override int CydaVia_StopContinuousAcquisition(int cameraIndex)
        {
            return is64Bit ? DllCydaViaHR3_64.McammStopContinuousAcquisition(cameraIndex) : DllCydaViaHR3.McammStopContinuousAcquisition(cameraIndex);
        }

        protected internal override int CydaVia_HasFrame(int CameraIndex, ref bool bhasframe)
        {
            // The frame flag comes back by reference; the return value is only the call status.
            return is64Bit ? DllCydaViaHR3_64.McammHasFrame(CameraIndex, ref bhasframe) : DllCydaViaHR3.McammHasFrame(CameraIndex, ref bhasframe);
        }

        protected internal override int CydaVia_GetCurrentFrameSize(int CameraIndex, ref NativeMethods.RECT prcSize)
        {
            return is64Bit ? DllCydaViaHR3_64.McammGetCurrentFrameSize(CameraIndex, ref prcSize) : DllCydaViaHR3.McammGetCurrentFrameSize(CameraIndex, ref prcSize);
        }

        protected internal override int CydaVia_SetFrameSize(int CameraIndex, ref NativeMethods.RECT prcSize)
        {
            // The RECT is passed by reference to native code.
            return is64Bit ? DllCydaViaHR3_64.McammSetFrameSize(CameraIndex, ref prcSize) : DllCydaViaHR3.McammSetFrameSize(CameraIndex, ref prcSize);
        }

        protected internal override int CydaVia_SetImageWhiteBalance(int cameraIndex, double red, double green, double blue)
        {
            // Image white balance and plain white balance go to two different native functions,
            // even though both take the same red, green and blue factors.
            return is64Bit ? DllCydaViaHR3_64.McammSetImageWhiteBalance(cameraIndex, red, green, blue) : DllCydaViaHR3.McammSetImageWhiteBalance(cameraIndex, red, green, blue);
        }

        protected internal override int CydaVia_SetWhiteBalance(int cameraIndex, double red, double green, double blue)
        {
            return is64Bit ? DllCydaViaHR3_64.McammSetWhiteBalance(cameraIndex, red, green, blue) : DllCydaViaHR3.McammSetWhiteBalance(cameraIndex, red, green, blue);
        }

        protected internal override int CydaVia_GetCurrentWhiteBalance(int cameraIndex, ref double red, ref double green, ref double blue)
        {
            return is64Bit ? DllCydaViaHR3_64.McammGetCurrentWhiteBalance(cameraIndex, ref red, ref green, ref blue)
                           : DllCydaViaHR3.McammGetCurrentWhiteBalance(cameraIndex, ref red, ref green, ref blue);
        }

        protected internal override int CydaVia_SetBloomingVoltage(int cameraIndex, int volt)
        {
            // Volt is passed as an int with no range check; the NIR and visible values above are
            // in the same int form.
            return is64Bit ? DllCydaViaHR3_64.McammSetBloomingVoltage(cameraIndex, volt) : DllCydaViaHR3.McammSetBloomingVoltage(cameraIndex, volt);
        }

        protected internal override int CydaVia_GetBloomingVoltage(int cameraIndex, ref int volt)
        {
            return is64Bit ? DllCydaViaHR3_64.McammGetBloomingVoltage(cameraIndex, ref volt) : DllCydaViaHR3.McammGetBloomingVoltage(cameraIndex, ref volt);
        }

        protected internal override int CydaVia_EnableColorProcessing(int cameraIndex, bool enable)
        {
            return is64Bit ? DllCydaViaHR3_64.McammEnableColorProcessing(cameraIndex, enable) : DllCydaViaHR3.McammEnableColorProcessing(cameraIndex, enable);
        }

        protected internal override int CydaVia_IsColorProcessingEnabled(int cameraIndex, ref bool enable)
        {
            return is64Bit ? DllCydaViaHR3_64.McammIsColorProcessingEnabled(cameraIndex, ref enable) : DllCydaViaHR3.McammIsColorProcessingEnabled(cameraIndex, ref enable);
        }

        protected internal override int CydaVia_SetColorSaturation(int cameraIndex, double red, double green, double blue)
        {
            // Three per-channel saturation factors are passed together in one call.
            return is64Bit ? DllCydaViaHR3_64.McammSetColorSaturation(cameraIndex, red, green, blue) : DllCydaViaHR3.McammSetColorSaturation(cameraIndex, red, green, blue);
        }

        protected internal override int CydaVia_EnableHardwareTrigger(int cameraIndex, bool enable)
        {
            return is64Bit ? DllCydaViaHR3_64.McammEnableHardwareTrigger(cameraIndex, enable) : DllCydaViaHR3.McammEnableHardwareTrigger(cameraIndex, enable);
        }

        protected internal override int CydaVia_SetHardwareTriggerPolarity(int cameraIndex, bool invert)
        {
            // Polarity is set separately from enabling the trigger.
            return is64Bit ? DllCydaViaHR3_64.McammSetHardwareTriggerPolarity(cameraIndex, invert) : DllCydaViaHR3.McammSetHardwareTriggerPolarity(cameraIndex, invert);
        }

        protected internal override int CydaVia_IsHardwareTriggerEnabled(int cameraIndex, ref bool enable)
        {
            return is64Bit ? DllCydaViaHR3_64.McammIsHardwareTriggerEnabled(cameraIndex, ref enable) : DllCydaViaHR3.McammIsHardwareTriggerEnabled(cameraIndex, ref enable);
        }

        protected internal override int CydaVia_SetShutterDelay(int cameraIndex, int openDelay, int closeDelay, int exposureTime)
        {
            // Only the open and close delays reach the native call.
            return is64Bit ? DllCydaViaHR3_64.McammSetShutterDelay(cameraIndex, openDelay, closeDelay) : DllCydaViaHR3.McammSetShutterDelay(cameraIndex, openDelay, closeDelay);
        }

        protected internal override int CydaVia_GetCurrentShutterDelay(int cameraIndex, ref int openDelay, ref int closeDelay)
        {
            return is64Bit ? DllCydaViaHR3_64.McammGetCurrentShutterDelay(cameraIndex, ref openDelay, ref closeDelay) : DllCydaViaHR3.McammGetCurrentShutterDelay(cameraIndex, ref openDelay, ref closeDelay);
        }

        protected internal override int CydaVia_ShutterControl(int cameraIndex, bool autouse, bool invert)
        {
            return is64Bit ? DllCydaViaHR3_64.McammShutterControl(cameraIndex, autouse, invert) : DllCydaViaHR3.McammShutterControl(cameraIndex, autouse, invert);
        }

        protected internal override int CydaVia_ShutterControlTTLOut2(int cameraIndex, bool autouse, bool invert, bool preSkip, bool readout, bool postSkip)
        {
            // TTL output 2 takes three extra timing flags (preSkip, readout, postSkip) beyond the
            // plain shutter control call.
            return is64Bit ? DllCydaViaHR3_64.McammShutterControlTTLOut2(cameraIndex, autouse, invert, preSkip, readout, postSkip)
                           : DllCydaViaHR3.McammShutterControlTTLOut2(cameraIndex, autouse, invert, preSkip, readout, postSkip);
        }

        protected internal override int CydaVia_CalculateBlackRefEx(int cameraIndex, DllCydaVia.ImageProcEx callback, IntPtr userParam)
        {
            // Reference calculation reports back through the callback; as with acquisition, the
            // caller must keep the delegate alive while native code may still call it.
            return is64Bit ? DllCydaViaHR3_64.McammCalculateBlackRefEx(cameraIndex, callback, userParam) : DllCydaViaHR3.McammCalculateBlackRefEx(cameraIndex, callback, userParam);
        }

        protected internal override int CydaVia_SaveBlackRef(int cameraIndex, byte[] reference, int byteSize)
        {
            // byteSize travels separately from the array, so it has to match the array length the
            // native side may write to.
            return is64Bit ? DllCydaViaHR3_64.McammSaveBlackRef(cameraIndex, reference, byteSize) : DllCydaViaHR3.McammSaveBlackRef(cameraIndex, reference, byteSize);
        }

        protected internal override int CydaVia_RestoreBlackRef(int cameraIndex, byte[] reference, int byteSize)
        {
            // Restores from a caller-provided byte array of byteSize bytes, for example one filled
            // earlier by SaveBlackRef.
            return is64Bit ? DllCydaViaHR3_64.McammRestoreBlackRef(cameraIndex, reference, byteSize) : DllCydaViaHR3.McammRestoreBlackRef(cameraIndex, reference, byteSize);
        }

        protected internal override int CydaVia_SetBlackRef(int cameraIndex, bool enable)
        {
            return is64Bit ? DllCydaViaHR3_64.McammSetBlackRef(cameraIndex, enable) : DllCydaViaHR3.McammSetBlackRef(cameraIndex, enable);
        }

        protected internal override int CydaVia_GetCurrentBlackRef(int cameraIndex, ref bool getBlackReference)
        {
            return is64Bit ? DllCydaViaHR3_64.McammGetCurrentBlackRef(cameraIndex, ref getBlackReference) : DllCydaViaHR3.McammGetCurrentBlackRef(cameraIndex, ref getBlackReference);
        }

        protected internal override int CydaVia_CalculateWhiteRefEx(int cameraIndex, DllCydaVia.ImageProcEx callback, IntPtr userParam)
        {
            return is64Bit ? DllCydaViaHR3_64.McammCalculateWhiteRefEx(cameraIndex, callback, userParam) : DllCydaViaHR3.McammCalculateWhiteRefEx(cameraIndex, callback, userParam);
        }

        protected internal override int CydaVia_SetWhiteRef(int cameraIndex, bool enable)
        {
            return is64Bit ? DllCydaViaHR3_64.McammSetWhiteRef(cameraIndex, enable) : DllCydaViaHR3.McammSetWhiteRef(cameraIndex, enable);
        }

        protected internal override int CydaVia_GetCurrentWhiteRef(int cameraIndex, ref bool getWhiteReference)
        {
            return is64Bit ? DllCydaViaHR3_64.McammGetCurrentWhiteRef(cameraIndex, ref getWhiteReference) : DllCydaViaHR3.McammGetCurrentWhiteRef(cameraIndex, ref getWhiteReference);
        }

        protected internal override int CydaVia_HasWhiteTable(int cameraIndex, ref bool hasWhiteReference)
        {
            // This wrapper calls the native HasWhiteRef function and returns the answer through
            // hasWhiteReference.
            return is64Bit ? DllCydaViaHR3_64.McammHasWhiteRef(cameraIndex, ref hasWhiteReference) : DllCydaViaHR3.McammHasWhiteRef(cameraIndex, ref hasWhiteReference);
        }

        protected internal override int CydaVia_SetWhiteTable(int cameraIndex, IntPtr table)
        {
            // The table goes to native code as a raw pointer; its size is not passed, so the
            // caller must supply memory of the size the native side expects.
            return is64Bit ? DllCydaViaHR3_64.McammSetWhiteTable(cameraIndex, table) : DllCydaViaHR3.McammSetWhiteTable(cameraIndex, table);
        }

        protected internal override int CydaVia_GetWhiteTable(int cameraIndex, IntPtr table)
        {
            return is64Bit ? DllCydaViaHR3_64.McammGetWhiteTable(cameraIndex, table) : DllCydaViaHR3.McammGetWhiteTable(cameraIndex, table);
        }

        protected internal override int CydaVia_ReadAnalogGain(int cameraIndex, ref int logGain)
        {
            // Reads the gain into logGain; Initialize above calls this once after base setup.
            return is64Bit ? DllCydaViaHR3_64.McammReadAnalogGain(cameraIndex, ref logGain) : DllCydaViaHR3.McammReadAnalogGain(cameraIndex, ref logGain);
        }

        protected internal override int CydaVia_WriteAnalogGain(int cameraIndex, int logGain)
        {
            return is64Bit ? DllCydaViaHR3_64.McammWriteAnalogGain(cameraIndex, logGain) : DllCydaViaHR3.McammWriteAnalogGain(cameraIndex, logGain);
        }

        protected internal override int CydaVia_Enable8bitCompression(int cameraIndex, bool enable)
        {
            // A bool switch passed straight to native code.
            return is64Bit ? DllCydaViaHR3_64.McammEnable8bitCompression(cameraIndex, enable) : DllCydaViaHR3.McammEnable8bitCompression(cameraIndex, enable);
        }

        protected internal override int CydaVia_SetBusresetCallback(int cameraIndex, DllCydaVia.BusresetProc callback, IntPtr userParam)
        {
            // The bus-reset callback and userParam are registered with native code; the delegate
            // must stay referenced for as long as the registration lasts.
            return is64Bit ? DllCydaViaHR3_64.McammSetBusresetCallback(cameraIndex, callback, userParam) : DllCydaViaHR3.McammSetBusresetCallback(cameraIndex, callback, userParam);
        }
#endregion DllCydaViaInterfaceFunctions
    }
}
