/*
 * Declares platform-invoke bindings for the 32-bit native camera library and its separate
 * image-processing library, which the managed drivers call for enumeration, exposure, resolution,
 * binning, acquisition, white balance, shutter, trigger and reference-image control. Each extern
 * takes a zero-based camera index and returns an Int32 status, and it writes its outputs into ref
 * parameters or into unmanaged buffers that the caller provides. The manager loads the library by
 * the same name before the first call, so these bindings resolve to the module that is already
 * loaded.
 */
using System;
using Zenlelio.Micro.Win32;
using System.Runtime.InteropServices;


namespace Zenlelio.Micro.Cameras.CydaVia
{
    internal class DllCydaViaMR3
    {
        /// <summary>
        /// With no EntryPoint given, each extern binds to an export with exactly the method's name,
        /// so renaming a method breaks the lookup when it is first called.
        /// </summary>
        public const string CameraDllName = "mrfw.dll";
        /// <summary>
        /// Only McammExecuteIPFunction is bound to this second library.
        /// </summary>
        public const string CameraIPDllName = "mrfwip.dll";

        /// <summary>
        /// This is the call the 32-bit branch of CydaViaMR3Manager.CameraIds uses to count cameras.
        /// </summary>
        [DllImport(CameraDllName)]
        public static extern Int32 McamGetNumberofCameras();
        /// <summary>
        /// McamInit and McamClose take no camera index and so act on the whole library, while the
        /// Mcamm-prefixed calls each address one camera.
        /// </summary>
        [DllImport(CameraDllName)]
        public static extern Int32 McamInit();
        [DllImport(CameraDllName)]
        public static extern Int32 McammInit(Int32 CameraIndex);
        /// <summary>
        /// The info structure is filled in place by the native side; its layout is fixed by
        /// DllCydaVia.SMCAMINFO.
        /// </summary>
        [DllImport(CameraDllName)]
        public static extern Int32 McammInfo(Int32 CameraIndex, ref DllCydaVia.SMCAMINFO CamInfo);
        [DllImport(CameraDllName)]
        public static extern Int32 McamClose();
        [DllImport(CameraDllName)]
        public static extern Int32 McammClose(Int32 CameraIndex);
        /// <summary>
        /// The bool parameters here and below use the default marshalling, a 4-byte Win32 BOOL.
        /// </summary>
        [DllImport(CameraDllName)]
        public static extern Int32 McamSetErrorMessages(bool enable);

        /// <summary>
        /// Minimum, maximum and increment are all written back through the ref parameters; the
        /// return value carries only the status.
        /// </summary>
        [DllImport(CameraDllName)]
        public static extern Int32 McammGetExposureRange(Int32 CameraIndex, ref Int32 pMin, ref Int32 pMax, ref Int32 pInc);
        [DllImport(CameraDllName)]
        public static extern Int32 McammSetExposure(Int32 CameraIndex, Int32 Microseconds);
        [DllImport(CameraDllName)]
        public static extern Int32 McammGetCurrentExposure(Int32 CameraIndex, ref Int32 Microseconds);
        /// <summary>
        /// The resolution count and the current resolution come back as return values, while the
        /// size and mode of each resolution are written through ref parameters.
        /// </summary>
        [DllImport(CameraDllName)]
        public static extern Int32 McammGetNumberOfResolutions(Int32 CameraIndex);
        [DllImport(CameraDllName)]
        public static extern Int32 McammGetResolutionValues(Int32 CameraIndex, Int32 Index, ref Int32 Width, ref Int32 Heigth, ref Int32 Mode);
        [DllImport(CameraDllName)]
        public static extern Int32 McammSetResolution(Int32 CameraIndex, Int32 Resolution);
        [DllImport(CameraDllName)]
        public static extern Int32 McammGetCurrentResolution(Int32 CameraIndex);
        /// <summary>
        /// Binning and bit depth are checked by passing the wanted value and reading the answer
        /// from the ref bool.
        /// </summary>
        [DllImport(CameraDllName)]
        public static extern Int32 McammHasBinning(Int32 CameraIndex, Int32 WishedBinning, ref bool HasBinning);
        [DllImport(CameraDllName)]
        public static extern Int32 McammSetBinning(Int32 CameraIndex, Int32 Binning);
        [DllImport(CameraDllName)]
        public static extern Int32 McammGetCurrentBinning(Int32 CameraIndex, ref Int32 Binning);
        [DllImport(CameraDllName)]
        public static extern Int32 McammHasBitsPerPixel(Int32 CameraIndex, Int32 WishedBpp, ref bool HasBits);
        [DllImport(CameraDllName)]
        public static extern Int32 McammGetCurrentBitsPerPixel(Int32 CameraIndex);
        [DllImport(CameraDllName)]
        public static extern Int32 McammSetBitsPerPixel(Int32 CameraIndex, Int32 bpp);
        /// <summary>
        /// Width and height of the data the camera currently delivers are written back, which lets
        /// a caller size the buffer passed to McammAcquisitionEx.
        /// </summary>
        [DllImport(CameraDllName)] 
        public static extern Int32 McammGetCurrentDataSize(Int32 cameraIndex, ref Int32 width, ref Int32 height);

