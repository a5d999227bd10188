/*
 * Holds one dual-camera calibration entry as four strings plus a display line, raising
 * PropertyChanged whenever a property value actually changes. FromString and ToString convert the
 * entry to and from a semicolon-separated line, so both must keep the same field order: Name,
 * Filename, Binning, Frame.
 */
namespace Zenlelio.Micro.Devices.Cameras.ViewModels
{
    using System;
    using System.ComponentModel;

    public class DualCameraCalibrationInfo : INotifyPropertyChanged
    {
        #region PropertyChanged handling

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the handler first means a subscriber removed between the null check and the
            // call cannot cause a NullReferenceException.
            var tmp = PropertyChanged;
            if (tmp != null)
            {
                tmp(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion PropertyChanged handling

        #region data members

        /// <summary>
        /// text is derived from name, binning and frame in the constructor and is neither read by
        /// ToString nor parsed by FromString.
        /// </summary>
        string text;
        string frame;
        string binning;
        string filename;
        string name;

        #endregion data members

        #region ToString

        /// <summary>
        /// Splits on every semicolon, so a field that itself contains one yields more than four
        /// parts and is rejected. For example, "A;f.cal;2x2;0,0,100,100" gives Name A, Filename
        /// f.cal, Binning 2x2 and Frame 0,0,100,100.
        /// </summary>
        public static DualCameraCalibrationInfo FromString(string info)
        {
            var parts = info.Split(';');
            if (parts == null || parts.Length != 4)
            {
                throw new ArgumentException("Invalid info string.");
            }

            return new DualCameraCalibrationInfo(parts[0], parts[1], parts[2], parts[3]);
        }

        /// <summary>
        /// Text is left out of the line; reading it back through FromString rebuilds Text from the
        /// other values.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0};{1};{2};{3}", this.Name, this.Filename, this.Binning, this.Frame);
        }

        #endregion ToString

        #region Implementation

        public DualCameraCalibrationInfo(string name, string filename, string binning, string frame)
        {   
            this.Name = name;
            this.Filename = filename;
            this.Binning = binning;
            this.Frame = frame;
            // Text is composed only here, so later changes to Name, Binning or Frame through their
            // setters leave it unchanged; the example above gives "A, Binning: 2x2, ROI:
            // 0,0,100,100".
            this.Text = string.Format("{0}, Binning: {1}, ROI: {2}", name, binning, frame);
        }

        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                // The setters compare by string value and skip both the assignment and the
                // notification when nothing changed.
                if (this.name != value)
                {
                    this.name = value;
                    this.OnPropertyChanged("Name");
                }
            }
        }

        public string Filename
        {
            get
            {
                return this.filename;
            }
            set
            {
                if (this.filename != value)
                {
                    this.filename = value;
                    this.OnPropertyChanged("Filename");
                }
            }
        }

        public string Binning
        {
            get
            {
                return this.binning;
            }
            set
            {
                if (this.binning != value)
                {
                    this.binning = value;
                    this.OnPropertyChanged("Binning");
                }
            }
        }

        public string Frame
        {
            get
            {
                return this.frame;
            }
            set
            {
                if (this.frame != value)
                {
                    this.frame = value;
                    this.OnPropertyChanged("Frame");
                }
            }
        }

        public string Text
        {
            get
            {
                return this.text;
            }
            set
            {
                if (this.text != value)
                {
                    this.text = value;
                    this.OnPropertyChanged("Text");
                }
            }
        }

        #endregion Implementation
    }
}
