/*
 * Declares two parallel sets of P/Invoke entry points into the camera vendor's native driver
 * library. One set is bound to mcam.dll and the other to mcam64.dll, with the same names and
 * signatures, so a caller can send each call to whichever set matches the process's bitness. Each
 * method passes its arguments straight to the native export of the same name. Results come back
 * either as the int return value or written into the caller's variables through ref parameters.
 * Image data and references move through caller-owned unmanaged buffers or byte arrays, with their
 * sizes passed as separate arguments.
 */
using Zenlelio.Micro.Win32;
using System.Runtime.InteropServices;

namespace Zenlelio.Micro.Cameras.CydaVia
{
    /// <summary>
    /// DLL forwarder for the camera library. Calls to the camera library are forwarded to the C-DLL belonging to this class.
    /// </summary>
    internal class DllCydaViaHR
    {
        /// <summary>
        /// This is a bare file name with no path, so Windows finds it through its normal DLL search
        /// order the first time any method of this class is called. If the file is missing, a
        /// DllNotFoundException surfaces at that first call, not at startup. A process cannot load
        /// a DLL of the other bitness, so this class works only when mcam.dll matches the process;
        /// DllCydaViaHR_64 names the other library.
        /// </summary>
        public const string CameraDllName = "mcam.dll";

        /// <summary>
        /// There is no ref parameter, so the count can only come back as the return value. Every
        /// declaration here uses DllImport defaults: the platform's default calling convention, and
        /// bool marshalled as a 4-byte Win32 BOOL.
        /// </summary>
        [DllImport(CameraDllName, EntryPoint = "McamGetNumberofCameras")]
        public static extern int McamGetNumberofCameras();

        /// <summary>
        /// The Mcam-prefixed exports take no camera index. All the Mcamm-prefixed ones take the
        /// camera index as their first argument.
        /// </summary>
        [DllImport(CameraDllName, EntryPoint = "McamInit")]
        public static extern int McamInit();

        /// <summary>
        /// CamInfo is passed as a pointer to the caller's SMCAMINFO, and the native code can write
        /// through it. That struct's declared layout must therefore match the native one field for
        /// field, or the values land in the wrong fields.
        /// </summary>
        [DllImport(CameraDllName, EntryPoint = "McammInfo")]
        public static extern int McammInfo(int CameraIndex, ref DllCydaVia.SMCAMINFO CamInfo);

        [DllImport(CameraDllName, EntryPoint = "McamClose")]
        public static extern int McamClose();

        [DllImport(CameraDllName, EntryPoint = "McammClose")]
        public static extern int McammClose(int CameraIndex);

        /// <summary>
        /// enable is a by-value managed bool, marshalled as a 4-byte BOOL: true becomes 1 and false
        /// becomes 0.
        /// </summary>
        [DllImport(CameraDllName, EntryPoint = "McamSetErrorMessages")]
        public static extern int McamSetErrorMessages(bool enable);

        /// <summary>
        /// All three values are written through pointers to the caller's ints. C# requires the
        /// caller to initialise them, but whatever the library reports replaces those initial
        /// values.
        /// </summary>
        [DllImport(CameraDllName, EntryPoint = "McammGetExposureRange")]
        public static extern int McammGetExposureRange(int CameraIndex, ref int pMin, ref int pMax, ref int pInc);

        /// <summary>
        /// The exposure travels as a 32-bit int, so the largest value it can carry is
        /// 2,147,483,647, which in microseconds is about 35.8 minutes.
        /// </summary>
        [DllImport(CameraDllName, EntryPoint = "McammSetExposure")]
        public static extern int McammSetExposure(int CameraIndex, int Microseconds);

        [DllImport(CameraDllName, EntryPoint = "McammGetCurrentExposure")]
        public static extern int McammGetCurrentExposure(int CameraIndex, ref int Microseconds);

        /// <summary>
        /// Like McammGetCurrentResolution and McammGetCurrentBitsPerPixel, this has no ref
        /// parameter, so its answer is the return value itself rather than something written into
        /// the caller's variables.
        /// </summary>
        [DllImport(CameraDllName, EntryPoint = "McammGetNumberOfResolutions")]
        public static extern int McammGetNumberOfResolutions(int CameraIndex);

