/*
 * Keeps graphics on a set of fixed layers matched to the tile regions, support points, positions
 * and position arrays held by the TilesViewModel's SampleHolder. When shapes are added, removed or
 * restored through the base layer machinery, the AddElementCore, RemoveElementCore and
 * RestoreElementCore overrides create, delete or re-add the matching plan entries. The internal
 * Create/Remove/Adapt methods change only the layers, keyed on the model objects. Selection flows
 * both ways: OnPropertyChanged pushes the graphic selection into TilesViewModel, and the
 * TilesViewModel PropertyChanged handler pulls its selection back. Each side mutes the other to
 * avoid loops. InitializeInternal must run after construction, because it builds the layers that
 * every other method uses.
 */
namespace Zenlelio.Micro.Acquisition.ViewModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Windows;
    using Zenlelio.Micro.Acquisition;
    using Zenlelio.Micro.Graphics;
    using Zenlelio.Micro.ViewModels;
    using Zenlelio.Micro.Devices.Mtb;

    /// <summary>
    /// A specialized layers view model intended for the tiles acquisition GUI. 
    /// In addition to graphic layers, it contains several tiles related layers which are managed when the so-called original
    /// collections (tile regions, etc.) are modified.
    /// </summary>
    public class TilesLayersViewModel : LayersViewModel
    {
        /// <summary>
        /// These strings serve three roles. Each is the usage key passed to
        /// FixedLayers.EnsureLayer, the Name given to that layer, and, for the three drawable
        /// kinds, the key in LayerShapeCategoryDir. Changing one value therefore changes all three
        /// together.
        /// </summary>
        private const string SupportPointsLayerUsage = "SupportPointsLayer";
        private const string SingleTileRegionsLayerUsage = "SingleTileRegionsLayer";
        private const string LiveLayerUsage = "LiveLayer";
        private const string TileRegionsLayerUsage = "TileRegionsLayer";
        private const string SingleTileRegionArraysLayerUsage = "SingleTileRegionArraysLayer";
        private const string ImagesLayerUsage = "ImagesLayer";
        private const string TemplateLayerUsage = "TemplateLayer";

        #region Fields

        /// <summary>
        /// Supplies the SampleHolder that plan entries are added to and removed from, the name
        /// generators, the focus position and the drawing mode. Its PropertyChanged event drives
        /// selection sync while this instance is subscribed.
        /// </summary>
        private readonly TilesViewModel tilesViewModel;

        // Avoids reentrance of selection-related code when updating the tiles view model
        private bool selectionHandled = false;

        /// <summary>
        /// These stay null until InitializeFixedLayers runs from InitializeInternal. Every layer
        /// method dereferences them, so nothing else here may be called before that.
        /// </summary>
        private GraphicLayer supportPointsLayer;
        private GraphicLayer singleTileRegionsLayer;
        private GraphicLayer liveLayer;
        private GraphicLayer tileRegionsLayer;
        private GraphicLayer singleTileRegionArraysLayer;
        private GraphicLayer imagesLayer;
        private GraphicLayer templateLayer;

        #endregion
 
        /// <summary>
        /// Initializes a new instance of the <see cref="TilesLayersViewModel"/> class.
        /// The specified view model must be this instantiating one.
        /// </summary>
        /// <param name="tilesViewModel">A tilesViewModel which will use this instance.</param>
        public TilesLayersViewModel(TilesViewModel tilesViewModel)
        {
            // Shape categories are set up before tilesViewModel is assigned. Anything reached from
            // InitShapeCategory therefore runs with that field still unset.
            this.InitShapeCategory();

            this.LayersSource = GraphicLayersSource.GraphicsImages;
            this.IsGraphicStateChangeRecordable = false; // Graphic operations are not undo/redo-able in the tiles GUI
            this.IsMeasureEnabled = false; // No measurements allowed in the tiles GUI

            // The field is stored, but no event subscription or layer creation happens here; both
            // wait for InitializeInternal.
            this.tilesViewModel = tilesViewModel;
        }

        #region Properties

        /// <summary>
        /// Gets the support points layer.
        /// </summary>
        public GraphicLayer SupportPointsLayer
        {
            // Returns the field set by InitializeFixedLayers, so it yields null before
            // InitializeInternal. The same holds for every layer getter below.
            get { return this.supportPointsLayer; }
        }

        /// <summary>
        /// Gets the single tile regions layer.
        /// </summary>
        public GraphicLayer SingleTileRegionsLayer
        {
            get { return this.singleTileRegionsLayer; }
        }

        /// <summary>
        /// Gets the live layer.
        /// </summary>
        public GraphicLayer LiveLayer
        {
            get { return this.liveLayer; }
        }

        /// <summary>
        /// Gets the tile regions layer.
        /// </summary>
        public GraphicLayer TileRegionsLayer
        {
            get { return this.tileRegionsLayer; }
        }

        /// <summary>
        /// Gets the single tile regions array layer.
        /// </summary>
        public GraphicLayer SingleTileRegionArraysLayer
        {
            get { return this.singleTileRegionArraysLayer; }
        }

        /// <summary>
        /// Gets the images layer.
        /// </summary>
        public GraphicLayer ImagesLayer
        {
            get { return this.imagesLayer; }
        }

        /// <summary>
        /// Gets the template layer.
        /// </summary>
        public GraphicLayer TemplateLayer
        {
            get { return this.templateLayer; }
        }

        #endregion

        #region Public functions

        /// <summary>
        /// Subscribes to the tiles view model notifications and creates the fixed layers.
        /// </summary>
        internal void InitializeInternal()
        {
            // Removing the handler before adding it keeps a single subscription, even when
            // InitializeInternal is called more than once. Without the removal, each call would
            // add another handler, and every selection change would sync several times.
            this.tilesViewModel.PropertyChanged -= this.TilesViewModel_PropertyChanged;
            this.tilesViewModel.PropertyChanged += this.TilesViewModel_PropertyChanged;
            // Rebuilds the layers on every call, after first clearing Layers, so graphics added
            // earlier are no longer held by the fixed layer fields.
            this.InitializeFixedLayers();
        }

        /// <summary>
        /// Unsubscribes from the tiles view model notifications.
        /// </summary>
        internal void UninitializeInternal()
        {
            // Only the event link is undone. The layers and their graphics stay as they are.
            this.tilesViewModel.PropertyChanged -= this.TilesViewModel_PropertyChanged;
        }

        /// <summary>
        /// Adds the tile region graphic corresponding to the specified tile region to the layer.
        /// </summary>
        /// <param name="tileRegion">A tile region.</param>
        [ExcludeFromCodeCoverage] // Called in UI call-back
        internal void CreateAndAddTileRegionGraphics(TileRegion tileRegion)
        {
            // The factory picks the concrete graphic class for the region. Its result is used both
            // as a GraphicElement and, through a direct cast, as ITileRegionGraphics, so it must
            // be both. Adding straight to Elements does not pass through AddElementCore here, so
            // no plan entry is created or renamed.
            GraphicElement tileRegionGraphics = TilesGraphicsFactory.CreateTileRegionGraphics(tileRegion) as GraphicElement;
            ((ITileRegionGraphics)tileRegionGraphics).IsTileRegionInfoVisible = this.tilesViewModel.IsGraphicsInfoVisible;
            this.TileRegionsLayer.Elements.Add(tileRegionGraphics);
        }

        /// <summary>
        /// Adds the single tile region graphic corresponding to the specified tile region to the layer.
        /// </summary>
        /// <param name="singleTileRegion">A single region.</param>
        [ExcludeFromCodeCoverage] // Called in UI call-back
        internal void CreateAndAddSingleTileRegionGraphics(SingleTileRegion singleTileRegion)
        {
            // The graphic is bound by setting its SingleTileRegion property, not by Initialize. It
            // is then added to the layer directly, so the sample holder is left untouched.
            SingleTileRegionGraphics singleTileRegionGraphics = new SingleTileRegionGraphics();
            singleTileRegionGraphics.SingleTileRegion = singleTileRegion;
            this.SingleTileRegionsLayer.Elements.Add(singleTileRegionGraphics);
        }

        /// <summary>
        /// Adds the single tile region array graphic corresponding to the specified tile region array to the layer.
        /// </summary>
        /// <param name="array">A tile region array.</param>
        [ExcludeFromCodeCoverage] // Called in UI call-back
        internal void CreateAndAddSingleTileRegionArrayGraphics(SingleTileRegionArray array)
        {
            // As with tile regions, the factory chooses the graphic class, and the result is added
            // directly to the array layer without creating a plan entry.
            GraphicElement arrayGraphics = TilesGraphicsFactory.CreateSingleTileRegionArrayGraphics(array) as GraphicElement;
            this.SingleTileRegionArraysLayer.Elements.Add(arrayGraphics);
        }

        /// <summary>
        /// Adds the support point graphic corresponding to the specified support point to the layer.
        /// </summary>
        /// <param name="supportPoint">A support point.</param>
        [ExcludeFromCodeCoverage] // Called in UI call-back
        internal void CreateAndAddSupportPointGraphics(SupportPoint supportPoint)
        {
            // Binds a new point graphic to an existing support point and adds it to the layer
            // without touching the point's parent tile region.
            SupportPointGraphics supportPointGraphics = new SupportPointGraphics();
            supportPointGraphics.SupportPoint = supportPoint;
            this.SupportPointsLayer.Elements.Add(supportPointGraphics);
        }

        /// <summary>
        /// Removes all tile region graphics corresponding to the specified tile region from the layer.
        /// </summary>
        /// <param name="tileRegion">A tile region.</param>
        [ExcludeFromCodeCoverage] // Called in UI call-back
        internal void RemoveGraphicsForTileRegion(TileRegion tileRegion)
        {
            // The lookup returns the first graphic whose TileRegion == tileRegion, so only that
            // one graphic is uninitialized and removed. A region with no graphic is a no-op.
            ITileRegionGraphics tileRegionGraphics = this.GetMatchingTileRegionGraphics(tileRegion);
            if (tileRegionGraphics != null)
            {
                // Uninitialize runs before removal while the graphic is still in the layer. The
                // same order is used by every removal method here.
                tileRegionGraphics.Uninitialize();
                this.TileRegionsLayer.Elements.Remove(tileRegionGraphics as GraphicElement);
            }
        }

        /// <summary>
        /// Removes all support point graphics corresponding to the specified support point from the layer.
        /// </summary>
        /// <param name="supportPoint">A support point.</param>
        [ExcludeFromCodeCoverage] // Called in UI call-back
        internal void RemoveGraphicsForSupportPoint(SupportPoint supportPoint)
        {
            // Only the first point graphic bound to this support point is removed. If none exists,
            // nothing happens.
            SupportPointGraphics supportPointGraphics = this.GetMatchingSupportPointGraphics(supportPoint);
            if (supportPointGraphics != null)
            {
                supportPointGraphics.Uninitialize();
                this.SupportPointsLayer.Elements.Remove(supportPointGraphics);
            }
        }

        /// <summary>
        /// Removes all single tile region graphics corresponding to the specified single tile region from the layer.
        /// </summary>
        /// <param name="singleTileRegion">A single tile region.</param>
        [ExcludeFromCodeCoverage] // Called in UI call-back
        internal void RemoveGraphicsForSingleTileRegion(SingleTileRegion singleTileRegion)
        {
            // Only the first graphic bound to this single tile region is removed. A region without
            // a graphic leaves the layer unchanged.
            SingleTileRegionGraphics singleTileRegionGraphics = this.GetMatchingSingleTileRegionGraphics(singleTileRegion);
            if (singleTileRegionGraphics != null)
            {
                singleTileRegionGraphics.Uninitialize();
                this.SingleTileRegionsLayer.Elements.Remove(singleTileRegionGraphics);
            }
        }

        /// <summary>
        /// Removes all single tile region graphics corresponding to the specified single tile region array from the layer.
        /// </summary>
        /// <param name="array">A single tile region array.</param>
        [ExcludeFromCodeCoverage] // Called in UI call-back
        internal void RemoveGraphicsForSingleTileRegionArray(SingleTileRegionArray array)
        {
            // The lookup yields ISingleTileRegionArrayGraphics, so it is cast back to
            // GraphicElement for Remove. Only the first match is removed.
            ISingleTileRegionArrayGraphics arrayGraphics = this.GetMatchingSingleTileRegionArrayGraphics(array);
            if (arrayGraphics != null)
            {
                arrayGraphics.Uninitialize();
                this.SingleTileRegionArraysLayer.Elements.Remove(arrayGraphics as GraphicElement);
            }
        }

        /// <summary>
        /// Removes all single tile region graphics corresponding to the specified single tile region array from the layer.
        /// </summary>
        /// <param name="array">A single tile region array.</param>
        [ExcludeFromCodeCoverage] // Called in UI call-back
        internal void RemoveAllSingleTileRegionGraphicsForArray(SingleTileRegionArray array)
        {
            // The array's current region count is used as the stop limit. An empty array skips the
            // scan entirely, even if the layer still holds graphics whose ParentArray is this
            // array.
            int numSingleTileRegions = array.SingleTileRegions.Count;
            if (numSingleTileRegions > 0)
            {
                int numRemovedSingleTileRegions = 0;
                // The loop walks backwards so that Remove shifts only elements already visited.
                // For example, with 5 elements, removing index 3 moves index 4 down to 3, and the
                // next step checks index 2.
                for (int i = this.SingleTileRegionsLayer.Elements.Count - 1; i >= 0; --i)
                {
                    SingleTileRegionGraphics singleTileRegionGraphics = this.SingleTileRegionsLayer.Elements[i] as SingleTileRegionGraphics;
                    SingleTileRegion singleTileRegion;
                    // The region is read into a local inside the condition so that its ParentArray
                    // is only touched once the graphic and region are known to be non-null.
                    if (singleTileRegionGraphics != null && (singleTileRegion = singleTileRegionGraphics.SingleTileRegion) != null && singleTileRegion.ParentArray == array)
                    {
                        singleTileRegionGraphics.Uninitialize();
                        this.SingleTileRegionsLayer.Elements.Remove(singleTileRegionGraphics);
                        ++numRemovedSingleTileRegions;
                    }
                    // Stops early once as many graphics have been removed as the array holds. For
                    // example, an array of 3 regions in a layer of 20 elements stops after the
                    // third match, so regions further down the list are not scanned.
                    if (numRemovedSingleTileRegions >= numSingleTileRegions)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Removes all single tile region graphics contained in the single tile regions layer.
        /// </summary>
        [ExcludeFromCodeCoverage] // Called in UI call-back
        internal void RemoveAllSingleTileRegionGraphicsForAllArrays()
        {
            // This covers every array: any position graphic whose region has a ParentArray is
            // removed. Standalone positions with no parent array stay on the layer.
            for (int i = this.SingleTileRegionsLayer.Elements.Count - 1; i >= 0; --i)
            {
                SingleTileRegionGraphics singleTileRegionGraphics = this.SingleTileRegionsLayer.Elements[i] as SingleTileRegionGraphics;
                SingleTileRegion singleTileRegion;
                if (singleTileRegionGraphics != null && (singleTileRegion = singleTileRegionGraphics.SingleTileRegion) != null && singleTileRegion.ParentArray != null)
                {
                    singleTileRegionGraphics.Uninitialize();
                    this.SingleTileRegionsLayer.Elements.Remove(singleTileRegionGraphics);
                }
            }
        }

        /// <summary>
        /// Removes all single tile region graphics corresponding to single tile regions which were removed from the 
        /// single tile region array, from the associated graphic layer.
        /// </summary>
        /// <param name="array">A single tile region array.</param>
        [ExcludeFromCodeCoverage] // Called in UI call-back
        internal void AdaptRemovedSingleTileRegionGraphicsForArray(SingleTileRegionArray array)
        {
            // Removes graphics left over after regions were taken out of the array's list, while
            // the regions still name the array as their ParentArray. The full layer is scanned,
            // with a Contains check on the array's list for each match.
            for (int i = this.SingleTileRegionsLayer.Elements.Count - 1; i >= 0; --i)
            {
                SingleTileRegionGraphics singleTileRegionGraphics = this.SingleTileRegionsLayer.Elements[i] as SingleTileRegionGraphics;
                SingleTileRegion singleTileRegion;
                if (singleTileRegionGraphics != null && (singleTileRegion = singleTileRegionGraphics.SingleTileRegion) != null)
                {
                    SingleTileRegionArray arrayOfRegion = singleTileRegion.ParentArray;
                    // Both tests are needed. The parent must be this array, and the region must be
                    // absent from its list. Regions of other arrays, and regions still listed,
                    // keep their graphics.
                    if (arrayOfRegion == array && !arrayOfRegion.SingleTileRegions.Contains(singleTileRegion))
                    {
                        singleTileRegionGraphics.Uninitialize();
                        this.SingleTileRegionsLayer.Elements.Remove(singleTileRegionGraphics);
                    }
                }
            }
        }

        /// <summary>
        /// Removes all support point graphics corresponding to support points contained in the specified tile region from the graphic layer.
        /// </summary>
        /// <param name="tileRegion">A tile region.</param>
        [ExcludeFromCodeCoverage] // Called in UI call-back
        internal void RemoveAllSupportPointGraphicsForTileRegion(TileRegion tileRegion)
        {
            // An empty SupportPoints list skips the scan. Graphics of points whose
            // ParentTileRegion is this region are then left in place.
            int numSupportPoints = tileRegion.SupportPoints.Count;
            if (numSupportPoints > 0)
            {
                int numRemovedSupportPoints = 0;
                for (int supportPointIdx = this.SupportPointsLayer.Elements.Count - 1; supportPointIdx >= 0; --supportPointIdx)
                {
                    SupportPointGraphics supportPointGraphics = this.SupportPointsLayer.Elements[supportPointIdx] as SupportPointGraphics;
                    if (supportPointGraphics != null)
                    {
                        SupportPoint supportPoint = supportPointGraphics.SupportPoint;
                        if (supportPoint != null)
                        {
                            TileRegion currTileRegion = supportPoint.ParentTileRegion;
                            // The null test is a guard; with a non-null tileRegion argument, the
                            // == comparison alone already decides the match.
                            if (currTileRegion != null && currTileRegion == tileRegion)
                            {
                                supportPointGraphics.Uninitialize();
                                this.SupportPointsLayer.Elements.Remove(supportPointGraphics);
                                ++numRemovedSupportPoints;
                            }
                        }
                    }
                    // Stops after removing as many graphics as the region currently lists points.
                    // For example, 2 points in a layer of 50 graphics ends the scan after the
                    // second match.
                    if (numRemovedSupportPoints >= numSupportPoints)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Removes all support point graphics contained in the support points layer.
        /// </summary>
        [ExcludeFromCodeCoverage] // Called in UI call-back
        internal void RemoveAllSupportPointGraphicsForAllTileRegions()
        {
            // Removes every point graphic whose point has a parent tile region. Point graphics
            // with no bound point or no parent stay on the layer.
            for (int supportPointIdx = this.SupportPointsLayer.Elements.Count - 1; supportPointIdx >= 0; --supportPointIdx)
            {
                SupportPointGraphics supportPointGraphics = this.SupportPointsLayer.Elements[supportPointIdx] as SupportPointGraphics;
                if (supportPointGraphics != null)
                {
                    SupportPoint supportPoint = supportPointGraphics.SupportPoint;
                    if (supportPoint != null && supportPoint.ParentTileRegion != null)
                    {
                        supportPointGraphics.Uninitialize();
                        this.SupportPointsLayer.Elements.Remove(supportPointGraphics);
                    }
                }
            }
        }

        /// <summary>
        /// Removes all support point graphics corresponding to support points which were removed from the supports points array,
        /// from the graphic layer.
        /// </summary>
        /// <param name="tileRegion">A tile region.</param>
        [ExcludeFromCodeCoverage] // Called in UI call-back
        internal void AdaptRemovedSupportPointGraphicsForTileRegion(TileRegion tileRegion)
        {
            // Removes graphics of points that still name tileRegion as parent but were taken out
            // of its SupportPoints list. Points still listed, and points of other regions, keep
            // their graphics.
            for (int supportPointIdx = this.SupportPointsLayer.Elements.Count - 1; supportPointIdx >= 0; --supportPointIdx)
            {
                SupportPointGraphics supportPointGraphics = this.SupportPointsLayer.Elements[supportPointIdx] as SupportPointGraphics;
                if (supportPointGraphics != null)
                {
                    SupportPoint supportPoint = supportPointGraphics.SupportPoint;
                    if (supportPoint != null)
                    {
                        TileRegion parentOfPoint = supportPoint.ParentTileRegion;
                        if (parentOfPoint != null && parentOfPoint == tileRegion && !parentOfPoint.SupportPoints.Contains(supportPoint))
                        {
                            supportPointGraphics.Uninitialize();
                            this.SupportPointsLayer.Elements.Remove(supportPointGraphics);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes all images with the specified name from the images layer.
        /// </summary>
        /// <param name="graphicsName">The name with which the images must be removed.</param>
        [ExcludeFromCodeCoverage] // Called in UI call-back
        internal void RemoveAllImagesWithName(string graphicsName)
        {
            // The loop walks backwards so that removals do not skip the element that slides into a
            // removed slot.
            for (int imgIdx = this.ImagesLayer.Elements.Count - 1; imgIdx >= 0; --imgIdx)
            {
                ImageGraphics imageGraphics = this.ImagesLayer.Elements[imgIdx] as ImageGraphics;
                // Names are compared with string ==, which is ordinal and case-sensitive. A null
                // graphicsName matches images whose Name is null. Images are removed without an
                // Uninitialize call.
                if (imageGraphics != null && imageGraphics.Name == graphicsName)
                {
                    this.ImagesLayer.Elements.Remove(imageGraphics);
                }
            }
        }

        /// <summary>
        /// Clears all layer graphics, optionally including the images layer.
        /// </summary>
        /// <param name="clearImagesLayer">Determines if the images layer must be cleared.</param>
        [ExcludeFromCodeCoverage] // Called in UI call-back
        internal void ClearAllLayerGraphics(bool clearImagesLayer)
        {
            // These are plain Clear calls with no Uninitialize on the removed graphics and no
            // change to the sample holder. The live layer is never cleared here.
            this.TemplateLayer.Elements.Clear();
            this.SingleTileRegionArraysLayer.Elements.Clear();
            this.TileRegionsLayer.Elements.Clear();
            this.SingleTileRegionsLayer.Elements.Clear();
            this.SupportPointsLayer.Elements.Clear();

            // The images layer is cleared only on request, so acquired and navigator images can
            // survive a reset of the drawn shapes.
            if (clearImagesLayer)
            {
                this.ImagesLayer.Elements.Clear();
            }
        }

        /// <summary>
        /// Uninitializes all tile regions graphics.
        /// </summary>
        [ExcludeFromCodeCoverage] // Called in UI call-back
        internal void UninitializeTileRegionGraphics()
        {
            // The direct cast requires every element of the tile region layer to implement
            // ITileRegionGraphics; otherwise the cast throws. Graphics are uninitialized but left
            // on the layer.
            foreach (GraphicElement tileRegionElement in this.TileRegionsLayer.Elements)
            {
                ITileRegionGraphics tileRegionGraphics = (ITileRegionGraphics)tileRegionElement;
                tileRegionGraphics.Uninitialize();
            }
        }

        /// <summary>
        /// Uninitializes all single region graphics.
        /// </summary>
        [ExcludeFromCodeCoverage] // Called in UI call-back
        internal void UninitializeSingleTileRegionGraphics()
        {
            // The foreach variable type is a cast, so every element of the layer must be a
            // SingleTileRegionGraphics. The elements stay on the layer.
            foreach (SingleTileRegionGraphics singleTileRegionGraphics in this.SingleTileRegionsLayer.Elements)
            {
                singleTileRegionGraphics.Uninitialize();
            }
        }

        /// <summary>
        /// Uninitializes all region array graphics.
        /// </summary>
        [ExcludeFromCodeCoverage] // Called in UI call-back
        internal void UninitializeSingleTileRegionArrayGraphics()
        {
            // Each array graphic is uninitialized in place, and the layer's contents are
            // unchanged.
            foreach (GraphicElement arrayElement in this.SingleTileRegionArraysLayer.Elements)
            {
                ISingleTileRegionArrayGraphics arrayGraphics = (ISingleTileRegionArrayGraphics)arrayElement;
                arrayGraphics.Uninitialize();
            }
        }

        /// <summary>
        /// Uninitializes all support point graphics.
        /// </summary>
        [ExcludeFromCodeCoverage] // Called in UI call-back
        internal void UninitializeSupportPointGraphics()
        {
            // As above, every element of the support point layer must be a SupportPointGraphics,
            // or the loop throws on the cast.
            foreach (SupportPointGraphics supportPointGraphics in this.SupportPointsLayer.Elements)
            {
                supportPointGraphics.Uninitialize();
            }
        }

        /// <summary>
        /// Sets the tile regions layer as the active layer.
        /// </summary>
        [ExcludeFromCodeCoverage] // Called in UI call-back
        internal void SetDefaultActiveLayer()
        {
            // Layers are compared by Usage string, not by reference, and ActiveLayer must already
            // be set because its Usage is read. Assigning only on a mismatch avoids setting an
            // already active tile region layer again.
            if (this.ActiveLayer.Usage != this.tileRegionsLayer.Usage)
            {
                this.ActiveLayer = this.tileRegionsLayer;
            }
        }

        #endregion

        #region Protected functions

        /// <summary>
        /// Adds the specified element to its intended layer. If no layer is explicitly specified, the current layer is used.
        /// </summary>
        /// <param name="element">An element.</param>
        protected override void AddElementCore(GraphicElement element)
        {
            // The type tests run in a fixed order, and the flag stops later tests once one kind
            // has been handled. An element implementing several of these types is therefore
            // treated only as the first one matched.
            bool specificManagementCarriedOut = false;
            ITileRegionGraphics tileRegionGraphics = element as ITileRegionGraphics;

            if (tileRegionGraphics != null)
            {
                specificManagementCarriedOut = true;
                // Binds the graphic to a plan entry, creating or registering the tile region
                // before the base class handles the element.
                this.AddTileRegionGraphicsToLayer(tileRegionGraphics);
            }

            if (!specificManagementCarriedOut)
            {
                SingleTileRegionGraphics singleTileRegionGraphics = element as SingleTileRegionGraphics;
                if (singleTileRegionGraphics != null)
                {
                    specificManagementCarriedOut = true;
                    this.AddSingleTileRegionGraphicsToLayer(singleTileRegionGraphics);
                }
            }

            if (!specificManagementCarriedOut)
            {
                ISingleTileRegionArrayGraphics arrayGraphics = element as ISingleTileRegionArrayGraphics;
                if (arrayGraphics != null)
                {
                    specificManagementCarriedOut = true;
                    this.AddSingleTileRegionArrayGraphicsToLayer(arrayGraphics);
                }
            }

            // Always reached, whatever the element type. Elements of other kinds, such as images,
            // go only through the base class.
            base.AddElementCore(element);
        }
        
        /// <summary>
        /// Restores the specified element to the collection of elements contained in the specified layer.
        /// The element is usually added in the modified image coordinate system of the specified layer.
        /// </summary>
        /// <param name="hostLayer">A graphic layer.</param>
        /// <param name="element">A graphic element.</param>
        protected override void RestoreElementCore(GraphicLayer hostLayer, GraphicElement element)
        {
            // RestoreFrom runs first. It re-adds plan entries only when FindGraphicElement does
            // not find the element in its layer, so the order relative to the base restore
            // matters.
            this.RestoreFrom(element);
            base.RestoreElementCore(hostLayer, element);
        }
        
        /// <summary>
        /// Restores the specified element to the collection of elements contained in the layer with usage specified by 
        /// <paramref name="graphicLayerUsage"/>.
        /// The element is usually added in the original unmodified image coordinate system of the specified layer.
        /// </summary>
        /// <param name="element">A graphic element.</param>
        /// <param name="graphicLayerUsage">The usage of the host graphic layer.</param>
        protected override void RestoreElementCore(GraphicElement element, string graphicLayerUsage)
        {
            // Same sequence as the other overload. The plan entry is restored first, then the base
            // class restores the graphic using the layer named by usage.
            this.RestoreFrom(element);
            base.RestoreElementCore(element, graphicLayerUsage);
        }
        
        /// <summary>
        /// Removes the specified element from its intended layer.
        /// </summary>
        /// <param name="element">A graphic element.</param>
        protected override void RemoveElementCore(GraphicElement element)
        {
            // Each branch uninitializes the graphic, then removes its model from the collection
            // that owns it. The first matching type wins, and the base removal always follows.
            bool specificManagementCarriedOut = false;

            ITileRegionGraphics tileRegionGraphics = element as ITileRegionGraphics;
            if (tileRegionGraphics != null)
            {
                specificManagementCarriedOut = true;
                tileRegionGraphics.Uninitialize();
                // A null SampleHolder skips the plan change but still uninitializes the graphic.
                if (tileRegionGraphics.TileRegion != null && this.tilesViewModel.SampleHolder != null)
                {
                    // We must do it here, since we must remove from all collections.
                    this.tilesViewModel.SampleHolder.TileRegions.Remove(tileRegionGraphics.TileRegion);
                }
            }

            if (!specificManagementCarriedOut)
            {
                SupportPointGraphics supportPointGraphics = element as SupportPointGraphics;
                if (supportPointGraphics != null)
                {
                    specificManagementCarriedOut = true;
                    supportPointGraphics.Uninitialize();
                    // A point is removed from its parent region's SupportPoints list, not from the
                    // sample holder. It is only removed when the point, its parent and the
                    // SampleHolder are all non-null.
                    if (supportPointGraphics.SupportPoint != null && supportPointGraphics.SupportPoint.ParentTileRegion != null && this.tilesViewModel.SampleHolder != null)
                    {
                        // We must do it here, since we must remove from all collections.
                        supportPointGraphics.SupportPoint.ParentTileRegion.SupportPoints.Remove(supportPointGraphics.SupportPoint);
                    }
                }
            }

            if (!specificManagementCarriedOut)
            {
                SingleTileRegionGraphics singleTileRegionGraphics = element as SingleTileRegionGraphics;
                if (singleTileRegionGraphics != null)
                {
                    specificManagementCarriedOut = true;
                    singleTileRegionGraphics.Uninitialize();
                    if (singleTileRegionGraphics.SingleTileRegion != null && this.tilesViewModel.SampleHolder != null)
                    {
                        // The owner depends on ParentArray. Array members are taken out of their
                        // array's list, while standalone positions are taken out of the sample
                        // holder's SingleTileRegions.
                        if (singleTileRegionGraphics.SingleTileRegion.ParentArray != null)
                        {
                            // We must do it here, since we must remove from all collections.
                            singleTileRegionGraphics.SingleTileRegion.ParentArray.SingleTileRegions.Remove(singleTileRegionGraphics.SingleTileRegion);
                        }
                        else 
                        {
                            // We must do it here, since we must remove from all collections.
                            this.tilesViewModel.SampleHolder.SingleTileRegions.Remove(singleTileRegionGraphics.SingleTileRegion);
                        }
                    }
                }
            }

            if (!specificManagementCarriedOut)
            {
                ISingleTileRegionArrayGraphics arrayGraphics = element as ISingleTileRegionArrayGraphics;
                if (arrayGraphics != null)
                {
                    specificManagementCarriedOut = true;
                    arrayGraphics.Uninitialize();
                    // Only the array itself leaves SampleHolder.SingleTileRegionArrays here. Its
                    // member positions are not removed by this branch.
                    if (arrayGraphics.Array != null && this.tilesViewModel.SampleHolder != null)
                    {
                        // We must do it here, since we must remove from all collections.
                        this.tilesViewModel.SampleHolder.SingleTileRegionArrays.Remove(arrayGraphics.Array);
                    }
                }
            }
            
            // Runs after the plan change for every element kind, including ones none of the
            // branches recognised.
            base.RemoveElementCore(element);
        }
        
        /// <summary>
        /// Handles the propertyChanged notification.
        /// </summary>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> carrying event information.</param>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // The base handler runs first, so SelectedElements and NextNewShapeCategory already
            // hold their new values when the cases below read them.
            base.OnPropertyChanged(e);

            switch (e.PropertyName)
            {
                case "SelectedElements":

                    // selectionHandled is true only while
                    // SynchronizeSelectedElementsFromTilesViewModel assigns SelectedElements.
                    // Skipping the sync then stops the selection just pulled from the tiles view
                    // model from being pushed straight back.
                    if (!this.selectionHandled)
                    {
                        // To avoid interference with the PropertyChanged code triggered by the Synchronization handler
                        this.tilesViewModel.PropertyChanged -= this.TilesViewModel_PropertyChanged;
                        // The handler is unsubscribed around this call because the setters on
                        // tilesViewModel raise PropertyChanged. Without that,
                        // TilesViewModel_PropertyChanged would rebuild SelectedElements in the
                        // middle of the sync.
                        this.SynchronizeTilesViewModelFromSelectedElements();
                        this.tilesViewModel.PropertyChanged += this.TilesViewModel_PropertyChanged;
                    }

                    break;

                case "NextNewShapeCategory":
                    
                    // Check if we are leaving the "Tiles" editing mode. If yes, make current drawing state "None".
                    if (this.NextNewShapeCategory == null)
                    {
                        // A null category means no tile shape is armed for drawing, so the tiles
                        // drawing mode is reset to match.
                        this.tilesViewModel.CurrentDrawingElement = TilesDrawingElement.None;
                    }

                    break;
            }
        }

        /// <summary>
        /// Indicates if the display Id of graphic elements must be adapted when reordering layers.
        /// </summary>
        /// <returns><c>false</c></returns>
        protected override bool IsDisplayIdAdaptedOnReordering()
        {
            // Display ids of graphics keep their values when layers are reordered in this view.
            return false;
        }

        #endregion

        #region Private functions

        private void InitShapeCategory() 
        {
            // Rebuilds the directory from scratch so that repeated calls do not add duplicate
            // keys.
            this.LayerShapeCategoryDir.Clear();

            // Tile regions
            var tileRegionShapeCategory = new MetadataListItemCollection();
            // Each item pairs a graphic class name, as key, with the label shown to the user, as
            // value. All three tile region shapes share one label.
            tileRegionShapeCategory.Add(new MetadataListItem(typeof(TileRegionRectangleGraphics).Name, "Tile Region"));
            tileRegionShapeCategory.Add(new MetadataListItem(typeof(TileRegionEllipseGraphics).Name, "Tile Region"));
            tileRegionShapeCategory.Add(new MetadataListItem(typeof(TileRegionPolygonGraphics).Name, "Tile Region"));
            this.LayerShapeCategoryDir.Add(TileRegionsLayerUsage, tileRegionShapeCategory);

            // Single Tile regions
            var singleTileRegionShapeCategory = new MetadataListItemCollection();
            singleTileRegionShapeCategory.Add(new MetadataListItem(typeof(SingleTileRegionGraphics).Name, "Position"));
            this.LayerShapeCategoryDir.Add(SingleTileRegionsLayerUsage, singleTileRegionShapeCategory);

            // Single Tile region arrays
            var singleTileRegionArrayShapeCategory = new MetadataListItemCollection();
            singleTileRegionArrayShapeCategory.Add(new MetadataListItem(typeof(SingleTileRegionArrayRectangleGraphics).Name, "Position Array"));
            singleTileRegionArrayShapeCategory.Add(new MetadataListItem(typeof(SingleTileRegionArrayEllipseGraphics).Name, "Position Array"));
            this.LayerShapeCategoryDir.Add(SingleTileRegionArraysLayerUsage, singleTileRegionArrayShapeCategory);

            // Both lists are cleared and refilled by flattening the directory in its key order.
            // One entry is added per shape item, so "Tile Region" appears three times and
            // "Position Array" twice.
            this.NextNewShapeCategoryListItems.Clear();
            this.AvailableShapeCategories.Clear();
            foreach (var shapeEntry in this.LayerShapeCategoryDir.Keys)
            {
                foreach (var item in this.LayerShapeCategoryDir[shapeEntry])
                {
                    this.NextNewShapeCategoryListItems.Add(item);
                    // Value is read with as string, so a non-string value would be added as null.
                    this.AvailableShapeCategories.Add(item.Value as string);
                }
            }

            // The base class is asked to align its shape-related properties with the category
            // lists just rebuilt.
            this.ResyncPropertiesFromSelection();
        }

        private void InitializeFixedLayers()
        {
            // Clearing Layers first means each call starts from an empty layer set before the
            // fixed layers are ensured.
            this.Layers.Clear();

            // EnsureLayer returns the layer for this usage, and its result is kept in the matching
            // field. All later lookups, such as the Find and GetMatching calls, go through these
            // fields.
            this.templateLayer = this.FixedLayers.EnsureLayer(TemplateLayerUsage);
            this.templateLayer.Name = TemplateLayerUsage;
            this.templateLayer.LayerFlags = GraphicLayerFlags.AllFunctionalities;
            // The template layer keeps every functionality and full opacity even while inactive.
            this.templateLayer.InactiveOpacity = 1.0;

            this.imagesLayer = this.FixedLayers.EnsureLayer(ImagesLayerUsage);
            this.imagesLayer.Name = ImagesLayerUsage;
            // Images can't be drawn, inserted into or undone, and they dim to 70% opacity when
            // their layer is not active.
            this.imagesLayer.LayerFlags = GraphicLayerFlags.AllFunctionalities & ~(GraphicLayerFlags.SupportsUserShapeDrawing | GraphicLayerFlags.SupportsInsertions | GraphicLayerFlags.SupportsUndoRedo);
            this.imagesLayer.InactiveOpacity = 0.7;

            this.singleTileRegionArraysLayer = this.FixedLayers.EnsureLayer(SingleTileRegionArraysLayerUsage);
            this.singleTileRegionArraysLayer.Name = SingleTileRegionArraysLayerUsage;
            // Shape layers keep drawing and undo/redo but lose insertions. They dim to 0.7 opacity
            // when inactive.
            this.singleTileRegionArraysLayer.LayerFlags = GraphicLayerFlags.AllFunctionalities & ~GraphicLayerFlags.SupportsInsertions;
            this.singleTileRegionArraysLayer.InactiveOpacity = 0.7;

            this.tileRegionsLayer = this.FixedLayers.EnsureLayer(TileRegionsLayerUsage);
            this.tileRegionsLayer.Name = TileRegionsLayerUsage;
            this.tileRegionsLayer.LayerFlags = GraphicLayerFlags.AllFunctionalities & ~GraphicLayerFlags.SupportsInsertions;
            this.tileRegionsLayer.InactiveOpacity = 0.7;

            this.liveLayer = this.FixedLayers.EnsureLayer(LiveLayerUsage);
            this.liveLayer.Name = LiveLayerUsage;
            this.liveLayer.LayerFlags = GraphicLayerFlags.AllFunctionalities & ~(GraphicLayerFlags.SupportsUserShapeDrawing | GraphicLayerFlags.SupportsInsertions | GraphicLayerFlags.SupportsUndoRedo);
            // The live layer has the same restrictions as images but stays fully opaque while
            // inactive.
            this.liveLayer.InactiveOpacity = 1.0;

            this.singleTileRegionsLayer = this.FixedLayers.EnsureLayer(SingleTileRegionsLayerUsage);
            this.singleTileRegionsLayer.Name = SingleTileRegionsLayerUsage;
            this.singleTileRegionsLayer.LayerFlags = GraphicLayerFlags.AllFunctionalities & ~GraphicLayerFlags.SupportsInsertions;
            this.singleTileRegionsLayer.InactiveOpacity = 0.7;

            this.supportPointsLayer = this.FixedLayers.EnsureLayer(SupportPointsLayerUsage);
            this.supportPointsLayer.Name = SupportPointsLayerUsage;
            this.supportPointsLayer.LayerFlags = GraphicLayerFlags.AllFunctionalities & ~GraphicLayerFlags.SupportsInsertions;
            this.supportPointsLayer.InactiveOpacity = 0.7;

            // Must come last, because SetDefaultActiveLayer reads tileRegionsLayer, which is
            // assigned only above.
            this.SetDefaultActiveLayer();
        }

        [ExcludeFromCodeCoverage] // Event handler triggered by UI
        private void TilesViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Selection changes are ignored entirely while the tiles definition is not open.
            if (!this.tilesViewModel.IsTilesDefinitionOpen)
            {
                return;
            }
            switch (e.PropertyName)
            {
                // SelectedElementsOperationFinished triggers the same full resync as a change to
                // any of the four selection lists.
                case "SelectedTileRegions":
                case "SelectedSupportPoints":
                case "SelectedSingleTileRegions":
                case "SelectedSingleTileRegionArrays":
                case "SelectedElementsOperationFinished":

                    // A flag on tilesViewModel can disable syncing, for example while it changes
                    // several selections in a row.
                    if (this.tilesViewModel.IsSelectedElementsSynchronizationEnabled)
                    {
                        // The flag is held true for the duration of the sync, so the
                        // SelectedElements change it causes is not echoed back through
                        // OnPropertyChanged.
                        this.selectionHandled = true;
                        this.SynchronizeSelectedElementsFromTilesViewModel();
                        this.selectionHandled = false;
                    }

                    break;
            }
        }

        [ExcludeFromCodeCoverage] // Called in UI
        private void SynchronizeTilesViewModelFromSelectedElements()
        {
            // Each list stays null until a first item of its kind is found. A kind with nothing
            // selected is therefore passed on as null, not as an empty collection.
            ObservableCollection<Zenlelio.Micro.Acquisition.TileRegion> selectedTileRegions = null;
            ObservableCollection<Zenlelio.Micro.Acquisition.SupportPoint> selectedSupportPoints = null;
            ObservableCollection<Zenlelio.Micro.Acquisition.SingleTileRegion> selectedSingleTileRegions = null;
            ObservableCollection<Zenlelio.Micro.Acquisition.SingleTileRegionArray> selectedSingleTileRegionArrays = null;
            bool navImagesSelectedState = false;
            ImageGraphics acquisitionImages = null;

            if (this.SelectedElements != null)
            {
                // Each element is tested against the types in turn, and the first type that
                // matches decides its bucket. Graphics whose model is null are skipped.
                foreach (var element in this.SelectedElements)
                {
                    ITileRegionGraphics tileRegionGraphics = element as ITileRegionGraphics;
                    if (tileRegionGraphics != null)
                    {
                        if (tileRegionGraphics.TileRegion != null)
                        {
                            if (selectedTileRegions == null)
                            {
                                selectedTileRegions = new ObservableCollection<TileRegion>();
                            }
                            selectedTileRegions.Add(tileRegionGraphics.TileRegion);
                        }
                    }
                    else
                    {
                        SupportPointGraphics supportPointGraphics = element as SupportPointGraphics;
                        if (supportPointGraphics != null)
                        {
                            if (supportPointGraphics.SupportPoint != null)
                            {
                                if (selectedSupportPoints == null)
                                {
                                    selectedSupportPoints = new ObservableCollection<SupportPoint>();
                                }
                                selectedSupportPoints.Add(supportPointGraphics.SupportPoint);
                            }
                        }
                        else
                        {
                            SingleTileRegionGraphics singleTileRegionGraphics = element as SingleTileRegionGraphics;
                            if (singleTileRegionGraphics != null)
                            {
                                if (singleTileRegionGraphics.SingleTileRegion != null)
                                {
                                    if (selectedSingleTileRegions == null)
                                    {
                                        selectedSingleTileRegions = new ObservableCollection<SingleTileRegion>();
                                    }
                                    selectedSingleTileRegions.Add(singleTileRegionGraphics.SingleTileRegion);
                                }
                            }
                            else
                            {
                                ISingleTileRegionArrayGraphics singleTileRegionArrayGraphics = element as ISingleTileRegionArrayGraphics;
                                if (singleTileRegionArrayGraphics != null)
                                {
                                    if (singleTileRegionArrayGraphics.Array != null)
                                    {
                                        if (selectedSingleTileRegionArrays == null)
                                        {
                                            selectedSingleTileRegionArrays = new ObservableCollection<SingleTileRegionArray>();
                                        }
                                        selectedSingleTileRegionArrays.Add(singleTileRegionArrayGraphics.Array);
                                    }
                                }
                                else 
                                {
                                    // Image handling stops once a navigator image is seen. Before
                                    // that, the first non-navigator image is kept. For example,
                                    // the selection [acquired A, navigator N, acquired B] yields
                                    // true with A, while [navigator N, acquired A] yields true
                                    // with null.
                                    if (!navImagesSelectedState)
                                    {
                                        ImageGraphics imageGraphics = element as ImageGraphics;
                                        if (imageGraphics != null)
                                        {
                                            if (imageGraphics is NavigatorImageGraphics)
                                            {
                                                navImagesSelectedState = true;
                                            }
                                            else if (acquisitionImages == null)
                                            {
                                                acquisitionImages = imageGraphics;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // All four lists are assigned even when null, which clears kinds that are no longer
            // selected. Each setter raises PropertyChanged while this class is unsubscribed.
            this.tilesViewModel.SelectedTileRegions = selectedTileRegions;
            this.tilesViewModel.SelectedSupportPoints = selectedSupportPoints;
            this.tilesViewModel.SelectedSingleTileRegions = selectedSingleTileRegions;
            this.tilesViewModel.SelectedSingleTileRegionArrays = selectedSingleTileRegionArrays;

            // Template shapes are brought into line with the tile regions and arrays just
            // selected, in that direction only.
            this.tilesViewModel.SynchronizeSelectedTemplateShapesWithSelectedRegions(TilesViewModel.TemplateShapesSynchronizationMode.TileRegionsAndArraysToShapes);

            // Passes whether any navigator image was selected, plus at most one acquisition image,
            // or null when none was selected or a navigator image came first.
            this.tilesViewModel.UpdateImageGraphicsSelection(navImagesSelectedState, acquisitionImages);
        }

        [ExcludeFromCodeCoverage] // Called in UI
        private void SynchronizeSelectedElementsFromTilesViewModel()
        {
            // A fresh collection is built and assigned as a whole rather than editing the current
            // selection. Kinds are added in the order positions, tile regions, support points,
            // arrays.
            GraphicElementCollection selectedElements = new GraphicElementCollection();

            // Models with no graphic on their layer are skipped silently, so the graphic selection
            // can hold fewer items than the tiles view model lists.
            if (this.tilesViewModel.SelectedSingleTileRegions != null)
            {
                foreach (var singleTileRegion in this.tilesViewModel.SelectedSingleTileRegions)
                {
                    SingleTileRegionGraphics singleTileRegionGraphics = this.GetMatchingSingleTileRegionGraphics(singleTileRegion);
                    if (singleTileRegionGraphics != null)
                    {
                        selectedElements.Add(singleTileRegionGraphics);
                    }
                }
            }

            if (this.tilesViewModel.SelectedTileRegions != null)
            {
                foreach (var tileRegion in this.tilesViewModel.SelectedTileRegions)
                {
                    GraphicElement tileRegionGraphics = this.GetMatchingTileRegionGraphics(tileRegion) as GraphicElement;
                    if (tileRegionGraphics != null)
                    {
                        selectedElements.Add(tileRegionGraphics);
                    }
                }
            }

            if (this.tilesViewModel.SelectedSupportPoints != null)
            {
                foreach (var supportPoint in this.tilesViewModel.SelectedSupportPoints)
                {
                    SupportPointGraphics supportPointGraphics = this.GetMatchingSupportPointGraphics(supportPoint);
                    if (supportPointGraphics != null)
                    {
                        selectedElements.Add(supportPointGraphics);
                    }
                }
            }

            if (this.tilesViewModel.SelectedSingleTileRegionArrays != null)
            {
                foreach (var singleTileRegionArray in this.tilesViewModel.SelectedSingleTileRegionArrays)
                {
                    GraphicElement singleTileRegionArrayGraphics = this.GetMatchingSingleTileRegionArrayGraphics(singleTileRegionArray) as GraphicElement;
                    if (singleTileRegionArrayGraphics != null)
                    {
                        selectedElements.Add(singleTileRegionArrayGraphics);
                    }
                }
            }

            // An empty result is assigned as null, not as an empty collection, which matches how
            // the reverse sync reports no selection.
            if (selectedElements.Count > 0)
            {
                this.SelectedElements = selectedElements;
            }
            else
            {
                this.SelectedElements = null;
            }
        }

        /// <summary>
        /// This is a linear scan that returns the first graphic whose TileRegion == tileRegion, or
        /// null if there is none. A null argument matches the first graphic with no bound region.
        /// </summary>
        private ITileRegionGraphics GetMatchingTileRegionGraphics(TileRegion tileRegion)
        {
            foreach (GraphicElement element in this.TileRegionsLayer.Elements)
            {
                ITileRegionGraphics tileRegionGraphics = element as ITileRegionGraphics;
                if (tileRegionGraphics != null && tileRegionGraphics.TileRegion == tileRegion)
                {
                    return tileRegionGraphics;
                }
            }
            return null;
        }

        /// <summary>
        /// Linear scan of the point layer, returning the first graphic bound to supportPoint, or
        /// null.
        /// </summary>
        private SupportPointGraphics GetMatchingSupportPointGraphics(SupportPoint supportPoint)
        {
            foreach (GraphicElement element in this.SupportPointsLayer.Elements)
            {
                SupportPointGraphics supportPointGraphics = element as SupportPointGraphics;
                if (supportPointGraphics != null && supportPointGraphics.SupportPoint == supportPoint)
                {
                    return supportPointGraphics;
                }
            }
            return null;
        }

        /// <summary>
        /// Linear scan of the position layer, returning the first graphic bound to
        /// singleTileRegion, or null.
        /// </summary>
        private SingleTileRegionGraphics GetMatchingSingleTileRegionGraphics(SingleTileRegion singleTileRegion)
        {
            foreach (GraphicElement element in this.SingleTileRegionsLayer.Elements)
            {
                SingleTileRegionGraphics singleTileRegionGraphics = element as SingleTileRegionGraphics;
                if (singleTileRegionGraphics != null && singleTileRegionGraphics.SingleTileRegion == singleTileRegion)
                {
                    return singleTileRegionGraphics;
                }
            }
            return null;
        }

        /// <summary>
        /// Linear scan of the array layer, returning the first graphic bound to array, or null.
        /// Elements not implementing the interface are passed over.
        /// </summary>
        private ISingleTileRegionArrayGraphics GetMatchingSingleTileRegionArrayGraphics(SingleTileRegionArray array)
        {
            foreach (GraphicElement element in this.SingleTileRegionArraysLayer.Elements)
            {
                ISingleTileRegionArrayGraphics singleTileRegionArrayGraphics = element as ISingleTileRegionArrayGraphics;
                if (singleTileRegionArrayGraphics != null && singleTileRegionArrayGraphics.Array == array)
                {
                    return singleTileRegionArrayGraphics;
                }
            }
            return null;
        }

        private void AddTileRegionGraphicsToLayer(ITileRegionGraphics tileRegionGraphics)
        {
            if (tileRegionGraphics.TileRegion == null)
            {
                // Guess some start geometry in case we are dealing with tile region graphics of which the
                // associated tile region is not known yet (e.g. because they were just drawn interactively).
                Size predefinedSize = this.tilesViewModel.GetEffectivePredefinedSize();
                // IsTilesCalculationEnabled starts false and is set true only after the region has
                // joined the sample holder. Z takes the focus drive's actual position, or 0.0 with
                // no focus device.
                var newTileRegion = new TileRegion() 
                                    {
                                        Name = this.tilesViewModel.GenerateNewTileRegionName(),
                                        IsTilesCalculationEnabled = false,
                                        Z = this.tilesViewModel.Focus != null ? this.tilesViewModel.Focus.ActualPosition : 0.0
                                    };
                // In predefined mode the contour comes from the predefined setting. Otherwise it
                // comes from the current drawing tool. The graphic's IsPredefinedDrawingMode is
                // set to match either way.
                if (this.tilesViewModel.CurrentDrawingElement == TilesDrawingElement.PredefinedTileRegion)
                {
                    // If we're doing "Predefined" drawing mode, take the selected contour shape as the "TileRegion" type.
                    newTileRegion.ContourType = this.tilesViewModel.PredefinedTileRegionContourType;
                    tileRegionGraphics.IsPredefinedDrawingMode = true;
                }
                else
                {
                    // Get the contour shape from the drawing function that is selected in the ribbon (Ellipse, Rectangle, Polygon).
                    newTileRegion.ContourType = this.tilesViewModel.GetTilesContourTypeFromCurrentDrawingElement();
                    tileRegionGraphics.IsPredefinedDrawingMode = false;
                }
                var regionGraphics = tileRegionGraphics as GraphicElement;
                // DefaultSize gets the effective predefined size in both modes. The graphic is
                // cast directly, so it must be a GraphicElement.
                regionGraphics.DefaultSize = predefinedSize;

                // SampleHolder is dereferenced without a null check, so a sample holder must exist
                // whenever a tile region graphic is added.
                this.tilesViewModel.SampleHolder.TileRegions.Add(newTileRegion);
                newTileRegion.IsTilesCalculationEnabled = true;
                
                tileRegionGraphics.IsTileRegionInfoVisible = this.tilesViewModel.IsGraphicsInfoVisible; 
                // Initialize runs last, after the region is in the plan, calculation is on and the
                // info visibility is set, binding the graphic to the new region.
                tileRegionGraphics.Initialize(newTileRegion);
            }
            else
            {
                TileRegion tileRegion = tileRegionGraphics.TileRegion;
                // A graphic that already carries a region, such as a copied one, only joins the
                // plan if that region is missing. It then gets a new generated name, while regions
                // already in the plan are left unchanged.
                if (!this.tilesViewModel.SampleHolder.TileRegions.Contains(tileRegion))
                {
                    tileRegion.Name = this.tilesViewModel.GenerateNewTileRegionName();
                    this.tilesViewModel.SampleHolder.TileRegions.Add(tileRegion);
                }
            }
        }

        private void AddSingleTileRegionGraphicsToLayer(SingleTileRegionGraphics singleTileRegionGraphics)
        {
            // Unlike tile regions, a new position gets only a name and Z. No contour or size is
            // set here.
            if (singleTileRegionGraphics.SingleTileRegion == null)
            {
                // Create some start geometry in case we are dealing with single tile region graphics of which the
                // associated tile region is not known yet (e.g. because they were just drawn interactively).
                var newSingleTileRegion = new SingleTileRegion()
                {
                    Name = this.tilesViewModel.GenerateNewSingleTileRegionName(),
                    Z = this.tilesViewModel.Focus != null ? this.tilesViewModel.Focus.ActualPosition : 0.0
                };

                // The region joins the sample holder before being bound to the graphic. Positions
                // created here are always standalone, with no parent array.
                this.tilesViewModel.SampleHolder.SingleTileRegions.Add(newSingleTileRegion); 
                singleTileRegionGraphics.SingleTileRegion = newSingleTileRegion;

            }
            else
            {
                SingleTileRegion singleTileRegion = singleTileRegionGraphics.SingleTileRegion;
                // Known positions are added and renamed only when the sample holder lacks them. A
                // position is checked against the holder's own list even if it belongs to an
                // array.
                if (!this.tilesViewModel.SampleHolder.SingleTileRegions.Contains(singleTileRegion))
                {
                    singleTileRegion.Name = this.tilesViewModel.GenerateNewSingleTileRegionName();
                    this.tilesViewModel.SampleHolder.SingleTileRegions.Add(singleTileRegion);
                }
            }
        }

        private void AddSingleTileRegionArrayGraphicsToLayer(ISingleTileRegionArrayGraphics arrayGraphics)
        {
            if (arrayGraphics.Array == null)
            {
                // Create some start geometry in case we are dealing with tile region array graphics of which the
                // associated array is not known yet (e.g. because they were just drawn interactively).
                var newRegionArray = new SingleTileRegionArray()
                {
                    Name = this.tilesViewModel.GenerateNewSingleTileRegionArrayName(),
                    ContourType = this.tilesViewModel.GetTilesContourTypeFromCurrentDrawingElement()
                };
                
                // Uses the focus actual position as the Z for the array's creation info, or 0.0
                // without a focus device.
                double focusPosition = this.tilesViewModel.Focus != null ? this.tilesViewModel.Focus.ActualPosition : 0.0;

                // CreationInfo must be set before Initialize, since it combines the distribution
                // settings, the tile dimension and Z captured at this moment.
                arrayGraphics.CreationInfo = new SingleTileRegionArrayCreationInfo(
                    this.tilesViewModel.ArrayDistributionInfo,
                    this.tilesViewModel.TileDimension,
                    focusPosition);

                this.tilesViewModel.SampleHolder.SingleTileRegionArrays.Add(newRegionArray);
                // The array is added to the sample holder first and then bound to the graphic
                // through Initialize.
                arrayGraphics.Initialize(newRegionArray);
            }
            else
            {
                SingleTileRegionArray singleTileRegionArray = arrayGraphics.Array;
                // A graphic that already has an array re-adds it under a fresh name only when the
                // sample holder does not yet contain it.
                if (!this.tilesViewModel.SampleHolder.SingleTileRegionArrays.Contains(singleTileRegionArray))
                {
                    singleTileRegionArray.Name = this.tilesViewModel.GenerateNewSingleTileRegionArrayName();
                    this.tilesViewModel.SampleHolder.SingleTileRegionArrays.Add(singleTileRegionArray);
                }
            }
        }

        private void RestoreFrom(GraphicElement element)
        {
            // The first matching element type wins, in the same order as the add and remove paths.
            // Each branch acts only when the graphic has a model and FindGraphicElement finds no
            // such element on the layer yet.
            bool specificManagementCarriedOut = false;

            ITileRegionGraphics tileRegionGraphics = element as ITileRegionGraphics;
            if (tileRegionGraphics != null)
            {
                specificManagementCarriedOut = true;
                if (tileRegionGraphics.TileRegion != null && this.FindGraphicElement(element, this.tileRegionsLayer) == null) 
                {
                    var tileRegion = tileRegionGraphics.TileRegion;
                    // The restored region gets a name generated from its previous one.
                    tileRegion.Name = this.tilesViewModel.GenerateTileRegionNameFromOriginal(tileRegion.Name);
                    // The region's centre is taken from the graphic's centre at restore time, so
                    // the plan matches where the shape is now drawn.
                    tileRegion.CenterPosition = new System.Windows.Point(element.CenterX, element.CenterY);
                    // No graphic made (it is done automatically by the method)
                    this.tilesViewModel.SampleHolder.TileRegions.Add(tileRegion);
                    
                    // Restore associated support point graphics as well...
                    foreach (var supportPoint in tileRegion.SupportPoints)
                    {
                        // Points still listed in the region get new graphics added straight to the
                        // point layer. The points themselves are not re-added, because they never
                        // left the region's list.
                        var supportPointGraphics = new SupportPointGraphics();
                        supportPointGraphics.SupportPoint = supportPoint;
                        this.SupportPointsLayer.Elements.Add(supportPointGraphics);
                    }
                }
            }

            if (!specificManagementCarriedOut)
            {
                SupportPointGraphics supportPointGraphics = element as SupportPointGraphics;
                if (supportPointGraphics != null)
                {
                    specificManagementCarriedOut = true;
                    // A restored point is not renamed. It rejoins its parent's SupportPoints only
                    // when that parent is known, and a point with no parent is restored to no
                    // collection.
                    if (supportPointGraphics.SupportPoint != null && this.FindGraphicElement(element, this.supportPointsLayer) == null)
                    {
                        // Do not create the associated graphic; this has to be done explicitly by the programmer if desired.
                        // Since support points are contained by tile regions (or nothing at all in case they were just drawn)
                        // what happens here will also be reflected in the associated sample holder.
                        var tileRegion = supportPointGraphics.SupportPoint.ParentTileRegion;
                        if (tileRegion != null)
                        {
                            tileRegion.SupportPoints.Add(supportPointGraphics.SupportPoint);
                        }
                    }
                }
            }

            if (!specificManagementCarriedOut)
            {
                SingleTileRegionGraphics singleTileRegionGraphics = element as SingleTileRegionGraphics;
                if (singleTileRegionGraphics != null)
                {
                    specificManagementCarriedOut = true;
                    // The restored position is renamed from its previous name before it rejoins
                    // whichever collection owns it.
                    if (singleTileRegionGraphics.SingleTileRegion != null && this.FindGraphicElement(element, this.singleTileRegionsLayer) == null)
                    {
                        var singleTileRegion = singleTileRegionGraphics.SingleTileRegion;
                        singleTileRegion.Name = this.tilesViewModel.GenerateSingleTileRegionNameFromOriginal(singleTileRegion.Name);

                        // No graphic made (it is done automatically by the method)
                        // General single regions can be independent of regions arrays, so we have to 
                        // check this situation here...
                        var arrayOfRegion = singleTileRegion.ParentArray;
                        // Mirrors the removal path: array members go back into their array's list,
                        // while standalone positions go back into the sample holder.
                        if (arrayOfRegion != null)
                        {
                            arrayOfRegion.SingleTileRegions.Add(singleTileRegion);
                        }
                        else 
                        {
                            this.tilesViewModel.SampleHolder.SingleTileRegions.Add(singleTileRegion);
                        }
                    }
                }
            }

            if (!specificManagementCarriedOut)
            {
                ISingleTileRegionArrayGraphics arrayGraphics = element as ISingleTileRegionArrayGraphics;
                if (arrayGraphics != null)
                {
                    specificManagementCarriedOut = true;
                    // An array is restored with a derived name and with its centre taken from the
                    // graphic's centre, before it rejoins the sample holder.
                    if (arrayGraphics.Array != null && this.FindGraphicElement(element, this.singleTileRegionArraysLayer) == null)
                    {
                        var array = arrayGraphics.Array;
                        array.Name = this.tilesViewModel.GenerateSingleTileRegionArrayNameFromOriginal(array.Name);
                        array.CenterX = element.CenterX;
                        array.CenterY = element.CenterY;

                        this.tilesViewModel.SampleHolder.SingleTileRegionArrays.Add(array);

                        // Restore each single region as well...
                        foreach (var singleTileRegion in array.SingleTileRegions)
                        {
                            // One new graphic is added directly to the position layer for each
                            // region still in the array. The regions themselves are not re-added
                            // to any collection.
                            var singleTileRegionGraphics = new SingleTileRegionGraphics();
                            singleTileRegionGraphics.SingleTileRegion = singleTileRegion;
                            this.SingleTileRegionsLayer.Elements.Add(singleTileRegionGraphics);
                        }
                    }
                }
            }
        }

        #endregion

    }
}
