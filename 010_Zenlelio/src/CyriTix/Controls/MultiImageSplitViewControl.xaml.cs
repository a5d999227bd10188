/*
 * Shows the documents of a split-view model as a grid of image cells and keeps the grid in step
 * with that model. Cell (r, c) sits at grid row 2r and column 2c, and the odd rows and columns
 * hold the splitters, so every placement and hit test doubles or halves its indices. Change
 * notifications from the viewer, its document collection and each document arrive through the two
 * handler interfaces. They lead to a full rebuild (RearrangeAndRefill), an update of one cell, or
 * the copying of the cursor position to the other images. Mouse presses and drops are mapped to
 * cells to set the active document or to place new ones.
 */
using System;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using System.Collections.Generic;

using Zenlelio.Micro;
using CyriTix.ViewModels;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.GUI.Controls;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Reflection;
using CyriTix.View;
using Zenlelio.Micro.Document;
using RecentFile = Zenlelio.Micro.App.RecentFile;
using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;
using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;


namespace CyriTix.Controls
{
	/// <summary>
	/// Interaction logic for MultiImageSplitViewControl.xaml
	/// </summary>
	[ViewControlAttribute("MultiImageSplitViewModel", typeof(MultiImageSplitViewModel))]
	public partial class MultiImageSplitViewControl : ViewControl, IPropertyChangedHandler, ICollectionChangedHandler
	{
		/// <summary>
		/// The document collection currently mirrored by the grid, with its collection and item
		/// listeners attached; it is replaced as a whole by UpdateArrangedDocumentsCollection.
		/// </summary>
		private ObservableCollection<ArrangedDocument> arrangedDocuments;
		/// <summary>
		/// Both listener fields are created on first use and then shared by every source that is
		/// observed.
		/// </summary>
		private WeakPropertyChangedEventListener propertyChangedListener;
		private WeakCollectionChangedEventListener collectionChangedListener;
		/// <summary>
		/// Guards against re-entry while one document's pixel-position state is copied to the
		/// others, so changes made during the copy are not handled again.
		/// </summary>
		private bool isPixelPositionLocked = false;


