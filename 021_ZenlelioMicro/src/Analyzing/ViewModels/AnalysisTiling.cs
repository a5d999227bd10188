/*
 * Backs the wizard step where the user picks a tiling mode, a tile size and a largest object size,
 * storing each value in ImageAnalysisSetting and raising property change notifications so
 * listeners refresh. Activate prepares the viewer and overlay and watches the graphic layer, so
 * every element added there has its property changes observed. Resizing such an element sets
 * MaxParticleSize from its bounds. The MaxParticleSize and TileSize setters adjust each other, so
 * in tiling modes the tile size is kept at least TileSizeFactor times the particle size.
 * Deactivate restores the viewer settings and removes the drawn graphics.
 */
namespace Zenlelio.Micro.Analyzing.ViewModels
{
    using Graphics;
    using Imaging.ViewModels;
    using Parameters;
    using Reflection;
    using Zenlelio.Micro.ViewModels;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Windows;
    using System.Collections.Specialized;

    /// <summary>Control visible properties and User Interaction of TilingDefinition</summary>
    [AnalysisTiling("AnalysisTiling", typeof(AnalysisTiling))]
    public class AnalysisTiling : AnalysisTilingBase
    {
        /// <summary>
        /// Same string as the one passed to the AnalysisTiling attribute on this class.
        /// </summary>
        public const string Key = "AnalysisTiling";

        /// <summary>Class for tiling modes</summary>
        public class TileModeItem
        {
            /// <summary>Initializes a new instance of the AnalysisTiling.TileModeItem class.</summary>
            /// <param name="mode">Tiling mode.</param>
            /// <param name="name">Name of tiling mode.</param>
            public TileModeItem(Analyzing.Regions.ImageAnalysisTilingMode mode, string name)
            {
                Mode = mode;
                Name = name;
            }

            /// <summary>Gets or sets tiling mode</summary>
            public Analyzing.Regions.ImageAnalysisTilingMode Mode { get; set; }

            /// <summary>Gets or sets name of tiling mode</summary>
            public string Name { get; set; }
        }

        /// <summary>
        /// Maximum size of segmentable Objects will be measuered relative to whole Image
        /// </summary>
        private const int MaxParticleSizeMaximum = 5000;

        /// <summary>
        /// The individual tile size will be set 5 times bigger than the max particle size, if Tiling will be used.
        /// </summary>
        private const int TileSizeFactor = 5;

        /// <summary>
        /// Default/preselected value of TileSize.
        /// </summary>
        private const int TileSizeMinimum = 1000;

        /// <summary>
        /// Upper tile size bound; it is restored whenever the particle size changes in
        /// EquallySpatialTiling mode.
        /// </summary>
        private const int TileSizeMaximum = 25000;
        
        public ImageAnalysis2dView viewer;

        /// <summary>
        /// Built once in the constructor; only two of the four modes are offered, so
        /// NotilingApproximate and EquallySpatialTiling are never listed.
        /// </summary>
        private ObservableCollection<TileModeItem> tilingModes;
        private int maxParticleSizeMin;
        private int maxParticleSizeMax;
        /// <summary>
        /// These bound fields are also assigned in the constructor; their public properties raise
        /// change notifications when the bounds are moved.
        /// </summary>
        private int tileSizeMin = TileSizeMinimum;
        private int tileSizeMax = TileSizeMaximum;

        /// <summary>Initializes a new instance of the AnalysisTiling class.</summary>
        public AnalysisTiling()
            : base()
        {
            tileSizeMin = TileSizeMinimum;
            tileSizeMax = TileSizeMaximum;
            maxParticleSizeMin = 0;
            maxParticleSizeMax = MaxParticleSizeMaximum;
            this.InitializeTilingModes();
        }

        /// <summary>Gets or sets image viewer</summary>
        public ImageAnalysis2dView ImageViewer
        {
            get 
            {
                return this.viewer ?? this.Viewer as ImageAnalysis2dView;
            }

            set
            {
                viewer = value;

            }
        }

        /// <summary>
        /// Reached through ImageViewer, so every use of Overlay in this class needs the viewer to
        /// be in place first.
        /// </summary>
        public LayersViewModel Overlay
        {
            get
            {
                return this.ImageViewer.Overlay;
            }
        }

