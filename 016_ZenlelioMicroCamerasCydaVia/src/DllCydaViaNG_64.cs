/*
 * Declares the 64-bit native camera library's entry points as static P/Invoke methods, all bound
 * by name to the single DLL in CameraDllName, plus one managed helper built on top of them. Each
 * import returns the library's int status code, and most read values back through ref parameters
 * that the caller supplies, so callers check the returned code before trusting those outputs.
 * Callback delegates, the camera info struct and RECT come from DllCydaVia and NativeMethods, and
 * any delegate handed to native code must be kept referenced by the caller for as long as the
 * library may invoke it, or the garbage collector can reclaim it. Image buffers passed as IntPtr
 * belong to the caller and go in together with their allocated byte size.
 */
using System;
using System.Runtime.InteropServices;
using Zenlelio.Micro.Win32;

namespace Zenlelio.Micro.Cameras.CydaVia
{
    /// <summary>
    /// Temporary 64bit DLL class to use until CydaVia API 2.2 has been released
    /// </summary>
    public class DllCydaViaNG_64
    {
        /// <summary>
        /// name of the CydaVia 64 bit DLL
        /// </summary>
        public const string CameraDllName = "axcam64.dll";

        #region Imports

        /// <summary>
        /// Camera management library initialization
        /// </summary>
        /// <param name="ipOnly">The ip only.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammLibInit(bool ipOnly);

        /// <summary>
        /// Camera management library termination
        /// </summary>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammLibTerm();

        /// <summary>
        /// Gets number of cameras.
        /// </summary>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McamGetNumberofCameras();

        /// <summary>
        /// Camera initialization
        /// </summary>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McamInit();

        /// <summary>
        /// Camera initialization.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammInit(int cameraIndex);

        /// <summary>
        /// Use this function to setup a custom bus reset callback.
        /// </summary>
        /// <param name="callback">The callback.</param>
        /// <param name="userParam">The user param.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McamSetBusresetCallback(DllCydaVia.BusresetProc callback, IntPtr userParam);

        /// <summary>
        /// Returns static information about a camera.
        /// (e.g. available pixel widths, available exposure time range).
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="camInfo">The cam info.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammInfo(int cameraIndex, ref DllCydaVia.SMCAMINFO camInfo);

        /// <summary>
        /// Camera Shutdown.
        /// </summary>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McamClose();

        /// <summary>
        /// Camera Shutdown.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammClose(int cameraIndex);

        /// <summary>
        /// Do not present error dialogs to the user.
        /// </summary>
        /// <param name="enable">if set to <c>true</c> [enable].</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McamSetErrorMessages(bool enable);

        /// <summary>
        /// Gets pair of minimum and maximum achievable exposure times in microseconds.
        /// If exposure time is fixed all 3 values are equal
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="min">The min.</param>
        /// <param name="max">The max.</param>
        /// <param name="inc">The inc.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammGetExposureRange(int cameraIndex, ref int min, ref int max, ref int inc);

        /// <summary>
        /// Asks the camera to set current exposure value to "microseconds".
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="microseconds">The microseconds.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammSetExposure(int cameraIndex, int microseconds);

        /// <summary>
        /// Returns current exposure time in microseconds.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="microseconds">The microseconds.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammGetCurrentExposure(int cameraIndex, ref int microseconds);


        /// <summary>
        /// Gets number of available resolutions.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammGetNumberOfResolutions(int cameraIndex);

        /// <summary>
        /// Gets the resolution values.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="index">The index.</param>
        /// <param name="width">The width.</param>
        /// <param name="heigth">The heigth.</param>
        /// <param name="mode">The mode.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammGetResolutionValues(int cameraIndex, int index, ref int width, ref int heigth, ref int mode);

        /// <summary>
        /// Asks the camera to set resolution to "resolution" width value.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="resolution">The resolution.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammSetResolution(int cameraIndex, int resolution);

        /// <summary>
        /// Returns current resolution width.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammGetCurrentResolution(int cameraIndex);


        /// <summary>
        /// Returns if the camera supports a given sensor binning (true) or not (false).
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="wishedBinning">The wished binning.</param>
        /// <param name="hasBinning">The has binning.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammHasBinning(int cameraIndex, int wishedBinning, ref bool hasBinning);

        /// <summary>
        /// Asks the camera to set sensor binning "binning".
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="binning">The binning.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammSetBinning(int cameraIndex, int binning);

        /// <summary>
        /// Asks the camera to return current sensor binning.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="binning">The binning.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammGetCurrentBinning(int cameraIndex, ref int binning);

