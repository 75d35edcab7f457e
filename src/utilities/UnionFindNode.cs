/*
 * Disjoint-set node with path compression and union by rank, where each set's root also holds the
 * summed weight of every node merged into it. Find repoints the whole chain at the root, and Union
 * hangs the lower-ranked root under the higher one, adding its weight to the root that remains.
 */
using System;

namespace com.drarezo.utilities
{
	public class UnionFindNode
	{
		private UnionFindNode _parent;
		private uint _rank;
		private float _weight;

		public UnionFindNode(float weight)
		{
			_parent = this;
			_weight = weight;
		}

		/// <summary>
		/// This is the set's total only when read on a root; a non-root node keeps the partial sum
		/// it had when it was linked.
		/// </summary>
		public float Weight => _weight;

		public UnionFindNode Find()
		{
			if (!ReferenceEquals(_parent, this))
			{
				_parent = _parent.Find();
			}
			return _parent;
		}

		public bool IsUnionedWith(UnionFindNode other)
		{
			if (other == null)
			{
				throw new ArgumentNullException("other");
			}
			return ReferenceEquals(Find(), other.Find());
		}

		public bool Union(UnionFindNode other)
		{
			if (other == null)
			{
				throw new ArgumentNullException("other");
			}
			var root = Find();
			var otherRoot = other.Find();
			if (ReferenceEquals(root, otherRoot))
			{
				// Nodes already in the same set are left unchanged, including their weights.
				return false;
			}
			if (root._rank < otherRoot._rank)
			{
				root._parent = otherRoot;
				otherRoot._weight += root._weight;
			}
			else if (root._rank > otherRoot._rank)
			{
				otherRoot._parent = root;
				root._weight += otherRoot._weight;
			}
			else
			{
				otherRoot._parent = root;
				root._weight += otherRoot._weight;
				root._rank++;
			}
			return true;
		}
	}
}
