/*
 * Keeps a zoomable, scrollable image pane in step with the viewer model and decides which editing
 * commands are enabled. RequestViewportRefresh is the central step: it turns scroll offsets and
 * Zoom into an image-space viewport, pushes it to InternalViewer, recomputes ViewportMargin for
 * the lazily created rulers, and repositions the front view and function preview. The command
 * handlers read InternalViewer.Overlay's selection and layers and the last hit handle, and mostly
 * forward work to Overlay.Command. The cursor logic combines the operation mode, the hit control
 * and handle, and the Ctrl state in keyPressed. The function preview is moved between mainGrid and
 * previewGrid when split mode changes.
 */
using System;
using HandleContext = Zenlelio.Micro.Graphics.GraphicElement.HandleContext;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Document;
using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;
using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;
using Zenlelio.Micro.Graphics;
using CyriTix.View;
using CyriTix.ViewModels;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Resources;
using Zenlelio.Micro.ViewModels;
using Zenlelio.Micro.CoreControls;
using Cursors = System.Windows.Input.Cursors;

namespace CyriTix.Controls
{
	/// <summary>
	/// Interaction logic for Image2dViewControl.xaml
	/// </summary>
	public partial class Image2dViewControl : ViewControl
	{
		private void RequestViewportRefresh()
		{
			// Recomputes lastViewport in image coordinates. Example: Zoom 2, HorizontalOffset 400
			// and translateTransform.X -100 give origin X 300 and, for an 800 px wide scroll
			// viewer, a width of 400.
			ScrollViewer scrollViewer = thisImage2dViewScrollViewer;
			double zoom = (double)Zoom;
			// Dividing by zoom turns screen scroll offsets into pane units. The inverse translate
			// then adds back the subset start that UpdateViewportBasedOnImageAccessorBounds
			// subtracted, so the origin is in full-image pixel coordinates.
			Point origin = translateTransform.Inverse.Transform(new Point(scrollViewer.HorizontalOffset / zoom, scrollViewer.VerticalOffset / zoom));
			lastViewport = new Rect(origin.X, origin.Y, scrollViewer.ActualWidth / zoom, scrollViewer.ActualHeight / zoom);
			if (InternalViewer != null)
			{
				InternalViewer.Viewport = lastViewport;
			}
			// TransformToVisual needs the two visuals to share a visual tree, so the margin is
			// only recomputed once the pane is connected to the scroll viewer.
			DependencyObject commonVisualAncestor = imagePane.FindCommonVisualAncestor(scrollViewer);
			if (commonVisualAncestor != null)
			{
				GeneralTransform toScrollViewerTransform = imagePane.TransformToVisual(scrollViewer);
				Point topLeft = toScrollViewerTransform.Transform(new Point());
				// ActualWidth minus ViewportWidth is the width the scroll viewer does not use for
				// content, such as a visible vertical scrollbar. It is added to the right margin
				// so the rulers end where the visible image ends, e.g. pane at X 10 with a 17 px
				// scrollbar gives a right margin of 27.
				double horizontalRest = scrollViewer.ActualWidth - scrollViewer.ViewportWidth;
				double verticalRest = scrollViewer.ActualHeight - scrollViewer.ViewportHeight;
				ViewportMargin = new Thickness(topLeft.X, topLeft.Y, topLeft.X + horizontalRest, topLeft.Y + verticalRest);
			}

            if (frontView != null && frontView.Children.Count > 0)
            {
                //Refresh position of the front view
                UIElement frontViewChild = frontView.Children[0];
                Canvas.SetLeft(frontViewChild, 40);
                // Pins the first front-view child 40 px from the left and 120 px above the bottom
                // of the visible area, so it stays in place while scrolling.
                Canvas.SetTop(frontViewChild, scrollViewer.ViewportHeight - 120);
            }

            // The field is tested first so that a refresh does not create the preview control
            // through the lazy property. It is refreshed only while its window is shown.
            if (functionPreviewControl != null && FunctionPreviewControl.PreviewWindow.IsVisible)
            {
                RequestPreviewRefresh();
            }

            OnViewportChangeRequested();
        }

