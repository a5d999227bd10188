namespace Zenlelio.Micro.Diagnostics
{
    /// <summary>
    /// Writes user information to the log file, at the level of its type: errors as errors, warnings as warnings,
    /// everything else as information.
    /// </summary>
    public static class UserInformationLogExtensions
    {
        private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(UserInformation));

        /// <summary>
        /// Writes the title and message; an item whose <see cref="UserInformation.AddUserUnformationToLog"/> is
        /// false is not written.
        /// </summary>
        public static void WriteToLogFile(this UserInformation userInformation)
        {
            if (userInformation.AddUserUnformationToLog == false)
            {
                return;
            }

            string text = userInformation.Title + ": " + userInformation.Message;
            switch (userInformation.MessageType)
            {
                case UserInformationType.Error:
                    Log.Error(text);
                    break;
                case UserInformationType.Warning:
                    Log.Warn(text);
                    break;
                default:
                    Log.Info(text);
                    break;
            }
        }
    }
}
