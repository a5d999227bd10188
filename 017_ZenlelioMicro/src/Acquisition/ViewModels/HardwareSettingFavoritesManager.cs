/*
 * Keeps the favorites bar as a single lazily created instance that holds up to twenty buttons,
 * each tagged with a HardwareSettingFavorite, and splits them into four rows of five for display.
 * On construction, and whenever the initialization settings change, the favorites are read from
 * the "FavoriteHardwareSettings" section, with folder placeholders expanded and unknown documents
 * dropped. On application closing and around the configuration window they are written back, with
 * known document folders replaced by placeholders. Changes to the main collection refill the rows
 * and detach the click handlers of removed buttons.
 */
namespace Zenlelio.Micro.Acquisition.ViewModels
{
    using Zenlelio.Micro;
    using Zenlelio.Micro.Application;
    using Zenlelio.Micro.CoreControls;
    using Zenlelio.Micro.Devices;
    using Zenlelio.Micro.Devices.Cameras;
    using Zenlelio.Micro.Utilities;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.IO;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Media;

    /// <summary>This class manages hardware setting favorites, that is the <see cref="HardwareSettingFavoritesView"/> bar.</summary>
    public sealed class HardwareSettingFavoritesManager : BindableObject
    {
        /// <summary>Contains the initial hardware setting user's document folder placeholder for verifications as well as obtaining the full user document path.</summary>
        private static string UserDocuments = "[UserDocuments]";

        /// <summary>Contains the workgroup document folder placeholder for verifications as well as obtaining the full workgroup document path.</summary>
        private static string WorkgroupDocuments = "[WorkgroupDocuments]";

        /// <summary>Contains the program document folder placeholder for verifications as well as obtaining the full program document path.</summary>
        private static string ProgramDocuments = "[ProgramDocuments]";

        /// <summary>The <see cref="HardwareSettingCollection"/> instance that contains all global hardware settings.</summary>
        private HardwareSettingCollection globalHardwareSettings;

        /// <summary>The collection that represents the <see cref="HardwareSettingFavoritesView"/> buttons.</summary>
        private ObservableCollection<ButtonBase> hardwareSettingFavorites = new ObservableCollection<ButtonBase>();

        /// <summary>The collection that represents the sub <see cref="HardwareSettingFavoritesView"/> buttons.</summary>
        private ObservableCollection<ButtonBase> hardwareSettingFavorites1 = new ObservableCollection<ButtonBase>();

        /// <summary>
        /// Rows two to four hold favorites 6–10, 11–15 and 16–20 of the main collection, filled by
        /// FillSubFavorites.
        /// </summary>
        private ObservableCollection<ButtonBase> hardwareSettingFavorites2 = new ObservableCollection<ButtonBase>();

        private ObservableCollection<ButtonBase> hardwareSettingFavorites3 = new ObservableCollection<ButtonBase>();

        private ObservableCollection<ButtonBase> hardwareSettingFavorites4 = new ObservableCollection<ButtonBase>();

        /// <summary>The singleton lazy instance.</summary>
        private static readonly Lazy<HardwareSettingFavoritesManager> lazyInstance =
        new Lazy<HardwareSettingFavoritesManager>(() =>
        {
            // Created on the first access of Instance. Lazy's default mode runs this factory only
            // once even when several threads ask at the same time, so the constructor's event
            // subscriptions happen once.
            return new HardwareSettingFavoritesManager();
        });

        /// <summary>Initializes a new instance of the <see cref="HardwareSettingFavoritesManager"/> class.</summary>
        private HardwareSettingFavoritesManager()
        {
            // After these subscriptions, closing the application persists the bar and any change
            // to the initialization settings reloads it.
            ApplicationContext.Current.OnClosing += Application_OnClosing;
            InitializationSettings.Instance.InitializationSettingsChanged += InitializationSettings_InitializationSettingsChanged;
            // Loading runs last, after both subscriptions are in place.
            this.LoadHardwareSettingFavorites();
        }

        /// <summary>Gets the singleton instance.</summary>
        public static HardwareSettingFavoritesManager Instance
        {
            get
            {
                return lazyInstance.Value;
            }
        }

