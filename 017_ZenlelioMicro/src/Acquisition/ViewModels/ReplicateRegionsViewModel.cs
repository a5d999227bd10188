/*
 * Copies the scan regions that overlap one sample holder shape into a buffer, then pastes shifted
 * clones of them into other shapes: either the selected shapes or every shape of the template. A
 * copy collects tile regions and arrays whose contour overlaps the shape, plus single tile regions
 * whose point lies inside it, and stores them with their source shape. A paste first finds regions
 * already in the targets and asks once before removing them. It then clones the buffer into each
 * target except the source. Every public action is gated by a Can method that reads the mode flag
 * cached by UpdateIsReplicationAllowed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    /// <summary>
    /// This class represents the regions replicated from a certain shape.
    /// </summary>
    internal class ReplicatedRegions
    {
        /// <summary>
        /// Shape from which the regions have been replicated.
        /// </summary>
        public SampleHolderShape ReplicatedShape { get; set; }

        /// <summary>
        /// Regions that have been replicated from the shape. All these regions are children of the <see cref="Zenlelio.Micro.Acquisition.SampleHolder"/>.
        /// </summary>
        public IList<IPositionedRegion> Regions { get; set; }
    }

    /// <summary>
    /// This class represents a view model which can be used to replicating regions from a selected shape to other shapes or erasing all replicated regions from all shapes.
    /// </summary>
    public class ReplicateRegionsViewModel : Zenlelio.Micro.BindableObject
    {
        /// <summary>
        /// Reference to the view model of the definition of tiles.
        /// </summary>
        private TilesViewModel tilesViewModel;

        /// <summary>
        /// Regions replicated from a shape to another shape.
        /// </summary>
        private ReplicatedRegions replicatedRegions;

        /// <summary>
        /// True when the current mode allows regions replication.
        /// </summary>
        private bool isReplicationAllowed = false;

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="ReplicateRegionsViewModel"/> class.
        /// </summary>
        /// <param name="tilesViewModel">The tiles view model.</param>
        public ReplicateRegionsViewModel(TilesViewModel tilesViewModel)
        {
            ObjectObserver.Instance.Register(this);

            this.tilesViewModel = tilesViewModel;
            // The flag is computed once here and refreshed only by later calls to
            // UpdateIsReplicationAllowed, so it reflects the mode at the time of the last call.
            this.UpdateIsReplicationAllowed();
        }

        /// <summary>
        /// Determines whether a copy of regions for replication can be executed.
        /// </summary>
        /// <returns>True when a copy of regions for replication can be executed.</returns>
        public bool CanCopyPositionedRegionsForReplication()
        {
            // Exactly one selected shape is required. With no shape or several shapes selected,
            // copying is disabled, even though the copy itself reads only index 0.
            return this.isReplicationAllowed &&
                this.tilesViewModel.SelectedTemplateShapes.Count == 1;
        }

        /// <summary>
        /// Determines whether a paste of replicated regions to all selected shapes can be executed.
        /// </summary>
        /// <returns>True when a paste of replicated regions to all selected shapes can be executed.</returns>
        public bool CanPasteReplicatedPositionedRegionsToSelected()
        {
            // Three things are needed here: a buffer, which exists only after a copy that found at
            // least one region; the allowed mode; and at least one selected shape. The source
            // shape may be part of the selection; it is skipped during the paste.
            return this.replicatedRegions != null &&
                this.isReplicationAllowed &&
                this.tilesViewModel.SelectedTemplateShapes.Count > 0;
        }

        /// <summary>
        /// Determines whether a paste of replicated regions to all shapes can be executed.
        /// </summary>
        /// <returns>True when a paste of replicated regions to all shapes can be executed.</returns>
        public bool CanPasteReplicatedPositionedRegionsToAll()
        {
            // Unlike the selected variant, this ignores the selection, because the targets are all
            // shapes of the template.
            return this.replicatedRegions != null && this.isReplicationAllowed;
        }

        /// <summary>
        /// Updates whether a positioned regions replication is allowed for the current mode.
        /// </summary>
        public void UpdateIsReplicationAllowed()
        {
            // Replication is disabled while either region setup mode is active, or when no
            // selection collection exists. The result is cached in isReplicationAllowed and read
            // by all three Can methods.
            this.isReplicationAllowed = this.tilesViewModel.SelectedTemplateShapes != null &&
                !this.tilesViewModel.IsSampleCarrierTileRegionSetupMode &&
                !this.tilesViewModel.IsSampleCarrierSingleTileRegionSetupMode;
        }

        /// <summary>
        /// Copies all regions intersecting with the selected template shape to the buffer for replication.
        /// </summary>
        public void CopyPositionedRegionsForReplication()
        {
            // Repeating the Can check means a direct call in a disallowed state does nothing and
            // keeps the previous buffer.
            if (! this.CanCopyPositionedRegionsForReplication())
            {
                return;
            }

            // First erase the previously copied replicated regions.
            this.replicatedRegions = null;

            // Take only the first selected shape.
            SampleHolderShape replicatedShape = this.tilesViewModel.SelectedTemplateShapes[0];
            // Regions are collected when they overlap the shape, not only when they lie fully
            // inside it.
            IList<IPositionedRegion> regions = GetAllRegionsIntersectingShape(this.tilesViewModel.SampleHolder, replicatedShape);

            // Replicated regions contains the regions only when there is at least one region intersecting with the replicated shape.
            if (regions.Count > 0)
            {
                // Because the buffer was cleared above, copying from an empty shape leaves no
                // buffer. That disables both paste commands until a later copy finds regions.
                this.replicatedRegions = new ReplicatedRegions { ReplicatedShape = replicatedShape, Regions = regions };
            }
        }

        /// <summary>
        /// Replicates the regions into all selected sample holder shapes.
        /// </summary>
        public void PasteReplicatedPositionedRegionsToSelected()
        {
            // Returning here keeps the paste helper from ever running with a null buffer, which it
            // dereferences throughout.
            if (! this.CanPasteReplicatedPositionedRegionsToSelected())
            {
                return;
            }

            // The selection is copied into a new list, so the sort below leaves the tiles view
            // model's collection untouched.
            List<SampleHolderShape> selectedShapes = new List<SampleHolderShape>(this.tilesViewModel.SelectedTemplateShapes.Count);
            foreach (SampleHolderShape shape in this.tilesViewModel.SelectedTemplateShapes)
            {
                selectedShapes.Add(shape);
            }

            // Sort the selected to replicate the regions in the shape order.
            selectedShapes.Sort(new SampleHolderShapeNameComparer());

            // Filling follows this sorted list, so clones in earlier shapes request new region
            // names first.
            this.PasteReplicatedPositionedRegionsToShapes(selectedShapes);
        }

        /// <summary>
        /// Replicates the regions into all sample holder shapes.
        /// </summary>
        public void PasteReplicatedPositionedRegionsToAll()
        {
            if (! this.CanPasteReplicatedPositionedRegionsToAll())
            {
                return;
            }

            // The template's own shape list is passed; the source shape it contains is skipped
            // both by the overwrite lookup and by the fill loop.
            this.PasteReplicatedPositionedRegionsToShapes(this.tilesViewModel.SampleHolder.Template.Shapes);
        }

        /// <summary>
        /// Returns all positioned regions intersecting with a shape.
        /// </summary>
        /// <param name="sampleHolder">Sample holder from which the regions are returned.</param>
        /// <param name="shape">Shape to intersect with.</param>
        /// <returns>Regions intersecting with the shape.</returns>
        private static IList<IPositionedRegion> GetAllRegionsIntersectingShape(SampleHolder sampleHolder, SampleHolderShape shape)
        {
            List<IPositionedRegion> regionsIntersecting = new List<IPositionedRegion>();

            // The template's rotated geometry of the shape is computed once and reused for every
            // contour test in this method.
            Geometry shapeGeometry = sampleHolder.Template.GetRotatedShapeGeometry(shape);

            foreach (TileRegion tileRegion in sampleHolder.TileRegions)
            {
                Geometry regionContourGeometry = tileRegion.GetContourGeometry();
                // FillContainsWithDetail reports Empty only when the contour and the shape's fill
                // do not touch. Regions fully inside the shape, regions containing it, and regions
                // crossing its boundary are therefore all collected.
                if (shapeGeometry.FillContainsWithDetail(regionContourGeometry) != IntersectionDetail.Empty)
                {
                    regionsIntersecting.Add(tileRegion);
                }
            }

            foreach (SingleTileRegion singleTileRegion in sampleHolder.SingleTileRegions)
            {
                // Single tile regions are tested by their X, Y point only, not by any outline.
                if (shape.IntersectsPoint(new Point(singleTileRegion.X, singleTileRegion.Y)))
                {
                    regionsIntersecting.Add(singleTileRegion);
                }
            }

            // Arrays are tested by their overall contour, so a whole array is copied when any part
            // of it overlaps the shape.
            foreach (SingleTileRegionArray singleTileRegionArray in sampleHolder.SingleTileRegionArrays)
            {
                Geometry arrayContourGeometry = singleTileRegionArray.GetContourGeometry();
                if (shapeGeometry.FillContainsWithDetail(arrayContourGeometry) != IntersectionDetail.Empty)
                {
                    regionsIntersecting.Add(singleTileRegionArray);
                }
            }

            // The result lists tile regions first, then single tile regions, then arrays. Clones
            // are added to the sample holder in this same order during a paste.
            return regionsIntersecting;
        }

        /// <summary>
        /// Replicates the replicated regions into the sample holder shapes.
        /// </summary>
        private void PasteReplicatedPositionedRegionsToShapes(IList<SampleHolderShape> shapes)
        {
            // The paste runs in three phases: collect regions already lying in the targets,
            // confirm and remove them, then clone the buffer into every target except the source
            // shape.
            SampleHolder sampleHolder = this.tilesViewModel.SampleHolder;

            // First collect the regions lying in the target shapes other than the replicated shape.
            // They are overwritten by the replicated regions.
            List<IPositionedRegion> regionsToBeOverwritten = new List<IPositionedRegion>();

            // A region is collected when it overlaps any target other than the source shape. The
            // lookup helpers skip the source shape, so regions lying only in the source are never
            // collected.
            foreach (TileRegion tileRegion in sampleHolder.TileRegions)
            {
                SampleHolderShape intersectingShape = this.GetFirstIntersectingShape(tileRegion, shapes, sampleHolder);
                if (intersectingShape != null)
                {
                    regionsToBeOverwritten.Add(tileRegion);
                }
            }

            foreach (SingleTileRegion singleTileRegion in sampleHolder.SingleTileRegions)
            {
                SampleHolderShape intersectingShape = this.GetFirstIntersectingShape(singleTileRegion, shapes, sampleHolder);
                if (intersectingShape != null)
                {
                    regionsToBeOverwritten.Add(singleTileRegion);
                }
            }

            foreach (SingleTileRegionArray singleTileRegionArray in sampleHolder.SingleTileRegionArrays)
            {
                SampleHolderShape intersectingShape = this.GetFirstIntersectingShape(singleTileRegionArray, shapes, sampleHolder);
                if (intersectingShape != null)
                {
                    regionsToBeOverwritten.Add(singleTileRegionArray);
                }
            }

            // Buffered regions are taken back out of the removal list. For example, a tile region
            // that straddles the source and a target shape is kept rather than deleted before
            // being cloned. Iterating backwards keeps the indices of unvisited items valid while
            // entries are removed.
            for (int i = regionsToBeOverwritten.Count - 1; i >= 0; i--)
            {
                IPositionedRegion region = regionsToBeOverwritten[i];

                if (this.replicatedRegions.Regions.Contains(region))
                {
                    regionsToBeOverwritten.Remove(region);
                }
            }

            // The user is asked only when something would actually be removed; pasting into empty
            // targets proceeds without a prompt.
            if (regionsToBeOverwritten.Count > 0)
            {
                MessageBoxResult res = ExtendedMessageBox.Show(
                     Localizer.Instance.GetString("ReplicateRegionsViewModel_OverwriteSelectedContainerMessage", "Are you sure that the selected container should be overwritten with the content from the replicated one?"),
                     Localizer.Instance.GetString("ReplicateRegionsViewModel_OverwriteSelectedContainerTitle", "Overwrite Content of Selected Container"),
                     MessageBoxButton.YesNo);

                // Any answer other than Yes ends the whole paste, so neither removal nor filling
                // happens.
                if (res != MessageBoxResult.Yes)
                {
                    return;
                }

                foreach (IPositionedRegion region in regionsToBeOverwritten)
                {
                    // Each removal is dispatched by region type in RemoveRegionFromSampleHolder.
                    // All removals finish before any clone is added, so new clones are never
                    // removed.
                    this.RemoveRegionFromSampleHolder(region);
                }
            }

            foreach (SampleHolderShape shape in shapes)
            {
                // Skipping the source shape keeps a paste that includes it from stacking
                // duplicates on top of its own regions.
                if (shape != this.replicatedRegions.ReplicatedShape)
                {
                    this.FillShapeWithReplicatedRegions(shape, sampleHolder);
                }
            }
        }

        /// <summary>
        /// Removes a positioned region from the sample holder.
        /// </summary>
        /// <param name="region">Positioned region to remove.</param>
        private void RemoveRegionFromSampleHolder(IPositionedRegion region)
        {
            // Dispatch is by concrete type, checked in order. A region of any other type falls
            // through and is left in place.
            TileRegion tileRegion = region as TileRegion;
            if (tileRegion != null)
            {
                this.tilesViewModel.RemoveTileRegionAndGraphics(tileRegion);
                return;
            }

            SingleTileRegion singleTileRegion = region as SingleTileRegion;
            if (singleTileRegion != null)
            {
                this.tilesViewModel.RemoveSingleTileRegionAndGraphics(singleTileRegion);
                return;
            }

            SingleTileRegionArray singleTileRegionArray = region as SingleTileRegionArray;
            if (singleTileRegionArray != null)
            {
                this.tilesViewModel.RemoveSingleTileRegionArrayAndGraphics(singleTileRegionArray);
                return;
            }
        }

        /// <summary>
        /// Returns the shape which intersects with the tile region. Null is returned when no shape intersects with the tile region.
        /// </summary>
        private SampleHolderShape GetFirstIntersectingShape(TileRegion tileRegion, IList<SampleHolderShape> shapes, SampleHolder sampleHolder)
        {
            Geometry regionContourGeometry = tileRegion.GetContourGeometry();

            foreach (SampleHolderShape shape in shapes)
            {
                // Skipping the source shape keeps regions lying only there out of the overwrite
                // list.
                if (shape != this.replicatedRegions.ReplicatedShape)
                {
                    Geometry shapeGeometry = sampleHolder.Template.GetRotatedShapeGeometry(shape);
                    // The first overlapping target is returned. Callers only test for null, so
                    // which target matched does not change the outcome.
                    if (shapeGeometry.FillContainsWithDetail(regionContourGeometry) != IntersectionDetail.Empty)
                    {
                        return shape;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the shape which intersects with the single tile region. Null is returned when no shape intersects with the single tile region.
        /// </summary>
        private SampleHolderShape GetFirstIntersectingShape(SingleTileRegion singleTileRegion, IList<SampleHolderShape> shapes, SampleHolder sampleHolder)
        {
            Point singleTileRegionLocation = new Point(singleTileRegion.X, singleTileRegion.Y);

            foreach (SampleHolderShape shape in shapes)
            {
                if (shape != this.replicatedRegions.ReplicatedShape)
                {
                    // As in the copy, only the single tile region's point is tested against the
                    // shape.
                    if (shape.IntersectsPoint(singleTileRegionLocation))
                    {
                        return shape;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the shape which intersects with the single tile region array. Null is returned when no shape intersects with the single tile region array.
        /// </summary>
        private SampleHolderShape GetFirstIntersectingShape(SingleTileRegionArray array, IList<SampleHolderShape> shapes, SampleHolder sampleHolder)
        {
            Geometry regionContourGeometry = array.GetContourGeometry();

            foreach (SampleHolderShape shape in shapes)
            {
                // The same source shape skip and Empty test as for tile regions, applied to the
                // array's overall contour.
                if (shape != this.replicatedRegions.ReplicatedShape)
                {
                    Geometry shapeGeometry = sampleHolder.Template.GetRotatedShapeGeometry(shape);
                    if (shapeGeometry.FillContainsWithDetail(regionContourGeometry) != IntersectionDetail.Empty)
                    {
                        return shape;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Fills the shape with the replicated regions.
        /// Each replicated region keeps its offset from the replicated shape to maintain its position relative to the new shape.
        /// Note this method does not check for any other region already existing in the shape.
        /// </summary>
        private void FillShapeWithReplicatedRegions(SampleHolderShape shape, SampleHolder sampleHolder)
        {
            // The offset example: a source center of (10, 10) and a target center of (40, 25) give
            // an offset of (30, 15). A buffered region centered at (12, 14) is therefore cloned to
            // (42, 29).
            double offsetX = shape.CenterPosition.X - this.replicatedRegions.ReplicatedShape.CenterPosition.X;
            double offsetY = shape.CenterPosition.Y - this.replicatedRegions.ReplicatedShape.CenterPosition.Y;

            foreach (IPositionedRegion region in this.replicatedRegions.Regions)
            {
                double newX = region.CenterPosition.X + offsetX;
                double newY = region.CenterPosition.Y + offsetY;

                TileRegion replicatedTileRegion = region as TileRegion;
                if (replicatedTileRegion != null)
                {
                    // The clone gets the shifted center, a fresh name from the tiles view model,
                    // and IsProtected cleared. No pasted tile region keeps the source region's
                    // name or protection.
                    TileRegion tileRegion = replicatedTileRegion.Clone(true);
                    tileRegion.CenterPosition = new Point(newX, newY);
                    tileRegion.Name = this.tilesViewModel.GenerateNewTileRegionName();
                    tileRegion.IsProtected = false;

                    // The region is added to the sample holder regardless of the UI. Overlay
                    // graphics, including one per support point of the clone, are created only
                    // while the tiles definition is open.
                    sampleHolder.TileRegions.Add(tileRegion);

                    if (tilesViewModel.IsTilesDefinitionOpen)
                    {
                        tilesViewModel.Overlay.CreateAndAddTileRegionGraphics(tileRegion);
                        foreach (SupportPoint supportPoint in tileRegion.SupportPoints)
                        {
                            tilesViewModel.Overlay.CreateAndAddSupportPointGraphics(supportPoint);
                        }
                    }

                    continue;
                }

                SingleTileRegion replicatedSingleTileRegion = region as SingleTileRegion;
                if (replicatedSingleTileRegion != null)
                {
                    // Single tile regions are moved through X and Y rather than through
                    // CenterPosition, and their IsProtected value is not changed here.
                    SingleTileRegion singleTileRegion = replicatedSingleTileRegion.Clone(true);
                    singleTileRegion.X = newX;
                    singleTileRegion.Y = newY;
                    singleTileRegion.Name = this.tilesViewModel.GenerateNewSingleTileRegionName();

                    sampleHolder.SingleTileRegions.Add(singleTileRegion);

                    if (tilesViewModel.IsTilesDefinitionOpen)
                    {
                        tilesViewModel.Overlay.CreateAndAddSingleTileRegionGraphics(singleTileRegion);
                    }

                    continue;
                }

                SingleTileRegionArray replicatedSingleTileRegionArray = region as SingleTileRegionArray;
                if (replicatedSingleTileRegionArray != null)
                {
                    // Arrays are moved through CenterX and CenterY and, like tile regions, have
                    // IsProtected cleared.
                    SingleTileRegionArray singleTileRegionArray = replicatedSingleTileRegionArray.Clone(true);
                    singleTileRegionArray.CenterX = newX;
                    singleTileRegionArray.CenterY = newY;
                    singleTileRegionArray.Name = this.tilesViewModel.GenerateNewSingleTileRegionArrayName();
                    singleTileRegionArray.IsProtected = false;

                    sampleHolder.SingleTileRegionArrays.Add(singleTileRegionArray);

                    if (tilesViewModel.IsTilesDefinitionOpen)
                    {
                        tilesViewModel.Overlay.CreateAndAddSingleTileRegionArrayGraphics(singleTileRegionArray);
                        // Each single tile region inside the array also gets its own overlay
                        // graphics, besides the array's graphics.
                        foreach (SingleTileRegion item in singleTileRegionArray.SingleTileRegions)
                        {
                            tilesViewModel.Overlay.CreateAndAddSingleTileRegionGraphics(item);
                        }
                    }

                    continue;
                }
            }
        }
    }
}
