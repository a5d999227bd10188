/*
 * Loads a markup layout with a min/max text block, two text boxes for the lower and upper values
 * and a reset button. The code-behind adds only the Initialized handler that the markup names.
 */
using System;
using System.Windows.Controls;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.CoreControls;
using System.Windows;

namespace Zenlelio.Micro.Analyzing.Controls
{
    /// <summary>
    /// Interaction logic for FeatureRangeControl.xaml
    /// </summary>
    public partial class FeatureRangeControl : ExtendedUserControl
    {
        #region initalization code

        public FeatureRangeControl()
        {
            InitializeComponent();
        }
        #endregion initalization code


        /// <summary>
        /// This handler has to stay, even though it is empty, because the markup's Initialized
        /// attribute names it and the XAML will not compile without it.
        /// </summary>
        private void UserControl_Initialized(object sender, EventArgs e)
        {
        }
    }
}
