using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Reflection;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using Zenlelio.Micro.Controls;

namespace Zenlelio.Micro.Devices.Cameras.Controls
{
  [SupportsAdvancedMode(true)]
  public class CameraControl : ExtendedUserControl, IComponentConnector
  {
    internal DataCategoryControl settingsFile_List;
    private bool _contentLoaded;

    public CameraControl()
    {
      this.InitializeComponent();
    }

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public void InitializeComponent()
    {
      if (this._contentLoaded)
        return;
      this._contentLoaded = true;
      System.Windows.Application.LoadComponent((object) this, new Uri("/Zenlelio.Micro.Devices.GUI;component/devices/cameras/controls/cameracontrol.xaml", UriKind.Relative));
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
          ((CommandBinding) target).Executed += new ExecutedRoutedEventHandler(this.RoutedCommandExecuted);
          break;
        case 2:
          ((CommandBinding) target).Executed += new ExecutedRoutedEventHandler(this.RoutedCommandExecuted);
          break;
        case 3:
          ((CommandBinding) target).Executed += new ExecutedRoutedEventHandler(this.RoutedCommandExecuted);
          break;
        case 4:
          this.settingsFile_List = (DataCategoryControl) target;
          break;
        default:
          this._contentLoaded = true;
          break;
      }
    }
  }
}
