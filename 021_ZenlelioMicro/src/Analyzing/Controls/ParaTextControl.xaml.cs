/*
 * Empty text panel: the constructor only loads its XAML, a blank grid.
 */
using System.Windows;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Analyzing.Controls
{
    public partial class ParaTextControl : ExtendedUserControl
    {
        public ParaTextControl()
        {
            // Required to initialize variables
            InitializeComponent();
        }
    }
}
