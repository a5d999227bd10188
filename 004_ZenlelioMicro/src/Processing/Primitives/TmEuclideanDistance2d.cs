/*
 * Squared distances grow outward from every pixel whose window entry is zero, carried by triples
 * of position, unit step and squared distance, and a square root then turns them into the output
 * pixel type. DistanceHelper scans the input with a rolling three-line window. It marks zero
 * pixels 0 and all others unknown, and seeds triples toward nonzero neighbours. Each pass k then
 * moves every live triple one step, adding k² − (k − 1)² for each coordinate that grows. In tile
 * mode a step that leaves the tile is stored per border direction in a SeamStore, and a later
 * recursive pass injects it into the neighbouring tile at its recorded pass before the results are
 * merged. All Vect and Triple objects come from one TinyMarket pool that everything on this
 * instance shares.
 */
using System;
using System.Collections.Generic;
using CyriTix.Primitives;
using CyriTix;

namespace Zenlelio.Micro.Processing.Primitives
{
/** Calculate the euclidean distance transform with exact distances via raster scan
 *  (only the two-dimensional case implemented). This primitive can be made to
 *  execute in tiled mode. (TM = tile mode).
 *  For the tiled execution the following steps are provided:
 *  - ComputeTileDistanceIndependent
 *  - ComputeTileDistanceRecursive 
 *  - ComputeTileSquareRoot
 * */
internal partial class TmEuclideanDistance2d : ImageProcessingPrimitive2d1In1Out
{
      /** eight directions in a plane */
      internal const int NumberOfDirections = 8;
      /// <summary>
      /// The same pool instance is handed to SeamInject and to every TripleLists built here, so
      /// objects sold back during one pass are reused by the next.
      /// </summary>
      private TinyMarket market = new TinyMarket();
      /// <summary>
      /// The values E = 0 through SE = 7 index SeamStore's direction lists, so their order must
      /// match NumberOfDirections and the seamDirectionsCoded table. NONE marks a position that is
      /// not exactly one step outside a tile.
      /// </summary>
      internal enum SeamDirection
      {
         E = 0, NE, N, NW, W, SW, S, SE, NONE
      };

      /** Set up an empty instance for execution
       *  */
      public TmEuclideanDistance2d()
        : base()
      {
      }
      /** Constructor
       *  @param input input image
       *  @param output destination image
       */
      public TmEuclideanDistance2d(Image2d input, Image2d output)
         : base(input,output)
      {
      }

      /// <summary>
      /// Holds the data lock on input and output for the whole computation, then runs the same path
      /// as ExecuteOnData.
      /// </summary>
      public override void Execute()
      {
         using (ImageDataLock locked = new ImageDataLock(Input, Output))
         {
            ExecuteOnData(Input.Data, Output.Data);
         }           
      }

      /** Perform the computation
       *  @param inpData input image
       *  @param outData destination image
       *  */
      public void ExecuteOnData(Image2dData inpData, Image2dData outData)
      {
         // Distances are always built in a Float32 image first, because DoSquareRoot rejects any
         // other input type. For Gray8 or Gray16 outputs, a temporary Float32 image of the input
         // size holds them.
         if (outData.PixelType != PixelType.Gray32Float)
         {
            // this is the preferred way, results are integers only 

            Image2d intermediateImage = new Image2d(inpData.Width, inpData.Height, PixelType.Gray32Float);

            // The temporary image needs its own lock before its Data can be used by the two steps
            // below.
            using (ImageDataLock locked = new ImageDataLock(intermediateImage))
            {
               // With produceSeam false the outer rows of the window read 0, so no start triple
               // points out of the image. Steps that still leave the image are dropped, because no
               // seam exists.
               DoDistanceIndependent(inpData, intermediateImage.Data, false);
               DoSquareRoot(intermediateImage.Data, outData);
            }
         }
         else
         {
            // acceptable, most accurate too, but maybe slower
            // because it is based on floats (memory size)

            DoDistanceIndependent(inpData, outData, false);
            // Square root in place: the Float32 output holds squared distances until this call
            // overwrites them.
            DoSquareRoot(outData, outData);
         }
      }



      /** Determine the allowed pixel types (in base class)
       *  */
      public override bool SupportsInputPixelType(PixelType pixelType)
      {
         // Only these three types are accepted, and DoSquareRoot accepts the same three as
         // outputs.
         return pixelType == PixelType.Gray8 || pixelType == PixelType.Gray16 || pixelType == PixelType.Gray32Float;
      }

      /** Determines how much border is to be fetched across the
       *  boundaries to adjacent tiles
       *  */
      public override Image2dBorder GetBorder2d()
      {
         // No overlap between tiles is fetched. Distance information that crosses a tile edge
         // travels through SeamStore elements instead.
         int reqWidth = 0;
         return new Image2dBorder(reqWidth, BorderMode.None);
      }

      /** calculate the distance transfrom for one tile
       *  */
      internal SeamStore ComputeTileDistanceIndependent(Image2d inputTile, Image2d distanceTile)
      {
         using (ImageDataLock locked = new ImageDataLock(inputTile, distanceTile))
         {
            // produceSeam true makes the rows above and below the tile count as nonzero, so zero
            // pixels on those edges also send triples outward. Those triples end up in the
            // returned store.
            return DoDistanceIndependent(inputTile.Data, distanceTile.Data, true);
         }
      }