        /// <summary>Gets all hardware setting document information that is installed.</summary>
        /// <value>All <see cref="DocumentInfo"/> of the HardwareSettingCollection.</value>
        public DocumentInfoCollection GlobalHardwareSettings
        {
            get
            {
                if (this.globalHardwareSettings == null)
                {
                    // Only the category lookup is cached on first use. FindDataFiles below runs
                    // again on every read, so each access searches all directories anew.
                    this.globalHardwareSettings = (HardwareSettingCollection)ApplicationDocumentManager.Instance.Categories[DocumentCategories.HardwareSettings];
                }
                return this.globalHardwareSettings.FindDataFiles(FindFileModes.Recursive);
            }
        }

        /// <summary>Gets all camera setting document information that is installed.</summary>
        /// <value>All <see cref="DocumentInfo"/> of the CameraSettingCollection with exception of the InitialCameraSetting.</value>
        public DocumentInfoCollection GlobalCameraSettings
        {
            get
            {
                // The initial camera setting is excluded here. Because loading checks stored
                // camera paths against this list, a favorite that points to the initial setting
                // loads with an empty camera path.
                DocumentInfoCollection cameraSettings = ApplicationDocumentManager.Instance.Categories["CameraSetting"].FindDataFiles(FindFileModes.Recursive);
                for (int i = 0; i < cameraSettings.Count; i++)
                {
                    if (cameraSettings[i].FileInfo.FullName == CameraSetting.InitialFullFilename)
                    {
                        // Only the first entry with that full name is removed; the loop stops
                        // right after it.
                        cameraSettings.RemoveAt(i);
                        break;
                    }
                }

                return cameraSettings;
            }
        }

        /// <summary>Gets the configured <see cref="HardwareSettingFavoritesView"/> buttons list.</summary>
        public ObservableCollection<ButtonBase> HardwareSettingFavorites
        {
            get
            {
                return this.hardwareSettingFavorites;
            }
        }

        /// <summary>Gets the configured <see cref="HardwareSettingFavoritesView"/> sub buttons list 1.</summary>
        public ObservableCollection<ButtonBase> HardwareSettingFavorites1
        {
            get
            {
                return this.hardwareSettingFavorites1;
            }
        }

        /// <summary>Gets whether sub view 1 shall be visible.</summary>
        public bool IsHardwareSettingFavorites1Visible
        {
            get
            {
                // Visibility follows the row's count, and rows fill in order. For example, 12
                // favorites make rows 1–3 visible and row 4 hidden.
                return this.hardwareSettingFavorites1.Count > 0;
            }
        }

        /// <summary>Gets the configured <see cref="HardwareSettingFavoritesView"/> sub buttons list 2.</summary>
        public ObservableCollection<ButtonBase> HardwareSettingFavorites2
        {
            get
            {
                return this.hardwareSettingFavorites2;
            }
        }

        /// <summary>Gets whether sub view 2 shall be visible.</summary>
        public bool IsHardwareSettingFavorites2Visible
        {
            get
            {
                return this.hardwareSettingFavorites2.Count > 0;
            }
        }

        /// <summary>Gets the configured <see cref="HardwareSettingFavoritesView"/> sub buttons list 3.</summary>
        public ObservableCollection<ButtonBase> HardwareSettingFavorites3
        {
            get
            {
                return this.hardwareSettingFavorites3;
            }
        }

        /// <summary>Gets whether sub view 3 shall be visible.</summary>
        public bool IsHardwareSettingFavorites3Visible
        {
            get
            {
                return this.hardwareSettingFavorites3.Count > 0;
            }
        }

        /// <summary>Gets the configured <see cref="HardwareSettingFavoritesView"/> sub buttons list 4.</summary>
        public ObservableCollection<ButtonBase> HardwareSettingFavorites4
        {
            get
            {
                return this.hardwareSettingFavorites4;
            }
        }

        /// <summary>Gets whether sub view 4 shall be visible.</summary>
        public bool IsHardwareSettingFavorites4Visible
        {
            get
            {
                return this.hardwareSettingFavorites4.Count > 0;
            }
        }

