/*
 * Declares the Platform Invoke entry points that managed code uses to reach the camera driver's
 * native functions. The class holds no state, and each static extern forwards its arguments
 * unchanged to the export of the same name. A camera is named by an integer index. Results come
 * back either as the int return or through ref parameters, which are passed as pointers to the
 * caller's variables. Image buffers, exposure sequences and white tables cross as raw IntPtr
 * values, so the caller allocates, sizes and frees that memory.
 */
using System;
using System.Runtime.InteropServices;
using Rect = Zenlelio.Micro.Win32.NativeMethods.RECT;

namespace Zenlelio.Micro.Cameras.CydaVia
{
    internal class DllCydaViaHS
    {
        /// <summary>
        /// This is a bare file name, so Windows resolves it through its normal DLL search order on
        /// the first call bound to it. A missing library throws DllNotFoundException at that call,
        /// not when the class loads, and a library built for the other bitness throws
        /// BadImageFormatException.
        /// </summary>
        public const string CameraDllName = "mcamhs.dll";
        /// <summary>
        /// Only McammExecuteIPFunction is bound to this second library, so its absence affects no
        /// other call in this class.
        /// </summary>
        public const string CameraIPDllName = "mcamhsip.dll";

        /// <summary>
        /// No CallingConvention is given, so every import uses the platform default, which is
        /// stdcall on 32-bit Windows. An export declared with a different convention can leave the
        /// stack unbalanced after the call.
        /// </summary>
        [DllImport(CameraDllName)]
        public static extern int McamGetNumberofCameras();

        [DllImport(CameraDllName)]
        public static extern int McamInit();

        [DllImport(CameraDllName)]
        public static extern int McammInit(int CameraIndex);

        [DllImport(CameraDllName)]
        public static extern int McammInfo(int CameraIndex, ref DllCydaVia.SMCAMINFO CamInfo);

        [DllImport(CameraDllName)]
        public static extern int McamClose();

        [DllImport(CameraDllName)]
        public static extern int McammClose(int CameraIndex);

        /// <summary>
        /// A managed bool is marshalled as a 4-byte Win32 BOOL by default, and this holds for every
        /// bool and ref bool parameter in the class.
        /// </summary>
        [DllImport(CameraDllName)]
        public static extern int McamSetErrorMessages(bool enable);

        [DllImport(CameraDllName)]
        public static extern int McammGetExposureRange(int CameraIndex, ref Int32 pMin, ref Int32 pMax, ref Int32 pInc);

        [DllImport(CameraDllName)]
        public static extern int McammSetExposure(int CameraIndex, Int32 Microseconds);

        [DllImport(CameraDllName)]
        public static extern int McammGetCurrentExposure(int CameraIndex, ref Int32 Microseconds);

        /// <summary>
        /// This count arrives as the int return value itself, as do the results of
        /// McammGetCurrentResolution and McammGetCurrentBitsPerPixel, rather than through a ref
        /// parameter.
        /// </summary>
        [DllImport(CameraDllName)]
        public static extern int McammGetNumberOfResolutions(int CameraIndex);

        [DllImport(CameraDllName)]
        public static extern int McammGetResolutionValues(int CameraIndex, int Index, ref int Width, ref int Heigth, ref int Mode);

        [DllImport(CameraDllName)]
        public static extern int McammSetResolution(int CameraIndex, int Resolution);

        [DllImport(CameraDllName)]
        public static extern int McammGetCurrentResolution(int CameraIndex);

        [DllImport(CameraDllName)]
        public static extern int McammHasBinning(int CameraIndex, int WishedBinning, ref bool HasBinning);

        [DllImport(CameraDllName)]
        public static extern int McammSetBinning(int CameraIndex, int Binning);

        [DllImport(CameraDllName)]
        public static extern int McammGetCurrentBinning(int CameraIndex, ref int Binning);

        [DllImport(CameraDllName)]
        public static extern int McammHasBitsPerPixel(int CameraIndex, int WishedBpp, ref bool HasBits);

        [DllImport(CameraDllName)]
        public static extern int McammGetCurrentBitsPerPixel(int CameraIndex);

