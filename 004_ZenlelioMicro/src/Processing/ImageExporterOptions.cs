/*
 * Gathers everything the image exporter needs into one mutable object, filled from single-file,
 * movie or OME-TIFF settings. Each SetFrom method first copies the shared base values
 * (destination, overwrite, channel modes, processing flags, subset range and ROI) through
 * SetFromExportBaseSettings. It then applies its own tiling, zoom, video and naming choices on
 * top. Struct-valued settings such as PanAndZoom and NamingOptions are read into a local, changed
 * and written back, because editing the property result directly would only touch a copy. Tiling
 * state changes only through the SetTileMode methods.
 */
using System;
using System.Collections.Generic;

namespace Zenlelio.Micro.Processing
{
    using CyriTix;

    internal class ImageExporterOptions
    {
        public enum RangeSelectionMode
        {
            All,
            SubsetInfoString
        }

        public enum TileExportOption
        {
            ExportTileAsIs,
            ExportNewTilesRelative,
        }

        /// <summary>
        /// Tile grid for re-tiling: column and row counts plus the overlap between neighbours,
        /// which SetTileMode_RetileRelative clamps to 0..99 and callers fill from percent values.
        /// </summary>
        public struct ReTilingOptions
        {
            public int ColumnCount;
            public int RowCount;
            public int OverlapX;
            public int OverlapY;

            /// <summary>
            /// Takes the row count before the column count, the reverse of the field order, so
            /// positional calls must follow the parameter order.
            /// </summary>
            public ReTilingOptions(int rowCount, int columnCount, int overlapX, int overlapY)
            {
                ColumnCount = columnCount;
                RowCount = rowCount;
                OverlapX = overlapX;
                OverlapY = overlapY;
            }
        }

        private   string destFolder;
        private TileExportOption tileOption;
        private ImageExporterNamingSettings namingOptions;

        private bool writeFileSpecificMetaData;
        private MultichannelChannelSelectionMode multichannelSelectionMode;
        private bool writeMetaDataXML;
        private bool createZipArchive;
        private bool tryToOverwrite;

        #region ExportSettings

        private PanAndZoomSettings panAndZoom;
        private RangeSelectionMode imageRangeSelectionMode;
        private ExportImageWriterOptions imgWriterOptions;
        private string subsetInfoString;
        private MultichannelMode multichannelMode;
        private ProcessingModeFlags processingMode;

        private VideoExportSettings videoExportSettings;
        private ReTilingOptions retileOptions;

        /// <summary>
        /// Order in which image dimensions are stepped through for a movie; null when the movie
        /// settings carry no usable order.
        /// </summary>
        private IList<ImageDimension> dimensionSequenceOrder;


        /// <summary>
        /// Starts untiled and calls SetDefault on the pan-and-zoom field, so Zoom is 1 and the size
        /// limit is off. Other fields keep their defaults, so VideoExportSettings stays invalid
        /// until a movie setup runs.
        /// </summary>
        public ImageExporterOptions()
        {
            tileOption = TileExportOption.ExportTileAsIs;
            panAndZoom.SetDefault();

        }

        public bool TryToOverwrite
        {
            get { return tryToOverwrite; }
            set { tryToOverwrite = value; }
        }

        public bool MergeAllScenes { get;  set; }

        public ExportImageWriterOptions ImgWriterOptions
        {
            get { return imgWriterOptions; }
            set { imgWriterOptions = value; }
        }
        public RangeSelectionMode ImageRangeSelectionMode
        {
            get { return imageRangeSelectionMode; }
            set { imageRangeSelectionMode = value; }
        }

        public ProcessingModeFlags ProcessingMode
        {
            get { return processingMode; }
            set { processingMode = value; }
        }

        public MultichannelMode MCMode
        {
            get { return multichannelMode; }
            set { multichannelMode = value; }
        }

        public MultichannelChannelSelectionMode MCSelectionMode
        {
            get { return multichannelSelectionMode; }
            set { multichannelSelectionMode = value; }
        }
        public bool UseChannelNames { get; set; }
        public VideoExportSettings VideoExportSettings
        {
            get { return videoExportSettings; }
            set { videoExportSettings = value; }
        }

        public IList<ImageDimension> DimensionSequenceOrder
        {
            get { return dimensionSequenceOrder; }
            set { dimensionSequenceOrder = value; }
        }

        /// <summary>
        /// False until SetFromMovieExportSettings has stored settings with both modes mapped; a
        /// movie enum value without a matching case also leaves it false.
        /// </summary>
        public bool VideoExportSettingsValid
        {
            get { return (videoExportSettings.Valid); }
        }


