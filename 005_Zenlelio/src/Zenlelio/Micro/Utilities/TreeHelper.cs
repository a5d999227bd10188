/*
 * Generic tree walks: breadth-first and depth-first traversal over nodes whose children come from
 * a delegate or from the node itself as a sequence, plus ancestor walks that follow a parent
 * delegate until it returns null. For a root A with children B and C, where B has child D,
 * breadth-first yields A, B, C, D and depth-first yields A, B, D, C.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Utilities
{
    public static class TreeHelper
    {
		public static IEnumerable<TNode> TraverseBreadthFirst<TNode>( TNode root ) where TNode : IEnumerable<TNode>
		{
			// Each node enumerates its own children.
			return TraverseBreadthFirst<TNode>( root, node => node );
		}

		public static IEnumerable<TNode> TraverseBreadthFirst<TNode>( TNode root, Func<TNode, IEnumerable<TNode>> getDirectChildren )
		{
			// This method is an iterator, so the check runs only when enumeration starts, unlike
			// in TraverseDepthFirst.
			if( getDirectChildren == null )
				throw new ArgumentNullException( "getDirectChildren" );

			var queue = new Queue<TNode>();
			queue.Enqueue( root );
			TNode node = default(TNode);
			while( queue.Count > 0 )
			{
				node = queue.Dequeue();
				yield return node;

				// A null node is still yielded but is never expanded.
				if( ReferenceEquals( node, null ) )
					continue;

				var directChildren = getDirectChildren( node );
				foreach( var child in directChildren )
					queue.Enqueue( child );
			}
		}

		public static IEnumerable<TNode> DescendantsAndSelf<TNode>( this TNode root ) where TNode : IEnumerable<TNode>
		{
			return TraverseDepthFirst( root );
		}

		public static IEnumerable<TNode> Descendants<TNode>( this TNode root ) where TNode : IEnumerable<TNode>
		{
			return root.DescendantsAndSelf().Skip( 1 );
		}

		public static IEnumerable<TNode> AncestorsAndSelf<TNode>( TNode node, Func<TNode, TNode> getParent )
		{
			// A null start yields a single null, so GetRoot returns null instead of failing on an
			// empty sequence.
			if( ReferenceEquals( node, null ) )
				return Enumerable.Repeat( node, 1 );

			return AncestorsAndSelfCore( node, getParent );
		}

		private static IEnumerable<TNode> AncestorsAndSelfCore<TNode>( TNode node, Func<TNode, TNode> getParent )
		{
			if( ReferenceEquals( node, null ) )
				yield break;

			yield return node;
			// The recursion nests one iterator per ancestor, so each element of a deep chain
			// passes through every level.
			foreach( TNode parentNode in AncestorsAndSelfCore( getParent( node ), getParent ) )
				yield return parentNode;
		}

		public static IEnumerable<TNode> Ancestors<TNode>( TNode node, Func<TNode, TNode> getParent )
		{
			return AncestorsAndSelf( node, getParent ).Skip( 1 );
		}

		public static TNode GetRoot<TNode>( TNode node, Func<TNode, TNode> getParent )
		{
			return AncestorsAndSelf( node, getParent ).Last();
		}

		public static IEnumerable<TNode> TraverseDepthFirst<TNode>( TNode root ) where TNode : IEnumerable<TNode>
		{
			return TraverseDepthFirst( root, node => node );
		}

		public static IEnumerable<TNode> TraverseDepthFirst<TNode>( TNode root, Func<TNode, IEnumerable<TNode>> getDirectChildren )
		{
			// Checked eagerly here, before the iterator in TraverseDepthFirstCore runs.
			if( getDirectChildren == null )
				throw new ArgumentNullException( "getDirectChildren" );

			return TraverseDepthFirstCore( root, getDirectChildren );
		}

		private static IEnumerable<TNode> TraverseDepthFirstCore<TNode>( TNode root, [NotNull] Func<TNode, IEnumerable<TNode>> getDirectChildren )
		{
			// The root is yielded before the null check, so a null root produces one null element.
			yield return root;

			if( ReferenceEquals( root, null ) )
				yield break;

			var directChildren = getDirectChildren( root );
			var indirectChildren = directChildren.SelectMany( child => TraverseDepthFirstCore( child, getDirectChildren ) );
			foreach( TNode child in indirectChildren )
				yield return child;
		}
    }
}
