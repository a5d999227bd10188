using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Devices.Cameras.ViewModels;
using Zenlelio.Micro.Reflection;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;

namespace Zenlelio.Micro.Devices.Cameras.Controls
{
  [SupportsAdvancedMode(true)]
  public class CameraAcquisitionROIControl : ExtendedUserControl, IComponentConnector
  {
    internal CameraAcquisitionROIControl ROIControl;
    public static readonly DependencyProperty FrameSelectionRectProperty;
    public static readonly DependencyProperty FrameMaxSelectionRectProperty;
    public static readonly DependencyProperty ShowImagePropertiesProperty;
    internal StackPanel panel;
    internal NavigatorControl navigatorControl;
    internal Button MaximizeButton;
    internal Button CenterButton;
    internal SpinTextBox SpinBoxRectangleWidth;
    internal SpinTextBox SpinBoxRectangleHeight;
    internal ContextMenu contextMenuSizes;
    internal SpinTextBox SpinBoxRectangleOffsetX;
    internal SpinTextBox SpinBoxRectangleOffsetY;
    private bool _contentLoaded;
    private CameraAcquisitionROIViewModel viewModel;
    private CameraViewModel cameraViewModel;

    public System.Windows.Rect FrameSelectionRect
    {
      get
      {
        return (System.Windows.Rect) this.GetValue(CameraAcquisitionROIControl.FrameSelectionRectProperty);
      }
      set
      {
        this.SetValue(CameraAcquisitionROIControl.FrameSelectionRectProperty, value);
      }
    }

    public System.Windows.Rect FrameMaxSelectionRect
    {
      get
      {
        return (System.Windows.Rect) this.GetValue(CameraAcquisitionROIControl.FrameMaxSelectionRectProperty);
      }
      set
      {
        this.SetValue(CameraAcquisitionROIControl.FrameMaxSelectionRectProperty, value);
      }
    }

    public bool ShowImageProperties
    {
      get
      {
        return (bool) this.GetValue(CameraAcquisitionROIControl.ShowImagePropertiesProperty);
      }
      set
      {
        this.SetValue(CameraAcquisitionROIControl.ShowImagePropertiesProperty, value);
      }
    }

    static CameraAcquisitionROIControl()
    {
      CameraAcquisitionROIControl.FrameSelectionRectProperty = DependencyProperty.Register("FrameSelectionRect", typeof (System.Windows.Rect), typeof (CameraAcquisitionROIControl), new UIPropertyMetadata(new System.Windows.Rect(0.0, 0.0, 0.0, 0.0), new PropertyChangedCallback(CameraAcquisitionROIControl.FrameRect_Changed)));
      CameraAcquisitionROIControl.FrameMaxSelectionRectProperty = DependencyProperty.Register("FrameMaxSelectionRect", typeof (System.Windows.Rect), typeof (CameraAcquisitionROIControl), new UIPropertyMetadata(new System.Windows.Rect(0.0, 0.0, 0.0, 0.0)));
      CameraAcquisitionROIControl.ShowImagePropertiesProperty = DependencyProperty.Register("ShowImageProperties", typeof (bool), typeof (CameraAcquisitionROIControl), new UIPropertyMetadata(true));
    }

    public CameraAcquisitionROIControl()
    {
      this.InitializeComponent();
      this.DataContextChanged += new DependencyPropertyChangedEventHandler(this.CameraAcquisitionROIControl_DataContextChanged);
      this.navigatorControl.FrameRectChanged += new RoutedEventHandler(this.NavigatorControl_FrameRectChanged);
      this.Loaded += new RoutedEventHandler(this.OnLoaded);
      if (this.panel.TryFindResource("ViewM") != null)
      {
        this.viewModel = this.panel.Resources["ViewM"] as CameraAcquisitionROIViewModel;
        if (this.viewModel != null)
          this.viewModel.ControlROI = this;
      }
      this.BindPredefinedFrames();
    }

    private static void FrameRect_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      CameraAcquisitionROIControl acquisitionRoiControl = d as CameraAcquisitionROIControl;
      if (acquisitionRoiControl.viewModel == null)
        return;
      acquisitionRoiControl.viewModel.Rectangle = (System.Windows.Rect) e.NewValue;
    }