        /// <summary>
        /// Aligns the pane's translation and size with InternalViewer.ImageAccessorBounds and
        /// refreshes the viewport only when one of them differs. Null bounds leave everything
        /// unchanged.
        /// </summary>
        private void UpdateViewportBasedOnImageAccessorBounds()
        {
            if (InternalViewer == null)
            {
                return;
            }
            SubsetBounds bounds = InternalViewer.ImageAccessorBounds;
            if (bounds != null)
            {
                // Translating by minus the start puts image pixel (StartX, StartY) at the pane
                // origin. When the offset changes, the method refreshes and returns without
                // comparing sizes, so currentImageAccessorBounds is only updated by a call in
                // which the offset already matches.
                if (translateTransform.X != -bounds.StartX || translateTransform.Y != -bounds.StartY)
                {
                    translateTransform.X = -bounds.StartX;
                    translateTransform.Y = -bounds.StartY;
                    RequestViewportRefresh();
                    return;
                }

                // adjust image pane size if bound changed
                if ((currentImageAccessorBounds == null) ||
                    currentImageAccessorBounds.SizeX != bounds.SizeX ||
                    currentImageAccessorBounds.SizeY != bounds.SizeY)
                {
                    // Kept through Clone as the reference for the next size comparison. A null
                    // reference counts as changed, so the first bounds seen always trigger a
                    // refresh.
                    currentImageAccessorBounds = bounds.Clone();
                    RequestViewportRefresh();
                }
            }
        }

        /// <summary>
        /// Picks the cursor from InternalViewer.OperationMode, the graphic control and handle last
        /// hit, and the Ctrl bit in keyPressed. Without a viewer, or for unlisted modes, it returns
        /// the arrow.
        /// </summary>
        private Cursor GetActiveCursor()
        {
            Cursor activeCursor = Cursors.Arrow;

            if (InternalViewer != null)
            {
                switch (InternalViewer.OperationMode)
                {
                    case ViewOperationModes.Zoom:
                        // Ctrl alone is not enough: copyStarted must also be set for the add-point
                        // pen cursor. Otherwise zoom shows a cross.
                        if ((keyPressed & KeyFlag.Ctrl) == KeyFlag.Ctrl &&
                            copyStarted)
                        {
                            activeCursor = Zenlelio.Micro.Resources.Cursors.PenToolAddPoint;
                        }
                        else
                        {
                            activeCursor = Cursors.Cross;
                        }
                        break;
                    case ViewOperationModes.Stamp:
                        activeCursor = Zenlelio.Micro.Resources.Cursors.Stamp;
                        break;
                    case ViewOperationModes.Pan:
                        activeCursor = Cursors.Hand;
                        break;
                    case ViewOperationModes.Rotation:
                        // A handle whose cursor is the rotation-hover cursor switches to the
                        // active rotation cursor. Other handles show their own cursor, and empty
                        // space shows a cross.
                        if ((this.hitHandle != null) && (this.hitHandle.Cursor == Zenlelio.Micro.Resources.Cursors.RotationHover))
                        {
                            activeCursor = Zenlelio.Micro.Resources.Cursors.Rotation;
                        }
                        else if (this.hitHandle != null)
                        {
                            activeCursor = this.hitHandle.Cursor;
                        }
                        else
                        {
                            activeCursor = Cursors.Cross;
                        }
                        break;
                    case ViewOperationModes.Rectangle:
                        activeCursor = Cursors.Cross;
                        break;
                    case ViewOperationModes.Pipette:
                        activeCursor = Zenlelio.Micro.Resources.Cursors.Pipette;
                        break;
                    case ViewOperationModes.Text:
                        // Only a selected control with a hit handle changes the cursor. An
                        // unselected control, or a selected one without a handle, keeps the arrow.
                        if (hitGraphicControl == null)
                        {
                            activeCursor = Cursors.Arrow;
                        }
                        else if (hitGraphicControl.IsSelected && hitHandle != null)
                        {
                            // The >= comparison relies on the HandleContext ordering, so every
                            // context from Polyline upward counts as a point handle that
                            // Ctrl+click deletes. Reordering that enum would change which handles
                            // get the delete cursor.
                            if ((keyPressed & KeyFlag.Ctrl) == KeyFlag.Ctrl &&
                                (HandleContext)hitHandle.OwnerContext >= HandleContext.Polyline)
                            {
                                activeCursor = Zenlelio.Micro.Resources.Cursors.PenToolDeletePoint;
                            }
                            else
                            {
                                activeCursor = this.hitHandle.Cursor;
                            }
                        }
                        break;
                    case ViewOperationModes.Polyline:
                        activeCursor = Cursors.Cross;
                        break;
                    case ViewOperationModes.Select:
                        if (hitGraphicControl == null)
                        {
                            activeCursor = Cursors.Arrow;
                        }
                        else if (!hitGraphicControl.IsSelected)
                        {
                            activeCursor = Cursors.UpArrow;
                        }
                        else if ((keyPressed & KeyFlag.Ctrl) == 0 || (keyPressed & KeyFlag.Ctrl) != 0 && (InternalViewer.Overlay.ActiveLayer.LayerFlags & GraphicLayerFlags.Annotation) != 0)
                        {
                            // Show sizing cursor if resizing, else move cursor, if moving...
                            if (this.hitHandle != null)
                            {
                                activeCursor = this.hitHandle.Cursor;
                            }
                        }
                        else
                        {
                            // In Ctrl point-editing, vertex and sizing handles keep their own
                            // cursor. The move handle or the body shows the add-point pen,
                            // matching CanAddPointCommandExecute, which needs a Move handle.
                            if (this.hitHandle != null && (HandleContext)hitHandle.OwnerContext != HandleContext.Move)
                            {
                                activeCursor = this.hitHandle.Cursor;
                            }
                            else
                            {
                                activeCursor = Zenlelio.Micro.Resources.Cursors.PenToolAddPoint;
                            }
                        }

                        break;
                    default:
                        activeCursor = Cursors.Arrow;
                        break;
                }
            }

            return activeCursor;
        }

