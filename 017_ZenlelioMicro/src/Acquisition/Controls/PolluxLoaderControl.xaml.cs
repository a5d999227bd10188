/*
 * Drives the tray magazine view. Once loaded, it caches the view model from DataContext and starts
 * a timer that toggles each visible tray's animation flag, which makes the trays blink. Tray
 * buttons carry their tray number as text: hovering reports it to the view model, pressing makes
 * it the frame of interest, and a double click loads or unloads it through ScanManager after door,
 * idle and slide checks. The Unload button unloads whichever tray is loaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Reflection;


namespace Zenlelio.Micro.Acquisition.Controls
{
	/// <summary>
	/// Control for Pollux tray loader GUI.
	/// </summary>
	[SupportsAdvancedMode(true)]
	public partial class PolluxLoaderControl : ExtendedUserControl
	{
		DispatcherTimer timer = new DispatcherTimer();
		PolluxScanViewModel polluxScanViewModel;

		#region Constructor
		public PolluxLoaderControl()
		{
			InitializeComponent();
			Unloaded += new RoutedEventHandler(OnUnloaded);
		}
		#endregion

		#region Windows event handling
		private void OnLoaded(object sender, RoutedEventArgs e)
		{			
			this.polluxScanViewModel = DataContext as PolluxScanViewModel;

			// Days, hours, minutes, seconds, milliseconds: a tick every 2.2 seconds, so one
			// on-and-off blink cycle takes 4.4 seconds.
			timer.Interval = new TimeSpan(0, 0, 0, 2, 200);
			timer.Tick -= new EventHandler(TimerTick);
			timer.Tick += new EventHandler(TimerTick);
			timer.Start();
		}

		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			timer.Stop();
			timer.Tick -= new EventHandler(TimerTick);
		}

		private void Button_MouseEnter(object sender, MouseEventArgs e)
		{
			Button button = sender as Button;
			if (null != button)
			{
				// Relies on OnLoaded having found a PolluxScanViewModel in DataContext.
				polluxScanViewModel.SetCurrentFrameInfo(button.Content.ToString());
			}
		}

		public void Button_MouseButtonDown(object sender, MouseButtonEventArgs e)
		{
			Button button = sender as Button;
			if (null != button)
			{				
				// Button content must parse as an integer tray number, or Convert.ToInt32 throws a
				// FormatException.
				ScanManager.Instance.FrameOfInterest = Convert.ToInt32(button.Content.ToString());
			}
		}

		private void Button_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			Button button = sender as Button;
			if (null != button)
			{
				if (!ScanManager.Instance.IsDoorClosed)
				{
					ExtendedMessageBox.Show(Localizer.Instance.GetString("PolluxScanViewModel_DoorNotClosedProperly", "Cannot load/unload tray because magazine door is not closed properly!\n\n Please close the magazine door first!"), Localizer.Instance.GetString("PolluxScanViewModel_Hint", "Hint"), MessageBoxButton.OK);
				}
				else
				{
					if (ScanManager.Instance.IsIdle)
					{
						int trayToLoad = Convert.ToInt32(button.Content.ToString());
						TrayItem tray = ScanManager.Instance.GetTrayItem(trayToLoad);
						if (null != tray)
						{
							// Trays that are missing or hold no slides are silently ignored, as is
							// any double click while the scanner is not idle.
							if (tray.NumOfMountedSlides > 0)
							{
								ScanManager.Instance.InteractiveLoadUnload(Convert.ToInt32(button.Content.ToString()));
							}
						}
					}
				}
			}
		}
		private void OnButtonUnloadTrayClick(object sender, RoutedEventArgs e)
		{
			if (ScanManager.Instance.IsIdle)
			{
				ScanManager.Instance.InteractiveLoadUnload(ScanManager.Instance.SlideScanner.ActualSlotNumberOfLoadedTray);
			}
		}
		#endregion

		private void TimerTick(object sender, EventArgs e)
		{
			foreach (TrayItem tray in ScanManager.Instance.TrayItems)
			{
				if (!tray.IsHiddenTray)
				{
					tray.StartGUIAnimation = !tray.StartGUIAnimation;
				}
			}

		}
	}
}
