/*
 * Keeps one rule book loaded from an XML file and mirrors its rules into seven observable lists,
 * one per proposal kind, for binding. SetData is the only path that fills the lists: it empties
 * them all, stores the rule book, and wraps each rule in a RuleViewModel of the matching kind.
 * Open reads a file into a new rule book and hands it to SetData, while Close passes null to empty
 * everything. The stored rule book and file name are the shared state: the Can methods test the
 * rule book, and Save writes back to the file name recorded by the last successful Open or SaveAs.
 */
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Linq;
using Zenlelio.Micro.Controls;

namespace Zenlelio.Micro.SmartSetup.ViewModels
{
  /// <summary>
  /// View model behind the rule book screen. The seven lists are created once and only cleared and
  /// refilled, never replaced, so bindings made at startup keep working across Open and Close.
  /// </summary>
  public class RulebookViewModel : ViewModelBase
  {
    /// <summary>
    /// Null until a file is opened. Every Can method except CanOpen tests it.
    /// </summary>
    private Rulebook rulebook;
    /// <summary>
    /// Target of Save. It is set only after a file was read or written without error, and Close
    /// resets it to an empty string.
    /// </summary>
    private string fileName;

    private ObservableCollection<RuleViewModel<GeneralProposal>> generalProposalRules = new ObservableCollection<RuleViewModel<GeneralProposal>>();
    private ObservableCollection<RuleViewModel<DeviceProposal>> deviceProposalRules = new ObservableCollection<RuleViewModel<DeviceProposal>>();
    private ObservableCollection<RuleViewModel<NodeProposal>> nodeProposalRules = new ObservableCollection<RuleViewModel<NodeProposal>>();
    private ObservableCollection<RuleViewModel<PathProposal>> pathProposalRules = new ObservableCollection<RuleViewModel<PathProposal>>();
    private ObservableCollection<RuleViewModel<ChannelProposal>> channelProposalRules = new ObservableCollection<RuleViewModel<ChannelProposal>>();
    private ObservableCollection<RuleViewModel<TrackProposal>> trackProposalRules = new ObservableCollection<RuleViewModel<TrackProposal>>();
    private ObservableCollection<RuleViewModel<ExperimentProposal>> experimentProposalRules = new ObservableCollection<RuleViewModel<ExperimentProposal>>();

    #region Construction and Initalization
    public RulebookViewModel()
    {
    }
    #endregion

    #region Public Properties
    public ObservableCollection<RuleViewModel<GeneralProposal>> GeneralProposalRules
    {
      get
      {
        return generalProposalRules;
      }
    }
    public ObservableCollection<RuleViewModel<DeviceProposal>> DeviceProposalRules
    {
      get
      {
        return deviceProposalRules;
      }
    }
    public ObservableCollection<RuleViewModel<NodeProposal>> NodeProposalRules
    {
      get
      {
        return nodeProposalRules;
      }
    }
    public ObservableCollection<RuleViewModel<PathProposal>> PathProposalRules
    {
      get
      {
        return pathProposalRules;
      }
    }
    public ObservableCollection<RuleViewModel<ChannelProposal>> ChannelProposalRules
    {
      get
      {
        return channelProposalRules;
      }
    }
    public ObservableCollection<RuleViewModel<TrackProposal>> TrackProposalRules
    {
      get
      {
        return trackProposalRules;
      }
    }
    public ObservableCollection<RuleViewModel<ExperimentProposal>> ExperimentProposalRules
    {
      get
      {
        return experimentProposalRules;
      }
    }

