/*
 * Runs the last step of the scanner calibration wizard. On entry it stops live view, selects the
 * scan camera and switches on automatic scaling; on an IsPollux stand it also sets transmitted
 * light and drives to the scan position at the first objective's stored centre and focus. The save
 * command builds and saves one scaling file per objective, writes the parfocal/parcentral string
 * to the stand and stores the preview calibration. Leaving the step sets both preview lamps to
 * zero.
 */
using System;
using System.IO;
using System.Windows.Input;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Document;

namespace Zenlelio.Micro.Acquisition.Wizards {
  /// <summary>
  /// Zenlelio SlideScanner Wizard - Step Final
  /// </summary>
  internal class SlideScannerFinishStep : SlideScannerWizardStep {
    /// <summary>
    /// To save the calibration
    /// </summary>
    private RelayCommand saveCommand;

    /// <summary>
    /// Initializes a new instance of the <see cref="SlideScannerFinishStep"/> class.
    /// </summary>
    /// <param name="parentWizard">The parent wizard.</param>
    /// <param name="control">The used user control.</param>
    /// <param name="title">The title of the step.</param>
    internal SlideScannerFinishStep(SlideScannerCalibrationWizard parentWizard, Type control, string title)
      : base(parentWizard, control, title) {
    }

    /// <summary>
    /// Gets Rotation Degrees
    /// </summary>
    /// <value>The rotation degrees.</value>
    public double RotationDeg {
      get {
        // Read from the optic array on every get, so the value follows later changes to the array.
        return Wizard.OpticArray.RotationDeg;
      }
    }

    /// <summary>
    /// Gets the (save) calibration command.
    /// </summary>
    /// <value>The (save) calibration command.</value>
    public ICommand RunSaveCalibrationCommand {
      get {
        if (saveCommand == null) {
          // The command is created on the first get and cached, so every binding gets the same
          // instance. The parameter is ignored and the command's result is RunSaveCalibration's
          // return value.
          saveCommand = this.MakeSaveRunCommand(p => {
            return RunSaveCalibration();
          }, null);
        }

        return saveCommand;
      }
    }

    /// <summary>
    /// Gets ScaleX
    /// </summary>
    /// <value>The Scaling in X</value>
    public double ScaleX {
      get { return Wizard.Scaling.ScaleX; }
    }
    /// <summary>
    /// Gets ScaleY
    /// </summary>
    /// <value>The scaling in Y</value>
    public double ScaleY {
      get { return Wizard.Scaling.ScaleY; }
    }

    /// <summary>
    /// Begins the step core
    /// </summary>
    /// <param name="stepOptions">The step options.</param>
    protected override void BeginStepCore(WizardStepOptions stepOptions) {
      // Live view is stopped and the scan camera selected before the base step begins. IsRunning
      // stays true until all moves below are done.
      this.Devices.StopLive(false);
      this.SelectedCamera = this.Devices.ScanCamera;
      this.IsRunning = true;

      base.BeginStepCore(stepOptions);
      Document.ScalingManager.Instance.AutomaticScaling = true;

      // Moves happen only on an IsPollux stand. They use entry 0 of the optic array, so the array
      // must hold at least one objective here.
      if (this.Devices.IsPollux) {
        this.Devices.SetReflectorToTranmittedLight(true);
        this.Devices.MoveToScanPosition(this.OpticArray.GeomSlide, false, false);
        this.Devices.MoveAbs(this.OpticArray[0].CenterX, this.OpticArray[0].CenterY, false);
        this.Devices.SetFocus(this.OpticArray[0].FocusPosition, false);
      }

      this.IsRunning = false;
    }


    /// <summary>
    /// Ends step
    /// </summary>
    /// <param name="stepOptions">The step options.</param>
    protected override void EndStepCore(WizardStepOptions stepOptions) {
      base.EndStepCore(stepOptions);

      // Both preview lamps are set to 0 after the base step has ended.
      this.Devices.SetLampIntensity(this.Devices.PreviewLampRl, 0.0, true);
      this.Devices.SetLampIntensity(this.Devices.PreviewLampTl, 0.0, true);
    }

    #region SaveData

    /// <summary>
    /// Runs the save calibration.
    /// </summary>
    /// <returns>True if successful, false otherwise</returns>
    private bool RunSaveCalibration() {
      // Scalings are written to the "Scalings" subfolder of this public data folder.
      var appPath = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.PublicData);
      bool scalingsSaved = true;

