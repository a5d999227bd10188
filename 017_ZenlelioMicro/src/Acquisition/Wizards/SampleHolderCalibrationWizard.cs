/*
 * Calibrates a sample carrier template against the motorized stage, using positions the user marks
 * on a live camera image. Initialization first stops any running acquisition, takes the
 * "Immediate" hardware context and switches the active camera to a full-frame live view. It wraps
 * that view in a document container whose viewer gets camera, objective, stage and focus panels,
 * then builds the ordered wizard steps and enables only those the chosen calibration method needs.
 * Changes to CalibrationMethod or SingleCornerToCalibrate re-run that enabling and reset the
 * per-corner status. On finish, the marked edges or centres become three shape centres (upper
 * left, upper right, lower right), from which position, rotation, spacing and shape size are
 * derived; otherwise only the template anchor is moved to the reference point. Closing restores
 * the crosshair ratio and camera frame, stops live, releases the hardware and disposes the device
 * view models.
 */
using Zenlelio.Micro.Document;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Acquisition.Controls;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Devices.Cameras.ViewModels;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Devices.Mtb.ViewModels;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.ViewModels;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Services;
using Zenlelio.Micro.Utilities;
using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;
using Zenlelio.Micro.UI.Configuration;

namespace Zenlelio.Micro.Acquisition.Wizards
{
	#region SampleHolderCalibrationWizard
	/// <summary>
	/// The sample holder calibration wizard.
	/// </summary>
	[Wizard("SampleHolderCalibration")]
	public sealed class SampleHolderCalibrationWizard : WizardBase, IHardwareContextDelegate
	{
		#region fields
		/// <summary>
		/// Rotation threshold in degrees used by RearrangeTemplateFromShapeCenterPoints: a computed
		/// angle whose absolute value is below it is forced to zero. For example, 0.0005 degrees
		/// becomes 0, and the height is then taken unchanged instead of being divided by the
		/// cosine.
		/// </summary>
		internal const double RotationEpsilon = 0.001;

		/// <summary>
		/// Fetched lazily from the tiles view model's owner by the private property of the same
		/// name; it stays null when that owner is of another type.
		/// </summary>
		private TransactedExperimentViewModel transactedExperimentViewModel;
		private TilesViewModel tilesViewModel;
		private DocumentContainer documentContainer;
		/// <summary>
		/// The step fields below are created in InitializeWizardSteps; the method step and the four
		/// corner steps exist only for multi-shape templates, and the reference point step exists
		/// only when a template is present.
		/// </summary>
		private SampleHolderIlluminationSetupCalibrationStep illuminationSetupCalibrationStep;
		private SampleHolderStageCalibrationWizardStep stageCalibrationStep;
		private MultiShapeCalibrationMethodWizardStep multiShapeCalibrationMethodStep;
		private SampleHolderReferencePointCalibrationWizardStep referencePointCalibrationStep;
		private MultiShapePositionsCalibrationWizardStep multiShapeUpperLeftCalibrationStep;
		private MultiShapePositionsCalibrationWizardStep multiShapeUpperRightCalibrationStep;
		private MultiShapePositionsCalibrationWizardStep multiShapeLowerLeftCalibrationStep;
		private MultiShapePositionsCalibrationWizardStep multiShapeLowerRightCalibrationStep;
		private TemplateCalibrationMethod calibrationMethod;
		/// <summary>
		/// Frame rectangle the camera had before the wizard switched it to full frame;
		/// OnWizardClosing writes it back.
		/// </summary>
		private Rect originalCameraFrame = new Rect();
		private Camera camera;
		private CameraViewModel cameraViewModel;
		private ObjectiveViewModel objectiveViewModel;
		private StageViewModel stageViewModel;
		private FocusViewModel focusViewModel;
		/// <summary>
		/// Set in InitializeWizardSteps. It is true only for microplate or slide templates with
		/// more than one shape column and more than one shape row. It gates the corner steps, the
		/// extra validation, the rearranging on finish and the reactions to property changes.
		/// </summary>
		private bool isMultiShapeTemplate;
		/// <summary>
		/// Crosshair ratio saved before it is forced to 4, so that closing can put it back.
		/// </summary>
		private double originalCrosshairsRatio;
		/// <summary>
		/// Copied into the calibration data on finish, so the template can keep or replace its
		/// shape size.
		/// </summary>
		private bool isShapeDimensionsUpdateEnabled = true;
		/// <summary>
		/// Read directly by RearrangeTemplateFromShapeCenterPoints. When false, no rotation is
		/// derived even for the methods that allow it.
		/// </summary>
		private bool isRotationEnabled = true;
		private bool isRectangleShapesTemplate;
		/// <summary>
		/// Only meaningful for the single-shape-edges method; it picks which of the four corner
		/// steps is enabled and later read on finish.
		/// </summary>
		private MultiShapeTemplateCorner singleCornerToCalibrate;
		private MetadataListItemCollection calibrationCorners;
		private TemplateShapesDimension currentShapesDimension;
		/// <summary>
		/// Rotated centre positions of the four corner shapes, as the template placed them before
		/// calibration. Filled once for multi-shape templates and read by
		/// FillCurrentShapesDimensionFromTemplate.
		/// </summary>
		private IDictionary<MultiShapeTemplateCorner, Point> cornerShapeCenterPositions;
		private bool isAutoStageMovementEnabled;
		/// <summary>
		/// Corner shapes keyed by corner, as found by GetCornerShapes. An entry is null when the
		/// template holds no shape at that column and row.
		/// </summary>
		private IDictionary<MultiShapeTemplateCorner, SampleHolderShape> cornerShapes;
		/// <summary>
		/// The four status objects are created only for multi-shape templates by
		/// InitializeShapesCalibrationStatus and are then mutated in place, so their getters raise
		/// no change notification.
		/// </summary>
		private TemplateShapeCalibrationStatus upperLeftShapeCalibrationStatus;
		private TemplateShapeCalibrationStatus upperRightShapeCalibrationStatus;
		private TemplateShapeCalibrationStatus lowerLeftShapeCalibrationStatus;
		private TemplateShapeCalibrationStatus lowerRightShapeCalibrationStatus;
		private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(SampleHolderCalibrationWizard));
		#endregion fields

		#region constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="SampleHolderCalibrationWizard"/> class.
		/// </summary>
		public SampleHolderCalibrationWizard()
			: base(typeof(SampleHolderCalibrationMainControl), Localizer.Instance.GetString("SampleHolderCalibrationWizard_WizardName", "Sample Carrier Calibration Wizard"))
		{
			ObjectObserver.Instance.Register(this);
		}
		#endregion constructors

		#region properties
		/// <summary>
		/// Gets the property for tiles view model.
		/// </summary>
		public TilesViewModel TilesViewModel
		{
			// Resolved once from the object namespace and cached; later reads return the same
			// instance.
			get
			{
				if (tilesViewModel == null)
				{
					tilesViewModel = TilesViewModelHelper.GetTilesViewModelFromObjectNamespace();
				}

				return tilesViewModel;
			}
		}

		/// <summary>
		/// Gets or sets the DocumentContainer.
		/// </summary>
		public DocumentContainer DocumentContainer
		{
			get { return documentContainer; }
			private set
			{
				if (documentContainer != value)
				{
					// Assign this backing field.
					documentContainer = value;

					// Notify that the value of this property has changed.
					OnPropertyChanged("DocumentContainer");
				}
			}
		}

		/// <summary>
		/// Gets or sets the CalibrationMethod.
		/// </summary>
		public TemplateCalibrationMethod CalibrationMethod
		{
			get { return calibrationMethod; }
			set
			{
				// Raising the notification matters here: the OnPropertyChanged override reacts to
				// this name by re-enabling steps and resetting the corner status.
				if (calibrationMethod != value)
				{
					// Assign this backing field.
					calibrationMethod = value;

					// Notify that the value of this property has changed.
					OnPropertyChanged("CalibrationMethod");
				}
			}
		}

		/// <summary>
		/// Gets the view model for the camera.
		/// </summary>
		public CameraViewModel CameraViewModel
		{
			// Created on first read and bound to the camera field. That first read happens in
			// InitializeDocumentContainer, after the camera has been assigned.
			get
			{
				if (cameraViewModel == null)
				{
					cameraViewModel = new CameraViewModel();
					cameraViewModel.Device = camera;
				}

				return cameraViewModel;
			}
		}

		/// <summary>
		/// Gets the view model for the objective changer.
		/// </summary>
		public ObjectiveViewModel ObjectiveViewModel
		{
			// The objective, stage and focus view models follow the same lazy pattern, each bound
			// to the matching device of the tiles view model.
			get
			{
				if (objectiveViewModel == null)
				{
					objectiveViewModel = new ObjectiveViewModel();
					objectiveViewModel.Device = TilesViewModel.ObjectiveChanger;
				}

				return objectiveViewModel;
			}
		}

