/*
 * Declares the static P/Invoke bindings a caller uses to drive the 64-bit camera runtime. Each
 * method is an extern stub that forwards its arguments to the native export named in its attribute
 * and returns the native int unchanged, with no checking or state of its own. All entry points
 * load from the main runtime library except the image-processing call, which loads from a separate
 * library and takes the context pointer produced by McammGetIPInfo. Structures and callback
 * delegate types come from the DllCydaVia class and the shared RECT type, so those declarations
 * must keep the native layouts these stubs rely on.
 */
using System;
using System.Runtime.InteropServices;

namespace Zenlelio.Micro.Cameras.CydaVia
{
  /// <summary>
  /// Imported dll wrapper class for CydaVia.
  /// </summary>
  /// <remarks>
  /// Functions, declared in the native Dll:
  ///
  /// MR_API int MR_CALLCONV McamGetNumberofCameras ();
  ///
  /// MR_API int MR_CALLCONV McamInit ();
  ///
  /// MR_API int MR_CALLCONV McamClose ();
  ///
  /// MR_API int MR_CALLCONV McamSetErrorMessages (BOOL enable);
  ///
  /// MR_API int MR_CALLCONV McammInit (MRHANDLE camindex);
  ///
  /// MR_API int MR_CALLCONV McammInfo (MRHANDLE camindex, OUT tSMCAMINFO * camInfo);
  ///
  /// MR_API int MR_CALLCONV McammClose (MRHANDLE camindex);
  ///
  /// MR_API int MR_CALLCONV McammGetExposureRange (MRHANDLE camindex, OUT int * Min, OUT int * Max, OUT int * Inc);
  ///
  /// MR_API int MR_CALLCONV McammSetExposure (MRHANDLE camindex, int Microseconds);
  ///
  /// MR_API int MR_CALLCONV McammGetCurrentExposure (MRHANDLE camindex, OUT int * Microseconds);
  ///
  /// MR_API int MR_CALLCONV McammGetNumberOfResolutions (MRHANDLE camindex);
  ///
  /// MR_API int MR_CALLCONV McammGetResolutionValues (MRHANDLE camindex, int Index, OUT int * Width, OUT int * Heigth, OUT int * Mode);
  ///
  /// MR_API int MR_CALLCONV McammSetResolution (MRHANDLE camindex, int Resolution);
  ///
  /// MR_API int MR_CALLCONV McammGetCurrentResolution (MRHANDLE camindex);
  ///
  /// MR_API int MR_CALLCONV McammHasBinning (int camindex, int withBinning, OUT int * hasBinning);
  ///
  /// MR_API int MR_CALLCONV McammSetBinning (MRHANDLE camindex, int Binning);
  ///
  /// MR_API int MR_CALLCONV McammGetCurrentBinning (MRHANDLE camindex, OUT int * Binning);
  ///
  /// MR_API int MR_CALLCONV McammHasBitsPerPixel (int camindex, int withBitsPerPixel, OUT int * hasBinning);
  ///
  /// MR_API int MR_CALLCONV McammGetCurrentBitsPerPixel (MRHANDLE camindex);
  ///
  /// MR_API int MR_CALLCONV McammSetBitsPerPixel (MRHANDLE camindex, int bitsperpixel);
  ///
  /// MR_API int MR_CALLCONV McammAcquisitionEx (MRHANDLE camindex, BYTE * pImageData_, int allocatedSize, ImageProcEx callBack, void * userParam);
  ///
  /// MR_API int MR_CALLCONV McammStartFastAcquisition (MRHANDLE camindex);
  ///
  /// MR_API int MR_CALLCONV McammAbortFastAcquisition (MRHANDLE camindex);
  ///
  /// MR_API int MR_CALLCONV McammIsFastAcquisitionReady (MRHANDLE camindex, BYTE * pImageData_, int allocatedSize, BOOL bStartNext);
  ///
  /// MR_API int MR_CALLCONV McammSetExposureSequence (MRHANDLE camindex, int lengthOfSequence, int * microseconds);
  ///
  /// MR_API int MR_CALLCONV McammStartContinuousAcquisition (MRHANDLE camindex, int priority, void * userParam);
  ///
  /// MR_API int MR_CALLCONV McammGetIPInfo (MRHANDLE camindex, BYTE ** pContext, int * contextByteSize, ContinuousCallbackProc callback, int * imageByteSize);
  ///
  /// MR_API int MR_CALLCONV McammStopContinuousAcquisition (MRHANDLE camindex);
  ///
  /// MR_API int MR_CALLCONV McammHasFrame (MRHANDLE camindex, OUT BOOL * hasFrame);
  ///
  /// MR_API int MR_CALLCONV McammGetCurrentFrameSize (MRHANDLE camindex, tMrRect * pResolution);
  ///
  /// MR_API int MR_CALLCONV McammSetFrameSize (MRHANDLE camindex, tMrRect * pResolution);
  ///
  /// MR_API int MR_CALLCONV McammSetImageWhiteBalance (MRHANDLE camindex, double red, double green, double blue);
  ///
  /// MR_API int MR_CALLCONV McammSetWhiteBalance (MRHANDLE camindex, double red, double green, double blue);
  ///
  /// MR_API int MR_CALLCONV McammGetCurrentWhiteBalance (MRHANDLE camindex, double * red, double * green, double * blue);
  ///
  /// MR_API int MR_CALLCONV McammSetHardwareCorrectionLevels (MRHANDLE camindex, int brightness, int red, int green, int blue);
  ///
  /// MR_API int MR_CALLCONV McammGetBloomingVoltage (MRHANDLE camindex, int * volt);
  ///
  /// MR_API int MR_CALLCONV McammSetBloomingVoltage (MRHANDLE camindex, int volt);
  ///
  /// MR_API int MR_CALLCONV McammGetCurrentDataSize (int cameraIndex, long * width, long * height);
  ///
  /// MR_API int MR_CALLCONV McammEnableColorProcessing (int cameraIndex, BOOL enable);
  ///
  /// MR_API int MR_CALLCONV McammIsColorProcessingEnabled (int cameraIndex, BOOL * enable);
  ///
  /// MR_API int MR_CALLCONV McammSetColorSaturation (int cameraIndex, double red, double green, double blue);
  ///
  /// MR_API int MR_CALLCONV McammEnableHardwareTrigger (int cameraIndex, BOOL enable);
  ///
  /// MR_API int MR_CALLCONV McammSetHardwareTriggerPolarity (int cameraIndex, BOOL invert);
  ///
  /// MR_API int MR_CALLCONV McammIsHardwareTriggerEnabled (int cameraIndex, BOOL * enable);
  ///
  /// MR_API int MR_CALLCONV McammSetShutterDelay (int cameraIndex, int openDelay, int closeDelay);
  ///
  /// MR_API int MR_CALLCONV McammGetCurrentShutterDelay (int cameraIndex, int * openDelay, int * closeDelay);
  ///
  /// MR_API int MR_CALLCONV McammShutterControl (int cameraIndex, BOOL autouse, BOOL invert);
  ///
  /// MR_API int MR_CALLCONV McammShutterControlTTLOut2 (int cameraIndex, BOOL autouse, BOOL invert, BOOL preSkip, BOOL readout, BOOL postSkip);
  ///
  /// MR_API int MR_CALLCONV McammCalculateBlackRefEx (int cameraIndex, ImageProcEx callBack, void * userParam);
  ///
  /// MR_API int MR_CALLCONV McammSaveBlackRef (int cameraIndex, BYTE * reference, int byteSize);
  ///
  /// MR_API int MR_CALLCONV McammRestoreBlackRef (int cameraIndex, BYTE * reference, int byteSize);
  ///
  /// MR_API int MR_CALLCONV McammSetBlackRef (int cameraIndex, BOOL enable);
  ///
  /// MR_API int MR_CALLCONV McammGetCurrentBlackRef (int cameraIndex, BOOL * getBlackReference);
  ///
  /// MR_API int MR_CALLCONV McammCalculateWhiteRefEx (int cameraIndex, ImageProcEx callBack, void * userParam);
  ///
  /// MR_API int MR_CALLCONV McammSetWhiteRef (int cameraIndex, BOOL enable);
  ///
  /// MR_API int MR_CALLCONV McammGetCurrentWhiteRef (int cameraIndex, BOOL * getWhiteReference);
  ///
  /// MR_API int MR_CALLCONV McammHasWhiteRef (int cameraIndex, BOOL * hasWhiteReference);
  ///
  /// MR_API int MR_CALLCONV McammSetWhiteTable (int cameraIndex, void * table);
  ///
  /// MR_API int MR_CALLCONV McammGetWhiteTable (int cameraIndex, void * table);
  ///
  /// MR_API int MR_CALLCONV McammReadAnalogGain (int cameraIndex, int * logGain);
  ///
  /// MR_API int MR_CALLCONV McammWriteAnalogGain (int cameraIndex, int logGain);
  ///
  /// MR_API int MR_CALLCONV McammEnable8bitCompression (int cameraIndex, BOOL enable);
  ///
  /// MR_API int MR_CALLCONV McammSetBusresetCallback (int cameraIndex, BusresetProc callback, void * userParam);
  ///
  /// </remarks>
  public class DllCydaViaMR3_64
  {
    #region constants

