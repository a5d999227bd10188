// Stand-in for the service's MTB focus stabilizer (definite focus) component: it stores the focus position of the microscope stand-in as its reference, tells how far the focus has moved from it, and brings the focus back to it once or periodically.
using System;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.Components.Mtb
{
    public class MtbFocusStabilizer : MtbComponent
    {
        private readonly Focus focus;
        private double? referencePosition;

        public MtbFocusStabilizer(string componentId, DefiniteFocus definiteFocus, Focus focus, SubHardwareManager manager)
            : base(componentId, definiteFocus, manager)
        {
            this.focus = focus;
        }

        /// <summary>
        /// Raised when a stabilization starts and ends; the argument tells whether it is periodic.
        /// </summary>
        public event Action<bool> StabilizationStarted;

        public event Action<bool> StabilizationFinished;

        /// <summary>
        /// The stabilizer itself, as the MTB API object it stands for.
        /// </summary>
        public MtbFocusStabilizer Component
        {
            get { return this; }
        }

        /// <summary>
        /// Seconds between two periodic stabilizations.
        /// </summary>
        public uint Period { get; set; }

        public bool IsStabilizingPeriodically { get; private set; }

        /// <summary>
        /// Whether a reference position is stored.
        /// </summary>
        public bool HasStabilizationData
        {
            get { return referencePosition.HasValue; }
        }

        /// <summary>
        /// Stores the current focus position as the reference.
        /// </summary>
        public bool InitializeOnCurrentFocusPosition()
        {
            if (focus == null)
            {
                return false;
            }

            referencePosition = focus.ActualPosition;
            return true;
        }

        public void ResetStabilizationData()
        {
            referencePosition = null;
        }

        /// <summary>
        /// Distance of the focus from the reference (micrometers; "nm" and "mm" are converted); 0 without a reference.
        /// </summary>
        public double GetDeviation(string unit)
        {
            if (!referencePosition.HasValue || focus == null)
            {
                return 0.0;
            }

            double deviation = focus.ActualPosition - referencePosition.Value;
            switch (unit)
            {
                case "nm":
                    return deviation * 1000.0;
                case "mm":
                    return deviation / 1000.0;
                default:
                    return deviation;
            }
        }

        /// <summary>
        /// Moves the focus back to the reference; false without a reference.
        /// </summary>
        public bool StabilizeNow()
        {
            if (!referencePosition.HasValue || focus == null)
            {
                return false;
            }

            StabilizationStarted?.Invoke(false);
            focus.Position = referencePosition.Value;
            focus.Apply();
            StabilizationFinished?.Invoke(false);
            return Math.Abs(focus.ActualPosition - referencePosition.Value) < 1e-9;
        }

        public bool StartPeriodicStabilization()
        {
            return StartPeriodicStabilization(Period);
        }

        /// <summary>
        /// Holds the focus at the reference from now on (the stand-in's focus moves only when it is sent to); false without a reference.
        /// </summary>
        public bool StartPeriodicStabilization(uint period)
        {
            if (!referencePosition.HasValue)
            {
                return false;
            }

            Period = period;
            IsStabilizingPeriodically = true;
            StabilizationStarted?.Invoke(true);
            return StabilizeNow();
        }

        public bool StopPeriodicStabilization()
        {
            if (IsStabilizingPeriodically)
            {
                IsStabilizingPeriodically = false;
                StabilizationFinished?.Invoke(true);
            }

            return true;
        }
    }
}
