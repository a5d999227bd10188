/*
 * Adapts one model of microscope camera, in a mono and a colour variant, to the shared CydaVia
 * driver base. The first group of overrides supplies model data that the base class asks for:
 * resolution tables, binning, pixel pitch, trigger choices, frame-size limits and shutter-delay
 * bounds. Most of these overrides branch on CamInfo.ColorMode, so CamInfo must be filled before
 * they run. The second group forwards each base-class camera command unchanged to one of two
 * native binding classes, picked per call by the process bitness. Every forwarder returns the
 * native integer status code as-is, and callers interpret it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;

using Zenlelio.Micro.Devices;
using CyriTix.Codecs;

namespace Zenlelio.Micro.Cameras.CydaVia
{
    /// <summary>
    /// Every model-specific answer branches on CamInfo.ColorMode, so one driver type serves both
    /// the mono and the colour camera.
    /// </summary>
    class CydaViaMR3Driver : CydaViaDriver
    {
        /// <summary>
        /// Win32 LoadLibrary returns a module handle, or zero on failure, so the caller treats any
        /// non-zero result as a successful load.
        /// </summary>
        [DllImport("kernel32")]
        static extern IntPtr LoadLibrary(string lpFileName);

        /// <summary>
        /// Read once per instance, and then decides on every native call whether the 64-bit
        /// bindings (DllCydaViaMR3_64) or the 32-bit ones (DllCydaViaMR3) are used, so each
        /// forwarder below must keep both branches in step.
        /// </summary>
        bool is64Bit = Environment.Is64BitProcess;

        /// <summary>
        /// The id is zero-based: id 0 is shown as "CydaVia MR R3" and id 1 as "CydaVia MR R3 #2".
        /// The name is set before StartUp runs, so anything StartUp reports already sees the final
        /// name.
        /// </summary>
        public CydaViaMR3Driver(int id, CameraManager api) : base(id, api)
        {
            DisplayName = "CydaVia MR R3";
            if (id > 0)
            {
                DisplayName += string.Format(" #{0}", id + 1);
            }
            StartUp();
        }

        #region private members ---------------------------------------------------------

        /// <summary>
        /// Only the mono camera returns true, with 32 for the NIR value and 0 for the visible
        /// value; for colour it returns false and leaves both ref arguments unchanged.
        /// </summary>
        protected override bool GetNirModeParameter(ref int nir_mode_voltage, ref int vis_mode_voltage)
        {
            if (CamInfo.ColorMode == DllCydaVia.ColorMode.BW)
            {
                nir_mode_voltage = 32;
                vis_mode_voltage = 0;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Selects the model string by colour mode: "MRm3" for mono and "MRc3" for colour.
        /// </summary>
        protected override string GetModelSubString()
        {
            return (CamInfo.ColorMode == DllCydaVia.ColorMode.BW) ? "MRm3" : "MRc3";
        }

        /// <summary>
        /// Both variants report the same raw decoder, RawRgb48, whatever the colour mode.
        /// </summary>
        protected override ZisRawCompression GetRawImageDecoderId()
        {
            return ZisRawCompression.RawRgb48;
        }

        /// <summary>
        /// Both axes use the same pitch, so pixels are square and one value serves width and
        /// height.
        /// </summary>
        protected override Size GetCameraPixelDistances()
        {
            return new Size(6.45, 6.45);
        }
		 
		 /// <summary>
		 /// Only appends to the lists it is given, so callers pass in existing lists. Mono gets one
		 /// 1388x1040 entry offering 1 to 5. Colour gets a mono entry offering 1, 2 and 4, and two
		 /// colour entries: "High Speed" with 1, 3 and 5 at index 0, and "High Quality" with only 1
		 /// at index 1. All share the full 1388x1040 size.
		 /// </summary>
		 protected override void GetResolutions(ref List<ResolutionSetting> mono_resolutions, ref List<ResolutionSetting> color_resolutions)
        {
            if (CamInfo.ColorMode == DllCydaVia.ColorMode.BW)
            {
                mono_resolutions.Add(new ResolutionSetting(new int[] { 1, 2, 3, 4, 5 }, new int[] { 1, 2, 3, 4, 5 }, "1388x1040", 0, new Size(1388, 1040), false));
            }
            else
            {
                mono_resolutions.Add(new ResolutionSetting(new int[] { 1, 2, 4 }, new int[] { 1, 2, 4 }, "1388x1040", 0, new Size(1388, 1040), false));
                color_resolutions.Add(new ResolutionSetting(new int[] { 1, 3, 5 }, new int[] { 1, 3, 5 }, "1388x1040 High Speed", 0, new Size(1388, 1040), false));
                color_resolutions.Add(new ResolutionSetting(new int[] { 1 }, new int[] { 1 }, "1388x1040 High Quality", 1, new Size(1388, 1040), false));
            }
        }

        /// <summary>
        /// Mono defaults to 0 and colour to 1. For colour, 1 matches the index passed to the "High
        /// Quality" entry above, so changing the table order or those indices must be done together
        /// with this value.
        /// </summary>
        protected override int GetDefaultResolution()
        {
            return (CamInfo.ColorMode == DllCydaVia.ColorMode.BW) ? 0 : 1;
        }

        /// <summary>
        /// The base initialization runs first, so the shutter-delay bounds written afterwards
        /// overwrite any values the base put into the same collection.
        /// </summary>
        protected override void Initialize(CameraParameterCollection parameters)
        {
            // init base class first
            base.Initialize(parameters);

            int logGain = 0;
            var err = CydaVia_ReadAnalogGain(CameraId, ref logGain);

            // The open-delay range is symmetric around zero, so negative open delays are accepted.
            parameters.MinShutterOpenDelay = -819;
            parameters.MaxShutterOpenDelay = 819;
        }
		 
		 /// <summary>
		 /// The base returns a value for the resolution mode and binning factor. Mono squares it
		 /// and colour uses it as is: a value of 2 gives 4 for mono and 2 for colour.
		 /// </summary>
		 protected override double GetRelativeIntensity(int resolutionModeIndex, int binningFactor, CameraParameterCollection parameters)
        {
            double val = GetBinningValueByMode(resolutionModeIndex, binningFactor);
            return (CamInfo.ColorMode == DllCydaVia.ColorMode.BW) ? val * val : val;
        }

        /// <summary>
        /// Builds a fresh collection on each call. Each item stores the numeric value of the
        /// trigger enum, so that value is what a selected mode carries back, and its label is
        /// localized with the English text as fallback.
        /// </summary>
        protected override CameraItemCollection GetTriggerModes()
        {
            var list = new CameraItemCollection();

            list.Add(new CameraItem((int)DllCydaVia.HardwareTriggerMode.EdgeFalling, Localizer.Instance.GetString("CameraControl_EdgeFalling", "Edge Falling")));
            list.Add(new CameraItem((int)DllCydaVia.HardwareTriggerMode.EdgeRising, Localizer.Instance.GetString("CameraControl_EdgeRising", "Edge Rising")));
            return list;
        }

        /// <summary>
        /// For mono at binning 5 the width is capped before the base check runs: a requested width
        /// of 1388 becomes 1360, while 1000 stays 1000. Size is a struct passed by ref, so the
        /// capped width reaches both the base method and the caller.
        /// </summary>
        protected override void ValidateMaxFrameSize(int binning, ref Size size, bool isRGB)
        {
            if (CamInfo.ColorMode == DllCydaVia.ColorMode.BW && binning == 5)
            {
                size.Width = Math.Min(1360, size.Width);
            }
            base.ValidateMaxFrameSize(binning, ref size, isRGB);
        }
		 
		 /// <summary>
		 /// Always true, which marks this model as supporting the second TTL output, used through
		 /// CydaVia_ShutterControlTTLOut2 below.
		 /// </summary>
		 protected override bool HasTTLOut2()
        {
            return true;
        }

        #endregion

        #region protected internal methods ----------------------------------------------

        /// <summary>
        /// Loads the bitness-matching native library by hand before the first native count call. If
        /// the load returns zero, the method reports zero cameras and never calls into the library.
        /// On success the camera count comes straight from the native call.
        /// </summary>
        protected internal override int CydaVia_GetNumberofCameras()
        {
            var lib_loaded = LoadLibrary(is64Bit ? "mrfw64.dll" : "mrfw.dll");
            if (lib_loaded != IntPtr.Zero)
            {
                return is64Bit ? DllCydaViaMR3_64.McamGetNumberofCameras() : DllCydaViaMR3.McamGetNumberofCameras();
            }
            return 0;
        }

        /// <summary>
        /// This and every forwarder below only chooses the binding class by is64Bit and passes the
        /// arguments through unchanged. The native status code is returned without checks, so error
        /// handling stays with the caller.
        /// </summary>
        protected internal override int CydaVia_InitCamera(int CameraIndex)
        {
            return is64Bit ? DllCydaViaMR3_64.McammInit(CameraIndex) : DllCydaViaMR3.McammInit(CameraIndex);
        }

        /// <summary>
        /// The native call fills the caller's SMCAMINFO in place; the ref parameter shadows the
        /// inherited CamInfo member within this method.
        /// </summary>
        protected internal override int CydaVia_Info(int CameraIndex, ref DllCydaVia.SMCAMINFO CamInfo)
        {
            return is64Bit ? DllCydaViaMR3_64.McammInfo(CameraIndex, ref CamInfo) : DllCydaViaMR3.McammInfo(CameraIndex, ref CamInfo);
        }

        protected internal override int CydaVia_CloseCamera(int CameraIndex)
        {
            return is64Bit ? DllCydaViaMR3_64.McammClose(CameraIndex) : DllCydaViaMR3.McammClose(CameraIndex);
        }

        protected internal override int CydaVia_SetErrorMessages(bool enable)
        {
            return is64Bit ? DllCydaViaMR3_64.McamSetErrorMessages(enable) : DllCydaViaMR3.McamSetErrorMessages(enable);
        }

        /// <summary>
        /// Probes the link by reading the analog gain. The status code is mapped through its
        /// absolute value, so -5 and 5 become the same ErrorType, and anything other than NoError
        /// counts as disconnected. Any exception, including the overflow Math.Abs throws for
        /// int.MinValue, also yields false instead of propagating.
        /// </summary>
        protected override bool CheckConnectionCore()
        {
            try
            {
                var gain = 0;
                var err = CydaVia_ReadAnalogGain(CameraId, ref gain);
                var internalError = (DllCydaVia.ErrorType)Math.Abs(err);

                if (internalError != DllCydaVia.ErrorType.NOERR)
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Fills the minimum, maximum and step for exposure; the unit follows from the caller's
        /// values, as CydaVia_SetExposure takes microseconds.
        /// </summary>
        protected internal override int CydaVia_GetExposureRange(int CameraIndex, ref int pMin, ref int pMax, ref int pInc)
        {
            return is64Bit ? DllCydaViaMR3_64.McammGetExposureRange(CameraIndex, ref pMin, ref pMax, ref pInc) : DllCydaViaMR3.McammGetExposureRange(CameraIndex, ref pMin, ref pMax, ref pInc);
        }

        protected internal override int CydaVia_SetExposure(int CameraIndex, int Microseconds)
        {
            return is64Bit ? DllCydaViaMR3_64.McammSetExposure(CameraIndex, Microseconds) : DllCydaViaMR3.McammSetExposure(CameraIndex, Microseconds);
        }

        protected internal override int CydaVia_GetCurrentExposure(int CameraIndex, ref int Microseconds)
        {
            return is64Bit ? DllCydaViaMR3_64.McammGetCurrentExposure(CameraIndex, ref Microseconds) : DllCydaViaMR3.McammGetCurrentExposure(CameraIndex, ref Microseconds);
        }

        protected internal override int CydaVia_GetNumberOfResolutions(int CameraIndex)
        {
            return is64Bit ? DllCydaViaMR3_64.McammGetNumberOfResolutions(CameraIndex) : DllCydaViaMR3.McammGetNumberOfResolutions(CameraIndex);
        }

        /// <summary>
        /// Index picks one of the entries counted by CydaVia_GetNumberOfResolutions, and the native
        /// call writes that entry's width, height and mode into the ref arguments.
        /// </summary>
        protected internal override int CydaVia_GetResolutionValues(int CameraIndex, int Index, ref int Width, ref int Heigth, ref int Mode)
        {
            return is64Bit ? DllCydaViaMR3_64.McammGetResolutionValues(CameraIndex, Index, ref Width, ref Heigth, ref Mode) : DllCydaViaMR3.McammGetResolutionValues(CameraIndex, Index, ref Width, ref Heigth, ref Mode);
        }

        protected internal override int CydaVia_SetResolution(int CameraIndex, int Resolution)
        {
            return is64Bit ? DllCydaViaMR3_64.McammSetResolution(CameraIndex, Resolution) : DllCydaViaMR3.McammSetResolution(CameraIndex, Resolution);
        }

        protected internal override int CydaVia_GetCurrentResolution(int CameraIndex)
        {
            return is64Bit ? DllCydaViaMR3_64.McammGetCurrentResolution(CameraIndex) : DllCydaViaMR3.McammGetCurrentResolution(CameraIndex);
        }

        /// <summary>
        /// The answer arrives in HasBinning, while the return value is only the status code, so
        /// callers must check both.
        /// </summary>
        protected internal override int CydaVia_HasBinning(int CameraIndex, int WishedBinning, ref bool HasBinning)
        {
            return is64Bit ? DllCydaViaMR3_64.McammHasBinning(CameraIndex, WishedBinning, ref HasBinning) : DllCydaViaMR3.McammHasBinning(CameraIndex, WishedBinning, ref HasBinning);
        }

        protected internal override int CydaVia_SetBinning(int CameraIndex, int Binning)
        {
            return is64Bit ? DllCydaViaMR3_64.McammSetBinning(CameraIndex, Binning) : DllCydaViaMR3.McammSetBinning(CameraIndex, Binning);
        }

        protected internal override int CydaVia_GetCurrentBinning(int CameraIndex, ref int Binning)
        {
            return is64Bit ? DllCydaViaMR3_64.McammGetCurrentBinning(CameraIndex, ref Binning) : DllCydaViaMR3.McammGetCurrentBinning(CameraIndex, ref Binning);
        }

        protected internal override int CydaVia_HasBitsPerPixel(int CameraIndex, int WishedBpp, ref bool HasBits)
        {
            return is64Bit ? DllCydaViaMR3_64.McammHasBitsPerPixel(CameraIndex, WishedBpp, ref HasBits) : DllCydaViaMR3.McammHasBitsPerPixel(CameraIndex, WishedBpp, ref HasBits);
        }

        protected internal override int CydaVia_GetCurrentBitsPerPixel(int CameraIndex)
        {
            return is64Bit ? DllCydaViaMR3_64.McammGetCurrentBitsPerPixel(CameraIndex) : DllCydaViaMR3.McammGetCurrentBitsPerPixel(CameraIndex);
        }

        protected internal override int CydaVia_SetBitsPerPixel(int CameraIndex, int Bpp)
        {
            return is64Bit ? DllCydaViaMR3_64.McammSetBitsPerPixel(CameraIndex, Bpp) : DllCydaViaMR3.McammSetBitsPerPixel(CameraIndex, Bpp);
        }

        /// <summary>
        /// Reports the size of the image data under the current settings into width and height.
        /// </summary>
        protected internal override int CydaVia_GetCurrentDataSize(int CameraIndex, ref int width, ref int height)
        {
            return is64Bit ? DllCydaViaMR3_64.McammGetCurrentDataSize(CameraIndex, ref width, ref height) : DllCydaViaMR3.McammGetCurrentDataSize(CameraIndex, ref width, ref height);
        }

        /// <summary>
        /// Passes the caller's buffer pointer and its allocated size straight through; the wrapper
        /// neither allocates nor checks the size. The callback and userParam go to the native
        /// library unchanged, and this wrapper keeps no reference to the delegate.
        /// </summary>
        protected internal override int CydaVia_AcquisitionEx(int CameraIndex, IntPtr pImageData, int allocatedSize, DllCydaVia.ImageProcEx callback, IntPtr userParam)
        {
            return is64Bit
                 ? DllCydaViaMR3_64.McammAcquisitionEx(CameraIndex, pImageData, allocatedSize, callback, userParam)
                 : DllCydaViaMR3.McammAcquisitionEx(CameraIndex, pImageData, allocatedSize, callback, userParam);
        }

        /// <summary>
        /// Together with CydaVia_IsFastAcquisitionReady and CydaVia_AbortFastAcquisition this forms
        /// one sequence: start, poll with a buffer, then abort to end it.
        /// </summary>
        protected internal override int CydaVia_StartFastAcquisition(int CameraIndex)
        {
            return is64Bit ? DllCydaViaMR3_64.McammStartFastAcquisition(CameraIndex) : DllCydaViaMR3.McammStartFastAcquisition(CameraIndex);
        }

        protected internal override int CydaVia_AbortFastAcquisition(int CameraIndex)
        {
            return is64Bit ? DllCydaViaMR3_64.McammAbortFastAcquisition(CameraIndex) : DllCydaViaMR3.McammAbortFastAcquisition(CameraIndex);
        }

        /// <summary>
        /// Polls with the caller's buffer and size; bStartNext is handed on to the library with
        /// each poll.
        /// </summary>
        protected internal override int CydaVia_IsFastAcquisitionReady(int CameraIndex, IntPtr pImageData, int allocatedSize, bool bStartNext)
        {
            return is64Bit ? DllCydaViaMR3_64.McammIsFastAcquisitionReady(CameraIndex, pImageData, allocatedSize, bStartNext) : DllCydaViaMR3.McammIsFastAcquisitionReady(CameraIndex, pImageData, allocatedSize, bStartNext);
        }

        /// <summary>
        /// Fills context, contextByteSize and imageByteSize through ref arguments and registers the
        /// callback. The returned context is the handle that CydaVia_ExecuteIPFunction later
        /// expects, which is why that call takes no camera index.
        /// </summary>
        protected internal override int CydaVia_GetIPInfo(int cameraIndex, ref IntPtr context, ref Int32 contextByteSize, DllCydaVia.ContinuousCallbackProc callback, ref Int32 imageByteSize)
        {
            return is64Bit ? DllCydaViaMR3_64.McammGetIPInfo(cameraIndex, ref context, ref contextByteSize, callback, ref imageByteSize) : DllCydaViaMR3.McammGetIPInfo(cameraIndex, ref context, ref contextByteSize, callback, ref imageByteSize);
        }

        /// <summary>
        /// Needs a context obtained from CydaVia_GetIPInfo, since no camera index is passed here.
        /// </summary>
        protected internal override int CydaVia_ExecuteIPFunction(IntPtr context, IntPtr imageData, IntPtr imageDataToProcess)
        {
            return is64Bit ? DllCydaViaMR3_64.McammExecuteIPFunction(context, imageData, imageDataToProcess) : DllCydaViaMR3.McammExecuteIPFunction(context, imageData, imageDataToProcess);
        }

        /// <summary>
        /// The microseconds pointer and lengthOfSequence go to the library unchanged, so the caller
        /// must supply native memory that matches the given length.
        /// </summary>
        protected internal override int CydaVia_SetExposureSequence(int cameraIndex, int lengthOfSequence, IntPtr microseconds)
        {
            return is64Bit ? DllCydaViaMR3_64.McammSetExposureSequence(cameraIndex, lengthOfSequence, microseconds) : DllCydaViaMR3.McammSetExposureSequence(cameraIndex, lengthOfSequence, microseconds);
        }

        /// <summary>
        /// Takes a priority and userParam. It is paired with CydaVia_StopContinuousAcquisition for
        /// the same camera index.
        /// </summary>
        protected internal override int CydaVia_StartContinuousAcquisition(int cameraIndex, int priority, IntPtr userParam)
        {
            return is64Bit ? DllCydaViaMR3_64.McammStartContinuousAcquisition(cameraIndex, priority, userParam) : DllCydaViaMR3.McammStartContinuousAcquisition(cameraIndex, priority, userParam);
        }

        protected internal override int CydaVia_StopContinuousAcquisition(int cameraIndex)
        {
            return is64Bit ? DllCydaViaMR3_64.McammStopContinuousAcquisition(cameraIndex) : DllCydaViaMR3.McammStopContinuousAcquisition(cameraIndex);
        }

        /// <summary>
        /// Whether a frame is present is returned in bhasframe; the return value is only the status
        /// code.
        /// </summary>
        protected internal override int CydaVia_HasFrame(int CameraIndex, ref bool bhasframe)
        {
            return is64Bit ? DllCydaViaMR3_64.McammHasFrame(CameraIndex, ref bhasframe) : DllCydaViaMR3.McammHasFrame(CameraIndex, ref bhasframe);
        }

        /// <summary>
        /// Reads and writes the frame rectangle through the platform RECT type, passed by ref so
        /// the native side can fill it.
        /// </summary>
        protected internal override int CydaVia_GetCurrentFrameSize(int CameraIndex, ref Zenlelio.Micro.Win32.NativeMethods.RECT prcSize)
        {
            return is64Bit ? DllCydaViaMR3_64.McammGetCurrentFrameSize(CameraIndex, ref prcSize) : DllCydaViaMR3.McammGetCurrentFrameSize(CameraIndex, ref prcSize);
        }

        protected internal override int CydaVia_SetFrameSize(int CameraIndex, ref Zenlelio.Micro.Win32.NativeMethods.RECT prcSize)
        {
            return is64Bit ? DllCydaViaMR3_64.McammSetFrameSize(CameraIndex, ref prcSize) : DllCydaViaMR3.McammSetFrameSize(CameraIndex, ref prcSize);
        }

        /// <summary>
        /// Two white-balance setters forward to two separate native entry points,
        /// McammSetImageWhiteBalance and McammSetWhiteBalance, and each caller must pick the one it
        /// means.
        /// </summary>
        protected internal override int CydaVia_SetImageWhiteBalance(int cameraIndex, double red, double green, double blue)
        {
            return is64Bit ? DllCydaViaMR3_64.McammSetImageWhiteBalance(cameraIndex, red, green, blue) : DllCydaViaMR3.McammSetImageWhiteBalance(cameraIndex, red, green, blue);
        }

        protected internal override int CydaVia_SetWhiteBalance(int cameraIndex, double red, double green, double blue)
        {
            return is64Bit ? DllCydaViaMR3_64.McammSetWhiteBalance(cameraIndex, red, green, blue) : DllCydaViaMR3.McammSetWhiteBalance(cameraIndex, red, green, blue);
        }

        protected internal override int CydaVia_GetCurrentWhiteBalance(int cameraIndex, ref double red, ref double green, ref double blue)
        {
            return is64Bit ? DllCydaViaMR3_64.McammGetCurrentWhiteBalance(cameraIndex, ref red, ref green, ref blue) : DllCydaViaMR3.McammGetCurrentWhiteBalance(cameraIndex, ref red, ref green, ref blue);
        }

        /// <summary>
        /// The blooming voltage is read and written as an integer.
        /// </summary>
        protected internal override int CydaVia_SetBloomingVoltage(int cameraIndex, int volt)
        {
            return is64Bit ? DllCydaViaMR3_64.McammSetBloomingVoltage(cameraIndex, volt) : DllCydaViaMR3.McammSetBloomingVoltage(cameraIndex, volt);
        }

        protected internal override int CydaVia_GetBloomingVoltage(int cameraIndex, ref int volt)
        {
            return is64Bit ? DllCydaViaMR3_64.McammGetBloomingVoltage(cameraIndex, ref volt) : DllCydaViaMR3.McammGetBloomingVoltage(cameraIndex, ref volt);
        }

        protected internal override int CydaVia_EnableColorProcessing(int cameraIndex, bool enable)
        {
            return is64Bit ? DllCydaViaMR3_64.McammEnableColorProcessing(cameraIndex, enable) : DllCydaViaMR3.McammEnableColorProcessing(cameraIndex, enable);
        }

        protected internal override int CydaVia_IsColorProcessingEnabled(int cameraIndex, ref bool enable)
        {
            return is64Bit ? DllCydaViaMR3_64.McammIsColorProcessingEnabled(cameraIndex, ref enable) : DllCydaViaMR3.McammIsColorProcessingEnabled(cameraIndex, ref enable);
        }

        protected internal override int CydaVia_SetColorSaturation(int cameraIndex, double red, double green, double blue)
        {
            return is64Bit ? DllCydaViaMR3_64.McammSetColorSaturation(cameraIndex, red, green, blue) : DllCydaViaMR3.McammSetColorSaturation(cameraIndex, red, green, blue);
        }

        /// <summary>
        /// Enabling the trigger and setting its polarity are separate calls; polarity is a single
        /// invert flag.
        /// </summary>
        protected internal override int CydaVia_EnableHardwareTrigger(int cameraIndex, bool enable)
        {
            return is64Bit ? DllCydaViaMR3_64.McammEnableHardwareTrigger(cameraIndex, enable) : DllCydaViaMR3.McammEnableHardwareTrigger(cameraIndex, enable);
        }

        protected internal override int CydaVia_SetHardwareTriggerPolarity(int cameraIndex, bool invert)
        {
            return is64Bit ? DllCydaViaMR3_64.McammSetHardwareTriggerPolarity(cameraIndex, invert) : DllCydaViaMR3.McammSetHardwareTriggerPolarity(cameraIndex, invert);
        }

        protected internal override int CydaVia_IsHardwareTriggerEnabled(int cameraIndex, ref bool enable)
        {
            return is64Bit ? DllCydaViaMR3_64.McammIsHardwareTriggerEnabled(cameraIndex, ref enable) : DllCydaViaMR3.McammIsHardwareTriggerEnabled(cameraIndex, ref enable);
        }

        /// <summary>
        /// Only openDelay and closeDelay reach the native call, and the exposureTime argument is
        /// not passed on.
        /// </summary>
        protected internal override int CydaVia_SetShutterDelay(int cameraIndex, int openDelay, int closeDelay, int exposureTime)
        {
            return is64Bit ? DllCydaViaMR3_64.McammSetShutterDelay(cameraIndex, openDelay, closeDelay) : DllCydaViaMR3.McammSetShutterDelay(cameraIndex, openDelay, closeDelay);
        }

        protected internal override int CydaVia_GetCurrentShutterDelay(int cameraIndex, ref int openDelay, ref int closeDelay)
        {
            return is64Bit ? DllCydaViaMR3_64.McammGetCurrentShutterDelay(cameraIndex, ref openDelay, ref closeDelay) : DllCydaViaMR3.McammGetCurrentShutterDelay(cameraIndex, ref openDelay, ref closeDelay);
        }

        /// <summary>
        /// autouse and invert are forwarded as given for the main shutter output.
        /// </summary>
        protected internal override int CydaVia_ShutterControl(int cameraIndex, bool autouse, bool invert)
        {
            return is64Bit ? DllCydaViaMR3_64.McammShutterControl(cameraIndex, autouse, invert) : DllCydaViaMR3.McammShutterControl(cameraIndex, autouse, invert);
        }

        /// <summary>
        /// Drives the second TTL output that HasTTLOut2 reports. The three timing flags preSkip,
        /// readout and postSkip are passed through as given.
        /// </summary>
        protected internal override int CydaVia_ShutterControlTTLOut2(int cameraIndex, bool autouse, bool invert, bool preSkip, bool readout, bool postSkip)
        {
            return is64Bit ? DllCydaViaMR3_64.McammShutterControlTTLOut2(cameraIndex, autouse, invert, preSkip, readout, postSkip) : DllCydaViaMR3.McammShutterControlTTLOut2(cameraIndex, autouse, invert, preSkip, readout, postSkip);
        }

        /// <summary>
        /// The black reference is computed natively, with progress and results reported through the
        /// callback; userParam is passed back untouched.
        /// </summary>
        protected internal override int CydaVia_CalculateBlackRefEx(int cameraIndex, DllCydaVia.ImageProcEx callback, IntPtr userParam)
        {
            return is64Bit ? DllCydaViaMR3_64.McammCalculateBlackRefEx(cameraIndex, callback, userParam) : DllCydaViaMR3.McammCalculateBlackRefEx(cameraIndex, callback, userParam);
        }

        /// <summary>
        /// Save and restore both hand the managed byte array and an explicit byteSize to the
        /// library, so the caller keeps byteSize consistent with the array length.
        /// </summary>
        protected internal override int CydaVia_SaveBlackRef(int cameraIndex, byte[] reference, int byteSize)
        {
            return is64Bit ? DllCydaViaMR3_64.McammSaveBlackRef(cameraIndex, reference, byteSize) : DllCydaViaMR3.McammSaveBlackRef(cameraIndex, reference, byteSize);
        }

        protected internal override int CydaVia_RestoreBlackRef(int cameraIndex, byte[] reference, int byteSize)
        {
            return is64Bit ? DllCydaViaMR3_64.McammRestoreBlackRef(cameraIndex, reference, byteSize) : DllCydaViaMR3.McammRestoreBlackRef(cameraIndex, reference, byteSize);
        }

        /// <summary>
        /// Turns use of the stored black reference on or off; CydaVia_GetCurrentBlackRef reads that
        /// state back.
        /// </summary>
        protected internal override int CydaVia_SetBlackRef(int cameraIndex, bool enable)
        {
            return is64Bit ? DllCydaViaMR3_64.McammSetBlackRef(cameraIndex, enable) : DllCydaViaMR3.McammSetBlackRef(cameraIndex, enable);
        }

        protected internal override int CydaVia_GetCurrentBlackRef(int cameraIndex, ref bool getBlackReference)
        {
            return is64Bit ? DllCydaViaMR3_64.McammGetCurrentBlackRef(cameraIndex, ref getBlackReference) : DllCydaViaMR3.McammGetCurrentBlackRef(cameraIndex, ref getBlackReference);
        }

        /// <summary>
        /// Works like the black-reference calculation above, with the callback and userParam passed
        /// through.
        /// </summary>
        protected internal override int CydaVia_CalculateWhiteRefEx(int cameraIndex, DllCydaVia.ImageProcEx callback, IntPtr userParam)
        {
            return is64Bit ? DllCydaViaMR3_64.McammCalculateWhiteRefEx(cameraIndex, callback, userParam) : DllCydaViaMR3.McammCalculateWhiteRefEx(cameraIndex, callback, userParam);
        }

        protected internal override int CydaVia_SetWhiteRef(int cameraIndex, bool enable)
        {
            return is64Bit ? DllCydaViaMR3_64.McammSetWhiteRef(cameraIndex, enable) : DllCydaViaMR3.McammSetWhiteRef(cameraIndex, enable);
        }

        protected internal override int CydaVia_GetCurrentWhiteRef(int cameraIndex, ref bool getWhiteReference)
        {
            return is64Bit ? DllCydaViaMR3_64.McammGetCurrentWhiteRef(cameraIndex, ref getWhiteReference) : DllCydaViaMR3.McammGetCurrentWhiteRef(cameraIndex, ref getWhiteReference);
        }

        /// <summary>
        /// Answers through the native McammHasWhiteRef query, writing the result into
        /// hasWhiteReference.
        /// </summary>
        protected internal override int CydaVia_HasWhiteTable(int cameraIndex, ref bool hasWhiteReference)
        {
            return is64Bit ? DllCydaViaMR3_64.McammHasWhiteRef(cameraIndex, ref hasWhiteReference) : DllCydaViaMR3.McammHasWhiteRef(cameraIndex, ref hasWhiteReference);
        }

        /// <summary>
        /// Both white-table calls pass a raw pointer, so the caller provides native memory of the
        /// size the library expects.
        /// </summary>
        protected internal override int CydaVia_SetWhiteTable(int cameraIndex, IntPtr table)
        {
            return is64Bit ? DllCydaViaMR3_64.McammSetWhiteTable(cameraIndex, table) : DllCydaViaMR3.McammSetWhiteTable(cameraIndex, table);
        }

        protected internal override int CydaVia_GetWhiteTable(int cameraIndex, IntPtr table)
        {
            return is64Bit ? DllCydaViaMR3_64.McammGetWhiteTable(cameraIndex, table) : DllCydaViaMR3.McammGetWhiteTable(cameraIndex, table);
        }

        /// <summary>
        /// Besides reading the gain, this call is the connection probe used by CheckConnectionCore,
        /// so a change here also changes how a lost camera is detected.
        /// </summary>
        protected internal override int CydaVia_ReadAnalogGain(int cameraIndex, ref int logGain)
        {
            return is64Bit ? DllCydaViaMR3_64.McammReadAnalogGain(cameraIndex, ref logGain) : DllCydaViaMR3.McammReadAnalogGain(cameraIndex, ref logGain);
        }

        protected internal override int CydaVia_WriteAnalogGain(int cameraIndex, int logGain)
        {
            return is64Bit ? DllCydaViaMR3_64.McammWriteAnalogGain(cameraIndex, logGain) : DllCydaViaMR3.McammWriteAnalogGain(cameraIndex, logGain);
        }

        /// <summary>
        /// The enable flag goes to the library unchanged.
        /// </summary>
        protected internal override int CydaVia_Enable8bitCompression(int cameraIndex, bool enable)
        {
            return is64Bit ? DllCydaViaMR3_64.McammEnable8bitCompression(cameraIndex, enable) : DllCydaViaMR3.McammEnable8bitCompression(cameraIndex, enable);
        }

        /// <summary>
        /// Registers a bus-reset callback with the library. The delegate is passed as is and this
        /// class keeps no reference to it, so if the library holds on to it the caller must keep
        /// the delegate alive.
        /// </summary>
        protected internal override int CydaVia_SetBusresetCallback(int cameraIndex, DllCydaVia.BusresetProc callback, IntPtr userParam)
        {
            return is64Bit ? DllCydaViaMR3_64.McammSetBusresetCallback(cameraIndex, callback, userParam) : DllCydaViaMR3.McammSetBusresetCallback(cameraIndex, callback, userParam);
        }

        #endregion
    }
}
