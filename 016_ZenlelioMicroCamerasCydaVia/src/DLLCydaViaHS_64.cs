/*
 * Binds the same driver functions as DllCydaViaHS, entry for entry and with identical signatures,
 * but to the 64-bit library names, so any signature change must be made in both classes. All
 * methods are stateless static externs that pass a camera index plus value or ref arguments
 * straight through. In a 64-bit process, IntPtr parameters are 8 bytes wide while int, Int32 and
 * bool keep their sizes, so only pointer arguments change width between the two classes.
 */
using System;
using System.Runtime.InteropServices;
using Rect = Zenlelio.Micro.Win32.NativeMethods.RECT;

namespace Zenlelio.Micro.Cameras.CydaVia
{
    /// <summary>
    /// Interface class for the 64 bit camera dll.
    /// </summary>
    internal class DllCydaViaHS_64
    {
        /// <summary>
        /// Loading this library into a 32-bit process throws BadImageFormatException on the first
        /// call. A caller must therefore choose between this class and DllCydaViaHS according to
        /// the process bitness.
        /// </summary>
        public const string CameraDllName = "mcamhs64.dll";
        /// <summary>
        /// Only McammExecuteIPFunction imports from this library, and it is loaded on that first
        /// call, independently of the camera library.
        /// </summary>
        public const string CameraIPDllName = "mcamhsip64.dll";

        /// <summary>
        /// x64 has a single native calling convention, so the default DllImport convention cannot
        /// mismatch the exports here.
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

        [DllImport(CameraDllName)]
        public static extern int McamSetErrorMessages(bool enable);

        [DllImport(CameraDllName)]
        public static extern int McammGetExposureRange(int CameraIndex, ref Int32 pMin, ref Int32 pMax, ref Int32 pInc);

        [DllImport(CameraDllName)]
        public static extern int McammSetExposure(int CameraIndex, Int32 Microseconds);

        [DllImport(CameraDllName)]
        public static extern int McammGetCurrentExposure(int CameraIndex, ref Int32 Microseconds);

        [DllImport(CameraDllName)]
        public static extern int McammGetNumberOfResolutions(int CameraIndex);

        /// <summary>
        /// Width, Heigth and Mode are each passed as a pointer to a caller variable, so the native
        /// function can fill all three for the given Index in one call.
        /// </summary>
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
        /// The memory behind pImageData is neither pinned nor tracked by the runtime. The caller
        /// must keep it allocated until the native side is finished with it, including any use
        /// during Callback.
        /// </summary>
        [DllImport(CameraDllName)]
        public static extern int McammAcquisitionEx(int cameraIndex, IntPtr pImageData, Int32 allocatedSize, DllCydaVia.ImageProcEx Callback, IntPtr userParam);

        [DllImport(CameraDllName)]
        public static extern int McammStartFastAcquisition(Int32 cameraIndex);

        [DllImport(CameraDllName)]
        public static extern int McammAbortFastAcquisition(Int32 cameraIndex);

        /// <summary>
        /// The same caller-owned buffer and allocatedSize rule as in McammAcquisitionEx applies
        /// here, and bStartNext crosses as a 4-byte BOOL.
        /// </summary>
        [DllImport(CameraDllName)]
        public static extern int McammIsFastAcquisitionReady(Int32 cameraIndex, IntPtr pImageData, Int32 allocatedSize, bool bStartNext);

        /// <summary>
        /// The function pointer made from callback stays valid only while the delegate object is
        /// alive, so the caller must hold a reference to it for as long as the driver may invoke
        /// it.
        /// </summary>
        [DllImport(CameraDllName)]
        public static extern int McammGetIPInfo(Int32 cameraIndex, ref IntPtr context, ref Int32 contextByteSize,
                                                    DllCydaVia.ContinuousCallbackProc callback, ref Int32 imageByteSize);

        [DllImport(CameraIPDllName)]
        public static extern int McammExecuteIPFunction(IntPtr context, IntPtr imageData, IntPtr imageDataToProcess);

        /// <summary>
        /// lengthOfSequence is the only count the native function receives for the memory behind
        /// microseconds.
        /// </summary>
        [DllImport(CameraDllName)]
        public static extern int McammSetExposureSequence(int cameraIndex, int lengthOfSequence, IntPtr microseconds);

        [DllImport(CameraDllName)]
        public static extern int McammStartContinuousAcquisition(int cameraIndex, int priority, IntPtr userParam);

        [DllImport(CameraDllName)]
        public static extern int McammStopContinuousAcquisition(int cameraIndex);

        [DllImport(CameraDllName)]
        public static extern int McammHasFrame(int CameraIndex, ref bool HasFrame);

        /// <summary>
        /// The native side reads and writes the caller's RECT through the pointer created by ref,
        /// so the struct's field order and sizes must match the native structure.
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
        /// A Byte array is blittable, so the marshaller pins it and the native function works
        /// directly on the managed array. byteSize is the only size it is told.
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
        /// No size accompanies table, so the caller's buffer for both the set and get calls must
        /// have the length the driver expects.
        /// </summary>
        [DllImport(CameraDllName)]
        public static extern Int32 McammSetWhiteTable(Int32 cameraIndex, IntPtr table);

        [DllImport(CameraDllName)]
        public static extern Int32 McammGetWhiteTable(Int32 cameraIndex, IntPtr table);

        /// <summary>
        /// Int32 and int are the same type in C#, so these signatures marshal exactly like the int
        /// ones. In the read call, logGain is written back through a pointer.
        /// </summary>
        [DllImport(CameraDllName)]
        public static extern Int32 McammReadAnalogGain(Int32 cameraIndex, ref Int32 logGain);

        [DllImport(CameraDllName)]
        public static extern Int32 McammWriteAnalogGain(Int32 cameraIndex, Int32 logGain);

        [DllImport(CameraDllName)]
        public static extern int McammEnable8bitCompression(int cameraIndex, bool enable);

        /// <summary>
        /// userParam passes as an opaque pointer that the marshaller never inspects. The
        /// BusresetProc delegate must stay referenced for as long as the driver can invoke it, or
        /// the garbage collector may reclaim it and a later callback would reach freed code.
        /// </summary>
        [DllImport(CameraDllName)]
        public static extern int McammSetBusresetCallback(int cameraIndex, DllCydaVia.BusresetProc callback, IntPtr userParam);
    }
}
