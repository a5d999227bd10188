/*
 * Carries the item being closed and the collection it came from to handlers of a closing event.
 * Both are set once in the constructor, are read-only afterwards and are not checked for null.
 */
using System;
using System.Collections;

namespace Zenlelio.Micro.GUI.Controls
{
    /// <summary>
    /// Passes item that is being closed to the
    /// outside world from DocumentControl
    /// </summary>
    public class ItemClosingEventArgs : EventArgs
    {
        private object itemClosing;
        private IEnumerable sourceCollection;

        public ItemClosingEventArgs(object itemClosing, IEnumerable sourceCollection)
        {
            this.itemClosing = itemClosing;
            this.sourceCollection = sourceCollection;
        }

        public object ItemClosing
        {
            get { return itemClosing; }
        }

        public IEnumerable SourceCollection
        {
            get { return sourceCollection; }
        }
    }
}
