/*
 * Declares the native camera driver's entry points as static P/Invoke methods and adds one managed
 * helper that classifies the camera by sensor width. Nearly every import takes a camera index and
 * returns the driver's int status unchanged, with results written back through ref parameters.
 * Image data flows through caller-owned nint buffers passed with their byte sizes. Frames,
 * references and connection events come back through delegate callbacks, which the caller must
 * keep referenced for as long as the driver may still call them. The library init and camera init
 * imports each have a matching close or term import.
 */
using System;
using System.Runtime.InteropServices;
using Zenlelio.Micro.Win32;

namespace Zenlelio.Micro.Cameras.CydaVia;

/// <summary>
/// This class is for internal use in CydaVia-Namespace only. 
/// 
/// dllimport attributes are defined here.
/// 
/// </summary>
public class DllCydaViaNG_32
{
    /// <summary>
    /// Every import in the class binds through this constant, so all of them load the same library
    /// file. The runtime loads it on the first call to any import and throws DllNotFoundException
    /// if it can't, or EntryPointNotFoundException for a missing export. SetLastError is false on
    /// each import, so Marshal.GetLastWin32Error tells nothing about these calls and the int return
    /// is the only status. No signature passes a string, so the Ansi CharSet and
    /// ThrowOnUnmappableChar settings change nothing here, while plain bool parameters cross as
    /// 4-byte Win32 BOOL values.
    /// </summary>
    public const string CameraDllName = "axcam32.dll";

    // Initialize CydaVia Library
    [DllImport(CameraDllName, SetLastError = false, ThrowOnUnmappableChar = true)]
    public static extern int McammLibInit(bool ipOnly);

    // Close CydaVia Library
    [DllImport(CameraDllName, SetLastError = false, ThrowOnUnmappableChar = true)]
    public static extern int McammLibTerm();

    // Get the number of CydaVia Ng cameras installed
    [DllImport(CameraDllName, SetLastError = false, ThrowOnUnmappableChar = true)]
    public static extern int McamGetNumberofCameras();

    // initializes the first camera found in the system
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McamInit();

    // initializes the camera
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammInit(int cameraIndex);

    // register a Bus-Reset Callback
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McamSetBusresetCallback(
        DllCydaVia.BusresetProc callback,
        nint userParam
    );

    // Get additional information about the camera and allocated resources
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammInfo(int cameraIndex, ref DllCydaVia.SMCAMINFO camInfo);

    // close first camera found in the system
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McamClose();

    // Close CydaVia
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammClose(int cameraIndex);

    // Set or hide error messages
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McamSetErrorMessages(bool enable);

    // Get exposure range (in microseconds).
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammGetExposureRange(int cameraIndex, ref int min, ref int max, ref int inc);

    // Set exposure
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammSetExposure(int cameraIndex, int microseconds);

    // Get current exposure
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammGetCurrentExposure(int cameraIndex, ref int microseconds);

    // Get number of resolutions
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammGetNumberOfResolutions(int cameraIndex);

    // Get resolution values
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammGetResolutionValues(int cameraIndex, int index, ref int width, ref int heigth, ref int mode);

    // Set resolution
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammSetResolution(int cameraIndex, int resolution);

    // Get current resolution
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammGetCurrentResolution(int cameraIndex);

    // Get if binning is supported
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammHasBinning(int cameraIndex, int wishedBinning, ref bool hasBinning);


    // Set binning
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammSetBinning(int cameraIndex, int binning);

    // Get current binning
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammGetCurrentBinning(int cameraIndex, ref int binning);

    // Get if bits per pixel are supported
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammHasBitsPerPixel(int cameraIndex, int wishedBpp, ref bool hasBits);

    // Get current bits per pixel
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammGetCurrentBitsPerPixel(int cameraIndex);

    // Set bits per pixel
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammSetBitsPerPixel(int cameraIndex, int bpp);

    // Get image size (in pixels) for the frame size
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammGetCurrentDataSize(int cameraIndex, ref int width, ref int height);

    // Perform a snap
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammAcquisitionEx(int cameraIndex, nint imageDataPtr, int allocatedSize, DllCydaVia.ImageProcEx callback, nint userParam);

    // Stop the currently executed continuous or multishot acquisition
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammStopCurrentAcquisition(int cameraIndex);

    // Start a fast acquisition.
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammStartFastAcquisition(int cameraIndex);

    // Abort a fast acquisition.
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammAbortFastAcquisition(int cameraIndex);

    // Check if the next image of the fast acquisition is ready
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammIsFastAcquisitionReady(int cameraIndex, nint imageDataPtr, int allocatedSize, bool startNext);


    // Get information on the interprocess acquisition callback
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammGetIPInfo(int cameraIndex, ref nint context, ref int contextByteSize, DllCydaVia.ContinuousCallbackProc callback, ref int imageByteSize);

