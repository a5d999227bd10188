using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro;

namespace CyriTix.Codecs
{
    /// <summary>
    /// Common interface for all decoder parameter types.
    /// </summary>
    public interface IDecoderParameters : IXPersistable
    {
        /// <summary>
        /// Returns the id of the decoder this instance is for.
        /// </summary>
        /// <returns></returns>
        ZisRawCompression GetDecoderId();
        /// <summary>
        /// These target values describe the decoded output: its pixel type, size, stride and valid
        /// bits.
        /// </summary>
        PixelType GetTargetPixelType();
        Size GetTargetImageSize();
        int GetTargetImageStride();
        int GetTargetValidBits();
    }
}