        /// <summary>
        /// Index selects which entry is described. Width, height and mode all come back through
        /// pointers to the caller's ints, one entry per call.
        /// </summary>
        [DllImport(CameraDllName, EntryPoint = "McammGetResolutionValues")]
        public static extern int McammGetResolutionValues(int CameraIndex, int Index,
                                                          ref int Width, ref int Heigth, ref int Mode);

        [DllImport(CameraDllName, EntryPoint = "McammSetResolution")]
        public static extern int McammSetResolution(int CameraIndex, int Resolution);

        [DllImport(CameraDllName, EntryPoint = "McammGetCurrentResolution")]
        public static extern int McammGetCurrentResolution(int CameraIndex);

        /// <summary>
        /// HasBinning is a ref bool, marshalled as a pointer to a 4-byte BOOL. The native code
        /// writes a number there, and any nonzero value reads back as true.
        /// </summary>
        [DllImport(CameraDllName, EntryPoint = "McammHasBinning")]
        public static extern int McammHasBinning(int CameraIndex, int WishedBinning, ref bool HasBinning);

        [DllImport(CameraDllName, EntryPoint = "McammSetBinning")]
        public static extern int McammSetBinning(int CameraIndex, int Binning);

        [DllImport(CameraDllName, EntryPoint = "McammGetCurrentBinning")]
        public static extern int McammGetCurrentBinning(int CameraIndex, ref int Binning);

        /// <summary>
        /// This follows the same pattern as McammHasBinning: the wished value goes in by value, and
        /// the yes-or-no answer comes back in HasBits rather than in the return value.
        /// </summary>
        [DllImport(CameraDllName, EntryPoint = "McammHasBitsPerPixel")]
        public static extern int McammHasBitsPerPixel(int CameraIndex, int WishedBpp, ref bool HasBits);

        [DllImport(CameraDllName, EntryPoint = "McammGetCurrentBitsPerPixel")]
        public static extern int McammGetCurrentBitsPerPixel(int CameraIndex);

        [DllImport(CameraDllName, EntryPoint = "McammSetBitsPerPixel")]
        public static extern int McammSetBitsPerPixel(int CameraIndex, int bpp);

        [DllImport(CameraDllName, EntryPoint = "McammGetCurrentDataSize")]
        public static extern int McammGetCurrentDataSize(int cameraIndex, ref int width, ref int height);

        /// <summary>
        /// pImageData is a raw unmanaged pointer. The buffer behind it belongs to the caller and
        /// must stay allocated and unmoved while the library writes into it; allocatedSize is the
        /// only bound the library receives. Callback is turned into a native function pointer for
        /// this call. If the library calls it after returning, the caller must still hold a
        /// reference to the delegate, or the garbage collector may collect it and the later call
        /// would jump into freed memory.
        /// </summary>
        [DllImport(CameraDllName, EntryPoint = "McammAcquisitionEx")]
        public static extern int McammAcquisitionEx(int cameraIndex, System.IntPtr pImageData, int allocatedSize, DllCydaVia.ImageProcEx Callback, System.IntPtr userParam);

        /// <summary>
        /// Start and abort take only the camera index. Frames are collected separately through
        /// McammIsFastAcquisitionReady, which is the one that carries the buffer and its size.
        /// </summary>
        [DllImport(CameraDllName, EntryPoint = "McammStartFastAcquisition")]
        public static extern int McammStartFastAcquisition(int cameraIndex);

        [DllImport(CameraDllName, EntryPoint = "McammAbortFastAcquisition")]
        public static extern int McammAbortFastAcquisition(int cameraIndex);

        /// <summary>
        /// The buffer follows the same rules as in McammAcquisitionEx: it is caller-owned and
        /// bounded only by allocatedSize. bStartNext is a by-value bool passed as a 4-byte BOOL.
        /// </summary>
        [DllImport(CameraDllName, EntryPoint = "McammIsFastAcquisitionReady")]
        public static extern int McammIsFastAcquisitionReady(int cameraIndex, System.IntPtr pImageData, int allocatedSize, bool bStartNext);

