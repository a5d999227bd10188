/*
 * Code-behind for FcsPinholeAdjustControl, whose class name differs from the file name; the
 * constructor only runs InitializeComponent to load the XAML layout.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Resources.Icons;

namespace Zenlelio.Micro.AIM.GUI
{
    /// <summary>
    /// Interaction logic for FcsPinholeAdjustControl.xaml
    /// </summary>
    public partial class FcsPinholeAdjustControl : UserControl
    {
        public FcsPinholeAdjustControl()
        {
            InitializeComponent();
        }
    }
}
