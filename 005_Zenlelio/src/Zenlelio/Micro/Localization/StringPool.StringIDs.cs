/*
 * Holds the localization keys that the code refers to, as string constants nested in StringPool so
 * that they read as StringPool.StringIDs followed by the key.
 */
namespace Zenlelio.Micro.Localization
{
    public static partial class StringPool
    {
        /// <summary>
        /// The localize ids of the texts that the code names (the key of each text in the string resources).
        /// </summary>
        public static class StringIDs
        {
            /// <summary>
            /// Each value equals its identifier and is the key looked up in the string files, so
            /// changing the text of a value breaks the match. Without a registered localizer
            /// service, Localizer answers with the default value, or with the key itself when no
            /// default is given.
            /// </summary>
            public const string S_Branch = "S_Branch";
            public const string S_Company = "S_Company";
            public const string S_Configuration = "S_Configuration";
            public const string S_Copyright = "S_Copyright";
            public const string S_DateModified = "S_DateModified";
            public const string S_Description = "S_Description";
            public const string S_HeapImplementationType = "S_HeapImplementationType";
            /// <summary>
            /// Because these are const, each value is compiled into every assembly that uses it, so
            /// a changed value only takes effect there once that assembly is rebuilt.
            /// </summary>
            public const string S_Indimo = "S_Indimo";
            public const string S_Location = "S_Location";
            public const string S_MachineName = "S_MachineName";
            public const string S_Name = "S_Name";
            public const string S_NetFrameworkVersion = "S_NetFrameworkVersion";
            public const string S_OSLanguage = "S_OSLanguage";
            public const string S_OSMUILanguage = "S_OSMUILanguage";
            public const string S_OSName = "S_OSName";
            public const string S_OSRegionalSettings = "S_OSRegionalSettings";
            public const string S_OSVersion = "S_OSVersion";
            public const string S_ProcessType = "S_ProcessType";
            public const string S_Ribbon_SmartProcessingContextMenu_Method = "S_Ribbon_SmartProcessingContextMenu_Method";
            public const string S_SystemDirectory = "S_SystemDirectory";
            public const string S_Title = "S_Title";
            public const string S_Trademark = "S_Trademark";
            public const string S_UserName = "S_UserName";
            public const string S_Version = "S_Version";
            public const string S_WindowsDirectory = "S_WindowsDirectory";
            /// <summary>
            /// The keys are kept in ordinal alphabetical order, so a new key goes in by its name.
            /// </summary>
            public const string S_ZENLanguage = "S_ZENLanguage";
        }
    }
}
