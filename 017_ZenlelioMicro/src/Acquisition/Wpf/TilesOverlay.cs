/*
 * Extends the zoomable data overlay with layers for tile regions, position arrays, positions and
 * support points. MoveToForeground picks the layer by overlay type and moves the element to the
 * end of that layer's collection by removing and re-adding it; other types go to the base class.
 * GraphicsLayers and ActivatedGraphicsLayers list the layers in a fixed order, with the activated
 * set leaving out the coordinate, ruler bar and worm gear layers, and the Enable and Activate
 * overrides apply the overlay mode to the same groups. AttachSampleHolder replaces
 * OverlayProperties whenever the sample holder, or the holder the properties belong to, no longer
 * matches.
 */
using System.Collections.Generic;
using System.Windows;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Graphics;
using CyriTix;
using Zenlelio.Micro.Resources;
using Zenlelio.Micro.ViewModels;

using Core = Zenlelio.Micro.Acquisition.Composites;

#pragma warning disable 1591

namespace Zenlelio.Micro.Acquisition.Wpf
{
    /// <summary>
    /// Extended Overlay class for Tiles.
    /// </summary>
    public partial class TilesOverlay : Zenlelio.Micro.Acquisition.Composites.Wpf.Controllers.ZoomableDataOverlay
    {
        #region Properties

        #region Layers

        /// <summary>
        /// Gets the support points layer.
        /// </summary>
        /// <value>The support points layer.</value>
        public virtual GraphicsLayer SupportPointsLayer
        {
            get
            {
                // Created on first read, with SupportPointsOverlays as its graphics collection.
                if (supportPointsLayer == null)
                {
                    supportPointsLayer = new GraphicsLayer();
                    supportPointsLayer.GraphicsCollection = SupportPointsOverlays;
                }

                return supportPointsLayer;
            }
        }
        #endregion
        #endregion

        #region Public Methods
        /// <summary>
        /// Move the specified element into the foreground.
        /// </summary>
        /// <param name="element"></param>
        public override void MoveToForeground(GraphicElement element)
        {
            // Null is rejected before any type is tested.
            Verify.IsNotNull(element, "element");

            // Each overlay type is moved only within its own layer; an element of any other type
            // goes to the base class.
            if (element is TileRegionOverlay)
            {
                MoveTileRegionOverlayToForeground((TileRegionOverlay)element);
            }
            else if (element is SingleTileRegionOverlay)
            {
				MoveSingleTileRegionOverlayToForeground((SingleTileRegionOverlay)element);
            }
            else if (element is SingleTileRegionArrayOverlay)
            {
                MoveSingleTileRegionArrayOverlayToForeground((SingleTileRegionArrayOverlay)element);
            }
            else if (element is SupportPointOverlay)
            {
                MoveSupportPointOverlayToForeground((SupportPointOverlay)element);
            }
            else
            {
                base.MoveToForeground(element);
            }

        }
        
        /// <summary>
        /// Gets the graphics layers.
        /// </summary>
        /// <value>The graphics layers.</value>
        public override GraphicsLayer[] GraphicsLayers
        {
            get
            {
                // A new array is built on every read, running from the contour layer through the
                // coordinate aids and the tile layers to the template and edit layers at the end.
                return new GraphicsLayer[] 
                {
                    ContourLayer,
                    CoordinateLayer, 
                    RulerBarLayer, 
                    WormGearLayer, 
                    TileRegionsLayer, 
                    SingleTileRegionArraysLayer, 
                    SingleTileRegionsLayer, 
                    SupportPointsLayer, 
                    OverlayTemplateLayer, 
                    OverlayEditLayer 
                };
            }
        }

