// Stand-in for CydaViaMR3RawImageDecoder of the raw image decoder assembly (absent): the CydaVia MR3 camera's raw frame conversion, a native routine of the camera vendor's format that is not available here; it reports that it cannot convert (result 1).
using System;
using CyriTix.Codecs;

namespace Zenlelio.Micro.RawImageDecoders
{
    public class CydaViaMR3RawImageDecoder
    {
        /// <summary>
        /// Converts one raw frame; 0 on success, 1: the conversion is not available.
        /// </summary>
        public int ConvertRawImage(IntPtr context, IntPtr outputData, IntPtr inputData)
        {
            return 1;
        }
    }
}
