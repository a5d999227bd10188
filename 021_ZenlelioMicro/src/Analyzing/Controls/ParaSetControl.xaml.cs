/*
 * Empty parameter panel: the constructor only loads its XAML, a blank grid.
 */
using System.Windows;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Analyzing.Controls
{
    public partial class ParaSetControl : ExtendedUserControl
    {
        public ParaSetControl()
        {
            // Required to initialize variables
            InitializeComponent();
        }
    }
}
