/*
 * Editor for interactive region-edit parameters. Its attribute ties it to
 * AnalysisInteractiveParameterEdit under the key RegionEdit, which lets
 * AnalysisInteractiveParameterTemplateSelector build it. It also implements INotifyPropertyChanged
 * through OnPropertyChanged.
 */
#region Using directives

using System.ComponentModel;
using System.Windows;

using Zenlelio.Micro.Analyzing.Parameters;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Reflection;

#endregion // Using directives

namespace Zenlelio.Micro.Analyzing.Controls
{
	/// <summary>
	/// Interaction logic for AnalysisInteractiveParameterEditControl.xaml  
	/// </summary>
	[AnalysisInteractiveParameterControl("RegionEdit", typeof(AnalysisInteractiveParameterEdit), typeof(AnalysisInteractiveParameterEditControl))]
	public partial class AnalysisInteractiveParameterEditControl : ExtendedUserControl, INotifyPropertyChanged
    {
        #region Initialization

        public AnalysisInteractiveParameterEditControl() 
        {
            InitializeComponent();
        }

		#endregion // Initialization

		#region Events

		public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name. When there are no subscribers it does
        /// nothing.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

		#endregion // Events
	}
}
