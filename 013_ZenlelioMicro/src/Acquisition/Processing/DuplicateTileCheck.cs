/*
 * Records which grid cells were already seen, under a lock. Check returns true only on the first
 * call for a column and row, and false on every repeat.
 */
using Zenlelio.Micro;



namespace Zenlelio.Micro.Acquisition.Processing
{
	internal class DuplicateTileCheck
	{
		private CheckerBoardBitArray bitArray;

		public DuplicateTileCheck (int columnCount, int rowCount)
		{
			this.bitArray = new CheckerBoardBitArray (columnCount, rowCount);
		}

		public bool Check (int column, int row)
		{
			lock (this.bitArray)
			{
				if (this.bitArray.IsSet (row, column))
				{
					return false;
				}
				bitArray.Set (row, column, true);
				return true;
			}
		}
	}
}
