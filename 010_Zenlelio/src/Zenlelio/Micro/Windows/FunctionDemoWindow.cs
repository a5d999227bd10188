/*
 * Bare window tagged with WindowAttribute under "FunctionDemo"; it only loads its XAML.
 */
using System.Windows;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Windows
{
    [WindowAttribute("FunctionDemo", false)]
    public partial class FunctionDemoWindow : Window
    {
        public FunctionDemoWindow()
        {
            InitializeComponent();
        }
    }
}