        /// <summary>
        /// Asks the camera to know if it can set the required bits per pixel (MCAM_BITS_PER_PIXEL_8, MCAM_BITS_PER_PIXEL_10, MCAM_BITS_PER_PIXEL_12, MCAM_BITS_PER_PIXEL_14)
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="wishedBpp">The bits per pixel to test</param>
        /// <param name="hasBits">bits per pixel is supported or not</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammHasBitsPerPixel(int cameraIndex, int wishedBpp, ref bool hasBits);
        
        /// <summary>
        /// Asks the camera to return current bits per pixel value
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammGetCurrentBitsPerPixel(int cameraIndex);


        /// <summary>
        /// Asks the camera to set bits per pixel to "bpp" (e.g. 8, 10, 12 or 14 Bit).
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="bpp">The BPP.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammSetBitsPerPixel(int cameraIndex, int bpp);

        /// <summary>
        /// Asks the camera to give the dimension of its current image.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammGetCurrentDataSize(int cameraIndex, ref int width, ref int height);

        /// <summary>
        /// Transfers currently acquired frame to image memory.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="imageDataPtr">Pointer to frame.</param>
        /// <param name="allocatedSize">Size of the allocated image buffer.</param>
        /// <param name="callback">Callback to process</param>
        /// <param name="userParam">The user param.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammAcquisitionEx(int cameraIndex, IntPtr imageDataPtr, int allocatedSize, DllCydaVia.ImageProcEx callback, IntPtr userParam);

        /// <summary>
        /// Stops the currently running acquisition with repetition. The call ends before stopping the acquisition and returns after termination.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammStopCurrentAcquisition(long cameraIndex);

        /// <summary>
        /// Starts a fast acquisition without buffering.
        /// After calling this routine McamGetIPImage manages all further requests,
        /// until newly calling McamAbortFastAcquisition or McamReady is returning TRUE.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammStartFastAcquisition(int cameraIndex);

        /// <summary>
        /// Aborts a fast acquisition.
        /// Use this function to restart the fast acquisition, e.g., to trigger the camera.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammAbortFastAcquisition(int cameraIndex);

        /// <summary>
        /// Indicates that the last image acquisition is terminated.
        /// After this procedure returns true, the data are available in the buffer.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="imageDataPtr">The image data PTR.</param>
        /// <param name="allocatedSize">Size of the allocated image buffer</param>
        /// <param name="startNext">The start next.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammIsFastAcquisitionReady(int cameraIndex, IntPtr imageDataPtr, int allocatedSize, bool startNext);

        #region McammGetIPInfo

        /// <summary>
        /// Bilinear demosaicing for Bayer pattern filter images, background subtraction .
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="context">The context.</param>
        /// <param name="contextByteSize">Size of the context byte.</param>
        /// <param name="callback">The callback.</param>
        /// <param name="imageByteSize">Size of the image byte.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammGetIPInfo(int cameraIndex, ref IntPtr context, ref int contextByteSize, DllCydaVia.ContinuousCallbackProc callback, ref int imageByteSize);

        #endregion

        /// <summary>
        /// Bilinear demosaicing for Bayer pattern filter images, background subtraction .
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="imageData">The image data.</param>
        /// <param name="imageDataToProcess">The image data to process.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammExecuteIPFunction(IntPtr context, IntPtr imageData, IntPtr imageDataToProcess);


        /// <summary>
        /// Sets an exposure sequence (e.g. 50ms, 100ms and 50ms).
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="lengthOfSequence">Length of the sequence.</param>
        /// <param name="microseconds">The microseconds.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammSetExposureSequence(int cameraIndex, int lengthOfSequence, IntPtr microseconds);


        /// <summary>
        /// Starts continuous acquisition without buffering.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="priority">Priority flags: MCAM_CONTINUOUS_CAPTURE_FRAME_TIMER_PRIORITY etc.</param>
        /// <param name="userParam">The user param.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammStartContinuousAcquisition(int cameraIndex, int priority, IntPtr userParam);


        /// <summary>
        /// Stops the continuous acquisition which must have been started
        /// with McammStartContinuousAcquisition(...).
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammStopContinuousAcquisition(int cameraIndex);

        /// <summary>
        /// Asks camera to indicate whether at least one more frame is available in image buffer
        /// (latest frame available or happening to arrive now).
        /// Acquisition must have been started with McammStartContinuousAcquisition(...).
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="hasFrame">The has frame.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammHasFrame(int cameraIndex, ref bool hasFrame);


        /// <summary>
        /// Retreives the size of one frame (rectangle in pixels) depending on the current state of camera equipment.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="prcSize">Size of the PRC.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammGetCurrentFrameSize(int cameraIndex, ref NativeMethods.RECT prcSize);

        /// <summary>
        /// Asks the camera to set the size of one frame (rectangle in mm/100).
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="prcSize">Size of the PRC.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammSetFrameSize(int cameraIndex, ref NativeMethods.RECT prcSize);


