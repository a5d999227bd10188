// Added (absent from the first commit): the VivaTome calibration document: the calibration image (ElnerioCalibration's output: the disparity of the two views, their shading planes and the center line, which ElnerioProcessing applies) and the fluorescent chart image it was made from (a quick calibration reuses it). Both are image files in the calibration's data folder, read when first asked for.
using System.IO;
using CyriTix;

namespace Zenlelio.Micro.Devices.Cameras
{
    [Zenlelio.Micro.Reflection.CalibrationDocumentAttribute("VivatomeCalibration", "VivaTome Calibrations", "xml")]
    public class VivatomeCalibration : CalibrationBase
    {
        private const string CalibrationImageFile = "CalibrationImage.czi";
        private const string FluorescentChartImageFile = "FluorescentChartImage.czi";

        private ImageDocument calibrationImage;
        private ImageDocument fluorescentChartImage;

        // Images read from the data folder belong to the calibration; images given by a caller stay the caller's.
        private bool ownsCalibrationImage;
        private bool ownsFluorescentChartImage;

        public VivatomeCalibration()
            : base("VivatomeCalibration")
        {
        }

        /// <summary>
        /// The calibration image; null when the calibration has none.
        /// </summary>
        public ImageDocument CalibrationImage
        {
            get { return this.GetImage(ref this.calibrationImage, ref this.ownsCalibrationImage, CalibrationImageFile); }
            set { this.SetImage(ref this.calibrationImage, ref this.ownsCalibrationImage, value, "CalibrationImage"); }
        }

        /// <summary>
        /// The image of the fluorescent chart the calibration was made with; null when it has none.
        /// </summary>
        public ImageDocument FluorescentChartImage
        {
            get { return this.GetImage(ref this.fluorescentChartImage, ref this.ownsFluorescentChartImage, FluorescentChartImageFile); }
            set { this.SetImage(ref this.fluorescentChartImage, ref this.ownsFluorescentChartImage, value, "FluorescentChartImage"); }
        }

        /// <summary>
        /// Releases the images read from the calibration's files (they are read again when asked for).
        /// </summary>
        public void Close()
        {
            this.SetImage(ref this.calibrationImage, ref this.ownsCalibrationImage, null, "CalibrationImage");
            this.SetImage(ref this.fluorescentChartImage, ref this.ownsFluorescentChartImage, null, "FluorescentChartImage");
        }

        protected override void SaveCore(string fileName, bool saveCopy)
        {
            // The images are read before the base writes the file, since they are found beside the old one.
            ImageDocument calibration = this.CalibrationImage;
            ImageDocument chart = this.FluorescentChartImage;
            base.SaveCore(fileName, saveCopy);

            string folder = this.GetStorageFolder(fileName + ".Data");
            if (calibration != null)
            {
                calibration.SaveCopy(Path.Combine(folder, CalibrationImageFile));
            }

            if (chart != null)
            {
                chart.SaveCopy(Path.Combine(folder, FluorescentChartImageFile));
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Close();
            }

            base.Dispose(disposing);
        }

        private ImageDocument GetImage(ref ImageDocument image, ref bool ownsImage, string file)
        {
            if (image == null && this.FileName != null)
            {
                string path = Path.Combine(this.FileName + ".Data", file);
                if (File.Exists(path))
                {
                    image = new ImageDocument();
                    image.Open(path, true);
                    ownsImage = true;
                }
            }

            return image;
        }

        private void SetImage(ref ImageDocument image, ref bool ownsImage, ImageDocument value, string propertyName)
        {
            if (image == value)
            {
                return;
            }

            if (ownsImage && image != null)
            {
                image.Dispose();
            }

            image = value;
            ownsImage = false;
            this.OnPropertyChanged(propertyName);
        }
    }
}
