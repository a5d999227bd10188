/*
 * Main application window. It fills its menus, toolbars, tool tabs, data area and status bar from
 * the application's UI configuration, and it saves and restores its layout through the current
 * user profile under one profile section: StoreToProfile writes the keys and
 * ArrangeAfterProfileChanged reads them. The first time the window becomes visible, a Win32
 * message hook is installed that paints a thin border and limits the maximized size to one
 * screen's working area. The window can also be stretched across side-by-side screens;
 * restore2ScreenRect holds the bounds to return to and doubles as the flag for that mode. The data
 * area column collapses to a 20-pixel strip and expands again, both animated through storyboards
 * on the column's MaxWidth.
 */
using System;
using System.Drawing;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Zenlelio.Micro.UI.Configuration;
using System.Globalization;
using Zenlelio.Micro.Win32;
using Zenlelio.Micro.Interface;
using Zenlelio.Micro.Interfaces;
using System.Windows.Interop;
using Zenlelio.Micro.Utilities;
using System.Runtime.InteropServices;
using System.ComponentModel;


namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IZisUIObject, IZisMainWindow
    {
        #region Constructor and fields

        /// <summary>
        /// Application object that supplies options, user profiles, UI configuration and the
        /// service distributor. Almost every method here reads from it.
        /// </summary>
        private App.ObbevikApplication zisApplication = App.ZisApplication.Current;
        /// <summary>
        /// Replaced in the constructor by the runtime type's full name, so this literal is never
        /// used as a profile section for reads or writes.
        /// </summary>
        private string profileSection = "MainWindow";
        /// <summary>
        /// Rect.Empty means the window is not spread over two screens. Otherwise it holds the
        /// bounds to restore, and IsMaximizedOver2Screens tests only this field.
        /// </summary>
        private Rect restore2ScreenRect = Rect.Empty;
        /// <summary>
        /// Lets the static WndProc reach window state and the background brush. The most recently
        /// constructed window replaces it.
        /// </summary>
        private static MainWindow thisWindow = null;
        /// <summary>
        /// Set once the hover and click handlers are attached to dataAreaGrid. CollapseDataArea can
        /// run many times, and without this flag every call would add another set of handlers.
        /// </summary>
        private bool dataBorderEventsAdvised;
        /// <summary>
        /// True while the data column is pinned to 20 pixels. ShowDataArea and the hover handlers
        /// do nothing unless it is set.
        /// </summary>
        private bool isDataAreaCollapsed;

        /// <summary>
        /// Initializes a new instance of the MainWindow class
        /// </summary>
        public MainWindow()
        {
            this.InitializeComponent();

            // Must come before ArrangeAfterProfileChanged so that reads use the same section
            // StoreToProfile later writes to.
            this.profileSection = this.GetType().ToString();
            // On close, puts back the pre-two-screen bounds so the profile stores a normal-size
            // window.
            this.Closing += new CancelEventHandler(this.MainForm_Closing);
            this.dataAreaMinimizeButton.Click += new RoutedEventHandler(this.dataAreaMinimizeButton_Click);
            // MainWindow_Drop expects this to be an ObjectDataProvider wrapping a
            // ZisUIServiceInstance; any other object makes file drops do nothing.
            this.DataContext = zisApplication.ServiceDistributor.GetServiceInstance(0);
            // The hook and handle registration need a window handle, which exists only once the
            // window is shown, so they wait for the first visibility change.
            IsVisibleChanged += new DependencyPropertyChangedEventHandler(MainWindow_IsVisibleChanged);
            // Two-way binding: when ArrangeAfterProfileChanged sets ContainerCount on the area
            // control, the new value also flows back into Options.DocumentContainersCount.
            Binding b = new Binding("Options.DocumentContainersCount");
            b.Source = zisApplication;
            b.Mode = BindingMode.TwoWay;
            BindingOperations.SetBinding(this.documentContainerAreaControl, DocumentContainerAreaControl.ContainerCountProperty, b);

            ArrangeAfterProfileChanged();

            // StoreToProfile and ArrangeAfterProfileChanged look the window up through
            // Application.Current.MainWindow and return early if it is not a MainWindow.
            System.Windows.Application.Current.MainWindow = this;

            this.Drop += new DragEventHandler(this.MainWindow_Drop);

            // WndProc is static and depends on this reference being set before the hook is added
            // in MainWindow_IsVisibleChanged.
            thisWindow = this;            
            // Must be assigned before the call below, which copies initialTitle into Title; in the
            // wrong order the title would be set to null.
            initialTitle = Zenlelio.Micro.App.ZisApplication.Current.ApplicationInfo.Title;
            RenderCapability.TierChanged += new System.EventHandler(RenderCapability_TierChanged);
            // Invoked once directly so the title is set at startup, not only when the render tier
            // later changes.
            RenderCapability_TierChanged(null, new System.EventArgs());

            // Evaluated only here, against the screens present at construction time. The button is
            // not updated in this code when displays are added or removed.
            this.windowButtonsControl.MaximizeOver2ScreensVisible = this.IsMaximizeOver2ScreensAvailable(); 
        }
        
        /// <summary>
        /// Registered so a storyboard can animate the zoom. The default is Options.WorkspaceZoom,
        /// read once when the static field is initialized, so the application must exist before the
        /// first MainWindow is touched.
        /// </summary>
        private static readonly DependencyProperty WorkspaceLayoutZoomProperty = DependencyProperty.Register(
          "WorkspaceLayoutZoom", typeof(double), typeof(MainWindow), new PropertyMetadata(
              Zenlelio.Micro.App.ZisApplication.Current.Options.WorkspaceZoom,
              WorkspaceLayoutZoomChanged));

        /// <summary>
        /// Internal helper used to handle changes to the WorkspaceZoom property.
        /// </summary>
        private static void WorkspaceLayoutZoomChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) 
        {
            // Called on every animation frame as well as on direct sets, so Options.WorkspaceZoom
            // follows intermediate values such as 1.2 while a reset from 1.4 to 1 is running.
            Zenlelio.Micro.App.ZisApplication.Current.Options.WorkspaceZoom = (double) e.NewValue;
            (d as MainWindow).LayoutZoomChanged();            
        }

        /// <summary>
        /// Get or set the zoom level.
        /// </summary>
        private double WorkspaceLayoutZoom
        {
            get { return (double)GetValue(WorkspaceLayoutZoomProperty); }
            set { SetValue(WorkspaceLayoutZoomProperty, value); }
        }

        /// <summary>
        /// Re-pushes the current tool-area transform to the tool containers without changing the
        /// zoom value.
        /// </summary>
        public void UpdateWorkspaceZoom()
        {
            LayoutZoomChanged();
        }

        /// <summary>
        /// Hands the same ScaleTransform object held by toolAreaTabControl to every
        /// ZisToolAreaContainer tab. Items that are not TabItems, or whose content is of another
        /// type, are skipped. If the LayoutTransform is not a ScaleTransform, the containers
        /// receive null.
        /// </summary>
        private void LayoutZoomChanged()
        {            
            for (int i = 0; i < toolAreaTabControl.Items.Count; i++)
            {
                if (toolAreaTabControl.Items[i] is TabItem)
                {
                    TabItem tabItem = toolAreaTabControl.Items[i] as TabItem;
                    if (tabItem.Content is Controls.ZisToolAreaContainer)
                    {
                        (tabItem.Content as Controls.ZisToolAreaContainer).SetToolWindowLayoutZoom(toolAreaTabControl.LayoutTransform as ScaleTransform);
                    }
                }
            }
        }

        /// <summary>
        /// Works in two passes. First, each tool-area tab's container floats its tool windows back.
        /// Then each ZisToolWindow child of the data area's group header gets a get-back click.
        /// </summary>
        private void floatButton_Click(object sender1, RoutedEventArgs e)
        {
            int i;
            for (i = 0; i < toolAreaTabControl.Items.Count; i++)
            {
                TabItem item = toolAreaTabControl.Items[i] as TabItem;

                if (null != item)
                {
                    ZisToolAreaContainer toolAreaContainer = item.Content as ZisToolAreaContainer;

                    if (null != toolAreaContainer)
                    {
                        toolAreaContainer.FloatAllToolWindowsBack(true);
                    }
                }
            }

            // Returns only the first ToolGroupHeaderControl found under the data area. If the
            // visual tree has no such header yet, the second pass is skipped.
            DependencyObject toolAreaHeader = Zenlelio.Micro.Utilities.VisualTreeHelperEx.FindVisualChild(mainWindow.dataAreaTabControl, typeof(ToolGroupHeaderControl));
            
            if (null != toolAreaHeader)
            {
                for (i = 0; i < (toolAreaHeader as ToolGroupHeaderControl).Children.Count; i++)
                {
                    ZisToolWindow toolWindow = (toolAreaHeader as ToolGroupHeaderControl).Children[i] as ZisToolWindow;

                    if (toolWindow != null)
                    {
                        toolWindow.OnGetBackClicked(this, new RoutedEventArgs());
                    }
                }
            }
        }

        /// <summary>
        /// Animates WorkspaceLayoutZoom from the stored zoom down to 1 over 1.5 seconds. Every
        /// frame passes through WorkspaceLayoutZoomChanged, so the options and the tool containers
        /// follow the animation.
        /// </summary>
        private void workspaceResetButton_Click(object sender1, RoutedEventArgs e)
        {
            // Create a duration of 1.5 seconds.
            Duration duration = new Duration(TimeSpan.FromMilliseconds(1500));

            // Options.WorkspaceZoom is kept equal to the property by the change callback, so it is
            // a valid starting point for the animation.
            double startZoom = zisApplication.Options.WorkspaceZoom;

            // Create a DoubleAnimation to make the
            // original zoom level shrink.
            DoubleAnimation unzoomAnimation =
                new DoubleAnimation(startZoom, 1, duration);

            // Configure the animation to target de property WorkspaceLayoutZoom.
            Storyboard.SetTargetProperty(unzoomAnimation,
                new PropertyPath(MainWindow.WorkspaceLayoutZoomProperty));

            // Create a Storyboard to apply the animation.
            Storyboard unzoomStoryboard = new Storyboard();
            // With Stop, the animated value is released when the storyboard ends and the property
            // falls back to its base value. That is why the Completed handler writes 1 explicitly;
            // otherwise the zoom would jump back to the old value, for example 1.4.
            unzoomStoryboard.FillBehavior = FillBehavior.Stop;
            unzoomStoryboard.Children.Add(unzoomAnimation);

            unzoomStoryboard.Completed += new EventHandler((object senderB, EventArgs eB) =>
            {
                // Drops the animation from the storyboard once it has finished.
                unzoomStoryboard.Children.Clear();

                this.WorkspaceLayoutZoom = 1;
            });

            // Begins with this window as the containing object, so the target-property path
            // resolves against the window's WorkspaceLayoutZoomProperty.
            unzoomStoryboard.Begin(this);

            return;
        }

        private string initialTitle;

        private void RenderCapability_TierChanged(object sender, EventArgs e)
        {        
            // Reassigns the title captured at construction.
            this.Title = initialTitle;
        }

        /// <summary>
        /// Ensures the handle is saved, the hook is added and all windows are restored only on the
        /// first time the window becomes visible; later visibility changes would otherwise add the
        /// hook again.
        /// </summary>
        private bool bWindowsRestored = false;

        /// <summary>
        /// Returns without writing anything when Application.Current.MainWindow is not this kind of
        /// window or its tool tab control is missing. ArrangeAfterProfileChanged reads back every
        /// key written here.
        /// </summary>
        public void StoreToProfile()
        {
            MainWindow mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;
            if (null == mainWindow) { return; }
            if (null == mainWindow.toolAreaTabControl) { return; }
            zisApplication.CurrentUserProfile.Set(profileSection, "IsMaximizedOver2Screens", IsMaximizedOver2Screens());
            zisApplication.CurrentUserProfile.Set(profileSection, "SelectedMainTab", mainWindow.toolAreaTabControl.SelectedIndex);
            // Stores the slider's value, not WorkspaceLayoutZoom; the two are assumed to agree
            // when this is called.
            zisApplication.CurrentUserProfile.Set(profileSection, "WorkspaceZoom", this.workspaceSlider.Value);
            zisApplication.CurrentUserProfile.Set(profileSection, "ContainerCount", this.documentContainerAreaControl.ContainerCount);

            // A column width is written only when that column exists. For example, with a count of
            // 2, Column1 and Column2 are written, and any old Column3 value stays in the profile.
            // en-US formatting keeps the decimal point fixed so the parse on restore matches.
            if (this.documentContainerAreaControl.ContainerCount > 0)
            {
                zisApplication.CurrentUserProfile.Set(
                    profileSection, "DocumentsColumn1_ActualWidth",
                    (this.documentContainerAreaControl.documentsColumn1.Width.Value).ToString(new CultureInfo("en-US")));
            }

            if (this.documentContainerAreaControl.ContainerCount > 1)
            {
                zisApplication.CurrentUserProfile.Set(
                        profileSection, "DocumentsColumn2_ActualWidth",
                        (this.documentContainerAreaControl.documentsColumn2.Width.Value).ToString(new CultureInfo("en-US")));
            }

            if (this.documentContainerAreaControl.ContainerCount > 2)
            {
                zisApplication.CurrentUserProfile.Set(
                    profileSection, "DocumentsColumn3_ActualWidth",
                    (this.documentContainerAreaControl.documentsColumn3.Width.Value).ToString(new CultureInfo("en-US")));
            }

            // Enum values are saved as ints and cast back to their enum types on restore.
            zisApplication.CurrentUserProfile.Set(profileSection, "ThumbnailPreviewMode", (int)this.documentContainerAreaControl.ThumbnailPreviewMode);
            zisApplication.CurrentUserProfile.Set(profileSection, "IsDataAreaCollapsed", this.isDataAreaCollapsed);
            // Collapsing changes only MinWidth and MaxWidth, not Width, so this stores the
            // expanded width even while the data area is collapsed.
            zisApplication.CurrentUserProfile.Set(profileSection, "DataAreaWidth", dataAreaColumn.Width.Value);            
            zisApplication.CurrentUserProfile.Set(profileSection, "ViewOptionsVisibility", (int)this.documentContainerAreaControl.ViewOptionsVisibility);
            zisApplication.CurrentUserProfile.Set(profileSection, "ViewOptionsAreaMode", (int)this.documentContainerAreaControl.ViewOptionsAreaMode);
            zisApplication.CurrentUserProfile.Set(profileSection, "ViewOptionsAreaStatus", this.documentContainerAreaControl.ViewOptionsAreaStatus);
            zisApplication.CurrentUserProfile.Set(profileSection, "AutoContainerMode", this.documentContainerAreaControl.AutoContainerMode);            
            
            // Passes the window itself to the profile so its placement is saved alongside the keys
            // above.
            zisApplication.CurrentUserProfile.StoreWindow(this);
        }

        /// <summary>
        /// Reads the same keys that StoreToProfile writes. It is also called from the constructor
        /// before System.Windows.Application.Current.MainWindow is set to this window, so on that first call the
        /// early return can skip everything after RestoreWindow.
        /// </summary>
        public void ArrangeAfterProfileChanged()
        {
            // restore Main and MainDataContainerWindow
            zisApplication.CurrentUserProfile.RestoreWindow(this);

            MainWindow mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;
            if (null == mainWindow) { return; }
            if (null == mainWindow.toolAreaTabControl) { return; }            

            // Falls back to the first main tab when the profile has no value.
            mainWindow.toolAreaTabControl.SelectedIndex = zisApplication.CurrentUserProfile.GetInt(profileSection, "SelectedMainTab", 0);
            // The default of 285 matches the MinWidth that ShowDataArea sets when an expansion
            // finishes.
            double dataAreaWidth = zisApplication.CurrentUserProfile.GetDouble(profileSection, "DataAreaWidth", 285);
            
            // Set before collapsing or showing, so ShowDataArea has this value as its animation
            // target.
            this.dataAreaColumn.Width = new GridLength(dataAreaWidth);
                                    
            if (zisApplication.CurrentUserProfile.GetBool(profileSection, "IsDataAreaCollapsed"))
            {
                CollapseDataArea();
            }
            else
            {
                // Calls the click handler with null arguments to reach ShowDataArea. That returns
                // at once unless the area is currently collapsed, so only a switch from collapsed
                // to expanded animates.
                dataAreaBorder_MouseLeftButtonDown(this, null);
            }            

            // The change callback fires only if the value differs, and then updates
            // Options.WorkspaceZoom and the tool containers.
            this.WorkspaceLayoutZoom = zisApplication.CurrentUserProfile.GetDouble(profileSection, "WorkspaceZoom", 1);
            ScaleTransform scale = null;

            if (mainWindow.toolAreaTabControl.LayoutTransform != null)
            {
                scale = mainWindow.toolAreaTabControl.LayoutTransform as ScaleTransform;
            }

            // A new ScaleTransform is created only when none exists, and it is shared by both tab
            // controls. An existing transform is left as it is, so its scale is not changed here.
            if (scale == null)
            {
                scale = new ScaleTransform(mainWindow.WorkspaceLayoutZoom, mainWindow.WorkspaceLayoutZoom);
                mainWindow.toolAreaTabControl.LayoutTransform = scale;
                mainWindow.dataAreaTabControl.LayoutTransform = scale;                
            }

            // Through the two-way binding this also updates Options.DocumentContainersCount; a
            // missing key gives one container.
            this.documentContainerAreaControl.ContainerCount = zisApplication.CurrentUserProfile.GetInt(profileSection, "ContainerCount", 1);

            // This key is read from CurrentUserProfile, where StoreToProfile writes it.
            this.documentContainerAreaControl.ThumbnailPreviewMode = (ThumbnailPreviewMode) zisApplication.CurrentUserProfile.GetInt(profileSection, "ThumbnailPreviewMode", (int) ThumbnailPreviewMode.ItemSelected);
            this.documentContainerAreaControl.ViewOptionsVisibility = (Visibility)zisApplication.CurrentUserProfile.GetInt(profileSection, "ViewOptionsVisibility", (int)Visibility.Visible);
            this.documentContainerAreaControl.ViewOptionsAreaMode = (ViewOptionsAreaMode)zisApplication.CurrentUserProfile.GetInt(profileSection, "ViewOptionsAreaMode", (int)ViewOptionsAreaMode.Contents);
            // No default is passed, so a missing key gives whatever GetString returns for an
            // absent entry.
            this.documentContainerAreaControl.ViewOptionsAreaStatus = zisApplication.CurrentUserProfile.GetString(profileSection, "ViewOptionsAreaStatus");
            this.documentContainerAreaControl.AutoContainerMode = zisApplication.CurrentUserProfile.GetBool(profileSection, "AutoContainerMode", true);            
                   
            // Stored widths are reused as star weights. With no saved values, two containers get
            // 100* and 0*, so the second column starts at zero width. A stored string that does
            // not parse as a number makes Double.Parse throw a FormatException.
            if (this.documentContainerAreaControl.ContainerCount > 0)
            {
                this.documentContainerAreaControl.documentsColumn1.Width = new GridLength(Double.Parse(zisApplication.CurrentUserProfile.GetString(profileSection, "DocumentsColumn1_ActualWidth", "100"), new CultureInfo("en-US")), GridUnitType.Star);
            }

            if (this.documentContainerAreaControl.ContainerCount > 1)
            {
                this.documentContainerAreaControl.documentsColumn2.Width = new GridLength(Double.Parse(zisApplication.CurrentUserProfile.GetString(profileSection, "DocumentsColumn2_ActualWidth", "0"), new CultureInfo("en-US")), GridUnitType.Star);
            }

            if (this.documentContainerAreaControl.ContainerCount > 2)
            {
                this.documentContainerAreaControl.documentsColumn3.Width = new GridLength(Double.Parse(zisApplication.CurrentUserProfile.GetString(profileSection, "DocumentsColumn3_ActualWidth", "0"), new CultureInfo("en-US")), GridUnitType.Star);
            }            
        }

        /// <summary>
        /// Checks the Visibility property, not e.NewValue. Once true, bWindowsRestored prevents a
        /// second hook from being added on later show or hide cycles.
        /// </summary>
        private void MainWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (bWindowsRestored == false && Visibility == Visibility.Visible)
            {
                WindowInteropHelper wih = new WindowInteropHelper(this);
                // Registers this window's handle through IsAppRunning.SaveWindowHandle, using the
                // handle that exists now that the window is visible.
                Zenlelio.Micro.Util.IsAppRunning.SaveWindowHandle(wih.Handle);

                HwndSource hwndSource = HwndSource.FromHwnd(wih.Handle);
                hwndSource.AddHook(new HwndSourceHook(WndProc));

                // Restored only after the hook is installed, so the first WM_GETMINMAXINFO sent
                // for the main window already goes through WndProc.
                zisApplication.CurrentUserProfile.RestoreAllWindows();

                bWindowsRestored = true;
            }
        }

        /// <summary>
        /// Handles enter, over and leave alike. Move is allowed for a file-name drop or a
        /// ObbevikToolGroup drag, and None otherwise. Marking the event handled overrides the effect
        /// chosen by child controls.
        /// </summary>
        private void OnDragOver(object sender, DragEventArgs e)
        {
            string[] formats = e.Data.GetFormats();
            
            // is it File drop or LayerNavigator ToolWindowGroup drag
            if ( e.Data.GetDataPresent("FileNameW") || e.Data.GetData(typeof(ObbevikToolGroup)) != null )
            { 
                e.Effects = DragDropEffects.Move; 
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }

            e.Handled = true;
        }

        /// <summary>
        /// For a file drop, looks up the "File.Drop" proxy in the service instance behind
        /// DataContext. If there is no ObjectDataProvider, no ZisUIServiceInstance or no such
        /// proxy, the files are ignored.
        /// </summary>
        private void MainWindow_Drop(object sender, DragEventArgs e)
        {
            string[] formats = e.Data.GetFormats();
            if ( e.Data.GetDataPresent(DataFormats.FileDrop) )
            {
                object fileDrop = e.Data.GetData(DataFormats.FileDrop);
                if ( fileDrop is string[] )
                {
                    string[] filesToLoad = fileDrop as string[];

                    // Execute
                    Micro.UI.Service.ZisUiServiceProviderProxy zisUiServiceProviderProxy = null;
                    ObjectDataProvider objectDataProvider = this.DataContext as ObjectDataProvider;
                    if ( null != objectDataProvider )
                    {
                        Micro.UI.Service.ZisUIServiceInstance zisUIServiceInstance = objectDataProvider.ObjectInstance as Micro.UI.Service.ZisUIServiceInstance;
                        if ( null != zisUIServiceInstance )
                        {
                            if ( zisUIServiceInstance.proxiesByName.ContainsKey("File.Drop") )
                            {
                                zisUiServiceProviderProxy = zisUIServiceInstance.proxiesByName["File.Drop"];
                            }
                        }
                    }

                    if ( null != zisUiServiceProviderProxy )
                    {
                        Zenlelio.Micro.Interface.ServiceStatus serviceStatus;

                        // Files are handled one at a time: each path is set as the proxy's string
                        // value and the command then runs, so the command sees a single file per
                        // call. The returned serviceStatus is not checked.
                        foreach (string singleFileName in filesToLoad)
                        {
                            zisUiServiceProviderProxy.SetStringValue(singleFileName, out serviceStatus);

                            if (zisUiServiceProviderProxy.ExecuteCommand.CanExecute(null))
                            {
                                zisUiServiceProviderProxy.ExecuteCommand.Execute(null);
                            }
                        }
                    }
                }
            }

            // Reports no effect back to the drag source whether or not any file was handled.
            e.Effects = DragDropEffects.None;
        }

        private void myAnimatedButton_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Hands a fixed address to the shell's "open" verb with no owner window, so the
            // system's default handler opens it.
            API.ShellExecute(IntPtr.Zero, "open", @"http://www.product-site.example", null, null, (int)API.SW.SHOWNORMAL);
        }

        #endregion

        #region MainWindow overrides

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // At this point the window handle exists, so the application is notified before any
            // two-screen adjustment is made.
            zisApplication.MainWindowInitialized();

            bool isMaximized = zisApplication.CurrentUserProfile.GetBool(profileSection, "IsMaximizedOver2Screens", false);
            if (isMaximized)
            {
                // Only takes effect if a qualifying second screen is still attached; otherwise
                // Activate2ScreenMode returns and the window keeps its restored bounds.
                this.Activate2ScreenMode();
            }
        }

        /// <summary>
        /// Static hook that uses thisWindow for state. It handles two messages, and returns
        /// IntPtr.Zero in every case; 'handled' tells WPF whether default processing is skipped.
        /// </summary>
        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (API.WM_NCPAINT == msg)
            {
                // change NC (window border) background color 

                IntPtr hdc = API.GetWindowDC(hwnd);

                API.RECT rc = new API.RECT();
                // GetWindowRect gives screen coordinates; the next two lines shift them to
                // window-relative ones. For example, (100,50)-(900,650) becomes (0,0)-(800,600).
                API.GetWindowRect(hwnd, ref rc);
                rc.Right -= rc.Left; rc.Bottom -= rc.Top;
                rc.Left = rc.Top = 0;

                System.Drawing.Color color = System.Drawing.Color.Black;
                
                LinearGradientBrush linearGradientBrush = thisWindow.Background as LinearGradientBrush;

                if (null != linearGradientBrush)
                {
                    var c = linearGradientBrush.GradientStops[0].Color;
                    // Alpha is dropped, so the border colour is the opaque form of the gradient's
                    // first stop.
                    color = System.Drawing.Color.FromArgb(c.R, linearGradientBrush.GradientStops[0].Color.G, linearGradientBrush.GradientStops[0].Color.B);
                }

                // ExtTextOut with ETO_OPAQUE, no text and this background colour fills the given
                // rectangle, which is a standard GDI way to paint a solid band.
                API.SetBkColor(hdc,ColorTranslator.ToWin32(color));

                API.RECT rcI = rc;

                // For an 800x600 window the four bands are (0,0,800,3) on top, (0,0,3,600) on the
                // left, (797,0,800,600) on the right and (0,597,800,600) at the bottom.
                rcI.Bottom = 3;// horizontal upper
                API.ExtTextOut(hdc, 0, 0, API.ETO_OPAQUE, ref rcI, null, 0, null);

                rcI.Bottom = rc.Bottom;

                rcI.Right = 3; // vertical left                
                API.ExtTextOut(hdc, 0, 0, API.ETO_OPAQUE, ref rcI, null, 0, null);

                rcI.Left = rc.Right - 3; // vertical right
                rcI.Right = rc.Right;
                API.ExtTextOut(hdc, 0, 0, API.ETO_OPAQUE, ref rcI, null, 0, null);
                
                rcI.Left = 0;
                rcI.Top = rc.Bottom - 3;

                API.ExtTextOut(hdc, 0, 0, API.ETO_OPAQUE, ref rcI, null, 0, null);

                // Frees the DC returned by GetWindowDC; setting handled means the default
                // non-client painting does not run.
                API.ReleaseDC(hwnd, hdc);

                handled = true;
            }
            else if (API.WM_GETMINMAXINFO == msg)
            {
                // When you specify the WS_MAXIMIZEBOX or WS_MINIMIZEBOX styles,
                // the maximized size and position of the window is automatically
                // sized to cover the screen.  (This is different than the Win31
                // behavior where the maximized window exactly matched the parent
                // window and its client area).  To duplicate the old maximize
                // behavior for windows with a thickFrame, you must process
                // the WM_GETMINMAXINFO message, look at the size and position
                // structure pointed to by LPARAM, and change the values
                // so that the Maximized size is equal to the parent size.
                // (This is fixed in WIN95)

                if (thisWindow.maximizingOver2Screens ||
                    thisWindow.restore2ScreenRect != Rect.Empty ||
                    (thisWindow.WindowState != WindowState.Maximized && thisWindow.WindowState != WindowState.Minimized))
                {
                    // No clamping while two-screen mode is being entered or is active, so the wide
                    // bounds are not cut to one screen, and none for a normal window; only the
                    // maximized and minimized states reach the code below.
                    return IntPtr.Zero;
                }

                // Copies the structure out of lParam, changes it, and writes it back with
                // StructureToPtr below; without the write-back the change would be lost.
                API.MINMAXINFO mmi = (API.MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(API.MINMAXINFO));

                int width = 0;
                int height = 0;

                System.Windows.Forms.Screen screen = null;

                // With several monitors, the monitor holding the window is used; with one, the
                // primary screen's working area.
                if (System.Windows.Forms.SystemInformation.MonitorCount > 1)
                {
                    IntPtr mainWindowHandle = new WindowInteropHelper(thisWindow).Handle;
                    screen = System.Windows.Forms.Screen.FromHandle(mainWindowHandle);
                }

                if (screen != null)
                {
                    width = screen.WorkingArea.Width;
                    height = screen.WorkingArea.Height;
                }
                else
                {
                    width = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width;
                    height = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height;
                }

                // Adds one frame border on each side. For example, a 1920-wide working area with
                // 3-pixel borders gives a maximum track width of 1926.
                mmi.ptMaxTrackSize.x = width + (int)(2 * System.Windows.SystemParameters.FixedFrameVerticalBorderWidth);
                mmi.ptMaxTrackSize.y = height + (int)(2 * System.Windows.SystemParameters.FixedFrameHorizontalBorderHeight);

                Marshal.StructureToPtr(mmi, lParam, false);
                handled = true;
            }          
           
            return IntPtr.Zero;
        }        

        protected override void OnInitialized(EventArgs e)
        {
            // Init(true) fills the menus, toolbars and tabs and subscribes to configuration
            // changes before the base class raises Initialized.
            this.Activate();
            this.Init(true);

            base.OnInitialized(e);
        }
        #endregion

        #region Form overrides

        private void MainForm_Closing(object sender, CancelEventArgs e)
        {
            // Puts back the bounds from before two-screen mode and stores them, so the next start
            // does not open at the stretched size. restore2ScreenRect itself is not cleared here.
            if (IsMaximizedOver2Screens())
            {
                Left = restore2ScreenRect.Left;
                Top = restore2ScreenRect.Top;
                Width = restore2ScreenRect.Width;
                Height = restore2ScreenRect.Height;
                zisApplication.CurrentUserProfile.StoreWindow(this);
            }
        }

        #endregion

        #region Control Event Handlers
        /// <summary>
        /// Saves the window keys, then asks each tab's container to save its columns under the
        /// tab's position. The foreach casts each item to ZisTabItem and uses its content as a
        /// ZisToolAreaContainer, so every tab must be of those types.
        /// </summary>
        public void AllSettingsToUserProfile()
        {
            this.StoreToProfile();
                      
            // order of main tabs which may be changed on new profiles
            int i = 0;
            foreach (ZisTabItem tabItem in this.toolAreaTabControl.Items)
            {
                ZisToolAreaContainer toolContainer = tabItem.Content as ZisToolAreaContainer;
                toolContainer.SaveColumns(i);
                i++;
            }

        }

        public MessageBoxResult ZisMessageBoxShow(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            // Delegates to MessageBoxWindow.Show and passes its result back unchanged.
            return MessageBoxWindow.Show(messageBoxText, caption, button, icon);
        }

        /// <summary>
        /// Order matters: tool windows in the data-area header are brought back first, then the
        /// window layout is re-read, then each container re-arranges using the same tab index that
        /// SaveColumns wrote with.
        /// </summary>
        public void AllSettingsFromUserProfile()
        {                                    
           
            int i = 0;

            // collapse all floating tool windows
            DependencyObject toolAreaHeader = Zenlelio.Micro.Utilities.VisualTreeHelperEx.FindVisualChild(mainWindow.dataAreaTabControl, typeof(ToolGroupHeaderControl));

            if (null != toolAreaHeader)
            {
                for (i = 0; i < (toolAreaHeader as ToolGroupHeaderControl).Children.Count; i++)
                {
                    ZisToolWindow toolWindow = (toolAreaHeader as ToolGroupHeaderControl).Children[i] as ZisToolWindow;
                    
                    if ( toolWindow != null)
                    {
                        toolWindow.OnGetBackClicked(this, new RoutedEventArgs());
                    }
                }
            }

            i = 0;
            this.ArrangeAfterProfileChanged();            
            
            // order of main tabs which may be changed on new profiles
            foreach (ZisTabItem tabItem in this.toolAreaTabControl.Items)
            {
                ZisToolAreaContainer toolContainer = tabItem.Content as ZisToolAreaContainer;
                toolContainer.ArrangeToolAreasAfterLoad(i);
                i++;
            }
        }
        #endregion

        private void CloseWindow(object sender, System.Windows.RoutedEventArgs e)
        {
            // Close raises Closing, so MainForm_Closing still runs.
            this.Close();
        }

        /// <summary>
        /// Requires a non-primary screen at least half as tall as the primary working area, whose
        /// vertical span covers the point half that height below the primary's top. For a 1040-high
        /// primary work area at top 0, the threshold is 520: a screen spanning 0..1080 qualifies,
        /// but one stacked above at -1080..0 does not.
        /// </summary>
        internal bool IsMaximizeOver2ScreensAvailable()
        {
            // Maximize over 2 screens needs at least 2 screens
            if (System.Windows.Forms.Screen.AllScreens.Length < 2)
            {
                return false;
            }

            int mainFormTargetScreenBottom = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height / 2;
            
            int top = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Top;
            foreach (System.Windows.Forms.Screen screen in System.Windows.Forms.Screen.AllScreens)
            {                
                if (screen.Primary == false && screen.Bounds.Height >= mainFormTargetScreenBottom && screen.Bounds.Bottom >= (top + mainFormTargetScreenBottom) && screen.Bounds.Top <= (top + mainFormTargetScreenBottom))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns false and changes nothing when not in two-screen mode. Callers use the result to
        /// decide whether this call already acted as the toggle.
        /// </summary>
        internal bool RestoreFrom2ScreensWindow()
        {
            if (IsMaximizedOver2Screens() == false)
                return false;

            Rect oldRestore2ScreenRect = restore2ScreenRect;
            // Cleared before the bounds change, so IsMaximizedOver2Screens is already false and
            // WM_GETMINMAXINFO clamping applies again when a maximized state is restored below.
            restore2ScreenRect = Rect.Empty;

            Left = oldRestore2ScreenRect.Left;
            Top = oldRestore2ScreenRect.Top;
            Width = oldRestore2ScreenRect.Width;
            Height = oldRestore2ScreenRect.Height;
            // Resizing was switched off on entry to two-screen mode; it is switched back on here.
            ResizeMode = ResizeMode.CanResizeWithGrip;
            WindowState = restoreWindowState;
            documentContainerAreaControl.IsMaximizedOver2Screens = false;
            return true;
        }

        internal bool IsMaximizedOver2Screens()
        {
            if (restore2ScreenRect.IsEmpty) return false;
            return true;
        }

        /// <summary>
        /// Toggle: leaves two-screen mode if active, otherwise enters it.
        /// </summary>
        private void MaximizeOver2ScreensWindow(object sender, System.Windows.RoutedEventArgs e) 
        {
            if (RestoreFrom2ScreensWindow())
                return;
            
            Activate2ScreenMode();
        }

        /// <summary>
        /// True only while Activate2ScreenMode changes the bounds, so the WM_GETMINMAXINFO messages
        /// those changes raise are not clamped to one screen.
        /// </summary>
        private bool maximizingOver2Screens = false;

        /// <summary>
        /// The state before two-screen mode, put back by RestoreFrom2ScreensWindow.
        /// </summary>
        private WindowState restoreWindowState;

        /// <summary>
        /// enlarge not maximized window over two 
        /// </summary>
        internal void Activate2ScreenMode()
        {
            // Cleared first, so if no qualifying screen exists the method returns with the window
            // marked as not in two-screen mode and its bounds unchanged.
            restore2ScreenRect = Rect.Empty;

            if (IsMaximizeOver2ScreensAvailable() == false)
                return;

            maximizingOver2Screens = true;

            // Uses the same half-height test as IsMaximizeOver2ScreensAvailable, but measured from
            // the primary working-area top rather than the primary bounds top.
            int mainFormTargetScreenBottom = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height / 2;

            var workAreaTop = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Top;
            var workAreaBottom = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Bottom;

            int left = 0;
            int top = workAreaTop;
            int right = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Right;
            int bottom = workAreaBottom;
            // The primary screen also passes this loop. Left and right widen to the union, while
            // top and bottom narrow to the overlap. Primary 0..1920 with work area 0..1040, plus a
            // second screen at 1920..3840 and 0..1080, gives left 0, right 3840, top 0 and bottom
            // 1040.
            foreach (System.Windows.Forms.Screen screen in System.Windows.Forms.Screen.AllScreens)
            {
                if (screen.Bounds.Height >= mainFormTargetScreenBottom && screen.Bounds.Bottom >= (workAreaTop + mainFormTargetScreenBottom) && screen.Bounds.Top <= (workAreaTop + mainFormTargetScreenBottom))
                {
                    if (screen.Bounds.Left < left) left = screen.Bounds.Left;                    
                    if (screen.Bounds.Right > right) right = screen.Bounds.Right;
                    if (screen.Bounds.Top > top) top = screen.Bounds.Top;
                    if (screen.Bounds.Bottom < bottom) bottom = screen.Bounds.Bottom;
                }
            }

            if (WindowState == WindowState.Maximized)
            {
                // A maximized window's own bounds are the maximized ones, so RestoreBounds is
                // saved instead to return to its normal size.
                restore2ScreenRect = this.RestoreBounds;
            }
            else
            {
                restore2ScreenRect = new Rect(this.Left, this.Top, this.Width, this.Height);
            }

            restoreWindowState = WindowState;

            Left = left;
            Top = top;
            // Uses the just-assigned Left, so the width spans from the left edge to the right edge
            // found above.
            Width = right - Left;
            Height = bottom - Top;
            ResizeMode = ResizeMode.NoResize;

            // Normal state is needed for the explicit Left, Top, Width and Height to apply.
            WindowState = WindowState.Normal;
            documentContainerAreaControl.IsMaximizedOver2Screens = true;

            maximizingOver2Screens = false;
        }

        /// <summary>
        /// Leaves two-screen mode first, which does nothing when not in it, then toggles. In
        /// two-screen mode the state is Normal, so this ends maximized.
        /// </summary>
        internal void MaximizeRestoreWindow()
        {
            if (WindowState == WindowState.Normal)
            {
                RestoreFrom2ScreensWindow();
                WindowState = WindowState.Maximized;
            }
            else
            {
                RestoreFrom2ScreensWindow();
                WindowState = WindowState.Normal;
            }
        }

        private void MaximizeWindow(object sender, System.Windows.RoutedEventArgs e)
        {
            MaximizeRestoreWindow();
        }

        private void MinimizeWindow(object sender, System.Windows.RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }


        /// <summary>
        /// A double-click toggles maximize. Otherwise, unless the window is spread over two
        /// screens, releasing capture and sending WM_NCLBUTTONDOWN with HT_CAPTION makes Windows
        /// start its own move loop, as if the caption bar had been pressed.
        /// </summary>
        private void MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                this.MaximizeRestoreWindow();
                return;
            }

            if (IsMaximizedOver2Screens())
            {
                return;
            }                                       

            WindowInteropHelper wih = new WindowInteropHelper(this);
            IntPtr mainWindowHandle = wih.Handle;

            API.ReleaseCapture();
            API.SendMessage(mainWindowHandle, API.WM_NCLBUTTONDOWN, (IntPtr)API.HT_CAPTION, (IntPtr)0);
        }

        // MAIN CONTENT / TOOLBARS / TOOLAREAS

        #region Main content / Retrieve defaults

        private void Init(bool advise)
        {
            // Retrieve and arrange configuration details:
            UIConfiguration uiConfiguration = zisApplication.UIConfiguration;
            // Without a UI configuration nothing is populated and no change handler is attached.
            if (null == uiConfiguration)
            {
                return;
            }

            UIPopulator.AddItemsToMenu(uiConfiguration, this.menu.Items, uiConfiguration.Menu.Items);
            UIPopulator.AddToolbarToToolBars(uiConfiguration, this.toolbarDock, uiConfiguration.ToolBars.Items);            
            UIPopulator.AddTabItems(uiConfiguration, this.toolAreaTabControl, uiConfiguration.ToolArea.Tabs);
            this.dataAreaTabControl.UiToolArea = uiConfiguration.DataArea;

            // Reads zisApplication.Profile with key SelectedToolAreaTab, separate from the
            // SelectedMainTab index read from CurrentUserProfile. A non-empty value selects the
            // first tab whose Name matches it, ignoring case.
            string tabSelected = zisApplication.Profile.GetString(this.profileSection, "SelectedToolAreaTab");

            if (tabSelected != null && tabSelected.Length > 0)
            {
                foreach (TabItem tabItem in this.toolAreaTabControl.Items)
                {
                    if (0 == string.Compare(tabItem.Name, tabSelected, true))
                    {
                        this.toolAreaTabControl.SelectedItem = tabItem;
                        break;
                    }
                }
            }

            this.statusBarControl.UIStatusBar = uiConfiguration.StatusBar;
                        
            // Only the first call subscribes; the re-run from ConfigurationChanged passes false,
            // so the handler is not added again.
            if ( advise )
            {
                uiConfiguration.ConfigurationChanged += new EventHandler(uiConfiguration_ConfigurationChanged);
            }
        }

        void uiConfiguration_ConfigurationChanged(object sender, EventArgs e)
        {
            // Rebuilds the UI from the changed configuration without subscribing a second time.
            this.Init(false);
        }

        #endregion

        #region IZisUIObject Members
        string IZisUIObject.Key
        {
            get
            {
                // A fixed key; the setter ignores any value.
                return "MainFrame";
            }
            set
            {
            }
        }
        #endregion

        internal void CollapseDataArea()
        {
            if (null == this.dataAreaColumn) { return; }

            // MinWidth and MaxWidth together pin the column to 20 pixels while Width keeps the
            // expanded value that ShowDataArea later animates back to.
            this.dataAreaColumn.MinWidth = 20;
            this.dataAreaColumn.MaxWidth = 20;
            this.isDataAreaCollapsed = true;

            this.dataAreaMinimizeButton.IsChecked = true;
            this.dataAreaTabControl.Visibility = Visibility.Collapsed;

            this.dataAreaBorder.Cursor = Cursors.Hand;
            this.dataAreaBorder.CornerRadius = new CornerRadius(4, 0, 0, 4);

            this.dataAreaGridSplitter.Cursor = Cursors.Hand;
            this.dataAreaGridSplitter.Visibility = Visibility.Collapsed;

            this.dataAreaGripper.Visibility = Visibility.Visible;

            // The grid handlers let a collapsed strip nudge on hover and reopen on click. The
            // hover handlers return early once the area is expanded.
            if (false == this.dataBorderEventsAdvised)
            {
                this.dataAreaGrid.MouseLeave += new MouseEventHandler(this.dataAreaBorder_MouseLeave);
                this.dataAreaGrid.MouseEnter += new MouseEventHandler(this.dataAreaBorder_MouseEnter);
                this.dataAreaGrid.MouseLeftButtonDown += new MouseButtonEventHandler(this.dataAreaBorder_MouseLeftButtonDown);
                this.dataBorderEventsAdvised = true;
            }
        }

        /// <summary>
        /// Animates MaxWidth from the current 20 pixels up to Width.Value, for example 285, over
        /// 400 ms. With FillBehavior.Stop, the completion handler lifts MaxWidth to Double.MaxValue
        /// and sets MinWidth to 285 so the splitter can resize the column freely.
        /// </summary>
        internal void ShowDataArea()
        {
            if (false == this.isDataAreaCollapsed) { return; }

            ColumnDefinition colDefinition = this.dataAreaColumn;
            if (null == colDefinition) { return; }

            this.isDataAreaCollapsed = false;
            this.dataAreaTabControl.Visibility = Visibility.Visible;
            this.dataAreaGridSplitter.Visibility = Visibility.Visible;
            this.dataAreaGripper.Visibility = Visibility.Collapsed;

            // Animate the appearance:
            this.dataAreaGrid.Margin = new Thickness(0);
            // Starts from ActualWidth, so the column grows smoothly from the strip it currently
            // shows.
            DoubleAnimation doubleAnimation = new DoubleAnimation(colDefinition.ActualWidth, colDefinition.Width.Value, new Duration(new TimeSpan(0, 0, 0, 0, 400)));
            Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath(ColumnDefinition.MaxWidthProperty));

            Storyboard storyBoard = new Storyboard();
            storyBoard.Children.Add(doubleAnimation);
            storyBoard.FillBehavior = FillBehavior.Stop;
            storyBoard.Completed += new EventHandler((object senderB, EventArgs eB) =>
            {
                storyBoard.Children.Clear();

                this.dataAreaBorder.Cursor = null;
                this.dataAreaGridSplitter.Cursor = Cursors.SizeWE;
                this.dataAreaGridSplitter.IsEnabled = true;
                this.dataAreaBorder.CornerRadius = new CornerRadius(4, 4, 4, 4);

                this.dataAreaMinimizeButton.IsChecked = false;
                colDefinition.MaxWidth = Double.MaxValue;
                colDefinition.MinWidth = 285;
            });

            storyBoard.Begin(colDefinition);
        }

        /// <summary>
        /// Click runs after IsChecked has changed, so false means the user asked to expand. A null
        /// IsChecked falls into the collapse branch.
        /// </summary>
        internal void dataAreaMinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            ColumnDefinition colDefinition = this.dataAreaColumn;
            if (null == colDefinition) { return; }

            if ((this.dataAreaMinimizeButton.IsChecked == false))
            {
                ShowDataArea();
            }
            else
            {
                // MinWidth must drop to 20 first, or the MaxWidth animation could not shrink the
                // column below the previous minimum.
                colDefinition.MinWidth = 20;

                this.dataAreaBorder.CornerRadius = new CornerRadius(4, 0, 0, 4);

                DoubleAnimation doubleAnimation = new DoubleAnimation(colDefinition.ActualWidth, 20, new Duration(new TimeSpan(0, 0, 0, 0, 400)));
                Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath(ColumnDefinition.MaxWidthProperty));

                Storyboard storyBoard = new Storyboard();
                storyBoard.Children.Add(doubleAnimation);

                storyBoard.FillBehavior = FillBehavior.Stop;
                storyBoard.Completed += new EventHandler((object senderB, EventArgs eB) =>
                {
                    storyBoard.Children.Clear();

                    // With FillBehavior.Stop the animated MaxWidth is released at the end, and
                    // CollapseDataArea pins it back to 20 so the column does not spring open.
                    this.CollapseDataArea();
                });

                storyBoard.Begin(colDefinition);
            }
        }

        internal void dataAreaBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.ShowDataArea();
        }

        /// <summary>
        /// Slides the collapsed strip 5 pixels left over 100 ms. The completion handler writes the
        /// final margin because FillBehavior.Stop discards the animated value.
        /// </summary>
        internal void dataAreaBorder_MouseEnter(object sender, MouseEventArgs e)
        {
            if (false == this.isDataAreaCollapsed) { return; }

            ColumnDefinition colDefinition = this.dataAreaColumn;
            if (null == colDefinition) { return; }

            Thickness newThickness = this.dataAreaGrid.Margin;
            newThickness.Left = -5;
            ThicknessAnimation thicknessAnimation = new ThicknessAnimation(this.dataAreaGrid.Margin, newThickness, new Duration(new TimeSpan(0, 0, 0, 0, 100)));
            Storyboard.SetTargetProperty(thicknessAnimation, new PropertyPath(Grid.MarginProperty));

            Storyboard storyBoard = new Storyboard();
            storyBoard.Children.Add(thicknessAnimation);

            storyBoard.FillBehavior = FillBehavior.Stop;
            storyBoard.Completed += new EventHandler((object senderB, EventArgs eB) =>
            {
                this.dataAreaGrid.Margin = newThickness;
                storyBoard.Children.Clear();
            });

            storyBoard.Begin(this.dataAreaGrid);
        }

        /// <summary>
        /// Moves the left margin back to 0. Unlike MouseEnter, it keeps the default fill behaviour
        /// and does not write Margin in its completion handler.
        /// </summary>
        internal void dataAreaBorder_MouseLeave(object sender, MouseEventArgs e)
        {
            if (false == this.isDataAreaCollapsed) { return; }

            ColumnDefinition colDefinition = this.dataAreaColumn;
            if (null == colDefinition) { return; }

            Thickness newThickness = this.dataAreaGrid.Margin;
            newThickness.Left = 0;
            ThicknessAnimation thicknessAnimation = new ThicknessAnimation(this.dataAreaGrid.Margin, newThickness, new Duration(new TimeSpan(0, 0, 0, 0, 100)));
            Storyboard.SetTargetProperty(thicknessAnimation, new PropertyPath(Grid.MarginProperty));

            Storyboard storyBoard = new Storyboard();
            storyBoard.Children.Add(thicknessAnimation);

            storyBoard.Completed += new EventHandler((object senderB, EventArgs eB) =>
            {                
                storyBoard.Children.Clear();
            });

            storyBoard.Begin(this.dataAreaGrid);            
        }
    }
}