        /// <summary>
        /// Returns which (full) frame size will result from setting the given frame (partly frame)
        /// when the pixels of the full frame shall be mergeable by the given binning factor.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="frame">The frame.</param>
        /// <param name="binning">The binning.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammValidateFrameSize(int cameraIndex, ref NativeMethods.RECT frame, int binning);

        #region McammCreateImagingParameters

        #region McammSetImageWhiteBalance

        /// <summary>
        /// Sets image correctionvalues for white balance adjustments.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="red">The red.</param>
        /// <param name="green">The green.</param>
        /// <param name="blue">The blue.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammSetImageWhiteBalance(int cameraIndex, double red, double green, double blue);

        #endregion


        #region McammSetWhiteBalance

        /// <summary>
        /// Sets the color barances for cameras with custom white balance.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="red">The red.</param>
        /// <param name="green">The green.</param>
        /// <param name="blue">The blue.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammSetWhiteBalance(int cameraIndex, double red, double green, double blue);

        #endregion

        #region McammGetCurrentWhiteBalance

        /// <summary>
        /// Gets the current setting for white balance in custom mode.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="red">The red.</param>
        /// <param name="green">The green.</param>
        /// <param name="blue">The blue.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammGetCurrentWhiteBalance(int cameraIndex, ref double red, ref double green, ref double blue);

        #endregion McammGetCurrentWhiteBalance

        #region McammGetPredefinedWhiteBalanceValues

        /// <summary>
        /// Gets the predefined white balance values.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="colorTemperature">The color temperature.</param>
        /// <param name="red">The red.</param>
        /// <param name="green">The green.</param>
        /// <param name="blue">The blue.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammGetPredefinedWhiteBalanceValues(int cameraIndex, int colorTemperature, ref double red, ref double green, ref double blue);


        #endregion

        #region McammSetPredefinedWhiteBalance

        /// <summary>
        /// Uses the predefined white balance modes.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="colorTemperature">The color temperature.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammSetPredefinedWhiteBalance(int cameraIndex, int colorTemperature);

        #endregion

        #region McammGetBloomingVoltage

        /// <summary>
        /// Gets the current blooming voltage.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="volt">The volt.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammGetBloomingVoltage(int cameraIndex, ref int volt);

        #endregion


        #region McammSetBloomingVoltage

        /// <summary>
        /// Sets the blooming voltage to a defined value.
        /// Disable blooming by setting a negative value or values above the limit defined in McammInfo.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="volt">The volt.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammSetBloomingVoltage(int cameraIndex, int volt);

        #endregion


        #region McammEnableColorProcessing

        /// <summary>
        /// Enables or disables color processing. If enabled, color processing is
        /// performed on the fly whenever a frame is read from the Bayer filter chip into memory and
        /// this processed frame can be asked for by McamGetCurrentFrame. If disabled, only the pure
        /// data from the chip, without color enhancements are read into frame buffer.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="enable">if set to <c>true</c> [enable].</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammEnableColorProcessing(int cameraIndex, bool enable);

        #endregion

        #region McammIsColorProcessingEnabled

        /// <summary>
        /// Gets a value indicating whether color processing is enabled.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="enable">The enable.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammIsColorProcessingEnabled(int cameraIndex, ref bool enable);

        #endregion


        #region McammSetColorSaturation

        /// <summary>
        /// Sets the color saturation.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="red">The red.</param>
        /// <param name="green">The green.</param>
        /// <param name="blue">The blue.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammSetColorSaturation(int cameraIndex, double red, double green, double blue);

        #endregion

        #endregion McammCreateImagingParameters

        #region McammEnableHardwareTrigger

        /// <summary>
        /// Enables the hardware trigger mode.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="enable">if set to <c>true</c> [enable].</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammEnableHardwareTrigger(int cameraIndex, bool enable);


        #endregion


        #region McammSetHardwareTriggerPolarity

        /// <summary>
        /// Sets the hardware trigger polarity (normally high frame part is dark).
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="invert">if set to <c>true</c> [invert].</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammSetHardwareTriggerPolarity(int cameraIndex, bool invert);


        #endregion

        #region McammIsHardwareTriggerEnabled

        /// <summary>
        /// Gets a value indicating whether hardware triggering is enabled.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="enable">The enable.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammIsHardwareTriggerEnabled(int cameraIndex, ref bool enable);

        #endregion

        #region McammSetShutterDelay

        /// <summary>
        /// If you have a mechanical shutter connected to the camera you can specify
        /// the delay while acquiring images.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="openDelay">The open delay.</param>
        /// <param name="closeDelay">The close delay.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammSetShutterDelay(int cameraIndex, int openDelay, int closeDelay);

        #endregion



