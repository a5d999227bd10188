/*
 * Binds the OME-TIFF export settings to the settings screen. Each public property reads or writes
 * a field of the OmeTiffExportSettings held by the wrapped OmeTiffExport function, then raises a
 * change notification under its own name. The constructor stores that function, marks it as having
 * a view model, derives the prefix from the current image and registers the reset command. The
 * prefix is derived from the image again whenever the image changes or the parameters are reset,
 * so a prefix the user typed is overwritten. The folder and prefix fields are collapsed when the
 * function runs in a batch context.
 */
using System.Windows;
using System.Windows.Input;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.ViewModels
{
    /// <summary>
    /// View model for the tif (OME tiff) file export settings.
    /// </summary>
    [DataContextEntry("OmeTiffExportViewModel")]
    public sealed class OmeTiffExportViewModel : ExportBaseSettingsViewModel<OmeTiffExport>, IBatchableFunctionViewModel
    {
        #region Construction

        /// <summary>
        /// The function is stored first because the batch-context properties read this field. The
        /// reset command is registered with a predicate that always allows it.
        /// </summary>
        public OmeTiffExportViewModel(FunctionViewModel functionViewModel)
            : base(functionViewModel)
        {
            this.omeTiffExport = Function;
            omeTiffExport.SetHasViewModel();

            OnNewImageDocument();

            CommandSink.RegisterCommand(ResetToDefaultSettingsCommand, param => true, param => Reset());           
        }

        /// <summary>
        /// Gets its function view model from CreateBatchFunctionViewModel and otherwise sets up
        /// exactly as the main constructor.
        /// </summary>
        public OmeTiffExportViewModel()
            : this(FunctionViewModel.CreateBatchFunctionViewModel())
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// One static command is shared by every instance; each instance's CommandSink maps it to
        /// that instance's own Reset.
        /// </summary>
        private static RoutedCommand resetToDefaultSettingsCommand = new RoutedCommand();
        public static RoutedCommand  ResetToDefaultSettingsCommand
        {
            get { return resetToDefaultSettingsCommand; }
        }

        public bool DestinationFolderSelectionEnabled
        {
            get
            {
                return !this.omeTiffExport.IsOperatingInBatchContext;
            }
        }

        public Visibility DestinationFolderSelectionUIElementsVisibility
        {
            get
            {
                if (this.omeTiffExport.IsOperatingInBatchContext)
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
        }

        public PanOption Pan_Option
        {
            get
            {
                return this.OmeTiffExportSettings.Pan_Option;
            }
            set
            {
                this.OmeTiffExportSettings.Pan_Option = value;
                OnPropertyChanged("Pan_Option");
            }
        }

        public double Zoom
        {
            get
            {
                return this.OmeTiffExportSettings.Zoom;
            }
            set
            {
                // Rounds to the nearest whole percent and clamps to 0..100, so a value set here is
                // stored as a multiple of 0.01 between 0 and 1. For example, 0.456 gives 46.1,
                // cast to 46, stored as 0.46; 1.7 gives 170, clamped to 100, stored as 1.0; -0.3
                // gives -29.5, cast toward zero to -29, clamped to 0.
                int valueInPercent = (int)((value * 100.0) + 0.5);

                if (valueInPercent < 0) 
                    valueInPercent = 0;
                else if (valueInPercent > 100) 
                    valueInPercent = 100;

                this.OmeTiffExportSettings.Zoom = valueInPercent / 100.0;
                OnPropertyChanged("Zoom");
            }
        }

        public double MaxZoom
        {
            get
            {
                return 1.0;
            }
        }

        public double MinZoom
        {
            get
            {
                return 0.01;
            }
        }

        public string DestinationFolder
        {
            get
            {
                return this.OmeTiffExportSettings.DestinationFolder;
            }
            set
            {
                this.OmeTiffExportSettings.DestinationFolder = value;
                OnPropertyChanged("DestinationFolder");
            }
        }

        public bool BigTIFFFormat
        {
            get
            {
                return OmeTiffExportSettings.UseBIGTiffFormat;
            }
            set
            {
                OmeTiffExportSettings.UseBIGTiffFormat = value;
                OnPropertyChanged("BigTIFFFormat");
            }
        }

        public Visibility PrefixUIElementsVisibility
        {
            get
            {
                if (this.omeTiffExport.IsOperatingInBatchContext)
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
        }

        public string Prefix
        {
            get
            {
                return OmeTiffExportSettings.Prefix;
            }
            set
            {
                // The value is stored after NormalizePrefix, so the getter may return text that
                // differs from what was typed. The notification lets the box show the stored form.
                OmeTiffExportSettings.Prefix = NormalizePrefix(value);
                OnPropertyChanged("Prefix");
            }
        }

        #endregion

        #region Overrides

        protected override ExportBaseSettings ExportBaseSettings
        {
            get
            {
                return OmeTiffExportSettings;
            }
        }

        /// <summary>
        /// The base reset runs first and Reset second, so Reset's values are the ones left in
        /// place.
        /// </summary>
        public override void ResetFunctionParameters()
        {
            base.ResetFunctionParameters();
            Reset();
        }

        /// <summary>
        /// After the base handles the new image, the prefix is rebuilt from it.
        /// </summary>
        protected override void OnImageChanged()
        {
            base.OnImageChanged();
            OnNewImageDocument();
        }

        #endregion

        #region Private Helpers

        /// <summary>
        /// Returns null only when Function is null. The properties above use the result without a
        /// check.
        /// </summary>
        private OmeTiffExportSettings OmeTiffExportSettings
        {
            get
            {
                var omeTiffExport = Function;
                if (omeTiffExport == null)
                    return null;
                return omeTiffExport.OmeTiffExportSettings;
            }
        }

        private void OnNewImageDocument()
        {
            Prefix = GetDefaultPrefixFromImageDoc(this.Image);
        }

        /// <summary>
        /// Defaults are applied through the public setters so that each one raises its
        /// notification. The destination folder is set here even in a batch context.
        /// </summary>
        private void Reset()
        {
            // Note: Do not reset Image and ImageWriterOptions

            BigTIFFFormat = true;
            Zoom = 1.0;
            ProcessingModeBurnInAnnotationsEnabled = false;
            ProcessingModeRawEnabled = true;
            SubSetSelectionMode = SubSetSelectionMode.All;
            DestinationFolder = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.Images);
            Prefix = GetDefaultPrefixFromImageDoc(this.Image);
            ResetSubsetDefinition();
        }

        private readonly OmeTiffExport omeTiffExport;
        #endregion
    }
}
