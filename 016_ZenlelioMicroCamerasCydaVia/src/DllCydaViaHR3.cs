namespace Zenlelio.Micro.Cameras.CydaVia
{
    using System;
    using System.Runtime.InteropServices;
    using Zenlelio.Micro.Win32;

    /// <summary>dll access</summary>
    internal class DllCydaViaHR3
    {
        /// <summary>camera DLL name</summary>
        public const string CameraDllName = "hrfw.dll";

        /// <summary>camera IP DLL name</summary>
        public const string CameraIPDllName = "hrfwip.dll";


        /// <summary>McamGetNumberofCameras</summary>
        [DllImport(CameraDllName, EntryPoint = "McamGetNumberofCameras")]
        public static extern int McamGetNumberofCameras();

        /// <summary>McamInit</summary>
        [DllImport(CameraDllName, EntryPoint = "McamInit")]
        public static extern int McamInit();

        /// <summary>McammInit</summary>
        [DllImport(CameraDllName, EntryPoint = "McammInit")]
        public static extern int McammInit(int CameraIndex);

        /// <summary>McammInfo</summary>
        [DllImport(CameraDllName, EntryPoint = "McammInfo")]
        public static extern int McammInfo(int CameraIndex, ref DllCydaVia.SMCAMINFO CamInfo);

        /// <summary>McamClose</summary>
        [DllImport(CameraDllName, EntryPoint = "McamClose")]
        public static extern int McamClose();

        /// <summary>McammClose</summary>
        [DllImport(CameraDllName, EntryPoint = "McammClose")]
        public static extern int McammClose(int CameraIndex);

        /// <summary>McamSetErrorMessages</summary>
        [DllImport(CameraDllName, EntryPoint = "McamSetErrorMessages")]
        public static extern int McamSetErrorMessages(bool enable);

        /// <summary>McammGetExposureRange</summary>
        [DllImport(CameraDllName, EntryPoint = "McammGetExposureRange")]
        public static extern int McammGetExposureRange(int CameraIndex, ref int pMin, ref int pMax, ref int pInc);

        /// <summary>McammSetExposure</summary>
        [DllImport(CameraDllName, EntryPoint = "McammSetExposure")]
        public static extern int McammSetExposure(int CameraIndex, int Microseconds);

        /// <summary>McammGetCurrentExposure</summary>
        [DllImport(CameraDllName, EntryPoint = "McammGetCurrentExposure")]
        public static extern int McammGetCurrentExposure(int CameraIndex, ref int Microseconds);

        /// <summary>McammGetNumberOfResolutions</summary>
        [DllImport(CameraDllName, EntryPoint = "McammGetNumberOfResolutions")]
        public static extern int McammGetNumberOfResolutions(int CameraIndex);

        /// <summary>McammGetResolutionValues</summary>
        [DllImport(CameraDllName, EntryPoint = "McammGetResolutionValues")]
        public static extern int McammGetResolutionValues(int CameraIndex, int Index, ref int Width, ref int Heigth, ref int Mode);

        /// <summary>McammSetResolution</summary>
        [DllImport(CameraDllName, EntryPoint = "McammSetResolution")]
        public static extern int McammSetResolution(int CameraIndex, int Resolution);

        /// <summary>McammGetCurrentResolution</summary>
        [DllImport(CameraDllName, EntryPoint = "McammGetCurrentResolution")]
        public static extern int McammGetCurrentResolution(int CameraIndex);

        /// <summary>McammHasBinning</summary>
        [DllImport(CameraDllName, EntryPoint = "McammHasBinning")]
        public static extern int McammHasBinning(int CameraIndex, int WishedBinning, ref bool HasBinning);

        /// <summary>McammSetBinning</summary>
        [DllImport(CameraDllName, EntryPoint = "McammSetBinning")]
        public static extern int McammSetBinning(int CameraIndex, int Binning);

        /// <summary>McammGetCurrentBinning</summary>
        [DllImport(CameraDllName, EntryPoint = "McammGetCurrentBinning")]
        public static extern int McammGetCurrentBinning(int CameraIndex, ref int Binning);

        /// <summary>McammHasBitsPerPixel</summary>
        [DllImport(CameraDllName, EntryPoint = "McammHasBitsPerPixel")]
        public static extern int McammHasBitsPerPixel(int CameraIndex, int WishedBpp, ref bool HasBits);

        /// <summary>McammGetCurrentBitsPerPixel</summary>
        [DllImport(CameraDllName, EntryPoint = "McammGetCurrentBitsPerPixel")]
        public static extern int McammGetCurrentBitsPerPixel(int CameraIndex);

        /// <summary>McammSetBitsPerPixel</summary>
        [DllImport(CameraDllName, EntryPoint = "McammSetBitsPerPixel")]
        public static extern int McammSetBitsPerPixel(int CameraIndex, int bpp);

        /// <summary>McammEnablePacking</summary>
        [DllImport(CameraDllName, EntryPoint = "McammEnablePacking")]
        public static extern int McammEnablePacking(int CameraIndex, int packing);

        /// <summary>McammGetCurrentDataSize</summary>
        [DllImport(CameraDllName, EntryPoint = "McammGetCurrentDataSize")]
        public static extern int McammGetCurrentDataSize(int cameraIndex, ref int width, ref int height);

        /// <summary>McammAcquisitionEx</summary>
        [DllImport(CameraDllName, EntryPoint = "McammAcquisitionEx")]
        public static extern int McammAcquisitionEx(int cameraIndex, IntPtr pImageData, int allocatedSize, DllCydaVia.ImageProcEx Callback, IntPtr userParam);

        /// <summary>McammStartFastAcquisition</summary>
        [DllImport(CameraDllName, EntryPoint = "McammStartFastAcquisition")]
        public static extern int McammStartFastAcquisition(int cameraIndex);

        /// <summary>McammAbortFastAcquisition</summary>
        [DllImport(CameraDllName, EntryPoint = "McammAbortFastAcquisition")]
        public static extern int McammAbortFastAcquisition(int cameraIndex);

        /// <summary>McammIsFastAcquisitionReady</summary>
        [DllImport(CameraDllName, EntryPoint = "McammIsFastAcquisitionReady")]
        public static extern int McammIsFastAcquisitionReady(int cameraIndex, IntPtr pImageData, int allocatedSize, bool bStartNext);

        /// <summary>McammGetIPInfo</summary>
        [DllImport(CameraDllName, EntryPoint = "McammGetIPInfo")]
        public static extern int McammGetIPInfo(int cameraIndex, ref IntPtr context, ref int contextByteSize, DllCydaVia.ContinuousCallbackProc callback, ref int imageByteSize);

        /// <summary>McammExecuteIPFunction</summary>
        [DllImport(CameraIPDllName, EntryPoint = "McammExecuteIPFunction")]
        public static extern int McammExecuteIPFunction(IntPtr context, IntPtr imageData, IntPtr imageDataToProcess);

        /// <summary>McammSetExposureSequence</summary>
        [DllImport(CameraDllName, EntryPoint = "McammSetExposureSequence")]
        public static extern int McammSetExposureSequence(int cameraIndex, int lengthOfSequence, IntPtr microseconds);

        /// <summary>McammStartContinuousAcquisition</summary>
        [DllImport(CameraDllName, EntryPoint = "McammStartContinuousAcquisition")]
        public static extern int McammStartContinuousAcquisition(int cameraIndex, int priority, IntPtr userParam);

        /// <summary>McammStopContinuousAcquisition</summary>
        [DllImport(CameraDllName, EntryPoint = "McammStopContinuousAcquisition")]
        public static extern int McammStopContinuousAcquisition(int cameraIndex);

        /// <summary>McammHasFrame</summary>
        [DllImport(CameraDllName, EntryPoint = "McammHasFrame")]
        public static extern int McammHasFrame(int CameraIndex, ref bool HasFrame);

        /// <summary>McammGetCurrentFrameSize</summary>
        [DllImport(CameraDllName, EntryPoint = "McammGetCurrentFrameSize")]
        public static extern int McammGetCurrentFrameSize(int CameraIndex, ref NativeMethods.RECT prcSize);

        /// <summary>McammSetFrameSize</summary>
        [DllImport(CameraDllName, EntryPoint = "McammSetFrameSize")]
        public static extern int McammSetFrameSize(int CameraIndex, ref NativeMethods.RECT prcSize);

        /// <summary>McammSetImageWhiteBalance</summary>
        [DllImport(CameraDllName, EntryPoint = "McammSetImageWhiteBalance")]
        public static extern int McammSetImageWhiteBalance(int cameraIndex, double red, double green, double blue);

        /// <summary>McammSetWhiteBalance</summary>
        [DllImport(CameraDllName, EntryPoint = "McammSetWhiteBalance")]
        public static extern int McammSetWhiteBalance(int cameraIndex, double red, double green, double blue);

        /// <summary>McammGetCurrentWhiteBalance</summary>
        [DllImport(CameraDllName, EntryPoint = "McammGetCurrentWhiteBalance")]
        public static extern int McammGetCurrentWhiteBalance(int cameraIndex, ref double red, ref double green, ref double blue);

        /// <summary>McammGetBloomingVoltage</summary>
        [DllImport(CameraDllName, EntryPoint = "McammGetBloomingVoltage")]
        public static extern int McammGetBloomingVoltage(int cameraIndex, ref int volt);

        /// <summary>McammSetBloomingVoltage</summary>
        [DllImport(CameraDllName, EntryPoint = "McammSetBloomingVoltage")]
        public static extern int McammSetBloomingVoltage(int cameraIndex, int volt);

        /// <summary>ColorProcessing</summary>
        [DllImport(CameraDllName, EntryPoint = "McammEnableColorProcessing")]
        public static extern int McammEnableColorProcessing(int cameraIndex, bool enable);

        /// <summary>McammIsColorProcessingEnabled</summary>
        [DllImport(CameraDllName, EntryPoint = "McammIsColorProcessingEnabled")]
        public static extern int McammIsColorProcessingEnabled(int cameraIndex, ref bool enable);

        /// <summary>McammSetColorSaturation</summary>
        [DllImport(CameraDllName, EntryPoint = "McammSetColorSaturation")]
        public static extern int McammSetColorSaturation(int cameraIndex, double red, double green, double blue);

        /// <summary>McammEnableHardwareTrigger</summary>
        [DllImport(CameraDllName, EntryPoint = "McammEnableHardwareTrigger")]
        public static extern int McammEnableHardwareTrigger(int cameraIndex, bool enable);

        /// <summary>McammSetHardwareTriggerPolarity</summary>
        [DllImport(CameraDllName, EntryPoint = "McammSetHardwareTriggerPolarity")]
        public static extern int McammSetHardwareTriggerPolarity(int cameraIndex, bool invert);


        /// <summary>McammIsHardwareTriggerEnabled</summary>
        [DllImport(CameraDllName, EntryPoint = "McammIsHardwareTriggerEnabled")]
        public static extern int McammIsHardwareTriggerEnabled(int cameraIndex, ref bool enable);

        /// <summary>McammSetShutterDelay</summary>
        [DllImport(CameraDllName, EntryPoint = "McammSetShutterDelay")]
        public static extern int McammSetShutterDelay(int cameraIndex, int openDelay, int closeDelay);

        /// <summary>McammGetCurrentShutterDelay</summary>
        [DllImport(CameraDllName, EntryPoint = "McammGetCurrentShutterDelay")]
        public static extern int McammGetCurrentShutterDelay(int cameraIndex, ref int openDelay, ref int closeDelay);

        /// <summary>McammShutterControl</summary>
        [DllImport(CameraDllName, EntryPoint = "McammShutterControl")]
        public static extern int McammShutterControl(int cameraIndex, bool autouse, bool invert);

        /// <summary>McammShutterControlTTLOut2</summary>
        [DllImport(CameraDllName, EntryPoint = "McammShutterControlTTLOut2")]
        public static extern int McammShutterControlTTLOut2(int cameraIndex, bool autouse, bool invert, bool preSkip, bool readout, bool postSkip);

        /// <summary>McammCalculateBlackRefEx</summary>
        [DllImport(CameraDllName, EntryPoint = "McammCalculateBlackRefEx")]
        public static extern int McammCalculateBlackRefEx(int cameraIndex, DllCydaVia.ImageProcEx callBack, IntPtr userParam);

        /// <summary>McammSaveBlackRef</summary>
        [DllImport(CameraDllName, EntryPoint = "McammSaveBlackRef")]
        public static extern int McammSaveBlackRef(int cameraIndex, [MarshalAs(UnmanagedType.LPArray)] byte[] reference, int byteSize);

        /// <summary>McammRestoreBlackRef</summary>
        [DllImport(CameraDllName, EntryPoint = "McammRestoreBlackRef")]
        public static extern int McammRestoreBlackRef(int cameraIndex, [MarshalAs(UnmanagedType.LPArray)] byte[] reference, int byteSize);

        /// <summary>McammSetBlackRef</summary>
        [DllImport(CameraDllName, EntryPoint = "McammSetBlackRef")]
        public static extern int McammSetBlackRef(int cameraIndex, bool enable);

        /// <summary>McammGetCurrentBlackRef</summary>
        [DllImport(CameraDllName, EntryPoint = "McammGetCurrentBlackRef")]
        public static extern int McammGetCurrentBlackRef(int cameraIndex, ref bool getBlackReference);

        /// <summary>McammCalculateWhiteRefEx</summary>
        [DllImport(CameraDllName, EntryPoint = "McammCalculateWhiteRefEx")]
        public static extern int McammCalculateWhiteRefEx(int cameraIndex, DllCydaVia.ImageProcEx callBack, IntPtr userParam);

        /// <summary>McammSetWhiteRef</summary>
        [DllImport(CameraDllName, EntryPoint = "McammSetWhiteRef")]
        public static extern int McammSetWhiteRef(int cameraIndex, bool enable);

        /// <summary>McammGetCurrentWhiteRef</summary>
        [DllImport(CameraDllName, EntryPoint = "McammGetCurrentWhiteRef")]
        public static extern int McammGetCurrentWhiteRef(int cameraIndex, ref bool getWhiteReference);

        /// <summary>McammHasWhiteRef</summary>
        [DllImport(CameraDllName, EntryPoint = "McammHasWhiteRef")]
        public static extern int McammHasWhiteRef(int cameraIndex, ref bool hasWhiteReference);

        /// <summary>McammSetWhiteTable</summary>
        [DllImport(CameraDllName, EntryPoint = "McammSetWhiteTable")]
        public static extern int McammSetWhiteTable(int cameraIndex, IntPtr table);

        /// <summary>McammGetWhiteTable</summary>
        [DllImport(CameraDllName, EntryPoint = "McammGetWhiteTable")]
        public static extern int McammGetWhiteTable(int cameraIndex, IntPtr table);

        /// <summary>McammReadAnalogGain</summary>
        [DllImport(CameraDllName, EntryPoint = "McammReadAnalogGain")]
        public static extern int McammReadAnalogGain(int cameraIndex, ref int logGain);

        /// <summary>McammWriteAnalogGain</summary>
        [DllImport(CameraDllName, EntryPoint = "McammWriteAnalogGain")]
        public static extern int McammWriteAnalogGain(int cameraIndex, int logGain);

        /// <summary>McammEnable8bitCompression</summary>
        [DllImport(CameraDllName, EntryPoint = "McammEnable8bitCompression")]
        public static extern int McammEnable8bitCompression(int cameraIndex, bool enable);

        /// <summary>McammSetBusresetCallback</summary>
        [DllImport(CameraDllName, EntryPoint = "McammSetBusresetCallback")]
        public static extern int McammSetBusresetCallback(int cameraIndex, DllCydaVia.BusresetProc callback, IntPtr userParam);
    }

    /// <summary>dll access (64 bit)</summary>
    internal class DllCydaViaHR3_64
    {
        /// <summary>camera DLL name</summary>
        public const string CameraDllName = "hrfw64.dll";

        /// <summary>camera IP DLL name</summary>
        public const string CameraIPDllName = "hrfw64ip.dll";

        /// <summary>McamGetNumberofCameras</summary>
        [DllImport(CameraDllName, EntryPoint = "McamGetNumberofCameras")]
        public static extern int McamGetNumberofCameras();

        /// <summary>McamInit</summary>
        [DllImport(CameraDllName, EntryPoint = "McamInit")]
        public static extern int McamInit();

        /// <summary>McammInit</summary>
        [DllImport(CameraDllName, EntryPoint = "McammInit")]
        public static extern int McammInit(int CameraIndex);

        /// <summary>McammInfo</summary>
        [DllImport(CameraDllName, EntryPoint = "McammInfo")]
        public static extern int McammInfo(int CameraIndex, ref DllCydaVia.SMCAMINFO CamInfo);

        /// <summary>McamClose</summary>
        [DllImport(CameraDllName, EntryPoint = "McamClose")]
        public static extern int McamClose();

        /// <summary>McammClose</summary>
        [DllImport(CameraDllName, EntryPoint = "McammClose")]
        public static extern int McammClose(int CameraIndex);

        /// <summary>McamSetErrorMessages</summary>
        [DllImport(CameraDllName, EntryPoint = "McamSetErrorMessages")]
        public static extern int McamSetErrorMessages(bool enable);

        /// <summary>McammGetExposureRange</summary>
        [DllImport(CameraDllName, EntryPoint = "McammGetExposureRange")]
        public static extern int McammGetExposureRange(int CameraIndex, ref int pMin, ref int pMax, ref int pInc);

        /// <summary>McammSetExposure</summary>
        [DllImport(CameraDllName, EntryPoint = "McammSetExposure")]
        public static extern int McammSetExposure(int CameraIndex, int Microseconds);

        /// <summary>McammGetCurrentExposure</summary>
        [DllImport(CameraDllName, EntryPoint = "McammGetCurrentExposure")]
        public static extern int McammGetCurrentExposure(int CameraIndex, ref int Microseconds);

        /// <summary>McammGetNumberOfResolutions</summary>
        [DllImport(CameraDllName, EntryPoint = "McammGetNumberOfResolutions")]
        public static extern int McammGetNumberOfResolutions(int CameraIndex);

        /// <summary>McammGetResolutionValues</summary>
        [DllImport(CameraDllName, EntryPoint = "McammGetResolutionValues")]
        public static extern int McammGetResolutionValues(int CameraIndex, int Index, ref int Width, ref int Heigth, ref int Mode);

        /// <summary>McammSetResolution</summary>
        [DllImport(CameraDllName, EntryPoint = "McammSetResolution")]
        public static extern int McammSetResolution(int CameraIndex, int Resolution);

        /// <summary>McammGetCurrentResolution</summary>
        [DllImport(CameraDllName, EntryPoint = "McammGetCurrentResolution")]
        public static extern int McammGetCurrentResolution(int CameraIndex);

        /// <summary>McammHasBinning</summary>
        [DllImport(CameraDllName, EntryPoint = "McammHasBinning")]
        public static extern int McammHasBinning(int CameraIndex, int WishedBinning, ref bool HasBinning);

        /// <summary>McammSetBinning</summary>
        [DllImport(CameraDllName, EntryPoint = "McammSetBinning")]
        public static extern int McammSetBinning(int CameraIndex, int Binning);

        /// <summary>McammGetCurrentBinning</summary>
        [DllImport(CameraDllName, EntryPoint = "McammGetCurrentBinning")]
        public static extern int McammGetCurrentBinning(int CameraIndex, ref int Binning);

        /// <summary>McammHasBitsPerPixel</summary>
        [DllImport(CameraDllName, EntryPoint = "McammHasBitsPerPixel")]
        public static extern int McammHasBitsPerPixel(int CameraIndex, int WishedBpp, ref bool HasBits);

        /// <summary>McammGetCurrentBitsPerPixel</summary>
        [DllImport(CameraDllName, EntryPoint = "McammGetCurrentBitsPerPixel")]
        public static extern int McammGetCurrentBitsPerPixel(int CameraIndex);

        /// <summary>McammSetBitsPerPixel</summary>
        [DllImport(CameraDllName, EntryPoint = "McammSetBitsPerPixel")]
        public static extern int McammSetBitsPerPixel(int CameraIndex, int bpp);

        /// <summary>McammEnablePacking</summary>
        [DllImport(CameraDllName, EntryPoint = "McammEnablePacking")]
        public static extern int McammEnablePacking(int CameraIndex, int packing);

        /// <summary>McammGetCurrentDataSize</summary>
        [DllImport(CameraDllName, EntryPoint = "McammGetCurrentDataSize")]
        public static extern int McammGetCurrentDataSize(int cameraIndex, ref int width, ref int height);

        /// <summary>McammAcquisitionEx</summary>
        [DllImport(CameraDllName, EntryPoint = "McammAcquisitionEx")]
        public static extern int McammAcquisitionEx(int cameraIndex, IntPtr pImageData, int allocatedSize, DllCydaVia.ImageProcEx Callback, IntPtr userParam);

        /// <summary>McammStartFastAcquisition</summary>
        [DllImport(CameraDllName, EntryPoint = "McammStartFastAcquisition")]
        public static extern int McammStartFastAcquisition(int cameraIndex);

        /// <summary>McammAbortFastAcquisition</summary>
        [DllImport(CameraDllName, EntryPoint = "McammAbortFastAcquisition")]
        public static extern int McammAbortFastAcquisition(int cameraIndex);

        /// <summary>McammIsFastAcquisitionReady</summary>
        [DllImport(CameraDllName, EntryPoint = "McammIsFastAcquisitionReady")]
        public static extern int McammIsFastAcquisitionReady(int cameraIndex, IntPtr pImageData, int allocatedSize, bool bStartNext);

        /// <summary>McammGetIPInfo</summary>
        [DllImport(CameraDllName, EntryPoint = "McammGetIPInfo")]
        public static extern int McammGetIPInfo(int cameraIndex, ref IntPtr context, ref int contextByteSize, DllCydaVia.ContinuousCallbackProc callback, ref int imageByteSize);

        /// <summary>McammExecuteIPFunction</summary>
        [DllImport(CameraIPDllName, EntryPoint = "McammExecuteIPFunction")]
        public static extern int McammExecuteIPFunction(IntPtr context, IntPtr imageData, IntPtr imageDataToProcess);

        /// <summary>McammSetExposureSequence</summary>
        [DllImport(CameraDllName, EntryPoint = "McammSetExposureSequence")]
        public static extern int McammSetExposureSequence(int cameraIndex, int lengthOfSequence, IntPtr microseconds);

        /// <summary>McammStartContinuousAcquisition</summary>
        [DllImport(CameraDllName, EntryPoint = "McammStartContinuousAcquisition")]
        public static extern int McammStartContinuousAcquisition(int cameraIndex, int priority, IntPtr userParam);

        /// <summary>McammStopContinuousAcquisition</summary>
        [DllImport(CameraDllName, EntryPoint = "McammStopContinuousAcquisition")]
        public static extern int McammStopContinuousAcquisition(int cameraIndex);

        /// <summary>McammHasFrame</summary>
        [DllImport(CameraDllName, EntryPoint = "McammHasFrame")]
        public static extern int McammHasFrame(int CameraIndex, ref bool HasFrame);

        /// <summary>McammGetCurrentFrameSize</summary>
        [DllImport(CameraDllName, EntryPoint = "McammGetCurrentFrameSize")]
        public static extern int McammGetCurrentFrameSize(int CameraIndex, ref NativeMethods.RECT prcSize);

        /// <summary>McammSetFrameSize</summary>
        [DllImport(CameraDllName, EntryPoint = "McammSetFrameSize")]
        public static extern int McammSetFrameSize(int CameraIndex, ref NativeMethods.RECT prcSize);

        /// <summary>McammSetImageWhiteBalance</summary>
        [DllImport(CameraDllName, EntryPoint = "McammSetImageWhiteBalance")]
        public static extern int McammSetImageWhiteBalance(int cameraIndex, double red, double green, double blue);

        /// <summary>McammSetWhiteBalance</summary>
        [DllImport(CameraDllName, EntryPoint = "McammSetWhiteBalance")]
        public static extern int McammSetWhiteBalance(int cameraIndex, double red, double green, double blue);

        /// <summary>McammGetCurrentWhiteBalance</summary>
        [DllImport(CameraDllName, EntryPoint = "McammGetCurrentWhiteBalance")]
        public static extern int McammGetCurrentWhiteBalance(int cameraIndex, ref double red, ref double green, ref double blue);

        /// <summary>McammGetBloomingVoltage</summary>
        [DllImport(CameraDllName, EntryPoint = "McammGetBloomingVoltage")]
        public static extern int McammGetBloomingVoltage(int cameraIndex, ref int volt);

        /// <summary>McammSetBloomingVoltage</summary>
        [DllImport(CameraDllName, EntryPoint = "McammSetBloomingVoltage")]
        public static extern int McammSetBloomingVoltage(int cameraIndex, int volt);

        /// <summary>ColorProcessing</summary>
        [DllImport(CameraDllName, EntryPoint = "McammEnableColorProcessing")]
        public static extern int McammEnableColorProcessing(int cameraIndex, bool enable);

        /// <summary>McammIsColorProcessingEnabled</summary>
        [DllImport(CameraDllName, EntryPoint = "McammIsColorProcessingEnabled")]
        public static extern int McammIsColorProcessingEnabled(int cameraIndex, ref bool enable);

        /// <summary>McammSetColorSaturation</summary>
        [DllImport(CameraDllName, EntryPoint = "McammSetColorSaturation")]
        public static extern int McammSetColorSaturation(int cameraIndex, double red, double green, double blue);

        /// <summary>McammEnableHardwareTrigger</summary>
        [DllImport(CameraDllName, EntryPoint = "McammEnableHardwareTrigger")]
        public static extern int McammEnableHardwareTrigger(int cameraIndex, bool enable);

        /// <summary>McammSetHardwareTriggerPolarity</summary>
        [DllImport(CameraDllName, EntryPoint = "McammSetHardwareTriggerPolarity")]
        public static extern int McammSetHardwareTriggerPolarity(int cameraIndex, bool invert);


        /// <summary>McammIsHardwareTriggerEnabled</summary>
        [DllImport(CameraDllName, EntryPoint = "McammIsHardwareTriggerEnabled")]
        public static extern int McammIsHardwareTriggerEnabled(int cameraIndex, ref bool enable);

        /// <summary>McammSetShutterDelay</summary>
        [DllImport(CameraDllName, EntryPoint = "McammSetShutterDelay")]
        public static extern int McammSetShutterDelay(int cameraIndex, int openDelay, int closeDelay);

        /// <summary>McammGetCurrentShutterDelay</summary>
        [DllImport(CameraDllName, EntryPoint = "McammGetCurrentShutterDelay")]
        public static extern int McammGetCurrentShutterDelay(int cameraIndex, ref int openDelay, ref int closeDelay);

        /// <summary>McammShutterControl</summary>
        [DllImport(CameraDllName, EntryPoint = "McammShutterControl")]
        public static extern int McammShutterControl(int cameraIndex, bool autouse, bool invert);

        /// <summary>McammShutterControlTTLOut2</summary>
        [DllImport(CameraDllName, EntryPoint = "McammShutterControlTTLOut2")]
        public static extern int McammShutterControlTTLOut2(int cameraIndex, bool autouse, bool invert, bool preSkip, bool readout, bool postSkip);

        /// <summary>McammCalculateBlackRefEx</summary>
        [DllImport(CameraDllName, EntryPoint = "McammCalculateBlackRefEx")]
        public static extern int McammCalculateBlackRefEx(int cameraIndex, DllCydaVia.ImageProcEx callBack, IntPtr userParam);

        /// <summary>McammSaveBlackRef</summary>
        [DllImport(CameraDllName, EntryPoint = "McammSaveBlackRef")]
        public static extern int McammSaveBlackRef(int cameraIndex, [MarshalAs(UnmanagedType.LPArray)] byte[] reference, int byteSize);

        /// <summary>McammRestoreBlackRef</summary>
        [DllImport(CameraDllName, EntryPoint = "McammRestoreBlackRef")]
        public static extern int McammRestoreBlackRef(int cameraIndex, [MarshalAs(UnmanagedType.LPArray)] byte[] reference, int byteSize);

        /// <summary>McammSetBlackRef</summary>
        [DllImport(CameraDllName, EntryPoint = "McammSetBlackRef")]
        public static extern int McammSetBlackRef(int cameraIndex, bool enable);

        /// <summary>McammGetCurrentBlackRef</summary>
        [DllImport(CameraDllName, EntryPoint = "McammGetCurrentBlackRef")]
        public static extern int McammGetCurrentBlackRef(int cameraIndex, ref bool getBlackReference);

        /// <summary>McammCalculateWhiteRefEx</summary>
        [DllImport(CameraDllName, EntryPoint = "McammCalculateWhiteRefEx")]
        public static extern int McammCalculateWhiteRefEx(int cameraIndex, DllCydaVia.ImageProcEx callBack, IntPtr userParam);

        /// <summary>McammSetWhiteRef</summary>
        [DllImport(CameraDllName, EntryPoint = "McammSetWhiteRef")]
        public static extern int McammSetWhiteRef(int cameraIndex, bool enable);

        /// <summary>McammGetCurrentWhiteRef</summary>
        [DllImport(CameraDllName, EntryPoint = "McammGetCurrentWhiteRef")]
        public static extern int McammGetCurrentWhiteRef(int cameraIndex, ref bool getWhiteReference);

        /// <summary>McammHasWhiteRef</summary>
        [DllImport(CameraDllName, EntryPoint = "McammHasWhiteRef")]
        public static extern int McammHasWhiteRef(int cameraIndex, ref bool hasWhiteReference);

        /// <summary>McammSetWhiteTable</summary>
        [DllImport(CameraDllName, EntryPoint = "McammSetWhiteTable")]
        public static extern int McammSetWhiteTable(int cameraIndex, IntPtr table);

        /// <summary>McammGetWhiteTable</summary>
        [DllImport(CameraDllName, EntryPoint = "McammGetWhiteTable")]
        public static extern int McammGetWhiteTable(int cameraIndex, IntPtr table);

        /// <summary>McammReadAnalogGain</summary>
        [DllImport(CameraDllName, EntryPoint = "McammReadAnalogGain")]
        public static extern int McammReadAnalogGain(int cameraIndex, ref int logGain);

        /// <summary>McammWriteAnalogGain</summary>
        [DllImport(CameraDllName, EntryPoint = "McammWriteAnalogGain")]
        public static extern int McammWriteAnalogGain(int cameraIndex, int logGain);

        /// <summary>McammEnable8bitCompression</summary>
        [DllImport(CameraDllName, EntryPoint = "McammEnable8bitCompression")]
        public static extern int McammEnable8bitCompression(int cameraIndex, bool enable);

        /// <summary>McammSetBusresetCallback</summary>
        [DllImport(CameraDllName, EntryPoint = "McammSetBusresetCallback")]
        public static extern int McammSetBusresetCallback(int cameraIndex, DllCydaVia.BusresetProc callback, IntPtr userParam);
    }
}
