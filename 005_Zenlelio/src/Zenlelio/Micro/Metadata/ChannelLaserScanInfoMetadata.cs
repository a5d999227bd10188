/*
 * Holds the laser-scan acquisition values of one channel, each kept in the base metadata store
 * under its own element name. A default is returned for any value that is absent: timing and laser
 * values fall back to NaN, zoom to 1.0, Averaging to 1, and the text values to fixed words.
 * Because of these defaults, the Has* properties ask the underlying Storage directly whether an
 * element exists. GetZoomString builds display text from only the zoom axes actually stored. Clone
 * relies on the base AddClonedItems alone, since this class keeps no fields of its own.
 */
namespace Zenlelio.Micro.Metadata
{
    using System;
    using System.Globalization;

    public class ChannelLaserScanInfoMetadata : MetadataStore  
    {
        public double PixelTime  // Single value [s]
        {
            get
            {
               // NaN is returned when the time is not stored, so a missing time is never mistaken
               // for zero.
               return this.GetValue("PixelTime", double.NaN);
            }
            set
            {
                this.SetValue("PixelTime", value);
            }
        }

        public double LineTime  // Single value [s]
        {
            get
            {
                return this.GetValue("LineTime", double.NaN);
            }
            set
            {
                this.SetValue("LineTime", value);
            }
        }

        public double FrameTime  // Single value [s]
        {
            get
            {
                return this.GetValue("FrameTime", double.NaN);
            }
            set
            {
                this.SetValue("FrameTime", value);
            }
        }
 
        public int Averaging  
        {
            get
            {
                // Falls back to 1 when absent, so a missing element reads the same as a stored 1;
                // HasAveraging tells the two apart.
                return this.GetValue("Averaging", 1);
            }
            set
            {
                this.SetValue("Averaging", value);
            }
        }
 
        public bool HasAveraging
        {
            get { return this.Storage.HasElement("Averaging"); }
        }

        public string ScanningMode
        {
            // Falls back to "Other" when no ScanningMode element exists.
            get { return this.GetValue("ScanningMode", "Other"); }
            set { this.SetValue("ScanningMode", value); }
        }

        public bool HasScanningMode
        {
            get
            {
                return this.Storage.HasElement("ScanningMode"); 
            }
        }

        public double ZoomX
        {
            get
            {
                // A zoom of 1.0 is returned when the element is missing; GetZoomString decides
                // whether to show an axis by HasZoomX, HasZoomY and HasZoomZ, not by this value.
                return this.GetValue("ZoomX", 1.0);
            }
            set
            {
                this.SetValue("ZoomX", value);
            }
        }

        public bool HasZoomX
        {
            get { return this.Storage.HasElement("ZoomX"); }
        }

        public double ZoomY
        {
            get
            {
                return this.GetValue("ZoomY", 1.0);
            }

            set
            {
                this.SetValue("ZoomY", value);
            }
        }

        public bool HasZoomY
        {
            get { return this.Storage.HasElement("ZoomY"); }
        }

        public double ZoomZ
        {
            get
            {
                return this.GetValue("ZoomZ", 1.0);
            }

            set
            {
                this.SetValue("ZoomZ", value);
            }
        }

        public bool HasZoomZ
        {
            get { return this.Storage.HasElement("ZoomZ"); }
        }

        // Sample Rotation [degree]
        public double SampleRotation
        {
            get
            {
                // NaN when not stored; the two sample offsets below behave the same way.
                return this.GetValue("SampleRotation", double.NaN);
            }
            
            set
            {
                this.SetValue("SampleRotation", value);
            }
        }

        // Sample Offset X [%]
        public double SampleOffsetX
        {
            get
            {
                return this.GetValue("SampleOffsetX", double.NaN);
            }

            set
            {
                this.SetValue("SampleOffsetX", value);
            }
        }

        // Sample Offset Y [%]
        public double SampleOffsetY
        {
            get
            {
                return this.GetValue("SampleOffsetY", double.NaN);
            }

            set
            {
                this.SetValue("SampleOffsetY", value);
            }
        }

        public string ScanDirection
        {
            get
            {
                // Falls back to "Unidirectional" when no ScanDirection element is stored.
                return this.GetValue("ScanDirection", "Unidirectional");
            }

            set
            {
                this.SetValue("ScanDirection", value);
            }
        }

        public bool HasScanDirection
        {
            get { return this.Storage.HasElement("ScanDirection"); }
        }

        public double CropOffset
        {
            get
            {
                // CropOffset and the three laser values below all return NaN when their element is
                // absent.
                return this.GetValue("CropOffset", double.NaN);
            }
            set
            {
                this.SetValue("CropOffset", value);
            }
        }

        public double LaserAttenuatorMeas
        {
            get
            {
                return this.GetValue("LaserAttenuatorMeas", double.NaN);
            }
            set
            {
                this.SetValue("LaserAttenuatorMeas", value);
            }
        }

        public double LaserBlanking
        {
            get
            {
                return this.GetValue("LaserBlanking", double.NaN);
            }
            set
            {
                this.SetValue("LaserBlanking", value);
            }
        }

        public double LaserAttenuatorBleach
        {
            get
            {
                return this.GetValue("LaserAttenuatorBleach", double.NaN);
            }
            set
            {
                this.SetValue("LaserAttenuatorBleach", value);
            }
        }

        /// <summary>
        /// Joins the stored zoom axes in X, Y, Z order, each formatted with one decimal in the
        /// current culture. For example, with only ZoomX = 2 and ZoomZ = 1.5 stored, and a culture
        /// that uses a period for decimals, the result is "X: 2.0, Z: 1.5". With no zoom element at
        /// all, the result is the empty string.
        /// </summary>
        public string GetZoomString()
        {
            string zoom = string.Empty;
            if (this.HasZoomX)
            {
                zoom += string.Format(CultureInfo.CurrentCulture, "X: {0:N1}", this.ZoomX);
            }

            if (this.HasZoomY)
            {
                // A separator is added only after an axis has already been written, so the text
                // never starts with ", ".
                if (string.IsNullOrEmpty(zoom) == false)
                {
                    zoom += ", ";
                }

                zoom += string.Format(CultureInfo.CurrentCulture, "Y: {0:N1}", this.ZoomY);
            }

            if (this.HasZoomZ)
            {
                if (string.IsNullOrEmpty(zoom) == false)
                {
                    zoom += ", ";
                }

                zoom += string.Format(CultureInfo.CurrentCulture, "Z: {0:N1}", this.ZoomZ);
            }

            return zoom;
        }

        /// <summary>
        /// Only the base AddClonedItems is needed here, because every value of this class lives in
        /// the base store.
        /// </summary>
        public new ChannelLaserScanInfoMetadata Clone()
        {
            ChannelLaserScanInfoMetadata clone = new ChannelLaserScanInfoMetadata();
            this.AddClonedItems(clone);
            return clone;
        }

        protected override string[] GetSchemaPath()
        {
            return new[] { "ChannelLaserScanInfo" };
        }
    }
}
