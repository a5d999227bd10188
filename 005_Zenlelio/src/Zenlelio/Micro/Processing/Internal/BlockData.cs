using System.Threading;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Internal
{
    /// <summary>
    /// Represents a 3-dimensional image region to process.
    /// </summary>
    internal sealed class BlockData
    {
        public BlockContext BlockContext { get; set; }
        public Image3dBorder Border3d { get; set; }
        /// <summary>
        /// Per-block handle, separate from the shared context's handle that signals when all
        /// threads have finished.
        /// </summary>
        public ManualResetEvent WaitHandle { get; set; }
        public object SharedContext { get; set; }
    }
}
