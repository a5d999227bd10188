/*
 * Displays the tracks of a MultiTrackViewModel found in the DataContext, and turns mouse clicks,
 * the Delete key, context-menu buttons and static routed commands into edits of that model:
 * reordering, duplicating, deleting and selecting tracks; moving, removing and renaming channels;
 * resetting colors; and setting a focus reference. The model reference is captured whenever the
 * DataContext changes. Its PropertyChanged and TracksModified events resize the list and scroll to
 * the last track. Selection lives on the view models' IsSelected flags, which every command reads
 * to decide what it acts on. Renaming uses an in-place edit adorner whose target item and channel
 * are kept in fields until Save or Cancel closes it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Acquisition.Windows;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Devices;
using CyriTix.ViewModels;
using Zenlelio.Micro.LM;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Resources;
using Color = System.Windows.Media.Color;
using Key = System.Windows.Input.Key;
using Window = System.Windows.Window;

namespace Zenlelio.Micro.Acquisition.Controls
{
    [SupportsAdvancedMode(true)]
    public partial class TrackListControl : ExtendedUserControl, INotifyPropertyChanged, IDisposable
    {
        #region Private fields

        /// <summary>
        /// Static routed commands shared by every instance and exposed through the public static
        /// properties below. RoutedCommandCanExecute and RoutedCommandExecuted dispatch on them by
        /// comparing references.
        /// </summary>
        private static readonly RoutedCommand selectedTracksDownCommand = new RoutedCommand();
        private static readonly RoutedCommand selectedTracksUpCommand = new RoutedCommand();
        private static readonly RoutedCommand duplicateTrackCommand = new RoutedCommand();
        private static readonly RoutedCommand deleteTrackCommand = new RoutedCommand();
        private static readonly RoutedCommand deleteAllTracksCommand = new RoutedCommand();
        private static readonly RoutedCommand selectAllTracksCommand = new RoutedCommand();
        private static readonly RoutedCommand compareTracksCommand = new RoutedCommand();
        private static readonly RoutedCommand resetDrawingBrushCommand = new RoutedCommand();
        private static readonly RoutedCommand renameCommand = new RoutedCommand();
        private static readonly RoutedCommand setAsFocusReferenceChannelCommand = new RoutedCommand();

        /// <summary>
        /// One popup shared by all instances of the control. It is created on the first color
        /// button click and retargeted on each later click.
        /// </summary>
        private static ColorChooserPopup colorChooserPopup;

        private IList selectedItemsBuffer = new ObservableCollection<TrackViewModel>();
        private MultiTrackViewModel multiTrackViewModel;
        /// <summary>
        /// Rename state: ShowEditAdorner creates the adorner on top of editedListViewItem, and
        /// editedChannelViewModel is the channel whose Name is overwritten when the adorner saves.
        /// </summary>
        private ComboBoxEditAdorner editAdorner;
        private ListViewItem editedListViewItem;
        private ChannelViewModel editedChannelViewModel;

        #endregion

        #region Construction

        public TrackListControl()
        {
            this.InitializeComponent();

            this.DataContextChanged += this.TrackListControl_DataContextChanged;

            // A DataContext set before the DataContextChanged handler was attached produced no
            // call to it, so the same wiring as in TrackListControl_DataContextChanged is repeated
            // here.
            if (this.DataContext is MultiTrackViewModel vm)
            {
                // Attention: subscribe before storing reference in this.multiTrackViewModel!!!!
                vm.PropertyChanged -= this.MultiTrackViewModel_PropertyChanged;
                vm.PropertyChanged += this.MultiTrackViewModel_PropertyChanged;

                // Each handler is removed before it is added, so the control holds exactly one
                // subscription per event even if it was already attached to this model.
                vm.TracksModified -= this.MultiTrackViewModel_TracksModified;
                vm.TracksModified += this.MultiTrackViewModel_TracksModified;

                this.multiTrackViewModel = vm;

                this.SetTracksListViewHeight();

                // The subscriptions are already in place, so any notification raised by
                // RaiseAllPropertiesChanged also reaches MultiTrackViewModel_PropertyChanged.
                this.multiTrackViewModel.RaiseAllPropertiesChanged();
            }

            // A dependency property change callback runs only when the value changes, so the
            // default of ShowFocusAsStitchingReference (false) has to be applied to the two text
            // blocks here.
            this.UpdateReferenceButtonsVisibility();
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Public properties
        
        public static RoutedCommand SelectedTracksDownCommand
        {
            get { return selectedTracksDownCommand; }
        }

        public static RoutedCommand SelectedTracksUpCommand
        {
            get { return selectedTracksUpCommand; }
        }

        public static RoutedCommand DuplicateTrackCommand
        {
            get { return duplicateTrackCommand; }
        }

        public static RoutedCommand DeleteTrackCommand
        {
            get { return deleteTrackCommand; }
        }

        public static RoutedCommand DeleteAllTracksCommand
        {
            get { return deleteAllTracksCommand; }
        }

        public static RoutedCommand SelectAllTracksCommand
        {
            get { return selectAllTracksCommand; }
        }

        public static RoutedCommand CompareTracksCommand
        {
            get { return compareTracksCommand; }
        }

        public static RoutedCommand RenameCommand
        {
            get { return renameCommand; }
        }

        public static RoutedCommand ResetDrawingBrushCommand
        {
            get { return resetDrawingBrushCommand; }
        }

        public static RoutedCommand SetAsFocusReferenceChannelCommand
        {
            get { return setAsFocusReferenceChannelCommand; }
        }

        /// <summary>
        /// When true, executing CompareTracksCommand does not open the compare channels window.
        /// </summary>
        public bool IsCompareDialog
        {
            get { return (bool) this.GetValue(IsCompareDialogProperty); }
            set { this.SetValue(IsCompareDialogProperty, value); }
        }

        public bool IsChannelManipulationEnabled
        {
            get { return (bool) this.GetValue(IsChannelManipulationEnabledProperty); }
            set { this.SetValue(IsChannelManipulationEnabledProperty, value); }
        }

        public bool IsChannelSelectionEnabled
        {
            get { return (bool)this.GetValue(IsChannelSelectionEnabledProperty); }
            set { this.SetValue(IsChannelSelectionEnabledProperty, value); }
        }

        /// <summary>
        /// Defaults: IsCompareDialog and IsChannelSelectionEnabled start false and
        /// IsChannelManipulationEnabled starts true. None of the three has a change callback, and
        /// the code here reads only IsCompareDialog.
        /// </summary>
        public static readonly DependencyProperty IsCompareDialogProperty =
           DependencyProperty.Register("IsCompareDialog", typeof(bool), typeof(TrackListControl),
           new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty IsChannelManipulationEnabledProperty =
            DependencyProperty.Register("IsChannelManipulationEnabled", typeof(bool), typeof(TrackListControl),
            new FrameworkPropertyMetadata(true));

        public static readonly DependencyProperty IsChannelSelectionEnabledProperty =
          DependencyProperty.Register("IsChannelSelectionEnabled", typeof(bool), typeof(TrackListControl),
          new FrameworkPropertyMetadata(false));

        public bool ShowFocusAsStitchingReference
        {
            get { return (bool)this.GetValue(ShowFocusAsStitchingReferenceProperty); }
            set { this.SetValue(ShowFocusAsStitchingReferenceProperty, value); }
        }

        /// <summary>
        /// The only property here with a change callback, which swaps which reference-button
        /// caption is visible.
        /// </summary>
        public static readonly DependencyProperty ShowFocusAsStitchingReferenceProperty =
           DependencyProperty.Register("ShowFocusAsStitchingReference", typeof(bool), typeof(TrackListControl),
           new FrameworkPropertyMetadata(false, OnPropertyChanged));
        #endregion

        #region Methods

        /// <summary>
        /// Raises this control's own PropertyChanged event. This instance overload is separate from
        /// the static dependency-property callback of the same name below.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        public void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Detaches from the current model so its events no longer hold a reference to this
        /// control; an event publisher keeps its subscribers alive for as long as the publisher
        /// lives. Also disposes an open rename adorner.
        /// </summary>
        public void Dispose()
        {
            if (this.editAdorner != null)
                this.editAdorner.Dispose();

            this.DataContextChanged -= this.TrackListControl_DataContextChanged;

            if (this.DataContext is MultiTrackViewModel vm)
            {
                vm.PropertyChanged -= this.MultiTrackViewModel_PropertyChanged;
                vm.TracksModified -= this.MultiTrackViewModel_TracksModified;
            }
        }

        /// <summary>
        /// Change callback for ShowFocusAsStitchingReference. The cast assumes d is this control
        /// type, which owns the registered property.
        /// </summary>
        private static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var trackListControl = (TrackListControl)d;
            trackListControl.UpdateReferenceButtonsVisibility();
        }

        /// <summary>
        /// Unhooks the previous model before hooking the new one, so only the current model drives
        /// resizing and scrolling.
        /// </summary>
        void TrackListControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is MultiTrackViewModel oldVm)
            {
                oldVm.PropertyChanged -= this.MultiTrackViewModel_PropertyChanged;
                oldVm.TracksModified -= this.MultiTrackViewModel_TracksModified;
            }

            if (e.NewValue is MultiTrackViewModel vm)
            {
                // Attention: subscribe before storing reference in this.multiTrackViewModel!!!!
                vm.PropertyChanged -= this.MultiTrackViewModel_PropertyChanged;
                vm.PropertyChanged += this.MultiTrackViewModel_PropertyChanged;

                vm.TracksModified -= this.MultiTrackViewModel_TracksModified;
                vm.TracksModified += this.MultiTrackViewModel_TracksModified;

                this.multiTrackViewModel = vm;

                this.SetTracksListViewHeight();

                this.multiTrackViewModel.RaiseAllPropertiesChanged();
            }
        }

        /// <summary>
        /// Recomputes the list height when the model reports that all properties changed (an empty
        /// name, following the INotifyPropertyChanged convention) or that one of the four
        /// properties affecting the channel count changed.
        /// </summary>
        private void MultiTrackViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == string.Empty)
            {
                // invalidate everything
                this.SetTracksListViewHeight();
            }
            else if (e.PropertyName.Equals("HardwareExperiment") ||
                e.PropertyName.Equals("Setup") ||
                e.PropertyName.Equals("TrackViewModels") ||
                e.PropertyName.Equals("ChannelViewModels"))
            {
                this.SetTracksListViewHeight();
            }
        }

        /// <summary>
        /// Makes the last track current and scrolls it into view, so a track appended at the end
        /// becomes visible. Returns early while the list or its items are not available.
        /// </summary>
        private void MultiTrackViewModel_TracksModified(object sender, ObjectDataEventArgs e)
        {
            if (this.tracksListView == null || this.tracksListView.Items == null)
                return;

            this.tracksListView.Items.MoveCurrentToLast();
            this.tracksListView.ScrollIntoView(this.tracksListView.Items.CurrentItem);
        }

        /// <summary>
        /// Counts tracks with IsSelected set. It returns 0 when no model is attached, which keeps
        /// every selection-dependent command disabled.
        /// </summary>
        private int GetSelectedItemsCount()
        {
            int selectedItemsCount = 0;

            if (this.multiTrackViewModel == null)
                return selectedItemsCount;

            foreach (var trackViewModel in this.multiTrackViewModel.TrackViewModels)
            {
                if (trackViewModel.IsSelected)
                    ++selectedItemsCount;
            }

            return selectedItemsCount;
        }

        /// <summary>
        /// Linear search that matches by TrackSetup.Equals and returns null when no view model
        /// wraps the given setup. It needs multiTrackViewModel to be set.
        /// </summary>
        private TrackViewModel GetTrackViewModelFromTrack(TrackSetup track)
        {
            foreach (var vm in this.multiTrackViewModel.TrackViewModels)
            {
                if (vm.Setup.Equals(track))
                    return vm;
            }

            return null;
        }

        /// <summary>
        /// Starts disabled. Track commands need at least one selected track, rename and
        /// set-as-reference need exactly one, and delete-all, select-all and compare are always
        /// enabled. Commands not listed here stay disabled.
        /// </summary>
        private void RoutedCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;

            if (e.Command == selectedTracksDownCommand)
            {
                if (this.GetSelectedItemsCount() > 0)
                    e.CanExecute = true;
            }
            else if (e.Command == selectedTracksUpCommand)
            {
                if (this.GetSelectedItemsCount() > 0)
                    e.CanExecute = true;
            }
            else if (e.Command == duplicateTrackCommand)
            {
                if (this.GetSelectedItemsCount() > 0)
                    e.CanExecute = true;
            }
            else if (e.Command == deleteTrackCommand)
            {
                if (this.GetSelectedItemsCount() > 0)
                    e.CanExecute = true;
            }
            else if (e.Command == deleteAllTracksCommand)
            {
                e.CanExecute = true;
            }
            else if (e.Command == selectAllTracksCommand)
            {
                e.CanExecute = true;
            }
            else if (e.Command == compareTracksCommand)
            {
                e.CanExecute = true;
            }
            else if (e.Command == renameCommand)
            {
                // Rename is enabled only when a single track is selected and that track has
                // exactly one selected channel. The loop stops at the first selected track, which
                // is the only one.
                if (this.GetSelectedItemsCount() == 1)
                {
                    foreach(var trackViewModel in this.multiTrackViewModel.TrackViewModels)
                    {
                        if (trackViewModel.IsSelected)
                        {
                            if (trackViewModel.GetSelectedChannelsCount() == 1)
                                e.CanExecute = true;

                            break;
                        }
                    }
                }
            }
            else if (e.Command == resetDrawingBrushCommand)
            {
                if (this.GetSelectedItemsCount() > 0)
                    e.CanExecute = true;
            }
            else if (e.Command == setAsFocusReferenceChannelCommand)
            {
                // Set-as-reference needs one selected track. The channel is chosen at execution,
                // which does nothing if that track has no selected channel.
                if (this.GetSelectedItemsCount() == 1)
                    e.CanExecute = true;
            }
        }

        /// <summary>
        /// Performs the command whose reference matches e.Command. Any other command is passed on
        /// to ApplicationCommandManager.InvokeRoutedCommand.
        /// </summary>
        private void RoutedCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == selectedTracksDownCommand)
            {
                // Moves are collected first and then applied to Setup.Tracks using indices read
                // from TrackViewModels, so both lists must share the same order. Scanning from the
                // bottom moves lower tracks first, so a selected block shifts as a whole: with A B
                // C D and B, C selected, the pairs are (2,3) then (1,2), giving A B D C and then A
                // D B C. The track at index Count-1 is never moved.
                List<Tuple<int, int>> indexList = new List<Tuple<int, int>>();
                bool blocked = true;

                for (int i = this.multiTrackViewModel.TrackViewModels.Count - 1; i >= 0; --i)
                {
                    if (this.multiTrackViewModel.TrackViewModels[i].IsSelected &&
                        i < this.multiTrackViewModel.TrackViewModels.Count - 1 && !blocked)
                    {
                        // move selected tracks down by one position
                        indexList.Add(new Tuple<int, int>(i, i + 1));
                    }
                    else if (!this.multiTrackViewModel.TrackViewModels[i].IsSelected)
                        blocked = false;
                }

                foreach (var tuple in indexList)
                {
                    var track = this.multiTrackViewModel.Setup.Tracks[tuple.Item1];
                    this.multiTrackViewModel.Setup.Tracks.RemoveAt(tuple.Item1);
                    this.multiTrackViewModel.Setup.Tracks.Insert(tuple.Item2, track);

                    var vm = this.GetTrackViewModelFromTrack(track);
                    if (vm != null)
                        this.tracksListView.ScrollIntoView(vm);
                }
            }
            else if (e.Command == selectedTracksUpCommand)
            {
                // Mirror of the downward move. Scanning from the top moves upper tracks first, so
                // with A B C D and B, C selected the pairs (1,0) then (2,1) give B A C D and then
                // B C A D. The first track never moves.
                List<Tuple<int, int>> indexList = new List<Tuple<int, int>>();
                bool blocked = true;

                for (int i = 0; i < this.multiTrackViewModel.TrackViewModels.Count; ++i)
                {
                    if (this.multiTrackViewModel.TrackViewModels[i].IsSelected &&
                        i > 0 && !blocked)
                    {
                        // move selected tracks up by one position
                        indexList.Add(new Tuple<int, int>(i, i - 1));
                    }
                    else if (!this.multiTrackViewModel.TrackViewModels[i].IsSelected)
                        blocked = false;
                }

                foreach (var tuple in indexList)
                {
                    var track = this.multiTrackViewModel.Setup.Tracks[tuple.Item1];
                    this.multiTrackViewModel.Setup.Tracks.RemoveAt(tuple.Item1);
                    this.multiTrackViewModel.Setup.Tracks.Insert(tuple.Item2, track);

                    var vm = this.GetTrackViewModelFromTrack(track);
                    if (vm != null)
                        this.tracksListView.ScrollIntoView(vm);
                }
            }
            else if (e.Command == duplicateTrackCommand)
            {
                // NOTE: do NOT add duplicated items while itterating through the list they are added to!
                IList result = new List<TrackViewModel>();

                foreach (var trackViewModel in this.multiTrackViewModel.TrackViewModels)
                {
                    if (trackViewModel.IsSelected)
                    {
                        // Each selected track gets a new view model with the same owner and
                        // hardware experiment and a copied setup. The original is deselected
                        // before the copy is queued.
                        TrackViewModel newItem = new TrackViewModel(trackViewModel.OwnerViewModel as MultiTrackViewModel);
                        newItem.HardwareExperiment = trackViewModel.HardwareExperiment;

                        var trackToCopy = trackViewModel.Setup.Copy() as TrackSetup;
                        foreach (var channel in trackToCopy.Channels)
                        {
                            // Each copied channel is renamed through GetUniqueChannelName, which
                            // is computed against the whole multi-track setup rather than the
                            // single track.
                            channel.Name = MultiTrackViewModel.GetUniqueChannelName(this.multiTrackViewModel.Setup, 1, channel.Name);
                        }

                        // The before and after hardware settings named by the original setup are
                        // cloned into the experiment's pool, and the copy is pointed at the
                        // clones' names, so the duplicate gets its own pool entries. When a clone
                        // is null, the copy keeps whatever name the copied setup carries.
                        if (newItem.HardwareExperiment != null)
                        {
                            var before = HardwareExperimentFactory.GetHardwareSettingClone(newItem.HardwareExperiment, trackViewModel.Setup.BeforeHardwareSettingName, true);
                            if (before != null)
                            {
                                newItem.HardwareExperiment.HardwareSettingsPool.Add(before);
                                trackToCopy.BeforeHardwareSettingName = before.Name;
                            }
                            var after = HardwareExperimentFactory.GetHardwareSettingClone(newItem.HardwareExperiment, trackViewModel.Setup.AfterHardwareSettingName, true);
                            if (after != null)
                            {
                                newItem.HardwareExperiment.HardwareSettingsPool.Add(after);
                                trackToCopy.AfterHardwareSettingName = after.Name;
                            }
                        }

                        trackViewModel.IsSelected = false;
                        newItem.Setup = trackToCopy;
                        
                        result.Add(newItem);
                    }
                }

                // Tracks are added to TrackViewModels only after the foreach above has finished,
                // so that enumeration is not disturbed. Each new track is appended at the end and
                // scrolled into view.
                foreach (var trackViewModel in result.Cast<TrackViewModel>())
                {
                    this.multiTrackViewModel.TrackViewModels.Add(trackViewModel);
                    this.tracksListView.ScrollIntoView(trackViewModel);
                }
            }
            else if (e.Command == deleteTrackCommand)
            {
                // Same deletion and reselection as the Delete key in TracksListView_KeyDown.
                this.DeleteSelectedItems();
            }
            else if (e.Command == deleteAllTracksCommand)
            {
                // Removes from the end down to index 0, so no index shifts during the loop.
                // Nothing is reselected afterwards.
                for (int i = this.multiTrackViewModel.TrackViewModels.Count - 1; i >= 0; --i)
                    this.multiTrackViewModel.TrackViewModels.RemoveAt(i);
            }
            else if (e.Command == selectAllTracksCommand)
            {
                foreach (var trackViewModel in this.multiTrackViewModel.TrackViewModels)
                {
                    trackViewModel.IsSelected = true;
                }
            }
            else if (e.Command == compareTracksCommand)
            {
                // Inside a compare dialog this command does nothing. Otherwise the window
                // registered as CompareChannelsWindow is shown if WindowManager returns one of
                // that type.
                if (!this.IsCompareDialog)
                {
                    var window = WindowManager.GetWindow("CompareChannelsWindow") as CompareChannelsWindow;
                    if (window != null)
                        window.Show();
                }
            }
            else if (e.Command == renameCommand)
            {
                if (this.GetSelectedItemsCount() == 1)
                {
                    foreach (var trackViewModel in this.multiTrackViewModel.TrackViewModels)
                    {
                        if (trackViewModel.IsSelected)
                        {
                            if (trackViewModel.GetSelectedChannelsCount() == 1)
                            {
                                // ContainerFromItem gives the ListViewItem that displays the
                                // track, and the adorner is laid over it. ShowEditAdorner returns
                                // early when there is no such container or no adorner layer.
                                this.CloseEditAdorner();
                                this.editedListViewItem = this.tracksListView.ItemContainerGenerator.ContainerFromItem(trackViewModel) as ListViewItem;

                                this.ShowEditAdorner();
                                if (this.editAdorner == null || this.editAdorner.AdornedElement != this.editedListViewItem)
                                    break;

                                // The edited channel is stored here, and ValidateText uses it to
                                // skip this channel when checking for duplicate names.
                                this.editedChannelViewModel = trackViewModel.GetFirstSelectedChannelViewModel();
                                this.editAdorner.Text = this.editedChannelViewModel.Name;
                            }

                            break;
                        }
                    }
                }
            }
            else if (e.Command == resetDrawingBrushCommand)
            {
                // For each selected channel of every selected track, the pseudo color returns to
                // the original color of a fluorescence contrast object. Channels with any other
                // contrast object, or none, get Transparent.
                foreach (var trackViewModel in this.multiTrackViewModel.TrackViewModels)
                {
                    if (trackViewModel.IsSelected)
                    {
                        foreach (var channelViewModel in trackViewModel.ChannelViewModels)
                        {
                            if (channelViewModel.IsSelected)
                            {
                                var orgContrastObject = channelViewModel.SelectedChannelContrastObject as FluorescenceContrastObject;
                                if (orgContrastObject != null)
                                {
                                    channelViewModel.PseudoColor = orgContrastObject.GetOriginalColor();
                                }
                                else
                                {
                                    channelViewModel.PseudoColor = Colors.Transparent;
                                }
                            }
                        }
                    }
                }
            }
            else if (e.Command == setAsFocusReferenceChannelCommand)
            {
                // The reference is the first selected channel of the single selected track, passed
                // to the focus strategy as a TrackChannelContainer of both setups. Nothing happens
                // unless the model's owner is a TransactedExperimentViewModel.
                if (this.GetSelectedItemsCount() == 1)
                {
                    TrackViewModel selectedTrackViewModel = null;
                    foreach (var trackViewModel in this.multiTrackViewModel.TrackViewModels)
                    {
                        if (trackViewModel.IsSelected)
                        {
                            selectedTrackViewModel = trackViewModel;
                            break;
                        }
                    }

                    if (selectedTrackViewModel != null)
                    {
                        ChannelViewModel selectedChannelViewModel = null;
                        foreach (var channelViewModel in selectedTrackViewModel.ChannelViewModels)
                        {
                            if (channelViewModel.IsSelected)
                            {
                                selectedChannelViewModel = channelViewModel;
                                break;
                            }
                        }

                        if (selectedChannelViewModel != null)
                        {
                            if(this.multiTrackViewModel.OwnerViewModel is TransactedExperimentViewModel txExpVM)
                            {
                                var trackChannelContainer = new TrackChannelContainer(selectedTrackViewModel.Setup, selectedChannelViewModel.Setup);
                                txExpVM.FocusStrategyViewModel.SetAsFocusReferenceChannel(trackChannelContainer);
                            }
                        }
                    }
                }
            }
            else
            {
                ApplicationCommandManager.InvokeRoutedCommand(sender, e);
            }
        }

        /// <summary>
        /// Removes selected tracks from the end so earlier indices stay valid, remembers the
        /// highest removed index, then selects the track now at that index, clamped to the last
        /// track. Example: five tracks with 1 and 3 selected leave three, index 3 is clamped to 2,
        /// and the former track 4 is selected. When nothing was selected, index stays 0 and the
        /// first track becomes selected. When every track was removed, index becomes -1 and nothing
        /// is selected.
        /// </summary>
        private void DeleteSelectedItems()
        {
            int index = 0;

            for (int i = this.multiTrackViewModel.TrackViewModels.Count - 1; i >= 0; --i)
            {
                if (this.multiTrackViewModel.TrackViewModels[i].IsSelected)
                {
                    this.multiTrackViewModel.TrackViewModels.RemoveAt(i);

                    if (i > index)
                        index = i;
                }
            }

            // try to navigate to the next element:
            index = index < this.multiTrackViewModel.TrackViewModels.Count ? index : this.multiTrackViewModel.TrackViewModels.Count - 1;
            if (index >= 0)
                this.multiTrackViewModel.TrackViewModels[index].IsSelected = true;
        }

        /// <summary>
        /// Replaces any open adorner with a new ComboBoxEditAdorner on editedListViewItem and wires
        /// Cancel, Save and validation to this control. Does nothing when there is no item or no
        /// adorner layer.
        /// </summary>
        private void ShowEditAdorner()
        {
            if (this.editedListViewItem == null)
                return;

            var layer = AdornerLayer.GetAdornerLayer(this.editedListViewItem);
            if (layer == null)
                return;

            if (this.editAdorner != null)
                this.CloseEditAdorner();

            this.editAdorner = new ComboBoxEditAdorner(this.editedListViewItem);
            layer.Add(this.editAdorner);
            
            this.editAdorner.Cancel += this.EditAdorner_Cancel;
            this.editAdorner.Save += this.EditAdorner_Save;
            this.editAdorner.TextValidation = ValidateText;
        }

        /// <summary>
        /// Returns an error message for the adorner to show, or null when the text is acceptable. A
        /// name is rejected when it is empty or when any other channel in any track already has
        /// exactly that name (case-sensitive). The channel being edited is skipped, so saving its
        /// unchanged name passes.
        /// </summary>
        private string ValidateText(string text)
        {
            if (string.IsNullOrEmpty(text))
                return Localizer.Instance.GetGroupedString("MultiTrackControl", "RenameChannelNameEmpty", "The channel name must be a least one character long!");

            // check, if a channel with the assigned new name already exists:
            foreach (var trackVMs in this.multiTrackViewModel.TrackViewModels)
            {
                foreach (var channelVMs in trackVMs.ChannelViewModels)
                {
                    if (channelVMs.Name == text && channelVMs != this.editedChannelViewModel)
                        return Localizer.Instance.GetGroupedString("MultiTrackControl", "RenameChannelNameAlreadyUsed", "This name is already used as channel name!");
                }
            }

            return null;
        }

        /// <summary>
        /// Writes the adorner's text to the channel chosen when the rename started, then closes the
        /// adorner.
        /// </summary>
        private void EditAdorner_Save(object sender, EventArgs e)
        {
            this.editedChannelViewModel.Name = this.editAdorner.Text;
            this.CloseEditAdorner();
        }

        private void EditAdorner_Cancel(object sender, EventArgs e)
        {
            this.CloseEditAdorner();
        }

        /// <summary>
        /// Unsubscribes before removing and disposing, so the discarded adorner cannot call back
        /// into this control. The field is then cleared, so ShowEditAdorner and Dispose see no open
        /// adorner.
        /// </summary>
        private void CloseEditAdorner()
        {
            if (this.editAdorner == null)
                return;

            var layer = AdornerLayer.GetAdornerLayer(this.editedListViewItem);
            if (layer == null)
                return;

            this.editAdorner.Cancel -= this.EditAdorner_Cancel;
            this.editAdorner.Save -= this.EditAdorner_Save;

            layer.Remove(this.editAdorner);
            this.editAdorner.Dispose();
            this.editAdorner = null;
        }

        /// <summary>
        /// Binds the shared popup's Color to the clicked channel's Setup.PseudoColor. SetBinding
        /// replaces the binding of any channel clicked earlier, so only the latest channel is tied
        /// to the popup.
        /// </summary>
        private void ColorButton_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button == null)
                return;

            var channel = button.DataContext as ChannelViewModel;
            if (channel == null)
                return;

            // Created once, with a none option and opening to the right of its target button.
            if (colorChooserPopup == null)
            {
                colorChooserPopup = new ColorChooserPopup();
                colorChooserPopup.HasNoneOption = true;
                colorChooserPopup.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
                colorChooserPopup.Uid = "MultiTrack_ColorChooser_PopupUid";
            }

            colorChooserPopup.PlacementTarget = button;
            colorChooserPopup.SetBinding(ColorChooserPopup.ColorProperty, new Binding { Source = channel.Setup, Path = new PropertyPath("PseudoColor") });
            colorChooserPopup.IsOpen = true;
        }

        /// <summary>
        /// Sizes the list to show between three and six channel rows of 19 units each, plus 20 for
        /// the list control bar and 20 for the heading when those are enabled. Example: 2 channels
        /// give 3 × 19 = 57, or 97 with both bars; 10 channels give 6 × 19 = 114 before the bars.
        /// </summary>
        private void SetTracksListViewHeight()
        {
            int channelsCount = 0;
            if (this.multiTrackViewModel != null)
            {
                foreach (var trackViewModel in this.multiTrackViewModel.TrackViewModels)
                {
                    channelsCount += trackViewModel.ChannelViewModels.Count;
                }
            }

            this.tracksListView.Height = (Math.Min(6, Math.Max(3, channelsCount)) * 19);
            if(this.tracksListView.IsListControlEnabled)
                this.tracksListView.Height += 20;
            if(this.tracksListView.IsHeadingEnabled)
                this.tracksListView.Height += 20;
        }

        /// <summary>
        /// Clicks that start on a CheckBox or MenuButton are left to those controls. With the left
        /// Ctrl key down, the track's selection toggles; otherwise the model deselects everything
        /// but this track, which is then selected. Only the left Ctrl key is checked, so right Ctrl
        /// behaves like a plain click.
        /// </summary>
        private void TrackBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.Source is CheckBox || e.Source is MenuButton)
                return;

            var border = sender as FrameworkElement;
            if (border == null)
                return;

            var trackViewModel = border.DataContext as TrackViewModel;
            if (trackViewModel == null)
                return;

            // NOTE: in order for ElementsControlBehavior to work, even when IsChannelSelectionEnabled == true, we have to check if CtrlKey is down!
            if (Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                // Flipping a true value gives false and the else branch sets true, so the two
                // branches together toggle the selection.
                if(trackViewModel.IsSelected)
                {
                    trackViewModel.IsSelected = !trackViewModel.IsSelected;
                }
                else
                {
                    trackViewModel.IsSelected = true;
                }

            }
            else
            {
                this.DeselectAllBut(trackViewModel);
                trackViewModel.IsSelected = true;
            }
        }

        /// <summary>
        /// Same rules as TrackBorder_MouseDown for a channel row, except that Buttons are skipped
        /// and a plain click keeps only the channel's owning track before selecting the channel.
        /// Channels whose owner is not a TrackViewModel are ignored.
        /// </summary>
        private void ChannelItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.Source is CheckBox || e.Source is Button)
                return;

            var border = sender as FrameworkElement;
            if (border == null)
                return;

            var channelVM = border.DataContext as ChannelViewModel;
            if (channelVM == null)
                return;

            var trackVM = channelVM.OwnerViewModel as TrackViewModel;
            if (trackVM == null)
                return;

            // NOTE: in order for ElementsControlBehavior to work, even when IsChannelSelectionEnabled == true, we have to check if CtrlKey is down!
            if (Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                if(channelVM.IsSelected)
                {
                    channelVM.IsSelected = !channelVM.IsSelected;
                }
                else
                {
                    channelVM.IsSelected = true;
                }

            }
            else
            {
                this.DeselectAllBut(trackVM);
                channelVM.IsSelected = true;
            }
        }

        private void DeselectAllBut(TrackViewModel trackViewModel)
        {
            if (this.multiTrackViewModel == null)
                return;

            // The model clears the selection, keeping the track identified by its Setup.
            this.multiTrackViewModel.DeselectAllBut(trackViewModel.Setup);
        }

        /// <summary>
        /// Opens the contrast window for adding a channel to the clicked track, but only when the
        /// track allows more channels, then closes the context menu holding the button. The model
        /// is read from the list's DataContext rather than from the stored field.
        /// </summary>
        private void AddChannelToTrack_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as FrameworkElement;
            if (button == null)
                return;

            // get the track data context
            var trackViewModel = button.DataContext as TrackViewModel;

            if (trackViewModel == null || !trackViewModel.CanChannelsBeAdded)
                return;

            // get the actual multi track data context
            var multiTrackViewModel = this.tracksListView.DataContext as MultiTrackViewModel;

            if (multiTrackViewModel == null)
                return;

            multiTrackViewModel.OpenContrastWindow(trackViewModel.Setup);

            // close popup menu
            var contextMenu = ExtendedVisualTreeHelper.FindVisualParent(button, typeof(ContextMenu), false) as ContextMenu;
            if (contextMenu != null)
                contextMenu.IsOpen = false;
        }

        /// <summary>
        /// Asks the model to remove the selected channels of the clicked track, then closes the
        /// enclosing context menu.
        /// </summary>
        private void DeleteSelectedChannelFromTrack_Click(object sender, RoutedEventArgs e)
        {
            var frameworkElement = sender as FrameworkElement;
            if (frameworkElement == null)
                return;

            // get the track data context
            var trackViewModel = frameworkElement.DataContext as TrackViewModel;
            if (trackViewModel == null)
                return;

            // get the actual multi track data context
            var multiTrackViewModel = this.tracksListView.DataContext as MultiTrackViewModel;

            if (multiTrackViewModel == null)
                return;

            multiTrackViewModel.RemoveSelectedChannels(trackViewModel);

            // close popup menu
            var contextMenu = ExtendedVisualTreeHelper.FindVisualParent(frameworkElement, typeof(ContextMenu), false) as ContextMenu;
            if (contextMenu != null)
                contextMenu.IsOpen = false;
        }

        /// <summary>
        /// Scans from the top and moves each selected channel up one place unless the channel above
        /// is also selected. A selected block at the top therefore stays put, and a block lower
        /// down shifts as a whole. Example: A B C with B and C selected becomes B A C, then B C A.
        /// </summary>
        private void MoveSelectedChannelUpWithinTrack_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement button = sender as FrameworkElement;
            if (button == null)
                return;

            TrackViewModel trackViewModel = button.DataContext as TrackViewModel;
            if (trackViewModel == null)
                return;

            for (int i = 0; i < trackViewModel.ChannelViewModels.Count; ++i)
            {
                ChannelViewModel channel = trackViewModel.ChannelViewModels[i];
                if (channel != null && channel.IsSelected && i > 0)
                {
                    // don't perform move operation if destination index is less than zero or already selected!
                    var otherChannel = trackViewModel.ChannelViewModels[i - 1];
                    if (otherChannel != null && !otherChannel.IsSelected)
                    {
                        trackViewModel.ChannelViewModels.Move(i, i - 1);
                        this.tracksListView.ScrollIntoView(trackViewModel.ChannelViewModels[i - 1]);
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of the upward move, scanning from the bottom: A B C with A and B selected becomes
        /// A C B, then C A B.
        /// </summary>
        private void MoveSelectedChannelDownWithinTrack_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement button = sender as FrameworkElement;
            if (button == null)
                return;

            TrackViewModel trackViewModel = button.DataContext as TrackViewModel;
            if (trackViewModel == null)
                return;

            for (int i = trackViewModel.ChannelViewModels.Count - 1; i >= 0; --i)
            {
                ChannelViewModel channel = trackViewModel.ChannelViewModels[i];
                if (channel != null && channel.IsSelected && i < trackViewModel.ChannelViewModels.Count - 1)
                {
                    // don't perform move operation if destination index is beyond the last channel or already selected!
                    var otherChannel = trackViewModel.ChannelViewModels[i + 1];
                    if (otherChannel != null && !otherChannel.IsSelected)
                    {
                        trackViewModel.ChannelViewModels.Move(i, i + 1);
                        this.tracksListView.ScrollIntoView(trackViewModel.ChannelViewModels[i + 1]);
                    }
                }
            }
        }

        /// <summary>
        /// Delete calls DeleteSelectedItems directly, without the selection check that
        /// RoutedCommandCanExecute applies to DeleteTrackCommand.
        /// </summary>
        private void TracksListView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                this.DeleteSelectedItems();
            }
        }

        /// <summary>
        /// Shows exactly one of the two captions: the stitching text when
        /// ShowFocusAsStitchingReference is true, the focus text otherwise.
        /// </summary>
        private void UpdateReferenceButtonsVisibility()
        {
            if(this.ShowFocusAsStitchingReference)
            {
                this.setAsFocusReferenceButtonTextBlock.Visibility = Visibility.Collapsed;
                this.setAsStitchingReferenceButtonTextBlock.Visibility = Visibility.Visible;
            }
            else
            {
                this.setAsFocusReferenceButtonTextBlock.Visibility = Visibility.Visible;
                this.setAsStitchingReferenceButtonTextBlock.Visibility = Visibility.Collapsed;
            }
        }

        #endregion
    }
}
