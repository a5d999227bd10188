/*
 * Translates fill patterns and line-end markers in both directions between the Zipl numeric codes
 * and the Zenlelio.Micro.Graphics enums, with no state shared between calls. Each method is a
 * switch that falls back to a default for anything it does not list. Fill styles pair one-to-one,
 * so they survive a write followed by a read. Markers do not: writing folds several ending styles
 * onto one code, and reading that code gives back a single style.
 */
namespace CyriTix.Codecs
{
    internal static class ZiplGraphicsMapper
    {
        /// <summary>
        /// Codes run 0 to 7, so an uninitialised value of this enum is Solid, not None.
        /// </summary>
        internal enum ZiplFillStyle
        {
            Solid = 0,
            None = 1,
            Horizontal = 2,
            Vertical = 3,
            ForwardDiagonal = 4,
            BackwardDiagonal = 5,
            Cross = 6,
            DiagCross = 7
        }

        /// <summary>
        /// The codes are not contiguous (0, 5, 6, 8); an integer such as 7 cast to this type is
        /// unnamed and is read back as Flat.
        /// </summary>
        internal enum ZiplMarkerType
        {
            None = 0,
            OpenArrow = 5,
            Bar = 6,
            ClosedArrow = 8
        }

        /// <summary>
        /// The diagonals are named differently on each side: ForwardDiagonal pairs with
        /// DownwardsDiagonal and BackwardDiagonal with UpwardsDiagonal, and the reverse method uses
        /// the same pairing.
        /// </summary>
        internal static Zenlelio.Micro.Graphics.FillStyle FillStyleFromZiplFillStyle(ZiplFillStyle zviFillStyle)
        {
            switch (zviFillStyle)
            {
                case ZiplFillStyle.Solid:
                    return Zenlelio.Micro.Graphics.FillStyle.Solid;

                case ZiplFillStyle.None:
                    return Zenlelio.Micro.Graphics.FillStyle.None;

                case ZiplFillStyle.Horizontal:
                    return Zenlelio.Micro.Graphics.FillStyle.HorizontalLine;

                case ZiplFillStyle.Vertical:
                    return Zenlelio.Micro.Graphics.FillStyle.VerticalLine;

                case ZiplFillStyle.ForwardDiagonal:
                    return Zenlelio.Micro.Graphics.FillStyle.DownwardsDiagonal;

                case ZiplFillStyle.BackwardDiagonal:
                    return Zenlelio.Micro.Graphics.FillStyle.UpwardsDiagonal;

                case ZiplFillStyle.Cross:
                    return Zenlelio.Micro.Graphics.FillStyle.Cross;

                case ZiplFillStyle.DiagCross:
                    return Zenlelio.Micro.Graphics.FillStyle.DiagonalCross;
            }

            // Any unlisted or out-of-range code comes back as None.
            return Zenlelio.Micro.Graphics.FillStyle.None;
        }

        /// <summary>
        /// This is the inverse of FillStyleFromZiplFillStyle, with the same eight pairs.
        /// </summary>
        internal static ZiplFillStyle ZiFillStyleFromFillStyle(Zenlelio.Micro.Graphics.FillStyle fillStyle)
        {
            switch (fillStyle)
            {
                case Zenlelio.Micro.Graphics.FillStyle.Solid:
                    return ZiplFillStyle.Solid;

                case Zenlelio.Micro.Graphics.FillStyle.None:
                    return ZiplFillStyle.None;

                case Zenlelio.Micro.Graphics.FillStyle.HorizontalLine:
                    return ZiplFillStyle.Horizontal;

                case Zenlelio.Micro.Graphics.FillStyle.VerticalLine:
                    return ZiplFillStyle.Vertical;

                case Zenlelio.Micro.Graphics.FillStyle.DownwardsDiagonal:
                    return ZiplFillStyle.ForwardDiagonal;

                case Zenlelio.Micro.Graphics.FillStyle.UpwardsDiagonal:
                    return ZiplFillStyle.BackwardDiagonal;

                case Zenlelio.Micro.Graphics.FillStyle.Cross:
                    return ZiplFillStyle.Cross;

                case Zenlelio.Micro.Graphics.FillStyle.DiagonalCross:
                    return ZiplFillStyle.DiagCross;
            }

            // A round trip keeps the eight listed pairs unchanged; every other fill style is
            // written as None.
            return ZiplFillStyle.None;
        }

        /// <summary>
        /// Marker code 0 (None) is read as Flat, so there is no marker code that reads back as
        /// Round.
        /// </summary>
        internal static Zenlelio.Micro.Graphics.LineEndingsStyle LineEndingsStyleFromZiplMarkerType(ZiplMarkerType markerType)
        {
            switch (markerType)
            {
                case ZiplMarkerType.None:
                    return Zenlelio.Micro.Graphics.LineEndingsStyle.Flat;

                case ZiplMarkerType.OpenArrow:
                    return Zenlelio.Micro.Graphics.LineEndingsStyle.OpenArrow;

                case ZiplMarkerType.Bar:
                    return Zenlelio.Micro.Graphics.LineEndingsStyle.SmallBar;

                case ZiplMarkerType.ClosedArrow:
                    return Zenlelio.Micro.Graphics.LineEndingsStyle.ClosedArrow;

            }
            // Unnamed codes, for example a cast 7, fall through to Flat, the same result as None.
            return Zenlelio.Micro.Graphics.LineEndingsStyle.Flat;
        }

        /// <summary>
        /// Several ending styles share one code, so they change on a round trip: Round is written
        /// as None and read back as Flat, and LargeBar is written as Bar and read back as SmallBar.
        /// </summary>
        internal static ZiplMarkerType ZiplMarkerTypeFromLineEndingsStyle(Zenlelio.Micro.Graphics.LineEndingsStyle endingStyle)
        {
            switch (endingStyle)
            {
                case Zenlelio.Micro.Graphics.LineEndingsStyle.Flat:
                case Zenlelio.Micro.Graphics.LineEndingsStyle.Round:
                    return ZiplMarkerType.None;

                case Zenlelio.Micro.Graphics.LineEndingsStyle.SmallBar:
                case Zenlelio.Micro.Graphics.LineEndingsStyle.LargeBar:
                    return ZiplMarkerType.Bar;

                case Zenlelio.Micro.Graphics.LineEndingsStyle.OpenArrow:
                    return ZiplMarkerType.OpenArrow;

                case Zenlelio.Micro.Graphics.LineEndingsStyle.ClosedArrow:
                    return ZiplMarkerType.ClosedArrow;

                // OpenReverseArrow has no marker code, so it is written as None and read back as
                // Flat.
                case Zenlelio.Micro.Graphics.LineEndingsStyle.OpenReverseArrow:
                    return ZiplMarkerType.None;
            }

            // Any ending style not listed above is also written as None.
            return ZiplMarkerType.None;
        }
    }
}
