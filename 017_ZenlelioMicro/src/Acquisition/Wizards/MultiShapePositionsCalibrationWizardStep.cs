/*
 * Runs one wizard step that calibrates a single corner shape of a multi-shape sample holder
 * template. Commands bound from the view move the stage to where the current centre or edge point
 * should be, record the actual stage position into one of five ShapePosition objects, and step
 * through a fixed order (Left, Top, Right, Bottom, or Center alone) chosen by the wizard's
 * calibration method and this step's corner. Each recorded point refines a working shape centre
 * and the dimension object's shape width and height, and a stack of earlier values lets the last
 * point be undone. Entering the step forward resets all points and loads the corner's expected
 * centre, and leaving forward projects the measured centre onto the next corner.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Input;

using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Application.Wizards;

using RelayCommand = Zenlelio.Micro.RelayCommand;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    public class MultiShapePositionsCalibrationWizardStep : WizardStepBase
    {
        /// <summary>
        /// Source of the live stage coordinates that are read when a point is recorded.
        /// </summary>
        private TilesViewModel tilesViewModel;

        /// <summary>
        /// Which of the four template corners this step measures; it selects the required points,
        /// the point order, the centre to start from and the status object to update.
        /// </summary>
        private MultiShapeTemplateCorner cornerToCalibrate;

        /// <summary>
        /// The five point slots are created once and reused; resets clear them in place instead of
        /// replacing them, so bindings to these properties stay valid.
        /// </summary>
        private readonly ShapePosition centerShapePosition;

        private readonly ShapePosition leftShapePosition;

        private readonly ShapePosition rightShapePosition;

        private readonly ShapePosition topShapePosition;

        private readonly ShapePosition bottomShapePosition;

        /// <summary>
        /// The four commands are created lazily by their properties and cached, so each property
        /// always returns the same instance.
        /// </summary>
        private RelayCommand moveStageToCurrentShapePositionCommand;

        private RelayCommand setStagePositionOnCurrentShapePositionCommand;

        private RelayCommand resetAllPositionsCommand;

        private RelayCommand resetLastPositionCommand;

        private bool isRectangleShapesTemplate;

        private SampleHolderShape shapeToCalibrate;

        /// <summary>
        /// The point the user should record next, or null when nothing is left to record; only this
        /// point has IsCalibrationAllowed set.
        /// </summary>
        private ShapePosition currentPositionToCalibrate;

        /// <summary>
        /// Dimension object taken from the wizard at construction; its corner centres and shape
        /// size are read and written throughout the step.
        /// </summary>
        private TemplateShapesDimension currentShapesDimension;

        /// <summary>
        /// Working estimate of the corner shape's centre, first taken from the dimension object and
        /// then refined by every recorded point.
        /// </summary>
        private Point currentShapeCenter;

        /// <summary>
        /// Snapshot taken on forward entry, so that resetting all points returns to the starting
        /// centre and size.
        /// </summary>
        private Point originalShapeCenter;

        private Size originalShapeSize;

        /// <summary>
        /// Used as a stack: a centre and size pair is pushed before each recorded point changes
        /// them and popped when the last point is reset.
        /// </summary>
        private IList<Tuple<Point, Size>> savedShapeCenterAndSizeValues;

        /// <summary>
        /// Per-corner status object owned by the wizard; it is looked up once and receives the
        /// finished flag.
        /// </summary>
        private TemplateShapeCalibrationStatus shapeCalibrationStatus;

        /// <summary>
        /// Requires the parent wizard to be a SampleHolderCalibrationWizard, because its properties
        /// are read straight after the cast.
        /// </summary>
        public MultiShapePositionsCalibrationWizardStep(WizardBase parentWizard, Type control, string title, MultiShapeTemplateCorner cornerToCalibrate, SampleHolderShape shapeToCalibrate)
            : base(parentWizard, control, title)
        {
            centerShapePosition = new ShapePosition(ShapePositionType.Center);
            leftShapePosition = new ShapePosition(ShapePositionType.Left);
            rightShapePosition = new ShapePosition(ShapePositionType.Right);
            topShapePosition = new ShapePosition(ShapePositionType.Top);
            bottomShapePosition = new ShapePosition(ShapePositionType.Bottom);

            // Copies the tiles view model, the template type flag and the dimension object
            // reference from the wizard once; later changes to those wizard properties are not
            // picked up here.
            SampleHolderCalibrationWizard sampleHolderCalibrationWizard = ParentWizard as SampleHolderCalibrationWizard;
            tilesViewModel = sampleHolderCalibrationWizard.TilesViewModel;
            this.cornerToCalibrate = cornerToCalibrate;

            this.shapeToCalibrate = shapeToCalibrate;

            isRectangleShapesTemplate = sampleHolderCalibrationWizard.IsRectangleShapesTemplate;
            currentShapesDimension = sampleHolderCalibrationWizard.CurrentShapesDimension;

            // A non-empty shape name is appended in parentheses, so a title "Calibrate" with shape
            // "A1" becomes "Calibrate (A1)"; a null shape or empty name leaves the title
            // unchanged.
            if (this.shapeToCalibrate != null)
            {
                string shapeNameForTitle = this.shapeToCalibrate.Name;
                if (!string.IsNullOrEmpty(shapeNameForTitle))
                {
                    Title = Title + string.Format(CultureInfo.InvariantCulture, " ({0})", shapeNameForTitle);
                }
            }
        }

        public MultiShapeTemplateCorner CornerToCalibrate
        {
            get { return cornerToCalibrate; }
        }

        public ShapePosition CenterShapePosition
        {
            get { return centerShapePosition; }
        }

        public ShapePosition LeftShapePosition
        {
            get { return leftShapePosition; }
        }

        public ShapePosition RightShapePosition
        {
            get { return rightShapePosition; }
        }

        public ShapePosition TopShapePosition
        {
            get { return topShapePosition; }
        }

        public ShapePosition BottomShapePosition
        {
            get { return bottomShapePosition; }
        }

        /// <summary>
        /// The command parameter is ignored; the stage target comes from the current point and the
        /// working centre.
        /// </summary>
        public ICommand MoveStageToCurrentShapePositionCommand
        {
            get
            {
                if (moveStageToCurrentShapePositionCommand == null)
                {
                    moveStageToCurrentShapePositionCommand = new RelayCommand((param) => MoveStageToCurrentShapePosition());
                }
                return moveStageToCurrentShapePositionCommand;
            }
        }

        public ICommand SetStagePositionOnCurrentShapePositionCommand
        {
            get
            {
                if (setStagePositionOnCurrentShapePositionCommand == null)
                {
                    setStagePositionOnCurrentShapePositionCommand = new RelayCommand((param) => SetStagePositionOnCurrentShapePosition());
                }
                return setStagePositionOnCurrentShapePositionCommand;
            }
        }

        public ICommand ResetAllPositionsCommand
        {
            get
            {
                if (resetAllPositionsCommand == null)
                {
                    resetAllPositionsCommand = new RelayCommand((param) => ResetCalibrationOfAllPositions());
                }
                return resetAllPositionsCommand;
            }
        }

        public ICommand ResetLastPositionCommand
        {
            get
            {
                if (resetLastPositionCommand == null)
                {
                    resetLastPositionCommand = new RelayCommand((param) => ResetCalibrationOfLastPosition());
                }
                return resetLastPositionCommand;
            }
        }

        public bool IsRectangleShapesTemplate
        {
            get { return isRectangleShapesTemplate; }
        }

        /// <summary>
        /// The change notification fires only when a different ShapePosition object is set, not
        /// when properties inside the same object change.
        /// </summary>
        public ShapePosition CurrentPositionToCalibrate
        {
            get
            {
                return currentPositionToCalibrate;
            }
            private set
            {
                if (currentPositionToCalibrate != value)
                {
                    currentPositionToCalibrate = value;
                    OnPropertyChanged("CurrentPositionToCalibrate");
                }
            }
        }

        /// <summary>
        /// Only forward entry starts a fresh calibration; coming back from a later step keeps the
        /// recorded points and working centre.
        /// </summary>
        protected override void BeginStepCore(WizardStepOptions stepOptions)
        {
            if (stepOptions.StepDirection == WizardStepDirection.Forward)
            {
                // The order matters: required flags must be recomputed before the first point is
                // chosen, the centre must be loaded before it is snapshotted, and the status
                // object must be fetched before the status update dereferences it.
                ResetAllShapePositions(true);
                SetCurrentShapeCenter();
                SaveOriginalShapeCenterAndSize();
                EnsureShapeCalibrationStatus();
                UpdateWizardStepCalibrationStatus(false);
            }
        }

        /// <summary>
        /// Moving forward from any step but the last one hands the measured centre on to the next
        /// corner; moving back clears this step's finished state, Next and Finish.
        /// </summary>
        protected override void EndStepCore(WizardStepOptions stepOptions)
        {
            if (stepOptions.StepDirection == WizardStepDirection.Forward)
            {
                if (!IsLastEnabledMultiShapeStep())
                {
                    UpdateCurrentShapesDimension();
                }
            }
            else
            {
                UpdateWizardStepCalibrationStatus(false);
            }
        }

        /// <summary>
        /// With true, IsCalibrationRequired is recomputed from the current method and corner; with
        /// false the flags from step entry are kept, and the first point of the sequence is
        /// selected again either way.
        /// </summary>
        private void ResetAllShapePositions(bool updatedCalibrationRequired)
        {
            ResetShapePosition(centerShapePosition, updatedCalibrationRequired);
            ResetShapePosition(leftShapePosition, updatedCalibrationRequired);
            ResetShapePosition(rightShapePosition, updatedCalibrationRequired);
            ResetShapePosition(topShapePosition, updatedCalibrationRequired);
            ResetShapePosition(bottomShapePosition, updatedCalibrationRequired);

            SetNextPositionToCalibrate(true);
        }

        /// <summary>
        /// Clears every recorded point, returns the centre and size to the entry snapshot and
        /// empties the undo stack, so the step is back where forward entry left it.
        /// </summary>
        private void ResetCalibrationOfAllPositions()
        {
            ResetAllShapePositions(false);
            RestoreOriginalShapeCenterAndSize();
            UpdateWizardStepCalibrationStatus(false);
        }

        /// <summary>
        /// Undoes one recorded point: the previous point in the sequence is cleared, made the
        /// current one, and the centre and size are popped from the undo stack.
        /// </summary>
        private void ResetCalibrationOfLastPosition()
        {
            ShapePosition lastShapePosition = GetPreviousPositionToCalibrate();

            // The check against the current point blocks an undo when nothing has been recorded
            // yet; in centre-point mode the previous point is always Center, which equals the
            // current point until Center has been recorded.
            if ((lastShapePosition != null) && (lastShapePosition != CurrentPositionToCalibrate))
            {
                ResetShapePosition(lastShapePosition, false);

                lastShapePosition.IsCalibrationAllowed = true;
                if (CurrentPositionToCalibrate != null)
                {
                    // Locks the point that was current, so only the reopened point can be
                    // recorded.
                    CurrentPositionToCalibrate.IsCalibrationAllowed = false;
                }
                CurrentPositionToCalibrate = lastShapePosition;

                RestoreLastShapeCenterAndSize();
                UpdateWizardStepCalibrationStatus(false);
            }
        }

        /// <summary>
        /// Clears the recorded position to the default Point of (0,0) and locks the point; the
        /// required flag is only recomputed on request.
        /// </summary>
        private void ResetShapePosition(ShapePosition shapePosition, bool updatedCalibrationRequired)
        {
            shapePosition.IsCalibrated = false;
            shapePosition.Position = new Point();
            shapePosition.IsCalibrationAllowed = false;

            if (updatedCalibrationRequired)
            {
                shapePosition.IsCalibrationRequired = IsCalibrationRequired(shapePosition.PositionType);
            }
        }

        /// <summary>
        /// Decides for the wizard's calibration method and this corner which points must be
        /// measured, and the same table drives the order, the undo and the finished check.
        /// </summary>
        private bool IsCalibrationRequired(ShapePositionType positionType)
        {
            SampleHolderCalibrationWizard sampleHolderCalibrationWizard = ParentWizard as SampleHolderCalibrationWizard;
            TemplateCalibrationMethod calibrationMethod = sampleHolderCalibrationWizard.CalibrationMethod;
            switch (calibrationMethod)
            {
                // In edge search the upper left corner needs all four edges, the upper right needs
                // Left and Top, the lower right needs only Top, and the lower left needs none;
                // Center is never required here.
                case TemplateCalibrationMethod.SearchShapeEdges:
                    {
                        switch (CornerToCalibrate)
                        {
                            case MultiShapeTemplateCorner.UpperLeft:
                                return ((positionType == ShapePositionType.Left)
                                        || (positionType == ShapePositionType.Right)
                                        || (positionType == ShapePositionType.Top)
                                        || (positionType == ShapePositionType.Bottom));
                            case MultiShapeTemplateCorner.UpperRight:
                                return ((positionType == ShapePositionType.Top)
                                        || (positionType == ShapePositionType.Left));
                            case MultiShapeTemplateCorner.LowerRight:
                                return (positionType == ShapePositionType.Top);
                            default:
                                return false;
                        }
                    }

                // In centre-point search every corner except the lower left needs only its Center
                // point.
                case TemplateCalibrationMethod.SearchShapeCenterPoints:
                    {
                        if (CornerToCalibrate == MultiShapeTemplateCorner.LowerLeft)
                        {
                            return false;
                        }

                        return (positionType == ShapePositionType.Center);
                    }

                // In single-shape edge search only the corner chosen in the wizard needs points,
                // and then all four edges; steps for other corners need none.
                case TemplateCalibrationMethod.SearchSingleShapeEdges:
                    {
                        return (CornerToCalibrate == sampleHolderCalibrationWizard.SingleCornerToCalibrate)
                                && ((positionType == ShapePositionType.Left) 
                                    || (positionType == ShapePositionType.Right)
                                    || (positionType == ShapePositionType.Top)
                                    || (positionType == ShapePositionType.Bottom));
                    }

                default:
                    return false;
            }
        }

        /// <summary>
        /// All five points are checked, not just the required ones, so finishing depends on how
        /// HasValidCalibration treats points that are not required.
        /// </summary>
        private bool AreRequiredShapePositionsCalibrated()
        {
            return centerShapePosition.HasValidCalibration()
                    && leftShapePosition.HasValidCalibration()
                    && rightShapePosition.HasValidCalibration()
                    && topShapePosition.HasValidCalibration()
                    && bottomShapePosition.HasValidCalibration();
        }

        /// <summary>
        /// Moves the stage to the expected place of the current point, offset from the working
        /// centre by half the shape size; Center is not offset.
        /// </summary>
        private void MoveStageToCurrentShapePosition()
        {
            if (currentPositionToCalibrate != null)
            {
                double halfShapeWidth = currentShapesDimension.ShapeWidth * 0.5;
                double halfShapeHeight = currentShapesDimension.ShapeHeight * 0.5;
                double stagePostionX = currentShapeCenter.X;
                double stagePostionY = currentShapeCenter.Y;

                // Y grows downward here: Top subtracts half the height. For centre (1000, 500),
                // width 200 and height 100, Left goes to (900, 500) and Top to (1000, 450).
                switch (currentPositionToCalibrate.PositionType)
                {
                    case ShapePositionType.Left:
                        stagePostionX -= halfShapeWidth;
                        break;
                    case ShapePositionType.Right:
                        stagePostionX += halfShapeWidth;
                        break;
                    case ShapePositionType.Top:
                        stagePostionY -= halfShapeHeight;
                        break;
                    case ShapePositionType.Bottom:
                        stagePostionY += halfShapeHeight;
                        break;
                }

                TilesViewModelHelper.MoveStageToPosition(stagePostionX, stagePostionY);
            }
        }

        /// <summary>
        /// Records the stage's actual position as the current point, then updates the centre and
        /// size, advances to the next point, and re-evaluates whether the step is finished.
        /// </summary>
        private void SetStagePositionOnCurrentShapePosition()
        {
            if (currentPositionToCalibrate != null)
            {
                currentPositionToCalibrate.Position = new Point(tilesViewModel.Stage.ActualPositionX, tilesViewModel.Stage.ActualPositionY);
                currentPositionToCalibrate.IsCalibrated = true;
                currentPositionToCalibrate.IsCalibrationAllowed = false;

                // The centre and size update must run before the next point is selected, because
                // it reads the type and position of the point just recorded.
                UpdateCurrentShapeCenterAndSize();
                SetNextPositionToCalibrate(false);

                SampleHolderCalibrationWizard sampleHolderCalibrationWizard = ParentWizard as SampleHolderCalibrationWizard;
                // With auto movement the stage is driven straight to the new current point; when
                // the sequence has ended the current point is null and nothing moves.
                if (sampleHolderCalibrationWizard.IsAutoStageMovementEnabled)
                {
                    MoveStageToCurrentShapePosition();
                }

                bool isCalibrationFinished = AreRequiredShapePositionsCalibrated();
                UpdateWizardStepCalibrationStatus(isCalibrationFinished);
            }
        }

        /// <summary>
        /// Selects the point after the current one, or the first point when forced or when no point
        /// is current, and unlocks it.
        /// </summary>
        private void SetNextPositionToCalibrate(bool forceInitialize)
        {
            ShapePosition nextShapePosition = null;

            TemplateCalibrationMethod calibrationMethod = (ParentWizard as SampleHolderCalibrationWizard).CalibrationMethod;
            bool isInitialization = ((currentPositionToCalibrate == null) || forceInitialize);

            switch (calibrationMethod)
            {
                case TemplateCalibrationMethod.SearchShapeCenterPoints:
                    {
                        // In centre-point mode Center is the only point, so once it has been
                        // recorded the next point is always null.
                        if (isInitialization)
                        {
                            nextShapePosition = CenterShapePosition;
                        }
                        break;
                    }
                case TemplateCalibrationMethod.SearchShapeEdges:
                case TemplateCalibrationMethod.SearchSingleShapeEdges:
                    {
                        if (isInitialization)
                        {
                            // In edge modes the sequence starts at Left if it is required and
                            // otherwise at Top, then runs Left, Top, Right, Bottom; after Bottom
                            // no case matches and the sequence ends.
                            nextShapePosition = (LeftShapePosition.IsCalibrationRequired ? LeftShapePosition : TopShapePosition);
                        }
                        else
                        {
                            switch (currentPositionToCalibrate.PositionType)
                            {
                                case ShapePositionType.Left:
                                    nextShapePosition = TopShapePosition;
                                    break;
                                case ShapePositionType.Top:
                                    nextShapePosition = RightShapePosition;
                                    break;
                                case ShapePositionType.Right:
                                    nextShapePosition = BottomShapePosition;
                                    break;
                            }
                        }
                        break;
                    }
            }

            // A point that is not required ends the sequence rather than being skipped. For the
            // upper right corner in edge search this gives Left, then Top, then Right, which is
            // not required, so the current point becomes null and the step is complete.
            if ((nextShapePosition != null) && !nextShapePosition.IsCalibrationRequired)
            {
                nextShapePosition = null;
            }

            CurrentPositionToCalibrate = nextShapePosition;

            if (CurrentPositionToCalibrate != null)
            {
                currentPositionToCalibrate.IsCalibrationAllowed = true;
            }
        }

        /// <summary>
        /// Walks the point order backwards from the current point to find the last recorded one,
        /// returning null when there is nothing to undo.
        /// </summary>
        private ShapePosition GetPreviousPositionToCalibrate()
        {
            ShapePosition lastShapePosition = null;

            TemplateCalibrationMethod calibrationMethod = (ParentWizard as SampleHolderCalibrationWizard).CalibrationMethod;

            switch (calibrationMethod)
            {
                case TemplateCalibrationMethod.SearchShapeCenterPoints:
                    {
                        lastShapePosition = CenterShapePosition;
                        break;
                    }

                case TemplateCalibrationMethod.SearchShapeEdges:
                case TemplateCalibrationMethod.SearchSingleShapeEdges:
                    {
                        // While a point is current, the previous one is its predecessor in Left,
                        // Top, Right, Bottom; when Left is current no case matches and null is
                        // returned.
                        if (CurrentPositionToCalibrate != null)
                        {
                            switch (CurrentPositionToCalibrate.PositionType)
                            {
                                case ShapePositionType.Top:
                                    lastShapePosition = LeftShapePosition;
                                    break;
                                case ShapePositionType.Right:
                                    lastShapePosition = TopShapePosition;
                                    break;
                                case ShapePositionType.Bottom:
                                    lastShapePosition = RightShapePosition;
                                    break;
                            }
                        }
                        else
                        {
                            // When no point is current the sequence has ended, so the previous
                            // point is the last one the corner uses: Bottom for the upper left,
                            // Top for the upper right and lower right, and none for the lower
                            // left.
                            if (calibrationMethod == TemplateCalibrationMethod.SearchShapeEdges)
                            {
                                switch (CornerToCalibrate)
                                {
                                    case MultiShapeTemplateCorner.UpperLeft:
                                        lastShapePosition = BottomShapePosition;
                                        break;
                                    case MultiShapeTemplateCorner.UpperRight:
                                        lastShapePosition = TopShapePosition;
                                        break;
                                    case MultiShapeTemplateCorner.LowerRight:
                                        lastShapePosition = TopShapePosition;
                                        break;
                                }
                            }
                            else
                            {
                                // Single-shape edge mode always ends on Bottom for the chosen
                                // corner.
                                lastShapePosition = BottomShapePosition;
                            }
                        }

                        break;
                    }
            }

            // A point that is not required was never recorded, so it cannot be undone; this also
            // covers steps for corners that need no points at all.
            if ((lastShapePosition != null) && !lastShapePosition.IsCalibrationRequired)
            {
                lastShapePosition = null;
            }

            return lastShapePosition;
        }

        /// <summary>
        /// Loads the corner's expected centre from the dimension object, first refilling the
        /// dimension from the template when this step begins a fresh chain of corners.
        /// </summary>
        private void SetCurrentShapeCenter()
        {
            SampleHolderCalibrationWizard sampleHolderCalibrationWizard = ParentWizard as SampleHolderCalibrationWizard;

            TemplateCalibrationMethod calibrationMethod = sampleHolderCalibrationWizard.CalibrationMethod;
            bool fillCurrentDimensionFromTemplate = true;

            if ((calibrationMethod == TemplateCalibrationMethod.SearchShapeCenterPoints)
                || (calibrationMethod == TemplateCalibrationMethod.SearchShapeEdges))
            {
                // In edge and centre-point search only the upper left step refills from the
                // template; later corners keep the centres projected by the steps before them.
                // Single-shape edge mode refills on every step.
                fillCurrentDimensionFromTemplate = (CornerToCalibrate == MultiShapeTemplateCorner.UpperLeft);
            }

            if (fillCurrentDimensionFromTemplate)
            {
                sampleHolderCalibrationWizard.FillCurrentShapesDimensionFromTemplate();
            }

            switch (CornerToCalibrate)
            {
                case MultiShapeTemplateCorner.UpperLeft:
                    {
                        currentShapeCenter = currentShapesDimension.UpperLeftShapeCenter;
                        break;
                    }
                case MultiShapeTemplateCorner.UpperRight:
                    {
                        currentShapeCenter = currentShapesDimension.UpperRightShapeCenter;
                        break;
                    }
                case MultiShapeTemplateCorner.LowerLeft:
                    {
                        currentShapeCenter = currentShapesDimension.LowerLeftShapeCenter;
                        break;
                    }
                case MultiShapeTemplateCorner.LowerRight:
                    {
                        currentShapeCenter = currentShapesDimension.LowerRightShapeCenter;
                        break;
                    }
            }
        }

        /// <summary>
        /// Projects this corner's measured centre onto the next corner, using the shape spacing
        /// from the dimension object; only the upper left and upper right corners project anything.
        /// </summary>
        private void UpdateCurrentShapesDimension()
        {
            double shapesDistanceX = currentShapesDimension.AllShapesDistanceX;
            double shapesDistanceY = currentShapesDimension.AllShapesDistanceY;

            switch (CornerToCalibrate)
            {
                case MultiShapeTemplateCorner.UpperLeft:
                    {
                        currentShapesDimension.UpperLeftShapeCenter = currentShapeCenter;
                        double x, y;

                        // The rotation is in degrees. With the upper left centre at (0, 0), an X
                        // spacing of 1000 and a rotation of 30, the upper right centre is
                        // predicted at about (866, 500); with a rotation of 0 it is (1000, 0).
                        if (currentShapesDimension.Rotation != 0)
                        {
                            double angle = currentShapesDimension.Rotation * (Math.PI / 180);
                            x = (currentShapesDimension.UpperLeftShapeCenter.X + (Math.Cos(angle) * shapesDistanceX));
                            y = (currentShapesDimension.UpperLeftShapeCenter.Y + (Math.Sin(angle) * shapesDistanceX));
                        }
                        else
                        {
                            x = (currentShapesDimension.UpperLeftShapeCenter.X + shapesDistanceX);
                            y = currentShapesDimension.UpperLeftShapeCenter.Y;
                        }

                        currentShapesDimension.UpperRightShapeCenter = new Point(x, y);
                        break;
                    }
                case MultiShapeTemplateCorner.UpperRight:
                    {
                        currentShapesDimension.UpperRightShapeCenter = currentShapeCenter;
                        double x, y;

                        // The rotation is measured again from the two recorded upper centres, not
                        // taken from the dimension object; when the upper right is not to the
                        // right of the upper left, the angle stays 0.
                        double actualShapesDistanceX = currentShapesDimension.UpperRightShapeCenter.X - currentShapesDimension.UpperLeftShapeCenter.X;
                        double actualShapesDistanceY = currentShapesDimension.UpperRightShapeCenter.Y - currentShapesDimension.UpperLeftShapeCenter.Y;
                        double angle = 0.0;

                        if (actualShapesDistanceX > 0)
                        {
                            angle = Math.Atan(actualShapesDistanceY / actualShapesDistanceX) * (180 / Math.PI);
                            // Angles under 0.001 degrees count as zero so that the straight-down
                            // branch is used.
                            if (Math.Abs(angle) < 0.001)
                            {
                                angle = 0;
                            }
                        }

                        // The Y spacing is stepped perpendicular to the upper edge. Upper left (0,
                        // 0) and upper right (1000, 10) give an angle of about 0.573 degrees, and
                        // a Y spacing of 800 puts the lower right at about (992.0, 809.96).
                        if (angle != 0)
                        {
                            double angleRad = angle * (Math.PI / 180);
                            x = (currentShapesDimension.UpperRightShapeCenter.X - (Math.Sin(angleRad) * shapesDistanceY));
                            y = (currentShapesDimension.UpperRightShapeCenter.Y + (Math.Cos(angleRad) * shapesDistanceY));
                        }
                        else
                        {
                            x = currentShapesDimension.UpperRightShapeCenter.X;
                            y = (currentShapesDimension.UpperRightShapeCenter.Y + shapesDistanceY);
                        }

                        currentShapesDimension.LowerRightShapeCenter = new Point(x, y);
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Pushes the current centre and size onto the undo stack, then refines them from the point
        /// just recorded according to the calibration method and corner.
        /// </summary>
        private void UpdateCurrentShapeCenterAndSize()
        {
            SaveLastShapeCenterAndSize();

            TemplateCalibrationMethod calibrationMethod = (ParentWizard as SampleHolderCalibrationWizard).CalibrationMethod;

            switch (calibrationMethod)
            {
                case TemplateCalibrationMethod.SearchShapeEdges:
                    {
                        switch (cornerToCalibrate)
                        {
                            case MultiShapeTemplateCorner.UpperLeft:
                                {
                                    UpdateCurrentShapeCenterAndSizeForAllEdgePositions(true);
                                    break;
                                }
                            case MultiShapeTemplateCorner.UpperRight:
                                {
                                    // For the upper right corner a Left point sets the centre half
                                    // a shape width to its right at its own height, and a Top
                                    // point moves the centre Y half a shape height below it; the
                                    // size is not changed.
                                    switch (currentPositionToCalibrate.PositionType)
                                    {
                                        case ShapePositionType.Right:
                                            // Returns before any update, but the snapshot pushed
                                            // above remains on the undo stack.
                                            return;
                                        case ShapePositionType.Left:
                                            currentShapeCenter.X = currentPositionToCalibrate.Position.X + currentShapesDimension.ShapeWidth * 0.5;
                                            currentShapeCenter.Y = currentPositionToCalibrate.Position.Y;
                                            break;
                                        case ShapePositionType.Top:
                                            currentShapeCenter.Y = currentPositionToCalibrate.Position.Y + currentShapesDimension.ShapeHeight * 0.5;
                                            break;
                                    }
                                    break;
                                }
                        }
                        break;
                    }

                case TemplateCalibrationMethod.SearchShapeCenterPoints:
                    {
                        // In centre-point mode the recorded point becomes the centre directly and
                        // the size is not changed.
                        currentShapeCenter.X = currentPositionToCalibrate.Position.X;
                        currentShapeCenter.Y = currentPositionToCalibrate.Position.Y;
                        break;
                    }

                case TemplateCalibrationMethod.SearchSingleShapeEdges:
                    {
                        // Single-shape edge mode uses the same edge rules as the upper left corner
                        // but skips the final update from all four points.
                        UpdateCurrentShapeCenterAndSizeForAllEdgePositions(false);
                        break;
                    }
            }
        }

        /// <summary>
        /// Refines the centre and, from the Right point on, the shape size, using the points
        /// recorded so far in the order Left, Top, Right, Bottom.
        /// </summary>
        private void UpdateCurrentShapeCenterAndSizeForAllEdgePositions(bool updateForBottomPosition)
        {
            double relX = currentPositionToCalibrate.Position.X;
            double relY = currentPositionToCalibrate.Position.Y;

            switch (currentPositionToCalibrate.PositionType)
            {
                case ShapePositionType.Left:
                    {
                        currentShapeCenter.X = relX + currentShapesDimension.ShapeWidth * 0.5;
                        currentShapeCenter.Y = relY;
                    }
                    break;

                case ShapePositionType.Top:
                    {
                        // The Top point only moves the centre when it lies above the current
                        // centre, that is, when its Y is smaller.
                        if (relY < currentShapeCenter.Y)
                        {
                            currentShapeCenter.Y = relY + currentShapesDimension.ShapeHeight * 0.5;
                        }
                    }
                    break;

                case ShapePositionType.Right:
                    {
                        // The Left to Right distance is used as the size in both directions. With
                        // Left at X 1000, Right at X 1300 and Top at Y 400, the size becomes 300
                        // by 300 and the centre (1150, 550); a distance of zero or less changes
                        // nothing.
                        double relDiameter = relX - LeftShapePosition.Position.X;

                        if (relDiameter > 0)
                        {
                            currentShapesDimension.ShapeWidth = relDiameter;
                            currentShapesDimension.ShapeHeight = relDiameter;

                            currentShapeCenter.X = relX - relDiameter * 0.5;
                            currentShapeCenter.Y = TopShapePosition.Position.Y + relDiameter * 0.5;
                        }
                    }
                    break;

                case ShapePositionType.Bottom:
                    {
                        if (updateForBottomPosition)
                        {
                            Point leftPosition = LeftShapePosition.Position;
                            Point rightPosition = RightShapePosition.Position;
                            Point topPosition = TopShapePosition.Position;
                            Point bottomPosition = BottomShapePosition.Position;

                            // When the wizard rejects the four points as inconsistent, the centre
                            // and size are left as they were after the Right point.
                            if (!SampleHolderCalibrationWizard.CheckValidPositionsForShape(leftPosition, rightPosition, topPosition, bottomPosition))
                            {
                                break;
                            }

                            // Rectangle templates take width and height from the edge spans and
                            // the centre from their midpoints; circle templates get the centre and
                            // radius from the wizard's fit, with the corner passed along, and use
                            // twice the radius as both width and height.
                            if (isRectangleShapesTemplate)
                            {
                                double leftX = LeftShapePosition.Position.X;
                                double rightX = RightShapePosition.Position.X;
                                double topY = TopShapePosition.Position.Y;
                                double bottomY = BottomShapePosition.Position.Y;

                                currentShapesDimension.ShapeWidth = rightX - leftX;
                                currentShapesDimension.ShapeHeight = bottomY - topY;

                                currentShapeCenter.X = leftX + currentShapesDimension.ShapeWidth * 0.5;
                                currentShapeCenter.Y = topY + currentShapesDimension.ShapeHeight * 0.5;
                            }
                            else
                            {
                                Tuple<Point, double> centerAndRadius = SampleHolderCalibrationWizard.GetCircleFromPositions(
                                                                            LeftShapePosition.Position,
                                                                            RightShapePosition.Position,
                                                                            TopShapePosition.Position,
                                                                            BottomShapePosition.Position,
                                                                            CornerToCalibrate);
                                currentShapeCenter.X = centerAndRadius.Item1.X;
                                currentShapeCenter.Y = centerAndRadius.Item1.Y;
                                currentShapesDimension.ShapeWidth = centerAndRadius.Item2 * 2;
                                currentShapesDimension.ShapeHeight = currentShapesDimension.ShapeWidth;
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Also starts a new, empty undo stack, so undo never reaches values from an earlier visit
        /// to this step.
        /// </summary>
        private void SaveOriginalShapeCenterAndSize()
        {
            originalShapeCenter = currentShapeCenter;
            originalShapeSize = new Size(currentShapesDimension.ShapeWidth, currentShapesDimension.ShapeHeight);
            savedShapeCenterAndSizeValues = new List<Tuple<Point, Size>>();
        }

        private void RestoreOriginalShapeCenterAndSize()
        {
            currentShapeCenter = originalShapeCenter;
            currentShapesDimension.ShapeWidth = originalShapeSize.Width;
            currentShapesDimension.ShapeHeight = originalShapeSize.Height;

            savedShapeCenterAndSizeValues = new List<Tuple<Point, Size>>();
        }

        /// <summary>
        /// Stores copies of the centre and size as they are before the new point is applied.
        /// </summary>
        private void SaveLastShapeCenterAndSize()
        {
            savedShapeCenterAndSizeValues.Add(new Tuple<Point, Size>(currentShapeCenter, new Size(currentShapesDimension.ShapeWidth, currentShapesDimension.ShapeHeight)));
        }

        /// <summary>
        /// Pops the most recent centre and size; when the stack is empty the current values are
        /// kept.
        /// </summary>
        private void RestoreLastShapeCenterAndSize()
        {
            int lastIndex = savedShapeCenterAndSizeValues.Count - 1;
            if (lastIndex >= 0)
            {
                Tuple<Point, Size> locationValues = savedShapeCenterAndSizeValues[lastIndex];
                savedShapeCenterAndSizeValues.RemoveAt(lastIndex);

                currentShapeCenter = locationValues.Item1;
                currentShapesDimension.ShapeWidth = locationValues.Item2.Width;
                currentShapesDimension.ShapeHeight = locationValues.Item2.Height;
            }
        }

        /// <summary>
        /// Next is enabled only once the step is finished, and Finish only when this is also the
        /// last corner step. Requires shapeCalibrationStatus to have been fetched by
        /// EnsureShapeCalibrationStatus.
        /// </summary>
        private void UpdateWizardStepCalibrationStatus(bool isCalibrationFinished)
        {
            CanMoveToNextStep = isCalibrationFinished;
            ParentWizard.IsFinishEnabled = isCalibrationFinished && IsLastEnabledMultiShapeStep();
            shapeCalibrationStatus.IsCalibrated = isCalibrationFinished;
        }

        /// <summary>
        /// Fetches the wizard's status object for this corner on the first call only and keeps it
        /// for the life of the step.
        /// </summary>
        private void EnsureShapeCalibrationStatus()
        {
            if (shapeCalibrationStatus == null)
            {
                SampleHolderCalibrationWizard sampleHolderCalibrationWizard = ParentWizard as SampleHolderCalibrationWizard;

                switch (CornerToCalibrate)
                {
                    case MultiShapeTemplateCorner.UpperLeft:
                        shapeCalibrationStatus = sampleHolderCalibrationWizard.UpperLeftShapeCalibrationStatus;
                        break;
                    case MultiShapeTemplateCorner.UpperRight:
                        shapeCalibrationStatus = sampleHolderCalibrationWizard.UpperRightShapeCalibrationStatus;
                        break;
                    case MultiShapeTemplateCorner.LowerLeft:
                        shapeCalibrationStatus = sampleHolderCalibrationWizard.LowerLeftShapeCalibrationStatus;
                        break;
                    case MultiShapeTemplateCorner.LowerRight:
                        shapeCalibrationStatus = sampleHolderCalibrationWizard.LowerRightShapeCalibrationStatus;
                        break;
                }
            }
        }

        /// <summary>
        /// Treats the step as last either when the base class says so or by the method's own corner
        /// order: the lower right corner ends edge and centre-point search, and the chosen single
        /// corner ends single-shape edge search.
        /// </summary>
        private bool IsLastEnabledMultiShapeStep()
        {
            if (IsLastEnabledStep)
            {
                return true;
            }

            SampleHolderCalibrationWizard sampleHolderCalibrationWizard = ParentWizard as SampleHolderCalibrationWizard;
            switch (sampleHolderCalibrationWizard.CalibrationMethod)
            {
                case TemplateCalibrationMethod.SearchShapeEdges:
                case TemplateCalibrationMethod.SearchShapeCenterPoints:
                    {
                        return (CornerToCalibrate == MultiShapeTemplateCorner.LowerRight);
                    }
                case TemplateCalibrationMethod.SearchSingleShapeEdges:
                    {
                        return (CornerToCalibrate == sampleHolderCalibrationWizard.SingleCornerToCalibrate);
                    }
                default:
                    return false;
            }
        }
    }
}
