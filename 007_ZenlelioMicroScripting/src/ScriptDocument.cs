/*
 * A macro: a Python script kept as a document of its own, a text file in the Macros folder. The
 * scripting API finds macros by file name and runs their text through the Python runtime.
 */
using System;
using System.IO;
using System.Text;
using Zenlelio.Micro.Document;

namespace Zenlelio.Micro.Scripting
{
    public class ScriptDocument : DocumentBase
    {
        public const string DocumentTypeName = "Script";

        public const string Extension = ".py";

        private string text = string.Empty;

        public ScriptDocument()
            : base(DocumentTypeName)
        {
        }

        /// <summary>
        /// The script; opening a file replaces it with the file's text.
        /// </summary>
        public string Text
        {
            get { return this.text; }
            set
            {
                this.text = value ?? string.Empty;
                this.IsModified = true;
                this.OnPropertyChanged("Text");
            }
        }

        protected override bool CanSaveAsCore(string fileName)
        {
            return string.Compare(Path.GetExtension(fileName), Extension, StringComparison.OrdinalIgnoreCase) == 0;
        }

        protected override void OpenCore(string fileName, bool readOnly, bool loadOnDemand)
        {
            DocumentOpenEventArgs e = new DocumentOpenEventArgs(fileName, readOnly);
            this.OnOpening(e);

            this.text = File.ReadAllText(fileName);
            this.SetFileInfo(new FileInfo(fileName));
            this.OnPropertyChanged("Text");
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
                File.WriteAllText(fileName, this.text, Encoding.UTF8);
            }
            finally
            {
                this.OnSaved(e);
            }
        }
    }
}
