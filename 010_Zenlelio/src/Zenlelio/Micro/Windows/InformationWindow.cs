/*
 * Bare window tagged with WindowAttribute under "Information"; it only loads its XAML.
 */
using System.Windows;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Windows
{
    [WindowAttribute("Information", true)]
    public partial class InformationWindow : Window
    {
        public InformationWindow()
        {
            InitializeComponent();
        }
    }
}
