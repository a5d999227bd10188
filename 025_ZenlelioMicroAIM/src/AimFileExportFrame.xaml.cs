namespace Zenlelio.Micro.AIM;

using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Zenlelio.Micro.Utilities;

public partial class AimFileExportFrame : UserControl
{
    /// <summary>
    /// Export panel; no behaviour beyond loading its XAML, which holds the AimFileExportControl.
    /// </summary>
    public AimFileExportFrame() {
        InitializeComponent();
    }

}
