/*
 * Treats several graphic elements as one manipulator: each element gets its own child manipulator
 * from ManipulatorFactory, and mouse, keyboard, selection, focus, merge and geometry calls are
 * fanned out to those children. In Moving mode a mouse-down finds the child that owns the drag
 * handle and stores its index in currentElementId. When the handle belongs to the element itself,
 * every child joins, so the group moves by the same deltas. Arrow keys move all children by 1, or
 * 10 with Shift. Start and end states are recorded around each drag or key hold, and same-named
 * properties are copied both ways by reflection.
 */
namespace Zenlelio.Micro.ViewModels
{
    using System;
    using HandleContext = Zenlelio.Micro.Graphics.GraphicElement.HandleContext;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Input;

    using Zenlelio.Micro.Graphics;

    public class GraphicElementsManipulator : GraphicManipulator
    {
        /// <summary>
        /// The elements being manipulated, set once in a constructor and returned by Elements; a
        /// null argument is replaced by an empty collection, so this field is never null after
        /// construction.
        /// </summary>
        private readonly GraphicElementCollection elements;

        /// <summary>
        /// One child manipulator per element for which the factory returned one, so its indexes
        /// line up with elements only when the factory never returns null. It stays null until a
        /// constructor sets it, which OnPropertyChanged and OnKeyDownCore check
        /// for.
        /// </summary>
        private Collection<GraphicManipulator> graphicManipulators;

        /// <summary>
        /// Index into graphicManipulators of the child that owns the active drag handle, or -1 for
        /// none. It is set to 0 when there is exactly one element, and reset to -1 after a
        /// Moving-mode mouse-up or a mouse-down that hits no child's handle.
        /// </summary>
        private int currentElementId = -1;

        /// <summary>
        /// True from the first arrow-key KeyDown until the KeyUp that ends the key move, so
        /// auto-repeated KeyDown events record the start state and hide handles only once.
        /// </summary>
        private bool keyIsPressed;

        /// <summary>
        /// Set by OnKeyDownCore while an arrow key is down; OnKeyUpCore finishes a key move (end
        /// state, capture release, handles shown) only while this is true.
        /// </summary>
        private bool keyIsValid;

        /// <summary>
        /// Builds the child manipulators without a dictionary of active manipulators; a null
        /// collection gives an empty group whose children are never built.
        /// </summary>
        public GraphicElementsManipulator(GraphicElementCollection graphicElements)
        {
            // this constructor can also be used for pasting. Due to the elements do not have element id anymore.
            if (graphicElements == null)
            {
                this.elements = new GraphicElementCollection();
                this.graphicManipulators = new Collection<GraphicManipulator>();
                return;
            }

            if (this.elements != graphicElements)
            {
                this.elements = graphicElements;
                this.InitializeGraphicManipulators();
            }
        }

        /// <summary>
        /// Same as the other constructor, except that activeGraphicManipulatorDir is handed on to
        /// ManipulatorFactory for each element.
        /// </summary>
        public GraphicElementsManipulator(
                GraphicElementCollection graphicElements,
                Dictionary<int, GraphicManipulator> activeGraphicManipulatorDir)
        {
            // this constructor can also be used for pasting. Due to the elements do not have element id anymore.
            if (graphicElements == null)
            {
                this.elements = new GraphicElementCollection();
                this.graphicManipulators = new Collection<GraphicManipulator>();
                return;
            }

            if (this.elements != graphicElements)
            {
                this.elements = graphicElements;
                this.InitializeGraphicManipulators(activeGraphicManipulatorDir);
            }
        }

        /// <summary>
        /// Gets Elements.
        /// </summary>
        public GraphicElementCollection Elements
        {
            get
            {
                return this.elements;
            }
        }

        /// <summary>
        /// Gets or sets ParentElements.
        /// </summary>
        public GraphicElementCollection ParentElements { get; set; }

        /// <summary>
        /// Initializes the manipulators.
        /// </summary>
        public void InitializeGraphicManipulators()
        {
            this.InitializeGraphicManipulators(null);
        }

