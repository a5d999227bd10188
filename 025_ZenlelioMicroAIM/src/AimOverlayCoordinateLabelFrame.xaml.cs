/*
 * UserControl with no code-behind behaviour; its constructor only loads the XAML layout, which the
 * overlay coordinate label dialog creator places inside its window.
 */
namespace Zenlelio.Micro.AIM;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using Zenlelio.Micro.App;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Interface;
using Zenlelio.Micro.Resources.Icons;
using Zenlelio.Micro.Utilities;

public partial class AimOverlayCoordinateLabelFrame : UserControl
{
    public AimOverlayCoordinateLabelFrame()
    {
        InitializeComponent();        
    }
}
