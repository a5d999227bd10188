/*
 * Labels connected runs of pixels in one tile, or in a whole image, and then joins the labels
 * across tile borders. Pass1_LabelTile turns each row into a TransLine of run start and end
 * positions. It links neighbouring rows into closed contours through Trans.Path and a ring of
 * Fence objects, and AssignLabels then numbers the contours so that a region and its holes share
 * one label. Per-tile results go into a CompAttr: decision bits per label, areas, and the border
 * label pairs that Pass2_LabelConnect collects. AllCompAttr gathers every tile's CompAttr under a
 * lock. Pass_Condensation then chains labels that meet across borders, merges their attributes per
 * cluster and writes the joint decision or final label back into every tile's CompAttr.
 */
using System;
using System.Collections.Generic;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Processing.Primitives
{
	public partial class FillScrapMarkHelper2d
	{
		#region EXCEPTION-class
		/// <summary>
		/// Thrown by the consistency checks throughout, such as a run whose start and end
		/// transitions carry different labels, a contour chain that does not close, or a local
		/// label that has no global twin.
		/// </summary>
		public class FillScrapMarkHelper2dException : System.ApplicationException
		{
			public FillScrapMarkHelper2dException() { }
			public FillScrapMarkHelper2dException(string what) : base(what) { }
		}
		#endregion

		#region still not committed to comment
		public static bool GetDebugParms(out int debugTileSize, out int debugMaxThreadCount)
		{
			int stopDebugger = 0;
			debugTileSize = 15000;
			debugMaxThreadCount = 10;
			return stopDebugger != 0;
		}
		#endregion

		#region debug helpers
		public static void CatchError(int code) { } // flag under a debugger
		public static void CatchError(string str) { } // flag under a debugger
		public static void CatchError(int level, string str) { } // flag under a debugger
		private static void DebugCheckBorderPixel(uint pixel, int tx, int ty, int x, int y) { }
		private static void DebugCheckBordersOutside(Image2dData labels) { }
		private static void DebugCheckBordersInside(Image2dData labels) { }
		private static void DebugPrintDecisionTable(DecisionBitmap decisions) { }
		#endregion debug helpers

		#region static functions
		public static LabelFunction FuncFillHoles()
		{
			LabelFunction func = new LabelFunction(LabelApp.FillHoles);
			return func;
		}
		/// <summary>
		/// Areas are compared inclusively in DecisionsFromLongAttributes and in
		/// AttributeCollector.Decision: with minArea 10 and maxArea 100, a region of exactly 100
		/// pixels is in range. Through PrepareOutputValues, selectInRange decides whether in-range
		/// regions are written as all ones (true) or as zero.
		/// </summary>
		public static LabelFunction FuncScrap(long minArea, long maxArea, bool selectInRange)
		{
			return new LabelFunction(LabelApp.Scrap)
			{
				AreaLow = minArea,
				AreaHigh = maxArea,
				KeepIfAreaInRange = selectInRange,
			};
		}
		/// <summary>
		/// selectMarked becomes KeepIfMarked, which PrepareOutputValues turns into the output value
		/// for marked regions: all ones when true and zero when false, with the reverse for
		/// unmarked regions.
		/// </summary>
		public static LabelFunction FuncMarkRegions(bool selectMarked)
		{
			return new LabelFunction(LabelApp.MarkObjects)
			{
				KeepIfMarked = selectMarked,
			};
		}
		/// <summary>
		/// LabelForeground is stored negated, so labelBackground true gives LabelForeground false,
		/// which Pass2_LabelConnect reads when it chooses its invert flag. localLabels true makes
		/// Pass_Condensation return at once, so each tile keeps its own numbering.
		/// </summary>
		public static LabelFunction FuncLabelImage(bool labelBackground, bool localLabels)
		{
			return new LabelFunction(LabelApp.LabelImage)
			{
				LabelForeground = !labelBackground,
				LocalLabelsOnly = localLabels,
			};
		}
		#endregion

		#region nested defs
		public enum LabelApp { FillHoles, Scrap, MarkObjects, LabelImage };
		/// <summary>
		/// Parameter set that every pass reads; AppType selects the branch in each switch, and each
		/// of the other fields matters only to the application that reads it.
		/// </summary>
		public class LabelFunction
		{
			public LabelApp AppType;
			public long AreaLow;
			public long AreaHigh;
			public bool KeepIfAreaInRange = true;
			public bool KeepIfMarked = true;
			public bool FillTheHoles = true;
			public bool LabelForeground = true;
			public bool LocalLabelsOnly = true;
			public LabelFunction(LabelApp app)
			{
				AppType = app;
			}
		}
		/// <summary>
		/// RealMargins holds, in the order left, right, top, bottom, whether that side of the tile
		/// is also a side of the whole image; FlagLabelsAtMargins reads the same order. A 1 by 1
		/// grid makes all four true, and the middle tile of a 3 by 3 grid makes all four false.
		/// </summary>
		public class TileMargins
		{
			public bool[] RealMargins = new bool[4] { false, false, false, false };
			public int TileIndexX = -1;
			public int TileIndexY = -1;
			public int TileCountX = -1;
			public int TileCountY = -1;
			public TileMargins(int tileIndexX, int tileIndexY, int tileCountX, int tileCountY)
			{
				TileIndexX = tileIndexX;
				TileIndexY = tileIndexY;
				TileCountX = tileCountX;
				TileCountY = tileCountY;
				RealMargins[0] = (tileIndexX == 0);
				RealMargins[1] = (tileIndexX == tileCountX - 1);
				RealMargins[2] = (tileIndexY == 0);
				RealMargins[3] = (tileIndexY == tileCountY - 1);
			}
		}
		/// <summary>
		/// Collects one CompAttr per tile from concurrent tile workers; the lock covers both the
		/// lazy creation and the writes. The array is sized from the first TileContext entered, so
		/// every context must report the same CountX and CountY. Before any entry,
		/// FetchTileLabelData finds a null array and throws, and FetchArray, which takes no lock,
		/// returns null; it gives a complete array only once all tiles are entered.
		/// </summary>
		public class AllCompAttr
		{
			private CompAttr[,] allCompAttrArray;
			public void EnterTileLabelData(CompAttr labelData, TileContext tileContext)
			{
				lock (this)
				{
					if (this.allCompAttrArray == null)
					{
						this.allCompAttrArray = new CompAttr[tileContext.CountX, tileContext.CountY];
					}
					this.allCompAttrArray[tileContext.IndexX, tileContext.IndexY] = labelData;
				}
			}
			public CompAttr FetchTileLabelData(TileContext tileContext)
			{
				CompAttr labelData;
				lock (this)
				{
					labelData = this.allCompAttrArray[tileContext.IndexX, tileContext.IndexY];
				}
				return labelData;
			}
			public CompAttr[,] FetchArray()
			{
				return this.allCompAttrArray;
			}
		}
		/// <summary>
		/// Ties a tile-local label to the global label that Pass_Condensation gave it; GlobalLabel
		/// is an index into the GlobalEntry array.
		/// </summary>
		public struct LocalGlobalTwin
		{
			public uint LocalLabel;
			public int GlobalLabel;
			public LocalGlobalTwin(uint localLabel, int globalLabel)
			{
				this.LocalLabel = localLabel;
				this.GlobalLabel = globalLabel;
			}
		}
		/// <summary>
		/// One slot of the GlobalEntry array, indexed by global label. GlobalChain is the next
		/// global label in a circular list of labels found to be connected: FillGlobalEntries
		/// starts each entry pointing at itself, ConnectGlobals splices lists together, and
		/// HandleAllClusters sets it to 0 once the cluster is handled. TileIdentifier is the
		/// row-major number from TileGrid.
		/// </summary>
		public struct GlobalEntry
		{
			public int TileIdentifier;
			public uint LocalLabel;
			public int GlobalChain;
			public GlobalEntry(int tileIdentifier, uint localLabel, int globalChain)
			{
				this.TileIdentifier = tileIdentifier;
				this.LocalLabel = localLabel;
				this.GlobalChain = globalChain;
			}
		}
		/// <summary>
		/// Per-tile record of everything the later passes need about its labels. Arrays get nlabels
		/// + 1 slots so that a label indexes them directly and slot 0 stays unused; a tile with 5
		/// labels gets 6 slots.
		/// </summary>
		public class CompAttr
		{
			const int nDirections = 4;
			uint nlabels1;
			DecisionBitmap decisions;
			long[] longattributes;
			public struct LabelAndArea
			{
				public uint label;
				public long area;
				public LabelAndArea(uint label, long area)
				{
					this.label = label;
					this.area = area;
				}
			}
			/// <summary>
			/// Filled by SavePotentiallyGlobalAreas with the labels flagged on inner tile borders,
			/// each with its area inside this tile.
			/// </summary>
			public LabelAndArea[] LabelsAndAreas;
			/// <summary>
			/// Four lists of border label pairs, in TileGrid.Neighbor order, set by
			/// CollectGlobalLabelPairs.
			/// </summary>
			public LabelPairs[] PairsDirections;
			public uint[] LocalToFinalLabelTable;
			/// <summary>
			/// Filled by EnterLocalGlobalTwin with at most one entry per local label; every lookup
			/// is a linear scan.
			/// </summary>
			public List<LocalGlobalTwin> LocalGlobalTwins = new List<LocalGlobalTwin>();
			public int TileIndexX;
			public int TileIndexY;
			public CompAttr(uint nlabels)
			{
				this.nlabels1 = nlabels + 1;
				this.decisions = new DecisionBitmap(this.nlabels1);
			}
			/// <summary>
			/// Gives local labels 1..n the consecutive final labels startLabel..startLabel+n-1 and
			/// returns the next free one, while slot 0 stays 0. With startLabel 4 and 3 labels the
			/// table is 0,4,5,6 and 7 is returned, which AssignFinalLabels passes on to the next
			/// tile.
			/// </summary>
			public uint MakeLocalToFinalLabelTable(uint startLabel)
			{
				this.LocalToFinalLabelTable = new uint[this.nlabels1];
				for (uint k = 1; k < this.nlabels1; k++)
				{
					this.LocalToFinalLabelTable[k] = startLabel + k - 1;
				}
				return startLabel + this.nlabels1 - 1;
			}
			public uint GetFinalLabel(uint localLabel)
			{
				return this.LocalToFinalLabelTable[localLabel];
			}
			public void SetFinalLabel(uint localLabel, uint finalLabel)
			{
				this.LocalToFinalLabelTable[localLabel] = finalLabel;
			}
			/// <summary>
			/// Registers localLabel under nextGlobalLabel only if it has no twin yet, and advances
			/// the returned counter only in that case. Starting from 5, a new label 3 gets 5 and 6
			/// is returned; a second call for 3 returns 6 unchanged and adds nothing.
			/// </summary>
			public int EnterLocalGlobalTwin(uint localLabel, int nextGlobalLabel)
			{
				bool found = false;
				foreach (LocalGlobalTwin lgt in this.LocalGlobalTwins)
				{
					if (lgt.LocalLabel == localLabel)
					{
						found = true;
						break;
					}
				}
				if (!found)
				{
					this.LocalGlobalTwins.Add(new LocalGlobalTwin(localLabel, nextGlobalLabel));
					nextGlobalLabel++;
				}
				return nextGlobalLabel;
			}
			public long GetLongAttribute(uint label)
			{
				return this.longattributes[label];
			}
			/// <summary>
			/// Each twin writes the entry at its own global label index with a GlobalChain that
			/// points to itself: a one-member cluster that ConnectGlobals can then splice into
			/// others.
			/// </summary>
			public void FillGlobalEntries(GlobalEntry[] globalEntries, int tileIdentifier)
			{
				foreach (LocalGlobalTwin lgt in this.LocalGlobalTwins)
				{
					globalEntries[lgt.GlobalLabel] = new GlobalEntry(tileIdentifier, lgt.LocalLabel, lgt.GlobalLabel);
				}
			}
			/// <summary>
			/// Throws when AssignGlobalLabels never registered the label, so AssignGlobalLabels
			/// must first run over the same pair lists.
			/// </summary>
			public int GetGlobalLabel(uint label)
			{
				foreach (LocalGlobalTwin lgt in this.LocalGlobalTwins)
				{
					if (lgt.LocalLabel == label)
					{
						return lgt.GlobalLabel;
					}
				}
				throw new FillScrapMarkHelper2dException();
			}
			public DecisionBitmap Decisions
			{
				get
				{
					return this.decisions;
				}
			}
			public void SetDecision(uint label, bool value)
			{
				this.decisions.SetBit(label, value);
			}
			public bool GetDecision(uint label)
			{
				return this.decisions.GetBit(label);
			}
			/// <summary>
			/// The area array is created on first use, so a tile with no runs never gets one; with
			/// no labels, the loops that read it run zero times.
			/// </summary>
			public void SumUp(uint label, int value)
			{
				if (this.longattributes == null)
				{
					this.longattributes = new long[this.nlabels1];
				}
				this.longattributes[label] += value;
			}
			/// <summary>
			/// Overwrites the bit of every label 1..n with whether its area lies in [low, high],
			/// both ends included, which replaces any earlier flag. The areas must already be
			/// summed by ComputeAreas.
			/// </summary>
			public void DecisionsFromLongAttributes(long low, long high)
			{
				for (uint k = 1; k < this.nlabels1; k++)
				{
					long att = this.longattributes[k];
					this.SetDecision(k, att >= low && att <= high);
				}
			}
			/// <summary>
			/// Records the label and area of each label whose decision bit is set when this is
			/// called. MakeLabeledTileAndAttributes calls it right after flagging labels on inner
			/// tile borders and before it reuses the bits for the area decision.
			/// </summary>
			public void SavePotentiallyGlobalAreas()
			{
				List<LabelAndArea> lst = new List<LabelAndArea>();
				for (uint k = 1; k < this.nlabels1; k++)
				{
					if (this.GetDecision(k))
					{
						lst.Add(new CompAttr.LabelAndArea(k, this.longattributes[k]));
					}
				}
				this.LabelsAndAreas = lst.ToArray();
			}
			public void ClearDecisions()
			{
				this.decisions.Clear();
			}
			public void SetPairsDirections(LabelPairs[] pairsDirections)
			{
				this.PairsDirections = pairsDirections;
			}
		}
		/// <summary>
		/// Packs one bit per label into 32-bit words, with bit n in word n / 32 at position n % 32.
		/// 34 bits take (34 + 31) / 32 = 2 words, and label 33 is word 1, bit 1.
		/// </summary>
		public class DecisionBitmap
		{
			int numberOfBits;
			int numberOfWords;
			uint[] bitmap;
			public DecisionBitmap(uint numberOfBits)
			{
				this.numberOfBits = (int)numberOfBits;
				this.numberOfWords = (int)((numberOfBits + 31) / 32);
				this.bitmap = new uint[this.numberOfWords];
				this.Clear();
			}
			public void Clear()
			{
				for (int k = 0; k < this.numberOfWords; k++)
				{
					this.bitmap[k] = 0;
				}
			}
			/// <summary>
			/// A label at or beyond the bit count is reported to CatchError before the access.
			/// </summary>
			public bool GetBit(uint label)
			{
				int ulabel = (int)label;
				if (ulabel >= this.numberOfBits)
				{
					CatchError(String.Format("GetBit: localLabel {0}", label));
				}
				return 0 != (this.bitmap[ulabel / 32] & (1U << (ulabel % 32)));
			}
			public void SetBit(uint label, bool value)
			{
				int ulabel = (int)label;
				if (ulabel >= this.numberOfBits)
				{
					CatchError(String.Format("SetBit: localLabel {0}", label));
				}
				if (value)
				{
					this.bitmap[ulabel / 32] |= (1U << (ulabel % 32));
				}
				else
				{
					this.bitmap[ulabel / 32] &= ~(1U << (ulabel % 32));
				}
			}
			public int Length { get { return this.numberOfBits; } }
		}
		/// <summary>
		/// Label pairs found along one tile border: Here is the label in this tile and There the
		/// label in the neighbour.
		/// </summary>
		public class LabelPairs
		{
			public List<LabelPair> pairlist;

			public LabelPairs()
			{
				this.pairlist = new List<LabelPair>();
			}

			#region debug support
			public void DebugSetTileOriginAndSize(Image2dData id, bool print) { } // debugger flag
			public void DebugSetPixelLocations(string margin, int xhere, int yhere, int xthere, int ythere) { } // debugger flag
			#endregion

			LabelPair recent = new LabelPair(0, 0);
			/// <summary>
			/// A pair equal to the last one added is skipped without a search, which catches a run
			/// of the same pair along a border. Any other pair is searched from the end of the list
			/// and added only if absent, so the list holds no duplicates. recent moves only when a
			/// pair is added.
			/// </summary>
			public void EnterPair(uint hereLabel, uint thereLabel)
			{
				if (!this.recent.IsEqual(hereLabel, thereLabel))
				{
					bool bled = false;
					for (int j = this.pairlist.Count - 1; j >= 0; j--)
					{
						LabelPair lp = this.pairlist[j];
						if (lp.IsEqual(hereLabel, thereLabel))
						{
							bled = true;
							break;
						}
					}
					if (!bled)
					{
						this.recent.SetPair(hereLabel, thereLabel);
						this.pairlist.Add(new LabelPair(hereLabel, thereLabel));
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
				this.here = hereLabel;
				this.there = thereLabel;
			}
			public void SetPair(uint hereLabel, uint thereLabel)
			{
				this.here = hereLabel;
				this.there = thereLabel;
			}

			public bool IsEqual(uint hereLabel, uint thereLabel)
			{
				return this.here == hereLabel && this.there == thereLabel;
			}
			public uint Here { get { return this.here; } }
			public uint There { get { return this.there; } }
		}
		#endregion

		#region pixel and pointer helpers
		/// <summary>
		/// Turns a LabelFunction into three output levels: one for pixels outside any run, one for
		/// runs whose decision is false and one for runs whose decision is true. FillHoles writes
		/// non-run pixels and unflagged runs as ones and runs flagged at the border as zero.
		/// MarkObjects and Scrap write non-run pixels as zero and swap the two run values on
		/// KeepIfMarked or KeepIfAreaInRange. LabelImage leaves all three at 0.
		/// </summary>
		class PrepareOutputValues
		{
			int label0;
			int decisionFalse;
			int decisionTrue;
			public PrepareOutputValues(LabelFunction func)
			{
				switch (func.AppType)
				{
					case LabelApp.FillHoles:
						this.label0 = 1;
						this.decisionFalse = 1;
						this.decisionTrue = 0;
						return;
					case LabelApp.MarkObjects:
						this.label0 = 0;
						this.decisionFalse = func.KeepIfMarked ? 0 : 1;
						this.decisionTrue = func.KeepIfMarked ? 1 : 0;
						return;
					case LabelApp.Scrap:
						this.label0 = 0;
						this.decisionFalse = func.KeepIfAreaInRange ? 0 : 1;
						this.decisionTrue = func.KeepIfAreaInRange ? 1 : 0;
						return;
					case LabelApp.LabelImage:
						return;
				}
			}
			/// <summary>
			/// Each nonzero level becomes the all-ones value of the pixel width and zero stays
			/// zero: 0xFF, 0xFFFF or 0xFFFFFFFF in the three overloads.
			/// </summary>
			public void OutputValues(out byte label0Val, out byte decisionFalseVal, out byte decisionTrueVal)
			{
				label0Val = (byte)(this.label0 == 0 ? 0 : 0xFF);
				decisionFalseVal = (byte)(this.decisionFalse == 0 ? 0 : 0xFF);
				decisionTrueVal = (byte)(this.decisionTrue == 0 ? 0 : 0xFF);
			}
			public void OutputValues(out ushort label0Val, out ushort decisionFalseVal, out ushort decisionTrueVal)
			{
				label0Val = (ushort)(this.label0 == 0 ? 0 : 0xFFFF);
				decisionFalseVal = (ushort)(this.decisionFalse == 0 ? 0 : 0xFFFF);
				decisionTrueVal = (ushort)(this.decisionTrue == 0 ? 0 : 0xFFFF);
			}
			public void OutputValues(out uint label0Val, out uint decisionFalseVal, out uint decisionTrueVal)
			{
				label0Val = (uint)(this.label0 == 0 ? 0 : 0xFFFFFFFF);
				decisionFalseVal = (uint)(this.decisionFalse == 0 ? 0 : 0xFFFFFFFF);
				decisionTrueVal = (uint)(this.decisionTrue == 0 ? 0 : 0xFFFFFFFF);
			}
		}
		#endregion

		#region pass1_labeling
		public partial class Pass1_LabelTile
		{
			#region inner classes
			/// <summary>
			/// One image row, held as the ordered start and end positions of its runs and closed by
			/// Trans.Sentinel. Next reads sequentially, so Reset must come before each pass over
			/// the line.
			/// </summary>
			class TransLine
			{
				List<Trans> transes;
				int readIndex;
				public TransLine() { this.transes = new List<Trans>(); }
				public void AddTrans(Trans trans)
				{
					this.transes.Add(trans);
				}
				public void AddTrans(int position)
				{
					this.transes.Add(new Trans(position));
				}
				public void Reset()
				{
					this.readIndex = 0;
				}
				public Trans Next()
				{
					return this.transes[this.readIndex++];
				}
				/// <summary>
				/// first is the opening transition of the leftmost run and last is the closing
				/// transition of the rightmost run, which sits just before the sentinel. An empty
				/// row gives the sentinel as first and null as last.
				/// </summary>
				public void FirstLast(out Trans first, out Trans last)
				{
					last = null;
					first = this.transes[0];
					if (first == Trans.Sentinel)
					{
						return;
					}
					int lastIndex = this.transes.Count - 2;
					if (lastIndex >= 0)
					{
						last = this.transes[lastIndex];
					}
					else
					{
						throw new FillScrapMarkHelper2dException();
					}
				}
			}
			/// <summary>
			/// A run boundary at column Pos. Path links boundaries into a closed contour, and Label
			/// receives the label of that contour.
			/// </summary>
			class Trans
			{
				int idTrans;
				int position;
				int line;
				/// <summary>
				/// Pos int.MaxValue is larger than any column. So when two rows are merged, the
				/// sentinel is never taken before a real transition, and two sentinels meeting end
				/// the merge.
				/// </summary>
				static readonly Trans sentinel = new Trans(int.MaxValue);
				public Trans Path;
				public uint Label;
				public Trans(int position)
				{
					this.position = position;
					this.line = -1;
					this.idTrans = Identifier.FetchNew();
				}
				public Trans(int position, int line)
				{
					this.position = position;
					this.line = line;
					this.idTrans = Identifier.FetchNew();
				}
				public int Pos { get { return this.position; } }
				public static Trans Sentinel { get { return Trans.sentinel; } }
				/// <summary>
				/// Trans does not override Equals here, so this is a reference comparison with the
				/// one shared sentinel.
				/// </summary>
				public bool IsSentinel { get { return this.Equals(Trans.sentinel); } }

				/// <summary>
				/// Follows Path from this boundary until it returns here, labelling each boundary
				/// on the way; a null link means the contour is not closed and throws.
				/// </summary>
				public void LabelContour(uint label)
				{
					Trans now = this;
					do
					{
						if (null == now)
						{
							throw new FillScrapMarkHelper2dException();
						}
						now.Label = label;
						now = now.Path;
					} while (now != this);
				}
			}
			/// <summary>
			/// Node of the ring of open boundaries between the upper and the lower row. Mate is the
			/// fence at the other end of the same open contour, and Cont collects the posts of
			/// contours closed inside it. A null next makes a one-node ring.
			/// </summary>
			class Fence
			{
				int idFence;
				public Fence Next;
				public Fence Mate;
				public Loops Cont;
				public Fence(Fence next)
				{
					this.Next = next ?? this;
					this.Cont = new Loops();
					this.idFence = Identifier.FetchNew();
				}
			}
			/// <summary>
			/// Entry point of a closed contour. Cont is the very Loops object of its fence, not a
			/// copy, so contours moved into that fence later are also reached through this post.
			/// </summary>
			class Post
			{
				int idPost;
				public Trans Entry;
				public Loops Cont;
				public Post(Fence fence, Trans entry)
				{
					this.Cont = fence.Cont;
					this.Entry = entry;
					this.idPost = Identifier.FetchNew();
				}
			}
			class Loops
			{
				List<Post> posts = new List<Post>();
				public void Take(Post post)
				{
					this.posts.Add(post);
				}
				public void Take(Loops more)
				{
					this.posts.AddRange(more.posts);
				}
				public List<Post> Posts
				{
					get
					{
						return this.posts;
					}
				}
			}
			// use that LocalLabel thing
			static class LocalLabel
			{
				/// <summary>
				/// Counter behind local labels: after Reset, Fresh returns 1, 2, 3 and so on, and
				/// Last gives the number issued, which AssignLabels returns.
				/// </summary>
				[ThreadStatic]
				static uint currentLabel;
				public static void Reset() { currentLabel = 0; }
				public static uint Fresh() { return ++currentLabel; }
				public static uint Last() { return currentLabel; }
			}
			static class Identifier
			{
				static int ident = 0;
				public static int FetchNew() { return ++ident; }
			}
			#endregion
			/// <summary>
			/// Row width used when writing output lines and when testing whether the rightmost run
			/// ends at the right border.
			/// </summary>
			int TransWidth { get; set; }
			/// <summary>
			/// filled, left, right and actFence are the merge state of ConnectTransLines, read and
			/// changed by Insert, Extend and Remove. filled flips on each Extend, so it is the
			/// parity of the continuing boundaries passed so far in the row. ConnectTransLines has
			/// locals with the same names; this.left and this.right are the pair handed to the
			/// three steps.
			/// </summary>
			bool filled;
			Trans left;
			Trans right;
			/// <summary>
			/// Ring head from which every ConnectTransLines call starts.
			/// </summary>
			Fence rootFence;
			Fence actFence;

			/// <summary>
			/// Whole-image path: contours, labels, decisions, then output, with no joining across
			/// tiles.
			/// </summary>
			public void ProcessSingleImage(LabelFunction func, Image2dData input, Image2dData markers, Image2dData output)
			{
				Post transRoot;
				TransLine[] transImage = MakeContours(func, input, out transRoot);
				uint lastLabel = AssignLabels(transRoot);
				CompAttr attributes = SingleImageComputeDecisions(func, transImage, lastLabel, markers);
				SingleImageTransitionsToOutputNew(func, transImage, attributes, output);
			}

			/// <summary>
			/// Tile path of pass 1. Every application ends in MakeLabelImage, which writes the
			/// tile's local labels into labels for Pass2_LabelConnect; the switch fills attributes
			/// before that. FillHoles flags labels that touch a real image border. Scrap stores the
			/// areas of labels touching an inner tile border in LabelsAndAreas, then reuses the
			/// bits for the tile-local area decision. MarkObjects flags labels that carry a marker.
			/// Any other AppType throws.
			/// </summary>
			public void MakeLabeledTileAndAttributes(LabelFunction func, TileMargins margins, Image2dData input, Image2dData markers, Image2dData labels, out CompAttr attributes)
			{
				bool[] margs = margins.RealMargins;
				Post transRoot;
				TransLine[] transTile = MakeContours(func, input, out transRoot);
				uint lastLabel = AssignLabels(transRoot);
				CatchError(10, String.Format("Tile ({0} {1}) LastLabel {2}", margins.TileIndexX, margins.TileIndexY, lastLabel));
				attributes = new CompAttr(lastLabel);
				attributes.TileIndexX = margins.TileIndexX;
				attributes.TileIndexY = margins.TileIndexY;
				switch (func.AppType)
				{
					case LabelApp.FillHoles:
						FlagLabelsAtMargins(transTile, margs, true, attributes);
						DebugPrintDecisionTable(attributes.Decisions);
						// no break here; LabelImage is handled below
						goto case LabelApp.LabelImage;
					case LabelApp.Scrap:
						ComputeAreas(transTile, attributes);
						FlagLabelsAtMargins(transTile, margs, false, attributes);
						attributes.SavePotentiallyGlobalAreas();
						attributes.ClearDecisions();
						attributes.DecisionsFromLongAttributes(func.AreaLow, func.AreaHigh);
						// no break here; LabelImage is handled below
						goto case LabelApp.LabelImage;
					case LabelApp.MarkObjects:
						FlagLabelsWithMarkerInMarkerImage(transTile, markers, attributes);
						DebugPrintDecisionTable(attributes.Decisions);
						// no break here; LabelImage is handled below
						goto case LabelApp.LabelImage;
					default:
						throw new FillScrapMarkHelper2dException();
					case LabelApp.LabelImage:
						MakeLabelImage(transTile, labels);
						DebugCheckBordersInside(labels);
						return;
				}
			}

			/// <summary>
			/// Same decisions as the tile path, applied to the whole image: null margins count all
			/// four sides, and Scrap decides on area alone.
			/// </summary>
			private CompAttr SingleImageComputeDecisions(LabelFunction func, TransLine[] transImage, uint nlabels, Image2dData markers)
			{
				CompAttr attributes = new CompAttr(nlabels);
				switch (func.AppType)
				{
					case LabelApp.FillHoles:
						FlagLabelsAtMargins(transImage, null, true, attributes);
						// no break here; LabelImage is handled below
						goto case LabelApp.LabelImage;
					case LabelApp.Scrap:
						ComputeAreas(transImage, attributes);
						attributes.DecisionsFromLongAttributes(func.AreaLow, func.AreaHigh);
						// no break here; LabelImage is handled below
						goto case LabelApp.LabelImage;
					case LabelApp.MarkObjects:
						FlagLabelsWithMarkerInMarkerImage(transImage, markers, attributes);
						// no break here; LabelImage is handled below
						goto case LabelApp.LabelImage;
					default:
						throw new FillScrapMarkHelper2dException();
					case LabelApp.LabelImage:
						return attributes;
				}
			}
			
			#region pixel and pointer helpers
			/// <summary>
			/// Writes one output row. Every pixel first gets label0Val; then each run [start, end)
			/// gets its label, cast to the pixel type, for LabelImage, or else the value for its
			/// decision bit. transline is read with Next from its current position, so it must be
			/// reset beforehand; transpos and translab are scratch pairs of length 2. Runs [1,3)
			/// and [4,5) in a row of 5 leave columns 0 and 3 at label0Val.
			/// </summary>
			unsafe private void TranslineToOutput(LabelFunction func, TransLine transline, CompAttr attribs, byte* outputline, int[] transpos, uint[] translab, byte label0Val, byte decisionFalseVal, byte decisionTrueVal)
			{
				bool labelImage = func.AppType == LabelApp.LabelImage;
				int k;
				for (k = 0; k < this.TransWidth; k++)
				{
					outputline[k] = label0Val;
				}
				// ------------------------------------------------------------
				Trans routtrans = transline.Next();
				// transdir alternates 0 and 1: slot 0 takes a run's start, slot 1 its end, and the
				// run is written when the end arrives.
				int transdir = 0;
				while (!routtrans.IsSentinel)
				{
					transpos[transdir] = routtrans.Pos;
					translab[transdir] = routtrans.Label;
					if (transdir == 1)
					{
						if (translab[1] != translab[0])
						{
							throw new FillScrapMarkHelper2dException();
						}
						if (labelImage)
						{
							byte llab = (byte)(translab[0]);
							for (int i1 = transpos[0]; i1 < transpos[1]; i1++)
							{
								outputline[i1] = llab;
							}
						}
						else
						{
							bool decis = attribs.GetDecision(translab[0]);
							byte decisval = decis ? decisionTrueVal : decisionFalseVal;
							for (int i1 = transpos[0]; i1 < transpos[1]; i1++)
							{
								outputline[i1] = decisval;
							}
						}
					}
					transdir = 1 - transdir;
					routtrans = transline.Next();
				}
			}
			/// <summary>
			/// Same as the byte overload, for 16-bit pixels.
			/// </summary>
			unsafe private void TranslineToOutput(LabelFunction func, TransLine transline, CompAttr attribs, UInt16* outputline, int[] transpos, uint[] translab, UInt16 label0Val, UInt16 decisionFalseVal, UInt16 decisionTrueVal)
			{
				bool labelImage = func.AppType == LabelApp.LabelImage;
				int k;
				for (k = 0; k < this.TransWidth; k++)
				{
					outputline[k] = label0Val;
				}
				// ------------------------------------------------------------
				Trans routtrans = transline.Next();
				int transdir = 0;
				while (!routtrans.IsSentinel)
				{
					transpos[transdir] = routtrans.Pos;
					translab[transdir] = routtrans.Label;
					if (transdir == 1)
					{
						if (translab[1] != translab[0])
						{
							throw new FillScrapMarkHelper2dException();
						}
						if (labelImage)
						{
							UInt16 llab = (UInt16)(translab[0]);
							for (int i1 = transpos[0]; i1 < transpos[1]; i1++)
							{
								outputline[i1] = llab;
							}
						}
						else
						{
							bool decis = attribs.GetDecision(translab[0]);
							UInt16 decisval = decis ? decisionTrueVal : decisionFalseVal;
							for (int i1 = transpos[0]; i1 < transpos[1]; i1++)
							{
								outputline[i1] = decisval;
							}
						}
					}
					transdir = 1 - transdir;
					routtrans = transline.Next();
				}
			}
			/// <summary>
			/// Same as the byte overload, for 32-bit pixels, where the label is written without
			/// narrowing.
			/// </summary>
			unsafe private void TranslineToOutput(LabelFunction func, TransLine transline, CompAttr attribs, UInt32* outputline, int[] transpos, uint[] translab, UInt32 label0Val, UInt32 decisionFalseVal, UInt32 decisionTrueVal)
			{
				bool labelImage = func.AppType == LabelApp.LabelImage;
				int k;
				for (k = 0; k < this.TransWidth; k++)
				{
					outputline[k] = label0Val;
				}
				// ------------------------------------------------------------
				Trans routtrans = transline.Next();
				int transdir = 0;
				while (!routtrans.IsSentinel)
				{
					transpos[transdir] = routtrans.Pos;
					translab[transdir] = routtrans.Label;
					if (transdir == 1)
					{
						if (translab[1] != translab[0])
						{
							throw new FillScrapMarkHelper2dException();
						}
						if (labelImage)
						{
							UInt32 llab = translab[0];
							for (int i1 = transpos[0]; i1 < transpos[1]; i1++)
							{
								outputline[i1] = llab;
							}
						}
						else
						{
							bool decis = attribs.GetDecision(translab[0]);
							UInt32 decisval = decis ? decisionTrueVal : decisionFalseVal;
							for (int i1 = transpos[0]; i1 < transpos[1]; i1++)
							{
								outputline[i1] = decisval;
							}
						}
					}
					transdir = 1 - transdir;
					routtrans = transline.Next();
				}
			}
			#endregion

			#region main algorithm
			/// <summary>
			/// Records a transition wherever the pixel, inverted if asked, differs from the state
			/// before it, starting from background before column 0. A run that reaches the row end
			/// is closed at length, so transitions always come in pairs, and the sentinel follows.
			/// Row 0 1 1 0 1 gives 1, 3, 4, 5, sentinel with invert false, and 0, 1, 3, 4, sentinel
			/// with invert true.
			/// </summary>
			unsafe TransLine CreateTransLine(byte* inputLine, int length, bool invert, int y)
			{
				TransLine line = new TransLine();
				bool found = false;
				for (int k = 0; k < length; k++)
				{
					bool b0 = inputLine[k] != 0;
					bool b1 = invert ? !b0 : b0;
					if (b1 != found)
					{
						found = b1;
						line.AddTrans(new Trans(k, y));
					}
				}
				if (found)
				{
					line.AddTrans(new Trans(length, y));
				}
				line.AddTrans(Trans.Sentinel);
				return line;
			}

			/// <summary>
			/// Merges the transitions of two adjacent rows from left to right, like a sorted merge,
			/// while actFence walks the fence ring. Two lower transitions with no upper one between
			/// them start a new pair of boundaries (Insert). Two upper transitions with no lower
			/// one between them end a pair (Remove). A single boundary that carries on from one row
			/// to the next is linked across (Extend). When an upper and a lower transition share a
			/// position, connect8 and filled decide which is taken first; the two connectivities
			/// use opposite orders, which decides whether runs touching only at a corner join.
			/// </summary>
			void ConnectTransLines(TransLine upper, TransLine lower, bool connect8)
			{
				upper.Reset();
				lower.Reset();
				Trans left = upper.Next();
				Trans right = lower.Next();
				actFence = rootFence;
				filled = false;
				bool goOn = true;
				while (goOn)
				{
					if (left.Pos < right.Pos)
					{
						this.left = left;
						left = upper.Next();
						if (left.Pos < right.Pos)
						{
							this.right = left;
							left = upper.Next();
							Remove();
						}
						else if (right.Pos < left.Pos)
						{
							this.right = right;
							right = lower.Next();
							Extend(true);
						}
						else if (connect8)
						{
							if (this.filled)
							{
								this.right = left;
								left = upper.Next();
								Remove();
							}
							else
							{
								this.right = right;
								right = lower.Next();
								Extend(true);
							}
						}
						else if (this.filled)
						{
							this.right = right;
							right = lower.Next();
							Extend(true);
						}
						else
						{
							this.right = left;
							left = upper.Next();
							Remove();
						}
					}
					else if (right.Pos < left.Pos)
					{
						this.left = right;
						right = lower.Next();
						if (right.Pos < left.Pos)
						{
							this.right = right;
							right = lower.Next();
							this.Insert();
						}
						else if (left.Pos < right.Pos)
						{
							this.right = left;
							left = upper.Next();
							this.Extend(false);
						}
						else if (connect8)
						{
							if (this.filled)
							{
								this.right = right;
								right = lower.Next();
								this.Insert();
							}
							else
							{
								this.right = left;
								left = upper.Next();
								this.Extend(false);
							}
						}
						else if (this.filled)
						{
							this.right = left;
							left = upper.Next();
							this.Extend(false);
						}
						else
						{
							this.right = right;
							right = lower.Next();
							this.Insert();
						}
					}
					else
					{
						// Equal positions: two sentinels end the merge; otherwise one boundary
						// continues straight down and both rows advance.
						if (left.IsSentinel)
						{
							goOn = false;
						}
						else
						{
							this.left = left;
							left = upper.Next();
							this.right = right;
							right = lower.Next();
							this.Extend(true);
						}
					}
				}
			}
			/// <summary>
			/// Splices two new mated fences in after actFence, giving actFence -&gt; cent -&gt;
			/// fence -&gt; old next. It links the two new transitions by Path in the direction
			/// filled selects, then moves actFence onto fence, past both.
			/// </summary>
			void Insert()
			{
				Fence fence = new Fence(this.actFence.Next);
				Fence cent = new Fence(fence);
				this.actFence.Next = cent;
				cent.Mate = fence;
				fence.Mate = cent;
				if (this.filled)
				{
					this.left.Path = this.right;
				}
				else
				{
					this.right.Path = this.left;
				}
				this.actFence = fence;
			}

			// descend extend
			void Extend(bool filledSetRight)
			{
				// Links the upper and lower transition by Path, in the direction set by whether
				// filled equals filledSetRight. The parity then flips and actFence advances past
				// the one fence this boundary owns.
				if (this.filled == filledSetRight)
				{
					this.right.Path = this.left;
				}
				else
				{
					this.left.Path = this.right;
				}
				this.filled = !this.filled;
				this.actFence = this.actFence.Next;
			}
			/// <summary>
			/// Unlinks the two fences after actFence. If they are mates, the contour closes: its
			/// contents and a new Post for it move into the Cont of the fence that now follows. If
			/// they are not, two open contours meet: their far mates become mates of each other,
			/// and each takes over the contents of the removed fence on the other side, so the
			/// joined contour keeps everything both held.
			/// </summary>
			void Remove()
			{
				Fence cent = this.actFence.Next;
				Fence fence = cent.Next;
				this.actFence.Next = fence.Next;
				if (this.filled)
				{
					this.right.Path = this.left;
				}
				else
				{
					this.left.Path = this.right;
				}
				if (cent.Mate == fence)
				{ // contour
					fence.Next.Cont.Take(cent.Cont);                      // the contour ...
					fence.Next.Cont.Take(new Post(fence, this.right));    // ... and the compound
					cent = null;
				}
				else
				{                          // different handling for cent and fence
					Fence centMate = cent.Mate;
					Fence fenceMate = fence.Mate;
					centMate.Mate = fenceMate;
					fenceMate.Mate = centMate;
					centMate.Cont.Take(fence.Cont);
					fenceMate.Cont.Take(cent.Cont);
				}
			}

			/// <summary>
			/// Numbers all contours from 1 and returns the highest label, which is also the label
			/// count.
			/// </summary>
			uint AssignLabels(Post root)
			{
				LocalLabel.Reset();
				this.AssignLabelsOuter(root);
				uint lastLabel = LocalLabel.Last();
				return lastLabel;
			}

			/// <summary>
			/// Each post directly in innerPost's container gets a fresh label. Every post nested in
			/// it gets that same label, and the recursion numbers what lies inside those nested
			/// posts. So a region and its holes share one label, while a region inside a hole gets
			/// a label of its own.
			/// </summary>
			void AssignLabelsOuter(Post innerPost)
			{
				foreach (Post post1 in innerPost.Cont.Posts)
				{
					uint outerLabel1 = LocalLabel.Fresh();
					post1.Entry.LabelContour(outerLabel1);
					foreach (Post post2 in post1.Cont.Posts)
					{
						post2.Entry.LabelContour(outerLabel1);
						this.AssignLabelsOuter(post2);
					}
				}
			}

			/// <summary>
			/// Sets the decision bit of every label that has a run on a chosen tile side. A side is
			/// chosen when its RealMargins entry equals flagTrue: true picks sides on the image
			/// border, false picks sides shared with other tiles, and null margins pick all four.
			/// Bits are only ever set, never cleared.
			/// </summary>
			private void FlagLabelsAtMargins(TransLine[] transTile, bool[] margins, bool flagTrue, CompAttr attribs)
			{
				bool marginLeft = true;
				bool marginRight = true;
				bool marginTop = true;
				bool marginBottom = true;
				if (margins != null)
				{
					marginLeft = (margins[0] == flagTrue);
					marginRight = (margins[1] == flagTrue);
					marginTop = (margins[2] == flagTrue);
					marginBottom = (margins[3] == flagTrue);
				}

				// Top row and bottom row; with a single row the same row is scanned twice, which
				// only sets the same bits again.
				int[] dir = new int[2] { 0, transTile.Length - 1 };
				foreach (int lineInd in dir)
				{
					TransLine line = transTile[lineInd];
					line.Reset();
					int transInd = 0;
					int[] transpos = new int[2];
					uint[] translab = new uint[2];
					Trans trans = line.Next();
					while (!trans.IsSentinel)
					{
						transpos[transInd] = trans.Pos;
						translab[transInd] = trans.Label;
						if (transInd == 1)
						{
							if (translab[1] != translab[0])
							{
								throw new FillScrapMarkHelper2dException();
							}
							if ((lineInd == 0 && marginTop) || //top
								(lineInd == transTile.Length - 1 && marginBottom)) // bottom
							{
								attribs.SetDecision(translab[0], true);
							}
						}
						transInd = 1 - transInd;
						trans = line.Next();
					}
				}

				for (int lineInd = 0; lineInd < transTile.Length; lineInd++)
				{
					TransLine line = transTile[lineInd];
					Trans first, last;
					line.FirstLast(out first, out last);
					// The left side can be touched only by a run starting at column 0 and the
					// right side only by a run ending at TransWidth, so the first and last
					// transitions are enough.
					if (first != null)
					{
						if (first.Pos == 0)
						{
							if (marginLeft)
							{
								attribs.SetDecision(first.Label, true);
							}
						}
					}
					if (last != null)
					{
						if (last.Pos == this.TransWidth)
						{
							if (marginRight)
							{
								attribs.SetDecision(last.Label, true);
							}
						}
					}
				}
			}

			/// <summary>
			/// Adds each run's length to its label: runs [1,3) and [4,5) of label 2 add 2 + 1 = 3.
			/// Summed over all rows, this gives each label's area inside the tile.
			/// </summary>
			private void ComputeAreas(TransLine[] transTile, CompAttr attribs)
			{
				for (int i = 0; i < transTile.Length; i++)
				{
					TransLine line = transTile[i];
					line.Reset();
					int transInd = 0;
					int[] transpos = new int[2];
					uint[] translab = new uint[2];
					Trans trans = line.Next();
					while (!trans.IsSentinel)
					{
						transpos[transInd] = trans.Pos;
						translab[transInd] = trans.Label;
						if (transInd == 1)
						{
							if (translab[1] != translab[0])
							{
								throw new FillScrapMarkHelper2dException();
							}
							attribs.SumUp(translab[0], transpos[1] - transpos[0]);
						}
						transInd = 1 - transInd;
						trans = line.Next();
					}
				}
			}
			#endregion
		}
		#endregion

		#region pass2_globalize
		public partial class Pass2_LabelConnect
		{
			/// <summary>
			/// Fills one LabelPairs per direction, in TileGrid.Neighbor order, from the tile's
			/// label image and stores them in attributes for Pass_Condensation. invert is false for
			/// FillHoles and for background labelling and true otherwise, and goes unchanged to all
			/// four comparisons.
			/// </summary>
			public void CollectGlobalLabelPairs(LabelFunction func, Image2dData labelsTile, CompAttr attributes)
			{
				bool invert = (func.AppType != LabelApp.FillHoles) && !(func.AppType == LabelApp.LabelImage && !func.LabelForeground);
				//empty image can produce nonempty pairlist
				LabelPairs[] pairsDirections = new LabelPairs[4]; // numNeighbors
				for (int i = 0; i < 4; i++) // num neighbors
				{
					pairsDirections[i] = new LabelPairs();
					pairsDirections[i].DebugSetTileOriginAndSize(labelsTile, false);
				}
				pairsDirections[0].DebugSetTileOriginAndSize(labelsTile, true);
				DebugCheckBordersOutside(labelsTile);
				this.CornerCompareLeftBottom(invert, labelsTile, pairsDirections[0]);
				this.MarginCompareBottom(invert, labelsTile, pairsDirections[1]);
				this.CornerCompareRightBottom(invert, labelsTile, pairsDirections[2]);
				this.MarginCompareRight(invert, labelsTile, pairsDirections[3]);
				attributes.SetPairsDirections(pairsDirections);
			}
		}
		#endregion

		#region pass_condensation
		public class Pass_Condensation
		{
			/// <summary>
			/// Runs once every tile has its CompAttr with pair lists. The order matters: global
			/// labels must exist before entries are sized and filled, entries before pairs are
			/// chained, and clusters are evaluated last. For global LabelImage, final labels are
			/// first numbered tile by tile. Labels that are in no pair get no global label and keep
			/// their tile-local decision or final label.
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
					this.AssignFinalLabels(tg, attributesArray);
				}
				CatchError(String.Format("before AssignGlobalLabels"));
				int nextGlobalLabel = this.AssignGlobalLabels(tg, attributesArray);
				CatchError(String.Format("after AssignGlobalLabels"));
				CatchError("before making globalEntries");
				// Sized nextGlobalLabel so that labels 1..next-1 index it directly; slot 0 is
				// never filled, and HandleAllClusters starts at 1.
				GlobalEntry[] globalEntries = new GlobalEntry[nextGlobalLabel];
				CatchError("after making globalEntries");
				CatchError("before InitializeGlobalEntries");
				this.InitializeGlobalEntries(tg, attributesArray, globalEntries);
				CatchError("after InitializeGlobalEntries");
				CatchError("before ConnectGlobalLabelPairs");
				this.ConnectGlobalLabelPairs(tg, attributesArray, globalEntries);
				CatchError("after ConnectGlobalLabelPairs");
				CatchError("before HandleAllClusters");
				this.HandleAllClusters(func, globalEntries, tg, attributesArray);
				CatchError("after HandleAllClusters");
			}

			/// <summary>
			/// Gives every label that appears in a border pair one global label per tile, counting
			/// from 1 in tile order, and returns the next unused one. The neighbour is indexed only
			/// for directions that have pairs, so a tile's lists toward the outside of the grid
			/// must be empty. Each tile records left-bottom, bottom, right-bottom and right; the
			/// other four neighbours are covered by those tiles' own lists.
			/// </summary>
			private int AssignGlobalLabels(TileGrid tg, CompAttr[,] attributesArray)
			{
				int nextGlobalLabel = 1;
				for (int tileindX = 0; tileindX < tg.TileCountX; tileindX++)
				{
					for (int tileindY = 0; tileindY < tg.TileCountY; tileindY++)
					{
						CompAttr tileAttr = attributesArray[tileindX, tileindY];
						for (int j = 0; j < tg.NumNeighbours; j++)
						{
							if (tileAttr.PairsDirections[j].pairlist.Count > 0)
							{
								CompAttr neighborAttr = attributesArray[
									tileindX + tg.OffsetX[j], tileindY + tg.OffsetY[j]];
				                foreach (LabelPair lp in tileAttr.PairsDirections[j].pairlist)
								{
									nextGlobalLabel = tileAttr.EnterLocalGlobalTwin(lp.Here, nextGlobalLabel);
									nextGlobalLabel = neighborAttr.EnterLocalGlobalTwin(lp.There, nextGlobalLabel);
								}
							}
						}
					}
				}
				return nextGlobalLabel;
			}

			/// <summary>
			/// Numbers final labels across the whole image with x in the outer loop and y in the
			/// inner: two tiles with 3 and 2 labels get 1..3 and 4..5.
			/// </summary>
			private void AssignFinalLabels(TileGrid tg, CompAttr[,] attributesArray)
			{
				uint nextLabel = 1;
				for (int tileindX = 0; tileindX < tg.TileCountX; tileindX++)
				{
					for (int tileindY = 0; tileindY < tg.TileCountY; tileindY++)
					{
						CompAttr tileAttr = attributesArray[tileindX, tileindY];
						nextLabel = tileAttr.MakeLocalToFinalLabelTable(nextLabel);
					}
				}
			}

			private void InitializeGlobalEntries(TileGrid tg, CompAttr[,] attributesArray, GlobalEntry[] globalEntries)
			{
				for (int tileindX = 0; tileindX < tg.TileCountX; tileindX++)
				{
					for (int tileindY = 0; tileindY < tg.TileCountY; tileindY++)
					{
						CompAttr tileAttr = attributesArray[tileindX, tileindY];
						tileAttr.FillGlobalEntries(globalEntries, tg.TileIndicesToTileIdentifier(tileindX, tileindY));
					}
				}
			}

			/// <summary>
			/// For every recorded pair, joins the chains of the two global labels; ConnectGlobals
			/// leaves a pair alone when both labels are already in one chain.
			/// </summary>
			private void ConnectGlobalLabelPairs(TileGrid tg, CompAttr[,] attributesArray, GlobalEntry[] globalEntries)
			{
				for (int tileindX = 0; tileindX < tg.TileCountX; tileindX++)
				{
					for (int tileindY = 0; tileindY < tg.TileCountY; tileindY++)
					{
						CompAttr tileAttr = attributesArray[tileindX, tileindY];
						LabelPairs[] pairsDirection = tileAttr.PairsDirections;
						for (int neighbor = 0; neighbor < tg.NumNeighbours; neighbor++)
						{
							LabelPairs labelPairs = tileAttr.PairsDirections[neighbor];
							if (labelPairs.pairlist.Count > 0)
							{
								CompAttr neighborAttr = attributesArray[tileindX + tg.OffsetX[neighbor], tileindY + tg.OffsetY[neighbor]];
								foreach (LabelPair lpair in labelPairs.pairlist)
								{
									int globalLabelCentral = tileAttr.GetGlobalLabel(lpair.Here);
									int globalLabelNeighbor = neighborAttr.GetGlobalLabel(lpair.There);
									this.ConnectGlobals(globalEntries, globalLabelCentral, globalLabelNeighbor);
								}
							}
						}
					}
				}
			}

			/// <summary>
			/// Walks each circular chain once. The first walk merges member attributes in
			/// AttributeCollector; the second writes the cluster's decision or final label back to
			/// every member's tile and sets GlobalChain to 0, so members reached later by the outer
			/// loop are skipped. For Scrap, pieces of 40 and 70 pixels with range 50..100 sum to
			/// 110, and all pieces are cleared, though 70 alone was in range.
			/// </summary>
			private void HandleAllClusters(LabelFunction func, GlobalEntry[] globalEntries, TileGrid tg, CompAttr[,] attributesArray)
			{
				AttributeCollector ca = new AttributeCollector(func);
				for (int globalLabel = 1; globalLabel < globalEntries.Length; globalLabel++)
				{
					int globalLabel1;
					int nextGlobalLabel = globalEntries[globalLabel1 = globalLabel].GlobalChain;
					if (nextGlobalLabel != 0)
					{
						ca.Reset();
						int globalEntry = globalLabel1;
						int gen;
						do
						{
							gen = globalEntry;
							CompAttr attrib = this.AttributesFromTileIdentifier(globalEntries[gen].TileIdentifier, tg, attributesArray);
							uint localLabel = globalEntries[gen].LocalLabel;
							ca.SumAttribute(attrib, localLabel);
							globalEntry = globalEntries[globalEntry].GlobalChain;
						} while (globalEntry != globalLabel1);
						uint finalLabel = 0;
						bool goodCluster = false;
						// True only for global labelling, the same case in which AssignFinalLabels
						// built the tables that SetFinalLabel writes into.
						bool labelImage = func.AppType == LabelApp.LabelImage && !func.LocalLabelsOnly;
						if (labelImage)
						{
							finalLabel = ca.FinalLabel();
						}
						else
						{
							goodCluster = ca.Decision();
						}
						globalEntry = globalLabel1;
						do
						{
							gen = globalEntry;
							CompAttr attrib = this.AttributesFromTileIdentifier(globalEntries[gen].TileIdentifier, tg, attributesArray);
							uint localLabel = globalEntries[gen].LocalLabel;
							if (labelImage)
							{
								attrib.SetFinalLabel(localLabel, finalLabel);
							}
							else
							{
								attrib.SetDecision(localLabel, goodCluster);
							}
							globalEntry = globalEntries[globalEntry].GlobalChain;
							// Zeroing after the successor is read keeps the walk intact while
							// marking the entry as handled.
							globalEntries[gen].GlobalChain = 0;
						} while (globalEntry != globalLabel1);
					}
				}
			}

			/// <summary>
			/// Chains are circular lists through GlobalChain. Swapping the successors of two nodes
			/// merges two lists but splits a single list in two. So the swap happens at once when
			/// either node is alone, and otherwise only after a walk of the central list shows the
			/// neighbour is not in it. Joining 1-&gt;2-&gt;1 and 3-&gt;3 at 1 and 3 gives
			/// 1-&gt;3-&gt;2-&gt;1.
			/// </summary>
			private void ConnectGlobals(GlobalEntry[] globalEntries, int centralGlobalLabel, int neighbourGlobalLabel)
			{
				int central = globalEntries[centralGlobalLabel].GlobalChain;
				int neighbor = globalEntries[neighbourGlobalLabel].GlobalChain;
				if (central == centralGlobalLabel || neighbor == neighbourGlobalLabel)
				{
					globalEntries[centralGlobalLabel].GlobalChain = neighbor;
					globalEntries[neighbourGlobalLabel].GlobalChain = central;
				}
				else
				{
					int gen;
					for (gen = central; gen != centralGlobalLabel; gen = globalEntries[gen].GlobalChain)
					{
						if (gen == neighbourGlobalLabel)
						{
							break;
						}
					}
					if (gen != neighbourGlobalLabel)
					{
						globalEntries[centralGlobalLabel].GlobalChain = neighbor;
						globalEntries[neighbourGlobalLabel].GlobalChain = central;
					}
				}
			}

			private CompAttr AttributesFromTileIdentifier(int tileIdentifier, TileGrid tg, CompAttr[,] attributesArray)
			{
				int tileIndexX, tileIndexY;
				tg.TileIdentifierToTileIndices(tileIdentifier, out tileIndexX, out tileIndexY);
				return attributesArray[tileIndexX, tileIndexY];
			}

			#region inner defs
			/// <summary>
			/// Neighbour offsets in Neighbor order: left-bottom (-1,+1), bottom (0,+1),
			/// right-bottom (+1,+1), right (+1,0). Tile identifiers are row-major: with 3 tiles per
			/// row, tile (2,1) is 1*3+2 = 5, and 5 maps back to (2,1).
			/// </summary>
			private class TileGrid
			{
				public enum Neighbor { LeftBottom, Bottom, RightBottom, Right };
				int tileCountX;
				int tileCountY;
				public int TileCountX { get { return this.tileCountX; } }
				public int TileCountY { get { return this.tileCountY; } }
				public readonly int NumNeighbours = 4;
				public readonly int[] OffsetX = new int[4] { -1, 0, 1, 1 };
				public readonly int[] OffsetY = new int[4] { 1, 1, 1, 0 };
				public TileGrid(int tileCountX, int tileCountY)
				{
					this.tileCountX = tileCountX;
					this.tileCountY = tileCountY;
				}
				public void TileIdentifierToTileIndices(int tileIdentifier, out int tileIndexX, out int tileIndexY)
				{
					tileIndexX = tileIdentifier % this.TileCountX;
					tileIndexY = tileIdentifier / this.TileCountX;
				}
				public int TileIndicesToTileIdentifier(int tileIndexX, int tileIndexY)
				{
					int ident = tileIndexY * this.TileCountX + tileIndexX;
					return ident;
				}
			}

			/// <summary>
			/// Merges the per-tile attributes of one cluster after Reset. FillHoles and MarkObjects
			/// OR the decision bits, so one flagged piece flags the whole cluster. Scrap sums the
			/// areas and tests them inclusively against AreaLow and AreaHigh. LabelImage keeps the
			/// largest final label of the pieces, so merged regions take that label and the smaller
			/// labels stay unused.
			/// </summary>
			private class AttributeCollector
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
					this.oredDecisions = false;
					this.longattribute = 0;
					this.finalLabel = 0;
				}
				public void SumAttribute(CompAttr attributes, uint label)
				{
					switch (this.func.AppType)
					{
						case LabelApp.FillHoles:
						case LabelApp.MarkObjects:
							this.oredDecisions = this.oredDecisions || attributes.GetDecision(label);
							return;
						case LabelApp.Scrap:
							this.longattribute += attributes.GetLongAttribute(label);
							return;
						case LabelApp.LabelImage:
							if (!this.func.LocalLabelsOnly)
							{
								this.finalLabel = Math.Max(this.finalLabel, attributes.GetFinalLabel(label));
							}
							return;
						default:
							throw new FillScrapMarkHelper2dException();
					}
				}
				public uint FinalLabel() { return this.finalLabel; }
				public bool Decision()
				{
					switch (this.func.AppType)
					{
						case LabelApp.FillHoles:
						case LabelApp.MarkObjects:
							return this.oredDecisions;
						case LabelApp.Scrap:
							return this.longattribute >= this.func.AreaLow && this.longattribute <= this.func.AreaHigh;
						case LabelApp.LabelImage:
							return false;
						default:
							throw new FillScrapMarkHelper2dException();
					}
				}
			}
			#endregion
		}
		#endregion

		#region pass3_recompute
		public class Pass3_ComputeOutput
		{
			public void ComputeOutputTileNew(LabelFunction func, Image2dData labels, Image2dData input, Image2dData output, CompAttr attributes)
			{
				throw new FillScrapMarkHelper2dException();
			}
		}
#endregion
	}
}
