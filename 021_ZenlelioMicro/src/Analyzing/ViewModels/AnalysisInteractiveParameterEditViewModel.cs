/*
 * Turns the user's chosen correction tool into viewer overlay settings, then applies the user's
 * shapes or clicks to the selected regions collection. Each tool property setter marks its tool in
 * a one-of-ten flag array and in the parameter's EditMethod. It also sets the viewer's operation
 * mode and shape category, and hooks or unhooks the mouse handler. Shape tools (draw, erase, cut,
 * merge, MergeL) act when the overlay reports NewGraphicElementDrawn, while click tools (remove,
 * fill hole, add hole) act in the mouse-down handler at the clicked pixel. Deactivate records the
 * current tool and Activate selects it again, so Viewer must be set before Activate runs.
 */
using System.Windows;

namespace Zenlelio.Micro.Analyzing.ViewModels
{
    using System;
    using System.Windows.Input;
    using System.Windows.Media;

    using Zenlelio.Micro.Analyzing.Regions;
    using Zenlelio.Micro.Analyzing.Parameters;
    using Zenlelio.Micro.Graphics;
    using CyriTix;
    using CyriTix.View;
    using Zenlelio.Micro.ViewModels;

    /// <summary>
    /// Relies on Viewer, SelectedRegions, SelectedRegionClass, RegionsCollection, ClassViewModel
    /// and AnalyzerData from the base view model; nearly every member dereferences Viewer.Overlay
    /// without a null check.
    /// </summary>
    public class AnalysisInteractiveParameterEditViewModel : AnalysisInteractiveParameterViewModel
    {
        /// <summary>
        /// One flag per EditMethod, indexed by the enum's integer value, so every EditMethod value
        /// must be below 10; SetEditMethod clears all flags before setting one, so at most one is
        /// ever true.
        /// </summary>
        private bool[] editMethodStates = new bool[10];

        private AnalysisInteractiveParameterEdit analysisInteractiveParameterEdit;

        private bool addInsideContent = false;
        private bool isInteractiveEditingEnabled = false;
        
        /// <summary>
        /// Only stored and returned through SegmentationImageOffset; the edits below take their
        /// offsets from AnalyzerData.Roi instead.
        /// </summary>
        private Point segmentationImageOffset;

        private bool enableGraphicSelection = false;
        private ViewOperationModes operationModePrev = ViewOperationModes.OverlayDraw;
        /// <summary>
        /// The view model's own copy of the keep-selection setting; Activate pushes it to the
        /// overlay and Deactivate resets it to true.
        /// </summary>
        private bool isShapeSelectionKept = true;
        /// <summary>
        /// Cleared just for the duration of the viewer's draw-mode switch inside the tool setters
        /// and set back to true right after.
        /// </summary>
        private bool allowNextNewShapeCategory = true;        
        /// <summary>
        /// Tool captured by Deactivate and replayed by Activate; None, like AddHole, makes Activate
        /// fall through to Draw.
        /// </summary>
        private EditMethod editMethodStatePrev = EditMethod.None;
        /// <summary>
        /// Last shape category chosen while each tool was active, indexed by the EditMethod integer
        /// value; entries stay null until set and become empty after Reset, and either value makes
        /// the tool setters let the viewer choose its own draw mode.
        /// </summary>
        private string[] nextNewShapeCategoryPrev = new string[10];

        public AnalysisInteractiveParameterEditViewModel()
        {
            this.operationModePrev = ViewOperationModes.OverlayDraw;
            this.isShapeSelectionKept = true;
        }
        
        public override ImageAnalysis2dView Viewer
        {
            get
            {   
                return this.viewer;
            }
            set
            {   
                if (this.Viewer != null)
                {
                    AnalysisInteractiveParameterEdit ap1 = this.AnalysisInteractiveParameterEdit;
                }

                this.viewer = value;

                if (this.Viewer != null)
                {
                    AnalysisInteractiveParameterEdit ap2 = this.AnalysisInteractiveParameterEdit;
                }
            }
        }

        public AnalysisInteractiveParameterEdit AnalysisInteractiveParameterEdit
        {
            get
            {
                // Yields null when the base parameter is missing or is of another type;
                // EditMethodState and RaisePropertyChanged check for that null.
                return this.AnalysisInteractiveParameter as AnalysisInteractiveParameterEdit;
            }

            set
            {
                this.analysisInteractiveParameterEdit = value;
            }
        }

        public Point SegmentationImageOffset
        {
            get
            {
                return this.segmentationImageOffset;
            }

            set
            {
                this.segmentationImageOffset = value;
            }
        }

        #region Properties: Edit Mode Enable Checkbox
        public bool IsInteractiveEditingEnabled
        {
            get
            {
                return this.isInteractiveEditingEnabled;
            }

            set
            {
                this.isInteractiveEditingEnabled = value;
                this.OnPropertyChanged("IsInteractiveEditingEnabled");
            }
        }

        /// <summary>
        /// When true, an edit tool stays armed after use, because DoEdit, AddRegion's caller and
        /// the mouse handler reassign the tool property from the overlay's IsShapeSelectionKept.
        /// </summary>
        public bool IsShapeSelectionKept
        {
            get 
            { 
                return this.isShapeSelectionKept; 
            }

            set 
            { 
                this.isShapeSelectionKept = value;
                this.OnPropertyChanged("IsShapeSelectionKept");
            }
        }
        #endregion

