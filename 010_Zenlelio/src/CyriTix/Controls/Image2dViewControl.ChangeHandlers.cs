/*
 * Lays out the overlay controls of a two-dimensional image view and keeps them in step with the
 * viewer model and its overlay. Property-change notifications from the viewer are dispatched by
 * property name to Ensure methods. Each Ensure method creates its control (navigator, viewport
 * scale bar, scaling wizard, front view, format chooser or focus bar) on the first call, puts it
 * into cell (1,1) of mainGrid, and on later calls at most refreshes it. The function preview
 * window is placed through Canvas bottom and right offsets, so every size rule anchors it to the
 * lower-right corner of its canvas. Static dependency-property callbacks forward to instance
 * methods. Image sharpness is recomputed from the current image accessor and written back to the
 * viewer's ActualSharpness.
 */
using System;
using Zenlelio.Micro;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Graphics;
using CyriTix.ViewModels;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.ViewModels;

namespace CyriTix.Controls
{
	/// <summary>
	/// 2d Viewer component which display a plane image from an ImageDocument.
	/// </summary>
	public partial class Image2dViewControl : ViewControl
	{
		#region Event Handler

        /// <summary>
        /// Keeps the preview window laid out when its canvas resizes. A maximized window fills the
        /// canvas, a half-size window takes the right half, and any other window keeps its position
        /// and size as fractions of the canvas. Example: the canvas grows from 600x400 to 900x800
        /// while the window has Bottom 100, Right 150 and size 200x100. The fractions 0.25, 0.25,
        /// 1/3 and 0.25 give Bottom 200, Right 225 and size 300x200.
        /// </summary>
        private void PreviewCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A previous size of zero marks the first layout. The proportional branch divides by
            // the previous size, so it would give infinity or NaN there; the first layout fills
            // the canvas instead.
            if (e.PreviousSize != new Size(0, 0))
            {
                if (functionPreviewControl.PreviewWindow.IsMaximized)
                {
                    // Zero bottom and right offsets pin the window to the canvas's lower-right
                    // corner. With the full canvas size this covers the whole canvas.
                    Canvas.SetBottom(FunctionPreviewControl.PreviewWindow, 0.0);
                    Canvas.SetRight(FunctionPreviewControl.PreviewWindow, 0.0);
                    functionPreviewControl.previewWindow.Width = e.NewSize.Width;
                    functionPreviewControl.previewWindow.Height = e.NewSize.Height;
                    // Asks the preview window to redraw at its new size. The proportional branch
                    // below never raises this event, so a freely placed window is only moved and
                    // resized.
                    FunctionPreviewControl.PreviewWindow.RaiseEvent(new RoutedEventArgs(PreviewWindow.RequestRefreshEvent));
                }
                else if (functionPreviewControl.PreviewWindow.IsHalfSize)
                {
                    Canvas.SetBottom(FunctionPreviewControl.PreviewWindow, 0.0);
                    Canvas.SetRight(FunctionPreviewControl.PreviewWindow, 0.0);
                    // Half the canvas width at full height, anchored on the right, puts the window
                    // over the right half. Example: an 800x600 canvas gives a 400x600 window.
                    functionPreviewControl.previewWindow.Width = e.NewSize.Width / 2;
                    functionPreviewControl.previewWindow.Height = e.NewSize.Height;
                    FunctionPreviewControl.PreviewWindow.RaiseEvent(new RoutedEventArgs(PreviewWindow.RequestRefreshEvent));
                }
                else
                {
                    // Each offset is turned into a fraction of the old canvas size and then
                    // multiplied by the new size. For this to work, Bottom and Right must already
                    // hold numbers; an unset Canvas offset is NaN and stays NaN.
                    double oldBottomPosition = Canvas.GetBottom(FunctionPreviewControl.PreviewWindow) / e.PreviousSize.Height;
                    double oldRightPosition = Canvas.GetRight(FunctionPreviewControl.PreviewWindow) / e.PreviousSize.Width;
                    Canvas.SetBottom(FunctionPreviewControl.PreviewWindow, e.NewSize.Height * oldBottomPosition);
                    Canvas.SetRight(FunctionPreviewControl.PreviewWindow, e.NewSize.Width * oldRightPosition);
                    // Width and height get the same fraction-based rescale, so the window keeps
                    // its share of the canvas in each direction on its own.
                    double oldHeight = FunctionPreviewControl.PreviewWindow.Height / e.PreviousSize.Height;
                    double oldWidth = FunctionPreviewControl.PreviewWindow.Width / e.PreviousSize.Width;
                    functionPreviewControl.previewWindow.Width = e.NewSize.Width * oldWidth;
                    functionPreviewControl.previewWindow.Height = e.NewSize.Height * oldHeight;
                }
            }
            else
            {
                // First layout: the window fills the canvas and is refreshed, whatever its
                // maximized or half-size state.
                Canvas.SetBottom(FunctionPreviewControl.PreviewWindow, 0.0);
                Canvas.SetRight(FunctionPreviewControl.PreviewWindow, 0.0);
                functionPreviewControl.previewWindow.Width = e.NewSize.Width;
                functionPreviewControl.previewWindow.Height = e.NewSize.Height;
                FunctionPreviewControl.PreviewWindow.RaiseEvent(new RoutedEventArgs(PreviewWindow.RequestRefreshEvent));
            }
        }

