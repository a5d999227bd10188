/*
 * Shows the tracks of a multi-track acquisition setup as a list, each track holding its channels,
 * and turns mouse presses, the track menu, the Delete key and six routed commands into changes on
 * the bound MultiTrackViewModel. The view model arrives through DataContext; the constructor and
 * TrackListControl_DataContextChanged subscribe to its events and store it in multiTrackViewModel,
 * which every other handler reads. Track and channel selection live in the view models' IsSelected
 * flags, not in the ListView's own selection. The command handlers act on those flags, and
 * SetTracksListViewHeight resizes the list whenever the model reports a relevant change. Renaming
 * uses an adorner over the track's container and keeps its state in three fields until the adorner
 * is saved or cancelled.
 */
namespace Zenlelio.Micro.Acquisition.Controls
{
    using ICSharpCode.AvalonEdit.Editing;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using Zenlelio.Micro.Acquisition.ViewModels;
    using Zenlelio.Micro.Application;    
    using Zenlelio.Micro.Controls;
    using Zenlelio.Micro.CoreControls;
    using Zenlelio.Micro.Reflection;

    [SupportsAdvancedMode(true)]
    public partial class EasyScanTrackListControl : ExtendedUserControl, INotifyPropertyChanged, IDisposable
    {
        public static readonly DependencyProperty IsCompareDialogProperty =
            DependencyProperty.Register(
                "IsCompareDialog",
                typeof(bool),
                typeof(EasyScanTrackListControl),
                new FrameworkPropertyMetadata(false)); 
 
        /// <summary>
        /// Defaults to true. The XAML binds the colour buttons, the track menu button and the
        /// Rename and Reset color buttons to it, so setting it to false disables them. CanExecute
        /// is still decided by RoutedCommandCanExecute.
        /// </summary>
        public static readonly DependencyProperty IsChannelManipulationEnabledProperty =
            DependencyProperty.Register(
                "IsChannelManipulationEnabled",
                typeof(bool),
                typeof(EasyScanTrackListControl),
                new FrameworkPropertyMetadata(true)); 

        /// <summary>
        /// Changing this value only swaps which label the reference button shows, through
        /// ShowFocusAsStitchingReference_Changed. The command run by the button stays
        /// SetAsFocusReferenceChannelCommand.
        /// </summary>
        public static readonly DependencyProperty ShowFocusAsStitchingReferenceProperty =
            DependencyProperty.Register(
                "ShowFocusAsStitchingReference",
                typeof(bool),
                typeof(EasyScanTrackListControl),
                new FrameworkPropertyMetadata(false, new PropertyChangedCallback(ShowFocusAsStitchingReference_Changed))); 

        private IList selectedItemsBuffer = new ObservableCollection<TrackViewModel>();
 
        /// <summary>
        /// The commands are static, so every instance of the control shares the same objects.
        /// RoutedCommandCanExecute and RoutedCommandExecuted tell them apart by reference
        /// comparison against these fields.
        /// </summary>
        private static RoutedCommand selectedTracksDownCommand = new RoutedCommand();
        private static RoutedCommand selectedTracksUpCommand = new RoutedCommand();
        private static RoutedCommand selectAllTracksCommand = new RoutedCommand();        

        private static RoutedCommand resetDrawingBrushCommand = new RoutedCommand();

        private static RoutedCommand renameCommand = new RoutedCommand();

        private static RoutedCommand setAsFocusReferenceChannelCommand = new RoutedCommand();

        /// <summary>
        /// One popup is shared by all instances. It is created on the first colour click and
        /// re-targeted and re-bound on every later click.
        /// </summary>
        private static ColorChooserPopup colorChooserPopup;

        /// <summary>
        /// Set when a MultiTrackViewModel becomes the DataContext. It is not cleared when the
        /// DataContext changes to something else, so handlers can still see the previous model.
        /// </summary>
        private MultiTrackViewModel multiTrackViewModel;
        /// <summary>
        /// These three fields hold the state of one rename session. They are set by the Rename
        /// command and ShowEditAdorner, read by ValidateText and EditAdorner_Save, and the adorner
        /// is released by CloseEditAdorner.
        /// </summary>
        private ComboBoxEditAdorner editAdorner;
        private ListViewItem editedListViewItem;
        private ChannelViewModel editedChannelViewModel;