		#region constructors
		/// <summary>
		/// Chains with no viewer; the grid is only built once a viewer is assigned and
		/// OnViewerChanged runs.
		/// </summary>
		public MultiImageSplitViewControl() : this(null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the MultiImageSplitViewControl type.
		/// </summary>
		public MultiImageSplitViewControl(MultiImageSplitViewModel viewer) : base(viewer)
		{
			InitializeComponent();
		}
		#endregion constructors

		#region properties
		/// <summary>
		/// Null when no viewer is set or the viewer is of another type, which is why most callers
		/// check it first.
		/// </summary>
		private MultiImageSplitViewModel InternalViewer
		{
			get
			{
				return (Viewer as MultiImageSplitViewModel);
			}
		}
		#endregion properties

		#region public methods
		/// <summary>
		/// Documents from a collection that has since been replaced are filtered out by the
		/// Contains check, so only documents still shown can change the grid.
		/// </summary>
		void IPropertyChangedHandler.OnObservedObjectPropertyChanged(Object sender, PropertyChangedEventArgs e)
		{
			if (sender == null)
				return;
			if (sender == InternalViewer)
				OnSplitViewPropertyChanged(e.PropertyName);
			if (sender is ArrangedDocument)
			{
				ArrangedDocument tmp = (ArrangedDocument)sender;
				if (arrangedDocuments.Contains(tmp))
					OnArrangedDocumentPropertyChanged(tmp, e.PropertyName);
			}
		}

		void ICollectionChangedHandler.OnObservedObjectCollectionChanged(Object sender, NotifyCollectionChangedEventArgs e)
		{
			if (sender == null)
				return;
			if (sender == arrangedDocuments)
				OnArrangedDocumentsCollectionChanged(e);
		}
		#endregion public methods

		#region protected methods
		/// <summary>
		/// Detaches from the old viewer before the new one is shown, then rebuilds the grid from
		/// the new viewer's collection and arrangement size.
		/// </summary>
		protected override void OnViewerChanged(ViewerBase oldViewer, ViewerBase newViewer)
		{
			base.OnViewerChanged(oldViewer, newViewer);
			StopPropertyListening(oldViewer);
			if (null != newViewer)
			{
				if (IsVisible)
					Activate();
				else
					Deactivate();
				Update();
			}
		}

		/// <summary>
		/// Subscribes to the viewer and to the current collection only while the view is active;
		/// InternalDeactivateView undoes exactly these two subscriptions.
		/// </summary>
		protected override void InternalActivateView()
		{
			StartPropertyListening(InternalViewer);
			StartCollectionListening(arrangedDocuments);
		}

		protected override void InternalDeactivateView()
		{
			StopPropertyListening(InternalViewer);
			StopCollectionListening(arrangedDocuments);
		}
		#endregion protected methods

		#region private methods
		/// <summary>
		/// Placeholder text shown in every empty cell.
		/// </summary>
		private readonly string dragFromLabelText = Localizer.Instance.GetString("MultiImageSplitViewControl_DragFrom_PartA", "Drag item from")
			+ " " + Localizer.Instance.GetString("ToolAreaGroup_Extras_OpenImages", "Images and Documents") + " "
			+ Localizer.Instance.GetString("MultiImageSplitViewControl_DragFrom_PartB", "gallery");
		/// <summary>
		/// Prefix of the text shown in a cell whose document could not be loaded; the file name is
		/// appended to it.
		/// </summary>
		private readonly string fileNotAvailableText = Localizer.Instance.GetString("MultiImageSplitViewControl_FileNotAvailable", "The specified file could not be loaded.\nPlease check the file path:\n");
		/// <summary>
		/// Cache of cell controls that is kept across grid rebuilds, so a document keeps the same
		/// control while it stays in the collection.
		/// </summary>
		private Collection<ArrangedDocumentControl> arrangedDocumentControls = new Collection<ArrangedDocumentControl>();

		/// <summary>
		/// Returns relative star weights for newLength tracks. Null gives all ones. A longer array
		/// is cut off, e.g. [2,1,3] with length 2 gives [2,1]. A shorter array is scaled to a mean
		/// of 1 and padded with ones, e.g. [2,1] with length 3: sum 3, scale 2/3, result
		/// [1.33,0.67,1]. Equal lengths return the same array instance.
		/// </summary>
		private static double[] GetRowColumnSizeArray(double[] array, int newLength)
		{
			double[] newArray = array;
			if (array == null)
			{
				newArray = new double[newLength];
				for (int index = 0; index < newLength; index++)
					newArray[index] = 1;
			}
			else if (array.Length != newLength)
			{
				newArray = new double[newLength];
				if (array.Length > newLength)
				{
					for (int index = 0; index < newLength; index++)
						newArray[index] = array[index];
				}
				else
				{
					int oldLength = array.Length;
					double oldSum = 0;
					int index = 0;
					for (index = 0; index < oldLength; index++)
						oldSum += array[index];
					// Scaling makes the old weights average 1 so the new tracks, each weighted 1,
					// get an average share; this matters because the splitters store pixel sizes.
					double fScale = oldLength / oldSum;
					for (index = 0; index < array.Length; index++)
						newArray[index] = fScale * array[index];
					for (int index2 = oldLength; index2 < newLength; index2++)
						newArray[index2] = 1;
				}

			}
			return newArray;
		}

		/// <summary>
		/// Order matters: the collection must be swapped in before the rebuild, because RefillGrid
		/// reads arrangedDocuments.
		/// </summary>
		private void Update()
		{
			if (InternalViewer != null && InternalViewer.ArrangedDocuments != null)
			{
				UpdateArrangedDocumentsCollection(InternalViewer.ArrangedDocuments.Items);
				RearrangeAndRefill(InternalViewer.RowCount, InternalViewer.ColumnCount);
			}
		}

		/// <summary>
		/// Unsubscribes the old collection and all its items before the swap, so that only the new
		/// set raises the handlers.
		/// </summary>
		private void UpdateArrangedDocumentsCollection(ObservableCollection<ArrangedDocument> newCollection)
		{
			if (arrangedDocuments != null)
			{
				StopCollectionListening(arrangedDocuments);
				foreach (ArrangedDocument arrangedDocument in arrangedDocuments)
					StopPropertyListening(arrangedDocument);
			}
			arrangedDocuments = newCollection;
			if (arrangedDocuments != null)
			{
				StartCollectionListening(arrangedDocuments);
				foreach (ArrangedDocument arrangedDocument in arrangedDocuments)
					StartPropertyListening(arrangedDocument);
			}
		}

		/// <summary>
		/// Only Add and Remove change the grid; other actions leave it as it is until the next full
		/// rebuild.
		/// </summary>
		private void OnArrangedDocumentsCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == NotifyCollectionChangedAction.Add)
			{
				foreach (ArrangedDocument item in e.NewItems)
				{
					StartPropertyListening(item);
					AddArrangedDocumentControl(item);
				}
			}
			else if (e.Action == NotifyCollectionChangedAction.Remove)
			{
				if (e.OldItems != null && e.OldItems.Count > 0)
				{
					foreach (ArrangedDocument item in e.OldItems)
					{
						StopPropertyListening(item);
						RemoveControlFromGrid(item.Row, item.Column, typeof(ArrangedDocumentControl));
						// The freed cell gets its placeholder back, and the cached control is
						// dropped so a later re-add creates a new one.
						AddTextBlock(item.Row, item.Column, this.dragFromLabelText);
						foreach (ArrangedDocumentControl control in arrangedDocumentControls)
						{
							if (control.ArrangedDocument == item)
							{
								arrangedDocumentControls.Remove(control);
								// Leaving the loop at once avoids going on enumerating a
								// collection that was just modified.
								break;
							}
						}
					}
				}
			}
		}

