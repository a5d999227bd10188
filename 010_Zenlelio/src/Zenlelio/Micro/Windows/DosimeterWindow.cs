/*
 * Bare window tagged with WindowAttribute under "Dosimeter"; it only loads its XAML.
 */
using System.Windows;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Windows
{
    [WindowAttribute("Dosimeter", false)]
    public partial class DosimeterWindow : Window
    {
        public DosimeterWindow()
        {
            InitializeComponent();
        }
    }
}
