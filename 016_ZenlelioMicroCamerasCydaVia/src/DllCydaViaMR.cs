/*
 * Declares the P/Invoke entry points through which managed code calls the camera driver, once
 * against a 32-bit DLL and once against a 64-bit DLL with matching signatures. Every method is
 * static extern, so each call goes straight to the native export of the same name with stdcall
 * convention and no last-error capture, and the native int comes back unchanged. Inputs go as
 * plain ints, doubles and 4-byte BOOLs. Results come back through ref parameters, caller-owned
 * IntPtr buffers or pinned byte arrays, and the callback overloads pass a delegate to native code
 * as a function pointer. Only the class whose DLL matches the process bitness can load, so a
 * caller uses one of the two per process.
 */
using System;
using System.Runtime.InteropServices;

namespace Zenlelio.Micro.Cameras.CydaVia
{
    /// <summary>
    /// Holds the 32-bit bindings. Every member is static, so the class carries no instance state.
    /// Because no EntryPoint is given, DllImport uses each method name as the export name, so a
    /// method name must match an export of mcammr.dll exactly or the first call throws
    /// EntryPointNotFoundException.
    /// </summary>
    internal class DllCydaViaMR
    {
        /// <summary>
        /// The constructor does nothing, and since all members are static an instance adds nothing;
        /// calls are made on the type itself.
        /// </summary>
        public DllCydaViaMR()
        {
        }

        /// <summary>
        /// Being const lets it serve as the DllImport argument, which must be a compile-time
        /// constant. As a bare file name it is found through the Windows DLL search order. The DLL
        /// loads lazily on the first call, so a missing file shows up only then, as
        /// DllNotFoundException.
        /// </summary>
        public const string CameraDllName = "mcammr.dll";

        /// <summary>
        /// The result comes back as the return value itself, not through a ref parameter. With
        /// SetLastError = false, Marshal.GetLastWin32Error tells nothing about this call or any
        /// other here.
        /// </summary>
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McamGetNumberofCameras();

        /// <summary>
        /// Takes no arguments and touches no managed state; whatever it sets up lives inside the
        /// native library.
        /// </summary>
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McamInit();

        /// <summary>
        /// The struct goes by reference, so the marshaler copies it in and copies it back out after
        /// the call. Its declared layout in DllCydaVia must match what the native side writes, or
        /// values land at the wrong offsets.
        /// </summary>
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammInfo(int CameraIndex, ref DllCydaVia.SMCAMINFO CamInfo);
        
        /// <summary>
        /// Takes no camera index, unlike the Mcamm calls, so it is not tied to any one camera.
        /// </summary>
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McamClose();

        /// <summary>
        /// The bool marshals by default as a 4-byte Win32 BOOL, so native code sees 0 or 1 in a
        /// 4-byte slot rather than a single byte.
        /// </summary>
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McamSetErrorMessages(bool enable);

        // exposure time
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammGetExposureRange(int CameraIndex, ref int pMin, ref int pMax, ref int pInc);

        /// <summary>
        /// The value goes as a 4-byte int by value. Nothing here clamps it or checks it against the
        /// range reported by McammGetExposureRange, so any such check is up to the caller.
        /// </summary>
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammSetExposure(int CameraIndex, int Microseconds);

        /// <summary>
        /// Using ref rather than out means C# requires the variable to be assigned before the call.
        /// Its value is copied in, and whatever the native side leaves there is copied back.
        /// </summary>
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammGetCurrentExposure(int CameraIndex, ref int Microseconds);

        // resolution
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammGetNumberOfResolutions(int CameraIndex);

        /// <summary>
        /// Three separate refs are filled in one call, each of which must be a distinct, assigned
        /// variable. The parameter names play no part in marshaling; only their types and order
        /// must match the export.
        /// </summary>
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammGetResolutionValues(int CameraIndex, int Index, ref int Width, ref int Heigth, 
									ref int Mode);

        /// <summary>
        /// Takes the selection as a plain int. The getter below, like the count call above, returns
        /// its value directly rather than through a ref, so for these calls the int return is the
        /// data itself.
        /// </summary>
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammSetResolution(int CameraIndex, int Resolution);

        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammGetCurrentResolution(int CameraIndex);

        // frame settings
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammHasBinning(int CameraIndex, int WishedBinning, ref bool HasBinning);
        
        /// <summary>
        /// Takes the binning as a plain int. Nothing in these declarations links it to
        /// McammHasBinning or McammGetCurrentBinning, so pairing them is left to the caller.
        /// </summary>
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammSetBinning(int CameraIndex, int Binning);
        
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammGetCurrentBinning(int CameraIndex, ref int Binning);