      /** apply the recursive propagation to one tile
       *  */
      internal SeamStore ComputeTileDistanceRecursive(Image2d inputDistanceTile, Image2d outputDistanceTile, List<SeamStore.Element>[][] rawSeparatedNorms)
      {
         // rawSeparatedNorms is read as [norm − 1][seam list]. SeamInject keeps a read cursor per
         // list, so one instance serves exactly one recursive pass.
         SeamInject inputSeams = new SeamInject(rawSeparatedNorms, this.market);
         SeamStore outputSeamStore;

         using (ImageDataLock locked = new ImageDataLock(inputDistanceTile, outputDistanceTile))
         {
            // The recursive pass never reads inputDistanceTile. The tile's own independent
            // distances meet the seam-driven ones only in DoMinimumDistance, which is called after
            // it.
            outputSeamStore = this.DoDistanceRecursive(inputSeams, outputDistanceTile.Data);
            DoMinimumDistance(inputDistanceTile.Data, outputDistanceTile.Data);
         }

         // Holds the steps that left this tile during the recursive pass, ready for the next
         // neighbouring tile.
         return outputSeamStore;
      }

      /** compute the square root of the distance function for one tile
       * */
      internal void ComputeTileSquareRoot(Image2d distanceTile, Image2d outputTile)
      {
         using (ImageDataLock locked = new ImageDataLock(distanceTile, outputTile))
         {
            // distanceTile must be Float32, or ImageProcessingInputException is thrown. The type
            // of outputTile selects the conversion.
            DoSquareRoot(distanceTile.Data, outputTile.Data);
         }
      }

      /// <summary>
      /// First stage of both the whole-image path and the tile path: it seeds start triples from
      /// the input and propagates them over outputImage. It returns a SeamStore only when
      /// produceSeam is true, otherwise null.
      /// </summary>
      private SeamStore DoDistanceIndependent(Image2dData inputImage, Image2dData outputImage, bool produceSeam)
      {
         DistanceHelper distanceHelper = new DistanceHelper(inputImage, outputImage);
         // The clear value fills the window rows outside the image. A value of 1 makes them
         // nonzero neighbours, so edge zero pixels send triples outward into the seam, while 0
         // keeps every start triple inside.
         distanceHelper.ClearValue = produceSeam ? 1 : 0;
         // Besides seeding triples, StartPoints writes the starting distance of every pixel: 0 for
         // sources and the unknown marker for all others.
         TripleLists inputlists = distanceHelper.StartPoints(this.market);
         // The seam's tile size is the input size. SeamStore uses it to recognise positions at −1,
         // width or height.
         Seam outputSeam = produceSeam ? new Seam(this.market.BuyVect(inputImage.Width, inputImage.Height)) : null;
         this.IteratePropagationIndependent(inputlists, outputSeam, distanceHelper);
         if (outputSeam != null)
         {
            return outputSeam.SeamStore;
         }
         return null;
      }

      /// <summary>
      /// Second stage for one tile. No input image is scanned, so the only seeds are seam elements,
      /// injected at the pass they recorded.
      /// </summary>
      private SeamStore DoDistanceRecursive(SeamInject inputSeams, Image2dData outputImage)
      {
         DistanceHelper distanceHelper = new DistanceHelper(outputImage);
         // The sizes of the output tile bound the valid pixels and give the seam its
         // classification bounds.
         Vect tilesizes = distanceHelper.Sizes();
         distanceHelper.SetInfinityAll();
         Seam outputSeam = new Seam(tilesizes);
         IteratePropagationRecursive(inputSeams, outputSeam, distanceHelper);
         return outputSeam.SeamStore;
      }

      /* wizardry of propagation of independent input starting triples 
       * in raster order while saving triples that are outside image 
       * borders in seam that can be used in recursive distance 
       * computation of neighboring image areas
       * */
      private void IteratePropagationIndependent(TripleLists inputlists, Seam outputSeam, DistanceHelper distanceHelper)
      {
         // iter is the current ring of the wavefront: every pass moves all live triples one step,
         // and the increment for that step depends on iter.
         int iter = 0;

         // Ends when the axis list (slot 1) and the diagonal list (slot 2) are both empty, that
         // is, when the last pass improved no pixel.
         while (!inputlists.AreTripleListsEmpty)
         {
            ++iter;
            // In the norm 1 pass, axis triples and diagonal triples both take axis steps, because
            // NewDeltas splits a diagonal into its two axis parts. In the norm 2 pass, only
            // diagonal triples take a diagonal step.
            for (int norm = 1; norm <= 2; ++norm)
            {
               List<Triple> newlist = new List<Triple>();
               for (int i = norm; i <= 2; ++i)
               {
                  Propagate(inputlists[i], newlist, outputSeam, distanceHelper, iter, norm);
               }
               // Only the list just consumed is replaced. Slot 2 still holds the previous pass's
               // diagonal triples when the norm 1 pass reads it, so they feed both passes.
               inputlists[norm] = newlist; // garbage my oldlist and newlist itself
            }
         }
      }

