/*
 * Manages the two fixed graphic layers of the panorama view, one for the live navigator image and
 * one for acquired images, and reports selection and removal back to the panorama view model.
 * InitializeInternal must run before SetDefaultActiveLayer or UpdateLayerFlags, because those
 * methods use the layer fields it fills. When the selection changes, the first image graphic in it
 * is reported either as the live navigator, recognised by its name, or as the selected acquired
 * image. Removing any other image graphic makes the panorama model recount its images.
 */
using System.ComponentModel;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.ViewModels;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    public class PanoramaLayersViewModel : LayersViewModel
    {
        #region Fields

        private const string LiveLayerUsage = "LiveLayer";
        private const string ImagesLayerUsage = "ImagesLayer";

        private GraphicLayer liveLayer;
        private GraphicLayer imagesLayer;
        private PanoramaViewModel panoramaViewModel;

        #endregion Fields

        #region Constructors

        public PanoramaLayersViewModel(PanoramaViewModel panoramaViewModel)
            : base()
        {
            // Empties every shape category list and resyncs the selection-derived properties, so
            // the panorama starts with no shape categories.
            InitShapeCategory();
            LayersSource = GraphicLayersSource.Timelapse;
            IsGraphicStateChangeRecordable = false;
            this.panoramaViewModel = panoramaViewModel;
        }
        #endregion Constructors

        #region Properties

        public GraphicLayer LiveLayer
        {
            get { return liveLayer; }
        }

        public GraphicLayer ImagesLayer
        {
            get { return imagesLayer; }
        }

        #endregion Properties

        #region Methods

        internal void InitializeInternal()
        {
            InitializeFixedLayers();
        }

        internal void UninitializeInternal()
        {
        }

        internal void SetDefaultActiveLayer()
        {
            // Compares layers by Usage rather than by reference; the live layer is assigned only
            // when a different layer is active.
            if (ActiveLayer.Usage != liveLayer.Usage)
            {
                ActiveLayer = liveLayer;
            }
        }

        /// <summary>
        /// Creation follows movability. Clearing ElementsNoCreate allows elements to be created in both
        /// layers, and setting it forbids them. The bit operations leave every other flag, such as
        /// ElementsNoRemove, unchanged.
        /// </summary>
        internal void UpdateLayerFlags(bool isMovable)
        {
            if (isMovable == true)
            {
                liveLayer.LayerFlags &= ~GraphicLayerFlags.ElementsNoCreate;
                imagesLayer.LayerFlags &= ~GraphicLayerFlags.ElementsNoCreate;
            }
            else
            {
                liveLayer.LayerFlags |= GraphicLayerFlags.ElementsNoCreate;
                imagesLayer.LayerFlags |= GraphicLayerFlags.ElementsNoCreate;
            }
        }

        protected override void RemoveElementCore(GraphicElement element)
        {
            base.RemoveElementCore(element);

            // The live navigator is not counted as an image, so removing it leaves the image count
            // unchanged.
            if (element is ImageGraphics && element.Name != "LiveNavigator")
            {
                panoramaViewModel.UpdateImagesCount();
            }

        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);


            if (e.PropertyName == "SelectedElements")
            {
                SynchronizePanoramaViewModelFromSelectedElements();
            }
        }


        private void InitShapeCategory()
        {
            LayerShapeCategoryDir.Clear();
            NextNewShapeCategoryListItems.Clear();
            AvailableShapeCategories.Clear();
            ResyncPropertiesFromSelection();
        }

        private void InitializeFixedLayers()
        {
            // Clearing first leaves only the fixed layers that are set up below.
            Layers.Clear();


            liveLayer = FixedLayers.EnsureLayer(LiveLayerUsage, 0);
            liveLayer.Name = LiveLayerUsage;
            // The live layer also forbids selecting pixel content and showing in the property
            // view. Both layers forbid deletion, and they forbid creation until UpdateLayerFlags
            // clears that flag.
            liveLayer.LayerFlags = GraphicLayerFlags.ElementsNoRemove | GraphicLayerFlags.ElementsNoCreate | GraphicLayerFlags.ForbidSelectPixelContent | GraphicLayerFlags.ForbidAccessInPropertyView;
            // Full inactive opacity keeps the layer drawn at full strength when it is not the
            // active one.
            liveLayer.InactiveOpacity = 1.0;

            imagesLayer = FixedLayers.EnsureLayer(ImagesLayerUsage, 0);
            imagesLayer.Name = ImagesLayerUsage;
            imagesLayer.LayerFlags = GraphicLayerFlags.ElementsNoRemove | GraphicLayerFlags.ElementsNoCreate;
            imagesLayer.InactiveOpacity = 1.0;
            // This runs last because it reads liveLayer, which is only assigned above.
            SetDefaultActiveLayer();
        }

        /// <summary>
        /// Only the first ImageGraphics in enumeration order counts, because both branches break.
        /// Selecting a rectangle, then image A, then the navigator reports (false, A). A null
        /// selection, or one with no images, reports (false, null), which clears the panorama
        /// model's selection.
        /// </summary>
        private void SynchronizePanoramaViewModelFromSelectedElements()
        {
            bool selectLiveNavigator = false;
            ImageGraphics imageSelection = null;

            if (SelectedElements != null)
            {
                foreach (GraphicElement graphicElement in SelectedElements)
                {
                    ImageGraphics imageGraphics = graphicElement as ImageGraphics;
                    if (imageGraphics != null)
                    {
                        if (imageGraphics.Name == "LiveNavigator")
                        {
                            selectLiveNavigator = true;
                            break;
                        }
                        else
                        {
                            imageSelection = imageGraphics;
                            break;
                        }
                    }
                }
            }

            panoramaViewModel.UpdateImageGraphicsSelection(selectLiveNavigator, imageSelection);
        }

        #endregion Methods
    }
}
