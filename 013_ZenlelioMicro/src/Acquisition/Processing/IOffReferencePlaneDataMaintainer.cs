/*
 * Holds processing items keyed by column and row. It hands them out one grid cell at a time, only
 * for cells whose RowCol passes the caller's check, either as items or as proxy objects that can
 * later be turned back into items or queried for their bounds.
 */
using System.Collections.Generic;

namespace Zenlelio.Micro.Acquisition.Processing
{
    public interface IOffReferencePlaneDataMaintainer
    {
        int GetNumberOfProcessingItemsHeld();
        void AddItem(int column, int row, IProcessingItem processingItem);
        void TakeOut(System.Func<Zenlelio.Micro.RowCol, bool> checkFunc, System.Action<Zenlelio.Micro.RowCol, IEnumerable<IProcessingItem>> outputProcessingItems);
        void TakeOutProxy(System.Func<Zenlelio.Micro.RowCol, bool> checkFunc, System.Action<Zenlelio.Micro.RowCol, IEnumerable<object>> outputProcessingItems);
        CyriTix.SubsetBounds GetBoundsFromProxy(object o);
        IProcessingItem ProxyToProcessingItem(object o);
    }
}
