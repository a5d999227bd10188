/*
 * Adapts the shared CydaVia driver to the HR camera. The overrides above the interop region
 * answer capability, pixel-distance, intensity and resolution queries from CamInfo, branching on
 * whether its Revision is 20 or more and on whether its ColorMode is MONO. The interop region
 * sends each CydaVia_ call unchanged to one of two binding classes, DllCydaViaHR or
 * DllCydaViaHR_64, picked by the is64Bit flag fixed at construction. Counting cameras also loads
 * the native library by file name, and returns zero when that load fails. savedResolution is the
 * only state the overrides carry between calls, and it ties SetOverviewResolution to a later
 * RestoreResolution.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using Zenlelio.Micro.Cameras;
using CyriTix.Codecs;
using Zenlelio.Micro.Win32;

namespace Zenlelio.Micro.Cameras.CydaVia
{
    /// <summary>
    /// Inherits CamInfo, ValidateParameters and GetBinningValueByMode from CydaViaDriver, and
    /// overrides only what differs for the HR model.
    /// </summary>
    class CydaViaHRDriver : CydaViaDriver
    {
        /// <summary>
        /// Holds one value only, the resolution that SetOverviewResolution replaced. A second
        /// SetOverviewResolution before a restore stores the 0 it forced the first time, so the
        /// earlier value cannot be recovered.
        /// </summary>
        private int savedResolution;

        /// <summary>
        /// Win32 LoadLibrary is used only when counting cameras, to load the native library by file
        /// name before any binding call is made; a result of zero means the load failed.
        /// </summary>
        [DllImport("kernel32")]
        private static extern IntPtr LoadLibrary(string lpFileName);

        /// <summary>
        /// Set once per instance from the process bitness. A process can load native code only of
        /// its own bitness, so the library name and the binding class in every wrapper below are
        /// chosen from this flag.
        /// </summary>
        private bool is64Bit = Environment.Is64BitProcess;

        /// <summary>
        /// The display name is built before StartUp is called, so it is already set when StartUp
        /// runs. Because the suffix is id + 1, id 0 gives "CydaVia HR" and id 1 gives "CydaVia HR
        /// #2".
        /// </summary>
        public CydaViaHRDriver(int id, CameraManager api)
           : base(id, api)
        {
            DisplayName = "CydaVia HR";
            if (id > 0)
            {
                DisplayName += string.Format(" #{0}", id + 1);
            }

            StartUp();
        }

        /// <summary>
        /// Answers false every time, whatever CamInfo holds.
        /// </summary>
        protected override bool CanPerformContinuousAcquisition()
        {
            return false;
        }

        /// <summary>
        /// Picks one of two fixed square sizes by sensor revision: Revision 20 or higher returns
        /// 6.45 by 6.45, and anything lower, including 0, returns 6.7 by 6.7. The same threshold of
        /// 20 picks the resolution table in GetResolutions, so the two must change together.
        /// </summary>
        protected override Size GetCameraPixelDistances()
        {
            if (CamInfo.Revision >= 20)
            {
                return new Size(6.45, 6.45);
            }
            return new Size(6.7, 6.7);
        }

        /// <summary>
        /// Takes the value from GetBinningValueByMode for the mode and factor, and squares it only
        /// for mono cameras. A value of 2 yields 4 on a mono camera and 2 on a colour one. Here, as
        /// in every ColorMode test in this class, any mode other than MONO counts as colour.
        /// </summary>
        protected override double GetRelativeIntensity(int resolutionModeIndex, int binningFactor, CameraParameterCollection parameters)
        {
            double i = GetBinningValueByMode(resolutionModeIndex, binningFactor);

            if (CamInfo.ColorMode != DllCydaVia.CAMDRVCOLOR.MONO)
                return i;
            else
                return i * i;
        }

        /// <summary>
        /// Mono returns "HRm" and every other colour mode returns "HRc".
        /// </summary>
        protected override string GetModelSubString()
        {
            if (CamInfo.ColorMode != DllCydaVia.CAMDRVCOLOR.MONO)
                return "HRc";
            else
                return "HRm";
        }

        /// <summary>
        /// Fixed to the CydaVia HR raw codec, whatever the revision or colour mode.
        /// </summary>
        protected override ZisRawCompression GetRawImageDecoderId()
        {
            return ZisRawCompression.CydaViaHRRawImage;
        }

        /// <summary>
        /// Only mono cameras fill the ref arguments, with 32 and 21, and return true. Colour
        /// cameras return false and leave both arguments as the caller passed them, so the result
        /// must be checked before the arguments are used.
        /// </summary>
        protected override bool GetNirModeParameter(ref int nir_mode_voltage, ref int vis_mode_voltage)
        {
            if (CamInfo.ColorMode == DllCydaVia.CAMDRVCOLOR.MONO)
            {
                nir_mode_voltage = 32;
                vis_mode_voltage = 21;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Appends to the lists the caller passes and never clears them, so two calls on the same
        /// lists duplicate every entry. Mono cameras add only to mono_resolutions. Colour cameras
        /// add one entry to mono_resolutions and six to color_resolutions. In both revision sets
        /// the larger sizes are exactly two and three times the base size, for example 1388x1040,
        /// 2776x2080 and 4164x3120.
        /// </summary>
        protected override void GetResolutions(ref List<ResolutionSetting> mono_resolutions, ref List<ResolutionSetting> color_resolutions)
        {
            if (CamInfo.Revision >= 20)
            {
                // Rev 2.0 camera
                if (CamInfo.ColorMode == DllCydaVia.CAMDRVCOLOR.MONO)
                {
                    // Only this base-size mono entry carries 1 to 5 in its two arrays; every
                    // Scanned entry carries just { 1 }. The final argument is true exactly for the
                    // entries labelled Scanned.
                    mono_resolutions.Add(new ResolutionSetting(new int[] { 1, 2, 3, 4, 5 }, new int[] { 1, 2, 3, 4, 5 }, "1388x1040",
                          0, new Size(1388, 1040), false));
                    mono_resolutions.Add(new ResolutionSetting(new int[] { 1 }, new int[] { 1 }, "2776x2080 Scanned",
                          1, new Size(2776, 2080), true));
                    mono_resolutions.Add(new ResolutionSetting(new int[] { 1 }, new int[] { 1 }, "4164x3120 Scanned",
                          2, new Size(4164, 3120), true));
                }
                else
                {
                    // On a colour camera the mono list gets a single base-size entry with 1, 2 and
                    // 4, while the colour low-quality entry below uses 1, 3 and 5.
                    mono_resolutions.Add(new ResolutionSetting(new int[] { 1, 2, 4 }, new int[] { 1, 2, 4 }, "1388x1040",
                          0, new Size(1388, 1040), false));
                    // The fourth argument numbers the colour entries 0, 1, 2, 3, 4 and then 6, and
                    // the entries are appended in that order.
                    color_resolutions.Add(new ResolutionSetting(new int[] { 1, 3, 5 }, new int[] { 1, 3, 5 }, "1388x1040 Low Quality",
                          0, new Size(1388, 1040), false));
                    color_resolutions.Add(new ResolutionSetting(new int[] { 1 }, new int[] { 1 }, "1388x1040 High Quality",
                          1, new Size(1388, 1040), false));
                    color_resolutions.Add(new ResolutionSetting(new int[] { 1 }, new int[] { 1 }, "1388x1040 Scanned",
                          2, new Size(1388, 1040), true));
                    color_resolutions.Add(new ResolutionSetting(new int[] { 1 }, new int[] { 1 }, "2776x2080 Scanned",
                          3, new Size(2776, 2080), true));
                    color_resolutions.Add(new ResolutionSetting(new int[] { 1 }, new int[] { 1 }, "4164x3120 Scanned",
                          4, new Size(4164, 3120), true));
                    // Has the same size, arrays and flag as the 4164x3120 Scanned entry above;
                    // only its label and index 6 differ.
                    color_resolutions.Add(new ResolutionSetting(new int[] { 1 }, new int[] { 1 }, "4164x3120 Fast Scanned",
                          6, new Size(4164, 3120), true));
                }
            }
            else
            {
                // Rev 1.1 camera
                if (CamInfo.ColorMode == DllCydaVia.CAMDRVCOLOR.MONO)
                {
                    // Revision below 20 mirrors the branch above, with 1300x1030, 2600x2060 and
                    // 3900x3090 in place of the larger sizes. Each entry keeps the same arrays,
                    // index and flag as its counterpart.
                    mono_resolutions.Add(new ResolutionSetting(new int[] { 1, 2, 3, 4, 5 }, new int[] { 1, 2, 3, 4, 5 }, "1300x1030",
                        0, new Size(1300, 1030), false));
                    mono_resolutions.Add(new ResolutionSetting(new int[] { 1 }, new int[] { 1 }, "2600x2060 Scanned",
                        1, new Size(2600, 2060), true));
                    mono_resolutions.Add(new ResolutionSetting(new int[] { 1 }, new int[] { 1 }, "3900x3090 Scanned",
                        2, new Size(3900, 3090), true));
                }
                else
                {
                    mono_resolutions.Add(new ResolutionSetting(new int[] { 1, 2, 4 }, new int[] { 1, 2, 4 }, "1300x1030",
                       0, new Size(1300, 1030), false));
                    // Labelled High Speed where the revision-20 table says Low Quality, but built
                    // with the same arguments apart from the size.
                    color_resolutions.Add(new ResolutionSetting(new int[] { 1, 3, 5 }, new int[] { 1, 3, 5 }, "1300x1030 High Speed",
                       0, new Size(1300, 1030), false));
                    color_resolutions.Add(new ResolutionSetting(new int[] { 1 }, new int[] { 1 }, "1300x1030 High Quality",
                       1, new Size(1300, 1030), false));
                    color_resolutions.Add(new ResolutionSetting(new int[] { 1 }, new int[] { 1 }, "1300x1030 Scanned",
                       2, new Size(1300, 1030), true));
                    color_resolutions.Add(new ResolutionSetting(new int[] { 1 }, new int[] { 1 }, "2600x2060 Scanned",
                       3, new Size(2600, 2060), true));
                    color_resolutions.Add(new ResolutionSetting(new int[] { 1 }, new int[] { 1 }, "3900x3090 Scanned",
                       4, new Size(3900, 3090), true));
                    // Like its revision-20 counterpart, this entry has the same size as the
                    // Scanned entry above it and is told apart only by its label and index 6.
                    color_resolutions.Add(new ResolutionSetting(new int[] { 1 }, new int[] { 1 }, "3900x3090 Fast Scanned",
                       6, new Size(3900, 3090), true));
                }
            }
        }

        /// <summary>
        /// Mono gives 0 and colour gives 1. In GetResolutions, index 0 is the mono base-size entry
        /// and index 1 is the colour High Quality entry.
        /// </summary>
        protected override int GetDefaultResolution()
        {
            return CamInfo.ColorMode == DllCydaVia.CAMDRVCOLOR.MONO ? 0 : 1;
        }

        /// <summary>
        /// Saves the current resolution, forces 0 and then calls ValidateParameters on the changed
        /// collection. It must be followed by RestoreResolution before it is called again, or the
        /// saved value is overwritten.
        /// </summary>
        protected override void SetOverviewResolution(CameraParameterCollection parameters)
        {
            savedResolution = parameters.Resolution;
            parameters.Resolution = 0;
            ValidateParameters(parameters);
        }

        /// <summary>
        /// Writes back whatever savedResolution holds, which is 0 if SetOverviewResolution never
        /// ran on this instance. It validates again so the collection is checked against the
        /// restored resolution as well.
        /// </summary>
        protected override void RestoreResolution(CameraParameterCollection parameters)
        {
            parameters.Resolution = savedResolution;
            ValidateParameters(parameters);
        }

        protected override void Initialize(CameraParameterCollection parameters)
        {
            // Workaround: the first image is completely washed out -> too long shutter opening delay
            base.Initialize(parameters);
            // Assigned after base.Initialize, so 150.0 is the value the collection holds when this
            // method returns, whatever the base assigned.
            parameters.MaxShutterOpenDelay = 150.0;
        }

        protected override void ValidateMaxFrameSize(int binning, ref Size size, bool isRGB)
        {
            // Workaround: the chip appears rotated if we use 5x5 binning for the mono camera
            if ((CamInfo.ColorMode == DllCydaVia.CAMDRVCOLOR.MONO) && (binning == 5))
            {
                // Clamps only for a mono camera at binning 5. A width of 1388 becomes 1360, while
                // 1300 stays 1300 because Math.Min keeps the smaller value. Height is left alone,
                // and the clamp runs before the base check, so the base sees the reduced width.
                size.Width = Math.Min(1360.0, size.Width);
            }
            base.ValidateMaxFrameSize(binning, ref size, isRGB);
        }

        /// <summary>
        /// Returns false for every revision and colour mode.
        /// </summary>
        protected override bool HasAnalogGain()
        {
            return false;
        }

        #region Interop functions
        /// <summary>
        /// Loads the library on every call, mcam64.dll or mcam.dll according to is64Bit. A zero
        /// result returns 0 cameras, so the count is asked of a binding class only after the load
        /// has succeeded.
        /// </summary>
        protected internal override int CydaVia_GetNumberofCameras()
        {
            IntPtr result = LoadLibrary(this.is64Bit ? "mcam64.dll" : "mcam.dll");
            if (result != IntPtr.Zero)
            {
                if (this.is64Bit == false)
                    return DllCydaViaHR.McamGetNumberofCameras();
                else
                    return DllCydaViaHR_64.McamGetNumberofCameras();
            }

            return 0;
        }

        /// <summary>
        /// Returns the status from McamInit of the matching binding class unchanged; every wrapper
        /// below returns the native status in the same way.
        /// </summary>
        protected internal override int CydaVia_InitCamera(int CameraIndex)
        {
            if (this.is64Bit == false)
                return DllCydaViaHR.McamInit();
            else
                return DllCydaViaHR_64.McamInit();
        }

        /// <summary>
        /// Inside this method the CamInfo parameter hides the inherited CamInfo member. The native
        /// call therefore fills whatever structure the caller passes by ref, which is the member
        /// only if the caller passed that member.
        /// </summary>
        protected internal override int CydaVia_Info(int CameraIndex, ref DllCydaVia.SMCAMINFO CamInfo)
        {
            if (this.is64Bit == false)
                return DllCydaViaHR.McammInfo(CameraIndex, ref CamInfo);
            else
                return DllCydaViaHR_64.McammInfo(CameraIndex, ref CamInfo);
        }
        /// <summary>
        /// Returns the status from McamClose of the binding class chosen by is64Bit.
        /// </summary>
        protected internal override int CydaVia_CloseCamera(int CameraIndex)
        {
            if (this.is64Bit == false)
                return DllCydaViaHR.McamClose();
            else
                return DllCydaViaHR_64.McamClose();
        }
        /// <summary>
        /// Passes the enable flag unchanged to the native error-message switch.
        /// </summary>
        protected internal override int CydaVia_SetErrorMessages(bool enable)
        {
            if (this.is64Bit == false)
                return DllCydaViaHR.McamSetErrorMessages(enable);
            else
                return DllCydaViaHR_64.McamSetErrorMessages(enable);
        }
        /// <summary>
        /// Fills pMin, pMax and pInc through one native call; the exposure setter and getter below
        /// pass their values straight through without checking them against this range.
        /// </summary>
        protected internal override int CydaVia_GetExposureRange(int CameraIndex, ref int pMin, ref int pMax, ref int pInc)
        {
            if (this.is64Bit == false)
                return DllCydaViaHR.McammGetExposureRange(CameraIndex, ref pMin, ref pMax, ref pInc);
            else
                return DllCydaViaHR_64.McammGetExposureRange(CameraIndex, ref pMin, ref pMax, ref pInc);
        }

        protected internal override int CydaVia_SetExposure(int CameraIndex, int Microseconds)
        {
            if (this.is64Bit == false)
                return DllCydaViaHR.McammSetExposure(CameraIndex, Microseconds);
            else
                return DllCydaViaHR_64.McammSetExposure(CameraIndex, Microseconds);
        }
        protected internal override int CydaVia_GetCurrentExposure(int CameraIndex, ref int Microseconds)
        {
            if (this.is64Bit == false)
                return DllCydaViaHR.McammGetCurrentExposure(CameraIndex, ref Microseconds);
            else
                return DllCydaViaHR_64.McammGetCurrentExposure(CameraIndex, ref Microseconds);
        }
        /// <summary>
        /// Returns the native count directly rather than a status code, unlike most wrappers here.
        /// </summary>
        protected internal override int CydaVia_GetNumberOfResolutions(int CameraIndex)
        {
            if (this.is64Bit == false)
                return DllCydaViaHR.McammGetNumberOfResolutions(CameraIndex);
            else
                return DllCydaViaHR_64.McammGetNumberOfResolutions(CameraIndex);
        }
        /// <summary>
        /// Width, Heigth and Mode are filled through ref for the given Index. Heigth is spelled as
        /// declared and maps to the native height argument.
        /// </summary>
        protected internal override int CydaVia_GetResolutionValues(int CameraIndex, int Index, ref int Width, ref int Heigth, ref int Mode)
        {
            if (this.is64Bit == false)
                return DllCydaViaHR.McammGetResolutionValues(CameraIndex, Index, ref Width, ref Heigth, ref Mode);
            else
                return DllCydaViaHR_64.McammGetResolutionValues(CameraIndex, Index, ref Width, ref Heigth, ref Mode);
        }
        /// <summary>
        /// Passes Resolution straight to the native library without translating it.
        /// </summary>
        protected internal override int CydaVia_SetResolution(int CameraIndex, int Resolution)
        {
            if (this.is64Bit == false)
                return DllCydaViaHR.McammSetResolution(CameraIndex, Resolution);
            else
                return DllCydaViaHR_64.McammSetResolution(CameraIndex, Resolution);
        }
        /// <summary>
        /// Like GetNumberOfResolutions, this returns the native value itself and not a separate
        /// status.
        /// </summary>
        protected internal override int CydaVia_GetCurrentResolution(int CameraIndex)
        {
            if (this.is64Bit == false)
                return DllCydaViaHR.McammGetCurrentResolution(CameraIndex);
            else
                return DllCydaViaHR_64.McammGetCurrentResolution(CameraIndex);
        }

        /// <summary>
        /// The 0 returned here is the same resolution SetOverviewResolution forces.
        /// </summary>
        protected override int GetAutoExposureResolution(CameraParameterCollection parameters)
        {
            // Not used for HR, even when setting the resolution for 'auto exposure', the camera
            // tends to ignore that.
            return 0;
        }

        /// <summary>
        /// The answer for WishedBinning comes back through HasBinning; the return value is only the
        /// native status, so callers must read the ref argument.
        /// </summary>
        protected internal override int CydaVia_HasBinning(int CameraIndex, int WishedBinning, ref bool HasBinning)
        {
            if (this.is64Bit == false)
                return DllCydaViaHR.McammHasBinning(CameraIndex, WishedBinning, ref HasBinning);
            else
                return DllCydaViaHR_64.McammHasBinning(CameraIndex, WishedBinning, ref HasBinning);
        }
        protected internal override int CydaVia_SetBinning(int CameraIndex, int Binning)
        {
            if (this.is64Bit == false)
                return DllCydaViaHR.McammSetBinning(CameraIndex, Binning);
            else
                return DllCydaViaHR_64.McammSetBinning(CameraIndex, Binning);
        }
        protected internal override int CydaVia_GetCurrentBinning(int CameraIndex, ref int Binning)
        {
            if (this.is64Bit == false)
                return DllCydaViaHR.McammGetCurrentBinning(CameraIndex, ref Binning);
            else
                return DllCydaViaHR_64.McammGetCurrentBinning(CameraIndex, ref Binning);
        }
        /// <summary>
        /// As with HasBinning, the support answer for WishedBpp arrives in HasBits, not in the
        /// result.
        /// </summary>
        protected internal override int CydaVia_HasBitsPerPixel(int CameraIndex, int WishedBpp, ref bool HasBits)
        {
            if (this.is64Bit == false)
                return DllCydaViaHR.McammHasBitsPerPixel(CameraIndex, WishedBpp, ref HasBits);
            else
                return DllCydaViaHR_64.McammHasBitsPerPixel(CameraIndex, WishedBpp, ref HasBits);
        }

        /// <summary>
        /// Returns the bits per pixel directly rather than through a ref argument.
        /// </summary>
        protected internal override int CydaVia_GetCurrentBitsPerPixel(int CameraIndex)
        {
            if (this.is64Bit == false)
                return DllCydaViaHR.McammGetCurrentBitsPerPixel(CameraIndex);
            else
                return DllCydaViaHR_64.McammGetCurrentBitsPerPixel(CameraIndex);
        }

        protected internal override int CydaVia_SetBitsPerPixel(int CameraIndex, int Bpp)
        {
            if (this.is64Bit == false)
                return DllCydaViaHR.McammSetBitsPerPixel(CameraIndex, Bpp);
            else
                return DllCydaViaHR_64.McammSetBitsPerPixel(CameraIndex, Bpp);
        }

        /// <summary>
        /// Width and height are filled through ref in one native call.
        /// </summary>
        protected internal override int CydaVia_GetCurrentDataSize(int CameraIndex, ref int width, ref int height)
        {
            if (this.is64Bit == false)
                return DllCydaViaHR.McammGetCurrentDataSize(CameraIndex, ref width, ref height);
            else
                return DllCydaViaHR_64.McammGetCurrentDataSize(CameraIndex, ref width, ref height);
        }

        /// <summary>
        /// Passes the caller's buffer pointer with its allocatedSize, plus callback and userParam,
        /// to the native acquisition. The caller owns the buffer and the delegate, and must keep
        /// the delegate reachable while native code may still call it, since a collected delegate
        /// cannot be called back.
        /// </summary>
        protected internal override int CydaVia_AcquisitionEx(int CameraIndex, IntPtr pImageData, int allocatedSize, DllCydaVia.ImageProcEx callback, IntPtr userParam)
        {
            if (this.is64Bit == false)
                return DllCydaViaHR.McammAcquisitionEx(CameraIndex, pImageData, allocatedSize, callback, userParam);
            else
                return DllCydaViaHR_64.McammAcquisitionEx(CameraIndex, pImageData, allocatedSize, callback, userParam);
        }
        /// <summary>
        /// Routes to the start routine of the chosen binding class and returns its status.
        /// </summary>
        protected internal override int CydaVia_StartFastAcquisition(int CameraIndex)
        {
            if (this.is64Bit == false)
                return DllCydaViaHR.McammStartFastAcquisition(CameraIndex);
            else
                return DllCydaViaHR_64.McammStartFastAcquisition(CameraIndex);
        }

        /// <summary>
        /// Routes to the abort routine of the chosen binding class and returns its status.
        /// </summary>
        protected internal override int CydaVia_AbortFastAcquisition(int CameraIndex)
        {
            if (this.is64Bit == false)
                return DllCydaViaHR.McammAbortFastAcquisition(CameraIndex);
            else
                return DllCydaViaHR_64.McammAbortFastAcquisition(CameraIndex);
        }

        /// <summary>
        /// Uses the same pointer-and-size pair as AcquisitionEx, and passes bStartNext through
        /// unchanged.
        /// </summary>
        protected internal override int CydaVia_IsFastAcquisitionReady(int CameraIndex, IntPtr pImageData, int allocatedSize, bool bStartNext)
        {
            if (this.is64Bit == false)
                return DllCydaViaHR.McammIsFastAcquisitionReady(CameraIndex, pImageData, allocatedSize, bStartNext);
            else
                return DllCydaViaHR_64.McammIsFastAcquisitionReady(CameraIndex, pImageData, allocatedSize, bStartNext);
        }

        /// <summary>
        /// The frame answer arrives in bhasframe, and the result is the native status.
        /// </summary>
        protected internal override int CydaVia_HasFrame(int CameraIndex, ref bool bhasframe)
        {
            if (this.is64Bit == false)
                return DllCydaViaHR.McammHasFrame(CameraIndex, ref bhasframe);
            else
                return DllCydaViaHR_64.McammHasFrame(CameraIndex, ref bhasframe);
        }

        /// <summary>
        /// The RECT is passed by ref, so the native library works on the caller's structure
        /// directly.
        /// </summary>
        protected internal override int CydaVia_GetCurrentFrameSize(int CameraIndex, ref NativeMethods.RECT prcSize)
        {
            if (this.is64Bit == false)
                return DllCydaViaHR.McammGetCurrentFrameSize(CameraIndex, ref prcSize);
            else
                return DllCydaViaHR_64.McammGetCurrentFrameSize(CameraIndex, ref prcSize);
        }

        /// <summary>
        /// Same by-ref RECT passing as the getter above.
        /// </summary>
        protected internal override int CydaVia_SetFrameSize(int CameraIndex, ref NativeMethods.RECT prcSize)
        {
            if (this.is64Bit == false)
                return DllCydaViaHR.McammSetFrameSize(CameraIndex, ref prcSize);
            else
                return DllCydaViaHR_64.McammSetFrameSize(CameraIndex, ref prcSize);
        }
        /// <summary>
        /// Takes three colour doubles like SetWhiteBalance below. The two reach different native
        /// functions, told apart only by name here.
        /// </summary>
        protected internal override int CydaVia_SetImageWhiteBalance(int cameraIndex, double red, double green, double blue)
        {
            if (this.is64Bit == false)
                return DllCydaViaHR.McammSetImageWhiteBalance(cameraIndex, red, green, blue);
            else
                return DllCydaViaHR_64.McammSetImageWhiteBalance(cameraIndex, red, green, blue);
        }
        /// <summary>
        /// Takes the same red, green and blue doubles as SetImageWhiteBalance, forwarded unchanged.
        /// </summary>
        protected internal override int CydaVia_SetWhiteBalance(int cameraIndex, double red, double green, double blue)
        {
            if (this.is64Bit == false)
                return DllCydaViaHR.McammSetWhiteBalance(cameraIndex, red, green, blue);
            else
                return DllCydaViaHR_64.McammSetWhiteBalance(cameraIndex, red, green, blue);
        }
        /// <summary>
        /// Red, green and blue are filled through ref in one native call.
        /// </summary>
        protected internal override int CydaVia_GetCurrentWhiteBalance(int cameraIndex, ref double red, ref double green, ref double blue)
        {
            if (this.is64Bit == false)
                return DllCydaViaHR.McammGetCurrentWhiteBalance(cameraIndex, ref red, ref green, ref blue);
            else
                return DllCydaViaHR_64.McammGetCurrentWhiteBalance(cameraIndex, ref red, ref green, ref blue);
        }
        /// <summary>
        /// Passes volt through unchanged; the getter below returns it through ref.
        /// </summary>
        protected internal override int CydaVia_SetBloomingVoltage(int cameraIndex, int volt)
        {
            if (this.is64Bit == false)
                return DllCydaViaHR.McammSetBloomingVoltage(cameraIndex, volt);
            else
                return DllCydaViaHR_64.McammSetBloomingVoltage(cameraIndex, volt);
        }
        protected internal override int CydaVia_GetBloomingVoltage(int cameraIndex, ref int volt)
        {
            if (this.is64Bit == false)
                return DllCydaViaHR.McammGetBloomingVoltage(cameraIndex, ref volt);
            else
                return DllCydaViaHR_64.McammGetBloomingVoltage(cameraIndex, ref volt);
        }
        /// <summary>
        /// The enable flag is forwarded unchanged, and the query below reports it through ref.
        /// </summary>
        protected internal override int CydaVia_EnableColorProcessing(int cameraIndex, bool enable)
        {
            if (this.is64Bit == false)
                return DllCydaViaHR.McammEnableColorProcessing(cameraIndex, enable);
            else
                return DllCydaViaHR_64.McammEnableColorProcessing(cameraIndex, enable);
        }
        protected internal override int CydaVia_IsColorProcessingEnabled(int cameraIndex, ref bool enable)
        {
            if (this.is64Bit == false)
                return DllCydaViaHR.McammIsColorProcessingEnabled(cameraIndex, ref enable);
            else
                return DllCydaViaHR_64.McammIsColorProcessingEnabled(cameraIndex, ref enable);
        }
        /// <summary>
        /// Three colour doubles, forwarded unchanged like the white-balance calls.
        /// </summary>
        protected internal override int CydaVia_SetColorSaturation(int cameraIndex, double red, double green, double blue)
        {
            if (this.is64Bit == false)
                return DllCydaViaHR.McammSetColorSaturation(cameraIndex, red, green, blue);
            else
                return DllCydaViaHR_64.McammSetColorSaturation(cameraIndex, red, green, blue);
        }
        /// <summary>
        /// Enable, polarity and query each map one-to-one onto a native function of the chosen
        /// binding class.
        /// </summary>
        protected internal override int CydaVia_EnableHardwareTrigger(int cameraIndex, bool enable)
        {
            if (this.is64Bit == false)
                return DllCydaViaHR.McammEnableHardwareTrigger(cameraIndex, enable);
            else
                return DllCydaViaHR_64.McammEnableHardwareTrigger(cameraIndex, enable);
        }
        protected internal override int CydaVia_SetHardwareTriggerPolarity(int cameraIndex, bool invert)
        {
            if (this.is64Bit == false)
                return DllCydaViaHR.McammSetHardwareTriggerPolarity(cameraIndex, invert);
            else
                return DllCydaViaHR_64.McammSetHardwareTriggerPolarity(cameraIndex, invert);
        }
        protected internal override int CydaVia_IsHardwareTriggerEnabled(int cameraIndex, ref bool enable)
        {
            if (this.is64Bit == false)
                return DllCydaViaHR.McammIsHardwareTriggerEnabled(cameraIndex, ref enable);
            else
                return DllCydaViaHR_64.McammIsHardwareTriggerEnabled(cameraIndex, ref enable);
        }
        protected internal override int CydaVia_SetShutterDelay(int cameraIndex, int openDelay, int closeDelay, int exposureTime)
        {
            if (this.is64Bit == false)
                return DllCydaViaHR.McammSetShutterDelay(cameraIndex, openDelay, closeDelay);
            else
                return DllCydaViaHR_64.McammSetShutterDelay(cameraIndex, openDelay, closeDelay);
        }
        /// <summary>
        /// Both delays come back through ref from a single native call.
        /// </summary>
        protected internal override int CydaVia_GetCurrentShutterDelay(int cameraIndex, ref int openDelay, ref int closeDelay)
        {
            if (this.is64Bit == false)
                return DllCydaViaHR.McammGetCurrentShutterDelay(cameraIndex, ref openDelay, ref closeDelay);
            else
                return DllCydaViaHR_64.McammGetCurrentShutterDelay(cameraIndex, ref openDelay, ref closeDelay);
        }
        /// <summary>
        /// autouse and invert pass through unchanged to the native shutter control.
        /// </summary>
        protected internal override int CydaVia_ShutterControl(int cameraIndex, bool autouse, bool invert)
        {
            if (this.is64Bit == false)
                return DllCydaViaHR.McammShutterControl(cameraIndex, autouse, invert);
            else
                return DllCydaViaHR_64.McammShutterControl(cameraIndex, autouse, invert);
        }
        /// <summary>
        /// callback and userParam pass through as in AcquisitionEx, with the same need to keep the
        /// delegate reachable while the calculation can still call it.
        /// </summary>
        protected internal override int CydaVia_CalculateBlackRefEx(int cameraIndex, DllCydaVia.ImageProcEx callback, IntPtr userParam)
        {
            if (this.is64Bit == false)
                return DllCydaViaHR.McammCalculateBlackRefEx(cameraIndex, callback, userParam);
            else
                return DllCydaViaHR_64.McammCalculateBlackRefEx(cameraIndex, callback, userParam);
        }
        /// <summary>
        /// The caller supplies the byte array and byteSize; byteSize is passed as given and not
        /// derived from reference.Length, so the two must agree.
        /// </summary>
        protected internal override int CydaVia_SaveBlackRef(int cameraIndex, byte[] reference, int byteSize)
        {
            if (this.is64Bit == false)
                return DllCydaViaHR.McammSaveBlackRef(cameraIndex, reference, byteSize);
            else
                return DllCydaViaHR_64.McammSaveBlackRef(cameraIndex, reference, byteSize);
        }

        /// <summary>
        /// Same array-and-size pairing as SaveBlackRef, passed through unchanged.
        /// </summary>
        protected internal override int CydaVia_RestoreBlackRef(int cameraIndex, byte[] reference, int byteSize)
        {
            if (this.is64Bit == false)
                return DllCydaViaHR.McammRestoreBlackRef(cameraIndex, reference, byteSize);
            else
                return DllCydaViaHR_64.McammRestoreBlackRef(cameraIndex, reference, byteSize);
        }
        /// <summary>
        /// Switches the black reference with a single flag; the getter below reports it through
        /// ref.
        /// </summary>
        protected internal override int CydaVia_SetBlackRef(int cameraIndex, bool enable)
        {
            if (this.is64Bit == false)
                return DllCydaViaHR.McammSetBlackRef(cameraIndex, enable);
            else
                return DllCydaViaHR_64.McammSetBlackRef(cameraIndex, enable);
        }
        protected internal override int CydaVia_GetCurrentBlackRef(int cameraIndex, ref bool getBlackReference)
        {
            if (this.is64Bit == false)
                return DllCydaViaHR.McammGetCurrentBlackRef(cameraIndex, ref getBlackReference);
            else
                return DllCydaViaHR_64.McammGetCurrentBlackRef(cameraIndex, ref getBlackReference);
        }
        /// <summary>
        /// Uses the same callback and userParam passing as CalculateBlackRefEx.
        /// </summary>
        protected internal override int CydaVia_CalculateWhiteRefEx(int cameraIndex, DllCydaVia.ImageProcEx callback, IntPtr userParam)
        {
            if (this.is64Bit == false)
                return DllCydaViaHR.McammCalculateWhiteRefEx(cameraIndex, callback, userParam);
            else
                return DllCydaViaHR_64.McammCalculateWhiteRefEx(cameraIndex, callback, userParam);
        }
        protected internal override int CydaVia_SetWhiteRef(int cameraIndex, bool enable)
        {
            if (this.is64Bit == false)
                return DllCydaViaHR.McammSetWhiteRef(cameraIndex, enable);
            else
                return DllCydaViaHR_64.McammSetWhiteRef(cameraIndex, enable);
        }
        protected internal override int CydaVia_GetCurrentWhiteRef(int cameraIndex, ref bool getWhiteReference)
        {
            if (this.is64Bit == false)
                return DllCydaViaHR.McammGetCurrentWhiteRef(cameraIndex, ref getWhiteReference);
            else
                return DllCydaViaHR_64.McammGetCurrentWhiteRef(cameraIndex, ref getWhiteReference);
        }
        /// <summary>
        /// Routes to the native McammHasWhiteRef function; the answer comes back through
        /// hasWhiteReference.
        /// </summary>
        protected internal override int CydaVia_HasWhiteTable(int cameraIndex, ref bool hasWhiteReference)
        {
            if (this.is64Bit == false)
                return DllCydaViaHR.McammHasWhiteRef(cameraIndex, ref hasWhiteReference);
            else
                return DllCydaViaHR_64.McammHasWhiteRef(cameraIndex, ref hasWhiteReference);
        }
        /// <summary>
        /// table is a raw pointer to memory the caller allocates and frees; the wrapper passes it
        /// on without copying.
        /// </summary>
        protected internal override int CydaVia_SetWhiteTable(int cameraIndex, IntPtr table)
        {
            if (this.is64Bit == false)
                return DllCydaViaHR.McammSetWhiteTable(cameraIndex, table);
            else
                return DllCydaViaHR_64.McammSetWhiteTable(cameraIndex, table);
        }
        /// <summary>
        /// Takes the same caller-owned pointer as SetWhiteTable, passed on without copying.
        /// </summary>
        protected internal override int CydaVia_GetWhiteTable(int cameraIndex, IntPtr table)
        {
            if (this.is64Bit == false)
                return DllCydaViaHR.McammGetWhiteTable(cameraIndex, table);
            else
                return DllCydaViaHR_64.McammGetWhiteTable(cameraIndex, table);
        }
        /// <summary>
        /// The enable flag reaches the native library unchanged.
        /// </summary>
        protected internal override int CydaVia_Enable8bitCompression(int cameraIndex, bool enable)
        {
            if (this.is64Bit == false)
                return DllCydaViaHR.McammEnable8bitCompression(cameraIndex, enable);
            else
                return DllCydaViaHR_64.McammEnable8bitCompression(cameraIndex, enable);
        }
        #endregion
    }
}
