using System;

namespace Zenlelio.Micro.Diagnostics
{
    /// <summary>
    /// Represents the verbosity of the log.
    /// </summary>
    public enum Log4NetLoggingLevel
    {
        /// <summary>
        /// No logging
        /// </summary>
        Off,

        /// <summary>
        /// Info level logging
        /// </summary>
        Info,

        /// <summary>
        /// Debug level logging
        /// </summary>
        Debug,

        /// <summary>
        /// Trace level logging
        /// </summary>
        Trace
    }

    /// <summary>
    /// Some generic stuff to avoid "Justification" flood.
    /// </summary>
    public static class SuppressJustification
    {
        /// <summary>
        /// Work in Progress 2013.
        /// </summary>
        public const string WorkInProgress2013 = "This code is under current development.";

        /// <summary>
        /// Justification strings for SuppressMessage attributes, so each suppression reuses one
        /// shared wording.
        /// </summary>
        public const string DebugHelper = "This code is used by a debugging tool.";
        public const string NumericNamingStyle = "Naming style follows mathematical/numeric literature";

        public const string GetterShouldExist =
            "Getter should exist here.";

        public const string UseByNativeCode =
            "Used by native code.";

        public const string SpellingIsCorrect =
            "Spelling is correct.";

        public const string NamingFollowsExternalApi =
            "Name is from an external API. (Windows, Andor, etc)";

        public const string UsesDomainAbbreviation=
            "Uses common abbreviation in microscopy";

        public const string MethodImplemtsInterface =
            "Argument list implement (base class-) interface";

        public const string ComInvisibleTypeIsAccesableViaInterface =
            "Generic type is accessible via interface";

        /// <summary>
        /// This justification is empty, so suppressions that use it carry no reason text.
        /// </summary>
        public const string GenericsCantBeComVisible =
            "";
    }
}
