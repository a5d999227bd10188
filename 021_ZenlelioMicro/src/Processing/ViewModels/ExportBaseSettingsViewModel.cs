/*
 * Base for export settings view models that exposes ExportBaseSettings to the UI: subset selection
 * mode, multichannel output as check-box pairs, processing mode flags and channel naming. Every
 * setter writes straight into the settings object and raises change notifications for itself and
 * for properties derived from it. The subset string is kept equal in both directions: Update
 * copies it from the settings into SubsetViewModel, and a PropertyChanged handler copies it back.
 * Command handling is forwarded to an owned CommandSink.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Threading;
using CyriTix;
using CommandSink = Zenlelio.Micro.Processing.Controls.CommandSink;

namespace Zenlelio.Micro.Processing.ViewModels
{
  /// <summary>
  /// Base class for view models of <see cref="Function"/>s used by the export manager.
  /// </summary>
  /// <typeparam name="T">The <see cref="Type"/> of the associated Function.</typeparam>
  public abstract class ExportBaseSettingsViewModel<T> : ExportBaseSubsetViewModel<T>, ICommandSink 
    where T : ImageProcessingFunction, IBatchableFunction, new() 
  {
    /// <summary>
    /// Returns an instance of the ViewModel's corresponding configuration settings.
    /// </summary>
    protected abstract ExportBaseSettings ExportBaseSettings { get; }
    protected DispatcherTimer dispatcherTimer;


    private readonly CommandSink commandSink = new CommandSink();

    /// <summary>
    /// Constructor to initialise the viewmodel.
    /// </summary>
    /// <param name="functionViewModel">The function view model.</param>
    protected ExportBaseSettingsViewModel(FunctionViewModel functionViewModel) : base(functionViewModel)
    {
      // This is a second handler on the same event, next to the base class's hook; it copies any
      // change of the subset view model into the settings.
      SubsetViewModel.PropertyChanged += OnSubsetStringChanged;
    }

    /// <summary>
    /// Gets or sets the way in which files will be written to disk.
    /// </summary>
    public virtual SubSetSelectionMode SubSetSelectionMode
    {
      get{ return ExportBaseSettings.SubSetSelection; }
        set
      {
          ExportBaseSettings.SubSetSelection = value;
          OnPropertyChanged("SubSetSelectionMode");
          // SubsetDefinitionUIVisible is derived from this mode, so its binding has to be told to
          // reread it.
          OnPropertyChanged("SubsetDefinitionUIVisible");
      }
    }

    /// <summary>
    /// Gets a value indicating whether <see cref="Zenlelio.Micro.Processing.Controls.SubsetDefinitionUserControl">Subset Definition Controls</see> are visible or not.
    /// </summary>
    public bool SubsetDefinitionUIVisible
    {
        // True only for UseSubsetString; any other mode hides the subset definition controls.
        get { return SubSetSelectionMode == SubSetSelectionMode.UseSubsetString; }
    }

    /// <summary>
    /// Gets or sets the multichannel mode.
    /// </summary>
    public virtual MultichannelMode MultiChannelMode
    {
      get { return ExportBaseSettings.MultiChannelMode; }
      set
      {
        ExportBaseSettings.MultiChannelMode = value;
        OnPropertyChanged("MultiChannelMode");

        // handle properties affected by this change
        OnPropertyChanged("MultichannelMode_MergedChannelsImage");
        OnPropertyChanged("MultichannelMode_IndividualChannelsImages");
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether <see cref="ExportBaseSettings.MultiChannelMode">multiChannelMode</see> is equal to <see cref="MultichannelMode.ChannelComposite">Composite</see> or equal to <see cref="MultichannelMode.DistinctChannelsAndComposite">CompositeAndIndividual</see>.
    /// </summary>
    public bool MultichannelMode_MergedChannelsImage
    {
      get
      {
        // MultiChannelMode has three values and each check box covers two of them: Composite
        // checks only merged, IndividualChannelsImages checks only individual, and
        // CompositeAndIndividual checks both.
        return (MultiChannelMode == MultichannelMode.ChannelComposite) || (MultiChannelMode == MultichannelMode.DistinctChannelsAndComposite);
      }
      // Unchecking from CompositeAndIndividual drops to IndividualChannelsImages, and checking
      // from IndividualChannelsImages moves to CompositeAndIndividual. In Composite, unchecking
      // changes nothing, so this setter cannot remove the last remaining output kind.
      set
      { 
        //if MultiChannelMode is Composite or CompositeAndIndividual, merged channels will be exported.
        switch (MultiChannelMode)
        {
          case MultichannelMode.DistinctChannelsAndComposite:
            if (!value)
            {
              MultiChannelMode = MultichannelMode.DistinctChannels;
            }
          break;

          case MultichannelMode.DistinctChannels:
            if (value)
            {
              MultiChannelMode = MultichannelMode.DistinctChannelsAndComposite;
            }
          break;
        }
      }                       
    }

    /// <summary>
    /// Gets or sets a value indicating whether <see cref="ExportBaseSettings.MultiChannelMode">multiChannelMode</see> is equal to <see cref="MultichannelMode.DistinctChannels">IndividualChannelsImages</see> or equal to <see cref="MultichannelMode.DistinctChannelsAndComposite">CompositeAndIndividual</see>.
    /// </summary>
    public bool MultichannelMode_IndividualChannelsImages
    {
      get
      {
        return (MultiChannelMode == MultichannelMode.DistinctChannels) || (MultiChannelMode == MultichannelMode.DistinctChannelsAndComposite);
      }
      // Mirror of the setter above: from CompositeAndIndividual, unchecking leaves Composite; from
      // Composite, checking gives CompositeAndIndividual; in IndividualChannelsImages, unchecking
      // is ignored.
      set
      {
        //if MultiChannelMode is IndividualChannelsImages or CompositeAndIndividual, single channels will be exported.
        switch (MultiChannelMode)
        {
          case MultichannelMode.DistinctChannelsAndComposite:
            if (!value)
            {
              MultiChannelMode = MultichannelMode.ChannelComposite;
            }
          break;
          case MultichannelMode.ChannelComposite:
            if (value)
            {
              MultiChannelMode = MultichannelMode.DistinctChannelsAndComposite;
            }
          break;
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the distinct image channels can be checked.
    /// </summary>
    /// <value><c>true</c> if this instance is multi channel distict channels enabled; otherwise, <c>false</c>.</value>
    public bool MultiChannelDistinctChannelsEnabled
    {
      get { return (ExportBaseSettings.MultiChannelMode != MultichannelMode.ChannelComposite); }
      // Acts only while the mode is Composite or CompositeAndIndividual, choosing
      // CompositeAndIndividual for true and Composite for false; in IndividualChannelsImages it
      // changes nothing.
      set
      {
        switch (ExportBaseSettings.MultiChannelMode)
        {
            case MultichannelMode.ChannelComposite:
            case MultichannelMode.DistinctChannelsAndComposite:
					  MultiChannelMode = value ? MultichannelMode.DistinctChannelsAndComposite : MultichannelMode.ChannelComposite;
            break;
        }
        // Raised even when nothing changed, so a bound control rereads the current value.
        OnPropertyChanged("MultiChannelDistinctChannelsEnabled");
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the merged image can be checked.
    /// </summary>
    /// <value><c>true</c> if this instance is multi channel distict channels enabled; otherwise, <c>false</c>.</value>
    public bool MultiChannelChannelCompositeEnabled
    {
      get { return (ExportBaseSettings.MultiChannelMode != MultichannelMode.DistinctChannels); }
      // Counterpart for the merged image: acts only in IndividualChannelsImages or
      // CompositeAndIndividual, choosing CompositeAndIndividual for true and
      // IndividualChannelsImages for false.
      set
      {
          switch (ExportBaseSettings.MultiChannelMode)
          {
              case MultichannelMode.DistinctChannels:
              case MultichannelMode.DistinctChannelsAndComposite:
					  MultiChannelMode = value ? MultichannelMode.DistinctChannelsAndComposite : MultichannelMode.DistinctChannels;
                  break;
          }
					OnPropertyChanged("MultiChannelChannelCompositeEnabled");
      }
    }


    /// <summary>
    /// Gets or sets a value indicating whether the 'ProcessingMode'-options 'Raw' can be enabled or disabled.
    /// </summary>
    public bool ProcessingModeRawEnabled
    {
      get { return ExportBaseSettings.ProcessingMode.HasFlag(ProcessingModeFlags.Raw); }
      // Raw and WithDisplaySettings form a pair of which at least one stays set, so clearing Raw
      // is skipped unless WithDisplaySettings is set. Example: when ProcessingMode holds only Raw,
      // setting this to false leaves Raw set.
      set
      {
        if (value)
        {
          ExportBaseSettings.ProcessingMode |= ProcessingModeFlags.Raw;
        }
        else if ((ExportBaseSettings.ProcessingMode & ProcessingModeFlags.WithDisplaySettings) != 0)
        {
          // disable only while the other option stays enabled
          ExportBaseSettings.ProcessingMode &= ~ProcessingModeFlags.Raw;
        }
        // Raised unconditionally, so a check box whose uncheck was refused rereads true and shows
        // the flag as still set.
        OnPropertyChanged("ProcessingModeRawEnabled");
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the 'ProcessingMode'-options 'WithDisplaySettings' can be enabled or disabled.
    /// </summary>
    public bool ProcessingModeWithDisplaySettingsEnabled
    {
      get { return ((ExportBaseSettings.ProcessingMode & ProcessingModeFlags.WithDisplaySettings) != 0); }
      set
      {
        // Same pairing as for Raw: WithDisplaySettings is cleared only while Raw remains set.
        if (value)
        {
          ExportBaseSettings.ProcessingMode |= ProcessingModeFlags.WithDisplaySettings;
        }
        else if ((ExportBaseSettings.ProcessingMode & ProcessingModeFlags.Raw) != 0) 
        {
          // disable only while the other option stays enabled
          ExportBaseSettings.ProcessingMode &= ~ProcessingModeFlags.WithDisplaySettings;
        }
        OnPropertyChanged("ProcessingModeWithDisplaySettingsEnabled");
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the 'ProcessingMode'-options 'BurnInAnnotations' can be enabled or disabled.
    /// </summary>
    public bool ProcessingModeBurnInAnnotationsEnabled
    {
      get { return (ExportBaseSettings.ProcessingMode & ProcessingModeFlags.BurnInAnnotations) != 0; }
      set
      {
        // BurnInAnnotations does not depend on the other two flags and is set or cleared without
        // conditions.
        if (value)
        {
          ExportBaseSettings.ProcessingMode |= ProcessingModeFlags.BurnInAnnotations;
        }
        else
        {
          ExportBaseSettings.ProcessingMode &= ~ProcessingModeFlags.BurnInAnnotations;
        }
        OnPropertyChanged("ProcessingModeBurnInAnnotationsEnabled");
      }
    }


    /// <summary>
    /// Gets or sets the 'ProcessingMode'-option.
    /// </summary>
    public ProcessingModeFlags ProcessingMode
    {
      get { return ExportBaseSettings.ProcessingMode; }
      set
      {
        ExportBaseSettings.ProcessingMode = value;
        OnPropertyChanged("ProcessingMode");
      }
    }

    /// <summary>
    /// Should channels be named by their channel names?
    /// </summary>
    public bool UseChannelNames
    {
      get { return ExportBaseSettings.UseChannelNames; }
      set
      {
        ExportBaseSettings.UseChannelNames = value;
        OnPropertyChanged("UseChannelNames");
      }
    }

    /// <summary>
    /// Updates the Viewmodel according to the state of the function.
    /// </summary>
    protected override void Update()
    {
      base.Update();
      // Copies the settings' subset string into SubsetViewModel only when it differs; the equality
      // checks here and in the handler below keep the two copies from passing the same value back
      // and forth.
      string s = ExportBaseSettings.SubsetString;
      if (SubsetViewModel.SubsetString != s)
      {
        SubsetViewModel.SubsetString = s;
      }
    }

    private void OnSubsetStringChanged(object sender, PropertyChangedEventArgs e)
    {
      // Runs for every property change of the subset view model, not only SubsetString, and writes
      // into the settings only when the string differs.
      string s = SubsetViewModel.SubsetString;
      if (ExportBaseSettings.SubsetString != s)
      {
        ExportBaseSettings.SubsetString = s;
      }
    }

    /// <summary>
    /// Gives derived classes access to the sink that CanExecuteCommand and ExecuteCommand forward
    /// to.
    /// </summary>
    protected CommandSink CommandSink
    {
      get { return commandSink; }
    }

    /// <inherit-doc />
    public bool CanExecuteCommand(ICommand command, object parameter, out bool handled)
    {
      // Both ICommandSink members pass their arguments, including the handled flag, unchanged to
      // the owned CommandSink.
      return commandSink.CanExecuteCommand(command, parameter, out handled);
    }

    /// <inherit-doc />
    public void ExecuteCommand(ICommand command, object parameter, out bool handled)
    {
      commandSink.ExecuteCommand(command, parameter, out handled);
    }

  }
}