        /// <summary>
        /// A ref bool marshals as a pointer to a 4-byte BOOL, so the native side writes 4 bytes and
        /// any nonzero value reads back as true.
        /// </summary>
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammHasBitsPerPixel(int CameraIndex, int WishedBpp, ref bool HasBits);

        /// <summary>
        /// Returns its result directly, the same shape as McammGetCurrentResolution, with no ref
        /// parameter involved.
        /// </summary>
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammGetCurrentBitsPerPixel(int CameraIndex);
        
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammSetBitsPerPixel(int CameraIndex, int bpp);

        /// <summary>
        /// The lowercase parameter names here and in the calls below make no difference to
        /// marshaling; only the types and their order matter.
        /// </summary>
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammGetCurrentDataSize(int cameraIndex, ref int width, ref int height);

        // acquisition
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammAcquisitionEx(int cameraIndex, IntPtr pImageData, int allocatedSize, 
									DllCydaVia.ImageProcEx Callback, IntPtr userParam);

        /// <summary>
        /// Takes only the camera index and no buffer; the buffer is supplied later, on each
        /// McammIsFastAcquisitionReady call.
        /// </summary>
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammStartFastAcquisition(int cameraIndex);

        /// <summary>
        /// Same shape as the start call; both act on a single camera index.
        /// </summary>
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammAbortFastAcquisition(int cameraIndex);
        
        /// <summary>
        /// The IntPtr must point to caller-owned unmanaged memory of at least allocatedSize bytes.
        /// The marshaler passes only the pointer and the int, so keeping the two in agreement is
        /// the caller's duty. bStartNext goes as a 4-byte BOOL.
        /// </summary>
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammIsFastAcquisitionReady(int cameraIndex, IntPtr pImageData, int allocatedSize, 
									bool bStartNext);
        
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammHasFrame(int CameraIndex, ref bool HasFrame);

        /// <summary>
        /// The RECT goes by reference, so the native side fills the caller's struct in place.
        /// </summary>
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammGetCurrentFrameSize(int CameraIndex, ref Win32.NativeMethods.RECT prcSize);
        
        /// <summary>
        /// Taken by ref, so the marshaler passes a pointer to the caller's struct and copies any
        /// change back after the call.
        /// </summary>
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammSetFrameSize(int CameraIndex, ref Win32.NativeMethods.RECT prcSize);

        // image processing
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammSetImageWhiteBalance(int cameraIndex, double red, double green, double blue);

        /// <summary>
        /// This has exactly the same signature as McammSetImageWhiteBalance above, so the compiler
        /// cannot catch a call to the wrong one.
        /// </summary>
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammSetWhiteBalance(int cameraIndex, double red, double green, double blue);
        
        /// <summary>
        /// The three doubles are each 8 bytes and passed by reference, in the order red, green,
        /// blue.
        /// </summary>
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammGetCurrentWhiteBalance(int cameraIndex, ref double red, ref double green, 
									ref double blue);

        /// <summary>
        /// The voltage is a plain int in both the getter and the setter below; no unit conversion
        /// happens on the managed side.
        /// </summary>
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammGetBloomingVoltage(int cameraIndex, ref int volt);
        
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammSetBloomingVoltage(int cameraIndex, int volt);

        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammEnableColorProcessing(int cameraIndex, bool enable);
        
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammIsColorProcessingEnabled(int cameraIndex, ref bool enable);
        
        /// <summary>
        /// Takes three doubles by value, in the same red, green, blue order as the white-balance
        /// calls.
        /// </summary>
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammSetColorSaturation(int cameraIndex, double red, double green, double blue);

        // hardware trigger, shutter and shuttercontrol
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammEnableHardwareTrigger(int cameraIndex, bool enable);
        
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammSetHardwareTriggerPolarity(int cameraIndex, bool invert);
        
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammIsHardwareTriggerEnabled(int cameraIndex, ref bool enable);
        
        /// <summary>
        /// Both delays are plain ints, openDelay before closeDelay. Swapping the arguments still
        /// compiles, so argument order is the only guard.
        /// </summary>
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammSetShutterDelay(int cameraIndex, int openDelay, int closeDelay);
        
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammGetCurrentShutterDelay(int cameraIndex, ref int openDelay, ref int closeDelay);
        