        /// <summary>
        /// Gets the activated graphics layers.
        /// </summary>
        /// <value>The activated graphics layers.</value>
        public override GraphicsLayer[] ActivatedGraphicsLayers
        {
            get
            {
                // Same order, without the coordinate, ruler bar and worm gear layers.
                return new GraphicsLayer[] 
                {
                    ContourLayer, 
                    TileRegionsLayer, 
                    SingleTileRegionArraysLayer, 
                    SingleTileRegionsLayer, 
                    SupportPointsLayer, 
                    OverlayTemplateLayer, 
                    OverlayEditLayer 
                };
            }
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Enables the graphics layers corresponding to the specified OverlayMode.
        /// </summary>
        /// <param name="overlayMode">The overlay mode.</param>
        protected override void EnableGraphicsLayers(OverlayMode overlayMode)
        {
            // The four tile layers and the template layer share one mode switch. The edit layer is
            // switched together with this overlay, the contour layer on its own, and the
            // coordinate aids through the coordinate variant.
            Core.ZoomableImageViewer.EnableOverlayModes(overlayMode, TileRegionsLayer, SingleTileRegionArraysLayer, SingleTileRegionsLayer, SupportPointsLayer, OverlayTemplateLayer);
            Core.ZoomableImageViewer.EnableOverlayModesEditing(this, overlayMode, OverlayEditLayer);
            Core.ZoomableImageViewer.EnableOverlayModes(overlayMode, ContourLayer);
            Core.ZoomableImageViewer.EnableCoordinateModes(overlayMode, CoordinateLayer, RulerBarLayer, WormGearLayer);
        }

        /// <summary>
        /// Activates the graphics layers corresponding to the specified OverlayMode.
        /// </summary>
        /// <param name="overlayMode">The overlay mode.</param>
        protected override void ActivateGraphicsLayers(OverlayMode overlayMode)
        {
            // Same as EnableGraphicsLayers except that the coordinate, ruler bar and worm gear
            // layers are left untouched on activation.
            Core.ZoomableImageViewer.EnableOverlayModes(overlayMode, TileRegionsLayer, SingleTileRegionArraysLayer, SingleTileRegionsLayer, SupportPointsLayer, OverlayTemplateLayer);
            Core.ZoomableImageViewer.EnableOverlayModesEditing(this, overlayMode, OverlayEditLayer);
            Core.ZoomableImageViewer.EnableOverlayModes(overlayMode, ContourLayer);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Attaches the specified sample holder.
        /// </summary>
        /// <param name="sampleHolder">The sample holder.</param>
        private new void AttachSampleHolder(SampleHolder sampleHolder)
        {
            // The old holder is captured before the base call attaches the new one, so the two can
            // be compared. The method is declared with new, not override, so code that calls
            // AttachSampleHolder through the base type runs only the base version, and
            // OverlayProperties is not refreshed.
            SampleHolder currentSampleHolder = SampleHolder;
            base.AttachSampleHolder(sampleHolder);

            OverlayProperties properties = OverlayProperties;

            // New properties are created when either holder is null, when the holder changed, when
            // no properties exist yet, or when the existing properties belong to another holder.
            // Example: reattaching the same holder whose properties already point to it keeps
            // those properties, while passing null always creates properties for null.
            if (sampleHolder == null
                || currentSampleHolder == null
                || ((!sampleHolder.Equals(currentSampleHolder))
                || properties == null
                || (!sampleHolder.Equals(properties.SampleHolder))))
            {
                OverlayProperties = new TilesOverlayProperties(sampleHolder);
            }
        }
        #endregion

        #region TileRegions
        /// <summary>
        /// Moves the tile region overlay to foreground.
        /// </summary>
        /// <param name="tileRegionOverlay">The tile region overlay.</param>
        private  void MoveTileRegionOverlayToForeground(TileRegionOverlay tileRegionOverlay)
        {
            // Removing and re-adding puts the overlay last in the collection, which this class
            // treats as the foreground.
            TileRegionsLayer.GraphicsCollection.Remove(tileRegionOverlay);
            TileRegionsLayer.GraphicsCollection.Add(tileRegionOverlay);
        }
        #endregion

        #region SingleTileRegionArrays
        /// <summary>
        /// Moves the single tile region array overlay to foreground.
        /// </summary>
        /// <param name="singleTileRegionArrayOverlay">The single tile region array overlay.</param>
		private void MoveSingleTileRegionArrayOverlayToForeground(SingleTileRegionArrayOverlay singleTileRegionArrayOverlay)
        {
            // The same remove-and-add move, kept within the position array layer.
            SingleTileRegionArraysLayer.GraphicsCollection.Remove(singleTileRegionArrayOverlay);
            SingleTileRegionArraysLayer.GraphicsCollection.Add(singleTileRegionArrayOverlay);
        }
        #endregion

        #region SingleTileRegions
        /// <summary>
        /// Moves the single tile region overlay to foreground.
        /// </summary>
        /// <param name="singleTileRegionOverlay">The single tile region overlay.</param>
		private void MoveSingleTileRegionOverlayToForeground(SingleTileRegionOverlay singleTileRegionOverlay)
        {
            // The same remove-and-add move, kept within the position layer.
            SingleTileRegionsLayer.GraphicsCollection.Remove(singleTileRegionOverlay);
            SingleTileRegionsLayer.GraphicsCollection.Add(singleTileRegionOverlay);
        }
        #endregion

        #region SupportPoints
        /// <summary>
        /// Moves the support point overlay to foreground.
        /// </summary>
        /// <param name="supportPointOverlay">The support point overlay.</param>
        private void MoveSupportPointOverlayToForeground(SupportPointOverlay supportPointOverlay)
        {
            // The same remove-and-add move, kept within the support points layer, which is created
            // on first use if needed.
            SupportPointsLayer.GraphicsCollection.Remove(supportPointOverlay);
            SupportPointsLayer.GraphicsCollection.Add(supportPointOverlay);
        }
        #endregion
    }
}

#pragma warning restore 1591
