/*
 * Hosts the parameter editors defined in its XAML and exposes one bindable flag, IsSetup, which
 * defaults to true.
 */
#region Using directives

using System.Windows;

using Zenlelio.Micro.Analyzing.Extra;
using Zenlelio.Micro.Analyzing.Parameters;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Reflection;

#endregion // Using directives

namespace Zenlelio.Micro.Analyzing.Controls
{
	/// <summary>
	/// Interaction logic for AnalysisParametersControl.xaml
	/// </summary>
    public partial class AnalysisParametersControl : ExtendedUserControl
	{
		#region Dependency properties

        /// <summary>
        /// Registered with a default of true, so IsSetup reads true until it is set or bound. The
        /// CLR property below only forwards to GetValue and SetValue.
        /// </summary>
        public static readonly DependencyProperty IsSetupProperty = DependencyProperty.Register("IsSetup", typeof(bool), typeof(AnalysisParametersControl), new PropertyMetadata(true));

        public bool IsSetup
        {
            get
            {
                return (bool)GetValue(IsSetupProperty);
            }
            set
            {
                SetValue(IsSetupProperty, value);
            }
        }

		#endregion // Dependency properties

        #region Initialization

		public AnalysisParametersControl() 
		{
			InitializeComponent();
		}

		#endregion // Initialization
	}
}
