/*
 * Builds and serves a 3D height surface of a topography image document for a WPF 3D view. Render
 * takes the first texture and height map of the attached document and renders the height map as a
 * grayscale bitmap. It turns that bitmap's pixels into a height grid and a banded colour image,
 * then hands them to TopoRenderHelper, which fills the surface group and wireframe visual that
 * this object keeps for its whole life. Setters for render mode, wireframe and width factor re-run
 * Render, while lighting setters raise change notifications so bound views rebuild MainLights or
 * the surface material. The measurement Add methods reuse the height bitmap and scale ratios kept
 * by the last Render, and each tool goes into both the general list and its typed list.
 */
namespace CyriTix.ViewModels
{
    #region Using Directives
    using Zenlelio.Micro;
    using Zenlelio.Micro.Graphics.Models3D;
    using CyriTix.AccessModel;
    using CyriTix.Controls;
    using CyriTix.View;
    using System;
    using System.Linq;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;
    using System.Windows.Media.Media3D;
    using System.Windows.Media;
    using System.Windows.Input;
    using System.Windows;
    using System.Collections.ObjectModel;
    #endregion

    /// <summary>
    /// Represents a view model to be used for topography documents.
    /// </summary>
    public class TopoViewModel : ImageViewModel
    {

        /// <summary>
        ///  This value is scaled along z-Axis.
        /// </summary>
        private double widthFactor;

        /// <summary>
        /// Draw side Boundaries or not.
        /// </summary>
        private bool drawSideBoundaries;
        /// <summary>
        /// Is Wire Frame Model Active.
        /// </summary>
        private bool isWireframeModelActive;

        /// <summary>
        /// Heigth Bitmap image.
        /// </summary>
        private BitmapSource heightBitmapSource;
        /// <summary>
        /// The horizontal dimension scaling factor(size ratio).
        /// </summary>
        private double scaleX;

        /// <summary>
        /// The vertical dimension scaling factor(size ratio).
        /// </summary>
        private double scaleY;

        /// <summary>
        /// The x unit scaling factor.
        /// </summary>
        private double unitScalingX;

        /// <summary>
        /// The y unit scaling factor.
        /// </summary>
        private double unitScalingY;

        /// <summary>
        /// The z unit scaling factor.
        /// </summary>
        private double unitScalingZ;

        /// <summary>
        /// Size X of Top-View image.
        /// </summary>
        private double sizeX;

        /// <summary>
        /// Size Y of Top-View image.
        /// </summary>
        private double sizeY;

        /// <summary>
        /// Model up direction.
        /// </summary>
        private Vector3D modelUpDirection;

        /// <summary>
        /// The measure mode.
        /// </summary>
        private TopoMeasureMode selectedMeasureMode;

        /// <summary>
        /// Topographic profile model.
        /// </summary>
        private Model3DGroup topoProfileModel;

        /// <summary>
        /// Wire frame model for topo profile.
        /// </summary>
        private ModelVisual3D wireFrameModel;

        /// <summary>
        /// Zoom value.
        /// </summary>
        private double zoomValue;

        /// <summary>
        /// Angle on the X-axis.
        /// </summary>
        private double angleX;

        /// <summary>
        /// Angle on the Z-axis.
        /// </summary>
        private double angleZ;

        /// <summary>
        /// Total Z-Scale factor.
        /// </summary>
        private double totalZScale;

        /// <summary>
        /// Velue if gestures should zoom around the mosue down point.
        /// </summary>
        private bool zoomAroundMouseDownPoint;
        /// <summary>
        /// Velue if gestures should rotate around the mosue down point
        /// </summary>
        private bool rotateAroundMouseDownPoint;

        /// <summary>
        /// Background color.
        /// </summary>
        private Brush backgroundColor;

        /// <summary>
        /// Z axis fixed flag.
        /// </summary>
        private bool isZAxisfixed;

        /// <summary>
        /// Flag whether the xy axis is visible.
        /// </summary>
        private bool isXYAxisVisible;

        /// <summary>
        /// Flag whether the Z axis is visible.
        /// </summary>
        private bool isZAxisVisible;

        /// <summary>
        /// Flag whether the bounding box is visible.
        /// </summary>
        private bool isBoundingBoxVisible;

        /// <summary>
        /// Flag whether the light source is visible.
        /// </summary>
        private bool isLightSourceVisible;
        /// <summary>
        /// Flag whether the light is active.
        /// </summary>
        private bool isLightActive;

        /// <summary>
        /// Light altitude.
        /// </summary>
        private double lightAltitude;

        /// <summary>
        /// Light azimuth.
        /// </summary>
        private double lightAzimuth;

        /// <summary>
        /// Light ambient.
        /// </summary>
        private double lightAmbient;

        /// <summary>
        /// Light specular.
        /// </summary>
        private double lightSpecular;

        /// <summary>
        /// Light shininess.
        /// </summary>
        private double lightShininess;

        /// <summary>
        /// Light distance.
        /// </summary>
        private double lightDistance;

        /// <summary>
        /// Inner angle.
        /// </summary>
        private double innerAngle;

        /// <summary>
        /// Outer angle.
        /// </summary>
        private double outerAngle;

        /// <summary>
        /// Rendermode.
        /// </summary>
        private RenderMode selectedRenderMode;

        /// <summary>
        /// Measurement tool list.
        /// </summary>
        private ObservableCollection<TopoMeasurementTool> measurementTools;

        /// <summary>
        /// Collection of profile measurement tools.
        /// </summary>
        private ObservableCollection<ProfileMeasurementTool> profileMeasurementTools;

        /// <summary>
        /// Collection of distance measurement tools.
        /// </summary>
        private ObservableCollection<DistanceMeasurementTool> distanceMeasurementTools;

        /// <summary>
        /// Collection of volume measurement tools.
        /// </summary>
        private ObservableCollection<VolumeMeasurementTool> volumeMeasurementTools;

        /// <summary>
        /// Collection of angle measurement tools.
        /// </summary>
        private ObservableCollection<AngleMeasurementTool> angleMeasurementTools;

