/*
 * The user's application options that views and acquisition read and the options pages write,
 * each kept under its own name in the application's options (Options), with the value used while
 * no option of that name is stored.
 */
namespace Zenlelio.Micro.Application
{
    public static class ApplicationOptions
    {
        /// <summary>
        /// Gets the folder that snaps are saved into automatically: the option "AutoSavePath", else the
        /// application's image auto-save folder.
        /// </summary>
        public static string GetAutoSavePath()
        {
            string path = Options.Instance.GetValue("AutoSavePath", string.Empty);
            return string.IsNullOrEmpty(path) ? ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.ImageAutoSave) : path;
        }

        /// <summary>
        /// Gets the font family of texts in charts, tables and overlays.
        /// </summary>
        public static string FontFamily
        {
            get { return Options.Instance.GetValue("FontFamily", "Calibri"); }
        }

        /// <summary>
        /// Gets the number of decimal places of table values.
        /// </summary>
        public static int TableDecimalPlaces
        {
            get { return Options.Instance.GetValue("NumberOfDecimalPlaces", 3); }
        }

        /// <summary>
        /// Gets or sets whether an image view follows the acquisition (shows the newest image).
        /// </summary>
        public static bool FollowAcquisition
        {
            get { return Options.Instance.GetValue("FollowAcquisition", true); }
            set { Options.Instance.SetValue("FollowAcquisition", value); }
        }

        /// <summary>
        /// Gets or sets whether the camera's expert options are shown.
        /// </summary>
        public static bool IsCameraExpertOptionsShown
        {
            get { return Options.Instance.GetValue("IsCameraExpertOptionsShown", false); }
            set { Options.Instance.SetValue("IsCameraExpertOptionsShown", value); }
        }

        /// <summary>
        /// Gets or sets whether the stage can be moved by clicking into the live view.
        /// </summary>
        public static bool IsStageNavigationInLiveViewEnabled
        {
            get { return Options.Instance.GetValue("IsStageNavigationInLiveViewEnabled", false); }
            set { Options.Instance.SetValue("IsStageNavigationInLiveViewEnabled", value); }
        }

        /// <summary>
        /// Gets or sets whether an image is snapped after an action (e.g. autofocus).
        /// </summary>
        public static bool IsSnappedAfterAction
        {
            get { return Options.Instance.GetValue("IsSnappedAfterAction", false); }
            set { Options.Instance.SetValue("IsSnappedAfterAction", value); }
        }

        /// <summary>
        /// Gets or sets whether live starts by itself.
        /// </summary>
        public static bool IsLiveAutomaticallyStarted
        {
            get { return Options.Instance.GetValue("IsLiveAutomaticallyStarted", false); }
            set { Options.Instance.SetValue("IsLiveAutomaticallyStarted", value); }
        }

        /// <summary>
        /// Gets whether histograms are drawn with a logarithmic scale.
        /// </summary>
        public static bool IsHistogramLogScaled
        {
            get { return Options.Instance.GetValue("IsHistogramLogScaled", false); }
        }

        /// <summary>
        /// Gets whether images are drawn interpolated.
        /// </summary>
        public static bool UseInterpolationForImageDisplay
        {
            get { return Options.Instance.GetValue("UseInterpolationForImageDisplay", false); }
        }

        /// <summary>
        /// Gets whether image views show rulers.
        /// </summary>
        public static bool ShowRulers
        {
            get { return Options.Instance.GetValue("ShowRulers", false); }
        }

        /// <summary>
        /// Gets whether image views fit the image into the view.
        /// </summary>
        public static bool AutoFit
        {
            get { return Options.Instance.GetValue("AutoFit", true); }
        }
    }
}
