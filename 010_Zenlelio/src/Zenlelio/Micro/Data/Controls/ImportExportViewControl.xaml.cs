/*
 * Code-behind for the import/export filter options; its only logic ties the data source filter box
 * to the table filter box.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Data.Views;
using Zenlelio.Micro.Data;
using Zenlelio.Micro;
 
namespace Zenlelio.Micro.Data.Controls
{
  /// <summary>
  /// Interaction logic for ImportExportViewControl.xaml
  /// </summary>
  public partial class ImportExportViewControl : ExtendedUserControl
  {
    #region Constructors

    public ImportExportViewControl()
    {
      InitializeComponent();
    }

    #endregion

    /// <summary>
    /// Unchecking the table filter also clears the data source filter, and checking the table box
    /// again does not restore it.
    /// </summary>
    private void TblFilterChckBox_Unchecked(object sender, RoutedEventArgs e)
    {
      if (this.dataSrcFilterChckBox.IsChecked==true)
      {
        this.dataSrcFilterChckBox.IsChecked = false;
      }      
    }
  }
}
