namespace Zenlelio.Micro.Controls
{
  using System.Windows;
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for TabControlEx.xaml
  /// </summary>
  public partial class TabControlEx : TabControl
  {
    /// <summary>
    /// Adds no behaviour beyond the markup, which declares nothing extra.
    /// </summary>
    public TabControlEx()
    {
      this.InitializeComponent();      
    }
  }
}
