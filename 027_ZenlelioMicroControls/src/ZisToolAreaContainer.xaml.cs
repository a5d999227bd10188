/*
 * Lays out ObbevikToolArea children as fixed-width columns side by side and lets the user drag
 * ObbevikToolGroup items between columns, adding a temporary column at the right edge during a
 * drag and dropping empty columns afterwards. EnumToolAreas, run on every measure pass, chains the
 * visible groups through Prev and Next and stamps PanelIndex values that the drop logic uses to
 * decide which groups move together. AddColumn animates the container's Width when a column is
 * gained, and RemoveColumn does so for lost columns when asked to animate; the inAnimation and
 * lockArrange flags suppress re-entry and re-measuring while a storyboard runs. The static
 * lastNumberColumns carries a column count across unload and load, and SaveColumns with
 * ArrangeToolAreasAfterLoad store and restore the column count and each group's column in the user
 * profile.
 */
namespace Zenlelio.Micro.Controls
{
    using Zenlelio.Micro;
    using Zenlelio.Micro.App;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;

    public partial class ZisToolAreaContainer : StackPanel // DockPanel
    {
        /// <summary>
        /// Defaults to true. The setter pushes the value to every child, so every child must be an
        /// ObbevikToolArea or the foreach cast throws; children only see a new value when this CLR
        /// setter runs, not when the property is set through a binding or SetValue directly.
        /// </summary>
        public bool AutoSizeMode
        {
            get { return (bool)(GetValue(AutoSizeModeProperty)); }
            set
            {
                SetValue(AutoSizeModeProperty, value);
                foreach (ObbevikToolArea toolArea in Children)
	            {
                    toolArea.AutoSizeMode = AutoSizeMode;
                    // The caption-click size handler is invoked with a null sender on each area
                    // right after its mode changes.
                    toolArea.OnToolWindowSizeChangedByCaptionClick(null, new EventArgs());
	            }
                foreach (ObbevikToolArea toolArea in Children)
                {
                    toolArea.AutoSizeMode = AutoSizeMode;
                }

            }
        }
        /// <summary>
        /// DependencyProperty: AutoSizeModeProperty 
        /// </summary>
        public static readonly DependencyProperty AutoSizeModeProperty = DependencyProperty.Register("AutoSizeMode",
            typeof(bool), typeof(ZisToolAreaContainer), new PropertyMetadata(true));

        /// <summary>
        /// Goes through the CLR setter, so the children receive false as well.
        /// </summary>
        protected void MenuItemUnchecked(object sender, RoutedEventArgs e)
        {
            AutoSizeMode = false;
            
        }

        /// <summary>
        /// Goes through the CLR setter, so the children receive true as well.
        /// </summary>
        protected void MenuItemChecked(object sender, RoutedEventArgs e)
        {
            AutoSizeMode = true;
        }

        private void OnMenueItemLoaded(object sender, EventArgs e)
        {
            // mi1 is a named element from the XAML; its check state is synced to the current mode
            // once it has loaded.
            mi1.IsChecked = AutoSizeMode;
        }
        
