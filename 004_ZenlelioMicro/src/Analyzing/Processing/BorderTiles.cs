/*
 * Records, for each tile, which regions reach each of its four edges, turns those edge marks into
 * runs, links overlapping runs of neighbouring tiles into groups, and rebuilds each group into
 * whole regions that are measured and filtered. BorderTile.AddRegion stores a region and walks its
 * packed crack contour, writing a code made from tile index and region ID into the east, north,
 * west or south border line wherever the walk lands on the tile edge. BorderChords turns each line
 * into runs, and BorderTiles.ConnectTileRegions pairs facing edges, sorts and joins overlapping
 * runs, and fills a table that maps codes to shared merge groups. MergeTileRegions then reads
 * those groups, so all regions must be added before connecting, and connecting must come before
 * merging.
 */
using System;
using System.Collections.Generic;
#region using

using Zenlelio.Micro.Analyzing.Expression;
using Zenlelio.Micro.Analyzing.Measurement;
using Zenlelio.Micro.Analyzing.Regions;
using CyriTix.Primitives;

#endregion

namespace Zenlelio.Micro.Analyzing.Processing
{
    /// <summary>
    /// Holds one tile edge as an array with one entry per edge position, zero where no region
    /// reaches and otherwise the code of the region that does, together with the runs derived from
    /// that array.
    /// </summary>
    class BorderChords
    {
        private List<BorderChord> borderChords;
        private int[] borderLine;

        public BorderChords(int borderLength)
        {
            this.borderChords = new List<BorderChord>();
            // The line starts zero-filled, so positions no region reaches count as empty.
            this.borderLine = new int[borderLength];
        }

        public int[] BorderLine
        {
            get { return this.borderLine; }
        }

        public List<BorderChord> BorderChordList
        {
            get { return this.borderChords; }
        }

        /// <summary>
        ///     Collects for each ID interval in the border line a chord and stores it in the border chord list
        /// </summary>
        public void GenerateChords()
        {
            int currID = 0;
            int start = 0;
            int lastID = 0;
            for (int i = 0; i < this.borderLine.Length; i++)
            {
                currID = this.borderLine[i];
                if (currID != lastID)
                {
                    // A run of zeros closes without producing a chord.
                    if (lastID != 0)
                    {
                        var borderChord = new BorderChord();
                        borderChord.Code = lastID;
                        borderChord.Start = start;
                        borderChord.End = i;
                        this.borderChords.Add(borderChord);
                    }

                    start = i;
                    lastID = currID;
                }
            }

            // A run still open at the end of the line ends at the line length; an empty or
            // all-zero line leaves currID at zero and adds nothing.
            if (currID != 0)
            {
                var borderChord = new BorderChord();
                borderChord.Code = currID;
                borderChord.Start = start;
                borderChord.End = this.borderLine.Length;
                this.borderChords.Add(borderChord);
            }
        }

