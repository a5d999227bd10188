/*
 * Holds the slides of one tray as a bindable collection and can reorder them in place into
 * ascending frame position.
 */
using Zenlelio.Micro;

namespace Zenlelio.Micro.Acquisition
{
  /// <summary>
  /// Collection of slides  - SlideItem
  /// </summary>
  public class SlideItemsCollection : BindableObjectCollection<SlideItem>
  {
    /// <summary>
    /// Constructor
    /// </summary>
    public SlideItemsCollection()
    {
    }

    /// <summary>
    /// Helper: Restore the default sort order of <see cref="SlideItem"/> in the <see cref="SlideItemsCollection"/>
    /// </summary>
    public void RestoreDefaultOrder()
    {
      for (int i = 0; i < Items.Count; i++)
      {
        for (int j = i; j < Items.Count; j++)
        {
          // Swaps whenever a later item has a lower frame position, so after pass i slot i holds
          // the smallest remaining position; e.g. positions 3,1,2 become 1,3,2 in pass 0 and 1,2,3
          // in pass 1.
          if (Items[j].SlideOnFramePos < Items[i].SlideOnFramePos)
          {
            var item = Items[i];
            Items[i] = Items[j];
            Items[j] = item;
          }
        }
      }
    }
  }
} // Zenlelio.Micro.Acquisition
