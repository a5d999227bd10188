/*
 * Keeps track of which of four image panes in a two-by-two grid is the active one and mirrors that
 * choice into the view model's ActiveImageViewer. Left clicks, right clicks and wheel turns are
 * mapped from a point to a grid cell by GetRowAndColumnPosition. SetActiveItem then turns that
 * cell into a view model, frames its pane and carries the operation mode over. When a pane's image
 * control is shown or hidden, the visibility handler picks a new active view, and
 * ResizeRowsAndColums animates the rows and columns so the visible panes fill the grid. Loaded
 * hooks the per-pane handlers; Unloaded removes them again, together with the last two context
 * menu entries of each image control.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

using Zenlelio.Micro.Reflection;
using CyriTix.ViewModels;
using CyriTix.View;
using CyriTix.Controls;

using Zenlelio.Micro.Devices.Cameras.ViewModels;
namespace Zenlelio.Micro.Devices.Cameras.Controls
{
  /// <summary>
  /// Interaction logic for ImageDualLiveControl.xaml
  /// </summary>
  [ViewControl("ImageDualLiveViewModel", typeof(ImageDualLiveViewModel))]
  public partial class ImageDualLiveControl : Zenlelio.Micro.CoreControls.ViewControl
  {
    /// <summary>
    /// Chains to the other constructor with a null view model; InternalViewer then yields null,
    /// which SetActiveItem checks before doing anything.
    /// </summary>
    public ImageDualLiveControl() : this(null)
    {
    }
    public ImageDualLiveControl(ImageDualLiveViewModel viewer)
      : base(viewer)
    {
      this.InitializeComponent();
    }

    /// <summary>
    /// Typed view of the base Viewer; the as-cast gives null when no viewer is set or when it is of
    /// another type.
    /// </summary>
    private ImageDualLiveViewModel InternalViewer
    {
      get { return this.Viewer as ImageDualLiveViewModel; }
    }

    /// <summary>
    /// Hides all four selection frames; every caller does this before showing exactly one, so at
    /// most one pane is framed at a time.
    /// </summary>
    private void CollapseALLBorders()
    {
      this.panel1Border.Visibility = System.Windows.Visibility.Collapsed;
      this.panel2Border.Visibility = System.Windows.Visibility.Collapsed;
      this.panel3Border.Visibility = System.Windows.Visibility.Collapsed;
      this.panel4Border.Visibility = System.Windows.Visibility.Collapsed;
    }

    /// <summary>
    /// Maps a point in dualLiveGrid coordinates to a cell and makes the matching view model active:
    /// (0,0) LiveView1, (0,1) LiveView2, (1,0) LiveView3, (1,1) OutputView. A point on a cell
    /// boundary or outside the grid yields no cell and changes nothing.
    /// </summary>
    private void SetActiveItem(Point position)
    {
      if (this.InternalViewer == null)
      {
        return;
      }

      Zenlelio.Micro.Pair<int, int> rowColumnPosition = GetRowAndColumnPosition(position);
      // The operation mode is read from the view that was active before the switch, so it can be
      // handed on to the new one at the end.
      ViewOperationModes operationMode = InternalViewer.ActiveImageViewer.OperationMode;
      if (rowColumnPosition != null)
      {
        int row = rowColumnPosition.First;
        int column = rowColumnPosition.Second;
        if (row == 0 && column == 0)
        {
          // The frame and the assignment only change when a different view is picked, so clicking
          // the active pane again leaves them as they are.
          if (InternalViewer.ActiveImageViewer != InternalViewer.LiveView1)
          {
            CollapseALLBorders();
            this.panel1Border.Visibility = System.Windows.Visibility.Visible;
            this.InternalViewer.ActiveImageViewer = InternalViewer.LiveView1;
          }
        }
        else if (row == 0 && column == 1)
        {
          if (InternalViewer.ActiveImageViewer != InternalViewer.LiveView2)
          {
            CollapseALLBorders();
            this.panel2Border.Visibility = System.Windows.Visibility.Visible;
            this.InternalViewer.ActiveImageViewer = InternalViewer.LiveView2;
          }
        }
        else if (row == 1 && column == 0)
        {
          if (InternalViewer.ActiveImageViewer != InternalViewer.LiveView3)
          {
            CollapseALLBorders();
            this.panel3Border.Visibility = System.Windows.Visibility.Visible;
            this.InternalViewer.ActiveImageViewer = InternalViewer.LiveView3;
          }
        }
        else if (row == 1 && column == 1)
        {
          if (InternalViewer.ActiveImageViewer != InternalViewer.OutputView)
          {
            CollapseALLBorders();
            this.panel4Border.Visibility = System.Windows.Visibility.Visible;
            this.InternalViewer.ActiveImageViewer = InternalViewer.OutputView;
          }
        }
        // Runs for every hit, including a click on the already active pane, so the new active view
        // always ends with the mode the old one had.
        this.InternalViewer.ActiveImageViewer.OperationMode = operationMode;
      }
    }

    /// <summary>
    /// Finds the row and column whose span strictly contains the point, using each definition's
    /// Offset and actual size. Because both ends are excluded, a point exactly on a divider matches
    /// nothing: with two rows of 300 pixels, Y = 300 is inside neither row 0 (300 &lt; 300 fails)
    /// nor row 1 (300 &gt; 300 fails), so null is returned. Null also comes back when dualLiveGrid
    /// is not there yet.
    /// </summary>
    private Zenlelio.Micro.Pair<int, int> GetRowAndColumnPosition(Point position)
    {
      if (this.dualLiveGrid == null)
      {
        return null;
      }
      // -1 means no row was found; the loop leaves it unchanged when no span matches.
      int row = -1;
      foreach (RowDefinition rowDef in this.dualLiveGrid.RowDefinitions)
      {
        Double rowStart = rowDef.Offset;
        Double rowEnd = rowStart + rowDef.ActualHeight;
        if (position.Y > rowStart && position.Y < rowEnd)
        {
          row = this.dualLiveGrid.RowDefinitions.IndexOf(rowDef);
          break;
        }
      }

      int column = -1;
      foreach (ColumnDefinition colDef in this.dualLiveGrid.ColumnDefinitions)
      {
        Double columnStart = colDef.Offset;
        Double columnEnd = columnStart + colDef.ActualWidth;
        if (position.X > columnStart && position.X < columnEnd)
        {
          column = this.dualLiveGrid.ColumnDefinitions.IndexOf(colDef);
          break;
        }
      }
      // An unmatched row or an unmatched column gives null rather than a half-filled pair.
      if ((column < 0) || (row < 0))
      {
        return null;
      }
      return new Zenlelio.Micro.Pair<int, int>(row, column);
    }

    /// <summary>
    /// Starts with the third pane framed. Right clicks on each pane are wired to the same hit test
    /// used for left clicks, so opening a context menu also activates the pane underneath. Each
    /// image control is also activated once it has loaded.
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      CollapseALLBorders();
      this.panel3Border.Visibility = System.Windows.Visibility.Visible;
      this.panel1.MouseRightButtonDown += new MouseButtonEventHandler(Panel_MouseRightButtonDown);
      this.panel2.MouseRightButtonDown += new MouseButtonEventHandler(Panel_MouseRightButtonDown);
      this.panel3.MouseRightButtonDown += new MouseButtonEventHandler(Panel_MouseRightButtonDown);
      this.panel4.MouseRightButtonDown += new MouseButtonEventHandler(Panel_MouseRightButtonDown);
      this.viewControl1.Loaded += new RoutedEventHandler(this.ViewControl1_Loaded);
      this.viewControl2.Loaded += new RoutedEventHandler(this.ViewControl2_Loaded);
      this.viewControl3.Loaded += new RoutedEventHandler(this.ViewControl3_Loaded);
      this.viewControl4.Loaded += new RoutedEventHandler(this.ViewControl4_Loaded);
    }

    /// <summary>
    /// Undoes every subscription made in OnLoaded; removing a new delegate works because delegates
    /// compare equal by target and method. Then trims each image control's context menu.
    /// </summary>
    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
      this.panel1.MouseRightButtonDown -= new MouseButtonEventHandler(Panel_MouseRightButtonDown);
      this.panel2.MouseRightButtonDown -= new MouseButtonEventHandler(Panel_MouseRightButtonDown);
      this.panel3.MouseRightButtonDown -= new MouseButtonEventHandler(Panel_MouseRightButtonDown);
      this.panel4.MouseRightButtonDown -= new MouseButtonEventHandler(Panel_MouseRightButtonDown);
      this.viewControl1.Loaded -= new RoutedEventHandler(this.ViewControl1_Loaded);
      this.viewControl2.Loaded -= new RoutedEventHandler(this.ViewControl2_Loaded);
      this.viewControl3.Loaded -= new RoutedEventHandler(this.ViewControl3_Loaded);
      this.viewControl4.Loaded -= new RoutedEventHandler(this.ViewControl4_Loaded);
      this.RemoveExtendedContextMenu();
    }

    /// <summary>
    /// Reacts to one of the four image controls being shown or hidden. Hiding the active view moves
    /// the activity to the first view model whose IsActive is true, checked in the order LiveView1,
    /// LiveView2, LiveView3, OutputView. Showing a view always makes it active. Either way the grid
    /// is resized afterwards.
    /// </summary>
    private void OnImageViewControlVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if (this.InternalViewer == null)
      {
        return;
      }

      // prevent autozoom / autofit on activation changed.
      this.InternalViewer.LiveView1.LockAutoZoom = true;
      this.InternalViewer.LiveView2.LockAutoZoom = true;
      this.InternalViewer.LiveView3.LockAutoZoom = true;
      this.InternalViewer.OutputView.LockAutoZoom = true;

      // NewValue of IsVisibleChanged is the new IsVisible value, so true means the control just
      // became visible.
      bool actVal = (bool)e.NewValue;

      CyriTix.Controls.Image2dViewControl control = sender as CyriTix.Controls.Image2dViewControl;

      Image2dViewModel actViewModel = this.InternalViewer.ActiveImageViewer;

      Image2dViewModel vm = null;

      if (control == null)
        return;

      if (actVal == false)
      {
        // Hiding a pane that is not the active one leaves the active view and the frames
        // untouched; vm stays null and only the resize below runs.
        if (this.InternalViewer.ActiveImageViewer == (Image2dViewModel)control.Source)
        {
          CollapseALLBorders();

          if (this.InternalViewer.LiveView1.IsActive)
          {
            vm = this.InternalViewer.LiveView1;
            this.panel1Border.Visibility = System.Windows.Visibility.Visible;
          }
          else if (this.InternalViewer.LiveView2.IsActive)
          {
            vm = this.InternalViewer.LiveView2;
            this.panel2Border.Visibility = System.Windows.Visibility.Visible;
          }
          else if (this.InternalViewer.LiveView3.IsActive)
          {
            vm = this.InternalViewer.LiveView3;
            this.panel3Border.Visibility = System.Windows.Visibility.Visible;
          }
          else if (this.InternalViewer.OutputView.IsActive)
          {
            vm = this.InternalViewer.OutputView;
            this.panel4Border.Visibility = System.Windows.Visibility.Visible;
          }

        }

        // When no view reports IsActive, all frames stay collapsed and ActiveImageViewer keeps the
        // hidden view.
        if (vm != null)
        {
          this.InternalViewer.ActiveImageViewer = vm;
        }
      }
      else
      {
        // Source holds the bound view model (LiveView1, LiveView2, LiveView3 or OutputView from
        // the XAML bindings), so comparing it by reference picks the pane whose frame to show.
        vm = (Image2dViewModel)control.Source;

        if (vm != null)
        {
          this.InternalViewer.ActiveImageViewer = vm;

          CollapseALLBorders();
          if (this.InternalViewer.LiveView1 == vm)
          {
            this.panel1Border.Visibility = System.Windows.Visibility.Visible;
          }
          else if (this.InternalViewer.LiveView2 == vm)
          {
            this.panel2Border.Visibility = System.Windows.Visibility.Visible;
          }
          else if (this.InternalViewer.LiveView3 == vm)
          {
            this.panel3Border.Visibility = System.Windows.Visibility.Visible;
          }
          else if (this.InternalViewer.OutputView == vm)
          {
            this.panel4Border.Visibility = System.Windows.Visibility.Visible;
          }
        }
      }

      // Runs while auto zoom is still locked, so the change in pane size does not trigger an auto
      // fit.
      ResizeRowsAndColums();

      // Unlocked only after the resize has been started.
      this.InternalViewer.LiveView1.LockAutoZoom = false;
      this.InternalViewer.LiveView2.LockAutoZoom = false;
      this.InternalViewer.LiveView3.LockAutoZoom = false;
      this.InternalViewer.OutputView.LockAutoZoom = false;
    }

    /// <summary>
    /// Animates a GridLength by linear interpolation between From and To. The result is always a
    /// star length, whatever unit From or To use, so pixel targets end up as star weights.
    /// </summary>
    internal class GridAnimation : AnimationTimeline
    {
      public static readonly DependencyProperty FromProperty = DependencyProperty.Register("From", typeof(GridLength), typeof(GridAnimation));
      public static readonly DependencyProperty ToProperty = DependencyProperty.Register("To", typeof(GridLength), typeof(GridAnimation));

      public GridLength To
      {
        get { return (GridLength)GetValue(ToProperty); }
        set { SetValue(ToProperty, value); }
      }

      public GridLength From
      {
        get { return (GridLength)GetValue(FromProperty); }
        set { SetValue(FromProperty, value); }
      }

      public override Type TargetPropertyType
      {
        get
        {
          return typeof(GridLength);
        }
      }

      /// <summary>
      /// Both branches compute the same straight line from From to To. Example: From 1, To 0.5,
      /// progress 0.4 gives (1 - 0.4) * 0.5 + 0.5 = 0.8 star; with From 0.5, To 1 the same progress
      /// gives 0.4 * 0.5 + 0.5 = 0.7 star.
      /// </summary>
      public override object GetCurrentValue(object defaultOriginValue, object defaultDestinationValue, AnimationClock animationClock)
      {
        double from = ((GridLength)GetValue(FromProperty)).Value;
        double to = ((GridLength)GetValue(ToProperty)).Value;

        if (from > to)
          return new GridLength((1 - animationClock.CurrentProgress.Value) * (from - to) + to, GridUnitType.Star);
        else
          return new GridLength(((double)animationClock.CurrentProgress.Value) * (to - from) + from, GridUnitType.Star);
      }

      /// <summary>
      /// Freezable needs a fresh instance of the concrete type for cloning.
      /// </summary>
      protected override Freezable CreateInstanceCore()
      {
        return new GridAnimation();
      }
    }

    /// <summary>
    /// Sets row heights and column widths from which panes are visible. A row or column with no
    /// visible pane shrinks to zero and the other takes all the room; otherwise both get half. Each
    /// change runs as a GridAnimation of 10 ticks, one microsecond, so it is applied practically at
    /// once. Nothing happens before the grid has a size.
    /// </summary>
    private void ResizeRowsAndColums()
    {
      // Before layout, ActualHeight or ActualWidth is zero, and the targets below are derived from
      // them.
      if (this.dualLiveGrid.ActualHeight == 0 || this.dualLiveGrid.ActualWidth == 0)
      {
        return;
      }

      // resize rows
      if (panel1.IsVisible == false && panel2.IsVisible == false)
      {

        // If all four panes are hidden, the rows are left as they were.
        if (panel3.IsVisible == true || panel4.IsVisible == true)
        {
          ImageDualLiveControl.GridAnimation animation1 = new ImageDualLiveControl.GridAnimation();
          animation1.From = this.row1.Height;
          // GridAnimation keeps only the number and returns star, so this becomes 0 star and row 2
          // gets the whole height, e.g. 600 star against 0 for a 600 pixel grid.
          animation1.To = new GridLength(0d, GridUnitType.Auto);
          animation1.Duration = new Duration(new TimeSpan(10));
          this.dualLiveGrid.RowDefinitions[0].BeginAnimation(RowDefinition.HeightProperty, animation1);

          ImageDualLiveControl.GridAnimation animation2 = new ImageDualLiveControl.GridAnimation();
          animation2.From = this.row2.Height;
          animation2.To = new GridLength(this.dualLiveGrid.ActualHeight, GridUnitType.Star);
          animation2.Duration = new Duration(new TimeSpan(10));
          this.dualLiveGrid.RowDefinitions[1].BeginAnimation(RowDefinition.HeightProperty, animation2);
        }
      }
      else if (panel3.IsVisible == false && panel4.IsVisible == false)
      {
        ImageDualLiveControl.GridAnimation animation1 = new ImageDualLiveControl.GridAnimation();
        animation1.From = this.row1.Height;
        // Given in pixels but applied as star by GridAnimation: for a 600 pixel grid, row 1 gets
        // 600 star and row 2 gets 0 star, so row 1 fills the grid.
        animation1.To = new GridLength(this.dualLiveGrid.ActualHeight);
        animation1.Duration = new Duration(new TimeSpan(10));
        this.dualLiveGrid.RowDefinitions[0].BeginAnimation(RowDefinition.HeightProperty, animation1);

        ImageDualLiveControl.GridAnimation animation2 = new ImageDualLiveControl.GridAnimation();
        animation2.From = this.row2.Height;
        animation2.To = new GridLength(0d, GridUnitType.Star);
        animation2.Duration = new Duration(new TimeSpan(10));
        this.dualLiveGrid.RowDefinitions[1].BeginAnimation(RowDefinition.HeightProperty, animation2);
      }
      else
      {
        ImageDualLiveControl.GridAnimation animation1 = new ImageDualLiveControl.GridAnimation();
        animation1.From = this.row1.Height;
        // Both rows get the same star weight, e.g. 300 star each for a 600 pixel grid, which
        // splits the height evenly.
        animation1.To = new GridLength(this.dualLiveGrid.ActualHeight / 2);
        animation1.Duration = new Duration(new TimeSpan(10));
        this.dualLiveGrid.RowDefinitions[0].BeginAnimation(RowDefinition.HeightProperty, animation1);

        ImageDualLiveControl.GridAnimation animation2 = new ImageDualLiveControl.GridAnimation();
        animation2.From = this.row2.Height;
        animation2.To = new GridLength(this.dualLiveGrid.ActualHeight / 2, GridUnitType.Star);
        animation2.Duration = new Duration(new TimeSpan(10));
        this.dualLiveGrid.RowDefinitions[1].BeginAnimation(RowDefinition.HeightProperty, animation2);
      }

      // resize columns
      if (panel1.IsVisible == false && panel3.IsVisible == false)
      {
        // No pane is visible at all, so the columns are left unchanged.
        if (panel2.IsVisible == false && panel4.IsVisible == false)
        {
          return;
        }
        ImageDualLiveControl.GridAnimation animation1 = new ImageDualLiveControl.GridAnimation();
        animation1.From = this.column1.Width;
        animation1.To = new GridLength(0d);
        animation1.Duration = new Duration(new TimeSpan(10));
        this.dualLiveGrid.ColumnDefinitions[0].BeginAnimation(ColumnDefinition.WidthProperty, animation1);

        ImageDualLiveControl.GridAnimation animation2 = new ImageDualLiveControl.GridAnimation();
        animation2.From = this.column2.Width;
        animation2.To = new GridLength(this.dualLiveGrid.ActualWidth);
        animation2.Duration = new Duration(new TimeSpan(10));
        this.dualLiveGrid.ColumnDefinitions[1].BeginAnimation(ColumnDefinition.WidthProperty, animation2);
      }
      else if (panel2.IsVisible == false && panel4.IsVisible == false)
      {
        // Only the left column holds visible panes, so it takes the full width and the right
        // column drops to zero.
        ImageDualLiveControl.GridAnimation animation1 = new ImageDualLiveControl.GridAnimation();
        animation1.From = this.column1.Width;
        animation1.To = new GridLength(this.dualLiveGrid.ActualWidth);
        animation1.Duration = new Duration(new TimeSpan(10));
        this.dualLiveGrid.ColumnDefinitions[0].BeginAnimation(ColumnDefinition.WidthProperty, animation1);

        ImageDualLiveControl.GridAnimation animation2 = new ImageDualLiveControl.GridAnimation();
        animation2.From = this.column2.Width;
        animation2.To = new GridLength(0d);
        animation2.Duration = new Duration(new TimeSpan(10));
        this.dualLiveGrid.ColumnDefinitions[1].BeginAnimation(ColumnDefinition.WidthProperty, animation2);
      }
      else
      {
        // Both columns hold a visible pane and get equal weights of half the width.
        ImageDualLiveControl.GridAnimation animation1 = new ImageDualLiveControl.GridAnimation();
        animation1.From = this.column1.Width;
        animation1.To = new GridLength(this.dualLiveGrid.ActualWidth / 2);
        animation1.Duration = new Duration(new TimeSpan(10));
        this.dualLiveGrid.ColumnDefinitions[0].BeginAnimation(ColumnDefinition.WidthProperty, animation1);

        ImageDualLiveControl.GridAnimation animation2 = new ImageDualLiveControl.GridAnimation();
        animation2.From = this.column2.Width;
        animation2.To = new GridLength(this.dualLiveGrid.ActualWidth / 2);
        animation2.Duration = new Duration(new TimeSpan(10));
        this.dualLiveGrid.ColumnDefinitions[1].BeginAnimation(ColumnDefinition.WidthProperty, animation2);
      }
    }

    /// <summary>
    /// Preview events tunnel down before the image controls handle the click, so the pane becomes
    /// active even if the inner control marks the event handled.
    /// </summary>
    private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      if (this.dualLiveGrid != null)
      {
        Point point = e.GetPosition(this.dualLiveGrid);
        SetActiveItem(point);
      }
    }

    /// <summary>
    /// Uses the same hit test for right clicks on a pane. The position is taken relative to
    /// dualLiveGrid so it matches the Offset values used in GetRowAndColumnPosition.
    /// </summary>
    private void Panel_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
    {
      if (this.dualLiveGrid != null)
      {
        Point point = e.GetPosition(this.dualLiveGrid);
        SetActiveItem(point);
      }
    }

    /// <summary>
    /// Turning the wheel over a pane activates it before the image control sees the scroll.
    /// </summary>
    private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
      if (this.dualLiveGrid != null)
      {
        Point point = e.GetPosition(this.dualLiveGrid);
        SetActiveItem(point);
      }
    }

    private void DualLiveGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {

    }

    /// <summary>
    /// Each image control is activated as soon as it has loaded; these handlers are hooked in
    /// OnLoaded and removed in OnUnloaded.
    /// </summary>
    private void ViewControl1_Loaded(object sender, RoutedEventArgs e)
    {
      this.viewControl1.Activate();
    }

    private void ViewControl2_Loaded(object sender, RoutedEventArgs e)
    {
      this.viewControl2.Activate();
    }

    private void ViewControl3_Loaded(object sender, RoutedEventArgs e)
    {
      this.viewControl3.Activate();
    }

    private void ViewControl4_Loaded(object sender, RoutedEventArgs e)
    {
      this.viewControl4.Activate();
    }

    /// <summary>
    /// Removes the last two items of each image control's context menu. Each menu needs at least
    /// two items, otherwise RemoveAt gets index -1 and throws ArgumentOutOfRangeException.
    /// </summary>
    private void RemoveExtendedContextMenu()
    {
      this.viewControl1.ContextMenu.Items.RemoveAt(this.viewControl1.ContextMenu.Items.Count - 1);
      this.viewControl1.ContextMenu.Items.RemoveAt(this.viewControl1.ContextMenu.Items.Count - 1);
      this.viewControl2.ContextMenu.Items.RemoveAt(this.viewControl2.ContextMenu.Items.Count - 1);
      this.viewControl2.ContextMenu.Items.RemoveAt(this.viewControl2.ContextMenu.Items.Count - 1);
      this.viewControl3.ContextMenu.Items.RemoveAt(this.viewControl3.ContextMenu.Items.Count - 1);
      this.viewControl3.ContextMenu.Items.RemoveAt(this.viewControl3.ContextMenu.Items.Count - 1);
      this.viewControl4.ContextMenu.Items.RemoveAt(this.viewControl4.ContextMenu.Items.Count - 1);
      this.viewControl4.ContextMenu.Items.RemoveAt(this.viewControl4.ContextMenu.Items.Count - 1);
    }
  }
}