        [DllImport(CameraDllName)]
        public static extern int McammSetBitsPerPixel(int CameraIndex, int bpp);

        [DllImport(CameraDllName)]
        public static extern int McammGetCurrentDataSize(int cameraIndex, ref Int32 width, ref Int32 height);

        /// <summary>
        /// pImageData points to unmanaged memory the caller owns, and allocatedSize is the only
        /// length the native side receives, so it should match the real allocation. Callback
        /// becomes a native function pointer, and userParam passes through as an opaque pointer.
        /// </summary>
        [DllImport(CameraDllName)]
        public static extern int McammAcquisitionEx(int cameraIndex, IntPtr pImageData, Int32 allocatedSize, DllCydaVia.ImageProcEx Callback, IntPtr userParam);

        [DllImport(CameraDllName)]
        public static extern int McammStartFastAcquisition(Int32 cameraIndex);

        [DllImport(CameraDllName)]
        public static extern int McammAbortFastAcquisition(Int32 cameraIndex);

        [DllImport(CameraDllName)]
        public static extern int McammIsFastAcquisitionReady(Int32 cameraIndex, IntPtr pImageData, Int32 allocatedSize, bool bStartNext);

        /// <summary>
        /// Because context and contextByteSize are ref, the native side can write a pointer and a
        /// size back. The delegate passed as callback must stay referenced for as long as native
        /// code may call the pointer made from it.
        /// </summary>
        [DllImport(CameraDllName)]
        public static extern int McammGetIPInfo(Int32 cameraIndex, ref IntPtr context, ref Int32 contextByteSize,
                                                    DllCydaVia.ContinuousCallbackProc callback, ref Int32 imageByteSize);

        /// <summary>
        /// context has the same IntPtr type that McammGetIPInfo writes out, and the two image
        /// pointers refer to buffers the caller provides.
        /// </summary>
        [DllImport(CameraIPDllName)]
        public static extern int McammExecuteIPFunction(IntPtr context, IntPtr imageData, IntPtr imageDataToProcess);

        [DllImport(CameraDllName)]
        public static extern int McammSetExposureSequence(int cameraIndex, int lengthOfSequence, IntPtr microseconds);

        [DllImport(CameraDllName)]
        public static extern int McammStartContinuousAcquisition(int cameraIndex, int priority, IntPtr userParam);

        [DllImport(CameraDllName)]
        public static extern int McammStopContinuousAcquisition(int cameraIndex);

        [DllImport(CameraDllName)]
        public static extern int McammHasFrame(int CameraIndex, ref bool HasFrame);

        /// <summary>
        /// Rect is the RECT alias from the using directive. Passing it by ref hands the native side
        /// a pointer to the caller's struct, so its managed layout must match the native RECT.
        /// </summary>
        [DllImport(CameraDllName)]
        public static extern int McammGetCurrentFrameSize(int CameraIndex, ref Rect prcSize);

        [DllImport(CameraDllName)]
        public static extern int McammSetFrameSize(int CameraIndex, ref Rect prcSize);

        [DllImport(CameraDllName)]
        public static extern int McammSetImageWhiteBalance(int cameraIndex, double red, double green, double blue);

        [DllImport(CameraDllName)]
        public static extern int McammSetWhiteBalance(int cameraIndex, double red, double green, double blue);

        [DllImport(CameraDllName)]
        public static extern int McammGetCurrentWhiteBalance(int cameraIndex, ref double red, ref double green, ref double blue);

        [DllImport(CameraDllName)]
        public static extern int McammGetBloomingVoltage(int cameraIndex, ref Int32 volt);

        [DllImport(CameraDllName)]
        public static extern int McammSetBloomingVoltage(int cameraIndex, Int32 volt);

        [DllImport(CameraDllName)]
        public static extern int McammEnableColorProcessing(int cameraIndex, bool enable);

        [DllImport(CameraDllName)]
        public static extern int McammIsColorProcessingEnabled(int cameraIndex, ref bool enable);

