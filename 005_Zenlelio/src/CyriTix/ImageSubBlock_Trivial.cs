using System.Windows;

namespace CyriTix
{
    /// <summary>
    /// This file compiles the small routines that are used very often and that have been screened for optimized performance.
    /// </summary>
    public partial class ImageSubBlock
    {
        /// <summary>
        /// Determines whether the underlying ImageSubBlock instance has been disposed.
        /// </summary>
        /// <returns>True, if the instance has been disposed.</returns>
        private bool IsDisposedCheck()
        {
            if (this.IsDisposed)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Tries the dispose image data.
        /// </summary>
        private void TryDisposeImageData()
        {
            // Data that is in use is never released. Locked data is detached from this instance
            // without being freed, because another instance still owns it.
            if (this.accessCount == 0 && this.imageData != null)
            {
                if (!this.isDisposeLocked)
                {
                    this.imageData.SafeDispose();
                }
                this.imageData = null;
                this.isDataLoaded = false;
            }
        }
    }
}
