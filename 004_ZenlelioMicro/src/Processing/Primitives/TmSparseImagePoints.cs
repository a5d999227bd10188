/*
 * Stores a set of image pixel coordinates as sorted lines in one ushort array, and derives new
 * sets from it: unions, border points, maximum candidates, plateau points and maxima. A set comes
 * either from a finished array or from assembly. Assembly calls OpenNewLine, AddPointToLine and
 * CloseNewLine for each line in ascending y and x, then TerminateNewLines once; that call compacts
 * the array and makes the set read-only. Reads use a lazily built table of line start positions
 * and two cursors: one reads line by line, the other fetches lines y-1, y and y+1 while y rises.
 * Derived sets are always new objects, built with the same append calls.
 */
using System;


using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// A data structure how to store the coordinates of a set of image points marked as '1' in an image.
    /// While the points are being assembled, they are appended to an array that grows as needed.<br/>
    /// After the assembling work is finished, the array is compacted into a much more memory efficient array.<br/>
    /// <br/>
    /// The points are stored sorted in ascending order. First the Y coordinates are sorted; pixels with the same Y are 'one line'. 
    /// The line data is sorted from the lowest X coordinate to the highest.<br/>
    /// <br/>
    /// The complete line data is stored in an array of ushorts. Each line starts with its Y coordinate and has an end marker, which is the max value of ushort.
    /// It can thus also not be a valid coordinate. The data finally ends with an additional end marker.<br/>
    /// <br/>
    /// true empty doens't make sense, but is stored as one Sentinel char. <br/>
    /// A single point is stored as an array with four elements: {y, x, Sentinel, Sentinel}<br/>
    /// 
    /// </summary>
    public class TmSparseImagePoints
    {
        // const----------------------------------------------------
        private const ushort Sentinel = ushort.MaxValue;
        /// <summary>
        /// Returned for a missing line, point or neighbour. The literal -1 written into neighbour
        /// slot arrays means the same.
        /// </summary>
        private const int NotMember = -1;
        /// <summary>
        /// Initial capacity of an array being assembled. OptionalExtendData doubles it as needed:
        /// 8, then 16, then 32.
        /// </summary>
        private const int DataInitLength = 8;



        // private variables----------------------------------------------------

        private int dataLength;
        /// <summary>
        /// Next write position during assembly. It becomes -1 once the set is finished, so any
        /// later append would write at index -1 and throw.
        /// </summary>
        private int appendIndex;
        private int lineRetractIndex; // if nothing has been added to a newly opened line, it is retracted
        /// <summary>
        /// Counts stored lines. CloseNewLine raises it only for a line it keeps, so retracted empty
        /// lines are never counted.
        /// </summary>
        private int lineCount;

        // high speed helpers------
        //
        private int[] lineStartArray; // an array that holds the start index of each line in pointData

        // sequential read---------
        private int lastSequentialReadIndex;

        // read three lines at once
        private int lastTripleLineReadIndex;


        // ctor-----------------------------------------------------

        /// <summary>
        /// Create an empty list of points.<br />
        /// Data can be appended with 'OpenNewLine', if the data arrangement is then finalized with
        /// 'TerminateNewLines' the coordinate data is become accessible.
        /// </summary>
        public TmSparseImagePoints()
        {
            pointData = new ushort[DataInitLength];
            // During assembly this is the array capacity; after TerminateNewLines it is the exact
            // data length.
            dataLength = DataInitLength;

            appendIndex = 0;
            // no more valid read operations
        }

        /// <summary>
        /// Set a List of point coordinates represented in SparseImage format by the given set of coordinates.
        /// </summary>
        /// <param name="pointData"></param>
        public TmSparseImagePoints(ushort[] pointData)
        {
            // The array is used as given, without copying. It must end with the extra sentinel,
            // because the counting loop below stops only there.
            this.pointData = pointData;
            this.dataLength = pointData.Length;

            this.appendIndex = -1;  // no more append operations
            this.lineCount = 0;
            // count lines

            int i = 0;
            while (this.pointData[i] != ushort.MaxValue)
            {
                while (this.pointData[i] != ushort.MaxValue)
                    i++;
                this.lineCount++;
                i++;

            }
        }

        // constant data-------------------------------------------------

        /// <summary>
        /// An empty SparseImage format is just one ushort, that marks it as having no points.
        /// </summary>
        private static ushort[] rawEmpty = new ushort[] { ushort.MaxValue };
        /// <summary>
        /// The single-sentinel array, which the array constructor reads as a set with no lines.
        /// </summary>
        public static ushort[] RawEmpty => rawEmpty;

        #region read_methods
        // basic read interface-------------------------------------------------

        public bool IsEmpty()
        {
            // Only a finished set with no lines has length 1. An array still being assembled has
            // at least eight slots, so it never counts as empty here.
            return this.pointData.Length <= 1;
        }

        /// <summary>
        /// Return the internal data structure directly. For debugging and simulation.
        /// </summary>
        /// <returns></returns>
        public ushort[] GetRawData()
        {
            return pointData;
        }

        /// <summary>
        /// Each point adds one entry to both lists at the same position, in ascending y and then x.
        /// Uses the sequential cursor, so any sequential read in progress is reset.
        /// </summary>
        public void GetPointList(out List<int> xList, out List<int> yList)
        {
            xList = new List<int>();
            yList = new List<int>();

            this.ResetForSequentialRead();
            int i, j, x;
            while (this.GetNextLineSequential(out i, out j))
            {
                // i starts at the first x after the line's y, and the loop stops at the line's end
                // marker.
                while ((x = pointData[i++]) != Sentinel)
                {
                    xList.Add(x);
                    yList.Add(j);
                }
            }
        }

        public List<Point> GetPointList()
        {
            var pointList = new List<Point>();
            this.ResetForSequentialRead();
            int i, j, x;
            while (this.GetNextLineSequential(out i, out j))
            {
                while ((x = pointData[i++]) != Sentinel)
                {
                    pointList.Add(new Point(x, j));
                }
            }

            return pointList;
        }



        /// <summary>
        /// Walks the points by raw array position. Start with pointIndex 0, then pass back both
        /// pointIndex and y on each call, because y changes only when a new line begins. Example
        /// {3,5,7,S,S}: the first call gives (5,3) and leaves pointIndex at 2. The second gives
        /// (7,3). The third reads the marker at 3 and the final sentinel at 4, then returns false.
        /// </summary>
        public bool GetNextPointSequential(ref int pointIndex, ref int x, ref int y)
        {
            if (pointIndex == 0)
            {
                y = pointData[pointIndex++];
                if (y == Sentinel)
                    return false;
                x = pointData[pointIndex++];
                return true;
            }

            x = pointData[pointIndex++];
            // A sentinel here ends the current line, so the next value is either the following
            // line's y or the final sentinel.
            if (x == Sentinel)
            {
                y = pointData[pointIndex++];
                if (y == Sentinel)
                    return false;
                x = pointData[pointIndex++];
            }

            return true;
        }

        #endregion

        #region change_methods

        // how to modify the list after assemply is finalized
        /// <summary>
        /// Returns a new list having the lines of merge and this merged in the corrent order.<br/>
        /// When lines are present in both, they are interleaved to yield the correct order.
        /// </summary>
        /// <param name="merge"></param>
        /// <returns></returns>
        public TmSparseImagePoints Merge(TmSparseImagePoints merge)
        {
            // Both sets must be finished. Neither is changed, and a point present in both appears
            // once in the result.
            return this.MergeImpl(merge);
        }

        #endregion

        #region incremental_construction


        // incrementally add acoordinate lists
        // an operation that definies the line has to follow
        // other metheds for incremendal write operation are not valid.
        public void OpenNewLine(int y)
        {
            // Lines must be opened in strictly ascending y, and each must be closed before the
            // next opens. The binary searches, merges and triple-line reads all depend on that
            // order.
            this.OptionalExtendData();

            // Remembers where the y value was written, so CloseNewLine can drop a line that
            // received no x.
            this.lineRetractIndex = this.appendIndex;
            this.pointData[appendIndex++] = (ushort)y;
        }

        public void AddPointToLine(int x)
        {
            this.OptionalExtendData();

            // x values must arrive in strictly ascending order and stay below ushort.MaxValue,
            // since that value is the end marker. Larger ints wrap in the cast.
            this.pointData[this.appendIndex++] = (ushort)x;
        }


        public void CloseNewLine()
        {
            // Only the y was written, so the whole line is removed. This keeps every stored line
            // non-empty, which GetColumnIndex and GetNextPointSequential rely on.
            if (this.appendIndex == this.lineRetractIndex + 1)
            {
                // retract
                this.appendIndex = this.lineRetractIndex;
            }
            else
            {
                OptionalExtendData();
                this.pointData[this.appendIndex++] = ushort.MaxValue;
                this.lineCount++;
            }
        }

        // terminate
        public void TerminateNewLines()
        {
            OptionalExtendData();
            // This sentinel follows the last line's end marker, so the array ends with two
            // sentinels in a row. If no line was kept, it is a lone sentinel.
            this.pointData[this.appendIndex++] = Sentinel;

            // convert to more memory efficient data representation  (Compress)
            this.dataLength = appendIndex;
            this.appendIndex = -1;  // is set to -1 after TerminateNewLines
            // Copies exactly appendIndex values, so the finished array has no spare capacity.
            // dataLength then equals its length, which GetColumnIndex and the east-neighbour test
            // use to find the end of the last line.
            var newData = new ushort[this.dataLength];
            for (int i = 0; i < dataLength; i++)
            {
                newData[i] = pointData[i];
            }

            this.pointData = newData;

        }
        #endregion

        #region maximum_points
        /// <summary>
        /// Compute the SparseMaximumPoints for a given image based on the SparseMaximumPointCandidates of the image<br/>
        /// for upper and the image of *this being lower<br/>
        /// The thing is: Maximum points that are not smaller than their three upper neighbours form a candidate set. <br/>
        /// Wheater a candidate is a maxima or not depends on wether there exists a neighbour pixel in the three point (lower) image, that is higher. <br/>
        /// If this exists, the candidate is discarded, if not, the pixel becomes what is called a (side) plateau.<br/>
        /// This plateau is not guaranteed to be a maxima, but see if the candidate is indeed higher
        /// than any neighbour that has been marked as a plateau condidate again, that
        /// 'begs' (as opposed to 'seems') to be a maximum.<br/>
        /// By the way, there is no explicit lists of the candidates...<br/>
        /// Another problem: Some maxima points can be on the image margin, which can not be candidates.
        /// They have to be set as sidePlateauPoints in a second run (side plateau points can then extend the actual plateau, of course.<br/>
        /// </summary>
        /// <param name="upper"></param>
        /// <param name="sizeX"></param>
        /// <param name="sizeY"></param>
        /// <param name="sidePlateauPoints"></param>
        /// <param name="bigsidePoints"></param>
        /// <returns></returns>
        public TmSparseImagePoints ComputeMaximumPointsAndSidePlateauPoints(
            TmSparseImagePoints upper, int sizeX, int sizeY,
            out TmSparseImagePoints sidePlateauPoints,
            out TmSparseImagePoints bigsidePoints)
        {
            TmSparseImagePoints nonCandidateMarginPoints;
            // Step one keeps each point of this set that has no point of upper in its 3 by 3
            // window. Points that do have one and lie on the image border are collected
            // separately.
            var candidates = this.MaximumCandidates(upper, sizeX, sizeY, out nonCandidateMarginPoints);
            // Step two picks each candidate whose 3 by 3 window holds a point of this set that is
            // not itself a candidate.
            var plateauPoints = candidates.PlateauPoints(this);

            bool areThereMargineMarkedPoints;
            sidePlateauPoints = new TmSparseImagePoints();
            // Step three flood-fills every 8-connected group of candidates that contains such a
            // point. Unmarked candidates become the result, and marked candidates on the border go
            // to sidePlateauPoints.
            var maximumPoints = candidates.MaximumPointsAndSidePlateauPoints(
                plateauPoints, sizeX, sizeY,
                ref sidePlateauPoints, out areThereMargineMarkedPoints);


            // the points of upper on the image margin are joined
            // with the non candidate margin points
            var marginPoints = upper.MarginPoints(sizeX, sizeY);
            // bigsidePoints is the union of the border points of upper and the border points that
            // step one removed.
            bigsidePoints = nonCandidateMarginPoints.Merge(marginPoints);  // union

            return maximumPoints;

        }



        /// <summary>
        /// Traditionally, plateau points are found my searching for maximum candidates, that do not have any higher neighbours anywhere.<br/>
        /// Only for this approach to work, the image that these plateau points accompany has to have plateaus extended, so side plateau points are marked as such.<br/>
        /// If instead, markers are used that mark whole plateaus and there is more control of the propagation into the image, then currently interfaces that take
        /// marker input have to accept candidate plateau points, as they are easier to compute. The result might then be not a maximum point, but just a side plateau point, that is seems to be
        /// a locally higher point
        /// </summary>
        /// <param name="sidePlateauPoints"></param>
        /// <param name="sizeX"></param>
        /// <param name="sizeY"></param>
        /// <param name="newSidePlateauPoints"></param>
        /// <param name="areThereMarkedPoints"></param>
        /// <returns></returns>
        public TmSparseImagePoints ComputeMaximumPointsAndSidePlateauPoints(
            List<Point> sidePlateauPoints, int sizeX, int sizeY,
            out TmSparseImagePoints newSidePlateauPoints,
            out bool areThereMarkedPoints)
        {
            // One marker byte per array position, so a point's marker is found at its own position
            // in pointData.
            var plateauMarker = new byte[dataLength];
            var queue = new Queue<int>();
            // Built before the lookups because GetPointIndex searches through lineStartArray. This
            // set must be finished and hold at least one line, since the line search reads the
            // first entry unchecked.
            this.MakeLineStartArray();
            foreach (var marker in sidePlateauPoints)
            {
                int lineIndex;
                int pointIndex = GetPointIndex(marker.X, marker.Y, out lineIndex);
                // Seeds that are not points of this set are skipped.
                if (pointIndex != NotMember)
                {
                    // A group already reached from an earlier seed is not filled again, because
                    // the fill returns at once on a marked start point.
                    this.MarkComponentFromPointAndLineIndex(pointIndex, lineIndex, ref plateauMarker, ref queue);
                }
            }

            newSidePlateauPoints = new TmSparseImagePoints();
            // Unmarked points become the returned maxima. Marked points set areThereMarkedPoints,
            // and those on the image border also go to newSidePlateauPoints.
            var maximumPoints = this.SeparateMaximaThroughMarkers(
                plateauMarker, sizeX, sizeY, ref newSidePlateauPoints, out areThereMarkedPoints);

            return maximumPoints;
        }


        public bool IsMember(int x, int y)
        {
            // Guards the set with no lines, because the line search reads the first line's y
            // without checking lineCount.
            if (pointData.Length == 1)
                return false;

            this.MakeLineStartArray();
            int lineIndex;
            int pointIndex = this.GetPointIndex(x, y, out lineIndex);
            return pointIndex != NotMember;
        }

        #endregion

        #region internals
        // Margin points are points on the image border, which are, by definition set as sidePlateauPoints
        private TmSparseImagePoints MarginPoints(int sizeX, int sizeY)
        {
            TmSparseImagePoints marginPoints = new TmSparseImagePoints();

            // prepare for possible empty image
            if (this.IsEmpty())
            {
                // An empty input gives a finished empty set instead of running the reader over a
                // set with no lines.
                marginPoints.TerminateNewLines();
                return marginPoints;
            }

            // traverse
            int i, x, y;

            // Example with sizeX 10 and sizeY 5: a line at y 2 holding 0, 4 and 9 yields 0 and 9.
            // A line at y 4 is the bottom row, so it yields all its points.
            int x_right = sizeX - 1;
            int y_bottom = sizeY - 1;

            this.ResetForSequentialRead();
            while (this.GetNextLineSequential(out i, out y))
            {
                marginPoints.OpenNewLine(y);

                if (y == 0 || y == y_bottom)
                {
                    while ((x = pointData[i++]) != Sentinel)
                    {
                        marginPoints.AddPointToLine(x);
                    }
                }
                else
                {
                    while ((x = pointData[i++]) != Sentinel)
                    {
                        if (x == 0 || x == x_right)
                            marginPoints.AddPointToLine(x);
                    }

                }

                // A row with no border points is retracted here, so the result holds only
                // non-empty lines.
                marginPoints.CloseNewLine();
            }

            marginPoints.TerminateNewLines();

            return marginPoints;
        }

        /// <summary>
        /// Duration: plateauPoints.Length + allPoints.length<br/>
        /// This operation is most efficient, if 'plateauPoint' is shorter than 'allPoints'.
        /// </summary>
        /// <param name="plateauPoints"></param>
        /// <param name="sizeX"></param>
        /// <param name="sizeY"></param>
        /// <param name="sidePlateauPoints"></param>
        /// <param name="areThereMarkedPoints"></param>
        /// <returns></returns>
        private TmSparseImagePoints MaximumPointsAndSidePlateauPoints(
            TmSparseImagePoints plateauPoints, int sizeX, int sizeY,
            ref TmSparseImagePoints sidePlateauPoints,
            out bool areThereMarkedPoints)
        {
            // temporarily mark each eligible plateau
            byte[] plateauMarkers = new byte[dataLength];
            // One queue is shared by every fill, and each fill clears it first.
            Queue<int> queue = new Queue<int>();

            int i0, currentX, currentY;
            plateauPoints.ResetForSequentialRead();
            while (plateauPoints.GetNextLineSequential(out i0, out currentY))
            {
                while ((currentX = plateauPoints.pointData[i0++]) != Sentinel)
                {
                    // plateauPoints were taken from the candidate set this runs on, so the
                    // position lookup inside the fill finds every seed.
                    MarkComponentFromXAndY(currentX, currentY, ref plateauMarkers, ref queue);
                }
            }

            // traverse 'image', separate marked points to sidePlateauPoints
            return SeparateMaximaThroughMarkers(plateauMarkers, sizeX, sizeY, ref sidePlateauPoints, out areThereMarkedPoints);
        }

        /// <summary>
        /// sidePlateauPoints must still be open for appending: lines are added to it here, and it
        /// is finished at the end.
        /// </summary>
        private TmSparseImagePoints SeparateMaximaThroughMarkers(
            byte[] plateauMarkers, int sizeX, int sizeY,
            ref TmSparseImagePoints sidePlateauPoints,
            out bool areThereMarkedPoints)
        {
            // traverse 'image', separate marked points to sidePlateauPoints
            TmSparseImagePoints maximumPoints = new TmSparseImagePoints();

            areThereMarkedPoints = false;
            int i1, currentX, currentY;

            int x_right = sizeX - 1;
            int y_bottom = sizeY - 1;

            this.ResetForSequentialRead();
            while (this.GetNextLineSequential(out i1, out currentY))
            {
                maximumPoints.OpenNewLine(currentY);
                sidePlateauPoints.OpenNewLine(currentY);

                // i1 is not advanced in the condition because it also indexes plateauMarkers; it
                // moves at the end of the body.
                while ((currentX = pointData[i1]) != Sentinel)
                {
                    if (plateauMarkers[i1] == 0)
                    {
                        maximumPoints.AddPointToLine(currentX);
                    }
                    else
                    {
                        areThereMarkedPoints = true;
                        // Marked points inside the image, away from the border, go to neither
                        // result.
                        if (currentX == 0 || currentX == x_right || currentY == 0 || currentY == y_bottom)
                            sidePlateauPoints.AddPointToLine(currentX);
                    }

                    i1++;
                }

                maximumPoints.CloseNewLine();
                sidePlateauPoints.CloseNewLine();
            }

            maximumPoints.TerminateNewLines();
            sidePlateauPoints.TerminateNewLines();
            return maximumPoints;
        }


        /// <summary>
        /// Identify plateau points within a three pixel high context.<br/>
        /// They are higher than all neighbours. These neighbours have to be in the allPoints image.
        /// Wheter to gain significantly or to loose significantly by handling amount of points merely as
        /// events depends on the ration between allPoints and plateauPoints events. We assume that the ration
        /// is about the factor 4.
        /// </summary>
        /// <param name="allPoints"></param>
        /// <returns></returns>
        private TmSparseImagePoints PlateauPoints(TmSparseImagePoints allPoints)
        {
            // this is the candidate set and allPoints the full set. A candidate becomes a plateau
            // point when some position in its 3 by 3 window holds a point of allPoints that is not
            // a candidate.
            TmSparseImagePoints plateauPoints = new TmSparseImagePoints();
            int[] indicesDataUpper = new int[3];
            int[] indicesDataThis = new int[3];
            int[] neighboursUpper = new int[3];
            int[] neighboursThis = new int[3];

            this.ResetForSequentialRead();
            // Both triple-line cursors follow the line being read, which keeps the rising-y order
            // that GetLineTriple needs.
            this.ResetForTripleLineRead();
            allPoints.ResetForTripleLineRead();

            int currentX, currentDataIndex, currentLine;
            while (this.GetNextLineSequential(out currentDataIndex, out currentLine))
            {
                // prepare neighborhood scanning
                plateauPoints.OpenNewLine(currentLine);
                // indicesDataUpper holds start positions in this set, and indicesDataThis holds
                // start positions in allPoints, for lines y-1, y and y+1. A missing line is
                // NotMember.
                this.GetLineTriple(currentLine, ref indicesDataUpper);
                allPoints.GetLineTriple(currentLine, ref indicesDataThis);


                while ((currentX = pointData[currentDataIndex]) != Sentinel)
                {
                    bool isPlateau = false;
                    for (int i = 0; i < 3; i++)
                    {
                        // Each scan moves its stored start position forward. That stays correct
                        // because x rises along the line. Slots 0, 1 and 2 stand for x-1, x and
                        // x+1.
                        GetHorizontalNeighbours(currentX, ref indicesDataUpper[i], ref neighboursUpper);
                        allPoints.GetHorizontalNeighbours(currentX, ref indicesDataThis[i], ref neighboursThis);
                        for (int j = 0; j < 3; j++)
                        {
                            // The centre slot of the middle line is the point itself, which is in
                            // both sets, so it never qualifies.
                            isPlateau = neighboursUpper[j] == NotMember && neighboursThis[j] != NotMember;
                            if (isPlateau == true)
                            {
                                plateauPoints.AddPointToLine(currentX);
                                break;
                            }
                        }

                        if (isPlateau == true)
                            break;
                    }

                    // The position advances here and not in the loop condition, because the loop
                    // body reads currentX only through the condition's value.
                    currentDataIndex++;
                }
                plateauPoints.CloseNewLine();
            }
            plateauPoints.TerminateNewLines();

            return plateauPoints;
        }

        /// <summary>
        /// Identify points that (1) are not higher than any higher neighbor among the indices in upperLine[3]
        /// Points that are higher than any of the higher neighbour indices,
        /// are removed as they anre not maximum candidates and are inserted in nonCandidateSidePlateauPoints list,
        /// if they are on the image margin.
        /// </summary>
        /// <param name="upper"></param>
        /// <param name="sizeX"></param>
        /// <param name="sizeY"></param>
        /// <param name="nonCandidateMarginPoints"></param>
        /// <returns></returns>
        private TmSparseImagePoints MaximumCandidates(TmSparseImagePoints upper, int sizeX, int sizeY, out TmSparseImagePoints nonCandidateMarginPoints)
        {
            // Tests each point of this set against the three lines of upper around its y.
            TmSparseImagePoints maximumCandidates = new TmSparseImagePoints();
            nonCandidateMarginPoints = new TmSparseImagePoints();

            int x_right = sizeX - 1;
            int y_bottom = sizeY - 1;

            int i0, currentX, currentY;
            // For lines y-1, y and y+1 of upper, holds a start position that moves forward as x
            // grows along the current line.
            int[] neighboursIndex = new int[3];

            // get indices of three neighbours
            this.ResetForSequentialRead();
            upper.ResetForTripleLineRead();

            while (this.GetNextLineSequential(out i0, out currentY))
            {
                upper.GetLineTriple(currentY, ref neighboursIndex);

                maximumCandidates.OpenNewLine(currentY);
                nonCandidateMarginPoints.OpenNewLine(currentY);

                while ((currentX = pointData[i0++]) != Sentinel)
                {
                    bool hasHorizontal = false;
                    for (int i = 0; i < 3; i++)  // with neighbours at the current, upper and lower line
                    {
                        if (neighboursIndex[i] != NotMember)
                        {
                            // hasHorizontal keeps the result for the last line tested. A hit on
                            // any of the three lines ends the search and excludes the point.
                            if (hasHorizontal = upper.HasHorizontalNeighbours(currentX, ref neighboursIndex[i]))
                            {
                                // An excluded point is recorded in nonCandidateMarginPoints only
                                // when it lies on the image border.
                                if (currentX == 0 || currentX == x_right || currentY == 0 || currentY == y_bottom)
                                {
                                    nonCandidateMarginPoints.AddPointToLine(currentX);
                                }

                                break;
                            }
                        }
                    }

                    if (!hasHorizontal)
                    {
                        maximumCandidates.AddPointToLine(currentX);
                    }
                }

                maximumCandidates.CloseNewLine();
                nonCandidateMarginPoints.CloseNewLine();
            }

            maximumCandidates.TerminateNewLines();
            nonCandidateMarginPoints.TerminateNewLines();

            return maximumCandidates;
        }

        private void MarkComponentFromXAndY(int startX, int startY, ref byte[] markers, ref Queue<int> queue)
        {
            int startLineIndex;
            int startPointIndex = this.GetPointIndex(startX, startY, out startLineIndex);

            this.MarkComponentFromPointAndLineIndex(startPointIndex, startLineIndex, ref markers, ref queue);
        }

        private void MarkComponentFromPointAndLineIndex(int startPointIndex, int startLineIndex, ref byte[] markers, ref Queue<int> queue)
        {
            // An already marked start means its group was filled earlier, so nothing is done. The
            // start must be a real array position, because it indexes markers directly.
            if (markers[startPointIndex] != 0)
                return;

            int[] neighbourPointIndices = new int[8];
            int[] neighbourLineIndices = new int[8];

            queue.Clear();
            markers[startPointIndex] = 1;
            // The queue holds pairs: a point's array position followed by its line index, dequeued
            // in the same order.
            queue.Enqueue(startPointIndex);
            queue.Enqueue(startLineIndex);
            while (queue.Count > 0)
            {
                int dequeuedPointIndex = queue.Dequeue();
                int dequeuedLineIndex = queue.Dequeue();
                GetNeighbourPointIndices(dequeuedPointIndex, dequeuedLineIndex, ref neighbourPointIndices, ref neighbourLineIndices);
                for (int i = 0; i < 8; i++)
                {
                    var index = neighbourPointIndices[i];
                    // Marking on enqueue keeps a point from entering the queue twice.
                    if (index != NotMember && markers[index] == 0)
                    {
                        markers[index] = 1;
                        queue.Enqueue(index);
                        queue.Enqueue(neighbourLineIndices[i]);
                    }
                }
            }
        }

        // the big list that hold all the points


        private ushort[] pointData;      // holds per line the y coordinate followed by the x coordinates

        #endregion

        #region merge_helpers
        private TmSparseImagePoints MergeImpl(TmSparseImagePoints merge)
        {
            TmSparseImagePoints mergeResult = new TmSparseImagePoints();


            int i0, i1, y0, y1;
            this.ResetForSequentialRead();
            merge.ResetForSequentialRead();
            bool gotNext0 = this.GetNextLineSequential(out i0, out y0);
            bool gotNext1 = merge.GetNextLineSequential(out i1, out y1);
            // Runs until both cursors are exhausted. The last two branches copy the remaining
            // lines of whichever set still has some.
            while (gotNext0 || gotNext1)
            {
                if (gotNext0 == true && gotNext1 == true)
                {
                    if (y0 < y1)
                    {
                        mergeResult.MergeAuxTakeLine(y0, i0, this.pointData);
                        gotNext0 = this.GetNextLineSequential(out i0, out y0);
                    }
                    else if (y1 < y0)
                    {
                        mergeResult.MergeAuxTakeLine(y1, i1, merge.pointData);
                        gotNext1 = merge.GetNextLineSequential(out i1, out y1);
                    }
                    else // y0 == y1
                    {
                        mergeResult.MergeAuxInterleaveLines(y0, i0, i1, this.pointData, merge.pointData);
                        gotNext0 = this.GetNextLineSequential(out i0, out y0);
                        gotNext1 = merge.GetNextLineSequential(out i1, out y1);
                    }
                }
                else if (gotNext0 == true && gotNext1 == false)
                {
                    mergeResult.MergeAuxTakeLine(y0, i0, this.pointData);
                    gotNext0 = this.GetNextLineSequential(out i0, out y0);
                }
                else if (gotNext0 == false && gotNext1 == true)
                {
                    mergeResult.MergeAuxTakeLine(y1, i1, merge.pointData);
                    gotNext1 = merge.GetNextLineSequential(out i1, out y1);
                }

            }

            mergeResult.TerminateNewLines();
            return mergeResult;
        }

        /// <summary>
        /// index must be the first x of a line, as GetNextLineSequential returns it.
        /// </summary>
        private void MergeAuxTakeLine(int y, int index, ushort[] pointData)
        {
            this.OpenNewLine(y);

            int x;
            while ((x = pointData[index++]) != Sentinel)
            {
                this.AddPointToLine(x);
            }

            this.CloseNewLine();
        }

        private void MergeAuxInterleaveLines(int y, int indexA, int indexB, ushort[] pointDataA, ushort[] pointDataB)
        {
            this.OpenNewLine(y);

            int x0 = pointDataA[indexA++];
            int x1 = pointDataB[indexB++];

            // Example: {2,5} and {3,5} give 2, 3, 5. An x present in both is written once and both
            // sides advance.
            while (x0 != Sentinel || x1 != Sentinel)
            {
                if (x0 != Sentinel && x1 != Sentinel)
                {
                    if (x0 < x1)
                    {
                        this.AddPointToLine(x0);
                        x0 = pointDataA[indexA++];
                    }
                    else if (x1 < x0)
                    {
                        this.AddPointToLine(x1);
                        x1 = pointDataB[indexB++];
                    }
                    else // x0 == x1
                    {
                        this.AddPointToLine(x0);
                        x0 = pointDataA[indexA++];
                        x1 = pointDataB[indexB++];
                    }
                }
                else if (x0 == Sentinel)
                {
                    this.AddPointToLine(x1);
                    x1 = pointDataB[indexB++];
                }
                else if (x1 == Sentinel)
                {
                    this.AddPointToLine(x0);
                    x0 = pointDataA[indexA++];
                }
            }

            this.CloseNewLine();
        }

        #endregion


        // vector data manipulation methods--------------------

        private void OptionalExtendData()
        {
            // When the next write would fall outside the array, the capacity doubles and the old
            // contents are copied across.
            if (this.appendIndex >= this.dataLength)
            {
                var oldData = this.pointData;

                var newDataLength = dataLength * 2;  // powers of two
                this.pointData = new ushort[newDataLength];
                for (int i = 0; i < this.dataLength; i++)
                    this.pointData[i] = oldData[i];

                this.dataLength = newDataLength;
            }
        }

        // automatically creates line start array
        private void MakeLineStartArray()
        {
            // Built once and never rebuilt, so it reflects the lines present at the first read.
            // Each entry is the position of a line's y value. Example: {3,5,7,S,4,2,S,S} gives
            // {0,4}.
            if (this.lineStartArray == null)
            {
                this.lineStartArray = new int[lineCount];

                int i = 0;
                for (int line = 0; line < lineCount; line++)
                {
                    this.lineStartArray[line] = i;
                    while (this.pointData[i] != Sentinel)
                        i++;

                    i++;
                }
            }
        }






        // efficient, sequential read of the lines, 'zero cost', maybe save on further jump operations
        private void ResetForSequentialRead()
        {
            this.MakeLineStartArray();
            // Rewinds the line cursor shared by GetPointList, MarginPoints, the merge and the
            // maximum methods; any interleaved sequential read on the same set restarts.
            this.lastSequentialReadIndex = 0;
        }


        private void ResetForTripleLineRead()
        {
            this.MakeLineStartArray();
            this.lastTripleLineReadIndex = 0;
        }





        // Assume line is not Sentinel
        private void GetLineTriple(int y, ref int[] startIndices)
        {
            this.GetLineTripleFast(y, ref startIndices);
        }

        private void GetLineTripleFast(int y, ref int[] startIndices)
        {
            // The lines wanted are y-1, y and y+1, in slots 0, 1 and 2.
            int aminY = y - 1;

            // get order of lines
            bool isInData = false;
            // Skips lines below y-1. The cursor is never moved back, so after
            // ResetForTripleLineRead the calls must come with non-decreasing y.
            while (lastTripleLineReadIndex < lineCount)
            {
                int index = lineStartArray[lastTripleLineReadIndex];
                int start = pointData[index];

                if (isInData = (start >= aminY))
                    break;

                lastTripleLineReadIndex++;
            }

            // No line at or above y-1 remains, so all three slots are NotMember.
            if (!isInData)
            {
                startIndices[0] = startIndices[1] = startIndices[2] = NotMember;
                return;
            }


            int li = lastTripleLineReadIndex;
            int count = 0;
            while (li < lineCount && count < 3)
            {
                int index = lineStartArray[li];
                int start = pointData[index];
                int aimSy = aminY + count;
                if (aimSy < start)
                {
                    startIndices[count] = -1;
                    count++;
                }
                else
                {
                    // The stored position is the first x, one past the line's y.
                    startIndices[count] = index + 1;
                    li++;
                    count++;
                }
            }

            // Slots past the last available line become NotMember.
            while (count < 3)
            {
                startIndices[count++] = NotMember;
            }
        }



        // returns false if at end
        private bool GetNextLineSequential(out int index, out int y)
        {
            bool extentExists;
            if (extentExists = (this.lastSequentialReadIndex < this.lineCount))
            {
                // The returned index is advanced past y, so it points at the line's first x.
                index = this.lineStartArray[lastSequentialReadIndex++];
                y = this.pointData[index++];
            }
            else
            {
                index = NotMember;
                y = NotMember;
            }
            return extentExists;
        }

        // passthrough functions for 'private' fast implementations.
        // GetHorizontalNeighbours returns in array 'neigbours' the indices of the pointData
        // that are in range [x -1, x + 1], with -1 being contained if not present.

        /// <summary>
        /// Scan liniearly through the data starting at 'startIndex' and see whether a pixel in range [x - 1, x + 1] exists.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="startIndex"></param>
        /// <returns></returns>
        private bool HasHorizontalNeighbours(int x, ref int startIndex)
        {
            return this.HasHorizontalNeighboursFast(x, ref startIndex);
        }

        private bool HasHorizontalNeighboursFast(int x, ref int startIndex)
        {
            int i = startIndex;
            int m = x - 1;
            int v;
            // Example with x 5 over 2, 4, 6: skips 2, stops at 4, which lies within 4 to 6, and
            // returns true. The start is left at 4 for the next, larger x.
            while ((v = pointData[i]) != Sentinel && v < m) { i++; }

            startIndex = i;

            if (v == Sentinel)
                return false;

            return v <= (x + 1);
        }

        /// <summary>
        /// Scan liniearly through the data starting at 'startIndex' and see whether pixels to the left and right exist.<br/>
        /// Return their indices if so or -1 if not in the neighbours Array.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="startIndex"></param>
        /// <param name="neighbours"></param>
        /// <returns></returns>
        private void GetHorizontalNeighbours(int x, ref int startIndex, ref int[] neighbours)
        {
            this.GetHorizontalNeighboursFast(x, ref startIndex, ref neighbours);
        }

        private void GetHorizontalNeighboursFast(int x, ref int startIndex, ref int[] neighbours)
        {
            for (int n = 0; n < 3; n++)
            {
                neighbours[n] = -1; // -1 indicates does not exist
            }

            // A missing line gives three -1 slots without reading any data.
            if (startIndex == -1)
                return;


            int i = startIndex;
            int m = x - 1;
            int v;
            while ((v = pointData[i]) != Sentinel && v < m) { i++; }

            startIndex = i;

            if (v == Sentinel)  // meaning return values are irrelevant
                return;

            int p = x + 1;
            if (v <= p)
            {
                // v - m maps x-1, x and x+1 to slots 0, 1 and 2. Example: x 5 over 4 and 6 fills
                // slots 0 and 2 and leaves slot 1 at -1.
                neighbours[v - m] = i++;
                while ((v = pointData[i]) != Sentinel && v <= p)
                {
                    neighbours[v - m] = i++;
                }
            }
        }

        private int GetPointIndex(int x, int y, out int lineIndex)
        {
            return this.GetPointIndexFast(x, y, out lineIndex);
        }

        private int GetPointIndexFast(int x, int y, out int lineIndex)
        {
            // Bisects the lines first and then the x values within the found line. lineStartArray
            // must already exist.
            lineIndex = GetLineIndex(y);
            if (lineIndex == NotMember)
                return NotMember;

            int p = GetColumnIndex(x, lineIndex);
            if (p == NotMember)
            {
                // A miss in the column also clears lineIndex, so callers get NotMember in both.
                lineIndex = NotMember;
            }

            return p;
        }

        /// <summary>
        /// The data under indexLineStart have to be in ascended order in terms of x coordinates
        /// </summary>
        /// <param name="x"></param>
        /// <param name="lineIndex"></param>
        /// <returns></returns>
        private int GetColumnIndex(int x, int lineIndex)
        {
            var lowIndex = lineStartArray[lineIndex] + 1;
            // highIndex is the line's last x. For most lines that is two before the next line's y,
            // skipping the end marker. For the last line it is three before the array end,
            // skipping the end marker and the final sentinel.
            var highIndex = lineIndex + 1 < lineCount ? lineStartArray[lineIndex + 1] - 2 : dataLength - 3;

            // split
            int vLow = pointData[lowIndex];
            if (x < vLow)
            {
                return NotMember;
            }

            int vHigh = pointData[highIndex];
            if (x > vHigh)
            {
                return NotMember;
            }

            // now the line either holds x or it doesn't
            while ((highIndex - lowIndex) > 1)
            {
                int middleIndex = (lowIndex + highIndex) / 2;
                int vMiddle = pointData[middleIndex];

                if (x > vMiddle)
                {
                    lowIndex = middleIndex;
                    vLow = vMiddle;
                }
                else
                {
                    highIndex = middleIndex;
                    vHigh = vMiddle;
                }
            }

            if (x == vLow)
            {
                return lowIndex;
            }
            else if (x == vHigh)
            {
                return highIndex;
            }
            else
            {
                return NotMember;
            }
        }

        /// <summary>
        /// The partial representation of the matrix is a lits of lines where points are set.<br />
        /// Each line has a line position, which gives its y position. It is orders by ascending y coordinate.
        /// </summary>
        /// <param name="y"></param>
        /// <returns></returns>
        private int GetLineIndex(int y)
        {
            return this.GetLineIndexFast(y);
        }

        private int GetLineIndexFast(int y)
        {
            int lowIndex = 0;
            // Reads lineStartArray[0], so at least one line must exist.
            int vLow = pointData[lineStartArray[lowIndex]];
            if (y < vLow)
            {
                return NotMember;
            }

            int highIndex = lineCount - 1;
            int vHigh = pointData[lineStartArray[highIndex]];
            if (y > vHigh)
            {
                return NotMember;
            }

            // y in [vLow, vHigh]			
            while ((highIndex - lowIndex) > 1)
            {
                int middleIndex = (lowIndex + highIndex) / 2;
                int vMiddle = pointData[lineStartArray[middleIndex]];

                if (y > vMiddle)
                {
                    lowIndex = middleIndex;
                    vLow = vMiddle;
                }
                else
                {
                    highIndex = middleIndex;
                    vHigh = vMiddle;
                }
            }

            if (y == vLow)
            {
                return lowIndex;
            }
            else if (y == vHigh)
            {
                return highIndex;
            }
            else
            {
                return NotMember;
            }
        }

        private void GetNeighbourPointIndices(int pointIndex, int lineIndex, ref int[] neighbourPointIndices, ref int[] neighbourLineIndices)
        {
            this.GetNeighbourPointIndicesFast(pointIndex, lineIndex, ref neighbourPointIndices, ref neighbourLineIndices);
        }

        private void GetNeighbourPointIndicesFast(int pointIndex, int lineIndex, ref int[] neighbourPointIndices, ref int[] neighbourLineIndices)
        {
            // Slot layout: 0 to 2 are north at x-1, x and x+1; 3 is west; 4 is east; 5 to 7 are
            // south at x-1, x and x+1.
            for (int i = 0; i < 8; i++)
            {
                neighbourPointIndices[i] = -1;
                neighbourLineIndices[i] = -1;
            }

            var x = pointData[pointIndex];
            var firstLineIndex = lineStartArray[lineIndex];
            // A west neighbour is the previous array position, and it counts only if it lies after
            // the line's y and holds x-1.
            var y = pointData[firstLineIndex];

            // 3: west
            if ((pointIndex - 1) > firstLineIndex && pointData[pointIndex - 1] == x - 1)
            {
                neighbourPointIndices[3] = pointIndex - 1;
                neighbourLineIndices[3] = lineIndex;
            }

            // 4: east

            var lineEndIndex = (lineIndex + 1 < lineCount ? lineStartArray[lineIndex + 1] - 1 : dataLength - 2);
            // lineEndIndex is the position of the line's end marker, so the next position is an x
            // only while it stays below it.
            if ((pointIndex + 1) < lineEndIndex && pointData[pointIndex + 1] == x + 1)
            {
                neighbourPointIndices[4] = pointIndex + 1;
                neighbourLineIndices[4] = lineIndex;
            }

            // 0, 1, 2: north

            if (lineIndex > 0)
            {
                var neighbourLineIndex = lineStartArray[lineIndex - 1];
                // Only the directly adjacent line counts; an earlier line with a smaller y
                // contributes no neighbours.
                if (pointData[neighbourLineIndex] == y - 1)
                {
                    // get neigbours in the upper line
                    int firstNeighbourIndex = neighbourLineIndex + 1; // first x after the line's y
                    int[] northNeightbourIndices = new int[3];
                    // Each call allocates a new three-slot array.
                    this.GetHorizontalNeighbours(x, ref firstNeighbourIndex, ref northNeightbourIndices);
                    for (int n = 0; n < 3; n++)
                    {
                        if (northNeightbourIndices[n] != NotMember)
                        {
                            neighbourPointIndices[n] = northNeightbourIndices[n];
                            neighbourLineIndices[n] = lineIndex - 1;
                        }
                    }
                }
            }

            // 5, 6, 7: south

            if (lineIndex + 1 < lineCount)
            {
                var neighbourLineIndex = lineStartArray[lineIndex + 1];
                // The lower line counts only when its y is exactly y+1.
                if (pointData[neighbourLineIndex] == y + 1)
                {
                    // get neigbours in the lower line
                    int firstNeighbourIndex = neighbourLineIndex + 1; // first x after the line's y
                    int[] southNeightbourIndices = new int[3];
                    this.GetHorizontalNeighbours(x, ref firstNeighbourIndex, ref southNeightbourIndices);

                    for (int s = 0; s < 3; s++)
                    {
                        if (southNeightbourIndices[s] != NotMember)
                        {
                            neighbourPointIndices[5 + s] = southNeightbourIndices[s];
                            neighbourLineIndices[5 + s] = lineIndex + 1;
                        }
                    }
                }
            }
        }
    }
}
