/*
 * Lists the track channels of a FocusStrategyViewModel taken from the DataContext and keeps the
 * list focused on the current reference channel. On load it scrolls to and selects that channel
 * and subscribes to PropertyChanged, so any later ReferenceChannelId change repeats this; on
 * unload it unsubscribes. A double-click or the set-as-reference command hands the chosen track to
 * SetAsFocusReferenceChannel. Two multi-value converters share HasReferenceMark to mark the
 * reference channel, or the track holding it, optionally gated by enable flags and negated.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Reflection;
using System.ComponentModel;
using System.Windows.Markup;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for FocusReferenceChannelControl.xaml
    /// </summary>
    [SupportsAdvancedMode(true)]
    public partial class FocusReferenceChannelControl : ExtendedUserControl
    {
		private FocusStrategyViewModel _FocusStrategyViewModel = null;

		/// <summary>
		///Initializes a new instance of the FocusReferenceChannelControl control.
		/// </summary>
		public FocusReferenceChannelControl()
        {
			this.InitializeComponent();
		}

		/// <summary>
		/// The first non-null DataContext cast is cached, and later reads return that same
		/// instance.
		/// </summary>
		private FocusStrategyViewModel FocusStrategyViewModel
		{
			get
			{
				if (null == this._FocusStrategyViewModel)
					this._FocusStrategyViewModel = DataContext as FocusStrategyViewModel;
				return this._FocusStrategyViewModel;
			}
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			if (null != this.FocusStrategyViewModel)
			{
				this.BringReferenceChannelIntoView();

				// Removing before adding keeps a single subscription when Loaded is raised again
				// after the control is reattached.
				this.FocusStrategyViewModel.PropertyChanged -= this.FocusStrategyViewModel_PropertyChanged;
				this.FocusStrategyViewModel.PropertyChanged += this.FocusStrategyViewModel_PropertyChanged;
			}
		}

		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			if (null != this.FocusStrategyViewModel)
			{
				// Dropping the handler stops the view model from calling into an unloaded control.
				this.FocusStrategyViewModel.PropertyChanged -= this.FocusStrategyViewModel_PropertyChanged;
			}
		}

		void FocusStrategyViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "ReferenceChannelId")
				this.BringReferenceChannelIntoView();
		}

		/// <summary>
		/// Dereferences the view model without a check, so callers must ensure it is not null; if
		/// no track has the reference id, scroll and selection stay as they are.
		/// </summary>
		private void BringReferenceChannelIntoView()
		{
			// Get the track channel container that carries the reference mark...
			foreach(var track in this.FocusStrategyViewModel.FocusTrackChannels)
			{
				if( track.Channel.ChannelSetupId == this.FocusStrategyViewModel.ReferenceChannelId)
				{
					this.channelsListView.ScrollIntoView( track);
					this.channelsListView.SelectedItem = track;
					// Only the first matching track is selected.
					break;
				}
			}
		}

		/// <summary>
		/// Only a ListViewItem whose content is a TrackChannelContainer is passed on; any other
		/// sender is ignored.
		/// </summary>
		private void ChannelsItem_DoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (null != this.FocusStrategyViewModel)
			{
				var item = sender as ListViewItem;
				if (null != item)
				{
					var track = item.Content as TrackChannelContainer;
					if (null != track)
					{
						this.FocusStrategyViewModel.SetAsFocusReferenceChannel(track);
					}
				}
			}
		}

		private void SetAsFocusReferenceChannelCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Enables the command whenever at least one item is selected, even if that item is not
			// a TrackChannelContainer.
			e.CanExecute = this.channelsListView.SelectedItems.Count > 0;
		}

		private void SetAsFocusReferenceChannelCommandExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			if (null != this.FocusStrategyViewModel
				&& this.channelsListView.SelectedItems.Count > 0)
			{
				// With several items selected only the first is used; the as cast passes null if
				// it is not a TrackChannelContainer.
				this.FocusStrategyViewModel.SetAsFocusReferenceChannel( this.channelsListView.SelectedItems[0] as TrackChannelContainer);
			}
		}
	}

	internal class TrackChannelToReferenceMarkVisibilityHiddenConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var hasReferenceMark = TrackChannelToReferenceMarkBooleanConverter.HasReferenceMark(values, parameter);
			// Hidden keeps the mark's layout space when it is not shown, so rows stay aligned.
			return hasReferenceMark ? Visibility.Visible : Visibility.Hidden;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException("This method should never be called.");
		}
	}

	internal class TrackChannelToReferenceMarkBooleanConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return HasReferenceMark(values, parameter);
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException("This method should never be called.");
		}

		/// <summary>
		/// values[0] is a ChannelSetup or TrackSetup, values[1] the reference id as a long, and any
		/// later values are bools that all must be true. Example: a track with channel ids 3 and 7,
		/// id 7L and flags true, true gives true; one false flag gives false. If values[1] is not a
		/// long, the result is false. Each extra value is cast to bool, which throws on anything
		/// else.
		/// </summary>
		internal static Boolean HasReferenceMark(object[] values, object parameter)
		{
			var hasReferenceMark = false;
			if (values.Length > 1
				&& values[1] is long)
			{
				var evaluateIsEnabled = true;
				if (values.Length > 2)
				{
					for (int i = 2; i < values.Length; i++)
					{
						var enabled = (bool)values[i];
						if (!enabled)
						{
							evaluateIsEnabled = false;
							break;
						}
					}
				}
				if (evaluateIsEnabled)
				{
					var referenceChannelID = (long)values[1];
					var channelSetup = values[0] as ChannelSetup;
					if (null != channelSetup)
					{
						if (channelSetup.ChannelSetupId == referenceChannelID)
						{
							hasReferenceMark = true;
						}
					}
					else
					{
						var trackSetup = values[0] as TrackSetup;
						if (null != trackSetup)
						{
							// A track carries the mark when any of its channels matches the id.
							foreach (var channel in trackSetup.Channels)
							{
								if (channel.ChannelSetupId == referenceChannelID)
								{
									hasReferenceMark = true;
									break;
								}
							}
						}
					}
				}
			}
			// Negation is applied after every check, so invalid input yields true when the
			// parameter is "negate".
			var invert = parameter as String;
			if ( invert != null && 
				 invert == "negate")  
			{ 
				hasReferenceMark = !hasReferenceMark;
			}
			return (hasReferenceMark);
		}
	}
}