        [DllImport(CameraDllName, EntryPoint = "McammHasFrame")]
        public static extern int McammHasFrame(int CameraIndex, ref bool HasFrame);

        /// <summary>
        /// RECT is passed by reference, that is as a pointer, in both the getter and the setter.
        /// The setter therefore also gives the native code a writable pointer to the caller's
        /// struct.
        /// </summary>
        [DllImport(CameraDllName, EntryPoint = "McammGetCurrentFrameSize")]
        public static extern int McammGetCurrentFrameSize(int CameraIndex, ref NativeMethods.RECT prcSize);

        [DllImport(CameraDllName, EntryPoint = "McammSetFrameSize")]
        public static extern int McammSetFrameSize(int CameraIndex, ref NativeMethods.RECT prcSize);

        /// <summary>
        /// The three doubles travel by value as 8-byte IEEE values. Nothing on the managed side
        /// checks their range before the native call.
        /// </summary>
        [DllImport(CameraDllName, EntryPoint = "McammSetImageWhiteBalance")]
        public static extern int McammSetImageWhiteBalance(int cameraIndex, double red, double green, double blue);

        /// <summary>
        /// This has the same signature as McammSetImageWhiteBalance, so only the entry point
        /// decides which native routine receives the three values.
        /// </summary>
        [DllImport(CameraDllName, EntryPoint = "McammSetWhiteBalance")]
        public static extern int McammSetWhiteBalance(int cameraIndex, double red, double green, double blue);

        /// <summary>
        /// Each of the three doubles is passed as a pointer that the library writes through.
        /// </summary>
        [DllImport(CameraDllName, EntryPoint = "McammGetCurrentWhiteBalance")]
        public static extern int McammGetCurrentWhiteBalance(int cameraIndex, ref double red, ref double green, ref double blue);

        /// <summary>
        /// Getters write through a pointer and setters pass the value directly. The same pairing
        /// holds for exposure, binning, white balance, colour processing, trigger and shutter
        /// delay.
        /// </summary>
        [DllImport(CameraDllName, EntryPoint = "McammGetBloomingVoltage")]
        public static extern int McammGetBloomingVoltage(int cameraIndex, ref int volt);

        [DllImport(CameraDllName, EntryPoint = "McammSetBloomingVoltage")]
        public static extern int McammSetBloomingVoltage(int cameraIndex, int volt);

        [DllImport(CameraDllName, EntryPoint = "McammEnableColorProcessing")]
        public static extern int McammEnableColorProcessing(int cameraIndex, bool enable);

        [DllImport(CameraDllName, EntryPoint = "McammIsColorProcessingEnabled")]
        public static extern int McammIsColorProcessingEnabled(int cameraIndex, ref bool enable);

        /// <summary>
        /// The channel order is red, green, blue, as in the white balance methods. All three are
        /// doubles, so the compiler cannot catch them being swapped.
        /// </summary>
        [DllImport(CameraDllName, EntryPoint = "McammSetColorSaturation")]
        public static extern int McammSetColorSaturation(int cameraIndex, double red, double green, double blue);

        [DllImport(CameraDllName, EntryPoint = "McammEnableHardwareTrigger")]
        public static extern int McammEnableHardwareTrigger(int cameraIndex, bool enable);

        /// <summary>
        /// invert is a by-value 4-byte BOOL, separate from the enable flag set by
        /// McammEnableHardwareTrigger.
        /// </summary>
        [DllImport(CameraDllName, EntryPoint = "McammSetHardwareTriggerPolarity")]
        public static extern int McammSetHardwareTriggerPolarity(int cameraIndex, bool invert);

        [DllImport(CameraDllName, EntryPoint = "McammIsHardwareTriggerEnabled")]
        public static extern int McammIsHardwareTriggerEnabled(int cameraIndex, ref bool enable);

        /// <summary>
        /// The open and close delays are both ints, so swapping them compiles; the getter below
        /// reports them back in the same order.
        /// </summary>
        [DllImport(CameraDllName, EntryPoint = "McammSetShutterDelay")]
        public static extern int McammSetShutterDelay(int cameraIndex, int openDelay, int closeDelay);

        [DllImport(CameraDllName, EntryPoint = "McammGetCurrentShutterDelay")]
        public static extern int McammGetCurrentShutterDelay(int cameraIndex, ref int openDelay, ref int closeDelay);

