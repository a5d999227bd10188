using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro;

namespace CyriTix
{
	/// <summary>
	/// Manage a collection of ArrangedImage objects.
	/// </summary>
	public class ArrangedDocumentCollection : BindableObject, IXPersistable
	{
		#region Private members

		private ArrangedDocument activeItem;
		private ObservableCollection<ArrangedDocument> documentCollection = new ObservableCollection<ArrangedDocument>();
		private int columnCount = 2;
		private int rowCount = 1;
		private double[] columnWidth = new double[2] { 1, 1 };
		private double[] rowHeight = new double[1] { 1 };
		#endregion

		public ArrangedDocumentCollection()
		{}

		#region Public events

		public event EventHandler ActiveArrangedDocumentChanged;
		public event EventHandler  ArrangementSizeChanged;
		public event EventHandler  SavingStarted;
		#endregion

		#region Public properties
		/// <summary>
		/// Get/set the active item.
		/// </summary>
		public ArrangedDocument ActiveArrangedDocument
		{
			get
			{ 
				return activeItem;
			}

			set
			{
				if (value == activeItem)
				{
					return;
				}

				// Guards the rule that the active item is always null or an item in the
				// collection.
				if (value != null && !documentCollection.Contains(value))
					throw new IndexOutOfRangeException("The specified item does not exist in the collection!");

				activeItem = value;
				OnPropertyChanged("ActiveArrangedDocument");
				// Setting the active item marks the layout modified, so only activating a document
				// dirties the file.
				SetModified();

				if (ActiveArrangedDocumentChanged != null)
					ActiveArrangedDocumentChanged(this,new EventArgs());
			}
		}

		/// <summary>
		/// Retrieval of the internal items (documents includes the current pixel position).
		/// </summary>
		public ObservableCollection<ArrangedDocument> Items
		{
			get
			{
				return documentCollection;
			}
		}
		/// <summary>
		/// Gets or sets the number of columns in the image arrangement.
		/// </summary>
		public int ColumnCount
		{
			get
			{
				return this.columnCount;
			}
			set
			{
				if (this.columnCount != value)
				{
					this.columnCount = value;
					this.OnPropertyChanged("ColumnCount");
					if (ArrangementSizeChanged != null)
						ArrangementSizeChanged(this,new EventArgs());
				}
			}
		}
		/// <summary>
		/// Gets or sets the number of rows in the image arrangement.
		/// </summary>
		public int RowCount
		{
			get
			{
				return this.rowCount;
			}
			set
			{
				if (this.rowCount != value)
				{
					this.rowCount = value;
					this.OnPropertyChanged("RowCount");
					if (ArrangementSizeChanged != null)
						ArrangementSizeChanged(this,new EventArgs());
				}
			}
		}
		
		public double[] ColumnWidth
		{
			get
			{
				return columnWidth;
			}
			set
			{
				columnWidth = value;
				OnPropertyChanged("ColumnWidth");
			}
		}
		public double[] RowHeight
		{
			get
			{
				return rowHeight;
			}
			set
			{
				rowHeight = value;
				OnPropertyChanged("RowHeight");
			}
		}
		#endregion

		/// <summary>
		/// Get the image at a given position.
		/// </summary>
		/// <param name="row"></param>
		/// <param name="column"></param>
		/// <returns></returns>
		public static ArrangedDocument GetItemAtPosition(
			ObservableCollection<ArrangedDocument> arrangedDocumentCollection, int row, int column)
		{
			if (arrangedDocumentCollection == null)
				throw new ArgumentNullException("arrangedDocumentCollection");

			foreach (ArrangedDocument arrangedDocument in arrangedDocumentCollection)
			{
				if (arrangedDocument.Row == row && arrangedDocument.Column == column)
				{
					return arrangedDocument;
				}
			}
			return null;
		}

		/// <summary>
		/// Adds an pre-created ArrangedImage object to the list.
		/// </summary>
		/// <param name="arrangedImage">The ArrangedImage object.</param>
		public void Add(ArrangedDocument arrangedDocument)
		{
			documentCollection.Add(arrangedDocument);
			ActiveArrangedDocument = arrangedDocument;
			SetModified();
		}

