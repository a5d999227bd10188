/*
 * Turns the current image into a WPF 3D height relief and drives the controls, recordings and
 * previews around it. Render reads the image scaled down to at most 1000 pixels (surface, grid) or
 * 400 pixels (filled, profiles) on its longest side and converts it to one byte per pixel as
 * heights. It then passes the height array to one of four mesh builders, which fill
 * ProfileModelGroup, LinesVisual and TextureBrush for the view. Recording a series steps the view
 * through angles, zoom, lighting or time points, requests each frame through the series setting's
 * Apply flag, and gathers the captures passed to GetSeriesBitmapSources into a new image document.
 * A preview instead advances one frame per dispatcher timer tick through the StateChanged event.
 * Both save the previous angles and zoom in the current* fields, where -1 means nothing is saved,
 * and write them back at the end.
 */
namespace CyriTix.ViewModels {
	using System;
	using System.Collections.ObjectModel;
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Input;
	using System.Windows.Media;
	using System.Windows.Media.Imaging;
	using System.Windows.Media.Media3D;
	using System.Windows.Threading;
	using Zenlelio.Micro;
	using Zenlelio.Micro.Application;
	using Zenlelio.Micro.Graphics.Models3D;
	using CyriTix.View;
	using Zenlelio.Micro.Metadata;
	using Zenlelio.Micro.Reflection;
	using Zenlelio.Micro.Resources;
	using Zenlelio.Micro.Utilities;

	/// <summary>
	/// View Model class that connects the model of an ImageDocument to a
	/// 2.5 Dimensional view, which is based on class <see cref="T:Zenlelio.Micro.Graphics.View.VisualView"/>.
	/// </summary>
	[DataContextEntry("Image2_5dViewModel")]
	public class Image2_5dViewModel : ImageViewModel {
		#region Members
		/// <summary>
		/// Defines the serie render mode.
		/// </summary>
		public enum RenderMode {
			/// <summary>
			/// Value for the surface mode.
			/// </summary>
			Surface,
			/// <summary>
			/// Value for the filled mode.
			/// </summary>
			Filled,
			/// <summary>
			/// Value for the profiles mode.
			/// </summary>
			Profiles,
			/// <summary>
			/// Value for the grid mode.
			/// </summary>
			Grid
		}

		#region constant values
		//The maximal image size for surface and grid mode
		private const double MaxImageSize = 1000.0;
		//The maximal image size for filled and profiles mode
		private const double FilledMaxImageSize = 400.0;
		#endregion

		#region fields
		/// <summary>
		/// The scaling factor to change the size of the rendered image.
		/// </summary>
		private double autoZoomFactor = 1;

		/// <summary>
		/// Guide plane extents in calibrated units, set by SetGuidPlaneMaximalValues from pixel
		/// count times scaling. They are stored as integers although the properties expose double,
		/// so fractional parts are dropped on assignment.
		/// </summary>
		private int maxGuidePlaneX;
		private int maxGuidePlaneY;
		/// <summary>
		/// Current guide plane position; SetGuidPlaneMaximalValues starts it at half the extent.
		/// </summary>
		private double changeGuidePlaneX;
		private double changeGuidePlaneY;
		/// <summary>
		/// Slider tick spacing: one tenth of the extent, or 1 for extents under 10 units.
		/// </summary>
		private double tickFrequencyGuidePlaneX = 1;
		private double tickFrequencyGuidePlaneY = 1;
		
		/// <summary>
		/// The Horizontal rotation angle.
		/// </summary>
		private double angleX = 45.0;

		/// <summary>
		/// The vertical roation angle.
		/// </summary>
		private double angleZ = -45.0;

		/// <summary>
		/// The timer.
		/// </summary>
		private System.Windows.Threading.DispatcherTimer timer;

		/// <summary>
		/// The total z scale.
		/// </summary>
		private double totalZScale = 1;

		/// <summary>
		/// Whether the z values should be inverted.
		/// </summary>
		private bool invertZ;

		/// <summary>
		/// The step.
		/// </summary>
		private double step;

		/// <summary>
		/// The image to texture.
		/// </summary>
		private Brush textureBrush;

		/// <summary>
		/// The scale of the rendered image relative to the original image.
		/// </summary>
		private double internalPixelScale = 1;

		/// <summary>
		/// The width factor of the grid mode.
		/// </summary>
		private double gridWidthFactor = 3;

		/// <summary>
		/// The width factor of the profiles mode.
		/// </summary>
		private double profileWidthFactor = 7;

		/// <summary>
		/// The width factor of the surface mode.
		/// </summary>
		private double surfaceWidthFactor = 5;

		/// <summary>
		/// The width factor of the filled mode.
		/// </summary>
		private double filledWidthFactor = 1;

		/// <summary>
		/// The ambient light.
		/// </summary>
		private double ambient = 50;

		/// <summary>
		/// The specular light.
		/// </summary>
		private double specular = 20;

		/// <summary>
		/// The shininess.
		/// </summary>
		private double shininess = 50;

		/// <summary>
		/// The height of the light.
		/// </summary>
		private double lightHeight = 2;

		/// <summary>
		/// The inner angle of the light.
		/// </summary>
		private double innerAngle = 10;

		/// <summary>
		/// The outer angle of the light.
		/// </summary>
		private double outerAngle = 80;

		/// <summary>
		/// The last set width factor.
		/// </summary>
		private double widthFactor = 3;

		/// <summary>
		/// The height factor.
		/// </summary>
		private double heightFactor = 255;

		/// <summary>
		/// The 2.5 dimensional model. It contains the 2.5 dimensional image
		/// </summary>
		private Model3DGroup profileModelGroup = new Model3DGroup();

		/// <summary>
		/// The visual which is used for 2.5 dimensional profiles
		/// </summary>
		private ModelVisual3D linesVisual = new ModelVisual3D();

		/// <summary>
		/// Whether the surfaces profile lines should be
		/// drawn as horizontal or vertical lines.
		/// </summary>
		private bool horizontalProfileLines;

		/// <summary>
		/// Whether the surfaces color should be used.
		/// </summary>
		private bool isUseColorCheck = true;

		/// <summary>
		/// The selected render mode.
		/// </summary>
		private RenderMode selectedRenderMode;

		/// <summary>
		/// The render modes as a list.
		/// </summary>
		private ObservableCollection<MetadataListItem> renderModes = new ObservableCollection<MetadataListItem>();

		/// <summary>
		/// The bits per pixel.
		/// </summary>
		private int bitsPerPixel = 8;

		/// <summary>
		/// Whether the threshold is enabled.
		/// </summary>
		private bool isThresholdEnabled = true;

		/// <summary>
		/// The threshold.
		/// </summary>
		private int threshold;

		/// <summary>
		/// The minimal threshold value.
		/// </summary>
		private int minThreshold;

		/// <summary>
		/// The maximum threshold value.
		/// </summary>
		private int maxThreshold = 255;

		/// <summary>
		/// The ramp.
		/// </summary>
		private int ramp = 20;

		/// <summary>
		/// The minimal ramp value.
		/// </summary>
		private int minRamp;

		/// <summary>
		/// The maximal ramp value.
		/// </summary>
		private int maxRamp = 255;

		/// <summary>
		/// Whether the wireframe is enabled.
		/// </summary>
		private bool isGridEnabled;

		/// <summary>
		/// Whether shadow is enabled.
		/// </summary>
		private bool isShadowEnabled = true;

		/// <summary>
		/// Whether wireframe is enabled.
		/// </summary>
		private bool isWireframeEnabled;

		/// <summary>
		/// Whether the wireframe with a dark gray grid is enabled.
		/// </summary>
		private bool isWireframeAnaGridEnabled;

		/// <summary>
		/// The minimal factor scaled to set the z property.
		/// </summary>
		private double minFactorScaled = 1.0;

		/// <summary>
		/// The maximal factor scaled to set the z property.
		/// </summary>
		private double maxFactorScaled = 50.0;

		/// <summary>
		/// Whether the guide plane is enabled.
		/// </summary>
		private bool isGuidePlaneEnabled;

		/// <summary>
		/// Whether is scale enabled.
		/// </summary>
		private bool isScaleEnabled = true;

		/// <summary>
		/// Whether is home enabled.
		/// </summary>
		private bool isHomeEnabled = true;

		/// <summary>
		/// Whether the boundaries of the image should be drawn
		/// </summary>
		private bool drawSideBoundaries = true;

		/// <summary>
		/// Wether the 2.5 dimensional profile is enabled.
		/// </summary>
		private bool isProfilesEnabled;

		/// <summary>
		/// Whether the 2.5 dimensional surface is enabled.
		/// </summary>
		private bool isSurfaceEnabled = true;

		/// <summary>
		/// Whether the 2.5 dimensional grid view is enabled.
		/// </summary>
		private bool isGridViewEnabled;

		/// <summary>
		/// Whether the 2.5 dimensional filled is enabled.
		/// </summary>
		private bool isFilledEnabled;

		/// <summary>
		/// Whether the 2.5 dimensional xy-coordinates are enabled.
		/// </summary>
		private bool isXYCoordinateEnabled = true;

		/// <summary>
		/// Whether the 2.5 dimensional x-coordinate is enabled.
		/// </summary>
		private bool isZCoordinateEnabled = true;

		/// <summary>
		/// The underlying image document of the series.
		/// </summary>
		private ImageDocument imgSeries;

		/// <summary>
		/// The bounds of the series.
		/// </summary>
		private SubsetBounds bounds;

		/// <summary>
		/// Number of Slices of the Image.
		/// </summary>
		private int imgSeriesSlicesCount;

		/// <summary>
		/// The busy mode counter.
		/// </summary>
		private int busyModeCounter;

		/// <summary>
		/// The series setting for this view.
		/// </summary>
		private readonly Image2_5dSeriesSetting image25dSeriesSetting = new Image2_5dSeriesSetting();

		/// <summary>
		/// The preview series.
		/// </summary>
		private Image2_5dSeries previewSer;

		/// <summary>
		/// The angle counter.
		/// </summary>
		private int angleCounter;

		/// <summary>
		/// The rotation series.
		/// </summary>
		private Image2_5dRotationSeries rotationSeries;

		/// <summary>
		/// The position series.
		/// </summary>
		private Image2_5dPositionListSeries positionSeries;

		/// <summary>
		/// The start stop series.
		/// </summary>
		private Image2_5dStartStopSeries startstopSeries;

		/// <summary>
		/// The over time series.
		/// </summary>
		private Image2_5dOverTimeSeries overTimeseries;

		/// <summary>
		/// The number of the preview series.
		/// </summary>
		private int seriesPreviewNum;

		/// <summary>
		/// A wrapper map for direct descendant of WPF Visual class.
		/// </summary>
		// ReSharper disable once InconsistentNaming
		public new delegate void StateChangedDelegate();

		/// <summary>
		/// A wrapper event for Propertychanged of direct descendant of WPF Visual class.
		/// </summary>
		// ReSharper disable once InconsistentNaming
		public event StateChangedDelegate StateChanged {
			// Handlers are kept in the private stateChangedHandler delegate rather than an event
			// field, so DispatcherTimer_Tick can invoke it directly. PlayPreviewSeries2_5D adds
			// the frame handler here and StopPreviewSeries2_5D removes it.
			add { stateChangedHandler += value; }
			remove { stateChangedHandler -= value; }
		}

		/// <summary>
		/// The StateChanged eventhandler, used to access it by this viewmodel.
		/// </summary>
		private StateChangedDelegate stateChangedHandler;

		/// <summary>
		/// The Dispatchertimer used to disply the preview
		/// </summary>
		private readonly DispatcherTimer dispatcherTimer = new DispatcherTimer();
		#endregion fields

		#region values for states
		/// <summary>
		/// The current horizontal angle X.
		/// </summary>
		private double currentAngleX = -1;

		/// <summary>
		/// The current vertical angle Z.
		/// </summary>
		private double currentAngleZ = -1;

		/// <summary>
		/// The current zoom value.
		/// </summary>
		private double currentZoom = -1;

		/// <summary>
		/// The current z scale.
		/// </summary>
		private double currentZScale = -1;

		/// <summary>
		/// The current time position value.
		/// </summary>
		private double currentTPosition = -1;
		#endregion values for states
		#endregion members

		#region constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="Image2_5dViewModel"/> class.
		/// </summary>
		public Image2_5dViewModel() : base(true /*Reduced - No need to create DataMapping, ChannelColorSetting, Binding and so on.*/) {
			// Initialize fills the mode list and selects Surface through its setter, which calls
			// Render. Render returns at once while the view is not active (IsActive), so in that
			// case the first mesh comes from OnActivated.
			Initialize();
			Render();

			// Series setting changes, such as zoom in percent or bounds, reach
			// OnRenderSettingChanged(string) through the PropertyChanged adapter further down.
			image25dSeriesSetting.PropertyChanged += OnRenderSettingChanged;
			// Starts at a fixed zoom factor of 1 with auto zoom off. SetHome later switches auto
			// zoom on, which then uses the factor kept by SetAutoZoomFactor.
			IsAutoZoom = false;
			Zoom = 1;
			AreToolsEnabled = false;
			// Hides the generic graphics options group for this view's data context.
			OptionsVisibilities.RegisterDataContext("Graphics", Visibility.Collapsed);
			DrawSideBoundaries = true;
		}
		#endregion constructor

		#region properties
		/// <summary>
		/// Gets or sets the height of the light.
		/// </summary>
		/// <value>The height of the light.</value>
		public double LightHeight {
			get { return lightHeight; }
			set {
				if (lightHeight != value) {
					lightHeight = value;
					OnPropertyChanged("LightHeight");
				}
			}
		}

		/// <summary>
		/// Gets or sets the outer angle.
		/// </summary>
		/// <value>The outer angle.</value>
		public double OuterAngle {
			get { return outerAngle; }
			set {
				if (outerAngle != value) {
					outerAngle = value;
					OnPropertyChanged("OuterAngle");
				}
			}
		}

		/// <summary>
		/// Gets or sets the inner angle.
		/// </summary>
		/// <value>The inner angle.</value>
		public double InnerAngle {
			get { return innerAngle; }
			set {
				if (innerAngle != value) {
					innerAngle = value;
					OnPropertyChanged("InnerAngle");
				}
			}
		}

		/// <summary>
		/// Gets or sets the ambient.
		/// </summary>
		/// <value>The ambient.</value>
		public double Ambient {
			get { return ambient; }
			set {
				if (ambient != value) {
					ambient = value;
					OnPropertyChanged("Ambient");
				}
			}
		}