    // Executing function on acquirering image for interprocess behavior
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammExecuteIPFunction(nint context, nint imageData, nint imageDataToProcess);

    // Set exposure sequence
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammSetExposureSequence(int cameraIndex, int lengthOfSequence, nint microseconds);

    // Start a continuous image acquisition.
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammStartContinuousAcquisition(int cameraIndex, int priority, nint userParam);

    // Cancel the continuous image acquisition
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammStopContinuousAcquisition(int cameraIndex);

    // Check if the camera has a frame
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammHasFrame(int cameraIndex, ref bool hasFrame);

    // Get current image window size on the camera
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammGetCurrentFrameSize(int cameraIndex, ref NativeMethods.RECT prcSize);

    // Set image window size on the camera
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammSetFrameSize(int cameraIndex, ref NativeMethods.RECT prcSize);

    // Validate the camera frame size for a binning
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammValidateFrameSize(int cameraIndex, ref NativeMethods.RECT frame, int binning);


    //  Set white balance table coefficients if WB Factory capability.

    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammSetImageWhiteBalance(int cameraIndex, double red, double green, double blue);

    //  Set white balance table coefficients if WB Factory capability.

    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammSetWhiteBalance(int cameraIndex, double red, double green, double blue);

    //  Getting of white balance 

    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammGetCurrentWhiteBalance(int cameraIndex, ref double red, ref double green, ref double blue);

    // Get white balance settings for a specific color temperature
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammGetPredefinedWhiteBalanceValues(int cameraIndex, int colorTemperature, ref double red, ref double green, ref double blue);

    // Set white balance settings based on a specific color temperature
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammSetPredefinedWhiteBalance(int cameraIndex, int colorTemperature);

    // Get blooming voltage(in 1/10 volt)
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammGetBloomingVoltage(int cameraIndex, ref int volt);

    // Set blooming voltage (in 1/10 volt)
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammSetBloomingVoltage(int cameraIndex, int volt);

    // Enable or Disable color processing for BAYER camera.
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammEnableColorProcessing(int cameraIndex, bool enable);

    // Query if color processing enabled.
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammIsColorProcessingEnabled(int cameraIndex, ref bool enable);

    // Set color saturation for color processing.
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammSetColorSaturation(int cameraIndex, double red, double green, double blue);

    // Enable or Disable external trigger.
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammEnableHardwareTrigger(int cameraIndex, bool enable);

    // Set hardware trigger polarity.
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammSetHardwareTriggerPolarity(int cameraIndex, bool invert);

    // Query if hardware trigger enabled
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammIsHardwareTriggerEnabled(int cameraIndex, ref bool enable);

    // Set shutter delay.
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammSetShutterDelay(int cameraIndex, int openDelay, int closeDelay);

    // Query current shutter delay.
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammGetCurrentShutterDelay(int cameraIndex, ref int openDelay, ref int closeDelay);

    // Select shutter control.
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammShutterControl(int cameraIndex, bool autouse, bool invert);

    // Set trigger mode edge or level and debounce (only for MicroPublisher cameras)
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammSetHardwareTriggerMode(int cameraindex, bool edge, bool debounce);

    // Calculate the black reference. To execute, the camera must be closed and the shutter kept closed.
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammCalculateBlackRefEx(int cameraIndex, DllCydaVia.ImageProcEx callBack, nint userParam);

    // Save a black reference (uploading it from driver)
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammSaveBlackRef(int cameraIndex, [MarshalAs(UnmanagedType.LPArray)] byte[] reference, int byteSize);

    // Restore a black reference (replaced by loaded from client black reference)
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammRestoreBlackRef(int cameraIndex, [MarshalAs(UnmanagedType.LPArray)] byte[] reference, int byteSize);

    // Enable/Disable black reference
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammSetBlackRef(int cameraIndex, bool enable);

    // Query the current black reference state
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammGetCurrentBlackRef(int cameraIndex, ref bool getBlackReference);

    // Get the size of the black reference (in byte) for a camera (actually it table is 765 bytes
    // long but it will be rounded to the next word boundary, 768 bytes)
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammGetBlackReferenceDataSize(int cameraIndex, ref int size);

    // Calculate new white references.
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammCalculateWhiteRefEx(int cameraIndex, DllCydaVia.ImageProcEx callBack, nint userParam);

    // Enable/Disable white reference.
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammSetWhiteRef(int cameraIndex, bool enable);

    // Query current white reference state.
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammGetCurrentWhiteRef(int cameraIndex, ref bool getWhiteReference);

    // Query permanently present camera white reference.
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammHasWhiteRef(int cameraIndex, ref bool hasWhiteReference);

    // Set (upload) white reference table into the driver.
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammSetWhiteTable(int cameraIndex, nint table);

    // Get (download) white reference table from the driver.
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammGetWhiteTable(int cameraIndex, nint table);

