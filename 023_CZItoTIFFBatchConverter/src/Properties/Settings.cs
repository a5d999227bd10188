namespace CZItoTIFFBatchConverter.Properties
{
    /// <summary>
    /// Application settings of the batch converter (App.config, section applicationSettings).
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings());

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        /// <summary>
        /// Number of TIFF files the console converter writes at the same time (1 to 98).
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public string Writers
        {
            get
            {
                return (string)this["Writers"];
            }
        }
    }
}
