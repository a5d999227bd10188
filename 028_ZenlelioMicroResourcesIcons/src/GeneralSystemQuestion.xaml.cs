/*
 * Constructs a ContentControl whose visual content comes entirely from its XAML markup, loaded by
 * InitializeComponent, with no extra logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    /// <summary>
    /// Interaction logic for GeneralSystemQuestion.xaml
    /// </summary>
    public partial class GeneralSystemQuestion : ContentControl
    {
        #region constructor

        public GeneralSystemQuestion()
        {
            InitializeComponent();
        }

        #endregion
    }
}
