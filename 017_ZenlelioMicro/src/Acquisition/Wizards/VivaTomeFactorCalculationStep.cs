/*
 * Holds the registration settings for the calibration factor calculation and the calibration
 * function they configure. The constructor sets the defaults. LoadParameters can override each one
 * from the VivaTomeCalibrationWizard section of the initialization settings, keeping the current
 * value when a key is absent, and then copies all five onto the function. A half-second timer
 * reads the function's progress, and the function's completion handler unsubscribes itself and
 * stops the timer.
 */
using System;
using System.Timers;

using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Acquisition.Controls;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    /// <summary>
    /// VivaTomeFactorCalculationStep.
    /// </summary>
    public class VivaTomeFactorCalculationStep : VivaTomeWizardStep
    {
        #region Constants

        /// <summary>
        /// The progress poll interval, in milliseconds, used as the System.Timers.Timer interval.
        /// </summary>
        private const double TimerInterval = 500.0; // millis

        private const RegistrationMethod DefaultRegistrationMethod = RegistrationMethod.MaximumMutualInformation;
        private const RegistrationQuality DefaultQuality = RegistrationQuality.Normal;
        /// <summary>
        /// The defaults give 10 percent region overlap on a 5 by 5 grid, which makes 25 regions in
        /// all.
        /// </summary>
        private const double DefaultRegionOverlapPercentage = 10.0;
        private const int DefaultHorizontalRegions = 5;
        private const int DefaultVerticalRegions = 5;

        #endregion

        #region Fields

        private Timer timer;
        /// <summary>
        /// A single calibration function is kept for the whole life of the step, and LoadParameters
        /// configures that same instance.
        /// </summary>
        private ElnerioCalibration elnerioFunction = new ElnerioCalibration();

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="VivaTomeFactorCalculationStep"/> class.
        /// </summary>
        /// <param name="parentWizard">The parent wizard.</param>
        public VivaTomeFactorCalculationStep(WizardBase parentWizard)
            : base(parentWizard, typeof(VivaTomeFactorCalculationStepControl), "VivaTome Factor Calculation Step")
        {
            RegistrationMethod = DefaultRegistrationMethod;
            Quality = DefaultQuality;
            RegionOverlapPercentage = DefaultRegionOverlapPercentage;
            HorizontalRegions = DefaultHorizontalRegions;
            VerticalRegions = DefaultVerticalRegions;

            // The timer is created stopped. A System.Timers.Timer with no synchronizing object
            // raises Elapsed on a thread-pool thread, not on the UI thread.
            timer = new Timer();
            timer.Interval = TimerInterval;
            timer.Elapsed += new ElapsedEventHandler(Timer_Elapsed);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the registration method to use for the Elnerio Calibration process.
        /// </summary>
        public RegistrationMethod RegistrationMethod { get; private set; }

        /// <summary>
        /// Gets the registration quality to use for the Elnerio Calibration process.
        /// </summary>
        public RegistrationQuality Quality { get; private set; }
        
        /// <summary>
        /// Gets the percent of region overlap to use for the Elnerio Calibration process.
        /// </summary>
        public double RegionOverlapPercentage { get; private set; }
        
        /// <summary>
        /// Gets the number of horizontal regions to use for the Elnerio Calibration process.
        /// </summary>
        public int HorizontalRegions { get; private set; }
        
        /// <summary>
        /// Gets the number of vertical regions to use for the Elnerio Calibration process.
        /// </summary>
        public int VerticalRegions { get; private set; }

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

        #endregion

        #region Private methods

        private void StartCalibration()
        {
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            double progressPercent;

            try
            {
                // The progress is rounded to a whole percent: 42.6 becomes 43, and 42.5 becomes 42
                // because Math.Round rounds halves to even by default.
                progressPercent = Math.Round(elnerioFunction.GetProgressInfo().PercentComplete);
            }
            catch (ArgumentException)
            {
                // Getting progress info from a function that isn't running throws; ignore it.
            }
        }

        void ElnerioFunction_Completed(object sender, Micro.FunctionCompletedEventArgs e)
        {
            // The handler unsubscribes itself and stops the timer, so polling ends together with
            // the function.
            elnerioFunction.Completed -= ElnerioFunction_Completed;
            timer.Stop();
        }

        private void LoadParameters(IInitializationSettingsService initializationSettings)
        {
            // Both enum settings are read with an empty string as the default, and the current
            // value is passed as the fallback argument.
            RegistrationMethod = PropertyConverter.GetEnumFromString(
                initializationSettings.GetValue("VivaTomeCalibrationWizard", "RegistrationMethod", string.Empty),
                RegistrationMethod);

            Quality = PropertyConverter.GetEnumFromString(
                initializationSettings.GetValue("VivaTomeCalibrationWizard", "Quality", string.Empty),
                Quality);

            // The numeric settings use the current values as their defaults, so a missing key
            // keeps the constructor default, for example 5 horizontal regions.
            RegionOverlapPercentage = initializationSettings.GetValue("VivaTomeCalibrationWizard", "RegionOverlapPercentage", RegionOverlapPercentage);
            HorizontalRegions = initializationSettings.GetValue("VivaTomeCalibrationWizard", "HorizontalRegions", HorizontalRegions);
            VerticalRegions = initializationSettings.GetValue("VivaTomeCalibrationWizard", "VerticalRegions", VerticalRegions);

            // The function is updated only after all five values have been read, so it receives
            // the final values.
            elnerioFunction.RegistrationMethod = RegistrationMethod;
            elnerioFunction.Quality = Quality;
            elnerioFunction.RegionOverlapPercentage = RegionOverlapPercentage;
            elnerioFunction.HorizontalRegions = HorizontalRegions;
            elnerioFunction.VericalRegions = VerticalRegions;
        }

        private void SaveParameters(IInitializationSettingsService initializationSettings)
        {
        }

        #endregion
    }
}