        #region Properties: Edit Modes
        public bool Draw 
        {
            get 
            { 
                return this.GetEditMethod(EditMethod.Draw); 
            }
            set
            {
                // Runs first so the flags, the parameter's EditMethod and the mouse hook are
                // updated before the viewer is reconfigured; with value false it leaves every flag
                // false.
                this.SetEditMethod(EditMethod.Draw, value);

                // Every tool setter resets new shapes to yellow, replacing any class colour
                // StartInteractive may have applied.
                this.Viewer.Overlay.NewElementColor = 
                    new SolidColorBrush(Colors.Yellow);
                
                if (value)
                {
                    // With no remembered category the viewer's own outline-drawing mode picks one;
                    // otherwise overlay mode is set and the category remembered for Draw is
                    // reapplied.
                    if (string.IsNullOrEmpty(this.GetNextNewShapeCategoryPrev(EditMethod.Draw)))
                    {
                        this.allowNextNewShapeCategory = false;
                        this.Viewer.SetModeDrawOverlayOutline();
                        this.allowNextNewShapeCategory = true;
                    }
                    else
                    {
                        this.Viewer.OperationMode = ViewOperationModes.OverlayDraw;
                        this.Viewer.Overlay.NextNewShapeCategory = 
                            this.GetNextNewShapeCategoryPrev(EditMethod.Draw);
                    }
                       
                    this.EditMethodState = EditMethod.Draw;
                }
                else
                {
                    // The keep-selection setting is read before SetModeSelect and written back
                    // after, so the mode switch leaves it as it was; the same pattern recurs
                    // throughout the class.
                    bool isKept = this.Viewer.Overlay.IsShapeSelectionKept;

                    this.Viewer.SetModeSelect();

                    this.Viewer.Overlay.IsShapeSelectionKept = isKept;
                    // Needed because SetEditMethod has just set EditMethodState to Draw even
                    // though the tool is being turned off.
                    this.EditMethodState = EditMethod.None;                    
                }

                // Draw, Erase and Merge let graphic selection follow the toggle; Cut, MergeL and
                // the click tools always clear it.
                this.EnableGraphicSelection = value;
            }
        }

        public bool Erase 
        {
            get 
            { 
                return this.GetEditMethod(EditMethod.Erase); 
            }

            set
            {
                this.SetEditMethod(EditMethod.Erase, value);

                this.Viewer.Overlay.NewElementColor = 
                    new SolidColorBrush(Colors.Yellow);
                
                if (value)
                {
                    if (string.IsNullOrEmpty(this.GetNextNewShapeCategoryPrev(EditMethod.Erase)))
                    {
                        this.allowNextNewShapeCategory = false;
                        // Puts the viewer into select mode, keeping the keep-selection flag,
                        // before outline drawing is switched on.
                        this.MakeSetOperationModeWithoutAnySpirenzienPossibleHack();
                        this.Viewer.SetModeDrawOverlayOutline();
                        this.allowNextNewShapeCategory = true;    
                    }

                    // hack
                    this.Viewer.Overlay.NextNewShapeCategory = 
                        this.GetNextNewShapeCategoryPrev(EditMethod.Erase);
                    // Unlike Draw, the remembered category is written whether or not one exists,
                    // and only then is overlay mode forced.
                    this.Viewer.OperationMode = ViewOperationModes.OverlayDraw;

                    this.EditMethodState = EditMethod.Erase;
                }
                else
                {
                    bool isKept = this.Viewer.Overlay.IsShapeSelectionKept;

                    this.Viewer.SetModeSelect();
                    
                    this.Viewer.Overlay.IsShapeSelectionKept = isKept;
                    this.EditMethodState = EditMethod.None;                    
                }

                this.EnableGraphicSelection = value;
            }
        }

        public bool Cut 
        {
            get 
            { 
                return this.GetEditMethod(EditMethod.Cut); 
            }

            set
            {
                this.SetEditMethod(EditMethod.Cut, value);

                this.Viewer.Overlay.NewElementColor = 
                    new SolidColorBrush(Colors.Yellow);
                
                if (value)
                {   
                    if (string.IsNullOrEmpty(this.GetNextNewShapeCategoryPrev(EditMethod.Cut)))
                    {
                        this.allowNextNewShapeCategory = false;
                        this.MakeSetOperationModeWithoutAnySpirenzienPossibleHack();
                        // Cut draws an open curve, which DoEdit widens with DilatePolyline rather
                        // than Dilate.
                        this.Viewer.SetModeDrawOverlayCurve();
                        this.allowNextNewShapeCategory = true;
                    }

                    // hack
                    this.Viewer.Overlay.NextNewShapeCategory = 
                        this.GetNextNewShapeCategoryPrev(EditMethod.Cut);
                    this.Viewer.OperationMode = ViewOperationModes.OverlayDraw;

                    this.EditMethodState = EditMethod.Cut;
                }
                else
                {
                    bool isKept = this.Viewer.Overlay.IsShapeSelectionKept;

                    this.Viewer.SetModeSelect();
                    
                    this.Viewer.Overlay.IsShapeSelectionKept = isKept;
                    this.EditMethodState = EditMethod.None;                    
                }

                this.EnableGraphicSelection = false;
            }
        }