    // Get the size of the white reference (in byte) for a camera (actually it table is 3 byte
    // per pixel for each color long but it will be rounded to the next word boundary
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammGetWhiteReferenceDataSize(int cameraIndex, ref int size);

    // Get number of parameter sets supported
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammGetNumberOfParameterSets(int cameraindex, ref int number);

    //  Selects the set of camera settings you want to access with parameter set commands and features.
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammSetSelectedParameterSet(int cameraindex, int selector);

    //  Returns an index of the currently selected parameter set.
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammGetSelectedParameterSet(int cameraindex, ref int selector);

    // Activates a specified parameter set: sets new property values after the next image acquisition.
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammSetActiveParameterSet(int cameraindex, int selector);

    // Returns the number of the currently active parameter set.
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammGetActiveParameterSet(int cameraindex, ref int selector);

    // Copies all parameter values from the source parameter set to the destination parameter set
    // (read/write parameters only). Observe Serial Bus Bandpass!
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammCopyParameterSet(int cameraindex, int sourceSelector, int destinationSelector);

    // Set new number of parameter sets
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammSetParameterSetCount(int cameraindex, int count);

    // Get number of supported pixel clock frequencies
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammGetNumberOfPixelClocks(int cameraindex, ref int number);

    // Set new pixel clock frequencies
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammSetPixelClock(int cameraindex, int index);

    // Get current pixel clock frequencie as an index of the supported indices
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammGetCurrentPixelClock(int cameraindex, ref int index);

    // Get pixel clock frequencie associated to an index.
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammGetPixelClockValue(int cameraindex, int index, ref int value);

    // Get the size (in bytes) of the current image buffer
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammGetCurrentImageDataSize(int cameraindex, ref int size);

    // Get the size (in bytes) for unformatted image buffer (i.e. 12 bit stream)
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammGetCurrentRawImageDataSize(int cameraindex, ref int size);

    // Get size (in bytes) of maximum possible image buffer size for the current camera state,i.e. frame and binning)
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammGetMaxImageDataSize(int cameraindex, ref int size);

    // Readout of analog gain
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammReadAnalogGain(int cameraIndex, ref int logGain);

    // Set Analog gain (in 0.1dB)
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammWriteAnalogGain(int cameraIndex, int logGain);

    // Get a raw media buffer from the driver
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammCreateImageDataBuffer(ref IntPtr buffer, int length);

    // Delete a raw media buffer from the driver
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammDeleteImageDataBuffer(ref IntPtr buffer);

    // Sets the delay between different types of operations.
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammSetFrameDelay(int cameraindex, int microseconds);

    // This function changes the frame time of the camera in microseconds (not valid for highspeed). It works only in combination of the camera parameter DeviceLinkThroughputLimit
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammSetFrameTime(int cameraindex, long microseconds);

    // Return the current readout time. Time it take to see the current image (current exposure time + current readout time)
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammGetCurrentReadouttime(int cameraindex, ref int microseconds);

    // Query sensor taps
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammHasSensorTaps(int cameraindex, ref bool right, ref bool bottom);

    // Query current sensor taps
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammCurrentUsedSensorTaps(int cameraindex, ref bool right, ref bool bottom);

    // Use sensor taps
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammUseSensorTaps(int cameraindex, bool right, bool bottom);

    // Supported Readout speed Hign Speed -- Normal
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammHasReadoutMode(int cameraindex, int mode, ref bool isAvailable);

    // Get current Readout speed
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammGetCurrentReadoutMode(int cameraindex, ref int mode);

    // Set Readout speed
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammSetReadoutMode(int cameraindex, int mode);

    // Get current set anti glow mode
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammGetCurrentAntiGlowMode(int cameraIndex, ref int enableOnEdgeTriggermode, ref int enableOnLevelTrigger);

    // Set/Reset AntiGlowMode
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammSetAntiGlowMode(int cameraIndex, int enableOnEdgeTrigger, int enableOnLevelTrigger);

    // Set Powerstate
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammSetPowerState(int cameraIndex, bool powerOn, bool autoPower, bool forceCooling);

    // Get Powerstate
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammGetPowerState(int cameraIndex, ref bool powerOn, ref bool autoPower, ref bool forceCooling);

    // Get Current Powerstate
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammGetCurrentPowerState(int cameraIndex, ref bool powerOn, ref bool autoPower, ref bool forceCooling);

    // Set the temperature
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammSetSensorTemperature(int cameraIndex, int degrees);

    // Get The Target Sensor Temperature
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammGetSensorTemperature(int cameraIndex, ref int degrees);

    // Get the current Sensor temperature
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammGetCurrentSensorTemperature(int cameraIndex, ref float degrees);

    // Reset Sensor-Temperature to Default Valuses (Deprecated)
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammResetSensorTemperature(int cameraIndex);

