/*
 * Carries file-dialog hints for a value: a file filter and a default folder. The folder is given
 * either as a path string or as a SpecialFolder that is resolved on demand.
 */
using System;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Reflection
{
    /// <summary>
    /// IM-T5466 Helper class for the transfer of file-related information
    /// e.g. file-filters and default paths
    /// </summary>
    public class FileMetadata : IValueMetaData
    {
        private readonly string defaultFolder;
        private readonly SpecialFolder defaultFolder1;

        public string FileFilter { get; set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        public FileMetadata() :this(String.Empty)
        {
        }

        /// <summary>
        /// Constructor with defaultFolder parameter
        /// </summary>
        /// <param name="defaultFolder">Default folder</param>
        public FileMetadata(string defaultFolder)
        {
            if (defaultFolder == null)
                throw new ArgumentNullException("defaultFolder");
            // Null is rejected. Whenever a string constructor was used, including through the
            // parameterless one, DefaultFolder returns this string exactly as given.
            this.defaultFolder = defaultFolder;
        }

        /// <summary>
        /// Constructor with defaultFolder parameter
        /// </summary>
        /// <param name="defaultFolder">Default folder</param>
        public FileMetadata(SpecialFolder defaultFolder)
        {
            this.defaultFolder1 = defaultFolder;
        }

        [NotNull]
        public string DefaultFolder
        {
            get
            {
                // Only the SpecialFolder constructor leaves defaultFolder null, so only then is
                // GetFolderPath consulted. If that returns null, an empty string keeps the NotNull
                // guarantee.
                return this.defaultFolder ?? ApplicationEnvironment.Instance.GetFolderPath(this.defaultFolder1)
                       ?? String.Empty;
            }
        }
    }
}
