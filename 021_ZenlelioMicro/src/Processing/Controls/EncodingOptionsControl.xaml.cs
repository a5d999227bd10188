/*
 * Plain user control whose markup is a single empty Grid; the constructor only loads that markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Zenlelio.Micro.Processing.Controls
{
	/// <summary>
	/// XAML logic for EncodingOptionsControl.xaml
	/// </summary>
	public partial class EncodingOptionsControl
		: UserControl
	{
		#region Constructors

		/// <summary>
		/// Create a new instance of encoding options control.
		/// </summary>
		public EncodingOptionsControl()
			: base()
		{
			// Loads the XAML content; it must run before any named element is used.
			InitializeComponent();
		}

		#endregion Constructors
	}
}
