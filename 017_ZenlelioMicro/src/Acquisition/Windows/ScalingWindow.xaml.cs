/*
 * Shows a scaling window whose only behaviour of its own is closing on Escape, after the base
 * Window key handling has run.
 */
using System.Windows;
using System.Windows.Input;

using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition.Windows
{
    /// <summary>
    /// Interaction logic for ScalingWindow.xaml
    /// </summary>
    [WindowAttribute("Scaling", false)]
    public partial class ScalingWindow : Window
    {
        #region Constructors & Finalizer

        /// <summary>
        /// Constructor.
        /// </summary>
        public ScalingWindow()
        {
            this.InitializeComponent();
        }

        #endregion Constructors & Finalizer

        #region Methods

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        #endregion Methods
    }
}