		private void OnSplitViewPropertyChanged(string propertyName)
		{
			if (propertyName.Equals("ArrangedDocuments"))
				Update();
			else if (propertyName.Equals("ActiveDocument"))
				HighlightActiveDocument();
			else if (propertyName.Equals("ArrangementSize"))
			{
				// After a resize the active document may lie outside the new bounds; it is then
				// moved to the first document that still fits, and stays as it is if none fits.
				RearrangeAndRefill(InternalViewer.RowCount, InternalViewer.ColumnCount);
				ArrangedDocument arrangedDocument = InternalViewer.ArrangedDocuments.ActiveArrangedDocument;
				if (arrangedDocument != null)
				{
					if (arrangedDocument.Row >= InternalViewer.RowCount || arrangedDocument.Column >= InternalViewer.ColumnCount)
					{
						foreach (ArrangedDocument item in InternalViewer.ArrangedDocuments.Items)
						{
							if (item.Row < InternalViewer.RowCount && item.Column < InternalViewer.ColumnCount)
							{
								InternalViewer.ArrangedDocuments.ActiveArrangedDocument = item;
								break;
							}
						}
					}
				}
			}
		}

		private void OnArrangedDocumentPropertyChanged(ArrangedDocument arrangedDocument, string propertyName)
		{
			if (propertyName.Equals("IsPixelPositionDataDisplayed", StringComparison.Ordinal))
				UpdateIsPixelPositionDataDisplayed(arrangedDocument);
			else if (propertyName.Equals("PixelPositionInfo", StringComparison.Ordinal))
				ShowPositionData(arrangedDocument);
		}

