/*
 * Window registered as SampleHolderTemplates with flag false; its constructor only loads XAML
 * containing an empty grid.
 */
namespace Zenlelio.Micro.Windows
{
	using System.Windows;
	using Zenlelio.Micro.Reflection;

	/// <summary>
	/// Interaction logic for SampleHolderTemplatesWindow.xaml
	/// </summary>
        [Zenlelio.Micro.Reflection.Window("SampleHolderTemplates", false)]
	public partial class SampleHolderTemplatesWindow : Window
	{
		public SampleHolderTemplatesWindow()
		{
			this.InitializeComponent();
		}
	}
}