        /// <summary>Calls the window <i>ConfigureFavoritesWindow</i> in order to update the configured <see cref="HardwareSettingFavoritesView"/> buttons.</summary>
        public void ConfigureHardwareSettingFavorites()
        {
            Window window = WindowManager.GetWindow("ConfigureFavoritesWindow");

            // Set the closed event to handle this case
            window.Closed += ConfigureFavoritesWindow_Closed;
            // Show returns without waiting for the window to close, so the persist below stores
            // the favorites as they are now. Edits made in the window are stored by the Closed
            // handler.
            window.Show();

            this.PersistHardwareSettingFavorites();
        }

        /// <summary>Creates a button that corresponds to a <see cref="HardwareSettingFavorite"/> object.</summary>
        /// <param name="name">Contains the name of the <see cref="HardwareSettingFavorite"/> used to OnPropertyChanged button text.</param>
        /// <param name="hardwareSettingReference">Contains the <see cref="Devices.HardwareSetting"/> document reference.</param>
        /// <param name="cameraSettingReference">Contains the <see cref="Devices.Cameras.CameraSetting"/> document reference.</param>
        /// <param name="color">contains the color used in the button border and text.</param>
        /// <param name="isTextColorEnabled">Contains a flag indicating whether to use the color as the text color.</param>
        /// <returns>Returns a button that corresponds to the <see cref="HardwareSettingFavorite"/> object.</returns>
        internal static Button CreateSingleButton(string name, string hardwareSettingReference, string cameraSettingReference, Color color, bool isTextColorEnabled)
        {
            Button newButton = new Button();
            newButton.Width = 76;
            newButton.Click += FavoriteSettingButton_Click;
            // The favorite travels in the button's Tag. The click handler and persistence read it
            // back from there, and the bindings below resolve "Tag.…" paths against the button
            // itself.
            newButton.Tag = new HardwareSettingFavorite(name, hardwareSettingReference, cameraSettingReference, color, isTextColorEnabled);
            Binding btnTextBinding = new Binding();
            btnTextBinding.RelativeSource = RelativeSource.Self;
            btnTextBinding.Path = new PropertyPath("Tag.Name");
            // HardwareSettingFavorite raises change notification, so editing the Name, Color or
            // IsTextColorEnabled of the tagged favorite updates the button's content, ColorMark
            // and IsContentColored.
            newButton.SetBinding(ContentControl.ContentProperty, btnTextBinding);
            Binding btnColorBinding = new Binding();
            btnColorBinding.RelativeSource = RelativeSource.Self;
            btnColorBinding.Path = new PropertyPath("Tag.Color");
            newButton.SetBinding(ButtonBar.ColorMarkProperty, btnColorBinding);
            Binding btnTextColorFlagBinding = new Binding();
            btnTextColorFlagBinding.RelativeSource = RelativeSource.Self;
            btnTextColorFlagBinding.Path = new PropertyPath("Tag.IsTextColorEnabled");
            newButton.SetBinding(ButtonBar.IsContentColoredProperty, btnTextColorFlagBinding);

            // The tooltip lists the non-empty values among name, hardware path and camera path,
            // one per line; a name and a camera path alone give two lines. It is set once here and
            // not bound, so it keeps the values passed in.
            StringBuilder textBuilder = new StringBuilder();
            if (!string.IsNullOrEmpty(name))
            {
                textBuilder.Append(name);
            }

            if (!string.IsNullOrEmpty(hardwareSettingReference))
            {
                if (textBuilder.Length > 0)
                {
                    textBuilder.AppendLine();
                }

                textBuilder.Append(hardwareSettingReference);
            }

            if (!string.IsNullOrEmpty(cameraSettingReference))
            {
                if (textBuilder.Length > 0)
                {
                    textBuilder.AppendLine();
                }

                textBuilder.Append(cameraSettingReference);
            }

            // When all three values are empty, no tooltip is assigned.
            if (textBuilder.Length > 0)
            {
                newButton.ToolTip = textBuilder.ToString();
            }

            return newButton;
        }

