/*
 * Covers a RegionsData round trip through XStorage text, and the tiles a SampleHolder derives from
 * its tile dimension, overlap and support points. Region builds a rectangular TileRegion with no
 * polygon points.
 */
using System.Linq;
using System.Windows;
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Acquisition.Processing;
using Zenlelio.Micro.LM.AcquisitionEngine;

namespace Tests.Tiles
{
    /// <summary>
    /// The regions of a tiles experiment: stored with the experiment, and laid out as tiles from
    /// the tile dimension and overlap of the sample holder.
    /// </summary>
    public class TileRegionsTests
    {
        private static TileRegion Region(double x, double y, double width, double height)
        {
            var region = new TileRegion();
            // Null points give a plain rectangle from the bounds.
            region.SetFullGeometry(new Rect(x, y, width, height), null);
            return region;
        }

        [Fact]
        public void TheEngineSplitsScenesOnlyWhenTheStoredHolderAsksForItAndHasSeveralRegions()
        {
            var setup = new RegionsData();
            setup.SampleHolder.SplitScenesInSeparateFiles = true;
            setup.SampleHolder.TileRegions.Add(Region(0, 0, 1000, 500));
            setup.SampleHolder.SingleTileRegions.Add(new SingleTileRegion { X = 5000, Y = 200, Z = 12 });
            var st = new XStorage("RegionsSetup");
            setup.SaveToXml(st);

            var loaded = new RegionsData();
            // Parsing the saved Xml text reloads the setup the way it would be read from a file.
            loaded.LoadFromXml(XStorage.Parse(st.Xml));

            // True here: the saved flag is set and two regions are in use, one tile region and one
            // single tile region.
            Assert.True(loaded.SplitScenes);
            // Centre X 500 is 0 plus half the width of 1000.
            Assert.Equal(500, loaded.SampleHolder.TileRegions.Single().CenterPosition.X);
            Assert.Equal(12, loaded.SampleHolder.SingleTileRegions.Single().Z);

            // With the single region left out of acquisition, one region remains, so SplitScenes
            // reads false after reload although the flag was saved as set.
            loaded.SampleHolder.SingleTileRegions[0].IsUsedForAcquisition = false;
            var st2 = new XStorage("RegionsSetup");
            loaded.SaveToXml(st2);
            var reloaded = new RegionsData();
            reloaded.LoadFromXml(XStorage.Parse(st2.Xml));
            Assert.False(reloaded.SplitScenes);
        }

        [Fact]
        public void ARegionIsCoveredByOverlappingTilesCentredOnIt()
        {
            var holder = new SampleHolder { Overlap = 0.1, TileDimension = new TileDimension(400, 300) };
            holder.TileRegions.Add(Region(0, 0, 1000, 500));

            var info = new TileRegionInfoOnTileRegion(holder.TileRegions[0]);

            // Steps of 360 and 270: three columns reach 1120 >= 1000, two rows 570 >= 500.
            Assert.Equal(3, info.ColumnCount);
            Assert.Equal(2, info.RowCount);
            Tile[] tiles = info.EnumTiles().ToArray();
            Assert.Equal(6, tiles.Length);
            // The grid of 1120 by 570 is centred on the region centre (500, 250). The first column
            // lies at 500 − 360 = 140 and the first row at 250 − 135 = 115. tiles[5] is in the
            // third column at 500 + 360 = 860.
            Assert.Equal(140, tiles[0].X, 6);
            Assert.Equal(115, tiles[0].Y, 6);
            Assert.Equal(860, tiles[5].X, 6);
        }

        [Fact]
        public void TilePositionsTakeTheirZFromTheRegionsSupportPointsOnALocalSurface()
        {
            var holder = new SampleHolder { Overlap = 0, TileDimension = new TileDimension(100, 100, 10, 0) };
            TileRegion region = Region(0, 0, 300, 100);
            region.Z = 7;
            // The three points lie on the plane z = x / 10: 0 at x 0, 30 at x 300, and 0 again at
            // y 100.
            region.SupportPoints.Add(new SupportPoint(0, 0, 0));
            region.SupportPoints.Add(new SupportPoint(300, 0, 30));
            region.SupportPoints.Add(new SupportPoint(0, 100, 0));
            holder.TileRegions.Add(region);

            TilePositionCollection local = holder.CalculateTilePositions(new FocusSurfaceOptions { SurfaceMode = FocusSurfaceMode.LocalSurface }).PositionGroups.Single();
            // Default options leave every position at the region's own Z of 7.
            TilePositionCollection none = holder.CalculateTilePositions(new FocusSurfaceOptions()).PositionGroups.Single();

            // Tile centres 50, 150, 250; the stage goes 10 to the left of each for the image offset.
            Assert.Equal(new[] { 40.0, 140.0, 240.0 }, local.Select(p => p.X));
            // The local surface is taken at the tile centres 50, 150 and 250, giving 5, 15 and 25.
            // Rounding absorbs floating error from the plane fit.
            Assert.Equal(new[] { 5.0, 15.0, 25.0 }, local.Select(p => System.Math.Round(p.Z, 6)));
            Assert.All(none, p => Assert.Equal(7, p.Z));
            // Each position keeps the info of the region it came from.
            Assert.Equal(region.Id, local[0].RegionInfo.Id);
        }
    }
}