        public bool Merge 
        {
            get 
            { 
                return this.GetEditMethod(EditMethod.Merge); 
            }

            set
            {
                this.SetEditMethod(EditMethod.Merge, value);

                this.Viewer.Overlay.NewElementColor = 
                    new SolidColorBrush(Colors.Yellow);
                
                if (value)
                {
                    if (string.IsNullOrEmpty(this.GetNextNewShapeCategoryPrev(EditMethod.Merge)))
                    {
                        this.allowNextNewShapeCategory = false;
                        this.MakeSetOperationModeWithoutAnySpirenzienPossibleHack();
                        this.Viewer.SetModeDrawOverlayOutline();
                        this.allowNextNewShapeCategory = true;
                    }
                    // Here overlay mode is set before the remembered category is written, the
                    // reverse of Erase and Cut.
                    this.Viewer.OperationMode = ViewOperationModes.OverlayDraw;
                    this.Viewer.Overlay.NextNewShapeCategory = 
                        this.GetNextNewShapeCategoryPrev(EditMethod.Merge);

                    this.EditMethodState = EditMethod.Merge;
                }
                else
                {
                    bool isKept = this.Viewer.Overlay.IsShapeSelectionKept;

                    this.Viewer.SetModeSelect();

                    this.Viewer.Overlay.IsShapeSelectionKept = isKept;
                    this.EditMethodState = EditMethod.None;                    
                }

                this.EnableGraphicSelection = value;
            }
        }

        public bool MergeL
        {
            get
            {
                return this.GetEditMethod(EditMethod.MergeL);
            }

            set
            {
                this.SetEditMethod(EditMethod.MergeL, value);

                this.Viewer.Overlay.NewElementColor =
                    new SolidColorBrush(Colors.Yellow);

                if (value)
                {
                    if (string.IsNullOrEmpty(this.GetNextNewShapeCategoryPrev(EditMethod.MergeL)))
                    {
                        this.allowNextNewShapeCategory = false;
                        this.MakeSetOperationModeWithoutAnySpirenzienPossibleHack();
                        // MergeL draws a curve like Cut, yet DoEdit merges it exactly as Merge,
                        // with a two-pixel Dilate.
                        this.Viewer.SetModeDrawOverlayCurve();
                        this.allowNextNewShapeCategory = true;
                    }
                    this.Viewer.OperationMode = ViewOperationModes.OverlayDraw;
                    this.Viewer.Overlay.NextNewShapeCategory =
                        this.GetNextNewShapeCategoryPrev(EditMethod.MergeL);

                    this.EditMethodState = EditMethod.MergeL;
                }
                else
                {
                    bool isKept = this.Viewer.Overlay.IsShapeSelectionKept;

                    this.Viewer.SetModeSelect();

                    this.Viewer.Overlay.IsShapeSelectionKept = isKept;
                    this.EditMethodState = EditMethod.None;
                }

                this.EnableGraphicSelection = false;
            }
        }

        public bool Remove 
        {
            get 
            { 
                return this.GetEditMethod(EditMethod.Remove); 
            }

            set
            {
                // Both turning the tool on and turning it off leave the viewer in select mode with
                // an empty category; the removal itself happens in Viewer_MouseDownInteractive
                // when the user clicks a region.
                this.SetEditMethod(EditMethod.Remove, value);
                bool isKept = this.Viewer.Overlay.IsShapeSelectionKept;
                this.Viewer.OperationMode = ViewOperationModes.Select;
                this.Viewer.Overlay.NextNewShapeCategory = string.Empty;
                this.Viewer.Overlay.IsShapeSelectionKept = isKept;
                this.EnableGraphicSelection = false;
            }
        }

        public bool AddHole 
        {
            get 
            { 
                return this.GetEditMethod(EditMethod.AddHole); 
            }

            set
            {
                // Unlike Remove and FillHole, this leaves the viewer's mode alone and instead sets
                // the new-element brush, stroke and sizing through StartInteractive; the hole is
                // added on the next click into empty space.
                this.SetEditMethod(EditMethod.AddHole, value);
                this.StartInteractive(EditMethod.AddHole);
                this.EnableGraphicSelection = false;
            }
        }

        public bool FillHole 
        {
            get 
            {
                return this.GetEditMethod(EditMethod.FillHole); 
            }

            set
            {
                // Same viewer setup as Remove; the hole under the next click is filled by
                // Viewer_MouseDownInteractive.
                this.SetEditMethod(EditMethod.FillHole, value);
                bool isKept = this.Viewer.Overlay.IsShapeSelectionKept;
                this.Viewer.OperationMode = ViewOperationModes.Select;
                this.Viewer.Overlay.NextNewShapeCategory = string.Empty;
                this.Viewer.Overlay.IsShapeSelectionKept = isKept;
                this.EnableGraphicSelection = false;
            }
        }
        #endregion

