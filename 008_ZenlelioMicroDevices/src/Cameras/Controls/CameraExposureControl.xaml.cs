using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Reflection;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace Zenlelio.Micro.Devices.Cameras.Controls
{
  [SupportsAdvancedMode(true)]
  public class CameraExposureControl : ExtendedUserControl, IComponentConnector
  {
    internal StackPanel stackPanel1;
    internal CheckBox AutoLive;
    internal Button SetExposure;
    internal CheckBox checkBoxAutoExposureROI;
    private bool _contentLoaded;

    public CameraExposureControl()
    {
      this.InitializeComponent();
    }

    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    [DebuggerNonUserCode]
    public void InitializeComponent()
    {
      if (this._contentLoaded)
        return;
      this._contentLoaded = true;
      System.Windows.Application.LoadComponent((object) this, new Uri("/Zenlelio.Micro.Devices.GUI;component/devices/cameras/controls/cameraexposurecontrol.xaml", UriKind.Relative));
    }

    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    [DebuggerNonUserCode]
    internal Delegate _CreateDelegate(Type delegateType, string handler)
    {
      return Delegate.CreateDelegate(delegateType, (object) this, handler);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    void IComponentConnector.Connect(int connectionId, object target)
    {
      switch (connectionId)
      {
        case 1:
          this.stackPanel1 = (StackPanel) target;
          break;
        case 2:
          this.AutoLive = (CheckBox) target;
          break;
        case 3:
          ((CommandBinding) target).Executed += new ExecutedRoutedEventHandler(this.RoutedCommandExecuted);
          break;
        case 4:
          ((CommandBinding) target).Executed += new ExecutedRoutedEventHandler(this.RoutedCommandExecuted);
          break;
        case 5:
          this.SetExposure = (Button) target;
          break;
        case 6:
          this.checkBoxAutoExposureROI = (CheckBox) target;
          break;
        default:
          this._contentLoaded = true;
          break;
      }
    }
  }
}