        /// <summary>
        ///     Test the generation of chords from the border line
        /// </summary>
        internal static void TestGenerateChords()
        {
            // Checks GenerateChords on a ten-position line: first an all-zero line, then single
            // runs of code 22 at the start, at the second position, at the end and across the
            // whole line, then two adjacent runs of 22 and 23. testCase records a failure as the
            // case number times ten, or times a hundred in the second series, plus the number of
            // the check that failed.
            int testCase = 0;
            int length = 10;

            BorderChords bc = new BorderChords(length);

            bc.GenerateChords();
            var chords = bc.BorderChordList;
            if(chords.Count != 0)
            {
                testCase = 1;
                return;
            }

            int start, intervallength, id;

            // test: partial line of different ID
            for (int i = 1; i <= 7; i++)
            {
                start = 0;
                intervallength = 0;
                switch (i)
                {
                    case 1:
                        intervallength = 1;
                        start = 0;
                        break;

                    case 2:
                        intervallength = 1;
                        start = 1;
                        break;

                    case 3:
                        intervallength = 1;
                        start = length - intervallength;
                        break;

                    case 4:
                        intervallength = 2;
                        start = 0;
                        break;

                    case 5:
                        intervallength = 2;
                        start = 1;
                        break;

                    case 6:
                        intervallength = 2;
                        start = length - intervallength;
                        break;

                    case 7:
                        intervallength = length;
                        start = 0;
                        break;
                }

                for (int l = start; l < start + intervallength; l++)
                {
                    bc.BorderLine[l] = 22;
                }
                bc.GenerateChords();
                if (chords.Count != 1)
                {
                    testCase = i * 10 + 1;
                    return;
                }

                if (chords[0].Start != start)
                {
                    testCase = i * 10 + 2;
                    return;
                }

                if (chords[0].End != start + intervallength)
                {
                    testCase = i * 10 + 3;
                    return;
                }

                id = chords[0].ID;
                if(id != 22)
                {
                    testCase = i * 10 + 4;
                    return;
                }

                // Resets the line and empties the chord list so each case starts from a blank
                // edge.
                for (start = 0; start < length; start++)
                {
                    bc.BorderLine[start] = 0;
                }
                chords.Clear();
            }

            // test two partial lines
            for (int i = 1; i <= 7; i++)
            {
                start = 0;
                intervallength = 0;
                switch (i)
                {
                    case 1:
                        intervallength = 1;
                        start = 0;
                        break;

                    case 2:
                        intervallength = 1;
                        start = 1;
                        break;

                    case 3:
                        intervallength = 1;
                        // Places the pair of runs so that the second one ends exactly at the end
                        // of the line.
                        start = length - 2 * intervallength;
                        break;

                    case 4:
                        intervallength = 2;
                        start = 0;
                        break;

                    case 5:
                        intervallength = 2;
                        start = 1;
                        break;

                    case 6:
                        intervallength = 2;
                        start = length - 2 * intervallength;
                        break;

                    case 7:
                        intervallength = 5;
                        start = 0;
                        break;
                }

                int l = start;
                for (; l < start + intervallength; l++)
                {
                    bc.BorderLine[l] = 22;
                }

                // Continues from where the first run stopped, so the two runs touch with no gap
                // between them.
                for (; l < start + 2 * intervallength; l++)
                {
                    bc.BorderLine[l] = 23;
                }

                bc.GenerateChords();
                if (chords.Count != 2)
                {
                    testCase = i * 100 + 1;
                    break;
                }

                if (chords[0].Start != start || chords[1].Start != start + intervallength)
                {
                    testCase = i * 100 + 2;
                    break;
                }

                if (chords[0].End != start + intervallength || chords[1].End != start + 2 * intervallength)
                {
                    testCase = i * 100 + 3;
                    break;
                }

                id = chords[0].ID;
                if (id != 22 || chords[1].ID != 23)
                {
                    testCase = i * 100 + 4;
                    break;
                }

                for (start = 0; start < length; start++)
                {
                    bc.BorderLine[start] = 0;
                }
                chords.Clear();
            }
        }
    }

    /// <summary>
    ///     Holds full regions within an image tile
    /// </summary>
    class BorderTile
    {
        #region Locals

        /// <summary>
        /// Regions of this tile; BorderTiles looks them up by region ID when it rebuilds merged
        /// groups.
        /// </summary>
        private Regions.Regions2d regions;
        /// <summary>
        /// East and west lines have one entry per row and north and south lines one per column,
        /// matching the lengths given in the constructor.
        /// </summary>
        private BorderChords chordsE;
        private BorderChords chordsN;
        private BorderChords chordsW;
        private BorderChords chordsS;
        private int width;
        private int height;
        /// <summary>
        /// Position of the tile in the row-major grid; it is folded into every border code, so it
        /// must be set before AddRegion is called.
        /// </summary>
        private int index;
        private Dictionary<int, Int64> densValues = new Dictionary<int, long>();

        #endregion Locals

        #region cTor

        public BorderTile(AnalysisImageTile tile)
        {
            this.width = tile.Width;
            this.height = tile.Height;
            this.regions = new Regions.Regions2d(string.Empty, 0);
            this.chordsE = new BorderChords(tile.Height);
            this.chordsN = new BorderChords(tile.Width);
            this.chordsW = new BorderChords(tile.Height);
            this.chordsS = new BorderChords(tile.Width);
        }

        #endregion cTor

