/*
 * Hosts the error-testing panel from its XAML, with no logic beyond loading that markup.
 */
using System.Windows;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Processing.ViewModels;

namespace Zenlelio.Micro.Processing.Controls
{
	public partial class ErrorTesterControl : ExtendedUserControl
	{
		#region Constructors (1) 

		public ErrorTesterControl()
		{
			InitializeComponent();
		}

		#endregion Constructors 
	}
}
