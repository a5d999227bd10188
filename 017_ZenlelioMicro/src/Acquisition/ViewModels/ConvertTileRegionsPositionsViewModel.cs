/*
 * Turns the selected tile regions of a TilesViewModel into stage positions once the user confirms
 * a modal dialog. ConvertSelectedTileRegionsToPositions shows the dialog with this object as its
 * DataContext and reads SelectedTileRegionConversionMode after the dialog returns true. For each
 * region it then creates SingleTileRegion objects through CreateNewSingleTileRegion, groups them
 * in a SingleTileRegionArray if that mode is chosen, and removes the source region. All created
 * objects go into the view model's SampleHolder, and overlay graphics are added only while the
 * tiles definition is open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using Zenlelio.Micro.Acquisition.Windows;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Controls;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    public class ConvertTileRegionsPositionsViewModel : BindableObject
    {
        #region public static instance

        /// <summary>
        /// The Maximum number of positions that may appear in a ZPositionArray
        /// </summary>
        private const int MaximumPositionsPerArray = 200;

        #endregion


        #region members

        private TilesViewModel tilesViewModel;
        /// <summary>
        /// Starts as TilesToPositions, the enum's zero value, until something sets it.
        /// </summary>
        private TileRegionConversionMode selectedTileRegionConversionMode;

        #endregion


        #region public methods

        public ConvertTileRegionsPositionsViewModel(TilesViewModel tilesViewModel)
        {
            // A null view model is rejected here because both methods below use it without any
            // further check.
            if (tilesViewModel == null) { throw new ArgumentNullException("tilesViewModel"); }

            this.tilesViewModel = tilesViewModel;
        }

        #endregion


        #region public properties

        public TileRegionConversionMode SelectedTileRegionConversionMode
        {
            get
            {
                return selectedTileRegionConversionMode;
            }
            set
            {
                // Change notification is raised only for a real change, so assigning the current
                // mode again does not notify bindings.
                if (selectedTileRegionConversionMode != value)
                {
                    selectedTileRegionConversionMode = value;
                    OnPropertyChanged("SelectedTileRegionConversionMode");
                }
            }
        }

        #endregion


        #region public methods

        /// <summary>
        /// Opens the ConvertTileRegionsToPositionsWindow and offers the user to convert all TileRegions from the selection
        /// to its TilePositions/SingleTileRegions.
        /// </summary>
        public void ConvertSelectedTileRegionsToPositions()
        {
            // Returns without showing anything when the view model reports that the current
            // selection cannot be converted.
            if (!this.tilesViewModel.CanConvertSelectedTileRegionsToPositions)
            {
                return;
            }

            // The key is the same name that ConvertTileRegionsToPositionsWindow declares in its
            // Window attribute; if the result is not that window type, the method does nothing.
            if (WindowManager.GetWindow("ConvertTileRegionsToPositions") is ConvertTileRegionsToPositionsWindow convertTileRegionsToPositionsWindow)
            {
                // With this object as DataContext, bindings in the dialog resolve against this
                // view model, and the switch below reads SelectedTileRegionConversionMode after
                // the dialog closes.
                convertTileRegionsToPositionsWindow.DataContext = this;

                // ShowDialog blocks until the dialog closes, so the main window stays disabled
                // exactly for that time and is enabled again right after.
                System.Windows.Application.Current.MainWindow.IsEnabled = false;
                bool? dialogResult = convertTileRegionsToPositionsWindow.ShowDialog();
                System.Windows.Application.Current.MainWindow.IsEnabled = true;

                // Only an explicit true converts anything, so false from Cancel or a null result
                // leaves every region unchanged.
                if (dialogResult == true)
                {
                    // convert the selected regions
                    List<TileRegion> tileRegionList = new List<TileRegion>(this.tilesViewModel.SelectedTileRegions);

                    // Sort the tile regions by their center position (first compare Y, then X). This makes it easier to process them in the event handlers for tile acquisition and for
                    // TilesVisualizer navigation, because both will first acquire/show tiles which close to the current stage position of the device
                    tileRegionList.Sort(new TilesHelper.RegionCenterPositionComparerFirstY());

                    // The loops below enumerate a sorted copy of the selection, so removing
                    // regions from the view model during conversion does not change the sequence
                    // being enumerated.
                    switch (selectedTileRegionConversionMode)
                    {
                        // Each tile's centre becomes its own named, top-level position with
                        // graphics; a region of two rows of three tiles, for example, yields six
                        // positions and is then removed. Regions with zero tiles are neither
                        // converted nor removed.
                        case TileRegionConversionMode.TilesToPositions:
                            // create new SingleTileRegions for each tile and remove the tile region
                            foreach (TileRegion tileRegion in tileRegionList)
                            {
                                // only convert tile regions with tiles
                                if (tileRegion.TilesCount > 0)
                                {
                                    foreach (TileCollection tileRow in tileRegion.TileRows)
                                    {
                                        foreach (Tile tile in tileRow)
                                        {
                                            Point tileCenter = tile.GetCenter();
                                            CreateNewSingleTileRegion(tileRegion, tileCenter.X, tileCenter.Y, null, true, true);
                                        }
                                    }

                                    // remove the old tile region so it is not double acquired
                                    tilesViewModel.RemoveTileRegionAndGraphics(tileRegion);
                                }
                            }

                            break;

                        // Each region is tested in order: a polygon contour is skipped first,
                        // whatever its tile count, then a region above MaximumPositionsPerArray,
                        // and a region with zero tiles is skipped silently. Skipped regions stay
                        // in place, and the first two cases only set a flag for the message shown
                        // after the loop.
                        case TileRegionConversionMode.RegionToPositionArray:
                            // only rectangular or elliptical tile region contours can be converted to arrays
                            bool polygonalRegionExists = false;
                            // currently only arrays with a maximum of 200 positions may be created
                            bool maxTilesExceededRegionExists = false;

                            foreach (TileRegion tileRegion in tileRegionList)
                            {
                                if (tileRegion.ContourType == TilesContourType.Polygon)
                                {
                                    polygonalRegionExists = true;
                                }
                                else if (tileRegion.TilesCount > MaximumPositionsPerArray)
                                {
                                    maxTilesExceededRegionExists = true;
                                }
                                else if (tileRegion.TilesCount > 0)
                                {
                                    // create new SingleTileRegionArray and SingleTileRegions for each tile and remove the tile region
                                    SingleTileRegionArray tileRegionArray = new SingleTileRegionArray();
                                    tileRegionArray.Name = this.tilesViewModel.GenerateNewSingleTileRegionArrayName();
                                    tileRegionArray.ContourType = tileRegion.ContourType;

                                    tileRegionArray.CenterX = tileRegion.CenterPosition.X;
                                    tileRegionArray.CenterY = tileRegion.CenterPosition.Y;

                                    // Reading TileRows[0][0] relies on a positive TilesCount
                                    // meaning the first row holds a tile; this first tile's
                                    // rectangle is the only tile size used to size the array.
                                    Tile firstTile = tileRegion.TileRows[0][0];

                                    // Each side of the array is the contour size plus one tile for
                                    // a rectangle or two tiles for an ellipse; a contour 1000 wide
                                    // with tiles 200 wide gives 1200 for a rectangle and 1400 for
                                    // an ellipse.
                                    double borderFactor = tileRegion.ContourType == TilesContourType.Rectangle ? 1.0 : 2.0;

                                    tileRegionArray.Width = tileRegion.ContourSize.Width + firstTile.Rectangle.Width * borderFactor;
                                    tileRegionArray.Height = tileRegion.ContourSize.Height + firstTile.Rectangle.Height * borderFactor;

                                    tileRegionArray.IsUsedForAcquisition = tileRegion.IsUsedForAcquisition;

                                    // Numbering is 1-based and continues across rows, so positions
                                    // are named with the default prefix followed by 1, 2, 3 and so
                                    // on within this array.
                                    int tileIndex = 0;

                                    foreach (TileCollection tileRow in tileRegion.TileRows)
                                    {
                                        foreach (Tile tile in tileRow)
                                        {
                                            tileIndex++;

                                            Point tileCenter = tile.GetCenter();
                                            // The position is added to the array, and false, false
                                            // skips the generated name and the graphics. The name
                                            // is set on the next line, and graphics for the whole
                                            // array are added after it joins the sample holder.
                                            SingleTileRegion singleTileRegion = CreateNewSingleTileRegion(tileRegion, tileCenter.X, tileCenter.Y, tileRegionArray, false, false);
                                            singleTileRegion.Name = TilesViewModel.SingleTileRegionNameDefaultPrefix + tileIndex;
                                        }
                                    }

                                    this.tilesViewModel.SampleHolder.SingleTileRegionArrays.Add(tileRegionArray);

                                    // add the graphics of the SPA
                                    if (this.tilesViewModel.IsTilesDefinitionOpen)
                                    {
                                        // The array's graphics are created before those of its
                                        // positions; when the tiles definition is closed, no
                                        // graphics are made at all.
                                        this.tilesViewModel.Overlay.CreateAndAddSingleTileRegionArrayGraphics(tileRegionArray);

                                        foreach (SingleTileRegion singleTileRegion in tileRegionArray.SingleTileRegions)
                                        {
                                            this.tilesViewModel.Overlay.CreateAndAddSingleTileRegionGraphics(singleTileRegion);
                                        }
                                    }

                                    // remove the old tile region so it is not double acquired
                                    tilesViewModel.RemoveTileRegionAndGraphics(tileRegion);
                                }
                            }

                            // show the error messages for polygonal and max tile tile regions
                            if (polygonalRegionExists || maxTilesExceededRegionExists)
                            {
                                // When both cases apply, the two messages are separated by a blank
                                // line, and one message box reports them after every region has
                                // been handled.
                                StringBuilder builder = new StringBuilder();

                                if (polygonalRegionExists)
                                {
                                    builder.AppendLine(Localizer.Instance.GetString("ConvertTileRegionsPositionsViewModel_PolygonTileRegionsNotConvertedMessage", "The tile regions with a polygonal contour have not been converted. Only rectangular or elliptic tile regions can be converted to position arrays."));
                                }

                                if (maxTilesExceededRegionExists)
                                {
                                    if (builder.Length > 0)
                                    {
                                        builder.AppendLine();
                                    }

                                    builder.AppendLine(Localizer.Instance.GetStringFormat("ConvertTileRegionsPositionsViewModel_RegionsWithMaxTilesCountNotConvertedMessage",
                                        "The tile regions with more than {0} tiles have not been converted.", MaximumPositionsPerArray));
                                }

                                string errorMessage = builder.ToString();
                                ExtendedMessageBox.Show(errorMessage, Localizer.Instance.GetString("ConvertTileRegionsPositionsViewModel_ConvertToArrayMessageTitle", "Some Tile Regions were not Converted"));
                            }

                            break;

                        // Every selected region, including one with zero tiles, becomes one named
                        // position at its centre and is then removed; its contour is not carried
                        // over.
                        case TileRegionConversionMode.RegionToPosition:
                            // create one SingleTileRegion for each TileRegion and delete the TileRegion afterwards
                            foreach (TileRegion tileRegion in tileRegionList)
                            {
                                CreateNewSingleTileRegion(tileRegion, tileRegion.CenterPosition.X, tileRegion.CenterPosition.Y, null, true, true);
                                tilesViewModel.RemoveTileRegionAndGraphics(tileRegion);
                            }

                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Creates a new SingleTileRegion with a X/Y position and adds it to the given array or to the sample holder.
        /// </summary>
        /// <param name="tileRegion"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="parentArray"></param>
        /// <param name="addGraphicsToOverlay"></param>
        /// <param name="setName"></param>
        /// <returns></returns>
        private SingleTileRegion CreateNewSingleTileRegion(TileRegion tileRegion, double x, double y, SingleTileRegionArray parentArray, bool addGraphicsToOverlay, bool setName)
        {
            // Z and IsUsedForAcquisition come from the source region, so every position made from
            // one region shares that region's Z, wherever its tile lies.
            SingleTileRegion singleTileRegion = new SingleTileRegion();

            if (setName)
            {
                singleTileRegion.Name = tilesViewModel.GenerateNewSingleTileRegionName();
            }

            singleTileRegion.X = x;
            singleTileRegion.Y = y;
            singleTileRegion.Z = tileRegion.Z;

            singleTileRegion.IsUsedForAcquisition = tileRegion.IsUsedForAcquisition;

            // A null parentArray makes the position top-level in the sample holder; otherwise it
            // is added to the array instead.
            if (parentArray != null)
            {
                parentArray.SingleTileRegions.Add(singleTileRegion);
            }
            else
            {
                this.tilesViewModel.SampleHolder.SingleTileRegions.Add(singleTileRegion);
            }

            // Graphics need both the flag and an open tiles definition; array members always pass
            // false, and their caller adds their graphics.
            if (addGraphicsToOverlay && tilesViewModel.IsTilesDefinitionOpen)
            {
                this.tilesViewModel.Overlay.CreateAndAddSingleTileRegionGraphics(singleTileRegion);
            }

            return singleTileRegion;
        }


        #endregion


        public enum TileRegionConversionMode
        {
            /// <summary>
            /// The tiles of the TileRegion will be converted into multiple points.
            /// </summary>
            TilesToPositions = 0,

            /// <summary>
            /// The tiles of the TileRegion will be converted to a SingleTileRegionArray.
            /// </summary>
            RegionToPositionArray = 1,

            /// <summary>
            /// The center of the TileRegion will be converted into one point. The contour type is not supported by points so it will be lost.
            /// </summary>
            RegionToPosition = 2
        }
    }
}