        #region Properties: Add Inside Content
        /// <summary>
        /// Passed as the last argument of Regions2dOperations.AddRegion when a drawn shape is added
        /// in Draw mode.
        /// </summary>
        public bool AddInsideContent
        {
            get
            {
                return this.addInsideContent;
            }

            set
            {
                this.addInsideContent = value;
                this.OnPropertyChanged("AddInsideContent");
                this.EnableGraphicSelection = false;
            }
        }
        #endregion

        #region Properties: Selected Region Class Name
        public string SelectedRegionClassName
        {
            get
            {
                var rc = this.SelectedRegionClass;
                // Null when no region class is selected.
                return (rc == null) ? null : rc.Name;
            }
        }

        public int SelectedRegionClassID
        {
            get
            {
                var rc = this.SelectedRegionClass;
                // Falls back to 0 when no region class is selected.
                return (rc == null) ? 0 : rc.ID;
            }
        }
        #endregion

        #region Properties: Allow Graphic Selection
        public bool EnableGraphicSelection 
        {
            get 
            { 
                return this.enableGraphicSelection; 
            }

            set
            {
                this.enableGraphicSelection = value;
                this.OnPropertyChanged("EnableGraphicSelection");
            }
        }
        #endregion

        /// <summary>
        /// The current tool lives on the parameter object rather than in this view model; reads
        /// give None and writes are dropped while that parameter is null.
        /// </summary>
        private EditMethod EditMethodState
        {
            get
            {
                return (this.AnalysisInteractiveParameterEdit == null) ? 
                    EditMethod.None : 
                    this.AnalysisInteractiveParameterEdit.EditMethod;
            }

            set
            {
                if (this.AnalysisInteractiveParameterEdit != null)
                {
                    this.AnalysisInteractiveParameterEdit.EditMethod = value;
                }
            }
        }

        /// <summary>
        /// Entries are null until the tool first records a category, or empty after Reset; both
        /// make the tool setters take the viewer's default draw mode.
        /// </summary>
        private string GetNextNewShapeCategoryPrev(EditMethod mode)
        {
            return this.nextNewShapeCategoryPrev[(int)mode];
        }

        private void SetNextNewShapeCategoryPrev(EditMethod mode, string category)
        {
            this.nextNewShapeCategoryPrev[(int)mode] = category;
        }

        #region AnalysisInteractiveParameterViewModel Members
        public override void Activate()
        {
            // Removing before adding keeps repeated Activate calls from subscribing the handler
            // twice.
            this.Viewer.Overlay.PropertyChanged -= 
                this.Overlay_PropertyChangedInteractive;

            this.Viewer.Overlay.PropertyChanged += 
                this.Overlay_PropertyChangedInteractive;

            // The mouse handler is detached here and reattached only by a tool setter through
            // SetEditMethod when a tool is switched on.
            this.Viewer.MouseDown -= 
                this.Viewer_MouseDownInteractive;

            this.GetNextNewShapeCategoryPrev(this.editMethodStatePrev);

            // Reselects the tool saved by Deactivate, running its full setter; Draw, AddHole and
            // None all end up in Draw.
            switch (this.editMethodStatePrev)
            {
                case EditMethod.Erase:
                    this.Erase = true;
                    break;

                case EditMethod.Cut:
                    this.Cut = true;
                    break;

                case EditMethod.Merge:
                    this.Merge = true;
                    break;
                case EditMethod.MergeL:
                    this.MergeL = true;
                    break;

                case EditMethod.Remove:
                    this.Remove = true;
                    break;

                case EditMethod.FillHole:
                    this.FillHole = true;
                    break;

                default:
                    this.Draw = true;
                    break;
            }

            // Comes last so the view model's keep-selection choice overrides whatever value the
            // tool setter left on the overlay.
            this.Viewer.Overlay.IsShapeSelectionKept = this.IsShapeSelectionKept;
        }

        public override void Deactivate()
        {
            this.Viewer.Overlay.PropertyChanged -= 
                this.Overlay_PropertyChangedInteractive;

            this.Viewer.MouseDown -= 
                this.Viewer_MouseDownInteractive;

            this.AnalyzerData.ImageAnalysisSetting.PropertyChanged -= this.Rcm_PropertyChanged;

            // Read before any reset so Activate can restore the same tool later.
            this.editMethodStatePrev = this.EditMethodState;
            this.operationModePrev = this.Viewer.OperationMode;
            this.IsShapeSelectionKept = true;
        }

        /// <summary>
        /// Empty categories send every tool setter to the viewer's default draw mode, and a saved
        /// tool of None makes the next Activate choose Draw.
        /// </summary>
        public override void Reset()
        {
            for (int i = 0; i < this.nextNewShapeCategoryPrev.Length; i++)
            {
                this.nextNewShapeCategoryPrev[i] = string.Empty;
            }

            this.editMethodStatePrev = EditMethod.None;
            this.EditMethodState = EditMethod.Draw;

            this.operationModePrev = ViewOperationModes.OverlayDraw;
            // Assigns the field directly, so unlike Deactivate no change notification is raised.
            this.isShapeSelectionKept = true;
        }

