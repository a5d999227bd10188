/*
 * Icon user control whose constructor only builds its content from its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
	//Interaction logic for PathofLightSpecimen.xam
	public partial class PathofLightSpecimen : UserControl
	{
		public PathofLightSpecimen()
		{
			this.InitializeComponent();
		}
	}
}
