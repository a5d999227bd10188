/*
 * Turns mouse, keyboard and programmatic moves into changes of one overlay graphic element. The
 * shape-specific work is left to derived manipulators through the protected virtual ...Core hooks.
 * Every public entry point first rejects protected elements. MoveHandle then checks the element's
 * edit flags, turns the delta back by the element's rotation, clips frame moves to the element's
 * barrier, and sends the move either to a text manipulator (negative handle context) or to
 * MoveHandleCore. Mouse down, move and up share the drag start points, the captured flag, the
 * barrier flag and the Shift direction lock, so a drag must begin with OnMouseDown for these to be
 * reset. RecordStartState and RecordEndState serialize the element collection before and after an
 * edit and compare the two strings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.ViewModels
{
    //
    // Abstract base class which defines the required members used by the drag strategies.
    //
    public abstract class GraphicManipulator : INotifyPropertyChanged
    {
        /// <summary>
        /// Root element name handed to XStorage when GetCurrentState turns an element collection
        /// into a string snapshot.
        /// </summary>
        const string OverlayXmlRootName = "GraphicElementCollection";
        /// <summary>
        /// Owner contexts of the handles of line-like elements (GraphicElement.GeometryPoint): the
        /// whole element (moves it), its start and its end.
        /// </summary>
        protected const int TotalPositionHandle = (int)GraphicElement.GeometryPoint.Center;
        protected const int StartHandle = (int)GraphicElement.GeometryPoint.StartLeft;
        protected const int EndHandle = (int)GraphicElement.GeometryPoint.EndRight;
        /// <summary>
        /// When false, StateChange is never created on demand, and both RecordStartState and
        /// RecordEndState do nothing.
        /// </summary>
        bool isStateChangeRecordEnabled = true;
        bool isShapeDefaultSizeUsed = true;

        /// <summary>
        /// The element being edited. Only the element constructor sets it, so with the
        /// parameterless constructor it stays null and every Element check below falls through.
        /// </summary>
        private GraphicElement graphicElement = null;
        private GraphicElement referenceElement = null;

        // The root framework element of the overlay presenter.
        private FrameworkElement container = null;
        /// <summary>
        /// Did this element get hitted (clicked?)
        /// </summary>
        bool isSelected = false;
        /// <summary>
        /// Has anything changed on the geometry (Moved, resized, deleted etc)
        /// </summary>
        bool geometryChanged = false;

        /// <summary>
        /// Direction lock for Shift drags in GetHandleMoveStep: moveDirectionSet tells whether
        /// moveDirection has been chosen in the current drag. OnMouseDown, OnMouseUp and
        /// ResetMoveDirection clear it.
        /// </summary>
        bool moveDirectionSet = false;
        Orientation moveDirection = Orientation.Horizontal;

        // True, if the element has focus.
        private bool isFocused = false;
        // The current drag handle if any.
        private Handle currDragHandle = null;
        // The start point of the current drag operation.
        private Point currDragStartPoint = new Point();
        /// <summary>
        /// Point of the last mouse down, kept for the whole drag. GetHandleMoveStep measures the
        /// Shift direction against it, and OnMouseUp compares the release point with it.
        /// </summary>
        private Point initialDragStartPoint = new Point();
        // Current operation mode.
        private GraphicOperationMode operationMode = GraphicOperationMode.EditGraphics;
        // Current graphic state change.
        private GraphicsStateChange stateChange = null;
        // True, if the recorded state has changed.
        private bool isStateChanged = false;
        // True, if captured by a mouse down.
        private bool isCaptured = false;
        // Forced transformation used to correct mouse Down point coordinates when graphic container are visually scaled
        private Transform transformation = null;
        // Stored modification context for move type
        private GraphicEditFlags currentEditMode = GraphicEditFlags.NoEdit;
        /// <summary>
        /// Held weakly so the manipulator does not keep the view alive; once the target is
        /// collected, View reads as null.
        /// </summary>
        private WeakReference viewReference = null;
        // If will move out of barrier, if true
        private bool isMovingOutBarrier = false;
        // Gets the current active text manipulator instance if any.
        private GraphicElementTextManipulator currentTextManipulator = null;

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="element">The graphic element.</param>
        protected GraphicManipulator( GraphicElement element )
        {
            graphicElement = element;
        }

        protected GraphicManipulator( )
        {
        }

        #region Public properties

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = null;

        /// <summary>
        /// Gets or sets if the graphic would out of move, when mouse moves.
        /// </summary>
        public bool IsMovingOutBarrier
        {
            get { return isMovingOutBarrier; }
            set { isMovingOutBarrier = value; }
        }

        ///<summary>
        /// Used for layers to register a view element used by drag strategies right after manipualtion was added to the layer.
        ///</summary>
        ///<remarks>
        /// The var is weak referenced so no need to free it explicitly. 
        ///</remarks>
        public object View
        {
            get
            {
                return viewReference != null ? viewReference.Target : null;
            }
            set
            {
                // The comparison is by reference against the live target. Assigning the same view
                // twice raises no notification, and assigning null after the view was collected
                // also does nothing.
                if ( View != value )
                {
                    viewReference = new WeakReference( value );
                    OnPropertyChanged( "View" );
                }
            }
        }

        /// <summary>
        /// Gets the graphic element.
        /// </summary>
        public GraphicElement Element
        {
            get { return graphicElement; }
        }

        /// <summary>
        /// Gets or sets the current text manipulator instance.
        /// </summary>
        public GraphicElementTextManipulator CurrentTextManipulator
        {
            get { return currentTextManipulator; }
            set { currentTextManipulator = value; }
        }

        /// <summary>
        /// Gets or sets the root container.
        /// </summary>
        /// <value>The container.</value>
        public FrameworkElement Container
        {
            get
            {
                return container;
            }
            set
            {
                if ( container != value )
                {
                    container = value;
                    OnPropertyChanged( "Container" );
                }
            }
        }

        /// <summary>
        /// Gets or sets the current operation mode.
        /// </summary>
        /// <value>The operation mode.</value>
        public GraphicOperationMode OperationMode
        {
            get
            {
                // Read through the overridable core method, so a derived class may report a mode
                // other than the stored field.
                return GetOperationModeCore();
            }
            set
            {
                // The change test uses the base field, which only the base SetOperationModeCore
                // writes; an override that skips the base keeps this test comparing against the
                // old value.
                if ( operationMode != value )
                {
                    SetOperationModeCore( value );
                    OnPropertyChanged( "OperationMode" );
                }
            }
        }

        public GraphicEditFlags CurrentEditMode
        {
            get
            {
                // The getter goes through GetCurrentEditModeCore, while the setter below writes
                // the field directly.
                return GetCurrentEditModeCore();
            }
            set
            {
                if ( currentEditMode != value )
                {
                    currentEditMode = value;
                    OnPropertyChanged( "CurrentEditMode" );
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected state.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return GetSelectedCore();
            }
            set
            {
                // As with OperationMode, the change test reads the base field, which only the base
                // SetSelectedCore updates.
                if ( isSelected != value )
                {
                    SetSelectedCore( value );
                    OnPropertyChanged( "IsSelected" );
                }
            }
        }

        /// <summary>
        /// Gets or sets a flag that indicates if any changes on the geometry has been done (like Move, Resize, Delete, ...)
        /// </summary>
        public bool GeometryChanged
        {
            get { return GetGeometryChangedCore(); }
            set
            {
                if ( geometryChanged != value )
                {
                    // The field is written first; SetGeometryChanged then lets derived classes
                    // react, and the base core writes the same value again.
                    geometryChanged = value;
                    SetGeometryChanged( value );
                    OnPropertyChanged( "GeometryChanged" );
                }
            }
        }

        /// <summary>
        /// Gets or sets the focus state.
        /// </summary>
        public bool IsFocused
        {
            get
            {
                // The setter below compares against the field, and only the base SetFocusedCore
                // updates it.
                return GetFocusedCore();
            }
            set
            {
                if ( isFocused != value )
                {
                    SetFocusedCore( value );
                    OnPropertyChanged( "IsFocused" );
                }
            }
        }

        /// <summary>
        /// Gets or sets the merge element.
        /// </summary>
        public GraphicElement ReferenceElement
        {
            get
            {
                return referenceElement;
            }
            set
            {
                if ( referenceElement != value )
                {
                    referenceElement = value;
                    OnPropertyChanged( "ReferenceElement" );
                }
            }
        }

        /// <summary>
        /// Gets a flag that indicates if merge operation is enabled.
        /// </summary>
        public bool IsMergeEnabled
        {
            // Always false in the base class; a derived manipulator enables merging by overriding
            // GetMergeEnabledCore.
            get { return GetMergeEnabledCore(); }
        }

        /// <summary>
        /// Gets or sets current state change
        /// </summary>
        public GraphicsStateChange StateChange
        {
            get
            {
                // Created on the first read while recording is enabled. With recording disabled
                // and no earlier instance, this returns null.
                if ( isStateChangeRecordEnabled && stateChange == null )
                {
                    stateChange = new GraphicsStateChange();
                }
                return stateChange;
            }
            protected set
            {
                stateChange = value;
            }
        }

        /// <summary>
        /// Gets if state changed
        /// </summary>
        public bool IsStateChanged
        {
            get
            {
                return isStateChanged;
            }
            set
            {
                if ( isStateChanged != value )
                {
                    isStateChanged = value;
                    OnPropertyChanged( "IsStateChanged" );
                }
            }
        }

        /// <summary>
        /// Gets or sets if state change record is enabled
        /// </summary>
        public bool IsStateChangeRecordEnabled
        {
            get
            {
                return isStateChangeRecordEnabled;
            }
            set
            {
                isStateChangeRecordEnabled = value;
            }
        }

        /// <summary>
        /// Gets if captured, e.g. Mouse Down detected
        /// </summary>
        public bool IsCaptured
        {
            get
            {
                return isCaptured;
            }
            set
            {
                if ( isCaptured != value )
                {
                    isCaptured = value;
                    OnPropertyChanged( "IsCaptured" );
                }
            }
        }

        /// <summary>
        /// Gets or sets if shape size used default value.
        /// </summary>
        public bool IsShapeDefaultSizeUsed
        {
            get
            {
                return isShapeDefaultSizeUsed;
            }
            set
            {
                if ( isShapeDefaultSizeUsed != value )
                {
                    isShapeDefaultSizeUsed = value;
                    OnPropertyChanged( "IsShapeDefaultSizeUsed" );
                }
            }
        }

        /// <summary>
        /// Gets or Sets current transformation, used when graphic container are visually scaled
        /// </summary>
        public Transform Transformation
        {
            get
            {
                return transformation;
            }
            set
            {
                if ( transformation != value )
                {
                    transformation = value;
                    OnPropertyChanged( "Transformation" );
                }
            }
        }

        /// <summary>
        /// The current drag handle.
        /// </summary>
        public Handle CurrentDragHandle
        {
            get { return currDragHandle; }
            set { currDragHandle = value; }
        }

        /// <summary>
        /// The start point for a drag operation.
        /// </summary>
        public Point CurrentDragStartPoint
        {
            get { return currDragStartPoint; }
            set { currDragStartPoint = value; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Notify that drawing for this element, in progress
        /// </summary>
        public void SetDrawingFinished( bool finished )
        {
            // DrawingFinished is raised only when finishing, and before the element flag is set.
            // The element flag is written for both true and false.
            if ( finished )
            {
                OnPropertyChanged( "DrawingFinished" );
            }
            if ( Element != null )
            {
                Element.IsDrawingFinished = finished;
            }
        }

        /// <summary>
        /// Removes the current handle point.
        /// </summary>
        public void DeleteCurrentHandlePoint()
        {
            if ( currDragHandle != null )
            {
                // Example: an owner context of 12 gives point index 2. Any context below 10,
                // including the frame handle 0 and the negative text handles, gives a negative
                // value and deletes nothing.
                int context = (int)currDragHandle.OwnerContext - 10; // adjust index to be in this sense a vertex (always an polygon)
                if ( context >= 0 ) DeletePointCore( context );
            }
        }

        /// <summary>
        /// Adds the current point as a new handle point.
        /// </summary>
        public void AddCurrentPoint()
        {
            // Adds the start point of the current drag, as stored by a derived OnMouseDownCore or
            // assigned to CurrentDragStartPoint.
            AddPoint( currDragStartPoint );
        }

        /// <summary>
        ///  Add a point to graphic
        /// </summary>
        /// <param name="point">The point to add</param>
        public void AddPoint( Point point )
        {
            AddPointCore( point );
        }

        /// <summary>
        /// Delete a point from graphic
        /// </summary>
        /// <param name="index">The index of point to delete</param>
        public void DeletePoint( int index )
        {
            DeletePointCore( index );
        }

        /// <summary>
        /// Initialize the handles and geometry.
        /// </summary>
        public void Init()
        {
            InitCore();
        }

        /// <summary>
        /// Uninitialize the handles and geometry.
        /// </summary>
        public void Uninitialize()
        {
            UninitializeCore();
        }

        /// <summary>
        /// Gets the next drawing handle.
        /// </summary>
        public Handle GetNextDrawingHandle()
        {
            Handle handle = GetNextDrawingHandleCore();
            if ( handle != null && handle.Geometry != null )
            {
                // Freezing makes the handle geometry read-only before it leaves this method, so
                // later changes must build a new geometry.
                handle.Geometry.Freeze();
            }
            return handle;
        }

        /// <summary>
        /// Moves the handle.
        /// </summary>
        public bool MoveHandle( Handle handle, Point dragStartPoint, double dx, double dy, bool absolute )
        {
            // A protected element refuses every handle move and reports false, so MoveElement
            // raises no notification.
            if ( Element != null && Element.IsProtected )
                return false;

            // check for editability
            bool allowed = true;
            // With no element, every handle is allowed; with an element, permission comes only
            // from its EditFlags.
            if ( Element != null )
            {
                allowed = false;
                // Exact values are matched, so EditFlags combining these flags with any other flag
                // falls to default and forbids the move.
                switch ( Element.EditFlags )
                {
                    // Full edit allowed
                    case GraphicEditFlags.AnywherePosition | GraphicEditFlags.AnywhereSize:
                        allowed = true;
                        break;

                    // Move feature default handle only
                    case GraphicEditFlags.AnywherePosition:
                        {
                            // Context 0 is the handle that moves the whole shape, so position-only
                            // editing allows just that handle.
                            if ( handle != null && (int)handle.OwnerContext == 0 )
                            {
                                allowed = true;
                            }
                        }
                        break;

                    // Move-only features fails here
                    // Resize feature - all (expect default) handles
                    case GraphicEditFlags.AnywhereSize:
                        {
                            // Every nonzero context, including negative text handles, counts as a
                            // resize handle here.
                            if ( handle != null && (int)handle.OwnerContext != 0 )
                            {
                                allowed = true;
                            }
                        }
                        break;

                    case GraphicEditFlags.NoEdit:
                        break;

                    default:
                        break;
                }
            }
            if ( !allowed )
            {
                return false;
            }

            //handle rotating
            if ( ( handle != null ) && ( !absolute ) && ( Element != null ) && ( Element.Rotation != 0 ) && ( (int)handle.OwnerContext >= 0 ) )
            {
                // The screen delta is rotated back into the element's unrotated frame. Example:
                // with Rotation 90, a screen delta (0, 10) becomes (10, 0). Absolute moves and
                // text handles skip this step.
                RotateTransform trans = new RotateTransform( Element.Rotation );
                Point dxy = new Point( dx, dy );
                Point rotatedDxy = trans.Inverse.Transform( dxy );
                dx = rotatedDxy.X;
                dy = rotatedDxy.Y;

                // The delta is rotated about the origin because it is a difference vector. The
                // start point is a position, so it is mapped back through the element's own
                // GetRotateTransform instead.
                dragStartPoint = ( Element.GetRotateTransform() ).Inverse.Transform( dragStartPoint );
            }

            // Once a move has been clipped at the barrier, this flag stays true until OnMouseUp or
            // the setter clears it. Further MoveHandle calls in that drag still return true but
            // leave the shape unchanged.
            if ( isMovingOutBarrier == false )
            {
                // Frame
                if ( ( handle != null ) && ( (int)handle.OwnerContext == 0 ) && ( Element != null ) )
                {
                    // A barrier with zero width and zero height means there is no bound to clip
                    // against.
                    if ( ( Element.Barrier.Width != 0 ) || ( Element.Barrier.Height != 0 ) )
                    {
                        if ( dx < 0 )
                        {
                            if ( Element.Bounds.Left + dx < Element.Barrier.Left )
                            {
                                // Example: Bounds.Left 5, Barrier.Left 0 and dx -8 would end at
                                // -3, so dx is cut to -5 and the frame stops flush with the
                                // barrier.
                                dx = Element.Barrier.Left - Element.Bounds.Left;
                                isMovingOutBarrier = true;
                            }
                        }
                        else if ( dx > 0 )
                        {
                            if ( Element.Bounds.Right + dx > Element.Barrier.Right )
                            {
                                dx = Element.Barrier.Right - Element.Bounds.Right;
                                isMovingOutBarrier = true;
                            }
                        }

                        if ( dy < 0 )
                        {
                            if ( Element.Bounds.Top + dy < Element.Barrier.Top )
                            {
                                dy = Element.Barrier.Top - Element.Bounds.Top;
                                isMovingOutBarrier = true;
                            }
                        }
                        else if ( dy > 0 )
                        {
                            // The vertical clip mirrors the horizontal one, using Top and Bottom.
                            if ( Element.Bounds.Bottom + dy > Element.Barrier.Bottom )
                            {
                                dy = Element.Barrier.Bottom - Element.Bounds.Bottom;
                                isMovingOutBarrier = true;
                            }
                        }
                    }
                }

                // The rotation is captured before MoveHandleCore changes the element, and is used
                // afterwards to place the center.
                RotateTransform tempTransform = null;

                // rotation, getting of facility at rotation  
                if ( ( handle != null ) && ( Element != null ) && ( Element.Rotation != 0 ) && ( (int)handle.OwnerContext >= 0 ) )
                {
                    tempTransform = ( Element.GetRotateTransform() );
                }

                // Text object move (with graphic container element) will be handle in control, not in manipulator
                if ( ( handle != null ) && ( (int)handle.OwnerContext < 0 ) )
                {
                    // Text handles use negative contexts: -1 selects TextCollection[0] and -2
                    // selects TextCollection[1], always on the handle's Owner.
                    int idx = ( -(int)handle.OwnerContext - 1 );
                    var manip = new GraphicElementTextManipulator( handle.Owner.TextCollection[idx], this );
                    manip.HandleMove( dx, dy );
                    // MoveHandleCore is not called for text handles, so the element is marked
                    // modified here instead.
                    Element.SetModified();
                }
                else
                {
                    MoveHandleCore( handle, dragStartPoint, dx, dy );
                }
                // A move fully cut off by the barrier leaves both deltas 0, so GeometryChanged is
                // not set.
                if ( ( dx != 0 ) || ( dy != 0 ) )
                {  // this might be  for general cases when necessary


                    // get correct center for rotated element. In rotated element center could be set manually,
                    // therefore adjust element for rotational setting of center from Handle::MoveTo
                    if ( ( Element != null ) && ( tempTransform != null ) && ( (int)handle.OwnerContext >= 0 ) )
                    {
                        // The element center is passed through the rotation captured before the
                        // move, and the element is then moved so its center lands on that rotated
                        // point.
                        Point center = new Point( Element.CenterX, Element.CenterY );
                        center = tempTransform.Transform( center );
                        Element.MoveElementToNewCenter( center.X, center.Y );
                    }

                    GeometryChanged = true;
                }
            }
            // True means the move was permitted, even when clipping or a zero delta left the shape
            // where it was.
            return true;
        }

        /// <summary>
        /// Moves the handle.
        /// </summary>
        public bool MoveHandle( Handle handle, Point dragStartPoint, double dx, double dy )
        {
            // A relative move, so the rotation correction in the full overload applies.
            return MoveHandle( handle, dragStartPoint, dx, dy, false );
        }

        /// <summary>
        /// Changes the position of this element.
        /// </summary>
        /// <param name="dx">Delta X.</param>
        /// <param name="dy">Delta Y.</param>
        public void MoveElement( double dx, double dy, bool absolute )
        {
            if ( Element != null && Element.IsProtected )
                return;

            // Prior to Elements.MoveTo() call need to allow move element to position
            if ( Element != null )
            {
                // The current center serves as the drag start point for the element's moving
                // handle.
                double posX = Element.CenterX;
                double posY = Element.CenterY;

                // The notification fires only when MoveHandle permitted the move, and it names
                // AnywherePosition as the edit mode.
                if ( MoveHandle( GetMovingHandle( Element ), new Point( posX, posY ), dx, dy, absolute ) )
                {
                    NotifyElementPropertyChanged( Element, GraphicEditFlags.AnywherePosition ); // Move
                }
            }
        }

        public void MoveElement( double dx, double dy )
        {
            MoveElement( dx, dy, false );
        }

        /// <summary>
        /// Translates a mouse down event into a start drag point.
        /// </summary>
        /// <param name="point">The point on the panel where the mouse was clicked.</param>
        /// <param name="e">The mouse event arguments.</param>
        public void OnMouseDown( Point point, MouseEventArgs e )
        {
            if ( Element != null && Element.IsProtected ) return;
            // Set before the derived handler runs, so OnMouseDownCore already sees the manipulator
            // as captured.
            IsCaptured = true;

            // Each press starts with no Shift direction lock and makes this point the new
            // reference for the whole drag.
            moveDirectionSet = false;
            initialDragStartPoint = point;

            OnMouseDownCore( point, e );
        }

        /// <summary>
        /// Translates a mouse move event into a drag point.
        /// </summary>
        /// <param name="point">The point on the panel where the mouse was clicked.</param>
        /// <param name="e">The mouse event arguments.</param>
        public void OnMouseMove( Point point, MouseEventArgs e )
        {
            if ( Element != null && Element.IsProtected ) return;
            if ( Element != null )
            {
                if ( ( Element.Barrier.Width != 0 ) || ( Element.Barrier.Height != 0 ) )
                {
                    // Pointer positions outside a nonempty barrier are dropped before the derived
                    // handler sees them, so the shape keeps its last in-bounds position. Points
                    // exactly on an edge still pass.
                    if ( ( point.X < Element.Barrier.Left ) || ( point.X > Element.Barrier.Right ) || ( point.Y < Element.Barrier.Top ) || ( point.Y > Element.Barrier.Bottom ) )
                    {
                        return;
                    }
                }
            }
            OnMouseMoveCore( point, e );
        }

        /// <summary>
        /// Translates a mouse up event into an end drag point.
        /// </summary>
        /// <param name="point">The point on the panel where the mouse was clicked.</param>
        /// <param name="e">The mouse event arguments.</param>
        public void OnMouseUp( Point point, MouseButtonEventArgs e )
        {
            if ( Element != null && Element.IsProtected ) return;
            // Both flags are cleared before OnMouseUpCore runs, so the derived handler and the
            // next drag start with no clipping and no direction lock.
            moveDirectionSet = false;
            isMovingOutBarrier = false;

            OnMouseUpCore( point, e );
            IsCaptured = false;

            // Any release point that differs from the press point, even by a fraction, marks the
            // geometry as changed, whether or not the shape actually moved.
            if ( ( initialDragStartPoint - point ).Length != 0 )
            {
                GeometryChanged = true;
            }
        }

        /// <summary>
        /// Translates a mouse double click event into a text input start event.
        /// </summary>
        /// <param name="point">The point on the panel where the mouse was clicked.</param>
        /// <param name="e">The mouse event arguments.</param>
        public void OnMouseDoubleClick( Point point, MouseButtonEventArgs e )
        {
            if ( Element != null && Element.IsProtected ) return;
            // Double clicks on an element without edit rights, or with no current handle, go
            // straight to OnMouseDoubleClickCore.
            if ( Element != null && Element.EditFlags != GraphicEditFlags.NoEdit && CurrentDragHandle != null )
            {
                int context = (int)CurrentDragHandle.OwnerContext;
                // A handle that has a parent edits the parent's text; otherwise it edits the
                // owner's text.
                GraphicElement element = null != CurrentDragHandle.OwnerParent ? CurrentDragHandle.OwnerParent : CurrentDragHandle.Owner;

                if ( context < 0 ) // Text handle
                {
                    // Same mapping as in MoveHandle: context -1 is text index 0.
                    int idx = -( context + 1 );

                    // An index past the end of the collection falls through to
                    // OnMouseDoubleClickCore.
                    if ( element != null && element.TextCollection.Count > idx )
                    {
                        var manip = new GraphicElementTextManipulator( element.TextCollection[idx], this );
                        // The text manipulator is created for this one call and is not stored,
                        // unlike the custom text path below.
                        manip.HandleMouseDoubleClick( GetViewZoom() );
                        return;
                    }
                }
                else if ( context == 0 )
                {
                    if ( element != null )
                    {
                        GraphicElementText text = null;

                        // The DEFAULT location  mouse double click has occur over the graphic..
                        if ( element.Bounds.Contains( point ) )
                        {
                            // if text does not exist, add a new one (singleton always return something)
                            text = element.EnableAndReturnCustomText( true );
                        }

                        // text was sucessfully enabled by DbClick above, now pupup an textbox for user input
                        if ( text != null )
                        {
                            // If a text box is already open, the double click ends that input and
                            // drops the manipulator instead of opening a second box, so repeated
                            // double clicks switch text input on and off.
                            if ( currentTextManipulator != null && currentTextManipulator.CustomTextBox != null )
                            {
                                currentTextManipulator.EndTextInput();
                                currentTextManipulator = null;
                            }
                            else
                            {
                                // Stored in currentTextManipulator so the next double click can
                                // find this input and end it.
                                currentTextManipulator = new GraphicElementTextManipulator( text, this );

                                // double click start text input   
                                currentTextManipulator.StartTextInput( GetViewZoom() );
                            }
                            return;
                        }
                    }
                }
            }
            // Reached for handle contexts above 0 and for every text case that did not return.
            OnMouseDoubleClickCore( point, e );
        }

        /// <summary>
        /// Handles the mouse leaving the panel area.
        /// </summary>
        /// <param name="point">The point on the panel where the mouse was clicked.</param>
        /// <param name="e">The mouse event arguments.</param>
        public void OnMouseLeave( Point point, MouseEventArgs e )
        {
            if ( Element != null && Element.IsProtected ) return;
            OnMouseLeaveCore( point, e );
        }

        /// <summary>
        /// Handles key down events.
        /// </summary>
        /// <param name="e">The key event arguments.</param>
        public void OnKeyDown( KeyEventArgs e )
        {
            if ( Element != null && Element.IsProtected ) return;
            OnKeyDownCore( e );
        }

        /// <summary>
        /// Handles key up events.
        /// </summary>
        /// <param name="e">The key event arguments.</param>
        public void OnKeyUp( KeyEventArgs e )
        {
            if ( Element != null && Element.IsProtected ) return;
            OnKeyUpCore( e );
        }

        /// <summary>
        /// Merges this element with a reference shape.
        /// </summary>
        /// <param name="referencePolygonPoints">The points of the reference polygon.</param>
        public void MergeWithReferenceShape( IList<Point> referencePolygonPoints )
        {
            MergeWithReferenceShapeCore( referencePolygonPoints );
        }

        /// <summary>
        /// Gets whether handle is moving
        /// </summary>
        /// <param name="handle">The handle to detect</param>
        /// <returns>is handle moving</returns>
        public bool IsMovingHandle( Handle handle )
        {
            return IsMovingHandleCore( handle );
        }

        /// <summary>
        /// Prepare for reusing of drag strategy for mouse move direction
        /// </summary>
        public void ResetMoveDirection()
        {
            // Lets the next Shift step choose the locked axis again without a new mouse down.
            moveDirectionSet = false;
        }

        /// <summary>
        /// Record start state of graphic elements
        /// </summary>
        /// <param name="elements">The graphic elements record to be started</param>
        public void RecordStartState( GraphicElementCollection elements )
        {
            // Without elements nothing is recorded, and StateChange keeps any earlier snapshot.
            if ( !IsStateChangeRecordEnabled || elements == null )
                return;

            StateChange.Elements = elements;
            // The old state is the complete serialized text of the collection. IsStateChanged
            // stays false until RecordEndState compares the two snapshots.
            StateChange.OldState = GetCurrentState( elements );
            IsStateChanged = false;
        }
        /// <summary>
        /// Record end state of graphic elements
        /// </summary>
        public void RecordEndState()
        {
            if ( IsStateChangeRecordEnabled )
            {
                // Serializes the same collection that RecordStartState stored, so RecordStartState
                // must run first in a matching pair.
                StateChange.NewState = GetCurrentState( StateChange.Elements );
                // String inequality compares content, so an edit that returns every element to its
                // start values counts as no change.
                IsStateChanged = ( StateChange.NewState != StateChange.OldState );
            }
        }

        #endregion

        #region Protected methods

        protected void NotifyElementPropertyChanged( GraphicElement element, GraphicEditFlags editMode )
        {
            // Outside Edit mode, neither CurrentEditMode nor the element is notified.
            if ( element != null && OperationMode == GraphicOperationMode.EditGraphics )
            {
                CurrentEditMode = editMode;
                // The element receives the flag's name as the property name, for example
                // AnywherePosition for a move.
                element.NotifyPropertyChanged( editMode.ToString() );
            }
        }

        #endregion

        #region Protected virtual methods

        /// <summary>
        /// The base hooks do nothing. Derived manipulators override the ones their shape needs, and
        /// the public methods above call them only after their own checks.
        /// </summary>
        protected virtual void AddPointCore( Point point )
        { }

        protected virtual void DeletePointCore( int index )
        { }

        protected virtual void InitCore()
        {
        }

        protected virtual void UninitializeCore()
        {
        }

        /// <summary>
        /// The base returns null, so GetNextDrawingHandle returns null unless a derived class
        /// overrides this.
        /// </summary>
        protected virtual Handle GetNextDrawingHandleCore()
        {
            return null;
        }

        protected virtual void MoveHandleCore( Handle handle, Point dragStartPoint, double dx, double dy )
        {
        }

        protected virtual void OnMouseDownCore( Point point, MouseEventArgs e )
        {
        }

        protected virtual void OnMouseMoveCore( Point point, MouseEventArgs e )
        {
        }

        protected virtual void OnMouseUpCore( Point point, MouseButtonEventArgs e )
        {
        }

        protected virtual void OnMouseDoubleClickCore( Point point, MouseButtonEventArgs e )
        {
        }

        protected virtual void OnMouseLeaveCore( Point point, MouseEventArgs e )
        {
        }

        protected virtual void OnKeyDownCore( KeyEventArgs e )
        {
        }

        protected virtual void OnKeyUpCore( KeyEventArgs e )
        {
        }

        /// <summary>
        /// Gets the step size for handle moves using the current keyboard state.
        /// </summary>
        protected bool GetHandleMoveStep( ref double dx, ref double dy )
        {
            // Left and right keys are combined, so either Alt key or either Shift key counts.
            KeyStates altStates = Keyboard.GetKeyStates( Key.LeftAlt ) | Keyboard.GetKeyStates( Key.RightAlt );
            KeyStates shiftStates = Keyboard.GetKeyStates( Key.LeftShift ) | Keyboard.GetKeyStates( Key.RightShift );

            bool isShift = ( ( shiftStates & KeyStates.Down ) != 0 );
            bool isAlt = ( ( altStates & KeyStates.Down ) != 0 );

            bool slowMove = false;
            // Example: with Alt held, dx 14 and dy 3 become dx 10 and dy 0, and true is returned.
            // If neither delta reaches 10 in magnitude, both become 0 and false is returned.
            if ( isAlt )
            {
                // In case of Alt key - lock move in one direction
                if ( Math.Abs( dx ) >= 10 )
                {
                    dx = ( dx > 0 ) ? 10 : -10;
                    slowMove = true;
                }
                else
                {
                    dx = 0;
                }
                if ( Math.Abs( dy ) >= 10 )
                {
                    dy = ( dy > 0 ) ? 10 : -10;
                    slowMove = true;
                }
                else
                {
                    dy = 0;
                }
            }
            else
            {
                // Without Alt the method always returns true; the Shift branch below may still
                // change the deltas.
                slowMove = true;
            }

            if ( isShift )
            {
                // Choose that direction, which change is bigger, and lock second direction
                // If direction was changed once, change of other direction will lock the first one

                double xa, ya, dxs, dys;
                // Shift looks at the whole offset since mouse down: the point this step would
                // reach, minus initialDragStartPoint.
                xa = CurrentDragStartPoint.X + dx;
                ya = CurrentDragStartPoint.Y + dy;

                dxs = xa - initialDragStartPoint.X;
                dys = ya - initialDragStartPoint.Y;

                // When the X and Y offsets are equal, horizontal wins.
                if ( Math.Abs( dxs ) >= Math.Abs( dys ) )
                {
                    if ( !moveDirectionSet || ( moveDirectionSet && moveDirection == Orientation.Vertical ) )
                    {
                        moveDirection = Orientation.Horizontal;
                        moveDirectionSet = true;
                        // When horizontal is first chosen or switched to, dy is set to bring the
                        // point back to the start row. Example: start Y 100 and current Y 104 give
                        // dy -4. While horizontal stays locked, later steps get dy 0.
                        dy = initialDragStartPoint.Y - currDragStartPoint.Y;
                    }
                    else
                    {
                        dy = 0;
                    }
                }
                else
                {
                    if ( !moveDirectionSet || ( moveDirectionSet && moveDirection == Orientation.Horizontal ) )
                    {
                        moveDirection = Orientation.Vertical;
                        moveDirectionSet = true;
                        // Mirror of the horizontal case: dx returns the point to the start column,
                        // and later locked steps get dx 0.
                        dx = initialDragStartPoint.X - currDragStartPoint.X;
                    }
                    else
                    {
                        dx = 0;
                    }
                }
            }

            return slowMove;
        }

        /// <summary>
        /// Gets the selected state core.
        /// </summary>
        protected virtual bool GetSelectedCore()
        {
            return isSelected;
        }

        /// <summary>
        /// Sets the selected state core.
        /// </summary>
        protected virtual void SetSelectedCore( bool selected )
        {
            isSelected = selected;
        }

        /// <summary>
        /// Gets the focused state core.
        /// </summary>
        protected virtual bool GetFocusedCore()
        {
            return isFocused;
        }

        /// <summary>
        /// Sets the focused state core.
        /// </summary>
        protected virtual void SetFocusedCore( bool focused )
        {
            isFocused = focused;
        }

        /// <summary>
        /// Gets the operation mode core.
        /// </summary>
        /// <returns>Returns the current operation mode.</returns>
        protected virtual GraphicOperationMode GetOperationModeCore()
        {
            return operationMode;
        }

        /// <summary>
        /// Sets the operation mode core.
        /// </summary>
        /// <param name="mode">The new operation mode.</param>
        protected virtual void SetOperationModeCore( GraphicOperationMode mode )
        {
            operationMode = mode;
        }

        protected virtual GraphicEditFlags GetCurrentEditModeCore()
        {
            return currentEditMode;
        }

        protected virtual bool GetMergeEnabledCore()
        {
            return false;
        }

        /// <summary>
        /// Merges this element with a reference shape.
        /// </summary>
        /// <param name="referencePolygonPoints">The points of the reference polygon.</param>
        protected virtual void MergeWithReferenceShapeCore( IList<Point> referencePolygonPoints )
        {
        }

        protected virtual bool GetGeometryChangedCore()
        {
            return geometryChanged;
        }

        protected void SetGeometryChanged( bool value )
        {
            // This is the non-virtual call the GeometryChanged setter makes after it has written
            // the field.
            SetGeometryChangedCore( value );
        }

        protected virtual void SetGeometryChangedCore( bool value )
        {
            geometryChanged = value;
        }

        /// <summary>
        /// Gets handle, which moves element, in default position
        /// </summary>
        /// <param name="element">The element to search handle</param>
        /// <returns>The finded handle for moving</returns>
        protected virtual Handle GetMovingHandle( GraphicElement element )
        {
            // Without an element there is no moving handle, and MoveElement then passes null on to
            // MoveHandle.
            if ( element == null )
                return null;

            HandleCollection hlist = element.GetHandles();
            if ( hlist != null )
            {
                foreach ( var handle in hlist )
                {
                    if ( (int)handle.OwnerContext == 0 )
                    {
                        // Returns the first context-0 handle owned by this element, or owned by
                        // any element that has no parent. Returns null when there is none.
                        if ( handle.Owner == element || ( handle.Owner != null && handle.OwnerParent == null ) )
                            return handle;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Determinte, if handle move default position
        /// </summary>
        /// <param name="handle">Handle</param>
        /// <returns>Is handle is movinng hanlde?</returns>
        protected virtual bool IsMovingHandleCore( Handle handle )
        {
            // Only handles owned by this manipulator's Element qualify, so a context-0 handle of a
            // child element is not a moving handle here.
            if ( ( handle != null ) && ( (int)handle.OwnerContext == 0 ) && ( handle.Owner == Element ) )
            {
                return true;
            }
            return false;
        }

        #endregion

        #region Event invokers

        protected virtual void OnPropertyChanged( string propertyName )
        {
            if ( PropertyChanged != null )
            {
                PropertyChanged( this, new PropertyChangedEventArgs( propertyName ) );
            }
        }

        static string GetCurrentState( GraphicElementCollection elements )
        {
            if ( elements != null )
            {
                // The snapshot is the serialized text of all saved element data, so any difference
                // in that data counts as a state change.
                XStorage storage = new XStorage( OverlayXmlRootName );
                storage.SaveElementData( elements );
                return storage.ToString();
            }
            return null;
        }
        double GetViewZoom()
        {
            double currentZoom = 1.0;

            // Zoom is looked up by name on the runtime type of the container's data context.
            // Without a container, data context or such a property, the zoom stays 1.0.
            if ( container != null && container.DataContext != null )
            {
                var pi = container.DataContext.GetType().GetProperty( "Zoom" );
                if ( pi != null )
                {
                    // The value is unboxed to double, so this only works when the property's type
                    // is exactly double.
                    currentZoom = (double)pi.GetValue( container.DataContext, null );
                }
            }
            return currentZoom;
        }
        #endregion
    }
}