		/// <summary>
		/// Adds an pre-created positionless ArrangedImage object to the list.
		/// </summary>
		/// <param name="arrangedImage">The ArrangedImage object.</param>
		public void Add(ImageDocument document, bool allowRearrangement)
		{
			if (document == null)
				throw new ArgumentNullException("document");

			int row = 0; //goes from 0 to rowCount-1
			int column = 0; //goes from 0 to columnCount-1

			// The first document, or a degenerate grid, resets the layout to 1x2 and takes cell
			// 0,0.
			if (documentCollection.Count == 0 || (rowCount < 1 && columnCount < 1))
			{
				RowCount = 1;
				ColumnCount = 2;
				Add(document, 0, 0);
				return;
			}

			//look for rearrangement rules to update row and column for the image
			//look for free positions in current limits
			for (int i = 0; i < rowCount; i++)
			{
				for (int j = 0; j < columnCount; j++)
				{
					if (GetItemAtPosition(documentCollection, i, j) == null)
					{
						row = i;
						column = j;
						//item will be added with row-column
						Add(document, row, column);
						return;
					}
				}
			}

			//limits violated: new column or row added and item placed

			//special case; change the number of rows and columns in order to get a nice arrangement
			//3 columns not allowed...its 1z2 or 3z1
			if (columnCount < 4)
			{
				if (rowCount == 1 && columnCount == 3)
				{
					row = rowCount;
					RowCount++;
					if (allowRearrangement)
					{
						ColumnCount = 2;
						RowCount = 2;
						row = 1;
						column = 1;
					}
				}
				else
				{
					column = columnCount;
					ColumnCount++;
				}
			}
			else
			{
				row = rowCount;
				RowCount++;
			}

			Add(document, row, column);

			if (allowRearrangement)
				Rearrange(columnCount, rowCount);
		}

		/// <summary>
		/// Adds an pre-created positionless ArrangedImage object to the list.
		/// </summary>
		/// <param name="arrangedImage">The ArrangedImage object.</param>
		public void Add(ImageDocument document)
		{
			Add(document, true);
		}

		public void Add(ImageDocument document, int row, int column)
		{
			Add(document, row, column, false);
		}
		/// <summary>
		/// Adds an existing ImageDocument object to the list at the specified
		/// position.
		/// </summary>
		/// <param name="document"></param>
		/// <param name="row"></param>
		/// <param name="column"></param>
		/// <param name="updateArrangementSize"></param>
		/// <returns></returns>
		public void Add(
			ImageDocument document, int row, int column, bool updateArrangementSize)
		{
			if (row < 0)
				throw new IndexOutOfRangeException("Row index must be positive!");

			if (column < 0)
				throw new IndexOutOfRangeException("Column index must be positive!");

			if (updateArrangementSize)
			{
				// Only grows the grid; it never shrinks it.
				if (row >= rowCount)
					RowCount = row + 1;

				if (column >= columnCount)
					ColumnCount = column + 1;
			}

			Remove(row, column);

			ArrangedDocument arrangedDocument = new ArrangedDocument(document, row, column, true);
			Add(arrangedDocument);
		}

		/// <summary>
		/// Remove the item corresponding to the indicated control.
		/// </summary>
		/// <param name="c"></param>
		public bool Remove(ArrangedDocument arrangedDocument)
		{
			int index = documentCollection.IndexOf(arrangedDocument);
			bool removed = documentCollection.Remove(arrangedDocument);

			// Removing the active item activates the item before it, wrapping to the last, or
			// nothing when the list is empty.
			if (removed && activeItem == arrangedDocument)
			{
				if (documentCollection.Count < 1)
					ActiveArrangedDocument = null;
				else
					ActiveArrangedDocument = documentCollection[index > 0 ? index - 1 : documentCollection.Count - 1];
			}
			SetModified();
			return removed;
		}
		/// <summary>
		/// Remove the item in the specified position if one exists.
		/// </summary>
		/// <param name="row"></param>
		/// <param name="column"></param>
		public bool Remove(int row, int column)
		{
			foreach (ArrangedDocument item in documentCollection)
			{
				if (item.Row == row && item.Column == column)
				{
					return Remove(item);
				}
			}
			return false;
		}
		/// <summary>
		/// Remove all arranged images from the list.
		/// </summary>
		public void Clear()
		{
			documentCollection.Clear();
			ActiveArrangedDocument = null;
			SetModified();
		}

