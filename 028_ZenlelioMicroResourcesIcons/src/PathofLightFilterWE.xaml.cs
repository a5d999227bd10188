using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
	/// <summary>
	/// Interaction logic for PathofLightFilterWE.xam
	/// </summary>
	public partial class PathofLightFilterWE
	{
		/// <summary>
		/// Base type is set in XAML; InitializeComponent loads the filter icon.
		/// </summary>
		public PathofLightFilterWE()
		{
			this.InitializeComponent();
		}
	}
}