        /// <summary>Gets available tiling modes</summary>
        public ObservableCollection<TileModeItem> TilingModes
        {
            get
            {
                return this.tilingModes;   
            }
        }

        /// <summary>Gets or sets current tiling mode</summary>
        public Analyzing.Regions.ImageAnalysisTilingMode TilingMode
        {
            get
            {
                return ImageAnalysisSetting.TilingMode;
            }
            set
            {
                // The value is stored before the notifications below, so the two enabled flags are
                // read again against the new mode.
                ImageAnalysisSetting.TilingMode = value;

                this.OnPropertyChanged("TilingMode");
                this.OnPropertyChanged("IsParticleSizeEnabled");
                this.OnPropertyChanged("IsTileSizeEnabled");
                // The handler is removed before it is added, so switching between tiling modes
                // several times leaves a single subscription.
                if (this.IsParticleSizeEnabled)
                {
                    Overlay.PropertyChanged -= Overlay_PropertyChanged;
                    Overlay.PropertyChanged += Overlay_PropertyChanged;
                }
                else
                {
                    // When particle size is not used, the overlay is no longer watched and the
                    // shapes drawn on the active layer are removed, because they only served to
                    // size objects.
                    Overlay.PropertyChanged -= Overlay_PropertyChanged;

                    var activeLayer = Overlay.ActiveLayer;
                    this.Overlay.RemoveElements(activeLayer.Elements);
                }
            }
        }

        /// <summary>Gets or sets maximum size of segmentable object.
        /// When objects bigger then this sizez should be detected, tiling mode will appropriatly adapted on Setup by the ImageAnalyzer.
        /// </summary>
        public double MaxParticleSize
        {
            get 
            {
                return ImageAnalysisSetting.MaxParticleSize;
            }
            set
            {
                this.ImageAnalysisSetting.MaxParticleSize = value;

                // Stores the particle size first and then derives the tile limits from it; in both
                // tiling modes the needed tile size is TileSizeFactor times the particle size.
                switch (ImageAnalysisSetting.TilingMode)
                {
                    case Analyzing.Regions.ImageAnalysisTilingMode.Tiling:
                        // Raises the upper tile bound only when it is too small, so the bound
                        // never shrinks here; with a particle size of 6000 it rises from 25000 to
                        // 30000.
                        if (this.TileSizeMax < TileSizeFactor * ImageAnalysisSetting.MaxParticleSize)
                        {
                            this.TileSizeMax = (int)(TileSizeFactor * ImageAnalysisSetting.MaxParticleSize);
                        }

                        // Changing TileSize here can re-enter this setter through the TileSize
                        // setter, which may lower MaxParticleSize again.
                        if (this.TileSize < TileSizeFactor * ImageAnalysisSetting.MaxParticleSize)
                        {
                            this.TileSize = (int)(TileSizeFactor * ImageAnalysisSetting.MaxParticleSize);
                        }

                        break;

                    case Analyzing.Regions.ImageAnalysisTilingMode.EquallySpatialTiling:
                        // The tile size starts at TileSizeMinimum and is raised to TileSizeFactor
                        // times the particle size when that is larger: 150 gives 750, so 1000
                        // stays, while 300 gives 1500.
                        int newTilesize = TileSizeMinimum;
                        if (newTilesize < TileSizeFactor * ImageAnalysisSetting.MaxParticleSize)
                        {
                            // The cast drops the fraction, so a particle size of 200.7 gives 1003.
                            newTilesize = (int)(TileSizeFactor * ImageAnalysisSetting.MaxParticleSize);
                        }

                        this.TileSizeMax = TileSizeMaximum;
                        this.TileSize = newTilesize;

                        break;

                    // The non-tiling modes store the particle size but leave the tile limits as
                    // they are.
                    case Analyzing.Regions.ImageAnalysisTilingMode.NoTiling:
                        break;
                    case Analyzing.Regions.ImageAnalysisTilingMode.NotilingApproximate:
                        break;
                }
            
                this.OnPropertyChanged("MaxParticleSize");
            }
        }


