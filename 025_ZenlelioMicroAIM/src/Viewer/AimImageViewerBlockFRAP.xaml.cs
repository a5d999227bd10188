/*
 * UserControl with no code-behind logic; its constructor just loads its XAML.
 */
namespace Zenlelio.Micro.AIM.Viewer;

using System.Windows;
using System.Windows.Controls;

using Zenlelio.Micro.Controls;

public partial class AimImageViewerBlockFRAP : UserControl
{
    public AimImageViewerBlockFRAP()
    {
        InitializeComponent();
    }
}