        /// <summary>
        /// Leaves the overlay's keep-selection setting unchanged across the switch to select mode.
        /// </summary>
        public void InteractiveSetSelect()
        {
            // keep stay overlay anyway
            bool isKept = this.Viewer.Overlay.IsShapeSelectionKept;

            this.Viewer.SetModeSelect();

            this.Viewer.Overlay.IsShapeSelectionKept = isKept;
        }

        /// <summary>
        /// Clears every region in the selected collection; with no collection or an empty one it
        /// returns early, pushing no undo and leaving the current tool as it is.
        /// </summary>
        public void InteractiveRemoveAll()
        {
            this.InteractiveSetSelect();

            Regions2d regsTarget = this.SelectedRegions;

            if (regsTarget == null)
            {
                return;
            }

            if (!(regsTarget.Count > 0))
            {
                // nothing in Regions -> nothing to remove
                return;
            }

            regsTarget.Clear();

            this.ShowRegions();

            // Clears every tool flag, unhooks the mouse handler and sets the parameter's
            // EditMethod to None.
            this.SetEditMethod(EditMethod.None, false);
            this.DeselectCursor();
            this.PushUndoInteractive();
        }

        /// <summary>
        /// Selects only the first element of the layer named "Regions", if that layer exists and
        /// has elements.
        /// </summary>
        private void DeselectCursor()
        {
            GraphicLayer layer = this.Viewer.Overlay.Layers.FindFirstLayer("Regions");

            if (layer != null && layer.Elements.Count > 0)
            {
                ShapeGraphics cursorShape = layer.Elements[0] as ShapeGraphics;
                this.Viewer.Overlay.SelectedElements.Clear();
                this.Viewer.Overlay.SelectedElements.Add(cursorShape);
            }
        }

        /// <summary>
        /// Converts the shapes on the active layer into regions, moves them into the target's image
        /// coordinates and combines them with the selected regions according to the tool, then
        /// records undo and clears the drawn shapes.
        /// </summary>
        private void DoEdit(EditMethod mode)
        {   
            GraphicLayer layer = this.Viewer.Overlay.ActiveLayer;

            Regions2d regsTarget = this.SelectedRegions;

            if (regsTarget == null)
            {
                return;
            }

            RegionClass rcEdit = this.SelectedRegionClass;

            GraphicElementCollection elements = this.Viewer.Overlay.ActiveLayer.Elements;

            Regions2d regsEdit = Regions2dOperations.CreateRegionsFromGraphics(elements);

            // Origin is the ROI's ImageOffset plus ImageOffsetW; for example, with offsets
            // (100,50) and (10,5), a shape drawn at (130,80) ends up at (20,25) in the target.
            double originX = this.AnalyzerData.Roi.ImageOffset.X + this.AnalyzerData.Roi.ImageOffsetW.X;
            double originY = this.AnalyzerData.Roi.ImageOffset.Y + this.AnalyzerData.Roi.ImageOffsetW.Y;

            // don't forget to translate the ROI back
            regsEdit.Translate(-originX, -originY);
            // Gives the edit regions the target's size so the two collections can be combined.
            regsEdit.SetImageSize(regsTarget.ImageWidth, regsTarget.ImageHeight);

            switch (mode)
            {
                case EditMethod.Erase:
                    {
                        // The stroke is widened by 2 before being subtracted, so the erased band
                        // is wider than the drawn line.
                        regsEdit = Regions2dOperations.Dilate(regsEdit, 2);
                        Regions2dOperations.Difference(regsTarget, regsEdit, false);
                        break;
                    }

                case EditMethod.Cut:
                    {
                        // The cut curve is an open polyline, so it is widened along its path
                        // before being subtracted, splitting any region it crosses.
                        regsEdit = Regions2dOperations.DilatePolyline(regsEdit, 2);
                        Regions2dOperations.Difference(regsTarget, regsEdit, false);
                        break;
                    }

                case EditMethod.Merge:
                    {
                        regsEdit = Regions2dOperations.Dilate(regsEdit, 2);
                        Regions2dOperations.Merge(regsTarget, regsEdit);
                        break;
                    }
                case EditMethod.MergeL:
                    {
                        regsEdit = Regions2dOperations.Dilate(regsEdit, 2);
                        Regions2dOperations.Merge(regsTarget, regsEdit);
                        break;
                    }
            }

            // Undo is pushed only after the target has changed; the shown regions are then
            // refreshed and the drawn shapes removed, so they are not converted again on the next
            // edit.
            this.PushUndoInteractive();
            this.ShowRegions();
            this.DeleteGraphics();

            // Re-runs the tool setter with the overlay's keep-selection flag: true keeps the tool
            // armed, false switches it off and returns the viewer to select mode.
            switch (mode)
            {
                case EditMethod.Erase:
                    this.Erase = this.Viewer.Overlay.IsShapeSelectionKept;
                    break;

                case EditMethod.Cut:
                    this.Cut = this.Viewer.Overlay.IsShapeSelectionKept;
                    break;

                case EditMethod.Merge:
                    this.Merge = this.Viewer.Overlay.IsShapeSelectionKept;
                    break;
                case EditMethod.MergeL:
                    this.MergeL = this.Viewer.Overlay.IsShapeSelectionKept;
                    break;
            }
        }