		/// <summary>
		/// Order item positions in the collection to the given column and row
		/// arrangement.
		/// </summary>
		/// <param name="columnCount"></param>
		/// <param name="rowCount"></param>
		/// <returns></returns>
		public bool Rearrange(int columnCount, int rowCount)
		{
			bool canbeArrangedSuccessfully = true;
			if ((documentCollection.Count) > rowCount * columnCount)
				canbeArrangedSuccessfully = false;

			//actual number of rows and columns in collection
			int rowCountCollection = 0;
			int columnCountCollection = 0;
			foreach (ArrangedDocument arrangedDocument in documentCollection)
			{
				if (arrangedDocument.Row + 1 > rowCountCollection)
					rowCountCollection = arrangedDocument.Row + 1;

				if (arrangedDocument.Column + 1 > columnCountCollection)
					columnCountCollection = arrangedDocument.Column + 1;
			}
			ObservableCollection<ArrangedDocument> temp = new ObservableCollection<ArrangedDocument>();
			ArrangedDocument newActiveItem = null;

			//sequence rows and columns
			int currentRow = 0;
			int currentColumn = 0;
			for (int i = 0; i < rowCountCollection; i++)
			{
				for (int j = 0; j < columnCountCollection; j++)
				{
					ArrangedDocument cell =
						GetItemAtPosition(documentCollection, i, j);
					if (cell != null)
					{
						// Copies drop view settings and active state; the old items are discarded.
						ArrangedDocument arrangementItem = cell.CreateShallowCopy();
						if (arrangementItem != null)
						{
							arrangementItem.Row = currentRow;
							arrangementItem.Column = currentColumn;
							temp.Add(arrangementItem);
							if (cell == activeItem)
								newActiveItem = arrangementItem;
							if (currentColumn == columnCount - 1)
							{
								currentColumn = 0;
								// The break only leaves the inner loop; the last cell is then
								// overwritten by later items.
								if (currentRow >= rowCount - 1)
									break;
								currentRow++;
							}
							else
								currentColumn++;
						}
					}
				}
			}

			//remove old rearrangement
			documentCollection.Clear();

			//set rearrangement
			this.documentCollection = temp;
			OnPropertyChanged("Items");
			ActiveArrangedDocument = newActiveItem;
			this.RowCount = rowCount;
			this.ColumnCount = columnCount;

			return canbeArrangedSuccessfully;
		}

		/// <summary>
		/// Close the given document
		/// </summary>
		/// <param name="arrangedDocument"></param>
		public void CloseItem(ArrangedDocument arrangedDocument)
		{
			if (arrangedDocument == null)
				throw new ArgumentNullException("arrangedDocument");

			Remove(arrangedDocument);
		}

		/// <summary>
		/// Close all documents
		/// </summary>
		public void CloseAll()
		{
			// Walks backwards so removing by index does not skip items.
			for (int index = documentCollection.Count - 1; index >= 0; index--)
			{

				ArrangedDocument arrangedDocument = documentCollection[index];
				if (arrangedDocument != null)
				{
					Remove(arrangedDocument);

				}
			}

			ActiveArrangedDocument = null;
			documentCollection.Clear();

		}


		/// <summary>
		/// Navigate to the next document view.  Wraps around if past last.
		/// </summary>
		public void MoveCurrentToNext()
		{
			int index = 0;
			if (activeItem != null)
				index = documentCollection.IndexOf(activeItem);

			// An active item not found gives index -1, which becomes 0 here.
			if (++index >= documentCollection.Count)
				index = 0;

			if (documentCollection.Count > 0)
			{
				ActiveArrangedDocument = documentCollection[index];
			}
		}

		public void MoveCurrentToPrevious()
		{
			int index = 0;
			if (activeItem != null)
				index = documentCollection.IndexOf(activeItem);

			// No items left
			if (documentCollection.Count < 1)
			{
				ActiveArrangedDocument = null;
				return;
			}
			if (--index < 0)
				index = documentCollection.Count - 1;

			if (documentCollection.Count > 0)
			{
				ActiveArrangedDocument = documentCollection[index];
			}
		}

		#region IXPersistable Members

