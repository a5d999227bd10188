/*
 * Bundles a pixel rectangle, a pixel type and an unsafe-access buffer, and records whether
 * disposing should also dispose the buffer.
 */
using System;
using System.Windows;
using Zenlelio.Micro.Interfaces;

namespace CyriTix.View
{
    public sealed class BitmapPixels : IDisposable
    {
        public BitmapPixels(Int32Rect rect, PixelType pixelType, ISupportsUnsafeAccess buffer, bool ownsBuffer)
        {
            this.PixelType = pixelType;
            this.Buffer = buffer;
            this.Rect = rect;
            this.OwnsBuffer = ownsBuffer;
        }

        public PixelType PixelType { get; private set; }

        public ISupportsUnsafeAccess Buffer { get; private set; }

        public Int32Rect Rect { get; private set; }

        public bool OwnsBuffer { get; private set; }

        #region IDisposable Members

        public void Dispose()
        {
            // The buffer is disposed only when it is owned and implements IDisposable. The
            // reference is cleared in every case, so a second Dispose touches nothing.
            if (OwnsBuffer && Buffer != null)
            {
                var disposableBuffer = Buffer as IDisposable;
                if (disposableBuffer != null)
                {
                    disposableBuffer.Dispose();
                }
            }

            this.Buffer = null;
        }

        #endregion
    }
}