    /// <summary>
    /// Status and Time return fixed values: an empty string and a zero span.
    /// </summary>
    public string Status
    {
      get
      {
        return string.Empty;
      }
    }
    public TimeSpan Time
    {
      get
      {
        return TimeSpan.Zero;
      }
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Empties the seven lists but leaves the rule book and file name alone, so the Can methods
    /// still report the old state. SetData and Close are the callers that also reset that state.
    /// </summary>
    public void Clear()
    {
      experimentProposalRules.Clear();
      trackProposalRules.Clear();
      channelProposalRules.Clear();
      pathProposalRules.Clear();
      nodeProposalRules.Clear();
      deviceProposalRules.Clear();
      generalProposalRules.Clear();
    }
    public void SetData(Rulebook rulebook)
    {
      // Clearing first means a null rule book leaves every list empty, and a new rule book never
      // shows rules left over from the one before.
      Clear();

      // Stored before the null test, so passing null also makes CanClose, CanSave and CanSaveAs
      // false.
      this.rulebook = rulebook;
      if (rulebook == null)
        return;

      // Each rule gets its own view model, filled by its SetData and then appended, so list order
      // follows the order of Rules in each group. The same pattern repeats for all seven kinds.
      RuleViewModel<GeneralProposal> generalProposalRuleViewModel;
      foreach (Rule<GeneralProposal> generalProposalRule in rulebook.GeneralRules.Rules)
      {
        generalProposalRuleViewModel = new RuleViewModel<GeneralProposal>();
        generalProposalRuleViewModel.SetData(generalProposalRule);
        generalProposalRules.Add(generalProposalRuleViewModel);
      }
      RuleViewModel<DeviceProposal> deviceProposalRuleViewModel;
      foreach (Rule<DeviceProposal> deviceProposalRule in rulebook.DeviceRules.Rules)
      {
        deviceProposalRuleViewModel = new RuleViewModel<DeviceProposal>();
        deviceProposalRuleViewModel.SetData(deviceProposalRule);
        deviceProposalRules.Add(deviceProposalRuleViewModel);
      }
      RuleViewModel<NodeProposal> nodeProposalRuleViewModel;
      foreach (Rule<NodeProposal> nodeProposalRule in rulebook.NodeRules.Rules)
      {
        nodeProposalRuleViewModel = new RuleViewModel<NodeProposal>();
        nodeProposalRuleViewModel.SetData(nodeProposalRule);
        nodeProposalRules.Add(nodeProposalRuleViewModel);
      }
      RuleViewModel<PathProposal> pathProposalRuleViewModel;
      foreach (Rule<PathProposal> pathProposalRule in rulebook.PathRules.Rules)
      {
        pathProposalRuleViewModel = new RuleViewModel<PathProposal>();
        pathProposalRuleViewModel.SetData(pathProposalRule);
        pathProposalRules.Add(pathProposalRuleViewModel);
      }
      RuleViewModel<ChannelProposal> channelProposalRuleViewModel;
      foreach (Rule<ChannelProposal> channelProposalRule in rulebook.ChannelRules.Rules)
      {
        channelProposalRuleViewModel = new RuleViewModel<ChannelProposal>();
        channelProposalRuleViewModel.SetData(channelProposalRule);
        channelProposalRules.Add(channelProposalRuleViewModel);
      }
      RuleViewModel<TrackProposal> trackProposalRuleViewModel;
      foreach (Rule<TrackProposal> trackProposalRule in rulebook.TrackRules.Rules)
      {
        trackProposalRuleViewModel = new RuleViewModel<TrackProposal>();
        trackProposalRuleViewModel.SetData(trackProposalRule);
        trackProposalRules.Add(trackProposalRuleViewModel);
      }
      RuleViewModel<ExperimentProposal> experimentProposalRuleViewModel;
      foreach (Rule<ExperimentProposal> experimentProposalRule in rulebook.ExperimentRules.Rules)
      {
        experimentProposalRuleViewModel = new RuleViewModel<ExperimentProposal>();
        experimentProposalRuleViewModel.SetData(experimentProposalRule);
        experimentProposalRules.Add(experimentProposalRuleViewModel);
      }
    }
    #endregion

    #region Operation
    public bool CanOpen()
    {
      return true;
    }
    public void Open()
    {
      OpenFileDialog dialog;

      dialog = new OpenFileDialog();

      // Starts in the application's settings folder. RestoreDirectory puts the process's current
      // folder back after the dialog closes.
      dialog.InitialDirectory = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.ApplicationSettings);
      dialog.Filter = "Rulebook files (*.xml)|*.xml";
      dialog.FilterIndex = 1;
      dialog.RestoreDirectory = true;

      // ShowDialog returns true only when the user picked a file. Cancel skips loading and leaves
      // the current rule book as it was.
      if ((bool)dialog.ShowDialog())
      {
        string fileName;
        Rulebook rulebook;
        string message;

        fileName = dialog.FileName;
        try
        {
          // Loading into a fresh rule book means a read that throws never reaches SetData, so the
          // lists, the old rule book and fileName all stay unchanged.
          rulebook = new Rulebook();
          rulebook.LoadRules(fileName);
          SetData(rulebook);
          this.fileName = fileName;
        }
        catch (Exception ex)
        {
          // Errors are shown to the user and not rethrown, so Open always returns normally.
          message = string.Format("Error reading from file {0}: {1}", fileName, ex.Message);
          ExtendedMessageBox.Show(message, "File Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Stop);
        }
      }

      // Raised on every path, including cancel and a failed read.
      RaiseAllPropertiesChanged();
    }
    #endregion

    #region Operation Close
    public bool CanClose()
    {
      return rulebook != null;
    }
    public void Close()
    {
      // SetData(null) empties the lists and drops the rule book, which turns CanClose, CanSave and
      // CanSaveAs false.
      SetData(null);
      fileName = string.Empty;
    }
    #endregion

    #region Operation Save
    public bool CanSave()
    {
      return rulebook != null;
    }
    /// <summary>
    /// Writes to the file name of the last successful Open or SaveAs, and expects CanSave to be
    /// true. A write error goes to a message box, and fileName keeps its value.
    /// </summary>
    public void Save()
    {
      try
      {
        rulebook.SaveRules(fileName);
      }
      catch (Exception ex)
      {
        string message;

        message = string.Format("Error writing to file {0}: {1}", fileName, ex.Message);
        ExtendedMessageBox.Show(message, "File Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Stop);
      }
    }
    #endregion

    #region Operation SaveAs
    public bool CanSaveAs()
    {
      return rulebook != null;
    }
    public void SaveAs()
    {
      SaveFileDialog dialog;

      dialog = new SaveFileDialog();

      dialog.InitialDirectory = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.ApplicationSettings);
      dialog.Filter = "Rulebook files (*.xml)|*.xml";
      dialog.FilterIndex = 1;
      dialog.RestoreDirectory = true;

      if ((bool)dialog.ShowDialog())
      {
        string fileName;
        string message;

        fileName = dialog.FileName;
        try
        {
          // fileName is updated only after SaveRules returns, so a failed write leaves later Save
          // calls aimed at the previous file.
          rulebook.SaveRules(fileName);
          this.fileName = fileName;
        }
        catch (Exception ex)
        {
          message = string.Format("Error writing to file {0}: {1}", fileName, ex.Message);
          ExtendedMessageBox.Show(message, "File Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Stop);
        }
      }
    }
    #endregion
  }
}
