/*
 * Completion arguments for a finished calibration that carry its image size along with the usual
 * completion data: function, error, cancellation flag and user state. The second constructor
 * copies that data from existing completion arguments, so a plain completion can be passed on with
 * a size attached. The calculation step reads ImageSize and keeps it only for successful runs.
 */
using System;
using System.Windows;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    /// <summary>
    /// Event arguments holding information after a calibration has been completed.
    /// </summary>
    public class VivaTomeCalibrationCompletedEventArgs : FunctionCompletedEventArgs
    {
        #region constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="VivaTomeCalibrationCompletedEventArgs"/> class.
        /// </summary>
        /// <param name="function">
        /// The executed function where the event was raised.
        /// </param>
        /// <param name="size">
        /// The size of the acquired image.
        /// </param>
        /// <param name="error">
        /// An exception describing what went wrong
        /// during execution of the asynchronous operation.
        /// If an error occurred, <paramref name="canceled"/>
        /// should not be true, otherwise the result may not
        /// by available.
        /// </param>
        /// <param name="canceled">
        /// A flag indicating whether the asynchronous operation was
        /// cancelled before  completion.
        /// </param>
        /// <param name="userState">
        /// The unique identifier for the asynchronous task.
        /// </param>
        public VivaTomeCalibrationCompletedEventArgs(FunctionBase function, Size size, Exception error, bool canceled, object userState)
            : base(function, error, canceled, userState)
        {
            // Stored exactly as given; negative sizes are clamped only later, by the calculation
            // step's UpdateStatus.
            this.ImageSize = size;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VivaTomeCalibrationCompletedEventArgs"/> class.
        /// </summary>
        /// <param name="baseArgs">
        /// The basic <see cref="FunctionCompletedEventArgs"/> instance to add the size property.
        /// </param> 
        /// <param name="size">
        /// The size of the acquired image.
        /// </param>
        public VivaTomeCalibrationCompletedEventArgs(FunctionCompletedEventArgs baseArgs, Size size)
            : base(baseArgs.Function, baseArgs.Error, baseArgs.Cancelled, baseArgs.UserState)
        {
            // baseArgs must not be null, because its members are read in the base constructor call
            // before this line; its error and cancellation flag carry over unchanged.
            this.ImageSize = size;
        }
        #endregion constructors

        #region properties
        /// <summary>
        /// Gets the size of the image.
        /// </summary>
        /// <value>The size.</value>
        public Size ImageSize
        {
            // The setter is private, so the size is fixed once the arguments are built.
            get;
            private set;
        }
        #endregion properties
    } // VivaTomeCalibrationCompletedEventArgs
} // namespace Zenlelio.Micro.Acquisition.Wizards
