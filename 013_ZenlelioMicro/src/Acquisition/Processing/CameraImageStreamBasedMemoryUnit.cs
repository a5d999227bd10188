/*
 * A memory unit that exposes a camera image stream's 2D image as sub block data while keeping the
 * stream itself reachable, so the adapter's TryUnwrap can return it. Pointer access and byte
 * length are forwarded to the stream's image.
 */
using Zenlelio.Micro.Cameras.Primitives;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Acquisition.Processing {
    internal class CameraImageStreamBasedMemoryUnit : Image2dBasedMemoryUnit, ISupportsUnsafeAccess {
        private CameraImageStream cameraImageStream;

        public CameraImageStreamBasedMemoryUnit(CameraImageStream cameraImageStream)
            : base(cameraImageStream.Image2d) {
            this.cameraImageStream = cameraImageStream;
        }

        public CameraImageStream CameraImageStream {
            get { return this.cameraImageStream; }
        }

        #region ISupportsUnsafeAccess members

        /// <summary>
        /// Goes straight to the stream's image, the same one passed to the base class, and
        /// ReleasePointer releases the pointer on that same image.
        /// </summary>
        public unsafe void AcquirePointer(ref byte* ptr) {
            cameraImageStream.Image2d.AcquirePointer(ref ptr);
        }

        public void ReleasePointer() {
            cameraImageStream.Image2d.ReleasePointer();
        }

        public ulong ByteLength {
            get
            {
                return cameraImageStream.Image2d.ByteLength;
            }
        }

        #endregion

    }
}
