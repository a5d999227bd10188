/*
 * Hosts a script editor tab control and hands it the application's Python scripter. Unlike the
 * other views, it uses itself as DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Analyzing.Parameters;
using Zenlelio.Micro.Analyzing.Script;
using Zenlelio.Micro.Analyzing.ViewModels;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Analyzing.Controls
{
    /// <summary>
    /// Interaction logic for CreateAnalyzerScriptControl.xaml
    /// </summary>
    public partial class CreateAnalyzerScriptControl : ExtendedUserControl
    {
        #region Methods

        /// <summary>
        /// The constructor.
        /// </summary>
        public CreateAnalyzerScriptControl()
        {
            // Set before InitializeComponent so the XAML bindings resolve against this control's
            // own properties from the start.
            this.DataContext = this;
            this.InitializeComponent();
        }

        /// <summary>
        /// The control loaded.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event argument.</param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on every Loaded; if the feature manager's scripter is not a PythonScripter, the
            // as-cast leaves the editor with null.
            this.scriptEditTabControl.PythonScripter = FeatureManager.Instance.Scripter as PythonScripter;
        }

        #endregion
    }
}