        /// <summary>Adds a <see cref="HardwareSettingFavorite"/> button.</summary>
        /// <param name="name">Contains the name of the <see cref="HardwareSettingFavorite"/> used to OnPropertyChanged button text.</param>
        /// <param name="hardwareSettingReference">Contains the <see cref="Devices.HardwareSetting"/> document reference.</param>
        /// <param name="cameraSettingReference">Contains the <see cref="Devices.Cameras.CameraSetting"/> document reference.</param>
        /// <param name="color">contains the color used in the button border and text.</param>
        /// <param name="isTextColorEnabled">Contains a flag indicating whether to use the color as the text color.</param>
        internal void CreateAddFavoritesButton(string name, string hardwareSettingReference, string cameraSettingReference, Color color, bool isTextColorEnabled)
        {
            // Caps the bar at twenty, which matches four rows of five. Further favorites are
            // ignored without notice, so only the first twenty stored entries appear after a load.
            if (this.hardwareSettingFavorites.Count >= 20)
            {
                return;
            }

            this.hardwareSettingFavorites.Add(CreateSingleButton(name, hardwareSettingReference, cameraSettingReference, color, isTextColorEnabled));
        }

        /// <summary>Determines whether the supplied file reference is contained in the supplied <see cref="DocumentInfoCollection"/></summary>
        /// <param name="documentInfoCollection">Contains the collection to be analyzed.</param>
        /// <param name="filename">Contains the file reference to be analyzed.</param>
        /// <returns>Returns whether the supplied file reference is contained in the supplied <see cref="DocumentInfoCollection"/>.</returns>
        private static bool IsFileInDocumentCollection(DocumentInfoCollection documentInfoCollection, string filename)
        {
            foreach (DocumentInfo currentDocumentInfo in documentInfoCollection)
            {
                // Uses an exact, case-sensitive comparison of full paths, so a path that differs
                // only in letter case or separators counts as not found.
                if (currentDocumentInfo.FileInfo.FullName == filename)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>Replaces the all special folder paths with either the user's, workstation or the default document folder path.</summary>
        /// <param name="settingReference">contains the <see cref="HardwareSetting"/> document path in need of special folder path replace.</param>
        /// <param name="settingType">Contains the type of the setting whether it is a <see cref="Devices.HardwareSetting"/> or <see cref="Devices.Cameras.CameraSetting"/> in order to use the correct folder reference.</param>
        private static void ReplaceFullPathWithPlaceHolder(ref string settingReference, Type settingType)
        {
            // Any type other than HardwareSetting uses the camera setting subfolder.
            string subFolder = settingType == typeof(HardwareSetting) ? HardwareSettingCollection.SubFolder : CameraSettingCollection.SubFolder;

            // A null or empty reference stays as it is and is saved as an empty field.
            if (string.IsNullOrEmpty(settingReference))
            {
                return;
            }

            string sourcePath = Path.GetDirectoryName(settingReference);
            // A placeholder is used only when the file sits directly in one of the three
            // subfolders, because the directory must equal the combined path exactly. A file in a
            // deeper folder or anywhere else keeps its full path. For example, "<user
            // documents>\<subfolder>\A" becomes "[UserDocuments]\A".
            if (sourcePath == Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserDocuments), subFolder))
            {
                settingReference = settingReference.Replace(sourcePath, UserDocuments);
            }
            else if (sourcePath == Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.WorkgroupDocuments), subFolder))
            {
                settingReference = settingReference.Replace(sourcePath, WorkgroupDocuments);
            }
            else if (sourcePath == Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.ProgramDocuments), subFolder))
            {
                settingReference = settingReference.Replace(sourcePath, ProgramDocuments);
            }
        }
        /// <summary>Replaces the all special folder paths with either the user's, workstation or the default document folder path.</summary>
        /// <param name="placeHolderReference">Contains the <see cref="HardwareSetting"/> document path in need of the full folder path.</param>
        /// <param name="settingType">Contains the type of the setting whether it is a <see cref="Devices.HardwareSetting"/> or <see cref="Devices.Cameras.CameraSetting"/> in order to use the correct folder reference.</param>
        private static void ReplacePlaceHolderWithFullPath(ref string placeHolderReference, Type settingType)
        {
            string subFolder = settingType == typeof(HardwareSetting) ? HardwareSettingCollection.SubFolder : CameraSettingCollection.SubFolder;

            // Needs a non-null reference, and its only caller passes non-empty fields. The checks
            // run in the order user, workgroup, program, and only the first placeholder found is
            // expanded. The workgroup placeholder maps to the workstation documents folder.
            if (placeHolderReference.Contains(UserDocuments))
            {
                // Reverses ReplaceFullPathWithPlaceHolder: "[UserDocuments]\A" becomes the user
                // documents folder of the loading machine, combined with the subfolder, followed
                // by "\A".
                placeHolderReference = placeHolderReference.Replace(UserDocuments, Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserDocuments), subFolder));
            }
            else if (placeHolderReference.Contains(WorkgroupDocuments))
            {
                placeHolderReference = placeHolderReference.Replace(WorkgroupDocuments, Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.WorkgroupDocuments), subFolder));
            }
            else if (placeHolderReference.Contains(ProgramDocuments))
            {
                placeHolderReference = placeHolderReference.Replace(ProgramDocuments, Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.ProgramDocuments), subFolder));
            }
        }

        /// <summary>Triggers the execution of the <see cref="HardwareSettingFavorite"/> behind a given button.</summary>
        /// <param name="sender">The button that has been clicked.</param>
        /// <param name="e">Handles the CLR event argument.</param>
        private static void FavoriteSettingButton_Click(object sender, RoutedEventArgs e)
        {
            // A static handler shared by all favorite buttons. It finds the favorite through the
            // button's Tag, and a click on a button without one does nothing.
            Button button = sender as Button;
            if (button == null)
            {
                return; // not in our responsibility
            }

            HardwareSettingFavorite favorite = button.Tag as HardwareSettingFavorite;
            if (favorite != null)
            {
                favorite.Execute();
            }
        }

        /// <summary>Event handler for the configuration window to be closed.</summary>
        /// <param name="sender">Provides the closed window to unsubscribe from the event.</param>
        /// <param name="e">Handles the CLR event argument.</param>
        private void ConfigureFavoritesWindow_Closed(object sender, EventArgs e)
        {
            // Unsubscribe from the event
            Window closedWindow = sender as Window;
            if (closedWindow != null)
            {
                // Each call of ConfigureHardwareSettingFavorites subscribes again. Detaching here
                // keeps a window instance that is shown again from running the persist once for
                // every earlier opening.
                closedWindow.Closed -= this.ConfigureFavoritesWindow_Closed;
            }

            this.PersistHardwareSettingFavorites();
        }

        /// <summary>Application on closing, persist all HardwareSettingFavorites.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs"/> instance containing the event data.</param>
        private void Application_OnClosing(object sender, CancelEventArgs e)
        {
            this.PersistHardwareSettingFavorites();
        }

        /// <summary>Persists all HardwareSettingFavorites in the acquisition settings.</summary>
        private void PersistHardwareSettingFavorites()
        {

            //First clears always all settings
            InitializationSettings.Instance.ClearAllValuesStartingFromIndex("FavoriteHardwareSettings", 0);

            // Entries are written by position as Favorite0, Favorite1, and so on. The loader reads
            // keys until the first empty one, so entries from a longer earlier list must not
            // remain after the new count. For example, after shrinking from five favorites to
            // three, Favorite3 and Favorite4 would otherwise load again.
            for (int i = 0; i < this.hardwareSettingFavorites.Count; i++)
            {
                ButtonBase hardwareSettingFavoritesButton = this.hardwareSettingFavorites[i];
                if (hardwareSettingFavoritesButton != null)
                {
                    HardwareSettingFavorite hardwareSettingFavorite = hardwareSettingFavoritesButton.Tag as HardwareSettingFavorite;
                    if (hardwareSettingFavorite != null)
                    {
                        string hardwareSettingReference = hardwareSettingFavorite.HardwareSettingReference;
                        ReplaceFullPathWithPlaceHolder(ref hardwareSettingReference, typeof(HardwareSetting));
                        string cameraSettingReference = hardwareSettingFavorite.CameraSettingReference;
                        ReplaceFullPathWithPlaceHolder(ref cameraSettingReference, typeof(CameraSetting));
                        // The record format is name|hardware path|camera path|color|flag. The
                        // color is written as an invariant string and the flag as bool.ToString,
                        // and LoadHardwareSettingFavorites reads the fields back by these
                        // positions.
                        string saveItem = hardwareSettingFavorite.Name + "|" + hardwareSettingReference + "|" + cameraSettingReference +
                                          "|" + PropertyConverter.GetInvariantStringFromColor(hardwareSettingFavorite.Color) + "|" + hardwareSettingFavorite.IsTextColorEnabled;
                        // The key number is formatted invariantly, matching the key built when
                        // loading.
                        InitializationSettings.Instance.SetValue("FavoriteHardwareSettings", "Favorite" + PropertyConverter.GetInvariantStringFromInt32(i), saveItem);
                    }
                }
            }
        }

        /// <summary>Loads all HardwareSettingFavorites from the acquisition settings.</summary>
        private void LoadHardwareSettingFavorites()
        {
            // Removes buttons one at a time from the end. On a reload the collection-changed
            // handler is still attached, so each removal raises a Remove event that detaches that
            // button's click handler. On the first load the collection is empty.
            for (int i = this.hardwareSettingFavorites.Count - 1; i >= 0; i--)
            {
                this.hardwareSettingFavorites.RemoveAt(i);
            }

            int cnt = 0;
            List<string[]> favoritesList = new List<string[]>();

            while (true)
            {
                // The post-increment tries Favorite0, Favorite1, and so on, and the loop stops at
                // the first missing or empty value.
                string favoriteItem = InitializationSettings.Instance.GetValue("FavoriteHardwareSettings", "Favorite" + PropertyConverter.GetInvariantStringFromInt32(cnt++), string.Empty);
                if (string.IsNullOrEmpty(favoriteItem))
                {
                    break;
                }

                // StringSplitOptions.None keeps empty fields so positions stay aligned. For
                // example, "A||cam|c|False" gives an empty hardware field at index 1.
                string[] strArr = favoriteItem.Split(new[] { "|" }, StringSplitOptions.None);
                favoritesList.Add(strArr);
            }

            // Each of these properties runs a fresh document search, so both are fetched once here
            // and reused for every entry.
            DocumentInfoCollection hardwareDocuments = this.GlobalHardwareSettings;
            DocumentInfoCollection cameraDocuments = this.GlobalCameraSettings;

            // Temporarily unsubscribe from collection changed events while loading the values
            this.hardwareSettingFavorites.CollectionChanged -= HardwareSettingFavorites_CollectionChanged;
            foreach (string[] strArr in favoritesList)
            {
                string name = string.Empty;
                string hardwareSettingReference = string.Empty;
                string cameraSettingReference = string.Empty;
                // These are the defaults for missing fields, so a record with fewer than five
                // fields still yields a button, with a white color and the text-color flag off.
                Color color = Colors.White;
                bool isTextColorEnabled = false;
                if (strArr.Length > 0 && !string.IsNullOrEmpty(strArr[0]))
                {
                    name = strArr[0];
                }

                if (strArr.Length > 1 && !string.IsNullOrEmpty(strArr[1]))
                {
                    hardwareSettingReference = strArr[1];
                    ReplacePlaceHolderWithFullPath(ref hardwareSettingReference, typeof(HardwareSetting));
                    // A path that is not among the installed documents becomes an empty string, so
                    // the button is kept but no longer references that setting.
                    if (!IsFileInDocumentCollection(hardwareDocuments, hardwareSettingReference))
                    {
                        hardwareSettingReference = string.Empty;
                    }
                }

                if (strArr.Length > 2 && !string.IsNullOrEmpty(strArr[2]))
                {
                    cameraSettingReference = strArr[2];
                    ReplacePlaceHolderWithFullPath(ref cameraSettingReference, typeof(CameraSetting));
                    if (!IsFileInDocumentCollection(cameraDocuments, cameraSettingReference))
                    {
                        cameraSettingReference = string.Empty;
                    }
                }

                if (strArr.Length > 3 && !string.IsNullOrEmpty(strArr[3]))
                {
                    try
                    {
                        // Any exception from parsing is swallowed, and the white default stays.
                        color = PropertyConverter.GetColorFromInvariantString(strArr[3], Colors.White);
                    }
                    catch
                    {
                    }
                }

                if (strArr.Length > 4 && !string.IsNullOrEmpty(strArr[4]))
                {
                    isTextColorEnabled = PropertyConverter.GetBooleanFromString(strArr[4], false);
                }

                // Once twenty favorites exist, this call does nothing.
                this.CreateAddFavoritesButton(name, hardwareSettingReference, cameraSettingReference, color, isTextColorEnabled);
            }

            // The rows are filled once, after all buttons are added, because the handler that
            // normally fills them is detached during the load.
            this.FillSubFavorites();

            // Resubscribe to the collection changed event
            this.hardwareSettingFavorites.CollectionChanged -= this.HardwareSettingFavorites_CollectionChanged;
            this.hardwareSettingFavorites.CollectionChanged += this.HardwareSettingFavorites_CollectionChanged;
        }

        /// <summary>Handler for the changed <see cref="HardwareSettingFavorites"/>.</summary>
        /// <param name="sender">Sends the changed <see cref="HardwareSettingFavorites"/>.</param>
        /// <param name="e">Provides the change action.</param>
        private void HardwareSettingFavorites_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Remove needs work: buttons that leave the bar have their click handler
            // detached.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (object item in e.OldItems)
                    {
                        Button oldButton = item as Button;
                        if (oldButton != null)
                        {
                            oldButton.Click -= FavoriteSettingButton_Click;
                        }
                    }

                    break;
                case NotifyCollectionChangedAction.Replace:
                    break;
                case NotifyCollectionChangedAction.Move:
                    break;
                case NotifyCollectionChangedAction.Reset:
                    break;
            }

            // Every action, Add included, raises the notification and rebuilds all four rows.
            this.OnPropertyChanged("HardwareSettingFavorites");
            this.FillSubFavorites();
        }

        /// <summary>Fills the sub favorites collections in order to be able to present a view that contains multiple lines of buttons.</summary>
        private void FillSubFavorites()
        {
            // Rows are rebuilt from scratch each time from indices 0–4, 5–9, 10–14 and 15–19. With
            // 7 favorites, row 1 gets 5, row 2 gets 2, and rows 3 and 4 stay empty.
            this.hardwareSettingFavorites1.Clear();
            for (int i = 0; i < 5; i++)
            {
                if (this.hardwareSettingFavorites.Count <= i)
                {
                    continue;
                }

                this.hardwareSettingFavorites1.Add(this.hardwareSettingFavorites[i]);
            }

            this.hardwareSettingFavorites2.Clear();
            for (int i = 5; i < 10; i++)
            {
                if (this.hardwareSettingFavorites.Count <= i)
                {
                    continue;
                }

                this.hardwareSettingFavorites2.Add(this.hardwareSettingFavorites[i]);
            }

            this.hardwareSettingFavorites3.Clear();
            for (int i = 10; i < 15; i++)
            {
                if (this.hardwareSettingFavorites.Count <= i)
                {
                    continue;
                }

                this.hardwareSettingFavorites3.Add(this.hardwareSettingFavorites[i]);
            }

            this.hardwareSettingFavorites4.Clear();
            for (int i = 15; i < 20; i++)
            {
                if (this.hardwareSettingFavorites.Count <= i)
                {
                    continue;
                }

                this.hardwareSettingFavorites4.Add(this.hardwareSettingFavorites[i]);
            }

            // Notifies for all four rows and their visibility flags, since any row's count may
            // have changed.
            this.OnPropertyChanged("HardwareSettingFavorites1");
            this.OnPropertyChanged("HardwareSettingFavorites2");
            this.OnPropertyChanged("HardwareSettingFavorites3");
            this.OnPropertyChanged("HardwareSettingFavorites4");
            this.OnPropertyChanged("IsHardwareSettingFavorites1Visible");
            this.OnPropertyChanged("IsHardwareSettingFavorites2Visible");
            this.OnPropertyChanged("IsHardwareSettingFavorites3Visible");
            this.OnPropertyChanged("IsHardwareSettingFavorites4Visible");
        }

        /// <summary>Event handler for changed initialization settings.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Provides the event argument.</param>
        private void InitializationSettings_InitializationSettingsChanged(object sender, EventArgs e)
        {
            // Any change to the initialization settings reloads the whole bar from the stored
            // values, and all buttons are replaced.
            this.LoadHardwareSettingFavorites();
        }
    }
}