        /// <summary>
        /// Property-changed callback that forwards the changed property's name and values to the
        /// instance's UpdateStyle.
        /// </summary>
        static void StyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ZisToolAreaContainer).UpdateStyle(e.Property.Name, e.NewValue, e.OldValue);
        }

        private void UpdateStyle(String PropertyName, object NewValue, object OldValue)
        {
            // Only a property named "AutoSize" is acted on; besides pushing the mode to the
            // children it sets checkAutoSize so the next ArrangeOverride also runs each area's
            // size handler.
            if (PropertyName == "AutoSize")
            {
                checkAutoSize = true;
                foreach (ObbevikToolArea toolArea in Children)
	            {
                    toolArea.AutoSizeMode = AutoSizeMode;
	            }
            }
        }

        public ZisToolAreaContainer()
            : base()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set by OnDragLeave and consumed by the next OnDragOverAll, so the right-edge check
        /// happens once per armed leave.
        /// </summary>
        bool toolAreaToAdd = false;
        /// <summary>
        /// The extra column added while a group is dragged; ArrangeOverride lays it out even while
        /// it is empty, and a drop clears it.
        /// </summary>
        ObbevikToolArea tempToolArea = null;
        /// <summary>
        /// Requests one pass in ArrangeOverride that pushes AutoSizeMode to every area and runs its
        /// size handler.
        /// </summary>
        bool checkAutoSize = false;
        /// <summary>
        /// All ZisToolAreas in the expander will be preprocessed if needed. This will also include
        /// a running number.
        /// </summary>
        private void EnumToolAreas()
        {
            // Despite its name, first also holds the previously visited group; both track the tail
            // of the chain being built.
            ObbevikToolGroup last = null;
            ObbevikToolGroup first = null;

            #region Features for drag/drop
            
            // Counts only ObbevikToolArea children, while groups get i, the raw child position;
            // the two numbers agree only when every child is an ObbevikToolArea.
            long index = 0;
            for (int i = 0; i < Children.Count; i++)
            {
                UIElement currentElement = Children[i];
                if (currentElement is ObbevikToolArea)
                {
                    ObbevikToolArea toolArea = currentElement as ObbevikToolArea;
                    foreach (UIElement item in toolArea.Items)
                    {
                        if (item is ObbevikToolGroup)
                        {
                            ObbevikToolGroup toolWindowOrGroup = (item as ObbevikToolGroup);
                            if (toolWindowOrGroup.Visibility == Visibility.Visible)
                            {
                                // Visible groups are linked in visual order across all columns;
                                // for A, B, C this gives B.Prev = A, A.Next = B, C.Prev = B,
                                // B.Next = C, while the last group's Next and the links of hidden
                                // groups are left unchanged.
                                toolWindowOrGroup.Prev = last;
                                last = toolWindowOrGroup;
                                if (first != null)
                                {
                                    first.Next = last;
                                }
                                first = last;
                                last.PanelIndex = i;
                            }
                        }
                    }
                    (currentElement as ObbevikToolArea).PanelIndex = index;
                    index++;
                }
            }
            #endregion Features for drag/drop
        }

        bool lockArrange = false;
        /// <summary>
        /// Returns the current Width without measuring children while lockArrange is set, so a
        /// running width animation is not overridden by a new desired size. Otherwise it relinks
        /// the groups, then reports the sum of the children's desired widths and always the full
        /// constraint height.
        /// </summary>
        protected override Size MeasureOverride(System.Windows.Size constraint)
        {
            if (lockArrange)
            {
                return new Size(Width, constraint.Height);
            }
            double WidthMeasureSize = 0d;
            double HeightMeasureSize = 0d;
            // The chain and indices are rebuilt on every unlocked measure, so any change to
            // columns or visibility is picked up before the drop handlers read them.
            EnumToolAreas();
            

            for (int i = 0; i < Children.Count; i++)
            {
                Children[i].Measure(constraint);
                WidthMeasureSize += Children[i].DesiredSize.Width;
                HeightMeasureSize += Children[i].DesiredSize.Height;
            }
            return new Size(WidthMeasureSize, constraint.Height);
        }

        public void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var bla = Mouse.GetPosition(this);
        }
        

        /// <summary>
        /// Drops on the container itself report no effect. A group from one of the columns is only
        /// handled while a temporary column exists: it is taken out of its old column, given the
        /// temporary column's index and passed to OnDropZisToolArea with RemoveGroup false, since
        /// it has already been removed.
        /// </summary>
        public void OnDrop(object sender, DragEventArgs e)
        {
            //Pevent dropping directly on the main toolarea container
            e.Effects = DragDropEffects.None;
            object o = e.Data.GetData(typeof(ObbevikToolGroup));
            if (o is ObbevikToolGroup)
            {
                if ((o as ObbevikToolGroup).Parent != null && (o as ObbevikToolGroup).Parent is ObbevikToolArea)
                {
                    if (tempToolArea != null)
                    {
                        //remove it from it's old tool area
                        ((o as ObbevikToolGroup).Parent as ObbevikToolArea).Items.Remove(o as ObbevikToolGroup);
                        (o as ObbevikToolGroup).PanelIndex = tempToolArea.PanelIndex;
                        OnDropZisToolArea(tempToolArea, e, false);
                    }
                }
            }
            
        }

        /// <summary>
        /// Columns are laid out left to right at a fixed width, and only those that have items, are
        /// the temporary column or have FixedContent receive an Arrange call; with three such
        /// columns they sit at x = 0, 380 and 760. Each arranged area's Width is also forced to the
        /// column width.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            double columnWidth = CalcColumnWidth();
            double left = 0;
            int i;
            for (i = 0; i < Children.Count; i++)
            {
                UIElement currentElement = Children[i];
                if (
                    ((currentElement is ObbevikToolArea) && ((currentElement as ObbevikToolArea).Items.Count > 0)) ||
                    (currentElement == tempToolArea) || ((currentElement as ObbevikToolArea).FixedContent != null))
                {
                        currentElement.Arrange(new Rect(left, 0d, columnWidth, arrangeSize.Height));

                        if ((currentElement as ObbevikToolArea).Width != columnWidth)
                        {
                            (currentElement as ObbevikToolArea).Width = columnWidth;
                        }
                        left += columnWidth;
                }
            }



            
            // One-shot pass requested after a drop or an "AutoSize" change; the flag is cleared
            // first so the size handlers run once per request.
            if (checkAutoSize)
            {
                checkAutoSize = false;
                foreach (ObbevikToolArea toolArea in Children)
                {
                    toolArea.AutoSizeMode = AutoSizeMode;
                    toolArea.OnToolWindowSizeChangedByCaptionClick(null, new EventArgs());
                }
                
            }

            // The full offered size is reported, whatever the total width of the arranged columns.
            return new Size(arrangeSize.Width, arrangeSize.Height);
        }

        double CalcColumnWidth()
        {
            // A single constant column width of 380 drives arrangement, the temporary column's
            // width and every width animation.
            return 380d;
        }

        /// <summary>
        /// inAnimation guards AddColumn against starting a second storyboard. lastNumberColumns is
        /// static, so every instance shares it; it is written on unload and when AddColumn's
        /// storyboard completes.
        /// </summary>
        bool inAnimation = false;
        static double lastNumberColumns = 0;

        /// <summary>
        /// Removing zero columns does nothing. The Width animation only runs when bAnimated is
        /// true: it goes from lastNumberColumns columns to the current child count, taking 1000 ms
        /// per removed column, so from 4 recorded columns down to 2 it runs 1520 to 760 over 2000
        /// ms.
        /// </summary>
        private void RemoveColumn(long lColumnsToRemove, long lMaxColumnsToRemove, bool bAnimated, bool withOpacity)
        {
            if (lColumnsToRemove == 0)
            {
                return;
            }
            if (bAnimated)
            {
                inAnimation = true;
            }
            else
            {
                inAnimation = false;
            }
            double parentFactor = CalcParentScale();
            double factor = (double)(Children.Count) / (Children.Count + lMaxColumnsToRemove);

            if (Children.Count > 0)
            {
                double target = (Children.Count + lColumnsToRemove) * CalcColumnWidth() * parentFactor;
                target *= factor;
                if (bAnimated)
                {
                    DoubleAnimation animX = new DoubleAnimation();
                    Storyboard s = new Storyboard();
                    animX.Duration = new Duration(TimeSpan.FromMilliseconds(1000 * lColumnsToRemove));
                    Storyboard.SetTargetProperty(animX, new PropertyPath("Width"));
                    s.Children.Add(animX);
                    animX.From = lastNumberColumns * CalcColumnWidth();
                    animX.To = Children.Count * CalcColumnWidth();

                    if (animX != null)
                    {
                        // FillBehavior.Stop lets Width fall back to its base value once the
                        // storyboard ends, instead of holding the animated end value.
                        animX.FillBehavior = FillBehavior.Stop;
                        animX.AccelerationRatio = 0.5;
                        animX.DecelerationRatio = 0.5;
                    }


                    // On completion the flags are reset and measure and arrange are called
                    // directly, so the columns are laid out at once with lockArrange cleared.
                    s.Completed += new EventHandler(
                        delegate(object senderB, EventArgs eB)
                        {
                            s.Children.Clear();
                            
                            inAnimation = false;
                            lockArrange = false;
                            MeasureOverride(new Size(this.ActualWidth, this.ActualHeight));
                            ArrangeOverride(new Size(this.ActualWidth, this.ActualHeight));
                        });
                    // SnapshotAndReplace replaces any Width animation already running on this
                    // element, starting from its current animated value.
                    s.Begin(this, HandoffBehavior.SnapshotAndReplace);
                }
            }
        }

        /// <summary>
        /// Window-level preview drop handler. A drop onto the temporary column itself keeps that
        /// column so the column's own drop handler can fill it; any other drop removes empty
        /// columns, including the temporary one, and forgets it.
        /// </summary>
        public void OnDropAll(object sender, DragEventArgs e)
        {
            //check for drop on the tempwindow
            if ((tempToolArea != null) && (e.Source == tempToolArea))
            {
                return;
            }
            RemoveTempToolArea();
            tempToolArea = null;
        }

        public void OnDragOverAll(object sender, DragEventArgs e)
        {
            // Runs only after OnDragLeave has armed it. The pointer counts as at the right edge
            // when it is within 20 px of the last column's right side or beyond it and not above
            // it; for a 380-wide column that means X ≥ 360.
            if (toolAreaToAdd && (Children.Count > 0))
            {
                UIElement o = Children[Children.Count - 1];
                System.Windows.Point point = e.GetPosition(o);
                if ((point.X >= (o as FrameworkElement).ActualWidth - 20) && (point.Y >= 0))
                {
                    AddTempToolArea();
                }
                toolAreaToAdd = false;
            }
        }

        public void OnDragEnterAll(object sender, DragEventArgs e)
        {

        }

        /// <summary>
        /// Handles a drag of one of this container's own groups leaving it inside the area below
        /// any fixed content of a single column. It arms window-wide handlers so a column can be
        /// appended at the right edge. Handlers from an earlier leave are removed first, so each
        /// is attached once.
        /// </summary>
        public void OnDragLeave(object sender, DragEventArgs e)
        {
            object o = e.Data.GetData(typeof(ObbevikToolGroup));
            if (o == null)
            {
                return;
            }
            ObbevikToolGroup windowOrGroup = o as ObbevikToolGroup;
            if (windowOrGroup == null)
                return;

            // The dragged group's parent must be an ObbevikToolArea hosted by this container;
            // groups from other containers are ignored.
            if (((windowOrGroup.Parent as ObbevikToolArea).Parent) != this)
                return;


            var point = e.GetPosition(this);

            // The armed area starts 5 px below the top, and with a single column it also excludes
            // that column's fixed content; with 120 px of fixed content only Y above 125 counts.
            double top = 5;
            if (Children.Count == 1)
            {
                object fixedContent = (Children[0] as ObbevikToolArea).FixedContent;
                if (fixedContent != null && fixedContent is FrameworkElement)
                {
                    top += (fixedContent as FrameworkElement).ActualHeight;
                }
            }

            if ((point.X > 0) && (point.Y > top) && (point.Y <= ActualHeight))
            {
                AttachWindowDragHandlers();
                toolAreaToAdd = true;
            }
        }

        private void AddTempToolArea()
        {
            // Creates at most one temporary column per drag. lockArrange is set before the width
            // animation so MeasureOverride keeps the current width while AddColumn grows it by one
            // column; the new column's PanelIndex equals the child position it is about to take.
            if (tempToolArea == null)
            {
                lockArrange = true;
                AddColumn(0, false);
                tempToolArea = new ObbevikToolArea();
                tempToolArea.Width = CalcColumnWidth();
                tempToolArea.PanelIndex = Children.Count;
                Children.Add(tempToolArea);
                AttachWindowDragHandlers();
            }
        }

        /// <summary>
        /// Attaches the main window's drop, drag-enter and drag-over handlers, removing those of an
        /// earlier call first, so each is attached once.
        /// </summary>
        private void AttachWindowDragHandlers()
        {
            // Removing a handler that was never attached has no effect, so the first call is
            // harmless.
            DragDrop.RemovePreviewDropHandler(System.Windows.Application.Current.MainWindow, OnDropAll);
            DragDrop.RemoveDragEnterHandler(System.Windows.Application.Current.MainWindow, OnDragEnterAll);
            DragDrop.RemoveDragOverHandler(System.Windows.Application.Current.MainWindow, OnDragOverAll);
            DragDrop.AddPreviewDropHandler(System.Windows.Application.Current.MainWindow, OnDropAll);
            DragDrop.AddDragEnterHandler(System.Windows.Application.Current.MainWindow, OnDragEnterAll);
            DragDrop.AddDragOverHandler(System.Windows.Application.Current.MainWindow, OnDragOverAll);
        }

        /// <summary>
        /// Multiplies the ScaleX of every ScaleTransform set directly as a LayoutTransform up the
        /// logical parent chain, so scales of 0.8 and 1.25 give 1.0; without a FrameworkElement
        /// parent the result is 1.
        /// </summary>
        private double CalcParentScale()
        {
            FrameworkElement o = this.Parent as FrameworkElement;

            if (o == null)
            {
                return 1;
            }

            double parentFactor = 1;

            while (o != null)
            {
                if (o.LayoutTransform is ScaleTransform t)
                {
                    parentFactor *= t.ScaleX;
                }
                o = o.Parent as FrameworkElement;
            }

            return parentFactor;
        }

        private void OnLayoutUpdated(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// fügt eine Spalte hinzu und animiert die Breite entsprechend.
        /// </summary>
        private void AddColumn(double externFactor, bool withOpacity)
        {
            // Returns while a storyboard started here is still running; inAnimation is set before
            // the main-window grid is checked.
            if (inAnimation)
            {
                return;
            }
            inAnimation = true;
            // Requires the application's main window to be a MainWindow; the animation only runs
            // when its mainGrid has column definitions.
            Grid toolAreaGrid = (Application.Current.MainWindow as MainWindow).mainGrid;
            if (toolAreaGrid == null)
            {
                return;
            }
            if (toolAreaGrid.ColumnDefinitions.Count > 0)
            {
                double parentFactor = CalcParentScale();

                // With externFactor 0 the target is Children.Count × 380 × (n + 1) / n, which is
                // one more column than now; two columns animate from 760 to 1140. OnLoaded passes
                // Children.Count / lastNumberColumns instead, which makes the target
                // Children.Count columns from a start of lastNumberColumns columns.
                double factor = (double)(Children.Count + 1) / Children.Count;

                if (externFactor != 0)
                {
                    factor = externFactor;
                }
                double target = 0;
                if (externFactor == 0)
                {
                    target = Children.Count * CalcColumnWidth() * factor;
                }
                else
                {
                    target = CalcColumnWidth() * factor * lastNumberColumns;
                }
                DoubleAnimation animX = new DoubleAnimation();
                Storyboard s = new Storyboard();
                Storyboard.SetTargetProperty(animX, new PropertyPath("Width"));
                s.Children.Add(animX);
                double start = 0;
                if (externFactor == 0)
                {
                    animX.From = start = Children.Count * CalcColumnWidth();
                }
                else
                {
                    animX.From = start = lastNumberColumns * CalcColumnWidth();
                }
                animX.To = target;
                // The duration is 1000 ms per column gained, so 760 to 1140 takes 1000 ms; a
                // target that is not larger than the start also gets 1000 ms.
                if (target > start)
                {
                    animX.Duration = new Duration(TimeSpan.FromMilliseconds(1000 * (target - start) / CalcColumnWidth()));
                }
                else
                {
                    animX.Duration = new Duration(TimeSpan.FromMilliseconds(1000));
                }
                if (animX != null)
                {
                    animX.FillBehavior = FillBehavior.Stop;
                    animX.AccelerationRatio = 0.5;
                    animX.DecelerationRatio = 0.5;
                }
                s.Completed += new EventHandler(
                    delegate(object senderB, EventArgs eB)
                    {
                        s.Children.Clear();
                        inAnimation = false;
                        lockArrange = false;
                        // Recording the child count on completion makes the next animation start
                        // from the width that was just reached.
                        lastNumberColumns = Children.Count;
                    });
                inAnimation = true;
                s.Begin(this, HandoffBehavior.SnapshotAndReplace);
            }
        }

        /// <summary>
        /// Walks columns, then groups, then their ZisToolWindow children, and passes the same
        /// transform to each window.
        /// </summary>
        public void SetToolWindowLayoutZoom(ScaleTransform t)
        {
            for (int i = 0; i < Children.Count; i++)
            {
                UIElement currentElement = Children[i];
                if (currentElement is ObbevikToolArea)
                {
                    for (int j = 0; j < (currentElement as ObbevikToolArea).Items.Count; j++)
                    {
                        ObbevikToolGroup group = ((currentElement as ObbevikToolArea).Items[j] as ObbevikToolGroup);
                        if (group != null)
                        {
                            for (int k = 0; k < group.Children.Count; k++)
                            {
                                ZisToolWindow zisWindow = group.Children[k] as ZisToolWindow;
                                if (zisWindow != null)
                                {
                                    zisWindow.SetLayoutTransformForFloat(t);
                                }
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Animated uses each window's own back-button handler; otherwise Dock is called directly.
        /// </summary>
        public void FloatAllToolWindowsBack(bool Animated)
        {
            for (int i = 0; i < Children.Count; i++)
            {
                UIElement currentElement = Children[i];
                if (currentElement is ObbevikToolArea)
                {
                    for (int j = 0; j < (currentElement as ObbevikToolArea).Items.Count; j++)
                    {
                        ObbevikToolGroup group = ((currentElement as ObbevikToolArea).Items[j] as ObbevikToolGroup);
                        if (group != null)
                        {
                            for (int k = 0; k < group.Children.Count; k++)
                            {
                                ZisToolWindow zisWindow = group.Children[k] as ZisToolWindow;
                                if (zisWindow != null)
                                {
                                    if (Animated)
                                        zisWindow.OnGetBackClicked(this, new RoutedEventArgs());
                                    else
                                        zisWindow.Dock();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes each column with no items and no FixedContent, and each column whose items
        /// include no visible group and that has no FixedContent; columns with FixedContent are
        /// always kept. Each removal sets i to -1 so the scan restarts from the first child, since
        /// the remaining children's positions have shifted. The removed count is then animated away
        /// with lockArrange set.
        /// </summary>
        private void RemoveTempToolArea()
        {
            long columnsToRemove = 0;
            for (int i = 0; i < Children.Count; i++)
            {
                bool isVisible = false;
                UIElement currentElement = Children[i];
                if (
                    ((currentElement is ObbevikToolArea) && ((currentElement as ObbevikToolArea).Items.Count > 0) ||
                    ((currentElement as ObbevikToolArea).FixedContent != null)))
                {
                    for (int j = 0; j < (currentElement as ObbevikToolArea).Items.Count; j++)
                    {
                        ObbevikToolGroup group = ((currentElement as ObbevikToolArea).Items[j] as ObbevikToolGroup);
                        if (group != null)
                        {
                            if (group.Visibility == Visibility.Visible)
                            {
                                isVisible = true;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    columnsToRemove ++;
                    Children.Remove(currentElement);
                    i = -1;
                }
                if (
                    (currentElement is ObbevikToolArea) && ((currentElement as ObbevikToolArea).Items.Count > 0) &&
                    (!isVisible) && ((currentElement as ObbevikToolArea).FixedContent == null))
                {
                    columnsToRemove ++;
                    Children.Remove(currentElement);
                    i = -1;
                }
            }
            if (columnsToRemove > 0)
            {
                lockArrange = true;
                RemoveColumn(columnsToRemove, columnsToRemove, true, false);
            }
        }

        

        /// <summary>
        /// Only groups from this container's own columns are accepted. Entering any column ensures
        /// the temporary column exists, and the column's frame highlight is shown unless the
        /// pointer, measured from this container's top, is still within that column's fixed
        /// content.
        /// </summary>
        public void OnDragEnterZisToolArea(object sender, DragEventArgs e)
        {
   
            object o = e.Data.GetData(typeof(ObbevikToolGroup));
            if (o == null)
            {
                return;
            }
            ObbevikToolGroup windowOrGroup = o as ObbevikToolGroup;
            if (windowOrGroup == null)
            {
                return;
            }

            if ((windowOrGroup.Parent as ObbevikToolArea).Parent != this)
                return;


            AddTempToolArea();
            

            e.Effects = DragDropEffects.Move;

            var point = e.GetPosition(this);

            ObbevikToolArea toolArea = (sender as ObbevikToolArea);


            if (toolArea.FixedContent == null || point.Y > (toolArea.FixedContent as FrameworkElement).ActualHeight)
            {
                (sender as ObbevikToolArea).FrameGridVisibility = Visibility.Visible;
            }
        }

        public void OnDragLeaveZisToolArea(object sender, DragEventArgs e)
        {
            (sender as ObbevikToolArea).FrameGridVisibility = Visibility.Hidden;
        }

        /// <summary>
        /// Moves the dropped group into the target column together with its neighbours in the
        /// Prev/Next chain whose position would otherwise break the chain's left-to-right order.
        /// RemoveGroup says whether the dropped group still has to be taken out of its old column.
        /// </summary>
        public void OnDropZisToolArea(object sender, DragEventArgs e, bool RemoveGroup)
        {

            long Children_Count = Children.Count;

            object o = e.Data.GetData(typeof(ObbevikToolGroup));
            if (o == null)
            {
                return;
            }
            ObbevikToolArea toolArea = (ObbevikToolArea)sender;
            ObbevikToolGroup windowOrGroup = o as ObbevikToolGroup;
            if (windowOrGroup == null)
            {
                return;
            }
            // Only accept groups that belong to this container
            if (windowOrGroup.Parent != null)
            {
                if ((windowOrGroup.Parent as ObbevikToolArea).Parent != this)
                    return;
            }

            int cntItemsLeft = 0;
            // The first walk only counts visible predecessors that sit in a column right of the
            // target, so the array can be sized before anything is moved.
            while (windowOrGroup.Prev != null)
            {
                if ((windowOrGroup.Prev.Visibility == Visibility.Visible) && (windowOrGroup.Prev.PanelIndex > toolArea.PanelIndex))
                {
                    cntItemsLeft++;
                }
                windowOrGroup = windowOrGroup.Prev;
                if (windowOrGroup == null)
                    break;
            }
            ObbevikToolGroup[] toolWindowOrGroup = new ObbevikToolGroup[cntItemsLeft];
            windowOrGroup = o as ObbevikToolGroup;

            int lu = toolWindowOrGroup.Length;
            int indexToolWindowOrGroup = cntItemsLeft - 1;
            // The array is filled from its end while walking backwards, so it holds the moved
            // predecessors in chain order; for A in column 0 and B and C in column 2 with C
            // dropped on column 1, it holds only B and column 1 receives B and then C.
            while (windowOrGroup.Prev != null)
            {
                if ((windowOrGroup.Prev.Visibility == Visibility.Visible) && (windowOrGroup.Prev.PanelIndex > toolArea.PanelIndex))
                {
                    windowOrGroup.Prev.SetContentToZero();
                    (windowOrGroup.Prev.Parent as ObbevikToolArea).Items.Remove(windowOrGroup.Prev);
                    windowOrGroup.Prev.PanelIndex = toolArea.PanelIndex;
                    toolWindowOrGroup[indexToolWindowOrGroup--] = windowOrGroup.Prev;
                }
                windowOrGroup = windowOrGroup.Prev;
                if (windowOrGroup == null)
                    break;
            }
            for (int i = 0; i < toolWindowOrGroup.Length; i++)
            {
                toolWindowOrGroup[i].SetContentToZero();
                toolArea.Items.Add(toolWindowOrGroup[i]);
            }
            windowOrGroup = o as ObbevikToolGroup;
            windowOrGroup.SetContentToZero();
            if (RemoveGroup)
            {
                (windowOrGroup.Parent as ObbevikToolArea).Items.Remove(windowOrGroup);
            }
            toolArea.Items.Add(windowOrGroup);

            // Visible successors sitting in the target column or left of it are pulled in behind
            // the dropped group. Every group visited in this walk, moved or not, has its
            // PanelIndex set to the target's until EnumToolAreas renumbers them on the next
            // measure.
            while (windowOrGroup.Next != null)
            {
                if ((windowOrGroup.Next.Visibility == Visibility.Visible) && (windowOrGroup.Next.PanelIndex <= toolArea.PanelIndex ))
                {
                    windowOrGroup.Next.SetContentToZero();
                    (windowOrGroup.Next.Parent as ObbevikToolArea).Items.Remove(windowOrGroup.Next);
                    toolArea.Items.Add(windowOrGroup.Next);
                    windowOrGroup.Next.PanelIndex = toolArea.PanelIndex;
                }
                windowOrGroup.PanelIndex = toolArea.PanelIndex;
                windowOrGroup = windowOrGroup.Next;
                if (windowOrGroup == null)
                    break;
            }

            (sender as ObbevikToolArea).FrameGridVisibility = Visibility.Hidden;
            // The temporary reference is cleared before the clean-up, so a temporary column that
            // received groups now survives like any other filled column while an unused one is
            // removed.
            if (tempToolArea != null)
            {
                tempToolArea = null;
            }
            RemoveTempToolArea();
            checkAutoSize = true;
        }

        

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Stores the column count in the shared static so the next OnLoaded can animate from
            // it.
            lastNumberColumns = Children.Count;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // A count of zero means nothing was recorded yet, so the width is not animated.
            if (lastNumberColumns == 0)
            {
                return;
            }
            if (lastNumberColumns > Children.Count)
            {
                inAnimation = false;
                if (Children.Count > 0)
                {
                    // When fewer columns exist than were recorded, the difference is animated
                    // away, but only if at least one column remains.
                    RemoveColumn((long)(lastNumberColumns - Children.Count), (long)(lastNumberColumns - Children.Count), true, true);
                }
            }
            else if (lastNumberColumns < Children.Count)
            {
                for (int i = 0; i < Children.Count - lastNumberColumns; i++)
                {
                    // Only the first call in this loop can start a storyboard, since AddColumn
                    // sets inAnimation and later calls return at its guard; the factor passed
                    // already spans the whole difference in columns.
                    AddColumn((double)Children.Count / lastNumberColumns, true);
                }
            }
        }

        public void SaveColumns(long index)
        {
            // The profile section is the runtime type name followed by the index, so each
            // container instance saves under its own section.
            string typeName = this.GetType().ToString() + index.ToString();
            ZisApplication.Current.CurrentUserProfile.Set(typeName, "Columns", Children.Count);

            // Need to wirte out: Columns , Per Columns: ZisToolgroups::PanelIndex
            foreach (ObbevikToolArea toolArea in Children)
            {
                foreach (ObbevikToolGroup toolGroup in toolArea.Items)
	            {
                    string subKey = typeName;
                    ZisToolGroupHeader header = null;
                    if (toolGroup.Children.Count>0)
                    {
                        header = toolGroup.Children[0] as ZisToolGroupHeader;
                    }
                    // Only groups whose first child is a ZisToolGroupHeader get their column
                    // stored, under the header's key and as the PanelIndex last set by
                    // EnumToolAreas or a drop; window positions are saved for every group.
                    if (header != null)
                    {
                        string key = header.Key;
                        ZisApplication.Current.CurrentUserProfile.Set(subKey, key, (int)toolGroup.PanelIndex);
                    }

                    //save the position, size and maximized state of the toolgroup
                    toolGroup.SaveToolWindowPositions();
	            }
            }

        }

        public void ArrangeToolAreasAfterLoad(long index)
        {
            // Windows are docked without animation before the option is checked, so this happens
            // even when restoring is turned off.
            FloatAllToolWindowsBack(false);

            if (!ZisApplication.Current.Options.GetOption("RestoreToolWindows", true))
            {
                return;
            }

            // A missing entry yields -1, which leaves the current columns untouched.
            int columns = ZisApplication.Current.CurrentUserProfile.GetInt(GetType().ToString() + index.ToString(), "Columns",-1);



            if (columns > 0)
            {
                ObbevikToolArea[] oldToolAreas = new ObbevikToolArea[Children.Count];

                for (int i = 0; i < Children.Count; i++)
                {
                    oldToolAreas[i] = Children[i] as ObbevikToolArea;
                }
                // The columns are rebuilt empty, and fixed content is carried over by position;
                // old columns at positions not below the stored count lose theirs.
                Children.Clear();
                for (int i = 0; i < columns; i++)
                {
                    ObbevikToolArea newToolArea = new ObbevikToolArea();
                    if (i < oldToolAreas.Length)
                    {
                        newToolArea.FixedContent = oldToolAreas[i].FixedContent;
                    }
                    Children.Add(newToolArea);
                }
                for (int i = 0; i < oldToolAreas.Length; i++)
                {
                    for (int j = 0; j < oldToolAreas[i].Items.Count; j++)
                    {
                        ObbevikToolGroup group = oldToolAreas[i].Items[j] as ObbevikToolGroup;
                    }

                    for (int j = 0; j < oldToolAreas[i].Items.Count; j++)
                    {
                        ObbevikToolGroup toolGroup = oldToolAreas[i].Items[j] as ObbevikToolGroup;
                        ZisToolGroupHeader header = toolGroup.Children.Count > 0 ? toolGroup.Children[0] as ZisToolGroupHeader : null;
                        int destinationIndex = 0;
                        // A group without a header, with an empty key or with no stored key goes
                        // to column 0.
                        if (header != null)
                        {
                            string key = header.Key;

                            if (key == "")
                                destinationIndex = 0;
                            else
                                destinationIndex = ZisApplication.Current.CurrentUserProfile.GetInt(GetType().ToString() + index.ToString(), key, 0);

                        }
                        // A group whose stored index is not below the new column count stays in
                        // its old area, which is no longer a child. Otherwise it is taken out of
                        // its old area, j is decremented because the later items shift down, and
                        // it is added only when the index is not negative.
                        if (destinationIndex < Children.Count)
                        {
                            oldToolAreas[i].Items.Remove(toolGroup);
                            j--;
                            if (destinationIndex>=0 && Children[destinationIndex] is ObbevikToolArea)
                                (Children[destinationIndex] as ObbevikToolArea).Items.Add(toolGroup);

                                //Load size, maximizedState and position of the toolwindows
                            if (toolGroup != null)
                                toolGroup.LoadToolWindowPositions();
                        }
                    }
                }
                // Relinks the moved groups and renumbers the columns so later drags start from the
                // restored layout.
                EnumToolAreas();

            }
        }
    }
}