        /// <summary>
        /// Set focus roi viewModel.
        /// </summary>
        private void GetFocusRoiEnabled()
        {
            // The flag is true only for Live or Selected containers whose image is currently
            // updating. It stays unchanged when there is no image document or no container.
            if (InternalViewer == null) return;

            // Check container update state
            ImageDocument imageDoc = InternalViewer.Data as ImageDocument;
            if (imageDoc == null) return;
            DocumentContainer container = DocumentContainerArea.Instance.ContainerFromDocument(imageDoc);
            if (container != null)
                InternalViewer.IsFocusRoiEnabled = (container.ContainedImageType == ImageDocumentType.Live ||
                                                    container.ContainedImageType == ImageDocumentType.Selected) &&
                                                    container.IsContainedImageUpdating;
        }

        /// <summary>
        /// Registers to important events from the Experiment, which are not already fired by the corresponding GraphicOverlayViewModel.
        /// </summary>
        private void RegisterToExperimentEvents()
        {
            // InternalViewer must be set before this is called because it is read without a null
            // check.
            ImageDocument imageDoc = InternalViewer.Data as ImageDocument;
            if (imageDoc == null) return;

            DocumentContainer container = DocumentContainerArea.Instance.ContainerFromDocument(imageDoc);
            if (container == null) return;
            // Removing before adding keeps exactly one subscription when this runs more than once
            // for the same container.
            container.PropertyChanged -= this.ImageDocumentContainer_PropertyChanged;
            container.PropertyChanged += this.ImageDocumentContainer_PropertyChanged;
        }

