/*
 * A display setting (channel colours, ranges, gamma) kept as a document of its own, in a .czdsp file:
 * the display setting manager, the image views and the scripting API open, copy and save display
 * settings through it. The file holds the setting's XML under a DisplaySetting root element.
 */
using System;
using System.IO;
using CyriTix.View;

namespace Zenlelio.Micro.Document
{
    public class DisplaySettingDocument : DocumentBase
    {
        public const string DocumentTypeName = "DisplaySetting";

        public const string Extension = ".czdsp";

        private DisplaySetting displaySetting;

        public DisplaySettingDocument()
            : this(new DisplaySetting())
        {
        }

        public DisplaySettingDocument(DisplaySetting displaySetting)
            : base(DocumentTypeName)
        {
            this.displaySetting = displaySetting;
            // A new document counts as modified, so that its first save writes it.
            this.IsModified = true;
        }

        /// <summary>
        /// The setting this document holds; opening a file replaces it with the file's setting.
        /// </summary>
        public DisplaySetting DisplaySetting
        {
            get { return this.displaySetting; }
        }

        protected override bool CanSaveAsCore(string fileName)
        {
            return string.Compare(Path.GetExtension(fileName), Extension, StringComparison.OrdinalIgnoreCase) == 0;
        }

        protected override void OpenCore(string fileName, bool readOnly, bool loadOnDemand)
        {
            DocumentOpenEventArgs e = new DocumentOpenEventArgs(fileName, readOnly);
            this.OnOpening(e);

            this.displaySetting = new DisplaySetting().LoadFromXmlFile(fileName);
            this.SetFileInfo(new FileInfo(fileName));
            this.OnPropertyChanged("DisplaySetting");
        }

        protected override void SaveCore(string fileName, bool saveCopy)
        {
            string sourceFileName = this.FileInfo == null ? null : this.FileInfo.FullName;
            DocumentSaveEventArgs e = new DocumentSaveEventArgs(sourceFileName, fileName);
            this.OnSaving(e);
            if (e.Cancel)
            {
                return;
            }

            try
            {
                this.displaySetting.SaveToXmlFile(DocumentTypeName, fileName);
            }
            finally
            {
                this.OnSaved(e);
            }
        }
    }
}