        /// <summary>
        /// Unlike the size-changed handler, the request handlers read the canvas's current
        /// ActualWidth and ActualHeight. They give the same right-half layout as the IsHalfSize
        /// branch.
        /// </summary>
        private void PreviewWindow_RequestHalfSize(object sender, RoutedEventArgs e)
        {
            Canvas.SetBottom(FunctionPreviewControl.PreviewWindow, 0.0);
            Canvas.SetRight(FunctionPreviewControl.PreviewWindow, 0.0);
            functionPreviewControl.previewWindow.Width = functionPreviewControl.previewCanvas.ActualWidth / 2;
            functionPreviewControl.previewWindow.Height = functionPreviewControl.previewCanvas.ActualHeight;
            FunctionPreviewControl.PreviewWindow.RaiseEvent(new RoutedEventArgs(PreviewWindow.RequestRefreshEvent));
        }

        /// <summary>
        /// A custom size is one third of the canvas in each direction, offset one third from the
        /// bottom and from the right, so the window sits in the centre cell of a 3x3 division.
        /// Example: a 900x600 canvas gives a 300x200 window at Right 300 and Bottom 200.
        /// </summary>
        private void PreviewWindow_RequestCustomSize(object sender, RoutedEventArgs e)
        {
            Canvas.SetBottom(FunctionPreviewControl.PreviewWindow, functionPreviewControl.previewCanvas.ActualHeight / 3);
            Canvas.SetRight(FunctionPreviewControl.PreviewWindow, functionPreviewControl.previewCanvas.ActualWidth / 3);
            functionPreviewControl.previewWindow.Width = functionPreviewControl.previewCanvas.ActualWidth / 3;
            functionPreviewControl.previewWindow.Height = functionPreviewControl.previewCanvas.ActualHeight / 3;
            FunctionPreviewControl.PreviewWindow.RaiseEvent(new RoutedEventArgs(PreviewWindow.RequestRefreshEvent));
        }

        /// <summary>
        /// Matches the IsMaximized branch of the size-changed handler: the window fills the canvas
        /// from its lower-right corner.
        /// </summary>
        private void PreviewWindow_RequestMaximize(object sender, RoutedEventArgs e)
        {
            Canvas.SetBottom(FunctionPreviewControl.PreviewWindow, 0.0);
            Canvas.SetRight(FunctionPreviewControl.PreviewWindow, 0.0);
            functionPreviewControl.previewWindow.Width = functionPreviewControl.previewCanvas.ActualWidth;
            functionPreviewControl.previewWindow.Height = functionPreviewControl.previewCanvas.ActualHeight;
            FunctionPreviewControl.PreviewWindow.RaiseEvent(new RoutedEventArgs(PreviewWindow.RequestRefreshEvent));
        }

        /// <summary>
        /// Creates the navigator only once. Later calls return at once, so a later false value of
        /// IsNavigatorVisible does not remove it here.
        /// </summary>
        private void EnsureNavigationControl()
        {
            if (navigationControl != null)
            {
                return;
            }

            //// Add a navigation control
            navigationControl = new NavigationControl();
            navigationControl.Uid = "Image2dViewOverlay_NavigationUid";
            // Every overlay goes into column 1, row 1 of mainGrid. Overlays that share a cell are
            // stacked in the order they were added, so the later control draws above the earlier
            // ones.
            Grid.SetColumn(navigationControl, 1);
            Grid.SetRow(navigationControl, 1);
            this.mainGrid.Children.Add(navigationControl);
        }

