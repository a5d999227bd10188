/*
 * Code-behind that only loads its XAML, which holds an empty grid.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Controls
{
  public partial class ExemlDataSetControl : ExtendedUserControl
  {
    public ExemlDataSetControl()
    {
      InitializeComponent();
    }
  }
}
