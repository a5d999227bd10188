/*
 * Icon user control that builds its content from markup and adds a bool IsOn dependency property.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
	//Interaction logic for PathofLightLampHalogen.xam
	public partial class PathofLightLampHalogen : UserControl
	{
		public PathofLightLampHalogen()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// IsOn defaults to false, and with no change callback, setting it runs no code in this
		/// class.
		/// </summary>
		public static readonly DependencyProperty IsOnProperty = DependencyProperty.Register("IsOn", typeof(bool), typeof(PathofLightLampHalogen), new UIPropertyMetadata(false));

		public bool IsOn
		{
		    get { return (bool)GetValue(IsOnProperty); }
		    set { SetValue(IsOnProperty, value); }
		}
	}
}
