/*
 * A TabPanel that, with the strip docked top or bottom, lays tabs in a single row shifted left by
 * Offset and clips whatever falls outside its bounds. MeasureOverride sums the tab sizes, decides
 * whether they overflow (canScroll) and sets the clip. ArrangeOverride then places the tabs,
 * brings a focused selected tab into view, records offsetMax, and updates the scroll-enabled and
 * visibility properties. The LineLeft/LineRight command handlers read those properties for
 * CanExecute, change Offset by SmallChange or by one tab width, and request a new layout pass. The
 * Search command opens a menu of all tabs whose items select a tab through a private command, and
 * OnRender draws the panel's own border and background.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.App;
using System.Windows.Threading;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Interaction logic for ExtendedTabPanel.xaml
    /// </summary>
    public partial class ExtendedTabPanel : TabPanel
    {
        #region Properties

        /// <summary>
        /// Stores the <see cref="Offset"/> property state.
        /// </summary>
        public static readonly DependencyProperty OffsetProperty =
            DependencyProperty.Register("Offset",
            typeof(double),
            typeof(ExtendedTabPanel),
            new UIPropertyMetadata((double)0));

        /// <summary>
        /// Stores the <see cref="SmallChange"/> property state.
        /// </summary>
        public static readonly DependencyProperty SmallChangeProperty =
            DependencyProperty.Register("SmallChange",
            typeof(double),
            typeof(ExtendedTabPanel),
            new UIPropertyMetadata((double)5));

        /// <summary>
        /// Set by ArrangeOverride to Offset &gt; 0 and returned by LineLeftCanExecute, so it
        /// reflects the most recent arrange pass.
        /// </summary>
        public static readonly DependencyProperty LeftScrollIsEnabledProperty =
            DependencyProperty.Register("LeftScrollIsEnabled",
            typeof(bool),
            typeof(ExtendedTabPanel),
            new UIPropertyMetadata(false));

        /// <summary>
        /// Set by ArrangeOverride when the right edge of the last arranged tab lies past the
        /// arrange width, and returned by LineRightCanExecute.
        /// </summary>
        public static readonly DependencyProperty RightScrollIsEnabledProperty =
            DependencyProperty.Register("RightScrollIsEnabled",
            typeof(bool),
            typeof(ExtendedTabPanel),
            new UIPropertyMetadata(false));

        /// <summary>
        /// ArrangeOverride sets this to Visible whenever MeasureOverride found the tabs
        /// overflowing, and to Collapsed otherwise; it starts Collapsed.
        /// </summary>
        public static readonly DependencyProperty ScrollElementsVisibilityProperty =
            DependencyProperty.Register("ScrollElementsVisibility",
            typeof(Visibility),
            typeof(ExtendedTabPanel),
            new UIPropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Shared with Border and inherited down the tree; OnRender uses only the TopLeft radius,
        /// for every corner of both the border and the background.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = Border.CornerRadiusProperty.AddOwner(typeof(ExtendedTabPanel),
                                                                                                              new FrameworkPropertyMetadata(new CornerRadius(0),
                                                                                                                                            FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// Shared with Border and inherited; OnRender draws no border when every side is zero.
        /// </summary>
        public static readonly DependencyProperty BorderThicknessProperty = Border.BorderThicknessProperty.AddOwner(typeof(ExtendedTabPanel),
                                                                                                                    new FrameworkPropertyMetadata(new Thickness(0),
                                                                                                                                                  FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// Defaults to null, and OnRender draws no border while it is null, whatever the thickness.
        /// </summary>
        public static readonly DependencyProperty BorderBrushProperty = Border.BorderBrushProperty.AddOwner(typeof(ExtendedTabPanel),
                                                                                                                    new FrameworkPropertyMetadata(null,
                                                                                                                                                  FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// When true, the scroll commands move by whole tab widths instead of SmallChange, and
        /// ArrangeOverride hides any tab whose right edge passes the panel's width.
        /// </summary>
        public static readonly DependencyProperty IsFullTabScrollEnabledProperty =
           DependencyProperty.Register("IsFullTabScrollEnabled",
           typeof(bool),
           typeof(ExtendedTabPanel),
           new UIPropertyMetadata(false));

        /// <summary>
        /// Makes the default style looked up for this panel be the one keyed by ExtendedTabPanel
        /// rather than TabPanel.
        /// </summary>
        static ExtendedTabPanel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ExtendedTabPanel),
             new FrameworkPropertyMetadata(
                 typeof(ExtendedTabPanel)));
        }

        /// <summary>
        /// Routed command that handles tab selection
        /// </summary>
        private RoutedCommand selectTabCommand = new RoutedCommand();

        /// <summary>
        /// Initializes a new instance of the <see cref="ExtendedTabPanel"/> class.
        /// </summary>
        public ExtendedTabPanel()
        {
            InitializeComponent();
            // These bindings sit on the panel itself, so each command is handled here only when it
            // routes through this panel.
            CommandBindings.Add(new CommandBinding(ScrollBar.LineLeftCommand, LineLeftExecuted, LineLeftCanExecute));
            CommandBindings.Add(new CommandBinding(ScrollBar.LineRightCommand, LineRightExecuted, LineRightCanExecute));
            CommandBindings.Add(new CommandBinding(NavigationCommands.Search, SearchExecuted, SearchCanExecute));
            // selectTabCommand is private, so in practice only the menu items built in
            // SearchExecuted, which target this panel, run it.
            CommandBindings.Add(new CommandBinding(selectTabCommand, SelectTabExecuted, SelectTabCanExecute));
        }

        /// <summary>
        /// Gets or sets the scroll viewer's content offset.
        /// </summary>
        public double Offset
        {
            // No coercion is registered, so any range limits on Offset come only from the callers
            // that set it.
            get { return (double)GetValue(OffsetProperty); }
            set
            {
                SetValue(OffsetProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the value that the <see cref="Offset"/> property
        /// increments/decrements by when the left scroll arrow is pressed.
        /// </summary>
        public double SmallChange
        {
            get { return (double)GetValue(SmallChangeProperty); }
            set
            {
                SetValue(SmallChangeProperty, value);
            }
        }

        /// <summary>
        /// Gets whether the left scroll button is enabled.
        /// </summary>
        public bool LeftScrollIsEnabled
        {
            get { return (bool)GetValue(LeftScrollIsEnabledProperty); }
            set
            {
                SetValue(LeftScrollIsEnabledProperty, value);
            }
        }

        /// <summary>
        /// Gets the visibility of the scroll elements.
        /// </summary>
        public Visibility ScrollElementsVisibility
        {
            get { return (Visibility)GetValue(ScrollElementsVisibilityProperty); }
            set
            {
                SetValue(ScrollElementsVisibilityProperty, value);
            }
        }

        /// <summary>
        /// Gets whether the right scroll button is enabled.
        /// </summary>
        public bool RightScrollIsEnabled
        {
            get { return (bool)GetValue(RightScrollIsEnabledProperty); }
            set
            {
                SetValue(RightScrollIsEnabledProperty, value);
            }
        }

        public Thickness BorderThickness
        {
            get { return (Thickness)GetValue(BorderThicknessProperty); }

            set { SetValue(BorderThicknessProperty, value); }
        }

        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }

            set { SetValue(CornerRadiusProperty, value); }
        }

        public Brush BorderBrush
        {
            get { return (Brush)GetValue(BorderBrushProperty); }

            set { SetValue(BorderBrushProperty, value); }
        }

        /// <summary>
        /// Gets whether the full tab are visible width is scrolled or not
        /// </summary>
        public bool IsFullTabScrollEnabled
        {
            get { return (bool)GetValue(IsFullTabScrollEnabledProperty); }
            set
            {
                SetValue(IsFullTabScrollEnabledProperty, value);
            }
        }
        #endregion

        #region Command Handlers

        /// <summary>
        /// Handles LineLeft command execution.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The event arguments.</param>
        public void LineLeftExecuted(object sender, ExecutedRoutedEventArgs args)
        {
            // Small-step mode subtracts SmallChange and clamps at zero. Example: Offset 3 and
            // SmallChange 5 give -2, which becomes 0.
            double offset = Offset;
            if (!IsFullTabScrollEnabled)
            {
                offset = Offset - SmallChange;
                Offset = Math.Max(0, offset);
            }
            else
            {                
                
                // The point (5,5) in panel coordinates lies over whichever tab currently sits at
                // the left edge; walking up from the hit element yields that TabItem.
                UIElement uiElement = (UIElement)InputHitTest(new Point(5, 5));
                TabItem tab = (TabItem)VisualTreeHelperEx.FindVisualParent(uiElement, typeof(TabItem));
                if (tab != null)
                {
                    UIElementCollection tabItems = InternalChildren;
                    int index;
                    // After the break, index points at the tab just before the left-edge tab; it
                    // is -1 when the left-edge tab is the first child, and then no shift happens.
                    for (index = 0; index < tabItems.Count; ++index)
                    {
                        if (tab.Equals(tabItems[index]))
                        {
                            --index;
                            break;
                        }
                    }
                    if (index > -1)
                    {
                        uiElement = tabItems[index];
                        // Pulling Offset back by the previous tab's width makes that tab the
                        // left-most one. Example: Offset 120 and a previous tab 80 wide give 40;
                        // no lower clamp is applied in this branch.
                        offset -= uiElement.DesiredSize.Width;
                    }
                }

                Offset = offset;
            }
            // The measure pass is followed by an arrange pass, which places the tabs at the new
            // Offset and recomputes the scroll flags and offsetMax.
            InvalidateMeasure();
        }

        /// <summary>
        /// Handles LineLeft command CanExecute.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The event arguments.</param>
        public void LineLeftCanExecute(object sender, CanExecuteRoutedEventArgs args)
        {
            args.CanExecute = LeftScrollIsEnabled;
        }

        /// <summary>
        /// Handles LineRight command execution.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The event arguments.</param>
        public void LineRightExecuted(object sender, ExecutedRoutedEventArgs args)
        {          
            // ScrollRight is also called from ArrangeOverride, so the command and the
            // keep-selected-tab-visible logic share one stepping rule.
            ScrollRight();            
        }

        /// <summary>
        /// Small-step mode adds SmallChange and clamps at offsetMax from the last arrange pass.
        /// Example: offsetMax 30, Offset 28 and SmallChange 5 give 33, which becomes 30.
        /// </summary>
        internal void ScrollRight()
        {            
            double offset = Offset;
            if (!IsFullTabScrollEnabled)
            {
                offset = Offset + SmallChange;
                Offset = Math.Min(offsetMax, offset);
            }
            else
            {                
                // In full-tab mode the tab at the left edge, found by the same hit test as
                // LineLeft, has its width added so the next tab becomes left-most; this branch
                // applies no upper clamp.
                UIElement uiElement = (UIElement)InputHitTest(new Point(5, 5));
                TabItem tab = (TabItem)VisualTreeHelperEx.FindVisualParent(uiElement, typeof(TabItem));
                if (tab != null)
                {
                    offset += tab.DesiredSize.Width;
                }
                
                Offset = offset;
            }

            // A new layout pass is needed because Offset is only applied to tab positions in
            // ArrangeOverride.
            InvalidateMeasure();
        }

        /// <summary>
        /// Handles LineRight command CanExecute.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The event arguments.</param>
        public void LineRightCanExecute(object sender, CanExecuteRoutedEventArgs args)
        {
            args.CanExecute = RightScrollIsEnabled;
        }

        /// <summary>
        /// Handles search command CanExecute.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The event arguments.</param>
        public void SearchCanExecute(object sender, CanExecuteRoutedEventArgs args)
        {
            // Search is offered only while the last measure found more tab content than the
            // available length along the strip.
            args.CanExecute = canScroll;
        }

        /// <summary>
        /// Handles search command execution.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The event arguments.</param>
        public void SearchExecuted(object sender, ExecutedRoutedEventArgs args)
        {
            // A new menu is built on each run, with one item per TabItem child in panel order;
            // children that are not TabItems are skipped.
            ContextMenu contextMenu = new ContextMenu();

            UIElementCollection tabItems = InternalChildren;
            for (int i = 0; i < tabItems.Count; ++i)
            {
                UIElement uiElement = tabItems[i];
                if (uiElement is TabItem)
                {
                    TabItem tabItem = (TabItem)uiElement;
                    MenuItem item = new MenuItem();
                    ToolTip toolTip = tabItem.ToolTip as ToolTip;
                    // A string tooltip is preferred as the menu text; otherwise the header's
                    // string form is used, which is empty if Header is null.
                    if (toolTip != null && toolTip.Content is string)
                    {
                        item.Header = toolTip.Content as string;
                    }
                    else
                    {
                        item.Header = Convert.ToString(tabItem.Header);
                    }
                    // Each item carries its own tab as the command parameter. Setting
                    // CommandTarget to this panel routes the command from the panel, where the
                    // selectTabCommand binding lives.
                    item.Command = selectTabCommand;
                    item.CommandParameter = tabItem;
                    item.CommandTarget = this;
                    contextMenu.Items.Add(item);
                }
            }
            // Setting IsOpen shows the menu right away, without attaching it to any element as its
            // ContextMenu.
            contextMenu.IsOpen = true;
        }

        /// <summary>
        /// Handles select tab command execution.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The event arguments.</param>
        public void SelectTabExecuted(object sender, ExecutedRoutedEventArgs args)
        {
            if (args.Parameter is TabItem)
            {
                TabItem tabItem = (TabItem)args.Parameter;
                // Selection goes through IsSelected on the TabItem itself; the argument type is
                // checked first, so any other parameter is ignored.
                tabItem.IsSelected = true;
            }
        }

        /// <summary>
        /// Handles search select tab CanExecute.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The event arguments.</param>
        public void SelectTabCanExecute(object sender, CanExecuteRoutedEventArgs args)
        {
            // Always true, so every menu item stays enabled.
            args.CanExecute = true;
        }

        #endregion Command Handlers

        /// <summary>
        /// Comes from the TabControl that templates this panel, or is Top when there is none. It
        /// picks the horizontal or vertical branch in both measure and arrange.
        /// </summary>
        private System.Windows.Controls.Dock TabStripPlacement
        {
            get
            {
                System.Windows.Controls.Dock tabStripPlacement = System.Windows.Controls.Dock.Top;
                TabControl parent = TemplatedParent as TabControl;

                if (parent != null)
                {
                    tabStripPlacement = parent.TabStripPlacement;
                }

                return tabStripPlacement;
            }
        }

        /// <summary>
        /// Written by MeasureOverride when the summed tab size exceeds the measured size along the
        /// strip; read by SearchCanExecute and by ArrangeOverride's reset to zero.
        /// </summary>
        private bool canScroll = false;
        /// <summary>
        /// Holds the right-scroll result of the last arrange pass, the same value given to
        /// RightScrollIsEnabled.
        /// </summary>
        private bool rightScrollEnabled = false;
        /// <summary>
        /// Recomputed for each tab in ArrangeOverride, so it ends as the total tab width minus
        /// ActualWidth; ScrollRight uses it as the upper bound for small steps, and it is 0 until
        /// the first arrange.
        /// </summary>
        private double offsetMax = 0;
        /// <summary>
        /// Records only the tabs this panel hid for overflowing in full-tab mode. Leaving that mode
        /// restores just these, not tabs hidden by other code.
        /// </summary>
        private readonly HashSet<UIElement> scrollHiddenTabs = new HashSet<UIElement>();

        #region Overrides

        /// <summary>
        /// Measures the control.
        /// </summary>
        /// <param name="constraint">The size constraint.</param>
        /// <returns>The desired size.</returns>
        protected override Size MeasureOverride(Size constraint)
        {
            UIElementCollection tabItems = InternalChildren;
            // The base result supplies a starting size, but every child is measured again below
            // with the full constraint. Its height (top/bottom case) or width (left/right case) is
            // then overwritten.
            Size measureSize = base.MeasureOverride(constraint);
            Rect clip;

            switch (TabStripPlacement)
            {
                case System.Windows.Controls.Dock.Top:
                case System.Windows.Controls.Dock.Bottom:
                    {
                        // Top/bottom case: the strip's height is the tallest tab and its content
                        // width is the sum of all tab widths.
                        double desiredHeight = 0;
                        double desiredWidth = 0;

                        /* TabItems measure */
                        for (int i = 0; i < tabItems.Count; ++i)
                        {
                            UIElement element = tabItems[i];
                            element.Measure(constraint);
                            Size tabItemDesiredSize = element.DesiredSize;
                            desiredHeight = Math.Max(tabItemDesiredSize.Height, desiredHeight);
                            desiredWidth += tabItemDesiredSize.Width;
                        }

                        /* TabPanel size set */
                        measureSize.Height = desiredHeight;
                        // The width is capped only when the constraint is finite and narrower than
                        // the tabs; otherwise the base width stays. Example: constraint 300 and
                        // tabs totalling 450 give width 300, and canScroll becomes true.
                        if (constraint.Width != double.NaN && !(double.IsInfinity(constraint.Width)))
                        {
                            if (constraint.Width < desiredWidth)
                            {
                                measureSize.Width = constraint.Width;
                            }
                        }

                        /* TabPanel clip property set */
                        canScroll = desiredWidth > measureSize.Width;

                        // The clip matches the panel width, so tabs shifted by Offset are cut off
                        // at both edges, and it reaches 2 units below the strip's height.
                        clip = new Rect(0, 0, measureSize.Width, measureSize.Height + 2);
                    }
                    break;
                default:
                    {
                        // Left/right case mirrors the top/bottom case: the width is the widest tab
                        // and the length is the sum of tab heights.
                        double desiredWidth = 0;
                        double desiredHeight = 0;
                        /* TabItems measure */
                        for (int i = 0; i < tabItems.Count; ++i)
                        {
                            UIElement element = tabItems[i];
                            element.Measure(constraint);
                            Size tabItemDesiredSize = element.DesiredSize;
                            desiredWidth = Math.Max(tabItemDesiredSize.Width, desiredWidth);
                            desiredHeight += tabItemDesiredSize.Height;
                        }
                        /* TabPanel size set */
                        measureSize.Width = desiredWidth;
                        if (constraint.Height != double.NaN && !(double.IsInfinity(constraint.Height)))
                        {
                            if (constraint.Height < desiredHeight)
                            {
                                measureSize.Height = constraint.Height;
                            }
                        }

                        /* TabPanel clip property set */
                        canScroll = desiredHeight > measureSize.Height;

                        // Here the clip is 2 units wider than the strip instead of taller.
                        clip = new Rect(0, 0, measureSize.Width + 2, measureSize.Height);
                    }
                    break;
            }

            // The clip is replaced on every measure, so it follows the measured size.
            this.Clip = new RectangleGeometry(clip);

            return measureSize;
        }

        /// <summary>
        /// Arranges the content of the <see cref="ExtendedTabPanel"/>.
        /// </summary>
        /// <param name="arrangeBounds">The arrange bounds.</param>
        /// <returns>The actual size.</returns>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            // Only top and bottom strips get offset-based layout. Left and right fall through to
            // the base TabPanel arrange, and then Offset, the clip content and the scroll flags
            // are left as they are.
            switch (TabStripPlacement)
            {
                case System.Windows.Controls.Dock.Top:
                case System.Windows.Controls.Dock.Bottom:
                    {
                        UIElementCollection tabItems = InternalChildren;
                        // The local offset is the candidate new Offset; it starts at the current
                        // value and is only written back if it changes.
                        double x = 0, y = 0, offset = Offset, maxHeight = 0;

                        /* Get max height */
                        for (int i = 0; i < tabItems.Count; ++i)
                        {
                            // The first pass finds the row height and the scroll target without
                            // placing anything; x tracks each tab's left edge in unscrolled
                            // coordinates.
                            UIElement element = tabItems[i];
                            Size size = element.DesiredSize;
                            maxHeight = Math.Max(size.Height, maxHeight);

                            TabItem item = element as TabItem;
                            // Since this runs for every tab, only the last tab's value survives.
                            // Example: tabs totalling 450 in a panel 300 wide give offsetMax 150;
                            // ActualWidth here is the width from the previous layout.
                            offsetMax = x + size.Width - ActualWidth;

                            /* If the selected item is no fully visible, adjust the offset */
                            if (item != null && item.IsSelected && item.IsFocused)
                            {
                                if (!IsFullTabScrollEnabled)
                                {
                                    /* Scrolls to the right so the selected item is fully visible */
                                    if ((x - Offset + size.Width) > arrangeBounds.Width)
                                    {
                                        offset = x + size.Width - arrangeBounds.Width;
                                    }
                                    /* Scrolls to the left so the item is fully visible */
                                    else if (x < offset)
                                    {
                                        // The tab begins left of the visible area, so it is
                                        // aligned to the left edge. Example: x 40 with offset 100
                                        // gives offset 40.
                                        offset = x;
                                    }
                                }
                                else
                                {
                                    if ((x - Offset + size.Width) > arrangeBounds.Width)
                                    {
                                        // ScrollRight moves one tab width and requests a new
                                        // measure. The candidate then adopts the new Offset, and a
                                        // later layout pass checks again whether the tab is fully
                                        // visible.
                                        ScrollRight();
                                        offset = Offset;
                                    }
                                }
                            }

                            x += size.Width;
                        }

                        // Once the tabs fit (for example after the panel widens), any leftover
                        // offset is dropped so the tabs start at the left edge again.
                        if (offset > 0 && !canScroll)
                        {
                            offset = 0;
                        }

                        // Writing only on change avoids raising a property change when nothing
                        // moved.
                        if (offset != Offset)
                        {
                            Offset = offset;
                        }

                        // The second pass starts at -Offset, so tabs scrolled past the left edge
                        // get negative x and are cut off by the clip.
                        x = -Offset;
                        offset = Offset;

                        /* Arrange the items */
                        for (int i = 0; i < tabItems.Count; ++i)
                        {
                            UIElement element = tabItems[i];
                            Size size = element.DesiredSize;

                            // Every tab gets the full row height, so shorter tabs are stretched to
                            // match the tallest.
                            element.Arrange(new Rect(x, y, size.Width, maxHeight));
                            x += size.Width;
                            if (IsFullTabScrollEnabled)
                            {
                                // A tab counts as overflowing when its right edge, after the
                                // shift, passes the arrange width, even if part of it would still
                                // show.
                                if (x > arrangeBounds.Width)
                                {
                                    element.Visibility = Visibility.Hidden;
                                    scrollHiddenTabs.Add(element);
                                }
                                else
                                {
                                    element.Visibility = Visibility.Visible;
                                    scrollHiddenTabs.Remove(element);
                                }
                            }
                            else if (scrollHiddenTabs.Remove(element))
                            {
                                element.Visibility = Visibility.Visible;
                            }
                        }

                        // x now equals the total tab width minus Offset. Example: total 450,
                        // Offset 100 and width 300 give 350 > 300, so right scrolling stays
                        // enabled.
                        rightScrollEnabled = x > arrangeBounds.Width;
                        // Left scrolling is enabled only once Offset is past zero.
                        ScrollElementsVisibility = (canScroll ? Visibility.Visible : Visibility.Collapsed);
                        RightScrollIsEnabled = rightScrollEnabled;
                        LeftScrollIsEnabled = (Offset > 0);

                        /* Ask for a command requery */
                        CommandManager.InvalidateRequerySuggested();
                    }

                    // The panel always takes the whole arranged size, whatever width the tabs use.
                    return arrangeBounds;
                default:
                    return base.ArrangeOverride(arrangeBounds);
            }
        }

        protected override void OnRender(DrawingContext dc)
        {
            Brush borderBrush;
            Thickness borderThickness = this.BorderThickness;
            CornerRadius cornerRadius = this.CornerRadius;
            double topLeft = cornerRadius.TopLeft;
            // flag records whether the TopLeft radius is nonzero; it selects rounded versus square
            // drawing for both the border and the background.
            bool flag = !DoubleUtility.IsZero(topLeft);

            // Draw border
            if (!IsZero(borderThickness) &&
                (borderBrush = this.BorderBrush) != null)
            {
                Pen borderPen = new Pen();
                borderPen.Brush = borderBrush;
                // The first pen uses the left thickness, which in the uniform case stands for
                // every side.
                borderPen.Thickness = borderThickness.Left;
                // Freezing a pen also freezes its brush, so the pen is frozen only when the brush
                // already is; an unfrozen brush stays changeable.
                if (borderBrush.IsFrozen)
                {
                    borderPen.Freeze();
                }

                if (IsUniform(borderThickness))
                {
                    // Pen thickness is same for all sides
                    double halfThickness = borderPen.Thickness * 0.5;

                    if (flag)
                    {
                        // The border is inset by half the pen width so the centred stroke stays
                        // inside RenderSize. Example: thickness 2 and width 100 give a rectangle
                        // from 1 to 99, with the stroke covering 0 to 100.
                        dc.DrawRoundedRectangle(
                            null,
                            borderPen,
                            new Rect(new Point(halfThickness, halfThickness), new Point(this.RenderSize.Width - halfThickness, this.RenderSize.Height - halfThickness)),
                            topLeft,
                            topLeft);
                    }
                    else
                    {
                        dc.DrawRectangle(
                            null,
                            borderPen,
                            new Rect(new Point(halfThickness, halfThickness), new Point(this.RenderSize.Width - halfThickness, this.RenderSize.Height - halfThickness)));
                    }
                }
                else
                {
                    // Pen thickness varies for different sides
                    if (GreaterThan(borderThickness.Left, 0))
                    {
                        // Draw left
                        double halfThickness = borderPen.Thickness * 0.5;
                        // With unequal sides, each side is a separate full-length straight line
                        // with its own pen, so the corner radius is not applied and the lines
                        // overlap at the corners.
                        dc.DrawLine(borderPen,
                            new Point(halfThickness, 0),
                            new Point(halfThickness, this.RenderSize.Height));
                    }
                    if (GreaterThan(borderThickness.Right, 0))
                    {
                        // Draw right
                        borderPen = new Pen();
                        // A new pen is needed for each side because the thickness differs and the
                        // previous pen may be frozen.
                        borderPen.Brush = borderBrush;
                        borderPen.Thickness = borderThickness.Right;
                        if (borderBrush.IsFrozen)
                        {
                            borderPen.Freeze();
                        }

                        double halfThickness = borderPen.Thickness * 0.5;
                        dc.DrawLine(borderPen,
                            new Point(this.RenderSize.Width - halfThickness, 0),
                            new Point(this.RenderSize.Width - halfThickness, this.RenderSize.Height));
                    }
                    if (GreaterThan(borderThickness.Top, 0))
                    {
                        // Draw top
                        borderPen = new Pen();
                        borderPen.Brush = borderBrush;
                        borderPen.Thickness = borderThickness.Top;
                        if (borderBrush.IsFrozen)
                        {
                            borderPen.Freeze();
                        }

                        double halfThickness = borderPen.Thickness * 0.5;
                        dc.DrawLine(borderPen,
                            new Point(0, halfThickness),
                            new Point(this.RenderSize.Width, halfThickness));
                    }
                    if (GreaterThan(borderThickness.Bottom, 0))
                    {
                        // Draw bottom
                        borderPen = new Pen();
                        borderPen.Brush = borderBrush;
                        borderPen.Thickness = borderThickness.Bottom;
                        if (borderBrush.IsFrozen)
                        {
                            borderPen.Freeze();
                        }

                        double halfThickness = borderPen.Thickness * 0.5;
                        dc.DrawLine(borderPen,
                            new Point(0, this.RenderSize.Height - halfThickness),
                            new Point(this.RenderSize.Width, this.RenderSize.Height - halfThickness));
                    }
                }
            }

            // Draw Background
            Brush background = this.Background;
            if (background != null)
            {
                // The background fills the area inside each side's border thickness, so it does
                // not cover the border strokes.
                Point ptTL = new Point(borderThickness.Left, borderThickness.Top);
                Point ptBR = new Point(
                    this.RenderSize.Width - borderThickness.Right,
                    this.RenderSize.Height - borderThickness.Bottom);

                // Check that if it is not negative
                if (ptBR.X > ptTL.X && ptBR.Y > ptTL.Y)
                {
                    if (flag)
                    {
                        // Inner radius: the corner radius less half the top border
                        double radiusX = Math.Max(0.0, cornerRadius.TopLeft - 0.5 * borderThickness.Top);

                        // Example: radius 4 with a top border of 2 gives an inner radius of 3, and
                        // radius 1 with a top border of 4 gives 0.
                        dc.DrawRoundedRectangle(
                            background,
                            null,
                            new Rect(ptTL, ptBR),
                            radiusX,
                            radiusX);
                    }
                    else
                    {
                        // This drawing is skipped when the borders meet or cross, because the
                        // check above requires a positive width and height.
                        dc.DrawRectangle(
                            background,
                            null,
                            new Rect(ptTL, ptBR));
                    }
                }
            }
        }

        //  if BorderThickness is 0 we don't draw the border
        public static bool IsZero(Thickness thickness)
        {
            // True only when all four sides pass DoubleUtility.IsZero; in that case OnRender draws
            // no border.
            return DoubleUtility.IsZero(thickness.Left) &&
                   DoubleUtility.IsZero(thickness.Top) &&
                   DoubleUtility.IsZero(thickness.Right) &&
                   DoubleUtility.IsZero(thickness.Bottom);
        }

        //  if BorderThickness is uniform, we have a shortcut for
        //  for drawing
        internal bool IsUniform(Thickness thickness)
        {
            // Uniform means Top, Right and Bottom are each within AreClose of Left.
            return AreClose(thickness.Left, thickness.Top) &&
                   AreClose(thickness.Left, thickness.Right) &&
                   AreClose(thickness.Left, thickness.Bottom);
        }

        internal bool AreClose(double value1, double value2)
        {
            // The constant is the machine epsilon of double, the gap between 1.0 and the next
            // larger double.
            const double eps = 2.220446049250313E-16;
            // If they are both Infinity, we need to return before doing the calc for
            // diff since Infinity - Infinity is NaN
            if (value1 == value2)
                return true;

            // This computes the accuracy expected give the values involved
            double diff = Math.Abs(value1) + Math.Abs(value2) + 10.0;
            // We expect this function to be used to verify integers in the context of
            // high-precision device coordinates.  Accordingly, we will bias this function
            // such that very small numbers (< ~ 1e-5) are considered close enough that
            // they will pretty much always pass the difference test.  Yet they will still
            // work for larger numbers because of the logic applied above (diff).
            diff *= eps;
            // The tolerance grows with the size of the inputs. Example: 100 and 100 + 1e-14 give a
            // tolerance of 210 × eps ≈ 4.7e-14, so they count as close; 0 and 1e-10 give about
            // 2.2e-15, so they do not.
            double delta = value1 - value2;
            // Both bounds are strict, so a difference exactly equal to the tolerance counts as not
            // close.
            return (-diff < delta) && (diff > delta);
        }

        public bool GreaterThan(double value1, double value2)
        {
            // Strictly greater and also outside AreClose's tolerance. OnRender uses this so it
            // draws no line for a side whose thickness is only negligibly above zero.
            return (value1 > value2) && !AreClose(value1, value2);
        }

        #endregion
    }
}