        public Dictionary<int, long> DensSums
        {
            get { return this.densValues; }
        }

        public BorderChords ChordsE
        {
            get { return chordsE; }
        }

        public BorderChords ChordsN
        {
            get { return chordsN; }
        }

        public BorderChords ChordsW
        {
            get { return chordsW; }
        }

        public BorderChords ChordsS
        {
            get { return chordsS; }
        }

        public Regions2d Regions
        {
            get { return regions; }
        }

        public int Index
        {
            get { return this.index; }
            set { this.index = value; }
        }

        /// <summary>
        ///     Call this after all Regions have been transferred to the tile. Now generate for each border line chord lists of
        ///     tracable intervals
        /// </summary>
        public void GenerateChords()
        {
            // Each call appends to all four chord lists, so it runs once per tile after its
            // regions are in; ConnectTileRegions makes that call.
            chordsE.GenerateChords();
            chordsN.GenerateChords();
            chordsW.GenerateChords();
            chordsS.GenerateChords();
        }

        public void AddRegion(Region2d reg)
        {
            // The region is stored even when it has no usable contour, so it can still be found by
            // ID later; only the edge marking is skipped.
            this.Regions.Append(reg);

            ushort[] cracks = reg.GetCracksPacked();
            int cracksCount = reg.CrackCount;
            int startX = reg.StartX;
            int startY = reg.StartY;

            // Combines this tile's index with the region ID into one code;
            // BorderChord.GetTileIndex and GetID split it again in MergeTileRegions.
            int borderID = BorderChord.MakeID(this.Index, reg.ID);
            // With no crack data or fewer than four cracks the region is kept but marks no edge.
            if (cracks == null || cracksCount < 4)
            {
                return;
            }

            // The low two bits of the first packed word are the first crack code; its value picks
            // the offset applied to the start point, and any other first code leaves the region
            // without edge marks.
            CrackCode startCode = (CrackCode) (byte) (cracks[0] & 3);

            switch (startCode)
            {
                case CrackCode.N:
                    startX--;
                    startY--;
                    break;

                case CrackCode.W:
                    startX--;
                    break;

                default:
                    return;
            }

            int[] tE = this.chordsE.BorderLine;
            int[] tN = this.chordsN.BorderLine;
            int[] tW = this.chordsW.BorderLine;
            int[] tS = this.chordsS.BorderLine;

            // Cracks are packed eight 2-bit codes per 16-bit word. crackPairsCount is the number
            // of further words to read and lastCrackPairsCount the number of codes left for the
            // final pass: 20 cracks give 2 and 4, so three passes, and 16 cracks become 1 and 8,
            // so two passes.
            int crackPairsCount = (cracksCount / 8);
            int lastCrackPairsCount = (cracksCount % 8);
            if (lastCrackPairsCount == 0)
            {
                crackPairsCount--;
                lastCrackPairsCount = 8; // no remainder, so set all "remainder" as full short
            }

            int s = 0;
            // u32 holds the current word in its low 16 bits and the next word above it, so every
            // code can be paired with the one that follows; startU32 keeps the first word for
            // wrapping round at the end.
            uint u32 = cracks[s++];
            uint startU32 = u32;
            while (crackPairsCount-- >= 0)
            {
                int count;
                // While words remain, the next word is placed above the current one and all eight
                // codes of the current word are processed.
                if (crackPairsCount >= 0)
                {
                    u32 |= (uint)cracks[s++] << 16;
                    count = 8;
                }
                else
                {
                    // On the last pass the first word is placed directly after the remaining
                    // codes, so the final code pairs with the first and the closed contour is
                    // walked all the way round; this relies on the unused high bits of the last
                    // packed word being zero.
                    u32 |= startU32 << (2 * lastCrackPairsCount);
                    count = lastCrackPairsCount;
                }

                for (; count != 0; count--) // loops through all 2 bit rotation pairs
                {
                    // The low four bits hold the current code and the code after it. Each listed
                    // pair moves the position one step, either straight or diagonal, and any pair
                    // not listed leaves the position unchanged.
                    switch (u32 & 0x0F)
                    {
                        case 0:
                            startX++;
                            break;
                        case 1:
                            startX++;
                            startY--;
                            break;
                        case 5:
                            startY--;
                            break;
                        case 6:
                            startX--;
                            startY--;
                            break;
                        case 10:
                            startX--;
                            break;
                        case 11:
                            startX--;
                            startY++;
                            break;
                        case 15:
                            startY++;
                            break;
                        case 12:
                            startX++;
                            startY++;
                            break;
                    }

                    // After each step, a position on the first or last column or row writes the
                    // code into that edge's line at its row or column. Coordinates are
                    // tile-relative and must stay inside the tile for these writes, and a corner
                    // position writes two lines.
                    if (startX == 0)
                    {
                        tW[startY] = borderID;
                    }

                    if (startX == this.width - 1)
                    {
                        tE[startY] = borderID;
                    }

                    if (startY == 0)
                    {
                        tN[startX] = borderID;
                    }

                    if (startY == this.height - 1)
                    {
                        tS[startX] = borderID;
                    }

                    // Drops the processed code so the next pair moves into the low four bits.
                    u32 >>= 2;
                } // loops through all 2 bit rotation pairs
            }
        }
    }

