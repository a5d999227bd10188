/*
 * Keeps the calibration data of the microscope, one category per calibration document type. The
 * categories are the subfolders of the calibration folder (user documents, "Calibrations"); each
 * category's documents are the XML files in its folder. The interaction manager asks every
 * category which component properties its calibrations depend on, so that a change of one of them
 * makes the dependent components update.
 */
using System.Collections.Generic;
using System.IO;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Devices
{
    public class CalibrationManager
    {
        public const string SubFolder = "Calibrations";

        private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(CalibrationManager));

        private static CalibrationManager instance;

        private static readonly object InstanceLock = new object();

        private readonly Dictionary<string, CalibrationDocumentCollection> categories = new Dictionary<string, CalibrationDocumentCollection>();

        private CalibrationManager(string folder)
        {
            this.Folder = folder;
            this.Refresh();
        }

        public static CalibrationManager Instance
        {
            get
            {
                lock (InstanceLock)
                {
                    if (instance == null)
                    {
                        instance = new CalibrationManager(Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserDocuments), SubFolder));
                    }

                    return instance;
                }
            }
        }

        /// <summary>
        /// The folder that holds one subfolder per category.
        /// </summary>
        public string Folder { get; private set; }

        /// <summary>
        /// The categories by name (the document type of their calibrations).
        /// </summary>
        public Dictionary<string, CalibrationDocumentCollection> Categories
        {
            get
            {
                this.Refresh();
                return this.categories;
            }
        }

        /// <summary>
        /// Adds a category for every subfolder of <see cref="Folder"/> that has none yet.
        /// </summary>
        private void Refresh()
        {
            if (!Directory.Exists(this.Folder))
            {
                return;
            }

            foreach (string directory in Directory.GetDirectories(this.Folder))
            {
                string documentType = Path.GetFileName(directory);
                if (!this.categories.ContainsKey(documentType))
                {
                    Log.DebugFormat("Refresh(): found calibration category '{0}'.", documentType);
                    this.categories.Add(documentType, new CalibrationDocumentCollection(documentType, directory));
                }
            }
        }
    }
}
