/*
 * Icon content control that builds its content from markup and adds two dependency properties, a
 * ClippingPlaneMode and a Brush, each wrapped by a CLR property over GetValue and SetValue.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Zenlelio.Micro.Resources.Icons
{
	/// <summary>
	/// Interaction logic for MiscellaneousClippingPlaneYAxis.xam
	/// </summary>
	public partial class MiscellaneousClippingPlaneYAxis : ContentControl
	{
		public MiscellaneousClippingPlaneYAxis()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Registered with UIPropertyMetadata and no change callback, so an unset mode reads as
		/// ClippingPlaneMode.Position1.
		/// </summary>
		public static readonly DependencyProperty ClippingPlaneModeProperty =
			DependencyProperty.Register(
			"ClippingPlaneMode",
			typeof(ClippingPlaneMode),
			typeof(MiscellaneousClippingPlaneYAxis),
			new UIPropertyMetadata(ClippingPlaneMode.Position1));

		public ClippingPlaneMode ClippingPlaneMode
		{
			get { return (ClippingPlaneMode)GetValue(ClippingPlaneModeProperty); }
			set { SetValue(ClippingPlaneModeProperty, value); }
		}

		/// <summary>
		/// This default SolidColorBrush is created once when the type loads and is shared by every
		/// instance that leaves the property unset.
		/// </summary>
		public static readonly DependencyProperty ClippingPlaneBrushProperty =
			DependencyProperty.Register(
			"ClippingPlaneBrush",
			typeof(Brush),
			typeof(MiscellaneousClippingPlaneYAxis),
			new UIPropertyMetadata(
				new SolidColorBrush(Color.FromRgb(105, 175, 41))));

		public Brush ClippingPlaneBrush
		{
			get { return (Brush)GetValue(ClippingPlaneBrushProperty); }
			set { SetValue(ClippingPlaneBrushProperty, value); }
		}
	}
}
