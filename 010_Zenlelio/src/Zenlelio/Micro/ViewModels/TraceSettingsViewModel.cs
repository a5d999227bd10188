/*
 * Exposes the diagnostic trace switches and the full-logging level as bindable bool properties for
 * a settings view. Every getter reads straight from the static TraceSettings store or from
 * Log4NetWrapperBase. Every setter writes there and then raises PropertyChanged, so the viewmodel
 * holds no state of its own. All instances therefore share the same values, but a change made
 * through one instance notifies only that instance's bindings.
 */
namespace Zenlelio.Micro.ViewModels
{
    using Diagnostics;
    using Reflection;
    
    [DataContextEntry("TraceSettingsViewModel")]
    public class TraceSettingsViewModel : BindableObject
    {
        /// <summary>
        /// The constructor has nothing to set up, because every value is read from the static
        /// stores at the moment a binding asks for it.
        /// </summary>
        public TraceSettingsViewModel()
        {
        }

        /// <summary>
        /// These setters raise PropertyChanged on every assignment, even when the value does not
        /// change, because nothing compares the new value with the stored one first.
        /// </summary>
        public bool Measurement
        {
            get { return TraceSettings.Measurement;  }
            set
            {
                TraceSettings.Measurement = value;
                OnPropertyChanged("Measurement");
            }
        }

        
        public bool UIElementFromSource
        {
            get { return TraceSettings.UIElementFromSource; }
            set
            {
                TraceSettings.UIElementFromSource = value;
                OnPropertyChanged("UIElementFromSource");
            }
        }

        public bool GraphicElementRendering
        {
            get { return TraceSettings.GraphicElementRendering; }
            set
            {
                TraceSettings.GraphicElementRendering = value;
                OnPropertyChanged("GraphicElementRendering");
            }
        }

        public bool CopyBitmap
        {
            get { return TraceSettings.CopyBitmap; }
            set
            {
                TraceSettings.CopyBitmap = value;
                OnPropertyChanged("CopyBitmap");

            }
        }

        public bool CopyPixels
        {
            get { return TraceSettings.CopyPixels; }
            set
            {
                TraceSettings.CopyPixels = value;
                OnPropertyChanged("CopyPixels");
            }
        }

        public bool LoadPixelData
        {
            get { return TraceSettings.LoadPixelData; }
            set
            {
                TraceSettings.LoadPixelData = value;
                OnPropertyChanged("LoadPixelData");
            }
        }

        public bool GetSubset
        {
            get { return TraceSettings.GetSubset; }
            set
            {
                TraceSettings.GetSubset = value;
                OnPropertyChanged("GetSubset");
            }
        }

        public bool SavePixelData
        {
            get { return TraceSettings.SavePixelData; }
            set
            {
                TraceSettings.SavePixelData = value;
                OnPropertyChanged("SavePixelData");
            }
        }

        public bool MemoryAllocation
        {
            get { return TraceSettings.MemoryAllocation; }
            set
            {
                TraceSettings.MemoryAllocation = value;
                OnPropertyChanged("MemoryAllocation");
            }
        }

        public bool ImageProcessing
        {
            get { return TraceSettings.ImageProcessing; }
            set
            {
                TraceSettings.ImageProcessing = value;
                OnPropertyChanged("ImageProcessing");
            }
        }

        public bool CommandExecution
        {
            get { return TraceSettings.CommandExecution; }
            set
            {
                TraceSettings.CommandExecution = value;
                OnPropertyChanged("CommandExecution");
            }
        }

        public bool Localization
        {
            get
            {
                return TraceSettings.Localization;
            }

            set
            {
                TraceSettings.Localization = value;
                OnPropertyChanged("Localization");
            }
        }

        /// <summary>
        /// This flag lives on Log4NetWrapperBase rather than TraceSettings, so it switches the
        /// logging level instead of a trace category. The getter always shows the value that class
        /// holds now, even if it was changed elsewhere. Bindings, however, refresh only when this
        /// setter runs.
        /// </summary>
        public bool IsFullLoggingEnabled
        {
            get
            {
                return Log4NetWrapperBase.IsFullLoggingLevelEnabled;
            }

            set
            {
                Log4NetWrapperBase.IsFullLoggingLevelEnabled = value;
                OnPropertyChanged("IsFullLoggingEnabled");
            }
        }
    }
}