        /// <summary>
        /// There are two by-value bools, each a 4-byte BOOL. The argument order matters because
        /// both have the same type and a swap would not be caught.
        /// </summary>
        [DllImport(CameraDllName, EntryPoint = "McammShutterControl")]
        public static extern int McammShutterControl(int cameraIndex, bool autouse, bool invert);

        /// <summary>
        /// The same delegate rule applies as in McammAcquisitionEx: the function pointer made from
        /// callBack is guaranteed only for the length of this call unless the caller keeps the
        /// delegate alive.
        /// </summary>
        [DllImport(CameraDllName, EntryPoint = "McammCalculateBlackRefEx")]
        public static extern int McammCalculateBlackRefEx(int cameraIndex, DllCydaVia.ImageProcEx callBack, System.IntPtr userParam);

        /// <summary>
        /// A byte array is marshalled as a pointer to its first element. Because byte is blittable,
        /// the array is pinned and passed directly, so anything the native code writes into it is
        /// visible after the call. The native side never sees the array's Length, so byteSize must
        /// not exceed reference.Length.
        /// </summary>
        [DllImport(CameraDllName, EntryPoint = "McammSaveBlackRef")]
        public static extern int McammSaveBlackRef(int cameraIndex, [MarshalAs(UnmanagedType.LPArray)] byte[] reference, int byteSize);

        /// <summary>
        /// The same array and byteSize rule applies as in McammSaveBlackRef.
        /// </summary>
        [DllImport(CameraDllName, EntryPoint = "McammRestoreBlackRef")]
        public static extern int McammRestoreBlackRef(int cameraIndex, [MarshalAs(UnmanagedType.LPArray)] byte[] reference, int byteSize);

        /// <summary>
        /// The flag is set by value and read back through a pointer, mirroring the white-reference
        /// pair below.
        /// </summary>
        [DllImport(CameraDllName, EntryPoint = "McammSetBlackRef")]
        public static extern int McammSetBlackRef(int cameraIndex, bool enable);

        [DllImport(CameraDllName, EntryPoint = "McammGetCurrentBlackRef")]
        public static extern int McammGetCurrentBlackRef(int cameraIndex, ref bool getBlackReference);

        /// <summary>
        /// The same delegate lifetime rule applies as in McammCalculateBlackRefEx.
        /// </summary>
        [DllImport(CameraDllName, EntryPoint = "McammCalculateWhiteRefEx")]
        public static extern int McammCalculateWhiteRefEx(int cameraIndex, DllCydaVia.ImageProcEx callBack, System.IntPtr userParam);

        [DllImport(CameraDllName, EntryPoint = "McammSetWhiteRef")]
        public static extern int McammSetWhiteRef(int cameraIndex, bool enable);

        [DllImport(CameraDllName, EntryPoint = "McammGetCurrentWhiteRef")]
        public static extern int McammGetCurrentWhiteRef(int cameraIndex, ref bool getWhiteReference);

        /// <summary>
        /// hasWhiteReference is written through a pointer to a 4-byte BOOL; any nonzero value reads
        /// back as true.
        /// </summary>
        [DllImport(CameraDllName, EntryPoint = "McammHasWhiteRef")]
        public static extern int McammHasWhiteRef(int cameraIndex, ref bool hasWhiteReference);

        /// <summary>
        /// table is an opaque pointer with no size argument. The buffer behind it must therefore be
        /// at least as large as the native library reads or writes, and nothing here states or
        /// checks that size.
        /// </summary>
        [DllImport(CameraDllName, EntryPoint = "McammSetWhiteTable")]
        public static extern int McammSetWhiteTable(int cameraIndex, System.IntPtr table);

        [DllImport(CameraDllName, EntryPoint = "McammGetWhiteTable")]
        public static extern int McammGetWhiteTable(int cameraIndex, System.IntPtr table);

        /// <summary>
        /// This is a single by-value BOOL toggle per camera.
        /// </summary>
        [DllImport(CameraDllName, EntryPoint = "McammEnable8bitCompression")]
        public static extern int McammEnable8bitCompression(int cameraIndex, bool enable);
    }