        /// <summary>
        /// Initializes a new instance of the TopoViewModel class.
        /// </summary>
        public TopoViewModel()
            : base(true)
        {
            // The surface group and wireframe visual are created first and are never replaced
            // afterwards. The IsWireframeModelActive and SelectedRenderMode setters below call
            // Render, which clears and refills these same instances, so both must exist before
            // those setters run.
            this.topoProfileModel = new Model3DGroup();
            this.wireFrameModel = new ModelVisual3D();
            // Going through the setter triggers Render. If Data is not yet an ImageDocument at
            // this point, Render returns at its first check and only the flag value is kept.
            this.IsWireframeModelActive = true;
            this.ShowCoordinateSystem = false;
            this.ShowViewCube = true;
            this.ZoomAroundMouseDownPoint = false;
            this.RotateAroundMouseDownPoint = false;
            this.drawSideBoundaries = false;
            // The starting background is the same brush that CreateBackgroundColorList puts first
            // in the list, so a view showing the list can select it.
            this.BackgroundColor = Brushes.Transparent;
            // The collection has to exist before CreateBackgroundColorList runs further down,
            // because that method only adds to it and never creates it.
            this.BackgroundColors = new ObservableCollection<Brush>();
            // Zoom, both angles and the Z scale are written to the fields directly, so no change
            // notifications are raised for these starting values.
            this.zoomValue = 1.0D;
            this.angleX = 0.0D;
            this.angleZ = 0.0D;
            this.totalZScale = 1.0D;
            this.totalZScale = 1.0D;
            // Starting width factor handed to every render helper. It is written to the field
            // rather than the property, so no extra Render happens here.
            this.widthFactor = 3;
            this.isZAxisfixed = false;
            this.IsXYAxisVisible = true;
            this.IsZAxisVisible = true;
            this.IsBoundingBoxVisible = false;
            // Each measure mode has its own mouse mapping. In rotate mode the left button rotates
            // and the middle button pans. In pan mode the left button pans and the right button
            // rotates. In distance and profile modes, right rotates and middle pans, and the left
            // button is not assigned to rotating or panning.
            this.RotateGestureOnRotateMode = MouseAction.LeftClick;
            this.PanGestureOnRotateMode = MouseAction.MiddleClick;
            this.RotateGestureOnPanMode = MouseAction.RightClick;
            this.PanGestureOnPanMode = MouseAction.LeftClick;
            this.RotateGestureOnDistanceMode = MouseAction.RightClick;
            this.PanGestureOnDistanceMode = MouseAction.MiddleClick;
            this.RotateGestureOnProfileMode = MouseAction.RightClick;
            this.PanGestureOnProfileMode = MouseAction.MiddleClick;
            // Fills BackgroundColors with a fixed set of brushes. The method relies on the
            // collection created a few lines above.
            this.CreateBackgroundColorList();

            // Light defaults are written to the fields so that no MainLights notification fires
            // during construction. MainLights reads them on its next get, so ambient 50 gives a
            // directional grey of 127.
            this.AmbientColor = Colors.White;
            this.isLightSourceVisible = false;
            this.isLightActive = true;
            this.lightAltitude = 45.0D;
            this.lightAzimuth = 0.0D;
            this.lightAmbient = 50.0D;
            this.lightSpecular = 49.0D;
            this.lightShininess = 3.0D;
            this.lightDistance = 2.0D;
            // Stored for the view to bind to. Changing them later raises only their own
            // notifications and no other property.
            this.innerAngle = 40;
            this.outerAngle = 70;
            // Set after the lighting fields, so a Render triggered here already passes the default
            // shininess and specular values to the helper. It has the same early return as above
            // when no image document is attached.
            this.SelectedRenderMode = RenderMode.Grid;
            // The command only raises a SetHome notification; see SetHomeCallback.
            this.SetHomeCommand = new RelayCommand(this.SetHomeCallback);
            // Every tool added later goes into MeasurementTools and into one of the four typed
            // collections below. All five must therefore exist before any Add method is called.
            this.MeasurementTools = new ObservableCollection<TopoMeasurementTool>();
            this.ProfileMeasurementTools = new ObservableCollection<ProfileMeasurementTool>();
            this.DistanceMeasurementTools = new ObservableCollection<DistanceMeasurementTool>();
            this.VolumeMeasurementTools = new ObservableCollection<VolumeMeasurementTool>();
            this.AngleMeasurementTools = new ObservableCollection<AngleMeasurementTool>();
        }

        /// <summary>
        /// Event raised when zoom extends is requested from the gesture helper.
        /// </summary>
        public event EventHandler ZoomExtendRequested;

        #region Properties
        /// <summary>Gets or sets the RotateGestureOnRotateModeValue </summary>
        public MouseAction RotateGestureOnRotateMode { get; set; }

        /// <summary>Gets or sets the RotateGestureOnPanMode </summary>
        public MouseAction RotateGestureOnPanMode { get; set; }

        /// <summary>Gets or sets the RotateGestureOnDistanceMode </summary>
        public MouseAction RotateGestureOnDistanceMode { get; set; }

        /// <summary>Gets or sets the RotateGestureOnProfileMode </summary>
        public MouseAction RotateGestureOnProfileMode { get; set; }

        /// <summary>Gets or sets the PanGestureOnRotateMode </summary>
        public MouseAction PanGestureOnRotateMode { get; set; }

        /// <summary>Gets or sets the PanGestureOnPanMode </summary>
        public MouseAction PanGestureOnPanMode { get; set; }

        /// <summary>Gets or sets the PanGestureOnDistanceMode </summary>
        public MouseAction PanGestureOnDistanceMode { get; set; }

        /// <summary>Gets or sets the PanGestureOnProfileMode </summary>
        public MouseAction PanGestureOnProfileMode { get; set; }

