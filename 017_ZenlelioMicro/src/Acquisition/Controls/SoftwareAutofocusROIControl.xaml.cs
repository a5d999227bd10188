/*
 * Supplies a value converter that scales a depth of focus by a multiplier given as the XAML
 * converter parameter, and a control whose context menu applies preset autofocus regions. The menu
 * handler reads the clicked item's text and writes a normalized rectangle to whichever of two
 * autofocus view models is the sender's data context.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Acquisition.Controls 
{ 
	/// <summary>
	/// Converter which calculates the search range based on deoth of focus and an multiplier (in the converter parameters in xaml).
	/// 
	/// (Mtb applications define the DoF multiplier in the defaults config and can be changed via the software autofocus settings).
	/// </summary>
	public class DepthOfFocusToSearchRangeConverter : System.Windows.Data.IValueConverter 
	{ 
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) 
		{
			double DoF  = (double)value;
			// The parameter string is parsed with the current thread culture; for example, a depth
			// of focus of 2.5 with parameter "4" returns 10.0.
			double mult = double.Parse(parameter as string);

			return (mult * DoF);
		}

		// ConvertBack currently not implemented
		public object ConvertBack(Object value,Type targetType,object parameter,CultureInfo culture)
		{
			// Passes the value back unscaled.
			return value;
		}
	}

	/// <summary>
	/// Interaction logic for SoftwareAutofocusROIControl.xaml
	/// </summary>
    [Zenlelio.Micro.Reflection.SupportsAdvancedMode(true)]
    public partial class SoftwareAutofocusROIControl : Zenlelio.Micro.CoreControls.ExtendedUserControl
	{
		public SoftwareAutofocusROIControl()
		{
			this.InitializeComponent();
		}

		private void ContextMenu_Click(object sender, RoutedEventArgs e)
		{
			FrameworkElement fe = sender as FrameworkElement;
			if (fe == null)
				return;
			
			// OriginalSource is used because the handler sits on a parent element and receives
			// clicks that bubble up from the menu items.
			var item = e.OriginalSource as MenuItem;
			if (item == null)
				return;

			// Each menu item's DataContext is its label string; labels other than the three
			// presets change nothing.
			var text = item.DataContext as string;
			if (String.IsNullOrEmpty(text))
				return;

			var vmi = fe.DataContext as Zenlelio.Micro.Devices.Mtb.ViewModels.ImmediateAutofocusViewModel;
			if (vmi != null)
			{
				if (text == "Full image")
				{
					// Rects are fractions of the image as (x, y, width, height), so this covers
					// the whole frame.
					vmi.AutofocusRegion = new System.Windows.Rect (0.0, 0.0, 1.0, 1.0);
				}
				else if (text == "Center half")
				{
					// A box 0.5 wide, spanning 0.25 to 0.75 on each axis.
					vmi.AutofocusRegion = new System.Windows.Rect (0.25, 0.25, 0.5, 0.5);
				}
				else if (text == "Center quarter")
				{
					// A box 0.20 wide, spanning 0.40 to 0.60 on each axis.
					vmi.AutofocusRegion = new System.Windows.Rect (0.40, 0.40, 0.20, 0.20);
				}

				// The immediate view model takes precedence; the experiment view model is tried
				// only when the data context is not one.
				return;
			}

			var vme = fe.DataContext as Zenlelio.Micro.Acquisition.ViewModels.ExperimentAutofocusViewModel;
			if (vme != null)
			{
				if (text == "Full image")
				{
					vme.AutofocusRegion = new System.Windows.Rect (0.0, 0.0, 1.0, 1.0);
				}
				else if (text == "Center half")
				{
					vme.AutofocusRegion = new System.Windows.Rect (0.25, 0.25, 0.5, 0.5);
				}
				else if (text == "Center quarter")
				{
					vme.AutofocusRegion = new System.Windows.Rect (0.40, 0.40, 0.20, 0.20);
				}
			}
		}
	} 
} 
