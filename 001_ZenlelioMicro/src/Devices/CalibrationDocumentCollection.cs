/*
 * The calibrations of one document type, stored as XML files in one folder. Update reads the
 * files again; each file lists the component properties its calibration depends on as
 * "ComponentIdAndProperty" elements ("componentId:property"), and TriggeringComponentIdAndPropertySet
 * is the union of those of all files.
 */
using System.Collections.Generic;
using System.IO;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Devices
{
    public class CalibrationDocumentCollection
    {
        private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(CalibrationDocumentCollection));

        private readonly HashSet<string> triggeringComponentIdAndPropertySet = new HashSet<string>();

        public CalibrationDocumentCollection(string documentType, string folder)
        {
            this.DocumentType = documentType;
            this.Folder = folder;
        }

        public string DocumentType { get; private set; }

        public string Folder { get; private set; }

        /// <summary>
        /// Name of the category's folder below the calibration folder.
        /// </summary>
        public string SubFolder
        {
            get { return Path.GetFileName(this.Folder); }
        }

        /// <summary>
        /// The calibration files of the category, as of the last <see cref="Update"/>.
        /// </summary>
        public DocumentInfoCollection Calibrations { get; private set; } = new DocumentInfoCollection();

        /// <summary>
        /// Deletes the file of a calibration.
        /// </summary>
        public static void DeleteCalibration(DocumentInfo documentInfo)
        {
            if (documentInfo != null && documentInfo.FileInfo != null && documentInfo.FileInfo.Exists)
            {
                documentInfo.FileInfo.Delete();
            }
        }

        /// <summary>
        /// Opens a calibration file as its document (set for the collections of a known document class); Update
        /// then opens every calibration, as DocumentReference of its DocumentInfo.
        /// </summary>
        public System.Func<string, object> DocumentFactory { get; set; }

        public HashSet<string> TriggeringComponentIdAndPropertySet
        {
            get { return this.triggeringComponentIdAndPropertySet; }
        }

        public void Update()
        {
            this.triggeringComponentIdAndPropertySet.Clear();
            this.Calibrations = new DocumentInfoCollection();
            if (!Directory.Exists(this.Folder))
            {
                return;
            }

            foreach (string file in Directory.GetFiles(this.Folder, "*.xml"))
            {
                DocumentInfo info = new DocumentInfo(new FileInfo(file), SpecialFolder.UserDocuments);
                this.Calibrations.Add(info);
                try
                {
                    if (this.DocumentFactory != null)
                    {
                        info.DocumentReference = this.DocumentFactory(file);
                    }

                    var st = new XStorage("Calibration");
                    st.Load(file);
                    foreach (IXStorage entry in st.GetElements("ComponentIdAndProperty"))
                    {
                        if (!string.IsNullOrEmpty(entry.Value) && entry.Value.Contains(":"))
                        {
                            this.triggeringComponentIdAndPropertySet.Add(entry.Value);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    Log.WarnFormat("Update(): can't read calibration '{0}': {1}", file, ex.Message);
                }
            }
        }
    }
}
