/*
 * Mirrors the 32-bit binding with the same managed signatures, but every call is routed to the
 * 64-bit native library. Because the signatures match, a caller can switch between the two classes
 * on Environment.Is64BitProcess or IntPtr.Size and leave the arguments unchanged. The class holds
 * no state and enforces no call order; each member is a direct native call returning an Int32,
 * sometimes with ref results. Types such as the callback delegates, SMCAMINFO and RECT are shared
 * from DllCydaVia and NativeMethods, so their layouts must suit both native builds.
 */
using System;
using System.Runtime.InteropServices;
using Zenlelio.Micro.Win32;

namespace Zenlelio.Micro.Cameras.CydaVia;

#pragma warning disable  IDE0130
#pragma warning disable  IDE1006

// Camera
// ReSharper disable once InconsistentNaming
internal class DllCydaViaMR5_64
{
	#pragma warning disable IDE1006 // Naming rule Violation
	/// <summary>
	/// This is a different file name from the 32-bit class. Both DLLs can therefore sit in the same
	/// folder, and only the one matching the process is ever loaded, on the first call.
	/// </summary>
	public const string CameraDllName = "mrc564.dll";
	#pragma warning restore IDE1006 // Naming rule Violation

	[DllImport(CameraDllName)]
	public static extern Int32 McamGetNumberofCameras();

	[DllImport(CameraDllName)]
	public static extern Int32 McamInit();

	/// <summary>
	/// The native side receives only a function pointer built from the delegate. Keep that delegate
	/// instance referenced, for example in a field, while the callback may still be invoked,
	/// because a collected delegate leaves the native pointer dangling.
	/// </summary>
	[DllImport(CameraDllName)]
	public static extern Int32 McamSetBusresetCallback(
		DllCydaVia.BusresetProc callback, 
		IntPtr userParam);

	[DllImport(CameraDllName)]
	public static extern Int32 McammInfo(
		Int32 CameraIndex, 
		ref DllCydaVia.SMCAMINFO CamInfo);

	[DllImport(CameraDllName)]
	public static extern Int32 McamClose();

	/// <summary>
	/// enable is sent as a 4-byte BOOL: true becomes 1 and false becomes 0.
	/// </summary>
	[DllImport(CameraDllName)]
	public static extern Int32 McamSetErrorMessages(bool enable);

	/// <summary>
	/// Marshalled as pointers to the caller's three Int32 variables, which must be assigned before
	/// the call as ref requires. Values the library leaves untouched therefore come back as they
	/// went in, which lets a caller spot a failed call.
	/// </summary>
	[DllImport(CameraDllName)]
	public static extern Int32 McammGetExposureRange(
		Int32 CameraIndex, 
		ref Int32 pMin, 
		ref Int32 pMax, 
		ref Int32 pInc);

	[DllImport(CameraDllName)]
	public static extern Int32 McammSetExposure(
		Int32 CameraIndex, 
		Int32 Microseconds);

	[DllImport(CameraDllName)]
	public static extern Int32 McammGetCurrentExposure(
		Int32 CameraIndex, 
		ref Int32 Microseconds);

	[DllImport(CameraDllName)]
	public static extern Int32 McammGetNumberOfResolutions(
		Int32 CameraIndex);

	[DllImport(CameraDllName)]
	public static extern Int32 McammGetResolutionValues(
		Int32 CameraIndex, 
		Int32 Index, 
		ref Int32 Width, 
		ref Int32 Heigth, 
		ref Int32 Mode);

	[DllImport(CameraDllName)]
	public static extern Int32 McammSetResolution(
		Int32 CameraIndex, 
		Int32 Resolution);

	[DllImport(CameraDllName)]
	public static extern Int32 McammGetCurrentResolution(
		Int32 CameraIndex);

	/// <summary>
	/// HasBinning comes back through a BOOL pointer, and any nonzero value becomes true in C#.
	/// Initialise it to false so that an unwritten result reads as no support.
	/// </summary>
	[DllImport(CameraDllName)]
	public static extern Int32 McammHasBinning(
		Int32 CameraIndex, 
		Int32 WishedBinning, 
		ref bool HasBinning);

