/*
 * Adds disk paging on top of OffReferencePlaneMaintainer. Camera items are wrapped in a
 * ProcessingItemShim and registered with a pager that writes into a swap folder. Other items get
 * DataBlock.MakeSpace called on them before they are stored. TakeOut unwraps shims back into
 * processing items before calling the caller's callback. TakeOutProxy hands out the stored objects
 * unchanged, so each one must be converted with ProxyToProcessingItem or GetBoundsFromProxy.
 * Dispose releases the pager.
 */
using CyriTix;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;


namespace Zenlelio.Micro.Acquisition.Processing
{
	public class PagingOffReferencePlaneMaintainer : IOffReferencePlaneDataMaintainer, IDisposable
	{

		readonly OffReferencePlaneMaintainer maintainer;

		readonly ProcessingItemPagerCameraImageStreamBase pager;


		public PagingOffReferencePlaneMaintainer (string swapFolder)
		{
			this.maintainer = new OffReferencePlaneMaintainer ();
			this.pager = new ProcessingItemPagerCameraImageStream (swapFolder);
		}

		~PagingOffReferencePlaneMaintainer ()
		{
			// Called with false, so the finalizer does not touch the pager, which may already have
			// been finalized.
			Dispose (false);
		}

		public string SwapPath
		{
			get { return pager.Path; }
		}

		public int GetNumberOfProcessingItemsHeld ()
		{
			return this.maintainer.GetNumberOfProcessingItemsHeld ();
		}


		public void AddItem (int column, int row, IProcessingItem processingItem)
		{
			if (!(processingItem is ICameraProcessingItem))
            {
				processingItem.DataBlock.MakeSpace ();
				this.maintainer.AddItem (column, row, processingItem);
			}
			else
			{
				ICameraProcessingItem cpi = processingItem as ICameraProcessingItem;


				// The shim is what gets stored, so the stored object is registered with the pager
				// rather than the camera item itself.
				IProcessingItemEx pex = new ProcessingItemShim (cpi);
				pex.AddToPager (this.pager);

				this.maintainer.AddItem (column, row, pex);
			}
		}

		public void TakeOut (Func<RowCol, bool> checkFunc,
			Action<RowCol, IEnumerable<IProcessingItem>> outputProcessingItems)
		{
			this.maintainer.TakeOut (checkFunc, (RowCol rc, IEnumerable<IProcessingItem> pis) =>
			{
				this.OutputProcesingItems (rc, pis, outputProcessingItems);
			});
		}

		public void TakeOutProxy (Func<RowCol, bool> checkFunc, Action<RowCol, IEnumerable<object>> outputProcessingItems)
		{
			// The stored objects, shims included, reach the callback as they are, without any
			// unwrapping.
			this.maintainer.TakeOut (checkFunc, outputProcessingItems);
		}

		public SubsetBounds GetBoundsFromProxy (object o)
		{
			// Shims are tested first, before plain processing items. Any other type causes an
			// ArgumentException.
			ProcessingItemShim s = o as ProcessingItemShim;
			if (s != null)
			{
				return ((ProcessingItemShim)o).Bounds;
			}

			IProcessingItem p = o as IProcessingItem;
			if (p != null)
			{
				return p.Bounds;
			}

			throw new ArgumentException ("Cannot determine bounds from the object passed in.");
		}

		public IProcessingItem ProxyToProcessingItem (object o)
		{
			ProcessingItemShim s = o as ProcessingItemShim;
			if (s != null)
			{
				return ((ProcessingItemShim)o).TakeOutProcessingItem ();
			}
			else
			{
				// For an object that is neither a shim nor an IProcessingItem, this cast throws
				// InvalidCastException.
				return (IProcessingItem)o;
			}
		}

		public void Dispose ()
		{
			Dispose (true);
			GC.SuppressFinalize (this);
		}

		protected void Dispose (bool disposing)
		{
			if (disposing)
			{
				//Dispose managed resources
				this.pager.Dispose ();
			}
		}


		void OutputProcesingItems (RowCol rc, IEnumerable<IProcessingItem> pis, Action<RowCol, IEnumerable<IProcessingItem>> outputProcessingItemsAction)
		{
			// Builds a new list that swaps each shim for the item it returns from
			// TakeOutProcessingItem. Plain items are passed through unchanged.
			List<IProcessingItem> list = new List<IProcessingItem> ();
			foreach (IProcessingItem p in pis)
			{
				if (p is ProcessingItemShim)
				{
					ProcessingItemShim s = p as ProcessingItemShim;
					list.Add (s.TakeOutProcessingItem ());
				}
				else
				{
					list.Add (p);
				}
			}
			outputProcessingItemsAction (rc, list);
		}
	}
}
