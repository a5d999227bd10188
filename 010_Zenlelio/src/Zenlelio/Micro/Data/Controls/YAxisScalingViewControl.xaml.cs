/*
 * Code-behind for the vertical-axis scaling panel; it only loads its XAML layout and adds no logic
 * of its own.
 */
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Data.Controls
{
	/// <summary>
	/// Interaktionslogik für YAxisScalingViewControl.xaml
	/// </summary>
	public partial class YAxisScalingViewControl : ExtendedUserControl
	{
		public YAxisScalingViewControl()
		{
			this.InitializeComponent();
		}
	}
}