        /// <summary>Gets or sets TileSize</summary>
        public int TileSize
        {
            get 
            {
                return ImageAnalysisSetting.TileSize;
            }
            set
            {
                // Integer division by TileSizeFactor, so a new tile size of 1000 gives 200 and
                // 1004 also gives 200.
                int requestedParticleSize = value / TileSizeFactor;

                if (this.MaxParticleSize > requestedParticleSize)
                {
                    this.MaxParticleSize = requestedParticleSize;
                }

                // Stored after any particle size change, so the notification below reports the
                // final value.
                ImageAnalysisSetting.TileSize = value;

                this.OnPropertyChanged("TileSize");
            }
        }

        /// <summary>
        /// Gets a value indicating whether maximum particle size should be set by user or not
        /// </summary>
        public bool IsParticleSizeEnabled
        {
            get
            {
                // Particle size is only editable in the two spatial tiling modes; any mode not
                // listed falls through to false.
                switch (ImageAnalysisSetting.TilingMode)
                {
                    case Analyzing.Regions.ImageAnalysisTilingMode.NoTiling:
                    case Analyzing.Regions.ImageAnalysisTilingMode.NotilingApproximate:
                        return false;

                    case Analyzing.Regions.ImageAnalysisTilingMode.EquallySpatialTiling:
                    case Analyzing.Regions.ImageAnalysisTilingMode.Tiling:
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether internal tiling size could be set by user or not
        /// </summary>
        public bool IsTileSizeEnabled
        {
            get
            {
                // The tile size is editable only in Tiling; EquallySpatialTiling
                // derives it from the particle size in the MaxParticleSize setter.
                switch (ImageAnalysisSetting.TilingMode)
                {
                    case Analyzing.Regions.ImageAnalysisTilingMode.NoTiling:
                    case Analyzing.Regions.ImageAnalysisTilingMode.NotilingApproximate:
                    case Analyzing.Regions.ImageAnalysisTilingMode.EquallySpatialTiling:
                        break;

                    case Analyzing.Regions.ImageAnalysisTilingMode.Tiling:
                        return true;
                }

                return false;
            }
        }


        /// <summary>
        /// Lower bound of the particle size range, starting at 0; setting it raises a change
        /// notification.
        /// </summary>
        public int MaxParticleSizeMin
        {
            get
            {
                return this.maxParticleSizeMin;
            }

            set
            {
                this.maxParticleSizeMin = value;

                this.OnPropertyChanged("MaxParticleSizeMin");
            }
        }

        /// <summary>
        /// Upper bound of the particle size range, starting at MaxParticleSizeMaximum.
        /// </summary>
        public int MaxParticleSizeMax
        {
            get
            {
                return this.maxParticleSizeMax;
            }

            set
            {
                this.maxParticleSizeMax = value;

                this.OnPropertyChanged("MaxParticleSizeMax");
            }
        }

        /// <summary>
        /// Lower bound of the tile size range, starting at TileSizeMinimum.
        /// </summary>
        public int TileSizeMin
        {
            get
            {
                return this.tileSizeMin;
            }

            set
            {
                this.tileSizeMin = value;

                this.OnPropertyChanged("TileSizeMin");
            }
        }

        /// <summary>
        /// Upper bound of the tile size range; MaxParticleSize raises it when a larger tile is
        /// needed.
        /// </summary>
        public int TileSizeMax
        {
            get
            {
                return this.tileSizeMax;
            }

            set
            {
                this.tileSizeMax = value;

                this.OnPropertyChanged("TileSizeMax");
            }
        }

        /// <summary>
        /// Do some preparations for this tiling step
        /// </summary>
        public override void Activate()
        {
            // Shape hits and measurement are switched off and select mode is set, so drawing on
            // the image serves only to size objects in this step.
            this.ImageViewer.ShapeHitEnable = false;
            this.ImageViewer.IsMeasurementEnabled = false;
            this.ImageViewer.SetModeSelect();
            this.ImageViewer.IsNavigatorVisible = true;

            // Bring edit layer on top, Annotations could have been added in GUI mode
            var graphicLayer = ClassViewModel.GetGraphicLayer(this.ImageViewer);
            var editLayer = Overlay.Layers.FindFirstLayer("Edit");
            if (editLayer != null)
            {
                Overlay.Layers.Remove(editLayer);
                // Removing the edit layer and adding it again moves it to the end of the layer
                // list.
                Overlay.Layers.Add(editLayer);
            }

            Overlay.StrokeZoomWithImage = false;
            Overlay.Command.SetModeDrawOverlaySelect();

            // Each handler is removed before being added, so calling Activate more than once does
            // not attach it twice.
            Overlay.PropertyChanged -= Overlay_PropertyChanged;
            Overlay.PropertyChanged += Overlay_PropertyChanged;

            // Watching the graphic layer's elements makes every shape added later report its size
            // changes to ge_PropertyChanged.
            graphicLayer.Elements.CollectionChanged -= Start_Elements_CollectionChanged;
            graphicLayer.Elements.CollectionChanged += Start_Elements_CollectionChanged;
        }

        /// <summary>
        /// Do some cleanup for this tiling step
        /// </summary>
        public override void Deactivate()
        {
            this.Overlay.PropertyChanged -= Overlay_PropertyChanged;
            // Clears the shapes drawn during this step before the viewer gets its shape hits back.
            this.RemoveAllGraphics1();
            ClassViewModel.GetGraphicLayer(this.ImageViewer).Elements.CollectionChanged -= Start_Elements_CollectionChanged;
            this.ImageViewer.IsNavigatorVisible = false;
            this.ImageViewer.ShapeHitEnable = true;
        }

        /// <summary>Remove all graphic elements from graphic overlay</summary>
        public void RemoveAllGraphics1()
        {
            // Only the active layer is emptied; the selection is cleared separately, and only when
            // the selection collection exists.
            var layer = Overlay.ActiveLayer;
            this.Overlay.RemoveElements(layer.Elements);
            if (Overlay.SelectedElements != null)
            {
                this.Overlay.SelectedElements.Clear();
            }
        }

        /// <summary>Initialize available tiling modes</summary>
        private void InitializeTilingModes()
        {
            // Display names come from the localizer, with the second argument as the fallback
            // text.
            this.tilingModes = new ObservableCollection<TileModeItem>();
            this.tilingModes.Add(new TileModeItem(Analyzing.Regions.ImageAnalysisTilingMode.NoTiling, Localizer.Instance.GetString("ImageAnalysisWizard_TileModeNoTiling", "NoTiling")));
            this.tilingModes.Add(new TileModeItem(Analyzing.Regions.ImageAnalysisTilingMode.Tiling, Localizer.Instance.GetString("ImageAnalysisWizard_TileModeTiling", "Tiling")));
        }

        private void Overlay_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "NewGraphicElementDrawn")
            {
                var viewer = sender as LayersViewModel;
                if (viewer != null)
                {
                    var ge = viewer.NewGraphicElementDrawn;
                }
            }

        }

        private void Start_Elements_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var activeLayer = Overlay.ActiveLayer;

            // New elements get the size handler and removed elements lose it, so shapes that have
            // left the layer no longer change the particle size.
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    var ge = item as Zenlelio.Micro.Graphics.GraphicElement;

                    // Removing the handler before adding it keeps one subscription if the same
                    // element is added again.
                    ge.PropertyChanged -= ge_PropertyChanged;
                    ge.PropertyChanged += ge_PropertyChanged;
                }
            }

