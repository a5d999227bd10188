/*
 * Turns clicks on the colocalization tool buttons into the matching operation on the
 * ImageColocalizationViewModel found in DataContext; with any other DataContext the clicks do
 * nothing.
 */
namespace CyriTix.Controls
{
  using System.Windows;
  using Zenlelio.Micro.CoreControls;
  using CyriTix.ViewModels;

  /// <summary>Interaction logic for ImageColocalizationToolsOptionsControl.xaml</summary>
  public partial class ImageColocalizationToolsOptionsControl : ExtendedUserControl
  {
    public ImageColocalizationToolsOptionsControl()
    {
      this.InitializeComponent();
    }

    /// <summary>
    /// Each button is compared separately, and since a sender is only one button, exactly one
    /// operation runs per click.
    /// </summary>
    private void Button_Click(object sender, RoutedEventArgs e)
    {
      ImageColocalizationViewModel viewer = this.DataContext as ImageColocalizationViewModel;

      if (viewer != null)
      {
        if (sender.Equals(this.cutMaskButton))
        {
          viewer.CreateCutMask();
        }

        if (sender.Equals(this.scatterPlotButton))
        {
          viewer.ExtractScatterPlot();
        }

        if (sender.Equals(this.tableButton))
        {
          viewer.ExtractTable();
        }

        if (sender.Equals(this.costes))
        {
          viewer.UpdateAutoThreshold();
        }
      }
    }
  }
}