      /* wizardry of propagation of both independent input starting triples as well as
       * input triples from a seam that was saved at a tile boundary in the distance
       * computation at the tile of the adjacent tiling region
       * */
      private void IteratePropagationRecursive(SeamInject inputSeams, Seam outputSeam, DistanceHelper distanceHelper)
      {
         // Starts at the lowest pass any seam list is waiting for, because elements were saved
         // with iter + 1 of the tile that produced them. With no entries at all this is
         // int.MaxValue, but the loop then never runs.
         int currentIteration = inputSeams.MinimumIteration();
         TripleLists inputTriples = new TripleLists(this.market);
         TripleLists seamTriples = new TripleLists(this.market);
         // Keeps going while seams still hold later passes, even with no live triple. Gaps between
         // injected passes are therefore stepped over one pass at a time.
         while (!inputTriples.AreTripleListsEmpty || !inputSeams.AreEmpty())
         {
            seamTriples = inputSeams.FetchTriplesForIteration(currentIteration, distanceHelper);
            // Injected triples go in front of the survivors of the previous pass, and they
            // propagate with the same pass number and norms.
            inputTriples.PrependWithSeams(seamTriples);

            for (int subIteration = 1; subIteration <= 2; ++subIteration)
            {
               List<Triple> newlist = new List<Triple>();
               for (int i = subIteration; i <= 2; ++i)
               {
                  Propagate(inputTriples[i], newlist, outputSeam, distanceHelper, currentIteration, subIteration);
               }
               // The consumed list's Triples and their Vects go back to the pool. The new list
               // already holds its own copies of every position and step.
               this.market.SellTriple(inputTriples[subIteration]);
               inputTriples[subIteration] = newlist; // garbage \localList and \newlist itself
            }
            // The next pass uses the next ring's increments and fetches the seam elements saved
            // for that ring.
            ++currentIteration;
         }
      }

      /* Take all triples of one list (iteration count and modulus measure in 
       * !distance! not in length is determined by from and parameters), checking whether
       * they lay entirely within the image borders and create new triples within
       * the result list in the case. If new triples lay outside the image borders in
       * the case, save them in seam for saving the propagation information per direction
       * at the tiling borders until the next image tile involved in the computation does
       * need this information.
       * */
      private void Propagate(List<Triple> oldlist, List<Triple> newlist, Seam outSeam, DistanceHelper distanceHelper, int iter, int norm)
      {
         // Valid pixels lie in [0, size) on each axis; any step landing outside that range is a
         // seam candidate.
         Vect sizes = distanceHelper.Sizes();
         // An axis step raises one coordinate from iter − 1 to iter, adding 2·iter − 1 to the
         // squared distance, and a diagonal step raises both coordinates, adding twice that.
         // Example: on iter 3, norm 1 adds 5 (4 → 9) and norm 2 adds 10 (8 → 18).
         uint delta = (uint)((2 * iter - 1) * norm); // cast is safe

         // Scratch objects are reused for every triple of the list. They are only ever copied into
         // new triples, because the next step overwrites them.
         Vect[] newDeltas = new Vect[3];
         for (int i = 0; i < 3; ++i)
         {
            newDeltas[i] = this.market.BuyVect(0, 0);
         }
         Vect position = this.market.BuyVect(0, 0);
         foreach (Triple actTriple in oldlist)
         {
            uint oldSquare = actTriple.DistanceSquare;
            uint newSquare = oldSquare + delta;
            // Unsigned addition wraps on overflow, and a wrapped sum would look like a short
            // distance. Clamping it to UInt32.MaxValue means it never beats a stored value in the
            // test below.
            if (newSquare < oldSquare)
            {
               newSquare = UInt32.MaxValue; // overflow of unsigned int (!)
            }
            // n is between 0 and 2: for norm 1, the axis parts of the step; for norm 2, the step
            // itself if it is diagonal.
            int n = actTriple.NewDeltas(norm, ref newDeltas);
            for (int i = 0; i < n; ++i)
            {
               Vect delt = newDeltas[i];
               actTriple.AddDelta(delt, ref position);
               // Steps are at most one pixel in each coordinate, so an outside position is always
               // exactly one pixel beyond an edge or corner. SeamStore's direction table relies on
               // this.
               if (position.X < 0 || position.Y < 0 || position.X >= sizes.X || position.Y >= sizes.Y)
               {
                  // position lays outside the image; it must be saved in seams
                  // for the recursive propagation of the adjacent tile

                  if (outSeam != null)
                  {
                     // newSquare is already the distance at the outside pixel. iter + 1 is the
                     // ring on which the neighbouring tile resumes stepping from there.
                     outSeam.SaveSeamPoint(position, delt, newSquare, iter + 1, norm);
                  }
               }
               else
               {
                  // position lays within the image; the original triple is taken to build a new one
                  // for the next iteration

                  if (newSquare < distanceHelper.Get(position.X, position.Y))
                  {
                     // this position is prior unknown or may be updated to a smaller distance

                     distanceHelper.Set(position.X, position.Y, newSquare);
                     // Position and step are copied from the pool because both scratch Vects are
                     // overwritten for the next delta. Only a strictly smaller distance creates a
                     // triple, so a pixel reached again at equal cost is not expanded twice.
                     newlist.Add(this.market.BuyTriple(this.market.BuyVect(position), this.market.BuyVect(delt), newSquare));

                  }    // if smaller distance
               }   // if position within image boundaries
            }   // for all deltas
         }   // for all triples of one event list cell
      }