            if (e.Action == NotifyCollectionChangedAction.Remove && e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    var ge = item as Zenlelio.Micro.Graphics.GraphicElement;

                    ge.PropertyChanged -= ge_PropertyChanged;
                }
            }

        }

        // Update maximum particle size when changing the size of a graphic element
        void ge_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reacts only to geometry properties of rectangles, ellipses, circles and lines, so
            // other property changes leave the particle size alone.
            if (e.PropertyName == "Width" ||
                e.PropertyName == "Height" ||
                e.PropertyName == "RadiusX" ||
                e.PropertyName == "RadiusY" ||
                e.PropertyName == "Radius" ||
                e.PropertyName == "X1" ||
                e.PropertyName == "X2" ||
                e.PropertyName == "Y1" ||
                e.PropertyName == "Y2")
            {
                var ge = sender as Zenlelio.Micro.Graphics.GraphicElement;
                var bounds = ge.Bounds;
                // Uses the longer side of the element's bounds, each truncated to a whole number:
                // bounds of 120.7 by 80.2 give 120.
                int maxBoundsSize = System.Math.Max((int)bounds.Width, (int)bounds.Height);
                MaxParticleSize = maxBoundsSize;

                var activeLayer = Overlay.ActiveLayer;
            }
        }
    }
    }