        /// <summary>
        /// Rebuilds the children from elements: clears the list, asks ManipulatorFactory for one
        /// manipulator per element, skips nulls, and wires each child's PropertyChanged back to
        /// this group.
        /// </summary>
        public void InitializeGraphicManipulators(
                 Dictionary<int, GraphicManipulator> activeGraphicManipulatorDir)
        {
            if (this.graphicManipulators == null)
            {
                this.graphicManipulators = new Collection<GraphicManipulator>();
            }

            this.graphicManipulators.Clear();

            bool isSelected = false;
            for (int i = 0; i < this.elements.Count; i++)
            {
                GraphicManipulator elementManipulator = ManipulatorFactory.GetGraphicManipulator(this.elements[i], activeGraphicManipulatorDir);
                if (elementManipulator != null)
                {
                    this.graphicManipulators.Add(elementManipulator);
                    // The group counts as selected if any child is; for example, children with
                    // false, true, false give true.
                    isSelected |= elementManipulator.IsSelected;
                    // Children get this group's Container; GraphicElementTextManipulator places
                    // its edit box in a manipulator's Container when that is a ContentControl.
                    elementManipulator.Container = this.Container;
                    // The handler is removed before it is added, so a child that is already wired
                    // does not get it twice.
                    elementManipulator.PropertyChanged -= this.OnSingleGraphicManipulatorPropertyChanged;
                    elementManipulator.PropertyChanged += this.OnSingleGraphicManipulatorPropertyChanged;
                }
            }

            this.IsSelected = isSelected;

            this.OperationMode = GraphicOperationMode.Idle;

            // A single element becomes current at once, so calls that index by currentElementId
            // work before any mouse-down.
            if (this.elements.Count == 1)
            {
                this.currentElementId = 0;
            }

            this.Init();
        }

        /// <summary>
        /// Detaches from every child's PropertyChanged, so children that outlive this group no
        /// longer call back into it.
        /// </summary>
        protected override void UninitializeCore()
        {
            foreach (GraphicManipulator handleManipulator in this.graphicManipulators)
            {
                handleManipulator.PropertyChanged -= this.OnSingleGraphicManipulatorPropertyChanged;
            }
        }

        /// <summary>
        /// Initializes the handles.
        /// </summary>
        protected override void InitCore()
        {
            for (int i = 0; i < this.graphicManipulators.Count; i++)
            {
                this.graphicManipulators[i].Init();
            }
        }

        /// <summary>
        /// Mirrors each property change of the group onto its children by reflection. When both
        /// this type and a child's type have a public property of that name, the child's property
        /// is set to the group's current value, and then the base raises the event. Before the
        /// child list exists the method returns without calling the base, so no event is raised
        /// then.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            if (this.graphicManipulators == null)
            {
                return;
            }

            PropertyInfo sourcePropInfo = this.GetType().GetProperty(propertyName);
            if (sourcePropInfo != null)
            {
                for (int i = 0; i < this.graphicManipulators.Count; i++)
                {
                    PropertyInfo targetPropInfo = this.graphicManipulators[i].GetType().GetProperty(propertyName);
                    if (targetPropInfo != null)
                    {
                        targetPropInfo.SetValue(this.graphicManipulators[i], sourcePropInfo.GetValue(this, null), null);
                    }
                }
            }

            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Asks the current child whether the handle reshapes that child rather than moving the
        /// element; this relies on currentElementId pointing at an existing child.
        /// </summary>
        protected override bool IsMovingHandleCore(Handle handle)
        {
            return this.graphicManipulators[this.currentElementId].IsMovingHandle(handle);
        }

        /// <summary>
        /// Points are added to and deleted from every child with the same argument, so all grouped
        /// elements change alike.
        /// </summary>
        protected override void AddPointCore(Point point)
        {
            foreach (GraphicManipulator elementManipulator in this.graphicManipulators)
            {
                elementManipulator.AddPoint(point);
            }
        }

        protected override void DeletePointCore(int index)
        {
            foreach (GraphicManipulator elementManipulator in this.graphicManipulators)
            {
                elementManipulator.DeletePoint(index);
            }
        }

        /// <summary>
        /// Moves the handle.
        /// </summary>
        /// <param name="dx">The dx.</param>
        /// <param name="dy">The dy.</param>
        protected override void MoveHandleCore(Handle handle, Point dragStartPoint, double dx, double dy)
        {
            // Ignores calls without a handle, without a current child, or with a zero delta.
            if (handle == null || this.currentElementId < 0 || this.currentElementId > this.graphicManipulators.Count || (dx == 0 && dy == 0))
            {
                return;
            }

            // Whatever handle is dragged, every child element moves by the same dx and dy, so the
            // group keeps its layout.
            foreach (GraphicManipulator elementManipulator in this.graphicManipulators)
            {
                elementManipulator.MoveElement(dx, dy);
            }
        }