      private void DoSquareRoot(Image2dData inputImage, Image2dData outputImage)
      {
         // Squared distances only ever live in Float32 images here, so any other input type is
         // rejected.
         if (inputImage.PixelType != PixelType.Gray32Float)
         {
            throw new Zenlelio.Micro.Processing.ImageProcessingInputException();
         }
         // The output type picks the conversion. Anything other than Gray8, Gray16 or Float32
         // raises ImageProcessingOutputException.
         switch (outputImage.PixelType)
         {
            case PixelType.Gray8:
               this.DoSquareRootToGray8(inputImage, outputImage);
               break;
            case PixelType.Gray16:
               this.DoSquareRootToGray16(inputImage, outputImage);
               break;
            case PixelType.Gray32Float:
               this.DoSquareRootToFloat32(inputImage, outputImage);
               break;
            default:
               throw new Zenlelio.Micro.Processing.ImageProcessingOutputException();
         }
      }

      /** one tile operation saves some border values until the adjacent
       *  tile operates and takes these values
       *  */
      internal class SeamStore
      {
         /// <summary>
         /// The sizes are those of the tile whose outside positions are classified, not of the
         /// neighbour.
         /// </summary>
         public SeamStore(int tileSizeX, int tileSizeY)
         {
            this.tileSizeX = tileSizeX;
            this.tileSizeY = tileSizeY;
            for (int i = 0; i < NumberOfDirections; ++i)
            {
               storedDirections[i] = new List<Element>();
            }
         }
         public void Add(Element element)
         {
            // GetSeamDirection throws for NONE, so the index here is always between 0 and 7.
            int direction = (int)GetSeamDirection(element); // cast is safe
            // Within each direction, elements keep the order in which they were added. A reader
            // that consumes them pass by pass relies on that order.
            storedDirections[direction].Add(element);
         }


         /// <summary>
         /// Returns the live list, not a copy; changing it changes the store.
         /// </summary>
         public List<Element> FetchSeamForDirection(int direction)
         {
            return storedDirections[direction];
         }

         public void Print()
         {
         }

         public void Print1()
         {
            for (int i = 0; i < NumberOfDirections; ++i)
            {
               Console.WriteLine("Direction {0} ------------------------------", i);
               List<Element> list = storedDirections[i];
               foreach (Element element in list)
               {
                  element.Print();
               }
            }
         }

         public bool IsDirectionEmpty(int direction)
         {
            return storedDirections[direction].Count == 0;
         }

         /// <summary>
         /// Each coordinate is tested for being exactly one step outside the tile. Positions inside
         /// the tile, or further out, map to NONE and raise ImageProcessingException.
         /// </summary>
         private SeamDirection GetSeamDirection(Element element)
         {
            int posX = element.PositionX;
            int posY = element.PositionY;
            int codeX = posX == -1 ? 1 : 0;
            int codeX1 = posX == this.tileSizeX ? 1 : 0;
            int codeY = posY == -1 ? 1 : 0;
            int codeY1 = posY == this.tileSizeY ? 1 : 0;
            // The bits are x == −1 → 1, x == width → 2, y == −1 → 4, y == height → 8. Example: in
            // a 100×50 tile, (100, −1) gives 2 + 4 = 6, which is NE, and (−1, 20) gives 1, which
            // is W.
            int index = codeX + (2 * codeX1) + (4 * codeY) + (8 * codeY1);
            SeamDirection direction = seamDirectionsCoded[index];
            if (direction == SeamDirection.NONE)
            {
               throw new ImageProcessingException();
            }
            return direction;
         }

         /* Adjust single dimension position values to direction indexes */
         static SeamDirection[] seamDirectionsCoded = new SeamDirection[]
         {
            // for input position y within the tile
            SeamDirection.NONE, SeamDirection.W,  SeamDirection.E,     SeamDirection.NONE,
            // for input position y == -1, then y == height of tile
            SeamDirection.N,    SeamDirection.NW, SeamDirection.NE,    SeamDirection.NONE,
            SeamDirection.S,    SeamDirection.SW, SeamDirection.SE,    SeamDirection.NONE,
            SeamDirection.NONE, SeamDirection.NONE, SeamDirection.NONE, SeamDirection.NONE
         };

         int tileSizeX;
         int tileSizeY;
         /// <summary>
         /// One list per direction value. The constructor creates them all, so none is null.
         /// </summary>
         private List<Element>[] storedDirections = new List<Element>[NumberOfDirections];

         /// <summary>
         /// One step that left a tile: the outside position in the producing tile's coordinates,
         /// the unit step, the squared distance at that position, the pass on which to resume and
         /// the norm (1 for axis, 2 for diagonal).
         /// </summary>
         public class Element
         {
            public Element(int positionX, int positionY, int deltaX, int deltaY, uint distanceSquare, int iter, int norm)
            {
               this.PositionX = positionX;
               this.PositionY = positionY;
               this.DeltaX = deltaX;
               this.DeltaY = deltaY;
               this.DistanceSquare = distanceSquare;
               this.Iter = iter;
               this.Norm = norm;
            }

