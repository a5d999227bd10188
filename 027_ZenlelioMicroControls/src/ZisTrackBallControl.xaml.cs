/*
 * A Thumb-derived control whose appearance is defined in its XAML. The constructor only loads that
 * markup; dragging support comes from the Thumb base class.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;

using Zenlelio.Micro.UI;
using Zenlelio.Micro;
using Zenlelio.Micro.Resources;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Controls;

namespace Zenlelio.Micro.Controls
{
	/// <summary>
	/// ZisTrackBallControl.xaml 的交互逻辑
	/// </summary>
	public partial class ZisTrackBallControl : Thumb
	{
		public ZisTrackBallControl()
			:base()
		{
			InitializeComponent();
		}
	}
}
