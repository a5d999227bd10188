/*
 * Manages named settings profiles stored as .xml files in a per-user folder under local
 * application data. The constructor lists those files into Profiles and loads the one named by the
 * application profile's LastProfile entry if that file still exists. Execute maps command strings
 * to load, save and delete, which all act on the shared currentProfile name and update
 * LastProfile. Settings move between the main window and CurrentUserProfile through
 * AllSettingsFromUserProfile and AllSettingsToUserProfile.
 */
using System;
using System.IO;
using System.Windows.Input;
using System.Collections.ObjectModel;
using Zenlelio.Micro.Interface;
using System.Windows;
using Zenlelio.Micro.Core;

namespace Zenlelio.Micro.App
{
    public class PathItem
    {
        string currentProfileName;

        public PathItem(string CurrentProfile)
        {
            currentProfileName = CurrentProfile;
        }
        public string StringValue
        {
            get
            {
                return currentProfileName;
            }
            set
            {
                currentProfileName = value;
            }
        }

    }
    public class ObbevikUserProfile : ICommand
    {
        /// <summary>
        /// Last folder of the profile path, which is built as local application data, then
        /// companyName, then key.
        /// </summary>
        protected string key = "Workspace_Configuration";
        protected string companyName = "Northwind Optics";
        protected string currentProfile;
        private string userDataPath;
        /// <summary>
        /// Profile file names without the .xml extension; ReadUserDataDirectory clears and refills
        /// this same instance.
        /// </summary>
        private ObservableCollection<string> currentProfiles = new ObservableCollection<string>();

        public ObbevikUserProfile()
        {
            userDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            userDataPath = Path.Combine(userDataPath, companyName);
            userDataPath = Path.Combine(userDataPath, key);

            ReadUserDataDirectory();
            // The empty default means no entry is recorded, so nothing is selected or loaded.
            string profileName = ObbevikApplication.Current.Profile.GetString("Profiles", "LastProfile", "");
            if (profileName != "")
            {
                string path = Path.Combine(userDataPath, profileName + ".xml");

                // If the recorded name's file is gone, it is ignored and the current profile stays
                // null.
                if (File.Exists(path))
                {
                    CurrentProfileString = profileName;
                    this.CurrentProfile = profileName;
                    LoadProfile();
                }
            }
        }

        public event EventHandler CanExecuteChanged;
        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// A non-string or unrecognized parameter does nothing, and the bool results of the three
        /// methods are discarded.
        /// </summary>
        public void Execute(object parameter)
        {
            if (parameter as string == "LoadProfile")
            {
                LoadProfile();
            }
            else if (parameter as string == "SaveProfile")
            {
                SaveProfile();
            }
            else if (parameter as string == "DeleteProfile")
            {
                DeleteProfile();
            }
        }

        /// <summary>
        /// For the name Default, it reads userDataPath\Default.xml into CurrentUserProfile, then
        /// has the main window apply it if the window implements IObbevikMainWindow. It returns
        /// false when the file does not exist, and the arrow cursor is restored on both return
        /// paths.
        /// </summary>
        public bool LoadProfile()
        {
            Mouse.SetCursor(Cursors.Wait);
            string currentProfileName = this.CurrentProfileString;
            ObbevikApplication.Current.Profile.Set("Profiles", "LastProfile", currentProfileName);
            ObbevikApplication.Current.Profile.Save();
            currentProfileName = Path.Combine(userDataPath, currentProfileName + ".xml");
            if (currentProfileName == "" || currentProfileName == null || (File.Exists(currentProfileName) == false))
            {
                Mouse.SetCursor(Cursors.Arrow);
                return false;
            }

            ObbevikApplication.Current.CurrentUserProfile.Load(currentProfileName);
            IObbevikMainWindow m_win = System.Windows.Application.Current.MainWindow as IObbevikMainWindow;

            if (m_win != null)
                m_win.AllSettingsFromUserProfile();
            Mouse.SetCursor(Cursors.Arrow);
            return true;
        }

