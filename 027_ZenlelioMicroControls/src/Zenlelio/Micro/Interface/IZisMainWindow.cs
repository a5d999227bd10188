namespace Zenlelio.Micro.Interface
{
    /// <summary>
    /// The application's main window, as the application context sees it.
    /// </summary>
    public interface IZisMainWindow
    {
        /// <summary>
        /// Applies all window settings stored in the user profile.
        /// </summary>
        void AllSettingsFromUserProfile();
    }
}
