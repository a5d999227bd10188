/*
 * Tells that a step of the VivaTome quick calibration has ended: which step, its message and
 * whether it succeeded.
 */
using System;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    public class VivaTomeQuickCalibrationStepCompletedEventArgs : EventArgs
    {
        public VivaTomeQuickCalibrationStepCompletedEventArgs(VivaTomeQuickCalibrationStep completedStep, string message, bool successful)
        {
            this.CompletedStep = completedStep;
            this.Message = message;
            this.Successful = successful;
        }

        public VivaTomeQuickCalibrationStep CompletedStep { get; private set; }

        public string Message { get; private set; }

        public bool Successful { get; private set; }
    }
}
