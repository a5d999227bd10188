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

        public HashSet<string> TriggeringComponentIdAndPropertySet
        {
            get { return this.triggeringComponentIdAndPropertySet; }
        }

        public void Update()
        {
            this.triggeringComponentIdAndPropertySet.Clear();
            if (!Directory.Exists(this.Folder))
            {
                return;
            }

            foreach (string file in Directory.GetFiles(this.Folder, "*.xml"))
            {
                try
                {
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
