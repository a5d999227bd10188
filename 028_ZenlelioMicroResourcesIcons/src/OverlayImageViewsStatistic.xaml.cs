/*
 * Content control built from its markup whose two drawing-group getters both return null, so any
 * caller gets no DrawingGroup from either side.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace Zenlelio.Micro.Resources.Icons
{
	/// <summary>
	/// Interaction logic for ViewsStatisticNotLoaded.xam
	/// </summary>
	public partial class ViewsStatisticNotLoaded : ContentControl
	{
		public ViewsStatisticNotLoaded()
		{
			this.InitializeComponent();
		}

		public DrawingGroup GetLeftImageDrawingGroup()
		{
            return null;
		}

		public DrawingGroup GetRightImageDrawingGroup()
		{
            return null;
        }
	}
}
