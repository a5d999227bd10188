/*
 * Options panel with spin boxes for the column and row counts and a button for the spacing colour;
 * this code only builds it.
 */
using System.Windows;
using System.Windows.Controls;

using Zenlelio.Micro.CoreControls;
using CyriTix.ViewModels;

namespace CyriTix.Controls
{
    /// <summary>
    /// Interaction logic for MultiImageSplitDisplayOptionsControl.xaml
    /// </summary>
    public partial class MultiImageSplitDisplayOptionsControl : ExtendedUserControl
    {
        public MultiImageSplitDisplayOptionsControl()
        {
            InitializeComponent();
        }
    }
}
