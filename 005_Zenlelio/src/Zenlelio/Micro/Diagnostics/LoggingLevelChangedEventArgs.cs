namespace Zenlelio.Micro.Diagnostics
{
    /// <summary>
    /// Event args for when the LoggingLevel has been changed.
    /// </summary>
    public class LoggingLevelChangedEventArgs : System.EventArgs
    {
        /// <summary>
        /// Gets or sets the old logging level.
        /// </summary>
        /// <value>The old logging level.</value>
        public Log4NetLoggingLevel OldLoggingLevel { get; set; }

        /// <summary>
        /// Gets or sets the new logging level.
        /// </summary>
        /// <value>The new logging level.</value>
        public Log4NetLoggingLevel NewLoggingLevel { get; set; }
    }
}
