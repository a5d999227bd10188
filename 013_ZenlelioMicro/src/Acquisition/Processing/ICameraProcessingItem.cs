/*
 * A processing item that carries its image as a camera image stream, which can be read or
 * replaced.
 */
using Zenlelio.Micro.Cameras.Primitives;

namespace Zenlelio.Micro.Acquisition.Processing
{
    public interface ICameraProcessingItem : IProcessingItem
    {
        CameraImageStream Image { get; set; }
    }
}