        /// <summary>
        /// Unregisters from the just registered events from the Experiment, which are not already fired by the corresponding GraphicOverlayViewModel.
        /// </summary>
        private void UnregisterFromExperimentEvents()
        {
            // Only removes the handler when the same container is still found for the current
            // document, so it should run before InternalViewer.Data changes.
            ImageDocument imageDoc = InternalViewer.Data as ImageDocument;
            if (imageDoc == null) return;

            DocumentContainer container = DocumentContainerArea.Instance.ContainerFromDocument(imageDoc);
            if (container == null) return;
            container.PropertyChanged -= this.ImageDocumentContainer_PropertyChanged;
        }

        /// <summary>
        /// A property of the image document container has been changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImageDocumentContainer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the IsContainedImageUpdating change is handled, and only its switch to true. A
            // false value returns early, so this handler never clears IsFocusRoiEnabled.
            if (e.PropertyName.Equals("IsContainedImageUpdating", StringComparison.Ordinal))
            {
                bool IsContainedImageUpdating = false;
                DocumentContainer container = sender as DocumentContainer;
                if (container != null)
                {
                    IsContainedImageUpdating = container.IsContainedImageUpdating;
                }

                if (!IsContainedImageUpdating)
                    return;

                this.InternalViewer.IsFocusRoiEnabled = true;

                // Every read of FocusRoiViewModel calls Setup with the current overlay again, so
                // these three reads each run Setup before Uninitialize and Initialize rebuild the
                // focus region state.
                if (this.FocusRoiViewModel != null)
                {
                    this.FocusRoiViewModel.Uninitialize();
                    this.FocusRoiViewModel.Initialize();
                }
            }
        }

        /// <summary>
        /// Occurs when element screen manipulation finished.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnGraphicManipulatorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only GraphicElementsManipulator notifications are handled. The cast below relies on
            // this check.
            if (!(sender is GraphicElementsManipulator))
                return;

