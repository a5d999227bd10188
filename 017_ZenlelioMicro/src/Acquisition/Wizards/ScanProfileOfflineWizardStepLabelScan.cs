/*
 * Configures label capture in the profile's prescan experiment. The constructor finds the lamp
 * intensity parameter in the "Preview_LabelLight" hardware setting, resolves the preview camera's
 * parameter collection and merges every channel's camera grabber parameters into it. BeginStepCore
 * turns the prescan lamp on at the stored intensity so it can be adjusted, and EndStepCore writes
 * the adjusted intensity back into that parameter before switching the lamp off.
 */
using System;
using System.Resources;

using Zenlelio.Micro;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Resources;
using Zenlelio.Micro.Acquisition.ViewModels;
using CyriTix;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    /// <summary>
    /// This wizard step encapsulates the label scan configuration phase.
    /// </summary>
public class ScanProfileOfflineWizardStepLabelScan : WizardStepBase
{
    /// <summary>
    /// Logger keyed to the wizard type, shared with the focus map step.
    /// </summary>
    private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(ScanProfileOfflineWizard));

    #region Context & Members
    /// <summary>
    /// Parent wizard; null if the parent is of another type.
    /// </summary>
    ScanProfileOfflineWizard wizscanProfileWizard;
    

    /// <summary>
    /// Reference to the label light intensity parameter.
    /// </summary>
    private Parameter labelLightIntensity;
    
    /// <summary>
    /// Reference to the hardware experiment's acquisition mode setup.
    /// </summary>
    private AcquisitionModeSetup acquisitionModeSetup;
    
    /// <summary>
    /// Reference to the hardware experiment's camera.
    /// </summary>
    private ParameterCollection cameraParameterCollection;
    
    /// <summary>
    /// Reference to the hardware experiment's camera data grabber setup.
    /// </summary>
    private CameraFrameSetup cameraFrameSetup;
    #endregion

    #region Construction & Initializing
