using System.Threading;
using System.Windows.Interop;

namespace Zenlelio.Micro.Processing.Internal
{
    /// <summary>
    /// stub
    /// </summary>
    internal class TileData
    {
        /// <summary>
        /// TileContext to be processed
        /// </summary>
        public TileContext TileContext
        {
            // Groups what one work item needs: the tile context, its 2d border, the shared context
            // and an event for signalling. Nothing is set here, so all four start at their default
            // values.
            get;
            set;
        }

        /// <summary>
        /// Border data for Input Image2d
        /// </summary>
        public Imaging.Primitives.Image2dBorder Border2d
        {
            get;
            set;
        }

        /// <summary>
        /// stores pointers and structures used for progression
        /// </summary>
        public SharedContext SharedContext
        {
            get;
            set;
        }

        /// <summary>
        /// WaitHandle for sync
        /// </summary>
        public ManualResetEvent WaitHandle
        {
            get;
            set;
        }
    }
}
