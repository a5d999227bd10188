/*
 * Turns overlay commands for one LayersViewModel into edits of its layers and selection. Most
 * edits build a command object, execute it and, when the view model allows undo/redo, push it onto
 * a history that Undo and Redo step through. Drawing-tool methods only set the category of the
 * next shape, while editing methods read the current selection and active layer. CopyROI starts
 * asynchronous subset copies, and their completion handler builds the new image, copies the
 * overlapping graphics and publishes the result for Paste. Bleach regions, graphics and grids are
 * written to and read from .cz files in the local resources graphics folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Reflection;
using System.IO;
using Microsoft.Win32;

using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.View;
using CyriTix.ViewModels;
using Zenlelio.Micro.Document;
using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Resources;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Processing.Reflection;

namespace Zenlelio.Micro.ViewModels
{
    public class OverlayCommand
    {
        /// <summary>
        /// Held weakly so this object does not keep the view model alive. Once the view model is
        /// collected, Overlay returns null. Only the methods that test Overlay first then do
        /// nothing; most others use Overlay directly and are meant to run while the view model
        /// exists.
        /// </summary>
        private WeakReference overlayReference;
        /// <summary>
        /// Created once in the constructor. Every undoable operation here adds its already executed
        /// command to it, and Undo and Redo work on it.
        /// </summary>
        private UnRedoCommands commandsHistory;

        #region // Public interface.

        public OverlayCommand(LayersViewModel overlay)
        {
            this.overlayReference = new WeakReference(overlay);
            this.commandsHistory = new UnRedoCommands();
        }

        /// <summary>
        /// Reads the target of the weak reference, which is null after collection. Setting the same
        /// instance again keeps the existing weak reference.
        /// </summary>
        public LayersViewModel Overlay
        {
            get
            {
                if (this.overlayReference != null)
                    return overlayReference.Target as LayersViewModel;

                return null;
            }

            set
            {
                if (this.Overlay != value)
                    this.overlayReference = new WeakReference(value);
            }
        }

        public string NextNewShapeCategory
        {
            get { return this.Overlay.NextNewShapeCategory;}
        }

        public UnRedoCommands CommandsHistory
        {
            get { return this.commandsHistory;}
        }

        /// <summary>
        /// True when at least one selected element lies in a layer that has neither the CanCopy nor
        /// the ReadOnly flag set, as tested by CanOperateOnElements. False when the view model is
        /// gone.
        /// </summary>
        public bool CanCopy()
        {
            if (this.Overlay != null)
            {
                GraphicLayerFlags layerFlags = GraphicLayerFlags.CanCopy | GraphicLayerFlags.ReadOnly;

                return this.CanOperateOnElements(this.Overlay.SelectedElements, layerFlags);
            }

            return false;
        }

        /// <summary>
        /// Cut is enabled exactly when copy is; the CanDelete layer flag is tested separately by
        /// CanDelete.
        /// </summary>
        public bool CanCut()
        {
            return CanCopy();
        }

        /// <summary>
        /// True when some selected element's host layer lacks the CanDelete flag.
        /// </summary>
        public bool CanDelete()
        {
            if (this.Overlay != null)
            {
                GraphicLayerFlags layerFlags = GraphicLayerFlags.CanDelete;

                return this.CanOperateOnElements(this.Overlay.SelectedElements, layerFlags);
            }

            return false;
        }

        /// <summary>
        /// Adds a view-model switch to the CanDelete test: background ROI definition must be
        /// enabled, and some selected element must sit in a layer without the CanDelete flag.
        /// </summary>
        public bool CanUseAsBackgroundROI()
        {
            if (this.Overlay != null)
            {
                GraphicLayerFlags layerFlags = GraphicLayerFlags.CanDelete;

                return this.Overlay.IsBackgroundRoiDefinitionEnabled && this.CanOperateOnElements(this.Overlay.SelectedElements, layerFlags);
            }

            return false;
        }

        /// <summary>
        /// Returns true at the first element whose host layer has none of the bits in
        /// hostLayerFlags. Elements with no host layer are skipped, and a null or empty collection
        /// gives false. Example: with CanCopy | ReadOnly, an element on a layer flagged ReadOnly
        /// fails, while one on a layer with no flags passes and ends the loop.
        /// </summary>
        public bool CanOperateOnElements(GraphicElementCollection elements, GraphicLayerFlags hostLayerFlags)
        {
            if (elements != null)
            {
                foreach (GraphicElement element in elements)
                {
                    GraphicLayer layer = this.Overlay.GetHostLayer(element);

                    if (layer != null && ((layer.LayerFlags & hostLayerFlags) == 0))
                        return true;
                }
            }

            return false;
        }
        #endregion

        #region // Methods that call RelayCommand methods.

        /// <summary>
        /// Clearing the next shape category switches from drawing new shapes back to selecting
        /// existing ones.
        /// </summary>
        public void SetModeDrawOverlaySelect()
        {
            if (this.Overlay != null)
            {
                this.Overlay.NextNewShapeCategory = null;
            }
        }

        /// <summary>
        /// Puts the view into combined draw and edit mode and turns on point editing for each
        /// selected element that supports it. The selection is then replaced by just those
        /// elements, so shapes that cannot be point-edited drop out of it.
        /// </summary>
        public void StartEditPoints()
        {
            if (this.Overlay != null)
            {
                this.Overlay.View.OperationMode = ViewOperationModes.Draw | ViewOperationModes.Edit;
                GraphicElementCollection renderElements = new GraphicElementCollection();

                foreach (GraphicElement element in this.Overlay.SelectedElements)
                {
                    if (element.SupportEditPointsMode())
                    {
                        element.SetEditPointsMode(true);
                        element.SetModified();
                        renderElements.Add(element);
                    }
                }

                this.Overlay.SelectedElements = renderElements;
                // Raised explicitly because the elements in the selection changed mode, not only
                // the collection.
                this.Overlay.RaisePropertyChanged("SelectedElements");
            }
        }

        /// <summary>
        /// Reverses StartEditPoints: the view goes back to plain draw mode and point editing is
        /// turned off on the selected elements that support it. The selection itself is left
        /// unchanged.
        /// </summary>
        public void EndEditPoints()
        {
            if (this.Overlay != null)
            {
                this.Overlay.View.OperationMode = ViewOperationModes.Draw;

                foreach (GraphicElement element in this.Overlay.SelectedElements)
                {
                    if (element.SupportEditPointsMode())
                    {
                        element.SetEditPointsMode(false);
                        element.SetModified();
                    }
                }

                this.Overlay.RaisePropertyChanged("SelectedElements");
            }
        }

        /// <summary>
        /// Needs at least two selected elements that are polygons, rectangles, tilted rectangles or
        /// circles. flag records that one match has been seen, so the second match returns true.
        /// Example: a circle, a line and a rectangle give true; a circle and two lines give false.
        /// </summary>
        public bool CanMerge()
        {
            if (this.Overlay.SelectedElements != null && this.Overlay.SelectedElements.Count >= 2)
            {
                bool flag = false;

                foreach (GraphicElement ge in this.Overlay.SelectedElements)
                {
                    if (ge is PolygonGraphics || ge is RectangleGraphics || ge is TiltRectangleGraphics || ge is CircleGraphics)
                    {
                        if (flag)
                            return true;

                        flag = true;
                    }
                }
            }

            return false;
        }

        public void Merge()
        {
            if (this.Overlay != null)
            {
                this.MergeElements();
                this.Overlay.RaisePropertyChanged("SelectedElements");
            }
        }

        /// <summary>
        /// Polygons take part as they are. Rectangles, tilted rectangles and circles are converted
        /// to new polygons built from their GetPoints outline, with the same render properties.
        /// elements keeps the shapes to merge and selectedElements keeps the originals they came
        /// from, in the same order.
        /// </summary>
        public void MergeElements()
        {
            if (this.Overlay.SelectedElements != null)
            {
                GraphicElementCollection selectedElements = new GraphicElementCollection();
                GraphicElementCollection elements = new GraphicElementCollection();

                foreach (GraphicElement ge in this.Overlay.SelectedElements)
                {
                    if (ge is PolygonGraphics)
                    {
                        elements.Add(ge);
                        selectedElements.Add(ge);
                    }
                    else if (ge is RectangleGraphics || ge is TiltRectangleGraphics || ge is CircleGraphics)
                    {
                        PolygonGraphics polyGe = new PolygonGraphics();

                        polyGe.CopyRenderPropertiesFrom(ge);

                        foreach (Point point in ge.GetPoints())
                        {
                            polyGe.Points.Add(point);
                        }

                        elements.Add(polyGe);
                        selectedElements.Add(ge);
                    }
                }

                // At least two mergeable shapes are needed, matching CanMerge. The first original
                // becomes the reference shape whose points the others are merged against.
                if (elements.Count >= 2)
                {
                    GraphicElement referenceElement = selectedElements[0];
                    elements.Remove(elements[0]);

                    GraphicElementCollection replacedElements = new GraphicElementCollection();
                    Dictionary<GraphicElement, GraphicElementCollection> dictMergedElements = new Dictionary<GraphicElement, GraphicElementCollection>();

                    // GeometryHelper fills replacedElements with the resulting shapes and
                    // dictMergedElements with, for each result, the shapes it was built from.
                    GeometryHelper.MergePolygonWithReferenceShape(referenceElement.GetPoints(), elements, replacedElements, dictMergedElements);

                    // Each result takes its render properties from the first of its sources that
                    // was an original selected element, or else from the first source. Styles
                    // therefore come from the user's shapes rather than from the temporary
                    // polygons. Rotation is cleared on every result.
                    foreach (GraphicElement ge in dictMergedElements.Keys)
                    {
                        GraphicElementCollection ges = dictMergedElements[ge];
                        GraphicElement templateElement = ges[0];

                        foreach (GraphicElement templateGe in ges)
                        {
                            if (selectedElements.Contains(templateGe))
                            {
                                templateElement = templateGe;
                                break;
                            }
                        }

                        ge.CopyRenderPropertiesFrom(templateElement);
                        ge.Rotation = 0;
                    }

                    // Only when the merge produced shapes are the originals, including the
                    // reference, swapped for them through ReplaceElements, which records one
                    // undoable step. Otherwise the overlay is left as it was.
                    if (replacedElements.Count > 0)
                    {
                        this.Overlay.Command.ReplaceElements(selectedElements, replacedElements);
                    }
                }
            }
        }

        /// <summary>
        /// Delegates to the graphic manipulator, which acts on its own current point and handle
        /// rather than on the selection.
        /// </summary>
        public void AddPoint()
        {
            if (this.Overlay != null)
            {
                this.Overlay.GraphicManipulator.AddCurrentPoint();
            }
        }

        public void DeletePoint()
        {
            if (this.Overlay != null)
            {
                this.Overlay.GraphicManipulator.DeleteCurrentHandlePoint();
            }
        }

        /// <summary>
        /// Applies SetAsDefault to every selected element; an empty selection does nothing.
        /// </summary>
        public void SetAsDefault()
        {
            if (this.Overlay != null)
            {
                foreach (GraphicElement element in this.Overlay.SelectedElements)
                {
                    element.SetAsDefault();
                }
            }
        }

        /// <summary>
        /// Clones each selected element into the user graphics configuration, naming the clone
        /// after the element's localized category.
        /// </summary>
        public void CopyToCustomGraphics()
        {
            if (this.Overlay != null)
            {
                foreach (GraphicElement element in this.Overlay.SelectedElements)
                {
                    GraphicElement userGraphicElement = element.Clone();

                    userGraphicElement.Name = element.LocalizedCategory;

                    if (userGraphicElement != null)
                        ConfigurationManager.Instance.UserGraphics.Graphics.Add(userGraphicElement);
                }

                // Custom graphics slots are bound through properties named CustomGraphics0,
                // CustomGraphics1 and so on, each with an Enable partner. Every existing index is
                // raised, and the next free index is raised too while fewer than 8 exist. Example:
                // with 3 custom graphics, indices 0 to 2 and then index 3 are raised.
                for (int i = 0; i < this.Overlay.CustomGraphics.Count; i++)
                {
                    this.Overlay.RaisePropertyChanged("CustomGraphics" + i);
                    this.Overlay.RaisePropertyChanged("CustomGraphics" + i + "Enable");
                }

                this.Overlay.RaisePropertyChanged ("CustomGraphics");

                if (this.Overlay.CustomGraphics.Count < 8)
                {
                    this.Overlay.RaisePropertyChanged("CustomGraphics"+this.Overlay.CustomGraphics.Count.ToString());
                    this.Overlay.RaisePropertyChanged("CustomGraphics" + this.Overlay.CustomGraphics.Count.ToString() + "Enable");
                }
            }
        }

        /// <summary>
        /// For each selected element, render properties are reset from a fresh instance of its
        /// category, and a stored default of the same category is removed from the configuration's
        /// default graphics.
        /// </summary>
        public void ResetDefaultGraphics()
        {
            bool exist = false;
            GraphicElement element = null;

            foreach (GraphicElement l_NewElement in this.Overlay.SelectedElements)
            {
                GraphicElement l_DefaultElement = GraphicElementManager.CreateInstance(l_NewElement.Category);

                l_NewElement.CopyRenderPropertiesFrom(l_DefaultElement);
                l_NewElement.RaisePropertyChanged("Stroke");

                foreach (GraphicElement l_Element in ConfigurationManager.Instance.DefaultGraphics.Graphics)
                {
                    if (l_NewElement.Category == l_Element.Category)
                    {
                        element = l_Element;
                        exist = true;
                        break;
                    }
                }

                if (exist == true)
                {
                    ConfigurationManager.Instance.DefaultGraphics.Graphics.Remove(element);
                }
            }

            // Brings the view model's own properties back in line with the reset selection.
            if (this.Overlay.SelectedElements.Count > 0)
                this.Overlay.ResyncPropertiesFromSelection();
        }

        /// <summary>
        /// Needs a selection and a view whose data is an ImageDocument; otherwise nothing changes.
        /// </summary>
        public void UseAsBackgroundROI()
        {
            if (this.Overlay.SelectedElements == null || this.Overlay.SelectedElements.Count < 1)
                return;

            ImageDocument document = this.Overlay.View != null ? this.Overlay.View.Data as ImageDocument : null;

            if (document == null)
                return;

            foreach (GraphicElement ge in this.Overlay.SelectedElements)
            {
                // The usage list is compared with the name wrapped in pipes, so only a whole
                // pipe-separated entry matches, not a usage whose name merely contains it.
                if (this.Overlay.GetGraphicLayerUsages(ge.Category).Contains("|" + GraphicLayerUsage.Background + "|"))
                {
                    // The background layer is created on the overlay when missing and is also
                    // added to the document's metadata layer list if that list does not hold it
                    // yet.
                    GraphicLayer layer = this.Overlay.Layers.EnsureLayer (GraphicLayerUsage.Background);

                    if (document.Metadata.Layers.Contains (layer) == false)
                        document.Metadata.Layers.Add (layer);

                    // A read-only background layer leaves the element where it is.
                    if ((layer.LayerFlags & GraphicLayerFlags.ReadOnly) == 0)
                    {
                        // The element is removed from every overlay layer first, so it ends up in
                        // the background layer only. It is made visible in case it was hidden
                        // before.
                        foreach (GraphicLayer l in this.Overlay.Layers)
                            l.Elements.Remove (ge);

                        ge.Visibility = Visibility.Visible;
                        layer.Elements.Add (ge);
                    }
                }
            }
        }


        /// <summary>
        /// Generic form of the SetModeDrawOverlay methods below: the category string chooses the
        /// shape type that the next drawing creates.
        /// </summary>
        public void SetModeDrawOverlay(string elementCategory)
        {
            if (this.Overlay != null)
            {
                this.Overlay.NextNewShapeCategory = elementCategory;
            }
        }

        // draw overlay line.
        public void SetModeDrawOverlayLine()
        {
            if (this.Overlay != null)
                this.Overlay.NextNewShapeCategory = typeof (LineGraphics).Name;
        }

        // test add regions renderer.
        public void SetModeTestAddRegionsRenderer()
        {
        }

        // draw overlay aligned rectangle
        public void SetModeDrawOverlayAlignedRectangle()
        {
            if (this.Overlay != null)
                this.Overlay.NextNewShapeCategory = typeof (RectangleGraphics).Name;
        }

        // draw overlay bezier
        public void SetModeDrawOverlayBezier()
        {
            this.Overlay.NextNewShapeCategory = typeof (BezierGraphics).Name;
        }

        // draw overlay scale bar
        public void SetModeDrawOverlayScaleBar()
        {
            this.Overlay.NextNewShapeCategory = typeof (ScaleBarGraphics).Name;
        }

        // draw overlay Arrow
        public void SetModeDrawOverlayArrowGraphics()
        {
            this.Overlay.NextNewShapeCategory = typeof (ArrowGraphics).Name;
        }

        /// <summary>
        /// Sizes and places a scale bar relative to the visible viewport. ComputeScaleBarLength
        /// gets a tenth of the viewport width as its target, and the bar is horizontal with its
        /// right end 97% across and 97% down. Font size is 2% of the larger viewport side, rounded,
        /// with a minimum of 4. Stroke is a 300th of the height, with a minimum of 1. Example: a
        /// 1000 by 600 viewport gives a target of 100, font 20, stroke 2, Y at Top + 582 and X2 at
        /// Left + 970.
        /// </summary>
        public void SetDefaultsForScaleBar(ScaleBarGraphics scaleBar)
        {
            double viewportWidth = this.Overlay.View.Viewport.Width;
            double viewportHeigth = this.Overlay.View.Viewport.Height;
            double maxSize = Math.Max(viewportHeigth, viewportWidth);

            scaleBar.Scaling = this.Overlay.View.Scaling;
            scaleBar.ComputeScaleBarLength(viewportWidth / 10);
            // X1 uses the length just computed, so the bar extends leftward from the fixed right
            // end.
            scaleBar.X1 = this.Overlay.View.Viewport.Left + viewportWidth / 100 * 97 - scaleBar.Length;
            scaleBar.Y1 = this.Overlay.View.Viewport.Top + viewportHeigth / 100 * 97;
            scaleBar.X2 = this.Overlay.View.Viewport.Left + viewportWidth / 100 * 97;
            scaleBar.Y2 = this.Overlay.View.Viewport.Top + viewportHeigth / 100 * 97;
            scaleBar.FontSize = (Math.Round(maxSize / 100 * 2) < 4 ? 4 : Math.Round(maxSize / 100 * 2));
            scaleBar.StrokeThickness = (viewportHeigth / 300 < 1 ? 1 : viewportHeigth / 300);
        }
        // draw overlay text
        public void SetModeDrawOverlayText()
        {
            this.Overlay.NextNewShapeCategory = typeof(TextBoxGraphics).Name;
        }

        //	draw overlay outline
        public void SetModeDrawOverlayOutline()
        {
            this.Overlay.NextNewShapeCategory = typeof (PolygonGraphics).Name;
        }

        //	draw overlay curve
        public void SetModeDrawOverlayCurve()
        {
            this.Overlay.NextNewShapeCategory = typeof (PolylineGraphics).Name;
        }

        //	draw overlay ellipse
        public void SetModeDrawOverlayEllipse()
        {
            this.Overlay.NextNewShapeCategory = typeof (EllipseGraphics).Name;
        }

        //	draw overlay grid
        public void SetModeDrawOverlayGrid()
        {
            // Unlike the other SetMode methods, this one shows the grid instead of choosing a
            // shape category.
            this.Overlay.GridViewModel.ShowGrid();
        }

        public void ShowGrid()
        {
            this.Overlay.GridViewModel.ShowGrid();
        }

        public void HideGrid()
        {
            this.Overlay.GridViewModel.HideGrid();
        }


        // draw overlay tile region rectangle region
        public void SetModeDrawOverlayTileRegionRectangle()
        {
            this.Overlay.NextNewShapeCategory = typeof (TileRegionRectangleGraphics).Name;
        }

        // draw overlay tile region ellipse region
        public void SetModeDrawOverlayTileRegionEllipse()
        {
            this.Overlay.NextNewShapeCategory = typeof (TileRegionEllipseGraphics).Name;
        }

        // draw overlay tile region polygon region
        public void SetModeDrawOverlayTileRegionPolygon()
        {
            this.Overlay.NextNewShapeCategory = typeof (TileRegionPolygonGraphics).Name;
        }

        // draw overlay single tile region
        public void SetModeDrawOverlaySingleTileRegion()
        {
            this.Overlay.NextNewShapeCategory = typeof (SingleTileRegionGraphics).Name;
        }

        // draw overlay single tile region array rectangle
        public void SetModeDrawOverlaySingleTileRegionArrayRectangle()
        {
            this.Overlay.NextNewShapeCategory = typeof (SingleTileRegionArrayRectangleGraphics).Name;
        }

        // draw overlay single tile region array ellipse
        public void SetModeDrawOverlaySingleTileRegionArrayEllipse()
        {
            this.Overlay.NextNewShapeCategory = typeof (SingleTileRegionArrayEllipseGraphics).Name;
        }

        // draw overlay events
        public void SetModeDrawOverlayEvents()
        {
            this.Overlay.NextNewShapeCategory = typeof (EventsGraphics).Name;
        }

        // draw overlay marker
        public void SetModeDrawOverlayMarker()
        {
            this.Overlay.NextNewShapeCategory = typeof (MarkerGraphics).Name;
        }

        // draw overlay length
        public void SetModeDrawOverlayLength()
        {
            this.Overlay.NextNewShapeCategory = typeof (LengthGraphics).Name;
        }

        // draw overlay distance
        public void SetModeDrawOverlayDistance()
        {
            this.Overlay.NextNewShapeCategory = typeof (DistanceGraphics).Name;
        }

        // draw overlay multiple distance
        public void SetModeDrawOverlayMultipleDistance()
        {
            this.Overlay.NextNewShapeCategory = typeof (MultiDistanceGraphics).Name;
        }

        // draw overlay tilted rectangle
        public void SetModeDrawOverlayTiltRectangle()
        {
            this.Overlay.NextNewShapeCategory = typeof (TiltRectangleGraphics).Name;
        }

        // draw overlay inOut circle
        public void SetModeDrawOverlayInOutCircle()
        {
            this.Overlay.NextNewShapeCategory = typeof(InOutCircleGraphics).Name;
        }

        // draw overlay circle
        public void SetModeDrawOverlayCircle()
        {
            this.Overlay.NextNewShapeCategory = typeof(CircleGraphics).Name;
        }

        // draw overlay outIn circle
        public void SetModeDrawOverlayOutInCircle()
        {
            this.Overlay.NextNewShapeCategory = typeof(OutInCircleGraphics).Name;
        }

        // draw overlay points circle
        public void SetModeDrawOverlayPointsCircle()
        {
            this.Overlay.NextNewShapeCategory = typeof(PointsCircleGraphics).Name;
        }

        // draw overlay tilted ellipse
        public void SetModeDrawOverlayTiltEllipse()
        {
            this.Overlay.NextNewShapeCategory = typeof (TiltEllipseGraphics).Name;
        }

        // draw overlay caliper
        public void SetModeDrawOverlayCaliper()
        {
            this.Overlay.NextNewShapeCategory = typeof (CaliperGraphics).Name;
        }

        // draw overlay multiple caliper
        public void SetModeDrawOverlayMultipleCalipers()
        {
            this.Overlay.NextNewShapeCategory = typeof (MultiCalipersGraphics).Name;
        }

        //	draw overlay outline spline
        public void SetModeDrawOverlayOutlineSpline()
        {
            // Uses the same category as SetModeDrawOverlayBezier.
            this.Overlay.NextNewShapeCategory = typeof (BezierGraphics).Name;
        }

        // draw overlay multiple polygon
        public void SetModeDrawOverlayMultiplePolygons()
        {
            this.Overlay.NextNewShapeCategory = typeof (MultiPolygonGraphics).Name;
        }

        //	draw overlay curve spline
        public void SetModeDrawOverlayCurveSpline()
        {
            this.Overlay.NextNewShapeCategory = typeof (OpenBezierGraphics).Name;
        }

        // draw overlay connected angle
        public void SetModeDrawOverlayConnectedAngle()
        {
            this.Overlay.NextNewShapeCategory = typeof (ConnectedAngleGraphics).Name;
        }

        // draw overlay disconnected angle
        public void SetModeDrawOverlayDisconnectedAngle()
        {
            this.Overlay.NextNewShapeCategory = typeof (DisconnectedAngleGraphics).Name;
        }

        // draw overlay profile
        public void SetModeDrawOverlayProfile()
        {
            this.Overlay.NextNewShapeCategory = typeof (ProfileGraphics).Name;
        }

        // draw overlay rectangle profile
        public void SetModeDrawOverlayRectangleProfile()
        {
            this.Overlay.NextNewShapeCategory = typeof (RectangleProfileGraphics).Name;
        }

        // draw overlay coordinate system
        public void SetModeDrawOverlayCoordinateSystem()
        {
            this.Overlay.NextNewShapeCategory = typeof (CoordinateSystemGraphics).Name;
        }

        // draw overlay active contour
        public void SetModeDrawOverlayActiveContour()
        {
            this.Overlay.NextNewShapeCategory = typeof (ActiveContourGraphics).Name;
        }

        // draw overlay active outline
        public void SetModeDrawOverlayActiveOutline()
        {
            this.Overlay.NextNewShapeCategory = typeof (ActivePolygonGraphics).Name;
        }

        // draw overlay active curve
        public void SetModeDrawOverlayActiveCurve()
        {
            this.Overlay.NextNewShapeCategory = typeof (ActivePolylineGraphics).Name;
        }

        // draw overlay with points relative to another image.
        public void SetModeDrawOverlayPointsRelative()
        {
            this.Overlay.NextNewShapeCategory = typeof (PointsRelativeGraphics).Name;
        }

        // select command implementation.
        public void Select()
        {
            // Same effect as SetModeDrawOverlaySelect.
            this.SetModeDrawOverlaySelect();
        }
        #endregion

        #region // Methods that do the actual work.

        // select all command implementation.
        public void SelectAll()
        {
            // Only the active layer's elements are selected. They are copied into a new
            // collection, so the selection is a separate list from the layer's own.
            if (this.Overlay.ActiveLayer != null &&
                this.Overlay.ActiveLayer.Elements != null)
            {
                GraphicElementCollection selectedElements = new GraphicElementCollection();

                foreach (GraphicElement element in this.Overlay.ActiveLayer.Elements)
                {
                    selectedElements.Add(element);
                }

                this.Overlay.SelectedElements = selectedElements;
            }
        }

        // cut command implementation
        public void Cut()
        {
            // Copy runs first because Delete removes the selected elements and replaces the
            // selection that Copy reads. Only Delete adds to the undo history; Copy is executed
            // directly.
            this.Copy();
            this.Delete();
        }

        // copy command implementation
        public void Copy()
        {
            CopyGraphicElements command = new CopyGraphicElements(this.Overlay);

            command.Execute();
        }

        // paste command implementation.
        public void Paste()
        {
            // We cannot paste on a read-only layer.
            if ((this.Overlay.ActiveLayer.LayerFlags & GraphicLayerFlags.ReadOnly) != 0)
                return;

            // Case where the clipboard contains an image.
            if (Clipboard.ContainsImage ())
            {
                // The image branch relies on CopyROICompleted having stored the last region copy
                // under "ClipboardImageDocument". The clipboard bitmap is only the trigger, and
                // the pixels come from that stored document. If nothing is stored, an image on the
                // clipboard does nothing.
                if (System.Windows.Application.Current != null)
                {
                    ImageDocument imageDocument = System.Windows.Application.Current.Properties["ClipboardImageDocument"] as ImageDocument;

                    if (imageDocument != null)
                    {
                        // Copy image Flat.
                        ImageDocument document = new ImageDocument();
                        // The stored document is flattened over its full bounds into a fresh
                        // document, which is then opened. A faulted run is handed to
                        // ProcessingExceptionHelper for logging. This branch adds nothing to the
                        // undo history.
                        CopyImageFlat copyFunction = new CopyImageFlat();
                        copyFunction.Input = imageDocument;
                        copyFunction.Output = document;
                        copyFunction.StartX = imageDocument.Bounds.StartX;
                        copyFunction.StartY = imageDocument.Bounds.StartY;
                        copyFunction.Width = imageDocument.Bounds.SizeX;
                        copyFunction.Height = imageDocument.Bounds.SizeY;
                        copyFunction.Execute();
                        ProcessingExceptionHelper.LogIfFaulted (this, copyFunction);

                        OpenDocumentsManager.Instance.AddDocument(document);
                    }
                }
            }
            else
            {
                // Text on the clipboard is treated as copied graphics; any other clipboard content
                // is ignored.
                if (Clipboard.ContainsText ())
                {
                    PasteGraphicElements command = new PasteGraphicElements(this.Overlay);

                    command.Execute();

                    if (this.Overlay.IsUnRedoEnabled)
                        this.commandsHistory.AddCommand(command, true);

                    this.Overlay.RaisePropertyChanged("Paste");
                }
            }
        }

        // delete command implementation
        public void Delete()
        {
            // Chooses what to select after deletion: the first unselected element that follows the
            // first selected one in layer order, or else the first unselected element anywhere.
            // Example: in a layer A, B, C, D with B and C selected, D is chosen. With only D
            // selected nothing follows it, so A is chosen.
            GraphicElementCollection nextSelectedElements = new GraphicElementCollection();

            if (this.Overlay.ActiveLayer != null && this.Overlay.SelectedElements != null)
            {
                bool flag = false;

                foreach (GraphicElement ge in this.Overlay.ActiveLayer.Elements)
                {
                    if (this.Overlay.SelectedElements.Contains(ge))
                        flag = true;

                    if (flag && !this.Overlay.SelectedElements.Contains(ge))
                    {
                        nextSelectedElements.Add(ge);
                        break;
                    }
                }

                if (nextSelectedElements.Count == 0)
                {
                    foreach (GraphicElement ge in this.Overlay.ActiveLayer.Elements)
                    {
                        if (!this.Overlay.SelectedElements.Contains(ge))
                        {
                            nextSelectedElements.Add(ge);
                            break;
                        }
                    }
                }
            }

            // Runs even without an active layer, in which case nothing is chosen for the next
            // selection.
            this.DeleteElements(this.Overlay.SelectedElements, nextSelectedElements);

            // Unless the view model keeps the shape tool, deleting also returns to selection mode.
            if (this.Overlay.IsShapeSelectionKept == false)
                this.Overlay.NextNewShapeCategory = null;
        }

        /// <summary>
        /// A null or empty collection does nothing and adds no history entry. The command receives
        /// both the elements to remove and the elements to select afterwards.
        /// </summary>
        public void DeleteElements(GraphicElementCollection elements, GraphicElementCollection nextSelectedElements)
        {
            if (elements == null || elements.Count < 1)
                return;

            DeleteGraphicElements command = new DeleteGraphicElements(this.Overlay, elements, nextSelectedElements);

            command.Execute();

            if (this.Overlay.IsUnRedoEnabled)
                this.commandsHistory.AddCommand(command, true);

            this.Overlay.RaisePropertyChanged("Delete");
        }

        #region //Methods that actually copy and paste ROIs.
        public void DefineROI()
        {
            this.Overlay.NextNewShapeCategory = typeof (RectRoiGraphics).Name;
        }

        /// <summary>
        /// Same effect as SetModeDrawOverlaySelect.
        /// </summary>
        public void SelectROI()
        {
            this.Overlay.NextNewShapeCategory = null;
        }

        /// <summary>
        /// Clears the clipboard, then starts one asynchronous subset copy for each rectangle in the
        /// ROI layer that is selected. When nothing is selected, every rectangle is copied. The ROI
        /// layer is created if missing. Results arrive in CopyROICompleted, one per rectangle, so
        /// with several rectangles the last one to finish owns the clipboard.
        /// </summary>
        public void CopyROI(ImageDocument imageDocument)
        {
            if (imageDocument == null)
                return;

            System.Windows.Clipboard.Clear();

            GraphicLayer roiLayer = this.Overlay.Layers.EnsureLayer(GraphicLayerUsage.ROI);

            foreach (GraphicElement ge in roiLayer.Elements)
            {
                RectangleGraphics rect = ge as RectangleGraphics;

                if (rect != null && (this.Overlay.SelectedElements == null || this.Overlay.SelectedElements.Count == 0
                    || this.Overlay.SelectedElements.Contains(ge)))
                {
                    //copy image pixels in the rectangle.
                    SubsetBounds bounds = imageDocument.Bounds.Clone();
                    // Rectangle bounds are truncated to whole pixels before the overlap test.
                    // Example: Left 10.7 becomes 10, and width 99.9 becomes 99.
                    Int32Rect boundsInt32Rect = new Int32Rect((int)rect.Bounds.Left, (int)rect.Bounds.Top,
                        (int)rect.Bounds.Width, (int)rect.Bounds.Height);
                    SubsetBounds boundsB = new SubsetBounds(boundsInt32Rect);

                    if (bounds.IntersectsWith(boundsB))
                    {
                        ImageDocument document = new ImageDocument();

                        Int32Rect boundsInt32Rect1 = new Int32Rect(imageDocument.Bounds.StartX, imageDocument.Bounds.StartY,
                            imageDocument.Bounds.SizeX, imageDocument.Bounds.SizeY);

                        // Clipped to the image bounds, so the subset never reaches past the image
                        // edges.
                        boundsInt32Rect = boundsInt32Rect.Intersect(boundsInt32Rect1);

                        // The range uses inclusive end coordinates. Example: X 10 with width 100
                        // and Y 20 with height 50 give "X(10-109)|Y(20-69)". CopyROICompleted
                        // parses this same string with matching separators, so both must change
                        // together.
                        string rangeStr = "X(" + boundsInt32Rect.X + "-" + (boundsInt32Rect.X + boundsInt32Rect.Width - 1)
                                            + ")|Y(" + boundsInt32Rect.Y + "-" + (boundsInt32Rect.Y
                                            + boundsInt32Rect.Height - 1) + ")";
                        CreateSubset copyFunction = new CreateSubset();
                        copyFunction.Input = imageDocument;
                        copyFunction.Output = document;
                        copyFunction.SubsetString = rangeStr;

                        // To get the slide preview attached to the output file even if it is hidden.
                        string[] attachmentsToCopy = {
                            BinaryDataNames.SlidePreview,
                            BinaryDataNames.Label,
                            BinaryDataNames.Prescan
                        };

                        // The builder wraps the subset function with the listed attachment copying
                        // and the other options chained here. ExecuteAsync returns at once, and
                        // the remaining work happens in CopyROICompleted.
                        GeneralizedFunctionBuilder builder = new GeneralizedFunctionBuilder(copyFunction);
                        builder.WithShowInJobManager().WithCopyAttachments(attachmentsToCopy).WithLockedDocuments()
                            .WithPyramid().WithAuditTrail().WithApplicationMetadata().WithLocalEventLog();

                        GeneralizedFunction function = builder.GetFunction ();

                        // Subscribed before ExecuteAsync, so even a fast completion reaches the
                        // handler. The handler unsubscribes itself.
                        function.Completed += CopyROICompleted;

                        function.ExecuteAsync();

                        // Record the actions as if the functions was executed as often as it has been used in the command.
                        if (Recorder.Instance.IsRecording == true)
                        {
                            // While the Recorder is recording, each rectangle's copy is recorded
                            // as a completed function with IsMultiChannel and CreateNewDocument
                            // both false.
                            RecordedAction rec = new RecordedAction (copyFunction.Key, RecordedActionType.FunctionCompleted, copyFunction);

                            rec.Parameters.Add (new Pair<string, object> ("IsMultiChannel", false));
                            rec.Parameters.Add (new Pair<string, object> ("CreateNewDocument", false));

                            Recorder.Instance.TryRecordAction (rec);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates a new image from what the view shows. The visible viewport is rendered through
        /// the display settings at the current zoom and copied into a new document with cloned
        /// layers and scaling, which is then added to the document area. Any exception is logged
        /// and shown in a message box.
        /// </summary>
        public void CopyCurrentView(ImageViewModel imageView, ImageDocument imageDocument)
        {
            if (imageView != null && imageDocument != null)
            {
                try
                {
                    Rect viewport = imageView.Viewport;
                    // Left and top are truncated, while width and height are rounded to the
                    // nearest pixel by adding 0.5 before truncation. Example: a viewport width of
                    // 799.6 gives 800.
                    SubsetBounds bounds = new SubsetBounds((int)viewport.Left, (int)viewport.Top, (int)(viewport.Width + 0.5), (int)(viewport.Height + 0.5));
                    ImageAccessor imageAccessor = imageView.CurrentImageAccessor;
                    DisplaySetting displaySetting = imageDocument.Metadata.DisplaySetting;
                    Image2dViewModel image2dViewModel = imageView as Image2dViewModel;

                    // In the case of 2D images, we change some of the parameters to use the image is actually displayed.
                    if (image2dViewModel != null)
                    {
                        // If the render accessor has no container, the document's own display
                        // setting stays in use.
                        imageAccessor = image2dViewModel.GetRenderImageAccessor();

                        if (imageAccessor != null && imageAccessor.Container != null)
                            displaySetting = imageAccessor.Container.Metadata.DisplaySetting;
                    }

                    using (Zenlelio.Micro.Utilities.OverrideCursor cursor = new Zenlelio.Micro.Utilities.OverrideCursor(System.Windows.Input.Cursors.Wait))
                    {
                        BitmapPixels bitmapPixels = CyriTix.View.BitmapPixelCreator.CreateBitmapPixels(imageAccessor,
                                            bounds, displaySetting, imageView.Zoom);

                        ISupportsUnsafeAccess buffer = bitmapPixels.Buffer;

                        ImageDocument document = new ImageDocument(bitmapPixels.PixelType, new SubsetBounds(bitmapPixels.Rect));

                        document.Metadata.Layers = imageDocument.Metadata.Layers.Clone();
                        document.Metadata.Scaling = imageDocument.Metadata.Scaling.Clone();

                        // A document without channel information gets one channel opened, so
                        // channel 0 can carry the rendered pixel type and bit count.
                        if (document.Metadata.Information.Image.Dimensions.HasChannels == false)
                            document.Metadata.Information.Image.Dimensions.Channels.Open("Channel:0");

                        document.Metadata.Information.Image.Dimensions.Channels[0].PixelType = bitmapPixels.PixelType;
                        document.Metadata.Information.Image.Dimensions.Channels[0].ComponentBitCount = PixelHelper.GetComponentBitCount(
                            bitmapPixels.PixelType);

                        unsafe
                        {
                            byte* pointer = null;

                            try
                            {
                                // The pointer is released in finally, so the buffer is released
                                // even when the copy throws. The row stride passed is the bitmap
                                // width times the bytes per pixel.
                                buffer.AcquirePointer(ref pointer);

                                // Copy from the buffer into the new document.
                                ImageAccessor zoomedImageAccessor = document.CreateAccessor();

                                zoomedImageAccessor.CopyPixelsFromBuffer(zoomedImageAccessor.Bounds,
                                        Int32Rect.Empty, new IntPtr(pointer), (int)buffer.ByteLength,
                                        bitmapPixels.Rect.Width * PixelHelper.GetBytesPerPixel(bitmapPixels.PixelType),
                                        bitmapPixels.PixelType, bitmapPixels.Rect, Int32Rect.Empty, BoundsOrigin.Container);
                            }
                            finally
                            {
                                buffer.ReleasePointer();
                            }
                        }

                        // Below full zoom, each rendered pixel stands for 1/zoom image pixels, so
                        // the X and Y scaling values are multiplied by that factor. Every graphic
                        // is scaled about its own top-left corner and then shifted into the
                        // rendered viewport. At zoom 1 or more, neither scaling nor graphics are
                        // changed.
                        if (imageView.Zoom < 1)
                        {
                            double ratio = imageView.Zoom;
                            double zoomedRatio = 1 / imageView.Zoom;

                            document.Metadata.Scaling[ImageDimension.X].Value *= zoomedRatio;
                            document.Metadata.Scaling[ImageDimension.Y].Value *= zoomedRatio;

                            foreach (GraphicLayer layer in document.Metadata.Layers)
                            {
                                foreach (GraphicElement ge in layer.Elements)
                                {
                                    double scalingXValue = ge.Bounds.Left;
                                    double scalingYValue = ge.Bounds.Top;

                                    double originalX = scalingXValue;
                                    double originalY = scalingYValue;

                                    double newX = scalingXValue * ratio;
                                    double newY = scalingYValue * ratio;

                                    ScaleTransform leftTopTransform = new ScaleTransform(ratio, ratio,
                                        scalingXValue, scalingYValue);

                                    ge.Transform(leftTopTransform);

                                    // The shift gives a new left edge of zoom × (left − viewport
                                    // StartX), and the same for top. Example: zoom 0.5, StartX 100
                                    // and left 300 give a scaled left of 150, a shift of 150 − 300
                                    // − 50 = −200, and a final left of 100.
                                    TranslateTransform moveTransform = new TranslateTransform(newX - originalX - bounds.StartX
                                        / zoomedRatio, newY - originalY - bounds.StartY / zoomedRatio);

                                    ge.Transform(moveTransform);
                                }

                                // Update scaling of the graphic layers.
                                GraphicsHelper.UpdateScaling(layer, document.Metadata.Scaling);
                            }
                        }

                        DocumentContainerArea.Instance.AddImageDocument(document);

                        document.SetModified();
                    }
                }
                catch (Exception exception)
                {
                    LocalEventLog.Instance.Add(LocalEventType.Error, exception);
                    System.Windows.MessageBox.Show(exception.Message);
                }
            }
        }

        /// <summary>
        /// Deletes only selected elements that are in the first ROI layer. FindFirstLayer does not
        /// create the layer, so without one nothing happens. No next selection is passed to the
        /// command.
        /// </summary>
        public void DeleteROI()
        {
            GraphicLayer roiLayer = this.Overlay.Layers.FindFirstLayer(GraphicLayerUsage.ROI.ToString());

            if (roiLayer != null)
            {
                GraphicElementCollection elements = new GraphicElementCollection();

                foreach (GraphicElement ge in this.Overlay.SelectedElements)
                {
                    if (roiLayer.Elements.Contains(ge))
                        elements.Add(ge);
                }

                if (elements.Count > 0)
                {
                    DeleteGraphicElements command = new DeleteGraphicElements(this.Overlay, elements);
                    command.Execute();

                    if (this.Overlay.IsUnRedoEnabled)
                        this.commandsHistory.AddCommand(command, true);
                }

            }
        }
        #endregion

        //	use as bleach ROI
        public void UseAsBleachROI()
        {
            // Nothing happens without a selection.
            if (this.Overlay.SelectedElements == null || this.Overlay.SelectedElements.Count == 0)
                return;

            GraphicElementCollection collection = new GraphicElementCollection();
            // The bleach layer is created if missing and gets the Cache flag even when no selected
            // element qualifies.
            GraphicLayer bleachLayer = this.Overlay.Layers.EnsureLayer(GraphicLayerUsage.Bleach);
            bleachLayer.LayerFlags |= GraphicLayerFlags.Cache;

            foreach (GraphicElement ge in this.Overlay.SelectedElements)
            {
                // Uses the same pipe-wrapped usage test as UseAsBackgroundROI. Qualifying elements
                // lose measurement display and measuring, are taken out of every layer, are made
                // visible and are protected.
                if (this.Overlay.GetGraphicLayerUsages(ge.Category).Contains("|" + GraphicLayerUsage.Bleach + "|"))
                {
                    ge.IsMeasurementVisible = false;
                    ge.CanMeasureEnable = false;

                    foreach (GraphicLayer l in this.Overlay.Layers)
                        l.Elements.Remove(ge);

                    ge.Visibility = Visibility.Visible;
                    ge.IsProtected = true;
                    collection.Add(ge);
                }
            }

            if (collection.Count > 0)
            {
                // The layer is cleared first, so it holds only the latest bleach selection;
                // earlier bleach shapes are dropped, not merged.
                bleachLayer.Elements.Clear();
                foreach (GraphicElement ge in collection)
                {
                    bleachLayer.Elements.Add(ge);
                    ge.MeasurementText = string.Empty;
                }

                // The set is also saved as BleachROI.cz with the view's scaling. InsertBleachROI
                // later reads it back and converts it to the scaling of the view it is inserted
                // into.
                GraphicsDocument document = new GraphicsDocument(collection, GraphicLayerUsage.Bleach);
                document.Scaling = this.Overlay.View.Scaling;

                string outputPath = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.LocalResources), GraphicsDocumentCollection.Subfolder);

                document.SaveAs(Path.Combine(outputPath, "BleachROI.cz"));
            }
        }


        // insert bleach ROI command implementation.
        public void InsertBleachROI()
        {
            // Restores the bleach shapes saved by UseAsBleachROI; with no saved file it does
            // nothing.
            string path = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.LocalResources), GraphicsDocumentCollection.Subfolder);
            string fullName = Path.Combine(path, "BleachROI.cz");

            if (!File.Exists(fullName))
                return;

            // Any exception while opening or inserting is caught, logged and shown in a message
            // box.
            try
            {
                GraphicsDocument doc = new GraphicsDocument();

                doc.Open(fullName);

                if (doc.Graphics != null && doc.Graphics.Count > 0)
                {
                    // Shapes are stored in the saving view's scaling and are converted to this
                    // view's scaling when the file carries one.
                    if (doc.Scaling != null)
                        GraphicsHelper.ChangeWithScaling(doc.Graphics, doc.Scaling, this.Overlay.View.Scaling);

                    GraphicLayer bleachLayer = this.Overlay.Layers.EnsureLayer(GraphicLayerUsage.Bleach);

                    bleachLayer.LayerFlags |= GraphicLayerFlags.Cache;
                    // Replaces whatever the bleach layer held. A file with no graphics leaves the
                    // layer untouched because of the count test above.
                    bleachLayer.Elements.Clear();

                    foreach (GraphicElement element in doc.Graphics)
                    {
                        element.IsProtected = true;
                        bleachLayer.Elements.Add(element);
                        element.IsMeasurementVisible = false;
                    }
                }
            }
            catch (Exception exception)
            {
                LocalEventLog.Instance.Add(LocalEventType.Error, exception);
                System.Windows.MessageBox.Show(exception.Message);
            }
        }

        //	send backward command implementation.
        public void SendBackward()
        {
            // Indices of the selected elements in the active layer are sorted ascending, and each
            // is swapped with its lower neighbour, so a block of selected elements steps back one
            // place together. Example: in five elements, selected ones at 2 and 3 end at 1 and 2,
            // and the element from 1 moves to 3. An element at index 0 stays, and so does a
            // selected block that starts there. Selected elements outside the active layer remain
            // selected but are not moved.
            if (this.Overlay.SelectedElements != null &&
                this.Overlay.ActiveLayer != null)
            {
                GraphicElementCollection selectedElements = new GraphicElementCollection();
                List<int> selectionIndex = new List<int>();

                foreach (GraphicElement element in this.Overlay.SelectedElements)
                {
                    if (this.Overlay.ActiveLayer.Elements.Contains(element))
                        selectionIndex.Add(this.Overlay.ActiveLayer.Elements.IndexOf(element));

                    selectedElements.Add(element);
                }

                selectionIndex.Sort();

                int blockedIndex = 0;

                for (int i = 0; i < selectionIndex.Count; i++)
                {
                    int idx = selectionIndex[i];

                    if (idx <= blockedIndex)
                        blockedIndex = idx + 1;
                    else
                    {
                        GraphicElement previousElement = this.Overlay.ActiveLayer.Elements[idx - 1];
                        this.Overlay.ActiveLayer.Elements[idx - 1] = this.Overlay.ActiveLayer.Elements[idx];
                        this.Overlay.ActiveLayer.Elements[idx] = previousElement;
                    }
                }

                this.Overlay.SelectedElements = selectedElements;
            }
        }

        // bring to front command implementation.
        public void BringToFront()
        {
            // Every selected element is appended to the end of the active layer in selection
            // order, after those already in the layer are removed. Example: layer A, B, C, D with
            // selection [B, A] becomes C, D, B, A.
            if (this.Overlay.SelectedElements != null && this.Overlay.ActiveLayer != null)
            {
                GraphicElementCollection selectedElements = new GraphicElementCollection();

                foreach (GraphicElement element in this.Overlay.SelectedElements)
                {
                    selectedElements.Add(element);

                    if (this.Overlay.ActiveLayer.Elements.Contains(element))
                        this.Overlay.ActiveLayer.Elements.Remove(element);
                }

                foreach (GraphicElement element in selectedElements)
                {
                    this.Overlay.ActiveLayer.Elements.Add(element);
                }

                this.Overlay.SelectedElements = selectedElements;
            }
        }

        // bring forward command implementation.
        public void BringForeward()
        {
            // Mirror of SendBackward. The loop walks the sorted indices from the highest down, so
            // a block of selected elements moves up one place without swapping with itself.
            // Example: in five elements, selected ones at 1 and 2 end at 2 and 3, and the element
            // from 3 moves to 1. The last element stays, and so does a selected block that ends
            // there.
            if (this.Overlay.SelectedElements != null && this.Overlay.ActiveLayer != null)
            {
                GraphicElementCollection selectedElements = new GraphicElementCollection();
                List<int> selectionIndex = new List<int>();

                foreach (GraphicElement element in this.Overlay.SelectedElements)
                {
                    if (this.Overlay.ActiveLayer.Elements.Contains(element))
                        selectionIndex.Add(this.Overlay.ActiveLayer.Elements.IndexOf(element));

                    selectedElements.Add(element);
                }

                selectionIndex.Sort();

                int blockedIndex = this.Overlay.ActiveLayer.Elements.Count - 1;

                for (int i = selectionIndex.Count - 1; i >= 0; i--)
                {
                    int idx = selectionIndex[i];

                    if (idx >= blockedIndex)
                        blockedIndex = idx - 1;
                    else
                    {
                        GraphicElement previousElement = this.Overlay.ActiveLayer.Elements[idx + 1];

                        this.Overlay.ActiveLayer.Elements[idx + 1] = this.Overlay.ActiveLayer.Elements[idx];
                        this.Overlay.ActiveLayer.Elements[idx] = previousElement;
                    }
                }

                this.Overlay.SelectedElements = selectedElements;
            }
        }

        // send to back command implementation
        public void SendToBack()
        {
            // Removes every selected element and inserts them from index 0 in selection order, so
            // the first selected ends up first. Example: layer A, B, C, D with selection [C, A]
            // becomes C, A, B, D.
            if (this.Overlay.SelectedElements != null && this.Overlay.ActiveLayer != null)
            {
                GraphicElementCollection selectedElements = new GraphicElementCollection();

                foreach (GraphicElement element in this.Overlay.SelectedElements)
                {
                    selectedElements.Add(element);
                    this.Overlay.ActiveLayer.Elements.Remove(element);
                }

                int idx = 0;

                foreach (GraphicElement element in selectedElements)
                {
                    this.Overlay.ActiveLayer.Elements.Insert(idx++, element);
                }

                this.Overlay.SelectedElements = selectedElements;
            }
        }

        // undo command implementation
        public void Undo()
        {
            // Both Undo and Redo do nothing while the view model has undo/redo disabled.
            if (this.Overlay.IsUnRedoEnabled)
                this.commandsHistory.Undo();
        }

        // redo command implementation
        public void Redo()
        {
            if (this.Overlay.IsUnRedoEnabled)
                this.commandsHistory.Execute();
        }

        /// <summary>
        /// Like the other edit wrappers, the command runs immediately and is recorded only when
        /// undo/redo is enabled. With undo/redo disabled, the change cannot be undone through this
        /// history.
        /// </summary>
        public void AddElements(GraphicElementCollection elements)
        {
            AddGraphicElements command = new AddGraphicElements(this.Overlay, elements);

            command.Execute();

            if (this.Overlay.IsUnRedoEnabled)
                this.commandsHistory.AddCommand(command, true);
        }

        public void ReplaceElements(GraphicElementCollection oldElements, GraphicElementCollection newElements)
        {
            ReplaceGraphicElements command = new ReplaceGraphicElements(this.Overlay, oldElements, newElements);
            command.Execute();

            if (this.Overlay.IsUnRedoEnabled)
                this.commandsHistory.AddCommand(command, true);
        }

        /// <summary>
        /// The same offset is used for every element, because MoveGraphicElements pairs one vector
        /// with each element by position.
        /// </summary>
        public void MoveElements(GraphicElementCollection elements, double dx, double dy)
        {
            VectorCollection offsets = new VectorCollection();

            for (int i = 0; i < elements.Count; i++)
                offsets.Add(new Vector(dx, dy));

            MoveGraphicElements command = new MoveGraphicElements(this.Overlay, elements, offsets);
            command.Execute();

            if (this.Overlay.IsUnRedoEnabled)
                this.commandsHistory.AddCommand(command, true);
        }

        public void GroupOverlay()
        {
            this.GroupElements(this.Overlay.SelectedElements);
            this.Overlay.RaisePropertyChanged("SelectedElements");
        }

        /// <summary>
        /// Grouping needs more than one element. Each group takes the next value of the shared
        /// static LayersViewModel.GroupCounter as its id, so successive groups get distinct ids.
        /// </summary>
        public void GroupElements(GraphicElementCollection elements)
        {
            if (elements != null && elements.Count > 1)
            {
                GroupGraphicElements command = new GroupGraphicElements(this.Overlay, elements, LayersViewModel.GroupCounter++);
                command.Execute();

                if (this.Overlay.IsUnRedoEnabled)
                    this.commandsHistory.AddCommand(command, true);
            }
        }

        public void UngroupOverlay()
        {
            this.UngroupElements(this.Overlay.SelectedElements);
        }

        /// <summary>
        /// The same command with id -1 removes the grouping. Like grouping, it needs more than one
        /// element, so a single selected element is left as it is.
        /// </summary>
        public void UngroupElements(GraphicElementCollection elements)
        {
            if (elements != null && elements.Count > 1)
            {
                GroupGraphicElements command = new GroupGraphicElements(this.Overlay, elements, -1);
                command.Execute();

                if (this.Overlay.IsUnRedoEnabled)
                    this.commandsHistory.AddCommand(command, true);
            }
        }

        public void RotateOverlay(GraphicElementCollection elements, double oldAngle, double newAngle)
        {
            RotateGraphicElements command = new RotateGraphicElements(this.Overlay, elements, oldAngle, newAngle);
            command.Execute();

            if (this.Overlay.IsUnRedoEnabled)
                this.commandsHistory.AddCommand(command, true);
        }


        /// <summary>
        /// Applies the horizontal choice and then the vertical choice from the view model's list
        /// items, each as its own move command, so setting both adds two undo steps. An unmatched
        /// or null value leaves that axis alone. Vertical "Center" maps to AlignOverlayMiddle.
        /// </summary>
        public void AlignOverlay()
        {
            switch (this.Overlay.HorizontalAlignmentListItem.Value as string)
            {
                case "Left":
                    this.AlignOverlayLeft();
                    break;

                case "Right":
                    this.AlignOverlayRight();
                    break;

                case "Center":
                    this.AlignOverlayCenter();
                    break;

                default:
                    break;
            }

            switch (this.Overlay.VerticalAlignmentListItem.Value as string)
            {
                case "Top":
                    this.AlignOverlayTop();
                    break;

                case "Center":
                    this.AlignOverlayMiddle();
                    break;

                case "Bottom":
                    this.AlignOverlayBottom();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Needs at least two selected elements. Bounds come from GetElementsBounds, so groups use
        /// their transformed geometry. Each element moves horizontally by its gap to the smallest
        /// left edge. Example: lefts 10, 40 and 25 give offsets 0, −30 and −15.
        /// </summary>
        public void AlignOverlayLeft()
        {
            if (this.Overlay.SelectedElements != null && this.Overlay.SelectedElements.Count > 1)
            {
                Dictionary<GraphicElement, Rect> boundsDic = new Dictionary<GraphicElement, Rect>();

                GetElementsBounds(this.Overlay.SelectedElements, boundsDic);

                Rect rect = boundsDic[this.Overlay.SelectedElements[0]];
                double left = rect.Left;

                foreach (GraphicElement ge in this.Overlay.SelectedElements)
                {
                    Rect rectangle = boundsDic[ge];
                    double rectPointValue = rectangle.Left;

                    left = left < rectPointValue ? left : rectPointValue;
                }

                VectorCollection offsets = new VectorCollection();

                foreach (GraphicElement ge in this.Overlay.SelectedElements)
                {
                    offsets.Add(new Vector(left - boundsDic[ge].Left, 0));
                }

                MoveGraphicElements command = new MoveGraphicElements(this.Overlay, this.Overlay.SelectedElements, offsets);
                command.Execute();

                if (this.Overlay.IsUnRedoEnabled)
                    this.commandsHistory.AddCommand(command, true);
            }
        }

        /// <summary>
        /// Moves each element so its horizontal centre sits at the mean of all centres, not at the
        /// centre of the combined bounds. Example: centres 10, 20 and 60 give a mean of 30 and
        /// offsets 20, 10 and −30.
        /// </summary>
        public void AlignOverlayCenter()
        {
            if (this.Overlay.SelectedElements != null && this.Overlay.SelectedElements.Count > 1)
            {
                Dictionary<GraphicElement, Rect> boundsDic = new Dictionary<GraphicElement, Rect>();

                GetElementsBounds(this.Overlay.SelectedElements, boundsDic);

                double centerPosition = 0;

                foreach (GraphicElement ge in this.Overlay.SelectedElements)
                {
                    Rect rect = boundsDic[ge];
                    centerPosition += rect.Left + rect.Width / 2;
                }

                centerPosition /= this.Overlay.SelectedElements.Count;

                VectorCollection offsets = new VectorCollection();

                foreach (GraphicElement ge in this.Overlay.SelectedElements)
                {
                    Rect rect = boundsDic[ge];
                    offsets.Add(new Vector(centerPosition - (rect.Left + rect.Width / 2), 0));
                }

                MoveGraphicElements command = new MoveGraphicElements(this.Overlay, this.Overlay.SelectedElements, offsets);
                command.Execute();

                if (this.Overlay.IsUnRedoEnabled)
                    this.commandsHistory.AddCommand(command, true);
            }
        }

        /// <summary>
        /// Mirror of AlignOverlayLeft, using the largest right edge. Example: rights 50 and 80 give
        /// offsets 30 and 0.
        /// </summary>
        public void AlignOverlayRight()
        {
            if (this.Overlay.SelectedElements != null && this.Overlay.SelectedElements.Count > 1)
            {
                Dictionary<GraphicElement, Rect> boundsDic = new Dictionary<GraphicElement, Rect>();

                GetElementsBounds(this.Overlay.SelectedElements, boundsDic);

                Rect rect = boundsDic[this.Overlay.SelectedElements[0]];
                double right = rect.Right;

                foreach (GraphicElement ge in this.Overlay.SelectedElements)
                {
                    Rect rectangle = boundsDic[ge];
                    double rectPointValue = rectangle.Right;

                    right = right > rectPointValue ? right : rectPointValue;
                }

                VectorCollection offsets = new VectorCollection();

                foreach (GraphicElement ge in this.Overlay.SelectedElements)
                {
                    offsets.Add(new Vector(right - boundsDic[ge].Right, 0));
                }

                MoveGraphicElements command = new MoveGraphicElements(this.Overlay, this.Overlay.SelectedElements, offsets);
                command.Execute();

                if (this.Overlay.IsUnRedoEnabled)
                    this.commandsHistory.AddCommand(command, true);
            }
        }

        /// <summary>
        /// Vertical counterpart of AlignOverlayLeft: every element moves up or down to the smallest
        /// top edge.
        /// </summary>
        public void AlignOverlayTop()
        {
            if (this.Overlay.SelectedElements != null && this.Overlay.SelectedElements.Count > 1)
            {
                Dictionary<GraphicElement, Rect> boundsDic = new Dictionary<GraphicElement, Rect>();

                GetElementsBounds(this.Overlay.SelectedElements, boundsDic);

                Rect rect = boundsDic[this.Overlay.SelectedElements[0]];
                double top = rect.Top;

                foreach (GraphicElement ge in this.Overlay.SelectedElements)
                {
                    Rect rectangle = boundsDic[ge];
                    double rectPointValue = rectangle.Top;

                    top = top < rectPointValue ? top : rectPointValue;
                }

                VectorCollection offsets = new VectorCollection();

                foreach (GraphicElement ge in this.Overlay.SelectedElements)
                {
                    offsets.Add(new Vector(0, top - boundsDic[ge].Top));
                }

                MoveGraphicElements command = new MoveGraphicElements(this.Overlay, this.Overlay.SelectedElements, offsets);
                command.Execute();

                if (this.Overlay.IsUnRedoEnabled)
                    this.commandsHistory.AddCommand(command, true);
            }
        }

        /// <summary>
        /// Vertical counterpart of AlignOverlayCenter: vertical centres move to their mean.
        /// Example: centres 0 and 40 both move to 20.
        /// </summary>
        public void AlignOverlayMiddle()
        {
            if (this.Overlay.SelectedElements != null && this.Overlay.SelectedElements.Count > 1)
            {
                Dictionary<GraphicElement, Rect> boundsDic = new Dictionary<GraphicElement, Rect>();

                GetElementsBounds(this.Overlay.SelectedElements, boundsDic);

                double centerPosition = 0;

                foreach (GraphicElement ge in this.Overlay.SelectedElements)
                {
                    Rect rect = boundsDic[ge];
                    centerPosition += rect.Top + rect.Height / 2;
                }

                centerPosition /= this.Overlay.SelectedElements.Count;

                VectorCollection offsets = new VectorCollection();

                foreach (GraphicElement ge in this.Overlay.SelectedElements)
                {
                    Rect rect = boundsDic[ge];
                    offsets.Add(new Vector(0, centerPosition - (rect.Top + rect.Height / 2)));
                }

                MoveGraphicElements command = new MoveGraphicElements(this.Overlay, this.Overlay.SelectedElements, offsets);
                command.Execute();

                if (this.Overlay.IsUnRedoEnabled)
                    this.commandsHistory.AddCommand(command, true);
            }
        }

        /// <summary>
        /// Vertical counterpart of AlignOverlayRight: every element moves to the largest bottom
        /// edge.
        /// </summary>
        public void AlignOverlayBottom()
        {
            if (this.Overlay.SelectedElements != null && this.Overlay.SelectedElements.Count > 1)
            {
                Dictionary<GraphicElement, Rect> boundsDic = new Dictionary<GraphicElement, Rect>();

                GetElementsBounds(this.Overlay.SelectedElements, boundsDic);

                Rect rect = boundsDic[this.Overlay.SelectedElements[0]];
                double bottom = rect.Bottom;

                foreach (GraphicElement ge in this.Overlay.SelectedElements)
                {
                    Rect rectangle = boundsDic[ge];
                    double rectPointValue = rectangle.Bottom;

                    bottom = bottom > rectPointValue ? bottom : rectPointValue;
                }

                VectorCollection offsets = new VectorCollection();

                foreach (GraphicElement ge in this.Overlay.SelectedElements)
                {
                    offsets.Add(new Vector(0, bottom - boundsDic[ge].Bottom));
                }

                MoveGraphicElements command = new MoveGraphicElements(this.Overlay, this.Overlay.SelectedElements, offsets);
                command.Execute();

                if (this.Overlay.IsUnRedoEnabled)
                    this.commandsHistory.AddCommand(command, true);
            }
        }


        /// <summary>
        /// Dispatches on the distribute list item; any other value does nothing.
        /// </summary>
        public void DistributeOverlay()
        {
            switch (this.Overlay.DistributeListItem.Value as string)
            {
                case "Horizontal":
                    this.DistributeOverlayHorizontally();
                    break;

                case "Vertical":
                    this.DistributeOverlayVertically();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Needs at least three elements. Horizontal centres are sorted and spaced evenly between
        /// the smallest and the largest, which stay in place, so only the inner elements move.
        /// Example: centres 0, 30 and 100 give a step of 50, and the middle element moves by +20.
        /// </summary>
        public void DistributeOverlayHorizontally()
        {
            if (this.Overlay.SelectedElements != null && this.Overlay.SelectedElements.Count > 2)
            {
                Dictionary<GraphicElement, Rect> boundsDic = new Dictionary<GraphicElement, Rect>();

                GetElementsBounds(this.Overlay.SelectedElements, boundsDic);

                //Elements arrange from small to big.
                List<double> coordinates = new List<double>();

                foreach (GraphicElement ge in boundsDic.Keys)
                {
                    Rect rect = boundsDic[ge];
                    coordinates.Add(rect.Left + rect.Width / 2);
                }
                coordinates.Sort();

                double step = (coordinates[coordinates.Count - 1] - coordinates[0]) / (coordinates.Count - 1);
                GraphicElementCollection elements = new GraphicElementCollection();

                // Each sorted centre is matched back to an element by exact equality. The
                // comparison is exact because both sides come from the same dictionary rectangle.
                // The first element with that centre is taken.
                for (int i = 0; i < coordinates.Count; i++)
                {
                    foreach (GraphicElement ge in boundsDic.Keys)
                    {
                        Rect rect = boundsDic[ge];

                        if (coordinates[i] == rect.Left + rect.Width / 2)
                        {
                            elements.Add(ge);
                            break;
                        }
                    }
                }

                VectorCollection offsets = new VectorCollection();
                GraphicElementCollection selectedElements = new GraphicElementCollection();

                // Offsets and elements are built in the same order, because MoveGraphicElements
                // pairs them by position.
                for (int i = 1; i < elements.Count - 1; i++)
                {
                    double newPosition = coordinates[0] + step * i;
                    Rect rect = boundsDic[elements[i]];

                    offsets.Add(new Vector(newPosition - (rect.Left + rect.Width / 2), 0));
                    selectedElements.Add(elements[i]);
                }

                MoveGraphicElements command = new MoveGraphicElements(this.Overlay, selectedElements, offsets);
                command.Execute();

                if (this.Overlay.IsUnRedoEnabled)
                    this.commandsHistory.AddCommand(command, true);
            }
        }

        /// <summary>
        /// Same procedure on vertical centres. Example: centres 10, 20 and 70 give a step of 30,
        /// and the middle element moves by +20.
        /// </summary>
        public void DistributeOverlayVertically()
        {
            if (this.Overlay.SelectedElements != null && this.Overlay.SelectedElements.Count > 2)
            {
                Dictionary<GraphicElement, Rect> boundsDic = new Dictionary<GraphicElement, Rect>();

                GetElementsBounds(this.Overlay.SelectedElements, boundsDic);

                //	elements arrange from small to big.
                List<double> coordinates = new List<double>();

                foreach (GraphicElement ge in boundsDic.Keys)
                {
                    Rect rect = boundsDic[ge];
                    coordinates.Add(rect.Top + rect.Height / 2);
                }
                coordinates.Sort();

                double step = (coordinates[coordinates.Count - 1] - coordinates[0]) / (coordinates.Count - 1);
                GraphicElementCollection elements = new GraphicElementCollection();

                for (int i = 0; i < coordinates.Count; i++)
                {
                    foreach (GraphicElement ge in boundsDic.Keys)
                    {
                        Rect rect = boundsDic[ge];

                        if (coordinates[i] == rect.Top + rect.Height / 2)
                        {
                            elements.Add(ge);
                            break;
                        }
                    }
                }

                VectorCollection offsets = new VectorCollection();
                GraphicElementCollection selectedElements = new GraphicElementCollection();

                for (int i = 1; i < elements.Count - 1; i++)
                {
                    double newPosition = coordinates[0] + step * i;
                    Rect rect = boundsDic[elements[i]];

                    offsets.Add(new Vector(0, newPosition - (rect.Top + rect.Height / 2)));
                    selectedElements.Add(elements[i]);
                }

                MoveGraphicElements command = new MoveGraphicElements(this.Overlay, selectedElements, offsets);
                command.Execute();

                if (this.Overlay.IsUnRedoEnabled)
                    this.commandsHistory.AddCommand(command, true);
            }
        }

        /// <summary>
        /// Only shows the format chooser on the view; no command or history entry is created.
        /// </summary>
        public void FormatOverlay()
        {
            this.Overlay.View.IsOverlayFormatChooserVisible = true;
        }
        #endregion

        #region // Wrappers for commmands that are issued internally only and are not used from command buttons.

        // -------------------------------------------------------------------------------------
        // ShowCrossHairs
        // -------------------------------------------------------------------------------------
        public void ShowCrossHairs()
        {
            // Only the first element of the CrossHairsGraphics category is affected; without one
            // nothing happens.
            GraphicElement element = this.Overlay.FindFirstGraphicElement(typeof (CrossHairsGraphics).Name);

            if (element != null)
            {
                element.Visibility = Visibility.Visible;
            }
        }

        // -------------------------------------------------------------------------------------
        // HideCrossHairs
        // -------------------------------------------------------------------------------------
        public void HideCrossHairs()
        {
            // Collapses the same first crosshairs element that ShowCrossHairs makes visible.
            GraphicElement element = this.Overlay.FindFirstGraphicElement(typeof (CrossHairsGraphics).Name);

            if (element != null)
            {
                element.Visibility = Visibility.Collapsed;
            }
        }

        #endregion


        // -------------------------------------------------------------------------------------
        // ChangeSelectionState
        // -------------------------------------------------------------------------------------
        public void ChangeSelectionState(GraphicElementCollection elements, string oldState, string newState)
        {
            // Pushes a state-change command into the history without executing it, so nothing here
            // applies newState. With undo/redo disabled, the call does nothing.
            if (this.Overlay.IsUnRedoEnabled)
            {
                this.commandsHistory.AddCommand(new ChangeGraphicElementsState(this.Overlay, elements, oldState, newState), true);
            }
        }

        // -------------------------------------------------------------------------------------
        // ChangeSelectionState
        // -------------------------------------------------------------------------------------
        public void ChangeSelectionState(GraphicsStateChange stateChange)
        {
            // The GraphicsStateChange overload also carries the edit mode, and ignores a null
            // change.
            if (stateChange != null && this.Overlay.IsUnRedoEnabled)
            {
                this.commandsHistory.AddCommand(new ChangeGraphicElementsState(this.Overlay, stateChange.Elements,
                        stateChange.OldState, stateChange.NewState, stateChange.EditMode), true);
            }
        }

        // -------------------------------------------------------------------------------------
        // ChangeSelectionProperty
        // -------------------------------------------------------------------------------------
        public void ChangeSelectionProperty(GraphicElementCollection elements, string propertyName)
        {
            // The value to apply is read by reflection from the view model property of the same
            // name. propertyName must therefore name a public instance property of the view
            // model's runtime type, because GetProperty returns null otherwise. That current value
            // is then written to the given elements by one undoable command.
            Type layersViewModelType = this.Overlay.GetType();

            PropertyInfo property = layersViewModelType.GetProperty(propertyName);
            Object propertyValue = property.GetValue (this.Overlay, null);

            ChangeGraphicElementsProperty command = new ChangeGraphicElementsProperty(this.Overlay, elements, propertyName,
                    propertyValue);

            command.Execute();

            if (this.Overlay.IsUnRedoEnabled)
                this.commandsHistory.AddCommand(command, true);
        }

        /// <summary>
        /// Refreshes every overlay layer from getData; no history entry is made.
        /// </summary>
        public void UpdateDataBoundElements (IGetData getData)
        {
            foreach (GraphicLayer layer in this.Overlay.Layers)
            {
                GraphicsHelper.UpdateDataFrom(layer, getData);
            }
        }

        // -------------------------------------------------------------------------------------
        // SaveGraphics
        // -------------------------------------------------------------------------------------
        public void SaveGraphics()
        {
            // Saves every element of the active layer, not only the selection. The file is tagged
            // with the layer's usage parsed as GraphicLayerUsage, with Graphics passed as the
            // fallback.
            this.SaveGraphicsViaDialog(this.Overlay.ActiveLayer.Elements,
                this.Overlay.ActiveLayer.Usage.GetEnumFromString<GraphicLayerUsage>(GraphicLayerUsage.Graphics),
                "Command_SaveGraphics", "Save selected graphics to file");
        }

        // -------------------------------------------------------------------------------------
        // LoadGraphics
        // -------------------------------------------------------------------------------------
        public void LoadGraphics()
        {
            // The dialog picks the document type by extension. Graphics files are added through
            // one undoable paste command. Other image files contribute their non-empty layers
            // directly.
            DocumentBase document = LoadGraphicsViaDialog();
            GraphicsDocument graphicsDocument = document as GraphicsDocument;

            if (graphicsDocument != null)
            {
                // Change with the scaling from the graphics document to the scaling in LayersViewModel.
                if (graphicsDocument.Scaling != null && this.Overlay.ScalingChangeMode == ScalingChangeMode.PixelSize)
                {
                    // Converted only when the file carries scaling and the view model adapts by
                    // pixel size; otherwise the stored coordinates are kept.
                    GraphicsHelper.ChangeWithScaling(graphicsDocument.Graphics, graphicsDocument.Scaling, this.Overlay.View.Scaling);
                }

                // Copy the elements into the layer.
                GraphicLayer graphicsLayer = new GraphicLayer();

                foreach (GraphicElement element in graphicsDocument.Graphics)
                {
                    graphicsLayer.Elements.Add(element);
                }

                // The loaded elements are handed to the paste command as its CachedLayer, so they
                // enter the overlay as one paste that can be undone in a single step.
                PasteGraphicElements command = new PasteGraphicElements(this.Overlay);
                command.CachedLayer = graphicsLayer;
                command.Execute();

                if (this.Overlay.IsUnRedoEnabled)
                    this.commandsHistory.AddCommand(command, true);
            }
            else
            {
                ImageDocument imageDocument = document as ImageDocument;

                if (imageDocument != null)
                {
                    foreach (GraphicLayer layer in imageDocument.Metadata.Layers)
                    {
                        if (layer.Elements.Count > 0)
                        {
                            // Generate a new layer, if the layer to load already exists.
                            int index = 0;

                            // The suffix counts the existing layers whose usage contains this
                            // usage as a substring. Example: with "Graphics" and "Graphics_1"
                            // present, a loaded Graphics layer becomes "Graphics_2"; with neither
                            // present it keeps its name.
                            foreach (GraphicLayer currentLayer in this.Overlay.Layers)
                            {
                                if (currentLayer.Usage.Contains(layer.Usage))
                                    index++;
                            }

                            string usage = layer.Usage;

                            if (index > 0)
                                usage = layer.Usage + "_" + index;

                            // Cloned, so the opened image document keeps its own layer. Rescaling
                            // uses the image's scaling as the source. These layers are added
                            // without a history entry.
                            GraphicLayer copiedLayer = layer.Clone();
                            copiedLayer.Usage = usage;

                            if (this.Overlay.ScalingChangeMode == ScalingChangeMode.PixelSize)
                            {
                                GraphicsHelper.ChangeWithScaling(copiedLayer, imageDocument.Metadata.Scaling, this.Overlay.View.Scaling);
                            }

                            // Just add the layer. No unred.
                            this.Overlay.Layers.Add(copiedLayer);
                        }
                    }
                }
            }
        }

        // -------------------------------------------------------------------------------------
        // SaveGrid
        // -------------------------------------------------------------------------------------
        public void SaveGrid()
        {
            // Check whether the grid is null, etc.
            if (this.Overlay.GridViewModel == null || this.Overlay.GridViewModel.GridElement == null)
            {
                return;
            }

            // Wraps the single grid element in a collection and saves it with Graphics usage
            // through the shorter SaveGraphicsViaDialog overload.
            GraphicElementCollection elements;
            GraphicElementCollection tempElements = new GraphicElementCollection();

            tempElements.Add(this.Overlay.GridViewModel.GridElement);
            elements = tempElements;

            this.SaveGraphicsViaDialog(elements, "Command_SaveGridToFile", "Save the grid to file");
        }

        // -------------------------------------------------------------------------------------
        // LoadGrid
        // -------------------------------------------------------------------------------------
        public void LoadGrid()
        {
            // Offers only .cz files. Of the loaded graphics, the first GridGraphics replaces the
            // current grid and the other elements are dropped. A file without a grid, or a
            // cancelled dialog, changes nothing.
            string extension = ".cz";
            if (!extension.StartsWith(".", StringComparison.CurrentCulture))
                extension = "." + extension;

            string temp = "Graphics file|*" + extension;
            CommonFileDialogFilterCollection graphicsFilters = new CommonFileDialogFilterCollection(temp);

            GraphicsDocument grids = LoadGraphicsViaDialog("Command_LoadGridFromFile", "Load grid from file",
                    graphicsFilters) as GraphicsDocument;

            // Copy the elements into the grid layer.
            if (grids != null)
            {
                foreach (GraphicElement element in grids.Graphics)
                {
                    if (element is GridGraphics)
                    {
                        this.Overlay.GridViewModel.GridElement = element as GridGraphics;
                        break;
                    }
                }
            }
        }

        // -------------------------------------------------------------------------------------
        // CustomizeGraphics
        // -------------------------------------------------------------------------------------
        public void CustomizeGraphics ()
        {
            // The window receives the overlay through its Tag, which is set before the window is
            // shown.
            Window window = WindowManager.GetWindow ("CustomGraphicsWindow");

            window.Tag = this.Overlay;

            WindowManager.Show ("CustomGraphicsWindow");
        }

        // -------------------------------------------------------------------------------------
        // Private methods.
        // -------------------------------------------------------------------------------------

        // This method calculates the boundary rects of the GraphicElements in the elements parameter and put them
        // into the Dictionary parameter.
        #region // Private methods.
        private static void GetElementsBounds(GraphicElementCollection elements, Dictionary<GraphicElement, Rect> boundsDir)
        {
            // For each element, the transformed geometry from GroupGraphicsHelper replaces plain
            // Bounds when it is not null. Writing through the indexer means a repeated element
            // overwrites its entry instead of throwing. Null arguments do nothing.
            if (elements != null && boundsDir != null)
            {
                foreach (GraphicElement ge in elements)
                {
                    Rect elementBound = ge.Bounds;

                    //	the rect of group element.
                    Geometry geometry = GroupGraphicsHelper.GetTransformedGeometry(ge);

                    if (geometry != null)
                        elementBound = geometry.Bounds;

                    boundsDir[ge] = elementBound;
                }
            }
        }

        /// <summary>
        /// Sets the "GraphicsPath" option to the graphics subfolder of local resources before
        /// showing the dialog, which is opened with that key. The filter lists .cz first, at
        /// FilterIndex 1, followed by the grouped image-opening filters. The lower-cased extension
        /// picks the document type, so ".CZ" also loads as graphics. Returns null when the dialog
        /// is cancelled.
        /// </summary>
        private static DocumentBase LoadGraphicsViaDialog()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();

            string path = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.LocalResources), GraphicsDocumentCollection.Subfolder);
            Options.Instance.SetValue("GraphicsPath", path);

            string extension = ".cz";
            if (!extension.StartsWith(".", StringComparison.CurrentCulture))
                extension = "." + extension;

            string temp = "Zenlelio Graphics|*" + extension;

            CommonFileDialogFilterCollection imageFilters = new CommonFileDialogFilterCollection(temp);
            FileTypeInfoPool.AddGroupedCommonFileFilters(imageFilters, FileTypeUsage.OpenImage | FileTypeUsage.FileMask);

            openFileDialog.FilterIndex = 1;
            openFileDialog.Filter = imageFilters.ToString();

            if (openFileDialog.ShowDialog(System.Windows.Application.Current.MainWindow, "GraphicsPath") == true)
            {
                extension = System.IO.Path.GetExtension(openFileDialog.FileName).ToLower();
                DocumentBase document = null;

                if (extension == (".cz").ToLower())
                {
                    document = new GraphicsDocument();
                }
                else
                {
                    document = new ImageDocument();
                }

                string fileName = openFileDialog.FileName;
                document.Open(fileName, true);

                return document;
            }

            return null;
        }

        // -------------------------------------------------------------------------------------
        // LoadGraphicsViaDialog
        // -------------------------------------------------------------------------------------
        private static DocumentBase LoadGraphicsViaDialog(string commandNameId, string defaultCommandName, CommonFileDialogFilterCollection filters)
        {
            // Same as the parameterless overload, but the title comes from the Localizer for
            // commandNameId, with defaultCommandName supplied, and the filters come from the
            // caller.
            OpenFileDialog openFileDialog = new OpenFileDialog();

            string path = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.LocalResources), GraphicsDocumentCollection.Subfolder);
            Options.Instance.SetValue("GraphicsPath", path);

            openFileDialog.Title = Localizer.Instance.GetString(commandNameId, defaultCommandName);
            openFileDialog.Filter = filters.ToString();

            if (openFileDialog.ShowDialog(System.Windows.Application.Current.MainWindow, "GraphicsPath") == true)
            {
                string extension = System.IO.Path.GetExtension(openFileDialog.FileName).ToLower();
                DocumentBase document = null;

                if (extension == (".cz").ToLower())
                {
                    document = new GraphicsDocument();
                }
                else
                {
                    document = new ImageDocument();
                }

                string fileName = openFileDialog.FileName;
                document.Open(fileName, true);

                return document;
            }

            return null;
        }

        // -------------------------------------------------------------------------------------
        // SaveGraphicsViaDialog
        // -------------------------------------------------------------------------------------
        private void SaveGraphicsViaDialog(GraphicElementCollection graphicElements, string commandNameId, string defaultCommandName)
        {
            // Shorter overload that always saves with Graphics usage.
            this.SaveGraphicsViaDialog(graphicElements, GraphicLayerUsage.Graphics, commandNameId, defaultCommandName);
        }

        /// <summary>
        /// Nothing is saved when the dialog is cancelled. The suggested file name is "*.cz". The
        /// view's scaling is stored with the graphics, and LoadGraphics and InsertBleachROI convert
        /// from it when loading.
        /// </summary>
        private void SaveGraphicsViaDialog(GraphicElementCollection graphicElements, GraphicLayerUsage layerUsage, string commandNameId, string defaultCommandName)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();

            string path = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.LocalResources), GraphicsDocumentCollection.Subfolder);
            Options.Instance.SetValue("GraphicsPath", path);

            saveFileDialog.Title = Localizer.Instance.GetString(commandNameId, defaultCommandName);

            string extension = ".cz";

            if (!extension.StartsWith(".", StringComparison.CurrentCulture))
                extension = "." + extension;

            string temp = "Graphics file|*" + extension;
            CommonFileDialogFilterCollection graphicsFilters = new CommonFileDialogFilterCollection(temp);

            saveFileDialog.Filter = graphicsFilters.ToString();
            saveFileDialog.FileName = "*" + extension;

            if (saveFileDialog.ShowDialog(System.Windows.Application.Current.MainWindow, "GraphicsPath") == true)
            {
                // Save the graphics.
                GraphicsDocument document = new GraphicsDocument(graphicElements, layerUsage);
                document.Scaling = this.Overlay.View.Scaling;
                document.SaveAs(saveFileDialog.FileName);
            }
        }
        #endregion

        // This method called when the CopyROI function has completed.
        #region // CopyROICompleted Method
        private void CopyROICompleted(object sender, FunctionCompletedEventArgs e)
        {
            // Runs once for each function started by CopyROI and unsubscribes itself from that
            // function first.
            CreateSubset copyFunction = (CreateSubset)e.Function;
            GeneralizedFunction function = (GeneralizedFunction)sender;
            function.Completed -= CopyROICompleted;

            ImageDocument document = copyFunction.Output as ImageDocument;

            if (document != null)
            {
                #region //copy graphic elements in the rectangle.
                string rangeStr = copyFunction.SubsetString;

                // Parses the range string built in CopyROI. Example: "X(10-109)|Y(20-69)" splits
                // into 10, 109, 20 and 69, giving a rect at (10, 20) of 99 by 49, because width
                // and height are end minus start. Any other part count skips the graphics copy,
                // but the document is still opened.
                string[] separator = { "X(", "-", ")|Y(", ")" };
                string[] strArray = rangeStr.Split(separator, StringSplitOptions.RemoveEmptyEntries);

                if (strArray.Length == 4)
                {
                    Rect boundsB = new Rect(Convert.ToDouble(strArray[0]), Convert.ToDouble(strArray[2]),
                        Convert.ToDouble(strArray[1]) - Convert.ToDouble(strArray[0]), Convert.ToDouble(strArray[3])
                        - Convert.ToDouble(strArray[2]));

                    // Only the overlay's Graphics layer is searched, and the new document's
                    // Graphics layer is cleared first. Each intersecting element is cloned, and
                    // its centre is shifted by the rect's top-left to be relative to the subset
                    // origin. Example: centre (60, 45) with the rect at (10, 20) becomes (50, 25).
                    GraphicLayer sourceLayer = this.Overlay.Layers.EnsureLayer(GraphicLayerUsage.Graphics);

                    GraphicLayer destinationLayer = document.Metadata.Layers.EnsureLayer(GraphicLayerUsage.Graphics);
                    destinationLayer.Elements.Clear();

                    foreach (GraphicElement ge in sourceLayer.Elements)
                    {
                        if (ge.IntersectsRect(boundsB))
                        {
                            GraphicElement element = ge.Clone();
                            element.MoveElementToNewCenter(ge.CenterX - boundsB.Left, ge.CenterY - boundsB.Top);

                            destinationLayer.Elements.Add(element);
                        }
                    }
                }
                #endregion

                // The document that is current after AddDocument is marked modified.
                OpenDocumentsManager.Instance.AddDocument(document);
                OpenDocumentsManager.Instance.CurrentDocument.SetModified();

                // The name is cleared and the document is stored under "ClipboardImageDocument",
                // where Paste picks it up when the clipboard holds an image.
                if (System.Windows.Application.Current != null)
                {
                    document.Name = null;
                    System.Windows.Application.Current.Properties["ClipboardImageDocument"] = document;
                }

                // Only the first sub-block's bitmap goes on the clipboard. With no sub-blocks, the
                // clipboard stays as CopyROI left it after clearing it.
                ImageSubBlockCollection rROI = document.SubBlocks;

                if (rROI.Count >0)
                {
                    Clipboard.SetImage(rROI[0].GetBitmapSource(null, null, 1, false, false));
                }
            }
        }
        #endregion
    }
}
