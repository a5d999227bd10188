/*
 * Plain UserControl; the constructor just loads its XAML layout.
 */
namespace Zenlelio.Micro.AIM.GUI;

using System.Windows.Controls;

public partial class AimProcessingFuncSubset : UserControl
{
	public AimProcessingFuncSubset() {
		InitializeComponent();
	}
}
