/*
 * Code-behind for the file-browser gallery control; the constructor only loads its XAML content.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.AIM.Viewer
{
	/// <summary>
	/// Interaction logic for FileBrowserGallery.xaml
	/// </summary>
	public partial class AimImageViewerFileBrowserGallery : UserControl
	{
		public AimImageViewerFileBrowserGallery()
		{
			this.InitializeComponent();
		}
	}
}
