// Stand-in for EDSDKcomWrapper of the Canon camera SDK's .NET binding (EDSDKLib, absent): the property, command and live-view calls with raw buffers. The SDK is not available here: every call answers EDSDK.EDS_ERR_NOT_SUPPORTED.
using System;

namespace EDSDKLib
{
    public static class EDSDKcomWrapper
    {
        public static uint EdsGetPropertyData(IntPtr reference, uint propertyId, int parameter, int size, IntPtr data)
        {
            return EDSDK.EDS_ERR_NOT_SUPPORTED;
        }

        public static uint EdsSetPropertyData(IntPtr reference, uint propertyId, int parameter, int size, object data)
        {
            return EDSDK.EDS_ERR_NOT_SUPPORTED;
        }

        public static uint EdsGetPropertyDesc(IntPtr reference, uint propertyId, out EDSDK.EdsPropertyDesc description)
        {
            description = new EDSDK.EdsPropertyDesc { PropDesc = new int[128] };
            return EDSDK.EDS_ERR_NOT_SUPPORTED;
        }

        public static uint EdsSendCommand(IntPtr camera, uint command, int parameter)
        {
            return EDSDK.EDS_ERR_NOT_SUPPORTED;
        }

        public static uint EdsDownloadEvfImage(IntPtr camera, IntPtr evfImage)
        {
            return EDSDK.EDS_ERR_NOT_SUPPORTED;
        }
    }
}
