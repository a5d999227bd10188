/*
 * Holds a dropped item with the collection it left and the one it entered, fixed at construction
 * and exposed only through getters, so one event argument gives listeners all three.
 */
using System;
using System.Collections;

namespace Zenlelio.Micro.GUI.Controls
{
    public class ItemDroppedEventArgs : EventArgs
    {
        private object dropItem;
        private IEnumerable sourceCollection;
        private IEnumerable destinationCollection;

        /// <summary>
        /// Values are stored as passed without null checks, so listeners must handle null items or
        /// collections themselves.
        /// </summary>
        public ItemDroppedEventArgs(object dropItem, IEnumerable sourceCollection, 
                                    IEnumerable destinationCollection)
        {
            this.dropItem = dropItem;
            this.sourceCollection = sourceCollection;
            this.destinationCollection = destinationCollection;
        }

        public object DropItem
        {
            get { return this.dropItem; }
        }

        public IEnumerable SourceCollection
        {
            get { return this.sourceCollection; }
        }

        public IEnumerable DestinationCollection
        {
            get { return this.destinationCollection; }
        }
    }
}
