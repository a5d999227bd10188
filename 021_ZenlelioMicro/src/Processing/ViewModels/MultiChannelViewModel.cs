/*
 * Keeps the editable channel list of an image import, and its own delete paths never leave it
 * empty: the constructor, DeleteChannel and DeleteAllChannels each refill it with one channel that
 * gets the DAPI dye when that dye is listed. Routed commands reach the add, duplicate, delete,
 * move and brush actions through the CommandSink filled in RegisterCommands. Every structural
 * change and every channel rename passes through OnChannelsModified, which renumbers the channels
 * from 1 and raises ChannelModified.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

using CyriTix.View;
using Zenlelio.Micro.LM;
using Zenlelio.Micro.Processing.Import;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Processing.Controls;

namespace Zenlelio.Micro.Processing.ViewModels
{
  #region Classes

  [DataContextEntry("MultiChannelViewModel")]
  public class MultiChannelViewModel : Zenlelio.Micro.ViewModelBase, ICommandSink, IMultiChannelViewModel
  {
    #region Constructors

    /// <summary>
    /// Order matters: the collection must exist before AddChannel writes to it, and commandSink
    /// must exist before RegisterCommands fills it; AddChannel selects this first channel because
    /// the count becomes 1.
    /// </summary>
    public MultiChannelViewModel()
    {
      this.channels = new ObservableCollection<ImportChannelViewModel>();
      this.AddChannel();

      // When no entry is named DAPI, the first channel keeps its initial contrast object.
      var defaultObj = this.GetDefaultChannelContrastObject();
      if (defaultObj != null)
        this.Channels[0].SelectedContrastObject = defaultObj;

      this.commandSink = new CommandSink();
      this.RegisterCommands();
    }

    #endregion Constructors

    #region Fields

    /// <summary>
    /// Readonly, so the instance bound through Channels is never replaced; every edit changes its
    /// contents instead.
    /// </summary>
    private readonly ObservableCollection<ImportChannelViewModel> channels;
    private readonly CommandSink commandSink;

    private bool areChannelsVisible = true;
    private ImportChannelViewModel selectedChannel;
    private bool useChannelAsIdentifier;
    /// <summary>
    /// Lazy cache for AvailableDyes, filled on first read and kept afterwards, so later changes in
    /// DyeManager are not seen.
    /// </summary>
    private IList<ChannelContrastObject> availableDyes;

    #endregion Fields

    #region Events

    /// <summary>
    /// The argument is the affected channel for renames, moves and duplicates, and null for add,
    /// delete, delete-all and the identifier switch.
    /// </summary>
    public event EventHandler<EventArgs<ImportChannelViewModel>> ChannelModified;

    #endregion Events

    #region Properties

    public IList<ChannelContrastObject> AvailableDyes
    {
      get
      {
        if (this.availableDyes != null)
          return this.availableDyes;

        // Cast widens the element type so the contrasting methods can join the same list.
        var list = DyeManager.Instance.AllDyes.Select(exemlDataSet => new FluorescenceContrastObject(exemlDataSet)).Cast<ChannelContrastObject>().ToList();
        list.AddRange(DyeManager.Instance.ContrastingMethods);
        // Ordinal comparison sorts by character code, so uppercase names come before lowercase
        // ones: Zeta sorts before alpha.
        list.Sort((x, y) => String.CompareOrdinal(x.Name, y.Name));

        this.availableDyes = list;
        return this.availableDyes;
      }
    }

    public bool AreChannelsVisible
    {
      get
      {
        return areChannelsVisible;
      }
      set
      {
        areChannelsVisible = value;
        OnPropertyChanged("AreChannelsVisible");
      }
    }

    public ObservableCollection<ImportChannelViewModel> Channels
    {
      get
      {
        return this.channels;
      }
    }

    public ImportChannelViewModel SelectedChannel
    {
      get
      {
        return this.selectedChannel;
      }
      set
      {
        // Raises only PropertyChanged, not ChannelModified; the command gates read this value.
        this.selectedChannel = value;
        this.OnPropertyChanged("SelectedChannel");
      }
    }

    public bool UseChannelAsIdentifier
    {
      get
      {
        // Reads false whenever the list is empty, even if the stored flag is true.
        return this.useChannelAsIdentifier && this.IsUseChannelAsIdentifierEnabled;
      }

      set
      {
        // Compares with the stored flag, not with the getter; only a real change raises
        // ChannelModified with null.
        if (value != this.useChannelAsIdentifier)
        {
          this.useChannelAsIdentifier = value;
          this.OnPropertyChanged("UseChannelAsIdentifier");
          this.OnChannelsModified(null);
        }
      }
    }

    public bool IsUseChannelAsIdentifierEnabled
    {
      get
      {
        // Has no backing field, so OnChannelsModified raises its change notice explicitly.
        return this.Channels.Count > 0;
      }
    }

    #endregion Properties

    #region Methods

    public IList<ImportChannelSettings> GetImportChannelSettings()
    {
      // Builds a fresh list in the current display order, so it follows any reordering done with
      // the move commands.
      var list = new List<ImportChannelSettings>(this.Channels.Count);

      foreach (var channel in this.Channels)
      {
        list.Add(new ImportChannelSettings(channel.ChannelSetting));
      }

      return list;
    }

    /// <summary>
    /// Leaves exactly one channel, with the DAPI default when available; clearing the switch raises
    /// ChannelModified again only if the switch was on.
    /// </summary>
    public void ResetToDefault()
    {
      this.DeleteAllChannels();

      var defaultObj = AvailableDyes.FirstOrDefault(availableDye => availableDye.Name.Equals("DAPI", StringComparison.CurrentCultureIgnoreCase));
      if (defaultObj != null)
        this.Channels[0].SelectedContrastObject = defaultObj;

      this.UseChannelAsIdentifier = false;
    }

    #region ICommandSink Members

    public bool CanExecuteCommand(ICommand command, object parameter, out bool handled)
    {
      return this.commandSink.CanExecuteCommand(command, parameter, out handled);
    }

    public void ExecuteCommand(ICommand command, object parameter, out bool handled)
    {
      this.commandSink.ExecuteCommand(command, parameter, out handled);
    }

    #endregion ICommandSink Members

    /// <summary>
    /// Registers all supported commands with the command sink.
    /// </summary>
    private void RegisterCommands()
    {
      // Each entry pairs a gate with an action and ignores the parameter o; duplicate and
      // reset-brush share IsChannelSelected as their gate.
      this.commandSink.RegisterCommand(SelectedChannelDownCommand, o => this.CanMoveChannel, o => this.MoveChannelDown());
      this.commandSink.RegisterCommand(SelectedChannelUpCommand, o => this.CanMoveChannel, o => this.MoveChannelUp());
      this.commandSink.RegisterCommand(DuplicateChannelCommand, o => this.IsChannelSelected, o => this.DuplicateChannel());
      this.commandSink.RegisterCommand(DeleteChannelCommand, o => this.CanDeleteChannel, o => this.DeleteChannel());
      this.commandSink.RegisterCommand(AddChannelCommand, o => this.CanAddChannel, o => this.AddChannel());
      this.commandSink.RegisterCommand(DeleteAllChannelsCommand, o => this.CanDeleteAllChannels, o => this.DeleteAllChannels());
      this.commandSink.RegisterCommand(ResetDrawingBrushCommand, o => this.IsChannelSelected, o => this.ResetDrawingBrush());
    }

    /// <summary>
    /// Updates the nummbers of the imported channels view model
    /// </summary>
    private void UpdateChannelNumbers()
    {
      foreach (var viewModel in Channels)
      {
        // Numbers are 1-based positions: after the third of three channels moves up, it becomes
        // number 2.
        viewModel.ChannelNumber = Channels.IndexOf(viewModel) + 1;
      }
    }

    private void OnChannelsModified(ImportChannelViewModel modifiedChannel)
    {
      // Renumbering first means ChannelModified listeners already see the final numbers.
      UpdateChannelNumbers();

      OnPropertyChanged("IsUseChannelAsIdentifierEnabled");

      if (this.ChannelModified != null)
        this.ChannelModified(this, new EventArgs<ImportChannelViewModel>(modifiedChannel));
    }

    #endregion Methods

    #region Commands

    /// <summary>
    /// Static, so all instances share the same command objects; each instance attaches its own
    /// handlers in RegisterCommands.
    /// </summary>
    public static RoutedCommand SelectedChannelDownCommand = new RoutedCommand();
    public static RoutedCommand SelectedChannelUpCommand = new RoutedCommand();
    public static RoutedCommand DuplicateChannelCommand = new RoutedCommand();
    public static RoutedCommand AddChannelCommand = new RoutedCommand();
    public static RoutedCommand DeleteChannelCommand = new RoutedCommand();
    public static RoutedCommand DeleteAllChannelsCommand = new RoutedCommand();
    public static RoutedCommand ResetDrawingBrushCommand = new RoutedCommand();

    #endregion Commands

    private void ChannelSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Only a Name change counts; colour and selection changes also arrive here but are ignored.
      if (e.PropertyName.Equals("Name"))
      {
        foreach (var importChannelViewModel in this.channels)
        {
          if (importChannelViewModel.ChannelSetting.Equals(sender as ChannelSetting))
          {
            this.OnChannelsModified(importChannelViewModel);
            return;
          }
        }
      }
    }

    private string GetUniqueChannelName(int count, string desiredName)
    {
      // Counts of 0 and 1 add no suffix and higher counts append the number; a clash retries
      // recursively with the count plus one. With Ch and Ch2 present, a call with 2 and Ch tries
      // Ch2 and returns Ch3, while duplicating Ch2 gives Ch22.
      var retVal = desiredName + (count == 0 || count == 1 ? String.Empty : count.ToString());

      foreach (var channel in Channels)
      {
        if (channel.ChannelSetting.Name == retVal)
        {
          count++;
          retVal = this.GetUniqueChannelName(count, desiredName);
        }
      }

      return retVal;
    }

    private ChannelContrastObject GetDefaultChannelContrastObject()
    {
      // Compares case-insensitively under the current culture; returns null when no dye is named
      // DAPI, and callers then change nothing.
      var defaultObj = AvailableDyes.FirstOrDefault(availableDye => availableDye.Name.Equals("DAPI", StringComparison.CurrentCultureIgnoreCase));
      return defaultObj;
    }

    #region CommandHandling

    #region SelectedChannelQuickViewDown Command

    public bool IsChannelSelected
    {
      get
      {
        return this.SelectedChannel != null;
      }
    }

    public bool CanMoveChannel
    {
      get
      {
        // Ignores position, so moving the bottom channel down stays enabled, and MoveChannelDown
        // then does nothing.
        return this.channels.Count > 1 && this.SelectedChannel != null;
      }
    }

    public void MoveChannelDown()
    {
      if (this.SelectedChannel != null)
      {
        int index = this.channels.IndexOf(this.SelectedChannel);
        // The bottom channel stays where it is; otherwise SelectedChannel follows the move, e.g.
        // index 1 of three goes to index 2 and becomes number 3.
        if (index < this.channels.Count - 1)
        {
          this.channels.Move(index, index + 1);
          this.OnChannelsModified(this.SelectedChannel);
        }
      }
    }

    #endregion SelectedChannelQuickViewDown Command

    #region SelectedChannelQuickViewUp Command

    public void MoveChannelUp()
    {
      if (this.SelectedChannel != null)
      {
        int index = this.channels.IndexOf(this.SelectedChannel);
        if (index > 0)
        {
          this.channels.Move(index, index - 1);
          this.OnChannelsModified(this.SelectedChannel);
        }
      }
    }

    #endregion SelectedChannelQuickViewUp Command

    #region DuplicateChannel Command

    public void DuplicateChannel()
    {
      // Assumes the selected channel has a contrast object, which the gate does not check; the
      // name is set before the handler is attached, so building the copy raises no rename notice.
      var newSetting = new ChannelSetting
      {
        Color = this.SelectedChannel.ChannelSetting.Color,
        DyeName = this.SelectedChannel.SelectedContrastObject.Name,
        Name = this.GetUniqueChannelName(2, this.SelectedChannel.ChannelSetting.Name),
      };

      newSetting.PropertyChanged += this.ChannelSetting_PropertyChanged;
      newSetting.IsSelected = true;

      var newViewModel = new ImportChannelViewModel(newSetting) { SelectedContrastObject = this.SelectedChannel.SelectedContrastObject };
      // Appended at the end, not beside its source; SelectedChannel stays on the original even
      // though the copy's setting is marked selected.
      this.Channels.Add(newViewModel);
      this.OnChannelsModified(newViewModel);
    }

    #endregion DuplicateChannel Command

    #region AddChannel Command

    protected void AddChannel()
    {
      var channelSetting = new ChannelSetting();

      channelSetting.PropertyChanged += this.ChannelSetting_PropertyChanged;
      channelSetting.IsSelected = true;

      this.Channels.Add(new ImportChannelViewModel(channelSetting));
      // Only the first channel added to an empty list is selected automatically; adding to a
      // non-empty list keeps the current selection.
      if (this.Channels.Count == 1)
      {
        this.SelectedChannel = this.Channels[0];
      }
      this.OnChannelsModified(null);
    }

    protected bool CanAddChannel
    {
      get
      {
        // Limits only the add command to 32 channels; the constructor and delete paths call
        // AddChannel directly, always on an empty list.
        return this.Channels.Count < 32;
      }
    }

    #endregion AddChannel Command

    #region DeleteChannel Command

    public bool CanDeleteChannel
    {
      get
      {
        return this.IsChannelSelected;
      }
    }

    public void DeleteChannel()
    {
      int index = this.channels.IndexOf(this.SelectedChannel);
      // Unsubscribing before the removal stops the removed setting from reaching the handler.
      this.SelectedChannel.ChannelSetting.PropertyChanged -= this.ChannelSetting_PropertyChanged;

      this.channels.Remove(this.SelectedChannel);

      if (this.channels.Count > 0)
      {
        // The next channel slides into the old index; only removing the last channel makes index
        // equal Count, e.g. deleting index 2 of three selects index 1.
        index = index == this.channels.Count ? index - 1 : index;
        this.SelectedChannel = this.channels[index];
      }
      else
      {
        // AddChannel selects the new channel because the count is 1, so the removed item never
        // stays selected.
        this.AddChannel();

        var defaultObj = GetDefaultChannelContrastObject();
        if (defaultObj != null)
          this.Channels[0].SelectedContrastObject = defaultObj;
      }
      // When the list was refilled, listeners get two ChannelModified events.
      this.OnChannelsModified(null);
    }

    #endregion DeleteChannel Command

    #region DeleteAllChannels Command

    public bool CanDeleteAllChannels
    {
      get
      {
        // Disabled with one channel, which DeleteAllChannels would only replace with another.
        return this.channels.Count > 1;
      }
    }

    public void DeleteAllChannels()
    {
      foreach (var importChannelViewModel in this.channels)
      {
        importChannelViewModel.ChannelSetting.PropertyChanged -= this.ChannelSetting_PropertyChanged;
      }

      this.channels.Clear();
      // AddChannel replaces the stale selection; listeners again receive two ChannelModified
      // events.
      this.AddChannel();

      var defaultObj = GetDefaultChannelContrastObject();
      if (defaultObj != null)
        this.Channels[0].SelectedContrastObject = defaultObj;

      this.OnChannelsModified(null);
    }

    #endregion DeleteAllChannels Command

    public void ResetDrawingBrush()
    {
      // Restores the dye's colour; the handler ignores Color changes, so no ChannelModified is
      // raised.
      this.SelectedChannel.ChannelSetting.Color = this.SelectedChannel.SelectedContrastObject.Color;
    }

    #endregion CommandHandling
  }

  #endregion Classes
}
