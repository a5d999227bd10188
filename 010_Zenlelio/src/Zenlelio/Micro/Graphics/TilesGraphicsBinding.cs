using System.Windows;
using Zenlelio.Micro.Acquisition;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Keeps tile regions and arrays and the graphics that draw them in step: a region that has an
    /// outline places its graphic; a region without one (just drawn) takes the graphic's.
    /// </summary>
    internal static class TilesGraphicsBinding
    {
        public static void Attach(GraphicElement graphics, TileRegion tileRegion)
        {
            if (tileRegion.ContourSize.Width > 0 && tileRegion.ContourSize.Height > 0)
            {
                var polygon = graphics as PolygonGraphics;
                if (polygon != null && tileRegion.PolygonPoints.Count > 2)
                {
                    polygon.Points.Clear();
                    foreach (Point point in tileRegion.PolygonPoints)
                    {
                        polygon.Points.Add(point);
                    }
                }
                else
                {
                    graphics.AdjustElementToNewBounds(new Rect(tileRegion.GetTopLeftPosition(), tileRegion.ContourSize));
                }
            }
            else
            {
                Update(graphics, tileRegion);
            }
        }

        public static void Update(GraphicElement graphics, TileRegion tileRegion)
        {
            Rect bounds = graphics.Bounds;
            if (!bounds.IsEmpty)
            {
                tileRegion.SetFullGeometry(bounds, graphics is PolygonGraphics ? graphics.GetPoints() : null);
            }
        }

        public static void Attach(GraphicElement graphics, SingleTileRegionArray array, SingleTileRegionArrayCreationInfo creationInfo)
        {
            if (array.Width > 0 && array.Height > 0)
            {
                graphics.AdjustElementToNewBounds(array.CenterX - (array.Width * 0.5), array.CenterY - (array.Height * 0.5), array.Width, array.Height);
            }
            else
            {
                Update(graphics, array);
            }

            if (creationInfo != null && array.SingleTileRegions.Count == 0)
            {
                array.DistributeSingleTileRegions(creationInfo.DistributionInfo, creationInfo.TileDimension, creationInfo.Z);
            }
        }

        public static void Update(GraphicElement graphics, SingleTileRegionArray array)
        {
            Rect bounds = graphics.Bounds;
            if (!bounds.IsEmpty)
            {
                array.CenterX = bounds.X + (bounds.Width * 0.5);
                array.CenterY = bounds.Y + (bounds.Height * 0.5);
                array.Width = bounds.Width;
                array.Height = bounds.Height;
            }
        }
    }
}
