/*
 * Hosts the scale-bar panel declared in its XAML; it sets no DataContext, so it uses the one it
 * inherits.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Processing.ViewModels;

namespace Zenlelio.Micro.Processing.Controls
{
	public partial class DrawScaleBarIntoImageControl
	{
		#region Constructors (1) 

		public DrawScaleBarIntoImageControl()
		{
			InitializeComponent();
		}

		#endregion Constructors 
	}
}