        /// <summary>
        /// Called when [mouse down].
        /// </summary>
        /// <param name="point">The point.</param>
        protected override void OnMouseDownCore(Point point, MouseEventArgs e)
        {
            // Only Moving mode starts a group drag; in other modes the mouse-down goes to the
            // current child alone, if there is one.
            if (this.OperationMode == GraphicOperationMode.Moving)
            {
                // update our manipulators so we get handles to the right size
                if (this.graphicManipulators.Count > 1)
                {
                    this.InitCore();
                }

                this.currentElementId = -1;
                int i = 0;
                GraphicElement currentGraphicElement;
                // Finds the first child whose element owns the drag handle, either directly or as
                // OwnerParent. That child becomes current and receives the handle and the
                // mouse-down first.
                for (; i < this.graphicManipulators.Count; i++)
                {
                    currentGraphicElement = this.graphicManipulators[i].Element;
                    if (this.CurrentDragHandle != null && (this.CurrentDragHandle.Owner == currentGraphicElement || this.CurrentDragHandle.OwnerParent == currentGraphicElement))
                    {
                        this.currentElementId = i;
                        this.graphicManipulators[i].CurrentDragHandle = this.CurrentDragHandle;
                        this.graphicManipulators[i].OnMouseDown(point, e);

                        if (this.IsStateChangeRecordEnabled)
                        {
                            // Recorded as a handle move at first; this is overwritten with Moving
                            // below when the handle turns out to belong to the element itself.
                            this.StateChange.EditMode = GraphicEditFlags.MovingHandle;
                        }

                        break;
                    }
                }

                // savedElements is what RecordStartState snapshots: the whole group when all
                // children move together, otherwise only the current element. It stays null when
                // no child owns the handle.
                GraphicElementCollection savedElements = null;
                if ((this.CurrentDragHandle != null) && (this.currentElementId >= 0) && (this.currentElementId < this.graphicManipulators.Count))
                {
                    this.CurrentDragStartPoint = point;

                    // Handles in the Default or HandleDrawing context can move the whole group;
                    // handles in any other context keep the drag on the current element.
                    if ((HandleContext)this.CurrentDragHandle.OwnerContext == HandleContext.Rectangle || (HandleContext)this.CurrentDragHandle.OwnerContext == HandleContext.HandleDrawing)
                    {
                        // check that the owner of handle is the manipulator whose index is currentElementId
                        if (this.CurrentDragHandle.Owner == this.graphicManipulators[this.currentElementId].Element)
                        {
                            // The handle's Owner is the element itself (not only its OwnerParent),
                            // so every other child also gets the mouse-down and joins the move.
                            for (i = 0; i < this.graphicManipulators.Count; i++)
                            {
                                if (i == this.currentElementId)
                                {
                                    continue;
                                }

                                this.graphicManipulators[i].OnMouseDown(point, e);
                            }

                            if (this.IsStateChangeRecordEnabled)
                            {
                                this.StateChange.EditMode = GraphicEditFlags.Moving;
                            }

                            savedElements = this.Elements;
                        }
                        else
                        {
                            // The handle matched only through OwnerParent, so only the current
                            // element's state is recorded.
                            savedElements = new GraphicElementCollection();
                            savedElements.Add(this.graphicManipulators[this.currentElementId].Element);
                        }
                    }
                    else
                    {
                        // release handle of input component intentionaly
                        savedElements = new GraphicElementCollection();
                        savedElements.Add(this.graphicManipulators[this.currentElementId].Element);
                    }

                    // Handles are hidden during the drag except on touch elements; OnMouseUpCore
                    // shows them again.
                    if (!this.CurrentDragHandle.Owner.IsTouchGUI)
                    {
                        this.SetElementsHandlesVisibility(Visibility.Hidden);
                    }
                }
                else
                {
                    // No child owns the handle, so the current index is cleared and later mouse
                    // moves do nothing.
                    this.currentElementId = -1;
                }

                // The start state is taken before any movement, so the end state recorded at
                // mouse-up completes one undo step.
                this.RecordStartState(savedElements);

                // Cleared so that only movement after this mouse-down counts as a change when
                // mouse-up decides whether to record the end state.
                this.GeometryChanged = false;
            }
            else if (this.currentElementId >= 0 && this.currentElementId < this.graphicManipulators.Count)
            {
                this.graphicManipulators[this.currentElementId].OnMouseDown(point, e);
            }
        }