        private void Overlay_PropertyChangedInteractive(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any change of the overlay's keep-selection property resets the view model's copy to
            // true.
            if (e.PropertyName == "IsShapeSelectionKept")
            {
                this.IsShapeSelectionKept = true;
            }

            if (e.PropertyName == "NextNewShapeCategory")
            {   
                // In overlay mode the newly chosen category is remembered for the current tool,
                // and that tool's setter runs again to reapply the viewer setup.
                if (this.Viewer.OperationMode == ViewOperationModes.OverlayDraw)
                {
                    string nextCategory = this.Viewer.Overlay.NextNewShapeCategory;
                    switch (this.EditMethodState)
                    {
                        case EditMethod.Draw:
                            this.SetNextNewShapeCategoryPrev(EditMethod.Draw, nextCategory);
                            this.Draw = true;
                            break;

                        case EditMethod.Erase:
                            this.SetNextNewShapeCategoryPrev(EditMethod.Erase, nextCategory);
                            this.Erase = true;
                            break;

                        case EditMethod.Cut:
                            this.SetNextNewShapeCategoryPrev(EditMethod.Cut, nextCategory);
                            this.Cut = true;
                            break;

                        case EditMethod.Merge:
                            this.SetNextNewShapeCategoryPrev(EditMethod.Merge, nextCategory);
                            this.Merge = true;
                            break;
                        case EditMethod.MergeL:
                            this.SetNextNewShapeCategoryPrev(EditMethod.MergeL, nextCategory);
                            this.MergeL = true;
                            break;

                        case EditMethod.Remove:
                            this.Remove = true;
                            break;

                        case EditMethod.FillHole:
                            this.FillHole = true;
                            break;
                    }

                    this.IsShapeSelectionKept = true;
                }

                // Decides the tool state after the category change: shape tools stay active,
                // Remove and FillHole are switched off when the sender reports a non-null category
                // and otherwise return to select mode, and any other state clears all flags.
                switch (this.EditMethodState)
                {
                    case EditMethod.Draw:
                        break;

                    case EditMethod.Erase:
                    case EditMethod.Cut:
                    case EditMethod.Merge:
                    case EditMethod.MergeL:
                        break;

                    case EditMethod.Remove:
                    case EditMethod.FillHole:
                        
                        LayersViewModel lvm = sender as LayersViewModel;

                        string nextNewShapeCategory = lvm.NextNewShapeCategory;

                        if (nextNewShapeCategory != null)
                        {
                            // deactivate
                            this.ResetEditMethod();
                        }
                        else
                        {
                            bool isKept = this.Viewer.Overlay.IsShapeSelectionKept;

                            this.Viewer.SetModeSelect();

                            this.Viewer.Overlay.IsShapeSelectionKept = isKept;
                        }
                        break;

                    default:
                        this.ResetEditMethod();
                        break;
                }
            }

            if (e.PropertyName == "NewGraphicElementDrawn")
            {
                LayersViewModel lm = sender as LayersViewModel;

                // Ignores notifications not sent by a LayersViewModel, or sent when the drawn flag
                // is false.
                if (lm == null || !lm.NewGraphicElementDrawn)
                {
                    return;
                }

                GraphicLayer layer = this.Viewer.Overlay.ActiveLayer;

                Regions2d regsTarget = this.SelectedRegions;

                // With no target collection the drawn shapes are discarded so they are not reused
                // by a later edit.
                if (regsTarget == null)
                {
                    this.DeleteGraphics();
                    return;
                }

                ImageAccessor imageAccessor = this.Viewer.CurrentImageAccessor;

                // The target is sized to the current image before any region operation runs on it.
                regsTarget.SetImageSize(imageAccessor.Bounds.SizeX, 
                    imageAccessor.Bounds.SizeY);

                switch (this.EditMethodState)
                {
                    case EditMethod.Draw:
                        // Shapes are deleted even when AddRegion added nothing, and the
                        // keep-selection flag then decides whether Draw stays on.
                        this.AddRegion();
                        this.DeleteGraphics();
                        this.Draw = this.Viewer.Overlay.IsShapeSelectionKept;
                        break;

                    case EditMethod.Remove:
                    case EditMethod.FillHole:
                    // Click tools and None ignore drawn shapes; their work happens on mouse down.
                    case EditMethod.AddHole:
                    case EditMethod.None:
                        break;

                    case EditMethod.Erase:
                    case EditMethod.Cut:
                    case EditMethod.Merge:
                    case EditMethod.MergeL:
                        this.DoEdit(this.EditMethodState);
                        break;
                }
            }
        }

        private void ShowRegions()
        {
            this.ClassViewModel.ShowRegions();
        }