/// <summary>
/// All lookups happen once here, and the references they produce are kept for the life of the step
/// rather than re-resolved on each entry.
/// </summary>
public ScanProfileOfflineWizardStepLabelScan(Zenlelio.Micro.Application.Wizards.WizardBase parentWizard, System.Type control, string title)
    : base(parentWizard, control, title)
{
    this.wizscanProfileWizard = (this.ParentWizard as ScanProfileOfflineWizard);

    // get pre-experiment from scan profile
    HardwareExperiment preExperiment = this.wizscanProfileWizard.WorkScanProfile.PreScanExperiment;

    // get light configuration from pre-experiment
    HardwareSetting hsLamp = preExperiment.HardwareSettingsPool.TryFindItemByName("Preview_LabelLight");

    // Lamp parameters of the reflected-light prescan lamp within the label light setting, and from
    // them the "Intensity" parameter this step reads and writes.
    ParameterCollection pcRLPrescan = (hsLamp != null) ? hsLamp.Find(ComponentIds.RLPrescanLamp) : null;

    this.labelLightIntensity = (pcRLPrescan != null) ? pcRLPrescan.Find("Intensity") : null;

    // take acquisition data to get data grabber and camera setting
    AcquisitionBlock block = preExperiment.ExperimentBlocks[0] as AcquisitionBlock;

    if (block == null)
    {
        this.ParentWizard.IsFinishEnabled = false;
        this.CanMoveToNextStep = true;
        return;
    }

    // get also all data grabbers for first channel setup of first track
    this.acquisitionModeSetup = block.GetHelperSetup(typeof(AcquisitionModeSetup)) as AcquisitionModeSetup;

    // test preselected camera's existence
    if (this.acquisitionModeSetup.SelectedImagingDevice == this.wizscanProfileWizard.CameraPreview.ComponentId)
    {
        // Same camera resolution as in the focus map step, but for the preview camera: the
        // selected device's collection is used if it is the preview camera; otherwise the preview
        // camera's collection is found or added, and then selected.
        this.cameraParameterCollection = this.acquisitionModeSetup.DetectorsParameterGroup.Find(this.acquisitionModeSetup.SelectedImagingDevice);
    }
    else
    {
        // camera of preselected component id is not in the system => configure other ones
        log.InfoFormat("ScanProfileOfflineWizardStepLabelScan: Configured preview camera not in the system! Use {0} camera.", this.wizscanProfileWizard.CameraPreview.Name);

        // take actual camera for single track setups
        this.cameraParameterCollection = this.acquisitionModeSetup.DetectorsParameterGroup.Find(this.wizscanProfileWizard.CameraPreview.ComponentId);

        if (this.cameraParameterCollection == null)
        {
            // if no matching component id found for paramter manipulation take default Camera
            this.cameraParameterCollection = this.wizscanProfileWizard.CameraPreview.ActualParameterGroup[0];

            // add this parameter group to camera configurations 
            this.acquisitionModeSetup.DetectorsParameterGroup.Add(this.cameraParameterCollection);
        }
        
        // take actual aided camera anyway as the preselected possible not in the system
        this.acquisitionModeSetup.SelectedImagingDevice = this.wizscanProfileWizard.CameraPreview.ComponentId;
    }

    DimensionSetup dimSetup = block.GetDimensionSetup(typeof(MultiTrackSetup));
    
    // consider also acquistion channel's cameras to be in sync
    if (dimSetup != null)
    {
        MultiTrackSetup acqTracks = dimSetup as MultiTrackSetup;

        // Unlike the focus map step, every channel of every track is visited and any camera frame
        // setup is merged, whatever its device; the field ends on the last channel seen.
        foreach (TrackSetup trackSetup in acqTracks.Tracks)
        {
            foreach (ChannelSetup channelSetup in trackSetup.Channels)
            {
                this.cameraFrameSetup = channelSetup.DataGrabberSetup as CameraFrameSetup;

                if (this.cameraFrameSetup != null)
                {
                    // take default configured cameras" parameter or create camera's parameter list.. .so that all..
                    this.cameraParameterCollection.Merge(this.cameraFrameSetup.DeviceParameters);
                }
            }
        }
    }

    // wizard control
    this.ParentWizard.IsFinishEnabled = (preExperiment != null) && 
                                        (this.labelLightIntensity != null) && 
                                        (block != null);

    // Next is always allowed, while Finish depends on the lookups above having found the
    // pre-experiment, the intensity parameter and the acquisition block.
    this.CanMoveToNextStep = true;
} // ScanProfileOfflineWizardStepLabelScan()

    #endregion

    #region Body
    protected override void BeginStepCore(WizardStepOptions stepOptions)
    {
        if (log.IsDebugEnabled)
           log.Debug("ScanProfileOfflineWizardStepLabelScan: BeginStepCore");

        this.Wizard.HelpId = this.Wizard.IsFluorescense ? "9057" : "9051";
        this.wizscanProfileWizard.DocumentContainer = null;
        this.wizscanProfileWizard.CurrentStatusText = Localizer.Instance.GetString("AdvancedScanProfileWizardMainControl_StatusLabelOffline", "Please define settings to capture and interpret the label area.");
        
        // label light on for change
        if (this.labelLightIntensity != null)
            this.wizscanProfileWizard.ReflectedLightPrescanLampViewModel.Intensity = this.labelLightIntensity.ToDoubleValue(this.wizscanProfileWizard.WorkScanProfile.LabelLampIntensity);
    } // BeginStepCore()


    /// <summary>
    /// Order matters: the lamp's current intensity is saved into the parameter first; switching the
    /// lamp to 0 beforehand would store 0 as the label intensity.
    /// </summary>
    protected override void EndStepCore(WizardStepOptions stepOptions)
    {
        if (this.labelLightIntensity != null)
            this.labelLightIntensity.SetValue(this.wizscanProfileWizard.ReflectedLightPrescanLampViewModel.Intensity);

        // turn light off for change back from single image
        this.wizscanProfileWizard.ReflectedLightPrescanLampViewModel.Intensity = 0.0;
    } // EndStepCore()

    #endregion

    #region Properties
    /// <summary>
    /// Typed access to the parent wizard.
    /// </summary>
    public ScanProfileOfflineWizard Wizard
    {
        get { return this.wizscanProfileWizard; }
    } // Wizard

    #endregion
} // ScanProfileOfflineWizardStepLabelScan
} // namespace Zenlelio.Micro.Acquisition.Wizards
