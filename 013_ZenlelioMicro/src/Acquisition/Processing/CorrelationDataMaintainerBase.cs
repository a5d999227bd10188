/*
 * Defines the contract that position computers implement to collect pairwise correlation results
 * between neighbouring tiles and to hand out tiles once they are placed. It also supplies the
 * shared pieces those computers use: the checkerboard passed in by the subclass, and an optional
 * predicate that decides whether a correlation result is good enough. PlacementInfo records one
 * template tile's relation to a source (anchor) tile and the anchor's position. PositionedTiles
 * adds the tile to place, the reason it was placed, and any other candidate placements.
 * NeedsToCheck is a counter that tells a subclass whether data changed since its last evaluation.
 */
using Zenlelio.Micro;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Zenlelio.Micro.Acquisition.Processing
{
	/// <summary>
	/// This base class holds:
	/// 1.) the quasi distance matrix of correlation results and
	/// 2.) the positions of the individual tiles
	/// 
	/// <b>Note:</b>
	/// These two operations could also be implemented in separate classes (they represent separate concerns).
	/// However, the first class in particular would be needed by several differently implemented position computers.
	/// Since there would have to be some instantiation by factories or methods the second class might end up only
	/// being used in combination with a specific first class. So in order to keep implementation restrictions of
	/// a position computer as low as possible the two operations are combined in one class for good.
	/// Still, even this class <u>may</u> make use of a composition if implementation of both sub-parts is needed:
	/// Position computers that want to reuse one of these two sub-parts only have to implement their own class.
	/// </summary>
	public abstract class CorrelationDataMaintainerBase
	{
		/// <summary>
		/// Gets the number of processing items that are held in memory.
		/// </summary>
		public abstract int GetNumberOfProcessingItemsHeld ();

		/// <summary>
		/// This method can be overriden if a specific anchor tile needs to be set that does not always
		/// start at tile 0:0 (e.g. if the field of view needs to be repositioned)
		/// </summary>
		public abstract void SetAnchorTile (int sourceColumn, int sourceRow, int positionX, int positionY);

		public abstract void AddAnchorTileAndTryBulkStitch(int sourceColumn, int sourceRow, int positionX, int positionY, Func<PositionedTiles, bool> positionDelegate);
		
		public abstract void AddCorrelationResult
			(
			IProcessingItem source, int sourceColumn, int sourceRow,
			IProcessingItem template, int templateColumn, int templateRow,
			PairwiseCorrelation.CorrelationResult correlationResult
			);

		public abstract PositionedTiles GetNextPositionedTile ();


		public abstract void LastCall (int row);

		/// <summary>
		/// Prunes stale and hopeless (up to the given maximum number of data sets).
		/// </summary>
		/// <returns>The number of pruned data sets.</returns>
		public virtual int Prune (int maxNumber,
			Func<IProcessingItem, int, int, bool> removedProcessingItemFunc)
		{
			// The default prunes nothing and never calls the callback.
			return 0;
		}

		/// <summary>
		/// Gets the tiles that have been deemed unstitchable up to the given row.
		/// </summary>
		/// <returns>
		/// If there are unstitchable processing items the list of these items and the important bit of the
		/// information (the row/column values in the <see cref="Tuple{T1,T2,T3}.Item2"/> and
		/// <see cref="Tuple{T1, T2, T3}.Item3"/>.
		/// If the method is not supported or no unstitchable tiles exist: returns <see langword="null"/>.
		/// </returns>
		public virtual IList<Tuple<IProcessingItem, int, int>> GetUnStitchableTiles (int maxRowNumber,
			out bool shouldSetUnstitchableTilesAsAnchors)
		{
			// The default reports no unstitchable tiles and asks the caller not to use them as
			// anchors.
			shouldSetUnstitchableTilesAsAnchors = false;

			return null;
		}

		public virtual Tuple<IProcessingItem, int, int> IfAnchorTilesAreUnstitchableGetCandidateForAnchor ()
		{
			// Null from this default means no anchor candidate is offered.
			return null;
		}

		public abstract IList<Tuple<IProcessingItem, int, int>> GetAllTilesUpToRow (int row, int maxNumberToRetrieve);

		public abstract IList<Tuple<IProcessingItem, int, int>> GetAllTiles ();

		protected CorrelationDataMaintainerBase (CheckerBoardBitArray checkerBoardBitArray)
			: this (checkerBoardBitArray, null)
		{
		}

		/// <summary>
		/// The predicate may be null. In that case IsCorrelationResultSufficient accepts every
		/// result.
		/// </summary>
		protected CorrelationDataMaintainerBase (CheckerBoardBitArray checkerBoardBitArray, Func<PairwiseCorrelation.CorrelationResult, bool> funcIsCorrelationSufficient)
		{
			this.checkerBoard = checkerBoardBitArray;
			this.funcIsCorrelationSufficient = funcIsCorrelationSufficient;
		}

		private readonly CheckerBoardBitArray checkerBoard;

		protected CheckerBoardBitArray CheckerBoard
		{
			get { return this.checkerBoard; }
		}

		private readonly Func<PairwiseCorrelation.CorrelationResult, bool> funcIsCorrelationSufficient;

		protected bool IsCorrelationResultSufficient (PairwiseCorrelation.CorrelationResult correlationResult)
		{
			// The null check comes first, so a missing predicate counts as "sufficient" and is
			// never invoked.
			return funcIsCorrelationSufficient == null || funcIsCorrelationSufficient (correlationResult);
		}

		/// <summary>
		/// An immutable record of one placement relation. The "anchor" constructor arguments are
		/// exposed as the source tile, and column and row are exposed as the template tile.
		/// </summary>
		public class PlacementInfo
		{
			/// <summary>
			/// The argument order is column before row, while RowCol is built with row first.
			/// Callers must keep the two orders apart.
			/// </summary>
			public PlacementInfo (
				int column, int row,
				int positionAnchorTileX, int positionAnchorTileY,
				int columnAnchorTile, int rowAnchorTile,
				PairwiseCorrelation.CorrelationResult correlationResult)
			{
				this.column = column;
				this.row = row;
				this.positionOfAnchorTileX = positionAnchorTileX;
				this.positionOfAnchorTileY = positionAnchorTileY;
				this.correlationResult = correlationResult;
				this.columnAnchorTile = columnAnchorTile;
				this.rowAnchorTile = rowAnchorTile;

			}

			readonly int column;
			readonly int row;


			readonly PairwiseCorrelation.CorrelationResult correlationResult;
			readonly int positionOfAnchorTileX;
			readonly int positionOfAnchorTileY;

			readonly int columnAnchorTile;
			readonly int rowAnchorTile;

			public int PositionOfAnchorTileX
			{
				get { return this.positionOfAnchorTileX; }
			}

			public int PositionOfAnchorTileY
			{
				get { return this.positionOfAnchorTileY; }
			}

			public int RowOfTemplateTile
			{
				get { return this.row; }
			}

			public int ColumnOfTemplateTile
			{
				get { return this.column; }
			}

			public RowCol RowColTemplateTile
			{
				get { return new RowCol (this.RowOfTemplateTile, this.ColumnOfTemplateTile); }
			}

			public int RowOfSourceTile
			{
				get { return this.rowAnchorTile; }
			}

			public int ColumnOfSourceTile
			{
				get { return this.columnAnchorTile; }
			}

			public RowCol RowColSourceTile
			{
				get { return new RowCol (this.RowOfSourceTile, this.ColumnOfSourceTile); }
			}

			public PairwiseCorrelation.CorrelationResult CorrelationResult
			{
				get { return this.correlationResult; }
			}

			public bool IsSourceTopOfTemplate
			{
				// This is true only when moving the source down one row lands exactly on the
				// template. A diagonal or distant neighbour therefore matches none of the four
				// direction checks.
				get { return this.RowColSourceTile.MoveDownOneRow () == this.RowColTemplateTile; }
			}

			public bool IsSourceAtBottomOfTemplate
			{
				get { return this.RowColSourceTile.MoveUpOneRow () == this.RowColTemplateTile; }
			}

			public bool IsSourceLeftOfTemplate
			{
				get { return this.RowColSourceTile.MoveRightOneColumn () == this.RowColTemplateTile; }
			}

			public bool IsSourceRightOfTemplate
			{
				get { return this.RowColSourceTile.MoveLeftOneColumn () == this.RowColTemplateTile; }
			}

			/// <summary>
			/// The checks run in the order bottom, top, left, right, and the first match wins.
			/// "invalid" is returned when the two tiles are not direct row or column neighbours,
			/// including when they are the same tile.
			/// </summary>
			public string GetRelationOfSourceRelativeToTemplateAsInformalString ()
			{
				if (this.IsSourceAtBottomOfTemplate)
				{
					return "at bottom";
				}
				if (this.IsSourceTopOfTemplate)
				{
					return "at top";
				}
				if (this.IsSourceLeftOfTemplate)
				{
					return "at the left";
				}
				if (this.IsSourceRightOfTemplate)
				{
					return "at the right";
				}
				return "invalid";
			}

			public override string ToString ()
			{
				// The source tile is labelled "Anchor" here, and its stored anchor position is
				// printed in parentheses.
				return string.Format (
					"Anchor Row={0} Col={1} ({2},{3})  Template Row={4} Col={5}   CorrResult={6}",
					this.RowOfSourceTile, this.ColumnOfSourceTile, this.PositionOfAnchorTileX, this.PositionOfAnchorTileY,
					this.RowOfTemplateTile, this.ColumnOfTemplateTile, this.CorrelationResult.ToString ());
			}
		}

		/// <summary>
		/// The inherited fields describe the placement that was chosen. Other candidate relations
		/// for the same tile can be attached with AddOtherResult.
		/// </summary>
		public class PositionedTiles : PlacementInfo
		{
			public enum BasisOfDecisionMaking
			{
				NoInfo,
				PrefererredStitchingDirection,
				LastCall,
				BulkStitch,
				// Names that callers of another version use
				NonPreferredNeighborStitching,
			}

			private readonly BasisOfDecisionMaking basisOfDecisionMaking;

			public BasisOfDecisionMaking BasisOfDecisionMakingOfPlacement
			{
				get { return this.basisOfDecisionMaking; }
			}
			private readonly IProcessingItem tile;
			/// <summary>
			/// This list is created only on the first AddOtherResult call, so tiles without
			/// alternatives allocate nothing.
			/// </summary>
			IList<PlacementInfo> otherResults;

			public PositionedTiles (
				BasisOfDecisionMaking basisOfDecisionMaking, IProcessingItem tile, int column, int row, int positionAnchorTileX, int positionAnchorTileY,
				int columnAnchorTile, int rowAnchorTile, PairwiseCorrelation.CorrelationResult correlationResult)
				: base (column, row, positionAnchorTileX, positionAnchorTileY, columnAnchorTile, rowAnchorTile, correlationResult)
			{
				this.tile = tile;
				this.basisOfDecisionMaking = basisOfDecisionMaking;
			}

			/// <summary>
			/// Leaves the basis of decision as NoInfo.
			/// </summary>
			public PositionedTiles (
				IProcessingItem tile, int column, int row, int positionAnchorTileX, int positionAnchorTileY,
				int columnAnchorTile, int rowAnchorTile, PairwiseCorrelation.CorrelationResult correlationResult)
				: this (BasisOfDecisionMaking.NoInfo, tile, column, row, positionAnchorTileX, positionAnchorTileY, columnAnchorTile, rowAnchorTile, correlationResult)
			{
			}

			public IProcessingItem TileToPosition
			{
				get { return this.tile; }
			}

			public void AddOtherResult (PlacementInfo info)
			{
				if (this.otherResults == null)
				{
					this.otherResults = new List<PlacementInfo> (1);
				}
				this.otherResults.Add (info);
			}

			/// <summary>
			/// Returns null, not an empty list, when no other result was added. The list returned
			/// is the live internal one.
			/// </summary>
			public IList<PlacementInfo> GetOtherResults ()
			{
				return this.otherResults;
			}
		}

		/// <summary>
		/// Tracks changes against evaluations. For example, after three TriggerDataChanged calls
		/// and one TriggerDataEvaluation, both counters are 3 and no check is needed. One more
		/// change makes them 4 and 3, so NeedsToEvaluateData returns true.
		/// </summary>
		protected class NeedsToCheck
		{
			private int dataChanged;
			private int dataEvaluated;

			public void TriggerDataChanged ()
			{
				// The increment is atomic, so changes reported from several threads are all
				// counted.
				Interlocked.Increment (ref dataChanged);
			}

			public void TriggerDataEvaluation ()
			{
				// Takes a snapshot of the change count. Any change that happens after this read
				// leaves the counters unequal, so it is picked up by the next check.
				this.dataEvaluated = dataChanged;
			}

			public bool NeedsToEvaluateData ()
			{
				return this.dataEvaluated != this.dataChanged;
			}

		}
	}
}
