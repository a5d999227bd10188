/*
 * Release of an image pyramid that GetPyramid handed out (absent): the levels are the
 * registration's own temporary images, so they are disposed with the collection.
 */
using CyriTix;

namespace Zenlelio.Micro.Processing
{
    public abstract partial class RigidRegistrationBase
    {
        private static void DisposePyramid(ImageAccessorCollection pyramid)
        {
            pyramid?.Dispose();
        }
    }
}