    private void ContextMenu_Click(object sender, RoutedEventArgs e)
    {
      FrameworkElement frameworkElement = sender as FrameworkElement;
      if (frameworkElement == null)
        return;
      CameraViewModel dataContext = frameworkElement.DataContext as CameraViewModel;
      if (dataContext == null)
        return;
      MenuItem menuItem = e.OriginalSource as MenuItem;
      if (menuItem == null)
        return;
      string sizeText = menuItem.DataContext as string;
      if (string.IsNullOrEmpty(sizeText))
        return;
      string[] sizeParts = sizeText.Split('x');
      if (sizeParts.Length != 2)
        return;
      double width = int.Parse(sizeParts[0].Trim());
      double height = int.Parse(sizeParts[1].Trim());
      if (this.navigatorControl.FrameRect == System.Windows.Rect.Empty)
        return;
      double x = this.navigatorControl.FrameLimitationRect.Left + (this.navigatorControl.FrameLimitationRect.Width - width) / 2.0;
      double y = this.navigatorControl.FrameLimitationRect.Top + (this.navigatorControl.FrameLimitationRect.Height - height) / 2.0;
      this.navigatorControl.FrameRect = new System.Windows.Rect(x, y, width, height);
    }

    private void MaximizeButton_Click(object sender, RoutedEventArgs e)
    {
      System.Windows.Rect frameLimitationRect = this.navigatorControl.FrameLimitationRect;
      this.navigatorControl.FrameRect = new System.Windows.Rect(frameLimitationRect.Left, frameLimitationRect.Top, frameLimitationRect.Width, frameLimitationRect.Height);
    }

    private void CenterButton_Click(object sender, RoutedEventArgs e)
    {
      System.Windows.Rect frameLimitationRect = this.navigatorControl.FrameLimitationRect;
      System.Windows.Rect frameRect = this.navigatorControl.FrameRect;
      double x = (frameLimitationRect.Width - frameRect.Width) / 2.0;
      double y = (frameLimitationRect.Height - frameRect.Height) / 2.0;
      this.navigatorControl.FrameRect = new System.Windows.Rect(frameLimitationRect.Left + x, frameLimitationRect.Top + y, frameRect.Width, frameRect.Height);
    }

    private void NavigatorControl_FrameRectChanged(object sender, RoutedEventArgs e)
    {
      if (this.navigatorControl.FrameRect != System.Windows.Rect.Empty)
      {
        this.SpinBoxRectangleWidth.IsEnabled = true;
        this.SpinBoxRectangleHeight.IsEnabled = true;
        this.SpinBoxRectangleOffsetX.IsEnabled = true;
        this.SpinBoxRectangleOffsetY.IsEnabled = true;
      }
      else
      {
        this.SpinBoxRectangleWidth.IsEnabled = false;
        this.SpinBoxRectangleHeight.IsEnabled = false;
        this.SpinBoxRectangleOffsetX.IsEnabled = false;
        this.SpinBoxRectangleOffsetY.IsEnabled = false;
        this.SpinBoxRectangleWidth.Value = 0.0;
        this.SpinBoxRectangleHeight.Value = 0.0;
        this.SpinBoxRectangleOffsetX.Value = 0.0;
        this.SpinBoxRectangleOffsetY.Value = 0.0;
      }
    }

    private void BindPredefinedFrames()
    {
      CameraViewModel dataContext = this.DataContext as CameraViewModel;
      if (dataContext != null && dataContext.PredefinedFrameItems.Count > 0)
      {
        Binding sizesBinding = new Binding("PredefinedFrameItems");
        sizesBinding.Source = dataContext;
        sizesBinding.Converter = new MaxFrameRectToPredefinedSizesConverter();
        this.contextMenuSizes.SetBinding(ItemsControl.ItemsSourceProperty, sizesBinding);
      }
      else
      {
        Binding sizesBinding = new Binding("FrameMaxSelectionRect.Size");
        sizesBinding.Source = this;
        sizesBinding.Converter = new MaxFrameRectToPredefinedSizesConverter();
        this.contextMenuSizes.SetBinding(ItemsControl.ItemsSourceProperty, sizesBinding);
      }
    }

