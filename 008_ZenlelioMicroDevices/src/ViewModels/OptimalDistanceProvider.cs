/*
 * Computes the recommended focus step for the current objective and tells listeners whenever an
 * input to it may have changed. The base class follows the DeviceManager initialization event.
 * When it turns true, the class creates a wrapper for each device the microscope reports and
 * attaches status and configuration handlers; when it turns false, it detaches and drops them.
 * Both paths end by raising OptimalDistanceChanged. GetOptimalDistance calls the subclass's
 * GetOptimalDistanceInternal, and ImmediateOptimalDistanceProvider forwards the white-light
 * wavelength to the shared protected overload, which reads the current objective and stand type
 * and picks the eyepiece-depth or widefield formula. Nothing is cached, so listeners must query
 * again after every event.
 */
namespace Zenlelio.Micro.Devices.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Diagnostics.Contracts;

    using Zenlelio.Micro.Devices.ApoTome;
    using Zenlelio.Micro.Devices.Mtb;
    using Zenlelio.Micro.Devices.VivaTome;
    using Zenlelio.Micro.Devices.Yokogawa;

    using Eyepiece = Zenlelio.Micro.Devices.Mtb.Eyepiece;

    /// <summary>
    /// Base class for providing <see cref="GetOptimalDistance"/>.
    /// </summary>
    /// <remarks>
    /// This class registers itself with the device manager and the devices.
    /// </remarks>
    public abstract class OptimalDistanceProviderBase
    {
        #region Fields

        /// <summary>
        /// Each device wrapper below is created by InitializeDevices only when Microscope.Instance
        /// reports the matching device name, and UninitializeDevices sets it back to null; the
        /// eyepiece also supplies the depth of field for the stereo path.
        /// </summary>
        private Eyepiece eyepiece;

        /// <summary>
        /// The ApoTome, CSU and VivaTome wrappers are not read by the distance calculation here;
        /// they are held so that their status and configuration events can raise
        /// OptimalDistanceChanged.
        /// </summary>
        private ApoTomeHardware apoTome;

        private YokogawaCSU yokogawaCsu;

        private VivaTomeHardware vivaTome;

        #endregion Fields

        #region Constructors and Destructors

        /// <summary>Initializes a new instance of the <see cref="ViewModels.OptimalDistanceProviderBase"/> class.</summary>
        protected OptimalDistanceProviderBase()
        {
            // The subscription is made before IsMicroscopeInitialized is checked, so a later
            // initialization or shutdown is caught too; if the microscope is already up, devices
            // are wired at once, and the change event raised from there has no subscribers yet.
            DeviceManager.Instance.MicroscopeInitializationStateChanged += this.DeviceManager_MicroscopeInitializationStateChanged;

            if (DeviceManager.Instance.IsMicroscopeInitialized)
            {
                this.InitializeDevices();
            }
        }

        #endregion Constructors and Destructors

        #region Public Events

        /// <summary>
        /// Occurs when <see cref="T:Zenlelio.Micro.Devices.ViewModels.OptimalDistanceProviderBase"/>.OptimalDistance changes.
        /// </summary>
        public event EventHandler OptimalDistanceChanged;

        #endregion Public Events

        #region Properties

        /// <summary>
        /// Gets the object changer or <c>null</c>.
        /// </summary>
        protected ObjectiveChanger ObjectiveChanger { get; private set; }

        #endregion Properties

        #region Public Methods and Operators

        /// <summary>Gets the optimal distance.</summary>
        /// <returns>The optimal distance rounded to two decimals.</returns>
        public double GetOptimalDistance()
        {
            // Math.Round uses banker's rounding to two decimals, so 0.488642 becomes 0.49; an
            // InvalidDistance of positive infinity passes through unchanged, and any
            // OptimalDistanceException from the subclass propagates to the caller.
            return Math.Round(this.GetOptimalDistanceInternal(), 2);
        }

        /// <summary>
        /// True only for ordinary numbers above zero; 0, -1, NaN and either infinity all give
        /// false, which is the test used for every default and validation in this class.
        /// </summary>
        internal static bool IsFinitePositive(double d)
        {
            return !double.IsNaN(d) && !double.IsInfinity(d) && d > 0;
        }

        #endregion Public Methods and Operators

        #region Methods

        /// <summary>
        /// Gets the optimal distance internal.
        /// </summary>
        /// <returns>The optimal distance.</returns>
        protected abstract double GetOptimalDistanceInternal();

        /// <summary>
        /// Gets the optimal distance internal.
        /// </summary>
        /// <param name="minExcitationWavelength">The minimum excitation wavelength, or NaN for default handling.</param>
        /// <param name="minEmissionWavelength">The minimum emission wavelength, or NaN for default handling.</param>
        /// <param name="usedCamerasLocations">The set of camera locations the optimal distance is computed for. Each item must be one of the <see cref="Zenlelio.Micro.Devices.Constants.ExtendedCameraID"/></param>
        protected double GetOptimalDistanceInternal(double minExcitationWavelength, double minEmissionWavelength, IList<string> usedCamerasLocations)
        {
            // The property is read into a local once so that the liveness check and the later use
            // see the same instance, even if InitializeDevices or UninitializeDevices replaces it
            // in between.
            var changer = this.ObjectiveChanger;
            if (changer == null || !changer.IsAlive)
            {
                throw OptimalDistanceExceptions.MissingObjectiveChanger();
            }

            // The "as" cast yields null both when no item is selected and when the current item is
            // not an ObjectiveConfiguration, and both cases throw MissingObjective.
            var objective = changer.CurrentChangerItem as ObjectiveConfiguration;
            if (objective == null)
            {
                throw OptimalDistanceExceptions.MissingObjective();
            }

            // These are read before the stand check, so a changer with a valid objective is
            // required even on stereo and macro stands, where the eyepiece alone decides the
            // result.
            double magnification = objective.Magnification;
            double aperture = objective.NumericalAperture;
            var immersionTypes = objective.Immersions;

            // A NaN, infinite, zero or negative wavelength falls back to 550 nm white light, so
            // callers may pass NaN to ask for the default.
            if (!IsFinitePositive(minExcitationWavelength))
            {
                minExcitationWavelength = OptimalDistanceCalculations.WhiteLightWavelength;
            }

            if (!IsFinitePositive(minEmissionWavelength))
            {
                minEmissionWavelength = OptimalDistanceCalculations.WhiteLightWavelength;
            }

            // With no Microscope instance both flags are false, and the widefield formula is used.
            bool isStereoscope = Microscope.Instance != null && Microscope.Instance.Configuration.Stand.HasFlag(StandCharacteristic.SteREO);
            bool isMacroScope = Microscope.Instance != null && Microscope.Instance.Configuration.Stand.HasFlag(StandCharacteristic.MacroScope);

            double distance;
            // Stereo and macro stands both take the eyepiece depth-of-field route, and a stand
            // with both flags takes the first branch.
            if (isStereoscope)
            {
                distance = this.GetOptimalDistanceStereo();
            }
            else if (isMacroScope)
            {
                distance = this.GetOptimalDistanceStereo();
            }
            else
            {
                // Invalid objective values are replaced with defaults here instead of raising an
                // exception, so the widefield branch always produces a number while an objective
                // is present.
                if (!IsFinitePositive(magnification))
                {
                    magnification = 1;
                }

                if (!IsFinitePositive(aperture))
                {
                    // Macro Zoom aperture value
                    aperture = 0.15;
                }

                // Only the emission wavelength enters the widefield formula; for example, an oil
                // objective whose aperture fell back to 0.15, at 550 nm, gives 0.668 × 1.518 ×
                // 0.55 / 0.0225 ≈ 24.79.
                distance = OptimalDistanceCalculations.GetOptimalDistanceWidefield(minEmissionWavelength, aperture, immersionTypes);
            }

            return distance;
        }

        /// <summary>
        /// Raises the OptimalDistanceChanged event
        /// </summary>
        protected virtual void OnOptimalDistanceChanged()
        {
            // The delegate is copied to a local first, so a handler removed between the null check
            // and the call cannot cause a null invocation.
            EventHandler handler = this.OptimalDistanceChanged;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        private static void CheckObjectiveValues(double magnification, double aperture)
        {
            if (!IsFinitePositive(magnification))
            {
                throw OptimalDistanceExceptions.InvalidMagnification();
            }

            if (!IsFinitePositive(aperture))
            {
                throw OptimalDistanceExceptions.InvalidNumericalAperture();
            }
        }

        /// <summary>
        /// Throws when the eyepiece is absent or not alive, or when its DepthOfField is not a
        /// finite positive number; otherwise it returns one fifth of that depth, so a depth of 10
        /// gives 2.
        /// </summary>
        private double GetOptimalDistanceStereo()
        {
            if (this.eyepiece == null || !this.eyepiece.IsAlive)
            {
                throw OptimalDistanceExceptions.MissingStereoEyepiece();
            }

            var depth = this.eyepiece.Configuration.DepthOfField;
            if (!IsFinitePositive(depth))
            {
                throw OptimalDistanceExceptions.InvalidStereoDepthOfField();
            }

            return OptimalDistanceCalculations.GetOptimalDistanceREO(depth);
        }

        /// <summary>
        /// Rebuilds every device wrapper from the devices the microscope currently reports; it can
        /// run more than once, because each initialization event calls it again.
        /// </summary>
        private void InitializeDevices()
        {
            // The handlers are detached from the previous wrapper before a new one is assigned, so
            // a repeated initialization never leaves a stale wrapper still raising
            // OptimalDistanceChanged.
            if (this.ObjectiveChanger != null)
            {
                this.ObjectiveChanger.ActualParameterStatusChanged -= this.ObjectiveChangerActualParameterStatusChanged;
                this.ObjectiveChanger.ConfigurationChanged -= this.DeviceConfigurationChanged;
            }

            if (Microscope.Instance != null && Microscope.Instance.HasDevice("MTBObjectiveChanger"))
            {
                this.ObjectiveChanger = new ObjectiveChanger();
                // The handlers are attached before ConnectComplete is called, so any change event
                // raised during connection is already handled.
                this.ObjectiveChanger.ActualParameterStatusChanged += this.ObjectiveChangerActualParameterStatusChanged;
                this.ObjectiveChanger.ConfigurationChanged += this.DeviceConfigurationChanged;

                this.ObjectiveChanger.ConnectComplete();
            }

            if (this.eyepiece != null)
            {
                this.eyepiece.ConfigurationChanged -= this.DeviceConfigurationChanged;
            }

            if (Microscope.Instance != null && Microscope.Instance.HasDevice("MTBEyePiece"))
            {
                this.eyepiece = new Eyepiece();
                this.eyepiece.ConfigurationChanged += this.DeviceConfigurationChanged;

                this.eyepiece.ConnectComplete();
            }

            if (this.yokogawaCsu != null)
            {
                this.yokogawaCsu.ActualParameterStatusChanged -= this.YokogawaCsuActualParameterStatusChanged;
                this.yokogawaCsu.ConfigurationChanged -= this.DeviceConfigurationChanged;
            }

            if (Microscope.Instance != null && Microscope.Instance.HasDevice("CSUControl"))
            {
                this.yokogawaCsu = new YokogawaCSU();
                this.yokogawaCsu.ActualParameterStatusChanged += this.YokogawaCsuActualParameterStatusChanged;
                this.yokogawaCsu.ConfigurationChanged += this.DeviceConfigurationChanged;

                this.yokogawaCsu.ConnectComplete();
            }

            if (this.apoTome != null)
            {
                this.apoTome.ActualParameterStatusChanged -= this.ApoTomeActualParameterStatusChanged;
                this.apoTome.ConfigurationChanged -= this.DeviceConfigurationChanged;
            }

            if (Microscope.Instance != null && Microscope.Instance.HasDevice("ApoTome"))
            {
                this.apoTome = new ApoTomeHardware();
                this.apoTome.ActualParameterStatusChanged += this.ApoTomeActualParameterStatusChanged;
                this.apoTome.ConfigurationChanged += this.DeviceConfigurationChanged;

                this.apoTome.ConnectComplete();
            }

            if (this.vivaTome != null)
            {
                this.vivaTome.ActualParameterStatusChanged -= this.VivaTomeActualParameterStatusChanged;
                this.vivaTome.ConfigurationChanged -= this.DeviceConfigurationChanged;
            }

            if (Microscope.Instance != null && Microscope.Instance.HasDevice("VivaTome"))
            {
                this.vivaTome = new VivaTomeHardware();
                this.vivaTome.ActualParameterStatusChanged += this.VivaTomeActualParameterStatusChanged;
                this.vivaTome.ConfigurationChanged += this.DeviceConfigurationChanged;

                this.vivaTome.ConnectComplete();
            }

            // Raised once after all devices are wired, so listeners recompute against the new
            // hardware set.
            this.OnOptimalDistanceChanged();
        }

        /// <summary>
        /// Reverses InitializeDevices by detaching every handler and nulling each wrapper; after
        /// this, GetOptimalDistanceInternal throws MissingObjectiveChanger until the next
        /// initialization.
        /// </summary>
        private void UninitializeDevices()
        {
            if (this.ObjectiveChanger != null)
            {
                this.ObjectiveChanger.ActualParameterStatusChanged -= this.ObjectiveChangerActualParameterStatusChanged;
                this.ObjectiveChanger.ConfigurationChanged -= this.DeviceConfigurationChanged;
                // Clearing the property makes the changer guard in GetOptimalDistanceInternal fail
                // fast instead of reading a disconnected device.
                this.ObjectiveChanger = null;
            }

            if (this.eyepiece != null)
            {
                this.eyepiece.ConfigurationChanged -= this.DeviceConfigurationChanged;
                this.eyepiece = null;
            }

            if (this.yokogawaCsu != null)
            {
                this.yokogawaCsu.ActualParameterStatusChanged -= this.YokogawaCsuActualParameterStatusChanged;
                this.yokogawaCsu.ConfigurationChanged -= this.DeviceConfigurationChanged;
                this.yokogawaCsu = null;
            }

            if (this.apoTome != null)
            {
                this.apoTome.ActualParameterStatusChanged -= this.ApoTomeActualParameterStatusChanged;
                this.apoTome.ConfigurationChanged -= this.DeviceConfigurationChanged;
                this.apoTome = null;
            }

            if (this.vivaTome != null)
            {
                this.vivaTome.ActualParameterStatusChanged -= this.VivaTomeActualParameterStatusChanged;
                this.vivaTome.ConfigurationChanged -= this.DeviceConfigurationChanged;
                this.vivaTome = null;
            }

            this.OnOptimalDistanceChanged();
        }

        private void ObjectiveChangerActualParameterStatusChanged(object sender, RoutedPropertyChangedEventArgs e)
        {
            // Only a change to ActualPosition whose Position parameter status is Valid raises the
            // event; other properties and non-valid states are ignored.
            if (e.PropertyName.Equals("ActualPosition", StringComparison.Ordinal) &&
                this.ObjectiveChanger.FindParameter(ComponentIds.ObjectiveChanger, "Position", true).Status == ParameterStatus.Valid)
            {
                this.OnOptimalDistanceChanged();
            }
        }

        private void YokogawaCsuActualParameterStatusChanged(object sender, RoutedPropertyChangedEventArgs e)
        {
            // Filters to the optical section depth with a Valid status, so other CSU parameter
            // changes raise nothing.
            if (e.PropertyName.Equals("ActualOpticalSectionDepth", StringComparison.Ordinal) &&
                this.yokogawaCsu.FindParameter(ComponentIds.CSUControl, "OpticalSectionDepth", true).Status == ParameterStatus.Valid)
            {
                this.OnOptimalDistanceChanged();
            }
        }

        private void ApoTomeActualParameterStatusChanged(object sender, RoutedPropertyChangedEventArgs e)
        {
            // The ApoTome reacts to two properties, the section depth and the generic camera, and
            // each must have a Valid parameter status.
            if (e.PropertyName.Equals("ActualOpticalSectionDepth", StringComparison.Ordinal) &&
                this.apoTome.FindParameter(ComponentIds.ApoTome, "OpticalSectionDepth", true).Status == ParameterStatus.Valid)
            {
                this.OnOptimalDistanceChanged();
            }
            else if (e.PropertyName.Equals("ActualGenericCamera", StringComparison.Ordinal) &&
                     this.apoTome.FindParameter(ComponentIds.ApoTome, "ApoTomeGenericCamera", true).Status == ParameterStatus.Valid)
            {
                this.OnOptimalDistanceChanged();
            }
        }

        private void VivaTomeActualParameterStatusChanged(object sender, RoutedPropertyChangedEventArgs e)
        {
            // Same filter as the CSU handler, applied to the VivaTome component's
            // OptimalSectionDepth parameter.
            if (e.PropertyName.Equals("ActualOpticalSectionDepth", StringComparison.Ordinal) &&
                this.vivaTome.FindParameter(ComponentIds.VivaTome, "OpticalSectionDepth", true).Status == ParameterStatus.Valid)
            {
                this.OnOptimalDistanceChanged();
            }
        }

        private void DeviceConfigurationChanged(object sender, EventArgs e)
        {
            // Any configuration change on any wired device raises the event unconditionally, with
            // no parameter filtering.
            this.OnOptimalDistanceChanged();
        }

        private void DeviceManager_MicroscopeInitializationStateChanged(object sender, Zenlelio.Micro.EventArgs<bool> e)
        {
            // True means the microscope finished initializing and the devices are rebuilt; false
            // means it went down and every wrapper is released.
            if (e.Data)
            {
                this.InitializeDevices();
            }
            else
            {
                this.UninitializeDevices();
            }
        }

        #endregion Methods
    }

    /// <summary>
    /// Immediate optimal distance provider provides the optimal distance for the current camera.
    /// </summary>
    internal sealed class ImmediateOptimalDistanceProvider : OptimalDistanceProviderBase
    {
        #region Fields

        /// <summary>
        /// Holds the camera location string, which may be null; it is compared and forwarded as
        /// given.
        /// </summary>
        private string activeCamera;

        #endregion Fields

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ImmediateOptimalDistanceProvider"/> class.
        /// </summary>
        /// <param name="activeCamera">The active camera. This must be one of the <see cref="Zenlelio.Micro.Devices.Constants.ExtendedCameraID"/>.</param>
        public ImmediateOptimalDistanceProvider(string activeCamera)
        {
            this.activeCamera = activeCamera;
        }

        #endregion Constructors and Destructors

        #region Public Properties

        /// <summary>
        /// Gets or sets the active camera.
        /// </summary>
        /// <value>The active camera. This must be one of the <see cref="Zenlelio.Micro.Devices.Constants.ExtendedCameraID"/>.</value>
        public string ActiveCamera
        {
            get
            {
                return this.activeCamera;
            }

            set
            {
                // String != compares by value, so assigning an equal string raises no event, while
                // null and any non-null value count as different.
                if (value != this.ActiveCamera)
                {
                    this.activeCamera = value;
                    this.OnOptimalDistanceChanged();
                }
            }
        }

        #endregion Public Properties

        #region Methods

        /// <summary>
        /// Gets the optimal distance internal.
        /// </summary>
        /// <returns>The optimal distance.</returns>
        /// <exception cref="OptimalDistanceException">The optimal distance could not be determined.</exception>
        protected override double GetOptimalDistanceInternal()
        {
            var cameraLocation = this.ActiveCamera;
            // A null camera becomes an empty list rather than a list holding null.
            var usedCameras = cameraLocation == null ? new string[] { } : new[] { cameraLocation };

            // Both wavelengths are fixed at 550 nm white light, so this provider's result depends
            // only on the objective and stand, not on the camera.
            return this.GetOptimalDistanceInternal(OptimalDistanceCalculations.WhiteLightWavelength, OptimalDistanceCalculations.WhiteLightWavelength, usedCameras);
        }

        #endregion Methods
    }
}
