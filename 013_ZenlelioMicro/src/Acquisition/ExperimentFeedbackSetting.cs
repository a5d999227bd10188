/*
 * Holds an experiment's optional feedback block: whether it is used, three script texts (pre, loop
 * and post) and an optional image analysis setting. Every setter that changes a value raises
 * change notifications, including one for the derived NeedsAnalysisFilter, and marks the object
 * modified. NeedsAnalysisFilter decides whether validation checks the analysis channels against
 * the experiment's activated acquisition blocks. It also decides whether the analysis setting is
 * written on save. The class is registered as the ExperimentFeedback plug-in and is persisted
 * through LoadFromXml and SaveToXml.
 */
using System;
using System.Linq;
using System.Text;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Scripting;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition
{
  using System.ComponentModel;
  /// <summary>
  /// Describes a additional experiment block to be executed on channels defined within the active acquisition block.
  /// </summary>
  [PlugIn(typeof(IExperimentAdditionalSetting), "ExperimentFeedback")]
  public class ExperimentFeedbackSetting : BindableObject, IExperimentAdditionalSetting, INotifyPropertyChanged
  {
    private bool useExperimentFeedback;

    /// <summary>
    /// Script fields start as empty strings rather than null, which the Contains calls in
    /// NeedsAnalysisFilter rely on.
    /// </summary>
    private string preScript = string.Empty;

    /// <summary>
    /// Whether the extra feedback block should be used.
    /// </summary>
    public bool UseExperimentFeedback
    {
      get
      {
        return this.useExperimentFeedback;
      }

      set
      {
        // Equal values return early, so assigning the current value raises no events and does not
        // mark the object modified.
        if (value != this.useExperimentFeedback)
        {
          this.useExperimentFeedback = value;
          OnRoutedPropertyChanged("UseExperimentFeedback", this);
          // NeedsAnalysisFilter is computed from this flag, so bindings are told to read it again.
          OnPropertyChanged("NeedsAnalysisFilter");
          SetModified();
        }
      }
    }

    /// <summary>
    /// The pre script to be executed in the extra experiment feedback block.
    /// </summary>
    public string PreScript
    {
      get
      {
        return this.preScript;
      }

      set
      {
        if (this.preScript != value)
        {
          this.preScript = value;
          OnRoutedPropertyChanged("PreScript", this);
          OnPropertyChanged("NeedsAnalysisFilter");
          SetModified();
        }
      }
    }

    private string loopScript = string.Empty;

    /// <summary>
    /// The loop script to be executed in the extra experiment feedback block.
    /// </summary>
    public string LoopScript
    {
      get
      {
        return this.loopScript;
      }

      set
      {
        if (this.loopScript != value)
        {
          this.loopScript = value;
          OnRoutedPropertyChanged("LoopScript", this);
          OnPropertyChanged("NeedsAnalysisFilter");
          SetModified();
        }
      }
    }

    private string postScript = string.Empty;

    /// <summary>
    /// The post script to be executed in the extra experiment feedback block.
    /// </summary>
    public string PostScript
    {
      get
      {
        return this.postScript;
      }

      set
      {
        if (this.postScript != value)
        {
          this.postScript = value;
          OnRoutedPropertyChanged("PostScript", this);
          OnPropertyChanged("NeedsAnalysisFilter");
          SetModified();
        }
      }
    }

    private ImageAnalysisSetting analysisScript;

    /// <summary>
    /// The image analysis script that should be loaded and used.
    /// </summary>
    public ImageAnalysisSetting AnalysisScript
    {
      get
      {
        return this.analysisScript;
      }

      set
      {
        if (value != this.analysisScript)
        {
          this.analysisScript = value;
          OnPropertyChanged("AnalysisScript");
          OnPropertyChanged("NeedsAnalysisFilter");
          SetModified();
        }
      }
    }

    /// <summary>
    /// Gets a value indicating whether the <see cref="AnalysisScript"/> is used.
    /// </summary>
    public bool NeedsAnalysisFilter
    {
      get
      {
        // Both the feedback flag and an analysis setting are required. Then any script containing
        // Analysis, compared case-sensitively, turns the filter on; for example, a LoopScript with
        // Analysis.Run() gives true, while the lower-case text analysis gives false.
        if (UseExperimentFeedback && AnalysisScript != null)
        {
          string[] scripts = { PreScript, LoopScript, PostScript };
          return scripts.Any(script => script.Contains("Analysis"));
        }

        return false;
      }
    }

    /// <summary>
    /// Validates a certain setting locally and with respect to the given parent experiment and shall report any issue that is detected.
    /// </summary>
    /// <param name="parentExperiment">The original parent experiment that needs to be validated against.</param>
    /// <param name="errorMessage">The string builder to which any errors should be reported.</param>
    public void Validate(HardwareExperiment parentExperiment, StringBuilder errorMessage)
    {
      // The script check adds no messages, so every message comes from the channel check.
      this.ValidateFeedbackScripts(errorMessage);
      this.ValidateAnalysisChannels(parentExperiment, errorMessage);
    }

    /// <summary>
    /// Validates feedback pre/loop/post scripts defined in experiment feedback setup block.
    /// </summary>
    /// <param name="errorMessage">The error message.</param>
    private void ValidateFeedbackScripts(StringBuilder errorMessage)
    {
      //// Currently nothing to validate
    }

    /// <summary>
    /// Validates the analysis channel(s) specified in the experiment feedback settings with the channels defined within the existing acquisition block(s).
    /// </summary>
    /// <param name="parentExperiment">The original parent experiment that needs to be validated against.</param>
    /// <param name="errorMessage">The error message.</param>
    private void ValidateAnalysisChannels(HardwareExperiment parentExperiment, StringBuilder errorMessage)
    {
      // Skipped entirely when no script refers to the analysis setting, so an unused setting never
      // produces a channel message.
      if (this.NeedsAnalysisFilter && this.AnalysisScript != null)
      {
        // Get all analysis scripts
        string[] analysisChannels = ImageAnalysisSettingHelper.GetChannelNames(this.AnalysisScript).Distinct().ToArray();
        
        // Get the names of all activated MultiTrackSetup channels from each acquisition block within the experiment
        var blockChannels = from block in parentExperiment.ExperimentBlocks.Select(block => new { acquisitionBlock = block as AcquisitionBlock })
                            where block.acquisitionBlock != null && block.acquisitionBlock.IsActivated
                            let multiTrack = block.acquisitionBlock.GetDimensionSetup<MultiTrackSetup>()
                            where multiTrack != null
                            select new { multiTrackSetup = multiTrack, blockChannels = multiTrack.GetActiveChannels().Select(c => c.Name) };

        // Check whether each block provides all channels required by the analysis script of the feedback setting
        var results = blockChannels.Select(b => !analysisChannels.Except(b.blockChannels).Any());

        // The experiment cannot work when none of the activated blocks provides the necessary channels.
        if (!results.Contains(true))
        {
          // One passing block is enough. For example, if Ch1 and Ch2 are required, block A offers
          // Ch1 and block B offers Ch1, Ch2 and Ch3, then B passes and nothing is added. With no
          // qualifying block at all, the sequence is empty and the message is always added. The
          // format takes the setting's name as {0} and the comma-joined required channels as {1}.
          errorMessage.AppendLine(Localizer.Instance.GetStringFormat(
            "ExperimentValidationWarnings_NoActiveAcquisitionBlockDefinesTheRequiredChannels",
            "Your experiment feedback settings use the {0} analysis script but no active acquisition block defines the channels required by this script: {1}.",
            this.AnalysisScript.Name,
            string.Join(", ", analysisChannels)));
        }
      }
    }

    /// <summary>
    /// Loads the extra experiment feedback block from the xml structure.
    /// </summary>
    /// <param name="st">The storage object.</param>
    public void LoadFromXml(IXStorage st)
    {
      // Goes through the property setters, so loading raises the change events and marks the
      // object modified; missing values default to off and to empty scripts.
      this.UseExperimentFeedback = st.GetAttributeValue("IsActivated", false);
      this.PreScript = st.GetElementValue("PreScript", string.Empty);
      this.LoopScript = st.GetElementValue("LoopScript", string.Empty);
      this.PostScript = st.GetElementValue("PostScript", string.Empty);
      // Null when the stored block has no AnalysisScript element.
      this.AnalysisScript = LoadAnalysisScript(st);
    }

    /// <summary>
    /// Saves the extra experiment feedback block to the xml structure.
    /// </summary>
    /// <param name="st">The storage object.</param>
    public void SaveToXml(IXStorage st)
    {
      // The experiment is not able to reference a script so the information about its content are saved and restored independently from the LifExperiment itself.
      st.SetAttributeValue("IsActivated", this.useExperimentFeedback);
      // Writes the backing fields directly, so saving raises no events.
      st.AddElementValue("PreScript", this.preScript);
      st.AddElementValue("LoopScript", this.loopScript);
      st.AddElementValue("PostScript", this.postScript);
      // An analysis setting that no script mentions is not written, so after saving and reloading,
      // AnalysisScript is null in that case.
      if (this.NeedsAnalysisFilter)
      {
        IXStorage asRoot = st.OpenElement("AnalysisScript");
        // The name is stored as an attribute and put back onto the loaded object by
        // LoadAnalysisScript.
        asRoot.SetAttributeValue("Name", this.AnalysisScript.Name);
        AnalysisScript.SaveToXml(asRoot);
      }

      // Empty action list for compatibility with AF.
      st.AddElement("Actions");
    }

    /// <summary>
    /// Clones this instance.
    /// </summary>
    /// <returns>
    /// An <see cref="IExperimentAdditionalSetting"/> instance featuring the same content as this instance.
    /// </returns>
    public IExperimentAdditionalSetting Clone()
    {
      // The scripts and the flag go through setters on the new object, while the analysis setting
      // is assigned to its field and raises no notification. The clone therefore refers to the
      // same ImageAnalysisSetting object as this instance.
      return new ExperimentFeedbackSetting
               {
                 PreScript = this.preScript,
                 LoopScript = this.loopScript,
                 PostScript = this.postScript,
                 analysisScript = this.analysisScript,
                 UseExperimentFeedback = this.useExperimentFeedback,
               };
    }

    /// <summary>
    /// Loads the analysis script, if present, from the specified storage.
    /// </summary>
    /// <param name="experimentFeedbackElement">An <see cref="IXStorage"/> expected to be a representation of an experiment feedback setting.</param>
    /// <returns>The analysis script if found or null if the experiment does not use one.</returns>
    private static ImageAnalysisSetting LoadAnalysisScript(IXStorage experimentFeedbackElement)
    {
      IXStorage analysisScriptStorage = experimentFeedbackElement.GetElement("AnalysisScript");
      ImageAnalysisSetting script = null;
      if (analysisScriptStorage != null)
      {
        // AnalysisScript objects aren't stored on disk, so we'll have to determine where it really lies and load the object ourselves
        string scriptName = analysisScriptStorage.GetAttributeValue("Name", null);
        // The setting's data is read from the element itself; when the Name attribute is present,
        // it replaces whatever name the loaded data carried.
        script = analysisScriptStorage.LoadElementData<ImageAnalysisSetting>();
        if (scriptName != null && script != null)
        {
          script.Name = scriptName;
        }
      }

      return script;
    }
  }
}
