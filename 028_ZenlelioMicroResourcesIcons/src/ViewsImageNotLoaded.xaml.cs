/*
 * Class built from its markup whose left and right drawing-group getters both return null, so
 * callers must handle a null DrawingGroup.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace Zenlelio.Micro.Resources.Icons
{
	/// <summary>
	/// Interaction logic for ViewsImageNotLoaded.xam
	/// </summary>
    public partial class ViewsImageNotLoaded
	{
		public ViewsImageNotLoaded()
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
