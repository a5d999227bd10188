/*
 * Pairs a file that failed the file-name pattern check with the localized reason the importer's
 * check gives.
 */
using System.IO;

namespace Zenlelio.Micro.Processing.Import
{
    /// <summary>
    /// Contains the information which file is not consistent and why
    /// </summary>
    public class ConsistencyCheckResult
    {
        #region ##### Public properties

        public FileInfo File { get; set; }

        public string Message { get; set; }

        #endregion
    }
}