        #region McammGetCurrentShutterDelay

        /// <summary>
        /// Gets the current shutter delay.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="openDelay">The open delay.</param>
        /// <param name="closeDelay">The close delay.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammGetCurrentShutterDelay(int cameraIndex, ref int openDelay, ref int closeDelay);


        #endregion

        #region McammShutterControl

        /// <summary>
        /// Enables the use of a shutter and the polarity of the control signal.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="autouse">if set to <c>true</c> [autouse].</param>
        /// <param name="invert">if set to <c>true</c> [invert].</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammShutterControl(int cameraIndex, bool autouse, bool invert);


        #endregion

        #region McammSetHardwareTriggerMode

        /// <summary>
        /// Sets the Hardware trigger mode.
        /// </summary>
        /// <param name="cameraindex">Index of the camera.</param>
        /// <param name="edge">if set to <c>true</c> [edge].</param>
        /// <param name="debounce">if set to <c>true</c> [debounce].</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammSetHardwareTriggerMode(int cameraindex, bool edge, bool debounce);

        #endregion McammSetHardwareTriggerMode

        #region McammCalculateBlackRefEx

        /// <summary>
        /// Performs a callback with the Black Reference image.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="callBack">The call back.</param>
        /// <param name="userParam">The user param.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammCalculateBlackRefEx(int cameraIndex, DllCydaVia.ImageProcEx callBack, IntPtr userParam);
        #endregion McammCalculateBlackRef

        #region McammSaveBlackRef

        /// <summary>
        /// Saves the calculated Black Reference image to the camera or a file.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="reference">The reference.</param>
        /// <param name="byteSize">Size of the byte.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammSaveBlackRef(int cameraIndex, [MarshalAs(UnmanagedType.LPArray)] byte[] reference, int byteSize);

        #endregion

        #region McammRestoreBlackRef

        /// <summary>
        /// Restores the Black Reference image from the camera or a file.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="reference">The reference.</param>
        /// <param name="byteSize">Size of the byte.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammRestoreBlackRef(int cameraIndex, [MarshalAs(UnmanagedType.LPArray)] byte[] reference, int byteSize);


        #endregion

        #region McammSetBlackRef

        /// <summary>
        /// Enables the using of the Black Reference image during an acquisition.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="enable">if set to <c>true</c> [enable].</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammSetBlackRef(int cameraIndex, bool enable);


        #endregion

        #region McammGetCurrentBlackRef

        /// <summary>
        /// Gets a value indicating whether the current Black Reference used.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="getBlackReference">if set to <c>true</c> [get black reference].</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammGetCurrentBlackRef(int cameraIndex, ref bool getBlackReference);

        #endregion

        #region McammGetBlackReferenceDataSize

        /// <summary>
        /// Gets the size of the required memory for the calculated black reference.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="size">The size.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammGetBlackReferenceDataSize(int cameraIndex, ref int size);

        #endregion

        #region McammCalculateWhiteRefEx

        /// <summary>
        /// Performs a callback with the White Reference image.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="callBack">The call back.</param>
        /// <param name="userParam">The user param.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammCalculateWhiteRefEx(int cameraIndex, DllCydaVia.ImageProcEx callBack, IntPtr userParam);


        #endregion

        #region McammSetWhiteRef

        /// <summary>
        /// Enables the use of the White Reference image during acquisition.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="enable">if set to <c>true</c> [enable].</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammSetWhiteRef(int cameraIndex, bool enable);

        #endregion

        #region McammGetCurrentWhiteRef

        /// <summary>
        /// Gets a value indicating whether the current White Reference used.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="getWhiteReference">if set to <c>true</c> [get white reference].</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammGetCurrentWhiteRef(int cameraIndex, ref bool getWhiteReference);


        #endregion

        #region McammHasWhiteRef

        /// <summary>
        /// Checks if the camera provides a White Reference set.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="hasWhiteReference">if set to <c>true</c> [has white reference].</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammHasWhiteRef(int cameraIndex, ref bool hasWhiteReference);


        #endregion

        #region McammSetWhiteTable

        /// <summary>
        /// Calculates the new table and activates it.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="table">The table.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammSetWhiteTable(int cameraIndex, IntPtr table);


        #endregion

        #region McammGetWhiteTable

        /// <summary>
        /// Gets the WhiteTable
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="table">The table.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammGetWhiteTable(int cameraIndex, IntPtr table);


        #endregion

        #region McammGetWhiteReferenceDataSize

        /// <summary>
        /// Gets the size of the required memory to calculate a White Reference.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="size">The size.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammGetWhiteReferenceDataSize(int cameraIndex, ref int size);

        #endregion

        #region McammGetNumberOfParameterSets