        /// <summary>
        /// Applies Remove, FillHole or AddHole at the clicked pixel; other tools, non-left clicks
        /// and overlay or drawing modes are ignored.
        /// </summary>
        private void Viewer_MouseDownInteractive(System.Windows.Point p, MouseButtonEventArgs e)
        {
            switch (this.EditMethodState)
            {
                case EditMethod.Remove:
                case EditMethod.FillHole:
                case EditMethod.AddHole:                    
                    break;

                default:
                    return;
            }

            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            switch (this.Viewer.OperationMode)
            {
                case ViewOperationModes.None:
                case ViewOperationModes.Select:
                case ViewOperationModes.Pan:

                    SubsetBounds bounds = this.Viewer.CurrentImageAccessor.Bounds;

                    // make viewSubsetBounds start at from upper left corner of view
                    var viewSubsetBounds = bounds.Clone();
                    // With the start moved to 0,0, only the accessor's size limits which click
                    // points are accepted.
                    viewSubsetBounds.StartX = 0;
                    viewSubsetBounds.StartY = 0;

                    if (!viewSubsetBounds.IntersectsWith(p))
                    {
                        return;
                    }

                    if (this.RegionsCollection.Count < 1)
                    {
                        // interactive editing requires that there is atleast 1 regions collection
                        return;
                    }

                    Regions2d regsTarget = this.SelectedRegions;

                    if (regsTarget == null)
                    {
                        return;
                    }

                    RegionClass rcEdit = this.SelectedRegionClass;

                    int x = (int)p.X;
                    int y = (int)p.Y;

                    if (this.Viewer == null)
                    {
                        return;
                    }

                    ImageAccessor imageAccessor = this.Viewer.CurrentImageAccessor;

                    regsTarget.SetImageSize(imageAccessor.Bounds.SizeX, 
                        imageAccessor.Bounds.SizeY);

                    // Only ImageOffset is subtracted here; for example, a click at (150,90) with
                    // an offset of (100,50) is tested at pixel (50,40).
                    x -= (int)this.AnalyzerData.Roi.ImageOffset.X;
                    y -= (int)this.AnalyzerData.Roi.ImageOffset.Y;

                    Region2d region = regsTarget.ItemAtXY(x, y);

                    // A click on empty space can only add or fill a hole, and a click on a region
                    // can only remove it; because the flags are exclusive, at most one of these
                    // branches acts.
                    if (region == null)
                    {
                        if (this.HasEditMethod(EditMethod.AddHole))
                        {
                            Region2d regSelected = regsTarget.AddHoleAtXY(x, y);

                            // A hole that is created gets the selected class's ID; when no class
                            // is selected, nothing is recorded for undo and the display is not
                            // refreshed.
                            if (regSelected != null && rcEdit != null)
                            {
                                regSelected.Class = rcEdit.ID;
                                
                                this.PushUndoInteractive();
                                regsTarget.RaiseCountChanged();
                                this.ShowRegions();
                            }

                            // Runs whether or not a hole was created, so the keep-selection flag
                            // alone decides whether AddHole stays armed.
                            this.AddHole = this.Viewer.Overlay.IsShapeSelectionKept;
                        }

                        if (this.HasEditMethod(EditMethod.FillHole))
                        {
                            bool isRemoved = regsTarget.RemoveHoleItemAtXY(x, y);

                            if (isRemoved)
                            {
                                this.PushUndoInteractive();
                                regsTarget.RaiseCountChanged();
                                this.ShowRegions();
                            }

                            this.FillHole = this.Viewer.Overlay.IsShapeSelectionKept;
                        }
                    }
                    else
                    {
                        if (this.HasEditMethod(EditMethod.Remove))
                        {
                            regsTarget.Remove(region);

                            this.PushUndoInteractive();
                            regsTarget.RaiseCountChanged();
                            this.ShowRegions();

                            // Remove stays armed for further clicks unless the overlay's
                            // keep-selection flag is false.
                            if (!this.Viewer.Overlay.IsShapeSelectionKept)
                            {
                                this.Remove = false;
                            }
                        }
                    }

                    break;
            }
        }

