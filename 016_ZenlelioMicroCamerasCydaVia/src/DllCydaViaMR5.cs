/*
 * Declares the P/Invoke entry points into the 32-bit native camera library, one static extern per
 * native function, with no managed state or logic of its own. Windows loads the DLL on the first
 * call to any member. A 64-bit process fails there with BadImageFormatException, so callers pick
 * this class or its 64-bit counterpart according to process bitness. Each call returns an Int32
 * and may also fill ref arguments. Callback delegates, SMCAMINFO and RECT come from DllCydaVia and
 * NativeMethods, so both bitness classes share the same managed types.
 */
using System;
using System.Runtime.InteropServices;
using Zenlelio.Micro.Win32;

namespace Zenlelio.Micro.Cameras.CydaVia;

#pragma warning disable  IDE0130
#pragma warning disable  IDE1006

// Camera
internal class DllCydaViaMR5
{
	#pragma warning disable IDE1006 // Naming rule Violation
	/// <summary>
	/// This is a bare file name, so Windows finds it through the normal DLL search order, with the
	/// application folder first. It has to be a const because attribute arguments must be
	/// compile-time constants.
	/// </summary>
	public const string CameraDllName = "mrc5.dll";
	#pragma warning restore IDE1006 // Naming rule Violation

	[DllImport(CameraDllName)]
	public static extern Int32 McamGetNumberofCameras();

	[DllImport(CameraDllName)]
	public static extern Int32 McamInit();

	/// <summary>
	/// The delegate is marshalled as a native function pointer. If the library keeps that pointer
	/// after the call returns, the caller must hold a reference to the delegate instance for as
	/// long as callbacks can fire. Otherwise the garbage collector may collect it, and the next
	/// callback would jump into freed memory.
	/// </summary>
	[DllImport(CameraDllName)]
	public static extern Int32 McamSetBusresetCallback(
		DllCydaVia.BusresetProc callback, 
		IntPtr userParam);

	/// <summary>
	/// A ref struct is marshalled In/Out, so native results are copied back into the caller's
	/// variable. The variable must be definitely assigned first, for example with new
	/// DllCydaVia.SMCAMINFO().
	/// </summary>
	[DllImport(CameraDllName)]
	public static extern Int32 McammInfo(
		Int32 CameraIndex, 
		ref DllCydaVia.SMCAMINFO CamInfo);

	[DllImport(CameraDllName)]
	public static extern Int32 McamClose();

	/// <summary>
	/// A bool with no MarshalAs travels as a 4-byte Win32 BOOL (1 or 0), and ref bool results read
	/// any nonzero value as true. The same rule covers every bool argument in this class.
	/// </summary>
	[DllImport(CameraDllName)]
	public static extern Int32 McamSetErrorMessages(bool enable);

	/// <summary>
	/// The three ref ints go in with the caller's values and come back with the native ones.
	/// Initialise them, for example to 0, so that fields the call never writes keep a known value.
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
	/// pImageData is passed as a raw address with no pinning and no bounds check. It must point to
	/// unmanaged or already pinned memory of at least allocatedSize bytes, and that memory must
	/// stay valid while the native side can write to it.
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

	/// <summary>
	/// A byte[] is blittable, so the marshaler pins it and passes its address, and native writes
	/// land directly in the caller's array. byteSize is sent separately and nothing checks it
	/// against reference.Length, so keep it at or below the array length. For example, a 4096-byte
	/// array allows a byteSize of at most 4096.
	/// </summary>
	[DllImport(CameraDllName)]
	public static extern Int32 McammSaveBlackRef(
		Int32 cameraIndex, 
		[MarshalAs(UnmanagedType.LPArray)] byte[] reference, 
		Int32 byteSize);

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

	/// <summary>
	/// Only a pointer crosses here, with no size. The buffer behind table must already be as large
	/// as the native table requires, and the caller keeps ownership of it, for example by
	/// allocating with Marshal.AllocHGlobal and releasing with Marshal.FreeHGlobal.
	/// </summary>
	[DllImport(CameraDllName)]
	public static extern Int32 McammSetWhiteTable(
		Int32 cameraIndex, 
		IntPtr table);

	[DllImport(CameraDllName)]
	public static extern Int32 McammGetWhiteTable(
		Int32 cameraIndex,
		IntPtr table);
}