            public int PositionX
            {
               get;
               set;
            }

            public int PositionY
            {
               get;
               set;
            }

            public int DeltaX
            {
               get;
               set;
            }

            public int DeltaY
            {
               get;
               set;
            }

            public uint DistanceSquare
            {
               get;
               set;
            }

            public int Iter
            {
               get;
               set;
            }

            public int Norm
            {
               get;
               set;
            }

            public void Print()
            {
            }

            public void Print1()
            {
               Console.WriteLine("Pos {0},{1}  Dist {2}  Iter {3}  Norm {4}  Delta {5},{6}", PositionX, PositionY, DistanceSquare, Iter, Norm, DeltaX, DeltaY);
            }
         }
      }

      /** a class that mediates seam store data back to the primitive 
       *
       *  */
      private class SeamInject
      {
         /// <summary>
         /// Number of seam lists scanned per norm. rawSeparatedNorms must supply at least this many
         /// per norm, though any entry may be null.
         /// </summary>
         const int NumberOfSeams = 6;

         private List<SeamStore.Element>[][] rawSeparatedNorms;
         /// <summary>
         /// Read cursor per [norm − 1][seam list]: the index of the first element not yet consumed.
         /// All cursors start at zero.
         /// </summary>
         private int[][] rawIndices;
         private TinyMarket market;

         public SeamInject(List<SeamStore.Element>[][] rawSeparatedNorms, TinyMarket market)
         {
            this.rawSeparatedNorms = rawSeparatedNorms;
            this.market = market;
            this.rawIndices = new int[2][];
            for (int m = 0; m < 2; ++m)
            {
               rawIndices[m] = new int[NumberOfSeams];
            }
         }

         /// <summary>
         /// For pass iter, takes the leading run of elements with that Iter from each list,
         /// starting at its cursor. Elements that improve the stored distance become triples in
         /// slot 1 or 2 by norm. Positions are used directly as pixel coordinates here, so they
         /// must already be in this tile's frame.
         /// </summary>
         public TripleLists FetchTriplesForIteration(int iter, DistanceHelper distanceHelper)
         {
            TripleLists newlists = new TripleLists(this.market);

            Vect position = this.market.BuyVect(0, 0);
            for (int norm = 0; norm < 2; ++norm)   // index is norm - 1
            {
               List<Triple> newlist = new List<Triple>();
               for (int currDirection = 0; currDirection < NumberOfSeams; ++currDirection)
               {
                  List<SeamStore.Element> seamStoreList = this.rawSeparatedNorms[norm][currDirection];
                  if (seamStoreList == null || seamStoreList.Count == 0)
                  {
                     continue;
                  }
                  int storeLen = seamStoreList.Count;
                  int index = this.rawIndices[norm][currDirection];
                  bool breakLoop = false;
                  // The run ends at the first element of another pass. Each list must therefore
                  // hold its Iter values in ascending order, which is the order Propagate produces
                  // them in, pass by pass.
                  while (!breakLoop && index < storeLen)
                  {
                     SeamStore.Element element = seamStoreList[index];
                     if (element.Iter == iter)
                     {
                        position.Set(element.PositionX, element.PositionY);
                        // An element that does not beat the stored distance is still consumed, but
                        // it creates no triple.
                        if (element.DistanceSquare < distanceHelper.Get(position))
                        {
                           distanceHelper.Set(position, element.DistanceSquare);
                           newlist.Add(this.market.BuyTriple(this.market.BuyVect(position), this.market.BuyVect(element.DeltaX, element.DeltaY), element.DistanceSquare));
                        }
                        ++index;
                     }
                     else
                     {
                        // The cursor is saved at the first element of a later pass, and the next
                        // call resumes there.
                        rawIndices[norm][currDirection] = index;
                        breakLoop = true;
                     }
                  }
                  // A list read to its end also records its cursor, which AreEmpty compares with
                  // Count.
                  if (index == storeLen)
                  {
                     rawIndices[norm][currDirection] = index;
                  }
               }
               newlists[norm + 1] = newlist;
            }
            // Only the scratch position goes back to the pool; every triple holds its own copies.
            this.market.SellVect(position);
            return newlists;
         }


         /// <summary>
         /// Called once, before any fetch, while every cursor is 0. It returns the smallest first
         /// Iter over all non-empty lists, or int.MaxValue when all are null or empty.
         /// </summary>
         public int MinimumIteration()
         {
            int minimum = int.MaxValue;
            for (int norm = 0; norm < 2; ++norm)
            {
               for (int direction = 0; direction < NumberOfSeams; ++direction)
               {
                  List<SeamStore.Element> seamStoreList = this.rawSeparatedNorms[norm][direction];
                  if (seamStoreList != null && seamStoreList.Count != 0)
                  {
                     minimum = Math.Min(minimum, seamStoreList[rawIndices[norm][direction]].Iter);
                  }
               }
            }
            return minimum;
         }