		/// <summary>
		/// Gets the view model for the stage.
		/// </summary>
		public StageViewModel StageViewModel
		{
			get
			{
				if (stageViewModel == null)
				{
					stageViewModel = new StageViewModel();
					stageViewModel.Device = TilesViewModel.Stage;
				}

				return stageViewModel;
			}
		}

		/// <summary>
		/// Gets the view model for the focus.
		/// </summary>
		public FocusViewModel FocusViewModel
		{
			get
			{
				if (focusViewModel == null)
				{
					focusViewModel = new FocusViewModel();
					focusViewModel.Device = TilesViewModel.Focus;
				}

				return focusViewModel;
			}
		}

		/// <summary>
		/// Gets or sets the shape dimensions update flag.
		/// </summary>
		public bool IsShapeDimensionsUpdateEnabled
		{
			get { return isShapeDimensionsUpdateEnabled; }
			set
			{
				if (isShapeDimensionsUpdateEnabled != value)
				{
					isShapeDimensionsUpdateEnabled = value;
					OnPropertyChanged("IsShapeDimensionsUpdateEnabled");
				}
			}
		}

		/// <summary>
		/// Gets or sets the rotation flag.
		/// </summary>
		public bool IsRotationEnabled
		{
			get { return isRotationEnabled; }
			set
			{
				if (isRotationEnabled != value)
				{
					isRotationEnabled = value;
					OnPropertyChanged("IsRotationEnabled");
				}
			}
		}

		/// <summary>
		/// Gets or sets the corner to keep for the single selected shape method.
		/// </summary>
		public MultiShapeTemplateCorner SingleCornerToCalibrate
		{
			get { return singleCornerToCalibrate; }
			set
			{
				// A change raises "SingleCornerToCalibrate", which for multi-shape templates
				// re-enables the corner steps and resets their status.
				if (singleCornerToCalibrate != value)
				{
					singleCornerToCalibrate = value;
					OnPropertyChanged("SingleCornerToCalibrate");
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether the current multi shape template has shapes with rectangular shapes.
		/// </summary>
		public bool IsRectangleShapesTemplate
		{
			// Computed once in InitializeWizardSteps; there is no setter, so no change
			// notification is raised for it.
			get { return isRectangleShapesTemplate; }
		}

		/// <summary>
		/// Gets the calibration corners.
		/// </summary>
		public MetadataListItemCollection CalibrationCorners
		{
			// Null until InitializeWizardSteps runs for a multi-shape template. It then holds four
			// items in the order upper left, upper right, lower left, lower right.
			get { return calibrationCorners; }
		}

		/// <summary>
		/// Gets the available view infos.
		/// </summary>
		public ViewInfoCollection ViewInfos
		{
			get
			{
				// Null until InitializeDocumentContainer has created the container.
				if (DocumentContainer == null)
					return null;
				return DocumentContainer.ViewInfos;
			}
		}

		/// <summary>
		/// Gets the current dimensions of the shapes.
		/// </summary>
		public TemplateShapesDimension CurrentShapesDimension
		{
			get
			{
				// Created on first read. FillCurrentShapesDimensionFromTemplate writes to the
				// backing field directly, so this property must have been read once before that
				// call.
				if (currentShapesDimension == null)
				{
					currentShapesDimension = new TemplateShapesDimension();
				}

				return currentShapesDimension;
			}
		}

		/// <summary>
		/// Gets or sets the flag indicating whether the stage is moved automatically.
		/// </summary>
		public bool IsAutoStageMovementEnabled
		{
			get
			{
				return isAutoStageMovementEnabled;
			}
			set
			{
				if (isAutoStageMovementEnabled != value)
				{
					isAutoStageMovementEnabled = value;
					OnPropertyChanged("IsAutoStageMovementEnabled");
				}
			}
		}

		/// <summary>
		/// Gets the information whether the upper left shape is calibrated successfully.
		/// </summary>
		public TemplateShapeCalibrationStatus UpperLeftShapeCalibrationStatus
		{
			get
			{
				return upperLeftShapeCalibrationStatus;
			}
		}

		/// <summary>
		/// Gets the information whether the upper right shape is calibrated successfully.
		/// </summary>
		public TemplateShapeCalibrationStatus UpperRightShapeCalibrationStatus
		{
			get
			{
				return upperRightShapeCalibrationStatus;
			}
		}

		/// <summary>
		/// Gets the information whether the lower left shape is calibrated successfully.
		/// </summary>
		public TemplateShapeCalibrationStatus LowerLeftShapeCalibrationStatus
		{
			get
			{
				return lowerLeftShapeCalibrationStatus;
			}
		}

		/// <summary>
		/// Gets the information whether the lower right shape is calibrated successfully.
		/// </summary>
		public TemplateShapeCalibrationStatus LowerRightShapeCalibrationStatus
		{
			get
			{
				return lowerRightShapeCalibrationStatus;
			}
		}

		private TransactedExperimentViewModel TransactedExperimentViewModel
		{
			get
			{
				if (transactedExperimentViewModel == null)
				{
					// The cast yields null when the owner is not a transacted experiment view
					// model.
					transactedExperimentViewModel = TilesViewModel.OwnerViewModel as TransactedExperimentViewModel;
				}

				return transactedExperimentViewModel;
			}
		}
		#endregion properties

		#region methods

		/// <summary>
		/// Gets the circle defined by a container's four edge positions.
		/// </summary>
		/// <param name="leftPosition">The left edge position.</param>
		/// <param name="rightPosition">The right edge position.</param>
		/// <param name="topPosition">The top edge position.</param>
		/// <param name="bottomPosition">The bottom edge position.</param>
		/// <param name="shapeCorner">The container's position.</param>
		/// <returns>A <see cref="Tuple{T1, T2}"/> with the center position of the circle in the item1 property and the radius of the circle in the item2 property.</returns>
		public static Tuple<Point, double> GetCircleFromPositions(Point leftPosition, Point rightPosition, Point topPosition, Point bottomPosition, MultiShapeTemplateCorner shapeCorner)
		{
			// Fits a circle through the four marked edge points using GeometryHelper.ApproxCircle.
			// If that throws ArithmeticException, a fallback takes over: the radius is a quarter
			// of the summed left-right and top-bottom distances, and the centre is where those two
			// chords cross. The method returns null only when the chords do not intersect. In that
			// case the circular rearrange methods return without touching the template.
			List<Point> points = new List<Point> { leftPosition, rightPosition, topPosition, bottomPosition };
			double centerX;
			double centerY;
			double radius;

			try
			{
				GeometryHelper.ApproxCircle(points, out centerX, out centerY, out radius, false);
			}
			catch (ArithmeticException)
			{
				// Worked fallback: left (0,5), right (10,5), top (5,0) and bottom (5,10) give
				// horizontal 10 and vertical 10. The radius is then (10 + 10) × 0.25 = 5, and the
				// chords cross at the centre (5,5).
				double horizontal = Math.Sqrt(Math.Pow(rightPosition.X - leftPosition.X, 2) + Math.Pow(rightPosition.Y - leftPosition.Y, 2));
				double vertical = Math.Sqrt(Math.Pow(bottomPosition.X - topPosition.X, 2) + Math.Pow(bottomPosition.Y - topPosition.Y, 2));
				radius = (horizontal + vertical) * 0.25;

				Point position = new Point();
				LineGeometry horizontalLineGeometry = new LineGeometry(leftPosition, rightPosition);
				LineGeometry verticalLineGeometry = new LineGeometry(topPosition, bottomPosition);

				// The failure is reported both to the user event log and to the error log, with
				// all four points, before null is returned.
				if (!GeometryHelper.IntersectLine(horizontalLineGeometry, verticalLineGeometry, ref position))
				{
					string message = String.Format(CultureInfo.InvariantCulture, "The determined positions in the {0} container are invalid. The center position of this container could not be calculated.", shapeCorner);
					LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Info, "Invalid Container Positions", message));
					Log.ErrorFormat("GetCircleFromPositionsCalibrationStep(): {0} Details: left position = {1}, right position = {2}, top position = {3}, bottom position = {4}", message, leftPosition, rightPosition, topPosition, bottomPosition);
					return null;
				}

				centerX = position.X;
				centerY = position.Y;
			}

			return new Tuple<Point, double>(new Point(centerX, centerY), radius);
		}

		/// <summary>
		/// Checks the determined positions for a single shape.
		/// </summary>
		/// <param name="left">The position of the left edge.</param>
		/// <param name="right">The position of the right edge.</param>
		/// <param name="top">The position of the top edge.</param>
		/// <param name="bottom">The position of the bottom edge.</param>
		/// <returns><c>true</c> if the determined positions for the shape are valid, else <c>false</c>.</returns>
		public static bool CheckValidPositionsForShape(Point left, Point right, Point top, Point bottom)
		{
			// All comparisons are strict, and smaller Y counts as upper. The left point must be
			// left of top and bottom, which must be left of the right point. The top point must be
			// above left and right, which must be above the bottom point. For example, left (0,5),
			// right (10,5), top (5,0) and bottom (5,10) pass. Swapping left and right, or any
			// equal coordinate, fails.
			return left.X < top.X && left.X < bottom.X &&
				top.X < right.X && bottom.X < right.X &&
				top.Y < left.Y && top.Y < right.Y &&
				left.Y < bottom.Y && right.Y < bottom.Y;
		}

		/// <summary>
		/// Fills the current dimensions of shapes from the template.
		/// </summary>
		public void FillCurrentShapesDimensionFromTemplate()
		{
			// Copies the template's current layout: the rotated corner centres captured at
			// initialization, the shape size and the rotation. It needs
			// cornerShapeCenterPositions, so it only works for multi-shape templates.
			SampleHolderTemplate template = this.TilesViewModel.Template;
			currentShapesDimension.UpperLeftShapeCenter = cornerShapeCenterPositions[MultiShapeTemplateCorner.UpperLeft];
			currentShapesDimension.UpperRightShapeCenter = cornerShapeCenterPositions[MultiShapeTemplateCorner.UpperRight];
			currentShapesDimension.LowerLeftShapeCenter = cornerShapeCenterPositions[MultiShapeTemplateCorner.LowerLeft];
			currentShapesDimension.LowerRightShapeCenter = cornerShapeCenterPositions[MultiShapeTemplateCorner.LowerRight];
			currentShapesDimension.ShapeWidth = template.ShapeWidth;
			currentShapesDimension.ShapeHeight = template.ShapeHeight;
			// Span between the first and last centres rather than the step. For example, 12
			// columns 9 apart give 9 × 11 = 99.
			currentShapesDimension.AllShapesDistanceX = template.ShapeDistanceX * (template.ShapeColumns - 1);
			currentShapesDimension.AllShapesDistanceY = template.ShapeDistanceY * (template.ShapeRows - 1);
			currentShapesDimension.Rotation = template.Rotation;
		}
		#endregion methods

		#region IHardwareContextDelegate Members
		/// <summary>
		/// Activation changes need no handling here.
		/// </summary>
		void IHardwareContextDelegate.ActiveStateChanged(bool newState)
		{
		}

		/// <summary>
		/// Always true, so this wizard never refuses to hand the hardware to another context.
		/// </summary>
		bool IHardwareContextDelegate.CanReleaseTo(HardwareContext newContext)
		{
			return true;
		}
		#endregion

		protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);

