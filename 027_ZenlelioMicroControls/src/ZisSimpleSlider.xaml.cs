/*
 * A Slider whose look comes from its XAML; the constructor only loads that markup through
 * InitializeComponent.
 */
using System.Windows;

using System.Windows.Controls;
using System.Windows.Threading;

namespace Zenlelio.Micro.Controls
{
	/// <summary>
	/// ZisSimpleSlider.xaml 的交互逻辑
	/// </summary>
	public partial class ZisSimpleSlider : Slider
	{
		public ZisSimpleSlider()
			: base()
		{
			InitializeComponent();


		}
		 
	}

}
