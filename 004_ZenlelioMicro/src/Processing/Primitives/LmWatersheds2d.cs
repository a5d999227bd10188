/*
 * Splits a Gray8 or Gray16 image into catchment regions by immersion flooding, then writes either
 * the region borders or the filled regions. Execute gathers the input pixels into one point list
 * per grey level and feeds these lists in turn to a single Watershed instance. That instance keeps
 * a padded label array, a distance array and a point queue across all levels. For each level it
 * first grows existing regions into the new pixels by breadth-first distance, then gives every
 * still-unreached connected group a new label. The finished label array goes to the basin or shed
 * writer chosen by Basins and the pixel type.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
  using System;
  using System.Collections.Generic;

  using CyriTix;
  using CyriTix.Primitives;

  /// <summary>
  /// Lm watershed filter based on greyvalues or threshold input operator.
  /// </summary>
  public partial class LmWatersheds2d : ImageProcessingPrimitive2d1In1Out
  {
    #region Properties

    /// <summary>
    /// Gets or sets to get the basins (inverse result of watershed)
    /// </summary>
    public bool Basins { get; set; }

    #endregion

    #region ImageProcessingPrimitive2d1In1Out overrides

    /// <summary>
    /// Input operator for greyvalue input
    /// </summary>
    public override void Execute()
    {
      // The grey-level lists and both image sizes are taken while input access is open; the
      // flooding after it needs only these, so access is ended before flooding starts.
      Input.BeginAccess();
      List<uint>[] allGreyPoints = ComputeWatershedsLevels(Input.Data);

      int width = Input.Width;
      int height = Input.Height;
      Input.EndAccess();

      Watershed watershed = ComputeWatershedsOnly(allGreyPoints, width, height);

      if (watershed != null)
      {
        // Output is opened only to write the finished labels, after all levels have been flooded.
        Output.BeginAccess();
        ComputeWatershedOutput(watershed, Output.Data, this.Basins);
        Output.EndAccess();
      }
    }

    public override bool SupportsInputPixelType(PixelType pixelType)
    {
      // Only these two types get grey-level lists in ComputeWatershedsLevels, so this check keeps
      // every other pixel type away from the flooding.
      return (pixelType == PixelType.Gray8 ||
              pixelType == PixelType.Gray16);
    }

    #endregion

    #region Memory Information
    /// <summary>
    /// Gets the additional memory required for executing the operator.
    /// </summary>
    /// <returns>number of bytes per pixel</returns>
    public int AdditionalMemoryRequiredInBytesPerPixel()
    {
      // mask, distance, queue, allGreyPoints...
      int memmask = sizeof(int);
      int memdist = sizeof(int);
      int memqueue = sizeof(uint);
      int memallgreypoints = sizeof(uint);

      // With 4-byte ints this adds up to 4 + 4 + 4 + 4 = 16 bytes per pixel.
      return memmask + memdist + memqueue + memallgreypoints;
    }
    #endregion

    #region points

    private static uint EncodePoint(int x, int y)
    {
      // y goes into the high 16 bits and x into the low 16, so x = 3, y = 5 gives 0x00050003. Both
      // coordinates must lie in 0..65535 to decode back unchanged, since x is masked and y is
      // shifted.
      return (uint)((y << 16) | (x & 0xFFFF));
    }

    private static void DecodePointXY(uint point, out int x, out int y)
    {
      x = (int)(point & 0xFFFF);
      y = (int)(point >> 16);
    }

    private static int DecodePointX(uint point)
    {
      return (int)(point & 0xFFFF);
    }

    private static int DecodePointY(uint point)
    {
      return (int)(point >> 16);
    }

    #endregion

    #region helper methods
    /// <summary>
    /// Progress Advancement
    /// </summary>
    /// <param name="act">actual progress</param>
    /// <param name="max">maximum progress</param>
    private void ProgressTick(int act, int max)
    {
      // Without an execute site the flooding still runs, just with no progress reports and no
      // cancellation check.
      if (null == ExecuteSite)
      {
        return;
      }

      // Called once per grey level from ComputeWatershedsOnly, so cancellation is checked between
      // levels, never inside one.
      ExecuteSite.CheckCancel();

      ExecuteSite.SetProgress(act, max, null);
    }

    /// <summary>
    /// Inverts the intensity image and gets all available grey points
    /// </summary>
    /// <param name="inputData">input image data</param>
    /// <returns>all points with their intensity (sorted by intensity)</returns>
    private List<uint>[] ComputeWatershedsLevels(Image2dData inputData)
    {
      List<uint>[] allGreyPoints = null;

      // Only Gray8 and Gray16 are handled; any other pixel type leaves the result null.
      switch (inputData.PixelType)
      {
        case PixelType.Gray8:
          allGreyPoints = GetGreyValuesFromImageByte(inputData);
          break;
        case PixelType.Gray16:
          allGreyPoints = GetGreyValuesFromImageWord(inputData);
          break;
      }
      return allGreyPoints;
    }

    /// <summary>
    /// Computes the watershed transformation (check paper at 'Vincent, Luc and Pierre Soille.
    /// "Watersheds in Digital Spaces: An Efficient Algorithm Based on Immersion Simulations."
    /// IEEE Trans. Pattern Anal. Mach. Intell. 13 (1991): 583-598.')
    /// We do not use a hierarchical queue for maximum speed.
    /// </summary>
    /// <param name="allGreyPoints">points with their greyvalue in any order</param>
    /// <param name="width">image width</param>
    /// <param name="height">image height</param>
    private Watershed ComputeWatershedsOnly(List<uint>[] allGreyPoints, int width, int height)
    {
      Watershed watershed = new Watershed(width, height);

      // Levels are flooded in array order, so the order in which the level lists were built
      // decides which pixels count as lower. Progress counts levels done out of all levels, empty
      // ones included.
      int allGreyCount = allGreyPoints.Length;
      int progressCounter = 0;
      foreach (List<uint> onePoint in allGreyPoints)
      {
        if (onePoint.Count > 0)
        {
          watershed.FloodGreyLevel(onePoint);
        }

        // Each list is emptied once its level is flooded, so its points can be freed while later
        // levels run; all input lists are empty afterwards.
        onePoint.Clear();
        progressCounter++;
        ProgressTick(progressCounter, allGreyCount);
      }

      return watershed;
    }

    /// <summary>
    /// Computes the output image from the watershed transformation
    /// </summary>
    /// <param name="watershed">result of the watershed transformation for resulting maskarray</param>
    /// <param name="outputData">output image array</param>
    private void ComputeWatershedOutput(Watershed watershed, Image2dData outputData, bool basins)
    {
      // The output pixel type picks the byte or word writer, and Basins picks basins or sheds; any
      // other output type leaves the output unwritten.
      switch (outputData.PixelType)
      {
        case PixelType.Gray8:
          if (basins)
          {
            WriteOutputImageBasinByte(watershed.GetLabelarray(), outputData);
          }
          else
          {
            WriteOutputImageShedsByte(watershed.GetLabelarray(), outputData);
          }
          break;

        case PixelType.Gray16:
          if (basins)
          {
            WriteOutputImageBasinWord(watershed.GetLabelarray(), outputData);
          }
          else
          {
            WriteOutputImageShedsWord(watershed.GetLabelarray(), outputData);
          }
          break;
      }
    }
    #endregion

    #region watershed helper classes

    /// <summary>
    /// Watershed Data Class
    /// </summary>
    private class Watershed
    {
      /// <summary>
      /// One int per padded pixel. 0 means not yet reached by the flooding, 1 means a pixel of the
      /// current level still waiting for a region, and 2 or more is a region label.
      /// </summary>
      private int[][] labelarray;
      /// <summary>
      /// Breadth-first distance, used only while a level is flooded. FloodGreyLevel resets it to 0
      /// for every pixel of the level before returning, so no distance carries over between levels.
      /// </summary>
      private int[][] distancearray;
      /// <summary>
      /// FIFO queue shared by the distance propagation and the new-label fill; both stages leave it
      /// empty when they finish.
      /// </summary>
      private Queue<uint> pointqueue;

      /// <summary>
      /// Starts at 2 because 0 and 1 are the background and mask codes.
      /// </summary>
      private int currentlabel = 2;
      /// <summary>
      /// Buffer reused by every GetNeighbours call, so neighbour lookups allocate nothing.
      /// </summary>
      private uint[] theNeighbours = new uint[8];

      /// <summary>
      /// Create mask, distance and queue image
      /// </summary>
      /// <param name="width">image width</param>
      /// <param name="height">image height</param>
      public Watershed(int width, int height)
      {
        // add row and col to each side to avoid outerimage border handling for neighbours
        int actwidth = width + 2; // addiere Zeile und Spalte für nachbarangabe falls am rand
        int actheight = height + 2; // addiere Zeile und Spalte für nachbarangabe falls am rand

        // to prevent creation of grey value spaces we need double array rank 2
        labelarray = new int[actheight][];
        // All accessors below index these jagged arrays as [y][x].
        distancearray = new int[actheight][];
        for (int row = 0; row < actheight; row++)
        {
          labelarray[row] = new int[actwidth];
          distancearray[row] = new int[actwidth];
        }
        pointqueue = new Queue<uint>();

        // The starting contents do not matter, because every GetNeighbours call overwrites all
        // eight entries.
        for (int i = 0; i < 8; i++)
        {
          theNeighbours[i] = EncodePoint(0, 0);
        }
      }

      /// <summary>
      /// Watershed algorithm (level by level)
      /// </summary>
      /// <param name="greyPoints">grey points to flood</param>
      public void FloodGreyLevel(List<uint> greyPoints)
      {
        // The marker is always compared before any decode, so its decoded coordinates (65535,
        // 65535) are never used as an array index.
        uint fictpoint = uint.MaxValue; // location of imaginary random point - see below
        // Replaced by the shared neighbour buffer on each GetNeighbours call.
        uint[] neighbours = new uint[8];

        // level is the distance being processed, and idleCounter is the distance given to pixels
        // found from it. Both step together each time the marker comes round, so a pixel found
        // while level is d gets distance d + 1. Both are ints.
        int level = 1; // Point already on queue, we search 0 distanced neigbours
        int idleCounter = 2; // points with no label found - search for maximum 2 distance

        int pointMaskLabel;

        // The first pass marks every pixel of the level as mask. It queues, at distance 1, only
        // those that already touch a labelled pixel, and the break queues each such pixel once.
        foreach (uint point in greyPoints)
        {
          // Try are we connected to an existing label?
          SetMask(point);
          GetNeighbours(point, out neighbours);
          foreach (uint neighbour in neighbours)
          {
            if (HasLabel(neighbour))
            {
              // It is a bit strange to set distance to 1 (then to 0) and put into queue,
              // but is needed to jump over the imaginary position in Lemessurier
              SetDistance(point, 1);
              PutIntoQueue(point);
              break;
            }
          }
        }

        // The marker sits behind the distance-1 pixels, so one trip through the queue up to the
        // marker is one distance step.
        PutIntoQueue(fictpoint);

        // find neighbours two down
        bool progressTest = true;

        while (progressTest)
        {
          uint theactpoint = GetFromQueue();
          // Reaching the marker with an empty queue means no pixel at a higher distance was found.
          // Otherwise the next step starts, and the marker goes behind the pixels just queued.
          if (theactpoint == fictpoint)
          {
            if (IsQueueEmpty())
            {
              progressTest = false;
            }
            else
            {
              level++;
              idleCounter++;
              PutIntoQueue(theactpoint);
            }
          }
          else
          {
            // Background neighbours (code 0) are ignored, so propagation stays within this level's
            // pixels and the regions already made.
            GetNeighbours(theactpoint, out neighbours);

            foreach (uint neighbour in neighbours)
            {
              pointMaskLabel = GetMaskLabel(neighbour);

              if (!IsBackground(pointMaskLabel))
              {
                // While the current pixel is still unlabelled it may take a label; once it has
                // one, it only passes distance on to unreached mask neighbours.
                if (HasMask(theactpoint))
                {
                  if (IsALabel(pointMaskLabel))
                  {
                    // Only a label reached at a smaller distance may be taken. Labels from earlier
                    // levels have distance 0, and a pixel labelled at distance 1 can serve a
                    // distance-2 pixel but not another distance-1 pixel. The first such label
                    // wins, because the pixel stops being a mask.
                    if (GetDistance(neighbour) < level)
                    {
                      SetMaskLabel(theactpoint, pointMaskLabel);
                    }
                  }
                  else if (GetDistance(neighbour) == 0)
                  {
                    // A mask neighbour with distance 0 has not been queued yet, so in this stage
                    // each pixel is queued at most once.
                    SetDistance(neighbour, idleCounter);
                    PutIntoQueue(neighbour);
                  }
                }
                else if (IsAMask(pointMaskLabel))
                {
                  // A pixel that got its label earlier in this same neighbour loop lands here and
                  // still queues its unreached mask neighbours.
                  if (GetDistance(neighbour) == 0)
                  {
                    SetDistance(neighbour, idleCounter);
                    PutIntoQueue(neighbour);
                  }
                }
              }
            }
          }
        }

        // create new label(s)
        foreach (uint point in greyPoints)
        {
          // Pixels still coded 1 were reached from no region, so each 8-connected group of them
          // becomes a new region. On the first level flooded, no labels exist, the first pass
          // queues nothing, and every group is labelled here.
          SetDistance(point, 0);
          if (HasMask(point))
          {
            int newlabel = CreateLabel();
            // Labelling each pixel before it is queued keeps any pixel from being queued twice
            // during the fill.
            SetMaskLabel(point, newlabel);

            PutIntoQueue(point);

            while (!IsQueueEmpty())
            {
              uint theactpoint = GetFromQueue();

              GetNeighbours(theactpoint, out neighbours);

              foreach (uint neighbour in neighbours)
              {
                if (HasMask(neighbour))
                {
                  SetMaskLabel(neighbour, newlabel);
                  PutIntoQueue(neighbour);
                }
              }
            }
          }
        }
      }

      /// <summary>
      /// Gets the resulting mask array
      /// </summary>
      /// <returns>resulting mask array</returns>
      internal int[][] GetLabelarray()
      {
        // Returns the live padded array, not a copy; its labels are final only after the last
        // FloodGreyLevel call.
        return labelarray;
      }

      /// <summary>
      /// Sets the point in the labelarray
      /// </summary>
      /// <param name="point">point</param>
      /// <param name="label">label to set point</param>
      private void SetMaskLabel(uint point, int label)
      {
        labelarray[DecodePointY(point)][DecodePointX(point)] = label;
      }

      /// <summary>
      /// Gets the label at given point from label array
      /// </summary>
      /// <param name="point">point</param>
      /// <returns>label at given point</returns>
      private int GetMaskLabel(uint point)
      {
        return labelarray[DecodePointY(point)][DecodePointX(point)];
      }
      /// <summary>
      /// Set Pixel as mask
      /// </summary>
      /// <param name="point">pixel as point</param>
      private void SetMask(uint point)
      {
        SetMaskLabel(point, 1);
      }
      /// <summary>
      /// is Mask?
      /// </summary>
      /// <param name="masklabel">masklabel</param>
      /// <returns>true if masklabel is a mask, otherwise false</returns>
      private bool IsAMask(int masklabel)
      {
        return (masklabel == 1);
      }
      /// <summary>
      /// is Label?
      /// </summary>
      /// <param name="masklabel">masklabel</param>
      /// <returns>true if masklabel is a label, otherwise false</returns>
      private bool IsALabel(int masklabel)
      {
        return (masklabel > 1);
      }
      /// <summary>
      /// has Mask?
      /// </summary>
      /// <param name="point">point</param>
      /// <returns>true if point has mask, otherwise false</returns>
      private bool HasMask(uint point)
      {
        return (IsAMask(GetMaskLabel(point)));
      }
      /// <summary>
      /// has Label?
      /// </summary>
      /// <param name="point">point</param>
      /// <returns>true if point has label, otherwise false</returns>
      private bool HasLabel(uint point)
      {
        return (IsALabel(GetMaskLabel(point)));
      }
      /// <summary>
      /// Is background
      /// </summary>
      /// <param name="masklabel">masklabel</param>
      /// <returns>true if masklabel is part of background, otherwise false</returns>
      private bool IsBackground(int masklabel)
      {
        return (masklabel == 0);
      }

      /// <summary>
      /// Sets the point with distance in the distancearray
      /// </summary>
      /// <param name="point">point</param>
      /// <param name="distance">distance</param>
      private void SetDistance(uint point, int distance)
      {
        distancearray[DecodePointY(point)][DecodePointX(point)] = distance;
      }

      /// <summary>
      /// Gets the distance to given point from distance array
      /// </summary>
      /// <param name="point">point</param>
      /// <returns>distance at given point</returns>
      private int GetDistance(uint point)
      {
        return distancearray[DecodePointY(point)][DecodePointX(point)];
      }
      /// <summary>
      /// Create new label
      /// </summary>
      /// <returns>new label</returns>
      private int CreateLabel()
      {
        // Post-increment: the first call returns 2, the next 3, and so on, so no label is ever
        // reused.
        return currentlabel++;
      }

      /// <summary>
      /// Puts given point into queue
      /// </summary>
      /// <param name="point">point</param>
      private void PutIntoQueue(uint point)
      {
        pointqueue.Enqueue(point);
      }

      /// <summary>
      /// Gets point from queue
      /// </summary>
      /// <returns>point</returns>
      private uint GetFromQueue()
      {
        return pointqueue.Dequeue();
      }

      /// <summary>
      /// Checks if queue is empty
      /// </summary>
      /// <returns>true if queue is empty, otherwise false</returns>
      private bool IsQueueEmpty()
      {
        return (pointqueue.Count == 0);
      }

      /// <summary>
      /// Gets the neighbour points from given point in eight-neighbourhood
      /// </summary>
      /// <param name="point">point</param>
      /// <param name="neighbours">neighbour points</param>
      private void GetNeighbours(uint point, out uint[] neighbours)
      {
        int xpos, ypos;
        DecodePointXY(point, out xpos, out ypos);

        // The order is y - 1, x - 1, y + 1, x + 1, then the four diagonals. Since the first
        // qualifying label wins in FloodGreyLevel, this order settles which region a pixel between
        // two regions joins.
        theNeighbours[0] = EncodePoint(xpos, ypos - 1);
        theNeighbours[1] = EncodePoint(xpos - 1, ypos);
        theNeighbours[2] = EncodePoint(xpos, ypos + 1);
        theNeighbours[3] = EncodePoint(xpos + 1, ypos);
        theNeighbours[4] = EncodePoint(xpos - 1, ypos - 1);
        theNeighbours[5] = EncodePoint(xpos + 1, ypos - 1);
        theNeighbours[6] = EncodePoint(xpos + 1, ypos + 1);
        theNeighbours[7] = EncodePoint(xpos - 1, ypos + 1);

        // The shared buffer is handed out, so a caller must finish reading it before the next
        // GetNeighbours call; FloodGreyLevel always does.
        neighbours = theNeighbours;
      }
    }
    #endregion
  }
}
