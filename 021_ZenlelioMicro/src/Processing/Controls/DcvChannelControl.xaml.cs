/*
 * Hosts the deconvolution channel's settings and exposes its convergence graph canvas so other
 * code can draw on it.
 */
using System.Windows.Controls;

using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Processing.Controls
{
	/// <summary>
	/// Interaction with DcvChannelControl.xaml
	/// </summary>
	public partial class DcvChannelControl : ExtendedUserControl
	{
		public DcvChannelControl()
		{
			InitializeComponent();
		}

		public Canvas ConvergenceGraph
		{
			get { return convergenceGraph; }
		}
	}
}
