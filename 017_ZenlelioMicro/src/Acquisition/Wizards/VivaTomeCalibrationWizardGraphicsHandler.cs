/*
 * Keeps two overlay elements on the calibration image view in step with the wizard core: a
 * vertical reflection-axis line and a grid raster locked to that line's x position. The core
 * stores CenterLinePosition in absolute camera coordinates. Both graphics use coordinates relative
 * to the left edge of CurrentCameraFrame, so every value passing between them goes through the two
 * conversion helpers. Dragging the axis writes back to the core and moves the raster. Changes to
 * the core's position, raster flag or camera frame reach the graphics through the subscribed
 * PropertyChanged handler. The axis must exist before the raster can be built, and graphics must
 * be removed from the old view before the view is replaced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

using CyriTix.ViewModels;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    /// <summary>
    /// Encapsulates methods/members that are responsible for the graphical display and the interaction with the image graphics.
    /// Otherwise it would arise confusions in <see cref="VivaTomeCalibrationWizardCore"/> which methods/members address the wizard functionality.
    /// Not only adding new members must be done in compliance with this rule, but also existing members might be moved into this class.
    /// All access to members will go from the <see cref="VivaTomeCalibrationWizardCore"/> (although to it to be set it can be passed as a reference in the constructor,
    /// because this class needs access to it).
    /// </summary>
    internal class VivaTomeCalibrationWizardGraphicsHandler
    {
        #region Constant Fields/Properties

        /// <summary>
        /// Fixed overlay layer that holds the raster. EnsureLayer is called with this same value
        /// both to add and to remove the raster, so one constant serves both paths.
        /// </summary>
        internal const GraphicLayerUsage RasterGraphicsLayer = GraphicLayerUsage.CenterLinePeriod;

        /// <summary>
        /// Fixed overlay layer that holds the reflection axis, used both when adding and when
        /// removing it.
        /// </summary>
        internal const GraphicLayerUsage ReflectionAxisGraphicsLayer = GraphicLayerUsage.CenterLineCorrection;

        #endregion

        #region Fields

        /// <summary>
        /// Indicates whether or not the overlay graphics are enabled.
        /// </summary>
        private bool isGraphicsEnabled = false;

        /// <summary>
        /// The graphics for the reflection axis.
        /// </summary>
        private FixedOrientationLineGraphics reflectionAxisGraphic = null;

        /// <summary>
        /// The graphicsfor the grid including the rotation.
        /// </summary>
        private RasterGraphics rasterGraphics = null;

        /// <summary>
        /// The view model of the image to be displayed. This reference to the field within <see cref="VivaTomeCalibrationWizardCore"/> is necessary to remove the graphics.
        /// If the graphics were removed in the property setter of the <see cref="VivaTomeCalibrationWizardCore.CurrentImageView"/> then the graphical elements of
        /// old view model would be removed and not the ones in the new view model.
        /// This occurs also trough the garbage collector: The old image view maybe not removed when assigning a new one from the field in the wizard core.
        /// </summary>
        private Image2dViewModel imageView;

        /// <summary>
        /// A reference to the vivaTome wizard core is necesssary here.
        /// </summary>
        private VivaTomeCalibrationWizardCore vivaTomeWizardCore;

        #endregion

        #region Constructors

        /// <summary>
        /// Both arguments are required. The constructor does not subscribe to the core; that
        /// happens in Initialize or ShowGraphics.
        /// </summary>
        public VivaTomeCalibrationWizardGraphicsHandler(VivaTomeCalibrationWizardCore wizardCore, Image2dViewModel view)
        {
            if (wizardCore == null)
                throw new ArgumentNullException("wizardCore");

            if (view == null)
                throw new ArgumentNullException("view");

            this.vivaTomeWizardCore = wizardCore;
            this.imageView = view;
        }

        /// <summary>
        /// Prohibited for use. (Complies with build rule SA1401.)
        /// </summary>
        private VivaTomeCalibrationWizardGraphicsHandler()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether it shows the graphical overlay in the image window for the calibration wizard.
        /// </summary>
        public bool IsGraphicsEnabled
        {
            get
            {
                return this.isGraphicsEnabled;
            }

            set
            {
                if (this.isGraphicsEnabled != value)
                {
                    // The field is stored before ShowGraphics runs because ShowGraphics checks
                    // IsGraphicsEnabled again. With the old value it would remove the graphics
                    // instead of showing them.
                    this.isGraphicsEnabled = value;
                    if (value)
                    {
                        this.ShowGraphics();
                    }
                    else
                    {
                        this.RemoveGraphics();
                    }
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Initialize the graphich handler
        /// </summary>
        public void Initialize()
        {
            // Removing before adding keeps exactly one subscription. Removing a delegate that was
            // never added does nothing, and two delegates for the same instance method compare
            // equal.
            this.vivaTomeWizardCore.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(this.VivaTomeCalibrationWizardCore_PropertyChanged);
            this.vivaTomeWizardCore.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.VivaTomeCalibrationWizardCore_PropertyChanged);
        }

        public void Uninitialize()
        {
            // Through RemoveGraphics this also drops the core subscription.
            this.RemoveGraphics();
        }


        /// <summary>
        /// Removes the graphic display (reflection axis and raster) from the active view.
        /// </summary>
        public void RemoveGraphics()
        {
            // From here on, core changes no longer reach the graphics until Initialize or
            // ShowGraphics subscribes again.
            this.vivaTomeWizardCore.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(this.VivaTomeCalibrationWizardCore_PropertyChanged);
            this.RemoveRasterGraphics();
            this.RemoveReflectionAxisGraphics();
        }

        /// <summary>
        /// Displays the reflection axis and the raster in the active view.
        /// </summary>
        public void ShowGraphics()
        {
            if (this.IsGraphicsEnabled)
            {
                // The axis must be built first, because ShowRasterGraphics only creates the raster
                // when reflectionAxisGraphic exists.
                this.ShowReflectionAxisGraphics();
                this.UpdateRasterGraphicsDisplay();

                vivaTomeWizardCore.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(this.VivaTomeCalibrationWizardCore_PropertyChanged);
                vivaTomeWizardCore.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.VivaTomeCalibrationWizardCore_PropertyChanged);
            }
            else
            {
                this.RemoveGraphics();
            }
        }

        public void CenterReflectionAxis()
        {
            // If graphics are disabled or the frame has no area, everything is removed, including
            // the core subscription.
            if (!this.IsGraphicsEnabled ||
                VivaTomeCalibrationWizardGraphicsHandler.IsRectangleEmpty(vivaTomeWizardCore.CurrentCameraFrame))
            {
                this.RemoveGraphics();
                return;
            }

            // Half the frame width, in relative coordinates. For example, with frame Left 200 and
            // Width 1000 this gives 500, and CenterLinePosition becomes 700.
            double centerPosition = vivaTomeWizardCore.CurrentCameraFrame.Width / 2.0;

            vivaTomeWizardCore.CenterLinePosition = VivaTomeCalibrationWizardGraphicsHandler.FromRelativeToAbsoluteCenterPosition(centerPosition, vivaTomeWizardCore.CurrentCameraFrame);

            // Just used as a 'fixed point'. The mapping between relative and absolute coordinates is already done.
            this.RepositionGraphics(centerPosition);
        }

        public void SetPosition(double position)
        {
            if (this.IsGraphicsEnabled && null != this.reflectionAxisGraphic)
            {
                // SetPosition takes an absolute position and converts it to the axis's relative
                // X1. It is ignored while graphics are disabled or no axis exists.
                this.reflectionAxisGraphic.X1 = VivaTomeCalibrationWizardGraphicsHandler.FromAbsoluteToRelativeCenterPosition(position, vivaTomeWizardCore.CurrentCameraFrame);
            }
        }

        /// <summary>
        /// Used when changing the image view. This is particularly necessary for clean up. The update of the graphics is done separately.
        /// </summary>
        public void UpdateImageView(Image2dViewModel view)
        {
            if (view == null)
                throw new ArgumentNullException("view");

            this.RemoveGraphics(); // Must be done with the old image view yet.
            // RemoveGraphics above also dropped the core subscription, so nothing appears on the
            // new view until ShowGraphics runs.
            this.imageView = view;
        }

        #endregion

        #region Implementation

        private static bool IsRectangleEmpty(Rect rectangle)
        {
            // Rect.IsEmpty is true only for Rect.Empty and not for a zero-size rect, so zero width
            // or height is tested separately. Either case leaves no size to build the graphics
            // from.
            return (rectangle.IsEmpty || rectangle.Height == 0 || rectangle.Width == 0);
        }

        private static double FromAbsoluteToRelativeCenterPosition(double centerPosition, Rect cameraFrame)
        {
            // Relative position is the absolute position minus the frame's left edge. For example,
            // 700 with Left 200 gives 500.
            return (centerPosition - cameraFrame.Left);
        }

        /// <summary>
        /// Inverse of the conversion above: relative 500 with Left 200 gives absolute 700.
        /// </summary>
        private static double FromRelativeToAbsoluteCenterPosition(double centerPosition, Rect cameraFrame)
        {
            return (centerPosition + cameraFrame.Left);
        }

        #region Graphics Handling

        private void ShowReflectionAxisGraphics()
        {
            // A frame without area cannot size the line, so any existing axis is removed instead.
            if (VivaTomeCalibrationWizardGraphicsHandler.IsRectangleEmpty(vivaTomeWizardCore.CurrentCameraFrame))
            {
                this.RemoveReflectionAxisGraphics();
                return;
            }

            // Replacing an existing axis avoids two axes on the layer and detaches the old axis's
            // handler.
            if (null != this.reflectionAxisGraphic)
                this.RemoveReflectionAxisGraphics();

            if (null != this.imageView)
            {
                // The axis layer becomes the overlay's active layer, and automatic active-layer
                // selection is turned off so it stays active. The axis is then made the only
                // selected element.
                GraphicLayer layer = this.imageView.Overlay.FixedLayers.EnsureLayer(ReflectionAxisGraphicsLayer);
                layer.Active = true;
                this.imageView.Overlay.ActiveLayer = layer;
                this.imageView.Overlay.IsActiveLayerAutomaticSet = false;
                this.reflectionAxisGraphic = new FixedOrientationLineGraphics();

                // The line starts at the axis x converted to frame-relative coordinates, at y 0.
                // It runs vertically for the full frame height.
                this.reflectionAxisGraphic.Init(new Point(VivaTomeCalibrationWizardGraphicsHandler.FromAbsoluteToRelativeCenterPosition(vivaTomeWizardCore.CenterLinePosition, vivaTomeWizardCore.CurrentCameraFrame), 0),
                    vivaTomeWizardCore.CurrentCameraFrame.Height, Orientation.Vertical);
                // The bounding box is frame-sized with its origin at 0,0, matching the relative
                // coordinate system.
                this.reflectionAxisGraphic.BoundingBox = new Rect(0, 0, vivaTomeWizardCore.CurrentCameraFrame.Width, vivaTomeWizardCore.CurrentCameraFrame.Height);

                this.reflectionAxisGraphic.Stroke = Brushes.Green;
                this.reflectionAxisGraphic.StrokeThickness = 0;
                this.reflectionAxisGraphic.HairlineThickness = 1;
                this.reflectionAxisGraphic.Opacity = 1.0;

                this.reflectionAxisGraphic.IsProtected = false;
                // This handler carries drags of the line into the core.
                // RemoveReflectionAxisGraphics detaches it again.
                this.reflectionAxisGraphic.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.ReflectionAxisGraphic_PropertyChanged);
                layer.Elements.Add(this.reflectionAxisGraphic);
                layer.LayerFlags |= (GraphicLayerFlags)(1 << 1) | (GraphicLayerFlags)(1 << 3) | (GraphicLayerFlags)(1 << 4) |
                    (GraphicLayerFlags)(1 << 7) | (GraphicLayerFlags)(1 << 8);
                this.imageView.Overlay.SelectedElements.Clear();
                this.imageView.Overlay.SelectedElements.Add(this.reflectionAxisGraphic);
            }
        }

        /// <summary>
        /// Returns true only when a raster was built. It returns false for an empty frame, a
        /// missing axis or a missing view, and UpdateRasterGraphicsDisplay copies that result into
        /// the core.
        /// </summary>
        private bool ShowRasterGraphics()
        {
            // An empty rectangle will just delete the rasterGraphics.
            if (VivaTomeCalibrationWizardGraphicsHandler.IsRectangleEmpty(vivaTomeWizardCore.CurrentCameraFrame))
            {
                this.RemoveRasterGraphics();
                return false;
            }

            if (null != this.rasterGraphics)
                this.RemoveRasterGraphics();

            if (null != this.reflectionAxisGraphic && null != this.imageView)
            {
                GraphicLayer layer = this.imageView.Overlay.FixedLayers.EnsureLayer(RasterGraphicsLayer);
                this.rasterGraphics = new RasterGraphics();

                this.rasterGraphics.SetRectangle(0, 0, vivaTomeWizardCore.CurrentCameraFrame.Width, vivaTomeWizardCore.CurrentCameraFrame.Height);
                // Square grid cells, 50 units on each side.
                this.rasterGraphics.RasterHeight = this.rasterGraphics.RasterWidth = 50.0;
                // The grid is anchored at the axis x, so its lines line up with the reflection
                // axis.
                this.rasterGraphics.LockingPosition = new Point(VivaTomeCalibrationWizardGraphicsHandler.FromAbsoluteToRelativeCenterPosition(vivaTomeWizardCore.CenterLinePosition, vivaTomeWizardCore.CurrentCameraFrame), 0);

                this.rasterGraphics.Stroke = Brushes.Gray;
                this.rasterGraphics.StrokeThickness = 0;
                this.rasterGraphics.HairlineThickness = 4;
                this.rasterGraphics.Opacity = 0.8;

                this.rasterGraphics.IsProtected = false;
                layer.Elements.Add(this.rasterGraphics);
                layer.LayerFlags |= (GraphicLayerFlags)(1 << 1) | (GraphicLayerFlags)(1 << 2) | (GraphicLayerFlags)(1 << 3) | (GraphicLayerFlags)(1 << 4) |
                    (GraphicLayerFlags)(1 << 5) | (GraphicLayerFlags)(1 << 6) | (GraphicLayerFlags)(1 << 7);
                // Unlike the axis layer, the raster layer is left inactive. Only the axis layer
                // was made the overlay's active layer.
                layer.Active = false;

                return true;
            }

            return false;
        }

        private void RemoveRasterGraphics()
        {
            // The field is cleared only when a view exists to remove the raster from.
            if (null != this.rasterGraphics && null != this.imageView)
            {
                GraphicLayer layer = this.imageView.Overlay.FixedLayers.EnsureLayer(RasterGraphicsLayer);
                layer.Elements.Remove(this.rasterGraphics);
                this.rasterGraphics = null;
            }
        }

        private void RemoveReflectionAxisGraphics()
        {
            if (null != this.reflectionAxisGraphic)
            {
                // The handler is detached first, so later X1 changes on the discarded line no
                // longer write to CenterLinePosition.
                this.reflectionAxisGraphic.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(this.ReflectionAxisGraphic_PropertyChanged);
                if (null != this.imageView)
                {
                    GraphicLayer layer = this.imageView.Overlay.FixedLayers.EnsureLayer(ReflectionAxisGraphicsLayer);
                    layer.Elements.Remove(this.reflectionAxisGraphic);
                }
                this.reflectionAxisGraphic = null;
            }
        }

        private void UpdateRasterGraphicsDisplay()
        {
            if (this.IsGraphicsEnabled && vivaTomeWizardCore.IsRasterDisplayActivated)
            {
                // The raster is built only when graphics are enabled and the core's raster flag is
                // set. In every other case it is removed.
                bool isDisplaySuccessful = this.ShowRasterGraphics();
                // Necessary for changes of the graphics when the image frame are changed:
                vivaTomeWizardCore.IsRasterDisplayActivated = isDisplaySuccessful;
            }
            else
            {
                this.RemoveRasterGraphics();
            }
        }

        private void RepositionGraphics()
        {
            // After a frame change, the stored absolute position is converted against the new
            // frame. For example, absolute 700 with a new Left of 100 gives relative 600, so the
            // axis keeps its absolute place.
            this.RepositionGraphics(
                VivaTomeCalibrationWizardGraphicsHandler.FromAbsoluteToRelativeCenterPosition(vivaTomeWizardCore.CenterLinePosition, vivaTomeWizardCore.CurrentCameraFrame));
        }

        private void RepositionGraphics(double relativeCenterPosition)
        {
            if (null != this.reflectionAxisGraphic)
            {
                // The axis bounds and line length follow the new frame size.
                this.reflectionAxisGraphic.BoundingBox = new Rect(0, 0, vivaTomeWizardCore.CurrentCameraFrame.Width, vivaTomeWizardCore.CurrentCameraFrame.Height);
                this.reflectionAxisGraphic.X1 = relativeCenterPosition;
                this.reflectionAxisGraphic.LineLength = vivaTomeWizardCore.CurrentCameraFrame.Height;
            }

            if (null != this.rasterGraphics)
            {
                // The raster is resized to the new frame, and its anchor moves with the axis.
                this.rasterGraphics.Width = vivaTomeWizardCore.CurrentCameraFrame.Width;
                this.rasterGraphics.Height = vivaTomeWizardCore.CurrentCameraFrame.Height;
                this.rasterGraphics.LockingPositionX = relativeCenterPosition;
            }
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Raised when the ReflectionAxis graphic is changed (movement).
        /// If the movement is detected, then the movement is applied and the raster graphic is synchronized as well.
        /// </summary>
        private void ReflectionAxisGraphic_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only X1 changes, meaning horizontal moves of the line, are handled. Other property
            // changes are ignored.
            if (e.PropertyName.Equals("X1", StringComparison.Ordinal))
            {
                // For example, X1 500 with frame Left 200 stores 700 in the core. The raster
                // anchor then follows the line.
                vivaTomeWizardCore.CenterLinePosition = VivaTomeCalibrationWizardGraphicsHandler.FromRelativeToAbsoluteCenterPosition(this.reflectionAxisGraphic.X1, vivaTomeWizardCore.CurrentCameraFrame);

                if (null != this.rasterGraphics)
                {
                    this.rasterGraphics.LockingPositionX = this.reflectionAxisGraphic.X1;
                }
            }
        }

        private void VivaTomeCalibrationWizardCore_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Dispatches on the changed core property name. Names not listed here are ignored.
            if (e.PropertyName.Equals("CenterLinePosition", StringComparison.Ordinal))
            {
                this.SetPosition(vivaTomeWizardCore.CenterLinePosition);
            }
            else if (e.PropertyName.Equals("IsRasterDisplayActivated", StringComparison.Ordinal))
            {
                this.UpdateRasterGraphicsDisplay();
            }
            else if (e.PropertyName.Equals("CurrentCameraFrame", StringComparison.Ordinal))
            {
                this.RepositionGraphics();
            }
        }
        #endregion
        #endregion
    }
}
