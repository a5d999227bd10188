namespace Zenlelio.Micro.Localization
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Controls localization behaviour.
    /// </summary>
    public static class LocalizationSettings
    {
        /// <summary>
        /// Gets or sets a value indicating whether fallback values used for string
        /// localization whould be decorated to highlight their fallback status.
        /// </summary>
        public static bool DecorateFallbackValues { get; set; }

        /// <summary>
        /// When enabled, we will not process any resources defined in Zenlelio.Micro.ZenCore
        /// used for fallback purposess.
        /// </summary>
        public static bool RemoveZenCoreFallbacks { get; set; }

        public static bool DecorateStringPoolUsage { get; set; }

        public static void Parse(IEnumerable<string> args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            foreach (string arg in args)
            {
                // A substring match, so any argument containing the switch text turns it on;
                // nothing ever turns a switch off.
                if (arg.Contains("-DecorateFallbackValues"))
                {
                    DecorateFallbackValues = true;
                }

                if (arg.Contains("-RemoveZenCoreFallbacks"))
                {
                    RemoveZenCoreFallbacks = true;
                }

                if (arg.Contains("-DecorateStringPoolUsage"))
                {
                    DecorateStringPoolUsage = true;
                }
            }
        }

        /// <summary>
        /// Only DecorateFallbackValues is reset; the other two switches keep their values.
        /// </summary>
        public static void Reset()
        {
            DecorateFallbackValues = false;
        }
    }
}