        /// <summary>
        /// Gets the number of parameter sets.
        /// </summary>
        /// <param name="cameraindex">Index of the camera.</param>
        /// <param name="number">The number.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammGetNumberOfParameterSets(int cameraindex, ref int number);


        #endregion

        #region McammSetSelectedParameterSet

        /// <summary>
        /// Sets the selected parameter set. This value is also used as listindex destination value for copying for example.
        /// </summary>
        /// <param name="cameraindex">Index of the camera.</param>
        /// <param name="selector">The selector.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammSetSelectedParameterSet(int cameraindex, int selector);


        #endregion

        #region McammGetSelectedParameterSet

        /// <summary>
        /// Gets the selected parameter set (selected index).
        /// </summary>
        /// <param name="cameraindex">Index of the camera.</param>
        /// <param name="selector">The selector.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammGetSelectedParameterSet(int cameraindex, ref int selector);


        #endregion

        #region McammSetActiveParameterSet

        /// <summary>
        /// Sets the active parameter set.
        /// </summary>
        /// <param name="cameraindex">Index of the camera.</param>
        /// <param name="selector">The selector.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammSetActiveParameterSet(int cameraindex, int selector);


        #endregion

        #region McammGetActiveParameterSet

        /// <summary>
        /// Gets the active parameter set.
        /// </summary>
        /// <param name="cameraindex">Index of the camera.</param>
        /// <param name="selector">The selector.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammGetActiveParameterSet(int cameraindex, ref int selector);


        #endregion

        #region McammCopyParameterSet

        /// <summary>
        /// Copies all settings from source to destination.
        /// </summary>
        /// <param name="cameraindex">Index of the camera.</param>
        /// <param name="sourceSelector">The source selector.</param>
        /// <param name="destinationSelector">The destination selector.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammCopyParameterSet(int cameraindex, int sourceSelector, int destinationSelector);


        #endregion

        #region McammSetParameterSetCount

        /// <summary>
        /// Sets the active parameter set count.
        /// </summary>
        /// <param name="cameraindex">Index of the camera.</param>
        /// <param name="count">The count.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammSetParameterSetCount(int cameraindex, int count);


        #endregion

        #region McammGetNumberOfPixelClocks

        /// <summary>
        /// Gets the number of pixel clocks    .
        /// </summary>
        /// <param name="cameraindex">Index of the camera.</param>
        /// <param name="number">The number.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammGetNumberOfPixelClocks(int cameraindex, ref int number);


        #endregion

        #region McammSetPixelClock

        /// <summary>
        /// Sets the pixel clock.
        /// </summary>
        /// <param name="cameraindex">Index of the camera.</param>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammSetPixelClock(int cameraindex, int index);


        #endregion

        #region McammGetCurrentPixelClock

        /// <summary>
        /// Gets the current pixel clock.
        /// </summary>
        /// <param name="cameraindex">Index of the camera.</param>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammGetCurrentPixelClock(int cameraindex, ref int index);


        #endregion

        #region McammGetPixelClockValue

        /// <summary>
        /// Gets the pixel clock value.
        /// </summary>
        /// <param name="cameraindex">Index of the camera.</param>
        /// <param name="index">The index.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammGetPixelClockValue(int cameraindex, int index, ref int value);

        #endregion

        #region McammGetCurrentImageDataSize

        /// <summary>
        /// Gets the current size of the image data.
        /// </summary>
        /// <param name="cameraindex">The index of the camera.</param>
        /// <param name="size">The size.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammGetCurrentImageDataSize(int cameraindex, ref int size);


        #endregion

        #region McammGetCurrentRawImageDataSize

        /// <summary>
        /// Gets the size of the current raw size data.
        /// </summary>
        /// <param name="cameraindex">The index of the camera.</param>
        /// <param name="size">The size.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammGetCurrentRawImageDataSize(int cameraindex, ref int size);

        #endregion

        #region McammGetMaxImageDataSize

        /// <summary>
        /// Gets the size of the maximum image data. Buffer for McammAcquisition function
        /// </summary>
        /// <param name="cameraindex">The index of the camera.</param>
        /// <param name="size">The size.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammGetMaxImageDataSize(int cameraindex, ref int size);

        #endregion

        /// <summary>
        /// Reads the analog gain.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="logGain">The log gain.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammReadAnalogGain(int cameraIndex, ref int logGain);

        /// <summary>
        /// Writes the analog gain.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="logGain">The log gain.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammWriteAnalogGain(int cameraIndex, int logGain);

        #region McammCreateImageDataBuffer

        /// <summary>
        /// Creates an Image Data Buffer for Callback Operation
        /// use McamAcquisitionEx
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="length">The length.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammCreateImageDataBuffer(ref IntPtr buffer, int length);


        #endregion

