#region Using Directives

using Zenlelio.Micro.Interfaces;

#endregion
namespace Zenlelio.Micro.Diagnostics
{
    /// <summary>
    /// Represents a utility class containing flags for additional tracings. Used for services only.
    /// </summary>
    public static class TraceSettings
    {
        #region Fields

        /// <summary>
        /// All flags live under this one settings section; the key of each flag is its property
        /// name, so renaming a property orphans the stored value and it reads back as false.
        /// </summary>
        private const string Section = "TraceSettings";
        private static bool uiElementFromSource;
        private static bool graphicElementRendering;
        private static bool copyBitmap;
        private static bool loadPixelData;
        private static bool savePixelData;
        private static bool copyPixels;
        private static bool memoryAllocation;
        private static bool localization;
        private static bool commandExecution;
        private static bool imageProcessing;
        private static bool getSubset;
        private static bool measurement;

        #endregion

        #region Public

        /// <summary>
        ///  Gets or sets a value indicating whether all objects the application references are registered or not.
        /// </summary>
        /// <remarks>
        ///   <para>
        ///      Default: false
        ///   </para>
        ///   <para>
        ///      Usage: used for all applications that reference the GraphicObject class.
        ///   </para>
        /// </remarks>
        public static bool UIElementFromSource
        {
            get
            {
                return uiElementFromSource;
            }
            set
            {
                uiElementFromSource = value;
            }
        }

        /// <summary>
        ///    Gets or sets a value indicating whether each measurements object is stored with the document or not.
        /// </summary>
        /// <remarks>
        ///   <para>
        ///     Default: false
        ///   </para>
        ///   <para>
        ///     Usage: used for all applications that use the MeasurementItemManager.
        ///   </para>
        /// </remarks>
        public static bool Measurement
        {
            get
            {
                return measurement;
            }
            set
            {
                measurement = value;
            }
        }

        /// <summary>
        ///   Gets or sets a value indicating whether the IGraphicObject ownerBitmap is stored on every element of the image or not.
        /// </summary>
        public static bool GraphicElementRendering
        {
            get
            {
                return graphicElementRendering;
            }
            set
            {
                graphicElementRendering = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether all objects the application has copied are notified or not.
        /// </summary>
        public static bool CopyBitmap
        {
            get
            {
                return copyBitmap;
            }
            set
            {
                copyBitmap = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether all objects the application references are registered or not.
        /// </summary>
        public static bool CopyPixels
        {
            get
            {
                return copyPixels;
            }
            set
            {
                copyPixels = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether all objects the application gathers pixel data or not.
        /// </summary>
        public static bool LoadPixelData
        {
            get
            {
                return loadPixelData;
            }
            set
            {
                loadPixelData = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether all objects the application gathers subsets via the scheduler or not.
        /// </summary>
        public static bool GetSubset
        {
            get
            {
                return getSubset;
            }
            set
            {
                getSubset = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether all objects the application executes commands or not.
        /// </summary>
        public static bool CommandExecution
        {
            get
            {
                return commandExecution;
            }
            set
            {
                commandExecution = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether all objects the application saves pixel data or not.
        /// </summary>
        public static bool SavePixelData
        {
            get
            {
                return savePixelData;
            }
            set
            {
                savePixelData = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether all objects the application allocates memory or not.
        /// </summary>
        public static bool MemoryAllocation
        {
            get
            {
                return memoryAllocation;
            }
            set
            {
                memoryAllocation = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether all objects the application requests localized strings or not.
        /// </summary>
        public static bool Localization
        {
            get
            {
                return localization;
            }
            set
            {
                localization = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether all image processing functions impute their functionality or not.
        /// </summary>
        public static bool ImageProcessing
        {
            get
            {
                return imageProcessing;
            }
            set
            {
                imageProcessing = value;
            }
        }

        /// <summary>
        /// Saves the class using a file
        /// </summary>
        public static void Save()
        {
            // Writes every flag to the shared settings instance; whether and when this reaches a
            // file is up to that instance.
            var documentSettings = InitializationSettings.Instance;
            documentSettings.SetValue(Section, nameof(GraphicElementRendering), GraphicElementRendering);
            documentSettings.SetValue(Section, nameof(UIElementFromSource), UIElementFromSource);
            documentSettings.SetValue(Section, nameof(CopyBitmap), CopyBitmap);
            documentSettings.SetValue(Section, nameof(CopyPixels), CopyPixels);
            documentSettings.SetValue(Section, nameof(LoadPixelData), LoadPixelData);
            documentSettings.SetValue(Section, nameof(SavePixelData), SavePixelData);
            documentSettings.SetValue(Section, nameof(MemoryAllocation), MemoryAllocation);
            documentSettings.SetValue(Section, nameof(Localization), Localization);
            documentSettings.SetValue(Section, nameof(CommandExecution), CommandExecution);
            documentSettings.SetValue(Section, nameof(ImageProcessing), ImageProcessing);
            documentSettings.SetValue(Section, nameof(GetSubset), GetSubset);
            documentSettings.SetValue(Section, nameof(Measurement), Measurement);
        }

        /// <summary>
        /// Loads the class from a file
        /// </summary>
        public static void Load()
        {
            // Any flag missing from the settings falls back to false, so a fresh installation runs
            // with all extra tracing off.
            var documentSettings = InitializationSettings.Instance;
            // The order of these reads does not matter; each property only assigns its backing
            // field and none depends on another.
            GraphicElementRendering = documentSettings.GetValue(Section, nameof(GraphicElementRendering), false);
            UIElementFromSource = documentSettings.GetValue(Section, nameof(UIElementFromSource), false);
            CopyBitmap = documentSettings.GetValue(Section, nameof(CopyBitmap), false);
            CopyPixels = documentSettings.GetValue(Section, nameof(CopyPixels), false);
            LoadPixelData = documentSettings.GetValue(Section, nameof(LoadPixelData), false);
            SavePixelData = documentSettings.GetValue(Section, nameof(SavePixelData), false);
            MemoryAllocation = documentSettings.GetValue(Section, nameof(MemoryAllocation), false);
            Localization = documentSettings.GetValue(Section, nameof(Localization), false);
            CommandExecution = documentSettings.GetValue(Section, nameof(CommandExecution), false);
            ImageProcessing = documentSettings.GetValue(Section, nameof(ImageProcessing), false);
            GetSubset = documentSettings.GetValue(Section, nameof(GetSubset), false);
            Measurement = documentSettings.GetValue(Section, nameof(Measurement), false);
        }
        #endregion
    }
}