		/// <summary>
		/// Method to save content to a XML-File.
		/// </summary>
		/// <param name="st">Access to nodes and attributes of xml-file.</param>
		void IXPersistable.SaveToXml(IXStorage st)
		{
			// Tell anybody who is interested to set data in the MultiImageDocument, before it could be saved.
			if (SavingStarted != null)
				SavingStarted(this,new EventArgs());

			st.SetAttributeValue("RowCount", RowCount);
			st.SetAttributeValue("ColumnCount", ColumnCount);
			if (ActiveArrangedDocument != null)
			{
				st.SetAttributeValue("ActiveDocumentRow", ActiveArrangedDocument.Row);
				st.SetAttributeValue("ActiveDocumentColumn", ActiveArrangedDocument.Column);
			}

			string rowHeightList = GetInvariantStringFromDoubleArray(this.rowHeight);
			st.SetElementValue("RowHeightList", rowHeightList);
			string columnWidthList = GetInvariantStringFromDoubleArray(this.columnWidth);
			st.SetElementValue("ColumnWidthList", columnWidthList);

			// Old document entries are removed first so items deleted since the last save do not
			// remain in the file.
			IXStorage storage = st.OpenElement("Documents");
			storage.RemoveNodes();

			foreach (ArrangedDocument arrangedDocument in this.Items)
			{
				storage.SaveAddElementData("ArrangedDocument", arrangedDocument);
			}
		}

		/// <summary>
		/// Method to load content from a XML-File.
		/// </summary>
		/// <param name="st">Access to nodes and attributes of xml-file.</param>
		void IXPersistable.LoadFromXml(IXStorage st)
		{
			// Missing attributes keep the current grid size.
			RowCount = st.GetAttributeValue("RowCount", rowCount);
			ColumnCount = st.GetAttributeValue("ColumnCount", columnCount);

			int activeDocumentRow = st.GetAttributeValue("ActiveDocumentRow", 0);
			int activeDocumentColumn = st.GetAttributeValue("ActiveDocumentColumn", 0);

			string rowHeightList = st.GetElementValue("RowHeightList", string.Empty);
			if (!String.IsNullOrEmpty(rowHeightList))
			{
				rowHeight = GetDoubleArrayFromInvariantString(rowHeightList);
			}

			string columnWidthList = st.GetElementValue("ColumnWidthList", string.Empty);
			if (!String.IsNullOrEmpty(columnWidthList))
			{
				columnWidth = GetDoubleArrayFromInvariantString(columnWidthList);
			}
			IXStorage storage = st.OpenElement("Documents");

			IXStorage[] subStorates = storage.GetElements("ArrangedDocument");

			foreach (IXStorage subStorage in subStorates)
			{
				// Empty ArrangedDocument elements are skipped. Each Add makes the loaded item
				// active, so the last one wins unless the saved active cell is found.
				if (subStorage.HasElements || subStorage.HasAttributes)
				{
					ArrangedDocument arrangedDocument = new ArrangedDocument();

					subStorage.LoadElementData(arrangedDocument);
					Add(arrangedDocument);
				}
			}

			ArrangedDocument activeDocument = GetItemAtPosition(Items, activeDocumentRow, activeDocumentColumn);
			if (activeDocument != null)
				ActiveArrangedDocument = activeDocument;
		}
		#endregion

		/// <summary>
		/// Sizes are joined by single spaces in invariant culture. Example: {1, 0.5} gives "1 0.5".
		/// </summary>
		private static string GetInvariantStringFromDoubleArray(double[] sizeArray)
		{
			string sizeString = string.Empty;
			for (int i = 0; i < sizeArray.Length; i++)
			{
				string invariantString = PropertyConverter.GetInvariantStringFromDouble(sizeArray[i]);
				sizeString += invariantString;
				if (i != sizeArray.Length - 1)
					sizeString += " ";
			}
			return sizeString;
		}

		private static double[] GetDoubleArrayFromInvariantString(string sizeString)
		{
			double[] sizeArray = null;
			string[] s = sizeString.Split(' ');
			if (s != null)
			{
				int count = s.Length;
				sizeArray = new double[count];
				for (int i = 0; i < count; i++)
				{
					// Unparsable entries become 1, the same relative size as the default.
					sizeArray[i] = PropertyConverter.GetDoubleFromInvariantString(s[i], 1);
				}
			}
			return sizeArray;
		}
	}
}
