/*
 * Manages the measurement frame of an image analysis while it is being edited. Activate shifts the
 * stored frame elements by the image subset's start, adds them to the region class layer and
 * subscribes to that layer, to each element and to MeasureFrame. When a drawn element is modified,
 * its bounding box is copied into MeasureFrame's Left/Top/Width/Height. Numeric edits to
 * MeasureFrame flow the other way, into the selected rectangle, circle, ellipse or polygon.
 * Deactivate shifts the elements back, stores a clone of the layer in MeasureFrame.GraphicLayer
 * and removes them from the overlay, so it expects Activate to have run first. When
 * PreventLastGraphicElementToRemove is set, removing the last element re-adds it after a short
 * timer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Media;
using Zenlelio.Micro.Analyzing.Parameters;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.ViewModels;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.ViewModels;

namespace Zenlelio.Micro.Analyzing.ViewModels
{
    /// <summary>
    /// Key is passed to the AnalysisFrame attribute together with this type; a subclass declares
    /// its own Key and attribute.
    /// </summary>
    [AnalysisFrame(Key, typeof(AnalysisFrameDefault))]
    public class AnalysisFrameDefault : AnalysisFrameBase
    {
        public const string Key = "AnalysisFrameDefault";

        #region frame

        /// <summary>
        /// Pairs a FrameMode with the text shown for it in the Modes list; InitializeFrame builds
        /// one item per mode.
        /// </summary>
        public class FrameModeItem
        {
            public FrameModeItem(FrameMode mode, string name)
            {
                this.Mode = mode;
                this.Name = name;
            }

            public FrameMode Mode { get; set; }
            public string Name { get; set; }
        }

        /// <summary>
        /// The mode list is built at construction, so Modes is filled even before Activate runs.
        /// </summary>
        public AnalysisFrameDefault()
        {
            InitializeFrame();
        }

        /// <summary>
        /// View for ImageAccessor
        /// </summary>
        public ImageAnalysis2dView ImageViewer
        {
            // Viewer is held by the base class; the as cast yields null when Viewer holds a view
            // of another type.
            get { return Viewer as ImageAnalysis2dView; }
            set { Viewer = value; }
        }

        /// <summary>
        /// Overlay of the ImageAccessor
        /// </summary>
        public Zenlelio.Micro.ViewModels.LayersViewModel Overlay
        {
            // Reads through ImageViewer on every call, so a viewer must be set before the overlay
            // is used.
            get { return ImageViewer.Overlay; }
        }

        ObservableCollection<FrameModeItem> frameModes;
        /// <summary>
        /// Holds InsideOn, Inside and Cut in that order; this class fills it once and never changes
        /// it afterwards.
        /// </summary>
        public ObservableCollection<FrameModeItem> Modes
        {
            get { return frameModes; }
        }

        /// <summary>
        /// The flag is stored on MeasureFrame. Setting it true also stretches a lone circle in the
        /// active layer to fill the current image; setting it false leaves the shape where it is.
        /// </summary>
        public bool IsFrameMaximize
        {
            get { return MeasureFrame.IsFrameMaximize; }
            set
            {
                MeasureFrame.IsFrameMaximize = value;
                // The flag is read back from MeasureFrame after the assignment, so the value
                // MeasureFrame holds decides whether the circle is stretched.
                if (MeasureFrame.IsFrameMaximize)
                {
                    MaximizeFrame(ImageViewer.CurrentImageAccessor);
                }
            }
        }

        bool isValueEditEnabled;
        public bool IsValueEditEnabled
        {
            get { return isValueEditEnabled; }
            set
            {
                // Returns early on an equal value, so bindings are notified only on an actual
                // change.
                if (isValueEditEnabled == value)
                {
                    return;
                }
                isValueEditEnabled = value;
                OnPropertyChanged("IsValueEditEnabled");
            }
        }

        /// <summary>
        /// Clears the flag on MeasureFrame without raising IsFrameMaximize;
        /// Frame_Elements_CollectionChanged raises it right after calling this.
        /// </summary>
        public void ResetFrameMaximize()
        {
            if (this.MeasureFrame != null)
            {
                this.MeasureFrame.IsFrameMaximize = false;
            }
        }

        /// <summary>
        /// Does nothing without an image, or unless the active layer holds exactly one element and
        /// that element is a circle.
        /// </summary>
        private void MaximizeFrame(ImageAccessor imageAccessor)
        {
            if (imageAccessor == null)
            {
                return;
            }
            GraphicLayer layer = this.Overlay.ActiveLayer;
            if (layer.Elements.Count != 1)
            {
                return;
            }
            var v = layer.Elements[0];
            CircleGraphics circle = v as CircleGraphics;
            if (circle == null)
            {
                return;
            }
            int sx = imageAccessor.Bounds.SizeX;
            int sy = imageAccessor.Bounds.SizeY;
            if (circle != null)
            {
                // The circle is centred on the image and its radius is half the shorter side. For
                // a 640 by 480 image starting at the origin the centre is (320, 240) and the
                // radius is 240, so the circle touches the top and bottom edges.
                double radius = (Math.Min(sx, sy) / 2.0);
                circle.SetCircle(imageAccessor.Bounds.StartX + sx / 2.0, imageAccessor.Bounds.StartY + sy / 2.0, radius);
            }
        }

        /// <summary>
        /// Set while Frame_ge_PropertyChanged copies an element's bounds into MeasureFrame, so
        /// MeasureFrame_PropertyChanged does not write those same values back onto the selected
        /// element.
        /// </summary>
        bool preventMeasureFramePropertyChangedReentry = false;

        /// <summary>
        /// Attached to the region class layer only at the end of Activate. Added elements get one
        /// Frame_ge_PropertyChanged subscription and hidden measurements; removed elements are
        /// unsubscribed. Afterwards the maximize, single-circle and outside flags and the
        /// value-edit state are refreshed.
        /// </summary>
        void Frame_Elements_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
            {
                foreach (var v in e.NewItems)
                {
                    var ge = v as GraphicElement;
                    SubsetBounds subsetBounds = this.ImageViewer.CurrentImageAccessor.Bounds;
                    // Removing the handler before adding it keeps a single subscription, even when
                    // Activate already wired up the element.
                    ge.PropertyChanged -= Frame_ge_PropertyChanged;
                    ge.PropertyChanged += Frame_ge_PropertyChanged;
                    ge.IsMeasurementVisible = false;
                }
            }
            if (e.Action == NotifyCollectionChangedAction.Remove && e.OldItems != null)
            {
                foreach (var v in e.OldItems)
                {
                    var ge = v as GraphicElement;
                    ge.PropertyChanged -= Frame_ge_PropertyChanged;
                }
                // When the guard is on and the layer has become empty, the last removed element is
                // kept. It is added back to the Edit layer by the timer about 150 ms later, not
                // inside this handler.
                if (this.PreventLastGraphicElementToRemove)
                {
                    var graphicElementCollection = sender as GraphicElementCollection;
                    if (graphicElementCollection.Count == 0)
                    {
                        // If several items were removed at once, only the last one is kept for
                        // re-adding.
                        lastGraphicElementToSave = e.OldItems[e.OldItems.Count - 1] as GraphicElement;
                        this.TriggerAdd();
                    }
                }
            }
            // Maximizing applies only to a single circle, so any other layer content clears the
            // flag before the bindings refresh.
            if (!HasOnlyOneCircle)
            {
                ResetFrameMaximize();
            }
            OnPropertyChanged("IsFrameMaximize");
            OnPropertyChanged("HasOnlyOneCircle");
            OnPropertyChanged("HasFrameOutSide");

            IsValueEditEnabled = GetIsValueEditEnabled();
        }

        /// <summary>
        /// Holds the element between its removal and the timer tick that adds it back.
        /// </summary>
        private GraphicElement lastGraphicElementToSave = null;
        /// <summary>
        /// Created on demand by TriggerAdd and discarded by AddEvent after one tick.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer dispatcherTimer = null;

        internal bool PreventLastGraphicElementToRemove
        {
            get { return preventLastGraphicElementToRemove; }
            set { preventLastGraphicElementToRemove = value; }
        }


        bool preventLastGraphicElementToRemove = false;

        /// <summary>
        /// Further calls before the tick restart the 150 ms interval, so a burst of removals leads
        /// to a single re-add of the element that was stored last.
        /// </summary>
        private void TriggerAdd()
        {
            if (this.dispatcherTimer == null)
            {
                this.dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
                this.dispatcherTimer.Tick += new EventHandler(this.AddEvent);
            }

            this.dispatcherTimer.Stop();
            this.dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 150);
            this.dispatcherTimer.Start();
        }

        /// <summary>
        /// On the first tick, adds the saved element to the Edit layer, which EnsureLayer returns
        /// or creates. It then stops the timer, unsubscribes and drops it, so the re-add happens
        /// only once.
        /// </summary>
        private void AddEvent(object sender, EventArgs e)
        {
            System.Windows.Threading.DispatcherTimer timer = sender as System.Windows.Threading.DispatcherTimer;
            if (timer != null)
            {
                var editLayer = this.Overlay.Layers.EnsureLayer("Edit");
                if (editLayer != null)
                {
                    editLayer.Elements.Add(lastGraphicElementToSave);
                }
                this.dispatcherTimer.Stop();
                // Unsubscribing with a new delegate works because delegates to the same method on
                // the same target compare equal.
                this.dispatcherTimer.Tick -= new EventHandler(this.AddEvent);
                this.dispatcherTimer = null;
            }
        }

        /// <summary>
        /// A change of selection re-evaluates whether the numeric bounds editor applies.
        /// </summary>
        void FrameOverlayPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedElements")
            {
                IsValueEditEnabled = this.GetIsValueEditEnabled();
            }
        }


        /// <summary>
        /// Reacts only to ModificationId changes. With zero or one selected element, the modified
        /// element's bounding box is copied into MeasureFrame so the numeric fields follow the
        /// drawn shape. With several elements selected, MeasureFrame keeps its values.
        /// </summary>
        void Frame_ge_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ModificationId")
            {
                GraphicElementCollection sge = this.Overlay.SelectedElements;
                if (MeasureFrame != null && sge != null)
                {
                    OnPropertyChanged("HasFrameOutSide");
                    GraphicElement ge = sender as GraphicElement;
                    if (sge.Count == 1 || sge.Count == 0)
                    {
                        SubsetBounds subsetBounds = this.ImageViewer.CurrentImageAccessor.Bounds;
                        double lx = subsetBounds.StartX;
                        double ly = subsetBounds.StartY;

                        IsValueEditEnabled = GetIsValueEditEnabled();

                        var rect = ge.Bounds;
                        // The flag stays set across all four assignments, so none of them is
                        // written back into the selected elements by MeasureFrame_PropertyChanged.
                        preventMeasureFramePropertyChangedReentry = true;
                        MeasureFrame.Left = rect.Left;
                        MeasureFrame.Top = rect.Top;
                        MeasureFrame.Width = rect.Width;
                        MeasureFrame.Height = rect.Height;


                        // Touch is skipped while Activate is still wiring up elements, because
                        // InActivateFrame is true during that time.
                        if (this.InActivateFrame == false)
                        {
                            MeasureFrame.Touch();
                        }

                        preventMeasureFramePropertyChangedReentry = false;
                    }
                }
            }
        }

        /// <summary>
        /// True only when the Edit layer exists and holds exactly one element, and that element is
        /// a circle; IsFrameMaximize is reset whenever this turns false.
        /// </summary>
        public bool HasOnlyOneCircle
        {
            get
            {     //Abfrage für Deaktivierung von Maximize
                GraphicLayer editLayer = this.Overlay.Layers.FindFirstLayer("Edit");

                if (editLayer == null)
                {
                    return false;
                }

                if (editLayer.Elements.Count != 1)
                {
                    return false;
                }

                if (editLayer.Elements.Count > 0)
                {
                    var graphElement = editLayer.Elements[0];
                    CircleGraphics circle = graphElement as CircleGraphics;
                    if (circle == null)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// True when any element in the Edit layer lies outside the image subset on X or Y. For
        /// each axis, Common.IsOutside1 decides using the element's span, start to start plus size,
        /// and the subset's span, StartX to StartX plus SizeX. ImageViewer.CurrentImageAccessor is
        /// read before the layer is looked up, so an image must be loaded.
        /// </summary>
        public bool HasFrameOutSide
        {
            get
            {   //Abfrage für Deaktivierung von FrameModus "Inside" und "InsideOn" 

                ImageAccessor ia = this.ImageViewer.CurrentImageAccessor;

                SubsetBounds subsetBounds = ia.Bounds;

                GraphicLayer layer = this.Overlay.Layers.FindFirstLayer("Edit");

                if (layer == null)
                {
                    return false;
                }

                foreach (var ge in layer.Elements)
                {
                    if (ge != null)
                    {
                        var rect = ge.Bounds;
                        if (Common.IsOutside1(rect.X, ge.Bounds.X + ge.Width, subsetBounds.StartX, subsetBounds.StartX + subsetBounds.SizeX) ||
                           Common.IsOutside1(rect.Y, ge.Bounds.Y + ge.Height, subsetBounds.StartY, subsetBounds.StartY + subsetBounds.SizeY))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        public override void Activate()
        {
            // InActivateFrame stays true until the last step, so element changes raised during
            // setup do not call MeasureFrame.Touch.
            InActivateFrame = true;

            ImageViewer.ShapeHitEnable = false;
            ImageViewer.IsMeasurementEnabled = false;

            // Selection mode is set before any elements are added to the layers.
            ImageViewer.SetModeSelect();

            GraphicLayer regionClassLayer = ClassViewModel.GetGraphicLayer(ImageViewer);
            GraphicLayer editLayer = this.Overlay.Layers.FindFirstLayer("Edit");
            if (editLayer != null)
            {
                // Removing and re-adding the Edit layer moves it to the end of the layer
                // collection.
                this.Overlay.Layers.Remove(editLayer);
                this.Overlay.Layers.Add(editLayer);
            }

            this.Overlay.StrokeZoomWithImage = false;
            // MeasureFrame starts at the full image size; element bounds replace these values
            // later, when an element is modified.
            MeasureFrame.Width = ImageViewer.ImageAccessorBounds.SizeX;
            MeasureFrame.Height = ImageViewer.ImageAccessorBounds.SizeY;

            //translate layer to framebounds
            Translate(MeasureFrame.GraphicLayer, ImageViewer.CurrentImageAccessor, true);

            if (this.MeasureFrame != null)
            {
                ImageAccessor ia = ImageViewer.CurrentImageAccessor;
                SubsetBounds subsetBounds = ia.Bounds;

                // Clears all flags on the Edit layer.
                if (editLayer != null)
                {
                    editLayer.LayerFlags = GraphicLayerFlags.None;
                }

                {
                    // Each frame element is restyled as a hollow, fully opaque outline whose
                    // stroke does not scale with zoom, then added to the region class layer. The
                    // collection handler is attached only further down, so these additions do not
                    // trigger it.
                    foreach (GraphicElement ge in this.MeasureFrame.GraphicLayer.Elements)
                    {
                        ge.PropertyChanged -= Frame_ge_PropertyChanged;
                        ge.PropertyChanged += Frame_ge_PropertyChanged;

                        ge.IsMeasurementVisible = false;
                        ge.StrokeZoomWithImage = false;
                        ge.FillStyle = FillStyle.None;
                        ge.Opacity = 1.0;
                        regionClassLayer.Elements.Add(ge);
                    }
                }
            }


            this.OnPropertyChanged("HasOnlyOneCircle");
            this.OnPropertyChanged("HasFrameOutSide");
            ImageViewer.PreCurrentImageAccessorChanged -= RegionClassViewModel_PreCurrentImageAccessorChanged_Frame;
            ImageViewer.PreCurrentImageAccessorChanged += RegionClassViewModel_PreCurrentImageAccessorChanged_Frame;
            this.MeasureFrame.PropertyChanged -= MeasureFrame_PropertyChanged;
            this.MeasureFrame.PropertyChanged += MeasureFrame_PropertyChanged;

            // The overlay's selection-keeping setting is saved here and restored in Deactivate; it
            // is off while the frame is edited.
            this.isShapeSelectionKept = Overlay.IsShapeSelectionKept;
            this.Overlay.IsShapeSelectionKept = false;
            Overlay.Command.SetModeDrawOverlaySelect();

            regionClassLayer.Elements.CollectionChanged -= Frame_Elements_CollectionChanged;
            regionClassLayer.Elements.CollectionChanged += Frame_Elements_CollectionChanged;

            this.Overlay.PropertyChanged += FrameOverlayPropertyChanged;
            // The navigator is shown and table creation is disabled while the frame is edited;
            // Deactivate hides the navigator again.
            ImageViewer.IsNavigatorVisible = true;
            if (this.ImageViewer != null)
            {
                this.ImageViewer.CreateTablesEnabled = false;
                this.ImageViewer.IsTableEnabled = false;
            }
            this.OnPropertyChanged("Modes");
            this.OnPropertyChanged("MeasureFrame");

            // From here on, element modifications also call MeasureFrame.Touch.
            InActivateFrame = false;
        }

        /// <summary>
        /// Reverses Activate: it detaches the collection handler, the element handlers and the
        /// MeasureFrame handler, saves the frame and restores the viewer's shape-hit, measurement,
        /// navigator and selection-keeping settings.
        /// </summary>
        public override void Deactivate()
        {
            GraphicLayer regionClassLayer = ClassViewModel.GetGraphicLayer(ImageViewer);
            // Detached first, so that removing the elements below never triggers the last-element
            // re-add.
            regionClassLayer.Elements.CollectionChanged -= Frame_Elements_CollectionChanged;

            if (this.MeasureFrame != null)
            {
                foreach (GraphicElement ge in this.MeasureFrame.GraphicLayer.Elements)
                {
                    ge.PropertyChanged -= Frame_ge_PropertyChanged;
                }
            }
            this.MeasureFrame.PropertyChanged -= MeasureFrame_PropertyChanged;

            {
                //translate layer to 0,0 -> ermöglicht speichern der Koordinaten absolut zum Imageview
                Translate(regionClassLayer, ImageViewer.CurrentImageAccessor, false);
                MeasureFrame.GraphicLayer = regionClassLayer.Clone();
            }
            // Runs after the clone, so MeasureFrame keeps its copy while the overlay's active
            // layer is emptied and value editing is switched off.
            RemoveAllFrames1();

            this.Overlay.PropertyChanged -= FrameOverlayPropertyChanged;
            if (this.ImageViewer != null)
            {
                ImageViewer.PreCurrentImageAccessorChanged -= RegionClassViewModel_PreCurrentImageAccessorChanged_Frame;
            }

            this.Overlay.IsShapeSelectionKept = isShapeSelectionKept;

            ImageViewer.IsNavigatorVisible = false;
            ImageViewer.ShapeHitEnable = true;
            ImageViewer.IsMeasurementEnabled = true;
        }


        /// <summary>
        /// Removes the existing frame, if any.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Uses RemoveAllFrames1 and afterwards sets MeasureFrame.GraphicLayer to null. The targeted measure frame is not removed. 
        /// </para>
        /// </remarks>
        /// <see cref="RemoveAllFrames1"/>
        public void RemoveAllFrames()
        {
            RemoveAllFrames1();
            MeasureFrame.GraphicLayer = null;
            MeasureFrame.Touch();
        }

        /// <summary>
        /// Removes every element of the overlay's active layer through the overlay, clears the
        /// selection and disables value editing; unlike RemoveAllFrames it leaves MeasureFrame
        /// untouched.
        /// </summary>
        private void RemoveAllFrames1()
        {
            GraphicLayer layer = this.Overlay.ActiveLayer;
            this.Overlay.RemoveElements(layer.Elements);
            if (this.Overlay.SelectedElements != null)
            {
                this.Overlay.SelectedElements.Clear();
            }
            IsValueEditEnabled = false;
        }

        /// <summary>
        /// Moves every element by the image subset's start, or by its negation when positive is
        /// false. Used with the same image accessor, Activate and Deactivate undo each other.
        /// Example: with StartX 100 and StartY 50, positive moves an element by (100, 50) and
        /// negative moves it by (-100, -50).
        /// </summary>
        private void Translate(GraphicLayer layer, ImageAccessor imageAccessor, bool positive)
        {
            // layer might be null, if NO Activate method has been called.
            if (layer == null)
            {
                return;
            }

            SubsetBounds subsetBounds = imageAccessor.Bounds;
            double sx = subsetBounds.StartX;
            double sy = subsetBounds.StartY;
            if (!positive)
            {
                sx = -sx;
                sy = -sy;
            }
            TranslateTransform tt = new TranslateTransform(sx, sy);

            foreach (GraphicElement ge in layer.Elements)
            {
                ge.Transform(tt);
            }
        }


        /// <summary>
        /// Initialize the FrameModes
        /// </summary>
        private void InitializeFrame()
        {
            frameModes = new ObservableCollection<FrameModeItem>();
            frameModes.Add(new FrameModeItem(FrameMode.InsideOn, Localizer.Instance.GetString("ImageAnalysisWizard_FrameModeInsideOn", "InsideOn")));
            frameModes.Add(new FrameModeItem(FrameMode.Inside, Localizer.Instance.GetString("ImageAnalysisWizard_FrameModeInside", "Inside")));
            frameModes.Add(new FrameModeItem(FrameMode.Cut, Localizer.Instance.GetString("ImageAnalysisWizard_FrameModeCut", "Cut")));
        }

        private bool isShapeSelectionKept;

        #endregion frame

        #region RemoveRegion


        /// <summary>
        /// True only when exactly one element is selected and it is a rectangle, circle, ellipse or
        /// polygon, the four shapes MeasureFrame_PropertyChanged can resize. The loop therefore
        /// sees a single element, and each break only ends it early.
        /// </summary>
        private bool GetIsValueEditEnabled()
        {
            GraphicElementCollection selectedElements = this.Overlay.SelectedElements;
            bool isValueEditEnabled = false;
            if (selectedElements != null && selectedElements.Count == 1)
            {
                foreach (var v in selectedElements)
                {
                    var r = v as RectangleGraphics;
                    if (r != null)
                    {
                        isValueEditEnabled = true;
                        break;
                    }
                    var c = v as CircleGraphics;
                    if (c != null)
                    {
                        isValueEditEnabled = true;
                        break;
                    }
                    var e = v as EllipseGraphics;
                    if (e != null)
                    {
                        isValueEditEnabled = true;
                        break;
                    }
                    var p = v as PolygonGraphics;
                    if (p != null)
                    {
                        isValueEditEnabled = true;
                        break;
                    }
                }
            }
            return isValueEditEnabled;
        }

        /// <summary>
        /// Before the viewer switches images, moves the Edit layer to the end of the layer list and
        /// makes it the active layer, so MaximizeFrame and RemoveAllFrames1 then work on it.
        /// </summary>
        private void RegionClassViewModel_PreCurrentImageAccessorChanged_Frame(object sender, EventArgs e)
        {
            var layer = Overlay.Layers.FindFirstLayer("Edit");
            if (layer != null)
            {
                Overlay.Layers.Remove(layer);
                Overlay.Layers.Add(layer);
                Overlay.ActiveLayer = layer;
            }
        }
        #endregion RemoveRegion

        #region MeasureFrame PropertyChanged

        /// <summary>
        /// Applies numeric edits of MeasureFrame's Left, Top, Width or Height to the first selected
        /// element of a supported shape, and skips them while Frame_ge_PropertyChanged is the
        /// source. Each branch breaks out of the loop after resizing one element; other property
        /// names are ignored.
        /// </summary>
        private void MeasureFrame_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Left":
                case "Top":
                case "Width":
                case "Height":
                    if (preventMeasureFramePropertyChangedReentry == false)
                    {
                        GraphicElementCollection graphicElements = this.Overlay.SelectedElements;
                        if (graphicElements != null)
                        {
                            SubsetBounds subsetBounds = this.ImageViewer.CurrentImageAccessor.Bounds;
                            double ix = subsetBounds.StartX;
                            double iy = subsetBounds.StartY;
                            double left = this.MeasureFrame.Left;
                            double top = this.MeasureFrame.Top;
                            double width = this.MeasureFrame.Width;
                            double height = this.MeasureFrame.Height;
                            foreach (var v in graphicElements)
                            {
                                var rectangleGraphics = v as RectangleGraphics;
                                if (rectangleGraphics != null)
                                {
                                    rectangleGraphics.Left = left;
                                    rectangleGraphics.Top = top;
                                    rectangleGraphics.Width = width;
                                    rectangleGraphics.Height = height;
                                    break;
                                }
                                var circleGraphics = v as CircleGraphics;
                                if (circleGraphics != null)
                                {
                                    // A circle takes its radius from Width alone and ignores
                                    // Height; its centre is Left and Top plus the radius. Example:
                                    // Left 10, Top 20 and Width 100 give centre (60, 70) and
                                    // radius 50.
                                    double radius = width / 2.0;
                                    double centerX = left + radius;
                                    double centerY = top + radius;

                                    circleGraphics.CenterX = centerX;
                                    circleGraphics.CenterY = centerY;
                                    circleGraphics.Radius = radius;
                                    break;
                                }
                                var ellipseGraphics = v as EllipseGraphics;
                                if (ellipseGraphics != null)
                                {
                                    // The ellipse fills the box exactly. Example: Left 10, Top 20,
                                    // Width 100 and Height 40 give centre (60, 40) with radii 50
                                    // and 20.
                                    double radiusX = width / 2.0;
                                    double radiusY = height / 2.0;
                                    double centerX = left + radiusX;
                                    double centerY = top + radiusY;

                                    ellipseGraphics.CenterX = centerX;
                                    ellipseGraphics.CenterY = centerY;
                                    ellipseGraphics.RadiusX = radiusX;
                                    ellipseGraphics.RadiusY = radiusY;
                                    break;
                                }
                                var polygonGraphics = v as PolygonGraphics;
                                if (polygonGraphics != null)
                                {
                                    // Polygons are fitted to the new box by their own
                                    // AdjustElementToNewBounds.
                                    polygonGraphics.AdjustElementToNewBounds(left, top, width, height);
                                    break;
                                }
                            }
                        }
                    }
                    break;
            }
        }
        #endregion MeasureFrame PropertyChanged
    }
}