        public EasyScanTrackListControl()
        {
            this.InitializeComponent();

            this.DataContextChanged += this.TrackListControl_DataContextChanged;

            // DataContextChanged only reports later changes, so a DataContext that is already
            // present here is wired up directly in the same way as
            // TrackListControl_DataContextChanged does.
            MultiTrackViewModel model = this.DataContext as MultiTrackViewModel;
            if (model != null)
            {
                // Removing each handler before adding it keeps a handler from being attached twice
                // when the same model is wired more than once.
                model.PropertyChanged -= this.MultiTrackViewModel_PropertyChanged;
                model.PropertyChanged += this.MultiTrackViewModel_PropertyChanged;

                model.TracksModified -= this.MultiTrackViewModel_TracksModified;
                model.TracksModified += this.MultiTrackViewModel_TracksModified;

                this.multiTrackViewModel = model;
                this.SetTracksListViewHeight();
                this.multiTrackViewModel.RaiseAllPropertiesChanged();
            }

            // This needs the named TextBlocks that InitializeComponent creates. It applies the
            // current ShowFocusAsStitchingReference value, because the change callback only fires
            // on later changes.
            UpdateReferenceButtonsVisibility();
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        public static RoutedCommand SelectedTracksDownCommand
        {
            get { return EasyScanTrackListControl.selectedTracksDownCommand; }
        }

        public static RoutedCommand SelectedTracksUpCommand
        {
            get { return EasyScanTrackListControl.selectedTracksUpCommand; }
        }

        public static RoutedCommand SelectAllTracksCommand
        {
            get { return EasyScanTrackListControl.selectAllTracksCommand; }
        }


        public static RoutedCommand RenameCommand
        {
            get { return EasyScanTrackListControl.renameCommand; }
        }

        public static RoutedCommand ResetDrawingBrushCommand
        {
            get { return EasyScanTrackListControl.resetDrawingBrushCommand; }
        }


        public static RoutedCommand SetAsFocusReferenceChannelCommand
        {
            get { return EasyScanTrackListControl.setAsFocusReferenceChannelCommand; }
        }
     
        public bool IsCompareDialog
        {
            get { return (bool)base.GetValue(EasyScanTrackListControl.IsCompareDialogProperty); }
            set { this.SetValue(EasyScanTrackListControl.IsCompareDialogProperty, value); }
        }
       
        public bool IsChannelManipulationEnabled
        {
            get { return (bool)base.GetValue(EasyScanTrackListControl.IsChannelManipulationEnabledProperty); }
            set { this.SetValue(EasyScanTrackListControl.IsChannelManipulationEnabledProperty, value); }
        }

        public bool ShowFocusAsStitchingReference
        {
            get { return (bool)base.GetValue(EasyScanTrackListControl.ShowFocusAsStitchingReferenceProperty); }
            set { base.SetValue(EasyScanTrackListControl.ShowFocusAsStitchingReferenceProperty, value); }
        }

        #region Members of INotifyPropertyChanged          
        public void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
 
        #region IDisposable Members
        /// <summary>
        /// Detaches only from the model that is the DataContext at this moment. A model that was
        /// replaced earlier was already detached in TrackListControl_DataContextChanged.
        /// </summary>
        public void Dispose()
        {
            this.DataContextChanged -= this.TrackListControl_DataContextChanged;
     
            MultiTrackViewModel model = this.DataContext as MultiTrackViewModel;
            if (model != null)
            { 
                model.PropertyChanged -= this.MultiTrackViewModel_PropertyChanged;
                model.TracksModified -= this.MultiTrackViewModel_TracksModified;
            }
        }
        #endregion

        private static void ShowFocusAsStitchingReference_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((EasyScanTrackListControl)d).UpdateReferenceButtonsVisibility();
        }

        /// <summary>
        /// Detaches from the old model before attaching to the new one, so a replaced model no
        /// longer drives this control's height or scrolling. A non-MultiTrackViewModel DataContext
        /// only causes the detach.
        /// </summary>
        private void TrackListControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            MultiTrackViewModel oldModel = e.OldValue as MultiTrackViewModel;
            if (oldModel != null)
            {
                oldModel.PropertyChanged -= this.MultiTrackViewModel_PropertyChanged;
                oldModel.TracksModified -= this.MultiTrackViewModel_TracksModified;
            }

            MultiTrackViewModel newModel = e.NewValue as MultiTrackViewModel;
            if (newModel != null)
            {
                newModel.PropertyChanged -= this.MultiTrackViewModel_PropertyChanged;
                newModel.PropertyChanged += this.MultiTrackViewModel_PropertyChanged;

                newModel.TracksModified -= this.MultiTrackViewModel_TracksModified;
                newModel.TracksModified += this.MultiTrackViewModel_TracksModified;

                this.multiTrackViewModel = newModel;
                this.SetTracksListViewHeight();
                // After the list height is recomputed, all property notifications are raised so
                // that bindings in the template pick up the new model.
                this.multiTrackViewModel.RaiseAllPropertiesChanged();
            }
        }