        /// <summary>
        /// Builds the viewport scale bar on the first call, whatever the value of visible. Later
        /// calls only refresh its colours, and only when visible is true.
        /// </summary>
        private void EnsureViewportScaleBar(bool visible)
        {
            if (viewportScalebarControl != null)
            {
                if (visible)
                {
                    //// in case of applied theme the color has to be updated
                    UpdateBrushForViewportScalebar();
                }

                return;
            }

            //// Create the scale bar graphics
            ScaleBarGraphics scaleBarGraphics = new ScaleBarGraphics();
            // Without a style name the graphic is named "ViewportScalebar". A non-null name is
            // also the key matched against default graphics below.
            scaleBarGraphics.Name = InternalViewer.ViewportScalebarParameter.StyleName == null ? "ViewportScalebar" : InternalViewer.ViewportScalebarParameter.StyleName;
            // A horizontal line from (15,40) to (115,40), 100 units long. That length matches the
            // 100 passed to ComputeScaleBarLength when the zoom changes.
            scaleBarGraphics.X1 = 15;
            scaleBarGraphics.Y1 = 40;
            scaleBarGraphics.X2 = scaleBarGraphics.X1 + 100;
            scaleBarGraphics.Y2 = scaleBarGraphics.Y1;

            Scaling scaling = this.InternalViewer.Scaling.Clone();
            // Divides the X scaling value by the zoom so the bar reflects distances at the current
            // magnification. Example: an X value of 0.5 at zoom 2 becomes 0.25.
            scaling[ImageDimension.X].Value = scaling[ImageDimension.X].Value / this.InternalViewer.Zoom;
            scaleBarGraphics.Scaling = scaling;

            GraphicElementControl graphicElementControl = new GraphicElementControl();
            graphicElementControl.Content = scaleBarGraphics;
            graphicElementControl.Uid = "Image2dViewOverlay_ViewportScalebarUid";

            viewportScalebarControl = new ViewportScalebarControl();
            viewportScalebarControl.Uid = "Image2dViewOverlay_ViewportScalebarControlUid";
            viewportScalebarControl.ViewportVerticalAlign = InternalViewer.ViewportScalebarParameter.VerticalAlign;
            viewportScalebarControl.ViewportHorizontalAlign = InternalViewer.ViewportScalebarParameter.HorizontalAlign;
            viewportScalebarControl.MarginX = InternalViewer.ViewportScalebarParameter.MarginX;
            viewportScalebarControl.MarginY = InternalViewer.ViewportScalebarParameter.MarginY;

            viewportScalebarControl.IsEnabled =InternalViewer.ViewportScalebarParameter.IsEnabled;

            viewportScalebarControl.InnerContent = graphicElementControl;

            // Colour comes from the scale bar window's Foreground so it follows the theme.
            // UpdateBrushForViewportScalebar applies the same rule again when the theme changes.
            scaleBarGraphics.Foreground = viewportScalebarControl.viewportScalebarWindow.Foreground;
            scaleBarGraphics.Stroke = viewportScalebarControl.viewportScalebarWindow.Foreground;
            scaleBarGraphics.FontSize = 15;
            scaleBarGraphics.StrokeThickness = 2;
            scaleBarGraphics.LineBeginStyle = LineEndingsStyle.TriangleArrowhead;
            scaleBarGraphics.LineEndStyle = LineEndingsStyle.TriangleArrowhead;

            //// get the default style if needed
            if (!InternalViewer.ViewportScalebarParameter.UseDefaultStyle && ApplicationContext.Current != null)
            {
                // Runs only when UseDefaultStyle is false and an application context exists. Each
                // default graphic with the same category and a name equal to StyleName copies its
                // render properties over the ones set above; if several match, the last one wins.
                Collection<GraphicElement> defaultGraphicElements = ConfigurationManager.Instance.DefaultGraphics.Graphics;

                foreach (GraphicElement defaultGraphicElement in defaultGraphicElements)
                {
                    if (defaultGraphicElement.Category == scaleBarGraphics.Category && defaultGraphicElement.Name == InternalViewer.ViewportScalebarParameter.StyleName)
                        scaleBarGraphics.CopyRenderPropertiesFrom(defaultGraphicElement);
                }
            }

            // Initialize runs only after InnerContent, alignment, margins and IsEnabled are set,
            // so it sees the complete configuration.
            viewportScalebarControl.Initialize();

            Grid.SetColumn(viewportScalebarControl, 1);
            Grid.SetRow(viewportScalebarControl, 1);
            this.mainGrid.Children.Add(viewportScalebarControl);

            // The theme subscription is made only on the creating call, because later calls return
            // before reaching this line.
            ThemeManager.ThemeAppearanceChanged += OnThemeManagerThemeAppearanceChanged;
        }

        private void OnThemeManagerThemeAppearanceChanged(object sender, EventArgs e)
        {
            UpdateBrushForViewportScalebar();
        }

        /// <summary>
        /// Recolours only when UseDefaultStyle is true, so a style copied from default graphics
        /// keeps its own colours across theme changes. It does nothing when the scale bar has not
        /// been created yet or holds no ScaleBarGraphics.
        /// </summary>
        private void UpdateBrushForViewportScalebar()
        {
            if (this.InternalViewer.ViewportScalebarParameter.UseDefaultStyle && this.viewportScalebarControl != null && this.viewportScalebarControl.InnerContent is GraphicElementControl)
            {
                ScaleBarGraphics scaleBarGraphics = (this.viewportScalebarControl.InnerContent as GraphicElementControl).Content as ScaleBarGraphics;
                if (scaleBarGraphics != null)
                {
                    scaleBarGraphics.Foreground = viewportScalebarControl.viewportScalebarWindow.Foreground;
                    scaleBarGraphics.Stroke = viewportScalebarControl.viewportScalebarWindow.Foreground;
                }
            }
        }

        /// <summary>
        /// Recomputes the bar for a new zoom with the same rule used at creation: X scaling divided
        /// by newZoom. It does nothing until EnsureViewportScaleBar has built the control.
        /// </summary>
        private void UpdateViewportScalebar(double newZoom)
        {
            if (viewportScalebarControl != null && viewportScalebarControl.InnerContent is GraphicElementControl)
            {
                GraphicElementControl graphicElementControl = viewportScalebarControl.InnerContent as GraphicElementControl;

                ScaleBarGraphics scaleBarGraphics = graphicElementControl.Content as ScaleBarGraphics;
                if (scaleBarGraphics != null)
                {
                    Scaling scaling = this.InternalViewer.Scaling.Clone();
                    scaling[ImageDimension.X].Value = scaling[ImageDimension.X].Value / newZoom;
                    scaleBarGraphics.Scaling = scaling;
                    // Uses 100, the same length the bar was drawn with at creation. It sets only
                    // Length, so the end point is moved to match it.
                    scaleBarGraphics.ComputeScaleBarLength(100);
                    scaleBarGraphics.X2 = scaleBarGraphics.X1 + scaleBarGraphics.Length;
                }

            }
        }

