/*
 * Bindable item holding a column index, a row index and a column-name string; only Row raises a
 * change notification, so bound views see Row updates but not ColumnsNames updates.
 */
namespace Zenlelio.Micro.Data
{
	public class DataTableItem : BindableBase
	{
		public DataTableItem(int column, int row, string columnsNames)
		{
			this.column = column;
			this.row = row;
			this.columnsNames = columnsNames;
		}

		/// <summary>
		/// Row-only form; Column is fixed at -1 and has no setter to change it later.
		/// </summary>
		public DataTableItem(int row, string columnsNames)
			: this(-1, row, columnsNames)
		{ }

		#region Public properties

		public int Column
		{
			get { return this.column; }
		}

		public int Row
		{
			get
			{
				return this.row;
			}

			set
			{
				this.row = value;

				OnPropertyChanged("Row");
			}
		}

		public string ColumnsNames
		{
			get { return this.columnsNames; }
			set { this.columnsNames = value; }
		}

		#endregion Public properties

		#region Private or protected fields

		private string columnsNames;
		private int column = -1;
		private int row = -1;

		#endregion Private or protected fields
	}
}
