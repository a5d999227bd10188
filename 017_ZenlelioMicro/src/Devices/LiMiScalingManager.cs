// Added (absent from the first commit): the microscope's scaling manager. Beside the stored (measured)
// scalings of ScalingManager it keeps the theoretic scaling of the current optics (camera pixel distance over
// the total magnification), the stored scalings derived for another optovar, and the manual ("LE") optics
// that a stand without motorized devices is described with; the scaling screens, live views and snap
// documents take their scaling from it.
using System.Collections.ObjectModel;
using System.Windows;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Document;
using CyriTix;

namespace Zenlelio.Micro
{
    public class LiMiScalingManager : ScalingManager
    {
        private readonly ObservableCollection<Scaling> deriveScalings = new ObservableCollection<Scaling>();
        private Scaling theoreticScaling;
        private bool isLEScaling;
        private double objectiveMagnification = double.NaN;
        private double cameraAdapterMagnification = double.NaN;
        private double reflectorMagnification = double.NaN;
        private double optovarMagnification = double.NaN;

        /// <summary>
        /// The manager (replaces a plain ScalingManager made before, so both Instance properties give this one).
        /// </summary>
        public static new LiMiScalingManager Instance
        {
            get
            {
                var manager = instance as LiMiScalingManager;
                if (manager == null)
                {
                    manager = new LiMiScalingManager();
                    instance = manager;
                }

                return manager;
            }
        }

        /// <summary>
        /// The scaling the current optics give in theory (no items while no camera pixel distance or magnification is known).
        /// </summary>
        public Scaling TheoreticScaling
        {
            get
            {
                if (this.theoreticScaling == null)
                {
                    this.AdjustTheoreticScalingValue(false);
                }

                return this.theoreticScaling;
            }
        }

        /// <summary>
        /// The stored scalings made with the current objective, reflector and camera adapter but another optovar,
        /// converted to the current optovar.
        /// </summary>
        public ObservableCollection<Scaling> DeriveScalings
        {
            get { return this.deriveScalings; }
        }

        /// <summary>
        /// True while the optics are the manual ones given by <see cref="InitializeLE"/>.
        /// </summary>
        public bool IsLEScaling
        {
            get { return this.isLEScaling; }
        }

        /// <summary>
        /// The scaling of a camera's live image: its live pixel distance (micrometres) over its total magnification;
        /// the active scaling while the camera gives neither.
        /// </summary>
        public static Scaling GetScalingForLiveFromCamera(Camera camera)
        {
            if (camera == null || Instance.IsLEScaling)
            {
                return Instance.ActiveScaling.Clone();
            }

            Size pixelDistance = camera.LiveImagePixelDistances;
            if (pixelDistance.Width <= 0 || pixelDistance.Height <= 0 || camera.TotalMagnification <= 0)
            {
                return Instance.ActiveScaling.Clone();
            }

            Scaling scaling = CreateScaling(pixelDistance, camera.TotalMagnification);
            scaling.CameraName = camera.Configuration != null ? camera.Configuration.Name : null;
            return scaling;
        }

        /// <summary>
        /// Computes the theoretic scaling of the current optics again (and the derived scalings); with
        /// <paramref name="activate"/> it becomes the active scaling (type Pixel, as the scaling screens name it).
        /// </summary>
        public void AdjustTheoreticScalingValue(bool activate)
        {
            Camera camera = AcquisitionDeviceManager.Instance.CameraOnly;
            Size pixelDistance = camera != null ? camera.ImagePixelDistances : new Size(0, 0);
            double totalMagnification = this.isLEScaling ? this.GetLETotalMagnification() : camera != null ? camera.TheoreticalTotalMagnification : double.NaN;

            Scaling scaling;
            if (pixelDistance.Width > 0 && pixelDistance.Height > 0 && totalMagnification > 0)
            {
                scaling = CreateScaling(pixelDistance, totalMagnification);
                scaling.CameraName = camera.Configuration != null ? camera.Configuration.Name : null;
            }
            else
            {
                scaling = new Scaling();
                SetPixelScaling(scaling);
            }

            scaling.Name = "Theoretic";
            scaling.Type = ScalingType.Theoretic;
            if (this.isLEScaling)
            {
                scaling.Objective = this.objectiveMagnification.ToString(System.Globalization.CultureInfo.InvariantCulture);
                scaling.CameraAdapterMagnification = this.cameraAdapterMagnification;
                scaling.OptovarMagnification = this.optovarMagnification;
                scaling.ReflectorMagnification = this.reflectorMagnification;
            }
            else
            {
                var objectiveChanger = DeviceManager.Instance.FindDevice(ComponentIds.ObjectiveChanger) as Zenlelio.Micro.Devices.Mtb.ObjectiveChanger;
                var objective = objectiveChanger != null ? objectiveChanger.CurrentChangerItem : null;
                scaling.Objective = objective != null ? objective.UniqueName : null;
            }

            this.theoreticScaling = scaling;
            this.UpdateDeriveScalings();
            this.RaisePropertyChanged("TheoreticScaling");

            if (activate)
            {
                this.ActiveScalingType = ScalingType.Pixel;
                this.ActiveScaling = scaling;
            }
        }

