/*
 * Turns a ListBox into a Rows × Columns grid of items inside a canvas taken from its template. Row
 * labels (letters, or numbers for large grids) and column numbers are drawn around the grid. The
 * Rows and Columns change callbacks only set two pending flags. LayoutUpdate, run on every Items
 * change or by a caller, consumes them: it rebuilds the grid definitions, places the items in
 * row-major order, sizes and centres the items host, and redraws the labels. In Multiple selection
 * mode, a press, a drag and a release on the canvas draw a rubber-band rectangle. On release, a
 * geometry hit test toggles each item under that rectangle. A plain click toggles the single item
 * hit instead.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Input;



namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Interaction logic for ObbevikCarrierControl.xaml
    /// </summary>
    public partial class ObbevikCarrierControl : ListBox
    {
        #region Member
        /// <summary>
        /// The point where the press began, in selectionCanvas coordinates. It is the fixed corner
        /// that SelectionMoved grows the rectangle from.
        /// </summary>
        private Point startPoint = new Point();
        /// <summary>
        /// Becomes true only once the pointer has moved past both system drag thresholds. A press
        /// that never gets that far runs no area hit test on release.
        /// </summary>
        private bool isStartSelection = false;
        /// <summary>
        /// Set on a left press in Multiple mode and cleared by SelectionFinished. Move and release
        /// handlers do nothing unless it is set.
        /// </summary>
        private bool isDown = false;

        /// <summary>
        /// This flag and columnsCountChanged are always set together by both change callbacks.
        /// LayoutUpdate clears both after a full pass.
        /// </summary>
        private bool rowsCountChanged = false;
        private bool columnsCountChanged = false;

        /// <summary>
        /// Filled by HitTestResultCallback during one RunHitTest and cleared at the start of the
        /// next.
        /// </summary>
        private List<DependencyObject> hitListResults = new List<DependencyObject>();

        /// <summary>
        /// Both template parts are looked up on the press and reset to null by SelectionFinished.
        /// They are non-null only while a press gesture is live.
        /// </summary>
        private Canvas selectionCanvas = null;
        private Rectangle selectionRectangle = null;

        /// <summary>
        /// There are 26 letters. Letters are used only while Rows is at most 16, so the index i - 1
        /// in SetRowLetters stays within the array.
        /// </summary>
        private string[] rowNameArr = { "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P", "Q", "R", "S", "T", "U", "V", "W", "X", "Y", "Z" };
        #endregion

        #region Properties
        public string[] RowNames { get { return rowNameArr; } }


        /// <summary>
        /// The default is 1. The callback only marks the layout as pending; nothing is redrawn
        /// until LayoutUpdate runs.
        /// </summary>
        public static readonly DependencyProperty RowsProperty = DependencyProperty.Register("Rows",
                                                                                                                    typeof(int), typeof(ObbevikCarrierControl),
                                                                                                                    new UIPropertyMetadata(1, new PropertyChangedCallback(OnRowsChanged)));


        public static readonly DependencyProperty ColumnsProperty = DependencyProperty.Register("Columns",
                                                                                                                        typeof(int), typeof(ObbevikCarrierControl),
                                                                                                                        new UIPropertyMetadata(1, new PropertyChangedCallback(OnColumnsChanged)));
        public int Rows
        {
            get { return (int)GetValue(RowsProperty); }

            set { SetValue(RowsProperty, value); }
        }

        public int Columns
        {
            get { return (int)GetValue(ColumnsProperty); }

            set { SetValue(ColumnsProperty, value); }
        }
        #endregion

        #region Constructor
        public ObbevikCarrierControl()
        {
            InitializeComponent();
        }
        #endregion

        #region Eventhandler
        /// <summary>
        /// Loadevent of Carriercontrol
        /// </summary>
        /// <param name="senderObject"></param>
        /// <param name="routedEventArgs"></param>
        private void CarrierControlLoad(Object senderObject, RoutedEventArgs routedEventArgs)
        {
            // Only sizes the selection canvas and the items host. Grid definitions and item
            // placement wait for LayoutUpdate.
            SetSizeOfItemsHost();
        }

        /// <summary>
        /// Eventhandler for a change of the property Rows
        /// </summary>
        /// <param name="dependencyObject"></param>
        /// <param name="dependencyPropertyChangedEventArgs"></param>
        private static void OnRowsChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            // Sets both flags even though only Rows changed. LayoutUpdate therefore always
            // rebuilds column and row definitions together.
            if (dependencyObject is ObbevikCarrierControl)
            {
                ((ObbevikCarrierControl)dependencyObject).rowsCountChanged = true;
                ((ObbevikCarrierControl)dependencyObject).columnsCountChanged = true;
            }
        }

        /// <summary>
        /// Eventhandler for a change of the property Columns
        /// </summary>
        /// <param name="dependencyObject"></param>
        /// <param name="dependencyPropertyChangedEventArgs"></param>
        private static void OnColumnsChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            if (dependencyObject is ObbevikCarrierControl)
            {
                ((ObbevikCarrierControl)dependencyObject).rowsCountChanged = true;
                ((ObbevikCarrierControl)dependencyObject).columnsCountChanged = true;
            }
        }

        /// <summary>
        /// eventhandler for a change of the item-property
        /// </summary>
        /// <param name="e"></param>
        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            // Every add, remove or reset of Items triggers a full layout pass. Item containers are
            // then indexed by position in the items host.
            LayoutUpdate();
        }
        #endregion

        #region Methods
        /// <summary>
        /// client can call these method to update layout if
        /// the layout has changed after the control is loaded
        /// </summary>
        public void LayoutUpdate()
        {
            // All four named template parts are required. If any is missing, the method returns
            // early and the pending flags stay set, so the rebuild runs on a later call.
            Canvas carrierControlSelectionCanvas = null;
            Grid carrierControlItemsHost = null;
            carrierControlSelectionCanvas = this.Template.FindName("carrierControlSelectionCanvas", this) as Canvas;
            if (carrierControlSelectionCanvas == null)
                return;
            carrierControlItemsHost = this.Template.FindName("carrierControlItemsHost", this) as Grid;
            if (carrierControlItemsHost == null)
                return;
            Grid carrierControlMainGrid = this.Template.FindName("carrierControlMainGrid", this) as Grid;
            if (carrierControlMainGrid == null)
                return;
            Border carrierControlBorder = this.Template.FindName("carrierControlBorder", this) as Border;
            if (carrierControlBorder == null)
                return;

            // column count and row count changed
            if (columnsCountChanged == true)
            {
                // The main grid keeps only the border and the selection canvas as children.
                // Anything else placed in it is dropped here.
                carrierControlMainGrid.Children.Clear();
                carrierControlMainGrid.Children.Add(carrierControlBorder);
                carrierControlMainGrid.Children.Add(carrierControlSelectionCanvas);
                if (carrierControlItemsHost != null)
                {
                    // Every column gets the same star weight, so all columns are equal in width.
                    // The main grid's own column definitions are cleared and not re-added, leaving
                    // it a single implicit column. A Columns value of 0 or less adds no columns.
                    carrierControlItemsHost.ColumnDefinitions.Clear();
                    ColumnDefinition column = null;

                    carrierControlMainGrid.ColumnDefinitions.Clear();
                    for (int i = 0; i < Columns; i++)
                    {
                        column = new ColumnDefinition();
                        column.Width = new GridLength(1.5, GridUnitType.Star);
                        carrierControlItemsHost.ColumnDefinitions.Add(column);
                    }
                    // With the main grid's definitions cleared, the canvas span falls back to 1
                    // inside SetMainGridChildrens.
                    SetMainGridChildrens(carrierControlMainGrid, carrierControlSelectionCanvas);
                    SetSizeOfItemsHost();
                }
            }

            // row count changed
            if (rowsCountChanged == true)
            {
                if (carrierControlItemsHost == null)
                {
                    carrierControlItemsHost = this.Template.FindName("carrierControlItemsHost", this) as Grid;
                }
                if (carrierControlItemsHost != null)
                {
                    carrierControlItemsHost.RowDefinitions.Clear();
                    // When the column branch already ran, the main grid children were reset there.
                    // Skipping the reset here avoids clearing them twice.
                    if (columnsCountChanged == false)
                    {
                        carrierControlMainGrid.Children.Clear();
                        carrierControlMainGrid.Children.Add(carrierControlBorder);
                        carrierControlMainGrid.Children.Add(carrierControlSelectionCanvas);
                    }
                    carrierControlMainGrid.RowDefinitions.Clear();
                    RowDefinition row = null;
                    int rowCounter = 0;
                    for (int i = 0; i < Rows; i++)
                    {
                        row = new RowDefinition();
                        // Rows use the same equal star weight as columns, so all rows are equal in
                        // height.
                        row.Height = new GridLength(1.5, GridUnitType.Star);
                        carrierControlItemsHost.RowDefinitions.Add(row);
                        rowCounter++;
                    }
                    SetMainGridChildrens(carrierControlMainGrid, carrierControlSelectionCanvas);
                }
            }

            if (carrierControlItemsHost == null)
            {
                carrierControlItemsHost = this.Template.FindName("carrierControlItemsHost", this) as Grid;
            }
            Canvas carrierControlMainCanvas = this.Template.FindName("carrierControlSelectionCanvas", this) as Canvas;

            if (carrierControlItemsHost != null)
            {
                // set row and column of items
                int currentRow = 0;
                int currentColumn = 0;
                // Items are placed in row-major order. With Columns = 3, item index 4 goes to row
                // 1, column 1. Children are indexed by item position, so the host must hold one
                // child per item, in Items order.
                for (int itemCounter = 0; itemCounter < this.Items.Count; itemCounter++)
                {
                    Grid.SetColumn(carrierControlItemsHost.Children[itemCounter], currentColumn);
                    Grid.SetRow(carrierControlItemsHost.Children[itemCounter], currentRow);
                    currentColumn++;
                    if (currentColumn >= Columns)
                    {
                        currentRow++;
                        currentColumn = 0;
                    }
                }

                //set Carriercontrol Border, rows and columnspan for the selection canvas 
                if (carrierControlBorder != null)
                {
                    Grid.SetColumn(carrierControlBorder, 0);
                    Grid.SetRow(carrierControlBorder, 0);
                    // Stretches the border across every main grid row and column, with a minimum
                    // span of 1.
                    int rowSpan = carrierControlMainGrid.RowDefinitions.Count;
                    int columnSpan = carrierControlMainGrid.ColumnDefinitions.Count;
                    if (rowSpan <= 0)
                    {
                        rowSpan = 1;
                    }
                    if (columnSpan <= 0)
                    {
                        columnSpan = 1;
                    }
                    Grid.SetRowSpan(carrierControlBorder, rowSpan);
                    Grid.SetColumnSpan(carrierControlBorder, columnSpan);

                }
            }

            // update common settings in items host
            SetSizeOfItemsHost();

            double carrierWidh = 0;
            // Shrinks the longer side so cells come out square. For example, a 400 × 200 host with
            // Rows = 2 and Columns = 8 gets height (400 / 8) × 2 = 100. When Rows equals Columns,
            // the host keeps its size.
            if (Rows > Columns)
            {
                carrierWidh = ((carrierControlItemsHost.Height / Rows) * Columns);
                carrierControlItemsHost.Width = carrierWidh;
            }
            else if (Columns > Rows)
            {
                carrierWidh = ((carrierControlItemsHost.Width / Columns) * Rows);
                carrierControlItemsHost.Height = carrierWidh;
            }
            // Uses the canvas size from the last layout pass rather than the Width and Height just
            // assigned.
            double mainGridHeight = carrierControlMainCanvas.ActualHeight;
            double mainGridWidth = carrierControlMainCanvas.ActualWidth;

            // Centres the host in the canvas. For example, a 440 × 240 canvas holding a 400 × 100
            // host gives left (440 − 400) / 2 = 20 and top (240 − 100) / 2 = 70.
            double carrierControlItemsHostleft = (mainGridWidth - carrierControlItemsHost.Width) / 2;
            double carrierControlItemsHostTop = (mainGridHeight - carrierControlItemsHost.Height) / 2;

            Canvas.SetLeft(carrierControlItemsHost, carrierControlItemsHostleft);
            Canvas.SetTop(carrierControlItemsHost, carrierControlItemsHostTop);

            // The pending flags are cleared only after a complete pass, so each Rows or Columns
            // change rebuilds once.
            columnsCountChanged = false;
            rowsCountChanged = false;

            // show letters
            SetRowLetters();
        }


        private void SetRowLetters()
        {

            // clear letters
            Canvas carrierControlMainCanvas = this.Template.FindName("carrierControlSelectionCanvas", this) as Canvas;
            // Every child whose exact type is ContentPresenter is treated as a label from an
            // earlier pass and removed. Other canvas children stay.
            if (carrierControlMainCanvas == null)
                return;
            // The label children are collected first, because removing them while enumerating
            // Children would invalidate the enumerator.
            List<UIElement> childsToRemove = new List<UIElement>();
            foreach (UIElement visualChild in carrierControlMainCanvas.Children)
            {
                if (visualChild.GetType() == typeof(ContentPresenter))
                {
                    childsToRemove.Add(visualChild);
                }
            }
            foreach (UIElement child in childsToRemove)
            {
                carrierControlMainCanvas.Children.Remove(child);
            }

            // add new letters and numbers


            Grid carrierControlItemsHost = this.Template.FindName("carrierControlItemsHost", this) as Grid;
            if (carrierControlItemsHost == null)
                return;

            // calc column and row width
            double itemHight = carrierControlItemsHost.Height / Rows;
            double itemWidth = carrierControlItemsHost.Width / Columns;
            // The variable named carrierControlItemsHostlLeft holds the host's top offset, and
            // carrierControlItemsHostlTop holds its left offset. Row labels use the first
            // vertically; column labels use the second horizontally.
            double carrierControlItemsHostlLeft = Canvas.GetTop(carrierControlItemsHost);
            double carrierControlItemsHostlTop = Canvas.GetLeft(carrierControlItemsHost);

            ContentPresenter cp = null;

            // add rows
            for (int i = 1; i <= Rows; i++)
            {
                bool showLetterOrNumber = true;
                if (Rows > 9)
                {
                    showLetterOrNumber = (i % 2 != 0);
                }
                if (showLetterOrNumber == true)
                {
                    cp = new ContentPresenter();
                    // Above 16 rows, numbers replace letters. Rows = 24 shows 1, 3, 5 … 23.
                    if (Rows > 16)
                    {
                        cp.Content = i;
                    }
                    else
                    {
                        cp.Content = RowNames.GetValue(i - 1);
                    }
                    // Centres the label on its row, then lifts it by half the font size. With host
                    // top 70, row height 50, i = 2 and FontSize 12: 70 + 100 − 25 − 6 = 139.
                    double rowPosition = carrierControlItemsHostlLeft + (itemHight * i - (itemHight / 2));
                    rowPosition -= (this.FontSize / 2);
                    Canvas.SetTop(cp, rowPosition);
                    // Row labels sit 15 units to the left of the host.
                    Canvas.SetLeft(cp, (carrierControlItemsHostlTop - 15));
                    carrierControlMainCanvas.Children.Add(cp);
                }
            }

            // add columns
            ContentPresenter cp2 = null;
            for (int i = 1; i <= Columns; i++)
            {
                bool showLetterOrNumber = true;
                // Column labels follow the same rule: more than 9 columns labels only odd columns.
                if (Columns > 9)
                {
                    showLetterOrNumber = (i % 2 != 0);
                }
                if (showLetterOrNumber == true)
                {
                    cp2 = new ContentPresenter();
                    cp2.Content = i;
                    // Centres the label on its column; with left 20, width 50 and i = 3 that is 20
                    // + 150 − 25 = 145. Only two-digit numbers are shifted left by half the font
                    // size.
                    double columnPosition = carrierControlItemsHostlTop + (itemWidth * i - (itemWidth / 2));
                    if (i > 9)
                    {
                        columnPosition -= (this.FontSize / 2);

                    }
                    Canvas.SetLeft(cp2, columnPosition);
                    // Column labels sit 15 units above the host.
                    Canvas.SetTop(cp2, (carrierControlItemsHostlLeft - 15));
                    carrierControlMainCanvas.Children.Add(cp2);
                }
            }
        }

        /// <summary>
        /// Eventhandler for the event PreviewMouseLeftButtonUp
        /// </summary>
        /// <param name="objectSender"></param>
        /// <param name="mouseButtonEventArgs"></param>
        private void OnControlLeftMouseBtnUp(object objectSender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            // calc mouse position
            Point mousePos = mouseButtonEventArgs.GetPosition((UIElement)objectSender);
            // The point is taken relative to the sender but tested against the selection canvas,
            // so the two must share coordinates.
            Canvas carrierControlSelectionCanvas = this.Template.FindName("carrierControlSelectionCanvas", this) as Canvas;
            if (carrierControlSelectionCanvas == null)
                return;

            // try to get mous pointer position on control
            HitTestResult hitResult = VisualTreeHelper.HitTest(carrierControlSelectionCanvas, mousePos);
            if (hitResult == null)
            {
                return;
            }

            // try to select/ unselect item
            if (selectionRectangle != null)
            {
                double rectWidth = selectionRectangle.Width;
                if (rectWidth.Equals(Double.NaN) == false && selectionRectangle.Width != 0)
                {
                }
                else
                {
                    double rectHeight = selectionRectangle.Height;
                    if (rectHeight.Equals(Double.NaN) == false && selectionRectangle.Height != 0)
                    {

                    }
                    else
                    {
                        // Only a hit on a Decorator counts. For each item, the method walks up
                        // from that Decorator to the first ListBoxItem ancestor and compares it
                        // with the item's container. The first match is toggled and the method
                        // returns.
                        for (int itemCounter = 0; itemCounter < Items.Count; itemCounter++)
                        {
                            Decorator decorator = hitResult.VisualHit as Decorator;
                            if (decorator != null)
                            {
                                // Find the item in the listbox ControlTemplate this visual is part of
                                // (WPF hit testing can only find the top most element under the mouse which may not be the items visual)
                                DependencyObject itemInItemsHost = this.ItemContainerGenerator.ContainerFromItem(this.Items[itemCounter]);
                                UIElement parentControl = decorator;
                                do
                                {
                                    // The walk stops at the first ListBoxItem, or at null when it
                                    // reaches the root.
                                    parentControl = (UIElement)VisualTreeHelper.GetParent(parentControl);
                                }
                                while (!(parentControl is ListBoxItem) && parentControl != null);
                                if (itemInItemsHost == parentControl && itemInItemsHost is ListBoxItem)
                                {
                                    ListBoxItem item = (ListBoxItem)itemInItemsHost;
                                    item.IsSelected = !item.IsSelected;
                                    return;
                                }

                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// sets the size of the carrier and items host
        /// </summary>
        private void SetSizeOfItemsHost()
        {

            Canvas carrierControlSelectionCanvas = this.Template.FindName("carrierControlSelectionCanvas", this) as Canvas;
            if (carrierControlSelectionCanvas != null)
            {
                // The canvas takes the control's size only after layout has given the control a
                // nonzero size. Until then, its Width and Height keep their previous values.
                if (this.ActualHeight > 0 && this.ActualWidth > 0)
                {
                    carrierControlSelectionCanvas.Width = this.ActualWidth;
                    carrierControlSelectionCanvas.Height = this.ActualHeight;
                }

                Grid carrierControlItemsHost = this.Template.FindName("carrierControlItemsHost", this) as Grid;
                if (carrierControlItemsHost != null)
                {
                    Canvas.SetLeft(carrierControlItemsHost, 20);
                    Canvas.SetTop(carrierControlItemsHost, 20);

                    // Leaves a 20-unit margin on each side. For example, a canvas width of 300
                    // gives a host width of 260. An unset (NaN) or smaller-than-40 width fails the
                    // check and gives 0.
                    if (carrierControlSelectionCanvas.Width >= 40)
                    {
                        carrierControlItemsHost.Width = carrierControlSelectionCanvas.Width - (20 * 2);
                    }
                    else
                    {
                        carrierControlItemsHost.Width = 0;
                    }

                    if (carrierControlSelectionCanvas.Height >= 40)
                    {
                        carrierControlItemsHost.Height = carrierControlSelectionCanvas.Height - (20 * 2);
                    }
                    else
                    {
                        carrierControlItemsHost.Height = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Set cols and rows for childrens of main grid
        /// </summary>
        /// <param name="carrierControlMainGrid"></param>
        /// <param name="carrierControlMainCanvas"></param>
        private void SetMainGridChildrens(Grid carrierControlMainGrid, Canvas carrierControlMainCanvas)
        {
            // Places the canvas at cell 0,0 and spans it over every main grid column and row. A
            // span must be at least 1, hence the floor.
            Grid.SetColumn(carrierControlMainCanvas, 0);
            Grid.SetRow(carrierControlMainCanvas, 0);

            int colCount = carrierControlMainGrid.ColumnDefinitions.Count;
            int rowCount = carrierControlMainGrid.RowDefinitions.Count;

            if (colCount <= 0)
            {
                colCount = 1;
            }

            Grid.SetColumnSpan(carrierControlMainCanvas, colCount);

            if (rowCount <= 0)
            {
                rowCount = 1;
            }
            Grid.SetRowSpan(carrierControlMainCanvas, rowCount);
        }

        private void OnCanvasPreviewMouseLeftButtonDown(object objectSender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            // The rubber-band selection is active only in Multiple selection mode. Other modes
            // leave the press to the ListBox.
            if (this.SelectionMode == SelectionMode.Multiple)
            {
                selectionCanvas = this.Template.FindName("carrierControlSelectionCanvas", this) as Canvas;
                if (selectionCanvas != null)
                {
                    selectionRectangle = this.Template.FindName("carrierControlSelectionRectangle", this) as Rectangle;
                    if (selectionRectangle != null)
                    {
                        // Records the anchor point and places the rectangle there. Capturing the
                        // mouse keeps move and release events arriving while the pointer is
                        // outside the canvas. Marking the event handled hides the press from later
                        // handlers that skip handled events.
                        isDown = true;
                        startPoint = mouseButtonEventArgs.GetPosition(selectionCanvas);
                        Canvas.SetLeft(selectionRectangle, startPoint.X);
                        Canvas.SetTop(selectionRectangle, startPoint.Y);
                        selectionCanvas.CaptureMouse();
                        mouseButtonEventArgs.Handled = true;
                        selectionRectangle.Visibility = Visibility.Visible;
                    }
                }
            }
        }

        private void OnCanvasPreviewMouseMove(object objectSender, MouseEventArgs mouseEventArgs)
        {
            if (isDown == true && selectionCanvas != null)
            {
                // A selection starts only after the pointer has moved beyond both the horizontal
                // and the vertical drag thresholds. A drag along one axis only never starts a
                // selection.
                if (isStartSelection == false)
                {
                    Point currentPoint = mouseEventArgs.GetPosition(selectionCanvas);
                    if (Math.Abs(currentPoint.X - startPoint.X) > System.Windows.SystemParameters.MinimumHorizontalDragDistance)
                    {
                        Point currentPoint2 = mouseEventArgs.GetPosition(selectionCanvas);
                        if (Math.Abs(currentPoint2.Y - startPoint.Y) > System.Windows.SystemParameters.MinimumVerticalDragDistance)
                        {
                            StartSelection();

                        }
                    }
                }

                // Once started, the rectangle follows every move until release.
                if (isStartSelection == true)
                {
                    SelectionMoved();
                }
            }
        }

        private void OnCanvasPreviewMouseLeftButtonUp(object objectSender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            // A release without a matching press from this control is ignored.
            if (isDown == true)
            {
                SelectionFinished();
                mouseButtonEventArgs.Handled = true;
            }
        }

        /// <summary>
        /// The cast to GeometryHitTestResult holds because RunHitTest passes
        /// GeometryHitTestParameters.
        /// </summary>
        HitTestResultBehavior HitTestResultCallback(HitTestResult hitTestResult)
        {
            // Retrieve the results of the hit test.
            System.Windows.Media.IntersectionDetail intersectionDetail = ((GeometryHitTestResult)hitTestResult).IntersectionDetail;

            switch (intersectionDetail)
            {
                case System.Windows.Media.IntersectionDetail.Empty:
                    return HitTestResultBehavior.Continue;
                // FullyContains means the visual encloses the whole selection geometry, as the
                // canvas or the host would. Such visuals are skipped, so enclosing containers are
                // not collected.
                case System.Windows.Media.IntersectionDetail.FullyContains:
                    return HitTestResultBehavior.Continue;
                // Visuals inside, crossing, or of unknown relation to the rectangle are collected,
                // and the walk continues through the rest of the tree.
                case System.Windows.Media.IntersectionDetail.FullyInside:
                    hitListResults.Add(hitTestResult.VisualHit);
                    return HitTestResultBehavior.Continue;
                case System.Windows.Media.IntersectionDetail.Intersects:
                    hitListResults.Add(hitTestResult.VisualHit);
                    return HitTestResultBehavior.Continue;
                case System.Windows.Media.IntersectionDetail.NotCalculated:
                    hitListResults.Add(hitTestResult.VisualHit);
                    return HitTestResultBehavior.Continue;
                default:
                    return HitTestResultBehavior.Stop;
            }
        }

        private void StartSelection()
        {
            isStartSelection = true;
        }

        private void SelectionMoved()
        {
            // Keeps the rectangle's width and height non-negative by moving its top-left corner
            // when the drag goes left or up. For example, start (100,100) and pointer (60,130)
            // give left 60, top 100, width 40 and height 30.
            if (selectionCanvas != null && selectionRectangle != null)
            {
                Point currentPoint = Mouse.GetPosition(selectionCanvas);
                double offsetX = currentPoint.X - startPoint.X;
                double offsetY = currentPoint.Y - startPoint.Y;

                // Zero offsets fall into this branch, so a rectangle that has not moved has size
                // 0.
                if (offsetX >= 0 && offsetY >= 0)
                {
                    Canvas.SetLeft(selectionRectangle, startPoint.X);
                    Canvas.SetTop(selectionRectangle, startPoint.Y);
                    selectionRectangle.Width = offsetX;
                    selectionRectangle.Height = offsetY;
                }
                else
                {
                    // Launch left-top
                    if (offsetX < 0 && offsetY < 0)
                    {
                        offsetY = Math.Abs(offsetY);
                        offsetX = Math.Abs(offsetX);

                        Canvas.SetLeft(selectionRectangle, startPoint.X - offsetX);
                        Canvas.SetTop(selectionRectangle, startPoint.Y - offsetY);
                        selectionRectangle.Width = offsetX;
                        selectionRectangle.Height = offsetY;
                    }
                    else
                    {
                        // Launch left-bottom
                        if (offsetX < 0)
                        {
                            offsetX = Math.Abs(offsetX);
                            Canvas.SetLeft(selectionRectangle, startPoint.X - offsetX);
                            Canvas.SetTop(selectionRectangle, startPoint.Y);
                            selectionRectangle.Width = offsetX;
                            selectionRectangle.Height = offsetY;
                        }
                        else
                        {
                            // Launch right-top
                            if (offsetY < 0)
                            {
                                offsetY = Math.Abs(offsetY);
                                Canvas.SetLeft(selectionRectangle, startPoint.X);
                                Canvas.SetTop(selectionRectangle, startPoint.Y - offsetY);
                                selectionRectangle.Width = offsetX;
                                selectionRectangle.Height = offsetY;
                            }
                        }
                    }
                }
            }
        }

        private void SelectionFinished()
        {
            if (selectionRectangle != null && selectionCanvas != null)
            {
                // Capturing with CaptureMode.None releases the capture taken on the press.
                Mouse.Capture(selectionCanvas, CaptureMode.None);
                // A plain click skips the hit test and the reset, leaving the rectangle's size as
                // it was.
                if (isStartSelection == true)
                {
                    RunHitTest();

                    // Set default values to selctionrectangle
                    SetDefaultValuesToSlectionRectangle();
                }
            }
            // All gesture state is cleared whatever happened above, so the next press starts
            // fresh.
            isDown = false;
            isStartSelection = false;
            selectionCanvas = null;
            selectionRectangle = null;
        }



        private void RunHitTest()
        {
            if (selectionRectangle != null && selectionCanvas != null)
            {
                // Builds the selection geometry from the rectangle's Canvas position and explicit
                // size in canvas coordinates.
                Point point = new Point(Canvas.GetLeft(selectionRectangle), Canvas.GetTop(selectionRectangle));
                RectangleGeometry clipPart = new RectangleGeometry(new Rect(point, new Size(selectionRectangle.Width, selectionRectangle.Height)));

                hitListResults.Clear();
                VisualTreeHelper.HitTest(selectionCanvas, null,
               new HitTestResultCallback(HitTestResultCallback),
               new GeometryHitTestParameters(clipPart));

                // Select or unselect the recently hited listboxitems
                if (hitListResults.Count > 0)
                {
                    // Each item is toggled at most once, by the first collected Decorator whose
                    // ListBoxItem ancestor is that item's container. Items without a generated
                    // container get null and are never matched. Items already selected inside the
                    // rectangle become unselected.
                    for (int itemCounter = 0; itemCounter < this.Items.Count; itemCounter++)
                    {
                        for (int hitCounter = 0; hitCounter < hitListResults.Count; hitCounter++)
                        {
                            Decorator decorator = hitListResults[hitCounter] as Decorator;
                            if (decorator != null)
                            {
                                // Find the item in the listbox ControlTemplate this visual is part of
                                // (WPF hit testing can only find the top most element under the mouse which may not be the items visual)
                                DependencyObject itemInItemsHost = this.ItemContainerGenerator.ContainerFromItem(this.Items[itemCounter]);
                                UIElement parentControl = decorator;
                                do
                                {
                                    parentControl = (UIElement)VisualTreeHelper.GetParent(parentControl);
                                }
                                while (!(parentControl is ListBoxItem) && parentControl != null);
                                if (itemInItemsHost == parentControl && itemInItemsHost is ListBoxItem)
                                {
                                    ListBoxItem item = (ListBoxItem)itemInItemsHost;
                                    item.IsSelected = !item.IsSelected;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        private void SetDefaultValuesToSlectionRectangle()
        {
            if (this.selectionRectangle != null)
            {
                // Hides the rectangle and zeroes its position and size. The next drag then grows
                // from nothing, and the click path in OnControlLeftMouseBtnUp sees a zero size.
                this.selectionRectangle.Visibility = Visibility.Collapsed;
                Canvas.SetLeft(this.selectionRectangle, 0);
                Canvas.SetTop(this.selectionRectangle, 0);
                this.selectionRectangle.Width = 0;
                this.selectionRectangle.Height = 0;
            }
        }
        #endregion


    }
}
