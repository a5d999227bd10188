/*
 * Lets the user select sample-holder shapes and support points in the 2D image viewer with the
 * mouse, and shows the name of the shape under the cursor as a tool tip. The constructor only
 * stores the viewer, the template view-model and its graphics. Initialize attaches the viewer
 * mouse handlers according to the two enable flags, and Uninitialize detaches them again. Mouse
 * positions arrive in image coordinates and are shifted by the current image bounds into
 * sample-holder coordinates before the view-model is asked which elements lie in a rectangle.
 * Every change to the selection is followed by SetModified on the template graphics.
 */
using System;
using System.Linq;
using System.Text;
using Zenlelio.Micro.Acquisition;
using CyriTix;
using System.Windows;
using Zenlelio.Micro.Acquisition.ViewModels;
using System.Windows.Controls;
using CyriTix.ViewModels;
using CyriTix.View;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Makes a proper visualization in the XY-Viewer for the <see cref="TilesSampleHolderTemplateViewModel"/>.
    /// </summary>
    public class SampleHolderTemplateVisualizer
    {
        #region constants

        /// <summary>
        /// Localized prefix followed by a placeholder for the shape name; with the fallback text, a
        /// shape named A1 is shown as "Container A1".
        /// </summary>
        private static readonly string ContainerFormatString = Localizer.Instance.GetString("SampleHolderTemplateVisualizer_ContainerPrefix", "Container") + " {0}";

        #endregion

        #region fields

        // passed via constructor
        private Image2dViewModel viewer;
        private TilesSampleHolderTemplateViewModel templateViewModel;
        /// <summary>
        /// Only SetModified is called on it, once after each change to the selection.
        /// </summary>
        private SampleHolderTemplateGraphics templateGraphics;

        /// <summary>
        /// One tool tip instance serves every hover position; only its Content and IsOpen change.
        /// </summary>
        private ToolTip toolTip = new ToolTip();
        private bool isSelectionEnabled;
        /// <summary>
        /// Sample-holder position of the last plain left press; Viewer_MouseUp reads it only while
        /// isInMouseSelection is true.
        /// </summary>
        private Point mouseStartPoint;
        /// <summary>
        /// Set only by a press without Shift or Ctrl, so only such a press ends in a rectangle
        /// selection on release.
        /// </summary>
        private bool isInMouseSelection;
        private bool isShapeToolTipEnabled;

        #endregion

        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SampleHolderTemplateVisualizer"/> class.
        /// </summary>
        /// <param name="viewer"></param>
        /// <param name="templateViewModel"></param>
        /// <exception cref="System.ArgumentNullException"></exception>
        public SampleHolderTemplateVisualizer(Image2dViewModel viewer, TilesSampleHolderTemplateViewModel templateViewModel, SampleHolderTemplateGraphics templateGraphics)
        {
            // The handlers use these fields without further checks, so null is rejected here
            // rather than at the first mouse event.
            if (viewer == null)
            {
                throw new ArgumentNullException("viewer");
            }
            if (templateViewModel == null)
            {
                throw new ArgumentNullException("templateViewModel");
            }
            if (templateGraphics == null)
            {
                throw new ArgumentNullException("templateGraphics");
            }
            this.viewer = viewer;
            this.templateViewModel = templateViewModel;
            this.templateGraphics = templateGraphics;
        }

        #endregion

        #region properties

        /// <summary>
        /// Gets or sets a value indicating whether shape elements (shape and/or support point selection) are interactively selectable in the viewer.
        /// </summary>
        /// <value>
        ///   <c>true</c> if shape elements are interactively selectable in the viewer; otherwise, <c>false</c>.
        /// </value>
        public bool IsSelectionEnabled
        {
            get { return isSelectionEnabled; }
            set
            {
                // Handlers are re-subscribed only on an actual change; assigning the same value
                // does nothing.
                if (isSelectionEnabled != value)
                {
                    isSelectionEnabled = value;
                    // Attaches or detaches the press/release handlers right away, whether or not
                    // Initialize has run.
                    UpdateViewerMouseDownUpEvents(isSelectionEnabled);
                    // Turning selection off also deselects all shapes and support points and marks
                    // the graphics modified, through ClearSelection.
                    if (!isSelectionEnabled)
                    {
                        // clear selection if disabled
                        ClearSelection();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether shape element tool tips shall be displayed when hovering the mouse in the viewer.
        /// </summary>
        /// <value>
        /// 	<c>true</c> shape element tool tips shall be displayed when hovering the mouse in the viewer; otherwise, <c>false</c>.
        /// </value>
        public bool IsShapeToolTipEnabled
        {
            get { return isShapeToolTipEnabled; }
            set
            {
                if (isShapeToolTipEnabled != value)
                {
                    isShapeToolTipEnabled = value;
                    // Hover tool tips depend only on the move/leave handlers and work regardless
                    // of IsSelectionEnabled.
                    UpdateViewerMouseMoveLeaveEvents(isShapeToolTipEnabled);
                }
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public void Initialize()
        {
            // Reapplies both flags. Because the Update methods remove before they add, calling
            // this after the setters have already subscribed does not attach any handler twice.
            UpdateViewerMouseDownUpEvents(isSelectionEnabled);
            UpdateViewerMouseMoveLeaveEvents(isShapeToolTipEnabled);

            // listen to template property changes to visualize changes of support point bias preview
            templateViewModel.PropertyChanged -= TemplateViewModel_PropertyChanged;
            // The support-point count is read only here, so the listener is attached only if the
            // template has support points when Initialize runs. Removing the handler first keeps a
            // second Initialize from subscribing twice.
            if (templateViewModel.Template.SupportPoints.Count > 0)
            {
                templateViewModel.PropertyChanged += TemplateViewModel_PropertyChanged;
            }
        }

        /// <summary>
        /// Uninitializes this instance.
        /// </summary>
        public void Uninitialize()
        {
            // Detaches every handler but leaves both enable flags unchanged, so a later Initialize
            // restores the same behaviour.
            UpdateViewerMouseDownUpEvents(false);
            UpdateViewerMouseMoveLeaveEvents(false);

            // stop listening to template property changes
            templateViewModel.PropertyChanged -= TemplateViewModel_PropertyChanged;
        }

        /// <summary>
        /// Updates the viewer mouse down/up events.
        /// </summary>
        /// <param name="enable">if set to <c>true</c> [enable].</param>
        private void UpdateViewerMouseDownUpEvents(bool enable)
        {
            // Removing before adding makes repeated calls harmless: removing a handler that is not
            // attached does nothing, and enable=true always ends with exactly one subscription.
            viewer.MouseDown -= Viewer_MouseDown;
            viewer.MouseUp -= Viewer_MouseUp;
            if (enable)
            {
                viewer.MouseDown += Viewer_MouseDown;
                viewer.MouseUp += Viewer_MouseUp;
            }
        }

        /// <summary>
        /// Updates the viewer mouse move/leave events.
        /// </summary>
        /// <param name="enable">if set to <c>true</c> [enable].</param>
        private void UpdateViewerMouseMoveLeaveEvents(bool enable)
        {
            viewer.MouseMove -= Viewer_MouseMove;
            viewer.MouseLeave -= Viewer_MouseLeave;
            if (enable)
            {
                viewer.MouseMove += Viewer_MouseMove;
                viewer.MouseLeave += Viewer_MouseLeave;
            }
        }

        /// <summary>
        /// Handles the MouseDown event of the viewer.
        /// </summary>
        /// <param name="p">The mouse position in image coordinates.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void Viewer_MouseDown(Point p, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Right-button presses and presses outside edit mode are ignored entirely; in that
            // case isInMouseSelection keeps its previous value.
            if (e.RightButton == System.Windows.Input.MouseButtonState.Pressed || viewer.OperationMode != ViewOperationModes.Edit)
            {
                return;
            }

            isInMouseSelection = false;

            // absolute mouse position on sample-holder
            Point mousePosition = new Point(p.X + viewer.CurrentImageAccessor.Bounds.StartX, p.Y + viewer.CurrentImageAccessor.Bounds.StartY);
            // whether to toggle the selection
            bool toggle = System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) | System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl);
            // wheter to append to the current selection
            bool shift = System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) | System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift);

            // Shift stretches the current selection's bounds to include the click point and
            // selects everything in that box afresh, with Ctrl switching to toggling. For example,
            // selected shapes spanning (10,10)-(30,30) and a click at (50,5) give the box
            // (10,5)-(50,30). Shapes and support points each get a box built from their own
            // current bounds.
            if (shift)
            {
                // surround current selection
                Rect surroundingShapesRect = templateViewModel.GetSelectedShapesBounds();
                surroundingShapesRect.Union(mousePosition);
                // clearCurrentSelection is true, so shapes outside the stretched box end up
                // deselected.
                SelectShapesInRectangle(surroundingShapesRect, true, toggle, true);

                Rect surroundingPointsRect = templateViewModel.GetSelectedSupportPointsBounds();
                surroundingPointsRect.Union(mousePosition);
                SelectSupportPointsInRectangle(surroundingPointsRect, true, toggle, true);
            }
            else if (toggle)
            {
                // toggle without previous clearing
                Rect clickedShapesRect = new Rect(mousePosition.X, mousePosition.Y, 1, 1);
                // Ctrl alone toggles whatever lies under a 1x1 box at the click point and keeps
                // the rest of the selection.
                SelectElementsInRectangle(clickedShapesRect, true, true, false);
            }
            else
            {
                // A plain press only records the start point; the selection is made when the
                // button is released.
                mouseStartPoint = mousePosition;
                isInMouseSelection = true;
            }
        }

        /// <summary>
        /// Handles the MouseUp event of the viewer.
        /// </summary>
        /// <param name="p">The mouse position in image coordinates.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void Viewer_MouseUp(Point p, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only a release that follows a plain edit-mode press selects anything.
            if (isInMouseSelection)
            {
                isInMouseSelection = false;
                // absolute mouse position on sample-holder
                Point mouseEndPoint = new Point(p.X + viewer.CurrentImageAccessor.Bounds.StartX, p.Y + viewer.CurrentImageAccessor.Bounds.StartY);
                
                // coordinates
                double startX = mouseStartPoint.X;
                double endX = mouseEndPoint.X;
                double startY = mouseStartPoint.Y;
                double endY = mouseEndPoint.Y;

                // calculate a selection rectangle
                Rect selectionRectangle = new Rect(Math.Min(startX, endX), Math.Min(startY, endY), Math.Abs(endX - startX), Math.Abs(endY - startY));

                // The box is normalised from the two corners whatever the drag direction: start
                // (100,40) and end (60,90) give x 60, y 40, width 40, height 50. A click without a
                // drag gives a zero-size box at the point. The previous selection is cleared and
                // replaced by the contents of the box.
                SelectElementsInRectangle(selectionRectangle, true, false, true);
            }
        }

        /// <summary>
        /// Handles the MouseMove event of the viewer.
        /// </summary>
        /// <param name="p">P.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
        private void Viewer_MouseMove(Point p, System.Windows.Input.MouseEventArgs e)
        {
            // The tool tip is closed on every move and reopened only while the cursor is over a
            // shape, so it vanishes as soon as no shape is under the cursor.
            toolTip.IsOpen = false;

            // absolute mouse position on sample-holder
            Point mousePosition = new Point(p.X + viewer.CurrentImageAccessor.Bounds.StartX, p.Y + viewer.CurrentImageAccessor.Bounds.StartY);

            // show a tool tip with the name of the shape
            SampleHolderShape intersectingShape = templateViewModel.GetFirstIntersectingShape(mousePosition);
            // A single shape is returned for the position, so where shapes overlap only that one
            // is named.
            if (intersectingShape != null)
            {
                toolTip.IsOpen = true;
                toolTip.Content = string.Format(ContainerFormatString, intersectingShape.Name);
            }
        }

        /// <summary>
        /// Handles the MouseLeave event of the viewer.
        /// </summary>
        /// <param name="p">The mouse position in image coordinates.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
        private void Viewer_MouseLeave(Point p, System.Windows.Input.MouseEventArgs e)
        {
            // Leaving the viewer closes the tool tip, because no further move events arrive to
            // close it.
            toolTip.IsOpen = false;
        }

        /// <summary>
        /// Clears the selection.
        /// </summary>
        private void ClearSelection()
        {
            // Deselects both shapes and support points, then marks the graphics modified once.
            templateViewModel.ClearSelectedShapes();
            templateViewModel.ClearSelectedSupportPoints();
            templateGraphics.SetModified();
        }

        /// <summary>
        /// Selects the elements in rectangle.
        /// </summary>
        /// <param name="rectangle">The rectangle.</param>
        /// <param name="select">if set to <c>true</c> select (else deselect).</param>
        /// <param name="toggle">if set to <c>true</c> toggles the selection state of the elements in the rectangle.</param>
        /// <param name="clearCurrentSelection">if set to <c>true</c> clears the current selection.</param>
        private void SelectElementsInRectangle(Rect rectangle, bool select, bool toggle, bool clearCurrentSelection)
        {
            // The same box and flags apply to both shapes and support points, followed by a single
            // SetModified.
            templateViewModel.SelectShapesInRectangle(rectangle, select, toggle, clearCurrentSelection);
            templateViewModel.SelectSupportPointsInRectangle(rectangle, select, toggle, clearCurrentSelection);
            templateGraphics.SetModified();
        }

        /// <summary>
        /// Shape-only variant used by the Shift path, where shapes and support points each need a
        /// box of their own.
        /// </summary>
        private void SelectShapesInRectangle(Rect rectangle, bool select, bool toggle, bool clearCurrentSelection)
        {
            templateViewModel.SelectShapesInRectangle(rectangle, select, toggle, clearCurrentSelection);
            templateGraphics.SetModified();
        }

        private void SelectSupportPointsInRectangle(Rect rectangle, bool select, bool toggle, bool clearCurrentSelection)
        {
            templateViewModel.SelectSupportPointsInRectangle(rectangle, select, toggle, clearCurrentSelection);
            templateGraphics.SetModified();
        }

        /// <summary>
        /// Attached only when the template had support points at Initialize. It reacts only to
        /// SelectedSupportPoints, so a support-point selection change reported by the view-model
        /// also marks the graphics modified.
        /// </summary>
        private void TemplateViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedSupportPoints")
            {
                templateGraphics.SetModified();
            }
        }

        #endregion
    }
}
