/*
 * Shared base for the measuring tools: an enabled flag plus the camera position, look direction
 * and up direction, each exposed as a bindable property. Every setter compares with the stored
 * value and calls the inherited OnPropertyChanged only on a real change, so assigning an equal
 * value raises nothing. Camera values are neither checked nor normalized and start as the zero
 * point and zero vectors.
 */
using System.Windows.Media.Media3D;
using Zenlelio.Micro;

namespace CyriTix.Controls
{
    public class TopoMeasurementTool : BindableObject
    {
        private bool isEnabled;
        private Point3D cameraPosition;
        private Vector3D cameraLookDirection;
        private Vector3D cameraUpDirection;

        public TopoMeasurementTool()
            : base()
        {
            // Tools start enabled; derived constructors run this before setting their own points.
            this.isEnabled = true;
        }

        public bool IsEnabled
        {
            get
            {
                return isEnabled;
            }
            set
            {
                if (isEnabled != value)
                {
                    isEnabled = value;
                    OnPropertyChanged("IsEnabled");
                }
            }
        }

        public Point3D CameraPosition
        {
            get
            {
                return cameraPosition;
            }
            set
            {
                if (cameraPosition != value)
                {
                    cameraPosition = value;
                    OnPropertyChanged("CameraPosition");
                }
            }

        }

        public Vector3D CameraLookDirection
        {
            get
            {
                return cameraLookDirection;
            }
            set
            {
                if (cameraLookDirection != value)
                {
                    cameraLookDirection = value;
                    OnPropertyChanged("CameraLookDirection");
                }
            }
        }


        public Vector3D CameraUpDirection
        {
            get
            {
                return cameraUpDirection;
            }
            set
            {
                if (cameraUpDirection != value)
                {
                    cameraUpDirection = value;
                    OnPropertyChanged("CameraUpDirection");
                }
            }
        }
    }
}
