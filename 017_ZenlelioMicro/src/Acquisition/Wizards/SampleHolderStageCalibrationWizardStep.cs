/*
 * Runs the stage's automatic or manual calibration as a wizard step, and holds small bindable
 * models for the calibration status of template shapes. Each start method asks the stage of the
 * shared TilesViewModel for a HardwareFunction, subscribes to its Completed event and runs it
 * asynchronously. IsCalibrationRunning locks wizard navigation until the Completed handler clears
 * both the function and the flag. ShapePosition and TemplateShapeCalibrationStatus notify only on
 * real changes, while TemplateShapesDimension is a plain property bag.
 */
using System.Diagnostics;
using System.Windows;
using Zenlelio.Micro;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Acquisition.Wizards
{
public class SampleHolderStageCalibrationWizardStep : WizardStepBase
{
  private TilesViewModel tilesViewModel;
  private HardwareFunction autoCalibrationFunction;
  private HardwareFunction manualCalibrationFunction;
  /// <summary>
  /// One flag is shared by both kinds of calibration, so only one can run at a time.
  /// </summary>
  private bool isCalibrationRunning;
  public SampleHolderStageCalibrationWizardStep(WizardBase parentWizard, System.Type control, string title)
    : base(parentWizard, control, title)
  {
    ObjectObserver.Instance.Register(this);
    this.tilesViewModel = (this.ParentWizard as SampleHolderCalibrationWizard).TilesViewModel;
  }

  public bool IsCalibrationRunning
  {
    get
    {
      return this.isCalibrationRunning;
    }

    private set
    {
      if (this.isCalibrationRunning != value)
      {
        this.isCalibrationRunning = value;
        // While a calibration runs the user can move neither forward nor backward; both moves
        // return when the flag clears.
        this.CanMoveToNextStep = !this.isCalibrationRunning;
        this.CanMoveToPreviousStep = !this.isCalibrationRunning;

        if (!this.isCalibrationRunning)
        {
          // Progress is hidden whenever a run ends, including manual runs that never showed it.
          this.ParentWizard.HideProgress();
        }

        this.OnPropertyChanged("IsCalibrationRunning");
      }
    }
  }

  public void StartStageAutoCalibration()
  {
    if (this.IsCalibrationRunning)
    {
      return;
    }

    // A null field means no function is held. If a function is still held with the flag cleared,
    // as after a cancel but before Completed has fired, it is cancelled again instead of a new run
    // being started.
    if (this.autoCalibrationFunction == null)
    {
      // The flag is set before the function is created, so navigation is locked before any
      // hardware work begins.
      this.IsCalibrationRunning = true;

      this.ParentWizard.ShowProgress(Localizer.Instance.GetString("SampleHolderStageCalibrationWizardStep_ProgressCalibratingStage", "Calibrating Stage..."));

      // Create and start the calibration function
      this.autoCalibrationFunction = this.tilesViewModel.Stage.AutoCalibrate();
      // The handler is attached before ExecuteAsync, so it is in place before the function can
      // complete.
      this.autoCalibrationFunction.Completed += this.AutoCalibrationFunction_Completed;
      this.autoCalibrationFunction.ExecuteAsync();
    }
    else
    {
      this.autoCalibrationFunction.Cancel();
      this.IsCalibrationRunning = false;
    }
  }

  public void StartStageManualCalibration()
  {
    if (this.IsCalibrationRunning)
    {
      return;
    }

    if (this.manualCalibrationFunction == null)
    {
      // Same pattern as the automatic run, except that no progress display is shown.
      this.IsCalibrationRunning = true;

      // Create and start the calibration function
      this.manualCalibrationFunction = this.tilesViewModel.Stage.ManuallyCalibrate();
      this.manualCalibrationFunction.Completed += this.ManualCalibrationFunction_Completed;
      this.manualCalibrationFunction.ExecuteAsync();
    }
    else
    {
      this.manualCalibrationFunction.Cancel();
      this.IsCalibrationRunning = false;
    }
  }

  protected override void BeginStepCore(WizardStepOptions stepOptions)
  {
    // Any leftover progress display is hidden both on entering and on leaving the step.
    this.ParentWizard.HideProgress();
  }

  protected override void EndStepCore(WizardStepOptions stepOptions)
  {
    this.ParentWizard.HideProgress();
  }

  private void AutoCalibrationFunction_Completed(object sender, FunctionCompletedEventArgs e)
  {
    // Unsubscribing and clearing the field lets the next start create a fresh function; clearing
    // the flag re-enables navigation.
    this.autoCalibrationFunction.Completed -= this.AutoCalibrationFunction_Completed;
    this.autoCalibrationFunction = null;
    this.IsCalibrationRunning = false;
  }

  private void ManualCalibrationFunction_Completed(object sender, FunctionCompletedEventArgs e)
  {
    this.manualCalibrationFunction.Completed -= this.ManualCalibrationFunction_Completed;
    this.manualCalibrationFunction = null;
    this.IsCalibrationRunning = false;
  }
}

/// <summary>
/// Calibration state for one shape position; the debugger shows all five fields on one line.
/// </summary>
[DebuggerDisplay("PositionType = {positionType}, IsCalibrated = {isCalibrated}, IsCalibrationRequired = {isCalibrationRequired}, IsCalibrationAllowed = {isCalibrationAllowed}, Position = {position}")]
public class ShapePosition : BindableObject
{
  private ShapePositionType positionType;

  private bool isCalibrated;
  private bool isCalibrationRequired;
  private bool isCalibrationAllowed;
  private Point position;

  public ShapePosition(ShapePositionType positionType)
  {
    this.positionType = positionType;
  }

  public ShapePositionType PositionType
  {
    get
    {
      return this.positionType;
    }
  }

  public Point Position
  {
    get
    {
      return this.position;
    }

    set
    {
      if (this.position != value)
      {
        this.position = value;
        this.OnPropertyChanged("Position");
      }
    }
  }

  public bool IsCalibrated
  {
    get
    {
      return this.isCalibrated;
    }

    set
    {
      if (this.isCalibrated != value)
      {
        this.isCalibrated = value;
        this.OnPropertyChanged("IsCalibrated");
      }
    }
  }

  public bool IsCalibrationRequired
  {
    get
    {
      return this.isCalibrationRequired;
    }

    set
    {
      if (this.isCalibrationRequired != value)
      {
        this.isCalibrationRequired = value;
        this.OnPropertyChanged("IsCalibrationRequired");
      }
    }
  }

  public bool IsCalibrationAllowed
  {
    get
    {
      return this.isCalibrationAllowed;
    }

    set
    {
      if (this.isCalibrationAllowed != value)
      {
        this.isCalibrationAllowed = value;
        this.OnPropertyChanged("IsCalibrationAllowed");
      }
    }
  }

  public bool HasValidCalibration()
  {
    // Valid when no calibration is needed or when it has been done. Required true with calibrated
    // false gives false; required false gives true whatever IsCalibrated holds.
    return !this.IsCalibrationRequired || this.IsCalibrated;
  }
}

public class TemplateShapeCalibrationStatus : BindableObject
{
  private string shapeName;
  private bool isCalibrationRequired;
  private bool isCalibrated;
  public string ShapeName
  {
    get
    {
      return this.shapeName;
    }

    set
    {
      if (this.shapeName != value)
      {
        this.shapeName = value;
        this.OnPropertyChanged("ShapeName");
      }
    }
  }

  public bool IsCalibrationRequired
  {
    get
    {
      return this.isCalibrationRequired;
    }

    set
    {
      if (this.isCalibrationRequired != value)
      {
        this.isCalibrationRequired = value;

        this.OnPropertyChanged("IsCalibrationRequired");
      }
    }
  }

  public bool IsCalibrated
  {
    get
    {
      return this.isCalibrated;
    }

    set
    {
      if (this.isCalibrated != value)
      {
        this.isCalibrated = value;

        this.OnPropertyChanged("IsCalibrated");
      }
    }
  }
}

/// <summary>
/// Plain auto-properties with no change notification, so a change made after binding does not reach
/// the UI.
/// </summary>
public class TemplateShapesDimension
{
  public Point UpperLeftShapeCenter { get; set; }

  public Point UpperRightShapeCenter { get; set; }

  public Point LowerLeftShapeCenter { get; set; }

  public Point LowerRightShapeCenter { get; set; }

  public double ShapeWidth { get; set; }

  public double ShapeHeight { get; set; }

  public double AllShapesDistanceX { get; set; }

  public double AllShapesDistanceY { get; set; }

  public double Rotation { get; set; }
}
}