        /// <summary>
        /// Gets the set home command.
        /// </summary>
        public RelayCommand SetHomeCommand { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether to show coordinate system or no.
        /// </summary>
        public bool ShowCoordinateSystem { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to show viewcube or not
        /// </summary>
        public bool ShowViewCube { get; set; }

        /// <summary>
        /// Gets or sets the model up direction.
        /// </summary>
        public Vector3D ModelUpDirection
        {
            get
            {
                return this.modelUpDirection;
            }

            set
            {
                // The equality check stops a repeated assignment of the same vector from raising a
                // notification.
                if (this.modelUpDirection != value)
                {
                    this.modelUpDirection = value;
                    this.OnPropertyChanged("ModelUpDirection");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the bounding box is visible or not.
        /// </summary>
        public bool IsBoundingBoxVisible
        {
            get
            {
                return this.isBoundingBoxVisible;
            }

            set
            {
                // This setter has no equality check, so every assignment raises the notification,
                // even when the value is unchanged.
                this.isBoundingBoxVisible = value;
                this.OnPropertyChanged("IsBoundingBoxVisible");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the xy axis are visible or not.
        /// </summary>
        public bool IsXYAxisVisible
        {
            get
            {
                return this.isXYAxisVisible;
            }

            set
            {
                this.isXYAxisVisible = value;
                this.OnPropertyChanged("IsXYAxisVisible");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Z axis is visible or not.
        /// </summary>
        public bool IsZAxisVisible
        {
            get
            {
                return this.isZAxisVisible;
            }

            set
            {
                this.isZAxisVisible = value;
                this.OnPropertyChanged("IsZAxisVisible");
            }
        }

        /// <summary>
        /// Gets the model of the main ligth.
        /// </summary>
        public Model3DGroup MainLights
        {
            get
            {
                // A new group is built on every get. A view bound to MainLights therefore receives
                // a fresh set of lights each time a setter raises the MainLights notification.
                Model3DGroup result = new Model3DGroup();
                AmbientLight amblight = new AmbientLight(this.AmbientColor);

                // The ambient light in AmbientColor is always present, even when the directional
                // light is switched off.
                result.Children.Add(amblight);

                if (this.IsLightActive)
                {
                    // LightAmbient is a percentage mapped onto a grey byte. For example, 50 × 2.55
                    // = 127.5 is cast down to 127, and 100 gives 255; the cast truncates rather
                    // than rounds.
                    byte light = (byte)(this.LightAmbient * 2.55);

                    Vector3D axis = new Vector3D(0.0D, 0.0D, 1.0D);
                    Vector3D axis2 = new Vector3D(0.0D, 1.0D, 0.0D);

                    // The direction starts as the X axis, is tilted about the Y axis by
                    // LightAltitude degrees, and is then turned about the Z axis by LightAzimuth
                    // degrees. With the defaults 45 and 0, (1, 0, 0) becomes about (0.707, 0,
                    // -0.707), so the light travels along +X and downward. An azimuth of 90 swings
                    // that to about (0, 0.707, -0.707).
                    RotateTransform3D rotateTransform1 = new RotateTransform3D(new AxisAngleRotation3D(axis, this.LightAzimuth));
                    RotateTransform3D rotateTransform2 = new RotateTransform3D(new AxisAngleRotation3D(axis2, this.LightAltitude));
                    // The order matters: the altitude rotation is applied to the vector before the
                    // azimuth rotation. Swapping them would rotate about the Y axis after the turn
                    // about Z and give a different direction.
                    Vector3D lightdirection = rotateTransform1.Transform(rotateTransform2.Transform(new Vector3D(1.0D, 0.0D, 0.0D)));
                    DirectionalLight light1 = new DirectionalLight(Color.FromRgb(light, light, light), lightdirection);
                    result.Children.Add(light1);
                }

                return result;
            }
        }

        /// <summary>
        /// Gets a ModelVisual3d with topo profile wireframe illumination.
        /// </summary>
        public ModelVisual3D WireFrameModel
        {
            // Returns the same instance for the object's lifetime. Render only clears and refills
            // its children and then raises WireFrameModel.
            get { return this.wireFrameModel; }
        }

        /// <summary>
        /// Gets the topo profile model.
        /// </summary>
        public Model3DGroup TopoProfileModel
        {
            // Returns the same group for the object's lifetime. Render and UpdateSpecularPower
            // change its contents in place and then raise TopoProfileModel.
            get { return this.topoProfileModel; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the WireframeModel should be displayed or not.
        /// </summary>
        public bool IsWireframeModelActive
        {
            get
            {
                return this.isWireframeModelActive;
            }

            set
            {
                // The flag is stored before Render so that the rebuild sees the new value. Render
                // builds a wireframe in every case and empties it again when this flag is false.
                this.isWireframeModelActive = value;
                this.Render();
                this.OnPropertyChanged("IsWireframeModelActive");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the z axis is fixed or not.
        /// </summary>
        public bool IsZAxisFixed
        {
            get
            {
                return this.isZAxisfixed;
            }

            set
            {
                this.isZAxisfixed = value;
                this.OnPropertyChanged("IsZAxisFixed");
            }
        }
        /// <summary>
        /// Gets or sets the zoom value.
        /// </summary>
        public double Zoom
        {
            get { return this.zoomValue; }
            set
            {
                // The value is stored without a range check, and every assignment notifies.
                this.zoomValue = value;
                this.OnPropertyChanged("Zoom");
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether gestures should zoom around mouse down point or not
        /// </summary>
        public bool ZoomAroundMouseDownPoint
        {
            get
            {
                return this.zoomAroundMouseDownPoint;
            }

            set
            {
                this.zoomAroundMouseDownPoint = value;
                this.OnPropertyChanged("ZoomAroundMouseDownPoint");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether gestures should rotate around mouse down point or not
        /// </summary>
        public bool RotateAroundMouseDownPoint
        {
            get
            {
                return this.rotateAroundMouseDownPoint;
            }

            set
            {
                this.rotateAroundMouseDownPoint = value;
                this.OnPropertyChanged("RotateAroundMouseDownPoint");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether SizeBoundaries should be drawn or not.
        /// </summary>
        public bool DrawSideBoundaries
        {
            get
            {
                return this.drawSideBoundaries;
            }

            set
            {
                // The flag is stored before Render runs, and a full rebuild happens on every
                // assignment, even when the value is unchanged.
                this.drawSideBoundaries = value;
                this.Render();
                this.OnPropertyChanged("DrawSideBoundaries");
            }
        }

        /// <summary>
        /// Gets or sets the viewing volume width scaling factor
        /// </summary>
        public double WidthFactor
        {
            get
            {
                return this.widthFactor;
            }

            set
            {
                // Only a real change re-renders. The new factor then reaches the render helpers as
                // their WidthFactor argument.
                if (this.widthFactor != value)
                {
                    this.widthFactor = value;
                    this.Render();
                    this.OnPropertyChanged("WidthFactor");
                }
            }
        }

        /// <summary>Gets or sets the angle of X </summary>
        public double AngleX
        {
            get
            {
                return this.angleX;
            }

            set
            {
                // The equality check keeps repeated values from raising notifications. Render does
                // not read this angle.
                if (this.angleX != value)
                {
                    this.angleX = value;
                    this.OnPropertyChanged("AngleX");
                }
            }
        }

        /// <summary>Gets or sets the angle of Z </summary>
        public double AngleZ
        {
            get
            {
                return this.angleZ;
            }

            set
            {
                if (this.angleZ != value)
                {
                    this.angleZ = value;
                    this.OnPropertyChanged("AngleZ");
                }
            }
        }

        /// <summary>Gets or sets the TotalZScale value </summary>
        public double TotalZScale
        {
            get
            {
                return this.totalZScale;
            }

            set
            {
                // This setter has no equality check, so every assignment notifies bound views.
                this.totalZScale = value;
                this.OnPropertyChanged("TotalZScale");
            }
        }

        /// <summary>
        /// Gets or sets the color of the view background.
        /// </summary>
        public Brush BackgroundColor
        {
            get { return this.backgroundColor; }
            set
            {
                // Any brush can be assigned, not only the entries in BackgroundColors.
                this.backgroundColor = value;
                this.OnPropertyChanged("BackgroundColor");
            }
        }

        /// <summary>
        /// Gets or sets the currently active topo measurement mode.
        /// </summary>
        public TopoMeasureMode SelectedMeasureMode
        {
            get
            {
                return this.selectedMeasureMode;
            }

            set
            {
                // Changing the mode only notifies. The per-mode gesture properties keep their
                // values.
                this.selectedMeasureMode = value;
                this.OnPropertyChanged("SelectedMeasureMode");
            }
        }

        /// <summary>
        /// Gets or sets the scale factor.
        /// </summary>
        public double MaxSizeZValue { get; set; }

        /// <summary>
        /// Gets or sets the horizontal dimension scaling factor(size ratio).
        /// </summary>
        public double ScaleX
        {
            get
            {
                return this.scaleX;
            }

            set
            {
                // Render sets this from the image size ratio. The longer side gets 1, so the value
                // lies between 0 and 1.
                if (this.scaleX != value)
                {
                    this.scaleX = value;
                    this.OnPropertyChanged("ScaleX");
                }
            }
        }

        /// <summary>
        /// Gets or sets the vertical dimension scaling factor(size ratio).
        /// </summary>
        public double ScaleY
        {
            get
            {
                return this.scaleY;
            }

            set
            {
                if (this.scaleY != value)
                {
                    this.scaleY = value;
                    this.OnPropertyChanged("ScaleY");
                }
            }
        }

        /// <summary>
        /// Gets or sets the SizeX value.
        /// </summary>
        public double SizeX
        {
            get
            {
                return this.sizeX;
            }

            set
            {
                // Written by Render from the height map bounds. The change notification fires only
                // when the size really differs.
                if (this.sizeX != value)
                {
                    this.sizeX = value;
                    this.OnPropertyChanged("SizeX");
                }
            }
        }

        /// <summary>
        /// Gets or sets the SizeY value.
        /// </summary>
        public double SizeY
        {
            get
            {
                return this.sizeY;
            }

            set
            {
                if (this.sizeY != value)
                {
                    this.sizeY = value;
                    this.OnPropertyChanged("SizeY");
                }
            }
        }

        /// <summary>
        /// Gets or sets the Top View image.
        /// </summary>
        public BitmapSource TopViewImage { get; set; }

        /// <summary>
        /// Gets or sets the x unit scaling factor.
        /// </summary>
        public double UnitScalingX
        {
            get
            {
                return this.unitScalingX;
            }

            set
            {
                if (this.unitScalingX != value)
                {
                    // Render copies this from the document metadata's X scaling entry on every
                    // run.
                    this.unitScalingX = value;
                    this.OnPropertyChanged("UnitScalingX");
                }
            }
        }

        /// <summary>
        /// Gets or sets the y unit scaling factor.
        /// </summary>
        public double UnitScalingY
        {
            get
            {
                return this.unitScalingY;
            }

            set
            {
                if (this.unitScalingY != value)
                {
                    this.unitScalingY = value;
                    this.OnPropertyChanged("UnitScalingY");
                }
            }
        }

        /// <summary>
        /// Gets or sets the z unit scaling factor.
        /// </summary>
        public double UnitScalingZ
        {
            get
            {
                return this.unitScalingZ;
            }

            set
            {
                if (this.unitScalingZ != value)
                {
                    // Render copies this from the height map's own scaling factor, not from the
                    // document metadata.
                    this.unitScalingZ = value;
                    this.OnPropertyChanged("UnitScalingZ");
                }
            }
        }

        /// <summary>
        /// Gets or sets the list of measurement tools.
        /// </summary>
        public ObservableCollection<TopoMeasurementTool> MeasurementTools
        {
            get
            {
                return this.measurementTools;
            }

            set
            {
                // Replacing this collection leaves the typed collections as they are. When you
                // swap it, keep both sets in step, because the Add methods write to both.
                if (this.measurementTools != value)
                {
                    this.measurementTools = value;
                    this.OnPropertyChanged("MeasurementTools");
                }
            }
        }

        /// <summary>
        /// Gets or sets the collection of profile measurement tools.
        /// </summary>
        public ObservableCollection<ProfileMeasurementTool> ProfileMeasurementTools
        {
            get
            {
                return this.profileMeasurementTools;
            }

            set
            {
                if (this.profileMeasurementTools != value)
                {
                    this.profileMeasurementTools = value;
                    this.OnPropertyChanged("ProfileMeasurementTools");
                }
            }
        }

        /// <summary>
        /// Gets or sets the collection of distance measurement tools.
        /// </summary>
        public ObservableCollection<DistanceMeasurementTool> DistanceMeasurementTools
        {
            get
            {
                return this.distanceMeasurementTools;
            }

            set
            {
                if (this.distanceMeasurementTools != value)
                {
                    this.distanceMeasurementTools = value;
                    this.OnPropertyChanged("DistanceMeasurementTools");
                }
            }
        }

        /// <summary>
        /// Gets or sets the collection of volume measurement tools.
        /// </summary>
        public ObservableCollection<VolumeMeasurementTool> VolumeMeasurementTools
        {
            get
            {
                return this.volumeMeasurementTools;
            }

            set
            {
                if (this.volumeMeasurementTools != value)
                {
                    this.volumeMeasurementTools = value;
                    this.OnPropertyChanged("VolumeMeasurementTools");
                }
            }
        }

        /// <summary>
        /// Gets or sets the collection of angle measurement tools.
        /// </summary>
        public ObservableCollection<AngleMeasurementTool> AngleMeasurementTools
        {
            get
            {
                return this.angleMeasurementTools;
            }

            set
            {
                if (this.angleMeasurementTools != value)
                {
                    this.angleMeasurementTools = value;
                    this.OnPropertyChanged("AngleMeasurementTools");
                }
            }
        }


        /// <summary>
        /// Gets or sets the rendering mode.
        /// </summary>
        public RenderMode SelectedRenderMode
        {
            get
            {
                return this.selectedRenderMode;
            }

            set
            {
                // Every assignment re-renders, even the same mode, because there is no equality
                // check. Render picks the helper and texture from this value.
                this.selectedRenderMode = value;
                this.Render();
                this.OnPropertyChanged("SelectedRenderMode");
            }
        }

        /// <summary>
        /// Gets or sets the background color list
        /// </summary>
        public ObservableCollection<Brush> BackgroundColors { get; set; }

        /// <summary>
        /// Gets or sets the ambient color of the main light.
        /// </summary>
        public System.Windows.Media.Color AmbientColor { get; set; }

        /// <summary>
        /// Gets or sets the light distance.
        /// </summary>
        public double LightDistance
        {
            get
            {
                return this.lightDistance;
            }

            set
            {
                if (this.lightDistance != value)
                {
                    // Also raises MainLights, so views bound to the lights rebuild them together
                    // with the distance.
                    this.lightDistance = value;
                    this.OnPropertyChanged("LightDistance");
                    this.OnPropertyChanged("MainLights");
                }
            }
        }

        /// <summary>
        /// Gets or sets the light altitude.
        /// </summary>
        public double LightAltitude
        {
            get
            {
                return this.lightAltitude;
            }

            set
            {
                if (this.lightAltitude != value)
                {
                    // Besides the light group, IsLightSourceVisible is announced, so anything
                    // bound to it is re-evaluated with the new angle.
                    this.lightAltitude = value;
                    this.OnPropertyChanged("LightAltitude");
                    this.OnPropertyChanged("MainLights");
                    this.OnPropertyChanged("IsLightSourceVisible");
                }
            }
        }

        /// <summary>
        /// Gets or sets the light azimuth.
        /// </summary>
        public double LightAzimuth
        {
            get
            {
                return this.lightAzimuth;
            }

            set
            {
                if (this.lightAzimuth != value)
                {
                    // The same three notifications as for the altitude, because both angles feed
                    // the light direction computed in MainLights.
                    this.lightAzimuth = value;
                    this.OnPropertyChanged("LightAzimuth");
                    this.OnPropertyChanged("MainLights");
                    this.OnPropertyChanged("IsLightSourceVisible");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the light source will be visible or not.
        /// </summary>
        public bool IsLightSourceVisible
        {
            get
            {
                return this.isLightSourceVisible;
            }

            set
            {
                if (this.isLightSourceVisible != value)
                {
                    // Changing visibility also announces MainLights, so the bound light group is
                    // rebuilt at the same time.
                    this.isLightSourceVisible = value;
                    this.OnPropertyChanged("IsLightSourceVisible");
                    this.OnPropertyChanged("MainLights");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the main light will be active or not.
        /// </summary>
        public bool IsLightActive
        {
            get
            {
                return this.isLightActive;
            }

            set
            {
                if (this.isLightActive != value)
                {
                    // With the light off, the next MainLights get returns only the ambient light.
                    this.isLightActive = value;
                    this.OnPropertyChanged("IsLightActive");
                    this.OnPropertyChanged("MainLights");
                }
            }
        }

        /// <summary>
        /// Gets or sets the light ambient.
        /// </summary>
        public double LightAmbient
        {
            get
            {
                return this.lightAmbient;
            }

            set
            {
                if (this.lightAmbient != value)
                {
                    // Re-announcing MainLights makes the directional grey level follow the new
                    // percentage, for example 80 gives 204.
                    this.lightAmbient = value;
                    this.OnPropertyChanged("LightAmbient");
                    this.OnPropertyChanged("MainLights");
                }
            }
        }

        /// <summary>
        /// Gets or sets the light specular.
        /// </summary>
        public double LightSpecular
        {
            get
            {
                return this.lightSpecular;
            }

            set
            {
                if (this.lightSpecular != value)
                {
                    // Specular and shininess do not change the light group. They go into the
                    // surface material through UpdateSpecularPower, which does nothing until
                    // Render has built a surface.
                    this.lightSpecular = value;
                    this.UpdateSpecularPower();
                    this.OnPropertyChanged("LightSpecular");
                }
            }
        }

        /// <summary>
        /// Gets or sets the light shininess.
        /// </summary>
        public double LightShininess
        {
            get
            {
                return this.lightShininess;
            }

            set
            {
                if (this.lightShininess != value)
                {
                    // Follows the same path as LightSpecular: the material is changed in place and
                    // TopoProfileModel is announced, without a full Render.
                    this.lightShininess = value;
                    this.UpdateSpecularPower();
                    this.OnPropertyChanged("LightShininess");
                }
            }
        }

        /// <summary>
        /// Gets or sets the outer angle.
        /// </summary>
        public double OuterAngle
        {
            get
            {
                return this.outerAngle;
            }

            set
            {
                if (this.outerAngle != value)
                {
                    this.outerAngle = value;
                    this.OnPropertyChanged("OuterAngle");
                }
            }
        }

        /// <summary>
        /// Gets or sets the inner angle.
        /// </summary>
        public double InnerAngle
        {
            get
            {
                return this.innerAngle;
            }

            set
            {
                if (this.innerAngle != value)
                {
                    this.innerAngle = value;
                    this.OnPropertyChanged("InnerAngle");
                }
            }
        }
        #endregion

        /// <summary>
        /// Set the home direction.
        /// </summary>
        private void SetHomeCallback(object parameter)
        {
            // No property named SetHome exists. The notification name serves as a signal that
            // listeners watching property changes can react to.
            this.OnPropertyChanged("SetHome");
        }

        /// <summary>
        /// Fires the Zoom Extends event.
        /// </summary>
        public void FireZoomExtends()
        {
            // The handler is copied to a local first, so a subscriber leaving between the null
            // check and the call cannot cause a null invocation.
            EventHandler zoomExtendsRequested = this.ZoomExtendRequested;
            if (zoomExtendsRequested != null)
            {
                zoomExtendsRequested(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Set the specular power of the main light.
        /// </summary>
        private void UpdateSpecularPower()
        {
            // Walks to the first GeometryModel3D in the surface group, then its MaterialGroup,
            // then the first SpecularMaterial in that group. If any step is missing, for example
            // before the first Render, it returns without changing anything or notifying.
            GeometryModel3D geometryModel = this.topoProfileModel.Children.OfType<GeometryModel3D>().FirstOrDefault();
            if (geometryModel == null)
            {
                return;
            }

            MaterialGroup groupMaterial = geometryModel.Material as MaterialGroup;
            if (groupMaterial == null)
            {
                return;
            }

            SpecularMaterial specularMaterial = groupMaterial.Children.OfType<SpecularMaterial>().FirstOrDefault();
            if (specularMaterial == null)
            {
                return;
            }

            // LightSpecular becomes the highlight exponent, and LightShininess sets the
            // highlight's grey colour. The default 3 × 2.55 = 7.65 truncates to 7, a very dark
            // grey, while 100 gives white.
            specularMaterial.SpecularPower = this.lightSpecular;
            byte color = (byte)(this.lightShininess * 2.55);
            specularMaterial.Color = Color.FromRgb(color, color, color);
            // The material was changed in place, so this notification is what tells the view to
            // refresh.
            this.OnPropertyChanged("TopoProfileModel");
        }

        /// <summary>
        /// Render a topo image.
        /// </summary>
        public void Render()
        {
            // Render runs only for an ImageDocument. For other data it returns at once and leaves
            // the current models unchanged.
            var imgDocument = this.Data as ImageDocument;
            if (imgDocument == null)
            {
                return;
            }

            // A new accessor is attached on every call. Only the first item's first texture and
            // first height map are used.
            var topoAccessor = new CyriTix.AccessModel.TopographyAccessor();
            topoAccessor.Attach(imgDocument);

            // A missing item, texture or height map ends the render early, again keeping the
            // previous models and notifying nothing.
            if (topoAccessor.Items.Count == 0 || topoAccessor.Items[0].Textures.Count == 0 || topoAccessor.Items[0].HeightMaps.Count == 0)
            {
                return;
            }

            var topoTexture = topoAccessor.Items[0].Textures[0];
            var topoHeightMap = topoAccessor.Items[0].HeightMaps[0];
            var extendedDepthAccessor = topoTexture.CreateImageAccessor();
            var heightAccessor = topoHeightMap.CreateImageAccessor();

            // Scaling factor.
            this.UnitScalingX = imgDocument.Metadata.Scaling["X"].Value;
            // The X and Y entries are read from the document metadata by key. The Z factor below
            // comes from the height map's own metadata.
            this.UnitScalingY = imgDocument.Metadata.Scaling["Y"].Value;

            this.UnitScalingZ = topoHeightMap.Metadata.Scaling.Factor;

            // The top view is just the plain image of the topo.
            this.TopViewImage = extendedDepthAccessor.GetBitmapSource();

            // A larger side of zero means an empty height map. The render stops here, before the
            // sizes are divided below.
            double maxSize = Math.Max(heightAccessor.Bounds.SizeX, heightAccessor.Bounds.SizeY);
            if (maxSize == 0)
            {
                return;
            }

            // Set through the properties, so each real change raises its notification.
            this.SizeX = heightAccessor.Bounds.SizeX;
            this.SizeY = heightAccessor.Bounds.SizeY;

            // The longer side becomes 1 and the other side becomes its ratio. For 800 × 600 this
            // gives ScaleX = 1 and ScaleY = 0.75; for 600 × 800 it gives 0.75 and 1. Equal sizes
            // take the else branch and give 1 and 1.
            if (this.SizeX > this.SizeY)
            {
                this.ScaleX = 1;
                this.ScaleY = this.SizeY / this.SizeX;
            }
            else
            {
                this.ScaleX = this.SizeX / this.SizeY;
                this.ScaleY = 1;
            }

            // The smaller ratio, 0.75 in that example, is passed as the scale argument when the
            // height bitmap is produced.
            double scale = Math.Min(scaleX, scaleY);

            // Use the same settings as heighmap, but turn the range indicator off.
            DisplaySetting displaySetting = this.DisplaySetting.Clone();
            // The clone keeps the shared DisplaySetting untouched. Only the copy loses its range
            // indicator and has every channel reset and forced to grayscale, so the grey level of
            // each pixel follows height.
            displaySetting.ShowRangeIndicator = false;
            foreach (ChannelSetting channelSetting in displaySetting.Channels)
            {
                channelSetting.Reset();
                channelSetting.ColorMode = ChannelColorModes.Grayscale;
            }

            // Kept in a field because the profile and volume tools created later receive this same
            // bitmap.
            this.heightBitmapSource = heightAccessor.GetBitmapSource(null, displaySetting, scale);

            // Byte-Array holen
            int bytesPerPixel = (this.heightBitmapSource.Format.BitsPerPixel + 7) / 8;
            int stride = bytesPerPixel * this.heightBitmapSource.PixelWidth;
            int size = stride * this.heightBitmapSource.PixelHeight;
            byte[] pixels = new byte[size];
            // Copies the whole bitmap into the buffer starting at offset 0. CopyPixels throws if
            // the buffer is smaller than stride × height.
            this.heightBitmapSource.CopyPixels(pixels, stride, 0);
            int width = this.heightBitmapSource.PixelWidth;
            int height = this.heightBitmapSource.PixelHeight;

            // zmap is indexed [x, y], column first, while the byte arrays below are filled row by
            // row.
            double[,] zmap = new double[width, height];
            byte[] colourValues = new byte[width * height];
            // The loop below reads colourValues as one byte per pixel in row order, at index y ×
            // width + x. With width 100, pixel (3, 2) is at index 203.
            TopoImageHelper.CopyPixelsToArray(pixels, colourValues);
            Color[,] colours = new Color[width, height];
            // Four bytes per pixel, for the Bgra32 colour image built after the loop.
            byte[] pixels2 = new byte[width * height * 4];

            // Do a simple conversion from 8bit-pixels to floats
            double maxValue = 0d;
            // maxValue ends as the largest height byte. For an all-zero map it stays 0.
            // indexPixels advances by four for every pixel.
            int indexPixels = 0;

            for (int y = 0; y < height; y++)
            {
                int pos = y * width;
                for (int x = 0; x < width; x++)
                {
                    // pos starts at y × width and advances across the row, matching the index
                    // example above.
                    double pixelZValue = colourValues[pos++];
                    if (maxValue < pixelZValue)
                    {
                        maxValue = pixelZValue;
                    }

                    zmap[x, y] = pixelZValue;
                    // Each height byte takes the colour of the band it falls in, from blue at low
                    // heights to orange-red at high ones. For example, 40 falls in the band from
                    // 32 to below 64 and becomes CornflowerBlue, and 200 becomes Orange.
                    if (pixelZValue < 32)
                    {
                        colours[x, y] = Colors.Blue;
                    }
                    else if (pixelZValue >= 32 && pixelZValue < 64)
                    {
                        colours[x, y] = Colors.CornflowerBlue;
                    }
                    else if (pixelZValue >= 64 && pixelZValue < 96)
                    {
                        colours[x, y] = Colors.Cyan;
                    }
                    else if (pixelZValue >= 96 && pixelZValue < 128)
                    {
                        colours[x, y] = Colors.Chartreuse;
                    }
                    else if (pixelZValue >= 128 && pixelZValue < 160)
                    {
                        colours[x, y] = Colors.GreenYellow;
                    }
                    else if (pixelZValue >= 160 && pixelZValue < 192)
                    {
                        colours[x, y] = Colors.Yellow;
                    }
                    else if (pixelZValue >= 192 && pixelZValue < 224)
                    {
                        colours[x, y] = Colors.Orange;
                    }
                    else if (pixelZValue >= 224 && pixelZValue < 256)
                    {
                        colours[x, y] = Colors.OrangeRed;
                    }

                    // Bytes are written in blue, green, red, alpha order to match Bgra32. The
                    // fixed alpha of 60 out of 255 makes the colour image largely see-through.
                    pixels2[indexPixels++] = colours[x, y].B;
                    pixels2[indexPixels++] = colours[x, y].G;
                    pixels2[indexPixels++] = colours[x, y].R;
                    pixels2[indexPixels++] = 60;
                }
            }

            // Copie the Bytes to a new BitmapSource
            var format = PixelFormats.Bgra32;
            // For Bgra32 the stride is width × 4 bytes, for example 400 for a 100-pixel row,
            // matching the four writes per pixel above.
            int stride2 = (width * format.BitsPerPixel + 7) / 8;
            // Built at 96 dpi in both directions and without a palette. This image is the texture
            // for the Color render mode.
            var colourSchema = BitmapSource.Create(width, height, 96, 96, format, null, pixels2, stride2);

            // GetMax Z-Value of ZMap 
            this.MaxSizeZValue = (double)maxValue / (maxValue * 2.0D);

            int bytesPerPixelOriginal = PixelHelper.GetBytesPerPixel(PixelHelper.GetPixelTypeFromPixelFormat(this.heightBitmapSource.Format));
            if (PixelHelper.GetIsColor(PixelHelper.GetPixelTypeFromPixelFormat(this.heightBitmapSource.Format)))
            {
                bytesPerPixelOriginal /= 3;
            }

            // The old children are removed before the switch, so each Render replaces the previous
            // surface and wireframe instead of stacking them.
            this.topoProfileModel.Children.Clear();
            wireFrameModel.Children.Clear();

            // Every mode passes the height grid, its maximum, the height bitmap, the width factor
            // and the current shininess and specular; the modes differ in helper and texture. A
            // mode not listed here leaves both groups empty after the clear above.
            switch (this.SelectedRenderMode)
            {
                case RenderMode.EDF:
                    // EDF textures the surface with a fresh default bitmap of the height map, not
                    // the grayscale copy made with the cloned settings.
                    TopoRenderHelper.CreatePseudoColorModel(zmap, maxValue, 0, heightBitmapSource, heightAccessor.GetBitmapSource(), this.WidthFactor, this.LightShininess, this.LightSpecular, out WireFrame wireModelPseudo, out GeometryModel3D geometryModelPseudo);
                    wireFrameModel.Children.Add(wireModelPseudo);
                    this.topoProfileModel.Children.Add(geometryModelPseudo);
                    break;
                case RenderMode.Color:
                    // Color uses the same helper as EDF but textures the surface with the banded,
                    // mostly see-through colour image built above.
                    TopoRenderHelper.CreatePseudoColorModel(zmap, maxValue, 0, heightBitmapSource, colourSchema, this.WidthFactor, this.LightShininess, this.LightSpecular, out WireFrame wireModel, out GeometryModel3D geometryModel);
                    wireFrameModel.Children.Add(wireModel);
                    this.topoProfileModel.Children.Add(geometryModel);
                    break;
                case RenderMode.Grid:
                    // Grid and Surface both use the plain top view image as texture but go through
                    // different helpers.
                    TopoRenderHelper.CreateGridModel(zmap, maxValue, 0, this.heightBitmapSource, this.TopViewImage, this.WidthFactor, this.LightShininess, this.LightSpecular, out WireFrame wireModelGrid, out GeometryModel3D geometryModelGrid);
                    wireFrameModel.Children.Add(wireModelGrid);
                    this.topoProfileModel.Children.Add(geometryModelGrid);
                    break;
                case RenderMode.Surface:
                    TopoRenderHelper.CreateSurfaceModel(zmap, maxValue, 0, heightBitmapSource, this.TopViewImage, this.WidthFactor, this.LightShininess, this.LightSpecular, out WireFrame wireModelSurface, out GeometryModel3D geometryModelSurface);
                    wireFrameModel.Children.Add(wireModelSurface);
                    this.topoProfileModel.Children.Add(geometryModelSurface);
                    break;
            }

            // The wireframe is always built and then dropped here when inactive. Turning
            // IsWireframeModelActive back on therefore depends on the full Render its setter
            // performs.
            if (!this.IsWireframeModelActive)
            {
                wireFrameModel.Children.Clear();
            }

            // Both groups were changed in place, so these notifications make bound views pick up
            // the new content.
            this.OnPropertyChanged("TopoProfileModel");
            this.OnPropertyChanged("WireFrameModel");
        }

        /// <summary>
        /// Add a profile measurement to the measurement tools.
        /// </summary>
        /// <param name="position1"> The first position.</param>
        /// <param name="position2"> The second position.</param>
        /// <returns> The added measurement tool.</returns>
        public ProfileMeasurementTool AddProfileMeasurement(Point3D position1, Point3D position2)
        {
            // The tool receives the height bitmap and scale ratios from the last successful
            // Render. Before one has run, the bitmap field is still null and both ratios are 0.
            ProfileMeasurementTool profile = new ProfileMeasurementTool(position1, position2, this.heightBitmapSource, this.scaleX, this.scaleY);

            // Adding to both collections keeps the combined list and the typed list in step.
            // Removing a tool needs the same step on both lists.
            this.MeasurementTools.Add(profile);
            this.ProfileMeasurementTools.Add(profile);
            return profile;
        }

        /// <summary>
        /// Add a distance measurement to the measurement tools.
        /// </summary>
        /// <param name="position1">The first position.</param>
        /// <param name="position2">The second position.</param>
        /// <returns> The added measurement tool.</returns>
        public DistanceMeasurementTool AddDistanceMeasurement(Point3D position1, Point3D position2)
        {
            // A distance tool needs only its two points and takes no height bitmap or scale
            // ratios.
            DistanceMeasurementTool distance = new DistanceMeasurementTool(position1, position2);

            this.MeasurementTools.Add(distance);
            this.DistanceMeasurementTools.Add(distance);
            return distance;
        }

        /// <summary>
        /// Add a volume measurement to the measurement tools.
        /// </summary>
        /// <param name="length">The length of the volume.</param>
        /// <param name="width">The width of the volume.</param>
        /// <param name="height">The height of the volume.</param>
        /// <param name="center">The center point of the volume.</param>
        /// <returns> The added measurement tool.</returns>
        public VolumeMeasurementTool AddVolumeMeasurement(double length, double width, double height, Point3D center)
        {
            // Like the profile tool, the volume tool takes the bitmap kept by the last Render, so
            // the same precondition applies.
            VolumeMeasurementTool volume = new VolumeMeasurementTool(length, width, height, center, this.heightBitmapSource);

            this.MeasurementTools.Add(volume);
            this.VolumeMeasurementTools.Add(volume);
            return volume;
        }

        /// <summary>
        /// Add a angle measurement to the measurement tools.
        /// </summary>
        /// <param name="position1">The first position.</param>
        /// <param name="position2">The second position.</param>
        /// <param name="anglePosition1">The position of the first angle point.</param>
        /// <param name="anglePosition2">The position of the second angle point.</param>
        /// <returns> The added measurement tool.</returns>
        public AngleMeasurementTool AddAngleMeasurement(Point3D position1, Point3D position2, Point3D anglePosition1, Point3D anglePosition2)
        {
            // Built from its two positions and two angle points alone, then registered in both
            // lists like the other tools.
            AngleMeasurementTool angle = new AngleMeasurementTool(position1, position2, anglePosition1, anglePosition2);

            this.MeasurementTools.Add(angle);
            this.AngleMeasurementTools.Add(angle);
            return angle;
        }

        /// <summary>
        /// Called when [propert changed activated].
        /// </summary>
        protected override void RecalcVisualCore()
        {
        }
        /// <summary>
        /// Creates a list for background colors
        /// </summary>
        private void CreateBackgroundColorList()
        {
            // Transparent comes first and matches the default BackgroundColor set in the
            // constructor.
            this.BackgroundColors.Add(Brushes.Transparent);
            this.BackgroundColors.Add(Brushes.White);
            this.BackgroundColors.Add(Brushes.Aqua);
            this.BackgroundColors.Add(Brushes.Blue);
            this.BackgroundColors.Add(Brushes.Lime);
            this.BackgroundColors.Add(Brushes.Yellow);
            // An opaque custom brush with red 255, green 127 and blue 0, built from ARGB bytes
            // rather than taken from the named brushes.
            this.BackgroundColors.Add(new SolidColorBrush(Color.FromArgb(255, 255, 127, 0)));
            this.BackgroundColors.Add(Brushes.Red);
            this.BackgroundColors.Add(Brushes.Fuchsia);
        }
    }
}
