/*
 * Turns the selected source items into drag data and allows either copying or moving them.
 */
namespace Zenlelio.Micro.Acquisition.Controls.TimeLineEditor.TimeLineEditorDragDrop
{
    using System.Linq;
    using System.Windows;
    using Zenlelio.Micro.Acquisition.Controls.TimeLineEditor.TimeLineEditorDragDrop.Utilities;

    public class DefaultDragHandler : IDragSource
    {
        #region IDragSource Members

        /// <summary>
        /// One item is dragged as itself, and several as a single list built by TypeUtilities. With
        /// no items, Data keeps whatever value it already had, and Effects follows that value.
        /// </summary>
        public virtual void StartDrag(DragInfo dragInfo)
        {
            int count = dragInfo.SourceItems.Cast<object>().Count();

            if (count == 1)
            {
                dragInfo.Data = dragInfo.SourceItems.Cast<object>().First();
            }
            else if (count > 1)
            {
                dragInfo.Data = TypeUtilities.CreateDynamicallyTypedList(dragInfo.SourceItems);
            }
                dragInfo.Effects = dragInfo.Data != null ? DragDropEffects.Copy | DragDropEffects.Move : DragDropEffects.None;
        }

        #endregion
    }
}
