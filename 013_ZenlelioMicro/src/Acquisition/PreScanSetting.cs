/*
 * Holds the tissue-detection parameters (grey-level thresholds, image borders, shape limits,
 * dilation distances and two marker positions) as a document that can be edited with change
 * notification, compared, copied, cloned, logged and stored as XML. Threshold and border setters
 * raise PropertyChanged on every assignment, while loading and Clone write the backing fields
 * directly and raise nothing. OpenCore and SaveCore route file access through the IXPersistable
 * LoadFromXml and SaveToXml pair, and CanSaveAsCore accepts only names ending in the .cztd
 * extension. SortAdapter.Setup takes an instance and reads its borders and marker values while
 * scoring image regions.
 */
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using System.ComponentModel;
using System.Text;
using System.IO;
using System;

namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    /// Class holds the access interface between the PreScanSetting dialog and its listener as well between Acquisitionjob and TissueDetector um model settings in memory from file.
    /// It includes the file type descriptor and the file reader and writer
    /// </summary>
    public class PreScanSetting : DocumentBase, IXPersistable, ICloneable, INotifyPropertyChanged
    {
        /// <summary>
        /// current version of binary serialization until 1.3.0 this version was not written into the settings file.
        /// </summary>
        public const string CurrVersion = "1.3.0";
        /// <summary>
        /// One logger shared by all instances; LogData asks it for IsDebugEnabled before building
        /// any text, so the settings dump costs nothing when debug output is off.
        /// </summary>
        private static readonly ILog2 log =
          Log4NetWrapper.GetLogger(typeof(PreScanSetting));

        #region feature extraction variables
        private bool automaticHighLevelSample = false;
        /// <summary>
        /// Borders are pixel widths trimmed from the overview image: SortAdapter adds BorderLeft
        /// and BorderTop to the origin and subtracts BorderRight and BorderBottom from the image
        /// size to get the area it scores regions against.
        /// </summary>
        private int borderRight = 0;
        private int borderTop = 0;
        private int borderBottom = 0;
        /// <summary>
        /// Held only in memory: no XML element, SetupFrom, Clone or Equals touches it, so it keeps
        /// whatever CurrentPipetteMode last set on this very instance.
        /// </summary>
        private PipetteMode pipetteMode;
        #endregion 

        #region TD settings
        /// <summary>
        /// The format version will be written together with the settings.
        /// </summary>
        private string version = CurrVersion;

        /// <summary>
        /// The lightlevel of glass background without tissue in the center of the field araound 800um.
        /// </summary>
        private int minGreyLevelGlass = 3050;
        /// <summary>
        /// the maximum grey level of the dark background of the image, some pixel can exceed from the dark camera pixel noise 
        /// but only few ones
        /// </summary>
        private int maxGreyLevelBlack = 1050;

        /// <summary>
        /// the maximum grey level of glass on waferfree glass slides.
        /// </summary>
        private int maxGreyLevelGlass = 3550;

        /// <summary>
        /// the lowest grey level of a coloured tissue spot. Mainly DAB Hamatoxylin and Eosin(HE) stainings.
        /// This parameter is ignored, if automaticHighLevelSample is "true"
        /// </summary>
        private int highLevelSample = 3050;

        /// <summary>
        /// This value could be calculated. It is the height of the biggest coverslip in pixels from horizontal edge on the left.
        /// Between 0 and 16384(for 40x-Mag scans). This value shifts the ROI defintion.
        /// </summary>
        private int borderLeft = 10;
        /// <summary>
        /// Default 8.0; it is persisted, copied and compared like the other shape values, but
        /// SortAdapter's scoring does not read it.
        /// </summary>
        private double maxElongation = 8.0;
        /// <summary>
        /// (x[µm]*y[µm]/µm²*mag*mag*magTV) the minimum size of a region that should be detected.
        /// </summary>
        private double minRegionSize = 3.25;
        /// <summary>
        /// how much more intensity has least elongated points than threshold.
        /// </summary>
        private double overThePeakFactor = 2.5;
        /// <summary>
        /// Binary closing to gap region, when there are small airbubbles in the mounting medium
        /// </summary>
        private int airBorderDilate = 10;
        /// <summary>
        /// Binary closing distance to gap region, when there is distant region should be detected in more than one region i.e. TMA cores
        /// </summary>
        private int tissueRegionDilation = 600;
        /// <summary>
        /// the filename of the settings.
        /// </summary>
        private string settingsFileName = "PreScanSettings_Default.xml";

        /// <summary>
        /// All four marker values start at -1; SortAdapter treats a negative X or a width of 0 or
        /// less as no marker and scores every region 0 for marker overlap until real values are
        /// set.
        /// </summary>
        private int markerposX = -1;
        private int markerposY1 = -1;
        private int markerposY2 = -1;
        private int markerWidth = -1;

        /// <summary>
        /// Fields keep their initializer defaults; Clone builds its copy through this constructor
        /// and then overwrites the fields.
        /// </summary>
        public PreScanSetting()
            : base("PreScanSetting")
        {
        }

        /// <param name="displayName"></param>
        public PreScanSetting(string displayName)
            : base("PreScanSetting")
        {
            // The base still receives the fixed type name; only Name carries the caller's text.
            this.Name = displayName;
        }

        /// <summary>
        /// Gets/sets filename
        /// </summary>
        public string SettingsFileName
        {
            // Plain field access without OnPropertyChanged; the file name is not written to XML or
            // compared by Equals.
            get { return this.settingsFileName; }
            set { this.settingsFileName = value; }        
        }

        /// <summary>
        /// Gets version
        /// </summary>
        public string Version
        {
            // Read-only: it starts at CurrVersion and changes only when LoadFromXml reads a
            // Version element or Clone copies it.
            get { return version; }
        }
        /// <summary>
        /// Gets/sets level
        /// </summary>
        public int MinGreyLevelGlass
        {
            get { return minGreyLevelGlass; }
            set 
            {
                minGreyLevelGlass = value;
                // Raised on every assignment, even when the value is the same, so a SetupFrom call
                // notifies listeners once per copied property whether or not anything changed.
                OnPropertyChanged("MinGreyLevelGlass");
            }
        }
        /// <summary>
        /// Gets/sets level
        /// </summary>
        public int MaxGreyLevelBlack
        {
            get { return maxGreyLevelBlack; }
            set 
            {
                maxGreyLevelBlack = value;
                OnPropertyChanged("MaxGreyLevelBlack");
            }
        }

        /// <summary>
        /// Gets/sets level
        /// </summary>
        public int MaxGreyLevelGlass
        {
            get { return maxGreyLevelGlass; }
            set 
            {
                maxGreyLevelGlass = value;
                OnPropertyChanged("MaxGreyLevelGlass");
            }
        }
        /// <summary>
        /// Gets/sets level
        /// </summary>
        public int HighLevelSample
        {
            get { return highLevelSample; }
            set 
            {
                highLevelSample = value;
                OnPropertyChanged("HighLevelSample");
            }
        }
        /// <summary>
        /// Gets/sets flag
        /// </summary>
        public bool AutomaticHighLevelSample
        {
            get { return automaticHighLevelSample; }
            set 
            {
                automaticHighLevelSample = value;
                OnPropertyChanged("AutomaticHighLevelSample");
            }
        }
        /// <summary>
        /// Gets/sets #pixel
        /// </summary>
        public int BorderRight
        {
            get { return borderRight; }
            set 
            {
                borderRight = value;
                OnPropertyChanged("BorderRight");
            }
        }
        /// <summary>
        /// Gets/sets #pixel
        /// </summary>
        public int BorderTop
        {
            get { return borderTop; }
            set 
            {
                borderTop = value;
                OnPropertyChanged("BorderTop");
            }
        }
        /// <summary>
        /// Gets/sets #pixel
        /// </summary>
        public int BorderLeft
        {
            get { return borderLeft; }
            set 
            {
                // The only border with a non-zero default (10); SortAdapter widens it by up to 100
                // more pixels (half of BorderLeft) for its centre and shape limits and up to 120
                // more for its border test, so BorderLeft 100 gives 150 and 200.
                borderLeft = value;
                OnPropertyChanged("BorderLeft");
            }
        }
        /// <summary>
        /// Gets/sets #pixel
        /// </summary>
        public int BorderBottom
        {
            get { return borderBottom; }
            set 
            {
                borderBottom = value;
                OnPropertyChanged("BorderBottom");
            }
        }
        /// <summary>
        /// Gets/sets #pixel
        /// </summary>
        public double MaxElongation
        {
            get { return maxElongation; }
            set 
            {
                maxElongation = value;
                OnPropertyChanged("MaxElongation");
            }
        }
        /// <summary>
        /// Gets/sets value of minimum region size
        /// </summary>
        public double MinRegionSize
        {
            get { return minRegionSize; }
            set 
            {
                minRegionSize = value;
                OnPropertyChanged("MinRegionSize");
            } 
        }
        
        /// <summary>
        /// Gets/sets level
        /// </summary>
        public double OverThePeakFactor
        {
            get { return overThePeakFactor; }
            set 
            {
                overThePeakFactor = value;
                OnPropertyChanged("OverThePeakFactor");
            } 
        }
        /// <summary>
        /// Gets/sets #pixel
        /// </summary>
        public int AirBorderDilate
        {
            get { return airBorderDilate; }
            set 
            {
                airBorderDilate = value;
                OnPropertyChanged("AirBorderDilate");
            } 
        }

        public int TissueRegionDilation
        {
            get { return tissueRegionDilation; }
            set
            {
                tissueRegionDilation = value;
                OnPropertyChanged("TissueRegionDilation");
            }
        }

        public int MarkerX
        {
            // The four marker accessors write their fields without OnPropertyChanged, so bound
            // listeners are not told about marker changes. MarkerX is the shared X of both marker
            // points; SortAdapter pairs it with MarkerY1 and MarkerY2.
            get { return markerposX; }
            set { markerposX = value; }
        }

        public int MarkerY1
        {
            get { return markerposY1; }
            set { markerposY1 = value; }
        }

        public int MarkerY2
        {
            get { return markerposY2; }
            set { markerposY2 = value; }
        }

        public int MarkerWidth
        {
            // SortAdapter uses the width both as the distance scale of the marker score and, as 4
            // × width², as the largest area a marker region may have: width 40 allows 6400 pixels.
            get { return markerWidth; }
            set { markerWidth = value; }
        }

        public PipetteMode CurrentPipetteMode
        {
            get { return pipetteMode; }
            set { pipetteMode = value; }
        }
        /// <summary>
        /// Checks if the settings are equals
        /// </summary>
        /// <param name="other">other settings</param>
        /// <returns>if the values are equal to another settings</returns>
        public bool Equals(PreScanSetting other)
        {
            // other must not be null. Double fields are compared with exact ==, so 2.5 and
            // 2.5000001 count as different; a Clone of this instance compares equal because it
            // copies every field tested here.
            bool isEqual = false;

            if (                this.MinGreyLevelGlass == other.MinGreyLevelGlass
                && this.MaxGreyLevelBlack == other.MaxGreyLevelBlack
                && this.MaxGreyLevelGlass == other.MaxGreyLevelGlass
                && this.AutomaticHighLevelSample == other.AutomaticHighLevelSample
                && this.HighLevelSample == other.HighLevelSample
                && this.BorderRight == other.BorderRight
                && this.BorderTop == other.BorderTop
                && this.BorderLeft == other.BorderLeft
                && this.BorderBottom == other.BorderBottom
                && this.MaxElongation == other.MaxElongation
                && this.MinRegionSize == other.MinRegionSize
                && this.OverThePeakFactor == other.OverThePeakFactor
                && this.AirBorderDilate == other.AirBorderDilate
                && this.TissueRegionDilation == other.TissueRegionDilation
                && !(this.Version != other.Version)
                && this.markerposX == other.markerposX
                && this.markerposY1 == other.markerposY1
                && this.markerposY2 == other.markerposY2
                && this.markerWidth == other.markerWidth)
             {
                 isEqual = true;
             }

            return isEqual;
        }
        /// <summary>
        /// copies all settings from another instance.
        /// </summary>
        /// <param name="other">other class</param>
        public void SetupFrom(PreScanSetting other)
        {
           
                // Thresholds, borders and shape factors go through the setters, so each raises
                // PropertyChanged; Version stays as it is.
                this.MinGreyLevelGlass = other.MinGreyLevelGlass;
                this.MaxGreyLevelBlack = other.MaxGreyLevelBlack;
                this.MaxGreyLevelGlass = other.MaxGreyLevelGlass;
                this.AutomaticHighLevelSample = other.AutomaticHighLevelSample;
                this.HighLevelSample = other.HighLevelSample;
                this.BorderRight = other.BorderRight;
                this.BorderTop = other.BorderTop;
                this.BorderLeft = other.BorderLeft;
                this.BorderBottom = other.BorderBottom;
                this.MaxElongation = other.MaxElongation;
                this.MinRegionSize = other.MinRegionSize;
                this.OverThePeakFactor = other.OverThePeakFactor;
                this.AirBorderDilate = other.AirBorderDilate;
                this.TissueRegionDilation = other.TissueRegionDilation;
                // Marker values are copied into the fields directly and raise no notification.
                this.markerposX = other.markerposX;
                this.markerposY1 = other.markerposY1;
                this.markerposY2 = other.markerposY2;
                this.markerWidth = other.markerWidth;

        }
        /// <summary>
        /// Prints al settings out using the logger
        /// </summary>
        public void LogData()
        {
            // only for debug purposes
            if (log.IsDebugEnabled)
            {
                // 1024 characters are preallocated for the whole dump, which goes out as a single
                // debug entry at the end.
                StringBuilder myStringBuilder = new StringBuilder(1024);

                myStringBuilder.AppendFormat("   TD use following settings:\n");
                myStringBuilder.AppendFormat("      MinGreyLevelGlass= {0}\n", MinGreyLevelGlass);
                myStringBuilder.AppendFormat("      MaxGreyLevelBlack= {0}\n", MaxGreyLevelBlack);
                myStringBuilder.AppendFormat("      MaxGreyLevelGlass= {0}\n", MaxGreyLevelGlass);
                myStringBuilder.AppendFormat("      AutomaticHighLevelSample= {0}\n", AutomaticHighLevelSample);
                myStringBuilder.AppendFormat("      HighLevelSample= {0}\n", HighLevelSample);
                
                myStringBuilder.AppendFormat("      OverThePeakFactor= {0}\n", OverThePeakFactor);
                myStringBuilder.AppendFormat("      AirBorderDilate= {0}\n", AirBorderDilate);
                myStringBuilder.AppendFormat("      MaxElongation= {0}\n", MaxElongation);
                myStringBuilder.AppendFormat("      MinRegionSize= {0}\n", MinRegionSize);
                myStringBuilder.AppendFormat("      TissueRegionDilation= {0}\n", TissueRegionDilation);

                myStringBuilder.AppendFormat("      BorderLeft= {0}\n", BorderLeft);
                myStringBuilder.AppendFormat("      BorderTop= {0}\n", BorderTop);
                myStringBuilder.AppendFormat("      BorderRight= {0}\n", BorderRight);
                myStringBuilder.AppendFormat("      BorderBottom= {0}\n", BorderBottom);

                // The last line has no trailing newline; the marker positions themselves are not
                // logged.
                myStringBuilder.AppendFormat("      markerWidth= {0}", markerWidth);

                // One Debug call for the whole block keeps all settings together in the log.
                log.Debug(myStringBuilder.ToString());
            }
        }

        #region IXPersistable Members

        void IXPersistable.LoadFromXml(IXStorage st)
        {
            // Children are handled in file order; element names outside the cases below are
            // skipped, and a setting with no element keeps its current value.
            foreach (IXStorage child in st.GetElements())
            {
                switch (child.Name)
                {
                    case "Version":
                        // The version is stored before the check, so after a mismatch the instance
                        // reports the file's version, and any elements read before the Version
                        // element have already been applied when the FormatException leaves this
                        // method.
                        version = child.Value;
                        if (version != CurrVersion)
                        {
                            var messge = "Settings file version - " + version + " - is not " + CurrVersion;
                            throw new FormatException(messge);
                        }
                        break;

                    case "MaxGreyLevelBlack":
                        // Loaded values go straight into the fields, so no PropertyChanged fires
                        // during a load and listeners are not notified of loaded values.
                        maxGreyLevelBlack = child.GetValue(maxGreyLevelBlack);
                        break;
                    case "MaxGreyLevelGlass":
                        maxGreyLevelGlass = child.GetValue(maxGreyLevelGlass);
                        break;
                    case "MinGreyLevelGlass":
                        minGreyLevelGlass = child.GetValue(minGreyLevelGlass);
                        break;

                    case "AutomaticHighLevelSample":
                        automaticHighLevelSample = child.GetValue(automaticHighLevelSample);
                        break;
                    case "HighLevelSample":
                        highLevelSample = child.GetValue(highLevelSample);
                        break;

                    case "BorderRight":
                        borderRight = child.GetValue(borderRight);
                        break;
                    case "BorderTop":
                        borderTop = child.GetValue(borderTop);
                        break;
                    case "BorderLeft":
                        borderLeft = child.GetValue(borderLeft);
                        break;
                    case "BorderBottom":
                        borderBottom = child.GetValue(borderBottom);
                        break;

                    case "MaxElongation":
                        maxElongation = child.GetValue(maxElongation);
                        break;
                    case "MinRegionSize":
                        minRegionSize = child.GetValue(minRegionSize);
                        break;
                    case "OverThePeakFactor":
                        overThePeakFactor = child.GetValue(overThePeakFactor);
                        break;
                    case "AirBorderDilate":
                        airBorderDilate = child.GetValue(airBorderDilate);
                        break;
                    case "TissueRegionDilation":
                        tissueRegionDilation = child.GetValue(tissueRegionDilation);
                        break;
                    case "MarkerX":
                        markerposX = child.GetValue(markerposX);
                        break;
                    case "MarkerY1":
                        markerposY1 = child.GetValue(markerposY1);
                        break;
                    case "MarkerY2":
                        markerposY2 = child.GetValue(markerposY2);
                        break;
                    case "MarkerWidth":
                        markerWidth = child.GetValue(markerWidth);
                        break;
                }
            }
        }

        void IXPersistable.SaveToXml(IXStorage st)
        {
            // Element names here must match the case labels in LoadFromXml; renaming one side
            // means that setting keeps its current value on reload.
            st.SetElementValue("Version", Version);
            st.SetElementValue("MaxGreyLevelBlack", MaxGreyLevelBlack);
            st.SetElementValue("MaxGreyLevelGlass", MaxGreyLevelGlass);
            st.SetElementValue("MinGreyLevelGlass", MinGreyLevelGlass);
            
            st.SetElementValue("AutomaticHighLevelSample", AutomaticHighLevelSample);
            st.SetElementValue("HighLevelSample", HighLevelSample);
            
            st.SetElementValue("BorderRight", BorderRight);
            st.SetElementValue("BorderTop", BorderTop);
            st.SetElementValue("BorderLeft", BorderLeft);
            st.SetElementValue("BorderBottom", BorderBottom);
            
            st.SetElementValue("MaxElongation", MaxElongation);
            st.SetElementValue("MinRegionSize", MinRegionSize);
            st.SetElementValue("OverThePeakFactor", OverThePeakFactor);
            st.SetElementValue("AirBorderDilate", AirBorderDilate);
            st.SetElementValue("TissueRegionDilation", tissueRegionDilation);

            // Markers are written even when they are -1, so reloading restores the no-marker
            // state.
            st.SetElementValue("MarkerX", MarkerX);
            st.SetElementValue("MarkerY1", MarkerY1);
            st.SetElementValue("MarkerY2", MarkerY2);
            st.SetElementValue("MarkerWidth", MarkerWidth);
        }

        protected override bool CanSaveAsCore(string fileName)
        {
            // Only the extension is checked, ignoring case: "slide.CZTD" passes, "slide.xml"
            // fails, and a name without extension yields an empty extension and fails.
            if (string.Compare(Path.GetExtension(fileName), Extension, StringComparison.OrdinalIgnoreCase) != 0)
                return false;
            return true;
        }

        protected override void OpenCore(string fileName, bool readOnly, bool loadOnDemand)
        {
            // readOnly and loadOnDemand have no effect here.
            this.LoadFromXmlFile(fileName);
        }

        protected override void SaveCore(string fileName, bool saveCopy)
        {
            // The root element name comes from the runtime type, so a derived class would save
            // under its own name.
            this.SaveToXmlFile(this.GetType().Name, fileName);
        }
        #endregion
        #endregion
        #region helpers to simplify cloning
        /// <summary>
        /// clones the settings same method than SetupFrom but is not allowed to use by creting a copy.
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // Fields are set through the initializer, so the copy raises no PropertyChanged;
            // unlike SetupFrom it also carries the version, while SettingsFileName keeps the
            // constructor's default.
            return new  PreScanSetting {
                minGreyLevelGlass = this.minGreyLevelGlass,
                version = this.version,
                maxGreyLevelBlack = this.maxGreyLevelBlack,
                maxGreyLevelGlass = this.maxGreyLevelGlass,
                automaticHighLevelSample = this.automaticHighLevelSample,
                highLevelSample = this.highLevelSample,

                borderRight =  this.borderRight,
                borderTop =  this.borderTop,
                borderLeft =  this.borderLeft,
                borderBottom =  this.borderBottom,

                maxElongation = this.maxElongation,
                minRegionSize = this.minRegionSize,
                overThePeakFactor = this.overThePeakFactor,
                airBorderDilate = this.airBorderDilate,
                tissueRegionDilation = this.tissueRegionDilation,

                markerposX = this.markerposX,
                markerposY1 = this.markerposY1,
                markerposY2 = this.markerposY2,
                markerWidth = this.markerWidth,
            };          
        }
        #endregion
        /// <summary>
        /// file extension identifier
        /// </summary>
        public static readonly string Extension = ".cztd";
    }
}
