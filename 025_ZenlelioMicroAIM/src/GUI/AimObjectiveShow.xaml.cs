/*
 * Plain UserControl whose constructor only loads its XAML layout.
 */
namespace Zenlelio.Micro.AIM.GUI;

using System.Windows;
using System.Windows.Controls;

public partial class AimObjectiveShow : UserControl
{
    public AimObjectiveShow() {
        InitializeComponent();
    }
}
