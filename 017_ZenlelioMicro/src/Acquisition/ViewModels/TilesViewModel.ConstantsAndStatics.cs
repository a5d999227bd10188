/*
 * Serves the settings panel for tiled regions and single positions with fixed column and row
 * limits, default name prefixes, overview brushes and icon names, and two static lists built once
 * when the type loads: the interpolation degree choices and the file dialog filter for exporting
 * and importing holder layouts. When the device manager reports new focus heights for the current
 * acquisition block, the handler checks that the data belongs to this block and to the loaded
 * SampleHolder. It then asks the user, if the option calls for it, and writes each reported Z onto
 * the matching region.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using Microsoft.Win32;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Resources;
using Zenlelio.Micro.Scripting;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    /// <summary>
    /// Provides support for MosaicTiles setup.
    /// </summary>
    public partial class TilesViewModel : SetupViewModelBase
    {
        #region Constants, Fields and Enumerations

        /// <summary>
        /// Each prefix comes from the localizer and falls back to the literal given here. It is
        /// read once when the type loads, so a later change of language does not affect these
        /// prefixes.
        /// </summary>
        internal static readonly string TileRegionNameDefaultPrefix =
            Localizer.Instance.GetString("TilesViewModel_TileRegionBaseName", "TR");
        internal static readonly string SingleTileRegionNameDefaultPrefix = 
            Localizer.Instance.GetString("TilesViewModel_PositionBaseName", "P");
        internal static readonly string SingleTileRegionArrayNameDefaultPrefix = 
            Localizer.Instance.GetString("TilesViewModel_PositionArrayBaseName", "A");
        private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(TilesViewModel));
                
        // interpolation expansion degree display strings
        private static readonly MetadataListItemCollection InterpolationExpansionDegreeList = 
            GetInterpolationDegreeDisplayStrings();

        // export/import sample holder
        private static readonly string ExportImportSampleHolderFilter = GetExportImportSampleHolderFilter();

        /// <summary>
        /// Contains template synchronization indications (relevant for Shapes).
        /// </summary>
        internal enum TemplateShapesSynchronizationMode
        {
            TileRegionsToShapes,
            ArraysToShapes,
            TileRegionsAndArraysToShapes,
            ShapesToTileRegionsAndArrays
        }

        #endregion Constants, Fields and Enumerations

        #region Properties

        #region Properties For Setup Appearance

        /// <summary>
        /// Gets the minimum value for TileRegion array columns.
        /// </summary>
        public static int MinTileRegionColumns
        {
            // Columns and rows are both bounded to the inclusive range 1 to 2000. These are static
            // getters so that bindings can read the limits without an instance.
            get { return DefaultMinTileRegionColumns; }
        }

        /// <summary>
        /// Gets the maximum value for TileRegion array columns.
        /// </summary>
        public static int MaxTileRegionColumns
        {
            get { return DefaultMaxTileRegionColumns; }
        }

        /// <summary>
        /// Gets the minimum value for TileRegion array rows.
        /// </summary>
        public static int MinTileRegionRows
        {
            get { return DefaultMinTileRegionRows; }
        }

        /// <summary>
        /// Gets the maximum value for TileRegion array rows.
        /// </summary>
        public static int MaxTileRegionRows
        {
            get { return DefaultMaxTileRegionRows; }
        }

        /// <summary>
        /// Gets default TileRegion category color.
        /// </summary>
        public static Color DefaultTileRegionCategoryColor
        {
            // Forwards to TileRegionCategory.DefaultColor, so this panel and the category type
            // always report the same default.
            get { return TileRegionCategory.DefaultColor; }
        }

        #endregion Properties For Setup Appearance

        #region Properties for Overview-Image

        /// <summary>
        /// Gets the Brush used for the display of SingleTileRegionArray (actually its shape in the overview
        /// image).
        /// </summary>
        public static Brush SingleTileRegionArrayBrush
        {
            // Uses the same brush as the array rectangle's contour in the overview image, so a
            // list entry's colour matches the outline drawn on the holder.
            get { return SingleTileRegionArrayRectangleGraphics.ContourStrokeBrush; }
        }

        /// <summary>
        /// Gets name of the icon used for the display of a SingleTileRegion.
        /// </summary>
        public static string SingleTileRegionIconName
        {
            // Icon names are plain resource keys. Renaming the icon resource also requires
            // changing these literals.
            get { return "TilesMarkerAdd"; }
        }

        /// <summary>
        /// Gets name of the icon used for the display of a SupportPoint.
        /// </summary>
        public static string SupportPointIconName
        {
            get { return "TilesSupportPoint"; }
        }

        #endregion Properties for Overview-Image

        #region Properties For InterpolationExpansionDegree ComboBox

        /// <summary>
        /// Gets a list of valid InterpolationExpansionDegrees values.
        /// </summary>
        public static MetadataListItemCollection InterpolationExpansionDegrees
        {
            // Returns the single collection built by GetInterpolationDegreeDisplayStrings when the
            // type loads, so every instance and binding shares the same items.
            get { return InterpolationExpansionDegreeList; }
        }

        #endregion Properties For InterpolationExpansionDegree ComboBox

        #endregion Properties

        #region Methods

        #region Event Handler
        
        /// <summary>
        /// Runs for every service response. The work only goes ahead when the id, the payload, the
        /// update hint, the current block and the first region all match. Any failed check returns
        /// without changes, and a warning or debug entry is logged only for a block mismatch or a
        /// missing first region.
        /// </summary>
        private void DeviceManager_ServiceResponseAvailable(object sender, ServiceResponseAvailableEventArgs e)
        {
            if (e.Response.Id != "UpdatedPositionedRegions")
                return;

            UpdatedPositionedRegions updatedPositionedRegions =
                e.Response.GetPayload<UpdatedPositionedRegions>();
            // A null payload, an empty info list or any hint other than FocusMap is ignored, so
            // only focus map results change stored heights.
            if (updatedPositionedRegions != null 
                && updatedPositionedRegions.PositionedRegionInfos.Count > 0
                && updatedPositionedRegions.UpdateHint == PositionedRegionsUpdateHint.FocusMap)
            {
                // The as-cast yields null when the running block is not an AcquisitionBlock, for
                // example another kind of experiment block, and the response is then dropped.
                AcquisitionBlock block = HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;
                if (block == null)
                    return;
                // A different block reference means the heights were measured for another block,
                // so they are discarded rather than applied to this holder.
                if (block.BlockReference != updatedPositionedRegions.BlockReference)
                {
                    Log.DebugFormat("DeviceManager_ServiceResponseAvailable(): The block reference of the " +
                        "current acquisition block does not match the reference from the received data. " +
                        "Current reference = {0}, Received = {1}", block.BlockReference, 
                        updatedPositionedRegions.BlockReference);
                    return;
                }

                // Only the first info decides whether the batch fits the loaded SampleHolder. If
                // that region cannot be found, the whole batch is dropped, even when later infos
                // would have matched.
                PositionedRegionInfo firstPositionedRegionInfo = updatedPositionedRegions.PositionedRegionInfos[0];
                IPositionedRegion firstPositionedRegion = TilesHelper.FindPositionedRegionFromInfo(SampleHolder,
                    firstPositionedRegionInfo);
                if (firstPositionedRegion == null)
                {
                    Log.WarnFormat("DeviceManager_ServiceResponseAvailable(): A positioned region with the id " +
                        "of the first region info could not be found. firstRegionInfo = {0}", 
                        firstPositionedRegionInfo);
                    return;
                }

                // Defaults to Yes, so when the ask option is off the heights are written without a
                // prompt.
                MessageBoxResult result = MessageBoxResult.Yes;
                if (AcquisitionOptions.AskUserToUpdatePositionedRegionsInTilesSetup)
                {
                    result = ExtendedMessageBox.Show(
                        Localizer.Instance.GetString("TilesViewModel_UpdatePositionedRegionsMessage", 
                        "Should the z position of the existing support points and/or positions be overwritten " +
                        "with the new value from the software autofocus run?\nThis will modify the current experiment."), 
                        Localizer.Instance.GetString("TilesViewModel_UpdatePositionedRegionsTitle", 
                        "Update Support Points/Positions"), MessageBoxButton.YesNo);
                }

                if (result == MessageBoxResult.Yes)
                {
                    Log.DebugFormat("DeviceManager_ServiceResponseAvailable(): Updating the existing positioned " +
                        "regions with the new z value. Updated positions count = {0}", 
                        updatedPositionedRegions.PositionedRegionInfos.Count);

                    // Each info is looked up on its own. Infos without a matching region are
                    // skipped silently, and matching regions have their Z overwritten with the
                    // reported value.
                    foreach(PositionedRegionInfo regionInfo in updatedPositionedRegions.PositionedRegionInfos)
                    {
                        IPositionedRegion positionedRegion = TilesHelper.FindPositionedRegionFromInfo(SampleHolder,
                            regionInfo);
                        if (positionedRegion != null)
                            positionedRegion.Z = regionInfo.Z;
                    }
                }
            }
        }

        /// <summary>
        /// Moves the viewport so that the stage's current actual X/Y becomes the centre. The delay
        /// flag is passed on unchanged to OnMoveViewportRequested.
        /// </summary>
        private void CenterToStagePosition(bool delayRequest)
        {
            OnMoveViewportRequested(new Point(Stage.ActualPositionX, Stage.ActualPositionY),
                MoveViewportEventArgs.ViewportPositionMode.Center, delayRequest);
        }
        
        #endregion Event Handler

        #region Initialize Static Fields

        /// <summary>
        /// Builds seven entries for degrees 0 through 6. Each entry's value is the degree, and its
        /// text starts with the degree and includes the minimum number of support points that
        /// CalculateSupportPointsThreshold gives for that degree.
        /// </summary>
        private static MetadataListItemCollection GetInterpolationDegreeDisplayStrings()
        {
            MetadataListItemCollection displayList = new MetadataListItemCollection();
            int supportPointsCount = SampleHolder.CalculateSupportPointsThreshold(0);
            string displayString = GetDisplayTextForInterpolationDegree(0,
                Localizer.Instance.GetStringFormat("TilesViewModel_InterpolationDegree0",
                "Horizontal Plane from Mean Z (at least {0} support point)", supportPointsCount));
            displayList.Add(new MetadataListItem(0, displayString));

            supportPointsCount = SampleHolder.CalculateSupportPointsThreshold(1);
            displayString = GetDisplayTextForInterpolationDegree(1, Localizer.Instance.GetStringFormat(
                "TilesViewModel_InterpolationDegree1", "Tilted Plane (at least {0} support points)", 
                supportPointsCount));
            displayList.Add(new MetadataListItem(1, displayString));

            // Degrees 2 to 6 share one localized description and differ only in the degree prefix
            // and the support point count.
            for (int degree = 2; degree < 7; degree++)
            {
                supportPointsCount = SampleHolder.CalculateSupportPointsThreshold(degree);
                displayString = GetDisplayTextForInterpolationDegree(degree, 
                    Localizer.Instance.GetStringFormat("TilesViewModel_InterpolationDegree2AndHigher",
                    "Parabolic Saddle Surface (at least {0} support points)", supportPointsCount));
                displayList.Add(new MetadataListItem(degree, displayString));
            }

            return displayList;
        }

        private static string GetDisplayTextForInterpolationDegree(int degree, string displayText)
        {
            // For example, degree 1 with the text "Tilted Plane (at least 3 support points)" gives
            // "1 - Tilted Plane (at least 3 support points)", where 3 stands for whatever the
            // threshold returned.
            return degree + " - " + displayText;
        }

        /// <summary>
        /// Produces the description|pattern pairs that Win32 file dialogs expect, joined by '|'.
        /// The result has four segments, so filter index 1 (the dialog index is 1-based) is the
        /// sample holder format and index 2 is CSV.
        /// </summary>
        private static string GetExportImportSampleHolderFilter()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(Localizer.Instance.GetString("TilesViewModel_ExportImportTilesExperimentFilterSampleHolder",
                "Sample Holder (XML)"));
            // The pattern is "*" directly followed by SampleHolder.Extension, with no dot added
            // here, so the extension value must already carry any separator it needs.
            builder.Append("|*");
            builder.Append(SampleHolder.Extension);
            builder.Append('|');
            builder.Append(Localizer.Instance.GetString("TilesViewModel_ExportImportTilesExperimentFilterCSV",
                "CSV (Comma delimited)"));
            // Adding a format means appending another '|' and then a description|pattern pair; a
            // trailing or doubled '|' would break the dialog's parsing of the filter.
            builder.Append("|*.csv");
            return builder.ToString();
        }

        #endregion Initialize Static Fields
       
        #endregion Methods
    }
}
