/*
 * Hosts a HelixViewport3D that shows the topography and keeps it in step with a TopoViewModel and
 * a selected measurement tool. Setting TopoViewModel subscribes to its PropertyChanged and
 * ZoomExtendRequested events, and each property name it raises goes to one method that redraws
 * something or moves the camera. Setting SelectedMeasurementTool restores the camera stored on
 * that tool, switches the mouse gestures and rebuilds MeasurementToolModel from visuals bound to
 * the tool's properties, so dragging a manipulator writes back into the tool. While a tool is
 * selected, every camera change is saved onto it. The style properties are read only when
 * something is drawn.
 */
using System;
using System.ComponentModel;
using System.Linq;
using CyriTix.ViewModels;
using Zenlelio.Micro.Graphics.Models3D;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace CyriTix.Controls
{
	/// <summary>
	/// Interaction logic for TopoViewportControl.xaml
	/// </summary>
	public partial class TopoViewportControl : UserControl
	{
		/// <summary>
		/// The default is +Z, which matches the Z-up camera that SetHome sets.
		/// </summary>
		public static readonly DependencyProperty ModelUpDirectionProperty = DependencyProperty.Register(
			nameof(ModelUpDirection), typeof(Vector3D), typeof(TopoViewportControl), new PropertyMetadata(new Vector3D(0, 0, 1)));

		/// <summary>
		/// Registered without a default, so the value is null until a style is assigned.
		/// </summary>
		public static readonly DependencyProperty AxisStyleProperty =
			DependencyProperty.Register(nameof(AxisStyle), typeof(BoxVisual3DStyle), typeof(TopoViewportControl));

		public static readonly DependencyProperty AxisTextStyleProperty =
			DependencyProperty.Register(nameof(AxisTextStyle), typeof(BillboardTextGroupVisual3DStyle), typeof(TopoViewportControl));

		/// <summary>
		/// DrawBoundingBox reads the edge diameter and fill from this style. There is no default,
		/// so a style must be set before the box is first shown.
		/// </summary>
		public static readonly DependencyProperty BoundingBoxStyleProperty = DependencyProperty.Register(
			nameof(BoundingBoxStyle), typeof(BoundingBoxVisualStyle), typeof(TopoViewportControl));

		/// <summary>
		/// The default style instance is created once here and shared by every control that does
		/// not set its own. Its sizes are in scene units, so the 0.02 thumbs are small next to the
		/// plane that DrawProfileTool makes, which is 1 unit wide.
		/// </summary>
		public static readonly DependencyProperty ProfileMeasurementStyleProperty = DependencyProperty.Register(
			nameof(ProfileMeasurementStyle), typeof(ProfileMeasurementStyle), typeof(TopoViewportControl),
			new PropertyMetadata(new ProfileMeasurementStyle
			{
				PositionManipulatorDiameter = 0.02,
				PositionManipulatorColor = Colors.Red,
				PlaneColor = Colors.Red,
				PlaneOpacity = 0.5
			}));

		/// <summary>
		/// The default is shared by every control in the same way. DrawDistanceTool reads
		/// PlaneLength only for the first plane.
		/// </summary>
		public static readonly DependencyProperty DistanceMeasurementStyleProperty = DependencyProperty.Register(
			nameof(DistanceMeasurementStyle), typeof(DistanceMeasurementStyle), typeof(TopoViewportControl),
			new PropertyMetadata(new DistanceMeasurementStyle
			{
				PositionManipulatorColor = Colors.Blue,
				PositionManipulatorDiameter = 0.02,
				CenterManipulatorColor = Colors.Red,
				CenterManipulatorDiameter = 0.02,
				ArrorDiameter = 0.02,
				ArrowColor = Colors.Blue,
				PlaneColor = Colors.Red,
				PlaneOpacity = 0.6,
				PlaneLength = 0.3
			}));

		/// <summary>
		/// StretchManipulatorLength and StretchManipulatorDiameter are used by
		/// CreateStretchManipulator. The thumb values are used for the three single-axis thumbs.
		/// </summary>
		public static readonly DependencyProperty VolumeMeasurementStyleProperty = DependencyProperty.Register(
			nameof(VolumeMeasurementStyle), typeof(VolumeMeasurementStyle), typeof(TopoViewportControl),
			new PropertyMetadata(new VolumeMeasurementStyle
			{
				ThumbManipulatorColor = Colors.Red,
				ThumbManipulatorDiameter = 0.02,
				StretchManipulatorColor = Colors.Lime,
				StretchManipulatorDiameter = 0.02,
				StretchManipulatorLength = 0.2,
				BoxColor = Colors.SkyBlue,
				BoxOpacity = 0.6
			}));

		/// <summary>
		/// DrawAngleTool reads the colors and diameters, but it sets both plane lengths to 0.3
		/// itself and does not read a length from this style.
		/// </summary>
		public static readonly DependencyProperty AngleMeasurementStyleProperty = DependencyProperty.Register(
			nameof(AngleMeasurementStyle), typeof(AngleMeasurementStyle), typeof(TopoViewportControl),
			new PropertyMetadata(new AngleMeasurementStyle
			{
				PositionManipulatorColor = Colors.Blue,
				PositionManipulatorDiameter = 0.02,
				AngleManipulatorColor = Colors.Blue,
				AngleManipulatorDiameter = 0.02,
				CenterManipulatorColor = Colors.Red,
				CenterManipulatorDiameter = 0.02,
				ArrorDiameter = 0.02,
				ArrowColor = Colors.Blue,
				PlaneColor = Colors.Red,
				PlaneOpacity = 0.6,
			}));

		/// <summary>
		/// A change rebuilds the measurement visuals through OnSelectedMeasurementToolChanged. A
		/// null value clears them.
		/// </summary>
		public static readonly DependencyProperty SelectedMeasurementToolProperty = DependencyProperty.Register(
			nameof(SelectedMeasurementTool), typeof(TopoMeasurementTool), typeof(TopoViewportControl),
			new PropertyMetadata(null, OnSelectedMeasurementToolChanged));

		/// <summary>
		/// A change moves the event subscriptions from the old view model to the new one.
		/// </summary>
		public static readonly DependencyProperty TopoViewModelProperty = DependencyProperty.Register(
			nameof(TopoViewModel),
			typeof(TopoViewModel),
			typeof(TopoViewportControl), new PropertyMetadata(OnTopoViewModelChanged));

		/// <summary>
		/// This is the last TopoViewModel.Zoom value seen. SetZoom compares the next value against
		/// it to choose the direction of the zoom step. It starts at 1.
		/// </summary>
		private double previousZoom;

		public TopoViewportControl()
		{
			this.InitializeComponent();
			this.previousZoom = 1;
			// Stays hooked for the control's lifetime, so that every camera move can be stored on
			// the selected tool.
			this.HelixViewport.CameraChanged += this.OnCameraChanged;
		}

		public Vector3D ModelUpDirection
		{
			get { return (Vector3D) this.GetValue(ModelUpDirectionProperty); }
			set { this.SetValue(ModelUpDirectionProperty, value); }
		}

		public BoxVisual3DStyle AxisStyle
		{
			get { return (BoxVisual3DStyle) this.GetValue(AxisStyleProperty); }

			set { this.SetValue(AxisStyleProperty, value); }
		}

		public BillboardTextGroupVisual3DStyle AxisTextStyle
		{
			get { return (BillboardTextGroupVisual3DStyle) this.GetValue(AxisTextStyleProperty); }

			set { this.SetValue(AxisTextStyleProperty, value); }
		}

		public BoundingBoxVisualStyle BoundingBoxStyle
		{
			get { return (BoundingBoxVisualStyle) this.GetValue(BoundingBoxStyleProperty); }
			set { this.SetValue(BoundingBoxStyleProperty, value); }
		}

		public ProfileMeasurementStyle ProfileMeasurementStyle
		{
			get { return (ProfileMeasurementStyle) this.GetValue(ProfileMeasurementStyleProperty); }
			set { this.SetValue(ProfileMeasurementStyleProperty, value); }
		}

		public DistanceMeasurementStyle DistanceMeasurementStyle
		{
			get { return (DistanceMeasurementStyle) this.GetValue(DistanceMeasurementStyleProperty); }
			set { this.SetValue(DistanceMeasurementStyleProperty, value); }
		}

		public VolumeMeasurementStyle VolumeMeasurementStyle
		{
			get { return (VolumeMeasurementStyle) this.GetValue(VolumeMeasurementStyleProperty); }
			set { this.SetValue(VolumeMeasurementStyleProperty, value); }
		}

		public AngleMeasurementStyle AngleMeasurementStyle
		{
			get { return (AngleMeasurementStyle) this.GetValue(AngleMeasurementStyleProperty); }
			set { this.SetValue(AngleMeasurementStyleProperty, value); }
		}

		public TopoMeasurementTool SelectedMeasurementTool
		{
			get { return (TopoMeasurementTool) this.GetValue(SelectedMeasurementToolProperty); }
			set { this.SetValue(SelectedMeasurementToolProperty, value); }
		}

		public TopoViewModel TopoViewModel
		{
			get { return (TopoViewModel) this.GetValue(TopoViewModelProperty); }
			set { this.SetValue(TopoViewModelProperty, value); }
		}

		private static void OnSelectedMeasurementToolChanged(
			DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var control = d as TopoViewportControl;
			if (control == null)
			{
				return;
			}

			// Without a view model the gesture settings cannot be read, so the change is ignored
			// and the old tool visuals stay on screen.
			if (control.TopoViewModel == null)
			{
				return;
			}

			// Deselecting only removes the visuals. The gestures keep whatever the last tool set.
			if (e.NewValue == null)
			{
				control.MeasurementToolModel.Children.Clear();
				return;
			}

			// Restores the camera this tool last had, as saved by OnCameraChanged, and then fits
			// the scene into view. SetCamera skips a tool whose CameraPosition is still the
			// origin, so that tool only gets the zoom to fit.
			var measurementTool = (TopoMeasurementTool)e.NewValue;
			control.SetCamera(measurementTool.CameraPosition, measurementTool.CameraLookDirection, measurementTool.CameraUpDirection);
			control.HelixViewport.ZoomExtents();
			// Types are compared exactly, so a subclass of one of these tools matches no branch:
			// nothing is drawn and the previous visuals stay.
			var type = e.NewValue.GetType();
			if (type == typeof(ProfileMeasurementTool))
			{
				control.HelixViewport.RotateGesture.MouseAction = control.TopoViewModel.RotateGestureOnProfileMode;
				control.HelixViewport.PanGesture2.MouseAction = control.TopoViewModel.PanGestureOnProfileMode;
				// Clearing before drawing keeps only one tool's visuals in MeasurementToolModel at
				// a time.
				control.MeasurementToolModel.Children.Clear();
				control.DrawProfileTool((ProfileMeasurementTool) e.NewValue);
			}
			else if (type == typeof(DistanceMeasurementTool))
			{
				control.HelixViewport.RotateGesture.MouseAction = control.TopoViewModel.RotateGestureOnDistanceMode;
				control.HelixViewport.PanGesture2.MouseAction = control.TopoViewModel.PanGestureOnDistanceMode;
				control.MeasurementToolModel.Children.Clear();
				control.DrawDistanceTool((DistanceMeasurementTool) e.NewValue);
			}
			else if (type == typeof(VolumeMeasurementTool))
			{
				// The volume and angle tools reuse the profile-mode gestures. Only the distance
				// tool has its own pair.
				control.HelixViewport.RotateGesture.MouseAction = control.TopoViewModel.RotateGestureOnProfileMode;
				control.HelixViewport.PanGesture2.MouseAction = control.TopoViewModel.PanGestureOnProfileMode;
				control.MeasurementToolModel.Children.Clear();
				control.DrawVolumeTool((VolumeMeasurementTool) e.NewValue);
			}
			else if (type == typeof(AngleMeasurementTool))
			{
				control.HelixViewport.RotateGesture.MouseAction = control.TopoViewModel.RotateGestureOnProfileMode;
				control.HelixViewport.PanGesture2.MouseAction = control.TopoViewModel.PanGestureOnProfileMode;
				control.MeasurementToolModel.Children.Clear();
				control.DrawAngleTool((AngleMeasurementTool) e.NewValue);
			}
		}

		private static void OnTopoViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var control = d as TopoViewportControl;
			if (control == null)
			{
				return;
			}

			var oldViewModel = e.OldValue as TopoViewModel;
			if (oldViewModel != null)
			{
				// Unhooking the old instance stops its notifications from driving this control and
				// drops the references its events hold to it.
				oldViewModel.PropertyChanged -= control.OnTopoViewModelPropertyChanged;
				oldViewModel.ZoomExtendRequested -= control.OnZoomExtends;
			}

			// Reads the new value through the property, which already holds it. A null leaves the
			// control with no subscriptions.
			if (control.TopoViewModel == null)
			{
				return;
			}

			control.TopoViewModel.PropertyChanged += control.OnTopoViewModelPropertyChanged;
			control.TopoViewModel.ZoomExtendRequested += control.OnZoomExtends;
		}

		private void OnTopoViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case nameof(TopoViewModel.SelectedMeasureMode):
					if (this.TopoViewModel == null)
					{
						return;
					}
					// Only Rotate and Cross change the gestures. Any other mode leaves the current
					// gestures in place, such as those set by a measurement tool.
					switch (this.TopoViewModel.SelectedMeasureMode)
					{
						case TopoMeasureMode.Rotate:
							this.HelixViewport.RotateGesture.MouseAction = this.TopoViewModel.RotateGestureOnRotateMode;
							this.HelixViewport.PanGesture2.MouseAction = this.TopoViewModel.PanGestureOnRotateMode;
							break;
						case TopoMeasureMode.Cross:
							this.HelixViewport.RotateGesture.MouseAction = this.TopoViewModel.RotateGestureOnPanMode;
							this.HelixViewport.PanGesture2.MouseAction = this.TopoViewModel.PanGestureOnPanMode;
							break;
					}
					break;
				case nameof(TopoViewModel.WireFrameModel):
					this.UpdateWireFrameModel();
					break;
				// SetHome acts only as a notification name: raising it resets the camera, whatever
				// value it holds.
				case "SetHome":
					this.SetHome();
					break;
				case nameof(TopoViewModel.IsBoundingBoxVisible):
					this.DrawBoundingBox();
					break;
				case nameof(TopoViewModel.Zoom):
					this.SetZoom();
					break;
				case nameof(TopoViewModel.IsLightSourceVisible):
					this.DrawLightSource();
					break;
			}
		}

		private void OnZoomExtends(object sender, EventArgs e)
		{
			// Fits the whole scene into view whenever the view model raises ZoomExtendRequested.
			this.HelixViewport.ZoomExtents();
		}

		private void OnCameraChanged(object sender, RoutedEventArgs e)
		{
			if (this.SelectedMeasurementTool == null)
			{
				return;
			}

			// Only an orthographic camera is recorded. With a perspective camera the tool keeps
			// the view it stored last.
			var oc = this.HelixViewport.Camera as OrthographicCamera;
			if (oc == null)
			{
				return;
			}

			this.SelectedMeasurementTool.CameraPosition = oc.Position;
			this.SelectedMeasurementTool.CameraLookDirection = oc.LookDirection;
			this.SelectedMeasurementTool.CameraUpDirection = oc.UpDirection;
		}

		private void SetCamera(Point3D position, Vector3D lookDirection, Vector3D upDirection)
		{
			// An origin position marks a tool that has never stored a camera, so the current view
			// is kept.
			if (position == new Point3D(0, 0, 0))
			{
				return;
			}

			// Without a controller there is nothing to move, so the stored view is ignored.
			if (this.HelixViewport.CameraController == null)
			{
				return;
			}

			this.HelixViewport.CameraController.CameraPosition = position;
			this.HelixViewport.CameraController.CameraLookDirection = lookDirection;
			this.HelixViewport.CameraController.CameraUpDirection = upDirection;

			var oc = this.HelixViewport.Camera as OrthographicCamera;
			if (oc == null)
			{
				return;
			}

			// A width of 2 makes the orthographic view two scene units wide. The Z scale goes back
			// to 1, so a restored view always starts without height exaggeration. The view model
			// must be non-null here.
			oc.Width = 2;
			this.TopoViewModel.TotalZScale = 1;
		}

		private void SetHome()
		{
			// The look direction is the negated position, so the camera at (-0.5, -3.5, 1.5) aims
			// straight at the origin from the -Y side, slightly toward -X and above it, with Z up.
			this.HelixViewport.CameraController.CameraPosition = new Point3D(-0.5, -3.5, 1.5);
			this.HelixViewport.CameraController.CameraLookDirection = new Vector3D(0.5, 3.5, -1.5);
			this.HelixViewport.CameraController.CameraUpDirection = new Vector3D(0, 0, 1);
			this.TopoViewModel.TotalZScale = 1;
		}

		private void SetZoom()
		{
			var zoom = this.TopoViewModel.Zoom;
			// Only the sign of the change is used, and each notification moves the camera by a
			// fixed step of 0.01. For example, with previousZoom 1 and Zoom 1.2 the call is
			// Zoom(-0.01) and previousZoom becomes 1.2. With previousZoom 1.2 and Zoom 0.9 the
			// call is Zoom(0.01). An unchanged value also gives -0.01.
			if (zoom < this.previousZoom)
				zoom = 0.01;
			else
				zoom = -0.01;

			this.HelixViewport.CameraController.Zoom(zoom);

			// Stores the view model's value rather than the step, so the next comparison uses real
			// zoom values.
			this.previousZoom = this.TopoViewModel.Zoom;
		}

		private void UpdateWireFrameModel()
		{
			// Rebuilds the visible wireframe from scratch on every notification, so nothing is
			// left over from earlier models.
			this.WireFrameModel.Children.Clear();
			foreach (var modelVisual3D in this.TopoViewModel.WireFrameModel.Children)
			{
				var wireFrame = modelVisual3D as WireFrame;
				if (wireFrame != null)
				{
					// Each WireFrame is rebuilt as a new visual with the same property values,
					// because a Visual3D can have only one parent and the source visuals already
					// belong to the view model's container. Children of any other type are
					// skipped.
					var wireFrameCopy = new WireFrame
					{
						Thickness = wireFrame.Thickness,
						Color = wireFrame.Color,
						Positions = wireFrame.Positions,
						Normals = wireFrame.Normals,
						TriangleIndices = wireFrame.TriangleIndices
					};
					this.WireFrameModel.Children.Add(wireFrameCopy);
				}
			}
		}
		
		private void DrawBoundingBox()
		{
			// An empty Rect3D hides the box, which is all that remains when visibility is off.
			this.BoundingBoxVisual.BoundingBox = new Rect3D();
			if (this.TopoViewModel.IsBoundingBoxVisible)
			{
				var scaleX = this.TopoViewModel.ScaleX;
				var scaleY = this.TopoViewModel.ScaleY;
				var maxSizeZValue = this.TopoViewModel.MaxSizeZValue;
				// The Location initializer replaces the corner computed in the constructor. The
				// box therefore starts at (-0.5, -scaleY/2, 0) and measures scaleX by scaleY by
				// maxSizeZValue. For example, scaleX 1, scaleY 0.8 and maxSizeZValue 0.2 give x
				// from -0.5 to 0.5, y from -0.4 to 0.4 and z from 0 to 0.2.
				var boundingBox = new Rect3D(-1 * scaleX / 2, -1 * scaleY / 2, -1 * maxSizeZValue, scaleX, scaleY, maxSizeZValue)
				{
					Location = new Point3D(-0.5, -scaleY / 2, 0)
				};
				this.BoundingBoxVisual.Diameter = this.BoundingBoxStyle.Diameter;
				this.BoundingBoxVisual.Fill = this.BoundingBoxStyle.Fill;
				this.BoundingBoxVisual.BoundingBox = boundingBox;
			}
		}

		private void DrawLightSource()
		{
			// The light marker is rebuilt from scratch, so turning visibility off only leaves the
			// cleared container.
			this.Lights.Children.Clear();
			if (this.TopoViewModel.IsLightSourceVisible)
			{
				// Only the first DirectionalLight is marked. When there is none, the marker stays
				// cleared.
				var light = this.TopoViewModel.MainLights.Children.OfType<DirectionalLight>().FirstOrDefault();

				if (light == null)
				{
					return;
				}

				var lightDirection = light.Direction;
				// Normalizing makes the offsets below distances in scene units, whatever the
				// magnitude of the light's direction.
				lightDirection.Normalize();

				var origin = new Point3D(0, 0, 0);
				// The sphere sits 2.5 units back along the light direction from the origin, and
				// the arrow runs 1.4 units from the sphere toward the origin. For direction (0, 0,
				// -1), the sphere is at (0, 0, 2.5) and the arrow ends at (0, 0, 1.1).
				var point1 = origin - (lightDirection * 2.5);
				var point2 = point1 + (lightDirection * 1.4);

				var sphereVisual = new SphereVisual3D();
				// BeginEdit and EndEdit group the property changes so that the sphere's mesh is
				// rebuilt only once.
				sphereVisual.BeginEdit();
				sphereVisual.Center = point1;
				sphereVisual.Radius = 0.04;
				sphereVisual.Fill = new SolidColorBrush(Colors.Black);
				sphereVisual.EndEdit();
				this.Lights.Children.Add(sphereVisual);
				
				var arrowVisual = new ArrowVisual3D();
				arrowVisual.BeginEdit();
				arrowVisual.Point1 = point1;
				arrowVisual.Point2 = point2;
				arrowVisual.Diameter = 0.02;
				arrowVisual.Fill = new SolidColorBrush(Colors.Black);
				arrowVisual.EndEdit();
				this.Lights.Children.Add(arrowVisual);
			}
		}

		private void DrawProfileTool(ProfileMeasurementTool profileMeasurementTool)
		{
			var rootModel = new ModelVisual3D();
			// manipulatorModel stays empty for this tool. The thumbs are added straight to
			// rootModel.
			var manipulatorModel = new ModelVisual3D();
			rootModel.Children.Add(manipulatorModel);
			// Two thumbs, bound two-way to Position1 and Position2, are the only draggable parts
			// of the profile tool. Everything else follows from the tool's values.
			rootModel.Children.Add(this.CreateThumbManipulator(profileMeasurementTool, this.ProfileMeasurementStyle.PositionManipulatorDiameter,
				this.ProfileMeasurementStyle.PositionManipulatorColor, nameof(ProfileMeasurementTool.Position1)));
			rootModel.Children.Add(this.CreateThumbManipulator(profileMeasurementTool, this.ProfileMeasurementStyle.PositionManipulatorDiameter,
				this.ProfileMeasurementStyle.PositionManipulatorColor, nameof(ProfileMeasurementTool.Position2)));
			
			// A 1 by 0.5 plane turned 90 degrees about the X axis. Using the same material on the
			// back keeps it visible from both sides.
			var plane = new GeometryModel3D
			{
				Geometry = TopoGeometryHelper.CreatePlane(1, 0.5, 0),
				Material = MaterialHelper.CreateMaterial(this.ProfileMeasurementStyle.PlaneColor,
				this.ProfileMeasurementStyle.PlaneOpacity),
				Transform = new RotateTransform3D
				{
					Rotation =
						new AxisAngleRotation3D(new Vector3D(1, 0, 0), 90)
				}
			};
			plane.BackMaterial = plane.Material;

			var planeModel = new ModelVisual3D
			{
				Content = plane
			};
			// The tool's Transform places the plane. Because the binding is two-way, a transform
			// set on the visual flows back to the tool. UpdateTarget copies the current value in
			// at once, so the plane is placed before the first render.
			var binding = BindingOperations.SetBinding(planeModel, Visual3D.TransformProperty,
				new Binding(nameof(ProfileMeasurementTool.Transform))
				{
					Source = profileMeasurementTool,
					Mode = BindingMode.TwoWay
				});
			binding.UpdateTarget();
			rootModel.Children.Add(planeModel);

			// Four thin arrows with no heads trace the outline Position1, Position2,
			// Position2Bottom, Position1Bottom. The spheres mark the two bottom corners. All of
			// these are bound one-way, so they follow the tool but cannot be dragged.
			rootModel.Children.Add(this.CreateProfileBorderArrow(profileMeasurementTool, nameof(ProfileMeasurementTool.Position1),
				nameof(ProfileMeasurementTool.Position2)));
			rootModel.Children.Add(this.CreateProfileBorderArrow(profileMeasurementTool, nameof(ProfileMeasurementTool.Position1), nameof(ProfileMeasurementTool.Position1Bottom)));
			rootModel.Children.Add(this.CreateProfileBorderArrow(profileMeasurementTool, nameof(ProfileMeasurementTool.Position1Bottom), nameof(ProfileMeasurementTool.Position2Bottom)));
			rootModel.Children.Add(this.CreateProfileBorderArrow(profileMeasurementTool, nameof(ProfileMeasurementTool.Position2), nameof(ProfileMeasurementTool.Position2Bottom)));
			rootModel.Children.Add(this.CreateHelperSphere(profileMeasurementTool, nameof(ProfileMeasurementTool.Position1Bottom)));
			rootModel.Children.Add(this.CreateHelperSphere(profileMeasurementTool, nameof(ProfileMeasurementTool.Position2Bottom)));

			this.MeasurementToolModel.Children.Add(rootModel);
		}

		private void DrawDistanceTool(DistanceMeasurementTool distanceMeasurementTool)
		{
			var rootModel = new ModelVisual3D();
			
			// The position thumbs, the connecting rod and both planes share manipulatorModel. The
			// center thumb sits beside it in rootModel.
			var manipulatorModel = new ModelVisual3D();
			rootModel.Children.Add(manipulatorModel);

			manipulatorModel.Children.Add(this.CreateThumbManipulator(distanceMeasurementTool, this.DistanceMeasurementStyle.PositionManipulatorDiameter,
				this.DistanceMeasurementStyle.PositionManipulatorColor, nameof(DistanceMeasurementTool.Position1)));
			manipulatorModel.Children.Add(this.CreateThumbManipulator(distanceMeasurementTool, this.DistanceMeasurementStyle.PositionManipulatorDiameter,
				this.DistanceMeasurementStyle.PositionManipulatorColor, nameof(DistanceMeasurementTool.Position2)));

			rootModel.Children.Add(this.CreateThumbManipulator(distanceMeasurementTool, this.DistanceMeasurementStyle.CenterManipulatorDiameter,
				this.DistanceMeasurementStyle.CenterManipulatorColor, nameof(DistanceMeasurementTool.CenterPosition)));

			// A HeadLength of 0 turns the arrow into a plain rod. Its starting Direction is
			// replaced as soon as Point1 and Point2 are bound below.
			var arrow = new ArrowVisual3D
			{
				Direction = distanceMeasurementTool.Position2 - distanceMeasurementTool.Position1,
				Diameter = this.DistanceMeasurementStyle.ArrorDiameter,
				Material = MaterialHelper.CreateMaterial(this.DistanceMeasurementStyle.ArrowColor),
				HeadLength = 0,
			};

			// Both ends are bound two-way to the tool's points, so the rod stays between the two
			// thumbs as they are dragged.
			var binding = BindingOperations.SetBinding(arrow, ArrowVisual3D.Point1Property,
				new Binding(nameof(DistanceMeasurementTool.Position1))
				{
					Source = distanceMeasurementTool,
					Mode = BindingMode.TwoWay
				});
			binding.UpdateTarget();
			binding = BindingOperations.SetBinding(arrow, ArrowVisual3D.Point2Property,
				new Binding(nameof(DistanceMeasurementTool.Position2))
				{
					Source = distanceMeasurementTool,
					Mode = BindingMode.TwoWay
				});
			binding.UpdateTarget();
			manipulatorModel.Children.Add(arrow);

			// Each rectangle's width is taken once from its point's Z value, which is the point's
			// height above Z = 0. Origin and normal are bound one-way, so the rectangle moves with
			// its point, but the width is not updated when the point changes.
			var rectangle1 = new RectangleVisual3D
			{
				Material = MaterialHelper.CreateMaterial(this.DistanceMeasurementStyle.PlaneColor,
					this.DistanceMeasurementStyle.PlaneOpacity),
				Length = this.DistanceMeasurementStyle.PlaneLength,
				Width = distanceMeasurementTool.Position1.Z,
			};
			rectangle1.BackMaterial = rectangle1.Material;
			binding = BindingOperations.SetBinding(rectangle1, RectangleVisual3D.OriginProperty,
				new Binding(nameof(DistanceMeasurementTool.Plane1Origin))
				{
					Source = distanceMeasurementTool,
					Mode = BindingMode.OneWay
				});
			binding.UpdateTarget();
			binding = BindingOperations.SetBinding(rectangle1, RectangleVisual3D.NormalProperty,
				new Binding(nameof(DistanceMeasurementTool.PlaneNormal))
				{
					Source = distanceMeasurementTool,
					Mode = BindingMode.OneWay
				});
			binding.UpdateTarget();

			// rectangle2 reuses rectangle1's material object for both faces, so the two planes
			// always share one color and opacity.
			var rectangle2 = new RectangleVisual3D
			{
				Material = rectangle1.Material,
				BackMaterial = rectangle1.Material,
				Length = 0.4,
				Width = distanceMeasurementTool.Position2.Z
			};
			binding = BindingOperations.SetBinding(rectangle2, RectangleVisual3D.OriginProperty,
				new Binding(nameof(DistanceMeasurementTool.Plane2Origin))
				{
					Source = distanceMeasurementTool,
					Mode = BindingMode.OneWay
				});
			binding.UpdateTarget();
			binding = BindingOperations.SetBinding(rectangle2, RectangleVisual3D.NormalProperty,
				new Binding(nameof(DistanceMeasurementTool.PlaneNormal))
				{
					Source = distanceMeasurementTool,
					Mode = BindingMode.OneWay
				});
			binding.UpdateTarget();

			manipulatorModel.Children.Add(rectangle1);
			manipulatorModel.Children.Add(rectangle2);
			this.MeasurementToolModel.Children.Add(rootModel);
		}

		private void DrawVolumeTool(VolumeMeasurementTool volumeMeasurementTool)
		{
			var rootModel = new ModelVisual3D();
			var manipulatorModel = new ModelVisual3D();
			rootModel.Children.Add(manipulatorModel);

			// Three thumbs move the box's position values, each along one fixed axis: -X, +Y and
			// -Z. The three stretch handles below point along +X, +Y and +Z and change the box's
			// length, width and height.
			rootModel.Children.Add(this.CreateOneWayThumbManipulator(volumeMeasurementTool,
				this.VolumeMeasurementStyle.ThumbManipulatorDiameter, this.VolumeMeasurementStyle.ThumbManipulatorColor,
				nameof(VolumeMeasurementTool.PositionX), new Vector3D(-1, 0, 0)));
			rootModel.Children.Add(this.CreateOneWayThumbManipulator(volumeMeasurementTool,
				this.VolumeMeasurementStyle.ThumbManipulatorDiameter, this.VolumeMeasurementStyle.ThumbManipulatorColor,
				nameof(VolumeMeasurementTool.PositionY), new Vector3D(0, 1, 0)));
			rootModel.Children.Add(this.CreateOneWayThumbManipulator(volumeMeasurementTool,
				this.VolumeMeasurementStyle.ThumbManipulatorDiameter, this.VolumeMeasurementStyle.ThumbManipulatorColor,
				nameof(VolumeMeasurementTool.PositionZ), new Vector3D(0, 0, -1)));

			rootModel.Children.Add(this.CreateStretchManipulator(volumeMeasurementTool, new Vector3D(1, 0, 0), nameof(VolumeMeasurementTool.PositionX), nameof(VolumeMeasurementTool.Length)));
			rootModel.Children.Add(this.CreateStretchManipulator(volumeMeasurementTool, new Vector3D(0, 1, 0), nameof(VolumeMeasurementTool.PositionY), nameof(VolumeMeasurementTool.Width)));
			rootModel.Children.Add(this.CreateStretchManipulator(volumeMeasurementTool, new Vector3D(0, 0, 1), nameof(VolumeMeasurementTool.PositionZ), nameof(VolumeMeasurementTool.Height)));
			
			// The Width and Height given here are replaced by the Width and Height bindings below.
			// Center and Length also come from the tool, and all four bindings are two-way.
			var box = new BoxVisual3D
			{
				Width = this.Width,
				Height = this.Height,
				Material = MaterialHelper.CreateMaterial(this.VolumeMeasurementStyle.BoxColor,
					this.VolumeMeasurementStyle.BoxOpacity)
			};
			var binding = BindingOperations.SetBinding(box, BoxVisual3D.CenterProperty,
				new Binding(nameof(VolumeMeasurementTool.PositionCenter))
				{
					Source = volumeMeasurementTool,
					Mode = BindingMode.TwoWay
				});
			binding.UpdateTarget();
			binding = BindingOperations.SetBinding(box, BoxVisual3D.LengthProperty,
				new Binding(nameof(VolumeMeasurementTool.Length))
				{
					Source = volumeMeasurementTool,
					Mode = BindingMode.TwoWay
				});
			binding.UpdateTarget();
			binding = BindingOperations.SetBinding(box, BoxVisual3D.WidthProperty,
				new Binding(nameof(VolumeMeasurementTool.Width))
				{
					Source = volumeMeasurementTool,
					Mode = BindingMode.TwoWay
				});
			binding.UpdateTarget();
			binding = BindingOperations.SetBinding(box, BoxVisual3D.HeightProperty,
				new Binding(nameof(VolumeMeasurementTool.Height))
				{
					Source = volumeMeasurementTool,
					Mode = BindingMode.TwoWay
				});
			binding.UpdateTarget();
			rootModel.Children.Add(box);
			this.MeasurementToolModel.Children.Add(rootModel);
		}

		private void DrawAngleTool(AngleMeasurementTool angleMeasurementTool)
		{
			var rootModel = new ModelVisual3D();
			var manipulatorModel = new ModelVisual3D();
			rootModel.Children.Add(manipulatorModel);

			// As in the distance tool, the two base thumbs and the rod joining them sit in
			// manipulatorModel. The center thumb sits beside them in rootModel.
			manipulatorModel.Children.Add(this.CreateThumbManipulator(angleMeasurementTool, this.AngleMeasurementStyle.PositionManipulatorDiameter,
				this.AngleMeasurementStyle.PositionManipulatorColor, nameof(AngleMeasurementTool.Position1)));
			manipulatorModel.Children.Add(this.CreateThumbManipulator(angleMeasurementTool, this.AngleMeasurementStyle.PositionManipulatorDiameter,
				this.AngleMeasurementStyle.PositionManipulatorColor, nameof(AngleMeasurementTool.Position2)));
			// The angle thumbs use the overload that takes their position and transform from the
			// tool's named properties instead of a fixed direction.
			manipulatorModel.Children.Add(this.CreateOneWayThumbManipulator(angleMeasurementTool,
				this.AngleMeasurementStyle.AngleManipulatorDiameter, this.AngleMeasurementStyle.AngleManipulatorColor,
				nameof(AngleMeasurementTool.AnglePosition1), nameof(AngleMeasurementTool.AnglePosition1Transform),
				nameof(AngleMeasurementTool.AnglePositionDirection)));
			manipulatorModel.Children.Add(this.CreateOneWayThumbManipulator(angleMeasurementTool,
				this.AngleMeasurementStyle.AngleManipulatorDiameter, this.AngleMeasurementStyle.AngleManipulatorColor,
				nameof(AngleMeasurementTool.AnglePosition2), nameof(AngleMeasurementTool.AnglePosition2Transform),
				nameof(AngleMeasurementTool.AnglePositionDirection)));

			rootModel.Children.Add(this.CreateThumbManipulator(angleMeasurementTool, this.AngleMeasurementStyle.CenterManipulatorDiameter,
				this.AngleMeasurementStyle.CenterManipulatorColor, nameof(AngleMeasurementTool.CenterPosition)));

			// HeadLength 0 makes this a plain rod. Its ends are bound two-way to Position1 and
			// Position2 below.
			var arrow = new ArrowVisual3D
			{
				Direction = angleMeasurementTool.Position2 - angleMeasurementTool.Position1,
				Diameter = this.AngleMeasurementStyle.ArrorDiameter,
				Material = MaterialHelper.CreateMaterial(this.AngleMeasurementStyle.ArrowColor),
				HeadLength = 0,
			};

			var binding = BindingOperations.SetBinding(arrow, ArrowVisual3D.Point1Property,
				new Binding(nameof(AngleMeasurementTool.Position1))
				{
					Source = angleMeasurementTool,
					Mode = BindingMode.TwoWay
				});
			binding.UpdateTarget();
			binding = BindingOperations.SetBinding(arrow, ArrowVisual3D.Point2Property,
				new Binding(nameof(AngleMeasurementTool.Position2))
				{
					Source = angleMeasurementTool,
					Mode = BindingMode.TwoWay
				});
			binding.UpdateTarget();
			manipulatorModel.Children.Add(arrow);

			// Each plane's width is the height difference between an angle point and its base
			// point. For example, AnglePosition1.Z 0.3 and Position1.Z 0.1 give a width of 0.2.
			// The width is read once, when the tool is drawn.
			var rectangle1 = new RectangleVisual3D
			{
				Material = MaterialHelper.CreateMaterial(this.AngleMeasurementStyle.PlaneColor,
					this.AngleMeasurementStyle.PlaneOpacity),
				Length = 0.3,
				Width = angleMeasurementTool.AnglePosition1.Z - angleMeasurementTool.Position1.Z,
			};
			rectangle1.BackMaterial = rectangle1.Material;
			binding = BindingOperations.SetBinding(rectangle1, RectangleVisual3D.OriginProperty,
				new Binding(nameof(AngleMeasurementTool.Plane1Origin))
				{
					Source = angleMeasurementTool,
					Mode = BindingMode.OneWay
				});
			binding.UpdateTarget();
			binding = BindingOperations.SetBinding(rectangle1, RectangleVisual3D.NormalProperty,
				new Binding(nameof(AngleMeasurementTool.Plane1Normal))
				{
					Source = angleMeasurementTool,
					Mode = BindingMode.OneWay
				});
			binding.UpdateTarget();
			// rectangle1 also takes a one-way transform from Plane1Transform, on top of its origin
			// and normal.
			binding = BindingOperations.SetBinding(rectangle1, Visual3D.TransformProperty,
				new Binding(nameof(AngleMeasurementTool.Plane1Transform))
				{
					Source = angleMeasurementTool,
					Mode = BindingMode.OneWay
				});
			binding.UpdateTarget();

			var rectangle2 = new RectangleVisual3D
			{
				Material = rectangle1.Material,
				BackMaterial = rectangle1.Material,
				Length = 0.3,
				Width = angleMeasurementTool.AnglePosition2.Z - angleMeasurementTool.Position2.Z
			};
			binding = BindingOperations.SetBinding(rectangle2, RectangleVisual3D.OriginProperty,
				new Binding(nameof(AngleMeasurementTool.Plane2Origin))
				{
					Source = angleMeasurementTool,
					Mode = BindingMode.OneWay
				});
			binding.UpdateTarget();
			binding = BindingOperations.SetBinding(rectangle2, RectangleVisual3D.NormalProperty,
				new Binding(nameof(AngleMeasurementTool.Plane2Normal))
				{
					Source = angleMeasurementTool,
					Mode = BindingMode.OneWay
				});
			binding.UpdateTarget();

			manipulatorModel.Children.Add(rectangle1);
			manipulatorModel.Children.Add(rectangle2);
			this.MeasurementToolModel.Children.Add(rootModel);
		}

		/// <summary>
		/// IsEnabled is copied once rather than bound, so a later change to the tool's IsEnabled
		/// does not reach a thumb that already exists. Position is bound two-way, so dragging
		/// writes into the named tool property.
		/// </summary>
		private ThumbManipulator CreateThumbManipulator(TopoMeasurementTool measurementTool, double diameter, Color color, string property)
		{
			var manipulator = new ThumbManipulator
			{
				Diameter = diameter,
				Color = color,
				IsEnabled = measurementTool.IsEnabled
			};

			var binding = BindingOperations.SetBinding(manipulator, ThumbManipulator.PositionProperty,
				new Binding(property)
				{
					Source = measurementTool,
					Mode = BindingMode.TwoWay
				});
			// UpdateTarget pushes the tool's current value into the thumb immediately, so the
			// thumb appears where the tool already is.
			binding.UpdateTarget();

			return manipulator;
		}

		/// <summary>
		/// Works like CreateThumbManipulator, but also sets a fixed Direction for the thumb.
		/// </summary>
		private OneWayThumbManipulator CreateOneWayThumbManipulator(TopoMeasurementTool measurementTool, double diameter, Color color, string property, Vector3D direction)
		{
			var manipulator = new OneWayThumbManipulator()
			{
				Diameter = diameter,
				Color = color,
				Direction = direction,
				IsEnabled = measurementTool.IsEnabled
			};

			var binding = BindingOperations.SetBinding(manipulator, ThumbManipulator.PositionProperty,
				new Binding(property)
				{
					Source = measurementTool,
					Mode = BindingMode.TwoWay
				});
			binding.UpdateTarget();

			return manipulator;
		}

		/// <summary>
		/// Unlike the other overload, this one binds the thumb's position and transform to named
		/// tool properties instead of taking a fixed direction. IsEnabled is left at its default.
		/// </summary>
		private OneWayThumbManipulator CreateOneWayThumbManipulator(TopoMeasurementTool measurementTool, double diameter, Color color, string positionProperty, string transformProperty, string directionProperty)
		{
			var manipulator = new OneWayThumbManipulator
			{
				Diameter = diameter,
				Color = color
			};

			var binding = BindingOperations.SetBinding(manipulator, ThumbManipulator.PositionProperty,
				new Binding(positionProperty)
				{
					Source = measurementTool,
					Mode = BindingMode.TwoWay
				});
			binding.UpdateTarget();

			binding = BindingOperations.SetBinding(manipulator, Visual3D.TransformProperty,
				new Binding(transformProperty)
				{
					Source = measurementTool,
					Mode = BindingMode.TwoWay
				});
			binding.UpdateTarget();

			binding = BindingOperations.SetBinding(manipulator, OneWayThumbManipulator.DirectionProperty,
				new Binding(directionProperty)
				{
					Source = measurementTool,
					Mode = BindingMode.OneWay
				});
			binding.UpdateTarget();

			return manipulator;
		}

		/// <summary>
		/// Position follows the tool two-way. Value is the named size passed through HelixToolkit's
		/// LinearConverter, which computes M times x plus N, here with M = 0.5. So a Length of 0.4
		/// gives a Value of 0.2. No Mode is set on the Value binding, so it uses the property's
		/// default mode.
		/// </summary>
		private TranslateManipulator CreateStretchManipulator(TopoMeasurementTool measurementTool, Vector3D direction, string position,  string value)
		{
			var manipulator = new TranslateManipulator
			{
				Diameter = this.VolumeMeasurementStyle.StretchManipulatorDiameter,
				Length = this.VolumeMeasurementStyle.StretchManipulatorLength,
				Color = this.VolumeMeasurementStyle.StretchManipulatorColor,
				Direction = direction
			};

			var binding = BindingOperations.SetBinding(manipulator, ThumbManipulator.PositionProperty,
				new Binding(position)
				{
					Source = measurementTool,
					Mode = BindingMode.TwoWay
				});
			binding.UpdateTarget();
			binding = BindingOperations.SetBinding(manipulator, ThumbManipulator.ValueProperty,
				new Binding(value)
				{
					Source = measurementTool,
					Converter = new LinearConverter {M=0.5}
				});
			binding.UpdateTarget();

			return manipulator;
		}

		/// <summary>
		/// The rod is a third of the thumb diameter, about 0.0067 with the default style, and takes
		/// the plane's color.
		/// </summary>
		private ArrowVisual3D CreateProfileBorderArrow(ProfileMeasurementTool measurementTool, string position1,
			string position2)
		{
			var arrow = new ArrowVisual3D
			{
				Direction = measurementTool.Position2 - measurementTool.Position1,
				Diameter = this.ProfileMeasurementStyle.PositionManipulatorDiameter / 3,
				Material = MaterialHelper.CreateMaterial(this.ProfileMeasurementStyle.PlaneColor),
				HeadLength = 0,
			};

			var binding = BindingOperations.SetBinding(arrow, ArrowVisual3D.Point1Property,
				new Binding(position1)
				{
					Source = measurementTool,
					Mode = BindingMode.OneWay
				});
			binding.UpdateTarget();
			binding = BindingOperations.SetBinding(arrow, ArrowVisual3D.Point2Property,
				new Binding(position2)
				{
					Source = measurementTool,
					Mode = BindingMode.OneWay
				});
			binding.UpdateTarget();

			return arrow;
		}

		/// <summary>
		/// The radius is a quarter of the thumb diameter, which is 0.005 with the default style.
		/// The center follows the named tool point one-way.
		/// </summary>
		private SphereVisual3D CreateHelperSphere(ProfileMeasurementTool measurementTool, string position)
		{
			var sphere = new SphereVisual3D
			{
				Radius = this.ProfileMeasurementStyle.PositionManipulatorDiameter / 4,
				Material = MaterialHelper.CreateMaterial(this.ProfileMeasurementStyle.PlaneColor),
			};
			var binding = BindingOperations.SetBinding(sphere, SphereVisual3D.CenterProperty,
				new Binding(position)
				{
					Source = measurementTool,
					Mode = BindingMode.OneWay
				});
			binding.UpdateTarget();

			return sphere;
		}
	}
}