        /// <summary>
        /// Called when [mouse move].
        /// </summary>
        /// <param name="point">The point.</param>
        protected override void OnMouseMoveCore(Point point, MouseEventArgs e)
        {
            if (this.graphicManipulators.Count < 1)
            {
                return;
            }

            // While any child is held at a barrier the group does not move. Once the pointer is
            // back over that child's element, the barrier clears and the drag restarts from this
            // point, so the jump back is not applied as a delta. The loop returns at the first
            // such child either way.
            foreach (GraphicManipulator elementManipulator in this.graphicManipulators)
            {
                if (elementManipulator.IsMovingOutBarrier)
                {
                    if (elementManipulator.Element.IntersectsRect(new Rect(point, point)))
                    {
                        elementManipulator.IsMovingOutBarrier = false;
                        this.CurrentDragStartPoint = point;
                    }

                    return;
                }
            }

            // Deltas are measured from the last applied drag point, not the mouse-down point; for
            // example, start (10,10) with the pointer at (13,14) gives dx 3 and dy 4.
            double dx = point.X - this.CurrentDragStartPoint.X;
            double dy = point.Y - this.CurrentDragStartPoint.Y;
            if (this.currentElementId >= 0 && this.currentElementId < this.graphicManipulators.Count)
            {
                if (this.graphicManipulators[this.currentElementId].IsMovingHandle(this.CurrentDragHandle))
                {
                    // GetHandleMoveStep may change dx and dy in place. When it returns false
                    // nothing moves and the start point stays put, so the delta keeps growing
                    // until a later event lets it through.
                    if (!this.GetHandleMoveStep(ref dx, ref dy))
                    {
                        return;
                    }

                    this.MoveHandle(this.CurrentDragHandle, this.CurrentDragStartPoint, dx, dy);
                    // The start point advances by the delta actually applied, so the next event
                    // moves only by the further change; for example, (10,10) plus (3,4) becomes
                    // (13,14).
                    this.CurrentDragStartPoint = new Point(this.CurrentDragStartPoint.X + dx, this.CurrentDragStartPoint.Y + dy);
                }
                else
                {
                    // Handles that do not move this child are left to the current child's own
                    // mouse-move handling.
                    this.graphicManipulators[this.currentElementId].OnMouseMove(point, e);
                }

                // Any nonzero delta marks a change, including the case where the child handled the
                // move itself.
                if (dx != 0 || dy != 0)
                {
                    this.GeometryChanged = true;
                }
            }
        }

        protected override void OnMouseUpCore(Point point, MouseButtonEventArgs e)
        {
            // The mode is read before and after the children's mouse-up, because a child's change
            // to OperationMode is copied to this group by
            // OnSingleGraphicManipulatorPropertyChanged.
            GraphicOperationMode beforeMode = this.OperationMode;

            int i;
            for (i = 0; i < this.graphicManipulators.Count; i++)
            {
                this.graphicManipulators[i].OnMouseUp(point, e);
                if (this.graphicManipulators[i].GeometryChanged)
                {
                    // Uses the base setter, so the group's own flag is set without pushing true
                    // back down to every child as the override would.
                    base.SetGeometryChangedCore(true);
                }
            }

            GraphicOperationMode afterMode = this.OperationMode;

            if (afterMode == GraphicOperationMode.Moving)
            {
                // The end state is recorded only when the mode stayed Moving through the mouse-up
                // and something actually moved; this pairs with RecordStartState from the
                // mouse-down.
                if (beforeMode == afterMode && this.GeometryChanged)
                {
                    this.RecordEndState();
                }

                this.currentElementId = -1;
            }

            // Handles are shown again after every mouse-up, whether or not they were hidden.
            this.SetElementsHandlesVisibility(Visibility.Visible);
        }

