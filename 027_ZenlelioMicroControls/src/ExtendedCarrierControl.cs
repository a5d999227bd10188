/*
 * Adds rubber-band multi-selection to a carrier list control and pushes its Rows and Columns
 * values into named template parts. Changes to Rows or Columns go through StyleChanged to
 * UpdateStyle, which finds the items panel and the two text panels by name and copies the counts
 * across, and the Loaded handlers repeat this for panels that load later. In Multiple selection
 * mode a left press adds a hidden rectangle to MainGrid and records where the drag starts, and
 * each mouse move resizes that rectangle. On release, the area under the rectangle is hit-tested,
 * the ListBoxItems found there are toggled, and the SelectionFinished command runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Collections.Generic;
using Zenlelio.Micro.Utilities;
namespace Zenlelio.Micro.Controls
{
    public partial class ExtendedCarrierControl
    {
        /// <summary>
        /// Rows and Columns default to 1, and any change to either is passed to StyleChanged.
        /// </summary>
        public static readonly DependencyProperty RowsProperty = DependencyProperty.Register("Rows", typeof(int), typeof(ExtendedCarrierControl), new UIPropertyMetadata(1, StyleChanged));
        public static readonly DependencyProperty ColumnsProperty = DependencyProperty.Register("Columns", typeof(int), typeof(ExtendedCarrierControl), new UIPropertyMetadata(1, StyleChanged));
        /// <summary>
        /// This shares the StyleChanged callback, but UpdateStyle acts only on the names Rows and
        /// Columns, so setting the command changes no panel.
        /// </summary>
        public static readonly DependencyProperty SelectionFinishedProperty = DependencyProperty.Register("SelectionFinished", typeof(System.Windows.Input.ICommand), typeof(ExtendedCarrierControl), new UIPropertyMetadata(StyleChanged));
        public System.Windows.Input.ICommand SelectionFinished
        {
            get { return (System.Windows.Input.ICommand)GetValue(SelectionFinishedProperty); }
            set { SetValue(SelectionFinishedProperty, value); }
        }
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
        /// <summary>
        /// point where the mouse is first pressed down on the background of CarrierControl
        /// </summary>
        private Point startPoint = new Point();
        /// <summary>
        /// Filled by HitTestResultCallback during RunHitTest and cleared at the start of each
        /// RunHitTest, so it only ever holds the hits of the current selection.
        /// </summary>
        private List<DependencyObject> hitListResults = new List<DependencyObject>();
        private ZisCarrierItemsPanel itemsPanel;
        /// <summary>
        /// Non-null only from a left press in Multiple mode until the following release, and
        /// OnMouseMove and RunHitTest treat null as no drag in progress.
        /// </summary>
        private Rectangle moveRect;
        public ExtendedCarrierControl()
        {
            InitializeComponent();

            // The as cast gives null when the part is absent or of another type, so
            // OnControlLoaded and UpdateStyle try the lookup again.
            itemsPanel = this.Template.FindName("ItemsHostPanel", this) as ZisCarrierItemsPanel;
        }

        /// <summary>
        /// The cast holds because both properties using this callback are registered with
        /// ExtendedCarrierControl as owner.
        /// </summary>
        private static void StyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ExtendedCarrierControl)d).UpdateStyle(e.Property.Name);
        }
        private void OnControlLoaded(object sender, RoutedEventArgs e)
        {
            if (itemsPanel == null)
            {
                itemsPanel = this.Template.FindName("ItemsHostPanel", this) as ZisCarrierItemsPanel;
            }
        }
        private void UpdateStyle(string Name)
        {
            if (Name == "Rows" |
                Name == "Columns")
            {
                if (itemsPanel == null)
                {
                    itemsPanel = this.Template.FindName("ItemsHostPanel", this) as ZisCarrierItemsPanel;
                }
                if (itemsPanel != null)
                {
                    // The items panel gets only Rows, while Columns goes to the horizontal text
                    // panel and Rows to the vertical one.
                    itemsPanel.Rows = Rows;
                }

                Zenlelio.Micro.Controls.ZisCarrierHorizontalTextPanel horzTextPanel = this.Template.FindName("HorzTextPanel", this) as Zenlelio.Micro.Controls.ZisCarrierHorizontalTextPanel;
                if (horzTextPanel != null)
                {
                    horzTextPanel.Columns = Columns;
                }

                Zenlelio.Micro.Controls.ZisCarrierVerticalTextPanel vertTextPanel = this.Template.FindName("VertTextPanel", this) as Zenlelio.Micro.Controls.ZisCarrierVerticalTextPanel;
                if (vertTextPanel != null)
                {
                    vertTextPanel.Rows = Rows;
                }
            }
        }
        /// <summary>
        /// Repeats the Columns copy from UpdateStyle for the case where the property was set before
        /// this panel existed.
        /// </summary>
        private void OnHorzPanelLoaded(object sender, RoutedEventArgs e)
        {
            Zenlelio.Micro.Controls.ZisCarrierHorizontalTextPanel horzTextPanel = this.Template.FindName("HorzTextPanel", this) as Zenlelio.Micro.Controls.ZisCarrierHorizontalTextPanel;
            if (horzTextPanel != null)
            {
                horzTextPanel.Columns = Columns;
            }
        }
        /// <summary>
        /// Repeats the Rows copy from UpdateStyle for the vertical panel once it has loaded.
        /// </summary>
        private void OnVertPanelLoaded(object sender, RoutedEventArgs e)
        {
            Zenlelio.Micro.Controls.ZisCarrierVerticalTextPanel vertTextPanel = this.Template.FindName("VertTextPanel", this) as Zenlelio.Micro.Controls.ZisCarrierVerticalTextPanel;
            if (vertTextPanel != null)
            {
                vertTextPanel.Rows = Rows;
            }
        }
        private void OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this.SelectionMode == System.Windows.Controls.SelectionMode.Multiple)
            {
                moveRect = new Rectangle();
                // Spanning 4 rows and columns with Left/Top alignment lets the Margin place the
                // rectangle relative to the grid's top-left corner instead of within a single
                // cell.
                Grid.SetRowSpan(moveRect, 4);
                Grid.SetColumnSpan(moveRect, 4);
                moveRect.Visibility = Visibility.Hidden;
                moveRect.HorizontalAlignment = HorizontalAlignment.Left;
                moveRect.VerticalAlignment = VerticalAlignment.Top;

                Grid MainGrid = this.Template.FindName("MainGrid", this) as Grid;
                if (MainGrid != null)
                {
                    // Removes every Rectangle child of MainGrid, not just one left from an earlier
                    // press. After each removal the count and index step back so the element that
                    // moved into that index is checked next. For example, with [A, R1, R2, B] both
                    // R1 and R2 are removed.
                    long ccount = MainGrid.Children.Count;
                    for (int cint = 0; cint <= ccount - 1; cint++)
                    {
                        if (MainGrid.Children[cint] is System.Windows.Shapes.Rectangle)
                        {
                            MainGrid.Children.Remove(MainGrid.Children[cint]);
                            ccount -= 1;
                            cint -= 1;
                        }
                    }
                    MainGrid.Children.Add(moveRect);
                    // The start point is in MainGrid coordinates, the same space OnMouseMove and
                    // RunHitTest use for the Margin.
                    startPoint = new Point(e.GetPosition(MainGrid).X, e.GetPosition(MainGrid).Y);
                }
            }
        }
        private void OnMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Grid MainGrid = this.Template.FindName("MainGrid", this) as Grid;

            // Mouse capture is released on MainGrid whenever any element holds the capture.
            if (System.Windows.Input.Mouse.Captured != null)
            {
                MainGrid.ReleaseMouseCapture();
            }

            System.Windows.Media.VisualTreeHelper.HitTest(MainGrid, e.GetPosition(MainGrid));

            // The hit test must run before the rectangle is removed and nulled, because it reads
            // the rectangle's Margin, Width and Height. Nulling it afterwards makes further mouse
            // moves do nothing until the next press.
            RunHitTest();
            if (MainGrid != null)
            {
                MainGrid.Children.Remove(moveRect);
            }
            moveRect = null;
        }
        private void OnMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (moveRect == null) { return; }
            moveRect.Fill = new SolidColorBrush(Colors.LightBlue);
            moveRect.Opacity = 0.3;
            moveRect.Stroke = new SolidColorBrush(Colors.Black);

            Grid MainGrid = this.Template.FindName("MainGrid", this) as Grid;
            if (MainGrid != null)
            {
                Point endPoint = e.GetPosition(MainGrid);
                Thickness rectMargin = new Thickness();
                // The rectangle stays hidden until the pointer has moved more than 5 units from
                // the start on either axis.
                if (Math.Abs(endPoint.X - startPoint.X) > 5 || Math.Abs(endPoint.Y - startPoint.Y) > 5)
                {
                    moveRect.Visibility = Visibility.Visible;

                    // Each axis takes the smaller coordinate as its edge and the difference as its
                    // size. For example, a start of (100,50) and an end of (60,80) give Left 60,
                    // Width 40, Top 50 and Height 30.
                    if (endPoint.X > startPoint.X)
                    {
                        rectMargin.Left = startPoint.X;
                        moveRect.Width = endPoint.X - startPoint.X;
                    }
                    else
                    {
                        rectMargin.Left = endPoint.X;
                        moveRect.Width = startPoint.X - endPoint.X;
                    }
                    if (endPoint.Y > startPoint.Y)
                    {
                        rectMargin.Top = startPoint.Y;
                        moveRect.Height = endPoint.Y - startPoint.Y;
                    }
                    else
                    {
                        rectMargin.Top = endPoint.Y;
                        moveRect.Height = startPoint.Y - endPoint.Y;
                    }
                    moveRect.Margin = rectMargin;
                }
            }
        }
        /// <summary>
        /// The cast holds because RunHitTest uses GeometryHitTestParameters. A visual that fully
        /// contains the selection geometry, such as a background, is skipped. Visuals that are
        /// inside it, intersect it, or have no calculated detail are recorded, and testing
        /// continues for every known detail value.
        /// </summary>
        private HitTestResultBehavior HitTestResultCallback(HitTestResult hitTestResult)
        {
            GeometryHitTestResult geomResult = (GeometryHitTestResult)hitTestResult;
            IntersectionDetail intersectionDetail = geomResult.IntersectionDetail;
            switch (intersectionDetail)
            {
                case IntersectionDetail.Empty:
                    return HitTestResultBehavior.Continue;
                case IntersectionDetail.FullyContains:
                    return HitTestResultBehavior.Continue;
                case IntersectionDetail.FullyInside:
                    hitListResults.Add(hitTestResult.VisualHit);
                    return HitTestResultBehavior.Continue;
                case IntersectionDetail.Intersects:
                    hitListResults.Add(hitTestResult.VisualHit);
                    return HitTestResultBehavior.Continue;
                case IntersectionDetail.NotCalculated:
                    hitListResults.Add(hitTestResult.VisualHit);
                    return HitTestResultBehavior.Continue;
                default:
                    return HitTestResultBehavior.Stop;
            }
        }
        private void RunHitTest()
        {
            if (moveRect != null)
            {
                // Rebuilds the selection area in MainGrid coordinates from the rectangle's Margin
                // and size.
                Point fillStartPoint = new Point(moveRect.Margin.Left, moveRect.Margin.Top);
                RectangleGeometry rectGeo = new RectangleGeometry(new Rect(fillStartPoint, new Size(moveRect.Width, moveRect.Height)));

                hitListResults.Clear();

                Grid MainGrid = this.Template.FindName("MainGrid", this) as Grid;
                VisualTreeHelper.HitTest(MainGrid, null, new HitTestResultCallback(HitTestResultCallback), new GeometryHitTestParameters(rectGeo));
                
                if (hitListResults.Count > 0)
                {
                    if (itemsPanel != null)
                    {
                        // lockExecute is held true only while items are toggled and is reset once
                        // the loop ends.
                        itemsPanel.lockExecute = true;
                    }
                    List<ListBoxItem> hitItems = new List<ListBoxItem>();
                    UIElement testItem;
                    foreach (UIElement visualHit in hitListResults)
                    {
                        // hitItems runs parallel to hitListResults, with one entry per hit visual,
                        // and an entry is null when that visual has no ListBoxItem ancestor.
                        ListBoxItem lboxItem = VisualTreeHelperEx.FindVisualParent(visualHit, typeof(ListBoxItem)) as ListBoxItem;
                        hitItems.Add(lboxItem);
                    }
                    int i = 0;
                    foreach (DependencyObject visualHit in hitListResults)
                    {
                        testItem = visualHit as UIElement;
                        if (testItem != null)
                        {
                            if (hitItems[i] != null && hitItems.IndexOf(hitItems[i]) == i)
                            {
                                // An item is toggled only at the first of its visuals that was hit,
                                // so several hits in the same item toggle it once.
                                hitItems[i].IsSelected = !hitItems[i].IsSelected;
                            }
                        }
                        i += 1;
                    }
                    if (itemsPanel != null)
                    {
                        itemsPanel.lockExecute = false;
                    }
                    // The command runs with a null parameter whenever anything was hit, even if no
                    // ListBoxItem was toggled.
                    if (this.SelectionFinished != null)
                    {
                        this.SelectionFinished.Execute(null);
                    }
                }
            }
        }
    }
}
