/*
 * Code-behind for the grid display options user control; it only loads its markup through
 * InitializeComponent.
 */
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Interfaces;
using System.Windows;

namespace CyriTix.Controls
{
    public partial class GridDisplayOptionsControl : ExtendedUserControl
    {
        public GridDisplayOptionsControl()
        {
            InitializeComponent();
        }
    }
}
