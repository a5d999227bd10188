/*
 * Code-behind for the axis style panel: it loads its XAML layout and, when Enter is pressed in the
 * caption box, raises a CaptionChange notification on the chart's active axis view model.
 */
using System.Windows.Input;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Data.Views;

namespace Zenlelio.Micro.Data.Controls
{
	/// <summary>
	/// Interaktionslogik für YAxisStyleViewControl.xaml
	/// </summary>
	public partial class YAxisStyleViewControl : ExtendedUserControl
	{
		public YAxisStyleViewControl()
		{
			this.InitializeComponent();

		}

		private void AxisCaptionText_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Only Return triggers the notification; other keys pass through without any action.
			if( this.DataContext!=null && (e.Key).Equals(Key.Return))
			{
				// Nothing is raised when no axis is active.
				if((this.DataContext as ChartViewModel).ActiveAxisViewModel != null)
				{
					(this.DataContext as ChartViewModel).ActiveAxisViewModel.RaisePropertyChanged("CaptionChange");
				}
			}
		}
	}
}