    /// <summary>
    /// Library names are compile-time constants baked into every DllImport attribute below. The
    /// loader resolves them at the first call through the normal DLL search path, so a missing
    /// library surfaces as DllNotFoundException and a library of the wrong bitness as
    /// BadImageFormatException only at that call, not when the class loads.
    /// </summary>
    public const string CameraDllName   = "mrfw64.dll";
    /// <summary>
    /// Only McammExecuteIPFunction binds to this library. Its context argument comes from
    /// McammGetIPInfo in the main library, so the processing path needs both libraries present and
    /// of the same bitness.
    /// </summary>
    public const string CameraIPDllName = "mrfw64ip.dll";

    #endregion constants

    //-----------------------------------------------------------------------

    #region functions

    [DllImport(CameraDllName, EntryPoint = "McamGetNumberofCameras")]
    public static extern int McamGetNumberofCameras();

    /// <summary>
    /// Library-wide calls with the Mcam prefix take no camera index, while every Mcamm call takes
    /// the index as its first argument. The native header types that argument as MRHANDLE in some
    /// places and int in others; here it is always a 32-bit int.
    /// </summary>
    [DllImport(CameraDllName, EntryPoint = "McamInit")]
    public static extern int McamInit();

    [DllImport(CameraDllName, EntryPoint = "McammInit")]
    public static extern int McammInit(int CameraIndex);

