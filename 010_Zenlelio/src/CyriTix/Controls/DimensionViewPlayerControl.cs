/*
 * A user control that holds only its markup, with no code-side behaviour.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyriTix.Controls
{
	public partial class DimensionViewPlayerControl : UserControl
	{
		public DimensionViewPlayerControl()
		{
			this.InitializeComponent();
		}


	}
}