		/// <summary>
		/// Gets or sets the specular.
		/// </summary>
		/// <value>The specular.</value>
		public double Specular {
			get { return specular; }
			set {
				if (specular != value) {
					specular = value;
					// Specular and Shininess patch the material of the existing mesh in place
					// through UpdateSpecularPower instead of rebuilding it with Render. The mesh
					// builders read the same two values when they create a new material, so both
					// paths give the same look.
					UpdateSpecularPower();
					OnPropertyChanged("Specular");
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [draw side boundaries].
		/// </summary>
		/// <value><c>true</c> if [draw side boundaries]; otherwise, <c>false</c>.</value>
		public bool DrawSideBoundaries {
			get { return drawSideBoundaries; }
			set {
				if (drawSideBoundaries != value) {
					drawSideBoundaries = value;
					// Only the surface builder reads DrawSideBoundaries, but Render runs in every
					// mode, so the change shows at once when surface mode is active.
					Render();
					OnPropertyChanged("DrawSideBoundaries");
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [invert z].
		/// </summary>
		/// <value><c>true</c> if [invert z]; otherwise, <c>false</c>.</value>
		public bool InvertZ {
			get { return invertZ; }
			set {
				if (invertZ != value) {
					invertZ = value;
					// Inversion happens inside Render on the height array, where each value
					// becomes the maximum minus the value, so the mesh has to be rebuilt for the
					// change to show.
					Render();
					OnPropertyChanged("InvertZ");
				}
			}
		}

		/// <summary>
		/// Gets or sets the shininess.
		/// </summary>
		/// <value>The shininess.</value>
		public double Shininess {
			get { return shininess; }
			set {
				if (shininess != value) {
					shininess = value;
					UpdateSpecularPower();
					OnPropertyChanged("Shininess");
				}
			}
		}

		/// <summary>
		/// Gets or sets the total Z scale.
		/// </summary>
		/// <value>The total Z scale.</value>
		public double TotalZScale {
			get { return totalZScale; }
			set {
				// No equality check: every assignment raises a notification, including the
				// assignments that write saved values back after a series or preview.
				totalZScale = value;
				OnPropertyChanged("TotalZScale");
			}
		}

		/// <summary>
		/// Gets or sets the maximal X value for the guide plane.
		/// </summary>
		/// <value>The maximal X value.</value>
		public double MaxGuidePlaneX {
			get { return maxGuidePlaneX; }
			set {
				// Comparison and storage both truncate to int. With 337 stored, assigning 337.9
				// counts as no change, while assigning 338.2 stores 338 and notifies.
				if (maxGuidePlaneX != (int)value) {
					maxGuidePlaneX = (int)value;
					OnPropertyChanged("MaxGuidePlaneX");
				}
			}
		}

		/// <summary>
		/// Gets or sets the maximal Y value for the guide plane.
		/// </summary>
		/// <value>The maximal Y value.</value>
		public double MaxGuidePlaneY {
			get { return maxGuidePlaneY; }
			set {
				if (maxGuidePlaneY != (int)value) {
					maxGuidePlaneY = (int)value;
					OnPropertyChanged("MaxGuidePlaneY");
				}
			}
		}

		/// <summary>
		/// Gets or sets the change X value for the guide plane.
		/// </summary>
		/// <value>The change X value.</value>
		public double ChangeGuidePlaneX {
			get { return changeGuidePlaneX; }
			set {
				changeGuidePlaneX = value;
				OnPropertyChanged("ChangeGuidePlaneX");
			}
		}

		/// <summary>
		/// Gets or sets the change Y value for the guide plane.
		/// </summary>
		/// <value>The change Y value.</value>
		public double ChangeGuidePlaneY {
			get { return changeGuidePlaneY; }
			set {
				changeGuidePlaneY = value;
				OnPropertyChanged("ChangeGuidePlaneY");
			}
		}

		/// <summary>
		/// Gets or sets the tick frequency X value for the guide plane.
		/// </summary>
		/// <value>The tick frequency X value.</value>
		public double TickFrequencyGuidePlaneX {
			get { return tickFrequencyGuidePlaneX; }
			set {
				if (tickFrequencyGuidePlaneX != value) {
					tickFrequencyGuidePlaneX = value;
					OnPropertyChanged("TickFrequencyGuidePlaneX");
				}
			}
		}

		/// <summary>
		/// Gets or sets the tick frequency Y value for the guide plane.
		/// </summary>
		/// <value>The tick frequency Y value.</value>
		public double TickFrequencyGuidePlaneY {
			get { return tickFrequencyGuidePlaneY; }
			set {
				if (tickFrequencyGuidePlaneY != value) {
					tickFrequencyGuidePlaneY = value;
					OnPropertyChanged("TickFrequencyGuidePlaneY");
				}
			}
		}

		/// <summary>
		/// Gets or sets the horizontal rotation angle. If the value is greater than 80 it returns 80, if it is lower than 0 it returns 0 and otherwise it returns the defined value.
		/// </summary>
		/// <value>The horizontal rotation angle.</value>
		public double AngleX {
			get {
				return angleX;
			}
			// Out-of-range values are clamped by assigning the limit back through this same
			// setter, so the clamped value is stored and notified: 95 ends as 80 and -10 ends as
			// 0.
			set {
				if (value > 80.0) {
					AngleX = 80.0;
				}
				else if (value < 0.0) {
					AngleX = 0.0;
				} else {
					angleX = value;
					OnPropertyChanged("AngleX");
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [is use color check].
		/// </summary>
		/// <value><c>true</c> if [is use color check]; otherwise, <c>false</c>.</value>
		public bool IsUseColorCheck {
			get { return isUseColorCheck; }
			set {
				// Decides whether the textured modes use the view's own display setting (colors)
				// or the gray bitmap that also supplies the heights. Render picks the bitmap, so
				// it runs again.
				isUseColorCheck = value;
				OnPropertyChanged("IsUseColorCheck");
				Render();
			}
		}

		/// <summary>
		/// Gets or sets the step.
		/// </summary>
		/// <value>The step.</value>
		public double Step {
			get { return step; }
			set {
				step = value;
				OnPropertyChanged("Step");
			}
		}

		/// <summary>
		/// Gets or sets the width factor.
		/// </summary>
		/// <value>The width factor.</value>
		public double WidthFactor {
			// Each render mode keeps its own width factor, so switching modes brings back that
			// mode's last value. The getter returns 0 only for a mode value outside the four
			// cases.
			get {
				double ret = 0.0;
				switch (SelectedRenderMode) {
					case RenderMode.Surface:
						ret = surfaceWidthFactor;
						break;
					case RenderMode.Filled:
						ret = filledWidthFactor;
						break;
					case RenderMode.Profiles:
						ret = profileWidthFactor;
						break;
					case RenderMode.Grid:
						ret = gridWidthFactor;
						break;
				}
				return ret;
			}

			// The value goes into the shared widthFactor field, which CreateLineGrid reads, and
			// into the selected mode's own field, which the surface and profile builders read.
			set {
				widthFactor = value;
				switch (SelectedRenderMode) {
					case RenderMode.Surface:
						surfaceWidthFactor = value;
						break;
					case RenderMode.Filled:
						filledWidthFactor = value;
						break;
					case RenderMode.Profiles:
						profileWidthFactor = value;
						break;
					case RenderMode.Grid:
						gridWidthFactor = value;
						break;
				}
				OnPropertyChanged("WidthFactor");
				Render();
			}
		}

		/// <summary>
		/// Gets or sets the height factor.
		/// </summary>
		/// <value>The height factor.</value>
		public double HeightFactor {
			get { 
				return heightFactor; 
			}

			set {
				heightFactor = value;
				OnPropertyChanged("HeightFactor");
				Render();
			}
		}


		/// <summary>
		/// Gets or sets the image to texture.
		/// </summary>
		/// <value>The image to texture.</value>
		public Brush TextureBrush {
			get { return textureBrush; }
			set {
				textureBrush = value;
				OnPropertyChanged("TextureBrush");
			}
		}

		/// <summary>
		/// Gets the 2.5 dimensional profile model.
		/// </summary>
		/// <value>
		/// The profile.
		/// </value>
		public Model3DGroup ProfileModelGroup {
			get {
				return profileModelGroup;
			}
		}
		
		/// <summary>
		/// Gets the visual view for 2.5 dimensional profiles.
		/// </summary>
		/// <value>
		/// The lines visual.
		/// </value>
		public ModelVisual3D LinesVisual {
			get {
				return linesVisual;
			}
		}


		/// <summary>
		/// Gets or sets the vertical rotation angle. If the value is greater than 180 it returns 180 and if it is lower than -180 it returns -180. Otherwise the passed value is set.
		/// </summary>
		/// <value>The vertical rotation angle.</value>
		public double AngleZ {
			get {
				return angleZ;
			}

			// Values beyond ±180 are clamped to the limit and written to the field directly. Only
			// in-range values go through the branch that raises the notification.
			set {
				if (value > 180) {
					angleZ = 180;
				}
				else if (value < -180) {
					angleZ = -180;
				} else {
					angleZ = value;
					OnPropertyChanged("AngleZ");
				}
			}
		}

		/// <summary>
		/// Gets the render modes.
		/// </summary>
		/// <value>The render modes.</value>
		public ObservableCollection<MetadataListItem> RenderModes {
			get { return renderModes; }
		}

		/// <summary>
		/// Gets or sets the selected render mode.
		/// </summary>
		/// <value>The selected render mode.</value>
		public RenderMode SelectedRenderMode {
			get { return selectedRenderMode; }
			// Also raises WidthFactor, because that getter returns the factor of the selected mode
			// and the bound control must show the new mode's value.
			set {
				selectedRenderMode = value;
				OnPropertyChanged("SelectedRenderMode");
				OnPropertyChanged("WidthFactor");
				Render();
			}
		}

		/// <summary>
		/// Gets the bits per pixel.
		/// </summary>
		/// <value>The bits per pixel.</value>
		public int BitsPerPixel {
			get { return bitsPerPixel; }
			set {
				if (bitsPerPixel != value) {
					bitsPerPixel = value;
					OnPropertyChanged("BitsPerPixel");
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [is threshold enabled].
		/// </summary>
		/// <value><c>true</c> if [is threshold enabled]; otherwise, <c>false</c>.</value>
		public bool IsThresholdEnabled {
			get { return isThresholdEnabled; }
			set {
				isThresholdEnabled = value;
				OnPropertyChanged("IsThresholdEnabled");
			}
		}

		/// <summary>
		/// Gets or sets the threshold.
		/// </summary>
		/// <value>The threshold.</value>
		public int Threshold {
			get { return threshold; }
			set {
				threshold = value;
				OnPropertyChanged("Threshold");
			}
		}

		/// <summary>
		/// Gets or sets the minimal threshold value.
		/// </summary>
		/// <value>The minimal threshold value.</value>
		public int MinThreshold {
			get { return minThreshold; }
			set {
				minThreshold = value;
				OnPropertyChanged("MinThreshold");
			}
		}

		/// <summary>
		/// Gets or sets the maximum threshold value.
		/// </summary>
		/// <value>The maximum threshold value.</value>
		public int MaxThreshold {
			get { return maxThreshold; }
			set {
				maxThreshold = value;
				OnPropertyChanged("MaxThreshold");
			}
		}

		/// <summary>
		/// Gets or sets the ramp.
		/// </summary>
		/// <value>The ramp.</value>
		public int Ramp {
			get { return ramp; }
			set {
				ramp = value;
				OnPropertyChanged("Ramp");
			}
		}

		/// <summary>
		/// Gets or sets the minimal ramp value.
		/// </summary>
		/// <value>The minimal ramp value.</value>
		public int MinRamp {
			get { return minRamp; }
			set {
				minRamp = value;
				OnPropertyChanged("MinRamp");
			}
		}

		/// <summary>
		/// Gets or sets the maximal ramp value.
		/// </summary>
		/// <value>The maximal ramp value.</value>
		public int MaxRamp {
			get { return maxRamp; }
			set {
				maxRamp = value;
				OnPropertyChanged("MaxRamp");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [is shadow enabled].
		/// </summary>
		/// <value><c>true</c> if [is shadow enabled]; otherwise, <c>false</c>.</value>
		public bool IsShadowEnabled {
			get { return isShadowEnabled; }
			set {
				isShadowEnabled = value;
				OnPropertyChanged("IsShadowEnabled");
			}
		}

		/// <summary>
		/// Gets or sets the minimal factor scaled.
		/// </summary>
		/// <value>The minimal factor scaled.</value>
		public double MinFactorScaled {
			get { return minFactorScaled; }
			set {
				minFactorScaled = value;
				OnPropertyChanged("MinFactorScaled");
			}
		}

		/// <summary>
		/// Gets or sets the maximal factor scaled.
		/// </summary>
		/// <value>The maximal factor scaled.</value>
		public double MaxFactorScaled {
			get { return maxFactorScaled;	}
			set {
				maxFactorScaled = value;
				OnPropertyChanged("MaxFactorScaled");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [is grid enabled].
		/// </summary>
		/// <value><c>true</c> if [is grid enabled]; otherwise, <c>false</c>.</value>
		public bool IsGridEnabled {
			get { return isGridEnabled; }
			set {
				isGridEnabled = value;
				OnPropertyChanged("IsGridEnabled");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [is scale enabled].
		/// </summary>
		/// <value><c>true</c> if [is scale enabled]; otherwise, <c>false</c>.</value>
		public bool IsScaleEnabled {
			get { return isScaleEnabled; }
			set {
				isScaleEnabled = value;
				OnPropertyChanged("IsScaleEnabled");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [is wireframe enabled].
		/// </summary>
		/// <value><c>true</c> if [is wireframe enabled]; otherwise, <c>false</c>.</value>
		public bool IsWireframeEnabled {
			get { return isWireframeEnabled; }
			set {
				isWireframeEnabled = value;
				OnPropertyChanged("IsWireframeEnabled");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [is wireframe ana grid enabled].
		/// </summary>
		/// <value><c>true</c> if [is wireframe ana grid enabled]; otherwise, <c>false</c>.</value>
		public bool IsWireframeAnaGridEnabled {
			get { return isWireframeAnaGridEnabled; }
			set {
				isWireframeAnaGridEnabled = value;
				// Sets both flags through their properties, so each raises its own notification.
				// Setting false clears both, even if one of them had been turned on separately.
				IsGridEnabled = value;
				IsWireframeEnabled = value;
				OnPropertyChanged("IsWireframeAnaGridEnabled");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [is guide plane enabled].
		/// </summary>
		/// <value><c>true</c> if [is guide plane enabled]; otherwise, <c>false</c>.</value>
		public bool IsGuidePlaneEnabled {
			get { return isGuidePlaneEnabled; }
			set {
				isGuidePlaneEnabled = value;
				OnPropertyChanged("IsGuidePlaneEnabled");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [is home enabled].
		/// </summary>
		/// <value><c>true</c> if [is home enabled]; otherwise, <c>false</c>.</value>
		public bool IsHomeEnabled {
			get { return isHomeEnabled; }
			set {
				isHomeEnabled = value;
				OnPropertyChanged("IsHomeEnabled");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [is profiles enabled].
		/// </summary>
		/// <value><c>true</c> if [is profiles enabled]; otherwise, <c>false</c>.</value>
		public bool IsProfilesEnabled {
			get { return isProfilesEnabled; }
			set {
				isProfilesEnabled = value;
				// Enabling selects Profiles mode, and the SelectedRenderMode setter re-renders.
				// Disabling changes only this flag and leaves the mode as it is; the same pattern
				// holds for the grid view, filled and surface flags below.
				if (isProfilesEnabled)
					SelectedRenderMode = RenderMode.Profiles;
				OnPropertyChanged("IsProfilesEnabled");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [is grid view enabled].
		/// </summary>
		/// <value><c>true</c> if [is grid view enabled]; otherwise, <c>false</c>.</value>
		public bool IsGridViewEnabled {
			get { return isGridViewEnabled; }
			set {
				isGridViewEnabled = value;
				if (isGridViewEnabled)
					SelectedRenderMode = RenderMode.Grid;
				OnPropertyChanged("IsGridViewEnabled");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [is filled enabled].
		/// </summary>
		/// <value><c>true</c> if [is filled enabled]; otherwise, <c>false</c>.</value>
		public bool IsFilledEnabled {
			get { return isFilledEnabled; }
			set {
				isFilledEnabled = value;
				if (isFilledEnabled)
					SelectedRenderMode = RenderMode.Filled;
				OnPropertyChanged("IsFilledEnabled");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [is surface enabled].
		/// </summary>
		/// <value><c>true</c> if [is surface enabled]; otherwise, <c>false</c>.</value>
		public bool IsSurfaceEnabled {
			get { return isSurfaceEnabled; }
			set {
				isSurfaceEnabled = value;
				if (isSurfaceEnabled)
					SelectedRenderMode = RenderMode.Surface;
				OnPropertyChanged("IsSurfaceEnabled");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [is XY-coordinate enabled].
		/// </summary>
		/// <value><c>true</c> if [is XY-coordinate enabled]; otherwise, <c>false</c>.</value>
		public bool IsXYCoordinateEnabled {
			get { return isXYCoordinateEnabled; }
			set {
				isXYCoordinateEnabled = value;
				OnPropertyChanged("IsXYCoordinateEnabled");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [is z-coordinate enabled].
		/// </summary>
		/// <value><c>true</c> if [is z-coordinate enabled]; otherwise, <c>false</c>.</value>
		public bool IsZCoordinateEnabled {
			get { return isZCoordinateEnabled; }
			set {
				isZCoordinateEnabled = value;
				OnPropertyChanged("IsZCoordinateEnabled");
			}
		}

		/// <summary>
		/// Gets the image series setting.
		/// </summary>
		/// <value>The image2_5d series setting.</value>
		public Image2_5dSeriesSetting Image2_5dSeriesSetting {
			get { return image25dSeriesSetting; }
		}
		#endregion properties

		#region methods
		/// <summary>
		/// Supportses the document.
		/// </summary>
		/// <param name="document">The document.</param>
		/// <returns>Whether the document is supported.</returns>
		public static new bool SupportsDocument(Zenlelio.Micro.Document.DocumentBase document) {
			// A view can open a document only when it is an image with at least one sub-block and
			// tile updates are not suppressed. Render repeats the sub-block check before sampling.
			ImageDocument imageDocument = document as ImageDocument;

			if (imageDocument == null) {
				return false;
			}
			if (imageDocument.SubBlocks.Count < 1 || imageDocument.SuppressUpdateForTiles) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Sets the image to the defaults. (home values)
		/// </summary>
		public void SetHome() {
			// Home values equal the field defaults of 45 and -45 degrees, with the Z scale at 1
			// and auto zoom back on.
			AngleX = 45.0;
			AngleZ = -45.0;
			TotalZScale = 1.0;
			IsAutoZoom = true;
		}

		/// <summary>
		/// Sets the normalized Z angle. This has an influence to the profile lines,
		/// which are drawn either as horizontal or vertical lines.
		/// </summary>
		/// <param name="normalizedZAngle">The normalized Z angle.</param>
		public void SetNormalizedZAngle(double normalizedZAngle) {
			// Only profile mode depends on the view angle. Lines are vertical when the normalized
			// angle lies strictly inside 45..135 or 245..315 and horizontal otherwise: 90 and 250
			// give vertical lines, while 0, 180 and 240 give horizontal ones. Render runs only
			// when the orientation flips, so a continuous rotation does not rebuild the mesh on
			// every step.
			if (SelectedRenderMode == RenderMode.Profiles) {
				bool newHorizontalProfileLines = true;
				if ((normalizedZAngle > 45 && normalizedZAngle < 135) ||
					(normalizedZAngle > 245 && normalizedZAngle < 315))
					newHorizontalProfileLines = false;
				else
					newHorizontalProfileLines = true;

				//Update Profilemode
				if (horizontalProfileLines != newHorizontalProfileLines) {
					horizontalProfileLines = newHorizontalProfileLines;
					Render();
				}
			}
		}

		/// <summary>
		/// Resets the lights.
		/// </summary>
		public void ResetLights() {
			Ambient = 50.0;
			Specular = 20.0;
			Shininess = 50.0;
			LightHeight = 2.0;
		}

		/// <summary>
		/// Sets the automatic zoom factor.
		/// </summary>
		/// <param name="autoZoomFactor">The automatic zoom factor.</param>
		public void SetAutoZoomFactor(double autoZoomFactor) {
			// A zero factor is ignored, so GetAutoZoomFactor never returns 0; the field starts at
			// 1.
			if (autoZoomFactor != 0.0) {
				this.autoZoomFactor = autoZoomFactor;
			}
		}

		/// <summary>
		/// Creates a snapshot of the current 2.5D-view.
		/// </summary>
		public void CreateSnapshot() {
			CreateSeries(null);
		}

		/// <summary>
		/// Creates the series.
		/// </summary>
		/// <param name="series">The series.</param>
		public void CreateSeries(Image2_5dSeries series) {
			// Fill parameters of selected preview series.
			Image2_5dRotationSeries rotSer = null;
			// Only the variable for the detected series type is set, and seriesType picks the loop
			// below. Rotation, position list and start/stop series are tested with is in that
			// order. The over-time case requires the exact type, so a subclass of
			// Image2_5dOverTimeSeries matches no case.
			Image2_5dPositionListSeries posSer = null;
			Image2_5dStartStopSeries startStopSer = null;
			Image2_5dOverTimeSeries overTSer = null;
			int seriesType = 0;

			if (series is Image2_5dRotationSeries) {
				rotSer = (Image2_5dRotationSeries)series;
				seriesType = 1;
			} else if (series is Image2_5dPositionListSeries) {
				posSer = (Image2_5dPositionListSeries)series;
				// NeedsInterpolation stays set while the recording runs and is cleared after the
				// position loop.
				posSer.NeedsInterpolation = true;
				seriesType = 2;
			} else if (series is Image2_5dStartStopSeries) {
				startStopSer = (Image2_5dStartStopSeries)series;
				seriesType = 3;
			} else if (series != null && series.GetType() == typeof(Image2_5dOverTimeSeries)) {
				overTSer = (Image2_5dOverTimeSeries)series;
				seriesType = 4;
			}

			// Save old state parameters for revert to create series.
			currentAngleX = angleX;
			currentAngleZ = angleZ;
			currentZoom = Zoom;

			// The new document receives one sub-block per captured frame from
			// GetSeriesBitmapSources, which also initializes the document on the first capture.
			imgSeries = new ImageDocument();

			// Bounds of series in the y direction depends on the number of frames (Padding).
			bounds = new SubsetBounds(((ImageDocument)Data).Bounds.SizeX, ((ImageDocument)Data).Bounds.SizeY) {
				SizeC = 1,
				SizeR = series != null ? series.NumberOfFrames : 1
			};

			// reset=true zeroes the counter before the increment, so the wait cursor shows even if
			// an earlier BusyMode(true) was left unbalanced. The finally block below balances this
			// call.
			BusyMode(true, true);

			double total = series != null ? series.NumberOfFrames : 1;
			// The job reads progress through its lambda: it is 1/total before the first frame and
			// a percentage after that.
			double progress = 1/total;

			bool notCancelled = true;
			Exception error = null;
			// The lambdas capture progress, error and notCancelled, so the frame loops and the job
			// share the same variables. Cancelling in the job only sets notCancelled to false,
			// which the loops test before each frame.
			var job = ProgressJob.Create(() => progress, () => error, () => {
				notCancelled = false;
			});
			job.Name = "2.5D Series";
			job.Message = "Rendering 2.5D Series...";

			ApplicationJobManager.Instance.Add(job);

			try {
				switch (seriesType) {
					// Snapshot
					case 0:
						if (series == null) {
							image25dSeriesSetting.Apply = true;
						}
						break;

					// CameraViewOrientationSeries
					case 1:
						// Each frame reports progress (frame 9 of 36 angles gives 25.5), calls
						// DoEvents, sets the angle, and then sets Apply to true to request a
						// capture. GetSeriesBitmapSources resets Apply to false, so every frame
						// sets it from false to true again.
						for (int i = 0; (notCancelled) && i < rotSer.ActualAngles.Count; ++i) {
							progress = (i * 100.0) / rotSer.ActualAngles.Count + 0.5;
							DispatcherHelper.DoEvents();
							// Update the angle value depending on which view we have.
							var name = rotSer.Name;
							// The rotation series name selects the axis; any other name leaves
							// both angles unchanged for every frame.
							switch (name) {
								case "TurnAroundX":
									AngleX = rotSer.ActualAngles[i];
									break;
								case "TurnAroundZ":
									AngleZ = rotSer.ActualAngles[i];
									break;
							}
							// Make screenshot.
							image25dSeriesSetting.Apply = true;
						}
						break;

					// Image2_5dPositionListSeries
					case 2:
						// Loop through all PositionList items.
						for (int i = 0; (notCancelled) && i < posSer.Positions.Count; ++i) {
							progress = (i * 100.0) / posSer.Positions.Count + 0.5;
							DispatcherHelper.DoEvents();
							// Set stored parameters in PositionList view.
							AngleX = posSer.Positions[i].PositionX;
							AngleZ = posSer.Positions[i].PositionZ;
							// Positions store zoom in percent, while the view's Zoom is a factor:
							// 150 becomes 1.5. The start/stop loop below converts its zoom values
							// the same way.
							Zoom = posSer.Positions[i].PositionZoom / 100;

							// Only automatic lighting needed for PositionList series. 
							if (posSer.IsLightingAnimated) {
								// Lighting and Z scale follow the stored positions only when the
								// series animates them; otherwise the current values stay for
								// every frame.
								Ambient = posSer.Positions[i].PositionAmbient;
								Shininess = posSer.Positions[i].PositionShininess;
								Specular = posSer.Positions[i].PositionSpecular;
								LightHeight = posSer.Positions[i].PositionLightHeight;
							}

							// Only Z Scaling needed for PositionList series.
							if (posSer.IsZScalingAnimated) {
								TotalZScale = posSer.Positions[i].PositionZScaling;
							}

							// Not for PositionList series T is not part of the definition.
							if (Dimensions.Contains("T")) {
								// When the image has a time dimension, each position also selects
								// its time point. Render is called directly so the frame shows
								// that time point before the capture request.
								Dimensions["T"].Current = posSer.Positions[i].PositionTime;
								Render(); // Update display to get the right t-position for the series.
							}

							// Make screenshot.
							image25dSeriesSetting.Apply = true;
						}
						// Clears the interpolation flag that was set when the position series was
						// detected.
						posSer.NeedsInterpolation = false;
						break;

					// Image2_5dStartStopSeries
					case 3:
						for (int i = 0; (notCancelled) && i < startStopSer.ActualAnglesX.Count; ++i) {
							progress = (i * 100.0) / startStopSer.ActualAnglesX.Count + 0.5;
							DispatcherHelper.DoEvents();
							// Update the angle value depending in which view we have.
							if (startStopSer.StartAngleX != startStopSer.StopAngleX) {
								AngleX = startStopSer.ActualAnglesX[i];
							}
							if (startStopSer.StartAngleZ != startStopSer.StopAngleZ) {
								AngleZ = startStopSer.ActualAnglesZ[i];
							}
							if (startStopSer.StartZoom != startStopSer.StopZoom) {
								Zoom = startStopSer.ActualZoomValues[i] / 100;
							}

							// Make screenshot.
							image25dSeriesSetting.Apply = true;
						}
						break;

					// Image2_5dOverTimeSeries
					case 4:
						// Each time point is set on the T dimension and rendered before the
						// capture request.
						for (int i = 0; (notCancelled) && i < overTSer.ActualTimePoints.Count; ++i) {
							progress = (i * 100.0) / overTSer.ActualTimePoints.Count + 0.5;
							DispatcherHelper.DoEvents();
							Dimensions["T"].Current = overTSer.ActualTimePoints[i];
							Render(); // Update display to get the right t-position for the series.
							// Make screenshot.
							image25dSeriesSetting.Apply = true;
						}
						break;
				}

				// AngleX is written back only when it was saved (not -1) and has changed. The slot
				// is then reset to -1, so the next preview or series starts without saved state.
				if (currentAngleX != angleX && currentAngleX != -1) {
					AngleX = currentAngleX;
					currentAngleX = -1;
				}

				if (currentAngleZ != angleZ && currentAngleZ != -1) {
					AngleZ = currentAngleZ;
					currentAngleZ = -1;
				}

				if (currentZoom != Zoom && currentZoom != -1) {
					Zoom = currentZoom;
					currentZoom = -1;
				}

				if (currentZScale != TotalZScale && currentZScale != -1) {
					TotalZScale = currentZScale;
					currentZScale = -1;
				}

				if (Dimensions.Contains("T") && currentTPosition != Dimensions["T"].Current && currentTPosition != -1) {
					Dimensions["T"].Current = (int)currentTPosition;
					currentTPosition = -1;
				}

				// The slice counter goes back to 0, so the next series numbers its sub-blocks from
				// StartR 0 again.
				imgSeriesSlicesCount = 0;

				// Only an uncancelled recording becomes a visible document, marked as modified. A
				// cancelled one is not added, and the job's error lambda now reports an
				// OperationCanceledException.
				if (notCancelled) {
					DocumentContainerArea.Instance.Add(imgSeries);
					imgSeries.IsModified = true;
				}
				else {
					error = new OperationCanceledException("Operation canceled by user.");
				}
			}
			catch (Exception ex) {
				// The exception is stored for the job's error lambda and rethrown. The finally
				// block removes the job and undoes the busy cursor in every case.
				error = ex;
				throw;
			}
			finally {
				ApplicationJobManager.Instance.Remove(job);
				BusyMode(false);
			}
		}


		/// <summary>
		/// Gets the series bitmap sources.
		/// </summary>
		/// <param name="fe">The fe.</param>
		public void GetSeriesBitmapSources(FrameworkElement fe) {
			// Renders the element into a bitmap of its current size, truncated to whole pixels, so
			// an element 800.6 wide gives 800 pixels.
			RenderTargetBitmap rtb = new RenderTargetBitmap((int)(fe.ActualWidth), (int)(fe.ActualHeight), 0, 0, PixelFormats.Default);
			rtb.Render(fe);

			double newWidth, newHeight;
			// The series takes the element size whenever it differs from the document's current
			// size. For an uninitialized series and an 800×600 element, the bounds become 800×600.
			newWidth = imgSeries.Bounds.SizeX != fe.ActualWidth ? fe.ActualWidth : bounds.SizeX;
			newHeight = imgSeries.Bounds.SizeY != fe.ActualHeight ? fe.ActualHeight : bounds.SizeY;
			bounds.SizeX = (int)newWidth;
			bounds.SizeY = (int)newHeight;

			// Init series with right bounds.
			if (!imgSeries.Bounds.ValidX || !imgSeries.Bounds.ValidY) {
				// The series document is initialized once, with the source image's pixel type,
				// while its X or Y bounds are not valid yet. Later frames only apply the bounds.
				imgSeries.Initialize(((ImageDocument)Data).PixelType, bounds);
			}
			imgSeries.ChangeBounds(bounds);

			// Create Document with BitmapSource.
			ImageDocument imgDoc = new ImageDocument();
			// The capture goes through a temporary document so it can be turned into a sub-block
			// through that document's display setting at scale 1.
			imgDoc.InitializeFromBitmapSource(rtb);
			ImageAccessor imgAcc = imgDoc.CreateAccessor().CloneAsStandaloneInstance();

			//Create ImageSubBlock from the ImageDocument
			ImageSubBlock subBlock = new ImageSubBlock();
			subBlock.InitializeFromBitmapSource(imgDoc.Metadata.DisplaySetting.GetBitmapSource(imgAcc, imgAcc.Bounds, 1));
			// StartR is the frame's position along R. The counter increments per capture and goes
			// back to 0 when CreateSeries finishes.
			subBlock.Bounds.StartR = imgSeriesSlicesCount++;
			imgSeries.SubBlocks.Add(subBlock);

			// Clearing Apply lets the next frame in CreateSeries request a new capture by setting
			// it to true.
			image25dSeriesSetting.Apply = false;
		}

		/// <summary>
		/// Checks if a series can be created.
		/// </summary>
		/// <param name="series">The series.</param>
		/// <returns>True if a series can be created, else false.</returns>
		public bool CanCreateSeries(Image2_5dSeries series) {
			// A rotation series can always be recorded, a position list needs at least two
			// positions, and a start/stop series needs a difference in X angle, Z angle or zoom.
			// An over-time series needs different start and end frames; any other series type
			// returns false.
			bool canCreateSeries = false;

			if (series is Image2_5dRotationSeries) {
				canCreateSeries = true;
			} else if (series is Image2_5dPositionListSeries) {
				if ((series as Image2_5dPositionListSeries).Positions != null) {
					if ((series as Image2_5dPositionListSeries).Positions.Count > 1) {
						canCreateSeries = true;
					}
				}
			} else if (series is Image2_5dStartStopSeries) {
				if ((series as Image2_5dStartStopSeries).StartAngleX != (series as Image2_5dStartStopSeries).StopAngleX ||
						(series as Image2_5dStartStopSeries).StartAngleZ != (series as Image2_5dStartStopSeries).StopAngleZ ||
						(series as Image2_5dStartStopSeries).StartZoom != (series as Image2_5dStartStopSeries).StopZoom) {
					canCreateSeries = true;
				}
			} else if (series.GetType() == typeof(Image2_5dOverTimeSeries)) {
				if ((series as Image2_5dOverTimeSeries).StartFrame != (series as Image2_5dOverTimeSeries).EndFrame) {
					canCreateSeries = true;
				}
			}
			return canCreateSeries;
		}



		#region Preview Series
		/// <summary>
		/// Plays the preview of the 2.5D series.
		/// </summary>
		/// <param name="series">The series.</param>
		public void PlayPreviewSeries2_5D(Image2_5dSeries series) {
			// Prepare preview.
			dispatcherTimer.Tick += DispatcherTimer_Tick;
			// The preview advances one frame per tick, every 170 ms. Tick is subscribed here and
			// removed in StopPreviewSeries2_5D. CanPlayPreviewSeries2_5D returns false while the
			// timer runs, which keeps a second start from subscribing the handler twice.
			dispatcherTimer.Interval = TimeSpan.FromMilliseconds(170);
			
			// previewSer is not cleared on stop, so it holds the last previewed series until the
			// next preview replaces it.
			this.previewSer = series;
			
			//Register state-changer.
			StateChanged += Image2_5dViewSeries_StateChanged;
			// Start Preview.
			dispatcherTimer.Start();
		}

		/// <summary>
		/// Dispatchers the timer_ tick.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		public void DispatcherTimer_Tick(object sender, EventArgs e) {
			// Fill parameters of selected preview series.
			if (previewSer is Image2_5dRotationSeries) {
				// The series type is detected again on every tick. seriesPreviewNum selects the
				// branch in Image2_5dViewSeries_StateChanged, and the typed fields give that
				// branch its series.
				rotationSeries = (Image2_5dRotationSeries)previewSer;
				seriesPreviewNum = 1;
				//Change Timer of isInPanoramaMode is true to get a faster rotation preview.
				TimeSpan nextInterval = rotationSeries.IsInPanoramaMode ? TimeSpan.FromMilliseconds(251) : dispatcherTimer.Interval;
				dispatcherTimer.Interval = nextInterval;
			} else if (previewSer is Image2_5dPositionListSeries) {
				positionSeries = (Image2_5dPositionListSeries)previewSer;
				positionSeries.NeedsInterpolation = true;
				seriesPreviewNum = 2;
			} else if (previewSer is Image2_5dStartStopSeries) {
				startstopSeries = (Image2_5dStartStopSeries)previewSer;
				seriesPreviewNum = 3;
			} else if (previewSer.GetType() == typeof(Image2_5dOverTimeSeries)) {
				overTimeseries = (Image2_5dOverTimeSeries)previewSer;
				seriesPreviewNum = 4;
			}



			// Save old state parameters for revert after preview.
			if (angleCounter == 0) {
				// angleCounter is 0 only before the first frame, because the frame handler
				// increments it after every frame, and on wrapping it resets to 0 and increments
				// to 1 in the same call. So the original state is saved once per preview. Z scale
				// and time position are saved only for position lists, or for time series when a T
				// dimension exists.
				currentAngleX = angleX;
				currentAngleZ = angleZ;
				currentZoom = Zoom;
				if (positionSeries != null || (overTimeseries != null && Dimensions.Contains("T"))) {
					currentZScale = totalZScale;
					if (Dimensions.Contains("T")) {
						currentTPosition = Dimensions["T"].Current;
						
					}
				}
			}

			// Invoking the wrapper delegate runs Image2_5dViewSeries_StateChanged, which applies
			// the next frame.
			stateChangedHandler();
		}

		/// <summary>
		/// Determines whether [can play preview series2_5 d] the specified series.
		/// </summary>
		/// <param name="series">The 2.5D series.</param>
		/// <returns>
		/// True if a series can start with its preview, else false.
		/// </returns>
		public bool CanPlayPreviewSeries2_5D(Image2_5dSeries series) {
			// Same rules as CanCreateSeries, except that zoom values are compared after rounding
			// to 5 decimals. A start of 100.000001 and a stop of 100 therefore do not count as a
			// change. A running preview also blocks starting another one.
			bool canPlay = false;

			if (series is Image2_5dRotationSeries) {
				canPlay = true;
			} else if (series is Image2_5dPositionListSeries) {
				if ((series as Image2_5dPositionListSeries).Positions != null) {
					if ((series as Image2_5dPositionListSeries).Positions.Count > 1) {
						canPlay = true;
					}
				}
			} else if (series is Image2_5dStartStopSeries) {
				if ((series as Image2_5dStartStopSeries).StartAngleX != (series as Image2_5dStartStopSeries).StopAngleX ||
						(series as Image2_5dStartStopSeries).StartAngleZ != (series as Image2_5dStartStopSeries).StopAngleZ ||
						Math.Round((series as Image2_5dStartStopSeries).StartZoom, 5) != Math.Round((series as Image2_5dStartStopSeries).StopZoom, 5)) {
					canPlay = true;
				}
			} else if (series.GetType() == typeof(Image2_5dOverTimeSeries)) {
				if ((series as Image2_5dOverTimeSeries).StartFrame != (series as Image2_5dOverTimeSeries).EndFrame) {
					canPlay = true;
				}
			}
			return canPlay && !dispatcherTimer.IsEnabled;
		}

		/// <summary>
		/// Determines whether [can stop preview series2_5 d] the specified series.
		/// </summary>
		/// <param name="series">The 2.5D series.</param>
		/// <returns>
		/// True if the preview can be stopped, else false.
		/// </returns>
		public bool CanStopPreviewSeries2_5D(Image2_5dSeries series) {
			// A preview can be stopped whenever the timer runs, whatever series is passed.
			return dispatcherTimer.IsEnabled;
		}

		/// <summary>
		/// Stops the preview of the 2.5D series.
		/// </summary>
		public void StopPreviewSeries2_5D() {
			// Returns early when no preview runs, so calls from OnDeactivated or OnDataChanged
			// without a preview change nothing.
			if (!dispatcherTimer.IsEnabled) {
				return;
			}

			// Detaches what PlayPreviewSeries2_5D attached and restores the 170 ms interval, which
			// the panorama case may have changed to 251 ms.
			dispatcherTimer.Stop();
			dispatcherTimer.Tick -= DispatcherTimer_Tick;
			dispatcherTimer.Interval = TimeSpan.FromMilliseconds(170);
			StateChanged -= Image2_5dViewSeries_StateChanged;

			//Revert old state parameters.
			if (currentAngleX != angleX && currentAngleX != -1) {
				AngleX = currentAngleX;
				currentAngleX = -1;
			}

			if (currentAngleZ != angleZ && currentAngleZ != -1) {
				AngleZ = currentAngleZ;
				currentAngleZ = -1;
			}

			if (currentZoom != Zoom && currentZoom != -1) {
				Zoom = currentZoom;
				currentZoom = -1;
			}

			// Z scale is reverted only for position lists that animate it. The list's
			// interpolation flag is cleared in either case.
			if (positionSeries != null) {
				if (currentZScale != TotalZScale && currentZScale != -1 && positionSeries.IsZScalingAnimated) {
					TotalZScale = currentZScale;
					currentZScale = -1;
				}

				if (Dimensions.Contains("T") && currentTPosition != Dimensions["T"].Current && currentTPosition != -1 && positionSeries.IsTimeAnimated) {
					Dimensions["T"].Current = (int)currentTPosition;
					currentTPosition = -1;
				}
				positionSeries.NeedsInterpolation = false;
			}

			// Clearing the counter and the typed series fields makes the next preview's first tick
			// save the state again and detect its series afresh.
			angleCounter = 0;
			rotationSeries = null;
			positionSeries = null;
			startstopSeries = null;
			overTimeseries = null;
		}
		#endregion Preview Series

		/// <summary>
		/// Corrects the number of frames depending on time points.
		/// </summary>
		/// <param name="series">The 2.5D-series.</param>
		public void FramesEqualToTimePoints(Image2_5dSeries series) {
			// For time series, sets the frame count to the inclusive number of frames from start
			// to end when it differs from end minus start. Start 2, end 9 and 20 frames gives 8
			// frames. Other series are left alone.
			Image2_5dOverTimeSeries overTSer = series as Image2_5dOverTimeSeries;
			if (overTSer != null) {
				if (overTSer.NumberOfFrames != (overTSer.EndFrame - overTSer.StartFrame))
					overTSer.NumberOfFrames = overTSer.EndFrame - overTSer.StartFrame + 1;
			}
		}

		/// <summary>
		/// Creates the image2_5d view image.
		/// </summary>
		public void CreateImage2_5dViewImage() {
			// The working cursor shows while handlers of the CreateImage2_5dViewImage notification
			// run synchronously. The previous cursor is put back even if a handler throws.
			Cursor oldCursor = Mouse.OverrideCursor;
			Mouse.OverrideCursor = Zenlelio.Micro.Resources.Cursors.Working;

			try {
				OnPropertyChanged("CreateImage2_5dViewImage");
			}
			finally {
				Mouse.OverrideCursor = oldCursor;
			}
		}

		/// <summary>
		/// Called when the data of the view changes.
		/// </summary>
		/// <param name="oldData">The old data.</param>
		/// <param name="newData">The new data.</param>
		protected override void OnDataChanged(object oldData, object newData) {
			base.OnDataChanged(oldData, newData);
			// New data sets the guide plane limits from the image's calibrated size and tells the
			// over-time settings how many time points exist.
			if (newData != null) {
				SetGuidPlaneMaximalValues(Data as ImageDocument);
				image25dSeriesSetting.Series.OverTime.TotalTimePoints = (Data as ImageDocument).Bounds.SizeT;
			}
			// Removing the data while a preview runs stops the preview, so its timer no longer
			// drives a view without data.
			if (newData == null && oldData != null && dispatcherTimer.IsEnabled) {
				StopPreviewSeries2_5D();
			}
			// Position lists may animate time only when the current dimensions include T.
			image25dSeriesSetting.Series.PositionList.IsTimeAnimatable = Dimensions.Contains("T");
		}

		/// <summary>
		/// Gets the automatic zoom factor.
		/// </summary>
		/// <returns>The automatic zoom factor.</returns>
		protected override double GetAutoZoomFactor() {
			return autoZoomFactor;
		}

		/// <summary>
		/// Gets the extent of the view.
		/// </summary>
		/// <returns>The extent.</returns>
		protected override Size GetExtent() {
			ImageDocument imageDocument = Data as ImageDocument;
			if (imageDocument != null) {
				// The extent is the image's pixel size. A plugin may replace it; without a plugin
				// or an image document, the base class decides.
				double width = imageDocument.CreateAccessor().Bounds.SizeX;
				double height = imageDocument.CreateAccessor().Bounds.SizeY;
				if (Plugin != null) {
					return Plugin.ChangeExtent(new Size(width, height));
				}
			}
			return base.GetExtent();
		}

		/// <summary>
		/// Called when the view is activated.
		/// </summary>
		protected override void OnActivated() {
			base.OnActivated();
			// Render does nothing while the view is inactive, so changes made in the meantime are
			// applied here.
			Render();
		}

		/// <summary>
		/// Called when the view is deactivated.
		/// </summary>
		protected override void OnDeactivated() {
			base.OnDeactivated();
			// Leaving the view ends any running preview and writes the saved view state back.
			StopPreviewSeries2_5D();
		}

		/// <summary>
		/// Recalculates the visual delayed by a timer.
		/// </summary>
		protected override void RecalcVisualCore() {
			// Rendering is deferred to a lazily created timer with an interval of 1000 ticks (0.1
			// ms). Timer_Tick renders once and stops the timer, so several recalculation requests
			// before the tick lead to one render.
			if (timer == null) {
				timer = new DispatcherTimer();
				timer.Tick += Timer_Tick;
				timer.Interval = TimeSpan.FromTicks(1000);
			}
			timer.Start();
		}

		/// <summary>
		/// Called when a render setting changes.
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		protected virtual void OnRenderSettingChanged(string propertyName) {
			switch (propertyName) {
				case "Bounds":
					// Bounds are passed to the accessor only when the setting holds a different
					// object, so the same instance is not applied again.
					if (!ReferenceEquals(ImageAccessorBounds, Image2_5dSeriesSetting.Bounds)) {
						SetImageAccessorBounds(Image2_5dSeriesSetting.Bounds);
					}
					break;

				case "Zoom":
					// The setting holds zoom in percent, while the view uses a factor: 250 becomes
					// 2.5. If the Zoom setter stores a different value, the setting is overwritten
					// with that value times 100, so both sides agree.
					double zoom = Image2_5dSeriesSetting.Zoom / 100;
					Zoom = zoom;
					if (Zoom != zoom) {
						Image2_5dSeriesSetting.Zoom = Zoom * 100;
					}
					break;
			}
		}

		/// <summary>
		/// Called when the operation mode changes.
		/// </summary>
		/// <param name="oldValue">The old value.</param>
		/// <param name="newValue">The new value.</param>
		protected override void OnOperationModeChanged(ViewOperationModes oldValue, ViewOperationModes newValue) {
			base.OnOperationModeChanged(oldValue, newValue);
		}

		/// <summary>
		/// Called when the rotation capability changes.
		/// </summary>
		[Obsolete("hier ist was im Argen, denn P:CanRotate gibts nicht mehr also was soll das dann?")]
		protected virtual void OnCanRotateChanged() {
			OnPropertyChanged("CanRotate");
		}

		/// <summary>
		/// Called when the plugin has a new bitmap available.
		/// </summary>
		/// <returns>Whether a new bitmap is available.</returns>
		protected override bool OnPluginNewBitmapAvailable() {
			// A new plugin bitmap needs a new mesh, so the relief is rebuilt before the result is
			// returned.
			bool newBitmapAvailable = base.OnPluginNewBitmapAvailable();
			if (newBitmapAvailable) {
				Render();
			}
			return newBitmapAvailable;
		}

		/// <summary>
		/// Passes the copied color pixel to the array.
		/// </summary>
		/// <param name="source">The copied pixel array as byte[].</param>
		/// <param name="dest">The destination array is created with the estimated size.</param>
		private static void CopyPixelsToArray(byte[] source, byte[] dest) {
			// Bytes per pixel come from the ratio of the two array sizes. This works because
			// Render makes the source stride exactly width times bytes per pixel, so 1200 source
			// bytes for 400 pixels means 3. Only ratios 1, 2, 3 and 6 are converted; any other
			// ratio leaves dest as it was.
			int sourceBytesPerPixel = source.Length / dest.Length;
			int j = 0;
			// Let them as they are.
			if (sourceBytesPerPixel == 1) {
				for (int i = 0; i < source.Length; i++) {
					dest[i] = source[i];
				}
			}

			// Color to 8-bit
			if (sourceBytesPerPixel == 3) {
				// Three bytes per pixel are averaged into one: 30, 60 and 90 give 60.
				for (int i = 0; i < source.Length; i += 3) {
					double r = source[i];
					double g = source[i + 1];
					double b = source[i + 2];
					double val = ((r + g + b) / 3);
					dest[j++] = (byte)val;
				}
			}

			// 16-bit to 8-bit
			if (sourceBytesPerPixel == 2) {
				for (int i = 0; i < source.Length; i += 2) {
					// Two bytes are combined high byte first, and val*256/65536 equals val/256,
					// which keeps the first byte: 200 and 100 give 51300, then 200.39, stored as
					// 200.
					double val = source[i] * 256 + source[i + 1];
					double val2 = (val * 256) / 65536;
					dest[j++] = (byte)val2;
				}
			}

			// 16-bit color to 8-bit
			if (sourceBytesPerPixel == 6) {
				// Six bytes per pixel: each 16-bit channel is reduced as in the two-byte case,
				// then the three results are averaged.
				for (int i = 0; i < source.Length; i += 6) {
					double r = source[i] * 256 + source[i + 1];
					double r2 = (r * 256) / 65536;
					double g = source[i + 2] * 256 + source[i + 3];
					double g2 = (g * 256) / 65536;
					double b = source[i + 4] * 256 + source[i + 5];
					double b2 = (b * 256) / 65536;
					double val = (r2 + g2 + b2) / 3;
					dest[j++] = (byte)val;
				}
			}
		}
		#endregion methods

		#region privatemethods

		/// <summary>
		/// Initializes this instance.
		/// </summary>
		private void Initialize() {
			// Each item pairs a RenderMode value with its display label. Selecting Surface at the
			// end goes through the setter and therefore through Render.
			RenderModes.Add(new MetadataListItem(RenderMode.Surface, "Mode 1"));
			RenderModes.Add(new MetadataListItem(RenderMode.Filled, "Mode 2"));
			RenderModes.Add(new MetadataListItem(RenderMode.Profiles, "Mode 3"));
			RenderModes.Add(new MetadataListItem(RenderMode.Grid, "Mode 4"));
			SelectedRenderMode = RenderMode.Surface;
		}

		/// <summary>
		/// Renders this instance.
		/// </summary>
		private void Render() {
			// An inactive view skips all work; OnActivated renders again when the view becomes
			// active.
			if (!IsActive) {
				return;
			}
			double[,] imageYXZ; // The image values as array.
			double maxPixelValue; // The maximal pixel value of an image.

			// Store original document data in case of plugin returns a fresh document (e.g. Scrollview plugin).
			ImageDocument imageDocument = Data as ImageDocument;

			if (imageDocument == null) {
				return;
			}

			// A document without sub-blocks has nothing to sample.
			if (imageDocument.SubBlocks == null || imageDocument.SubBlocks.Count < 1) {
				// Error
				return;
			}

			InitializePlugin();

			ImageDocument data = Data as ImageDocument;
			ImageAccessor accRender = null;

			// Alter Bounds für gescrollte Views
			if (data != null && Plugin != null) {
				// A plugin may supply a different accessor for the current region. Its container
				// then supplies the display setting used further down, and a null accessor ends
				// the render.
				accRender = Plugin.GetRenderImageAccessor(data.CreateAccessor(), CurrentImageAccessor.Bounds);
				imageDocument = accRender == null ? null : accRender.Container as ImageDocument;

				if (accRender == null) {
					// Rendering aborted
					return;
				}
			}
			if (accRender == null) {
				// Without a plugin, the view's current accessor is rendered.
				accRender = CurrentImageAccessor;
			}
			// Get bits per pixel of the image under the current display setting.
			BitsPerPixel = PixelHelper.GetBitsPerPixel(CurrentImageAccessor.PixelType);
			double renderResolutionFactor = 1;
			// The longest side sets the downscale factor. A 2000-pixel side gives 0.5 in surface
			// or grid mode (limit 1000) and 0.2 in filled or profiles mode (limit 400); images at
			// or under the limit keep the factor 1.
			double maxSize = Math.Max(accRender.Bounds.SizeX, accRender.Bounds.SizeY);

			if (maxSize == 0.0) {
				// A zero-sized image produces no mesh, and the previous one stays.
				return;
			}

			maxSize = Math.Max(1, maxSize);

			// The upper bound of the size depends on the render mode.
			if (SelectedRenderMode == RenderMode.Filled || SelectedRenderMode == RenderMode.Profiles) {
				renderResolutionFactor = Math.Min(FilledMaxImageSize, maxSize) / maxSize;
			}
			else {
				renderResolutionFactor = Math.Min(MaxImageSize, maxSize) / maxSize;
			}

			// internalPixelScale lets GetSurfaceView convert its width factor from source pixels
			// into rendered pixels.
			internalPixelScale = renderResolutionFactor;

			// Clone the current display setting so the image under this view instance can be altered irrespective of others.
			DisplaySetting duplicateDisplaySetting = DisplaySetting.Clone();

			// No 2.5-dimensional views initialized for plugins yet.
			if (Plugin == null) {
				// Without a plugin, every channel of the cloned setting is reset and switched to
				// gray, so the heights come from plain intensities. Because the setting is a
				// clone, the view's own display setting is left untouched.
				foreach (ChannelSetting channelSetting in duplicateDisplaySetting.Channels) {
					channelSetting.Reset();
					channelSetting.ColorMode = ChannelColorModes.Grayscale;
				}
			}
			else {
				// With a plugin, the display setting of the plugin's document is cloned instead.
				duplicateDisplaySetting = imageDocument.Metadata.DisplaySetting.Clone();
			}

			// Do not draw a range indicator on scaled down image
			duplicateDisplaySetting.ShowRangeIndicator = false;

			// The bitmap comes out scaled by renderResolutionFactor. It supplies the heights and,
			// when colors are off, also the texture.
			BitmapSource basSrc = accRender.GetBitmapSource(null, duplicateDisplaySetting, renderResolutionFactor); // No more alter bounds needed.

			// Stride is whole bytes per pixel times width, without padding: 8 bits per pixel and
			// 500 pixels give 500 bytes per row.
			int stride = (basSrc.Format.BitsPerPixel + 7) / 8 * basSrc.PixelWidth;
			int length = stride * basSrc.PixelHeight;
			byte[] pixelArr = new byte[length];

			basSrc.CopyPixels(pixelArr, stride, 0);
			int width = basSrc.PixelWidth;
			int height = basSrc.PixelHeight;

			// The array is indexed [x, y] with dimensions [width, height], so every builder reads
			// GetLength(0) as the X length.
			imageYXZ = new double[width, height];
			// One byte per pixel after conversion by CopyPixelsToArray.
			byte[] tiff = new byte[width * height];
			CopyPixelsToArray(pixelArr, tiff);

			maxPixelValue = 0;
			double val;

			// Copies the heights and finds the largest value. The builders divide by twice that
			// value, so the highest pixel reaches z = 0.5 and zero stays at 0.
			for (int y = 0; y < height; y++) {
				int start = y * width;

				for (int x = 0; x < width; x++) {
					val = tiff[start++];

					if (maxPixelValue < val) {
						maxPixelValue = val;
					}
					imageYXZ[x, y] = val;
				}
			}

			// Despite their names, xLength is the image height and yLength the width, which
			// matches the [j, i] indexing below.
			int xLength = imageYXZ.GetLength(1), yLength = imageYXZ.GetLength(0);

			if (invertZ) {
				for (int i = 0; i < xLength; i++) {
					for (int j = 0; j < yLength; j++) {
						// Heights are mirrored against the largest value: with a maximum of 200,
						// 50 becomes 150 and the maximum becomes 0.
						imageYXZ[j, i] = maxPixelValue - imageYXZ[j, i];
					}
				}
			}
			
			// Determines how the image is rendered.
			switch (SelectedRenderMode) {
				case RenderMode.Surface:
					// With colors on, the texture is the view's display setting rendered at the
					// same scale, so its pixels line up with the height samples. Otherwise the
					// gray height bitmap is also the texture.
					if (IsUseColorCheck) {
						BitmapSource bitMapSrc = DisplaySetting.GetBitmapSource(accRender, null, renderResolutionFactor);
						GetSurfaceView(imageYXZ, maxPixelValue, bitMapSrc);
					}
					else
						GetSurfaceView(imageYXZ, maxPixelValue, basSrc);
					break;

				case RenderMode.Filled: {
						if (IsUseColorCheck) {
							BitmapSource bitMapSrc = DisplaySetting.GetBitmapSource(accRender, null, renderResolutionFactor);
							CreateSpaceLines(imageYXZ, maxPixelValue, bitMapSrc);
						}
						else
							CreateSpaceLines(imageYXZ, maxPixelValue, basSrc);
					}
					break;

				case RenderMode.Profiles:
					// The orientation kept by SetNormalizedZAngle picks the scan line direction.
					if (horizontalProfileLines) {
						if (IsUseColorCheck) {
							BitmapSource bitMapSrc = DisplaySetting.GetBitmapSource(accRender, null, renderResolutionFactor);
							CreateHorizontalScanLines(imageYXZ, maxPixelValue, bitMapSrc);
						}
						else
							CreateHorizontalScanLines(imageYXZ, maxPixelValue, basSrc);
					} else {
						if (IsUseColorCheck) {
							BitmapSource bitMapSrc = DisplaySetting.GetBitmapSource(accRender, null, renderResolutionFactor);
							CreateVerticalScanLines(imageYXZ, maxPixelValue, bitMapSrc);
						}
						else
							CreateVerticalScanLines(imageYXZ, maxPixelValue, basSrc);
					}
					break;

				case RenderMode.Grid:
					// Grid mode has no texture; it uses a gray material and a black wireframe.
					CreateLineGrid(imageYXZ, maxPixelValue);
					break;
			}//switch(SelectedRenderMode)
			return;
		}

		/// <summary>
		/// Sets the guide plane maximal values.
		/// </summary>
		/// <param name="imageDocument">The image document.</param>
		private void SetGuidPlaneMaximalValues(ImageDocument imageDocument) {
			UnitItem xItem = imageDocument.Metadata.Scaling[ImageDimension.X];
			if (xItem != null) {
				FormattedValue formatVal = xItem.FormattedValue;
				// The physical length is pixels times the scaling value. Rounding may exceed it,
				// so one unit is taken off: 1024 pixels at 0.33 gives 337.92, rounded to 338 and
				// corrected to 337.
				double maxLenX = imageDocument.Bounds.SizeX * formatVal.Value;
				MaxGuidePlaneX = (int)Math.Round(imageDocument.Bounds.SizeX * formatVal.Value);
				if (MaxGuidePlaneX > maxLenX) {
					MaxGuidePlaneX -= 1;
				}
				// The plane starts in the middle. MaxGuidePlaneX is a double property, so 337
				// gives 168.5.
				ChangeGuidePlaneX = MaxGuidePlaneX / 2;
				if (maxGuidePlaneX > 0) {
					// Ticks are one tenth of the length by integer division (337 gives 33), with 1
					// for lengths under 10. A zero length leaves the tick frequency as it was.
					if (maxGuidePlaneX < 10) {
						TickFrequencyGuidePlaneX = 1;
					} else {
						TickFrequencyGuidePlaneX = maxGuidePlaneX / 10;
					}
				}
			}

			// Same computation for Y, with the scaling item taken from the view's Scaling.
			UnitItem yItem = Scaling[ImageDimension.Y];
			if (yItem != null) {
				FormattedValue formatVal = yItem.FormattedValue;
				double maxLenY = imageDocument.Bounds.SizeY * formatVal.Value;
				MaxGuidePlaneY = (int)Math.Round(imageDocument.Bounds.SizeY * formatVal.Value);
				if (MaxGuidePlaneY > maxLenY) {
					MaxGuidePlaneY -= 1;
				}
				ChangeGuidePlaneY = MaxGuidePlaneY / 2;
				if (maxGuidePlaneY > 0) {
					if (maxGuidePlaneY < 10) {
						TickFrequencyGuidePlaneY = 1;
					} else {
						TickFrequencyGuidePlaneY = maxGuidePlaneY / 10;
					}
				}
			}
		}

		/// <summary>
		/// Handles the Tick event of the Timer control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void Timer_Tick(object sender, EventArgs e) {
			// Renders once and stops, so the timer fires again only after the next
			// RecalcVisualCore starts it.
			Render();
			timer.Stop();
		}

		/// <summary>
		/// Creates the line grid.
		/// </summary>
		/// <param name="imageYXZ">The image Y X Z.</param>
		/// <param name="maxPixelValue">The max pixel value.</param>
		private void CreateLineGrid(double[,] imageYXZ, double maxPixelValue) {
			// Clear previous informations if there are some
			if (linesVisual != null) {
				// The old visual's children are cleared and a new visual replaces it, so
				// LinesVisual returns the new instance. profileModelGroup is reused and only
				// emptied.
				linesVisual.Children.Clear();
			}
			linesVisual = new ModelVisual3D();
			profileModelGroup.Children.Clear();

			int lengthY = imageYXZ.GetLength(1);
			int lengthX = imageYXZ.GetLength(0);

			// Sample spacing is a percentage of the longest side, taken from widthFactor, the last
			// value set through WidthFactor in any mode. 3 and a 400-pixel side give 12. Sides
			// under 34 pixels give 0, which is raised to 1.
			int deltaLine = (int)(((widthFactor)*System.Math.Max(lengthX, lengthY)) / 100);
			if(deltaLine == 0) {
				deltaLine = 1;
			}
	
			double mq = 0.0;
			double nq = 0.0;
			int deltaAlongX = deltaLine;

			// Counts the samples along X. The last step is shortened so the final sample lands on
			// the last pixel: 100 pixels at spacing 12 sample 0, 12, …, 96 and then 99, so mq is
			// 10.
			for (int m = 0; m < lengthX; m += deltaAlongX) {
				mq += 1.0;
				if ((m < (lengthX - 1)) && (m + deltaAlongX > (lengthX - 1))) {
					deltaAlongX = (lengthX - 1) - m;
				}
			}

			int deltaAlongY = deltaLine;
			for (int n = 0; n < lengthY; n += deltaAlongY) {
				nq += 1.0;
				if ((n < (lengthY - 1)) && (n + deltaAlongY > (lengthY - 1))) {
					deltaAlongY = (lengthY - 1) - n;
				}
			}

			// These are capacity estimates only: the grid points plus one base point per border
			// sample (10 × 10 gives 136 points), and the matching triangle count times three
			// indices.
			int nPoints = (int)(mq * nq + 2 * (mq + nq) - 4);
			int MaxTriangleIndices = (int)(2 * (mq + nq + mq * nq) - 6);
			int MaxTriangleIndices2 = 3 * MaxTriangleIndices;

			Point3DCollection Positions = new Point3DCollection(nPoints);
			PointCollection Position2D = new PointCollection(nPoints);
			Int32Collection TriangleIndices = new Int32Collection(MaxTriangleIndices2);

			// Coordinates are normalized so the longer side spans -0.5 to 0.5 and the shorter side
			// keeps the aspect ratio. A 400 × 200 image gives X in -0.5..0.5 and Y in -0.25..0.25,
			// with Y flipped so row 0 is at the top.
			int xMax = lengthX > lengthY ? lengthX : lengthY;
			double xMaxRatio = (double)lengthX / xMax;
			double yMaxRatio = (double)lengthY / xMax;

			double maxX = lengthX - 1;
			double maxY = lengthY - 1;

			Point3D p;
			int i = 0;

			int localq = 0;
			int sequencey = 0;

			// Both step sizes are reset before the real pass because the counting loops left them
			// shortened. deltaAlongX is reset again at the start of every row.
			deltaAlongY = deltaLine;
			for (int n = 0; n < lengthY; n += deltaAlongY) {
				localq = 0;
				deltaAlongX = deltaLine;
				for (int m = 0; m < lengthX; m += deltaAlongX) {
					p = new Point3D(m, n, imageYXZ[m, n]);

					p.X = ((m / maxX) - 0.5) * xMaxRatio;
					p.Y = ((((double)maxY - n) / maxY) - 0.5) * yMaxRatio;
					p.Z = (imageYXZ[m, n] / (maxPixelValue * 2));

					Positions.Add(p);
					i++;
					Position2D.Add(new System.Windows.Point(m, n));
					// Row 0 adds a base point at z = 0 under every sample. From the second column
					// on, it adds two triangles joining the last two top/base pairs into the first
					// side wall.
					if (n == 0) {
						Positions.Add(new Point3D(p.X, p.Y, 0));
						i++;
						Position2D.Add(new System.Windows.Point(m, n));
						if (m != 0) {
							int index1 = i - 4;
							int index2 = i - 3;
							int index3 = i - 2;
							int index4 = i - 1;
							TriangleIndices.Add(index1);
							TriangleIndices.Add(index4);
							TriangleIndices.Add(index2);
							TriangleIndices.Add(index1);
							TriangleIndices.Add(index3);
							TriangleIndices.Add(index4);
						}
					} else if (n == deltaAlongY) {
						if (m == 0) {
							Positions.Add(new Point3D(p.X, p.Y, 0));
							i++;
							Position2D.Add(new System.Windows.Point(m, n));
							int index1 = 0;
							int index2 = 1;
							int index3 = i - 2;
							int index4 = i - 1;
							TriangleIndices.Add(index1);
							TriangleIndices.Add(index2);
							TriangleIndices.Add(index4);
							TriangleIndices.Add(index1);
							TriangleIndices.Add(index4);
							TriangleIndices.Add(index3);
						} else if (m == deltaAlongX) {
							int index1 = i - 1;
							int index2 = 2;
							int index3 = i - 3;
							int index4 = 0;
							TriangleIndices.Add(index4);
							TriangleIndices.Add(index3);
							TriangleIndices.Add(index1);
							TriangleIndices.Add(index4);
							TriangleIndices.Add(index1);
							TriangleIndices.Add(index2);
						} else {
							int index1 = i - 1;
							int index2 = i - 2 + localq - (2 * (int)mq);
							int index3 = i - 2;
							int index4 = i - 4 + localq - (2 * (int)mq);
							TriangleIndices.Add(index4);
							TriangleIndices.Add(index3);
							TriangleIndices.Add(index1);
							TriangleIndices.Add(index4);
							TriangleIndices.Add(index1);
							TriangleIndices.Add(index2);
							if (m == lengthX - 1) {
								Positions.Add(new Point3D(p.X, p.Y, 0));
								i++;
								Position2D.Add(new System.Windows.Point(m, n));
								int index1a = i - 1;
								int index3a = i - 2;
								int index2a = (int)(i - 3 - mq);
								int index4a = (int)(i - 4 - mq);

								TriangleIndices.Add(index4a);
								TriangleIndices.Add(index1a);
								TriangleIndices.Add(index2a);
								TriangleIndices.Add(index4a);
								TriangleIndices.Add(index3a);
								TriangleIndices.Add(index1a);
							}
						}
					} else if ((n > deltaAlongY) && (n < lengthY - 1)) {
						// Middle rows store one top point per sample plus a base point at each
						// end, so the same column in the row above is about mq positions back.
						if (m == 0) {
							Positions.Add(new Point3D(p.X, p.Y, 0));
							i++;
							Position2D.Add(new System.Windows.Point(m, n));
							int index1 = i - 1;
							int index2 = i - 2;
							int index3 = (int)(i - 3 - mq);
							int index4 = (int)(i - 4 - mq);

							TriangleIndices.Add(index4);
							TriangleIndices.Add(index3);
							TriangleIndices.Add(index1);
							TriangleIndices.Add(index4);
							TriangleIndices.Add(index1);
							TriangleIndices.Add(index2);
						} else {
							int index1 = i - 1;
							int index2 = (int)(i - 3 - mq);
							int index3 = 0;
							int index4 = 0;
							if (m == deltaAlongX) {
								index3 = (int)(i - 5 - mq);
								index4 = i - 3;
							} else {
								index3 = (int)(i - 4 - mq);
								index4 = i - 2;
							}
							TriangleIndices.Add(index1);
							TriangleIndices.Add(index3);
							TriangleIndices.Add(index4);
							TriangleIndices.Add(index1);
							TriangleIndices.Add(index2);
							TriangleIndices.Add(index3);

							if (m == lengthX - 1) {
								Positions.Add(new Point3D(p.X, p.Y, 0));
								i++;
								Position2D.Add(new System.Windows.Point(m, n));
								int index1a = i - 1;
								int index3a = i - 2;
								int index2a = (int)(i - 3 - mq);
								int index4a = (int)(i - 4 - mq);
								TriangleIndices.Add(index4a);
								TriangleIndices.Add(index1a);
								TriangleIndices.Add(index2a);
								TriangleIndices.Add(index4a);
								TriangleIndices.Add(index3a);
								TriangleIndices.Add(index1a);
							}
						}
					} else {
						// Last row: every sample also gets a base point, which closes the far
						// wall. Each column adds surface triangles to the row above and wall
						// triangles between consecutive top/base pairs.
						Positions.Add(new Point3D(p.X, p.Y, 0));
						i++;
						Position2D.Add(new System.Windows.Point(m, n));
						if (m == 0) {
							int index1 = i - 1;
							int index2 = i - 2;
							int index3 = (int)(i - 3 - mq);
							int index4 = (int)(i - 4 - mq);

							TriangleIndices.Add(index4);
							TriangleIndices.Add(index3);
							TriangleIndices.Add(index1);
							TriangleIndices.Add(index4);
							TriangleIndices.Add(index1);
							TriangleIndices.Add(index2);
						} else {
							int index2 = i - 2;
							int index3 = i - 4;
							int index1 = (int)(i - 3 - localq - mq);
							int index4 = 0;
							if (m == deltaAlongX) {
								index4 = (int)(i - 5 - localq - mq);
							} else {
								index4 = (int)(i - 4 - localq - mq);
							}
							TriangleIndices.Add(index2);
							TriangleIndices.Add(index4);
							TriangleIndices.Add(index3);
							TriangleIndices.Add(index2);
							TriangleIndices.Add(index1);
							TriangleIndices.Add(index4);

							index1 = i - 1;
							index2 = i - 2;
							index3 = i - 3;
							index4 = i - 4;
							TriangleIndices.Add(index4);
							TriangleIndices.Add(index3);
							TriangleIndices.Add(index1);
							TriangleIndices.Add(index4);
							TriangleIndices.Add(index1);
							TriangleIndices.Add(index2);

							if (m == lengthX - 1) {
								int index1a = i - 1;
								int index3a = i - 2;
								int index2a = (int)(i - 1 - 2 * mq);
								int index4a = (int)(i - 2 - 2 * mq);

								TriangleIndices.Add(index4a);
								TriangleIndices.Add(index1a);
								TriangleIndices.Add(index2a);
								TriangleIndices.Add(index4a);
								TriangleIndices.Add(index3a);
								TriangleIndices.Add(index1a);
							}
						}
					}

					// Shortens the last step in each direction, as in the counting loops, so the
					// final column and row fall on the last pixel.
					if ((m < (lengthX - 1)) && (m + deltaAlongX > (lengthX - 1))) {
						deltaAlongX = (lengthX - 1) - m;
					}
					localq += 1;
				}//for(int m=0; m < lengthX; m+=deltaAlongX)

				if ((n < (lengthY - 1)) && (n + deltaAlongY > (lengthY - 1))) {
					deltaAlongY = (lengthY - 1) - n;
				}

				sequencey += 1;
			}//for(int n=0; n < lengthY; n+=deltaAlongY)

			// The same positions and indices feed a black wireframe of thickness 1 in LinesVisual
			// and a gray mesh with the specular material in ProfileModelGroup.
			Zenlelio.Micro.Graphics.Models3D.WireFrame wf = new Zenlelio.Micro.Graphics.Models3D.WireFrame();
			wf.Thickness = 1.0;//grid line thickness
			wf.Color = System.Windows.Media.Colors.Black;//grid line color

			System.Windows.Media.Media3D.MeshGeometry3D mg = new MeshGeometry3D();

			wf.Positions = Positions;
			mg.Positions = Positions;
			wf.TriangleIndices = TriangleIndices;

			linesVisual.Children.Add(wf);

			mg.TriangleIndices = TriangleIndices;
			MaterialGroup mgroup = new MaterialGroup();
			DiffuseMaterial mdiffuse = new DiffuseMaterial(System.Windows.Media.Brushes.Gray);

			// The specular color is a gray level that maps Shininess from 0..100 onto 0..255: 50
			// gives 127.
			byte tempb = (byte)(Shininess * 2.55);
			var brush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(tempb, tempb, tempb));

			SpecularMaterial mspecular = new SpecularMaterial(brush, Specular);

			mgroup.Children.Add(mdiffuse);
			mgroup.Children.Add(mspecular);

			GeometryModel3D mmodel = new GeometryModel3D(mg, mgroup);
			profileModelGroup.Children.Add(mmodel);
			// Notifies listeners of "Profile" once the new grid mesh is in place.
			OnPropertyChanged("Profile");
		}

		/// <summary>
		/// Creates the horizontal scan lines.
		/// </summary>
		/// <param name="imageYXZ">The image Y X Z.</param>
		/// <param name="maxPixelValue">The max pixel value.</param>
		/// <param name="bitmapSource">The bitmap source.</param>
		private void CreateHorizontalScanLines(double[,] imageYXZ, double maxPixelValue, BitmapSource bitmapSource) {
			// Clear previous informations if there are some
			if (linesVisual != null) {
				linesVisual.Children.Clear();
			}
			// The profile builders replace both the visual and the model group with new objects,
			// so anything that already holds the old LinesVisual or ProfileModelGroup instances
			// has to read the properties again.
			linesVisual = new ModelVisual3D();

			if (profileModelGroup != null) {
				profileModelGroup.Children.Clear();
			}

			profileModelGroup = new Model3DGroup();
			int lengthY = imageYXZ.GetLength(1); // m_ScanLines
			int lengthX = imageYXZ.GetLength(0); // m_Pixels per ScanLine

			// The distance between profile lines is a percentage of the image height: factor 7 and
			// 400 rows give 28.
			double floatSteps = Math.Max(1.0, (profileWidthFactor * lengthY) / 100.0);
			double mq = 0; // number of columns in the grid
			double nq = 0; // number of rows in the grid

			int deltaAlongX = (int)floatSteps;

			// Calculate number of columns in the grid (x)
			for (int m = 0; m < lengthX; m += deltaAlongX) {
				mq += 1.0;
				if ((m < (lengthX - 1)) && (m + deltaAlongX > (lengthX - 1))) {
					deltaAlongX = (lengthX - 1) - m;
				}
			}

			int deltaAlongY = (int)floatSteps;
			// Calculate number of rows in grid (y)
			for (int n = 0; n < lengthY; n += deltaAlongY) {
				nq += 1.0;
				if ((n < (lengthY - 1)) && (n + deltaAlongY > (lengthY - 1))) {
					deltaAlongY = (lengthY - 1) - n;
				}
			}

			Point3DCollection Positions = new Point3DCollection((int)(mq * nq * 2.0));
			PointCollection Position2D = new PointCollection((int)(mq * nq * 2.0));
			Int32Collection TriangleIndices = new Int32Collection((int)((mq - 1.0) * nq * 6.0));

			int xMax = lengthX > lengthY ? lengthX : lengthY;
			double xMaxRatio = ((double)lengthX / xMax);
			double yMaxRatio = ((double)lengthY / xMax);

			double maxX = lengthX - 1;
			double maxY = lengthY - 1;

			// The resolution along a scanline depended on the quality settings for the 2.5D profile.
			for (int n = 0; n < lengthY; n += (int)floatSteps) {
				// Each profile row becomes a curtain. Every pixel gets a top point at its height
				// and a base point at z = 0, neighbouring pairs are joined by two triangles, and a
				// black polyline follows the top points.
				WirePolyline singleProfileLine = new WirePolyline();
				singleProfileLine.Color = Colors.Black;
				singleProfileLine.Thickness = 1;
				singleProfileLine.Points = new Point3DCollection((int)mq);

				double stepAlongX = 1;
				for (int m = 0; m < lengthX; m += (int)stepAlongX) {
					Point3D topPoint = new Point3D(
							((m / maxX) - 0.5) * xMaxRatio,
							(((maxY - n) / maxY) - 0.5) * yMaxRatio,
							(imageYXZ[m, n] / (maxPixelValue * 2)));

					Point3D bottomPoint = new Point3D(topPoint.X, topPoint.Y, 0.0);
					Positions.Add(topPoint);
					Positions.Add(bottomPoint);

					Position2D.Add(new System.Windows.Point(m, n));
					Position2D.Add(new System.Windows.Point(m, n));

					if (m != 0) {
						// The four indices are the current and previous top/base pairs, which are
						// always the last four positions added.
						int index1 = ((Positions.Count - 2));
						int index2 = ((Positions.Count - 1));
						int index3 = ((Positions.Count - 4));
						int index4 = ((Positions.Count - 3));

						TriangleIndices.Add(index1);
						TriangleIndices.Add(index2);
						TriangleIndices.Add(index4);
						TriangleIndices.Add(index3);
						TriangleIndices.Add(index1);
						TriangleIndices.Add(index4);

						singleProfileLine.Points.Add(topPoint);
						// Resize steps depending on width factor on the image
						if (m > (lengthX - 1) - stepAlongX && m < (lengthX - 1)) {
							stepAlongX = (lengthX - 1) - m;
						}
					}
				}
				linesVisual.Children.Add(singleProfileLine);
				// Resize steps depending on height factor on the image
				if (n > (lengthY - 1) - floatSteps && n < (lengthY - 1)) {
					floatSteps = (lengthY - 1) - n;
				}
			}

			// Create mesh the grid and add data
			ImageBrush textBrush = new ImageBrush(bitmapSource);
			TextureBrush = textBrush;

			MeshGeometry3D mg = new MeshGeometry3D();
			mg.Positions = Positions;
			mg.TriangleIndices = TriangleIndices;
			// Texture coordinates are pixel positions. WPF maps the bounding box of the texture
			// coordinates onto the brush by default, so the image covers the whole mesh.
			mg.TextureCoordinates = Position2D;

			DiffuseMaterial mdiffuse = new DiffuseMaterial(TextureBrush);

			// Create shinnines brush
			byte tempb = (byte)(Shininess * 2.55);
			var brush = new SolidColorBrush(Color.FromRgb(tempb, tempb, tempb));
			SpecularMaterial mspecular = new SpecularMaterial(brush, Specular);

			MaterialGroup mgroup = new MaterialGroup();
			mgroup.Children.Add(mdiffuse);
			mgroup.Children.Add(mspecular);

			GeometryModel3D mmodel = new GeometryModel3D(mg, mgroup);
			mmodel.BackMaterial = mgroup; // Needed that the profile lines visible from aside
			profileModelGroup.Children.Add(mmodel);

		}

		/// <summary>
		/// Creates the vertical scan lines.
		/// </summary>
		/// <param name="imageYXZ">The image Y X Z.</param>
		/// <param name="maxPixelValue">The max pixel value.</param>
		/// <param name="bitmapSource">The bitmap source.</param>
		private void CreateVerticalScanLines(double[,] imageYXZ, double maxPixelValue, BitmapSource bitmapSource) {
			// Clear previous informations if there are some
			if (linesVisual != null) {
				linesVisual.Children.Clear();
			}
			linesVisual = new ModelVisual3D();

			if (profileModelGroup != null) {
				profileModelGroup.Children.Clear();
			}

			profileModelGroup = new Model3DGroup();
			int lengthY = imageYXZ.GetLength(1); // m_ScanLines
			int lengthX = imageYXZ.GetLength(0); // m_Pixels per ScanLine
			
			// Works like the horizontal builder with the axes swapped. Lines run along Y at an X
			// spacing of profileWidthFactor percent of the width, and every line samples each row.
			double floatSteps = Math.Max(1.0, (profileWidthFactor * lengthX) / 100.0);
			double mq = 0; // number of columns in the grid
			double nq = 0; // number of rows in the grid
			
			int deltaAlongX = (int)floatSteps;

			// Calculate number of columns in the grid (x)
			for (int m = 0; m < lengthX; m += deltaAlongX) {
				mq += 1.0;
				if ((m < (lengthX - 1)) && (m + deltaAlongX > (lengthX - 1))) {
					deltaAlongX = (lengthX - 1) - m;
				}
			}

			int deltaAlongY = (int)floatSteps;
			// Calculate number of rows in grid (y)
			for (int n = 0; n < lengthY; n += deltaAlongY) {
				nq += 1.0;
				if ((n < (lengthY - 1)) && (n + deltaAlongY > (lengthY - 1))) {
					deltaAlongY = (lengthY - 1) - n;
				}
			}

			Point3DCollection Positions = new Point3DCollection((int)(mq * nq * 2.0));
			PointCollection Position2D = new PointCollection((int)(mq * nq * 2.0));
			Int32Collection TriangleIndices = new Int32Collection((int)((nq - 1.0) * mq * 6.0));

			int xMax = lengthX > lengthY ? lengthX : lengthY;
			double xMaxRatio = ((double)lengthX / xMax);
			double yMaxRatio = ((double)lengthY / xMax);
			
			double maxX = lengthX - 1;
			double maxY = lengthY - 1;

			// The resolution along a scanline depended on the quality settings for the 2.5D profile.
			for (int m = 0; m < lengthX; m += (int)floatSteps) {
				double stepAlongY = 1;
				WirePolyline singleProfileLine = new WirePolyline();
				singleProfileLine.Color = Colors.Black;
				singleProfileLine.Thickness = 1;
				singleProfileLine.Points = new Point3DCollection((int)nq);
				
				for (int n = 0; n < lengthY; n += (int)stepAlongY) {
					Point3D topPoint = new Point3D(
							(m / maxX - 0.5) * xMaxRatio,
							((maxY - n) / maxY - 0.5) * yMaxRatio,
							imageYXZ[m, n] / (maxPixelValue * 2.0));

					Point3D bottomPoint = new Point3D(topPoint.X, topPoint.Y, 0.0);
					Positions.Add(topPoint);
					Positions.Add(bottomPoint);
					
					Position2D.Add(new System.Windows.Point(m, n));
					Position2D.Add(new System.Windows.Point(m, n));
					
					if (n != 0) {
						int index1 = ((Positions.Count - 2));
						int index2 = ((Positions.Count - 1));
						int index3 = ((Positions.Count - 4));
						int index4 = ((Positions.Count - 3));
						
						TriangleIndices.Add(index1);
						TriangleIndices.Add(index2);
						TriangleIndices.Add(index4);
						TriangleIndices.Add(index3);
						TriangleIndices.Add(index1);
						TriangleIndices.Add(index4);

						singleProfileLine.Points.Add(topPoint);
						// Resize steps depending on height factor on the image
						if (n > (lengthY - 1) - stepAlongY && n < (lengthY - 1)) {
							stepAlongY = (lengthX - 1) - n;
						}
					}
				}
				
				linesVisual.Children.Add(singleProfileLine);
				// Resize steps depending on width factor on the image
				if (m > (lengthX - 1) - floatSteps && m < (lengthX - 1)) {
					floatSteps = (lengthX - 1) - m;
				}
			}

			// Create mesh the grid and add data
			ImageBrush textBrush = new ImageBrush(bitmapSource);
			TextureBrush = textBrush;

			MeshGeometry3D mg = new MeshGeometry3D();
			mg.Positions = Positions;
			mg.TriangleIndices = TriangleIndices;
			mg.TextureCoordinates = Position2D;

			DiffuseMaterial mdiffuse = new DiffuseMaterial(TextureBrush);

			// Create shinnines brush
			byte tempb = (byte)(Shininess * 2.55);
			var brush = new SolidColorBrush(Color.FromRgb(tempb, tempb, tempb));
			SpecularMaterial mspecular = new SpecularMaterial(brush, Specular);

			MaterialGroup mgroup = new MaterialGroup();
			mgroup.Children.Add(mdiffuse);
			mgroup.Children.Add(mspecular);
			GeometryModel3D mmodel = new GeometryModel3D(mg, mgroup);
			mmodel.BackMaterial = mgroup; // Needed that the profile lines visible from aside
			profileModelGroup.Children.Add(mmodel);
		}

		/// <summary>
		/// Creates the space lines.
		/// </summary>
		/// <param name="imageYXZ">The image Y X Z.</param>
		/// <param name="maxPixelValue">The max pixel value.</param>
		/// <param name="bitmapSource">The bitmap source.</param>
		private void CreateSpaceLines(double[,] imageYXZ, double maxPixelValue, BitmapSource bitmapSource) {
			// Filled mode draws every pixel from the second row and column on as a flat square one
			// pixel wide (radius 0.5) at its height. Vertical walls join each square to its
			// neighbours, so the relief looks like stacked columns. Render caps this mode at 400
			// pixels per side because of the vertex count.
			profileModelGroup.Children.Clear();
			int lengthY = imageYXZ.GetLength(1);
			int lengthX = imageYXZ.GetLength(0);

			int deltax = 1;
			int deltay = 1;
			double radius = 0.5;

			// Fixed starting capacities; the collections grow beyond them if needed.
			Point3DCollection Positions = new Point3DCollection(646416);
			Int32Collection TriangleIndices = new Int32Collection(2908872);
			PointCollection Position2D = new PointCollection(646416);

			double startx = 0.0, endx = 0.0, mqz = 0.0, starty = 0.0, endy = 0.0;
			int xMax = lengthX > lengthY ? lengthX : lengthY;
			double xMaxRatio = ((double)lengthX / xMax);
			double yMaxRatio = ((double)lengthY / xMax);

			double maxX = lengthX - 1;
			double maxY = lengthY - 1;

			int count = 0;
			int neighbourIndex = 0;
			// nx is the number of positions one row adds: two left edge points, four corners for
			// each of the lengthX - 1 squares and two right edge points, 4 × lengthX in total
			// (1600 for 400 columns). count + nx therefore addresses the same square in the next
			// row.
			int nx = 4 * lengthX / deltax;
			int mx = lengthX - deltax;
			int nn = 1;

			// Calculate vertices to create mesh.
			try {
				// Fill first part.
				for (int m = deltax; m < lengthX; m += deltax) {
					// First part: a strip of base points, two per column, along the outer edge of
					// the first drawn row. neighbourIndex + 2 and + 5 are corners 0 and 3 of the
					// matching square in that row, so the strip is joined to it by two triangles.
					startx = ((m - radius) / maxX - 0.5) * xMaxRatio;
					endx = ((m + radius) / maxX - 0.5) * xMaxRatio;
					starty = ((maxY - (deltay - radius)) / maxY - 0.5) * yMaxRatio;

					Positions.Add(new Point3D(startx, starty, 0));
					Positions.Add(new Point3D(endx, starty, 0));
					
					Position2D.Add(new System.Windows.Point(m - radius, 0 - radius));
					Position2D.Add(new System.Windows.Point(m + radius, 0 - radius));

					neighbourIndex = 2 * lengthX - 6 * deltax + 4 * nn;
					TriangleIndices.Add(count + 1);
					TriangleIndices.Add(neighbourIndex + 2);
					TriangleIndices.Add(neighbourIndex + 5);
					TriangleIndices.Add(count);
					TriangleIndices.Add(neighbourIndex + 2);
					TriangleIndices.Add(count + 1);

					count += 2;
					nn++;
				} // for(int m = deltax; m < lengthX; m+=deltax)

				// Fill four triangles around a single data point.
				for (int n = deltay; n < lengthY; n += deltay) {
					// Each row starts with two base points on its left edge and two triangles up
					// to the left corners of its first square.
					startx = ((deltax - radius) / maxX - 0.5) * xMaxRatio;
					starty = ((maxY - (n - radius)) / maxY - 0.5) * yMaxRatio;
					endy = ((maxY - (n + radius)) / maxY - 0.5) * yMaxRatio;

					Positions.Add(new Point3D(startx, starty, 0));
					Positions.Add(new Point3D(startx, endy, 0));
					
					Position2D.Add(new System.Windows.Point(deltax - radius, n - radius));
					Position2D.Add(new System.Windows.Point(deltax - radius, n + radius));
					
					TriangleIndices.Add(count);
					TriangleIndices.Add(count + 1);
					TriangleIndices.Add(count + 3);

					TriangleIndices.Add(count);
					TriangleIndices.Add(count + 3);
					TriangleIndices.Add(count + 2);

					count += 2;

					for (int m = deltax; m < lengthX; m += deltax) {
						startx = ((m - radius) / maxX - 0.5) * xMaxRatio;
						endx = ((m + radius) / maxX - 0.5) * xMaxRatio;
						// The square's height is the pixel value over twice the maximum, as in the
						// other modes. Corners 0 to 3 are (start, start), (start, end), (end, end)
						// and (end, start) in X and Y.
						mqz = imageYXZ[m, n] / (maxPixelValue * 2);

						Positions.Add(new Point3D(startx, starty, mqz));
						Positions.Add(new Point3D(startx, endy, mqz));
						Positions.Add(new Point3D(endx, endy, mqz));
						Positions.Add(new Point3D(endx, starty, mqz));

						Position2D.Add(new System.Windows.Point(m - radius, n - radius));
						Position2D.Add(new System.Windows.Point(m - radius, n + radius));
						Position2D.Add(new System.Windows.Point(m + radius, n + radius));
						Position2D.Add(new System.Windows.Point(m + radius, n - radius));
						
						TriangleIndices.Add(count);
						TriangleIndices.Add(count + 1);
						TriangleIndices.Add(count + 2);
						TriangleIndices.Add(count);
						TriangleIndices.Add(count + 2);
						TriangleIndices.Add(count + 3);

						// Connect to the neighbour in the next row.
						neighbourIndex = count + nx;
						TriangleIndices.Add(count + 1);
						TriangleIndices.Add(neighbourIndex);
						TriangleIndices.Add(neighbourIndex + 3);
						TriangleIndices.Add(count + 1);
						TriangleIndices.Add(neighbourIndex + 3);
						TriangleIndices.Add(count + 2);

						// Connect to the neighbour in the same row.
						TriangleIndices.Add(count + 3);
						TriangleIndices.Add(count + 2);
						TriangleIndices.Add(count + 5);
						TriangleIndices.Add(count + 3);
						TriangleIndices.Add(count + 5);
						TriangleIndices.Add(count + 4);

						count += 4;
					} // for(int m = deltax; m < lengthX; m+=deltax)

					// Right edge base points for this row, at x = mx + radius, the outer edge of
					// the last column.
					startx = ((mx + radius) / maxX - 0.5) * xMaxRatio;
					Positions.Add(new Point3D(startx, starty, 0));
					Positions.Add(new Point3D(startx, endy, 0));

					count += 2;

					Position2D.Add(new System.Windows.Point(lengthX - radius, n - radius));
					Position2D.Add(new System.Windows.Point(lengthX - radius, n + radius));
				} // for(n = deltay; n < lengthY; n+=deltay)

				// Closing positions below the last row, laid out like a row (two points, then four
				// per column), so the last row's count + nx triangles find their partners. They
				// add no triangles of their own.
				starty = ((maxY - (lengthY - radius)) / maxY - 0.5) * yMaxRatio;

				Positions.Add(new Point3D(startx, starty, 0));
				Positions.Add(new Point3D(endx, starty, 0));

				count += 2;

				for (int ii = deltax; ii < lengthX; ii += deltax) {
					startx = ((ii - radius) / maxX - 0.5) * xMaxRatio;
					endx = ((ii + radius) / maxX - 0.5) * xMaxRatio;
					starty = ((maxY - (lengthY - radius)) / maxY - 0.5) * yMaxRatio;
					
					Positions.Add(new Point3D(startx, starty, 0));
					Positions.Add(new Point3D(endx, starty, 0));
					Positions.Add(new Point3D(startx, starty, 0));
					Positions.Add(new Point3D(endx, starty, 0));
					
					Position2D.Add(new System.Windows.Point(ii - radius, lengthY));
					Position2D.Add(new System.Windows.Point(ii + radius, lengthY));
					Position2D.Add(new System.Windows.Point(ii - radius, lengthY));
					Position2D.Add(new System.Windows.Point(ii + radius, lengthY));
					
					count += 4;
				} // for(int ii = deltax; ii < lengthX; ii += deltax)
			}
			catch (System.OutOfMemoryException e) {
				// If memory runs out, the message goes to the console and the mesh is built from
				// the positions and indices added until then.
				System.Console.Out.WriteLine("OutOfMemory Exception in CreateSpaceLines\n" + e.Message);
			}

			ImageBrush textBrush = new ImageBrush(bitmapSource);
			TextureBrush = textBrush;
			MeshGeometry3D mg = new MeshGeometry3D();
			mg.Positions = Positions;
			mg.TriangleIndices = TriangleIndices;
			mg.TextureCoordinates = Position2D;

			DiffuseMaterial mdiffuse = new DiffuseMaterial(TextureBrush);
			byte tempb = (byte)(Shininess * 2.55);
			SolidColorBrush brush = new SolidColorBrush(Color.FromRgb(tempb, tempb, tempb));

			SpecularMaterial mspecular = new SpecularMaterial(brush, Specular);
			MaterialGroup mgroup = new MaterialGroup();
			mgroup.Children.Add(mdiffuse);
			mgroup.Children.Add(mspecular);
			GeometryModel3D mmodel = new GeometryModel3D(mg, mgroup);

			profileModelGroup.Children.Add(mmodel);
		}

		/// <summary>
		/// Gets the surface view.
		/// </summary>
		/// <param name="imageYXZ">The image Y X Z displayed as a array.</param>
		/// <param name="maxPixelValue">The max pixel value of the image.</param>
		/// <param name="bitmapSource">The displayed image.</param>
		private void GetSurfaceView(double[,] imageYXZ, double maxPixelValue, BitmapSource bitmapSource) {
			profileModelGroup.Children.Clear();
			int lengthY = imageYXZ.GetLength(1);
			int lengthX = imageYXZ.GetLength(0);

			// calculate the resolution of the 2.5D view depending on the width factor and the internal pixel scale
			int resolution = (int)System.Math.Ceiling(surfaceWidthFactor * internalPixelScale);

			double mq = 0; // number of columns in the grid
			double nq = 0; // number of rows in the grid

			// mq and nq only size the collections; the loops below step by resolution.
			int deltaAlongX = resolution;

			// Calculate number of columns in the grid (x)
			for (int m = 0; m < lengthX; m += deltaAlongX) {
				mq += 1.0;
				if ((m < (lengthX - 1)) && (m + deltaAlongX > (lengthX - 1))) {
					deltaAlongX = (lengthX - 1) - m;
				}
			}

			// Calculate number of rows in grid (y)
			int deltaAlongY = resolution;
			for (int n = 0; n < lengthY; n += deltaAlongY) {
				nq += 1.0;
				if ((n < (lengthY - 1)) && (n + deltaAlongY > (lengthY - 1))) {
					deltaAlongY = (lengthY - 1) - n;
				}
			}

			int nPoints = (int)(mq * nq + 2 * (mq + nq) - 4);
			int MaxTriangleIndices = (int)(2 * (mq + nq + mq * nq) - 6);
			int MaxTriangleIndices2 = 3 * MaxTriangleIndices;
			Point3DCollection Positions = new Point3DCollection(nPoints);
			PointCollection Position2D = new PointCollection(nPoints);
			Int32Collection TriangleIndices = new Int32Collection(MaxTriangleIndices2);

			int xMax = lengthX > lengthY ? lengthX : lengthY;
			double xMaxRatio = (double)lengthX / xMax;
			double yMaxRatio = (double)lengthY / xMax;

			double maxX = lengthX - 1;
			double maxY = lengthY - 1;

			int rowCount = 0;
			int pointsPerRow = 0;

			// Lower boundary of the image.
			if (DrawSideBoundaries) {
				// With side boundaries, the mesh gets a base row at z = 0 along the first image
				// row and a base point at each end of every row, so walls close the surface down
				// to zero. Every row then has the same length: an edge point, the samples and a
				// second edge point.
				Positions.Add(new Point3D((0.0 / maxX - 0.5) * xMaxRatio, ((maxY - 0) / maxY - 0.5) * yMaxRatio, 0));
				Position2D.Add(new System.Windows.Point(0, 0));
				for (int m = 0; m < lengthX; m += resolution) {
					Positions.Add(new Point3D((m / maxX - 0.5) * xMaxRatio, ((maxY - 0) / maxY - 0.5) * yMaxRatio, 0));
					Position2D.Add(new System.Windows.Point(m, 0));
				}
				Positions.Add(new Point3D(((lengthX - 1) / maxX - 0.5) * xMaxRatio, ((maxY - 0) / maxY - 0.5) * yMaxRatio, 0));
				Position2D.Add(new System.Windows.Point(lengthX - 1, 0));
				// The lower base row counts as a row, and so will the upper base row added after
				// the loop; the loop then adds one per sampled row.
				rowCount = 2;
			}

			// Surface points with the side boundaries of each row.
			for (int n = 0; n < lengthY; n += resolution) {
				rowCount++;
				if (DrawSideBoundaries) {
					Positions.Add(new Point3D((0.0 / maxX - 0.5) * xMaxRatio, ((maxY - n) / maxY - 0.5) * yMaxRatio, 0));
					Position2D.Add(new System.Windows.Point(0, n));
				}
				for (int m = 0; m < lengthX; m += resolution) {
					Positions.Add(new Point3D((m / maxX - 0.5) * xMaxRatio, ((maxY - n) / maxY - 0.5) * yMaxRatio, imageYXZ[m, n] / (maxPixelValue * 2)));
					Position2D.Add(new System.Windows.Point(m, n));
				}
				if (DrawSideBoundaries) {
					Positions.Add(new Point3D(((lengthX - 1) / maxX - 0.5) * xMaxRatio, ((maxY - n) / maxY - 0.5) * yMaxRatio, 0));
					Position2D.Add(new System.Windows.Point(lengthX - 1, n));
				}
				if (n == 0) {
					// After the first sampled row, Positions holds the base row plus that row: two
					// equal rows with boundaries, one without. So pointsPerRow is halved further
					// down when boundaries are drawn. Example: 10 columns at resolution 3 sample
					// 0, 3, 6 and 9, which with edges gives 6 points per row, 12 in total, halved
					// to 6.
					pointsPerRow = Positions.Count;
				}
			}

			// Upper boundary of the image.
			if (DrawSideBoundaries) {
				pointsPerRow /= 2;
				Positions.Add(new Point3D((0.0 / maxX - 0.5) * xMaxRatio, ((maxY - (lengthY - 1)) / maxY - 0.5) * yMaxRatio, 0));
				Position2D.Add(new System.Windows.Point(0, lengthY - 1));
				for (int m = 0; m < lengthX; m += resolution) {
					Positions.Add(new Point3D((m / maxX - 0.5) * xMaxRatio, ((maxY - (lengthY - 1)) / maxY - 0.5) * yMaxRatio, 0));
					Position2D.Add(new System.Windows.Point(m, lengthY - 1));
				}
				Positions.Add(new Point3D(((lengthX - 1) / maxX - 0.5) * xMaxRatio, ((maxY - (lengthY - 1)) / maxY - 0.5) * yMaxRatio, 0));
				Position2D.Add(new System.Windows.Point(lengthX - 1, lengthY - 1));
			}

			// Two triangles for each side of a grid cell.
			for (int row = 0; row < rowCount - 1; row++) {
				int rowStart = row * pointsPerRow;
				int nextRowStart = rowStart + pointsPerRow;
				for (int column = 0; column < pointsPerRow - 1; column++) {
					int topLeft = rowStart + column;
					int topRight = topLeft + 1;
					int bottomLeft = nextRowStart + column;
					int bottomRight = bottomLeft + 1;
					TriangleIndices.Add(topLeft);
					TriangleIndices.Add(bottomLeft);
					TriangleIndices.Add(bottomRight);
					TriangleIndices.Add(topLeft);
					TriangleIndices.Add(bottomRight);
					TriangleIndices.Add(topRight);
					TriangleIndices.Add(bottomRight);
					TriangleIndices.Add(bottomLeft);
					TriangleIndices.Add(topLeft);
					TriangleIndices.Add(topRight);
					TriangleIndices.Add(bottomRight);
					TriangleIndices.Add(topLeft);
				}
			}

			ImageBrush textBrush = new ImageBrush(bitmapSource);
			TextureBrush = textBrush;
			MeshGeometry3D mg = new MeshGeometry3D();
			mg.Positions = Positions;
			mg.TriangleIndices = TriangleIndices;
			// Texture coordinates are pixel positions; as in the profile builders, the brush is
			// stretched over their bounding box.
			mg.TextureCoordinates = Position2D;
			DiffuseMaterial mdiffuse = new DiffuseMaterial(TextureBrush);
			byte tempb = (byte)(Shininess * 2.55);
			var brush = new SolidColorBrush(Color.FromRgb(tempb, tempb, tempb));

			SpecularMaterial mspecular = new SpecularMaterial(brush, Specular);
			MaterialGroup mgroup = new MaterialGroup();
			mgroup.Children.Add(mdiffuse);
			mgroup.Children.Add(mspecular);
			GeometryModel3D mmodel = new GeometryModel3D(mg, mgroup);
			profileModelGroup.Children.Add(mmodel);
		}

		/// <summary>
		/// Gets the surface view.
		/// </summary>
		/// <param name="imageYXZ">The image Y X Z displayed as a array.</param>
		/// <param name="maxPixelValue">The max pixel value of the image.</param>
		/// <param name="bitmapSource">The displayed image.</param>
		private void GetSurfaceViewOld(double[,] imageYXZ, double maxPixelValue, BitmapSource bitmapSource) {
			profileModelGroup.Children.Clear();
			int imageYLength = imageYXZ.GetLength(0);
			int imageXLength = imageYXZ.GetLength(1);

			// calculate the resolution of the 2.5D view depending on the width and the height factor, 
			// where internalPixelScale has an influence depending on the rendermode
			int resolution = (int)System.Math.Ceiling(surfaceWidthFactor * internalPixelScale);

			double mq = 0; // number of columns in the grid
			double nq = 0; // number of rows in the grid
			
			int deltaAlongX = resolution;

			// Calculate number of columns in the grid (x)
			// While calculating the number of points in the grid size ist calculated taking care that also the last point along a scanline is in the grid.
			for (int m = 0; m < imageYLength; m += deltaAlongX) {
				mq += 1.0;
				if ((m < (imageYLength - 1)) && (m + deltaAlongX > (imageYLength - 1))) {
					deltaAlongX = (imageYLength - 1) - m;
				}
			}

			// Calculate number of rows in grid (y), while calculating the number of points in the grid size ist calculated taking care that also the last point along a scanline is in the grid.
			int deltaAlongY = resolution;
			for (int n = 0; n < imageXLength; n += deltaAlongY) {
				nq += 1.0;
				if ((n < (imageXLength - 1)) && (n + deltaAlongY > (imageXLength - 1))) {
					deltaAlongY = (imageXLength - 1) - n;
				}
			}

			int nPoints = (int)(mq * nq + 2 * (mq + nq) - 4);
			int MaxTriangleIndices = (int)(2 * (mq + nq + mq * nq) - 6);
			int MaxTriangleIndices2 = 3 * MaxTriangleIndices;
			Point3DCollection Positions = new Point3DCollection(nPoints);
			PointCollection Position2D = new PointCollection(nPoints);
			Int32Collection TriangleIndices = new Int32Collection(MaxTriangleIndices2);

			int xMax = imageYLength > imageXLength ? imageYLength : imageXLength;
			double xMaxRatio = (double)imageYLength / xMax;
			double yMaxRatio = (double)imageXLength / xMax;

			double imageXMax = imageYLength - 1;
			double imageYMax = imageXLength - 1;

			Point3D p;
			int i = 0;
			int i2 = 0;
			int localq = 0;
			int sequencex = 0;
			int sequencey = 0;
			int previousCount = 0;

			deltaAlongY = resolution;
			for (int n = 0; n < imageXLength; n += deltaAlongY) {
				i2 = 0;
				sequencey += 1;
				localq = 0;
				deltaAlongX = resolution;
				for (int m = 0; m < imageYLength; m += deltaAlongX) {
					i2 += 1;
					p = new Point3D(m, n, imageYXZ[m, n]);

					p.X = ((m / imageXMax) - 0.5) * xMaxRatio;
					p.Y = (((imageYMax - n) / imageYMax) - 0.5) * yMaxRatio;
					p.Z = (imageYXZ[m, n] / (maxPixelValue * 2));

					Positions.Add(p);
					i++;
					Position2D.Add(new System.Windows.Point(m, n));
					if (n == 0) {
						Positions.Add(new Point3D(p.X, p.Y, 0));
						i++;
						Position2D.Add(new System.Windows.Point(m, n));
						if (m != 0) {
							int index1 = i - 4;
							int index2 = i - 3;
							int index3 = i - 2;
							int index4 = i - 1;
							TriangleIndices.Add(index1);
							TriangleIndices.Add(index4);
							TriangleIndices.Add(index2);
							TriangleIndices.Add(index1);
							TriangleIndices.Add(index3);
							TriangleIndices.Add(index4);
						}
					} else if (n == deltaAlongY) {
						if (m == 0) {
							Positions.Add(new Point3D(p.X, p.Y, 0));
							i++;
							Position2D.Add(new System.Windows.Point(m, n));
							int index1 = 0;
							int index2 = 1;
							int index3 = i - 2;
							int index4 = i - 1;
							TriangleIndices.Add(index1);
							TriangleIndices.Add(index2);
							TriangleIndices.Add(index4);
							TriangleIndices.Add(index1);
							TriangleIndices.Add(index4);
							TriangleIndices.Add(index3);
						} else if (m == deltaAlongX) {
							int index1 = i - 1;
							int index2 = 2;
							int index3 = i - 3;
							int index4 = 0;
							TriangleIndices.Add(index4);
							TriangleIndices.Add(index3);
							TriangleIndices.Add(index1);
							TriangleIndices.Add(index4);
							TriangleIndices.Add(index1);
							TriangleIndices.Add(index2);
						} else {
							int index1 = i - 1;
							int index2 = i - 2 + localq - (2 * (int)mq); // mq needed that the points between the line with index 1's left and right neighbour points for triangle definition is calculated right
							int index3 = i - 2;
							int index4 = i - 4 + localq - (2 * (int)mq); // mq needed that the triangle start point can be calculated right
							TriangleIndices.Add(index4);
							TriangleIndices.Add(index3);
							TriangleIndices.Add(index1);
							TriangleIndices.Add(index4);
							TriangleIndices.Add(index1);
							TriangleIndices.Add(index2);
							if (m == imageYLength - 1) {
								Positions.Add(new Point3D(p.X, p.Y, 0));
								i++;
								Position2D.Add(new System.Windows.Point(m, n));
								int index1a = i - 1;
								int index3a = i - 2;
								int index2a = (int)(i - 3 - mq);
								int index4a = (int)(i - 4 - mq);

								TriangleIndices.Add(index4a);
								TriangleIndices.Add(index1a);
								TriangleIndices.Add(index2a);
								TriangleIndices.Add(index4a);
								TriangleIndices.Add(index3a);
								TriangleIndices.Add(index1a);
							}
						}
					} else if ((n > deltaAlongY) && (n < imageXLength - 1)) {
						if (m == 0) {
							Positions.Add(new Point3D(p.X, p.Y, 0));
							i++;
							Position2D.Add(new System.Windows.Point(m, n));
							int index1 = i - 1;
							int index2 = i - 2;
							int index3 = (int)(i - 3 - mq);
							int index4 = (int)(i - 4 - mq);

							TriangleIndices.Add(index4);
							TriangleIndices.Add(index3);
							TriangleIndices.Add(index1);
							TriangleIndices.Add(index4);
							TriangleIndices.Add(index1);
							TriangleIndices.Add(index2);
						} else {
							int index1 = i - 1;
							int index2 = (int)(i - 3 - mq);
							int index3 = 0;
							int index4 = 0;
							if (m == deltaAlongX) {
								index3 = (int)(i - 5 - mq);
								index4 = i - 3;
							} else {
								index3 = (int)(i - 4 - mq);
								index4 = i - 2;
							}
							TriangleIndices.Add(index1);
							TriangleIndices.Add(index3);
							TriangleIndices.Add(index4);
							TriangleIndices.Add(index1);
							TriangleIndices.Add(index2);
							TriangleIndices.Add(index3);

							if (m == imageYLength - 1) {
								Positions.Add(new Point3D(p.X, p.Y, 0));
								i++;
								Position2D.Add(new System.Windows.Point(m, n));
								int index1a = i - 1;
								int index3a = i - 2;
								int index2a = (int)(i - 3 - mq);
								int index4a = (int)(i - 4 - mq);
								TriangleIndices.Add(index4a);
								TriangleIndices.Add(index1a);
								TriangleIndices.Add(index2a);
								TriangleIndices.Add(index4a);
								TriangleIndices.Add(index3a);
								TriangleIndices.Add(index1a);
							}
						}
					} else {
						Positions.Add(new Point3D(p.X, p.Y, 0));
						i++;
						Position2D.Add(new System.Windows.Point(m, n));
						if (m == 0) {
							int index1 = i - 1;
							int index2 = i - 2;
							int index3 = (int)(i - 3 - mq);
							int index4 = (int)(i - 4 - mq);

							TriangleIndices.Add(index4);
							TriangleIndices.Add(index3);
							TriangleIndices.Add(index1);
							TriangleIndices.Add(index4);
							TriangleIndices.Add(index1);
							TriangleIndices.Add(index2);
						} else {
							int index2 = i - 2;
							int index3 = i - 4;
							int index1 = (int)(i - 3 - localq - mq);
							int index4 = 0;
							if (m == deltaAlongX) {
								index4 = (int)(i - 5 - localq - mq);
							} else {
								index4 = (int)(i - 4 - localq - mq);
							}
							TriangleIndices.Add(index2);
							TriangleIndices.Add(index4);
							TriangleIndices.Add(index3);
							TriangleIndices.Add(index2);
							TriangleIndices.Add(index1);
							TriangleIndices.Add(index4);

							index1 = i - 1;
							index2 = i - 2;
							index3 = i - 3;
							index4 = i - 4;
							TriangleIndices.Add(index4);
							TriangleIndices.Add(index3);
							TriangleIndices.Add(index1);
							TriangleIndices.Add(index4);
							TriangleIndices.Add(index1);
							TriangleIndices.Add(index2);

							if (m == imageYLength - 1) {
								int index1a = i - 1;
								int index3a = i - 2;
								int index2a = (int)(i - 1 - 2 * mq);
								int index4a = (int)(i - 2 - 2 * mq);

								TriangleIndices.Add(index4a);
								TriangleIndices.Add(index1a);
								TriangleIndices.Add(index2a);
								TriangleIndices.Add(index4a);
								TriangleIndices.Add(index3a);
								TriangleIndices.Add(index1a);
							}
						}
					}

					if ((m < (imageYLength - 1)) && (m + deltaAlongX > (imageYLength - 1))) {
						deltaAlongX = (imageYLength - 1) - m;
					}
					localq += 1;
				}
				if ((n < (imageXLength - 1)) && (n + deltaAlongY > (imageXLength - 1))) {
					deltaAlongY = (imageXLength - 1) - n;
				}
				int countDifference = Positions.Count - previousCount;
				Console.WriteLine("Count RefPos {0} TextPos {1}  diff {2}  estim {3}", Positions.Count, Position2D.Count, countDifference, mq);
				previousCount = Positions.Count;
				sequencex += 1;
			}

			ImageBrush textBrush = new ImageBrush(bitmapSource);
			TextureBrush = textBrush;
			MeshGeometry3D mg = new MeshGeometry3D();
			mg.Positions = Positions;
			mg.TriangleIndices = TriangleIndices;
			mg.TextureCoordinates = Position2D;
			DiffuseMaterial mdiffuse = new DiffuseMaterial(TextureBrush);
			byte tempb = (byte)(Shininess * 2.55);
			var brush = new SolidColorBrush(Color.FromRgb(tempb, tempb, tempb));

			SpecularMaterial mspecular = new SpecularMaterial(brush, Specular);
			MaterialGroup mgroup = new MaterialGroup();
			mgroup.Children.Add(mdiffuse);
			mgroup.Children.Add(mspecular);
			GeometryModel3D mmodel = new GeometryModel3D(mg, mgroup);
			profileModelGroup.Children.Add(mmodel);
		}

		/// <summary>
		/// Updates the power of the specular value.
		/// </summary>
		private void UpdateSpecularPower() {
			// Get model.
			var model = (GeometryModel3D)profileModelGroup.Children[0];

			// The model is the single child every builder adds. Its material group holds the
			// diffuse part at index 0 and the specular part at index 1, in the order the builders
			// add them. SpecularPower takes Specular, and the color takes a gray level from
			// Shininess, with 50 giving 127.
			if (model != null) {
				// Searach material.
				MaterialGroup materialGroup = (MaterialGroup)model.Material;

				// Get specular part of material (diffuse is second part, see above).
				SpecularMaterial material = (SpecularMaterial)materialGroup.Children[1];

				// Update shininess
				material.SpecularPower = Specular;

				// Update color
				byte val = (byte)(Shininess * 2.55);

				material.Color = Color.FromRgb(val, val, val);
			}
		}

		/// <summary>
		/// Parses the memory info.
		/// </summary>
		/// <param name="bytes">The bytes.</param>
		/// <param name="gigas">The gigas.</param>
		/// <param name="megas">The megas.</param>
		/// <param name="kilos">The kilos.</param>
		private void ParseMemoryInfo(uint bytes, ref uint gigas, ref uint megas, ref uint kilos) {
			kilos = bytes / 1024u;
			megas = kilos / 1024u;
			kilos = kilos - (megas * 1024u);
			gigas = megas / 1024u;
			megas = megas - (gigas * 1024u);
		}

		/// <summary>
		/// Adapter from PropertyChanged to the name-based handler; it ignores senders other than
		/// this view's own series setting.
		/// </summary>
		private void OnRenderSettingChanged(object sender, PropertyChangedEventArgs args) {
			if (sender == Image2_5dSeriesSetting) {
				OnRenderSettingChanged(args.PropertyName);
			}
		}


		#region Methods for Preview from View

		/// <summary>
		/// Invokes the state changed notification.
		/// </summary>
		private void StateChangedNotification() {
			if (stateChangedHandler != null) {
				stateChangedHandler();
			}
		}

		/// <summary>
		/// Image2_5dViews series_ state changed.
		/// </summary>
		private void Image2_5dViewSeries_StateChanged() {
			// Wraps to the first frame once all frames have been shown: for 36 frames the counter
			// runs 0 to 35, and the 37th call starts again at 0. Position lists wrap at their own
			// position count, which may differ from NumberOfFrames.
			if (angleCounter == previewSer.NumberOfFrames || (seriesPreviewNum == 2 && angleCounter == positionSeries.Positions.Count)) {
				angleCounter = 0;
			}

			switch (seriesPreviewNum) {
				// CameraViewOrientationSeries
				case 1: {
						// A rotation name other than the two axes changes nothing and does not
						// advance the counter.
						var name = rotationSeries.Name;
						switch (name) {
							case "TurnAroundX":
								AngleX = rotationSeries.ActualAngles[angleCounter];
								angleCounter++;
								break;
							case "TurnAroundZ":
								AngleZ = rotationSeries.ActualAngles[angleCounter];
								angleCounter++;
								break;
						}
						break;
					}
				// Image2_5dPositionListSeries
				case 2: {
						// Applies the same per-position values as the recording loop; lighting and
						// Z scale change only when the list animates them.
						AngleX = positionSeries.Positions[angleCounter].PositionX;
						AngleZ = positionSeries.Positions[angleCounter].PositionZ;
						Zoom = positionSeries.Positions[angleCounter].PositionZoom / 100;


						if (positionSeries.IsLightingAnimated) {
							Ambient = positionSeries.Positions[angleCounter].PositionAmbient;
							Shininess = positionSeries.Positions[angleCounter].PositionShininess;
							Specular = positionSeries.Positions[angleCounter].PositionSpecular;
							LightHeight = positionSeries.Positions[angleCounter].PositionLightHeight;
						}
						if (positionSeries.IsZScalingAnimated) {
							TotalZScale = positionSeries.Positions[angleCounter].PositionZScaling;
						}
						if (Dimensions.Contains("T")) {
							Dimensions["T"].Current = positionSeries.Positions[angleCounter].PositionTime;

						}
						angleCounter++;
						break;
					}
				// Image2_5dStartStopSeries
				case 3:
					// As in the recording, only axes whose start and stop differ are moved, and
					// zoom is converted from percent.
					if (startstopSeries.StartAngleX != startstopSeries.StopAngleX) {
						AngleX = startstopSeries.ActualAnglesX[angleCounter];
					}

					if (startstopSeries.StartAngleZ != startstopSeries.StopAngleZ) {
						AngleZ = startstopSeries.ActualAnglesZ[angleCounter];
					}

					if (startstopSeries.StartZoom != startstopSeries.StopZoom) {
						Zoom = startstopSeries.ActualZoomValues[angleCounter] / 100;
					}
					angleCounter++;
					break;

				// Image2_5dOverTimeSeries
				case 4:
					// Time series move the T dimension to the next stored time point.
					Dimensions["T"].Current = overTimeseries.ActualTimePoints[angleCounter];
					angleCounter++;
					break;

				default:
					// No series type was detected, so the frame is left unchanged.
					return;
			}
		}

		/// <summary>
		/// Busies the mode. The current cursor oscillates for some reasons, that is why we do not use the standard way.
		/// </summary>
		/// <param name="busy">Whether is busy.</param>
		/// <param name="reset">Whether the counter must be reset.</param>
		private void BusyMode(bool busy, bool reset = false) {
			// The counter lets busy phases nest: the wait cursor stays until every true has been
			// matched by a false. reset starts a fresh count before the increment.
			if (reset) {
				busyModeCounter = 0;
			}

			if (busy) {
				busyModeCounter++;
			}
			else {
				busyModeCounter--;
			}

			if (busyModeCounter > 0) {
				Mouse.SetCursor(System.Windows.Input.Cursors.Wait);
			}
			else {
				Mouse.SetCursor(System.Windows.Input.Cursors.Arrow);
			}
		}
		#endregion // Methods for Preview from View
		#endregion privatemethods
	}
}