        #region McammDeleteImageDataBuffer

        /// <summary>
        /// Deleted the buffer
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammDeleteImageDataBuffer(ref IntPtr buffer);


        #endregion

        #region McammSetFrameDelay

        /// <summary>
        /// Sets the frame delay.
        /// </summary>
        /// <param name="cameraindex">Index of the camera.</param>
        /// <param name="microseconds">The microseconds.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammSetFrameDelay(int cameraindex, int microseconds);


        #endregion

        #region McammSetFrameTime

        /// <summary>
        /// Sets the frame time.
        /// </summary>
        /// <param name="cameraindex">Index of the camera.</param>
        /// <param name="microseconds">The microseconds.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammSetFrameTime(int cameraindex, long microseconds);


        #endregion

        #region McammGetCurrentReadouttime

        /// <summary>
        /// Gets the current readouttime.
        /// </summary>
        /// <param name="cameraindex">Index of the camera.</param>
        /// <param name="microseconds">The microseconds.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammGetCurrentReadouttime(int cameraindex, ref int microseconds);

        #endregion McammGetCurrentReadouttime

        #region McammHasSensorTaps

        /// <summary>
        /// Checks whether a camera has sensor taps.
        /// </summary>
        /// <param name="cameraindex">Index of the camera.</param>
        /// <param name="right">if set to <c>true</c> [right].</param>
        /// <param name="bottom">if set to <c>true</c> [bottom].</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammHasSensorTaps(int cameraindex, ref bool right, ref bool bottom);


        #endregion McammHasSensorTaps

        #region McammCurrentUsedSensorTaps

        /// <summary>
        /// Gets the state of the sensor taps
        /// </summary>
        /// <param name="cameraindex">Index of the camera.</param>
        /// <param name="right">if set to <c>true</c> [right].</param>
        /// <param name="bottom">if set to <c>true</c> [bottom].</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammCurrentUsedSensorTaps(int cameraindex, ref bool right, ref bool bottom);


        #endregion

        #region McammUseSensorTaps

        /// <summary>
        /// Sets the sensor taps
        /// </summary>
        /// <param name="cameraindex">Index of the camera.</param>
        /// <param name="right">if set to <c>true</c> [right].</param>
        /// <param name="bottom">if set to <c>true</c> [bottom].</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammUseSensorTaps(int cameraindex, bool right, bool bottom);


        #endregion

        #region McammHasReadoutMode

        /// <summary>
        /// Checks whether a camera has readout mode.
        /// </summary>
        /// <param name="cameraindex">Index of the camera.</param>
        /// <param name="mode">The mode.</param>
        /// <param name="isAvailable">The is available.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammHasReadoutMode(int cameraindex, int mode, ref bool isAvailable);


        #endregion McammHasReadoutMode

        #region McammGetCurrentReadoutMode

        /// <summary>
        /// Gets the current readout mode.
        /// </summary>
        /// <param name="cameraindex">Index of the camera.</param>
        /// <param name="mode">The mode.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammGetCurrentReadoutMode(int cameraindex, ref int mode);


        #endregion

        #region McammSetReadoutMode

        /// <summary>
        /// Sets the readout mode.
        /// </summary>
        /// <param name="cameraindex">Index of the camera.</param>
        /// <param name="mode">The mode.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammSetReadoutMode(int cameraindex, int mode);


        #endregion McammSetReadoutMode

        #region McammGetCurrentAntiGlowMode

        /// <summary>
        /// Gets the state of the anti glow mode (0/1).
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="enableOnEdgeTriggermode">The enable on edge triggermode.</param>
        /// <param name="enableOnLevelTrigger">The enable on level trigger.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammGetCurrentAntiGlowMode(int cameraIndex, ref int enableOnEdgeTriggermode, ref int enableOnLevelTrigger);

        #endregion


        #region McammSetAntiGlowMode

        /// <summary>
        /// Sets the anti glow mode for edge and level triggering (0/1)
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="enableOnEdgeTrigger">The enable on edge trigger.</param>
        /// <param name="enableOnLevelTrigger">The enable on level trigger.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammSetAntiGlowMode(int cameraIndex, int enableOnEdgeTrigger, int enableOnLevelTrigger);


        #endregion

        #region McammSetPowerState

        /// <summary>
        /// Sets the power state.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="powerOn">if set to <c>true</c> [power on].</param>
        /// <param name="autoPower">if set to <c>true</c> [automatic power].</param>
        /// <param name="forceCooling">if set to <c>true</c> [force cooling].</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammSetPowerState(int cameraIndex, bool powerOn, bool autoPower, bool forceCooling);

        #endregion

        #region McammGetPowerState

