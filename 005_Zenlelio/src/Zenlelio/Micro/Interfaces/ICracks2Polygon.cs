/*
 * Fills a caller-owned point array of pointsCnt slots from cracksCount crack values, scaled and
 * offset; pointsUsed reports how many were written.
 */
using System.Windows;

namespace Zenlelio.Micro.Interfaces
{
    public interface ICracks2Polygon
    {
        bool CrackToPolygon(ushort[] cracks, int  cracksCount, Point start, double bitmapPixelWidthScale, double bitmapPixelHeightScale, double offsetX, double offsetY, System.Drawing.Point[] points, int pointsCnt, ref  int pointsUsed) ;
    }
}
