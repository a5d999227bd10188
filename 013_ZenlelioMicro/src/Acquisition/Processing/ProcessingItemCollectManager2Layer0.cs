/*
 * Specializes the collector for pyramid tiles identified by pixel rectangles and lower-level tiles
 * identified by ints, supplying a rectangle ordering so that tile lookup uses binary search. Items
 * can be filtered so that only those whose bounds overlap a tile are kept for it. A tile counts as
 * complete when all expected items have arrived, when the union of its accepted items' bounds
 * covers its whole rectangle, or, with a positive purge distance, when the newest item overlaps
 * its columns and starts more than that many pixels below the tile's bottom edge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using Rect = System.Drawing.Rectangle;
using Point = System.Windows.Point;
using System.Windows;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Acquisition.Processing
{
	public class ProcessingItemCollectManager2Layer0
		: ProcessingItemCollectManager2<int, Rect>
	{
		/// <summary>
		/// Compares X, then Y, then Width, then Height, so only identical rectangles compare equal
		/// and the binary search finds the exact tile.
		/// </summary>
		class RectangleComparer : IComparer<Rect>
		{
			#region IComparer<Rectangle> Members

			public int Compare(Rect x, Rect y)
			{
				int res;
				res = x.X.CompareTo(y.X);
				if (res != 0)
					return res;
				res = x.Y.CompareTo(y.Y);
				if (res != 0)
					return res;
				res = x.Width.CompareTo(y.Width);
				if (res != 0)
					return res;
				res = x.Height.CompareTo(y.Height);
				return res;
			}

			#endregion
		}

		/// <summary>
		/// A value of zero or less turns the purge check off.
		/// </summary>
		private int noOfPixelsForPurge;

		public ProcessingItemCollectManager2Layer0(int noOfPixelForPurge) :
			base(new RectangleComparer())
		{
			this.noOfPixelsForPurge = noOfPixelForPurge;
		}

		protected int NoOfPixelsForPurge
		{
			get
			{
				return noOfPixelsForPurge;
			}
		}

		/// <summary>
		/// Items that do not overlap a tile are not stored for it, but they still count as
		/// received.
		/// </summary>
		public void AddProcessingItemCheckForNoOverlap(IProcessingItem item, int tileId)
		{
			this.AddProcessingItem(item, tileId, CheckIfIntersect);
		}

		public string GetTableAsInformalString()
		{
			var sb = new StringBuilder();
			LockForPyramidTileListAccess.EnterWriteLock();
			foreach (PyramidTileInfo tmp in PyramidTileList)
			{
				if (tmp != null)
				{
					sb.AppendFormat("Pyramid-Tile-Identifier: {0} -> {1}\r\n", tmp.PyramidTileId, tmp.GetInformalString());
				}
			}
			LockForPyramidTileListAccess.ExitWriteLock();
			return sb.ToString();
		}

		/// <summary>
		/// Shows the reference count next to the distinct count; a difference means some items are
		/// shared by several tiles.
		/// </summary>
		public string GetTableAsInformalString2(Func<IProcessingItem, int, bool> funcIsWaitForId)
		{
			var sb = new StringBuilder();
			var duplicateNumber = GetNumberOfProcessingItemsHeld();
			var distinctNumber = CountNumberOfDistinctProcessingItemsHeld();
			sb.AppendFormat("Number of References held: {0}  Distinct instances held: {1}\r\n", duplicateNumber, distinctNumber);
			sb.Append(GetTableAsInformalString());
			return sb.ToString();
		}

		/// <summary>
		/// The checks run from cheapest to costliest: the received count first, then coverage,
		/// which runs at most once for each newly accepted item, and finally the purge distance.
		/// </summary>
		protected override bool CheckIfTileIsCompleted(PyramidTileInfo pyramidTileInfo, IProcessingItem item)
		{
			var ret = base.CheckIfTileIsCompleted(pyramidTileInfo, item);
			if (ret) // if number neded is met and all pieces are screened we may hold the positive ok
				return ret;
			ret = pyramidTileInfo.ExternalCheckIsDone(CheckIsCompletelyCovered);
			if (ret)
				return true;
			if (NoOfPixelsForPurge > 0)
				ret = CheckForPurge(pyramidTileInfo, item);
			return ret;
		}

		/// <summary>
		/// Example: tile (0,0,100,100) and item (50,250,100,100): the tile's right edge 100 lies
		/// between 50 and 150, and deltaY = 250 - 100 = 150, so with a purge distance of 100 the
		/// tile is released.
		/// </summary>
		private bool CheckForPurge(PyramidTileInfo pyramidTileInfo, IProcessingItem item)
		{
			var pyramidRectangle = pyramidTileInfo.PyramidTileId;
			var rectangleFromProcessingItem = GetRectangleFromProcessingItem(item);

			if (pyramidRectangle.Left > rectangleFromProcessingItem.Left && pyramidRectangle.Left < rectangleFromProcessingItem.Right ||				// Start LeftX of Pyramid < CurrentRectangle > EndX && LeftX > StartX
				pyramidRectangle.Right > rectangleFromProcessingItem.Left && pyramidRectangle.Right < rectangleFromProcessingItem.Right ||			// START RightX of Pyramid < CurrentRectangle > EndX && RightX > StartX
				pyramidRectangle.Left < rectangleFromProcessingItem.Left && pyramidRectangle.Right > rectangleFromProcessingItem.Right ||				// START LeftX of Pyramid < CurrentRectangle > EndX && RightX > StartX
				(pyramidRectangle.Left >= rectangleFromProcessingItem.Left && pyramidRectangle.Right <= rectangleFromProcessingItem.Right))				// START LeftX of Pyramid  >  CurrentRectangle  >  EndX && RightX > StartX
			{
				// Positive when the item starts below the tile's bottom edge.
				var deltaY = rectangleFromProcessingItem.Top - (pyramidRectangle.Top + pyramidRectangle.Height);
				if (deltaY > NoOfPixelsForPurge)
				{
					return true;
				}
			}
			return false;
		}

		private static Rect GetRectangleFromProcessingItem(IProcessingItem item)
		{
			return new Rect(item.Bounds.StartX, item.Bounds.StartY, item.Bounds.SizeX, item.Bounds.SizeY);
		}

		private static System.Windows.Rect GetRectFromProcessingItem(IProcessingItem item)
		{
			return new System.Windows.Rect(item.Bounds.StartX, item.Bounds.StartY, item.Bounds.SizeX, item.Bounds.SizeY);
		}

		private static System.Windows.Rect RectFromRectangle(System.Drawing.Rectangle r)
		{
			return new System.Windows.Rect(r.X, r.Y, r.Width, r.Height);
		}

		/// <summary>
		/// System.Drawing.Rectangle.IntersectsWith is strict, so bounds that only touch the tile's
		/// edge are rejected.
		/// </summary>
		private static bool CheckIfIntersect(IProcessingItem item, Rect rectUpperTile)
		{
			var rect = GetRectangleFromProcessingItem(item);
			return rect.IntersectsWith(rectUpperTile);
		}

		private static bool CheckIsCompletelyCovered(Rect rectUpperLayer, List<IProcessingItem> listOfItems)
		{
			// if less elements, can't cover pyramid rect.
            var nonNullElems = listOfItems.Count(elem => elem != null);
			if (nonNullElems >= 4)
			{
				// Merges the items' bounds into disjoint pieces; a ratio of 1 means the pieces
				// together cover the whole tile rectangle. Example: four 50x50 quadrants of
				// (0,0,100,100) cover 10000 of 10000 pixels.
				var calc = new CoverageCalculatorRectangle();
				
				foreach (var item in listOfItems)
				{
					if (item != null)
						calc.AddRectangle(GetRectangleFromProcessingItem(item));
				}
				var coverRatio = calc.CalcRatioOfAreaCovered(rectUpperLayer);
				if (coverRatio >= 1.0)
					return true;
			}
			return false;
		}
	}
}
