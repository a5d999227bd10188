/*
 * Computes a distance map for each 2D slice of the input in three stages and writes it to the
 * output. Execute splits the input into auto-cropped 2D accessors and hands each to
 * Process2DImage. That method cuts the slice into 3000 by 3000 tiles and measures every tile on
 * its own into a shared FL2 intermediate image, keeping the edge seams of each tile. When there is
 * more than one tile, it then sweeps the grid four times (NW, NE, SW, SE), recomputing each tile
 * from the seams of up to three neighbours, and takes square roots into the output only at the
 * end. The tile list, the ordered grid, both seam dictionaries and the progress counters are state
 * shared between these stages, so the stages must run in this order.
 */
namespace Zenlelio.Micro.Processing
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows;
	using CyriTix;
	using CyriTix.Primitives;
	using Zenlelio.Micro.Processing.Components;
	using Zenlelio.Micro.Processing.Primitives;

	/// <summary>
	/// Calculates the euclidean distances of the pixels in the input image.
	/// Since the tiles are computed independently, the sqrt could only be calculated at the end of the process.
	/// </summary>
	internal class EuclideanDistanceExecuter
	{
		#region Private Member Variables

		/// <summary>The seams computed independently for each tile.</summary>
		private readonly Dictionary<Int32Rect, TmEuclideanDistance2d.SeamStore> allSeamsIndependent = new Dictionary<Int32Rect, TmEuclideanDistance2d.SeamStore>();

		/// <summary>The seams computed recursively for each tile.</summary>
		private readonly Dictionary<Int32Rect, TmEuclideanDistance2d.SeamStore> allSeamsRecursive = new Dictionary<Int32Rect, TmEuclideanDistance2d.SeamStore>();

		/// <summary>The name of the function.</summary>
		private readonly string functionName;

		/// <summary>The identity transform</summary>
		private readonly BoundsTransform identityTransform = new BoundsTransform(x => x, ThirdProcessingDimension.None);

		/// <summary>The number of remaining progress ticks.</summary>
		private int progressTicksRemaining;

		/// <summary>The number of total progress ticks.</summary>
		private int progressTicksTotal;

		/// <summary>The tile factory.</summary>
		private Image2dFactory factory;

		/// <summary>The output assembler.</summary>
		private CopyPixelsOutputAssembler outputAssembler;

		/// <summary>The complete tile rectangle that are the input and output tiles.</summary>
		private Int32Rect[] tiles;

		/// <summary>The tiles, ordered by row and column.</summary>
		private Int32Rect[][] orderedTiles;

		/// <summary>The output image.</summary>
		private IImage distances;

		/// <summary>The distance assembler.</summary>
		private CopyPixelsOutputAssembler distanceAssembler;

		#endregion
		#region Constructors and finalizer

		/// <summary>Initializes a new instance of EuclideanDistanceExecuter class.</summary>
		/// <param name="euclideanDistance">The distance function.</param>
		public EuclideanDistanceExecuter(Distance euclideanDistance)
		{
			// The text form of the distance function is kept only to name it in the exceptions
			// raised by the row and column index helpers.
			this.functionName = euclideanDistance.ToString();

			// Input and output come straight from the function; every later coordinate mapping is
			// between their bounds.
			this.Input = euclideanDistance.Input;
			this.Output = euclideanDistance.Output;
		}

		#endregion

		#region Public methods

		/// <summary>Cleans up this instance.</summary>
		public void Cleanup()
		{ 			
			// Everything should be disposed:
			this.factory.Clear();
		}

		/// <summary>Executes this instance.</summary>
		public void Execute()
		{
			// Split the images through the splitting strategy.
			var strategyFactory = SplittingStrategyFactory.Default;
			// The 2D splitting strategy, wrapped with auto-cropping, yields one accessor per 2D
			// slice. Each slice is processed completely (tiling, sweeps, square roots) before the
			// next one starts.
			var strategy = strategyFactory.GetDimensionalitySplittingStrategy2d();
			strategy = strategyFactory.WithAutoCropping(strategy);			
			var imageDimensionalTiles = strategy.Split(this.Input.CreateAccessor());

			// Create output assembler.
			this.outputAssembler = CopyPixelsOutputAssembler.GetOutputAssembler(this.Output.CreateAccessor(this.Output.Bounds));

			// Initialize Image2dFactory.
			this.factory = new Image2dFactory
			{
				PixelComponentExtractor = NonSplittingComponentExtractor.Instance
			};

			// The transform maps tile rectangles given in input-accessor coordinates to output
			// coordinates. The global offset between input and output bounds must be set before
			// any tile is transformed, or tile regions would land in the wrong place.
			this.BoundsTransform = new BoundsTransform(x => x, ThirdProcessingDimension.None);
			this.BoundsTransform.SetGlobalOffset(this.Input.Bounds, this.Output.Bounds);
			
			foreach (var imageAccessor in imageDimensionalTiles)
				this.Process2DImage(imageAccessor);
		}

		#endregion

		#region Protected properties

		/// <summary>Gets or sets the bounds transform.</summary>
		protected BoundsTransform BoundsTransform { get; set; }

		/// <summary>Gets or sets the input.</summary>
		protected IImage Input { get; set; }

		/// <summary>Gets or sets the output.</summary>
		protected IImage Output { get; set; }		

		#endregion

		#region Progress methods 	

		/// <summary>
		/// Returns the percentage of ticks finished for the current slice, from 0 to 100. Example
		/// with four tiles: the total is 25, and with 12 ticks remaining, 13 are done, giving 1300
		/// / 25 = 52. Before the first slice sets a total it returns 0.
		/// </summary>
		public double GetProgress()
		{
			if (this.progressTicksTotal <= 0)
				return 0;

			return (double)(100 * (this.progressTicksTotal - this.progressTicksRemaining)) / (double)this.progressTicksTotal;
		}

		/// <summary>
		/// Resets both counters, so progress starts again for every 2D slice rather than covering
		/// the whole input.
		/// </summary>
		private void SetProgressTicks(int ticksTotal)
		{
			this.progressTicksTotal = ticksTotal;
			this.progressTicksRemaining = ticksTotal;
		}

		/// <summary>
		/// Counts one finished unit of work. The total set in Process2DImage must equal the number
		/// of calls made for a slice, or the percentage will not end at 100.
		/// </summary>
		private void DoProgressTick()
		{
			this.progressTicksRemaining--;
		}

		#endregion

		#region ComputeIndependentDistance methods 	

		/// <summary>
		/// First stage: every tile is measured without knowledge of its neighbours, one tick per
		/// tile. The sweeps read the independent seams of neighbouring tiles, so this stage must
		/// finish for all tiles before ProcessRecursive runs.
		/// </summary>
		private void ComputeIndependentDistances(ImageAccessor imageAccessor)
		{
			this.allSeamsIndependent.Clear();
			this.allSeamsRecursive.Clear();
			foreach (var tile in this.tiles)
			{
				this.ComputeIndependentDistance(imageAccessor, tile);
				this.DoProgressTick();
			}
		}

		/// <summary>
		/// Reads the tile's CH component and writes squared distances as FL2 into a temporary image
		/// of the same size. Single throws unless exactly one matching component is produced. The
		/// returned seam store is keyed by the tile rectangle, which is how the sweeps later find a
		/// neighbour's seams.
		/// </summary>
		private void ComputeIndependentDistance(ImageAccessor imageAccessor, Int32Rect tile)
		{
			Image2d input2D = null;
			Image2d output2D = null;

			try
			{
				input2D = this.factory.CreateInputImages(imageAccessor, tile, pt => pt == Imaging.PixelType.Gray8, Image2dBorder.Empty).Single();
				output2D = this.factory.CreateImage(tile.Width, tile.Height, Imaging.PixelType.Gray32Float, Image2dBorder.Empty);

				var seamStore = ComputeTileDistanceIndependent(input2D, output2D);
				this.allSeamsIndependent.Add(tile, seamStore);

				// The tile result goes into the intermediate distance image at the tile's
				// transformed position, not into the output. The temporaries are released in
				// finally even when a step throws.
				this.distanceAssembler.Add(new Image2d[] { output2D }, this.BoundsTransform.Transform(imageAccessor.Bounds, tile));
			}
			finally
			{
				this.factory.Release(input2D);
				this.factory.Release(output2D);
			}
		}

		/// <summary>
		/// A fresh primitive is made per tile; only its return value, the tile's edge seams, is
		/// kept.
		/// </summary>
		private static TmEuclideanDistance2d.SeamStore ComputeTileDistanceIndependent(Image2d input2D, Image2d output2D)
		{
			TmEuclideanDistance2d primitive = new TmEuclideanDistance2d();
			return primitive.ComputeTileDistanceIndependent(input2D, output2D);
		}

		#endregion		
		#region ProcessRecursive methods 		

		/// <summary>
		/// Compute the distance for each given tile, starting in the specified direction
		/// </summary>
		/// <param name="imageAccessor">The accessor.</param>
		/// <param name="recursionDirection">The direction.</param>
		private void ProcessRecursive(ImageAccessor imageAccessor, TmEuclideanDistance2d.SeamDirection recursionDirection)
		{
			// Rebuilds the row-and-column grid from the flat tile list, giving the same grid in
			// every pass. The column count is taken from the first row, so every row must hold the
			// same number of tiles.
			this.orderedTiles = GetOrderedTiles(this.tiles);
			
			var tileCountY = this.orderedTiles.Length;
			var tileCountX = this.orderedTiles[0].Length;

			// The index orders set the sweep: NW walks rows top to bottom and columns left to
			// right, NE top to bottom and right to left, SW bottom to top and left to right, SE
			// bottom to top and right to left.
			var tileIndexY = GetYIndices(recursionDirection, tileCountY);
			var tileIndexX = GetXIndices(recursionDirection, tileCountX);

			foreach (int y in tileIndexY)
			{
				foreach (int x in tileIndexX)
				{
					Int32Rect tile = this.orderedTiles[y][x];

					Image2d inputDistance2d = null;
					Image2d outputDistance2d = null;

					try
					{
						// Each tile reads its current FL2 values back from the intermediate image,
						// as left by the independent stage or an earlier sweep, and writes the
						// recomputed values to the same region.
						var rect = this.BoundsTransform.Transform(imageAccessor.Bounds, tile);
						ImageAccessor distanceAccessor = this.distances.CreateAccessor(rect);
						outputDistance2d = this.factory.CreateImage(tile.Width, tile.Height, Imaging.PixelType.Gray32Float, Image2dBorder.Empty);
						inputDistance2d = this.factory.CreateInputImages(distanceAccessor, tile, pt => pt == Imaging.PixelType.Gray32Float, Image2dBorder.Empty).Single();
						// The grid indices x and y are passed rather than the rectangle, so
						// SeamCollect finds neighbours by index.
						var propagatedSeams = PropagateSeams(inputDistance2d, outputDistance2d, recursionDirection, x, y, orderedTiles);
						// The indexer, unlike Add, replaces the entry from a previous sweep. Later
						// tiles in this sweep, and later sweeps, therefore see this tile's newest
						// seams.
						this.allSeamsRecursive[tile] = propagatedSeams;

						this.distanceAssembler.Add(new Image2d[] { outputDistance2d }, rect);

						this.DoProgressTick();
					}
					finally
					{
						this.factory.Release(inputDistance2d);
						this.factory.Release(outputDistance2d);
					}
				}
			}
		}
		#region Seam-related code
		/// <summary>
		/// For one tile and one sweep direction, gathers the seams that up to three neighbouring
		/// tiles expose toward it, from both the independent and the latest recursive results. It
		/// moves them onto this tile's edge and sorts their elements by norm.
		/// </summary>
		class SeamCollect
		{
			/// <summary>
			/// Two norm values, six seams (three neighbours times two sources) and eight compass
			/// directions; these sizes fix the shape of RawSeparatedNorms.
			/// </summary>
			const int NumberOfNorms = 2;
			const int NumberOfSeams = 6;
			const int NumberOfDirections = 8;


			public SeamCollect(TmEuclideanDistance2d.SeamDirection recursionDirection, int tileIndexX, int tileIndexY, Int32Rect[][] orderedTiles, Dictionary<Int32Rect, TmEuclideanDistance2d.SeamStore> allSeamsIndependent, Dictionary<Int32Rect, TmEuclideanDistance2d.SeamStore> allSeamsRecursive)
			{
				this.rawSeparatedNorms = GetNeighbourSeamLists(recursionDirection, tileIndexX, tileIndexY, orderedTiles, allSeamsIndependent, allSeamsRecursive);				
			}

			/// <summary>
			///  Format: Seams are collected in a constructor, indexed as seam[0][..] and seams[1][..] by the norm of their elements.
			/// </summary>
			private List<TmEuclideanDistance2d.SeamStore.Element>[][] rawSeparatedNorms;
			/// <summary>
			///  Format: Seams are collected in a constructor, indexed as seam[0][..] and seams[1][..] by the norm of their elements.
			/// </summary>
			public List<TmEuclideanDistance2d.SeamStore.Element>[][] RawSeparatedNorms
			{
				get { return rawSeparatedNorms; }
			}


			/// <summary>
			/// Tells whether there is work to do; always reports that there is.
			/// </summary>
			/// <returns>Always true.</returns>
			public bool WorkToDo()
			{
				return true;
			}
			/// <summary>
			/// Returns the rectangle of the grid cell one step away in the given direction, or
			/// Int32Rect.Empty when that step leaves the grid. The tables list the eight steps
			/// counter-clockwise from east: index 0 moves one column right, 2 one row up, 4 one
			/// column left, 6 one row down, and the odd indices the diagonals between. Example:
			/// from (0,0), direction 2 gives row -1 and so Empty.
			/// </summary>
			Int32Rect GetNeighbourTile(int tileIndexX, int tileIndexY, int direction, Int32Rect[][] orderedTiles)
			{
				int[] directionsX = new[] {1, 1, 0, -1, -1, -1, 0, 1};
				int[] directionsY = new[] {0, -1, -1, -1, 0, 1, 1, 1};
				
				int neighbourTileX = tileIndexX + directionsX[direction];
				int neighbourTileY = tileIndexY + directionsY[direction];

				int tileCountY = orderedTiles.Length;
				// The column count is read from the first row, matching the rectangular grid built
				// by GetOrderedTiles.
				int tileCountX = orderedTiles[0].Length;

				var tileIsNotAtLeftBorder = neighbourTileX >= 0;
				var tileIsNotAtTopBorder = neighbourTileY >= 0;
				var tileIsNotAtRightBorder = neighbourTileX < tileCountX;
				var tileIsNotAtBottomBorder = neighbourTileY < tileCountY;

				var tileIsNotAtBorder = tileIsNotAtLeftBorder &&
				                        tileIsNotAtTopBorder &&
				                        tileIsNotAtRightBorder &&
				                        tileIsNotAtBottomBorder;
				if (!tileIsNotAtBorder)
				{
					return Int32Rect.Empty;
				}

				var neighbourTile = orderedTiles[neighbourTileY][neighbourTileX];
				return neighbourTile;
			}

			/// <summary>
			/// Builds the result as [element norm − 1][3 × source + n], where source 0 is the
			/// independent seam, source 1 the recursive seam, and n numbers the three neighbours.
			/// Example: the norm-2 elements of the second neighbour's recursive seam go to [1][4].
			/// Slots of neighbours outside the grid stay null.
			/// </summary>
			private List<TmEuclideanDistance2d.SeamStore.Element>[][] GetNeighbourSeamLists(TmEuclideanDistance2d.SeamDirection recursionDirection, int tileIndexX, int tileIndexY, Int32Rect[][] orderedTiles, Dictionary<Int32Rect, TmEuclideanDistance2d.SeamStore> allSeamsIndependent, Dictionary<Int32Rect, TmEuclideanDistance2d.SeamStore> allSeamsRecursive)
			{				
				List<TmEuclideanDistance2d.SeamStore.Element>[][] separatedNorms = new List<TmEuclideanDistance2d.SeamStore.Element>[NumberOfNorms][];
				separatedNorms[0] = new List<TmEuclideanDistance2d.SeamStore.Element>[NumberOfSeams];
				separatedNorms[1] = new List<TmEuclideanDistance2d.SeamStore.Element>[NumberOfSeams];


				var thisTile = orderedTiles[tileIndexY][tileIndexX];
				int thisTileSizeX = thisTile.Width;
				int thisTileSizeY = thisTile.Height;

				for (int n = 0; n < 3; n++)
				{
					// The three neighbours are the table directions whose index is the sweep
					// direction's value minus one, equal to it, and plus one; for example, a value
					// of 3 yields directions 2, 3 and 4. They must be tiles the sweep has already
					// visited, since the recursive dictionary lookup below throws
					// KeyNotFoundException for a tile without an entry.
					int neighbourTilePositionOffset = ((int)recursionDirection - 1 + n) % NumberOfDirections; // 0,1,2 depending if clockwise from first neighbour.				
					// Adding half of the eight directions turns the direction around, for example
					// 2 becomes 6. The neighbour is therefore asked for the seam on its side
					// facing this tile.
					int oppositeDirection = (neighbourTilePositionOffset + NumberOfDirections / 2) % NumberOfDirections;

					var neighbourTile = GetNeighbourTile(tileIndexX, tileIndexY, neighbourTilePositionOffset, orderedTiles);
					if (neighbourTile.IsEmpty) continue;						

					// Get seams - index zero refers to the independent seams.
					List<TmEuclideanDistance2d.SeamStore.Element>[] normsSeamRaw =
					{
						/*0=*/ allSeamsIndependent[neighbourTile].FetchSeamForDirection(oppositeDirection),
						/*1=*/ allSeamsRecursive[neighbourTile].FetchSeamForDirection(oppositeDirection)
					};

					// Here the index selects the seam source, independent or recursive, while each
					// element's own Norm later chooses the outer index.
					for (int norm = 0; norm < NumberOfNorms; norm++) // Treat norm independent or norm recursive.
					{
						var seamRaw = normsSeamRaw[norm];						
						// Positions are rewritten before splitting, so both norm lists hold
						// coordinates on this tile's border.
						AdaptPositionsForThisTile(ref seamRaw, (TmEuclideanDistance2d.SeamDirection) neighbourTilePositionOffset, thisTileSizeX, thisTileSizeY);
						var seams = SplitNorms(seamRaw);
						separatedNorms[0][3 * norm + n] = seams[0];
						separatedNorms[1][3 * norm + n] = seams[1];
					}
				}
				
				return separatedNorms;
			}

			/// <summary>
			/// The output format is read out in GetNeighbourSeamLists.
			/// Format for reference: Output[0] holds the elements with norm 1, Output[1] those with norm 2.
			/// </summary>
			private List<TmEuclideanDistance2d.SeamStore.Element>[] SplitNorms(List<TmEuclideanDistance2d.SeamStore.Element> neighbourSeamList)
			{
				// Elements must carry Norm 1 or 2: 1 goes to output[0] and 2 to output[1]. Any
				// other value falls outside the two-entry array and throws
				// IndexOutOfRangeException. Each list keeps the input order, and an empty input
				// gives two empty lists.
				List<TmEuclideanDistance2d.SeamStore.Element>[] output = new List<TmEuclideanDistance2d.SeamStore.Element>[NumberOfNorms]; // Result, two lists.
				output[0] = new List<TmEuclideanDistance2d.SeamStore.Element>();
				output[1] = new List<TmEuclideanDistance2d.SeamStore.Element>();

				foreach (var element in neighbourSeamList)
				{
					output[element.Norm - 1].Add(element); // element.norm in {1,2} but list output is only for two entries.
				}
				return output;
			}

			/// <summary>
			/// The seam is computed in the coordinates corresponding to the original tile.
			/// When we interpret it in this tile ("translate") then we have to shift the seam in these coordinates as well.
			/// I.e., from the W/SW/NW direction, the seams are shifted such as to come close to x = 0, as this is the interface with the tile.
			/// </summary>
			void AdaptPositionsForThisTile(ref List<TmEuclideanDistance2d.SeamStore.Element> neighbourSeamList, TmEuclideanDistance2d.SeamDirection directionToNeighbour, int tileSizeX, int tileSizeY)
			{
				// Pins each element to the edge or corner of this tile that faces the neighbour,
				// keeping the other coordinate. A western neighbour sets x to 0, an eastern one x
				// to width − 1, a northern one y to 0 and a southern one y to height − 1, while
				// diagonal neighbours set both. Example: for a 3000 by 3000 tile and a
				// south-eastern neighbour, every element becomes (2999, 2999).
				int leftOffset = tileSizeX - 1;
				int topOffset = tileSizeY - 1;
				switch (directionToNeighbour)
				{
					case TmEuclideanDistance2d.SeamDirection.W:
						foreach (var element in neighbourSeamList)
						{
							element.PositionX = 0;
						}
						break;
					case TmEuclideanDistance2d.SeamDirection.E:
						foreach (var element in neighbourSeamList)
						{
							element.PositionX = leftOffset;
						}
						break;
					case TmEuclideanDistance2d.SeamDirection.N:
						foreach (var element in neighbourSeamList)
						{
							element.PositionY = 0;
						}
						break;
					case TmEuclideanDistance2d.SeamDirection.S:
						foreach (var element in neighbourSeamList)
						{
							element.PositionY = topOffset;
						}
						break;
					case TmEuclideanDistance2d.SeamDirection.NW:
						foreach (var element in neighbourSeamList)
						{
							element.PositionX = 0;
							element.PositionY = 0;
						}
						break;
					case TmEuclideanDistance2d.SeamDirection.NE:
						foreach (var element in neighbourSeamList)
						{
							element.PositionX = leftOffset;
							element.PositionY = 0;
						}
						break;
					case TmEuclideanDistance2d.SeamDirection.SW:
						foreach (var element in neighbourSeamList)
						{
							element.PositionX = 0;
							element.PositionY = topOffset;
						}
						break;
					case TmEuclideanDistance2d.SeamDirection.SE:
						foreach (var element in neighbourSeamList)
						{
							element.PositionX = leftOffset;
							element.PositionY = topOffset;
						}
						break;
				}
			}	
		}

		/// <summary>
		/// Applies the seam direction and copies the seam from one tile to another.
		/// </summary>
		/// <param name="inputDistance2d"></param>
		/// <param name="outputDistance2d"></param>
		/// <param name="propagationDirection"></param>
		/// <param name="tileX"></param>
		/// <param name="tileY"></param>
		/// <param name="orderedTiles"></param>
		/// <returns>The calculated seams.</returns>
		private TmEuclideanDistance2d.SeamStore PropagateSeams(
			Image2d inputDistance2d, 
			Image2d outputDistance2d,
			TmEuclideanDistance2d.SeamDirection propagationDirection,
			int tileX, int tileY, 
			Int32Rect[][] orderedTiles)
		{			
			/** The collection of seams from both independently-computed seams and recursively computed seams from the neighborhood. */
			var collectedSeams = new SeamCollect(propagationDirection, tileX, tileY, orderedTiles, this.allSeamsIndependent, this.allSeamsRecursive);
			/** The RAW ... Each (norm, tile-position) has 6 seams.... separated by {0,1}... with each seam being the part compatible with the next tile constrution by overlap. */
			var rawSeparatedNorms = collectedSeams.RawSeparatedNorms;

			// The primitive gets this tile's current distances and the 2 × 6 neighbour seam lists,
			// some of them null at the grid border, and returns the new seams of this tile.
			TmEuclideanDistance2d primitive = new TmEuclideanDistance2d();
			var outputSeam = primitive.ComputeTileDistanceRecursive(inputDistance2d,outputDistance2d, rawSeparatedNorms);
			return outputSeam;
		}

		/// <summary>
		/// Column order for a sweep. Only the four diagonal directions are accepted, and any other
		/// throws. Example: for three columns, NE and SE give 2, 1, 0.
		/// </summary>
		private int[] GetXIndices(TmEuclideanDistance2d.SeamDirection recursionDirection, int tileCountX)
		{
			var indices = new int[tileCountX];
			for (int k = 0; k < tileCountX; k++)
			{
				switch (recursionDirection)
				{
					case TmEuclideanDistance2d.SeamDirection.NW:
					case TmEuclideanDistance2d.SeamDirection.SW:
						indices[k] = k;
						break;
					case TmEuclideanDistance2d.SeamDirection.NE:
					case TmEuclideanDistance2d.SeamDirection.SE:
						indices[k] = (tileCountX - 1) - k;
						break;
					default:
						throw new ImageProcessingException(this.functionName, "Should not occur.");
				}
			}

			return indices;
		}

		/// <summary>
		/// Row order for a sweep, following the same rule as the columns. Example: with three rows,
		/// SW and SE give 2, 1, 0.
		/// </summary>
		private int[] GetYIndices(TmEuclideanDistance2d.SeamDirection recursionDirection, int tileCountY)
		{
			var indices = new int[tileCountY];
			for (int k = 0; k < tileCountY; k++)
			{
				switch (recursionDirection)
				{
					case TmEuclideanDistance2d.SeamDirection.NE:
					case TmEuclideanDistance2d.SeamDirection.NW:
						indices[k] = k;
						break;
					case TmEuclideanDistance2d.SeamDirection.SW:
					case TmEuclideanDistance2d.SeamDirection.SE:
						indices[k] = (tileCountY - 1) - k;
						break;
					default:
						throw new ImageProcessingException(this.functionName, "Should not occur.");
				}
			}

			return indices;
		}

		/// <summary>
		/// Groups tiles into rows by equal top edge, then sorts the rows top to bottom and each row
		/// left to right. Example: tiles at (0,0), (3000,0), (0,3000) and (3000,3000) give the rows
		/// [(0,0),(3000,0)] and [(0,3000),(3000,3000)].
		/// </summary>
		private Int32Rect[][] GetOrderedTiles(Int32Rect[] int32Rects)
		{
			var arrayOfTilesSeparatedByRow = int32Rects
				.GroupBy(r => r.Y)
				.OrderBy(group => group.Key)
				.ToArray();

			var arrayOfOrderedTilesSeparatedByRow = new Int32Rect[arrayOfTilesSeparatedByRow.Length][];

			for (var i = 0; i < arrayOfTilesSeparatedByRow.Length; i++)
			{
				arrayOfOrderedTilesSeparatedByRow[i] = arrayOfTilesSeparatedByRow[i]
					.OrderBy(r => r.X)
					.ToArray();
			}
			return arrayOfOrderedTilesSeparatedByRow;
		}

		#endregion

		#region ComputeSquareRoot methods 		

		/// <summary>
		/// Last stage: the intermediate image holds squared distances as FL2. Each tile's square
		/// root is written into the output in the output's pixel type, one tick per tile.
		/// </summary>
		private void ComputeSquareRoots(ImageAccessor distanceAccessor)
		{
			foreach (var tile in this.tiles)
			{
				this.ComputeSquareRoot(distanceAccessor, tile);
				this.DoProgressTick();
			}
		}

		private void ComputeSquareRoot(ImageAccessor distanceAccessor, Int32Rect tile)
		{
			Image2d input2D = null;
			Image2d output2D = null;

			try
			{
				output2D = this.factory.CreateImage(tile.Width, tile.Height, this.Output.PixelType, Image2dBorder.Empty);
				input2D = this.factory.CreateInputImages(distanceAccessor, tile, pt => pt == Imaging.PixelType.Gray32Float, Image2dBorder.Empty).Single();

				TmEuclideanDistance2d primitive = new TmEuclideanDistance2d();
				primitive.ComputeTileSquareRoot(input2D, output2D);

				// The identity transform has no global offset because the intermediate image was
				// created in output coordinates, so its bounds map to the output unchanged.
				var tileToWriteOutput = this.identityTransform.Transform(distanceAccessor.Bounds, tile);
				this.outputAssembler.Add(new Image2d[] { output2D }, tileToWriteOutput);
			}
			finally
			{
				this.factory.Release(input2D);
				this.factory.Release(output2D);
			}
		}

		#endregion

		/// <summary>Processes the input 2D image.</summary>
		/// <param name="imageAccessor">The image accessor.</param>
		private void Process2DImage(ImageAccessor imageAccessor)
		{
			// Tiles are fixed at 3000 by 3000 pixels.
			int[] tileSize = this.SquareTileSizeEquilibrated(imageAccessor, 3000);

			// Create the tiling strategy with the tile size.
			ITilingStrategy fixedSizeTilingStrategy = TilingStrategyFactory.Default.GetFixedSizeTilingStrategy(tileSize[0],tileSize[1]);

			// Compute tiles.
			this.tiles = fixedSizeTilingStrategy.CreateTiles(imageAccessor.Bounds.ToRect()).ToArray();
			// The total is one tick for setting up the intermediate image, then per tile one for
			// the independent stage, four for the sweeps and one for the square roots: 6N + 1.
			// Example: four tiles give 25. A single tile skips the sweeps, leaving three ticks.
			this.SetProgressTicks(this.tiles.Length > 1 ? 6 * this.tiles.Length + 1 : 3);

			// The intermediate FL2 image covers the slice in output coordinates, so tiles written
			// through BoundsTransform land in it directly.
			var outputBounds = this.BoundsTransform.Transform(imageAccessor.Bounds);

			this.distances = new ImageDocument(Imaging.PixelType.Gray32Float, outputBounds);
			this.distanceAssembler = CopyPixelsOutputAssembler.GetOutputAssembler(this.distances.CreateAccessor());
			this.DoProgressTick();

			// Compute the tiled distance and the seams.
			this.ComputeIndependentDistances(imageAccessor);

			// Process seams in the four oposite corner direction.
			if (this.tiles.Length > 1)
			{
				// With one tile there are no neighbours, so the independent result is final. The
				// four sweeps run in this order, each starting from the values and seams left by
				// the previous one.
				this.ProcessRecursive(imageAccessor, TmEuclideanDistance2d.SeamDirection.NW);
				this.ProcessRecursive(imageAccessor, TmEuclideanDistance2d.SeamDirection.NE);
				this.ProcessRecursive(imageAccessor, TmEuclideanDistance2d.SeamDirection.SW);
				this.ProcessRecursive(imageAccessor, TmEuclideanDistance2d.SeamDirection.SE);
			}

			// Compute the square root of all values.
			this.ComputeSquareRoots(this.distances.CreateAccessor());
		}
		/// <summary>
		/// Returns a square tile size with the given side.
		/// </summary>
		/// <param name="imageAccessor">The image accessor.</param>
		/// <param name="tileSquareSide">The tile size.</param>
		/// <returns>The tile size in x and y.</returns>
		private int[] SquareTileSizeEquilibrated(ImageAccessor imageAccessor, int tileSquareSide)
		{
			// The accessor is not consulted; the result is always the given side for both axes.
			int[] tileSize = new int[] { tileSquareSide, tileSquareSide };
			return tileSize;
		}

		#endregion
	}
}