        /// <summary>
        /// pImageData must point to unmanaged memory of at least allocatedSize bytes, and the
        /// callback delegate must stay referenced for as long as the native side may call it.
        /// </summary>
        [DllImport(CameraDllName)]
        public static extern Int32 McammAcquisitionEx(Int32 cameraIndex, IntPtr pImageData, Int32 allocatedSize, DllCydaVia.ImageProcEx Callback, IntPtr userParam);
        [DllImport(CameraDllName)]
        public static extern Int32 McammStartFastAcquisition(Int32 cameraIndex);
        [DllImport(CameraDllName)]
        public static extern Int32 McammAbortFastAcquisition(Int32 cameraIndex);
        /// <summary>
        /// The fast-acquisition calls form a sequence: start, repeatedly check readiness into a
        /// caller-owned buffer with bStartNext choosing whether another frame begins, then abort.
        /// </summary>
        [DllImport(CameraDllName)]
        public static extern Int32 McammIsFastAcquisitionReady(Int32 cameraIndex, IntPtr pImageData, Int32 allocatedSize, bool bStartNext); 
        /// <summary>
        /// Context pointer, context size and image size are all outputs; the context is later
        /// passed to McammExecuteIPFunction in the second library.
        /// </summary>
        [DllImport(CameraDllName)]
        public static extern Int32 McammGetIPInfo(Int32 cameraIndex, ref IntPtr context, ref Int32 contextByteSize, DllCydaVia.ContinuousCallbackProc callback, ref Int32 imageByteSize);
        [DllImport(CameraIPDllName)]
        public static extern Int32 McammExecuteIPFunction(IntPtr context, IntPtr imageData, IntPtr imageDataToProcess);