        /// <summary>
        /// Creates the scaling wizard once, together with an info ribbon. Only the ribbon's panel
        /// gets a visibility binding; the wizard control itself is added without one.
        /// </summary>
        private void EnsureScalingsWizard()
        {
            if (scalingWizardControl != null)
            {
                return;
            }

            //// Create the ScalingsWizard-Control
            scalingWizardControl = new ScalingWizardControl();
            scalingWizardControl.Uid = "Image2dViewOverlay_ScalingWizardUid";

            Grid.SetColumn(scalingWizardControl, 1);
            Grid.SetRow(scalingWizardControl, 1);
            this.mainGrid.Children.Add(scalingWizardControl);

            //// Create the InfoRibbon.
            StackPanel infoRibbonStackPanel = new StackPanel();
            // The ribbon panel spans both rows and both columns of mainGrid, so it lies across the
            // whole view rather than only the image cell.
            Grid.SetColumn(infoRibbonStackPanel, 0);
            Grid.SetRow(infoRibbonStackPanel, 0);
            Grid.SetColumnSpan(infoRibbonStackPanel, 2);
            Grid.SetRowSpan(infoRibbonStackPanel, 2);

             //// Create the Visibility-Binding
            System.Windows.Data.Binding visibilityBinding = new System.Windows.Data.Binding("IsScalingWizardVisible");
            // The binding has no explicit source, so IsScalingWizardVisible is resolved against
            // the inherited DataContext, and false collapses the panel.
            visibilityBinding.Converter = (IValueConverter)ValueConverters.BoolToVisibilityCollapsed;
            BindingOperations.SetBinding(infoRibbonStackPanel, UIElement.VisibilityProperty, visibilityBinding);

            InfoRibbon infoRibbon = new InfoRibbon();
            infoRibbon.Height = 40;
            // Shows localized text, falling back to the given English string when no translation
            // is found.
            infoRibbon.Text = Localizer.Instance.GetString("ScalingWizard_InfoRibbon", "Choose a shape tool and draw a reference line.");

            infoRibbonStackPanel.Children.Add(infoRibbon);

            this.mainGrid.Children.Add(infoRibbonStackPanel);
       }

        /// <summary>
        /// The front view canvas and its bindings are built only once. UpdateFrontView runs on
        /// every call, using the horizontal ruler's current font size.
        /// </summary>
        private void EnsureFrontView()
        {
            if (this.frontView == null)
            {
                this.frontView = new Canvas();
                Grid.SetColumn(this.frontView, 1);
                Grid.SetRow(this.frontView, 1);
                this.mainGrid.Children.Add(this.frontView);

                // Create a new GraphicElementsControl and attach it to the FrontViewLayer's GraphicElements.
                GraphicElementsControl frontViewElementsControl = new GraphicElementsControl();
                frontViewElementsControl.Uid = "Image2dView_GraphicElementsUid";
                // The path is relative to the DataContext, so the front-view elements follow
                // whichever overlay the DataContext exposes.
                Binding graphicElementsSourceBinding = new Binding("Overlay.FrontViewLayer.Elements");
                BindingOperations.SetBinding(frontViewElementsControl, ItemsControl.ItemsSourceProperty, graphicElementsSourceBinding);

                this.frontView.Children.Add(frontViewElementsControl);

                // Index 0 is the elements control added just above, because the canvas was empty
                // when created.
                UIElement childControl = this.frontView.Children[0];

                var margin = 40;

                // Top of FrontView is adjusted according to the font size of the Ruler in the OnViewPropertyChanged method
                Canvas.SetLeft(childControl, margin);
                // Placed 40 from the left and 120 above the scroll viewer's viewport height.
                // Example: a ViewportHeight of 600 gives Top 480. The height is read only at
                // creation time.
                Canvas.SetTop(childControl, this.thisImage2dViewScrollViewer.ViewportHeight - 3 * margin);

                System.Windows.Data.Binding visibilityBinding = new System.Windows.Data.Binding("IsFrontViewVisible");
                visibilityBinding.Converter = (IValueConverter)ValueConverters.BoolToVisibilityCollapsed;
                BindingOperations.SetBinding(this.frontView, UIElement.VisibilityProperty, visibilityBinding);
            }

            this.InternalViewer.Overlay.UpdateFrontView(this.HorizontalRuler.FontSize);
        }

