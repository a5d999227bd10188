/*
 * Holds script-set processing options in static fields, so every instance and the internal static
 * accessors share one set of values. A script writes through any instance's properties. Internal
 * code reads TryToOverwriteCore and IsImagePyramidEnabledCore without an instance, so the last
 * write from any instance wins.
 */
namespace Zenlelio.Micro.Scripting.Core
{
    /// <summary>
    /// This class holds all ZEN Processing options which can be set via scripts.
    /// </summary>
    public class ZenProcessingOptions : System.Runtime.InteropServices.StandardOleMarshalObject
    {
        /// <summary>
        /// Writes go to a static field, so setting this on one instance changes it for every
        /// instance and for TryToOverwriteCore.
        /// </summary>
        public bool TryToOverwrite
        {
            get
            {
                return tryToOverwrite;
            }

            set
            {
                tryToOverwrite = value;
            }
        }

        /// <summary>
        /// Boolean flag to indicate to enable the creation of image pyramids.
        /// This flag can be overriden in a GUI process by the related settings.
        /// Default value is true.
        /// </summary>
        public bool IsImagePyramidEnabled
        {
            get
            {
                return isImagePyramidEnabled;
            }

            set
            {
                isImagePyramidEnabled = value;
            }
        }

        /// <summary>
        /// Nullable Boolean flag to indicate to enable the creation of image pyramids.
        /// This flag can be overriden in a GUI process by the related settings.
        /// </summary>
        internal static bool? IsImagePyramidEnabledCore
        {
            get
            {
                // Always wraps the current static value, so this never returns null despite its
                // nullable type.
                return new bool?(isImagePyramidEnabled);
            }
        }

        internal static bool TryToOverwriteCore
        {
            get
            {
                return tryToOverwrite;
            }
        }

        /// <summary>
        /// Boolean flag to indicate if the histogram mode is per channel or global.
        /// Default value is false.
        /// </summary>
        public bool AdjustPerChannel
        {
            get
            {
                return adjustPerChannel;
            }

            set
            {
                adjustPerChannel = value;
            }
        }

        private static bool isImagePyramidEnabled = true;

        private static bool tryToOverwrite = false;

        /// <summary>
        /// Shared by all instances, so a change made through any one of them is seen by all.
        /// </summary>
        private static bool adjustPerChannel = false;
    }
}