         /// <summary>
         /// True when every list is null, empty or read to its end.
         /// </summary>
         public bool AreEmpty()
         {
            for (int norm = 0; norm < 2; ++norm)
            {
               for (int direction = 0; direction < NumberOfSeams; ++direction)
               {
                  List<SeamStore.Element> seamStoreList = this.rawSeparatedNorms[norm][direction];
                  if (seamStoreList != null && seamStoreList.Count != 0 && this.rawIndices[norm][direction] < seamStoreList.Count)
                  {
                     return false;
                  }
               }
            }
            return true;
         }

      }

      /// <summary>
      /// A live wavefront point: its pixel position, the unit step that reached it and its squared
      /// distance. The Vects are held by reference, not copied.
      /// </summary>
      private class Triple
      {
         internal Triple(Vect position, Vect delta, uint distanceSquare)
         {
            Set(position, delta, distanceSquare);
         }


         internal void Set(Vect position, Vect delta, uint distanceSquare)
         {
            this.position = position;
            this.delta = delta;
            this.distanceSquare = distanceSquare;
         }

         internal uint DistanceSquare
         {
            get
            {
               return distanceSquare;
            }
            set
            {
               distanceSquare = value;
            }
         }

         internal Vect Position
         {
            get
            {
               return position;
            }
            set
            {
               position = value;
            }
         }

         internal Vect Delta
         {
            get
            {
               return delta;
            }
            set
            {
               delta = value;
            }
         }

         internal void AddDelta(Vect delta, ref Vect newPosition)
         {
            // Writes into the caller's scratch Vect instead of allocating; the triple's own
            // position stays unchanged.
            newPosition.X = this.position.X + delta.X;
            newPosition.Y = this.position.Y + delta.Y;
         }

         /// <summary>
         /// Example: step (1, −1) gives (1, 0) and (0, −1) for norm 1, and (1, −1) itself for norm
         /// 2. Step (0, 1) gives (0, 1) for norm 1 and nothing for norm 2. newDeltas needs room for
         /// two entries.
         /// </summary>
         internal int NewDeltas(int norm, ref Vect[] newDeltas)
         {
            int i = 0;
            if (norm == 1)
            {
               if (this.delta.X != 0)
               {
                  newDeltas[i++].Set(this.delta.X, 0);
               }
               if (this.delta.Y != 0)
               {
                  newDeltas[i++].Set(0, this.delta.Y);
               }
            }
            else
            {
               if (this.delta.X != 0 && this.delta.Y != 0)
               {
                  newDeltas[i++].Set(this.delta.X, this.delta.Y);
               }
            }
            return i;
         }


        private Vect position;
         private Vect delta;
         private uint distanceSquare;
      }

      /// <summary>
      /// Triple lists indexed directly by norm: slot 1 holds axis-step triples, slot 2 diagonal
      /// ones, and slot 0 is unused.
      /// </summary>
      private class TripleLists
      {
         public TripleLists(TinyMarket market)
         {
            this.tripleLists[0] = null;
            this.tripleLists[1] = new List<Triple>();
            this.tripleLists[2] = new List<Triple>();
            this.market = market;
         }

         public bool AreTripleListsEmpty
         {
            get
            {
               return this.tripleLists[1].Count == 0 && this.tripleLists[2].Count == 0;
            }
         }

         public List<Triple> this[int index]
         {
            get
            {
               return this.tripleLists[index];
            }
            set
            {
               this.tripleLists[index] = value;
            }
         }

         /// <summary>
         /// The code's bits stand for nonzero neighbours: 1 right, 2 left, 4 next line (y + 1), 8
         /// previous line (y − 1). A single neighbour, or two opposite ones, gets axis triples. Two
         /// neighbours meeting at a corner get one diagonal triple, whose axis parts reach both;
         /// three or four neighbours get diagonals. Example: code 5 (right and next line) adds one
         /// norm 2 triple with step (1, 1). All triples start at distance 0 and share one position
         /// Vect. Returns the count added, and 0 for codes outside 1 to 15.
         /// </summary>
         public int AddNewTriples(int neighbourcode, int x, int y)
         {
            Vect position = this.market.BuyVect(x, y);
            int sw = neighbourcode;
            switch (sw)
            {
               case 1:
                  this.AddOneTriple(1, 1, 0, position);
                  return 1;
               case 2:
                  this.AddOneTriple(1, -1, 0, position);
                  return 1;
               case 3:
                  this.AddOneTriple(1, -1, 0, position);
                  this.AddOneTriple(1, 1, 0, position);
                  return 2;
               case 4:
                  this.AddOneTriple(1, 0, 1, position);
                  return 1;
               case 5:
                  this.AddOneTriple(2, 1, 1, position);
                  return 1;
               case 6:
                  this.AddOneTriple(2, -1, 1, position);
                  return 1;
               case 7:
                  this.AddOneTriple(2, -1, 1, position);
                  this.AddOneTriple(2, 1, 1, position);
                  return 2;
               case 8:
                  this.AddOneTriple(1, 0, -1, position);
                  return 1;
               case 9:
                  this.AddOneTriple(2, 1, -1, position);
                  return 1;
               case 10:
                  this.AddOneTriple(2, -1, -1, position);
                  return 1;
               case 11:
                  this.AddOneTriple(2, -1, -1, position);
                  this.AddOneTriple(2, 1, -1, position);
                  return 2;
               case 12:
                  this.AddOneTriple(1, 0, -1, position);
                  this.AddOneTriple(1, 0, 1, position);
                  return 2;
               case 13:
                  this.AddOneTriple(2, 1, -1, position);
                  this.AddOneTriple(2, 1, 1, position);
                  return 2;
               case 14:
                  this.AddOneTriple(2, -1, -1, position);
                  this.AddOneTriple(2, -1, 1, position);
                  return 2;
               case 15:
                  this.AddOneTriple(2, -1, -1, position);
                  this.AddOneTriple(2, -1, 1, position);
                  this.AddOneTriple(2, 1, -1, position);
                  this.AddOneTriple(2, 1, 1, position);
                  return 4;
            }
            return 0;
         }