    // Get the supported Range of the Sensor Temperature
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammGetSensorTemperatureRange(int cameraIndex, ref int minDegrees, ref int maxDegrees);

    // Set Tile Adjustment Mode
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammSetTileAdjustmentMode(int cameraIndex, int mode);

    // Get Tile Adjustment Mode
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammGetTileAdjustmentMode(int cameraIndex, ref int mode);

    // Switch 8bit mode on/off on cameras to speed up acquisliation
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammEnable8bitCompression(int cameraIndex, bool enable);

    // Get the number of supported GPOs
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammGetNumberOfGPOs(int cameraIndex, ref int number);

    // Set the signal source for GPOs
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammSetGPOSource(int cameraIndex, int gpoIndex, int source);

    // Get the signal source for GPOs
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammGetGPOSource(int cameraIndex, int gpoIndex, ref int source);

    // Get the setting option ranges GPOs
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammGetGPOSettingRanges(int cameraIndex, ref int minDelay, ref int maxDelay, ref int minPulseWidth, ref int maxPulseWidth);

    // Set the settings for GPOs
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammSetGPOSettings(int cameraIndex, int gpoIndex, int delay, int pulseWidth, bool invert);

    // Get the settings for GPOs
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammGetGPOSettings(int cameraIndex, int gpoIndex, ref int delay, ref int pulseWidth, ref bool inverted);

    // Set the hardware trigger input delay
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammSetHardwareTriggerDelay(int cameraindex, int delay);

    // Get the hardware trigger input delay
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammGetHardwareTriggerDelay(int cameraindex, ref int delay);

    // Enable multishot acquisition for CydaVia (and short burst in strobe mode for mrc5 cams)
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammEnableMultiShot(int cameraIndex, bool enable, int imageCount);

    // Is multi shot enabled
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammIsMultiShotEnabled(int cameraIndex, ref bool enable, ref int imagecount);

    // Add a connection listener
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammAddCameraListener(DllCydaVia.McammCameraListenerProc listener);

    // Remove a conncection listener
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammRemoveCameraListener(DllCydaVia.McammCameraListenerProc listener);

    // Set camera LEDs intensity
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammSetLEDIntensity(int cameraIndex, int mainLED, int triggerLED);

    // Get camera LEDs intensity
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammGetLEDIntensity(int cameraIndex, ref int mainLED, ref int triggerLED);

    // Get maximum camera LEDs intensity
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammGetMaxLEDIntensity(int cameraIndex, ref int maxMainLED, ref int maxTriggerLED);

    // Set ColorMatrix optimization mode
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammSetColorMatrixOptimizationMode(int cameraIndex, int colorMatrixMode);

    // Get Color Matrix optimization mode
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammGetColorMatrixOptimizationMode(int cameraIndex, ref int colorMatrixModePtr);

    // Set Camera Buffering
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammSetCameraBuffering(int cameraIndex, bool enabled);

    // Get Current Camera Buffering
    [DllImport(CameraDllName, SetLastError = false, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int McammGetCurrentCameraBuffering(int cameraIndex, ref bool enabled);

    // Several features in the camera driver for CydaVia mrmClassic behave differently depending on the camera sensor resolution
    // (i.e. CydaVia mrmClassic with 5 Megapixel). This function is a helper function to determine such properties.
    public static int MCammIsCydaVia506(int cameraIndex, ref bool isCamera506)
    {
        // The native query writes three values, so a mode variable must exist to receive the third
        // one even though the method never reads it afterwards. C# also requires it to be assigned
        // before being passed by ref.
        int mode = 0;
        // Only width decides the result. heigth is kept solely because the native signature
        // demands a ref slot for it.
        int width, heigth;
        // Starting both at zero sets the outcome if the driver returns without writing them: width
        // stays 0, 0 > 1936 is false, and the camera is reported as not the larger model.
        width = 0; heigth = 0;
        // Only resolution entry 0 is read, so the result depends on the width the driver lists
        // first. The status lands in ret and is not checked before the width test, so the flag is
        // set from whatever width holds either way. Callers should therefore trust isCamera506
        // only when the returned status shows success.
        int ret = McammGetResolutionValues(cameraIndex, 0, ref width, ref heigth, ref mode);
        // The comparison is strict. A first-entry width of 1936 gives false, and 1937 or anything
        // wider, say 2584, gives true. Height and mode play no part in the decision.
        if (width > 1936)
        {
            // Wider than the threshold: report the camera as the larger-sensor model through the
            // ref flag.
            isCamera506 = true;
        }
        else
        {
            // Assigned on this branch too, so the caller's flag is always overwritten and never
            // keeps an earlier value.
            isCamera506 = false;
        }
        // Hands back the driver's status from the resolution query unchanged. The classification
        // itself travels only through the ref parameter.
        return ret;
    }
}
