/*
 * Holds a chord's start and end positions plus one int code that packs a tile index from bit 20
 * upward with a region ID read from the low 17 bits.
 */
using System;

namespace Zenlelio.Micro.Analyzing.Processing
{
    [System.Diagnostics.DebuggerDisplay("{GetDebugText()}")]
    struct BorderChord
    {
        public int Start;
        public int End;

        private int code;
        public int Code { get => code; set => code = value; }
        public int TileIndex => (code >> 20);
        public int ID => 0x0001ffff & code;

        /// <summary>
        /// Example: tile 3 and region 5 give (3 &lt;&lt; 20) | 5 = 3145733, which reads back as ID
        /// 5 and TileIndex 3.
        /// </summary>
        public static int MakeID(int tileIndex, int regionID) => (tileIndex << 20) | regionID;
        public static int GetID(int code) => 0x0001ffff & code;
        public static int GetTileIndex(int code) => (code >> 20);

        public void SetID(int tileIndex, int regionID)
        {
            code = MakeID(tileIndex, regionID);
        }

        public void SetEnd(int end)
        {
            this.End = end;
        }


        private string GetDebugText()
        {
            return System.String.Format("Tile: {0}({1}): ({2} - {3})", ID, TileIndex, Start, End);
        }

    }
}
