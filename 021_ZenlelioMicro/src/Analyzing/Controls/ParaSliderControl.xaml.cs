/*
 * Empty slider panel: the constructor only loads its XAML, which holds a blank grid.
 */
using System.Windows;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Analyzing.Controls
{
    public partial class ParaSliderControl : ExtendedUserControl
    {
        public ParaSliderControl()
        {
            // Required to initialize variables
            InitializeComponent();
        }
    }
}