    /// <summary>
    /// CamInfo is passed by reference, so the native side fills a caller-owned SMCAMINFO through
    /// its address. The managed struct layout must match the native tSMCAMINFO field for field, or
    /// the values read back will be shifted.
    /// </summary>
    [DllImport(CameraDllName, EntryPoint = "McammInfo")]
    public static extern int McammInfo(int CameraIndex, ref DllCydaVia.SMCAMINFO CamInfo);

    [DllImport(CameraDllName, EntryPoint = "McamClose")]
    public static extern int McamClose();

    [DllImport(CameraDllName, EntryPoint = "McammClose")]
    public static extern int McammClose(int CameraIndex);

    /// <summary>
    /// By default a managed bool parameter marshals as a 4-byte Win32 BOOL, which matches the
    /// native BOOL. The same default applies to every bool and ref bool argument in this class.
    /// </summary>
    [DllImport(CameraDllName, EntryPoint = "McamSetErrorMessages")]
    public static extern int McamSetErrorMessages(bool enable);

    /// <summary>
    /// The three ref ints are outputs written by the native call. C# requires them to be assigned
    /// before the call, but only their values after the call matter.
    /// </summary>
    [DllImport(CameraDllName, EntryPoint = "McammGetExposureRange")]
    public static extern int McammGetExposureRange(int CameraIndex, ref int pMin, ref int pMax, ref int pInc);

    /// <summary>
    /// Microseconds is a plain 32-bit int, so the largest exposure this signature can express is
    /// int.MaxValue, 2147483647 microseconds, about 2147 seconds or just under 36 minutes.
    /// </summary>
    [DllImport(CameraDllName, EntryPoint = "McammSetExposure")]
    public static extern int McammSetExposure(int CameraIndex, int Microseconds);

    [DllImport(CameraDllName, EntryPoint = "McammGetCurrentExposure")]
    public static extern int McammGetCurrentExposure(int CameraIndex, ref int Microseconds);

    /// <summary>
    /// The count comes back directly as the int result rather than through a ref argument, so
    /// status and value share one return. McammGetCurrentResolution and McammGetCurrentBitsPerPixel
    /// follow the same pattern.
    /// </summary>
    [DllImport(CameraDllName, EntryPoint = "McammGetNumberOfResolutions")]
    public static extern int McammGetNumberOfResolutions(int CameraIndex);

