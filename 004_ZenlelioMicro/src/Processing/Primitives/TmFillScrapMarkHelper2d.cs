/*
 * Labels connected regions of a binary image from run transitions rather than pixel by pixel, then
 * turns per-region decisions or labels into output pixels. Pass1_LabelTile converts each line into
 * a list of transitions, links the transitions of neighbouring lines into closed contours through
 * a list of fences, gives each outer contour and its holes one label, and records per-label
 * decisions or areas in a CompAttr. For tiled work, each tile's CompAttr is stored in AllCompAttr
 * under a lock. Pass2_LabelConnect then records label pairs that meet across the tile's bottom and
 * right edges and lower corners. Pass_Condensation links those labels into circular chains across
 * tiles and resolves each chain once, so every piece of a region spanning several tiles gets the
 * same decision or final label.
 */
using System;
using System.Collections.Generic;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// A helper class for Connected components analysis of 2D images
    /// </summary>
    public partial class TmFillScrapMarkHelper2d
    {
        /// <summary>
        /// Selects the application; PreparedOutputValues, MakeLabeledTileAndAttributes,
        /// SingleImageComputeDecisions and AttributeCollector each switch on it.
        /// </summary>
        public enum LabelApp
        {
            FillHoles,
            Scrap,
            MarkObjects,
            LabelImage
        }

        /// <summary>
        /// Settings for one run. The constructor defaults keep in-range and marked regions, fill
        /// holes, label the foreground and keep labels local; the factory methods below change only
        /// the fields their application reads.
        /// </summary>
        public class LabelFunction
        {
            public LabelFunction( LabelApp app )
            {
                AppType = app;
                AreaLow = 0;
                AreaHigh = 0;
                KeepIfAreaInRange = true;
                KeepIfMarked = true;
                FillTheHoles = true;
                LabelForeground = true;
                LocalLabelsOnly = true;
            }
            public LabelApp AppType { get; set; }
            public long AreaLow { get; set; }
            public long AreaHigh { get; set; }
            public bool KeepIfAreaInRange { get; set; }
            public bool KeepIfMarked { get; set; }
            public bool FillTheHoles { get; set; }
            public bool LabelForeground { get; set; }
            public bool LocalLabelsOnly { get; set; }
        }

        public static LabelFunction FuncFillHoles()
        {
            return new LabelFunction(LabelApp.FillHoles);
        }

        /// <summary>
        /// With selectInRange true, regions whose total area lies in the inclusive range
        /// minArea..maxArea are written as full scale and the rest as 0; false swaps the two output
        /// values (see PreparedOutputValues).
        /// </summary>
        public static LabelFunction FuncScrap(long minArea, long maxArea, bool selectInRange)
        {
            return new LabelFunction(LabelApp.Scrap) { AreaLow = minArea, AreaHigh = maxArea, KeepIfAreaInRange = selectInRange };
        }

        /// <summary>
        /// With selectMarked true, regions holding a marker are written as full scale and the
        /// others as 0; false swaps the two values.
        /// </summary>
        public static LabelFunction FuncMarkRegions(bool selectMarked)
        {
            return new LabelFunction(LabelApp.MarkObjects) { KeepIfMarked = selectMarked };
        }

        /// <summary>
        /// The flag is stored inverted: labelBackground true gives LabelForeground false, which
        /// makes CollectGlobalLabelPairs compare background rather than foreground pixels.
        /// localLabels true makes Condense return at once, so each tile keeps its own numbering.
        /// </summary>
        public static LabelFunction FuncLabelImage(bool labelBackground, bool localLabels)
        {
            return new LabelFunction(LabelApp.LabelImage) { LabelForeground = !labelBackground, LocalLabelsOnly = localLabels };
        }

        /// <summary>
        /// Always throws the exception built by ProcessingExceptionHelper.AlgorithmicProblem, so
        /// statements placed after a call, such as the return 0 in GetGlobalLabel, are never
        /// reached.
        /// </summary>
        public static void TmFillScrapMarkHelper2dError(string reason)
        {
            throw ProcessingExceptionHelper.AlgorithmicProblem("TmFillScrapMarkHelper2d", reason);
        }

        public class TileMargins
        {
            /// <summary>
            /// Marks which sides of a tile lie on the border of the whole image: index 0 left
            /// (first tile column), 1 right (last column), 2 first tile row, 3 last tile row.
            /// FlagLabelsAtMargins applies index 2 to the tile's first transition line and index 3
            /// to its last. Example: tile (0,2) in a 3 by 3 grid gives true, false, false, true.
            /// </summary>
            public TileMargins( int tileIndexX, int tileIndexY, int tileCountX, int tileCountY)
            {
                RealMargins = new bool[4];
                RealMargins[0] = (tileIndexX == 0);
                RealMargins[1] = (tileIndexX == tileCountX - 1);
                RealMargins[2] = (tileIndexY == 0);
                RealMargins[3] = (tileIndexY == tileCountY - 1);
            }
            public bool[] RealMargins { get; set; }
        }

        //=========================================================================================================
        /// <summary>
        /// class CompAttr stores component attributes
        /// </summary>
        public class CompAttr
        {
            /// <summary>
            /// Local labels run from 1 to nlabels and are used directly as indices into the bitmap,
            /// the area array and the final label table; numLabels1 is nlabels + 1 so that the
            /// unused index 0 fits.
            /// </summary>
            const int NumDirections = 4;
            public uint numLabels1;
            DecisionBitmap decisions;
            /// <summary>
            /// Per-label area, created by the first SumUp call; DecisionsFromLongAttributes,
            /// SavePotentiallyGlobalAreas and GetLongAttribute read it, so they rely on
            /// ComputeAreas having run first.
            /// </summary>
            long[] longattributes;

            public CompAttr(uint nlabels)
            {
                numLabels1 = nlabels + 1;
                decisions = new DecisionBitmap(numLabels1);
                LocalGlobalTwins = new List<LocalGlobalTwin>();
            }

            void NumLabelsCheck()
            {
            }
            /// <summary>
            /// Labels touching a tile edge shared with another tile, each with its area inside this
            /// tile; filled by SavePotentiallyGlobalAreas in the Scrap case.
            /// </summary>
            public LabelAndArea[] LabelsAndAreas { get; set; }
            /// <summary>
            /// Four pair lists in the order left-bottom corner, bottom edge, right-bottom corner,
            /// right edge, matching TileGrid.OffsetX and OffsetY index by index.
            /// </summary>
            public LabelPairs[] PairsDirections { get; set; }

            /// <summary>
            /// Local labels that occur in any cross-tile pair, each with the global label given to
            /// it by AssignGlobalLabels.
            /// </summary>
            public List<LocalGlobalTwin> LocalGlobalTwins { get; set; }
            public uint[] LocalToFinalLabelTable { get; set; }
            public DecisionBitmap Decisions { get { return decisions; } }

            /// <summary>
            /// Maps local labels 1..n to a consecutive range of final labels and returns the first
            /// unused one, so tiles handled one after another get disjoint ranges. Example:
            /// startLabel 5 with three local labels gives 5, 6, 7 and returns 8. Entry 0 stays 0.
            /// </summary>
            public uint MakeLocalToFinalLabelTable(uint startLabel)
            {
                NumLabelsCheck();
                LocalToFinalLabelTable = new uint[numLabels1];
                for (uint local = 1; local < numLabels1; local++)
                {
                    LocalToFinalLabelTable[local] = startLabel + local - 1;
                }
                return startLabel + numLabels1 - 1;
            }

            public uint GetFinalLabel(uint localLabel)
            {
                return LocalToFinalLabelTable[localLabel];
            }

            public void SetFinalLabel(uint localLabel, uint finalLabel)
            {
                LocalToFinalLabelTable[localLabel] = finalLabel;
            }

            /// <summary>
            /// Gives localLabel the global label nextGlobalLabel unless it already has one, and
            /// returns the next free global label. A label met in several pairs or directions thus
            /// keeps a single global label; the search is linear over this tile's twins.
            /// </summary>
            public int EnterLocalGlobalTwin(uint localLabel, int nextGlobalLabel)
            {
                bool found = false;
                foreach (var ltwin in LocalGlobalTwins)
                {
                    if (ltwin.LocalLabel == localLabel)
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    LocalGlobalTwins.Add(new LocalGlobalTwin( localLabel, nextGlobalLabel ));
                    nextGlobalLabel++;
                }
                return nextGlobalLabel;
            }

            public long GetLongAttribute( uint label)
            {
                return longattributes[label];
            }

            /// <summary>
            /// Each twin's entry is placed at its own global label and chained to itself, giving a
            /// one-element circular chain for ConnectGlobals to join.
            /// </summary>
            public void FillGlobalEntries(GlobalEntry[] globalEntries, int tileIdentifier)
            {
                foreach (var ltwin in LocalGlobalTwins)
                {
                    globalEntries[ltwin.GlobalLabel] = new GlobalEntry(tileIdentifier, ltwin.LocalLabel, ltwin.GlobalLabel);
                }
            }

            /// <summary>
            /// Precondition: the label must have been entered by EnterLocalGlobalTwin; otherwise
            /// the error helper throws.
            /// </summary>
            public int GetGlobalLabel(uint label)
            {
                foreach (var ltwin in LocalGlobalTwins)
                {
                    if (ltwin.LocalLabel == label)
                    {
                        return ltwin.GlobalLabel;
                    }
                }
                TmFillScrapMarkHelper2dError("[106] Local label not found");
                return 0;
            }

            public void SetDecision(uint label, bool value)
            {
                decisions.SetBit(label, value);
            }

            public bool GetDecision(uint label)
            {
                return decisions.GetBit(label);
            }

            /// <summary>
            /// Adds one run length to the label's area; ComputeAreas calls it once per run, so the
            /// total is the region's pixel count within the tile.
            /// </summary>
            public void SumUp(uint label, int value)
            {
                NumLabelsCheck();

                if (longattributes == null)
                {
                    longattributes = new long[numLabels1];
                }
                longattributes[label] += value;
            }

            /// <summary>
            /// Overwrites the decision of every label 1..n with whether its area lies in the
            /// inclusive range, so earlier flags are lost unless saved first. Example: low 10, high
            /// 100 and areas 4 and 50 give decisions false and true.
            /// </summary>
            public void DecisionsFromLongAttributes(long low, long high)
            {
                NumLabelsCheck();

                for (uint label = 1; label < numLabels1; label++)
                {
                    long atti = longattributes[label];
                    bool decision = (atti >= low && atti <= high);
                    SetDecision(label, decision);
                }
            }

            /// <summary>
            /// Reads the decisions as the flags set by FlagLabelsAtMargins and records label and
            /// area of each flagged label; it must run before ClearDecisions wipes those flags.
            /// </summary>
            public void SavePotentiallyGlobalAreas()
            {
                List<LabelAndArea> laa = new List<LabelAndArea>();
                NumLabelsCheck();
                for (uint label = 1; label < numLabels1; label++)
                {
                    if (GetDecision(label))
                    {
                        laa.Add(new LabelAndArea(label, longattributes[label]));
                    }
                }
                LabelsAndAreas = laa.ToArray();
            }

            public void ClearDecisions()
            {
                decisions.Clear();
            }

            public void SetPairsDirections(LabelPairs[] pairsDirections)
            {
                PairsDirections = pairsDirections;
            }
            public class LabelAndArea
            {
                public LabelAndArea(uint label, long area)
                {
                    Label = label;
                    Area = area;
                }
                public uint Label { get; set; }
                public long Area { get; set; }
            }
        }

        /// <summary>
        /// Packs one bool per label into 32-bit words, label at bit label % 32 of word label / 32.
        /// </summary>
        public class DecisionBitmap
        {
            const int WSIZE = sizeof(UInt32) * 8;
            public uint numberOfBits;
            public int numberOfWords;
            uint[] bitmap;

            public DecisionBitmap(uint numberOfBits)
            {
                this.numberOfBits = numberOfBits;
                // Rounds up: 33 bits need (33 + 31) / 32 = 2 words, and label 32 then sits in bit
                // 0 of word 1.
                numberOfWords = (int)((numberOfBits + WSIZE - 1) / WSIZE);

                bitmap = new uint[numberOfWords];
                Clear();
            }

            void NumberOfWordsCheck()
            {
            }

            public void Clear()
            {
                for (int i = 0; i < numberOfWords; i++)
                {
                    bitmap[i] = 0;
                }
            }

            public bool GetBit(uint label)
            {
                int bitpos = (int)label;
                uint thebit = (uint)((bitmap[bitpos / WSIZE] & (1 << (bitpos % WSIZE))) != 0 ? 1 : 0);

                return !(thebit == 0);
            }

            public void SetBit(uint label, bool value)
            {
                int bitpos = (int)label;

                if (value)
                {
                    bitmap[bitpos / WSIZE] |= (uint)(1 << (bitpos % WSIZE));
                }
                else
                {
                    bitmap[bitpos / WSIZE] &= ~(uint)(1 << (bitpos % WSIZE));
                }
            }
        }

        /// <summary>
        /// Set of (here, there) label pairs without duplicates, built while walking a tile edge.
        /// recent catches the frequent case of the same pair arriving again at once; otherwise the
        /// list is searched from its end, where the latest pairs are. Because recent starts as
        /// (0,0), that pair is never stored.
        /// </summary>
        public class LabelPairs
        {
            /// <summary>
            /// A separate object from the list entries; SetPair overwrites it in place, so entries
            /// already in Pairlist stay unchanged.
            /// </summary>
            private LabelPair recent = new LabelPair(0, 0);

            public LabelPairs()
            {
                Pairlist = new List<LabelPair>();
            }

            public List<LabelPair> Pairlist { get; set; }
            public void EnterPair(uint hereLabel, uint thereLabel)
            {
                if (!recent.IsEqual(hereLabel, thereLabel))
                {
                    bool found = false;

                    for (int pi = Pairlist.Count - 1; pi >= 0; pi--)
                    {
                        var lpair = Pairlist[pi];
                        if (lpair.IsEqual(hereLabel, thereLabel))
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        recent.SetPair(hereLabel, thereLabel);
                        Pairlist.Add(new LabelPair(hereLabel, thereLabel));
                    }
                }
            }
        }

        public class LabelPair
        {
            uint here;
            uint there;

            public LabelPair(uint hereLabel, uint thereLabel)
            {
                here = hereLabel;
                there = thereLabel;
            }

            public uint Here { get { return here; } }
            public uint There { get { return there; } }

            public void SetPair(uint hereLabel, uint thereLabel)
            {
                here = hereLabel;
                there = thereLabel;
            }

            public bool IsEqual(uint hereLabel, uint thereLabel)
            {
                return here == hereLabel && there == thereLabel;
            }
        }

        /// <summary>
        /// Ties a local label of one tile to its global label, which is also its index in the
        /// globalEntries array.
        /// </summary>
        public struct LocalGlobalTwin
        {
            public uint LocalLabel;
            public int  GlobalLabel;

            public LocalGlobalTwin( uint localLabel, int globalLabel )
            {
                LocalLabel = localLabel;
                GlobalLabel = globalLabel;
            }
        }

        /// <summary>
        /// One node of a circular chain over global labels: GlobalChain is the next global label in
        /// the ring, equal to its own index while alone, and set to 0 by HandleAllClusters once the
        /// ring has been resolved.
        /// </summary>
        public struct GlobalEntry
        {
            public int TileIdentifier;
            public uint LocalLabel;
            public int GlobalChain;
            public GlobalEntry( int tileIdentifier, uint localLabel, int globalChain )
            {
                TileIdentifier = tileIdentifier;
                LocalLabel = localLabel;
                GlobalChain = globalChain;
            }
        }

        /// <summary>
        /// Collects each tile's CompAttr at its grid position. Entries may arrive from several
        /// threads, so creating the array and storing into it happen under a lock on this object.
        /// The first call sizes the array from its TileContext counts, so all contexts must agree
        /// on CountX and CountY.
        /// </summary>
        public class AllCompAttr
        {
            CompAttr[,] allCompAttrArray;
            public void EnterTileLabelData(CompAttr labelData, TileContext tileContext)
            {

                lock (this)
                {
                    if( allCompAttrArray == null )
                    {
                        allCompAttrArray = new CompAttr[tileContext.CountX, tileContext.CountY];
                    }
                    allCompAttrArray[tileContext.IndexX, tileContext.IndexY] = labelData;
                }
            }

            public CompAttr FetchTileLabelData(TileContext tileContext)
            {
                CompAttr attr;
                lock (this)
                {
                    attr = allCompAttrArray[tileContext.IndexX, tileContext.IndexY];
                    CheckTile(attr, tileContext);
                }

                return attr;
            }

            public void CheckTile(CompAttr attribute, TileContext tileContext)
            {
            }

            /// <summary>
            /// Reads without the lock; the returned array holds only entries made before the call.
            /// </summary>
            public CompAttr[,] FetchArray()
            {
                return allCompAttrArray;
            }
        }

        //=========================================================================================================
        class PreparedOutputValues
        {
            /// <summary>
            /// Maps the application to the pixel values written by TranslineToOutput: label0 for
            /// pixels outside every run, decisionTrue or decisionFalse for runs of regions whose
            /// decision is true or false. Any nonzero field becomes the full-scale value of the
            /// output type. For FillHoles, runs of regions flagged at the image border get 0 and
            /// every other pixel full scale. LabelImage leaves all three at 0, since its runs carry
            /// their labels.
            /// </summary>
            int label0;
            int decisionFalse;
            int decisionTrue;
            public PreparedOutputValues(LabelFunction func)
            {
                switch (func.AppType)
                {
                    case LabelApp.FillHoles:
                        label0 = 1;
                        decisionFalse = 1;
                        decisionTrue = 0;
                        break;
                    case LabelApp.MarkObjects:
                        label0 = 0;
                        decisionFalse = func.KeepIfMarked ? 0 : 1;
                        decisionTrue = func.KeepIfMarked ? 1 : 0;
                        break;
                    case LabelApp.Scrap:
                        label0 = 0;
                        decisionFalse = func.KeepIfAreaInRange ? 0 : 1;
                        decisionTrue = func.KeepIfAreaInRange ? 1 : 0;
                        break;
                    case LabelApp.LabelImage:
                        break;
                    default:
                        break;
                }
            }

            /// <summary>
            /// Example: with KeepIfMarked true, a byte image gets 0 for label0 and unmarked regions
            /// and 255 for marked regions.
            /// </summary>
            public void OutputValues(out byte label0Val, out byte decisionFalseVal, out byte decisionTrueVal)
            {
                label0Val = (byte)(label0 == 0 ? 0 : 255);
                decisionFalseVal = (byte)(decisionFalse == 0 ? 0 : 255);
                decisionTrueVal = (byte)(decisionTrue == 0 ? 0 : 255);
            }

            public void OutputValues(out UInt16 label0Val, out UInt16 decisionFalseVal, out UInt16 decisionTrueVal)
            {
                label0Val = (UInt16)(label0 == 0 ? 0 : 65535);
                decisionFalseVal = (UInt16)(decisionFalse == 0 ? 0 : 65535);
                decisionTrueVal = (UInt16)(decisionTrue == 0 ? 0 : 65535);
            }

            public void OutputValues(out UInt32 label0Val, out UInt32 decisionFalseVal, out UInt32 decisionTrueVal)
            {
                label0Val = label0 == 0 ? 0 : 0xffffffff;
                decisionFalseVal = decisionFalse == 0 ? 0 : 0xffffffff;
                decisionTrueVal = decisionTrue == 0 ? 0 : 0xffffffff;
            }

        }

        public partial class Pass1_LabelTile
        {

            /// <summary>
            /// Hands out local labels 1, 2, 3 and so on; Last returns how many have been given, 0
            /// if none.
            /// </summary>
            private class LocalLabel
            {
                private uint currentLabel;
                public LocalLabel()
                {
                    currentLabel = 0;
                }
                public uint Fresh()
                {
                    return ++currentLabel;
                }
                public uint Last()
                {
                    return currentLabel;
                }
            }

            /// <summary>
            /// Width of a transition line in pixels: TranslineToOutput fills this many pixels, and
            /// FlagLabelsAtMargins treats a run ending here as touching the right side.
            /// </summary>
            private int TransWidth { get; set; }

            /// <summary>
            /// Transitions of one image line in rising position, alternating run start and
            /// exclusive run end, always closed by Trans.Sentinel. Readers call Reset and then Next
            /// until the sentinel appears.
            /// </summary>
            private class TransLine
            {
                List<Trans> transes;
                int readIndex;
                public TransLine()
                {
                    transes = new List<Trans>();
                }

                public void AddTrans(Trans trans)
                {
                    transes.Add(trans);
                }

                public void AddTrans(int position)
                {
                    transes.Add(new Trans(position));
                }

                public void Reset()
                {
                    readIndex = 0;
                }
                public Trans Next()
                {
                    return transes[readIndex++];
                }

                /// <summary>
                /// For a line with at least one run, first is the start of the first run and last
                /// the end of the last run, the entry just before the sentinel. For a line without
                /// runs, first is the sentinel and last stays null.
                /// </summary>
                public void FirstLast(out Trans first, out Trans last)
                {
                    last = null;
                    first = transes[0];
                    if (first == Trans.Sentinel)
                    {
                        return;
                    }
                    int lastIndex = transes.Count - 2;
                    if (lastIndex >= 0)
                    {
                        last = transes[lastIndex];
                    }
                    else
                    {
                        TmFillScrapMarkHelper2dError("[120] last index illegal");
                    }
                    return;
                }
            }

            /// <summary>
            /// A run boundary. Path links it to the next boundary around its contour, so the
            /// transitions of one contour form a ring; Label is set by LabelContour.
            /// </summary>
            private class Trans
            {

                public static Trans Sentinel
                {
                    get
                    {
                        return sentinel;
                    }
                }

                /// <summary>
                /// Its position Int32.MaxValue compares above every real position, so
                /// ConnectTransLines consumes all real transitions of both lines before the two
                /// sentinels meet.
                /// </summary>
                static readonly Trans sentinel = new Trans(Int32.MaxValue);

                public Trans(int position)
                {
                    Pos = position;
                }

                public Trans Path { get; set; }
                public uint Label { get; set; }
                public int Pos { get; set; }
                /// <summary>
                /// Trans does not override Equals, so this is an identity test: only the shared
                /// sentinel instance matches, not another Trans at the same position.
                /// </summary>
                public bool IsSentinel
                {
                    get
                    {
                        return Equals(sentinel);
                    }
                }

                /// <summary>
                /// Walks the Path ring from this transition back to itself, setting every boundary
                /// on it to label; a null link means the ring was never closed, and the error
                /// helper throws.
                /// </summary>
                public void LabelContour(uint label)
                {
                    var trans = this;
                    do
                    {
                        if (trans == null)
                        {
                            TmFillScrapMarkHelper2dError("[121] contour broken");
                        }

                        trans.Label = label;
                        trans = trans.Path;
                    } while (trans != this);
                }
            }



            /// <summary>
            /// A boundary still open between lines, kept in a circular singly linked list that
            /// starts at rootFence. Mate is the fence on the other side of the same open piece, and
            /// Cont gathers the finished contours found inside it.
            /// </summary>
            private class Fence
            {
                public Fence(Fence next)
                {
                    // A null next makes a one-element ring that points to itself.
                    Next = next ?? this;
                    Cont = new Loops();
                }

                public Fence Next { get; set; }

                public Fence Mate { get; set; }

                public Loops Cont { get; set; }
            }

            /// <summary>
            /// A finished contour: Entry is one of its transitions, from which LabelContour can
            /// walk the ring, and Cont holds the contours nested directly inside it.
            /// </summary>
            private class Post
            {
                public Post(Fence fence, Trans entry)
                {
                    Cont = fence.Cont;
                    Entry = entry;
                }

                public Trans Entry { get; set; }
                public Loops Cont { get; set; }
            }

            /// <summary>
            /// Posts of one nesting level; Take(Loops) moves another list's posts in when open
            /// pieces close or merge.
            /// </summary>
            private class Loops
            {

                List<Post> posts = new List<Post>();

                public List<Post> Posts { get { return posts; } }

                public void Take(Post post)
                {
                    posts.Add(post);
                }

                public void Take(Loops more)
                {
                    posts.AddRange(more.posts);
                }
            }

            /// <summary>
            /// Sweep state for ConnectTransLines: filled tells whether the position just swept lies
            /// inside a run, left and right hold the two transitions being linked by Insert, Extend
            /// or Remove, and actFence is the fence left of the current position.
            /// </summary>
            bool filled;

            Trans left, right;

            Fence rootFence;
            Fence actFence;


            /// <summary>
            /// The whole image is treated as one tile: contours, labels, decisions with every image
            /// side counted as a border, then output; no pairs or condensation are involved.
            /// </summary>
            public void ProcessSingleImage(LabelFunction func, Image2dData input, Image2dData markers, Image2dData output)
            {
                Post root;
                var transline = MakeContours(func, input, out root);
                uint localLabel = AssignLabels(root);

                CompAttr Decisions = SingleImageComputeDecisions(func, transline, localLabel, markers);

                SingleImageTransitionsToOutput(func, transline, Decisions, output);
            }

            /// <summary>
            /// Pass 1 for one tile. Its decisions are local; labels crossing a shared tile edge get
            /// their final decision later in Pass_Condensation. For Scrap the order is required:
            /// areas first, then flags for labels touching shared edges, which
            /// SavePotentiallyGlobalAreas reads, and only then the clear and the local area
            /// decisions.
            /// </summary>
            public void MakeLabeledTileAndAttributes(LabelFunction func, TileMargins margins,  Image2dData inputImage, Image2dData markersImage, Image2dData labelsImage, out CompAttr attributes)
            {
                bool[] realMargins = margins.RealMargins;
                Post root;
                var contours = MakeContours(func, inputImage, out root);
                uint numberOfLabelsUsed = AssignLabels(root);
                attributes = new CompAttr(numberOfLabelsUsed);

                switch (func.AppType)
                {
                    case LabelApp.FillHoles:
                        // With flagTrue true, only sides lying on the image border flag the labels
                        // that touch them.
                        FlagLabelsAtMargins(contours, realMargins, true, attributes);
                        break;
                    case LabelApp.Scrap:
                        ComputeAreas(contours, attributes);
                        // With flagTrue false the test is inverted: sides shared with another tile
                        // flag their labels.
                        FlagLabelsAtMargins(contours, realMargins, false, attributes);
                        attributes.SavePotentiallyGlobalAreas();
                        attributes.ClearDecisions();
                        attributes.DecisionsFromLongAttributes(func.AreaLow, func.AreaHigh);
                        break;
                    case LabelApp.MarkObjects:
                        FlagLabelsWithMarkerInMarkerImage(contours, markersImage, attributes);
                        break;
                    case LabelApp.LabelImage:
                        break; // nothing to compute
                    default:
                        TmFillScrapMarkHelper2dError("[110] Illegal label app");
                        break;
                }

                MakeLabelImage(contours, labelsImage);

            }

            /// <summary>
            /// Same decisions as the tiled case but with null margins, so FillHoles treats all four
            /// sides as border, and Scrap needs no saved areas because every region is complete.
            /// </summary>
            CompAttr SingleImageComputeDecisions(LabelFunction func, TransLine[] transImage, uint nlabels, Image2dData markers)
            {
                // Make a new CompAttr structure, based on pass 1 computations.
                CompAttr attribs = new CompAttr(nlabels);

                switch (func.AppType)
                {
                    case LabelApp.FillHoles:
                        FlagLabelsAtMargins(transImage, null, true, attribs);
                        break;
                    case LabelApp.Scrap:
                        ComputeAreas(transImage, attribs);
                        attribs.DecisionsFromLongAttributes(func.AreaLow, func.AreaHigh);
                        break;
                    case LabelApp.MarkObjects:
                        FlagLabelsWithMarkerInMarkerImage(transImage, markers, attribs);

                        break;
                    case LabelApp.LabelImage:
                        break; // nothing to compute
                    default:
                        TmFillScrapMarkHelper2dError("[111] Illegal label app");
                        break;
                }
                return attribs;
            }

            //=====================================================================================================
            // Transition Line manipulation 
            unsafe void TranslineToOutput(LabelFunction func, TransLine transline, CompAttr attribs,
                                          byte* outputline, int[] transpos, uint[] translab, byte label0Val, byte decisionFalseVal, byte decisionTrueVal)
            {
                // Fill line content with the label 0 value
                bool isLabelImage = func.AppType == LabelApp.LabelImage;
                // Writes one output line: first every pixel gets label0Val, then each run from
                // start to exclusive end gets its label or the value chosen by its region's
                // decision. Reading uses Next only, so the transition line must have been Reset;
                // transpos and translab are two-slot scratch arrays from the caller. The UInt16
                // and UInt32 overloads below differ only in pixel type.
                int i;
                for (i = 0; i < TransWidth; i++)
                {
                    outputline[i] = label0Val;
                }

                Trans trans = transline.Next();
                int transindex = 0;
                while (!trans.IsSentinel)
                {
                    transpos[transindex] = trans.Pos;
                    translab[transindex] = trans.Label;
                    if (transindex == 1)     // to show that Var has filled 0,1 fields of translab, transpos
                    {
                        // Both ends of a run lie on the same contour ring, so both must carry the
                        // same label.
                        if (translab[1] != translab[0])
                        {
                            TmFillScrapMarkHelper2dError("[112] label mismatch");
                        }

                        if (isLabelImage)
                        {
                            // Example: a run with transitions at 3 and 7 and label 2 sets pixels
                            // 3, 4, 5 and 6 to 2.
                            byte labelval = (byte)translab[0];
                            for (int runindex = transpos[0]; runindex < transpos[1]; runindex++)
                            {
                                outputline[runindex] = labelval;
                            }
                        }
                        else
                        {
                            bool decision = attribs.GetDecision(translab[0]);
                            byte val = decision ? decisionTrueVal : decisionFalseVal;
                            for (int runindex = transpos[0]; runindex < transpos[1]; runindex++)
                            {
                                outputline[runindex] = val;
                            }
                        }
                    }
                    // Toggles between slot 0 (run start) and slot 1 (run end), so a run is written
                    // only once both its ends have been read.
                    transindex = 1 - transindex;

                    trans = transline.Next();
                }
                return;
            }

            unsafe void TranslineToOutput(LabelFunction func, TransLine transline, CompAttr attribs,
                                          UInt16* outputline, int[] transpos, uint[] translab, UInt16 label0Val, UInt16 decisionFalseVal, UInt16 decisionTrueVal)
            {
                // Fill line content with the label 0 value
                bool isLabelImage = func.AppType == LabelApp.LabelImage;
                int i;
                for (i = 0; i < TransWidth; i++)
                {
                    outputline[i] = label0Val;
                }

                Trans trans = transline.Next();
                int transindex = 0;
                while (!trans.IsSentinel)
                {
                    transpos[transindex] = trans.Pos;
                    translab[transindex] = trans.Label;
                    if (transindex == 1)     // to show that Var has filled 0,1 fields of translab, transpos
                    {
                        if (translab[1] != translab[0])
                        {
                            TmFillScrapMarkHelper2dError("[113] label mismatch");
                        }

                        if (isLabelImage)
                        {
                            // The label is cast to the 16-bit pixel type here.
                            UInt16 labelval = (UInt16)translab[0];
                            for (int runindex = transpos[0]; runindex < transpos[1]; runindex++)
                            {
                                outputline[runindex] = labelval;
                            }
                        }
                        else
                        {
                            bool decision = attribs.GetDecision(translab[0]);
                            UInt16 val = decision ? decisionTrueVal : decisionFalseVal;
                            for (int runindex = transpos[0]; runindex < transpos[1]; runindex++)
                            {
                                outputline[runindex] = val;
                            }
                        }
                    }
                    transindex = 1 - transindex;

                    trans = transline.Next();
                }
                return;
            }

            unsafe void TranslineToOutput(LabelFunction func, TransLine transline, CompAttr attribs,
                                          UInt32* outputline, int[] transpos, uint[] translab, UInt32 label0Val, UInt32 decisionFalseVal, UInt32 decisionTrueVal)
            {
                // Fill line content with the label 0 value
                bool isLabelImage = func.AppType == LabelApp.LabelImage;
                int i;
                for (i = 0; i < TransWidth; i++)
                {
                    outputline[i] = label0Val;
                }

                Trans trans = transline.Next();
                int transindex = 0;
                while (!trans.IsSentinel)
                {
                    transpos[transindex] = trans.Pos;
                    translab[transindex] = trans.Label;
                    if (transindex == 1)     // to show that Var has filled 0,1 fields of translab, transpos
                    {
                        if (translab[1] != translab[0])
                        {
                            TmFillScrapMarkHelper2dError("[114] label mismatch");
                        }

                        if (isLabelImage)
                        {
                            UInt32 labelval = translab[0];
                            for (int runindex = transpos[0]; runindex < transpos[1]; runindex++)
                            {
                                outputline[runindex] = labelval;
                            }
                        }
                        else
                        {
                            bool decision = attribs.GetDecision(translab[0]);
                            UInt32 val = decision ? decisionTrueVal : decisionFalseVal;
                            for (int runindex = transpos[0]; runindex < transpos[1]; runindex++)
                            {
                                outputline[runindex] = val;
                            }
                        }
                    }
                    transindex = 1 - transindex;

                    trans = transline.Next();
                }
                return;
            }

            /// <summary>
            /// A Trans is added wherever the foreground state changes; any nonzero value counts as
            /// foreground, and invert swaps that choice. A run reaching the line end is closed by a
            /// Trans at length. Example: values 0, 5, 5, 0, 7 give transitions 1, 3, 4, 5 and the
            /// sentinel, that is runs [1,3) and [4,5).
            /// </summary>
            unsafe TransLine CreateTransLine(byte* inputLine, int length, bool invert)
            {
                TransLine transline = new TransLine();
                bool valuesBefore = false;
                for (int i = 0; i < length; i++)
                {
                    bool valuesHere = !(inputLine[i] == 0);
                    bool valuesHereActual = invert ? !valuesHere : valuesHere;
                    if (valuesHereActual != valuesBefore)
                    {
                        valuesBefore = valuesHereActual;
                        transline.AddTrans(new Trans(i));
                    }
                }
                if (valuesBefore)
                {
                    transline.AddTrans(new Trans(length));
                }
                transline.AddTrans(Trans.Sentinel);

                return transline;
            }


            /// <summary>
            /// Merges the transitions of two neighbouring lines in position order and links them
            /// into contour rings. Two upper transitions with no lower one between them close a run
            /// that does not continue (Remove); two lower ones open a new run (Insert); an upper
            /// and a lower one carry a boundary across the lines (Extend). When both lines have a
            /// transition at the same position, the tie decides whether runs touching only
            /// diagonally join.
            /// </summary>
            void ConnectTransLines(TransLine upper, TransLine lower, bool connect8)
            {
                upper.Reset();
                lower.Reset();

                Trans upperTrans = upper.Next();
                Trans lowerTrans = lower.Next();

                // Every line starts left of all fences, with the sweep outside any run.
                actFence = rootFence; // begin of line

                filled = false; // anterior white space

                bool loopCondition = true;

                while (loopCondition)
                {
                    if (upperTrans.Pos < lowerTrans.Pos)
                    {
                        left = upperTrans;
                        upperTrans = upper.Next();
                        if (upperTrans.Pos < lowerTrans.Pos)
                        {
                            right = upperTrans;
                            upperTrans = upper.Next();
                            Remove();
                        }
                        else if (lowerTrans.Pos < upperTrans.Pos)
                        {
                            right = lowerTrans;
                            lowerTrans = lower.Next();
                            Extend(true);
                        }
                        else if (connect8)
                        {
                            if (filled)
                            {
                                right = upperTrans;
                                upperTrans = upper.Next();
                                Remove();
                            }
                            else
                            {
                                right = lowerTrans;
                                lowerTrans = lower.Next();
                                Extend(true);
                            }
                        }
                        else
                        {
                            if (filled)
                            {
                                right = lowerTrans;
                                lowerTrans = lower.Next();
                                Extend(true);
                            }
                            else
                            {
                                right = upperTrans;
                                upperTrans = upper.Next();
                                Remove();
                            }
                        }
                    }
                    else if (lowerTrans.Pos < upperTrans.Pos)
                    {
                        // Mirror case starting with a lower transition; the same tie rules apply,
                        // with Insert in place of Remove.
                        left = lowerTrans;
                        lowerTrans = lower.Next();
                        if (lowerTrans.Pos < upperTrans.Pos)
                        {
                            right = lowerTrans;
                            lowerTrans = lower.Next();
                            Insert();
                        }
                        else if (upperTrans.Pos < lowerTrans.Pos)
                        {
                            right = upperTrans;
                            upperTrans = upper.Next();
                            Extend(false);
                        }
                        else if (connect8)    // Connect8
                        {
                            if (filled)
                            {
                                right = lowerTrans;
                                lowerTrans = lower.Next();
                                Insert();
                            }
                            else
                            {
                                right = upperTrans;
                                upperTrans = upper.Next();
                                Extend(false);
                            }
                        }
                        else   // Connect4
                        {
                            if (filled)
                            {
                                right = upperTrans;
                                upperTrans = upper.Next();
                                Extend(false);
                            }
                            else
                            {
                                right = lowerTrans;
                                lowerTrans = lower.Next();
                                Insert();
                            }
                        }
                    }
                    else if (upperTrans.IsSentinel)
                    {
                        // Equal positions with the upper sentinel means both lines are exhausted,
                        // since only the sentinels hold Int32.MaxValue.
                        loopCondition = false;
                    }
                    else
                    {
                        // A transition at the same position in both lines: the boundary runs
                        // straight across, so the two are linked by Extend.
                        left = upperTrans;
                        upperTrans = upper.Next();
                        right = lowerTrans;
                        lowerTrans = lower.Next();
                        Extend(true);
                    }
                }

                return;
            }

            /// <summary>
            /// Opens a run found only in the lower line: two mated fences are placed right after
            /// actFence, and the sweep continues after the second one. Which of left and right
            /// points to the other follows filled, as in Extend and Remove.
            /// </summary>
            void Insert()
            {  // include 2 new fences into the active fence list
                Fence fn = new Fence(actFence.Next);
                Fence fn2 = new Fence(fn);
                actFence.Next = fn2;
                fn2.Mate = fn;
                fn.Mate = fn2;
                if (filled)
                {
                    left.Path = right;
                }
                else
                {
                    right.Path = left;
                }
                actFence = fn;
            }

            /// <summary>
            /// Carries one boundary from one line to the other and crosses it, so filled flips and
            /// actFence moves one fence on. When filled equals filledSetRight, right points to
            /// left; otherwise left points to right.
            /// </summary>
            void Extend(bool filledSetRight)
            {
                if (filled == filledSetRight)
                {
                    right.Path = left;
                }
                else
                {
                    left.Path = right;
                }
                filled = !filled;
                actFence = actFence.Next;
            }

            /// <summary>
            /// Closes the run between the two fences after actFence and unlinks both. If they are
            /// mates, the piece they enclosed is finished: the first fence's posts, and a new Post
            /// for the closed ring carrying the second fence's posts, go to the fence beyond.
            /// Otherwise two separate pieces meet here; the mates of the removed fences become
            /// mates of each other, and each takes the posts of the other removed fence.
            /// </summary>
            void Remove()
            {  // Remove 2 fences from the active fence list
                Fence oldFn = actFence.Next;
                Fence oldFn2 = oldFn.Next;

                actFence.Next = oldFn2.Next;

                if (filled)
                {
                    right.Path = left;
                }
                else
                {
                    left.Path = right;
                }

                if (oldFn.Mate == oldFn2)
                {
                    oldFn2.Next.Cont.Take(oldFn.Cont);
                    oldFn2.Next.Cont.Take(new Post(oldFn2, right));
                    oldFn = null;
                }
                else
                {
                    Fence fn = oldFn.Mate;
                    Fence fn2 = oldFn2.Mate;
                    fn.Mate = fn2;
                    fn2.Mate = fn;
                    fn.Cont.Take(oldFn2.Cont);
                    fn2.Cont.Take(oldFn.Cont);
                }
            }

            //=============================================================================================

            uint AssignLabels(Post root)
            {
                // Labels every ring reachable from root and returns how many labels were used, 0
                // for an image without runs.
                LocalLabel doLocalLabel = new LocalLabel();

                AssignLabelsOuter(root, doLocalLabel);

                return doLocalLabel.Last();
            }

            /// <summary>
            /// Each post directly in the container gets a fresh label; the rings nested in it, its
            /// holes, get the same label since they bound the same region. Anything inside those
            /// holes is labelled by the recursive call with fresh labels, so recursion depth grows
            /// with the nesting of regions and holes.
            /// </summary>
            void AssignLabelsOuter(Post innerPost, LocalLabel doLocalLabel)
            {

                uint label;

                foreach (var post in innerPost.Cont.Posts)
                {
                    label = doLocalLabel.Fresh();
                    post.Entry.LabelContour(label);
                    foreach (var innerpost in post.Cont.Posts)
                    {
                        innerpost.Entry.LabelContour(label);
                        AssignLabelsOuter(innerpost, doLocalLabel);
                    }
                }
            }

            //====================================================================================

            void FlagLabelsAtMargins(TransLine[] transTile, bool[] margins, bool flagTrue, CompAttr attribs)
            {
                // Sets the decision true for every label reaching a flagged side of the tile. Top
                // and bottom come from the runs of the first and last lines, left and right from a
                // run starting at 0 or ending at TransWidth on any line. Null margins flag all
                // four sides; in a one-line tile both passes read the same line.
                bool flagLeft = true;
                bool flagRight = true;
                bool flagBottom = true;
                bool flagTop = true;

                if (margins != null)
                {
                    // A side is flagged when its border status equals flagTrue: true selects image
                    // borders, false selects sides shared with neighbouring tiles.
                    flagLeft = (margins[0] == flagTrue);
                    flagRight = (margins[1] == flagTrue);
                    flagBottom = (margins[2] == flagTrue);
                    flagTop = (margins[3] == flagTrue);
                }
                // Only the first and last lines are read here, each from its start.
                foreach (var indtransline in new[] { 0, transTile.Length - 1 })
                {
                    TransLine transline = transTile[indtransline];
                    transline.Reset();

                    int transindex = 0;

                    int[] transpos = new int[2];
                    uint[] translab = new uint[2];

                    Trans trans = transline.Next();
                    while (!trans.IsSentinel)
                    {
                        transpos[transindex] = trans.Pos;
                        translab[transindex] = trans.Label;

                        if (transindex == 1)
                        {
                            if (translab[1] != translab[0])
                            {
                                TmFillScrapMarkHelper2dError("[117] label mismatch");
                            }
                            if (((indtransline == 0) && flagBottom != false) || ((indtransline == transTile.Length - 1) && flagTop != false))
                            {
                                attribs.SetDecision(translab[0], true);
                            }
                        }
                        transindex = 1 - transindex;
                        trans = transline.Next();
                    }
                }
                Trans first;
                Trans last;
                for (int indtransline = 0; indtransline < transTile.Length; indtransline++)
                {
                    var transline = transTile[indtransline];
                    transline.FirstLast(out first, out last);

                    if (first != null && first.Pos == 0)
                    {
                        if (flagLeft)
                        {
                            attribs.SetDecision(first.Label, true);
                        }
                    }
                    // Example: with TransWidth 8, a line whose last run is [5,8) flags that run's
                    // label for the right side.
                    if (last != null && last.Pos == TransWidth)
                    {
                        if (flagRight)
                        {
                            attribs.SetDecision(last.Label, true);
                        }
                    }
                }
            }

            //============================================================================================
            void ComputeAreas(TransLine[] transTile, CompAttr attribs)
            {
                // A region's area is the sum of its run lengths over all lines. Example: runs
                // [1,3) and [4,5) with label 2 add 2 and 1, giving label 2 an area of 3.
                for (int indtransline = 0; indtransline < transTile.Length; indtransline++)
                {
                    TransLine transline = transTile[indtransline];
                    transline.Reset();

                    int transindex = 0;
                    int[] transpos = new int[2];
                    uint[] translab = new uint[2];

                    Trans trans = transline.Next();
                    while (!trans.IsSentinel)
                    {
                        transpos[transindex] = trans.Pos;
                        translab[transindex] = trans.Label;
                        if (transindex == 1)
                        {
                            if (translab[1] != translab[0])
                            {
                                TmFillScrapMarkHelper2dError("[118] label mismatch");
                            }
                            attribs.SumUp(translab[0], (transpos[1] - transpos[0]));
                        }
                        transindex = 1 - transindex;
                        trans = transline.Next();
                    }
                }

            }
        }

        public partial class Pass2_LabelConnect
        {
            /// <summary>
            /// Records which of this tile's labels meet labels of the neighbour tiles below, to the
            /// right and at the two lower corners. fore selects the pixels compared: false for
            /// FillHoles and for background labelling, true otherwise. Each shared edge and corner
            /// is compared from exactly one of its tiles, so every adjacency is recorded once.
            /// </summary>
            public void CollectGlobalLabelPairs(LabelFunction func, Image2dData labelsTile, CompAttr attributes)
            {
                bool fore = (func.AppType != LabelApp.FillHoles) &&
                            ((func.AppType != LabelApp.LabelImage) || func.LabelForeground);
                LabelPairs[] pairsDirections = new LabelPairs[4];
                for (int dir = 0; dir < 4; dir++)
                {
                    pairsDirections[dir] = new LabelPairs();
                }
                // This order fills pairsDirections 0 to 3 to match the TileGrid offsets (-1,+1),
                // (0,+1), (+1,+1) and (+1,0).
                CornerCompareLeftBottom(fore, labelsTile, pairsDirections[0]);
                MarginCompareBottom(fore, labelsTile, pairsDirections[1]);
                CornerCompareRightBottom(fore, labelsTile, pairsDirections[2]);
                MarginCompareRight(fore, labelsTile, pairsDirections[3]);

                attributes.SetPairsDirections(pairsDirections);
            }
        }

        public class Pass_Condensation
        {
            /// <summary>
            /// Tile layout for condensation with a row-major identifier, y * TileCountX + x.
            /// Example: with 3 tiles per row, tile (2,1) has identifier 5, and 5 maps back to
            /// (2,1).
            /// </summary>
            class TileGrid
            {
                public readonly int NumNeighbours = 4;
                public TileGrid(int tileCountX, int tileCountY)
                {
                    TileCountX = tileCountX;
                    TileCountY = tileCountY;
                    // Index d gives the neighbour for direction d of PairsDirections; y + 1 is the
                    // tile that bottom refers to.
                    OffsetX = new int[4] { -1, 0, 1, 1 };
                    OffsetY = new int[4] { 1, 1, 1, 0 };
                }
                public int TileCountX { get; set; }
                public int TileCountY { get; set; }

                public int[] OffsetX { get; set; }
                public int[] OffsetY { get; set; }


                public void TileIdentifierToTileIndices(int tileIdentifier, out int tileIndexX, out int tileIndexY)
                {
                    tileIndexX = tileIdentifier % TileCountX;
                    tileIndexY = tileIdentifier / TileCountX;
                }
                public int TileIndicesToTileIdentifier(int tileIndexX, int tileIndexY)
                {
                    return tileIndexY * TileCountX + tileIndexX;
                }
            }

            /// <summary>
            /// Resolves regions crossing tiles after every tile has run passes 1 and 2. The order
            /// matters: global labels are assigned first, which sizes globalEntries; each entry
            /// starts as its own chain; pairs join chains; then each chain is resolved once. For
            /// LabelImage, final label ranges are assigned first so that HandleAllClusters can
            /// choose one final label per chain; with LocalLabelsOnly nothing is merged.
            /// </summary>
            public void Condense(LabelFunction func, CompAttr[,] attributesArray)
            {
                TileGrid tg = new TileGrid(attributesArray.GetLength(0), attributesArray.GetLength(1));

                if (func.AppType == LabelApp.LabelImage)
                {
                    if (func.LocalLabelsOnly)
                    {
                        return;
                    }
                    AssignFinalLabels(tg, attributesArray);
                }

                // Index 0 of globalEntries stays unused, since global labels start at 1.
                int numGlobalLabels = AssignGlobalLabels(tg, attributesArray);

                GlobalEntry[] globalEntries = new GlobalEntry[numGlobalLabels];

                // This routine initializes the chains
                InitializeGlobalEntries(tg, attributesArray, globalEntries);

                // Makes pair connections
                ConnectGlobalLabelPairs(tg, attributesArray, globalEntries);

                HandleAllClusters(func, globalEntries, tg, attributesArray);
            }

            /// <summary>
            /// Gives every local label appearing in any pair a global label, counting from 1 in
            /// tile order, and returns one past the highest, used as the array length. Pair lists
            /// toward neighbours outside the grid must be empty, since the neighbour indices are
            /// used without a range check.
            /// </summary>
            int AssignGlobalLabels(TileGrid tg, CompAttr[,] attributesArray)
            {
                int limitGlobalLabel = 1;


                for (int tileIndexX = 0; tileIndexX < tg.TileCountX; tileIndexX++)
                {
                    for (int tileIndexY = 0; tileIndexY < tg.TileCountY; tileIndexY++)
                    {
                        var ala = attributesArray[tileIndexX, tileIndexY];

                        for (int direct = 0; direct < tg.NumNeighbours; direct++)
                        {
                            if (ala.PairsDirections[direct].Pairlist.Count > 0)
                            {
                                CompAttr alac =
                                    attributesArray[tileIndexX + tg.OffsetX[direct], tileIndexY + tg.OffsetY[direct]];
                                foreach (var pair in ala.PairsDirections[direct].Pairlist)
                                {
                                    limitGlobalLabel = ala.EnterLocalGlobalTwin(pair.Here, limitGlobalLabel);
                                    limitGlobalLabel = alac.EnterLocalGlobalTwin(pair.There, limitGlobalLabel);
                                }
                            }
                        }
                    }
                }

                return limitGlobalLabel;
            }


            /// <summary>
            /// Tiles, taken column by column, get disjoint consecutive ranges. Example: tiles with
            /// 3 and 2 labels get 1..3 and 4..5.
            /// </summary>
            void AssignFinalLabels(TileGrid tg, CompAttr[,] attributesArray)
            {
                uint finalLabel = 1;
                for (int tileIndexX = 0; tileIndexX < tg.TileCountX; tileIndexX++)
                {
                    for (int tileIndexY = 0; tileIndexY < tg.TileCountY; tileIndexY++)
                    {

                        var ala = attributesArray[tileIndexX, tileIndexY];
                        finalLabel = ala.MakeLocalToFinalLabelTable(finalLabel);
                    }
                }
            }


            void InitializeGlobalEntries(TileGrid tg, CompAttr[,] attributesArray, GlobalEntry[] globalEntries)
            {
                for (int tileIndexX = 0; tileIndexX < tg.TileCountX; tileIndexX++)
                {
                    for (int tileIndexY = 0; tileIndexY < tg.TileCountY; tileIndexY++)
                    {
                        var ala = attributesArray[tileIndexX, tileIndexY];
                        ala.FillGlobalEntries(globalEntries, tg.TileIndicesToTileIdentifier(tileIndexX, tileIndexY));
                    }
                }
            }

            /// <summary>
            /// Both ends of every pair were made twins by AssignGlobalLabels, so GetGlobalLabel
            /// finds them; ConnectGlobals then merges their chains.
            /// </summary>
            void ConnectGlobalLabelPairs(TileGrid tg, CompAttr[,] attributesArray, GlobalEntry[] globalEntries)
            {
                for (int tileIndexX = 0; tileIndexX < tg.TileCountX; tileIndexX++)
                {
                    for (int tileIndexY = 0; tileIndexY < tg.TileCountY; tileIndexY++)
                    {
                        var ala = attributesArray[tileIndexX, tileIndexY];

                        for (int direct = 0; direct < tg.NumNeighbours; direct++)
                        {
                            var pair = ala.PairsDirections[direct];
                            if (pair.Pairlist.Count > 0)
                            {
                                var alac = attributesArray[tileIndexX + tg.OffsetX[direct], tileIndexY + tg.OffsetY[direct]];
                                foreach (var pr in pair.Pairlist)
                                {
                                    int cglobalLabel = ala.GetGlobalLabel(pr.Here);
                                    int nglobalLabel = alac.GetGlobalLabel(pr.There);
                                    ConnectGlobals(globalEntries, cglobalLabel, nglobalLabel);
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Visits each chain once. The first walk around the ring gathers the attributes of all
            /// its pieces; the second writes the resulting decision or final label back into each
            /// piece's tile and sets its chain to 0. Labels in no pair keep the decision made in
            /// pass 1.
            /// </summary>
            void HandleAllClusters(LabelFunction func, GlobalEntry[] globalEntries, TileGrid tg, CompAttr[,] attributesArray)
            {
                AttributeCollector ac = new AttributeCollector(func);

                for (int startgbindex = 1; startgbindex < globalEntries.Length; startgbindex++)
                {
                    int startgb = startgbindex;
                    int gb;
                    int gbchain = globalEntries[startgb].GlobalChain;
                    // A chain of 0 means this entry was already resolved as part of an earlier
                    // ring.
                    if (gbchain != 0)
                    {
                        ac.Reset();
                        gb = startgb;
                        do
                        {
                            // there is a real chain
                            int savegb = gb;
                            CompAttr localAttr = AttributesFromTileIdentifier(globalEntries[savegb].TileIdentifier, tg,
                                                                              attributesArray);
                            uint localLabel = globalEntries[savegb].LocalLabel;

                            ac.SumAttribute(localAttr, localLabel);

                            gb = globalEntries[gb].GlobalChain;
                        } while (gb != startgb); // around the loop. Nothing left to do

                        // Now set the decisions
                        uint finalLabel = 0;
                        bool decision = false;
                        bool isToLabel = func.AppType == LabelApp.LabelImage && !func.LocalLabelsOnly;
                        if (isToLabel)
                        {
                            finalLabel = ac.FinalLabel();
                        }
                        else
                        {
                            decision = ac.Decision();
                        }

                        gb = startgb;
                        do
                        {
                            // there is a real chain
                            int savegb = gb;
                            CompAttr localAttr = AttributesFromTileIdentifier(globalEntries[savegb].TileIdentifier, tg,
                                                                              attributesArray);
                            uint localLabel = globalEntries[savegb].LocalLabel;

                            if (isToLabel)
                            {
                                localAttr.SetFinalLabel(localLabel, finalLabel);
                            }
                            else
                            {
                                localAttr.SetDecision(localLabel, decision);
                            }
                            gb = globalEntries[gb].GlobalChain;
                            // The next link is read before zeroing, so the walk stays intact while
                            // each visited entry is marked done.
                            globalEntries[savegb].GlobalChain = 0;
                        } while (gb != startgb); // around the loop. Nothing left to do
                    }
                }
            }

            /// <summary>
            /// Chains are circular lists joined by swapping the next links of one node from each. A
            /// swap joins two different rings but would split a single ring, so it happens only
            /// when the labels are known to be on different rings: one is alone, or a walk around
            /// the central ring never meets the neighbour. Example: rings 1→2→1 and 3→3; connecting
            /// 1 and 3 gives 1→3→2→1.
            /// </summary>
            void ConnectGlobals(GlobalEntry[] globalEntries, int centralGlobalLabel, int neighbourGlobalLabel)
            {

                int centralGlobalChain = globalEntries[centralGlobalLabel].GlobalChain;
                int neighbourGlobalChain = globalEntries[neighbourGlobalLabel].GlobalChain;

                if ((centralGlobalChain == centralGlobalLabel) || (neighbourGlobalChain == neighbourGlobalLabel))
                {
                    globalEntries[centralGlobalLabel].GlobalChain = neighbourGlobalChain;
                    globalEntries[neighbourGlobalLabel].GlobalChain = centralGlobalChain;
                }
                else
                {
                    for (int chainGlobalLabel = centralGlobalChain; chainGlobalLabel != centralGlobalLabel;
                         chainGlobalLabel = globalEntries[chainGlobalLabel].GlobalChain)
                    {
                        if (chainGlobalLabel == neighbourGlobalLabel)
                        {
                            return; // nothing will be changed
                        }
                    }

                    globalEntries[centralGlobalLabel].GlobalChain = neighbourGlobalChain;
                    globalEntries[neighbourGlobalLabel].GlobalChain = centralGlobalChain;
                }
            }


            CompAttr AttributesFromTileIdentifier(int tileIdentifier, TileGrid tg, CompAttr[,] attributesArray)
            {
                int tileIndexX;
                int tileIndexY;
                tg.TileIdentifierToTileIndices(tileIdentifier, out tileIndexX, out tileIndexY);
                return attributesArray[tileIndexX, tileIndexY];
            }


            /// <summary>
            /// Accumulates over one chain: FillHoles and MarkObjects OR the pieces' flags, Scrap
            /// adds their local areas, and LabelImage keeps the largest final label, so every piece
            /// of a region gets the same one. Reset must precede each chain.
            /// </summary>
            class AttributeCollector
            {
                LabelFunction func;
                bool oredDecisions;
                long longattribute;
                uint finalLabel;

                public AttributeCollector(LabelFunction func)
                {
                    this.func = func;
                }

                public void Reset()
                {
                    oredDecisions = false;
                    longattribute = 0;
                    finalLabel = 0;
                }

                public void SumAttribute(CompAttr attributes, uint label)
                {
                    switch (func.AppType)
                    {
                        case LabelApp.FillHoles:
                        case LabelApp.MarkObjects:
                            // With the OR, a FillHoles region touching the image border in any
                            // tile counts as touching it in every tile it spans.
                            oredDecisions = oredDecisions || attributes.GetDecision(label);
                            break;
                        case LabelApp.Scrap:
                            longattribute += attributes.GetLongAttribute(label);
                            break;
                        case LabelApp.LabelImage:
                            if (!func.LocalLabelsOnly)
                            {
                                finalLabel = Math.Max(finalLabel, attributes.GetFinalLabel(label));
                            }
                            break;
                        default:
                            TmFillScrapMarkHelper2dError("[122] illegal label app");
                            break;
                    }
                }
                public uint FinalLabel()
                {
                    return finalLabel;
                }
                public bool Decision()
                {
                    switch (func.AppType)
                    {
                        case LabelApp.FillHoles:
                        case LabelApp.MarkObjects:
                            return oredDecisions;
                        case LabelApp.Scrap:
                            // Example: pieces of area 40 and 70 with range 10..100 total 110, so
                            // the region is out of range although each piece alone is inside it.
                            return (longattribute >= func.AreaLow && longattribute <= func.AreaHigh);
                        case LabelApp.LabelImage: // no decisions requierd
                            return false;
                        default:
                            TmFillScrapMarkHelper2dError("[123] illegal label app");
                            return false;
                    }
                }
            }
        }

        public partial class Pass3_ComputeOutput
        {
        }

    }
}
