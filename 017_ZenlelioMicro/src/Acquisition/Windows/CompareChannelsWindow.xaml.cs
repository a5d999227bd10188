/*
 * Backs a window whose settings are split into collapsible camera, post-processing, focussing,
 * display, Z-stack and acquisition sections, each with a bindable expanded flag. The window
 * follows whichever TransactedExperimentViewModel is its DataContext and keeps one TracksModified
 * subscription on that model's MultiTrackViewModel. Whenever the tracks change, the camera section
 * is forced open. Closing disposes the track list control and detaches the DataContext listener.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition.Windows
{
	/// <summary>
	/// Interaction logic for CompareChannelsWindow.xaml
	/// </summary>
	[WindowAttribute("CompareChannelsWindow", false)]
	public partial class CompareChannelsWindow : Window, INotifyPropertyChanged
	{
		/// <summary>
		/// Only the camera section starts expanded; every other section starts collapsed.
		/// </summary>
		private bool isCameraExpanded = true;
		private bool isPostProcessingExpanded;
		private bool isFocussingExpanded;
		private bool isDisplayExpanded;
		private bool isZStackExpanded;
		private bool isAcquisitionExpanded;

		/// <summary>
		/// Each expanded setter raises PropertyChanged on every assignment, even when the value
		/// does not change, so a bound expander is always told the current state.
		/// </summary>
		public bool IsCameraExpanded
		{
			get { return this.isCameraExpanded; }
			set
			{
				this.isCameraExpanded = value;
				this.OnPropertyChanged("IsCameraExpanded");
			}
		}

		public bool IsFocussingExpanded
		{
			get { return this.isFocussingExpanded; }
			set
			{
				this.isFocussingExpanded = value;
				this.OnPropertyChanged("IsFocussingExpanded");
			}
		}

		public bool IsPostProcessingExpanded
		{
			get { return this.isPostProcessingExpanded; }
			set
			{
				this.isPostProcessingExpanded = value;
				this.OnPropertyChanged("IsPostProcessingExpanded");
			}
		}

		public bool IsDisplayExpanded
		{
			get { return this.isDisplayExpanded; }
			set
			{
				this.isDisplayExpanded = value;
				this.OnPropertyChanged("IsDisplayExpanded");
			}
		}

		public bool IsZStackExpanded
		{
			get { return this.isZStackExpanded; }
			set
			{
				this.isZStackExpanded = value;
				this.OnPropertyChanged("IsZStackExpanded");
			}
		}

		public bool IsAcquisitionExpanded
		{
			get { return this.isAcquisitionExpanded; }
			set
			{
				this.isAcquisitionExpanded = value;
				this.OnPropertyChanged("IsAcquisitionExpanded");
			}
		}

		/// <summary>
		/// ctor
		/// </summary>
		public CompareChannelsWindow()
		{
			// Subscribing before InitializeComponent means a DataContext assigned while the markup
			// loads still reaches the handler and hooks TracksModified.
			this.DataContextChanged += this.CompareChannelsWindow_DataContextChanged;
			this.InitializeComponent();

			// Covers a DataContext that is already in place after initialization. Removing before
			// adding leaves at most one subscription, even if the DataContextChanged handler
			// already hooked the same model.
			TransactedExperimentViewModel transactedViewModel = this.DataContext as TransactedExperimentViewModel;
			if (transactedViewModel != null)
			{
				// make sure event is subscribed only once
				transactedViewModel.MultiTrackViewModel.TracksModified -= this.MultiTrackViewModel_TracksModified;
				transactedViewModel.MultiTrackViewModel.TracksModified += this.MultiTrackViewModel_TracksModified;
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public void OnPropertyChanged(string name)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(name));
			}
		}
		protected override void OnClosed(EventArgs e)
		{
			// dispose complete track list control and all track extensions
			this.trackListControl.Dispose();
			this.DataContextChanged -= this.CompareChannelsWindow_DataContextChanged;

			TransactedExperimentViewModel transactedViewModel = this.DataContext as TransactedExperimentViewModel;
			if (transactedViewModel != null && transactedViewModel.MultiTrackViewModel != null)
			{
				transactedViewModel.MultiTrackViewModel.TracksModified -= this.MultiTrackViewModel_TracksModified;
			}

			base.OnClosed(e);
		}
		/// <summary>
		/// Moves the TracksModified subscription from the old view model to the new one, so a
		/// replaced model no longer reaches this window. A DataContext of any other type leaves no
		/// subscription.
		/// </summary>
		private void CompareChannelsWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			TransactedExperimentViewModel oldDataContext = e.OldValue as TransactedExperimentViewModel;
			if (oldDataContext != null && oldDataContext.MultiTrackViewModel != null)
			{
				oldDataContext.MultiTrackViewModel.TracksModified -= this.MultiTrackViewModel_TracksModified;
			}

			TransactedExperimentViewModel newDataContext = e.NewValue as TransactedExperimentViewModel;
			if (newDataContext != null)
			{
				// make sure event is subscribed only once
				newDataContext.MultiTrackViewModel.TracksModified -= this.MultiTrackViewModel_TracksModified;
				newDataContext.MultiTrackViewModel.TracksModified += this.MultiTrackViewModel_TracksModified;
			}
		}

		/// <summary>
		/// Any track modification reopens the camera section, even if the user collapsed it.
		/// </summary>
		private void MultiTrackViewModel_TracksModified(object sender, ObjectDataEventArgs e)
		{
			this.IsCameraExpanded = true;
		}
		void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

	}
}
