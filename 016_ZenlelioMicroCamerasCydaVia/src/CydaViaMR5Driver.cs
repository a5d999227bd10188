/*
 * Drives one camera model through a vendor library that comes in a 32-bit and a 64-bit build. The
 * build is picked once from the bitness of the process, and every native wrapper below branches on
 * that flag to call the matching DllCydaViaMR5 or DllCydaViaMR5_64 entry point. The constructor
 * registers a bus-reset callback, if the library loads, before handing control to the base
 * StartUp. The other overrides answer fixed model facts (resolutions, binnings, pixel size,
 * trigger modes, shutter-delay limits) that the base CydaViaDriver uses to build its settings. All
 * hardware I/O passes through the CydaVia_* methods, which return the native status code
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using Zenlelio.Micro.Cameras;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Win32;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro;
using Zenlelio.Micro.Cameras.Primitives;

namespace Zenlelio.Micro.Cameras.CydaVia
{
    internal class CydaViaMR5Driver : CydaViaDriver
    {
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(CydaViaMR5Driver));
        /// <summary>
        /// Set once in the constructor from Environment.Is64BitProcess and never changed. A process
        /// can only load a library of its own bitness, so every wrapper must route to the export
        /// class that matches this flag.
        /// </summary>
        bool is64Bit;
        /// <summary>
        /// Kept in a field rather than created inline because the native library holds only a
        /// function pointer. If the delegate were collected by the garbage collector while still
        /// registered, a later bus reset would call into freed memory.
        /// </summary>
        readonly DllCydaVia.BusresetProc busresetCallback;
        /// <summary>
        /// Returns a module handle, or zero when the library can't be found or loaded. Here it
        /// serves only as a presence check before any DllImport entry point is touched.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "LoadLibrary")]
        static extern IntPtr LoadLibrary(string lpFileName);

        /// <summary>
        /// The order of the steps matters here. The display name and the callback delegate are set
        /// up first, the callback is registered only when the library loads, and the base StartUp
        /// runs last so that it sees a fully prepared driver.
        /// </summary>
        public unsafe CydaViaMR5Driver(int id, CameraManager api) : base(id, api)
        {
            this.is64Bit = Environment.Is64BitProcess;
            this.DisplayName = "CydaVia MRc5";
            // Only later cameras get a suffix, and it is one-based. For example, id 0 gives
            // "CydaVia MRc5" and id 1 gives "CydaVia MRc5 #2".
            if (id > 0)
            {
                this.DisplayName += String.Format(" #{0}", id + 1);
            }
            busresetCallback = new DllCydaVia.BusresetProc(OnBusreset);
            // If neither build of the library can be loaded, registration is skipped. Calling the
            // DllImport export first would throw DllNotFoundException, so construction still
            // reaches StartUp without the callback.
            if (LoadLibrary((is64Bit ? "mrc564.dll" : "mrc5.dll")) != IntPtr.Zero)
            {
                if (is64Bit)
                {
                    DllCydaViaMR5_64.McamSetBusresetCallback(busresetCallback, System.IntPtr.Zero);
                }
                else
                {
                    DllCydaViaMR5.McamSetBusresetCallback(busresetCallback, System.IntPtr.Zero);
                }
            }
            // Runs whether or not the library loaded. CydaVia_GetNumberofCameras repeats the load
            // check and reports zero cameras in that case.
            this.StartUp();
        }

        /// <summary>
        /// This model has no NIR mode. It returns false and leaves both voltage arguments as the
        /// caller passed them.
        /// </summary>
        protected override bool GetNirModeParameter(ref int nir_mode_voltage, ref int vis_mode_voltage)
        {
            return false;
        }

        protected override string GetModelSubString()
        {
            return "MRc5";
        }

        /// <summary>
        /// Reporting false tells the base class that this model does not support continuous
        /// acquisition.
        /// </summary>
        protected override bool CanPerformContinuousAcquisition()
        {
            return false;
        }
        
        /// <summary>
        ///  Gets the pixel width and height in um.
        /// </summary>
        /// <returns>Current pixel width and height in um</returns>
        protected override Size GetCameraPixelDistances()
        {
            // The pixels are square at 3.4 µm. Across the 2584-pixel sensor width this gives 2584
            // × 3.4 = 8785.6 µm, or about 8.79 mm.
            return new Size(3.4, 3.4);
        }

        /// <summary>
        /// Appends to the caller's lists without clearing them, so calling it twice duplicates the
        /// entries. Every entry has the same 2584x1936 size and differs only in its mode index (0,
        /// 1 or 2) and its two binning arrays. Mono offers only mode 1.
        /// </summary>
        protected override void GetResolutions(ref List<CydaViaDriver.ResolutionSetting> mono_resolutions, ref List<CydaViaDriver.ResolutionSetting> color_resolutions)
        {
            // The second array is twice the first, element by element: 1, 2 and 4 become 2, 4 and
            // 8. This matches GetBinningValueByMode, which doubles the value for mode index 1.
            mono_resolutions.Add(new ResolutionSetting(new int[3] { 1, 2, 4 }, new int[3] { 2, 4, 8 }, "2584x1936 Progressive Scan", 1, new Size(2584, 1936), false));
            // Mode 0 allows only the single value 1 in both arrays.
            color_resolutions.Add(new ResolutionSetting(new int[1] { 1 }, new int[1] { 1 }, "2584x1936 Interpolated", 0, new Size(2584, 1936),false));
            // The colour version of mode 1 uses odd factors 1, 3 and 5, and the doubled array 2, 6
            // and 10 again follows the mode-1 rule.
            color_resolutions.Add(new ResolutionSetting(new int[3] { 1, 3, 5 }, new int[3] { 2, 6, 10 }, "2584x1936 Progressive Scan", 1, new Size(2584, 1936),false));
            // In mode 2 both arrays are identical, because GetBinningValueByMode passes values
            // through unchanged for any mode other than 1.
            color_resolutions.Add(new ResolutionSetting(new int[5] { 1, 2, 3, 4, 5 }, new int[5] { 1, 2, 3, 4, 5 }, "2584x1936 Interlaced", 2, new Size(2584, 1936),false));
        }

        /// <summary>
        /// get the complete live settings (resolutions, binnings) for camera
        /// </summary>
        /// <param name="mono_resolutions"></param>
        /// <param name="mono_binnings"></param>
        /// <param name="color_resolutions"></param>
        /// <param name="color_binnings"></param>
        protected override void GetLiveSpeedSettings(ref int[] mono_resolutions, ref int[] mono_binnings, ref int[] color_resolutions, ref int[] color_binnings)
        {
            //2584x1936 W
            mono_resolutions = new int[] { 1, 1, 1 };
            // Unlike GetResolutions, this method replaces the caller's arrays instead of appending
            // to them. Each binning pairs with the resolution entry at the same position, so all
            // three live settings use resolution index 1, at binnings 1, 2 and 4.
            mono_binnings = new int[] { 1, 2, 4 };
            //2584x1936 W
            color_resolutions = new int[] { 1, 1, 1 };
            // The colour live binnings 1, 3 and 5 are the same as the first binning array of the
            // colour mode-1 entry in GetResolutions.
            color_binnings = new int[] { 1, 3, 5 };
        }

        /// <summary>
        /// Maps a binning mode to the value stored in the second arrays of GetResolutions. For
        /// example, modeIndex 1 with binningMode 3 returns 6, while modeIndex 2 with binningMode 3
        /// returns 3.
        /// </summary>
        protected override int GetBinningValueByMode(int modeIndex, int binningMode)
        {
            if (modeIndex == 1)
            {
                return (2 * binningMode);
            }
            return binningMode;
        }

        /// <summary>
        /// Brightness relative to unbinned mode-0 output. Mode 2 counts half of the binning factor
        /// and every other mode counts the factor in full. For example, mode 2 at factor 4 gives
        /// 2.0, and mode 1 at factor 4 gives 4.0.
        /// </summary>
        protected override double GetRelativeIntensity(int resolutionModeIndex, int binningFactor, CameraParameterCollection parameters)
        {
            if (resolutionModeIndex == 2)
            {
                return (0.5 * binningFactor);
            }
            return binningFactor;
        }

        /// <summary>
        /// Builds a new collection on every call. Item id 0 is falling edge and id 1 is rising
        /// edge, and each label is localized with an English fallback if the key is missing.
        /// </summary>
        protected override CameraItemCollection GetTriggerModes()
        {
            CameraItemCollection ret = new CameraItemCollection();
            ret.Add(new CameraItem(0, Localizer.Instance.GetString("CameraControl_EdgeFalling", "Edge Falling")));
            ret.Add(new CameraItem(1, Localizer.Instance.GetString("CameraControl_EdgeRising", "Edge Rising")));
            return ret;
        }
        /// <summary>
        /// The base class initializes first, and this override then replaces its limits. Swapping
        /// the order would let the base values overwrite the -1024..1024 open-delay range.
        /// </summary>
        protected override void Initialize(CameraParameterCollection parameters)
        {
            base.Initialize(parameters);
            parameters.MinShutterOpenDelay = -1024;
            parameters.MaxShutterOpenDelay = 1024;
        }

        protected override bool HasAnalogGain()
            // no need override it, but for the completeness
        {
            return false;
        }

        /// <summary>
        /// Reloads the library before counting. A missing DLL then yields 0 cameras instead of
        /// throwing DllNotFoundException from the P/Invoke call.
        /// </summary>
        protected internal override int CydaVia_GetNumberofCameras()
        {
            if (LoadLibrary((is64Bit ? "mrc564.dll" : "mrc5.dll")) != IntPtr.Zero)
            {
                if (!this.is64Bit)
                {
                    return DllCydaViaMR5.McamGetNumberofCameras();
                }
                else
                {
                    return DllCydaViaMR5_64.McamGetNumberofCameras();
                }
            }
            return 0;
        }

        /// <summary>
        /// McamInit takes no camera index. CameraIndex is present only to match the base signature
        /// and does not reach the library.
        /// </summary>
        protected internal override int CydaVia_InitCamera(int CameraIndex)
        {
            if (!this.is64Bit) return DllCydaViaMR5.McamInit();
            else return DllCydaViaMR5_64.McamInit();
        }

        /// <summary>
        /// The native call fills CamInfo in place. The return value is only a status code, separate
        /// from the data.
        /// </summary>
        protected internal override int CydaVia_Info(int CameraIndex, ref DllCydaVia.SMCAMINFO CamInfo)
        {
            if (!this.is64Bit) return DllCydaViaMR5.McammInfo(CameraIndex, ref CamInfo);
            else return DllCydaViaMR5_64.McammInfo(CameraIndex, ref CamInfo);
        }

        /// <summary>
        /// Like McamInit, McamClose takes no index, so the camera chosen by CameraIndex has no
        /// effect on what is closed.
        /// </summary>
        protected internal override int CydaVia_CloseCamera(int CameraIndex)
        {
            if (!this.is64Bit) return DllCydaViaMR5.McamClose();
            else return DllCydaViaMR5_64.McamClose();
        }

        protected internal override int CydaVia_SetErrorMessages(bool enable)
        {
            if (!this.is64Bit) return DllCydaViaMR5.McamSetErrorMessages(enable);
            else return DllCydaViaMR5_64.McamSetErrorMessages(enable);
        }

        /// <summary>
        /// Registered by the constructor, and called by the native library with the IntPtr.Zero
        /// user parameter it was given. All it does is mark the camera as disconnected through the
        /// base property. It makes no calls back into the library.
        /// </summary>
        protected void OnBusreset(IntPtr userparam)
        {
            base.IsConnected = false;
        }

        /// <summary>
        /// The library fills the minimum, maximum and increment through the ref arguments. Any
        /// value later passed to CydaVia_SetExposure, which takes microseconds, is best kept within
        /// this range.
        /// </summary>
        protected internal override int CydaVia_GetExposureRange(int CameraIndex, ref int pMin, ref int pMax, ref int pInc)
        {
            if (!this.is64Bit) return DllCydaViaMR5.McammGetExposureRange(CameraIndex, ref pMin, ref pMax, ref pInc);
            else return DllCydaViaMR5_64.McammGetExposureRange(CameraIndex, ref pMin, ref pMax, ref pInc);
        }

        protected internal override int CydaVia_SetExposure(int CameraIndex, int Microseconds)
        {
            if (!this.is64Bit) return DllCydaViaMR5.McammSetExposure(CameraIndex, Microseconds);
            else return DllCydaViaMR5_64.McammSetExposure(CameraIndex, Microseconds);
        }

        protected internal override int CydaVia_GetCurrentExposure(int CameraIndex, ref int Microseconds)
        {
            if (!this.is64Bit) return DllCydaViaMR5.McammGetCurrentExposure(CameraIndex, ref Microseconds);
            else return DllCydaViaMR5_64.McammGetCurrentExposure(CameraIndex, ref Microseconds);
        }

        protected internal override int CydaVia_GetNumberOfResolutions(int CameraIndex)
        {
            if (!this.is64Bit) return DllCydaViaMR5.McammGetNumberOfResolutions(CameraIndex);
            else return DllCydaViaMR5_64.McammGetNumberOfResolutions(CameraIndex);
        }

        /// <summary>
        /// Reads the width, height and mode of one resolution entry by index. The spelling of the
        /// Heigth parameter is passed on as it stands.
        /// </summary>
        protected internal override int CydaVia_GetResolutionValues(int CameraIndex, int Index, ref int Width, ref int Heigth, ref int Mode)
        {
            if (!this.is64Bit) return DllCydaViaMR5.McammGetResolutionValues(CameraIndex, Index, ref Width, ref Heigth, ref Mode);
            else return DllCydaViaMR5_64.McammGetResolutionValues(CameraIndex, Index, ref Width, ref Heigth, ref Mode);
        }

        protected internal override int CydaVia_SetResolution(int CameraIndex, int Resolution)
        {
            if (!this.is64Bit) return DllCydaViaMR5.McammSetResolution(CameraIndex, Resolution);
            else return DllCydaViaMR5_64.McammSetResolution(CameraIndex, Resolution);
        }

        protected internal override int CydaVia_GetCurrentResolution(int CameraIndex)
        {
            if (!this.is64Bit) return DllCydaViaMR5.McammGetCurrentResolution(CameraIndex);
            else return DllCydaViaMR5_64.McammGetCurrentResolution(CameraIndex);
        }

        /// <summary>
        /// The int return is the native status, and whether WishedBinning is supported comes back
        /// separately in HasBinning. Callers need to check both values.
        /// </summary>
        protected internal override int CydaVia_HasBinning(int CameraIndex, int WishedBinning, ref bool HasBinning)
        {
            if (!this.is64Bit) return DllCydaViaMR5.McammHasBinning(CameraIndex, WishedBinning, ref HasBinning);
            else return DllCydaViaMR5_64.McammHasBinning(CameraIndex, WishedBinning, ref HasBinning);
        }

        protected internal override int CydaVia_SetBinning(int CameraIndex, int Binning)
        {
            if (!this.is64Bit) return DllCydaViaMR5.McammSetBinning(CameraIndex, Binning);
            else return DllCydaViaMR5_64.McammSetBinning(CameraIndex, Binning);
        }

        protected internal override int CydaVia_GetCurrentBinning(int CameraIndex, ref int Binning)
        {
            if (!this.is64Bit) return DllCydaViaMR5.McammGetCurrentBinning(CameraIndex, ref Binning);
            else return DllCydaViaMR5_64.McammGetCurrentBinning(CameraIndex, ref Binning);
        }

        /// <summary>
        /// Follows the same pattern as CydaVia_HasBinning: the status is the return value and the
        /// support answer comes back in HasBits.
        /// </summary>
        protected internal override int CydaVia_HasBitsPerPixel(int CameraIndex, int WishedBpp, ref bool HasBits)
        {
            if (!this.is64Bit) return DllCydaViaMR5.McammHasBitsPerPixel(CameraIndex, WishedBpp, ref HasBits);
            else return DllCydaViaMR5_64.McammHasBitsPerPixel(CameraIndex, WishedBpp, ref HasBits);
        }

        protected internal override int CydaVia_GetCurrentBitsPerPixel(int CameraIndex)
        {
            if (!this.is64Bit) return DllCydaViaMR5.McammGetCurrentBitsPerPixel(CameraIndex);
            else return DllCydaViaMR5_64.McammGetCurrentBitsPerPixel(CameraIndex);
        }

        protected internal override int CydaVia_SetBitsPerPixel(int CameraIndex, int Bpp)
        {
            if (!this.is64Bit) return DllCydaViaMR5.McammSetBitsPerPixel(CameraIndex, Bpp);
            else return DllCydaViaMR5_64.McammSetBitsPerPixel(CameraIndex, Bpp);
        }

        /// <summary>
        /// Reports the size of the data produced by the current settings, so callers can size the
        /// buffer passed to CydaVia_AcquisitionEx.
        /// </summary>
        protected internal override int CydaVia_GetCurrentDataSize(int CameraIndex, ref int width, ref int height)
        {
            if (!this.is64Bit) return DllCydaViaMR5.McammGetCurrentDataSize(CameraIndex, ref width, ref height);
            else return DllCydaViaMR5_64.McammGetCurrentDataSize(CameraIndex, ref width, ref height);
        }

        /// <summary>
        /// The caller owns pImageData and states its capacity in allocatedSize. This wrapper
        /// neither allocates nor frees the buffer, and it passes the callback and userParam to the
        /// library unchanged.
        /// </summary>
        protected internal override int CydaVia_AcquisitionEx(int CameraIndex, IntPtr pImageData, int allocatedSize, DllCydaVia.ImageProcEx callback, IntPtr userParam)
        {
            if (!this.is64Bit) return DllCydaViaMR5.McammAcquisitionEx(CameraIndex, pImageData, allocatedSize, callback, userParam);
            else return DllCydaViaMR5_64.McammAcquisitionEx(CameraIndex, pImageData, allocatedSize, callback, userParam);
        }

        /// <summary>
        /// Starts a fast acquisition sequence. That sequence is then polled with
        /// CydaVia_IsFastAcquisitionReady and ended with CydaVia_AbortFastAcquisition.
        /// </summary>
        protected internal override int CydaVia_StartFastAcquisition(int CameraIndex)
        {
            if (!this.is64Bit) return DllCydaViaMR5.McammStartFastAcquisition(CameraIndex);
            else return DllCydaViaMR5_64.McammStartFastAcquisition(CameraIndex);
        }

        protected internal override int CydaVia_AbortFastAcquisition(int CameraIndex)
        {
            if (!this.is64Bit) return DllCydaViaMR5.McammAbortFastAcquisition(CameraIndex);
            else return DllCydaViaMR5_64.McammAbortFastAcquisition(CameraIndex);
        }

        /// <summary>
        /// Polls with a caller-owned buffer. bStartNext is passed to the library as given, to
        /// control whether the next frame starts after this one is read.
        /// </summary>
        protected internal override int CydaVia_IsFastAcquisitionReady(int CameraIndex, IntPtr pImageData, int allocatedSize, bool bStartNext)
        {
            if (!this.is64Bit) return DllCydaViaMR5.McammIsFastAcquisitionReady(CameraIndex, pImageData, allocatedSize, bStartNext);
            else return DllCydaViaMR5_64.McammIsFastAcquisitionReady(CameraIndex, pImageData, allocatedSize, bStartNext);
        }

        protected internal override int CydaVia_HasFrame(int CameraIndex, ref bool bhasframe)
        {
            if (!this.is64Bit) return DllCydaViaMR5.McammHasFrame(CameraIndex, ref bhasframe);
            else return DllCydaViaMR5_64.McammHasFrame(CameraIndex, ref bhasframe);
        }

        /**
         * Pls refer to current CydaVia Cut, this isn't the entire image,
         * the frame represents the current camera resolution specified by Camera->SetResolution();
         * it is returned in scaled camera pixel
         */
        /// <param name="prcSize">(in) pointer to RECT struct</param>
        protected internal override int CydaVia_GetCurrentFrameSize(int CameraIndex, ref NativeMethods.RECT prcSize)
        {
            if (!this.is64Bit) return DllCydaViaMR5.McammGetCurrentFrameSize(CameraIndex, ref prcSize);
            else return DllCydaViaMR5_64.McammGetCurrentFrameSize(CameraIndex, ref prcSize);
        }

        protected internal override int CydaVia_SetFrameSize(int CameraIndex, ref NativeMethods.RECT prcSize)
        {
            if (!this.is64Bit) return DllCydaViaMR5.McammSetFrameSize(CameraIndex, ref prcSize);
            else return DllCydaViaMR5_64.McammSetFrameSize(CameraIndex, ref prcSize);
        }

        /// <summary>
        /// Both this method and CydaVia_SetWhiteBalance pass the three channel factors through
        /// unchanged, and neither checks or scales them.
        /// </summary>
        protected internal override int CydaVia_SetImageWhiteBalance(int cameraIndex, double red, double green, double blue)
        {
            if (!this.is64Bit) return DllCydaViaMR5.McammSetImageWhiteBalance(cameraIndex, red, green, blue);
            else return DllCydaViaMR5_64.McammSetImageWhiteBalance(cameraIndex, red, green, blue);
        }

        protected internal override int CydaVia_SetWhiteBalance(int cameraIndex, double red, double green, double blue)
        {
            if (!this.is64Bit) return DllCydaViaMR5.McammSetWhiteBalance(cameraIndex, red, green, blue);
            else return DllCydaViaMR5_64.McammSetWhiteBalance(cameraIndex, red, green, blue);
        }

        /// <summary>
        /// The current per-channel factors come back through the three ref doubles.
        /// </summary>
        protected internal override int CydaVia_GetCurrentWhiteBalance(int cameraIndex, ref double red, ref double green, ref double blue)
        {
            if (!this.is64Bit) return DllCydaViaMR5.McammGetCurrentWhiteBalance(cameraIndex, ref red, ref green, ref blue);
            else return DllCydaViaMR5_64.McammGetCurrentWhiteBalance(cameraIndex, ref red, ref green, ref blue);
        }

        protected internal override int CydaVia_SetBloomingVoltage(int cameraIndex, int volt)
        {
            if (!this.is64Bit) return DllCydaViaMR5.McammSetBloomingVoltage(cameraIndex, volt);
            else return DllCydaViaMR5_64.McammSetBloomingVoltage(cameraIndex, volt);
        }

        protected internal override int CydaVia_GetBloomingVoltage(int cameraIndex, ref int volt)
        {
            if (!this.is64Bit) return DllCydaViaMR5.McammGetBloomingVoltage(cameraIndex, ref volt);
            else return DllCydaViaMR5_64.McammGetBloomingVoltage(cameraIndex, ref volt);
        }

        /// <summary>
        /// Turns the library's colour processing on or off. CydaVia_IsColorProcessingEnabled reads
        /// the setting back into a ref bool.
        /// </summary>
        protected internal override int CydaVia_EnableColorProcessing(int cameraIndex, bool enable)
        {
            if (!this.is64Bit) return DllCydaViaMR5.McammEnableColorProcessing(cameraIndex, enable);
            else return DllCydaViaMR5_64.McammEnableColorProcessing(cameraIndex, enable);
        }

        protected internal override int CydaVia_IsColorProcessingEnabled(int cameraIndex, ref bool enable)
        {
            if (!this.is64Bit) return DllCydaViaMR5.McammIsColorProcessingEnabled(cameraIndex, ref enable);
            else return DllCydaViaMR5_64.McammIsColorProcessingEnabled(cameraIndex, ref enable);
        }

        protected internal override int CydaVia_SetColorSaturation(int cameraIndex, double red, double green, double blue)
        {
            if (!this.is64Bit) return DllCydaViaMR5.McammSetColorSaturation(cameraIndex, red, green, blue);
            else return DllCydaViaMR5_64.McammSetColorSaturation(cameraIndex, red, green, blue);
        }

        protected internal override int CydaVia_EnableHardwareTrigger(int cameraIndex, bool enable)
        {
            if (!this.is64Bit) return DllCydaViaMR5.McammEnableHardwareTrigger(cameraIndex, enable);
            else return DllCydaViaMR5_64.McammEnableHardwareTrigger(cameraIndex, enable);
        }

        /// <summary>
        /// Sets the trigger edge polarity with a plain invert flag, independent of
        /// CydaVia_EnableHardwareTrigger.
        /// </summary>
        protected internal override int CydaVia_SetHardwareTriggerPolarity(int cameraIndex, bool invert)
        {
            if (!this.is64Bit) return DllCydaViaMR5.McammSetHardwareTriggerPolarity(cameraIndex, invert);
            else return DllCydaViaMR5_64.McammSetHardwareTriggerPolarity(cameraIndex, invert);
        }

        protected internal override int CydaVia_IsHardwareTriggerEnabled(int cameraIndex, ref bool enable)
        {
            if (!this.is64Bit) return DllCydaViaMR5.McammIsHardwareTriggerEnabled(cameraIndex, ref enable);
            else return DllCydaViaMR5_64.McammIsHardwareTriggerEnabled(cameraIndex, ref enable);
        }

        /// <summary>
        /// Only the open and close delays are forwarded to the library. The open delay is expected
        /// to stay within the -1024..1024 range set in Initialize.
        /// </summary>
        protected internal override int CydaVia_SetShutterDelay(int cameraIndex, int openDelay, int closeDelay, int exposureTime)
        {
            if (!this.is64Bit) return DllCydaViaMR5.McammSetShutterDelay(cameraIndex, openDelay, closeDelay);
            else return DllCydaViaMR5_64.McammSetShutterDelay(cameraIndex, openDelay, closeDelay);
        }

        protected internal override int CydaVia_GetCurrentShutterDelay(int cameraIndex, ref int openDelay, ref int closeDelay)
        {
            if (!this.is64Bit) return DllCydaViaMR5.McammGetCurrentShutterDelay(cameraIndex, ref openDelay, ref closeDelay);
            else return DllCydaViaMR5_64.McammGetCurrentShutterDelay(cameraIndex, ref openDelay, ref closeDelay);
        }

        /// <summary>
        /// Passes autouse and invert together in one native call, so both settings are applied at
        /// the same time.
        /// </summary>
        protected internal override int CydaVia_ShutterControl(int cameraIndex, bool autouse, bool invert)
        {
            if (!this.is64Bit) return DllCydaViaMR5.McammShutterControl(cameraIndex, autouse, invert);
            else return DllCydaViaMR5_64.McammShutterControl(cameraIndex, autouse, invert);
        }

        /// <summary>
        /// The library computes the black reference and reports through the callback and userParam
        /// the caller supplies. The same pattern is used by CydaVia_CalculateWhiteRefEx.
        /// </summary>
        protected internal override int CydaVia_CalculateBlackRefEx(int cameraIndex, DllCydaVia.ImageProcEx callback, IntPtr userParam)
        {
            if (!this.is64Bit) return DllCydaViaMR5.McammCalculateBlackRefEx(cameraIndex, callback, userParam);
            else return DllCydaViaMR5_64.McammCalculateBlackRefEx(cameraIndex, callback, userParam);
        }

        /// <summary>
        /// The library writes the black reference into the caller's byte array, and byteSize tells
        /// it the array's length. The array can later be given back to CydaVia_RestoreBlackRef.
        /// </summary>
        protected internal override int CydaVia_SaveBlackRef(int cameraIndex, byte[] reference, int byteSize)
        {
            if (!this.is64Bit) return DllCydaViaMR5.McammSaveBlackRef(cameraIndex, reference, byteSize);
            else return DllCydaViaMR5_64.McammSaveBlackRef(cameraIndex, reference, byteSize);
        }

        /// <summary>
        /// Loads a black reference previously stored with CydaVia_SaveBlackRef, using the same
        /// array and byte size.
        /// </summary>
        protected internal override int CydaVia_RestoreBlackRef(int cameraIndex, byte[] reference, int byteSize)
        {
            if (!this.is64Bit) return DllCydaViaMR5.McammRestoreBlackRef(cameraIndex, reference, byteSize);
            else return DllCydaViaMR5_64.McammRestoreBlackRef(cameraIndex, reference, byteSize);
        }

        /// <summary>
        /// Switches black-reference correction on or off without recalculating it.
        /// </summary>
        protected internal override int CydaVia_SetBlackRef(int cameraIndex, bool enable)
        {
            if (!this.is64Bit) return DllCydaViaMR5.McammSetBlackRef(cameraIndex, enable);
            else return DllCydaViaMR5_64.McammSetBlackRef(cameraIndex, enable);
        }

        protected internal override int CydaVia_GetCurrentBlackRef(int cameraIndex, ref bool getBlackReference)
        {
            if (!this.is64Bit) return DllCydaViaMR5.McammGetCurrentBlackRef(cameraIndex, ref getBlackReference);
            else return DllCydaViaMR5_64.McammGetCurrentBlackRef(cameraIndex, ref getBlackReference);
        }

        protected internal override int CydaVia_CalculateWhiteRefEx(int cameraIndex, DllCydaVia.ImageProcEx callback, IntPtr userParam)
        {
            if (!this.is64Bit) return DllCydaViaMR5.McammCalculateWhiteRefEx(cameraIndex, callback, userParam);
            else return DllCydaViaMR5_64.McammCalculateWhiteRefEx(cameraIndex, callback, userParam);
        }

        protected internal override int CydaVia_SetWhiteRef(int cameraIndex, bool enable)
        {
            if (!this.is64Bit) return DllCydaViaMR5.McammSetWhiteRef(cameraIndex, enable);
            else return DllCydaViaMR5_64.McammSetWhiteRef(cameraIndex, enable);
        }

        protected internal override int CydaVia_GetCurrentWhiteRef(int cameraIndex, ref bool getWhiteReference)
        {
            if (!this.is64Bit) return DllCydaViaMR5.McammGetCurrentWhiteRef(cameraIndex, ref getWhiteReference);
            else return DllCydaViaMR5_64.McammGetCurrentWhiteRef(cameraIndex, ref getWhiteReference);
        }

        /// <summary>
        /// Forwards to McammHasWhiteRef, and the answer comes back in hasWhiteReference.
        /// </summary>
        protected internal override int CydaVia_HasWhiteTable(int cameraIndex, ref bool hasWhiteReference)
        {
            if (!this.is64Bit) return DllCydaViaMR5.McammHasWhiteRef(cameraIndex, ref hasWhiteReference);
            else return DllCydaViaMR5_64.McammHasWhiteRef(cameraIndex, ref hasWhiteReference);
        }

        /// <summary>
        /// table is a caller-owned native pointer that is passed to the library unchanged. The same
        /// holds for CydaVia_GetWhiteTable, which reads the table back into memory the caller
        /// provides.
        /// </summary>
        protected internal override int CydaVia_SetWhiteTable(int cameraIndex, IntPtr table)
        {
            if (!this.is64Bit) return DllCydaViaMR5.McammSetWhiteTable(cameraIndex, table);
            else return DllCydaViaMR5_64.McammSetWhiteTable(cameraIndex, table);
        }

        protected internal override int CydaVia_GetWhiteTable(int cameraIndex, IntPtr table)
        {
            if (!this.is64Bit) return DllCydaViaMR5.McammGetWhiteTable(cameraIndex, table);
            else return DllCydaViaMR5_64.McammGetWhiteTable(cameraIndex, table);
        }
   }
}
