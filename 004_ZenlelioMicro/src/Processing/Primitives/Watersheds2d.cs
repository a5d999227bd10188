/*
 * Splits an 8-bit grey image into regions by flooding it level by level. ComputeWatersheds gets an
 * array of point lists from GetGreyValuesFromImageByte and feeds each non-null list in turn to one
 * nested Watershed object. That object grows the existing region labels into the new points and
 * starts new regions where none reach. All state lives in the Watershed object: a label array, a
 * byte distance array and a point queue, the arrays sized for the image plus a one-cell border,
 * and all three must be set before the first FloodGreyLevel call. At the end the same label array
 * is written out either as basins or as watershed lines, depending on Basins.
 */
using System;
using System.Collections.Generic;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// Watersheds primitive
    /// </summary>
    public partial class Watersheds2d : ImageProcessingPrimitive2d1In1Out
    {
        #region methods

        #region public methods

        /// <summary>
        /// Gets or sets a value indicating whether [basins].
        /// </summary>
        /// <value><c>true</c> if [basins]; otherwise, <c>false</c>.</value>
        public bool Basins
        {
            // Passed by Execute to ComputeWatersheds: true writes the basin labels, false the
            // watershed lines.
            get;
            set;
        }

        /// <inheritdoc />
        public override void Execute()
        {
            // The lock is held for the whole computation and released in finally even if it
            // throws.
            var memoryData = new ImageDataLock(Input, Output);

            try
            {

                ComputeWatersheds(Input.Data, Output.Data, Basins, ExecuteSite);
            }
            finally
            {
                if (memoryData != null) memoryData.Dispose();
            }
        }

        /// <inheritdoc />
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Only Gray8 returns true.
            return pixelType == PixelType.Gray8;
        }
        #endregion public methods
        #endregion methods

        #region private methods

        /// <summary>
        /// Computes the watersheds. Compare with 'Digital Image Processing for Medical Applications' by Geoff Dougherty, Ch 15.
        /// </summary>
        /// <param name="inputData">The input 2D image.</param>
        /// <param name="outputData">The output 2D image.</param>
        /// <param name="basins">If set to <c>true</c> the algorithm reflects basins; Otherwise it reflects watersheds.</param>
        /// <param name="site">The site.</param>
        public void ComputeWatersheds(Image2dData inputData, Image2dData outputData, bool basins, IFunctionExecuteSite site)
        {
            int xImageWidth = inputData.width;
            int xImageHeigth = inputData.height;

            // Rows are two cells longer than the image and there are two extra rows, giving a
            // one-cell border on every side; a 4 by 3 image gives a line length of 6 and 6 * 5 =
            // 30 cells.
            int xLinelength = xImageWidth + 2;
            int xMaskarraysize = (xImageWidth + 2) * (xImageHeigth + 2);

            // One object carries labels and distances across all lists, so regions grown from
            // earlier lists are visible to later ones.
            Watershed xRetinalNerveFibreLayer = new Watershed();

            xRetinalNerveFibreLayer.SetLinelength(xLinelength);

            //// initialize the label np.array... 
            xRetinalNerveFibreLayer.SetLabelarray(new Int32[xMaskarraysize]);

            /// ...and the distance np.array
            xRetinalNerveFibreLayer.SetDistancearray(new Byte[xMaskarraysize]);

            /// initialize the queue
            xRetinalNerveFibreLayer.SetPointqueue(new Queue<Int32>());

            //Compute the exact greyValues of the image
            List<Int32>[] xGreyValues = GetGreyValuesFromImageByte(inputData);

            //Call the filter routines.
            foreach (List<Int32> mGreyPoints in xGreyValues)
            {
                // Null entries are skipped; lists are flooded in array order, and each later list
                // sees the labels written by the earlier ones.
                if (mGreyPoints != null)
                    xRetinalNerveFibreLayer.FloodGreyLevel(mGreyPoints);
            }

            // Both writers read the same label array; only the basin writer receives the execution
            // site.
            if (basins)
            {
                WriteOutputImageBasinByte(xRetinalNerveFibreLayer.GetLabelarray(), outputData, site);
            }
            else
            {
                WriteOutputImageShedsByte(xRetinalNerveFibreLayer.GetLabelarray(), outputData);
            }            
        }

        #endregion private methods

        #region internal classes
        /// <summary>
        /// Flooding state for one image. labelarray holds 0 for background, 1 for mask points still
        /// waiting for a label, and 2 or more for region labels. distancearray holds each point's
        /// breadth-first layer within the current list, with 0 meaning unvisited. pointqueue drives
        /// every breadth-first pass. The setters must be called before FloodGreyLevel, which
        /// indexes all three.
        /// </summary>
        public class Watershed
        {
            #region methods

            #region private methods

            /// <summary>
            /// Floods the grey level.
            /// </summary>
            /// <param name="greyPoints">The grey points list.</param>
            public void FloodGreyLevel(List<Int32> greyPoints)
            {
                // Int32.MaxValue serves as a queue marker that separates one distance layer from
                // the next.
                Int32 xMaxlabel = Int32.MaxValue;
                Int32[] xNeighbours = new Int32[8];
                // newDistance is the layer being processed and maxDistance the layer given to
                // points found from it; they start one apart and rise together at each marker.
                byte newDistance = 1;
                byte maxDistance = 2;
                Int32 curGlobLabel;           
                
                //loop for each greyPoint in Queue, that has already a Mask and test if a neighbour has already a label. Also set the distance = 1 for all these points and
                //write them to queue.
                foreach (Int32 point in greyPoints)
                {
                    // Every point of the list becomes mask (1) first, so that points of the same
                    // list count as mask for their neighbours in the passes below.
                    SetMask(point);
                    GetNeighbours(point, xNeighbours);
                    foreach (Int32 xNeighbour in xNeighbours)
                    {
                        // A point touching an existing region label starts at distance 1 and is
                        // queued once; break stops at the first labelled neighbour.
                        if (HasLabel(xNeighbour))
                        {
                            SetDistance(point, 1);
                            PutIntoQueue(point);
                            break;
                        }
                    }
                }
                
                // This marker closes the first layer, the distance-1 points.
                PutIntoQueue(xMaxlabel);
                
                //Now propagate labels from regional minima up to plateaus and mountains
                {
                    bool flag = true;
                    while (flag)
                    {
                        //get Point #0.
                        Int32 xPoint = GetFromQueue();
                        // Reaching the marker ends a layer: if nothing else is queued the spread
                        // is done; otherwise both distances rise by one (255 wraps to 1) and the marker goes to the
                        // back to close the next layer, so after the distance-1 points newDistance
                        // becomes 2 and maxDistance 3.
                        if (xPoint == xMaxlabel)
                        {
                            //all points are reached
                            if (IsQueueEmpty())
                            {
                                flag = false;                                
                            }
                            else
                            {
                                newDistance = newDistance == 255 ? (byte)1 : (byte)(newDistance + 1);
                                maxDistance = maxDistance == 255 ? (byte)1 : (byte)(maxDistance + 1);
                                PutIntoQueue(xPoint);
                            }                            
                        }
                        else
                        {
                            // Each dequeued point looks at its non-background neighbours: while
                            // still mask it can take a neighbour's region label and queues
                            // unvisited mask neighbours; once labelled it only queues unvisited
                            // mask neighbours.
                            GetNeighbours(xPoint, xNeighbours);
                            foreach (Int32 mNeighbour in xNeighbours)
                            {
                                Int32 xMasklabel = GetMaskLabel(mNeighbour);
                                if (!IsBackground(xMasklabel))
                                {
                                    // Tested per neighbour, so once the point takes a label the
                                    // remaining neighbours go to the branch below, and the first
                                    // qualifying neighbour in GetNeighbours order decides the
                                    // label.
                                    if (HasMask(xPoint))
                                    {
                                        if (IsALabel(xMasklabel))
                                        {
                                            // Labels from earlier lists have distance 0 after the
                                            // reset at the end of their list, so they always
                                            // qualify; labels gained in the same layer have
                                            // distance equal to newDistance and do not.
                                            if (GetDistance(mNeighbour) != newDistance)
                                            {
                                                SetMaskLabel(xPoint, xMasklabel);
                                            }
                                        }
                                        else if (GetDistance(mNeighbour) == 0)
                                        {
                                            // An unvisited mask neighbour joins the next layer.
                                            SetDistance(mNeighbour, maxDistance);
                                            PutIntoQueue(mNeighbour);
                                        }
                                    }
                                    else if (IsAMask(xMasklabel))
                                    {
                                        // A labelled point still spreads: its unvisited mask
                                        // neighbours are queued for the next layer, so flooding
                                        // continues past it.
                                        if (GetDistance(mNeighbour) == 0)
                                        {
                                            SetDistance(mNeighbour, maxDistance);
                                            PutIntoQueue(mNeighbour);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    //after propagating the labels up. Reset the distance and see if there are Masks not connected yet.
                    //if so create a new label for them.
                    foreach (Int32 greyPoint in greyPoints)
                    {
                        // Distances go back to 0, so that points of this list count as settled
                        // when the next list is flooded.
                        SetDistance(greyPoint, 0);
                        if (HasMask(greyPoint))
                        {
                            //* This pixel is part of a new regional minimum or 
                            //* flat zone, as it has no labelled neighbours
                            //* If the pixel is not an edge pixel, create a new 
                            //* unique label.                            
                            curGlobLabel = CreateLabel();
                            SetMaskLabel(greyPoint, curGlobLabel);

                            //*** Add unconnected MASK pixels to the queue ***
                            //* Go through the neighbours and add up all adjacent MASK
                            //* pixels to the queue. They will be used to propagate the 
                            //* new label to the unconnected parts. 
                            
                            PutIntoQueue(greyPoint);
                            // The queue is empty before this point is added, because the spread
                            // loop above ends only when the marker comes back to an empty queue.
                            while (!IsQueueEmpty())
                            {
                                Int32 xPoint = GetFromQueue();
                                GetNeighbours(xPoint, xNeighbours);
                                foreach (Int32 mNeighbour in xNeighbours)
                                {
                                    // Relabelling before queueing turns the neighbour from mask
                                    // into a label, so no point is queued twice; the fill follows
                                    // all eight directions through the remaining mask points.
                                    if (HasMask(mNeighbour))
                                    {
                                        SetMaskLabel(mNeighbour, curGlobLabel);
                                        PutIntoQueue(mNeighbour);
                                    }
                                }
                            }
                        }
                    }
                    
                }
                #endregion private methods

            }

            #region private methods
            /// <summary>
            /// Sets the label at specific point.
            /// </summary>
            /// <param name="point">The point.</param>
            /// <param name="label">The label.</param>
            private void SetMaskLabel(Int32 point, Int32 label)
            {
                this.labelarray[point] = label;
            }

            /// <summary>
            /// Gets the label at specific point.
            /// </summary>
            /// <param name="point">The point.</param>
            /// <returns>The label at the point.</returns>
            private Int32 GetMaskLabel(Int32 point)
            {
                return this.labelarray[point];
            }

            /// <summary>
            /// Sets the mask at specific point. Mask label is 1.
            /// </summary>
            /// <param name="point">The point.</param>
            private void SetMask(Int32 point)
            {
                // Mask is the value 1; CreateLabel hands out labels starting at 2.
                SetMaskLabel(point, 1);
            }

            /// <summary>
            /// Determines whether is a MASK.
            /// </summary>
            /// <param name="masklabel">The mask label.</param>
            /// <returns>
            /// 	<c>true</c> if is a mask; otherwise, <c>false</c>.
            /// </returns>
            private bool IsAMask(Int32 masklabel)
            {
                return masklabel == 1;
            }

            /// <summary>
            /// Determines whether is a label.
            /// </summary>
            /// <param name="masklabel">The mask label.</param>
            /// <returns>
            /// 	<c>true</c> if is a label; otherwise, <c>false</c>.
            /// </returns>
            private bool IsALabel(Int32 masklabel)
            {
                // Any value from 2 up is a region label; 0 and 1 are not.
                return masklabel > 1;
            }

            /// <summary>
            /// Determines whether the specified point has a mask.
            /// </summary>
            /// <param name="point">The point.</param>
            /// <returns>
            /// 	<c>true</c> if the specified point has a mask; otherwise, <c>false</c>.
            /// </returns>
            private bool HasMask(Int32 point)
            {
                Int32 xMasklabel = GetMaskLabel(point);
                return IsAMask(xMasklabel);
            }

            /// <summary>
            /// Determines whether the specified point has a label.
            /// </summary>
            /// <param name="point">The point.</param>
            /// <returns>
            /// 	<c>true</c> if the specified point has a label; otherwise, <c>false</c>.
            /// </returns>
            private bool HasLabel(Int32 point)
            {
                Int32 xMasklabel = GetMaskLabel(point);
                return IsALabel(xMasklabel);
            }

            /// <summary>
            /// Determines whether is a background label.
            /// </summary>
            /// <param name="masklabel">The mask label.</param>
            /// <returns>
            /// 	<c>true</c> if is background; otherwise, <c>false</c>.
            /// </returns>
            private bool IsBackground(Int32 masklabel)
            {
                // A new Int32 array starts all 0, so every cell never marked, the border included,
                // reads as background.
                return masklabel == 0;
            }

            /// <summary>
            /// Sets the distance at specific point.
            /// </summary>
            /// <param name="point">The point.</param>
            /// <param name="distance">The distance.</param>
            private void SetDistance(Int32 point, byte distance)
            {
                // Distances are stored as bytes.
                this.distancearray[point] = distance;
            }

            /// <summary>
            /// Gets the distance at specific point.
            /// </summary>
            /// <param name="point">The point.</param>
            private byte GetDistance(Int32 point)
            {
                return this.distancearray[point];
            }

            /// <summary>
            /// Creates a new label. 
            /// </summary>
            /// <returns>The new label</returns>
            private int CreateLabel()
            {
                // Returns the current value and then increments it: the first call returns 2, the
                // second 3.
                return currentlabel++;
            }

            /// <summary>
            /// Puts a point into the queue.
            /// </summary>
            /// <param name="point">The point.</param>
            private void PutIntoQueue(Int32 point)
            {
                this.pointqueue.Enqueue(point);
            }

            /// <summary>
            /// Gets a point from the queue.
            /// </summary>
            private Int32 GetFromQueue()
            {
                return this.pointqueue.Dequeue();
            }

            /// <summary>
            /// Determines whether the queue is empty.
            /// </summary>
            /// <returns>
            /// 	<c>true</c> if the queue is empty; otherwise, <c>false</c>.
            /// </returns>
            private bool IsQueueEmpty()
            {
                return this.pointqueue.Count == 0;
            }

            /// <summary>
            /// Gets the neighbours.
            /// </summary>
            /// <param name="point">The point.</param>
            /// <param name="neighbours">The neighbours.</param>
            private void GetNeighbours(Int32 point, Int32[] neighbours)
            {
                // Eight-connected neighbours in the flat array, with ±linelength one row up or
                // down and ±1 one column; with linelength 6 and point 14 they are 8, 13, 20, 15,
                // 7, 9, 21, 19, and this order decides which labelled neighbour a mask point takes
                // in FloodGreyLevel.
                Int32 up, down;
                neighbours[0] = up = point - this.linelength;
                neighbours[1] = point - 1;
                neighbours[2] = down = point + this.linelength;
                neighbours[3] = point + 1;
                neighbours[4] = up - 1;
                neighbours[5] = up + 1;
                neighbours[6] = down + 1;
                neighbours[7] = down - 1;
            }

            #endregion private methods

            #region internal methods

            /// <summary>
            /// Sets the linelength.
            /// </summary>
            /// <param name="linelength">The linelength.</param>
            internal void SetLinelength(Int32 linelength)
            {
                // Must equal the padded row length used to size the arrays, or the neighbour
                // offsets land in the wrong row.
                this.linelength = linelength;
            }

            /// <summary>
            /// Sets the labelarray.
            /// </summary>
            /// <param name="labelarray">The labelarray.</param>
            internal void SetLabelarray(Int32[] labelarray)
            {
                // The array is stored, not copied, so ComputeWatersheds reads the same filled
                // array back through GetLabelarray.
                this.labelarray = labelarray;
            }

            /// <summary>
            /// Gets the labelarray.
            /// </summary>
            internal Int32[] GetLabelarray()
            {
                return this.labelarray;
            }

            /// <summary>
            /// Sets the distancearray.
            /// </summary>
            /// <param name="distancearray">The distancearray.</param>
            internal void SetDistancearray(byte[] distancearray)
            {
                this.distancearray = distancearray;
            }

            /// <summary>
            /// Sets the pointqueue.
            /// </summary>
            /// <param name="pointqueue">The pointqueue.</param>
            internal void SetPointqueue(Queue<Int32> pointqueue)
            {
                // The queue must start empty and is shared by every FloodGreyLevel call.
                this.pointqueue = pointqueue;
            }
            #endregion internal methods
            #endregion methods
            #region private fields

            /// <summary>
            /// Row stride of the padded arrays, used by GetNeighbours.
            /// </summary>
            private Int32 linelength;
            /// <summary>
            /// Per-cell state: 0 background, 1 mask, 2 and up region labels.
            /// </summary>
            private Int32[] labelarray;
            /// <summary>
            /// Layer numbers within one list, reset to 0 at the end of each FloodGreyLevel call.
            /// </summary>
            private byte[] distancearray;
            private Queue<Int32> pointqueue;

            private int currentlabel = 2;                               //labels 0 and 1 are reserved for background and mask


            #endregion private fields
        }
        #endregion internal classes
    }
}
