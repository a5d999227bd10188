/*
 * Parameter list panel holding a single ListView; the code-behind only loads the markup.
 */
using System.Windows.Controls;
using Zenlelio.Micro.Application;

namespace Zenlelio.Micro.Controls
{
    public partial class ParameterInfoCollectionControl : UserControl
    {
        public ParameterInfoCollectionControl()
        {
            InitializeComponent();
        }
    }
}
