/*
 * UserControl with no behaviour in code-behind beyond the constructor loading its XAML layout.
 */
namespace Zenlelio.Micro.AIM.Viewer;

using System.Windows;
using System.Windows.Controls;

using Zenlelio.Micro.Controls;

using Zenlelio.Micro.Utilities;

public partial class AimImageViewerBlockPseudo3d : System.Windows.Controls.UserControl
{
    public AimImageViewerBlockPseudo3d()
    {
        InitializeComponent();
    }
}
