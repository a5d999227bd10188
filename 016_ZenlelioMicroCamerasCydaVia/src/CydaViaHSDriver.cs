/*
 * Adapts the base driver to one camera model. It supplies fixed sensor facts: pixel distance, a
 * 660x492 maximum frame, a raw decoder id and TTL-out-2 support. It also supplies the resolution
 * and binning tables, the live-speed presets and per-binning width limits for mono sensors. Mono
 * and color variants are told apart throughout by CamInfo.ColorMode, so these overrides rely on
 * CamInfo describing the connected camera. Every CydaVia_* override forwards to one of two native
 * import classes, chosen by the is64Bit flag, and returns the native status code unchanged. The
 * constructor sets DisplayName before it calls StartUp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Zenlelio.Micro.Win32;
using CyriTix.Codecs;
using System.Windows;

namespace Zenlelio.Micro.Cameras.CydaVia
{
    /// <summary>
    /// CydaViaHSManager.CreateCameraCore creates one instance per camera index, passing the index
    /// and itself.
    /// </summary>
    internal class CydaViaHSDriver : CydaViaDriver
    {
        /// <summary>
        /// Used only to load the native library for the current bitness before the camera count is
        /// requested; a zero return means the load failed.
        /// </summary>
        [DllImport("kernel32")]
        private static extern IntPtr LoadLibrary(string lpFileName);

        /// <summary>
        /// Taken from the process once per instance and never changed, so every wrapper always
        /// calls the same import class. It mirrors the DLL name chosen in
        /// CydaVia_GetNumberofCameras.
        /// </summary>
        private Boolean is64Bit = Environment.Is64BitProcess;

        /// <summary>
        /// id is the zero-based index from the manager's CameraIds; it goes to the base together
        /// with the manager.
        /// </summary>
        public CydaViaHSDriver(int id, CameraManager api)
            : base(id, api)
        {
            this.DisplayName = "CydaVia HS";
            // Only the first camera keeps the bare name; later ones get a one-based suffix, so id
            // 1 gets " #2" and id 2 gets " #3".
            if (id > 0)
            {
                this.DisplayName += string.Format(" #{0}", id + 1);
            }            
            // Runs last, once DisplayName has its final value.
            StartUp();
        }

        /// <summary>
        /// A fixed value, equal in both axes and the same for mono and color cameras.
        /// </summary>
        protected override Size GetCameraPixelDistances()
        {
            return new Size(9.9, 9.9);
        }

        /// <summary>
        /// Returns "HSm" only for CM_MONO; every other color mode yields "HSc".
        /// </summary>
        protected override string GetModelSubString()
        {
            if (CamInfo.ColorMode == DllCydaVia.ColorModeType.CM_MONO)
                return "HSm";
            else
                return "HSc";
        }

        /// <summary>
        /// A fixed decoder id, the same for mono and color cameras.
        /// </summary>
        protected override ZisRawCompression GetRawImageDecoderId()
        {
            return ZisRawCompression.CydaViaHSRawImageGraph;
        }

        /// <summary>
        /// The 660 width matches what ValidateMaxFrameSize leaves untouched at binnings 1 and 2.
        /// </summary>
        protected override Size GetMaximumFrameSize()
        {
            return new Size(660, 492);
        }

        /// <summary>
        /// Appends to the lists passed in rather than replacing them. A mono camera gets one entry
        /// with factors 1 to 5. A color camera gets a mono entry limited to 1, 2 and 4, plus two
        /// color entries: "High Speed" with index 0 and factor 1 only, and "High Quality" with
        /// index 1 and factors 1, 3 and 5. Each entry passes the same factor list twice.
        /// </summary>
        protected override void GetResolutions(ref List<ResolutionSetting> mono_resolutions, ref List<ResolutionSetting> color_resolutions)
        {
            // Passed to every entry, so no setting here enables software scaling.
            const bool EnableSwScaling = false;

            // For a mono camera the color list is left exactly as received.
            if (CamInfo.ColorMode == DllCydaVia.ColorModeType.CM_MONO)
                mono_resolutions.AddRange(new[]
                    {
                        new ResolutionSetting(new[]{1,2,3,4,5}, new[]{1,2,3,4,5}, "660x492",            0, new Size(660, 492), EnableSwScaling)
                    });
            else
            {
                mono_resolutions.AddRange(new[]
                    {
                        new ResolutionSetting(new []{1, 2, 4}, new[]{1, 2, 4}, "660x492",               0, new Size(660, 492), EnableSwScaling)
                    });

                color_resolutions.AddRange(new[]
                    {
                        new ResolutionSetting(new[]{1}, new[]{1}, "660x492 High Speed",                0, new Size(660, 492), EnableSwScaling),
                        new ResolutionSetting(new[]{1,3,5}, new[]{1,3,5}, "660x492 High Quality",      1, new Size(660, 492), EnableSwScaling)
                    });
            }

        }

        /// <summary>
        /// Each array has three elements. Read position by position, the color arrays give the
        /// pairs (0,1), (1,3) and (1,5). Each pair matches an entry from GetResolutions: index 0
        /// "High Speed" allows factor 1, and index 1 "High Quality" allows 3 and 5. The mono pairs
        /// use index 0 with 1, 2 and 4.
        /// </summary>
        protected override void GetLiveSpeedSettings(ref int[] mono_resolutions, ref int[] mono_binnings, ref int[] color_resolutions, ref int[] color_binnings)
        {
            // A mono camera leaves the color arrays as they were passed in.
            if (CamInfo.ColorMode == DllCydaVia.ColorModeType.CM_MONO)
            {
                mono_resolutions = new[] { 0, 0, 0 };
                mono_binnings = new[] { 1, 2, 4 };
            }
            else
            {
                mono_resolutions = new[] { 0, 0, 0 };
                mono_binnings = new[] { 1, 2, 4 };

                color_resolutions = new[] { 0, 1, 1 };
                color_binnings = new[] { 1, 3, 5 };
            }
        }

        /// <summary>
        /// base.Initialize runs first, so the shutter delay limits set below override any values it
        /// assigns.
        /// </summary>
        protected override void Initialize(CameraParameterCollection parameters)
        {
            base.Initialize(parameters);

            int dummy_gain = 0;
            CydaVia_ReadAnalogGain(this.CameraId, ref dummy_gain);

            // The open delay may range from -1024 to +1024, so negative delays are allowed.
            parameters.MinShutterOpenDelay = -1024;
            parameters.MaxShutterOpenDelay = +1024;
        }

        /// <summary>
        /// Takes the binning value for the mode and factor from GetBinningValueByMode and squares
        /// it for mono cameras only. For example, a value of 3 gives 9 on a mono camera and stays 3
        /// on a color one.
        /// </summary>
        protected override double GetRelativeIntensity(int resolutionModeIndex, int binningFactor, CameraParameterCollection parameters)
        {
            double result = GetBinningValueByMode(resolutionModeIndex, binningFactor);
            if (CamInfo.ColorMode == DllCydaVia.ColorModeType.CM_MONO)
                result *= result;

            return result;
        }

        protected override void ValidateMaxFrameSize(int binning, ref Size size, bool isRGB)
        {
            // fix for bug ID 55142, 21/05/2014:
            // for the mono cameras, the maximum width depends on the value of the current binning.
            // by default, an acquired frame with a width exceeding the specified maximum one will
            // be made fit into the size specified by the Acquisition.MaxFrameSize. this has the
            // effect that cropped cameras will perform in general even worse than the specified
            // maximum value allows for. this method verifies if that maximum width will expose
            // any garbage data to the acquired frame, and limits it by the calculated maximum,
            // thus avoiding garbage data exposed within the acquired frame.

            if (CamInfo.ColorMode == DllCydaVia.ColorModeType.CM_MONO)
            {
                // Narrows only the width, only for mono cameras, and only for binning 3, 4 or 5,
                // to at most 648, 640 and 620. For example, a width of 660 at binning 4 becomes
                // 640, while 600 stays 600. Height, color cameras and any other binning value pass
                // through unchanged.
                switch (binning)
                {
                    case 1:
                        // defaults to 660
                        break;
                    case 2:
                        // defaults to 660
                        break;
                    case 3:
                        size.Width = Math.Min(648, size.Width);
                        break;
                    case 4:
                        size.Width = Math.Min(640, size.Width);
                        break;
                    case 5:
                        size.Width = Math.Min(620, size.Width);
                        break;
                }
            }

            // Always reached, so the base check sees the width after it has been narrowed.
            base.ValidateMaxFrameSize(binning, ref size, isRGB);
        }

        /// <summary>
        /// Always true for this model, whatever its color mode.
        /// </summary>
        protected override bool HasTTLOut2()
        {
            return true;
        }

        #region CydaVia API implementations

        /// <summary>
        /// Loads the DLL for the current bitness before asking for the count. It returns 0 when
        /// LoadLibrary returns 0; otherwise it returns whatever the native count call returns.
        /// </summary>
        protected internal override int CydaVia_GetNumberofCameras()
        {
            IntPtr hModule = LoadLibrary(this.is64Bit ? "mcamhs64.dll" : "mcamhs.dll");
            if (hModule != IntPtr.Zero)
            {
                return this.is64Bit ? DllCydaViaHS_64.McamGetNumberofCameras() : DllCydaViaHS.McamGetNumberofCameras();
            }

            return 0;
        }

        /// <summary>
        /// This and the remaining overrides share one pattern. Arguments, including ref parameters
        /// and pointers, go unchanged to the 64-bit or 32-bit import, and its int status code is
        /// returned without being checked or translated here.
        /// </summary>
        protected internal override int CydaVia_InitCamera(int CameraIndex)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammInit(CameraIndex) : DllCydaViaHS.McammInit(CameraIndex);
        }


        /// <summary>
        /// The CamInfo parameter shadows the CamInfo member used by the overrides above; the native
        /// call fills the caller's struct through ref.
        /// </summary>
        protected internal override int CydaVia_Info(int CameraIndex, ref DllCydaVia.SMCAMINFO CamInfo)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammInfo(CameraIndex, ref CamInfo) : DllCydaViaHS.McammInfo(CameraIndex, ref CamInfo);
        }

        protected internal override int CydaVia_CloseCamera(int CameraIndex)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammClose(CameraIndex) : DllCydaViaHS.McammClose(CameraIndex);
        }

        protected internal override int CydaVia_SetErrorMessages(bool enable)
        {
            return this.is64Bit ? DllCydaViaHS_64.McamSetErrorMessages(enable) : DllCydaViaHS.McamSetErrorMessages(enable);
        }

        protected internal override int CydaVia_GetExposureRange(int CameraIndex, ref int pMin, ref int pMax, ref int pInc)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammGetExposureRange(CameraIndex, ref pMin, ref pMax, ref pInc) : DllCydaViaHS.McammGetExposureRange(CameraIndex, ref pMin, ref pMax, ref pInc);
        }

        protected internal override int CydaVia_SetExposure(int CameraIndex, int Microseconds)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammSetExposure(CameraIndex, Microseconds) : DllCydaViaHS.McammSetExposure(CameraIndex, Microseconds);
        }

        protected internal override int CydaVia_GetCurrentExposure(int CameraIndex, ref int Microseconds)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammGetCurrentExposure(CameraIndex, ref Microseconds) : DllCydaViaHS.McammGetCurrentExposure(CameraIndex, ref Microseconds);
        }

        protected internal override int CydaVia_GetNumberOfResolutions(int CameraIndex)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammGetNumberOfResolutions(CameraIndex) : DllCydaViaHS.McammGetNumberOfResolutions(CameraIndex);
        }

        protected internal override int CydaVia_GetResolutionValues(int CameraIndex, int Index, ref int Width, ref int Heigth, ref int Mode)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammGetResolutionValues(CameraIndex, Index, ref Width, ref Heigth, ref Mode) : DllCydaViaHS.McammGetResolutionValues(CameraIndex, Index, ref Width, ref Heigth, ref Mode);
        }

        protected internal override int CydaVia_SetResolution(int CameraIndex, int Resolution)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammSetResolution(CameraIndex, Resolution) : DllCydaViaHS.McammSetResolution(CameraIndex, Resolution);
        }

        protected internal override int CydaVia_GetCurrentResolution(int CameraIndex)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammGetCurrentResolution(CameraIndex) : DllCydaViaHS.McammGetCurrentResolution(CameraIndex);
        }

        protected internal override int CydaVia_HasBinning(int CameraIndex, int WishedBinning, ref bool HasBinning)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammHasBinning(CameraIndex, WishedBinning, ref HasBinning) : DllCydaViaHS.McammHasBinning(CameraIndex, WishedBinning, ref HasBinning);
        }

        protected internal override int CydaVia_SetBinning(int CameraIndex, int Binning)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammSetBinning(CameraIndex, Binning) : DllCydaViaHS.McammSetBinning(CameraIndex, Binning);
        }

        protected internal override int CydaVia_GetCurrentBinning(int CameraIndex, ref int Binning)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammGetCurrentBinning(CameraIndex, ref Binning) : DllCydaViaHS.McammGetCurrentBinning(CameraIndex, ref Binning);
        }

        protected internal override int CydaVia_HasBitsPerPixel(int CameraIndex, int WishedBpp, ref bool HasBits)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammHasBitsPerPixel(CameraIndex, WishedBpp, ref HasBits) : DllCydaViaHS.McammHasBitsPerPixel(CameraIndex, WishedBpp, ref HasBits);
        }

        protected internal override int CydaVia_GetCurrentBitsPerPixel(int CameraIndex)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammGetCurrentBitsPerPixel(CameraIndex) : DllCydaViaHS.McammGetCurrentBitsPerPixel(CameraIndex);
        }

        protected internal override int CydaVia_SetBitsPerPixel(int CameraIndex, int Bpp)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammSetBitsPerPixel(CameraIndex, Bpp) : DllCydaViaHS.McammSetBitsPerPixel(CameraIndex, Bpp);
        }

        protected internal override int CydaVia_GetCurrentDataSize(int CameraIndex, ref int width, ref int height)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammGetCurrentDataSize(CameraIndex, ref width, ref height) : DllCydaViaHS.McammGetCurrentDataSize(CameraIndex, ref width, ref height);
        }

        /// <summary>
        /// The buffer pointer and its size pass through as given. The wrapper keeps no reference to
        /// the callback delegate, so keeping it reachable while native code may still invoke it
        /// rests with the caller.
        /// </summary>
        protected internal override int CydaVia_AcquisitionEx(int CameraIndex, IntPtr pImageData, int allocatedSize, DllCydaVia.ImageProcEx callback, IntPtr userParam)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammAcquisitionEx(CameraIndex, pImageData, allocatedSize, callback, userParam) : DllCydaViaHS.McammAcquisitionEx(CameraIndex, pImageData, allocatedSize, callback, userParam);
        }

        protected internal override int CydaVia_StartFastAcquisition(int CameraIndex)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammStartFastAcquisition(CameraIndex) : DllCydaViaHS.McammStartFastAcquisition(CameraIndex);

        }

        protected internal override int CydaVia_AbortFastAcquisition(int CameraIndex)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammAbortFastAcquisition(CameraIndex) : DllCydaViaHS.McammAbortFastAcquisition(CameraIndex);
        }

        /// <summary>
        /// pImageData, allocatedSize and bStartNext pass through as given, with the same buffer
        /// handling as CydaVia_AcquisitionEx.
        /// </summary>
        protected internal override int CydaVia_IsFastAcquisitionReady(int CameraIndex, IntPtr pImageData, int allocatedSize, bool bStartNext)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammIsFastAcquisitionReady(CameraIndex, pImageData, allocatedSize, bStartNext) : DllCydaViaHS.McammIsFastAcquisitionReady(CameraIndex, pImageData, allocatedSize, bStartNext);
        }

        /// <summary>
        /// context, contextByteSize and imageByteSize come back through ref. As elsewhere, callback
        /// is passed on and not kept alive by this wrapper.
        /// </summary>
        protected internal override int CydaVia_GetIPInfo(int cameraIndex, ref IntPtr context, ref int contextByteSize, DllCydaVia.ContinuousCallbackProc callback, ref int imageByteSize)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammGetIPInfo(cameraIndex, ref context, ref contextByteSize, callback, ref imageByteSize) : DllCydaViaHS.McammGetIPInfo(cameraIndex, ref context, ref contextByteSize, callback, ref imageByteSize);
        }

        /// <summary>
        /// Takes no camera index: the camera is reached only through context, such as the one
        /// CydaVia_GetIPInfo returns.
        /// </summary>
        protected internal override int CydaVia_ExecuteIPFunction(IntPtr context, IntPtr imageData, IntPtr imageDataToProcess)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammExecuteIPFunction(context, imageData, imageDataToProcess) : DllCydaViaHS.McammExecuteIPFunction(context, imageData, imageDataToProcess);
        }

        /// <summary>
        /// microseconds is a raw pointer passed through unchanged; the caller owns the memory it
        /// points to.
        /// </summary>
        protected internal override int CydaVia_SetExposureSequence(int cameraIndex, int lengthOfSequence, IntPtr microseconds)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammSetExposureSequence(cameraIndex, lengthOfSequence, microseconds) : DllCydaViaHS.McammSetExposureSequence(cameraIndex, lengthOfSequence, microseconds);
        }

        /// <summary>
        /// userParam is passed through as an opaque pointer and never read here.
        /// </summary>
        protected internal override int CydaVia_StartContinuousAcquisition(int cameraIndex, int priority, IntPtr userParam)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammStartContinuousAcquisition(cameraIndex, priority, userParam) : DllCydaViaHS.McammStartContinuousAcquisition(cameraIndex, priority, userParam);
        }

        protected internal override int CydaVia_StopContinuousAcquisition(int cameraIndex)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammStopContinuousAcquisition(cameraIndex) : DllCydaViaHS.McammStopContinuousAcquisition(cameraIndex);
        }
        
        protected internal override int CydaVia_HasFrame(int CameraIndex, ref bool bhasframe)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammHasFrame(CameraIndex, ref bhasframe) : DllCydaViaHS.McammHasFrame(CameraIndex, ref bhasframe);
        }

        protected internal override int CydaVia_GetCurrentFrameSize(int CameraIndex, ref NativeMethods.RECT prcSize)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammGetCurrentFrameSize(CameraIndex, ref prcSize) : DllCydaViaHS.McammGetCurrentFrameSize(CameraIndex, ref prcSize);
        }

        /// <summary>
        /// The RECT is passed by ref here as well, so the native side may write back into the
        /// caller's rectangle.
        /// </summary>
        protected internal override int CydaVia_SetFrameSize(int CameraIndex, ref NativeMethods.RECT prcSize)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammSetFrameSize(CameraIndex, ref prcSize) : DllCydaViaHS.McammSetFrameSize(CameraIndex, ref prcSize);
        }

        /// <summary>
        /// This is separate from CydaVia_SetWhiteBalance below; each calls its own native function
        /// with the same three factors.
        /// </summary>
        protected internal override int CydaVia_SetImageWhiteBalance(int cameraIndex, double red, double green, double blue)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammSetImageWhiteBalance(cameraIndex, red, green, blue) : DllCydaViaHS.McammSetImageWhiteBalance(cameraIndex, red, green, blue);
        }

        protected internal override int CydaVia_SetWhiteBalance(int cameraIndex, double red, double green, double blue)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammSetWhiteBalance(cameraIndex, red, green, blue) : DllCydaViaHS.McammSetWhiteBalance(cameraIndex, red, green, blue);
        }

        protected internal override int CydaVia_GetCurrentWhiteBalance(int cameraIndex, ref double red, ref double green, ref double blue)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammGetCurrentWhiteBalance(cameraIndex, ref red, ref green, ref blue) : DllCydaViaHS.McammGetCurrentWhiteBalance(cameraIndex, ref red, ref green, ref blue);
        }

        protected internal override int CydaVia_SetBloomingVoltage(int cameraIndex, int volt)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammSetBloomingVoltage(cameraIndex, volt) : DllCydaViaHS.McammSetBloomingVoltage(cameraIndex, volt);
        }

        protected internal override int CydaVia_GetBloomingVoltage(int cameraIndex, ref int volt)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammGetBloomingVoltage(cameraIndex, ref volt) : DllCydaViaHS.McammGetBloomingVoltage(cameraIndex, ref volt);
        }

        protected internal override int CydaVia_EnableColorProcessing(int cameraIndex, bool enable)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammEnableColorProcessing(cameraIndex, enable) : DllCydaViaHS.McammEnableColorProcessing(cameraIndex, enable);
        }

        protected internal override int CydaVia_IsColorProcessingEnabled(int cameraIndex, ref bool enable)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammIsColorProcessingEnabled(cameraIndex, ref enable) : DllCydaViaHS.McammIsColorProcessingEnabled(cameraIndex, ref enable);
        }

        protected internal override int CydaVia_SetColorSaturation(int cameraIndex, double red, double green, double blue)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammSetColorSaturation(cameraIndex, red, green, blue) : DllCydaViaHS.McammSetColorSaturation(cameraIndex, red, green, blue);
        }

        protected internal override int CydaVia_EnableHardwareTrigger(int cameraIndex, bool enable)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammEnableHardwareTrigger(cameraIndex, enable) : DllCydaViaHS.McammEnableHardwareTrigger(cameraIndex, enable);
        }

        protected internal override int CydaVia_SetHardwareTriggerPolarity(int cameraIndex, bool invert)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammSetHardwareTriggerPolarity(cameraIndex, invert) : DllCydaViaHS.McammSetHardwareTriggerPolarity(cameraIndex, invert);
        }

        protected internal override int CydaVia_IsHardwareTriggerEnabled(int cameraIndex, ref bool enable)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammIsHardwareTriggerEnabled(cameraIndex, ref enable) : DllCydaViaHS.McammIsHardwareTriggerEnabled(cameraIndex, ref enable);
        }

        protected internal override int CydaVia_SetShutterDelay(int cameraIndex, int openDelay, int closeDelay, int exposureTime)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammSetShutterDelay(cameraIndex, openDelay, closeDelay) : DllCydaViaHS.McammSetShutterDelay(cameraIndex, openDelay, closeDelay);
        }

        protected internal override int CydaVia_GetCurrentShutterDelay(int cameraIndex, ref int openDelay, ref int closeDelay)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammGetCurrentShutterDelay(cameraIndex, ref openDelay, ref closeDelay) : DllCydaViaHS.McammGetCurrentShutterDelay(cameraIndex, ref openDelay, ref closeDelay);
        }

        protected internal override int CydaVia_ShutterControl(int cameraIndex, bool autouse, bool invert)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammShutterControl(cameraIndex, autouse, invert) : DllCydaViaHS.McammShutterControl(cameraIndex, autouse, invert);
        }


        /// <summary>
        /// Pairs with HasTTLOut2, which reports true for this model; preSkip, readout and postSkip
        /// pass through unchanged.
        /// </summary>
        protected internal override int CydaVia_ShutterControlTTLOut2(int cameraIndex, bool autouse, bool invert, bool preSkip, bool readout, bool postSkip)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammShutterControlTTLOut2(cameraIndex, autouse, invert, preSkip, readout, postSkip) : DllCydaViaHS.McammShutterControlTTLOut2(cameraIndex, autouse, invert, preSkip, readout, postSkip);
        }


        /// <summary>
        /// callback and userParam follow the same lifetime rule as in CydaVia_AcquisitionEx.
        /// </summary>
        protected internal override int CydaVia_CalculateBlackRefEx(int cameraIndex, DllCydaVia.ImageProcEx callback, IntPtr userParam)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammCalculateBlackRefEx(cameraIndex, callback, userParam) : DllCydaViaHS.McammCalculateBlackRefEx(cameraIndex, callback, userParam);
        }

        /// <summary>
        /// reference is a managed byte array marshalled for the call; byteSize is passed separately
        /// and not checked against reference.Length here.
        /// </summary>
        protected internal override int CydaVia_SaveBlackRef(int cameraIndex, byte[] reference, int byteSize)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammSaveBlackRef(cameraIndex, reference, byteSize) : DllCydaViaHS.McammSaveBlackRef(cameraIndex, reference, byteSize);
        }

        protected internal override int CydaVia_RestoreBlackRef(int cameraIndex, byte[] reference, int byteSize)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammRestoreBlackRef(cameraIndex, reference, byteSize) : DllCydaViaHS.McammRestoreBlackRef(cameraIndex, reference, byteSize);
        }

        protected internal override int CydaVia_SetBlackRef(int cameraIndex, bool enable)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammSetBlackRef(cameraIndex, enable) : DllCydaViaHS.McammSetBlackRef(cameraIndex, enable);
        }

        protected internal override int CydaVia_GetCurrentBlackRef(int cameraIndex, ref bool getBlackReference)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammGetCurrentBlackRef(cameraIndex, ref getBlackReference) : DllCydaViaHS.McammGetCurrentBlackRef(cameraIndex, ref getBlackReference);
        }

        protected internal override int CydaVia_CalculateWhiteRefEx(int cameraIndex, DllCydaVia.ImageProcEx callback, IntPtr userParam)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammCalculateWhiteRefEx(cameraIndex, callback, userParam) : DllCydaViaHS.McammCalculateWhiteRefEx(cameraIndex, callback, userParam);
        }

        protected internal override int CydaVia_SetWhiteRef(int cameraIndex, bool enable)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammSetWhiteRef(cameraIndex, enable) : DllCydaViaHS.McammSetWhiteRef(cameraIndex, enable);
        }

        protected internal override int CydaVia_GetCurrentWhiteRef(int cameraIndex, ref bool getWhiteReference)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammGetCurrentWhiteRef(cameraIndex, ref getWhiteReference) : DllCydaViaHS.McammGetCurrentWhiteRef(cameraIndex, ref getWhiteReference);
        }

        /// <summary>
        /// Forwards to McammHasWhiteRef, with the result returned in hasWhiteReference.
        /// </summary>
        protected internal override int CydaVia_HasWhiteTable(int cameraIndex, ref bool hasWhiteReference)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammHasWhiteRef(cameraIndex, ref hasWhiteReference) : DllCydaViaHS.McammHasWhiteRef(cameraIndex, ref hasWhiteReference);
        }

        /// <summary>
        /// table is a raw pointer, for both the set and get calls; the caller provides and owns its
        /// memory.
        /// </summary>
        protected internal override int CydaVia_SetWhiteTable(int cameraIndex, IntPtr table)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammSetWhiteTable(cameraIndex, table) : DllCydaViaHS.McammSetWhiteTable(cameraIndex, table);
        }

        protected internal override int CydaVia_GetWhiteTable(int cameraIndex, IntPtr table)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammGetWhiteTable(cameraIndex, table) : DllCydaViaHS.McammGetWhiteTable(cameraIndex, table);
        }

        /// <summary>
        /// Initialize calls this once, right after base initialization.
        /// </summary>
        protected internal override int CydaVia_ReadAnalogGain(int cameraIndex, ref int logGain)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammReadAnalogGain(cameraIndex, ref logGain) : DllCydaViaHS.McammReadAnalogGain(cameraIndex, ref logGain);
        }

        protected internal override int CydaVia_WriteAnalogGain(int cameraIndex, int logGain)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammWriteAnalogGain(cameraIndex, logGain) : DllCydaViaHS.McammWriteAnalogGain(cameraIndex, logGain);
        }

        protected internal override int CydaVia_Enable8bitCompression(int cameraIndex, bool enable)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammEnable8bitCompression(cameraIndex, enable) : DllCydaViaHS.McammEnable8bitCompression(cameraIndex, enable);
        }


        /// <summary>
        /// Registers callback with the native library. The wrapper keeps no reference, so if the
        /// native side holds on to the delegate, the caller must keep it reachable for as long as
        /// it may be called.
        /// </summary>
        protected internal override int CydaVia_SetBusresetCallback(int cameraIndex, DllCydaVia.BusresetProc callback, IntPtr userParam)
        {
            return this.is64Bit ? DllCydaViaHS_64.McammSetBusresetCallback(cameraIndex, callback, userParam) : DllCydaViaHS.McammSetBusresetCallback(cameraIndex, callback, userParam);
        }

        #endregion
    }
}
