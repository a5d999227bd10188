/*
 * Connects one TableDocument, given through Data, to a drawn table grid. It subscribes to the
 * document, to its config view (per-row and per-column layout and selection state) and to its
 * access view (values, sort, filter, inserts and deletes), and relays their changes as
 * PropertyChanged names such as "SelectedItems", "InsertColumn" or "Sort" for the drawing code.
 * Scroll offsets become a first visible row and column plus visible counts, and every size is
 * multiplied by Zoom. Selection lives in one delimited key string per row plus a counter per
 * column, and every selection method updates both together. Setting Data hooks the handlers;
 * UnregisterPropertyChangedEvents and RegisterPropertyChangedEvents must alternate.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using Zenlelio.Micro.Application;
using Zenlelio.Micro.Data.Controls;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using CyriTix.View;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Data.Views
{
	/// <summary>
	/// Model which is used for work with tables (creations, modifications etc.)
	/// </summary>
	public class DataGridViewModel : BindableObject
	{
		#region Fields
		/// <summary>
		/// Unzoomed cell font size. FontSize multiplies it by zoom and rounds, so at zoom 1.25 the
		/// text is drawn at Math.Round(12.5) = 12, because Math.Round rounds halves to even.
		/// </summary>
		private const double fontSize = 10.0;
		/// <summary>
		/// Unzoomed ruler font size. RulerFontSize scales and rounds it the same way as the cell
		/// font.
		/// </summary>
		private const double rulerFontSize = 10.0;

		/// <summary>
		/// Whatever was assigned to Data. Only a TableDocument gets wired up; any other object is
		/// stored, and the views, helper models and handlers keep their previous values.
		/// </summary>
		private object data;

		/// <summary>
		/// Number of columns SetColPosition found to fit in the viewer width, counting the partly
		/// shown first column.
		/// </summary>
		private int colCount;
		
		/// <summary>
		/// Index into the config view's Columns of the first column that is at least partly
		/// visible. SetColPosition writes it, and assigning Data resets it to 0.
		/// </summary>
		private int colPositon;
		
		/// <summary>
		/// Number of rows SetRowPosition found to fit in the viewer height. A Reset of the row
		/// collection sets it back to 0.
		/// </summary>
		private int rowCount;
		
		/// <summary>
		/// Index of the first row that is at least partly visible. SetRowPosition writes it, and
		/// assigning Data resets it to 0.
		/// </summary>
		private int rowPosition;

		/// <summary>
		/// Snapshot of the selection taken before a Ctrl-click or a corner click, holding one item
		/// per row with that row's key string. SelectItems clears everything and then replays this
		/// snapshot, which is how earlier Ctrl selections survive, and a cell found in it is
		/// toggled off instead of on.
		/// </summary>
		private readonly CellSelection selectionStock = new CellSelection();

		/// <summary>
		/// Layout and selection state of the current document: column views (width, visibility,
		/// Select counter, caption) and row views (height, SelectedColumnKeys).
		/// </summary>
		private DataTableConfigView dataTableConfigView;
		
		/// <summary>
		/// Value store of the current document. It reads and writes cells and handles sort, filter
		/// and column or row inserts and deletes.
		/// </summary>
		private DataTableAccessView dataTableAccessView;

		/// <summary>
		/// Built anew in the Data setter from the config view and used as the context of the
		/// formula dialog.
		/// </summary>
		private DataTableFormulaViewModel dataTableFormulaViewModel;

		/// <summary>
		/// Built in the Data setter from both views. DeleteRowsRange hands it the dialog window and
		/// makes it the dialog's DataContext.
		/// </summary>
		private DataTableDeleteRowsViewModel dataTableDeleteRowsViewModel;
		
		/// <summary>
		/// Only stored and announced. It stays Rect.Empty until the view sets it.
		/// </summary>
		private Rect viewport = Rect.Empty;
		
		private DataGridColumnCollection columnCollection;
		
		private DataGridHorizontalLineCollection horizontalLineCollection;
		
		/// <summary>
		/// Zoomed offset of the left edge of the first visible column and of the top edge of the
		/// first visible row from the table origin. Drawing starts at these edges rather than at
		/// the scroll offset, so a partly hidden first cell is still drawn whole.
		/// </summary>
		private Point startPointForDrawing = new Point(0, 0);

		/// <summary>
		/// Anchor of the current selection. A Column of -1 means a row header was clicked, a Row of
		/// -1 a column header, and both -1 the corner cell. UpdateSelectionOnMoving sets it to null
		/// to stop drag selection.
		/// </summary>
		private DataTableItem selectionFirstBoundary = new DataTableItem(0, 0, string.Empty);
		
		/// <summary>
		/// Opposite corner of the current selection, clamped to the table by
		/// SetSelectionSecondBoundary.
		/// </summary>
		private DataTableItem selectionSecondBoundary = new DataTableItem(0, 0, string.Empty);

		/// <summary>
		/// Cell that a Shift-click extends from. Plain clicks and Ctrl-clicks move it, Shift-clicks
		/// keep it, and a header click is clamped to cell 0 by SetTempItemTo.
		/// </summary>
		private DataTableItem tempItem;

		/// <summary>
		/// Raw ruler width as the view sets it. The getter hands out the rounded value.
		/// </summary>
		private double widthOfVerticalRuler;
		
		/// <summary>
		/// Key of the column that sort, align, fit-width and rename act on. Each of those does
		/// nothing while it is null or empty.
		/// </summary>
		private string lastSelectedColumnName;

		private string lastSelectedColumnCaption;

		/// <summary>
		/// Never null: the property setter turns null into an empty string.
		/// </summary>
		private string lastSortedColumnName = string.Empty;

		private string newColumnName;
		
		/// <summary>
		/// "ASC" or "DESC", written by SortAscending and SortDescending.
		/// </summary>
		private string lastDirectionSort = "ASC";

		/// <summary>
		/// Separator between values, shared by Copy, which writes it, and Paste, which splits on
		/// it. Both methods use the same character, so text copied here pastes back column by
		/// column.
		/// </summary>
		private string csvSeparator = "\t";

		/// <summary>
		/// Gates InsertNewRow, InsertNewColumnWnd, Paste and the column part of Delete. Assigning
		/// EnableTableManipulation also copies the value into the row-deletion flag.
		/// </summary>
		private bool enableTableManipulation;
		
		private bool enableRowDeletion;

		/// <summary>
		/// Needed on top of table manipulation before Delete removes whole columns.
		/// </summary>
		private bool enableColumnDeletion = true;

		/// <summary>
		/// Switches the colour column between 100 and 0 wide.
		/// </summary>
		private bool showAll;

		/// <summary>
		/// Row index passed to the access view by InsertNewRow. -1 is the starting value.
		/// </summary>
		private int indexOfInsertRow = -1;

		/// <summary>
		/// Column index for the next inserted column. -1 means unset, and InsertNewColumnWnd then
		/// picks one. InsertNewColumn and the closing of the insert dialog set it back to -1.
		/// </summary>
		private int indexOfInsertColumn = -1;

		/// <summary>
		/// Zoomed height change of the last row event, read by the view after "InsertRow",
		/// "DeleteRow" or a fit. For example, removing a 20-high row at zoom 1.5 stores -30.
		/// </summary>
		private double changedRowHeight;
		
		/// <summary>
		/// Zoomed width change of the last column event, read by the view after "InsertColumn",
		/// "DeleteColumn" or a fit. For example, removing an 80-wide column at zoom 1.5 stores
		/// -120.
		/// </summary>
		private double changedColumnWidth;

		private bool allTableIsSelected;
		
		/// <summary>
		/// Font used by ColumnFitToWidth and RowFitToHeight to measure text at size 10.
		/// </summary>
		private Typeface typeFace = new Typeface(ApplicationOptions.FontFamily);
		
		/// <summary>
		/// Name of the column whose view last raised a property change or was last added or
		/// removed.
		/// </summary>
		private string selectedColumn = string.Empty;

		/// <summary>
		/// Parallel to selectedRows: entry i holds the key string of row i in that list. Both lists
		/// are filled before a sort or filter rebuilds the row views and read right after.
		/// </summary>
		private List<string> selectedColumnsKey = new List<string>();
		
		/// <summary>
		/// DataRow objects of the rows that were selected before a sort or filter. They are matched
		/// by DataRow because row indices change when the rows are rebuilt.
		/// </summary>
		private List<DataRow> selectedRows = new List<DataRow>();
		
		private int previousColumnIndexForEdit = -1;
		
		private int previousRowIndexForEdit = -1;

		/// <summary>
		/// Cached result of the last GetFirstSelectedRow call, -1 when no row was selected.
		/// </summary>
		private int firstSelectedRow = -1;

		/// <summary>
		/// When false, the selection methods and Copy return without touching any state.
		/// </summary>
		private bool selectable = true;

		private bool showColumnRowHeader = true;

		/// <summary>
		/// One entry per condition line of the filter panel. ApplyFilter joins them in list order,
		/// using each later item's LogicalOperation as the joiner to the item before it.
		/// </summary>
		private ObservableCollection<DataTableFilterItem> filterItems = new ObservableCollection<DataTableFilterItem>();

		/// <summary>
		/// Starts empty. The Data setter adds one item each time it wires a TableDocument.
		/// </summary>
		private ObservableCollection<DataTableFilterItem> tableSortItems = new ObservableCollection<DataTableFilterItem>();

		/// <summary>
		/// Readable form of the applied filter built by ApplyFilter, for example "Width smaller
		/// '10'".
		/// </summary>
		private string filterString = string.Empty;

		/// <summary>
		/// Whether the filter panel's conditions are in force. Setting it through FilterIsApply
		/// also switches ControlsIsEnable to the opposite value.
		/// </summary>
		private bool filterIsApply;

		private bool controlsIsEnable = true;

		private double withOfColorColumn;

		/// <summary>
		/// Filter operator choices. Their values are the exact strings ApplyFilter compares
		/// against. ApplyFilter also knows "contains" and "not equal", which this list does not
		/// offer.
		/// </summary>
		private MetadataListItemCollection operatorCellListItems = new MetadataListItemCollection();

		/// <summary>
		/// Type of the next inserted column, kept in step with dataTypeListItem by the
		/// DataTypeListItem setter and by InsertNewColumnWnd.
		/// </summary>
		private DataType dataType;

		private MetadataListItemCollection dataTypeListItems = new MetadataListItemCollection();

		private MetadataListItem dataTypeListItem = new MetadataListItem();

		/// <summary>
		/// Default value of the next inserted column as typed by the user. InsertNewColumn parses
		/// it according to dataType.
		/// </summary>
		private string defaultValue = string.Empty;

		/// <summary>
		/// Multiplier applied to every width, height and font size handed to the view.
		/// </summary>
		private double zoom = 1;

        /// <summary>
        /// Sum of the IncreaseZoom and DecreaseZoom steps, kept so SetZoom100 can remove them while
        /// keeping the workspace part. For example, at zoom 1.2 two IncreaseZoom calls give zoom
        /// 1.4 and userZoom 0.2, and SetZoom100 returns to 1.2.
        /// </summary>
        private double userZoom;

        /// <summary>
        /// Workspace zoom option as last seen. Options_PropertyChanged adds the difference to a new
        /// value to zoom instead of overwriting zoom.
        /// </summary>
        private double workspaceZoom = 1;

        /// <summary>
        /// Unzoomed height that MinimumRowHeight scales. It is also the height change reported for
        /// a newly added row.
        /// </summary>
        private double minimumRowHeight = 20;

		/// <summary>
		/// Brush given to a column inserted through InsertColumn. InsertNewColumnWnd resets it to
		/// transparent.
		/// </summary>
		private SolidColorBrush columnColor = new SolidColorBrush(Colors.Transparent);

        /// <summary>
        /// Theme appearance the brushes were last announced for. ChangeThemeAppearance compares
        /// against it.
        /// </summary>
        private ThemeAppearance currentTheme;

        /// <summary>
        /// The one dialog window shared by the insert-column, sort, formula, delete-rows and rename
        /// dialogs. Each opener overwrites it, and the Close and Cancel methods close whichever
        /// dialog was opened last.
        /// </summary>
        private DataTableChangePropertyWindow changeDataTablePropertyWnd;

        private double headerRectangleDimension = 15.0;

		private List<string> selectedSourceDataItemsFromChart = new List<string>();

		/// <summary>
		/// Mirrors the document's IsEnabledEvents. While it is false, the handlers still update
		/// selection and sizes but raise no PropertyChanged, so a batch of document changes does
		/// not redraw the grid once per change.
		/// </summary>
		private bool enableEvents = true;

		private ChannelSetting colorSetting = new ChannelSetting();

	    private ChartSeriesGroupping dataSource;
	    
        private ChartTableSelection chartTableSelection;

	    private bool isGridContextMenuEnabled = true;

        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="DataGridViewModel"/> class.
		/// </summary>
		public DataGridViewModel()
		{
            // prevent design time issue
		    if (System.Windows.Application.Current != null)
		    {
                // Read only while an application object exists, so a designer can create the
                // model. Otherwise currentTheme keeps its default, and the first
                // ChangeThemeAppearance call will see a difference.
                currentTheme = ThemeManager.CurrentAppearance;
            }

			// Value and display text are the same operator keyword, which FilterItems carry into
			// ApplyFilter.
			this.operatorCellListItems.Add(new MetadataListItem("smaller", "smaller"));
			this.operatorCellListItems.Add(new MetadataListItem("equal", "equal"));
			this.operatorCellListItems.Add(new MetadataListItem("bigger", "bigger"));
			this.operatorCellListItems.Add(new MetadataListItem("between", "between"));
			this.operatorCellListItems.Add(new MetadataListItem("complete", "complete"));

			// Each value is a DataType member, so the DataTypeListItem setter can cast Value back
			// to DataType.
			this.dataTypeListItems.Add(new MetadataListItem(DataType.String, Localizer.Instance.GetString("DataTableInsertNewColumnControl_String", "String")));
			this.dataTypeListItems.Add(new MetadataListItem(DataType.Integer, Localizer.Instance.GetString("DataTableInsertNewColumnControl_Integer", "Integer")));
			this.dataTypeListItems.Add(new MetadataListItem(DataType.Double, Localizer.Instance.GetString("DataTableInsertNewColumnControl_Double", "Double")));

			// Goes through the property rather than the field, so the setter also sets dataType to
			// String and resets DefaultValue to an empty string.
			this.DataTypeListItem = this.dataTypeListItems[0];
		}

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        public object Data
		{
			get
			{
				return data;
			}

			set
			{
				// Detaches every handler from the previous document first.
				// UnregisterPropertyChangedEvents reads the old value of data, so it must run
				// before data is replaced.
				if (data != null)
				{
					UnregisterPropertyChangedEvents();
				}

				this.data = value;

				if (this.data != null)
				{
					// Only a TableDocument is wired. For any other value, the views, helper models
					// and subscriptions stay unset or keep their previous values.
					var table = this.data as TableDocument;
					if (table != null)
					{
						// Takes over the document's current event switch. Table_PropertyChanged
						// keeps it updated afterwards.
						enableEvents = table.IsEnabledEvents;

						table.DataChanged += Table_DataChanged;
						
						table.PropertyChanged += Table_PropertyChanged;

						table.Saving += Table_Saving;

						this.dataTableAccessView = table.AccessDataView;

						this.dataTableConfigView = table.TableConfigView;

						// A new table starts scrolled to the top-left with no visible rows
						// counted, until SetColPosition and SetRowPosition run again.
						colPositon = 0;
						rowPosition = 0;
						rowCount = 0;

						if (dataTableConfigView != null)
						{
							// Removing before adding keeps the handler from being attached twice
							// when the same config view is assigned again.
							dataTableConfigView.PropertyChanged -= DataTableConfigView_PropertyChanged;

							dataTableConfigView.PropertyChanged += DataTableConfigView_PropertyChanged;
						}

						if (dataTableConfigView != null && dataTableConfigView.Columns != null)
						{
							// Each column and row view raises PropertyChanged on its own, so each
							// one is hooked here. Items added later are hooked by
							// Columns_CollectionChanged and Rows_CollectionChanged.
							foreach (var c in dataTableConfigView.Columns)
							{
								c.PropertyChanged += DataTableColumnView_OnPropertyChange;
							}
						}

						if (dataTableConfigView != null && dataTableConfigView.Rows != null)
						{
							foreach (var r in dataTableConfigView.Rows)
							{
								r.PropertyChanged += DataTableRowView_PropertyChanged;
							}
						}

						if (this.dataTableAccessView != null)
						{
							this.dataTableAccessView.PropertyChanged -= DataTableAccessView_PropertyChanged;

							this.dataTableAccessView.PropertyChanged += DataTableAccessView_PropertyChanged;
						}

						// New helper view models for every document, because both are built around
						// this document's views.
						this.dataTableFormulaViewModel = new DataTableFormulaViewModel(this.dataTableConfigView);
						this.dataTableDeleteRowsViewModel = new DataTableDeleteRowsViewModel(this.dataTableConfigView, this.dataTableAccessView);

						// Keeps the per-item hooks, size deltas and selection strings in step when
						// rows or columns are added or removed.
						this.dataTableConfigView.Rows.CollectionChanged += Rows_CollectionChanged;
						this.dataTableConfigView.Columns.CollectionChanged += Columns_CollectionChanged;

						// Gives the sort dialog one starting item. The list is not cleared first,
						// so each new document adds another item.
						this.TableSortItems.Add(new DataTableFilterItem(this));

					    if (Options.Instance != null)
					    {
					        // Records the current workspace zoom as the base. Later option changes
					        // are applied as differences from it in Options_PropertyChanged.
					        workspaceZoom = Options.Instance.GetValue("WorkspaceZoom", 1.0);

					        Options.Instance.PropertyChanged += Options_PropertyChanged;
					    }

						// Tells the view that a new document is in place.
						OnPropertyChanged("TableDocument");
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the viewport.
		/// </summary>
		public Rect Viewport
		{
			get
			{
				return this.viewport;
			}

			set
			{
				this.viewport = value;

				OnPropertyChanged("Viewport");
			}
		}

        /// <summary>
        /// Gets the index of the first visible column.
        /// </summary>
        public int ColumnPositon
		{
		    get { return colPositon; }
		}

		/// <summary>
		/// Gets the count of visible columns.
		/// </summary>
		public int ColumnCount
		{
            get { return colCount; }
		}

		/// <summary>
		/// Gets the index of the first visible row.
		/// </summary>
		public int RowPositon
		{
		    get { return rowPosition; }
		}

		/// <summary>
		/// Gets the number of visible rows.
		/// </summary>
		public int RowsCount
		{
            get { return rowCount; }
		}

	    /// <summary>
	    /// Gets the color setting.
	    /// </summary>
        [Obsolete]
        public ChannelSetting ColorSetting 
	    {
	        get { return this.colorSetting; }
	    }

		/// <summary>
		/// Gets the start point.
		/// </summary>
		public Point StartPointForDrawing
		{
            get { return this.startPointForDrawing; }
        }

		/// <summary>
		/// Gets the selected column.
		/// </summary>
		public string SelectedColumn
		{
            get { return this.selectedColumn; }
		}

		/// <summary>
		/// Gets the operator cell list items.
		/// </summary>
		public MetadataListItemCollection OperatorCellListItems
		{
            get { return this.operatorCellListItems; }
        }

		/// <summary>
		/// Gets the type face.
		/// </summary>
		public Typeface TypeFace
		{
            get { return this.typeFace; }
        }

		/// <summary>
		/// Gets the font size.
		/// </summary>
		public double FontSize
		{
			get
			{
				// Scaled font size, for example 10 at zoom 1.5 gives 15.
				return Math.Round(fontSize * zoom);
			}
		}

		/// <summary>
		/// Gets the height of the header.
		/// </summary>
		public double HeaderHeight
		{
			get
			{
				// Reads the header height from the config view, so Data must have been set to a
				// TableDocument before this is read.
				return Math.Round(this.dataTableConfigView.HeaderHeight * zoom);
			}
		}

        public double MinimumRowHeight
        {
            get
            {
                // For example, 20 at zoom 1.25 gives 25. Rows_CollectionChanged reports this value
                // as the height of a new row.
                return Math.Round(minimumRowHeight * zoom);
            }
        }

		/// <summary>
		/// Gets the size of the ruler font.
		/// </summary>
		public double RulerFontSize 
	    {
	        get { return Math.Round(rulerFontSize * zoom); }
	    }

	    /// <summary>
		/// Gets the data table access view.
		/// </summary>
		public DataTableAccessView DataTableAccessView
		{
		    get { return dataTableAccessView; }
		}

        /// <summary>
        /// Gets the data table configuration view.
        /// </summary>
        public DataTableConfigView DataTableConfigView
		{
		    get { return dataTableConfigView; }
		}

        /// <summary>
        /// Gets the data table formula view model.
        /// </summary>
        public DataTableFormulaViewModel DataTableFormulaViewModel
		{
		    get { return dataTableFormulaViewModel; }
		}

        /// <summary>
        /// Gets the delete rows range view model.
        /// </summary>
        public DataTableDeleteRowsViewModel DataTableDeleteRowsViewModel
		{
		    get { return dataTableDeleteRowsViewModel; }
		}

        /// <summary>
        /// Gets or sets the column collection.
        /// </summary>
        public DataGridColumnCollection ColumnCollection
		{
            get { return this.columnCollection; }
            set { this.columnCollection = value; }
        }

		/// <summary>
		/// Gets or sets the horizontal line collection.
		/// </summary>
		public DataGridHorizontalLineCollection HorizontalLineCollection
		{
            get { return this.horizontalLineCollection; }
            set { this.horizontalLineCollection = value; }
        }

		/// <summary>
		/// Gets or sets the width of the vertical ruler.
		/// </summary>
		public double WidthOfVerticalRuler
		{
			get
			{
				// Rounded on read only; the stored value and the comparison in the setter use the
				// unrounded number.
				return Math.Round(this.widthOfVerticalRuler);
			}

			set
			{
				if (this.widthOfVerticalRuler != value)
				{
					this.widthOfVerticalRuler = value;

					OnPropertyChanged("WidthOfVerticalRuler");
				}
			}
		}

		/// <summary>
		/// Gets or sets name of the last sorted column.
		/// </summary>
		public string LastSortedColumnName
		{
			get
			{
				return this.lastSortedColumnName;
			}

			set
			{
				// A null name is stored as an empty string, so callers can compare without null
				// checks.
				if (value != null)
				{
					this.lastSortedColumnName = value;
				}
				else
				{
					this.lastSortedColumnName = string.Empty;
				}

				OnPropertyChanged("LastSortedColumnName");
			}
		}

		/// <summary>
		/// Gets or sets name of the last selected column.
		/// </summary>
		public string LastSelectedColumnName
		{
			get
			{
				return this.lastSelectedColumnName;
			}

		    set
		    {
		        // The caption is looked up in the config view by column key, so a name that is not
		        // a column key fails there. Setting null clears the caption as well.
		        this.lastSelectedColumnName = value;
		        if (this.lastSelectedColumnName != null)
		        {
		            this.LastSelectedColumnCaption = dataTableConfigView.Columns[this.lastSelectedColumnName].ColumnCaption;
		        }
		        else
		        {
		            this.LastSelectedColumnCaption = null;
		        }
		    }
		}

        /// <summary>
        /// Gets or sets the caption of the last selected column.
        /// </summary>
        public string LastSelectedColumnCaption
        {
            get { return this.lastSelectedColumnCaption; }
            set { this.lastSelectedColumnCaption = value; }
        }

        /// <summary>
        /// Gets or sets the new name of the column.
        /// </summary>
        public string NewColumnName
        {
            get { return this.newColumnName; }
            set { this.newColumnName = value; }
        }

		/// <summary>
		/// Gets or sets last direction of the sort.
		/// </summary>
		public string LastDirectionSort
		{
            get { return this.lastDirectionSort; }
            set { this.lastDirectionSort = value; }
        }

		/// <summary>
		/// Gets or sets a value indicating whether enable table manipulation.
		/// </summary>
		public bool EnableTableManipulation
		{
			get
			{
				return this.enableTableManipulation;
			}

			set
			{
				this.enableTableManipulation = value;

				// Row deletion follows table manipulation. To allow deleting rows without other
				// edits, set EnableRowDeletion after this property.
				EnableRowDeletion = value;

				OnPropertyChanged("EnableTableManipulation");
			}
		}

        /// <summary>
        /// Gets or sets a value indicating whether enable row deletion.
        /// </summary>
        public bool EnableRowDeletion
		{
			get
			{
				return this.enableRowDeletion;
			}

			set
			{
				this.enableRowDeletion = value;

				OnPropertyChanged("EnableRowDeletion");
			}
		}

        /// <summary>
        /// Gets or sets a value indicating whether enable column deletion.
        /// </summary>
        public bool EnableColumnDeletion
		{
			get
			{
				return this.enableColumnDeletion;
			}

			set
			{
				this.enableColumnDeletion = value;

				OnPropertyChanged("EnableColumnDeletion");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether show all.
		/// </summary>
		public bool ShowAll
		{
			get
			{
                return this.showAll;
            }

			set
			{
				if (value != this.showAll)
				{
					this.showAll = value;

					// Showing all gives the colour column a fixed width of 100, and hiding it
					// collapses it to 0.
					if (this.showAll)
					{
						WithOfColorColumn = 100.0;
					}
					else
					{
						WithOfColorColumn = 0.0;
					}

					OnPropertyChanged("ShowAll");
				}
			}
		}

		/// <summary>
		/// Gets or sets the index of the insert row.
		/// </summary>
		public int IndexOfInsertRow
		{
            get { return this.indexOfInsertRow; }
            set { this.indexOfInsertRow = value; }
        }

		/// <summary>
		/// Gets or sets the index of the insert column.
		/// </summary>
		public int IndexOfInsertColumn
		{
			get
			{
                return this.indexOfInsertColumn;
            }

			set
			{
				this.indexOfInsertColumn = value;
			}
		}

		/// <summary>
		/// Gets or sets the width of the changed column .
		/// </summary>
		public double ChangedColumnWidth
		{
			get
			{
				return changedColumnWidth;
			}

			set
			{
				changedColumnWidth = value;
			}
		}

		/// <summary>
		/// Gets or sets the height of the changed row.
		/// </summary>
		public double ChangedRowHeight
		{
			get
			{
				return changedRowHeight;
			}

			set
			{
				changedRowHeight = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether select all table.
		/// </summary>
		public bool SelectAllTable
		{
			get
			{
				// The getter returns the stored flag: the column scan only runs when the flag is
				// already false and only writes false.
				if (this.allTableIsSelected)
				{
                    return this.allTableIsSelected;
                }

				for (int selColIndex = 0; selColIndex < dataTableConfigView.GetColumnKeys().Count; selColIndex++)
				{
					if (dataTableConfigView.Columns[selColIndex].Select <= -1)
					{
						allTableIsSelected = false;

                        return this.allTableIsSelected;
                    }
				}

				return this.allTableIsSelected;
			}

			set
			{
				// The flag is stored even when selectable is false, although SelectAll and
				// DeselectAll then change nothing.
				this.allTableIsSelected = value;

				if (this.allTableIsSelected)
				{
					SelectAll();
				}
				else
				{
					DeselectAll();
				}

				OnPropertyChanged("SelectAllTable");
			}
		}
        /// <summary>
        /// Gets or sets a value indicating whether selectable.
        /// </summary>
        public bool Selectable
        {
            get { return this.selectable; }
            set { this.selectable = value; OnPropertyChanged("Selectable"); }
        }

		/// <summary>
		/// Gets or sets a value indicating whether show header columns and row captions.
		/// </summary>
		public bool ShowColumnRowHeader
		{
			get
			{
				return this.showColumnRowHeader;
            }

			set
			{
				this.showColumnRowHeader = value;

				this.OnPropertyChanged("ShowColumnRowHeader");
			}
        }

		/// <summary>
		/// Gets or sets the index of the previous column for edit.
		/// </summary>
		public int PreviousColumnIndexForEdit
		{
            get { return this.previousColumnIndexForEdit; }
            set { this.previousColumnIndexForEdit = value; }
        }

		/// <summary>
		/// Gets or sets the index of the previous row for edit.
		/// </summary>
		public int PreviousRowIndexForEdit
		{
            get { return this.previousRowIndexForEdit; }
            set { this.previousRowIndexForEdit = value; }
        }

		/// <summary>
		/// Gets or sets the filter items.
		/// </summary>
		public ObservableCollection<DataTableFilterItem> FilterItems 
        {
			get
			{
				return this.filterItems;
			}

			set
			{
				this.filterItems = value;

				OnPropertyChanged("FilterItems");
			}
		}

		/// <summary>
		/// Gets or sets the table sort items.
		/// </summary>
		public ObservableCollection<DataTableFilterItem> TableSortItems
		{
            get { return this.tableSortItems; }
            set { this.tableSortItems = value; }
        }

		/// <summary>
		/// Gets or sets the filter string.
		/// </summary>
		public string FilterString
		{
			get
			{
                return this.filterString;
			}

			set
			{
				this.filterString = value;

				OnPropertyChanged("FilterString");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether filter is apply.
		/// </summary>
		public bool FilterIsApply
		{
			get
			{
				return this.filterIsApply;
			}

			set
			{
				this.filterIsApply = value;

			    // Editing controls are switched off while a filter is applied and back on when it
			    // is removed.
			    this.ControlsIsEnable = !this.filterIsApply;

                this.OnPropertyChanged("FilterIsApply");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether controls is enable.
		/// </summary>
		public bool ControlsIsEnable 
		{
			get
			{
				return this.controlsIsEnable;
			}

			set
			{
				this.controlsIsEnable = value;

				OnPropertyChanged("ControlsIsEnable");
			}
		}

		/// <summary>
		/// Gets or sets the width of the color column.
		/// </summary>
		public double WithOfColorColumn
		{
			get
			{
				return withOfColorColumn;
			}

			set
			{
				// The change is announced only when the width really differs, which avoids a
				// relayout when ShowAll sets the same width again.
				if (withOfColorColumn != value)
				{
					this.withOfColorColumn = value;

					OnPropertyChanged("WithOfColorColumn");
				}
			}
		}

		/// <summary>
		/// Gets the height of the header rectangle dimension.
		/// </summary>
		public double HeaderRectangleDimension
		{
			// Edge length of the header squares, scaled by zoom and rounded.
			get { return Math.Round(headerRectangleDimension * zoom); }
		}

		/// <summary>
		/// Gets the data type list items.
		/// </summary>
		public MetadataListItemCollection DataTypeListItems 
        {
            get { return this.dataTypeListItems; }
        }

		/// <summary>
		/// Gets or sets the data type list item.
		/// </summary>
		public MetadataListItem DataTypeListItem 
        {
			get
			{
                return this.dataTypeListItem;
            }

			set
			{
				// A null selection is ignored, so the current type and default stay unchanged.
				if (value != null)
				{
					this.dataTypeListItem = value;
					this.dataType = (DataType)value.Value;
					// Also resets DefaultValue to "", "0" or "0.0" to suit the new type before the
					// change is announced.
					OnSelectionPropertyChanged("DataTypeListItem");
				}
			}
		}

	    /// <summary>
        /// Gets or sets the default value.
        /// </summary>
		public string DefaultValue 
        {
			get
			{
                return this.defaultValue;
            }

			set
			{
				this.defaultValue = value;

				OnPropertyChanged("DefaultValue");
			}
		}

		/// <summary>
		/// Gets or sets the type of the data.
		/// </summary>
		public DataType DataType {
            get { return this.dataType; }
            set { this.dataType = value; }
        }

		/// <summary>
		/// Gets or sets the color of the column.
		/// </summary>
		public SolidColorBrush ColumnColor
		{
			get
			{
                return this.columnColor;
            }

			set
			{
				this.columnColor = value;

				OnPropertyChanged("ColumnColor");
			}
		}

        /// <summary>
        /// Gets the text brush.
        /// </summary>
        public SolidColorBrush TextBrush
        {
            // Looked up in the application resources on every read, so after a theme change and
            // the "UpdateBrushes" notice the view gets the new theme's brush. This requires a
            // running application.
            get { return System.Windows.Application.Current.FindResource("DataGrid_StandardList_DefaultCell_Text_Case1") as SolidColorBrush; }
        }

        /// <summary>
        /// Gets the dark border lines pen.
        /// </summary>
        public Pen DarkBorderLinesPen
        {
            // A new one-unit pen is built from a theme resource on every read. The other pen
            // properties below work the same way.
            get { return new Pen(System.Windows.Application.Current.FindResource("DataGrid_StandardList_Layer1_Case1") as Brush, 1); }
        }

        /// <summary>
        /// Gets the light border lines pen.
        /// </summary>
        public Pen LightBorderLinesPen
        {
            get { return new Pen(System.Windows.Application.Current.FindResource("DataGrid_StandardList_Layer2_Case1") as Brush, 1); }
        }

        /// <summary>
        /// Gets the background brush.
        /// </summary>
        public SolidColorBrush BackgroundBrush
        {
            get { return System.Windows.Application.Current.FindResource("DataGrid_StandardList_DefaultCell_Layer4_Case1") as SolidColorBrush; }
        }

        /// <summary>
        /// Gets the cell selected background brush.
        /// </summary>
        public Brush CellSelectedBackground
        {
            get { return System.Windows.Application.Current.FindResource("DataGrid_StandardList_SelectedCell_Layer4_Case1") as Brush; }
        }

        /// <summary>
        /// Gets the cell selected new data source brush.
        /// </summary>
        public SolidColorBrush CellSelectedNewDataSource
        {
            get { return System.Windows.Application.Current.FindResource("DataGrid_SelectableList_SelectedText_Layer4_Case1") as SolidColorBrush; }
        }

        /// <summary>
        /// Gets the lines pen.
        /// </summary>
        public Pen LinesPen
        {
            get { return new Pen(System.Windows.Application.Current.FindResource("DataGrid_SelectableList_Layer9_Case1") as Brush, 1); }
        }

        /// <summary>
        /// Gets the headers lines separator pen.
        /// </summary>
        public Pen HeadersLinesSeparatorPen
        {
            get { return new Pen(System.Windows.Application.Current.FindResource("DataGrid_SelectableList_Layer8_Case1") as Brush, 1); }
        }

        /// <summary>
        /// Gets the horizontal headers cell brush.
        /// </summary>
        public LinearGradientBrush HorizontalHeadersCellBrush
        {
            get { return System.Windows.Application.Current.FindResource("DataGrid_SelectableList_Inactive_Layer10_Case1") as LinearGradientBrush; }
        }

        /// <summary>
        /// Gets the vertical headers cell brush.
        /// </summary>
        public LinearGradientBrush VerticalHeadersCellBrush
        {
            get { return System.Windows.Application.Current.FindResource("DataGrid_SelectableList_InactiveVertical_Layer10_Case1") as LinearGradientBrush; }
        }

        /// <summary>
        /// Gets the horizontal headers cell brush selected.
        /// </summary>
        public LinearGradientBrush HorizontalHeadersCellBrushSelected
        {
            get { return System.Windows.Application.Current.FindResource("DataGrid_SelectableList_Active_Layer10_Case1") as LinearGradientBrush; }
        }

        /// <summary>
        /// Gets the vertical headers cell brush selected.
        /// </summary>
        public LinearGradientBrush VerticalHeadersCellBrushSelected
        {
            get { return System.Windows.Application.Current.FindResource("DataGrid_SelectableList_ActiveVertical_Layer10_Case1") as LinearGradientBrush; }
        }

		/// <summary>
		/// Gets or sets the data source.
		/// </summary>
		public ChartSeriesGroupping DataSource
		{
			get
			{
				return this.dataSource;
			}

			set
			{
				this.dataSource = value;

				OnPropertyChanged("DataSource");
			}
		}

		/// <summary>
		/// Gets or sets the selected data items from chart.
		/// </summary>
		public List<string> SelectedSourceDataItemsFromChart
		{
            get { return this.selectedSourceDataItemsFromChart; }

			set
			{
				this.selectedSourceDataItemsFromChart = value;

				OnPropertyChanged("SelectedDataItemsFromChart");
			}
		}

        /// <summary>
        /// Gets or sets the chart table selection.
        /// </summary>
        public ChartTableSelection ChartTableSelection
		{
            get { return this.chartTableSelection; }
            set { this.chartTableSelection = value; }
        }

		/// <summary>
		/// Gets or sets the zoom.
		/// </summary>
		public double Zoom
		{
			get
			{
                return this.zoom;
			}

			set
			{
				// No limits are checked here; DecreaseZoom keeps the lower limit. Only Zoom and
				// HeaderHeight are announced, so the view must re-read FontSize, MinimumRowHeight
				// and the other scaled values itself after a Zoom change.
				zoom = value;

				OnPropertyChanged("Zoom");

                this.OnPropertyChanged("HeaderHeight");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether is grid context menu enabled.
		/// </summary>
		public bool IsGridContextMenuEnabled
		{
            get { return this.isGridContextMenuEnabled; }

			set
			{
				if (this.isGridContextMenuEnabled != value)
				{
					this.isGridContextMenuEnabled = value;
					OnPropertyChanged("IsGridContextMenuEnabled");
				}
			}
		}

	    #endregion

	    #region Methods
	    /// <summary>
	    /// Disposes the model.
	    /// </summary>
	    public void DisposeViewModel()
	    {
	        // Removes all subscriptions and also disposes both document views.
	        UnregisterPropertyChangedEvents();
	    }

        /// <summary>
		/// Registers the property changed events.
		/// </summary>
		public void RegisterPropertyChangedEvents()
		{
			// Adds handlers without removing them first, so it must only follow
			// UnregisterPropertyChangedEvents. Two calls in a row would attach every handler
			// twice.
			var table = data as TableDocument;
			if (table != null)
			{
				table.DataChanged += Table_DataChanged;

				table.PropertyChanged += Table_PropertyChanged;

				table.Saving += Table_Saving;
			}

			if (dataTableConfigView != null)
			{
				dataTableConfigView.PropertyChanged += DataTableConfigView_PropertyChanged;
			}

			if (dataTableConfigView != null && dataTableConfigView.Columns != null)
			{
				foreach (var c in dataTableConfigView.Columns)
				{
					c.PropertyChanged += DataTableColumnView_OnPropertyChange;
				}
			}

			if (dataTableConfigView != null && dataTableConfigView.Rows != null)
			{
				foreach (var r in dataTableConfigView.Rows)
				{
					r.PropertyChanged += DataTableRowView_PropertyChanged;
				}
			}

			if (this.dataTableAccessView != null)
			{
				this.dataTableAccessView.PropertyChanged += DataTableAccessView_PropertyChanged;
			}

            // Uses the config view without a null check, so Data must already hold a
            // TableDocument.
            this.dataTableConfigView.Rows.CollectionChanged += Rows_CollectionChanged;
            this.dataTableConfigView.Columns.CollectionChanged += Columns_CollectionChanged;

			if (Options.Instance != null)
			{
				Options.Instance.PropertyChanged += Options_PropertyChanged;
			}

			// The access view re-attaches its own internal handlers, matching the DisposeViewModel
			// call made during unregistering.
			dataTableAccessView.RegisterPropertyChangedEvents();
		}

        /// <summary>
        /// Unregisters the property changed events.
        /// </summary>
        public void UnregisterPropertyChangedEvents()
		{
			// The cast result is used without a check, so data must be a TableDocument when this
			// runs.
			var table = data as TableDocument;

			table.DataChanged -= Table_DataChanged;

			table.PropertyChanged -= Table_PropertyChanged;

			table.Saving -= Table_Saving;

			if (dataTableConfigView != null)
			{
				dataTableConfigView.PropertyChanged -= DataTableConfigView_PropertyChanged;
			}

			if (dataTableConfigView != null && dataTableConfigView.Columns != null)
			{
				foreach (var c in dataTableConfigView.Columns)
				{
					c.PropertyChanged -= DataTableColumnView_OnPropertyChange;
				}
			}

			if (dataTableConfigView != null && dataTableConfigView.Rows != null)
			{
				foreach (var r in dataTableConfigView.Rows)
				{
					r.PropertyChanged -= DataTableRowView_PropertyChanged;
				}
			}

			if (this.dataTableAccessView != null)
			{
				this.dataTableAccessView.PropertyChanged -= DataTableAccessView_PropertyChanged;
			}

            this.dataTableConfigView.Rows.CollectionChanged -= Rows_CollectionChanged;
            this.dataTableConfigView.Columns.CollectionChanged -= Columns_CollectionChanged;

			if (Options.Instance != null)
			{
				Options.Instance.PropertyChanged -= Options_PropertyChanged;
			}

			// Both views release their own subscriptions here. RegisterPropertyChangedEvents
			// restores the access view's handlers through its own register method.
			dataTableAccessView.DisposeViewModel();
			dataTableConfigView.DisposeViewModel();
		}

		/// <summary>
		/// Sets the index of the column position.
		/// </summary>
		/// <param name="x">The x-coordinate.</param>
		/// <param name="viewerWidth">The width of the viewer.</param>
		public void SetColPosition(double x, double viewerWidth)
		{
			int col;

			int counter = 0;

			double colPosValue = 0;

			// Adds the zoomed widths of visible columns until the running total passes x. The loop
			// leaves col one past the column that contains x. Hidden columns add nothing but are
			// still counted by index.
			for (col = 0; col < dataTableConfigView.Columns.Count; col++)
			{
				if (colPosValue > x)
				{
                    break;
                }

				if (dataTableConfigView.Columns[col].Visible == Visibility.Visible)
				{
                    colPosValue += this.GetColumnWidth(col);   
				}
			}

			// A total of 0 means the table has no columns or every column is hidden, so nothing is
			// visible.
			if (colPosValue == 0)
			{
				this.colCount = 0;
				this.colPositon = 0;
				this.startPointForDrawing.X = 0;
			    return;
			}

			// For example, with widths 50, 60 and 70, x = 70 and a viewer 100 wide, the total
			// reaches 110 at column 1. colPositon becomes 1 and the drawing start X becomes 110 -
			// 60 = 50.
			this.colPositon = col - 1;
			this.startPointForDrawing.X = colPosValue - this.GetColumnWidth(col - 1);

		    int colPosHelp = colPositon + 1;

			// Removes the part of the first column that lies right of x. In the example, 110 - 70
			// = 40 leaves 60 of viewer width.
			viewerWidth -= colPosValue - x;

			// Counts further visible columns until the remaining width goes negative. In the
			// example, column 2 (70 wide) drives 60 to -10, so counter is 1 and colCount becomes
			// 2, the first column included.
			for (; colPosHelp < dataTableConfigView.Columns.Count; colPosHelp++)
			{
				if (!(viewerWidth >= 0))
				{
                    break;
                }

				if (dataTableConfigView.Columns[colPosHelp].Visible == Visibility.Visible)
				{
					viewerWidth -= this.GetColumnWidth(colPosHelp);

					counter += 1;
				}
			}

			this.colCount = counter + 1;
		}

        /// <summary>
        /// Sets the index of the row position.
        /// </summary>
        /// <param name="y">The y-coordinate.</param>
        /// <param name="viewerHeight">Height of the viewer.</param>
        public void SetRowPosition(double y, double viewerHeight)
		{
			int row;

			int counter = 0;

			double rowPosValue = 0;

			// Same walk as SetColPosition, but rows have no visibility flag, so every row adds its
			// zoomed height.
			for (row = 0; row < dataTableConfigView.Rows.Count; row++)
			{
				if (rowPosValue > y)
				{
                    break;
                }

				rowPosValue += this.GetRowHeight(row);
			}

			if (rowPosValue == 0)
			{
				this.rowCount = 0;
				this.rowPosition = 0;
				this.startPointForDrawing.Y = 0;
			    return;
			}

			// For example, with rows 20 high, y = 45 and a viewer 50 high, the total passes 45 at
			// 60 after row 2. rowPosition becomes 2 and the drawing start Y becomes 40.
			this.rowPosition = row - 1;
			this.startPointForDrawing.Y = rowPosValue - this.GetRowHeight(row - 1);

		    int rowPosHelp = this.rowPosition + 1;

			// Takes off the 15 units of row 2 below y, leaving 35. Rows 3 and 4 then bring it to
			// -5, so rowCount is 3 and rows 2 to 4 are drawn.
			viewerHeight -= rowPosValue - y;

			for (; rowPosHelp < dataTableConfigView.Rows.Count; rowPosHelp++)
			{
			    if (!(viewerHeight >= 0))
			    {
			        break;
			    }

			    viewerHeight -= this.GetRowHeight(rowPosHelp);

			    counter += 1;
			}

			this.rowCount = counter + 1;
		}

        /// <summary>
		/// Calculates the position of the row.
		/// </summary>
		/// <param name="rowIndex">Index of the row.</param>
		/// <returns></returns>
        public double CalculateRowPosition(int rowIndex)
		{
			int row;

			double rowPosValue = 0;

			// rowIndex counts from 1: the result is the sum of the zoomed heights of the rows
			// before it. For example, 3 sums rows 0 and 1. Values outside 1 to the row count give
			// 0.
			if (rowIndex >= 1 && rowIndex <= this.dataTableConfigView.Rows.Count)
		    {
		        for (row = 0; row < (rowIndex - 1); row++)
		        {
		            rowPosValue += this.GetRowHeight(row);
		        }
		    }
			else
			{
			    return 0;
			}

		    return rowPosValue;
		}

        /// <summary>
		/// Determines if whole rows are selected.
		/// </summary>
		/// <returns>List of row keys or null when a whole row is not selected yet</returns>
        public List<int> WholeRowsSelected()
		{
			List<int> indexRows = new List<int>();
			// A row counts as whole when its number of selected keys equals the number of visible
			// columns, so hidden columns do not need to be selected.
			int countOfSelectedColumns = dataTableConfigView.GetVisibleColumnsCount();

			for (int i = 0; i < dataTableConfigView.Rows.Count; i++)
			{
				if (dataTableConfigView.Rows[i].IsAnyColumnSelected)
				{
					List<string> selectedColumnsInRow = dataTableConfigView.Rows[i].GetSelectedColumns();
					if (selectedColumnsInRow != null && selectedColumnsInRow.Count == countOfSelectedColumns)
					{
						indexRows.Add(i);
					}
				}
			}

			// Returns an empty list, not null, when no row is wholly selected.
			return indexRows;
		}

		/// <summary>
		/// Determines if whole columns are selected.
		/// </summary>
		/// <returns>List of column keys or null when a whole column is not selected yet</returns>
		public List<string> WholeColumnsSelected()
		{
			List<string> nameOfColumns = new List<string>();
			// A column's Select counter holds its number of selected cells minus one (SelectAll
			// sets Rows.Count - 1, DeselectAll sets -1), so equality with Rows.Count - 1 means
			// every row is selected. For example, 5 rows all selected give a counter of 4.
			int countOfSelectedRows = dataTableConfigView.Rows.Count - 1;

			for (int i = 0; i < dataTableConfigView.Columns.Count; i++)
			{
				if (dataTableConfigView.Columns[i].Select == countOfSelectedRows)
				{
					nameOfColumns.Add(dataTableConfigView.Columns[i].ColumnName);
				}
			}

			return nameOfColumns;
		}

        /// <summary>
		/// Calculates the selected items.
		/// </summary>
		/// <param name="column">The column.</param>
		/// <param name="row">The row.</param>
		/// <param name="columnName">Name of the column.</param>
		/// <param name="selectWhileMoving">if set to <c>true</c> [select while moving].</param>
        public void CalculateSelectedItems(int column, int row, string columnName, ref bool selectWhileMoving)
		{
			// Clicks are ignored when selection is switched off or the table has no rows.
			if (!this.selectable || dataTableConfigView.Rows.Count == 0)
			{
				return;
			}

			// The snapshot is rebuilt for each click. The branches below decide whether it holds
			// the old selection (Ctrl-click, corner click) or stays empty.
			selectionStock.Clear();

            // A click on a header arrives with -1 for the column or the row. Those values decide
            // the branch here and in UpdateSelection.
            this.selectionFirstBoundary = new DataTableItem(column, row, columnName);
			if (selectionFirstBoundary != null)
			{
				// Corner cell: the old selection is saved, the whole table is selected, and
				// dragging is switched off because everything is already covered.
				if (selectionFirstBoundary.Column == -1 && selectionFirstBoundary.Row == -1)
				{
					// add previous selected elements to the stock
					for (int rowIndex = 0; rowIndex < this.dataTableConfigView.Rows.Count; rowIndex++)
					{
						if (dataTableConfigView.Rows[rowIndex].IsAnyColumnSelected)
						{
							// Each saved item keeps the row's whole key string, so SelectItems can
							// write it back unchanged.
							selectionStock.Add(new DataTableItem(rowIndex, this.dataTableConfigView.Rows[rowIndex].SelectedColumnKeys));
						}
					}

					// set temp item
					tempItem = new DataTableItem(0, 0, string.Empty);
					// Cleared through the ref parameter so the caller does not extend the
					// select-all by dragging.
					selectWhileMoving = false;

					// and select all items (from the bottom right corner to the top left)
					SelectAll();

					// set selectionSecondBoundary
					this.selectionSecondBoundary = new DataTableItem(this.dataTableConfigView.Columns.Count - 1, DataTableAccessView.RowCount - 1, this.dataTableConfigView.Columns[dataTableConfigView.Columns.Count - 1].ColumnName);
				}
				else if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
				{
					// add previous selected elements to the stock
					for (int rowIndex = 0; rowIndex < this.dataTableConfigView.Rows.Count; rowIndex++)
					{
						// With Ctrl held, the existing selection goes into the snapshot.
						// SelectItems restores it and toggles the clicked cell on or off on top of
						// it.
						if (this.dataTableConfigView.Rows[rowIndex].IsAnyColumnSelected)
						{
							selectionStock.Add(new DataTableItem(rowIndex, this.dataTableConfigView.Rows[rowIndex].SelectedColumnKeys));
						}
					}

					// update temp item
					tempItem = SetTempItemTo(selectionFirstBoundary);

					// set next selected item
					SelectAllTable = false;
					// Anchor and end are the same cell, so only that cell or header line is
					// toggled.
					UpdateSelection(selectionFirstBoundary, selectionFirstBoundary);

					// set selectionSecondBoundary
					selectionSecondBoundary = SetSelectionSecondBoundary(selectionFirstBoundary);
				}
				else if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
				{
					// Shift: the snapshot and the visible selection are cleared, so only the range
					// from the click to the earlier anchor in tempItem remains.
					selectionStock.Clear();
					ClearSelectedItemsAndBoundsList();

					// With no earlier anchor, the click itself becomes the anchor and the range is
					// that single cell.
					if (tempItem == null)
					{
						tempItem = SetTempItemTo(selectionFirstBoundary);
					}

					selectWhileMoving = false;
					SelectAllTable = false;

					// The clicked cell is the first boundary and the remembered anchor the second.
					// tempItem is not moved, so repeated Shift-clicks all extend from the same
					// anchor.
					UpdateSelection(selectionFirstBoundary, tempItem);

					selectionSecondBoundary = SetSelectionSecondBoundary(tempItem);
				}
				else
				{
					// Plain click: everything is cleared, and the clicked cell or header becomes
					// both the new selection and the anchor for later Shift-clicks and drags.
					selectionStock.Clear();

					SelectAllTable = false;
					ClearSelectedItemsAndBoundsList();

					// update temp item
					tempItem = SetTempItemTo(selectionFirstBoundary);
					UpdateSelection(selectionFirstBoundary, selectionFirstBoundary);

					// set selectionSecondBoundary
					this.selectionSecondBoundary = SetSelectionSecondBoundary(selectionFirstBoundary);
				}
			}

			// One notice after any branch lets the view redraw the selection.
			OnPropertyChanged("SelectedItems");
		}

        /// <summary>
        /// Selects the rows.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <param name="rows">The rows.</param>
        /// <param name="columnName">Name of the column.</param>
        public void SelectRows(int column, IList<int> rows, string columnName)
		{
			// Returns without changes for an empty or null row list, for disabled selection, for a
			// missing config view or for an empty table.
			if (rows == null || rows.Count < 1 || !selectable || this.dataTableConfigView == null || this.dataTableConfigView.Rows.Count == 0)
			{
				return;
			}

			selectionStock.Clear();

			// set selectionFirstBoundary
			selectionFirstBoundary = new DataTableItem(column, rows[0], columnName);

			// update selection
			UpdateSelection(selectionFirstBoundary, selectionFirstBoundary);

			// select rows
			foreach (int row in rows)
			{
				// Every listed row gets the first row's key string, so all of them show the same
				// selected columns. The first row must be listed, because its string is the one
				// being copied.
				this.dataTableConfigView.Rows[row].SelectedColumnKeys = this.dataTableConfigView.Rows[rows[0]].SelectedColumnKeys;
			}

			OnPropertyChanged("SelectedItems");
		}

        /// <summary>
		/// Selects all table content.
		/// </summary>
		public void SelectAll()
		{
			if (!selectable)
			{
				return;
			}

			// The key string starts and ends with the delimiter and has one between keys, so for
			// keys A and B every row gets "::!!A::!!B::!!". A search for "::!!A::!!" therefore
			// finds exactly one key.
			string listOfSelColumns = "::!!";
			string splitChars = "::!!";

			int count = dataTableConfigView.Rows.Count;
			for (int colAll = 0; colAll < dataTableConfigView.GetColumnKeys().Count; colAll++)
			{
				listOfSelColumns += dataTableConfigView.GetColumnKeys()[colAll].ToString() + splitChars;
				// The counter is set to Rows.Count - 1, the value WholeColumnsSelected reads as a
				// fully selected column. GetColumnKeys and Columns are read by the same index, so
				// both must list columns in the same order.
				dataTableConfigView.Columns[colAll].Select = count - 1;
			}

			for (int rowsAll = 0; rowsAll < dataTableConfigView.Rows.Count; rowsAll++)
			{
				dataTableConfigView.Rows[rowsAll].SelectedColumnKeys = listOfSelColumns;
			}
			
			OnPropertyChanged("SelectedItems");
		}

		/// <summary>
		/// Deselects all table content.
		/// </summary>
		public void DeselectAll()
		{
			if (!this.selectable || dataTableConfigView == null)
			{
				return;
			}

			for (int row = 0; row < dataTableConfigView.Rows.Count; row++)
			{
				// An empty key string together with a counter of -1 is the "nothing selected"
				// state tested by IsAnyColumnSelected and Select >= 0.
				dataTableConfigView.Rows[row].SelectedColumnKeys = string.Empty;
			}

			for (int col = 0; col < dataTableConfigView.Columns.Count; col++)
			{
				dataTableConfigView.Columns[col].Select = -1;
			}

			OnPropertyChanged("SelectedItems");
		}

		/// <summary>
		/// Updates the selection on moving.
		/// </summary>
		/// <param name="secondBoundary">The second boundary.</param>
		/// <param name="selectWhileMoving">if set to <c>true</c> [select while moving].</param>
		public void UpdateSelectionOnMoving(DataTableItem secondBoundary, bool selectWhileMoving)
		{
			if (!this.selectable)
			{
				return;
			}

			// A null end point drops the anchor, so further mouse moves do nothing until the next
			// click sets a new anchor.
			if (secondBoundary == null)
			{
				selectionFirstBoundary = null;

				return;
			}

			if (this.selectionFirstBoundary != null)
			{
				if (selectWhileMoving)
				{
					var ctrlStateLeft = Keyboard.GetKeyStates(Key.LeftCtrl);
					var ctrlStateRight = Keyboard.GetKeyStates(Key.RightCtrl);

					// Without Ctrl the old selection is cleared, and the drag shows only the
					// rectangle from the anchor to the pointer. With Ctrl the snapshot from the
					// click is kept and the rectangle is added to it.
					var ctrlIsPressed = (ctrlStateLeft & KeyStates.Down) > 0 ||
										(ctrlStateRight & KeyStates.Down) > 0;
					if (!ctrlIsPressed)
					{
						DeselectAll();
					}

					if (secondBoundary != null)
					{
						UpdateSelection(selectionFirstBoundary, secondBoundary);
					}

					// The pointer may be outside the table while dragging, so the stored corner is
					// clamped to the last row and column.
					secondBoundary = SetSelectionSecondBoundary(secondBoundary);

					if (secondBoundary != null)
					{
						selectionSecondBoundary = secondBoundary;
					}
				}
			}
		}

        /// <summary>
        /// Gets the width of the column.
        /// </summary>
        /// <param name="columnKey">The column key.</param>
        /// <returns></returns>
        public double GetColumnWidth(string columnKey)
        {
            // Returns the stored width times zoom. The config view keeps unzoomed widths, as
            // ColumnFitToWidth shows by storing the width before zooming.
            return dataTableConfigView.Columns[columnKey].ColumnWidth * this.zoom;
        }

        /// <summary>
        /// Gets the width of the column.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        public double GetColumnWidth(int index)
        {
            // Addresses Columns by position, hidden columns included, which is how SetColPosition
            // walks them.
            return dataTableConfigView.Columns[index].ColumnWidth * this.zoom;
        }

		/// <summary>
		/// Gets the height of the row.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <returns></returns>
		public double GetRowHeight(int index)
        {
            // An index at or past the end, or any index in an empty table, gives 0 instead of
            // failing.
            if (dataTableConfigView.Rows.Count > 0 && index < dataTableConfigView.Rows.Count)
            {
                return dataTableConfigView.Rows[index].Height * this.zoom;
            }
            
            return 0;
        }

        /// <summary>
		/// Gets the first selected row.
		/// </summary>
		/// <returns></returns>
        public int GetFirstSelectedRow()
		{
			this.firstSelectedRow = -1;

			// First row, top to bottom, whose key string selects any column. Paste uses it as the
			// target row.
			for (int r = 0; r < dataTableConfigView.Rows.Count; r++)
			{
				if (dataTableConfigView.Rows[r].IsAnyColumnSelected)
				{
					this.firstSelectedRow = r;

					break;
				}
			}

			return firstSelectedRow;
		}

        /// <summary>
		/// Gets the first selected column.
		/// </summary>
		/// <returns></returns>
        public string GetFirstSelectedColumn()
		{
			for (int c = 0; c < dataTableConfigView.Columns.Count; c++)
			{
				// Lowest column index whose counter is 0 or more, meaning at least one of its
				// cells is selected. Returns null when none is.
				if (dataTableConfigView.Columns[c].Select >= 0)
				{
					return dataTableConfigView.Columns[c].ColumnName;
				}
			}

			return null;
		}

        /// <summary>
		/// Sorts the selected column in ascending order.
		/// </summary>
		public void SortAscending()
		{
			if (!string.IsNullOrEmpty(lastSelectedColumnName))
			{
                // Writes a sort expression in DataView form, for example "Width ASC".
                // DataTableAccessView_PropertyChanged then rebuilds the rows and carries the
                // selection over.
                this.DataTableAccessView.Sort = this.lastSelectedColumnName + " ASC";
				this.lastDirectionSort = "ASC";
				// Set through the property so that the sorted-column marker is announced.
				this.LastSortedColumnName = this.lastSelectedColumnName;
			}
		}

		/// <summary>
		/// Sorts the selected column in descending order.
		/// </summary>
		public void SortDescending()
		{
			if (!string.IsNullOrEmpty(lastSelectedColumnName))
			{
                this.DataTableAccessView.Sort = this.lastSelectedColumnName + " DESC";
				this.lastDirectionSort = "DESC";
				this.LastSortedColumnName = this.lastSelectedColumnName;
			}
		}

		/// <summary>
		/// Inserts the new row.
		/// </summary>
		public void InsertNewRow()
		{
			if (!enableTableManipulation)
			{
                return;
            }

			// The access view inserts at indexOfInsertRow, which nothing in this model changes
			// from its starting value of -1.
			this.dataTableAccessView.InsertNewRow(this.indexOfInsertRow);
		}

		/// <summary>
		/// Adds the new column.
		/// </summary>
		public void InsertNewColumn()
		{
			bool inputIsValid = false;

			Type type = null;

			// Captions must be unique. On a duplicate, an error goes to the event log and the
			// method returns before closing, so the dialog stays open for a new name.
			if (dataTableAccessView.HasColumnCaption(this.newColumnName))
			{
				string messageText = Localizer.Instance.GetString("DataGridViewModel_WrongNewColumnNameCaption", "Error during insert new column!");

				string messageCaption = Localizer.Instance.GetString("DataGridViewModel_WrongNewColumnNameText", "Column name already exists! Please enter a new name!");

				UserInformation info = new UserInformation();
				info.MessageType = UserInformationType.Error;
				info.Title = messageText;
				info.Message = messageCaption;

				LocalEventLog.Instance.Add(info);

				return;
			}

			if(this.dataType == DataType.Double)
			{
				type = typeof(double);

				if (!string.IsNullOrEmpty(this.defaultValue))
				{
					double defValue;

					// double.TryParse uses the current culture, so the decimal separator the user
					// must type follows the system settings.
					inputIsValid = double.TryParse(this.defaultValue, out defValue);

                    if (inputIsValid)
                    {
						InsertColumn(this.indexOfInsertColumn, null, type, defValue, this.newColumnName);
                    }
				}
			}
			else if (this.dataType == DataType.Integer)
			{
				type = typeof(int);

				if (!string.IsNullOrEmpty(this.defaultValue))
				{
					double defValue;

					// Integer defaults are parsed as double first, so "2.6" is accepted.
					// Convert.ToInt32 then rounds half to even, so "2.5" gives 2 and "3.5" gives
					// 4, and a value outside the int range throws OverflowException.
					inputIsValid = double.TryParse(this.defaultValue, out defValue);

					if (inputIsValid)
					{
						int intDefValue = Convert.ToInt32(defValue);

						InsertColumn(this.indexOfInsertColumn, null, type, intDefValue, this.newColumnName);
					}
				}
			}
			else if (this.dataType == DataType.String)
			{
				type = typeof(string);

				// For text columns any non-null default counts as valid, the empty string
				// included.
				if (this.defaultValue != null)
				{
					inputIsValid = true;

					InsertColumn(this.indexOfInsertColumn, null, type, this.defaultValue, this.newColumnName);
				}
			}

			// An empty or unparsable default still inserts the column, with a null default value,
			// so a bad default never blocks the insert.
			if (!inputIsValid)
			{
                InsertColumn(this.indexOfInsertColumn, null, type, null, this.newColumnName);
			}

		    // Unset again, so the next dialog picks its position afresh.
		    this.indexOfInsertColumn = -1;

            // The window field must hold the insert dialog opened by InsertNewColumnWnd.
            this.changeDataTablePropertyWnd.Close();
		}

        /// <summary>
        /// Insert new formula column.
        /// </summary>
        /// <param name="columnCaption">The column caption.</param>
        /// <param name="values">The values.</param>
        /// <param name="indexOfNewColumn">Index of the new column.</param>
        /// <param name="columnExpression">The column expression.</param>
        public void InsertNewCalculatedColumn(string columnCaption, List<object> values, int indexOfNewColumn, string columnExpression)
        {
            InsertColumn(indexOfNewColumn, values, null, null, columnCaption, columnExpression);
        }

		/// <summary>
		/// Updates the calculated column.
		/// </summary>
		/// <param name="columnKey">The column key.</param>
		/// <param name="newIndexOfColumn">New index of column.</param>
		/// <param name="values">The values.</param>
		/// <param name="columnExpression">The column expression.</param>
		public void UpdateCalculatedColumn(string columnKey, int newIndexOfColumn, List<object> values, string columnExpression)
		{
			var column = this.dataTableAccessView.UpdateColumn(columnKey, newIndexOfColumn, values);

			if (column != null)
			{
				this.dataTableConfigView.Columns[column.ColumnName].ColumnExpression = columnExpression;

				this.dataTableAccessView.RaiseDataChanged();
			}
		}

		/// <summary>
		/// Closes insert new column pop up window.
		/// </summary>
		public void CancelInsertNewColumn()
		{
            this.changeDataTablePropertyWnd.Close();
        }

		/// <summary>
		/// Opens a window for inserting a new column.
		/// </summary>
		public void InsertNewColumnWnd()
		{
			if (!this.enableTableManipulation)
			{
				return;
            }

			// The shared dialog window is fetched and its Closed handler attached. That handler
			// resets the insert index if the dialog is closed without inserting and then detaches
			// itself.
			this.changeDataTablePropertyWnd = (DataTableChangePropertyWindow)WindowManager.GetWindow("TableChangePropertyWindow");

			if (this.changeDataTablePropertyWnd != null)
			{
				this.changeDataTablePropertyWnd.Closed += ChangeDataTablePropertyWnd_Closed;
				this.changeDataTablePropertyWnd.Title = Localizer.Instance.GetString("DataTableInsertNewColumnControl_Title", "Insert new column");
				this.changeDataTablePropertyWnd.ResizeMode = ResizeMode.NoResize;
				// Default position: right after the first column that has any selected cell,
				// otherwise at the end. For example, a selection in column 2 gives index 3, and no
				// selection gives Columns.Count.
				if (this.indexOfInsertColumn == -1)
				{
					this.indexOfInsertColumn = this.dataTableConfigView.Columns.Count;
					for (int colIndex = 0; colIndex < this.dataTableConfigView.Columns.Count; colIndex++)
					{
						if (this.dataTableConfigView.Columns[colIndex].Select > -1)
						{
							this.indexOfInsertColumn = colIndex + 1;

							break;
						}
					}
				}

				// The dialog fields are reset through the backing fields, so no change notices
				// fire before the dialog is built. The type goes back to the first list entry,
				// String, and dataType is set to match.
				newColumnName = string.Empty;

				this.dataTypeListItem = this.dataTypeListItems[0];
				this.dataType = (DataType)this.dataTypeListItem.Value;

				defaultValue = string.Empty;

				this.columnColor = Brushes.Transparent;

				DataTableInsertNewColumnControl content = new DataTableInsertNewColumnControl();

				content.DataContext = this;

				// The Uid carries the insert position, for example
				// "DataGrid_3_InsertNewColumnUid".
				content.Uid = "DataGrid_" + this.indexOfInsertColumn + "_InsertNewColumnUid";

				content.newName.Focus();

				this.changeDataTablePropertyWnd.Content = content;
				this.changeDataTablePropertyWnd.Owner = System.Windows.Application.Current.MainWindow;

				// The main window is disabled while the modal dialog runs and enabled again once
				// ShowDialog returns.
				System.Windows.Application.Current.MainWindow.IsEnabled = false;
				this.changeDataTablePropertyWnd.ShowDialog();
				System.Windows.Application.Current.MainWindow.IsEnabled = true;
			}
		}

		/// <summary>
		/// Aligns a column (left sided)
		/// </summary>
		public void AlignLeft()
		{
			// Checks both that a column is chosen and that the config view finds it by key before
			// changing its alignment.
			if (lastSelectedColumnName != null && dataTableConfigView.Columns[lastSelectedColumnName] != null)
			{
				dataTableConfigView.Columns[lastSelectedColumnName].Justification = HorizontalAlignment.Left;
			}
		}

		/// <summary>
		/// Aligns a column (right sided.
		/// </summary>
		public void AlignRight()
		{
			if (lastSelectedColumnName != null && dataTableConfigView.Columns[lastSelectedColumnName] != null)
			{
				dataTableConfigView.Columns[lastSelectedColumnName].Justification = HorizontalAlignment.Right;
			}
		}

		/// <summary>
		/// Aligns a column (centered)
		/// </summary>
		public void AlignCenter()
		{
			if (lastSelectedColumnName != null && dataTableConfigView.Columns[lastSelectedColumnName] != null)
			{
				dataTableConfigView.Columns[lastSelectedColumnName].Justification = HorizontalAlignment.Center;
			}
		}

		/// <summary>
		/// Performes a resize of a column width to the size of the widest content.
		/// </summary>
		public void FitWidthColumn()
		{
			if (lastSelectedColumnName != null)
			{
				ColumnFitToWidth(lastSelectedColumnName);
			}
		}

		/// <summary>
		/// Copies selected content to clipboard.
		/// </summary>
		public void Copy()
		{
		    if (!selectable)
		    {
		        return;
		    }

			// Two texts are built. The plain text has a header line, a unit line and then the
			// values; the table text has only the values and goes on the clipboard as a
			// DataTableString, which Paste prefers.
			StringBuilder clipboardText = new StringBuilder();
			StringBuilder clipboardTextTable = new StringBuilder();

			// get the current culture to set the right list separator
			CultureInfo culture = CultureInfo.CurrentUICulture;
			// get list separator depending from the current culture
			this.csvSeparator = culture.TextInfo.ListSeparator;
			// The value copied from the culture just before is replaced, so the tab is the
			// separator actually written here and split on by Paste.
			this.csvSeparator = "\t";

			List<string> selectedList = new List<string>();

			// build a list of all selected columns
			for (int i = 0; i < dataTableConfigView.Rows.Count; i++)
			{
				if (dataTableConfigView.Rows[i].GetSelectedColumns() != null && dataTableConfigView.Rows[i].GetSelectedColumns().Count > 0)
				{
					List<string> SelRows = dataTableConfigView.Rows[i].GetSelectedColumns();
					for (int j = 0; j < SelRows.Count; j++)
					{
						if (!selectedList.Contains(SelRows[j]))
						{
                            selectedList.Add(SelRows[j]);
                        }
					}
				}
			}

			string conversionChar = string.Empty;

			string columnHeaders = string.Empty;
			string unitList = string.Empty;
			List<string> colKeys = dataTableConfigView.GetColumnKeys();
			List<string> hiddenColumns = new List<string>();

			// Headers follow column order, not selection order. Each header is the key, "::", the
			// caption and a type suffix: for key c1 with caption Length and double type it is
			// "c1::Length!!R", and int columns get "!!I".
			for (int i = 0; i < colKeys.Count; i++)
			{
				if (selectedList.Contains(colKeys[i]))
				{
					hiddenColumns.Add(colKeys[i]);

					if (this.DataTableConfigView.Columns[i].DataType == typeof(int))
					{
						conversionChar = "!!I";
					}
					else if (this.DataTableConfigView.Columns[i].DataType == typeof(double))
					{
						conversionChar = "!!R";
					}
					else
					{
						conversionChar = string.Empty;
					}

					string colCaption = this.DataTableConfigView.Columns[i].ColumnName;
					// A key that starts with a quote but does not end with one loses the leading
					// quote in the header.
					if (colCaption.StartsWith("\"") && !colCaption.EndsWith("\""))
					{
						colCaption = colCaption.Substring(1);
					}

					string colname = colCaption + "::" + this.DataTableConfigView.Columns[i].ColumnCaption + conversionChar;

					if (columnHeaders.Length > 0)
					{
						unitList += csvSeparator;
						columnHeaders += csvSeparator;
					}

					// The unit line gets one field per header field, in the same order, so units
					// line up with their columns.
					unitList += this.DataTableConfigView.Columns[i].ColumnUnit;
					columnHeaders += colname;
				}
			}

			clipboardText.Append(columnHeaders);
			clipboardText.AppendLine();
			clipboardText.Append(unitList);
			clipboardText.AppendLine();

			for (int i = 0; i < dataTableConfigView.Rows.Count; i++)
			{
				if (dataTableConfigView.Rows[i].IsAnyColumnSelected)
				{
					int countVisible = 0;
					List<string> selectedColumnsForRow = dataTableConfigView.Rows[i].GetSelectedColumns();

					// Each row with any selection gives one line with one field per column in the
					// union. A cell of such a column that is not selected in this row becomes an
					// empty field, so the fields stay aligned under the headers.
					for (int j = 0; j < colKeys.Count; j++)
					{
						if (selectedColumnsForRow.Contains(colKeys[j]))
						{
							// The key is looked up in the access view, because its column order
							// can differ from the config view's. The row index is shared, so both
							// views must list rows in the same order.
							int indexj = dataTableAccessView.GetColumnKeys().IndexOf(colKeys[j]);
							object valueOfCell = dataTableAccessView.GetValue(i, indexj);

							clipboardText.Append(valueOfCell.ToString());
							clipboardTextTable.Append(valueOfCell.ToString());

							if (countVisible < colKeys.Count)
							{
								// Every value is followed by a separator, so each line ends with
								// one. Paste relies on this and ignores the last field of every
								// line.
								clipboardText.Append(this.csvSeparator);
								clipboardTextTable.Append(this.csvSeparator);
							}

							countVisible += 1;
						}
						else if (hiddenColumns.Contains(colKeys[j]))
						{
							clipboardText.Append(csvSeparator);
							clipboardTextTable.Append(csvSeparator);

							countVisible += 1;
						}
					}

					clipboardText.AppendLine();
					clipboardTextTable.AppendLine();
				}
			}

            try
            {
                Clipboard.Clear();
                DataObject dataObject = new DataObject();
                dataObject.SetData(clipboardText.ToString());
                var dataTableString = new DataTableString(clipboardTextTable.ToString());
                dataObject.SetData(typeof(DataTableString).FullName, dataTableString);
                // Passing true asks the system clipboard to keep the data after the application
                // exits.
                Clipboard.SetDataObject(dataObject, true);
            }
            catch (Exception e)
            {
                // Clipboard failures, for example another process holding the clipboard, are shown
                // to the user instead of ending the program.
                MessageBox.Show(e.Message);
            }
        }

		/// <summary>
		/// Inserts content of the clipboard to the table.
		/// </summary>
		public void Paste()
		{
			if (!this.enableTableManipulation)
			{
                return;
            }

			IDataObject iData = Clipboard.GetDataObject();

			// Accepts plain text or the DataTableString that Copy stores. Anything else leaves the
			// table unchanged.
			if (!iData.GetDataPresent(DataFormats.Text) && !iData.GetDataPresent(typeof(DataTableString)))
			{
				return;
			}

			int firstCol;
			
			// The paste starts at the first selected row and the first column with a selected
			// cell, falling back to row 0 and column 0.
			int row = this.GetFirstSelectedRow();
			
			string column = this.GetFirstSelectedColumn();

			if (row == -1)
			{
                row = 0;
            }

			if (column == null)
			{
				firstCol = 0;
			}
			else
			{
				// The target column is resolved in the access view's column order, the same order
				// SetValue2 writes in.
				firstCol = dataTableAccessView.GetColumnKeys().IndexOf(column);
			}

			int selectedRow = row;

			string clipboardText;
			
			DataTableString dataTableString;
			
			// The internal format is preferred because it holds only the values. Plain text copied
			// from this grid starts with the header and unit lines, and those would be written as
			// data.
			if (iData.GetDataPresent(typeof(DataTableString)))
			{
				iData.GetData(typeof(DataTableString));
				dataTableString = (DataTableString)iData.GetData(typeof(DataTableString));
				clipboardText = dataTableString.Text;
			}
			else
			{
				clipboardText = Clipboard.GetText();
			}

			// AppendLine ends every line with a line break, so the last split piece is empty and
			// the row loop stops before it.
			string[] rowsToCopy = clipboardText.Split(new[] { "\r\n" }, StringSplitOptions.None);

			// The current sort string is saved so it can be assigned again after all values are
			// written.
			string oldSort = dataTableAccessView.Sort;

			if (!string.IsNullOrEmpty(oldSort))
			{
				// The number of fields per line, without the empty one after the trailing
				// separator, gives the pasted column count.
				int countOfColumns = rowsToCopy[0].Split(new[] { csvSeparator }, StringSplitOptions.None).Length - 1;

				// Splits the sort expression into column names. For example, "Width ASC", as
				// SortAscending writes it, gives "Width".
				string[] splitSearchedColumn = oldSort.Split(new[] { " ASC ,", " DESC ,", " ASC ", " DESC ", " ASC", " DESC" }, StringSplitOptions.RemoveEmptyEntries);

				bool impinge = false;
				foreach (string t in splitSearchedColumn)
				{
					int indexOfBoundColumn = dataTableAccessView.GetColumnKeys().IndexOf(t);

					// When a sort column lies inside the pasted range, writing into it could
					// reorder a sorted DataView between writes. In that case the access view's
					// CopySortedDataView runs before any value is written.
					if (indexOfBoundColumn >= firstCol && indexOfBoundColumn < firstCol + countOfColumns)
					{
						impinge = true;

						break;
					}
				}

				if (impinge)
				{
					this.DataTableAccessView.CopySortedDataView();
				}
			}

			for (int i = 0; i < rowsToCopy.Length - 1; i++)
			{
				int actCol = firstCol;
				string[] colsToCopy = rowsToCopy[i].Split(new[] { csvSeparator }, StringSplitOptions.None);
				for (int j = 0; j < colsToCopy.Length - 1; j++)
				{
					// Values past the last row or column are dropped, so a paste never adds rows
					// or columns.
					if (selectedRow >= dataTableAccessView.RowCount || actCol >= dataTableAccessView.ColumnCount)
					{
						break;
					}

					object valueToSet = colsToCopy[j];

					if (dataTableAccessView.ColumnCount > actCol && dataTableAccessView.RowCount > selectedRow)
					{
						try
						{
							// Values go in as strings, and the access view converts them. An
							// exception from a write propagates, leaving the earlier cells written
							// and the document not marked modified.
							dataTableAccessView.SetValue2(selectedRow, actCol, valueToSet);
						}
						catch (Exception)
						{
							throw;
						}
					}

					actCol++;
				}

				selectedRow++;

				if (selectedRow >= dataTableAccessView.RowCount)
				{
					break;
				}
			}

			// The document is assumed to be a TableDocument. It is marked modified and its sort
			// string assigned again.
			TableDocument doc = data as TableDocument;
			doc.IsModified = true;
			dataTableAccessView.Sort = oldSort;

			OnPropertyChanged("Paste");
		}

        /// <summary>
		/// Deletes selected row(s) and column(s).
		/// </summary>
        public void Delete()
		{
		    // Returns only when both flags are off. Row deletion alone is enough to reach the
		    // dialog.
		    if (!enableTableManipulation && !enableRowDeletion)
		    {
		        return;
		    }

			List<int> deleteRows = WholeRowsSelected();

			List<string> deleteCols = WholeColumnsSelected();

		    string message;
			// The message depends on what is wholly selected and what is allowed. Columns count
			// only with table manipulation on, rows only with row deletion on, and anything else
			// returns without asking.
			if (deleteRows != null && deleteRows.Count > 0 && deleteCols != null && deleteCols.Count > 0 && this.enableTableManipulation)
			{
				message = Localizer.Instance.GetString("DataGridViewModel_DeleteColumnRowMessageText", "Do you really want to delete row(s) and column(s) ?");
			}
			else if (deleteRows != null && deleteRows.Count > 0 && this.enableRowDeletion)
			{
				message = Localizer.Instance.GetString("DataGridViewModel_DeleteRowMessageText", "Do you really want to delete row(s) ?");
			}
			else if (deleteCols != null && deleteCols.Count > 0 && this.enableTableManipulation)
			{
				message = Localizer.Instance.GetString("DataGridViewModel_DeleteColumnMessageText", "Do you really want to delete column(s) ?");
			}
			else
			{
                return;
            }

			string caption = Localizer.Instance.GetString("DataGridViewModel_DeleteMessageCaption", "Warning");

			// No is the default button, so pressing Enter deletes nothing.
			var result = Zenlelio.Micro.Controls.ExtendedMessageBox.Show(message, caption, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No, MessageBoxOptions.None);

			// Columns are removed first, and only if column deletion is also enabled. Removing
			// columns leaves the row indices collected above valid for the row deletion that
			// follows.
			if (deleteCols != null && deleteCols.Count > 0 && enableColumnDeletion && result == MessageBoxResult.Yes)
			{
                DeleteColumns(deleteCols);
            }

			if (deleteRows != null && deleteRows.Count > 0 && result == MessageBoxResult.Yes)
			{
				DeleteRows(deleteRows);

                int rowCount = dataTableAccessView.RowCount;
            }
		}

		/// <summary>
		/// Columns fit to width.
		/// </summary>
		/// <param name="columnName">Name of the column.</param>
		public void ColumnFitToWidth(string columnName)
		{
			int index = dataTableAccessView.GetColumnKeys().IndexOf(columnName);

		    FormattedText formattedText;
		    
            double width = 0;

		    int round = dataTableConfigView.Columns[columnName].Round;

		    // Builds a fixed-decimals format from the column's Round value: 2 gives "0.00", and 0
		    // or less gives an empty format, which prints numbers in the general form.
		    string format = "0.";
		    if (round <= 0)
		    {
		        format = string.Empty;
		    }

		    for (int decCounter = 0; decCounter < round; decCounter++)
		    {
		        format += "0";
		    }

		    string caption = dataTableConfigView.Columns[columnName].ColumnCaption;
		    string unit = dataTableConfigView.Columns[columnName].ColumnUnit;

		    if (!string.IsNullOrEmpty(unit))
		    {
		        // The header is measured with its unit in brackets, for example "Length[mm]", plus
		        // 20 units of padding. It sets the minimum width.
		        caption = caption + "[" + unit + "]";
		    }

		    formattedText = new FormattedText(caption, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, this.typeFace, 10, null);
		    width = formattedText.WidthIncludingTrailingWhitespace + 20;

		    for (int i = 0; i < dataTableAccessView.RowCount; i++)
		    {
		        object valueObj = dataTableAccessView.GetValue(i, index);
		        string value = string.Empty;

                try
                {
                    double cellValue = 0;

                    var t = valueObj.GetType();

                    bool success = true;
                    // DBNull is measured as empty text. Strings that parse as numbers and int or
                    // double values are rounded and formatted the way the grid shows them, and
                    // other strings are measured as they are.
                    if (!t.Equals(typeof(DBNull)))
                    {
                        if (t.Equals(typeof(string)))
                        {
                            success = double.TryParse(valueObj.ToString(), out cellValue);
                        }
                        else if (t.Equals(typeof(int)))
                        {
                            cellValue = (int)valueObj;
                        }
                        else
                        {
                            // Any other type fails this cast, and the catch below measures its
                            // ToString text instead.
                            cellValue = (double)valueObj;
                        }

                        if (success)
                        {
                            // A negative Round skips rounding and measures the number in the
                            // general format.
                            if (round >= 0)
                            {
                                cellValue = Math.Round(cellValue, round, MidpointRounding.AwayFromZero);
                            }

                            value = cellValue.ToString(format);
                        }
                        else
                        {
                            value = valueObj.ToString();
                        }
                    }
                    else
                    {
                        value = string.Empty;
                    }
                }
                catch
                {
                    value = valueObj.ToString();
                }

                // Measured at size 10 with the model's typeface. The result is an unzoomed width,
                // like the stored column widths.
                formattedText = new FormattedText(value, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, this.typeFace, 10, null);

		        if (formattedText.WidthIncludingTrailingWhitespace > width)
		        {
                    width = formattedText.WidthIncludingTrailingWhitespace;
		        }
			}

			width += 10;

			// The change is computed before the new width is stored, because GetColumnWidth still
			// returns the old width here. For example, a widest text of 63 gives 73; at zoom 2
			// with an old width of 50 the change is 146 - 100 = 46.
			changedColumnWidth = width * this.zoom - GetColumnWidth(columnName);

			dataTableConfigView.Columns[columnName].ColumnWidth = width;
		}

        /// <summary>
		/// Rows fit to height.
		/// </summary>
		/// <param name="rowIndex">Index of the row.</param>
        public void RowFitToHeight(int rowIndex)
		{
		    FormattedText formattedText;
		    
            double height = 0;
			for (int column = 0; column < dataTableConfigView.Columns.Count; column++)
			{
				// Measures the ToString text of every cell in the row, so DBNull counts as empty
				// text.
				string value = dataTableAccessView.GetValue(rowIndex, column).ToString();
			    formattedText = new FormattedText(value, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, this.typeFace, 10, null);
			    if (formattedText.Height > height)
			    {
                    height = formattedText.Height;
			    }
			}

			// Rounded, 11 units of padding added, and the result made even. For example, 13.6
			// becomes 14, then 25, then 26.
			height = Math.Round(height, MidpointRounding.AwayFromZero);
			height += 11;

			if (height % 2 != 0)
            {
                height++;
            }

			// As in ColumnFitToWidth, the change is computed before the new unzoomed height is
			// stored.
			changedRowHeight = height * this.zoom - GetRowHeight(rowIndex);

			dataTableConfigView.Rows[rowIndex].Height = height;
		}

        /// <summary>
		/// Sets the new value.
		/// </summary>
		/// <param name="rowIndex">Index of the row.</param>
		/// <param name="columnIndex">Index of the column.</param>
		/// <param name="text">The text.</param>
        public void SetNewValue(int rowIndex, int columnIndex, string text)
		{
			try
			{
				// For double columns the text goes through the shared object-to-double converter.
				// Other column types receive the text and leave conversion to the access view.
				if (dataTableConfigView.Columns[columnIndex].DataType == typeof(double))
				{
					double value = ObjectToConverters.ObjectToDouble(text, true);
					if (double.IsNaN(value))
					{
						this.dataTableAccessView.SetValue(rowIndex, columnIndex, string.Empty);
					}
					else
					{
						dataTableAccessView.SetValue(rowIndex, columnIndex, value);
					}
				}
				else
				{
					dataTableAccessView.SetValue(rowIndex, columnIndex, text);
				}
			}
			catch (Exception)
			{
				string messageText = Localizer.Instance.GetString("DataGridViewModel_WrongKindOfDataText", "Wrong kind of data entered.");

				string messageCaption = Localizer.Instance.GetString("DataGridViewModel_WrongKindOfDataCaption", "Error during cell editing!");

				UserInformation info = new UserInformation();
				info.MessageType = UserInformationType.Error;
				info.Title = messageCaption;
				info.Message = messageText;

				LocalEventLog.Instance.Add(info);
			}

			// The document is marked modified after every call, including one whose write raised,
			// and the "SetNewValue" notice follows.
			TableDocument dataTable = data as TableDocument;
			dataTable.IsModified = true;

			OnPropertyChanged("SetNewValue");
		}

        /// <summary>
		/// Opens a new pop up window for editing the sort order of the selected column.
		/// </summary>
		public void SortWindow()
		{
			this.changeDataTablePropertyWnd = (DataTableChangePropertyWindow)WindowManager.GetWindow("TableChangePropertyWindow");
			// The same modal pattern as the other dialogs: the content gets this model as its
			// DataContext, and the main window is disabled until the dialog closes.
			if (changeDataTablePropertyWnd != null)
			{
				DataTableSortWindow content = new DataTableSortWindow();
				content.DataContext = this;
				this.changeDataTablePropertyWnd.Content = content;
				this.changeDataTablePropertyWnd.Owner = System.Windows.Application.Current.MainWindow;
				this.changeDataTablePropertyWnd.Title = Localizer.Instance.GetString("DataTableSortWindow_Title", "Sort data window");

				System.Windows.Application.Current.MainWindow.IsEnabled = false;
				this.changeDataTablePropertyWnd.ShowDialog();
				System.Windows.Application.Current.MainWindow.IsEnabled = true;
			}
		}

        /// <summary>
		/// Opens a new pop up window for editing the table calculation.
		/// </summary>
		public void FormulaColumn()
		{
			this.changeDataTablePropertyWnd = (DataTableChangePropertyWindow)WindowManager.GetWindow("TableChangePropertyWindow");
			if (changeDataTablePropertyWnd != null)
			{
				DataTableFormulaDesigner content = new DataTableFormulaDesigner();
				content.DataContext = this;
				this.changeDataTablePropertyWnd.ResizeMode = ResizeMode.NoResize;
				this.changeDataTablePropertyWnd.Content = content;
				this.changeDataTablePropertyWnd.Owner = System.Windows.Application.Current.MainWindow;
				this.changeDataTablePropertyWnd.Title = Localizer.Instance.GetString("DataTableFormulaDesigner_Title", "Sort data window");

				System.Windows.Application.Current.MainWindow.IsEnabled = false;
				this.changeDataTablePropertyWnd.ShowDialog();
				System.Windows.Application.Current.MainWindow.IsEnabled = true;
			}
		}

		/// <summary>
		/// Opens delete rows range pop up window.
		/// </summary>
		public void DeleteRowsRange()
		{
			this.changeDataTablePropertyWnd = (DataTableChangePropertyWindow)WindowManager.GetWindow("TableChangePropertyWindow");
			if (changeDataTablePropertyWnd != null)
			{
                // Hands the window to the helper model so that its commands can close the dialog.
                this.dataTableDeleteRowsViewModel.ChangeDataTablePropertyWindow = changeDataTablePropertyWnd;

				DataTableDeleteRowsControl content = new DataTableDeleteRowsControl();
				content.DataContext = this.dataTableDeleteRowsViewModel;
				this.changeDataTablePropertyWnd.ResizeMode = ResizeMode.NoResize;
				this.changeDataTablePropertyWnd.Content = content;
				this.changeDataTablePropertyWnd.Owner = System.Windows.Application.Current.MainWindow;
				this.changeDataTablePropertyWnd.Title = Localizer.Instance.GetString("DeleteRowsControl_Title", "Delete rows window");

				System.Windows.Application.Current.MainWindow.IsEnabled = false;
				this.changeDataTablePropertyWnd.ShowDialog();
				System.Windows.Application.Current.MainWindow.IsEnabled = true;

				this.changeDataTablePropertyWnd.DataContext = this.dataTableDeleteRowsViewModel;
			}
		}

        /// <summary>
		/// Changes name of the  column.
		/// </summary>
        public void ChangeColumnNameWindow()
		{
			this.changeDataTablePropertyWnd = (DataTableChangePropertyWindow)WindowManager.GetWindow("TableChangePropertyWindow");
			if (this.changeDataTablePropertyWnd != null)
			{
				var content = new ChangeColumnsNameControl();
				newColumnName = string.Empty;

				content.DataContext = this;

				// Focus goes to the name box before the content is placed in the window.
				content.newName.Focus();

				changeDataTablePropertyWnd.Title = "Change column name";

				this.changeDataTablePropertyWnd.ResizeMode = ResizeMode.NoResize;
				this.changeDataTablePropertyWnd.Content = content;
				this.changeDataTablePropertyWnd.Owner = System.Windows.Application.Current.MainWindow;
				this.changeDataTablePropertyWnd.ShowDialog();
			}
		}

		/// <summary>
		/// Change name of the last selected column.
		/// </summary>
		public void ChangeColumnName()
		{
			// Only the caption changes, not the key, so the key strings and filters that use the
			// key stay valid. With an empty name or no chosen column nothing happens and the
			// dialog stays open.
			if (String.IsNullOrEmpty(newColumnName) != true && lastSelectedColumnName != null)
			{
                dataTableConfigView.Columns[lastSelectedColumnName].ColumnCaption = newColumnName;

				TableDocument dataTable = data as TableDocument;
				dataTable.IsModified = true;

				changeDataTablePropertyWnd.Close();
			}
		}

		public void CloseDataTablePropertyWnd()
		{
			this.changeDataTablePropertyWnd.Close();
		}

        /// <summary>
		/// Removes all filters.
		/// </summary>
		public void RemoveFilterControl()
		{
            // A null filter on the access view shows all rows. The item list is emptied, so the
            // next AddFilterControl starts with one blank condition.
            this.DataTableAccessView.Filter = null;

			filterItems.Clear();

            this.DataTableAccessView.RaiseDataChanged();

			OnPropertyChanged("RemoveFilterControl");
		}

		/// <summary>
		/// Minimizes filter control.
		/// </summary>
		public void MinimizeFilterControl()
		{
			// Only raises a notice; the view decides what happens to the panel.
			OnPropertyChanged("MinimizeFilterControl");
		}

		/// <summary>
		/// Hides filter control.
		/// </summary>
		public void HideFilterControl()
		{
			OnPropertyChanged("HideFilterControl");
		}

        /// <summary>
		/// Adds filter control.
		/// </summary>
		public void AddFilterControl()
		{
			// Without an active filter, old condition lines are discarded. With one, they are kept
			// so the panel shows the filter in force.
			if (!dataTableAccessView.IsFiltered)
			{
                filterItems.Clear();
			}

			if (filterItems.Count == 0)
			{
				this.filterItems.Add(new DataTableFilterItem(this));
			}

			// Setting this also switches ControlsIsEnable to the opposite, so editing controls are
			// off while a filter is active.
			this.FilterIsApply = dataTableAccessView.IsFiltered;

			OnPropertyChanged("AddFilterControl");
		}

		/// <summary>
		/// Shows filter control.
		/// </summary>
		public void EditFilterControl()
		{
			OnPropertyChanged("EditFilterControl");
		}

		/// <summary>
		/// Adds a new filter item (AND operation).
		/// </summary>
		public void AddNewFilterItemAnd()
		{
			this.FilterItems.Add(new DataTableFilterItem(this));
			// The new line is joined to the previous one by AND. Only the last line keeps its add
			// button, so new lines are always appended at the end.
			this.FilterItems[this.FilterItems.Count - 1].LogicalOperation = "AND";

			for (int i = 0; i < filterItems.Count - 1; i++)
			{
				filterItems[i].AddButtonVisibility = Visibility.Hidden;
			}
		}

		/// <summary>
		/// Adds a new filter item (OR operation).
		/// </summary>
		public void AddNewFilterItemOr()
		{
			this.FilterItems.Add(new DataTableFilterItem(this));
			this.FilterItems[this.FilterItems.Count - 1].LogicalOperation = "OR";

			for (int i = 0; i < filterItems.Count - 1; i++)
			{
				filterItems[i].AddButtonVisibility = Visibility.Hidden;
			}
		}

		/// <summary>
		/// Removes the filter item.
		/// </summary>
		/// <param name="item">The item.</param>
		public void RemoveFilterItem(object item)
		{
			// At least one condition line is kept. After any removal the add button is shown on
			// the last line only.
			if (item.GetType() == typeof(DataTableFilterItem) && this.FilterItems.Count > 1)
			{
				this.FilterItems.Remove(item as DataTableFilterItem);	
			}
			
			for (int i = 0; i < filterItems.Count - 1; i++)
			{
				filterItems[i].AddButtonVisibility = Visibility.Hidden;
			}
			
			filterItems[filterItems.Count - 1].AddButtonVisibility = Visibility.Visible;
		}

		/// <summary>
		/// Applies the filter.
		/// </summary>
		public void ApplyFilter()
		{
			string filter = null;
			string visualFilter = null;

			if (this.filterIsApply)
			{
				// Builds two texts in step: a DataView row filter expression and a readable one.
				// The first condition is written without a joiner; every later one is prefixed
				// with its own LogicalOperation.
				for (int i = 0; i < filterItems.Count; i++)
				{
					string operatorCell = filterItems[i].OperatorCell;
					string colName = filterItems[i].ColumnName;

					// Column names with spaces are bracketed, as the row filter syntax requires,
					// for example "[Total Length]".
					if (colName.Contains(" "))
					{
						colName = "[" + colName + "]";
					}

					string colCaption = filterItems[i].ColumnCaption;

					string logicalOp = " " + filterItems[i].LogicalOperation + " ";

					string leftBound = string.Empty;

					string rightBound = string.Empty;
					// Bounds of text columns are quoted even when empty, so an "equal" condition
					// on an empty value still filters for empty text.
					if (filterItems[i].DataType == typeof(string))
					{
						if (filterItems[i].ValueDown != null)
						{
							leftBound = "'" + filterItems[i].ValueDown.ToString().Replace("'", "''") + "'";
						}

						if (filterItems[i].ValueUp != null)
						{
							rightBound = "'" + filterItems[i].ValueUp.ToString().Replace("'", "''") + "'";
						}
					}
					else
					{
						// For numeric and other types an empty bound means the bound is missing,
						// and a condition missing its needed bound adds nothing.
						if (filterItems[i].ValueDown != null && filterItems[i].ValueDown.ToString().Length > 0)
						{
							leftBound = "'" + filterItems[i].ValueDown.ToString().Replace("'", "''") + "'";
						}

						if (filterItems[i].ValueUp != null && filterItems[i].ValueUp.ToString().Length > 0)
						{
							rightBound = "'" + filterItems[i].ValueUp.ToString().Replace("'", "''") + "'";
						}

						if (filterItems[i].DataType == typeof(double) || filterItems[i].DataType == typeof(int))
						{
							// check if the bounds are numbers
							System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("^'[-+]?[0-9]*\\.?[0-9]+'$");

							// Both bounds must look like plain decimal numbers in quotes, such as
							// '-3.5' or '.5'. Something like '3,5' or '1e3' skips the whole
							// condition rather than producing an invalid expression.
							if (!((rightBound.Length == 0 || regex.IsMatch(rightBound)) && (leftBound.Length == 0 || regex.IsMatch(leftBound))))
							{
                                continue;
                            }
						}
					}

					// "complete" sets no condition for its line.
					if (operatorCell.Equals("complete"))
					{
						;
					}
					else if (operatorCell.Equals("smaller"))
					{
						if (rightBound.Length != 0)
						{
							if (filter == null)
							{
								// filter is still null for the first condition. Concatenating onto
								// null gives just the right-hand text, so for Width smaller 10
								// followed by AND Height bigger 2 the result is "Width < '10' AND
								// Height > '2'".
								filter += colName + " < " + rightBound;
							
								visualFilter += colCaption + " smaller " + rightBound;
							}
							else
							{
								filter += logicalOp + colName + " < " + rightBound;
								
								visualFilter += logicalOp + colCaption + " smaller " + rightBound;
							}
						}
					}
					else if (operatorCell.Equals("equal"))
					{
						if (rightBound.Length != 0)
						{
							if (filter == null)
							{
								filter += colName + " = " + rightBound;

								visualFilter += colCaption + " equal " + rightBound;
							}
							else
							{
								filter += logicalOp + colName + " = " + rightBound;

								visualFilter += logicalOp + colCaption + " equal " + rightBound;
							}
						}
					}
					else if (operatorCell.Equals("bigger"))
					{
						if (rightBound.Length != 0)
						{
							if (filter == null)
							{
								filter += colName + " > " + rightBound;
							
								visualFilter += colCaption + " bigger " + rightBound;
							}
							else
							{
								filter += logicalOp + colName + " > " + rightBound;
							
								visualFilter += logicalOp + colCaption + " bigger " + rightBound;
							}
						}
					}
					else if (operatorCell.Equals("between"))
					{
						if (leftBound.Length != 0 && rightBound.Length != 0)
						{
							if (filter == null)
							{
								// "between" excludes both bounds and is bracketed, for example " (
								// A > '1' AND A < '5' ) ". CreateFilterItems recognises this shape
								// by the opening bracket.
								filter += " ( " + colName + " > " + leftBound + " AND " + colName + " < " + rightBound + " ) ";

								visualFilter += colCaption + " between " + leftBound + " and " + rightBound;
							}
							else
							{
								filter += logicalOp + " ( " + colName + " > " + leftBound + " AND " + colName + " < " + rightBound + " ) ";

								visualFilter += logicalOp + colCaption + " between " + leftBound + " and " + rightBound;
							}
						}
					}
					else if (operatorCell.Equals("contains"))
					{
						if (rightBound.Length != 0)
						{
							if (filter == null)
							{
								// Removes the quotes from the bound and wraps it in wildcards, so
								// 'ab' becomes LIKE '%ab%'.
								filter += colName + " LIKE '%" + rightBound.Substring(1, rightBound.Length - 2) + "%'";
								visualFilter += colCaption + " contains " + rightBound;
							}
							else
							{
								filter += logicalOp + colName + " LIKE '%" + rightBound.Substring(1, rightBound.Length - 2) + "%'";
								
								visualFilter += logicalOp + colCaption + " contains " + rightBound;
							}
						}
					}
					else if (operatorCell.Equals("not equal"))
					{
						if (rightBound.Length != 0)
						{
							if (filter == null)
							{
								filter += colName + " <>" + rightBound;
								visualFilter += colCaption + " not equal " + rightBound;
							}
							else
							{
								filter += logicalOp + colName + " <>" + rightBound;
								
								visualFilter += logicalOp + colCaption + " not equal " + rightBound;
							}
						}
					}
				}

				// If every condition was skipped, both texts stay null and the filter is cleared.
				this.FilterString = visualFilter;

				// The expression is also stored in the config view's string, which
				// CreateFilterItems can later turn back into condition lines.
				dataTableConfigView.ConfigString = filter;

				this.dataTableAccessView.Filter = filter;

                this.DataTableAccessView.RaiseDataChanged();
			}
			else
			{
				// With the filter switched off, every stored filter text is cleared and all rows
				// are shown again.
				this.FilterString = string.Empty;

				dataTableConfigView.ConfigString = null;

				this.dataTableAccessView.Filter = null;

                this.DataTableAccessView.RaiseDataChanged();
			}
		}

		/// <summary>
		/// Creates the filter items.
		/// </summary>
		/// <param name="filterString">The filter string.</param>
		public void CreateFilterItems(string filterString)
		{
            string checkFilterString;
            string checkType;

            string logicalOperation = string.Empty;
            this.FilterItems.Clear();

			// Parses expressions in the form ApplyFilter writes. The text is cut at the first
			// "AND" or "OR" found, so values and column names must not contain those words. An
			// empty string leaves no items, and the final line then fails.
			while (filterString.Length > 0)
			{
				DataTableFilterItem newItem;

				if (NextJoinerIsAnd(filterString))
				{
					checkFilterString = filterString.Substring(0, filterString.IndexOf("AND") - 1).Trim();
					// A leading bracket marks a "between" pair. The lower condition is taken
					// before the inner AND and the upper one up to the closing bracket, and both
					// are rebuilt into one "x > a AND x < b" text for CalculateFilterItem.
					if (checkFilterString.Contains("(") && checkFilterString[0].Equals('('))
					{
						checkFilterString = checkFilterString.Substring(1);

						checkType = filterString.Substring(filterString.IndexOf("AND") + 3, filterString.IndexOf(")") - filterString.IndexOf("AND") - 4).Trim();

						filterString = filterString.Substring(filterString.IndexOf(")") + 1).Trim();

						newItem = CalculateFilterItem(checkFilterString + " AND " + checkType);

						// The joiner after the bracket is read here. It is applied to the next
						// item, not to the current one.
						if (NextJoinerIsAnd(filterString))
						{
							filterString = filterString.Substring(filterString.IndexOf("AND") + 3).Trim();

							logicalOperation = "AND";
						}
						else if (filterString.Contains("OR"))
						{
							// Skips "OR" and the space after it.
							filterString = filterString.Substring(filterString.IndexOf("OR") + 3).Trim();

							logicalOperation = "OR";
						}
					}
					else
					{
						newItem = CalculateFilterItem(checkFilterString);

						logicalOperation = "AND";

						// A plain condition followed by AND. Everything after the joiner is parsed
						// in the next pass.
						filterString = filterString.Substring(filterString.IndexOf("AND") + 3).Trim();
					}
				}
				else if (filterString.Contains("OR"))
				{
					checkType = filterString.Substring(0, filterString.IndexOf("OR") - 1).Trim();

					newItem = CalculateFilterItem(checkType);

					logicalOperation = "OR";

					filterString = filterString.Substring(filterString.IndexOf("OR") + 3).Trim();
				}
				else
				{
                    newItem = CalculateFilterItem(filterString);

					filterString = string.Empty;
				}

				newItem.AddButtonVisibility = Visibility.Hidden;

				// The joiner found while parsing the previous condition belongs to this item. The
				// first item keeps its default operation.
				if (this.FilterItems.Count > 0)
				{
					newItem.LogicalOperation = logicalOperation;
				}

				this.FilterItems.Add(newItem);
			}

            // Only the last line gets the add button, as in the add and remove methods.
            this.FilterItems[this.FilterItems.Count - 1].AddButtonVisibility = Visibility.Visible;

            this.EditFilterControl();
		}

		/// <summary>
		/// True when the text contains "AND" and no "OR" comes before it, so the next joiner to cut
		/// at is AND.
		/// </summary>
		private static bool NextJoinerIsAnd(string filterString)
		{
			return filterString.Contains("AND") && !(filterString.Contains("OR") && filterString.IndexOf("OR") < filterString.IndexOf("AND"));
		}

		/// <summary>
		/// Changes the theme appearance.
		/// </summary>
		public void ChangeThemeAppearance()
		{
			// Brushes are announced only when the appearance really changed, and the view then
			// re-reads the brush properties, which look the resources up again.
			if (currentTheme != ThemeManager.CurrentAppearance)
			{
				currentTheme = ThemeManager.CurrentAppearance;
				OnPropertyChanged("UpdateBrushes");
			}
		}

	    /// <summary>
	    /// Increases zoom level by 0.1.
	    /// </summary>
	    public void IncreaseZoom()
	    {
	        // Rounded to three places so repeated steps of 0.1 do not build up binary error; 1.0
	        // becomes 1.1, not 1.1000000000000001. There is no upper limit.
	        Zoom = Math.Round(Zoom + 0.1, 3);
            userZoom = Math.Round(userZoom + 0.1, 3);
	    }

	    /// <summary>
	    /// Decreases zoom level by 0.1.
	    /// </summary>
	    public void DecreaseZoom()
	    {
	        // Zoom may only fall while the result, rounded to one place, stays above 0.2. From 0.3
	        // a step would give 0.2, so nothing changes.
	        if (Math.Round(zoom - 0.1, 1) > 0.2)
	        {
	            Zoom = Math.Round(zoom - 0.1, 3);
	            userZoom = Math.Round(userZoom - 0.1, 3);
            }
	    }

	    /// <summary>
	    /// Sets the zoom level back to 100%.
	    /// </summary>
	    public void SetZoom100()
	    {
	        // Subtracts the user's own steps only, so the zoom returns to what the workspace
	        // option alone gives.
	        Zoom += userZoom * -1;
	        userZoom = 0;
	    }

        #endregion

        #region Private Methods
        private static DataTableItem SetTempItemTo(DataTableItem item)
		{
			// Header clicks carry -1, and clamping to 0 makes the anchor a real cell that
			// Shift-clicks can extend from.
			int col = Math.Max(0, item.Column);
			int row = Math.Max(0, item.Row);
			string colName = item.ColumnsNames;

			DataTableItem tmpItem = new DataTableItem(col, row, colName);

			return tmpItem;
		}

        private void Options_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("WorkspaceZoom"))
            {
                double currentZoom = Math.Round(Options.Instance.GetValue("WorkspaceZoom", 1.0), 3);
                
                // Applies the change of the workspace option as a difference, keeping the user's
                // own steps. For example, at zoom 1.3 over a workspace of 1.0, a new workspace
                // value of 1.2 gives 1.5.
                Zoom = zoom + (workspaceZoom - currentZoom) * -1;

                workspaceZoom = currentZoom;
            }
        }

        /// <summary>
        /// Handles the Closed event of the ChangeDataTablePropertyWnd control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void ChangeDataTablePropertyWnd_Closed(object sender, System.EventArgs e)
		{
			// Only the insert-column dialog resets the insert index, so a cancelled insert does
			// not leave a stale position.
			if ((sender as DataTableChangePropertyWindow).Content.GetType() == typeof(DataTableInsertNewColumnControl))
			{
                this.IndexOfInsertColumn = -1;
			}

			// The handler detaches itself, because each dialog opening attaches it again.
			this.changeDataTablePropertyWnd.Closed -= ChangeDataTablePropertyWnd_Closed;
		}

        /// <summary>
		/// Handles the DataChanged event of the Table control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The event data.</param>
        private void Table_DataChanged(object sender, EventArgs e)
		{
			// Document data changes become a "DataTable" notice unless events are switched off.
			if (enableEvents)
			{
				OnPropertyChanged("DataTable");
			}
		}

        /// <summary>
        /// Prüfung der Länge des Namens eines Datensatzes.
        /// </summary>
        private void Table_Saving(object sender, DocumentSaveEventArgs e)
        {
            // Only the file name part is checked, extension included, so "a.xml" counts 5
            // characters.
            string fileName = e.NewStorageItem.UserFriendlyUriString;
            fileName = Path.GetFileName(fileName);
            string ext = Path.GetExtension(fileName);

            // Für .xml / .czt nur einen Pfad prüfen
            if (ext.Equals(".xml") || ext.Equals(".czt"))
            {
                // Änderung des Namens eines Datensatzes ist nur bis zu einer Länge von maximal 31 Zeichen möglich. 
                if (fileName.Length > 31)
                {
                    string msgText = Localizer.Instance.GetString("DataGridViewModel_FileNameToLong", "The filename is longer than 31 characters!");

                    string msgTitle = Localizer.Instance.GetString("DataGridViewModel_MsgBoxErrTitle", "Error");

                    Zenlelio.Micro.Controls.ExtendedMessageBox.Show(msgText, msgTitle, MessageBoxButton.OK, MessageBoxImage.Error);

                    // Cancelling the event stops the save after the error box has been shown.
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
		/// Handles the PropertyChanged event of the Table control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void Table_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName.Equals("EnableEvents"))
			{
				TableDocument doc = sender as TableDocument;
				// Keeps the local switch in step, so all handlers here honour the document's event
				// switch.
				enableEvents = doc.IsEnabledEvents;
			}
		}

        /// <summary>
		/// Data table column view on property change.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void DataTableColumnView_OnPropertyChange(object sender, PropertyChangedEventArgs e)
		{
			var view = sender as DataTableColumnView;
			// Any property change of a column records that column as the one last touched.
			selectedColumn = view.ColumnName;

			if (e.PropertyName.Equals("Visible"))
			{
				// When a column is hidden, its key is removed from every row's key string, so
				// Copy, Delete and the whole-row test ignore it.
				if (view.Visible == Visibility.Hidden)
				{
					for (int i = 0; i < dataTableConfigView.Rows.Count; i++)
					{
						if (dataTableConfigView.Rows[i].IsAnyColumnSelected)
						{
							int startIndex = dataTableConfigView.Rows[i].SelectedColumnKeys.IndexOf("::!!" + view.ColumnName + "::!!");
							if (startIndex >= 0)
							{
								string[] imgChannels = { "::", "!!" };
								string[] imgArray = dataTableConfigView.Rows[i].SelectedColumnKeys.Split(imgChannels, StringSplitOptions.RemoveEmptyEntries);
								// If the split gives a single key, the row becomes unselected.
								// Otherwise "::!!" and the name are removed, which keeps the
								// delimiter after it: "::!!A::!!B::!!" without B becomes
								// "::!!A::!!".
								if (imgArray.Length == 1)
								{
									dataTableConfigView.Rows[i].SelectedColumnKeys = string.Empty;
								}
								else
								{
									dataTableConfigView.Rows[i].SelectedColumnKeys = dataTableConfigView.Rows[i].SelectedColumnKeys.Remove(startIndex, 4 + view.ColumnName.Length);
								}
							}
						}
					}
				}
			}

			if (enableEvents)
			{
				// The column's own property name is forwarded unchanged, for example "Visible" or
				// "ColumnWidth".
				OnPropertyChanged(e.PropertyName);
			}
		}

        /// <summary>
		/// Data table row view on property change.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void DataTableRowView_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Only height changes of a row reach the view, as "RowHeight".
			if (e.PropertyName.Equals("RowHeight") && enableEvents)
			{
				this.OnPropertyChanged("RowHeight");
			}
		}

        /// <summary>
		/// Columns the collection changed.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        private void Columns_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
			{
				if (e.OldItems != null)
				{
					// Only the first removed column is handled, which fits collections changed one
					// item at a time.
					var dataTableColumnView = e.OldItems[0] as DataTableColumnView;
					selectedColumn = dataTableColumnView.ColumnName;

					dataTableColumnView.PropertyChanged -= DataTableColumnView_OnPropertyChange;

					// The whole zoomed width of the removed column is reported as a negative
					// change, for example -120 for an 80-wide column at zoom 1.5.
					changedColumnWidth = -(dataTableColumnView.ColumnWidth * this.zoom);

					for (int i = 0; i < dataTableConfigView.Rows.Count; i++)
					{
						if (dataTableConfigView.Rows[i].IsAnyColumnSelected)
						{
							// Removes the deleted column's key from every row string in the same
							// way as hiding a column does.
							int startIndex = dataTableConfigView.Rows[i].SelectedColumnKeys.IndexOf("::!!" + dataTableColumnView.ColumnName + "::!!");
							if (startIndex >= 0)
							{
								string[] imgChannels = { "::", "!!" };
								string[] imgArray = dataTableConfigView.Rows[i].SelectedColumnKeys.Split(imgChannels, StringSplitOptions.RemoveEmptyEntries);
								if (imgArray.Length == 1)
								{
									dataTableConfigView.Rows[i].SelectedColumnKeys = string.Empty;
								}
								else
								{
									dataTableConfigView.Rows[i].SelectedColumnKeys = dataTableConfigView.Rows[i].SelectedColumnKeys.Remove(startIndex, 4 + dataTableColumnView.ColumnName.Length);
								}
							}
						}
					}

					if (enableEvents)
					{
						OnPropertyChanged("DeleteColumn");
					}
				}
			}
			else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
			{
				if (e.NewItems[0] != null)
				{
					var dataTableColumnView = e.NewItems[0] as DataTableColumnView;
					
					selectedColumn = dataTableColumnView.ColumnName;
					
					// New columns are hooked so that hiding and other changes reach
					// OnPropertyChange.
					dataTableColumnView.PropertyChanged += DataTableColumnView_OnPropertyChange;
					
					// The change is reported as 100 zoomed units, whatever width the new column
					// was actually given.
					changedColumnWidth = 100 * this.zoom;

					if (enableEvents)
					{
						OnPropertyChanged("InsertColumn");
					}
				}
			}
		}

		/// <summary>
		/// Rows the collection changed.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        private void Rows_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
			{
				// Only the first removed row is handled. Its handler is detached, and its zoomed
				// height is reported as a negative change.
				DataTableRowView deletedRow = e.OldItems[0] as DataTableRowView;
				deletedRow.PropertyChanged -= DataTableRowView_PropertyChanged;

				changedRowHeight = -(deletedRow.Height * this.zoom);

				for (int i = 0; i < dataTableConfigView.Columns.Count; i++)
				{
					// Every column counter is lowered by one for each removed row.
					dataTableConfigView.Columns[i].Select--;
				}

				if (enableEvents)
				{
					OnPropertyChanged("DeleteRow");
				}
			}
			else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
			{
				(e.NewItems[0] as DataTableRowView).PropertyChanged += DataTableRowView_PropertyChanged;

			    // A new row is reported as the zoomed minimum row height.
			    this.changedRowHeight = this.MinimumRowHeight;

				if (enableEvents)
				{
					OnPropertyChanged("InsertRow");
				}
			}
			else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
			{
                // After a Reset nothing is counted as visible until SetRowPosition runs again.
                this.rowCount = 0;

                if (enableEvents)
				{
					OnPropertyChanged("ClearRows");
				}
			}
		}

		/// <summary>
		/// Handles the PropertyChanged event of the DataTableConfigView control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void DataTableConfigView_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only number-format and alignment changes of the table settings are forwarded, under
			// their own names.
			if (e.PropertyName.Equals("TabDig") || e.PropertyName.Equals("TabAlign")
				|| e.PropertyName.Equals("DecimalSeparator") || e.PropertyName.Equals("ThousandsSeparator"))
			{
				if (this.enableEvents)
				{
					this.OnPropertyChanged(e.PropertyName);
				}
			}
		}

		/// <summary>
		/// Data table access view on property change.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
		private void DataTableAccessView_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// A sort or filter rebuilds the row views, so selections stored on the old row objects
			// would be lost. They are therefore saved by DataRow first.
			if (e.PropertyName.Equals("Sort") || e.PropertyName.Equals("Filter"))
			{
				selectedRows.Clear();
				selectedColumnsKey.Clear();

				for (int row = 0; row < dataTableConfigView.Rows.Count; row++)
				{
					if (dataTableConfigView.Rows[row].IsAnyColumnSelected)
					{
						selectedRows.Add(dataTableConfigView.Rows[row].DataTableRow);
						selectedColumnsKey.Add(dataTableConfigView.Rows[row].SelectedColumnKeys);

						string[] imgChannels = { "::", "!!" };
						string[] imgArray = dataTableConfigView.Rows[row].SelectedColumnKeys.Split(imgChannels, StringSplitOptions.RemoveEmptyEntries);

						for (int i = 0; i < imgArray.Length; i++)
						{
							// Each saved key lowers its column counter, and the same keys raise it
							// again below if the row survives the rebuild.
							dataTableConfigView.Columns[imgArray[i]].Select -= 1;
						}
					}
				}

                if (e.PropertyName.Equals("Filter") || e.PropertyName.Equals("Sort"))
				{
                    // The collection handler is detached while the rows are rebuilt, so the
                    // rebuild raises no "InsertRow" or "DeleteRow" notices. The handler is then
                    // attached to the new collection.
                    this.dataTableConfigView.Rows.CollectionChanged -= Rows_CollectionChanged;

					if (this.dataTableConfigView != null && this.dataTableConfigView.Rows != null)
					{
						foreach (var r in this.dataTableConfigView.Rows)
						{
							r.PropertyChanged -= DataTableRowView_PropertyChanged;
						}
					}

					// Rebuilds the row views in the new sort and filter order. The new views are
					// then hooked one by one.
					dataTableConfigView.CreateNewRowsView();
                    this.dataTableConfigView.Rows.CollectionChanged += Rows_CollectionChanged;
					if (this.dataTableConfigView != null && this.dataTableConfigView.Rows != null)
					{
						foreach (var r in dataTableConfigView.Rows)
						{
							r.PropertyChanged += DataTableRowView_PropertyChanged;
						}
					}
				}

				for (int i = 0; i < selectedRows.Count; i++)
				{
					// Rows removed by a filter are not found, so their selection is dropped and
					// their columns keep the lowered counters.
					if (this.dataTableConfigView.Rows.Contains(selectedRows[i]))
					{
						DataRow keyRow = selectedRows[i];
						// The config view's row collection is indexed by DataRow here, so the
						// selection follows the data row to its new position.
						dataTableConfigView.Rows[keyRow].SelectedColumnKeys = selectedColumnsKey[i];

						string[] imgChannels = { "::", "!!" };
						string[] imgArray = dataTableConfigView.Rows[keyRow].SelectedColumnKeys.Split(imgChannels, StringSplitOptions.RemoveEmptyEntries);

						for (int j = 0; j < imgArray.Length; j++)
						{
							dataTableConfigView.Columns[imgArray[j]].Select += 1;
						}
					}
				}

				if (enableEvents)
				{
					// Forwarded only after the selection is restored, so the view redraws with the
					// right cells marked.
					if (e.PropertyName.Equals("Sort"))
					{
						OnPropertyChanged("Sort");
					}
					else if (e.PropertyName.Equals("Filter"))
					{
						OnPropertyChanged("Filter");
					}
				}
			}
			else if (e.PropertyName.Equals("DataTable"))
			{
				if (enableEvents)
				{
					OnPropertyChanged("DataTable");
				}
			}
		}

        /// <summary>
		/// Inserts the new column.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <param name="values">The values.</param>
		/// <param name="dataType">Type of the data.</param>
		/// <param name="defaultValue">The default value.</param>
		/// <param name="columnCaption">The column caption.</param>
		/// <param name="columnExpression">The column expression.</param>
        private void InsertColumn(int index, List<object> values, Type dataType, object defaultValue, string columnCaption, string columnExpression = null)
		{
			// The access view creates the column and may return null, in which case nothing more
			// happens. The returned ColumnName is the key used in the config view.
			DataColumn column = this.dataTableAccessView.InsertNewColumn(index, columnCaption, values, dataType, defaultValue);

			if (column != null)
			{
				this.dataTableConfigView.Columns[column.ColumnName].ColumnColor = this.ColumnColor;

				// A non-null expression marks the column as calculated and stores the expression,
				// which is how InsertNewCalculatedColumn differs from a plain insert.
				if (columnExpression != null)
				{
					this.dataTableConfigView.Columns[column.ColumnName].IsCalculated = true;

					this.dataTableConfigView.Columns[column.ColumnName].ColumnExpression = columnExpression;
				}
			}
		}

		/// <summary>
		/// Deletes selected columns.
		/// </summary>
		/// <param name="columns">The columns.</param>
		private bool DeleteColumns(List<string> columns)
		{
			bool isDelete = true;
			if (columns == null || columns.Count == 0)
			{
                return false;
            }

			// Deletes from the end of the list. Every deletion is attempted even after one fails,
			// and the result is true only if all succeeded.
			for (int colsIndex = columns.Count - 1; colsIndex >= 0; colsIndex--)
			{
				bool delCol = this.dataTableAccessView.DeleteColumn(columns[colsIndex]);

			    isDelete = isDelete && delCol;
            }

			return isDelete;
		}

        /// <summary>
		/// Deletes selected rows.
		/// </summary>
		/// <param name="indexOfRowsForDelet">The index of rows for delet.</param>
		private bool DeleteRows(List<int> indexOfRowsForDelet)
		{
			bool isDelete = true;
			if (indexOfRowsForDelet == null || indexOfRowsForDelet.Count == 0)
			{
                return false;
            }

			// Sorts the caller's list in place and deletes from the highest index down, so earlier
			// deletions do not shift rows still waiting. For example, [4, 1] deletes 4, then 1.
			indexOfRowsForDelet.Sort();
			for (int rowsIndex = indexOfRowsForDelet.Count - 1; rowsIndex >= 0; rowsIndex--)
			{
				bool delRow = this.dataTableAccessView.DeleteRow(indexOfRowsForDelet[rowsIndex]);

			    isDelete = isDelete && delRow;
			}

			return isDelete;
		}

        /// <summary>
		/// Selects rows in range.
		/// </summary>
		/// <param name="row1">The row1.</param>
		/// <param name="row2">The row2.</param>
		/// <param name="columnName">Name of the column.</param>
		/// <param name="remove">if set to <c>true</c> [remove].</param>
        private void SelectRows(int row1, int row2, string columnName, bool remove)
		{
			// A row range covers all columns from 0 to the last. The second boundary's column
			// index comes from the access view's column count.
			DataTableItem firstBoundary = new DataTableItem(0, Math.Min(row1, row2), columnName);
			DataTableItem secondBoundary = new DataTableItem(this.DataTableAccessView.ColumnCount - 1, Math.Max(row1, row2), columnName);

			this.SelectItems(firstBoundary, secondBoundary, remove);
		}

        /// <summary>
		/// Selects columns in range.
		/// </summary>
		/// <param name="column1">The column1.</param>
		/// <param name="column2">The column2.</param>
		/// <param name="columnName1">Name of the column1.</param>
		/// <param name="columnName2">Name of the column2.</param>
		/// <param name="remove">if set to <c>true</c> [remove].</param>
        private void SelectColumns(int column1, int column2, string columnName1, string columnName2, bool remove)
		{
			this.dataTableConfigView.GetColumnKeys();

			// The boundaries are ordered by index, and each column name goes with its index.
			string lastColName = column1 < column2 ? columnName1 : columnName2;
			DataTableItem firstBoundary = new DataTableItem(Math.Min(column1, column2), 0, lastColName);
			
			lastColName = column1 < column2 ? columnName2 : columnName1;
			DataTableItem secondBoundary = new DataTableItem(Math.Max(column1, column2), this.DataTableAccessView.RowCount - 1, lastColName);

			this.SelectItems(firstBoundary, secondBoundary, remove);
		}

        /// <summary>
		/// Selects items with an array of first and second column values.
		/// </summary>
		/// <param name="firstBoundary">The first boundary.</param>
		/// <param name="secondBoundary">The second boundary.</param>
		/// <param name="remove">if set to <c>true</c> [remove].</param>
        private void SelectItems(DataTableItem firstBoundary, DataTableItem secondBoundary, bool remove)
		{
			// Clears everything, then writes back the snapshot and recounts the counters from it.
			// The rectangle below is applied on top, so Ctrl-selections survive.
			this.DeselectAll();

			foreach (DataTableItem item in this.selectionStock)
			{
				int k = item.Row;
				dataTableConfigView.Rows[k].SelectedColumnKeys = item.ColumnsNames;
				List<string> selectedColumnKeys = dataTableConfigView.Rows[k].GetSelectedColumns();

				for (int keyIndex = 0; keyIndex < selectedColumnKeys.Count; keyIndex++)
				{
					dataTableConfigView.Columns[selectedColumnKeys[keyIndex]].Select += 1;
				}
			}

			// The boundaries may be given in any order; the rectangle is normalised to the smaller
			// and larger column and row.
			int firstCol = Math.Min(firstBoundary.Column, secondBoundary.Column);
			
			int lastCol = Math.Max(firstBoundary.Column, secondBoundary.Column);
			
			int firstRow = Math.Min(firstBoundary.Row, secondBoundary.Row);
			
			int lastRow = Math.Max(firstBoundary.Row, secondBoundary.Row);

			int j;
			
			List<string> columnKeys = dataTableConfigView.GetColumnKeys();

			// j is a position in the key list that runs along with column index i. It starts at
			// the key of the left boundary, or at 0 when a boundary has no name.
			if (firstBoundary.ColumnsNames == null || secondBoundary.ColumnsNames == null)
			{
				j = 0;
			}
			else
			{
				int firstKeyIndex = columnKeys.IndexOf(firstBoundary.ColumnsNames);
				int lastKeyIndex = columnKeys.IndexOf(secondBoundary.ColumnsNames);
				j = Math.Min(firstKeyIndex, lastKeyIndex);
			}

			for (int i = firstCol; i <= lastCol; i++)
			{
				// Hidden columns are skipped, but j still moves on, so keys and indices stay
				// paired.
				if (dataTableConfigView.Columns[i].Visible == Visibility.Hidden)
				{
					j++;

					continue;
				}

				for (int r = firstRow; r <= lastRow; r++)
				{
					DataTableItem itemForSelOper = new DataTableItem(i, r, columnKeys[j]);
					string itemColNames = "::!!" + itemForSelOper.ColumnsNames + "::!!";
					if (!remove)
					{
						if (!this.SelectionStockContainsItem(itemForSelOper))
						{
							// An empty string gets the full form, for example "::!!A::!!". A
							// non-empty string already ends with the delimiter, so "B::!!" is
							// appended to give "::!!A::!!B::!!", unless the key is already there.
							// A null string gets nothing.
							if (dataTableConfigView.Rows[itemForSelOper.Row].SelectedColumnKeys != null && dataTableConfigView.Rows[itemForSelOper.Row].SelectedColumnKeys.Length == 0)
							{
								dataTableConfigView.Rows[itemForSelOper.Row].SelectedColumnKeys += itemColNames;
								// The counter is addressed by j, the key position, so column and
								// key lists must share their order.
								dataTableConfigView.Columns[j].Select += 1;
							}
							else if (!string.IsNullOrEmpty(dataTableConfigView.Rows[itemForSelOper.Row].SelectedColumnKeys))
							{
								if (dataTableConfigView.Rows[itemForSelOper.Row].SelectedColumnKeys.IndexOf(itemColNames) < 0)
								{
									dataTableConfigView.Rows[itemForSelOper.Row].SelectedColumnKeys += itemForSelOper.ColumnsNames + "::!!";
									dataTableConfigView.Columns[j].Select += 1;
								}
							}
						}
					}
					else
					{
						// In remove mode only cells saved in the snapshot are taken out. A row
						// that holds only this key becomes empty, and otherwise the key and its
						// leading delimiter are cut out.
						if (this.SelectionStockContainsItem(itemForSelOper))
						{
							string[] imgChannels = { "::", "!!" };
							string[] imgArray = dataTableConfigView.Rows[itemForSelOper.Row].SelectedColumnKeys.Split(imgChannels, StringSplitOptions.RemoveEmptyEntries);

							if (imgArray.Length == 1)
							{
								dataTableConfigView.Rows[itemForSelOper.Row].SelectedColumnKeys = string.Empty;
								dataTableConfigView.Columns[j].Select -= 1;
							}
							else
							{
								int startIndex = dataTableConfigView.Rows[itemForSelOper.Row].SelectedColumnKeys.IndexOf("::!!" + itemForSelOper.ColumnsNames + "::!!");
								if (startIndex >= 0)
								{
									dataTableConfigView.Rows[itemForSelOper.Row].SelectedColumnKeys = dataTableConfigView.Rows[itemForSelOper.Row].SelectedColumnKeys.Remove(startIndex, 4 + itemForSelOper.ColumnsNames.Length);
									dataTableConfigView.Columns[j].Select -= 1;
								}
							}
						}
					}
				}

				j++;
			}

			OnPropertyChanged("SelectedItems");
		}

        /// <summary>
		/// Selections stock contains item.
		/// </summary>
		/// <param name="item">The item.</param>
		/// <returns></returns>
        private bool SelectionStockContainsItem(DataTableItem item)
		{
			if (selectionStock.ContainsItemWithRowColumnName(item.Row, item.ColumnsNames))
			{
                return true;
            }
			else
			{
                return false;
            }
		}

        /// <summary>
		/// Sets the selection second boundary.
		/// </summary>
		/// <param name="boundary">The boundary.</param>
		/// <returns></returns>
        private DataTableItem SetSelectionSecondBoundary(DataTableItem boundary)
		{
			if (boundary != null)
			{
				if (selectionFirstBoundary.Column == -1)
				{
					// Header anchors stretch the range to the edge of the table. For a row header
					// with the pointer at row 50 of a 20-row table, the corner becomes (last
					// column, 19).
					int row = Math.Min(Math.Max(0, boundary.Row), this.DataTableAccessView.RowCount - 1);

					return new DataTableItem(this.DataTableAccessView.ColumnCount - 1, row, boundary.ColumnsNames);
				}
				else if (selectionFirstBoundary.Row == -1)
				{
					int col = Math.Min(Math.Max(0, boundary.Column), this.DataTableAccessView.ColumnCount - 1);

					return new DataTableItem(col, this.DataTableAccessView.RowCount - 1, boundary.ColumnsNames);
				}

				// Cell anchors clamp the corner into the table on both axes, so a drag outside the
				// grid stops at the last cell.
				int column = Math.Min(Math.Max(0, boundary.Column), this.DataTableAccessView.ColumnCount - 1);
				int row1 = Math.Min(Math.Max(0, boundary.Row), this.DataTableAccessView.RowCount - 1);

				return new DataTableItem(column, row1, boundary.ColumnsNames);
			}

			return null;
		}

        /// <summary>
		/// Clears selected items and bounds list.
		/// </summary>
		private void ClearSelectedItemsAndBoundsList()
		{
			// Same reset as DeselectAll, but it runs whether selection is enabled or not and
			// raises no notice.
			for (int row = 0; row < dataTableConfigView.Rows.Count; row++)
			{
				dataTableConfigView.Rows[row].SelectedColumnKeys = string.Empty;
			}

			for (int col = 0; col < dataTableConfigView.Columns.Count; col++)
			{
				dataTableConfigView.Columns[col].Select = -1;
			}
		}

        /// <summary>
		/// Updates the selection.
		/// </summary>
		/// <param name="firstBoundary">The first boundary.</param>
		/// <param name="secondBoundary">The second boundary.</param>        
        private void UpdateSelection(DataTableItem firstBoundary, DataTableItem secondBoundary)
		{
			// A row-header anchor selects whole rows. If the snapshot already holds the whole
			// anchor row, the rows are removed instead, which makes a Ctrl-click on a selected row
			// header a toggle.
			if (firstBoundary.Column == -1)
			{
			    int row1 = firstBoundary.Row;
			    int row2 = secondBoundary.Row;

				bool anyRowContainsAnItem = RowOrColumnContainsAnyItem(row1, true);

				SelectRows(row1, row2, firstBoundary.ColumnsNames, anyRowContainsAnItem);

				return;
			}

			// A column-header anchor works the same way for whole columns.
			if (firstBoundary.Row == -1)
			{
			    int column1 = firstBoundary.Column;
			    int column2 = secondBoundary.Column;

				bool anyColumnContainsAnItem = RowOrColumnContainsAnyItem(column1, false);

				SelectColumns(column1, column2, firstBoundary.ColumnsNames, secondBoundary.ColumnsNames, anyColumnContainsAnItem);

				return;
			}

			// A cell that is already in the snapshot is toggled off, and any other cell is added.
			bool needToRemove = SelectionStockContainsItem(firstBoundary);

			selectionSecondBoundary = secondBoundary;

			SelectItems(firstBoundary, secondBoundary, needToRemove);
		}

        /// <summary>
		/// Rows the or column contains any item.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <param name="row">if set to <c>true</c> [row].</param>
		/// <returns></returns>
        private bool RowOrColumnContainsAnyItem(int index, bool row)
		{
			if (row)
			{
				// An empty snapshot cannot hold a full row, so Ctrl-clicking a row header in an
				// empty selection adds the rows.
				if (this.selectionStock.Count == 0)
				{
					return false;
				}

				// A row counts as full when the snapshot holds as many columns for it as the
				// access view has columns.
				if (selectionStock.NumberOfColumnsInSpecificRow(index) == this.dataTableAccessView.ColumnCount)
				{
					return true;
				}
			}
			else
			{
				string colName = this.dataTableConfigView.Columns[index].ColumnName;
				// A column counts as full when the snapshot holds it in as many rows as the access
				// view has rows.
				if (selectionStock.NumberOfSpecificColumn(colName) == this.dataTableAccessView.RowCount)
				{
					return true;
				}
			}

			return false;
		}

        /// <summary>
		/// Calculates data for the filter item.
		/// </summary>
		/// <param name="filterString">The filter string.</param>
		/// <returns></returns>
        private DataTableFilterItem CalculateFilterItem(string filterString)
		{
			string operatorFilter = string.Empty;

            string secBoundaryFilter = string.Empty;

			// Defaults to the text between the first and the last quote, which is the value of a
			// single comparison such as "A = '5'".
			int start = filterString.IndexOf("'") + 1;
			int length = filterString.LastIndexOf("'") - filterString.IndexOf("'") - 1;

			filterString = filterString.Trim();

			// A "between" text such as "A > '1' AND A < '5'" gives the lower bound from after ">
			// '" up to the quote before AND, here "1", and the upper bound after "< '" up to the
			// last quote, here "5".
			if (filterString.Contains("AND"))
			{
                secBoundaryFilter = filterString.Substring(filterString.IndexOf(">") + 3, filterString.IndexOf("AND") - filterString.IndexOf(">") - 5);
				operatorFilter = ">";
				start = filterString.IndexOf('<') + 3;
				length = filterString.LastIndexOf("'") - start;
			}
			else if (filterString.Contains("<>"))
			{
				operatorFilter = "<>";
			}
			else if (filterString.Contains("<"))
			{
				operatorFilter = "<";
			}
			else if (filterString.Contains(">"))
			{
				operatorFilter = ">";
			}
			else if (filterString.Contains("="))
			{
				operatorFilter = "=";
			}
			else if (filterString.Contains("LIKE"))
			{
				operatorFilter = "LIKE";
				// Drops the wildcards inside the quotes, so "A LIKE '%ab%'" gives "ab".
				start += 1;
				length -= 2;
			}

			// The column name is everything before the operator, trimmed. Bracketed names keep
			// their brackets.
			string columnNameFilter = filterString.Substring(0, filterString.IndexOf(operatorFilter));
			columnNameFilter = columnNameFilter.Trim();

			// Quotes inside a value were doubled by ApplyFilter and are undoubled here.
			string valueFilter = filterString.Substring(start, length).Replace("''", "'");

			var chartFilterItem = new DataTableFilterItem(this, columnNameFilter, operatorFilter, secBoundaryFilter, valueFilter);

			return chartFilterItem;
		}

		/// <summary>
		/// Called when [selection property changed].
		/// </summary>
		/// <param name="name">The name.</param>
		private void OnSelectionPropertyChanged(string name)
		{
			// The dependent default value is updated before the item change is announced.
			UpdatePropertyInSelection(name);
			OnPropertyChanged(name);
		}

		/// <summary>
		/// Updates the property in selection.
		/// </summary>
		/// <param name="name">The name.</param>
		private void UpdatePropertyInSelection(string name)
		{
			switch (name)
			{
				case "DataTypeListItem":
					{
						// The default text shown for a new column depends on its type: empty for
						// text, "0" for whole numbers and "0.0" for decimals.
						if (this.dataTypeListItem.Value.Equals(DataType.String))
						{
							DefaultValue = string.Empty;
						}
						else if (this.dataTypeListItem.Value.Equals(DataType.Integer))
						{
							DefaultValue = "0";
						}
						else if (this.dataTypeListItem.Value.Equals(DataType.Double))
						{
							DefaultValue = "0.0";
						}
						break;
					}
			}
		}
		#endregion
    }
}
