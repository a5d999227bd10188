using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Collapsible tool window of an ObbevikToolGroup: a caption with TitleText over the view named
    /// by ViewSource, which is loaded the first time the window opens. ObbevikToolArea collapses the
    /// window that has gone longest without focus when its column runs out of height.
    /// </summary>
    public class ObbevikToolWindow : ContentControl
    {
        /// <summary>
        /// The tool window that was focused last; it keeps its height when others are collapsed.
        /// </summary>
        internal static ObbevikToolWindow selectedToolWindow;

        private readonly Expander expander = new Expander();
        private readonly ContentControl viewHost = new ContentControl();
        private Thickness savedMargin;
        private bool viewLoaded;

        public ObbevikToolWindow()
        {
            this.expander.Content = this.viewHost;
            this.expander.IsExpanded = true;
            this.expander.Expanded += this.OnExpandedChanged;
            this.expander.Collapsed += this.OnExpandedChanged;
            this.Content = this.expander;
            this.GotKeyboardFocus += this.OnGotKeyboardFocus;
            this.PreviewMouseDown += this.OnPreviewMouseDown;
            this.Loaded += delegate { this.LoadView(); };
        }

        /// <summary>
        /// Raised when the window is opened or collapsed.
        /// </summary>
        public event EventHandler ToolWindowSizeChanged;

        public string TitleText
        {
            get { return this.expander.Header as string; }
            set { this.expander.Header = value; }
        }

        public string Key { get; set; }

        /// <summary>
        /// Source of the view shown in the window (as Helpers.UIElementFromSource reads it).
        /// </summary>
        public string ViewSource { get; set; }

        public bool IsCollapsed
        {
            get { return !this.expander.IsExpanded; }
            set { this.expander.IsExpanded = !value; }
        }

        /// <summary>
        /// Environment.TickCount at the last focus of the window.
        /// </summary>
        public long LastFocusTime { get; private set; }

        /// <summary>
        /// Set when ObbevikToolArea collapsed the window to make room; cleared when the user opens it.
        /// </summary>
        public bool ClosedByToolArea { get; set; }

        public bool IsSelected()
        {
            return selectedToolWindow == this;
        }

        /// <summary>
        /// Height the window takes now (the caption alone when collapsed).
        /// </summary>
        public double MeasureCurrentHeight()
        {
            return this.ActualHeight;
        }

        /// <summary>
        /// Height the window takes when open with its whole view.
        /// </summary>
        public double MeasureFullHeight()
        {
            double maxHeight = this.viewHost.MaxHeight;
            this.viewHost.MaxHeight = double.PositiveInfinity;
            this.expander.Measure(new Size(this.ActualWidth > 0 ? this.ActualWidth : double.PositiveInfinity, double.PositiveInfinity));
            this.viewHost.MaxHeight = maxHeight;
            return this.IsCollapsed ? this.ActualHeight + this.viewHost.DesiredSize.Height : this.expander.DesiredSize.Height;
        }

        /// <summary>
        /// Limits the view to the height left in the parent panel, so the window fits the column.
        /// </summary>
        public void ToPossibleMaxHeight()
        {
            FrameworkElement parent = this.Parent as FrameworkElement;
            if (parent == null || this.IsCollapsed)
            {
                return;
            }

            double others = 0d;
            Panel panel = parent as Panel;
            if (panel != null)
            {
                foreach (UIElement child in panel.Children)
                {
                    if (child != this && child is FrameworkElement)
                    {
                        FrameworkElement element = (FrameworkElement)child;
                        others += element.ActualHeight + element.Margin.Top + element.Margin.Bottom;
                    }
                }
            }

            double caption = this.ActualHeight - this.viewHost.ActualHeight;
            this.viewHost.MaxHeight = Math.Max(0d, parent.ActualHeight - others - caption - this.Margin.Top - this.Margin.Bottom);
        }

        /// <summary>
        /// Removes the margin used for positioning.
        /// </summary>
        public void SetContentToZero()
        {
            this.Margin = new Thickness(0d);
        }

        public void SavePosition()
        {
            this.savedMargin = this.Margin;
        }

        public void LoadPosition()
        {
            this.Margin = this.savedMargin;
        }

        private void LoadView()
        {
            if (this.viewLoaded || this.IsCollapsed || string.IsNullOrEmpty(this.ViewSource))
            {
                return;
            }

            this.viewLoaded = true;
            this.viewHost.Content = Helpers.UIElementFromSource(this.ViewSource, this);
        }

        private void OnExpandedChanged(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource != this.expander)
            {
                return;
            }

            if (!this.IsCollapsed)
            {
                this.ClosedByToolArea = false;
                this.viewHost.MaxHeight = double.PositiveInfinity;
                this.LoadView();
            }

            if (this.ToolWindowSizeChanged != null)
            {
                this.ToolWindowSizeChanged(this, EventArgs.Empty);
            }
        }

        private void OnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this.Select();
        }

        private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Select();
        }

        private void Select()
        {
            this.LastFocusTime = Environment.TickCount;
            selectedToolWindow = this;
        }
    }
}