        private void Viewer_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "OperationMode" && 
                this.Viewer.OperationMode == ViewOperationModes.Select)
            {   
                int numElements = this.Viewer.Overlay.ActiveLayer.Elements.Count;

                if (numElements < 1)
                {
                    return;
                }

                GraphicElement lastShape = this.Viewer.Overlay.ActiveLayer.Elements[numElements - 1];

                Regions2d regsTarget = this.SelectedRegions;
            }
        }

        /// <summary>
        /// Adds the drawn shapes as regions of the selected class and pushes undo only when the add
        /// reports success.
        /// </summary>
        private void AddRegion()
        {
            GraphicElementCollection elements = this.Viewer.Overlay.ActiveLayer.Elements;

            Regions2d drawn = Regions2dOperations.CreateRegionsFromGraphics(elements);

            if (drawn.Count > 0)
            {
                // Only the ImageOffsetW part of the ROI offset is removed here, unlike DoEdit,
                // which removes both offsets.
                drawn.Translate(-this.AnalyzerData.Roi.ImageOffsetW.X, -this.AnalyzerData.Roi.ImageOffsetW.Y);

                Regions2d target = this.SelectedRegions;
                if (target != null)
                {
                    RegionClass rc = this.SelectedRegionClass;

                    target.SetImageSize(
                        this.Viewer.CurrentImageAccessor.Bounds.SizeX,
                        this.Viewer.CurrentImageAccessor.Bounds.SizeY);

                    bool added = Regions2dOperations.AddRegion(target, drawn, rc, this.AddInsideContent);

                    if (added)
                    {
                        this.PushUndoInteractive();

                        // After a successful add, the target collection is classified with the
                        // selected class's ID.
                        Regions2dOperations.Classify(target, rc.ID);

                        this.ShowRegions();
                    }
                }
            }
        }

        /// <summary>
        /// Takes the colour from the currently selected region class and falls back to yellow when
        /// none is selected.
        /// </summary>
        private Brush GetBrush(RegionClass rc)
        {
            System.Windows.Media.Color c = System.Windows.Media.Colors.Yellow;

            RegionClass val = this.SelectedRegionClass;

            if (val != null)
            {
                c = val.Color;
            }

            return new SolidColorBrush(c);
        }

        private void Rcm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Recolours new overlay elements whenever the analysis setting's selected region class
            // changes.
            if (e.PropertyName == "SelectedRegionClass")
            {
                RegionClass rc = this.SelectedRegionClass;
                this.Viewer.Overlay.NewElementColor = this.GetBrush(rc);
            }
        }

        private void StartInteractive(EditMethod editMethod)
        {   
            // Subscribes to the analysis setting so later class changes recolour new shapes;
            // removing first keeps a single subscription.
            this.AnalyzerData.ImageAnalysisSetting.PropertyChanged -= this.Rcm_PropertyChanged;
            this.AnalyzerData.ImageAnalysisSetting.PropertyChanged += this.Rcm_PropertyChanged;
            
            this.EditMethodState = editMethod;

            this.Viewer.Overlay.NewElementColor = this.GetBrush(null);
            // New elements get zero stroke thickness and no default size.
            this.Viewer.Overlay.StrokeThickness = 0;
            this.Viewer.Overlay.IsShapeDefaultSizeUsed = false;
        }

        private void DeleteGraphics()
        {
            // Removes every element of the active layer, since later conversions read all elements
            // on that layer.
            this.Viewer.Overlay.RemoveElements(
                this.Viewer.Overlay.ActiveLayer.Elements);
        }
        #endregion

        /// <summary>
        /// For example, SetEditMethod(Cut, true) clears all flags, sets the Cut flag, stores Cut as
        /// EditMethodState and attaches the mouse handler once; with flag false all flags end up
        /// false and the handler is detached.
        /// </summary>
        private void SetEditMethod(EditMethod editMethod, bool flag)
        {
            this.EditMethodState = editMethod;

            for (int i = 0; i < this.editMethodStates.Length; i++)
            {
                this.editMethodStates[i] = false;
            }

            this.editMethodStates[(int)editMethod] = flag;

            if (flag)
            {
                // Removing before adding keeps the handler from being attached twice when a tool
                // is re-armed.
                this.Viewer.MouseDown -= this.Viewer_MouseDownInteractive;
                this.Viewer.MouseDown += this.Viewer_MouseDownInteractive;
            }
            else
            {
                this.Viewer.MouseDown -= this.Viewer_MouseDownInteractive;
            }

            this.RefreshEditMethod();
        }

        /// <summary>
        /// Clears the flags and refreshes the bindings but leaves EditMethodState and the mouse
        /// hook untouched.
        /// </summary>
        private void ResetEditMethod()
        {
            for (int i = 0; i < this.editMethodStates.Length; i++)
            {
                this.editMethodStates[i] = false;
            }

            this.RefreshEditMethod();
        }

        private void RefreshEditMethod()
        {   // update on GUI
            // Raises a change for every tool property so each bound toggle rereads its state.
            this.OnPropertyChanged("Draw");
            this.OnPropertyChanged("Remove");
            this.OnPropertyChanged("Cut");
            this.OnPropertyChanged("Erase");
            this.OnPropertyChanged("Merge");
            this.OnPropertyChanged("MergeL");
            this.OnPropertyChanged("AddHole");
            this.OnPropertyChanged("FillHole");

            // trigger overall change of scheme (adapt GUI to parameter scheme, not other way around)
            this.RaisePropertyChanged();
        }

        private void RaisePropertyChanged()
        {
            if (this.AnalysisInteractiveParameterEdit != null)
            {
                // An empty property name signals that all of the parameter's properties changed.
                this.AnalysisInteractiveParameterEdit.RaisePropertyChanged("");
            }
        }

        private bool GetEditMethod(EditMethod editMethod)
        {   
            return this.editMethodStates[(int)editMethod];            
        }

        /// <summary>
        /// Same lookup as GetEditMethod; used by the mouse handler to pick the action.
        /// </summary>
        private bool HasEditMethod(EditMethod editMethod)
        {                       
            return this.editMethodStates[(int)editMethod];            
        }

        private void PushUndoInteractive() 
        { 
            // Undo recording is delegated to the class view model.
            this.ClassViewModel.PushUndoInteractive(); 
        }

        /// <summary>
        /// Switches the viewer to select mode while keeping its keep-selection flag, the same steps
        /// as InteractiveSetSelect.
        /// </summary>
        private void MakeSetOperationModeWithoutAnySpirenzienPossibleHack()
        {
            bool isKept = this.Viewer.Overlay.IsShapeSelectionKept;

            this.Viewer.SetModeSelect();
            this.Viewer.Overlay.IsShapeSelectionKept = isKept;
        }
    }
}
