/*
 * Exposes the tiles setup state to WPF bindings: shared coordinates and flags for the current
 * selection of single positions and support points, settings stored on SampleHolder, lazily
 * created stage, focus and objective changer devices, and enable flags for editing, import and
 * export actions. Multi-selection getters reduce the selection to one shared value or to a
 * sentinel (Double.Epsilon, or null for the check box), and the matching setters ignore that
 * sentinel, so a mixed selection is not overwritten by it. Setup-mode setters store the new mode
 * first, then push the derived flag to the selection template and replication view models, clean
 * up regions and reset the drawing overlay, and raise PropertyChanged last. Most setters do
 * nothing on an unchanged value, so notifications fire only on real changes. The Refresh commands
 * raise PropertyChanged on demand, so controls can re-read a value that a setter refused.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

using Zenlelio.Micro.Devices.Mtb;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    /// <summary>
    /// This is the view model for the tiles setup.
    /// </summary>
    public partial class TilesViewModel : SetupViewModelBase
    {
        #region Public data members (+ properties) ---------------------------

        /// <summary>
        /// Y shared by all selected single positions, compared with DoubleUtility.AreClose rather
        /// than exact equality; for Y values 10.0 and 12.0 the getter yields Double.Epsilon, which
        /// the setter ignores when the edit box writes it back, so both positions keep their own Y.
        /// </summary>
        public double SelectedSingleTileRegionsY
        {
            get
            {
                // A null or empty selection yields the same sentinel as a mixed one, so the view
                // cannot tell these two cases apart.
                if (this.selectedSingleTileRegions != null && this.selectedSingleTileRegions.Count > 0)
                {
                    // Suppose all selected single tile regions have the same y value:
                    double y = this.selectedSingleTileRegions[0].Y;

                    // Starts at index 1 because element 0 is the reference value; a single
                    // selected position returns its own Y without entering the loop.
                    for (int i = 1; i < this.selectedSingleTileRegions.Count; i++)
                    {
                        if (!Utilities.DoubleUtility.AreClose(this.selectedSingleTileRegions[i].Y, y))
                        {
                            // selected single tile region arrays do not have the same y values => return double.Epsilon as "no valid number" and display in the edit box an empty string:
                            return Double.Epsilon;
                        }
                    }

                    // All edit boxes have the same y values => return this value:
                    return y;
                }
                else
                {
                    return Double.Epsilon;
                }
            }

            set
            {
                // Any value other than Double.Epsilon is written to every selected position; with
                // an empty list the loop runs zero times and nothing changes.
                if (   this.selectedSingleTileRegions != null
                    && value != Double.Epsilon)
                {
                    foreach (SingleTileRegion singleTileRegion in this.selectedSingleTileRegions)
                    {
                        singleTileRegion.Y = value;
                    }
                }
            }
        }


        /// <summary>
        /// Same pattern as the Y property, applied to Z; three positions at Z 5.0, 5.0 and 5.0
        /// return 5.0, and entering 7.5 moves all three to 7.5.
        /// </summary>
        public double SelectedSingleTileRegionsZ
        {
            get
            {
                if (this.selectedSingleTileRegions != null && this.selectedSingleTileRegions.Count > 0)
                {
                    // Suppose all selected single tile regions have the same z value:
                    double z = this.selectedSingleTileRegions[0].Z;

                    for (int i = 1; i < this.selectedSingleTileRegions.Count; i++)
                    {
                        // The tolerant comparison treats Z values that differ only by rounding
                        // noise as one shared value.
                        if (!Utilities.DoubleUtility.AreClose(this.selectedSingleTileRegions[i].Z, z))
                        {
                            // selected single tile region arrays do not have the same z values => return double.Epsilon as "no valid number" and display in the edit box an empty string:
                            return Double.Epsilon;
                        }
                    }

                    // All edit boxes have the same z values => return this value:
                    return z;
                }
                else
                {
                    return Double.Epsilon;
                }
            }

            set
            {
                // The sentinel check keeps a mixed selection from being flattened to
                // Double.Epsilon when the binding pushes the displayed value back.
                if (   this.selectedSingleTileRegions != null
                    && value != Double.Epsilon)
                {
                    foreach (SingleTileRegion singleTileRegion in this.selectedSingleTileRegions)
                    {
                        singleTileRegion.Z = value;
                    }
                }
            }
        }


        /// <summary>
        /// Nullable so that a three-state check box can show a mixed selection; unlike the
        /// coordinate getters, an empty selection returns false rather than the undefined state.
        /// </summary>
        public bool? SelectedSingleTileRegionsIsUsedForAcquisition
        {
            get
            {
                if (this.selectedSingleTileRegions != null && this.selectedSingleTileRegions.Count > 0)
                {
                    // Suppose all selected single tile regions have the same booloean value of the IsUsedForAcquisition property:
                    bool isUsedForAcquisition = this.selectedSingleTileRegions[0].IsUsedForAcquisition;

                    for (int i = 1; i < this.selectedSingleTileRegions.Count; i++)
                    {
                        // Booleans are compared exactly, and the first mismatch ends the scan with
                        // null.
                        if (this.selectedSingleTileRegions[i].IsUsedForAcquisition != isUsedForAcquisition)
                        {
                            // selected single tile region arrays do not have the same values for the IsUsedForAcquisition property => return null as "no valid value" and display in the check box an undefined state:
                            return null;
                        }
                    }

                    // All selected single tile region arrays have the same values for the IsUsedForAcquisition property => return this value:
                    return isUsedForAcquisition;
                }
                else
                {
                    return false;
                }
            }

            set
            {
                // A null value, which comes from the check box's undefined state, changes nothing;
                // true or false is applied to every selected position.
                if (   this.selectedSingleTileRegions != null
                    && value.HasValue)
                {
                    foreach (SingleTileRegion singleTileRegion in this.selectedSingleTileRegions)
                    {
                        singleTileRegion.IsUsedForAcquisition = value.Value;
                    }
                }
            }
        }


        /// <summary>
        /// Support point counterpart of the single position coordinates: the X shared by all
        /// selected support points, or Double.Epsilon when they differ or none are selected.
        /// </summary>
        public double SelectedSupportPointsX
        {
            get
            {
                if (this.selectedSupportPoints != null && this.selectedSupportPoints.Count > 0)
                {
                    // Suppose all selected support points have the same x value:
                    double x = this.selectedSupportPoints[0].X;

                    for (int i = 1; i < this.selectedSupportPoints.Count; i++)
                    {
                        if (!Utilities.DoubleUtility.AreClose(this.selectedSupportPoints[i].X, x))
                        {
                            // Selected support points do not have the same x values => return double.Epsilon as "no valid number" and display in the edit box an empty string:
                            return Double.Epsilon;
                        }
                    }

                    // All edit boxes have the same x value => return this value:
                    return x;
                }
                else
                {
                    return Double.Epsilon;
                }
            }

            set
            {
                // Writes the same X to every selected support point; Double.Epsilon is treated as
                // no input and skipped.
                if (   this.selectedSupportPoints != null
                    && value != Double.Epsilon)
                {
                    foreach (SupportPoint supportPoint in this.selectedSupportPoints)
                    {
                        supportPoint.X = value;
                    }
                }
            }
        }


        /// <summary>
        /// Y of the selected support points, resolved the same way as X; points at Y 3.0 and 3.0
        /// give 3.0, while points at 3.0 and 4.0 give the sentinel.
        /// </summary>
        public double SelectedSupportPointsY
        {
            get
            {
                if (this.selectedSupportPoints != null && this.selectedSupportPoints.Count > 0)
                {
                    // Suppose all selected support points have the same y value:
                    double y = this.selectedSupportPoints[0].Y;

                    for (int i = 1; i < this.selectedSupportPoints.Count; i++)
                    {
                        if (!Utilities.DoubleUtility.AreClose(this.selectedSupportPoints[i].Y, y))
                        {
                            // Selected support points do not have the same y values => return double.Epsilon as "no valid number" and display in the edit box an empty string:
                            return Double.Epsilon;
                        }
                    }

                    // All edit boxes have the same y value => return this value:
                    return y;
                }
                else
                {
                    return Double.Epsilon;
                }
            }

            set
            {
                if (   this.selectedSupportPoints != null
                    && value != Double.Epsilon)
                {
                    foreach (SupportPoint supportPoint in this.selectedSupportPoints)
                    {
                        supportPoint.Y = value;
                    }
                }
            }
        }


        /// <summary>
        /// Z of the selected support points; with X and Y, this lets a single edit box move a whole
        /// group of points to the same height.
        /// </summary>
        public double SelectedSupportPointsZ
        {
            get
            {
                if (this.selectedSupportPoints != null && this.selectedSupportPoints.Count > 0)
                {
                    // Suppose all selected support points have the same z value:
                    double z = this.selectedSupportPoints[0].Z;

                    for (int i = 1; i < this.selectedSupportPoints.Count; i++)
                    {
                        if (!Utilities.DoubleUtility.AreClose(this.selectedSupportPoints[i].Z, z))
                        {
                            // Selected support points do not have the same z values => return double.Epsilon as "no valid number" and display in the edit box an empty string:
                            return Double.Epsilon;
                        }
                    }

                    // All edit boxes have the same z value => return this value:
                    return z;
                }
                else
                {
                    return Double.Epsilon;
                }
            }

            set
            {
                if (   this.selectedSupportPoints != null
                    && value != Double.Epsilon)
                {
                    foreach (SupportPoint supportPoint in this.selectedSupportPoints)
                    {
                        supportPoint.Z = value;
                    }
                }
            }
        }


        /// <summary>
        /// Returns the collection instance itself, so the view sees additions and removals
        /// directly; the template-shape Can properties below read the same field.
        /// </summary>
        public ObservableCollection<SampleHolderShape> SelectedTemplateShapes
        {
            get { return this.selectedTemplateShapes; }
        }


        /// <summary>
        /// The template is read and written directly on SampleHolder, and this wrapper raises no
        /// PropertyChanged of its own.
        /// </summary>
        public SampleHolderTemplate Template
        {
            get { return this.SampleHolder.Template; }

            set { this.SampleHolder.Template = value; }
        }

        
        /// <summary>
        /// The fill grade is forwarded to SampleHolder without a range check here;
        /// MinTemplateShapesFillGrade and MaxTemplateShapesFillGrade give the range a bound control
        /// can offer.
        /// </summary>
        public double TemplateShapesFillGrade
        {
            get { return this.SampleHolder.TemplateShapesFillGrade; }

            set { this.SampleHolder.TemplateShapesFillGrade = value; }
        }


        /// <summary>
        /// Read-only bounds that come straight from SampleHolder.
        /// </summary>
        public double MinTemplateShapesFillGrade
        {
            get { return this.SampleHolder.MinTemplateShapesFillGrade; }
        }


        public double MaxTemplateShapesFillGrade
        {
            get { return this.SampleHolder.MaxTemplateShapesFillGrade; }
        }


        /// <summary>
        /// Mirrors whether tile regions are set up from the sample carrier; only the
        /// TileRegionSetupMode setter writes it.
        /// </summary>
        public bool IsSampleCarrierTileRegionSetupMode
        {
            get { return this.isSampleCarrierTileRegionSetupMode; }

            private set
            {
                // Returns early on an equal value, so fill enabling and the replication check are
                // not re-run when nothing changed.
                if (this.isSampleCarrierTileRegionSetupMode != value)
                {
                    this.isSampleCarrierTileRegionSetupMode = value;

                    // The selection template view model may not exist yet, in which case only the
                    // flag and replication are updated; when it exists, its tile region fill is
                    // enabled exactly while this mode is on.
                    if (this.SelectionTemplateViewModel != null)
                    {
                        this.SelectionTemplateViewModel.IsTileRegionFillEnabled = this.IsSampleCarrierTileRegionSetupMode;
                    }

                    // Runs after the field is stored, so the replication check sees the new mode.
                    this.replicateRegionsViewModel.UpdateIsReplicationAllowed();

                    this.OnPropertyChanged("IsSampleCarrierTileRegionSetupMode");
                }
            }
        }


        /// <summary>
        /// Single position counterpart of the flag above; only the SingleTileRegionSetupMode setter
        /// writes it, and it drives the single tile region fill on the selection template.
        /// </summary>
        public bool IsSampleCarrierSingleTileRegionSetupMode
        {
            get { return this.isSampleCarrierSingleTileRegionSetupMode; }

            private set
            {
                if (this.isSampleCarrierSingleTileRegionSetupMode != value)
                {
                    this.isSampleCarrierSingleTileRegionSetupMode = value;

                    if (this.SelectionTemplateViewModel != null)
                    {
                        this.SelectionTemplateViewModel.IsSingleTileRegionFillEnabled = this.IsSampleCarrierSingleTileRegionSetupMode;
                    }

                    this.replicateRegionsViewModel.UpdateIsReplicationAllowed();

                    this.OnPropertyChanged("IsSampleCarrierSingleTileRegionSetupMode");
                }
            }
        }


        /// <summary>
        /// The stage travel options are stored on SampleHolder, and these properties only forward
        /// reads and writes.
        /// </summary>
        public bool UseBacklashCorrection
        {
            get { return this.SampleHolder.UseBacklashCorrection;  }

            set { this.SampleHolder.UseBacklashCorrection = value; }
        }


        public bool IsOptimizedTravelMovement
        {
            get { return this.SampleHolder.IsOptimizedTravelMovement; }

            set { this.SampleHolder.IsOptimizedTravelMovement = value; }
        }


        public bool UseStageContinualSpeed
        {
            get { return this.SampleHolder.UseStageContinualSpeed; }

            set { this.SampleHolder.UseStageContinualSpeed = value; }
        }


        /// <summary>
        /// Speed as stored on SampleHolder; MinStageContinualSpeed and MaxStageContinualSpeed below
        /// give its range as a fraction.
        /// </summary>
        public double StageContinualSpeed
        {
            get { return this.SampleHolder.StageContinualSpeed; }

            set { this.SampleHolder.StageContinualSpeed = value; }
        }


        /// <summary>
        /// Lower bound for the continual speed fraction, built from both axes: it divides the
        /// larger of the two minima by the smaller of the two maxima, which gives the tightest
        /// range that suits both axes.
        /// </summary>
        public double MinStageContinualSpeed
        {
            get
            {
                double min = 0.0;

                // Reading Stage here creates the stage and calls ConnectComplete on it if no stage
                // exists yet.
                if (   this.Stage.Configuration.ContinualSpeedUnitX != null
                    && this.Stage.Configuration.ContinualSpeedUnitY != null)
                {
                    double maxSpeed = Math.Min(this.Stage.Configuration.MaxContinualSpeedX, this.Stage.Configuration.MaxContinualSpeedY);
                    // A maximum of zero or less leaves min at 0.0, and the clamp below lifts that
                    // to 0.01.
                    if (maxSpeed > 0.0)
                    {
                        double minSpeed = Math.Max(this.Stage.Configuration.MinContinualSpeedX, this.Stage.Configuration.MinContinualSpeedY);
                        // With percent units, the minimum percent becomes a fraction;
                        // MinContinualSpeedX 5 and MinContinualSpeedY 10 give 10 / 100 = 0.1.
                        if (this.Stage.Configuration.ContinualSpeedUnitX == "%" && this.Stage.Configuration.ContinualSpeedUnitY == "%")
                        {
                            min = minSpeed / 100.0;
                        }
                        else
                        {
                            // With other units, the minimum is taken relative to the common
                            // maximum; a minimum of 2 and a maximum of 50 give 2 / 50 = 0.04.
                            min = minSpeed / maxSpeed;
                        }
                    }
                }

                // Set a minimum threshold to avoid a possible division by zero when we calculate a speed:
                min = Math.Max(0.01, min);

                return min;
            }
        }


        /// <summary>
        /// Upper bound for the continual speed fraction; it differs from 1.0 only when both axes
        /// use percent, where maxima of 100 and 80 give 80 / 100 = 0.8.
        /// </summary>
        public double MaxStageContinualSpeed
        {
            get
            {
                if (   this.Stage.Configuration.ContinualSpeedUnitX != null
                    && this.Stage.Configuration.ContinualSpeedUnitY != null)
                {
                    if (this.Stage.Configuration.ContinualSpeedUnitX == "%" && this.Stage.Configuration.ContinualSpeedUnitY == "%")
                    {
                        double maxSpeed = Math.Min(this.Stage.Configuration.MaxContinualSpeedX, this.Stage.Configuration.MaxContinualSpeedY);
                        return maxSpeed / 100.0;
                    }
                    else
                    {
                        // With absolute units, MinStageContinualSpeed is already expressed
                        // relative to the maximum, so full speed corresponds to 1.0.
                        return 1.0;
                    }
                }
                else
                {
                    // If either unit string is missing, the upper bound falls back to 1.0.
                    return 1.0;
                }
            }
        }


        /// <summary>
        /// Forwarded to SampleHolder like the other travel options.
        /// </summary>
        public bool MoveToLoadPositionBetweenShapes
        {
            get { return this.SampleHolder.MoveToLoadPositionBetweenShapes; }

            set { this.SampleHolder.MoveToLoadPositionBetweenShapes = value; }
        }


        /// <summary>
        /// This property defines whether the scenes for the tiles are split into separate files.
        /// </summary>
        public bool SplitScenesInSeparateFiles
        {
            get 
            { 
                return this.SampleHolder.SplitScenesInSeparateFiles;
            }
            
            set 
            { 
                this.SampleHolder.SplitScenesInSeparateFiles = value;
            }
        }


        /// <summary>
        /// The raw covering mode; AlignTilesToGlobalGrid below is a boolean view of the same value.
        /// </summary>
        public TilesCoveringMode TileRegionCoveringMode
        {
            get { return this.SampleHolder.TileRegionCoveringMode; }

            set { this.SampleHolder.TileRegionCoveringMode = value; }
        }


        /// <summary>
        /// True only for AlignToGlobalGrid; writing false always selects CompleteCovering, so any
        /// other covering mode set through TileRegionCoveringMode is replaced as soon as this
        /// property is written.
        /// </summary>
        public bool AlignTilesToGlobalGrid
        {
            get { return this.SampleHolder.TileRegionCoveringMode == TilesCoveringMode.AlignToGlobalGrid; }

            set { this.SampleHolder.TileRegionCoveringMode = value ? TilesCoveringMode.AlignToGlobalGrid : TilesCoveringMode.CompleteCovering; }
        }


        /// <summary>
        /// The online stitching and pyramid flags are kept on SampleHolder, and nothing here
        /// couples one to the other.
        /// </summary>
        public bool IsOnlineStitchingEnabled
        {
            get { return this.SampleHolder.IsOnlineStitchingEnabled; }

            set { this.SampleHolder.IsOnlineStitchingEnabled = value; }
        }


        public bool IsOnlinePyramidEnabled
        {
            get { return this.SampleHolder.IsOnlinePyramidEnabled; }

            set { this.SampleHolder.IsOnlinePyramidEnabled = value; }
        }


        /// <summary>
        /// Number of support point columns; it is never stored below 1.
        /// </summary>
        public int SupportPointColumns
        {
            get { return this.supportPointColumns; }

            set
            {
                if (this.supportPointColumns != value)
                {
                    int oldValue = this.supportPointColumns;
                    this.supportPointColumns = value;

                    // The value is clamped after assignment, and the notification compares the
                    // final value with the old one: starting from 3, setting 0 stores 1 and
                    // notifies; starting from 1, setting 0 stores 1 again and raises nothing.
                    if (this.supportPointColumns < 1)
                    {
                        this.supportPointColumns = 1;
                    }

                    if (this.supportPointColumns != oldValue)
                    {
                        this.OnPropertyChanged("SupportPointColumns");
                    }
                }
            }
        }


        /// <summary>
        /// Rows follow the same rule as columns: values below 1 become 1, and a notification fires
        /// only when the stored number actually changes.
        /// </summary>
        public int SupportPointRows
        {
            get { return this.supportPointRows; }

            set
            {
                if (this.supportPointRows != value)
                {
                    int oldValue = this.supportPointRows;
                    this.supportPointRows = value;

                    if (this.supportPointRows < 1)
                    {
                        this.supportPointRows = 1;
                    }

                    if (this.supportPointRows != oldValue)
                    {
                        this.OnPropertyChanged("SupportPointRows");
                    }
                }
            }
        }


        /// <summary>
        /// Created on first access, with ConnectComplete called once right after construction, and
        /// kept for the life of the view model, so later reads return the same instance.
        /// </summary>
        public Stage Stage
        {
            get
            {
                if (this.stage == null)
                {
                    this.stage = new Stage();
                    this.stage.ConnectComplete();
                }

                return this.stage;
            }
        }


        /// <summary>
        /// Created lazily in the same way as Stage, with ConnectComplete called only on first
        /// access.
        /// </summary>
        public Focus Focus
        {
            get
            {
                if (this.focus == null)
                {
                    this.focus = new Focus();
                    this.focus.ConnectComplete();
                }

                return this.focus;
            }
        }


        /// <summary>
        /// Created lazily in the same way as Stage and Focus.
        /// </summary>
        public ObjectiveChanger ObjectiveChanger
        {
            get
            {
                if (this.objectiveChanger == null)
                {
                    this.objectiveChanger = new ObjectiveChanger();
                    this.objectiveChanger.ConnectComplete();
                }

                return this.objectiveChanger;
            }
        }


        /// <summary>
        /// Most enable flags need a non-null, non-empty selection list; they are recomputed on
        /// every read and hold no state.
        /// </summary>
        public bool CanDeleteSelectedTileRegions
        {
            get { return this.selectedTileRegions != null && this.selectedTileRegions.Count > 0; }
        }


        /// <summary>
        /// Unprotecting is blocked while tile regions come from the sample carrier, even when
        /// regions are selected.
        /// </summary>
        public bool CanUnprotectSelectedTileRegions
        {
            get { return this.selectedTileRegions != null && this.selectedTileRegions.Count > 0 && !this.IsSampleCarrierTileRegionSetupMode; }
        }


        /// <summary>
        /// Checks all tile regions on SampleHolder rather than the selection, so it is enabled with
        /// nothing selected as long as one region exists and carrier mode is off.
        /// </summary>
        public bool CanUnprotectAllTileRegions
        {
            get { return this.SampleHolder.TileRegions.Count > 0 && !this.IsSampleCarrierTileRegionSetupMode; }
        }


        public bool CanActivateSelectedTileRegions
        {
            get { return this.selectedTileRegions != null && this.selectedTileRegions.Count > 0; }
        }


        public bool CanDeactivateSelectedTileRegions
        {
            get { return this.selectedTileRegions != null && this.selectedTileRegions.Count > 0; }
        }


        public bool CanDeleteSelectedSingleTileRegions
        {
            get { return this.selectedSingleTileRegions != null && this.selectedSingleTileRegions.Count > 0; }
        }


        public bool CanActivateSelectedSingleTileRegions
        {
            get { return this.selectedSingleTileRegions != null && this.selectedSingleTileRegions.Count > 0; }
        }


        public bool CanDeactivateSelectedSingleTileRegions
        {
            get { return this.selectedSingleTileRegions != null && this.selectedSingleTileRegions.Count > 0; }
        }


        public bool CanDeleteSelectedSingleTileRegionArrays
        {
            get { return this.selectedSingleTileRegionArrays != null && this.selectedSingleTileRegionArrays.Count > 0; }
        }


        /// <summary>
        /// Applies the same carrier-mode rule as for tile regions to single tile region arrays.
        /// </summary>
        public bool CanUnprotectSelectedSingleTileRegionArrays
        {
            get { return this.selectedSingleTileRegionArrays != null && this.selectedSingleTileRegionArrays.Count > 0 && !this.IsSampleCarrierSingleTileRegionSetupMode; }
        }


        public bool CanUnprotectAllSingleTileRegionArrays
        {
            get { return this.SampleHolder.SingleTileRegionArrays.Count > 0 && !this.IsSampleCarrierSingleTileRegionSetupMode; }
        }


        public bool CanActivateSelectedSingleTileRegionArrays
        {
            get { return this.selectedSingleTileRegionArrays != null && this.selectedSingleTileRegionArrays.Count > 0; }
        }


        public bool CanDeactivateSelectedSingleTileRegionArrays
        {
            get { return this.selectedSingleTileRegionArrays != null && this.selectedSingleTileRegionArrays.Count > 0; }
        }


        public bool CanDeleteSelectedSupportPoints
        {
            get { return this.selectedSupportPoints != null && this.selectedSupportPoints.Count > 0; }
        }


        /// <summary>
        /// Requires SingleSelectedTileRegion rather than a non-empty selection, unlike the bulk
        /// variant that follows.
        /// </summary>
        public bool CanDeleteAllSupportPointsFromSingleSelectedTileRegion
        {
            get { return this.SingleSelectedTileRegion != null; }
        }


        public bool CanDeleteAllSupportPointsFromSelectedTileRegions
        {
            get { return this.selectedTileRegions != null && this.selectedTileRegions.Count > 0; }
        }


        public bool CanDeleteAllSupportPointsFromAllTileRegions
        {
            // Enabled whenever SampleHolder holds at least one tile region, whatever is selected.
            get { return this.SampleHolder.TileRegions.Count > 0; }
        }


        /// <summary>
        /// Adding a support point needs a target region, which is taken from
        /// SingleSelectedTileRegion.
        /// </summary>
        public bool CanAddSupportPoint
        {
            get { return this.SingleSelectedTileRegion != null; }
        }


        public bool CanSetCurrentZForSelectedTileRegions
        {
            get { return this.selectedTileRegions != null && this.selectedTileRegions.Count > 0; }
        }


        public bool CanSetCurrentZForSelectedSupportPoints
        {
            get { return this.selectedSupportPoints != null && this.selectedSupportPoints.Count > 0; }
        }


        /// <summary>
        /// Setting X, Y and Z together needs exactly one selected support point, so two or more
        /// disable it; setting only Z works for any non-empty selection.
        /// </summary>
        public bool CanSetCurrentXYZForSelectedSupportPoint
        {
            get { return this.selectedSupportPoints != null && this.selectedSupportPoints.Count == 1; }
        }


        public bool CanSetCurrentZForSelectedSingleTileRegions
        {
            get { return this.selectedSingleTileRegions != null && this.selectedSingleTileRegions.Count > 0; }
        }


        /// <summary>
        /// Applies the same exactly-one rule to single positions.
        /// </summary>
        public bool CanSetCurrentXYZForSelectedSingleTileRegion
        {
            get { return this.selectedSingleTileRegions != null && this.selectedSingleTileRegions.Count == 1; }
        }


        public bool CanDistributeSupportPoints
        {
            get { return this.selectedTileRegions != null && this.selectedTileRegions.Count > 0; }
        }


        public bool CanDistributeSupportPointsIntoCenter
        {
            get { return this.selectedTileRegions != null && this.selectedTileRegions.Count > 0; }
        }


        /// <summary>
        /// Creating or removing regions and arrays from template shapes needs at least one selected
        /// template shape.
        /// </summary>
        public bool CanCreateTileRegionsForSelectedTemplateShapes
        {
            get { return this.selectedTemplateShapes != null && this.selectedTemplateShapes.Count > 0; }
        }


        public bool CanRemoveTileRegionsForSelectedTemplateShapes
        {
            get { return this.selectedTemplateShapes != null && this.selectedTemplateShapes.Count > 0; }
        }


        public bool CanCreateSingleTileRegionArraysForSelectedTemplateShapes
        {
            get { return this.selectedTemplateShapes != null && this.selectedTemplateShapes.Count > 0; }
        }


        public bool CanRemoveSingleTileRegionArraysForSelectedTemplateShapes
        {
            get { return this.selectedTemplateShapes != null && this.selectedTemplateShapes.Count > 0; }
        }


        /// <summary>
        /// Export checks the tiles license, then for a Setup, then whether the Setup is activated;
        /// a missing Setup gives false rather than an exception.
        /// </summary>
        public bool CanExportSampleHolder
        {
            get
            {
                if (!ZENLicensor.Instance.IsEnabledTiles)
                {
                    return false;
                }

                if (this.Setup == null)
                {
                    return false;
                }
                else
                {
                    return this.Setup.IsActivated;
                }
            }
        }


        /// <summary>
        /// Import uses the same three checks as export.
        /// </summary>
        public bool CanImportSampleHolder
        {
            get
            {
                if (!ZENLicensor.Instance.IsEnabledTiles)
                {
                    return false;
                }

                if (this.Setup == null)
                {
                    return false;
                }
                else
                {
                    return this.Setup.IsActivated;
                }
            }
        }


        /// <summary>
        /// Extracting also requires SampleHolder to hold a template.
        /// </summary>
        public bool CanExtractSampleHolderTemplate
        {
            get 
            {
                if (   !ZENLicensor.Instance.IsEnabledTiles
                    || this.Setup == null
                    || !this.Setup.IsActivated)
                {
                    return false;
                }
                else
                {
                    return this.SampleHolder.Template != null;
                }    
            }
        }


        /// <summary>
        /// Importing a preview image is further gated by IsTilesDefinitionOpen.
        /// </summary>
        public bool CanImportPreviewImage
        {
            get 
            {
                if (   !ZENLicensor.Instance.IsEnabledTiles
                    || this.Setup == null
                    || !this.Setup.IsActivated)
                {
                    return false;
                }
                else
                {
                    return this.IsTilesDefinitionOpen;
                }
            }
        }


        /// <summary>
        /// The replication flags are taken from replicateRegionsViewModel and fall back to false
        /// while it is null.
        /// </summary>
        public bool CanCopyPositionedRegionsForReplication
        {
            get
            {
                return this.replicateRegionsViewModel != null ? this.replicateRegionsViewModel.CanCopyPositionedRegionsForReplication() : false;
            }
        }


        public bool CanPasteReplicatedPositionedRegionsToSelected
        {
            get
            {
                return this.replicateRegionsViewModel != null ? this.replicateRegionsViewModel.CanPasteReplicatedPositionedRegionsToSelected() : false;
            }
        }


        public bool CanPasteReplicatedPositionedRegionsToAll
        {
            get
            {
                return this.replicateRegionsViewModel != null ? this.replicateRegionsViewModel.CanPasteReplicatedPositionedRegionsToAll() : false;
            }
        }


        /// <summary>
        /// Converting regions to positions needs a selection and is blocked while single positions
        /// come from the sample carrier.
        /// </summary>
        public bool CanConvertSelectedTileRegionsToPositions
        {
            get 
            { 
                return   this.selectedTileRegions != null 
                      && this.selectedTileRegions.Count > 0
                      && !this.isSampleCarrierSingleTileRegionSetupMode; 
            }
        }


        /// <summary>
        /// isHardwareInitialized is tested first, so before initialization the short circuit
        /// returns 0 without reading Stage, and no stage is created.
        /// </summary>
        public double ActualStagePositionX
        {
            get
            {
                if (!this.isHardwareInitialized || this.Stage == null)
                {
                    return 0;
                }

                return this.Stage.ActualPositionX;
            }
        }


        /// <summary>
        /// Uses the same guard for Y, so a caller cannot tell an uninitialized stage from a stage
        /// that is at position 0.
        /// </summary>
        public double ActualStagePositionY
        {
            get
            {
                if (!this.isHardwareInitialized || this.Stage == null)
                {
                    return 0;
                }

                return this.Stage.ActualPositionY;
            }
        }


        /// <summary>
        /// Only an actual change stores the value and raises PropertyChanged.
        /// </summary>
        public bool DeleteExistingPreviewImages
        {
            get
            {
                return this.deleteExistingPreviewImages;
            }
            set
            {
                if (this.deleteExistingPreviewImages != value)
                {
                    this.deleteExistingPreviewImages = value; 
                    this.OnPropertyChanged("DeleteExistingPreviewImages");
                }
            }
        }


        /// <summary>
        /// Image graphics are updated before PropertyChanged fires, so listeners already see
        /// graphics that use the new interpolation setting.
        /// </summary>
        public bool IsInterpolationEnabled
        {
            get { return this.isInterpolationEnabled; }

            set 
            {
                if (this.isInterpolationEnabled != value)
                {
                    this.isInterpolationEnabled = value;
                    this.UpdateInterpolationOfAllImageGraphics();

                    this.OnPropertyChanged("IsInterpolationEnabled");
                }
            }
        }    


        /// <summary>
        /// The setter is private, so only this class opens or closes the definition;
        /// CanImportPreviewImage depends on this value.
        /// </summary>
        public bool IsTilesDefinitionOpen
        {
            get { return this.isTilesDefinitionOpen; }

            private set
            {
                if (this.isTilesDefinitionOpen != value)
                {
                    this.isTilesDefinitionOpen = value;

                    this.OnPropertyChanged("IsTilesDefinitionOpen");
                }
            }
        }


        /// <summary>
        /// Columns are clamped to the range MinTileRegionColumns to MaxTileRegionColumns; a request
        /// below the minimum is stored as the minimum.
        /// </summary>
        public int PredefinedTileRegionColumns
        {
            get 
            { 
                return this.predefinedTileRegionColumns; 
            }

            set
            {
                if (this.predefinedTileRegionColumns != value)
                {
                    int oldValue = this.predefinedTileRegionColumns;
                    this.predefinedTileRegionColumns = value;

                    if (this.predefinedTileRegionColumns < MinTileRegionColumns)
                    {
                        this.predefinedTileRegionColumns = MinTileRegionColumns;
                    }

                    if (this.predefinedTileRegionColumns > MaxTileRegionColumns)
                    {
                        this.predefinedTileRegionColumns = MaxTileRegionColumns;
                    }

                    // Compared with the old value after clamping, so a request that clamps back to
                    // the current number skips both the width adaptation and the notification.
                    if (this.predefinedTileRegionColumns != oldValue)
                    {
                        this.AdaptPredefinedTileRegionWidthOrColumns();

                        this.OnPropertyChanged("PredefinedTileRegionColumns");
                    }
                }
            }
        }


        /// <summary>
        /// Rows are clamped the same way, but writes are ignored entirely while the contour type is
        /// Circle, and the row count then stays as it is.
        /// </summary>
        public int PredefinedTileRegionRows
        {
            get 
            { 
                return this.predefinedTileRegionRows; 
            }

            set
            {
                if (   this.predefinedTileRegionRows != value
                    && this.PredefinedTileRegionContourType != TilesContourType.Circle)
                {
                    int oldValue = this.predefinedTileRegionRows;
                    this.predefinedTileRegionRows = value;

                    if (this.predefinedTileRegionRows < MinTileRegionRows)
                    {
                        this.predefinedTileRegionRows = MinTileRegionRows;
                    }

                    if (this.predefinedTileRegionRows > MaxTileRegionRows)
                    {
                        this.predefinedTileRegionRows = MaxTileRegionRows;
                    }

                    if (this.predefinedTileRegionRows != oldValue)
                    {
                        // The height adaptation runs before the notification, so listeners see the
                        // result of AdaptPredefinedTileRegionHeightOrRows together with the new
                        // row count.
                        this.AdaptPredefinedTileRegionHeightOrRows();

                        this.OnPropertyChanged("PredefinedTileRegionRows");
                    }
                }
            }
        }


        /// <summary>
        /// Width and columns share AdaptPredefinedTileRegionWidthOrColumns; unlike columns, the
        /// width is not clamped here, and any different value is stored.
        /// </summary>
        public double PredefinedTileRegionWidth
        {
            get 
            { 
                return this.predefinedTileRegionWidth; 
            }

            set
            {
                if (this.predefinedTileRegionWidth != value)
                {
                    this.predefinedTileRegionWidth = value;

                    this.AdaptPredefinedTileRegionWidthOrColumns();

                    this.OnPropertyChanged("PredefinedTileRegionWidth");
                }
            }
        }


        /// <summary>
        /// Height is paired with rows through AdaptPredefinedTileRegionHeightOrRows in the same
        /// way.
        /// </summary>
        public double PredefinedTileRegionHeight
        {
            get 
            { 
                return this.predefinedTileRegionHeight; 
            }

            set
            {
                if (this.predefinedTileRegionHeight != value)
                {
                    this.predefinedTileRegionHeight = value;

                    this.AdaptPredefinedTileRegionHeightOrRows();

                    this.OnPropertyChanged("PredefinedTileRegionHeight");
                }
            }
        }


        public TilesContourType PredefinedTileRegionContourType
        {
            get
            {
                return this.predefinedTileRegionContourType;
            }

            set
            {
                if (this.predefinedTileRegionContourType != value)
                {
                    this.predefinedTileRegionContourType = value;

                    // The overlay command is replaced only while the predefined tile region is the
                    // active drawing element; otherwise the new contour is only stored.
                    if (this.CurrentDrawingElement == TilesDrawingElement.PredefinedTileRegion)
                    {
                        this.SetOverlayCommandForPredefinedTileRegionContourType();
                    }

                    this.OnPropertyChanged("PredefinedTileRegionContourType");
                }
            }
        }

        public PredefinedTileRegionDefinitionMode PredefinedTileRegionDefinitionMode
        {
            get
            {
                return this.predefinedTileRegionDefinitionMode;
            }

            set
            {
                if (this.predefinedTileRegionDefinitionMode != value)
                {
                    this.predefinedTileRegionDefinitionMode = value;
                    this.OnPropertyChanged("PredefinedTileRegionDefinitionMode");
                }
            }
        }


        /// <summary>
        /// Warning and details have private setters and compare strings by value, so setting the
        /// same text again raises nothing.
        /// </summary>
        public string InvalidSettingsWarning
        {
            get 
            { 
                return this.invalidSettingsWarning; 
            }

            private set
            {
                if (this.invalidSettingsWarning != value)
                {
                    this.invalidSettingsWarning = value;
                    this.OnPropertyChanged("InvalidSettingsWarning");
                }
            }
        }


        public string InvalidSettingsDetails
        {
            get 
            { 
                return this.invalidSettingsDetails; 
            }

            private set
            {
                if (this.invalidSettingsDetails != value)
                {
                    this.invalidSettingsDetails = value;
                    this.OnPropertyChanged("InvalidSettingsDetails");
                }
            }
        }


        /// <summary>
        /// Stored in the static AcquisitionOptions, so the value is shared by all instances, and
        /// this property raises no PropertyChanged.
        /// </summary>
        public bool ShowTilesAdvancedSetupInfoTitle
        {
            get 
            { 
                return AcquisitionOptions.ShowTilesAdvancedSetupInfoTitle; 
            }

            set 
            { 
                AcquisitionOptions.ShowTilesAdvancedSetupInfoTitle = value; 
            }
        }


        /// <summary>
        /// A switch to SampleCarrier is accepted only if AllowSampleCarrierTileRegionSetupMode
        /// returns true; a refused value leaves the field untouched and raises nothing, and
        /// RefreshTileRegionSetupModeCommand can then make bindings read the stored mode again.
        /// </summary>
        public TileRegionSetupMode TileRegionSetupMode
        {
            get { return this.tileRegionSetupMode; }

            set
            {
                if (this.tileRegionSetupMode != value)
                {
                    if (   value != TileRegionSetupMode.SampleCarrier
                        || this.AllowSampleCarrierTileRegionSetupMode())
                    {
                        this.tileRegionSetupMode = value;

                        // Updated before the cleanup below, so the selection template and
                        // replication state already reflect the new mode.
                        this.IsSampleCarrierTileRegionSetupMode = this.tileRegionSetupMode == TileRegionSetupMode.SampleCarrier;

                        if (this.IsSampleCarrierTileRegionSetupMode)
                        {
                            // Entering carrier mode drops unprotected regions, turns off constant
                            // tiles and anchors regions at the top left; leaving the mode undoes
                            // none of these changes.
                            this.RemoveUnprotectedTileRegions();
                            this.IsConstantTiles = false;
                            this.TileRegionAnchorMode = TilesAnchorMode.TopLeft;
                            this.ShowSampleCarrierSelectionTab();
                        }

                        // Any drawing in progress is reset on every accepted mode change, in
                        // either direction.
                        if (this.CurrentDrawingElement != TilesDrawingElement.None)
                        {
                            this.ResetOverlayContour();
                        }

                        this.OnPropertyChanged("TileRegionSetupMode");
                    }
                }
            }
        }    


        /// <summary>
        /// Single position mode follows the same accept-or-ignore rule, using
        /// AllowSampleCarrierSingleTileRegionSetupMode.
        /// </summary>
        public SingleTileRegionSetupMode SingleTileRegionSetupMode
        {
            get { return this.singleTileRegionSetupMode; }

            set
            {
                if (this.singleTileRegionSetupMode != value)
                {
                    if (   value != SingleTileRegionSetupMode.SampleCarrier 
                        || this.AllowSampleCarrierSingleTileRegionSetupMode())
                    {
                        this.singleTileRegionSetupMode = value;

                        this.IsSampleCarrierSingleTileRegionSetupMode = this.singleTileRegionSetupMode == SingleTileRegionSetupMode.SampleCarrier;

                        if (this.IsSampleCarrierSingleTileRegionSetupMode)
                        {
                            // Entering carrier mode removes unprotected arrays and all single
                            // positions with their graphics, then shows the carrier tab and turns
                            // on array display.
                            this.RemoveUnprotectedSingleTileRegionArrays();
                            this.RemoveAllSingleTileRegionsAndGraphics();
                            this.ShowSampleCarrierSelectionTab();
                            this.AreSingleTileRegionArraysDisplayed = true;
                        }

                        if (this.CurrentDrawingElement != TilesDrawingElement.None)
                        {
                            this.ResetOverlayContour();
                        }

                        this.OnPropertyChanged("SingleTileRegionSetupMode");
                    }
                }
            }
        }            


        /// <summary>
        /// Each command is created on first read and cached, so the view always gets the same
        /// instance; this one only re-raises PropertyChanged for ScanMode.
        /// </summary>
        public ICommand RefreshScanModeCommand
        {
            get
            {
                if (this.refreshScanModeCommand == null)
                {
                    this.refreshScanModeCommand = new RelayCommand(
                        (o) =>
                        {
                            this.OnPropertyChanged("ScanMode");
                        }
                    );
                }
                return this.refreshScanModeCommand;
            }
        }


        /// <summary>
        /// The command that will be executed for refreshing the tile region anchor mode.
        /// </summary>
        public ICommand RefreshTileRegionAnchorModeCommand
        {
            get
            {
                if (this.refreshTileRegionAnchorModeCommand == null)
                {
                    this.refreshTileRegionAnchorModeCommand = new RelayCommand(
                        (o) =>
                        {
                            this.OnPropertyChanged("TileRegionAnchorMode");
                        }
                    );
                }
                return this.refreshTileRegionAnchorModeCommand;
            }
        }


        /// <summary>
        /// The command that will be executed for refreshing the predefined tile region definition mode.
        /// </summary>
        public ICommand RefreshPredefinedTileRegionDefinitionModeCommand
        {
            get
            {
                if (this.refreshPredefinedTileRegionDefinitionModeCommand == null)
                {
                    this.refreshPredefinedTileRegionDefinitionModeCommand = new RelayCommand(
                        (o) =>
                        {
                            this.OnPropertyChanged("PredefinedTileRegionDefinitionMode");
                        }
                    );
                }
                return this.refreshPredefinedTileRegionDefinitionModeCommand;
            }
        }


        /// <summary>
        /// The command that will be executed for refreshing the tile region setup mode.
        /// </summary>
        public ICommand RefreshTileRegionSetupModeCommand
        {
            get
            {
                if (this.refreshTileRegionSetupModeCommand == null)
                {
                    this.refreshTileRegionSetupModeCommand = new RelayCommand(
                        (o) =>
                        {
                            this.OnPropertyChanged("TileRegionSetupMode");
                        }
                    );
                }
                return this.refreshTileRegionSetupModeCommand;
            }
        }


        /// <summary>
        /// The command that will be executed for refreshing the single tile region setup mode.
        /// </summary>
        public ICommand RefreshSingleTileRegionSetupModeCommand
        {
            get
            {
                if (this.refreshSingleTileRegionSetupModeCommand == null)
                {
                    this.refreshSingleTileRegionSetupModeCommand = new RelayCommand(
                        (o) =>
                        {
                            this.OnPropertyChanged("SingleTileRegionSetupMode");
                        }
                    );
                }
                return this.refreshSingleTileRegionSetupModeCommand;
            }
        }


        /// <summary>
        /// Raises the change on ArrayDistributionInfo rather than on this class, because the Mode
        /// property lives on that object.
        /// </summary>
        public ICommand RefreshArrayDistributionModeCommand
        {
            get
            {
                if (this.refreshArrayDistributionModeCommand == null)
                {
                    this.refreshArrayDistributionModeCommand = new RelayCommand(
                        (o) =>
                        {
                            this.ArrayDistributionInfo.RaisePropertyChanged("Mode");
                        }
                    );
                }
                return this.refreshArrayDistributionModeCommand;
            }
        }


        /// <summary>
        /// Only the execute action is passed to RelayCommand, and it runs CalculateTilePositions
        /// directly.
        /// </summary>
        public ICommand CalculateTilePositionsCommand
        {
            get
            {
                if (this.calculateTilePositionsCommand == null)
                {
                    this.calculateTilePositionsCommand = new RelayCommand(
                        (o) =>
                        {
                            this.CalculateTilePositions();
                        }
                    );
                }
                return this.calculateTilePositionsCommand;
            }
        }


        /// <summary>
        /// Cached like the other commands; executing it calls LogFocusSurfaceInfoAsTable.
        /// </summary>
        public ICommand LogFocusSurfaceInfoAsTableCommand
        {
            get
            {
                if (this.logFocusSurfaceInfoAsTableCommand == null)
                {
                    this.logFocusSurfaceInfoAsTableCommand = new RelayCommand(
                        (o) =>
                        {
                            this.LogFocusSurfaceInfoAsTable();
                        }
                    );
                }
                return this.logFocusSurfaceInfoAsTableCommand;
            }
        }
        #endregion
    }
}
