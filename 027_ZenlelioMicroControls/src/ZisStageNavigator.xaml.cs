using System.Windows;

using System.Windows.Input;
using System.Windows.Controls;
using Zenlelio.Micro;
using Zenlelio.Micro.Resources;
using System.Windows.Threading;

namespace Zenlelio.Micro.Controls
{
	/// <summary>
	/// ZisStageNavigator.xaml 的交互逻辑
	/// </summary>
	public partial class ZisStageNavigator : UserControl
	{
		/// <summary>
		/// Round pad of direction buttons that reports Angle, Speed and IsMoving for as long as a
		/// button is held.
		/// </summary>
		public ZisStageNavigator()
			: base()
		{
			InitializeComponent();
		}

		#region DependencyProperties

		/// <summary>
		/// Dependency property for speed
		/// </summary>
		public static readonly DependencyProperty SpeedProperty = DependencyProperty.Register
			("Speed"
			, typeof(double)
			, typeof(ZisStageNavigator)
			, new UIPropertyMetadata(0.0)
			);

		/// <summary>
		/// Dependency property for angle
		/// </summary>
		public static readonly DependencyProperty AngleProperty = DependencyProperty.Register
			("Angle"
			, typeof(double)
			, typeof(ZisStageNavigator)
			, new UIPropertyMetadata(0.0)
			);

		/// <summary>
		/// Dependency property for status
		/// </summary>
		public static readonly DependencyProperty IsMovingProperty = DependencyProperty.Register
			("IsMoving"
			, typeof(bool)
			, typeof(ZisStageNavigator)
			, new UIPropertyMetadata(false)
			);

		#endregion

		#region Properties

		/// <summary>
		/// The speed
		/// </summary>
		public double Speed
		{
			get
			{
				return (double)GetValue(SpeedProperty);
			}
			set
			{
				SetValue(SpeedProperty, value);
			}
		}

		/// <summary>
		/// The angle
		/// </summary>
		public double Angle
		{
			get
			{
				return (double)GetValue(AngleProperty);
			}
			set
			{
				SetValue(AngleProperty, value);
			}
		}

		/// <summary>
		/// is moving or not
		/// </summary>
		public bool IsMoving
		{
			get
			{
				return (bool)GetValue(IsMovingProperty);
			}
			set
			{
				SetValue(IsMovingProperty, value);
			}
		}

		#endregion

		#region Events

		/// <summary>
		/// On lost mouse capture - disable movement
		/// </summary>
		/// <param name="sender">the event caller</param>
		/// <param name="args">the event arguments</param>
		protected void OnLostFocus(object sender, RoutedEventArgs args)
		{
			// Losing mouse capture ends a press with no mouse-up on the button, so movement must
			// be stopped here as well.
			this.Speed = 0;
			this.IsMoving = false;
		}

		/// <summary>
		/// Click event on button - starts the movement
		/// </summary>
		/// <param name="sender">the event caller</param>
		/// <param name="args">the event arguments</param>
		protected void Click(object sender, RoutedEventArgs args)
		{
			// Only the pad buttons route here; any other sender type would throw on this cast.
			Button b = (Button)sender;
			string name = b.Name;

			double angle = 0.0;
			bool outter = false;
			bool valid = true;

			#region This

			// The button name carries the direction: the number is the angle in degrees, and a
			// trailing "o" marks the outer ring.
			switch (name)
			{
				case "b0o":
					outter = true;
					angle = 0;
					break;
				case "b0i":
					angle = 0;
					break;

				case "b45o":
					outter = true;
					angle = 45;
					break;
				case "b45i":
					angle = 45;
					break;

				case "b90o":
					outter = true;
					angle = 90;
					break;
				case "b90i":
					angle = 90;
					break;

				case "b135o":
					outter = true;
					angle = 135;
					break;
				case "b135i":
					angle = 135;
					break;

				case "b180o":
					outter = true;
					angle = 180;
					break;
				case "b180i":
					angle = 180;
					break;

				case "b225o":
					outter = true;
					angle = 225;
					break;
				case "b225i":
					angle = 225;
					break;

				case "b270o":
					outter = true;
					angle = 270;
					break;
				case "b270i":
					angle = 270;
					break;

				case "b315o":
					outter = true;
					angle = 315;
					break;
				case "b315i":
					angle = 315;
					break;

				// Unknown names leave every property unchanged.
				default:
					valid = false;
					break;
			}

			#endregion This

			if (valid)
			{
				// Outer ring moves at full speed and inner ring at half, e.g. "b90i" gives Angle
				// 90 and Speed 0.5.
				double speed = outter ? 1 : 0.5;

				// Angle and Speed are set before IsMoving so anything watching IsMoving reads the
				// new direction.
				this.Angle = angle;
				this.Speed = speed;
				this.IsMoving = true;
			}
		}

		/// <summary>
		/// Mouse up event on button - stops the movement
		/// </summary>
		/// <param name="sender">the event caller</param>
		/// <param name="args">the event arguments</param>
		protected void Up(object sender, RoutedEventArgs args)
		{
			// Releasing any pad button stops movement, whichever button was pressed.
			this.Speed = 0;
			this.IsMoving = false;
		}

		#endregion
	}
}