        /// <summary>
        /// Called when [mouse double click].
        /// </summary>
        /// <param name="point">The point.</param>
        protected override void OnMouseDoubleClickCore(Point point, MouseButtonEventArgs e)
        {
            foreach (GraphicManipulator elementManipulator in this.graphicManipulators)
            {
                elementManipulator.OnMouseDoubleClick(point, e);
            }
        }

        /// <summary>
        /// Called when [mouse leave].
        /// </summary>
        /// <param name="point">The point.</param>
        protected override void OnMouseLeaveCore(Point point, MouseEventArgs e)
        {
            foreach (GraphicManipulator elementManipulator in this.graphicManipulators)
            {
                elementManipulator.OnMouseLeave(point, e);
            }
        }

        /// <summary>
        /// Called when [key down].
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Input.KeyEventArgs"/> instance containing the event data.</param>
        protected override void OnKeyDownCore(KeyEventArgs e)
        {
            if (this.graphicManipulators == null || this.graphicManipulators.Count < 1)
            {
                return;
            }

            if (this.graphicManipulators.Count > 1)
            {
                this.InitCore();
            }

            // Every child gets the key before the group moves anything, and the loop stops at the
            // first child whose text edit box has keyboard focus.
            foreach (GraphicManipulator elementManipulator in this.graphicManipulators)
            {
                elementManipulator.OnKeyDown(e);

                // If the custom text box is active. Ignore arrow keys here.
                if (elementManipulator.Element != null && elementManipulator.Element.TextCollection.Count > 0)
                {
                    if (elementManipulator.CurrentTextManipulator != null && elementManipulator.CurrentTextManipulator.CustomTextBox != null &&
                           elementManipulator.CurrentTextManipulator.CustomTextBox.IsFocused)
                    {
                        e.Handled = true;
                        break;
                    }
                }
            }

            if (!e.Handled)
            {
                double dx = 0.0, dy = 0.0;
                this.keyIsValid = false;

                // Only one arrow counts, checked in the order Left, Right, Up, Down, so diagonals
                // are not combined; Keyboard.IsKeyDown reads the live key state rather than e.Key.
                if (Keyboard.IsKeyDown(Key.Left))
                {
                    dx = -1;
                    this.keyIsValid = true;
                }
                else if (Keyboard.IsKeyDown(Key.Right))
                {
                    dx = 1;
                    this.keyIsValid = true;
                }
                else if (Keyboard.IsKeyDown(Key.Up))
                {
                    dy = -1;
                    this.keyIsValid = true;
                }
                else if (Keyboard.IsKeyDown(Key.Down))
                {
                    dy = 1;
                    this.keyIsValid = true;
                }

                // Shift multiplies the step by ten; for example, Shift+Left gives dx -10.
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    dx *= 10;
                    dy *= 10;
                }

                // On the first valid arrow press of a hold, input is captured, the start state is
                // recorded for undo, and handles are hidden. Repeats skip this because
                // keyIsPressed stays true until OnKeyUpCore.
                if (this.keyIsValid && !this.keyIsPressed)
                {
                    this.keyIsPressed = true;
                    this.IsCaptured = true;

                    if (this.IsStateChangeRecordEnabled)
                    {
                        this.StateChange.EditMode = GraphicEditFlags.Moving;

                        this.RecordStartState(this.Elements);
                    }

                    this.SetElementsHandlesVisibility(Visibility.Hidden);
                }

                // Every KeyDown, including auto-repeats, moves every child by the step.
                if (dx != 0 || dy != 0)
                {
                    foreach (GraphicManipulator elementManipulator in this.graphicManipulators)
                    {
                        elementManipulator.MoveElement(dx, dy);
                    }

                    e.Handled = true;
                }
            }
            else
            {
                // When a text box took the key, the event is left unhandled for handlers further
                // along the route.
                e.Handled = false;
            }
        }

        protected override void OnKeyUpCore(KeyEventArgs e)
        {
            // Any key release after a valid arrow press ends the move, not only the release of the
            // arrow key itself.
            if (this.keyIsValid)
            {
                this.keyIsValid = false;
                this.keyIsPressed = false;

                this.RecordEndState();

                this.IsCaptured = false;

                this.SetElementsHandlesVisibility(Visibility.Visible);
            }
        }

