namespace Zenlelio.Micro.AIM;

using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Zenlelio.Micro.Utilities;

public partial class AimFileExportFrame : UserControl
{
    /// <summary>
    /// Export panel; no behaviour beyond loading its empty XAML.
    /// </summary>
    public AimFileExportFrame() {
        InitializeComponent();
    }

}
