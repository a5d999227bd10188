/*
 * Code-behind that only loads the XAML, which places the function parameter list above a column
 * selection button.
 */
using Zenlelio.Micro.CoreControls;
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Processing.Controls 
{
	/// <summary>
	/// Interaction logic for TransposeTableControl.xaml
	/// </summary>
	public partial class TransposeTableControl : ExtendedUserControl
	{
		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		public TransposeTableControl()
		{
			InitializeComponent();
		}

		#endregion

	}
}