        /// <summary>
        /// autouse comes before invert, and both are 4-byte BOOLs. As with the delays, the shared
        /// type means a swapped pair compiles silently.
        /// </summary>
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammShutterControl(int cameraIndex, bool autouse, bool invert);

        // Black/White reference
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammCalculateBlackRefEx(int cameraIndex, DllCydaVia.ImageProcEx callBack, IntPtr userParam);
        
        /// <summary>
        /// byte is blittable, so the marshaler pins the caller's array and passes its address
        /// instead of copying it, and the native side reads and writes the array itself.
        /// SizeParamIndex = 2 names byteSize as the length, but native code receives only the
        /// pointer, so byteSize must not exceed reference.Length.
        /// </summary>
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammSaveBlackRef(int cameraIndex, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex=2)] byte [] reference, int byteSize);
        
        /// <summary>
        /// Uses the same pinned-array passing as the save call. A null array marshals as a null
        /// pointer.
        /// </summary>
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammRestoreBlackRef(int cameraIndex, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] reference, int byteSize);
        
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammSetBlackRef(int cameraIndex, bool enable);
        
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammGetCurrentBlackRef(int cameraIndex, ref bool getBlackReference);

        /// <summary>
        /// The delegate is converted to a function pointer that stays valid only while the delegate
        /// object is reachable. If native code calls it after this method returns, the caller must
        /// keep a reference to the delegate for as long as that can happen; the same holds for the
        /// acquisition and black-reference callbacks.
        /// </summary>
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammCalculateWhiteRefEx(int cameraIndex, DllCydaVia.ImageProcEx callBack, 
									IntPtr userParam);
        
        /// <summary>
        /// enable goes by value as a BOOL, while the matching getter below reports its state
        /// through a ref bool.
        /// </summary>
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammSetWhiteRef(int cameraIndex, bool enable);
        
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammGetCurrentWhiteRef(int cameraIndex, ref bool getWhiteReference);
        
        /// <summary>
        /// This has the same shape as McammGetCurrentWhiteRef, an int index plus a ref bool, so
        /// only the names tell the two apart.
        /// </summary>
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammHasWhiteRef(int cameraIndex, ref bool hasWhiteReference);
        
        /// <summary>
        /// The table is a raw pointer with no size argument, so the size must be known from outside
        /// these signatures. The caller allocates and frees that memory.
        /// </summary>
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammSetWhiteTable(int cameraIndex, IntPtr table);

        /// <summary>
        /// Has the same raw-pointer shape as the setter; the native side can only write into memory
        /// the caller has already allocated.
        /// </summary>
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammGetWhiteTable(int cameraIndex, IntPtr table);
    }

    /// <summary>
    /// The 64-bit counterpart mirrors every signature of the 32-bit class, so a caller can switch
    /// between the two by process bitness. Nothing ties the classes together at compile time, so
    /// any change to one declaration must be copied to the other.
    /// </summary>
    internal class DllCydaViaMR_64
    {
        public DllCydaViaMR_64()
        {
        }

        /// <summary>
        /// A separate constant is needed because DllImport binds to a fixed name. Loading this DLL
        /// into a 32-bit process, or the other one into a 64-bit process, fails on the first call
        /// with BadImageFormatException.
        /// </summary>
        public const string CameraDllName = "mcammr64.dll";

        /// <summary>
        /// On x64 there is a single native calling convention, so StdCall is accepted here but has
        /// no effect.
        /// </summary>
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McamGetNumberofCameras();

        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McamInit();

        /// <summary>
        /// SMCAMINFO is shared with the 32-bit class, so its layout must also fit this DLL; any
        /// pointer-sized field in it would change size between the two processes.
        /// </summary>
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammInfo(int CameraIndex, ref DllCydaVia.SMCAMINFO CamInfo);

        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McamClose();

        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McamSetErrorMessages(bool enable);

        // exposure time
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammGetExposureRange(int CameraIndex, ref int pMin, ref int pMax, ref int pInc);

        /// <summary>
        /// An int stays 4 bytes in a 64-bit process, so every int parameter here has the same range
        /// as in the 32-bit class.
        /// </summary>
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammSetExposure(int CameraIndex, int Microseconds);

        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammGetCurrentExposure(int CameraIndex, ref int Microseconds);

        // resolution
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammGetNumberOfResolutions(int CameraIndex);

        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammGetResolutionValues(int CameraIndex, int Index, ref int Width, ref int Heigth,
                                    ref int Mode);

        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammSetResolution(int CameraIndex, int Resolution);

        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammGetCurrentResolution(int CameraIndex);

        // frame settings
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammHasBinning(int CameraIndex, int WishedBinning, ref bool HasBinning);

        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammSetBinning(int CameraIndex, int Binning);

        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammGetCurrentBinning(int CameraIndex, ref int Binning);

        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammHasBitsPerPixel(int CameraIndex, int WishedBpp, ref bool HasBits);

        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammGetCurrentBitsPerPixel(int CameraIndex);

        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammSetBitsPerPixel(int CameraIndex, int bpp);

        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammGetCurrentDataSize(int cameraIndex, ref int width, ref int height);

        // acquisition
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammAcquisitionEx(int cameraIndex, IntPtr pImageData, int allocatedSize,
                                    DllCydaVia.ImageProcEx Callback, IntPtr userParam);

        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammStartFastAcquisition(int cameraIndex);

        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammAbortFastAcquisition(int cameraIndex);

        /// <summary>
        /// IntPtr widens to 8 bytes here while allocatedSize stays an int, so one buffer can be
        /// described only up to int.MaxValue bytes.
        /// </summary>
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammIsFastAcquisitionReady(int cameraIndex, IntPtr pImageData, int allocatedSize,
                                    bool bStartNext);

        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammHasFrame(int CameraIndex, ref bool HasFrame);

        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammGetCurrentFrameSize(int CameraIndex, ref Win32.NativeMethods.RECT prcSize);

        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammSetFrameSize(int CameraIndex, ref Win32.NativeMethods.RECT prcSize);

        // image processing
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammSetImageWhiteBalance(int cameraIndex, double red, double green, double blue);

        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammSetWhiteBalance(int cameraIndex, double red, double green, double blue);

        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammGetCurrentWhiteBalance(int cameraIndex, ref double red, ref double green,
                                    ref double blue);

        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammGetBloomingVoltage(int cameraIndex, ref int volt);

        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammSetBloomingVoltage(int cameraIndex, int volt);

        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammEnableColorProcessing(int cameraIndex, bool enable);

        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammIsColorProcessingEnabled(int cameraIndex, ref bool enable);

        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammSetColorSaturation(int cameraIndex, double red, double green, double blue);

        // hardware trigger, shutter and shuttercontrol
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammEnableHardwareTrigger(int cameraIndex, bool enable);

        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammSetHardwareTriggerPolarity(int cameraIndex, bool invert);

        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammIsHardwareTriggerEnabled(int cameraIndex, ref bool enable);

        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammSetShutterDelay(int cameraIndex, int openDelay, int closeDelay);

        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammGetCurrentShutterDelay(int cameraIndex, ref int openDelay, ref int closeDelay);

        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammShutterControl(int cameraIndex, bool autouse, bool invert);

        // Black/White reference
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammCalculateBlackRefEx(int cameraIndex, DllCydaVia.ImageProcEx callBack, IntPtr userParam);

        /// <summary>
        /// The same pinning applies here: the caller's array is passed directly, and byteSize must
        /// stay within its length.
        /// </summary>
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammSaveBlackRef(int cameraIndex, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] reference, int byteSize);

        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammRestoreBlackRef(int cameraIndex, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] reference, int byteSize);

        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammSetBlackRef(int cameraIndex, bool enable);

        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammGetCurrentBlackRef(int cameraIndex, ref bool getBlackReference);

        /// <summary>
        /// As in the 32-bit class, the delegate must stay reachable for as long as native code may
        /// call through its pointer.
        /// </summary>
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammCalculateWhiteRefEx(int cameraIndex, DllCydaVia.ImageProcEx callBack,
                                    IntPtr userParam);

        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammSetWhiteRef(int cameraIndex, bool enable);

        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammGetCurrentWhiteRef(int cameraIndex, ref bool getWhiteReference);

        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammHasWhiteRef(int cameraIndex, ref bool hasWhiteReference);

        /// <summary>
        /// The IntPtr carries a full 64-bit address here, so memory from Marshal.AllocHGlobal can
        /// be passed to either class unchanged.
        /// </summary>
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammSetWhiteTable(int cameraIndex, IntPtr table);

        /// <summary>
        /// As with the setter, the caller owns the memory behind the pointer and must allocate it
        /// before the call.
        /// </summary>
        [DllImport(CameraDllName, CallingConvention = CallingConvention.StdCall, SetLastError = false)]
        public static extern int McammGetWhiteTable(int cameraIndex, IntPtr table);
    }
}
