/*
 * Carries the inputs and outcome of one wizard session. These are the analysis setting and image
 * documents being worked on, whether the wizard teaches or is replayed by recording, and a
 * callback that runs the analyzer.
 */
using System.Xml.Serialization;
using Zenlelio.Micro.Analyzing.Processing;
using Zenlelio.Micro.Analyzing.Regions;
using CyriTix;

namespace Zenlelio.Micro.Analyzing {
  /// <summary>
  /// Parameter object for a wizard. Define all parameter you wish to edit.
  /// </summary>
  public class WizardParameter {

    private bool mustExecute;

    /// <summary>
    /// The defaults make a new object usable as is: teaching mode, a Cancel result until the wizard
    /// sets another, and a no-op callback so RunAnalyzerCallback can be invoked without a null
    /// check.
    /// </summary>
    public WizardParameter()
    {
      IsTeach = true; 
      WizardResult = WizardResult.Cancel; 
      RunAnalyzerCallback = () => { };
    }

    /// <summary>
    /// Callback that runs the analysis
    /// </summary>
    public RunAnalyzerCallback RunAnalyzerCallback { get; set; }

    /// <summary>
    /// Current <see cref="ImageAnalysisSetting"/>
    /// </summary>
    public ImageAnalysisSetting ImageAnalysisSetting { get; set; }

    /// <summary>
    /// <see cref="ImageDocument"/> to equate
    /// </summary>
    public ImageDocument ImageDocument { get; set; }

    /// <summary>
    /// masking image for Masking plugin
    /// </summary>
    public ImageDocument MaskImageDocument { get; set; }

    /// <summary>
    /// Sets if the wizard is used to teach
    /// </summary>
    public bool IsTeach { get; set; }

    /// <summary>
    /// Current recordable result when running recording
    /// </summary>
    public WizardResult WizardResult { get; set; }

    /// <summary>
    /// Defines if we have an interactive Wizard step
    /// <remarks>Can/should be used by Recording</remarks>
    /// </summary>
    public bool HasInteractiveStep { get; set; }

    /// <summary>
    /// recording flag -> when set the recording calls the  RunAnalyzerCallback after (eventual interactive) wizard's OK
    /// </summary>
    public bool MustExecute { get { return mustExecute; } set { this.mustExecute = value; } }
  }
}
