/*
 * Picks focus-measurement positions in tiled scan regions by ranking each tile by how many rings
 * in from the region's outline it lies. For each region, the tile centres are placed on a grid
 * padded by one empty cell on every side, and repeated DistanceTransform passes number the rings
 * 1, 2, 3 from the outside in. CalculateFocusPoints then tries a centre point, corner points and
 * side points through ClosestPoint and TestAndAddpoint, and finally adds points that lie farthest
 * from those already chosen. ErodedPointsList only returns the tiles on or inside the margin ring.
 * Both paths overwrite the instance fields maxBorderDistance and setPointsForBorder for each
 * region before the selection steps read them.
 */
namespace Zenlelio.Micro.Acquisition
{
   using System;
   using System.Collections;
   using System.Collections.Generic;
   using System.Windows;
   using System.Windows.Media.Media3D;


   /// <summary>
   /// Keeps per-region working state in instance fields between the steps of one calculation, so
   /// one instance should run only one calculation at a time.
   /// </summary>
   public sealed class OnionSkinFocusPointStrategy
      : IFocusPointStrategy
   {
      /// <summary>
      /// Deepest ring number of the region being processed, set after the distance transform;
      /// ClosestPoint clamps ring requests against it, and the centre point is searched on this
      /// ring.
      /// </summary>
      private int maxBorderDistance;

      /// <summary>
      /// Smallest allowed XY spacing between chosen points. The constructor sets it to 0, so
      /// nothing is rejected until CalculatePointListForTileRegion sets it to 1.1 times the tile
      /// diagonal; for 10 x 10 tiles that is 1.1 * 14.14 = 15.56, so no two chosen tiles can touch,
      /// not even diagonally.
      /// </summary>
      private double minimumDistance;

      /// <summary>
      /// Returns the positions of every region's tiles whose ring number is at least Margin,
      /// keeping their input order. A region with no ring deeper than Margin is returned whole.
      /// </summary>
      public List<Point3D> ErodedPointsList(IEnumerable<IList<Point3D>> tileRegions, Size tileSize)
      {
         FocusPointStrategyHelper.CheckArgs(tileRegions, tileSize);
         List<Point3D> result = new List<Point3D>();
         List<OnionPoint> onionList = new List<OnionPoint>();
         foreach (var tileRegion in tileRegions)
         {
            // The same list is reused for each region, so it must be emptied before the region's
            // tiles are indexed.
            onionList.Clear();

            double[] boundingBox = this.CalculateBoundingBox(tileRegion, tileSize);
            double minX = boundingBox[0];
            double maxX = boundingBox[2];
            double minY = boundingBox[1];
            double maxY = boundingBox[3];

            foreach (var p in tileRegion)
            {
               var onionPoint = new OnionPoint(p);
               // The bounding box starts half a tile before the first centre, so the quotient is n
               // + 0.5 for the n-th column and truncates to n; with centres 0, 10, 20 and width
               // 10, minX is -5 and the indices become 1, 2, 3. Index 0 stays free as padding.
               onionPoint.xIndex = 1 + (int)((p.X - minX) / tileSize.Width);
               onionPoint.yIndex = 1 + (int)((p.Y - minY) / tileSize.Height);
               onionList.Add(onionPoint);
            }

            // The +0.1 absorbs floating-point results just below a whole number. With the example
            // above, (25 - -5) / 10 = 3 columns.
            int xMatrixSize = (int)((maxX - minX) / tileSize.Width + 0.1);
            int yMatrixSize = (int)((maxY - minY) / tileSize.Height + 0.1);
            // One padding cell on each side gives the outermost tiles a 0 neighbour and keeps the
            // neighbour reads in DistanceTransform inside the array.
            int xMatrixSizeExt = 2 + xMatrixSize;
            int yMatrixSizeExt = 2 + yMatrixSize;
            var matrixDistance = new double[yMatrixSizeExt][];
            for (int i = 0; i < yMatrixSizeExt; i++)
            {
               matrixDistance[i] = new double[xMatrixSizeExt];
            }

            foreach (var onionPoint in onionList)
            {
               // -1 marks an occupied cell that is still waiting for its ring number; tiles with
               // equal indices share one cell.
               matrixDistance[onionPoint.yIndex][onionPoint.xIndex] = -1; // mark
            }

            int distance = 0;
            bool distanceTransformDone = false;
            this.setPointsForBorder.Clear();
            do
            {
               int lengthOfBorder = 0;
               distance += 1;
               // The loop runs one pass beyond the last assigning pass. For a full 5 x 5 block,
               // passes 1, 2 and 3 assign 16, 8 and 1 cells, and pass 4 finds no mark and returns
               // false.
               distanceTransformDone = this.DistanceTransform(matrixDistance, distance, distance - 1, out lengthOfBorder);
            } 
            while (distanceTransformDone);

            // The final pass assigned nothing, so the deepest ring is distance - 1, which is 3 in
            // the 5 x 5 example.
            this.maxBorderDistance = distance - 1;            

            // The region has no tile deeper than the margin, so it is kept whole rather than
            // dropped.
            if (this.maxBorderDistance <= this.Margin)
            {
               foreach (var onionPoint in onionList)
               {
                  result.Add(onionPoint.tilePosition);
               }

               continue;
            }

            foreach (var onionPoint in onionList)
            {
               // The outermost tiles have ring 1, so Margin 0 or 1 keeps every tile, and Margin 2
               // drops the outer ring: 9 of the 25 tiles in a 5 x 5 block remain.
               if (matrixDistance[onionPoint.yIndex][onionPoint.xIndex] >= this.Margin)
               {
                  result.Add(onionPoint.tilePosition);
               }
            }
         }

         return result;
      }

      /// <summary>
      /// Maps a ring number (boxed int key) to how many points TestAndAddpoint has added under that
      /// ring. The transform loop creates a 0 entry for every non-empty ring.
      /// </summary>
      private Hashtable setPointsForBorder = new Hashtable();

      /// <summary>
      /// Initializes OnionSkinFocusPointStrategy.
      /// </summary>
      /// <param name="density">
      /// Density expresses how many focus points there should be. Should be between 0 and 1 (excluded).
      /// If density doesn't fit the maxNumberOfPoints parameter the density is used else the maxNumberOfPoints. 
      /// Defaulted to 0.05 (5% of available positions).
      /// </param>
      /// <param name="margin">
      /// Amount of tiles from the outline of the focus area to skip. 
      /// Defaulted to 1 (1 tile from the outline will be skipped).
      /// </param>
      /// <param name="level">
      /// Level from 1 to 3 where Level 1 do only add the four corner points, 
      /// level 2 the corner points – if possible - plus four points directly nadir, sud, east and west 
      /// of the centre point. But without to be to close to the corner points (minimum tile distance). 
      /// Level 3 add other points to calculate the planes better (default).
      /// </param>
      /// <param name="maxNumberOfPoints">Maximum number of focus points to generate, defaulted to 24.</param>
      public OnionSkinFocusPointStrategy(double density = 0.05, int margin = 1, int level = 3, int maxNumberOfPoints = 24)
      {
         // Accepted ranges are Level 1 to 3, Density above 0 and up to 1 inclusive, and Margin 0
         // to 5.
         if (level <= 0 || level > 3)
         {
            throw new ArgumentOutOfRangeException("Level", "Level must be between 0, 1, 2 or 3. Default is 3");
         }

         if (density <= 0.0 || density > 1.0)
         {
            throw new ArgumentOutOfRangeException("Density", "Density must be between 0 and 1. Default is 0.05.");
         }

         if (margin < 0 || margin > 5)
         {
            throw new ArgumentOutOfRangeException("Margin", "Margin must be between 0, 1, 2, 3, 4 or 5. Default is 1");
         }

         this.minimumDistance = 0.0;
         this.Density = density;
         this.Level = level;
         this.Margin = margin;
         // A non-positive maximum, such as 0 or -5, becomes 1.
         this.MaxNumberOfPoints = Math.Max(1, maxNumberOfPoints);
      }

      /// <summary>
      /// Number (1 – 3) expresses which points from the focus area are taken to calculate the focus points.
      /// Level 1 do only add the four corner points.
      /// Level 2 the corner points – if possible - plus four points directly nadir, sud, east and west 
      ///    of the centre point. But without to be too close to the corner points (minimum tile distance).
      /// Level 3 add other points to calculate the planes better (default).
      /// </summary>
      public int Level { get; set; }

      /// <summary>
      /// Density expresses how many focus points there should be. Should be between 0 and 1 (excluded).
      /// If density doesn't fit the maxNumberOfPoints parameter the density is used else the maxNumberOfPoints.
      /// Defaulted to 0.05 (5% of available positions).
      /// </summary>
      public double Density { get; set; }

      /// <summary>
      /// Amount of tiles from the outline of the focus area to skip.
      /// Defaulted to 1 (1 tile from the outline will be skipped).
      /// </summary>
      public int Margin { get; set; }

      /// <summary>
      /// Maximum number of focus points to generate, defaulted to 24.
      /// </summary>
      public int MaxNumberOfPoints { get; set; }     

      /// <summary>
      /// Each region is processed on its own and its points are appended in region order. The
      /// spacing check only compares points within the same region, so points from neighbouring
      /// regions may lie closer together.
      /// </summary>
      public IEnumerable<Point3D> CalculateFocusPoints(
         IEnumerable<IList<Point3D>> tileRegions, 
         Size tileSize)
      {
         FocusPointStrategyHelper.CheckArgs(tileRegions, tileSize);
         var result = new List<Point3D>();
         int loopCounter = 0;
         foreach (var tileRegion in tileRegions)
         {
            var partialResult = this.CalculatePointListForTileRegion(tileRegion, tileSize);
            result.AddRange(partialResult);
            loopCounter += 1;
         }

         return result;
      }

      /// <summary>
      /// Runs in stages, returning early as limits are reached: ring transform, choice of margin
      /// ring, point budget, centre, corners, sides, then farthest points. Each stage adds through
      /// TestAndAddpoint, so every point keeps minimumDistance from the earlier ones.
      /// </summary>
      private List<Point3D> CalculatePointListForTileRegion(IList<Point3D> tileRegion, Size tileSize)
      {
         // The properties have public setters, so values outside the constructor's ranges can
         // reach here; these guards write the corrected values back into the properties.
         if (this.MaxNumberOfPoints <= 0)
         {
            this.MaxNumberOfPoints = 1;
         }

         if (this.Density <= 0.0)
         {
            this.Density = 0.001;
         }

         // hex grid cant have focus points exactly on each other
         this.minimumDistance = 1.1 * Math.Sqrt(tileSize.Width * tileSize.Width + tileSize.Height * tileSize.Height);               

         var result = new List<Point3D>();

         var onionList = new List<OnionPoint>();

         // Positions of border tile centers are a half tile size smaller or larger
         // We want an inclusive bounding box (larger instead of smaller) 
         // because this potentially covers more tiles.
         // NOTE: This leads potentially to an offset when calculating the number of matrix fields later.
         double[] boundingBox = this.CalculateBoundingBox(tileRegion, tileSize);
         // Array layout is [minX, minY, maxX, maxY], so indices 1 and 2 are swapped relative to
         // the variable order below.
         double minX = boundingBox[0];
         double maxX = boundingBox[2];
         double minY = boundingBox[1];
         double maxY = boundingBox[3];

         foreach (var p in tileRegion)
         {
            var onionPoint = new OnionPoint(p);
            // Same indexing as in ErodedPointsList: the n-th column or row from the minimum maps
            // to n + 1.
            onionPoint.xIndex = 1 + (int)((p.X - minX) / tileSize.Width);
            onionPoint.yIndex = 1 + (int)((p.Y - minY) / tileSize.Height);
            onionList.Add(onionPoint);
         }

         int xMatrixSize = (int)((maxX - minX) / tileSize.Width + 0.1);
         int yMatrixSize = (int)((maxY - minY) / tileSize.Height + 0.1);
         int xMatrixSizeExt = 2 + xMatrixSize;
         int yMatrixSizeExt = 2 + yMatrixSize;
         var matrixDistance = new double[yMatrixSizeExt][];
         for (int i = 0; i < yMatrixSizeExt; i++)
         {
            matrixDistance[i] = new double[xMatrixSizeExt];
         }

         foreach (var onionPoint in onionList)
         {
            matrixDistance[onionPoint.yIndex][onionPoint.xIndex] = -1; // mark
         }

         int totalLengthOfBorder = 0;
         int distance = 0;
         int lengthOfBorder = 0;
         bool distanceTransformDone = false;
         // Maps a ring number to its tile count; only rings that received at least one tile get an
         // entry.
         var lengthOfBorderMemory = new Hashtable();
         this.setPointsForBorder.Clear();
         do
         {  
            distance += 1;
            distanceTransformDone = this.DistanceTransform(matrixDistance, distance, distance - 1, out lengthOfBorder);
            // The last pass assigns nothing and is not recorded, so the keys run from 1 to
            // maxBorderDistance. Every cell is assigned exactly once, so totalLengthOfBorder ends
            // as the number of distinct tile cells.
            if (lengthOfBorder > 0)
            {
               lengthOfBorderMemory.Add(distance, lengthOfBorder);
               // Creates the ring's counter with 0 so that TestAndAddpoint can later unbox and
               // increment it.
               this.setPointsForBorder.Add(distance, 0);
               totalLengthOfBorder += lengthOfBorder;        
            }            
         } 
         while (distanceTransformDone);

         this.maxBorderDistance = distance - 1;

         int marginToUse = this.Margin;
         int sumOfBorderLength = 0;
         // Walks from the innermost ring outward and adds up tile counts until at least 3 tiles
         // lie on or inside ring i; the margin is then capped at i. For rings {1:16, 2:8, 3:1}, i
         // = 3 gives 1 and i = 2 gives 9, so marginToUse = min(Margin, 2). If the sum never
         // reaches 3, Margin is used unchanged.
         for (int i = this.maxBorderDistance; i > 0; i--)
         {
            if (lengthOfBorderMemory.ContainsKey(i))
            {
               sumOfBorderLength += (int)lengthOfBorderMemory[i];
               if (sumOfBorderLength >= 3)
               {
                  marginToUse = Math.Min(this.Margin, i);
                  break;
               }
            }
         }
  
        
         foreach (var onionPoint in onionList)
         {
            // Copies each cell's ring number onto its tile; the matrix is not read again after
            // this.
            onionPoint.borderDistance = (int)matrixDistance[onionPoint.yIndex][onionPoint.xIndex];
         }

         OnionPoint currentOnionPoint = null;

         // determine wanted number of points
         double actualDensity = (double)this.MaxNumberOfPoints / totalLengthOfBorder;
         actualDensity = Math.Min(actualDensity, this.Density);
         // This works out to min(MaxNumberOfPoints, Density * tiles), rounded. With 400 tiles,
         // Density 0.05 and a maximum of 24, the ratio 24 / 400 = 0.06 is capped to 0.05, which
         // gives 20 points; with 1000 tiles, 0.024 wins and gives 24.
         int numberOfPointsWanted = (int)(actualDensity * totalLengthOfBorder + 0.5);

         // erase old points
         result.Clear();

         // With zero tiles, the double division above gives infinity instead of throwing, and this
         // guard returns before anything is chosen.
         if (totalLengthOfBorder <= 0)
         {
            return result;
         }

         // central point always
         double xIndex = (minX + maxX) / 2.0;
         // The target is the bounding-box centre in stage units, despite the names, and the search
         // is limited to tiles on the deepest ring.
         double yIndex = (minY + maxY) / 2.0;
         currentOnionPoint = this.ClosestPoint(onionList, xIndex, yIndex, this.maxBorderDistance, true);
         if (currentOnionPoint != null)
         {
            // The addition is counted under the deepest ring number.
            if (this.TestAndAddpoint(result, 
                new Point3D(
                   currentOnionPoint.tilePosition.X, 
                   currentOnionPoint.tilePosition.Y, 
                   currentOnionPoint.tilePosition.Z),
                   this.maxBorderDistance) == 1)
            {
               // The farthest-point loop skips tiles with this flag set, and ClosestPoint filters
               // on it.
               currentOnionPoint.isFocusPoint = true;
            }
         }

         // level 1 (only corners)
         if (this.Level <= 0 || numberOfPointsWanted <= 1)
         {
            // Level 0 or below can only come through the property setter; a budget of one point
            // keeps just the centre result.
            return result;
         }
         
         // no further point possible than corners
         if (xMatrixSize <= 2 && yMatrixSize <= 2)
         {
            // A grid of at most 2 x 2 tiles gets no more than the centre point.
            return result;
         }

         // no further possible than sides
         if ((xMatrixSize <= 4 && yMatrixSize <= 4) || numberOfPointsWanted <= 4)
         {
            // With at most 4 x 4 cells, or a budget of 4, the centre result is discarded and only
            // the corner searches fill the list.
            result.Clear();
            this.Add4CornerPoints(result, onionList, boundingBox, marginToUse);

            return result;
         }

         // && binds tighter than ||, so this reads (both sizes up to 5) or (budget up to 5). The
         // centre is kept and the corners are added.
         if (xMatrixSize <= 5 && yMatrixSize <= 5 || numberOfPointsWanted <= 5)
         {
            this.Add4CornerPoints(result, onionList, boundingBox, marginToUse);

            return result;
         }

         // at least 4 sides
         this.Add4CornerPoints(result, onionList, boundingBox, marginToUse);

         // level 2 (corners plus sides)
         if (this.Level <= 1 || result.Count >= numberOfPointsWanted)
         {
            // Level 1 stops after the corners, and so does any budget already met by the centre
            // plus corners.
            return result;
         }

         // The count returned by Add4SidePoints is not used; result.Count is what the checks below
         // read.
         this.Add4SidePoints(result, onionList, boundingBox, marginToUse);

         // level 3 (special maximum distance algorithm)
         if (this.Level <= 2)
         {
            return result;
         }

         // only few points left
         if (onionList.Count <= 25)
         {
            // Regions of 25 tiles or fewer stop after the side points.
            return result;
         }

         // enough points
         if (result.Count >= this.MaxNumberOfPoints)
         {
            return result;
         }

         OnionPoint furthestOnionPoint = null;
         double x, y;
         double maxDistance = 0.0;
         // Starts at the current count so that only the remaining budget is filled; the break
         // below ends the loop early once the budget is met.
         for (int i = result.Count; i < numberOfPointsWanted; i++)
         {
            furthestOnionPoint = null;
            maxDistance = 0.0;

            foreach (var onionPoint in onionList)
            {
               // Candidates must lie on or inside the margin ring and must not be chosen already.
               if (onionPoint.borderDistance < marginToUse
                  || onionPoint.isFocusPoint)
               {
                  continue;
               }

               // we search for the onionPoint with the closest distance to all other chosenOnionPoint, 
               // which is the maximum of the minima
               double tempMax = double.MaxValue;
               // Despite its name, tempMax ends as the smallest squared distance from this
               // candidate to any chosen point. Squaring keeps the order and avoids the square
               // root. With an empty result it stays at MaxValue, so the first eligible tile wins.
               x = onionPoint.tilePosition.X;
               y = onionPoint.tilePosition.Y;

               foreach (var rp in result)
               {
                  double dx = rp.X - x;
                  double dy = rp.Y - y;
                  double r = dx * dx + dy * dy;
                  if (r < tempMax)
                  {
                     tempMax = r;
                  }
               }

               // Keeps the candidate whose nearest chosen point is farthest away. With points at
               // (0,0) and (100,0), candidate (50,0) scores 2500 and (50,80) scores 8900, so
               // (50,80) wins.
               if (tempMax > maxDistance)
               {
                  maxDistance = tempMax;
                  furthestOnionPoint = onionPoint;
               }
            }

            if (furthestOnionPoint != null)
            {
               // The addition is always counted under ring 1, whatever ring the tile lies on.
               int numberOfAddedPoints = this.TestAndAddpoint(
                  result, 
                  new Point3D(
                     furthestOnionPoint.tilePosition.X,
                     furthestOnionPoint.tilePosition.Y,
                     furthestOnionPoint.tilePosition.Z), 
                     1);

               // A rejected candidate stays unflagged and wins again on the next iteration, adding
               // nothing; the for bound still ends the loop.
               switch (numberOfAddedPoints)
               {
                  case 0:
                     break;
                  case 1:
                     furthestOnionPoint.isFocusPoint = true;
                     break;
               }
            }

            if (result.Count >= numberOfPointsWanted)
            {
               break;
            }
         }

         return result;
      }

      private int ChooseNextBorderDistance(
         int startBorderIndex,
         int finalBorderIndex,
         Hashtable lengthOfBorderMemory)
      {
         int gap = -1;
         int bestLowerBorderDistance = -1;
         int bestHigherBorderDistance = -1;
         for (int actBorderIndex = startBorderIndex; actBorderIndex <= finalBorderIndex; actBorderIndex++)
         {
            int lowerBorderDistance = -1;
            int higherBorderDistance = -1;
            int valueOfPointsFinal = (int)this.setPointsForBorder[actBorderIndex];
            if (valueOfPointsFinal <= 0)
            {
               continue;
            }

            lowerBorderDistance = actBorderIndex;
            for (int higherBorderIndex = lowerBorderDistance + 1; higherBorderIndex <= finalBorderIndex; higherBorderIndex++)
            {
               int valueOfPointsLater = (int)this.setPointsForBorder[higherBorderIndex];
               if (valueOfPointsLater == 0)
               {
                  continue;
               }

               higherBorderDistance = higherBorderIndex;               
               break;
            }

            if (higherBorderDistance == -1)
            {
               continue;
            }

            int newGap = higherBorderDistance - lowerBorderDistance;
            if (newGap > gap)
            {
               gap = lowerBorderDistance;
               bestLowerBorderDistance = lowerBorderDistance;
               bestHigherBorderDistance = higherBorderDistance;
            }

            actBorderIndex = higherBorderDistance;
         }
  
         if (gap != -1
            && bestLowerBorderDistance != -1
            && bestHigherBorderDistance != -1)
         {
            return (bestLowerBorderDistance + bestHigherBorderDistance + 1) / 2;
         }

         return -1;
      }

      /// <summary>
      /// Aims at the midpoints of the four bounding-box edges in the order top (minY), left, bottom
      /// (maxY) and right. Each search first looks on exactly ring `margin` and falls back to ring
      /// 1 if that finds nothing. Returns how many points were added.
      /// </summary>
      private int Add4SidePoints(
         List<Point3D> resultList,
         List<OnionPoint> onionList,
         double[] boundingBox,
         int margin)
      {
         OnionPoint currentOnionPoint = null;
         int calculatedPoints = 0;
         double xIndex = 0;
         double yIndex = 0;
         double minX = boundingBox[0];
         double minY = boundingBox[1];
         double maxX = boundingBox[2];
         double maxY = boundingBox[3];
         double xMiddle = (minX + maxX) / 2.0;
         double yMiddle = (minY + maxY) / 2.0;

         // north
         xIndex = xMiddle;
         yIndex = minY;
         // ClosestPoint returns null when no tile passes both its ring filter and its flag filter;
         // only then is the ring-1 fallback tried.
         currentOnionPoint = this.ClosestPoint(onionList, xIndex, yIndex, margin, true);
         if (currentOnionPoint != null)
         {
            if (this.TestAndAddpoint(resultList, new Point3D(currentOnionPoint.tilePosition.X, currentOnionPoint.tilePosition.Y, currentOnionPoint.tilePosition.Z), margin) == 1)
            {
               currentOnionPoint.isFocusPoint = true;
               calculatedPoints += 1;
            }
         }
         else
         {
            // try again, but now even the outermost points allowed
            currentOnionPoint = this.ClosestPoint(onionList, xIndex, yIndex, 1, true);
            if (currentOnionPoint != null)
            {
               // The fallback tile is spacing-checked and counted under `margin`, even though it
               // was found on ring 1.
               if (this.TestAndAddpoint(resultList, new Point3D(currentOnionPoint.tilePosition.X, currentOnionPoint.tilePosition.Y, currentOnionPoint.tilePosition.Z), margin) == 1)
               {
                  currentOnionPoint.isFocusPoint = true;
                  calculatedPoints += 1;
               }
            }
         }

         // west
         xIndex = minX;
         // Left edge midpoint.
         yIndex = yMiddle;
         currentOnionPoint = this.ClosestPoint(onionList, xIndex, yIndex, margin, true);
         if (currentOnionPoint != null)
         {
            if (this.TestAndAddpoint(resultList, new Point3D(currentOnionPoint.tilePosition.X, currentOnionPoint.tilePosition.Y, currentOnionPoint.tilePosition.Z), margin) == 1)
            {
               currentOnionPoint.isFocusPoint = true;
               calculatedPoints += 1;
            }
         }
         else
         {
            // try again, but now even the outermost points allowed
            currentOnionPoint = this.ClosestPoint(onionList, xIndex, yIndex, 1, true);
            if (currentOnionPoint != null)
            {
               if (this.TestAndAddpoint(resultList, new Point3D(currentOnionPoint.tilePosition.X, currentOnionPoint.tilePosition.Y, currentOnionPoint.tilePosition.Z), margin) == 1)
               {
                  currentOnionPoint.isFocusPoint = true;
                  calculatedPoints += 1;
               }
            }
         }

         // south
         xIndex = xMiddle;
         // Bottom edge midpoint, at maxY.
         yIndex = maxY;
         currentOnionPoint = this.ClosestPoint(onionList, xIndex, yIndex, margin, true);
         if (currentOnionPoint != null)
         {
            if (this.TestAndAddpoint(resultList, new Point3D(currentOnionPoint.tilePosition.X, currentOnionPoint.tilePosition.Y, currentOnionPoint.tilePosition.Z), margin) == 1)
            {
               currentOnionPoint.isFocusPoint = true;
               calculatedPoints += 1;
            }
         }
         else
         {
            // try again, but now even the outermost points allowed
            currentOnionPoint = this.ClosestPoint(onionList, xIndex, yIndex, 1, true);
            if (currentOnionPoint != null)
            {
               if (this.TestAndAddpoint(resultList, new Point3D(currentOnionPoint.tilePosition.X, currentOnionPoint.tilePosition.Y, currentOnionPoint.tilePosition.Z), margin) == 1)
               {
                  currentOnionPoint.isFocusPoint = true;
                  calculatedPoints += 1;
               }
            }
         }

         // east
         xIndex = maxX;
         // Right edge midpoint.
         yIndex = yMiddle;
         currentOnionPoint = this.ClosestPoint(onionList, xIndex, yIndex, margin, true);
         if (currentOnionPoint != null)
         {
            if (this.TestAndAddpoint(resultList, new Point3D(currentOnionPoint.tilePosition.X, currentOnionPoint.tilePosition.Y, currentOnionPoint.tilePosition.Z), margin) == 1)
            {
               currentOnionPoint.isFocusPoint = true;
               calculatedPoints += 1;
            }
         }
         else
         {
            // try again, but now even the outermost points allowed
            currentOnionPoint = this.ClosestPoint(onionList, xIndex, yIndex, 1, true);
            if (currentOnionPoint != null)
            {
               if (this.TestAndAddpoint(resultList, new Point3D(currentOnionPoint.tilePosition.X, currentOnionPoint.tilePosition.Y, currentOnionPoint.tilePosition.Z), margin) == 1)
               {
                  currentOnionPoint.isFocusPoint = true;
                  calculatedPoints += 1;
               }
            }
         }

         return calculatedPoints;
      }

      /// <summary>
      /// Same search, fallback and counting as Add4SidePoints, aimed at the bounding-box corners in
      /// the order (minX,minY), (maxX,minY), (minX,maxY), (maxX,maxY).
      /// </summary>
      private int Add4CornerPoints(
         List<Point3D> resultList,
         List<OnionPoint> onionList,
         double[] boundingBox,
         int margin)
      {
         OnionPoint currentOnionPoint = null;
         int calculatedPoints = 0;

         // north west
         currentOnionPoint = this.ClosestPoint(onionList, boundingBox[0], boundingBox[1], margin, true);
         if (currentOnionPoint != null)
         {
            if (this.TestAndAddpoint(resultList, new Point3D(currentOnionPoint.tilePosition.X, currentOnionPoint.tilePosition.Y, currentOnionPoint.tilePosition.Z), margin) == 1)
            {
               currentOnionPoint.isFocusPoint = true;
               calculatedPoints += 1;
            }
         }
         else
         {
            // try again, but now even the outermost points allowed
            currentOnionPoint = this.ClosestPoint(onionList, boundingBox[0], boundingBox[1], 1, true);
            if (currentOnionPoint != null)
            {
               if (this.TestAndAddpoint(resultList, new Point3D(currentOnionPoint.tilePosition.X, currentOnionPoint.tilePosition.Y, currentOnionPoint.tilePosition.Z), margin) == 1)
               {
                  currentOnionPoint.isFocusPoint = true;
                  calculatedPoints += 1;
               }
            }
         }

         // north east
         currentOnionPoint = this.ClosestPoint(onionList, boundingBox[2], boundingBox[1], margin, true);
         if (currentOnionPoint != null)
         {
            if (this.TestAndAddpoint(resultList, new Point3D(currentOnionPoint.tilePosition.X, currentOnionPoint.tilePosition.Y, currentOnionPoint.tilePosition.Z), margin) == 1)
            {
               currentOnionPoint.isFocusPoint = true;
               calculatedPoints += 1;
            }
         }
         else
         {
            // try again, but now even the outermost points allowed
            currentOnionPoint = this.ClosestPoint(onionList, boundingBox[2], boundingBox[1], 1, true);
            if (currentOnionPoint != null)
            {
               if (this.TestAndAddpoint(resultList, new Point3D(currentOnionPoint.tilePosition.X, currentOnionPoint.tilePosition.Y, currentOnionPoint.tilePosition.Z), margin) == 1)
               {
                  currentOnionPoint.isFocusPoint = true;
                  calculatedPoints += 1;
               }
            }
         }

         // south west
         currentOnionPoint = this.ClosestPoint(onionList, boundingBox[0], boundingBox[3], margin, true);
         if (currentOnionPoint != null)
         {
            if (this.TestAndAddpoint(resultList, new Point3D(currentOnionPoint.tilePosition.X, currentOnionPoint.tilePosition.Y, currentOnionPoint.tilePosition.Z), margin) == 1)
            {
               currentOnionPoint.isFocusPoint = true;
               calculatedPoints += 1;
            }
         }
         else
         {
            // try again, but now even the outermost points allowed
            currentOnionPoint = this.ClosestPoint(onionList, boundingBox[0], boundingBox[3], 1, true);
            if (currentOnionPoint != null)
            {
               if (this.TestAndAddpoint(resultList, new Point3D(currentOnionPoint.tilePosition.X, currentOnionPoint.tilePosition.Y, currentOnionPoint.tilePosition.Z), margin) == 1)
               {
                  currentOnionPoint.isFocusPoint = true;
                  calculatedPoints += 1;
               }
            }
         }

         // south east
         currentOnionPoint = this.ClosestPoint(onionList, boundingBox[2], boundingBox[3], margin, true);
         if (currentOnionPoint != null)
         {
            if (this.TestAndAddpoint(resultList, new Point3D(currentOnionPoint.tilePosition.X, currentOnionPoint.tilePosition.Y, currentOnionPoint.tilePosition.Z), margin) == 1)
            {
               currentOnionPoint.isFocusPoint = true;
               calculatedPoints += 1;
            }
         }
         else
         {
            // try again, but now even the outermost points allowed
            currentOnionPoint = this.ClosestPoint(onionList, boundingBox[2], boundingBox[3], 1, true);
            if (currentOnionPoint != null)
            {
               if (this.TestAndAddpoint(resultList, new Point3D(currentOnionPoint.tilePosition.X, currentOnionPoint.tilePosition.Y, currentOnionPoint.tilePosition.Z), margin) == 1)
               {
                  currentOnionPoint.isFocusPoint = true;
                  calculatedPoints += 1;
               }
            }
         }

         // Callers ignore this count and read the list length instead.
         return calculatedPoints;
      }

      /// <summary>
      /// Returns 1 and appends the point if its XY distance to every listed point is at least
      /// minimumDistance; otherwise returns 0 and leaves the list unchanged. Z is ignored.
      /// </summary>
      private int TestAndAddpoint(List<Point3D> resultList, Point3D point, int borderDistance)
      {
         foreach (Point3D rp in resultList)
         {
            double dx = point.X - rp.X;
            double dy = point.Y - rp.Y;
            double distance = Math.Sqrt(dx * dx + dy * dy);
            if (distance < this.minimumDistance)
            {
               return 0;
            }
         }

         resultList.Add(point);
         // A ring without an entry yet starts counting from 0.
         int oldValue = this.setPointsForBorder.ContainsKey(borderDistance) ? (int)this.setPointsForBorder[borderDistance] : 0;
         this.setPointsForBorder[borderDistance] = oldValue + 1;
         return 1;
      }

      /// <summary>
      /// Returns the tile nearest to (x, y) among those passing the ring and flag filters, or null
      /// if none passes.
      /// </summary>
      private OnionPoint ClosestPoint(
         IList<OnionPoint> onionList,
         double x,
         double y,
         int borderDistance, 
         bool notSelectedPoints)
      {
         OnionPoint currentOnionPoint = null;
         // A request beyond the deepest ring is moved to one below it; with maxBorderDistance 3, a
         // request for ring 5 searches ring 2.
         if (borderDistance > this.maxBorderDistance)
         {
            borderDistance = this.maxBorderDistance - 1;
         }

         double tempMax = double.MaxValue;
         foreach (OnionPoint onionPoint in onionList)
         {
            // -1 means any ring; any other value must match the tile's ring exactly, not as a
            // minimum.
            if (borderDistance != -1 && onionPoint.borderDistance != borderDistance)
            {
               continue;
            }

            // When notSelectedPoints is set, tiles already chosen are skipped.
            if (notSelectedPoints && onionPoint.isFocusPoint)
            {
               continue;
            }

            double dx = onionPoint.tilePosition.X - x;
            double dy = onionPoint.tilePosition.Y - y;
            double distance = Math.Sqrt(dx * dx + dy * dy);
            // The strict < keeps the earliest tile in list order when distances tie.
            if (distance < tempMax)
            {
               tempMax = distance;
               currentOnionPoint = onionPoint;
            }
         }

         return currentOnionPoint;
      }

      private void Printmatrix(int xMatrixSize, int yMatrixSize, double[][] matrix)
      {
         Console.WriteLine("DistanceMatrix\n");
         for (int yi = 0; yi < yMatrixSize; yi++)
         {
            Console.Write("YIndex {0:###}:   ", yi);
            for (int xi = 0; xi < xMatrixSize; xi++)
            {
               Console.Write("{0:###}  ", matrix[yi][xi]);
            }

            Console.WriteLine(string.Empty);
         }
      }

      /// <summary>
      /// Performs one step of the distance transform: every marked (-1) cell that has a neighbour
      /// with the target value gets the given distance.
      /// </summary>
      /// <param name="matrix">Distance matrix with a border of one empty cell on each side.</param>
      /// <param name="distance">Value assigned to the cells reached in this step.</param>
      /// <param name="target">Value of the neighbours that are searched for.</param>
      /// <param name="lengthOfBorder">Number of cells assigned in this step.</param>
      /// <returns>True if the matrix still contained marked cells.</returns>
      private bool DistanceTransform(double[][] matrix, int distance, int target, out int lengthOfBorder)
      {
         // Row length and row count; the padding makes both at least 2.
         int xMatrixSizeExt = matrix[0].GetLength(0);
         int yMatrixSizeExt = matrix.GetLength(0);

         bool done = false;
         lengthOfBorder = 0;
         // The padding rows and columns are never scanned, so they stay 0 and act as the outside.
         for (int yi = 1; yi < yMatrixSizeExt - 1; yi++)
         {
            for (int xi = 1; xi < xMatrixSizeExt - 1; xi++)
            {
               if (matrix[yi][xi] != -1)
               {
                  continue;
               }
               
               // Set for every marked cell seen, including those assigned in this pass, so the
               // caller needs one more pass that sees none.
               done = true;

               // All eight neighbours count, so rings follow chessboard distance, and the first
               // match assigns the cell. Cells assigned in this pass hold `distance`, not
               // `target`, so a ring never spreads further inward within one pass and stays one
               // tile thick.
               if (matrix[yi][xi - 1] == target) // west
               {
                  matrix[yi][xi] = distance;
                  lengthOfBorder += 1;
                  continue;
               }

               if (matrix[yi][xi + 1] == target) // east
               {
                  matrix[yi][xi] = distance;
                  lengthOfBorder += 1;
                  continue;
               }

               if (matrix[yi - 1][xi - 1] == target) // north west
               {
                  matrix[yi][xi] = distance;
                  lengthOfBorder += 1;
                  continue;
               }

               if (matrix[yi - 1][xi] == target) // north 
               {
                  matrix[yi][xi] = distance;
                  lengthOfBorder += 1;
                  continue;
               }

               if (matrix[yi - 1][xi + 1] == target) // north east
               {
                  matrix[yi][xi] = distance;
                  lengthOfBorder += 1;
                  continue;
               }

               if (matrix[yi + 1][xi - 1] == target) // south west
               {
                  matrix[yi][xi] = distance;
                  lengthOfBorder += 1;
                  continue;
               }

               if (matrix[yi + 1][xi] == target) // south
               {
                  matrix[yi][xi] = distance;
                  lengthOfBorder += 1;
                  continue;
               }

               if (matrix[yi + 1][xi + 1] == target) // south east
               {
                  matrix[yi][xi] = distance;
                  lengthOfBorder += 1;
                  continue;
               }
            }
         }

         return done;
      }

      /// <summary>
      /// Returns [minX, minY, maxX, maxY] over the tile extents, that is, each centre plus or minus
      /// half a tile. Tiles centred at 0 and 20 with width 10 give x from -5 to 25.
      /// </summary>
      private double[] CalculateBoundingBox(IList<Point3D> tileRegion, Size tileSize)
      {
         var boundingBox = new double[4];
         double tileSizeHalfWidth = tileSize.Width / 2.0;
         double tileSizeHalfHeight = tileSize.Height / 2.0;
         // Seeds the box from the first tile, so the region needs at least one tile; the loop then
         // widens it, and checking that first tile again changes nothing.
         boundingBox[0] = tileRegion[0].X - tileSizeHalfWidth;
         boundingBox[1] = tileRegion[0].Y - tileSizeHalfHeight;
         boundingBox[2] = tileRegion[0].X + tileSizeHalfWidth;
         boundingBox[3] = tileRegion[0].Y + tileSizeHalfHeight;
         foreach (var p in tileRegion)
         {
            double minX = p.X - tileSizeHalfWidth;
            double maxX = p.X + tileSizeHalfWidth;
            double minY = p.Y - tileSizeHalfHeight;
            double maxY = p.Y + tileSizeHalfHeight;
            if (boundingBox[0] > minX)
            {
               boundingBox[0] = minX;
            }
            
            if (boundingBox[1] > minY)
            {
               boundingBox[1] = minY;
            }
            
            if (boundingBox[2] < maxX)
            {
               boundingBox[2] = maxX;
            }

            if (boundingBox[3] < maxY)
            {
               boundingBox[3] = maxY;
            }
         }

         return boundingBox;
      }

      public override string ToString()
      {
         // Returns the class name, "OnionSkinFocusPointStrategy".
         return typeof(OnionSkinFocusPointStrategy).Name;
      }

      /// <summary>
      /// Working record for one tile: its position, its grid cell, its ring number and whether it
      /// has been chosen.
      /// </summary>
      private sealed class OnionPoint
      {
         public Point3D tilePosition;
         public int xIndex;
         public int yIndex;
         public int borderDistance;
         public bool isFocusPoint;

         public OnionPoint(Point3D p)
         {
            // tilePosition is a field of a struct type, so its members are assigned in place, and
            // the tile's coordinates are copied.
            this.tilePosition.X = p.X;
            this.tilePosition.Y = p.Y;
            this.tilePosition.Z = p.Z;
            // -1 means not yet set; the indices are filled in right after construction and
            // borderDistance after the transform.
            this.xIndex = -1;
            this.yIndex = -1;
            this.borderDistance = -1;
            this.isFocusPoint = false;
         }
      }
   }
}
