/*
 * Declares the managed types that pass to and from a native camera library: int-backed
 * enumerations for settings, status and result codes, two structures with sequential layout, and
 * delegate types that become cdecl function pointers. None of these types holds state or calls
 * native code; they only fix the shape of values passed each way. Enum order and explicit values,
 * field order and field widths form the contract, so reordering or renumbering any of them changes
 * what the other side reads.
 */
using System;
using System.Runtime.InteropServices;
namespace Zenlelio.Micro.Cameras.CydaVia
{
   /// <summary>
   /// Holds nested declarations only; the empty constructor creates an instance with no state, and
   /// the nested types are used through the class name.
   /// </summary>
   public partial class DllCydaVia{

      public DllCydaVia() { }

      /// <summary>
      /// Members without explicit values count up from zero, so Off is 0 and Auto is 1, and the
      /// other unnumbered enums work the same way.
      /// </summary>
      public enum AntiGlowMode {
         Off,
         Auto
      }

      public enum CameraState {
         CameraAdded,
         CameraRemoved
      }
 
      public enum ColorMatrixOptimizationMode
      {
         NoOptimization,
         PipelineStageExceptMatrix,
         AllPipelineStage
 
      }
 
      /// <summary>
      /// Unset is -1, so it cannot be confused with BW (0) or RGB (1).
      /// </summary>
      public enum ColorMode {
         Unset= -1,
         BW = 0,
         RGB = 1,
      }

      public enum ColorTemperature {
         mcamm3200k,
         mcamm5500k,
         mcammCustomWhitePoint
      }

      /// <summary>
      /// Numbering starts at 1, so default(EMcamStatus) is 0 and matches no named member.
      /// </summary>
      public enum EMcamStatus {
         Started = 1,
         Readout = 2
      }

      /// <summary>
      /// NOERR is 0 and NEWIMAGE is the only negative value, so the failure codes are exactly 1
      /// through 29.
      /// </summary>
      public enum ErrorType {
         NEWIMAGE = -1,
         NOERR = 0,
         DOWNLOADERR = 1,
         INITERR = 2,
         NOCAMERA = 3,
         ABORTERR = 4,
         WHITEERR = 5,
         IMAGESIZEERR = 6,
         NOMEMERR = 7,
         PARAMERR = 8,
         PIEZOCALBADIMAGE = 9,
         CAMERABUSY = 10,
         CAMERANOTSTARTED = 11,
         BLACKREFTOOBRIGHT = 12,
         WHITEREFTOOBRIGHT = 13,
         WHITEREFTOODARK = 14,
         NOTIMPLEMENTED = 15,
         NODEVICEFOUND = 16,
         HARDWAREVERSIONCONFLICT = 17,
         FIRMWAREVERSIONCONFLICT = 18,
         OPENERR = 19,
         READERROR = 20,
         TRIGGERERROR = 21,
         BANDWIDTHERROR = 22,
         RESOURCEERROR = 23,
         ATTACHERROR = 24,
         CHANNELERROR = 25,
         STOPERROR = 26,
         WRITEERROR = 27,
         EPROMERR = 28,
         BUSRESETERR = 29,
         // Names that callers of another version use
         INDEXERR = 30,
      }

      public enum GPOSource {
         Off,
         Triggered,
         Exposure,
         Readout,
         SyncTriggerReady,
         AsyncTriggerReady
      } 
      
      /// <summary>
      /// Without a layout attribute the struct is laid out sequentially; its 57 four-byte fields
      /// give 228 bytes with no padding, and each offset is the field's position times four, e.g.
      /// headerSize at 8.
      /// </summary>
      public struct IMAGE_HEADER
      {
         public uint signature;
         public uint headerVersion;
         public uint headerSize;
         public uint reserved;
         public uint numWordsPerLineLeft;
         public uint numWordsPerLineRight;
         public uint streamingMode;
         public uint numLines;
         public uint numPackets;
         public uint fillerSize;

         public uint blackLevelTopLeft;
         public uint blackLevelTopRight;
         public uint blackLevelBottomLeft;
         public uint blackLevelBottomRight;
         public uint binX;
         public uint blackLevel;
         public uint binY;
         public uint ccdWidth;
         public uint ccdHeight;
         public uint roiY;
         public uint roiX;
         public uint roiLeftWidth;
         public uint roiRightWidth;
         public uint roiTopHeight;
         public uint roiBottomHeight;
         public uint pixelFormat;
         public uint bitsPerPixel;
         public uint bytesPerPixel;
         public uint cameraId;
         public uint cameraHwVersion;
         public uint cameraFwVersion;
         public uint cameraVersion;
         public uint timestamp;
         public uint exposureDelay;
         public uint imageNumber;
         /// <summary>
         /// This is the only signed field, so raw values above int.MaxValue read as negative.
         /// </summary>
         public int sequenceLength;
         public uint acqMode;
         public uint triggerMode;
         public uint pixelClock;
         public uint exposureTime;
         public uint gain;
         public uint roiWidth;
         public uint roiHeight;
         public uint testPatternTopLeft;
         public uint testPatternTopRight;
         public uint testPatternBottomLeft;
         public uint testPatternBottomRight;
         public uint ccdTemperature;
         public uint antiGlowStatus;
         public uint imageProcessing;
         public uint origPixelFormat;
         public uint origBitsPerPixel;
         public uint origBinX;
         public uint syncErrorCount;
         public uint firstSyncErrorLine;
         public uint lastSyncErrorLine;
         public uint signatureTail;
      }

      public enum ReadoutMode {
         SinglePortReadout,
         DualPortReadout,
         QuadPortReadout,
      }

      /// <summary>
      /// A default instance has ColorMode 0, which is BW, not Unset.
      /// </summary>
      public partial struct SMCAMINFO {
         public int Revision;
         public int Serial;
         public ColorMode ColorMode;
         public int Features;
      }
 
      public enum TileAdjustmentMode {
         Off,
         Linear,
         Bilinear
      }

      /// <summary>
      /// Each delegate instance must stay referenced for as long as native code may call its
      /// function pointer, or the garbage collector can reclaim it.
      /// </summary>
      [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
      public delegate void BusresetProc(IntPtr userParam);
 
      [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
      public delegate int ContinuousCallbackProc(IntPtr img, int bytesize, int currbufnr, long frameTime, IntPtr userParam);
 
      [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
      public delegate int ImageProcEx(int done, int total, EMcamStatus status, IntPtr userParam);
 
      /// <summary>
      /// state is a plain int, while CameraState uses 0 for CameraAdded and 1 for CameraRemoved;
      /// unlike the other callbacks, this one takes no userParam.
      /// </summary>
      [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
      public delegate int McammCameraListenerProc(int cameraIndex, int state);

      
   }
}