         public void PrependWithSeams(TripleLists seams)
         {
            // Seam triples go first in each list, so they are propagated before the carried-over
            // triples of the same pass. Both lists are copied into new lists.
            this[1] = Prepend(seams[1], this[1]);
            this[2] = Prepend(seams[2], this[2]);
         }

         void AddOneTriple(int norm, int deltaX, int deltaY, Vect position)
         {
            // Distance 0: the source pixel itself, which StartPoints has already set to zero.
            this[norm].Add(this.market.BuyTriple(position, this.market.BuyVect(deltaX, deltaY), 0));
         }

         List<Triple> Prepend(List<Triple> seam, List<Triple> input)
         {
            List<Triple> result = new List<Triple>(seam);
            result.AddRange(input);

            return result;
         }

         /// <summary>
         /// Length 3, so norms 1 and 2 index the lists directly.
         /// </summary>
         List<Triple>[] tripleLists = new List<Triple>[3];
         TinyMarket market;
      }

      private partial class DistanceHelper
      {
         /// <summary>
         /// Distance-only helper for the recursive pass. It has no input image and no three-line
         /// window, so only the accessors and Sizes apply.
         /// </summary>
         public DistanceHelper(Image2dData distanceImage)
         {
            this.distanceImage = distanceImage;
            this.sizes = new Vect(distanceImage.Width, distanceImage.Height);
         }

         public DistanceHelper(Image2dData inputImage, Image2dData distanceImage)
         {
            this.inputImage = inputImage;
            this.distanceImage = distanceImage;
            this.sizes = new Vect(distanceImage.Width, distanceImage.Height);
            // Window rows are width + 2 long, with one pad column on each side. Pixel x sits at
            // index x + 1, and its neighbours at x and x + 2 are always inside the array.
            this.esizesX = this.sizes.X + 2;
            this.threeLines = new int[3][];
            for (int i = 0; i < 3; ++i)
            {
               this.threeLines[i] = new int[this.esizesX];
            }
         }

         /// <summary>
         /// The value written into window rows that lie outside the image.
         /// </summary>
         public int ClearValue
         {
            get
            {
               return clearValue;
            }
            set
            {
               clearValue = value;
            }
         }

         public Vect Sizes()
         {
            return this.sizes;
         }

         /// <summary>
         /// Rows must be scanned top to bottom, because ThreeLines keeps its window by shifting and
         /// expects line numbers 0, 1, 2 and so on in order. Each zero window entry becomes a
         /// source at distance 0, and each nonzero entry starts as unknown.
         /// </summary>
         public TripleLists StartPoints(TinyMarket market)
         {
            TripleLists tripleLists = new TripleLists(market);
            for (int y = 0; y < this.sizes.Y; ++y)
            {
               int[][] threeLines = ThreeLines(y);
               for (int x = 0; x < this.sizes.X; ++x)
               {
                  int py = x + 1;
                  if (threeLines[1][py] != 0)
                  {
                     // white pixel (background)

                     SetInfinity(x, y);
                  }
                  else
                  {
                     // black pixel - start triples towards each
                     // non-zero neighbour (left, right, up, down)

                     SetZero(x, y);
                     // With window entries of 0 or 1, num1 is 2·left + right and num2 is 2·above +
                     // below, so num3 = 4·num2 + num1. Example: right and below nonzero gives num1
                     // = 1, num2 = 1 and num3 = 5.
                     int num1 = (threeLines[1][py - 1] << 1) + threeLines[1][py + 1];
                     int num2 = (threeLines[0][py] << 1) + threeLines[2][py];
                     int num3 = (num2 << 2) + num1;
                     // A zero pixel whose four neighbours are all zero seeds no triple, because
                     // every neighbour is already a source itself.
                     if (num3 != 0)
                     {
                        tripleLists.AddNewTriples(num3, x, y);
                     }
                  }
               }   // for all tile pixels
            }  // for all tile lines
            return tripleLists;
         }

         /** accessor functions */
         public void Set(Vect position, uint distanceSquare)
         {
            Set(position.X, position.Y, distanceSquare);
         }

         /// <summary>
         /// Returns long, which holds any uint distance, including the unknown marker.
         /// </summary>
         public long Get(Vect position)
         {
            return Get(position.X, position.Y);
         }

         public void SetZero(int x, int y)
         {
            // initial triple value no distance above zero possible
            Set(x, y, 0);
         }

         /// <summary>
         /// uint.MaxValue marks a pixel not yet reached. Any real distance below it replaces it in
         /// Propagate and in FetchTriplesForIteration.
         /// </summary>
         public void SetInfinity(int x, int y)
         {
            // start triple value - distance is always finite
            Set(x, y, uint.MaxValue);
         }