        /// <summary>
        /// Gets the power state.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="powerOn">if set to <c>true</c> [power on].</param>
        /// <param name="autoPower">if set to <c>true</c> [automatic power].</param>
        /// <param name="forceCooling">if set to <c>true</c> [force cooling].</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammGetPowerState(int cameraIndex, ref bool powerOn, ref bool autoPower, ref bool forceCooling);
        #endregion

        #region McammGetCurrentPowerState

        /// <summary>
        /// Gets the current power state.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="powerOn">if set to <c>true</c> [power on].</param>
        /// <param name="autoPower">if set to <c>true</c> [automatic power].</param>
        /// <param name="forceCooling">if set to <c>true</c> [force cooling].</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammGetCurrentPowerState(int cameraIndex, ref bool powerOn, ref bool autoPower, ref bool forceCooling);

        #endregion

        /// <summary>
        /// Sets the sensor temperature.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="degrees">The degrees.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammSetSensorTemperature(int cameraIndex, int degrees);

        #region McammGetSensorTemperature

        /// <summary>
        /// Gets the sensor temperature.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="degrees">The degrees.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammGetSensorTemperature(int cameraIndex, ref int degrees);

        /// <summary>
        /// Gets the current sensor temperature.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="degrees">The degrees.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammGetCurrentSensorTemperature(int cameraIndex, ref float degrees);

        #endregion

        #region McammResetSensorTemperature

        /// <summary>
        /// Resets the sensor temperature.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammResetSensorTemperature(int cameraIndex);
        #endregion

        #region McammGetSensorTemperatureRange

        /// <summary>
        /// Gets the sensor temperature range.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="minDegrees">The minimum degrees.</param>
        /// <param name="maxDegrees">The maximum degrees.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammGetSensorTemperatureRange(int cameraIndex, ref int minDegrees, ref int maxDegrees);


        #endregion

        #region McammSetTileAdjustmentMode


        /// <summary>
        /// Sets the tile adjustment mode.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="mode">The mode.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammSetTileAdjustmentMode(int cameraIndex, int mode);
        #endregion

        #region McammGetTileAdjustmentMode

        /// <summary>
        /// Gets the tile adjustment mode.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="mode">The mode.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammGetTileAdjustmentMode(int cameraIndex, ref int mode);


        #endregion

        #region McammEnable8bitCompression

        /// <summary>
        /// Enables the 8 bit compression.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="enable">if set to <c>true</c> [enable].</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammEnable8bitCompression(int cameraIndex, bool enable);

        #endregion

        #region McammGetNumberOfGPOs

        /// <summary>
        /// Gets the number of gp os.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="number">The number.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammGetNumberOfGPOs(int cameraIndex, ref int number);

        /// <summary>
        /// Sets the GPO source.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="gpoIndex">Index of the gpo.</param>
        /// <param name="source">The source.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammSetGPOSource(int cameraIndex, int gpoIndex, int source);

        /// <summary>
        /// Gets the GPO source.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="gpoIndex">Index of the gpo.</param>
        /// <param name="source">The source.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammGetGPOSource(int cameraIndex, int gpoIndex, ref int source);

        #endregion

        #region McammGetGPOSettingRanges

        /// <summary>
        /// Gets the GPO setting ranges.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="minDelay">The minimum delay.</param>
        /// <param name="maxDelay">The maximum delay.</param>
        /// <param name="minPulseWidth">Width of the minimum pulse.</param>
        /// <param name="maxPulseWidth">Width of the maximum pulse.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammGetGPOSettingRanges(int cameraIndex, ref int minDelay, ref int maxDelay, ref int minPulseWidth, ref int maxPulseWidth);


        #endregion

        #region McammSetGPOSettings

        /// <summary>
        /// Sets the GPO settings.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="gpoIndex">Index of the gpo.</param>
        /// <param name="delay">The delay.</param>
        /// <param name="pulseWidth">Width of the pulse.</param>
        /// <param name="invert">if set to <c>true</c> [invert].</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammSetGPOSettings(int cameraIndex, int gpoIndex, int delay, int pulseWidth, bool invert);

        /// <summary>
        /// Gets the GPO settings.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="gpoIndex">Index of the gpo.</param>
        /// <param name="delay">The delay.</param>
        /// <param name="pulseWidth">Width of the pulse.</param>
        /// <param name="inverted">if set to <c>true</c> [inverted].</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammGetGPOSettings(int cameraIndex, int gpoIndex, ref int delay, ref int pulseWidth, ref bool inverted);

        #endregion


        #region McammSetHardwareTriggerDelay

        /// <summary>
        /// Sets the hardware trigger delay.
        /// </summary>
        /// <param name="cameraindex">Index of the camera.</param>
        /// <param name="delay">The delay.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammSetHardwareTriggerDelay(int cameraindex, int delay);
        #endregion

