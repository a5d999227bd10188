/*
 * Gives MainWindow, a WPF Window, empty hooks before and after InitializeComponent, so component
 * setup runs with no extra steps; warning 1591 is disabled within the namespace.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;

namespace Zenlelio.Micro.Application
{
    #pragma warning disable 1591

    public partial class MainWindow : Window
	{
        partial void PrecedeInitializeComponent()
        {
           
        }

        partial void SucceedInitializeComponent()
        {
           
        }
	}

    #pragma warning restore 1591
}