         int[][] ThreeLines(int lineNumber)
         {
            if (lineNumber == 0)
            {
               // special case line number is 0
               // two border lines outside must be cleared (no reading of inputimage there)

               ClearLineOfThree(0);
               FetchLine(1, 0);
               if (this.sizes.Y == 1)
               {
                  ClearLineOfThree(2);
               }
               else
               {
                  FetchLine(2, 1);
               }
            }
            else if (lineNumber == this.sizes.Y - 1)
            {
               // special case line number is last of all lines
               // line underneath must be cleared

               ShiftThreeLines();
               ClearLineOfThree(2);
            }
            else
            {
               // general case - above and underneath lines must be fetched

               ShiftThreeLines();
               FetchLine(2, lineNumber + 1);
            }
            return this.threeLines;
         }

         void ClearLineOfThree(int indexOfThree)
         {
            // Fills the pad columns too, so every neighbour outside the image reads the clear
            // value.
            for (int i = 0; i < this.esizesX; ++i)
            {
               this.threeLines[indexOfThree][i] = this.clearValue;
            }
         }

         void ShiftThreeLines()
         {
            // Rotates the buffers instead of copying them. The old top buffer becomes the new
            // bottom row and is refilled or cleared right after.
            int[] swp = this.threeLines[0];
            this.threeLines[0] = this.threeLines[1];
            this.threeLines[1] = this.threeLines[2];
            this.threeLines[2] = swp;
         }

         Image2dData inputImage;
         Image2dData distanceImage;
         int[][] threeLines;
         Vect sizes;
         int esizesX;
         int clearValue;
      }

      /** structure of propagation control directions */
      private class Seam
      {
         public Seam(Vect tilesize)
         {
            this.seamStore = new SeamStore(tilesize.X, tilesize.Y);
         }

         public SeamStore SeamStore
         {
            get
            {
               return seamStore;
            }
         }

         /// <summary>
         /// Copies the coordinates into a new Element, because position and delta are scratch Vects
         /// the caller keeps overwriting.
         /// </summary>
         public void SaveSeamPoint(Vect position, Vect delta, uint distanceSquare, int iter, int norm)
         {
            SeamStore.Element element = new SeamStore.Element(position.X, position.Y, delta.X, delta.Y, distanceSquare, iter, norm);
            this.seamStore.Add(element);
         }

         public void Print()
         {
         }

         public void Print1()
         {
            this.seamStore.Print();
         }

         SeamStore seamStore;
      }

      /** Represents a 2d-point or a 2d-"delta" direction */
      private class Vect
      {
         public Vect(int x, int y)
         {
            this.X = x;
            this.Y = y;
         }

         public int X
         {
            get;
            set;
         }

         public int Y
         {
            get;
            set;
         }

         /// <summary>
         /// Allocates a new Vect and bypasses the pool.
         /// </summary>
         public static Vect operator +(Vect a, Vect b)
         {
            return new Vect(a.X + b.X, a.Y + b.Y);
         }

         /// <summary>
         /// Lets the pool and the scratch code reuse a Vect in place.
         /// </summary>
         public void Set(int x, int y)
         {
            this.X = x;
            this.Y = y;
         }

         public Vect Clone()
         {
            return new Vect(this.X, this.Y);
         }
      }

      /** pool of reusable Vect and Triple instances
       *  */
      private class TinyMarket
      {
         public TinyMarket()
         {
            this.vectBasket = new Queue<Vect>();
            this.tripleBasket = new Queue<Triple>();
         }

         /// <summary>
         /// Reuses the oldest returned Vect when one is available, otherwise allocates. Either way
         /// the result carries x and y.
         /// </summary>
         public Vect BuyVect(int x, int y)
         {
            if (this.vectBasket.Count == 0)
            {
               return new Vect(x, y);
            }
            Vect vect = this.vectBasket.Dequeue();
            vect.Set(x, y);
            return vect;
         }

         public Vect BuyVect(Vect vect)
         {
            return BuyVect(vect.X, vect.Y);
         }

         public void SellVect(Vect vect)
         {
            this.vectBasket.Enqueue(vect);
         }

         /// <summary>
         /// A reused triple takes the given Vects by reference, so the caller should pass Vects it
         /// owns.
         /// </summary>
         public Triple BuyTriple(Vect position, Vect delta, uint distanceSquare)
         {
            if (this.tripleBasket.Count == 0)
            {
               return new Triple(position, delta, distanceSquare);
            }

            Triple triple = this.tripleBasket.Dequeue();
            triple.Set(position, delta, distanceSquare);
            return triple;
         }

         /// <summary>
         /// Returns each triple together with its position and delta Vects. The list is left
         /// unchanged, so its triples must not be read after this call.
         /// </summary>
         public void SellTriple(List<Triple> tripleList)
         {
            foreach (Triple triple in tripleList)
            {
               SellVect(triple.Position);
               SellVect(triple.Delta);
               this.tripleBasket.Enqueue(triple);
            }
         }

         Queue<Vect> vectBasket;
         Queue<Triple> tripleBasket;
      }
}
}
