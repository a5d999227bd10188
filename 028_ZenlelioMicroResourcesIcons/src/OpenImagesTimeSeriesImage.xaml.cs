/*
 * User control whose visuals are loaded from its paired XAML markup by InitializeComponent;
 * code-behind adds nothing else.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;
using Zenlelio.Micro.Resources.Icons;

namespace Zenlelio.Micro.Resources.Icons {
  /// <summary>
  /// Interaktionslogik für OpenImagesTimeSeriesImage.xaml
  /// </summary>
  public partial class OpenImagesTimeSeriesImage : UserControl
  {
    public OpenImagesTimeSeriesImage()
    {
      InitializeComponent();
    }
  }
}