        /// <summary>
        /// Hands the scaling choice on to the calibration manager: a measured or calibrated active scaling made with
        /// a known objective becomes this session's scaling calibration of that objective position (the total
        /// magnification it shows: camera pixel distance over the measured size of an image pixel).
        /// </summary>
        public void SendScalingsToCalibrationManager()
        {
            Scaling scaling = this.ActiveScaling;
            if (scaling == null || (scaling.Type != ScalingType.Measured && scaling.Type != ScalingType.Calibrated) || string.IsNullOrEmpty(scaling.Objective))
            {
                return;
            }

            var pixelSize = scaling[ImageDimension.X] as DistanceUnitItem;
            if (pixelSize == null || pixelSize.TotalMicrometers <= 0)
            {
                return;
            }

            double totalMagnification = scaling.CameraPixelDistance.Width / pixelSize.TotalMicrometers;
            CalibrationManager.Instance.AddCalibration(new ScalingCalibration(scaling.Objective, totalMagnification), false);
        }

        /// <summary>
        /// Describes the optics by hand (a stand without motorized devices): magnifications of objective, camera
        /// adapter, reflector (NaN: none) and optovar; the theoretic scaling follows them and, in automatic mode, is active.
        /// </summary>
        public void InitializeLE(double objective, double cameraAdapter, double reflector, double optovar)
        {
            this.isLEScaling = true;
            this.ResetLE(objective, cameraAdapter, reflector, optovar);
        }

        /// <summary>
        /// Takes new manual optics (see <see cref="InitializeLE"/>); until that is called they are only kept.
        /// </summary>
        public void ResetLE(double objective, double cameraAdapter, double reflector, double optovar)
        {
            this.objectiveMagnification = objective;
            this.cameraAdapterMagnification = cameraAdapter;
            this.reflectorMagnification = reflector;
            this.optovarMagnification = optovar;
            if (this.isLEScaling)
            {
                this.AdjustTheoreticScalingValue(this.AutomaticScaling);
            }
        }

        /// <summary>
        /// Stores a scaling under a name or file name (an existing file is not overwritten).
        /// </summary>
        public void SaveScaling(Scaling scaling, string name, string fileName)
        {
            this.SaveScaling(scaling, name, fileName, false);
        }

        private static Scaling CreateScaling(Size pixelDistance, double totalMagnification)
        {
            var scaling = new Scaling();
            scaling[ImageDimension.X] = ScalingCalculator.ConvertPixelsToDistanceUnitItem(1, totalMagnification, DistanceUnitItem.FromMicrometers(pixelDistance.Width));
            scaling[ImageDimension.Y] = ScalingCalculator.ConvertPixelsToDistanceUnitItem(1, totalMagnification, DistanceUnitItem.FromMicrometers(pixelDistance.Height));
            scaling.CameraPixelDistance = pixelDistance;
            SetDefaultMeasuredUnitToScaling(scaling);
            return scaling;
        }

        private double GetLETotalMagnification()
        {
            double total = this.objectiveMagnification * this.cameraAdapterMagnification * this.optovarMagnification;
            return double.IsNaN(this.reflectorMagnification) ? total : total * this.reflectorMagnification;
        }

        private void UpdateDeriveScalings()
        {
            this.deriveScalings.Clear();
            ScalingCollection scalings = Scalings;
            if (scalings == null || this.theoreticScaling == null)
            {
                return;
            }

            foreach (Scaling stored in scalings.GetScalingsEqualsHardware2(this.theoreticScaling))
            {
                var x = stored[ImageDimension.X] as DistanceUnitItem;
                var y = stored[ImageDimension.Y] as DistanceUnitItem;
                double ratio = stored.OptovarMagnification / this.theoreticScaling.OptovarMagnification;
                if (x == null || y == null || System.Math.Abs(ratio - 1.0) < double.Epsilon)
                {
                    continue;
                }

                Scaling derived = stored.Clone();
                derived.Type = ScalingType.Derived;
                derived.OptovarMagnification = this.theoreticScaling.OptovarMagnification;
                derived[ImageDimension.X] = DistanceUnitItem.FromMicrometers(x.TotalMicrometers * ratio);
                derived[ImageDimension.Y] = DistanceUnitItem.FromMicrometers(y.TotalMicrometers * ratio);
                SetDefaultMeasuredUnitToScaling(derived);
                this.deriveScalings.Add(derived);
            }
        }
    }
}