            switch (e.PropertyName)
            {
                case "IsStateChanged":
                    GraphicElementsManipulator manipulator = sender as GraphicElementsManipulator;
                    // A pending state change is forwarded to the overlay command for the
                    // selection. When the flag is false, nothing is sent.
                    if (manipulator.IsStateChanged)
                    {
                        InternalViewer.Overlay.Command.ChangeSelectionState(manipulator.StateChange);
                    }

                    break;
                case "DrawingFinished":
                    // A finished drawing records the manipulated elements as changed and copies
                    // them onto all following subsets through the subset overlay view model.
                    InternalViewer.Overlay.ChangedElements = ((GraphicElementsManipulator)sender).Elements;
                    InternalViewer.Overlay.SubsetOverlayViewModel.CopyElementsToAllNextSubsets(((GraphicElementsManipulator)sender).Elements, true);
                    break;
            }
        }

        protected void OverlayCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Routed commands bound to this control are passed on to the overlay view model, which
            // performs the actual work.
            ApplicationCommandManager.InvokeRoutedCommand(InternalViewer.Overlay, e);
        }

        private static void CanCommandExecute(ICommand command, CanExecuteRoutedEventArgs e, object viewer)
        {
            // Handles only the given command. Other commands are left unhandled so they keep
            // routing to other bindings. It enables the command only when the viewer object is an
            // ImageViewModel.
            if (e.Command == command)
            {
                // Only for image viewers active
                if (viewer is ImageViewModel)
                {
                    e.CanExecute = true;
                }
                else
                {
                    e.CanExecute = false;
                }

                e.Handled = true;
            }
        }

        private void CanCommandExecute(ICommand command, CanExecuteRoutedEventArgs e, int minSelectedElementsCount)
        {
            // Enables the command when the overlay has at least minSelectedElementsCount selected
            // elements. A minimum of 0 enables it for any non-null selection, and a missing
            // overlay or selection disables it.
            if (e.Command == command)
            {
                // Only activate command when number of selected elements are larger then minSelectedElementsCount
                if (InternalViewer.Overlay != null &&
                    InternalViewer.Overlay.SelectedElements != null &&
                    InternalViewer.Overlay.SelectedElements.Count >= minSelectedElementsCount)
                {
                    e.CanExecute = true;
                }
                else
                {
                    e.CanExecute = false;
                }

                e.Handled = true;
            }
        }

        private void CanAddPointCommandExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Command == ExtendedCommands.AddPoint)
            {
                // default is false
                e.CanExecute = false;

                // Adding a point needs a hit on the move handle (the element body) of an element
                // that supports point editing. Only a non-null selection is required, not a
                // non-empty one.
                if (InternalViewer.Overlay != null &&
                    InternalViewer.Overlay.SelectedElements != null &&
                    this.hitHandle != null &&
                    this.hitHandle.Owner.SupportEditPointsMode() &&
                    ((HandleContext)this.hitHandle.OwnerContext) == HandleContext.Move)
                {
                    e.CanExecute = true;
                }

                e.Handled = true;
            }
        }

        private void CanDeletePointCommandExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Command == ExtendedCommands.DeletePoint)
            {
                // default is false
                e.CanExecute = false;

                // The opposite of AddPoint: deleting needs a hit on a handle other than Move,
                // which for point-editable elements is a vertex handle.
                if (InternalViewer.Overlay != null &&
                    InternalViewer.Overlay.SelectedElements != null &&
                    this.hitHandle != null &&
                    this.hitHandle.Owner.SupportEditPointsMode() &&
                    ((HandleContext)this.hitHandle.OwnerContext) != HandleContext.Move)
                {
                    e.CanExecute = true;
                }

                e.Handled = true;
            }
        }

        private void CanStartEditPointsCommandExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Command == ExtendedCommands.StartEditPoints)
            {
                // default is false
                e.CanExecute = false;

                // Enabled as soon as any one selected element supports point editing. An empty
                // selection keeps it disabled.
                if (InternalViewer.Overlay != null &&
                    InternalViewer.Overlay.SelectedElements != null &&
                    InternalViewer.Overlay.SelectedElements.Count > 0)
                {
                    foreach (GraphicElement element in InternalViewer.Overlay.SelectedElements)
                    {
                        if (element.SupportEditPointsMode())
                        {
                            e.CanExecute = true;
                            break;
                        }
                    }
                }

                e.Handled = true;
            }
        }

        private void CanEndEditPointsCommandExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Ending point editing is always allowed, whatever the selection or hit state.
            if (e.Command == ExtendedCommands.EndEditPoints)
            {
                // default is true
                e.CanExecute = true;

                e.Handled = true;
            }
        }

        private void CanSelectROICommandExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            CanCommandExecute(ExtendedCommands.SelectROI, e, Viewer);
        }

        private void CanCopyROICommandExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Command == ExtendedCommands.CopyROI)
            {
                // default is false
                e.CanExecute = false;

                // With a selection, copying requires at least one selected rectangle region.
                // Selected elements of other categories are ignored.
                if (InternalViewer.Overlay != null &&
                    InternalViewer.Overlay.SelectedElements != null &&
                    InternalViewer.Overlay.SelectedElements.Count > 0)
                {
                    foreach (GraphicElement element in InternalViewer.Overlay.SelectedElements)
                    {
                        //Just rectangular regions are allowed to copy
                        if (element.Category == "RectRoiGraphics")
                        {
                            e.CanExecute = true;
                            break;
                        }
                    }
                }
                else if (InternalViewer.Overlay != null)
                {
                    // With nothing selected, the analysis layer is searched instead, and any
                    // rectangle region in it enables the copy.
                    if (InternalViewer.Overlay.SelectedElements == null || InternalViewer.Overlay.SelectedElements.Count == 0)
                    {
                        GraphicLayer layer = InternalViewer.Overlay.Layers.EnsureLayer(GraphicLayerUsage.Analysis);
                        if (layer != null)
                        {
                            foreach (GraphicElement element in layer.Elements)
                            {
                                //Just rectangular regions are allowed to copy
                                if (element.Category == "RectRoiGraphics")
                                {
                                    e.CanExecute = true;
                                }
                            }

                        }
                    }

                }

                e.Handled = true;
            }
        }

        private void CanDeleteROICommandExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            CanCommandExecute(ExtendedCommands.DeleteROI, e, Viewer);
        }

        private void CanUseAsBleachROICommandExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Command == ExtendedCommands.UseAsBleachROI)
            {
                // default is false
                e.CanExecute = false;

                // A selected element qualifies when its category's layer usages include
                // Controller, matched in pipe-delimited form so that only a whole usage name
                // counts.
                if (InternalViewer.Overlay != null &&
                    InternalViewer.Overlay.SelectedElements != null &&
                    InternalViewer.Overlay.SelectedElements.Count > 0)
                {
                    foreach (GraphicElement element in InternalViewer.Overlay.SelectedElements)
                    {
                        if (InternalViewer.Overlay.GetGraphicLayerUsages(element.Category).Contains("|" + GraphicLayerUsage.Controller + "|"))
                        {
                            e.CanExecute = true;
                            break;
                        }
                    }
                }
                else if (InternalViewer.Overlay != null)
                {
                    if (InternalViewer.Overlay.SelectedElements == null || InternalViewer.Overlay.SelectedElements.Count == 0)
                    {

                        // With nothing selected, any element in a layer whose usage is Controller
                        // enables the command. An empty controller layer leaves it disabled.
                        foreach (GraphicLayer layer in InternalViewer.Overlay.Layers)
                        {
                            if (layer.Usage == GraphicLayerUsage.Controller.ToString())
                            {
                                // just one bleach list is supported
                                foreach (GraphicElement element in layer.Elements)
                                    e.CanExecute = true;
                            }
                        }

                    }

                }

                e.Handled = true;
            }
        }

        private void UseAsBleachROICommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Runs only for image viewers with an overlay, which is the same rule
            // CanCommandExecute applies.
            if (InternalViewer.Overlay != null && Viewer is ImageViewModel)
            {
                InternalViewer.Overlay.Command.UseAsBleachROI();
            }

        }

        private void PasteCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (InternalViewer.Overlay == null)
            {
                return;
            }

            // UpdateLayout runs a layout pass right after pasting, so the pasted elements are
            // measured and arranged before listeners react to the SelectedElements notification
            // below.
            InternalViewer.Overlay.Command.Paste();
            UpdateLayout();

            // force update of SelectedElemnts property
            InternalViewer.Overlay.RaisePropertyChanged("SelectedElements");
        }

        private void CopyROICommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (InternalViewer.Overlay != null && Viewer is ImageViewModel)
            {
                // Clearing keyPressed ends the Ctrl state that GetActiveCursor reads, and
                // copyReady is reset before the copy runs on the viewer's image document.
                keyPressed = 0;
                copyReady = false;
                InternalViewer.Overlay.Command.CopyROI((Viewer as ImageViewModel).Data as ImageDocument);
            }
        }

        private void CanBurnInAnnotationsExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Command == ExtendedCommands.BurnInAnnotations)
            {
                // Enabled when the auto-measure layer has content or any Annotation layer has
                // elements. The handler never sets CanExecute to false, so otherwise it keeps the
                // value the event started with.
                if (autoMeasureLayer.Content != null)
                {
                    e.CanExecute = true;
                }


                if(InternalViewer.Overlay.Layers.Count>0)
                {
                    foreach(GraphicLayer layer in InternalViewer.Overlay.Layers)
                    {
                        if(layer.Usage== "Annotation")
                        {
                            if(layer.Elements.Count>0)
                            {
                                e.CanExecute = true;
                                break;
                            }
                        }
                    }
                }
                
                e.Handled = true;
            }
        }

        #region ForceScalingRulers
        /// <summary>
        /// Return horizontal ruler instance. Initiate created, if needed.
        /// </summary>
        private RulerControl HorizontalRuler
        {
            // Reading the property creates and attaches the ruler on first use. Later reads return
            // the same instance.
            get
            {
                EnsureHorizontalRuler();
                return horizontalRuler;
            }
        }

        /// <summary>
        /// Return vertical ruler instance. Initiate created, if needed.
        /// </summary>
        private RulerControl VerticalRuler
        {
            get
            {
                EnsureVerticalRuler();
                return verticalRuler;
            }
        }
        #endregion ForceScalingRulers

        /// <summary>
        /// Return <see cref="FunctionPreviewControl"/> instance. Initiate created, if needed.
        /// </summary>
        private FunctionPreviewControl FunctionPreviewControl
        {
            get
            {
                // Creates the preview control on first access. Code that must not create it reads
                // the functionPreviewControl field instead.
                EnsureFunctionPreviewControl();
                return functionPreviewControl;
            }
        }

        /// <summary>
        /// Returns the focus roi viewmodel ...
        /// </summary>
        private IFocusRoi FocusRoiViewModel
        {
            get
            {
                // PlugIn Dependency
                if (this.focusRoiViewModel != null)
                {
                    this.focusRoiViewModel.Setup(InternalViewer.Overlay);
                }

                return this.focusRoiViewModel;
            }
        }

        /// <summary>
        /// Ensure the instance for horizontal ruler control.
        /// </summary>
        private void EnsureHorizontalRuler()
        {
            // Builds the 20 px horizontal ruler once and places it in column 1 of mainGrid. Its
            // bindings have no source, so they resolve against the inherited DataContext, except
            // the margin, which is bound by element name to this control's ViewportMargin.
            if (horizontalRuler != null)
            {
                return;
            }
            horizontalRuler = new RulerControl();
            horizontalRuler.Height = 20;
            horizontalRuler.SnapsToDevicePixels = true;
            horizontalRuler.RulerDirection = ChangeDirection.Ascending;
            horizontalRuler.RulerMode = Orientation.Horizontal;
            horizontalRuler.TextOrientation = Orientation.Horizontal;
            horizontalRuler.Uid = "Image2dViewHorizontalRulerUid";
            Grid.SetColumn(horizontalRuler, 1);
            // SizeX limits the scale, Scaling[X] gives the unit, and Viewport.Left and Width,
            // together with Zoom, give the visible span, so the ruler follows every
            // RequestViewportRefresh.
            BindingOperations.SetBinding(horizontalRuler, RulerControl.MaxPixelScaleProperty, new Binding("ImageAccessorBounds.SizeX"));
            BindingOperations.SetBinding(horizontalRuler, RulerControl.ScaleUnitProperty, new Binding("Scaling[X]"));
            BindingOperations.SetBinding(horizontalRuler, RulerControl.ViewportOffsetProperty, new Binding("Viewport.Left"));
            BindingOperations.SetBinding(horizontalRuler, RulerControl.ViewportSizeProperty, new Binding("Viewport.Width"));
            BindingOperations.SetBinding(horizontalRuler, RulerControl.ZoomProperty, new Binding("Zoom"));
            // The left margin that RequestViewportRefresh computes offsets the ruler's zero to the
            // pane's left edge inside the scroll viewer.
            Binding viewportMarginBinding = new Binding("ViewportMargin.Left");
            viewportMarginBinding.ElementName = "thisImage2dViewControl";
            BindingOperations.SetBinding(horizontalRuler, RulerControl.ViewportMarginProperty, viewportMarginBinding);
            Binding binding = new Binding("IsRulerVisible");
            binding.Converter = ValueConverters.BoolToVisibilityCollapsed;
            BindingOperations.SetBinding(horizontalRuler, UIElement.VisibilityProperty, binding);
            mainGrid.Children.Add(horizontalRuler);
        }

        /// <summary>
        /// Ensure the instance for vertical ruler control.
        /// </summary>
        private void EnsureVerticalRuler()
        {
            // Mirrors EnsureHorizontalRuler along the vertical axis: 20 px wide in row 1, with
            // bindings to SizeY, Scaling[Y], Viewport.Top and Height, and to the top margin.
            if (verticalRuler != null)
            {
                return;
            }

            verticalRuler = new RulerControl();
            verticalRuler.Width = 20;
            verticalRuler.SnapsToDevicePixels = true;
            verticalRuler.RulerDirection = ChangeDirection.Ascending;
            verticalRuler.RulerMode = Orientation.Vertical;
            verticalRuler.TextOrientation = Orientation.Vertical;
            verticalRuler.Uid = "Image2dViewVerticalRulerUid";
            Grid.SetRow(verticalRuler, 1);
            BindingOperations.SetBinding(verticalRuler, RulerControl.MaxPixelScaleProperty, new Binding("ImageAccessorBounds.SizeY"));
            BindingOperations.SetBinding(verticalRuler, RulerControl.ScaleUnitProperty, new Binding("Scaling[Y]"));
            BindingOperations.SetBinding(verticalRuler, RulerControl.ViewportOffsetProperty, new Binding("Viewport.Top"));
            BindingOperations.SetBinding(verticalRuler, RulerControl.ViewportSizeProperty, new Binding("Viewport.Height"));
            BindingOperations.SetBinding(verticalRuler, RulerControl.ZoomProperty, new Binding("Zoom"));
            Binding viewportMarginBinding = new Binding("ViewportMargin.Top");
            viewportMarginBinding.ElementName = "thisImage2dViewControl";
            BindingOperations.SetBinding(verticalRuler, RulerControl.ViewportMarginProperty, viewportMarginBinding);
            Binding binding = new Binding("IsRulerVisible");
            binding.Converter = ValueConverters.BoolToVisibilityCollapsed;
            BindingOperations.SetBinding(verticalRuler, UIElement.VisibilityProperty, binding);
            mainGrid.Children.Add(verticalRuler);
        }

        /// <summary>
        /// Change the containerGrid within PreviewSplitModeChanged.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PreviewWindow_PreviewSplitModeChanged(object sender, RoutedEventArgs e)
        {
            // Change input viewmodel for synchronized behavior
            InternalViewer.IsPreviewSplitMode = functionPreviewControl.PreviewWindow.IsPreviewSplitMode;

            // The columns are set up and previewGrid is made visible before the preview control is
            // moved into it.
            RearrangePreviewGrid();

            if (InternalViewer.IsPreviewSplitMode)
            {
                // In split mode the control leaves mainGrid for previewGrid and its window is
                // pinned to the canvas's bottom-right corner. It is sized from the canvas's
                // current actual size, so it fills the split half.
                mainGrid.Children.Remove(functionPreviewControl);
                previewGrid.Children.Add(functionPreviewControl);
                Canvas.SetBottom(functionPreviewControl.PreviewWindow, 0);
                Canvas.SetRight(functionPreviewControl.PreviewWindow, 0);
                functionPreviewControl.previewWindow.Width = functionPreviewControl.previewCanvas.ActualWidth;
                functionPreviewControl.previewWindow.Height = functionPreviewControl.previewCanvas.ActualHeight;
            }
            else
            {
                // Leaving split mode moves the control back to mainGrid, where it overlays the
                // image again.
                previewGrid.Children.Remove(functionPreviewControl);
                mainGrid.Children.Add(functionPreviewControl);
            }
        }

        /// <summary>
        /// Rearrange the containerGrid corresponding to the current mode (i.e. FullScreenImage).
        /// </summary>
        private void RearrangePreviewGrid()
        {
            // Clearing the definitions leaves a single implicit column, which is the full-image
            // layout used unless both preview flags are set.
            containerGrid.ColumnDefinitions.Clear();

            if (InternalViewer.IsPreviewActive && InternalViewer.IsPreviewSplitMode)
            {
                // Normal mode
                ColumnDefinition cd = new ColumnDefinition();
                // Two equal star columns split the width evenly, e.g. 1000 px gives 500 px for the
                // image and 500 px for the preview.
                cd.Width = new GridLength(1, GridUnitType.Star);
                containerGrid.ColumnDefinitions.Add(cd);
                cd = new ColumnDefinition();
                cd.Width = new GridLength(1, GridUnitType.Star);
                containerGrid.ColumnDefinitions.Add(cd);
                previewGrid.Visibility = Visibility.Visible;
            }
            else
            {
                // FullScreenImage mode
                previewGrid.Visibility = Visibility.Collapsed;
            }
        }
    }
}