        /// <summary>
        /// The sequence is passed as a raw pointer to memory that the caller allocates and keeps
        /// alive.
        /// </summary>
        [DllImport(CameraDllName)]
        public static extern Int32 McammSetExposureSequence(Int32 cameraIndex, Int32 lengthOfSequence, IntPtr microseconds);
        [DllImport(CameraDllName)]
        public static extern Int32 McammStartContinuousAcquisition(Int32 cameraIndex, Int32 priority, IntPtr userParam);
        [DllImport(CameraDllName)]
        public static extern Int32 McammStopContinuousAcquisition(Int32 cameraIndex);
        [DllImport(CameraDllName)]
        public static extern Int32 McammHasFrame(Int32 CameraIndex, ref bool HasFrame);
        /// <summary>
        /// The frame rectangle uses the NativeMethods.RECT layout and is passed by reference in
        /// both the get and set calls.
        /// </summary>
        [DllImport(CameraDllName)]
        public static extern Int32 McammGetCurrentFrameSize(Int32 CameraIndex, ref NativeMethods.RECT prcSize);
        [DllImport(CameraDllName)]
        public static extern Int32 McammSetFrameSize(Int32 CameraIndex, ref NativeMethods.RECT prcSize);
        /// <summary>
        /// Two white-balance setters take the same three channel doubles;
        /// McammGetCurrentWhiteBalance writes the current values back through ref doubles.
        /// </summary>
        [DllImport(CameraDllName)]
        public static extern Int32 McammSetImageWhiteBalance(Int32 cameraIndex, Double red, Double green, Double blue);
        [DllImport(CameraDllName)]
        public static extern Int32 McammSetWhiteBalance(Int32 cameraIndex, Double red, Double green, Double blue);
        [DllImport(CameraDllName)]
        public static extern Int32 McammGetCurrentWhiteBalance(Int32 cameraIndex, ref Double red, ref Double green, ref Double blue);
        [DllImport(CameraDllName)]
        public static extern Int32 McammGetBloomingVoltage(Int32 cameraIndex, ref Int32 volt);
        [DllImport(CameraDllName)]
        public static extern Int32 McammSetBloomingVoltage(Int32 cameraIndex, Int32 volt);
        [DllImport(CameraDllName)]
        public static extern Int32 McammEnableColorProcessing(Int32 cameraIndex, bool enable);
        [DllImport(CameraDllName)]
        public static extern Int32 McammIsColorProcessingEnabled(Int32 cameraIndex, ref bool enable);
        [DllImport(CameraDllName)]
        public static extern Int32 McammSetColorSaturation(Int32 cameraIndex, Double red, Double green, Double blue);
        /// <summary>
        /// The enable, polarity and query calls for the hardware trigger are separate, so enabling
        /// the trigger does not set its polarity.
        /// </summary>
        [DllImport(CameraDllName)]
        public static extern Int32 McammEnableHardwareTrigger(Int32 cameraIndex, bool enable);
        [DllImport(CameraDllName)]
        public static extern Int32 McammSetHardwareTriggerPolarity(Int32 cameraIndex, bool invert);
        [DllImport(CameraDllName)]
        public static extern Int32 McammIsHardwareTriggerEnabled(Int32 cameraIndex, ref bool enable);        
        [DllImport(CameraDllName)]
        public static extern Int32 McammSetShutterDelay(Int32 cameraIndex, Int32 openDelay, Int32 closeDelay);
        [DllImport(CameraDllName)]
        public static extern Int32 McammGetCurrentShutterDelay(Int32 cameraIndex, ref Int32 openDelay, ref Int32 closeDelay);
        [DllImport(CameraDllName)]
        public static extern Int32 McammShutterControl(Int32 cameraIndex, bool autouse, bool invert);
        [DllImport(CameraDllName)]
        public static extern Int32 McammShutterControlTTLOut2(Int32 cameraIndex, bool autouse, bool invert, bool preSkip, bool readout, bool postSkip);
        /// <summary>
        /// Like acquisition, reference calculation reports through a native callback whose delegate
        /// must not be collected before it fires.
        /// </summary>
        [DllImport(CameraDllName)]
        public static extern Int32 McammCalculateBlackRefEx(Int32 cameraIndex, DllCydaVia.ImageProcEx callBack, IntPtr userParam);
        /// <summary>
        /// Saving and restoring the black reference use a managed byte array that is marshalled as
        /// a pointer; byteSize tells the native side how many bytes it may write or read and must
        /// not exceed the array length.
        /// </summary>
        [DllImport(CameraDllName)]
        public static extern Int32 McammSaveBlackRef(Int32 cameraIndex, [MarshalAs(UnmanagedType.LPArray)] Byte[] reference, Int32 byteSize);
        [DllImport(CameraDllName)]
        public static extern Int32 McammRestoreBlackRef(Int32 cameraIndex, [MarshalAs(UnmanagedType.LPArray)] Byte[] reference, Int32 byteSize);
        [DllImport(CameraDllName)]
        public static extern Int32 McammSetBlackRef(Int32 cameraIndex, bool enable);
        [DllImport(CameraDllName)]
        public static extern Int32 McammGetCurrentBlackRef(Int32 cameraIndex, ref bool getBlackReference);        
        [DllImport(CameraDllName)]
        public static extern Int32 McammCalculateWhiteRefEx(Int32 cameraIndex, DllCydaVia.ImageProcEx callBack, IntPtr userParam);
        [DllImport(CameraDllName)]
        public static extern Int32 McammSetWhiteRef(Int32 cameraIndex, bool enable);
        [DllImport(CameraDllName)]
        public static extern Int32 McammGetCurrentWhiteRef(Int32 cameraIndex, ref bool getWhiteReference);
        [DllImport(CameraDllName)]
        public static extern Int32 McammHasWhiteRef(Int32 cameraIndex, ref bool hasWhiteReference);
        /// <summary>
        /// The white table is exchanged through a raw pointer to a buffer that the caller owns in
        /// both directions.
        /// </summary>
        [DllImport(CameraDllName)]
        public static extern Int32 McammSetWhiteTable(Int32 cameraIndex, IntPtr table);
        [DllImport(CameraDllName)]
        public static extern Int32 McammGetWhiteTable(Int32 cameraIndex, IntPtr table);
        /// <summary>
        /// Analog gain is read through a ref Int32 and written as a plain Int32, both named
        /// logGain.
        /// </summary>
        [DllImport(CameraDllName)]
        public static extern Int32 McammReadAnalogGain(Int32 cameraIndex, ref Int32 logGain);
        [DllImport(CameraDllName)]
        public static extern Int32 McammWriteAnalogGain(Int32 cameraIndex, Int32 logGain);
        [DllImport(CameraDllName)]
        public static extern Int32 McammEnable8bitCompression(Int32 cameraIndex, bool enable);
        /// <summary>
        /// The bus-reset callback is stored by the native library, so the delegate passed in must
        /// stay referenced for as long as the registration is active.
        /// </summary>
        [DllImport(CameraDllName)]
        public static extern Int32 McammSetBusresetCallback( Int32 cameraIndex, DllCydaVia.BusresetProc callback, IntPtr userParam);
    }
}
