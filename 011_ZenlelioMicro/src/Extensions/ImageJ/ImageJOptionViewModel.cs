/*
 * Backs the ImageJ options page by reading and writing static settings held by ImageJCaller
 * (executable, root folder, timeout) and ImageJExtensionBase (shift handling and the input,
 * output, format and conversion defaults). Getters read those statics and setters write to them,
 * so every instance of this view model sees and changes the same values. The four combobox
 * adapters are seeded from the static defaults in the constructor, and their change handlers write
 * each new selection back. Choosing the ellipsis entry in the installation list opens a file
 * dialog, and every set of Executable re-runs the installation check that fills
 * InstallationMessage.
 */
namespace Zenlelio.Micro.Extensions.ImageJ
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;

    using Microsoft.Win32;

    using Zenlelio.Micro.ImageJPlugin;
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.ViewModels;


    /// <summary>
    /// This is the view model for the custom option page.
    /// </summary>
    [DataContextEntry("ImageJOptions")]
    public class ImageJOptionViewModel : OptionsPageViewModel
    {
        /// <summary>
        /// hint that Installation combobox shall show file explorer dialog.
        /// </summary>
        public const string Elipsis = ". . .";

        #region private fields

        /// <summary>
        /// Created once in the constructor, where each adapter gets a handler that copies its
        /// selection to the matching static default in ImageJExtensionBase.
        /// </summary>
        private readonly ComboboxEnumAdapter<ImagejConversionStrategy> conversionStrategy;
        private readonly ComboboxBoolAdapter hasInput;
        private readonly ComboboxEnumAdapter<ImagejPreferredFormat> preferredFormat;

        /// <summary>
        /// Set while the file dialog is open and the chosen path is being applied, so another
        /// ellipsis set during that time is ignored instead of opening a second dialog.
        /// </summary>
        private bool blockRecursion;

        /// <summary>
        /// Built lazily by the Installations getter and null until it runs; holds the discovered
        /// paths, the current executable first if discovery missed it, and the ellipsis entry last.
        /// </summary>
        private ObservableCollection<string> installationCandidats;
        private string installationMessage;

        #endregion

        /// <summary>Initializes a new instance of the <see cref="ImageJOptionViewModel"/> class.</summary>
        public ImageJOptionViewModel()
        {
            // HasInput. Init and define event handler on change
            this.hasInput = new ComboboxBoolAdapter();
            // Seeded from the shared default before subscribing, so the initial value does not
            // write back; afterwards each adapter change stores the value in the static default
            // and re-raises HasInput for bindings on this property.
            this.hasInput.SelectedValue = ImageJExtensionBase.DefaultHasInput;
            this.hasInput.PropertyChanged += (n, o) =>
                {
                    ImageJExtensionBase.DefaultHasInput = this.HasInput.SelectedValue;
                    this.RaisePropertyChanged("HasInput");
                };
            // HasOutput follows the same seed-then-subscribe pattern, through its auto-property
            // instead of a backing field.
            this.HasOutput = new ComboboxBoolAdapter();
            this.HasOutput.SelectedValue = ImageJExtensionBase.DefaultHasOutput;
            this.HasOutput.PropertyChanged += (n, o) =>
                {
                    ImageJExtensionBase.DefaultHasOutput = this.HasOutput.SelectedValue;
                    this.RaisePropertyChanged("HasOutput");
                };

            this.preferredFormat = new ComboboxEnumAdapter<ImagejPreferredFormat>();
            this.preferredFormat.SelectedValue = ImageJExtensionBase.DefaultPreferredFormat;
            this.preferredFormat.PropertyChanged += (n, o) =>
                {
                    ImageJExtensionBase.DefaultPreferredFormat = this.PreferredFormat.SelectedValue;
                    this.RaisePropertyChanged("PreferredFormat");
                };
            // ConversionStrategy. Init and define event handler on change
            this.conversionStrategy = new ComboboxEnumAdapter<ImagejConversionStrategy>();
            this.conversionStrategy.SelectedValue = ImageJExtensionBase.DefaultConversionStrategy;
            this.conversionStrategy.PropertyChanged +=
                (n, o) =>
                    {
                        ImageJExtensionBase.DefaultConversionStrategy = this.ConversionStrategy.SelectedValue;
                        this.RaisePropertyChanged("ConversionStrategy");
                    };

            // Computes the warning for whatever installation is already configured, so the page
            // shows it when first opened.
            this.UpdateMessages();
        }

        #region public properties

        /// <summary>
        /// Gets or sets if shift key shall be considered on starting the function
        /// </summary>
        public bool EnableShift
        {
            get
            {
                return ImageJExtensionBase.EnableShift;
            }

            set
            {
                // Writes through to the shared static and raises the option change only when the
                // value really differs; RootFolder and ImageJTimeout below follow the same rule.
                if (ImageJExtensionBase.EnableShift != value)
                {
                    ImageJExtensionBase.EnableShift = value;
                    this.OnOptionPropertyChanged("EnableShift");
                }
            }
        }

        /// <summary>
        /// Gets or sets the RootFolder
        /// </summary>
        public string RootFolder
        {
            get
            {
                return ImageJCaller.RootFolder;
            }

            set
            {
                if (ImageJCaller.RootFolder != value)
                {
                    ImageJCaller.RootFolder = value;
                    this.OnOptionPropertyChanged("RootFolder");
                }
            }
        }

        /// <summary>
        /// Gets or sets the timeout
        /// </summary>
        public int ImageJTimeout
        {
            get
            {
                return ImageJCaller.ImageJTimeout;
            }

            set
            {
                if (ImageJCaller.ImageJTimeout != value)
                {
                    ImageJCaller.ImageJTimeout = value;
                    this.OnOptionPropertyChanged("ImageJTimeout");
                }
            }
        }

        /// <summary>
        /// Gets or sets the ImageJ Path.
        /// shows a file dialog window if value is set to <see cref="Elipsis"/>
        /// </summary>
        public string Executable
        {
            get
            {
                return ImageJCaller.Executable;
            }

            set
            {
                // An equal value skips all of this, but UpdateMessages at the end still runs.
                if (ImageJCaller.Executable != value)
                {
                    if (value == Elipsis)
                    {
                        // The ellipsis is only a menu entry and is never stored as the executable;
                        // it is replaced by the path chosen in the dialog.
                        if (!this.blockRecursion)
                        {
                            this.blockRecursion = true;
                            value = this.ShowFileSelect();

                            if (!string.IsNullOrWhiteSpace(value))
                            {
                                // A newly chosen path goes to the front of the list so the
                                // combobox can show it as a selectable item; a path already listed
                                // is not added twice.
                                if (!this.installationCandidats.Contains(value))
                                {
                                    this.installationCandidats.Insert(0, value);
                                }

                                // Re-enters this setter with a real path, which takes the else
                                // branch; blockRecursion is still true here, so an ellipsis pushed
                                // back by the binding in the meantime is dropped.
                                this.Executable = value;
                            }
                            else
                            {
                                // Dialog cancelled or empty: raising the change makes bindings
                                // read the unchanged executable again, so the combobox moves off
                                // the ellipsis entry.
                                this.OnOptionPropertyChanged("Executable");
                            }

                            this.blockRecursion = false;
                        }
                    }
                    else
                    {
                        // The root folder follows the executable's directory, e.g.
                        // C:\Tools\ImageJ.exe gives C:\Tools; this goes through the RootFolder
                        // setter and raises its change too.
                        this.RootFolder = Path.GetDirectoryName(value);
                        ImageJCaller.Executable = value;
                        this.OnOptionPropertyChanged("Executable");
                        // The offered functions depend on the installation, so the function tree
                        // is invalidated after each new executable.
                        ImageJExtensionBase.InvalidateFunctionTree();
                    }
                }

                // Runs on every set, including unchanged values and cancelled dialogs.
                this.UpdateMessages();
            }
        }

        /// <summary>
        /// Gets the installation message.
        /// It shows various warnings, if the selected installation is invalid.
        /// </summary>
        public string InstallationMessage
        {
            get
            {
                return this.installationMessage;
            }

            private set
            {
                if (this.installationMessage != value)
                {
                    this.installationMessage = value;
                    this.OnThisPropertyChanged("InstallationMessage");
                }
            }
        }

        /// <summary>
        /// Gets all known imageJ installations.
        /// </summary>
        public ObservableCollection<string> Installations
        {
            get
            {
                if (this.installationCandidats == null)
                {
                    // Each discovered tuple contributes only its second item, the path shown in
                    // the list.
                    List<Tuple<string, string, DateTime>> candiatesRaw = ImageJCaller.FindImageJInstallation();

                    this.installationCandidats = new ObservableCollection<string>();
                    foreach (Tuple<string, string, DateTime> candidat in candiatesRaw)
                    {
                        this.installationCandidats.Add(candidat.Item2);
                    }

                    // A configured executable that discovery did not return is put at the top so
                    // the current selection stays visible.
                    if (!string.IsNullOrWhiteSpace(this.Executable))
                    {
                        if (!this.installationCandidats.Contains(ImageJCaller.Executable))
                        {
                            this.installationCandidats.Insert(0, ImageJCaller.Executable);
                        }
                    }

                    // The ellipsis always stays last; selecting it routes through the Executable
                    // setter to the file dialog.
                    this.installationCandidats.Add(Elipsis);
                }

                return this.installationCandidats;
            }
        }

        /// <summary>
        /// Gets the preferred format for ImageJ input images.
        /// </summary>
        public ComboboxEnumAdapter<ImagejPreferredFormat> PreferredFormat
        {
            get
            {
                return this.preferredFormat;
            }
        }

        /// <summary>
        /// Gets the conversion strategy to be used when an image has to be converted to TIFF or OME-TIFF.
        /// </summary>
        public ComboboxEnumAdapter<ImagejConversionStrategy> ConversionStrategy
        {
            get
            {
                return this.conversionStrategy;
            }
        }

        /// <summary>
        /// Gets the combo box adapter representing the HasInput boolean.
        /// </summary>
        public ComboboxBoolAdapter HasInput
        {
            get
            {
                return this.hasInput;
            }
        }

        /// <summary>
        /// Gets the combo box adapter representing the HasOutput boolean.
        /// </summary>
        public ComboboxBoolAdapter HasOutput
        {
            get;
            private set;
        }
        #endregion

        #region private methods

        /// <summary>
        /// Updates all dynamic messages
        /// </summary>
        private void UpdateMessages()
        {
            string newInstallationMessage = string.Empty;
            // IsInstallationOk checks the root folder and executable held by ImageJCaller and may
            // write a warning into the ref string; only that message is used here, not a return
            // value.
            ImageJCaller.IsInstallationOk(
                ImageJCaller.RootFolder,
                ImageJCaller.Executable,
                ref newInstallationMessage);

            if (newInstallationMessage != this.InstallationMessage)
            {
                this.InstallationMessage = newInstallationMessage;
                this.RaisePropertyChanged("InstallationMessage");
            }
        }

        /// <summary>
        /// Shows a File selection dialog and returns the selected file.
        /// </summary>
        /// <returns>selected file</returns>
        private string ShowFileSelect()
        {
            // The dialog opens in the current root folder with the current executable's file name
            // preselected, and lists only .exe files.
            OpenFileDialog dlg = new OpenFileDialog
                                     {
                                         InitialDirectory = this.RootFolder,
                                         Multiselect = false,
                                         FileName = Path.GetFileName(this.Executable),
                                         Filter = "Executable (*.exe)|*.exe"
                                     };

            // Process open file dialog box results
            if (dlg.ShowDialog() == true)
            {
                // ShowDialog returns a nullable bool, so comparing with true treats null like
                // cancel; on cancel the method returns null, which the Executable setter treats as
                // no selection.
                return dlg.FileName;
            }

            return null;
        }

        #endregion
    }
}