	[DllImport(CameraDllName)]
	public static extern Int32 McammSetBinning(
		Int32 CameraIndex, 
		Int32 Binning);

	[DllImport(CameraDllName)]
	public static extern Int32 McammGetCurrentBinning(
		Int32 CameraIndex, 
		ref Int32 Binning);

	[DllImport(CameraDllName)]
	public static extern Int32 McammHasBitsPerPixel(
		Int32 CameraIndex, 
		Int32 WishedBpp, 
		ref bool HasBits);

	[DllImport(CameraDllName)]
	public static extern Int32 McammGetCurrentBitsPerPixel(
		Int32 CameraIndex);

	[DllImport(CameraDllName)]
	public static extern Int32 McammSetBitsPerPixel(
		Int32 CameraIndex, 
		Int32 bpp);

	[DllImport(CameraDllName)]
	public static extern Int32 McammGetCurrentDataSize(
		Int32 cameraIndex,
		ref Int32 width,
		ref Int32 height);

	//------------------------------------------ fast acquisition
	[DllImport(CameraDllName)]
	public static extern Int32 McammAcquisitionEx(
		Int32 cameraIndex,
		IntPtr pImageData,
		Int32 allocatedSize,
		DllCydaVia.ImageProcEx Callback,
		IntPtr userParam);

	[DllImport(CameraDllName)]
	public static extern Int32 McammStartFastAcquisition(
		Int32 cameraIndex);

	[DllImport(CameraDllName)]
	public static extern Int32 McammAbortFastAcquisition(
		Int32 cameraIndex);

	/// <summary>
	/// The buffer address is handed over exactly as given. The memory must be unmanaged or pinned,
	/// at least allocatedSize bytes long, and kept alive while the library may fill it, since
	/// neither its size nor its lifetime is checked on this side.
	/// </summary>
	[DllImport(CameraDllName)]
	public static extern Int32 McammIsFastAcquisitionReady(
        Int32 cameraIndex,
		IntPtr pImageData,
		Int32 allocatedSize,
		bool bStartNext);

	[DllImport(CameraDllName)]
	public static extern Int32 McammHasFrame(
		Int32 CameraIndex,
		ref bool HasFrame);

	/// <summary>
	/// ref passes the address of the caller's RECT variable, so a local, field or array element is
	/// required. The RECT layout in NativeMethods must match the native rectangle for the written
	/// values to land in the right fields.
	/// </summary>
	[DllImport(CameraDllName)]
	public static extern Int32 McammGetCurrentFrameSize(
		Int32 CameraIndex,
		ref NativeMethods.RECT prcSize);

	[DllImport(CameraDllName)]
	public static extern Int32 McammSetFrameSize(
		Int32 CameraIndex, 
		ref NativeMethods.RECT prcSize);

	//------------------------------------------ Extended acquistion Parameters--
	[DllImport(CameraDllName)]
	public static extern Int32 McammSetImageWhiteBalance(
		Int32 cameraIndex,
		double red,
		double green,
		double blue);

	[DllImport(CameraDllName)]
	public static extern Int32 McammSetWhiteBalance(
		Int32 cameraIndex,
		double red,
		double green,
		double blue);

	/// <summary>
	/// Each ref double receives an 8-byte IEEE value that the native side writes directly, with no
	/// conversion.
	/// </summary>
	[DllImport(CameraDllName)]
	public static extern Int32 McammGetCurrentWhiteBalance(
		Int32 cameraIndex,
		ref double red,
		ref double green,
		ref double blue);

	//------------------------------------------ Blooming --

	[DllImport(CameraDllName)]
	public static extern Int32 McammGetBloomingVoltage(
		Int32 cameraIndex, 
		ref Int32 volt);

	[DllImport(CameraDllName)]
	public static extern Int32 McammSetBloomingVoltage(
		Int32 cameraIndex, 
		Int32 volt);

	//------------------------------------------ Color Processing -----------
	// Enable or disable the software Color Processing.
	[DllImport(CameraDllName)]
	public static extern Int32 McammEnableColorProcessing(
		Int32 cameraIndex, 
		bool enable);

