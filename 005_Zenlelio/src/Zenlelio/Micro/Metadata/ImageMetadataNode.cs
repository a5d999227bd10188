/*
 * Stores metadata nodes, each tagged with SubsetBounds over image dimensions, and finds, filters,
 * copies and serializes them by those bounds. Open returns the first node whose bounds match, or
 * creates and adds one when none does. The subset queries return new collections that hold the
 * same node instances. CompactAndAlign renumbers the non-XY dimension starts of all nodes to close
 * gaps, and can shift X and Y relative to the union. The XML form writes one "MetadataNode"
 * element per node, holding the base metadata followed by the bounds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using CyriTix;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata
{
	/// <summary>
	/// The ImageMetadataNode uses the image subset bounds to support multi-dimensional metadata, e.g. image channel, Z-section, etc.
	/// </summary>

	[DebuggerDisplay("ImageMetadataNode: {Bounds}")]
	public class ImageMetadataNode : ImageMetadataNodeStore
	{
		/// <summary>
		/// Created on first read of Bounds, so Bounds never returns null.
		/// </summary>
		private SubsetBounds bounds;

		public ImageMetadataNode()
		{
		}

		public ImageMetadataNode(SubsetBounds bounds)
		{
			// The constructor keeps a clone, so later changes to the caller's bounds do not affect
			// this node.
			this.bounds = bounds.Clone();
		}

		public SubsetBounds Bounds
		{
			get
			{
				if (bounds == null)
					bounds = new SubsetBounds();
				return bounds;
			}
		}

		public void SetNewBounds(SubsetBounds bounds)
		{
			// Unlike the constructor, this keeps the given instance, so the node and the caller
			// share it.
			this.bounds = bounds;
		}

		public ImageMetadataNode Clone()
		{
			var o = new ImageMetadataNode();
			AddClonedItems(o);
			return o;
		}

		protected override void AddClonedItems(MetadataStore store)
		{
			base.AddClonedItems(store);
			var o = store as ImageMetadataNode;
			if (o != null)
			{
				// Reads Bounds rather than the field, so a node without bounds gives an empty
				// clone instead of null.
				o.bounds = Bounds.Clone();
			}
		}

		protected override void SaveToXmlCore(IXStorage st)
		{
			base.SaveToXmlCore(st);
			// Bounds are written after the base data, matching the load order below.
			Bounds.SaveToXml(st);
		}

		protected override void LoadFromXmlCore(IXStorage st)
		{
			base.LoadFromXmlCore(st);
			st.LoadElementData(Bounds);
		}
	}

	public class ImageMetadataNodeCollection : FreezableObservableCollection<ImageMetadataNode>, IXPersistable
	{
		public ImageMetadataNodeCollection()
		{
		}

		public string Xml
		{
			get { return this.GetXmlString("MetadataNodes"); }
		}

		public ImageMetadataNode Open(SubsetBounds bounds)
		{
			// Any node with matching bounds is accepted.
			return Open(bounds, t => true);
		}
		
		public ImageMetadataNode Open(SubsetBounds bounds, Predicate<ImageMetadataNode> match)
		{
			foreach (var node in this)
			{
				if (node.Bounds.Matches(bounds)
					&& match(node))
					return node;
			}
			// A miss always adds a new node, so Open never returns null and may grow the
			// collection.
			var result = new ImageMetadataNode(bounds);
			Add(result);
			return result;
		}

		public bool Contains(SubsetBounds bounds)
		{
			foreach (var node in this)
			{
				// Uses the ExcludeInvalidDimensions comparison, unlike Open and GetExactSubset,
				// which use the default one.
				if (node.Bounds.Matches(bounds, SubsetComparisonMode.ExcludeInvalidDimensions))
					return true;
			}
			return false;
		}

		// Summary:
		//     Subset with intersecting bounds.
		public ImageMetadataNodeCollection GetSubset(SubsetBounds bounds)
		{
			var result = new ImageMetadataNodeCollection();
			foreach (var node in this)
			{
				if (node.Bounds.IntersectsWith(bounds))
				{
					result.Add(node);
				}
			}
			return result;
		}

		// Summary:
		//     Subset with exact bounds.
		public ImageMetadataNodeCollection GetExactSubset(SubsetBounds bounds)
		{
			var result = new ImageMetadataNodeCollection();
			foreach (var node in this)
			{
				if (node.Bounds.Matches(bounds))
				{
					result.Add(node);
				}
			}
			return result;
		}
		
		public ImageMetadataNodeCollection GetSubset(SubsetBounds bounds, Predicate<ImageMetadataNode> match)
		{
			var result = new ImageMetadataNodeCollection();
			foreach (var node in this)
			{
				if (node.Bounds.IntersectsWith(bounds))
				{
					// A null predicate keeps every intersecting node.
					if (match == null || match(node))
						result.Add(node);
				}
			}
			return result;
		}

		public ImageMetadataNodeCollection Clone()
		{
			var result = new ImageMetadataNodeCollection();
			foreach (var node in this)
			{
				result.Add(node.Clone());
			}
			return result;
		}

		public bool[] CompactAndAlign(bool alignXY)
		{
			// The union of all node bounds gives the full range of starts in each dimension.
			SubsetBounds bounds = new SubsetBounds();
			foreach (var node in this)
				bounds.Union(node.Bounds, false);
			{
				// Indexed by the original C start, so its length is the union's StartC plus SizeC.
				bool[] usedCs = new bool[bounds.StartC + bounds.SizeC];

				// Get the used Cs
				var dict = new Dictionary<ImageDimension, Tuple<ImageDimensionRange, bool[], int[]>>();
				{
					foreach (ImageDimensionRange item in bounds)
					{
						if (item.Dimension == ImageDimension.X || item.Dimension == ImageDimension.Y)
							continue;
						var len = item.Start + item.Size - bounds.GetStart(item.Dimension);
						bool[] used = new bool[len];
						int[] oldCs = new int[len];
						dict[item.Dimension] = new Tuple<ImageDimensionRange, bool[], int[]>(item, used, oldCs);
					}
					foreach (var node in this)
					foreach (ImageDimensionRange item in node.Bounds)
					{
						if (item.Dimension == ImageDimension.X || item.Dimension == ImageDimension.Y)
							continue;
						var tuple = dict[item.Dimension];
						// Marks only each node's start, as an offset from the union start in that
						// dimension.
						tuple.Item2[item.Start - tuple.Item1.Start] = true;
					}
					foreach (KeyValuePair<ImageDimension, Tuple<ImageDimensionRange, bool[], int[]>> item in dict)
					{
						int number = 0;
						for (int i = 0; i < item.Value.Item2.Length; ++i)
						{
							// Used positions get consecutive new numbers; with union start 0 and C
							// starts 0, 2 and 5, the mapping is 0 to 0, 2 to 1 and 5 to 2.
							if (item.Value.Item2[i])
								item.Value.Item3[i] = (number++);
						}
					}
					// Now set the new Cs (remove unused gaps in C)
					foreach (var node in this)
					foreach (ImageDimensionRange item in node.Bounds)
					{
						if (item.Dimension == ImageDimension.X || item.Dimension == ImageDimension.Y)
							continue;
						var tuple = dict[item.Dimension];
						// usedCs is marked with the C start before that start is renumbered below.
						if (item.Dimension == ImageDimension.C)
							usedCs[item.Start] = true;
						// Each non-XY start becomes its compact number, so the smallest used start
						// in every dimension becomes 0.
						node.Bounds.SetStart(item.Dimension, tuple.Item3[item.Start - bounds.GetStart(item.Dimension)]);
					}
					if (alignXY)
					{
						foreach (var node in this)
						{
							// Only valid X or Y ranges are shifted, by the union's start, so they
							// become relative to the union.
							if (node.Bounds.ValidX)
								node.Bounds.StartX -= bounds.StartX;
							if (node.Bounds.ValidY)
								node.Bounds.StartY -= bounds.StartY;
						}
					}
					// The returned array shows which original C positions held a node start.
					return usedCs;
				}
			}
		}

		#region -- XML Serialization --

		public void LoadFromXml(IXStorage st)
		{
			// Existing nodes are dropped first, so loading replaces the collection.
			Clear();
			foreach (var element in st.GetElements("MetadataNode"))
			{
				var node = new ImageMetadataNode();
				element.LoadElementData(node);
				Add(node);
			}
		}

		public void SaveToXml(IXStorage st)
		{
			// Existing child nodes are removed first, so saving does not append duplicates.
			st.RemoveNodes();
			foreach (var node in this)
			{
				var element = st.AddElement("MetadataNode");
				element.SaveElementData(node);
			}
		}

		#endregion
	}
}
