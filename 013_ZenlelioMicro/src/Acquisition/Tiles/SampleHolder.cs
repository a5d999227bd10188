/*
 * The sample carrier of a tiles experiment and what is to be acquired on it: tile regions
 * (acquired as grids of tiles) and single tile regions (one tile each), the tile dimension that the
 * cameras in use give, and the overlap of neighbouring tiles. CalculateTilePositions lays out the
 * stage positions of every tile region's tiles, one group a region, with the Z that the focus
 * surface options ask for; the global focus surface runs through the support points of all used
 * regions and the single tile regions' positions.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace Zenlelio.Micro.Acquisition
{
    public partial class SampleHolder : IXPersistable
    {
        /// <summary>
        /// The overlap that a new sample holder starts with.
        /// </summary>
        public const double DefaultOverlap = 0.1;

        private TileDimension tileDimension;
        private double overlap = DefaultOverlap;

        public SampleHolder()
        {
            Name = string.Empty;
            TileRegions = new TileRegionCollection();
            SingleTileRegions = new SingleTileRegionCollection();
            SingleTileRegionArrays = new SingleTileRegionArrayCollection();
            OnlineStitchingParameter = new OnlineStitchingParameter();
            TileRegions.CollectionChanged += OnTileRegionsChanged;
            TileRegions.CollectionChanged += OnTileRegionsMembershipChanged;
            SingleTileRegionArrays.CollectionChanged += OnSingleTileRegionArraysChanged;
        }

        public string Name { get; set; }

        public TileRegionCollection TileRegions { get; private set; }

        public SingleTileRegionCollection SingleTileRegions { get; private set; }

        /// <summary>
        /// The position arrays (each a group of single tile regions over an outline).
        /// </summary>
        public SingleTileRegionArrayCollection SingleTileRegionArrays { get; private set; }

        /// <summary>
        /// The template (carrier shapes) the regions are laid out on; null when none is chosen.
        /// </summary>
        public SampleHolderTemplate Template { get; set; }

        /// <summary>
        /// The size of a tile on the stage; set from the cameras in use.
        /// </summary>
        public TileDimension TileDimension
        {
            get { return tileDimension; }
            set
            {
                tileDimension = value;
                UpdateTileLayout();
            }
        }

        /// <summary>
        /// The overlap of neighbouring tiles, a fraction (0 .. 1) of the tile size.
        /// </summary>
        public double Overlap
        {
            get { return overlap; }
            set
            {
                overlap = value;
                UpdateTileLayout();
            }
        }

        /// <summary>
        /// Whether each scene is written to a file of its own.
        /// </summary>
        public bool SplitScenesInSeparateFiles { get; set; }

        /// <summary>
        /// The order the tiles are visited in.
        /// </summary>
        public TilesScanMode ScanMode { get; set; }

        /// <summary>
        /// How the tiles cover the tile regions.
        /// </summary>
        public TilesCoveringMode TileRegionCoveringMode { get; set; }

        /// <summary>
        /// Where the tile grids of the tile regions are anchored.
        /// </summary>
        public TilesAnchorMode TileRegionAnchorMode { get; set; }

        /// <summary>
        /// Whether the tiles are stitched while they are acquired.
        /// </summary>
        public bool IsOnlineStitchingEnabled { get; set; }

        /// <summary>
        /// The channel that online stitching works on.
        /// </summary>
        public OnlineStitchingParameter OnlineStitchingParameter { get; private set; }

        /// <summary>
        /// Whether an image pyramid is built while the tiles are acquired.
        /// </summary>
        public bool IsOnlinePyramidEnabled { get; set; }

        /// <summary>
        /// Whether the stage moves continually along a tile row (at <see cref="StageContinualSpeed"/>).
        /// </summary>
        public bool UseStageContinualSpeed { get; set; }

        /// <summary>
        /// The continual stage speed, relative (0 .. 1) to the stage's range; 0 is off.
        /// </summary>
        public double StageContinualSpeed { get; set; }

        /// <summary>
        /// Whether support points that stray from the focus surface are dropped, how many
        /// neighbours the check takes in and at how many standard deviations a point strays; set
        /// from the acquisition options by <see cref="UpdateFocusSurfacePropertiesFromOptions"/>.
        /// </summary>
        public bool IsFocusSurfaceOutlierRemovingEnabled { get; set; }

        public int FocusSurfaceOutlierExpansionDegree { get; set; }

        /// <summary>
        /// The polynomial degree of the local focus surfaces: a plane through each region's support points.
        /// </summary>
        public int LocalInterpolationExpansionDegree { get; set; } = 1;

        /// <summary>
        /// The polynomial degree of the global focus surface through all support points.
        /// </summary>
        public int GlobalInterpolationExpansionDegree { get; set; } = 1;

        /// <summary>
        /// The stage area that tile regions may be scanned in; Rect.Empty allows all.
        /// </summary>
        public Rect TileRegionAllowedScanArea { get; set; } = Rect.Empty;

        /// <summary>
        /// Whether the tiles are visited in the order of the shortest travel.
        /// </summary>
        public bool IsOptimizedTravelMovement { get; set; }

        public double FocusSurfaceOutlierThresholdSigma { get; set; }

        /// <summary>
        /// Takes the focus surface outlier settings from the acquisition options.
        /// </summary>
        public void UpdateFocusSurfacePropertiesFromOptions()
        {
            IsFocusSurfaceOutlierRemovingEnabled = AcquisitionOptions.IsFocusSurfaceOutlierRemovingEnabled;
            FocusSurfaceOutlierExpansionDegree = AcquisitionOptions.FocusSurfaceOutlierExpansionDegree;
            FocusSurfaceOutlierThresholdSigma = AcquisitionOptions.FocusSurfaceOutlierThresholdSigma;
        }

        /// <summary>
        /// True when more than one region (tile region or single tile region) is acquired.
        /// </summary>
        public bool HasMultipleScenes()
        {
            return TileRegions.Count(r => r.IsUsedForAcquisition) + SingleTileRegions.Count(r => r.IsUsedForAcquisition) > 1;
        }

        /// <summary>
        /// The tile region with the given id, or null.
        /// </summary>
        public TileRegion FindTileRegionWithId(long id)
        {
            return TileRegions.FirstOrDefault(r => r.Id == id);
        }

        /// <summary>
        /// True when there is at least one point for the global focus surface.
        /// </summary>
        public bool HasSurfaceInterpolation()
        {
            return GetGlobalSupportPoints().Any();
        }

        /// <summary>
        /// The Z of the global focus surface at <paramref name="point"/> (0 when there are no
        /// support points).
        /// </summary>
        public double GetZPositionFromSurface(Point point)
        {
            FocusSurface surface = FocusSurface.Fit(GetGlobalSupportPoints());
            return surface != null ? surface.GetZ(point) : 0;
        }

        /// <summary>
        /// Lays out the stage positions of the tiles of every tile region, one group a region in
        /// the order of <see cref="TileRegions"/>. Each position is the tile centre less the tile
        /// dimension's centre offset, so that the image centre falls on the tile centre.
        /// </summary>
        public TilePositionGroups CalculateTilePositions(FocusSurfaceOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }

            UpdateTileLayout();
            FocusSurface globalSurface = options.SurfaceMode == FocusSurfaceMode.GlobalSurface ? FocusSurface.Fit(GetGlobalSupportPoints()) : null;

            var groups = new TilePositionGroups();
            foreach (TileRegion region in TileRegions)
            {
                FocusSurface localSurface = options.SurfaceMode == FocusSurfaceMode.LocalSurface || (options.PreferLocalOptions && options.SurfaceMode == FocusSurfaceMode.GlobalSurface) ? FocusSurface.Fit(region.SupportPoints) : null;
                double regionZ = GetConstantZ(region, options);
                var regionInfo = new TileRegionInfo(region.Id, region.Name, region.ScanIndex);
                var positions = new TilePositionCollection();
                int scanIndex = 0;
                foreach (IList<Tile> row in region.TileRows)
                {
                    foreach (Tile tile in row)
                    {
                        var center = new Point(tile.X, tile.Y);
                        double z = regionZ;
                        if (globalSurface != null && !(options.PreferLocalOptions && localSurface != null))
                        {
                            z = globalSurface.GetZ(center);
                        }
                        else if (localSurface != null)
                        {
                            z = localSurface.GetZ(center);
                        }

                        positions.Add(new TilePosition(tile.X - tileDimension.CenterOffsetX, tile.Y - tileDimension.CenterOffsetY, z, ++scanIndex, TilePositionModes.Default, regionInfo));
                    }
                }

                groups.PositionGroups.Add(positions);
            }

            return groups;
        }

        public void LoadFromXml(IXStorage st)
        {
            Name = st.GetElementValue("Name", string.Empty);
            overlap = st.GetElementValue("Overlap", DefaultOverlap);
            SplitScenesInSeparateFiles = st.GetElementValue("SplitScenesInSeparateFiles", false);
            ScanMode = ParseEnum(st.GetElementValue("ScanMode", string.Empty), TilesScanMode.Meander);
            TileRegionCoveringMode = ParseEnum(st.GetElementValue("TileRegionCoveringMode", string.Empty), TilesCoveringMode.CompleteCovering);
            TileRegionAnchorMode = ParseEnum(st.GetElementValue("TileRegionAnchorMode", string.Empty), TilesAnchorMode.TopLeft);
            IsOnlineStitchingEnabled = st.GetElementValue("IsOnlineStitchingEnabled", false);
            IsOnlinePyramidEnabled = st.GetElementValue("IsOnlinePyramidEnabled", false);
            UseStageContinualSpeed = st.GetElementValue("UseStageContinualSpeed", false);
            StageContinualSpeed = st.GetElementValue("StageContinualSpeed", 0.0);
            LocalInterpolationExpansionDegree = st.GetElementValue("LocalInterpolationExpansionDegree", 1);
            GlobalInterpolationExpansionDegree = st.GetElementValue("GlobalInterpolationExpansionDegree", 1);
            IsOptimizedTravelMovement = st.GetElementValue("IsOptimizedTravelMovement", false);
            TileRegionAllowedScanArea = st.HasElement("TileRegionAllowedScanArea") ? Rect.Parse(st.GetElementValue("TileRegionAllowedScanArea", string.Empty)) : Rect.Empty;
            OnlineStitchingParameter = new OnlineStitchingParameter();
            if (st.HasElement("OnlineStitchingParameter"))
            {
                st.LoadElementData("OnlineStitchingParameter", OnlineStitchingParameter);
            }

            TileRegions.Clear();
            IXStorage regions = st.GetElement("TileRegions");
            if (regions != null)
            {
                foreach (IXStorage element in regions.GetElements("TileRegion"))
                {
                    var region = new TileRegion();
                    region.LoadFromXml(element);
                    TileRegions.Add(region);
                }
            }

            SingleTileRegions.Clear();
            IXStorage singleRegions = st.GetElement("SingleTileRegions");
            if (singleRegions != null)
            {
                foreach (IXStorage element in singleRegions.GetElements("SingleTileRegion"))
                {
                    var region = new SingleTileRegion();
                    region.LoadFromXml(element);
                    SingleTileRegions.Add(region);
                }
            }

            SingleTileRegionArrays.Clear();
            IXStorage arrays = st.GetElement("SingleTileRegionArrays");
            if (arrays != null)
            {
                foreach (IXStorage element in arrays.GetElements("SingleTileRegionArray"))
                {
                    var array = new SingleTileRegionArray();
                    array.LoadFromXml(element);
                    SingleTileRegionArrays.Add(array);
                }
            }

            UpdateTileLayout();
        }

        public void SaveToXml(IXStorage st)
        {
            st.SetElementValue("Name", Name);
            st.SetElementValue("Overlap", Overlap);
            st.SetElementValue("SplitScenesInSeparateFiles", SplitScenesInSeparateFiles);
            st.SetElementValue("ScanMode", ScanMode.ToString());
            st.SetElementValue("TileRegionCoveringMode", TileRegionCoveringMode.ToString());
            st.SetElementValue("TileRegionAnchorMode", TileRegionAnchorMode.ToString());
            st.SetElementValue("IsOnlineStitchingEnabled", IsOnlineStitchingEnabled);
            st.SetElementValue("IsOnlinePyramidEnabled", IsOnlinePyramidEnabled);
            st.SetElementValue("UseStageContinualSpeed", UseStageContinualSpeed);
            st.SetElementValue("StageContinualSpeed", StageContinualSpeed);
            st.SetElementValue("LocalInterpolationExpansionDegree", LocalInterpolationExpansionDegree);
            st.SetElementValue("GlobalInterpolationExpansionDegree", GlobalInterpolationExpansionDegree);
            st.SetElementValue("IsOptimizedTravelMovement", IsOptimizedTravelMovement);
            st.SetElementValue("TileRegionAllowedScanArea", TileRegionAllowedScanArea.ToString(CultureInfo.InvariantCulture));
            st.SaveElementData("OnlineStitchingParameter", OnlineStitchingParameter);

            IXStorage regions = st.AddElement("TileRegions");
            foreach (TileRegion region in TileRegions)
            {
                regions.SaveAddElementData("TileRegion", region);
            }

            IXStorage singleRegions = st.AddElement("SingleTileRegions");
            foreach (SingleTileRegion region in SingleTileRegions)
            {
                singleRegions.SaveAddElementData("SingleTileRegion", region);
            }

            IXStorage arrays = st.AddElement("SingleTileRegionArrays");
            foreach (SingleTileRegionArray array in SingleTileRegionArrays)
            {
                arrays.SaveAddElementData("SingleTileRegionArray", array);
            }
        }

        private static T ParseEnum<T>(string text, T fallback) where T : struct
        {
            T value;
            return Enum.TryParse(text, out value) ? value : fallback;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "SampleHolder '{0}' ({1} tile regions, {2} single tile regions, tile {3}, overlap {4})",
                Name, TileRegions.Count, SingleTileRegions.Count, tileDimension, overlap);
        }

        /// <summary>
        /// Whether the focus goes to its load position while the stage moves from one shape of the holder to the next.
        /// </summary>
        public bool MoveToLoadPositionBetweenShapes { get; set; }

        /// <summary>
        /// Whether moving between the regions needs the focus at its load position first.
        /// </summary>
        public bool IsMoveToLoadPositionRequired
        {
            get { return MoveToLoadPositionBetweenShapes; }
        }

        /// <summary>
        /// The positioned regions whose focus Z the surface mode is built from, in scan order (rows from the top, each
        /// from the left): the support points of the regions used for acquisition and the single tile regions for a
        /// global surface, the regions' support points for local surfaces, the regions themselves for one Z per
        /// region; none for the other modes.
        /// </summary>
        public IList<IPositionedRegion> CalculateSortedSupportPoints(FocusSurfaceMode surfaceMode)
        {
            return CalculateSortedSupportPoints(surfaceMode, false, false);
        }

        /// <summary>
        /// As above; with includeUnusedRegions the regions not used for acquisition count too, and with meander every
        /// second row (points of equal Y) runs from the right, so that the stage goes the shortest way through them.
        /// A focus map and the support points in use are the regions' support points.
        /// </summary>
        public IList<IPositionedRegion> CalculateSortedSupportPoints(FocusSurfaceMode surfaceMode, bool includeUnusedRegions, bool meander)
        {
            IEnumerable<TileRegion> tileRegions = TileRegions.Where(r => includeUnusedRegions || r.IsUsedForAcquisition);
            IEnumerable<SingleTileRegion> singleTileRegions = SingleTileRegions.Where(r => includeUnusedRegions || r.IsUsedForAcquisition);
            IEnumerable<IPositionedRegion> regions;
            switch (surfaceMode)
            {
                case FocusSurfaceMode.GlobalSurface:
                    regions = tileRegions.SelectMany(r => r.SupportPoints).Cast<IPositionedRegion>().Concat(singleTileRegions);
                    break;
                case FocusSurfaceMode.LocalSurface:
                case FocusSurfaceMode.FocusMap:
                case FocusSurfaceMode.SupportPointsUsed:
                    regions = tileRegions.SelectMany(r => r.SupportPoints);
                    break;
                case FocusSurfaceMode.PerRegionZConstant:
                    regions = tileRegions.Cast<IPositionedRegion>().Concat(singleTileRegions);
                    break;
                default:
                    regions = Enumerable.Empty<IPositionedRegion>();
                    break;
            }

            List<IPositionedRegion> sorted = new List<IPositionedRegion>();
            bool reverse = false;
            foreach (var row in regions.GroupBy(r => r.CenterPosition.Y).OrderBy(g => g.Key))
            {
                sorted.AddRange(reverse ? row.OrderByDescending(r => r.CenterPosition.X) : row.OrderBy(r => r.CenterPosition.X));
                reverse = meander && !reverse;
            }

            return sorted;
        }

        /// <summary>
        /// Writes one scene for each region used for acquisition (the tile regions, then the single tile regions)
        /// into the S dimension of the image metadata: its index, name, region id, centre and, for a tile region,
        /// its contour size.
        /// </summary>
        public void FillScenesDimensionMetadata(Zenlelio.Micro.Metadata.DimensionsSMetadata scenesMetadata)
        {
            int index = 0;
            foreach (TileRegion region in TileRegions.Where(r => r.IsUsedForAcquisition))
            {
                Zenlelio.Micro.Metadata.DimensionSceneMetadata scene = scenesMetadata.Scenes.Open(index++);
                scene.Name = region.Name;
                scene.RegionId = region.Id;
                scene.CenterPosition = region.CenterPosition;
                scene.ContourSize = region.ContourSize;
            }

            foreach (SingleTileRegion region in SingleTileRegions.Where(r => r.IsUsedForAcquisition))
            {
                Zenlelio.Micro.Metadata.DimensionSceneMetadata scene = scenesMetadata.Scenes.Open(index++);
                scene.Name = region.Name;
                scene.RegionId = region.Id;
                scene.CenterPosition = region.CenterPosition;
            }
        }

        private IEnumerable<SupportPoint> GetGlobalSupportPoints()
        {
            return TileRegions.Where(r => r.IsUsedForAcquisition).SelectMany(r => r.SupportPoints)
                .Concat(SingleTileRegions.Where(r => r.IsUsedForAcquisition).Select(r => new SupportPoint(r.X, r.Y, r.Z)));
        }

        /// <summary>
        /// The Z of a region without a surface: its own Z, or for a constant-Z mode that does not
        /// use the fixed Z the mean Z of its support points.
        /// </summary>
        private static double GetConstantZ(TileRegion region, FocusSurfaceOptions options)
        {
            bool constantMode = options.SurfaceMode == FocusSurfaceMode.ZConstant || options.SurfaceMode == FocusSurfaceMode.PerRegionZConstant;
            if (constantMode && !options.UseFixedZPosition && region.SupportPoints.Count > 0)
            {
                return region.SupportPoints.Average(p => p.Z);
            }

            return region.Z;
        }

        private void OnTileRegionsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (TileRegion region in e.NewItems)
                {
                    region.SetTileLayout(tileDimension, overlap);
                }
            }
        }

        private void UpdateTileLayout()
        {
            foreach (TileRegion region in TileRegions)
            {
                region.SetTileLayout(tileDimension, overlap);
            }
        }
    }
}
