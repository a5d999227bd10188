// Stand-in for EDSDK of the Canon camera SDK's .NET binding (EDSDKLib, absent): its constants, structures and calls. The SDK is not available here: every call answers EDS_ERR_NOT_SUPPORTED and finds no camera.
using System;
using System.Runtime.InteropServices;

namespace EDSDKLib
{
    /// <summary>
    /// In the real binding each of these methods calls into the native EDSDK library; here each
    /// body only fills its out values with zero, IntPtr.Zero or a blank struct and returns a fixed
    /// code, with no native call behind it.
    /// </summary>
    public static class EDSDK
    {
        public const uint EDS_ERR_OK = 0x00000000;
        public const uint EDS_ERR_NOT_SUPPORTED = 0x00000007;

        public const uint PropID_BodyIDEx = 0x00000015;
        public const uint PropID_ImageQuality = 0x00000100;
        public const uint PropID_WhiteBalance = 0x00000106;
        public const uint PropID_ColorTemperature = 0x00000107;
        public const uint PropID_ColorSpace = 0x0000010d;
        public const uint PropID_PictureStyle = 0x00000114;
        public const uint PropID_PictureStyleDesc = 0x00000115;
        public const uint PropID_ICCProfile = 0x0000010e;
        public const uint PropID_AEMode = 0x00000400;
        public const uint PropID_MeteringMode = 0x00000403;
        public const uint PropID_ISOSpeed = 0x00000402;
        public const uint PropID_Tv = 0x00000406;
        public const uint PropID_Evf_OutputDevice = 0x00000500;
        public const uint PropID_Evf_Mode = 0x00000501;

        public const uint AEMode_Program = 0;
        public const uint AEMode_Tv = 1;
        public const uint AEMode_Av = 2;
        public const uint AEMode_Manual = 3;

        public const int PictureStyle_Standard = 0x0081;
        public const int PictureStyle_Monochrome = 0x0086;

        public const uint CameraCommand_TakePicture = 0x00000000;
        public const uint CameraCommand_DoEvfAf = 0x00000102;
        public const uint CameraCommand_PressShutterButton = 0x00000004;

        public const uint ObjectEvent_All = 0x00000200;
        public const uint ObjectEvent_DirItemRequestTransfer = 0x00000208;
        public const uint StateEvent_All = 0x00000300;
        public const uint StateEvent_Shutdown = 0x00000301;
        public const uint StateEvent_WillSoonShutDown = 0x00000303;

        public delegate uint EdsCameraAddedHandler(IntPtr inContext);

        public delegate uint EdsObjectEventHandler(uint inEvent, IntPtr inRef, IntPtr inContext);

        public delegate uint EdsStateEventHandler(uint inEvent, uint inEventData, IntPtr inContext);

