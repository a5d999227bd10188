/*
 * Keeps the 2.5D view options panel in step with its Image2_5dViewModel. Once loaded, the control
 * listens to the view model's PropertyChanged. Whenever one of the four display modes (profiles,
 * grid, filled, surface) is switched on, it switches the other three off. It then shows the
 * settings that mode uses: the palette option, side faces, and the grid distance label and slider.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using HelixToolkit.Wpf;
using Zenlelio.Micro.CoreControls;
using CyriTix.ViewModels;
using Zenlelio.Micro.Application;


namespace CyriTix.Controls
{
	public partial class Image2_5dViewOptionsControl : ExtendedUserControl
	{

		public Image2_5dViewOptionsControl()
		{
			InitializeComponent();
			this.Unloaded += Image2_5dViewOptionsControl_Unloaded;
		}

		private void Image2_5dViewOptionsControl_Unloaded(object sender, RoutedEventArgs e)
		{
			Image2_5dViewModel theModel = this.DataContext as Image2_5dViewModel;
			if (theModel != null)
				theModel.PropertyChanged -= new PropertyChangedEventHandler(Image2_5dViewOptionsControl_PropertyChanged);
		}

        
		/// <summary>
		/// Subscribes only if the DataContext is already an Image2_5dViewModel when Loaded fires. A
		/// view model assigned later is never listened to.
		/// </summary>
		private void ExtendedUserControl_Loaded(object sender, RoutedEventArgs e)
		{
			if (this.DataContext != null)
			{
				Image2_5dViewModel theModel = this.DataContext as Image2_5dViewModel;
				if (theModel != null)
				{
					theModel.PropertyChanged -= new PropertyChangedEventHandler(Image2_5dViewOptionsControl_PropertyChanged);
					theModel.PropertyChanged += new PropertyChangedEventHandler(Image2_5dViewOptionsControl_PropertyChanged);
				}
			}
		}

		/// <summary>
		/// Each branch acts only when its flag becomes true. Turning a mode off changes neither the
		/// other flags nor the visible settings, so nothing here forces one mode to stay on. If the
		/// resets below raise notifications, they re-enter this handler but fall through, because
		/// each reset value is false.
		/// </summary>
		void Image2_5dViewOptionsControl_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName.Equals("IsProfilesEnabled"))
			{
				if ((this.DataContext as Image2_5dViewModel).IsProfilesEnabled == true)
				{
                    usePallete.IsEnabled = true;
					(this.DataContext as Image2_5dViewModel).IsGridViewEnabled = false;
					(this.DataContext as Image2_5dViewModel).IsFilledEnabled = false;
					(this.DataContext as Image2_5dViewModel).IsSurfaceEnabled = false;

					// Profiles mode keeps the palette available, hides side faces and shows the
					// grid distance slider. GridDistanceSlider2 stays hidden here, as in every
					// mode.
					this.showSideFaces.Visibility = System.Windows.Visibility.Hidden;
					this.LabelGridDistance.Visibility = System.Windows.Visibility.Visible;
					this.GridDistanceSlider.Visibility = System.Windows.Visibility.Visible;
					this.GridDistanceSlider2.Visibility = System.Windows.Visibility.Hidden;
				}
			}

			if (e.PropertyName.Equals("IsGridViewEnabled"))
			{
				if ((this.DataContext as Image2_5dViewModel).IsGridViewEnabled == true)
				{
                    // Grid mode is the only mode that disables the palette option.
                    usePallete.IsEnabled = false;
					(this.DataContext as Image2_5dViewModel).IsProfilesEnabled = false;
					(this.DataContext as Image2_5dViewModel).IsFilledEnabled = false;
					(this.DataContext as Image2_5dViewModel).IsSurfaceEnabled = false;

					this.showSideFaces.Visibility = System.Windows.Visibility.Hidden;
					this.LabelGridDistance.Visibility = System.Windows.Visibility.Visible;
					this.GridDistanceSlider.Visibility = System.Windows.Visibility.Visible;
					this.GridDistanceSlider2.Visibility = System.Windows.Visibility.Hidden;
				}
			}

			if (e.PropertyName.Equals("IsFilledEnabled"))
			{
				if ((this.DataContext as Image2_5dViewModel).IsFilledEnabled == true)
				{
					this.usePallete.IsEnabled = true;
					(this.DataContext as Image2_5dViewModel).IsProfilesEnabled = false;
					(this.DataContext as Image2_5dViewModel).IsGridViewEnabled = false;
					(this.DataContext as Image2_5dViewModel).IsSurfaceEnabled = false;

					this.showSideFaces.Visibility = System.Windows.Visibility.Hidden;
					// Filled mode hides all the grid distance controls and side faces, leaving
					// only the palette option.
					this.LabelGridDistance.Visibility = System.Windows.Visibility.Hidden;
					this.GridDistanceSlider.Visibility = System.Windows.Visibility.Hidden;
					this.GridDistanceSlider2.Visibility = System.Windows.Visibility.Hidden;
				}
			}

			if (e.PropertyName.Equals("IsSurfaceEnabled"))
			{
				if ((this.DataContext as Image2_5dViewModel).IsSurfaceEnabled == true)
				{
                    usePallete.IsEnabled = true;
					(this.DataContext as Image2_5dViewModel).IsProfilesEnabled = false;
					(this.DataContext as Image2_5dViewModel).IsGridViewEnabled = false;
					(this.DataContext as Image2_5dViewModel).IsFilledEnabled = false;

					// Surface mode is the only mode that shows the side-faces option, along with
					// the grid distance slider.
					this.showSideFaces.Visibility = System.Windows.Visibility.Visible;
					this.LabelGridDistance.Visibility = System.Windows.Visibility.Visible;
					this.GridDistanceSlider.Visibility = System.Windows.Visibility.Visible;
					this.GridDistanceSlider2.Visibility = System.Windows.Visibility.Hidden;
				}
			}
		}

	}

}
