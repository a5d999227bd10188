/*
 * Code-behind for a parameter panel that carries the AnalysisInteractiveParameterControl attribute
 * with key Method1, pairing the AnalysisInteractiveParameterMethod1 type with this control. The
 * markup is an empty extended user control, so the class only loads it and offers a
 * PropertyChanged event.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;


using Zenlelio.Micro.CoreControls;

using Zenlelio.Micro.Analyzing.Apl;
using Zenlelio.Micro.Analyzing.Parameters;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Analyzing.ViewModels;

using Zenlelio.Micro.Reflection;

using CyriTix;

using Zenlelio.Micro.Controls;

namespace Zenlelio.Micro.Analyzing.Controls
{
  /// <summary>
  /// Interaction logic for AnalysisInteractiveParameterMethod1Control.xaml
  /// </summary>
  [AnalysisInteractiveParameterControl("Method1", typeof(AnalysisInteractiveParameterMethod1), typeof(AnalysisInteractiveParameterMethod1Control))]
  public partial class AnalysisInteractiveParameterMethod1Control : System.ComponentModel.INotifyPropertyChanged
  {
    public AnalysisInteractiveParameterMethod1Control()
    {
      InitializeComponent();
    }
    
    #region INotifyPropertyChanged Members
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// Does nothing when no handler is attached; otherwise the given name is passed unchanged to
    /// subscribers.
    /// </summary>
    protected void OnPropertyChanged(string name)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
      }
    }
    #endregion
  }
}