        public enum EdsImageSource
        {
            FullView = 0,
            Thumbnail,
            Preview,
            RAWThumbnail,
            RAWFullView,
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct EdsRect
        {
            public int X;
            public int Y;
            public int Width;
            public int Height;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct EdsImageInfo
        {
            public uint Width;
            public uint Height;
            public uint NumOfComponents;
            public uint ComponentDepth;
            public EdsRect EffectiveRect;
            public uint reserved1;
            public uint reserved2;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct EdsDeviceInfo
        {
            public string szPortName;
            public string szDeviceDescription;
            public uint DeviceSubType;
            public uint reserved;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct EdsDirectoryItemInfo
        {
            public uint Size;
            public int isFolder;
            public uint GroupID;
            public uint Option;
            public string szFileName;
            public uint format;
            public uint dateTime;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct EdsCapacity
        {
            public int NumberOfFreeClusters;
            public int BytesPerSector;
            public int Reset;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct EdsPropertyDesc
        {
            public int Form;
            public uint Access;
            public int NumElements;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            public int[] PropDesc;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct EdsPictureStyleDesc
        {
            public int contrast;
            public uint sharpness;
            public int saturation;
            public int colorTone;
            public uint filterEffect;
            public uint toningEffect;
            public uint sharpFineness;
            public uint sharpThreshold;
        }

        /// <summary>
        /// The real call initialises the native SDK and returns EDS_ERR_OK on success; this stub
        /// returns EDS_ERR_NOT_SUPPORTED, so any caller that tests for EDS_ERR_OK sees
        /// initialisation fail.
        /// </summary>
        public static uint EdsInitializeSDK()
        {
            return EDS_ERR_NOT_SUPPORTED;
        }

        public static uint EdsTerminateSDK()
        {
            return EDS_ERR_OK;
        }

        /// <summary>
        /// The SDK hands back a camera-list reference with EDS_ERR_OK; here the list is IntPtr.Zero
        /// with EDS_ERR_NOT_SUPPORTED, so no camera can be enumerated.
        /// </summary>
        public static uint EdsGetCameraList(out IntPtr cameraList)
        {
            cameraList = IntPtr.Zero;
            return EDS_ERR_NOT_SUPPORTED;
        }

        public static uint EdsGetChildCount(IntPtr list, out int count)
        {
            count = 0;
            return EDS_ERR_NOT_SUPPORTED;
        }

        public static uint EdsGetChildAtIndex(IntPtr list, int index, out IntPtr child)
        {
            child = IntPtr.Zero;
            return EDS_ERR_NOT_SUPPORTED;
        }

        public static uint EdsGetDeviceInfo(IntPtr camera, out EdsDeviceInfo deviceInfo)
        {
            deviceInfo = new EdsDeviceInfo();
            return EDS_ERR_NOT_SUPPORTED;
        }

        public static uint EdsOpenSession(IntPtr camera)
        {
            return EDS_ERR_NOT_SUPPORTED;
        }

        public static uint EdsCloseSession(IntPtr camera)
        {
            return EDS_ERR_OK;
        }

        /// <summary>
        /// The SDK's EdsRelease decrements the object's reference count; this stub does nothing and
        /// reports EDS_ERR_OK.
        /// </summary>
        public static uint EdsRelease(IntPtr reference)
        {
            return EDS_ERR_OK;
        }

        public static uint EdsGetPropertyData(IntPtr reference, uint propertyId, int parameter, out uint data)
        {
            data = 0;
            return EDS_ERR_NOT_SUPPORTED;
        }

        public static uint EdsSetCapacity(IntPtr camera, EdsCapacity capacity)
        {
            return EDS_ERR_NOT_SUPPORTED;
        }

        public static uint EdsSetObjectEventHandler(IntPtr camera, uint inEvent, EdsObjectEventHandler handler, IntPtr context)
        {
            return EDS_ERR_NOT_SUPPORTED;
        }

        public static uint EdsSetCameraStateEventHandler(IntPtr camera, uint inEvent, EdsStateEventHandler handler, IntPtr context)
        {
            return EDS_ERR_NOT_SUPPORTED;
        }

        public static uint EdsSetCameraAddedHandler(EdsCameraAddedHandler handler, IntPtr context)
        {
            return EDS_ERR_NOT_SUPPORTED;
        }

        public static uint EdsCreateMemoryStream(uint bufferSize, out IntPtr stream)
        {
            stream = IntPtr.Zero;
            return EDS_ERR_NOT_SUPPORTED;
        }

        public static uint EdsCreateEvfImageRef(IntPtr stream, out IntPtr evfImage)
        {
            evfImage = IntPtr.Zero;
            return EDS_ERR_NOT_SUPPORTED;
        }

        public static uint EdsCreateImageRef(IntPtr stream, out IntPtr image)
        {
            image = IntPtr.Zero;
            return EDS_ERR_NOT_SUPPORTED;
        }

        public static uint EdsGetImageInfo(IntPtr image, EdsImageSource source, out EdsImageInfo imageInfo)
        {
            imageInfo = new EdsImageInfo();
            return EDS_ERR_NOT_SUPPORTED;
        }

        public static uint EdsGetLength(IntPtr stream, out uint length)
        {
            length = 0;
            return EDS_ERR_NOT_SUPPORTED;
        }

        public static uint EdsGetPointer(IntPtr stream, out IntPtr pointer)
        {
            pointer = IntPtr.Zero;
            return EDS_ERR_NOT_SUPPORTED;
        }

        public static uint EdsGetDirectoryItemInfo(IntPtr directoryItem, out EdsDirectoryItemInfo info)
        {
            info = new EdsDirectoryItemInfo();
            return EDS_ERR_NOT_SUPPORTED;
        }

        public static uint EdsDownload(IntPtr directoryItem, uint size, IntPtr stream)
        {
            return EDS_ERR_NOT_SUPPORTED;
        }

        public static uint EdsDownloadComplete(IntPtr directoryItem)
        {
            return EDS_ERR_NOT_SUPPORTED;
        }

        public static uint EdsDownloadCancel(IntPtr directoryItem)
        {
            return EDS_ERR_NOT_SUPPORTED;
        }
    }
}