        /// <summary>
        /// When a "Viewport" layer exists, all handling goes to the scale-bar variant. Otherwise
        /// the chooser is created on the first call with isVisible true, and a false value never
        /// removes it.
        /// </summary>
        private void EnsureOverlayFormatChooserControl(bool isVisible)
        {
            // workaround for visibility binding, does NOT work with changed DataContext
            GraphicLayer viewportScaleBarLayer = this.InternalViewer.Overlay.Layers.FindFirstLayer("Viewport");
            // FindFirstLayer only looks the layer up; the variant below creates or removes it.
            if (viewportScaleBarLayer != null)
            {
                EnsureFormatChooserControlForViewportScalebar(isVisible);
                return;
            }

            if (overlayFormatChooserControl != null)
            {
                return;
            }

            if (!isVisible)
            {
                return;
            }

            // Create the OverlayFormatChooserControl
            overlayFormatChooserControl = new OverlayFormatChooserControl();
            overlayFormatChooserControl.Uid = "Image2dView_OverlayFormatChooserUid";

            Grid.SetColumn(overlayFormatChooserControl, 1);
            Grid.SetRow(overlayFormatChooserControl, 1);
            this.mainGrid.Children.Add(overlayFormatChooserControl);
        }

        /// <summary>
        /// A false isVisible removes the "Viewport" layer after emptying it. A true value puts the
        /// viewport scale bar into that layer, hides the layer and makes the bar the only selected
        /// element. The scale bar control is read without a null check, so EnsureViewportScaleBar
        /// must have run first.
        /// </summary>
        private void EnsureFormatChooserControlForViewportScalebar(bool isVisible)
        {
            if (!isVisible)
            {
                // EnsureLayer is used even for removal, so there is always a layer object to clear
                // and take out of the collection.
                GraphicLayer removeLayer = this.InternalViewer.Overlay.Layers.EnsureLayer("Viewport");
                removeLayer.Elements.Clear();
                this.InternalViewer.Overlay.Layers.Remove(removeLayer);
                return;
            }

            if (overlayFormatChooserControl == null)
            {
                overlayFormatChooserControl = new OverlayFormatChooserControl();
                overlayFormatChooserControl.Uid = "Image2dView_OverlayFormatChooserUid";

                Grid.SetColumn(overlayFormatChooserControl, 1);
                Grid.SetRow(overlayFormatChooserControl, 1);
                this.mainGrid.Children.Add(overlayFormatChooserControl);
            }

            // The layer is obtained again here because the hide branch above may have removed it
            // on an earlier call.
            GraphicLayer viewportScaleBarLayer = this.InternalViewer.Overlay.Layers.EnsureLayer("Viewport");
            GraphicElementControl viewportElementControl = this.viewportScalebarControl.InnerContent as GraphicElementControl;
            ScaleBarGraphics viewportScaleBar = viewportElementControl.Content as ScaleBarGraphics;

            if (viewportScaleBar != null)
            {
                viewportScaleBarLayer.Elements.Add(viewportScaleBar);
                // The layer holding the bar is marked Hidden as soon as the bar is added to it.
                viewportScaleBarLayer.Visibility = Visibility.Hidden;
            }

            // Replaces the whole selection with a collection holding only the scale bar. This
            // assignment happens even when the bar could not be found.
            GraphicElementCollection selectedElements = new GraphicElementCollection();
            selectedElements.Add(viewportScaleBar);
            this.InternalViewer.Overlay.SelectedElements = selectedElements;
        }

        /// <summary>
        /// A false value returns without hiding anything. A true value creates the focus bar once
        /// and computes sharpness at once, so the bar has a value as soon as it is shown.
        /// </summary>
        private void EnsureFocusBarControl(bool isVisible)
        {
            if (!isVisible)
            {
                return;
            }

            // Create the Focus-BarControl
            if (focusBarControl == null)
            {
                focusBarControl = new FocusBarControl();

                Grid.SetColumn(focusBarControl, 1);
                Grid.SetRow(focusBarControl, 1);
                this.mainGrid.Children.Add(focusBarControl);
            }

            this.CalculateCurrentSharpness();
        }

        /// <summary>
        /// Calculate the current sharpness from the current image
        /// </summary>
        private void CalculateCurrentSharpness()
        {
            // Recomputes only while the focus bar is visible and an image accessor exists. It
            // measures over the whole accessor bounds unless a visible, enabled focus ROI supplies
            // a RectRoiGraphics.
            if (this.InternalViewer.IsFocusBarVisible && InternalViewer != null)
            {
                //// Tests if an image if an image exist..
                if (InternalViewer.CurrentImageAccessor != null && this.FocusRoiViewModel != null)
                {
                    //// This using statement logs the time it takes to execute the code inside of the statement.
                    using (new TimingSection(typeof(Image2dViewControl), 1, "CalculateCurrentSharpness", "CalculateCurrentSharpness"))
                    {
                        //// for the moment we always use a fixed window size
                        double windowSize = 200;
                        SubsetBounds currentSubsetBounds = InternalViewer.CurrentImageAccessor.Bounds;
                        // Example: bounds starting at (0,0) with size 1024x768 give
                        // Rect(0,0,1024,768).
                        Rect roiRect = new Rect(currentSubsetBounds.StartX, currentSubsetBounds.StartY, currentSubsetBounds.SizeX, currentSubsetBounds.SizeY);

                        // Both IsFocusRoiEnabled and IsFocusRoiVisible must be true. If either is
                        // false, or the ROI is not a RectRoiGraphics, the full image bounds stay
                        // in use.
                        if (this.InternalViewer.IsFocusRoiEnabled && this.InternalViewer.IsFocusRoiVisible)
                        {
                            if (this.FocusRoiViewModel != null)
                            {
                                RectRoiGraphics roiTool = this.FocusRoiViewModel.GetRoiGraphicElement() as RectRoiGraphics;
                                if (roiTool != null)
                                {
                                    roiRect = new Rect(roiTool.Left, roiTool.Top, roiTool.Width, roiTool.Height);
                                }
                            }
                        }

                        try
                        {
                            // The fixed window size of 200 goes to CalculateSharpness together
                            // with the ROI. If an ArgumentOutOfRangeException is thrown,
                            // ActualSharpness keeps its previous value.
                            double sharpness = this.FocusRoiViewModel.CalculateSharpness(InternalViewer.CurrentImageAccessor, roiRect, windowSize);
                            InternalViewer.ActualSharpness = sharpness;
                        }
                        catch (ArgumentOutOfRangeException)
                        {
                        }
                    }
                }
            }
        }

