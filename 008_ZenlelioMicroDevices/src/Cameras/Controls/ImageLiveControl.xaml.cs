/*
 * Hosts an Image2dViewControl that shows the live image of an ImageLiveViewModel. On every Loaded
 * event it adds a checkable crosshair item to the image's context menu once, restores crosshair
 * visibility from the "LiveView" settings section, and decides whether stage navigation is
 * possible. When navigation is possible, it hooks double-click and viewport-change events and
 * shows a navigation border whose margin follows the viewport. On Unloaded it saves crosshair
 * visibility and unhooks both handlers. Eight lazily created commands shift the stage by half a
 * viewport, and every use of the view model is guarded because it may be null.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Zenlelio.Micro;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Devices.Cameras.ViewModels;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Resources;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Application;
using CyriTix.ViewModels;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Devices.Cameras.Controls
{
  /// <summary>
  /// This view control is used to display live images.
  /// </summary>
  [ViewControlAttribute("ImageLiveControl", typeof(ImageLiveViewModel))]
  public partial class ImageLiveControl : ViewControl
  {
    /// <summary>
    /// Both public properties are read only in OnLoaded, so a change made after loading takes
    /// effect at the next Loaded event.
    /// </summary>
    public static readonly DependencyProperty IsCrosshairDisabledProperty = DependencyProperty.Register("IsCrosshairDisabled", typeof(bool), typeof(ImageLiveControl), new UIPropertyMetadata(false));
    public static readonly DependencyProperty IsStageNavigationEnabledProperty = DependencyProperty.Register("IsStageNavigationEnabled", typeof(bool), typeof(ImageLiveControl), new UIPropertyMetadata(true));

    /// <summary>
    /// Private properties that only this class sets: the visibility in OnLoaded and the margin in
    /// SetNavigationBorderMargin.
    /// </summary>
    private static readonly DependencyProperty NavigationBorderVisibilityProperty = DependencyProperty.Register("NavigationBorderVisibility", typeof(Visibility), typeof(ImageLiveControl), new UIPropertyMetadata(Visibility.Collapsed));
    private static readonly DependencyProperty NavigationBorderMarginProperty = DependencyProperty.Register("NavigationBorderMargin", typeof(Thickness), typeof(ImageLiveControl), new UIPropertyMetadata(default(Thickness)));

    /// <summary>
    /// This menu item allows the user to turn the crosshair on or off.
    /// </summary>
    private MenuItem crosshairMenuItem = null;

    /// <summary>
    /// Result of the checks made in OnLoaded; it stays false when there is no view model, and it
    /// gates double-click moves and the event hookups.
    /// </summary>
    private bool isStageNavigationPossible = false;

    /// <summary>
    /// Backing fields for the navigation commands; each stays null until its property is first
    /// read.
    /// </summary>
    private RelayCommand navigateLeftCommand;
    private RelayCommand navigateRightCommand;
    private RelayCommand navigateTopCommand;
    private RelayCommand navigateBottomCommand;
    private RelayCommand navigateLeftTopCommand;
    private RelayCommand navigateRightTopCommand;
    private RelayCommand navigateLeftBottomCommand;
    private RelayCommand navigateRightBottomCommand;

    /// <summary>
    /// The default constructor.
    /// </summary>
    public ImageLiveControl()
      : this(null)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ImageLiveControl"/> class using the specified viewer.
    /// </summary>
    /// <param name="viewer">The viewer to use for this control.</param>
    public ImageLiveControl(ImageLiveViewModel viewer)
      : base(viewer)
    {
      // Creates image2dViewControl from the XAML, which every handler below relies on.
      InitializeComponent();
    }

    /// <summary>
    /// Gets or sets whether the crosshair is disabled or not.
    /// </summary>
    public bool IsCrosshairDisabled
    {
      get { return (bool)GetValue(IsCrosshairDisabledProperty); }
      set { SetValue(IsCrosshairDisabledProperty, value); }
    }

    /// <summary>
    /// Gets or sets whether the navigation in live view by using double-click and keyboard shortcuts is enabled or not.
    /// </summary>
    public bool IsStageNavigationEnabled
    {
      get { return (bool)GetValue(IsStageNavigationEnabledProperty); }
      set { SetValue(IsStageNavigationEnabledProperty, value); }
    }

    /// <summary>
    /// Gets the <see cref="ICommand"/> to navigate left.
    /// </summary>
    public ICommand NavigateLeftCommand
    {
      get
      {
        // Created on first access and cached, so bindings always get the same instance; the
        // command parameter is ignored.
        if (navigateLeftCommand == null)
          navigateLeftCommand = new RelayCommand(c => MoveStageByHalfViewport(StageMoveDirection.Left));

        return navigateLeftCommand;
      }
    }

    /// <summary>
    /// Gets the <see cref="ICommand"/> to navigate right.
    /// </summary>
    public ICommand NavigateRightCommand
    {
      get
      {
        if (navigateRightCommand == null)
          navigateRightCommand = new RelayCommand(c => MoveStageByHalfViewport(StageMoveDirection.Right));

        return navigateRightCommand;
      }
    }

    /// <summary>
    /// Gets the <see cref="ICommand"/> to navigate top.
    /// </summary>
    public ICommand NavigateTopCommand
    {
      get
      {
        if (navigateTopCommand == null)
          navigateTopCommand = new RelayCommand(c => MoveStageByHalfViewport(StageMoveDirection.Top));

        return navigateTopCommand;
      }
    }

    /// <summary>
    /// Gets the <see cref="ICommand"/> to navigate bottom.
    /// </summary>
    public ICommand NavigateBottomCommand
    {
      get
      {
        if (navigateBottomCommand == null)
          navigateBottomCommand = new RelayCommand(c => MoveStageByHalfViewport(StageMoveDirection.Bottom));

        return navigateBottomCommand;
      }
    }

    /// <summary>
    /// Gets the <see cref="ICommand"/> to navigate left top.
    /// </summary>
    public ICommand NavigateLeftTopCommand
    {
      get
      {
        if (navigateLeftTopCommand == null)
          navigateLeftTopCommand = new RelayCommand(c => MoveStageByHalfViewport(StageMoveDirection.LeftTop));

        return navigateLeftTopCommand;
      }
    }

    /// <summary>
    /// Gets the <see cref="ICommand"/> to navigate right top.
    /// </summary>
    public ICommand NavigateRightTopCommand
    {
      get
      {
        if (navigateRightTopCommand == null)
          navigateRightTopCommand = new RelayCommand(c => MoveStageByHalfViewport(StageMoveDirection.RightTop));

        return navigateRightTopCommand;
      }
    }

    /// <summary>
    /// Gets the <see cref="ICommand"/> to navigate left bottom.
    /// </summary>
    public ICommand NavigateLeftBottomCommand
    {
      get
      {
        if (navigateLeftBottomCommand == null)
          navigateLeftBottomCommand = new RelayCommand(c => MoveStageByHalfViewport(StageMoveDirection.LeftBottom));

        return navigateLeftBottomCommand;
      }
    }

    /// <summary>
    /// Gets the <see cref="ICommand"/> to navigate right bottom.
    /// </summary>
    public ICommand NavigateRightBottomCommand
    {
      get
      {
        if (navigateRightBottomCommand == null)
          navigateRightBottomCommand = new RelayCommand(c => MoveStageByHalfViewport(StageMoveDirection.RightBottom));

        return navigateRightBottomCommand;
      }
    }

    /// <summary>
    /// Gets the viewer as <see cref="ImageLiveViewModel"/>.
    /// </summary>
    private ImageLiveViewModel InternalViewer
    {
      // The "as" cast yields null when Viewer is unset or of another type, which is why callers
      // check for null.
      get { return Viewer as ImageLiveViewModel; }
    }

    /// <summary>
    /// Gets and sets the visibility of the navigation border.
    /// </summary>
    private Visibility NavigationBorderVisibility
    {
      get { return (Visibility)GetValue(NavigationBorderVisibilityProperty); }
      set { SetValue(NavigationBorderVisibilityProperty, value); }
    }

    /// <summary>
    /// Gets and sets the margin of the navigation border.
    /// </summary>
    private Thickness NavigationBorderMargin
    {
      get { return (Thickness)GetValue(NavigationBorderMarginProperty); }
      set { SetValue(NavigationBorderMarginProperty, value); }
    }

    /// <summary>
    /// Extends the context menu of the <see cref="Image2dViewControl"/> with items for this view.
    /// </summary>
    private void ExtendImage2dViewContextMenu()
    {
      // Loaded can fire each time the control re-enters the visual tree, so the existing-item
      // check keeps a second separator and item from being appended.
      if (IsCrosshairDisabled || crosshairMenuItem != null)
        return;

      crosshairMenuItem = new MenuItem();
      crosshairMenuItem.Header = Localizer.Instance.GetString("ImageLiveControl_MenuItemCrosshair", "Crosshair");
      crosshairMenuItem.Name = "Crosshair";
      crosshairMenuItem.IsCheckable = true;

      // MenuItem.IsChecked binds two-way by default, so toggling the item writes
      // IsCrosshairVisible back to the view model.
      Binding binding = new Binding();
      binding.Source = InternalViewer;
      binding.Path = new PropertyPath("IsCrosshairVisible");
      crosshairMenuItem.SetBinding(MenuItem.IsCheckedProperty, binding);

      // The item is enabled only while the overlay reports itself visible.
      binding = new Binding();
      binding.Source = InternalViewer;
      binding.Path = new PropertyPath("Overlay.IsOverlayVisible");
      crosshairMenuItem.SetBinding(MenuItem.IsEnabledProperty, binding);

      // The separator sets the new item apart from the entries already in the menu; both are
      // appended at the end.
      image2dViewControl.ContextMenu.Items.Add(new Separator());
      image2dViewControl.ContextMenu.Items.Add(crosshairMenuItem);
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      ExtendImage2dViewContextMenu();

      if (InternalViewer != null)
      {
        // A disabled crosshair is always hidden; otherwise the stored value is used, or true when
        // nothing has been saved yet.
        InternalViewer.IsCrosshairVisible = !IsCrosshairDisabled && InitializationSettings.Instance.GetValue("LiveView", "IsCrosshairVisible", true);
        // All three conditions must hold; the && short-circuit means CanMoveStage is not called
        // when either flag is false.
        isStageNavigationPossible = IsStageNavigationEnabled && ApplicationOptions.IsStageNavigationInLiveViewEnabled && InternalViewer.CanMoveStage();
        NavigationBorderVisibility = isStageNavigationPossible ? Visibility.Visible : Visibility.Collapsed;
      }

      if (isStageNavigationPossible)
      {
        // Removing before adding keeps exactly one subscription even when Loaded runs more than
        // once.
        image2dViewControl.ImageContent.MouseDoubleClick -= ImageContent_MouseDoubleClick;
        image2dViewControl.ImageContent.MouseDoubleClick += ImageContent_MouseDoubleClick;

        // Removal matches by target and method, so a new EventHandler wrapper still detaches the
        // earlier one.
        image2dViewControl.ViewportChangeRequested -= new EventHandler(Image2dViewControl_ViewportChangeRequested);
        image2dViewControl.ViewportChangeRequested += new EventHandler(Image2dViewControl_ViewportChangeRequested);
        // Sets the initial margin; afterwards it is recomputed on each viewport change request.
        SetNavigationBorderMargin();
      }
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
      // Saves the current state so the next OnLoaded restores it.
      if (InternalViewer != null)
        InitializationSettings.Instance.SetValue("LiveView", "IsCrosshairVisible", InternalViewer.IsCrosshairVisible);

      // Runs whether or not the handlers were attached; removing a handler that is not attached
      // has no effect.
      image2dViewControl.ImageContent.MouseDoubleClick -= ImageContent_MouseDoubleClick;
      image2dViewControl.ViewportChangeRequested -= Image2dViewControl_ViewportChangeRequested;
    }

    private void ImageContent_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      // Moves the stage to the pixel position held in the view model's PixelPositionInfo.
      if (InternalViewer != null && isStageNavigationPossible)
        InternalViewer.TryMoveStageToPosition(InternalViewer.PixelPositionInfo.X, InternalViewer.PixelPositionInfo.Y);
    }

    private void Image2dViewControl_ViewportChangeRequested(object sender, EventArgs e)
    {
      SetNavigationBorderMargin();
    }

    private void SetNavigationBorderMargin()
    {
      // Example: margin Left -30, Top 10, Right -10, Bottom 5 with a vertical ruler 20 wide and a
      // horizontal ruler 15 high gives left 0 + 20 = 20, top 10 + 15 = 25, right -10 - (-30) = 20
      // and bottom 5.
      var margin = image2dViewControl.ViewportMargin;

      // A negative left or top margin is clamped to 0 before the ruler size is added.
      var left = margin.Left > 0 ? margin.Left : 0;
      left += image2dViewControl.GetVerticalRulerActualWidth();

      // A non-positive right or bottom margin is replaced by its difference from the opposite
      // side.
      var right = margin.Right > 0 ? margin.Right : margin.Right - margin.Left;
      var top = margin.Top > 0 ? margin.Top : 0;

      top += image2dViewControl.GetHorizontalRulerActualHeight();

      var bottom = margin.Bottom > 0 ? margin.Bottom : margin.Bottom - margin.Top;

      NavigationBorderMargin = new Thickness(left, top, right, bottom);
    }

    /// <summary>
    /// The factor 0.5 asks for a shift of half the viewport; without a view model nothing happens.
    /// </summary>
    private void MoveStageByHalfViewport(StageMoveDirection moveDirection)
    {
      if (InternalViewer != null)
        InternalViewer.TryMoveStageByViewport(moveDirection, 0.5);
    }
  }
}