        /// <summary>
        /// All children must be selected; an empty group counts as selected.
        /// </summary>
        protected override bool GetSelectedCore()
        {
            bool isSelected = true;
            for (int i = 0; i < this.graphicManipulators.Count; i++)
            {
                isSelected &= this.graphicManipulators[i].IsSelected;
            }

            return isSelected;
        }

        protected override void SetSelectedCore(bool selected)
        {
            base.SetSelectedCore(selected);

            for (int i = 0; i < this.graphicManipulators.Count; i++)
            {
                this.graphicManipulators[i].IsSelected = selected;
            }
        }

        /// <summary>
        /// Focused if any child is focused; an empty group is not focused.
        /// </summary>
        protected override bool GetFocusedCore()
        {
            bool isFocused = false;
            for (int i = 0; i < this.graphicManipulators.Count; i++)
            {
                isFocused |= this.graphicManipulators[i].IsFocused;
            }

            return isFocused;
        }

        protected override void SetFocusedCore(bool focused)
        {
            base.SetFocusedCore(focused);

            for (int i = 0; i < this.graphicManipulators.Count; i++)
            {
                this.graphicManipulators[i].IsFocused = focused;
            }
        }

        /// <summary>
        /// Merging is enabled if any child allows it, while MergeWithReferenceShapeCore passes the
        /// reference shape to every child.
        /// </summary>
        protected override bool GetMergeEnabledCore()
        {
            for (int i = 0; i < this.graphicManipulators.Count; i++)
            {
                if (this.graphicManipulators[i].IsMergeEnabled)
                {
                    return true;
                }
            }

            return false;
        }

        protected override void MergeWithReferenceShapeCore(IList<Point> referencePolygonPoints)
        {
            for (int i = 0; i < this.graphicManipulators.Count; i++)
            {
                this.graphicManipulators[i].MergeWithReferenceShape(referencePolygonPoints);
            }
        }

        /// <summary>
        /// Any changed child makes the group count as changed.
        /// </summary>
        protected override bool GetGeometryChangedCore()
        {
            for (int i = 0; i < this.graphicManipulators.Count; i++)
            {
                if (this.graphicManipulators[i].GeometryChanged)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Unlike the base call used in OnMouseUpCore, this also pushes the flag to every child.
        /// </summary>
        protected override void SetGeometryChangedCore(bool value)
        {
            base.SetGeometryChangedCore(value);

            for (int i = 0; i < this.graphicManipulators.Count; i++)
            {
                this.graphicManipulators[i].GeometryChanged = value;
            }
        }

        /// <summary>
        /// Covers every element in Elements, including any element for which the factory gave no
        /// child manipulator.
        /// </summary>
        private void SetElementsHandlesVisibility(Visibility visibility)
        {
            bool originalDoesModificationAffectDocumentSaving;
            foreach (GraphicElement ge in this.Elements)
            {
                ge.HandleVisibility = visibility;
                // On showing, SetModified is called with DoesModificationAffectDocumentSaving
                // switched off, and the element's own flag value is restored right after.
                if (visibility == Visibility.Visible)
                {
                    originalDoesModificationAffectDocumentSaving = ge.DoesModificationAffectDocumentSaving;
                    ge.DoesModificationAffectDocumentSaving = false;
                    ge.SetModified();

                    // We want to preserve the state change
                    ge.DoesModificationAffectDocumentSaving = originalDoesModificationAffectDocumentSaving;
                }
            }
        }

        /// <summary>
        /// The reverse of OnPropertyChanged: when this group has a public property with the event's
        /// name, that value is copied from the sending child to the group. StartStateChange from a
        /// child records the start state of that child's element alone, and EndStateChange closes
        /// the record.
        /// </summary>
        private void OnSingleGraphicManipulatorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PropertyInfo sourcePropInfo = this.GetType().GetProperty(e.PropertyName);
            if (sourcePropInfo != null)
            {
                PropertyInfo targetPropInfo = sender.GetType().GetProperty(e.PropertyName);
                sourcePropInfo.SetValue(this, targetPropInfo.GetValue(sender, null), null);
            }

            if (e.PropertyName == "StartStateChange")
            {
                GraphicElementCollection tempGraphicElement = new GraphicElementCollection();
                tempGraphicElement.Add((sender as GraphicManipulator).Element);
                this.RecordStartState(tempGraphicElement);
            }
            else if (e.PropertyName == "EndStateChange")
            {
                this.RecordEndState();
            }
        }
    }
}