    private void CameraAcquisitionROIControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if (this.cameraViewModel != null)
        this.cameraViewModel.PropertyChanged -= new PropertyChangedEventHandler(this.CameraViewModel_PropertyChanged);
      this.cameraViewModel = this.DataContext as CameraViewModel;
      this.BindPredefinedFrames();
      if (this.cameraViewModel == null)
        return;
      this.cameraViewModel.PropertyChanged += new PropertyChangedEventHandler(this.CameraViewModel_PropertyChanged);
    }

    private void CameraViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (!(e.PropertyName == "Device"))
        return;
      this.BindPredefinedFrames();
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      this.DataContextChanged -= new DependencyPropertyChangedEventHandler(this.CameraAcquisitionROIControl_DataContextChanged);
      this.DataContextChanged += new DependencyPropertyChangedEventHandler(this.CameraAcquisitionROIControl_DataContextChanged);
      this.navigatorControl.FrameRectChanged -= new RoutedEventHandler(this.NavigatorControl_FrameRectChanged);
      this.navigatorControl.FrameRectChanged += new RoutedEventHandler(this.NavigatorControl_FrameRectChanged);
      this.CameraAcquisitionROIControl_DataContextChanged(this, new DependencyPropertyChangedEventArgs());
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
      this.DataContextChanged -= new DependencyPropertyChangedEventHandler(this.CameraAcquisitionROIControl_DataContextChanged);
      this.navigatorControl.FrameRectChanged -= new RoutedEventHandler(this.NavigatorControl_FrameRectChanged);
      if (this.cameraViewModel == null)
        return;
      this.cameraViewModel.PropertyChanged -= new PropertyChangedEventHandler(this.CameraViewModel_PropertyChanged);
    }

    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    [DebuggerNonUserCode]
    public void InitializeComponent()
    {
      if (this._contentLoaded)
        return;
      this._contentLoaded = true;
      System.Windows.Application.LoadComponent((object) this, new Uri("/Zenlelio.Micro.Devices.GUI;component/devices/cameras/controls/cameraacquisitionroicontrol.xaml", UriKind.Relative));
    }

    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [DebuggerNonUserCode]
    void IComponentConnector.Connect(int connectionId, object target)
    {
      switch (connectionId)
      {
        case 1:
          this.ROIControl = (CameraAcquisitionROIControl) target;
          this.ROIControl.Unloaded += new RoutedEventHandler(this.OnUnloaded);
          break;
        case 2:
          this.panel = (StackPanel) target;
          break;
        case 3:
          ((CommandBinding) target).Executed += new ExecutedRoutedEventHandler(this.RoutedCommandExecuted);
          break;
        case 4:
          ((CommandBinding) target).Executed += new ExecutedRoutedEventHandler(this.RoutedCommandExecuted);
          break;
        case 5:
          this.navigatorControl = (NavigatorControl) target;
          break;
        case 6:
          this.MaximizeButton = (Button) target;
          this.MaximizeButton.Click += new RoutedEventHandler(this.MaximizeButton_Click);
          break;
        case 7:
          this.CenterButton = (Button) target;
          this.CenterButton.Click += new RoutedEventHandler(this.CenterButton_Click);
          break;
        case 8:
          this.SpinBoxRectangleWidth = (SpinTextBox) target;
          break;
        case 9:
          this.SpinBoxRectangleHeight = (SpinTextBox) target;
          break;
        case 10:
          this.contextMenuSizes = (ContextMenu) target;
          this.contextMenuSizes.AddHandler(MenuItem.ClickEvent, new RoutedEventHandler(this.ContextMenu_Click));
          break;
        case 11:
          this.SpinBoxRectangleOffsetX = (SpinTextBox) target;
          break;
        case 12:
          this.SpinBoxRectangleOffsetY = (SpinTextBox) target;
          break;
        default:
          this._contentLoaded = true;
          break;
      }
    }
  }
}
