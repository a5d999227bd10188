namespace Zenlelio.Micro.AIM.Viewer
{
	/// <summary>
	/// Interaction logic for FcsCorrelationViewOptionControl.xaml
	/// </summary>
	public partial class AimFcsCorrelationViewOptionControl : System.Windows.Controls.UserControl
	{
		/// <summary>
		/// Option controls are defined only in the XAML.
		/// </summary>
		public AimFcsCorrelationViewOptionControl()
		{			
			this.InitializeComponent();
		}
	}
}