		/// <summary>
		/// Copies the display flag from the document that changed to all the others; the lock stops
		/// the setters from triggering this again.
		/// </summary>
		private void UpdateIsPixelPositionDataDisplayed(ArrangedDocument arrangedDocument)
		{
			if (!isPixelPositionLocked)
			{
				isPixelPositionLocked = true;
				try
				{
					foreach (ArrangedDocument ad in arrangedDocuments)
					{
						if (ad != arrangedDocument)
							ad.IsPixelPositionDataDisplayed = arrangedDocument.IsPixelPositionDataDisplayed;
					}
				}
				finally
				{
					isPixelPositionLocked = false;
				}
			}
		}

		/// <summary>
		/// Turns the cursor position in one image into a view-pixel offset and reads the same
		/// offset in every other image. Origin is added to the axes, and a negative Direction
		/// mirrors them against the document size. Then (world - viewport) * zoom gives view
		/// pixels, and other viewport + pixels / other zoom gives the other world position.
		/// Example: worldX 100, viewport X 40, zoom 2 gives 120 px; another view with viewport X 10
		/// and zoom 4 maps this to 10 + 30 = 40.
		/// </summary>
		private void ShowPositionData(ArrangedDocument arrangedDocument)
		{
			if (!isPixelPositionLocked)
			{
				isPixelPositionLocked = true;
				try
				{
					if (arrangedDocument == null || arrangedDocument.Document == null)
						return;
					double worldX = arrangedDocument.PixelPositionInfo.X;
					double worldY = arrangedDocument.PixelPositionInfo.Y;
					Scaling scaling = arrangedDocument.PixelPositionInfo.Scaling;
					if (scaling != null)
					{
						UnitItem unitItem = scaling["X"];
						if (unitItem != null)
						{
							worldX += unitItem.Origin;
							if (unitItem.Direction < 0)
								worldX = arrangedDocument.Document.Bounds.SizeX - worldX;
						}
						unitItem = scaling["Y"];
						if (unitItem != null)
						{
							worldY += unitItem.Origin;
							if (unitItem.Direction < 0)
								worldY = arrangedDocument.Document.Bounds.SizeY - worldY;
						}
					}
					Image2dViewModel image2dViewer = arrangedDocument.Viewer as Image2dViewModel;
					if (image2dViewer != null)
					{
						double screenX = worldX - image2dViewer.Viewport.X;
						double screenY = worldY - image2dViewer.Viewport.Y;
						double pixelPosX = screenX * image2dViewer.Zoom;
						double pixelPosY = screenY * image2dViewer.Zoom;

						foreach (ArrangedDocument ad in arrangedDocuments)
						{
							if (ad != arrangedDocument)
							{
								Image2dViewModel otherViewer = ad.Viewer as Image2dViewModel;
								if (otherViewer != null)
								{
									double otherZoom = otherViewer.Zoom;
									Rect otherViewport = otherViewer.Viewport;
									double otherWorldX = otherViewport.X + pixelPosX / otherZoom;
									double otherWorldY = otherViewport.Y + pixelPosY / otherZoom;
									PixelPositionInfo ppi = new PixelPositionInfo();
									ppi.Scaling = otherViewer.Scaling;
									ppi.SetX(otherWorldX);
									ppi.SetY(otherWorldY);
									// The pixel is read at the truncated integer position of the
									// mapped world coordinates.
									ppi.Pixel = otherViewer.ReadPixel((int)otherWorldX, (int)otherWorldY);
									ad.PixelPositionInfo = ppi;
								}
							}
						}
					}
				}
				finally
				{
					isPixelPositionLocked = false;
				}
			}
		}

