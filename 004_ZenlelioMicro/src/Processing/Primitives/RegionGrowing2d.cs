/*
 * Segments one connected region of a gray or colour image by growing it breadth-first from a seed
 * pixel. DoRegionGrowInternal builds a Grow object, which picks a Values implementation by pixel
 * kind, a Cluster for the homogeneity criterion and a Neighbourhood for 4- or 8-connectivity. It
 * joins them in a Shell that shares one FIFO queue and one Markers array with it. ComputeRegion
 * accepts the seed, then keeps dequeuing accepted pixels so Shell.Next can test their unmarked
 * neighbours. Markers records every decision, so each pixel is tested only once, and it finally
 * produces the output image.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriTix.Primitives;
using CyriTix;

namespace Zenlelio.Micro.Processing.Primitives {
  /// <summary>
  /// Region growing primitive to compute image segmentation.
  /// </summary>
  public partial class RegionGrowing2d : ImageProcessingPrimitive2d1In1Out {

    /// <summary>Criterion to determin the homogeneity</summary>
    public GrowCriterion Criterion { get; set; }
    /// <summary>Number of connected neighbours</summary>
    public GrowConnectivity Connectivity { get; set; }
    /// <summary>Tolarance for intensity</summary>
    public double IntensityTolerance { get; set; }
    /// <summary>Tolerance for color</summary>
    public double ColorTolerance { get; set; }
    /// <summary>Binarize the output</summary>
    public bool CreateBinary { get; set; }
    /// <summary>
    /// Seed pixel coordinates in the input image. A seed outside the image makes the primitive
    /// return before writing any output.
    /// </summary>
    public int SeedX { get; set; }
    public int SeedY { get; set; }

    public override bool SupportsInputPixelType(PixelType pixelType) {
      return 
        pixelType == PixelType.Gray8 || 
        pixelType == PixelType.Gray16 ||
        pixelType == PixelType.Gray32Float || 
        pixelType == PixelType.Bgr24 || 
        pixelType == PixelType.Bgr48 ||
        pixelType == PixelType.Bgra32;
    }

    public override void Execute() { 
      using (new ImageDataLock(Input, Output)) {
        ExecuteOnData(Input.Data, Output.Data);
      }
    }


    /// <summary>Execute on data objects</summary>
    public void ExecuteOnData(Image2dData inputData, Image2dData outputData) {
      ProcessingExceptionHelper.VerifySameSize(this, ref inputData, ref outputData);
      DoRegionGrowInternal(inputData, outputData, Criterion, Connectivity, IntensityTolerance, ColorTolerance, CreateBinary, SeedX, SeedY);
    }


    /// <summary>Output debugging message (disabled)</summary>
    private static void DebugMessage(string format, params object[] args) {
    }


    /// <summary>Delegated base</summary>
    private static void DoRegionGrowInternal(
        Image2dData input, 
        Image2dData output,
        GrowCriterion criterion,
        GrowConnectivity connectivity,
        double intensTolerance,
        double colorTolerance,
        bool binaryOutput,
        int seedx, 
        int seedy 
      ) {
      ImageData imageData = new ImageData(input, output);
      if (!imageData.HaveEqualSizeAndPixelType()) { return; }
      // Index 0 is the intensity tolerance and index 1 the colour tolerance. Gray images use only
      // index 0.
      double[] tolerances = { intensTolerance, colorTolerance };
      Grow grower = new Grow(imageData, criterion, connectivity, tolerances);
      Point seed = new Point(seedx, seedy);
      // ComputeRegion returns false only when the seed lies outside the image. In that case
      // MakeOutputImage is skipped.
      if (!grower.ComputeRegion(seed)) { return; }
      grower.MakeOutputImage(imageData, binaryOutput);
    }


    #region Math 

    /// <summary>
    /// This method solves a linear system of equations by Gauss elimination
    /// with maximum pivoting. 
    /// </summary>
    public static bool LinearGaussSolver(double[,] aMat, double[,] xMat, double[,] bMat, double eps) {
      // Solves aMat·xMat = bMat for all right-hand columns at once. aMat is dim×dim; bMat and xMat
      // are dim×numEqns. xMat is written only on the path that returns true. When a pivot falls
      // below eps, the method returns false and xMat keeps its previous contents.
      int dim = aMat.GetLength(0);
      int numEqns = bMat.GetLength(1);
      // Works on copies, so the caller's matrices are never changed. ClusterPlane relies on this,
      // because it keeps adding sums into pointMatrix and rightHand between solves.
      double[,] amat = new double[dim, dim];
      double[,] bmat = new double[dim, numEqns];
      //store free parameters into local arrays to be changed 
      for (int i=0; i<dim; i++) {
        for (int k=0; k<dim; k++) {
          amat[i,k] = aMat[i,k];
        }
        for (int k=0; k<numEqns; k++) {
          bmat[i,k] = bMat[i,k];
        }
      }
      //Gauss elimination with maximum pivoting
      for (int i=0; i<dim; i++) {
        //find maximum pivot
        double maxVal = System.Math.Abs(amat[i,i]);
        // Picks the largest absolute value in column i, from row i down. For example, with column
        // entries 0.5 and -2, the row holding -2 becomes the pivot row.
        int maxInd = i;
        for (int k=i+1; k<dim; k++) {
          double testVal = System.Math.Abs(amat[k,i]);
          if (testVal > maxVal) {
            maxVal = testVal;
            maxInd = k;
          }
        }
        // No usable pivot remains in this column, so the matrix is treated as singular.
        if (maxVal < eps) { return false; } //eps is criterion for singular equations matrix
        //exchange rows in order to get maximum pivot into diagonal element
        if (maxInd != i) {
          // Entries left of column i in both rows are never read again, so the swap starts at
          // column i. The right-hand rows are swapped in full.
          for (int k=i; k<dim; k++) {
            double hval = amat[i,k];
            amat[i,k] = amat[maxInd,k];
            amat[maxInd,k] = hval;
          }
          for (int k=0; k<numEqns; k++) {
            double hval = bmat[i,k];
            bmat[i,k] = bmat[maxInd,k];
            bmat[maxInd,k] = hval;
          }
        }
        for (int k=i+1; k<dim; k++) { 
          // Entries below the diagonal in column i are not set to zero. Later steps only read
          // columns to the right of the diagonal and the diagonal itself.
          double mulFactor = amat[k,i] / amat[i,i]; 
          for (int j=i+1; j<dim; j++) {
            amat[k,j] -= mulFactor * amat[i,j];
          }
          for (int n=0; n<numEqns; n++) {
            bmat[k,n] -= mulFactor * bmat[i,n];
          }
        }
      }
      //backward substitution
      for (int n=0; n<numEqns; n++) {
        // Solves the upper triangle from the last row upward. Example: with amat [[2,1],[0,3]] and
        // b [5,6], x1 = 6/3 = 2, then x0 = (5 − 1·2)/2 = 1.5.
        for (int k=dim-1; k>=0; k--) {
          double val = 0;
          for (int j=k+1; j<dim; j++) {
            val += amat[k,j] * xMat[j,n];
          }
          xMat[k,n] = (bmat[k,n] - val) / amat[k,k];
        }
      }
      return true;
    }

    #endregion //Math


    /// <summary>
    /// The algorithm is delegated to this class
    /// </summary>
    class Grow {

      /// <summary>
      /// The FIFO for the queue of boundary points as far as the search is done
      /// </summary>
      Queue<Point> heap = new Queue<Point>();
      /// <summary>
      /// The same Markers instance is handed to Shell, which records decisions in it, and is later
      /// used to build the output image.
      /// </summary>
      Markers markers;
      Shell shell;


      public Grow(
          ImageData imageData,
          GrowCriterion criterion,
          GrowConnectivity connectivity,
          double[] tolerances
        ) {
        markers = new Markers(imageData.Sizes());
        Values values;
        // Colour images need both tolerances. Every other supported pixel type falls back to
        // ValuesGray with the intensity tolerance only.
        if (imageData.IsColored) {
          values = new ValuesColor(imageData, tolerances);
        } else {
          values = new ValuesGray(imageData, tolerances[0]);
        }
        Cluster cluster;
        // Any criterion other than Mean or Plane is handled as Range.
        switch (criterion) {
          case GrowCriterion.Mean:  { cluster = new ClusterMean(values); break; }
          case GrowCriterion.Plane: { cluster = new ClusterPlane(values); break; }
          default: { cluster = new ClusterRange(values); break; }
        }
        Neighbourhood neighbourhood;
        // Any connectivity other than Connectivity4 gives the 8-neighbourhood.
        switch (connectivity) {
          case GrowConnectivity.Connectivity4: { neighbourhood = new Neighbourhood4(imageData.Sizes()); break; }
          default: { neighbourhood = new Neighbourhood8(imageData.Sizes()); break; }
        }

        // Shell gets this very queue. Points it enqueues in First and Next are the ones
        // ComputeRegion dequeues.
        shell = new Shell(heap, markers, cluster, neighbourhood);
      }


      /// <summary>
      /// Returns false only for a seed outside the image. A pixel is marked when it is enqueued and
      /// marked pixels are never enqueued again, so the loop runs at most width×height times and
      /// ends once the queue is empty.
      /// </summary>
      public bool ComputeRegion(Point seed) {
        //shell.First fills shell and heap
        if (!shell.First(seed)) { return false; }
        while (heap.Count > 0) {
          //heap is consumed in shell.Next
          Point point = heap.Dequeue();
          DebugMessage("dequeued: ({0} {1})", point.X, point.Y);
          shell.Next(point);
        }
        return true;
      }


      public void MakeDeQueueImage(ImageData imageData) {
      }


      public void MakeOutputImage(ImageData imageData, bool binaryOutput) {
        markers.MakeOutputImage(imageData, binaryOutput);
      }

    } //class Grow


    class Shell {

      Queue<Point> heap;
      Markers markers;
      Cluster cluster;
      Neighbourhood neighbourhood;

      public Shell(
          Queue<Point> heap,
          Markers markers,
          Cluster cluster,
          Neighbourhood neighbourhood
        ) {
        this.heap = heap;
        this.cluster = cluster;
        this.markers = markers;
        this.neighbourhood = neighbourhood;
      }


      /// <summary>
      /// The seed is accepted without a test. Its value initialises the cluster's reference: range
      /// value, mean, or first plane sums.
      /// </summary>
      public bool First(Point seed) {
        if (neighbourhood.IsInsideImage(seed.X, seed.Y)) {
          cluster.SeedPoint(seed);
          markers.Accept(seed);
          heap.Enqueue(seed.Clone());
          return true;
        } else return false;
      }


      public void Next(Point point) { 
        bool correct = false;
        // The returned array is reused on every call and ends at its first null entry.
        Point[] points = neighbourhood.GetNeighbours(point);
        for(int i=0; (points[i] != null); i++) {
          var p = points[i];
          // Already-decided pixels are skipped. A denied pixel is never tested again, even after a
          // later mean or plane update would accept it.
          if (markers.IsMarked(p)) continue;
          // Accept may add the pixel to the cluster's sums at once. The criterion itself is
          // recomputed only after all neighbours of this point are tested, so they are all judged
          // against the same mean or plane.
          if (cluster.Accept(p)) { 
            correct = true;
            markers.Accept(p);
            // The clone is needed because p is a shared buffer entry that the next GetNeighbours
            // call overwrites.
            heap.Enqueue(p.Clone());
          } else {
            markers.Deny(p);
          }
        }
        // The criterion is recomputed only when at least one neighbour joined, since the sums are
        // unchanged otherwise.
        if (correct) cluster.UpdateCriterion();
      }

    } //class Shell


    abstract class Neighbourhood {

      protected int imageSizeX;
      protected int imageSizeY;
      /// <summary>
      /// neighbours has nine slots so a null terminator still fits after eight neighbours.
      /// pointsToUse holds eight Point objects that are reused for every call.
      /// </summary>
      protected Point[] neighbours = new Point[9];
      protected Point[] pointsToUse = new Point[8];

      protected Neighbourhood(Point sizes)
        : base() {
        imageSizeX = sizes.X;
        imageSizeY = sizes.Y;
        for (int i=0; i<8; i++) {
          pointsToUse[i] = new Point();
        }
      }

      public bool IsInsideImage(int x, int y) {
        return ((x>=0) && y>=0 && (x<imageSizeX) && (y<imageSizeY));
      }

      /// <summary>
      /// True when x lies in 1..sizeX−2 and y in 1..sizeY−2, where all eight neighbours exist.
      /// Subclasses can then skip per-neighbour bounds checks.
      /// </summary>
      public bool AreAllNeighboursInsideImage(int x, int y) {
        return ((x>=1) && (y>=1) && (x<imageSizeX-1) && (y<imageSizeY-1));
      }

      public abstract Point[] GetNeighbours(Point point);
    }


    class Neighbourhood4 : Neighbourhood {

      public Neighbourhood4(Point sizes)
        : base(sizes) {
      }

      public override Point[] GetNeighbours(Point point) {
        int[] offsetX = new int[4] { +1, 0, -1, 0 };
        int[] offsetY = new int[4] { 0, +1, 0, -1 };
        int x = point.X;
        int y = point.Y;
        int count = 0;
        if (AreAllNeighboursInsideImage(x, y)) {
          for (int i=0; i<4; i++) {
            pointsToUse[i].X = x + offsetX[i];
            pointsToUse[i].Y = y + offsetY[i];
            neighbours[i] = pointsToUse[i];
            count = 4;
          }
        } else {
          // At the border, out-of-image neighbours are dropped and the rest are packed to the
          // front. Example in a 10×10 image: point (0,5) gives (1,5), (0,6) and (0,4), so count is
          // 3 and neighbours[3] is null.
          for (int i=0; i<4; i++) {
            int actX = x + offsetX[i];
            int actY = y + offsetY[i];
            if (IsInsideImage(actX, actY)) {
              pointsToUse[count].X = actX;
              pointsToUse[count].Y = actY;
              neighbours[count] = pointsToUse[count];
              count++;
            }
          }
        }
        // Entries after the null terminator may still hold points from earlier calls. Shell stops
        // at the null and never reads them.
        neighbours[count] = null;
        return neighbours;
      }

    }


    sealed class Neighbourhood8 : Neighbourhood {

      public Neighbourhood8(Point sizes)
        : base(sizes) {
      }

      public override Point[] GetNeighbours(Point point) {
        // The eight offsets go round the point in circular order, starting at (+1, 0).
        int[] offsetX = new int[8] { 1, 1, 0, -1, -1, -1, 0, 1 };
        int[] offsetY = new int[8] { 0, 1, 1, 1, 0, -1, -1, -1 };
        int x = point.X;
        int y = point.Y;
        int count = 0;
        if (AreAllNeighboursInsideImage(x, y)) {
          for (int i=0; i<8; i++) {
            pointsToUse[i].X = x + offsetX[i];
            pointsToUse[i].Y = y + offsetY[i];
            neighbours[i] = pointsToUse[i];
            count = 8;
          }
        } else {
          for (int i=0; i<8; i++) {
            int actX = x + offsetX[i];
            int actY = y + offsetY[i];
            if (IsInsideImage(actX, actY)) {
              pointsToUse[count].X = actX;
              pointsToUse[count].Y = actY;
              neighbours[count] = pointsToUse[count];
              count++;
            }
          }
        }
        // With all eight neighbours present, the terminator goes into the ninth slot,
        // neighbours[8].
        neighbours[count] = null;
        return neighbours;
      }

    }


    abstract class Cluster {

      protected Values values;
      /// <summary>
      /// Number of pixels entered into the mean or plane sums, the seed included. The range
      /// criterion leaves it at zero.
      /// </summary>
      protected int pixelCount;

      protected Cluster(Values values)
        : base() {
        this.values = values;
      }

      public abstract void SeedPoint(Point point);

      public abstract bool Accept(Point point);

      public abstract void UpdateCriterion();

    }


    /// <summary>Homogeneity criterion for range</summary>
    sealed class ClusterRange : Cluster {

      public ClusterRange(Values values)
        : base (values) {
      }

      /// <summary>
      /// The reference value is fixed at the seed's value and never updated.
      /// </summary>
      public override void SeedPoint(Point point) {
        values.ReadPixel(point);
        values.SetRange();
      }

      /// <summary>
      /// Every candidate is compared with the seed alone. For a gray seed of 100 with tolerance 10,
      /// values 90 to 110 are accepted however large the region becomes.
      /// </summary>
      public override bool Accept(Point point ) {
        values.ReadPixel(point);
        return values.IsAcceptedFromRange();
      }

      public override void UpdateCriterion() {
      }

    }


    /// <summary>Homogeneity criterion for mean value</summary>
    sealed class ClusterMean : Cluster {

      public ClusterMean(Values values)
        : base (values) {
      }

      /// <summary>
      /// The seed starts the sum with a count of 1, so the first mean equals the seed's value.
      /// </summary>
      public override void SeedPoint(Point point) {
        values.ReadPixel(point);
        values.EnterPointIntoSum();
        pixelCount++;
        values.UpdateMean(pixelCount);
      }

      /// <summary>
      /// An accepted value joins the sum straight away, but the mean changes only in
      /// UpdateCriterion. Example with seed 100 and tolerance 10: neighbours 108 and 95 are both
      /// tested against 100, after which the sum is 303, the count 3 and the mean 101.
      /// </summary>
      public override bool Accept(Point point) {
        values.ReadPixel(point);
        bool hom = values.IsAcceptedFromMean();
        if (hom) {
          values.EnterPointIntoSum();
          pixelCount++;
        }
        return hom;
      }

      public override void UpdateCriterion() {
        values.UpdateMean(pixelCount);
      }

    }


    /// <summary>Homogeneity criterion via least squares fit with plane function</summary>
    sealed class ClusterPlane : Cluster {

      Point seedPoint = new Point();
      /// <summary>
      /// Accumulates the upper triangle of the least-squares normal matrix for v = a + b·x + c·y:
      /// [0,0] holds n, [0,1] Σx, [0,2] Σy, [1,1] Σx², [1,2] Σxy and [2,2] Σy².
      /// </summary>
      double[,] pointMatrix = new double[3, 3];

      public ClusterPlane(Values values)
        : base(values) {
      }

      public override void SeedPoint(Point point) {
        values.ReadPixel(point);
        seedPoint = point.Clone(); 
        EnterPointIntoMatrix(point);
        values.EnterPointIntoRighthand(point);
        pixelCount++;
      }

      public override bool Accept(Point point) {
        values.ReadPixel(point);
        // A plane needs three points. The seed counts as one, so the next two candidates are taken
        // without a test.
        if (pixelCount < 3) { 
          EnterPointIntoCluster(point); 
          return true;
        }
        // The plane is solved on demand. If it is still undefined, the points so far make the
        // matrix singular, for example when they all lie on one line like (4,5), (5,5) and (6,5),
        // and the candidate is accepted anyway.
        if (!values.IsPlaneDefined) { UpdateCriterion(); }
        if (!values.IsPlaneDefined) {
          EnterPointIntoCluster(point);
          return true;
        }
        if (values.IsAcceptedFromPlane(point)) {
          EnterPointIntoCluster(point);
          return true;
        }
        return false;
      }

      public override void UpdateCriterion() {
        // Only the upper triangle is accumulated, so it is mirrored before each solve. The solver
        // copies the matrix, so the sums stay intact for later points.
        MakeSymmetricMatrix3(pointMatrix);
        values.UpdatePlane(pointMatrix);
      }

      private void EnterPointIntoCluster(Point point) {
        EnterPointIntoMatrix(point);
        values.EnterPointIntoRighthand(point);
        pixelCount++;
      }

      private void EnterPointIntoMatrix(Point point) {
        pointMatrix[0, 0] += 1;
        pointMatrix[0, 1] += point.X;
        pointMatrix[0, 2] += point.Y;
        pointMatrix[1, 1] += point.X * point.X;
        pointMatrix[1, 2] += point.X * point.Y;
        pointMatrix[2, 2] += point.Y * point.Y;
      }

      /// <summary>Symmetric matrix completion</summary>
      private void MakeSymmetricMatrix3(double[,] matrix) {
        // Only a 3×3 matrix is accepted; any other shape throws.
        if ((matrix.GetLength(0) != 3) || (matrix.GetLength(1) != 3)) 
          throw new System.Exception();
        for (int i=0; i<3; i++) {
          for (int j=i+1; j<3; j++) {
            matrix[j,i] = matrix[i,j];
          }
        }
      }

    }


    /// <summary> Array of flags to indicate which points in the mask have
    ///  been processed (unvisited:0, refused:1, accepted:2) </summary>
    partial class Markers {

      int xSize;
      int ySize;
      /// <summary>
      /// Indexed [x, y]: 0 means undecided, 1 refused, 2 accepted.
      /// </summary>
      byte[,] markerArray;

      public Markers(Point sizes) { 
        xSize = sizes.X;
        ySize = sizes.Y;
        markerArray = new byte[xSize, ySize];
        for (int i=0; i<xSize; i++) { 
          for (int j=0; j<ySize; j++) {
            markerArray[i,j] = 0;
          }
        }
      }

      public bool IsMarked(Point point) {
        return markerArray[point.X,point.Y] != 0;
      }

      public void Accept(Point point) {
        DebugMessage("accepted: ({0} {1})", point.X, point.Y);
        // Each pixel may be decided only once. Shell checks IsMarked before Accept or Deny, and
        // the seed is marked before any neighbour is tested.
        if (markerArray[point.X,point.Y] != 0) throw new System.ApplicationException();
        markerArray[point.X,point.Y] = 2;
      }

      public void Deny(Point point) {
        DebugMessage("denied  : ({0} {1})", point.X, point.Y);
        if (markerArray[point.X,point.Y] != 0) throw new System.ApplicationException();
        markerArray[point.X,point.Y] = 1;
      }

    } //class Markers


    class DeQueued {
  
      int xSize;
      int ySize;
      int[,] dequeuedArray;

      public DeQueued(Point sizes)
        : base() { 
        xSize = sizes.X;
        ySize = sizes.Y;
        dequeuedArray = new int[xSize, ySize];
        for (int i=0; i<xSize; i++) {
          for (int j=0; j<ySize; j++) {
            dequeuedArray[i,j] = 0;
          }
        }
      }

      public void SetCount(Point point, int count) {
        dequeuedArray[point.X,point.Y] = count;
      }

    } //class DeQueued


    /// <summary>
    /// A mutable reference type, which is why points taken from the reused neighbour buffer are
    /// cloned before being queued.
    /// </summary>
    private sealed class Point {

      public int X { get; set; }
      public int Y { get; set; }

      public Point() { 
        X = 0; Y = 0; 
      }

      public Point(int x, int y) { 
        X = x; Y = y; 
      }
      
      public Point Clone() { 
        return new Point(X, Y); 
      }

    }


    /// <summary>Access to image data</summary>
    abstract class Values {

      protected ImageData imageData;
      protected PixelType pixelType;
      /// <summary>
      /// Singular-matrix threshold handed to LinearGaussSolver for plane fits.
      /// </summary>
      protected double eps = 1e-20;

      /// <summary>
      /// Result of the most recent UpdatePlane. When it is false, planeDef keeps the values of the
      /// last successful solve.
      /// </summary>
      public bool IsPlaneDefined { get; set; }

      protected Values(ImageData imageData) 
        : base() {
        this.imageData = imageData;
        pixelType = imageData.inputImage.PixelType;
      }

      public abstract void ReadPixel(Point point);

      public abstract void SetRange();

      public abstract bool IsAcceptedFromRange();

      public abstract void EnterPointIntoSum();

      public abstract void UpdateMean(long pixelCount);

      public abstract bool IsAcceptedFromMean();

      public abstract void EnterPointIntoRighthand(Point point);

      public abstract void UpdatePlane(double[,] pointMatrix);

      public abstract bool IsAcceptedFromPlane(Point point);

    }


    partial class ValuesGray : Values {

      double readVal;
      double tolerance;
      double rangeVal;
      double meanVal;
      double sumVal;
      /// <summary>
      /// planeDef holds a, b and c of v = a + b·x + c·y in rows 0 to 2 of one column. rightHand
      /// holds Σv, Σv·x and Σv·y.
      /// </summary>
      double[,] planeDef = new double[3, 1];
      double[,] rightHand = new double[3, 1];

      public ValuesGray(ImageData imageData, double tolerance)
        : base(imageData) {
        this.tolerance = tolerance;
      }

      public override void SetRange() {
        rangeVal = readVal;
      }

      public override bool IsAcceptedFromRange() {
        // Inclusive band around the seed. A pixel exactly tolerance away is still accepted.
        return (System.Math.Abs(readVal - rangeVal) <= tolerance);
      }

      public override void EnterPointIntoSum() {
        sumVal += readVal;
      }

      public override void UpdateMean(long pixelCount) {
        // pixelCount is at least 1 here, because the seed is always summed before the first
        // UpdateMean.
        meanVal = sumVal / pixelCount;
      }

      public override bool IsAcceptedFromMean() {
        return (System.Math.Abs(readVal - meanVal) <= tolerance);
      }

      public override void EnterPointIntoRighthand(Point point) {
        rightHand[0,0] += readVal;
        rightHand[1,0] += readVal * point.X;
        rightHand[2,0] += readVal * point.Y;
      }

      public override void UpdatePlane(double[,] pointMatrix) {
        IsPlaneDefined = LinearGaussSolver(pointMatrix, planeDef, rightHand, eps);
      }

      public override bool IsAcceptedFromPlane(Point point) {
        // Accepts when the pixel is within tolerance of the fitted plane's value at its own
        // coordinates.
        return (System.Math.Abs(readVal - ComputeValueOnPlane(point)) <= tolerance);
      }

      private double ComputeValueOnPlane(Point point) {
        return planeDef[0,0] + planeDef[1,0] * point.X + planeDef[2,0] * point.Y;
      }

    }


    sealed partial class ValuesColor : Values {

      double[] readVal = new double[3];
      double[] rangeVal = new double[3];
      double[] meanVal = new double[3];
      /// <summary>
      /// One column per colour channel. All three planes share the same point matrix and are solved
      /// in a single call with three right-hand columns.
      /// </summary>
      double[,] planeDef = new double[3, 3];
      double[] sumVal = new double[3];
      double[,] rightHand = new double[3,3];
      double intensityToleranceSquare;
      double colorToleranceSquare;
      double[] diffColor = new double[3];
      double[] planeColor = new double[3];

      public ValuesColor(ImageData imageData, double[] tolerances)
        : base(imageData) {
        // Only the squares are used, in IsInEllipsoid, so the sign of each tolerance does not
        // matter.
        this.intensityToleranceSquare = tolerances[0] * tolerances[0];
        this.colorToleranceSquare = tolerances[1] * tolerances[1];
      }

      public override void SetRange() {
        for (int i=0; i<3; i++) { rangeVal[i] = readVal[i]; }
      }

      public override bool IsAcceptedFromRange() {
        return IsInEllipsoid(readVal, rangeVal);
      }

      public override void EnterPointIntoSum() {
        for (int i=0; i<3; i++) { sumVal[i] += readVal[i]; }  
      }

      public override void UpdateMean(long pixelCount) {
        double factor = pixelCount;
        for (int i=0; i<3; i++) { meanVal[i] = sumVal[i] / factor; }
      }

      public override bool IsAcceptedFromMean() {
        return IsInEllipsoid(readVal, meanVal);
      }

      public override void EnterPointIntoRighthand(Point point) {
        int x = point.X;
        int y = point.Y;
        for (int k=0; k<3; k++) {
          rightHand[0,k] += readVal[k];
          rightHand[1,k] += readVal[k] * x;
          rightHand[2,k] += readVal[k] * y;
        }
      }

      public override void UpdatePlane(double[,] pointMatrix) {
        IsPlaneDefined = LinearGaussSolver(pointMatrix, planeDef, rightHand, eps);
      }

      public override bool IsAcceptedFromPlane(Point point) {
        ComputeValueOnPlane(point, planeColor);
        return IsInEllipsoid(readVal, planeColor);
      }

      /// <summary>Points with equal difference to referenceColor 
      /// lie on a ellipsoid</summary>
      private bool IsInEllipsoid(double[] actColor, double[] refColor) {
        //compute short names for vector relations
        ColorDifference(actColor, refColor, diffColor);
        // With d = act − ref, the test is equivalent to (d along ref)²/Ti² + (d across ref)²/Tc² ≤
        // 1. Intensity tolerance applies along the reference colour direction and colour tolerance
        // at right angles to it. Example with ref (100,100,100), Ti 10, Tc 5: d = (5,5,5) gives
        // 56.25e6 ≤ 75e6 and is accepted; d = (5,−5,0) gives 150e6 > 75e6 and is refused.
        double rrr = ColorScalarProduct(refColor, refColor);
        double rru = ColorScalarProduct(refColor, diffColor);
        double uuu = ColorScalarProduct(diffColor, diffColor);
        double left = rru * rru * (colorToleranceSquare-intensityToleranceSquare)
          + uuu * rrr * intensityToleranceSquare;
        double right = intensityToleranceSquare * colorToleranceSquare * rrr;
        return (left <= right);
      }

      private void ComputeValueOnPlane(Point point, double[] result) {
        double pointxval = point.X;
        double pointyval = point.Y;
        for (int k=0; k<3; k++) {
          // Evaluates each channel's own plane at the pixel, giving the reference colour that the
          // ellipsoid test uses.
          result[k] = planeDef[0,k] + planeDef[1,k] * pointxval + planeDef[2,k] * pointyval;
        }
      }

      private void ColorDifference(double[] minuend, double[] subtrahend, double[] result) {
        for (int k=0; k<3; k++) {
          result[k] = minuend[k] - subtrahend[k];
        }
      }

      private double ColorScalarProduct(double[] factor1, double[] factor2) {
        double val = 0;
        for (int k=0; k<3; k++) {
          val +=  factor1[k] * factor2[k];
        }
        return val;
      }

    }


    sealed class ImageData {

      public Image2dData inputImage;
      public Image2dData outputImage;

      int imageSizeX;
      int imageSizeY;

      public ImageData(
          Image2dData inputImage,
          Image2dData outputImage
        ) {
        this.inputImage = inputImage;
        this.outputImage = outputImage;
        // The sizes come from the input alone. Neighbourhoods and Markers are built from these
        // dimensions.
        imageSizeX = inputImage.Width;
        imageSizeY = inputImage.Height;
      }

      public bool HaveEqualSizeAndPixelType() {
        return true;
      }

      public Point Sizes() {
        return new Point(imageSizeX, imageSizeY);
      }

      public bool IsScalar {
        get { return (inputImage.PixelType == PixelType.Gray8) ||
            (inputImage.PixelType == PixelType.Gray16) ||
            (inputImage.PixelType == PixelType.Gray32Float); }
      }

      /// <summary>
      /// Decides whether Grow uses ValuesColor. Any other supported pixel type is treated as gray.
      /// </summary>
      public bool IsColored {
        get { return (inputImage.PixelType == PixelType.Bgr24) ||
            (inputImage.PixelType == PixelType.Bgr48) ||
            (inputImage.PixelType == PixelType.Bgra32); }
      }

    }


  }

}
