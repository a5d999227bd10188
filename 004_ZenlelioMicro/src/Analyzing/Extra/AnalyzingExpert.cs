/*
 * A document type for analysis setup files with the .xaml extension, plugged into the document
 * framework through its Core overrides. Opening checks that the file exists, raises the opening
 * event, opens the file as text, and records its name and file info. Saving raises the saving
 * event, stops if a handler cancels, and otherwise always raises the saved event.
 */
namespace Zenlelio.Micro.Analyzing.Extra
{
    #region  Using Clauses   ==========================

    using System;
    using System.IO;
    using System.Windows;
    using System.Xml.XPath;
    using Zenlelio.Micro.Document;

    #endregion Using Clauses

    public class AnalyzingExpert : DocumentBase
    {
        #region  Constructors and Destructors
        public AnalyzingExpert()
            : base("AnalyzingExpert")
        {
        }
        #endregion Constructors and Destructors
        #region Public Properties
        /// <summary>
        ///  Get or set the file name of expert file
        /// </summary>
        public string FileName
        {
            //set loaded expert file name
            set { fileName = value; }

            //get expert file name
            get { return fileName; }
        }
        #endregion Public Properties
        #region  Private Members   ========================

        #region Private Var
        private string fileName;
        /// <summary>
        /// CanSaveAsCore compares against a lower-cased extension, so this constant must stay lower
        /// case for the switch to match.
        /// </summary>
        internal const string Extension = ".xaml";
        #endregion Private Var
        #endregion Private Members

        #region Public Methods
        protected override bool CanOpenCore(string fileName)
        {
            // A case-insensitive comparison with the invariant culture, so "setup.XAML" is
            // accepted. A name without an extension gives an empty string and is rejected.
            return string.Compare(Path.GetExtension(fileName), Extension, true
                , System.Globalization.CultureInfo.InvariantCulture) == 0;
        }

        protected override bool CanSaveAsCore(string fileName)
        {
            // Lower-casing lets ".XAML" match the constant. This uses the current culture, unlike
            // CanOpenCore.
            switch (Path.GetExtension(fileName).ToLower())
            {
                case Extension:
                    return true;
            }

            return false;
        }

        protected override void OpenCore(string fileName, bool readOnly, bool loadOnDemand)
        {
            // Checked before the opening event is raised, so handlers are never told about a file
            // that does not exist.
            if (!File.Exists(fileName))
                throw new FileNotFoundException(fileName);

            var args = new DocumentOpenEventArgs(fileName, readOnly);
            this.OnOpening(args);

            // The file is opened and closed right away. If it cannot be opened, this throws before
            // FileName and FileInfo are updated.
            using (var sr = File.OpenText(fileName))
            {
                this.FileName = fileName;
            }

            this.SetFileInfo(new FileInfo(fileName));
        }

        protected override void SaveCore(string fileName, bool saveCopy)
        {
            // A document that has never been saved has no FileInfo, so the old name passed to
            // handlers is null.
            var oldValue = this.FileInfo != null ? this.FileInfo.FullName : null;
            var args = new DocumentSaveEventArgs(oldValue, fileName);

            this.OnSaving(args);
            if (args.Cancel)
                return;
            try
            {
            }
            finally
            {
                // Placed in finally, so OnSaved fires whenever the save was not cancelled.
                this.OnSaved(args);
            }
        }
        #endregion Public Methods
    }
}
