/*
 * Exercises the sample holder model behind the tiles setup. It covers placing a region by its
 * anchor point, testing whether stage points fall inside ellipse and polygon outlines, and sizing
 * a region through Columns. It also checks the events a SampleHolder raises for arrays it holds,
 * and finding regions and support points again from generated PositionedRegionInfo. Its last test
 * covers a SampleHolderTemplate's default 96-well grid: layout, naming, anchoring, re-layout and
 * an XStorage round trip.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Acquisition;

namespace Tests.Tiles
{
    /// <summary>
    /// What the tiles setup asks of its sample holder model: the anchor point a region is placed
    /// by, whether a stage position lies inside a region, the tile count set through columns, the
    /// events the overlay follows for position arrays, and finding a region again from the info the
    /// autofocus service sends back.
    /// </summary>
    public class TilesSetupModelTests
    {
        [Fact]
        public void PlacingARegionByItsAnchorMovesItsCentreAndCorners()
        {
            var region = new TileRegion { ContourType = TilesContourType.Polygon };
            // A triangle in bounds (0, 0, 200, 100), so the centre starts at (100, 50).
            region.SetFullGeometry(new Rect(0, 0, 200, 100), new[] { new Point(0, 0), new Point(200, 0), new Point(100, 100) });

            region.AnchorMode = TilesAnchorMode.TopLeft;
            region.SetAnchorPosition(new Point(1000, 500));
            // TopLeft puts the bounds' corner at (1000, 500). That shifts everything by (1000,
            // 500): centre (100, 50) to (1100, 550), point (200, 0) to (1200, 500).
            Assert.Equal(new Point(1100, 550), region.CenterPosition);
            Assert.Equal(new Point(1200, 500), region.PolygonPoints[1]);

            // Anchored at the centre, the same call puts the centre itself there.
            region.AnchorMode = TilesAnchorMode.PointsContour;
            Assert.Equal(1100, region.GetAnchorPositionX());
            // Only Y changes; X stays at the 1100 just read.
            region.SetAnchorPositionY(0);
            Assert.Equal(new Point(1100, 0), region.CenterPosition);
        }

        [Fact]
        public void AStagePositionIsInsideARegionOnlyWithinItsOutline()
        {
            var ellipse = new TileRegion { ContourType = TilesContourType.Ellipse };
            ellipse.SetFullGeometry(new Rect(0, 0, 200, 100), null);
            Assert.True(ellipse.IntersectsContour(100, 50));
            // The ellipse has centre (100, 50) and semi-axes 100 and 50. For (195, 50): (95/100)²
            // = 0.9025 ≤ 1, so inside. For (5, 5) below: 0.9025 + (45/50)² = 1.7125, so outside.
            Assert.True(ellipse.IntersectsContour(195, 50));
            // The corner of the bounds lies outside the ellipse.
            Assert.False(ellipse.IntersectsContour(5, 5));

            var triangle = new TileRegion { ContourType = TilesContourType.Polygon };
            triangle.SetFullGeometry(new Rect(0, 0, 200, 100), new[] { new Point(0, 0), new Point(200, 0), new Point(100, 100) });
            // At y 40 the triangle spans x 40 to 160, so x 100 is inside.
            Assert.True(triangle.IntersectsContour(100, 40));
            // At y 80 it spans only x 80 to 120, so x 20 is outside.
            Assert.False(triangle.IntersectsContour(20, 80));
        }

        [Fact]
        public void SettingColumnsSizesTheRegionToThatManyTiles()
        {
            var holder = new SampleHolder { Overlap = 0.1, TileDimension = new TileDimension(400, 300) };
            var region = new TileRegion();
            region.SetFullGeometry(new Rect(0, 0, 400, 300), null);
            holder.TileRegions.Add(region);
            var changed = new List<string>();
            region.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            region.Columns = 3;

            // Three tiles of 400 overlapping by 40 reach 1120.
            Assert.Equal(1120, region.ContourSize.Width, 6);
            Assert.Equal(3, region.Columns);
            // The height of 300 holds one row of 300, so three columns give three tiles. The
            // holder's count follows its only region.
            Assert.Equal(3, region.TilesCount);
            Assert.Contains("TilesCount", changed);
            Assert.Equal(3, holder.TilesCount);
        }

        [Fact]
        public void TheHolderAnnouncesAnArrayFilledOnceAndItsPositionsRemoved()
        {
            var holder = new SampleHolder();
            var array = new SingleTileRegionArray { CenterX = 0, CenterY = 0, Width = 2000, Height = 2000 };
            holder.SingleTileRegionArrays.Add(array);
            var filled = new List<SingleTileRegionArray>();
            var emptied = new List<SingleTileRegionArray>();
            holder.SingleTileRegionArrayFilled += (s, e) => filled.Add(e.Array);
            holder.SingleTileRegionArrayItemsRemoved += (s, e) => emptied.Add(e.Array);

            // Filling with four positions raises SingleTileRegionArrayFilled once for this array.
            array.DistributeSingleTileRegions(new SingleTileRegionArrayDistributionInfo { Count = 4 }, new TileDimension(100, 100), 7);

            Assert.Equal(new[] { array }, filled);
            Assert.Equal(4, array.SingleTileRegions.Count);
            // Every distributed position points back to its array.
            Assert.All(array.SingleTileRegions, r => Assert.Same(array, r.ParentArray));
            // The holder counts the array's positions as tiles.
            Assert.Equal(4, holder.TilesCount);

            SingleTileRegion removed = array.SingleTileRegions[0];
            array.SingleTileRegions.Remove(removed);
            // Removing a position from the array clears its ParentArray and raises
            // SingleTileRegionArrayItemsRemoved.
            Assert.Null(removed.ParentArray);
            Assert.Contains(array, emptied);

            // An array taken off the holder is no longer followed.
            holder.SingleTileRegionArrays.Remove(array);
            // Cleared so that only events after the array leaves the holder are counted.
            filled.Clear();
            array.DistributeSingleTileRegions(new SingleTileRegionArrayDistributionInfo { Count = 2 }, new TileDimension(100, 100), 7);
            Assert.Empty(filled);
        }

        [Fact]
        public void ARegionIsFoundAgainFromTheInfoSentForIt()
        {
            var holder = new SampleHolder();
            var region = new TileRegion();
            region.SetFullGeometry(new Rect(0, 0, 400, 300), null);
            // The support point carries TemplateShapeId "A1", which the last lookup reuses.
            region.SupportPoints.Add(new SupportPoint(50, 60, 1) { TemplateShapeId = "A1" });
            holder.TileRegions.Add(region);
            var single = new SingleTileRegion { X = 900, Y = 100 };
            holder.SingleTileRegions.Add(single);

            // The info generated for each kind of positioned item leads back to that same
            // instance.
            Assert.Same(region, TilesHelper.FindPositionedRegionFromInfo(holder, TilesHelper.GeneratePositionedRegionInfo(region)));
            Assert.Same(single, TilesHelper.FindPositionedRegionFromInfo(holder, TilesHelper.GeneratePositionedRegionInfo(single)));
            SupportPoint point = region.SupportPoints[0];
            Assert.Same(point, TilesHelper.FindPositionedRegionFromInfo(holder, TilesHelper.GeneratePositionedRegionInfo(point)));
            // Same id as the support point but a position that matches nothing: the id alone does
            // not find it.
            Assert.Null(TilesHelper.FindPositionedRegionFromInfo(holder, new PositionedRegionInfo { Id = "A1", X = 1, Y = 1 }));
        }

        [Fact]
        public void ARegularPlateIsLaidOutAsANamedGridCentredInItsBounds()
        {
            var template = new SampleHolderTemplate { Category = SampleHolderTemplateCategory.Microplate };
            // The default microplate grid is 8 rows by 12 columns, 96 wells.
            template.SetDefaultShapeValues();

            Assert.Equal(96, template.Shapes.Count);
            SampleHolderShape first = template.Shapes[0];
            SampleHolderShape last = template.Shapes[95];
            Assert.Equal("A1", first.Name);
            Assert.Equal("H12", last.Name);
            // 11 pitches of 9000 plus one well of 6400 make 105400, centred in 127760.
            Assert.Equal(11180 + 3200, first.CenterPosition.X, 6);
            Assert.Equal(127760 - 14380, last.CenterPosition.X, 6);

            // Moving the carrier moves its shapes; changing the grid lays it out anew.
            template.AnchorPoint = new Point(1000, 0);
            // The earlier first centre 14380 moved by the anchor's 1000.
            Assert.Equal(15380, template.Shapes[0].CenterPosition.X, 6);
            template.ShapeColumns = 2;
            // Two columns by eight rows give 16 wells.
            Assert.Equal(16, template.Shapes.Count);
            // A number of 26 gives the two-letter name "AA".
            Assert.Equal("AA", SampleHolderTemplate.ConvertNumberToAlphabetLetters(26));

            // Saved and read back, the carrier keeps its category and grid, and the shapes stay as saved.
            var st = new XStorage("SampleHolderTemplate");
            // Saved after the re-layout, so the stored grid has 2 columns and 16 shapes.
            template.SaveToXml(st);
            var loaded = new SampleHolderTemplate();
            loaded.LoadFromXml(XStorage.Parse(st.Xml));
            Assert.Equal(SampleHolderTemplateCategory.Microplate, loaded.Category);
            Assert.Equal(2, loaded.ShapeColumns);
            Assert.True(loaded.HasRegularShapes);
            Assert.Equal(16, loaded.Shapes.Count);
            // The anchor set above comes back with the loaded template.
            Assert.Equal(new Point(1000, 0), loaded.AnchorPoint);
        }
    }
}