        [DllImport(CameraDllName)]
        public static extern int McammSetColorSaturation(int cameraIndex, double red, double green, double blue);

        [DllImport(CameraDllName)]
        public static extern int McammEnableHardwareTrigger(int cameraIndex, bool enable);

        [DllImport(CameraDllName)]
        public static extern int McammSetHardwareTriggerPolarity(int cameraIndex, bool invert);

        [DllImport(CameraDllName)]
        public static extern int McammIsHardwareTriggerEnabled(int cameraIndex, ref bool enable);

        [DllImport(CameraDllName)]
        public static extern int McammSetShutterDelay(int cameraIndex, Int32 openDelay, Int32 closeDelay);

        [DllImport(CameraDllName)]
        public static extern int McammGetCurrentShutterDelay(int cameraIndex, ref Int32 openDelay, ref  Int32 closeDelay);

        [DllImport(CameraDllName)]
        public static extern int McammShutterControl(int cameraIndex, bool autouse, bool invert);

        [DllImport(CameraDllName)]
        public static extern int McammShutterControlTTLOut2(int cameraIndex, bool autouse, bool invert, bool preSkip, bool readout, bool postSkip);

        [DllImport(CameraDllName)]
        public static extern int McammCalculateBlackRefEx(int cameraIndex, DllCydaVia.ImageProcEx callBack, IntPtr userParam);

        /// <summary>
        /// The Byte array is pinned and passed as a pointer to its first element for the duration
        /// of the call. byteSize is the only length the native function sees, so it should not
        /// exceed reference.Length.
        /// </summary>
        [DllImport(CameraDllName)]
        public static extern int McammSaveBlackRef(int cameraIndex, [MarshalAs(UnmanagedType.LPArray)]Byte[] reference, Int32 byteSize);

        [DllImport(CameraDllName)]
        public static extern int McammRestoreBlackRef(int cameraIndex, [MarshalAs(UnmanagedType.LPArray)]Byte[] reference, Int32 byteSize);

        [DllImport(CameraDllName)]
        public static extern int McammSetBlackRef(int cameraIndex, bool enable);

        [DllImport(CameraDllName)]
        public static extern int McammGetCurrentBlackRef(int cameraIndex, ref bool getBlackReference);

        [DllImport(CameraDllName)]
        public static extern int McammCalculateWhiteRefEx(int cameraIndex, DllCydaVia.ImageProcEx callBack, IntPtr userParam);

        [DllImport(CameraDllName)]
        public static extern int McammSetWhiteRef(int cameraIndex, bool enable);

        [DllImport(CameraDllName)]
        public static extern int McammGetCurrentWhiteRef(int cameraIndex, ref bool getWhiteReference);

        [DllImport(CameraDllName)]
        public static extern int McammHasWhiteRef(int cameraIndex, ref bool hasWhiteReference);

        /// <summary>
        /// table is a raw pointer with no size alongside it, so the caller must know the buffer
        /// length that both the set and get calls expect.
        /// </summary>
        [DllImport(CameraDllName)]
        public static extern Int32 McammSetWhiteTable(Int32 cameraIndex, IntPtr table);

        [DllImport(CameraDllName)]
        public static extern Int32 McammGetWhiteTable(Int32 cameraIndex, IntPtr table);

        [DllImport(CameraDllName)]
        public static extern Int32 McammReadAnalogGain(Int32 cameraIndex, ref Int32 logGain);

        [DllImport(CameraDllName)]
        public static extern Int32 McammWriteAnalogGain(Int32 cameraIndex, Int32 logGain);

        [DllImport(CameraDllName)]
        public static extern int McammEnable8bitCompression(int cameraIndex, bool enable);

        /// <summary>
        /// The marshaller does not keep the delegate alive after the call returns. If the driver
        /// keeps this function pointer for later use, the caller must store the BusresetProc, for
        /// example in a field, or the garbage collector may reclaim it before the callback fires.
        /// </summary>
        [DllImport(CameraDllName)]
        public static extern int McammSetBusresetCallback(int cameraIndex, DllCydaVia.BusresetProc callback, IntPtr userParam);
    }
}