    /// <summary>
    ///     Holds junks of the image tiling procedure. Contains BorderTile's per Index
    /// </summary>
    class BorderTiles
    {
        /// <summary>
        /// Tiles in row-major order at index y * CountX + x; with CountX 3 the tile at x 1, y 2
        /// sits at 7.
        /// </summary>
        List<BorderTile> btiles = new List<BorderTile>();
        /// <summary>
        /// Maps each border code to the merge node it belongs to; codes that share a node are parts
        /// of one object.
        /// </summary>
        Dictionary<int, MergeNode> mergeTable = new Dictionary<int, MergeNode>();
        /// <summary>
        /// Every merge group created, in creation order; MergeTileRegions walks this list.
        /// </summary>
        List<MergeNodes> mergeList = new List<MergeNodes>();

        public BorderTiles(string name, MeasureFrame measureFrame, AnalysisImageTileCollection tiles)
        {
            // The list is filled with nulls first so that tiles can be stored by grid index in
            // whatever order the collection yields them.
            for (int i = 0; i < tiles.CountX * tiles.CountY; i++)
            {
                this.btiles.Add(null);
            }

            foreach (var imageTile in tiles)
            {
                var tile = new BorderTile(imageTile);
                var tileIndex = imageTile.IndexY * tiles.CountX + imageTile.IndexX;
                this.btiles[tileIndex] = tile;
                // Index is set here, before any region is added, because AddRegion builds its
                // codes from it.
                tile.Index = tileIndex;
            }

            CountX = tiles.CountX;
            CountY = tiles.CountY;
            MeasureFrame = measureFrame;
            Name = name;
        }

        public IExpressionProcessor ConditionProcessor { get; set; }

        public MeasureFrame MeasureFrame { get; set; }

        public Measure2d Measure { get; set; }

        public string Name { get; set; }

        public int CountX { get; set; }

        public int CountY { get; set; }

        public BorderTile this[int index]
        {
            get { return this.btiles[index]; }
        }

        public BorderTile GetTile(int x, int y)
        {
            // Only an index past the end of the list returns null; x must lie between 0 and CountX
            // - 1 for the row-major index to reach the intended tile.
            int index = y * CountX + x;
            if (this.btiles.Count <= index)
            {
                return null;
            }
            return this.btiles[index];
        }

