/*
 * Backs the hardware setup page where the light source, objective and filter set are chosen. The
 * constructor copies the available light sources, the mounted objectives and the filter changer's
 * reflector entries into observable lists, and subscribes to both changers. Choosing an objective
 * or filter set moves that changer and applies the move; the getters read back the changer's
 * current item, and the changers' events raise the selection properties again. On entry the
 * calibration parameters are cleared and live view is stopped; on exit both changers' actual
 * parameter groups are merged into the wizard's calibration parameters.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

using Zenlelio.Micro.Acquisition.Controls;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Mtb;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    /// <summary>
    /// VivaTomeHardwareSetupStep.
    /// </summary>
    public class VivaTomeHardwareSetupStep : VivaTomeWizardStep
    {
        #region Fields

        /// <summary>
        /// All three lists are filled once by FindCalibrationItems and not refreshed afterwards.
        /// </summary>
        private ObservableCollection<LightPathDevice> lightSources = new ObservableCollection<LightPathDevice>();

        private ObservableCollection<ChangerElementConfiguration> objectives = new ObservableCollection<ChangerElementConfiguration>();
        private ObservableCollection<ChangerElementConfiguration> filtersets = new ObservableCollection<ChangerElementConfiguration>();

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="VivaTomeHardwareSetupStep"/> class.
        /// </summary>
        /// <param name="parentWizard">The parent wizard.</param>
        public VivaTomeHardwareSetupStep(WizardBase parentWizard)
            : base(parentWizard, typeof(VivaTomeHardwareSetupStepControl), "VivaTome Hardware Setup Step")
        {
            // Devices, its light sources and both changers must already exist at construction,
            // because they are read here and subscribed to on the next lines.
            FindCalibrationItems();

            Devices.ObjectiveChanger.PropertyChanged += new PropertyChangedEventHandler(ObjectiveChanger_PropertyChanged);
            Devices.VivaTomeFilterChanger.PropertyChanged += new PropertyChangedEventHandler(FilterChanger_PropertyChanged);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the light sources.
        /// </summary>
        /// <value>The light sources.</value>
        public ObservableCollection<LightPathDevice> LightSources
        {
            get
            {
                return lightSources;
            }
        }

        /// <summary>
        /// Gets the objectives.
        /// </summary>
        /// <value>The objectives.</value>
        public ObservableCollection<ChangerElementConfiguration> Objectives
        {
            get
            {
                return objectives;
            }
        }

        /// <summary>
        /// Gets the filtersets.
        /// </summary>
        /// <value>The filtersets.</value>
        public ObservableCollection<ChangerElementConfiguration> Filtersets
        {
            get
            {
                return filtersets;
            }
        }

        /// <summary>
        /// Gets or sets the selected light source.
        /// </summary>
        /// <value>The selected light source.</value>
        public LightPathDevice SelectedLightSource
        {
            // The selection is stored on the device set itself. The base Devices_PropertyChanged
            // handler rebinds the light source view model whenever Devices reports a LightSource
            // change.
            get { return Devices.LightSource; }
            set
            {
                if (Devices.LightSource != value)
                {
                    Devices.LightSource = value;
                    OnPropertyChanged("SelectedLightSource");
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected objective.
        /// </summary>
        /// <value>The selected objective.</value>
        public ChangerElementConfiguration SelectedObjective
        {
            get { return Devices.ObjectiveChanger.CurrentChangerItem; }
            set
            {
                // value.Position is dereferenced, so a null selection throws
                // NullReferenceException. No notification is raised here; SelectedObjective is
                // raised when the changer reports a new CurrentChangerItem.
                Devices.ObjectiveChanger.Position = value.Position;
                Devices.ObjectiveChanger.Apply();
            }
        }

        /// <summary>
        /// Gets or sets the selected filterset.
        /// </summary>
        /// <value>The selected filterset.</value>
        public ChangerElementConfiguration SelectedFilterset
        {
            get
            {
                return Devices.VivaTomeFilterChanger.CurrentChangerItem;
            }

            set
            {
                // The same pattern as SelectedObjective: move the changer, apply the move, and let
                // the changer's CurrentChangerItem event raise SelectedFilterset.
                Devices.VivaTomeFilterChanger.Position = value.Position;
                Devices.VivaTomeFilterChanger.Apply();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Called when automation is requested to perform this step.
        /// </summary>
        /// <param name="message">When false, a human readable message indicating the failure in automation.</param>
        /// <returns>True, if the step automation was successful, otherwise false.</returns>
        internal override bool OnAutomation(out string message)
        {
            message = string.Empty;
            return true;
        }

        /// <summary>
        /// Performs additional work on beginning of the step.
        /// </summary>
        /// <param name="stepOptions">The step options.</param>
        protected override void BeginStepCore(WizardStepOptions stepOptions)
        {
            base.BeginStepCore(stepOptions);
            Devices.ObjectiveChanger.PropertyChanged -= ObjectiveChanger_PropertyChanged;
            Devices.VivaTomeFilterChanger.PropertyChanged -= FilterChanger_PropertyChanged;
            Devices.ObjectiveChanger.PropertyChanged += ObjectiveChanger_PropertyChanged;
            Devices.VivaTomeFilterChanger.PropertyChanged += FilterChanger_PropertyChanged;
            // The base StopLive is used, so an IsLiveRunning change is raised along with stopping
            // the camera.
            StopLive();

            // when moving into this step or recovering this step we should clear out the calibration parameters
            ParentWizard.CalibrationParameters = null;
        }

        /// <summary>
        /// Performs additional work on ending of the step.
        /// </summary>
        /// <param name="stepOptions">The step options.</param>
        protected override void EndStepCore(WizardStepOptions stepOptions)
        {
            // The parameters are gathered before the base end detaches the view models.
            ParentWizard.CalibrationParameters = GatherCalibrationParameters();
            Devices.ObjectiveChanger.PropertyChanged -= ObjectiveChanger_PropertyChanged;
            Devices.VivaTomeFilterChanger.PropertyChanged -= FilterChanger_PropertyChanged;
            base.EndStepCore(stepOptions);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Gathers the calibration parameters.
        /// </summary>
        private ParameterCollectionGroup GatherCalibrationParameters()
        {
            ParameterCollectionGroup pcg = new ParameterCollectionGroup();

            // The objective group is merged first and the filter changer group second, into a
            // fresh collection each time.
            pcg.Merge(Devices.ObjectiveChanger.ActualParameterGroup);
            pcg.Merge(Devices.VivaTomeFilterChanger.ActualParameterGroup);

            return pcg;
        }

        /// <summary>
        /// Finds the calibration items.
        /// </summary>
        private void FindCalibrationItems()
        {
            foreach (LightPathDevice lightSource in Devices.LightSources)
            {
                lightSources.Add(lightSource);
            }

            foreach (ChangerElementConfiguration cec in Devices.ObjectiveChanger.Configuration.ChangerElements)
            {
                ObjectiveConfiguration objectiveConfig = cec as ObjectiveConfiguration;
                // Only mounted objective entries are offered; entries of any other type are
                // skipped.
                if (objectiveConfig != null && objectiveConfig.IsMounted)
                {
                    objectives.Add(objectiveConfig);
                }
            }

            foreach (ChangerElementConfiguration cec in Devices.VivaTomeFilterChanger.Configuration.ChangerElements)
            {
                ReflectorConfiguration reflectorConfig = cec as ReflectorConfiguration;
                // Only reflector entries of the filter changer are listed, and the original
                // element object is the one added.
                if (reflectorConfig != null)
                {
                    filtersets.Add(cec);
                }
            }
        }

        /// <summary>
        /// Handles the PropertyChanged event of the Objectives object.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        void ObjectiveChanger_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a CurrentChangerItem change is passed on; other changer properties are ignored.
            if (e.PropertyName == "CurrentChangerItem")
            {
                OnPropertyChanged("SelectedObjective");
            }
        }

        /// <summary>
        /// Handles the PropertyChanged event of the Filtersets object.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        void FilterChanger_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentChangerItem")
            {
                OnPropertyChanged("SelectedFilterset");
            }
        }

        #endregion
    }
}