    /// <summary>
    /// DLL forwarder for the camera library. Calls to the camera library are forwarded to the C-DLL belonging to this class.
    /// </summary>
    internal class DllCydaViaHR_64
    {
        /// <summary>
        /// This uses the same bare-name lookup as DllCydaViaHR but names the other library. Every
        /// declaration below repeats DllCydaViaHR's names, entry points and signatures, so the two
        /// classes must be changed together; otherwise a caller switching on bitness gets different
        /// behaviour.
        /// </summary>
        public const string CameraDllName = "mcam64.dll";

        /// <summary>
        /// On x64 Windows there is a single native calling convention, so the default one DllImport
        /// applies here matches the export.
        /// </summary>
        [DllImport(CameraDllName, EntryPoint = "McamGetNumberofCameras")]
        public static extern int McamGetNumberofCameras();

        [DllImport(CameraDllName, EntryPoint = "McamInit")]
        public static extern int McamInit();

        /// <summary>
        /// SMCAMINFO is shared with DllCydaViaHR, so its managed layout must match the native
        /// struct in both the 32-bit and 64-bit builds. Any pointer-sized native field would have a
        /// different width in each.
        /// </summary>
        [DllImport(CameraDllName, EntryPoint = "McammInfo")]
        public static extern int McammInfo(int CameraIndex, ref DllCydaVia.SMCAMINFO CamInfo);

        [DllImport(CameraDllName, EntryPoint = "McamClose")]
        public static extern int McamClose();

        [DllImport(CameraDllName, EntryPoint = "McammClose")]
        public static extern int McammClose(int CameraIndex);

        [DllImport(CameraDllName, EntryPoint = "McamSetErrorMessages")]
        public static extern int McamSetErrorMessages(bool enable);

        /// <summary>
        /// The ref ints stay 4 bytes in this class. Only the pointers that carry them widen to 8
        /// bytes.
        /// </summary>
        [DllImport(CameraDllName, EntryPoint = "McammGetExposureRange")]
        public static extern int McammGetExposureRange(int CameraIndex, ref int pMin, ref int pMax, ref int pInc);

        [DllImport(CameraDllName, EntryPoint = "McammSetExposure")]
        public static extern int McammSetExposure(int CameraIndex, int Microseconds);

        [DllImport(CameraDllName, EntryPoint = "McammGetCurrentExposure")]
        public static extern int McammGetCurrentExposure(int CameraIndex, ref int Microseconds);

        [DllImport(CameraDllName, EntryPoint = "McammGetNumberOfResolutions")]
        public static extern int McammGetNumberOfResolutions(int CameraIndex);

        /// <summary>
        /// This has the same per-entry query as in DllCydaViaHR; Index selects the entry and three
        /// ints come back.
        /// </summary>
        [DllImport(CameraDllName, EntryPoint = "McammGetResolutionValues")]
        public static extern int McammGetResolutionValues(int CameraIndex, int Index,
                                                          ref int Width, ref int Heigth, ref int Mode);

        [DllImport(CameraDllName, EntryPoint = "McammSetResolution")]
        public static extern int McammSetResolution(int CameraIndex, int Resolution);

        [DllImport(CameraDllName, EntryPoint = "McammGetCurrentResolution")]
        public static extern int McammGetCurrentResolution(int CameraIndex);

        [DllImport(CameraDllName, EntryPoint = "McammHasBinning")]
        public static extern int McammHasBinning(int CameraIndex, int WishedBinning, ref bool HasBinning);

        [DllImport(CameraDllName, EntryPoint = "McammSetBinning")]
        public static extern int McammSetBinning(int CameraIndex, int Binning);

        [DllImport(CameraDllName, EntryPoint = "McammGetCurrentBinning")]
        public static extern int McammGetCurrentBinning(int CameraIndex, ref int Binning);

        [DllImport(CameraDllName, EntryPoint = "McammHasBitsPerPixel")]
        public static extern int McammHasBitsPerPixel(int CameraIndex, int WishedBpp, ref bool HasBits);

        [DllImport(CameraDllName, EntryPoint = "McammGetCurrentBitsPerPixel")]
        public static extern int McammGetCurrentBitsPerPixel(int CameraIndex);