        /// <summary>
        /// Every property that can change the number of tracks or channels leads to the same height
        /// recalculation. Other property names are ignored.
        /// </summary>
        private void MultiTrackViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // By the INotifyPropertyChanged convention, an empty name means that all properties
            // changed. The height is therefore recomputed here as well.
            if (e.PropertyName == string.Empty)
            {
                this.SetTracksListViewHeight();
                return;
            }

            if (e.PropertyName.Equals("HardwareExperiment", StringComparison.Ordinal))
            {
                this.SetTracksListViewHeight();
                return;
            }

            if (e.PropertyName.Equals("Setup", StringComparison.Ordinal))
            {
                this.SetTracksListViewHeight();
                return;
            }

            if (e.PropertyName.Equals("TrackViewModels", StringComparison.Ordinal))
            {
                this.SetTracksListViewHeight();
                return;
            }

            if (e.PropertyName.Equals("ChannelViewModels", StringComparison.Ordinal))
            {
                this.SetTracksListViewHeight();
                return;
            }
        }
                
        /// <summary>
        /// Moves the list's current item to the last track and scrolls it into view, so a newly
        /// added track at the end becomes visible.
        /// </summary>
        private void MultiTrackViewModel_TracksModified(object sender, ObjectDataEventArgs e)
        {
            if (this.tracksListView == null || this.tracksListView.Items == null)
            {
                return;
            }

            this.tracksListView.Items.MoveCurrentToLast();
            this.tracksListView.ScrollIntoView(this.tracksListView.Items.CurrentItem);
        }

        /// <summary>
        /// Counts tracks whose IsSelected flag is set. It returns 0 when no model is attached,
        /// which makes every count-based CanExecute test fail.
        /// </summary>
        private int GetSelectedItemsCount()
        {
            int selectedItemsCount = 0;

            if (this.multiTrackViewModel == null)
            {
                return selectedItemsCount;
            }

            foreach (TrackViewModel trackViewModel in this.multiTrackViewModel.TrackViewModels)
            {
                if (trackViewModel.IsSelected)
                {
                    selectedItemsCount++;
                }
            }

            return selectedItemsCount;
        }

        /// <summary>
        /// Searches linearly by Setup equality and returns null when no track view model wraps the
        /// given setup. The move commands use it to find what to scroll to after a TrackSetup has
        /// been moved.
        /// </summary>
        private TrackViewModel GetTrackViewModelFromTrack(TrackSetup track)
        {
            foreach (TrackViewModel trackViewModel in this.multiTrackViewModel.TrackViewModels)
            {
                if (trackViewModel.Setup.Equals(track))
                {
                    return trackViewModel;
                }
            }

            return null;
        }

        /// <summary>
        /// Rules: Up, Down and Reset color need at least one selected track. Select all is always
        /// available. Rename needs exactly one selected track holding exactly one selected channel.
        /// The focus reference command needs exactly one selected track.
        /// </summary>
        private void RoutedCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The default is false, so a command whose test fails falls through the remaining
            // branches without being enabled.
            e.CanExecute = false;

            if (e.Command == EasyScanTrackListControl.selectedTracksDownCommand)
            {
                if (this.GetSelectedItemsCount() > 0)
                {
                    e.CanExecute = true;
                    return;
                }
            }

            if (e.Command == EasyScanTrackListControl.selectedTracksUpCommand)
            {
                if (this.GetSelectedItemsCount() > 0)
                {
                    e.CanExecute = true;
                    return;
                }
            }

            if (e.Command == EasyScanTrackListControl.selectAllTracksCommand)
            {
                e.CanExecute = true;
                return;
            }

            // Rename always returns from its branch. With one selected track it looks only at that
            // track's channel selection. For example, one selected track with two selected
            // channels leaves the command disabled.
            if (e.Command == EasyScanTrackListControl.renameCommand)
            {
                if (this.GetSelectedItemsCount() == 1)
                {
                    foreach (TrackViewModel trackViewModel in this.multiTrackViewModel.TrackViewModels)
                    {
                        if (trackViewModel.IsSelected)
                        {
                            if (trackViewModel.GetSelectedChannelsCount() == 1)
                            {
                                e.CanExecute = true;
                            }

                            // Only one track is selected at this point, so the search stops at the
                            // first selected track.
                            break;
                        }
                    }
                }
                return;
            }

            if (e.Command == EasyScanTrackListControl.resetDrawingBrushCommand)
            {
                if (this.GetSelectedItemsCount() > 0)
                {
                    e.CanExecute = true;
                    return;
                }
            }          

            // A selected channel is not checked here. When the selected track has no selected
            // channel, the command runs but does nothing.
            if (e.Command == EasyScanTrackListControl.setAsFocusReferenceChannelCommand)
            {
                if (this.GetSelectedItemsCount() == 1)
                {
                    e.CanExecute = true;
                }
            }
        }

        /// <summary>
        /// The index pairs are gathered from TrackViewModels, but the tracks are moved in
        /// Setup.Tracks. The view models are expected to follow the setup's order.
        /// </summary>
        private void RoutedCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == EasyScanTrackListControl.selectedTracksDownCommand)
            {
                List<Tuple<int, int>> items = new List<Tuple<int, int>>();

                // Scanning from the end lets a block of selected tracks move down together. For
                // example, with A B C D and B and C selected, the pairs are (2,3) then (1,2): A B
                // D C and then A D B C. A selected last track gets no pair.
                for (int i = this.multiTrackViewModel.TrackViewModels.Count - 1; i >= 0; i--)
                {
                    if (this.multiTrackViewModel.TrackViewModels[i].IsSelected)
                    {
                        if (i < this.multiTrackViewModel.TrackViewModels.Count - 1 && (!this.multiTrackViewModel.TrackViewModels[i + 1].IsSelected || items.Any(t => t.Item1 == i + 1)))
                        {
                            items.Add(new Tuple<int, int>(i, i + 1));
                        }
                    }
                }

                // Each move removes the track and inserts it one place further on, which swaps it
                // with its neighbour.
                foreach (Tuple<int, int> item in items)
                {
                    TrackSetup track = this.multiTrackViewModel.Setup.Tracks[item.Item1];
                    this.multiTrackViewModel.Setup.Tracks.RemoveAt(item.Item1);
                    this.multiTrackViewModel.Setup.Tracks.Insert(item.Item2, track);

                    // Scrolls to each moved track so that it stays visible in the list.
                    TrackViewModel trackViewModel = this.GetTrackViewModelFromTrack(track);
                    if (trackViewModel != null)
                    {
                        this.tracksListView.ScrollIntoView(trackViewModel);
                    }
                }

                return;
            }


            if (e.Command == EasyScanTrackListControl.selectedTracksUpCommand)
            {
                List<Tuple<int, int>> items = new List<Tuple<int, int>>();

                // Scanning from the start keeps a selected block in order. For example, with A B C
                // D and B and C selected, the pairs are (1,0) then (2,1): B A C D and then B C A
                // D. A selected first track gets no pair.
                for (int i = 0; i < this.multiTrackViewModel.TrackViewModels.Count; i++)
                {
                    if (this.multiTrackViewModel.TrackViewModels[i].IsSelected)
                    {
                        if (i > 0 && (!this.multiTrackViewModel.TrackViewModels[i - 1].IsSelected || items.Any(t => t.Item1 == i - 1)))
                        {
                            items.Add(new Tuple<int, int>(i, i - 1));
                        }
                    }
                }

                foreach (Tuple<int, int> item in items)
                {
                    TrackSetup track = this.multiTrackViewModel.Setup.Tracks[item.Item1];
                    this.multiTrackViewModel.Setup.Tracks.RemoveAt(item.Item1);
                    this.multiTrackViewModel.Setup.Tracks.Insert(item.Item2, track);

                    TrackViewModel trackViewModel = this.GetTrackViewModelFromTrack(track);
                    if (trackViewModel != null)
                    {
                        this.tracksListView.ScrollIntoView(trackViewModel);
                    }
                }

                return;
            }

            if (e.Command == EasyScanTrackListControl.selectAllTracksCommand)
            {
                foreach (TrackViewModel trackViewModel in this.multiTrackViewModel.TrackViewModels)
                {
                    trackViewModel.IsSelected = true;
                }

                return;
            }

            // This repeats the CanExecute checks because Executed can still be invoked directly.
            if (e.Command == EasyScanTrackListControl.renameCommand)
            {
                if (this.GetSelectedItemsCount() == 1)
                {
                    foreach (TrackViewModel trackViewModel in this.multiTrackViewModel.TrackViewModels)
                    {
                        if (trackViewModel.IsSelected)
                        {
                            if (trackViewModel.GetSelectedChannelsCount() == 1)
                            {
                                // The adorner is placed on the ListViewItem container of the
                                // selected track. ContainerFromItem gives null when the container
                                // has not been generated, and ShowEditAdorner then returns without
                                // creating an adorner.
                                this.editedListViewItem = this.tracksListView.ItemContainerGenerator.ContainerFromItem(trackViewModel) as ListViewItem; 
                                this.ShowEditAdorner();
                                if (this.editAdorner == null)
                                {
                                    break;
                                }

                                // The channel being renamed must be stored before any validation
                                // runs, because ValidateText excludes this channel from the
                                // duplicate-name check.
                                this.editedChannelViewModel = trackViewModel.GetFirstSelectedChannelViewModel();
                                this.editAdorner.Text = this.editedChannelViewModel.Name;
                            }

                            break;
                        }                       
                    }
                }

                return;
            }

            // Affects only selected channels inside selected tracks. A selected channel in an
            // unselected track keeps its colour.
            if (e.Command == EasyScanTrackListControl.resetDrawingBrushCommand)
            {
                foreach (TrackViewModel trackViewModel in this.multiTrackViewModel.TrackViewModels)
                {
                    if (trackViewModel.IsSelected)
                    {
                        foreach (ChannelViewModel channelViewModel in trackViewModel.ChannelViewModels)
                        {
                            if (channelViewModel.IsSelected)
                            {
                                // A fluorescence contrast channel gets back the colour its
                                // contrast object reports as original. Any other contrast type is
                                // reset to Transparent.
                                Zenlelio.Micro.LM.FluorescenceContrastObject fluorescenceContrastObject = channelViewModel.SelectedChannelContrastObject as Zenlelio.Micro.LM.FluorescenceContrastObject;
                                if (fluorescenceContrastObject != null)
                                {
                                    channelViewModel.PseudoColor = fluorescenceContrastObject.GetOriginalColor();
                                }
                                else
                                {
                                    channelViewModel.PseudoColor = Colors.Transparent;
                                }
                            }
                        }
                    }
                }

                return;
            }
     
            // Uses the first selected channel of the single selected track. It does nothing when
            // there is no selected channel or the owner is not a TransactedExperimentViewModel.
            if (e.Command == EasyScanTrackListControl.setAsFocusReferenceChannelCommand)
            {
                if (GetSelectedItemsCount() == 1)
                {
                    // get selected track
                    TrackViewModel selectedTrack = null;
                    foreach (TrackViewModel trackViewModel in this.multiTrackViewModel.TrackViewModels)
                    {
                        if (trackViewModel.IsSelected)
                        {
                            selectedTrack = trackViewModel;
                            break;
                        }
                    }

                    // get selected channel
                    if (selectedTrack != null)
                    {
                        ChannelViewModel selectedChannel = null;
                        foreach (ChannelViewModel channelViewModel in selectedTrack.ChannelViewModels)
                        {
                            if (channelViewModel.IsSelected)
                            {
                                selectedChannel = channelViewModel;
                                break;
                            }
                        }

                        if (selectedChannel != null)
                        {
                            // The focus strategy is reached through the owner experiment view
                            // model. The selection is passed to it as a pairing of track setup and
                            // channel setup.
                            TransactedExperimentViewModel experimentViewModel =
                                this.multiTrackViewModel.OwnerViewModel as TransactedExperimentViewModel;
                            if (experimentViewModel != null)
                            {
                                var trackChannelContainer = new TrackChannelContainer(selectedTrack.Setup, selectedChannel.Setup);
                                experimentViewModel.FocusStrategyViewModel.SetAsFocusReferenceChannel(trackChannelContainer);
                            }
                        }
                    }
                }

                return;
            }

            // Commands that none of the branches above recognise are passed on to
            // ApplicationCommandManager.
            ApplicationCommandManager.InvokeRoutedCommand(sender, e);
        }
             

        /// <summary>
        /// Removes every selected track view model and then selects one track near the removed
        /// ones.
        /// </summary>
        private void DeleteSelectedItems()
        {
            int selectionIndex = 0;

            // Iterating backwards means RemoveAt only shifts indices that have already been
            // visited. The first removal met is therefore the highest removed index.
            for (int i = multiTrackViewModel.TrackViewModels.Count - 1; i >= 0; i--)
            {
                if (multiTrackViewModel.TrackViewModels[i].IsSelected)
                {
                    multiTrackViewModel.TrackViewModels.RemoveAt(i);

                    if (i > selectionIndex)
                    {
                        selectionIndex = i;
                    }
                }
            }

            // Clamps the highest removed index to the new last index. For example, with five
            // tracks and indices 1 and 3 selected, both are removed, 3 clamps to 2 and track 2 is
            // selected. If every track is removed, the count is 0, the index becomes -1 and
            // nothing is selected.
            selectionIndex = selectionIndex < multiTrackViewModel.TrackViewModels.Count ? selectionIndex : multiTrackViewModel.TrackViewModels.Count - 1;
            if (selectionIndex >= 0)
            {
                multiTrackViewModel.TrackViewModels[selectionIndex].IsSelected = true;
            }
        }

        /// <summary>
        /// Does nothing when there is no container or no adorner layer above it, and editAdorner
        /// then keeps its previous value.
        /// </summary>
        private void ShowEditAdorner()
        {
            if (this.editedListViewItem == null)
            {
                return;
            }

            AdornerLayer myAdornerLayer = AdornerLayer.GetAdornerLayer(this.editedListViewItem);
            if (myAdornerLayer == null)
            {
                return;
            }

            // Closes any open rename first, so only one adorner is attached at a time and its
            // handlers are detached.
            if (this.editAdorner != null)
            {
                this.CloseEditAdorner();
            }

            this.editAdorner = new ComboBoxEditAdorner(this.editedListViewItem);
            myAdornerLayer.Add(this.editAdorner);

            this.editAdorner.Cancel += this.EditAdorner_Cancel;
            this.editAdorner.Save += this.EditAdorner_Save;
            // The adorner calls this delegate with the typed text. A null return means the text is
            // acceptable, and any other return is the message to show.
            this.editAdorner.TextValidation = this.ValidateText;
        }

        /// <summary>
        /// Rejects empty text and any name already used by another channel in any track. The
        /// comparison uses string equality and is case-sensitive, so "GFP" and "gfp" are not
        /// treated as duplicates.
        /// </summary>
        private string ValidateText(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return Zenlelio.Micro.Localizer.Instance.GetGroupedString("MultiTrackControl", "RenameChannelNameEmpty", "The channel name must be a least one character long!");
            }

            foreach (TrackViewModel track in this.multiTrackViewModel.TrackViewModels)
            {
                foreach (ChannelViewModel channel in track.ChannelViewModels)
                {
                    // Skipping the edited channel lets the user save its unchanged current name.
                    if (channel.Name == text && channel != editedChannelViewModel)
                    {
                        return Zenlelio.Micro.Localizer.Instance.GetGroupedString("MultiTrackControl", "RenameChannelNameAlreadyUsed", "This name is already used as channel name!");
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Writes the typed text into the channel view model and then removes the adorner.
        /// </summary>
        private void EditAdorner_Save(object sender, System.EventArgs e)
        {
            this.editedChannelViewModel.Name = this.editAdorner.Text;
            this.CloseEditAdorner();
        }

        private void EditAdorner_Cancel(object sender, System.EventArgs e)
        {
            this.CloseEditAdorner();
        }

        /// <summary>
        /// Looks up the adorner layer through editedListViewItem. If that layer cannot be found,
        /// the adorner stays attached and editAdorner keeps its reference.
        /// </summary>
        private void CloseEditAdorner()
        {
            if (this.editAdorner == null)
            {
                return;
            }

            AdornerLayer myAdornerLayer = AdornerLayer.GetAdornerLayer(this.editedListViewItem);
            if (myAdornerLayer == null)
            {
                return;
            }

            this.editAdorner.Cancel -= this.EditAdorner_Cancel;
            this.editAdorner.Save -= this.EditAdorner_Save;

            // Handlers are detached before the adorner is removed and disposed. Setting the field
            // to null marks that no rename is active.
            myAdornerLayer.Remove(this.editAdorner);
            this.editAdorner.Dispose();
            this.editAdorner = null;
        }

        /// <summary>
        /// Opens the shared colour popup next to the clicked channel's colour button. Clicks from
        /// any other sender or DataContext are ignored.
        /// </summary>
        private void ColorButton_Click(object sender, RoutedEventArgs e)
        {
            Button colorButton = sender as Button;
            if (colorButton == null)
            {
                return;
            }

            ChannelViewModel channelViewModel = colorButton.DataContext as ChannelViewModel;
            if (channelViewModel == null)
            {
                return;
            }

            // create color popup as singleton
            if (colorChooserPopup == null)
            {
                // These settings are applied only once, when the popup is created, and are kept
                // for every later click.
                colorChooserPopup = new ColorChooserPopup();
                colorChooserPopup.HasNoneOption = true;
                colorChooserPopup.Placement = PlacementMode.Right;
                colorChooserPopup.Uid = "MultiTrack_ColorChooser_PopupUid";
            }

            // set spot position
            colorChooserPopup.PlacementTarget = colorButton;

            // setting color binding
            var colorBinding = new Binding();
            // The popup's colour is bound to the channel's Setup. The swatch in the template binds
            // to the channel view model's PseudoColor instead. Each click replaces the previous
            // binding, so the popup follows the latest channel.
            colorBinding.Source = channelViewModel.Setup;
            colorBinding.Path = new PropertyPath("PseudoColor");
            colorChooserPopup.SetBinding(ColorChooserPopup.ColorProperty, colorBinding);

            colorChooserPopup.IsOpen = true;
        }

        /// <summary>
        /// Sizes the list by the total number of channels across all tracks, because each channel
        /// row in the template is 19 units high.
        /// </summary>
        private void SetTracksListViewHeight()
        {
            int channelsCount = 0;
            if (this.multiTrackViewModel != null)
            {
                foreach (TrackViewModel trackViewModel in this.multiTrackViewModel.TrackViewModels)
                {
                    channelsCount += trackViewModel.ChannelViewModels.Count;
                }
            }

            // The count is clamped between 3 and 6 rows. For example, 2 channels give 3 × 19 = 57
            // and 8 channels give 6 × 19 = 114. Each enabled list control bar or heading then adds
            // 20.
            this.tracksListView.Height = Math.Min(6, Math.Max(3, channelsCount)) * 19;
            if (this.tracksListView.IsListControlEnabled)
            {
                this.tracksListView.Height = this.tracksListView.Height + 20;
            }

            if (this.tracksListView.IsHeadingEnabled)
            {
                this.tracksListView.Height = this.tracksListView.Height + 20;
            }
        }

        /// <summary>
        /// Clicks on a CheckBox or on the track's menu button do not change the selection, so
        /// opening the menu keeps the current selection.
        /// </summary>
        private void TrackBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.Source is CheckBox || e.Source is MenuButton)
            {
                return;
            }

            FrameworkElement element = sender as FrameworkElement;
            if (element == null)
            {
                return;
            }

            TrackViewModel trackViewModel = element.DataContext as TrackViewModel;
            if (trackViewModel == null)
            {
                return;
            }

            // Only the left Ctrl key toggles. Together the two branches flip IsSelected and leave
            // the other tracks unchanged.
            if (Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                if (trackViewModel.IsSelected)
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
                // A plain click selects this track and asks the model to deselect the others.
                trackViewModel.IsSelected = true;
                this.DeselectAllBut(trackViewModel);
            }
        }

        /// <summary>
        /// Clicks on the colour button are ignored. The handler does not mark the event handled, so
        /// a press on the channel text also bubbles up to the enclosing track border's
        /// TrackBorder_MouseDown.
        /// </summary>
        private void ChannelItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.Source is CheckBox || e.Source is Button)
            {
                return;
            }

            FrameworkElement element = sender as FrameworkElement;
            if (element == null)
            {
                return;
            }

            ChannelViewModel channelViewModel = (element.DataContext as ChannelViewModel);
            if (channelViewModel == null)
            {
                return;
            }

            // The owner must be a TrackViewModel, because a plain click narrows the selection down
            // to that track.
            TrackViewModel trackViewModel = channelViewModel.OwnerViewModel as TrackViewModel;
            if (trackViewModel == null)
            {
                return;
            }

            if (Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                if (channelViewModel.IsSelected)
                {
                    channelViewModel.IsSelected = !channelViewModel.IsSelected;
                }
                else
                {
                    channelViewModel.IsSelected = true;
                }
            }
            else
            {
                // Selects the channel and passes the owner track to DeselectAllBut. What happens
                // to other channels depends on MultiTrackViewModel.DeselectAllBut.
                channelViewModel.IsSelected = true;
                this.DeselectAllBut(trackViewModel);
            }
        }

        /// <summary>
        /// Passes the track's Setup, because the model identifies tracks by setup. It is a no-op
        /// when no model is attached.
        /// </summary>
        private void DeselectAllBut(TrackViewModel trackViewModel)
        {
            if (this.multiTrackViewModel == null)
            {
                return;
            }

            this.multiTrackViewModel.DeselectAllBut(trackViewModel.Setup);
        }

        /// <summary>
        /// Reads the track from the menu button's DataContext and opens the model's contrast window
        /// for that track's setup.
        /// </summary>
        private void AddChannelToTrack_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as FrameworkElement;
            if (button == null)
            {
                return;
            }

            TrackViewModel trackViewModel = button.DataContext as TrackViewModel;
            // CanChannelsBeAdded is checked again even though it already disables the menu entry
            // in the XAML.
            if (trackViewModel == null || !trackViewModel.CanChannelsBeAdded)
            {
                return;
            }

            // The model is taken from the list's DataContext at click time, not from the
            // multiTrackViewModel field.
            MultiTrackViewModel multiTrackViewModel = this.tracksListView.DataContext as MultiTrackViewModel;
            if (multiTrackViewModel == null)
            {
                return;
            }

            multiTrackViewModel.OpenContrastWindow(trackViewModel.Setup);

            // The menu holds plain Buttons instead of menu items, so clicking one does not close
            // it. It is therefore closed explicitly after the action.
            ContextMenu contextMenu = ExtendedVisualTreeHelper.FindVisualParent(button, typeof(ContextMenu), false) as ContextMenu;
            if (contextMenu != null)
            {
                contextMenu.IsOpen = false;
            }
        }

        /// <summary>
        /// Removes the selected channels of this track through the model and then closes the menu.
        /// </summary>
        private void DeleteSelectedChannelFromTrack_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as FrameworkElement;
            if (button == null)
            {
                return;
            }

            TrackViewModel trackViewModel = button.DataContext as TrackViewModel;
            if (trackViewModel == null)
            {
                return;
            }

            MultiTrackViewModel multiTrackViewModel = this.tracksListView.DataContext as MultiTrackViewModel;
            if (multiTrackViewModel == null)
            {
                return;
            }

            // If the track still exists afterwards, its selection is cleared, so track-level
            // commands are no longer enabled for it.
            multiTrackViewModel.RemoveSelectedChannels(trackViewModel);

            // in case we removed the last channel from the track -> track will also be removed
            if (multiTrackViewModel.TrackViewModels.Contains(trackViewModel))
            {
                trackViewModel.IsSelected = false;
            }

            ContextMenu contextMenu = ExtendedVisualTreeHelper.FindVisualParent(button, typeof(ContextMenu), false) as ContextMenu;
            if (contextMenu != null)
            {
                contextMenu.IsOpen = false;
            }
        }

        /// <summary>
        /// Moves each selected channel one place up, unless it is first or the channel above it is
        /// also selected.
        /// </summary>
        private void MoveSelectedChannelUpWithinTrack_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as FrameworkElement;
            if (button == null)
            {
                return;
            }

            TrackViewModel trackViewModel = button.DataContext as TrackViewModel;
            if (trackViewModel == null)
            {
                return;
            }

            for (int i = 0; i < trackViewModel.ChannelViewModels.Count; i++)
            {
                ChannelViewModel selectedChannelViewModel = trackViewModel.ChannelViewModels[i];
                if (selectedChannelViewModel == null || !selectedChannelViewModel.IsSelected)
                {
                    continue;
                }

                if (i <= 0)
                {
                    continue;
                }
                
                ChannelViewModel channelViewModel = trackViewModel.ChannelViewModels[i - 1];
                // Skipping a move when the neighbour is selected keeps a selected block together.
                // For example, with W X Y Z and X and Y selected, X moves to give X W Y Z, then Y
                // moves to give X Y W Z. With W and X selected, nothing moves.
                if (channelViewModel == null || channelViewModel.IsSelected)
                {
                    continue;
                }

                // Move shifts the item within the collection. Scanning upwards means an item that
                // was just moved is not visited again.
                trackViewModel.ChannelViewModels.Move(i, i - 1);
                this.tracksListView.ScrollIntoView(trackViewModel.ChannelViewModels[i - 1]);
            }
        }

        /// <summary>
        /// Mirrors the upward move. It scans from the end so that a selected block moves down one
        /// place together, and the last channel and channels followed by a selected one stay put.
        /// </summary>
        private void MoveSelectedChannelDownWithinTrack_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as FrameworkElement;
            if (button == null)
            {
                return;
            }

            TrackViewModel trackViewModel = button.DataContext as TrackViewModel;
            if (trackViewModel == null)
            {
                return;
            }
            
            for (int i = trackViewModel.ChannelViewModels.Count - 1; i >= 0; i--)
            {
                ChannelViewModel selectedChannelViewModel = trackViewModel.ChannelViewModels[i];
                if (selectedChannelViewModel == null || !selectedChannelViewModel.IsSelected)
                {
                    continue;
                }

                if (i >= trackViewModel.ChannelViewModels.Count - 1)
                {
                    continue;
                }

                ChannelViewModel channelViewModel = trackViewModel.ChannelViewModels[i + 1];
                if (channelViewModel == null || channelViewModel.IsSelected)
                {
                    continue;
                }

                trackViewModel.ChannelViewModels.Move(i, i + 1);
                this.tracksListView.ScrollIntoView(trackViewModel.ChannelViewModels[i + 1]);
            }
        }

        /// <summary>
        /// Delete removes the selected tracks. Other keys are ignored, and the event is not marked
        /// handled.
        /// </summary>
        private void TracksListView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                this.DeleteSelectedItems();
            }
        }

        /// <summary>
        /// Both labels sit in the same grid cell of one button, so collapsing one and showing the
        /// other switches the button's text without changing its command.
        /// </summary>
        private void UpdateReferenceButtonsVisibility()
        {
            if (this.ShowFocusAsStitchingReference)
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
    }
}
