/*
 * Hosts tool groups whose children are tool windows, and collapses windows to keep their combined
 * height within the area's own ActualHeight. On Loaded it subscribes to the size-changed event of
 * every tool window found directly inside a group. Each event compares a fresh height sum with
 * lastHeight. When the sum grew, CheckAreaSizeToSmall collapses the unselected window that has
 * gone longest without focus, one at a time, until the sum fits. Drag enter, drag leave and drop
 * are passed on to a ZisToolAreaContainer parent when there is one. AutoSizeMode false turns the
 * resizing off, and inSizeChanged keeps the closing loop from starting again while it runs.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Control which can show expander (tool groups) to group required user interaction.
    /// </summary>
    public partial class ObbevikToolArea : ItemsControl
    {
        public long PanelIndex;
        /// <summary>
        /// Registered under the name FrameGridVisibility; the value starts as Hidden.
        /// </summary>
        public static readonly DependencyProperty frameGridVisibilityProperty = DependencyProperty.Register("FrameGridVisibility", typeof(Visibility),
                                                               typeof(ObbevikToolArea), new PropertyMetadata(Visibility.Hidden));

        public static readonly DependencyProperty AutoSizeModeProperty = DependencyProperty.Register("AutoSizeMode", typeof(bool),
                                                                        typeof(ObbevikToolArea), new PropertyMetadata(true));

        public static readonly DependencyProperty FixedContentProperty = DependencyProperty.Register("FixedContent", typeof(object), typeof(ObbevikToolArea));
        /// <summary>
        /// Set for the duration of a closing pass; a size change that reaches CheckAreaSizeToSmall
        /// while it is set returns at once.
        /// </summary>
        private bool inSizeChanged;
        /// <summary>
        /// Total measured height after the last handled change. It starts at 0, so the first change
        /// always counts as growth.
        /// </summary>
        private double lastHeight;

        public ObbevikToolArea()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets and sets the Fixed Content
        /// </summary>
        public object FixedContent
        {
            get
            {
                return GetValue(FixedContentProperty);
            }

            set
            {
                SetValue(FixedContentProperty, value);
                // This extra step runs only through this CLR setter; values set by binding or
                // styles go straight to the dependency property in WPF and leave AllowDrop
                // untouched.
                FrameworkElement fe = value as FrameworkElement;
                if (null != fe)
                {
                    fe.AllowDrop = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets the Auto Size Mode of the ObbevikToolArea
        /// </summary>
        public bool AutoSizeMode
        {
            get
            {
                return (bool)GetValue(AutoSizeModeProperty);
            }

            set
            {
                SetValue(AutoSizeModeProperty, value);
                // Only switching the value off through this setter calls CheckAreaSizeToBig with
                // openAll true; a binding that changes the value skips this call.
                if (!value)
                {
                    CheckAreaSizeToBig(null, true);
                }
            }
        }

        /// <summary>
        /// Returns or sets the Frame Grid Visibility
        /// </summary>
        public Visibility FrameGridVisibility
        {
            get
            {
                return (Visibility)GetValue(frameGridVisibilityProperty);
            }

            set
            {
                SetValue(frameGridVisibilityProperty, value);
            }
        }

        /// <summary>
        /// On Drop Method.
        /// </summary>
        /// <param name="sender">the object event triggered</param>
        /// <param name="e">event (DragEventArgs)</param>
        public void OnDrop(object sender, DragEventArgs e)
        {
            // The drop is marked handled, with a Move effect, before it is forwarded. The
            // forwarding happens only when the logical parent is a ZisToolAreaContainer.
            e.Handled = true;
            e.Effects = DragDropEffects.Move;
            ZisToolAreaContainer containerParent = this.Parent as ZisToolAreaContainer;
            if (null != containerParent)
            {
                containerParent.OnDropZisToolArea(sender, e, true);
            }
        }

        /// <summary>
        /// On Drag Enter Method.
        /// </summary>
        /// <param name="sender">the object event triggered</param>
        /// <param name="e">event (DragEventArgs)</param>
        public void OnDragEnter(object sender, DragEventArgs e)
        {
            // Without a ZisToolAreaContainer parent, the event is ignored and left unhandled;
            // OnDragLeave follows the same rule.
            ZisToolAreaContainer containerParent = this.Parent as ZisToolAreaContainer;
            if (null != containerParent)
            {
                containerParent.OnDragEnterZisToolArea(sender, e);
            }
        }

        /// <summary>
        /// On Drag Leave Method.
        /// </summary>
        /// <param name="sender">the object event triggered</param>
        /// <param name="e">event (DragEventArgs)</param>
        public void OnDragLeave(object sender, DragEventArgs e)
        {
            ZisToolAreaContainer containerParent = this.Parent as ZisToolAreaContainer;
            if (null != containerParent)
            {
                containerParent.OnDragLeaveZisToolArea(sender, e);
            }
        }

        private void OnToolAreaLoaded(object sender, RoutedEventArgs e)
        {
            ConnectToToolWindows();
        }

        private void ConnectToToolWindows()
        {
            // Every item must be a UIElement, since the typed foreach casts each one. Only
            // ObbevikToolWindow children of ObbevikToolGroup items that exist at load are
            // subscribed, so windows added later or nested deeper never reach this area's resize
            // logic.
            foreach (UIElement toolOrSplitElement in this.Items)
            {
                if (toolOrSplitElement is ObbevikToolGroup)
                {
                    ObbevikToolGroup group = (ObbevikToolGroup)toolOrSplitElement;

                    foreach (UIElement element in group.Children)
                    {
                        if (element is ObbevikToolWindow)
                        {
                            ObbevikToolWindow tool = element as ObbevikToolWindow;
                            tool.ToolWindowSizeChanged += OnToolWindowSizeChanged;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// On Expand/Collapse Tool Window Method
        /// </summary>
        /// <param name="sender">the object event triggered</param>
        /// <param name="e">event (EventArgs)</param>
        public void OnToolWindowSizeChanged(object sender, EventArgs e)
        {
            // With AutoSizeMode off, lastHeight is not updated either, so once the mode is back
            // on, the next change is compared against the older height.
            if (!this.AutoSizeMode)
            {
                return;
            }

            double newHeight = MeasureCurrentHeight();
            // Exact double comparison: an unchanged sum returns without touching lastHeight.
            if (lastHeight == newHeight)
            {
                return;
            }

            // A smaller sum than before goes to CheckAreaSizeToBig. A larger one goes to
            // CheckAreaSizeToSmall, which collapses windows only when the sum exceeds
            // ActualHeight. For example, lastHeight 300 and a new sum of 420 in a 400 px area
            // start closing windows.
            if (lastHeight > MeasureCurrentHeight())
            {
                CheckAreaSizeToBig(sender, false);
            }
            else
            {
                CheckAreaSizeToSmall(sender, false);
            }

            // Measured again after any collapsing, so lastHeight reflects the heights that remain.
            lastHeight = MeasureCurrentHeight();
        }

        /// <summary>
        /// On Clicking Caption Expand/Collapse Tool Window Method
        /// </summary>
        /// <param name="sender">the object event triggered</param>
        /// <param name="e">event</param>
        public void OnToolWindowSizeChangedByCaptionClick(object sender, EventArgs e)
        {
            if (!this.AutoSizeMode)
            {
                return;
            }

            // Unlike OnToolWindowSizeChanged, this has no equality check, so an unchanged sum also
            // reaches CheckAreaSizeToSmall, and byClickOnCaption true lets windows placed before
            // the sender be collapsed too.
            if (lastHeight > MeasureCurrentHeight())
            {
                CheckAreaSizeToBig(sender, false);
            }
            else
            {
                CheckAreaSizeToSmall(sender, true);
            }

            lastHeight = MeasureCurrentHeight();
        }

        /// <summary>
        /// The sum covers only visible items. Inside a group, tool windows report their own current
        /// height, other children report ActualHeight, and each adds its top and bottom margins.
        /// FixedContent counts only when it is a FrameworkElement.
        /// </summary>
        private double MeasureCurrentHeight()
        {
            double Height = 0;
            foreach (UIElement toolOrSplitElement in this.Items)
            {
                //get visible elements
                if (toolOrSplitElement is FrameworkElement && toolOrSplitElement.Visibility == Visibility.Visible)
                {
                    if (toolOrSplitElement is ObbevikToolGroup)
                    {
                        ObbevikToolGroup group = (ObbevikToolGroup)toolOrSplitElement;

                        foreach (UIElement calcElement in group.Children)
                        {
                            if (calcElement is ObbevikToolWindow)
                            {
                                Height += ((ObbevikToolWindow)calcElement).MeasureCurrentHeight() + ((ObbevikToolWindow)calcElement).Margin.Top +
                                          ((ObbevikToolWindow)calcElement).Margin.Bottom;
                            }
                            else
                            {
                                // Group children that are not a FrameworkElement make this cast
                                // throw.
                                Height += ((FrameworkElement)calcElement).ActualHeight + ((FrameworkElement)calcElement).Margin.Top +
                                          ((FrameworkElement)calcElement).Margin.Bottom;
                            }
                        }
                    }
                    else
                    {
                        Height += ((FrameworkElement)toolOrSplitElement).ActualHeight + ((FrameworkElement)toolOrSplitElement).Margin.Top +
                                  ((FrameworkElement)toolOrSplitElement).Margin.Bottom;
                    }
                }
            }

            if (FixedContent != null)
            {
                FrameworkElement fixedElement = FixedContent as FrameworkElement;
                if (fixedElement != null)
                {
                    // Fixed content adds its ActualHeight without margins.
                    Height += fixedElement.ActualHeight;
                }
            }

            return Height;
        }

        private double MeasureCurrentHeightWithChild(ObbevikToolWindow currentToolWindow)
        {
            double height = 0;
            foreach (UIElement toolOrSplitElement in this.Items)
            {
                if (toolOrSplitElement.Visibility == Visibility.Visible)
                {
                    if (toolOrSplitElement is ObbevikToolGroup)
                    {
                        ObbevikToolGroup group = (ObbevikToolGroup)toolOrSplitElement;

                        foreach (UIElement calcElement in group.Children)
                        {
                            if (calcElement is ObbevikToolWindow)
                            {
                                if (currentToolWindow != (ObbevikToolWindow)calcElement)
                                {
                                    height += ((ObbevikToolWindow)calcElement).MeasureCurrentHeight() + ((ObbevikToolWindow)calcElement).Margin.Top +
                                          ((ObbevikToolWindow)calcElement).Margin.Bottom;
                                }
                                else
                                {
                                    height += ((ObbevikToolWindow)calcElement).MeasureFullHeight() + ((ObbevikToolWindow)calcElement).Margin.Top +
                                          ((ObbevikToolWindow)calcElement).Margin.Bottom;
                                }
                            }
                            else
                            {
                                height += ((FrameworkElement)calcElement).ActualHeight + ((FrameworkElement)calcElement).Margin.Top +
                                          ((FrameworkElement)calcElement).Margin.Bottom;
                            }
                        }
                    }
                    else
                    {
                        height += ((FrameworkElement)toolOrSplitElement).ActualHeight + ((FrameworkElement)toolOrSplitElement).Margin.Top +
                                  ((FrameworkElement)toolOrSplitElement).Margin.Bottom;
                    }
                }
            }

            if (FixedContent != null)
            {
                height += ((FrameworkElement)FixedContent).ActualHeight;
            }

            return height;
        }

        private void CheckAreaSizeToSmall(object sender, bool byClickOnCaption)
        {
            // A nested call during a closing pass returns here and leaves the running loop to do
            // the work.
            if (inSizeChanged)
            {
                return;
            }

            inSizeChanged = true;
            if (MeasureCurrentHeight() > this.ActualHeight)
            {
                //close Sections
                while (MeasureCurrentHeight() > this.ActualHeight)
                {
                    // Each pass collapses one window and then measures again; the loop ends once
                    // the sum fits or no window can be closed.
                    if (!CloseOneWindow(sender, byClickOnCaption))
                    {
                        inSizeChanged = false;
                        // When nothing more can be closed, ToPossibleMaxHeight is called on the
                        // sender if it is a tool window, and the guard is cleared before
                        // returning.
                        if (sender is ObbevikToolWindow)
                        {
                            ((ObbevikToolWindow)sender).ToPossibleMaxHeight();
                        }
                        return;
                    }
                }
            }

            inSizeChanged = false;
        }

        private void CheckAreaSizeToBig(object sender, bool openAll)
        {
        }

        private bool CloseOneWindow(object sender, bool byClickOnCaption)
        {
            // close the element which is not in focus since the longest time.
            long lastFocusTime = 0;
            ObbevikToolWindow obbevikWindowToClose = null;
            // count numbers group children in item order across all groups and counts every child,
            // not only tool windows, so both passes assign each child the same position.
            int count = 0;
            // Stays −1 when the sender is not a child of any group, so every window then counts as
            // placed after it.
            int indexOfSenderToolWindow = -1;
            foreach (UIElement toolOrSplitElement in this.Items)
            {
                if (toolOrSplitElement is ObbevikToolGroup)
                {
                    foreach (UIElement calcElement in ((ObbevikToolGroup)toolOrSplitElement).Children)
                    {
                        // The break ends only the scan of the current group; later groups are
                        // still walked but cannot match again.
                        if (calcElement == sender)
                        {
                            indexOfSenderToolWindow = count;
                            break;
                        }

                        count++;
                    }
                }
            }

            count = 0;
            foreach (UIElement toolOrSplitElement in this.Items)
            {
                if (toolOrSplitElement is ObbevikToolGroup)
                {
                    ObbevikToolGroup group = (ObbevikToolGroup)toolOrSplitElement;
                    foreach (UIElement calcElement in group.Children)
                    {
                        if (calcElement == sender)
                        {
                            count++;
                        }
                        else
                        {
                            if (calcElement is ObbevikToolWindow)
                            {
                                // Milliseconds since the window last had focus. The largest value
                                // seen so far wins, and on a tie the earlier window is kept.
                                long currentTime = Environment.TickCount - ((ObbevikToolWindow)calcElement).LastFocusTime;
                                // Candidates must be neither selected nor already collapsed, which
                                // also keeps the closing loop from picking the same window twice.
                                if ((currentTime > lastFocusTime) && !((ObbevikToolWindow)calcElement).IsSelected() && !((ObbevikToolWindow)calcElement).IsCollapsed)
                                {
                                    // Outside a caption click, only windows after the sender
                                    // qualify. For example, with children W0, sender and W2, the
                                    // sender gets index 1, so W0 at 0 is passed over and W2 at 2
                                    // can be closed.
                                    if ((count > indexOfSenderToolWindow) || byClickOnCaption)
                                    {
                                        obbevikWindowToClose = (ObbevikToolWindow)calcElement;
                                        lastFocusTime = currentTime;
                                    }
                                    else
                                    {
                                        lastFocusTime = 0;
                                    }
                                }
                            }

                            count++;
                        }
                    }
                }
            }

            if (obbevikWindowToClose != null)
            {
                // Keeps inSizeChanged set while IsCollapsed changes, so a size change raised by
                // the collapse returns early in CheckAreaSizeToSmall.
                inSizeChanged = true;
                obbevikWindowToClose.IsCollapsed = true;

                //mark that it was closed by the control
                obbevikWindowToClose.ClosedByToolArea = true;
                inSizeChanged = false;
            }
            else if (ObbevikToolWindow.selectedToolWindow != null)
            {
                // With no candidate, the selected tool window held in the static field gets
                // ToPossibleMaxHeight, and the false result stops the caller's loop.
                ObbevikToolWindow.selectedToolWindow.ToPossibleMaxHeight();
            }

            return obbevikWindowToClose != null;
        }
    }
}