      //save Scaling
      if (this.OpticArray.HaveScaling) {
        // The active imaging device is switched to the scan camera for the loop and set back to
        // this saved camera afterwards.
        var savedCamera = AcquisitionDeviceManager.Instance.CameraOnly;
        AcquisitionDeviceManager.Instance.ActiveImagingDevice = this.Devices.ScanCamera;
        for (int i = 0; i < this.OpticArray.Count; i++) {
          // Each objective has its own try block, so a failure is logged and the next objective
          // still runs. A null scaling is skipped without a log entry.
          try {
            //notify change
            SlideScannerWizardHelper.MessageToImage(this.CameraImageDocument, "Generating Scaling for " + this.OpticArray[i].Magnification + "x ", SlideScannerWizardHelper.MessageType.Info);

            this.Wizard.RealizeOpticalSetting(i);
            System.Threading.Thread.Sleep(200);
            // The objective's optical setting is applied first, then 200 ms pass before the
            // scaling is created.
            Scaling scaling = this.OpticArray[i].CreateScalingDocument(this.Devices);
            if (scaling == null) {
              continue;
            }

            scaling.Rotation = this.OpticArray.Rotation;
            if (String.IsNullOrWhiteSpace(scaling.CameraName)) {
              Log.DebugFormat("no camera form scaling manager");
            }

            if (scaling.CameraName != this.Devices.ScanCamera.Name) {
              Log.DebugFormat("scaling camera is {0} not {1}", scaling.CameraName, this.Devices.ScanCamera.Name);
            }

            // The camera name is always replaced by the scan camera's name; the checks above only
            // log a missing or different name.
            scaling.CameraName = this.Devices.ScanCamera.Name;
            // Example: magnification 20 and camera "Cam" give "20x Cam.czsc", saved under
            // appPath\Scalings.
            string scalingFilename = this.OpticArray[i].Magnification + "x " + this.Devices.ScanCamera.Name + ".czsc";
            string scalingPath = Path.Combine(appPath, "Scalings", scalingFilename);
            Log.InfoFormat("Write scaling to '{0}'", scalingPath);

            //save the scale document to the public folder
            ScalingManager.Instance.SaveScaling(scaling, scalingFilename, scalingPath, true);
          } catch (Exception e) {
            Log.ErrorFormat("Save scaling #{0} fails with {1}", i, e);
            scalingsSaved = false;
          }
        }

        //restore main camera
        AcquisitionDeviceManager.Instance.ActiveImagingDevice = savedCamera;
      } else {
        Log.Debug("no scaling to save");
      }


      //Save Parcentrality and Parfocallity values to MTB
      SlideScannerWizardHelper.MessageToImage(this.CameraImageDocument, "Write Parfocal/Parcentral values to MTB", SlideScannerWizardHelper.MessageType.Info);
      if (this.OpticArray.HaveParcentral && this.OpticArray.HaveParfocal) {
        // Written only when both parcentral and parfocal data exist. The argument is the changer's
        // position span, e.g. positions 1 to 6 give 5.
        this.OpticArray.UpdateMtbParfocalString(this.Devices.ObjectiveChanger.Configuration.MaxPosition - this.Devices.ObjectiveChanger.Configuration.MinPosition);
        string mtbString = this.OpticArray.MtbParfocalString;
        Log.Info("Writing parfocal/parcentral string to MTB");
        Log.Info(mtbString);
        this.Devices.SetParFocalParcentralValues(mtbString);
      }

      // Objective 0 is set before both scan calibrations are made. The preview calibration is then
      // handed to ScanManager and also saved.
      this.Wizard.RealizeOpticalSetting(0);
      this.OpticArray.MakeCalibration("Scan1x3");
      this.OpticArray.MakeCalibration("Scan2x3");

      //hand data back to application       
      ScanManager.Instance.PreviewCalibrationData = this.OpticArray.PreviewCalibration;
      //save also to temporary file - because it must used in preview configurator       
      this.OpticArray.PreviewCalibration.SaveCalibrationData();

      SlideScannerWizardHelper.MessageToImage(this.CameraImageDocument, "Calibration was saved", SlideScannerWizardHelper.MessageType.TestOK);

      // Returns false if saving the scaling of any objective failed.
      return scalingsSaved;
    }
    #endregion
  }
}
