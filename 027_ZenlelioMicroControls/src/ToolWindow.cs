/*
 * Provides an expander-based tool panel that loads its content lazily from a ContentSource string
 * and wraps it in an AdvancedContainer. It can also move that content into a borderless floating
 * window and back. Undocking creates a second ToolWindow as the floating copy, moves the content
 * object to it, and animates the new window out from the docked spot; docking runs the same move
 * in reverse once its animation ends. The docked instance keeps the window in floatingWindow, the
 * copy keeps the docked instance in floatParent, and each open floating window is registered with
 * one static snapping manager. Two static caches of attribute data decide whether the
 * advanced-mode and used indicators are shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Zenlelio.Micro.App;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Utilities;


namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Interaction logic for Toolwindow.xaml
    /// </summary>
    public partial class ToolWindow : Expander
    {
        /// <summary>
        /// Changing ContentSource runs ContentSourceChanged, which recomputes both indicator
        /// visibilities and may load the content at once; an empty value leaves both indicators
        /// collapsed.
        /// </summary>
        public static readonly DependencyProperty ContentSourceProperty =
            DependencyProperty.Register("ContentSource", typeof(string), typeof(ToolWindow), new UIPropertyMetadata("", new PropertyChangedCallback(ContentSourceChanged)));
        /// <summary>
        /// Each change rebuilds Icon from the new string through IconSourceChanged.
        /// </summary>
        public static readonly DependencyProperty IconSourceProperty =
            DependencyProperty.Register("IconSource", typeof(string), typeof(ToolWindow), new UIPropertyMetadata("", new PropertyChangedCallback(IconSourceChanged)));

        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register("Icon", typeof(UIElement), typeof(ToolWindow), new UIPropertyMetadata(null));

        /// <summary>
        /// Set to false while the content sits in a floating window, and back to true on the docked
        /// instance after docking.
        /// </summary>
        public static readonly DependencyProperty IsContainerEnabledProperty =
            DependencyProperty.Register("IsContainerEnabled", typeof(bool), typeof(ToolWindow), new UIPropertyMetadata(true));

        public static readonly DependencyProperty AdvancedModeVisibilityProperty =
            DependencyProperty.Register("AdvancedModeVisibility", typeof(Visibility), typeof(ToolWindow), new UIPropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty IsUsedVisibilityProperty =
            DependencyProperty.Register("IsUsedVisibility", typeof(Visibility), typeof(ToolWindow), new UIPropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// True on both the docked instance and its floating copy while undocked; OnUnDock reads it
        /// to choose between floating and docking.
        /// </summary>
        public static readonly DependencyProperty IsFloatingProperty =
            DependencyProperty.Register("IsFloating", typeof(bool), typeof(ToolWindow), new UIPropertyMetadata(false));

        /// <summary>
        /// Set to true on both instances at undock, and reset to false on the docked instance when
        /// docking completes.
        /// </summary>
        public static readonly DependencyProperty IsFloatingCheckedProperty =
            DependencyProperty.Register("IsFloatingChecked", typeof(bool), typeof(ToolWindow), new UIPropertyMetadata(false));

        public static readonly DependencyProperty SnapFeebackVisibilityProperty =
            DependencyProperty.Register("SnapFeebackVisibility", typeof(Visibility), typeof(ToolWindow), new UIPropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty SnapFeebackDockProperty =
            DependencyProperty.Register("SnapFeebackDock", typeof(Dock), typeof(ToolWindow), new UIPropertyMetadata(System.Windows.Controls.Dock.Bottom));


        /// <summary>
        /// Initializes a new instance of the <see cref="ToolWindow"/> class.
        /// </summary>
        public ToolWindow()
        {
            InitializeComponent();
        }

        public string ContentSource
        {
            get { return (string)GetValue(ContentSourceProperty); }
            set { SetValue(ContentSourceProperty, value); }
        }
        public string IconSource
        {
            get { return (string)GetValue(IconSourceProperty); }
            set { SetValue(IconSourceProperty, value); }
        }

        public UIElement Icon
        {
            get { return (UIElement)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public bool IsContainerEnabled
        {
            get { return (bool)GetValue(IsContainerEnabledProperty); }
            set { SetValue(IsContainerEnabledProperty, value); }
        }

        public Visibility AdvancedModeVisibility
        {
            get { return (Visibility)GetValue(AdvancedModeVisibilityProperty); }
            set { SetValue(AdvancedModeVisibilityProperty, value); }
        }

        public Visibility IsUsedVisibility
        {
            get { return (Visibility)GetValue(IsUsedVisibilityProperty); }
            set { SetValue(IsUsedVisibilityProperty, value); }
        }


        /// <summary>
        /// Drags a floating window by this control. It acts only when the ToolWindow is the direct
        /// content of a Window, which holds for the floating copy built in OnUnDock but not for a
        /// docked instance.
        /// </summary>
        private void OnCaptionMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Window window = Parent as Window;
            if (window == null)
                return;
            else
            {
                // If the helper finds an element named background from the clicked element, no
                // move starts; DragMove needs the left button down, which holds inside this
                // handler.
                DependencyObject dependencyObject = VisualTreeHelperEx.FindVisualParent((DependencyObject)e.OriginalSource, "background");
                if (dependencyObject != null)
                    return;
                window.DragMove();
            }
        }
        #region windowing
        public bool IsFloating
        {
            get { return (bool)GetValue(IsFloatingProperty); }
            set { SetValue(IsFloatingProperty, value); }
        }
        public bool IsFloatingChecked
        {
            get { return (bool)GetValue(IsFloatingCheckedProperty); }
            set { SetValue(IsFloatingCheckedProperty, value); }
        }
        public Visibility SnapFeebackVisibility
        {
            get { return (Visibility)GetValue(SnapFeebackVisibilityProperty); }
            set { SetValue(SnapFeebackVisibilityProperty, value); }
        }
        public Dock SnapFeebackDock
        {
            get { return (Dock)GetValue(SnapFeebackDockProperty); }
            set { SetValue(SnapFeebackDockProperty, value); }
        }

        /// <summary>
        /// Top-left corner of the floating window at the last Dock, reused as the next undock
        /// target. It stays Rect.Empty until the first Dock, and only X and Y matter because
        /// OnUnDock overwrites the size.
        /// </summary>
        Rect lastFloatingWindowPosition = Rect.Empty;

        /// <summary>
        /// Converts a Float item to an item in a floating window.
        /// </summary>
        public void FloatParent(ToolWindow toolWindow)
        {

            // Called on a fresh ToolWindow to make it the floating copy of toolWindow: header,
            // icon, indicator visibilities and the AdvancedContainer attached values are copied.
            // floatParent keeps the original, so a dock request from the copy is sent back to it;
            // OnUnDock moves the content afterward.
            Header = toolWindow.Header;
            IconSource = toolWindow.IconSource;
            IsExpanded = true;
            floatParent = toolWindow;
            IsFloating = true;
            AdvancedModeVisibility = toolWindow.AdvancedModeVisibility;
            IsUsedVisibility = toolWindow.IsUsedVisibility;
            IsFloatingChecked = true;
            SetValue(AdvancedContainer.ShowAdvancedModeProperty, toolWindow.GetValue(AdvancedContainer.ShowAdvancedModeProperty));
            SetValue(AdvancedContainer.IsUsedProperty, toolWindow.GetValue(AdvancedContainer.IsUsedProperty));
        }

        /// <summary>
        /// Toggles between floating and docked. From the docked state it builds the window and the
        /// copy, moves the content, and animates the window into place; from the floating state it
        /// docks, passing the call to the original when it runs on the copy.
        /// </summary>
        void OnUnDock(object sender, RoutedEventArgs e)
        {
            if (!IsFloating)
            {
                // Borderless, transparent and owned by the main window, so it stays above it and
                // has no taskbar entry; its width matches the docked control and its height
                // follows the content.
                floatingWindow = new Window();
                floatingWindow.ShowInTaskbar = false;
                floatingWindow.WindowStyle = WindowStyle.None;
                floatingWindow.Width = this.ActualWidth;
                floatingWindow.SizeToContent = SizeToContent.Height;
                floatingWindow.Owner = System.Windows.Application.Current.MainWindow;
                floatingWindow.AllowsTransparency = true;
                floatingWindow.Background = null;
                floatingWindow.AllowDrop = true;
                ToolWindow ToolWindowFloatParent = new ToolWindow();
                ToolWindowFloatParent.FloatParent(this);
                
                floatingWindow.Content = ToolWindowFloatParent;
                // GetContentFromContentSource returns the existing Content or builds it now, so
                // content never loaded before is created for the copy. Content is cleared before
                // the handover because a WPF element can have only one logical parent.
                object oldContent = GetContentFromContentSource();
                Content = null;
                ToolWindowFloatParent.Content = oldContent;

                // The copy takes over the expanded state and the docked instance collapses,
                // leaving only its header in the host layout.
                ToolWindowFloatParent.IsExpanded = IsExpanded;
                IsExpanded = false;

                //get window coordinates

                Transform windowTransform = this.TransformToAncestor(System.Windows.Application.Current.MainWindow) as Transform;
                // Mapping the origin through the transform to the main window gives this control's
                // offset inside it, and adding the main window's Left and Top turns that into a
                // desktop position. Example: offset (10, 50) in a main window at Left 100, Top 200
                // gives (110, 250).
                Matrix m = windowTransform.Value;
                Point floatParentPosition = new Point(0, 0) * m;
                Point newPosition = new Point(floatParentPosition.X + System.Windows.Application.Current.MainWindow.Left, floatParentPosition.Y + System.Windows.Application.Current.MainWindow.Top);


                Rect newRect = Rect.Empty;
                // The first undock places the window 280 units to the right of the docked spot,
                // giving (390, 250) in the example above; later undocks reuse the corner saved by
                // Dock.
                if (lastFloatingWindowPosition != Rect.Empty)
                    newRect = lastFloatingWindowPosition;
                else
                    newRect = new Rect(newPosition.X + 280, newPosition.Y, 0, 0);

                newRect.Width = floatingWindow.Width;
                newRect.Height = floatingWindow.ActualHeight;

                // The helper's result supplies the final Left and Top. Both animations start from
                // the docked position, so the window slides out from the host.
                Rect newRectTest = Helpers.ValidateWindowRectangle(newRect, 40.0);

                DoubleAnimation a = new DoubleAnimation(newPosition.X, newRectTest.Left, new Duration(new TimeSpan(0, 0, 0, 0, 300)));
                Storyboard.SetTargetProperty(a, new PropertyPath("Left"));
                Storyboard storyBoard = new Storyboard();
                storyBoard.Children.Add(a);
                // FillBehavior.Stop releases the animated value when the animation ends, so the
                // Completed handler assigns the final Left directly; otherwise the window would
                // fall back to its unanimated Left.
                storyBoard.FillBehavior = FillBehavior.Stop;
                storyBoard.Completed += delegate(object senderB, EventArgs eB)
                {
                    storyBoard.Children.Clear();
                    floatingWindow.Left = newRectTest.Left;
                };

                storyBoard.Begin(floatingWindow);

                // Top is animated by a separate storyboard over the same 300 ms, using the same
                // release-then-assign steps.
                a = new DoubleAnimation(newPosition.Y, newRectTest.Top, new Duration(new TimeSpan(0, 0, 0, 0, 300)));
                Storyboard.SetTargetProperty(a, new PropertyPath("Top"));
                storyBoard = new Storyboard();
                storyBoard.Children.Add(a);
                storyBoard.FillBehavior = FillBehavior.Stop;
                storyBoard.Completed += delegate(object senderB, EventArgs eB)
                {
                    storyBoard.Children.Clear();
                    floatingWindow.Top = newRectTest.Top;
                };

                storyBoard.Begin(floatingWindow);

                floatingWindow.Show();
                IsFloating = true;
                IsContainerEnabled = false;
                IsFloatingChecked = true;

                // The window stays registered with the shared snapping manager until Dock removes
                // it.
                snappingToolWindowManager.AddWindow(floatingWindow);
            }
            else
            {
                // On the floating copy floatParent is set, so the original does the docking
                // because it owns floatingWindow; on the original floatParent is null.
                if (floatParent != null)
                    floatParent.Dock();
                else
                    Dock();
            }
        }

        /// <summary>
        /// floatParent is set only on a floating copy; floatingWindow is set only on a docked
        /// instance while it is undocked, and is cleared when docking completes.
        /// </summary>
        ToolWindow floatParent;
        Window floatingWindow;

        /// <summary>
        /// The borderless window that holds the content while the tool window floats.
        /// </summary>
        internal Window FloatingWindow { get { return floatingWindow; } }

        /// <summary>
        /// Slides the floating window back over this control's docked position in 300 ms. When the
        /// Top animation completes, it moves the content back from the copy and closes the window.
        /// It reads floatingWindow from its first line, so it is meant for the instance that
        /// undocked.
        /// </summary>
        public void Dock()
        {
            // The current corner is saved first, so the next undock reopens the window where the
            // user left it.
            lastFloatingWindowPosition = new Rect(floatingWindow.Left, floatingWindow.Top, 0, 0);

            // Uses the same origin-to-desktop mapping as OnUnDock to get the target corner for
            // both animations.
            Transform windowTransform = this.TransformToAncestor(System.Windows.Application.Current.MainWindow) as Transform;
            Matrix m = windowTransform.Value;
            Point p1 = new Point(0, 0) * m;
            Point p2 = new Point(p1.X + System.Windows.Application.Current.MainWindow.Left, p1.Y + System.Windows.Application.Current.MainWindow.Top);

            DoubleAnimation a = new DoubleAnimation(floatingWindow.Left, p2.X, new Duration(new TimeSpan(0, 0, 0, 0, 300)));
            Storyboard.SetTargetProperty(a, new PropertyPath("Left"));
            Storyboard storyBoard = new Storyboard();
            storyBoard.Children.Add(a);
            storyBoard.Completed += delegate(object senderB, EventArgs eB)
            {
                storyBoard.Children.Clear();
            };

            storyBoard.Begin(floatingWindow);

            a = new DoubleAnimation(floatingWindow.Top, p2.Y, new Duration(new TimeSpan(0, 0, 0, 0, 300)));
            Storyboard.SetTargetProperty(a, new PropertyPath("Top"));
            storyBoard = new Storyboard();
            storyBoard.Children.Add(a);
            storyBoard.Completed += delegate(object senderB, EventArgs eB)
            {
                storyBoard.Children.Clear();
                // The content handover waits for the Top animation to finish; the null check skips
                // it when the window has already been released.
                if (floatingWindow == null)
                    return;

                // The content is detached from the copy before it is assigned here, because an
                // element can have only one logical parent. The expanded state and the
                // ShowAdvancedMode value chosen while floating are carried back.
                ToolWindow tw = floatingWindow.Content as ToolWindow;
                object oldContent = tw.Content;
                tw.Content = null;
                Content = oldContent;
                floatingWindow.Close();
                // Unregistering, clearing floatingWindow and resetting IsFloating return this
                // instance to the docked state that OnUnDock checks for.
                snappingToolWindowManager.RemoveWindow(floatingWindow);
                floatingWindow = null;
                IsFloating = false;
                IsExpanded = tw.IsExpanded;
                IsContainerEnabled = true;
                IsFloatingChecked = false;
                SetValue(AdvancedContainer.ShowAdvancedModeProperty, tw.GetValue(AdvancedContainer.ShowAdvancedModeProperty));

            };
            storyBoard.Begin(floatingWindow);
        }

        /// <summary>
        /// A single manager shared by every ToolWindow, so all floating windows of the application
        /// are registered together.
        /// </summary>
        static SnappingToolWindowManager snappingToolWindowManager = new SnappingToolWindowManager();

        #endregion windowing

        /// <summary>
        /// Content is loaded on expand; because GetContentFromContentSource returns any existing
        /// Content, later expands reuse the same object.
        /// </summary>
        protected override void OnExpanded()
        {
            base.OnExpanded();

            object content = GetContentFromContentSource();
            Content = content;
        }
        
        /// <summary>
        /// Pairs with the Wait cursor set during loading. The first time the loaded element becomes
        /// visible, the cursor returns to Arrow and the handler detaches itself, so it runs once
        /// per loaded element.
        /// </summary>
        private void uiElement_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UIElement uiElement = sender as UIElement;
            if (uiElement == null)
                return;
            
            if (!uiElement.IsVisible)
                return;
            uiElement.IsVisibleChanged -= new DependencyPropertyChangedEventHandler(uiElement_IsVisibleChanged);
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Returns Content when it is already set, and null for an empty ContentSource or when the
        /// helper yields no element. Otherwise it returns a new AdvancedContainer wrapping the
        /// built element, so each call past the first check creates a new container and callers
        /// store the result in Content.
        /// </summary>
        internal object GetContentFromContentSource()
        {
            //already set
            if (Content != null)
                return Content;
            if (string.IsNullOrEmpty(ContentSource))
                return null;    //empty content
            // The Wait cursor is set before the helper runs and is reset by
            // uiElement_IsVisibleChanged once the element shows.
            this.Cursor = System.Windows.Input.Cursors.Wait;
            UIElement uiElement = Helpers.UIElementFromSource(ContentSource, this);
            if (uiElement == null)
                return null;
            AdvancedContainer advancedContainer = new AdvancedContainer();
            advancedContainer.Content = uiElement;
            uiElement.IsVisibleChanged += new DependencyPropertyChangedEventHandler(uiElement_IsVisibleChanged);
            return advancedContainer;
        }

        /// <summary>
        /// Rebuilds Icon from IconSource on every change; unlike content loading, the helper is
        /// called without this control as an argument.
        /// </summary>
        private static void IconSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ToolWindow toolWindow = d as ToolWindow;
            if (toolWindow == null)
                return;
            toolWindow.Icon = Helpers.UIElementFromSource(toolWindow.IconSource);
        }

        /// <summary>
        /// Lazily filled caches shared by all instances. While the reflector returns null they stay
        /// null and are fetched again on the next call.
        /// </summary>
        private static TypesCollection supportsAdvancedModeAttributeCollection = null;
        private static TypesCollection supportsUsedAttributeCollection = null;

        /// <summary>
        /// Both indicators are reset to Collapsed first, so a value that fails the checks below
        /// leaves them hidden. The string must split on ';' into at least two parts whose first two
        /// are non-empty, and the second part is the key looked up in the caches. Example: "A;B"
        /// looks up "B", while "A" or ";B" returns early.
        /// </summary>
        private static void ContentSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ToolWindow toolWindow = d as ToolWindow;
            if (toolWindow == null)
                return;
            toolWindow.AdvancedModeVisibility = Visibility.Collapsed;
            toolWindow.IsUsedVisibility = Visibility.Collapsed;
            if (String.IsNullOrEmpty(toolWindow.ContentSource))
                return;
            string[] data = toolWindow.ContentSource.Split(';');
            if (data.Length < 2 || String.IsNullOrEmpty(data[0]) || String.IsNullOrEmpty(data[1]))
                return;
            toolWindow.AdvancedModeVisibility = GetAdvancedModeVisibility(data[1]);
            toolWindow.IsUsedVisibility = GetIsUsedVisibility(data[1]);
            // When the used indicator is visible, the content is loaded at once instead of on the
            // first expand.
            if (toolWindow.IsUsedVisibility == Visibility.Visible)
                toolWindow.Content = toolWindow.GetContentFromContentSource();
        }

        /// <summary>
        /// Visible only when the cache contains source, its entry is not null, and the entry's
        /// Value converts to true with false as the fallback; every other case gives Collapsed.
        /// </summary>
        internal static Visibility GetAdvancedModeVisibility(string source)
        {
            if (supportsAdvancedModeAttributeCollection == null)
            {
                supportsAdvancedModeAttributeCollection = ZisApplication.Current.AssemblyAttributeReflector.GetSupportsAdvancedModeAttributeCollection();
                if (supportsAdvancedModeAttributeCollection == null)
                    return Visibility.Collapsed;
            }

            if (!supportsAdvancedModeAttributeCollection.Contains(source))
                return Visibility.Collapsed;
            TypeInformation typeInformation = supportsAdvancedModeAttributeCollection[source];
            if (typeInformation == null)
                return Visibility.Collapsed;
            bool isSupported = ObjectToConverters.ObjectToBoolean(typeInformation.Value, false);
            if (!isSupported)
                return Visibility.Collapsed;
            return Visibility.Visible;
        }

        /// <summary>
        /// Follows the same rules as GetAdvancedModeVisibility, applied to the used-attribute
        /// cache.
        /// </summary>
        internal static Visibility GetIsUsedVisibility(string source)
        {
            if (supportsUsedAttributeCollection == null)
            {
                supportsUsedAttributeCollection = ZisApplication.Current.AssemblyAttributeReflector.GetSupportsUsedAttributeCollection();
                if (supportsUsedAttributeCollection == null)
                    return Visibility.Collapsed;
            }

            if (!supportsUsedAttributeCollection.Contains(source))
                return Visibility.Collapsed;
            TypeInformation typeInformation = supportsUsedAttributeCollection[source];
            if (typeInformation == null)
                return Visibility.Collapsed;
            bool isUsed = ObjectToConverters.ObjectToBoolean(typeInformation.Value, false);
            if (!isUsed)
                return Visibility.Collapsed;
            return Visibility.Visible;
        }


    }
}
