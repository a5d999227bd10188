/*
 * Viewbox icon built from its XAML markup. After the base class handles any dependency property
 * change, it passes both the change and itself to IconEventHandler.OnPropertyChanged.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons {
  /// <summary>
  /// Interaktionslogik für Lambda.xaml
  /// </summary>
  public partial class Lambda : Viewbox {
    public Lambda() {
      InitializeComponent();
    }
    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e) {
      base.OnPropertyChanged(e);
      Zenlelio.Micro.Resources.IconEventHandler.OnPropertyChanged(this, e);
    }
  }
}