		#region DependencyProperty handler

        /// <summary>
        /// Handles NextNewShapeCategory changed
        /// </summary>
        /// <param name="d">Sender</param>
        /// <param name="e">Arguments</param>
        private static void NextNewShapeCategory_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Static callbacks reach the instance by casting the sender. This one lets the
            // instance react to a new shape category.
            Image2dViewControl owner = d as Image2dViewControl;
            owner.NextNewShapeCategoryChanged();
        }

        /// <summary>
        /// Handles OperationMode changed
        /// </summary>
        /// <param name="d">Sender</param>
        /// <param name="e">Arguments</param>
        private static void OperationMode_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Forwards the operation-mode change to the instance handler.
            Image2dViewControl owner = d as Image2dViewControl;
            owner.OperationModeChanged();
        }

        /// <summary>
        /// Handles CurrentImageAccessor dp modifications
        /// </summary>
        /// <param name="d">Sender</param>
        /// <param name="e">Event Arguments</param>
        private static void CurrentImageAccessor_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Both values are cast with as, so a missing or non-ImageAccessor value reaches the
            // handler as null.
            Image2dViewControl owner = d as Image2dViewControl;
            owner.NotifyImageAccessorChangeForGraphics(e.OldValue as ImageAccessor, e.NewValue as ImageAccessor);
        }

        /// <summary>
        /// Handles ViewportOrigin dp modifications
        /// </summary>
        /// <param name="d">Sender</param>
        /// <param name="e">Event Arguments</param>
        private static void ViewportOrigin_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Image2dViewControl owner = d as Image2dViewControl;
            owner.ViewportOriginChanged();
        }

        /// <summary>
        /// Handles Zoom dp modifications
        /// </summary>
        /// <param name="d">Sender</param>
        /// <param name="e">Event Arguments</param>
        private static void Zoom_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Old and new zoom are unboxed to double, so the property must hold double values.
            Image2dViewControl owner = d as Image2dViewControl;
            owner.ZoomChanged((double)e.OldValue, (double)e.NewValue);
        }

        /// <summary>
        /// Handles IsMeasurEnabled modifications
        /// </summary>
        /// <param name="d">Sender</param>
        /// <param name="e">Event Arguments</param>
        private static void IsMeasureEnabled_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Raises IsMeasureEnabledChanged with the control as sender, and only if there are
            // subscribers.
            Image2dViewControl owner = d as Image2dViewControl;
            if (owner.IsMeasureEnabledChanged != null)
            {
                owner.IsMeasureEnabledChanged(owner, new EventArgs());
            }
        }

		#endregion

		#region FrameworkElement event handler

        /// <summary>
        /// Handles the Loaded event
        /// </summary>
        /// <param name="sender">source of the event</param>
        /// <param name="e">Routed Event Args</param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Selected elements are synchronized before the internal viewer is initialized on
            // load.
            SynchronizeGUIWithSelectedElements();

            InitializeInternalViewer(this.InternalViewer);
        }

        /// <summary>
        /// Event handler for the unload call.
        /// </summary>
        /// <param name="sender">source of the event</param>
        /// <param name="e">Routed Event Args</param>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Event handler for GraphicElementControl loaded event.
        /// This can be used to synchronize the GUI when this control is glued to a visible parent.
        /// </summary>
        /// <param name="sender">source of the event</param>
        /// <param name="e">event arguments</param>
        private void OnGraphicElementControlLoaded(object sender, RoutedEventArgs e)
        {
            // Synchronizes again once the graphic element control is in the visual tree, because
            // its layout can only be updated then.
            SynchronizeGUIWithSelectedElements();
        }

		#endregion

		#region ViewModel property changed event handler

        /// <summary>
        /// Handles the Viewer's PropertyChanged event.
        /// </summary>
        /// <param name="sender">Source of the invent</param>
        /// <param name="e">Property Changed event Argument </param>
        private void OnViewPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // if called from another thread we return
            if (Dispatcher.CurrentDispatcher.Thread.GetApartmentState() != ApartmentState.STA)
            {
                // Dispatcher.CurrentDispatcher belongs to the calling thread, so any thread that
                // is not STA returns here before any UI work.
                return;
            }

            // can happen that viewer and overlay is not initialized
            if (InternalViewer.Overlay == null || Viewer as CyriTix.ViewModels.Image2dViewModel == null)
            {
                // Nothing is handled until both the overlay and an Image2dViewModel viewer exist.
                return;
            }

            // Dispatches on the property name as a string. A name not listed here is ignored, so
            // renaming a view-model property silently stops its handling.
            switch (e.PropertyName)
            {
                case "IsFocused":
                    // Gaining focus registers this control as the active command target. Losing
                    // focus unregisters it, but only when an application context exists.
                    if (Viewer.IsFocused)
                    {
                        RegisterActiveCommandTarget();
                    }
                    else
                    {
                        if (ApplicationContext.Current != null)
                        {
                            ApplicationCommandManager.Instance.UnregisterActiveCommandTarget(this);
                        }
                    }

                    break;

                // A new image refreshes the preview only when it is visible, and the pixel tooltip
                // only in PixelValue mode. Sharpness is always requested, and that method checks
                // the focus bar itself.
                case "CurrentImageAccessor":

                    // Update function preview and pixel value tool tip in case of modified image
                    if (functionPreviewControl != null && FunctionPreviewControl.PreviewWindow.IsVisible)
                    {
                        this.RequestPreviewRefresh();
                    }

                    //// Update the ToolTips show the pixelvalues.
                    if (this.OperationMode == Imaging.View.ViewOperationModes.PixelValue)
                    {
                        this.UpdatePixelValueToolTip();
                    }
                    
                    CalculateCurrentSharpness();
                    
                    break;

                case "ImageAccessorBounds":
                    UpdateViewportBasedOnImageAccessorBounds();
                    break;

                case "IsAutoZoom":
                    // Stop the timer
                    if ((this.autoZoomTimer != null) && (!InternalViewer.IsAutoZoom))
                    {
                        // Turning auto zoom off detaches the Tick handler and drops the timer
                        // reference. Nothing happens when no timer exists.
                        autoZoomTimer.Tick -= AutoZoomTimer_Tick;
                        autoZoomTimer = null;
                    }

                    break;

                case "VisibilityT":
                case "VisibilityZ":
                case "VisibilityC":
                    // Any of the three dimension visibilities recomputes the visibility of the
                    // dimensions expander.
                    DimensionsExpanderVisibility = GetDimensionsExpanderVisibility();
                    break;

                case "Viewport":
                    // Graphic layers are told the new viewport first. The auto-measure element is
                    // kept rather than recreated and is flagged with SetModified.
                    NotifyViewportChangeForGraphicLayers(InternalViewer.Viewport);

                    // also needed for measure layer (cannot recreate it, because its used for zoom2fit)
                    GraphicElement measureGraphicElement = this.autoMeasureLayer.Content as GraphicElement;
                    if (measureGraphicElement != null)
                    {
                        measureGraphicElement.SetModified();
                    }

                    break;

                case "Scaling":
                    // After a scaling change the front view is rebuilt with the ruler's font size,
                    // the same value EnsureFrontView uses.
                    OnScalingChanged();
                    this.InternalViewer.Overlay.UpdateFrontView(this.HorizontalRuler.FontSize);
                    break;

                case "Overlay":
                    // A replaced overlay is registered through the weak event handler, so
                    // OnOverlayPropertyChanged receives its changes.
                    this.weakEventHandler.RegisterToOverlayPropertyChangedEvents(InternalViewer.Overlay);
                    break;

                // Handle visibility of ruler
                case "IsRulerVisible":
                    // Both rulers are handled for any change of ruler visibility.
                    EnsureHorizontalRuler();
                    EnsureVerticalRuler();
                    break;

                // Handle visibility of preview window
                case "IsPreviewVisible":
                    // Showing the preview ensures its control exists. Hiding it only rearranges
                    // the preview grid.
                    if (InternalViewer.IsPreviewVisible)
                    {
                        EnsureFunctionPreviewControl();
                    }
                    else
                    {
                        RearrangePreviewGrid();
                    }

                    break;

                // Handle preview state
                case "IsPreviewRunning":
                    // Changes to IsPreviewRunning and IsPreviewActive both ensure the preview
                    // control; only IsPreviewActive also rearranges the grid.
                    EnsureFunctionPreviewControl();
                    break;

                // Handle preview state
                case "IsPreviewActive":
                    EnsureFunctionPreviewControl();
                    RearrangePreviewGrid();
                    break;

                // Handle visibility of navigator
                case "IsNavigatorVisible":
                    EnsureNavigationControl();
                    break;

                // Handle visibility of viewport scalebar
                case "IsViewportScalebarVisible":
                    // Passes the current flag value. Once the bar exists, a false value leaves it
                    // in place, and a true value refreshes its colours.
                    EnsureViewportScaleBar(this.InternalViewer.IsViewportScalebarVisible);
                    break;

                // Handle visibility of scalingswizard
                case "IsScalingWizardVisible":
                    EnsureScalingsWizard();
                    break;

                // Handle visibility of frontview
                case "IsFrontViewVisible":
                    EnsureFrontView();
                    break;

                // Handle visibility of overlay format chooser
                case "IsOverlayFormatChooserVisible":
                    // The current flag decides whether the chooser is created or whether the
                    // viewport scale-bar layer is removed.
                    EnsureOverlayFormatChooserControl(this.InternalViewer.IsOverlayFormatChooserVisible);
                    break;

                case "Data":
                    // The image pane is chosen before the viewport is reset, so the reset applies
                    // to the pane now in use.
                    this.DoImagePaneSelection(this.InternalViewer.Data);
                    //// Only center this view if the embedding viewer has not otherwise set the viewport dimensions.
                    if (this.InternalViewer.ViewerPlugin == null && this.IsLoaded)
                    {
                        // The viewport is reset only without a viewer plugin, once the control is
                        // loaded, and only for an ImageDocument.
                        ImageDocument imageDocument = this.InternalViewer.Data as ImageDocument;
                        if (imageDocument != null)
                        {
                            //// Change automatically viewport and zoom
                            double zoom = InternalViewer.Zoom;
                            // The origin goes to the document's start, and the size is the scroll
                            // viewer size divided by zoom. Example: an 800x600 viewer at zoom 2
                            // with the document starting at (10,20) gives Rect(10,20,400,300).
                            InternalViewer.Viewport = new Rect(
                                imageDocument.Bounds.StartX,
                                imageDocument.Bounds.StartY,
                                thisImage2dViewScrollViewer.ActualWidth / zoom,
                                thisImage2dViewScrollViewer.ActualHeight / zoom);
                        }
                    }

                    break;

                // Handle visibility of the focus bar
                case "IsFocusBarVisible":
                    // The focus bar is created when the flag becomes true; a false value leaves an
                    // existing bar in place.
                    this.EnsureFocusBarControl(this.InternalViewer.IsFocusBarVisible);
                    break;

                case "IsFocusRoiVisible":
                    // ROI visibility is forwarded only when a focus ROI view model is present.
                    if (this.FocusRoiViewModel != null)
                    {
                        this.FocusRoiViewModel.ShowFocusRoi(this.InternalViewer.IsFocusRoiVisible);
                    }

                    break;
            }
        }

        /// <summary>
        /// Checks image document for valid mode, e.g. embedded live document
        /// </summary>
        /// <param name="data">The image document</param>
        private void DoImagePaneSelection(object data)
        {
            // Data that is not an ImageDocument leaves both panes as they are.
            ImageDocument imageDocument = data as ImageDocument;
            if (imageDocument == null)
            {
                return;
            }

            // In shared mode the live pane shows the document, and a visible image pane is hidden.
            // Otherwise the panes are swapped back only if the image pane is not already visible.
            bool isOpenedInSharedMode = imageDocument.IsOpenedInSharedMode;
            if (isOpenedInSharedMode)
            {
                //// since live is fixed
                liveImagePane.Visibility = Visibility.Visible;
                liveImagePane.ImageDocument = imageDocument;

                if (imagePane.Visibility == Visibility.Visible)
                {
                    imagePane.Visibility = Visibility.Hidden;
                    
                    // Content is cleared only when the pane's runtime type is exactly
                    // GraphicElementControl; a derived type keeps its content.
                    if (imagePane.GetType() == typeof(GraphicElementControl))
                    {
                        imagePane.Content = null;
                    }
                }
            }
            else if (imagePane.Visibility != Visibility.Visible)
            {
                liveImagePane.Visibility = Visibility.Hidden;
                imagePane.Visibility = Visibility.Visible;
                // The image pane is reinitialized each time it is made visible again.
                InitializeImagePane(InternalViewer);
            }
        }
		#endregion

		#region Overlay Model Changed methods

        /// <summary>
        /// On overlay property changed.
        /// called by attached property changed event handler
        /// </summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">object containing event data</param>
        private void OnOverlayPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Handles overlay changes. Selection, bounding-box and overlay-visibility changes all
            // resynchronize the GUI.
            switch (e.PropertyName)
            {
                case "SelectedElements":
                    // Forces a layout pass so the synchronization works on current sizes.
                    UpdateLayout();
                    this.SynchronizeGUIWithSelectedElements();
                    // A null or empty selection clears the current element and the graphic
                    // manipulator.
                    if (InternalViewer.Overlay.SelectedElements == null || InternalViewer.Overlay.SelectedElements.Count < 1)
                    {
                        currentGraphicElement = null;
                        this.GraphicManipulator = null;
                    }

                    break;

                case "IsBoundingBoxShown":
                    SynchronizeGUIWithSelectedElements();
                    break;

                case "IsOverlayVisible":
                    SynchronizeGUIWithSelectedElements();
                    break;

                case "IsMeasureEnabled":
                    // The sender is cast to LayersViewModel, and its IsMeasureEnabled value is
                    // copied onto this control.
                    this.IsMeasureEnabled = (sender as LayersViewModel).IsMeasureEnabled;
                    break;
            }
        }
		#endregion

		#endregion
	}
}
