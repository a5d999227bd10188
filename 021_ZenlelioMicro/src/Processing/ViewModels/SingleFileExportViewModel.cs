/*
 * Binds single-image export settings to the settings screen by reading and writing the
 * SingleFileExportSettings of the wrapped SingleFileExport, with a change notification for each
 * edit. On construction it lists the available image writers, keyed by Clsid with a display name,
 * and remembers a JPEG writer as the reset default. It then loads the writer options for the
 * stored encoder and derives the prefix from the image. Choosing a different encoder reloads
 * ImageWriterOptions, which in turn decides whether a ZIP archive can be offered. Reset restores
 * defaults and selects the JPEG writer again so that its options are fetched anew.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.ViewModels
{
    /// <summary>
    /// View model for `single image export` settings.
    /// </summary>
    [DataContextEntry("SingleFileExportViewModel")]
    public sealed class SingleFileExportViewModel : ExportBaseSettingsViewModel<SingleFileExport>, IBatchableFunctionViewModel
    {        
        #region Construction

        /// <summary>
        /// The function must be stored before UpdateImageWriters and UpdateImageWriterOptions,
        /// because both read this field. Writers are listed before the options for the stored Clsid
        /// are fetched.
        /// </summary>
        public SingleFileExportViewModel(FunctionViewModel functionViewModel)
            : base(functionViewModel)
        {
            singleFileExport = Function;
            // This instance is replaced by UpdateImageWritersInternal, which creates a new
            // dictionary sized to the writer list.
            imgageEncoders = new Dictionary<Guid, string>(6);

            singleFileExport.SetHasViewModel();

            UpdateImageWriters();
            UpdateImageWriterOptions();

            OnNewImageDocument();

            CommandSink.RegisterCommand(ResetToDefaultSettingsCommand, param => true, param => Reset());
        }

        public SingleFileExportViewModel()
            : this(FunctionViewModel.CreateBatchFunctionViewModel())
        {
        }

        #endregion

        #region Public Properties

        [NotNull]
        private static readonly RoutedCommand resetToDefaultSettingsCommand = new RoutedCommand();
        public static RoutedCommand ResetToDefaultSettingsCommand
        {
            get { return resetToDefaultSettingsCommand; }
        }

        public ExportImageWriterOptions ImageWriterOptions
        {
            get
            {
                return FileExportSettings.ImageWriterOptions;
            }
            set
            {                
                FileExportSettings.ImageWriterOptions = value;
                OnPropertyChanged("ImageWriterOptions");
                // CanCreateZipArchive is computed from ImageWriterOptions, so its bindings are
                // told to re-read whenever the options object is replaced.
                OnPropertyChanged("CanCreateZipArchive");
            }
        }

        public TileMode TilingMode
        {
            get
            {
                return FileExportSettings.TilingMode;
            }
            set
            {
                FileExportSettings.TilingMode = value;
                OnPropertyChanged("TilingMode");
            }
        }

        public RetileSettings RetilingSettings
        {
            get
            {
                return FileExportSettings.RetilingSettings;
            }
            set
            {
                FileExportSettings.RetilingSettings = value;
                OnPropertyChanged("RetilingSettings");
            }
        }

        public PanOption Pan_Option
        {
            get
            {
                return FileExportSettings.Pan_Option;
            }
            set
            {
                FileExportSettings.Pan_Option = value;
                OnPropertyChanged("Pan_Option");
            }
        }

        public double Zoom
        {
            get
            {
                return FileExportSettings.Zoom;
            }
            set
            {                
                // Rounds to the nearest whole percent and clamps to 0..100. For example, 0.333
                // gives 33.8, cast to 33, stored as 0.33; 0.994 gives 99.9, stored as 0.99; 2.0
                // gives 200, clamped, stored as 1.0.
                int valueInPercent = (int)((value * 100.0) + 0.5);

                if (valueInPercent < 0)
                    valueInPercent = 0;
                else if (valueInPercent > 100)
                    valueInPercent = 100;

                FileExportSettings.Zoom = valueInPercent / 100.0;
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

        public bool GenerateXMLFiles
        {
            get { return FileExportSettings.GenerateXMLFiles; }
            set 
            { 
                FileExportSettings.GenerateXMLFiles = value;
                OnPropertyChanged("GenerateXMLFiles");
            }
        }

        public IDictionary ImageEncoders
        {
            // Returns whichever dictionary the field holds at the moment. Because listing swaps in
            // a new instance, bindings only see it after the ImageEncoders notification.
            get { return imgageEncoders as IDictionary; }
        }

        public Guid ImageEncoderClsid
        {
            get
            {
                return this.FileExportSettings.ImageEncoderClsid;
            }

            set
            {
                // Only a real change reloads the writer options and notifies. Assigning the
                // current value does nothing, which is why Reset passes through Guid.Empty.
                if (FileExportSettings.ImageEncoderClsid != value)
                {
                    FileExportSettings.ImageEncoderClsid = value;
                    UpdateImageWriterOptions();
                    OnPropertyChanged("ImageEncoderClsid");
                }
            }
        }

        public string DestinationFolder
        {
            get
            {
                return this.FileExportSettings.DestinationFolder;
            }
            set
            {
                this.FileExportSettings.DestinationFolder = value;
                OnPropertyChanged("DestinationFolder");
            }
        }

        public bool DestinationFolderSelectionEnabled
        {
            get
            {
                return !this.singleFileExport.IsOperatingInBatchContext;
            }
        }

        public Visibility PrefixUIElementsVisibility
        {
            get
            {
                if (this.singleFileExport.IsOperatingInBatchContext)
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
        }

        public Visibility DestinationFolderSelectionUIElementsVisibility
        {
            get
            {
                if (this.singleFileExport.IsOperatingInBatchContext)
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
        }

        public string Prefix
        {
            get
            {
                return FileExportSettings.Prefix;
            }
            set
            {
                FileExportSettings.Prefix = NormalizePrefix(value);
                OnPropertyChanged("Prefix");
            }
        }

        public bool CreateSubFolder
        {
            get { return FileExportSettings.CreateSubFolder; }
            set
            {
                FileExportSettings.CreateSubFolder = value;
                OnPropertyChanged("CreateSubFolder");
            }
        }

        public bool GenerateZIPArchive
        {
            get { return FileExportSettings.CreateZipArchive; }
            set
            {
                FileExportSettings.CreateZipArchive = value;
                OnPropertyChanged("GenerateZIPArchive");
            }
        }

        public bool CanCreateZipArchive
        {
            get
            {
                // do hide create zip archive checkbox when BigTiff is slected
                if (ImageWriterOptions is ExportImageWriterOptionsBigTiff) // BigTiff selected 
                    return false;

                // Every other options type, and null, leaves the ZIP option available.
                return true;
            }
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Returns null only when Function is null. The properties use the result unchecked.
        /// </summary>
        private SingleFileExportSettings FileExportSettings
        {
            get
            {
                var singleFileExport = Function;
                if (singleFileExport == null)
                    return null;

                return singleFileExport.FileExportSettings;
            }
        }

        protected override ExportBaseSettings ExportBaseSettings
        {
            get
            {
                return FileExportSettings;
            }
        }

        public override void ResetFunctionParameters()
        {
            base.ResetFunctionParameters();
            Reset();
        }

        #region OnImageChanged

        protected override void OnImageChanged()
        {
            base.OnImageChanged();

            OnNewImageDocument();
        }

        #endregion

        #region Update

        protected override void Update()
        {            
            // The ROI selection state is set before base.Update runs.
            UpdateROISelectionEnabledState();            

            base.Update();
        }

        private void UpdateROISelectionEnabledState()
        {

            // ROI selection is turned off only when the image has valid bounds with SizeS above 1.
            // Otherwise it is on, including when there is no image or no bounds. For example,
            // SizeS 1 leaves it enabled and SizeS 5 disables it.
            if (Image != null && Image.Bounds != null && Image.Bounds.ValidS && Image.Bounds.SizeS > 1)
            {
                SubsetViewModel.ROISelectionEnabled = false;
            }
            else
            {
                SubsetViewModel.ROISelectionEnabled = true;
            }
        }

        #endregion

        #endregion

        #region Event Handler

        private void UpdateImageWriterOptions()
        {
            var singleFileExport2 = this.singleFileExport;

            // Options are fetched for the Clsid already stored in the settings. The setter used
            // here also notifies CanCreateZipArchive.
            ImageWriterOptions = singleFileExport2.GetOptionsForImageWriter(this.FileExportSettings.ImageEncoderClsid);
        }

        private void UpdateImageWriters()
        {
            // Clears the dictionary held at this point; UpdateImageWritersInternal then assigns a
            // new one. The notification afterwards makes bindings read that new dictionary.
            this.imgageEncoders.Clear();

            UpdateImageWritersInternal();

            OnPropertyChanged("ImageEncoders");
        }

        private void OnNewImageDocument()
        {
            Prefix = GetDefaultPrefixFromImageDoc(this.Image);
        }
        #endregion

        private void UpdateImageWritersInternal()
        {
            var singleFileExport2 = this.singleFileExport;

            var availableImageWriters = singleFileExport2.GetSingleFileImageWritersInfo();
            // Capacity follows the writer count. When GetSingleFileImageWritersInfo returns null,
            // the capacity is 0, the list stays empty and defaultImgWriter keeps its previous
            // value.
            imgageEncoders = new Dictionary<Guid, string>(availableImageWriters != null ? availableImageWriters.Count : 0);

            var builder = new StringBuilder();

            if (availableImageWriters != null)
            {
                foreach (var writerCLSID in availableImageWriters)
                {
                    // The display name is the FriendlyName alone when LongDisplayName is null or
                    // empty, and "LongDisplayName (FriendlyName)" otherwise; for example, "A" and
                    // "B" give "A (B)".
                    if (string.IsNullOrEmpty(writerCLSID.LongDisplayName))
                        builder.AppendFormat("{0}", writerCLSID.FriendlyName);
                    else
                        builder.AppendFormat("{0} ({1})", writerCLSID.LongDisplayName, writerCLSID.FriendlyName);

                    // Add throws if two writers share a Clsid. The builder is cleared so that the
                    // next name starts empty.
                    this.imgageEncoders.Add(writerCLSID.Clsid, builder.ToString());
                    builder.Clear();

                    // Matches JPEG or JPG anywhere in the FriendlyName, ignoring case. When
                    // several writers match, the last one in the list becomes the default.
                    if ((writerCLSID.FriendlyName.IndexOf("JPEG", StringComparison.OrdinalIgnoreCase) >= 0)
                        || (writerCLSID.FriendlyName.IndexOf("JPG", StringComparison.OrdinalIgnoreCase) >= 0))
                    {
                        defaultImgWriter = writerCLSID.Clsid;
                    }
                }
            }
        }

        private void Reset()
        {
            // Note: Do not reset Image and ImageWriterOptions

            if (defaultImgWriter != Guid.Empty)
            {
                if (ImageEncoderClsid != defaultImgWriter)
                {
                    ImageEncoderClsid = defaultImgWriter;
                }
                else
                {
                    // When the default is already selected, switching to Guid.Empty and back makes
                    // the setter see two changes. UpdateImageWriterOptions therefore runs again
                    // and ImageWriterOptions is reassigned from GetOptionsForImageWriter for the
                    // default writer.
                    ImageEncoderClsid = Guid.Empty;
                    ImageEncoderClsid = defaultImgWriter;
                }
            }

            // The remaining defaults are full zoom, no ZIP or XML, a subfolder, a prefix from the
            // image, a merged-channel image with display settings and burned-in annotations, and
            // no subset.
            Zoom = 1.0;
            GenerateZIPArchive = false;
            GenerateXMLFiles = false;
            CreateSubFolder = true;
            Prefix = GetDefaultPrefixFromImageDoc(this.Image);
            ProcessingModeWithDisplaySettingsEnabled = true;
            ProcessingModeRawEnabled = false;
            MultichannelMode_MergedChannelsImage = true;
            MultichannelMode_IndividualChannelsImages = false;
            ProcessingModeBurnInAnnotationsEnabled = true;
            SubSetSelectionMode = SubSetSelectionMode.All;
            // The folder is reset only outside a batch context.
            if (DestinationFolderSelectionEnabled)
            {
                DestinationFolder = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.Images);
            }
            ResetSubsetDefinition();
        }


        /// <summary>
        /// Maps Clsid to display name for the encoder list; it is replaced, not refilled, each time
        /// the writers are listed.
        /// </summary>
        private IDictionary<Guid, string> imgageEncoders;
        /// <summary>
        /// Holds the last JPEG writer seen while listing. Guid.Empty means none was found, and
        /// Reset then leaves the encoder alone.
        /// </summary>
        private Guid defaultImgWriter = Guid.Empty;

        [NotNull]
        private readonly SingleFileExport singleFileExport;
    }
}
