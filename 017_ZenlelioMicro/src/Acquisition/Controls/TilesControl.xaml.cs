/*
 * Stores the open or closed state of the two expanders when the panel unloads and restores it when
 * the panel loads. While loaded, it registers the main stack panel with the application command
 * manager for sample-holder import, export, template extraction and preview-image import. The
 * online-stitching link opens a popup holding a new parameter view model built from the tiles view
 * model. When that popup closes, its settings are applied, and then the popup and its content are
 * released.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Reflection;


namespace Zenlelio.Micro.Acquisition.Controls
{
  /// <summary>
  /// This is the display widget of the Tiles module. It displays the
  /// sample-holder and other tiles related controls.
  /// </summary>
  [SupportsAdvancedMode(true)]
  public partial class TilesControl : ExtendedUserControl
  {
    #region Class members

    /// <summary>
    /// Group and keys under which the expander states are saved on unload and read back on load; if
    /// these are renamed, previously saved states are no longer found.
    /// </summary>
    private const string layoutGroup = "TilesAcquisition";
    private const string tileRegionsExpanderLayoutName = "TileRegionsExpander_IsExpanded";
    private const string positionsExpanderLayoutName = "PositionsExpander_IsExpanded";
    /// <summary>
    /// Localizer key for the popup title; an English fallback is passed with it when the popup is
    /// built.
    /// </summary>
    private const string localizerOnlineStitchingSettingsTitle = "TilesControl_OnlineStitchingParameterPopupDescription";

    TilesViewModel tilesViewModel = null;
    ICommand showOnlineStitchingParameterPopupCommand = null;
    /// <summary>
    /// Non-null only while a popup is shown; CleanUpOnlineStitchingParameterPopup sets it back to
    /// null.
    /// </summary>
    ElementPopup onlineStitchingParameterPopup = null;

    #endregion
    #region Constructors

    public TilesControl()
    {
      InitializeComponent();
    }

    #endregion
    #region Public properties

    /// <summary>
    /// The command is created on first read and then reused, so the link bound to it in the markup
    /// keeps one command instance.
    /// </summary>
    public ICommand ShowOnlineStitchingParameterPopupCommand {
      get {
	if (showOnlineStitchingParameterPopupCommand == null) {
	  showOnlineStitchingParameterPopupCommand = new RelayCommand((o) => {
	      ShowOnlineStitchingParameterPopup();
	    } );
	}
	return showOnlineStitchingParameterPopupCommand;
      }
    }

    #endregion
    #region Private properties

    /// <summary>
    /// While the lookup returns null, it is repeated on every read, so callers still check for
    /// null, as OnLoaded and OnUnloaded do.
    /// </summary>
    private TilesViewModel TilesViewModel {
      get {
	if (tilesViewModel == null) {
	  tilesViewModel = TilesViewModelHelper.GetTilesViewModelFromObjectNamespace();
	}
	return tilesViewModel;
      }
    }

    #endregion
    #region Event handling

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      var settings = InitializationSettings.Instance;
      // The current IsExpanded is passed as the default, so the state set in markup stays when
      // nothing has been saved yet.
      tileRegionsExpander.IsExpanded = settings.GetValue(layoutGroup, tileRegionsExpanderLayoutName, tileRegionsExpander.IsExpanded);
      positionsExpander.IsExpanded = settings.GetValue(layoutGroup, positionsExpanderLayoutName, positionsExpander.IsExpanded);
      if (TilesViewModel != null) {
	// Clears any registration still held for mainStackPanel before the four targets are added
	// again.
	UnregisterActiveCommandTargets();
	RegisterActiveCommandTargets();
      }
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
      var settings = InitializationSettings.Instance;
      settings.SetValue(layoutGroup, tileRegionsExpanderLayoutName, tileRegionsExpander.IsExpanded);
      settings.SetValue(layoutGroup, positionsExpanderLayoutName, positionsExpander.IsExpanded);
      if (TilesViewModel != null) {
	// Expander states are saved above even when no view model was found; only the unregistering
	// depends on it.
	UnregisterActiveCommandTargets();
      }
    }

    private void RegisterActiveCommandTargets()
    {
      // We only handle a selection of all commands that are overridden in our class.
      ApplicationCommandManager.Instance.RegisterActiveCommandTarget(mainStackPanel, ExtendedCommands.ExportSampleHolder, RoutedCommandExecuted, RoutedCommandCanExecute);
      ApplicationCommandManager.Instance.RegisterActiveCommandTarget(mainStackPanel, ExtendedCommands.ImportSampleHolder, RoutedCommandExecuted, RoutedCommandCanExecute);
      ApplicationCommandManager.Instance.RegisterActiveCommandTarget(mainStackPanel, ExtendedCommands.ExtractSampleHolderTemplate, RoutedCommandExecuted, RoutedCommandCanExecute);
      ApplicationCommandManager.Instance.RegisterActiveCommandTarget(mainStackPanel, ExtendedCommands.ImportPreviewImage, RoutedCommandExecuted, RoutedCommandCanExecute);
    }

    private void UnregisterActiveCommandTargets()
    {
      // A single call removes everything registered for mainStackPanel, so it undoes all four
      // registrations.
      ApplicationCommandManager.Instance.UnregisterActiveCommandTarget(mainStackPanel);
    }

    private void ShowOnlineStitchingParameterPopup()
    {
      // An earlier popup is detached first, so its Closed event can no longer apply its settings
      // or clear the field that now holds the new popup.
      if (onlineStitchingParameterPopup != null) {
	CleanUpOnlineStitchingParameterPopup();
      }

      // Show an elementPopup instead of a native popup
      this.onlineStitchingParameterPopup = new ElementPopup();
      this.onlineStitchingParameterPopup.StaysOpen = false;
      this.onlineStitchingParameterPopup.PlacementTarget = moreOnlineStitchingToggleLink;
      this.onlineStitchingParameterPopup.Description = Localizer.Instance.GetString(localizerOnlineStitchingSettingsTitle, "More Stitching Settings");
      OnlineStitchingParameterControl onlineStitchingParameterControl = new OnlineStitchingParameterControl();
      // Every opening builds a fresh view model, and its values take effect only when the popup
      // closes.
      onlineStitchingParameterControl.DataContext = new OnlineStitchingParameterViewModel(TilesViewModel);
      this.onlineStitchingParameterPopup.Content = onlineStitchingParameterControl;
      // The handler is attached before the popup opens, so every close applies the settings and
      // cleans up.
      this.onlineStitchingParameterPopup.Closed += OnlineStitchingParameterPopup_Closed;
      this.onlineStitchingParameterPopup.IsOpen = true;
    }

    void OnlineStitchingParameterPopup_Closed(object sender, System.EventArgs e)
    {
      // The settings are applied on every close, whatever caused it; the shown code has no path
      // that discards them.
      OnlineStitchingParameterControl onlineStitchingParameterControl = this.onlineStitchingParameterPopup.Content as OnlineStitchingParameterControl;
      if (onlineStitchingParameterControl != null) {
	OnlineStitchingParameterViewModel settings = onlineStitchingParameterControl.DataContext as OnlineStitchingParameterViewModel;
	if (settings != null) {
	  settings.ApplySettings();
      }
    }
      // Runs after ApplySettings because the cleanup clears the control's DataContext.
      CleanUpOnlineStitchingParameterPopup();
    }

    private void CleanUpOnlineStitchingParameterPopup()
    {
      // Expects onlineStitchingParameterPopup to be non-null; both callers make sure of this.
      onlineStitchingParameterPopup.Closed -= OnlineStitchingParameterPopup_Closed;

      OnlineStitchingParameterControl onlineStitchingParameterControl = this.onlineStitchingParameterPopup.Content as OnlineStitchingParameterControl;
      if (onlineStitchingParameterControl != null) {
	onlineStitchingParameterControl.DataContext = null;
      }
      this.onlineStitchingParameterPopup.Content = null;
      this.onlineStitchingParameterPopup = null;
    }

    #endregion
  }
}