        public string SubsetInfoString
        {
            get { return subsetInfoString; }
            set { subsetInfoString = value; }
        }

        public PanAndZoomSettings PanAndZoom
        {
            get { return panAndZoom; }
            set { panAndZoom = value; }
        }

        public bool WriteMetaDataXML
        {
            get { return writeMetaDataXML; }
            set { writeMetaDataXML = value; }
        }
        public bool CreateZIPArchive
        {
            get { return createZipArchive; }
            set { createZipArchive = value; }
        }
        public ImageExporterNamingSettings NamingOptions
        {
            get { return namingOptions; }
            set { namingOptions = value; }
        }

        /// <summary>
        /// Derived from ProcessingMode on every read, so it follows any later change to the flags.
        /// </summary>
        public bool BurnInGraphicsLayer
        {
            get
            {
                return ProcessingMode.HasFlag(ProcessingModeFlags.BurnInAnnotations);
            }
        }
        #endregion
        #region ExportSettings_Destination

        public string DestFolder 
        {
            get { return destFolder; }
            set { destFolder = value; }
        }

        #endregion

        #region ExportSettings_TileMode

        /// <summary>
        /// Read-only, so the option and retileOptions change together through SetTileMode_AsIs and
        /// SetTileMode_RetileRelative.
        /// </summary>
        public TileExportOption TileOption
        {
            get { return tileOption; }
        }
        /// <summary>
        /// True only for relative re-tiling with more than one column or row. A 1x1 grid, which the
        /// SetFrom methods use for the whole image as one tile, needs no re-tiling. Example: 3
        /// columns by 1 row returns true.
        /// </summary>
        public bool IsRetilingRequired
        {
            get 
            {
                if (TileOption == TileExportOption.ExportNewTilesRelative)
                {
                    if((ReTileOptions.ColumnCount > 1) || (ReTileOptions.RowCount > 1))
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Unlike IsRetilingRequired, this is true for any relative mode, including the 1x1 grid.
        /// </summary>
        public bool IsRelativeRetiling
        {
            get
            {
                if (TileOption != TileExportOption.ExportNewTilesRelative)
                {
                    return false;
                }
                return true;
            }
        }
        public ReTilingOptions ReTileOptions
        {
            get { return retileOptions; }
        }
        #endregion

        #region ExportSettings_FormatSelection 

        public bool WriteFileSpecificMetaData
        {
            get { return writeFileSpecificMetaData; }
            set { writeFileSpecificMetaData = value; }
        }


        #endregion 

        public void SetTileMode_AsIs()
        {
            tileOption = TileExportOption.ExportTileAsIs;
        }

        /// <summary>
        /// Clamps the inputs before storing them and switches the mode last. Example: counts (0, 4)
        /// and overlaps (-5, 150) become 1 column, 4 rows, overlap 0 and 99.
        /// </summary>
        public void SetTileMode_RetileRelative(int tileCountX, int tileCountY, int overlapX, int overlapY)
        {
            // clamp relative overlaps (e.g. 25%)
            overlapX = Math.Min(Math.Max(overlapX, 0), 99);
            overlapY = Math.Min(Math.Max(overlapY, 0), 99);

            // Must be at least 1
            tileCountX = Math.Max(tileCountX, 1);
            tileCountY = Math.Max(tileCountY, 1);

            retileOptions.ColumnCount = tileCountX;
            retileOptions.RowCount = tileCountY;
            retileOptions.OverlapX = overlapX;
            retileOptions.OverlapY = overlapY;
            tileOption = TileExportOption.ExportNewTilesRelative;
        }

        /// <summary>
        /// Base settings come first, then tiling. With a subset string the chosen tiling mode is
        /// used, and a TilingMode other than UseExistingTiles or Retile leaves the previous option in place.
        /// Without a subset string the image is exported as a single 1x1 relative tile.
        /// </summary>
        public void SetFromSingleFileExportSettings(SingleFileExportSettings sfeSettings)
        {
            this.SetFromExportBaseSettings(sfeSettings);

            if(sfeSettings.SubSetSelection == SubSetSelectionMode.UseSubsetString)
            {
                if(sfeSettings.TilingMode == TileMode.UseExistingTiles)
                {
                    SetTileMode_AsIs();
                }
                else if(sfeSettings.TilingMode == TileMode.Retile)
                {
                    SetTileMode_RetileRelative(sfeSettings.RetilingSettings.TileCountX, sfeSettings.RetilingSettings.TileCountY,
                    sfeSettings.RetilingSettings.OverlapXPercent, sfeSettings.RetilingSettings.OverlapYPercent);
                }                
            }
            else
            {
                SetTileMode_RetileRelative(1,1,0,0);
            }

            // The copy keeps the ROI that SetFromExportBaseSettings may just have set, and only
            // zoom and limit are changed before it is assigned back.
            var panZoomSettings = PanAndZoom;

            panZoomSettings.Zoom = sfeSettings.Zoom;

            // Without a limit the previous MaxWidthOrHeightPerImage stays, which is -1 on a fresh
            // object.
            if(sfeSettings.LimitWidthOrHeight.HasValue)
            {
                panZoomSettings.MaxWidthOrHeightPerImage = sfeSettings.LimitWidthOrHeight.Value;
            }

            this.PanAndZoom = panZoomSettings;

            // Cloned so later changes on either side are not shared; when the source has none, the
            // old writer options are kept.
            if(sfeSettings.ImageWriterOptions != null)
            {
                ImgWriterOptions = sfeSettings.ImageWriterOptions.Clone() as ExportImageWriterOptions;
            }

            // One flag drives both the metadata XML and the file-specific metadata.
            this.WriteMetaDataXML = this.WriteFileSpecificMetaData = sfeSettings.GenerateXMLFiles;
            this.CreateZIPArchive = sfeSettings.CreateZipArchive;

            var namingOptions = this.NamingOptions;

            namingOptions.NamingFormat = sfeSettings.Prefix;

            NamingOptions = namingOptions;
        }

        /// <summary>
        /// Maps the movie's source-duration mode and resize mode onto VideoExportSettings, parses
        /// the sequence order and forces a single 1x1 tile. Only the fixed-duration mode copies a
        /// duration. Enum values without a case leave the matching mode Invalid, which makes
        /// VideoExportSettingsValid false.
        /// </summary>
        public void SetFromMovieExportSettings(MovieExportSettings movieExpSettings)
        {
            SetFromExportBaseSettings(movieExpSettings);

            // Built fresh on each call so modes from an earlier call never carry over.
            VideoExportSettings videoExportSettings = new VideoExportSettings();

            switch(movieExpSettings.SourceFrameDurationMode)
            {
                case SourceFrameDurationMode.FixedDuration:
                    {
                        // default
                        videoExportSettings.FrameRateMatchingMode = VideoExportSettings.FramerateMatchingMode.FixedFrameDuration;
                        videoExportSettings.SourceFrameDurationFixed = movieExpSettings.SourceFrameDuration90kHz;
                        break;
                    }
                case SourceFrameDurationMode.OneToOne:
                    {
                        videoExportSettings.FrameRateMatchingMode = VideoExportSettings.FramerateMatchingMode.OneToOne;
                        break;
                    }
                case SourceFrameDurationMode.UseAcquisitionTime:
                    {
                        videoExportSettings.FrameRateMatchingMode = VideoExportSettings.FramerateMatchingMode.AcquisitionTime;
                        break;
                    }
            }

                    


            switch (movieExpSettings.ResizeMode)
            {
                case Interfaces.MovieResizeMode.FitAll:
                    {
                        videoExportSettings.ImageSizeMapping = VideoExportSettings.ImageSizeMappingMode.StretchUniform;

                        break;
                    }
                case Interfaces.MovieResizeMode.FitAndCrop:
                    {
                        videoExportSettings.ImageSizeMapping = VideoExportSettings.ImageSizeMappingMode.StretchUniformToFill;

                        break;
                    }
                case Interfaces.MovieResizeMode.FitAndStretch:
                    {
                        videoExportSettings.ImageSizeMapping = VideoExportSettings.ImageSizeMappingMode.StretchFill;

                        break;
                    }
                case Interfaces.MovieResizeMode.Crop:
                    {
                        videoExportSettings.ImageSizeMapping = VideoExportSettings.ImageSizeMappingMode.StretchNone;

                        break;
                    }
            }

            // Null for an empty order or one holding no known dimension names.
            DimensionSequenceOrder = DimOrderStringToList(movieExpSettings.ExportSequenceOrder);

            SetTileMode_RetileRelative(1, 1, 0, 0);

            this.VideoExportSettings = videoExportSettings;

            ImageExporterNamingSettings namingOptions = this.NamingOptions;

            namingOptions.NamingFormat = movieExpSettings.Prefix;

            NamingOptions = namingOptions;
        }

        

        /// <summary>
        /// Forces distinct channels, replacing the multichannel mode copied from the base settings,
        /// and one 1x1 tile; zoom is the only pan-and-zoom value taken from the OME-TIFF settings.
        /// </summary>
        public void SetFromExportSettings(OmeTiffExportSettings omeTiffSettings)
        {
            SetFromExportBaseSettings(omeTiffSettings);

            var panZoomSettings = PanAndZoom;

            panZoomSettings.Zoom = omeTiffSettings.Zoom;

            PanAndZoom = panZoomSettings;

            MCMode = MultichannelMode.DistinctChannels;
            SetTileMode_RetileRelative(1, 1, 0, 0);

            var namingOptions = this.NamingOptions;

            namingOptions.NamingFormat = omeTiffSettings.Prefix;

            this.NamingOptions = namingOptions;

        }

        /// <summary>
        /// Copies the fields shared by all export kinds. For a subset selection the string is
        /// stored and also parsed into an ROI. For All, and for any unknown mode, the previous
        /// SubsetInfoString and ROI are left untouched.
        /// </summary>
        private void SetFromExportBaseSettings(ExportBaseSettings expBaseSettings)
        {
            DestFolder = expBaseSettings.DestinationFolder;
            this.TryToOverwrite = expBaseSettings.TryToOverwrite;
            MCMode = expBaseSettings.MultiChannelMode;
            MCSelectionMode = expBaseSettings.MCChannelSelectionMode;
            ProcessingMode = expBaseSettings.ProcessingMode;
            this.UseChannelNames = expBaseSettings.UseChannelNames;

            switch (expBaseSettings.SubSetSelection)
            {
                case SubSetSelectionMode.UseSubsetString:
                    {
                        ImageRangeSelectionMode = RangeSelectionMode.SubsetInfoString;
                        this.SubsetInfoString = expBaseSettings.SubsetString;
                        SetROIFromSubsetString(expBaseSettings.SubsetString);

                        break;
                    }
                case SubSetSelectionMode.All:
                default:
                    {
                        ImageRangeSelectionMode = RangeSelectionMode.All;
                        break;
                    }
            }

        }
        /// <summary>
        /// Sets ROI only when both X and Y ranges can be read and both span more than zero;
        /// otherwise ROI keeps its old value. Width and height are max minus min, e.g. X 10..110
        /// and Y 20..70 give a rectangle at (10, 20) sized 100 by 50.
        /// </summary>
        private void SetROIFromSubsetString(string subSetString)
        {
            // Parsed with start-1 indexing.
            SubsetInfo subsetinfo = new SubsetInfo(subSetString, IndexingMode.OneBased);

            int tmpSubsetX1, tmpSubsetX2, tmpSubsetY1 = 0, tmpSubsetY2 = 0;

            bool ok1 = subsetinfo.GetMinMax( ImageDimension.X , out tmpSubsetX1, out tmpSubsetX2);
            // Y is only queried when X succeeded.
            bool ok2 = ok1 && subsetinfo.GetMinMax(ImageDimension.Y, out tmpSubsetY1, out tmpSubsetY2);

            if (ok1 && ok2)
            {
                int width = 0, height = 0;

                if (tmpSubsetX2 > tmpSubsetX1)
                {
                    width = tmpSubsetX2 - tmpSubsetX1;
                }
                if (tmpSubsetY2 > tmpSubsetY1)
                {
                    height = tmpSubsetY2 - tmpSubsetY1;
                }

                if (width > 0)
                {
                    if (height > 0)
                    {
                        var panZoomSettings = PanAndZoom;
                        panZoomSettings.ROI = new System.Windows.Int32Rect(tmpSubsetX1, tmpSubsetY1, width, height);
                        PanAndZoom = panZoomSettings;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a name-to-dimension table from the enum, splits the string on ';' and keeps each
        /// token that matches a name exactly. Tokens are not trimmed, matching is case-sensitive
        /// and duplicates are kept. Example: "X;Y;x;X" gives [X, Y, X]. Null, empty input or no
        /// known names give null.
        /// </summary>
        private List<ImageDimension> DimOrderStringToList(string str)
        {

            if(string.IsNullOrEmpty(str))
            {
                return null;
            }

            Dictionary<string, ImageDimension> dimLookup = new Dictionary<string, ImageDimension>(10);

            foreach(ImageDimension dim in Enum.GetValues(typeof(ImageDimension)))
            {
                dimLookup.Add(dim.ToString(), dim);
            }

            List<ImageDimension> retList = new List<ImageDimension>(5);

            string[] strArray = str.Split(';');

            ImageDimension currDim;

            foreach(string it in strArray)
            {
                if(dimLookup.TryGetValue(it, out currDim))
                {
                    retList.Add(currDim);
                }
            }

            return retList.Count ==0 ? null:retList;
        }

    }
}