        #region McammGetHardwareTriggerDelay

        /// <summary>
        /// Gets the hardware trigger delay.
        /// </summary>
        /// <param name="cameraindex">Index of the camera.</param>
        /// <param name="delay">The delay.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammGetHardwareTriggerDelay(int cameraindex, ref int delay);
        #endregion

        #region McammEnableMultiShot

        /// <summary>
        /// Enable or disable multi shot acquisition.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="enable">if set to <c>true</c> [enable].</param>
        /// <param name="imageCount">The image count.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammEnableMultiShot(int cameraIndex, bool enable, int imageCount);


        #endregion


        #region McammIsMultiShotEnabled

        /// <summary>
        /// Gets a value indicating whether multi shot acquisition is enabled.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="enable">The enable.</param>
        /// <param name="imagecount">The imagecount.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammIsMultiShotEnabled(int cameraIndex, ref bool enable, ref int imagecount);

        #endregion


        /// <summary>
        /// Adds a camera listener.
        /// </summary>
        /// <param name="listener">The listener.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammAddCameraListener(DllCydaVia.McammCameraListenerProc listener);

        /// <summary>
        /// Removes a camera listener.
        /// </summary>
        /// <param name="listener">The listener.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammRemoveCameraListener(DllCydaVia.McammCameraListenerProc listener);

        /// <summary>
        /// Sets the LED intensity of a camera's LED pair.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="mainLED">The main LED.</param>
        /// <param name="triggerLED">The trigger LED.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammSetLEDIntensity(int cameraIndex, int mainLED, int triggerLED);
        /// <summary>
        /// Gets the LED intensity of a camera's LED pair.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="mainLED">The main LED.</param>
        /// <param name="triggerLED">The trigger LED.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammGetLEDIntensity(int cameraIndex, ref int mainLED, ref int triggerLED);

        /// <summary>
        /// Gets the maximum LED intensities.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="maxMainLED">The maximum main LED.</param>
        /// <param name="maxTriggerLED">The maximum trigger LED.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammGetMaxLEDIntensity(int cameraIndex, ref int maxMainLED, ref int maxTriggerLED);


        /// <summary>
        /// Sets the color matrix optimization mode.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="colorMatrixMode">The color matrix mode.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammSetColorMatrixOptimizationMode(int cameraIndex, int colorMatrixMode);

        /// <summary>
        /// Gets the color matrix optimization mode.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="colorMatrixModePtr">The color matrix mode PTR.</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammGetColorMatrixOptimizationMode(int cameraIndex, ref int colorMatrixModePtr);

        /// <summary>
        /// Sets the camera buffering.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="enabled">if set to <c>true</c> [enabled].</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammSetCameraBuffering(int cameraIndex, bool enabled);

        /// <summary>
        /// Gets the current camera buffering.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="enabled">if set to <c>true</c> [enabled].</param>
        /// <returns></returns>
        [DllImport(CameraDllName)]
        public static extern int McammGetCurrentCameraBuffering(int cameraIndex, ref bool enabled);
        #endregion

        #region Converting Imports

        /// <summary>
        /// Determines whether camera is an CydaVia ICm/MRm/ICc5.
        /// </summary>
        /// <param name="cameraIndex">Index of the camera.</param>
        /// <param name="isCamera506">if set to <c>true</c> [is camera506].</param>
        /// <returns></returns>
        public static int MCammIsCydaVia506(int cameraIndex, ref bool isCamera506)
        {
            // The two dimension variables start at zero so that, if the native call leaves them
            // unwritten, the width test below sees 0 and reports false. inputVar only receives the
            // mode value of the resolution entry and is never read afterwards.
            int inputVar = 0, width = 0, height = 0;
            // Asks the library for the entry at resolution index 0 of the given camera. Only the
            // width from that one entry decides the answer, and the status code is kept so the
            // caller receives it unchanged whichever branch runs.
            var result = McammGetResolutionValues(cameraIndex, 0, ref width, ref height, ref inputVar);
            // The test is strictly greater than 1936 pixels. For example, a width of 2464 sets the
            // flag to true, while a width of exactly 1936 or a width of 1388 falls through and
            // sets it to false.
            if (width > 1936)
            {
                // The ref flag is assigned on both paths, so the caller never gets back a leftover
                // value from before the call.
                isCamera506 = true;
                // Returns the native status code rather than a success value, so a failed query
                // shows up through this number and not through the flag.
                return result;
            }

            // Reached both for a real width of 1936 or less and for a failed query that left the
            // width at 0. Callers that need to tell these two cases apart have to check the
            // returned code.
            isCamera506 = false;
            // Passes the code from McammGetResolutionValues straight through, the same as the true
            // branch does.
            return result;
        }
        #endregion
    }
}
