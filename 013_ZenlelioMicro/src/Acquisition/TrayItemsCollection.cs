/*
 * Holds the tray items of a slide tray, finds one by its tray position and restores the order by
 * position, first for the trays and then for each tray's slides.
 */
using System.Windows;

using Zenlelio.Micro;
#pragma warning disable 618

namespace Zenlelio.Micro.Acquisition {
	/// <summary>
	/// Collection of TrayItem instances.
	/// TrayItem represents a single holder.
	/// Currently only either 1 TrayItem (plain slide) or two TrayItems (double slide) supported.
	/// </summary>
	public class TrayItemsCollection : BindableObjectCollection<TrayItem> {
		/// <summary>
		/// construction with intialization
		/// </summary>
		public TrayItemsCollection()
			: base() {
		}

		/// <summary>
		/// Find TrayItem by specified tray position.
		/// </summary>
		/// <param name="trayPosition"></param>
		/// <returns></returns>
		public TrayItem Find(int trayPosition) {
			// A linear scan that returns the first item with that position, or null when none
			// matches.
			foreach (TrayItem item in this.Items) {
				if (item.Position == trayPosition)
					return item;
			}
			return null;
		}

		/// <summary>
		/// resets the items to their default order
		/// </summary>
		public void RestoreDefaultOrder(){
			// Sorts in place by ascending Position. Each pass swaps any later item with a smaller
			// position into slot i, so positions 3, 1, 2 become 1, 3, 2 and then 1, 2, 3. Items
			// with equal positions are not swapped.
			for (int i = 0; i < Items.Count; i++) {
				for (int j = i; j < Items.Count; j++) {
					if (Items[j].Position < Items[i].Position) {
						TrayItem temp = Items[i];
						Items[i] = Items[j];
						Items[j] = temp;
					}
				}
			}

			// also reset the items of each tray item 
			foreach (TrayItem item in Items) {
				// Each tray's own slide list is reordered after the trays themselves.
				item.SlideItems.RestoreDefaultOrder();
			}
		}
	}
}