	[DllImport(CameraDllName)]
	public static extern Int32 McammIsColorProcessingEnabled(
		Int32 cameraIndex, 
		ref bool enable);

	[DllImport(CameraDllName)]
	public static extern Int32 McammSetColorSaturation(
		Int32 cameraIndex, 
		double red, 
		double green, 
		double blue);

	//------------------------------------------ Hardware Trigger -----
	[DllImport(CameraDllName)]
	public static extern Int32 McammEnableHardwareTrigger(
		Int32 cameraIndex, 
		bool enable);

	[DllImport(CameraDllName)]
	public static extern Int32 McammSetHardwareTriggerPolarity(
		Int32 cameraIndex, 
		bool invert);

	[DllImport(CameraDllName)]
	public static extern Int32 McammIsHardwareTriggerEnabled(
		Int32 cameraIndex, 
		ref bool enable);

	//------------------------------------------ Shutter -----
	[DllImport(CameraDllName)]
	public static extern Int32 McammSetShutterDelay(
		Int32 cameraIndex,
		Int32 openDelay,
		Int32 closeDelay);

	[DllImport(CameraDllName)]
	public static extern Int32 McammGetCurrentShutterDelay(
		Int32 cameraIndex,
		ref Int32 openDelay,
		ref Int32 closeDelay);

	[DllImport(CameraDllName)]
	public static extern Int32 McammShutterControl(
		Int32 cameraIndex,
		bool autouse,
		bool invert);

	//------------------------------------------ BlackRef -----
	[DllImport(CameraDllName)]
	public static extern Int32 McammCalculateBlackRefEx(
		Int32 cameraIndex, 
		DllCydaVia.ImageProcEx callBack, 
		IntPtr userParam);

	[DllImport(CameraDllName)]
	public static extern Int32 McammSaveBlackRef(
		Int32 cameraIndex, 
		[MarshalAs(UnmanagedType.LPArray)] byte[] reference, 
		Int32 byteSize);

	/// <summary>
	/// The array is pinned only for this call and its address is passed to the library. byteSize
	/// must not exceed reference.Length, for example at most 2048 for a 2048-byte array, because
	/// the length itself never reaches native code.
	/// </summary>
	[DllImport(CameraDllName)]
	public static extern Int32 McammRestoreBlackRef(
		Int32 cameraIndex,
		[MarshalAs(UnmanagedType.LPArray)] byte[] reference, 
		Int32 byteSize);

	[DllImport(CameraDllName)]
	public static extern Int32 McammSetBlackRef(
		Int32 cameraIndex, 
		bool enable);

	[DllImport(CameraDllName)]
	public static extern Int32 McammGetCurrentBlackRef(
		Int32 cameraIndex, 
		ref bool getBlackReference);

	//------------------------------------------ WhiteRef -----
	[DllImport(CameraDllName)]
	public static extern Int32 McammCalculateWhiteRefEx(
		Int32 cameraIndex, 
		DllCydaVia.ImageProcEx callBack, 
		IntPtr userParam);

	[DllImport(CameraDllName)]
	public static extern Int32 McammSetWhiteRef(
		Int32 cameraIndex,
		bool enable);

	[DllImport(CameraDllName)]
	public static extern Int32 McammGetCurrentWhiteRef(
		Int32 cameraIndex, 
		ref bool getWhiteReference);

	[DllImport(CameraDllName)]
	public static extern Int32 McammHasWhiteRef(
		Int32 cameraIndex,
		ref bool hasWhiteReference);

	[DllImport(CameraDllName)]
	public static extern Int32 McammSetWhiteTable(
		Int32 cameraIndex, 
		IntPtr table);

	/// <summary>
	/// As with the set call, no length accompanies table. The caller allocates a buffer large
	/// enough for the native table before the call and frees it afterwards, because this binding
	/// neither allocates nor releases that memory.
	/// </summary>
	[DllImport(CameraDllName)]
	public static extern Int32 McammGetWhiteTable(
		Int32 cameraIndex,
		IntPtr table);
}