    /// <summary>
    /// Width, Heigth and Mode are outputs for the entry chosen by Index. Heigth keeps the spelling
    /// of the native parameter, and binding is by position, so the spelling has no effect on
    /// marshalling.
    /// </summary>
    [DllImport(CameraDllName, EntryPoint = "McammGetResolutionValues")]
    public static extern int McammGetResolutionValues(int CameraIndex, int Index, ref int Width, ref int Heigth,
                                                      ref int Mode);

    [DllImport(CameraDllName, EntryPoint = "McammSetResolution")]
    public static extern int McammSetResolution(int CameraIndex, int Resolution);

    [DllImport(CameraDllName, EntryPoint = "McammGetCurrentResolution")]
    public static extern int McammGetCurrentResolution(int CameraIndex);

    /// <summary>
    /// Natively this output is an int pointer. Declaring it as ref bool still lines up because bool
    /// marshals as a 4-byte BOOL, and any nonzero value the native side writes reads back as true.
    /// </summary>
    [DllImport(CameraDllName, EntryPoint = "McammHasBinning")]
    public static extern int McammHasBinning(int CameraIndex, int WishedBinning, ref bool HasBinning);

    [DllImport(CameraDllName, EntryPoint = "McammSetBinning")]
    public static extern int McammSetBinning(int CameraIndex, int Binning);

    [DllImport(CameraDllName, EntryPoint = "McammGetCurrentBinning")]
    public static extern int McammGetCurrentBinning(int CameraIndex, ref int Binning);

    /// <summary>
    /// HasBits follows the same int-to-bool rule as HasBinning.
    /// </summary>
    [DllImport(CameraDllName, EntryPoint = "McammHasBitsPerPixel")]
    public static extern int McammHasBitsPerPixel(int CameraIndex, int WishedBpp, ref bool HasBits);

    [DllImport(CameraDllName, EntryPoint = "McammGetCurrentBitsPerPixel")]
    public static extern int McammGetCurrentBitsPerPixel(int CameraIndex);

    [DllImport(CameraDllName, EntryPoint = "McammSetBitsPerPixel")]
    public static extern int McammSetBitsPerPixel(int CameraIndex, int bpp);

    /// <summary>
    /// The native header declares these as long pointers. On Windows a C long is 32 bits even in
    /// 64-bit processes, which is why ref int matches them.
    /// </summary>
    [DllImport(CameraDllName, EntryPoint = "McammGetCurrentDataSize")]
    public static extern int McammGetCurrentDataSize(int cameraIndex, ref int width, ref int height);

    /// <summary>
    /// pImageData must point at memory that does not move during the native write, such as
    /// Marshal.AllocHGlobal memory or a pinned array, and allocatedSize gives its length in bytes.
    /// The marshaler turns Callback into a native function pointer that is valid only while the
    /// delegate object is alive, so keep a reference to the delegate until native code can no
    /// longer call it.
    /// </summary>
    [DllImport(CameraDllName, EntryPoint = "McammAcquisitionEx")]
    public static extern int McammAcquisitionEx(int cameraIndex, IntPtr pImageData, int allocatedSize,
                                                DllCydaVia.ImageProcEx Callback, IntPtr userParam);

    [DllImport(CameraDllName, EntryPoint = "McammStartFastAcquisition")]
    public static extern int McammStartFastAcquisition(int cameraIndex);

    [DllImport(CameraDllName, EntryPoint = "McammAbortFastAcquisition")]
    public static extern int McammAbortFastAcquisition(int cameraIndex);

    /// <summary>
    /// Every poll passes the destination buffer and its byte size again, so the buffer rules of
    /// McammAcquisitionEx apply on each call.
    /// </summary>
    [DllImport(CameraDllName, EntryPoint = "McammIsFastAcquisitionReady")]
    public static extern int McammIsFastAcquisitionReady(int cameraIndex, IntPtr pImageData, int allocatedSize,
                                                         bool bStartNext);

    /// <summary>
    /// context receives a pointer written by the native side (BYTE** natively), and the caller
    /// later passes it unchanged to McammExecuteIPFunction. contextByteSize and imageByteSize also
    /// come back through ref. The callback delegate has the same lifetime rule as the one in
    /// McammAcquisitionEx.
    /// </summary>
    [DllImport(CameraDllName, EntryPoint = "McammGetIPInfo")]
    public static extern int McammGetIPInfo(int cameraIndex, ref IntPtr context, ref int contextByteSize,
                                            DllCydaVia.ContinuousCallbackProc callback, ref int imageByteSize);

