/*
 * The tab that DocumentCollectionControl makes for each document container. ItemGeneratorIndex is the
 * position of the tab's item in the control's Items; the control renumbers it when items move, and finds
 * containers by it across its live and document panels.
 */
using Zenlelio.Micro.Controls;

namespace Zenlelio.Micro.GUI.Controls
{
    public class DocumentTabItem : ExtendedTabItem
    {
        /// <summary>
        /// Index of this tab's item in the owning control's Items (-1 until the control numbers it).
        /// </summary>
        public int ItemGeneratorIndex { get; set; } = -1;
    }
}
