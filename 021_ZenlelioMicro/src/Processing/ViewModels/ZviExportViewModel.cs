/*
 * Binds the ZVI export settings, which are only a destination folder and a prefix, to the settings
 * screen through the ZviExportSettings of the wrapped ZviExport function. This class derives from
 * ExportBaseViewModel and keeps its own CommandSink. It forwards both ICommandSink calls to that
 * sink, so the reset command registered in the constructor is found when the screen routes it. The
 * prefix is rebuilt from the image on construction, on image change and on reset.
 */
using System.Windows;
using System.Windows.Input;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Resources;
using Zenlelio.Micro.Processing.Controls;

namespace Zenlelio.Micro.Processing.ViewModels
{
    /// <summary>
    /// View model for the zvi (AxioVision Image) file export settings.
    /// </summary>
    [DataContextEntry("ZviExportViewModel")]
    public sealed class ZviExportViewModel : ExportBaseViewModel<ZviExport>, IBatchableFunctionViewModel, ICommandSink
    {
        #region Construction
        public ZviExportViewModel(FunctionViewModel functionViewModel)
            : base(functionViewModel)
        {
            // The commandSink field initializer has already run before this body, so registering
            // here is valid even ahead of storing the function.
            CommandSink.RegisterCommand(ResetToDefaultSettingsCommand, param => true, param => Reset());

            this.zviExport = Function;
            zviExport.SetHasViewModel();

            // This must follow the assignment above, because Prefix goes through
            // ZviExportSettings, which dereferences zviExport.
            OnNewImageDocument();
        }
        public ZviExportViewModel()
            : this(FunctionViewModel.CreateBatchFunctionViewModel())
        {
        }
        #endregion

        #region Public Properties
        private static RoutedCommand resetToDefaultSettingsCommand = new RoutedCommand();
        public static RoutedCommand ResetToDefaultSettingsCommand
        {
            get { return resetToDefaultSettingsCommand; }
        }

        public bool DestinationFolderSelectionEnabled
        {
            get
            {
                return !this.zviExport.IsOperatingInBatchContext;
            }
        }

        public string Prefix
        {
            get
            {
                return this.ZviExportSettings.Prefix;
            }
            set
            {
                this.ZviExportSettings.Prefix = NormalizePrefix(value);
                OnPropertyChanged("Prefix");
            }
        }

        public string DestinationFolder
        {
            get
            {
                return this.ZviExportSettings.DestinationFolder;
            }
            set
            {
                this.ZviExportSettings.DestinationFolder = value;
                OnPropertyChanged("DestinationFolder");
            }
        }

        public Visibility PrefixUIElementsVisibility
        {
            get
            {
                if (this.zviExport.IsOperatingInBatchContext)
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Has no null check, so it requires zviExport to be set; the constructor sets it before
        /// any prefix or folder access.
        /// </summary>
        private ZviExportSettings ZviExportSettings
        {
            get
            {
                return zviExport.ZviExportSettings;
            }
        }

        public override void ResetFunctionParameters()
        {
            base.ResetFunctionParameters();
            // The base reset runs first, so the folder and prefix set by Reset are the ones that
            // remain.
            Reset();
        }

        protected override void OnImageChanged()
        {
            base.OnImageChanged();
            OnNewImageDocument();
        }
        #endregion

        #region Private Helpers

        private void Reset()
        {
            // Note: Do not reset Image
            if (DestinationFolderSelectionEnabled == true)
            {
                // The folder is reset only outside a batch context; the prefix is always derived
                // again.
                DestinationFolder = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.Images);
            }
            Prefix = GetDefaultPrefixFromImageDoc(this.Image);
        }

        private void OnNewImageDocument()
        {
            Prefix = GetDefaultPrefixFromImageDoc(this.Image);
        }

        private CommandSink CommandSink
        {
            get { return this.commandSink; }
        }

        public bool CanExecuteCommand(ICommand command, object parameter, out bool handled)
        {
            // Forwards to the private sink; handled tells the caller whether the sink recognised
            // the command.
            return this.commandSink.CanExecuteCommand(command, parameter, out handled);
        }

        public void ExecuteCommand(ICommand command, object parameter, out bool handled)
        {
            this.commandSink.ExecuteCommand(command, parameter, out handled);
        }

        private readonly ZviExport zviExport;
        /// <summary>
        /// Field initializers run before the base constructor and the constructor body, so this
        /// sink exists when the constructor registers the command.
        /// </summary>
        private readonly CommandSink commandSink = new CommandSink();
        #endregion
    }
}
