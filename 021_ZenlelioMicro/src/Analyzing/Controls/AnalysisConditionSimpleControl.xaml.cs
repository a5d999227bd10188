/*
 * Editor for simple analysis conditions, loaded only from its XAML. Its attribute ties it to
 * AnalysisConditionSimple under the key ConditionSimple, so AnalysisConditionTemplateSelector can
 * build it for such a condition.
 */
#region Using directives

using System.Windows; 

using Zenlelio.Micro.CoreControls; 
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Analyzing.Parameters;

#endregion // Using directives

namespace Zenlelio.Micro.Analyzing.Controls
{
	/// <summary>
	/// Interaction logic for AnalysisConditionSimpleControl.xaml  
	/// </summary>
	[AnalysisConditionControl("ConditionSimple", typeof(AnalysisConditionSimple), typeof(AnalysisConditionSimpleControl))]
	public partial class AnalysisConditionSimpleControl : ExtendedUserControl
	{
		#region Initialization

		public AnalysisConditionSimpleControl() 
		{
			InitializeComponent();
		}

		#endregion // Initialization
	}
}