    /// <summary>
    /// context is the pointer obtained from McammGetIPInfo. Both image pointers must address native
    /// or pinned memory, because the raw IntPtr values are handed over without any copying or
    /// pinning by the marshaler.
    /// </summary>
    [DllImport(CameraIPDllName, EntryPoint = "McammExecuteIPFunction")]
    public static extern int McammExecuteIPFunction(IntPtr context, IntPtr imageData, IntPtr imageDataToProcess);

    /// <summary>
    /// microseconds points at lengthOfSequence consecutive 32-bit ints in unmanaged or pinned
    /// memory. For example, a sequence of 3 exposures takes 12 bytes, allocated with
    /// Marshal.AllocHGlobal(3 * sizeof(int)) and filled with Marshal.Copy.
    /// </summary>
    [DllImport(CameraDllName, EntryPoint = "McammSetExposureSequence")]
    public static extern int McammSetExposureSequence(int cameraIndex, int lengthOfSequence, IntPtr microseconds);

    /// <summary>
    /// userParam is an opaque pointer passed straight through to native code; IntPtr.Zero passes a
    /// null pointer.
    /// </summary>
    [DllImport(CameraDllName, EntryPoint = "McammStartContinuousAcquisition")]
    public static extern int McammStartContinuousAcquisition(int cameraIndex, int priority, IntPtr userParam);

    [DllImport(CameraDllName, EntryPoint = "McammStopContinuousAcquisition")]
    public static extern int McammStopContinuousAcquisition(int cameraIndex);

    [DllImport(CameraDllName, EntryPoint = "McammHasFrame")]
    public static extern int McammHasFrame(int CameraIndex, ref bool HasFrame);

    /// <summary>
    /// The RECT is passed by address, so the native side reads or writes the caller's struct in
    /// place. Its four fields must match the native tMrRect layout, and McammSetFrameSize below
    /// relies on the same layout.
    /// </summary>
    [DllImport(CameraDllName, EntryPoint = "McammGetCurrentFrameSize")]
    public static extern int McammGetCurrentFrameSize(int CameraIndex, ref Zenlelio.Micro.Win32.NativeMethods.RECT prcSize);

    [DllImport(CameraDllName, EntryPoint = "McammSetFrameSize")]
    public static extern int McammSetFrameSize(int CameraIndex, ref Zenlelio.Micro.Win32.NativeMethods.RECT prcSize);

    [DllImport(CameraDllName, EntryPoint = "McammSetImageWhiteBalance")]
    public static extern int McammSetImageWhiteBalance(int cameraIndex, double red, double green, double blue);

    [DllImport(CameraDllName, EntryPoint = "McammSetWhiteBalance")]
    public static extern int McammSetWhiteBalance(int cameraIndex, double red, double green, double blue);

    /// <summary>
    /// Each colour channel comes back through its own ref double, written by the native call.
    /// </summary>
    [DllImport(CameraDllName, EntryPoint = "McammGetCurrentWhiteBalance")]
    public static extern int McammGetCurrentWhiteBalance(int cameraIndex, ref double red, ref double green,
                                                         ref double blue);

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
    /// The two bools marshal as two 4-byte BOOL arguments in native order.
    /// </summary>
    [DllImport(CameraDllName, EntryPoint = "McammShutterControl")]
    public static extern int McammShutterControl(int cameraIndex, bool autouse, bool invert);

    /// <summary>
    /// Five bools marshal positionally as five 4-byte BOOL arguments. Reordering these parameters
    /// would silently swap native flags, because the marshaler binds by position and not by name.
    /// </summary>
    [DllImport(CameraDllName, EntryPoint = "McammShutterControlTTLOut2")]
    public static extern int McammShutterControlTTLOut2(int cameraIndex, bool autouse, bool invert, bool preSkip,
                                                        bool readout, bool postSkip);

    /// <summary>
    /// This callback follows the same lifetime rule as in McammAcquisitionEx: keep the delegate
    /// referenced until native code can no longer invoke it.
    /// </summary>
    [DllImport(CameraDllName, EntryPoint = "McammCalculateBlackRefEx")]
    public static extern int McammCalculateBlackRefEx(int cameraIndex, DllCydaVia.ImageProcEx callBack,
                                                      IntPtr userParam);

