/*
 * Holds the root of a binary tree and places nodes by weight, so that heavier nodes sit nearer the
 * root.
 */
using RowSetObjects;

namespace ParseTrees
{
	/// <summary>
	/// Abstract base class for all tree implementations.
	/// </summary>
	public abstract class Tree
	{
		protected TreeNode m_Root;
		public void Insert(TreeNode n) 
		{
			if(m_Root == null) 
			{
				m_Root = n;
				return;
			}
			_insert(m_Root,n);
		}
		/// <summary>
		/// Walks the right spine: inserting X(20), &gt;(70), then 3(20) makes &gt; the root with X
		/// on its left and 3 on its right. Recursion only happens when n weighs no more than x, so
		/// m_Root is replaced only at the top.
		/// </summary>
		private void _insert(TreeNode x, TreeNode n) 
		{
			if(n.Weight > x.Weight) 
			{
				n.LeftChild = x;
				x.Parent = n;
				m_Root = n;
				return;
			}
			if(x.RightChild == null) 
			{
				x.RightChild = n;
				n.Parent = x;
				return;
			}
			if(n.Weight > x.RightChild.Weight) 
			{
				n.LeftChild = x.RightChild;
				n.LeftChild.Parent = n;
				x.RightChild = n;
				n.Parent = x;
				return;
			}
			_insert(x.RightChild,n);
		}
		public void Insert(TreeNodeTypes type, int weight, object value) 
		{
			// create new LogicTreeNode
			//

			LogicTreeNode n = new LogicTreeNode(type,weight,value);
			Insert(n);
		}
		internal TreeNode FindSubTreeNodeType(TreeNode root, TreeNodeTypes node_type) 
		{
			return root.FindSubTreeNodeType(node_type);
		}

		// access to m_Root
		public TreeNode Root 
		{
			get 
			{
				return m_Root;
			}
		}
	}
}