        // merge the connected tile regions, measure them depending on the measure frame mode and add
        // those fulfilling the condition to regs.
        public void MergeTileRegions(Regions2d regs)
        {
            // This reduces to measuring everything unless the frame is inside-only and not cut; in
            // that inside-only mode a group is measured only when none of its pieces touches the
            // frame.
            bool measureEverything = (!MeasureFrame.IsFrameCut && !MeasureFrame.IsFrameInsideOnly) ||
                                     (MeasureFrame.IsFrameCut);

            // Reused for every group and cleared first, so it only ever holds the pieces of the
            // current group.
            Regions2d regsTile = new Regions2d(string.Empty, 0);

            // Only codes collected by ConnectTileRegions appear here, so a region that reaches no
            // linked tile edge is neither rebuilt nor added by this method.
            for (int l = 0; l < this.mergeList.Count; l++)
            {
                MergeNodes mergeNodes = this.mergeList[l];
                for (int j = 0; j < mergeNodes.Count; j++)
                {
                    bool frameTouched = false;
                    regsTile.Clear();
                    double area = 0;

                    MergeNode m = mergeNodes[j];
                    for (int i = 0; i < m.Count; i++)
                    {
                        var code = m[i];
                        // Each code is split back into the tile that holds the piece and the
                        // piece's region ID within that tile.
                        var index = BorderChord.GetTileIndex(code);
                        var id = BorderChord.GetID(code);

                        var tile = this.btiles[index];
                        var reg = tile.Regions.ItemAtID(id);
                        // A code whose region is no longer found in its tile is skipped.
                        if (reg != null)
                        {
                            // A single frame-touching piece marks the whole joined object as
                            // touching the frame.
                            if (reg.IsFrameTouched)
                            {
                                frameTouched = true;
                            }
                            regsTile.Add(reg);
                            area += reg.Area;
                        }
                    }

                    if (Measure != null)
                    {
                        if (measureEverything || (MeasureFrame.IsFrameInsideOnly && !frameTouched))
                        {
                            Regions2d regions = new Regions2d(string.Empty, 0);
                            // Builds regions from the collected pieces into a new collection; one
                            // group can yield several regions, and each is measured and tested on
                            // its own.
                            TraceRegions2d.Chords2Regions(regsTile, regions);

                            for(int r = 0; r < regions.Count; r++)
                            {
                                var reg = regions[r];
                                // Copies the group's frame flag onto every rebuilt region before
                                // it is measured.
                                reg.IsFrameTouched = frameTouched;

                                this.Measure.Region = reg;
                                // A region is added to regs only when a condition processor is set
                                // and the filter accepts it; with no processor nothing from the
                                // group is added.
                                if (ConditionProcessor != null)
                                {
                                    var ok = Measure2dOperations.Filter(this.Measure, null, ConditionProcessor);
                                    if (ok)
                                    {
                                        regs.Add(reg);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        ///     Connects the border chords of neighbored tiles and collects the connected region codes in the merge list
        /// </summary>
        public void ConnectTileRegions()
        {
            // Derives the edge runs of every tile first, because the pairing below reads the chord
            // lists.
            foreach (var tile in this.btiles)
            {
                tile.GenerateChords();
            }

            // east border of a tile against west border of its right neighbor
            for (int y = 0; y < CountY; y++)
            {
                // The east line of the left tile and the west line of the right tile are both
                // indexed by row, so equal positions face each other across the seam.
                for (int x = 0; x < CountX - 1; x++)
                {
                    BorderTile tileW = GetTile(x, y);
                    BorderTile tileE = GetTile(x + 1, y);
                    List<BorderChord> chordsW = tileW.ChordsE.BorderChordList;
                    List<BorderChord> chordsE = tileE.ChordsW.BorderChordList;
                    List<BorderChord> union = UnionChords(chordsW, chordsE);
                    PackChords(union);
                }
            }

            // south border of a tile against north border of its lower neighbor
            for (int y = 0; y < CountY - 1; y++)
            {
                // Likewise, the south line of the upper tile and the north line of the lower tile
                // share column positions.
                for (int x = 0; x < CountX; x++)
                {
                    BorderTile tileN = GetTile(x, y);
                    BorderTile tileS = GetTile(x, y + 1);
                    List<BorderChord> chordsN = tileN.ChordsS.BorderChordList;
                    List<BorderChord> chordsS = tileS.ChordsN.BorderChordList;
                    List<BorderChord> union = UnionChords(chordsN, chordsS);
                    PackChords(union);
                }
            }
        }

        /// <summary>
        ///     Merges two chord lists sorted by start into one sorted list
        /// </summary>
        private static List<BorderChord> UnionChords(List<BorderChord> chords1, List<BorderChord> chords2)
        {
            List<BorderChord> union = new List<BorderChord>();
            int i1 = 0;
            int i2 = 0;
            int count1 = chords1.Count;
            int count2 = chords2.Count;
            // If either side has no runs nothing can connect, and the runs of the other side are
            // not registered for this seam either.
            if (count1 == 0 || count2 == 0)
            {
                return union;
            }

            // Both inputs must be sorted by Start, as GenerateChords produces them; on equal Start
            // the chord from the second list goes first.
            while (i1 < count1 && i2 < count2)
            {
                if (chords1[i1].Start < chords2[i2].Start)
                {
                    union.Add(chords1[i1++]);
                }
                else
                {
                    union.Add(chords2[i2++]);
                }
            }

            while (i1 < count1)
            {
                union.Add(chords1[i1++]);
            }

            while (i2 < count2)
            {
                union.Add(chords2[i2++]);
            }

            return union;
        }

        /// <summary>
        ///     Joins overlapping chords and registers their codes as connected
        /// </summary>
        private void PackChords(List<BorderChord> chords)
        {
            int count = chords.Count;
            if (chords.Count == 0)
            {
                return;
            }

            // Compacts the sorted list in place: write marks the chord being grown and read scans
            // ahead. A following chord joins it when its Start is at most End, so a chord
            // whose exclusive End is 5 absorbs chords that start at 5 or earlier.
            int read = 0;
            int write = 0;
            while (read < count)
            {
                chords[write] = chords[read];
                read++;
                if (read < count && chords[write].End >= chords[read].Start)
                {
                    for (; read < count && chords[write].End >= chords[read].Start; read++)
                    {
                        // The kept chord is widened to the farther End so that later chords are
                        // tested against the whole joined span.
                        if (chords[write].End < chords[read].End)
                        {
                            BorderChord chord = chords[write];
                            chord.SetEnd(chords[read].End);
                            chords[write] = chord;
                        }
                        // Every absorbed chord's code is linked with the kept chord's code; the
                        // kept chord keeps its first Code, so all codes in one span are linked to
                        // that one code.
                        AddChord(chords[write].Code, chords[read].Code);
                    }
                }
                else
                {
                    // A chord that overlaps nothing still gets a group of its own, so its region
                    // is rebuilt and measured as well.
                    AddChord(chords[write].Code);
                }
                write++;
            }
        }

        private void AddChord(int code1)
        {
            // A code already in the table is left as it is; a new code gets a node of its own and
            // a new entry in the merge list.
            bool contains1 = this.mergeTable.ContainsKey(code1);
            if (!contains1)
            {
                MergeNode node = new MergeNode();
                node.Add(code1);
                this.mergeTable.Add(code1, node);
                MergeNodes nodes = new MergeNodes();
                this.mergeList.Add(nodes);
                nodes.Add(node);
            }
        }

        private void AddChord(int code1, int code2)
        {
            bool contains1 = this.mergeTable.ContainsKey(code1);
            bool contains2 = this.mergeTable.ContainsKey(code2);
            // When exactly one code is known, the other joins that code's node. When neither is
            // known, both start a new node in a new merge list entry. When both are already known
            // in different nodes, those nodes are joined into one.
            if (contains1)
            {
                if (!contains2)
                {
                    MergeNode node = this.mergeTable[code1];
                    node.Add(code2);
                    this.mergeTable.Add(code2, node);
                }
                else if (!ReferenceEquals(this.mergeTable[code1], this.mergeTable[code2]))
                {
                    MergeNode node = this.mergeTable[code1];
                    MergeNode other = this.mergeTable[code2];
                    for (int i = 0; i < other.Count; i++)
                    {
                        int code = other[i];
                        node.Add(code);
                        this.mergeTable[code] = node;
                    }
                    this.mergeList.RemoveAll(nodes => nodes.Count > 0 && ReferenceEquals(nodes[0], other));
                }
            }
            else if (contains2)
            {
                MergeNode node = this.mergeTable[code2];
                node.Add(code1);
                this.mergeTable.Add(code1, node);
            }
            else
            {
                MergeNode node = new MergeNode();
                node.Add(code1);
                node.Add(code2);
                this.mergeTable.Add(code1, node);
                this.mergeTable.Add(code2, node);
                MergeNodes nodes = new MergeNodes();
                this.mergeList.Add(nodes);
                nodes.Add(node);
            }
        }
    }
}
