/*
 * Builds its layout from XAML, a function parameter list above a column-selection button, and adds
 * no behavior of its own.
 */
namespace Zenlelio.Micro.Processing.Controls
{
    using System.Windows;

    using Zenlelio.Micro.CoreControls;

    /// <summary>
    /// Interaction logic for CalculateHistogramControl.xaml
    /// </summary>
    public partial class CalculateHistogramControl : ExtendedUserControl
    {
        #region Construction

        public CalculateHistogramControl()
        {
            InitializeComponent();
        }
        #endregion
    }

}
