using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
	/// <summary>
	/// Interaction logic for MiscellaneousDyeDatabase.xam
	/// </summary>
	public partial class MiscellaneousDyeDatabase : ContentControl
	{
		/// <summary>
		/// InitializeComponent loads this icon's vector drawing from the XAML file.
		/// </summary>
		public MiscellaneousDyeDatabase()
		{
			this.InitializeComponent();
		}
	}
}
