/*
 * Carries one focus-sharpness result: the sharpness value, the profile it was computed from, and
 * either the time it was computed or the focus position it was taken at. Which of the last two
 * holds data depends on the constructor used, because each constructor sets only one of them.
 */
using System;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    /// <summary>
    /// Describes the data with which the AutoGridFocusResult event is fired.
    /// </summary>
    public class ApoTomeGridFocusEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="timestamp">the time when the grid focus was computed.</param>
        /// <param name="sharpness">the resulting sharpness value.</param>
        /// <param name="profile">the image profile that has been used in computing the grid focus.</param>
        public ApoTomeGridFocusEventArgs(DateTime timestamp, double sharpness, double[] profile)
        {
            this.Timestamp = timestamp;
            this.Sharpness = sharpness;
            // The array is stored by reference, so later changes the caller makes to it show
            // through Profile.
            this.Profile = profile;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="position">the Focus position where the result has been acquired.</param>
        /// <param name="sharpness">the resulting sharpness value.</param>
        /// <param name="profile">the image profile that has been used in computing the grid focus.</param>
        public ApoTomeGridFocusEventArgs(int position, double sharpness, double[] profile)
        {
            // Timestamp is not set here and keeps default(DateTime), just as the other constructor
            // leaves Position at 0, so callers must know which form was raised.
            this.Position = position;
            this.Sharpness = sharpness;
            this.Profile = profile;
        }

        /// <summary>
        /// Gets the timestamp when the grid focus was computed.
        /// </summary>
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Gets the Focus position where the result has been acquired.
        /// </summary>
        public int Position { get; set; }

        /// <summary>
        /// Gets the resulting sharpness value.
        /// </summary>
        public double Sharpness { get; set; }

        /// <summary>
        /// Gets the image profile that has been used in computing the grid focus.
        /// </summary>
        public double[] Profile { get; set; }
    }
}
