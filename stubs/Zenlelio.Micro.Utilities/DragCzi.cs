// Stand-in for DragCzi<T> of the absent inter-process drag-and-drop library: prepares the data of a document drag through the IPC channel T under a channel name and a clipboard format.
using System.Windows;

namespace Zenlelio.Micro.Utilities
{
    public class DragCzi<T> where T : ZisDragDropIpc, new()
    {
        private readonly T ipc = new T();

        private readonly string channel;

        private Point? pressPosition;

        public DragCzi(string channel, string dragFormat)
        {
            this.channel = channel;
            DragFormat = dragFormat;
        }

        /// <summary>
        /// The clipboard format under which <see cref="DragData"/> goes into the data object.
        /// </summary>
        public string DragFormat { get; private set; }

        /// <summary>
        /// The data that <see cref="DragPrepare"/> received for the current drag; null when none.
        /// </summary>
        public object DragData { get; private set; }

        public void OnMouseLeftButtonDown(Point position)
        {
            pressPosition = position;
        }

        /// <summary>
        /// Fetches the data offered on the channel for a drag that started with a press.
        /// </summary>
        public void DragPrepare()
        {
            DragData = pressPosition.HasValue ? ipc.Take(channel) : null;
        }

        public void DragDone()
        {
            DragData = null;
            pressPosition = null;
        }
    }
}