			// Only multi-shape templates react. Both updates use the corner steps and status
			// objects that exist only in that case. Resetting the status clears every corner's
			// IsCalibrated flag on each method or corner change.
			if (isMultiShapeTemplate)
			{
				switch (e.PropertyName)
				{
					case "CalibrationMethod":
					case "SingleCornerToCalibrate":
						UpdateMultiShapeWizardStepsEnabledState();
						UpdateMultiShapeCalibrationStatus();
						break;
				}
			}
		}

		#region WizardBase Overrides

		/// <summary>
		/// Initializes the wizard.
		/// </summary>
		/// <returns>The result of the wizard initialization.</returns>
		protected override InitializeWizardResult InitializeCore()
		{
			// The order is required: InitializeWizardSteps reads the live viewer through
			// ViewInfos, which stays null until the document container exists. A non-null result
			// from either helper is a failure and is passed on as is; null means success.
			InitializeWizardResult initializeResult;

			// Initialize the document container.
			initializeResult = InitializeDocumentContainer();
			if (initializeResult != null)
			{
				return initializeResult;
			}

			// Now that init ed video viewer view model, 
			// add and enable wizard steps.
			initializeResult = InitializeWizardSteps();
			if (initializeResult != null)
			{
				return initializeResult;
			}

			return new InitializeWizardResult();
		}

		/// <summary>
		/// Finishes the wizard.
		/// </summary>
		/// <returns>The result of the wizard finishing.</returns>
		protected override FinishWizardResult FinishWizardCore()
		{
			// The stage reference point is written before the template branch, so the anchor
			// computed in the else branch already uses the newly marked point.
			SampleHolder sampleHolder = this.TilesViewModel.SampleHolder;
			SampleHolderTemplate template = sampleHolder.Template;

			// Update sample holder stage reference point.
			if (referencePointCalibrationStep != null)
			{
				sampleHolder.StageReferencePoint = new Point(referencePointCalibrationStep.StageReferencePointX, referencePointCalibrationStep.StageReferencePointY);
			}

			if (template != null)
			{
				// The corner methods rebuild the layout from shape positions. The reference point
				// method and all other templates only shift the anchor.
				if (isMultiShapeTemplate && CalibrationMethod != TemplateCalibrationMethod.SearchReferencePoint)
				{
					switch (CalibrationMethod)
					{
						case TemplateCalibrationMethod.SearchShapeEdges:
							if (isRectangleShapesTemplate)
							{								
								RearrangeTemplateFromRectangularShapeEdges();
							}
							else
							{
								RearrangeTemplateFromCircularShapeEdges();
							}
							break;
						case TemplateCalibrationMethod.SearchShapeCenterPoints:
							// Centres are marked directly, so the template's existing shape width
							// and height are passed through unchanged, and rotation may still be
							// derived.
							RearrangeTemplateFromShapeCenterPoints(
								multiShapeUpperLeftCalibrationStep.CenterShapePosition.Position,
								multiShapeUpperRightCalibrationStep.CenterShapePosition.Position,
								multiShapeLowerRightCalibrationStep.CenterShapePosition.Position,
								template.ShapeWidth,
								template.ShapeHeight,
								true);
							break;
						case TemplateCalibrationMethod.SearchSingleShapeEdges:
							RearrangeTemplateFromSingleShapeEdges();
							break;
					}
				}
				else
				{
					// Anchor = stage reference point minus template reference point. For example,
					// stage point (1000, 2000) and template point (50, 80) give the anchor (950,
					// 1920).
					template.AnchorPoint = new Point(
						sampleHolder.StageReferencePoint.X - template.ReferencePoint.X,
						sampleHolder.StageReferencePoint.Y - template.ReferencePoint.Y);
				}
			}

			// Update the calibration flag of the tiles view model.
			TilesViewModel.IsCalibrated = true;

			return new FinishWizardResult();
		}

		/// <summary>
		/// Validates the data in the wizard.
		/// </summary>
		/// <returns>The result of the wizard data validation.</returns>
		protected override ValidationResult ValidateCore()
		{
			// Only the corner methods of multi-shape templates get extra checks. All failures are
			// collected into one multi-line message and returned as a single failing result.
			if (isMultiShapeTemplate && CalibrationMethod != TemplateCalibrationMethod.SearchReferencePoint)
			{
				StringBuilder sb = new StringBuilder();

				switch (CalibrationMethod)
				{
					case TemplateCalibrationMethod.SearchShapeEdges:
						// Foreach shape comming clock wise from UpperLeft: check the edges
						Point ulLeft = multiShapeUpperLeftCalibrationStep.LeftShapePosition.Position;
						Point ulRight = multiShapeUpperLeftCalibrationStep.RightShapePosition.Position;
						Point ulTop = multiShapeUpperLeftCalibrationStep.TopShapePosition.Position;
						Point ulBottom = multiShapeUpperLeftCalibrationStep.BottomShapePosition.Position;

						if (!CheckValidPositionsForShape(ulLeft, ulRight, ulTop, ulBottom))
						{
							sb.AppendLine(GetValidationMessage_InvalidEdgePositions(MultiShapeTemplateCorner.UpperLeft, isRectangleShapesTemplate));
						}

						// Only the left and top edges of the upper right shape are checked,
						// because they are the only edges of that shape used when rearranging.
						Point urLeft = multiShapeUpperRightCalibrationStep.LeftShapePosition.Position;
						Point urTop = multiShapeUpperRightCalibrationStep.TopShapePosition.Position;

						if (urLeft.X >= urTop.X ||
							urTop.Y >= urLeft.Y)
						{
							sb.AppendLine(GetValidationMessage_InvalidEdgePositions(MultiShapeTemplateCorner.UpperRight, isRectangleShapesTemplate));
						}

						// Likewise only the top edge of the lower right shape is used later.
						Point lrTop = multiShapeLowerRightCalibrationStep.TopShapePosition.Position;

						// The cross-shape checks run only when no edge message was added, so a bad
						// set of edges yields just its own message.
						if (sb.Length == 0)
						{
							// The upper left shape's right edge must lie left of the upper right
							// shape's left edge. For example, 10 against 8 fails.
							if (ulRight.X >=  urLeft.X)
							{
								sb.AppendLine(GetValidationMessage_UpperRightLeftOfUpperLeft(isRectangleShapesTemplate));
							}

							// The lower right shape must start below the upper right one; its top
							// edge is compared with the upper right shape's left edge point.
							if (urLeft.Y >= lrTop.Y)
							{
								sb.AppendLine(GetValidationMessage_LowerRightAboveUpperRight(isRectangleShapesTemplate));
							}
						}

						break;
					case TemplateCalibrationMethod.SearchShapeCenterPoints:
						// With centres, only the ordering of the three centres is checked; each is
						// a single point, so there are no per-shape edge checks.
						Point ulCenter = multiShapeUpperLeftCalibrationStep.CenterShapePosition.Position;
						Point urCenter = multiShapeUpperRightCalibrationStep.CenterShapePosition.Position;
						Point lrCenter = multiShapeLowerRightCalibrationStep.CenterShapePosition.Position;

						if (ulCenter.X >= urCenter.X)
						{
							sb.AppendLine(GetValidationMessage_UpperRightLeftOfUpperLeft(isRectangleShapesTemplate));
						}

						if (urCenter.Y >= lrCenter.Y)
						{
							sb.AppendLine(GetValidationMessage_LowerRightAboveUpperRight(isRectangleShapesTemplate));
						}
						break;
					case TemplateCalibrationMethod.SearchSingleShapeEdges:
						// Check the edges of the single selected shape.
						MultiShapePositionsCalibrationWizardStep positionsStep = GetPositionsCalibrationStepForSingleShapeMethod();
						MultiShapeTemplateCorner cornerToCalibrate = positionsStep.CornerToCalibrate;
						Point left = positionsStep.LeftShapePosition.Position;
						Point right = positionsStep.RightShapePosition.Position;
						Point top = positionsStep.TopShapePosition.Position;
						Point bottom = positionsStep.BottomShapePosition.Position;

						if (!CheckValidPositionsForShape(left, right, top, bottom))
						{
							sb.AppendLine(GetValidationMessage_InvalidEdgePositions(cornerToCalibrate, isRectangleShapesTemplate));
						}
						break;
				}

				if (sb.Length > 0)
				{
					return new ValidationResult(false, sb.ToString(), null, true);
				}
			}

			return base.ValidateCore();
		}

		/// <summary>
		/// Occurs when the wizard stage closes.
		/// </summary>
		/// <param name="closeOptions">The close options.</param>
		protected override void OnWizardClosing(WizardCloseOptions closeOptions)
		{
			// The base handling runs first. Then the crosshair ratio, the camera frame and the
			// live viewer are restored or disposed, the hardware is released, and finally the
			// device view models are torn down.
			base.OnWizardClosing(closeOptions);

			LiveImageDocument doc = camera != null ? camera.LiveImageDocument : null;

			if (doc != null && doc.Crosshairs != null)
			{
				doc.Crosshairs.Ratio = originalCrosshairsRatio;
			}

			if (camera != null)
			{
				// Live is stopped before the frame saved in InitializeDocumentContainer is written
				// back and applied.
				camera.StopLive();
				camera.FrameRectangle = originalCameraFrame;
				camera.Apply();
			}

			ImageViewModel liveViewer = GetLiveViewer();
			if (liveViewer != null)
			{
				liveViewer.Dispose();
				liveViewer = null;
			}

			// Release hardware
			HardwareAllocator.Instance.Release("Immediate");
			
			// The device view models are disposed only after the hardware context has been
			// released.
			UninitializeDeviceViewModels();
		}
		#endregion WizardBase Overrides

		#region private methods
		/// <summary>
		/// Builds an axis-aligned rectangle from the marked edges. X comes from the left point, Y
		/// from the top point, width is right.X − left.X and height is bottom.Y − top.Y; the other
		/// coordinate of each point is ignored. For example, left (2,7), right (12,6), top (7,1)
		/// and bottom (6,11) give Rect(2, 1, 10, 10). ValidateCore's ordering checks keep the size
		/// positive, and the WPF Rect constructor throws on a negative size.
		/// </summary>
		private static Rect GetRectangleFromPositionsCalibrationStep(MultiShapePositionsCalibrationWizardStep positionsCalibrationStep)
		{
			Point left = positionsCalibrationStep.LeftShapePosition.Position;
			Point right = positionsCalibrationStep.RightShapePosition.Position;
			Point top = positionsCalibrationStep.TopShapePosition.Position;
			Point bottom = positionsCalibrationStep.BottomShapePosition.Position;
			double width = right.X - left.X;
			double height = bottom.Y - top.Y;
			Rect rect = new Rect(left.X, top.Y, width, height);

			return rect;
		}

		/// <summary>
		/// Reads the step's four edges and passes its corner along, so a failure message can name
		/// the container.
		/// </summary>
		private static Tuple<Point, double> GetCircleFromPositionsCalibrationStep(MultiShapePositionsCalibrationWizardStep positionsCalibrationStep)
		{
			Point leftPosition = positionsCalibrationStep.LeftShapePosition.Position;
			Point rightPosition = positionsCalibrationStep.RightShapePosition.Position;
			Point topPosition = positionsCalibrationStep.TopShapePosition.Position;
			Point bottomPosition = positionsCalibrationStep.BottomShapePosition.Position;

			return GetCircleFromPositions(leftPosition, rightPosition, topPosition, bottomPosition, positionsCalibrationStep.CornerToCalibrate);
		}

		/// <summary>
		/// Linear scan that returns the first shape with both indices matching, or null if there is
		/// none. Callers pass one-based indices, from 1 up to the column or row count.
		/// </summary>
		private static SampleHolderShape GetShapeFromColumnRowIndex(SampleHolderTemplate template, int columnIndex, int rowIndex)
		{
			IEnumerable<SampleHolderShape> sampleHolderShapes = template.Shapes;

			foreach (SampleHolderShape sampleHolderShape in sampleHolderShapes)
			{
				if (sampleHolderShape.ColumnIndex == columnIndex && sampleHolderShape.RowIndex == rowIndex)
				{
					return sampleHolderShape;
				}
			}

			return null;
		}

		/// <summary>
		/// Rectangle templates are worded as chambers and all others as wells. Each text comes from
		/// the localizer, with the given English text as fallback.
		/// </summary>
		private static string GetValidationMessage_UpperRightLeftOfUpperLeft(bool isRectangleShapesTemplate)
		{
			if (isRectangleShapesTemplate)
			{
				return Localizer.Instance.GetString("SampleHolderCalibrationWizard_ValidateUpperRightShapeForChambers",
								 "The upper right chamber was located to the left of the upper left chamber.");

			}

			return Localizer.Instance.GetString("SampleHolderCalibrationWizard_ValidateUpperRightShapeForWells",
							 "The upper right well was located to the left of the upper left well.");
		}

		private static string GetValidationMessage_LowerRightAboveUpperRight(bool isRectangleShapesTemplate)
		{
			if (isRectangleShapesTemplate)
			{
				return Localizer.Instance.GetString("SampleHolderCalibrationWizard_ValidateLowerRightShapeForChambers",
								 "The lower right chamber was located above the upper right chamber.");
			}

			return Localizer.Instance.GetString("SampleHolderCalibrationWizard_ValidateLowerRightShapeForWells",
							 "The lower right well was located above the upper right well.");
		}

		/// <summary>
		/// Picks the wording by corner and shape kind. A corner outside the four cases yields null.
		/// </summary>
		private static string GetValidationMessage_InvalidEdgePositions(MultiShapeTemplateCorner shapeCorner, bool isRectangleShapesTemplate)
		{
			switch (shapeCorner)
			{
				case MultiShapeTemplateCorner.UpperLeft:
					if (isRectangleShapesTemplate)
					{
						return Localizer.Instance.GetString("SampleHolderCalibrationWizard_ValidateUpperLeftShapePositionsForChambers",
									 "The edge positions in the upper left chamber were not correctly located.");
					}

					return Localizer.Instance.GetString("SampleHolderCalibrationWizard_ValidateUpperLeftShapePositionsForWells",
								 "The edge positions in the upper left well were not correctly located.");
				case MultiShapeTemplateCorner.UpperRight:
					if (isRectangleShapesTemplate)
					{
						return Localizer.Instance.GetString("SampleHolderCalibrationWizard_ValidateUpperRightShapePositionsForChambers",
									 "The edge positions in the upper right chamber were not correctly located.");
					}

					return Localizer.Instance.GetString("SampleHolderCalibrationWizard_ValidateUpperRightShapePositionsForWells",
								 "The edge positions in the upper right well were not correctly located.");
				case MultiShapeTemplateCorner.LowerLeft:
					if (isRectangleShapesTemplate)
					{
						return Localizer.Instance.GetString("SampleHolderCalibrationWizard_ValidateLowerLeftShapePositionsForChambers",
									 "The edge positions in the lower left chamber were not correctly located.");
					}

					return Localizer.Instance.GetString("SampleHolderCalibrationWizard_ValidateLowerLeftShapePositionsForWells",
								 "The edge positions in the lower left well were not correctly located.");
				case MultiShapeTemplateCorner.LowerRight:
					if (isRectangleShapesTemplate)
					{
						return Localizer.Instance.GetString("SampleHolderCalibrationWizard_ValidateLowerRightShapePositionsForChambers",
									 "The edge positions in the lower right chamber were not correctly located.");
					}

					return Localizer.Instance.GetString("SampleHolderCalibrationWizard_ValidateLowerRightShapePositionsForWells",
								 "The edge positions in the lower right well were not correctly located.");
			}

			return null;
		}

		/// <summary>
		/// Tolerates view models that were never created because their property was never read.
		/// </summary>
		private static void DisposeDeviceViewModel(LightPathDeviceViewModel deviceViewModel)
		{
			if (deviceViewModel != null)
			{
				deviceViewModel.Dispose();
			}
		}

		private static void DisconnectDevice(LightPathDevice device)
		{
			if (device != null)
			{
				device.Disconnect();
			}
		}

		/// <summary>
		/// Computes the template flags, creates only the steps this template needs, and adds them
		/// in one fixed order. It then disables every step and enables just the ones valid for the
		/// start state. It also seeds the reference point step and sets up the status panel of the
		/// live viewer.
		/// </summary>
		private InitializeWizardResult InitializeWizardSteps()
		{
			SampleHolderTemplate template = this.TilesViewModel.SampleHolder.Template;
			isRectangleShapesTemplate = template != null && template.ShapeType == TilesContourType.Rectangle;
			// For example, a 12 × 8 microplate is multi-shape, but a slide with one row of three
			// chambers is not, because both counts must exceed 1. That also keeps the divisors
			// ShapeColumns − 1 and ShapeRows − 1 at least 1 on finish.
			isMultiShapeTemplate = template != null && (template.Category == SampleHolderTemplateCategory.Microplate || template.Category == SampleHolderTemplateCategory.Slide) && template.ShapeColumns > 1 && template.ShapeRows > 1;

			this.illuminationSetupCalibrationStep = new SampleHolderIlluminationSetupCalibrationStep(this,
				typeof(SampleHolderIlluminationSetupCalibrationControl),
				Localizer.Instance.GetString("SampleHolderCalibrationWizard_StepNameIlluminationSetup", "Setup Illumination"));

			this.stageCalibrationStep = new SampleHolderStageCalibrationWizardStep(this,
				typeof(SampleHolderStageCalibrationControl),
				Localizer.Instance.GetString("SampleHolderCalibrationWizard_StepNameCalibrateStage", "Calibrate Stage"));

			if (isMultiShapeTemplate)
			{
				this.multiShapeCalibrationMethodStep = new MultiShapeCalibrationMethodWizardStep(this,
					typeof(Controls.MultiShapeCalibrationMethodControl),
					Localizer.Instance.GetString("SampleHolderCalibrationWizard_StepNameSelectCalibrationMethod", "Select Calibration Method"));
			}

			// The reference point step is created for every template, including multi-shape ones,
			// because the reference point method and the default enabling use it.
			if (template != null)
			{
				this.referencePointCalibrationStep = new SampleHolderReferencePointCalibrationWizardStep(this,
					typeof(SampleHolderReferencePointCalibrationControl),
					Localizer.Instance.GetString("SampleHolderCalibrationWizard_StepNameSearchReferencePoint", "Search Reference Point"));
			}

			if (isMultiShapeTemplate)
			{
				string ulTitle;
				string urTitle;
				string lrTitle;
				string llTitle;

				if (isRectangleShapesTemplate)
				{
					ulTitle = Localizer.Instance.GetString("SampleHolderCalibrationWizard_StepNameDefineUpperLeftChamber", "Define Upper Left Chamber");
					urTitle = Localizer.Instance.GetString("SampleHolderCalibrationWizard_StepNameDefineUpperRightChamber", "Define Upper Right Chamber");
					llTitle = Localizer.Instance.GetString("SampleHolderCalibrationWizard_StepNameDefineLowerLeftChamber", "Define Lower Left Chamber");
					lrTitle = Localizer.Instance.GetString("SampleHolderCalibrationWizard_StepNameDefineLowerRightChamber", "Define Lower Right Chamber");
				}
				else
				{
					ulTitle = Localizer.Instance.GetString("SampleHolderCalibrationWizard_StepNameDefineUpperLeftWell", "Define Upper Left Well");
					urTitle = Localizer.Instance.GetString("SampleHolderCalibrationWizard_StepNameDefineUpperRightWell", "Define Upper Right Well");
					llTitle = Localizer.Instance.GetString("SampleHolderCalibrationWizard_StepNameDefineLowerLeftWell", "Define Lower Left Well");
					lrTitle = Localizer.Instance.GetString("SampleHolderCalibrationWizard_StepNameDefineLowerRightWell", "Define Lower Right Well");
				}

				// The corner shapes must be found first: the corner list, the centre positions and
				// the four step constructors all read cornerShapes.
				cornerShapes = GetCornerShapes();
				FillCalibrationCornersCollection();
				FillCornerShapesCenterPositions();

				this.multiShapeUpperLeftCalibrationStep = new MultiShapePositionsCalibrationWizardStep(this, typeof(MultiShapePositionsCalibrationControl),
					ulTitle, MultiShapeTemplateCorner.UpperLeft, cornerShapes[MultiShapeTemplateCorner.UpperLeft]);

				this.multiShapeUpperRightCalibrationStep = new MultiShapePositionsCalibrationWizardStep(this, typeof(MultiShapePositionsCalibrationControl),
					urTitle, MultiShapeTemplateCorner.UpperRight, cornerShapes[MultiShapeTemplateCorner.UpperRight]);

				this.multiShapeLowerLeftCalibrationStep = new MultiShapePositionsCalibrationWizardStep(this, typeof(MultiShapePositionsCalibrationControl),
					llTitle, MultiShapeTemplateCorner.LowerLeft, cornerShapes[MultiShapeTemplateCorner.LowerLeft]);

				this.multiShapeLowerRightCalibrationStep = new MultiShapePositionsCalibrationWizardStep(this, typeof(MultiShapePositionsCalibrationControl),
					lrTitle, MultiShapeTemplateCorner.LowerRight, cornerShapes[MultiShapeTemplateCorner.LowerRight]);
			}

			// AddStepInternal skips null steps. The order illumination, stage, method, reference
			// point, upper left, upper right, lower left, lower right therefore holds for
			// whichever steps were created.
			AddStepInternal(this.illuminationSetupCalibrationStep);

			AddStepInternal(this.stageCalibrationStep);

			AddStepInternal(this.multiShapeCalibrationMethodStep);

			AddStepInternal(this.referencePointCalibrationStep);

			AddStepInternal(this.multiShapeUpperLeftCalibrationStep);
			AddStepInternal(this.multiShapeUpperRightCalibrationStep);
			AddStepInternal(this.multiShapeLowerLeftCalibrationStep);
			AddStepInternal(this.multiShapeLowerRightCalibrationStep);

			// Everything starts disabled; only the steps valid for the start state are switched
			// back on below.
			foreach (WizardStepBase step in this.Steps)
			{
				step.IsEnabled = false;
			}

			illuminationSetupCalibrationStep.IsEnabled = true;
			stageCalibrationStep.IsEnabled = true;

			if (template != null)
			{
				// With a template present, finishing is not allowed at the start.
				IsFinishEnabled = false;

				if (isMultiShapeTemplate)
				{
					multiShapeCalibrationMethodStep.IsEnabled = true;
					// The status objects must exist before UpdateMultiShapeCalibrationStatus reads
					// them, hence this order.
					UpdateMultiShapeWizardStepsEnabledState();
					InitializeShapesCalibrationStatus();
					UpdateMultiShapeCalibrationStatus();
				}
				else
				{
					this.referencePointCalibrationStep.IsEnabled = true;
				}
			}

			// Initialize reference point of sample holder and its corresponding template.
			if (referencePointCalibrationStep != null)
			{
				// The step starts from the sample holder's current stage reference point, and
				// FinishWizardCore reads the possibly edited values back.
				this.referencePointCalibrationStep.StageReferencePointX = TilesViewModel.SampleHolder.StageReferencePoint.X;
				this.referencePointCalibrationStep.StageReferencePointY = TilesViewModel.SampleHolder.StageReferencePoint.Y;
			}

			ImageViewModel liveViewer = GetLiveViewer();
			if (liveViewer == null)
			{
				return null;
			}

			// The status panel is shown only for multi-shape templates, and its data context is
			// the wizard itself, which exposes the four corner status properties.
			liveViewer.OptionsVisibilities.RegisterDataContext("CalibrationStatus", isMultiShapeTemplate ? Visibility.Visible : Visibility.Collapsed);

			if (isMultiShapeTemplate)
			{
				liveViewer.OptionsDataContexts.RegisterDataContext("CalibrationStatus", this);
			}
			
			return null;
		}

		/// <summary>
		/// Stops any live or continuous acquisition and activates the "Immediate" hardware context.
		/// It then takes the active imaging device as a camera and switches it to a full-frame live
		/// view. The live document is wrapped in the calibration document container, and the device
		/// panels are registered on its viewer. A failure returns a result telling the caller to
		/// close; null means success.
		/// </summary>
		private InitializeWizardResult InitializeDocumentContainer()
		{
			// Stop live and continuous acquisition.
			if (TransactedExperimentViewModel.IsLiveRunning)
			{
				TransactedExperimentViewModel.StopLive();
			}
			
			if (TransactedExperimentViewModel.IsContinuousRunning)
			{
				TransactedExperimentViewModel.StopContinuous();
			}

			if (!HardwareAllocator.Instance.Activate("Immediate"))
			{
				return new InitializeWizardResult(WizardCallerHint.Close, "Could not allocate the Locate hardware context.");
			}
		
			// A device that is not a Camera gives null here and ends initialization with a close
			// hint.
			camera = AcquisitionDeviceManager.Instance.ActiveImagingDevice as Camera;
			if (camera == null)
			{
				return new InitializeWizardResult(WizardCallerHint.Close, "The active camera is not set.");
			}

			// Store original FrameRectangle before wizard process.
			originalCameraFrame = camera.FrameRectangle;

			// Modification force full update of the live viewer.
			camera.FrameRectangle = new Rect(camera.MaxFrameSize);
			camera.Apply();
			camera.StartLive();

			LiveImageDocument doc = camera.LiveImageDocument;
			if (doc != null)
			{
				UIDocumentWindowTemplate documentTemplate = Zenlelio.Micro.Application.ConfigurationManager.Instance.UIConfiguration.DocumentWindowTemplates["SampleHolderCalibration"];
				DocumentContainer = new DocumentContainer(doc, documentTemplate);

				ImageViewModel liveViewer = GetLiveViewer();

				// These are the first reads of the lazy device view models, so they are created
				// here, after the camera field has been set.
				liveViewer.OptionsDataContexts.RegisterDataContext("Camera", CameraViewModel);
				liveViewer.OptionsDataContexts.RegisterDataContext("Objective", ObjectiveViewModel);
				liveViewer.OptionsDataContexts.RegisterDataContext("Stage", StageViewModel);
				liveViewer.OptionsDataContexts.RegisterDataContext("Focus", FocusViewModel);

				// Change crosshairs overlay ratio to 4

				if (doc.Crosshairs != null)
				{
					// The old ratio is kept before it is overwritten, so OnWizardClosing can
					// restore it.
					originalCrosshairsRatio = doc.Crosshairs.Ratio;
					doc.Crosshairs.Ratio = 4;
				}
			}

			return null;
		}

		/// <summary>
		/// The edges and centres methods use three corners: upper left, upper right and lower right
		/// fix position, rotation and both spans, so lower left stays disabled. The single-shape
		/// method enables only the step whose corner matches SingleCornerToCalibrate. Any other
		/// method, including the reference point method, enables only the reference point step. It
		/// uses steps that exist only for multi-shape templates.
		/// </summary>
		private void UpdateMultiShapeWizardStepsEnabledState()
		{
			switch (CalibrationMethod)
			{
				case TemplateCalibrationMethod.SearchShapeEdges:
				case TemplateCalibrationMethod.SearchShapeCenterPoints:
					referencePointCalibrationStep.IsEnabled = false;
					multiShapeUpperLeftCalibrationStep.IsEnabled = true;
					multiShapeUpperRightCalibrationStep.IsEnabled = true;
					multiShapeLowerLeftCalibrationStep.IsEnabled = false;
					multiShapeLowerRightCalibrationStep.IsEnabled = true;
					break;
				case TemplateCalibrationMethod.SearchSingleShapeEdges:
					referencePointCalibrationStep.IsEnabled = false;
					multiShapeUpperLeftCalibrationStep.IsEnabled = multiShapeUpperLeftCalibrationStep.CornerToCalibrate == SingleCornerToCalibrate;
					multiShapeUpperRightCalibrationStep.IsEnabled = multiShapeUpperRightCalibrationStep.CornerToCalibrate == SingleCornerToCalibrate;
					multiShapeLowerLeftCalibrationStep.IsEnabled = multiShapeLowerLeftCalibrationStep.CornerToCalibrate == SingleCornerToCalibrate;
					multiShapeLowerRightCalibrationStep.IsEnabled = multiShapeLowerRightCalibrationStep.CornerToCalibrate == SingleCornerToCalibrate;
					break;
				default:
					referencePointCalibrationStep.IsEnabled = true;
					multiShapeUpperLeftCalibrationStep.IsEnabled = false;
					multiShapeUpperRightCalibrationStep.IsEnabled = false;
					multiShapeLowerLeftCalibrationStep.IsEnabled = false;
					multiShapeLowerRightCalibrationStep.IsEnabled = false;
					break;
			}
		}

		/// <summary>
		/// Clears IsCalibrated on all four corners on every call, so changing method or corner
		/// drops earlier marks. It then sets IsCalibrationRequired to mirror which corner steps
		/// UpdateMultiShapeWizardStepsEnabledState enables.
		/// </summary>
		private void UpdateMultiShapeCalibrationStatus()
		{
			TemplateShapeCalibrationStatus ulStatus = UpperLeftShapeCalibrationStatus;
			TemplateShapeCalibrationStatus urStatus = UpperRightShapeCalibrationStatus;
			TemplateShapeCalibrationStatus llStatus = LowerLeftShapeCalibrationStatus;
			TemplateShapeCalibrationStatus lrStatus = LowerRightShapeCalibrationStatus;

			ulStatus.IsCalibrated = false;
			urStatus.IsCalibrated = false;
			llStatus.IsCalibrated = false;
			lrStatus.IsCalibrated = false;

			switch (CalibrationMethod)
			{
				case TemplateCalibrationMethod.SearchShapeEdges:
				case TemplateCalibrationMethod.SearchShapeCenterPoints:
					ulStatus.IsCalibrationRequired = true;
					urStatus.IsCalibrationRequired = true;
					llStatus.IsCalibrationRequired = false;
					lrStatus.IsCalibrationRequired = true;
					break;
				case TemplateCalibrationMethod.SearchSingleShapeEdges:
					ulStatus.IsCalibrationRequired = SingleCornerToCalibrate == MultiShapeTemplateCorner.UpperLeft;
					urStatus.IsCalibrationRequired = SingleCornerToCalibrate == MultiShapeTemplateCorner.UpperRight;
					llStatus.IsCalibrationRequired = SingleCornerToCalibrate == MultiShapeTemplateCorner.LowerLeft;
					lrStatus.IsCalibrationRequired = SingleCornerToCalibrate == MultiShapeTemplateCorner.LowerRight;
					break;
				default:
					ulStatus.IsCalibrationRequired = false;
					urStatus.IsCalibrationRequired = false;
					llStatus.IsCalibrationRequired = false;
					lrStatus.IsCalibrationRequired = false;
					break;
			}
		}

		/// <summary>
		/// One fresh status per corner, labelled with the name of that corner's shape from
		/// cornerShapes.
		/// </summary>
		private void InitializeShapesCalibrationStatus()
		{
			upperLeftShapeCalibrationStatus = new TemplateShapeCalibrationStatus();
			upperLeftShapeCalibrationStatus.ShapeName = cornerShapes[MultiShapeTemplateCorner.UpperLeft].Name;

			upperRightShapeCalibrationStatus = new TemplateShapeCalibrationStatus();
			upperRightShapeCalibrationStatus.ShapeName = cornerShapes[MultiShapeTemplateCorner.UpperRight].Name;

			lowerLeftShapeCalibrationStatus = new TemplateShapeCalibrationStatus();
			lowerLeftShapeCalibrationStatus.ShapeName = cornerShapes[MultiShapeTemplateCorner.LowerLeft].Name;

			lowerRightShapeCalibrationStatus = new TemplateShapeCalibrationStatus();
			lowerRightShapeCalibrationStatus.ShapeName = cornerShapes[MultiShapeTemplateCorner.LowerRight].Name;
		}

		/// <summary>
		/// Size comes from the upper left rectangle, and every shape is taken to have that size.
		/// The upper right centre is its left edge plus half the width, and its top edge plus half
		/// the height. The lower right centre takes X straight from its top edge point and Y as
		/// that point plus half the height. For example, UL rect (0,0,10,6) gives centre (5,3); UR
		/// left (90,1) and top (95,0) give (95,3); LR top (95,70) gives (95,73).
		/// </summary>
		private void RearrangeTemplateFromRectangularShapeEdges()
		{
			// Determine the dimensions of the upper left rectangle.
			Rect upperLeftRectangle = GetRectangleFromPositionsCalibrationStep(multiShapeUpperLeftCalibrationStep);
			double shapeWidth = upperLeftRectangle.Width;
			double shapeHeight = upperLeftRectangle.Height;

			// Determine the positions of the shape centers.
			Point ulCenter = new Point(upperLeftRectangle.X + shapeWidth * 0.5, upperLeftRectangle.Y + shapeHeight * 0.5);

			Point urLeft = multiShapeUpperRightCalibrationStep.LeftShapePosition.Position;
			Point urTop = multiShapeUpperRightCalibrationStep.TopShapePosition.Position;
			Point urCenter = new Point(urLeft.X + shapeWidth * 0.5, urTop.Y + shapeHeight * 0.5);

			Point lrTop = multiShapeLowerRightCalibrationStep.TopShapePosition.Position;
			// The top edge point's X is used as the centre X, so that point counts as marked at
			// the shape's horizontal middle.
			Point lrCenter = new Point(lrTop.X, lrTop.Y + shapeHeight * 0.5);

			RearrangeTemplateFromShapeCenterPoints(ulCenter, urCenter, lrCenter, shapeWidth, shapeHeight, true);
		}

		/// <summary>
		/// Same scheme as the rectangular case, but with the radius from the upper left circle in
		/// place of half width and half height. The shape size passed on is twice the radius. If no
		/// circle can be found, the method returns and the template stays as it was.
		/// </summary>
		private void RearrangeTemplateFromCircularShapeEdges()
		{
			// Determine the dimensions of the upper left circle.
			Tuple<Point, double> ulCircle = GetCircleFromPositionsCalibrationStep(multiShapeUpperLeftCalibrationStep);

			if (ulCircle == null)
			{
				return;
			}

			Point ulCenter = ulCircle.Item1;
			double shapeRadius = ulCircle.Item2;

			// Determine the positions of the shape centers.
			Point urLeft = multiShapeUpperRightCalibrationStep.LeftShapePosition.Position;
			Point urTop = multiShapeUpperRightCalibrationStep.TopShapePosition.Position;
			Point urCenter = new Point(urLeft.X + shapeRadius, urTop.Y + shapeRadius);

			Point lrTop = multiShapeLowerRightCalibrationStep.TopShapePosition.Position;
			Point lrCenter = new Point(lrTop.X, lrTop.Y + shapeRadius);

			RearrangeTemplateFromShapeCenterPoints(ulCenter, urCenter, lrCenter, shapeRadius * 2, shapeRadius * 2, true);
		}

		/// <summary>
		/// Derives all three needed centres from one marked shape, using the template's existing
		/// total spans. For example, an upper left centre (5,5) with spacing 9 × (12 − 1) = 99 and
		/// 9 × (8 − 1) = 63 gives UR (104,5) and LR (104,68). Rotation is not checked, so the
		/// spacing comes back unchanged (99 / 11 = 9), and only position and shape size change.
		/// </summary>
		private void RearrangeTemplateFromSingleShapeEdges()
		{
			// Determine the dimensions of the single selected shape.
			MultiShapePositionsCalibrationWizardStep step = GetPositionsCalibrationStepForSingleShapeMethod();
			MultiShapeTemplateCorner shapeCorner = step.CornerToCalibrate;
			Point shapeCenter;
			double shapeWidth;
			double shapeHeight;

			if (isRectangleShapesTemplate)
			{
				Rect rectangle = GetRectangleFromPositionsCalibrationStep(step);

				shapeWidth = rectangle.Width;
				shapeHeight = rectangle.Height;
				shapeCenter = new Point(rectangle.X + shapeWidth * 0.5, rectangle.Y + shapeHeight * 0.5);
			}
			else
			{
				Tuple<Point, double> circle = GetCircleFromPositionsCalibrationStep(step);

				if (circle == null)
				{
					return;
				}

				shapeCenter = circle.Item1;
				shapeWidth = circle.Item2 * 2;
				shapeHeight = shapeWidth;
			}

			// Determine the positions of the shape centers.
			Point ulCenter;
			Point urCenter;
			Point lrCenter;
			SampleHolderTemplate template = this.TilesViewModel.Template;
			double allShapesDistanceX = template.ShapeDistanceX * (template.ShapeColumns - 1);
			double allShapesDistanceY = template.ShapeDistanceY * (template.ShapeRows - 1);

			switch (shapeCorner)
			{
				case MultiShapeTemplateCorner.UpperLeft:
					ulCenter = shapeCenter;
					urCenter = new Point(ulCenter.X + allShapesDistanceX, ulCenter.Y);
					lrCenter = new Point(urCenter.X, urCenter.Y + allShapesDistanceY);
					break;
				case MultiShapeTemplateCorner.UpperRight:
					urCenter = shapeCenter;
					ulCenter = new Point(urCenter.X - allShapesDistanceX, urCenter.Y);
					lrCenter = new Point(urCenter.X, urCenter.Y + allShapesDistanceY);
					break;
				// From lower left, the upper left centre is one vertical span up, and the
				// right-hand centres are one horizontal span across.
				case MultiShapeTemplateCorner.LowerLeft:
					Point llCenter = shapeCenter;

					ulCenter = new Point(llCenter.X, llCenter.Y - allShapesDistanceY);
					urCenter = new Point(ulCenter.X + allShapesDistanceX, ulCenter.Y);
					lrCenter = new Point(urCenter.X, llCenter.Y);
					break;
				case MultiShapeTemplateCorner.LowerRight:
					lrCenter = shapeCenter;
					urCenter = new Point(lrCenter.X, lrCenter.Y - allShapesDistanceY);
					ulCenter = new Point(urCenter.X - allShapesDistanceX, urCenter.Y);
					break;
				default:
					ulCenter = new Point();
					urCenter = new Point();
					lrCenter = new Point();
					break;
			}

			RearrangeTemplateFromShapeCenterPoints(ulCenter, urCenter, lrCenter, shapeWidth, shapeHeight, false);
		}

		/// <summary>
		/// Turns three centres into the layout handed to the template. The bounding rectangle
		/// starts at the upper left centre. Spacing is the span divided by the gaps between columns
		/// or rows. When rotation is checked and enabled, the angle comes from the upper edge. For
		/// example, UL (0,0), UR (80,60) and a lower right centre 40 below UR give atan(60/80) ≈
		/// 36.87 degrees, a width of √(80² + 60²) = 100 and a height of 40 / 0.8 = 50. With 11
		/// columns and 6 rows, both spacings are then 10.
		/// </summary>
		private void RearrangeTemplateFromShapeCenterPoints(Point upperLeftShapeCenter, Point upperRightShapeCenter, Point lowerRightShapeCenter, double shapeWidth, double shapeHeight, bool checkRotation)
		{
			// Prepare template calibration.
			double x = upperLeftShapeCenter.X;
			double y = upperLeftShapeCenter.Y;
			// The vertical span is measured from the upper right to the lower right centre, not
			// from the upper left.
			double sizeHorizontal = upperRightShapeCenter.X - upperLeftShapeCenter.X;
			double dy = upperRightShapeCenter.Y - upperLeftShapeCenter.Y;
			double sizeVertical = lowerRightShapeCenter.Y - upperRightShapeCenter.Y;
			double width;
			double height;
			double rotation = 0;

			if (checkRotation && isRotationEnabled)
			{
				double alpha = Math.Atan(dy / sizeHorizontal);

				rotation = alpha * (180.0 / Math.PI);

				if (Math.Abs(rotation) < RotationEpsilon)
				{
					rotation = 0;
				}
				
				// Width is the true length of the tilted upper edge; the vertical drop is
				// stretched by 1 / cos(alpha) to the length along the tilted side.
				width = Math.Sqrt(sizeHorizontal * sizeHorizontal + dy * dy);

				if (rotation != 0)
				{
					height = sizeVertical / Math.Cos(alpha);
				}
				else
				{
					height = sizeVertical;
				}
			}
			else
			{
				width = sizeHorizontal;
				height = sizeVertical;
			}

			// The size must stay non-negative for the WPF Rect constructor, which ValidateCore's
			// ordering checks keep for the edges and centres methods.
			Rect sampleHolderCenterBoundingRectangle = new Rect(x, y, width, height);
			SampleHolderTemplate template = this.TilesViewModel.SampleHolder.Template;
			SampleHolderCalibrationData calibrationData = new SampleHolderCalibrationData();

			calibrationData.ShapesCenterBoundingRectangle = sampleHolderCenterBoundingRectangle;
			calibrationData.Rotation = rotation;
			calibrationData.ShapeWidth = shapeWidth;
			calibrationData.ShapeHeight = shapeHeight;
			// Multi-shape templates have at least two columns and two rows, so these divisors are
			// at least 1.
			calibrationData.ShapeDistanceX = width / (template.ShapeColumns - 1);
			calibrationData.ShapeDistanceY = height / (template.ShapeRows - 1);
			calibrationData.IsShapeDimensionsUpdateEnabled = isShapeDimensionsUpdateEnabled;

			template.RearrangeFromCalibration(calibrationData);
		}

		private ImageLiveViewModel GetLiveViewer()
		{
			// Looks up the view info registered for the live viewer type. Any viewer of another
			// type gives null.
			if (ViewInfos == null)
				return null;
			return ViewInfos[typeof(ImageLiveViewModel)].Viewer as ImageLiveViewModel;
		}

		/// <summary>
		/// Skipping null lets InitializeWizardSteps pass its conditional steps without its own
		/// checks.
		/// </summary>
		private void AddStepInternal(WizardStepBase step)
		{
			if (step != null)
			{
				base.AddStep(step);
			}
		}

		/// <summary>
		/// Corners are found by one-based column and row: (1,1) upper left, (columns,1) upper
		/// right, (1,rows) lower left and (columns,rows) lower right. For example, a 12 × 8
		/// template uses (1,1), (12,1), (1,8) and (12,8).
		/// </summary>
		private IDictionary<MultiShapeTemplateCorner, SampleHolderShape> GetCornerShapes()
		{
			Dictionary<MultiShapeTemplateCorner, SampleHolderShape> shapes = new Dictionary<MultiShapeTemplateCorner, SampleHolderShape>(4);
			SampleHolderTemplate template = TilesViewModel.SampleHolder.Template;
			SampleHolderShape shape;

			shape = GetShapeFromColumnRowIndex(template, 1, 1);
			shapes.Add(MultiShapeTemplateCorner.UpperLeft, shape);

			shape = GetShapeFromColumnRowIndex(template, template.ShapeColumns, 1);
			shapes.Add(MultiShapeTemplateCorner.UpperRight, shape);

			shape = GetShapeFromColumnRowIndex(template, 1, template.ShapeRows);
			shapes.Add(MultiShapeTemplateCorner.LowerLeft, shape);

			shape = GetShapeFromColumnRowIndex(template, template.ShapeColumns, template.ShapeRows);
			shapes.Add(MultiShapeTemplateCorner.LowerRight, shape);

			return shapes;
		}

		/// <summary>
		/// Each item keeps the corner as its value and shows a label such as "Upper Left (name)",
		/// formatted with the invariant culture. The order is upper left, upper right, lower left,
		/// lower right.
		/// </summary>
		private void FillCalibrationCornersCollection()
		{
			string ulName = cornerShapes[MultiShapeTemplateCorner.UpperLeft].Name;
			MetadataListItem ultmli = new MetadataListItem(MultiShapeTemplateCorner.UpperLeft, String.Format(CultureInfo.InvariantCulture, "{0} ({1})",
				Localizer.Instance.GetString("SampleHolderCalibrationWizard_CornerNameUpperLeft", "Upper Left"),ulName));

			string urName = cornerShapes[MultiShapeTemplateCorner.UpperRight].Name;
			MetadataListItem urtmli = new MetadataListItem(MultiShapeTemplateCorner.UpperRight, String.Format(CultureInfo.InvariantCulture, "{0} ({1})",
				Localizer.Instance.GetString("SampleHolderCalibrationWizard_CornerNameUpperRight", "Upper Right"), urName));

			string llName = cornerShapes[MultiShapeTemplateCorner.LowerLeft].Name;
			MetadataListItem lltmli = new MetadataListItem(MultiShapeTemplateCorner.LowerLeft, String.Format(CultureInfo.InvariantCulture, "{0} ({1})",
				Localizer.Instance.GetString("SampleHolderCalibrationWizard_CornerNameLowerLeft", "Lower Left"), llName));

			string lrName = cornerShapes[MultiShapeTemplateCorner.LowerRight].Name;
			MetadataListItem lrtmli = new MetadataListItem(MultiShapeTemplateCorner.LowerRight, String.Format(CultureInfo.InvariantCulture, "{0} ({1})",
				Localizer.Instance.GetString("SampleHolderCalibrationWizard_CornerNameLowerRight", "Lower Right"), lrName));

			calibrationCorners = new MetadataListItemCollection();
			calibrationCorners.Add(ultmli);
			calibrationCorners.Add(urtmli);
			calibrationCorners.Add(lltmli);
			calibrationCorners.Add(lrtmli);
		}

		/// <summary>
		/// Captures where the template currently places each corner shape, rotation included,
		/// before any rearranging on finish.
		/// </summary>
		private void FillCornerShapesCenterPositions()
		{
			cornerShapeCenterPositions = new Dictionary<MultiShapeTemplateCorner, Point>(4);
			SampleHolderTemplate template = TilesViewModel.SampleHolder.Template;
			Point ulCenter = template.GetRotatedShapeCenterPosition(cornerShapes[MultiShapeTemplateCorner.UpperLeft]);
			Point urCenter = template.GetRotatedShapeCenterPosition(cornerShapes[MultiShapeTemplateCorner.UpperRight]);
			Point llCenter = template.GetRotatedShapeCenterPosition(cornerShapes[MultiShapeTemplateCorner.LowerLeft]);
			Point lrCenter = template.GetRotatedShapeCenterPosition(cornerShapes[MultiShapeTemplateCorner.LowerRight]);

			cornerShapeCenterPositions.Add(MultiShapeTemplateCorner.UpperLeft, ulCenter);
			cornerShapeCenterPositions.Add(MultiShapeTemplateCorner.UpperRight, urCenter);
			cornerShapeCenterPositions.Add(MultiShapeTemplateCorner.LowerLeft, llCenter);
			cornerShapeCenterPositions.Add(MultiShapeTemplateCorner.LowerRight, lrCenter);
		}

		private MultiShapePositionsCalibrationWizardStep GetPositionsCalibrationStepForSingleShapeMethod()
		{
			// Maps the chosen corner to its positions step; any other value gives null.
			switch (SingleCornerToCalibrate)
			{
				case MultiShapeTemplateCorner.UpperLeft:
					return multiShapeUpperLeftCalibrationStep;
					
				case MultiShapeTemplateCorner.UpperRight:
					return multiShapeUpperRightCalibrationStep;
					
				case MultiShapeTemplateCorner.LowerLeft:
					return multiShapeLowerLeftCalibrationStep;
					
				case MultiShapeTemplateCorner.LowerRight:
					return multiShapeLowerRightCalibrationStep;
					
				default:
					return null;
					
			}
		}

		/// <summary>
		/// Disposes each view model, detaches its device and drops the reference. A later read of
		/// the matching property would then build a new view model.
		/// </summary>
		private void UninitializeDeviceViewModels()
		{
			DisposeDeviceViewModel(cameraViewModel);
			DisposeDeviceViewModel(objectiveViewModel);
			DisposeDeviceViewModel(stageViewModel);
			DisposeDeviceViewModel(focusViewModel);

			if (cameraViewModel != null)
			{
				cameraViewModel.Device = null;
			}

			if (objectiveViewModel != null)
			{
				objectiveViewModel.Device = null;
			}

			if (stageViewModel != null)
			{
				stageViewModel.Device = null;
			}

			if (focusViewModel != null)
			{
				focusViewModel.Device = null;
			}

			cameraViewModel = null;
			objectiveViewModel = null;
			stageViewModel = null;
			focusViewModel = null;
		}
		#endregion private methods
	}
	#endregion SampleHolderCalibrationWizard
}
