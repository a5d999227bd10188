using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Data.Views;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Data.Controls
{
	public class DataTableListViewControl : ExtendedUserControl, IDocumentView, IComponentConnector
	{
		private bool isGridContextMenuEnabled = true;

		public static readonly DependencyProperty DocumentProperty = DependencyProperty.Register("Document", typeof(object), typeof(DataTableListViewControl), new UIPropertyMetadata(null, Document_Changed));

		public static readonly DependencyProperty ViewerProperty = DependencyProperty.Register("Viewer", typeof(object), typeof(DataTableListViewControl), new UIPropertyMetadata(null, Viewer_Changed));

		public static readonly DependencyProperty ShowColumnRowHeaderProperty = DependencyProperty.Register("ShowColumnRowHeader", typeof(bool), typeof(DataTableListViewControl), new UIPropertyMetadata(true, ShowColumnRowHeader_Changed));

		public static readonly DependencyProperty SelectableProperty = DependencyProperty.Register("Selectable", typeof(bool), typeof(DataTableListViewControl), new UIPropertyMetadata(true, Selectable_Changed));

		public static readonly DependencyProperty ShowColumnsColorProperty = DependencyProperty.Register("ShowColumnsColor", typeof(bool), typeof(DataTableListViewControl), new UIPropertyMetadata(false, ShowColumnsColor_Changed));

		private DataTableRuler verticalRulerTable;

		private DataTableRuler horizontalRulerTable;

		private DataTableRuler columnColorsRulerTable;

		private DataTableResizeLine verticalResizeLine;

		private DataTableResizeLine horizontalResizeLine;

		private DataTableFilterCustomControl dataTablefilterCustomControl;

		private ScrollChangedEventArgs oldValue;

		private object oldSender;

		private bool scrollLoaded;

		internal DataTableListViewControl thisControl;

		internal Grid mainGrid;

		internal StackPanel intersectionPlane;

		internal StackPanel horizontalRuler;

		internal UserControl horizontalRulerContent;

		internal ContextMenu contextMenu;

		internal StackPanel horizontalColumnColors;

		internal UserControl columnColorsContent;

		internal StackPanel verticalRuler;

		internal UserControl verticalRulerContent;

		internal ContextMenu insertNewRow;

		internal StackPanel verticalRowColors;

		internal UserControl rowColorsContent;

		internal ScrollViewer scrollViewer;

		internal DataGrid dataGrid;

		internal ContentControl verticalLine;

		internal ContentControl horizontalLine;

		private bool _contentLoaded;


		public Grid MainGrid => this.thisControl.mainGrid;

		public DataGrid DataGrid => this.thisControl.dataGrid;

		public object Document
		{
			get
			{
				return base.GetValue(DataTableListViewControl.DocumentProperty);
			}
			set
			{
				base.SetValue(DataTableListViewControl.DocumentProperty, value);
			}
		}

		public object Viewer
		{
			get
			{
				return base.GetValue(DataTableListViewControl.ViewerProperty);
			}
			set
			{
				base.SetValue(DataTableListViewControl.ViewerProperty, value);
			}
		}

		public bool ShowColumnRowHeader
		{
			get
			{
				return (bool)base.GetValue(DataTableListViewControl.ShowColumnRowHeaderProperty);
			}
			set
			{
				base.SetValue(DataTableListViewControl.ShowColumnRowHeaderProperty, value);
			}
		}

		public bool Selectable
		{
			get
			{
				return (bool)base.GetValue(DataTableListViewControl.SelectableProperty);
			}
			set
			{
				base.SetValue(DataTableListViewControl.SelectableProperty, value);
			}
		}

		public bool ShowColumnsColor
		{
			get
			{
				return (bool)base.GetValue(DataTableListViewControl.ShowColumnsColorProperty);
			}
			set
			{
				base.SetValue(DataTableListViewControl.ShowColumnsColorProperty, value);
			}
		}

		public bool EnableTableManipulation
		{
			get
			{
				return ((DataGridViewModel)Viewer).EnableTableManipulation;
			}
			set
			{
				((DataGridViewModel)Viewer).EnableTableManipulation = value;
			}
		}

		public bool IsGridContextMenuEnabled
		{
			get
			{
				return isGridContextMenuEnabled;
			}
			set
			{
				if (isGridContextMenuEnabled != value)
				{
					isGridContextMenuEnabled = value;
					ResetContextMenu(value);
				}
			}
		}

		public DataTableListViewControl()
		{
			SetBinding(DataTableListViewControl.DocumentProperty, "Document");
			InitializeComponent();
		}

		internal Delegate _CreateDelegate(Type delegateType, string handler)
		{
			return Delegate.CreateDelegate(delegateType, this, handler);
		}

		public void SetVisibleRow(int rowIndex)
		{
			double rowPosition = ((DataGridViewModel)Viewer).CalculateRowPosition(rowIndex);
			if (rowPosition < scrollViewer.VerticalOffset || rowPosition > scrollViewer.VerticalOffset + scrollViewer.ViewportHeight)
			{
				scrollViewer.ScrollToVerticalOffset(rowPosition);
			}
		}

		public void InitializeRulerTable()
		{
			verticalRulerTable?.UpdateVisual();
			horizontalRulerTable?.UpdateVisual();
		}

		public void ResetContextMenu(bool visible)
		{
			if (MainGrid.ContextMenu == null)
			{
				return;
			}
			ApplicationCommandManager instance = ApplicationCommandManager.Instance;
			if (visible)
			{
				MainGrid.ContextMenu.Visibility = Visibility.Visible;
				instance.UnregisterActiveCommandTarget(MainGrid);
				RegisterCommands();
			}
			else
			{
				MainGrid.ContextMenu.Visibility = Visibility.Collapsed;
				instance.UnregisterActiveCommandTarget(MainGrid);
			}
		}

		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			if (ShowColumnRowHeader)
			{
				if (horizontalRulerTable != null && !string.IsNullOrEmpty(horizontalRulerTable.SelectedColumnName))
				{
					verticalResizeLine.ChangedSizeOfColumn();
					verticalResizeLine.SetStartPoints(new Point(0.0, 0.0), new Point(0.0, 0.0));
				}
				if (verticalRulerTable != null && verticalRulerTable.SelectedRow >= 0)
				{
					horizontalResizeLine.ChangedSizeOfRow();
					horizontalResizeLine.SetStartPoints(new Point(0.0, 0.0), new Point(0.0, 0.0));
				}
				if (horizontalRulerTable != null)
				{
					horizontalRulerTable.Cursor = Cursors.Arrow;
					horizontalRulerTable.SelectedColumnName = null;
				}
				if (verticalRulerTable != null)
				{
					verticalRulerTable.Cursor = Cursors.Arrow;
					verticalRulerTable.SelectedRow = -1;
				}
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (ShowColumnRowHeader && e.LeftButton == MouseButtonState.Pressed)
			{
				if (horizontalRulerTable != null && !string.IsNullOrEmpty(horizontalRulerTable.SelectedColumnName))
				{
					Point position = e.GetPosition(scrollViewer);
					Point topPoint = new Point(position.X + scrollViewer.HorizontalOffset, scrollViewer.VerticalOffset);
					Point bottomPoint = new Point(topPoint.X, topPoint.Y + ((DataGridViewModel)Viewer).ColumnCollection.Rectangle.Height);
					verticalResizeLine.SetPoints(topPoint, bottomPoint);
				}
				else if (verticalRulerTable != null && verticalRulerTable.SelectedRow >= 0)
				{
					Point start = new Point(scrollViewer.HorizontalOffset, e.GetPosition(scrollViewer).Y + scrollViewer.VerticalOffset);
					Point end = new Point(((DataGridViewModel)Viewer).ColumnCollection.Rectangle.X + ((DataGridViewModel)Viewer).ColumnCollection.Rectangle.Width, e.GetPosition(scrollViewer).Y + scrollViewer.VerticalOffset);
					horizontalResizeLine.SetPoints(start, end);
				}
			}
			e.GetPosition(scrollViewer);
		}

		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			if (e.Key == Key.F2)
			{
				dataGrid.Focus();
				e.Handled = false;
			}
			else
			{
				if (dataGrid.Children.Count != 0)
				{
					return;
				}
				if (Selectable && (e.Key == Key.Left || e.Key == Key.Up || e.Key == Key.Right || e.Key == Key.Down))
				{
					int firstSelectedRow = ((DataGridViewModel)Viewer).GetFirstSelectedRow();
					string firstSelectedColumn = ((DataGridViewModel)Viewer).GetFirstSelectedColumn();
					List<string> columnKeys = ((DataGridViewModel)Viewer).DataTableConfigView.GetColumnKeys();
					int columnIndex = columnKeys.IndexOf(firstSelectedColumn);
					bool noEditQuickAccess = false;
					if (e.Key == Key.Right)
					{
						if (columnIndex < columnKeys.Count - 1)
						{
							int nextIndex = columnIndex;
							bool found = false;
							while (!found && nextIndex < columnKeys.Count - 1)
							{
								nextIndex++;
								if (((DataGridViewModel)Viewer).DataTableConfigView.Columns[nextIndex].Visible == Visibility.Visible)
								{
									columnIndex = nextIndex;
									found = true;
									break;
								}
							}
							((DataGridViewModel)Viewer).PreviousColumnIndexForEdit = columnIndex;
							((DataGridViewModel)Viewer).PreviousRowIndexForEdit = firstSelectedRow;
							((DataGridViewModel)Viewer).CalculateSelectedItems(columnIndex, firstSelectedRow, ((DataGridViewModel)Viewer).DataTableConfigView.GetColumnKeys()[columnIndex], ref noEditQuickAccess);
							double columnPosition = scrollViewer.ViewportWidth / ((DataGridViewModel)Viewer).GetColumnWidth(columnIndex);
							int visibleColumns = (int)Math.Round(columnPosition);
							if (columnIndex > visibleColumns - 1)
							{
								_ = scrollViewer.HorizontalOffset;
								_ = ((DataGridViewModel)Viewer).GetColumnWidth(columnIndex);
								scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset + ((DataGridViewModel)Viewer).GetColumnWidth(columnIndex));
							}
							else
							{
								if (columnIndex - 1 == ((DataGridViewModel)Viewer).DataTableConfigView.Columns.Count || scrollViewer.HorizontalOffset != 0.0)
								{
									scrollViewer.ScrollToHorizontalOffset(scrollViewer.ScrollableWidth);
								}
							}
						}
						e.Handled = true;
					}
					else if (e.Key == Key.Left)
					{
						if (columnIndex > 0)
						{
							int previousIndex = columnIndex;
							bool foundLeft = false;
							while (!foundLeft && previousIndex >= 1)
							{
								previousIndex--;
								if (((DataGridViewModel)Viewer).DataTableConfigView.Columns[previousIndex].Visible == Visibility.Visible)
								{
									columnIndex = previousIndex;
									foundLeft = true;
									break;
								}
							}
							((DataGridViewModel)Viewer).PreviousColumnIndexForEdit = columnIndex;
							((DataGridViewModel)Viewer).PreviousRowIndexForEdit = firstSelectedRow;
							((DataGridViewModel)Viewer).CalculateSelectedItems(columnIndex, firstSelectedRow, ((DataGridViewModel)Viewer).DataTableConfigView.GetColumnKeys()[columnIndex], ref noEditQuickAccess);
							double columnPositionLeft = scrollViewer.ViewportWidth / ((DataGridViewModel)Viewer).GetColumnWidth(columnIndex);
							int visibleColumnsLeft = (int)columnPositionLeft;
							if ((double)scrollViewer.HorizontalOffset != scrollViewer.ScrollableWidth || ((DataGridViewModel)Viewer).DataTableConfigView.Columns.Count - 1 - columnIndex >= visibleColumnsLeft)
							{
								scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset - ((DataGridViewModel)Viewer).GetColumnWidth(columnIndex));
							}
						}
						e.Handled = true;
					}
					else if (e.Key == Key.Up)
					{
						if (firstSelectedRow > 0)
						{
							firstSelectedRow--;
							((DataGridViewModel)Viewer).PreviousColumnIndexForEdit = columnIndex;
							((DataGridViewModel)Viewer).PreviousRowIndexForEdit = firstSelectedRow;
							if (columnIndex >= 0)
							{
								((DataGridViewModel)Viewer).CalculateSelectedItems(columnIndex, firstSelectedRow, ((DataGridViewModel)Viewer).DataTableConfigView.GetColumnKeys()[columnIndex], ref noEditQuickAccess);
								double columnPositionUp = scrollViewer.ViewportHeight / ((DataGridViewModel)Viewer).GetRowHeight(firstSelectedRow);
								int visibleRows = (int)columnPositionUp;
								if ((double)scrollViewer.VerticalOffset != scrollViewer.ScrollableHeight || ((DataGridViewModel)Viewer).DataTableConfigView.Rows.Count - 1 - firstSelectedRow >= visibleRows)
								{
									scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - ((DataGridViewModel)Viewer).GetRowHeight(firstSelectedRow));
								}
							}
						}
						e.Handled = true;
					}
					else if (e.Key == Key.Down)
					{
						if (firstSelectedRow < ((DataGridViewModel)Viewer).DataTableConfigView.Rows.Count - 1)
						{
							firstSelectedRow++;
							((DataGridViewModel)Viewer).PreviousColumnIndexForEdit = columnIndex;
							((DataGridViewModel)Viewer).PreviousRowIndexForEdit = firstSelectedRow;
							if (columnIndex >= 0)
							{
								((DataGridViewModel)Viewer).CalculateSelectedItems(columnIndex, firstSelectedRow, ((DataGridViewModel)Viewer).DataTableConfigView.GetColumnKeys()[columnIndex], ref noEditQuickAccess);
								double columnPositionDown = scrollViewer.ViewportHeight / ((DataGridViewModel)Viewer).GetRowHeight(firstSelectedRow);
								int visibleRowsDown = (int)Math.Round(columnPositionDown);
								if (visibleRowsDown <= firstSelectedRow)
								{
									scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + ((DataGridViewModel)Viewer).GetRowHeight(firstSelectedRow));
								}
							}
						}
						e.Handled = true;
					}
				}
				else if (e.Key == Key.Prior)
				{
					scrollViewer.PageUp();
				}
				else if (e.Key == Key.Next)
				{
					scrollViewer.PageDown();
				}
			}
		}

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			if (e.Property.Name.Equals("IsVisible"))
			{
				if (e.NewValue.Equals(true))
				{
					dataGrid.InvalidateVisual();
					RegisterCommands();
				}
				else
				{
					ApplicationCommandManager.Instance.UnregisterActiveCommandTarget(MainGrid);
				}
			}
			else if (e.Property.Name.Equals("Foreground") && Viewer != null)
			{
				((DataGridViewModel)Viewer).ChangeThemeAppearance();
			}
		}

		private static void Document_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			DataTableListViewControl dataTableListViewControl = d as DataTableListViewControl;
			dataTableListViewControl.DocumentChanged();
		}

		private static void Viewer_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			DataTableListViewControl dataTableListViewControl = d as DataTableListViewControl;
			dataTableListViewControl.ViewerChanged((DataGridViewModel)e.OldValue, (DataGridViewModel)e.NewValue);
		}

		private static void ShowColumnRowHeader_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			DataTableListViewControl dataTableListViewControl = d as DataTableListViewControl;
			dataTableListViewControl.ShowColumnRowHeaderChange();
		}

		private static void Selectable_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			DataTableListViewControl dataTableListViewControl = d as DataTableListViewControl;
			dataTableListViewControl.SelectableChange();
		}

		private static void ShowColumnsColor_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			DataTableListViewControl dataTableListViewControl = d as DataTableListViewControl;
			dataTableListViewControl.ShowColumnsColorChange();
		}

		private static TableDocument CreateDefaultTable()
		{
			TableDocument tableDocument = new TableDocument();
			tableDocument.TableConfigView.Init(5, 5);
			return tableDocument;
		}

		private void DocumentChanged()
		{
			if (Document != null)
			{
				if (Viewer == null)
				{
					DataGridViewModel viewer = new DataGridViewModel
					{
						Data = Document as TableDocument
					};
					Viewer = viewer;
					((DataGridViewModel)Viewer).Selectable = Selectable;
					((DataGridViewModel)Viewer).ShowAll = ShowColumnsColor;
					((DataGridViewModel)Viewer).ShowColumnRowHeader = ShowColumnRowHeader;
					dataGrid.DataGridViewModel = (Viewer as DataGridViewModel);
					((DataGridViewModel)Viewer).Viewport = new Rect(scrollViewer.HorizontalOffset, scrollViewer.VerticalOffset, scrollViewer.ViewportWidth, scrollViewer.ViewportHeight);
					((DataGridViewModel)Viewer).PropertyChanged += DataGridViewModel_PropertyChanged;
					verticalRulerTable = null;
					horizontalRulerTable = null;
					columnColorsRulerTable = null;
					horizontalResizeLine = null;
					verticalResizeLine = null;
					CreateRulerVisualHosts();
				}
				else
				{
					if (((DataGridViewModel)Viewer).Data != Document)
					{
						((DataGridViewModel)Viewer).Data = (Document as TableDocument);
					}
					((DataGridViewModel)Viewer).Selectable = Selectable;
					((DataGridViewModel)Viewer).ShowAll = ShowColumnsColor;
					((DataGridViewModel)Viewer).ShowColumnRowHeader = ShowColumnRowHeader;
					bool recreateHosts = false;
					if (dataGrid.DataGridViewModel == null)
					{
						dataGrid.DataGridViewModel = (Viewer as DataGridViewModel);
					}
					else
					{
						dataGrid.DataGridViewModel = (Viewer as DataGridViewModel);
						recreateHosts = true;
					}
					((DataGridViewModel)Viewer).Viewport = new Rect(scrollViewer.HorizontalOffset, scrollViewer.VerticalOffset, scrollViewer.ViewportWidth, scrollViewer.ViewportHeight);
					((DataGridViewModel)Viewer).PropertyChanged -= DataGridViewModel_PropertyChanged;
					((DataGridViewModel)Viewer).PropertyChanged += DataGridViewModel_PropertyChanged;
					if (horizontalRulerTable != null)
					{
						horizontalRulerTable.UpdateVisual();
					}
					else
					{
						recreateHosts = true;
					}
					if (verticalRulerTable != null)
					{
						verticalRulerTable.UpdateVisual();
					}
					else
					{
						recreateHosts = true;
					}
					if (columnColorsRulerTable != null)
					{
						columnColorsRulerTable.UpdateVisual();
					}
					else
					{
						recreateHosts = true;
					}
					if (horizontalResizeLine != null)
					{
						horizontalResizeLine.UpdateVisual();
					}
					else
					{
						recreateHosts = true;
					}
					if (verticalResizeLine != null)
					{
						verticalResizeLine.UpdateVisual();
					}
					else
					{
						recreateHosts = true;
					}
					if (recreateHosts)
					{
						CreateRulerVisualHosts();
					}
				}
				((DataGridViewModel)Viewer).DataTableConfigView.TabDig = Options.Instance.GetValue("NumberOfDecimalPlaces", 3);
			}
		}

		private void ViewerChanged(DataGridViewModel oldValue, DataGridViewModel newValue)
		{
			if (oldValue != null)
			{
				oldValue.PropertyChanged -= ViewerProperty_Changed;
			}
			if (newValue != null)
			{
				Document = newValue.Data;
				newValue.PropertyChanged += ViewerProperty_Changed;
			}
		}

		private void ViewerProperty_Changed(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName.Equals("TableDocument"))
			{
				Document = ((DataGridViewModel)Viewer).Data;
			}
		}

		private void ShowColumnRowHeaderChange()
		{
			if (horizontalRulerTable != null)
			{
				if (ShowColumnRowHeader)
				{
					((DataGridViewModel)Viewer).DataTableConfigView.HeaderHeight = 27.0 + ((DataGridViewModel)Viewer).DataTableConfigView.RectangleHeaderHeight;
				}
				else
				{
					((DataGridViewModel)Viewer).DataTableConfigView.HeaderHeight = 27.0;
				}
			}
			if (verticalRulerTable != null)
			{
				verticalRulerTable.ShowRuler(ShowColumnRowHeader);
			}
			if (horizontalRulerTable != null)
			{
				horizontalRulerTable.ShowRuler(ShowColumnRowHeader);
			}
		}

		private void SelectableChange()
		{
			if (Viewer != null)
			{
				((DataGridViewModel)Viewer).Selectable = Selectable;
			}
		}

		private void ShowColumnsColorChange()
		{
			if (!ShowColumnsColor)
			{
				MainGrid.RowDefinitions[3].Height = new GridLength(0.0);
				MainGrid.ColumnDefinitions[1].Width = new GridLength(0.0);
			}
			else
			{
				if (Viewer != null)
				{
					MainGrid.RowDefinitions[3].Height = new GridLength(((DataGridViewModel)Viewer).DataTableConfigView.ColumnColorHeight);
				}
				MainGrid.ColumnDefinitions[1].Width = new GridLength(0.0);
			}
		}

		private void CreateRulerVisualHosts()
		{
			if (horizontalRulerTable == null)
			{
				horizontalRulerTable = new DataTableRuler(DataTableRuler.RulerMode.Horizontal, Viewer as DataGridViewModel);
				Binding rulerWidthBinding = new Binding
				{
					Source = dataGrid,
					Path = new PropertyPath(FrameworkElement.WidthProperty)
				};
				horizontalRulerTable.SetBinding(FrameworkElement.WidthProperty, rulerWidthBinding);
				Binding rulerHeightBinding = new Binding
				{
					Source = Viewer as DataGridViewModel,
					Path = new PropertyPath("HeaderHeight")
				};
				horizontalRulerTable.SetBinding(FrameworkElement.HeightProperty, rulerHeightBinding);
				horizontalRulerTable.UpdateVisual();
				horizontalRulerContent.Content = horizontalRulerTable;
				Binding rulerPanelWidthBinding = new Binding
				{
					Source = scrollViewer,
					Path = new PropertyPath(ScrollViewer.ViewportWidthProperty)
				};
				horizontalRuler.SetBinding(FrameworkElement.WidthProperty, rulerPanelWidthBinding);
			}
			if (verticalRulerTable == null)
			{
				verticalRulerTable = new DataTableRuler(DataTableRuler.RulerMode.Vertical, Viewer as DataGridViewModel);
				Binding verticalHeightBinding = new Binding
				{
					Source = dataGrid,
					Path = new PropertyPath(FrameworkElement.HeightProperty)
				};
				verticalRulerTable.SetBinding(FrameworkElement.HeightProperty, verticalHeightBinding);
				Binding verticalWidthBinding = new Binding
				{
					Source = Viewer as DataGridViewModel,
					Path = new PropertyPath("WidthOfVerticalRuler")
				};
				verticalRulerTable.SetBinding(FrameworkElement.WidthProperty, verticalWidthBinding);
				verticalRulerTable.UpdateVisual();
				verticalRulerContent.Content = verticalRulerTable;
				Binding verticalPanelHeightBinding = new Binding
				{
					Source = scrollViewer,
					Path = new PropertyPath(ScrollViewer.ViewportHeightProperty)
				};
				verticalRuler.SetBinding(FrameworkElement.HeightProperty, verticalPanelHeightBinding);
				verticalRulerContent.VerticalAlignment = VerticalAlignment.Top;
			}
			if (verticalResizeLine == null)
			{
				verticalResizeLine = new DataTableResizeLine(DataTableResizeLine.LineMode.Vertical, Viewer as DataGridViewModel);
				Binding verticalLineHeightBinding = new Binding
				{
					Source = dataGrid,
					Path = new PropertyPath(FrameworkElement.HeightProperty)
				};
				verticalResizeLine.SetBinding(FrameworkElement.HeightProperty, verticalLineHeightBinding);
				Binding verticalLineWidthBinding = new Binding
				{
					Source = scrollViewer,
					Path = new PropertyPath(FrameworkElement.WidthProperty)
				};
				verticalResizeLine.SetBinding(FrameworkElement.WidthProperty, verticalLineWidthBinding);
				verticalResizeLine.UpdateVisual();
				verticalLine.Content = verticalResizeLine;
			}
			if (horizontalResizeLine == null)
			{
				horizontalResizeLine = new DataTableResizeLine(DataTableResizeLine.LineMode.Horizontal, Viewer as DataGridViewModel);
				Binding horizontalLineHeightBinding = new Binding
				{
					Source = dataGrid,
					Path = new PropertyPath(FrameworkElement.HeightProperty)
				};
				horizontalResizeLine.SetBinding(FrameworkElement.HeightProperty, horizontalLineHeightBinding);
				Binding horizontalLineWidthBinding = new Binding
				{
					Source = dataGrid,
					Path = new PropertyPath(FrameworkElement.WidthProperty)
				};
				horizontalResizeLine.SetBinding(FrameworkElement.WidthProperty, horizontalLineWidthBinding);
				horizontalResizeLine.UpdateVisual();
				horizontalLine.Content = horizontalResizeLine;
			}
			if (columnColorsRulerTable != null)
			{
				return;
			}
			columnColorsRulerTable = new DataTableRuler(DataTableRuler.RulerMode.ColumnColors, Viewer as DataGridViewModel);
			Binding colorsWidthBinding = new Binding
			{
				Source = dataGrid,
				Path = new PropertyPath(FrameworkElement.WidthProperty)
			};
			columnColorsRulerTable.SetBinding(FrameworkElement.WidthProperty, colorsWidthBinding);
			columnColorsRulerTable.Height = ((DataGridViewModel)Viewer).DataTableConfigView.ColumnColorHeight;
			columnColorsRulerTable.UpdateVisual();
			columnColorsContent.Content = columnColorsRulerTable;
			Binding colorsPanelWidthBinding = new Binding
			{
				Source = scrollViewer,
				Path = new PropertyPath(ScrollViewer.ViewportWidthProperty)
			};
			horizontalColumnColors.SetBinding(FrameworkElement.WidthProperty, colorsPanelWidthBinding);
			horizontalColumnColors.Height = ((DataGridViewModel)Viewer).DataTableConfigView.ColumnColorHeight;
			horizontalColumnColors.VerticalAlignment = VerticalAlignment.Bottom;
		}

		private void InternalCommands()
		{
		}

		private void CanCopyCommandExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			CanCommandExecuted(ApplicationCommands.Copy, e);
		}

		private void CanDeleteCommandExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			CanCommandExecuted(ApplicationCommands.Delete, e);
		}

		private void CanPasteCommandExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			if (e.Command == ApplicationCommands.Paste)
			{
				if (Viewer == null || !((DataGridViewModel)Viewer).EnableTableManipulation || !Selectable)
				{
					e.CanExecute = false;
				}
				else if (System.Windows.Clipboard.ContainsText())
				{
					string text = System.Windows.Clipboard.GetText();
					if (text.Length < 1)
					{
						e.CanExecute = false;
					}
					else
					{
						e.CanExecute = true;
					}
				}
				else
				{
					e.CanExecute = false;
				}
				e.Handled = true;
			}
		}

		private void DataGridViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "EnableTableManipulation")
			{
				MainGrid.Focusable = true;
				MainGrid.Focus();
			}
			else if (e.PropertyName == "ShowAll")
			{
				ShowColumnsColor = ((DataGridViewModel)Viewer).ShowAll;
			}
			else if (e.PropertyName == "ShowColumnRowHeader")
			{
				ShowColumnRowHeader = ((DataGridViewModel)Viewer).ShowColumnRowHeader;
			}
			else if (e.PropertyName == "RemoveFilterControl")
			{
				MainGrid.RowDefinitions[2].Height = new GridLength(0.0);
				MainGrid.Children.Remove(dataTablefilterCustomControl);
				dataTablefilterCustomControl = null;
			}
			else if (e.PropertyName == "AddFilterControl")
			{
				MainGrid.RowDefinitions[2].Height = new GridLength(130.0);
				dataTablefilterCustomControl = new DataTableFilterCustomControl();
				Binding binding = new Binding
				{
					Source = Viewer
				};
				dataTablefilterCustomControl.SetBinding(FrameworkElement.DataContextProperty, binding);
				Grid.SetColumn(dataTablefilterCustomControl, 2);
				Grid.SetRow(dataTablefilterCustomControl, 2);
				MainGrid.Children.Add(dataTablefilterCustomControl);
			}
			else if (e.PropertyName == "MinimizeFilterControl")
			{
				MainGrid.RowDefinitions[2].Height = new GridLength(40.0);
			}
			else if (e.PropertyName == "EditFilterControl")
			{
				MainGrid.RowDefinitions[2].Height = new GridLength(130.0);
			}
			else if (e.PropertyName == "HideFilterControl")
			{
				MainGrid.Children[0].Visibility = Visibility.Collapsed;
			}
			else if (e.PropertyName == "IsGridContextMenuEnabled")
			{
				IsGridContextMenuEnabled = ((DataGridViewModel)sender).IsGridContextMenuEnabled;
			}
		}

		private void ApplicationOptions_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName.Equals("NumberOfDecimalPlaces"))
			{
				((DataGridViewModel)Viewer).DataTableConfigView.TabDig = Options.Instance.GetValue("NumberOfDecimalPlaces", CultureInfo.InvariantCulture.NumberFormat.NumberDecimalDigits);
			}
			else if (e.PropertyName.Equals("DecimalSeparator"))
			{
				((DataGridViewModel)Viewer).DataTableConfigView.DecimalSeparator = Options.Instance.GetValue("DecimalSeparator", CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator);
			}
			else if (e.PropertyName.Equals("ThousandsSeparator"))
			{
				((DataGridViewModel)Viewer).DataTableConfigView.ThousandsSeparator = Options.Instance.GetValue("ThousandsSeparator", CultureInfo.InvariantCulture.NumberFormat.NumberGroupSeparator);
			}
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			if (Viewer != null && ((DataGridViewModel)Viewer).DataTableConfigView != null && ((DataGridViewModel)Viewer).DataTableConfigView.LimitedTable)
			{
				string title = Localizer.Instance.GetString("DataTableListViewControl_LimitedTableMessageCaption", "Table is limited !");
				string message = Localizer.Instance.GetString("DataTableListViewControl_LimitedTableMessageText", "Too many table entries. Only a subset of the data was loaded. Please save the document under a new name.");
				UserInformation info = new UserInformation
				{
					MessageType = UserInformationType.Warning,
					Title = title,
					Message = message
				};
				LocalEventLog.Instance.Add(info);
			}
			if (Viewer == null)
			{
				ShowColumnsColor = true;
				SetBinding(DataTableListViewControl.DocumentProperty, "Document");
				Document = CreateDefaultTable();
			}
			DataGridViewModel dataGridViewModel = Viewer as DataGridViewModel;
			DataTableConfigView dataTableConfigView = dataGridViewModel.DataTableConfigView;
			if (ShowColumnRowHeader)
			{
				if (dataTableConfigView != null)
				{
					dataTableConfigView.HeaderHeight = 27.0 + dataTableConfigView.RectangleHeaderHeight;
				}
			}
			else
			{
				if (dataTableConfigView != null)
				{
					dataTableConfigView.HeaderHeight = 27.0;
				}
			}
			if (((DataGridViewModel)Viewer).ShowAll)
			{
				MainGrid.RowDefinitions[3].Height = new GridLength(((DataGridViewModel)Viewer).DataTableConfigView.ColumnColorHeight);
			}
			else
			{
				MainGrid.RowDefinitions[3].Height = new GridLength(0.0);
			}
			if (Options.Instance != null)
			{
				bool useRegionSettings = Options.Instance.GetValue("IsUsingRegionSettings", true);
				bool useAutomaticFormatDetection = Options.Instance.GetValue("IsUsingAutomaticFormatDetection", true);
				if (!useRegionSettings && !useAutomaticFormatDetection)
				{
					dataGridViewModel.DataTableConfigView.TabDig = Options.Instance.GetValue("NumberOfDecimalPlaces", CultureInfo.InvariantCulture.NumberFormat.NumberDecimalDigits);
					dataGridViewModel.DataTableConfigView.DecimalSeparator = Options.Instance.GetValue("DecimalSeparator", CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator);
					dataGridViewModel.DataTableConfigView.ThousandsSeparator = Options.Instance.GetValue("ThousandsSeparator", CultureInfo.InvariantCulture.NumberFormat.NumberGroupSeparator);
				}
				else
				{
					CultureInfo current = CultureInfo.CurrentCulture;
					dataGridViewModel.DataTableConfigView.DecimalSeparator = current.NumberFormat.NumberDecimalSeparator;
					dataGridViewModel.DataTableConfigView.ThousandsSeparator = current.NumberFormat.NumberGroupSeparator;
					dataGridViewModel.DataTableConfigView.TabDig = current.NumberFormat.NumberDecimalDigits;
				}
			}
			CreateRulerVisualHosts();
			dataGrid.Focus();
			RegisterViewerPropertyChangedEvents();
		}

		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			UnregisterViewerPropertyChangedEvents();
		}

		private void UnregisterViewerPropertyChangedEvents()
		{
			if (Viewer != null)
			{
				((INotifyPropertyChanged)((DataGridViewModel)Viewer).Data).PropertyChanged -= ViewerProperty_Changed;
				((DataGridViewModel)Viewer).PropertyChanged -= DataGridViewModel_PropertyChanged;
				(Viewer as DataGridViewModel).DisposeViewModel();
				Options.Instance.PropertyChanged -= ApplicationOptions_PropertyChanged;
			}
		}

		private void RegisterViewerPropertyChangedEvents()
		{
			if (Viewer != null)
			{
				UnregisterViewerPropertyChangedEvents();
				((INotifyPropertyChanged)((DataGridViewModel)Viewer).Data).PropertyChanged += ViewerProperty_Changed;
				((DataGridViewModel)Viewer).PropertyChanged += DataGridViewModel_PropertyChanged;
				(Viewer as DataGridViewModel).RegisterPropertyChangedEvents();
				Options.Instance.PropertyChanged += ApplicationOptions_PropertyChanged;
			}
		}

		private void RegisterCommands()
		{
			if (IsGridContextMenuEnabled)
			{
				ApplicationCommandManager instance = ApplicationCommandManager.Instance;
				instance.UnregisterActiveCommandTarget(this);
				instance.RegisterActiveCommandTarget(MainGrid, ApplicationCommands.Copy, RoutedCommandExecuted, CanCopyCommandExecute);
				instance.RegisterActiveCommandTarget(MainGrid, ApplicationCommands.Delete, RoutedCommandExecuted, CanDeleteCommandExecute);
				instance.RegisterActiveCommandTarget(MainGrid, ApplicationCommands.Paste, RoutedCommandExecuted, CanPasteCommandExecute);
				instance.RegisterActiveCommandTarget(MainGrid, ApplicationCommands.SelectAll, RoutedCommandExecuted, null);
			}
		}

		private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			if (oldValue != e)
			{
				oldValue = e;
			}
			if (oldSender != sender)
			{
				oldSender = sender;
				scrollLoaded = true;
			}
			if (scrollLoaded)
			{
				ScrollPropertyChanged(sender, e);
			}
		}

		private void HorizontalRuler_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (horizontalRulerTable != null && !string.IsNullOrEmpty(horizontalRulerTable.SelectedColumnName))
			{
				verticalResizeLine.ChangedSizeOfColumn();
				verticalResizeLine.SetStartPoints(new Point(0.0, 0.0), new Point(0.0, 0.0));
				horizontalRulerTable.Cursor = Cursors.Arrow;
				horizontalRulerTable.SelectedColumnName = null;
			}
			MainGrid.Focusable = true;
			MainGrid.Focus();
			Mouse.Capture(null);
		}

		private void HorizontalRuler_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Focus();
			Mouse.Capture((horizontalRuler.Children[0] as ContentControl).Content as DataTableRuler);
			e.Handled = false;
			if (horizontalRulerTable != null && !string.IsNullOrEmpty(horizontalRulerTable.SelectedColumnName))
			{
				Point position = e.GetPosition(scrollViewer);
				Point topPoint = new Point(position.X + scrollViewer.HorizontalOffset, scrollViewer.VerticalOffset);
				Point bottomPoint = new Point(topPoint.X, topPoint.Y + ((DataGridViewModel)Viewer).ColumnCollection.Rectangle.Height);
				verticalResizeLine.SetStartPoints(topPoint, bottomPoint);
				verticalResizeLine.SelectedColumnName = horizontalRulerTable.SelectedColumnName;
			}
		}

		private void HorizontalRuler_MouseMove(object sender, MouseEventArgs e)
		{
			if (horizontalRulerTable != null && e.LeftButton == MouseButtonState.Pressed && !string.IsNullOrEmpty(horizontalRulerTable.SelectedColumnName))
			{
				Point position = e.GetPosition(scrollViewer);
				Point topPoint = new Point(position.X + scrollViewer.HorizontalOffset, scrollViewer.VerticalOffset);
				Point bottomPoint = new Point(topPoint.X, topPoint.Y + ((DataGridViewModel)Viewer).ColumnCollection.Rectangle.Height);
				verticalResizeLine.SetPoints(topPoint, bottomPoint);
			}
			else
			{
				Cursor = Cursors.Arrow;
				Point position2 = e.GetPosition(scrollViewer);
				if (e.LeftButton != MouseButtonState.Pressed)
				{
					return;
				}
				double x = position2.X;
				if (x < 0.0)
				{
					scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset + x);
				}
				else if (x > scrollViewer.ViewportWidth)
				{
					x = position2.X - scrollViewer.ViewportWidth;
					scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset + x);
				}
			}
		}

		private void ScrollViewerContent_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (horizontalRulerTable != null && !string.IsNullOrEmpty(horizontalRulerTable.SelectedColumnName))
			{
				verticalResizeLine.ChangedSizeOfColumn();
				verticalResizeLine.SetStartPoints(new Point(0.0, 0.0), new Point(0.0, 0.0));
				horizontalRulerTable.Cursor = Cursors.Arrow;
				horizontalRulerTable.SelectedColumnName = null;
			}
			else if (verticalRulerTable != null && verticalRulerTable.SelectedRow >= 0)
			{
				horizontalResizeLine.ChangedSizeOfRow();
				horizontalResizeLine.SetStartPoints(new Point(0.0, 0.0), new Point(0.0, 0.0));
				verticalRulerTable.Cursor = Cursors.Arrow;
				verticalRulerTable.SelectedRow = -1;
			}
		}

		private void IntersectionPlane_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			((DataGridViewModel)Viewer).SelectAllTable = true;
			MainGrid.Focusable = true;
			MainGrid.Focus();
		}

		private void VerticalRuler_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Focus();
			Mouse.Capture((verticalRuler.Children[0] as ContentControl).Content as DataTableRuler);
			e.Handled = false;
			verticalRulerTable.UpdateVisual();
			if (verticalRulerTable != null && verticalRulerTable.SelectedRow >= 0)
			{
				Point start = new Point(scrollViewer.HorizontalOffset, e.GetPosition(scrollViewer).Y + scrollViewer.VerticalOffset);
				Point end = new Point(((DataGridViewModel)Viewer).ColumnCollection.Rectangle.X + ((DataGridViewModel)Viewer).ColumnCollection.Rectangle.Width, e.GetPosition(scrollViewer).Y + scrollViewer.VerticalOffset);
				horizontalResizeLine.SetStartPoints(start, end);
				horizontalResizeLine.SelectedRow = verticalRulerTable.SelectedRow;
			}
		}

		private void VerticalRuler_MouseMove(object sender, MouseEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed && verticalRulerTable != null && verticalRulerTable.SelectedRow >= 0)
			{
				Point start = new Point(scrollViewer.HorizontalOffset, e.GetPosition(scrollViewer).Y + scrollViewer.VerticalOffset);
				Point end = new Point(((DataGridViewModel)Viewer).ColumnCollection.Rectangle.X + ((DataGridViewModel)Viewer).ColumnCollection.Rectangle.Width, e.GetPosition(scrollViewer).Y + scrollViewer.VerticalOffset);
				horizontalResizeLine.SetPoints(start, end);
				return;
			}
			Point position = e.GetPosition(scrollViewer);
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				double y = position.Y;
				if (y < 0.0)
				{
					scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + y);
					return;
				}
				if (y > scrollViewer.ViewportHeight)
				{
					y = position.Y - scrollViewer.ViewportHeight;
					scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + y);
				}
			}
		}

		private void VerticalRuler_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (verticalRulerTable != null && verticalRulerTable.SelectedRow >= 0)
			{
				horizontalResizeLine.ChangedSizeOfRow();
				horizontalResizeLine.SetStartPoints(new Point(0.0, 0.0), new Point(0.0, 0.0));
				verticalRulerTable.Cursor = Cursors.Arrow;
				verticalRulerTable.SelectedRow = -1;
			}
			MainGrid.Focusable = true;
			MainGrid.Focus();
			Mouse.Capture(null);
		}

		private void DataGrid_MouseDown(object sender, MouseButtonEventArgs e)
		{
			Focus();
			Mouse.Capture(dataGrid);
			e.Handled = false;
		}

		private void DataGrid_MouseMove(object sender, MouseEventArgs e)
		{
			Point position = e.GetPosition(scrollViewer);
			if (e.LeftButton != MouseButtonState.Pressed)
			{
				return;
			}
			double x = position.X;
			if (x < 0.0)
			{
				scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset + x);
			}
			else if (x > scrollViewer.ViewportWidth)
			{
				x = position.X - scrollViewer.ViewportWidth;
				scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset + x);
			}
			double y = position.Y;
			if (y < 0.0)
			{
				scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + y);
			}
			else if (y > scrollViewer.ViewportHeight)
			{
				y = position.Y - scrollViewer.ViewportHeight;
				scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + y);
			}
		}

		private void DataGrid_MouseUp(object sender, MouseButtonEventArgs e)
		{
			Mouse.Capture(null);
		}

		private void CanCommandExecuted(ICommand command, CanExecuteRoutedEventArgs e)
		{
			if (Viewer == null)
			{
				e.CanExecute = false;
				e.Handled = true;
				return;
			}
			if (e.Command == ApplicationCommands.Delete)
			{
				List<int> selectedRows = ((DataGridViewModel)Viewer).WholeRowsSelected();
				List<string> selectedColumns = ((DataGridViewModel)Viewer).WholeColumnsSelected();
				if ((selectedColumns != null && selectedColumns.Count > 0) || (selectedRows != null && selectedRows.Count > 0))
				{
					e.CanExecute = true;
				}
				else
				{
					e.CanExecute = false;
				}
				e.Handled = true;
			}
			else
			{
				if (e.Command != command)
				{
					return;
				}
				if (((DataGridViewModel)Viewer).GetFirstSelectedRow() >= 0 || ((DataGridViewModel)Viewer).GetFirstSelectedColumn() != null)
				{
					e.CanExecute = true;
				}
				else
				{
					e.CanExecute = false;
				}
				e.Handled = true;
			}
		}

		private void ScrollViewer_Loaded(object sender, RoutedEventArgs e)
		{
			if (oldSender != null && !scrollLoaded)
			{
				ScrollPropertyChanged(sender, null);
				scrollLoaded = true;
			}
		}

		private void ScrollPropertyChanged(object sender, ScrollChangedEventArgs ee)
		{
			if (Document == null)
			{
				return;
			}
			ScrollViewer scrollViewer = sender as ScrollViewer;
			double horizontalOffset = oldValue.HorizontalOffset;
			double verticalOffset = oldValue.VerticalOffset;
			if (horizontalOffset != Math.Round(horizontalOffset))
			{
				horizontalOffset = Math.Round(horizontalOffset, MidpointRounding.AwayFromZero);
				double remainingWidth = scrollViewer.ExtentWidth - horizontalOffset - 1.0 - scrollViewer.ViewportWidth;
				if (horizontalOffset % 2.0 != 0.0 && remainingWidth > 0.0)
				{
					horizontalOffset += 1.0;
				}
				scrollViewer.ScrollToHorizontalOffset(horizontalOffset);
			}
			if (verticalOffset != Math.Round(verticalOffset))
			{
				verticalOffset = Math.Round(verticalOffset, MidpointRounding.AwayFromZero);
				if (verticalOffset % 2.0 != 0.0)
				{
					verticalOffset += 1.0;
					if (verticalOffset > scrollViewer.ContentVerticalOffset)
					{
						verticalOffset -= 2.0;
					}
				}
				scrollViewer.ScrollToVerticalOffset(Math.Round(verticalOffset));
			}
			else
			{
				if ((sender as ScrollViewer).ExtentHeight != oldValue.ExtentHeight || !((sender as ScrollViewer).ExtentWidth == oldValue.ExtentWidth))
				{
					return;
				}
				if (scrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Collapsed)
				{
					Thickness margin = new Thickness(0.0, 0.0, 10.0, 0.0);
					horizontalColumnColors.Margin = margin;
					horizontalRuler.Margin = margin;
				}
				else if (((DataGridViewModel)Viewer).ColumnCollection != null && horizontalRuler.Margin.Right != 20.0)
				{
					Thickness margin2 = new Thickness(0.0, 0.0, 20.0, 0.0);
					horizontalColumnColors.Margin = margin2;
					horizontalRuler.Margin = margin2;
				}
				((DataGridViewModel)Viewer).Viewport = new Rect(horizontalOffset, verticalOffset, oldValue.ViewportWidth, oldValue.ViewportHeight);
				if (horizontalRulerTable != null)
				{
					horizontalRulerTable.UpdateVisual();
				}
				if (verticalRulerTable != null)
				{
					verticalRulerTable.Width = ((DataGridViewModel)Viewer).WidthOfVerticalRuler;
					MainGrid.ColumnDefinitions[0].Width = new GridLength(((DataGridViewModel)Viewer).WidthOfVerticalRuler);
					verticalRulerTable.UpdateVisual();
				}
				if (verticalResizeLine != null)
				{
					verticalResizeLine.UpdateVisual();
				}
				if (horizontalResizeLine != null)
				{
					horizontalResizeLine.UpdateVisual();
				}
				if (columnColorsRulerTable != null)
				{
					columnColorsRulerTable.UpdateVisual();
				}
			}
		}

		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[DebuggerNonUserCode]
		public void InitializeComponent()
		{
			if (!_contentLoaded)
			{
				_contentLoaded = true;
				Uri resourceLocator = new Uri("/Zenlelio.Micro.GUI;component/data/controls/_datatable/_datalistviewcontrol/datatablelistviewcontrol.xaml", UriKind.Relative);
				System.Windows.Application.LoadComponent(this, resourceLocator);
			}
		}

		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[DebuggerNonUserCode]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			case 1:
				thisControl = (DataTableListViewControl)target;
				thisControl.Loaded += OnLoaded;
				thisControl.Unloaded += OnUnloaded;
				break;
			case 2:
				mainGrid = (Grid)target;
				break;
			case 3:
				((CommandBinding)target).Executed += RoutedCommandExecuted;
				break;
			case 4:
				((CommandBinding)target).Executed += RoutedCommandExecuted;
				break;
			case 5:
				((CommandBinding)target).Executed += RoutedCommandExecuted;
				break;
			case 6:
				((CommandBinding)target).Executed += RoutedCommandExecuted;
				break;
			case 7:
				((CommandBinding)target).Executed += RoutedCommandExecuted;
				break;
			case 8:
				((CommandBinding)target).Executed += RoutedCommandExecuted;
				break;
			case 9:
				((CommandBinding)target).Executed += RoutedCommandExecuted;
				break;
			case 10:
				((CommandBinding)target).Executed += RoutedCommandExecuted;
				break;
			case 11:
				((CommandBinding)target).Executed += RoutedCommandExecuted;
				break;
			case 12:
				intersectionPlane = (StackPanel)target;
				intersectionPlane.MouseLeftButtonDown += IntersectionPlane_MouseLeftButtonDown;
				break;
			case 13:
				horizontalRuler = (StackPanel)target;
				horizontalRuler.MouseLeftButtonDown += HorizontalRuler_MouseLeftButtonDown;
				horizontalRuler.MouseMove += HorizontalRuler_MouseMove;
				horizontalRuler.MouseLeftButtonUp += HorizontalRuler_MouseLeftButtonUp;
				break;
			case 14:
				horizontalRulerContent = (UserControl)target;
				break;
			case 15:
				contextMenu = (ContextMenu)target;
				break;
			case 16:
				((CommandBinding)target).Executed += RoutedCommandExecuted;
				break;
			case 17:
				((CommandBinding)target).Executed += RoutedCommandExecuted;
				break;
			case 18:
				((CommandBinding)target).Executed += RoutedCommandExecuted;
				break;
			case 19:
				((CommandBinding)target).Executed += RoutedCommandExecuted;
				break;
			case 20:
				((CommandBinding)target).Executed += RoutedCommandExecuted;
				break;
			case 21:
				((CommandBinding)target).Executed += RoutedCommandExecuted;
				break;
			case 22:
				((CommandBinding)target).Executed += RoutedCommandExecuted;
				break;
			case 23:
				((CommandBinding)target).Executed += RoutedCommandExecuted;
				break;
			case 24:
				horizontalColumnColors = (StackPanel)target;
				break;
			case 25:
				columnColorsContent = (UserControl)target;
				break;
			case 26:
				verticalRuler = (StackPanel)target;
				verticalRuler.MouseLeftButtonDown += VerticalRuler_MouseLeftButtonDown;
				verticalRuler.MouseMove += VerticalRuler_MouseMove;
				verticalRuler.MouseLeftButtonUp += VerticalRuler_MouseLeftButtonUp;
				break;
			case 27:
				verticalRulerContent = (UserControl)target;
				break;
			case 28:
				insertNewRow = (ContextMenu)target;
				break;
			case 29:
				((CommandBinding)target).Executed += RoutedCommandExecuted;
				break;
			case 30:
				verticalRowColors = (StackPanel)target;
				break;
			case 31:
				rowColorsContent = (UserControl)target;
				break;
			case 32:
				scrollViewer = (ScrollViewer)target;
				scrollViewer.Loaded += ScrollViewer_Loaded;
				scrollViewer.ScrollChanged += OnScrollChanged;
				break;
			case 33:
				((Grid)target).MouseLeftButtonDown += ScrollViewerContent_MouseLeftButtonDown;
				break;
			case 34:
				dataGrid = (DataGrid)target;
				break;
			case 35:
				verticalLine = (ContentControl)target;
				break;
			case 36:
				horizontalLine = (ContentControl)target;
				break;
			default:
				_contentLoaded = true;
				break;
			}
		}
	}
}