    /// <summary>
    /// A byte array is blittable, so the marshaler pins it for the duration of the call and passes
    /// a pointer to its first element. Anything the native side writes is therefore visible in the
    /// array afterwards. Keep byteSize no larger than reference.Length, because the pointer carries
    /// no length information.
    /// </summary>
    [DllImport(CameraDllName, EntryPoint = "McammSaveBlackRef")]
    public static extern int McammSaveBlackRef(int cameraIndex,
                                               [MarshalAs(UnmanagedType.LPArray)] byte[] reference, int byteSize);

    /// <summary>
    /// The same pinning and length rule as McammSaveBlackRef applies: byteSize must not exceed
    /// reference.Length.
    /// </summary>
    [DllImport(CameraDllName, EntryPoint = "McammRestoreBlackRef")]
    public static extern int McammRestoreBlackRef(int cameraIndex,
                                                  [MarshalAs(UnmanagedType.LPArray)] byte[] reference, int byteSize);

    [DllImport(CameraDllName, EntryPoint = "McammSetBlackRef")]
    public static extern int McammSetBlackRef(int cameraIndex, bool enable);

    [DllImport(CameraDllName, EntryPoint = "McammGetCurrentBlackRef")]
    public static extern int McammGetCurrentBlackRef(int cameraIndex, ref bool getBlackReference);

    /// <summary>
    /// The callback and userParam follow the same pattern and delegate lifetime rule as
    /// McammCalculateBlackRefEx.
    /// </summary>
    [DllImport(CameraDllName, EntryPoint = "McammCalculateWhiteRefEx")]
    public static extern int McammCalculateWhiteRefEx(int cameraIndex, DllCydaVia.ImageProcEx callBack,
                                                      IntPtr userParam);

    [DllImport(CameraDllName, EntryPoint = "McammSetWhiteRef")]
    public static extern int McammSetWhiteRef(int cameraIndex, bool enable);

    [DllImport(CameraDllName, EntryPoint = "McammGetCurrentWhiteRef")]
    public static extern int McammGetCurrentWhiteRef(int cameraIndex, ref bool getWhiteReference);

    [DllImport(CameraDllName, EntryPoint = "McammHasWhiteRef")]
    public static extern int McammHasWhiteRef(int cameraIndex, ref bool hasWhiteReference);

    /// <summary>
    /// table is a raw void pointer passed without any size. The caller must supply unmanaged or
    /// pinned memory of whatever size the native side uses, and McammGetWhiteTable below takes the
    /// same kind of pointer.
    /// </summary>
    [DllImport(CameraDllName, EntryPoint = "McammSetWhiteTable")]
    public static extern int McammSetWhiteTable(int cameraIndex, IntPtr table);

    [DllImport(CameraDllName, EntryPoint = "McammGetWhiteTable")]
    public static extern int McammGetWhiteTable(int cameraIndex, IntPtr table);

    /// <summary>
    /// The gain is read and written as a single 32-bit int, mirrored by McammWriteAnalogGain below.
    /// </summary>
    [DllImport(CameraDllName, EntryPoint = "McammReadAnalogGain")]
    public static extern int McammReadAnalogGain(int cameraIndex, ref int logGain);

    [DllImport(CameraDllName, EntryPoint = "McammWriteAnalogGain")]
    public static extern int McammWriteAnalogGain(int cameraIndex, int logGain);

    /// <summary>
    /// enable marshals as a 4-byte BOOL like every other bool here.
    /// </summary>
    [DllImport(CameraDllName, EntryPoint = "McammEnable8bitCompression")]
    public static extern int McammEnable8bitCompression(int cameraIndex, bool enable);

    /// <summary>
    /// Keep the delegate registered here in a long-lived field rather than a local variable. The
    /// native side may call it after this method returns, and if the delegate has been garbage
    /// collected by then, that call lands on a dangling function pointer.
    /// </summary>
    [DllImport(CameraDllName, EntryPoint = "McammSetBusresetCallback")]
    public static extern int McammSetBusresetCallback(int cameraIndex, DllCydaVia.BusresetProc callback,
                                                      IntPtr userParam);

    #endregion functions
  }
}
