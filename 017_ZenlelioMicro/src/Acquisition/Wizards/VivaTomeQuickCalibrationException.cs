/*
 * Reports a failed quick calibration and can carry the calibration step it failed at. Only the
 * constructor that takes a step sets one and the deserialization constructor restores it; every
 * other constructor leaves CalibrationStep at None. Serialization writes the step into the stream
 * alongside the base exception data.
 */
using System;
using System.Runtime.Serialization;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    /// <summary>
    /// Exception thrown if the Quick Calibration within the Experiment Setup Wizard fails.
    /// </summary>
    [Serializable]
    public class VivaTomeQuickCalibrationException : Exception
    {
        public VivaTomeQuickCalibrationException()
        {
            CalibrationStep = VivaTomeQuickCalibrationStep.None;
        }

        public VivaTomeQuickCalibrationException(string message) : base(message)
        {
            CalibrationStep = VivaTomeQuickCalibrationStep.None;
        }

        public VivaTomeQuickCalibrationException(string message, Exception innerException) : base(message, innerException)
        {
            CalibrationStep = VivaTomeQuickCalibrationStep.None;
        }

        /// <summary>
        /// The only constructor that records a failing step.
        /// </summary>
        public VivaTomeQuickCalibrationException(VivaTomeQuickCalibrationStep step, string message)
            : base(message)
        {
            CalibrationStep = step;
        }

        protected VivaTomeQuickCalibrationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            CalibrationStep = (VivaTomeQuickCalibrationStep)info.GetValue("CalibrationStep", typeof(VivaTomeQuickCalibrationStep));
        }

        public VivaTomeQuickCalibrationStep CalibrationStep { get; set; }

        /// <summary>
        /// Adds the step under the key "CalibrationStep" before the base data, and rejects a null
        /// info.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null) throw new ArgumentNullException("info");
            info.AddValue("CalibrationStep", CalibrationStep, typeof(VivaTomeQuickCalibrationStep));
            base.GetObjectData(info, context);
        }
    }
}
