/*
 * Gives out one shared CCrack2Polygon, but only when a processor-feature check passes. It also
 * steps a point by one unit for a direction code. The static constructor calls
 * InitCracksMovementTable once, before any instance or static member is used. CanRun stores the
 * feature result, so the native query runs at most once while the result stays cached.
 */
using System.Runtime.ExceptionServices;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Native;

partial class CCrack2Polygon: ICracks2Polygon
{
    public static CCrack2Polygon instance = null;
    static CCrack2Polygon()
    {
        InitCracksMovementTable();
    }

    /// <summary>
    /// Returns null whenever CanRun fails, and no instance is ever created in that case. Otherwise
    /// it creates the instance on first use and returns that same object on every later call.
    /// </summary>
    public static CCrack2Polygon GetInstance()
    {
        if (CanRun() == false)
            return null;
        if (instance == null)
        {
            instance = new CCrack2Polygon();
        }
        return instance;
    }

    /// <summary>
    /// Codes 0 to 3 move the point one unit along x or y: 0 is x+1, 1 is y-1, 2 is x-1 and 3 is
    /// y+1. Any other code leaves the point unchanged. For example, (5,5) with code 1 becomes
    /// (5,4).
    /// </summary>
    unsafe static void DoOneCrack(SCHAR_Point* p, byte c)
    {
        switch (c)
        {
            case 0:
                p->x += 1;
                break;
            case 1:
                p->y -= 1;
                break;
            case 2:
                p->x -= 1;
                break;
            case 3:
                p->y += 1;
                break;
        }
    }

    /// <summary>
    /// NativeMethods.ProcessorFeatureState caches the result: 0 means absent, 1 means present, and
    /// any other value means not yet checked.
    /// </summary>
    static bool CanRun()
    {
        bool result;
        if (NativeMethods.ProcessorFeatureState == 0)
        {
            result = false;
        }
        else
        {
            if (NativeMethods.ProcessorFeatureState == 1)
            {
                result = true;
            }
            else
            {
                // The native query runs only in the unchecked state, and its answer is written
                // back so later calls take one of the two branches above.
                if (NativeMethods.IsProcessorFeaturePresent(10U) != 0)
                {
                    NativeMethods.ProcessorFeatureState = 1;
                    result = true;
                }
                else
                {
                    NativeMethods.ProcessorFeatureState = 0;
                    result = false;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Fills the native table with the net movement of the four cracks packed in each byte value (two
    /// bits each, lowest first), so that the polygon routine can step over four cracks at once.
    /// </summary>
    unsafe static void InitCracksMovementTable()
    {
        fixed (SCHAR_Point* table = NativeMethods.CracksMovementTable)
        {
            for (int b = 0; b < 256; b++)
            {
                SCHAR_Point* p = table + b;
                p->x = 0;
                p->y = 0;
                for (int i = 0; i < 4; i++)
                    DoOneCrack(p, (byte)((b >> (i * 2)) & 3));
            }
        }
    }

    /// <summary>
    /// Hands the cracks to the native routine, which writes at most pointsCnt points. False means
    /// they didn't fit: pointsUsed then tells how many are needed.
    /// </summary>
    public unsafe bool CrackToPolygon(ushort[] cracks, int cracksCount, System.Windows.Point start, double bitmapPixelWidthScale, double bitmapPixelHeightScale, double offsetX, double offsetY, System.Drawing.Point[] points, int pointsCnt, ref int pointsUsed)
    {
        ScaleInfo scale;
        scale.ScaleX = bitmapPixelWidthScale;
        scale.ScaleY = bitmapPixelHeightScale;
        scale.OffsetX = offsetX;
        scale.OffsetY = offsetY;
        uint used = (uint)pointsCnt;
        int result;
        fixed (ushort* pCracks = cracks)
        fixed (System.Drawing.Point* pPoints = points)
        {
            result = NativeMethods.Cracks2PolygonWithScaleSkip(pCracks, cracksCount, (_POINTL*)pPoints, &used, (int)start.X, (int)start.Y, &scale);
        }
        pointsUsed = (int)used;
        return result != 0;
    }
}