        [DllImport(CameraDllName, EntryPoint = "McammSetBitsPerPixel")]
        public static extern int McammSetBitsPerPixel(int CameraIndex, int bpp);

        [DllImport(CameraDllName, EntryPoint = "McammGetCurrentDataSize")]
        public static extern int McammGetCurrentDataSize(int cameraIndex, ref int width, ref int height);

        /// <summary>
        /// In a 64-bit process IntPtr is 8 bytes and can address larger buffers. allocatedSize is
        /// still a 32-bit int, though, so the largest size either class can announce is
        /// 2,147,483,647 bytes.
        /// </summary>
        [DllImport(CameraDllName, EntryPoint = "McammAcquisitionEx")]
        public static extern int McammAcquisitionEx(int cameraIndex, System.IntPtr pImageData, int allocatedSize, DllCydaVia.ImageProcEx Callback, System.IntPtr userParam);

        [DllImport(CameraDllName, EntryPoint = "McammStartFastAcquisition")]
        public static extern int McammStartFastAcquisition(int cameraIndex);

        [DllImport(CameraDllName, EntryPoint = "McammAbortFastAcquisition")]
        public static extern int McammAbortFastAcquisition(int cameraIndex);

        /// <summary>
        /// pImageData and allocatedSize must describe the same caller-owned buffer, as in
        /// McammAcquisitionEx.
        /// </summary>
        [DllImport(CameraDllName, EntryPoint = "McammIsFastAcquisitionReady")]
        public static extern int McammIsFastAcquisitionReady(int cameraIndex, System.IntPtr pImageData, int allocatedSize, bool bStartNext);

        [DllImport(CameraDllName, EntryPoint = "McammHasFrame")]
        public static extern int McammHasFrame(int CameraIndex, ref bool HasFrame);

        [DllImport(CameraDllName, EntryPoint = "McammGetCurrentFrameSize")]
        public static extern int McammGetCurrentFrameSize(int CameraIndex, ref NativeMethods.RECT prcSize);

        /// <summary>
        /// RECT goes by reference here too, so the setter passes a pointer to the caller's struct.
        /// </summary>
        [DllImport(CameraDllName, EntryPoint = "McammSetFrameSize")]
        public static extern int McammSetFrameSize(int CameraIndex, ref NativeMethods.RECT prcSize);

        [DllImport(CameraDllName, EntryPoint = "McammSetImageWhiteBalance")]
        public static extern int McammSetImageWhiteBalance(int cameraIndex, double red, double green, double blue);

        [DllImport(CameraDllName, EntryPoint = "McammSetWhiteBalance")]
        public static extern int McammSetWhiteBalance(int cameraIndex, double red, double green, double blue);

        [DllImport(CameraDllName, EntryPoint = "McammGetCurrentWhiteBalance")]
        public static extern int McammGetCurrentWhiteBalance(int cameraIndex, ref double red, ref double green, ref double blue);

        [DllImport(CameraDllName, EntryPoint = "McammGetBloomingVoltage")]
        public static extern int McammGetBloomingVoltage(int cameraIndex, ref int volt);

        [DllImport(CameraDllName, EntryPoint = "McammSetBloomingVoltage")]
        public static extern int McammSetBloomingVoltage(int cameraIndex, int volt);

        [DllImport(CameraDllName, EntryPoint = "McammEnableColorProcessing")]
        public static extern int McammEnableColorProcessing(int cameraIndex, bool enable);

        [DllImport(CameraDllName, EntryPoint = "McammIsColorProcessingEnabled")]
        public static extern int McammIsColorProcessingEnabled(int cameraIndex, ref bool enable);

        [DllImport(CameraDllName, EntryPoint = "McammSetColorSaturation")]
        public static extern int McammSetColorSaturation(int cameraIndex, double red, double green, double blue);

        /// <summary>
        /// The bool arguments in this class are 4-byte BOOLs, exactly as in DllCydaViaHR, so flag
        /// values cross in the same form on both platforms.
        /// </summary>
        [DllImport(CameraDllName, EntryPoint = "McammEnableHardwareTrigger")]
        public static extern int McammEnableHardwareTrigger(int cameraIndex, bool enable);