        /// <summary>
        /// It creates the folder first, then rejects a null or empty name. An existing file is
        /// overwritten only after a Yes answer. The window copies its settings into
        /// CurrentUserProfile before SaveAs, so the file holds the current window state, and the
        /// list is then reread so a new name appears.
        /// </summary>
        public bool SaveProfile()
        {
            string currentProfileName = this.CurrentProfileString;
            string profileName = currentProfileName;
            currentProfileName = Path.Combine(userDataPath, currentProfileName + ".xml");
            if (!Directory.Exists(userDataPath))
            {
                Directory.CreateDirectory(userDataPath);
            }
            if (profileName == "" || profileName == null)
                return false;



            if (File.Exists(currentProfileName) == true)
            {
                MessageBoxResult result;
                result = (System.Windows.Application.Current.MainWindow as IObbevikMainWindow).ObbevikMessageBoxShow(
                                        String.Format("Overwrite {0}?", this.CurrentProfileString),
                                        "Warning", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result != MessageBoxResult.Yes)
                    return false;
            }
            ((System.Windows.Application.Current.MainWindow as IObbevikMainWindow)).AllSettingsToUserProfile();
            ObbevikApplication.Current.CurrentUserProfile.SaveAs(currentProfileName);

            ReadUserDataDirectory();
            ObbevikApplication.Current.Profile.Set("Profiles", "LastProfile", profileName);
            ObbevikApplication.Current.Profile.Save();
            return true;
        }

        /// <summary>
        /// It asks only when the file exists. After a Yes, or when there is no file, the delete
        /// runs, the list is reread, and LastProfile is cleared so the next start loads nothing.
        /// </summary>
        public bool DeleteProfile()
        {

            string currentProfileName = this.CurrentProfileString;
            currentProfileName = Path.Combine(userDataPath, currentProfileName + ".xml");


            if (currentProfileName == "" || currentProfileName == null)
                return false;

            if (File.Exists(currentProfileName) == true)
            {
                MessageBoxResult result;
                result = (System.Windows.Application.Current.MainWindow as IObbevikMainWindow).ObbevikMessageBoxShow(
                                        String.Format("Delete {0}?", this.CurrentProfileString),
                                        "Warning", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result != MessageBoxResult.Yes)
                    return false;
            }

            File.Delete(currentProfileName);
            ReadUserDataDirectory();
            ObbevikApplication.Current.Profile.Set("Profiles", "LastProfile", "");
            ObbevikApplication.Current.Profile.Save();
            return true;
        }

        /// <summary>
        /// Each file name loses its last four characters, so Default.xml becomes Default. A file
        /// without the .xml extension ends the scan with false, leaving only the earlier names. A
        /// missing folder makes GetFiles throw before Clear, so the catch keeps the old list and
        /// returns true.
        /// </summary>
        public bool ReadUserDataDirectory()
        {
            try
            {
                string selectedProfile = CurrentProfileString;
                string[] files = Directory.GetFiles(userDataPath);
                currentProfiles.Clear();
                string fileName = null;
                foreach (string file in files)
                {
                    fileName = Path.GetFileName(file);
                    if (Path.GetExtension(file) != ".xml")
                        return false;
                    fileName = fileName.Substring(0, fileName.Length - 4);
                    currentProfiles.Add(fileName);
                }
                CurrentProfile = selectedProfile;
                CurrentProfileString = selectedProfile;
            }
            catch { }
            return true;
        }
        /// <summary>
        /// Returns this object so a binding can use it as the command, passing the strings that
        /// Execute recognizes.
        /// </summary>
        public ICommand CommandInterface
        {
            get
            {
                return this;
            }
        }
        /// <summary>
        /// Shares the currentProfile field with CurrentProfileString, and this setter also accepts
        /// empty and null.
        /// </summary>
        public string CurrentProfile
        {
            get
            {
                return currentProfile;
            }
            set
            {
                if (currentProfile != value)
                {
                    currentProfile = value;
                }
            }
        }
        /// <summary>
        /// Ignores the empty string, so assigning "" while Default is selected leaves Default; null
        /// is still accepted.
        /// </summary>
        public string CurrentProfileString
        {
            get
            {
                return currentProfile;
            }
            set
            {
                if ((value != "") && (currentProfile != value))
                {
                    currentProfile = value;
                }
            }
        }
        public ObservableCollection<string> Profiles
        {
            get
            {
                return currentProfiles;
            }
            set
            {
                currentProfiles = value;
            }
        }
    }
}
