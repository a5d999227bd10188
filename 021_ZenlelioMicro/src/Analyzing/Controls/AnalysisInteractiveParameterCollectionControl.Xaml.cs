/*
 * Code-behind for a user control whose markup holds one extended list box; the constructor only
 * loads that markup through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Analyzing.Controls
{
  /// <summary>
  /// Interaction logic for AnalysisInteractiveParameterCollectionControl.xaml
  /// </summary>
  public partial class AnalysisInteractiveParameterCollectionControl
  {
    
    public AnalysisInteractiveParameterCollectionControl()
      : base()
    {
      InitializeComponent();
    }
  }
}
