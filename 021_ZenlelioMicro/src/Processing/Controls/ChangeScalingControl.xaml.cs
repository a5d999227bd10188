/*
 * Hosts the scaling panel declared in its XAML; the second constructor sets the given view model
 * as DataContext.
 */
using System.Windows;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Processing.ViewModels;

namespace Zenlelio.Micro.Processing.Controls
{
	public partial class ChangeScalingControl
	{
		#region Constructors (2) 

		public ChangeScalingControl()
		{
			InitializeComponent();
		}

		public ChangeScalingControl(ChangeScalingViewModel viewModel)
			: this()
		{
			DataContext = viewModel;
		}
		#endregion Constructors 
	}
}
