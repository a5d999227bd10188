/*
 * Loads the XAML-defined content of an input form control in its constructor, with no further
 * logic.
 */
namespace Zenlelio.Micro.Controls
{
	using System.Windows;
	using System.Windows.Controls;
	using Zenlelio.Micro.CoreControls;
	using Zenlelio.Micro.ViewModels;

	public partial class InputFormControl : ExtendedUserControl
	{
		public InputFormControl()
		{
			this.InitializeComponent();
		}
	}
}
