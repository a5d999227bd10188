/*
 * Icon user control whose constructor only builds its content from the component's markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    //Interaction logic for PathofLightExpander.xam
	public partial class PathofLightExpander : UserControl
	{
		public PathofLightExpander()
		{
			this.InitializeComponent();
		}
	}
}
