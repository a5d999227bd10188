/*
 * Holds the loaded spectral database and drives the Open, Close, Save and SaveAs commands, each
 * paired with a Can method. Loading goes through SpectrumManager. The result is passed to SetData,
 * which rebuilds the filter collection first and then the filter sets, which resolve their filter
 * ids against that collection. The database field and the remembered file name are the shared
 * state. The save commands are enabled only while a database is loaded, and Save writes to
 * whichever file was last opened or saved.
 */
using System;
using System.Linq;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.SmartSetup.ViewModels
{
    public class SpectralDatabaseViewModel : ViewModelBase
    {
        /// <summary>
        /// Null when nothing is loaded; CanClose, CanSave and CanSaveAs test only this field.
        /// </summary>
        private SpectralDatabase spectralDatabase;
        /// <summary>
        /// Set only after a successful load or SaveAs, and emptied by Close; Save writes to this
        /// path.
        /// </summary>
        private string fileName;

        private FilterCollectionViewModel filters = new FilterCollectionViewModel();
        private FiltersetCollectionViewModel filtersets = new FiltersetCollectionViewModel();

        public SpectralDatabaseViewModel()
        {
        }

        #region Properties

        public FilterCollectionViewModel Filters
        {
            get { return this.filters; }
        }

        public FiltersetCollectionViewModel Filtersets
        {
            get { return this.filtersets; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Clears filter sets before filters, the reverse of the order SetData fills them.
        /// </summary>
        public void Clear()
        {
            this.filtersets.Clear();
            this.filters.Clear();
        }

        #endregion


        #region Open Command

        public bool CanOpen()
        {
            return true;
        }

        public void Open()
        {
            OpenFileDialog dialog = new OpenFileDialog();

            string absolutePath = Path.Combine(
                    ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.Program),
                    @"Resources\SpectralDatabase");
            dialog.InitialDirectory = absolutePath;

            dialog.Filter = "SpectralDatabase files (*.xml)|*.xml";
            dialog.FilterIndex = 1;
            dialog.RestoreDirectory = true;

            // A cancelled dialog returns false or null, and then nothing is loaded.
            if (dialog.ShowDialog() == true)
            {
                string fileName = dialog.FileName;

                try
                {
                    // If loading throws, SetData is never reached, so the previous database and
                    // file name stay in place.
                    SpectralDatabase spectralDatabase = SpectrumManager.Instance.LoadFromFile(fileName);

                    SetData(spectralDatabase);

                    this.fileName = fileName;
                }
                catch (Exception ex)
                {
                    string message = string.Format("Error reading from file {0}: {1}", fileName, ex.Message);
                    ExtendedMessageBox.Show(message, "File Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

            // Runs whether the dialog was cancelled, the load failed or the load succeeded, so
            // bindings always refresh.
            RaiseAllPropertiesChanged();
        }

        #endregion

        #region Close Command

        public bool CanClose()
        {
            return this.spectralDatabase != null;
        }

        public void Close()
        {
            // Passing null clears both collections and leaves no database, which disables Close
            // and the save commands.
            SetData(null);
            this.fileName = string.Empty;
        }

        #endregion

        #region Save Command

        public bool CanSave()
        {
            return this.spectralDatabase != null;
        }

        public void Save()
        {
            try
            {
                // Errors are reported in a message box rather than thrown, so the caller cannot
                // tell whether the write succeeded.
                SpectrumManager.Instance.SaveToFile(this.fileName, this.spectralDatabase);
            }
            catch (Exception ex)
            {
                string message = string.Format("Error writing to file {0}: {1}", this.fileName, ex.Message);
                ExtendedMessageBox.Show(message, "File Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion

        #region SaveAs Command

        public bool CanSaveAs()
        {
            return this.spectralDatabase != null;
        }

        public void SaveAs()
        {
            OpenFileDialog dialog = new OpenFileDialog();

            string absolutePath = Path.Combine(
                    ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.Program),
                    @"Resources\SpectralDatabase\SpectralDatabase.xml");
            dialog.InitialDirectory = absolutePath;

            dialog.Filter = "SpectralDatabase files (*.xml)|*.xml";
            dialog.FilterIndex = 1;
            dialog.RestoreDirectory = true;

            if (dialog.ShowDialog() == true)
            {
                string fileName = dialog.FileName;

                try
                {
                    SpectrumManager.Instance.SaveToFile(fileName, this.spectralDatabase);
                    
                    // Updated only after the write succeeds, so a failed SaveAs leaves Save
                    // pointing at the earlier file.
                    this.fileName = fileName;
                }
                catch (Exception ex)
                {
                    string message = string.Format("Error writing to file {0}: {1}", fileName, ex.Message);
                    ExtendedMessageBox.Show(message, "File Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        #endregion

        #region Internal

        /// <summary>
        /// Always clears first, so null simply empties everything. Filters must be filled before
        /// filter sets, because filter-set SetData looks ids up in this.filters' index.
        /// </summary>
        internal void SetData(SpectralDatabase spectralDatabase)
        {
            this.Clear();

            this.spectralDatabase = spectralDatabase;

            if (spectralDatabase == null)
            {
                return;
            }

            this.filters.SetData(spectralDatabase.FilterRecords);
            this.filtersets.SetData(spectralDatabase.FiltersetRecords, this.filters);            
        }

        #endregion
    }
}
