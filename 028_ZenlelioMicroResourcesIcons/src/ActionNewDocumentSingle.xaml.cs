/*
 * User control whose visuals come from its paired XAML markup via InitializeComponent; the
 * code-behind adds no state or behavior.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;
using Zenlelio.Micro.Resources.Icons;

namespace Zenlelio.Micro.Resources.Icons {
  /// <summary>
  /// Interaktionslogik für ActionNewDocumentSingle.xaml
  /// </summary>
  public partial class ActionNewDocumentSingle : UserControl
  {
    public ActionNewDocumentSingle()
    {
      InitializeComponent();
    }
  }
}