		/// <summary>
		/// The preview (tunnelling) events make a press or wheel turn activate its cell before the
		/// child image control handles the event.
		/// </summary>
		private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (splitGrid != null)
			{
				Point position = e.GetPosition(splitGrid);
				SetActiveItem(position);
			}
		}

		private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			if (splitGrid != null)
			{
				Point position = e.GetPosition(splitGrid);
				SetActiveItem(position);
			}
		}

		/// <summary>
		/// Clicks on a splitter, on a boundary or on a cell without a document leave the active
		/// document unchanged.
		/// </summary>
		private void SetActiveItem(Point position)
		{
			if (InternalViewer == null)
				return;
			Pair<int, int> rowAndColumnPosition = GetRowAndColumnPosition(position);
			if (rowAndColumnPosition != null)
			{
				int row = rowAndColumnPosition.First;
				int column = rowAndColumnPosition.Second;
				ArrangedDocument item = ArrangedDocumentCollection.GetItemAtPosition(arrangedDocuments, row, column);
				if (item != null)
					InternalViewer.ArrangedDocuments.ActiveArrangedDocument = item;
			}
		}

		/// <summary>
		/// Drops are only accepted when the source allows Move. From an internal document drag only
		/// the first item is used, and only if it holds an image document. It is placed in the cell
		/// under the cursor.
		/// </summary>
		private void OnDrop(object sender, DragEventArgs e)
		{
			if ((e.AllowedEffects & DragDropEffects.Move) != DragDropEffects.Move)
				return;

			if (e.Data.GetDataPresent(DocumentControl.DataFormat.Name))
			{
				object data = e.Data.GetData(DocumentControl.DataFormat.Name);
				if (data == null)
					return;
				DragInfo dataInfo = data as DragInfo;
				if (dataInfo == null || dataInfo.DropItem == null)
					return;
				Collection<object> dropItemList = dataInfo.DropItem as Collection<object>;
				if (dropItemList == null || dropItemList.Count < 1)
					return;
				DocumentContainer firstDocContainer = dropItemList[0] as DocumentContainer;
				if (firstDocContainer == null)
					return;
				ImageDocument firstImageDocument = firstDocContainer.Document as ImageDocument;
				if (firstImageDocument == null)
					return;
				if (InternalViewer != null)
				{
					Point position = e.GetPosition(splitGrid);
					Pair<int, int> rowAndColumnPosition = GetRowAndColumnPosition(position);
					if (rowAndColumnPosition != null)
					{
						int row = rowAndColumnPosition.First;
						int column = rowAndColumnPosition.Second;
						InternalViewer.AddDocument(firstImageDocument, row, column, true);
					}
				}
				e.Effects = DragDropEffects.Move;
				e.Handled = true;
			}
			else if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				object data = e.Data.GetData(DataFormats.FileDrop);
				string[] fileNames = data as string[];
				if (fileNames != null)
				{
					Point position = e.GetPosition(splitGrid);
					Pair<int, int> rowAndColumnPosition = GetRowAndColumnPosition(position);
					if (rowAndColumnPosition != null)
					{
						int row = rowAndColumnPosition.First;
						int column = rowAndColumnPosition.Second;
						// From a file drop, the first image is placed in the target cell and the
						// rest are added without a position, leaving their placement to the
						// viewer; files that do not open as images are skipped.
						bool isFirst = true;
						foreach (string fileName in fileNames)
						{
							if (ApplicationContext.Current != null)
							{
								DocumentContainer newContainer = DocumentContainerArea.Instance.Open(fileName, -1, true);
								ConfigurationManager.Instance.RecentFiles.Add(new RecentFile(fileName));
								if (newContainer != null)
								{
									ImageDocument imageDocument = newContainer.Document as ImageDocument;
									if (imageDocument != null && InternalViewer != null)
									{
										if (isFirst)
										{
											InternalViewer.AddDocument(imageDocument, row, column, true);
											isFirst = false;
										}
										else
											InternalViewer.AddDocument(imageDocument);
									}
								}
							}
						}
						e.Effects = DragDropEffects.Move;
						e.Handled = true;
					}
				}
			}
			else
			{
				e.Effects = DragDropEffects.None;
			}
		}

		/// <summary>
		/// Hit-tests against each track's offset and actual size, with strict bounds. A hit on an
		/// odd (splitter) index is not counted, and an even index maps to index / 2. Example: with
		/// three columns there are five definitions, so index 4 gives column 2. Returns null unless
		/// both a row and a column were found.
		/// </summary>
		private Pair<int, int> GetRowAndColumnPosition(Point position)
		{
			if (splitGrid == null)
				return null;
			int row = -1;
			foreach (RowDefinition rowDefinition in splitGrid.RowDefinitions)
			{
				double top = rowDefinition.Offset;
				double bottom = top + rowDefinition.ActualHeight;
				if (position.Y > top && position.Y < bottom)
				{
					int index = splitGrid.RowDefinitions.IndexOf(rowDefinition);
					if (index % 2 == 0)
					{
						row = (int)(0.5 * index);
						break;
					}
				}
			}
			int column = -1;
			foreach (ColumnDefinition columnDefinition in splitGrid.ColumnDefinitions)
			{
				double left = columnDefinition.Offset;
				double right = left + columnDefinition.ActualWidth;
				if (position.X > left && position.X < right)
				{
					int index = splitGrid.ColumnDefinitions.IndexOf(columnDefinition);
					if (index % 2 == 0)
					{
						column = (int)(0.5 * index);
						break;
					}
				}
			}
			if (column >= 0 && row >= 0)
				return new Pair<int, int>(row, column);
			else
				return null;
		}

		/// <summary>
		/// Matches the exact runtime type, not subclasses, and removes at most one element;
		/// breaking out right after the removal keeps the enumeration valid.
		/// </summary>
		private void RemoveControlFromGrid(int row, int column, Type type)
		{
			foreach (UIElement element in splitGrid.Children)
			{
				if (Grid.GetColumn(element) == 2 * column && Grid.GetRow(element) == 2 * row && element.GetType().Equals(type))
				{
					splitGrid.Children.Remove(element);
					break;
				}
			}
		}

		/// <summary>
		/// Copies the elements to keep and then refills the collection, since removing while
		/// enumerating Children is not allowed.
		/// </summary>
		private void RemoveControlsFromGrid(Type type)
		{
			Collection<UIElement> toBeAdded = new Collection<UIElement>();
			foreach (UIElement element in splitGrid.Children)
			{
				if (!element.GetType().Equals(type))
					toBeAdded.Add(element);
			}
			splitGrid.Children.Clear();
			foreach (UIElement element in toBeAdded)
				splitGrid.Children.Add(element);
		}

		/// <summary>
		/// Clearing the children detaches splitters, placeholders, borders and cached controls
		/// alike; RearrangeGrid must run before RefillGrid so the tracks and placeholders exist
		/// that the cells then replace.
		/// </summary>
		private void RearrangeAndRefill(int rowNumber, int columnNumber)
		{
			if (splitGrid == null)
				return;
			splitGrid.Children.Clear();
			RearrangeGrid(rowNumber, columnNumber);
			RefillGrid();
		}

		private void RearrangeGrid(int rowNumber, int columnNumber)
		{
			if (InternalViewer == null || InternalViewer.ArrangedDocuments == null)
				return;

			splitGrid.RowDefinitions.Clear();
			splitGrid.ColumnDefinitions.Clear();

			// The adjusted weight arrays are written back to the model, so their lengths always
			// match the current row and column counts.
			double[] rows = GetRowColumnSizeArray(InternalViewer.ArrangedDocuments.RowHeight, rowNumber);
			double[] columns = GetRowColumnSizeArray(InternalViewer.ArrangedDocuments.ColumnWidth, columnNumber);

			InternalViewer.ArrangedDocuments.RowHeight = rows;
			InternalViewer.ArrangedDocuments.ColumnWidth = columns;

			for (int index = 0; index < rowNumber; index++)
			{
				RowDefinition rowDefinition = new RowDefinition();
				rowDefinition.Height = new GridLength(rows[index], GridUnitType.Star);
				splitGrid.RowDefinitions.Add(rowDefinition);

				if (index < rowNumber - 1)
				{
					rowDefinition = new RowDefinition();
					rowDefinition.Height = new GridLength(0, GridUnitType.Auto);
					splitGrid.RowDefinitions.Add(rowDefinition);

					GridSplitter splitter = new GridSplitter();
					splitter.Background = Brushes.Transparent;
					splitter.Height = 3;
					splitter.HorizontalAlignment = HorizontalAlignment.Stretch;
					splitter.VerticalAlignment = VerticalAlignment.Center;
					splitter.DragCompleted += RowSplitter_DragCompleted;
					// Each splitter sits alone in an Auto track between two star tracks, so its
					// fixed size of 3 gives the gap its size; the large span covers all columns
					// whatever their count.
					Grid.SetRow(splitter, index * 2 + 1);
					Grid.SetColumnSpan(splitter, 100);
					splitGrid.Children.Add(splitter);
				}
			}

			for (int index = 0; index < columnNumber; index++)
			{
				ColumnDefinition columnDefinition = new ColumnDefinition();
				columnDefinition.Width = new GridLength(columns[index], GridUnitType.Star);
				splitGrid.ColumnDefinitions.Add(columnDefinition);

				if (index < columnNumber - 1)
				{
					columnDefinition = new ColumnDefinition();
					columnDefinition.Width = new GridLength(0, GridUnitType.Auto);
					splitGrid.ColumnDefinitions.Add(columnDefinition);

					GridSplitter splitter = new GridSplitter();
					splitter.Background = Brushes.Transparent;
					splitter.Width = 3;
					splitter.HorizontalAlignment = HorizontalAlignment.Center;
					splitter.VerticalAlignment = VerticalAlignment.Stretch;
					splitter.DragCompleted += ColumnSplitter_DragCompleted;
					Grid.SetColumn(splitter, index * 2 + 1);
					Grid.SetRowSpan(splitter, 100);
					splitGrid.Children.Add(splitter);
				}
			}

			for (int index = 0; index < rowNumber; index++)
			{
				for (int index2 = 0; index2 < columnNumber; index2++)
				{
					AddTextBlock(index, index2, this.dragFromLabelText);
				}
			}
		}

		private void AddTextBlock(int row, int column, string text)
		{
			TextBlock textBlock = new TextBlock();
			textBlock.Text = text;
			textBlock.HorizontalAlignment = HorizontalAlignment.Center;
			textBlock.VerticalAlignment = VerticalAlignment.Center;
			Grid.SetRow(textBlock, 2 * row);
			Grid.SetColumn(textBlock, 2 * column);
			splitGrid.Children.Add(textBlock);
		}

		/// <summary>
		/// Stores the rendered pixel heights of the cell rows (even indices) as the new weights;
		/// star sizing only uses their ratios. With n rows there are 2n - 1 definitions, so (count
		/// + 1) / 2 gives n.
		/// </summary>
		private void RowSplitter_DragCompleted(object sender, DragCompletedEventArgs e)
		{
			int numRows = (splitGrid.RowDefinitions.Count + 1) / 2;
			double[] rows = new double[numRows];
			for (int index = 0; index < numRows; index++)
				rows[index] = splitGrid.RowDefinitions[index * 2].ActualHeight;
			InternalViewer.ArrangedDocuments.RowHeight = rows;
			InternalViewer.ArrangedDocuments.SetModified();
		}

		private void ColumnSplitter_DragCompleted(object sender, DragCompletedEventArgs e)
		{
			int numColumns = (splitGrid.ColumnDefinitions.Count + 1) / 2;
			double[] columns = new double[numColumns];
			for (int index = 0; index < numColumns; index++)
				columns[index] = splitGrid.ColumnDefinitions[index * 2].ActualWidth;
			InternalViewer.ArrangedDocuments.ColumnWidth = columns;
			InternalViewer.ArrangedDocuments.SetModified();
		}

		/// <summary>
		/// Documents outside the current row and column counts are kept in the model but not shown;
		/// the highlight is redrawn last so it lies above the cell content.
		/// </summary>
		private void RefillGrid()
		{
			if (InternalViewer == null || arrangedDocuments == null)
				return;
			int rowNumber = InternalViewer.RowCount;
			int columnNumber = InternalViewer.ColumnCount;

			foreach (ArrangedDocument item in arrangedDocuments)
			{
				if (item.Row < rowNumber && item.Column < columnNumber)
					AddArrangedDocumentControl(item);
			}
			HighlightActiveDocument();
		}

		/// <summary>
		/// First removes the placeholder from the target cell. A missing document shows the error
		/// text with the file name, and a cached control for the document is put back rather than
		/// created again.
		/// </summary>
		private void AddArrangedDocumentControl(ArrangedDocument arrangedDocument)
		{
			if (arrangedDocument == null)
				return;
			RemoveControlFromGrid(arrangedDocument.Row, arrangedDocument.Column, typeof(TextBlock));
			if (arrangedDocument.Document == null)
			{
				AddTextBlock(arrangedDocument.Row, arrangedDocument.Column, this.fileNotAvailableText + arrangedDocument.FileName);
			}
			else
			{
				foreach (ArrangedDocumentControl adc in arrangedDocumentControls)
				{
					if (adc.ArrangedDocument == arrangedDocument)
					{
						splitGrid.Children.Add(adc);
						return;
					}
				}

				ArrangedDocumentControl arrangedDocControl = new ArrangedDocumentControl();
				arrangedDocControl.ArrangedDocument = arrangedDocument;
				arrangedDocControl.Margin = new Thickness(1d);
				arrangedDocControl.Uid = "MultiImage_Row" + arrangedDocument.Row + "_Column" + arrangedDocument.Column + "ArrangedDocUid";
				arrangedDocControl.DataContext = InternalViewer;
				Grid.SetRow(arrangedDocControl, 2 * arrangedDocument.Row);
				Grid.SetColumn(arrangedDocControl, 2 * arrangedDocument.Column);
				splitGrid.Children.Add(arrangedDocControl);
				arrangedDocumentControls.Add(arrangedDocControl);
			}
		}

		/// <summary>
		/// All borders are removed first, so at most one highlight exists; the border is added
		/// after the cell content so it is drawn on top of it.
		/// </summary>
		private void HighlightActiveDocument()
		{
			RemoveControlsFromGrid(typeof(Border));
			if (InternalViewer == null || InternalViewer.ArrangedDocuments == null)
				return;
			ArrangedDocument activeItem = InternalViewer.ArrangedDocuments.ActiveArrangedDocument;
			if (activeItem != null)
			{
				int row = activeItem.Row;
				int column = activeItem.Column;
				Border border = new Border();
				border.CornerRadius = new CornerRadius(4, 4, 0, 0);
				border.BorderThickness = new Thickness(2d);
				border.SetResourceReference(Border.BorderBrushProperty, "MultiImageSplitViewControl_BorderBrush");
				Grid.SetRow(border, row * 2);
				Grid.SetColumn(border, column * 2);
				splitGrid.Children.Add(border);
			}
		}

		/// <summary>
		/// Every source goes through the one listener bound to this control, and its events come
		/// back through the IPropertyChangedHandler method.
		/// </summary>
		private void StartPropertyListening(INotifyPropertyChanged source)
		{
			if (source != null)
			{
				if (propertyChangedListener == null)
					propertyChangedListener = new WeakPropertyChangedEventListener(this);
				propertyChangedListener.StartListening(source);
			}
		}

		private void StopPropertyListening(INotifyPropertyChanged source)
		{
			if (source != null && propertyChangedListener != null)
				propertyChangedListener.StopListening(source);
		}

		private void StartCollectionListening(INotifyCollectionChanged source)
		{
			if (source != null)
			{
				if (collectionChangedListener == null)
					collectionChangedListener = new WeakCollectionChangedEventListener(this);
				collectionChangedListener.StartListening(source);
			}
		}

		private void StopCollectionListening(INotifyCollectionChanged source)
		{
			if (source != null && collectionChangedListener != null)
				collectionChangedListener.StopListening(source);
		}

		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
		}
		#endregion private methods
	}
}
