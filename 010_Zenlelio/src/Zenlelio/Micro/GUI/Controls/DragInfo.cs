/*
 * The data of a document drag in the DocumentControl data format: the dragged item with the
 * collection it is dragged from, read back by the drop targets.
 */
using System.Collections;

namespace Zenlelio.Micro.GUI.Controls
{
    public class DragInfo
    {
        private IEnumerable sourceCollection;
        private object dropItem;

        public DragInfo(IEnumerable sourceCollection, object dropItem)
        {
            this.sourceCollection = sourceCollection;
            this.dropItem = dropItem;
        }

        public IEnumerable SourceCollection
        {
            get { return this.sourceCollection; }
        }

        public object DropItem
        {
            get { return this.dropItem; }
        }
    }
}