        [DllImport(CameraDllName, EntryPoint = "McammSetHardwareTriggerPolarity")]
        public static extern int McammSetHardwareTriggerPolarity(int cameraIndex, bool invert);

        [DllImport(CameraDllName, EntryPoint = "McammIsHardwareTriggerEnabled")]
        public static extern int McammIsHardwareTriggerEnabled(int cameraIndex, ref bool enable);

        [DllImport(CameraDllName, EntryPoint = "McammSetShutterDelay")]
        public static extern int McammSetShutterDelay(int cameraIndex, int openDelay, int closeDelay);

        [DllImport(CameraDllName, EntryPoint = "McammGetCurrentShutterDelay")]
        public static extern int McammGetCurrentShutterDelay(int cameraIndex, ref int openDelay, ref int closeDelay);

        /// <summary>
        /// autouse and invert keep the same order as in DllCydaViaHR, so code that switches between
        /// the classes passes them identically.
        /// </summary>
        [DllImport(CameraDllName, EntryPoint = "McammShutterControl")]
        public static extern int McammShutterControl(int cameraIndex, bool autouse, bool invert);

        /// <summary>
        /// The delegate lifetime rule is the same as in the 32-bit class: keep callBack referenced
        /// for as long as the library may call it.
        /// </summary>
        [DllImport(CameraDllName, EntryPoint = "McammCalculateBlackRefEx")]
        public static extern int McammCalculateBlackRefEx(int cameraIndex, DllCydaVia.ImageProcEx callBack, System.IntPtr userParam);

        /// <summary>
        /// byteSize must not exceed reference.Length, since only the pointer to element 0 reaches
        /// the library.
        /// </summary>
        [DllImport(CameraDllName, EntryPoint = "McammSaveBlackRef")]
        public static extern int McammSaveBlackRef(int cameraIndex, [MarshalAs(UnmanagedType.LPArray)] byte[] reference, int byteSize);

        [DllImport(CameraDllName, EntryPoint = "McammRestoreBlackRef")]
        public static extern int McammRestoreBlackRef(int cameraIndex, [MarshalAs(UnmanagedType.LPArray)] byte[] reference, int byteSize);

        [DllImport(CameraDllName, EntryPoint = "McammSetBlackRef")]
        public static extern int McammSetBlackRef(int cameraIndex, bool enable);

        [DllImport(CameraDllName, EntryPoint = "McammGetCurrentBlackRef")]
        public static extern int McammGetCurrentBlackRef(int cameraIndex, ref bool getBlackReference);

        [DllImport(CameraDllName, EntryPoint = "McammCalculateWhiteRefEx")]
        public static extern int McammCalculateWhiteRefEx(int cameraIndex, DllCydaVia.ImageProcEx callBack, System.IntPtr userParam);

        [DllImport(CameraDllName, EntryPoint = "McammSetWhiteRef")]
        public static extern int McammSetWhiteRef(int cameraIndex, bool enable);

        [DllImport(CameraDllName, EntryPoint = "McammGetCurrentWhiteRef")]
        public static extern int McammGetCurrentWhiteRef(int cameraIndex, ref bool getWhiteReference);

        [DllImport(CameraDllName, EntryPoint = "McammHasWhiteRef")]
        public static extern int McammHasWhiteRef(int cameraIndex, ref bool hasWhiteReference);

        /// <summary>
        /// As in DllCydaViaHR, the pointer carries no size, so the caller's buffer must fit what
        /// the library expects.
        /// </summary>
        [DllImport(CameraDllName, EntryPoint = "McammSetWhiteTable")]
        public static extern int McammSetWhiteTable(int cameraIndex, System.IntPtr table);

        [DllImport(CameraDllName, EntryPoint = "McammGetWhiteTable")]
        public static extern int McammGetWhiteTable(int cameraIndex, System.IntPtr table);

        /// <summary>
        /// Any new export needs a declaration with the same signature in both classes to keep the
        /// two bindings interchangeable.
        /// </summary>
        [DllImport(CameraDllName, EntryPoint = "McammEnable8bitCompression")]
        public static extern int McammEnable8bitCompression(int cameraIndex, bool enable);
    }
}
